/*
 * Installer step that calls two InstallUtils registry methods in a fixed order and sends flow
 * messages before and after. Any exception from either call is rethrown as
 * ReplaceRegistryLocationException with Step set to this instance.
 */
using System;
using ap.installer.Utils;

namespace ap.installer.AppCore
{
    class ReplaceRegistryLocationStep : IInstallationStep
    {
        public string StepName { get { return "ChangeRegistryLocation"; } }
        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Registry location is replaced", true);
        }

        public void Perform()
        {
            try
            {
                InstallUtils.ReplaceRegistryForNonadminToAdmin();  
                InstallUtils.RemoveInstalledMarkNonAdminToAdmin();
            }
            catch (System.Exception exc)
            {
                // If the first call fails, the second is not attempted.
                throw new ap.installer.Exception.ReplaceRegistryLocationException(exc) { Step = this };
            }
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Replacing registry location ...", false);
        }
    }
}
