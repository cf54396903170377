/*
 * Stops the install unless InstallUtils reports exactly the V40 value of FrameworkVersion.
 * Detection errors and a wrong version both surface as PrerequisitesException, but only a
 * detection error carries an inner exception.
 */
using System;
using ap.installer.Utils;

namespace ap.installer.AppCore
{
    /// <summary>
    /// Checks that .NET Framework 4 is installed; fails with PrerequisitesException otherwise.
    /// </summary>
    internal class PrerequisitesStep : IInstallationStep
    {
        public string StepName { get { return "PrerequisitesStep"; } }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Checking prerequisites ...", false);
        }

        public void Perform()
        {
            bool hasFramework;
            try
            {
                // The test is equality, so any other FrameworkVersion value, lower or higher,
                // counts as missing.
                hasFramework = InstallUtils.GetDotNetVersion() == Definitions.FrameworkVersion.V40;
            }
            catch (System.Exception exc)
            {
                throw new ap.installer.Exception.PrerequisitesException(exc) { Step = this };
            }

            // Thrown outside the try, so this exception is not caught and wrapped a second time.
            if (!hasFramework)
            {
                throw new ap.installer.Exception.PrerequisitesException() { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Prerequisites have been checked", true);
        }
    }
}
