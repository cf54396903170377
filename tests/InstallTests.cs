using System;
using System.IO;
using System.Linq;
using System.Text;
using ap.installer.AppCore;
using ap.installer.Exception;
using ap.installer.Utils;
using Microsoft.Win32;
using Xunit;

namespace ap.installer.Tests
{
    /// <summary>
    /// The install procedures as far as Mono runs them, and the download and thank-you page they rest on.
    /// </summary>
    public class InstallTests
    {
        private const string ProductKey = @"SOFTWARE\Calmevik\Calmevik Privacy";

        [Fact]
        public void InstallForAllUsersRunsUpToTheFirstService()
        {
            using (var sandbox = new Sandbox())
            {
                string packageUrl = sandbox.Answer("package.zip", Sandbox.Package());
                sandbox.Answer("featureflags.vendor.example/api/Update/AP", Encoding.UTF8.GetBytes("{\"url\":\"" + packageUrl + "\"}"));
                CommunicationUtils.CurrentScenario = CommunicationUtils.Scenarion.Install;

                var procedure = Controller.GetInstallationProcedure().TakeWhile(step => !(step is InstallAssistanceService));
                int result = Controller.StepExecuter(procedure, () => false);

                Assert.True(result == 0, CommunicationUtils.DataCollector.ErrorDescription);
                Assert.True(File.Exists(Path.Combine(InstallUtils.GetApRunFolder(), InstallUtils.ApProcessName)));
                Assert.Equal(Sandbox.InstallId, CommunicationUtils.DataCollector.InstallId);
                string machineId = (string)Registry.LocalMachine.OpenSubKey(ProductKey).GetValue("MachineId");
                Assert.Equal(Guid.Parse(machineId).ToString(), CommunicationUtils.DataCollector.MachineId);

                // The link protocol the procedure registers after the services: the app's path has spaces.
                string app = Path.Combine(InstallUtils.GetApRunFolder(), InstallUtils.ApProcessName);
                new SaveDeepLinkingRegistry(app).Perform();
                Assert.Equal("\"" + app + "\" \"%1\"", Registry.ClassesRoot.OpenSubKey(@"CalmevikPrivacy\shell\open\command").GetValue(""));
            }
        }

        [Fact]
        public void InstallForTheCurrentUser()
        {
            using (var sandbox = new Sandbox())
            {
                string url = sandbox.Answer("package.zip", Sandbox.Package());
                CommunicationUtils.CurrentScenario = CommunicationUtils.Scenarion.Install;
                var procedure = NonAdminController.GetInstallationProcedure("--nonadmin", "--runbundle", "--url=" + url, "--partner=p1", "--campaign=c1", "--geo=us");

                int result = NonAdminController.StepExecuter(procedure.TakeWhile(step => !(step is ReportInstallationResultStep)), () => false);

                Assert.True(result == 0, CommunicationUtils.DataCollector.ErrorDescription);
                string app = Path.Combine(InstallUtils.GetApRunFolderNonAdmin(), InstallUtils.ApProcessName);
                Assert.Equal(new[] { "--install|--geo=us", "--afterinstall" }, Sandbox.RunsOf(app, 2));
                Assert.True(InstallUtils.IsApNonAdminInstalled());
                Assert.False(InstallUtils.IsApInstalled());
                RegistryKey entry = UninstallEntries(Registry.CurrentUser).Single();
                Assert.Equal("2.1.0.0", entry.GetValue("DisplayVersion"));
                Assert.EndsWith(" --uninstall --nonadmin --runbundle", (string)entry.GetValue("UninstallString"));
                Assert.NotNull(Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains\calmevik.com"));
                Assert.True(File.Exists(Path.Combine(InstallUtils.GetAppDataOptionsFolder(), StringUtils.LanguageTxtFileName)));
                Assert.Equal(new[] { "p1", "c1" }, new[] { InstallUtils.GetPartnerId(), InstallUtils.GetCampaignId() });
            }
        }

        [Fact]
        public void CancelStopsBetweenStepsAndTheCleanUpRemovesTheInstall()
        {
            using (var sandbox = new Sandbox())
            {
                string[] args = { "--nonadmin", "--url=" + sandbox.Answer("package.zip", Sandbox.Package()) };
                int asked = 0;

                // Asked before each step: the sixth, after the package is unpacked, is cancelled.
                int result = NonAdminController.RunInstallation(() => ++asked > 5, args);

                Assert.Equal(1, result);
                Assert.True(File.Exists(Path.Combine(InstallUtils.GetApRunFolderNonAdmin(), InstallUtils.ApProcessName)));
                Assert.Empty(UninstallEntries(Registry.CurrentUser));
                // What the progress view runs when the result is 1 and --noclean is not given.
                Assert.Equal(0, NonAdminController.RunUninstall(() => false, args));
                Assert.False(Directory.Exists(InstallUtils.GetNonAdminOptionsFolder()));
            }
        }

        [Fact]
        public void AFailedStepEndsTheInstallAndDescribesItself()
        {
            using (var sandbox = new Sandbox())
            {
                string url = sandbox.Answer("package.zip", Encoding.UTF8.GetBytes("not a package"));

                int result = NonAdminController.RunInstallation(() => false, "--nonadmin", "--url=" + url);

                Assert.Equal(-1, result);
                Assert.StartsWith("DownloadException failed DownloadStep", CommunicationUtils.DataCollector.ErrorDescription);
                Assert.False(Directory.Exists(InstallUtils.GetApRunFolderNonAdmin()));
            }
        }

        [Fact]
        public void DownloadTriesAgainUntilThePackageIsValid()
        {
            using (var sandbox = new Sandbox())
            {
                string url = sandbox.Answer("package.zip", null, Encoding.UTF8.GetBytes("cut short"), Sandbox.Package());
                var step = new DownloadStep(false, sandbox.Root, TimeSpan.FromSeconds(10), 4, "--url=" + url) { Validator = ZipUtils.IsZipValid };

                step.Perform();

                Assert.Equal(3, Sandbox.Requests("package.zip").Count);
                Assert.True(ZipUtils.IsZipValid(Path.Combine(sandbox.Root, StringUtils.APZipFileName)));
            }
        }

        [Fact]
        public void DownloadGivesUpWhenTheValidatorRefusesEveryTry()
        {
            using (var sandbox = new Sandbox())
            {
                string url = sandbox.Answer("package.zip", Encoding.UTF8.GetBytes("not a package"));
                var step = new DownloadStep(false, sandbox.Root, TimeSpan.FromSeconds(10), 3, "--url=" + url) { Validator = ZipUtils.IsZipValid };

                var failure = Assert.Throws<DownloadException>(() => step.Perform());

                Assert.Same(step, failure.Step);
                Assert.Equal(3, Sandbox.Requests("package.zip").Count);
            }
        }

        [Fact]
        public void ThankYouPageOpensWithPartnerAndCampaignInTheBrowserTheSwitchNames()
        {
            using (var sandbox = new Sandbox())
            {
                string chrome = Sandbox.PlaceApp(Path.Combine(sandbox.Root, "bin", StringUtils.ChromeEXEName));
                CommunicationUtils.DataCollector.Partner = "p1";
                CommunicationUtils.DataCollector.Campaign = "c1";

                new LaunchThankYouPageStep("--thankyou", "--tych").Perform();

                Assert.Equal(new[] { "https://www.product.example/calmevik-privacy/thank-you?partner=p1&campaign=c1" }, Sandbox.RunsOf(chrome));
            }
        }

        internal static RegistryKey[] UninstallEntries(RegistryKey hive)
        {
            RegistryKey uninstall = hive.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");
            return uninstall.GetSubKeyNames().Select(name => uninstall.OpenSubKey(name))
                            .Where(entry => (string)entry.GetValue("DisplayName") == InstallUtils.Product).ToArray();
        }
    }
}
