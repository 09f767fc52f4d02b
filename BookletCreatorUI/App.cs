using System;
using System.Windows;
using Lornetra.LoggerLib;

namespace BookletCreator.UI
{
    /// <summary>
    /// Keeps the command-line arguments for MainWindow, which adds the first as an input file, and
    /// holds the desktop log open from start to exit.
    /// </summary>
    public partial class App : Application
    {
        public static string[] Args { get; private set; } = Array.Empty<string>();

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Args = e.Args;
            Logger.ConfigureForDesktop();
            new MainWindow().Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Logger.ShutDown();
            base.OnExit(e);
        }
    }
}
