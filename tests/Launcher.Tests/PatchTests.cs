/*
 * Drives cPatcher through PatchTest against the patch server: the launcher's self-update, the
 * client update with its manifest checks, retries, repair and crash-dump request, and the
 * background fetch of the next client version. Each test calls Serve first, which builds the
 * server and a fresh cPatcher, then runs updates and checks the last status message of a kind with
 * Last, the files under Root, the saved local manifest and the server's request log. One test
 * instead starts a program copied under a made-up name to check which process FindAndKillProcess
 * ends.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Hosting;
using Xunit;

namespace Launcher.Tests
{
    public class LauncherUpdateTests : PatchTest
    {
        [Fact]
        public void NewLauncherIsFetchedIntoTheDownloadFolderAndAsksForARestart()
        {
            // The installed launcher differs from the served one and has no Version.txt, so the
            // patcher sees it as out of date.
            Temp.Write(Root, "Launcher/Launcher.exe", "launcher 1");
            File.Delete(Path.Combine(Root, "Launcher/Version.txt"));
            Serve();
            Patcher.PatcherUpdate(null);

            Assert.Equal("restart_start", Last(etStatusCode.STATUS_PATCHER_UPDATE_COMPLETED));
            string sDownloaded = Path.Combine(Root, "Download", "Launcher1.0.0.2", "Launcher");
            Assert.Equal("launcher 2", File.ReadAllText(Path.Combine(sDownloaded, "Launcher.exe")));
            Assert.Equal("1.0.0.2", File.ReadAllText(Path.Combine(sDownloaded, "Version.txt")));
            // The running launcher is replaced only by the restart_start instance.
            Assert.Equal("launcher 1", Installed("Launcher/Launcher.exe"));
        }

        [Fact]
        public void UpToDateLauncherGoesOnWithoutRestart()
        {
            Serve();
            Patcher.PatcherUpdate(null);

            // With PatchTest's matching launcher and Version.txt, the completion message is empty
            // and no restart is flagged.
            Assert.Equal("", Last(etStatusCode.STATUS_PATCHER_UPDATE_COMPLETED));
            Assert.False(cGlobals.bIsRestartLauncher);
        }

        /// <summary>
        /// A file that can't be copied over is held by a process named like it: that one is
        /// killed, and one whose name only begins the same is not.
        /// </summary>
        [Fact]
        public void OnlyTheProcessNamedLikeALockedFileIsKilled()
        {
            // A unique name, so no other process on the machine matches it; its first six
            // characters give a shorter name that only begins the same.
            string sName = "lx" + System.Guid.NewGuid().ToString("N").Substring(0, 8);
            string sProgram = Path.Combine(Temp.Dir(), sName);
            // Copying the sleep program under that name gives a process whose name equals it.
            PatchServer.Run("/bin/cp", "/bin/sleep \"" + sProgram + "\"");
            using (Process p = Process.Start(new ProcessStartInfo(sProgram, "60") { UseShellExecute = false }))
            {
                // Gives the process time to start before it is looked up.
                Thread.Sleep(500);
                // The call still returns true, but the process whose name only begins like the
                // file keeps running.
                Assert.True(cGlobals.FindAndKillProcess(sName.Substring(0, 6) + ".dat", true));
                Assert.False(p.HasExited);

                // The file's extension is left out of the match, so the full name plus .dat ends
                // the process.
                Assert.True(cGlobals.FindAndKillProcess(sName + ".dat", true));
                Assert.True(p.WaitForExit(5000));
            }
        }

        [Fact]
        public void OfflineServerEndsTheUpdateWithTheOfflineNote()
        {
            Serve();
            // Port 1 on loopback is not expected to have a listener, so fetching the patch list
            // fails.
            cPatcherSettings.PatchURL = "http://127.0.0.1:1/Patches.xml";
            Patcher.PatcherUpdate(null);

            Assert.Equal("", Last(etStatusCode.STATUS_PATCHER_UPDATE_COMPLETED));
            // The offline note is the localized text in angle brackets after a space.
            Assert.Equal(" <" + cLocalizationTable.PatchServerISOffline + ">", cMain.IsPatchServerOffline);
        }
    }

    public class ClientUpdateTests : PatchTest
    {
        [Fact]
        public void ClientFilesAreInstalledWithTheManifestsCRCs()
        {
            Serve();
            ClientPatch(null);

            Assert.Equal("", Last(etStatusCode.STATUS_CLIENT_UPDATE_COMPLETED));
            // The served manifest lists five files and the saved local table has the same CRC for
            // each; the stats count the same five as patched.
            var manifest = Server.Manifest("Client1.0.0.1");
            var local = LocalManifest("ClientFiles.xml");
            Assert.Equal(5, manifest.Count);
            foreach (var file in manifest)
            {
                Assert.Equal(file.Value, local[file.Key]);
            }
            Assert.Equal("[Game]", Installed("Stonehold/Config/DefaultGame.ini"));
            Assert.Contains("Version=1.0.0.1", Installed("Stonehold/Config/Version.ini"));
            Assert.Equal("5", cStats.GetStats("Client").m_dicOverall[cStats.etOverall.FILE_PATCHED]);
            // The region's environment file is fetched and copied into place.
            Assert.Equal(File.ReadAllText(Path.Combine(PatchServer.Repo, "stubs/content/Server/Stonehold/Config/EnvironmentGame_NA.ini")),
                         Installed("Stonehold/Config/EnvironmentGame.ini"));
            Assert.False(RegionSelection.ErrorFileCopyFailed);
            Assert.Equal("ArmasLink stand-in data\n", Installed("Stonehold/Content/Armas/ArmasLink.dat"));
        }

        [Fact]
        public void ManifestWithABadSignatureIsRefusedAndDeleted()
        {
            Serve();
            // Replacing the served signature with other text makes the manifest's verification
            // fail.
            File.WriteAllText(Path.Combine(Server.Tree, "Client1.0.0.1", "ClientFiles.xml.sig"), "00000000000000000000000000000000");
            ClientPatch(null);

            Assert.Equal("error", Last(etStatusCode.STATUS_CLIENT_UPDATE_COMPLETED));
            Assert.Contains(cLocalizationTable.ClientManifestSignatureIsInvalid, Last(etStatusCode.STATUS_UPDATE));
            // The refused manifest is removed from the download folder and nothing of the client
            // is installed.
            Assert.False(File.Exists(Path.Combine(Root, "Download", "Client1.0.0.1", "ClientFiles.xml")));
            Assert.False(File.Exists(Path.Combine(Root, "Binaries", "Stonehold.exe")));
        }

        [Fact]
        public void ManifestOfAnotherVersionIsRefused()
        {
            Serve();
            // Patches.xml names 1.0.0.9, but the manifest served there says 1.0.0.1.
            PatchServer.Run("/bin/cp", string.Format("-r \"{0}/Client1.0.0.1\" \"{0}/Client1.0.0.9\"", Server.Tree));
            string sVersions = Path.Combine(Server.Tree, "Patches.xml");
            File.WriteAllText(sVersions, File.ReadAllText(sVersions).Replace("\"Client\" Version=\"1.0.0.1\"", "\"Client\" Version=\"1.0.0.9\""));
            ClientPatch(null);

            Assert.Equal("error", Last(etStatusCode.STATUS_CLIENT_UPDATE_COMPLETED));
            Assert.Contains(cLocalizationTable.ClientManifestVersionIsInvalid, Last(etStatusCode.STATUS_UPDATE));
        }

        [Fact]
        public void DownloadedFileWithTheWrongCRCIsFetchedAgain()
        {
            Serve();
            // A file already in the download folder whose CRC doesn't match the manifest is not
            // used as it is.
            Temp.Write(Root, "Download/Client1.0.0.1/Engine/Config/BaseEngine.ini", "damaged");
            ClientPatch(null);

            Assert.Equal("", Last(etStatusCode.STATUS_CLIENT_UPDATE_COMPLETED));
            Assert.Equal("[Engine]", Installed("Engine/Config/BaseEngine.ini"));
            // Files are served zipped, so the second fetch shows as a request for the .zip.
            Assert.Contains(Server.Requests, r => r.Contains("/Client1.0.0.1/Engine/Config/BaseEngine.ini.zip"));
        }

        [Fact]
        public void FailingDownloadEndsTheUpdateInError()
        {
            Serve();
            // With the archive gone from the server, every fetch of it fails.
            File.Delete(Path.Combine(Server.Tree, "Client1.0.0.1", "Engine", "Config", "BaseEngine.ini.zip"));
            ClientPatch(null);

            Assert.Equal("error", Last(etStatusCode.STATUS_CLIENT_UPDATE_COMPLETED));
            // Three requests: the download is tried three times before the update gives up.
            Assert.Equal(3, Server.Requests.Count(r => r.Contains("/BaseEngine.ini.zip")));
            // What was installed before the failure stays recorded in the local table.
            Assert.True(LocalManifest("ClientFiles.xml").ContainsKey("Binaries\\Stonehold.exe"));
        }

        [Fact]
        public void RepairRestoresChangedFilesAndDeletesUnlistedPackages()
        {
            Serve();
            ClientPatch(null);
            // A hand edit, a deleted file, an unlisted package and an unlisted file that is not a
            // package.
            File.WriteAllText(Path.Combine(Root, "Stonehold/Config/DefaultGame.ini"), "changed by hand");
            File.Delete(Path.Combine(Root, "Engine/Config/BaseEngine.ini"));
            Temp.Write(Root, "Stonehold/CookedPC/Old.upk", "old package");
            Temp.Write(Root, "Stonehold/CookedPC/Notes.txt", "not a package");

            ClientPatch("repair");

            // ClientPatch passes repair to both updates, and each reports it as its completion
            // message.
            Assert.Equal("repair", Last(etStatusCode.STATUS_CLIENT_UPDATE_COMPLETED));
            Assert.Equal("[Game]", Installed("Stonehold/Config/DefaultGame.ini"));
            Assert.Equal("[Engine]", Installed("Engine/Config/BaseEngine.ini"));
            // An unlisted .upk in CookedPC is deleted while an unlisted .txt stays.
            Assert.False(File.Exists(Path.Combine(Root, "Stonehold/CookedPC/Old.upk")));
            Assert.True(File.Exists(Path.Combine(Root, "Stonehold/CookedPC/Notes.txt")));
        }

        [Fact]
        public void ChangedFileIsSeenWithoutAFullRescan()
        {
            Serve();
            ClientPatch(null);
            // The changed size and the missing file are found by an ordinary update, without the
            // repair argument.
            File.WriteAllText(Path.Combine(Root, "Stonehold/Config/DefaultGame.ini"), "changed size");
            File.Delete(Path.Combine(Root, "Engine/Config/BaseEngine.ini"));

            ClientPatch(null);

            Assert.Equal("", Last(etStatusCode.STATUS_CLIENT_UPDATE_COMPLETED));
            Assert.Equal("[Game]", Installed("Stonehold/Config/DefaultGame.ini"));
            Assert.Equal("[Engine]", Installed("Engine/Config/BaseEngine.ini"));
        }

        [Fact]
        public void NewCrashDumpAsksForOneRepair()
        {
            Serve();
            // The stored repair date is earlier than the time in the dump's file name.
            GameInstallationRegistry.SetRegistryValue("Repair Date", new System.DateTime(2020, 1, 1).ToString("o"));
            Temp.Write(Root, "Saved/Logs/Stonehold-2026.01.02-03.04.05.dmp", "dump");
            ClientPatch(null);
            // The first update asks for a repair; the second ends with an empty message, so the
            // same dump is asked about only once.
            Assert.Equal("request_repair", Last(etStatusCode.STATUS_CLIENT_UPDATE_COMPLETED));

            ClientPatch(null);
            Assert.Equal("", Last(etStatusCode.STATUS_CLIENT_UPDATE_COMPLETED));
        }
    }

    public class BackgroundUpdateTests : PatchTest
    {
        [Fact]
        public void NextVersionIsFetchedAfterTheGameAndUsedByTheNextClientPatch()
        {
            Serve("1.0.0.1", "1.0.0.2");
            ClientPatch(null);

            Thread background = new Thread(Patcher.BackgroundUpdate);
            background.Start(null);
            // Waits up to 100 × 100 ms, ten seconds, for the background thread to create its start
            // event, then a little longer for its status.
            for (int i = 0; i < 100 && Patcher.m_StartBackgroundDownload == null; ++i) Thread.Sleep(100);
            Thread.Sleep(200);
            // available means the next version was found; the thread then waits on
            // m_StartBackgroundDownload and stays alive until Set.
            Assert.Equal("available", Last(etStatusCode.STATUS_BACKGROUND_UPDATE_COMPLETED));
            Assert.True(background.IsAlive);
            Patcher.m_StartBackgroundDownload.Set();
            Assert.True(background.Join(30000));

            Assert.Equal("downloaded", Last(etStatusCode.STATUS_BACKGROUND_UPDATE_COMPLETED));
            string sDownload = Path.Combine(Root, "Download", "Client1.0.0.2");
            Assert.True(File.Exists(Path.Combine(sDownload, "Downloaded")));
            Assert.Contains("Version=1.0.0.2", File.ReadAllText(Path.Combine(sDownload, "Stonehold/Config/Version.ini")));
            Assert.Contains("Version=1.0.0.1", Installed("Stonehold/Config/Version.ini"));

            // The next start: the server now makes 1.0.0.2 the client patch.
            Serve("1.0.0.2");
            ClientPatch(null);
            Assert.Equal("", Last(etStatusCode.STATUS_CLIENT_UPDATE_COMPLETED));
            Assert.Contains("Version=1.0.0.2", Installed("Stonehold/Config/Version.ini"));
            Assert.DoesNotContain(Server.Requests, r => r.Contains(".zip"));
        }

        [Fact]
        public void NextVersionThatIsTheClientsIsNoBackgroundPatch()
        {
            Serve("1.0.0.1", "1.0.0.1");
            ClientPatch(null);

            Thread background = new Thread(Patcher.BackgroundUpdate);
            background.Start(null);
            // When the next version equals the client's, the thread should end on its own within
            // 20 seconds; if it hasn't, Set releases it so the test doesn't leave it waiting.
            bool bEnded = background.Join(20000);
            if (!bEnded) Patcher.m_StartBackgroundDownload.Set();

            Assert.True(bEnded);
            // An empty message means no background patch.
            Assert.Equal("", Last(etStatusCode.STATUS_BACKGROUND_UPDATE_COMPLETED));
        }
    }
}
