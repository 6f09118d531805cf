/*
 * Provides a process-wide text log used across the program. The static constructor reads the
 * command line to choose between starting a new file, appending, or using a debug file name, and
 * then opens a synchronized writer that every writer method locks on. Write sends each line,
 * prefixed by the time and thread id, to the console when one is active and to the file. Warning
 * and Error add a marker and flush, and Error also lists the call stack and starts the external
 * bug reporter once per AppDomain. A fresh start also records the user, the UAC state and WMI
 * hardware details. After Close, Write reaches only the console, and Warning and Error are
 * dropped.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows.Forms;

//-------------------------------------------------------------------
// Name:        cLog                                                //
//                                                                  //
// Description: The class provides operations on the logger.        //
//              This function is used on the player port,           //
//              the patcher and the launcher                        //
//-------------------------------------------------------------------

namespace Hosting
{
    /// <summary>
    /// Marks the class as not visible to COM, so type library export skips it.
    /// </summary>
    [ComVisible(false)]
    public static class cLog
    {
        /// <summary>
        /// Selects how the static constructor opens the log, based on command-line switches.
        /// </summary>
        private enum LogInitialType 
        {
            CREATE_NEW = 0, // 新規にファイルを作成
            APPEND,         // 追記する
            CHANGE_LOG_FILE_NAME, // デバッグ用にファイル名を変える
        };
        /// <summary>
        /// Current log path, which becomes patchtest.log when the program is started with
        /// -patchtest.
        /// </summary>
        internal static string Filename
        {
            get => m_sFilename;
        }

        // ログファイルに書くTextWriter
        private static TextWriter   m_tw;
        // ログを書くファイル名
        private static string       m_sFilename = cGlobals.LOG_FILE;

        //-------------------------------------------------------------------
        // Name:        cLog()                                              //
        // Description: Constructor                                         //
        //-------------------------------------------------------------------
        static cLog()
        {
            // Arguments are compared in lower case, so -PatchTest also matches. When several
            // switches appear, the last one in the list wins: for example, -restart_done
            // -patchtest gives CHANGE_LOG_FILE_NAME.
            string[] saArguments = System.Environment.GetCommandLineArgs();
            LogInitialType eLogInitialType = LogInitialType.CREATE_NEW;

            foreach( string arg in saArguments )
            {
                switch( arg.ToLower() )
                {
                   // 起動時再起動直後の最初のログなので追記する
                   case "-restart_start":
                   case "-restart_done":
                       // A restart continues the previous run's log instead of rotating it to the
                       // backup name.
                       eLogInitialType = LogInitialType.APPEND;
                       break;
                   case "-patchtest":
                        // デバッグ用
                        eLogInitialType = LogInitialType.CHANGE_LOG_FILE_NAME;
                        break;
                }
            }
            // Only CREATE_NEW writes the system diagnostics; the append and debug-name paths skip
            // them.
            switch( eLogInitialType )
            {
                case LogInitialType.CREATE_NEW:
                    // Open moves any existing log to the backup name before the new file is
                    // written.
                    Open();
                    WriteDiagnoseMessages();
                    break;
                case LogInitialType.APPEND:
                    Open(true);
                    break;
                case LogInitialType.CHANGE_LOG_FILE_NAME:
                    // デバッグ用
                    m_sFilename = "patchtest.log";
                    Open(); 
                    break;
                default:
                    Open();
                    break;
            }
        }

        /// <summary>
        /// The Conditional attribute drops every call to this method unless DEBUG is defined; when
        /// compiled in, it sets the caller's flag to true.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private static void IsDebugMode(ref bool bIsValue)
        {
            // DEBUG時に[true]に変更する
            bIsValue = true;
        }
        /// <summary>
        /// Calls are compiled only when SKIP_DIAGNOSE is defined, and the empty body leaves the
        /// flag unchanged.
        /// </summary>
        [System.Diagnostics.Conditional("SKIP_DIAGNOSE")]
        private static void IsTestMode(ref bool bIsValue)
        {
        }



        //-------------------------------------------------------------------
        // Name:        Out                                                 //
        // Description: Property function                                   //
        // Parameters:  None                                                //
        //-------------------------------------------------------------------
        public static TextWriter Out
        {
            // Null until Open succeeds and null again after Close; Write, LineSpace and the other
            // writers all lock on this same object.
            get { return m_tw; }
        }

        //-------------------------------------------------------------------
        // Name:        Open                                                //
        // Description: Open a log for writing                              //
        // Parameters:  None                                                //
        // Return:      None                                                //
        //-------------------------------------------------------------------
        public static bool Open()
        {
            // Starts a new log, rotating an existing file first.
            return Open( false );
        }

        public static bool Open( bool bAppend )
        {
            // If the backup fails, the log is appended to the old one and false is returned. The
            // backup keeps just one previous run as launcher.log.1.
            try
            {
                // ファイルが存在していて追記指定の場合以外で、バックアップに失敗した場合には
                // launcher.logに追記するしかない
                if( false == bAppend && File.Exists( m_sFilename ) && ( false == cGlobals.MoveFile( m_sFilename, cGlobals.LOG_FILE_BACKUP, true ) ) )
                {
                    // バックアップに失敗した
                    Append( m_sFilename );
                    return false;
                }
                // Append's result is not checked, so Open returns true here whatever Append
                // returns.
                Append( m_sFilename );
            }
            catch( System.Exception e )
            {
                // If the failure happened before any writer existed, Write can only reach the
                // console.
                Write( e.ToString() );
                return false;
            }
            return true;
        }
        public static bool Append( string sFileName )
        {
            try
            {
                // AppendText creates the file when it is missing. Synchronized serializes each
                // single call, and the wrapper it returns is the object that every writer locks
                // on.
                m_tw = TextWriter.Synchronized( File.AppendText( sFileName ) );
                // A blank line followed by a header with the file name and assembly identity marks
                // the start of each run inside an appended file.
                Write( "" );
                Write( "open " + sFileName );
                Write( "Assembly:" + cGlobals.GetAssembly().Name );
                Write( "Version:" + cGlobals.GetAssembly().Version.ToString() );
                Write( "FileVersion:" + cGlobals.GetAssemblyFileVersion() );
                Write( "File Description:" + cGlobals.GetAssemblyFileDescription() );
            }
            catch( System.Exception e )
            {
                // m_tw keeps its previous value if AppendText threw, so this goes to that writer
                // or, if there is none, only to the console.
                Write( e.ToString() );
                return false;
            }
            return true;
        }
        // Flush()
        public static void Flush()
        {
            try
            {
                // Does nothing before Open or after Close.
                if ( m_tw != null )
                {
                    m_tw.Flush();
                }
            }
            catch ( System.IO.IOException ex )
            {
                // An I/O failure while flushing is shown to the user in an OK-only box with the
                // Hand icon, not written to the log.
                cMessageBoxEx.Show( ex.ToString(), cMessageBoxEx.etID_BUTTON_TYPE.OK, MessageBoxIcon.Hand );               
            }
        }

        //-------------------------------------------------------------------
        // Name:        Close                                               //
        // Description: Close the log                                       //
        // Parameters:  None                                                //
        // Return:      None                                                //     
        //-------------------------------------------------------------------
        public static void Close()
        {
            // A second call returns here without effect.
            if( null == m_tw )
                return;
            
            m_tw.Close();
            // Clearing the writer makes every later writer method skip the file.
            m_tw = null;
        }

        // LineSpace()
        public static void LineSpace( int nCount )
        {
            try
            {
                if ( m_tw != null )
                {
                    // 他のスレッドからの操作を排他制御
                    lock ( m_tw )
                    {
                        // Writes nCount blank lines, without the time prefix, to the file and also
                        // to the console when one is active; zero or a negative count writes
                        // nothing.
                        for ( int i = 0; i < nCount; ++i )
                        {
                            m_tw.WriteLine( "" );
                            if ( cWin32Dll.IsActiveConsole )
                                Console.WriteLine( "" );
                        }
                    }
                }
            }
            catch ( System.Exception e )
            {
                // Failures are logged as warnings through the same writer.
                Warning( e.ToString() );
            }
        }

        // GetTime()
        private static string   GetTimeThread()
        {
            // Prefix for every logged line: the long time in the current culture, the thread id
            // from AppDomain.GetCurrentThreadId, then a space, so lines from different threads can
            // be told apart.
            return DateTime.Now.ToLongTimeString() + " " + AppDomain.GetCurrentThreadId().ToString() + " ";
        }

        // ConsoleWrite()
        private static void ConsoleWrite( string sMessage )
        {
            try
            {
                if ( cWin32Dll.IsActiveConsole )
                {
                    // Saves the current foreground color so the coloring below lasts for one line
                    // only.
                    ConsoleColor backColor = Console.ForegroundColor;

                    // WARNING: is checked first, so a message containing both markers shows in
                    // yellow; Warning and Error add these markers.
                    if( sMessage.Contains( "WARNING:" ) )
                    {
                        Console.ForegroundColor = ConsoleColor.Yellow;
                    }
                    else if( sMessage.Contains( "ERROR:" ) )
                    {
                        Console.ForegroundColor = ConsoleColor.Red;
                    }
                    Console.WriteLine( GetTimeThread() + sMessage );
                    Console.ForegroundColor = backColor;
                }
            }
            catch ( Exception )
            {
            }
        }

        //-------------------------------------------------------------------
        // Name:        Write                                               //
        // Description: Write the string                                    //
        // Parameters:  sMessage  [IN]  : Contents to be written            //
        // Return:      None                                                //
        //-------------------------------------------------------------------
        public static void Write( string sMessage )
        {
            // The console copy is written even when no log file is open.
            ConsoleWrite( sMessage );

            if ( m_tw != null )
            {
                // 他のスレッドからの操作を排他制御
                lock ( m_tw )
                {
                    // The lock keeps this line whole against other lock holders; it is re-entrant,
                    // so Warning and Error can already hold it when they call here.
                    m_tw.WriteLine( GetTimeThread() + sMessage );
                }
            }
        }
        public static void Warning( string sMessage )
        {
            // Nothing is written, not even to the console, while the log is closed.
            string sDetail = "WARNING: " + sMessage;
            if ( m_tw != null )
            {
                // Each warning is flushed immediately so it is on disk even if the process ends
                // soon after.
                lock ( m_tw )
                {
                    Write( sDetail );
                    Flush();
                }
            }
        }
        public static void Error( string sMessage )
        {
            // The single-argument form sends no minidump to the reporter.
            Error( sMessage, null );
        }
        public static void Error( string sMessage, string miniDumpFilePath)
        {
            // As with Warning, an Error raised while the log is closed is dropped entirely,
            // including the bug report.
            string sDetail = "ERROR: " + sMessage;
            if ( m_tw != null )
            {
                lock ( m_tw )
                {
                    Write( sDetail );
                    // The message and stack listing are flushed before ReportError so the log on
                    // disk already contains them.
                    WriteStackFrame();
                    Flush();
                    // The description is empty, so the reporter arguments carry no -description;
                    // only the first Error in each AppDomain launches the reporter.
                    ReportError( sMessage, "", miniDumpFilePath);
                }
            }
        }



		public static string __FILE__( int nFrame )
		{
			// The trace is built here, so frame 0 is __FILE__ itself and frame 1 is its caller;
			// GetFileName gives null when no symbol file is available.
			StackTrace sTrace = new StackTrace( true );
			return sTrace.GetFrame( nFrame ).GetFileName();
		}
		public static int __LINE__( int nFrame )
		{
			// Uses the same frame numbering as __FILE__; GetFileLineNumber gives 0 when line
			// information is missing.
			StackTrace sTrace = new StackTrace( true );
			return sTrace.GetFrame( nFrame ).GetFileLineNumber();
		}
        private static void WriteStackFrame()
        {
            try 
            {
				System.Text.StringBuilder sbLog = new System.Text.StringBuilder();
			
				// メソッド自身と親のメソッドの情報取得
				StackTrace sTrace = new StackTrace( true );
				StackFrame[] sfTrace = sTrace.GetFrames();
				// Frames 0 and 1 are this method and its direct caller, so the listing starts at
				// the caller's caller. Traced from Error(string): frame 1 is Error(string,
				// string), so the first line printed is Error(string).
				for ( int ii = 0; ii < sfTrace.Length; ++ii )
				{
					// 自身と呼び出し先は終了
					if ( 2 <= ii )
					{
						StackFrame sFrame = sfTrace[ ii ];
						System.Reflection.MethodBase mb = sFrame.GetMethod();
						// Builds one line per frame, such as Hosting.cLog.Error(System.String
						// sMessage) ->cLog.cs:280, showing parameter types and names only.
						sbLog.AppendFormat( "{0}.{1}", mb.DeclaringType, mb.Name );

						// 引数の情報を取得
						System.Reflection.ParameterInfo[] pis = mb.GetParameters();
						sbLog.AppendFormat( "(" );
						for ( int jj = 0; jj < pis.Length; ++jj )
						{
							sbLog.AppendFormat( "{0} {1}", pis[ jj ].ParameterType.ToString(), pis[ jj ].Name );	// 値はとれなかった
							if ( pis.Length > ( jj + 1 ) )
							{
								sbLog.AppendFormat( ", " );
							}
						}
						sbLog.AppendFormat( ")" );

						// どこで呼ばれたかを取得
						string sFileName = Path.GetFileName( sFrame.GetFileName() );
						// Path.GetFileName passes a null name through, so frames without symbols
						// get no location suffix.
						if ( null != sFileName && 0 < sFileName.Length )
						{
							sbLog.AppendFormat( " ->{0}:{1}", sFileName, sFrame.GetFileLineNumber() );
						}
						sbLog.AppendLine();
					}
				}
				sbLog.AppendLine();

				// The whole listing goes out as one Write, so only its first line carries the time
				// and thread prefix.
				Write( sbLog.ToString() );
            }
			catch ( System.Exception e )
			{
				// Written directly rather than through Error, which would call back into this
				// method.
				Write( "ERROR: " + e.ToString() );
			}
        }
		public static void WarningWithStackFrame( string sMsg )
		{
			// Like Warning, this does nothing while the log is closed.
			if ( m_tw != null )
			{
				lock ( m_tw )
				{
					// Warning flushes on its own, and the stack follows it; the outer lock keeps
					// another thread's lines from landing between the warning and its stack.
					Warning( sMsg );
					WriteStackFrame();
					Flush();
				}
			}
		}

        private static void StartDiagnoseMessageUserName()
        {
            try
            {
                // WMIのCSクラスから指定プロパティを取得
                ArrayList taList = new ArrayList();
                taList.Add( "UserName" );
                cOSInfoWMI.Win32_ComputerSystem cs = new cOSInfoWMI.Win32_ComputerSystem();
                // GetWMI takes the list of property names, and each PropertyData it returns is
                // written as Name: Value.
                ArrayList PD = cs.GetWMI( taList );

                foreach ( PropertyData pd in PD )
                {
                    Write( pd.Name + ": " + pd.Value );
                }                
            }
            catch ( System.Exception e )
            {
                // Only the exception message is logged here, whereas the other handlers log the
                // full exception.
                Warning( e.Message );
            }
        }
        private static void StartDiagnoseMessageUAC()
        {            
            try
            {
                // Nothing is written when the policies key or its EnableLUA value is absent.
                if ( true == cModifyRegistry.IsExistSubKey( Microsoft.Win32.Registry.LocalMachine, "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Policies\\System" ) )
                {
                    cModifyRegistry oModifyRegistry = new cModifyRegistry();
                    object oState = oModifyRegistry.Read(Microsoft.Win32.Registry.LocalMachine, "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Policies\\System", "EnableLUA" );
                    if( null != oState )
                    {
                        int iState = cConvertType.Value<int>( oState.ToString() );
                        string sState = "User Access Control";
                        // A positive value reads as enabled and zero or less as disabled: for
                        // example, 1 gives User Access Control Enable: 1.
                        if( 0 < iState )
                        {
                            sState += " Enable: ";
                        }
                        else
                        {
                            sState += " Disable: ";
                        }
                        Write( sState + iState );
                    }
                }
            }
            catch ( System.Exception e )
            {
                Warning( e.ToString() );
            }
            
        }

        private static void WriteDiagnoseMessages()
        {
            // The local is fixed at false, so the diagnostics always run.
            bool bIsTestMode = false;
            if ( false == bIsTestMode )
            {
                // 実際に起動する場合には、診断メッセージを取る
                StartDiagnoseMessages();
            }
        }

        private static void StartDiagnoseMessages()
        {
            // A header with the launcher tag and the current long date and time opens the
            // diagnostic block.
            Write( "[LORVELIX Launcher] " + DateTime.Now.ToLongDateString() + ", " + DateTime.Now.ToLongTimeString() );
                    
            // ユーザー名書き込み
            StartDiagnoseMessageUserName();

            StartDiagnoseMessageUAC();

            // WMIから各ドライバ情報を取得して書き込む
            ArrayList wiList = new ArrayList();
            wiList.Add( new cOSInfoWMI.Win32_OperatingSystem() );
            wiList.Add( new cOSInfoWMI.Win32_Processor() );
            wiList.Add( new cOSInfoWMI.Win32_ComputerSystem() );
            wiList.Add( new cOSInfoWMI.Win32_NetworkAdapterConfiguration() );
            wiList.Add( new cOSInfoWMI.Win32_LogicalDisk() );
            wiList.Add( new cOSInfoWMI.Win32_VideoController() );
            wiList.Add( new cOSInfoWMI.Win32_SoundDevice() );
        
            // Each WMI wrapper prints through Write, so its lines get the time prefix and also
            // reach the console.
            foreach ( cOSInfoWMI.IWin32 iw in wiList )
            {
                iw.Print( Write );
            }

            // One flush at the end puts the whole block on disk.
            Flush();
        }

        private static string AddSummaryDetail( string sSummary )
        {
            // For a summary Update failed, this gives the launcher tag, Update failed, a colon and
            // the current long date.
            return "[LORVELIX Launcher] " + sSummary + ": " + DateTime.Now.ToLongDateString();
        }

        // 引用符で囲む引数の値をエスケープする
        private static string EscapeArg( string sValue )
        {
            // Null or empty input is returned as is; in ReportLog a null description then
            // concatenates as nothing, giving an empty -description value.
            if ( string.IsNullOrEmpty( sValue ) )
                return sValue;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            int nBackslashes = 0;
            // Applies the Windows argv rules for text inside double quotes, where backslashes are
            // literal unless they come before a quote.
            foreach ( char ch in sValue )
            {
                if ( '\\' == ch )
                {
                    ++nBackslashes;
                    continue;
                }
                // Before a quote, n backslashes become 2n+1 so the quote stays literal: a\"b
                // becomes a\\\"b. Elsewhere the count is copied as is, so C:\dir keeps its single
                // backslash.
                sb.Append( '\\', '"' == ch ? nBackslashes * 2 + 1 : nBackslashes );
                sb.Append( ch );
                nBackslashes = 0;
            }
            // Trailing backslashes are doubled because the caller appends the closing quote:
            // C:\dir\ becomes C:\dir\\, which parses back to C:\dir\.
            sb.Append( '\\', nBackslashes * 2 );
            return sb.ToString();
        }

        // ErrorレポートはAppDomain毎に１度のみのため、予めチェックしている
        private static bool bIsSentErrorReport = false;
        private static void ReportError( string sSummary, string sDescription, string miniDumpFilePath = null )
        {
            // The flag is set only once Report has been reached, so a call skipped because of
            // missing settings does not use up the one report.
            if ( false == bIsSentErrorReport )
            {
                string sSummaryFull = AddSummaryDetail( sSummary );

                // Both the crash report URL and the reporter name from cPatcherSettings must be
                // non-empty; otherwise nothing is reported.
                if ( cPatcherSettings.m_sCrashReportURL != null && 0 < cPatcherSettings.m_sCrashReportURL.Length &&
                    cPatcherSettings.m_sCrashReportReporter != null && 0 < cPatcherSettings.m_sCrashReportReporter.Length &&
                    sSummaryFull != null && 0 < sSummaryFull.Length )
                {
                    string sArgs = " -url \"" + EscapeArg( cPatcherSettings.m_sCrashReportURL ) +
                        "\" -type error -reporter \"" + EscapeArg( cPatcherSettings.m_sCrashReportReporter ) +
                        "\" -summary \"" + EscapeArg( sSummaryFull ) + "\"" +
                        ( null != sDescription && 0 < sDescription.Length ? " -description \"" + EscapeArg( sDescription ) + "\"" : "" ) +
                        " -file \"launcher.log\"";

                    // A minidump path adds a second -file argument after the log file.
                    if (!String.IsNullOrWhiteSpace(miniDumpFilePath))
                    {
                        sArgs += string.Format(" -file \"{0}\"", EscapeArg( miniDumpFilePath ));
                    }

                    Report( "REPORT BUG", sSummaryFull, sDescription, sArgs );
                    // Set even if starting the process failed, since Report catches its own
                    // exceptions.
                    bIsSentErrorReport = true;
                }
            }
        }
        // LogレポートはAppDomain毎に１度のみのため、予めチェックしている        
        private static bool bIsSentLogReport = false;
        /// <summary>
        /// Sends the log without an error: type log, always with a -description, plus -quiet. It is
        /// also limited to once per AppDomain and needs both log report settings to be non-empty.
        /// </summary>
        public static void ReportLog( string sSummary, string sDescription )
        {
            if ( false == bIsSentLogReport )
            {
                string sSummaryFull = AddSummaryDetail( sSummary );

                if ( cPatcherSettings.m_sLogReportURL != null && 0 < cPatcherSettings.m_sLogReportURL.Length &&
                    cPatcherSettings.m_sLogReportReporter != null && 0 < cPatcherSettings.m_sLogReportReporter.Length &&
                    sSummaryFull != null && 0 < sSummaryFull.Length )
                {
                    string sArgs = " -url \"" + EscapeArg( cPatcherSettings.m_sLogReportURL ) +
                        "\" -type log -reporter \"" + EscapeArg( cPatcherSettings.m_sLogReportReporter ) +
                        "\" -summary \"" + EscapeArg( sSummaryFull ) + "\"" +
                        " -description \"" + EscapeArg( sDescription ) + "\"" +
                        " -file \"launcher.log\" -quiet";

                    Report( "REPORT LOG", sSummaryFull, sDescription, sArgs );
                    bIsSentLogReport = true;
                }
            }
        }

        private static void Report( string Title, string sSummary, string sDescription, string sArgs )
        {
            try
            {
                // The full argument string is logged and flushed before the reporter starts, so
                // the log file named in the arguments already holds this entry.
                Write( string.Format( "{0}:{1}:{2}:{3}", Title, sSummary, sDescription, sArgs ) );
                Flush();

                // The reporter is started with the built arguments and not waited on; a failure to
                // start only logs a warning.
                Process.Start( cGlobals.BUG_REPORT_FILE_NAME, sArgs );
            }
            catch ( System.Exception e )
            {
                Warning( Title + ": Stop processing: " + e.ToString() );
            }
        }
    }
}
