using System;
using System.Collections.Generic;
using Microsoft.Win32;
using WixSharp.Helpers;
using Xunit;

public class VersionCheckerTests
{
    /// <summary>
    /// Both Uninstall paths, the 32-bit one first.
    /// </summary>
    static readonly List<string> Keys = new List<string>
    {
        @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall",
        @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"
    };

    [Fact]
    public void InstalledVersionIsFoundUnderEitherHiveByDisplayNamePrefix()
    {
        string prefix = "jalneriotest" + Guid.NewGuid().ToString("N");
        string entry = Keys[1] + "\\" + prefix;
        // The 64-bit view writes the WOW6432Node path literally instead of redirecting it; HKLM
        // writes need admin rights.
        var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
        var user = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
        try
        {
            using (var key = machine.CreateSubKey(Keys[0] + "\\" + prefix))
            {
                // Upper-cased here, looked up in lower case: the name match ignores case.
                key.SetValue("DisplayName", prefix.ToUpper() + " machine");
                key.SetValue("DisplayVersion", "1.2.0.0");
            }
            using (var key = user.CreateSubKey(entry))
            {
                key.SetValue("DisplayName", prefix + "user");
                key.SetValue("DisplayVersion", "1.3.0.0");
            }

            Assert.Equal("1.2.0.0", VersionChecker.GetInstalledVersion(prefix + " machine", Keys));
            Assert.Equal("1.3.0.0", VersionChecker.GetInstalledVersion(prefix + "user", Keys));
            // No match gives an empty string, not null.
            Assert.Equal("", VersionChecker.GetInstalledVersion(prefix + "none", Keys));
        }
        finally
        {
            // false: no throw if the key was never created.
            machine.DeleteSubKeyTree(Keys[0] + "\\" + prefix, false);
            user.DeleteSubKeyTree(entry, false);
        }
    }

    [Fact]
    public void OnlyALowerInstalledVersionMakesAnUpdate()
    {
        Assert.True(VersionChecker.IsNewerVersionAvailable("1.2.1.9", "1.2.2.1"));
        Assert.False(VersionChecker.IsNewerVersionAvailable("1.2.2.1", "1.2.2.1"));
        // 1.10 is above 1.2, so parts compare as numbers, not text.
        Assert.False(VersionChecker.IsNewerVersionAvailable("1.10.0.0", "1.2.2.1"));
        Assert.False(VersionChecker.IsNewerVersionAvailable("", "1.2.2.1"));
    }
}
