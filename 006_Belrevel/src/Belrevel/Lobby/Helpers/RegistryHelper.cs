/*
 * Reads and writes string values under one current-user registry key. Failures are logged, never
 * thrown, so a failed read returns the same empty string as a missing value. The version methods
 * build on these, with each user's number keyed by the upper-cased name.
 */
using System;

namespace Belrevel.Lobby.Helpers
{
    /// <summary>
    /// Values kept under HKCU\StaticData.SubKeyName: the remembered login and the version of each
    /// user's cached lobby data.
    /// </summary>
    public static class RegistryHelper
    {
        private const string VersionNumberKey = "VersionNumber_";

        public static void SaveDataToRegistry(string key, string value)
        {
            try
            {
                // CreateSubKey opens the key or creates it, so the first save also works when the
                // key doesn't exist yet.
                Microsoft.Win32.RegistryKey subkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(StaticData.SubKeyName);
                subkey.SetValue(key, value);
                subkey.Close();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        public static string GetDataFromRegistry(string key)
        {
            try
            {
                Microsoft.Win32.RegistryKey subkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(StaticData.SubKeyName);
                // A null key, or a value that isn't stored, returns the empty string below. A
                // missing subkey makes GetValue throw, which is caught and logged.
                if (key != null)
                {
                    object value = subkey.GetValue(key);
                    if (value != null)
                    {
                        subkey.Close();
                        return value.ToString();
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Debug(string.Format("Get data of key {0} from registry failed", key));
                Logger.Error(ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// 0 when nothing is stored, so the first fetch asks for version 0.
        /// </summary>
        public static long GetCurrentVersionNumber(string username)
        {
            long version;
            // For example, "ann" and "Ann" both read VersionNumber_ANN. A stored "17" gives 17,
            // and empty or non-numeric text gives 0.
            return long.TryParse(GetDataFromRegistry(VersionNumberKey + username.ToUpper()), out version) ? version : 0;
        }

        public static void SaveVersionNumber(string username, long versionNumber)
        {
            SaveDataToRegistry(VersionNumberKey + username.ToUpper(), versionNumber.ToString());
        }
    }
}
