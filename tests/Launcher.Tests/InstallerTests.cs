/*
 * Checks that ThirdParyInstallerManager loads a plug-in named in a folder's TPI.XML, runs its
 * setup once, skips it when IsInstalled turns true, maps setup exit codes to results and reports a
 * missing setup as an error. Manager builds that folder for each test and records every manager
 * event as text in m_lEvents, so each test can compare the whole order of events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TPI;
using TPIManager;
using Xunit;

namespace Launcher.Tests
{
    /// <summary>
    /// A plug-in as game data brings one: the manager finds it in this assembly's DLL.
    /// </summary>
    public class TestRuntimeInstaller : ThirdPartyInstaller
    {
        /// <summary>
        /// Static because the manager, not the test, constructs the installer; Manager sets it
        /// before the manager is built.
        /// </summary>
        public static string Folder;

        public TestRuntimeInstaller() : base("Test Runtime", "2.0", "/quiet") { }

        public override bool IsInstalled() { return File.Exists(Path.Combine(Folder, "installed")); }

        public override bool CanInstall(out string reason) { reason = ""; return true; }

        /// <summary>
        /// Success is 0 or a reboot code, and Restart is true only for a reboot code. For example
        /// 3010 reaches here as 194 once the shell keeps its low byte (3010 - 11 × 256 = 194), and
        /// that still counts as success with a reboot.
        /// </summary>
        protected override InstallationResult GetInstallationResult(int returningCode)
        {
            // 3010 asks for a reboot; a Linux exit code keeps only its low byte, 194.
            bool bRestart = returningCode == 3010 || returningCode == 194;
            return new InstallationResult(returningCode == 0 || bRestart, returningCode, bRestart);
        }
    }

    public class InstallerTests
    {
        readonly List<string> m_lEvents = new List<string>();

        ThirdParyInstallerManager Manager(int nExitCode)
        {
            string sTpi = Temp.Dir();
            TestRuntimeInstaller.Folder = sTpi;
            // The manager loads the TestRuntime.dll that TPI.XML names, so copying this assembly
            // there makes TestRuntimeInstaller the plug-in it finds.
            File.Copy(typeof(TestRuntimeInstaller).Assembly.Location, Path.Combine(sTpi, "TestRuntime.dll"));
            Temp.Write(sTpi, "TPI.XML", "<ThirdPartyInstallers><InstallerInfo><Name>Test Runtime</Name><DllRelativePath>TestRuntime.dll</DllRelativePath>"
                                      + "<SetupFileRelativePath>setup.sh</SetupFileRelativePath></InstallerInfo></ThirdPartyInstallers>");
            // The script appends its arguments to setup.txt, creates the marker file IsInstalled
            // looks for, and exits with the chosen code.
            Temp.Script(sTpi, "setup.sh", "echo \"$@\" >> \"" + sTpi + "/setup.txt\"; touch \"" + sTpi + "/installed\"; exit " + nExitCode);
            var manager = new ThirdParyInstallerManager(sTpi);
            manager.InstallationStarted += (s, e) => m_lEvents.Add("started " + e.InstallerName);
            manager.InstallationFinished += (s, e) => m_lEvents.Add(string.Format("finished {0} {1} {2}", e.InstallationResult.Success, e.InstallationResult.ReturningCode, e.InstallationResult.Restart));
            manager.InstallationSkipped += (s, e) => m_lEvents.Add("skipped " + e.Reason);
            manager.InstallationError += (s, e) => m_lEvents.Add("error " + e.Exception.Message);
            manager.DeploymentError += (s, e) => m_lEvents.Add("deployment error " + e.Exception.Message);
            return manager;
        }

        [Fact]
        public void InstallerRunsOnceAndIsSkippedWhenInstalled()
        {
            var manager = Manager(0);
            manager.Run();
            manager.Run();

            // The second Run sees the marker the first setup created, so it reports a skip instead
            // of starting setup again.
            Assert.Equal(new[] { "started Test Runtime", "finished True 0 False", "skipped already installed" }, m_lEvents);
            Assert.Equal("/quiet\n", File.ReadAllText(Path.Combine(TestRuntimeInstaller.Folder, "setup.txt")));
        }

        [Fact]
        public void SetupThatNeedsARebootSaysSo()
        {
            Manager(3010).Run();
            // The script's exit 3010 reaches the result as 194, yet Success and Restart are both
            // true.
            Assert.Equal(new[] { "started Test Runtime", "finished True 194 True" }, m_lEvents);
        }

        [Fact]
        public void MissingSetupIsAnInstallationError()
        {
            var manager = Manager(0);
            // Removing the script after the manager exists leaves TPI.XML pointing at nothing; the
            // only event is then the error.
            File.Delete(Path.Combine(TestRuntimeInstaller.Folder, "setup.sh"));
            manager.Run();
            Assert.Single(m_lEvents);
            Assert.StartsWith("error ", m_lEvents[0]);
        }
    }
}
