using System;
using ap.installer.Utils;

namespace ap.installer.AppCore
{
    /// <summary>
    /// Update step for the web protection service (DCIService and its driver bddci). Before the
    /// update it stops both, so their files can be replaced; after the update it writes the web
    /// protection registry again and starts the service.
    /// </summary>
    internal class UpdateBitDefenderService : IInstallationStep
    {
        private string _folder;
        private bool _beforeUpdate;
        private string[] _args;

        public UpdateBitDefenderService(string folder, bool beforeUpdate, params string[] args)
        {
            _folder = folder;
            _beforeUpdate = beforeUpdate;
            _args = args;
        }

        public string StepName { get { return "UpdateBitDefenderService"; } }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, string.Format("Updating web protection service {0} in {1} ...", StringUtils.DCIServiceEXEName, _folder), false);
        }

        public void Perform()
        {
            try
            {
                if (_beforeUpdate)
                {
                    new ExecuteCommandStep(StringUtils.SCEXEName, "stop", InstallBitDefenderService.ServiceName) { HideWindow = true }.Perform();
                    new ExecuteCommandStep(StringUtils.SCEXEName, "stop", InstallBitDefenderService.DriverName) { HideWindow = true }.Perform();
                }
                else
                {
                    InstallUtils.GenerateWebProtectionRegistry(new CmdLineArgs(_args).CheckArg("preprod"));
                    new ExecuteCommandStep(StringUtils.SCEXEName, "start", InstallBitDefenderService.ServiceName) { HideWindow = true }.Perform();
                }
            }
            catch (ap.installer.Exception.ExecuteCommandException exc)
            {
                exc.Step = this;
                throw;
            }
            catch (System.Exception exc)
            {
                throw new ap.installer.Exception.ExecuteCommandException(exc) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Web protection service has been updated", true);
        }
    }
}
