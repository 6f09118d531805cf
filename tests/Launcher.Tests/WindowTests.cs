/*
 * Xunit tests that build cMain as the program does and drive its non-public handlers and fields
 * through reflection, then check the static state in cGlobals, cPatcherSettings, cClientSettings,
 * RegionSelection and the installation registry. Because that state is static or in the registry,
 * one test's writes outlive it, so each test sets what it depends on first.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Hosting;
using Xunit;

namespace Launcher.Tests
{
    /// <summary>
    /// The window's jobs, through cMain as Program builds it (these need a display).
    /// </summary>
    public class WindowTests
    {
        /// <summary>
        /// Finds an instance method of any visibility by name and invokes it on main; an unknown
        /// name gives null and the Invoke throws, and exceptions from the method arrive wrapped in
        /// TargetInvocationException.
        /// </summary>
        static object Call(cMain main, string sMethod, params object[] args)
        {
            return typeof(cMain).GetMethod(sMethod, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(main, args);
        }

        /// <summary>
        /// Reads a non-public instance field and casts it, so a field of another type throws
        /// InvalidCastException.
        /// </summary>
        static Label Label(cMain main, string sName)
        {
            return (Label)typeof(cMain).GetField(sName, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(main);
        }

        [Fact]
        public void StartRunsTheGameAndAPendingBackgroundDownloadResumesWhenItExits()
        {
            string sRoot = Temp.Dir();
            string sRecord = Path.Combine(sRoot, "game.txt");
            // The script writes its arguments into game.txt and then sleeps a second, keeping the
            // process alive while the paused state is checked.
            Temp.Script(sRoot, "Binaries/Stonehold.exe", "echo \"$@\" > \"" + sRecord + "\"; sleep 1");
            string sRegionFile = Temp.Write(sRoot, "Stonehold/Config/EnvironmentGame_NA.ini", "[NA]");
            cMain main = new cMain();
            main.Patcher.Init(main.StatusMessageHandler, sRoot);
            Region region = RegionSelection.PlayerChoices[0];
            // Maps the region to the prepared ini so that starting copies it to the target path,
            // checked at the end.
            RegionSelection.EnvironmentGameTempPathsPerRegion[region] = sRegionFile;
            RegionSelection.EnvironmentGameCopyTargetPath = Path.Combine(sRoot, "Stonehold/Config/EnvironmentGame.ini");
            main.RuntimeRegionChange(region, false, true);
            // The event starts unsignalled, so the wait below only succeeds once the launcher sets
            // it after the game exits.
            main.Patcher.IsBGDownloadAvailable = true;
            main.Patcher.m_StartBackgroundDownload = new ManualResetEvent(false);

            Call(main, "btnStart_Click", main, EventArgs.Empty);

            Assert.Equal(etApplicationState.PAUSED, cGlobals.eApplicationState);
            Assert.Equal(etLauncherProgressionState.LAUNCHINGGAME, cGlobals.eLauncherProgressionState);
            Assert.True(main.Patcher.m_bIsBlockRepairAfterClientLaunch);
            // Waits at most 20000 ms; after it the application state is expected back at RUNNING.
            Assert.True(main.Patcher.m_StartBackgroundDownload.WaitOne(20000));
            Assert.Equal(etApplicationState.RUNNING, cGlobals.eApplicationState);
            // Trim drops the newline that echo adds after the recorded arguments.
            Assert.Equal(cClientSettings.sParameters, File.ReadAllText(sRecord).Trim());
            Assert.Equal("[NA]", File.ReadAllText(RegionSelection.EnvironmentGameCopyTargetPath));
        }

        /// <summary>
        /// The progression state decides the exit code FormClose sends: a failed client patch
        /// leaves Start disabled and marks the patch error, a completed one marks it complete.
        /// </summary>
        [Fact]
        public void ClientPatchResultSetsTheProgressionState()
        {
            cMain main = new cMain();
            main.Patcher.Init(main.StatusMessageHandler, Temp.Dir());
            // A client-update completion whose message is "error" is expected to count as a failed
            // patch.
            Call(main, "GUIMessageHandler", etStatusCode.STATUS_CLIENT_UPDATE_COMPLETED, "error");
            Assert.Equal(etLauncherProgressionState.PATCHERROR, cGlobals.eLauncherProgressionState);
            Assert.False(((Button)typeof(cMain).GetField("btnStart", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(main)).Enabled);

            Call(main, "GUIMessageHandler", etStatusCode.STATUS_BACKGROUND_UPDATE_COMPLETED, "downloaded");
            Assert.Equal(etLauncherProgressionState.PATCHINGCOMPLETE, cGlobals.eLauncherProgressionState);
        }

        [Fact]
        public void ChosenLanguageChangesTheWordsParametersAndIsKeptForTheNextStart()
        {
            cMain main = new cMain();
            main.RuntimeLanguageChange("English");
            // The status text is built from English table entries so the switch below must
            // re-translate each part in place.
            Label(main, "lblStatus").Text = cLocalizationTable.Done + " <" + cLocalizationTable.BackgroundPatchAvailable + ">";

            main.RuntimeLanguageChange("German");

            Assert.Equal("Fertig", cLocalizationTable.Done);
            Assert.Equal("Fertig <Hintergrund-Patch verfügbar>", Label(main, "lblStatus").Text);
            Assert.Equal("-language=DEU", cClientSettings.sParameters);
            Assert.EndsWith("/Notes/German.html", cPatcherSettings.NotesURL);
            Assert.Equal("1031", GameInstallationRegistry.GetRegistryValue("Installation Language"));
            // Constructing a fresh cMain reloads settings, showing the chosen language was
            // persisted.
            new cMain();
            Assert.Equal("German", cPatcherSettings.Language.ToString());

            main.RuntimeLanguageChange("English");
            Assert.Equal("Done", cLocalizationTable.Done);
            Assert.Equal("Done <Background patch available>", Label(main, "lblStatus").Text);
        }

        [Fact]
        public void SingleOfferedRegionIsAppliedWithoutBeingStored()
        {
            // With no stored region and none current, construction must pick one itself.
            GameInstallationRegistry.RemoveRegistryValue("Installation Region");
            cPatcherSettings.CurrentRegion = null;
            new cMain();

            Assert.Equal(RegionSelection.PlayerChoices[0], cPatcherSettings.CurrentRegion);
            Assert.Null(GameInstallationRegistry.GetRegistryRegion());
        }

        [Fact]
        public void StoredRegionIsApplied()
        {
            Region stored = new Region("Europe", "EU");
            GameInstallationRegistry.SetRegistryRegion(stored);
            try
            {
                new cMain();
                Assert.Equal(stored, cPatcherSettings.CurrentRegion);
                Assert.False(RegionSelection.ErrorUserSelectionRequired);
            }
            finally
            {
                // Removes the stored region so it does not leak into later tests through the
                // registry.
                GameInstallationRegistry.RemoveRegistryValue("Installation Region");
            }
        }
    }
}
