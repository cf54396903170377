/*
 * Installer step that makes sure HKLM\SOFTWARE\<Company>\<Product> has a wppath value. During
 * install it always writes a fresh path. Otherwise it keeps any existing wppath and only derives a
 * new one from the older ffpath value when wppath is missing. SetWPPathToRegistry appends the
 * product subfolder before writing, and any failure surfaces as SaveWPPathException.
 */
using System;
using IO = System.IO;
using ap.installer.Utils;
using Microsoft.Win32;

namespace ap.installer.AppCore
{
    internal class SaveWPPathToRegistry : IInstallationStep
    {
        string _wppath = string.Empty;

        private bool _inInstall { get; set; }

        public SaveWPPathToRegistry(bool inInstall, params string[] args)
        {
            _inInstall = inInstall;
        }

        public string StepName { get { return "SaveWebProtectionPath"; } }

        public void Init()
        {
            CommunicationUtils.SendFlowReport(StepName, "Preparing wppath ...",false);
        }

        public void Perform()
        {
            try
            {
                string key_name = string.Format(@"SOFTWARE\{0}\{1}", InstallUtils.Company, InstallUtils.Product);

                // Outside install, an existing wppath is kept as it is; only a missing or empty
                // one is rebuilt from the old ffpath value and written back.
                if (!_inInstall)
                {
                    _wppath = InstallUtils.GetWPPathFromRegistry(key_name);

                    if (string.IsNullOrEmpty(_wppath))
                    {
                        _wppath = GetFFPathFromRegistry(key_name); //backward comptatibility
                        // Strips the browser folders from the old path; "C:\D\Mozilla\Firefox\"
                        // becomes "C:\D\". If ffpath is absent as well, the base is the roaming
                        // application data folder, as on install (InstallUtils.APAppDataPath).
                        _wppath = _wppath.Replace("Firefox\\", "");
                        _wppath = _wppath.Replace("Mozilla\\", "");
                        if (_wppath == string.Empty) _wppath = InstallUtils.GetAppDataFolder();
                        SetWPPathToRegistry(key_name);
                    }
                }
                else if (_inInstall)
                {
                    // During install the value is always overwritten, using the folder returned by
                    // InstallUtils.GetRoamingAppDataApFolder as the base.
                    _wppath = InstallUtils.GetRoamingAppDataApFolder();
                    SetWPPathToRegistry(key_name);
                }
            }
            catch (System.Exception exc)
            {
                // Any failure, including a registry access error, is rethrown as
                // SaveWPPathException carrying this step.
                throw new ap.installer.Exception.SaveWPPathException(exc) { Step = this };
            }
        }

        /// <summary>
        /// Uses CreateSubKey even for reading, so the HKLM key is created when absent, which needs
        /// write access there; the result is the empty string when ffpath is absent.
        /// </summary>
        private string GetFFPathFromRegistry(string key_name)
        {
            string retval = string.Empty;

            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(key_name))
            {
                if (key != null)
                {
                    if (key.GetValue("ffpath") != null)
                    {
                        retval = key.GetValue("ffpath").ToString();
                    }
                }
            }

            return retval;
        }

        private void SetWPPathToRegistry(string key_name)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(key_name))
            {
                if (key != null)
                {
                    // Also updates _wppath itself; "C:\D\" becomes "C:\D\Calmevik\Calmevik
                    // Privacy\", with a trailing backslash.
                    _wppath = IO.Path.Combine(_wppath, @"Calmevik\Calmevik Privacy\");
                    key.SetValue("wppath", _wppath);
                }
            }
        }

        public void Report()
        {
            CommunicationUtils.SendFlowReport(StepName, "Web protection path in registry has been created", true);
        }
    }
}
