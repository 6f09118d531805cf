/*
 * Runs the launcher's main window. It loads settings, shows patch progress and starts the game
 * client. The constructor builds the patcher and the progress trackers, and FormLoad posts
 * STATUS_PATCHER_UPDATE_START. From then on GUIMessageHandler acts as the state machine: each
 * phase's completion message picks the next phase, in the order launcher self-update, client
 * update, then background update. Worker threads report through StatusMessageHandler, which
 * marshals every code onto the UI thread. That code then drives the progress bars, the ETA label,
 * the Start and Repair buttons and the shared cGlobals state flags. Skinning loads bitmaps from
 * Localization/<language> and falls back to English. FormClose aborts the worker threads still
 * running and then ends the process.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;

using Hosting;
using PatchConsoleClient;


namespace Hosting
{
	[ComVisibleAttribute(false)]
	public partial  class cMain : Form
    {
        #region ==================================================================
            internal   cPatcher           Patcher           { get { return m_Patcher; } }
            /// <summary>
            /// Text appended after the status "Done" messages. A non-empty value is wrapped in
            /// angle brackets with a leading space, so "offline" is stored as " &lt;offline&gt;".
            /// An empty string is stored unchanged, so nothing is appended.
            /// </summary>
            public static string IsPatchServerOffline 
            {
                get { return m_sIsPatchServerOffline; }
                set { if ("" == value) { m_sIsPatchServerOffline = value; return; }
                      m_sIsPatchServerOffline = " <" + value + ">";
                }
            }
            /// <summary>
            /// Size of the speed-sample ring buffer m_arraySpeed. GetAveSpeedCircularQueueIndex
            /// wraps indexes with it, so index 100 maps back to slot 0.
            /// </summary>
            const int                     m_nlistSpeedMax       = 100;
            private static string         m_sIsPatchServerOffline;
            private cPatcher              m_Patcher;
            /// <summary>
            /// Each worker thread started by StartPatch is kept here, so that FormClose can join it
            /// or abort it before the process exits.
            /// </summary>
            private List<Thread>          m_lThreads;
            /// <summary>
            /// The delegate is cached once so that Invoke and BeginInvoke in
            /// InvokeHelperGUIMessageHandler can marshal status codes onto the UI thread.
            /// </summary>
            private InterfaceDelegate     m_GUIMessageHandler;
		    /// <summary>
		    /// Tracks whether the option buttons are shown. OptionButtonToggle flips it, and the
		    /// Options button handlers read it to choose between the OptionExpanded and
		    /// OptionCollapse bitmap sets.
		    /// </summary>
		    private bool                  bOptionsAreExpanded = false;

		    /// <summary>
		    /// Both popups stay null on a "restart_start" launch. m_RegionForm also stays null when
		    /// region selection is disabled, so every use is null-checked.
		    /// </summary>
		    private PopupForm             m_LanguageForm;
		    private PopupForm             m_RegionForm;
		    /// <summary>
		    /// Current, overall and jobs trackers. The Current and Overall values are written to
		    /// the bars. The jobs tracker replaces the overall one in the ETA and the percentage
		    /// while m_bShowJobs is true.
		    /// </summary>
		    private cProgress             m_CurrentProgress;
		    private cProgress             m_OverallProgress;
		    private cProgress             m_JobsProgress;
            /// <summary>
            /// Set only by the DEBUG-only SetNoThread. When true, StartPatch runs each update phase
            /// inline on the UI thread instead of on a new thread.
            /// </summary>
            private bool                  m_bIsNoThread;
	        /// <summary>
	        /// LoadSkin sets these flags once it finds both the empty and the full bitmap for a
	        /// bar. They decide whether percentages go to the skinned cProgressBar or to the stock
	        /// ProgressBar.
	        /// </summary>
	        private bool                  m_bSkinPBCurrent = false;
	        private bool                  m_bSkinPBOverall = false;
	        /// <summary>
	        /// Set on ETA_START. UpdateETA measures elapsed time from this instant.
	        /// </summary>
	        private DateTime              m_ETAStart;
	        /// <summary>
	        /// While false, UpdateCurrentProgress and UpdateOverallProgress leave both bars frozen.
	        /// PROGRESS_HIDE clears it and PROGRESS_SHOW sets it again.
	        /// </summary>
	        private bool                  m_bShowProgress  = true;
	        /// <summary>
	        /// Set by ETA_SHOW "JOBS". It switches the ETA value, the maximum, the percentage and
	        /// the overall bar from byte totals to the jobs counter.
	        /// </summary>
	        private bool                  m_bShowJobs      = false;
            /// <summary>
            /// Non-null while the launched game process is running. btnStart_Click and the Start
            /// hover handlers return early while it is set, and ClientExited clears it.
            /// </summary>
            private Process               m_client;
            private cPatcherSettings      m_PatcherSettings;
            private FacebookPopup         facebookPopup    = new FacebookPopup();
            /// <summary>
            /// Starts at -1 so that the first SetAveSpeed pre-increments it to slot 0.
            /// </summary>
            private int                   m_nIndexSpeed       = -1;
            private double[]              m_arraySpeed        = new double[m_nlistSpeedMax];
            /// <summary>
            /// Becomes true the first time CalculateAveSpeed gathers 70 positive samples and trims
            /// the extremes. After that the trimming is never repeated, because nothing here resets
            /// the flag.
            /// </summary>
            private bool                  bIsStabilizedGatheredSpeedRate = false;
            TimeSpan                      m_tElapsed;
            /// <summary>
            /// Set when anything in the constructor throws. FormLoad then skips patching and shows
            /// the launcher-update error state.
            /// </summary>
            private Boolean               m_bIsErrorInitialize = false;
            private String                m_InstallationType;
            /// <summary>
            /// Drag state for the borderless window. m_StartPoint holds the client-area point where
            /// the mouse was pressed.
            /// </summary>
            private Boolean               m_bDrag = false;
            private Point                 m_StartPoint = new Point(0, 0);
            /// <summary>
            /// Extra bitmaps for the failed Start button and the disabled Repair and Region
            /// buttons. Any of them may be null when the file is missing, and SkinControl ignores
            /// null.
            /// </summary>
            private Bitmap                m_bmpErrorStartButton;
            private Bitmap                m_bmpDisableRepairButton;
            private Bitmap                m_bmpDisableRegionButton;
            private ToolTip ttbtnOptions   = new ToolTip();
            private ToolTip ttbtnLanguage  = new ToolTip();
            private ToolTip ttbtnRegion    = new ToolTip();
            private ToolTip ttbtnRepair    = new ToolTip();
            
            
            [DllImport("user32.dll", SetLastError = true)]
                static extern bool LockWorkStation();

            /// <summary>
            /// Hides Region in both cases, then shows or hides Language and Repair according to the
            /// flag's old value before flipping it. Starting collapsed (false), Language and Repair
            /// appear and the flag becomes true. Starting expanded, both are hidden and the flag
            /// becomes false.
            /// </summary>
            private void OptionButtonToggle()
            {
                btnRegion.Hide();
                if (bOptionsAreExpanded)
                {
                    btnLanguage.Hide();
                    btnRepair.Hide();
                }
                else
                {
                    btnLanguage.Show();
                    btnRepair.Show();
                }
                bOptionsAreExpanded = !bOptionsAreExpanded;
            }

            /// <summary>
            /// The order matters. InitSettings loads the settings, the language and the
            /// localization before InitializeComponent builds the controls. The patcher and the
            /// trackers must exist before FormLoad uses them. Any exception is caught at the end,
            /// sets m_bIsErrorInitialize and leaves the window in a partial state that FormLoad
            /// turns into an error.
            /// </summary>
            public cMain()
            {
                try
                {
                    // cDownloader is told LAUNCHERSTART before anything else is built. FormClose
                    // later sends the matching exit code.
                    cDownloader.CommunicateWithGalleNex(etCommuncationCode.LAUNCHERSTART);
                    InitSettings();
                    m_Patcher           = new cPatcher();
                    m_lThreads          = new List<Thread>();
                    m_GUIMessageHandler = new InterfaceDelegate(GUIMessageHandler);
                    m_CurrentProgress   = new cProgress();
                    m_OverallProgress   = new cProgress();
                    m_JobsProgress      = new cProgress();
                    cStats.CreatePatcherStats();
                    InitializeComponent();
                    try
                    {
                        // The notes page starts on an empty relative URI. RuntimeLanguageChange
                        // later navigates to NotesURL. An ArgumentException here only logs a
                        // warning and shows a message box; start-up continues.
                        browser.Url = new System.Uri("", UriKind.Relative);
                    }
                    catch (ArgumentException e)
                    {
                        cLog.Warning(e.ToString());
                        MessageBox.Show("Unable to display Notes web page. This may be caused by problems with your Internet Explorer installation, please try updating or reinstalling Internet Explorer.", "Error displaying StoneHold Notes web page", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    lblETA.Text    = "";
                    lblStatus.Text = "";
                    btnLanguage.Hide();
                    btnRegion.Hide();
                    btnRepair.Hide();
                    // Lets browser_NewWindow catch links that would open a separate browser
                    // window.
                    browser.NewWindow += new CancelEventHandler(browser_NewWindow);
                    // A "restart_start" launch is the temporary copy started by RestartStart. It
                    // skips saving the designer layout and creating both popups, so m_LanguageForm
                    // and m_RegionForm stay null on that path.
                    if ("restart_start" != Program.LauncherStatus)
                    {
                        SaveLocationGUI();
                        m_InstallationType = GameInstallationRegistry.GetRegistryValue("Installation Type");
                        // When the registry has no installation type, a default is written. The
                        // value read here stays null for the rest of this run.
                        if (m_InstallationType == null)
                        {
                            GameInstallationRegistry.SetRegistryValue("Installation Type", "110101119");
                        }
                        // LanguageFormCreate applies the saved language, and that also calls
                        // LoadSkin. So the skin and the localized bitmaps are in place before the
                        // form is shown.
                        LanguageFormCreate();
                        RegionFormCreate();
                    }
                    else
                    {
                        m_InstallationType = GameInstallationRegistry.GetRegistryValue("Installation Type");
                        if (m_InstallationType == null)
                        {
                            GameInstallationRegistry.SetRegistryValue("Installation Type", "111108100");
                        }
                    }
                    WindowsFirewall.WhitelistGameAndVivoxService();
                    // Paints all drawing in WM_PAINT with double buffering, which stops the
                    // skinned window from flickering.
                    this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
                    // InitSysMenu reads Handle, so the native window is created here, inside the
                    // constructor.
                    InitSysMenu();
                }
                catch (System.Exception e)
                {
                    cLog.Warning(e.ToString());
                    m_bIsErrorInitialize = true;
                }
            }

            /// <summary>
            /// Replaces pop-up windows from the notes page. It reads the href of the element that
            /// has focus and hands http or https links to Help.ShowHelp, which opens them outside
            /// this control. Other schemes are dropped. If reading the link throws (no href, or not
            /// an absolute URI), e.Cancel is never set and the browser's own new-window handling
            /// goes ahead.
            /// </summary>
            private void browser_NewWindow(object sender, CancelEventArgs e)
            {
                try
                {
                    WebBrowser webBrowser = (WebBrowser)sender;
                    HtmlElement link = webBrowser.Document.ActiveElement;
                    Uri uri = new Uri(link.GetAttribute("href"));
                    if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                    {
                        Help.ShowHelp(webBrowser, uri.ToString());
                    }
                    e.Cancel = true;
                }
                catch (System.Exception ex)
                {
                    cLog.Warning(ex.ToString());
                }
            }

            /// <summary>
            /// Runs once after construction. Patcher.Init receives StatusMessageHandler as its
            /// callback, and every bar's maximum is 100 because the bars only ever show
            /// percentages. After a constructor failure it jumps straight to the "error" outcome of
            /// the launcher update. Otherwise it tidies leftovers according to
            /// Program.LauncherStatus and starts the launcher self-update.
            /// </summary>
            private void FormLoad(object sender, EventArgs e)
            {
                this.Hide();
                m_Patcher.Init(new InterfaceDelegate(StatusMessageHandler), cGlobals.GetParentDir());
                this.Text = "SHG Launcher";
                pbCurrent.Maximum     = 100;
                pbSkinCurrent.Maximum = 100;
                pbOverall.Maximum     = 100;
                pbSkinOverall.Maximum = 100;
                Show();
                if (m_bIsErrorInitialize)
                {
                    lblStatus.Text = "";
                    lblETA.Text    = "";
                    // Feeding "error" through the normal handler reuses StopPatchError, which
                    // disables Start and sets the PATCHERROR state.
                    GUIMessageHandler(etStatusCode.STATUS_PATCHER_UPDATE_COMPLETED, "error");
                    return;
                }
                switch (Program.LauncherStatus)
                {
                    // Inside the temporary copy the launcher's own files are still being replaced,
                    // so nothing is removed.
                    case "restart_start":
                        break;
                    // After a finished restart, the temporary executables are deleted and the
                    // empty directories the update left behind are pruned.
                    case "restart_done":
                        RemoveLauncherTempFile();
                        cGlobals.RemoveEmptyDirectories(cGlobals.GetParentDir(), cGlobals.aIgnoreEmptyDirectoriesList);
                        break;
                    default:
                        RemoveLauncherTempFile();
                        break;
                }
                GUIMessageHandler(etStatusCode.STATUS_PATCHER_UPDATE_START, "");
            }

            /// <summary>
            /// Deletes the temporary launcher and bug-report copies from the working directory.
            /// Each name is passed as a GetFiles search pattern, and every match is deleted. Any
            /// exception, including one from a null result of GetLauncherFileInfo, is only logged.
            /// </summary>
            internal void RemoveLauncherTempFile()
            {
                try
                {
                    if (File.Exists(Path.Combine(Directory.GetCurrentDirectory(), cGlobals.LAUNCHER_TEMP_FILE_NAME)))
                    {
                        FileInfo[] fi_arr = GetLauncherFileInfo(Directory.GetCurrentDirectory(), cGlobals.LAUNCHER_TEMP_FILE_NAME);
                        foreach (FileInfo fi in fi_arr)
                        {
                            cGlobals.DeleteFile(fi.FullName, true);
                        }
                    }
                    if (File.Exists(Path.Combine(Directory.GetCurrentDirectory(), cGlobals.BUG_REPORT_TEMP_FILE_NAME)))
                    {
                        FileInfo[] fi_arr = GetLauncherFileInfo(Directory.GetCurrentDirectory(), cGlobals.BUG_REPORT_TEMP_FILE_NAME);
                        foreach (FileInfo fi in fi_arr)
                        {
                            cGlobals.DeleteFile(fi.FullName, true);
                        }
                    }
                }
                catch (System.Exception e)
                {
                    cLog.Warning(e.ToString());
                }
            }
            /// <summary>
            /// Present only in DEBUG builds. It reveals the test button and wires it to
            /// btnTest_Click.
            /// </summary>
            [Conditional("DEBUG")]
            void InitializeComponentTestbutton1() 
            {
                try
                {
                    this.btnTestbutton1.Visible = true;
                    this.btnTestbutton1.Click += new System.EventHandler(this.btnTest_Click);
                }
                catch (System.Exception e)
                {
                    cLog.Warning(e.ToString());
                }
            }
            [Conditional("DEBUG")]
            void InitializeComponentTestLabel() 
            {
                try
                {
                    this.lblTest.Visible = true;
                }
                catch (System.Exception e)
                {
                    cLog.Warning(e.ToString());
                }
            }
            [Conditional("DEBUG")]
            public void SetNoThread() 
            {
                m_bIsNoThread = true; 
            }
            /// <summary>
            /// Records the designer positions of the eight skinnable buttons in cUISettings as
            /// LocationGUI. LoadSkin later places the buttons from SuitableLocation. Both Options
            /// entries take the same btnOptions location because one control shows either state.
            /// </summary>
            void SaveLocationGUI()
            {
                try
                {
                    cUISettings.cStaticResource.GetButton(cUISettings.etButtons.CloseWindow    ).LocationGUI = btnCloseWindow.Location;
                    cUISettings.cStaticResource.GetButton(cUISettings.etButtons.MinimiseWindow ).LocationGUI = btnMinimiseWindow.Location;
                    cUISettings.cStaticResource.GetButton(cUISettings.etButtons.OptionCollapse ).LocationGUI = btnOptions.Location          ;
                    cUISettings.cStaticResource.GetButton(cUISettings.etButtons.OptionExpanded ).LocationGUI = btnOptions.Location          ;
                    cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Language       ).LocationGUI = btnLanguage.Location         ;
                    cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Region         ).LocationGUI = btnRegion.Location         ;
                    cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Repair         ).LocationGUI = btnRepair.Location           ;
                    cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Start          ).LocationGUI = btnStart.Location            ;
                }
                catch (System.Exception e)
                {
                    cLog.Warning(e.ToString());
                }
            }
            /// <summary>
            /// Sets PATCHERROR first, so that FormClose does not report a mid-patch exit. It then
            /// leaves Start disabled with the error bitmap, turns off log reporting, prints the
            /// stats and logs strText as an error.
            /// </summary>
            void StopPatchError(string strText)
            {
                cGlobals.eLauncherProgressionState = etLauncherProgressionState.PATCHERROR;
                StopUpdating(false);
                cPatcherSettings.m_bLogReportEnabled = false;
                cStats.Print();
                cLog.Error(strText);
            }
            /// <summary>
            /// Writes PATCH_SUCCESS into the stats of the current downloader, keyed by its
            /// PatchDelimitName, and does nothing when there is none. Completion handlers first
            /// write "FALSE" and then overwrite it with "TRUE" only on their success branches, so
            /// the final value records the outcome.
            /// </summary>
            void StatsUpdatePatchSuccess(string sIsSuccess)
            {
                if (null != m_Patcher.CurrentDownloader)
                {
                    cStats.IDictionary<cStats.etOverall,string>.Update(cStats.etOverall.PATCH_SUCCESS,sIsSuccess,ref cStats.GetStats(m_Patcher.CurrentDownloader.PatchDelimitName).m_dicOverall);
                }
            }

            /// <summary>
            /// Runs one update phase, such as PatcherUpdate, ClientUpdate or BackgroundUpdate, with
            /// sMessage as its argument. Worker threads get en-US culture and UI culture, so number
            /// and date text they produce and parse does not depend on the user's locale. Each
            /// thread is added to m_lThreads for FormClose. A failure to start is only logged.
            /// </summary>
            void StartPatch(string sMessage,ParameterizedThreadStart fnUpdate)
            {
                try
                {
                    if (m_bIsNoThread)
                    {
                        fnUpdate(sMessage);
                    }
                    else
                    {
                        Thread t = new Thread(fnUpdate);
                        System.Globalization.CultureInfo enUSCulture = new System.Globalization.CultureInfo("en-US", true);
                        t.CurrentCulture   = enUSCulture;
                        t.CurrentUICulture = enUSCulture;
                        t.Start(sMessage);
                        m_lThreads.Add(t);
                    }
                }
				catch (System.Exception e)
                {
                    cLog.Warning(e.ToString());
                }
            }

		    /// <summary>
		    /// Always runs on the UI thread, either directly or through
		    /// InvokeHelperGUIMessageHandler. Completion codes carry their outcome in sMessage and
		    /// choose the next phase. Progress codes carry numbers that are parsed with int.Parse
		    /// or long.Parse. A parse failure or any other exception is logged, and the message is
		    /// dropped.
		    /// </summary>
		    void GUIMessageHandler(etStatusCode eStatusCode, string sMessage)
		    {
			    try
			    {
                    // Codes whose enum value is below STATUS_UPDATE are logged. STATUS_UPDATE
                    // itself, and every code declared after it, is not.
                    if (eStatusCode < etStatusCode.STATUS_UPDATE)
                    {
                        cLog.Write(eStatusCode.ToString() + " " + sMessage);
                    }
				    switch (eStatusCode)
				    {
					    case etStatusCode.STATUS_FATAL_ERROR:
                            cMessageBoxEx.Show("SHG Launcher " + cLocalizationTable.CannotContinueDueToTheFollowingError + ":" + "\n" + sMessage, cMessageBoxEx.etID_BUTTON_TYPE.OK, MessageBoxIcon.Error);
						    CloseApplication();
						    break;
					    // An empty sMessage is a normal start. "repair" comes from
					    // ClickedRepairButton and is carried through to the client update.
					    case etStatusCode.STATUS_PATCHER_UPDATE_START:
						    StartUpdating();
						    StartPatch(sMessage,m_Patcher.PatcherUpdate);
						    break;
					    // The outcome of the launcher self-update. "restart_start" means the
					    // launcher itself changed: a copy is started and this process closes.
					    // "repair" and "" go on to the client update with the same message. Any
					    // other value is treated as a failure.
					    case etStatusCode.STATUS_PATCHER_UPDATE_COMPLETED:
                            StatsUpdatePatchSuccess("FALSE");
						    switch (sMessage)
						    {
							    case "restart_start":
                                    StatsUpdatePatchSuccess("TRUE");
									cPatcherSettings.m_bLogReportEnabled = false;
	                                RestartStart();
						            CloseApplication();
								    break;
						        case "repair":
                                    GUIMessageHandler(etStatusCode.STATUS_CLIENT_UPDATE_START, "repair");
                                    StatsUpdatePatchSuccess("TRUE");
								    break;
						        case "":
                                    GUIMessageHandler(etStatusCode.STATUS_CLIENT_UPDATE_START, "");
                                    StatsUpdatePatchSuccess("TRUE");
								    break;
							    case "error":
                                    cLog.Warning("Launcher update failed");
                                    StopPatchError(lblStatus.Text);
							    break;
							    default:
                                    cLog.Warning("Launcher update but unknown ERROR message:" + sMessage);
								    StopPatchError(lblStatus.Text);
							    break;
						    }
						    break;
					    case etStatusCode.STATUS_CLIENT_UPDATE_START:
                            // Refuses to patch when the process is 32-bit and the OS major version
                            // is below 6. The application closes after the message.
                            if ((PatchUtility.Architecture.x86 == cOSInfo.GetProcessArchitectureEnum()) && 
                                (6 > cOSInfo.OSMajorVersion))
                            {
                                cMessageBoxEx.Show(cLocalizationTable.OperatingSystemUnsupported, cMessageBoxEx.etID_BUTTON_TYPE.OK, MessageBoxIcon.Error);
                                CloseApplication();
                            }
                            else
                            {
                                StartUpdating();
                                StartPatch(sMessage, m_Patcher.ClientUpdate);
                            }
						    break;
					    // The outcome of the client update. "reboot_now" closes at once.
					    // "reboot_later" stops with Start disabled. "repair" enables Start and
					    // moves to the background update. "request_repair" runs ClientUpdate again
					    // in repair mode. "" completes the bars and moves to the background
					    // update. "error" goes to StopPatchError.
					    case etStatusCode.STATUS_CLIENT_UPDATE_COMPLETED:
                            StatsUpdatePatchSuccess("FALSE");
						    switch (sMessage)
						    {
						        case "reboot_now":
						            CloseApplication();
						            break;
                                case "reboot_later":
                                    StopUpdating(false);
                                    StatsUpdatePatchSuccess("TRUE");
                                    cStats.Print();
						            break;                                
							    case "error":
							        cLog.Warning("Client update failed");
							        StopPatchError(lblStatus.Text);
							        break;
						        case "repair":
						            DrawCompleteProgressBar();
						            StopUpdating(true);
                                    StatsUpdatePatchSuccess("TRUE");
                                    cStats.Print();
						            GUIMessageHandler(etStatusCode.STATUS_BACKGROUND_UPDATE_START, "");
						            break;
						        case "request_repair":
						            DrawCompleteProgressBar();
                                    StatsUpdatePatchSuccess("TRUE");
						            StartUpdating();
                                    StartPatch("repair",m_Patcher.ClientUpdate);
						            break;
							    case "":
						            // No StopUpdating here, so Start stays hidden. The background
						            // phase calls StartUpdating again, and its completion calls
						            // StopUpdating(true).
						            DrawCompleteProgressBar();
						            GUIMessageHandler(etStatusCode.STATUS_BACKGROUND_UPDATE_START, "");
                                    StatsUpdatePatchSuccess("TRUE");
							        break;
							    default:
                                    cStats.Print();
                                    cLog.Error("known message:" + sMessage);
							        break;
						    }
						    break;
					    case etStatusCode.STATUS_BACKGROUND_UPDATE_START:
                            // m_bIsBGPatchStarted makes sure only the first request starts a
                            // background thread. Later requests break out before StartUpdating, so
                            // the UI is not changed either.
                            if (m_Patcher.m_bIsBGPatchStarted)
                            {
                                break;
                            }
                            StartUpdating();
						    {
						        m_Patcher.m_bIsBGPatchStarted = true;
						        StartPatch(sMessage, m_Patcher.BackgroundUpdate);
						        cGlobals.eApplicationState = etApplicationState.RUNNING;
						    }
						    break;
					    // The outcome of the background update. "exit" closes. "available" marks a
					    // pending background download, which ClientExited resumes. "downloaded"
					    // and "" finish normally. Any other text leaves the status as it is and
					    // logs it. Every case except "exit" re-enables Start first.
					    case etStatusCode.STATUS_BACKGROUND_UPDATE_COMPLETED:
                            StatsUpdatePatchSuccess("FALSE");
	                        if (sMessage == "exit")
	                        {
	                            CloseApplication();
	                        }
					        else
					        {
                                StopUpdating(true);
						        if (sMessage == "available")
						        {
                                    m_Patcher.IsBGDownloadAvailable = true;
                                    UpdateStatus(cLocalizationTable.Done + " <" + cLocalizationTable.BackgroundPatchAvailable + ">" + IsPatchServerOffline);
						        }
						        else if (sMessage == "downloaded")
						        {
						            DrawCompleteProgressBar();
						            UpdateStatus(cLocalizationTable.Done + " <" + cLocalizationTable.BackgroundPatchDownloadComplete + ">" + IsPatchServerOffline);
                                    StatsUpdatePatchSuccess("TRUE");
                                    cStats.Print();
						        }
						        else if (sMessage == "")
						        {
						            UpdateStatus(cLocalizationTable.Done + IsPatchServerOffline);
                                    StatsUpdatePatchSuccess("TRUE");
                                    cStats.Print();
						        }
						        else
						        {
                                    cStats.Print();
						            cLog.Warning(lblStatus.Text);
						            cLog.Warning("Background update failed");
						        }
					        }
						    break;
					    case etStatusCode.STATUS_UPDATE:
						    UpdateStatus(sMessage);
						    break;
					    case etStatusCode.TEST_LABEL_UPDATE:
						    UpdateTestLabel(sMessage);
						    break;
					    case etStatusCode.ETA_START:
						    // Enabling the timer makes ETATimer_Tick call UpdateETA repeatedly.
						    // m_ETAStart is the zero point of the elapsed time.
						    ETATimer.Enabled = true;
						    m_ETAStart       = DateTime.Now;
						    UpdateETA();
						    break;
					    case etStatusCode.ETA_STOP:
						    UpdateETA();
						    ETATimer.Enabled = false;
						    break;
					    case etStatusCode.ETA_SHOW:
						    // Only the word JOBS, in any letter case, switches the ETA to the jobs
						    // counter. Any other text selects byte totals.
						    m_bShowJobs = sMessage.ToUpper() == "JOBS";
						    lblETA.Visible = true;
						    break;
					    case etStatusCode.ETA_HIDE:
						    lblETA.Visible = false;
						    m_bShowJobs    = false;
						    break;
					    case etStatusCode.PROGRESS_RESET:
						    ResetProgress();
						    break;
					    case etStatusCode.PROGRESS_SHOW:
						    m_bShowProgress = true;
						    break;
					    case etStatusCode.PROGRESS_HIDE:
						    // The last values are pushed to the bars before m_bShowProgress is
						    // cleared, so the bars freeze at their final state rather than a stale
						    // one.
						    UpdateCurrentProgress();
						    UpdateOverallProgress();
						    m_bShowProgress = false;
						    break;
					    case etStatusCode.PROGRESS_CURRENT_SET_MAXIMUM:
						    m_CurrentProgress.Maximum = long.Parse(sMessage);
						    break;
					    // Forwards the growth of the current value to the overall tracker. Old 300
					    // and new 500 add 200 to overall. If the value dropped (a new item
					    // started), old 500 and new 100, the whole new value 100 is added.
					    case etStatusCode.PROGRESS_CURRENT_UPDATE_PERCENT:
						    {
							    long nProgressValueOld = m_CurrentProgress.Value;
							    m_CurrentProgress.UpdatePercent(int.Parse(sMessage));
							    long nProgressValue    = m_CurrentProgress.Value;
                                long nProgressAccumulatedValue = (nProgressValue < nProgressValueOld) ? nProgressValue : nProgressValue - nProgressValueOld;
                                GUIMessageHandler(etStatusCode.PROGRESS_OVERALL_UPDATE_ACCUMULATED,  nProgressAccumulatedValue.ToString());
						        break;
						    }
					    case etStatusCode.PROGRESS_CURRENT_UPDATE_PERCENT_BUT_NOT_UPDATE_OVERALL:
						    m_CurrentProgress.UpdatePercent(int.Parse(sMessage));
						    break;
					    // The same byte amount is added to both the current and the overall
					    // tracker.
					    case etStatusCode.PROGRESS_CURRENT_UPDATE_ACCUMULATED:
						    m_CurrentProgress.UpdateAccumulated(long.Parse(sMessage));
					        GUIMessageHandler (etStatusCode.PROGRESS_OVERALL_UPDATE_ACCUMULATED, sMessage);
						    break;
					    case etStatusCode.PROGRESS_OVERALL_SET_MAXIMUM:
						    m_OverallProgress.Maximum = long.Parse(sMessage);
						    break;
					    case etStatusCode.PROGRESS_OVERALL_UPDATE_PERCENT:
						    m_OverallProgress.UpdatePercent(int.Parse(sMessage));
						    break;
					    case etStatusCode.PROGRESS_OVERALL_UPDATE_ACCUMULATED:
						    m_OverallProgress.UpdateAccumulated(long.Parse(sMessage));
						    break;
					    case etStatusCode.PROGRESS_JOBS_SET_MAXIMUM:
						    m_JobsProgress.Maximum = long.Parse(sMessage);
						    break;
					    case etStatusCode.PROGRESS_JOBS_UPDATE:
						    m_JobsProgress.Update(long.Parse(sMessage));
						    break;
					    case etStatusCode.PROGRESS_JOBS_UPDATE_PERCENT:
						    m_JobsProgress.UpdatePercent (int.Parse(sMessage));
						    break;
					    case etStatusCode.PROGRESS_JOBS_UPDATE_ACCUMULATED:
						    m_JobsProgress.UpdateAccumulated(long.Parse(sMessage));
						    break;
					    // PROGRESS_OVERALL_UPDATE has no handler of its own and is logged as an
					    // error like any unknown code.
					    case etStatusCode.PROGRESS_OVERALL_UPDATE:
                        default:
                            cLog.Error("known message:" + sMessage);
                            break;
				    }
			    }
			    catch (System.Exception e)
			    {
				    cLog.Warning(e.ToString());
			    }
		    }

            /// <summary>
            /// From a worker thread, Invoke blocks that thread until the UI thread has handled the
            /// code, while BeginInvoke only queues it. On the UI thread the handler is called
            /// directly, so the order stays the same either way.
            /// </summary>
            void InvokeHelperGUIMessageHandler(Boolean bIsSynchronous, etStatusCode eStatusCode, String sMessage)
            {
                if (InvokeRequired) 
                {
                    if (bIsSynchronous)
                    {
                        Invoke(m_GUIMessageHandler, eStatusCode, sMessage);
                    }
                    else
                    {
                        BeginInvoke(m_GUIMessageHandler, eStatusCode, sMessage);
                    }
                }
                else
                {
                    m_GUIMessageHandler(eStatusCode, sMessage); 
                }
            }
            /// <summary>
            /// The callback given to the patcher. Once FormClose sets CLOSING, messages are dropped
            /// so that no further marshalling onto the closing form is attempted. Any exception
            /// from marshalling is rethrown to the calling worker as ApplicationExitException.
            /// </summary>
            internal void StatusMessageHandler(etStatusCode eStatusCode, string sMessage)
            {
                if (cGlobals.eApplicationState == etApplicationState.CLOSING)
                {
                    return;
                }
                try
                {
                    if (cUISettings.m_bSynchronous)
                    {
                        InvokeHelperGUIMessageHandler(true, eStatusCode, sMessage);
                    }
                    else
                    {
                        InvokeHelperGUIMessageHandler(false, eStatusCode, sMessage);

                    }
                }
                catch (System.Exception)
                {
                    throw new ApplicationExitException();
                }
            }
            
    		/// <summary>
    		/// Close raises FormClosing, and FormClose ends the process with Environment.Exit.
    		/// </summary>
    		private void CloseApplication()
            {
                this.Close();
            }
		
				    
		    /// <summary>
		    /// Reports the exit by progression state: LAUNCHEREXIT after patching completed,
		    /// nothing while the game is launching or after a patch error, and LAUNCHEREXITPATCHING
		    /// otherwise. It sets CLOSING before joining the workers, so StatusMessageHandler stops
		    /// marshalling to the UI thread that is about to block in Join.
		    /// </summary>
		    void FormClose(object sender, FormClosingEventArgs e)
		    {
			    if (cGlobals.eLauncherProgressionState == etLauncherProgressionState.PATCHINGCOMPLETE)
			    {
			        cDownloader.CommunicateWithGalleNex(etCommuncationCode.LAUNCHEREXIT);
				}
			    else if (cGlobals.eLauncherProgressionState != etLauncherProgressionState.LAUNCHINGGAME &&
			             cGlobals.eLauncherProgressionState != etLauncherProgressionState.PATCHERROR)
			    {
			        cDownloader.CommunicateWithGalleNex(etCommuncationCode.LAUNCHEREXITPATCHING);
			    }

				cGlobals.eApplicationState = etApplicationState.CLOSING;
			    OptionsButtonClear();
            
				
    		    Hide();
                SaveConfig();
    		    try
			    {
				    // Threads that have already finished get Abort and are skipped. A live thread
				    // gets THREAD_JOIN_TIME to finish and is aborted if it is still running after
				    // that.
				    m_lThreads.ForEach(t => 
				    {
					    if (!t.IsAlive)
                        {
                            cLog.Write("Terminating thread " + t.GetHashCode());
						    t.Abort();
                            return;
					    }
                        if(!t.Join(cGlobals.THREAD_JOIN_TIME))
                        {
                            cLog.Write("Terminating thread " + t.GetHashCode());
                            t.Abort();
                        }
				    });
                    cStats.Print();
                    
    				m_Patcher.Close();
			    }
			    catch (System.Exception ex)
			    {
				    cLog.Warning(ex.ToString());
			    }
			    finally
			    {
				    // Closing the log and releasing the single-instance mutex happen in finally,
				    // so they run even when shutting down the patcher throws.
				    cLog.Close();
                    Program.ReleaseMutex();
			    }
			    // Exits the process directly, so the remaining WinForms close handling never runs.
			    Environment.Exit(0);
		    }
		    
		    
		    /// <summary>
		    /// Keeps the label text below 65535 characters. A 70000-character message loses its
		    /// last 4465 characters, leaving 65535. A message of exactly 65535 characters passes
		    /// through unchanged, because Remove is then given a count of 0.
		    /// </summary>
		    void UpdateStatus(string sMessage)
		    {
				const int LENGTH_MAX = 65535;
				if (LENGTH_MAX <= sMessage.Length)
				{
					sMessage = sMessage.Remove(LENGTH_MAX,sMessage.Length-LENGTH_MAX);
				}
			    lblStatus.Text = sMessage; 
		    }
		    void UpdateTestLabel(string sMessage)
		    {
			    lblTest.Text = sMessage;
		    }

		    /// <summary>
		    /// Undoes what btnStart_Click did when it paused a background download. The state goes
		    /// back to RUNNING, the speed shows again, and m_StartBackgroundDownload is signalled.
		    /// </summary>
		    void StartBackgroundDownload()
		    {
				cGlobals.eApplicationState = etApplicationState.RUNNING;
				cGlobals.bIsNotDisplaySpeedRate = false;
				m_Patcher.m_StartBackgroundDownload.Set();
		    }

            /// <summary>
            /// Takes the new file from the "Launcher" folder under the download directory, or from
            /// the current directory when none is there, and copies it over sDestFileName. It makes
            /// up to 11 tries (0 to 10), and after each IOException kills the process holding the
            /// destination. Returns false when no source file is found or no copy succeeds.
            /// </summary>
            internal bool CreateTempFile(string sSourceFileName, string sDestFileName)
            {
                FileInfo[] fi_arr;
                try
                {
                    fi_arr = GetAppropriateNewLauncherFileInfo(sSourceFileName);
                    if (null == fi_arr)
                    {
                        return false;
                    }
                    if (0 == fi_arr.Length)
                    {
                        cLog.Warning("Skip: Can't find " + sSourceFileName);
                        return false;
                    }

                    foreach (FileInfo fi in fi_arr)
                    {
                        cGlobals.ClearAttribute(sDestFileName);
                        // The attempts run back to back with no pause in between. A successful
                        // copy returns at once, so a later match is tried only after all eleven
                        // attempts on an earlier one failed.
                        for (int i = 0; i <= 10; ++i)
                        {
                            try
                            {
                                fi.CopyTo(sDestFileName, true);
                                return true;
                            }
                            catch (IOException)
                            {
                                cGlobals.FindAndKillProcess(sDestFileName,true);
                            }

                        }
                    }
                    return false;
                }
                catch (System.Exception e)
                {
                    cLog.Warning(e.ToString());
                }
                return false;
            }
            /// <summary>
            /// Copies the launcher and the bug reporter to their temporary names, then starts the
            /// temporary launcher with "restart_start", this process id and an optional "user:"
            /// argument. The caller then closes this instance. The copy results are not checked, so
            /// StartProcess runs even if a copy returned false. The result is false only when
            /// something throws.
            /// </summary>
            bool RestartStart()
            {
                List<string> cmdline; 
                try
                {
                    cLog.Write("Restarting");
                    CreateTempFile(cGlobals.APPLICATION_FILE_NAME   , cGlobals.LAUNCHER_TEMP_FILE_NAME   );
                    CreateTempFile(cGlobals.BUG_REPORT_FILE_NAME    , cGlobals.BUG_REPORT_TEMP_FILE_NAME );

                    cmdline = new List<string>();
                    cmdline.Add("restart_start");
                    cmdline.Add("PID:" + System.Diagnostics.Process.GetCurrentProcess().Id.ToString());
					if (!string.IsNullOrEmpty(Program.ArcUsername))
					{
						cmdline.Add("user:" + Program.ArcUsername);
					}

					cGlobals.StartProcess(cGlobals.LAUNCHER_TEMP_FILE_NAME, cmdline.ToArray());
                }
                catch (System.Exception e)
                {
                    cLog.Warning(e.ToString());
                    return false;
                }
	            return true;
            }

            /// <summary>
            /// sLauncherFileName is used as a GetFiles search pattern. The result is an empty array
            /// when nothing matches, and null when the directory cannot be read, for example
            /// because it does not exist.
            /// </summary>
            public  System.IO.FileInfo[] GetLauncherFileInfo(string sDir,string sLauncherFileName)
            {
                System.IO.FileInfo[] fi_arr = null;
                try
                {
                    System.IO.DirectoryInfo di_originDir = new System.IO.DirectoryInfo(sDir);
                    fi_arr = di_originDir.GetFiles(sLauncherFileName);
                }
                catch (System.Exception e)
                {
                    cLog.Warning(e.ToString());
                }
                return fi_arr;
            }

            /// <summary>
            /// Looks first in the "Launcher" folder under the patcher's download directory. It
            /// falls back to the working directory only when that search returned an empty array. A
            /// null result, from an unreadable or missing folder, is passed on, and CreateTempFile
            /// treats it as no source.
            /// </summary>
            public System.IO.FileInfo[] GetAppropriateNewLauncherFileInfo(string sFileName)
            {
                System.IO.FileInfo[] fi_arr = null;
                try
                {
                    fi_arr = GetLauncherFileInfo(System.IO.Path.Combine(m_Patcher.m_dlPatcher.GetDownloadDirname(),"Launcher"),sFileName);
                    if ((null != fi_arr) && 
                        (0     == fi_arr.Length))
                    {
                        fi_arr = GetLauncherFileInfo(System.IO.Directory.GetCurrentDirectory(), sFileName);
                    }
                }
                catch (System.Exception e)
                {
                    cLog.Warning(e.ToString());
                }
                return fi_arr;
            }

            /// <summary>
            /// While a phase runs, the progress image takes the Start button's place (LoadSkin put
            /// it at the same location). Start is hidden and disabled, and Repair is disabled, so
            /// its skin switches to the disabled bitmap.
            /// </summary>
            void StartUpdating()
            {
                picUpdating.Visible = true;
                btnStart.Visible    = false;
			    btnStart.Enabled    = false;
			    btnRepair.Enabled   = false;
                btnRepairSkinControl(cButtons.etEvent.Default);
            }

            /// <summary>
            /// bResult decides whether Start can be clicked. Repair is always re-enabled. Start
            /// gets its normal bitmap when enabled, or the error bitmap when that bitmap exists.
            /// </summary>
            void StopUpdating(bool bResult)
            {
                picUpdating.Visible = false;
                btnStart.Visible    = true;
			    btnStart.Enabled    = bResult;
                btnRepair.Enabled   = true;
			    btnRepairSkinControl(cButtons.etEvent.Default);
			    if (btnStart.Enabled)
				{
                	SkinControl(btnStart, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Start).GetBitmap(cButtons.etEvent.Default));
				}
			    else
				{
				    if (m_bmpErrorStartButton != null)
				    {
				        SkinControl(btnStart, m_bmpErrorStartButton);
				    }
				}
            }
			
            /// <summary>
            /// Wraps any non-negative index into the ring: 99 stays 99, 100 becomes 0 and 205
            /// becomes 5.
            /// </summary>
            int GetAveSpeedCircularQueueIndex(int nIndex)
			{
				return nIndex % m_nlistSpeedMax;
			}
			/// <summary>
			/// Zero entries count as empty everywhere in the averaging, so clearing makes the
			/// average start from fresh samples.
			/// </summary>
			void ClearSpeedRates()
			{
				try
				{
					for (int i = 0; i < m_arraySpeed.Length; i++)
					{
						m_arraySpeed[i] = 0;
					}
				}
				catch (System.Exception e)
				{
					cLog.Warning(e.ToString());
				}
			}

		    /// <summary>
		    /// The slot index advances even for NaN or infinite samples, so such a sample leaves
		    /// the old value in its slot. Starting from index 99, the next call writes slot 0.
		    /// </summary>
		    void SetAveSpeed(double fSpeed)
		    {
                m_nIndexSpeed = GetAveSpeedCircularQueueIndex(++m_nIndexSpeed);
				if (Double.IsNaN(fSpeed))
				{
					return;
				}
				if (Double.IsInfinity(fSpeed))
				{
					return;
				}
				m_arraySpeed[m_nIndexSpeed] = fSpeed;
		    }
            /// <summary>
            /// Sorts the samples in ascending order, so zero slots move to the front. The write
            /// index goes back to -1, so the next sample overwrites slot 0.
            /// </summary>
            void ArrangeSpeedRateHistory()
			{
				Array.Sort(m_arraySpeed);
				m_nIndexSpeed = -1;
			}
			/// <summary>
			/// Zeroes the lowest and the highest positive samples. The count per end is a quarter
			/// of the positive samples, capped at 16. The only caller passes at least 70 (70/4
			/// gives 17), so it always removes 16 from each end. For example, with 80 positives
			/// after 20 zeros, slots 20–35 and 84–99 are cleared.
			/// </summary>
			void RemovePeakSpeed(double fCountTotalIndex)
			{
				const int REMOVE_COUNT_MAX					  = 16;

				int nRemoveCountPeak = 0;
				if (0 < fCountTotalIndex)
				{
					nRemoveCountPeak = (int)(fCountTotalIndex / 4.0 );
					if (REMOVE_COUNT_MAX < nRemoveCountPeak)
					{
						nRemoveCountPeak = REMOVE_COUNT_MAX;
					}
				}

				ArrangeSpeedRateHistory();

				int nIndexFirstOneSpeed = 0;
				for (int i = 0; i < m_arraySpeed.Length; i++)
				{
					if (0 < m_arraySpeed[i])
					{
						nIndexFirstOneSpeed = i;
						break;
					}
				}

				for (int n = 0; n < nRemoveCountPeak; n++)
				{
					int nIndexLowSpeedIndex = GetAveSpeedCircularQueueIndex(Math.Abs(nIndexFirstOneSpeed + n));
					int nIndexPeakSpeedIndex = GetAveSpeedCircularQueueIndex(Math.Abs(m_arraySpeed.Length - 1 - n));

					m_arraySpeed[nIndexLowSpeedIndex] = 0;
					m_arraySpeed[nIndexPeakSpeedIndex] = 0;
				}
			}
		    /// <summary>
		    /// Returns 0 until at least 70 positive samples exist, and UpdateETA then shows
		    /// Unknown. On first reaching 70 it trims the extremes once. From then on it returns
		    /// the plain mean of every positive, finite sample in the ring.
		    /// </summary>
		    double CalculateAveSpeed()
			{
			    const int REMOVE_THRESHOLD_COUNT = 70;

			    double fTotalSpeed = 0;
			    double fCountTotalIndex = 0;
			    for (int i = 0; i < m_arraySpeed.Length; i++)
			    {
				    if (0 >= m_arraySpeed[i])
				    {
					    continue;
				    }
				    fCountTotalIndex = fCountTotalIndex + 1;
			    }

			    int nRemoveCount = REMOVE_THRESHOLD_COUNT;
			    if (false == bIsStabilizedGatheredSpeedRate)
			    {
				    if (nRemoveCount > fCountTotalIndex)
				    {
					    return 0;
				    }
				    RemovePeakSpeed(fCountTotalIndex);
				    bIsStabilizedGatheredSpeedRate = true;
			    }
				
			    double fValidCountTotal = 0;
			    for (int i = 0; i < m_arraySpeed.Length; i++)
			    {
				    double fSpeed = m_arraySpeed[i];
				    // 음수나 나누기 0 하면 값 망가짐... 고로 skip 하자
				    if (0 >= fSpeed)
				    {
					    continue;
				    }
				    if (Double.IsNaN(fSpeed))
				    {
					    continue;
				    }
				    if (Double.IsInfinity(fSpeed))
				    {
					    continue;
				    }

				    fTotalSpeed = fTotalSpeed + fSpeed;
				    if (0 < fSpeed)
				    {
					    fValidCountTotal = fValidCountTotal + 1;
				    }
			    }
			    if (0 >= fValidCountTotal)
			    {
				    return 0;
			    }

			    return (fTotalSpeed / fValidCountTotal);
			}
				
			/// <summary>
			/// The value is jobs done while jobs are shown, otherwise overall bytes. Its unit
			/// matches GetProgressMax and GetProgressValueStringFormat.
			/// </summary>
			long GetProgressValue()
			{
				if (m_bShowJobs)
				{
					return m_JobsProgress.Value;
				}
				return m_OverallProgress.Value;
			}
			string GetProgressValueStringFormat(long nProgressValue)
			{
				if (m_bShowJobs)
				{
					return nProgressValue.ToString();
				}
				return cGlobals.FormatSizeValue(nProgressValue);
			}
			long GetProgressMax()
			{
				if (m_bShowJobs)
				{
					return m_JobsProgress.Maximum;
				}
				return m_OverallProgress.Maximum;
			}
		    /// <summary>
		    /// While the active tracker reports this flag, the value/maximum/percent text is left
		    /// out of the ETA label.
		    /// </summary>
		    bool IsProgressNoValue100Percent()
		    {
			    if (m_bShowJobs)
			    {
				    return m_JobsProgress.m_bIs100PercentButNoValue;
			    }
			    return m_OverallProgress.m_bIs100PercentButNoValue;
		    }
            /// <summary>
            /// Refreshes both bars, then composes the ETA label. Each call also adds one speed
            /// sample, the cumulative rate value ÷ elapsed seconds, unless the speed display is
            /// off. With the timer's default 100 ms interval, the 70 samples needed for an ETA take
            /// about seven seconds.
            /// </summary>
            void UpdateETA()
            {
	            UpdateCurrentProgress();
				UpdateOverallProgress();
	            // Guards against a negative elapsed time, for example when the system clock was
	            // set back. Elapsed is then zero, and the sample rate below becomes infinite and
	            // is discarded by SetAveSpeed.
	            if ( DateTime.Now.Ticks - m_ETAStart.Ticks >= 0)
                {
                    m_tElapsed = new TimeSpan(DateTime.Now.Ticks - m_ETAStart.Ticks);
                }
                else
                {
                    m_tElapsed = new TimeSpan(); 
                }
				
				long uValueRemaining = GetProgressMax() - GetProgressValue();

				TimeSpan ETA = new TimeSpan(0,0,0,0);
				if (cGlobals.bIsNotDisplaySpeedRate == false)
				{
					SetAveSpeed(GetProgressValue() / m_tElapsed.TotalSeconds);	
				}				
				double fCurAveSpeed = CalculateAveSpeed();
				// 음수나 나누기 0 하면 값 망가짐...		
				if (0 < fCurAveSpeed)
				{				    
				    // Remaining ÷ average rate gives seconds. For example, 60,000,000 bytes left
				    // at 500,000 bytes/s gives 120 s, shown as 2 minutes.
				    ETA = new TimeSpan(0, 0, (int)(uValueRemaining / fCurAveSpeed));
				}

				// Drops the fractional seconds from the TimeSpan text, so "00:01:05.1234567"
				// becomes "00:01:05".
				string sElapsedTime = m_tElapsed.ToString();
				if(sElapsedTime.IndexOf('.') >= 0)
					sElapsedTime = sElapsedTime.Substring(0,sElapsedTime.IndexOf('.'));

				// Later assignments override earlier ones, so the shortest matching range wins.
				// 200 s gives "3 Minutes" (3.33 rounded by "#"). 90 s gives "1 Minute". 45 s gives
				// "< 1 Minute". 0 gives Unknown, and nothing left to do gives "0". More than a day
				// gives "> n Days".
				string sETATime = ETA.TotalMinutes.ToString("#") + " " + cLocalizationTable.Minutes;
                if(ETA.Days > 0)
					sETATime = "> " + ETA.Days.ToString() +  " " + cLocalizationTable.Days;
                if(ETA.TotalSeconds < 120)
					sETATime = Math.Floor(ETA.TotalMinutes).ToString("#") + " " + cLocalizationTable.Minute;
				if(ETA.TotalSeconds < 60)
					sETATime = "< 1 " + cLocalizationTable.Minute;
                
                if (ETA.TotalSeconds <= 0)
                {
                    sETATime = cLocalizationTable.Unknown;
                }

                if (0 == uValueRemaining)
                {
                    sETATime = "0";
                }
                string sPercent = "";
				// The progress counts appear only when a maximum is set and the tracker is not
				// flagged as 100% without a value. The speed is appended only after those counts.
				if (0 < GetProgressMax() && !IsProgressNoValue100Percent())
				{
					sPercent = String.Format(":{0}/{1} {2}   {3}", 
											GetProgressValueStringFormat(GetProgressValue()),
											GetProgressValueStringFormat(GetProgressMax()),
											GetPercentageFormat(),
											ShowAveSpeedRate());
				}

    	        lblETA.Text = String.Format("{0}:{1}   {2}:{3}   {4}{5}",
									      cLocalizationTable.Time,
									      sElapsedTime,
									      cLocalizationTable.Remaining,
									      sETATime,
									      cLocalizationTable.Complete,
									      sPercent);
			}
            /// <summary>
            /// Shows the cumulative rate, value ÷ elapsed, and not the trimmed average that the ETA
            /// uses. It returns empty when the rate is NaN or infinite (elapsed zero), when nothing
            /// remains, or while the speed display is off.
            /// </summary>
            string ShowAveSpeedRate()
            {
	            try
	            {
				    double fCurAveSpeedIndex = GetProgressValue()/ m_tElapsed.TotalSeconds;
				    if (Double.IsInfinity(fCurAveSpeedIndex) || 
                        Double.IsNaN(fCurAveSpeedIndex))
				    {
					    return "";
				    }
				    if (0 == (GetProgressMax()-GetProgressValue()))
				    {
					    return "";
				    }
				    if ((false == cGlobals.bIsNotDisplaySpeedRate) && 
					    (0 < fCurAveSpeedIndex))
				    {
					    return cLocalizationTable.Speed + ":" + cGlobals.FormatSpeedValue(fCurAveSpeedIndex);
				    }
			    }
			    catch (System.Exception e)
			    {
				    cLog.Warning(e.ToString());
			    }
			    return "";
	        }
            /// <summary>
            /// Clears all three trackers and sets all four bars to 0, skinned and stock alike, so
            /// the hidden bar does not keep an old value.
            /// </summary>
            void ResetProgress()
            {
                m_CurrentProgress.Reset();
                m_OverallProgress.Reset();
                m_JobsProgress.Reset();

                pbSkinCurrent.Value = 0;
                pbCurrent.Value     = 0;
                pbSkinOverall.Value = 0;
                pbOverall.Value     = 0;
            }
            /// <summary>
            /// Writes only to the bar chosen by m_bSkinPBCurrent, and does nothing while
            /// m_bShowProgress is false.
            /// </summary>
            void UpdateCurrentProgress()
            {
                if (!m_bShowProgress)
                {
                    return;
                }
                if (m_bSkinPBCurrent)
                {
                    pbSkinCurrent.Value = m_CurrentProgress.Percent();
                }
                else
                {
                    pbCurrent.Value = m_CurrentProgress.Percent();
                }
            }
            /// <summary>
            /// The overall bar shows the jobs percentage instead of the byte percentage while
            /// m_bShowJobs is set.
            /// </summary>
            void UpdateOverallProgress()
            {
                if (!m_bShowProgress)
                {
                    return;
                }

                int nPercent = GetPercentageValue();

                if (m_bSkinPBOverall)
                {
                    pbSkinOverall.Value = nPercent;
                }
                else
                {
                    pbOverall.Value = nPercent;
                }
            }
            int GetPercentageValue()
            {
                if (m_bShowJobs)
                {
                    return m_JobsProgress.Percent();
                }
                return m_OverallProgress.Percent();
            }
            /// <summary>
            /// Checks the overall byte value even while jobs are shown, so no percentage appears
            /// until some bytes have been counted.
            /// </summary>
            string GetPercentageFormat()
            {
                if (0 == m_OverallProgress.Value)
                {
                    return "";
                }

                return "(" + GetPercentageValue() + "%)";
            }
            /// <summary>
            /// Called from the constructor before InitializeComponent. The patcher settings object
            /// is created, the configuration XML is loaded, the localization table is initialized,
            /// and then the language file is loaded with English as the fallback.
            /// </summary>
            void InitSettings()
            {
                try
                {
                    m_PatcherSettings = new cPatcherSettings();
                    LoadConfig();
                    cLocalizationTable.Initialize();
                    cLocalization.FileLoad("Localization", "English", cPatcherSettings.Language.ToString());
                }
                catch (System.Exception e)
                {
                    cLog.Warning(e.ToString());
                }
            }

            /// <summary>
            /// Each dictionary maps an XML section name to the loader that parses it. The
            /// environment file is read first, with the PatchURL fallback applied. The same
            /// dictionary is then cleared and reused to read the Settings and LanguageMappingTable
            /// sections of the settings file.
            /// </summary>
            public static void LoadConfig()
            {
                try
                {
                    Dictionary<string, cGlobals.sFunctor> mArgumentListForLoadEnvironment = new Dictionary<string, cGlobals.sFunctor>(2);
                    mArgumentListForLoadEnvironment["EnvironmentSettings"] = new cGlobals.sFunctor(cPatcherSettings.LoadEnvironment);
                    cGlobals.LoadXml(cGlobals.PATCHER_ENVIRONMENT_SETTINGS, ref mArgumentListForLoadEnvironment);
                    LoadConfig_BackCompatibility_PatchURL(ref mArgumentListForLoadEnvironment);
                    mArgumentListForLoadEnvironment.Clear();
                    mArgumentListForLoadEnvironment["Settings"] = new cGlobals.sFunctor(cPatcherSettings.Load);
                    mArgumentListForLoadEnvironment["LanguageMappingTable"] = new cGlobals.sFunctor(cPatcherSettings.LoadLanguageMappingTable);
                    cGlobals.LoadXml(cGlobals.PATCHER_SETTINGS, ref mArgumentListForLoadEnvironment);
                }
                catch (System.Exception e)
                {
                    cLog.Warning(e.ToString());
                }
            }
            /// <summary>
            /// When the environment file gives no PatchURL, the Settings section of the settings
            /// file is parsed with LoadEnvironment instead. If PatchURL is still empty, both
            /// culture branches set the same built-in patch and notes addresses.
            /// </summary>
            static void LoadConfig_BackCompatibility_PatchURL(ref Dictionary<string, cGlobals.sFunctor> listXmlSubNames)
            {
                if ("" == cPatcherSettings.PatchURL)
                {
                    listXmlSubNames.Clear();
                    cLog.Write(string.Format("Can't find PatchURL {0}, but load from {1}", cGlobals.PATCHER_ENVIRONMENT_SETTINGS, cGlobals.PATCHER_SETTINGS));
                    listXmlSubNames["Settings"] = new cGlobals.sFunctor(cPatcherSettings.LoadEnvironment);
                    cGlobals.LoadXml(cGlobals.PATCHER_SETTINGS, ref listXmlSubNames);
                }
                if ("" == cPatcherSettings.PatchURL)
                {
                    if ("en-US" == cGlobals.SystemCultureInfo.Name)
                    {
                        cPatcherSettings.PatchURL = "http://patch.game.example/Patches.xml";
                        cPatcherSettings.NotesURL = "http://notes.game.example/launcher";
                        cLog.Write(string.Format("Failed to load from {0} but will use PatchURL:{1}, NotesURL:{2}", cGlobals.PATCHER_SETTINGS, cPatcherSettings.PatchURL, cPatcherSettings.NotesURL));
                    }
                    else
                    {
                        cPatcherSettings.PatchURL = "http://patch.game.example/Patches.xml";
                        cPatcherSettings.NotesURL = "http://notes.game.example/launcher";
						cLog.Write(string.Format("Failed to load from {0} but will use PatchURL:{1}, NotesURL:{2}", cGlobals.PATCHER_SETTINGS, cPatcherSettings.PatchURL, cPatcherSettings.NotesURL));
                    }
                }
            }
            void SaveConfig()
            { 
            }
            /// <summary>
            /// Applies the current language's skin. It loads the button bitmaps, the window shape,
            /// positions, fonts, the progress image, the bar bitmaps and the tooltips. A missing
            /// bitmap leaves that control as it was. An exception stops the rest of the skin, but
            /// the failure is only logged.
            /// </summary>
            public void LoadSkin()
            {
                try
                {
                    cLog.Write("Load skin " + cGlobals.APPLICATION_DIRECTORY + System.IO.Path.DirectorySeparatorChar + "Localization" + System.IO.Path.DirectorySeparatorChar + cPatcherSettings.Language);
				    // Takes the first eight cUISettings.etButtons values in declaration order. If
				    // the enum had fewer, GetValue would throw and the rest of the skin would be
				    // skipped.
				    System.Array btn_arr = Enum.GetValues(typeof(cUISettings.etButtons));
                    const int BUTTON_TOTAL = 8;
				    for (int i = 0; i < BUTTON_TOTAL; ++i)
				    {
						cUISettings.cStaticResource.GetButton(((cUISettings.etButtons)btn_arr.GetValue(i))).LoadBitmaps();
				    }
				    m_bmpErrorStartButton   = LoadBitmap(cUISettings.m_sStartButtonError);
				    m_bmpDisableRepairButton= LoadBitmap(cUISettings.m_sDisableRepairButton);
				    m_bmpDisableRegionButton = LoadBitmap(cUISettings.m_sDisableRegionButton);
				    // The window bitmap gives the form its shape through
				    // cBitmapSkin.CreateControlRegion. Without it, the form keeps its plain
				    // rectangle.
				    Bitmap image = LoadBitmap(cUISettings.m_sWindow);
				    if (image != null)
				    {
					    SkinControl(this, image);
				    }
				    // Centers the window on the primary screen only when it sits at or above/left
				    // of zero. On a 1080-pixel-high screen, a 476-pixel-high form gets Top = 302.
				    if (Top<=0)
				    {
					    Top  = (Screen.PrimaryScreen.Bounds.Height - this.Height) / 2;
				    }
				    if (Left<=0)
				    {
					    Left = (Screen.PrimaryScreen.Bounds.Width  - this.Width) / 2;
				    }
				    btnCloseWindow.Location     = cUISettings.cStaticResource.GetButton(cUISettings.etButtons.CloseWindow    ).SuitableLocation;
				    btnMinimiseWindow.Location  = cUISettings.cStaticResource.GetButton(cUISettings.etButtons.MinimiseWindow ).SuitableLocation;
				    btnOptions.Location         = cUISettings.cStaticResource.GetButton(cUISettings.etButtons.OptionCollapse ).SuitableLocation;
				    btnRepair.Location          = cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Repair         ).SuitableLocation;
				    btnLanguage.Location        = cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Language       ).SuitableLocation;
				    btnRegion.Location          = cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Region         ).SuitableLocation;
				    btnStart.Location           = cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Start          ).SuitableLocation;

				    SkinControl(btnCloseWindow   ,cUISettings.cStaticResource.GetButton(cUISettings.etButtons.CloseWindow    ).GetBitmap(cButtons.etEvent.Default));
				    SkinControl(btnMinimiseWindow,cUISettings.cStaticResource.GetButton(cUISettings.etButtons.MinimiseWindow ).GetBitmap(cButtons.etEvent.Default));
				    // The Options bitmap has to match the expanded or collapsed state, because a
				    // language change can reload the skin while the options are open.
				    if (bOptionsAreExpanded)
				    {
					    SkinControl(btnOptions       , cUISettings.cStaticResource.GetButton(cUISettings.etButtons.OptionExpanded, cButtons.etEvent.Default));
				    }
				    else
				    {
					    SkinControl(btnOptions       , cUISettings.cStaticResource.GetButton(cUISettings.etButtons.OptionCollapse, cButtons.etEvent.Default));
				    }
				    btnRepairSkinControl(cButtons.etEvent.Default);
				    SkinControl(btnLanguage      , cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Language       ).GetBitmap(cButtons.etEvent.Default));
				    SkinControl(btnRegion, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Region).GetBitmap(cButtons.etEvent.Default));
				    // A disabled Start keeps the error bitmap, so reloading the skin does not make
				    // a failed launcher look ready.
				    if (btnStart.Enabled)
				    {
                	    SkinControl(btnStart, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Start).GetBitmap(cButtons.etEvent.Default));
				    }
				    else
				    {
				        if (m_bmpErrorStartButton != null)
				        {
				            SkinControl(btnStart, m_bmpErrorStartButton);
				        }
				    }

				    lblStatus.ForeColor = cUISettings.m_cStatusColor;
				    FontStyle fsStatus = FontStyle.Regular;
				    if (cUISettings.m_bStatusFontBold)
				    {
					    fsStatus = fsStatus | FontStyle.Bold;
				    }
				    if (cUISettings.m_bStatusFontItalic)
				    {
					    fsStatus = fsStatus | FontStyle.Italic;
				    }
				    lblStatus.Font = new Font(cUISettings.m_sStatusFont, cUISettings.m_nStatusFontSize, 
                                        fsStatus);

				    lblETA.ForeColor = cUISettings.m_cETAColor;
				    FontStyle fsETA = FontStyle.Regular;
				    if (cUISettings.m_bETAFontBold)
				    {
					    fsETA = fsETA | FontStyle.Bold;
				    }
				    if (cUISettings.m_bETAFontItalic)
				    {
					    fsETA = fsETA | FontStyle.Italic;
				    }
				    lblETA.Font = new Font(cUISettings.m_sETAFont, cUISettings.m_nETAFontSize, 
                                        fsETA);
                    // The progress image is sized to its picture and placed over the Start button,
                    // which StartUpdating hides while a phase runs.
                    picUpdating.Image = LoadImage(cUISettings.m_sUpdatingImage);
				    if (picUpdating.Image != null)
				    {
					    picUpdating.Width = picUpdating.Image.Width;
					    picUpdating.Height = picUpdating.Image.Height;
					    picUpdating.Location = btnStart.Location;
				    }
				
				    // Manage progress.
	    			
				    Bitmap bmpCurrentEmpty = LoadBitmap(cUISettings.m_sCurrentProgressEmpty);
				    Bitmap bmpCurrentFull  = LoadBitmap(cUISettings.m_sCurrentProgressFull);
				    if (bmpCurrentEmpty != null && bmpCurrentFull != null)
				    {
					    pbSkinCurrent.Set(bmpCurrentEmpty, bmpCurrentFull);
					    m_bSkinPBCurrent = true;
					    pbSkinCurrent.Visible = true;
					    pbCurrent.Visible     = false;
				    }
				    else
				    {
					    pbSkinCurrent.Visible = false;
					    pbCurrent.Visible     = true;
				    }

				    Bitmap bmpOverallEmpty = LoadBitmap(cUISettings.m_sOverallProgressEmpty);
				    Bitmap bmpOverallFull  = LoadBitmap(cUISettings.m_sOverallProgressFull);
				    if (bmpOverallEmpty != null && bmpOverallFull != null)
				    {
					    pbSkinOverall.Set(bmpOverallEmpty, bmpOverallFull);
					    m_bSkinPBOverall = true;
					    pbSkinOverall.Visible = true;
					    pbOverall.Visible     = false;
				    }
				    else
				    {
					    pbSkinOverall.Visible = false;
					    pbOverall.Visible     = true;
				    }
				    ttbtnOptions   .SetToolTip(btnOptions   , cLocalizationTable.ToolTipOption  );
				    ttbtnLanguage  .SetToolTip(btnLanguage  , cLocalizationTable.ToolTipLanguage);
				    ttbtnRegion    .SetToolTip(btnRegion    , "Select Region"                   );  
				    ttbtnRepair    .SetToolTip(btnRepair    , cLocalizationTable.ToolTipRepair   );
                }
			    catch (System.Exception e)
                {
                    cLog.Warning(e.ToString());
                }
            }

            /// <summary>
            /// Returns null, with a log entry, when the file cannot be decoded as a bitmap.
            /// </summary>
            private static Bitmap LoadBitmapFromFile(string sRelativePath)
            {
	            try
	            {
		            return new Bitmap(sRelativePath);
	            }
			    catch (System.Exception e)
				{
					cLog.Warning(e.ToString());
				}
	            return null;
            }
            public static string GetRelativeLanguagePath()
            {
                return cGlobals.APPLICATION_DIRECTORY 
                    + System.IO.Path.DirectorySeparatorChar
                    + "Localization"
                    + System.IO.Path.DirectorySeparatorChar
                    + cPatcherSettings.Language;  
            }
            /// <summary>
            /// Tries the file in the current language folder first, then the English folder. With
            /// Language "French" and "btn.png", that is
            /// APPLICATION_DIRECTORY/Localization/French/btn.png, then …/English/btn.png. The
            /// warning names the language path when both are missing.
            /// </summary>
            public static Bitmap LoadBitmap(string sFilename)
            {
                string sRelativePath = GetRelativeLanguagePath()
                                     + System.IO.Path.DirectorySeparatorChar
		                             + sFilename;
                if (File.Exists(sRelativePath))
                {
                    return LoadBitmapFromFile(sRelativePath);
                }
                else
                {
					string sRelativePathDefault = cGlobals.APPLICATION_DIRECTORY
					                            + System.IO.Path.DirectorySeparatorChar
					                            + "Localization"
					                            + System.IO.Path.DirectorySeparatorChar
                                                + "English"
               		                            + System.IO.Path.DirectorySeparatorChar
					                            + sFilename;
					if (File.Exists(sRelativePathDefault))
					{
                		return LoadBitmapFromFile(sRelativePathDefault);
					}
                }
				cLog.Warning(sRelativePath + " not found");
                return null;
            }
            private Image LoadImageFromFile(string sRelativePath)
            {
	            try
	            {
                    return Image.FromFile(sRelativePath);
	            }
			    catch (System.Exception e)
				{
					cLog.Warning(e.ToString());
				}
	            return null; 
            }
            /// <summary>
            /// Follows the same language-then-English lookup as LoadBitmap, but returns an Image
            /// from Image.FromFile.
            /// </summary>
            private Image LoadImage(string sFilename)
            {
	            string sRelativePath = cGlobals.APPLICATION_DIRECTORY 
								     + System.IO.Path.DirectorySeparatorChar
								     + "Localization"
								     + System.IO.Path.DirectorySeparatorChar
								     + cPatcherSettings.Language
								     + System.IO.Path.DirectorySeparatorChar
								     + sFilename;

	            if (File.Exists(sRelativePath))
	            {
		            return LoadImageFromFile(sRelativePath);
	            }
	            else
	            {
		            string sRelativePathDefault = cGlobals.APPLICATION_DIRECTORY 
									            + System.IO.Path.DirectorySeparatorChar
									            + "Localization"
                                                + System.IO.Path.DirectorySeparatorChar
                                                + "English"
                                                + System.IO.Path.DirectorySeparatorChar
									            + sFilename;
					if (File.Exists(sRelativePathDefault))
					{
		                return LoadImageFromFile(sRelativePathDefault);
					}
	            }
				cLog.Warning(sRelativePath + " not found");
	            return null; 
            }
            /// <summary>
            /// A null bitmap is ignored, so a control whose file is missing keeps its current look.
            /// </summary>
            private void SkinControl(Control ctl, Bitmap bmp)
            {
	            if (bmp != null)
	            {
		            cBitmapSkin.CreateControlRegion(ctl, bmp);
	            }
            }
            private void MinimizeWindow()
            {
                WindowState = FormWindowState.Minimized;
            }
        #endregion

        #region ===============================================================
		#region "Get rid of PC title bar"
            /// <summary>
            /// Replaces the whole window style rather than adding flags, so the window has no
            /// caption, border or resizing frame. Moving is done by the form's own mouse handlers.
            /// </summary>
            protected override CreateParams CreateParams
            {
                get
                {
                    CreateParams cp = base.CreateParams;
                    cp.Style = 0x02000000 | 0x00080000 | 0x00020000; // WS_CLIPCHILDREN | WS_SYSMENU | WS_MINIMIZEBOX
                    cp.ClassStyle = 0x0008; // CS_DBLCLKS

                    return cp;
                }
            }
            #endregion
            /// <summary>
            /// The new location is the cursor's screen position minus the press offset. Pressed at
            /// client (100,10), with the cursor now at screen (600,310), the window moves to
            /// (500,300).
            /// </summary>
            private void frmMain_MouseMove(object sender, MouseEventArgs e)
            {
                if (m_bDrag)
                {
                    Point tmpPoint = new Point(e.X, e.Y);
                    tmpPoint = this.PointToScreen(tmpPoint);
                    Location = new Point(tmpPoint.X - m_StartPoint.X, tmpPoint.Y - m_StartPoint.Y);
                }
            }

            /// <summary>
            /// Any mouse button pressed on the form's bare surface starts a drag. Presses on child
            /// controls go to those controls instead.
            /// </summary>
            private void frmMain_MouseDown(object sender, MouseEventArgs e)
            {
                m_bDrag = true;
                m_StartPoint = new Point(e.X, e.Y);
            }

            private void frmMain_MouseUp(object sender, MouseEventArgs e)
            {
                m_bDrag = false;
            }
            /// <summary>
            /// Keeps both popups attached to their buttons while the window is dragged.
            /// </summary>
            private void frmMain_Move(object sender, EventArgs e)
            {
                LanguageFormSetLocation();
                RegionFormSetLocation();
            }
            private void cMain_Shown(object sender, EventArgs e)
            {
                frmMain_Move(sender, EventArgs.Empty);
            }
            /// <summary>
            /// Because the Process has no SynchronizingObject, this runs on a thread-pool thread,
            /// and it touches no controls. It marks the game as gone and resumes a background
            /// download that was paused when the game started.
            /// </summary>
            void ClientExited(object sender, EventArgs e)
            {
                m_client = null;
                if (m_Patcher.IsBGDownloadAvailable)
                {
                    StartBackgroundDownload();
                }
            }
            void ETATimer_Tick(object sender, EventArgs e)
			{
				UpdateETA();
			}
            void btnMinimize_Click(object sender, EventArgs e)
            {
                MinimizeWindow();
            }
			
            /// <summary>
            /// The window-button skins follow one scheme: On while pressed, Over while hovered or
            /// just released, Default once the cursor leaves.
            /// </summary>
            void btnMinimizeWindow_MouseDown(object sender, MouseEventArgs e)
            {
                SkinControl(btnMinimiseWindow, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.MinimiseWindow).GetBitmap(cButtons.etEvent.On));
            }

            void btnMinimizeWindow_MouseUp(object sender, MouseEventArgs e)
            {
                SkinControl(btnMinimiseWindow, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.MinimiseWindow).GetBitmap(cButtons.etEvent.Over));
            }

            void btnMinimizeWindow_MouseEnter(object sender, EventArgs e)
            {
                SkinControl(btnMinimiseWindow, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.MinimiseWindow).GetBitmap(cButtons.etEvent.Over));
            }

            void btnMinimizeWindow_MouseLeave(object sender, EventArgs e)
            {
                SkinControl(btnMinimiseWindow, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.MinimiseWindow).GetBitmap(cButtons.etEvent.Default));
            }

            void btnClose_Click(object sender, EventArgs e)
            {
                CloseApplication();
            }

            void btnCloseWindow_MouseDown(object sender, MouseEventArgs e)
            {
                SkinControl(btnCloseWindow, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.CloseWindow).GetBitmap(cButtons.etEvent.On));
            }

            void btnCloseWindow_MouseUp(object sender, MouseEventArgs e)
            {
                SkinControl(btnCloseWindow, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.CloseWindow).GetBitmap(cButtons.etEvent.Over));
            }

            void btnCloseWindow_MouseEnter(object sender, EventArgs e)
            {
                SkinControl(btnCloseWindow, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.CloseWindow).GetBitmap(cButtons.etEvent.Over));
            }

            void btnCloseWindow_MouseLeave(object sender, EventArgs e)
            {
                SkinControl(btnCloseWindow, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.CloseWindow).GetBitmap(cButtons.etEvent.Default));
            }

            /// <summary>
            /// Launches the game client. Clicks are ignored while a client is running. A missing
            /// region choice stops the launch and opens the region popup. A paused background
            /// download keeps the launcher alive and minimized. Otherwise the launcher closes once
            /// the client has started. A start failure goes through StopPatchError.
            /// </summary>
            void btnStart_Click(object sender, EventArgs e)
            {
                // The popup is marked as shown on the first Start click, unless writing its
                // registry flag already failed this session.
                if (!facebookPopup.RegistryWriteFailedThisSession && !facebookPopup.HasBeenShownEver)
                {
                    facebookPopup.HasBeenShownEver = true;
                }

				if (null != m_client)
				{
					return;					
				}

                if (RegionSelection.ErrorUserSelectionRequired)
                {
                    string s = "\r\nYou must first choose a region to play on. Choose using the region pop-up menu below.\r\n\r\nTry to choose a region that is geographically close to you. Playing on a far away region could reduce your gameplay experience due to high latency.\r\n\r\nCharacters exist only in the region they are created in. If you intend to play with friends, co-ordinate your choice of region and StoneHold 'world' within that region.";
                    MessageBox.Show(s, "Select a region first", MessageBoxButtons.OK, MessageBoxIcon.Question);
                    // Expands the options first when they are collapsed, because the Region
                    // popup's button is among the option buttons.
                    if (!bOptionsAreExpanded)
					{
                        SkinControl(btnOptions, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.OptionExpanded, cButtons.etEvent.Default));
            		    SkinControl(btnRegion, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Region, cButtons.etEvent.On));
	                    ClickedOptionButton();
                    }
                    if (!m_RegionForm.Visible)
                    {
                        ClickedRegionButton();
                    }
                    return;
                }
                else
                {
                    if (RegionSelection.ErrorFileCopyFailed)
                    {
                        RegionSelection.ShowEnvironmentGameForRegionFileCopyError();
                    }
                }

				// Pauses a pending background download for the length of the game session. The
				// speed samples are cleared and the speed hidden, so the later resume does not
				// average in stale rates.
				if (m_Patcher.IsBGDownloadAvailable)
				{
	                cGlobals.eApplicationState = etApplicationState.PAUSED;
					ClearSpeedRates();
				    cGlobals.bIsNotDisplaySpeedRate = true;
					MinimizeWindow();
				}
				// LAUNCHINGGAME stops FormClose from reporting an exit during patching.
				cGlobals.eLauncherProgressionState = etLauncherProgressionState.LAUNCHINGGAME;

			    cDownloader.CommunicateWithGalleNex(etCommuncationCode.GAMESTART);
		
				
                cClientSettings.LoadGameClientExecutePath();
                Process client = new Process();
                String sArcAccountDirective = string.Empty;   
				if (!string.IsNullOrEmpty(Program.ArcUsername))
                {
					sArcAccountDirective = "-ArcAccountName=" + Program.ArcUsername;
                }
                // The executable path is relative to the patcher's root directory. The arguments
                // are the configured parameters plus the account directive, which is empty when
                // Program.ArcUsername is not set.
                client.StartInfo.FileName  = m_Patcher.m_sRootDirname + System.IO.Path.DirectorySeparatorChar + cClientSettings.sExecutablePath;
			    client.StartInfo.Arguments = cClientSettings.sParameters + " "
			                               + sArcAccountDirective;
                // EnableRaisingEvents is required for Exited to fire, and that is how ClientExited
                // learns that the game ended.
                client.StartInfo.UseShellExecute        = false;
                client.StartInfo.CreateNoWindow         = true;
                client.EnableRaisingEvents              = true;
                client.Exited                          += new EventHandler(ClientExited);
			    try
			    {
					cGlobals.RefreshEnvironmentVariable();
				    if (!client.Start())
				    {
					    UpdateStatus(cLocalizationTable.FailedToStart + " " + client.StartInfo.FileName + ".");
                        StopPatchError(cLocalizationTable.FailedToStart + " " + client.StartInfo.FileName + ".");
                        return;
				    }
				    m_client = client;
			    }
                catch (System.ComponentModel.Win32Exception ex)
                {
                    UpdateStatus(cLocalizationTable.FileNotFound + " " + client.StartInfo.FileName + ".");
                    StopPatchError(client.StartInfo.FileName + ":" + ex.Message);
                    return;
                }
			    catch (System.Exception ex)
			    {
				    UpdateStatus(client.StartInfo.FileName + ":" + ex.Message);
				    StopPatchError(client.StartInfo.FileName + ":" + ex.Message);
				    return;
			    }
				// Once a client has started, Repair is blocked: its skin handlers stop changing
				// it, and ClickedRepairButton does nothing.
				m_Patcher.m_bIsBlockRepairAfterClientLaunch = true;
                if (!m_Patcher.IsBGDownloadAvailable)
                {
                    CloseApplication();
                }
            }
            /// <summary>
            /// The Start skin stays unchanged while the game runs, so the button does not look
            /// clickable.
            /// </summary>
            void btnStart_MouseDown(object sender, MouseEventArgs e)
            {
				if (null != m_client)
				{
					return;					
				}
				if (btnStart.Enabled)
				{
                	SkinControl(btnStart, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Start).GetBitmap(cButtons.etEvent.On));
				}
            }
            void btnStart_MouseUp(object sender, MouseEventArgs e)
            {
				if (null != m_client)
				{
					return;					
				}
				if (btnStart.Enabled)
				{
                	SkinControl(btnStart, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Start).GetBitmap(cButtons.etEvent.Over));
				}
            }

            void btnStart_MouseEnter(object sender, EventArgs e)
            {
				if (null != m_client)
				{
					return;
				}
				if (btnStart.Enabled)
				{
                	SkinControl(btnStart, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Start).GetBitmap(cButtons.etEvent.Over));
				}
            }

            void btnStart_MouseLeave(object sender, EventArgs e)
            {
				if (btnStart.Enabled)
				{
					SkinControl(btnStart, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Start).GetBitmap(cButtons.etEvent.Default));
				}
            }
            
            void btnRepair_MouseDown(object sender, MouseEventArgs e)
            {
                if (!m_Patcher.m_bIsBlockRepairAfterClientLaunch)
                {
                    btnRepairSkinControl(cButtons.etEvent.On);
                }
            }

            /// <summary>
            /// Repair acts on mouse-up, and only when the cursor is still over the button. Pressing
            /// it and dragging away cancels the action.
            /// </summary>
            void btnRepair_MouseUp(object sender, MouseEventArgs e)
            {
                if (IsIntersect(btnRepair))
                {
                    ClickedRepairButton();
                }
                if (!m_Patcher.m_bIsBlockRepairAfterClientLaunch)
                {
                    btnRepairSkinControl(cButtons.etEvent.Over);
                }
            }
            void btnRepair_MouseEnter(object sender, EventArgs e)
            {
                if (!m_Patcher.m_bIsBlockRepairAfterClientLaunch)
                {
                    btnRepairSkinControl(cButtons.etEvent.Over);
                }
            }

            void btnRepair_MouseLeave(object sender, EventArgs e)
            {
                if (!m_Patcher.m_bIsBlockRepairAfterClientLaunch)
                {
                    btnRepairSkinControl(cButtons.etEvent.Default);
                }
            }
			
            /// <summary>
            /// When disabled, it always shows the disabled bitmap, whatever mouse event asked for a
            /// change.
            /// </summary>
            void btnRepairSkinControl(cButtons.etEvent ev)
			{
				if (btnRepair.Enabled)
				{
            		SkinControl(btnRepair    ,cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Repair).GetBitmap(ev));
				}
				else
				{
					SkinControl(btnRepair    ,m_bmpDisableRepairButton);
				}
			}
            void btnLanguage_MouseDown(object sender, MouseEventArgs e)
            {
				if (!btnLanguage.Enabled)
					return;
                SkinControl(btnLanguage, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Language).GetBitmap(cButtons.etEvent.On));
            }

            /// <summary>
            /// The Language action also fires on mouse-up, inside the button only. The hover bitmap
            /// is restored either way.
            /// </summary>
            void btnLanguage_MouseUp(object sender, MouseEventArgs e)
            {
                if (IsIntersect(btnLanguage))
                {
                    ClickedLanguageButton();
                }
                SkinControl(btnLanguage, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Language).GetBitmap(cButtons.etEvent.Over));
            }

            void btnLanguage_MouseEnter(object sender, EventArgs e)
            {
				if (!btnLanguage.Enabled)
					return;
                SkinControl(btnLanguage, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Language).GetBitmap(cButtons.etEvent.Over));
            }

            void btnLanguage_MouseLeave(object sender, EventArgs e)
            {
                SkinControl(btnLanguage, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Language).GetBitmap(cButtons.etEvent.Default));
            }
            void btnRegion_MouseDown(object sender, MouseEventArgs e)
            {
                if (btnRegion.Enabled)
                {
				    btnRegionSkinControl(cButtons.etEvent.On);
                }
            }

            /// <summary>
            /// Region acts on mouse-up inside the button as well. btnRegionSkinControl shows the
            /// disabled bitmap when region selection is off.
            /// </summary>
            void btnRegion_MouseUp(object sender, MouseEventArgs e)
            {
                if (IsIntersect(btnRegion))
                {
                    ClickedRegionButton();
                }
                btnRegionSkinControl(cButtons.etEvent.Over);
            }

            void btnRegion_MouseEnter(object sender, EventArgs e)
            {
				if (btnRegion.Enabled)
				{
                	btnRegionSkinControl(cButtons.etEvent.Over);
				}
            }

            void btnRegion_MouseLeave(object sender, EventArgs e)
            {
                btnRegionSkinControl(cButtons.etEvent.Default);
            }
			
            void btnRegionSkinControl(cButtons.etEvent ev)
			{
				if (btnRegion.Enabled)
				{
                	SkinControl(btnRegion, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Region).GetBitmap(ev));
				}
				else
				{
					SkinControl(btnRegion, m_bmpDisableRegionButton);
				}
			}
            /// <summary>
            /// The Options button uses two bitmap sets, and the expanded flag decides which set
            /// each mouse event draws from.
            /// </summary>
            void btnOptions_MouseDown(object sender, MouseEventArgs e)
            {
                if (btnOptions.Enabled)
                {
                    if (bOptionsAreExpanded)
                    {
                        SkinControl(btnOptions, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.OptionExpanded, cButtons.etEvent.On));
                    }
                    else
                    {
                        SkinControl(btnOptions, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.OptionCollapse, cButtons.etEvent.On));
                    }
                }
            }

            /// <summary>
            /// ClickedOptionButton flips the flag first, so the Over bitmap drawn afterwards
            /// already belongs to the new state.
            /// </summary>
            void btnOptions_MouseUp(object sender, MouseEventArgs e)
            {
                if (IsIntersect(btnOptions))
                {
                    ClickedOptionButton();
                }
                if (bOptionsAreExpanded)
                {
				    SkinControl(btnOptions, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.OptionExpanded, cButtons.etEvent.Over));
                }
                else
                {
                    SkinControl(btnOptions, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.OptionCollapse, cButtons.etEvent.Over));
                }
            }
            void btnOptions_MouseEnter(object sender, EventArgs e)
            {
                if (bOptionsAreExpanded)
                {
				    SkinControl(btnOptions, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.OptionExpanded, cButtons.etEvent.Over));
                }
                else
                {
                    SkinControl(btnOptions, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.OptionCollapse, cButtons.etEvent.Over));
                }
            }

            void btnOptions_MouseLeave(object sender, EventArgs e)
            {
                if (bOptionsAreExpanded)
                {
                    SkinControl(btnOptions, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.OptionExpanded, cButtons.etEvent.Default));
                }
                else
                {
                    SkinControl(btnOptions, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.OptionCollapse, cButtons.etEvent.Default));
                }
            }

            /// <summary>
            /// Turns the button's client position into screen coordinates and checks the current
            /// cursor against that rectangle. With the client area at screen (200,100), a 98×26
            /// button at (369,456) covers x 569–666 and y 556–581. Rectangle.Contains leaves out
            /// the right and bottom edges.
            /// </summary>
            internal bool IsIntersect(Button bt)
            {
                Point screenPoint = this.PointToScreen(bt.Location);
                Rectangle btnScreenRect = new Rectangle(screenPoint, bt.Size);

                Point cursorPoint = MousePosition;
                if (btnScreenRect.Contains(cursorPoint))
                {
                    return true;
                }
                return false;
			}
            /// <summary>
            /// Called from OnDeactivate. Putting focus on the browser keeps it from staying on a
            /// popup's controls.
            /// </summary>
            public void TakeFocusAwayFromPopupMenu()
            {
                try
                {
                    browser.Focus();
                }
                catch (System.Exception e)
                {
                    cLog.Warning(e.ToString());
                }
            }

            /// <summary>
            /// Runs after a language change. It passes the current text of each label through
            /// cLocalization.ExchangeWords instead of rebuilding that text.
            /// </summary>
            private void TranslateWords()
            {
                try
                {
                    lblTest.Text    = cLocalization.ExchangeWords(lblTest.Text   , true);
                    lblStatus.Text  = cLocalization.ExchangeWords(lblStatus.Text , true);
                    lblETA.Text     = cLocalization.ExchangeWords(lblETA.Text    , true);
                }
                catch (System.Exception e)
                {
                    cLog.Warning(e.ToString());
                }
            }
			/// <summary>
			/// Hides both popups after every toggle, so that no popup stays open over buttons that
			/// have just been hidden.
			/// </summary>
			private void ClickedOptionButton()
			{
				try
				{
					OptionButtonToggle();
					OptionsButtonClear();
				}
				catch (System.Exception e)
				{
					cLog.Warning(e.ToString());
				}
			}
            private void OptionsButtonClear()
            {
                if (m_LanguageForm != null)
                {
                    m_LanguageForm.Hide();
                }
                if (m_RegionForm != null)
                {
                    m_RegionForm.Hide();
                }
            }
			/// <summary>
			/// Stores the repair date, then restarts the whole chain in repair mode. "repair" flows
			/// from the launcher update's completion into the client update.
			/// </summary>
			private void ClickedRepairButton()
			{
				if (!m_Patcher.m_bIsBlockRepairAfterClientLaunch)
				{
	                m_Patcher.UpdateRegistryRepairDate();
					GUIMessageHandler(etStatusCode.STATUS_PATCHER_UPDATE_START, "repair");
				}
			}
            /// <summary>
            /// Toggles the popup and lays out its buttons again after the change. Nothing happens
            /// when the popup was never created.
            /// </summary>
            private void ClickedLanguageButton()
            {
                if (m_LanguageForm != null)
                {
                    PopupToggle(m_LanguageForm);
                    m_LanguageForm.ButtonsRearrangeContainer();
                }
            }
            private void ClickedRegionButton()
            {
                if (m_RegionForm != null)
                {
                    PopupToggle(m_RegionForm);
                    m_RegionForm.ButtonsRearrangeContainer();
                }
            }

            /// <summary>
            /// Keeps drawing random languages, with English as the reference, until one differs
            /// from the current language, then applies it.
            /// </summary>
            private void RuntimeLanguageRandomChange()
            {
                string currentLanguage = cPatcherSettings.Language.ToString();
                do
                {
                    cPatcherSettings.Language.Set(cLocalization.GetLanguageRandom("English"));
                }
                while (currentLanguage == cPatcherSettings.Language.ToString());
                RuntimeLanguageChange(cPatcherSettings.Language.ToString());
            }
            /// <summary>
            /// The comparison here is case-sensitive, while the popup callback compares ignoring
            /// case. The order of steps matters: the language is set, its localization and UI
            /// settings are loaded, the skin is rebuilt, the labels are translated, the notes page
            /// is navigated and the choice is saved to the registry.
            /// </summary>
            public void RuntimeLanguageChange(string sLanguage)
            {
		        try
	            {
					string currentLanguage = cPatcherSettings.Language.ToString();
	                if (sLanguage == currentLanguage)
	                {
		                return;
	                }
					cLog.Write("Selected Language:" + currentLanguage + " To " + sLanguage);
	                cPatcherSettings.Language.Set(sLanguage);
                    UpdateTestLabel(cPatcherSettings.Language.ToString());
		            cLocalization.FileLoad("Localization", "English", cPatcherSettings.Language.ToString());
					cUISettings.Load("Localization", cPatcherSettings.Language.ToString());
					LoadSkin();
					TranslateWords();
	                if (browser != null)
	                {
						try
						{
		                    // This is where the notes page gets its real address. The constructor
		                    // only set an empty relative URI.
		                    browser.Url = new System.Uri(cPatcherSettings.NotesURL);
						}
						catch (ArgumentException e)
						{
							cLog.Warning(e.ToString());
						}
	                    browser.AllowWebBrowserDrop = false;
		                browser.IsWebBrowserContextMenuEnabled =false;
	                }
	                GameInstallationRegistry.SetRegistryLanguage("English", cPatcherSettings.Language.ToString());
                }
                catch (System.Exception e)
                {
                    cLog.Warning(e.ToString());
                }
            }
            /// <summary>
            /// The region is applied in memory first. registrySaveRequired controls whether it is
            /// stored, and uiChangeRequired marks it in the popup. The pending-selection error is
            /// cleared before the region's game environment files are copied into place.
            /// </summary>
            public void RuntimeRegionChange(Region region, bool registrySaveRequired, bool uiChangeRequired)
            {
                cLog.Write("RuntimeRegionChange");
                cPatcherSettings.CurrentRegion = region;
                if (uiChangeRequired)
                {
                    m_RegionForm.ButtonsCheckOne(cPatcherSettings.CurrentRegion.ToString());
                }
                if (registrySaveRequired)
                {
                    RegionSelection.RegistrySave(cPatcherSettings.CurrentRegion);
                }
                RegionSelection.ErrorUserSelectionRequired = false;
                RegionSelection.CopyEnvironmentGameForRegionInToPlace(cPatcherSettings.CurrentRegion);
            }

            void btnTest_Click(object sender, System.EventArgs e)
            {
            }

            /// <summary>
            /// DEBUG-only power helpers that ask Windows to hibernate, suspend or lock the
            /// workstation, and show a message box when the call reports failure.
            /// </summary>
            [Conditional("DEBUG")]
            void HibernateMode() 
            {  
                bool result = Application.SetSuspendState(PowerState.Hibernate, false, false);
                if (!result)
                {
                    MessageBox.Show("Could not hibernate the system.");
                }
            }

            [Conditional("DEBUG")]
            void SleepMode() 
            {
                bool result = Application.SetSuspendState(PowerState.Suspend, false, false);
                if (!result)
                {
                    MessageBox.Show("Could not suspend the system.");
                }
            }

            [Conditional("DEBUG")]
            void lockWinMode()
            {
                bool result = LockWorkStation();
                if (false == result)
                {
                    MessageBox.Show("Could not Lock the system.:" + Marshal.GetLastWin32Error().ToString());
                }
            }

            [Conditional("DEBUG")]
            private void DebugPrintPowerBroadcastMessage(PBT_WPARAM wParam)
            {
                cLog.Write("ProcessPowerBroadcast:" + wParam);
            }
            /// <summary>
            /// Only logs resume notifications. WndProc still passes every power message on to the
            /// base class.
            /// </summary>
            private void ProcessPowerBroadcast(Message m)
            {
                PBT_WPARAM wParam = PBT_WPARAM.NONE;
                try
                {
                    // LParam - additional parameter - currently not used
                    IntPtr wp = m.WParam;
                    wParam = (PBT_WPARAM)wp.ToInt32();
                    switch (wParam)
                    {
                        case PBT_WPARAM.PBT_APMRESUMECRITICAL:      // resuming from critical suspension (possibly automated)
                        case PBT_WPARAM.PBT_APMRESUMEAUTOMATIC:     // coming back from [low power] suspension
                        {
                            cLog.Write("ProcessPowerBroadcast: RESUMEING");
                        }
                        break;
                    }
                }
                catch (System.Exception e)
                {
                    cLog.Warning(e.ToString());
                }
            }
            
            [Conditional("DEBUG")]
            private void DebugPrintDeviceChangeMessage(DBT_WPARAM wParam)
            {
                cLog.Write("ProcessDeviceChangeMessage:" + wParam);
            }
            private void DeviceChange(Message m)
            {
                try
                {
                    IntPtr wp = m.WParam;
                    wp.ToInt32();
                }
                catch (System.Exception e)
                {
                    cLog.Warning(e.ToString());
                }
            }
            /// <summary>
            /// Sets PATCHINGCOMPLETE, which FormClose reports as a normal exit, and drives all
            /// trackers to 100% through the normal handler. PROGRESS_HIDE comes last so the full
            /// bars stay drawn. The status also says whether a background patch is waiting.
            /// </summary>
            private void DrawCompleteProgressBar()
            {
                cGlobals.eLauncherProgressionState = etLauncherProgressionState.PATCHINGCOMPLETE;
                GUIMessageHandler(etStatusCode.PROGRESS_SHOW              , "");
                GUIMessageHandler(etStatusCode.PROGRESS_CURRENT_UPDATE_PERCENT  , "100");
                GUIMessageHandler(etStatusCode.PROGRESS_OVERALL_UPDATE_PERCENT  , "100");
                GUIMessageHandler(etStatusCode.PROGRESS_JOBS_UPDATE_PERCENT     , "100");
                GUIMessageHandler(etStatusCode.PROGRESS_HIDE                    , "");
                if (m_Patcher.IsBGDownloadAvailable)
                {
                    UpdateStatus(cLocalizationTable.Done + "  <" + cLocalizationTable.BackgroundPatchAvailable + ">" + IsPatchServerOffline);
                }
                else
                {
                    UpdateStatus(cLocalizationTable.Done + IsPatchServerOffline);
                }
            }
				

		    void PopupToggle(PopupForm pop)
            {
                if (pop.Visible)
                {
                    pop.Hide();
                }
                else
                {
                    pop.Show();
                }
            }
            /// <summary>
            /// Rebuilds the language popup. Its callback applies a choice only when it differs from
            /// the current language, ignoring case. The registry language is used when localization
            /// knows it, otherwise English. Every available language is listed, the chosen one is
            /// marked and applied (which also loads the skin), and the popup is positioned.
            /// </summary>
            private void LanguageFormCreate()
            {
                try
                {
                    LanguageFormDestroy();
                    Action<string> checkSelection = choiceStr =>
                                                        {
                                                            if (choiceStr.ToUpper() != cPatcherSettings.Language.ToString().ToUpper())
                                                            {
                                                                RuntimeLanguageChange(choiceStr);
                                                            }
                                                        };
                    string registryLanguage = GameInstallationRegistry.GetRegistryLanguage("English");
                    string language = "";
                    if (cLocalization.IsExistLanguage(registryLanguage))
                    {
                        language = registryLanguage;
                    }
                    else
                    {
                        language = "English";
                    }
                    m_LanguageForm = new PopupForm(this, btnLanguage, true, checkSelection);
                    for (int i = 0; i < cLocalization.GetLanguageCount(); ++i)
                    {
                        string str = cLocalization.GetLanguage(i);
                        m_LanguageForm.ButtonsAddOne(str, true, null);
                    }
                    m_LanguageForm.ButtonsCheckOne(language);
                    RuntimeLanguageChange(language);
                    LanguageFormSetLocation();
                    
                }
                catch (System.Exception e)
                {
                    cLog.Warning(e.ToString());
                }
            }
			/// <summary>
			/// Closes the popup and clears the field, so the null checks elsewhere treat the popup
			/// as absent.
			/// </summary>
			public void LanguageFormDestroy()
			{
	            if (m_LanguageForm != null)
	            {
		            m_LanguageForm.Close();
		            m_LanguageForm = null;
	            }
	        }
            /// <summary>
            /// Places the popup so that its bottom edge meets the top of the Language button,
            /// shifted horizontally by the difference between the two half-widths. Button X 131,
            /// button width 98 and popup width 150 give a shift of 26 and a popup left of form X +
            /// 105. The popup's center then lines up with the button's center at 180.
            /// </summary>
            private void LanguageFormSetLocation()
            {
                try
                {
                    if (m_LanguageForm != null)
                    {
                        const int POPUP_MENU_Y_CLOSET_PERCENT = 0;
                        int nOriginPos = btnLanguage.Location.X + btnLanguage.Size.Width / 2;
                        int nTargetPos = btnLanguage.Location.X + m_LanguageForm.Size.Width / 2;
                        int nDisplacement = nTargetPos - nOriginPos;
                        int nX =  Location.X + btnLanguage.Location.X - nDisplacement;
                        if (0 > nDisplacement)
                        {
                            nX = Location.X + btnLanguage.Location.X + nDisplacement;
                        }
                        m_LanguageForm.Location =
                            new Point(nX,
                                    Location.Y + btnLanguage.Location.Y - m_LanguageForm.Size.Height + ((m_LanguageForm.Size.Height * POPUP_MENU_Y_CLOSET_PERCENT) / 100));

                        m_LanguageForm.ButtonsRearrangeContainer();
                    }
                }
                catch (System.Exception e)
                {
                    cLog.Warning(e.ToString());
                }
            }
            /// <summary>
            /// When region selection is disabled, the button is disabled and shows the disabled
            /// bitmap, and m_RegionForm stays null. Otherwise the popup is built with one button
            /// per player choice, each with its flag image or a blank 21×15 bitmap. The saved
            /// region is applied, or the only choice when there is just one. With several choices
            /// and none saved, ErrorUserSelectionRequired stays set, and btnStart_Click then asks
            /// the user to choose.
            /// </summary>
            private void RegionFormCreate()
            {
                try
                {
                    if (!cPatcherSettings.m_bRegionSelectionEnabled)
                    {
                        btnRegion.Enabled = false;
                        btnRegionSkinControl(cButtons.etEvent.On);
                        return;
                    }
                    RegionFormDestroy();
                    Action<string> checkSelection = choiceStr =>
                    {
                        Region currentReg = cPatcherSettings.CurrentRegion;
                        Region selectedReg = Hosting.Region.FromString(choiceStr);
                        if (selectedReg == null) return;

                        if (selectedReg != currentReg)
                        {
                            // The choice is written to the registry only when more than one region
                            // can be chosen.
                            bool loginWarningRequired = RegionSelection.PlayerChoices.Count > 1;
                            RuntimeRegionChange(selectedReg, loginWarningRequired, false);
                            if (RegionSelection.ErrorFileCopyFailed)
                                RegionSelection.ShowEnvironmentGameForRegionFileCopyError();
                        }
                        SkinControl(btnRegion, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Region).GetBitmap(cButtons.etEvent.Default));
                    };
                    m_RegionForm = new PopupForm(this, btnRegion, false, checkSelection);
                    foreach (Region r in RegionSelection.PlayerChoices)
                    {
                        // Retrieve any matching flag image.
                        Image f = (Image)PatchConsoleClient.Flags.ResourceManager.GetObject("flag_" + r.ShortName.ToLower());
                        m_RegionForm.ButtonsAddOne(r.ToString(), r.Name.ToString(), false, f != null ? f : new Bitmap(21, 15));
                    }
                    Region regReg = RegionSelection.RegistryLoad();
                    RegionSelection.ErrorUserSelectionRequired = (regReg == null);
                    if (!RegionSelection.ErrorUserSelectionRequired)
                    {
                        RuntimeRegionChange(regReg, false, true);
                    }
                    else if (RegionSelection.PlayerChoices.Count == 1)
                    {
                        // Only choice, no need for registry
                        RuntimeRegionChange(RegionSelection.PlayerChoices[0], false, true);
                    }
                    RegionFormSetLocation();
                }
                catch (System.Exception e)
                {
                    cLog.Warning(e.ToString());
                }
            }
            public void RegionFormDestroy()
            {
                if (m_RegionForm != null)
                {
                    m_RegionForm.Close();
                    m_RegionForm = null;
                }
            }
            /// <summary>
            /// Uses the same placement rule as LanguageFormSetLocation, measured from the Region
            /// button.
            /// </summary>
            private void RegionFormSetLocation()
            {
                try
                {
                    if (m_RegionForm != null)
                    {
                        const int POPUP_MENU_Y_CLOSET_PERCENT = 0;
                        int nOriginPos = btnRegion.Location.X + btnRegion.Size.Width / 2;
                        int nTargetPos = btnRegion.Location.X + m_RegionForm.Size.Width / 2;
                        int nDisplacement = nTargetPos - nOriginPos;
                        int nX =  Location.X + btnRegion.Location.X - nDisplacement;
                        if (0 > nDisplacement)
                        {
                            nX = Location.X + btnRegion.Location.X + nDisplacement;
                        }

                        m_RegionForm.Location =
                            new Point(nX,
                                    Location.Y + btnRegion.Location.Y - m_RegionForm.Size.Height + ((m_RegionForm.Size.Height * POPUP_MENU_Y_CLOSET_PERCENT) / 100));
                        m_RegionForm.ButtonsRearrangeContainer();
                    }
                }
                catch (System.Exception e)
                {
                    cLog.Warning(e.ToString());
                }
            }
            #region "Message Part"
            /// <summary>
            /// Adjusts a few window messages before the base class handles them. A maximize is
            /// undone, the maximum size is capped at the current size, and SC_KEYMENU is swallowed
            /// by returning before base.WndProc. If anything throws, the exception is logged and
            /// the message does not reach base.WndProc.
            /// </summary>
            protected override void WndProc(ref Message m)
            {
                try
                {
                    switch (m.Msg)
                    {
                        case (int)WindowMessages.WM_SIZE:
                            {
                                IntPtr wp = m.WParam;
                                int wParam = wp.ToInt32();
                                switch (wParam)
                                {
                                    case ((int)eWM_SIZE.SIZE_MAXIMIZED):
                                        WindowState = FormWindowState.Normal;
                                        break;
                                }
                            }
                            break;
                        case (int)WindowMessages.WM_GETMINMAXINFO:
                            try
                            {
                                MINMAXINFO mmiMinMax = (MINMAXINFO)m.GetLParam(typeof(MINMAXINFO));
                                // The maximum size is the window's current width and height. The
                                // edited structure is written back into the buffer pointed to by
                                // LParam, so Windows reads the new limits.
                                mmiMinMax.ptMaxSize.x = Width;
                                mmiMinMax.ptMaxSize.y = Height;
                                Marshal.StructureToPtr(mmiMinMax, m.LParam, true);
                            }
                            catch (System.Exception e)
                            {
                                cLog.Warning("WindowMessages.WM_GETMINMAXINFO:" + e.ToString());
                            }
                            break;
                        case (int)WindowMessages.WM_SYSCOMMAND:
                            {
                                IntPtr wp = m.WParam;
                                int filter = wp.ToInt32();
                                if ((int)eWM_SYSCOMMAND.SC_KEYMENU == filter)
                                {
                                    return;
                                }
                            }
                            break;
                        case (int)WindowMessages.WM_POWERBROADCAST:
                            ProcessPowerBroadcast(m);
                            break;
                        case (int)WindowMessages.WM_DEVICECHANGE:
                            DeviceChange(m);
                            break;
                        default:
                            break;
                    }
                    base.WndProc(ref m);
                }
                catch (System.Exception e)
                {
                    cLog.Warning(e.ToString());
                }
            }
            /// <summary>
            /// True when any bit of uValue is also set in uFlags. Flags 0x6 with value 0x2 gives
            /// true, and flags 0x4 with value 0x2 gives false.
            /// </summary>
            bool HasBitFlag(uint uFlags, uint uValue)
            {
                try
                {
                    if ((uFlags & uValue) != 0)
                    {
                        return true;
                    }
                }
                catch (System.Exception e)
                {
                    cLog.Warning(e.ToString());
                }
                return false;
            }

			/// <summary>
			/// Removes Move, Maximize and Size from the window's system menu. Moving stays possible
			/// through the form's own drag handlers.
			/// </summary>
			void InitSysMenu()
			{
                try
                {
                    IntPtr sysMenu = GetSystemMenu(Handle, 0);
                    RemoveMenu(sysMenu, (int)eWM_SYSCOMMAND.SC_MOVE, (int)MenuItemCommand.MF_BYCOMMAND | (int)MenuItemEvent.MF_DISABLED);
                    RemoveMenu(sysMenu, (int)eWM_SYSCOMMAND.SC_MAXIMIZE, (int)MenuItemCommand.MF_BYCOMMAND | (int)MenuItemEvent.MF_DISABLED);
                    RemoveMenu(sysMenu, (int)eWM_SYSCOMMAND.SC_SIZE, (int)MenuItemCommand.MF_BYCOMMAND | (int)MenuItemEvent.MF_DISABLED);
                }
                catch (System.Exception e)
                {
                    cLog.Warning(e.ToString());
                }
			}
            #region -------------------------------------------------------------
                [DllImport("user32.dll")]
                static extern IntPtr GetSystemMenu(IntPtr hwnd, int revert);
                [DllImport("user32.dll")]
                static extern int GetMenuItemCount(IntPtr hmenu);
                [DllImport("user32.dll")]
                static extern int RemoveMenu(IntPtr hmenu, int npos, int wflags);
                [DllImport("user32.dll")]
                static extern int DrawMenuBar(IntPtr hwnd);
                /// <summary>
                /// Field order matters: the C# default sequential layout must match the native
                /// structures that GetLParam and StructureToPtr copy to and from.
                /// </summary>
                public struct POINTAPI
                {
                    public int x;
                    public int y;

                    public override string ToString()
                    {
                        return string.Format("x:{0} y:{1}", x, y);
                    }
                }
                public struct MINMAXINFO
                {
                    public POINTAPI ptReserved;
                    public POINTAPI ptMaxSize;
                    public POINTAPI ptMaxPosition;
                    public POINTAPI ptMinTrackSize;
                    public POINTAPI ptMaxTrackSize;
                }

                // RemoveMenu flags
                private enum MenuItemCommand
                {
                    MF_BYCOMMAND = 0x00000000,
                    MF_BYPOSITION = 0x00000400
                }

                private enum MenuItemEvent
                {
                    MF_ENABLED = 0x00000000,
                    MF_GRAYED = 0x00000001,
                    MF_DISABLED = 0x00000002
                }

                // WM_SIZE message wParam values
                private enum eWM_SIZE
                {
                    SIZE_RESTORED = 0,
                    SIZE_MINIMIZED = 1,
                    SIZE_MAXIMIZED = 2,
                    SIZE_MAXSHOW = 3,
                    SIZE_MAXHIDE = 4
                }
            
                // WM_SYSCOMMAND message wParam values
                public enum eWM_SYSCOMMAND
                {
                    SC_SIZE = 0xF000,
                    SC_MOVE = 0xF010,
                    SC_MINIMIZE = 0xF020,
                    SC_MAXIMIZE = 0xF030,
                    SC_NEXTWINDOW = 0xF040,
                    SC_PREVWINDOW = 0xF050,
                    SC_CLOSE = 0xF060,
                    SC_VSCROLL = 0xF070,
                    SC_HSCROLL = 0xF080,
                    SC_MOUSEMENU = 0xF090,
                    SC_KEYMENU = 0xF100,
                    SC_ARRANGE = 0xF110,
                    SC_RESTORE = 0xF120,
                    SC_TASKLIST = 0xF130,
                    SC_SCREENSAVE = 0xF140,
                    SC_HOTKEY = 0xF150,
                    SC_DEFAULT = 0xF160,
                    SC_MONITORPOWER = 0xF170,
                    SC_CONTEXTHELP = 0xF180,
                    SC_SEPARATOR = 0xF00F,
                    SCF_ISSECURE = 0x0001
                }
            
                // WM_DEVICECHANGE wParam values
                enum DBT_WPARAM
                {
                    NONE = -999,
                    DBT_DEVICEARRIVAL = 0x8000,
                    DBT_DEVICEQUERYREMOVE = 0x8001,
                    DBT_DEVICEQUERYREMOVEFAILED = 0x8002,
                    DBT_DEVICEREMOVEPENDING = 0x8003,
                    DBT_DEVICEREMOVECOMPLETE = 0x8004,
                    DBT_DEVICETYPESPECIFIC = 0x8005,
                    DBT_CUSTOMEVENT = 0x8006,
                    DBT_DEVTYP_OEM = 0,
                    DBT_DEVTYP_DEVNODE = 1,
                    DBT_DEVTYP_VOLUME = 2,
                    DBT_DEVTYP_PORT = 3,
                    DBT_DEVTYP_NET = 4,
                    DBT_DEVTYP_DEVICEINTERFACE = 5,
                    DBT_DEVTYP_HANDLE = 6
                }
            
                // WM_POWERBROADCAST wParam values
                private enum PBT_WPARAM
                {
                    NONE = -999,
                    PBT_APMPOWERSTATUSCHANGE = 10,// Power status has changed.
                    PBT_APMRESUMEAUTOMATIC = 18,// Operation is resuming automatically from a low-power state.This message is sent every time the system resumes.
                    PBT_APMRESUMESUSPEND = 7,// Operation is resuming from a low-power state by] [, through user input.This message is sent only if a corresponding PBT_APMSUSPEND was previously sent.
                    PBT_APMSUSPEND = 4,//System is suspending operation
                    PBT_POWERSETTINGCHANGE = 32787,// A power setting change event has been received
                    PBT_APMBATTERYLOW = 9,// Weak battery has been detected
                    PBT_APMOEMEVENT = 11,// o apm bios message
                    PBT_APMQUERYSUSPEND = 0,// Request for permission to suspend.An application can deny this request and avoid the suspension.
                    PBT_APMQUERYSUSPENDFAILED = 2,// Suspension request was denied.
                    PBT_APMRESUMECRITICAL = 6,// Operation is resuming from a low-power state.This message is sent after PBT_APMRESUMESUSPEND if the system is critically low on power.
                    PBT_APMSTANDBY = 5,// System is in standby state.Standby state is deprecated for Windows Vista and higher operating systems.
                    PBT_APMRESUMESTANDBY = 8,// Operation is resuming from standby mode.Standby state is deprecated for Windows Vista and higher operating systems.
                }

                /// <summary>
                /// These are the Win32 message ids. WndProc compares them with Message.Msg after
                /// casting them to int.
                /// </summary>
                public enum WindowMessages 
                {
                    WM_MOVE                 = 0X0003 ,
                    WM_SIZE                 = 0X0005 ,
                    WM_GETMINMAXINFO        = 0x0024 ,
                    WM_WINDOWPOSCHANGING    = 0x0046 ,
                    WM_NCCALCSIZE           = 0x0083 ,
                    WM_POWERBROADCAST       = 0x0218 ,
                    WM_DEVICECHANGE         = 0x0219 ,
                    WM_SYSCOMMAND           = 0x0112 ,
                    WM_NCHITTEST            = 0x0084 ,
                }
            #endregion
            #endregion
			/// <summary>
			/// Each time the window loses activation, focus moves to the notes browser before the
			/// base handler runs.
			/// </summary>
			protected override void OnDeactivate(EventArgs e)
            {
				TakeFocusAwayFromPopupMenu();
                base.OnDeactivate (e);
            }
        #endregion
    }
}
