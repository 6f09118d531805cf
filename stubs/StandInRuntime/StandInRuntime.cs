// Stand-in for a third-party installer plug-in that the game's data brings in its TPI folder:
// installs "StandIn Runtime" by running TPI\StandInRuntimeSetup.exe (the stand-in setup).
using TPI;

public class StandInRuntimeInstaller : ThirdPartyInstaller
{
    private const string VERSION = "1.0";

    public StandInRuntimeInstaller()
        : base("StandIn Runtime", VERSION, "/quiet /version=" + VERSION)
    {
    }

    public override bool IsInstalled()
    {
        return FindKey(@"SOFTWARE\StandInRuntime\" + VERSION);
    }

    public override bool CanInstall(out string reason)
    {
        reason = "";
        return true;
    }

    /// <summary>
    /// 0 is success, 3010 success with a reboot required (194 here, the low byte a Linux exit
    /// code keeps of it), anything else a failure.
    /// </summary>
    protected override InstallationResult GetInstallationResult(int returningCode)
    {
        bool bRestart = returningCode == 3010 || returningCode == 194;
        return new InstallationResult(returningCode == 0 || bRestart, returningCode, bRestart);
    }
}
