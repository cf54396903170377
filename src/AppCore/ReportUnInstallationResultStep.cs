/*
 * Installer step that sends one final uninstall-outcome event, chosen at construction, through
 * EventService.Instance to CommunicationUtils.ASDataCollector.ActiveEventUrl. Unlike the install
 * counterpart, Perform never throws: any failure is written to Trace and the step returns
 * normally, so a failed report cannot abort the uninstall flow. The uninstall models carry the
 * homepage and search restore flags instead of the campaign, partner, language and OS fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ap.installer.Events;
using ap.installer.Events.Model;
using ap.installer.Utils;

namespace ap.installer.AppCore
{
    class ReportUnInstallationResultStep : IInstallationStep
    {
        public enum UnInstallState
        {
            Ok,
            Error,
            Cancel
        }

        /// <summary>
        /// Fixed by the constructor; selects which of the three events Perform sends.
        /// </summary>
        private UnInstallState _state = UnInstallState.Ok;

        public ReportUnInstallationResultStep(UnInstallState state)
        {
            _state = state;
        }

        /// <summary>
        /// Each reporting lambda takes the event service and sends one uninstall state event.
        /// </summary>
        private delegate void ReportState(EventService service);

        /// <summary>
        /// The builders run only when a lambda is invoked, so DataCollector values such as the
        /// restore flags and ErrorDescription are read at Perform time.
        /// </summary>
        private Dictionary<UnInstallState, ReportState> _reporter = new Dictionary<UnInstallState, ReportState>
                                                                                         {
                                                                                             {
                                                                                                 UnInstallState.Ok,
                                                                                                 service => service.SendInstallStateEvent(
                                                                                                     "CompleteUninstall", 
                                                                                                     CommunicationUtils.ASDataCollector.ActiveEventUrl,
                                                                                                     GetComplete())
                                                                                             },
                                                                                             {
                                                                                                 UnInstallState.Error,
                                                                                                 service => service.SendInstallStateEvent(
                                                                                                     "ErrorUninstall", 
                                                                                                     CommunicationUtils.ASDataCollector.ActiveEventUrl,
                                                                                                     GetError())
                                                                                             },
                                                                                             {
                                                                                                 UnInstallState.Cancel,
                                                                                                 service => service.SendInstallStateEvent(
                                                                                                     "CancelUninstall", 
                                                                                                     CommunicationUtils.ASDataCollector.ActiveEventUrl,
                                                                                                     GetCancel())
                                                                                             }
                                                                                         };

        public string StepName { get { return "ReportUnInstallationResult"; } }
        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Reporting UnInstallation result has been completed", true);
        }

        public void Perform()
        {
            try
            {
                // An exception from the lookup, the model builder or the send is written to the
                // trace listeners and swallowed, so Perform returns normally.
                _reporter[_state].Invoke(EventService.Instance);
            }
            catch (System.Exception exc)
            {
                Trace.WriteLine(string.Format("Exception in ReportUnInstallationResultStep: {0}", exc));
            }
        }

        /// <summary>
        /// Unlike GetCancel and GetError, this builder sets no ProductVersion on its model;
        /// CreateDate is 0 and IP empty as in the others.
        /// </summary>
        private static CompleteUninstallRequestModel GetComplete()
        {
            var info = new CompleteUninstallRequestModel();
            var dataCollector = CommunicationUtils.DataCollector;
            
            // The restore flags are copied from DataCollector as they stand when the report is
            // built.
            info.IsHomepageRestore = dataCollector.RestoreHomepage;
            info.IsSearchRestore = dataCollector.RestoreSearch;
            info.CreateDate = 0;
            info.IP = string.Empty;
            info.InstallId = dataCollector.InstallId;
            info.MachineId = dataCollector.MachineId;
            info.Version = dataCollector.Version;

            return info;
        }

        private static CancelUninstallRequestModel GetCancel()
        {
            var dataCollector = CommunicationUtils.DataCollector;
            var info = new CancelUninstallRequestModel();
            info.CreateDate = 0;
            info.IsHomepageRestore = dataCollector.RestoreHomepage;
            info.IsSearchRestore = dataCollector.RestoreSearch;
            info.IP = string.Empty;
            info.InstallId = dataCollector.InstallId;
            info.MachineId = dataCollector.MachineId;
            info.Version = dataCollector.Version;
            info.ProductVersion = dataCollector.Version;

            return info;
        }

        private static ErrorUninstallRequestModel GetError()
        {
            var dataCollector = CommunicationUtils.DataCollector;
            var info = new ErrorUninstallRequestModel();
            info.IsHomepageRestore = dataCollector.RestoreHomepage;
            info.IsSearchRestore = dataCollector.RestoreSearch;
            info.CreateDate = 0;
            info.IP = string.Empty;
            info.InstallId = dataCollector.InstallId;
            info.MachineId = dataCollector.MachineId;
            // ErrorDescription is the only field the error model gets beyond those of the cancel
            // model.
            info.ErrorDescription = dataCollector.ErrorDescription;
            info.Version = dataCollector.Version;
            info.ProductVersion = dataCollector.Version;

            return info;
        }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Reporting UnInstallation result ...", false);
        }
    }
}
