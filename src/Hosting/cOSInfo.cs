using System;
using System.Collections;
using System.Management;

namespace Hosting
{
    /// <summary>
    /// Operating system and process facts from Environment.
    /// </summary>
    internal static class cOSInfo
    {
        public static int OSMajorVersion
        {
            get { return Environment.OSVersion.Version.Major; }
        }

        public static string OSVersion
        {
            get { return Environment.OSVersion.Version.ToString(); }
        }

        public static string GetOSName()
        {
            return Environment.OSVersion.VersionString;
        }

        public static string GetOSProductType()
        {
            return Environment.OSVersion.Platform.ToString();
        }

        public static string GetOSServicePack()
        {
            return Environment.OSVersion.ServicePack;
        }

        public static PatchUtility.Architecture GetProcessArchitectureEnum()
        {
            return Environment.Is64BitProcess ? PatchUtility.Architecture.x64 : PatchUtility.Architecture.x86;
        }

        public static string GetProcessArchitecture()
        {
            return GetProcessArchitectureEnum().ToString();
        }

        public static int GetNumberOfProcessors()
        {
            return Environment.ProcessorCount;
        }
    }

    /// <summary>
    /// Start-up diagnostics read through WMI.
    /// </summary>
    internal static class cOSInfoWMI
    {
        public abstract class IWin32
        {
            public delegate void PrintDelegate(string sMessage);

            private string m_sClassName;
            private string[] m_aPropertyNames;

            protected IWin32(string sClassName, params string[] aPropertyNames)
            {
                m_sClassName = sClassName;
                m_aPropertyNames = aPropertyNames;
            }

            /// <summary>
            /// The named properties of every instance of the class, as PropertyData.
            /// </summary>
            public ArrayList GetWMI(ArrayList propertyNames)
            {
                ArrayList aResult = new ArrayList();
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM " + m_sClassName))
                {
                    foreach (ManagementBaseObject mo in searcher.Get())
                    {
                        foreach (string sName in propertyNames)
                        {
                            aResult.Add(mo.Properties[sName]);
                        }
                    }
                }
                return aResult;
            }

            /// <summary>
            /// Never throws: a class WMI can't read is one line in the output.
            /// </summary>
            public void Print(PrintDelegate print)
            {
                try
                {
                    foreach (PropertyData pd in GetWMI(new ArrayList(m_aPropertyNames)))
                    {
                        print(m_sClassName + "." + pd.Name + ": " + pd.Value);
                    }
                }
                catch (Exception e)
                {
                    print(m_sClassName + ": " + e.GetType().Name + " " + e.Message);
                }
            }
        }

        public class Win32_OperatingSystem : IWin32
        {
            public Win32_OperatingSystem() : base("Win32_OperatingSystem", "Caption", "Version", "CSDVersion", "OSArchitecture", "TotalVisibleMemorySize", "FreePhysicalMemory") { }
        }

        public class Win32_Processor : IWin32
        {
            public Win32_Processor() : base("Win32_Processor", "Name", "NumberOfCores", "MaxClockSpeed") { }
        }

        public class Win32_ComputerSystem : IWin32
        {
            public Win32_ComputerSystem() : base("Win32_ComputerSystem", "Manufacturer", "Model", "TotalPhysicalMemory") { }
        }

        public class Win32_NetworkAdapterConfiguration : IWin32
        {
            public Win32_NetworkAdapterConfiguration() : base("Win32_NetworkAdapterConfiguration", "Description", "MACAddress") { }
        }

        public class Win32_LogicalDisk : IWin32
        {
            public Win32_LogicalDisk() : base("Win32_LogicalDisk", "Name", "FileSystem", "Size", "FreeSpace") { }
        }

        public class Win32_VideoController : IWin32
        {
            public Win32_VideoController() : base("Win32_VideoController", "Name", "DriverVersion", "AdapterRAM") { }
        }

        public class Win32_SoundDevice : IWin32
        {
            public Win32_SoundDevice() : base("Win32_SoundDevice", "Name", "Manufacturer") { }
        }
    }
}
