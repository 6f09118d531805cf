using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Hosting
{
    internal class cModifyRegistry
    {
        public static bool IsExistSubKey(RegistryKey baseKey, string sSubKey)
        {
            using (RegistryKey key = baseKey.OpenSubKey(sSubKey))
            {
                return key != null;
            }
        }

        /// <summary>
        /// Null when the key or the value is absent.
        /// </summary>
        public object Read(RegistryKey baseKey, string sSubKey, string sName)
        {
            using (RegistryKey key = baseKey.OpenSubKey(sSubKey))
            {
                return key == null ? null : key.GetValue(sName);
            }
        }

        /// <summary>
        /// The names of the key's direct subkeys, sorted; empty when the key is absent.
        /// </summary>
        public string[] GetSortedListSubKeyOneStep(RegistryKey baseKey, string sSubKey)
        {
            using (RegistryKey key = baseKey.OpenSubKey(sSubKey))
            {
                if (key == null)
                {
                    return new string[0];
                }
                List<string> lNames = new List<string>(key.GetSubKeyNames());
                lNames.Sort(StringComparer.Ordinal);
                return lNames.ToArray();
            }
        }
    }
}
