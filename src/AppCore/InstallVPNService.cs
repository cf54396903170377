using ap.installer.Utils;

namespace ap.installer.AppCore
{
    /// <summary>
    /// Registers the VPN service (APVPNService, the name InstallUtils.CheckIfVPNServiceExists looks
    /// for) as InstallAssistanceService does the assistant service.
    /// </summary>
    internal class InstallVPNService : InstallAssistanceService
    {
        internal new const string ServiceName = "APVPNService";
        internal new const string ExeName = StringUtils.VPNServiceEXEName;

        public InstallVPNService(string folder)
            : base(folder, ServiceName, ExeName)
        {
        }
    }
}
