/*
 * Checks single rules of the launcher's static classes: language settings and the mapping table,
 * localization files and word swapping, the saved button layout, LoadXml's callbacks, registry
 * language and region values, region parsing, text conversion and the progress bar. LogTests then
 * check how often the bug reporter is started and, by running the launcher in a process of its own
 * from a copied folder, the crash handlers, the -patchtest mode and cTest.MainTest. Many of these
 * classes keep static state, so some tests put values back when done.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Hosting;
using Xunit;

namespace Launcher.Tests
{
    public class SettingsRuleTests
    {
        [Fact]
        public void LanguageNameIsTrimmedMatchedIgnoringCaseAndAppliesTheMappingTable()
        {
            // A config with English selected and a two-language table; LoadXml calls each callback
            // for the element of its name.
            string sConfig = Temp.Write(Temp.Dir(), "launcher.config",
                "<Launcher><Settings Language=\"English\"/><LanguageMappingTable>"
                + "<Language Name=\"English\" NotesURL=\"http://notes/en\" Parameters=\"-language=INT\"/>"
                + "<Language Name=\"German\" NotesURL=\"http://notes/de\" Parameters=\"-language=DEU\"/>"
                + "</LanguageMappingTable></Launcher>");
            var callbacks = new System.Collections.Generic.Dictionary<string, cGlobals.sFunctor>();
            callbacks["Settings"] = new cGlobals.sFunctor(cPatcherSettings.Load);
            callbacks["LanguageMappingTable"] = new cGlobals.sFunctor(cPatcherSettings.LoadLanguageMappingTable);
            cGlobals.LoadXml(sConfig, ref callbacks);
            // Loading applies the table entry of the selected language.
            Assert.Equal("http://notes/en", cPatcherSettings.NotesURL);

            // The name is trimmed and matched without regard to case, then takes the table's
            // spelling, notes page and parameters.
            cPatcherSettings.Language.Set("gERMAN  ");
            Assert.Equal("German", cPatcherSettings.Language.ToString());
            Assert.Equal("http://notes/de", cPatcherSettings.NotesURL);
            Assert.Equal("-language=DEU", cClientSettings.sParameters);

            // A language the table lacks keeps its name; the page and parameters stay.
            cPatcherSettings.Language.Set(" Klingon ");
            Assert.Equal("Klingon", cPatcherSettings.Language.ToString());
            Assert.Equal("http://notes/de", cPatcherSettings.NotesURL);
            Assert.Equal("-language=DEU", cClientSettings.sParameters);
        }

        [Fact]
        public void MissingLanguageFileFallsBackToTheDefaultWords()
        {
            cLocalizationTable.Initialize();
            cLocalization.FileLoad("Localization", "English", "Klingon");
            // With no Klingon file, the words set by Initialize remain.
            Assert.Equal("Done", cLocalizationTable.Done);
            // A lowercase name still finds the German file; Klingon has none.
            Assert.True(cLocalization.IsExistLanguage("german"));
            Assert.False(cLocalization.IsExistLanguage("Klingon"));
        }

        [Fact]
        public void ExchangeWordsSwapsTheLongestPhrasesFirstBothWays()
        {
            cLocalizationTable.Initialize();
            cLocalization.FileLoad("Localization", "English", "English");
            cLocalization.FileLoad("Localization", "English", "German");
            // "minute" is part of "minutes": swapped first it would leave "Minutes".
            Assert.Equal("5 Minuten, 1 Minute", cLocalization.ExchangeWords("5 minutes, 1 minute", true));
            // false swaps the other way, German back to English.
            Assert.Equal("5 minutes, 1 minute", cLocalization.ExchangeWords("5 Minuten, 1 Minute", false));
            // Loads English back so later tests that read the static words see English.
            cLocalization.FileLoad("Localization", "English", "English");
        }

        [Fact]
        public void ButtonLayoutIsSavedForALanguageWithoutAFileAndReadBack()
        {
            string sFolder = "Layout" + Guid.NewGuid().ToString("N");
            // The button is a shared static resource, so finally puts its location back whatever
            // the outcome.
            cButtons start = cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Start);
            try
            {
                start.LocationExternalXml = new System.Drawing.Point(123, 45);
                // Save writes the current location into the new folder; clearing it afterwards
                // shows that Load, not the old value, sets it again.
                cUISettings.Save(sFolder, "German");
                start.LocationExternalXml = System.Drawing.Point.Empty;

                cUISettings.Load(sFolder, "German");
                // SuitableLocation gives the location that Load read.
                Assert.Equal(new System.Drawing.Point(123, 45), start.SuitableLocation);
            }
            finally
            {
                start.LocationExternalXml = System.Drawing.Point.Empty;
                Directory.Delete(Path.Combine(cGlobals.APPLICATION_DIRECTORY, sFolder), true);
            }
        }

        [Fact]
        public void LoadXmlFlagsTheElementWhoseCallbackReadsOn()
        {
            string sFile = Temp.Write(Temp.Dir(), "read-on.xml", "<Root><A>text</A><B/></Root>");
            string sText = null;
            var callbacks = new System.Collections.Generic.Dictionary<string, cGlobals.sFunctor>();
            // The callback reads A's text, which moves the reader past A onto B.
            callbacks["A"] = new cGlobals.sFunctor(reader => sText = reader.ReadElementContentAsString());
            cGlobals.LoadXml(sFile, ref callbacks);

            Assert.Equal("text", sText);
            // B has no callback and none is added for it; A's is marked as having run.
            Assert.Equal(new[] { "A" }, callbacks.Keys);
            Assert.True(callbacks["A"].bIsSuccess);
        }

        [Fact]
        public void RegistryKeepsLanguageAsLanguageIdAndRegionAsText()
        {
            // The second argument is the language to store and the first the default; german is
            // kept as LANGID 1031 and read back as German.
            Assert.True(GameInstallationRegistry.SetRegistryLanguage("English", "german"));
            Assert.Equal("1031", GameInstallationRegistry.GetRegistryValue("Installation Language"));
            Assert.Equal("German", GameInstallationRegistry.GetRegistryLanguage("English"));
            // A language without a LANGID stores the default one; neither known stores nothing.
            Assert.True(GameInstallationRegistry.SetRegistryLanguage("English", "Klingon"));
            // Klingon stored 1033, English's LANGID, so reading back gives English whatever
            // default is passed.
            Assert.Equal("English", GameInstallationRegistry.GetRegistryLanguage("German"));
            Assert.False(GameInstallationRegistry.SetRegistryLanguage("NONE", "NONE"));
            Assert.Equal("1033", GameInstallationRegistry.GetRegistryValue("Installation Language"));

            // A region is stored as Name (ShortName) text and read back as the matching player
            // choice; once the value is removed it reads as null.
            Assert.True(GameInstallationRegistry.SetRegistryRegion(new Region("North America", "NA")));
            Assert.Equal("North America (NA)", GameInstallationRegistry.GetRegistryValue("Installation Region"));
            Assert.Equal(RegionSelection.PlayerChoices[0], GameInstallationRegistry.GetRegistryRegion());
            GameInstallationRegistry.RemoveRegistryValue("Installation Region");
            Assert.Null(GameInstallationRegistry.GetRegistryRegion());
        }

        [Fact]
        public void RegionIsParsedOnlyFromItsOwnForm()
        {
            Region region = Region.FromString("North America (NA)");
            Assert.Equal("North America", region.Name);
            Assert.Equal("NA", region.ShortName);
            // The environment file path is built from the short name.
            Assert.Equal(@"Stonehold\Config\EnvironmentGame_NA.ini", region.EnvironmentGamePath);
            // == compares regions by value, and comparing with null gives false rather than
            // throwing.
            Assert.True(region == RegionSelection.PlayerChoices[0]);
            // Text without the short name in brackets, with a different short name, or null gives
            // null.
            Assert.Null(Region.FromString("North America"));
            Assert.Null(Region.FromString("North America (NAM)"));
            Assert.Null(Region.FromString(null));
            Assert.False(region == null);
        }

        [Fact]
        public void ConvertTypeReadsInvariantTextAndThrowsOnBadText()
        {
            // 0 reads as a zero TimeSpan and 0:10:0 as ten minutes; 1.5 with a dot reads as a
            // double.
            Assert.Equal(TimeSpan.Zero, cConvertType.Value<TimeSpan>("0"));
            Assert.Equal(TimeSpan.FromMinutes(10), cConvertType.Value<TimeSpan>("0:10:0"));
            Assert.Equal(1.5, cConvertType.Value<double>("1.5"));
            // Text that doesn't parse throws FormatException instead of giving a default.
            Assert.Throws<FormatException>(() => cConvertType.Value<int>("ten"));
            cStats.etStatus eStatus;
            // TryParseEnum ignores case, so background gives Background; an unknown name returns
            // false.
            Assert.True(cConvertType.TryParseEnum("background", out eStatus));
            Assert.Equal(cStats.etStatus.Background, eStatus);
            Assert.False(cConvertType.TryParseEnum("nothing", out eStatus));
        }

        [Fact]
        public void ProgressPercentStaysWithinTheBars()
        {
            cProgress progress = new cProgress();
            // A new bar reads 0%, and UpdatePercent(100) moves it to 100%.
            Assert.Equal(0, progress.Percent());
            progress.UpdatePercent(100);
            Assert.Equal(100, progress.Percent());
            progress.Reset();
            // After Reset with Maximum 200, accumulating 50 gives 50 / 200 = 25%.
            progress.Maximum = 200;
            progress.UpdateAccumulated(50);
            Assert.Equal(25, progress.Percent());
            // Another 500 brings the total to 550, past the maximum, and the percent stays at 100.
            progress.UpdateAccumulated(500);
            Assert.Equal(100, progress.Percent());
            // UpdatePercent(10) sets Value to 10% of 200, which is 20.
            progress.UpdatePercent(10);
            Assert.Equal(20, progress.Value);
        }
    }

    public class LogTests
    {
        /// <summary>
        /// Polls up to 100 times, 100 ms apart, until the file exists and its text passes done;
        /// returns the text then, or an empty string if the file never appears.
        /// </summary>
        static string Wait(string sFile, Func<string, bool> done)
        {
            for (int i = 0; i < 100; ++i)
            {
                if (File.Exists(sFile) && done(File.ReadAllText(sFile))) break;
                Thread.Sleep(100);
            }
            return File.Exists(sFile) ? File.ReadAllText(sFile) : "";
        }

        [Fact]
        public void ReportsStartTheBugReporterOnceEach()
        {
            string sRecord = Path.Combine(Temp.Dir(), "reports.txt");
            // A script named as the bug reporter in the current directory appends the arguments of
            // each start to sRecord.
            string sReporter = Temp.Script(Environment.CurrentDirectory, cGlobals.BUG_REPORT_FILE_NAME, "echo \"$@\" >> \"" + sRecord + "\"");
            try
            {
                cPatcherSettings.m_bLogReportEnabled = true;
                // Loopback port 1 as the report URLs, so no report reaches a real server.
                cPatcherSettings.m_sLogReportURL = cPatcherSettings.m_sCrashReportURL = "http://127.0.0.1:1/report";
                cPatcherSettings.m_sLogReportReporter = cPatcherSettings.m_sCrashReportReporter = "tests";
                cStats.CreatePatcherStats();
                cStats.IDictionary<cStats.etOverall, string>.Update(cStats.etOverall.FILE_PATCHED, "1", ref cStats.GetStats("Client").m_dicOverall);
                // Printing the stats twice and logging two errors must start the reporter only
                // once for the log and once for the first error.
                cStats.Print();
                cStats.Print();
                cLog.Error("first error");
                cLog.Error("second error");

                string[] aLines = Wait(sRecord, s => s.Contains("-type error")).Split('\n').Where(l => l.Length > 0).ToArray();
                // After the error report arrives, a further half second lets any extra start show
                // before the lines are counted.
                Thread.Sleep(500);
                aLines = File.ReadAllText(sRecord).Split('\n').Where(l => l.Length > 0).ToArray();
                Assert.Equal(2, aLines.Length);
                Assert.Single(aLines, l => l.Contains("-type log") && l.Contains("-file launcher.log"));
                Assert.Single(aLines, l => l.Contains("-type error") && l.Contains("first error") && l.Contains("-file launcher.log"));
            }
            finally
            {
                // Settings are static, so the URLs are cleared for the tests that follow.
                cPatcherSettings.m_sLogReportURL = cPatcherSettings.m_sCrashReportURL = "";
                File.Delete(sReporter);
            }
        }

        /// <summary>
        /// Program's two crash handlers, in a launcher process of their own (Mono's csharp shell):
        /// each logs the exception and ends the process with its exit code.
        /// </summary>
        [Theory]
        [InlineData("Application_ThreadException", "new System.Threading.ThreadExceptionEventArgs(new System.Exception(\"boom\"))", 1, "ERROR: System.Exception: boom")]
        [InlineData("CurrentDomain_UnhandledException", "new System.UnhandledExceptionEventArgs(new System.Exception(\"boom\"), true)", 2, "ERROR: Unhandled Exception: System.Exception: boom")]
        public void CrashHandlerLogsTheExceptionAndEndsTheProcess(string sHandler, string sEventArgs, int nExitCode, string sLogged)
        {
            // Copies of the launcher and its DLLs, so the process writes launcher.log in its own
            // folder.
            string sDir = CopyLauncher();
            // The handlers are private and static, so they are called by reflection with a null
            // sender and the given event args.
            string sCall = string.Format("typeof(Hosting.Program).GetMethod(\"{0}\", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, new object[] {{ null, {1} }});", sHandler, sEventArgs);
            File.WriteAllText(Path.Combine(sDir, "crash.cs"), sCall);
            using (Process p = Process.Start(new ProcessStartInfo("csharp", "-r:Launcher.exe crash.cs") { WorkingDirectory = sDir, UseShellExecute = false }))
            {
                Assert.True(p.WaitForExit(60000));
                Assert.Equal(nExitCode, p.ExitCode);
            }
            Assert.Contains(sLogged, File.ReadAllText(Path.Combine(sDir, "launcher.log")));
            // The handlers end the process without leaving a .dmp file in the folder.
            Assert.Empty(Directory.GetFiles(sDir, "*.dmp"));
        }

        static string CopyLauncher()
        {
            string sDir = Temp.Dir();
            // Every DLL beside the test build plus the assembly that holds cMain, which the other
            // tests run as Launcher.exe.
            foreach (string sFile in Directory.GetFiles(cGlobals.APPLICATION_DIRECTORY, "*.dll").Concat(new[] { typeof(cMain).Assembly.Location }))
            {
                File.Copy(sFile, Path.Combine(sDir, Path.GetFileName(sFile)));
            }
            return sDir;
        }

        /// <summary>
        /// The old log is moved to launcher.log.1; where that can't be done (a folder of that
        /// name), the run is appended to the old log.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void PatchTestWritesPatchtestLogAndExits(bool bBackupBlocked)
        {
            string sDir = CopyLauncher();
            string sLog = Path.Combine(sDir, "patchtest.log");
            // An earlier patchtest.log; the run either keeps its text at the start of the file or
            // starts the file anew.
            File.WriteAllText(sLog, "previous run\n");
            if (bBackupBlocked)
            {
                Directory.CreateDirectory(Path.Combine(sDir, "launcher.log.1"));
            }
            using (Process p = Process.Start(new ProcessStartInfo("mono", "Launcher.exe -patchtest") { WorkingDirectory = sDir, UseShellExecute = false }))
            {
                Assert.True(p.WaitForExit(30000));
                Assert.Equal(0, p.ExitCode);
            }
            string sText = File.ReadAllText(sLog);
            Assert.Contains("Arguments: -patchtest", sText);
            // The old text heads the log only when the move was blocked; -patchtest writes
            // patchtest.log and no launcher.log.
            Assert.Equal(bBackupBlocked, sText.StartsWith("previous run"));
            Assert.False(File.Exists(Path.Combine(sDir, "launcher.log")));
        }

        [Fact]
        public void TestModeReportsATestThatDoesNotExist()
        {
            string sDir = CopyLauncher();
            // MainTest is called by reflection with Test99 as its argument.
            File.WriteAllText(Path.Combine(sDir, "maintest.cs"), "typeof(Hosting.cTest).GetMethod(\"MainTest\").Invoke(null, new object[] { \"Test99\" });");
            using (Process p = Process.Start(new ProcessStartInfo("csharp", "-r:Launcher.exe maintest.cs") { WorkingDirectory = sDir, UseShellExecute = false, RedirectStandardOutput = true }))
            {
                // Reads all output before waiting, so a full output pipe can't stall the child.
                string sOut = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(60000));
                // The output holds a NullReferenceException and the arguments line.
                Assert.Contains("System.NullReferenceException", sOut);
                Assert.Contains("Args:Test99", sOut);
            }
        }
    }
}
