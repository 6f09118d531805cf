using System;

namespace TPI
{
	/// <summary>
	/// A third-party installer plug-in: a DLL in the game's TPI folder that TPI.XML names.
	/// </summary>
	public interface IThirdPartyInstaller
	{
		string Name { get; }
		string Version { get; }
		bool IsInstalled();
		bool CanInstall(out string reason);
		void Install(string setupFile);
		event EventHandler<InstallationStartedEventArgs> InstallationStarted;
		event EventHandler<InstallationFinishedEventArgs> InstallationFinished;
		event EventHandler<InstallationErrorEventArgs> InstallationError;
	}
}
