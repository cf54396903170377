/*
 * Checks single installer rules one at a time, each inside a Sandbox that the using block
 * disposes: command-line parsing, zip extraction, starting the app, progress and flow reports,
 * error reports, and the files and registry marks one step leaves for another to read. Steps are
 * built directly and run either through Perform or through a controller's StepExecuter. Results
 * are read back from disk, from the registry and from the requests the sandbox records.
 * CurrentScenario and ReportProgress are static, so any test that sets them changes state that
 * other tests share.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using ap.installer.AppCore;
using ap.installer.Exception;
using ap.installer.UI;
using ap.installer.Utils;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using Xunit;

namespace ap.installer.Tests
{
    /// <summary>
    /// The rules the jobs rest on: the command line, the package, the app's command line, the
    /// reports, and what one step writes for another to read.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void CommandLineSwitches()
        {
            // The arguments mix the prefixes --, / and - with bare words. They also include a
            // value that itself holds '=', a repeated switch, a bare switch that later gets a
            // value, and entries with an empty name; Installer.exe comes first, as in a raw
            // argument list.
            var cmd = new CmdLineArgs("Installer.exe", "--NonAdmin", "/url=http://host/a=b", "-geo=us", "-geo=de", "silent", "--silent=1", "--homepage=x", "=skipped", "");

            // Names are matched without their prefix and without regard to case, so --NonAdmin
            // answers to nonadmin, but a name given with its dashes does not match.
            Assert.True(cmd.CheckArg("nonadmin"));
            Assert.False(cmd.CheckArg("--nonadmin"));
            Assert.Equal("http://host/a=b", cmd.GetArgValue("URL"));
            // When a switch repeats, the later value wins: -geo=us followed by -geo=de gives de.
            Assert.Equal("de", cmd.GetArgValue("geo"));
            // The bare silent entry does not hide the later --silent=1, and its value 1 is
            // returned.
            Assert.Equal("1", cmd.GetArgValue("silent"));
            // A value that is not a number, x here, reads as 0 instead of throwing.
            Assert.Equal(0, cmd.GetIntArgValue("homepage"));
            // A switch that is absent yields null.
            Assert.Null(cmd.GetArgValue("consent"));
            // An empty name is not reported as present, even though the list holds an empty entry
            // and one that starts with '='.
            Assert.False(cmd.CheckArg(string.Empty));
        }

        [Fact]
        public void PackageIsUnpackedIntoItsFolderOnly()
        {
            using (var sandbox = new Sandbox())
            {
                string zip = Path.Combine(sandbox.Root, "package.zip");
                using (var stream = new ZipOutputStream(File.Create(zip)))
                {
                    // The second entry climbs out of the target folder with ../, so extraction has
                    // to keep every file inside the folder it is given.
                    foreach (string name in new[] { "Application/Options/a.txt", "../climbed.txt" })
                    {
                        stream.PutNextEntry(new ZipEntry(name));
                        // Each entry's content is its own name; the names are ASCII, so the UTF-8
                        // byte count equals name.Length.
                        stream.Write(Encoding.UTF8.GetBytes(name), 0, name.Length);
                    }
                }
                string folder = Path.Combine(sandbox.Root, "out");
                // A plain text file with a .zip name serves as the archive that fails validation.
                File.WriteAllText(Path.Combine(sandbox.Root, "broken.zip"), "not a zip");

                // The folder is not created beforehand, so extraction has to create it along with
                // the Application/Options subfolders.
                ZipUtils.ExtractZipFile(zip, null, folder);

                Assert.Equal("Application/Options/a.txt", File.ReadAllText(Path.Combine(folder, "Application", "Options", "a.txt")));
                // If ../ were followed, climbed.txt would land in sandbox.Root; the test expects
                // it to be absent there.
                Assert.False(File.Exists(Path.Combine(sandbox.Root, "climbed.txt")));
                Assert.False(ZipUtils.IsZipValid(Path.Combine(sandbox.Root, "broken.zip")));
                // UnzipStep reports a bad archive as UnzipException, and the exception's Step
                // property holds the UnzipStep that failed.
                var failure = Assert.Throws<UnzipException>(() => new UnzipStep(Path.Combine(sandbox.Root, "broken.zip"), folder).Perform());
                Assert.IsType<UnzipStep>(failure.Step);
            }
        }

        [Fact]
        public void AppRunsWithItsArgumentsThenTheSwitchesThatAreSet()
        {
            using (var sandbox = new Sandbox())
            {
                // PlaceApp returns the path it writes; Sandbox.RunsOf later gives one entry per
                // start of that app, with its arguments joined by '|'.
                string app = Sandbox.PlaceApp(Path.Combine(sandbox.Root, "app", InstallUtils.ApProcessName));

                // The constructor's own arguments come first, then one switch for each property
                // that is set; geo carries its value after '='.
                new RunCalmevikPrivacy(app, "--first") { silent = true, update = true, geo = "us", featureassistant = true }.Perform();

                // Exactly one run is recorded, and its switches follow --first in the order
                // silent, update, geo, featureassistant.
                Assert.Equal(new[] { "--first|--silent|--update|--geo=us|--featureassistant" }, Sandbox.RunsOf(app));
                // A path with no file behind it makes Perform throw ExecuteCommandException.
                Assert.Throws<ExecuteCommandException>(() => new RunCalmevikPrivacy(Path.Combine(sandbox.Root, "missing.exe")).Perform());
            }
        }

        [Fact]
        public void StepsShowProgressWhenTheyStartAndReportTheirFlow()
        {
            using (var sandbox = new Sandbox())
            {
                var progress = new List<int>();
                // The handler keeps only the step count that each progress event carries.
                CommunicationUtils.ProgressHandler handler = (totalSteps, msg) => progress.Add(totalSteps);
                CommunicationUtils.ReportProgress += handler;
                try
                {
                    // Initializing the counter raises the first event, carrying the total of 2.
                    CommunicationUtils.InitProgressCounter(2, "Preparing");
                    // RemoveFolder targets a folder that was never created, yet the run still
                    // sends both a start report and a done report.
                    Controller.StepExecuter(new IInstallationStep[] { new RemoveFolder(Path.Combine(sandbox.Root, "old")) }, () => false);
                }
                finally
                {
                    // Unsubscribing in finally stops the static event from adding to this test's
                    // list afterwards, even when the steps throw.
                    CommunicationUtils.ReportProgress -= handler;
                }

                // The 2 comes from initialization and the 0 from the step starting.
                Assert.Equal(new[] { 2, 0 }, progress);
                var flow = Sandbox.Requests("flow.telemetry.example/v1/event-stat?Type=InstallerFlow");
                Assert.Equal(2, flow.Count);
                // Both the start report and the end report name the step by its class name.
                Assert.All(flow, report => Assert.Contains("\"Step\":\"RemoveFolder\"", report.Value));
                // Only the second report, sent when the step finishes, carries Done true.
                Assert.Contains("\"Done\":true", flow[1].Value);
            }
        }

        [Fact]
        public void ReportsGoOnWhenTheEventServiceAnswersAcceptedRatherThanOk()
        {
            using (var sandbox = new Sandbox())
            {
                // Every flow report the sandbox receives is answered with 202 Accepted.
                sandbox.Status("flow.telemetry.example/v1/event-stat?Type=InstallerFlow&ProductID=ap&EventVersion=1", HttpStatusCode.Accepted);

                for (int i = 0; i < 3; i++)
                {
                    CommunicationUtils.SendFlowReport("Step", "Report " + i);
                }

                // All three reports reach the service, so an Accepted answer does not stop later
                // reports.
                Assert.Equal(3, Sandbox.Requests("flow.telemetry.example/v1/event-stat?Type=InstallerFlow").Count);
            }
        }

        [Fact]
        public void AnUninstallErrorIsReportedWithItsDescription()
        {
            using (var sandbox = new Sandbox())
            {
                // With the Uninstall scenario, a failure is sent as an ErrorUninstall event.
                CommunicationUtils.CurrentScenario = CommunicationUtils.Scenarion.Uninstall;
                // Deleting the current user's Uninstall key leaves RemoveUninstallInfoStep nothing
                // to remove, and that makes it fail.
                Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");

                int result = NonAdminController.StepExecuter(new IInstallationStep[] { new RemoveUninstallInfoStep("--nonadmin") }, () => false);

                // StepExecuter turns the failure into -1 instead of letting the exception escape.
                Assert.Equal(-1, result);
                string report = Sandbox.Requests("stats-events.example/v1/event-stat-AP?Type=ErrorUninstall").Single().Value;
                // The description names the exception type, the word failed and the step that
                // failed.
                Assert.Contains("CreateUninstallException failed RemoveUninstallInfoStep", report);
            }
        }

        [Fact]
        public void PartnerAndUninstallInfoFilesReachTheUninstallWindow()
        {
            using (var sandbox = new Sandbox())
            {
                Sandbox.PlaceApp(Path.Combine(InstallUtils.GetApRunFolder(), InstallUtils.ApProcessName));

                // Partner and campaign are taken from their switches.
                new CreatePartnerFileStep("--partner=p1", "--campaign=c1").Perform();
                new UninstallInfoStep("--silent").Perform();

                var window = new UninstallMainWindowViewModel();
                // A new view model reads partner, campaign and version only from what the two
                // steps left behind; none of it is handed to it directly.
                Assert.Equal(new[] { "p1", "c1", "2.1.0.0" }, new[] { window.PartnerID, window.CampaignId, window.VersionType });
                // InstallUtils reads the same two values back from the partner file.
                Assert.Equal(new[] { "p1", "c1" }, new[] { InstallUtils.GetPartnerId(), InstallUtils.GetCampaignId() });
            }
        }

        [Fact]
        public void InstallMarkIsSetAndRemovedForItsKindOfInstall()
        {
            using (var sandbox = new Sandbox())
            {
                // Setting the mark for --nonadmin sets only the per-user mark.
                new UpdateInstalledRegistry(true, "--nonadmin").Perform();
                Assert.Equal(new[] { true, false }, new[] { InstallUtils.IsApNonAdminInstalled(), InstallUtils.IsApInstalled() });

                // Marking an all-users install and then clearing the per-user one leaves the
                // all-users mark in place, so the two marks are independent.
                new UpdateInstalledRegistry(true, "--silent").Perform();
                new UpdateInstalledRegistry(false, "--nonadmin").Perform();
                Assert.Equal(new[] { false, true }, new[] { InstallUtils.IsApNonAdminInstalled(), InstallUtils.IsApInstalled() });
                // After these steps, the product key under LocalMachine holds RevertHP as the
                // integer 1.
                Assert.Equal(1, Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Calmevik\Calmevik Privacy").GetValue("RevertHP"));
            }
        }

        [Fact]
        public void UpdateWithoutAStoredPathPointsWebProtectionAtTheRoamingAppData()
        {
            using (var sandbox = new Sandbox())
            {
                // No wppath is stored beforehand, so the step has to supply one itself.
                new SaveWPPathToRegistry(false).Perform();

                string wppath = (string)Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Calmevik\Calmevik Privacy").GetValue("wppath");
                // The fallback is APAppDataPath, and it must be an absolute path.
                Assert.Equal(InstallUtils.APAppDataPath, wppath);
                Assert.True(Path.IsPathRooted(wppath));
            }
        }
    }
}
