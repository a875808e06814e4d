using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using WixSharp;
using WixSharp.Helpers;

/// <summary>
/// The setup window. Its controls bind to MainViewModel, and its buttons call its actions.
/// </summary>
public partial class MainView : Window
{
    readonly MainViewModel viewModel;

    public MainView(BootstrapperApplication bootstrapper)
    {
        InitializeComponent();
        EulaText.Text = WixSharp.Properties.Resources.eula;
        viewModel = new MainViewModel(bootstrapper);
        DataContext = viewModel;
    }

    void OnLoaded(object sender, RoutedEventArgs e)
    {
        Win32Tools.WindowToForeground(new WindowInteropHelper(this).Handle);
    }

    void OnStartPageStart(object sender, RoutedEventArgs e)
    {
        viewModel.StartExecute(viewModel.InstallPath);
    }

    void OnInstall(object sender, RoutedEventArgs e)
    {
        viewModel.InstallExecute();
    }

    /// <summary>
    /// Starts an update: the entry marks it, and this setup uninstalls the installed version.
    /// Its ApplyComplete then offers Next.
    /// </summary>
    void OnUpdateStart(object sender, RoutedEventArgs e)
    {
        RegistryHelper.AddStartupEntry();
        viewModel.UninstallExecute();
    }

    /// <summary>
    /// Without an uninstaller command, this setup uninstalls its own package. Otherwise that
    /// command runs, and detection starts again when it has exited.
    /// </summary>
    void OnUninstall(object sender, RoutedEventArgs e)
    {
        string command = viewModel.uninstallerCmd.Trim();
        if (command == "")
        {
            viewModel.UninstallExecute();
            return;
        }

        // The program is the quoted first part of the command line, or else its first word.
        int end = command.StartsWith("\"") ? command.IndexOf('"', 1) + 1 : command.IndexOf(' ');
        if (end <= 0)
            end = command.Length;
        var uninstaller = new Process
        {
            StartInfo = new ProcessStartInfo(command.Substring(0, end).Trim('"'), command.Substring(end).Trim()),
            EnableRaisingEvents = true
        };
        uninstaller.Exited += (s, a) => viewModel.UninstallFinished();
        uninstaller.Start();
    }

    void OnNext(object sender, RoutedEventArgs e)
    {
        viewModel.UninstallFinished();
    }

    void OnRestart(object sender, RoutedEventArgs e)
    {
        Win32Tools.EnablePrivilege("SeShutdownPrivilege", true);
        Win32Tools.RestartWindows();
        Close();
    }

    void OnExit(object sender, RoutedEventArgs e)
    {
        Close();
    }

    void OnExitFlow(object sender, RoutedEventArgs e)
    {
        viewModel.ExitExecute();
        Close();
    }
}
