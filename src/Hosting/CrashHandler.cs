/*
 * Two Win32 helpers for a failing launcher. ErrorModes ORs extra flags into the calling thread's
 * error mode through kernel32. CrashHandler writes a minidump of the current process into the
 * application directory through dbghelp. Both log failures through cLog instead of throwing, so
 * either can be called while the process is already going down.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace Hosting
{
    /// <summary>
    /// The thread's error modes, so a crash ends without Windows' error dialogs.
    /// </summary>
    internal static class ErrorModes
    {
        [Flags]
        public enum Modes : uint
        {
            FailCriticalErrors = 0x0001,
            NoGPFFaultErrorBox = 0x0002,
            NoAlignmentFaultExcept = 0x0004,
            NoOpenFileErrorBox = 0x8000,
        }

        [DllImport("kernel32.dll")]
        private static extern uint GetThreadErrorMode();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetThreadErrorMode(uint dwNewMode, out uint lpOldMode);

        public static void AddThreadErrorModes(Modes eModes)
        {
            // A failed P/Invoke binding, such as a missing entry point, is logged here instead of
            // propagating to the caller.
            try
            {
                uint nOldMode;
                // Reads the current mode and ORs the new flags into it, so flags already set stay
                // set. The previous mode returned in nOldMode is not kept.
                SetThreadErrorMode(GetThreadErrorMode() | (uint)eModes, out nOldMode);
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
        }
    }

    /// <summary>
    /// Writes a minidump of this process beside the log.
    /// </summary>
    internal static class CrashHandler
    {
        private const uint MiniDumpWithDataSegs = 0x0001;
        private const uint MiniDumpWithHandleData = 0x0004;

        [DllImport("dbghelp.dll", SetLastError = true)]
        private static extern bool MiniDumpWriteDump(IntPtr hProcess, uint nProcessId, IntPtr hFile, uint nDumpType,
                                                     IntPtr pExceptionParam, IntPtr pUserStreamParam, IntPtr pCallbackParam);

        /// <summary>
        /// Returns the dump's path, or null when none was written.
        /// </summary>
        public static string CreateMiniDump()
        {
            string sPath = null;
            try
            {
                // The name changes once per second. A second dump within the same second replaces
                // the first, since FileMode.Create truncates the file.
                sPath = Path.Combine(cGlobals.APPLICATION_DIRECTORY, "launcher_" + DateTime.Now.ToString("yyyy.MM.dd-HH.mm.ss") + ".dmp");
                Process process = Process.GetCurrentProcess();
                bool bWritten;
                using (FileStream stream = new FileStream(sPath, FileMode.Create, FileAccess.ReadWrite, FileShare.Write))
                {
                    // Data segments and handle data are ORed into the dump type. No exception,
                    // user-stream or callback pointer is passed, so the dump shows the process as
                    // it is at this call.
                    bWritten = MiniDumpWriteDump(process.Handle, (uint)process.Id, stream.SafeFileHandle.DangerousGetHandle(),
                                                 MiniDumpWithDataSegs | MiniDumpWithHandleData, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                }
                if (bWritten)
                {
                    return sPath;
                }
                // GetLastWin32Error has a meaning here because the import declares SetLastError.
                cLog.Warning("MiniDumpWriteDump failed: " + Marshal.GetLastWin32Error());
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
            // Reached only on failure. A partly written or empty file is removed so no unusable
            // dump is left behind. sPath is still null when the failure came before the name was
            // built.
            try
            {
                if (sPath != null)
                {
                    File.Delete(sPath);
                }
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
            return null;
        }
    }
}
