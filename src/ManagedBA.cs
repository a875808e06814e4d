using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

[assembly: BootstrapperApplication(typeof(ManagedBA))]

/// <summary>
/// The bundle's managed bootstrapper application. Burn's managed host creates it from the
/// assembly attribute above and calls Run, which shows the setup window until it is closed.
/// </summary>
public class ManagedBA : BootstrapperApplication
{
    protected override void Run()
    {
        new MainView(this).ShowDialog();
        Engine.Quit(0);
    }
}
