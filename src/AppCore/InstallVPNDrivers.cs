/*
 * Runs msiexec on the VPN driver package in the installer's run folder, choosing the 64-bit or
 * 32-bit package by the operating system's bitness. Install and removal use the same package path,
 * so the matching package must still be in the run folder when removing.
 */
using System;
using System.IO;
using ap.installer.Utils;

namespace ap.installer.AppCore
{
    /// <summary>
    /// Installs (or, with remove, uninstalls) the VPN driver package for the OS bitness with
    /// msiexec, silently.
    /// </summary>
    internal class InstallVPNDrivers : IInstallationStep
    {
        private readonly bool _remove;

        public InstallVPNDrivers(bool remove)
        {
            _remove = remove;
        }

        public string StepName { get { return "InstallVPNDrivers"; } }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, _remove ? "Removing VPN drivers ..." : "Installing VPN drivers ...", false);
        }

        public void Perform()
        {
            try
            {
                string msi = Path.Combine(InstallUtils.GetApRunFolder(),
                    InstallUtils.Is64BitOs() ? InstallUtils.VPNDriverInstaller64Bit : InstallUtils.VPNDriverInstaller32Bit);
                // /i installs and /x uninstalls the package; /qn runs msiexec with no user
                // interface, and the quoted path keeps a folder with spaces intact.
                new ExecuteCommandStep("msiexec.exe", _remove ? "/x" : "/i", "\"" + msi + "\"", "/qn") { HideWindow = true }.Perform();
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
            CommunicationUtils.SendFlowReport(StepName, _remove ? "VPN drivers have been removed" : "VPN drivers have been installed", true);
        }
    }
}
