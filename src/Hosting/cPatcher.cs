/*
 * Runs three update flows against a shared install root: a launcher self-update, a game client
 * update with third-party library deployment, and a background pre-download. Each flow takes one
 * object argument and catches ThreadAbortException, as a thread entry point would. Each flow
 * builds its own cDownloader through InitializeThread, vets the remote manifest with CheckPatch,
 * then applies the file list with DoesPatched. Progress and results go out through the
 * UpdateStatus delegate, and every flow reports its final status string from a finally block. The
 * background flow pauses on a ManualResetEvent after announcing a patch, and resumes only once
 * another thread sets that event.
 */
namespace Hosting
{
    using System;
    using System.Collections;
    using System.Globalization;
    using System.IO;
    using System.Management;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows.Forms;
    using TPIManager;

    /// <summary>
    /// Holds one downloader per flow so the flows do not overwrite each other, while
    /// CurrentDownloader tracks whichever flow most recently called InitializeThread.
    /// </summary>
    internal class cPatcher
    {
        /// <summary>
        /// Install root set by Init and passed to every downloader; the flows also build the cache
        /// file paths, the third-party installer folder and the parent-folder check from it.
        /// </summary>
        public string m_sRootDirname;

        internal cDownloader m_dlPatcher;
        internal cDownloader m_dlClient;
        internal cDownloader m_dlBackground;

        /// <summary>
        /// Replaced on each InitializeThread call and nulled by Close, so it can change underneath
        /// a reader while several flows run.
        /// </summary>
        private cDownloader m_dlCurrentDownloader;

        /// <summary>
        /// Volatile because other threads read and write it through IsBGDownloadAvailable;
        /// BackgroundUpdate clears it in its finally block only when m_bIsBGPatchStarted is set.
        /// </summary>
        private volatile bool m_bBackgroundDownloadAvailable = false;
        public bool IsBGDownloadAvailable { get { return m_bBackgroundDownloadAvailable; } set { m_bBackgroundDownloadAvailable = value; } }

        public cDownloader CurrentDownloader { get { return m_dlCurrentDownloader; } }

        public InterfaceDelegate UpdateStatus;
        /// <summary>
        /// Stays null until BackgroundUpdate finds a patch, then is replaced by a fresh unsignalled
        /// event on each such run; the background thread blocks on it until some other code calls
        /// Set.
        /// </summary>
        public ManualResetEvent m_StartBackgroundDownload = null;
        /// <summary>
        /// This flag and m_bIsBGPatchStarted are volatile for cross-thread reads, and
        /// BackgroundUpdate resets both together with IsBGDownloadAvailable once a started
        /// background patch ends.
        /// </summary>
        public volatile bool m_bIsBlockRepairAfterClientLaunch = false;
        public volatile bool m_bIsBGPatchStarted = false;


        /// <summary>
        /// Selects which localized message the status helpers show and which flag pair DoesPatched
        /// passes to DownloadPatchFiles.
        /// </summary>
        internal enum eType
        {
            Patcher,
            Client,
            Background
        }

        /// <summary>
        /// Must run before any flow, because the flows invoke UpdateStatus without a null check and
        /// every downloader is given m_sRootDirname.
        /// </summary>
        public void Init(InterfaceDelegate _UpdateStatus, string sRootDirname)
        {
            UpdateStatus = _UpdateStatus;

            m_sRootDirname = sRootDirname;
        }

        /// <summary>
        /// Closes and drops each downloader that exists; a second call finds all fields null and
        /// does nothing.
        /// </summary>
        public void Close()
        {
            if (m_dlPatcher != null)
            {
                m_dlPatcher.Close();
                m_dlPatcher = null;
            }

            if (m_dlClient != null)
            {
                m_dlClient.Close();
                m_dlClient = null;
            }

            if (m_dlBackground != null)
            {
                m_dlBackground.Close();
                m_dlBackground = null;
            }

            m_dlCurrentDownloader = null;
        }


        /// <summary>
        /// Fixes the calling thread's culture before the downloader is built, so all later work on
        /// this flow thread runs under that culture; the new downloader also becomes
        /// CurrentDownloader.
        /// </summary>
        internal void InitializeThread(out cDownloader m_downLoad, string sName, string sDelimitName, string sLocalXmlFile, string[] aDirectories, bool bBackgroundMode)
        {
            cGlobals.SetThreadCultureInfo("en-US");

            m_downLoad = new cDownloader(sName, sDelimitName, sLocalXmlFile, aDirectories, m_sRootDirname, UpdateStatus, bBackgroundMode);
            m_dlCurrentDownloader = m_downLoad;
        }


        /// <summary>
        /// bRepair is true only when args is exactly the string "repair", and a null args gives
        /// false. sStatus starts as "repair" or "", and the flows report that starting value unless
        /// a later step overwrites it.
        /// </summary>
        private void SetStatus(object args, out bool bRepair, out string sStatus)
        {
            // repair mode
            bRepair = ("repair" == (string)args);

            sStatus = "";
            if (bRepair) sStatus = "repair";
        }


        /// <summary>
        /// The "{0,-16} {1}" format pads an empty first column to 16 spaces, so these messages line
        /// up under labelled lines such as the "Installing" line in manager_InstallationStarted.
        /// </summary>
        private void UpdateStatus_ManifestDownloadFailed(eType _type)
        {
            switch (_type)
            {
                case eType.Patcher:
                    UpdateStatus(etStatusCode.STATUS_UPDATE, string.Format("{0,-16} {1}", "", cLocalizationTable.LauncherManifestDownloadFailed));
                    break;

                case eType.Client:
                    UpdateStatus(etStatusCode.STATUS_UPDATE, string.Format("{0,-16} {1}", "", cLocalizationTable.ClientManifestDownloadFailed));
                    break;

                case eType.Background:
                    UpdateStatus(etStatusCode.STATUS_UPDATE, string.Format("{0,-16} {1}", "", cLocalizationTable.BackgroundLocalManifestLoadFailed));
                    break;
            }
        }

        /// <summary>
        /// Same layout as the download-failed helper; it is called after CheckPatch has already
        /// deleted the rejected manifest.
        /// </summary>
        private void UpdateStatus_ManifestSignatureIsInvalid(eType _type)
        {
            switch (_type)
            {
                case eType.Patcher:
                    UpdateStatus(etStatusCode.STATUS_UPDATE, string.Format("{0,-16} {1}", "", cLocalizationTable.LauncherManifestSignatureIsInvalid));
                    break;

                case eType.Client:
                    UpdateStatus(etStatusCode.STATUS_UPDATE, string.Format("{0,-16} {1}", "", cLocalizationTable.ClientManifestSignatureIsInvalid));
                    break;

                case eType.Background:
                    UpdateStatus(etStatusCode.STATUS_UPDATE, string.Format("{0,-16} {1}", "", cLocalizationTable.BackgroundManifestSignatureIsInvalid));
                    break;
            }
        }


        /// <summary>
        /// Reports a manifest whose version check failed; the caller has already deleted that
        /// manifest.
        /// </summary>
        private void UpdateStatus_ManifestVersionIsInvalid(eType _type)
        {
            switch (_type)
            {
                case eType.Patcher:
                    UpdateStatus(etStatusCode.STATUS_UPDATE, string.Format("{0,-16} {1}", "", cLocalizationTable.LauncherManifestVersionIsInvalid));
                    break;

                case eType.Client:
                    UpdateStatus(etStatusCode.STATUS_UPDATE, string.Format("{0,-16} {1}", "", cLocalizationTable.ClientManifestVersionIsInvalid));
                    break;

                case eType.Background:
                    UpdateStatus(etStatusCode.STATUS_UPDATE, string.Format("{0,-16} {1}", "", cLocalizationTable.BackgroundManifestVersionIsInvalid));
                    break;
            }
        }


        /// <summary>
        /// Used when GeneratePatchFileList returns a negative count, after DoesPatched deletes the
        /// manifest.
        /// </summary>
        private void UpdateStatus_ManifestIsInvalid(eType _type)
        {
            switch (_type)
            {
                case eType.Patcher:
                    UpdateStatus(etStatusCode.STATUS_UPDATE, string.Format("{0,-16} {1}", "", cLocalizationTable.LauncherManifestIsInvalid));
                    break;

                case eType.Client:
                    UpdateStatus(etStatusCode.STATUS_UPDATE, string.Format("{0,-16} {1}", "", cLocalizationTable.ClientManifestIsInvalid));
                    break;

                case eType.Background:
                    UpdateStatus(etStatusCode.STATUS_UPDATE, string.Format("{0,-16} {1}", "", cLocalizationTable.BackgroundManifestIsInvalid));
                    break;
            }
        }


        /// <summary>
        /// Returns true only when a patch is available and its manifest downloads, passes the
        /// signature check and passes the version check, in that order. When no patch is available
        /// it returns false but leaves sStatus untouched, so callers tell "nothing to do" apart
        /// from failure by sStatus becoming "error".
        /// </summary>
        internal bool CheckPatch(ref cDownloader dn, bool bRepair, ref string sStatus, eType _type)
        {
            if (dn.PatchAvailable() == false)
            {
                return false;
            }

            if (dn.DownloadManifest(true) == false)
            {
                UpdateStatus_ManifestDownloadFailed(_type);

                sStatus = "error";
                return false;
            }

            // A manifest that fails the signature or version check is deleted before returning, so
            // the rejected copy does not remain on disk; a failed download has nothing to delete.
            if (dn.CheckDigitalSignature() == false)
            {
                dn.DeleteManifest();

                UpdateStatus_ManifestSignatureIsInvalid(_type);

                sStatus = "error";
                return false;
            }

            if (dn.CheckManifestVersion() == false)
            {
                dn.DeleteManifest();

                UpdateStatus_ManifestVersionIsInvalid(_type);

                sStatus = "error";
                return false;
            }

            return true;
        }


        /// <summary>
        /// Writes the pending download list to the log as a table. Any exception becomes a warning,
        /// so logging cannot abort the patch.
        /// </summary>
        internal void PrintDownloadFiles(cDownloader dn)
        {
            try
            {
                // A Hashtable enumerates in no defined order, so idx is only a running counter in
                // the log and not the manifest's position.
                Hashtable aData = dn.DownloadFileHash.Get(false);

                cLog.Write("Download patch file list start");
                int idx = 0;

                cLog.Write("[idx] [CRC]       [DownSize]   [Path]");

                foreach (DictionaryEntry entry in aData)
                {
                    cXmlElementPatching elem = (cXmlElementPatching)entry.Value;
                    // Column widths are 3 right-aligned, then 11, 12 and 50 left-aligned; for
                    // example, index 7 prints as "[  7]" followed by the padded CRC, size and file
                    // name.
                    cLog.Write(string.Format("[{0,3}] {1,-11} {2,-12} {3,-50}", idx++, elem.m_sCRC, elem.m_sDownloadSize, elem.m_sFilename));
                }
                cLog.Write("Download patch file list end");
            }
            catch (Exception ex)
            {
                cLog.Warning(ex.ToString());
            }
        }


        /// <summary>
        /// Returns true when the install is already current or every listed file downloaded.
        /// GeneratePatchFileList's result is read as negative for an invalid manifest, zero for
        /// nothing to fetch and positive for files to fetch. For the launcher, bIsRestartLauncher
        /// is cleared first and set again only after a successful download, and PatcherUpdate uses
        /// it to pick the restart path.
        /// </summary>
        private bool DoesPatched(ref cDownloader dn, ref string sStatus, eType _type)
        {
            if (_type == eType.Patcher)
            {
                cGlobals.bIsRestartLauncher = false;
            }

            int iRet = dn.GeneratePatchFileList();

            if (iRet < 0)
            {
                dn.DeleteManifest();
                UpdateStatus_ManifestIsInvalid(_type);

                sStatus = "error";
                return false;
            }

            // The free-space check runs even when the count is zero, so a nearly full disk fails
            // the flow with "error" before any download starts.
            if (!dn.HasFreeDiskSpace())
            {
                sStatus = "error";
                return false;
            }

            if (iRet > 0)
            {
                // Resets the progress display so the download starts with a fresh ETA and progress
                // bar.
                UpdateStatus(etStatusCode.ETA_SHOW, "");
                UpdateStatus(etStatusCode.ETA_START, "");
                UpdateStatus(etStatusCode.PROGRESS_RESET, "");
                UpdateStatus(etStatusCode.PROGRESS_SHOW, "");
                PrintDownloadFiles(dn);

                // Each flow passes its own flag pair to DownloadPatchFiles: launcher (true,
                // false), client (true, true), background (false, false).
                switch (_type)
                {
                    case eType.Patcher:
                        if (dn.DownloadPatchFiles(true, false) == false)
                        {
                            sStatus = "error";
                            return false;
                        }
                        cGlobals.bIsRestartLauncher = true;
                        break;
                    case eType.Client:
                        if (dn.DownloadPatchFiles(true, true) == false)
                        {
                            sStatus = "error";
                            return false;
                        }
                        break;
                    case eType.Background:
                        if (dn.DownloadPatchFiles(false, false) == false)
                        {
                            sStatus = "error";
                            return false;
                        }
                        break;
                }

            }

            return true;
        }


        /// <summary>
        /// Records the current local time in round-trip "o" form, which CheckAutoRepair reads back
        /// with DateTimeStyles.RoundtripKind.
        /// </summary>
        public bool UpdateRegistryRepairDate()
        {
            return GameInstallationRegistry.SetRegistryValue("Repair Date", DateTime.Now.ToString("o"));
        }


        /// <summary>
        /// Returns "request_repair" when the newest crash dump or repair_request file under
        /// Saved\Logs is newer than the last repair date in the registry, and "" otherwise. It
        /// writes the current time as the new repair date before answering, so the same evidence
        /// triggers only one repair. Any exception is logged and yields "".
        /// </summary>
        private string CheckAutoRepair()
        {
            string repairStatus = "";

            try
            {
                string logDir = Path.Combine(m_dlClient.m_sRootDirname, @"Saved\Logs");
                DateTime lastDumpFileDateTime = DateTime.MinValue;

                if (Directory.Exists(logDir))
                {
                    string[] dmpFiles = Directory.GetFiles(logDir, "*.dmp", SearchOption.TopDirectoryOnly);
                    Array.Sort(dmpFiles);
                    // Finds a timestamp in the dump file's full path: four digits, then pairs of
                    // digits, with single-character separators and a dash between date and time.
                    // ParseExact then turns the match into a DateTime.
                    Regex rgx = new Regex(@"\d{4}.\d{2}.\d{2}-\d{2}.\d{2}.\d{2}");

                    foreach (var file in dmpFiles)
                    {
                        Match m = rgx.Match(file);
                        if (m.Success)
                        {
                            string dateString = m.Value;
                            DateTime dateTime = DateTime.ParseExact(dateString, "yyyy.MM.dd-HH.mm.ss", CultureInfo.CurrentCulture);
                            if (dateTime > lastDumpFileDateTime)
                            {
                                lastDumpFileDateTime = dateTime;
                            }
                        }
                    }

                    // A repair_request file counts by its last write time, so touching that file
                    // is enough to ask for a repair on the next client update.
                    string[] repairRequestFiles = Directory.GetFiles(logDir, "repair_request", SearchOption.TopDirectoryOnly);
                    foreach (string file in repairRequestFiles)
                    {
                        DateTime dateTime = File.GetLastWriteTime(file);
                        if (dateTime > lastDumpFileDateTime)
                        {
                            lastDumpFileDateTime = dateTime;
                        }
                    }
                }

                // Runs only when some evidence was found and its time is not in the future;
                // future-dated files are ignored.
                if (lastDumpFileDateTime!=DateTime.MinValue && lastDumpFileDateTime < DateTime.Now)
                {
                    DateTime lastRepairDateTime = DateTime.MinValue;
                    string LastRepairDateStr = GameInstallationRegistry.GetRegistryValue("Repair Date");

                    // An empty registry value leaves lastRepairDateTime at MinValue, so any
                    // evidence triggers a repair. A value that fails to parse is logged, and
                    // TryParse also sets the out value to MinValue, with the same effect.
                    if (!string.IsNullOrEmpty(LastRepairDateStr) && 
                        !DateTime.TryParse(LastRepairDateStr, CultureInfo.CurrentCulture, DateTimeStyles.RoundtripKind, out lastRepairDateTime))
                    {
                        cLog.Warning("Registry returned last repair date of " + LastRepairDateStr);
                    }

                    if (lastDumpFileDateTime > lastRepairDateTime)
                    {
                        // The repair is requested only if the new date was stored; otherwise the
                        // same dump would request a repair on every launch.
                        if (UpdateRegistryRepairDate())
                        {
                            repairStatus = "request_repair";
                        }
                        else
                        {
                            cLog.Warning("Error writing registry repair date. Skipping auto repair.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                cLog.Warning("Exception processing auto repair.");
                cLog.Warning(ex.ToString());
            }

            return repairStatus;
        }


        /// <summary>
        /// Updates the launcher itself by downloading the version file, scanning local files, then
        /// running CheckPatch and DoesPatched. Stale files are removed only when no restart is
        /// pending. The finally block always reports STATUS_PATCHER_UPDATE_COMPLETED:
        /// "restart_start" when launcher files were downloaded, otherwise sStatus, which is "",
        /// "repair" or "error".
        /// </summary>
        public void PatcherUpdate(object args)
        {
            // A debug flag skips all work and reports completion with an empty status, without
            // creating a downloader.
            if (cGlobals.bDebugSkipLauncherUpdate)
            {
                UpdateStatus(etStatusCode.STATUS_PATCHER_UPDATE_COMPLETED, "");
                return;
            }

            bool bRepair;
            string sStatus;
            SetStatus(args, out bRepair, out sStatus);

            try
            {
                // Keeps the flow running for its whole duration; the finally block restores
                // ES_CONTINUOUS on every exit path.
                cGlobals.SetThreadExecutionState(cGlobals.EXECUTION_STATE.ES_CUSTOM_WITHOUT_DISPLAY);
                InitializeThread(out m_dlPatcher, cGlobals.sPatcherName, cGlobals.sPatcherDelimitName, cGlobals.sPatcherLocalXml, cGlobals.aPatcherDirectories, false);

                // The offline message is cleared on each attempt, so it is set only when this
                // run's version file download fails. That early return still reports the starting
                // status from the finally block.
                cMain.IsPatchServerOffline = "";
                if (m_dlPatcher.DownloadVersionFile() == false)
                {
                    cMain.IsPatchServerOffline = cLocalizationTable.PatchServerISOffline;
                    return;
                }

                UpdateStatus(etStatusCode.ETA_SHOW, "");
                UpdateStatus(etStatusCode.ETA_START, "");
                UpdateStatus(etStatusCode.PROGRESS_RESET, "");
                UpdateStatus(etStatusCode.PROGRESS_SHOW, "");

                // This "JOBS" variant of ETA_SHOW is sent during the local scan here and in
                // ClientUpdate.
                UpdateStatus(etStatusCode.ETA_SHOW, "JOBS");

                // Scanning local files
                if (m_dlPatcher.ScanLocalFiles() == false)
                {
                    UpdateStatus(etStatusCode.STATUS_UPDATE, string.Format("{0,-16} {1}", "", cLocalizationTable.LauncherScanFailed));
                    sStatus = "error";
                    return;
                }

                UpdateStatus(etStatusCode.ETA_STOP, "");
                UpdateStatus(etStatusCode.PROGRESS_HIDE, "");
                UpdateStatus(etStatusCode.STATUS_UPDATE, "");

                UpdateStatus(etStatusCode.ETA_START, "");

                if (CheckPatch(ref m_dlPatcher, bRepair, ref sStatus, eType.Patcher) == false) return;

                if (DoesPatched(ref m_dlPatcher, ref sStatus, eType.Patcher) == false) return;

                // Skipped when a restart is pending, so no files are removed while new launcher
                // files wait for that restart.
                if (!cGlobals.bIsRestartLauncher)
                {
                    DirectoryInfo parentDir = new DirectoryInfo(m_sRootDirname);
                    // Old files are deleted only when the install root's parent folder has the
                    // expected fixed name, compared case-insensitively.
                    if (string.Equals(parentDir.Parent.Name, "Jalvizo", StringComparison.OrdinalIgnoreCase))
                    {
                        cLog.Write("Deleting old files of patcher");
                        m_dlPatcher.DeleteOldFiles();
                    }
                    else
                    {
                        cLog.Write("Skip deleting old files of patcher as parent folder is not set to default");
                    }
                    m_dlPatcher.DeleteOldManifests();

                    // The manifest path is built from the downloader's root plus the launcher's
                    // local XML name; empty directories are pruned only after this deletion
                    // succeeds.
                    if (m_dlPatcher.DeleteOldFilesByManifest(m_dlPatcher.m_sRootDirname + Path.DirectorySeparatorChar + cGlobals.sPatcherLocalXml))
                    {
                        cGlobals.RemoveEmptyDirectories(cGlobals.GetParentDir(), cGlobals.aIgnoreEmptyDirectoriesList);
                    }
                }

                UpdateStatus(etStatusCode.ETA_STOP, "");
                UpdateStatus(etStatusCode.STATUS_UPDATE, "");
            }
            catch (ApplicationExitException ex)
            {
                // An application-exit request is only logged and leaves sStatus unchanged, so
                // completion still reports the earlier value.
                cLog.Write(ex.Message);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                cGlobals.ErrorException(ex, "PatcherUpdate", cLog.Error);
                sStatus = "error";
            }
            finally
            {
                // sStatus is still "repair" here only in repair mode with no error, so empty
                // directories under the root are pruned just for a repair that did not fail.
                if ("repair" == sStatus)
                {
                    cGlobals.RemoveEmptyDirectories(m_sRootDirname, cGlobals.aIgnoreEmptyDirectoriesList);
                }
                // Cleanup is guarded because the downloader stays null if InitializeThread failed.
                if(m_dlPatcher!=null) m_dlPatcher.Cleanup();
                UpdateStatus(etStatusCode.ETA_STOP, "");
                cGlobals.SetThreadExecutionState(cGlobals.EXECUTION_STATE.ES_CONTINUOUS);

                if (cGlobals.bIsRestartLauncher)
                {
                    UpdateStatus(etStatusCode.STATUS_PATCHER_UPDATE_COMPLETED, "restart_start");
                }
                else
                {
                    UpdateStatus(etStatusCode.STATUS_PATCHER_UPDATE_COMPLETED, sStatus);
                }
            }
        }

        /// <summary>
        /// Updates the game client: it renames old cache files, rescans the install when the local
        /// manifest is missing or a repair was asked for, runs forced scans and the environment and
        /// Armas downloads, then applies any patch. Third-party libraries are deployed whether or
        /// not a patch was applied. Post-patch cleanup and the auto-repair check run only when a
        /// patch was applied. The finally block reports STATUS_CLIENT_UPDATE_COMPLETED with the
        /// final sStatus.
        /// </summary>
        public void ClientUpdate(object args)
        {
            bool bRepair;
            string sStatus;
            SetStatus(args, out bRepair, out sStatus);

            try
            {
                cGlobals.SetThreadExecutionState(cGlobals.EXECUTION_STATE.ES_CUSTOM_WITHOUT_DISPLAY);
                InitializeThread(out m_dlClient, cGlobals.sClientName, cGlobals.sClientDelimitName, cGlobals.sClientLocalXml, cGlobals.aClientDirectories, false);

                UpdateStatus(etStatusCode.ETA_SHOW, "JOBS");

                UpdateStatus(etStatusCode.ETA_START, "");
                UpdateStatus(etStatusCode.PROGRESS_RESET, "");

                // The old .upk cache name is handled before any scan, so scanning sees at most the
                // .upkf file.
                TreatUnrealCacheFile(m_sRootDirname + Path.DirectorySeparatorChar + @"LORVELIXGame\Content\LocalShaderCache-PC-D3D-SM2.upk"
                    , m_sRootDirname + Path.DirectorySeparatorChar + @"LORVELIXGame\Content\LocalShaderCache-PC-D3D-SM2.upkf");
                
                TreatUnrealCacheFile(m_sRootDirname + Path.DirectorySeparatorChar + @"LORVELIXGame\Content\LocalShaderCache-PC-D3D-SM3.upk"
                    , m_sRootDirname + Path.DirectorySeparatorChar + @"LORVELIXGame\Content\LocalShaderCache-PC-D3D-SM3.upkf");

                // Deleting the local manifest before loading it makes repair mode always fall
                // through to a full scan of local files.
                if (bRepair)
                {
                    cLog.Write("Repair triggered");
                    m_dlClient.DeleteLocalManifest();
                }

                // The scan runs when the local manifest cannot be loaded or when repairing;
                // otherwise the loaded manifest stands in for a scan.
                if ((m_dlClient.LoadLocalManifest(true) == false) || bRepair)
                {
                    UpdateStatus(etStatusCode.PROGRESS_RESET, "");
                    if (m_dlClient.ScanLocalFiles() == false)
                    {
                        UpdateStatus(etStatusCode.STATUS_UPDATE, string.Format("{0,-16} {1}", "", cLocalizationTable.ClientScanFailed));
                        sStatus = "error";
                        return;
                    }
                    UpdateStatus(etStatusCode.PROGRESS_RESET, "");

                    UpdateStatus(etStatusCode.ETA_STOP, "");
                    UpdateStatus(etStatusCode.PROGRESS_HIDE, "");
                    UpdateStatus(etStatusCode.STATUS_UPDATE, "");

                    UpdateStatus(etStatusCode.ETA_START, "");
                }

                // Runs on every client update, including when the full scan above was skipped.
                if (m_dlClient.Forcing_ScanLocalSpecificFiles() == false)
                {
                    UpdateStatus(etStatusCode.STATUS_UPDATE, string.Format("{0,-16} {1}", "", cLocalizationTable.ClientScanFailed));
                    sStatus = "error";
                    return;
                }

                if (m_dlClient.DownloadEnvironmentFiles() == false)
                {
                    UpdateStatus(etStatusCode.STATUS_UPDATE, string.Format("{0,-16} {1}", "", cLocalizationTable.DownloadFailed));
                    sStatus = "error";
                    return;
                }

                if (m_dlClient.DownloadArmasFiles() == false)
                {
                    UpdateStatus(etStatusCode.STATUS_UPDATE, string.Format("{0,-16} {1}", "", cLocalizationTable.DownloadFailed));
                    sStatus = "error";
                    return;
                }

                // Set only when a patch was available and fully applied. Because &&
                // short-circuits, DoesPatched runs only after CheckPatch succeeds. The flag gates
                // the firewall, cleanup and auto-repair steps below.
                bool bIsNeedToReinstallLibrary = false;
                if (
                    (CheckPatch(ref m_dlClient, bRepair, ref sStatus, eType.Client) == true) &&
                    (DoesPatched(ref m_dlClient, ref sStatus, eType.Client) == true)
                   )
                {
                    bIsNeedToReinstallLibrary = true;
                }

                // deployment
                try
                {
                    cGlobals.RefreshEnvironmentVariable();

                    // Installer packages are looked for in the TPI directory under the install
                    // root; the handlers below log events and record reboot needs.
                    string tpi_root = m_sRootDirname + Path.DirectorySeparatorChar + cGlobals.TPI_DIRECTORY;
                    var manager = new ThirdParyInstallerManager(tpi_root);

                    // install third party library
                    manager.InstallationStarted += new EventHandler<TPI.InstallationStartedEventArgs>(manager_InstallationStarted);
                    manager.InstallationFinished += new EventHandler<TPI.InstallationFinishedEventArgs>(manager_InstallationFinished);
                    manager.InstallationError += new EventHandler<TPI.InstallationErrorEventArgs>(manager_InstallationError);
                    manager.DeploymentStarted += new EventHandler<DeploymentStartedEventArgs>(manager_DeploymentStarted);
                    manager.DeploymentFinished += new EventHandler<DeploymentFinishedEventArgs>(manager_DeploymentFinished);
                    manager.DeploymentError += new EventHandler<DeploymentErrorEventArgs>(manager_DeploymentError);
                    manager.InstallationSkipped += new EventHandler<InstallationSkippedEventArgs>(manager_InstallationSkipped);

                    manager.Run();

                    // cReboot is filled by manager_InstallationFinished when an installer needs a
                    // restart, and by manager_InstallationSkipped for a pending reboot. This
                    // return skips the post-patch cleanup even when a patch was applied.
                    if (cReboot.HasReboot())
                    {
                        string sRebootRequired = cLocalizationTable.ARebootIsRequiredInOrderToContinue;
                        string message = sRebootRequired + cLocalizationTable.PleaseRerunTheLauncherAfterRebooting;

                        UpdateStatus(etStatusCode.STATUS_UPDATE, sRebootRequired);

                        // Button2 is the default, and any result other than REBOOT_NOW, including
                        // a closed dialog, reports "reboot_later".
                        cMessageBoxEx.etID_BUTTON buttonId = cMessageBoxEx.Show(message, cMessageBoxEx.etID_BUTTON_TYPE.REBOOT_Now_Later, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

                        switch (buttonId)
                        {
                            case cMessageBoxEx.etID_BUTTON.REBOOT_NOW:
                                sStatus = "reboot_now";
                                break;
                            case cMessageBoxEx.etID_BUTTON.REBOOT_LATER:
                            default:
                                sStatus = "reboot_later";
                                break;
                        }

                        return;
                    }
                }
                catch (Exception ex)
                {
                    cLog.Warning(ex.ToString());
                }


                // Without an applied patch the flow ends here, reporting "", "repair", or "error"
                // if CheckPatch or DoesPatched failed.
                if (!bIsNeedToReinstallLibrary)
                {
                    return;
                }

                WindowsFirewall.WhitelistGameAndVivoxService();

                // Same parent-folder rule as the launcher: old client files are deleted only under
                // the expected default parent folder name.
                DirectoryInfo parentDir = new DirectoryInfo(m_sRootDirname);
                if (string.Equals(parentDir.Parent.Name, "Jalvizo", StringComparison.OrdinalIgnoreCase))
                {
                    cLog.Write("Deleting old files");
                    m_dlClient.DeleteOldFiles();
                }
                else
                {
                    cLog.Write("Skip deleting files as parent folder is not set to default");
                }

                // Old packages are removed only in repair mode; old manifests are removed on every
                // applied patch.
                if (bRepair)
                {
                    m_dlClient.DeleteOldPackages();
                }

                m_dlClient.DeleteOldManifests();

                UpdateStatus(etStatusCode.ETA_STOP, "");
                UpdateStatus(etStatusCode.STATUS_UPDATE, "");

                // The final status is "repair" in repair mode, otherwise CheckAutoRepair's "" or
                // "request_repair".
                if (!bRepair) sStatus = CheckAutoRepair();
                if (bRepair) sStatus = "repair";
            }
            catch (ApplicationExitException ex)
            {
                cLog.Write(ex.Message);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                cGlobals.ErrorException(ex, "ClientUpdate", cLog.Error);
                sStatus = "error";
            }
            finally
            {
                if (m_dlClient != null) m_dlClient.Cleanup();
                UpdateStatus(etStatusCode.ETA_STOP, "");

                cGlobals.SetThreadExecutionState(cGlobals.EXECUTION_STATE.ES_CONTINUOUS);

                UpdateStatus(etStatusCode.STATUS_CLIENT_UPDATE_COMPLETED, sStatus);
            }
        }

        /// <summary>
        /// Pre-downloads a patch in two phases. It checks the manifest, reports "available" through
        /// STATUS_BACKGROUND_UPDATE_COMPLETED and blocks until m_StartBackgroundDownload is set. It
        /// then loads the local manifest, downloads into the download directory and writes a
        /// completion marker. The finally block reports the same status code again, with
        /// "downloaded", "error" or the earlier value.
        /// </summary>
        public void BackgroundUpdate(object args)
        {
            bool bRepair;
            string sStatus;
            SetStatus(args, out bRepair, out sStatus);

            try
            {
                cGlobals.SetThreadExecutionState(cGlobals.EXECUTION_STATE.ES_CUSTOM_WITHOUT_DISPLAY);
                InitializeThread(out m_dlBackground, cGlobals.sBackgroundName, cGlobals.sBackgroundDelimitName, cGlobals.sBackgroundLocalXml, cGlobals.aBackgroundDirectories, true);

                // With no patch, or a rejected manifest, the flow ends here; the finally block
                // still deletes any manifest the downloader holds.
                if (CheckPatch(ref m_dlBackground, bRepair, ref sStatus, eType.Background) == false) return;

                // The completion marker from an earlier run means the files are already present,
                // so nothing is announced or downloaded.
                if (File.Exists(m_dlBackground.GetDownloadDirname() + Path.DirectorySeparatorChar + cGlobals.sBackgroundComplete))
                {
                    cLog.Write("Background patch already downloaded");
                    return;
                }

                // A new unsignalled event replaces any earlier one before "available" is sent, so
                // a Set made in response to this report reaches the event this thread waits on.
                m_StartBackgroundDownload = new ManualResetEvent(false);

                cLog.Write("Background patch available");

                sStatus = "available";
                UpdateStatus(etStatusCode.STATUS_BACKGROUND_UPDATE_COMPLETED, sStatus);

                // Waits with no timeout; if nothing calls Set, this thread stays blocked and never
                // reports a final status.
                m_StartBackgroundDownload.WaitOne();

                // Passes false where ClientUpdate passes true to LoadLocalManifest; a load failure
                // ends the flow with "error".
                if (m_dlBackground.LoadLocalManifest(false) == false)
                {
                    UpdateStatus(etStatusCode.STATUS_UPDATE, string.Format("{0,-16} {1}", "", cLocalizationTable.BackgroundLocalManifestLoadFailed));
                    sStatus = "error";
                    return;
                }

                if (DoesPatched(ref m_dlBackground, ref sStatus, eType.Background) == false) return;

                if (Directory.Exists(m_dlBackground.GetDownloadDirname()) == false)
                {
                    Directory.CreateDirectory(m_dlBackground.GetDownloadDirname());
                }

                // File.Create returns an open FileStream, and closing it at once leaves an empty
                // marker file with no open handle.
                File.Create(m_dlBackground.GetDownloadDirname() + Path.DirectorySeparatorChar + cGlobals.sBackgroundComplete).Close();

                UpdateStatus(etStatusCode.ETA_STOP, "");
                UpdateStatus(etStatusCode.STATUS_UPDATE, "");

                sStatus = "downloaded";
            }
            catch (ApplicationExitException ex)
            {
                cLog.Write(ex.Message);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                cGlobals.ErrorException(ex, "BackgroundUpdate", cLog.Error);
                sStatus = "error";
            }
            finally
            {
                if (m_dlBackground != null) m_dlBackground.Cleanup();
                UpdateStatus(etStatusCode.ETA_STOP, "");
                // The manifest is deleted on every exit, including success, so the next run
                // downloads a fresh one in CheckPatch.
                if (m_dlBackground != null) m_dlBackground.DeleteManifest();

                // The availability and block flags are reset only when a background patch was
                // marked as started.
                if (m_bIsBGPatchStarted)
                {
                    IsBGDownloadAvailable = false;
                    m_bIsBlockRepairAfterClientLaunch = false;
                    m_bIsBGPatchStarted = false;
                }

                cGlobals.SetThreadExecutionState(cGlobals.EXECUTION_STATE.ES_CONTINUOUS);

                UpdateStatus(etStatusCode.STATUS_BACKGROUND_UPDATE_COMPLETED, sStatus);
            }
        }

        /// <summary>
        /// Renames a cache file to its new name. If both names exist, the old file is deleted; if
        /// only the old one exists, it is moved to the new name; otherwise nothing changes. Errors
        /// become warnings, so the client update carries on.
        /// </summary>
        void TreatUnrealCacheFile(string sFrom, string sTO)
        {
            try
            {
                bool bExistFROM = false;
                if (File.Exists(sFrom))
                {
                    bExistFROM = true;
                }

                bool bExistTO = false;
                if (File.Exists(sTO))
                {
                    bExistTO = true;
                }

                if (bExistFROM)
                {
                    if (bExistTO)
                    {
                        // Attributes are cleared first because File.Delete throws
                        // UnauthorizedAccessException on a read-only file.
                        cGlobals.ClearAttribute(sFrom);
                        File.Delete(sFrom);
                        cLog.Write("[Unreal cache file]:(exist old,new both) Delete file " + sFrom);
                    }
                    else
                    {
                        cGlobals.MoveFile(sFrom, sTO, true);
                        cLog.Write("[Unreal cache file]:(exist only old) Move file " + sFrom + " to " + sTO);
                    }
                }
            }
            catch (Exception ex)
            {
                cLog.Warning(ex.ToString());
            }
        }

        /// <summary>
        /// The deployment handlers only log, so deployment problems never change the flow's status.
        /// </summary>
        void manager_DeploymentStarted(object sender, DeploymentStartedEventArgs e)
        {
            cLog.Write("Checking 3rd party libraries.");
        }

        void manager_DeploymentFinished(object sender, DeploymentFinishedEventArgs e)
        {
            cLog.Write("third party library checks complete.");
        }

        void manager_DeploymentError(object sender, DeploymentErrorEventArgs e)
        {
            cLog.Warning("third party libraries error " + e.Exception.Message + ".");
        }

        /// <summary>
        /// Shows the installer's name after the "Installing" label, padded to 16 characters like
        /// the other status lines.
        /// </summary>
        void manager_InstallationStarted(object sender, TPI.InstallationStartedEventArgs e)
        {
            cLog.Write(e.InstallerName + " install started.");
            UpdateStatus(etStatusCode.STATUS_UPDATE, String.Format("{0,-16} {1}", cLocalizationTable.Installing, (e.InstallerName + ".")));
        }

        /// <summary>
        /// Restart is checked before Success, so a result flagged for restart is recorded with
        /// cReboot even if it also succeeded, and ClientUpdate then takes the reboot path.
        /// </summary>
        void manager_InstallationFinished(object sender, TPI.InstallationFinishedEventArgs e)
        {
            if (e.InstallationResult.Restart)
            {
                cLog.Write(e.InstallerName + ":" + e.InstallerVersion + " install complete but need to restart.");
                cReboot.SetInfo(e.InstallerName, e.InstallerVersion);
            }
            else if (e.InstallationResult.Success)
            {
                cLog.Write(e.InstallerName + ":" + e.InstallerVersion + " install complete.");
            }
            else
            {
                cLog.Warning(e.InstallerName + ":" + e.InstallerVersion + " install complete. but failed ErrorCode:" + e.InstallationResult.ReturningCode);
            }
            // Clears the status line that manager_InstallationStarted set for this installer.
            UpdateStatus(etStatusCode.STATUS_UPDATE, "");
        }

        void manager_InstallationError(object sender, TPI.InstallationErrorEventArgs e)
        {
            cLog.Warning(e.InstallerName + ":" + e.InstallerVersion + " install error " + e.Exception.Message + ".");
        }

        /// <summary>
        /// Only the exact reason text "pending reboot" registers a reboot; every skip is logged
        /// with its reason.
        /// </summary>
        void manager_InstallationSkipped(object sender, InstallationSkippedEventArgs e)
        {
            if ("pending reboot" == e.Reason)
            {
                cReboot.SetInfo(e.InstallerName, e.InstallerVersion);
            }
            cLog.Write(e.InstallerName + ":" + e.InstallerVersion + " " + e.Reason + ".");
        }
    }
}
