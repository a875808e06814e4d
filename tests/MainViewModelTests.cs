using System;
using WixSharp.Helpers;
using Xunit;

/// <summary>
/// The flows of MainViewModel over a BA that BootstrapperApplicationFactory creates. Each test
/// starts and ends without the update entry.
/// </summary>
public class MainViewModelTests : IDisposable
{
    /// <summary>
    /// 0x80070643 exceeds int.MaxValue, so the cast needs unchecked; the negative result is a
    /// failing HRESULT.
    /// </summary>
    const int Failed = unchecked((int)0x80070643);
    readonly TestEngine engine = new TestEngine();
    readonly MainViewModel viewModel;

    public MainViewModelTests()
    {
        // Cleared before Start, so an entry left by an aborted run cannot turn this test into an
        // update.
        RegistryHelper.RemoveUpdateRegistryEntry();
        viewModel = engine.Start();
    }

    public void Dispose()
    {
        // The entry lives in the registry and outlives the process, so each test removes it again.
        RegistryHelper.RemoveUpdateRegistryEntry();
    }

    [Fact]
    public void InstallSetsTheFolderShowsProgressAndCompletes()
    {
        viewModel.StartExecute(@"D:\Apps\Jalnerio");
        Assert.Equal(@"D:\Apps\Jalnerio", engine.Strings["CustomInstallPath"]);
        Assert.True(viewModel.InstallVisible);

        viewModel.InstallExecute();

        // Both come from TestEngine.Apply: the package is shown by display name, and 55 is the
        // overall percentage, not the package's 40.
        Assert.Equal("Installing package: Mosquitto™ MQTT Broker v2.0.18 ...", viewModel.SetupProgressMessage);
        Assert.Equal(55, viewModel.SetupProgressValue);
        Assert.StartsWith("Installation of the JALNERIO Application is completed.", viewModel.SetupCompletionMessage);
        Assert.True(viewModel.RestartVisible);
        Assert.True(viewModel.IsSetupCompleted);
        Assert.True(viewModel.IsExitEnabled);
    }

    [Fact]
    public void UninstallCompletesOrOffersTheExitFlowWhenItFails()
    {
        viewModel.UninstallExecute();
        Assert.Equal("Uninstallation of the JALNERIO Application is completed.", viewModel.SetupCompletionMessage);
        Assert.False(viewModel.NextVisible);

        // Same view model, second run; only Apply fails now.
        engine.ApplyStatus = Failed;
        viewModel.UninstallExecute();
        Assert.StartsWith("Uninstallation of the JALNERIO Application is cancelled.", viewModel.SetupCompletionMessage);
        Assert.True(viewModel.ExitFlowVisible);
        Assert.False(viewModel.ExitOptionVisible);
    }

    [Fact]
    public void UpdateUninstallsOffersNextThenInstallsAndRemovesTheEntry()
    {
        // With the entry present, uninstall is the first half of an update and keeps the entry.
        RegistryHelper.AddStartupEntry();
        viewModel.UninstallExecute();
        Assert.True(viewModel.NextVisible);
        Assert.True(RegistryHelper.ReadUpdateRegistryEntry());

        viewModel.InstallExecute();
        Assert.StartsWith("Update of the JALNERIO Application is completed.", viewModel.SetupCompletionMessage);
        Assert.False(RegistryHelper.ReadUpdateRegistryEntry());
    }

    [Fact]
    public void FailedUpdateInstallKeepsTheEntryAndFailedUninstallRemovesIt()
    {
        // A failed update install keeps the entry for a retry; a failed uninstall drops it.
        engine.ApplyStatus = Failed;
        RegistryHelper.AddStartupEntry();
        viewModel.InstallExecute();
        Assert.Contains("re-attempted automatically", viewModel.SetupCompletionMessage);
        Assert.True(RegistryHelper.ReadUpdateRegistryEntry());

        viewModel.UninstallExecute();
        Assert.StartsWith("Uninstallation of the JALNERIO Application is cancelled.", viewModel.SetupCompletionMessage);
        Assert.False(RegistryHelper.ReadUpdateRegistryEntry());
    }

    [Fact]
    public void FailedPlanDoesNotApplyAndEndsTheFlow()
    {
        engine.PlanStatus = Failed;
        viewModel.InstallExecute();
        Assert.False(engine.Applied);
        Assert.StartsWith("Installation of the JALNERIO Application is cancelled.", viewModel.SetupCompletionMessage);
        Assert.True(viewModel.IsSetupCompleted);
        Assert.True(viewModel.IsExitEnabled);
        Assert.False(viewModel.IsInstallationRunning);
    }
}
