/*
 * Opens and closes a separate console window for the process through kernel32, with one static
 * flag so repeated starts or ends do nothing. StartConsole allocates the console, registers a
 * control handler that logs and flushes on console control events, and hooks Ctrl+C to exit the
 * process. EndConsole can wait for a key first, then undoes both registrations and frees the
 * console. Errors in either are logged as warnings rather than thrown.
 */
using System;
using System.Runtime.InteropServices;

#pragma warning disable 618

namespace Hosting
{
    [ComVisible(false)]
    public class cWin32Dll
    {
        private static bool       m_IsActiveConsole;
        // Native code keeps the handler it is given, so the delegate is held here for as long as
        // it is registered; a collected one would crash the process on Ctrl+C or console close.
        private static readonly HandlerRoutine m_ConsoleCtrlHandler = new HandlerRoutine(ConsoleCtrlCheck);

        //コンソールウィンドウを割り当てる
        [DllImport("KERNEL32.dll", CharSet = CharSet.Unicode)]
        private static extern bool AllocConsole();

        // コンソールウインドウを削除する
        [DllImport("KERNEL32.dll")]
        private static extern bool FreeConsole();

        /// <summary>
        /// Values match the control codes the system passes to the handler; 3 and 4 are not used,
        /// so logoff is set to 5 and shutdown follows as 6.
        /// </summary>
        public enum CtrlTypes
        {
            CTRL_C_EVENT = 0,
            CTRL_BREAK_EVENT,
            CTRL_CLOSE_EVENT,
            CTRL_LOGOFF_EVENT = 5,
            CTRL_SHUTDOWN_EVENT
        }

        public delegate bool HandlerRoutine(CtrlTypes CtrlType);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        public static extern bool SetConsoleCtrlHandler(HandlerRoutine Handler, bool Add);


        // Console close
        private static bool ConsoleCtrlCheck(CtrlTypes ctrlType)
        {
            // Runs for every control type without looking at it; the log is flushed first because
            // the process may end soon after the handler returns.
            cLog.Write("Console: END >");
            cLog.Flush();

            // return False はクローズ (場合に依る)
            return true;
        }


        public static void StartConsole()
        {
            try
            {
                // コンソールウィンドウを割り当てる
                if (!m_IsActiveConsole)
                {
                    AllocConsole();
                    SetConsoleCtrlHandler
                        (m_ConsoleCtrlHandler, true);
                    // The flag is set only after allocation and registration, so an exception in
                    // either leaves it false and a later call tries again.
                    m_IsActiveConsole = true;
                    Console.CancelKeyPress += Console_CancelKeyPress;
                    // 初期化時刻
                    cLog.Write("Console: START <");
                }
            }
            catch (Exception ex)
            {
                cLog.Warning(ex.ToString());
            }
        }

        static void Console_CancelKeyPress(object sender, ConsoleCancelEventArgs e)
        {
            Console.WriteLine("\nThe operation has been interrupted.");
            Console.WriteLine("  Key pressed: {0} ", e.SpecialKey);
			// Exit code 1 ends the process at once, so EndConsole's pause and cleanup never run on
			// this path.
			Environment.Exit(1);
        }

        public static void EndConsole()
        {
            EndConsole(true);
        }
        public static void EndConsole(bool bIsPause)
        {
            try
            {
                // コンソールウィンドウを削除する
                if (m_IsActiveConsole)
                {
					if ( bIsPause )
					{
		                Console.WriteLine("Press Any Key.....");
						Console.ReadKey();
					}
                    // Removal passes the same delegate instance that was added, which is what the
                    // system matches on.
                    SetConsoleCtrlHandler(m_ConsoleCtrlHandler, false);
                    Console.CancelKeyPress -= Console_CancelKeyPress;
                    FreeConsole();
                    m_IsActiveConsole = false;
                }
            }
            catch (Exception ex)
            {
                cLog.Warning(ex.ToString());
            }
        }

        public static bool IsActiveConsole
        {
            get { return m_IsActiveConsole; }
        }
    }
}
