/*
 * Runs both uninstall procedures against an install prepared inside a Sandbox, then checks what is
 * left: folders, install marks, uninstall entries and the CompleteUninstall report. Each test
 * first builds the state an install leaves by performing the install steps directly. The all-users
 * test runs the leading part of Controller's procedure and then a listed sequence of its remaining
 * steps. The per-user test runs NonAdminController.RunUninstall from start to end.
 */
using System.IO;
using System.Linq;
using ap.installer.AppCore;
using ap.installer.Utils;
using Xunit;

namespace ap.installer.Tests
{
    /// <summary>
    /// The uninstall procedures as far as Mono runs them.
    /// </summary>
    public class UninstallTests
    {
        [Fact]
        public void UninstallForAllUsers()
        {
            using (var sandbox = new Sandbox())
            {
                // The procedure's leading steps start the app placed here with --uninstalltask.
                string app = Sandbox.PlaceApp(Path.Combine(InstallUtils.GetApRunFolder(), InstallUtils.ApProcessName));
                new UninstallInfoStep("--silent").Perform();
                new UpdateInstalledRegistry(true, "--silent").Perform();
                // A local app-data folder whose name starts with the process name, which
                // RemoveAppdataFolder is expected to delete.
                string settings = Directory.CreateDirectory(Path.Combine(InstallUtils.GetLocalAppDataFolder(), InstallUtils.ApProcessName + "_Url_1a2b")).FullName;
                // The Uninstall scenario makes the closing report a CompleteUninstall event.
                CommunicationUtils.CurrentScenario = CommunicationUtils.Scenarion.Uninstall;

                // The procedure up to the services, which Mono has not; then its steps past them.
                int services = Controller.StepExecuter(Controller.GetUnInstallationProcedure().TakeWhile(step => !(step is StopProcess)), () => false);
                // RemoveAppdataFolder is given the process name, which is the prefix of the
                // settings folder created above.
                int rest = Controller.StepExecuter(new IInstallationStep[]
                {
                    new RemoveAppdataFolder(InstallUtils.GetLocalAppDataFolder(), InstallUtils.ApProcessName),
                    new RemoveFolder(InstallUtils.GetApProgramDataFolder()),
                    new RemoveCalmevikEmptyDirectories(InstallUtils.GetCalmevikProgramDataFolder(), InstallUtils.GetRoamingAppDataCalmevikFolder(), InstallUtils.GetLocalAppDataFolder()),
                    new UpdateInstalledRegistry(false),
                    new RemoveUninstallInfoStep(),
                    new ReportUnInstallationResultStep(ReportUnInstallationResultStep.UnInstallState.Ok)
                }, () => false);

                // A 0 from each run means every step in it succeeded.
                Assert.Equal(new[] { 0, 0 }, new[] { services, rest });
                Assert.Equal(new[] { "--uninstalltask" }, Sandbox.RunsOf(app));
                Assert.False(Directory.Exists(settings));
                Assert.False(Directory.Exists(InstallUtils.GetCalmevikProgramDataFolder()));
                Assert.False(InstallUtils.IsApInstalled());
                Assert.Empty(InstallTests.UninstallEntries(Microsoft.Win32.Registry.LocalMachine));
                // The single CompleteUninstall report must carry Sandbox.InstallId.
                Assert.Contains(Sandbox.InstallId, Sandbox.Requests("stats-events.example/v1/event-stat-AP?Type=CompleteUninstall").Single().Value);
            }
        }

        [Fact]
        public void UninstallForTheCurrentUser()
        {
            using (var sandbox = new Sandbox())
            {
                Sandbox.PlaceApp(Path.Combine(InstallUtils.GetApRunFolderNonAdmin(), InstallUtils.ApProcessName));
                new UninstallInfoStep("--nonadmin").Perform();
                new UpdateInstalledRegistry(true, "--nonadmin").Perform();
                // The per-user mark, the uninstall entry and this logs folder all have to be
                // removed by RunUninstall.
                string logs = Directory.CreateDirectory(Path.Combine(InstallUtils.GetLocalAppDataApFolder(), InstallUtils.LogsFolderName)).FullName;

                int result = NonAdminController.RunUninstall(() => false, "--nonadmin");

                // The failure message is DataCollector.ErrorDescription, so a failing run shows
                // which step broke.
                Assert.True(result == 0, CommunicationUtils.DataCollector.ErrorDescription);
                Assert.False(InstallUtils.IsApNonAdminInstalled());
                Assert.Empty(InstallTests.UninstallEntries(Microsoft.Win32.Registry.CurrentUser));
                Assert.False(Directory.Exists(logs));
                // The per-user options folder is expected to be gone as well.
                Assert.False(Directory.Exists(InstallUtils.GetNonAdminOptionsFolder()));
                Assert.Contains(Sandbox.InstallId, Sandbox.Requests("stats-events.example/v1/event-stat-AP?Type=CompleteUninstall").Single().Value);
            }
        }
    }
}
