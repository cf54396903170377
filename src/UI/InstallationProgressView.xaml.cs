/*
 * Runs the install on a BackgroundWorker once the control loads, shows progress and messages, and
 * replaces its own content with the success, error or cancel page when the work ends. The worker
 * calls the admin or non-admin controller, chosen by the "nonadmin" command-line switch, and
 * passes a predicate that the controller polls for cancellation. Progress raised through
 * CommunicationUtils is turned into a percentage and sent to the UI through the worker. The
 * confirmation buttons and the header close dialog send the current scenario's cancel report
 * first, and a result of 1 leads to an uninstall cleanup and the same report.
 */
using ap.installer.AppCore;
using ap.installer.Utils;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ap.installer.UI
{
    /// <summary>
    /// Interaction logic for InstallationProgressView.xaml
    /// </summary>
    public partial class InstallationProgressView : UserControl
    {
        /// <summary>
        /// Setting the view model also makes it the DataContext, so bindings such as the progress
        /// message follow whichever model is assigned.
        /// </summary>
        public InstallerProgressViewModel ViewModel
        {
            get { return viewModel; }
            set { viewModel = value; this.DataContext = value; }
        }
        
        /// <summary>
        /// Cancel report steps indexed by the integer value of CommunicationUtils.CurrentScenario.
        /// The third slot is null, so that scenario sends no report, and every caller checks for
        /// null before calling Perform.
        /// </summary>
        private static IInstallationStep[] _cancelReport =
        {
        new ReportInstallationResultStep(ReportInstallationResultStep.InstallState.Cancel),
        new ReportInstallationResultStep(ReportInstallationResultStep.InstallState.Cancel),
        null,
        new ReportUnInstallationResultStep(ReportUnInstallationResultStep.UnInstallState.Cancel)
        };
        internal static IInstallationStep[] CancelReport { get { return _cancelReport; } }
        
        /// <summary>
        /// Written on the worker thread in bw_DoWork and read in worker_RunWorkerCompleted, where
        /// only 0 leads to the success page.
        /// </summary>
        private Int32 _OperationResult = 0;
        /// <summary>
        /// _TotalSteps is reset by each report that carries a positive total, and _CurrentStep
        /// counts the reports made since that reset.
        /// </summary>
        private int _TotalSteps = 0;
        private int _CurrentStep = 0;

        private InstallerProgressViewModel viewModel;
        private BackgroundWorker worker;
        
        public InstallationProgressView()
        {
            InitializeComponent();

            ViewModel = new InstallerProgressViewModel();
            // The worker starts on Loaded rather than here, so installation begins only once the
            // control is in the visual tree.
            Loaded += InstallationProgressView_Loaded;
            SubscibeToSubViewEvents();
        }
        
        private void SubscibeToSubViewEvents()
        {
            DialogHeader.CloseButtonClicked += DialogHeader_CloseButtonClicked;
            DialogHeader.MinimizeButtonClicked += DialogHeader_MinimizeButtonClicked;
        }

        private void DialogHeader_CloseButtonClicked(object sender, EventArgs e) 
        {
            CloseDialog dialog = new CloseDialog();
            dialog.YesButtonClicked += dialog_YesButtonClicked;
            dialog.ShowDialog();
        }
        
        private void dialog_YesButtonClicked(object sender, EventArgs e)
        {
            // Unlike YesButton_OnClick, this path does not signal the worker. It only sends the
            // report and closes the main window.
            var cancel_step =  InstallationProgressView.CancelReport[(int)CommunicationUtils.CurrentScenario];
            if (cancel_step != null) InstallUtils.SafeCall(cancel_step.Perform);
            Application.Current.MainWindow.Close();
        }

        private void DialogHeader_MinimizeButtonClicked(object sender, EventArgs e)
        {
            Window window = Window.GetWindow(this);
            window.WindowState = WindowState.Minimized;
        }
        private void YesButton_OnClick(object sender, RoutedEventArgs e)
        {
        
            // The report is sent before CancelAsync. CancelAsync only sets CancellationPending,
            // which the controller sees the next time it polls the predicate in bw_DoWork, so the
            // cancel page is shown here without waiting for completion.
            var cancel_step =  _cancelReport[(int)CommunicationUtils.CurrentScenario];
            if (cancel_step != null) InstallUtils.SafeCall(cancel_step.Perform);
            worker.CancelAsync();
            SetPage(InstallerViews.InstallationCancelView);
        }

        private void NoButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Hides the confirmation overlay that CancelButton_Click shows, and the install keeps
            // running throughout.
            ConfirmationGrid.Visibility = Visibility.Collapsed;
            ConfirmationHeader.Visibility = Visibility.Collapsed;
        }
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            ConfirmationGrid.Visibility = Visibility.Visible;
            ConfirmationHeader.Visibility = Visibility.Visible;
        }
        
        private void InstallationProgressView_Loaded(object sender, RoutedEventArgs e)
        {
           worker = new BackgroundWorker();

           // Both flags must be set before RunWorkerAsync, because CancelAsync and ReportProgress
           // throw InvalidOperationException when the matching support is off.
           worker.WorkerSupportsCancellation = true;      
           // Progress is routed through the worker so that progressReport runs on the UI thread
           // that started it.
           CommunicationUtils.ReportProgress += CommunicationUtils_ReportProgress;
           worker.WorkerReportsProgress = true;
           worker.DoWork += bw_DoWork;
           worker.ProgressChanged += progressReport;
           worker.RunWorkerCompleted += worker_RunWorkerCompleted;
           worker.RunWorkerAsync();
        }

        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a thread-pool thread, so it touches only fields and the worker and never UI
            // elements.
            CmdLineArgs cmdargs = new CmdLineArgs(Environment.GetCommandLineArgs());
            if (cmdargs.CheckArg("nonadmin")==true)
            {
                // Each poll copies CancellationPending into e.Cancel, so a stop caused by a cancel
                // request reaches the completion handler as Cancelled.
                _OperationResult = NonAdminController.RunInstallation(() =>
                        {
                            e.Cancel = worker.CancellationPending;
                            return e.Cancel;
                        },
                        Environment.GetCommandLineArgs()
                );
            }                     
            else 
            {
                _OperationResult = Controller.RunInstallation(() =>
                        {
                            e.Cancel = worker.CancellationPending;
                            return e.Cancel;
                        },
                        Environment.GetCommandLineArgs()
                );
            }
                // A result of 1 is cleaned up. Unless "noclean" was passed, the same controller
                // uninstalls with a predicate that never cancels, then the cancel report is sent
                // and e.Cancel is forced.
                if (_OperationResult == 1)
                {
                    // The index is captured before the cleanup uninstall runs, so the report uses
                    // the scenario in effect for the install.
                    int scenario_index = (int)CommunicationUtils.CurrentScenario;

                    if (cmdargs.CheckArg("noclean")==false)
                    {
                        if (cmdargs.CheckArg("nonadmin")==true)
                        {
                            NonAdminController.RunUninstall( () => false,  Environment.GetCommandLineArgs());
                        }
                        else
                        {
                            Controller.RunUninstall(() => false,  Environment.GetCommandLineArgs()); 
                        }   
                    }
                    var cancel_step = _cancelReport[scenario_index];
                    if (cancel_step != null) InstallUtils.SafeCall(cancel_step.Perform);
                    e.Cancel = true;
                }
        }

        public void SetPage(UserControl page)
        {
            // Replacing Content swaps out the whole progress layout, including its header and
            // buttons, for the given page.
            Content = page;
        }

        void CommunicationUtils_ReportProgress(int totalSteps, string msg)
        {
            // A positive totalSteps starts a new count. A value of 0 or less keeps the current
            // total and only advances the step.
            if (totalSteps > 0)
            {
                _TotalSteps = totalSteps;
                _CurrentStep = 0;
            }
            // The division happens first, in integers: with 8 total steps, 100 / 8 is 12, so the
            // fourth report (step 3) gives 36 percent. The step counter increases after it is
            // used.
            worker.ReportProgress(100 / _TotalSteps * _CurrentStep++, msg);
        }

        void progressReport(object sender, ProgressChangedEventArgs e)
        {
            ProgressBar1.Value = e.ProgressPercentage;
            // UserState carries the message passed to ReportProgress, and Format turns a null
            // message into an empty string.
            ViewModel.ProgressMessage = string.Format("{0}", e.UserState);
        }

        /// <summary>
        /// Cancelled is checked first, so a cleaned-up failure (result 1 with e.Cancel set) lands
        /// on the cancel page; an exception in the background work lands on the error page.
        /// </summary>
        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled == true)
            {
                SetPage(InstallerViews.InstallationCancelView);
            }
            else if (e.Error != null || _OperationResult != 0)
            {
                SetPage(InstallerViews.CustomInstallErrorView);
            }
            else
            {
                SetPage(InstallerViews.InstallationSuccessView);
            }
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // The new MainWindow is shown before the current one closes, so an open window remains
            // during the switch, and it then becomes Application.Current.MainWindow.
            MainWindow mainWindow = new MainWindow();
            mainWindow.Show();
            Application.Current.MainWindow.Close();
            Application.Current.MainWindow = mainWindow;
        }
    }
}
