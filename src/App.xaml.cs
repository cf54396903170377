using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using ap.installer.UI;
using ap.installer.Utils;

namespace ap.installer
{
    /// <summary>
    /// The start: one installer at a time, then the window or procedure that the switches ask for.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Held for the whole run; a second installer finds it taken.
        /// </summary>
        private static Mutex _singleInstance;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            string[] args = Environment.GetCommandLineArgs();
            var cmd = new CmdLineArgs(args);
            CommunicationUtils.IsPreprod = cmd.CheckArg("preprod");

            bool isFirstInstance;
            _singleInstance = new Mutex(true, StringUtils.APInstallerProcessesName, out isFirstInstance);
            if (!isFirstInstance)
            {
                ShowPage(InstallerViews.MultipleInstanceError);
            }
            else if (cmd.CheckArg("uninstall"))
            {
                new UninstallMainWindow().Show();
            }
            else if (cmd.CheckArg("update") || cmd.CheckArg("enablewp"))
            {
                // Runs here without a window; only a failure is shown.
                int result = cmd.CheckArg("enablewp") ? Controller.RunEnableWP(() => false, args)
                           : cmd.CheckArg("nonadmin") ? NonAdminController.RunUpdate(() => false, args)
                           : Controller.RunUpdate(() => false, args);
                if (result != 0)
                {
                    ShowPage(InstallerViews.CustomUpdateErrorView);
                }
                else
                {
                    Shutdown();
                }
            }
            else
            {
                new InstallMainWindow(new InstallerSelectionsViewModel().SkipConsent != 0).Show();
            }
        }

        private static void ShowPage(UserControl page)
        {
            new MainWindow { Content = page }.Show();
        }
    }
}
