/*
 * Builds the ordered step lists for installing, updating and removing the app for the current
 * user, and runs one of them. Each procedure is an iterator, so progress setup, argument parsing
 * and step construction happen lazily as StepExecuter walks the sequence, one step at a time
 * between cancellation checks. The Run methods first record the current scenario in shared state,
 * which the main window reads to pick a cancel report. They then return 0 on completion, 1 on
 * cancellation or -1 after an InstallationException.
 */
using ap.installer.AppCore;
using ap.installer.Exception;
using ap.installer.UI;
using ap.installer.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.IO;
using static ap.installer.Utils.CommunicationUtils;
using static ap.installer.Utils.InstallUtils;

namespace ap.installer
{
    static class NonAdminController
    {
        /// <summary>
        /// Polled before every step. Returning true stops the procedure with result 1.
        /// </summary>
        internal delegate bool IsCanceledHandler();

        /// <summary>
        /// Because this is an iterator, InitProgressCounter and the flag parsing below run only
        /// when enumeration begins, not when the method is called.
        /// </summary>
        internal static IEnumerable<IInstallationStep> GetInstallationProcedure(params string[] args)
        {
            string tempDir = Path.GetTempPath();
            InitProgressCounter(15, "Preparing for installing Calmevik Privacy");
            var cmdArgs = new CmdLineArgs(args);

            //command line args
            bool bSilent = cmdArgs.CheckArg("silent");
            bool bPreProd = cmdArgs.CheckArg("preprod");
            bool bRunBundle = cmdArgs.CheckArg("runbundle");
            string geoArg = string.Empty;
            bool bProductFeatures = cmdArgs.CheckArg("featureassistant");
            bool bStagingFeatureFlags = cmdArgs.CheckArg("staging");
            // The geo value is read only when the flag is present; otherwise it stays empty and is
            // passed on as such.
            if (cmdArgs.CheckArg("geo")) { geoArg = cmdArgs.GetArgValue("geo"); }
            bool bProductThankYou = cmdArgs.CheckArg("thankyou");
            bool bProductThankYouFF = cmdArgs.CheckArg("tyff");
            bool bProductThankYouIE = cmdArgs.CheckArg("tyie");
            bool bProductThankYouCH = cmdArgs.CheckArg("tych");
            bool bProductThankYouED = cmdArgs.CheckArg("tyed");


            yield return new GenerateInstallMachineIds(args);

            yield return new PrerequisitesStep();

            yield return new GetFeatureFlagDataStep(args);
            // The Validator forwards both of its arguments unchanged to ZipUtils.IsZipValid.
            yield return new DownloadStep(false, tempDir, TimeSpan.FromMinutes(2), 4, args)
            {
                Validator = (x, y) => ZipUtils.IsZipValid(x, y)
            };

            // The archive path is built from the same temp folder that was handed to DownloadStep,
            // and the archive is extracted into the per-user install folder.
            yield return new UnzipStep(Path.Combine(tempDir, "CalmevikPrivacy.zip"), InstallUtils.GetInstallFolderNonAdmin());


            // With runbundle, uninstall registration goes through the bundle step; otherwise the
            // plain uninstall info step is used.
            if (bRunBundle)
                yield return new UninstallByBundleStep(args);
            else
                yield return new UninstallInfoStep(args);

            yield return new CreatePartnerFileStep(args);

            yield return new CreatePlatformInfoFileStep(args);
            yield return new CreateLanguageFileStep(args);

            yield return new CreateTrustedSites();

            yield return new UpdateInstalledRegistry(true, args);

            // The app is run twice from the per-user run folder. The first run has install set and
            // the chosen geo, and the second has WaitForExit false and runs in afterinstall mode
            // with the feature-assistant flag.
            yield return new RunCalmevikPrivacy(Path.Combine(InstallUtils.GetApRunFolderNonAdmin(), "Calmevik-Privacy.exe"))
            {
                silent = bSilent,
                preprod = bPreProd,
                install = true,
            geo = geoArg,
                InitMessage = "Applying Selected Configuration ..."
            };

            yield return new RunCalmevikPrivacy(Path.Combine(InstallUtils.GetApRunFolderNonAdmin(), "Calmevik-Privacy.exe"))
            {
                silent = bSilent,
                preprod = bPreProd,
                afterinstall = true,
                featureassistant = bProductFeatures,
                WaitForExit = false,
                InitMessage = "Launching AP after install ..."
            };

            // Any one of the five thank-you flags is enough to add the page step.
            if (bProductThankYou || bProductThankYouFF || bProductThankYouIE || bProductThankYouCH || bProductThankYouED)
                yield return new LaunchThankYouPageStep(args);

            yield return new ReportInstallationResultStep(ReportInstallationResultStep.InstallState.Ok);
        }

        /// <summary>
        /// Follows the same lazy pattern as install: the owner check, logging and argument parsing
        /// run only when enumeration starts.
        /// </summary>
        internal static IEnumerable<IInstallationStep> GetUpdateProcedure(params string[] args)
        {
            string tempDir = Path.GetTempPath();
            InitProgressCounter(16, "Preparing for upgrading Calmevik Privacy");

            string installedDate = null;

            string owner = ProcessAsUser.GetProcessOwner(System.Diagnostics.Process.GetCurrentProcess().Id).ToLower();

            // The owner name is lowercased and checked for several spellings of "system". On a
            // match, the final launch is marked AsUser.
            bool asUser = owner.Contains("system") || owner.Contains("système") || owner.Contains("sistema") || owner.Contains("система");

            Trace.WriteLine($"CalmevikPrivacyInstaller owner={owner}");
            Trace.WriteLine($"AsUser={asUser}");

            var cmdArgs = new CmdLineArgs(args);
            bool bPreProd = cmdArgs.CheckArg("preprod");
            string userNameArg = string.Empty;
            if (cmdArgs.CheckArg("username")) { userNameArg = cmdArgs.GetArgValue("username"); }

            yield return new GetFeatureFlagDataStep(args);
            yield return new UpdatePrerequisiteStep(args);

            yield return new GenerateInstallMachineIds(args);

            yield return new StopProcess(InstallUtils.ApProcessName);

            yield return new DownloadStep(false, tempDir, TimeSpan.FromMinutes(10), 10, args)
            {
                Validator = (x, y) => ZipUtils.IsZipValid(x, y)
            };

            yield return new UnzipStep(Path.Combine(tempDir, "CalmevikPrivacy.zip"), InstallUtils.GetInstallFolderNonAdmin());

            yield return new CreateConfigFile(args);
            yield return new ChangePlatformInfoFileStep(args);

            // The callback writes the captured installedDate local. The iterator builds the next
            // UninstallInfoStep only after StepExecuter has run this step's Init, Perform and
            // Report. So if the step invokes Installed in any of them, the initializer below
            // already sees the value. Materializing the sequence up front, for example with
            // ToList, would pass null instead.
            yield return new RemoveUninstallInfoStep()
            {
                Installed = iDate => installedDate = iDate
            };

            yield return new UninstallInfoStep()
            {
                InstalledDate = installedDate,
            };
          
            yield return new RunCalmevikPrivacy(Path.Combine(InstallUtils.GetApRunFolderNonAdmin(), "Calmevik-Privacy.exe"))
            {
                silent = true,
                preprod = bPreProd,
                update = true,
                InitMessage = "Applying update for distributed components..."
            };

            // This launch passes an extra empty string argument, does not wait for exit and
            // forwards the username argument, which is empty when the flag is absent.
            yield return new RunCalmevikPrivacy(Path.Combine(InstallUtils.GetApRunFolderNonAdmin(), "Calmevik-Privacy.exe"), "")
            {
                preprod = bPreProd,
                AsUser = asUser,
                afterupdate = true,
                WaitForExit = false,
                UserName = userNameArg,
                InitMessage = "Launching AP after update..."
            };

            yield return new ReportInstallationResultStep(ReportInstallationResultStep.InstallState.Ok);
        }

        /// <summary>
        /// Stops the app and removes its registration, then data folders, the shortcut and empty
        /// directories. It reports the result before deleting temp data and the install folder.
        /// </summary>
        internal static IEnumerable<IInstallationStep> GetUnInstallationProcedure(params string[] args)
        {
            InitProgressCounter(16, "Preparing for removing Calmevik Privacy");
            var cmdArgs = new CmdLineArgs(args);

            yield return new GenerateInstallMachineIds(args);

            yield return new StopProcess(InstallUtils.ApProcessName);

            yield return new RemoveUninstallInfoStep(args);

            yield return new RemoveAppdataFolder(InstallUtils.GetLocalAppDataApFolder(), InstallUtils.LogsFolderName);
            yield return new RemoveAppdataFolder(InstallUtils.GetLocalAppDataApFolder(), InstallUtils.SearchFolderName);
            yield return new RemoveFolder(InstallUtils.GetNonAdminOptionsFolder());
            yield return new RemoveFolder(InstallUtils.GetRoamingAppDataSearchFolder());

            yield return new RemoveShortcut(args);
            yield return new RemoveCalmevikEmptyDirectories(InstallUtils.GetNonAdminOptionsFolder(), InstallUtils.GetLocalAppDataApFolder());

            yield return new UpdateInstalledRegistry(false, args);

            yield return new ReportUnInstallationResultStep(ReportUnInstallationResultStep.UnInstallState.Ok);

            yield return new RemoveTempData();
            // Self-deletion is the last step, so every earlier step has already run. The second
            // argument is true whenever the collector's version differs from 1.0.0.0.
            yield return new SelfDeleteFolder(InstallUtils.fullPathToBeDeleted(InstallUtils.GetInstallFolderNonAdmin()), CommunicationUtils.DataCollector.Version != "1.0.0.0");
        }

        /// <summary>
        /// The interrupt flag applies only to Init and Report. Every Run method in this class
        /// passes false.
        /// </summary>
        internal static int StepExecuter
            (IEnumerable<IInstallationStep> procedure, IsCanceledHandler isCanceled, bool bInterruptOnReportError = true)
        {
            try
            {
                // Each iteration also advances the lazy procedure, so step construction, and any
                // exception it throws, happens inside this try.
                foreach (var step in procedure)
                {
                    if (isCanceled())
                        return 1;

                    // Init and Report go through SafeCallInterruptable, while Perform is called
                    // directly. So an InstallationException from Perform ends the loop and reaches
                    // the catch.
                    InstallUtils.SafeCallInterruptable(bInterruptOnReportError,() => step.Init());
                    step.Perform();
                    InstallUtils.SafeCallInterruptable(bInterruptOnReportError, () => step.Report());
                }
            }
            catch
                (InstallationException ex)
            {
                // The exception's own report is also wrapped, with the flag false. Exception types
                // other than InstallationException are not caught here and propagate to the
                // caller.
                InstallUtils.SafeCallInterruptable(false, () => ex.Report());
                return -1;
            }

            return 0;
        }
        internal static int RunInstallation(IsCanceledHandler isCanceled, params string[] args)
        {
            // CurrentScenario must be set before enumeration starts, because steps and the close
            // dialog may read it while the procedure runs.
            CurrentScenario = Scenarion.Install;
            return StepExecuter(GetInstallationProcedure(args), isCanceled, false);
        }

        public static int RunUpdate(NonAdminController.IsCanceledHandler isCanceled, params string[] args)
        {
            CurrentScenario = Scenarion.Update;
            return StepExecuter(GetUpdateProcedure(args), isCanceled, false);
        }

        internal static int RunUninstall(NonAdminController.IsCanceledHandler isCanceled, params string[] args)
        {
            CurrentScenario = Scenarion.Uninstall;
            return StepExecuter(GetUnInstallationProcedure(args), isCanceled, false);
        }
    }
}
