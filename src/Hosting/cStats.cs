/*
 * Collects patch statistics for three patch kinds (launcher, client, background) and writes them
 * to the log, first as aligned text and then as an XML block. CreatePatcherStats must run first,
 * because it fills the static map that GetStats, Print, IsReport and IsPatchFail all read, and a
 * missing entry throws. Each cPatcherStats keeps every figure as a string in two enum-keyed
 * dictionaries, and the nested IDictionary helpers render them in either form. XML output goes
 * through the static m_xmlWriter, which only WriteXML opens. Print also sends at most one log
 * report per process.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Hosting
{
    [ComVisibleAttribute(false)]
    public static class cStats
    {
        /// <summary>
        /// Names the three stat sets; their ToString names are the keys of m_PatcherStats.
        /// </summary>
        public enum etStatus
        {
            Launcher,
            Client,
            Background
        }

        public enum etOutput
        {
            NORMAL = 0,
            XML
        }

        /// <summary>
        /// Values start at 100 so that no etOverall key matches an etHttp case (0 to 4) in the
        /// integer switch of Print(KeyValuePair); new members must stay outside that range.
        /// </summary>
        public enum etOverall
        {
            PATCH_SUCCESS = 100,
            FILE_REQUIRED_PATCH,
            FILE_PATCHED
        }

        private const int nDefault_etOverallType = 100;

        /// <summary>
        /// Numbered 0 to 4 in declaration order; Print(KeyValuePair) compares keys by these
        /// integers, and sorted output follows this order.
        /// </summary>
        public enum etHttp
        {
            SPEND_TIME,
            DOWNLOAD_SIZE,
            DOWNLOAD_FILE_COUNT,
            AVERAGE_DOWNLOAD,
            TIME_OUTS_COUNT,
        }

        private const int nDefault_etHttp = 200;

        public const short nSkipReportByPatchSecond = 2;

        /// <summary>
        /// One stat set. Every value is a string: counters are decimal text, SPEND_TIME is TimeSpan
        /// text and PATCH_SUCCESS is a bool word.
        /// </summary>
        public class cPatcherStats
        {
            //overall calls
            public Dictionary<etOverall, String> m_dicOverall = new Dictionary<etOverall, String>();
            public Dictionary<etHttp, String> m_dicHTTP = new Dictionary<etHttp, String>();

            //initialize all structure
            public cPatcherStats()
            {
                // Seeds every key except AVERAGE_DOWNLOAD, which only exists after
                // CalculateBeforePrint. PATCH_SUCCESS starts as "FALSE", so the set counts as
                // failed until something marks it successful.
                IDictionary<etOverall, String>.Update(etOverall.PATCH_SUCCESS, "FALSE", ref m_dicOverall);
                IDictionary<etOverall, String>.Update(etOverall.FILE_REQUIRED_PATCH, "0", ref m_dicOverall);
                IDictionary<etOverall, String>.Update(etOverall.FILE_PATCHED, "0", ref m_dicOverall);

                IDictionary<etHttp, String>.Update(etHttp.SPEND_TIME, "0", ref m_dicHTTP);
                IDictionary<etHttp, String>.Update(etHttp.DOWNLOAD_SIZE, "0", ref m_dicHTTP);
                IDictionary<etHttp, String>.Update(etHttp.DOWNLOAD_FILE_COUNT, "0", ref m_dicHTTP);
                IDictionary<etHttp, String>.Update(etHttp.TIME_OUTS_COUNT, "0", ref m_dicHTTP);
            }

            /// <summary>
            /// True when FILE_PATCHED parses to a nonzero unsigned number; "3" gives true, while
            /// "0" or text that fails to parse (result left at 0) gives false.
            /// </summary>
            public bool IsReport()
            {
                Boolean bFound = false;
                UInt32 result;
                UInt32.TryParse(m_dicOverall[etOverall.FILE_PATCHED], out result);
                if (result == 0)
                {
                    bFound = false;
                }
                else
                {
                    bFound = true;
                }

                return bFound;
            }

            public bool IsPatchFail()
            {
                return !IsPatchSuccess();
            }

            /// <summary>
            /// Boolean.TryParse ignores case, so the seeded "FALSE" reads as false; an unparseable
            /// value also gives false and therefore counts as a failure.
            /// </summary>
            bool IsPatchSuccess()
            {
                bool b;
                Boolean.TryParse(m_dicOverall[etOverall.PATCH_SUCCESS], out b);
                return b;
            }

            /// <summary>
            /// Overall figures print before HTTP figures; XML output needs m_xmlWriter open, which
            /// holds only inside WriteXML.
            /// </summary>
            public void Print(etOutput outType)
            {
                IDictionary<etOverall, String>.Print(ref m_dicOverall, outType);
                IDictionary<etHttp, String>.Print(ref m_dicHTTP, outType);
            }

            /// <summary>
            /// Average speed is size divided by seconds: DOWNLOAD_SIZE "1048576" with SPEND_TIME
            /// "00:00:04" stores "262144". A zero size or zero time stores "0" instead, which also
            /// avoids dividing by zero.
            /// </summary>
            public void CalculateBeforePrint()
            {
                if (cConvertType.Value<long>(m_dicHTTP[etHttp.DOWNLOAD_SIZE]) != 0 && 0 != cConvertType.Value<TimeSpan>(m_dicHTTP[etHttp.SPEND_TIME]).TotalSeconds)
                {
                    m_dicHTTP[etHttp.AVERAGE_DOWNLOAD] = (cConvertType.Value<long>(m_dicHTTP[etHttp.DOWNLOAD_SIZE]) / cConvertType.Value<TimeSpan>(m_dicHTTP[etHttp.SPEND_TIME]).TotalSeconds).ToString();
                }
                else
                {
                    m_dicHTTP[etHttp.AVERAGE_DOWNLOAD] = "0";
                }
            }

            /// <summary>
            /// Adds nData to the running value for the key. For SPEND_TIME, nData is ticks of 100
            /// ns, so 10000000 adds one second and "00:00:01" becomes "00:00:02". A key not yet
            /// present is set to nData instead.
            /// </summary>
            public void Accumulate(etHttp type, long nData)
            {
                switch (type)
                {
                    case etHttp.SPEND_TIME:
                        {
                            string strData = "";
                            if (false == m_dicHTTP.TryGetValue(type, out strData))
                            {
                                m_dicHTTP[type] = new TimeSpan(nData).ToString();
                            }
                            else
                            {
                                m_dicHTTP[type] = (cConvertType.Value<TimeSpan>(m_dicHTTP[type]) + (new TimeSpan(nData))).ToString();
                            }
                        }
                        break;

                    case etHttp.DOWNLOAD_SIZE:
                    case etHttp.DOWNLOAD_FILE_COUNT:
                    case etHttp.TIME_OUTS_COUNT:
                        {
                            string strData = "";
                            if (false == m_dicHTTP.TryGetValue(type, out strData))
                            {
                                m_dicHTTP[type] = nData.ToString();
                            }
                            else
                            {
                                m_dicHTTP[type] = (cConvertType.Value<long>(m_dicHTTP[type]) + nData).ToString();
                            }
                        }
                        break;
                    // Derived only by CalculateBeforePrint, so accumulating into it does nothing.
                    case etHttp.AVERAGE_DOWNLOAD:
                        break;
                }
            }
        };

        /// <summary>
        /// Generic update and print helpers. Inside cStats this nested name is found before the
        /// framework interface of the same name, so the calls here reach these methods.
        /// </summary>
        public static class IDictionary<L, R>
        {
            /// <summary>
            /// Overwrites an existing key instead of throwing as Add would.
            /// </summary>
            public static void Update(L l, R r, ref Dictionary<L, R> dic)
            {
                dic[l] = r;
            }

            /// <summary>
            /// Builds the heading from the key type's name, such as "[STATS] etHttp" for text. XML
            /// gets just "etHttp" as an element name, because element names cannot contain spaces
            /// or brackets.
            /// </summary>
            public static void Print(ref Dictionary<L, R> dic, etOutput outType)
            {
                try
                {
                    string strType = "[STATS] " + typeof(L).UnderlyingSystemType.Name;
                    if (etOutput.XML == outType)
                    {
                        strType = typeof(L).UnderlyingSystemType.Name;
                    }
                    IDictionary<L, R>.Print(strType, ref dic, outType);
                }
                catch (Exception e)
                {
                    cLog.Warning(e.ToString());
                }
            }

            /// <summary>
            /// Writes nothing, not even the heading, for an empty dictionary. Keys are copied and
            /// sorted first so output order is stable, and enums sort by numeric value. In XML each
            /// entry becomes an attribute of one element named by str.
            /// </summary>
            public static void Print(string str, ref Dictionary<L, R> dic, etOutput outType)
            {
                try
                {
                    if (0 < dic.Count)
                    {
                        if (etOutput.XML == outType)
                        {
                            m_xmlWriter.WriteStartElement(str);
                        }
                        else
                        {
                            cLog.LineSpace(1);
                            cLog.Write(str);
                        }

                        List<L> lstSortedKeyPath = new List<L>(dic.Keys);
                        lstSortedKeyPath.Sort();
                        foreach (L l in lstSortedKeyPath)
                        {
                            R r = dic[l];
                            IDictionary<L, R>.Print(new KeyValuePair<L, R>(l, r), outType);
                        }

                        if (etOutput.XML == outType)
                        {
                            m_xmlWriter.WriteEndElement();
                        }
                    }
                }
                catch (Exception e)
                {
                    cLog.Warning(e.ToString());
                }
            }

            /// <summary>
            /// The etHttp keys that have a special format go to their writers. Every other key,
            /// including all etOverall keys and the two count keys, falls through to plain output
            /// with the key left-aligned in 25 characters.
            /// </summary>
            public static void Print(KeyValuePair<L, R> kv, etOutput outType)
            {
                try
                {
                    if (kv.Key is Enum)
                    {
                        int leftType = Convert.ToInt32(kv.Key);

                        switch (leftType)
                        {
                            case (int)etHttp.SPEND_TIME:
                                IDictionary<L, R>.WriteFormatToTimeSpan(kv, 0, outType);
                                return;
                            case (int)etHttp.DOWNLOAD_SIZE:
                                IDictionary<L, R>.WriteFormatToSize(kv, 0, outType);
                                return;
                            case (int)etHttp.AVERAGE_DOWNLOAD:
                                IDictionary<L, R>.WriteFormatToSpeed(kv, 0, outType);
                                return;
                        }
                    }

                    if (etOutput.XML == outType)
                    {
                        m_xmlWriter.WriteAttributeString(kv.Key.ToString(), kv.Value.ToString());
                    }
                    else
                    {
                        cLog.Write("[STATS] " + String.Format("{0,-25}\t{1}", kv.Key.ToString(), kv.Value.ToString()));
                    }
                }
                catch (Exception e)
                {
                    cLog.Warning(e.ToString());
                }
            }

            /// <summary>
            /// Parses the stored text back into a TimeSpan, leaving zero if that fails. XML gets
            /// the TimeSpan text and the log gets cGlobals.FormatTimeValue.
            /// </summary>
            static void WriteFormatToTimeSpan(KeyValuePair<L, R> kv, int nIndent, etOutput outType)
            {
                TimeSpan span;
                TimeSpan.TryParse(kv.Value.ToString(), out span);
                if (etOutput.XML == outType)
                {
                    m_xmlWriter.WriteAttributeString(kv.Key.ToString(), span.ToString());
                }
                else
                {
                    cLog.Write("[STATS] " + String.Format("{0}{1,-25}\t{2}", IndentTab(nIndent), kv.Key.ToString(), cGlobals.FormatTimeValue(span)));
                }
            }

            /// <summary>
            /// Parses as a double, leaving zero if that fails. XML keeps the plain number, while
            /// text output goes through cGlobals.FormatSizeValue.
            /// </summary>
            static void WriteFormatToSize(KeyValuePair<L, R> kv, int nIndent, etOutput outType)
            {
                double size;
                double.TryParse(kv.Value.ToString(), out size);
                if (etOutput.XML == outType)
                {
                    m_xmlWriter.WriteAttributeString(kv.Key.ToString(), size.ToString());
                }
                else
                {
                    cLog.Write("[STATS] " + String.Format("{0}{1,-25}\t{2}", IndentTab(nIndent), kv.Key.ToString(), cGlobals.FormatSizeValue(size)));
                }
            }

            /// <summary>
            /// Same pattern as the size writer, with cGlobals.FormatSpeedValue for text output.
            /// </summary>
            static void WriteFormatToSpeed(KeyValuePair<L, R> kv, int nIndent, etOutput outType)
            {
                double speed;
                Double.TryParse(kv.Value.ToString(), out speed);
                if (etOutput.XML == outType)
                {
                    m_xmlWriter.WriteAttributeString(kv.Key.ToString(), speed.ToString());
                }
                else
                {
                    cLog.Write("[STATS] " + String.Format("{0}{1,-25}\t{2}", IndentTab(nIndent), kv.Key.ToString(), cGlobals.FormatSpeedValue(speed)));
                }
            }

            /// <summary>
            /// Returns nIndent tab characters; every caller here passes 0, so the prefix is empty.
            /// </summary>
            static string IndentTab(int nIndent)
            {
                string temp = "";
                for (int i = 0; i < nIndent; i++)
                {
                    temp += "\t";
                }

                return temp;
            }
        };

        /// <summary>
        /// Keyed by etStatus names and empty until CreatePatcherStats runs.
        /// </summary>
        static Dictionary<String, cPatcherStats> m_PatcherStats = new Dictionary<String, cPatcherStats>();

        /// <summary>
        /// Clearing first lets this run again to reset all figures, since Add would throw on a key
        /// that is already present.
        /// </summary>
        public static void CreatePatcherStats()
        {
            try
            {
                if (0 < m_PatcherStats.Count)
                {
                    m_PatcherStats.Clear();
                }

                m_PatcherStats.Add(etStatus.Launcher.ToString(), new cPatcherStats());
                m_PatcherStats.Add(etStatus.Client.ToString(), new cPatcherStats());
                m_PatcherStats.Add(etStatus.Background.ToString(), new cPatcherStats());
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
        }

        /// <summary>
        /// Routes the name through etStatus so the lookup key is an enum name. Throws
        /// KeyNotFoundException if CreatePatcherStats has not filled the map.
        /// </summary>
        public static cPatcherStats GetStats(string strStatus)
        {
            etStatus outType;
            cConvertType.TryParseEnum<etStatus>(strStatus, out outType);
            return m_PatcherStats[outType.ToString()];
        }

        /// <summary>
        /// Static and never reset, not even by CreatePatcherStats, so the report goes out at most
        /// once per process.
        /// </summary>
        static bool m_bHasSentLogReport = false;
        public static bool HasSentLogReport
        {
            get { return m_bHasSentLogReport; }
        }
        /// <summary>
        /// Averages are computed first so AVERAGE_DOWNLOAD exists and is current in both the text
        /// and the XML output. The report step has its own try block, so a failure while printing
        /// does not stop it.
        /// </summary>
        public static void Print()
        {
            try
            {
                GetStats(etStatus.Launcher.ToString()).CalculateBeforePrint();
                GetStats(etStatus.Client.ToString()).CalculateBeforePrint();
                GetStats(etStatus.Background.ToString()).CalculateBeforePrint();

                cLog.Write("[STATS] " + String.Format("{0,-25}\t{1,-25}\t{2,-25}", cGlobals.GetAssembly().Name, cGlobals.GetAssembly().Version, cGlobals.GetAssemblyFileVersion()));
                cLog.Write("[STATS] " + String.Format("{0,-25}", "\t ==LAUNCHER PATCH=="));
                GetStats(etStatus.Launcher.ToString()).Print(etOutput.NORMAL);
                cLog.LineSpace(2);
                cLog.Write("[STATS] " + String.Format("{0,-25}", "\t ==CLIENT PATCH=="));
                GetStats(etStatus.Client.ToString()).Print(etOutput.NORMAL);
                cLog.LineSpace(2);
                cLog.Write("[STATS] " + String.Format("{0,-25}", "\t ==BACKGROUND PATCH=="));
                GetStats(etStatus.Background.ToString()).Print(etOutput.NORMAL);
                cStats.WriteXML();
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }

            // A report needs all four conditions: status not "restart_start", reporting enabled,
            // at least one set with a nonzero FILE_PATCHED, and no report sent yet.
            try
            {
                // do not report when restart
                if (!("restart_start" == Program.LauncherStatus) && cPatcherSettings.m_bLogReportEnabled && IsReport() && !m_bHasSentLogReport)
                {
                    // One set whose PATCH_SUCCESS is not true makes the whole report "Failed", so
                    // a set left at its seeded "FALSE" fails it even when the others succeeded.
                    if (IsPatchFail())
                    {
                        cLog.ReportLog("Launcher log report", String.Format("{0}, {1} {2}", "Failed", "Application", cGlobals.eApplicationState.ToString()));
                    }
                    else
                    {
                        cLog.ReportLog("Launcher log report", String.Format("{0}, {1} {2}", "Success", "Application", cGlobals.eApplicationState.ToString()));
                    }

                    // Set only after ReportLog returns, so a throwing report leaves the flag clear
                    // and a later Print may try again.
                    m_bHasSentLogReport = true;
                }
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
        }

        /// <summary>
        /// True when any set has patched at least one file.
        /// </summary>
        public static bool IsReport()
        {
            if (GetStats(etStatus.Launcher.ToString()).IsReport() || GetStats(etStatus.Client.ToString()).IsReport() || GetStats(etStatus.Background.ToString()).IsReport())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True when any set is not marked successful.
        /// </summary>
        public static bool IsPatchFail()
        {
            if (GetStats(etStatus.Launcher.ToString()).IsPatchFail() || GetStats(etStatus.Client.ToString()).IsPatchFail() || GetStats(etStatus.Background.ToString()).IsPatchFail())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Shared writer used by every XML Print call. It is assigned and disposed inside
        /// WriteXML's using block, so XML printing works only during that call.
        /// </summary>
        public static XmlWriter m_xmlWriter;
        /// <summary>
        /// Writes nothing when cLog.Out is null. Otherwise it writes a STATS element with name,
        /// version and file-version attributes, holding one Patch element per set. The second
        /// argument of WriteStartElement is a namespace URI, so each Patch carries an xmlns of
        /// Launcher, Client or Background and contains etOverall and etHttp elements.
        /// </summary>
        public static void WriteXML()
        {
            try
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.NewLineOnAttributes = true;
                settings.Indent = true;
                settings.Encoding = Encoding.UTF8;

                if (null != cLog.Out)
                {
                    using (m_xmlWriter = XmlWriter.Create(cLog.Out, settings))
                    {
                        m_xmlWriter.WriteStartDocument();
                        m_xmlWriter.WriteStartElement("STATS");
                        m_xmlWriter.WriteAttributeString("Assembly", cGlobals.GetAssembly().Name);
                        m_xmlWriter.WriteAttributeString("Version", cGlobals.GetAssembly().Version.ToString());
                        m_xmlWriter.WriteAttributeString("FileVersion", cGlobals.GetAssemblyFileVersion());
                        m_xmlWriter.WriteStartElement("Patch", "Launcher");
                        GetStats(etStatus.Launcher.ToString()).Print(etOutput.XML);
                        m_xmlWriter.WriteEndElement();
                        m_xmlWriter.WriteStartElement("Patch", "Client");
                        GetStats(etStatus.Client.ToString()).Print(etOutput.XML);
                        m_xmlWriter.WriteEndElement();
                        m_xmlWriter.WriteStartElement("Patch", "Background");
                        GetStats(etStatus.Background.ToString()).Print(etOutput.XML);
                        m_xmlWriter.WriteEndElement();
                        m_xmlWriter.WriteEndElement();
                        m_xmlWriter.WriteEndDocument();
                    }
                }
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
        }
    }
}
