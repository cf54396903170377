/*
 * Installer step that sends one final install-outcome event, chosen at construction: complete,
 * error or cancel. Perform looks the state up in _reporter, whose lambda builds the matching
 * request model from the shared CommunicationUtils.DataCollector and sends it through
 * EventService.Instance to CommunicationUtils.ASDataCollector.ActiveEventUrl. Any failure is
 * rethrown wrapped, with this step attached. Init and Report only send flow messages.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ap.installer.Events;
using ap.installer.Events.Model;
using ap.installer.Utils;

namespace ap.installer.AppCore
{
    class ReportInstallationResultStep : IInstallationStep
    {
        public enum InstallState
        {
            Ok,
            Error,
            Cancel
        }

        /// <summary>
        /// Set by the constructor; Perform reports exactly this one outcome.
        /// </summary>
        private InstallState _state = InstallState.Ok;

        public ReportInstallationResultStep(InstallState state)
        {
            _state = state;
        }

        /// <summary>
        /// Signature shared by the three reporting lambdas: each receives the event service and
        /// sends one state event.
        /// </summary>
        private delegate void ReportState(EventService service);

        /// <summary>
        /// Maps each state to an event name and a model builder. The lambdas call GetComplete,
        /// GetError or GetCancel only when invoked, so the models hold DataCollector values as they
        /// are at Perform time, not at construction.
        /// </summary>
        private Dictionary<InstallState, ReportState> _reporter = new Dictionary<InstallState, ReportState>
                                                                                         {
                                                                                             {
                                                                                                 InstallState.Ok,
                                                                                                 service => service.SendInstallStateEvent(
                                                                                                     "CompleteInstall", 
                                                                                                     CommunicationUtils.ASDataCollector.ActiveEventUrl,
                                                                                                     GetComplete())
                                                                                             },
                                                                                             {
                                                                                                 InstallState.Error,
                                                                                                 service => service.SendInstallStateEvent(
                                                                                                     "ErrorInstall", 
                                                                                                     CommunicationUtils.ASDataCollector.ActiveEventUrl,
                                                                                                     GetError())
                                                                                             },
                                                                                             {
                                                                                                 InstallState.Cancel,
                                                                                                 service => service.SendInstallStateEvent(
                                                                                                     "CancelInstall", 
                                                                                                     CommunicationUtils.ASDataCollector.ActiveEventUrl,
                                                                                                     GetCancel())
                                                                                             }
                                                                                         };

        public string StepName { get { return "ReportInstallationResult"; } }
        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Reporting installation result has been completed", true);
        }

        public void Perform()
        {
            try
            {
                // Every enum member has an entry, so the lookup fails only for a value cast from
                // outside the enum. A failure in building or sending the event is rethrown as
                // ReportInstallationResultException carrying this step.
                _reporter[_state].Invoke(EventService.Instance);
            }
            catch (System.Exception exc)
            {
                throw new ap.installer.Exception.ReportInstallationResultException(exc)
                {Step = this};
            }
        }

        /// <summary>
        /// The three builders fill the same common fields from the shared DataCollector and the OS;
        /// in every model CreateDate is set to 0 and IP to the empty string.
        /// </summary>
        private static CompleteInstallRequestModel GetComplete()
        {
            var dataCollector = CommunicationUtils.DataCollector;
            var info = new CompleteInstallRequestModel();
            info.CampaignId = dataCollector.Campaign;
            info.CreateDate = 0;
            info.HomepageSet = dataCollector.Homepage;
            info.IP = string.Empty;
            info.InstallId = dataCollector.InstallId;
            // InstalledUICulture is the language of the OS installation, not the current user's UI
            // language.
            info.LanguageIso2 = CultureInfo.InstalledUICulture.TwoLetterISOLanguageName;
            info.MachineId = dataCollector.MachineId;
            info.OsBit = InstallUtils.GetOsBit();
            info.OsVersion = InstallUtils.GetOSVersion();
            // PartnerID and PartnerId are separate model members and both get the same partner
            // value; likewise Version and ProductVersion both get dataCollector.Version.
            info.PartnerID = dataCollector.Partner;
            info.PartnerId = dataCollector.Partner;
            info.SearchSet = dataCollector.Search;
            info.Version = dataCollector.Version;
            info.ProductVersion = dataCollector.Version;

            return info;
        }

        private static CancelInstallRequestModel GetCancel()
        {
            var dataCollector = CommunicationUtils.DataCollector;
            var info = new CancelInstallRequestModel();
            info.CampaignId = dataCollector.Campaign;
            info.CreateDate = 0;
            info.HomepageSet = dataCollector.Homepage;
            info.IP = string.Empty;
            info.InstallId = dataCollector.InstallId;
            info.LanguageIso2 = CultureInfo.InstalledUICulture.TwoLetterISOLanguageName;
            info.MachineId = dataCollector.MachineId;
            info.OsBit = InstallUtils.GetOsBit();
            info.OsVersion = InstallUtils.GetOSVersion();
            info.PartnerID = dataCollector.Partner;
            info.PartnerId = dataCollector.Partner;
            info.SearchSet = dataCollector.Search;
            info.Version = dataCollector.Version;
            info.ProductVersion = dataCollector.Version;

            return info;
        }

        /// <summary>
        /// Differs from the other two builders only by ErrorDescription and Step; Step records the
        /// scenario that is current when the error report is built, as CurrentScenario.ToString().
        /// </summary>
        private static ErrorInstallRequestModel GetError()
        {
            var dataCollector = CommunicationUtils.DataCollector;
            var info = new ErrorInstallRequestModel();
            info.CampaignId = dataCollector.Campaign;
            info.CreateDate = 0;
            info.HomepageSet = dataCollector.Homepage;
            info.IP = string.Empty;
            info.InstallId = dataCollector.InstallId;
            info.LanguageIso2 = CultureInfo.InstalledUICulture.TwoLetterISOLanguageName;
            info.MachineId = dataCollector.MachineId;
            info.OsBit = InstallUtils.GetOsBit();
            info.OsVersion = InstallUtils.GetOSVersion();
            info.PartnerID = dataCollector.Partner;
            info.PartnerId = dataCollector.Partner;
            info.SearchSet = dataCollector.Search;
            info.ErrorDescription = dataCollector.ErrorDescription;
            info.Version = dataCollector.Version;
            info.ProductVersion = dataCollector.Version;
            info.Step = CommunicationUtils.CurrentScenario.ToString();
            return info;
        }
       
        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Reporting installation result ...", false);
        }
    }
}
