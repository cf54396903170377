/*
 * Registers a Windows service by running sc.exe create through ExecuteCommandStep with a hidden
 * window. The public constructor fixes the assistant service name and executable. The protected
 * one lets a subclass register a different service through the same flow. The service is set to
 * start automatically but is not started here.
 */
using System;
using System.IO;
using ap.installer.Utils;

namespace ap.installer.AppCore
{
    /// <summary>
    /// Registers the assistant service (APAssistantService) as an automatically started Windows
    /// service with sc.exe; InstallVPNService does the same for the VPN service. The service is
    /// started by a separate step.
    /// </summary>
    internal class InstallAssistanceService : IInstallationStep
    {
        internal const string ServiceName = "APAssistantService";
        internal const string ExeName = StringUtils.AssistantWinServiceEXEName;

        private readonly string _folder;
        private readonly string _serviceName;
        private readonly string _exeName;

        public InstallAssistanceService(string folder)
            : this(folder, ServiceName, ExeName)
        {
        }

        /// <summary>
        /// folder is the install folder holding the executable; the service binary path is built
        /// from it and exeName.
        /// </summary>
        protected InstallAssistanceService(string folder, string serviceName, string exeName)
        {
            _folder = folder;
            _serviceName = serviceName;
            _exeName = exeName;
        }

        /// <summary>
        /// The runtime type name lets a subclass report under its own name.
        /// </summary>
        public string StepName { get { return GetType().Name; } }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, string.Format("Installing service {0} ...", _serviceName), false);
        }

        public void Perform()
        {
            try
            {
                // sc.exe expects each option name with its trailing = and its value as separate
                // tokens; the path is quoted so a folder containing spaces stays one binPath
                // value.
                new ExecuteCommandStep(StringUtils.SCEXEName, "create", _serviceName, "binPath=", "\"" + Path.Combine(_folder, _exeName) + "\"", "start=", "auto") { HideWindow = true }.Perform();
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

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, string.Format("Service {0} has been installed", _serviceName), true);
        }
    }
}
