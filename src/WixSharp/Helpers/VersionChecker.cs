using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace WixSharp.Helpers
{
    public static class VersionChecker
    {
        /// <summary>
        /// Returns the DisplayVersion of the first Uninstall entry, under the given key paths of
        /// HKLM and then HKCU (64-bit view), whose lower-cased DisplayName starts with
        /// displayName. It returns an empty string when no entry matches.
        /// </summary>
        public static string GetInstalledVersion(string displayName, List<string> keys)
        {
            foreach (var hive in new[] { RegistryHive.LocalMachine, RegistryHive.CurrentUser })
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64))
                {
                    foreach (var keyName in keys)
                    {
                        using (RegistryKey uninstallKey = baseKey.OpenSubKey(keyName))
                        {
                            if (uninstallKey == null)
                                continue;

                            foreach (string skName in uninstallKey.GetSubKeyNames())
                            {
                                using (RegistryKey sk = uninstallKey.OpenSubKey(skName))
                                {
                                    if (sk != null && Convert.ToString(sk.GetValue("DisplayName")).ToLower().StartsWith(displayName))
                                    {
                                        return Convert.ToString(sk.GetValue("DisplayVersion"));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// True only when installedVersion is a version lower than exeVersion. An empty
        /// installedVersion means nothing is installed, and gives false.
        /// </summary>
        public static bool IsNewerVersionAvailable(string installedVersion, string exeVersion)
        {
            Version installed;
            Version exe;

            if (Version.TryParse(installedVersion, out installed) && Version.TryParse(exeVersion, out exe))
            {
                return installed < exe;
            }

            return false;
        }
    }
}
