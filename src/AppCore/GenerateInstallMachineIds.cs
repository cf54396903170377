/*
 * Fills DataCollector with the identity values that later reports carry: machine and install ids
 * from InstallUtils, picked by install kind, plus the partner and campaign InstallUtils returns.
 * Nothing is written to disk here; the step only sets shared state, so it has to run before any
 * step that sends or uses these values.
 */
using System;
using ap.installer.Utils;

namespace ap.installer.AppCore
{
    /// <summary>
    /// Creates (or reads back) the machine and install ids and puts them, with the partner and
    /// campaign of an earlier install, into the data collector the reports send.
    /// </summary>
    internal class GenerateInstallMachineIds : IInstallationStep
    {
        private readonly string[] _args;

        public GenerateInstallMachineIds(params string[] args)
        {
            _args = args;
        }

        public string StepName { get { return "GenerateInstallMachineIds"; } }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Generating machine and install ids ...", false);
        }

        public void Perform()
        {
            try
            {
                // The nonadmin switch selects the per-user variants of the id helpers; the admin
                // and non-admin pairs are never mixed.
                if (new CmdLineArgs(_args).CheckArg("nonadmin"))
                {
                    CommunicationUtils.DataCollector.MachineId = InstallUtils.GenerateMachineIdGuidInNonAdmin();
                    CommunicationUtils.DataCollector.InstallId = InstallUtils.GenerateInstallIdGuidNonAdmin(null);
                }
                else
                {
                    CommunicationUtils.DataCollector.MachineId = InstallUtils.GenerateMachineIdGuid();
                    CommunicationUtils.DataCollector.InstallId = InstallUtils.GenerateInstallIdGuid(null);
                }

                // These overwrite any Partner and Campaign already set, for example by
                // CreatePartnerFileStep, with what GetPartnerId and GetCampaignId return.
                CommunicationUtils.DataCollector.Partner = InstallUtils.GetPartnerId();
                CommunicationUtils.DataCollector.Campaign = InstallUtils.GetCampaignId();
            }
            catch (System.Exception exc)
            {
                // Any failure in id generation or lookup is reported as MachineInstallIdException.
                throw new ap.installer.Exception.MachineInstallIdException(exc) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Machine and install ids have been generated", true);
        }
    }
}
