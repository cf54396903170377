using System;
using ap.installer.Utils;

namespace ap.installer.AppCore
{
    /// <summary>
    /// Downloads the permanent white list into the app data folder (see CreateBlacklistFileStep).
    /// </summary>
    internal class CreateWhitelistFileStep : CreateBlacklistFileStep
    {
        public CreateWhitelistFileStep(bool overwrite)
            : base(overwrite, StringUtils.WhiteListURL, StringUtils.PwListTxtFileName)
        {
        }
    }
}
