/*
 * Finds this installation's numbered subkey under a shared HKLM key and reads and writes string
 * values in it or in the shared key itself. The shared key lies under Wow6432Node when that node
 * exists. Init compares each numbered subkey's Installation Path with the parent directory and
 * registers a new subkey when none matches. KeyPath runs Init lazily, so the per-installation
 * getters and setters may be called before it. Failures are logged and turned into null or false
 * results, never exceptions.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace Hosting
{
    /// <summary>
    /// This installation's values under HKLM\SOFTWARE\[Wow6432Node\]GalleNex\SHG\&lt;n&gt;, the subkey whose
    /// "Installation Path" is the install root.
    /// </summary>
    internal static class GameInstallationRegistry
    {
        private const string INSTALLATION_PATH = "Installation Path";
        private const string INSTALLATION_LANGUAGE = "Installation Language";
        private const string INSTALLATION_REGION = "Installation Region";
        private const string INSTALLATION_ENVIRONMENT = "Installation Environment";

        private static string m_sSharedKeyPath;
        private static string m_sKeyPath;

        private static string SharedKeyPath
        {
            get
            {
                if (m_sSharedKeyPath == null)
                {
                    // Checked once and cached in m_sSharedKeyPath. Apart from the Wow6432Node
                    // segment, both paths are the same.
                    m_sSharedKeyPath = cModifyRegistry.IsExistSubKey(Registry.LocalMachine, "SOFTWARE\\Wow6432Node")
                        ? @"SOFTWARE\Wow6432Node\GalleNex\SHG" : @"SOFTWARE\GalleNex\SHG";
                }
                return m_sSharedKeyPath;
            }
        }

        public static void Init()
        {
            try
            {
                string sRoot = cGlobals.GetParentDir();
                cModifyRegistry oRegistry = new cModifyRegistry();
                // Subkeys are visited in the order GetSortedListSubKeyOneStep returns. The first
                // whose Installation Path equals sRoot as an exact, case-sensitive string wins.
                string[] aSubKeys = oRegistry.GetSortedListSubKeyOneStep(Registry.LocalMachine, SharedKeyPath);
                foreach (string sSubKey in aSubKeys)
                {
                    object oPath = oRegistry.Read(Registry.LocalMachine, SharedKeyPath + "\\" + sSubKey, INSTALLATION_PATH);
                    if (oPath != null && oPath.ToString() == sRoot)
                    {
                        m_sKeyPath = SharedKeyPath + "\\" + sSubKey;
                        return;
                    }
                }
                // A new installation takes the first number no other installation uses.
                int nIndex = 0;
                // Names are compared as strings. With subkeys "0", "1" and "3" the loop stops at
                // 2, and a subkey named "02" does not reserve 2.
                while (Array.IndexOf(aSubKeys, nIndex.ToString()) >= 0)
                {
                    ++nIndex;
                }
                // m_sKeyPath is set before the key is written. If creating the key throws, this
                // process still uses the new path, and a later SetValue creates the key.
                m_sKeyPath = SharedKeyPath + "\\" + nIndex;
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(m_sKeyPath))
                {
                    key.SetValue(INSTALLATION_PATH, sRoot);
                }
                cLog.Write("Registered installation " + m_sKeyPath + ": " + sRoot);
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
        }

        private static string KeyPath
        {
            get
            {
                // A failed Init leaves m_sKeyPath null, so every later access tries Init again; if
                // it fails again, callers go on with a null path.
                if (m_sKeyPath == null)
                {
                    Init();
                }
                return m_sKeyPath;
            }
        }

        private static string GetValue(string sKeyPath, string sName)
        {
            try
            {
                // Any value kind becomes text through ToString. An absent value and a read failure
                // both give null, so callers cannot tell them apart.
                object oValue = new cModifyRegistry().Read(Registry.LocalMachine, sKeyPath, sName);
                return oValue == null ? null : oValue.ToString();
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
            return null;
        }

        private static bool SetValue(string sKeyPath, string sName, string sValue)
        {
            try
            {
                // CreateSubKey opens the key or creates it along with any missing parents, so a
                // write also works for a key that does not exist yet.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(sKeyPath))
                {
                    key.SetValue(sName, sValue);
                }
                return true;
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
            return false;
        }

        /// <summary>
        /// Null when the value is absent.
        /// </summary>
        public static string GetRegistryValue(string sName)
        {
            return GetValue(KeyPath, sName);
        }

        public static bool SetRegistryValue(string sName, string sValue)
        {
            return SetValue(KeyPath, sName, sValue);
        }

        public static bool RemoveRegistryValue(string sName)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(KeyPath, true))
                {
                    if (key != null)
                    {
                        // With false, DeleteValue does not throw for an absent value. So true
                        // means the key exists, not that a value was removed. A missing key gives
                        // false.
                        key.DeleteValue(sName, false);
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
            return false;
        }

        public static string GetSharedRegistryValue(string sName)
        {
            return GetValue(SharedKeyPath, sName);
        }

        public static bool SetSharedRegistryValue(string sName, string sValue)
        {
            return SetValue(SharedKeyPath, sName, sValue);
        }

        /// <summary>
        /// The language is kept as a LANGID; an absent or unknown one gives sDefaultLanguage.
        /// </summary>
        public static string GetRegistryLanguage(string sDefaultLanguage)
        {
            UInt16 nLangId;
            // TryParse fails on null, so an absent value falls back to the default. Stored text
            // such as "abc" falls back the same way.
            if (UInt16.TryParse(GetRegistryValue(INSTALLATION_LANGUAGE), out nLangId))
            {
                string sLanguage = cLanguageIdentifier.ConvertLanguage(nLangId);
                // An empty name from ConvertLanguage is treated as an unknown id.
                if (0 < sLanguage.Length)
                {
                    return sLanguage;
                }
            }
            return sDefaultLanguage;
        }

        /// <summary>
        /// A language with no LANGID stores sDefaultLanguage's; false when neither has one.
        /// </summary>
        public static bool SetRegistryLanguage(string sDefaultLanguage, string sLanguage)
        {
            UInt16 nLangId = cLanguageIdentifier.ConvertLanguage(sLanguage);
            // Zero means no id. The default language's id is tried next, and if that is zero too,
            // nothing is written.
            if (0 == nLangId)
            {
                nLangId = cLanguageIdentifier.ConvertLanguage(sDefaultLanguage);
            }
            if (0 == nLangId)
            {
                cLog.Warning("No language id for " + sLanguage);
                return false;
            }
            return SetRegistryValue(INSTALLATION_LANGUAGE, nLangId.ToString());
        }

        public static Region GetRegistryRegion()
        {
            // Region.FromString receives null when the value is absent.
            return Region.FromString(GetRegistryValue(INSTALLATION_REGION));
        }

        public static bool SetRegistryRegion(Region region)
        {
            return SetRegistryValue(INSTALLATION_REGION, region.ToString());
        }

        /// <summary>
        /// The environment of the first installation (by subkey name) that records one; null
        /// when none does.
        /// </summary>
        public static string GetFirstInstallationEnvironment()
        {
            // Reads every installation's subkey, not only this one's, in the order the listing
            // returns.
            foreach (string sSubKey in new cModifyRegistry().GetSortedListSubKeyOneStep(Registry.LocalMachine, SharedKeyPath))
            {
                string sEnvironment = GetValue(SharedKeyPath + "\\" + sSubKey, INSTALLATION_ENVIRONMENT);
                if (sEnvironment != null)
                {
                    return sEnvironment;
                }
            }
            return null;
        }
    }
}
