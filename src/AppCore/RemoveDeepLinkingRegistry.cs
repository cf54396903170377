/*
 * Wraps InstallUtils.RemoveDeepLinkingInfoToRegistry as an uninstall step, with a flow report
 * before and after, and reports any failure from it as an InstallationException tied to this step.
 */
using System;
using ap.installer.Utils;

namespace ap.installer.AppCore
{
    /// <summary>
    /// Removes the app's deep-linking (URL protocol) entry from the registry.
    /// </summary>
    internal class RemoveDeepLinkingRegistry : IInstallationStep
    {
        public string StepName { get { return "RemoveDeepLinkingRegistry"; } }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Removing deep linking registry ...", false);
        }

        public void Perform()
        {
            try
            {
                InstallUtils.RemoveDeepLinkingInfoToRegistry();
            }
            catch (System.Exception exc)
            {
                throw new ap.installer.Exception.InstallationException(exc) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Deep linking registry has been removed", true);
        }
    }
}
