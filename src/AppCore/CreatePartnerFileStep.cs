/*
 * Decides the partner and campaign for this install and persists them. Each value comes from its
 * command-line argument when given, else from what InstallUtils returns. The chosen values go
 * first into DataCollector, which later steps such as the thank-you page read, and are then
 * serialized as a PartnerInfo JSON object.
 */
using System;
using System.IO;
using ap.installer.Utils;
using Newtonsoft.Json;

namespace ap.installer.AppCore
{
    /// <summary>
    /// Writes Options/Partner.txt, where InstallUtils reads it for both kinds of install, with the
    /// partner and campaign (from --partner= / --campaign=, else those the file already holds) and
    /// keeps them in the data collector.
    /// </summary>
    internal class CreatePartnerFileStep : IInstallationStep
    {
        private readonly string[] _args;

        public CreatePartnerFileStep(params string[] args)
        {
            _args = args;
        }

        public string StepName { get { return "CreatePartnerFileStep"; } }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Creating partner file ...", false);
        }

        public void Perform()
        {
            try
            {
                var cmd = new CmdLineArgs(_args);
                // The command line wins over the stored value; e.g. --partner=42 while the stored
                // partner is 7 sets Partner to 42, and with no argument Partner stays 7.
                CommunicationUtils.DataCollector.Partner = cmd.GetArgValue("partner") ?? InstallUtils.GetPartnerId();
                CommunicationUtils.DataCollector.Campaign = cmd.GetArgValue("campaign") ?? InstallUtils.GetCampaignId();

                // Unlike the other options-file steps, this ignores nonadmin and always writes to
                // the shared options folder.
                string folder = InstallUtils.GetOptionsFolder();
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, StringUtils.PartnerTxtFileName),
                    JsonConvert.SerializeObject(new PartnerInfo
                    {
                        Partner = CommunicationUtils.DataCollector.Partner,
                        Campaign = CommunicationUtils.DataCollector.Campaign
                    }));
            }
            catch (System.Exception exc)
            {
                // Failures in the lookup, folder creation or write all surface as
                // CreatePartnerException; if the write fails, DataCollector already holds the new
                // values.
                throw new ap.installer.Exception.CreatePartnerException(exc) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Partner file has been created", true);
        }
    }
}
