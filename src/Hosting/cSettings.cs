using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Hosting
{
    /// <summary>
    /// Base of the settings classes: reads one XML attribute into a value. A null attribute
    /// (absent) leaves the value as it is; bad text throws.
    /// </summary>
    internal class cSettings
    {
        public static void SetAttributeValue(string sAttribute, ref int nValue)
        {
            if (sAttribute != null) nValue = cConvertType.Value<int>(sAttribute);
        }

        public static void SetAttributeValue(string sAttribute, ref string sValue)
        {
            if (sAttribute != null) sValue = sAttribute;
        }

        public static void SetAttributeValue(string sAttribute, ref bool bValue)
        {
            if (sAttribute != null) bValue = cConvertType.Value<bool>(sAttribute);
        }
    }

    /// <summary>
    /// launcher.config (Settings, LanguageMappingTable) and environment.config (EnvironmentSettings).
    /// </summary>
    internal class cPatcherSettings : cSettings
    {
        /// <summary>
        /// The current language; Set applies the mapping table's notes page and game parameters.
        /// </summary>
        internal class cLanguage
        {
            private string m_sName = "English";

            /// <summary>
            /// The name is trimmed and matched ignoring case. A name the table lacks is kept as it
            /// is, and the notes page and parameters stay.
            /// </summary>
            public void Set(string sName)
            {
                m_sName = sName.Trim();
                foreach (cLanguageMapping mapping in m_lLanguageMappingTable)
                {
                    if (string.Equals(mapping.m_sName, m_sName, StringComparison.OrdinalIgnoreCase))
                    {
                        m_sName = mapping.m_sName;
                        NotesURL = mapping.m_sNotesURL;
                        cClientSettings.sParameters = mapping.m_sParameters;
                        return;
                    }
                }
            }

            public override string ToString()
            {
                return m_sName;
            }
        }

        internal class cLanguageMapping
        {
            public string m_sName = "";
            public string m_sNotesURL = "";
            public string m_sParameters = "";
        }

        public static string PatchURL = "";
        public static string NotesURL = "";
        public static cLanguage Language = new cLanguage();
        public static Region CurrentRegion;
        public static bool m_bLogReportEnabled = true;
        public static bool m_bRegionSelectionEnabled = true;
        public static string m_sCrashReportURL = "";
        public static string m_sCrashReportReporter = "";
        public static string m_sLogReportURL = "";
        public static string m_sLogReportReporter = "";

        private static List<cLanguageMapping> m_lLanguageMappingTable = new List<cLanguageMapping>();

        /// <summary>
        /// PatchURL and NotesURL of the element the reader is on.
        /// </summary>
        public static void LoadEnvironment(XmlReader reader)
        {
            SetAttributeValue(reader.GetAttribute("PatchURL"), ref PatchURL);
            SetAttributeValue(reader.GetAttribute("NotesURL"), ref NotesURL);
            cLog.Write(string.Format("PatchURL:{0}, NotesURL:{1}", PatchURL, NotesURL));
        }

        public static void Load(XmlReader reader)
        {
            string sLanguage = null;
            SetAttributeValue(reader.GetAttribute("Language"), ref sLanguage);
            SetAttributeValue(reader.GetAttribute("LogReportEnabled"), ref m_bLogReportEnabled);
            SetAttributeValue(reader.GetAttribute("RegionSelectionEnabled"), ref m_bRegionSelectionEnabled);
            SetAttributeValue(reader.GetAttribute("CrashReportURL"), ref m_sCrashReportURL);
            SetAttributeValue(reader.GetAttribute("CrashReportReporter"), ref m_sCrashReportReporter);
            SetAttributeValue(reader.GetAttribute("LogReportURL"), ref m_sLogReportURL);
            SetAttributeValue(reader.GetAttribute("LogReportReporter"), ref m_sLogReportReporter);
            if (sLanguage != null)
            {
                Language.Set(sLanguage);
            }
            cLog.Write(string.Format("Language:{0}, LogReportEnabled:{1}, RegionSelectionEnabled:{2}", Language, m_bLogReportEnabled, m_bRegionSelectionEnabled));
        }

        /// <summary>
        /// One Language element per language: Name, NotesURL, Parameters. The current language is
        /// applied again, since Settings may come before the table.
        /// </summary>
        public static void LoadLanguageMappingTable(XmlReader reader)
        {
            m_lLanguageMappingTable.Clear();
            using (XmlReader subtree = reader.ReadSubtree())
            {
                while (subtree.Read())
                {
                    if (subtree.NodeType == XmlNodeType.Element && subtree.Name == "Language")
                    {
                        cLanguageMapping mapping = new cLanguageMapping();
                        SetAttributeValue(subtree.GetAttribute("Name"), ref mapping.m_sName);
                        SetAttributeValue(subtree.GetAttribute("NotesURL"), ref mapping.m_sNotesURL);
                        SetAttributeValue(subtree.GetAttribute("Parameters"), ref mapping.m_sParameters);
                        m_lLanguageMappingTable.Add(mapping);
                    }
                }
            }
            Language.Set(Language.ToString());
        }

        public static void Save(string sFilename)
        {
            try
            {
                using (XmlWriter writer = cGlobals.CreateXmlWriter(sFilename))
                {
                    writer.WriteStartElement("Launcher");
                    writer.WriteStartElement("Settings");
                    writer.WriteAttributeString("Language", Language.ToString());
                    writer.WriteAttributeString("LogReportEnabled", m_bLogReportEnabled.ToString());
                    writer.WriteAttributeString("RegionSelectionEnabled", m_bRegionSelectionEnabled.ToString());
                    writer.WriteAttributeString("CrashReportURL", m_sCrashReportURL);
                    writer.WriteAttributeString("CrashReportReporter", m_sCrashReportReporter);
                    writer.WriteAttributeString("LogReportURL", m_sLogReportURL);
                    writer.WriteAttributeString("LogReportReporter", m_sLogReportReporter);
                    writer.WriteEndElement();
                    writer.WriteStartElement("LanguageMappingTable");
                    foreach (cLanguageMapping mapping in m_lLanguageMappingTable)
                    {
                        writer.WriteStartElement("Language");
                        writer.WriteAttributeString("Name", mapping.m_sName);
                        writer.WriteAttributeString("NotesURL", mapping.m_sNotesURL);
                        writer.WriteAttributeString("Parameters", mapping.m_sParameters);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
        }

        public static void SaveEnvironment(string sFilename)
        {
            try
            {
                using (XmlWriter writer = cGlobals.CreateXmlWriter(sFilename))
                {
                    writer.WriteStartElement("Environment");
                    writer.WriteStartElement("EnvironmentSettings");
                    writer.WriteAttributeString("PatchURL", PatchURL);
                    writer.WriteAttributeString("NotesURL", NotesURL);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
        }
    }

    /// <summary>
    /// The game client's executable, relative to the install root, and its parameters.
    /// </summary>
    internal static class cClientSettings
    {
        public static string sBaseExecutablePath = @"Binaries\Stonehold.exe";
        public static string sExecutablePath = sBaseExecutablePath;
        private static string s64BitExecutablePath = @"Binaries\Win64\Stonehold.exe";
        public static bool Is64Bit = false;
        public static string sParameters = "";

        /// <summary>
        /// The 64-bit client on a 64-bit OS where that file exists, else the 32-bit one.
        /// </summary>
        public static void LoadGameClientExecutePath()
        {
            Is64Bit = Environment.Is64BitOperatingSystem && File.Exists(Path.Combine(cGlobals.GetParentDir(), s64BitExecutablePath));
            sExecutablePath = Is64Bit ? s64BitExecutablePath : sBaseExecutablePath;
            cLog.Write("Game client: " + sExecutablePath);
        }
    }
}
