/*
 * Builds the setup bundle. Main declares three prerequisite executables and the application MSI,
 * sets the bundle's identity, and compiles everything into one executable whose own managed code
 * runs as the setup UI. The bundle variable CustomInstallPath links the two halves: the view model
 * writes it before planning, and the MSI receives it as its install folder. The MSI's Id and the
 * AppVersion field are also read back by the view model, during detection and progress reporting.
 */
using System;
using WixSharp;
using WixSharp.Bootstrapper;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace OneJalnerioAppInstaller
{
    class Program
    {
        /// <summary>
        /// Used both as the bundle Version and as the value MainViewModel compares with the
        /// installed version to decide on an update. It must parse as System.Version, for example
        /// four dot-separated numbers as here.
        /// </summary>
        public static string AppVersion = "1.2.2.1";

        static void Main()
        {            
            // Paths are relative to the working directory at build time. Compressed = true below
            // embeds each file into the built executable.
            var dotnetRuntimePath = @".\Resources\dotnet-runtime-8.0.4-win-x86.exe";
            var mosquittoPath = @".\Resources\mosquitto-2.0.18-install-windows-x64.exe";            
            var vcRedistPath = @".\Resources\VC_redist.x64.exe";
            var jalnerioAppPath = @".\Resources\Jalnerio_64_driver.msi";

            // Packages are listed with the prerequisites before the MSI. Each ExePackage is
            // skipped when its DetectCondition variable is true and otherwise runs its silent
            // command line.
            var bootstrapper =
                new Bundle("JalnerioApp",
                           new ExePackage(dotnetRuntimePath)
                           {
                               InstallCommand = "/install /quiet /norestart",
                               RepairCommand = "/repair /quiet /norestart",
                               UninstallCommand = "/uninstall /quiet /norestart",
                               Compressed = true,
                               DetectCondition = "DotNetRuntimeInstalled"
                           },
                            new ExePackage(mosquittoPath)
                            {
                                InstallCommand = "/S",
                                RepairCommand = "/S",
                                UninstallCommand = "/S",
                                Compressed = true,
                                DetectCondition = "MosquittoInstalled"
                            },
                            new ExePackage(vcRedistPath)
                            {
                                InstallCommand = "/install /quiet /norestart",
                                RepairCommand = "/repair /quiet /norestart",
                                UninstallCommand = "/uninstall /quiet /norestart",
                                Compressed = true,
                                DetectCondition = "VCRedistInstalled"
                            },
                            new MsiPackage(jalnerioAppPath) 
                            { 
                                Id = "JalnerioApplication",
                                Compressed = true, 
                                Permanent = false, 
                                AttributesDefinition = "InstallCondition=1", 
                                Vital = true, 
                                DisplayInternalUI = false,                                
                                MsiProperties = "INSTALLFOLDER=[CustomInstallPath];WIXUI_INSTALLDIR=[CustomInstallPath]",
                            }          
                           )
                {
                    // %this% makes the bundle load its UI from the assembly being built.
                    // DisableModify hides the change option. CustomInstallPath starts as a
                    // placeholder that StartExecute or detection overwrites before Plan is called.
                    Application = new ManagedBootstrapperApplication("%this%"),
                    Version = new Version(AppVersion),
                    UpgradeCode = new Guid("D53872BE-1F3E-4387-813D-043C9B342A21"),
                    Manufacturer = "Elmetec",
                    IconFile = @".\Images\Jalnerio.ico",
                    DisableModify = "yes",                    
                    Variables = Variables.ToStringVariables("CustomInstallPath=todo")
                };

            // These searches set the variables that the DetectConditions above read, as Burn
            // knows no installer properties.
            bootstrapper.AddWixFragment("Wix/Bundle",
                new UtilDirectorySearch { Path = @"[ProgramFilesFolder]dotnet\shared\Microsoft.NETCore.App\8.0.4", Result = "exists", Variable = "DotNetRuntimeInstalled" },
                new UtilFileSearch { Path = @"[ProgramFiles64Folder]mosquitto\mosquitto.exe", Result = "exists", Variable = "MosquittoInstalled" },
                new UtilRegistrySearch { Root = "HKLM", Key = @"SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\x64", Value = "Installed", Win64 = "yes", Variable = "VCRedistInstalled" });
            
            // Compiles the bundle, with the search fragment attached above, into the named
            // executable.
            bootstrapper.Build("JalnerioAppInstaller.exe");
            
        }
    }
}
