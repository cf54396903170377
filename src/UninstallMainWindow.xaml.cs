/*
 * Presents an uninstall window. The remove button swaps the options panel for a progress panel and
 * runs the uninstall on a BackgroundWorker. The worker picks the non-admin or regular controller
 * from the command line. Progress messages come back through a static event into the progress bar
 * and the message binding. On completion the whole window content is replaced with a cancelled,
 * error or success page, and close and cancel clicks are ignored while the progress panel is
 * visible.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using ap.installer.UI;
using ap.installer.Utils;
using System.Windows.Media;

namespace ap.installer
{
    /// <summary>
    /// Interaction logic for UninstallMainWindow.xaml
    /// </summary>
    public partial class UninstallMainWindow : Window
    {
        private BackgroundWorker worker;
        
        private UninstallMainWindowViewModel viewModel;
        private bool _isDirect { get; set; }


        /// <summary>
        /// Setting the view model also makes it the DataContext, so XAML bindings such as the
        /// uninstall message follow it.
        /// </summary>
        public UninstallMainWindowViewModel ViewModel
        {
            get { return this.viewModel; }
            set { this.viewModel = value; DataContext = value; }
        }
        //main window constructor
        public UninstallMainWindow()
        {            
            // InitializeComponent has to come first because it creates DialogHeader and the grids
            // that the later calls use.
            this.InitializeComponent();
            this.ViewModel = new UninstallMainWindowViewModel();            
            this.ConfigureUI();
            this.SubscibeToSubViewEvents();
        }

        private void ConfigureUI()
        {
            if (ViewModel.VersionType == "Qualanex")
            {
            }
        }

        private void SubscibeToSubViewEvents()
        {
            DialogHeader.CloseButtonClicked += DialogHeader_CloseButtonClicked;
            DialogHeader.MinimizeButtonClicked += DialogHeader_MinimizeButtonClicked;
        }

        private void DialogHeader_MinimizeButtonClicked(object sender, EventArgs e)
        {
            // Since this is itself a Window, GetWindow returns this same window.
            Window win = Window.GetWindow(this);
            win.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// CLOSE either on installation completed, or if unable to install.
        /// </summary>
        private void DialogHeader_CloseButtonClicked(object sender, EventArgs e)
        {            
            if ((ProgressGrid.Visibility) != Visibility.Visible)
            {
                Application.Current.MainWindow.Close();
            }
        }

        /// <summary>
        /// Event that handles when user presses the mouse button on the window to drag the window.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so presses of other buttons are
            // filtered out here.
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            this.UninstallCalmevikPrivacy();
        }

        private void CheckForUpdatesLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            BrowserNavigator.Navigate("https://www.vendor.example/terms-of-use");
        }

        private void PrivacyLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            BrowserNavigator.Navigate("https://www.vendor.example/privacy-policy");            
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {            
            // e.Cancelled reflects the e.Cancel flag set by the polling callback in bw_DoWork; an
            // exception in bw_DoWork or a nonzero result from either controller selects the error
            // page.
            if (e.Cancelled)
                SetPage(InstallerViews.InstallationCancelView);
            else if (e.Error != null || _OperationResult != 0)
                SetPage(InstallerViews.CustomUninstallErrorView);
            else
                SetPage(InstallerViews.UninstallationSuccessView(ViewModel.PartnerID, ViewModel.CampaignId));
        }
        
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {            
            // run all background tasks here
            var args = new CmdLineArgs(Environment.GetCommandLineArgs());
            // CmdLineArgs lowercases names and strips leading dashes or slashes, so "-nonadmin",
            // "/NonAdmin" and "nonadmin=1" all select the non-admin path.
            if (args.CheckArg("nonadmin"))
            {
                // The controller polls this callback for cancellation; it copies
                // CancellationPending into e.Cancel so the completed handler sees Cancelled, and
                // returns it so the controller can stop.
                _OperationResult = NonAdminController.RunUninstall(() =>
                {
                    e.Cancel = worker.CancellationPending;
                    return e.Cancel;
                }, Environment.GetCommandLineArgs());
            }
            else
            {
                _OperationResult = Controller.RunUninstall(() =>
                {
                    e.Cancel = worker.CancellationPending;
                    return e.Cancel;
                }, Environment.GetCommandLineArgs());
            }
        }

        /// <summary>
        /// Written on the worker thread in bw_DoWork and read in the completed handler; zero means
        /// success.
        /// </summary>
        int _OperationResult = 0;

        int _TotalSteps = 0;
        int _CurrentStep = 0;

        private void CommunicationUtils_ReportProgress(int totalSteps, string msg)
        {
            // A positive totalSteps starts a new sequence at step zero; zero or a negative value
            // keeps the previous total and only advances a step.
            if (totalSteps > 0)
            {
                _TotalSteps = totalSteps;
                _CurrentStep = 0;
            }
            // The division happens before the multiply: with 8 steps, 100 / 8 is 12, so the
            // reports go 0, 12, 24 and on to 84 as the counter increments after each use.
            worker.ReportProgress( 100 / _TotalSteps * _CurrentStep++, msg);
        }

        private void progressReport(object sender, ProgressChangedEventArgs e)
        {
            // ProgressChanged runs on the thread that started the worker, so controls can be
            // updated here.
            ProgressBar1.Value = e.ProgressPercentage;
            // Formatting with "{0}" turns a null message into an empty string.
            ViewModel.UninstallMessage = string.Format("{0}", e.UserState);
        }

        public void SetPage(System.Windows.Controls.UserControl page)
        {
            // This replaces the window's entire content, so the header, options and progress grids
            // are no longer shown.
            this.Content = page;
        }
        
        private void UninstallCalmevikPrivacy()
        {
            // Showing the progress grid is what makes the close and cancel handlers ignore clicks
            // from here on.
            OptionsGrid.Visibility = Visibility.Hidden;
            ProgressGrid.Visibility = Visibility.Visible;

            worker = new BackgroundWorker();

            worker.WorkerSupportsCancellation = true;

            // The controllers report through this static event, and its handler turns step counts
            // into percentages for the worker.
            CommunicationUtils.ReportProgress += CommunicationUtils_ReportProgress;

            // ReportProgress throws unless this is set, so it must be enabled before the worker
            // starts.
            worker.WorkerReportsProgress = true;
            worker.DoWork += bw_DoWork;
            worker.ProgressChanged += progressReport;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;

            // Start the background worker
            worker.RunWorkerAsync();
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (ProgressGrid.Visibility != Visibility.Visible)
            {
                Application.Current.MainWindow.Close();
            }
        }

        private void InstallMainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_isDirect)
            {
                // TransformToDevice holds the DPI scale, for example 1.5 at 150 percent. Scaling
                // by its inverse, 0.667, cancels WPF's DPI scaling so the grid keeps its device
                // pixel size.
                var dpiXY = PresentationSource.FromVisual(MainGrid).CompositionTarget.TransformToDevice;
                var scale_trans = new ScaleTransform(1 / dpiXY.M11, 1 / dpiXY.M22);

                // Freezing makes the transform read-only, which WPF can handle more cheaply.
                if (scale_trans.CanFreeze)
                    scale_trans.Freeze();
                MainGrid.LayoutTransform = scale_trans;

            }
        }

    }
}
