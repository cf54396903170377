/*
 * Final page after a successful install, letting the user open a support help page in the browser,
 * minimise the window or close the application.
 */
using ap.installer.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ap.installer.UI
{
    /// <summary>
    /// Interaction logic for InstallationSuccessView.xaml
    /// </summary>
    public partial class InstallationSuccessView : UserControl
    {
        public InstallationSuccessView()
        {
            InitializeComponent();
            DialogHeader.MinimizeButtonClicked += DialogHeader_MinimizeButtonClicked;
            DialogHeader.CloseButtonClicked += DialogHeader_CloseButtonClicked;
        }

        private void GuideMessage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the guide message opens the support help center through BrowserNavigator.
            BrowserNavigator.Navigate("https://support.example/hc/en-us");
        }

        private void DialogHeader_MinimizeButtonClicked(object sender, System.EventArgs e)
        {
            // Minimises whichever window hosts this control.
            Window window = Window.GetWindow(this);
            window.WindowState = WindowState.Minimized;
        }

        private void DialogHeader_CloseButtonClicked(object sender, System.EventArgs e)
        {
           
            // The header close and the close button both shut the main window directly, with no
            // confirmation dialog, unlike the progress page.
            Application.Current.MainWindow.Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.Close();
        }
    }
}
