using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System.Windows.Data;
using VellaTra.ViewModel;

namespace VellaTra
{
    public partial class MainWindow : MetroWindow
    {
        public MainWindow()
        {
            InitializeComponent();

            var viewModel = new MainViewModel(DialogCoordinator.Instance);
            // The backup worker refreshes BackupList off the UI thread.
            BindingOperations.EnableCollectionSynchronization(viewModel.BackupList, viewModel.BackupList);
            DataContext = viewModel;
        }
    }
}
