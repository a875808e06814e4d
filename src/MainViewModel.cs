using System.ComponentModel;
using WixSharp;
using System.Windows.Threading;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;
using WixSharp.Helpers;


/// <summary>
/// The MainViewModel class implements the View-Model behavior for the
/// JALNERIO Application Installer UI screens.
/// </summary>
public class MainViewModel : INotifyPropertyChanged
{
    #region Properties

    /// <summary>
    /// Event to notify changes in property values
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;


    /// <summary>
    /// Checks and notifies if changes are made to values of certain properties
    /// </summary>
    protected void OnPropertyChanged(string propertyName)
    {
        if (PropertyChanged != null)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Visibility control for the Start Page
    /// </summary>
    public bool StartPageVisible
    {
        get { return startPageVisible; }
        set
        {
            startPageVisible = value;
            OnPropertyChanged("StartPageVisible");
        }
    }

    /// <summary>
    /// Variable for the Install Button Visibility control
    /// </summary>
    public bool InstallVisible
    {
        get { return installVisible; }
        set
        {
            installVisible = value;
            OnPropertyChanged("InstallVisible");
        }
    }

    /// <summary>
    /// Variable for the Install Button Enable control
    /// </summary>
    public bool IsInstallEnabled
    {
        get { return isInstallEnabled; }
        set
        {
            isInstallEnabled = value;
            OnPropertyChanged("IsInstallEnabled");
        }
    }

    /// <summary>
    /// Variable for the Uninstall Button Visibility control
    /// </summary>
    public bool UninstallVisible
    {
        get { return uninstallVisible; }
        set
        {
            uninstallVisible = value;
            OnPropertyChanged("UninstallVisible");
        }
    }

    /// <summary>
    /// Variable for the Restart Button Visibility control
    /// </summary>
    public bool RestartVisible
    {
        get { return restartVisible; }
        set
        {
            restartVisible = value;
            OnPropertyChanged("RestartVisible");
        }
    }

    /// <summary>
    /// Variable for the Exit Flow Visibility control
    /// </summary>
    public bool ExitFlowVisible
    {
        get { return exitFlowVisible; }
        set
        {
            exitFlowVisible = value;
            OnPropertyChanged("ExitFlowVisible");
        }
    }

    /// <summary>
    /// Variable for the Exit Option Visibility control
    /// </summary>
    public bool ExitOptionVisible
    {
        get { return exitOptionVisible; }
        set
        {
            exitOptionVisible = value;
            OnPropertyChanged("ExitOptionVisible");
        }
    }

    /// <summary>
    /// Variable for the DefaultVisible Visibility control
    /// </summary>
    public bool DefaultVisible
    {
        get { return defaultVisible; }
        set
        {
            defaultVisible = value;
            OnPropertyChanged("DefaultVisible");
        }
    }

    /// <summary>
    /// Variable for the Installation Running flow Visibility control
    /// </summary>
    public bool IsInstallationRunning
    {
        get { return isInstallationRunning; }
        set
        {
            isInstallationRunning = value;
            OnPropertyChanged("IsInstallationRunning");
        }
    }

    /// <summary>
    /// Variable for the Uninstallation Running flow Visibility control
    /// </summary>
    public bool IsUninstallationRunning
    {
        get { return isUninstallationRunning; }
        set
        {
            isUninstallationRunning = value;
            OnPropertyChanged("IsUninstallationRunning");
        }
    }

    /// <summary>
    /// Variable for the Setup messages Visibility
    /// </summary>
    public bool UninstallationMessageVisible
    {
        get { return uninstallationMessageVisible; }
        set
        {
            uninstallationMessageVisible = value;
            OnPropertyChanged("UninstallationMessageVisible");
        }
    }

    /// <summary>
    /// Variable for the Installation Path control
    /// </summary>
    public string InstallPath
    {
        get { return installPath; }
        set
        {
            installPath = value;
            OnPropertyChanged("InstallPath");
        }
    }

    /// <summary>
    /// Variable for the Uninstallation messages
    /// </summary>
    public string UninstallationMessage
    {
        get { return uninstallationMessage; }
        set
        {
            uninstallationMessage = value;
            OnPropertyChanged("UninstallationMessage");
        }
    }

    /// <summary>
    /// Sample property to be used as a placeholder for future input from the UI
    /// </summary>
    public string UserInput
    {
        get { return userInput; }
        set
        {
            userInput = value;
            OnPropertyChanged("UserInput");
        }
    }

    /// <summary>
    /// Variable to store the setup progress value
    /// </summary>
    public int SetupProgressValue
    {
        get { return setupProgressValue; }
        set
        {
            setupProgressValue = value;
            OnPropertyChanged("SetupProgressValue");
        }
    }

    /// <summary>
    /// Variable to store setup progress message
    /// </summary>
    public string SetupProgressMessage
    {
        get { return setupProgressMessage; }
        set
        {
            setupProgressMessage = value;
            OnPropertyChanged("SetupProgressMessage");
        }
    }

    /// <summary>
    /// Variable to store flag for setup completion
    /// </summary>
    public bool IsSetupCompleted
    {
        get { return isSetupCompleted; }
        set
        {
            isSetupCompleted = value;
            OnPropertyChanged("IsSetupCompleted");
        }
    }

    /// <summary>
    /// Variable to store setup completion message
    /// </summary>
    public string SetupCompletionMessage
    {
        get { return setupCompletionMessage; }
        set
        {
            setupCompletionMessage = value;
            OnPropertyChanged("SetupCompletionMessage");
        }
    }

    /// <summary>
    /// Variable to store flag for exit button enabling or disabling
    /// </summary>
    public bool IsExitEnabled
    {
        get { return isExitEnabled; }
        set
        {
            isExitEnabled = value;
            OnPropertyChanged("IsExitEnabled");
        }
    }

    /// <summary>
    /// Variable for the Next Button Visibility control
    /// </summary>
    public bool NextVisible
    {
        get { return nextVisible; }
        set
        {
            nextVisible = value;
            OnPropertyChanged("NextVisible");
        }
    }

    /// <summary>
    /// Variable for the Start Button Visibility control
    /// </summary>
    public bool StartVisible
    {
        get { return startVisible; }
        set
        {
            startVisible = value;
            OnPropertyChanged("StartVisible");
        }
    }

    /// <summary>
    /// Reference to the bootstrapper application
    /// </summary>
    public BootstrapperApplication Bootstrapper { get; set; }
    #endregion



    #region Local variables
    /// <summary>
    /// The three names are compared in lower case against DisplayName values from the Uninstall
    /// keys. The old app name begins with the new one, so an "jalnerioappinstaller..." entry also
    /// passes every "jalnerioapp" prefix test.
    /// </summary>
    const string JALNERIO_APP_OLD_DISPLAY_NAME = "jalnerioappinstaller";
    const string JALNERIO_APP_DISPLAY_NAME = "jalnerioapp";
    const string JALNERIO_DRV_DISPLAY_NAME = "jalnerio driver";
    bool startPageVisible;
    bool installVisible;
    bool isInstallEnabled;
    bool uninstallVisible;
    bool restartVisible;
    bool exitFlowVisible;
    bool exitOptionVisible;
    bool defaultVisible;
    bool isInstallationRunning;
    /// <summary>
    /// This comes from the same Program.AppVersion that versions the bundle, so the update check
    /// compares installed versions with this setup's own version.
    /// </summary>
    string JALNERIO_APP_VERSION = OneJalnerioAppInstaller.Program.AppVersion;
    bool isUninstallationRunning;
    bool uninstallationMessageVisible;
    string uninstallationMessage;
    /// <summary>
    /// This is the default install folder. The automatic install after an update's uninstall phase
    /// passes this value instead of a folder the user chose.
    /// </summary>
    string installPath = "C:\\Program Files\\Jalnerio";    
    /// <summary>
    /// Holds the UninstallString picked in OnDetectPackageComplete. It stays empty when no entry
    /// matched, and each detection pass may overwrite it.
    /// </summary>
    public string uninstallerCmd="";
    string userInput = "User input content...";
    int setupProgressValue;
    string setupProgressMessage;
    bool isSetupCompleted;
    string setupCompletionMessage;
    bool isExitEnabled = true;
    bool nextVisible;
    bool startVisible;
    #endregion

    /// <summary>
    /// Constructor of MainViewModel class
    /// </summary>
    /// <param name="bootstrapper">reference to BootstrapperApplication class</param>
    public MainViewModel(BootstrapperApplication bootstrapper)
    {
        IsInstallationRunning = false;
        IsUninstallationRunning = false;
        Bootstrapper = bootstrapper;

        // Handlers must be attached before Detect is called below, or the first
        // DetectPackageComplete events would have no listener.
        Bootstrapper.Error += OnError;
        Bootstrapper.ApplyComplete += OnApplyComplete;
        Bootstrapper.DetectPackageComplete += OnDetectPackageComplete;
        Bootstrapper.PlanComplete += OnPlanComplete;
        Bootstrapper.ExecuteProgress += OnExecuteProgress;

        /* Start detection. Bootstrapper events will lead the flow from here onwards
         * through DetectPackageComplete() to Actions.
         */
        Bootstrapper.Engine.Detect();

    }

    #region Actions

    /// <summary>
    /// Function to handle action when the Start button is pressed
    /// </summary>
    /// <param name="InstallationPath">installation path selected by user</param>

    public void StartExecute(string InstallationPath)
    {
        Bootstrapper.Engine.StringVariables["CustomInstallPath"] = InstallationPath;
        StartPageVisible = false;
        InstallVisible = true;
        ExitFlowVisible = false;
        ExitOptionVisible = true;
    }

    /// <summary>
    /// Function to handle actions when the Install button is pressed
    /// </summary>
    public void InstallExecute()
    {
        SetupProgressMessage = "Preparing JALNERIO Application installation ...";
        StartVisible = false;
        // This must be set before Plan, because OnExecuteProgress and OnApplyComplete use this
        // flag alone to tell an install from an uninstall.
        IsInstallationRunning = true; 
        IsInstallEnabled = false;
        StartPageVisible = false;
        InstallVisible = false;
        UninstallVisible = false;
        ExitFlowVisible = false;
        ExitOptionVisible = true;
        IsExitEnabled = false;
        // Planning runs asynchronously: OnPlanComplete calls Apply, and OnApplyComplete reports
        // the result.
        Bootstrapper.Engine.Plan(LaunchAction.Install);
    }

    /// <summary>
    /// Function to handle actions when the Uninstall button is pressed
    /// </summary>
    public void UninstallExecute()
    {
        SetupProgressMessage = "Preparing JALNERIO Application uninstallation ...";
        IsUninstallationRunning = true;
        // This is cleared so that OnApplyComplete takes its uninstall branch.
        IsInstallationRunning = false;
        IsInstallEnabled = false;
        IsExitEnabled = false;
        StartPageVisible = false;
        InstallVisible = false;
        ExitFlowVisible = false;
        ExitOptionVisible = true;        
        UninstallVisible = false;
        UninstallationMessageVisible = false;        
        Bootstrapper.Engine.Plan(LaunchAction.Uninstall);
    }

    /// <summary>
    /// Function to handle actions after the Uninstall has been finished 
    /// and Restart or Exit button is pressed
    /// </summary>
    public void UninstallFinished()
    {      
        // Detecting again re-enters OnDetectPackageComplete. After the uninstall phase of an
        // update, the package is Absent and the update entry is still set, so that handler starts
        // the install without further input.
        Bootstrapper.Engine.Detect();

    }

    /// <summary>
    /// Function to handle actions after the Update has been finished
    /// and Restart or Exit button is pressed
    /// </summary>
    public void UpdateFinished()
    {
        // This re-detection works as in UninstallFinished: the detection handler chooses the next
        // screen from the new package state.
        Bootstrapper.Engine.Detect();
    }


    /// <summary>
    /// Function to handle action when the Exit flow button is pressed
    /// </summary>
    public void ExitExecute()
    {
    }


    #endregion

    #region Event Handlers

    /// <summary>
    /// Function to handle Error events from the Bootstrapper Engine
    /// </summary>
    void OnError(object sender, ErrorEventArgs e)
    {
    }


    /// <summary>
    /// Function to handle ApplyComplete events from the Bootstrapper Engine
    /// </summary>
    /// <param name="e"> Arguments sent with ApplyCompleteEvent event</param>
    void OnApplyComplete(object sender, ApplyCompleteEventArgs e)
    {
        // The update entry is read once, before the branches, because it may be removed or added
        // further down.
        bool isUpdateFlow = PostUninstallUpdateFlow();

        if (IsInstallationRunning)
        {
            // Status is an HRESULT: zero or positive means success, negative means failure or
            // cancel.
            if (e.Status >= 0)
            {
                if (isUpdateFlow)
                {
                    // The update is done, so the entry is removed. Otherwise a later run that
                    // finds the package absent would start an install on its own.
                    RegistryHelper.RemoveUpdateRegistryEntry();
                    SetupCompletionMessage = "Update of the JALNERIO Application is completed.\n\nA Windows restart is required after the update.\n\nClick 'Restart' to restart now or 'Exit' to restart later.\n\n";
                    StartVisible = false;
                }
                else
                {
                    SetupCompletionMessage = "Installation of the JALNERIO Application is completed.\n\nA Windows restart is required after the installation.\n\nClick 'Restart' to restart now or 'Exit' to restart later.\n\n";
                }

                RestartVisible = true;
            }
            else
            {
                if (isUpdateFlow)
                {
                    SetupCompletionMessage = "Installation of the JALNERIO Application is cancelled.\n\nKindly restart the PC. Installation will be re-attempted automatically.";
                    // This keeps the update pending, as the message above promises a re-attempt
                    // after the restart.
                    RegistryHelper.AddStartupEntry();
                }
                else
                {
                    SetupCompletionMessage = "Installation of the JALNERIO Application is cancelled.\n\nKindly restart the PC and try again.";
                }
                RestartVisible = true;
            }
            ExitOptionVisible = true;
            ExitFlowVisible = false;
        }
        else
        {
            if (e.Status >= 0)
            {
                if (isUpdateFlow)
                {
                    // This is only the first half of an update: the old version is gone. A new
                    // detection now finds the package absent with the update entry set, and
                    // installs the newer version.
                    SetupCompletionMessage = "Uninstallation of the JALNERIO Application is completed.\n\nClick 'Next' to Install the newer version.";
                    NextVisible = true;
                    ExitOptionVisible = false;
                    ExitFlowVisible = false;
                }
                else
                {
                    SetupCompletionMessage = "Uninstallation of the JALNERIO Application is completed.";
                }
            }
            else
            {
                SetupCompletionMessage = "Uninstallation of the JALNERIO Application is cancelled.\n\nKindly restart the PC and try again.";

                // A failed uninstall ends the update, so the entry is cleared. Otherwise a later
                // run that finds no package would install without asking.
                if (PostUninstallUpdateFlow())
                {
                    RegistryHelper.RemoveUpdateRegistryEntry();
                }
                ExitOptionVisible = false;
                ExitFlowVisible = true;
            }
        }

        // This is the common end state for every outcome: nothing is running, and Exit is enabled
        // again.
        IsSetupCompleted = true;
        IsExitEnabled = true;
        IsInstallationRunning = false;
        IsUninstallationRunning = false;
        IsInstallEnabled = false;
        StartPageVisible = false;
        InstallVisible = false;
        UninstallVisible = false;
        UninstallationMessageVisible = false;
    }

    /// <summary>
    /// Function to handle DetectPackageComplete events from the Bootstrapper Engine
    /// </summary>
    /// <param name="e"> Arguments sent with DetectPackageCompleteEvent event</param>
    void OnDetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
    {        
        // This reset runs for every package detected. The app's MSI is last in the chain built in
        // Program, so its branch decides what stays shown.
        UninstallationMessageVisible = false;        
        UninstallationMessage = "";
        UninstallVisible = false;
        ExitFlowVisible = false;
        ExitOptionVisible = false;

        // This must equal the Id given to the MsiPackage in Program.
        if (e.PackageId == "JalnerioApplication")
        {
            var previousInstalls = new Dictionary<string, string>();
            var keys = new List<string>
            {
                @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall",
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"
            };

            IsInstallEnabled = false;
            // Both the native and the WOW6432Node paths are listed under the 64-bit view, so
            // entries from 32-bit and 64-bit installers are both found. A key missing from a hive
            // is skipped.
            FindInstalls(RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64), keys, previousInstalls);
            FindInstalls(RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry64), keys, previousInstalls);

            // No package and no matching registry entry means either a fresh install or the second
            // half of an update.
            if (e.State == PackageState.Absent && previousInstalls.Count() == 0)
            {
                if (PostUninstallUpdateFlow())
                {
                    NextVisible = false;
                    // StartExecute is skipped on this path, so the variable it would set is filled
                    // here from the default installPath.
                    Bootstrapper.Engine.StringVariables["CustomInstallPath"] = installPath;
                    StartPageVisible = true;
                    ExitOptionVisible = false;
                    InstallExecute();
                }
                else
                {
                    StartPageVisible = true;
                    ExitOptionVisible = true;
                }                
            }
            else if (e.State == PackageState.Absent && previousInstalls.Count() != 0)
            {
                // The package is absent, but some matching Uninstall entry exists.
                UninstallationMessageVisible = true;
                UninstallationMessage = "An older JALNERIO driver is already installed.\n\nClick 'Uninstall' to proceed with the uninstallation of the older driver.";
                UninstallVisible = true;
                ExitFlowVisible = true;
                ExitOptionVisible = false;

                // Only a driver entry is picked here, and its command carries no " /auto". If none
                // matches, uninstallerCmd keeps its earlier value.
                foreach (KeyValuePair<string, string> item in previousInstalls)
                {
                    // Keys were already lower-cased by FindInstalls. If several entries match, the
                    // first one enumerated wins.
                    if (item.Key.ToLower().Contains(JALNERIO_DRV_DISPLAY_NAME))
                    {
                        uninstallerCmd = item.Value;
                        break;
                    }
                }
            }
            else if (e.State == PackageState.Present)
            {
                // This is true when the installed app, under either display name, is reported as
                // older than this setup.
                if (IsUpdateFlow(keys))
                {
                    UninstallationMessageVisible = true;
                    UninstallationMessage = "A newer version of the JALNERIO Application is available.\n\nThe current version of the JALNERIO Application will be uninstalled if you click 'Start'.\n\nClick 'Start' to proceed with the uninstallation and update.";
                    
                    foreach (KeyValuePair<string, string> item in previousInstalls)
                    {   
                        if(item.Key.ToLower().Contains(JALNERIO_APP_DISPLAY_NAME) || item.Key.ToLower().Contains(JALNERIO_APP_OLD_DISPLAY_NAME)){
                            uninstallerCmd = item.Value;
                            break;
                        }                        
                    }
                    StartVisible = true;
                    ExitFlowVisible = false;
                    ExitOptionVisible = true;                    
                }
                else
                {
                    UninstallationMessageVisible = true;
                    
                    // Both switches are read from this process's own command line. Only with both
                    // does the uninstall start without a click; "/uninstall" alone just drops the
                    // leading message text.
                    bool isUnattended = Win32Tools.IsParameterSet("/uninstall");
                    bool isAutomated = Win32Tools.IsParameterSet("/auto");

                    if (!isUnattended)
                    {
                        UninstallationMessage = "Another version of the JALNERIO Application is already installed.\n\n";

                        foreach (KeyValuePair<string, string> item in previousInstalls)
                        {
                            if (item.Key.ToLower().Contains(JALNERIO_APP_DISPLAY_NAME) || item.Key.ToLower().Contains(JALNERIO_APP_OLD_DISPLAY_NAME))
                            {
                                uninstallerCmd = item.Value;
                                break;
                            }
                        }
                    }

                    if (isUnattended && isAutomated)
                    {
                        // This is the unattended path: it goes straight to Plan(Uninstall) with no
                        // button shown.
                        UninstallExecute();
                    }
                    else
                    {
                        UninstallationMessage += "Click 'Uninstall' to proceed with the uninstallation of the JALNERIO Application.";
                        UninstallVisible = true;
                        ExitFlowVisible = false;
                        ExitOptionVisible = true;
                    }
                    
                }
            }
            else if (e.State == PackageState.Superseded)
            {
                // Superseded is handled exactly like Present.
                if (IsUpdateFlow(keys))
                {
                    UninstallationMessageVisible = true;
                    UninstallationMessage = "A newer version of the JALNERIO Application is available.\n\nThe current version of the JALNERIO Application will be uninstalled if you click 'Start'.\n\nClick 'Start' to proceed with the uninstallation and update.";

                    foreach (KeyValuePair<string, string> item in previousInstalls)
                    {
                        if (item.Key.ToLower().Contains(JALNERIO_APP_DISPLAY_NAME) || item.Key.ToLower().Contains(JALNERIO_APP_OLD_DISPLAY_NAME))
                        {
                            uninstallerCmd = item.Value;
                            break;
                        }
                    }
                    
                    StartVisible = true;
                    ExitFlowVisible = false;
                    ExitOptionVisible = true;                    
                }
                else
                {
                    UninstallationMessageVisible = true;
                    bool isUnattended = Win32Tools.IsParameterSet("/uninstall");
                    bool isAutomated = Win32Tools.IsParameterSet("/auto");

                    if (!isUnattended)
                    {
                        UninstallationMessage = "Another version of the JALNERIO Application is already installed.\n\n";

                        foreach (KeyValuePair<string, string> item in previousInstalls)
                        {
                            if (item.Key.ToLower().Contains(JALNERIO_APP_DISPLAY_NAME) || item.Key.ToLower().Contains(JALNERIO_APP_OLD_DISPLAY_NAME))
                            {
                                uninstallerCmd = item.Value;
                                break;
                            }
                        }
                    }

                    if (isUnattended && isAutomated)
                    {
                        UninstallExecute();
                    }
                    else
                    {
                        UninstallationMessage += "Click 'Uninstall' to proceed with the uninstallation of the JALNERIO Application.";
                        UninstallVisible = true;
                        ExitFlowVisible = false;
                        ExitOptionVisible = true;
                    }                    
                }
            }
            else
            {
                // Any other detected state offers no uninstall, only Exit.
                UninstallationMessageVisible = true;
                UninstallationMessage = "Unknown previous installation state.\nPlease look into 'Apps and Features' if some JALNERIO software is already installed and uninstall it manually.";
                UninstallVisible = false;
                ExitFlowVisible = false;
                ExitOptionVisible = true;                
            }
        }
    }

    /// <summary>
    /// Function to handle PlanComplete events from the Bootstrapper Engine
    /// </summary>
    /// <param name="e"> Arguments sent with PlanCompleteEvent event</param>
    void OnPlanComplete(object sender, PlanCompleteEventArgs e)
    {
        // Apply is called only on success. IntPtr.Zero passes no parent window. A failed plan is
        // reported as a failed apply, which ends the flow and enables Exit again.
        if (e.Status >= 0)
        {
            Bootstrapper.Engine.Apply(IntPtr.Zero);
        }
        else
        {
            OnApplyComplete(sender, new ApplyCompleteEventArgs(e.Status, ApplyRestart.None));
        }
    }

    /// <summary>
    /// Function to handle ExecuteProgress events from the Bootstrapper Engine
    /// </summary>
    /// <param name="e"> Arguments sent with ExecuteProgress event</param>
    void OnExecuteProgress(object sender, ExecuteProgressEventArgs e)
    {
        // Package ids with no mapping below are shown as they are.
        string displayMessage = e.PackageId;

        // These ids must match those of the packages built in Program.
        if (e.PackageId == "dotnet_runtime_8.0.4_win_x86.exe")
        {
            displayMessage = ".NET Runtime v8.0.4";
        }
        else if (e.PackageId == "mosquitto_2.0.18_install_windows_x64.exe")
        {
            displayMessage = "Mosquitto™ MQTT Broker v2.0.18";
        }
        else if (e.PackageId == "JalnerioApplication")
        {
            displayMessage = "JALNERIO Application";
        }
        else if (e.PackageId == "VC_redist.x64.exe")
        {
            displayMessage = "Visual C++ Redistributable v14";
        }

        if (IsInstallationRunning)
        {
            SetupProgressMessage = "Installing package: " + displayMessage + " ...";
        }
        else
        {
            SetupProgressMessage = "Uninstalling package: " + displayMessage + " ...";
        }
        // OverallPercentage runs from 0 to 100 across the whole chain, not per package.
        SetupProgressValue = e.OverallPercentage;
    }

    #endregion

    #region helper functions

    /// <summary>
    /// Collects pairs of lower-cased DisplayName and UninstallString for driver and app entries
    /// under each listed path of regKey. Results from several calls accumulate in the same
    /// dictionary.
    /// </summary>
    void FindInstalls(RegistryKey regKey, List<string> keys, IDictionary<string, string> installs)
    {
        foreach (var keyName in keys)
        {
            // A path absent from this hive opens as null and is skipped.
            using (RegistryKey uninstallKey = regKey.OpenSubKey(keyName))
            {
                
                if (uninstallKey == null)
                    continue;

                foreach (string skName in uninstallKey.GetSubKeyNames())
                {                    
                    using (RegistryKey sk = uninstallKey.OpenSubKey(skName))
                    {                        
                        try
                        {
                            // Convert.ToString turns a missing value into an empty string. That
                            // matches no prefix, so such entries are skipped.
                            string displayName = Convert.ToString(sk.GetValue("DisplayName")).ToLower();
                            string uninstallerPath = Convert.ToString(sk.GetValue("UninstallString"));
                                                        
                            if (displayName.StartsWith(JALNERIO_DRV_DISPLAY_NAME))
                            {
                                // Add throws when a display name is already present, for example
                                // the same product found under a second path. The catch below
                                // shows a message box, and the scan goes on with the next entry.
                                installs.Add(displayName, uninstallerPath);                                                                
                            }
                            else if (displayName.StartsWith(JALNERIO_APP_DISPLAY_NAME) || displayName.StartsWith(JALNERIO_APP_OLD_DISPLAY_NAME))
                            {
                                // App entries get " /auto" appended. If this command starts this
                                // setup with "/uninstall", the two switches together select the
                                // unattended uninstall in OnDetectPackageComplete.
                                installs.Add(displayName, uninstallerPath + " /auto");                                                                
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Exception occured examinig the registry: " + ex.Message, "Error", MessageBoxButton.OK);
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Both the old and the current display names are checked, so an install under either counts.
    /// </summary>
    private bool IsUpdateFlow(List<string> keys)
    {   
        // Fetch the current version of the Jalnerio Application installer executable
        string exeVersion = JALNERIO_APP_VERSION;        
        string oldInstallVersion = VersionChecker.GetInstalledVersion(JALNERIO_APP_OLD_DISPLAY_NAME, keys);
        string newInstallVersion = VersionChecker.GetInstalledVersion(JALNERIO_APP_DISPLAY_NAME, keys);

        bool isUpdateFlowOld = VersionChecker.IsNewerVersionAvailable(oldInstallVersion, exeVersion);
        bool isUpdateFlowNew = VersionChecker.IsNewerVersionAvailable(newInstallVersion, exeVersion);

        // Check if a newer version is available
        if (isUpdateFlowOld || isUpdateFlowNew)
        {
           return true;
        }

        return false;
    }

    private bool PostUninstallUpdateFlow()
    {
        // Reads the entry that marks an update in progress. OnApplyComplete removes it when the
        // update succeeds or its uninstall fails, and adds it when the install fails.
        return RegistryHelper.ReadUpdateRegistryEntry();
    }
    #endregion
}
