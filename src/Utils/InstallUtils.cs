/*
 * Static helpers for installing and removing the product on Windows. They build install, data and
 * Start Menu paths from Company and Product, and they read and write the product's registry keys:
 * HKLM for the admin flow and HKCU for the non-admin flow. Install steps add an uninstall entry
 * under a fresh GUID, mark the product installed, cache a machine id, write the web-protection
 * settings and register a URL protocol. Uninstall steps find entries by DisplayName and delete
 * them. APAppDataPath is shared mutable state that WebprotectionRegistry may overwrite during an
 * update. Other helpers report the environment through CommunicationUtils.SendFlowReport.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;
using Microsoft.Win32;
using ap.installer.Exception;
using Newtonsoft.Json;
using SystemEnvironment = System.Environment;

namespace ap.installer.Utils
{
    class InstallUtils
    {
        /// <summary>
        /// Uninstall root shared by the admin (HKLM) and non-admin (HKCU) methods. Each install
        /// adds a child key named by a new GUID, so entries are found later by their DisplayName
        /// value, not by key name.
        /// </summary>
        private static readonly string UninstallRegKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// Written as REG_DWORD by GenerateWebProtectionRegistry. The values are kept as strings,
        /// and RegistryKey.SetValue converts each one to an integer when the DWord kind is given,
        /// so each must be a valid integer string or the write fails.
        /// </summary>
        private static Dictionary<string, string> WebprotectionDWordRegistry = new Dictionary<string, string>()
        {   
            { "DCIEnabled" , "1"},
            { "DCILearning" , "1"},
            { "DCIDefAccept" , "1"},
            { "DCILearnTimeout" , "15180"},
            { "DCINotifyTimeout" , "30"},
            { "ReportWhiteListed" , "1"},
            { "ReportBlackListed" , "1"},
            { "ReportGray" , "1"}
        };

        /// <summary>
        /// Company and Product go into every product path and into the SOFTWARE\Company\Product
        /// registry key used below. Changing either moves all install locations, and existing keys
        /// and folders would no longer be found.
        /// </summary>
        internal static string Company
        {
            get { return "Calmevik"; }
        }

        /// <summary>
        /// Matched against DisplayName when uninstall entries are searched. With its spaces
        /// removed, it also names the URL protocol key under HKEY_CLASSES_ROOT.
        /// </summary>
        internal static string Product
        {
            get { return "Calmevik Privacy"; }
        }

        /// <summary>
        /// Both uninstall-entry builders read the file version of this executable from the
        /// Application folder, so the file must be there before they run.
        /// </summary>
        internal static string ApProcessName
        {
            get { return "Calmevik-Privacy.exe"; }
        }

        internal static string SearchFolderName
        {
            get { return "Search"; }
        }

        internal static string LogsFolderName
        {
            get { return "Logs"; }
        }

        internal static string IEProcessName
        {
            get { return "IEXPLORE"; }
        }

        internal static string ApPackageName
        {
            get { return "CalmevikPrivacy.zip"; }
        }

        internal static string WebProtectionPackageName
        {
            // Returns the same archive name as ApPackageName.
            get { return "CalmevikPrivacy.zip"; }
        }

        internal static string VPNDriverInstaller64Bit
        {
            get { return "Installerx64.msi"; }
        }

        internal static string VPNDriverInstaller32Bit
        {
            get { return "Installerx86.msi"; }
        }

        internal static string ApInstaller
        {
            get { return "Calmevik-Privacy.exe"; }
        }

        /// <summary>
        /// Defaults to the roaming AppData product folder with a trailing separator.
        /// WebprotectionRegistry appends file names directly to it, so any value assigned through
        /// APAppDataPath needs that trailing separator too.
        /// </summary>
        private static string _apAppDataPath = Path.Combine(SystemEnvironment.GetFolderPath(SystemEnvironment.SpecialFolder.ApplicationData), @"Calmevik\Calmevik Privacy\");

        internal static string APAppDataPath
        {
            get { return _apAppDataPath; }
            set { _apAppDataPath = value; }
        }

        /// <summary>
        /// Subtracts the Unix epoch in UTC from the current UTC time. The cast truncates fractional
        /// milliseconds, so a span of 1500.7 ms gives 1500.
        /// </summary>
        internal static long GetMillisecondsSinceEpoch()
        {
            DateTime utcDateTime = DateTime.UtcNow;
            DateTime zeroMillisecondsDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            TimeSpan span = utcDateTime - zeroMillisecondsDate;
            return (long)span.TotalMilliseconds;
        }

        /// <summary>
        /// Reads FileVersion from the version resource of the assembly's file on disk, not from the
        /// assembly version attribute. The result is null when the file has no version resource.
        /// </summary>
        internal static string GetSelfVersion()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(assembly.Location);
            return fvi.FileVersion;
        }

        /// <summary>
        /// Only the last subkey name returned under NDP is examined. It is lowercased and matched
        /// by substring in the order below, and "v3.5" is tested before "v3" so it is not taken as
        /// 3.0. For example, "v2.0.50727" gives V2, "v4" or "v4.0" gives V40, and a name matching
        /// no pattern falls back to V2.
        /// </summary>
        internal static Definitions.FrameworkVersion GetDotNetVersion()
        {
            RegistryKey cur_key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP");
            String[] versions = cur_key.GetSubKeyNames();
            
            string version = versions[versions.Length - 1].ToLower();
            if (version.Contains("v2"))
                return Definitions.FrameworkVersion.V2;

            if (version.Contains("v3.5"))
                return Definitions.FrameworkVersion.V35;

            if (version.Contains("v3"))
                return Definitions.FrameworkVersion.V30;

            if (version.Contains("v4"))
                return Definitions.FrameworkVersion.V40;

            if (version.Contains("v4.0"))
                return Definitions.FrameworkVersion.V40;

            //if cannot determine framework 4 or 3.5 set default
            return Definitions.FrameworkVersion.V2;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool PostMessage(IntPtr hWnd, [MarshalAs(UnmanagedType.U4)] uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        const int WM_USER = 0x400;

        //user 'main' registry hive for x64/x86 registry
        private static T GetRegKeyValue<T>(RegistryKey main, string key, string name)
        {
            // Opens the subkey read-only and returns the named value, or default(T) when the value
            // is absent. The subkey must exist. The cast throws InvalidCastException when the
            // stored type differs from T, for example a REG_DWORD read as string.
            using (RegistryKey hkSubKey = main.OpenSubKey(key))
            {
                return (T)hkSubKey.GetValue(name, default(T), RegistryValueOptions.None);
            }

        }

        /// <summary>
        /// Scans every uninstall entry whose DisplayName equals Product and keeps the InstallDate
        /// of the last one visited, because the loop does not stop at the first match. Returns null
        /// when the uninstall root, a matching entry or its InstallDate is missing. Any exception
        /// during the scan is swallowed, and the value found so far is returned.
        /// </summary>
        internal static string GetInstallDate()
        {
            string fdate = null;

            using (RegistryKey baseRegistryKey = Registry.LocalMachine.OpenSubKey(UninstallRegKeyPath, false))
            {
                if (baseRegistryKey == null)
                {
                   return fdate;
                }

                try
                {
                    string[] subKeyNames = baseRegistryKey.GetSubKeyNames();
                    foreach (var subkey in subKeyNames)
                    {
                        using (RegistryKey regKey = baseRegistryKey.OpenSubKey(subkey))
                        {
                            if (regKey != null)
                            {
                                bool found = (string)regKey.GetValue("DisplayName") == Product;
                                if (found == true)
                                {
                                    fdate = (string)regKey.GetValue("InstallDate");
                                    
                                }
                            }
                        }
                    }
                }
                catch (System.Exception)
                {

                }
                return fdate;
            }
        }

        /// <summary>
        /// Deletes every uninstall entry whose DisplayName equals Product. Each CreateUninstaller
        /// call adds a new GUID key, so this also clears the duplicates left by repeated installs.
        /// Returns the InstallDate of the last deleted entry, or an empty string when nothing
        /// matched; that value suits the installedDate parameter of CreateUninstaller.
        /// </summary>
        internal static string RemoveUnInstaller()
        {
            string installDate = string.Empty;

            using (RegistryKey baseRegistryKey = Registry.LocalMachine.OpenSubKey(UninstallRegKeyPath, true))
            {
                if (baseRegistryKey == null)
                {
                    // This exception is thrown before the try block, so it reaches the caller
                    // unwrapped.
                    throw new System.Exception("Uninstall registry key not found.");
                }

                try
                {
                    string[] subKeyNames = baseRegistryKey.GetSubKeyNames();
                    foreach (var subkey in subKeyNames)
                    {
                        bool delete = false;
                        using (RegistryKey regKey = baseRegistryKey.OpenSubKey(subkey))
                        {
                            if (regKey != null)
                            {
                                delete = (string)regKey.GetValue("DisplayName") == Product;
                                if (delete == true)
                                {
                                    installDate = (string)regKey.GetValue("InstallDate");
                                }
                            }
                        }
                        // The delete runs after the using block has closed the child key.
                        // DeleteSubKey fails on an entry that has its own subkeys; that failure,
                        // like any other, is rethrown below with the original as inner exception.
                        // Entries deleted before the failure stay deleted.
                        if (delete == true)
                        {
                            baseRegistryKey.DeleteSubKey(subkey);
                        }
                    }
                }

                catch (System.Exception e)
                {
                    throw new System.Exception("An error occurred deleting uninstall information from the registry.", e);
                }
                return installDate;
            }
        }

        /// <summary>
        /// Same search and delete as RemoveUnInstaller, but under HKEY_CURRENT_USER, where the
        /// non-admin uninstall entries are written.
        /// </summary>
        internal static string RemoveUnInstallerNonAdmin()
        {
            string installDate = string.Empty;
            using (RegistryKey baseRegistryKey = Registry.CurrentUser.OpenSubKey(UninstallRegKeyPath, true))
            {
                if (baseRegistryKey == null)
                {
                    throw new System.Exception("Uninstall registry key not found.");
                }

                try
                {
                    string[] subKeyNames = baseRegistryKey.GetSubKeyNames();
                    foreach (var subkey in subKeyNames)
                    {
                        bool delete = false;
                        using (RegistryKey regKey = baseRegistryKey.OpenSubKey(subkey))
                        {
                            if (regKey != null)
                            {
                                delete = (string)regKey.GetValue("DisplayName") == Product;
                                if (delete == true)
                                {
                                    installDate = (string)regKey.GetValue("InstallDate");
                                }
                            }
                        }
                        if (delete == true)
                        {
                            baseRegistryKey.DeleteSubKey(subkey);
                        }
                    }
                }

                catch (System.Exception e)
                {
                    throw new System.Exception("An error occurred deleting uninstall information from the registry.", e);
                }
                return installDate;
            }
        }

        /// <summary>
        /// Moves a per-user install's settings to the machine hive. IsNonAdmin is first deleted
        /// from the HKCU product key. That key and a created-or-opened HKLM product key are then
        /// handed to RegistryWOW6432.CopyTo, so the value is already gone from the source key when
        /// the copy runs. Creating keys under HKLM requires administrator rights.
        /// </summary>
        internal static void ReplaceRegistryForNonadminToAdmin()
        {
            string productKeyPath = string.Format(@"SOFTWARE\{0}\{1}", Company, Product);

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(productKeyPath, true))
            {
                if (key != null)
                {
                    object val = key.GetValue("IsNonAdmin");
                    if (val != null)
                        key.DeleteValue("IsNonAdmin");
                }
            }

            using (RegistryKey currentUserKey = Registry.CurrentUser.OpenSubKey(productKeyPath, true))
            using (RegistryKey localMachineKey = Registry.LocalMachine.CreateSubKey(productKeyPath))
            {
                RegistryWOW6432.CopyTo(currentUserKey, localMachineKey);
            }
        }

        /// <summary>
        /// Returns true when the HKLM WebProtection settings key exists or a service named "bddci"
        /// or "DCIService" is registered. The key alone is enough, so settings left behind after
        /// the services are gone still count. Each ServiceController is disposed after the name
        /// check.
        /// </summary>
        internal static bool CheckIfWebProtectionInstalled()
        {
            string productKeyPath = string.Format(@"SOFTWARE\{0}\{1}\{2}", Company, Product, "WebProtection");
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(productKeyPath))
            {
                ServiceController[] services = ServiceController.GetServices();
                bool serviceExists = services.Any(s => s.ServiceName == "bddci" || s.ServiceName == "DCIService");
                foreach (ServiceController service in services)
                {
                    service.Dispose();
                }
                if (key != null|| serviceExists)
                {
                    return true;
                }
                else {
                    return false;
                }
            }
        }

        /// <summary>
        /// Adds a new HKLM uninstall entry under a fresh braced GUID, so each call creates another
        /// entry rather than updating one. A new GUID is practically never present, so OpenSubKey
        /// returns null and CreateSubKey makes the key. Returns the executable's ProductVersion,
        /// which is also written as ApplicationVersion and DisplayVersion.
        /// </summary>
        internal static string CreateUninstaller(string installedDate = null)
        {
            using (RegistryKey baseRegistryKey = Registry.LocalMachine.OpenSubKey(UninstallRegKeyPath, true))
            {
                if (baseRegistryKey == null)
                {
                    throw new System.Exception("Uninstall registry key not found.");
                }

                try
                {
                    RegistryKey registryKey = null;
                    try
                    {
                        string guidText = Guid.NewGuid().ToString("B");
                        registryKey = baseRegistryKey.OpenSubKey(guidText, true) ?? baseRegistryKey.CreateSubKey(guidText);

                        if (registryKey == null)
                        {
                            throw new System.Exception(String.Format("Unable to create uninstaller '{0}\\{1}'", UninstallRegKeyPath, guidText));
                        }

                        // If the executable is missing from GetApRunFolder, GetVersionInfo throws,
                        // and the error is wrapped by the outer catch.
                        FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(Path.Combine(GetApRunFolder(), ApProcessName));

                        registryKey.SetValue("DisplayName", Product);
                        registryKey.SetValue("ApplicationVersion", fileVersion.ProductVersion);
                        registryKey.SetValue("Publisher", Company);
                        registryKey.SetValue("DisplayIcon", GetPathToIcon());
                        registryKey.SetValue("DisplayVersion", fileVersion.ProductVersion);
                        registryKey.SetValue("URLInfoAbout", "https://www.product-vendor.example");
                        registryKey.SetValue("Contact", "support@product-vendor.example");
                        // When installedDate is null, the date comes from
                        // CommunicationUtils.DataCollector.InstallDate. If that is also null,
                        // SetValue rejects the null value and the call fails through the wrapping
                        // catch.
                        registryKey.SetValue("InstallDate", installedDate ?? CommunicationUtils.DataCollector.InstallDate);
                        // The uninstall command is the installer executable in the Application
                        // folder followed by --uninstall. The non-admin and bundle variants append
                        // further flags to the same base.
                        registryKey.SetValue("UninstallString",  GetPathToInstallerExe() + " --uninstall");

                        return fileVersion.ProductVersion;
                    }
                    finally
                    {
                        // Closes the entry key on success and on every exception path; the outer
                        // using disposes the uninstall root.
                        if (registryKey != null)
                        {
                            registryKey.Close();
                        }
                    }
                }

                catch (System.Exception e)
                {
                    throw new System.Exception("An error occurred writing uninstall information to the registry.  The service is fully installed but can only be uninstalled manually through the command line.", e);
                }
            }
        }

        /// <summary>
        /// Unlike CreateUninstaller, a missing HKCU uninstall root is created here rather than
        /// treated as an error. Both branches delegate to CreateUninstallerInfoKeys, and any
        /// failure is rethrown wrapped.
        /// </summary>
        internal static string CreateUninstallerNonAdmin(string installedDate = null)
        {
            using (RegistryKey baseRegistryKey = Registry.CurrentUser.OpenSubKey(UninstallRegKeyPath, true))
            {
                try
                {
                    if (baseRegistryKey == null)
                    {
                        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(UninstallRegKeyPath))
                        {
                            if (key != null)
                            {
                                return CreateUninstallerInfoKeys(key, installedDate);
                            }
                            else
                            {
                                throw new System.Exception("Uninstall registry key can not be created.");
                            }
                        }
                    }
                    else
                    {
                        return CreateUninstallerInfoKeys(baseRegistryKey, installedDate);
                    }
                }
                catch (System.Exception e)
                {
                    throw new System.Exception("An error occurred writing uninstall information to the registry.  The service is fully installed but can only be uninstalled manually through the command line.", e);
                }
            }
        }

        /// <summary>
        /// Writes the per-user uninstall entry under the given parent. It writes the same values as
        /// CreateUninstaller but uses the per-user Application folder, icon and installer paths.
        /// Its UninstallString adds --nonadmin after --uninstall.
        /// </summary>
        private static string CreateUninstallerInfoKeys(RegistryKey parent, string installDate = null)
        {
            RegistryKey registryKey = null;
            try
            {
                string guidText = Guid.NewGuid().ToString("B");
                registryKey = parent.OpenSubKey(guidText, true) ?? parent.CreateSubKey(guidText);
                if (registryKey == null)
                {
                    throw new System.Exception(String.Format("Unable to create uninstaller '{0}\\{1}'",
                        UninstallRegKeyPath, guidText));
                }

                // The per-user executable must already exist, or GetVersionInfo throws and the
                // caller wraps the error.
                FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(Path.Combine(GetApRunFolderNonAdmin(), ApProcessName));
                registryKey.SetValue("DisplayName", Product);
                registryKey.SetValue("ApplicationVersion", fileVersion.ProductVersion);
                registryKey.SetValue("Publisher", Company);
                registryKey.SetValue("DisplayIcon", GetPathToIconNonAdmin());
                registryKey.SetValue("DisplayVersion", fileVersion.ProductVersion);
                registryKey.SetValue("URLInfoAbout", "https://www.product-vendor.example");
                registryKey.SetValue("Contact", "support@product-vendor.example");
                registryKey.SetValue("InstallDate", installDate ?? CommunicationUtils.DataCollector.InstallDate);
                registryKey.SetValue("UninstallString", GetPathToInstallerExeNonAdmin() + " --uninstall --nonadmin");
                return fileVersion.ProductVersion;

            }
            finally
            {
                if (registryKey != null)
                {
                    registryKey.Close();
                }
            }
        }

        public static string GetPathToExe()
        {
            return Path.Combine(GetApRunFolder(), ApProcessName);
        }

        public static string GetPathToInstallerExe()
        {
            return Path.Combine(GetApRunFolder(), "Calmevik-Privacy-Installer.exe");
        }

        public static string GetPathToInstallerExeNonAdmin()
        {
            return Path.Combine(GetApRunFolderNonAdmin(), "Calmevik-Privacy-Installer.exe");
        }

        public static string GetPathToIcon()
        {
            return Path.Combine(GetApRunFolder(), "CalmevikPrivacyIcon.ico");
        }

        public static string GetPathToIconNonAdmin()
        {
            return Path.Combine(GetApRunFolderNonAdmin(), "CalmevikPrivacyIcon.ico");
        }

        /// <summary>
        /// Prefers ProgramFiles(x86), which exists only on 64-bit Windows, and falls back to
        /// ProgramFiles. On 64-bit systems the install therefore goes under the 32-bit Program
        /// Files folder. Returns null if neither variable is set.
        /// </summary>
        public static string GetProgramFilesFolder()
        {
            string programFiles = SystemEnvironment.GetEnvironmentVariable("ProgramFiles(x86)");
            if (string.IsNullOrEmpty(programFiles))
            {
                programFiles = SystemEnvironment.GetEnvironmentVariable("ProgramFiles");
            }

            return programFiles;
        }

        /// <summary>
        /// Builds &lt;Program Files&gt;\Company\Product. For example, with ProgramFiles(x86) at
        /// C:\Program Files (x86), the result is C:\Program Files
        /// (x86)\&lt;Company&gt;\&lt;Product&gt;. A null Program Files path makes Path.Combine
        /// throw ArgumentNullException.
        /// </summary>
        internal static string GetInstallFolder()
        {
            return Path.Combine(GetProgramFilesFolder(), string.Join(Path.DirectorySeparatorChar.ToString(), Company, Product));
        }

        /// <summary>
        /// Per-user counterpart rooted in the roaming AppData folder, for example
        /// &lt;AppData&gt;\&lt;Company&gt;\&lt;Product&gt;.
        /// </summary>
        internal static string GetInstallFolderNonAdmin()
        {
            return Path.Combine(GetAppDataFolder(), string.Join(Path.DirectorySeparatorChar.ToString(), Company, Product));
        }

        /// <summary>
        /// string.Join over a single element returns that element unchanged, so this is just
        /// &lt;install folder&gt;\Application. That folder holds ApProcessName, the installer
        /// executable and the icon.
        /// </summary>
        internal static string GetApRunFolder()
        {
            return Path.Combine(GetInstallFolder(), string.Join(Path.DirectorySeparatorChar.ToString(), "Application"));
        }

        internal static string GetWebProtectionRunFolder()
        {
            return Path.Combine(GetInstallFolder(), string.Join(Path.DirectorySeparatorChar.ToString(), "Service"));
        }

        internal static string GetApRunFolderNonAdmin()
        {
            return Path.Combine(GetInstallFolderNonAdmin(), string.Join(Path.DirectorySeparatorChar.ToString(), "Application"));
        }

        /// <summary>
        /// Picks the x64 or Win32 subfolder of Service using the same ProgramFiles(x86) test as
        /// Is64BitOs. This path is also stored as DCILocation in the web-protection settings.
        /// </summary>
        internal static string GetServiceRunFolder()
        {
            string os_arc = (Is64BitOs()) ? "x64" : "Win32";
            return Path.Combine(GetInstallFolder(), string.Join(Path.DirectorySeparatorChar.ToString(), "Service", os_arc));
        }

        /// <summary>
        /// Produces the same Service\x64 or Service\Win32 folder path as GetServiceRunFolder.
        /// </summary>
        internal static string GetServiceLogFile()
        {
            string os_arc = (Is64BitOs()) ? "x64" : "Win32";
            return Path.Combine(GetInstallFolder(), string.Join(Path.DirectorySeparatorChar.ToString(), "Service", os_arc));
        }

        /// <summary>
        /// Cuts the application base directory at the first occurrence of "Installer" and appends
        /// _build\x86\Debug\. For example, D:\src\Installer\bin\Debug\ becomes
        /// D:\src\_build\x86\Debug\. If "Installer" does not occur, Split returns the whole path
        /// and the suffix is appended to it.
        /// </summary>
        internal static string GetApDebugRunFolder()
        {
            string path = AppDomain.CurrentDomain.BaseDirectory;
            string[] splitPath = path.Split(new[] { "Installer" }, StringSplitOptions.None);

            string new_path = splitPath[0] + @"_build\x86\Debug\";
            return new_path;
        }

        /// <summary>
        /// Application folder plus the culture code that LanguagesUtil.GetCurrentCultureCode
        /// returns for the current UI culture name.
        /// </summary>
        internal static string GetCultureApRunFolder()
        {
            return Path.Combine(GetApRunFolder(), string.Join(Path.DirectorySeparatorChar.ToString(), LanguagesUtil.GetCurrentCultureCode(CultureInfo.CurrentUICulture.Name)));
        }

        /// <summary>
        /// Nests Company inside the install folder, giving &lt;Program
        /// Files&gt;\&lt;Company&gt;\&lt;Product&gt;\&lt;Company&gt;.
        /// </summary>
        internal static string GetLavaProgramFilesFolder()
        {
            return Path.Combine(GetInstallFolder(), string.Join(Path.DirectorySeparatorChar.ToString(), Company));
        }

        /// <summary>
        /// Joins with a forward slash, producing mixed separators such as
        /// &lt;AppData&gt;/&lt;Company&gt;. Windows file APIs accept both separators, as they do
        /// for the other format-built paths below.
        /// </summary>
        internal static string GetCalmevikAppDataFolder()
        {
            string userdata = SystemEnvironment.GetFolderPath(SystemEnvironment.SpecialFolder.ApplicationData);
            string apppath = string.Format(@"{0}/{1}", userdata, Company);
            return apppath;
        }

        public static string GetCalmevikProgramDataFolder()
        {
            string programdata = SystemEnvironment.GetFolderPath(SystemEnvironment.SpecialFolder.CommonApplicationData);
            string apppath = string.Format(@"{0}/{1}", programdata, Company);
            return apppath;
        }

        /// <summary>
        /// Infers a 64-bit OS from the presence of ProgramFiles(x86), the same variable
        /// GetProgramFilesFolder prefers, so the two always agree on architecture.
        /// </summary>
        internal static bool Is64BitOs()
        {
            return !string.IsNullOrEmpty(SystemEnvironment.GetEnvironmentVariable("ProgramFiles(x86)"));
        }

        internal static string GetOsBit()
        {
            return Is64BitOs() ? "64" : "32";
        }

        /// <summary>
        /// Reads Installed from the HKLM product key; a missing key or value counts as not
        /// installed. The value must be a REG_DWORD, because unboxing to int throws for any other
        /// stored type, such as a string.
        /// </summary>
        internal static bool IsApInstalled()
        {
            string productKeyPath = string.Format(@"SOFTWARE\{0}\{1}", Company, Product);
            int installed = 0;

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(productKeyPath))
            {
                if (key != null)
                {
                    object val = key.GetValue("Installed");
                    if (val != null)
                        installed = (int)val;
                }
            }

            return installed != 0;
        }

        /// <summary>
        /// Same check against the HKCU product key that GenerateSuccessfullInstallMarkNonAdmin
        /// writes.
        /// </summary>
        internal static bool IsApNonAdminInstalled()
        {
            string productKeyPath = string.Format(@"SOFTWARE\{0}\{1}", Company, Product);
            int installed = 0;

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(productKeyPath))
            {
                if (key != null)
                {
                    object val = key.GetValue("Installed");
                    if (val != null)
                        installed = (int)val;
                }
            }

            return installed != 0;
        }


        /// <summary>
        /// Marks the product uninstalled by setting Installed to 0 rather than deleting it, so
        /// IsApInstalled reports false while the key and its other values remain. IsNonAdmin is
        /// removed as well, and an ArgumentException is swallowed.
        /// </summary>
        internal static void RemoveInstalledMark()
        {
            string productKeyPath = string.Format(@"SOFTWARE\{0}\{1}", Company, Product);

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(productKeyPath, true))
            {
                if (key != null)
                {
                    try
                    {
                        key.SetValue("Installed", 0);
                        object val = key.GetValue("IsNonAdmin");
                        if (val != null)
                            key.DeleteValue("IsNonAdmin");
                    }
                    catch (ArgumentException)
                    {
                        //throws if key is not exist
                    }
                }
            }
        }

        internal static void RemoveInstalledMarkNonAdmin()
        {
            string productKeyPath = string.Format(@"SOFTWARE\{0}\{1}", Company, Product);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(productKeyPath, true))
            {
                if (key != null)
                {
                    try
                    {
                        key.SetValue("Installed", 0);
                        object val = key.GetValue("IsNonAdmin");
                        if (val != null)
                            key.DeleteValue("IsNonAdmin");
                    }
                    catch (ArgumentException)
                    {
                        //throws if key is not exist
                    }
                }
            }
        }

        /// <summary>
        /// Clears only Installed in HKCU and, unlike RemoveInstalledMarkNonAdmin, leaves IsNonAdmin
        /// in place.
        /// </summary>
        internal static void RemoveInstalledMarkNonAdminToAdmin()
        {
            string productKeyPath = string.Format(@"SOFTWARE\{0}\{1}", Company, Product);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(productKeyPath, true))
            {
                if (key != null)
                {
                    try
                    {
                        key.SetValue("Installed", 0);
                    }
                    catch (ArgumentException)
                    {
                        //throws if key is not exist
                    }
                }
            }
        }

        /// <summary>
        /// Sets HKLM Installed to 1 when it is missing or 0, creating the product key if needed.
        /// isAdmin starts true and is read from HKLM IsNonAdmin via Convert.ToBoolean, but the
        /// write goes to the HKCU key. When HKLM has no IsNonAdmin, the HKCU value is therefore
        /// written on every call. SetValue stores a bool as the string "False" or "True", which
        /// Convert.ToBoolean parses back.
        /// </summary>
        internal static void GenerateSuccessfullInstallMark()
        {
            string productKeyPath = string.Format(@"SOFTWARE\{0}\{1}", Company, Product);
            int installed = 0;
            bool isAdmin = true;

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(productKeyPath))
            {
                if (key != null)
                {
                    object val = key.GetValue("Installed");
                    if (val != null)
                        installed = (int)val;
                    object isAdminReg = key.GetValue("IsNonAdmin");
                    if (isAdminReg != null)
                        isAdmin = Convert.ToBoolean(isAdminReg);
                }
            }

            if (installed == 0)
            {
                installed = 1;
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(productKeyPath))
                {
                    key.SetValue("Installed", installed);
                }
            }
            // isAdmin is true here when HKLM has no IsNonAdmin or when it parses as true; in that
            // case HKCU IsNonAdmin is set to false.
            if (isAdmin)
            {
                isAdmin = false;
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(productKeyPath))
                {
                    key.SetValue("IsNonAdmin", isAdmin);
                }
            }
        }

        /// <summary>
        /// Per-user mirror in which both reads and writes use the HKCU product key. IsNonAdmin is
        /// written as true when absent or false, so after the first call it reads back as "True"
        /// and the write is skipped. Installed is raised from 0 to 1 the same way.
        /// </summary>
        internal static void GenerateSuccessfullInstallMarkNonAdmin()
        {
            string productKeyPath = string.Format(@"SOFTWARE\{0}\{1}", Company, Product);
            int installed = 0;
            bool isAdmin = false;

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(productKeyPath))
            {
                if (key != null)
                {
                    object val = key.GetValue("Installed");
                    if (val != null)
                        installed = (int)val;

                    object isAdminReg = key.GetValue("IsNonAdmin");
                    if (isAdminReg != null)
                        isAdmin = Convert.ToBoolean(isAdminReg);
                }
            }

            if (installed == 0)
            {
                installed = 1;
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(productKeyPath))
                {
                    key.SetValue("Installed", installed);
                }
            }
            if (!isAdmin)
            {
                isAdmin = true;
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(productKeyPath))
                {
                    key.SetValue("IsNonAdmin", isAdmin);
                }
            }
        }

        /// <summary>
        /// Returns the MachineId cached in the HKLM product key and computes and stores it on first
        /// use. Casting a missing value yields null, which IsNullOrEmpty treats like empty. If
        /// GetMachineId returns an empty string, that empty string is stored, and the next call
        /// computes again.
        /// </summary>
        internal static string GenerateMachineIdGuid()
        {
            string productKeyPath = string.Format(@"SOFTWARE\{0}\{1}", Company, Product);
            string guidText = string.Empty;

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(productKeyPath))
            {
                if (key != null)
                {
                    guidText = (string)key.GetValue("MachineId");
                }
            }

            if (string.IsNullOrEmpty(guidText))
            {
                guidText = GetMachineId();

                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(productKeyPath))
                {
                    key.SetValue("MachineId", guidText);
                }
            }

            return guidText;
        }
        
        /// <summary>
        /// Reads the Windows MachineGuid through RegistryWOW6432.GetRegKey64 and passes it to
        /// MD5Helper as StringValue. HexDigest is then parsed by Guid's constructor, which accepts
        /// forms such as 32 hex digits without hyphens and throws FormatException otherwise. The
        /// Guid is returned in lowercase hyphenated form. An unreadable or empty MachineGuid gives
        /// an empty string.
        /// </summary>
        public static string GetMachineId()
        {
            string cryptographyKeyPath = @"SOFTWARE\Microsoft\Cryptography";
            string id = string.Empty;

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(cryptographyKeyPath))
            {
                if (key != null)
                {
                    id = RegistryWOW6432.GetRegKey64(key, "MachineGuid");
                }
            }
            if (string.IsNullOrEmpty(id)) return "";
            MD5Helper md5Helper = new MD5Helper { StringValue = id };

            return new Guid(md5Helper.HexDigest).ToString().ToLowerInvariant();
        }

        /// <summary>
        /// HKCU counterpart of GenerateMachineIdGuid, with the same caching and the same
        /// empty-string behaviour.
        /// </summary>
        internal static string GenerateMachineIdGuidInNonAdmin()
        {
            string productKeyPath = string.Format(@"SOFTWARE\{0}\{1}", Company, Product);
            string guidText = string.Empty;

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(productKeyPath))
            {
                if (key != null)
                {
                    guidText = (string)key.GetValue("MachineId");
                }
            }

            if (string.IsNullOrEmpty(guidText))
            {
                guidText = GetMachineId();

                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(productKeyPath))
                {
                    key.SetValue("MachineId", guidText);
                }
            }

            return guidText;
        }

        /// <summary>
        /// Sets SkipHms to 1 only when the HKLM product key already exists; nothing is created
        /// otherwise.
        /// </summary>
        internal static void SetIgnoreHms()
        {
            string productKeyPath = string.Format(@"SOFTWARE\{0}\{1}", Company, Product);

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(productKeyPath, true))
            {
                if (key != null)
                {
                    key.SetValue("SkipHms", 1);
                }
            }
        }
        /// <summary>
        /// Builds the string settings for the web-protection key. During an update it first
        /// replaces the shared APAppDataPath with the stored wppath value, so this method and every
        /// later reader of APAppDataPath see that path. If wppath is absent, the path becomes empty
        /// and the list and log entries become bare file names such as "bllist.txt".
        /// </summary>
        private static Dictionary<string, string> WebprotectionRegistry()
        {
            string productKeyPath = string.Format(@"SOFTWARE\{0}\{1}", Company, Product);
            if(CommunicationUtils.CurrentScenario == CommunicationUtils.Scenarion.Update)
                APAppDataPath = GetWPPathFromRegistry(productKeyPath);

            // Each path entry is APAppDataPath plus a file name with no separator inserted, which
            // relies on the path's trailing backslash. DCISafetyPage is chosen by
            // CommunicationUtils.IsPreprod. DCILocation points at the architecture-specific
            // Service folder.
            Dictionary<string, string> registry = new Dictionary<string, string>()
            {   
                { "DCILicense" , "YOUR_DCI_LICENSE_KEY"}, 
                { "ListenPorts" , "80,443"},
                { "DCISafetyPage" ,  CommunicationUtils.IsPreprod ? "http://stage.product-vendor.example/ap-unsafe" : "https://www.product-vendor.example/ap-unsafe"}, 
                { "BlakListPath" , APAppDataPath + "bllist.txt"},
                { "WhiteListPath" , APAppDataPath + "wtlist.txt"}, 
                { "PermanentWhiteListPath" , APAppDataPath + "pwlist.txt"}, 
                { "NotificationBlakListPath" , APAppDataPath + "notification_bllist.txt"},
                { "ReportPath" , APAppDataPath + "visited.txt"}, 
                { "LogPath" , APAppDataPath + "dcilog.txt"}, 
                { "TypoListPath" , APAppDataPath + "typolist.txt"},
                { "DCILocation" , GetServiceRunFolder()}
            };
            return registry;
        }

        /// <summary>
        /// Creates or opens HKLM\SOFTWARE\Company\Product\WebProtection and writes the string
        /// settings, then the DWORD settings, then IsGenerateVisited, which SetValue converts from
        /// bool to 1 or 0. The isPreprod argument affects only IsGenerateVisited; DCISafetyPage
        /// follows CommunicationUtils.IsPreprod instead. Errors are printed to the console and
        /// rethrown, and a successful call returns null.
        /// </summary>
        internal static string GenerateWebProtectionRegistry(bool isPreprod)
        {
            string productKeyPath = string.Format(@"SOFTWARE\{0}\{1}\{2}", Company, Product, "WebProtection");
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(productKeyPath))
                {   
                    foreach (var currentRegistry in WebprotectionRegistry())
                    {
                        key.SetValue(currentRegistry.Key, currentRegistry.Value);
                    }
                    foreach (var currentRegistry in WebprotectionDWordRegistry)
                    {
                        key.SetValue(currentRegistry.Key, currentRegistry.Value, RegistryValueKind.DWord);
                    }
                    key.SetValue("IsGenerateVisited", isPreprod,RegistryValueKind.DWord);

                }
            }
            catch (System.Exception e)
            {
                Console.Write(e);
                throw;
            }
            return null;
        }

        /// <summary>
        /// Returns the wppath value as text, or an empty string when it is absent. The key is
        /// opened with CreateSubKey, so it is created when missing, and the call needs write access
        /// to HKLM.
        /// </summary>
        internal static string GetWPPathFromRegistry(string key_name)
        {
            var APAppdataPath = "";
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(key_name))
            {
                if (key != null) {
                    if (key.GetValue("wppath")!= null) {
                        APAppdataPath = key.GetValue("wppath").ToString();
                    }
                }
            }
            return APAppdataPath;
        }
        /// <summary>
        /// Reads MachineId first, then deletes the whole SOFTWARE\Company\Product tree in HKLM,
        /// which removes Installed, MachineId, WebProtection and every other stored setting.
        /// Returns the id read before the delete: empty when the product key is missing, null when
        /// the key exists without MachineId.
        /// </summary>
        internal static string RemoveMachineIdGuid()
        {
            string softwareKeyPath = string.Format(@"SOFTWARE\{0}", Company);
            string productKeyPath = string.Format(@"SOFTWARE\{0}\{1}", Company, Product);

            string guidText = string.Empty;

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(productKeyPath))
            {
                if (key != null)
                {
                    guidText = (string)key.GetValue("MachineId");
                }
            }

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(softwareKeyPath, true))
            {
                if (key != null)
                {
                    try
                    {
                        key.DeleteSubKeyTree(Product);
                    }
                    catch (ArgumentException)
                    {
                        //throws if key is not exist
                    }
                }
            }

            return guidText;
        }

        /// <summary>
        /// Returns the install id stored in Statistics.txt in the shared Options folder and creates
        /// the file on first run. An existing file always wins over the InstallId argument, which
        /// is used only when the file is absent. A new GUID is generated when the argument is null
        /// or empty.
        /// </summary>
        internal static string GenerateInstallIdGuid(string InstallId)
        {
            string guidText = string.Empty;
            string optionsFolder = GetOptionsFolder();
            string statisticsJsonFile = string.Format(@"{0}/Statistics.txt", optionsFolder);

            if (File.Exists(statisticsJsonFile))
            {
                string jsonString = File.ReadAllText(statisticsJsonFile);
                // Splitting on double quotes isolates the quoted tokens. For the text {
                // "install_id" : "<guid>"}, the parts are "{ ", "install_id", " : ", the GUID and
                // "}". The first part Guid's constructor accepts is returned and the loop stops;
                // if none parses, the result stays an empty string.
                var res = jsonString.Split('"');
                foreach (var current in res)
                {
                    try
                    {
                        new Guid(current);
                        guidText = current;
                    }
                    catch
                    {
                        continue;
                    }

                    break;
                }
            }
            else
            {
                if(string.IsNullOrEmpty(InstallId)) guidText = Guid.NewGuid().ToString("D");
                else guidText = InstallId;
                // Creates the folder and grants Everyone read access before writing the file. The
                // content is written by hand in the same quoted shape the reading branch splits
                // apart.
                Directory.CreateDirectory(optionsFolder);
                SetAllowEveryone(optionsFolder);
                File.WriteAllText(statisticsJsonFile, string.Format("{{ \"install_id\" : \"{0}\"}}", guidText));
            }

            return guidText;
        }

        /// <summary>
        /// Same read-or-create logic as GenerateInstallIdGuid, using the roaming AppData Options
        /// folder instead of ProgramData.
        /// </summary>
        internal static string GenerateInstallIdGuidNonAdmin(string InstallId)
        {
            string guidText = string.Empty;

            string optionsFolder = GetAppDataOptionsFolder();
            string statisticsJsonFile = string.Format(@"{0}/Statistics.txt", optionsFolder);

            if (File.Exists(statisticsJsonFile))
            {
                string jsonString = File.ReadAllText(statisticsJsonFile);
                var res = jsonString.Split('"');               
                foreach (var current in res)
                {
                    try
                    {
                        new Guid(current);
                        guidText = current;
                    }
                    catch
                    {
                        continue;
                    }

                    break;
                }
            }
            else
            {
                if (string.IsNullOrEmpty(InstallId)) guidText = Guid.NewGuid().ToString("D");
                else guidText = InstallId;

                Directory.CreateDirectory(optionsFolder);
                SetAllowEveryone(optionsFolder);
                File.WriteAllText(statisticsJsonFile, string.Format("{{ \"install_id\" : \"{0}\"}}", guidText));
            }

            return guidText;
        }
        /// <summary>
        /// Adds an allow rule that gives the Everyone (World) SID ReadAndExecute on the directory,
        /// then writes the updated ACL back; AddAccessRule merges with the existing rules. No
        /// inheritance flags are passed, so the rule covers the directory itself and is not
        /// inherited by the files or subfolders inside it.
        /// </summary>
        public static void SetAllowEveryone(string path)
        {
            var directoryInfo = new DirectoryInfo(path);
            var security = directoryInfo.GetAccessControl();
            var everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            security.AddAccessRule(new FileSystemAccessRule(everyone, FileSystemRights.ReadAndExecute, AccessControlType.Allow));
            directoryInfo.SetAccessControl(security);
        }
        /// <summary>
        /// ProgramData\Company\Product\Options, shared by all users; it holds Statistics.txt and
        /// Partner.txt.
        /// </summary>
        public static string GetOptionsFolder()
        {
            string programdata = SystemEnvironment.GetFolderPath(SystemEnvironment.SpecialFolder.CommonApplicationData);
            string apppath = string.Format(@"{0}/{1}/{2}/Options", programdata, Company, Product);
            return apppath;
        }

        public static string GetAppDataFolder()
        {
            return SystemEnvironment.GetFolderPath(SystemEnvironment.SpecialFolder.ApplicationData);
        }

        /// <summary>
        /// Same location as the default APAppDataPath, including the trailing separator, but
        /// computed on each call, so WebprotectionRegistry changing that property does not affect
        /// it.
        /// </summary>
        public static string GetAppDataApFolder()
        {
            return Path.Combine(GetAppDataFolder(), @"Calmevik\Calmevik Privacy\"); 
        }

        /// <summary>
        /// Per-user Options folder used by GenerateInstallIdGuidNonAdmin.
        /// </summary>
        public static string GetAppDataOptionsFolder()
        {
            return Path.Combine(GetAppDataFolder(), @"Calmevik\Calmevik Privacy\Options");
        }

        /// <summary>
        /// All-users Start Menu Programs folder plus a fixed vendor subfolder; the NonAdmin variant
        /// builds the same subfolder under the roaming AppData Start Menu.
        /// </summary>
        public static string GetStartMenuPath()
        {
            return SystemEnvironment.GetFolderPath(SystemEnvironment.SpecialFolder.CommonApplicationData) + @"\Microsoft\Windows\Start Menu\Programs\Calmevik";
        }

        public static string GetStartMenuPathNonAdmin()
        {
            return SystemEnvironment.GetFolderPath(SystemEnvironment.SpecialFolder.ApplicationData) + @"\Microsoft\Windows\Start Menu\Programs\Calmevik";
        }

        /// <summary>
        /// True for NT-family Windows with major version 6 or higher. ReportInstalledAntivirus uses
        /// it to choose the SecurityCenter2 WMI namespace over SecurityCenter.
        /// </summary>
        public static bool IsVistaOrHigher()
        {
            return SystemEnvironment.OSVersion.Platform == PlatformID.Win32NT && SystemEnvironment.OSVersion.Version.Major >= 6;
        }

        /// <summary>
        /// Takes the Caption of the first Win32_OperatingSystem instance, disposing each object as
        /// it is read, and appends the service-pack string directly with no separator. With an
        /// empty service pack the caption is returned unchanged. Returns "Unknown" when WMI yields
        /// no instance.
        /// </summary>
        public static string GetOSVersion()
        {
            string servicePack = SystemEnvironment.OSVersion.ServicePack;
            object getVersion;
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
            using (var collection = searcher.Get())
            {
                getVersion = collection.OfType<ManagementObject>().Select(x => { using (x) { return x.GetPropertyValue("Caption"); } }).FirstOrDefault();
            }
            return (getVersion != null) ? getVersion.ToString() + servicePack : "Unknown";
        }

        /// <summary>
        /// ProgramData\Company\Product, the parent of the Options folder that GetOptionsFolder
        /// returns.
        /// </summary>
        internal static string GetApProgramDataFolder()
        {
            string programdata = SystemEnvironment.GetFolderPath(SystemEnvironment.SpecialFolder.CommonApplicationData);
            string apppath = string.Format(@"{0}/{1}/{2}", programdata, Company, Product);
            return apppath;
        }

        /// <summary>
        /// The Search folder sits beside the product folder under the same Company folder; the
        /// roaming variant below mirrors this layout.
        /// </summary>
        internal static string GetSearchProgramDataFolder()
        {
            string programdata = SystemEnvironment.GetFolderPath(SystemEnvironment.SpecialFolder.CommonApplicationData);
            string apppath = string.Format(@"{0}/{1}/{2}", programdata, Company, SearchFolderName);
            return apppath;
        }

        /// <summary>
        /// Local, non-roaming AppData paths. The Company path ends with a separator and the product
        /// path does not.
        /// </summary>
        internal static string GetLocalAppDataFolder()
        {
            string localappdata = SystemEnvironment.GetFolderPath(SystemEnvironment.SpecialFolder.LocalApplicationData);
            string apppath = string.Format(@"{0}/{1}/", localappdata, Company);
            return apppath;
        }

        internal static string GetLocalAppDataApFolder()
        {
            string localappdata = SystemEnvironment.GetFolderPath(SystemEnvironment.SpecialFolder.LocalApplicationData);
            string apppath = string.Format(@"{0}/{1}/{2}", localappdata, Company, Product);
            return apppath;
        }

        internal static string GetRoamingAppDataApFolder()
        {
            string userdata = SystemEnvironment.GetFolderPath(SystemEnvironment.SpecialFolder.ApplicationData);
            string apppath = string.Format(@"{0}/{1}/{2}", userdata, Company, Product);
            return apppath;
        }

        internal static string GetRoamingAppDataSearchFolder()
        {
            string userdata = SystemEnvironment.GetFolderPath(SystemEnvironment.SpecialFolder.ApplicationData);
            string apppath = string.Format(@"{0}/{1}/{2}", userdata, Company, SearchFolderName);
            return apppath;
        }

        /// <summary>
        /// Resolves to the same folder as GetAppDataOptionsFolder but is built with forward
        /// slashes.
        /// </summary>
        internal static string GetNonAdminOptionsFolder()
        {
            string userdata = SystemEnvironment.GetFolderPath(SystemEnvironment.SpecialFolder.ApplicationData);
            string apppath = string.Format(@"{0}/{1}/{2}/Options", userdata, Company, Product);
            return apppath;
        }

        /// <summary>
        /// Uses SpecialFolder.ProgramFiles and a fixed folder name, whereas IsHmsInstalled builds
        /// its path from GetProgramFilesFolder.
        /// </summary>
        internal static string GetHmsInstallFolder()
        {
            string programfiles = SystemEnvironment.GetFolderPath(SystemEnvironment.SpecialFolder.ProgramFiles);
            string apppath = string.Format(@"{0}/{1}", programfiles, "CalmeVik");
            return apppath;
        }

        internal static string GetRoamingAppDataCalmevikFolder()
        {
            string userdata = SystemEnvironment.GetFolderPath(SystemEnvironment.SpecialFolder.ApplicationData);
            string apppath = string.Format(@"{0}/{1}", userdata, Company);
            return apppath;
        }

        /// <summary>
        /// Carries the display text of each _WSC_AV_INFO member; GetAttributeOfType reads it back
        /// by reflection.
        /// </summary>
        private class TextAttribute : Attribute
        {
            public string Text { get; set; }

            public TextAttribute(string txt)
            {
                Text = txt;
            }
        }

        /// <summary>
        /// Chooses the tracking platform by precedence: a prod argument, then preprod, then an
        /// update argument or the update scenario, then a process name ending in "-prod". Only
        /// preprod yields "internal"; every other branch, including the default, yields "prod".
        /// </summary>
        internal static string GetPlatform(params string[] args)
        {
            string enabledTracking = "prod";
            CmdLineArgs argsFlags = new CmdLineArgs(args);
            if (argsFlags.CheckArg("prod"))
            {
                enabledTracking = "prod";
            }
            else if (argsFlags.CheckArg("preprod"))
            {
                enabledTracking = "internal";
            }
            else if (argsFlags.CheckArg("update") || CommunicationUtils.CurrentScenario == CommunicationUtils.Scenarion.Update)
            {
                enabledTracking = "prod";
            }
            else
            {
                string process_name = Process.GetCurrentProcess().ProcessName;
                if (process_name.EndsWith("-prod"))
                {
                    enabledTracking = "prod";
                }
            }
            return enabledTracking;
        }

        /// <summary>
        /// Counts as empty only with no subdirectories and no files. The directory must exist,
        /// because GetDirectories throws otherwise.
        /// </summary>
        public static bool IsDirectoryEmpty(string path)
        {
            var subDirectories = Directory.GetDirectories(path);
            var files = Directory.GetFiles(path);

            return subDirectories.Length == 0 && files.Length == 0;
        }

        /// <summary>
        /// True when the directory holds exactly one subdirectory and no files, or when it does not
        /// exist. fullPathToBeDeleted uses this to test whether the child being removed is the
        /// parent's only entry.
        /// </summary>
        public static bool IsDirectoryEmptyPlusOne(string path)
        {
            if (Directory.Exists(path))
            {
                var subDirectories = Directory.GetDirectories(path);
                var files = Directory.GetFiles(path);

                return subDirectories.Length == 1 && files.Length == 0;
            }
            else
                return true;
        }

        /// <summary>
        /// Widens a deletion to the parent when the parent holds one subdirectory and no files;
        /// that subdirectory is taken to be regularPath. For example, with regularPath
        /// X\Company\Product and X\Company holding only Product, X\Company is returned. If
        /// X\Company also holds Search, regularPath is returned.
        /// </summary>
        public static string fullPathToBeDeleted(string regularPath)
        {
            string parentDirectoryPath = Directory.GetParent(regularPath).FullName;
            if (InstallUtils.IsDirectoryEmptyPlusOne(parentDirectoryPath))
            {
                return parentDirectoryPath;
            }
            else
            {
                return regularPath;
            }
        }

        public delegate void SafeCallFunction();

        /// <summary>
        /// Runs func and discards any exception, so a failure inside func is never visible to the
        /// caller.
        /// </summary>
        public static void SafeCall(SafeCallFunction func)
        {
            try
            {
                func();
            }
            catch { }             
        }

        /// <summary>
        /// When bInterruptOnError is true, a failure is rethrown as an InstallationException built
        /// from the original exception; when false, it is swallowed as in SafeCall.
        /// </summary>
        public static void SafeCallInterruptable(bool bInterruptOnError, SafeCallFunction func)
        {
            try
            {
                func();
            }
            catch (System.Exception ex)
            {
                if (bInterruptOnError)
                    throw new InstallationException(ex);
            }
        }

        /// <summary>
        /// Copies the files of sourceDirName into destDirName, creating the destination if needed,
        /// and recurses into each subdirectory when copySubDirs is true. Overwrite is disabled, so
        /// a file already present at the destination makes CopyTo throw IOException and stops the
        /// copy partway, leaving earlier files copied.
        /// </summary>
        public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            DirectoryInfo[] dirs = dir.GetDirectories();

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }


            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                file.CopyTo(temppath, false);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }

        /// <summary>
        /// Treats the network as up when an HTTP stream to the vendor site can be opened, without
        /// reading the body. Any exception, such as a name-resolution failure, a timeout or an
        /// error status, returns false.
        /// </summary>
        internal static bool IsConnectionUp()
        {
            try
            {
                using (WebClient client = new WebClient())
                using (var stream = client.OpenRead(@"http://www.product-vendor.example"))
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Looks up the enum member by name and returns its first TextAttribute, or null when none
        /// is present. Enum.ToString gives a single member name only for defined values, so this
        /// suits values taken from Enum.GetValues.
        /// </summary>
        private static TextAttribute GetAttributeOfType(Enum enumVal)
        {
            var type = enumVal.GetType();
            var memInfo = type.GetMember(enumVal.ToString());
            var attributes = memInfo[0].GetCustomAttributes(typeof(TextAttribute), false);
            return (attributes.Length > 0) ? (TextAttribute)attributes[0] : null;
        }

        // Enum shows the options of _WSC_SECURITY_PROVIDER_HEALTH because
        // We don't want to show only boolean value (green/gray).
        private enum _WSC_AV_INFO
        {
            [TextAttribute("Firewall")]
            WSC_SECURITY_PROVIDER_FIREWALL = 0x00010000,               // WSC_SECURITY_PROVIDER_HEALTH_GOOD
            [TextAttribute("Autoupdate")]
            WSC_SECURITY_PROVIDER_AUTOUPDATE_SETTINGS = 0x00020000,    // WSC_SECURITY_PROVIDER_HEALTH_GOOD
            [TextAttribute("Antivirus")]
            WSC_SECURITY_PROVIDER_ANTIVIRUS = 0x00040000,              // WSC_SECURITY_PROVIDER_HEALTH_GOOD
            [TextAttribute("Antispyware")]
            WSC_SECURITY_PROVIDER_ANTISPYWARE = 0x00080000,            // WSC_SECURITY_PROVIDER_HEALTH_GOOD
            [TextAttribute("Internet")]
            WSC_SECURITY_PROVIDER_INTERNET_SETTINGS = 0x00100000,      // WSC_SECURITY_PROVIDER_HEALTH_GOOD
            [TextAttribute("UAC")]
            WSC_SECURITY_PROVIDER_USER_ACCOUNT_CONTROL = 0x00200000,   // WSC_SECURITY_PROVIDER_HEALTH_GOOD
            [TextAttribute("Security")]
            WSC_SECURITY_PROVIDER_SERVICE = 0x00400000,                // WSC_SECURITY_PROVIDER_HEALTH_GOOD
            /// <summary>
            /// GetAvInfoFromState reads members whose names end in _MASK inversely: their text is
            /// reported when none of their bits are set in the state.
            /// </summary>
            [TextAttribute("No security")]
            WSC_SECURITY_PROVIDER_NONE_MASK = 0x00FF0000,

            [TextAttribute("Scanner is off")]
            APS_SCANNER_UNKNOWN_MASK = 0x0000FF00,
            [TextAttribute("Scanner is on")]
            APS_SCANNER_RUNNING = 0x00001000,

            // Old defs indication
            [TextAttribute("Defs are too old")]
            APS_TOO_OLD = 0x00000010,
            // Updated - must be zero
            [TextAttribute("Defs are u2d")]
            APS_UP_TO_DATE_MASK = 0x000000FF
        }

        /// <summary>
        /// Walks the _WSC_AV_INFO members in ascending value order, as Enum.GetValues returns them,
        /// and appends each reported title with a comma. Plain members are reported when any of
        /// their bits is set, _MASK members when none is. For state 0x00041000 the result is "Defs
        /// are u2d,Scanner is on,Antivirus,": 0xFF bits are clear, 0x1000 is set, 0x40000 is set.
        /// The trailing comma stays.
        /// </summary>
        public static string GetAvInfoFromState(int state)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var enumVal in Enum.GetValues(typeof(_WSC_AV_INFO)))
            {
                int intValue = (int) enumVal;
                string name = enumVal.ToString();
                string title = GetAttributeOfType((Enum)enumVal).Text;

                if (name.EndsWith("_MASK"))
                {
                    if ((state & intValue) == 0)
                        sb.Append(title + ",");
                }
                else
                {
                    if ((state & intValue) != 0)
                        sb.Append(title + ",");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Queries AntivirusProduct in the local SecurityCenter2 namespace on Vista or later,
        /// otherwise in SecurityCenter, and sends one flow report per product. On newer systems
        /// productState is parsed and decoded by GetAvInfoFromState; on older ones companyName is
        /// shown instead. No instances give a single "not detected" report, and any failure is
        /// reported with the full exception text and traced.
        /// </summary>
        public static void ReportInstalledAntivirus()
        {
            bool isVistaOrHigher = IsVistaOrHigher();
            string scope = @"\\" + SystemEnvironment.MachineName + (isVistaOrHigher ? @"\root\SecurityCenter2" : @"\root\SecurityCenter");
            try
            {
                var query = new ManagementObjectSearcher(scope, "SELECT * FROM AntivirusProduct");
                var instances = query.Get();
                if (instances.Count > 0)
                {
                    foreach (var instance in instances)
                    {
                        string name = string.Empty;
                        if (isVistaOrHigher)
                        {
                            // productState arrives as a WMI value, so it goes through its string
                            // form before being parsed to int.
                            int state = int.Parse(instance["productState"].ToString());
                            name = string.Format("Antivirus detected: {0} [{1}]", instance["displayName"], GetAvInfoFromState(state));
                        }
                        else
                        {
                            name = string.Format("Antivirus detected: {0} [{1}]", instance["displayName"], instance["companyName"]);
                        }

                        CommunicationUtils.SendFlowReport("ReportInstalledAntivirus", name);
                    }
                }
                else
                {
                    CommunicationUtils.SendFlowReport("ReportInstalledAntivirus", "Antivirus not detected");
                }
            }
            catch (System.Exception e)
            {
                CommunicationUtils.SendFlowReport("ReportInstalledAntivirus", "Antivirus: failed to detect: " + e);
                Trace.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Stores both flags as REG_DWORD in the HKLM product key, creating the key if needed; the
        /// NonAdmin variant writes the same values under HKCU.
        /// </summary>
        internal static void SaveRevertSettingsInfo(int reverthp, int revertse)
        {
            string productKeyPath = string.Format(@"SOFTWARE\{0}\{1}", Company, Product);

            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(productKeyPath))
            {
                key.SetValue("RevertHP", reverthp);
                key.SetValue("RevertSE", revertse);
            }
        }
        /// <summary>
        /// Registers a URL protocol under HKEY_CLASSES_ROOT named after Product without spaces. The
        /// default value describes it and the empty "URL Protocol" value marks the key as a URL
        /// scheme. shell\open\command runs the quoted exePath with the full URL as the quoted %1.
        /// Nothing is written when the key already exists, so a registration pointing at a
        /// different exePath is kept.
        /// </summary>
        internal static void SaveDeepLinkingInfoToRegistry(string exePath)
        {
            if (!IsAvailableDeepLinkingInfoToRegistry())
            {
                string productNameWithoutSpaces = Product.Replace(" ", "");

                RegistryKey key = Registry.ClassesRoot.CreateSubKey(productNameWithoutSpaces);
                string val = "URL:" + productNameWithoutSpaces + " Protocol";
                key.SetValue("", val);
                key.SetValue("URL Protocol", "");

                RegistryKey cmd = key.CreateSubKey("shell\\open\\command");
                val = "\"" + exePath + "\" \"%1\"";
                cmd.SetValue("", val);

                // Close key
                cmd.Close();
                key.Close();
            }
        }

        /// <summary>
        /// Deletes the whole protocol key tree when it exists. An ArgumentException for an absent
        /// key and any other error are only traced, never thrown.
        /// </summary>
        internal static void RemoveDeepLinkingInfoToRegistry()
        {
            if (IsAvailableDeepLinkingInfoToRegistry())
            {
                string productNameWithoutSpaces = Product.Replace(" ", "");

                try
                {
                    using (var rk = Registry.ClassesRoot)
                    {
                        if (rk != null)
                        {
                            try
                            {
                                rk.DeleteSubKeyTree(productNameWithoutSpaces);
                            }
                            catch (ArgumentException ex)
                            {
                                Trace.WriteLine(ex.Message);
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Trace.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// True only when the protocol key can be opened; errors such as access denied are traced
        /// and reported as false.
        /// </summary>
        internal static bool IsAvailableDeepLinkingInfoToRegistry()
        {
            string productNameWithoutSpaces = Product.Replace(" ", "");
            var isReged = false;

            try
            {
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(productNameWithoutSpaces))
                {
                    if (key != null)
                        isReged = true;
                    else
                        isReged = false;
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
            
            return isReged;
        }

        internal static void SaveRevertSettingsInfoNonAdmin(int reverthp, int revertse)
        {
            string productKeyPath = string.Format(@"SOFTWARE\{0}\{1}", Company, Product);

            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(productKeyPath))
            {
                key.SetValue("RevertHP", reverthp);
                key.SetValue("RevertSE", revertse);
            }
        }

        /// <summary>
        /// Sets IsVM when any Win32_ComputerSystem entry has a Microsoft manufacturer with a model
        /// containing VIRTUAL, a manufacturer containing a known virtualization vendor string, or
        /// an exact known virtual model name. The result is sent as "vm_check True" or "vm_check
        /// False" under the ReportInstalledAntivirus step name.
        /// </summary>
        internal static void ReportIsMachineVM()
        {
            bool IsVM = false;
            using (var searcher = new ManagementObjectSearcher("Select * from Win32_ComputerSystem"))
            using (var items = searcher.Get())
            {
                foreach (var item in items)
                {
                    string manufacturer = item["Manufacturer"].ToString().ToLower();
                    if ((manufacturer == "microsoft corporation" && item["Model"].ToString().ToUpperInvariant().Contains("VIRTUAL"))
                        || manufacturer.Contains("vmware")
                        || item["Model"].ToString() == "VirtualBox")
                    {
                        IsVM = true;
                    }
                }
            }
            CommunicationUtils.SendFlowReport("ReportInstalledAntivirus", "vm_check " + IsVM);
        }

        /// <summary>
        /// Tests for an hms folder inside a fixed vendor folder under GetProgramFilesFolder.
        /// </summary>
        public static bool IsHmsInstalled()
        {
            return Directory.Exists(Path.Combine(GetProgramFilesFolder(), @"CalmeVik\hms"));
        }

        /// <summary>
        /// Deletes the hms subtree under a fixed vendor key in HKLM. A missing vendor key is
        /// skipped, and a missing subtree is ignored.
        /// </summary>
        internal static void RemoveHmsRegistry()
        {
            string hmsKeyPath = string.Format(@"SOFTWARE\{0}", "CalmeVik");

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(hmsKeyPath, true))
            {
                if (key != null)
                {
                    try
                    {
                        key.DeleteSubKeyTree("hms");
                    }
                    catch (ArgumentException)
                    {
                        //throws if key is not exist
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the WebProtection subtree of the HKLM product key and prints errors instead of
        /// throwing. Afterwards, CheckIfWebProtectionInstalled depends only on the service names.
        /// </summary>
        internal static void RemoveWebProtectionRegistry()
        {
            string productKeyPath = string.Format(@"SOFTWARE\{0}\{1}\", Company, Product);
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(productKeyPath, true))
                {
                    if (key != null)
                    {
                        try
                        {
                            key.DeleteSubKeyTree("WebProtection");
                        }
                        catch (ArgumentException ex)
                        {
                            Console.WriteLine(ex);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Reports "reg_check :True" whenever the HKLM Installed value exists, whatever its number,
        /// so a mark of 0 also reports True. A missing key or value reports "reg_check :False". Any
        /// exception, including a non-DWORD value failing the cast, reports the lowercase
        /// "reg_check :false".
        /// </summary>
        internal static void ReportInstallFlag()
        {
            try
            {
                bool regCheckResult = false;
                string productKeyPath = string.Format(@"SOFTWARE\{0}\{1}", Company, Product);
                int installed = 0;
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(productKeyPath))
                {
                    if (key != null)
                    {
                        object val = key.GetValue("Installed");
                        if (val != null)
                        {
                            installed = (int)val;
                            regCheckResult = true;
                        }
                    }
                }
                CommunicationUtils.SendFlowReport("ReportInstallFlag", "reg_check :" + regCheckResult);
            }
            catch (System.Exception)
            {
                CommunicationUtils.SendFlowReport("ReportInstallFlag", "reg_check :false");
            }
        }
        /// <summary>
        /// Identical to the one-argument CreateUninstaller except that the UninstallString ends
        /// with --uninstall --runbundle.
        /// </summary>
        internal static string CreateUninstaller(string installedDate, bool runBundle)
        {
            using (RegistryKey baseRegistryKey = Registry.LocalMachine.OpenSubKey(UninstallRegKeyPath, true))
            {
                if (baseRegistryKey == null)
                {
                    throw new System.Exception("Uninstall registry key not found.");
                }

                try
                {
                    RegistryKey registryKey = null;
                    try
                    {
                        string guidText = Guid.NewGuid().ToString("B");
                        registryKey = baseRegistryKey.OpenSubKey(guidText, true) ?? baseRegistryKey.CreateSubKey(guidText);

                        if (registryKey == null)
                        {
                            throw new System.Exception(String.Format("Unable to create uninstaller '{0}\\{1}'", UninstallRegKeyPath, guidText));
                        }

                        FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(Path.Combine(GetApRunFolder(), ApProcessName));

                        registryKey.SetValue("DisplayName", Product);
                        registryKey.SetValue("ApplicationVersion", fileVersion.ProductVersion);
                        registryKey.SetValue("Publisher", Company);
                        registryKey.SetValue("DisplayIcon", GetPathToIcon());
                        registryKey.SetValue("DisplayVersion", fileVersion.ProductVersion);
                        registryKey.SetValue("URLInfoAbout", "https://www.product-vendor.example");
                        registryKey.SetValue("Contact", "support@product-vendor.example");
                        registryKey.SetValue("InstallDate", installedDate ?? CommunicationUtils.DataCollector.InstallDate);
                        registryKey.SetValue("UninstallString", GetPathToInstallerExe() + " --uninstall --runbundle");

                        return fileVersion.ProductVersion;
                    }
                    finally
                    {
                        if (registryKey != null)
                        {
                            registryKey.Close();
                        }
                    }
                }

                catch (System.Exception e)
                {
                    throw new System.Exception("An error occurred writing uninstall information to the registry.  The service is fully installed but can only be uninstalled manually through the command line.", e);
                }
            }
        }

        /// <summary>
        /// Differs from the one-argument CreateUninstallerNonAdmin in two ways. A missing HKCU
        /// uninstall root throws instead of being created, and the UninstallString ends with
        /// --uninstall --nonadmin --runbundle.
        /// </summary>
        internal static string CreateUninstallerNonAdmin(string installedDate, bool runBundle)
        {
            using (RegistryKey baseRegistryKey = Registry.CurrentUser.OpenSubKey(UninstallRegKeyPath, true))
            {
                if (baseRegistryKey == null)
                {
                    throw new System.Exception("Uninstall registry key not found.");
                }

                try
                {
                    RegistryKey registryKey = null;
                    try
                    {
                        string guidText = Guid.NewGuid().ToString("B");
                        registryKey = baseRegistryKey.OpenSubKey(guidText, true) ?? baseRegistryKey.CreateSubKey(guidText);

                        if (registryKey == null)
                        {
                            throw new System.Exception(String.Format("Unable to create uninstaller '{0}\\{1}'", UninstallRegKeyPath, guidText));
                        }

                        FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(Path.Combine(GetApRunFolderNonAdmin(), ApProcessName));

                        registryKey.SetValue("DisplayName", Product);
                        registryKey.SetValue("ApplicationVersion", fileVersion.ProductVersion);
                        registryKey.SetValue("Publisher", Company);
                        registryKey.SetValue("DisplayIcon", GetPathToIconNonAdmin());
                        registryKey.SetValue("DisplayVersion", fileVersion.ProductVersion);
                        registryKey.SetValue("URLInfoAbout", "https://www.product-vendor.example");
                        registryKey.SetValue("Contact", "support@product-vendor.example");
                        registryKey.SetValue("InstallDate", installedDate ?? CommunicationUtils.DataCollector.InstallDate);
                        registryKey.SetValue("UninstallString", GetPathToInstallerExeNonAdmin() + " --uninstall --nonadmin --runbundle");

                        return fileVersion.ProductVersion;
                    }
                    finally
                    {
                        if (registryKey != null)
                        {
                            registryKey.Close();
                        }
                    }
                }

                catch (System.Exception e)
                {
                    throw new System.Exception("An error occurred writing uninstall information to the registry.  The service is fully installed but can only be uninstalled manually through the command line.", e);
                }
            }
        }

        internal static string GetUserAgent()
        {
            try
            {
                var apVersion = GetSelfVersion();
                var is64BitOs = Is64BitOs();
                var osversion = GetOSVersion();
                var userAgent = ".NET Framework (" + osversion + "; " + (is64BitOs == true ? "x64" : "x86") + "; AP/" + apVersion + ")";
                Trace.WriteLine(string.Format("{0} :-> user agenrt {1}", DateTime.Now, userAgent));
                Trace.Flush();
                return userAgent;
            }
            catch(System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Deserializes Options\Partner.txt into PartnerInfo with Newtonsoft.Json. Returns null
        /// when the file is missing or when reading or parsing fails, and traces the error.
        /// </summary>
        public static PartnerInfo GetInstallPartnerInfo()
        {
            //Options/Partner.txt
            try
            {
                if (File.Exists(PartnerOptionsFile))
                {
                    string partnerInfoText = File.ReadAllText(PartnerOptionsFile);
                    PartnerInfo partnerInfo = JsonConvert.DeserializeObject<PartnerInfo>(partnerInfoText);
                    return partnerInfo;
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }

            return null;
        }
        /// <summary>
        /// Looks for a service named exactly APVPNService, compared case-sensitively; a failure to
        /// enumerate services counts as absent.
        /// </summary>
        internal static bool CheckIfVPNServiceExists() {
            try
            {
                return ServiceController.GetServices().Any(serviceController => serviceController.ServiceName.Equals("APVPNService"));
            }
            catch (System.Exception) {
                return false;
            }
        }
        /// <summary>
        /// Partner.txt lives in the shared ProgramData Options folder, beside Statistics.txt.
        /// </summary>
        private static string PartnerOptionsFile
        {
            get { return Path.Combine(GetOptionsFolder(), "Partner.txt"); }
        }
        /// <summary>
        /// Returns an empty string when no partner file can be read. Otherwise it returns the
        /// deserialized Partner property, which is null if the JSON lacks it.
        /// </summary>
        public static string GetPartnerId()
        {
            string partnerId = String.Empty;
            var partnerInfo = GetInstallPartnerInfo();
            if (partnerInfo != null)
            {
                partnerId = partnerInfo.Partner;
            }
            return partnerId;
        }

        /// <summary>
        /// Same as GetPartnerId, but for the Campaign property.
        /// </summary>
        public static string GetCampaignId()
        {
            string campaignId = String.Empty;
            var partnerInfo = GetInstallPartnerInfo();
            if (partnerInfo != null)
            {
                campaignId = partnerInfo.Campaign;
            }
            return campaignId;
        }

    }
}
