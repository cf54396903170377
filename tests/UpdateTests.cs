/*
 * Runs the update and enable-web-protection step lists against installs prepared in a Sandbox,
 * which also answers the package, feature-flag and report requests. Each list is a lazy iterator
 * driven by Controller.StepExecuter, so a step is built only after the one before it has run, and
 * values set by an earlier step's callback reach later constructors. The update test runs once for
 * each install kind and checks the new files, the rewritten option files and the kept install
 * date. The second test checks that a per-user install ends up registered for all users, with its
 * partner data intact.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ap.installer.AppCore;
using ap.installer.Utils;
using Microsoft.Win32;
using Xunit;

namespace ap.installer.Tests
{
    /// <summary>
    /// The update and enable-web-protection procedures start by asking WMI who owns the installer,
    /// which Mono cannot: these tests run the steps those procedures build, in their order, up to
    /// the first one that needs Windows services.
    /// </summary>
    public class UpdateTests
    {
        /// <summary>
        /// The all-users product key, where the moved install's MachineId is expected.
        /// </summary>
        private const string ProductKey = @"SOFTWARE\Calmevik\Calmevik Privacy";

        [Theory]
        [InlineData("--silent")]
        [InlineData("--nonadmin")]
        public void UpdateReplacesThePackageAndKeepsTheInstallDate(string installKind)
        {
            using (var sandbox = new Sandbox())
            {
                // This one flag picks the run folder, options folder, install folder and registry
                // hive for the rest of the test.
                bool nonAdmin = installKind == "--nonadmin";
                string runFolder = nonAdmin ? InstallUtils.GetApRunFolderNonAdmin() : InstallUtils.GetApRunFolder();
                string options = nonAdmin ? InstallUtils.GetAppDataOptionsFolder() : InstallUtils.GetOptionsFolder();
                Sandbox.PlaceApp(Path.Combine(runFolder, InstallUtils.ApProcessName));
                // An entry dated 20240101 stands for the install being updated; the update has to
                // carry this date over.
                new UninstallInfoStep(installKind) { InstalledDate = "20240101" }.Perform();
                // install.txt starts with platform internal; after the update, platform becomes
                // prod while channel stays beta.
                File.WriteAllText(Path.Combine(options, StringUtils.InstallTxtFileName), "{\"platform\":\"internal\",\"channel\":\"beta\"}");
                // The feature-flag answer ends up, unchanged, as the config file.
                sandbox.Answer("featureflags.vendor.example/api/feature/AP", Encoding.UTF8.GetBytes("{\"webprotection\":true}"));
                // Answer serves the bytes and returns the URL they are served at, which becomes
                // the --url switch.
                string[] args = { installKind, "--update", "--url=" + sandbox.Answer("package.zip", Sandbox.Package("Application/new.txt")) };
                CommunicationUtils.CurrentScenario = CommunicationUtils.Scenarion.Update;

                int result = Controller.StepExecuter(UpdateSteps(args, nonAdmin ? InstallUtils.GetInstallFolderNonAdmin() : InstallUtils.GetInstallFolder()), () => false);

                Assert.True(result == 0, CommunicationUtils.DataCollector.ErrorDescription);
                Assert.True(File.Exists(Path.Combine(runFolder, "new.txt")));
                Assert.Equal("{\"webprotection\":true}", File.ReadAllText(Path.Combine(options, StringUtils.ConfigTxtFileName)));
                Assert.Equal("{\"platform\":\"prod\",\"channel\":\"beta\"}", File.ReadAllText(Path.Combine(options, StringUtils.InstallTxtFileName)));
                // Single: the old entry was removed and exactly one new entry was written.
                RegistryKey entry = InstallTests.UninstallEntries(nonAdmin ? Registry.CurrentUser : Registry.LocalMachine).Single();
                Assert.Equal("20240101", entry.GetValue("InstallDate"));
            }
        }

        /// <summary>
        /// Controller.GetUpdateProcedure's steps (NonAdminController's are the same but the
        /// VPN service's) up to the services. Lazy as there: the uninstall entry is written with
        /// the date the removal of the old one handed on.
        /// </summary>
        private static IEnumerable<IInstallationStep> UpdateSteps(string[] args, string installFolder)
        {
            // Set by RemoveUninstallInfoStep's Installed callback when that step runs, and read
            // when the next step is built.
            string installedDate = null;
            yield return new GetFeatureFlagDataStep(args);
            yield return new UpdatePrerequisiteStep(args);
            yield return new GenerateInstallMachineIds(args);
            yield return new StopProcess(InstallUtils.ApProcessName);
            // The Validator rejects a download that is not a valid zip.
            yield return new DownloadStep(false, Path.GetTempPath(), TimeSpan.FromMinutes(10), 10, args) { Validator = ZipUtils.IsZipValid };
            // The archive is read from the same temp folder under APZipFileName, where the
            // download has to have saved it.
            yield return new UnzipStep(Path.Combine(Path.GetTempPath(), StringUtils.APZipFileName), installFolder);
            yield return new CreateConfigFile(args);
            yield return new ChangePlatformInfoFileStep(args);
            // The callback stores the old entry's install date in the captured local.
            yield return new RemoveUninstallInfoStep(args) { Installed = date => installedDate = date };
            // This initializer runs only when StepExecuter asks for this step, after the removal
            // has run; materializing the sequence first, with ToList for instance, would build it
            // with a null date.
            yield return new UninstallInfoStep(args) { InstalledDate = installedDate };
        }

        [Fact]
        public void EnableWebProtectionMovesAPerUserInstallToAllUsers()
        {
            using (var sandbox = new Sandbox())
            {
                Sandbox.PlaceApp(Path.Combine(InstallUtils.GetApRunFolderNonAdmin(), InstallUtils.ApProcessName));
                new UpdateInstalledRegistry(true, "--nonadmin").Perform();
                new GenerateInstallMachineIds("--nonadmin").Perform();
                new CreateLanguageFileStep("--nonadmin").Perform();
                new UninstallInfoStep("--nonadmin").Perform();
                // Together these steps lay out a per-user install: app, mark, machine ids,
                // language file, uninstall entry and partner file.
                new CreatePartnerFileStep("--nonadmin", "--partner=acme", "--campaign=spring").Perform();
                // Enable web protection starts as a new process, which knows no partner yet.
                CommunicationUtils.DataCollector.Partner = CommunicationUtils.DataCollector.Campaign = string.Empty;
                // There is no install-kind switch, only --enablewp and the package URL served by
                // the sandbox.
                string[] args = { "--enablewp", "--url=" + sandbox.Answer("package.zip", Sandbox.Package()) };
                // The move is reported under the Install scenario.
                CommunicationUtils.CurrentScenario = CommunicationUtils.Scenarion.Install;

                int result = Controller.StepExecuter(EnableWebProtectionSteps(args), () => false);

                Assert.True(result == 0, CommunicationUtils.DataCollector.ErrorDescription);
                // Language.txt has been copied over from the per-user options folder.
                Assert.True(File.Exists(Path.Combine(InstallUtils.GetOptionsFolder(), StringUtils.LanguageTxtFileName)));
                Assert.False(Directory.Exists(InstallUtils.GetRoamingAppDataApFolder()));
                // MachineId now sits under the all-users product key and equals the id
                // DataCollector holds.
                Assert.Equal(CommunicationUtils.DataCollector.MachineId, Registry.LocalMachine.OpenSubKey(ProductKey).GetValue("MachineId"));
                Assert.False(InstallUtils.IsApNonAdminInstalled());
                Assert.Empty(InstallTests.UninstallEntries(Registry.CurrentUser));
                // Partner and campaign come back even though DataCollector's values were cleared,
                // so they have to come from the files copied over.
                Assert.Equal(new[] { "acme", "spring" }, new[] { InstallUtils.GetPartnerId(), InstallUtils.GetCampaignId() });
                // After the package is unzipped into the all-users install folder, the all-users
                // run folder holds the app.
                Assert.True(File.Exists(Path.Combine(InstallUtils.GetApRunFolder(), InstallUtils.ApProcessName)));
            }
        }

        /// <summary>
        /// Controller.GetEnableWPProcedure's steps after its WMI call, up to the services.
        /// </summary>
        private static IEnumerable<IInstallationStep> EnableWebProtectionSteps(string[] args)
        {
            // Download and unzip share one temp folder, so the archive is found where it was
            // saved.
            string tempFolder = Path.GetTempPath();
            // The running app is stopped before any of its files are copied or removed.
            yield return new StopProcess(InstallUtils.ApProcessName);
            yield return new UpdatePrerequisiteStep(args);
            yield return new GetFeatureFlagDataStep(args);
            // The four option files move from the per-user to the all-users options folder before
            // any removal step in this list runs.
            foreach (string file in new[] { "Language.txt", "Statistics.txt", "install.txt", "ServicePartnerInfo.txt" })
            {
                yield return new FileCopyStep(Path.Combine(InstallUtils.GetAppDataOptionsFolder(), file), Path.Combine(InstallUtils.GetOptionsFolder(), file));
            }
            // This step gets no partner switches, and it runs after the copies.
            yield return new CreatePartnerFileStep(args);
            yield return new CreatePlatformInfoFileStep(args);
            // From here on the per-user traces are removed: uninstall entry, logs, roaming folder,
            // shortcut, and then the empty directories left behind.
            yield return new RemoveUninstallInfoStep(args);
            yield return new RemoveAppdataFolder(InstallUtils.GetLocalAppDataApFolder(), InstallUtils.LogsFolderName);
            yield return new RemoveFolder(InstallUtils.GetRoamingAppDataApFolder());
            yield return new RemoveShortcut();
            yield return new RemoveCalmevikEmptyDirectories(InstallUtils.GetNonAdminOptionsFolder(), InstallUtils.GetLocalAppDataApFolder());
            // This runs before the download; afterwards the test expects MachineId under the
            // all-users product key.
            yield return new ReplaceRegistryLocationStep();
            yield return new DownloadStep(false, tempFolder, TimeSpan.FromMinutes(10), 10, args) { Validator = ZipUtils.IsZipValid };
            // The package goes to the all-users install folder, and the test then expects the app
            // in the all-users run folder.
            yield return new UnzipStep(Path.Combine(tempFolder, StringUtils.APZipFileName), InstallUtils.GetInstallFolder());
        }
    }
}
