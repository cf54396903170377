/*
 * Removes the product's registry traces as one installer step: a value from the logged-on user's
 * Run key, a domain subtree from that user's Internet Settings zone map, and a URL reservation
 * value under HKLM's HTTP.sys parameters. Each removal opens its key writable, does nothing if the
 * key is missing, and swallows ArgumentException, so an entry that is already gone is not an
 * error. The per-user keys are reached through HKEY_USERS with a SID from GetUserSID. Perform
 * calls three of the removals; RemoveFromWowNode is public but is not called from here.
 */
using System;
using System.Linq;
using System.Management;
using System.Security.Principal;
using ap.installer.Utils;
using Microsoft.Win32;

namespace ap.installer.AppCore
{
    internal class RemoveRegistry : IInstallationStep
    {
        public string StepName { get { return "RemoveRegistry"; } }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Marking the following registry for removal", false);
        }

        public void Perform()
        {
            // Each removal opens and closes its own key, so the three calls don't depend on each
            // other; only an exception other than ArgumentException, such as a registry access
            // error, stops the later ones.
            RemoveFromRun();
            RemoveFromUrlAclInfo();
            RemoveFromTruestedSiteURL();
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "The few files has been marked for removal from registry", true);
        }

        /// <summary>
        /// Deletes the named subtree under the 32-bit view of HKLM\SOFTWARE; DeleteSubKeyTree
        /// throws ArgumentException when the subtree doesn't exist, and that is caught so an absent
        /// entry counts as removed.
        /// </summary>
        public void RemoveFromWowNode()
        {
            var key_name = @"SOFTWARE\Wow6432Node\";
            using (var key = Registry.LocalMachine.OpenSubKey(key_name, true))
            {
                if (key != null)
                {
                    try
                    {
                        key.DeleteSubKeyTree("Melraria");
                    }
                    catch (ArgumentException)
                    {
                    }
                }
            }
        }

        public void RemoveFromUrlAclInfo()
        {
            var key_name = @"SYSTEM\CurrentControlSet\services\HTTP\Parameters\UrlAclInfo";
            using (var key = Registry.LocalMachine.OpenSubKey(key_name, true))
            {
                if (key != null)
                {
                    try
                    {
                        // The value name is an HTTP.sys URL reservation for port 9007 on any host
                        // name; DeleteValue throws ArgumentException when the value isn't there.
                        key.DeleteValue(@"http://+:9007/");
                    }
                    catch (ArgumentException)
                    {
                    }
                }
            }
        }

        public void RemoveFromRun()
        {
            // Paths under HKEY_USERS begin with a SID, as in
            // "<SID>\Software\Microsoft\Windows\CurrentVersion\Run", which reaches that user's
            // hive even when the process runs under another account.
            string HKeyUserRunPath = GetUserSID() + @"\Software\Microsoft\Windows\CurrentVersion\Run";
            using (RegistryKey key = Registry.Users.OpenSubKey(HKeyUserRunPath, true))
            {
                if (key != null)
                {
                    try
                    {
                        key.DeleteValue("Calmevik Privacy");
                    }
                    catch (ArgumentException)
                    {
                    }
                }
            }
        }
        
        public void RemoveFromTruestedSiteURL()
        {
            string HKeyUserDomainsPath = GetUserSID() + @"\Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains\";
            using (RegistryKey key = Registry.Users.OpenSubKey(HKeyUserDomainsPath, true))
            {
                if (key != null)
                {
                    try
                    {
                        key.DeleteSubKeyTree(@"calmevik.com");
                    }
                    catch (ArgumentException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Translates the WMI console user name (DOMAIN\name) to a SID through NTAccount, and falls
        /// back to the current process identity when WMI gives no name; if an ArgumentException is
        /// raised, the empty string is returned.
        /// </summary>
        private static string GetUserSID()
        {
            string sid = string.Empty;
            string userName = string.Empty;

            try
            {
                userName = GetUsername();
                if (!string.IsNullOrEmpty(userName))
                {
                    var acc = new NTAccount(userName);
                    var SI = (SecurityIdentifier)acc.Translate(typeof(SecurityIdentifier));
                    sid = SI.Value;
                }
                else
                {
                    var currentUser = WindowsIdentity.GetCurrent();
                    sid = currentUser.User.ToString();
                }
            }
            catch (ArgumentException)
            {
            }
            return sid;
        }

        private static string GetUsername()
        {
            string username = string.Empty;
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT UserName FROM Win32_ComputerSystem"))
                using (var collection = searcher.Get())
                {
                    // Reads the first Win32_ComputerSystem instance; UserName can be null when
                    // nobody is logged on at the console, and GetUserSID treats null the same as
                    // empty.
                    username = (string)collection.Cast<ManagementBaseObject>().First()["UserName"];
                }
            }
            catch (ArgumentException)
            {
            }
            return username;
        }
    }
}
