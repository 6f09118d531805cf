/*
 * Holds the launcher's displayed words as key-to-text dictionaries, and loads, saves and swaps
 * them per language. cLocalizationTable.Initialize registers the built-in English words through
 * Add. FileLoad then rescans the language folders, layers the default language's file and the
 * chosen language's file into those dictionaries, and keeps the language it replaces, which
 * ExchangeWords uses to retranslate text already shown. All state is static and shared:
 * m_dicDefault, m_dicCurrent and m_dicPrevious are read by Get and ExchangeWords, and m_lLanguages
 * is read by the language-list methods after InitLanguage fills it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml;

namespace Hosting
{
    /// <summary>
    /// The launcher's words. A language is a folder Localization\&lt;Language&gt;\ holding
    /// GetLocalizationFileName(language): Word elements (Key, Value) and the GUI element.
    /// </summary>
    internal static class cLocalization
    {
        /// <summary>
        /// Element name shared by LoadWords and FileSave, so reading and writing use the same file
        /// format.
        /// </summary>
        private const string WORD = "Word";

        /// <summary>
        /// Fallback words: the first Add of each key fills it, and the default language's file
        /// overwrites it on every FileLoad; it is never cleared.
        /// </summary>
        private static Dictionary<string, string> m_dicDefault = new Dictionary<string, string>();
        /// <summary>
        /// Words of the language in use; after FileLoad it starts as a copy of m_dicDefault with
        /// the chosen language's words laid over it.
        /// </summary>
        private static Dictionary<string, string> m_dicCurrent = new Dictionary<string, string>();
        /// <summary>
        /// Starts as the same instance as m_dicCurrent, so before the first FileLoad, ExchangeWords
        /// with bToLocal set finds every word equal to itself and changes nothing.
        /// </summary>
        private static Dictionary<string, string> m_dicPrevious = m_dicCurrent;
        /// <summary>
        /// Filled only by InitLanguage; the index accessors below read it in its ordinal sort
        /// order.
        /// </summary>
        private static List<string> m_lLanguages = new List<string>();
        private static Random m_Random = new Random();

        /// <summary>
        /// Joins the application directory, the root folder and the language with the platform
        /// separator, e.g. root "Localization" and language "German" give the Localization, German
        /// folder under the application directory.
        /// </summary>
        private static string GetLanguageDirectory(string sMetaRootLanguageFolder, string sLanguage)
        {
            return cGlobals.APPLICATION_DIRECTORY + Path.DirectorySeparatorChar + sMetaRootLanguageFolder + Path.DirectorySeparatorChar + sLanguage;
        }

        public static string GetLocalizationFileName(string sLanguage)
        {
            // The file name repeats the folder name, so language German is read from German.xml
            // inside the German folder.
            return sLanguage + ".xml";
        }

        /// <summary>
        /// The default language's words, then the language's over them: a word the language's
        /// file lacks, or a missing file, leaves the default word.
        /// </summary>
        public static void FileLoad(string sMetaRootLanguageFolder, string sDefaultLanguage, string sLanguage)
        {
            // Rescanning first keeps the language list in step with the folders on disk at each
            // load.
            InitLanguage(sMetaRootLanguageFolder);
            // The default file is laid over m_dicDefault rather than replacing it, so keys only
            // Initialize registered survive, and keys in the file win.
            LoadWords(sMetaRootLanguageFolder, sDefaultLanguage, m_dicDefault);
            // Must run before m_dicCurrent is replaced, because it keeps the outgoing language so
            // that ExchangeWords can map its words to the new ones.
            m_dicPrevious = m_dicCurrent;
            m_dicCurrent = new Dictionary<string, string>(m_dicDefault);
            // Case-sensitive comparison; when the names are equal, the copy already holds the
            // default words, so the second load is skipped.
            if (sLanguage != sDefaultLanguage)
            {
                LoadWords(sMetaRootLanguageFolder, sLanguage, m_dicCurrent);
            }
        }

        private static void LoadWords(string sMetaRootLanguageFolder, string sLanguage, Dictionary<string, string> dicWords)
        {
            // The callback table is keyed by element name; only Word elements are handled here,
            // and the lambda writes into whichever dictionary the caller passed.
            Dictionary<string, cGlobals.sFunctor> dicCallback = new Dictionary<string, cGlobals.sFunctor>(1);
            dicCallback[WORD] = new cGlobals.sFunctor(reader =>
            {
                string sKey = reader.GetAttribute("Key");
                // A Word without Key is skipped, a missing Value is stored as the empty string,
                // and a repeated key keeps the last value read.
                if (sKey != null)
                {
                    dicWords[sKey] = reader.GetAttribute("Value") ?? "";
                }
            });
            cGlobals.LoadXml(GetLanguageDirectory(sMetaRootLanguageFolder, sLanguage) + Path.DirectorySeparatorChar + GetLocalizationFileName(sLanguage), ref dicCallback);
        }

        /// <summary>
        /// Every folder below the root that holds its language's file, sorted.
        /// </summary>
        public static void InitLanguage(string sMetaRootLanguageFolder)
        {
            // Cleared up front so a failed scan leaves an empty list rather than a stale one.
            m_lLanguages.Clear();
            try
            {
                string sRoot = cGlobals.APPLICATION_DIRECTORY + Path.DirectorySeparatorChar + sMetaRootLanguageFolder;
                // Directory.GetDirectories throws when the root folder is missing; the catch below
                // then logs the error and the list stays empty.
                foreach (string sDirectory in Directory.GetDirectories(sRoot))
                {
                    string sLanguage = Path.GetFileName(sDirectory);
                    // A folder counts only when it holds its own-named file, e.g. French.xml
                    // inside the French folder; an empty or differently named folder is ignored.
                    if (File.Exists(Path.Combine(sDirectory, GetLocalizationFileName(sLanguage))))
                    {
                        m_lLanguages.Add(sLanguage);
                    }
                }
                // The ordinal sort fixes the index order that GetLanguage exposes.
                m_lLanguages.Sort(StringComparer.Ordinal);
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
        }

        public static int GetLanguageCount()
        {
            return m_lLanguages.Count;
        }

        public static string GetLanguage(int nIndex)
        {
            // Throws ArgumentOutOfRangeException for an index outside 0 to GetLanguageCount()
            // minus one.
            return m_lLanguages[nIndex];
        }

        public static bool IsExistLanguage(string sLanguage)
        {
            // Case-insensitive, unlike the name comparison in FileLoad, so "german" matches a
            // folder named German.
            return m_lLanguages.Exists(s => string.Equals(s, sLanguage, StringComparison.OrdinalIgnoreCase));
        }

        public static string GetLanguageRandom(string sDefaultLanguage)
        {
            if (0 == m_lLanguages.Count)
            {
                return sDefaultLanguage;
            }
            // Random.Next(n) returns 0 to n-1, so with three languages index 0, 1 or 2 is picked.
            return m_lLanguages[m_Random.Next(m_lLanguages.Count)];
        }

        /// <summary>
        /// A word of the current language; the first one added for a key is also its default.
        /// </summary>
        public static void Add(string sKey, string sValue)
        {
            // The current word is always overwritten, so calling Add after FileLoad replaces a
            // loaded translation with the given text.
            m_dicCurrent[sKey] = sValue;
            if (!m_dicDefault.ContainsKey(sKey))
            {
                m_dicDefault[sKey] = sValue;
            }
        }

        /// <summary>
        /// The key itself when no language has the word.
        /// </summary>
        public static string Get(string sKey)
        {
            string sValue;
            // Looks in the current language first, then in the defaults, then returns the key
            // itself, so an unregistered key such as "Foo" is shown as "Foo".
            if (m_dicCurrent.TryGetValue(sKey, out sValue) || m_dicDefault.TryGetValue(sKey, out sValue))
            {
                return sValue;
            }
            return sKey;
        }

        /// <summary>
        /// Swaps whole phrases, longest first: with bToLocal the words of the language loaded
        /// before (the default one at first) become the current language's, without it the
        /// current language's become the default ones.
        /// </summary>
        public static string ExchangeWords(string sText, bool bToLocal)
        {
            if (string.IsNullOrEmpty(sText))
            {
                return sText;
            }
            // bToLocal picks the pair of dictionaries: previous to current for text shown before a
            // language change, or current to default to turn shown text back into default-language
            // words.
            Dictionary<string, string> dicFrom = bToLocal ? m_dicPrevious : m_dicCurrent;
            Dictionary<string, string> dicTo = bToLocal ? m_dicCurrent : m_dicDefault;
            List<string> lKeys = new List<string>(dicFrom.Keys);
            // Source words are ordered by the length of their text, longest first, so a phrase is
            // replaced whole before a shorter word inside it: "minutes" must be replaced before
            // "minute", or it would become the new word for minute followed by a stray "s".
            lKeys.Sort((x, y) => cGlobals.CompareExchangeWordsByLengthDesc(dicFrom[x], dicFrom[y]));
            foreach (string sKey in lKeys)
            {
                string sTo;
                string sFrom = dicFrom[sKey];
                // An empty source is skipped because string.Replace throws on an empty old value,
                // and keys missing from the target or with identical text are left alone. Replace
                // is ordinal and case-sensitive, and it also changes matches inside longer words.
                if (0 < sFrom.Length && dicTo.TryGetValue(sKey, out sTo) && sFrom != sTo)
                {
                    sText = sText.Replace(sFrom, sTo);
                }
            }
            return sText;
        }

        public static void FileSave(string sMetaRootLanguageFolder, string sLanguage)
        {
            try
            {
                string sDirectory = GetLanguageDirectory(sMetaRootLanguageFolder, sLanguage);
                // CreateDirectory does nothing when the folder exists, and it creates the folder
                // when a new language is saved.
                Directory.CreateDirectory(sDirectory);
                using (XmlWriter writer = cGlobals.CreateXmlWriter(sDirectory + Path.DirectorySeparatorChar + GetLocalizationFileName(sLanguage)))
                {
                    writer.WriteStartElement("Localization");
                    // m_dicCurrent is written, which after FileLoad includes the default words
                    // copied into it, so the file holds every key; sorting keeps the output order
                    // stable between saves.
                    List<string> lKeys = new List<string>(m_dicCurrent.Keys);
                    lKeys.Sort(StringComparer.Ordinal);
                    foreach (string sKey in lKeys)
                    {
                        writer.WriteStartElement(WORD);
                        writer.WriteAttributeString("Key", sKey);
                        writer.WriteAttributeString("Value", m_dicCurrent[sKey]);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
            }
            catch (Exception e)
            {
                // Any failure to create or write the file is logged and not rethrown, so the
                // caller gets no signal.
                cLog.Warning(e.ToString());
            }
        }

        public static void Print()
        {
            // Logs each current word as "[key] value", in dictionary enumeration order.
            foreach (KeyValuePair<string, string> kv in m_dicCurrent)
            {
                cLog.Write(string.Format("[{0}] {1}", kv.Key, kv.Value));
            }
        }
    }

    /// <summary>
    /// One property per word the launcher shows, each the current language's word for its key.
    /// </summary>
    internal static class cLocalizationTable
    {
        /// <summary>
        /// CallerMemberName fills sKey with the calling property's name, so each property below
        /// looks up the key equal to its own name; renaming a property changes the key it reads.
        /// </summary>
        private static string Get([CallerMemberName] string sKey = null)
        {
            return cLocalization.Get(sKey);
        }

        /// <summary>
        /// Registers the English words, the defaults of every language.
        /// </summary>
        public static void Initialize()
        {
            // The left column is the key and must match a property name below; the right column is
            // the English text.
            string[,] aWords =
            {
                { "OK", "OK" }, { "Cancel", "Cancel" }, { "Abort", "Abort" }, { "Retry", "Retry" }, { "Ignore", "Ignore" },
                { "RebootNow", "Reboot now" }, { "RebootLater", "Reboot later" },
                { "ARebootIsRequiredInOrderToContinue", "A reboot is required in order to continue." },
                { "PleaseRerunTheLauncherAfterRebooting", " Please rerun the launcher after rebooting." },
                { "Done", "Done" }, { "ERROR", "Error" }, { "Installing", "Installing" }, { "Downloading", "Downloading" },
                { "Scanning", "Scanning" }, { "Time", "Time" }, { "Remaining", "Remaining" }, { "Complete", "Complete" },
                { "Speed", "Speed" }, { "Minute", "minute" }, { "Minutes", "minutes" }, { "Days", "days" }, { "Unknown", "unknown" },
                { "ToolTipOption", "Options" }, { "ToolTipLanguage", "Language" }, { "ToolTipRepair", "Repair" },
                { "FailedToStart", "Failed to start" }, { "FileNotFound", "File not found:" }, { "DownloadFailed", "Download failed" },
                { "PatchServerISOffline", "Patch server is offline" }, { "OperatingSystemUnsupported", "This operating system is not supported." },
                { "CannotContinueDueToTheFollowingError", "cannot continue due to the following error" },
                { "ToRunGameYouMustBeLoggedInWithAdministratorRightsWeApologizeForAnyInconvenience", "To run the game you must be logged in with administrator rights. We apologize for any inconvenience." },
                { "NotEnoughDiskSpace", "There is not enough space on the disk. Required: {0}, available: {1}." },
                { "BackgroundPatchAvailable", "Background patch available" }, { "BackgroundPatchDownloadComplete", "Background patch download complete" },
                { "LauncherScanFailed", "Launcher scan failed" }, { "ClientScanFailed", "Client scan failed" },
                { "LauncherManifestDownloadFailed", "Launcher manifest download failed" }, { "ClientManifestDownloadFailed", "Client manifest download failed" },
                { "BackgroundLocalManifestLoadFailed", "Background local manifest load failed" },
                { "LauncherManifestSignatureIsInvalid", "Launcher manifest signature is invalid" }, { "ClientManifestSignatureIsInvalid", "Client manifest signature is invalid" },
                { "BackgroundManifestSignatureIsInvalid", "Background manifest signature is invalid" },
                { "LauncherManifestVersionIsInvalid", "Launcher manifest version is invalid" }, { "ClientManifestVersionIsInvalid", "Client manifest version is invalid" },
                { "BackgroundManifestVersionIsInvalid", "Background manifest version is invalid" },
                { "LauncherManifestIsInvalid", "Launcher manifest is invalid" }, { "ClientManifestIsInvalid", "Client manifest is invalid" },
                { "BackgroundManifestIsInvalid", "Background manifest is invalid" },
            };
            // GetLength(0) is the row count. Going through Add makes these words the defaults for
            // keys not yet known and also overwrites current words, so calling this after FileLoad
            // replaces loaded translations with English.
            for (int i = 0; i < aWords.GetLength(0); ++i)
            {
                cLocalization.Add(aWords[i, 0], aWords[i, 1]);
            }
        }

        /// <summary>
        /// Each getter looks its word up again on every read, so after a FileLoad the same property
        /// returns the new language's word.
        /// </summary>
        public static string OK { get { return Get(); } }
        public static string Cancel { get { return Get(); } }
        public static string Abort { get { return Get(); } }
        public static string Retry { get { return Get(); } }
        public static string Ignore { get { return Get(); } }
        public static string RebootNow { get { return Get(); } }
        public static string RebootLater { get { return Get(); } }
        public static string ARebootIsRequiredInOrderToContinue { get { return Get(); } }
        public static string PleaseRerunTheLauncherAfterRebooting { get { return Get(); } }
        public static string Done { get { return Get(); } }
        public static string ERROR { get { return Get(); } }
        public static string Installing { get { return Get(); } }
        public static string Downloading { get { return Get(); } }
        public static string Scanning { get { return Get(); } }
        public static string Time { get { return Get(); } }
        public static string Remaining { get { return Get(); } }
        public static string Complete { get { return Get(); } }
        public static string Speed { get { return Get(); } }
        public static string Minute { get { return Get(); } }
        public static string Minutes { get { return Get(); } }
        public static string Days { get { return Get(); } }
        public static string Unknown { get { return Get(); } }
        public static string ToolTipOption { get { return Get(); } }
        public static string ToolTipLanguage { get { return Get(); } }
        public static string ToolTipRepair { get { return Get(); } }
        public static string FailedToStart { get { return Get(); } }
        public static string FileNotFound { get { return Get(); } }
        public static string DownloadFailed { get { return Get(); } }
        public static string PatchServerISOffline { get { return Get(); } }
        public static string OperatingSystemUnsupported { get { return Get(); } }
        public static string CannotContinueDueToTheFollowingError { get { return Get(); } }
        public static string ToRunGameYouMustBeLoggedInWithAdministratorRightsWeApologizeForAnyInconvenience { get { return Get(); } }
        /// <summary>
        /// The English text holds the format items {0} and {1}, which a translated value has to
        /// keep as well.
        /// </summary>
        public static string NotEnoughDiskSpace { get { return Get(); } }
        public static string BackgroundPatchAvailable { get { return Get(); } }
        public static string BackgroundPatchDownloadComplete { get { return Get(); } }
        public static string LauncherScanFailed { get { return Get(); } }
        public static string ClientScanFailed { get { return Get(); } }
        public static string LauncherManifestDownloadFailed { get { return Get(); } }
        public static string ClientManifestDownloadFailed { get { return Get(); } }
        public static string BackgroundLocalManifestLoadFailed { get { return Get(); } }
        public static string LauncherManifestSignatureIsInvalid { get { return Get(); } }
        public static string ClientManifestSignatureIsInvalid { get { return Get(); } }
        public static string BackgroundManifestSignatureIsInvalid { get { return Get(); } }
        public static string LauncherManifestVersionIsInvalid { get { return Get(); } }
        public static string ClientManifestVersionIsInvalid { get { return Get(); } }
        public static string BackgroundManifestVersionIsInvalid { get { return Get(); } }
        public static string LauncherManifestIsInvalid { get { return Get(); } }
        public static string ClientManifestIsInvalid { get { return Get(); } }
        public static string BackgroundManifestIsInvalid { get { return Get(); } }
    }
}
