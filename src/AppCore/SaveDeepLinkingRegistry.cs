/*
 * Installer step that stores the install path given to the constructor and, in Perform, passes it
 * to InstallUtils.SaveDeepLinkingInfoToRegistry. Init and Report send the same progress message,
 * both flagged as complete.
 */
using ap.installer.Utils;
using Microsoft.Win32;

namespace ap.installer.AppCore
{
    class SaveDeepLinkingRegistry : IInstallationStep
    {
        string exePath = string.Empty;

        public SaveDeepLinkingRegistry(string installPath)
        {
            this.exePath = installPath;
        }
        
        public string StepName { get { return "SaveDeepLinkingRegistry"; } }
        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Saving Deep linking information to registry..", true);
        }
        public void Perform()
        {
            InstallUtils.SaveDeepLinkingInfoToRegistry(exePath);
        }
        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Saving Deep linking information to registry..", true);
        }
    }
}
