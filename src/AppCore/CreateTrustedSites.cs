/*
 * Writes one per-user registry value that maps the https scheme of the product domain to an
 * Internet Explorer security zone. Only HKEY_CURRENT_USER is touched, so the entry applies to the
 * user running the installer.
 */
using System;
using ap.installer.Utils;
using Microsoft.Win32;

namespace ap.installer.AppCore
{
    /// <summary>
    /// Adds the product's site to the current user's trusted sites zone for https.
    /// RemoveRegistry.RemoveFromTruestedSiteURL deletes the same key on uninstall.
    /// </summary>
    internal class CreateTrustedSites : IInstallationStep
    {
        public string StepName { get { return "CreateTrustedSites"; } }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Adding trusted site ...", false);
        }

        public void Perform()
        {
            try
            {
                // CreateSubKey opens the key when it already exists, so running the step again
                // just rewrites the value.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains\calmevik.com"))
                {
                    // Under ZoneMap the value name is the URL scheme and the DWORD is the zone
                    // number that scheme is mapped to.
                    key.SetValue("https", 2, RegistryValueKind.DWord);
                }
            }
            catch (System.Exception exc)
            {
                // Registry access errors are reported as a generic InstallationException.
                throw new ap.installer.Exception.InstallationException(exc) { Step = this };
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Trusted site has been added", true);
        }
    }
}
