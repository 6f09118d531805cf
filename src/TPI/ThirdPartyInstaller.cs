/*
 * Base type for plug-in installers of third-party components. Each subclass reports whether its
 * component is present and may be installed, and maps a setup program's exit code to an
 * InstallationResult. Install runs the setup file as a hidden child process with the stored
 * options and blocks until it exits. It raises the started event and then either the finished
 * event or the error event, so callers learn of failures only through events. Registry helpers
 * check HKLM keys and pass value reads and writes to GameInstallationRegistry. The event-args
 * types carry the installer name and version plus a result or an exception.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;
using Hosting;

namespace TPI
{
	/// <summary>
	/// Holds the outcome of one setup run, fixed at construction: whether it succeeded, the exit
	/// code it came from, and whether a restart is needed.
	/// </summary>
	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	public class InstallationResult
	{
		private bool m_success;
		private int m_returningCode;
		private bool m_restart;
		public InstallationResult(bool success, int returningCode, bool restart)
		{
			m_success = success;
			m_returningCode = returningCode;
			m_restart = restart;
		}
		public bool Success
		{
			get { return m_success; }
		}
		public int ReturningCode
		{
			get { return m_returningCode; }
		}
		public bool Restart
		{
			get { return m_restart; }
		}
	}

	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	public abstract class ThirdPartyInstaller : IThirdPartyInstaller
	{
		protected string m_name;
		protected string m_version;
		protected string m_commandLineOptions;

		public ThirdPartyInstaller(string name, string version, string commandLineOptions)
		{
			m_name = name;
			m_version = version;
			m_commandLineOptions = commandLineOptions;
		}

		public string Name
		{
			get { return m_name; }
		}
		public string Version
		{
			get { return m_version; }
		}

		public abstract bool IsInstalled();
		public abstract bool CanInstall(out string reason);
		/// <summary>
		/// Receives the raw exit code once the setup process ends; only the subclass decides which
		/// codes count as success or need a restart.
		/// </summary>
		protected abstract InstallationResult GetInstallationResult(int returningCode);

		/// <summary>
		/// Static, so every installer sees the same value: the first installation environment the
		/// registry helper returns.
		/// </summary>
		public static string InstallationEnvironment
		{
			get
			{
				return GameInstallationRegistry.GetFirstInstallationEnvironment();
			}
		}

		public virtual void Install(string setupFile)
		{
			try
			{
				using Process process = new Process();
				// start the child process.
				process.StartInfo.FileName = setupFile;
				process.StartInfo.Arguments = m_commandLineOptions;
				process.StartInfo.CreateNoWindow = true;
				process.StartInfo.ErrorDialog = false;
				// With shell execution off, setupFile must name an executable rather than a
				// document, and CreateNoWindow takes effect.
				process.StartInfo.UseShellExecute = false;
				process.EnableRaisingEvents = true;
				process.Start();
				// Raised only after Start succeeds; if Start throws, listeners get an error event
				// with no started event before it.
				OnStarted();
				// wait until it is finished
				process.WaitForExit();
				// record the exit code
				OnFinished(GetInstallationResult(process.ExitCode));
			}
			catch (Exception ex)
			{
				// Failures such as a missing setup file reach callers only through
				// InstallationError, and Install itself returns normally.
				OnError(ex); // don't re-throw
			}
		}

		public event EventHandler<InstallationStartedEventArgs> InstallationStarted;
		public event EventHandler<InstallationFinishedEventArgs> InstallationFinished;
		public event EventHandler<InstallationErrorEventArgs> InstallationError;

		protected void OnStarted()
		{
			if (null != InstallationStarted)
			{
				InstallationStarted(this, new InstallationStartedEventArgs(m_name, m_version));
			}
		}
		protected void OnFinished(InstallationResult installationResult)
		{
			if (null != InstallationFinished)
			{
				InstallationFinished(this, new InstallationFinishedEventArgs(m_name, m_version, installationResult));
			}
		}
		protected void OnError(Exception exception)
		{
			if (null != InstallationError)
			{
				InstallationError(this, new InstallationErrorEventArgs(m_name, m_version, exception));
			}
		}

		protected bool FindKey(string key)
		{
			bool bResult;
			try
			{
				using RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(key);
				// A missing key yields null rather than an exception, so only failures such as
				// denied access raise the error event and return false.
				bResult = (registryKey != null);
			}
			catch (Exception ex)
			{
				OnError(ex); // don't re-throw
				bResult = false;
			}
			return bResult;
		}
		protected bool SetValue(string valueName, string value)
		{
			return GameInstallationRegistry.SetRegistryValue(valueName, value);
		}
		protected string GetValue(string valueName)
		{
			return GameInstallationRegistry.GetRegistryValue(valueName);
		}
		protected bool SetSharedValue(string valueName, string value)
		{
			return GameInstallationRegistry.SetSharedRegistryValue(valueName, value);
		}
		protected static string GetSharedValue(string valueName)
		{
			return GameInstallationRegistry.GetSharedRegistryValue(valueName);
		}
	}

	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	public abstract class ThirdPartyInstallerEventArgs : EventArgs
	{
		private string m_installerName;
		private string m_installerVersion;
		public ThirdPartyInstallerEventArgs(string installerName, string installerVersion)
		{
			m_installerName = installerName;
			m_installerVersion = installerVersion;
		}
		public string InstallerName
		{
			get { return m_installerName; }
		}
		public string InstallerVersion
		{
			get { return m_installerVersion; }
		}
	}
	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	public class InstallationStartedEventArgs : ThirdPartyInstallerEventArgs
	{
		public InstallationStartedEventArgs(string installerName, string installerVersion) :
			base(installerName, installerVersion)
		{
		}
	}
	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	public class InstallationFinishedEventArgs : ThirdPartyInstallerEventArgs
	{
		private InstallationResult m_installationResult;
		public InstallationFinishedEventArgs(string installerName, string installerVersion, InstallationResult installationResult) :
			base(installerName, installerVersion)
		{
			m_installationResult = installationResult;
		}
		public InstallationResult InstallationResult
		{
			get { return m_installationResult; }
		}
	}
	/// <summary>
	/// Carries the exception caught by Install or FindKey, along with the name and version of the
	/// installer that raised it.
	/// </summary>
	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	public class InstallationErrorEventArgs : ThirdPartyInstallerEventArgs
	{
		private Exception m_exception;
		public InstallationErrorEventArgs(string installerName, string installerVersion, Exception exception) :
			base(installerName, installerVersion)
		{
			m_exception = exception;
		}
		public Exception Exception
		{
			get { return m_exception; }
		}
	}
}
