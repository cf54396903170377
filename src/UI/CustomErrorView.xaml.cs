/*
 * User control that shows an error title chosen from an ErrorType and lets the user close or
 * minimize the window that hosts it. The constructor stores the type, builds the XAML elements,
 * sets the title, then hooks the header's minimize and close events. Setting the title and hooking
 * the events must both come after InitializeComponent, because TitleMessage and DialogHeader exist
 * only once it has run.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ap.featureflag.Utils;
using ap.installer.Localization;
using ap.installer.Utils;

namespace ap.installer.UI
{
    public partial class CustomErrorView : UserControl
    {
        private const string updateError = "Update Error";
        private const string internetError = "Internet Connection Error";

        /// <summary>
        /// Field initializers run before the constructor body, so the install and uninstall texts
        /// are read from localized resources when the view is created, while the update and
        /// internet titles stay fixed English text.
        /// </summary>
        String installError = Resource.TXT_ERROR_INSTALL;
        private ErrorType errorType;
        String uninstallError = Resource.TXT_ERROR_UNINSTALL;

        public CustomErrorView(ErrorType errorType)
        {
            this.errorType = errorType;
            InitializeComponent();
            this.CustomizeErrorView();
            this.DialogHeader.MinimizeButtonClicked += DialogHeader_MinimizeButtonClicked;
            this.DialogHeader.CloseButtonClicked += DialogHeader_CloseButtonClicked;
        }

        private void CustomizeErrorView()
        {
            // An ErrorType that matches no case leaves the title as the XAML sets it.
            switch (errorType)
            {
                case ErrorType.InstallError:
                    this.SetMessage(installError);
                    break;

                case ErrorType.UninstallError:
                    this.SetMessage(uninstallError);
                    break;

                case ErrorType.UpdateError:
                    this.SetMessage(updateError);
                    break;

                case ErrorType.InternetError:
                    this.SetMessage(internetError);
                    break;
            }

        }

        private void SetMessage(string msg)
        {
            this.TitleMessage.Text = msg;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes the application's main window, not only the window hosting this control.
            Application.Current.MainWindow.Close();
        }

        private void DialogHeader_CloseButtonClicked(object sender, EventArgs e)
        {
            Application.Current.MainWindow.Close();
        }

        private void DialogHeader_MinimizeButtonClicked(object sender, EventArgs e)
        {
            // GetWindow returns the window that contains this control, which need not be the main
            // window that the close handlers shut.
            Window window = Window.GetWindow(this);
            window.WindowState = WindowState.Minimized;
        }
    }
}
