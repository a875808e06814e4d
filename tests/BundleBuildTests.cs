using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BundleBuildTests
{
    [Fact]
    public void MainWritesTheBundleSourceAndCandleCompilesIt()
    {
        // Main needs WiX's tools folder to run candle; checking here fails with a clear message.
        Assert.False(string.IsNullOrEmpty(Environment.GetEnvironmentVariable("WIXSHARP_WIXDIR")), "WIXSHARP_WIXDIR must name WiX's tools folder");
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(dir);
        string cwd = Environment.CurrentDirectory;
        try
        {
            // Main writes its output into the current directory, which is process-wide; that is
            // why the assembly turns off parallelization.
            Environment.CurrentDirectory = dir;
            // Null arguments fit only an entry point without parameters.
            typeof(MainViewModel).Assembly.EntryPoint.Invoke(null, null);
        }
        finally
        {
            Environment.CurrentDirectory = cwd;
        }

        XNamespace wix = "http://schemas.microsoft.com/wix/2006/wi";
        var bundle = XDocument.Load(Path.Combine(dir, "JalnerioAppInstaller.wxs")).Root.Element(wix + "Bundle");
        var appVersion = typeof(MainViewModel).Assembly.GetType("OneJalnerioAppInstaller.Program").GetField("AppVersion").GetValue(null);
        Assert.Equal(appVersion, (string)bundle.Attribute("Version"));
        var variable = bundle.Element(wix + "Variable");
        Assert.Equal("CustomInstallPath", (string)variable.Attribute("Name"));
        // Expected in chain order, the order Burn installs them.
        var packages = bundle.Element(wix + "Chain").Elements().Where(e => e.Name.LocalName.EndsWith("Package")).ToList();
        Assert.Equal(new[] { "dotnet_runtime_8.0.4_win_x86.exe", "mosquitto_2.0.18_install_windows_x64.exe", "VC_redist.x64.exe", "JalnerioApplication" },
            packages.Select(p => (string)p.Attribute("Id")));
        // Each ExePackage is detected through a variable that a search of the bundle sets.
        var searched = bundle.Elements().Where(e => e.Name.NamespaceName == "http://schemas.microsoft.com/wix/UtilExtension").Select(e => (string)e.Attribute("Variable"));
        Assert.All(packages.Where(p => p.Name.LocalName == "ExePackage"), p => Assert.Contains((string)p.Attribute("DetectCondition"), searched));
        var msi = packages.Last();
        Assert.Equal("MsiPackage", msi.Name.LocalName);
        // StartExecute sets CustomInstallPath; this passes it on to the MSI.
        Assert.Contains(msi.Elements(wix + "MsiProperty"),
            p => (string)p.Attribute("Name") == "INSTALLFOLDER" && (string)p.Attribute("Value") == "[CustomInstallPath]");
        Assert.True(File.Exists(Path.Combine(dir, "JalnerioAppInstaller.wixobj")));
        // Skipped when an assertion fails, which leaves the folder behind.
        Directory.Delete(dir, true);
    }
}
