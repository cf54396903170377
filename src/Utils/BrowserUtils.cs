/*
 * Wraps browser checks: stopping running Firefox processes, reading the Internet Explorer major
 * version from the local machine registry, and testing whether a browser name appears among the
 * registered Start menu browsers. The methods are independent and share no state.
 */
using System;
using System.Linq;
using System.Diagnostics;
using Microsoft.Win32;

namespace ap.installer.Utils
{
    class BrowserUtils
    {
        public bool CloseBrowser()
        {
            try
            {
                // The first snapshot only decides the return value; its handles are disposed and a
                // fresh list is taken for killing.
                Process[] listed = Process.GetProcessesByName("firefox");
                bool foundProc = listed.Count() > 0;
                foreach (Process listedProc in listed)
                {
                    listedProc.Dispose();
                }

                foreach (Process currProc in Process.GetProcessesByName("firefox"))
                {
                    using (currProc)
                    {
                        if(!currProc.HasExited)
                        {
                            currProc.Kill();
                            // Waits at most one second for each process before moving on.
                            currProc.WaitForExit(1000);
                        }
                    }
                }
                return foundProc;
            }
            catch (System.Exception libException)
            {
                Console.WriteLine(libException.ToString());
                // Any failure while listing or killing returns false, even if Firefox was running.
                return false;
            }
        }

        public static int GetIeVersion()
        {
            // -1 = unknown version.
            string version;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Internet Explorer"))
            {
                // svcVersion is preferred, and Version is read only when svcVersion is missing or
                // empty.
                version = (string)key.GetValue("svcVersion");
                if (String.IsNullOrEmpty(version))
                {
                    version = (string)key.GetValue("Version");
                }
            }
            if (!String.IsNullOrEmpty(version))
            {
                // Only the text before the first dot counts, so "11.0.9600.1" gives 11.
                int versionInt = Int32.Parse(version.Split('.')[0]);

                return versionInt;
            }

            return -1;
        }

        public static bool CheckBrowserInstalled(string browserName)
        {
            bool isInstalled = false;
            using (RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Clients\StartMenuInternet"))
            {
                foreach (string baseKey in rk.GetSubKeyNames())
                {
                    // The match is a case-insensitive substring test, so "firefox" matches a key
                    // named "FIREFOX.EXE".
                    if (baseKey.ToLower().Contains(browserName.ToLower()))
                    {
                        isInstalled = true;
                        break;
                    }
                }
            }
            return isInstalled;
        }
    }
}
