/*
 * Error screen whose title text follows an ErrorType, with header buttons that minimize the
 * hosting window or close the application's main window. The constructor saves the type and runs
 * InitializeComponent. It then sets TitleMessage and only after that subscribes to the
 * DialogHeader events, since InitializeComponent creates both elements.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ap.featureflag.Utils;
using ap.installer.Localization;
using ap.installer.Utils;

namespace ap.installer.UI
{
    public partial class ErrorView : UserControl
    {
        /// <summary>
        /// The install, update and internet titles are fixed English text. Only the uninstall title
        /// comes from the localized resources, read by a field initializer before the constructor
        /// body runs.
        /// </summary>
        private const string installError = "Installation Error";
        private const string updateError = "Update Error";
        private const string internetError = "Internet Connection Error";
        private ErrorType errorType;
        String uninstallError = Resource.TITLE_UNINSTALL_ERROR;

        public ErrorView(ErrorType errorType)
        {
            this.errorType = errorType;
            InitializeComponent();
            this.CustomizeErrorView();
            this.DialogHeader.MinimizeButtonClicked += DialogHeader_MinimizeButtonClicked;
            this.DialogHeader.CloseButtonClicked += DialogHeader_CloseButtonClicked;
        }

        private void CustomizeErrorView()
        {
            // Any ErrorType value outside these four cases leaves the title as the XAML defines
            // it.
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
            // Both close paths shut the main window of the application rather than the window
            // found by the minimize handler below.
            Application.Current.MainWindow.Close();
        }

        private void DialogHeader_CloseButtonClicked(object sender, EventArgs e)
        {
            Application.Current.MainWindow.Close();
        }

        private void DialogHeader_MinimizeButtonClicked(object sender, EventArgs e)
        {
            // The minimize handler acts on whatever window contains this control.
            Window window = Window.GetWindow(this);
            window.WindowState = WindowState.Minimized;
        }
    }
}
