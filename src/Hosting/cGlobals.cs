/*
 * Shared static toolkit for the launcher. It holds fixed file and folder names, ignore and package
 * lists, and the process-wide state flags. Its helpers cover several jobs: formatting sizes and
 * times for display, walking directory trees, removing empty folders, and reading XML through
 * name-keyed callbacks. Others start and kill processes, delete, move and copy files after
 * clearing their attributes, and compute MD5 hex strings. Most helpers catch their own exceptions,
 * log them through cLog and return a neutral value (false, null, 0, "" or "NULL") instead of
 * throwing. StartProcess closes the log before starting the child and leaves it closed afterwards.
 */
using System; 
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;    
using System.Web;          
using System.Windows.Forms;
using System.Xml;

namespace Hosting
{
    /// <summary>
    /// Static members only. The volatile state fields and the captured culture below are shared by
    /// every thread that uses the class.
    /// </summary>
    internal class cGlobals
    {
        // 콜백함수를 이용한 xml파일 로드
        internal delegate void InterfaceXmlDelegate(XmlReader reader);
        // 재귀호출 조건 함수
        internal delegate bool RecursiveDirectoryCondition(string sDir);

        // 라이브러리를 통한 콜백함수
        internal delegate void Write(string sMsg);

        // 람다식 표기를 명료하게 만들기 위해 델리게이트 대신 구조체로 대체
        internal struct sFunctor
        {
            /// <summary>
            /// Called by LoadXml with the live reader each time an element whose name equals this
            /// entry's dictionary key is reached.
            /// </summary>
            internal cGlobals.InterfaceXmlDelegate xmlDelegate;
            /// <summary>
            /// Set to true by LoadXml after the callback has run at least once, so after loading,
            /// false means the key never appeared in the file.
            /// </summary>
            internal bool bIsSuccess;

            /// <summary>
            /// Starts with bIsSuccess false, which is what LoadXml's check for missing fields
            /// relies on.
            /// </summary>
            internal sFunctor(InterfaceXmlDelegate _xmlDelegate)
				: this(_xmlDelegate, false)
            {
            }

            internal sFunctor(InterfaceXmlDelegate _xmlDelegate, bool _bIsSuccess)
            {
                // As a struct, an sFunctor is copied on every read from the dictionary, so changes
                // to these fields only stick when the copy is stored back.
                xmlDelegate = _xmlDelegate;
                bIsSuccess = _bIsSuccess;
            }
        }

		
		//http://support.microsoft.com/kb/305888/ko
		// 시스템 또는 모니터가 대기 모드로 들어가거나 화면보호기를 실행하지 못하도록 하는 API
		[System.Flags]
		public enum EXECUTION_STATE : uint {
			/// <summary>
			/// Flags may be OR-ed together. ES_CONTINUOUS keeps the requested state in force until
			/// the next call, instead of only resetting the idle timer once.
			/// </summary>
			ES_CONTINUOUS = 0x80000000,
			ES_DISPLAY_REQUIRED = 0x00000002,
			ES_SYSTEM_REQUIRED = 0x00000001,
			ES_AWAYMODE_REQUIRED = 0x00000040,
			/// <summary>
			/// Combines continuous, system-required and away-mode (0x80000000 | 0x1 | 0x40 =
			/// 0x80000041). It leaves out display-required, so the screen may still turn off while
			/// the system stays awake.
			/// </summary>
			ES_CUSTOM_WITHOUT_DISPLAY = ES_CONTINUOUS | ES_SYSTEM_REQUIRED | ES_AWAYMODE_REQUIRED
		}
		 
		/// <summary>
		/// Windows API import. It applies to the calling thread and returns the previous state.
		/// </summary>
		[DllImport("KERNEL32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern EXECUTION_STATE SetThreadExecutionState(EXECUTION_STATE state);


        /// <summary>
        /// Marker inserted into executable names to form the temporary copies derived below, and
        /// stripped out again to get the plain names.
        /// </summary>
        private const string TEMP_FILE_NAME = "_Temp";

        public const int THREAD_JOIN_TIME = 1000;	// Thread join time
        /// <summary>
        /// FindAndKillProcess waits ten times this value, 2000 ms, for a killed process to exit.
        /// </summary>
        public const int THREAD_WAIT_TIME = 200;	// Thread wait time

        public const int BACKGROUND_PAUSE_SLEEP_TIME = 1000; // If Background downloading is higher then 256KB/s (or Peek)
        
		/// <summary>
		/// 1024 * 64 = 65536 bytes for each of the three buffer sizes.
		/// </summary>
		public const int NET_BUFFER_SIZE = 1024 * 64;
        public const int CRC_BUFFER_SIZE = 1024 * 64;
        public const int ZIP_BUFFER_SIZE = 1024 * 64;

        public const int INT_MAX = Int32.MaxValue;
        public const string REBOOT_NOW = "reboot_now";
        public const string REBOOT_LATER = "reboot_later";
        public const string ERROR = "error";
        public const string REPAIR = "repair";
        public const string REQUEST_REPAIR = "request_repair";
        public const string RESTART_START = "restart_start";
        public const string RESTART_DONE = "restart_done";
        public const string EXIT = "exit";
        public const string AVAILABLE = "available";
        public const string DOWNLOADED = "downloaded";
        public const string VERSION_FORMAT = "{0}.{1}.{2}.{3}";
        public const string APPLICATION_NAME = "LORVELIX Launcher";
        public const string HTTP_USER_AGENT = "LORVELIX Launcher";
        public const string LOG_FILE = "launcher.log";
        public const string LOG_FILE_BACKUP = "launcher.log.1";
        public const string UI_SETTINGS = "ui.config";
        public const string PATCHER_SETTINGS = "launcher.config";
        public const string PATCHER_ENVIRONMENT_SETTINGS = "environment.config";
        /// <summary>
        /// Relative paths using Windows backslash separators.
        /// </summary>
        public const string CLIENT_ENVIRONMENT = @"Stonehold\Config\EnvironmentGame.ini";
        /// <summary>
        /// Ends in a separator, so a file name can be appended directly without Path.Combine.
        /// </summary>
        public const string CLIENT_ARMAS = @"Stonehold\Content\Armas\";
        public const string REMOTE_ARMAS = "Armas";
        public const string FAST_RESUME_FILE = "fastresume.data";
        public const string TPI_DIRECTORY = "TPI";

        public const string VIVOX_SERVICE_PATH = @"Binaries\VivoxVoiceService.exe";

        // xml settings
        #region xml settings

        public const string sPatchesXml = "Patches.xml";            // SDK가 생성합니다.

        public const string sPatcherName = "Launcher";            // 런쳐 이름
        public const string sPatcherDelimitName = "Launcher";     // 런쳐 구분자
        public const string sPatcherLocalXml = "LauncherFiles.xml"; // 런쳐 다운로드 받으세요(리눅스Labeling :Client와 이름겹첩-포터블버전에선 오류)
        public const string sClientName = "Client";               // 클라이언트 이름
        public const string sClientDelimitName = "Client";        // 클라이언트 구분자
        public const string sClientLocalXml = "ClientFiles.xml";  // 클라이언트 다운로드 받으세요
        public const string sBackgroundName = "Client";           // 백그라운드 이름
        public const string sBackgroundDelimitName = "Background";// 백그라운드 구분자
        public const string sBackgroundLocalXml = "ClientFiles.xml";// 백그라운드 다운로드 받으세요

        /// <summary>
        /// Null is the only value a const of array type can hold.
        /// </summary>
        public const string[] aBackgroundDirectories = null;
        public const string sBackgroundComplete = "Downloaded";     // Download.dat에 이 글자가 적혀 있으면 해당 파일은 다운완료한 것이다.

        public const string ZIP_EXT = ".zip";
        public const string SIG_EXT = ".sig";
        public const string TEMP_DOWNLOAD_FILE = "___.tmp";
        public const string TEMP_MANIFEST_FILE = "__.tmp";
        
        /// <summary>
        /// BaseDirectory normally ends with a separator, and GetDirectoryName drops it, e.g.
        /// "C:\Game\Launcher\" becomes "C:\Game\Launcher".
        /// </summary>
        public static readonly string APPLICATION_DIRECTORY = System.IO.Path.GetDirectoryName(System.AppDomain.CurrentDomain.BaseDirectory);
        public static readonly string APPLICATION_FILE_NAME = System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// Joins the directory and file name back into the full path of the running executable.
        /// </summary>
        public static readonly string APPLICATION_PATH = APPLICATION_DIRECTORY + System.IO.Path.DirectorySeparatorChar + APPLICATION_FILE_NAME;
        /// <summary>
        /// Not readonly: it starts as the local path and may be reassigned at run time.
        /// </summary>
        public static string APPLICATION_NETWORK_PATH = APPLICATION_PATH;
        /// <summary>
        /// Strips any existing marker, then adds one before the extension. Running as
        /// "Launcher.exe" or as "Launcher_Temp.exe" both give "Launcher_Temp.exe", so the value
        /// does not depend on which copy is running.
        /// </summary>
        public static readonly string LAUNCHER_TEMP_FILE_NAME = Path.GetFileNameWithoutExtension(APPLICATION_FILE_NAME).Replace(TEMP_FILE_NAME, "") + TEMP_FILE_NAME + Path.GetExtension(APPLICATION_FILE_NAME);
        /// <summary>
        /// Replace removes every occurrence of the marker, so both of the cases above give
        /// "Launcher.exe".
        /// </summary>
        public static readonly string LAUNCHER_FILE_NAME = LAUNCHER_TEMP_FILE_NAME.Replace(TEMP_FILE_NAME, "");
        public static readonly string BUG_REPORT_FILE_NAME = "BugReport.exe";//설정파일에 이름이 없으므로
        /// <summary>
        /// Built the same way as the launcher temp name: "BugReport.exe" gives
        /// "BugReport_Temp.exe".
        /// </summary>
        public static readonly string BUG_REPORT_TEMP_FILE_NAME = Path.GetFileNameWithoutExtension(BUG_REPORT_FILE_NAME).Replace(TEMP_FILE_NAME, "") + TEMP_FILE_NAME + Path.GetExtension(BUG_REPORT_FILE_NAME);
        
        /// <summary>
        /// Top-level folder names, relative to the install root.
        /// </summary>
        public static string[] aPatcherDirectories = {"Launcher"};
        public static string[] aClientDirectories = {"Stonehold", "Binaries", "Engine", TPI_DIRECTORY };
        public static string[] aArmasFiles = {"ArmasLatest.dat", "ArmasLink.dat"};

        /// <summary>
        /// Matched against relative paths with backslashes. The first two are anchored and
        /// case-sensitive. The third is unanchored, so "Launcher\Launcher_Temp.exe" inside a longer
        /// path still matches.
        /// </summary>
        public static Regex[] aIgnoreList = { new Regex(@"^Launcher\\launcher\.log$"), new Regex(@"^Launcher\\launcher\.log.1$"), new Regex(@"(Launcher\\)(\w+_Temp).(exe)")};
        // 예시) {"\\Stonehold\\Binaries", "\\Stonehold\\Content\\GUI", "\\Stonehold\\Config", "\\Engine\\Config", "\\Engine\\Content", "\\Engine\\Shaders"};
        // aForceScanningList 는 aIgnoreList의 예외에 해당하는 배열이랄까? 
        // 예를 들어 aIgnoreList에 Stonehold가 들어가 있으면 Stonehold는 SDK에서 Ignore하지만 aForceScanningList에 해당되는 것은 ignore하지 않고 SDK의 스캐닝결과물에 포함되도록 만듦
        public static string[] aForceScanningList = {};

        /// <summary>
        /// 서버로이동하기전에 클라이언트의 로컬요소(디렉토리)에 대해 불필요한 디렉토리 지워주는 역할과 xml생성시 삭제 못하는 상황을 방지 
        /// </summary>
        public static Regex[] aIgnoreEmptyDirectoriesList = { new Regex(@"^*Stonehold*$"), new Regex(@"^*Binaries*$"), new Regex(@"^*Debug*$"), new Regex(@"^*Engine*$"), new Regex(@"^*Release*$"), new Regex(@"^*TPI*"), new Regex(@"^*Media*$")};
        // patch파일 생성 시 패킹할 항목
        #region package settings
        public static string[] aPackageDirectories = {"Engine\\Content", "Stonehold\\Baked", "Stonehold\\Content", "Stonehold\\CookedPC", "Stonehold\\CutdownPackages", "Stonehold\\Script", "Stonehold\\ScriptFinalRelease", "Stonehold\\__Trashcan"};
        /// <summary>
        /// Each extension includes the leading dot, the form Path.GetExtension returns.
        /// </summary>
        public static string[] aPackageExtensions = {".upk", ".u", ".lorvelix", ".ag", ".sdd"};
        /// <summary>
        /// Bare file names, without a folder part.
        /// </summary>
        public static string[] aPackageIgnore = {"LocalShaderCache-PC-D3D-SM2.upk", "LocalShaderCache-PC-D3D-SM3.upk"};
        #endregion
        #endregion

        /// <summary>
        /// Volatile so a thread reading the state sees the latest write without a lock. It does not
        /// make a read-then-write sequence atomic.
        /// </summary>
        public static volatile etLauncherProgressionState eLauncherProgressionState = etLauncherProgressionState.STARTED;
        // Control between StateHandler and OperateState
        public static volatile etApplicationState eApplicationState = etApplicationState.RUNNING;
        /// <summary>
        /// Plain static flags, not volatile, unlike the two state fields above.
        /// </summary>
        public static bool bIsRestartLauncher = false;
        // for debug
        public static bool bDebugSkipLauncherUpdate = false;

        internal static bool bIsNotDisplaySpeedRate = false;

        /// <summary>
        /// Captured once, when the type is first used, from the culture of the thread that first
        /// touches cGlobals. Later calls to SetThreadCultureInfo do not change it, so it keeps the
        /// culture in force at that moment.
        /// </summary>
        private static CultureInfo m_SystemCultureInfo = Thread.CurrentThread.CurrentCulture; 

        public static int BoolToInt(bool bVal)
        {
            return bVal ? 1 : 0;
        }

        public static CultureInfo SystemCultureInfo
        {
            get { return m_SystemCultureInfo; }
        }

        /// <summary>
        /// Appends "/s" to the size text, e.g. 2048.0 gives "  2.00 KB/s".
        /// </summary>
        public static string FormatSpeedValue(double fValue)
        {
            return FormatSizeValue(fValue) + "/s";
        }

        public static string FormatSizeValue(long nValue)
        {
            return FormatSizeValue((double)nValue);
        }

        public static string FormatSizeValue(double fValue)
        {
            // Picks the largest unit that keeps the value under 1024, right-aligned to 6
            // characters with two decimals. For example, 1536 is divided by 1024 to give "  1.50
            // KB", and 512 stays "512.00 bytes". Negative input falls into the bytes branch. The
            // decimal separator follows the current thread culture.
            if (fValue < 1024)
                return string.Format("{0,6:0.00} bytes", fValue);
            else if (fValue >= 1024 && fValue < 1024 * 1024)
                return string.Format("{0,6:0.00} KB", fValue / 1024);
            else if (fValue >= 1024 * 1024 && fValue < 1024 * 1024 * 1024)
                return string.Format("{0,6:0.00} MB", fValue / (1024 * 1024));
            else
                return string.Format("{0,6:0.00} GB", fValue / (1024 * 1024 * 1024));
        }

        public static string FormatTimeValue(TimeSpan tTimeSpan)
        {
            // Shows only the leading nonzero unit and those after it, each two digits wide.
            // Seconds are always shown, so a zero span gives "00s ".
            string sTimeRemaining = "";
            // Example: 1 day, 2 h, 3 m, 4 s gives "01d 02h:03m:04s ". Whole days are shown, but
            // any days over 99 just widen the field.
            if (tTimeSpan.Days > 0)
            {
                sTimeRemaining += tTimeSpan.Days.ToString("00");
                sTimeRemaining += "d ";
                sTimeRemaining += tTimeSpan.Hours.ToString("00");
                sTimeRemaining += "h:";
                sTimeRemaining += tTimeSpan.Minutes.ToString("00");
                sTimeRemaining += "m:";
            }
            else if (tTimeSpan.Hours > 0)
            {
                sTimeRemaining += tTimeSpan.Hours.ToString("00");
                sTimeRemaining += "h:";
                sTimeRemaining += tTimeSpan.Minutes.ToString("00");
                sTimeRemaining += "m:";
            }
            else if (tTimeSpan.Minutes > 0)
            {
                sTimeRemaining += tTimeSpan.Minutes.ToString("00");
                sTimeRemaining += "m:";
            }
            // Example: 5 minutes 7 seconds gives "05m:07s " here, before the padding below.
            sTimeRemaining += tTimeSpan.Seconds.ToString("00");
            sTimeRemaining += "s ";

            // Pads on the left to at least 12 characters: "05m:07s " (8 characters) gains 4
            // leading spaces. Longer texts such as the days form are left as they are.
            sTimeRemaining = string.Format("{0, 12}", sTimeRemaining);

            return sTimeRemaining;
        }

		/// <summary>
		/// Depth-first: a directory's own files are appended before any of its subdirectories are
		/// visited. The list is appended to, not cleared, and errors from the Directory calls
		/// propagate to the caller.
		/// </summary>
		public static void GenerateFileList(string sDirname, ref List<string> lFiles) {
            string[] aFiles = Directory.GetFiles(sDirname);
            // 파일먼저
            foreach (string sFile in aFiles) {
                lFiles.Add(sFile);
            }

            // 폴더로
            string[] aDirnames = Directory.GetDirectories(sDirname);
            foreach (string sSubDirname in aDirnames) {
                GenerateFileList(sSubDirname, ref lFiles);
            }
        }

		// 디렉토리의 리스트를 자식까지 추출하여 스트링 배열로 반환한다. 단 _Condition에 조건을 실행했을시 참인경우만 리턴한다
		// rArrayIgnore는 해당 단순 스트링 배열이 아니라 Regular Expression 정규표현식이 들어간 배열
        public static string[] RecursiveDirectoryUnique(string sRootDir, RecursiveDirectoryCondition _Condition, Regex[] rArrayIgnore) {
            // Both a missing root and an empty result give null rather than an empty array, so
            // callers must check for null.
            if (Directory.Exists(sRootDir) == false) {
				cLog.Warning(sRootDir + " not found");
                return null;
            }

            // Used as a set of full paths; the value simply repeats the key.
            Dictionary<string, string> dic = new Dictionary<string, string>(50);

            // Starts from the root's children, so the root itself is never tested or returned.
            RecursiveDirectoryUnique(Directory.GetDirectories(sRootDir), ref dic, _Condition, rArrayIgnore);

            if (dic.Count > 0) {
                List<string> listData = new List<string>(dic.Keys);
                // Sorting puts a parent path before its own descendants, e.g. "C:\a" before
                // "C:\a\b", which RemoveEmptyDirectories relies on by walking the array backwards.
                listData.Sort();

                return listData.ToArray();
            }

            return null;
        }

        public static void RecursiveDirectoryUnique(string[] sDirectories, ref Dictionary<string, string> dic, RecursiveDirectoryCondition _Condition, Regex[] rArrayIgnore) {
            foreach (string s in sDirectories) {
                // Each regex is tested against the full path. A matching directory is skipped
                // together with its whole subtree.
                if (IgnoreList(s, rArrayIgnore) == false) {
                    // Recurses into the children before testing this directory against the
                    // condition.
                    RecursiveDirectoryUnique(Directory.GetDirectories(s), ref dic, _Condition, rArrayIgnore);
                    // With a null condition nothing is collected, though the tree is still walked.
                    if (_Condition != null && _Condition(s))
                        dic[s] = s;
                }                
            }            
        }

        /// <summary>
        /// Looks only at files directly inside the directory. A folder holding only subfolders
        /// counts as empty here, and DeleteEmptyDirectory then refuses it if those subfolders are
        /// still there when it is reached.
        /// </summary>
        private static bool  RecursiveEmptyDirectory(string sDir) {
            if (Directory.GetFiles(sDir).Length == 0)
                return true; // 파일정보가 없다. 건너뜀
            else
                return false; // 파일이 있으면 지우지 않음
        }

        /// <summary>
        /// Deletes every non-ignored directory below the root that has no files of its own, deepest
        /// first. The root itself is kept. Errors are logged and not thrown.
        /// </summary>
        internal static void RemoveEmptyDirectories(string sRootDir, Regex[] rArrayIgnore)
        {
            try
            {
                // 디렉토리가 비어있을 경우에 한해 지워주는 코드
                string[] sEmptyFileDirectory = RecursiveDirectoryUnique(sRootDir, RecursiveEmptyDirectory, rArrayIgnore);

                if (sEmptyFileDirectory != null)
                {
                    // Reverse sorted order removes children before parents. For root\A and
                    // root\A\B with no files, B is deleted first, which leaves A empty so its
                    // delete succeeds.
                    for (int i = sEmptyFileDirectory.Length - 1; i >= 0; --i)
                        DeleteEmptyDirectory(sEmptyFileDirectory[i]);
                }
            }
            catch (Exception e)
            { 
                cLog.Write(e.ToString()); 
            }
        }

        /// <summary>
        /// 예외의 원인을 출력한다. 디스크 공간이 부족하면 사용자에게 알린다.
        /// </summary>
        /// <param name="e"></param>
        /// <param name="sMsg"></param>
        /// <param name="_Write"></param>
        internal static void ErrorException(Exception e, string sMsg, Write _Write)
        {
            // Any failure while reporting, including inside _Write or the message box, is logged
            // as a warning instead of being thrown.
            try
            {
                // Read first, before any other call could overwrite the thread's last Win32 error.
                int nErr = Marshal.GetLastWin32Error();
                _Write("GetLastWin32Error:" + nErr);

                // The out-of-space check applies only to IOException. Any other exception is
                // passed through _Write as text only.
                if (e is System.IO.IOException)
                {
                    // 디스크 공간 부족
                    if (e.Message.Contains("There is not enough space on the disk") || nErr == 112 || nErr == 39)
                    {
                        string sError = cLocalizationTable.ERROR + ": " + sMsg + Environment.NewLine;
                        // Shows a modal box to the user, then still writes the detail through
                        // _Write below.
                        cMessageBoxEx.Show(sError + e.Message, cMessageBoxEx.etID_BUTTON_TYPE.OK, MessageBoxIcon.Hand);
                    }

                    _Write(sMsg + Environment.NewLine + e.ToString());
                }
                else
                {
                    _Write(e.ToString());
                }
            }
            catch (Exception ex)
            {
                cLog.Warning(ex.ToString());
            }
        }

        /**
         * LoadXml
         * xml을 읽어들인다.
         * 
         * @param sFileName 
         * @param listXmlSubNames : 키 딕셔너리와 읽어들일 함수(콜백)
         * */        
        internal static void LoadXml(string sFileName, ref Dictionary<string, sFunctor> listXmlSubNames)
        {
            if (File.Exists(sFileName))
            {
                try
                {
                    // Builds a comma list of the keys for the log, e.g. keys A and B give "Read
                    // [A, B]:" followed by the upper-cased file name.
                    StringBuilder sb = new StringBuilder();
                    int i = 0;
                    foreach (string sKey in listXmlSubNames.Keys)
                    {
                        sb.Append(sKey);
                        if (++i < listXmlSubNames.Count)
                            sb.Append(", ");
                    }
                    cLog.Write(string.Format("Read [{0}]:{1}", sb.ToString(), sFileName.ToUpper()));

                    // FileShare.ReadWrite lets the file be opened even while another handle has it
                    // open for writing.
                    using (FileStream stream = new FileStream(sFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (XmlReader reader = XmlReader.Create(stream))
                    {
                        while (reader.Read())
                        {
                            // Matches element names anywhere in the document. A repeated name runs
                            // the callback again each time. The callback gets the live reader and
                            // may move it forward, so the name is kept from before the call.
                            string sName = reader.Name;
                            if (listXmlSubNames.ContainsKey(sName))
                            {
                                sFunctor f = listXmlSubNames[sName];
                                f.xmlDelegate(reader);
                                f.bIsSuccess = true; // 읽음 체크
                                listXmlSubNames[sName] = f;
                            }
                        }

                        // Runs only after the whole document has been read, so a key counts as
                        // found if it appeared anywhere in the file.
                        foreach (KeyValuePair<string, sFunctor> kp in listXmlSubNames)
                        {
                            sFunctor sF = kp.Value;
                            if (sF.bIsSuccess == false)
                            {
                                cLog.Warning("Can't Found " + kp.Key + " field from Xml::" + sFileName);
                            }
                        }                        
                    }
                }
                catch (Exception e)
                {
                    cLog.Warning(e.ToString());
                }

                return;
            }

            cLog.Warning(sFileName + " not found");
        }


        /// <summary>
        /// An indented UTF-8 XML writer over the file, as the launcher writes its XML files.
        /// </summary>
        internal static XmlWriter CreateXmlWriter(string sFileName)
        {
            // The caller owns the returned writer and must dispose it to flush and close the file,
            // which is created or overwritten.
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.Encoding = Encoding.UTF8;
            return XmlWriter.Create(sFileName, settings);
        }

        /// <summary>
        /// 프로그램을 실행합니다.
        /// </summary>
        /// <param name="sNameExecutableFile"></param>
        /// <param name="arrayArguments"></param>
        public static void StartProcess(string sNameExecutableFile, string[] arrayArguments)
        {
            Process process = null;
            try
            {
                process = new Process();

                string sArgument = "";
                // The caller's array is changed in place. ["log", "x"] becomes ["-log", "x"] and
                // the command line "-log x". Empty and one-character arguments get no prefix.
                for (int i = 0; i < arrayArguments.Length; ++i)
                {
                    if (1 < arrayArguments[i].Length)
                        arrayArguments[i] = "-" + arrayArguments[i];

                    sArgument = sArgument + " " + arrayArguments[i];
                }
                // Removes the space that the loop puts before the first argument.
                sArgument = sArgument.TrimStart(' ');
                sArgument = sArgument.TrimEnd(' ');

                process.StartInfo.FileName = sNameExecutableFile;
                process.StartInfo.Arguments = sArgument; 
                // With shell execute, the file name can be anything the shell can open, and
                // Arguments is passed on as given.
                process.StartInfo.UseShellExecute = true; // for Windows7
                process.StartInfo.CreateNoWindow = false; // for Windows7
                process.EnableRaisingEvents = true;

                cLog.Write("RESTART PROCESS CALL:" + sNameExecutableFile + " " + sArgument);
                // Closed before the new process starts, so the started program is not blocked by
                // this process holding the log file.
                cLog.Close(); // Disposing
                if (process.Start() == false)
                {
                    // Reopened only to record the failure; the finally block closes it again.
                    cLog.Open(true); // Reopen
                    cLog.Warning("Failed RESTART PROCESS CALL:" + process.StartInfo.FileName);
                }
            }            
            catch (System.ComponentModel.Win32Exception e)
            {
                cLog.Open(true); // Reopen
                cLog.Warning(process.StartInfo.FileName + ":" + e.Message);
            }
            catch (Exception e)
            {
                cLog.Open(true); // Reopen
                cLog.Warning(process.StartInfo.FileName + ":" + e.Message);
            }
            finally
            {
                // Runs on every path, so the log is always left closed when this method returns.
                cLog.Close();
            }
        }


        /// <summary>
        /// Get current folder
        /// </summary>
        /// <returns>ex)C</returns>
        public static string GetParentDir()
        {
            // Returns the upper-cased full path of the folder above the application directory,
            // e.g. "C:\Game\Launcher" gives "C:\GAME". At a drive root there is no parent and ""
            // is returned.
            string sCurDir = "";
            DirectoryInfo tmpPath = Directory.GetParent(APPLICATION_DIRECTORY);
            if (tmpPath != null)
                sCurDir = tmpPath.FullName.ToUpper();	        

            return sCurDir;
        }

        /// <summary>
        /// Delete file
        /// </summary>
        /// <param name="sPathname">FULL PATHNAME</param>
        /// <param name="bIsSilence">if catch .NET exception silence, not writing log</param>
        /// <returns>Success or Failed</returns>
        public static bool DeleteFile(string sPathname, bool bIsSilence)
        {
            // Returns true only when the file existed and was deleted. A missing file returns
            // false with nothing logged. bIsSilence suppresses only the "Deleting" line; failures
            // are still logged.
            try
            {
                if (File.Exists(sPathname))
                {
                    if (bIsSilence == false)
                        cLog.Write("Deleting " + sPathname);

                    // Clears attributes first because File.Delete refuses read-only files.
                    ClearAttribute(sPathname);
                    File.Delete(sPathname);
                    return true;
                }
            }
            // 다른 프로세스가 파일을 사용중인 경우
            catch (System.IO.IOException e)
			{
				cLog.Warning(sPathname + " can't deleteFile:" + e);
			}

            // 파일 접근 권한이 없는 경우
            catch (UnauthorizedAccessException e)
            {
				cLog.Warning(sPathname + " can't deleteFile:" + e);
            }

            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }

            return false;
        }

        /// <summary>
        /// Delete file
        /// </summary>
        /// <param name="sPathname"></param>
        /// <returns>Success or Failed</returns>
        public static bool DeleteFile(string sPathname)
        {
            return DeleteFile(sPathname, false);
        }


        /// <summary>
        /// 파일을 이동시킨다.
        /// </summary>
        /// <param name="sFrom">출발지 전체경로</param>
        /// <param name="sTO">이동지 전체경로</param>
        /// <param name="bOverWrite">이미 파일이 존재하면 덮어쓰기허용 성공여부</param>
        /// <returns></returns>
        public static bool MoveFile(string sFrom, string sTO, bool bOverWrite)
        {
            // 기본 파일이동
            try
            {
                //return true : 파일 이동 성공/실패여부 검토
                if (bOverWrite == false)
                {
                    if (System.IO.File.Exists(sTO))
                    {
                        DeleteFile(sFrom); // 원본 파일을 지웁니다.
                        cLog.Write("SKIP: Already existed:" + sFrom + " To " + sTO);
                        return true;
                    }
                }
                else
                {

                    // With overwrite, the target is deleted quietly first. If that delete fails,
                    // File.Move throws an IOException, which is logged, and false is returned.
                    if (File.Exists(sTO))
                        DeleteFile(sTO, true);
                }

                System.IO.File.Move(sFrom, sTO);
                return true;
            }
            
            catch (System.IO.IOException e)
            {
                cLog.Warning(sFrom + " To " + sTO + " can't move file:" + e.ToString());
            }
            catch (System.UnauthorizedAccessException)
            {
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
            return false;
        }


        /// <summary>
        /// 실행되는 어셈블리의 이름을 가져옴
        /// </summary>
        /// <returns>AssemblyName</returns>
        public static AssemblyName GetAssembly()
        {
            return Assembly.GetExecutingAssembly().GetName();
        }

        public static FileVersionInfo GetAssemblyFileVersionInfo()
        {
            try
            {
                // Reads the version resource of the running executable's file on disk.
                FileVersionInfo version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                if (version != null)
                    return version;
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
            return null;
        }

        /// <summary>
        /// 현재 런쳐의 버전을 보고한다. (런쳐자신의 정보)
        /// </summary>
        /// <returns></returns>
        public static string GetAssemblyFileVersion()
        {
            try
            {
                FileVersionInfo version = GetAssemblyFileVersionInfo();

                if (version != null)
                    return version.FileVersion;
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
            return "NULL";
        }
        /// <summary>
        /// Same lookup as the version, returning the file description field, or "NULL" when the
        /// information is unavailable.
        /// </summary>
        public static string GetAssemblyFileDescription() 
        {
            // .NET Framework 속성을 이용하여 런쳐의 이름을 파악
            try
            {
                FileVersionInfo version = GetAssemblyFileVersionInfo();

                if (version != null)
                    return version.FileDescription;
                
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }

            return "NULL";
        }

        /// <summary>
        /// 해당 경로에 폴더가 있으면 제거한다.
        /// </summary>
        /// <param name="sPath"></param>
        /// <returns></returns>
        public static bool DeleteDirectory(string sPath)
        {
            if (Directory.Exists(sPath))
            {
                try
                {
                    ClearAttributesDir(sPath);
                    Directory.Delete(sPath, true);
                    cLog.Write("Delete sub directory" + sPath);
                    return true;
                }
                catch (Exception e)
                {
                    cLog.Warning(e.ToString());
                }
            }
            return false;
        }

        /// <summary>
        /// 디렉토리가 비었을 경우 지운다. 디렉토리에 파일이 있을 경우 System.IO.IOException발생
        /// 디렉토리 정보가 없을경우 출력으로
        /// </summary>
        /// <param name="sPath"></param>
        /// <returns></returns>
        public static bool DeleteEmptyDirectory(string sPath)
        {
            if (Directory.Exists(sPath))
            {
                try
                {
                    ClearAttributesDir(sPath);
                    Directory.Delete(sPath);
                    cLog.Write("Delete " + sPath);
                    return true;
                }
                catch (Exception e)
                {
                    if (e is System.IO.IOException)
                    {
                        int Err = Marshal.GetLastWin32Error();

                        // 디렉토리가 비어있지 않으면 지우지 않음
                        if (( e.Message.Contains("The directory is not empty") ) || ( Err == 145 ))
                            return false;
                    }
                        
                    cLog.Warning(e.ToString());
                }
            }

            return false;
        }

        /// <summary>
        /// 브렝쉬로 폴더 찾아서 ClearAttributes
        /// </summary>
        /// <param name="sCurrentDir"></param>
        private static void ClearAttributesDir(string sCurrentDir)
        {
            if (Directory.Exists(sCurrentDir))
            {
                string[] array = Directory.GetDirectories(sCurrentDir);
                foreach (var directory in array)
                {
                    ClearAttributesDir(directory);
                }
                
                array = Directory.GetFiles(sCurrentDir);
                foreach (var directoryFiles in array)
                {
                    ClearAttribute(directoryFiles);
                }
                
            }
        }
		
		/**
		 * 런쳐의 쓰레드 언어세팅을 런처가 지원하는 언어로 수정
		 * */
		public static void SetThreadCultureInfo(string sLocale)
		{
			try
			{
				CultureInfo info = new CultureInfo(sLocale, true);
				Thread.CurrentThread.CurrentCulture = info;
				Thread.CurrentThread.CurrentUICulture = info;
			}
			catch (Exception e)
			{
				cLog.Warning(e.ToString());
			}
		}

        /// <summary>
        /// 디렉토리 복사
        /// http://msdn.microsoft.com/ko-kr/library/bb762914(v=vs.90).aspx
        /// http://msdn.microsoft.com/ko-kr/library/bb762765(v=vs.90).aspx
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        public static void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            // Check if the target directory exists, if not, create it.
            if (Directory.Exists(target.FullName) == false)
            {
                Directory.CreateDirectory(target.FullName);
            }

            if (source.Exists == false)
            {
                cLog.Warning("Directory Not found:" + source.FullName);
                return;
            }
			
			// Copy each file into it's new directory.
            foreach (FileInfo fi in source.GetFiles())
            {
                // Retry counter: success sets it to 0 and another exception sets it to -1, either
                // of which ends the loop. Each IOException adds 1 and sleeps 500 ms, so a file
                // gets at most 10 attempts before it is skipped.
                int _nTryCount = 0;
                do {
                    try {
                        cLog.Write(@"Copying " + target.FullName + @"\" + fi.Name);
                        // Copy each file into it's new directory, overwrite if exist
                        string sTmpTarget = Path.Combine(target.ToString(), fi.Name);
                        // Clears attributes on the target so a read-only existing copy can be
                        // overwritten.
                        ClearAttribute(sTmpTarget);
                        fi.CopyTo(sTmpTarget, true);
						
                        _nTryCount = 0;		// Initialize 
                    }		
					catch (System.IO.IOException e) {
                        ++_nTryCount;
                        cLog.Warning(string.Format("Failed:{0,-10} {1}", _nTryCount, e.Message));
                        Thread.Sleep(500);
						
						// On the 8th failed attempt, every other process named like the file is
						// killed, in case it holds the file open. Two more attempts follow.
						if (_nTryCount == 8)
                            FindAndKillProcess(fi.Name, true);
                    }
					catch (Exception e) {
						// 파일이 아니다! exit. do_while문
						cLog.Warning(string.Format("Exit from Unknown Failed:{0,-10} {1}", _nTryCount, e.Message));
                        _nTryCount = -1;					
					}		               
                } while (0 < _nTryCount && _nTryCount < 10);
            }			
			
			// Recursively call to copy each subdirectory.
            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
			{
				// Copy subdirectory and its contents to new location
				try {
					// A failure here is logged and skips only that subfolder; the remaining
					// siblings are still copied.
					DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
					CopyAll(diSourceSubDir, nextTargetSubDir);
				}
				catch (Exception err) {
					cLog.Warning(err.Message);					
				}	
			}
        }



        /// <summary>
        /// Setting Normal removes read-only, hidden and system flags together. A missing path does
        /// nothing. Each call on an existing file writes a log line.
        /// </summary>
        public static void ClearAttribute(string sPath)
        {
            try
            {
                if (File.Exists(sPath))
                {
                    cLog.Write("Setting file attributes for " + sPath + " to normal");
                    File.SetAttributes(sPath, FileAttributes.Normal);
                }
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
        }

        /// <summary>
        /// Overwrites the target, clearing its attributes first so a read-only target does not
        /// block the copy. Errors are logged, not thrown.
        /// </summary>
        public static void Copy(string sSource, string sTarget)
        {
            try
            {
                ClearAttribute(sTarget);
                File.Copy(sSource, sTarget, true);
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
        }
        // Process handlele 사용하는 방법 제공하는 함수
        public static Process GetProcessByPid(int nPID)
        {
            Process oProcess = null;
            try
            {
                oProcess = Process.GetProcessById(nPID);
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
            return oProcess;
        }




        /// <summary>
        /// Returns the MD5 of the file's bytes as 32 lowercase hex characters, or "" on failure.
        /// </summary>
        public static string GetMD5HashFromFile(string sFileName)
        {
            StringBuilder sb = new StringBuilder(""); 

            try
            {
                var file = new FileStream(sFileName, FileMode.Open);
                byte[] arrayData = GetMD5ByteHash(file);
                file.Close();

                sb = ConvertHexFromHash(arrayData);
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }

            return sb.ToString();
        }

        /// <summary>
        /// Accepts a FileStream or a string. For any other type no hash is computed, and the result
        /// is "".
        /// </summary>
        public static string GetMD5Hash(object input)
        {
            StringBuilder sb = new StringBuilder("");
            try
            {
                byte[] arrayData = GetMD5ByteHash(input);
                sb = ConvertHexFromHash(arrayData);
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }

            return sb.ToString();
        }

        /// <summary>
        /// Two lowercase hex digits per byte, e.g. byte 0x0A gives "0a". A null array throws inside
        /// the loop, is logged, and leaves an empty builder.
        /// </summary>
        private static StringBuilder ConvertHexFromHash(byte[] Hash)
        {
            StringBuilder sb = new StringBuilder("");

            try
            {
                foreach (byte hashByte in Hash)
                    sb.Append(hashByte.ToString("x2"));
                
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
            return sb;
        }

        /// <summary>
        /// Returns null for input types it does not handle or on error. Strings are encoded with
        /// the platform's default encoding, so the same text can hash differently where that
        /// default differs.
        /// </summary>
        private static byte[] GetMD5ByteHash(object input)
        {
            byte[] arrayData = null;
            try
            {

                MD5 md5 = MD5.Create();

                if (input is FileStream)
                {
                    arrayData = md5.ComputeHash((FileStream)input);
                }
                else if (input is String)
                {
                    arrayData = md5.ComputeHash(System.Text.Encoding.Default.GetBytes((String)input));
                }
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
            return arrayData;
        }

        /// <summary>
        /// Hex case is ignored, so "AB12" and "ab12" compare equal.
        /// </summary>
        public static bool verifyMD5Hash(object input, string sHash)
        {
            string sHashOfInput = GetMD5Hash(input);

            StringComparer stringComp = StringComparer.OrdinalIgnoreCase;


            if (0 == stringComp.Compare(sHashOfInput, sHash))
                return true;

            return false;
        }

        /// <summary>
        /// Conditional
        /// http://www.codeproject.com/Articles/4707/Understanding-the-Conditional-Attribute
        /// </summary>
        /// <param name="sValue"></param>
        [System.Diagnostics.Conditional("DEBUG")]
        internal static void DebugPrint(string sValue)
        {
            cLog.Write("DEBUG: " + sValue);
        }


        internal delegate void DebugFunctor();
        [System.Diagnostics.Conditional("DEBUG")]
        internal static void DebugFunction(DebugFunctor func)
        {
            try
            {
                func();
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
        }


        /// <summary>
        /// String Array 함수 모음 
        /// </summary>
        /// <returns></returns>
        public static bool IgnoreList(string sName, Regex[] sArray) {
            if (sArray != null) {
                foreach (Regex r in sArray) {
                    if (r.IsMatch(sName))
                        return true;
                }
            }

            return false;
        }



        /// <summary>
        /// 프로세스숑을 강제로 종료(클라이언트가 사용할 경우를 대비하여 public으로 생성시킴)
        /// </summary>
        /// <param name="sName"> 종료시킬 프로세스 이름</param>
        /// <returns> bool </returns>
        public static bool FindAndKillProcess(string sName, bool bIsAllProcess)
        {
            try {
                // Substring test on the launcher's own file name: for "Launcher.exe", a request
                // for "Launcher" is refused.
                if (cGlobals.APPLICATION_FILE_NAME.Contains(sName)) {
                    cLog.Warning("skip killing process: shouldn't kill itself:" + sName);
                    return false;
                }

                Process myself = Process.GetCurrentProcess();
                Process[] aProcesses = Process.GetProcesses();
                foreach (Process clsProcess in aProcesses) {
                    // Matches the whole name without extension, ignoring case, so "Client.exe"
                    // kills "Client" but not "ClientHelper"; the current process is always
                    // excluded by id.
                    if (string.Equals(clsProcess.ProcessName, Path.GetFileNameWithoutExtension(sName), StringComparison.OrdinalIgnoreCase) && (clsProcess.Id != myself.Id)) {
                        cLog.Warning("killing process:" + Path.GetFileNameWithoutExtension(clsProcess.ProcessName));
                        clsProcess.Kill();
                        if (false == clsProcess.HasExited) {
                            //wait until it has closed. 2000 = 2 secs
                            clsProcess.WaitForExit(cGlobals.THREAD_WAIT_TIME * 10);
                        }

                        // With bIsAllProcess false, only the first matching process is killed.
                        if (false == bIsAllProcess)
                            return true;
                    }
                }

                return true;
            }
            catch (Exception e) {
                cLog.Warning(e.ToString());
            }
            return false;
        }


        /// <summary>
        /// 첫째, 단어 길이에 따라 단어를 정렬한 다음 두 번째로 사전 편집상 순서에 따라 정렬. 반환 값이 0보다 큰 길이(x와 y 모두 다른 문자열), 0 문자열의 길이가 같으면, 소문자.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static int CompareExchangeWordsByLength(string x, string y)
        {
            if (x == null)
            {
                if (y == null)
                {
                    // If x is null and y is null, they're equal.
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                // If x is not null...
                //
                if (y == null)
                // ...and y is null, x is greater.
                {
                    return 1;
                }
                else
                {
                    // ...and y is not null, compare the 
                    // lengths of the two strings.
                    int LengthCompare = x.Length.CompareTo(y.Length);

                    if (LengthCompare != 0)
                    {
                        // If the strings are not of equal length, the longer string is greater.
                        return LengthCompare;
                    }
                    else
                    {
                        // If the strings are of equal length, sort them 
                        return x.CompareTo(y);
                    }
                }
            }
        }

        /// <summary>
        /// Compares the two strings by length in descending order.
        /// http://support.microsoft.com/?id=321461
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static int CompareExchangeWordsByLengthDesc(string x, string y)
        {
            // Swapping the arguments reverses the order: longer strings first, and nulls last.
            return CompareExchangeWordsByLength(y, x);
        }

        /// <summary>
        /// ToLower. ToUpper를 쓰징 전에 this.Text.Substring(0) 이런식으로 처리 못해줌 C# 문법 개별 처리
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string Capitalize(string input)
        {
            try
            {
                if (string.IsNullOrEmpty(input))
                {
                    return String.Empty;
                }
                // Upper-cases the first character and lower-cases the rest using the current
                // culture, e.g. "hELLO" gives "Hello". Null or "" gives String.Empty.
                return input.Substring(0, 1).ToUpper() + input.Substring(1).ToLower();
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
            return input;
        }
		
		
		/// <summary>
        /// External IP address
        /// http://stackoverflow.com/questions/3253701/get-public-external-ip-address
        /// </summary>
        /// <returns></returns>
        public static IPAddress GetExternalIp()
        {
            IPAddress resultIp = IPAddress.Any;
            try
            {
                ArrayList urlList = new ArrayList(10);
                urlList.Add("http://whatismyip.com/automation/n09230945.asp");
                urlList.Add("http://www.whatismyip.org");
                urlList.Add("http://whatismyip.com/tools/ip-address-lookup.asp");
                urlList.Add("http://whatismyip.com/tools/ip-whois-lookup.asp");
                urlList.Add("http://whatismyip.net");

                // Each of the four groups needs a digit, so text such as "..." is not taken for an
                // address.
                string sIPRegEx = @"\d+\.\d+\.\d+\.\d+";
                
                using WebClient myClient = new WebClient();
                UTF8Encoding enc = new UTF8Encoding();
                string sResult = "";
                // Tries each page in order and stops at the first whose text contains a dotted
                // four-number pattern. A failed download is written to the console, not the log.
                foreach (string s in urlList)
                {
                    try
                    {
                        sResult = enc.GetString(myClient.DownloadData(s));
                    }
                    catch (WebException e)
                    {
                        Console.Write(e.ToString());
                    }

                    Regex r = new Regex(sIPRegEx);
                    Match m = r.Match(sResult);
                    if (m.Success)
                    {
                        // \d+ allows numbers above 255. Such a match makes Parse throw, which the
                        // outer catch logs, and Any is returned.
                        resultIp = IPAddress.Parse(m.Value);
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
            return resultIp;
        }

        /// <summary>
        /// Returns 0 for a missing or unreadable file, which a caller cannot tell apart from an
        /// empty file.
        /// </summary>
        public static long GetFileSize(string sPath)
        {
            long nSize = 0;
            try
            {
                FileInfo f = new FileInfo(sPath);
                nSize = f.Length;
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
            return nSize;
        }

        /// <summary>
        /// Exposes the private field read-only. It starts as NONE.
        /// </summary>
        internal static etRESULT_PACKAGE_CD_INSTALL PACKAGE_CD_INSTALL
        {
            get { return m_PACKAGE_CD_INSTALL; }
        }
        internal enum etRESULT_PACKAGE_CD_INSTALL
        {
            NONE,
            INSTALL_SUCCESS,
            INSTALL_FAILED						
        }
        private static etRESULT_PACKAGE_CD_INSTALL m_PACKAGE_CD_INSTALL = etRESULT_PACKAGE_CD_INSTALL.NONE;
		
		//.NET 경로 값을 강제로 다시 읽어들여 환경변수 갱신
        // http://support.microsoft.com/kb/926676
        public static void RefreshEnvironmentVariable()
        {
            try {
                cLog.Write("Refresh System Environment Variable");    
                
                // Refresh  Path = C:\Program Files (x86)\UDK\UDK-2012-04\Binaries\..\Binaries\DotNET\CL.bat
                cLog.Write("GET:Path = " + Environment.GetEnvironmentVariable("Path", EnvironmentVariableTarget.Process));

                // Make GlobalAllocation(Reset Process)
                string sPath = Environment.GetEnvironmentVariable("Path", EnvironmentVariableTarget.Machine); // Need To Call To Refresh Environment!
                // The user's own entries follow the machine's, as Windows builds a new process's path.
                string sUserPath = Environment.GetEnvironmentVariable("Path", EnvironmentVariableTarget.User);
                // An empty or missing user Path leaves only the machine entries, with no trailing
                // separator.
                if (false == string.IsNullOrEmpty(sUserPath))
                    sPath = sPath + Path.PathSeparator + sUserPath;
                Environment.SetEnvironmentVariable("Path", sPath, EnvironmentVariableTarget.Process);

                cLog.LineSpace(1);
                cLog.Write("SET:Path = " + Environment.GetEnvironmentVariable("Path", EnvironmentVariableTarget.Process));            
            }
            catch (Exception e) {
                // Note: SystemException
                cLog.Warning(e.ToString());
            }                        
        }
    }
}
