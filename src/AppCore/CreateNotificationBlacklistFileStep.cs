using System;
using ap.installer.Utils;

namespace ap.installer.AppCore
{
    /// <summary>
    /// Downloads the notification black list into the app data folder (see CreateBlacklistFileStep).
    /// </summary>
    internal class CreateNotificationBlacklistFileStep : CreateBlacklistFileStep
    {
        public CreateNotificationBlacklistFileStep(bool overwrite)
            : base(overwrite, StringUtils.NotificationBlackListURL, StringUtils.NotificationBlListTxtFileName)
        {
        }
    }
}
