/*
 * Hosts the installer's borderless window, where setup starts either from the install button or,
 * in direct mode, straight from the constructor. Both paths replace the window's content with the
 * installation progress view through the dispatcher helper. Header events minimize the window or
 * open a close confirmation. Confirming runs the current scenario's cancel report and then closes
 * the main window. Outside direct mode, the Loaded handler cancels the device DPI scaling on the
 * main grid.
 */
using ap.installer.AppCore;
using ap.installer.Exception;
using ap.installer.UI;
using ap.installer.Utils;
using System;

using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using static ap.installer.Utils.InstallUtils;

namespace ap.installer
{
    public static class DispatcherEx
    {
        /// <summary>
        /// Runs the action inline when called on the dispatcher's thread. Otherwise it queues the
        /// action with BeginInvoke and returns without waiting, so the caller cannot assume the
        /// action has already run.
        /// </summary>
        public static void InvokeOrExecute(this System.Windows.Threading.Dispatcher dispatcher, Action action)
        {
            if (dispatcher.CheckAccess()) action();
            else
                dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, action);
        }
    }
    /// <summary>
    /// InstallMainWindow
    /// </summary>
    public partial class InstallMainWindow : Window
    {
        /// <summary>
        /// Set once in the constructor and read again by the Loaded handler to skip DPI scaling.
        /// </summary>
        private bool _isDirect { get; set; } = false;

        public InstallMainWindow(bool isDirect)
        {
            // DataContext is set before InitializeComponent so that bindings created while the
            // markup loads resolve against this window.
            DataContext = this;
            InitializeComponent();
            SubscibeToSubViewEvents();
            _isDirect = isDirect;
            // In direct mode the progress view replaces the content immediately, without waiting
            // for the install button.
            if (_isDirect)
                PerformStartInstallation();
        }

        private void SubscibeToSubViewEvents()
        {
            DialogHeader.CloseButtonClicked += DialogHeader_CloseButtonClicked;
            DialogHeader.MinimizeButtonClicked += DialogHeader_MinimizeButtonClicked;
        }

        private void DialogHeader_MinimizeButtonClicked(object sender, EventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void DialogHeader_CloseButtonClicked(object sender, EventArgs e)
        {
            CloseDialog dialog = new CloseDialog();
            dialog.YesButtonClicked += dialog_YesButtonClicked;
            dialog.ShowDialog();
        }

        private void dialog_YesButtonClicked(object sender, EventArgs e)
        {
            // The cancel report is looked up by the numeric value of the scenario that
            // NonAdminController's Run methods set. A null entry means that scenario has no
            // report, and the window still closes.
            var step = UI.InstallationProgressView.CancelReport[(int)CommunicationUtils.CurrentScenario];

            if (step != null)
                InstallUtils.SafeCall(step.Perform);

            // Closes the application's main window, which is not necessarily this instance.
            Application.Current.MainWindow.Close();
        }

        private void CheckForUpdatesLink_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            BrowserNavigator.Navigate("https://www.vendor.example/terms-of-use");
        }

        private void PrivacyLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            BrowserNavigator.Navigate("https://www.vendor.example/privacy-policy");
        }

        private void InstallButton_Click(object sender, RoutedEventArgs e)
        {
            PerformStartInstallation();
        }

        private void PerformStartInstallation()
        {
            Dispatcher.InvokeOrExecute(new Action(() =>
            {
                SetPage(InstallerViews.InstallProgressView());
            }));
        }

        /// <summary>
        /// Replaces the window's entire content, so MainGrid and its controls are no longer
        /// displayed.
        /// </summary>
        public void SetPage(System.Windows.Controls.UserControl page)
        {
            Content = page;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so the drag starts only while it is
            // pressed.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void InstallMainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_isDirect)
            {
                // TransformToDevice holds the DPI scale. At 150% scaling M11 and M22 are 1.5, so
                // the grid is scaled by 1/1.5, about 0.667, which keeps its size in device pixels.
                var dpiXY = PresentationSource.FromVisual(MainGrid).CompositionTarget
                  .TransformToDevice;
                var scale_trans = new ScaleTransform(1 / dpiXY.M11, 1 / dpiXY.M22);
                // Freezing makes the transform read-only, so WPF does not need to track changes to
                // it.
                if (scale_trans.CanFreeze)
                    scale_trans.Freeze();
                MainGrid.LayoutTransform = scale_trans;
            }
        }
    }
}
