using System;
using ap.installer.Utils;

namespace ap.installer.AppCore
{
    /// <summary>
    /// Update step that reports the installed flag and checks that .NET Framework 4 is present.
    /// </summary>
    internal class UpdatePrerequisiteStep : IInstallationStep
    {
        public UpdatePrerequisiteStep(params string[] args)
        {
        }

        public string StepName { get { return "UpdatePrerequisiteStep"; } }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Checking update prerequisites ...", false);
        }

        public void Perform()
        {
            Definitions.FrameworkVersion version;
            try
            {
                InstallUtils.ReportInstallFlag();
                version = InstallUtils.GetDotNetVersion();
            }
            catch (System.Exception exc)
            {
                throw new ap.installer.Exception.PrerequisitesException(exc) { Step = this };
            }

            if (version != Definitions.FrameworkVersion.V40)
            {
                throw new ap.installer.Exception.PrerequisitesException() { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Update prerequisites have been checked", true);
        }
    }
}
