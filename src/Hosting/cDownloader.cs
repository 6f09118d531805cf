/*
 * Patches one part of the install from an HTTP server. PatchAvailable reads the saved Patches.xml
 * and sets m_sVersion, which every download-folder and server path then includes. The manifest and
 * its .sig are fetched into Download\<name><version>, checked by MD5 and by version, and compared
 * by CRC with the local table in m_LocalFiles, which ScanLocalFiles or LoadLocalManifest fills.
 * GeneratePatchFileList puts the differing files into DownloadFileHash, which HasFreeDiskSpace,
 * DownloadPatchFiles and PACKAGE_CD_Install then use. DownloadFile performs every transfer,
 * records its temporary files for Cleanup, and obeys the global paused and closing states.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace Hosting
{
    /// <summary>
    /// One file of a manifest: its name relative to the install root (with '\'), CRC-32 in hex,
    /// size and the size of its zip.
    /// </summary>
    internal class cXmlElementPatching
    {
        /// <summary>
        /// Every field is kept as text and sizes are parsed with ToLong. A missing attribute reads
        /// as an empty string and counts as zero.
        /// </summary>
        public string m_sFilename;
        public string m_sCRC;
        public string m_sSize;
        public string m_sDownloadSize;
    }

    /// <summary>
    /// The files a patch has to fetch, by name.
    /// </summary>
    internal class cPatchFileHash
    {
        /// <summary>
        /// Created with the default comparer, so lookups by file name are case-sensitive, unlike
        /// the manifest tables.
        /// </summary>
        private Hashtable m_Hash = new Hashtable();

        public Hashtable Get(bool bSynchronized)
        {
            // Both results refer to the same entries. The synchronized wrapper only serializes
            // access made through it.
            return bSynchronized ? Hashtable.Synchronized(m_Hash) : m_Hash;
        }
    }

    /// <summary>
    /// The patch engine of one patch (Launcher, Client or Background): the version file, the
    /// manifest and its signature, the table of local files, and the files themselves, over HTTP.
    /// </summary>
    internal class cDownloader
    {
        /// <summary>
        /// How one file is fetched: with progress messages, as a background download (paused and
        /// throttled), and unzipped into the target folder.
        /// </summary>
        public class cDownloadFileControl
        {
            public bool m_bShowProgress;
            public bool m_bBackground;
            public bool m_bUnzip;

            public cDownloadFileControl(bool bShowProgress, bool bBackground, bool bUnzip)
            {
                m_bShowProgress = bShowProgress;
                m_bBackground = bBackground;
                m_bUnzip = bUnzip;
            }
        }

        /// <summary>
        /// Number of attempts per file in DownloadPatchFiles; each attempt is a complete new
        /// download.
        /// </summary>
        private const int RETRY_COUNT = 3;
        /// <summary>
        /// Bytes per second allowed to a background download. DownloadFile scales it by the elapsed
        /// milliseconds.
        /// </summary>
        private const long BACKGROUND_SPEED_LIMIT = 256 * 1024;
        /// <summary>
        /// In milliseconds; used for both the request timeout and the read/write timeout.
        /// </summary>
        private const int HTTP_TIMEOUT = 30000;

        public string m_sRootDirname;
        public cPatchFileHash DownloadFileHash = new cPatchFileHash();

        private string m_sName;
        private string m_sDelimitName;
        private string m_sLocalXml;
        private string[] m_aDirectories;
        private InterfaceDelegate m_UpdateStatus;
        private bool m_bBackgroundMode;
        /// <summary>
        /// Null until PatchAvailable finds this patch. It forms part of every download folder and
        /// server path.
        /// </summary>
        private string m_sVersion;
        /// <summary>
        /// Maps a relative file name to its cXmlElementPatching and mirrors the local manifest
        /// file. ReadManifest and ScanLocalFiles create it case-insensitive.
        /// </summary>
        private Hashtable m_LocalFiles = new Hashtable();
        /// <summary>
        /// Every temporary path DownloadFile has used, kept for Cleanup. Access is guarded by
        /// locking the list itself.
        /// </summary>
        private List<string> m_lTempFiles = new List<string>();
        /// <summary>
        /// Full paths fetched outside the manifest. DeleteUnlisted must not remove them.
        /// </summary>
        private List<string> m_lOwnFiles = new List<string>();

        /// <summary>
        /// bBackgroundMode: the background download, throttled and fetching only a version other
        /// than the client's.
        /// </summary>
        public cDownloader(string sName, string sDelimitName, string sLocalXml, string[] aDirectories, string sRootDirname, InterfaceDelegate UpdateStatus, bool bBackgroundMode)
        {
            m_sName = sName;
            m_sDelimitName = sDelimitName;
            m_sLocalXml = sLocalXml;
            // A null list is stored as empty, so scanning and cleanup simply loop over nothing.
            m_aDirectories = aDirectories ?? new string[0];
            m_sRootDirname = sRootDirname;
            m_UpdateStatus = UpdateStatus;
            m_bBackgroundMode = bBackgroundMode;
        }

        public string PatchDelimitName
        {
            get { return m_sDelimitName; }
        }

        private bool IsBackground
        {
            get { return m_bBackgroundMode; }
        }

        private void Status(etStatusCode eCode, object oMessage)
        {
            if (m_UpdateStatus != null)
            {
                m_UpdateStatus(eCode, oMessage.ToString());
            }
        }

        private cStats.cPatcherStats Stats
        {
            // Looked up by delimit name on every use rather than cached.
            get { return cStats.GetStats(m_sDelimitName); }
        }

        private void SetStats(cStats.etOverall eType, int nValue)
        {
            try
            {
                // A failure to record a stat is only logged, so it never stops a patch.
                cStats.IDictionary<cStats.etOverall, string>.Update(eType, nValue.ToString(), ref Stats.m_dicOverall);
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
        }

        #region paths
        private static string LocalPath(string sRelative)
        {
            // Manifest names use '\'; this converts them to the local separator.
            return sRelative.Replace('\\', Path.DirectorySeparatorChar);
        }

        private string RelativeName(string sPath)
        {
            // Expects sPath to lie below m_sRootDirname. With root C:\Game, the path
            // C:\Game\Data\a.dat becomes Data\a.dat.
            return sPath.Substring(m_sRootDirname.Length).TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '\\');
        }

        private string DownloadRoot
        {
            get { return Path.Combine(m_sRootDirname, "Download"); }
        }

        private string VersionFilePath
        {
            // Patches.xml sits directly in Download and is shared by all patches, while each
            // version's files go into their own subfolder.
            get { return Path.Combine(DownloadRoot, cGlobals.sPatchesXml); }
        }

        private string ManifestPath
        {
            get { return Path.Combine(GetDownloadDirname(), m_sLocalXml); }
        }

        private string LocalManifestPath
        {
            get { return Path.Combine(m_sRootDirname, m_sLocalXml); }
        }

        /// <summary>
        /// The folder of PatchURL, where the server keeps its files.
        /// </summary>
        private static string ServerURL(string sRelative)
        {
            // Keeps PatchURL up to and including its last '/', which drops the version file's
            // name. Each segment of sRelative is escaped separately, so Data\My File.dat becomes
            // Data/My%20File.dat after that base.
            string sBase = cPatcherSettings.PatchURL.Substring(0, cPatcherSettings.PatchURL.LastIndexOf('/') + 1);
            return sBase + string.Join("/", Array.ConvertAll(sRelative.Split('\\', '/'), Uri.EscapeDataString));
        }

        private string PatchURL(string sRelative)
        {
            // With m_sName X and version 5, a\b.dat is fetched from X5/a/b.dat under the server
            // base. While m_sVersion is null, the folder is just the name.
            return ServerURL(m_sName + m_sVersion + "\\" + sRelative);
        }

        public string GetDownloadDirname()
        {
            // Loads the version lazily. If the patch is not listed, m_sVersion stays null and the
            // path is Download\<name>.
            if (m_sVersion == null)
            {
                PatchAvailable();
            }
            return Path.Combine(DownloadRoot, m_sName + m_sVersion);
        }
        #endregion

        #region version file and manifest
        public static void CommunicateWithGalleNex(etCommuncationCode eCode)
        {
            cLog.Write("GalleNex: " + eCode);
        }

        public bool DownloadVersionFile()
        {
            long nBytes = 0;
            // The version file is fetched from PatchURL itself, with no progress reports, no
            // throttling and no unzipping.
            return DownloadFile(cPatcherSettings.PatchURL, DownloadRoot, cGlobals.sPatchesXml, 0, ref nBytes, new cDownloadFileControl(false, false, false));
        }

        /// <summary>
        /// The versions of Patches.xml by patch name; empty when it can't be read.
        /// </summary>
        private Dictionary<string, string> ReadVersionFile()
        {
            Dictionary<string, string> dicVersions = new Dictionary<string, string>();
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no XmlResolver, external DTDs and entities in the downloaded file are not
                // fetched.
                doc.XmlResolver = null;
                doc.Load(VersionFilePath);
                foreach (XmlElement patch in doc.GetElementsByTagName("Patch"))
                {
                    // A name listed twice keeps its last version.
                    dicVersions[patch.GetAttribute("Name")] = patch.GetAttribute("Version");
                }
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
            return dicVersions;
        }

        /// <summary>
        /// The saved version file lists this patch; a background patch only when its version is
        /// not the client's.
        /// </summary>
        public bool PatchAvailable()
        {
            Dictionary<string, string> dicVersions = ReadVersionFile();
            string sVersion, sClientVersion;
            if (!dicVersions.TryGetValue(m_sDelimitName, out sVersion))
            {
                return false;
            }
            // A background patch is refused when the client entry carries the same version. When
            // there is no client entry, it goes ahead.
            if (IsBackground && dicVersions.TryGetValue(cGlobals.sClientDelimitName, out sClientVersion) && sClientVersion == sVersion)
            {
                return false;
            }
            // m_sVersion is set only on success; a false result leaves any earlier value in place.
            m_sVersion = sVersion;
            cLog.Write(string.Format("{0} patch {1} available", m_sDelimitName, m_sVersion));
            return true;
        }

        public bool DownloadManifest(bool bShowStatus)
        {
            if (bShowStatus)
            {
                Status(etStatusCode.STATUS_UPDATE, string.Format("{0,-16} {1}", cLocalizationTable.Downloading, m_sLocalXml));
            }
            long nBytes = 0;
            cDownloadFileControl control = new cDownloadFileControl(false, false, false);
            // The .sig is fetched only if the manifest arrived. Both files land in the version's
            // download folder.
            return DownloadFile(PatchURL(m_sLocalXml), GetDownloadDirname(), m_sLocalXml, 0, ref nBytes, control)
                && DownloadFile(PatchURL(m_sLocalXml + cGlobals.SIG_EXT), GetDownloadDirname(), m_sLocalXml + cGlobals.SIG_EXT, 0, ref nBytes, control);
        }

        /// <summary>
        /// The .sig holds the manifest's MD5 in hex.
        /// </summary>
        public bool CheckDigitalSignature()
        {
            try
            {
                // Trim removes whitespace and line ends around the hex digest before it is
                // compared.
                string sSignature = File.ReadAllText(ManifestPath + cGlobals.SIG_EXT).Trim();
                using (FileStream stream = new FileStream(ManifestPath, FileMode.Open, FileAccess.Read))
                {
                    if (cGlobals.verifyMD5Hash(stream, sSignature))
                    {
                        return true;
                    }
                }
                // Reached when the digest does not match. Read errors go to the catch block and
                // also give false.
                cLog.Warning("Manifest signature mismatch: " + ManifestPath);
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
            return false;
        }

        public bool CheckManifestVersion()
        {
            string sVersion;
            // Rejects a manifest whose Version attribute differs from Patches.xml. An unreadable
            // manifest also fails and is logged with an empty version.
            if (ReadManifest(ManifestPath, out sVersion) != null && sVersion == m_sVersion)
            {
                return true;
            }
            cLog.Warning(string.Format("Manifest version {0} is not {1}", sVersion, m_sVersion));
            return false;
        }

        public void DeleteManifest()
        {
            cGlobals.DeleteFile(ManifestPath, true);
            cGlobals.DeleteFile(ManifestPath + cGlobals.SIG_EXT, true);
        }

        /// <summary>
        /// The File elements of a manifest by name; null when it can't be read.
        /// </summary>
        private static Hashtable ReadManifest(string sPath, out string sVersion)
        {
            sVersion = null;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(sPath);
                // GetAttribute returns an empty string for a missing attribute, so a manifest
                // without Version yields "" and not null.
                sVersion = doc.DocumentElement.GetAttribute("Version");
                // Keys are case-insensitive, so Data\A.dat and data\a.dat name the same file. A
                // name listed twice keeps its last element.
                Hashtable files = new Hashtable(StringComparer.OrdinalIgnoreCase);
                // GetElementsByTagName finds File elements at any depth below the root.
                foreach (XmlElement file in doc.DocumentElement.GetElementsByTagName("File"))
                {
                    cXmlElementPatching elem = new cXmlElementPatching();
                    elem.m_sFilename = file.GetAttribute("Name");
                    elem.m_sCRC = file.GetAttribute("CRC");
                    elem.m_sSize = file.GetAttribute("Size");
                    elem.m_sDownloadSize = file.GetAttribute("DownloadSize");
                    files[elem.m_sFilename] = elem;
                }
                return files;
            }
            catch (Exception e)
            {
                cLog.Warning(sPath + ": " + e.Message);
            }
            return null;
        }

        private Hashtable ReadManifest()
        {
            string sVersion;
            return ReadManifest(ManifestPath, out sVersion);
        }
        #endregion

        #region local files
        /// <summary>
        /// Built on the first GetCRC call and then shared by all instances.
        /// </summary>
        private static uint[] s_aCrcTable;

        /// <summary>
        /// CRC-32 (IEEE) of a file, in hex.
        /// </summary>
        private static string GetCRC(string sPath)
        {
            // A concurrent first call may build the table twice. Each build gives the same values,
            // and the field is assigned only after the local table is filled.
            if (s_aCrcTable == null)
            {
                uint[] aTable = new uint[256];
                for (uint n = 0; n < 256; ++n)
                {
                    uint c = n;
                    for (int k = 0; k < 8; ++k)
                    {
                        // One reflected CRC-32 step: shift right, and XOR in the polynomial when
                        // the low bit was set.
                        c = (0 != (c & 1)) ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                    }
                    aTable[n] = c;
                }
                s_aCrcTable = aTable;
            }
            // Starts at all ones and is inverted at the end, so an empty file gives 00000000.
            uint nCrc = 0xFFFFFFFF;
            byte[] aBuffer = new byte[cGlobals.CRC_BUFFER_SIZE];
            // ReadWrite sharing lets the file be read even while others have it open for writing.
            using (FileStream stream = new FileStream(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                int nRead;
                while (0 < (nRead = stream.Read(aBuffer, 0, aBuffer.Length)))
                {
                    for (int i = 0; i < nRead; ++i)
                    {
                        nCrc = s_aCrcTable[(nCrc ^ aBuffer[i]) & 0xFF] ^ (nCrc >> 8);
                    }
                }
            }
            // Eight uppercase hex digits. Callers compare the result ignoring case.
            return (nCrc ^ 0xFFFFFFFF).ToString("X8");
        }

        private static bool IsSameCRC(string sPath, string sCRC)
        {
            // A missing file counts as different without being opened.
            return File.Exists(sPath) && string.Equals(GetCRC(sPath), sCRC, StringComparison.OrdinalIgnoreCase);
        }

        private void ScanFile(string sPath)
        {
            cXmlElementPatching elem = new cXmlElementPatching();
            elem.m_sFilename = RelativeName(sPath);
            elem.m_sCRC = GetCRC(sPath);
            elem.m_sSize = new FileInfo(sPath).Length.ToString();
            // Local files are stored unzipped, so the download size is set to the file size.
            elem.m_sDownloadSize = elem.m_sSize;
            // Replaces any existing entry with the same name.
            m_LocalFiles[elem.m_sFilename] = elem;
        }

        /// <summary>
        /// Every file below the folders, sparing the ignore list.
        /// </summary>
        private List<string> ListLocalFiles(string[] aDirectories)
        {
            List<string> lFiles = new List<string>();
            foreach (string sDirectory in aDirectories)
            {
                // Folders are relative to the install root; a missing folder is skipped.
                string sPath = Path.Combine(m_sRootDirname, LocalPath(sDirectory));
                if (Directory.Exists(sPath))
                {
                    cGlobals.GenerateFileList(sPath, ref lFiles);
                }
            }
            // The ignore list is matched against the relative name with '\', not against the full
            // path.
            lFiles.RemoveAll(s => cGlobals.IgnoreList(RelativeName(s), cGlobals.aIgnoreList));
            return lFiles;
        }

        public bool ScanLocalFiles()
        {
            try
            {
                // Starts from an empty case-insensitive table, so files that are gone from disk
                // drop out.
                m_LocalFiles = new Hashtable(StringComparer.OrdinalIgnoreCase);
                List<string> lFiles = ListLocalFiles(m_aDirectories);
                Status(etStatusCode.PROGRESS_JOBS_SET_MAXIMUM, lFiles.Count);
                cLog.Write(string.Format("Scanning {0} local files of {1}", lFiles.Count, m_sName));
                for (int i = 0; i < lFiles.Count; ++i)
                {
                    Status(etStatusCode.STATUS_UPDATE, string.Format("{0,-16} {1}", cLocalizationTable.Scanning, RelativeName(lFiles[i])));
                    ScanFile(lFiles[i]);
                    Status(etStatusCode.PROGRESS_JOBS_UPDATE, i + 1);
                }
                // Saving is part of success: a scan whose table cannot be written returns false.
                return SaveLocalManifest();
            }
            catch (ApplicationExitException)
            {
                throw;
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
            return false;
        }

        /// <summary>
        /// Reads the saved table of local files; with bCheckSize a listed file whose size changed
        /// is scanned again and a missing one dropped.
        /// </summary>
        public bool LoadLocalManifest(bool bCheckSize)
        {
            string sVersion;
            Hashtable files = ReadManifest(LocalManifestPath, out sVersion);
            if (files == null)
            {
                return false;
            }
            m_LocalFiles = files;
            if (bCheckSize)
            {
                bool bChanged = false;
                // Iterates a copy of the values so entries can be removed or replaced inside the
                // loop.
                foreach (cXmlElementPatching elem in new ArrayList(files.Values))
                {
                    string sPath = Path.Combine(m_sRootDirname, LocalPath(elem.m_sFilename));
                    if (!File.Exists(sPath))
                    {
                        m_LocalFiles.Remove(elem.m_sFilename);
                        bChanged = true;
                    }
                    else if (new FileInfo(sPath).Length.ToString() != elem.m_sSize)
                    {
                        ScanFile(sPath);
                        bChanged = true;
                    }
                }
                if (bChanged)
                {
                    // The file is rewritten only when something changed; otherwise it is left as
                    // it was.
                    return SaveLocalManifest();
                }
            }
            return true;
        }

        private bool SaveLocalManifest()
        {
            try
            {
                using (XmlWriter writer = cGlobals.CreateXmlWriter(LocalManifestPath))
                {
                    writer.WriteStartElement("Manifest");
                    writer.WriteAttributeString("Name", m_sName);
                    // An empty Version is written when no version has been found.
                    writer.WriteAttributeString("Version", m_sVersion ?? "");
                    List<string> lNames = new List<string>();
                    foreach (string sName in m_LocalFiles.Keys) lNames.Add(sName);
                    // Sorted so the order in the file does not depend on the hashtable.
                    lNames.Sort(StringComparer.OrdinalIgnoreCase);
                    foreach (string sName in lNames)
                    {
                        cXmlElementPatching elem = (cXmlElementPatching)m_LocalFiles[sName];
                        writer.WriteStartElement("File");
                        writer.WriteAttributeString("Name", elem.m_sFilename);
                        writer.WriteAttributeString("CRC", elem.m_sCRC);
                        // DownloadSize is not written, so a reloaded table reads it as empty.
                        writer.WriteAttributeString("Size", elem.m_sSize);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                return true;
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
            return false;
        }

        public void DeleteLocalManifest()
        {
            cGlobals.DeleteFile(LocalManifestPath);
        }

        public bool Forcing_ScanLocalSpecificFiles()
        {
            try
            {
                // An empty list needs no scan and counts as success.
                if (0 == cGlobals.aForceScanningList.Length)
                {
                    return true;
                }
                // Entries that are folders contribute all their files; entries that are single
                // files are added in the loop below.
                List<string> lFiles = ListLocalFiles(cGlobals.aForceScanningList);
                foreach (string sForce in cGlobals.aForceScanningList)
                {
                    // The leading '\' is trimmed because Path.Combine would otherwise treat the
                    // entry as rooted and drop m_sRootDirname.
                    string sPath = Path.Combine(m_sRootDirname, LocalPath(sForce.TrimStart('\\')));
                    if (File.Exists(sPath))
                    {
                        lFiles.Add(sPath);
                    }
                }
                // Only these files are rescanned; every other entry in the table keeps its values.
                lFiles.ForEach(ScanFile);
                return SaveLocalManifest();
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
            return false;
        }
        #endregion

        #region patch
        /// <summary>
        /// The manifest's files that are missing or differ from the local table; negative when
        /// the manifest can't be read.
        /// </summary>
        public int GeneratePatchFileList()
        {
            // m_LocalFiles must already hold the local table; otherwise every file counts as
            // missing.
            Hashtable manifest = ReadManifest();
            if (manifest == null)
            {
                return -1;
            }
            Hashtable files = DownloadFileHash.Get(false);
            // The same table is reused, so a second call replaces the previous list.
            files.Clear();
            foreach (cXmlElementPatching elem in manifest.Values)
            {
                cXmlElementPatching local = (cXmlElementPatching)m_LocalFiles[elem.m_sFilename];
                // A file is listed when it is absent locally or its CRC differs, ignoring case.
                // Sizes are not compared.
                if (local == null || !string.Equals(local.m_sCRC, elem.m_sCRC, StringComparison.OrdinalIgnoreCase))
                {
                    files[elem.m_sFilename] = elem;
                }
            }
            cLog.Write(string.Format("{0}: {1} of {2} files to patch", m_sDelimitName, files.Count, manifest.Count));
            SetStats(cStats.etOverall.FILE_REQUIRED_PATCH, files.Count);
            return files.Count;
        }

        private static long ToLong(string sValue)
        {
            long nValue;
            // Unparsable or empty text leaves 0, so a missing size adds nothing.
            long.TryParse(sValue, out nValue);
            return nValue;
        }

        public bool HasFreeDiskSpace()
        {
            long nNeed = 0;
            foreach (cXmlElementPatching elem in DownloadFileHash.Get(false).Values)
            {
                // Each file needs room for its zip and for its unpacked copy. A 100-byte file with
                // a 40-byte zip adds 140.
                nNeed += ToLong(elem.m_sSize) + ToLong(elem.m_sDownloadSize);
            }
            // The drive whose root is the longest start of the install root's path.
            DriveInfo drive = null;
            foreach (DriveInfo d in DriveInfo.GetDrives())
            {
                // The longest matching root wins, so a volume mounted in a folder beneath another
                // drive is preferred.
                if (m_sRootDirname.StartsWith(d.Name, StringComparison.OrdinalIgnoreCase) && (drive == null || drive.Name.Length < d.Name.Length))
                {
                    drive = d;
                }
            }
            // When no drive matches, space is treated as unlimited and the check passes.
            long nFree = drive == null ? long.MaxValue : drive.AvailableFreeSpace;
            if (nNeed > nFree)
            {
                ShowMessageBoxOutOfDisk(nNeed, nFree);
                return false;
            }
            return true;
        }

        public void ShowMessageBoxOutOfDisk(long nNeed, long nFree)
        {
            cMessageBoxEx.Show(string.Format(cLocalizationTable.NotEnoughDiskSpace, cGlobals.FormatSizeValue(nNeed), cGlobals.FormatSizeValue(nFree)),
                               cMessageBoxEx.etID_BUTTON_TYPE.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Fetches each listed file into the download folder, or reuses the one there when its
        /// CRC matches; with bInstall moves it into the install and records it in the local table.
        /// </summary>
        public bool DownloadPatchFiles(bool bShowProgress, bool bInstall)
        {
            List<cXmlElementPatching> lFiles = new List<cXmlElementPatching>();
            long nTotal = 0;
            foreach (cXmlElementPatching elem in DownloadFileHash.Get(false).Values)
            {
                lFiles.Add(elem);
                nTotal += ToLong(elem.m_sDownloadSize);
            }
            // The ordinal sort makes the download order repeatable.
            lFiles.Sort((x, y) => string.CompareOrdinal(x.m_sFilename, y.m_sFilename));
            if (bShowProgress)
            {
                Status(etStatusCode.PROGRESS_OVERALL_SET_MAXIMUM, nTotal);
            }
            cDownloadFileControl control = new cDownloadFileControl(bShowProgress, IsBackground, true);
            int nPatched = 0;
            try
            {
                foreach (cXmlElementPatching elem in lFiles)
                {
                    // Each file first lands at its relative path in the version's download folder.
                    string sTarget = Path.Combine(GetDownloadDirname(), LocalPath(elem.m_sFilename));
                    if (bShowProgress)
                    {
                        Status(etStatusCode.PROGRESS_CURRENT_SET_MAXIMUM, ToLong(elem.m_sDownloadSize));
                    }
                    Status(etStatusCode.STATUS_UPDATE, string.Format("{0,-16} {1}", cLocalizationTable.Downloading, elem.m_sFilename));
                    // A file already in the download folder with the right CRC is reused, so an
                    // interrupted patch resumes without fetching it again.
                    bool bDone = IsSameCRC(sTarget, elem.m_sCRC);
                    if (bDone)
                    {
                        cLog.Write("Already downloaded " + elem.m_sFilename);
                        if (bShowProgress)
                        {
                            Status(etStatusCode.PROGRESS_CURRENT_UPDATE_ACCUMULATED, ToLong(elem.m_sDownloadSize));
                        }
                    }
                    // Up to RETRY_COUNT attempts; only a completed download whose unpacked file
                    // has the right CRC ends the loop.
                    for (int nTry = 0; !bDone && nTry < RETRY_COUNT; ++nTry)
                    {
                        long nBytes = 0;
                        // The server keeps each file zipped under its name plus ZIP_EXT. The zip
                        // is unpacked into the target's folder and the CRC is checked on the
                        // unpacked file, so a zip whose entry has another name never passes.
                        bDone = DownloadFile(PatchURL(elem.m_sFilename + cGlobals.ZIP_EXT), Path.GetDirectoryName(sTarget), Path.GetFileName(sTarget) + cGlobals.ZIP_EXT,
                                             ToLong(elem.m_sDownloadSize), ref nBytes, control) && IsSameCRC(sTarget, elem.m_sCRC);
                        if (!bDone)
                        {
                            cLog.Warning(string.Format("[{0}] {1} failed or CRC is not {2}", nTry + 1, elem.m_sFilename, elem.m_sCRC));
                        }
                    }
                    if (!bDone)
                    {
                        Status(etStatusCode.STATUS_UPDATE, string.Format("{0,-16} {1}", cLocalizationTable.DownloadFailed, elem.m_sFilename));
                        // A file that fails every attempt stops the whole patch. Files installed
                        // before it stay in place and are saved by the finally block.
                        return false;
                    }
                    if (bInstall)
                    {
                        Status(etStatusCode.STATUS_UPDATE, string.Format("{0,-16} {1}", cLocalizationTable.Installing, elem.m_sFilename));
                        string sInstall = Path.Combine(m_sRootDirname, LocalPath(elem.m_sFilename));
                        Directory.CreateDirectory(Path.GetDirectoryName(sInstall));
                        // The move takes the file out of the download folder. If the move fails,
                        // the method returns false.
                        if (!cGlobals.MoveFile(sTarget, sInstall, true))
                        {
                            return false;
                        }
                        // The manifest element is stored, so the table now carries the server's
                        // CRC and sizes.
                        m_LocalFiles[elem.m_sFilename] = elem;
                        cLog.Write(string.Format("Installed {0} CRC {1}", elem.m_sFilename, elem.m_sCRC));
                    }
                    SetStats(cStats.etOverall.FILE_PATCHED, ++nPatched);
                }
            }
            finally
            {
                // Runs even after a failure or an ApplicationExitException, so the files installed
                // so far are on record.
                if (bInstall)
                {
                    SaveLocalManifest();
                }
            }
            return true;
        }

        /// <summary>
        /// HTTP GET into the temporary file, then renamed to sFileName, or unzipped into
        /// sTargetDir. CLOSING ends it with ApplicationExitException; PAUSED waits.
        /// </summary>
        public bool DownloadFile(string sUrl, string sTargetDir, string sFileName, long nExpectedSize, ref long nBytes, cDownloadFileControl control)
        {
            // The temporary name is fixed per target folder. It is recorded for Cleanup before the
            // request, so a failed transfer's leftover is removed later.
            string sTemp = Path.Combine(sTargetDir, cGlobals.TEMP_DOWNLOAD_FILE);
            Stopwatch watch = Stopwatch.StartNew();
            long nReceived = 0;
            try
            {
                Directory.CreateDirectory(sTargetDir);
                lock (m_lTempFiles) m_lTempFiles.Add(sTemp);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(sUrl);
                request.UserAgent = cGlobals.HTTP_USER_AGENT;
                request.Timeout = HTTP_TIMEOUT;
                request.ReadWriteTimeout = HTTP_TIMEOUT;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream input = response.GetResponseStream())
                using (FileStream output = new FileStream(sTemp, FileMode.Create, FileAccess.Write))
                {
                    // With no expected size, the progress maximum comes from Content-Length when
                    // the server sends one.
                    if (control.m_bShowProgress && 0 >= nExpectedSize && 0 < response.ContentLength)
                    {
                        Status(etStatusCode.PROGRESS_CURRENT_SET_MAXIMUM, response.ContentLength);
                    }
                    byte[] aBuffer = new byte[cGlobals.NET_BUFFER_SIZE];
                    int nRead;
                    while (true)
                    {
                        // Pausing holds the transfer between reads; the response stays open while
                        // it waits.
                        while (cGlobals.eApplicationState == etApplicationState.PAUSED)
                        {
                            Thread.Sleep(cGlobals.BACKGROUND_PAUSE_SLEEP_TIME);
                        }
                        // Checked before every read, so closing ends a transfer within one buffer.
                        if (cGlobals.eApplicationState == etApplicationState.CLOSING)
                        {
                            throw new ApplicationExitException();
                        }
                        if (0 >= (nRead = input.Read(aBuffer, 0, aBuffer.Length)))
                        {
                            break;
                        }
                        output.Write(aBuffer, 0, nRead);
                        nReceived += nRead;
                        if (control.m_bShowProgress)
                        {
                            Status(etStatusCode.PROGRESS_CURRENT_UPDATE_ACCUMULATED, nRead);
                        }
                        // After t ms the allowance is 256 KiB × t / 1000, for example 131072 bytes
                        // at 500 ms; once past it, the loop sleeps. Max(1, …) keeps the allowance
                        // above zero at the start.
                        if (control.m_bBackground && nReceived > BACKGROUND_SPEED_LIMIT * Math.Max(1, watch.ElapsedMilliseconds) / 1000)
                        {
                            Thread.Sleep(cGlobals.BACKGROUND_PAUSE_SLEEP_TIME);
                        }
                    }
                }
                string sTarget = Path.Combine(sTargetDir, sFileName);
                // Unzipping extracts every entry relative to sTargetDir, overwriting existing
                // files, and sFileName is then not used. Without unzipping, the temporary file is
                // renamed to sFileName.
                if (control.m_bUnzip)
                {
                    using (ZipArchive archive = ZipFile.OpenRead(sTemp))
                    {
                        foreach (ZipArchiveEntry entry in archive.Entries)
                        {
                            string sEntry = Path.Combine(sTargetDir, LocalPath(entry.FullName));
                            Directory.CreateDirectory(Path.GetDirectoryName(sEntry));
                            entry.ExtractToFile(sEntry, true);
                        }
                    }
                    cGlobals.DeleteFile(sTemp, true);
                }
                else if (!cGlobals.MoveFile(sTemp, sTarget, true))
                {
                    return false;
                }
                // nBytes grows only on success, while the stats in the finally block count
                // received bytes and elapsed time for failures too.
                nBytes += nReceived;
                Stats.Accumulate(cStats.etHttp.DOWNLOAD_FILE_COUNT, 1);
                return true;
            }
            catch (ApplicationExitException)
            {
                throw;
            }
            catch (WebException e)
            {
                // Only timeouts are counted; other web errors, such as an HTTP error status, are
                // just logged.
                if (e.Status == WebExceptionStatus.Timeout)
                {
                    Stats.Accumulate(cStats.etHttp.TIME_OUTS_COUNT, 1);
                }
                cLog.Warning(sUrl + ": " + e.Message);
            }
            catch (Exception e)
            {
                cLog.Warning(sUrl + ": " + e.ToString());
            }
            finally
            {
                Stats.Accumulate(cStats.etHttp.DOWNLOAD_SIZE, nReceived);
                Stats.Accumulate(cStats.etHttp.SPEND_TIME, watch.Elapsed.Ticks);
            }
            return false;
        }

        /// <summary>
        /// Each offered region's environment file, into the install; the current region's is
        /// copied into place. A region whose file can't be fetched is left out.
        /// </summary>
        public bool DownloadEnvironmentFiles()
        {
            try
            {
                RegionSelection.EnvironmentGameCopyTargetPath = Path.Combine(m_sRootDirname, LocalPath(cGlobals.CLIENT_ENVIRONMENT));
                // The fixed client-side target is marked as owned, so DeleteUnlisted keeps it.
                m_lOwnFiles.Add(RegionSelection.EnvironmentGameCopyTargetPath);
                foreach (Region region in RegionSelection.PlayerChoices)
                {
                    string sTarget = Path.Combine(m_sRootDirname, LocalPath(region.EnvironmentGamePath));
                    long nBytes = 0;
                    // The old entry is removed first, so a region whose download fails has no path
                    // afterwards.
                    RegionSelection.EnvironmentGameTempPathsPerRegion.Remove(region);
                    if (DownloadFile(ServerURL(region.EnvironmentGamePath), Path.GetDirectoryName(sTarget), Path.GetFileName(sTarget), 0, ref nBytes, new cDownloadFileControl(false, false, false)))
                    {
                        RegionSelection.EnvironmentGameTempPathsPerRegion[region] = sTarget;
                        m_lOwnFiles.Add(sTarget);
                    }
                }
                if (cPatcherSettings.CurrentRegion != null)
                {
                    // Copies the current region's file into place, after all regions have been
                    // fetched.
                    RegionSelection.CopyEnvironmentGameForRegionInToPlace(cPatcherSettings.CurrentRegion);
                }
                return true;
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
            return false;
        }

        public bool DownloadArmasFiles()
        {
            foreach (string sFile in cGlobals.aArmasFiles)
            {
                // Stops at the first failure; files fetched before it stay recorded as owned.
                string sTargetDir = Path.Combine(m_sRootDirname, LocalPath(cGlobals.CLIENT_ARMAS));
                long nBytes = 0;
                if (!DownloadFile(ServerURL(cGlobals.REMOTE_ARMAS + "\\" + sFile), sTargetDir, sFile, 0, ref nBytes, new cDownloadFileControl(false, false, false)))
                {
                    return false;
                }
                m_lOwnFiles.Add(Path.Combine(sTargetDir, sFile));
            }
            return true;
        }
        #endregion

        #region clean up
        /// <summary>
        /// Deletes the files that the manifest doesn't list, sparing the ignore list and the files
        /// this downloader fetched besides the manifest's.
        /// </summary>
        private void DeleteUnlisted(List<string> lFiles)
        {
            // Without a readable manifest, nothing is deleted.
            Hashtable manifest = ReadManifest();
            if (manifest == null)
            {
                return;
            }
            foreach (string sPath in lFiles)
            {
                string sName = RelativeName(sPath);
                // Owned files are matched by exact full-path string. A deleted file is also
                // removed from the local table.
                if (!manifest.ContainsKey(sName) && !m_lOwnFiles.Contains(sPath))
                {
                    cGlobals.DeleteFile(sPath);
                    m_LocalFiles.Remove(sName);
                }
            }
        }

        public void DeleteOldFiles()
        {
            DeleteUnlisted(ListLocalFiles(m_aDirectories));
        }

        /// <summary>
        /// Deletes the files the manifest at sPath lists and the current one doesn't.
        /// </summary>
        public bool DeleteOldFilesByManifest(string sPath)
        {
            string sVersion;
            Hashtable old = ReadManifest(sPath, out sVersion);
            Hashtable manifest = ReadManifest();
            bool bDeleted = false;
            if (old != null && manifest != null)
            {
                foreach (string sName in old.Keys)
                {
                    // Files on the ignore list are kept even when the current manifest drops them.
                    if (!manifest.ContainsKey(sName) && !cGlobals.IgnoreList(sName, cGlobals.aIgnoreList))
                    {
                        // True if any deletion reported success.
                        bDeleted |= cGlobals.DeleteFile(Path.Combine(m_sRootDirname, LocalPath(sName)));
                    }
                }
            }
            return bDeleted;
        }

        /// <summary>
        /// Deletes the download folders of this patch whose version Patches.xml no longer lists.
        /// </summary>
        public void DeleteOldManifests()
        {
            try
            {
                if (!Directory.Exists(DownloadRoot))
                {
                    return;
                }
                // If Patches.xml cannot be read, the dictionary is empty and every folder of this
                // patch is removed.
                Dictionary<string, string> dicVersions = ReadVersionFile();
                // The pattern also matches folders of other patches whose names begin with this
                // one.
                foreach (string sDirectory in Directory.GetDirectories(DownloadRoot, m_sName + "*"))
                {
                    // The part of the folder name after m_sName is checked against every version
                    // in Patches.xml, from any patch. With name X, folder X5 stays while some
                    // patch lists version 5.
                    if (!dicVersions.ContainsValue(Path.GetFileName(sDirectory).Substring(m_sName.Length)))
                    {
                        cGlobals.DeleteDirectory(sDirectory);
                    }
                }
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
        }

        /// <summary>
        /// Deletes the package files the manifest doesn't list.
        /// </summary>
        public void DeleteOldPackages()
        {
            List<string> lFiles = ListLocalFiles(cGlobals.aPackageDirectories);
            // Keeps only files whose lowercased extension is in aPackageExtensions and whose name
            // is not in aPackageIgnore; only those files can be deleted.
            lFiles.RemoveAll(s => Array.IndexOf(cGlobals.aPackageExtensions, Path.GetExtension(s).ToLower()) < 0
                                  || Array.IndexOf(cGlobals.aPackageIgnore, Path.GetFileName(s)) >= 0);
            DeleteUnlisted(lFiles);
        }

        /// <summary>
        /// Installs the listed files that the initial patch package (a zip in the install root
        /// that the registry names) holds with a matching CRC.
        /// </summary>
        public bool PACKAGE_CD_Install(ref int nUpdatedFiles)
        {
            try
            {
                // The value is a path relative to the install root. A missing value or a missing
                // file means there is no package, and the method returns false.
                string sPackage = GameInstallationRegistry.GetRegistryValue("Installation Initial Patch");
                if (sPackage == null || !File.Exists(Path.Combine(m_sRootDirname, sPackage)))
                {
                    return false;
                }
                Hashtable files = DownloadFileHash.Get(false);
                using (ZipArchive archive = ZipFile.OpenRead(Path.Combine(m_sRootDirname, sPackage)))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        // Zip names use '/', so they are converted to '\' before the lookup in the
                        // patch list, which matches case-sensitively. Entries not on the list are
                        // skipped.
                        cXmlElementPatching elem = (cXmlElementPatching)files[entry.FullName.Replace('/', '\\')];
                        if (elem == null)
                        {
                            continue;
                        }
                        string sTemp = Path.Combine(m_sRootDirname, cGlobals.TEMP_DOWNLOAD_FILE);
                        entry.ExtractToFile(sTemp, true);
                        string sInstall = Path.Combine(m_sRootDirname, LocalPath(elem.m_sFilename));
                        Directory.CreateDirectory(Path.GetDirectoryName(sInstall));
                        // Only an entry whose CRC matches is installed and taken off the list, so
                        // the remaining files are still downloaded later.
                        if (IsSameCRC(sTemp, elem.m_sCRC) && cGlobals.MoveFile(sTemp, sInstall, true))
                        {
                            m_LocalFiles[elem.m_sFilename] = elem;
                            files.Remove(elem.m_sFilename);
                            ++nUpdatedFiles;
                        }
                        // The temporary file is deleted whether or not it was moved.
                        cGlobals.DeleteFile(sTemp, true);
                    }
                }
                // The result is whether the local table could be saved. It is saved even when no
                // entry matched.
                return SaveLocalManifest();
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
            return false;
        }

        /// <summary>
        /// Deletes the temporary files of this run.
        /// </summary>
        public void Cleanup()
        {
            lock (m_lTempFiles)
            {
                // Uses the same lock as DownloadFile's add, so a transfer on another thread cannot
                // add a path while the list is cleared.
                m_lTempFiles.ForEach(s => cGlobals.DeleteFile(s, true));
                m_lTempFiles.Clear();
            }
        }

        public void Close()
        {
            // Closing only removes temporary files; the tables stay as they are.
            Cleanup();
        }
        #endregion
    }
}
