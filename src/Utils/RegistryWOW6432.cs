using Microsoft.Win32;

namespace ap.installer.Utils
{
    class RegistryWOW6432
    {
        /// <summary>
        /// Reads a string value of the key as the 64-bit registry view holds it, so a 32-bit
        /// process sees the same value as a 64-bit one. Null when the key or value is missing.
        /// </summary>
        internal static string GetRegKey64(RegistryKey key, string name)
        {
            string[] path = key.Name.Split(new[] { '\\' }, 2);
            RegistryHive hive = path[0].ToUpperInvariant() == "HKEY_CURRENT_USER" ? RegistryHive.CurrentUser : RegistryHive.LocalMachine;

            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64))
            using (RegistryKey key64 = baseKey.OpenSubKey(path.Length > 1 ? path[1] : string.Empty))
            {
                return key64 == null ? null : key64.GetValue(name) as string;
            }
        }

        /// <summary>
        /// Copies every value and subkey of from into to, overwriting values of the same name.
        /// </summary>
        internal static void CopyTo(RegistryKey from, RegistryKey to)
        {
            foreach (string name in from.GetValueNames())
            {
                to.SetValue(name, from.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames), from.GetValueKind(name));
            }

            foreach (string subKeyName in from.GetSubKeyNames())
            {
                using (RegistryKey fromSubKey = from.OpenSubKey(subKeyName))
                using (RegistryKey toSubKey = to.CreateSubKey(subKeyName))
                {
                    CopyTo(fromSubKey, toSubKey);
                }
            }
        }
    }
}
