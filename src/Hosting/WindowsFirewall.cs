/*
 * Adds Windows Firewall authorized-application entries for the two game executables and, on 32-bit
 * clients, the voice service executable, each path built from the parent directory. Every path
 * goes through one helper. It creates the firewall manager and an authorized-application object
 * from their COM class IDs, names the entry with a fixed prefix plus the file name, adds it to the
 * current profile, and logs either success or a warning instead of throwing.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Hosting
{
	static class WindowsFirewall
	{
		public static void WhitelistGameAndVivoxService()
		{
			WhitelistExecutableWithPath(cGlobals.GetParentDir() + Path.DirectorySeparatorChar + cClientSettings.sExecutablePath);
            WhitelistExecutableWithPath(cGlobals.GetParentDir() + Path.DirectorySeparatorChar + cClientSettings.sBaseExecutablePath);
            // 64-bit doesn't have a voice service
            if (!cClientSettings.Is64Bit)
            {
                WhitelistExecutableWithPath(cGlobals.GetParentDir() + Path.DirectorySeparatorChar + cGlobals.VIVOX_SERVICE_PATH);
            }
		}

		static void WhitelistExecutableWithPath(string applicationPath)
		{
			const string CLSID_FIREWALL_MANAGER = "{304CE942-6E39-40D8-943A-B913C40C9CD4}";
			const string CLSID_AUTHORIZED_APPLICATION = "{EC9846B3-2762-4A6B-A214-6ACB603462D2}";
			
			string applicationName = "LORVELIX: " + Path.GetFileName(applicationPath);
            string message = string.Format("Adding a firewall exception for '{0}' ({1})", applicationName, applicationPath);
            try
            {
			    NetFwTypeLib.INetFwMgr manager = (NetFwTypeLib.INetFwMgr)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid(CLSID_FIREWALL_MANAGER)));
			    NetFwTypeLib.INetFwAuthorizedApplication authorizedApplication = (NetFwTypeLib.INetFwAuthorizedApplication)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid(CLSID_AUTHORIZED_APPLICATION)));
			
			    authorizedApplication.Name = applicationName;
			    authorizedApplication.ProcessImageFileName = applicationPath;
			    // Only the current profile's list is changed; a failure here or in the COM
			    // creation above is logged and swallowed, so the caller still goes on to the next
			    // path.
			    manager.LocalPolicy.CurrentProfile.AuthorizedApplications.Add(authorizedApplication);

                cLog.Write(message + " succeeded");
            }
            catch (Exception ex)
            {
                cLog.Warning(message + "failed: " + ex.ToString());
            }
		}
	}
}
