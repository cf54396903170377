using System.Collections.Generic;
using ap.installer.Utils;
using Newtonsoft.Json;

namespace ap.featureflag.Utils
{
    /// <summary>
    /// Reads the product's data from the feature-flag service: the update data (where the newest
    /// package is) and the features switched on for this install. --staging asks the sandbox
    /// service instead.
    /// </summary>
    internal static class FeatureFlagClient
    {
        /// <summary>
        /// The update data as a JSON object of strings, for example {"url":"https://…/CalmevikPrivacy.zip"}.
        /// </summary>
        internal static Dictionary<string, string> GetUpdateData(bool staging)
        {
            string json = RestUtils.SendGetRequest(staging ? StringUtils.FeatureFlagStagingURL : StringUtils.FeatureFlagURL);
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(json) ?? new Dictionary<string, string>();
        }

        /// <summary>
        /// The features as a JSON object of flags, for example {"webprotection":true}.
        /// </summary>
        internal static Dictionary<string, bool> GetFeatures(bool staging)
        {
            string json = RestUtils.SendGetRequest(staging ? StringUtils.FeatureFlagFeatureStagingURL : StringUtils.FeatureFlagFeatureURL);
            return JsonConvert.DeserializeObject<Dictionary<string, bool>>(json) ?? new Dictionary<string, bool>();
        }
    }
}
