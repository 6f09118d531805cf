using System.Collections.Generic;

namespace Hosting
{
    /// <summary>
    /// The installers of this run that asked for a reboot.
    /// </summary>
    internal static class cReboot
    {
        private static List<string> m_lInstallers = new List<string>();

        public static void SetInfo(string sName, string sVersion)
        {
            lock (m_lInstallers)
            {
                m_lInstallers.Add(sName + ":" + sVersion);
            }
        }

        public static bool HasReboot()
        {
            lock (m_lInstallers)
            {
                return 0 < m_lInstallers.Count;
            }
        }
    }
}
