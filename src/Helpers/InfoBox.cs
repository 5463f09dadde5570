/*
 * Shows a MahApps message dialog on the application's main window, which must be a MetroWindow or
 * the cast throws InvalidCastException. The task completes with the button the user chose.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace VellaTra.Helpers
{
    public static class InfoBox
    {
        public static async Task<MessageDialogResult> ShowMessageAsync(
            string title,
            string message,
            MessageDialogStyle style = MessageDialogStyle.Affirmative,
            MetroDialogSettings settings = null)
        {
            var metroWindow = (MetroWindow)Application.Current.MainWindow;

            return await metroWindow.ShowMessageAsync(title, message, style, settings);
        }
    }
}
