using System.Windows;
using VellaTra.Helpers;

namespace VellaTra
{
    public partial class App : Application
    {
        /// <summary>
        /// Registers the launcher's URL scheme, then opens the main window.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            ProtocolHandlerRegistration.RegisterCustomProtocol();
            base.OnStartup(e);
        }
    }
}
