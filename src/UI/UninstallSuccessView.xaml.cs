/*
 * A user control shown after uninstall. It keeps the partner and campaign ids it was given,
 * minimizes its hosting window, closes the application's main window from both the header and the
 * close button, and opens the support page when the guide text is clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ap.installer.AppCore;
using ap.installer.Localization;
using ap.installer.Utils;

namespace ap.installer.UI
{
    /// <summary>
    /// Interaction logic for UninstallSuccessView.xaml
    /// </summary>
    public partial class UninstallSuccessView : UserControl
    {
        string partnerID = string.Empty;
        string campaignID = string.Empty;
        public UninstallSuccessView(string partner, string campaign)
        {
            partnerID = partner;
            campaignID = campaign;
            InitializeComponent();
            
            // These subscriptions must follow InitializeComponent, since DialogHeader exists only
            // after the XAML is loaded.
            DialogHeader.MinimizeButtonClicked += DialogHeader_MinimizeButtonClicked;
            DialogHeader.CloseButtonClicked += DialogHeader_CloseButtonClicked;
        }

        private void DialogHeader_MinimizeButtonClicked(object sender, EventArgs e)
        {
            // GetWindow finds the window that actually hosts this control, which may differ from
            // Application.Current.MainWindow.
            Window mainwindow = Window.GetWindow(this);
            mainwindow.WindowState = WindowState.Minimized;
        }

        private void DialogHeader_CloseButtonClicked(object sender, EventArgs e)
        {
            Application.Current.MainWindow.Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.Close();
        }

       
        private void GuideMessage_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // BrowserNavigator decides how the page is opened; this handler only passes it the
            // address.
            BrowserNavigator.Navigate("https://support.example/hc/en-us"); 
        }

      
    }
}
