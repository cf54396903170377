/*
 * Manages the web-protection components through sc.exe and InstallUtils registry helpers, in one
 * direction fixed at construction. Installing writes the registry first, then creates DCIService
 * from the executable in the given folder and starts it. Removing stops and deletes both the
 * service and the bddci driver, then clears the registry. Every sc.exe call goes through Sc.
 */
using System;
using System.IO;
using ap.installer.Utils;

namespace ap.installer.AppCore
{
    /// <summary>
    /// Installs the web-protection service (DCIService) with its registry and starts it; with
    /// remove, stops and deletes the service and its bddci driver and removes the registry.
    /// </summary>
    internal class InstallBitDefenderService : IInstallationStep
    {
        internal const string ServiceName = "DCIService";
        internal const string DriverName = "bddci";

        private readonly string _folder;
        private readonly bool _remove;
        private readonly string[] _args;

        /// <summary>
        /// folder is used only when installing; remove sets the direction for Init, Perform and
        /// Report alike.
        /// </summary>
        public InstallBitDefenderService(string folder, bool remove, params string[] args)
        {
            _folder = folder;
            _remove = remove;
            _args = args;
        }

        public string StepName { get { return "InstallBitDefenderService"; } }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, _remove ? "Removing web protection service ..." : "Installing web protection service ...", false);
        }

        public void Perform()
        {
            try
            {
                if (_remove)
                {
                    // Each entry is stopped before it is deleted, and the service is handled
                    // before the driver. A command that throws ends the loop, leaving later
                    // entries and the registry in place.
                    foreach (string name in new[] { ServiceName, DriverName })
                    {
                        Sc("stop", name);
                        Sc("delete", name);
                    }
                    // The registry is cleared only after both entries have been processed.
                    InstallUtils.RemoveWebProtectionRegistry();
                }
                else
                {
                    // The preprod switch is passed to the registry helper, which decides what it
                    // writes. This runs before the service is created, so the registry is in place
                    // before the service starts.
                    InstallUtils.GenerateWebProtectionRegistry(new CmdLineArgs(_args).CheckArg("preprod"));
                    // Same sc.exe token form as InstallAssistanceService: option names ending in =
                    // and the quoted executable path as separate arguments.
                    Sc("create", ServiceName, "binPath=", "\"" + Path.Combine(_folder, StringUtils.DCIServiceEXEName) + "\"", "start=", "auto");
                    Sc("start", ServiceName);
                }
            }
            catch (ap.installer.Exception.ExecuteCommandException exc)
            {
                exc.Step = this;
                throw;
            }
            catch (System.Exception exc)
            {
                throw new ap.installer.Exception.ExecuteCommandException(exc) { Step = this };
            }
        }

        /// <summary>
        /// Runs sc.exe hidden with the given arguments; exceptions from it reach Perform's
        /// handlers, which attach this step.
        /// </summary>
        private static void Sc(params string[] args)
        {
            new ExecuteCommandStep(StringUtils.SCEXEName, args) { HideWindow = true }.Perform();
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, _remove ? "Web protection service has been removed" : "Web protection service has been installed", true);
        }
    }
}
