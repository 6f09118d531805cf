using System;

namespace Hosting
{
    /// <summary>
    /// The status callback a patch thread reports through; cMain marshals it to the window.
    /// </summary>
    internal delegate void InterfaceDelegate(etStatusCode eStatusCode, string sMessage);

    /// <summary>
    /// Order matters: cMain.GUIMessageHandler logs only the codes declared before STATUS_UPDATE.
    /// </summary>
    internal enum etStatusCode
    {
        STATUS_FATAL_ERROR,
        STATUS_PATCHER_UPDATE_START,
        STATUS_PATCHER_UPDATE_COMPLETED,
        STATUS_CLIENT_UPDATE_START,
        STATUS_CLIENT_UPDATE_COMPLETED,
        STATUS_BACKGROUND_UPDATE_START,
        STATUS_BACKGROUND_UPDATE_COMPLETED,
        STATUS_UPDATE,
        TEST_LABEL_UPDATE,
        ETA_START,
        ETA_STOP,
        ETA_SHOW,
        ETA_HIDE,
        PROGRESS_RESET,
        PROGRESS_SHOW,
        PROGRESS_HIDE,
        PROGRESS_CURRENT_SET_MAXIMUM,
        PROGRESS_CURRENT_UPDATE_PERCENT,
        PROGRESS_CURRENT_UPDATE_PERCENT_BUT_NOT_UPDATE_OVERALL,
        PROGRESS_CURRENT_UPDATE_ACCUMULATED,
        PROGRESS_OVERALL_SET_MAXIMUM,
        PROGRESS_OVERALL_UPDATE_PERCENT,
        PROGRESS_OVERALL_UPDATE_ACCUMULATED,
        PROGRESS_OVERALL_UPDATE,
        PROGRESS_JOBS_SET_MAXIMUM,
        PROGRESS_JOBS_UPDATE,
        PROGRESS_JOBS_UPDATE_PERCENT,
        PROGRESS_JOBS_UPDATE_ACCUMULATED,
    }

    public enum etLauncherProgressionState
    {
        STARTED,
        PATCHINGCOMPLETE,
        LAUNCHINGGAME,
        PATCHERROR,
    }

    public enum etApplicationState
    {
        RUNNING,
        PAUSED,
        CLOSING,
    }

    public enum etCommuncationCode
    {
        LAUNCHERSTART,
        LAUNCHEREXIT,
        LAUNCHEREXITPATCHING,
        GAMESTART,
    }

    /// <summary>
    /// Thrown into a patch thread when its status can no longer reach the closing window.
    /// </summary>
    public class ApplicationExitException : Exception
    {
        public ApplicationExitException()
            : base("Application is exiting")
        {
        }
    }
}

namespace PatchUtility
{
    public enum Architecture
    {
        x86,
        x64,
        IA64,
        ARM,
        Unknown,
    }
}
