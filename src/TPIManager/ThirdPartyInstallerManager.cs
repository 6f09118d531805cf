/*
 * Reads a TPI.XML list of installer entries from a folder. Each entry pairs a DLL path with a
 * setup file path, both relative to that folder. For each entry the manager loads the installer
 * from the DLL, checks whether the component is already installed or may be installed, and runs
 * its setup file. Run skips components already present, while Repair reinstalls regardless.
 * Progress is reported through deployment events raised here and per-installer events forwarded
 * from each loaded installer, with DeploymentStarted first and DeploymentFinished last even when
 * an error stops the loop.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;
using TPI;

namespace TPIManager
{
	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	public class DeploymentEventArgs : EventArgs
	{
		public DeploymentEventArgs()
		{
		}
	}

	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	public class DeploymentStartedEventArgs : DeploymentEventArgs
	{
		private int m_numInstallers;
		public DeploymentStartedEventArgs(int numInstallers)
		{
			m_numInstallers = numInstallers;
		}
		public int NumInstallers
		{
			get { return m_numInstallers; }
		}
	}

	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	public class DeploymentFinishedEventArgs : DeploymentEventArgs
	{
		public DeploymentFinishedEventArgs()
		{
		}
	}

	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	public class DeploymentErrorEventArgs : DeploymentEventArgs
	{
		private Exception m_exception;
		public DeploymentErrorEventArgs(Exception exception)
		{
			m_exception = exception;
		}
		public Exception Exception
		{
			get { return m_exception; }
		}
	}

	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	public class InstallationSkippedEventArgs : DeploymentEventArgs
	{
		private string m_installerName;
		private string m_installerVersion;
		private string m_reason;
		public InstallationSkippedEventArgs(string installerName, string installerVersion, string reason)
		{
			m_installerName = installerName;
			m_installerVersion = installerVersion;
			m_reason = reason;
		}
		public string InstallerName
		{
			get { return m_installerName; }
		}
		public string InstallerVersion
		{
			get { return m_installerVersion; }
		}
		public string Reason
		{
			get { return m_reason; }
		}
	}

	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	public sealed class ThirdParyInstallerManager
	{
		private string m_tpiPath;
		/// <summary>
		/// Key is the DLL path and Value is the setup file path, kept in file order; duplicate
		/// entries are kept and processed again.
		/// </summary>
		private List<KeyValuePair<string, string>> m_installers;

		public ThirdParyInstallerManager(string tpiPath)
		{
			string configFilePath = tpiPath + "\\TPI.XML";

			m_installers = new List<KeyValuePair<string, string>>();
			// A missing or malformed config file throws out of the constructor, since loading is
			// not wrapped in a try.
			LoadInstallerDictionary(configFilePath);
			m_tpiPath = tpiPath;
		}

		// Run third-party installers only if needed (i.e. are not already installed).
		public void Run()
		{
			RunInstallers(false);
		}

		// Run third-party installers always (i.e. reinstall).
		public void Repair()
		{
			RunInstallers(true);
		}

		public event EventHandler<DeploymentStartedEventArgs> DeploymentStarted;
		public event EventHandler<DeploymentFinishedEventArgs> DeploymentFinished;
		public event EventHandler<DeploymentErrorEventArgs> DeploymentError;
		public event EventHandler<InstallationSkippedEventArgs> InstallationSkipped;
		public event EventHandler<InstallationStartedEventArgs> InstallationStarted;
		public event EventHandler<InstallationFinishedEventArgs> InstallationFinished;
		public event EventHandler<InstallationErrorEventArgs> InstallationError;

		private void RunInstallers(bool forceInstallation)
		{
			OnDeploymentStarted();

			try
			{
				foreach (KeyValuePair<string, string> p in m_installers)
				{
					// A DLL that fails to load, or holds no installer type, yields null; any load
					// error has already been raised, and the entry is passed over with no skipped
					// event.
					IThirdPartyInstaller tpi = LoadFromDLL(m_tpiPath + "\\" + p.Key);
					if (tpi != null)
					{
						// When forceInstallation is false, IsInstalled decides whether to skip;
						// when it is true, IsInstalled is never called and only CanInstall
						// decides.
						if (!forceInstallation && tpi.IsInstalled())
						{
							OnInstallationSkipped(tpi.Name, tpi.Version, "already installed");
						}
						else
						{
							string reason;

							if (tpi.CanInstall(out reason))
							{
								// Handlers are attached to each fresh installer instance just
								// before Install, so its started, finished and error events reach
								// this manager's listeners with the installer as sender.
								tpi.InstallationStarted += new EventHandler<TPI.InstallationStartedEventArgs>(OnInstallationStarted);
								tpi.InstallationFinished += new EventHandler<TPI.InstallationFinishedEventArgs>(OnInstallationFinished);
								tpi.InstallationError += new EventHandler<TPI.InstallationErrorEventArgs>(OnInstallationError);
								tpi.Install(m_tpiPath + "\\" + p.Value);
							}
							else
							{
								OnInstallationSkipped(tpi.Name, tpi.Version, reason);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// An exception from IsInstalled, CanInstall or a listener ends the whole loop
				// here, so later entries are not processed.
				OnDeploymentError(ex);
			}
			finally
			{
				OnDeploymentFinished();
			}
		}

		private void LoadInstallerDictionary(string filename)
		{
			using XmlTextReader xtr = new XmlTextReader(filename);
			// External resolution is off, so DTD or entity references in the file are not fetched.
			xtr.XmlResolver = null;
			while (xtr.Read())
			{
				xtr.MoveToContent();
				if (xtr.NodeType == XmlNodeType.Element && xtr.Name == "InstallerInfo")
				{
					bool bName = false;
					bool bDllRelativePath = false;
					bool bSetupFileRelativePath = false;
					string dllRelativePath = "";
					string setupFileRelativePath = "";

					// Reads child elements until all three have been seen, in any order. Any other
					// element name, including the closing InstallerInfo tag, throws, so an entry
					// with only Name and DllRelativePath stops the load with "Bad TPI.XML format."
					while ((!bName || !bDllRelativePath || !bSetupFileRelativePath) && xtr.Read())
					{
						xtr.MoveToContent();
						if (xtr.Name == "Name")
						{
							bName = true;
							// The name is read to advance the reader but is not stored; names
							// reported in events come from the loaded installer.
							xtr.ReadString();
						}
						else if (xtr.Name == "DllRelativePath")
						{
							bDllRelativePath = true;
							dllRelativePath = xtr.ReadString();
						}
						else if (xtr.Name == "SetupFileRelativePath")
						{
							bSetupFileRelativePath = true;
							setupFileRelativePath = xtr.ReadString();
						}
						else
						{
							throw new ApplicationException("Bad TPI.XML format.");
						}
					}

					// False only when the document ends inside an entry, and such a partial entry
					// is dropped.
					if (bName && bDllRelativePath && bSetupFileRelativePath)
					{
						m_installers.Add(new KeyValuePair<string, string>(dllRelativePath, setupFileRelativePath));
					}
				}
			}
		}

		private IThirdPartyInstaller LoadFromDLL(string filename)
		{
			IThirdPartyInstaller thirdPartyInstaller = null;

			try
			{
				AssemblyName assemblyName = AssemblyName.GetAssemblyName(filename);
				Assembly assembly = Assembly.Load(assemblyName);
				Type[] types = assembly.GetTypes();
				for (int i = 0; i < types.Length; i++)
				{
					// Types are matched by interface name alone and every match is instantiated,
					// so the last matching type in GetTypes order wins.
					if (types[i].GetInterface("IThirdPartyInstaller") != null)
					{
						thirdPartyInstaller = assembly.CreateInstance(types[i].FullName) as IThirdPartyInstaller;
					}
				}
			}
			catch (Exception ex)
			{
				// Load failures are reported as deployment errors but not rethrown, so the caller
				// returns null and the loop moves on.
				OnDeploymentError(ex);
			}

			return thirdPartyInstaller;
		}

		private void OnDeploymentStarted()
		{
			if (null != DeploymentStarted)
			{
				// The count is the number of configured entries, not the number that will actually
				// install.
				DeploymentStarted(this, new DeploymentStartedEventArgs(m_installers.Count));
			}
		}
		private void OnDeploymentFinished()
		{
			if (null != DeploymentFinished)
			{
				DeploymentFinished(this, new DeploymentFinishedEventArgs());
			}
		}
		private void OnDeploymentError(Exception exception)
		{
			if (null != DeploymentError)
			{
				DeploymentError(this, new DeploymentErrorEventArgs(exception));
			}
		}
		private void OnInstallationStarted(object sender, TPI.InstallationStartedEventArgs e)
		{
			if (null != InstallationStarted)
			{
				InstallationStarted(sender, e);
			}
		}
		private void OnInstallationFinished(object sender, TPI.InstallationFinishedEventArgs e)
		{
			if (null != InstallationFinished)
			{
				InstallationFinished(sender, e);
			}
		}
		private void OnInstallationError(object sender, TPI.InstallationErrorEventArgs e)
		{
			if (null != InstallationError)
			{
				InstallationError(sender, e);
			}
		}
		private void OnInstallationSkipped(string installerName, string installerVersion, string reason)
		{
			if (null != InstallationSkipped)
			{
				InstallationSkipped(this, new InstallationSkippedEventArgs(installerName, installerVersion, reason));
			}
		}
	}
}
