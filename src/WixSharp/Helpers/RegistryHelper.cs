using System;
using Microsoft.Win32;

namespace WixSharp.Helpers
{
    /// <summary>
    /// One value under the current user's Run key marks an update in progress. Its data starts
    /// this setup again at the next logon, so that a pending update is re-attempted.
    /// </summary>
    public static class RegistryHelper
    {
        const string RUN_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        const string UPDATE_VALUE_NAME = "JalnerioAppUpdate";

        public static void AddStartupEntry()
        {
            // The first command line argument is the path of this setup's program.
            string programPath = Environment.GetCommandLineArgs()[0];

            using (RegistryKey runKey = Registry.CurrentUser.CreateSubKey(RUN_KEY))
            {
                runKey.SetValue(UPDATE_VALUE_NAME, "\"" + programPath + "\"");
            }
        }

        public static bool ReadUpdateRegistryEntry()
        {
            using (RegistryKey runKey = Registry.CurrentUser.OpenSubKey(RUN_KEY))
            {
                return runKey != null && runKey.GetValue(UPDATE_VALUE_NAME) != null;
            }
        }

        public static void RemoveUpdateRegistryEntry()
        {
            using (RegistryKey runKey = Registry.CurrentUser.OpenSubKey(RUN_KEY, true))
            {
                if (runKey != null)
                    runKey.DeleteValue(UPDATE_VALUE_NAME, false);
            }
        }
    }
}
