/*
 * A user control that, once built, shows a connection panel in place of the cancel text if
 * InstallUtils reports no connection, and sends its header's minimize and close events and a close
 * button to window actions.
 */
using ap.installer.Utils;
using System;
using System.CodeDom.Compiler;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;

namespace ap.installer.UI
{
    /// <summary>
    /// Interaction logic for InstallationCancelView.xaml
    /// </summary>
    public partial class InstallationCancelView : UserControl {
        public InstallationCancelView() {
            this.InitializeComponent();
            // The check runs only once, in the constructor, so the panels won't change if the
            // connection comes back later.
            if (!InstallUtils.IsConnectionUp()) {
                CancelTextGrid.Visibility = Visibility.Collapsed;
                ConnectionGrid.Visibility = Visibility.Visible;
            }
            DialogHeader.MinimizeButtonClicked += DialogHeader_MinimizeButtonClicked;
            DialogHeader.CloseButtonClicked += DialogHeader_CloseButtonClicked;
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // This closes the application's main window, which need not be the window that hosts
            // this control.
            App.Current.MainWindow.Close();
        }
        private void DialogHeader_CloseButtonClicked(object sender, EventArgs e)
        {
            App.Current.MainWindow.Close();
        }
        private void DialogHeader_MinimizeButtonClicked(object sender, EventArgs e) {
            // This acts on whichever window contains this control, unlike the close handlers,
            // which target the main window.
            Window window = Window.GetWindow(this);
            window.WindowState = WindowState.Minimized;
        }
    }
}
