/*
 * Queries the feature-flag client twice, once for feature switches and once for update data. The
 * staging switch selects staging or production. The results are left in ServiceDataCollector for
 * CreateConfigFile and DownloadStep to read, so this step must run before them.
 */
using System;
using System.Collections.Generic;
using ap.featureflag.Utils;
using ap.installer.Utils;

namespace ap.installer.AppCore
{
    /// <summary>
    /// Asks the feature-flag service whether web protection is on and where the package is, and
    /// stores both in ServiceDataCollector.
    /// </summary>
    internal class GetFeatureFlagDataStep : IInstallationStep
    {
        private readonly string[] _args;

        public GetFeatureFlagDataStep(params string[] args)
        {
            _args = args;
        }

        public string StepName { get { return "GetFeatureFlagDataStep"; } }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Getting feature flag data ...", false);
        }

        public void Perform()
        {
            try
            {
                bool staging = new CmdLineArgs(_args).CheckArg("staging");

                bool webProtection;
                // A missing webprotection key and an explicit false both give false; only a
                // present true value turns web protection on.
                CommunicationUtils.ServiceDataCollector.IsWebProtection =
                    FeatureFlagClient.GetFeatures(staging).TryGetValue("webprotection", out webProtection) && webProtection;

                string url;
                // Without a url entry PackageUrl becomes null, and DownloadStep then needs --url
                // to have an address.
                CommunicationUtils.ServiceDataCollector.PackageUrl =
                    FeatureFlagClient.GetUpdateData(staging).TryGetValue("url", out url) ? url : null;
            }
            catch (System.Exception exc)
            {
                // A failure in the second request leaves IsWebProtection already updated; any
                // failure is reported as GetFeatureFlagDataException.
                throw new ap.installer.Exception.GetFeatureFlagDataException(exc) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Feature flag data has been received", true);
        }
    }
}
