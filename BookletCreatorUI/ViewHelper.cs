using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using Lornetra.LoggerLib;

namespace BookletCreator.UI
{
    /// <summary>
    /// Dialogs, the shell and the UI thread for MainWindow; every method may be called from a
    /// worker thread.
    /// </summary>
    public static class ViewHelper
    {
        public static void ShowHelp()
        {
            OpenFileOrUrl("https://www.product-site.example/help");
        }

        /// <summary>
        /// Returns true when the register form accepted a key.
        /// </summary>
        public static bool ShowRegisterForm()
        {
            return new RegisterWindow().ShowDialog() == true;
        }

        public static void InvokeIfNecessary(Action action)
        {
            Dispatcher dispatcher = Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }

        /// <summary>
        /// Opens a file, folder or URL with the program the shell picks for it.
        /// </summary>
        public static void OpenFileOrUrl(string path)
        {
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }

        public static void ShowError(string message)
        {
            InvokeIfNecessary(() => MessageBox.Show(message, "Booklet Creator", MessageBoxButton.OK, MessageBoxImage.Error));
        }

        public static void ProcessException(Exception e)
        {
            Logger.LogError(e);
            ShowError(e.Message);
        }
    }
}
