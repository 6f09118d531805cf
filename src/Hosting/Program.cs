/*
 * Starts the launcher: it parses the command line, waits for and then takes a named mutex built
 * from the application directory so only one launcher runs per install, and then either finishes a
 * self-update restart or opens the main window. A self-update runs as a chain of processes: an
 * instance in the restart_start stage copies the downloaded Launcher folder into place and starts
 * a new launcher with restart_done and its own PID. Each restarting instance first waits for, then
 * kills, the process whose PID it was given. Before the window opens, the launcher exits if the
 * game client named in the settings is already running, focusing that window instead, or if the
 * account's first matching role is not Administrator. The mutex handle and the launcher status are
 * static state shared across these steps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Diagnostics;
using System.Net.NetworkInformation;

namespace Hosting
{
    [ComVisibleAttribute(false)]
   public class Program
    {
        /// <summary>
        /// Win32 calls used by FocusProcess to bring an already running client window to the front.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);

        private const int SW_HIDE = 0;
        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMINIMIZED = 2;
        private const int SW_SHOWMAXIMIZED = 3;
        private const int SW_SHOWNOACTIVATE = 4;
        /// <summary>
        /// ShowWindow command value 9 restores a minimized or maximized window to its normal size
        /// and position.
        /// </summary>
        private const int SW_RESTORE = 9;
        private const int SW_SHOWDEFAULT = 10;
        /// <summary>
        /// Handle to the named launcher mutex. IsExistMutex and SetMutex both overwrite it,
        /// WaitMutexUntilRelease waits on it and ReleaseMutex releases through it, so it holds
        /// whichever handle was opened or created last.
        /// </summary>
        private static Mutex m_gMutex = null;

        /// <summary>
        /// Holds 'restart_start' or 'restart_done' once ParseCommandLine sees the matching
        /// dash-prefixed first argument; otherwise it is an empty string.
        /// </summary>
        public static string LauncherStatus { get { return m_sLauncherStatus; } set { m_sLauncherStatus = value; } }

        /// <summary>
        /// True for either stage of the self-update restart, false for a normal start where the
        /// status is empty.
        /// </summary>
        public static bool IsRestartingStatus()
        {
            switch( LauncherStatus )
            {
            case "restart_start":   // -restart_start
            case "restart_done":    // -restart_done
                return true;
            }
            return false;
        }

        /// <summary>
        /// User name taken from a user: or -user: argument; empty when none was given, and passed
        /// on to the restarted launcher by ProcessingRestartStart.
        /// </summary>
        public static string ArcUsername { get { return s_sArcUsername; } }

        //------------------------------------------------------------------------------
        // Mutex Handling Module
        //------------------------------------------------------------------------------
        //------------------------------------------------------------------------------
        // [ReleaseMutex] : single launcher
        //------------------------------------------------------------------------------
        public static void ReleaseMutex()
        {
            // Releases the launcher mutex through the last stored handle. Mutex.ReleaseMutex
            // throws if this thread does not own the mutex, and that exception is only logged, so
            // calling this when the mutex is not held just writes a warning.
            try
            {
                if (m_gMutex != null)
                {
                    m_gMutex.ReleaseMutex();
                }
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
        }
        //------------------------------------------------------------------------------
        // [WaitMutexUntilRelease]
        //------------------------------------------------------------------------------
        internal static bool WaitMutexUntilRelease(string sName, int nMilliSeconds)
        {
            // Returns false only when a mutex with this name exists and was not acquired within
            // nMilliSeconds. When none exists, or waiting fails with any exception, it returns
            // true and Main goes on to create the mutex itself.
            try
            {
                if (true == IsExistMutex(sName))
                {
                    // A successful wait gives this thread ownership of the existing mutex; with
                    // Main's 10000 ms a second launcher waits up to ten seconds. If the previous
                    // owner exited without releasing, WaitOne throws AbandonedMutexException but
                    // ownership is still granted, so that case also returns true.
                    if (false == m_gMutex.WaitOne(nMilliSeconds, false))
                    {
                        return false;
                    }
                }
            }
            catch (AbandonedMutexException)
            {

            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
            return true;
        }
        //------------------------------------------------------------------------------
        // [WaitUntilTerminatedProcess]
        //------------------------------------------------------------------------------
        internal static void WaitUntilTerminatedProcess(int nPID, int nWaitForExitMilliSeconds, int nTryCountUntil)
        {
            // Waits for the process with ID nPID to exit and kills it after each wait of
            // nWaitForExitMilliSeconds that times out, stopping after nTryCountUntil kills. With
            // Main's values of 2000 ms and 15 tries, a process that does not die holds things up
            // for about 15 × 2000 = 30000 ms before the loop gives up. If no process has that ID,
            // nothing happens.
            try
            {
                int nTryCount = 0;
                Process oProcess = cGlobals.GetProcessByPid(nPID);
                if (null != oProcess)
                {
                    // HasExited is checked first so an already ended process skips the wait; after
                    // a Kill, the next pass waits again for the exit to complete.
                    while (false == oProcess.HasExited && false == oProcess.WaitForExit(nWaitForExitMilliSeconds))
                    {
                        oProcess.Kill();

                        nTryCount++;
                        cLog.Write("[" + nTryCount + "]Kill Process:" + oProcess.Id.ToString());

                        if (nTryCountUntil <= nTryCount)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Win32Exception e)
            {
                // Errors such as a process that cannot be terminated (Win32Exception) or has
                // already exited (InvalidOperationException) are logged as ordinary entries, and
                // none of the failures is passed back to the caller.
                cLog.Write(e.Message);
            }
            catch (NotSupportedException e)
            {
                cLog.Warning(e.Message);
            }
            catch (InvalidOperationException e)
            {
                cLog.Write(e.Message);
            }
            catch (SystemException e)
            {
                cLog.Write(e.Message);
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
        }
        /// <summary>
        /// Finds the first argument starting with '-PID:' and converts what is left once that
        /// prefix is removed, e.g. '-PID:4120' gives 4120 and true. With no such argument nPID
        /// keeps its value and the result is false. If the conversion throws, the exception is
        /// logged and the result is also false.
        /// </summary>
        public static bool ParsingPID(string[] args, ref int nPID)
        {
            string sPID = "";
            try
            {
                foreach (string arg in args)
                {
                    if (arg.StartsWith("-PID:"))
                    {
                        sPID = arg.Replace("-PID:", "");
                        break;
                    }
                }
                if (0 < sPID.Length)
                {
                    nPID = cConvertType.Value<int>(sPID);
                    return true;
                }
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }

            return false;
        }

        /// <summary>
        /// Longest time, in milliseconds, Main waits for another launcher to release the mutex
        /// before exiting.
        /// </summary>
        private static int nWaitMutexUntilReleaseMilliSeconds = 10000;

        /// <summary>
        /// Takes the text after the first colon of the first argument starting with 'user:' or
        /// '-user:'. Splitting into at most two parts keeps later colons, so '-user:a:b' yields
        /// 'a:b'. sArcUser stays empty and the result is false when there is no such argument.
        /// </summary>
        private static bool ParseArcParameters( string[] args, out string sArcUser )
        {
            bool bResult = false;
            sArcUser = string.Empty;

            foreach ( string sParam in args )
            {
                if ( sParam.StartsWith("user:") || sParam.StartsWith( "-user:" ) )
                {
                    sArcUser = sParam.Split( new char[] { ':' }, 2 )[1];
                    bResult = true;
                    break;
                }
            }
            return bResult;
        }

        /// <summary>
        /// A 'restart_start' is meant to run to restart the launcher with the patched launcher files.
        /// After patching the launcher files, the new launcher instance is expected to start with a starting state of 'restart_done'
        /// Any previously running 'restart_start' instance that came before will have a -PID:0000 parameter.
        /// Lets kill it since the 'restart_done' was in there and lets not get confused and
        /// have multiple versions of these running so we aren't getting any
        /// interference in patching or subsequent launcher progress.
        /// </summary>
        /// <param name="args"></param>
        private static void KillSpawnProcessByPID(string[] args)
        {
            // Only a restarting instance deals with its parent. The PID argument names the
            // launcher that started it, which gets up to 15 waits of 2000 ms and is killed after
            // each one, so the older launcher has ended, or been given up on, before this one
            // takes the mutex. Without a PID argument nothing is done.
            switch( m_sLauncherStatus ) 
            {
            case "restart_start":  // -restart_start         
            case "restart_done":   // -restart_done
                int pid = -1;
                if ( ParsingPID( args, ref pid ) )
                {                    
                    WaitUntilTerminatedProcess(pid, 2000, 15);
                }
                break;
            }        
        }

        /// <summary>
        /// This function is the launcher's execution entry point, as C# applications require.
        /// </summary>
        /// <param name="args">The command-line arguments supplied with the execution.</param>
        [STAThreadAttribute()]
        public static void Main(string[] args)
        {
            // The order matters. The crash handler is registered before anything else so failures
            // during start-up are logged. The current directory is then set to the application
            // directory so relative paths resolve there rather than wherever the launcher was
            // started from.
            try
            {
                // Set the last-chance Exception handler for crashing exceptions.
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(
                    CurrentDomain_UnhandledException);

                cGlobals.SetThreadCultureInfo("en-US");
                Directory.SetCurrentDirectory(cGlobals.APPLICATION_DIRECTORY);
                cLog.Write(string.Format("Arguments: {0}", string.Join(" ", args)));

                // A false result means the arguments asked for a run that ends here (-patchtest or
                // a test run) or could not be parsed, so the log is closed and the launcher exits
                // before touching the mutex.
                if (ParseCommandLine(args) == false)
                {
                    cLog.Close();
                    return;
                }

                // Grab the user:{ARC Launcher User} argument if available for use later
                ParseArcParameters( args, out s_sArcUsername );

                // Restarting instance detection and instance processID that spawned it.
                KillSpawnProcessByPID(args);

                // This is done to limitthe number of Launcher EXEs running at the same time
                string sMutexName = cGlobals.APPLICATION_DIRECTORY.Replace('\\', '/').ToLower();
                // The mutex name is the application directory with backslashes turned into slashes
                // and lowercased, e.g. D:\Game\Launcher becomes d:/game/launcher. Windows reserves
                // the backslash in object names for namespace prefixes, and lowercasing makes
                // differently cased spellings of one path share one mutex.
                if (false == WaitMutexUntilRelease( sMutexName, nWaitMutexUntilReleaseMilliSeconds ))
                {
                    cLog.Warning("Timed out waiting for Launcher mutex");
                    return;
                }

                #region Check if running...
                // If the mutex did not exist yet, this creates it owned by this thread; either way
                // the returned handle replaces the one opened by IsExistMutex.
                if (!SetMutex(sMutexName))
                {
                    cLog.Warning("Exit: Mutex failed: look at the 'launcher.log'");
                    return;
                }
                #endregion

                #region Check if running from ProcessingRestartStart...
                // In the restart_start stage the launcher only installs the downloaded launcher
                // files and starts its successor, then releases the mutex so the successor can
                // take it, and exits. If that stage fails, or the status is anything else,
                // start-up carries on normally.
                if (ProcessingRestartStart(args))
                {

                    // since application is restarting; the active mutex needs to be cleared for the next process to start.
                    ReleaseMutex();
                    return;
                }
                #endregion

                // The client executable path from the settings is taken relative to the directory
                // returned by cGlobals.GetParentDir, and its name without extension is what
                // Process.GetProcessesByName matches.
                string sImageFullPath = cGlobals.GetParentDir() + Path.DirectorySeparatorChar + cClientSettings.sExecutablePath;
                string sImagePath = Path.GetFileNameWithoutExtension(cClientSettings.sExecutablePath);
                // A running client, or any error while checking for one, stops the launcher, after
                // focusing the client's window when it was found.
                if (PreventProcessFocusYours(sImagePath, 1, sImageFullPath))
                {
                    cLog.Warning("Exit: Prevent Launcher patch when '" + Path.GetFileName(cClientSettings.sExecutablePath) + "' running.");
                    ReleaseMutex();
                    return;
                }

                #region Checking Administrator Privilege
                // If the role lookup finds no role at all, the check is skipped and start-up
                // continues; an account is refused only when its first matching role is not
                // Administrator.
                WindowsBuiltInRole wPrivilege = 0;
                if (true == GetWindowAccountPrivilege(ref wPrivilege))
                {
                    if (WindowsBuiltInRole.Administrator != wPrivilege)
                    {
                        string sNotAdministrator = cLocalizationTable.ToRunGameYouMustBeLoggedInWithAdministratorRightsWeApologizeForAnyInconvenience;
                        cMessageBoxEx.Show(sNotAdministrator, cMessageBoxEx.etID_BUTTON_TYPE.OK, MessageBoxIcon.Hand);
                        cLog.Warning(sNotAdministrator);
                        ReleaseMutex();
                        return;
                    }
                }
                #endregion

                // Load install location from registry
                GameInstallationRegistry.Init();

                // The WinForms exception handler and text rendering settings are set before cMain
                // runs, because SetCompatibleTextRenderingDefault must be called before the first
                // window is created.
                Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // Application.Run blocks in the message loop until the main form closes.
                Application.Run(new cMain());
            }
            catch (Exception e)
            {
                // Exceptions thrown directly on this thread during start-up are only logged, and
                // Main then returns.
                cLog.Warning(e.ToString());
            }
        }//End-Method : Main(string[] args)

        //------------------------------------------------------------------------------
        // [CurrentDomain_UnhandledException]
        //------------------------------------------------------------------------------
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // LastChanceException logging.
            try
            {
                // A terminating exception is logged with a minidump path and the process exits
                // with code 2, after Windows error dialogs are suppressed so no crash box appears.
                // Non-terminating ones are only logged as warnings. ExceptionObject need not
                // derive from Exception, hence the three branches. The outer catch swallows
                // anything thrown while handling, so the handler cannot raise a second exception.
                if (e.IsTerminating)
                {
                    // Exit the process without showing the exception or Window Error Reporting.
                    ErrorModes.AddThreadErrorModes(ErrorModes.Modes.FailCriticalErrors | ErrorModes.Modes.NoGPFFaultErrorBox);

                    // Write a minidump.
                    string sMiniDumpPath = CrashHandler.CreateMiniDump();

                    // Log the crash.
                    if (e.ExceptionObject is Exception)
                    {
                        Exception ex = (Exception)e.ExceptionObject;
                        cLog.Error("Unhandled Exception: " + ex.ToString(), sMiniDumpPath);
                    }
                    else if (e.ExceptionObject != null)
                    {
                        cLog.Error("Unhandled Exception: " + e.ExceptionObject.ToString(), sMiniDumpPath);
                    }
                    else
                    {
                        cLog.Error("Unknown unhandled exception", sMiniDumpPath);
                    }

                    // Terminate the process.
                    Environment.Exit(2);
                }
                else
                {
                    if (e.ExceptionObject is Exception)
                    {
                        Exception ex = (Exception)e.ExceptionObject;
                        cLog.Warning("Continuable unhandled Exception: " + ex.ToString());
                    }
                    else if (e.ExceptionObject != null)
                    {
                        cLog.Warning("Continuable unhandled Exception: " + e.ExceptionObject.ToString());
                    }
                    else
                    {
                        cLog.Warning("Continuable unknown unhandled exception");
                    }
                }
            }
            catch (Exception)
            {
            }
        }//End-Method : CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)

        //------------------------------------------------------------------------------
        // [SetMutex]
        //------------------------------------------------------------------------------
        public static bool SetMutex(string strCurPath)
        {
            // Creates or opens the named mutex, requesting initial ownership, and stores the
            // handle in m_gMutex. It returns false after a logged failure, such as when the
            // existing mutex's access rules deny this account.
            try
            {
                m_gMutex = new Mutex(true, strCurPath);
                return true;

            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
            return false;
        }//End-Method : SetMutex(string strCurPath)

        /// <summary>
        /// Tries to open an existing mutex with this name and stores it in m_gMutex. Returns true
        /// when it exists, including when access is denied, in which case m_gMutex is left
        /// unchanged. Returns false when no such mutex exists or another error is logged.
        /// </summary>
        public static bool IsExistMutex(string strCurPath)
        {
            try
            {
                m_gMutex = Mutex.OpenExisting(strCurPath);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                // Acknowledged that the mutex exists, but needs higher permissions to open it.
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Handles exceptions from Windows Forms event handlers on the UI thread. It suppresses
        /// error dialogs, writes a minidump, logs the error, closes the log and exits with code 1,
        /// unlike the code 2 used for AppDomain-terminating exceptions.
        /// </summary>
        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            // Note: Application.ThreadException is SEH-based (not C++ Exceptions).
            // An uncatchable exception will exist the program in its current state
            // and will thus not need us to "Application.Exit()".

            // Exit the process without showing the exception or Window Error Reporting.
            ErrorModes.AddThreadErrorModes(ErrorModes.Modes.FailCriticalErrors | ErrorModes.Modes.NoGPFFaultErrorBox);

            // Write a minidump.
            string sMiniDumpPath = CrashHandler.CreateMiniDump();

            // Log the crash.
            cLog.Error(e.Exception.ToString(), sMiniDumpPath);

            cLog.Close();
            Environment.Exit(1);
        }

        //------------------------------------------------------------------------------
        // [ProcessingRestart] : Process supports restart or continuation.
        //------------------------------------------------------------------------------
        private static bool ProcessingRestartStart(string[] args)
        {
            try
            {
                // Runs only in the restart_start stage. A cMain is built just to reach its
                // Patcher, which is set up with the parent directory and with the patcher names
                // and directories from cGlobals; no window is shown.
                if ("restart_start" == m_sLauncherStatus)
                {
                    cMain oMain = new cMain();

                    oMain.Patcher.Init(new InterfaceDelegate(oMain.StatusMessageHandler), cGlobals.GetParentDir());

                    oMain.Patcher.InitializeThread(out oMain.Patcher.m_dlPatcher,
                            cGlobals.sPatcherName,
                            cGlobals.sPatcherDelimitName,
                            cGlobals.sPatcherLocalXml,
                            cGlobals.aPatcherDirectories,
                            false);

                    cDownloader oDownloader = oMain.Patcher.m_dlPatcher;
                    // This test fails if there's an exception
                    if (!oDownloader.PatchAvailable())
                    {
                        // With no patch downloaded there is nothing to install, so false lets Main
                        // continue a normal start instead of restarting.
                        cLog.Warning("file not foundPatches.xml");
                        return false;
                    }

                    // The downloaded Launcher folder is copied over the Launcher folder under the
                    // parent directory, then the whole download directory is deleted, so the new
                    // files are in place before the successor starts.
                    String sTargetDirectory = Path.Combine(cGlobals.GetParentDir(), "Launcher");
                    String sSourceDirectory = Path.Combine(oDownloader.GetDownloadDirname(), "Launcher");

                    DirectoryInfo sourceDirInfo = new DirectoryInfo(sSourceDirectory);
                    DirectoryInfo destinationDirInfo = new DirectoryInfo(sTargetDirectory);
                    cGlobals.CopyAll(sourceDirInfo, destinationDirInfo);
                    cGlobals.DeleteDirectory(oDownloader.GetDownloadDirname());

                    #region Logic for restart_start to restart_done
                    //
                    // This is how the xrestart_start status is expected to restart itself.
                    // It has a different execution path than alerting user resstart is occurring.
                    //
                    List<string> restartArgs = new List<string>();
                    restartArgs.Add("restart_done");
                    // This process's ID is passed so the successor can tell which launcher started
                    // it; the user argument is added only when one was given.
                    restartArgs.Add("PID:" + System.Diagnostics.Process.GetCurrentProcess().Id.ToString());
                    if ( false == string.IsNullOrEmpty( ArcUsername ) )
                    {
                        restartArgs.Add("user:"+ArcUsername);
                    }
                    cGlobals.StartProcess(cGlobals.LAUNCHER_FILE_NAME, restartArgs.ToArray());
                    #endregion

                    // True tells Main to release the mutex and exit, leaving the successor to run
                    // the launcher.
                    return true;
                }
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
            return false;
        }//End-Method : ProcessingRestart(string[] args)

        //------------------------------------------------------------------------------
        // [ParseCommandLine]
        //------------------------------------------------------------------------------
        private static bool ParseCommandLine(string[] args)
        {
            string sCommand;
            // Only the first argument is examined, lowercased. True continues start-up: for no
            // arguments, an unrecognised first argument, a restart flag or -nolauncherupdate.
            // False ends the run: for -patchtest, -t or -test, or when parsing throws.
            if (args.Length >= 1)
            {
                try
                {
                    switch (sCommand = args[0].ToLower())
                    {
                        case "-restart_start":
                        case "-restart_done":
                            // Stripping the dash stores the status in the form LauncherStatus is
                            // compared against, e.g. '-Restart_Done' becomes 'restart_done'.
                            m_sLauncherStatus = args[0].ToLower().Replace("-", "");
                            cLog.Write("RESTART STATUS:" + m_sLauncherStatus);
                            return true;

                        case "-patchtest":
                            return false;

                        case "-t":
                        case "-test": // Test Functionality
                            #region Test Code
                            // RunTestCode is marked Conditional("DEBUG"), so in builds without
                            // DEBUG this call is removed and -t or -test simply exit.
                            RunTestCode(args);
                            #endregion Test Code
                            return false;

                        case "-nolauncherupdate":
                            cGlobals.bDebugSkipLauncherUpdate = true;
                            cLog.Write("DEBUG: Skipping launcher update");
                            return true;

                    } // End: Switch()
                    return true;
                }
                catch (Exception e)
                {
                    cLog.Warning(e.ToString());
                }
                return false;
            } // End: if (args.Length >= 1)
            return true;
        }//End-Method : ParseCommandLine(string[] args)

        /// <summary>
        /// Passes the second argument to cTest.MainTest with 'test' replaced by 'Test', e.g.
        /// 'test3' becomes 'Test3'. It passes null when no test name follows -t or -test.
        /// </summary>
        [Conditional("DEBUG")]
        private static void RunTestCode(string[] args)
        {
            try
            {
                switch (args[0].ToLower())
                {
                    case "-t":
                    case "-test":
                        {
                            string sTestNumber;
                            if (args.Length > 1)
                            {
                                sTestNumber = args[1];
                                sTestNumber.ToLower();
                                sTestNumber = sTestNumber.Replace("test", "Test");
                            }
                            else
                            {
                                sTestNumber = null;
                            }
                            cTest.MainTest(sTestNumber);
                        }
                        break;

                } // End: Switch()
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
        }// End-Method : RunTestCode(string[] args)
        //------------------------------------------------------------------------------
        // [FocusProcess]
        //------------------------------------------------------------------------------
        private static void FocusProcess(IntPtr hWnd)
        {
            // A minimized window is restored first, so the window becomes visible rather than only
            // activated.
            if (IsIconic(hWnd))
            {
                ShowWindowAsync(hWnd, SW_RESTORE);
            }
            SetForegroundWindow(hWnd);

        }// End-Method : FocusProcess(System.IntPtr hWnd)

        //------------------------------------------------------------------------------
        // [PreventProcessFocusYours]
        //------------------------------------------------------------------------------
        private static bool PreventProcessFocusYours(string sName, int nCount, string sImagePath)
        {
            // Looks for running processes named sName. For the first one whose main module path
            // equals sImagePath, ignoring case, it focuses that process's main window and returns
            // true, so a same-named process from another folder does not count. nCount is the
            // minimum number of same-named processes needed before any paths are compared. Any
            // exception, such as one from reading MainModule of a process this account cannot
            // inspect, is logged and also returns true.
            try
            {
                Process[] processes = Process.GetProcessesByName(sName);

                if (nCount <= processes.Length)
                {
                    for (int i = 0; i < processes.Length; i++)
                    {
                        ProcessModule pModule = processes[i].MainModule;
                        // Same File Full Path Test: first only use FileName
                        if (0 == string.Compare(sImagePath, pModule.FileName, true))
                        {
                            FocusProcess(processes[i].MainWindowHandle);
                            return true;
                        }
                    }// End: For()
                }// End: If()
            }
            catch (Exception e)
            {
                cLog.Error(e.ToString());
                return true;
            }
            return false;
        }// End-Method : PreventProcessFocusYours(string sName, int nCount, string sImagePath)

        /// <summary>
        /// Returns the first WindowsBuiltInRole, in the enum's value order, that the current
        /// Windows identity is in. Enum.GetValues sorts by value and Administrator has the lowest
        /// value in that enum, so an administrator is reported as Administrator even though it also
        /// matches User. Roles whose check throws are logged and skipped, and the result is false
        /// when no role matches.
        /// </summary>
        private static bool GetWindowAccountPrivilege(ref WindowsBuiltInRole wRole)
        {
            WindowsIdentity wi = WindowsIdentity.GetCurrent();
            WindowsPrincipal wp = new WindowsPrincipal(wi);

            Array arry = Enum.GetValues(typeof(WindowsBuiltInRole));
            foreach (object role in arry)
            {
                try
                {
                    if (wp.IsInRole((WindowsBuiltInRole)role))
                    {
                        wRole = (WindowsBuiltInRole)role;
                        return true;
                    }
                }
                catch (Exception e)
                {
                    cLog.Warning(e.ToString());
                }
            }
            return false;
        }// End-Method : GetWindowAccountPrivilege()

        //------------------------------------------------------------------------------
        // [Variable Storage]
        //------------------------------------------------------------------------------
        private static string m_sLauncherStatus = "";

        private static string s_sArcUsername = string.Empty;

    }
}
