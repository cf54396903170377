using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

using ap.installer.AppCore;
using ap.installer.Utils;
using ap.installer.Exception;
using System.Management;
using System.Diagnostics;

namespace ap.installer
{
    static internal class Controller
    {
        internal delegate bool IsCanceledHandler();

        /// <summary>
        /// Every procedure here is a lazy iterator. Code between two yields runs only after the
        /// step before it has been performed by StepExecuter. This is why the checks below see the
        /// state left by earlier steps.
        /// </summary>
        internal static IEnumerable<IInstallationStep> GetInstallationProcedure(params string[] args)
        {
            var tempFolder = Path.GetTempPath();

            CommunicationUtils.InitProgressCounter(15, "Preparing for installing Calmevik Privacy");

            var cmd = new CmdLineArgs(args);
            bool silentMode = cmd.CheckArg("silent");
            bool bIsPreProdBuild = cmd.CheckArg("preprod");
            bool runbundle = cmd.CheckArg("runbundle");
            string geo = String.Empty;
            bool featureassistant = cmd.CheckArg("featureassistant");
            bool staging = cmd.CheckArg("staging");
            if (cmd.CheckArg("geo"))
            {
                geo = cmd.GetArgValue("geo");
            }

            bool bThankYou = cmd.CheckArg("thankyou");
            bool bTyff = cmd.CheckArg("tyff");
            bool bTyie = cmd.CheckArg("tyie");
            bool bTych = cmd.CheckArg("tych");
            bool bTyed = cmd.CheckArg("tyed");

            yield return new GenerateInstallMachineIds(args);
            yield return new PrerequisitesStep();

            yield return new GetFeatureFlagDataStep(args);
            
            yield return new DownloadStep(false, tempFolder, TimeSpan.FromMinutes(2), 4, args)
                                {
                                    Validator = (string x, string y) => ZipUtils.IsZipValid(x, y)
                                };
            yield return new UnzipStep(Path.Combine(tempFolder, "CalmevikPrivacy.zip"), InstallUtils.GetInstallFolder());

            // The VPN service check is evaluated again at the second site, after the services have
            // been installed. The two results can differ if an earlier step changed the service
            // state.
            if (InstallUtils.CheckIfVPNServiceExists())
            {
                yield return new InstallVPNDrivers(false);
            }

            yield return new InstallAssistanceService(InstallUtils.GetApRunFolder());
            // Each service is started right after it is installed, so the app launched later can
            // already find it running.
            yield return new ExecuteCommandStep("sc.exe", new[] { "start", InstallAssistanceService.ServiceName }) { HideWindow = true };

            if (InstallUtils.CheckIfVPNServiceExists())
            {
                yield return new InstallVPNService(InstallUtils.GetApRunFolder());
                yield return new ExecuteCommandStep("sc.exe", new[] { "start", InstallVPNService.ServiceName }) { HideWindow = true };
            }

            // This flag is read after GetFeatureFlagDataStep has run, because the iterator reaches
            // this line only then. Moving this check above that step would make it read data that
            // is not yet filled in.
            if (CommunicationUtils.ServiceDataCollector.IsWebProtection)
            {
                yield return new InstallBitDefenderService(InstallUtils.GetServiceRunFolder(), false, args);
                yield return new CreateBlacklistFileStep(true);
                yield return new CreateNotificationBlacklistFileStep(true);
                yield return new CreateWhitelistFileStep(true);
            }

            // Bundle runs and standalone runs write their uninstall information through different
            // steps. Exactly one of the two is used.
            if (runbundle)
            {
                yield return new UninstallByBundleStep(args);
            }
            else
            {
                yield return new UninstallInfoStep(args);
            }

            yield return new CreatePartnerFileStep(args);

            yield return new CreatePlatformInfoFileStep(args);

            yield return new CreateLanguageFileStep(args);
            yield return new CreateTrustedSites();

            yield return new UpdateInstalledRegistry(true);

            yield return new SaveDeepLinkingRegistry(
                     Path.Combine(InstallUtils.GetApRunFolder(),
                                  "Calmevik-Privacy.exe")
                );

            // This first run waits for the app to apply the setup with install set. The second run
            // is launched with WaitForExit false, so the installer can report the result without
            // waiting for the app to close.
            yield return new RunCalmevikPrivacy(Path.Combine(InstallUtils.GetApRunFolder(),
                                          "Calmevik-Privacy.exe"))
            {
                silent = silentMode,
                preprod = bIsPreProdBuild,
                install = true,
                geo = geo,
                InitMessage = "Applying Selected Configuration ..."
            };

            yield return new RunCalmevikPrivacy(Path.Combine(InstallUtils.GetApRunFolder(),
                                          "Calmevik-Privacy.exe"))
            {
                silent = silentMode,
                preprod = bIsPreProdBuild,
                afterinstall = true,
                featureassistant = featureassistant,
                WaitForExit = false,
                InitMessage = "Launching AP after install ..."
            };

            // The thank-you page opens if any one of these five switches is present.
            if (bThankYou || bTyff || bTyie || bTych || bTyed)
            {
                yield return new LaunchThankYouPageStep(args);
            }

            yield return new ReportInstallationResultStep(ReportInstallationResultStep.InstallState.Ok);
        }

        internal static IEnumerable<IInstallationStep> GetUpdateProcedure(params string[] args)
        {
            var tempFolder = Path.GetTempPath();
            string installedDate = null;

            CommunicationUtils.InitProgressCounter(16, "Preparing for upgrading Calmevik Privacy");

            string owner = ProcessAsUser.GetProcessOwner(Process.GetCurrentProcess().Id).ToLower();
            // The owner name is matched against the word "system" in several languages, to detect
            // an installer running under the system account. In that case the final launch runs as
            // the user.
            bool AsUser = (owner.Contains("system") || owner.Contains("système")
                               || owner.Contains("sistema") || owner.Contains("система"));

            Trace.WriteLine("CalmevikPrivacyInstaller owner=" + owner);
            Trace.WriteLine("AsUser=" + AsUser);

            var cmd = new CmdLineArgs(args);
            bool bIsPreProdBuild = cmd.CheckArg("preprod");
            bool bUseBitdefService = cmd.CheckArg("webprotection");

            string UserName = String.Empty;
            if (cmd.CheckArg("username"))
            {
                UserName = cmd.GetArgValue("username");
            }

            yield return new GetFeatureFlagDataStep(args);
            // Per the note below, the BitDefender update has to run before StopProcess. For that
            // reason it comes ahead of the stop and download steps.
            if (bUseBitdefService && CommunicationUtils.ServiceDataCollector.IsWebProtection)
            {
                //UpdatePrerequisiteStep for bitdefender should be called before stop the process
                yield return new UpdateBitDefenderService(InstallUtils.GetServiceRunFolder(), true, args);
            }
            yield return new UpdatePrerequisiteStep(args);
            yield return new GenerateInstallMachineIds(args);
            // The app process is stopped before the download and unzip, so the files in the
            // install folder can be replaced.
            yield return new StopProcess(InstallUtils.ApProcessName);
            yield return new DownloadStep(false, tempFolder, TimeSpan.FromMinutes(10), 10, args)
                                {
                                    Validator = (string x, string y) => ZipUtils.IsZipValid(x, y)
                                };

                yield return new UnInstallService(InstallVPNService.ServiceName, InstallVPNService.ExeName, false);

            yield return new UnzipStep(Path.Combine(tempFolder, "CalmevikPrivacy.zip"), InstallUtils.GetInstallFolder());

            yield return new CreateConfigFile(args);

            yield return new ChangePlatformInfoFileStep(args);

            if (CommunicationUtils.ServiceDataCollector.IsWebProtection)
            {                
                yield return new SaveWPPathToRegistry(false, args);
            }

            // The callback saves the old installed date while the old uninstall entry is being
            // removed. The next step's initializer runs only after this step has been performed,
            // so it picks up the saved value and not the initial null.
            yield return new RemoveUninstallInfoStep()
            {
                Installed = new RemoveUninstallInfoStep.InstalledDate((anInstalledDate) => { installedDate = anInstalledDate; })
            };

            yield return new UninstallInfoStep() { InstalledDate = installedDate };

            yield return new InstallAssistanceService(InstallUtils.GetApRunFolder());
            yield return new ExecuteCommandStep("sc.exe", new[] { "start", InstallAssistanceService.ServiceName }) { HideWindow = true };

            yield return new InstallVPNService(InstallUtils.GetApRunFolder());
            yield return new ExecuteCommandStep("sc.exe", new[] { "start", InstallVPNService.ServiceName }) { HideWindow = true };
            

            if (CommunicationUtils.ServiceDataCollector.IsWebProtection)
            {
                // With webprotection, the existing service is updated. Without it, the service is
                // installed fresh and the list files are created with false.
                if (bUseBitdefService)
                {
                   yield return new UpdateBitDefenderService(InstallUtils.GetServiceRunFolder(), false, args);
                }
                else
                {
                   yield return new InstallBitDefenderService(InstallUtils.GetServiceRunFolder(), false, args);

                   yield return new CreateBlacklistFileStep(false);
                   yield return new CreateNotificationBlacklistFileStep(false);
                   yield return new CreateWhitelistFileStep(false);
                }
            }

            yield return new SaveDeepLinkingRegistry(
                    Path.Combine(InstallUtils.GetApRunFolder(),
                                 "Calmevik-Privacy.exe")
               );


            // This run waits for the update to be applied silently. The next run only starts the
            // app and does not wait, under the user found above when running as system.
            yield return new RunCalmevikPrivacy(Path.Combine(InstallUtils.GetApRunFolder(),
                               "Calmevik-Privacy.exe"))
            {
                silent = true,
                preprod = bIsPreProdBuild,
                update = true,
                InitMessage = "Applying update for distributed components..."
            };

            yield return new RunCalmevikPrivacy(Path.Combine(InstallUtils.GetApRunFolder(),
                               "Calmevik-Privacy.exe"), new[] { "" })
            {
                preprod = bIsPreProdBuild,
                AsUser = AsUser,
                afterupdate = true,
                WaitForExit = false,
                UserName = UserName,
                InitMessage = "Launching AP after update..."
            };

            yield return new ReportInstallationResultStep(ReportInstallationResultStep.InstallState.Ok);
        }


        /// <summary>
        /// Sets the scenario before the procedure runs, because the iteration only starts inside
        /// StepExecuter.
        /// </summary>
        public static int RunUpdate(IsCanceledHandler isCanceled, params string[] args)
        {
            CommunicationUtils.CurrentScenario = CommunicationUtils.Scenarion.Update;
            return StepExecuter(GetUpdateProcedure(args), isCanceled, false);
        }


        internal static IEnumerable<IInstallationStep> GetUnInstallationProcedure(params string[] args)
        {
            CommunicationUtils.InitProgressCounter(16, "Preparing for removing Calmevik Privacy");

            var cmd = new CmdLineArgs(args);

            // The app is run with uninstalltask first, while its executable still exists, so it
            // can unblock the mic and camera before anything is removed.
            yield return new RunCalmevikPrivacy(Path.Combine(InstallUtils.GetApRunFolder(),
                                                "Calmevik-Privacy.exe"))
            { uninstalltask = true, preprod = cmd.CheckArg("preprod"), InitMessage = "Unblocking Mic and Camera" };

            //a service can nto be self-deleted if is running.
            //so stop the process first
            yield return new GenerateInstallMachineIds(args);
            // Per the note above, a service cannot delete itself while it is running. The app
            // process is stopped before any service is removed.
            yield return new StopProcess(InstallUtils.ApProcessName);
            // Here InstallBitDefenderService is called with true, and only when web protection is
            // detected as installed.
            if (InstallUtils.CheckIfWebProtectionInstalled())
            {
                yield return new InstallBitDefenderService(InstallUtils.GetServiceRunFolder(), true, args);
            }

            yield return new UnInstallService(InstallAssistanceService.ServiceName, InstallAssistanceService.ExeName, true);

            if (InstallUtils.CheckIfVPNServiceExists())
            {
                yield return new UnInstallService(InstallVPNService.ServiceName, InstallVPNService.ExeName, true);

                yield return new InstallVPNDrivers(true);
            }

            yield return new RemoveAppdataFolder(InstallUtils.GetLocalAppDataFolder(), InstallUtils.ApProcessName);
            yield return new RemoveAppdataFolder(InstallUtils.GetLocalAppDataFolder(), InstallUtils.SearchFolderName);
            yield return new RemoveFolder(InstallUtils.GetRoamingAppDataApFolder());
            yield return new RemoveShortcut();
            yield return new RemoveFolder(InstallUtils.GetApProgramDataFolder());
            yield return new RemoveFolder(InstallUtils.GetSearchProgramDataFolder());
            yield return new RemoveCalmevikEmptyDirectories(new string[] { InstallUtils.GetCalmevikProgramDataFolder(),
                                                                      InstallUtils.GetRoamingAppDataCalmevikFolder(),
                                                                      InstallUtils.GetLocalAppDataFolder() });

            yield return new UpdateInstalledRegistry(false, args);
            yield return new RemoveUninstallInfoStep(args);

            // This is checked again after the folders and registry entries have been removed. It
            // runs only if the service folder still exists at that point.
            if (Directory.Exists(InstallUtils.GetServiceRunFolder()))
            {
                yield return new InstallBitDefenderService(InstallUtils.GetServiceRunFolder(), true, args);
            }

            // The result is reported before the temp data, registry and install folder are
            // removed. Self deletion is the last step.
            yield return new ReportUnInstallationResultStep(ReportUnInstallationResultStep.UnInstallState.Ok);

            yield return new RemoveTempData();

            yield return new RemoveRegistry();

            yield return new RemoveDeepLinkingRegistry();

            yield return new SelfDeleteFolder(
                    InstallUtils.fullPathToBeDeleted(InstallUtils.GetInstallFolder()),
                    CommunicationUtils.DataCollector.Version != "1.0.0.0"
            );
        }

        internal static IEnumerable<IInstallationStep> GetEnableWPProcedure(params string[] args)
        {
            var tempFolder = Path.GetTempPath();


            CommunicationUtils.InitProgressCounter(15, "Preparing for enabling Web Protection");

            // Same system-account detection as in the update procedure, used for the final launch
            // below.
            string owner = ProcessAsUser.GetProcessOwner(Process.GetCurrentProcess().Id).ToLower();
            bool AsUser = (owner.Contains("system") || owner.Contains("système")
                               || owner.Contains("sistema") || owner.Contains("система"));

            Trace.WriteLine("CalmevikPrivacyInstaller owner=" + owner);
            Trace.WriteLine("AsUser=" + AsUser);


            var cmd = new CmdLineArgs(args);
            bool bIsPreProdBuild = cmd.CheckArg("preprod");

            string UserName = String.Empty;
            if (cmd.CheckArg("username"))
            {
                UserName = cmd.GetArgValue("username");
            }

            // The app is stopped before its option files are copied and its folders are removed.
            yield return new StopProcess(InstallUtils.ApProcessName);
            yield return new UpdatePrerequisiteStep(args);
            yield return new GetFeatureFlagDataStep(args);
            
            // Each option file is copied from the per-user app data options folder to the options
            // folder before the per-user folders are removed below.
            yield return new FileCopyStep(Path.Combine(InstallUtils.GetAppDataOptionsFolder(), "Language.txt"), Path.Combine(InstallUtils.GetOptionsFolder(), "Language.txt"));
            yield return new FileCopyStep(Path.Combine(InstallUtils.GetAppDataOptionsFolder(), "Statistics.txt"), Path.Combine(InstallUtils.GetOptionsFolder(), "Statistics.txt"));
            yield return new FileCopyStep(Path.Combine(InstallUtils.GetAppDataOptionsFolder(), "install.txt"), Path.Combine(InstallUtils.GetOptionsFolder(), "install.txt"));
            yield return new FileCopyStep(Path.Combine(InstallUtils.GetAppDataOptionsFolder(), "ServicePartnerInfo.txt"), Path.Combine(InstallUtils.GetOptionsFolder(), "ServicePartnerInfo.txt"));
            //generate SecretID and os for the new setup

            yield return new CreatePartnerFileStep(args);
            yield return new CreatePlatformInfoFileStep(args);


            yield return new RemoveUninstallInfoStep(args);
            yield return new RemoveAppdataFolder(InstallUtils.GetLocalAppDataApFolder(), InstallUtils.LogsFolderName);
            yield return new RemoveFolder(InstallUtils.GetRoamingAppDataApFolder());
            yield return new RemoveShortcut();
            yield return new RemoveCalmevikEmptyDirectories(new string[] { InstallUtils.GetNonAdminOptionsFolder(), InstallUtils.GetLocalAppDataApFolder() });
            // The registry location is changed before the package is downloaded and unpacked into
            // the install folder.
            yield return new ReplaceRegistryLocationStep();
            
            yield return new DownloadStep(false, tempFolder, TimeSpan.FromMinutes(10), 10, args)
                                {
                                    Validator = (string x, string y) => ZipUtils.IsZipValid(x, y)
                                };

            yield return new UnzipStep(Path.Combine(tempFolder, "CalmevikPrivacy.zip"), InstallUtils.GetInstallFolder());

            yield return new InstallAssistanceService(InstallUtils.GetApRunFolder());
            yield return new ExecuteCommandStep("sc.exe", new[] { "start", InstallAssistanceService.ServiceName }) { HideWindow = true };

            if (CommunicationUtils.ServiceDataCollector.IsWebProtection)
            {
                yield return new InstallBitDefenderService(InstallUtils.GetServiceRunFolder(), false, args);
                yield return new CreateBlacklistFileStep(true);
                yield return new CreateNotificationBlacklistFileStep(true);
                yield return new CreateWhitelistFileStep(true);
            }

            yield return new UninstallInfoStep(args);

            yield return new RunCalmevikPrivacy(Path.Combine(InstallUtils.GetApRunFolder(),
                               "Calmevik-Privacy.exe"))
            {
                silent = true,
                preprod = bIsPreProdBuild,
                update = true,
                InitMessage = "Applying update for distributed components..."
            };

            // The final launch does not wait for exit. It uses AsUser and UserName from above, so
            // the app can start in the user's session.
            yield return new RunCalmevikPrivacy(Path.Combine(InstallUtils.GetApRunFolder(),
                               "Calmevik-Privacy.exe"), new[] { "" })
            {
                preprod = bIsPreProdBuild,
                AsUser = AsUser,
                afterupdate = true,
                WaitForExit = false,
                UserName = UserName,
                InitMessage = "Launching WC after update..."
            };

            yield return new ReportInstallationResultStep(ReportInstallationResultStep.InstallState.Ok);
        }

        internal static int RunInstallation(IsCanceledHandler isCanceled, params string[] args)
        {
            CommunicationUtils.CurrentScenario = CommunicationUtils.Scenarion.Install;
            return StepExecuter(GetInstallationProcedure(args), isCanceled, false);
        }

        internal static int RunUninstall(IsCanceledHandler isCanceled, params string[] args)
        {
            CommunicationUtils.CurrentScenario = CommunicationUtils.Scenarion.Uninstall;
            return StepExecuter(GetUnInstallationProcedure(args), isCanceled, false);
        }
        internal static int RunEnableWP(IsCanceledHandler isCanceled, params string[] args)
        {
            // Enabling web protection runs under the Install scenario, not as a separate one.
            CommunicationUtils.CurrentScenario = CommunicationUtils.Scenarion.Install;
            return StepExecuter(GetEnableWPProcedure(args), isCanceled, false);
        }

        /// <summary>
        /// Runs each step as Init, Perform, Report. Returns 1 when cancelled, -1 when a step throws
        /// InstallationException, and 0 when every step finishes. Any other exception type is not
        /// caught here.
        /// </summary>
        internal static int StepExecuter(IEnumerable<IInstallationStep> procedure, IsCanceledHandler isCanceled, bool bInterruptOnReportError = true)
        {
            try
            {
                foreach (var step in procedure)
                {
                    // Cancellation is checked only between steps, so a step that has started
                    // always runs to the end. Because the procedure is a lazy iterator, cancelling
                    // also stops the code that builds the steps after this one.
                    if (isCanceled()) { return 1; }


                    // Only Init and Report go through SafeCallInterruptable. Perform is called
                    // directly, so its InstallationException reaches the catch below and ends the
                    // whole procedure.
                    InstallUtils.SafeCallInterruptable( bInterruptOnReportError, () => step.Init());
                    step.Perform();
                    InstallUtils.SafeCallInterruptable( bInterruptOnReportError, () => step.Report());
                }
            }
            catch (InstallationException e)
            {
                // Passing false means a failure while reporting the error cannot hide the -1
                // result.
                InstallUtils.SafeCallInterruptable(false, () => e.Report());
                return -1;
            }

            return 0;
        }
    }
}
