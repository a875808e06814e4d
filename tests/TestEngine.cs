using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

/// <summary>
/// The tests' own Burn engine: it records string variables and calls the BA back as Burn does,
/// synchronously.
/// </summary>
class TestEngine : IBootstrapperEngine
{
    /// <summary>
    /// Set by Start; every callback below uses it, so Start must run first.
    /// </summary>
    public IBootstrapperApplication Ba;
    public readonly Dictionary<string, string> Strings = new Dictionary<string, string>();
    /// <summary>
    /// Zero, the default, reports success; tests set a negative HRESULT to fail a step.
    /// </summary>
    public int PlanStatus;
    public int ApplyStatus;
    public bool Applied;

    /// <summary>
    /// Creates the BA the way Burn's managed host does, and the view model over it.
    /// </summary>
    public MainViewModel Start()
    {
        var command = new Command();
        Ba = new BootstrapperApplicationFactory().Create(this, ref command);
        // The cast holds only while the factory returns a BootstrapperApplication subclass.
        return new MainViewModel((BootstrapperApplication)Ba);
    }

    /// <summary>
    /// Only VC_redist is reported, as present; no other package gets a detect callback.
    /// </summary>
    public void Detect(IntPtr hwndParent) => Ba.OnDetectPackageComplete("VC_redist.x64.exe", 0, PackageState.Present);
    public void Plan(LaunchAction action) => Ba.OnPlanComplete(PlanStatus);

    /// <summary>
    /// Applied is set before any callback, so a test can tell whether a failed plan still reached
    /// Apply.
    /// </summary>
    public void Apply(IntPtr hwndParent)
    {
        Applied = true;
        Ba.OnExecuteProgress("mosquitto_2.0.18_install_windows_x64.exe", 40, 55);
        Ba.OnApplyComplete(ApplyStatus, ApplyRestart.None);
    }

    /// <summary>
    /// Burn variables are UTF-16, so the pointer is read as a Unicode string.
    /// </summary>
    public void SetVariableString(string wzVariable, IntPtr wzValue) => Strings[wzVariable] = Marshal.PtrToStringUni(wzValue);

    public void CloseSplashScreen() { }
    public int Elevate(IntPtr hwndParent) => 0;
    /// <summary>
    /// Members the flows never call throw, so an unexpected call fails the test.
    /// </summary>
    public int EscapeString(string wzIn, StringBuilder wzOut, ref int pcchOut) => throw new NotSupportedException();
    public void EvaluateCondition(string wzCondition, out bool pf) => throw new NotSupportedException();
    public int FormatString(string wzIn, StringBuilder wzOut, ref int pcchOut) => throw new NotSupportedException();
    /// <summary>
    /// Four, as in the bundle's chain.
    /// </summary>
    public void GetPackageCount(out int pcPackages) => pcPackages = 4;
    public int GetVariableNumeric(string wzVariable, out long pllValue) => throw new NotSupportedException();
    public int GetVariableString(string wzVariable, IntPtr wzValue, ref int pcchValue) => throw new NotSupportedException();
    public int GetVariableVersion(string wzVariable, out long pqwValue) => throw new NotSupportedException();
    public void LaunchApprovedExe(IntPtr hwndParent, string wzApprovedExeForElevationId, string wzArguments, int dwWaitForInputIdleTimeout) => throw new NotSupportedException();
    public void Log(LogLevel level, string wzMessage) { }
    public void Quit(int dwExitCode) { }
    public void SendEmbeddedError(int dwErrorCode, string wzMessage, int dwUIHint, out int pnResult) => throw new NotSupportedException();
    public void SendEmbeddedProgress(int dwProgressPercentage, int dwOverallProgressPercentage, out int pnResult) => throw new NotSupportedException();
    public void SetDownloadSource(string wzPackageOrContainerId, string wzPayloadId, string wzUrl, string wzUser, string wzPassword) => throw new NotSupportedException();
    public void SetLocalSource(string wzPackageOrContainerId, string wzPayloadId, string wzPath) => throw new NotSupportedException();
    public void SetUpdate(string wzLocalSource, string wzDownloadSource, long qwValue, UpdateHashType hashType, byte[] rgbHash, int cbHash) => throw new NotSupportedException();
    public void SetVariableNumeric(string wzVariable, long llValue) => throw new NotSupportedException();
    public void SetVariableVersion(string wzVariable, long qwValue) => throw new NotSupportedException();
}
