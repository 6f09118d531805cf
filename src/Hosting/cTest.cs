/*
 * Debug harness that runs launcher subsystems by hand and prints or logs what they produce.
 * MainTest takes a method name, finds the public method of that name on a new cTest through
 * reflection, invokes it, then closes the log. Test6 and Test7 only print start and end markers
 * around constructing cTest6 or cTest7, whose constructors call the chosen private routines.
 * Routines that read cPatcherSettings.Language first build a cTestDownloader, whose constructor
 * calls cMain.LoadConfig. The routines pass no values to each other; they act on process-wide
 * static state in cStats, cLocalization, cPatcherSettings, the registry and files.
 */
using System;
using System.Collections;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Hosting;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;


namespace Hosting
{
    /// <summary>
    /// Hidden from COM; the entry points are the static methods and the public Test methods that
    /// MainTest finds by name.
    /// </summary>
    [ComVisible(false)]
    public class cTest
    {

        /// <summary>
        /// The compiler drops calls to this method from builds where DEBUG is not defined, so
        /// release builds never print the text. The text goes to cLog, not the console.
        /// </summary>
        [Conditional("DEBUG")]
        static internal void Usage()
        {
            // The verbatim string keeps its line breaks and leading spaces, so the option columns
            // print as they are laid out here.
            string strUsage = @"
Patcher. (c) 2007 CALRELIO Network, Inc. Internal use only.

APB Launcher.

APBLauncher.exe -test   test all function.
                        (if press ESC key, it will finish the current test.)
                -t Test1
                        test load confing /language file.
                -t Test6
                        test gethering Stats log.
                -t Test7
                        test localization language features.

                -t Test8
                        test patcher,client,background patch.
"
            ;
            cLog.Write(strUsage);
        }

        /// <summary>
        /// Non-blocking poll of the console. It returns NoName at once when no key is waiting;
        /// otherwise it takes exactly one key from the buffer. Console.KeyAvailable throws
        /// InvalidOperationException when standard input is redirected, so callers need a real
        /// console.
        /// </summary>
        public static ConsoleKey WhatConsoleKeyPressed()
        {
            if (Console.KeyAvailable)
            {
                // Passing true stops the key from being echoed to the console.
                ConsoleKeyInfo cki = Console.ReadKey(true);

                ConsoleKey ConsoleKeyPressed = cki.Key;
                // Only these three keys are reported. Any other key has already been taken from
                // the buffer, so it is lost and the method returns NoName.
                switch (ConsoleKeyPressed)
                {
                    case ConsoleKey.Escape:
                    case ConsoleKey.OemPlus:
                    case ConsoleKey.OemMinus:
                        Console.WriteLine("Pressed " + cki.Key.ToString());
                        return cki.Key;
                }
            }
            // NoName serves as "no key of interest", both when the buffer is empty and when an
            // ignored key was read.
            return ConsoleKey.NoName;
        }

        /// <summary>
        /// Also conditional on DEBUG: in other builds the call disappears, and so does the
        /// cLog.Close at its end.
        /// </summary>
        [Conditional("DEBUG")]
        static public void MainTest(string sArg)
        {
            // Test6 and Test7 are instance methods, so an instance is needed as the Invoke target.
            cTest mainTest = new cTest();
            // A null argument skips the lookup and goes straight to closing the log.
            if (sArg != null)
            {
                try
                {
                    // Runs the public method of that name. No such method gives a
                    // NullReferenceException and overloads an AmbiguousMatchException; both land in
                    // the catch and are printed with the argument, as is a failure of the test.
                    mainTest.GetType().GetMethod(sArg).Invoke(mainTest, null);
                }
                catch(Exception ex)
                {
                    // A test that throws arrives wrapped in TargetInvocationException, so the real
                    // cause appears in the inner-exception part of this text. ToString includes
                    // the stack trace.
                    Console.WriteLine(string.Format("{0} Args:{1}", ex, sArg));
                }
            }
            // The catch swallows every exception, so the log is closed after both successful and
            // failed runs.
            cLog.Close();
        }
        //Download Test
        public bool Test6()
        {
            // The MethodBase text is the method signature. For this method it prints as "<Start
            // Boolean Test6()".
            Console.WriteLine("<Start " + System.Reflection.MethodBase.GetCurrentMethod());

            Console.WriteLine(      " Start Process" + System.Reflection.MethodBase.GetCurrentMethod());

            // The constructor does all the work, and the instance is dropped at once. Anything
            // cTest6 throws escapes here to MainTest's catch, and the end marker is then skipped.
            new cTest6();
           
            Console.WriteLine(">End   " + System.Reflection.MethodBase.GetCurrentMethod());
            // The result is always true. MainTest also ignores the value that Invoke returns.
            return true;
		}

        //UI
        public bool Test7()
        {
            Console.WriteLine("<Start " + System.Reflection.MethodBase.GetCurrentMethod());

            Console.WriteLine(" Start Process" + System.Reflection.MethodBase.GetCurrentMethod());

            // Same pattern as Test6: the cTest7 constructor runs the chosen routine, and an
            // exception skips the end marker.
            new cTest7();

            Console.WriteLine(">End   " + System.Reflection.MethodBase.GetCurrentMethod());
            return true;
        }

        /// <summary>
        /// Downloader for tests that loads the patcher configuration.
        /// </summary>

        class cTestDownloader : cDownloader
        {
            /// <summary>
            /// Set by InitSettings. The cPatcherSettings members read in this file are reached
            /// through the type, not through this field.
            /// </summary>
            protected cPatcherSettings m_PatcherSettings;

            /// <summary>
            /// Passes null as the status callback. test5 and test6 instead hand cDownloader
            /// Main.StatusMessageHandler.
            /// </summary>
            public cTestDownloader()
                : base("Client", "Client", "ClientFiles.xml", cGlobals.aClientDirectories, cGlobals.APPLICATION_DIRECTORY, null, false)
            {
                // Runs after the base cDownloader constructor has finished, so the configuration
                // is loaded only once the downloader exists.
                InitSettings();
            }//public cTestDownloader()

            private void InitSettings()
            {
                m_PatcherSettings = new cPatcherSettings();
                // Static call that fills global settings. Later reads of cPatcherSettings.Language
                // in this file depend on it having run.
                cMain.LoadConfig();
                
   
            }//private void InitSettings()  
        }//class cTestDownloader //..


        class cTest6
        {
            /// <summary>
            /// Only test5 and then test6 run. test5 returns before test6's long download loop
            /// starts.
            /// </summary>
            public cTest6()
            {
                test5();
                test6();
            }//public cTest6()

            private void test1()
            {
                // Each GetStats("Client") call fetches the stats object by name. Passing the
                // dictionary field by ref lets Update write the entry into that object's own
                // field.
                cStats.IDictionary<cStats.etOverall, string>.Update(cStats.etOverall.PATCH_SUCCESS, "TRUE", ref cStats.GetStats("Client").m_dicOverall);
                cStats.IDictionary<cStats.etHttp, string>.Update(cStats.etHttp.SPEND_TIME, "0:10:0", ref cStats.GetStats("Client").m_dicHTTP);
                cStats.IDictionary<cStats.etHttp, string>.Update(cStats.etHttp.DOWNLOAD_SIZE, "100000", ref cStats.GetStats("Client").m_dicHTTP);
                cStats.IDictionary<cStats.etHttp, string>.Update(cStats.etHttp.DOWNLOAD_FILE_COUNT, "15000", ref cStats.GetStats("Client").m_dicHTTP);
                cStats.IDictionary<cStats.etHttp, string>.Update(cStats.etHttp.TIME_OUTS_COUNT, "0", ref cStats.GetStats("Client").m_dicHTTP);
                // Derived values are computed before Print, so the printout includes them along
                // with the raw entries set above.
                cStats.GetStats("Client").CalculateBeforePrint();
                cStats.GetStats("Client").Print(cStats.etOutput.NORMAL);
            }//private void test1()

            private void test2()
            {
                // Built for its constructor's call to cMain.LoadConfig, which runs before the
                // language setting is read on the next line.
                cTest.cTestDownloader dlTest = new cTestDownloader();

                cLocalization.FileLoad("Localization", "English", cPatcherSettings.Language.ToString());

                // Each localized sentence gets a period. The result is the first text, then ". ",
                // then the second text, then ".".
                String strMessage = cLocalizationTable.ARebootIsRequiredInOrderToContinue + ". "
                                  + cLocalizationTable.PleaseRerunTheLauncherAfterRebooting + ".";

                cMessageBoxEx.etID_BUTTON result = cMessageBoxEx.Show(strMessage, 
                                                                  cMessageBoxEx.etID_BUTTON_TYPE.REBOOT_Now_Later, 
                                                                  MessageBoxIcon.Question, 
                                                                  MessageBoxDefaultButton.Button2);

                // The button's enum name runs straight into the suffix with no separator between
                // them.
                cLog.Write(result.ToString() + "RebootWithMessageBox");
            }//private void test2()

            private void test3()
            {
                cTest.cTestDownloader dlTest = new cTestDownloader();

                cLocalization.FileLoad("Localization", "English", cPatcherSettings.Language.ToString());

                dlTest.ShowMessageBoxOutOfDisk(10, 1000);


            }//private void test3()

            private void test4()
            {
                // Stats are created before Print, so there is something to print.
                cStats.CreatePatcherStats();
                cStats.Print();
                cLog.Write("OS Info, from native window dll");
                cLog.Write("OS Name, Version & Product Type\n");
                cLog.Write("OS Name: Microsoft: " + cOSInfo.GetOSName());
                cLog.Write("OS Product Type: " + cOSInfo.GetOSProductType());
                cLog.Write("OS Version: " + cOSInfo.OSVersion);
                cLog.Write("OS Service Pack: " + cOSInfo.GetOSServicePack());
                cLog.Write("OS Process Architecture: " + cOSInfo.GetProcessArchitecture());
                cLog.Write("NumerOfProcessors: " + cOSInfo.GetNumberOfProcessors());
                cLog.Write("\n");
                cLog.Write("WMI");

                // The ArrayList stores plain objects. The foreach below casts each one to IWin32,
                // and any element that does not implement it would throw InvalidCastException.
                ArrayList arl = new ArrayList();
                arl.Add(new cOSInfoWMI.Win32_OperatingSystem());
                arl.Add(new cOSInfoWMI.Win32_Processor());
                arl.Add(new cOSInfoWMI.Win32_ComputerSystem());
                arl.Add(new cOSInfoWMI.Win32_NetworkAdapterConfiguration());
                arl.Add(new cOSInfoWMI.Win32_LogicalDisk());
                arl.Add(new cOSInfoWMI.Win32_VideoController());
                arl.Add(new cOSInfoWMI.Win32_SoundDevice());

                // Each wrapper prints its own fields through the delegate, so all WMI output goes
                // to cLog.Write.
                foreach (cOSInfoWMI.IWin32 win32 in arl)
                    win32.Print(new cOSInfoWMI.IWin32.PrintDelegate(cLog.Write));


            }//private void test4()

            private void test5()
            {
                // The target is the parent of the working directory; for example, a working
                // directory of C:\Game\Launcher gives C:\Game. At a drive root GetParent returns
                // null, and FullName then throws.
                string strPath = Directory.GetParent(Directory.GetCurrentDirectory()).FullName;
                cMain Main = new cMain();
                // This downloader reports status through Main.StatusMessageHandler, unlike
                // cTestDownloader, which passes null.
                cDownloader dlClient = new cDownloader("Client", "Client", "ClientFiles.xml", cGlobals.aClientDirectories,
                                                strPath, new InterfaceDelegate(Main.StatusMessageHandler), false);

                // These are fixed sample archive URLs. Path.GetFileName keeps the text after the
                // last slash, so a URL ending in /dir/name.zip is saved as name.zip under strPath.
                ArrayList arlTEST = new ArrayList();
                arlTEST.Add("http://patch-eu.beta.launcher.example/Patches/Client0.2.4.464856/APBGame/Content/Audio/SoundBanks/English%28US%29/807550730.wav.zip");
                arlTEST.Add("http://patch-eu.beta.launcher.example/Patches/Client0.2.4.464856/APBGame/Content/Audio/SoundBanks/English%28US%29/1002382945.wav.zip");
                foreach (string strUrlName in arlTEST)
                {
                    // Each file gets a fresh zero. DownloadFile receives it by reference, and any
                    // value it writes back is not read.
                    long lValue = 0;
                    dlClient.DownloadFile(strUrlName, strPath, Path.GetFileName(strUrlName), 
                        0, ref lValue, 
                        new cDownloader.cDownloadFileControl(true, false, true));
                }
                    




                // The second half of test5 loads configuration and localization before showing the
                // message box samples.
                cTestDownloader dlTest = new cTestDownloader();
                cLocalization.FileLoad("Localization", "English", cPatcherSettings.Language.ToString());

                // Each box shows its own button-type name as its text, so every dialog labels
                // which variant is on screen. The same OK type is then shown with default buttons
                // 1, 2 and 3.
                cMessageBoxEx.etID_BUTTON_TYPE eSampleType = cMessageBoxEx.etID_BUTTON_TYPE.AbortRetryIgnore;
                cMessageBoxEx.Show(eSampleType.ToString(), eSampleType, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);

                eSampleType = cMessageBoxEx.etID_BUTTON_TYPE.OK;
                cMessageBoxEx.Show(eSampleType.ToString(), eSampleType, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                cMessageBoxEx.Show(eSampleType.ToString(), eSampleType, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2);
                cMessageBoxEx.Show(eSampleType.ToString(), eSampleType, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button3);

                eSampleType = cMessageBoxEx.etID_BUTTON_TYPE.OKCancel;
                cMessageBoxEx.Show(eSampleType.ToString(), eSampleType, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button2);

                eSampleType = cMessageBoxEx.etID_BUTTON_TYPE.REBOOT_Now_Later;
                cMessageBoxEx.Show(eSampleType.ToString(), eSampleType, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);

                eSampleType = cMessageBoxEx.etID_BUTTON_TYPE.RetryCancel;
                cMessageBoxEx.Show(eSampleType.ToString(), eSampleType, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button2);

                eSampleType = cMessageBoxEx.etID_BUTTON_TYPE.YesNoCancel;
                cMessageBoxEx.Show(eSampleType.ToString(), eSampleType, MessageBoxIcon.None, MessageBoxDefaultButton.Button3);

            }//private void test5()

            private void test6()
            {
                // The folder derivation is the same as in test5, and the same drive-root edge case
                // applies.
                string strPath = Directory.GetParent(Directory.GetCurrentDirectory()).FullName;
                cMain Main = new cMain();
                cDownloader dlClient = new cDownloader("Client", "Client", "ClientFiles.xml", cGlobals.aClientDirectories,
                                                strPath, new InterfaceDelegate(Main.StatusMessageHandler), false);
                // Stats are created once here before the loop. test5 never calls this.
                cStats.CreatePatcherStats();
                


                ArrayList arlTEST = new ArrayList();
                arlTEST.Add("http://buildhost.example/Builds/APB/Client1.0.0.1/TPI/DirectX/DirectXInstaller.dll.zip");

                // Downloads the same URL to the same target path 10000 times in a row. Each pass
                // writes a marker such as "<Index: 0 >" to the log, so a failure can be matched to
                // its iteration.
                for (int i = 0; i < 10000; i++)
                {
                    cLog.Write("\n\n <Index: " + i + " >");
                    foreach (string strUrlName in arlTEST)
                    {
                        long lValue = 0;
                        dlClient.DownloadFile(strUrlName, strPath, Path.GetFileName(strUrlName),
                            0, ref lValue,
                            new cDownloader.cDownloadFileControl(true, false, true));
                    }
                }


            }//private void test6()
        }//class cTest6 //..

        ///
        /// <summary> 
        /// for check UI
        /// </summary> 

        class cTest7
        {
            /// <summary>
            /// The relative name resolves against the working directory, so the file is created and
            /// deleted wherever the process was started.
            /// </summary>
            private const string strTestFile = "test7.txt";
            public cTest7()
            {
                // Only test3 runs. The other routines in this class run only if they are called
                // from here.
                test3();
            }//public cTest7()

            private void test1()
            {


                //how to read testfile japanese
                try
                {
                    // Sample line with non-ASCII characters, written and read back to check that
                    // UTF-8 round-trips.
                    string strTest = "abcéabc, 안녕하세요. 그럼, 李雅二離螂, 愛上尾、ナｶｷ区オ";
                    // FileMode.Create truncates any existing file. Encoding.UTF8 writes a
                    // byte-order mark, which the UTF-8 reader below consumes.
                    using (System.IO.FileStream fs = new System.IO.FileStream(strTestFile, System.IO.FileMode.Create))
                        using (System.IO.StreamWriter sw = new System.IO.StreamWriter(fs, System.Text.Encoding.UTF8))
                        {
                            sw.WriteLine("Test String");
                            sw.WriteLine(strTest);
                        }

                    ArrayList arlLines = new ArrayList();

                    using (System.IO.FileStream fs = new System.IO.FileStream(strTestFile, System.IO.FileMode.Open))
                        using (System.IO.StreamReader sr = new System.IO.StreamReader(fs, System.Text.Encoding.UTF8))
                        {
                            // Peek returns -1 at end of stream, so the loop reads every line,
                            // including the "Test String" header.
                            while (sr.Peek() >= 0)
                                arlLines.Add(sr.ReadLine());
                        }
                    foreach (Object obj in arlLines)
                    {
                        // ArrayList stores object, so each line must be cast back to string.
                        string strTarget = (string)obj;
                        Console.WriteLine(strTarget);
                    }
                }
                catch (Exception e)
                {
                    cLog.Warning(e.ToString());
                }
                finally
                {
                    // Runs even if writing or reading threw. File.Delete does not throw when the
                    // file is already gone.
                    System.IO.File.Delete(strTestFile);
                }
                
                
                

            }//private void test1()

            //test load,save UTF-8 w/ Localization
            private void test2()
            {
                try
                {
                    // The values mix non-ASCII text with slashes, quotes, semicolons, equals signs
                    // and "http:" fragments, to check that saving and loading keep them intact.
                    cLocalization.Add("Rate-test_userdd", "안녕하세요?./\\';=-1//http:;.");
                    cLocalization.Add("httpRate_test-userddhttp", "안녕하세요?./\\';=-1//http:;.");

                    // Saving must come before loading, so that the file read back contains the two
                    // keys just added.
                    cLocalization.FileSave("Localization", cPatcherSettings.Language.ToString());

                    cLocalization.FileLoad("Localization", "English", cPatcherSettings.Language.ToString());

                    // Reads back one added key after the reload. Its printed value shows whether
                    // the round trip kept the text.
                    string strTargetValue = cLocalization.Get("httpRate_test-userddhttp");
                    System.Console.WriteLine("[key] httpRate_test-userddhttp [Value] " + strTargetValue);
                }
                catch (Exception e)
                {
                    cLog.Warning(e.ToString());
                }
            }//private void test2()

            //hangul & japanese language
            private void test3()
            {
                try
                {
                    // Loads the configuration through the constructor. Initialize then fills the
                    // table before it is written out.
                    cTest.cTestDownloader dlTest = new cTestDownloader();
                    cLocalizationTable.Initialize();

                    // Save, load, print: the printout shows what survived writing the current
                    // language file and reading it back.
                    cLocalization.FileSave("Localization", cPatcherSettings.Language.ToString());
                    cLocalization.FileLoad("Localization", "English", cPatcherSettings.Language.ToString());


                    cLocalization.Print();
                }
                catch (Exception e)
                {
                    cLog.Warning(e.ToString());
                }
            }//private void test3()

            //skin lang test & loading all skin test
            private void test4()
            {

                try
                {
                    // test4 picks a random language, loads its file and skin, then repeats this
                    // for each language by index. With zero languages, the loop body never runs.
                    cMain Main = new cMain();
                    cLocalization.InitLanguage("Localization");
                    cPatcherSettings.Language.Set(cLocalization.GetLanguageRandom("English"));

                    cLog.Write("Random Seleceted Language:" + cPatcherSettings.Language.ToString());
                    cLocalization.FileLoad("Localization", "English", cPatcherSettings.Language.ToString());
                    Main.LoadSkin();

                    for (int i = 0; i < cLocalization.GetLanguageCount(); i++)
                    {
                        // Each pass switches the global language setting before the file and skin
                        // loads that read it.
                        cPatcherSettings.Language.Set(cLocalization.GetLanguage(i));

                        cLog.Write("Random Seleceted Language:" + cPatcherSettings.Language.ToString());
                        cLocalization.FileLoad("Localization", "English", cPatcherSettings.Language.ToString());
                        Main.LoadSkin();
                    }
                }
                catch (Exception e)
                {
                    cLog.Warning(e.ToString());
                }


            }//private void test4()

            //test line byte bug
            private void test5()
            {
                try
                {
                    // The three arrays are parallel: index i of the titles pairs with index i of
                    // the subtitles.
                    string[] aastrTitle = { "안녕", "하이", "그래 우린 이제" };
                    string[] aastrSubTitle = { "good bye", "hi", "yes we now" };
                    string strReplace = "";

                    // Replacing a whole string with its pair always returns the pair. Each pass
                    // also overwrites strReplace, so after the loop it holds only the last one,
                    // "yes we now".
                    for (int i = 0; i < aastrTitle.Length; i++)
                        strReplace = aastrTitle[i].Replace(aastrTitle[i], aastrSubTitle[i]);

                    cLog.Write(strReplace);

                    string strContents = @"good bye hi yes we now we now hi bye good bye";
                    // The replacements apply in order on the running result. For example, pass 0
                    // turns both "good bye" runs into title 0, pass 1 turns both "hi" into title
                    // 1, and pass 2 turns the single "yes we now" into title 2. The leftover "we
                    // now" and lone "bye" stay in English.
                    for (int i = 0; i < aastrTitle.Length; i++)
                        strContents = strContents.Replace(aastrSubTitle[i], aastrTitle[i]);

                    cLog.Write(strContents);
                }
                catch (Exception e)
                {
                    cLog.Warning(e.ToString());
                }
            }//private void test5()

            //test PopupForm without TabButton
            private void test6()
            {
                // Loads configuration before localization, as test2 does.
                cTest.cTestDownloader dlTest = new cTestDownloader();

                cLocalization.FileLoad("Localization", "English", cPatcherSettings.Language.ToString());



                // The popup is given a bare container form and button. Its callback is an empty
                // delegate, so it does nothing.
                Form frmPopupContainer = new Form();
                Button btnPopupMessage = new Button();
                PopupForm popupMessage = new PopupForm(frmPopupContainer, btnPopupMessage, true, delegate { });


                // The popup is shown with 1, then 4, then 14, then 100 buttons. MessageBox.Show
                // blocks between sets so each layout can be inspected. ButtonsRemoveAll clears the
                // previous set each time.
                popupMessage.ButtonsAddOne("Korea", true, null);
                popupMessage.Show();
                MessageBox.Show("Press OK for continue");
                popupMessage.ButtonsRemoveAll();
                popupMessage.ButtonsAddOne("America", true, null);
                popupMessage.ButtonsAddOne("Korea", true, null);
                popupMessage.ButtonsAddOne("Japan", true, null);
                popupMessage.ButtonsAddOne("아이다", true, null);
                popupMessage.Show();

                MessageBox.Show("Press OK for continue");
                popupMessage.ButtonsRemoveAll();
                popupMessage.ButtonsAddOne("Chinea", true, null);
                popupMessage.ButtonsAddOne("Korea", true, null);
                popupMessage.ButtonsAddOne("Thiland", true, null);
                popupMessage.ButtonsAddOne("하룻", true, null);
                popupMessage.ButtonsAddOne("강아지", true, null);
                popupMessage.ButtonsAddOne("범무서운줄 모른다더니", true, null);
                popupMessage.ButtonsAddOne("정말로", true, null);
                popupMessage.ButtonsAddOne("니가", true, null);
                popupMessage.ButtonsAddOne("간이 맞아?", true, null);
                popupMessage.ButtonsAddOne("맛있는거", true, null);
                popupMessage.ButtonsAddOne("혼자먹남?", true, null);
                popupMessage.ButtonsAddOne("그래도", true, null);
                popupMessage.ButtonsAddOne("그게", true, null);
                popupMessage.ButtonsAddOne("좋아", true, null);
                popupMessage.Show();
                MessageBox.Show("Press OK for continue");
                popupMessage.ButtonsRemoveAll();


                // Adds 100 buttons labelled "0" to "99" to stress the layout. This last set is not
                // removed afterward.
                for (int i = 0; i < 100; i++)
                    popupMessage.ButtonsAddOne(i.ToString(), true, null);

                popupMessage.Show();
                MessageBox.Show("Press OK for continue");

            }//private void test6()

            private void test7()
            {
                // test7 checks for the Wow6432Node key to choose the registry path. It then scans
                // the product's subkeys in sorted order for the first one whose "Installation
                // Path" equals the launcher's parent directory and that also has a language value.
                cModifyRegistry cMOD = new cModifyRegistry();
                string strCurrentPath = cGlobals.GetParentDir();

                string strKeyPath = "";
                bool isExistSubKey = cModifyRegistry.IsExistSubKey(Registry.LocalMachine, "SOFTWARE\\Wow6432Node");
                if (isExistSubKey)
                    strKeyPath = @"SOFTWARE\Wow6432Node\GalleNex\SHG";
                else
                    strKeyPath = @"SOFTWARE\GalleNex\SHG";
                UInt16 unLangId = 0;
                // Only one level of subkeys is listed. Each name is joined onto strKeyPath to form
                // the full key read below.
                string[] astrKey = cMOD.GetSortedListSubKeyOneStep(Registry.LocalMachine, strKeyPath);
                foreach (string strSubDir in astrKey)
                {
                    string strTargetShgOne = strKeyPath + Path.DirectorySeparatorChar + strSubDir;

                    string strLanguage = null;
                    string strPath = null;

                    object oLanguage = cMOD.Read(Registry.LocalMachine, strTargetShgOne, "Installation Language");
                    if (oLanguage != null)
                        strLanguage = cConvertType.Value<string>(oLanguage.ToString());
                    object oPath = cMOD.Read(Registry.LocalMachine, strTargetShgOne, "Installation Path");
                    if (oPath != null)
                        strPath = cConvertType.Value<string>(oPath.ToString());

                    // Both values must exist and the path must match exactly, so a match needs the
                    // same case and the same trailing separator. Otherwise the scan moves on.
                    if (strLanguage != null && strPath != null && strPath == strCurrentPath)
                    {
                        // A match with language text "1033" sets unLangId to 1033. Text that fails
                        // to parse sets it to 0. The break keeps the first match in sorted order.
                        UInt16.TryParse(strLanguage, out unLangId);
                        break;
                    }
                }
                // If nothing matched, unLangId stays 0. The box then shows, for example, "0:
                // Win64" or "1033: Win32".
                MessageBox.Show(unLangId.ToString() + ": " + (isExistSubKey ? "Win64" : "Win32"));


                // The second pass repeats the same lookup without resetting unLangId. If nothing
                // matches this time, the value from the first pass remains, and it is not shown.
                isExistSubKey = cModifyRegistry.IsExistSubKey(Registry.LocalMachine, "SOFTWARE\\Wow6432Node");
                if (isExistSubKey)
                    strKeyPath = @"SOFTWARE\Wow6432Node\GalleNex\SHG";
                else
                    strKeyPath = @"SOFTWARE\GalleNex\SHG";
                astrKey = cMOD.GetSortedListSubKeyOneStep(Registry.LocalMachine, strKeyPath);
                foreach (string strSubDir in astrKey)
                {
                    string strTargetShgOne = strKeyPath + Path.DirectorySeparatorChar + strSubDir;

                    string strLanguage = null;
                    string strPath = null;

                    object oLanguage = cMOD.Read(Registry.LocalMachine, strTargetShgOne, "Installation Language");
                    if (oLanguage != null)
                        strLanguage = cConvertType.Value<string>(oLanguage.ToString());
                    object oPath = cMOD.Read(Registry.LocalMachine, strTargetShgOne, "Installation Path");
                    if (oPath != null)
                        strPath = cConvertType.Value<string>(oPath.ToString());

                    if (strLanguage != null && strPath != null && strPath == strCurrentPath)
                    {
                        UInt16.TryParse(strLanguage, out unLangId);
                        break;
                    }
                }

                // Language names are written in a fixed sequence, ending with the current setting,
                // so the registry is left holding that value.
                GameInstallationRegistry.SetRegistryLanguage("English", "English");
                GameInstallationRegistry.SetRegistryLanguage("English", "Japan");
                GameInstallationRegistry.SetRegistryLanguage("English", "Japanese");
                GameInstallationRegistry.SetRegistryLanguage("English", "Korean");
                GameInstallationRegistry.SetRegistryLanguage("NONE", "NONE");
                GameInstallationRegistry.SetRegistryLanguage("English", cPatcherSettings.Language.ToString());

            }//private void test7()


            private void test8()
            {
                // Four numeric ids are converted to names and back. The box shows each name next
                // to its round-tripped id. The last two calls pass names with unusual case or
                // spelling to the string overload.
                string strtest = cLanguageIdentifier.ConvertLanguage((UInt16)1033);
                string strtest2 = cLanguageIdentifier.ConvertLanguage((UInt16)2099);
                string strtest3 = cLanguageIdentifier.ConvertLanguage((UInt16)3500);
                string strtest4 = cLanguageIdentifier.ConvertLanguage((UInt16)80);
                UInt16 unLangId = cLanguageIdentifier.ConvertLanguage(strtest);
                UInt16 unLangId2 = cLanguageIdentifier.ConvertLanguage(strtest2);
                UInt16 unLangId3 = cLanguageIdentifier.ConvertLanguage(strtest3);
                UInt16 unLangId4 = cLanguageIdentifier.ConvertLanguage(strtest4);
                UInt16 unLangId5 = cLanguageIdentifier.ConvertLanguage("EngLish");
                UInt16 unLangId6 = cLanguageIdentifier.ConvertLanguage("Korea");


                MessageBox.Show(
                    strtest + ": " + unLangId + "\n" +
                    strtest2 + ": " + unLangId2 + "\n" +
                    strtest3 + ": " + unLangId3 + "\n" +
                    strtest4 + ": " + unLangId4 + "\n" +
                    unLangId5 + "\n" +
                    unLangId6 + "\n");
            }//private void test8()

            private void test9()
            {
                // Repeats the lookup with different letter case. The results are not kept, so any
                // effect shows up only in whatever the method logs itself.
                GameInstallationRegistry.GetRegistryLanguage("KoreAn");
                GameInstallationRegistry.GetRegistryLanguage("English");
                GameInstallationRegistry.GetRegistryLanguage("KoreAn");
                GameInstallationRegistry.GetRegistryLanguage("KoreAn");
            }//private void test9()

            private void test10()
            {
                // Saves the UI settings, then loads them back, for the current language.
                cUISettings.Save("Localization", cPatcherSettings.Language.ToString());
                cUISettings.Load("Localization", cPatcherSettings.Language.ToString());
            }//private void test10()

            private void test11()
            {
                // If the value exists, it is removed and written back with the same text. If not,
                // a sample patch name is stored. Either way, the value is present for the steps
                // below.
                string strPatchList = GameInstallationRegistry.GetRegistryValue("Installation Initial Patch");
                if (strPatchList != null)
                {
                    GameInstallationRegistry.RemoveRegistryValue("Installation Initial Patch");
                    GameInstallationRegistry.SetRegistryValue("Installation Initial Patch", strPatchList);
                }
                else
                {
                    GameInstallationRegistry.SetRegistryValue("Installation Initial Patch", "MeeTestLucky.patch.zip");
                }


                Program.LauncherStatus = "restart_done";

                cMain Main = new cMain();
                cPatcher Patcher = new cPatcher();

                // The order matters here. Init must come first. InitializeThread then assigns
                // m_dlClient through its out parameter, and the later calls all go through that
                // field.
                Patcher.Init(new InterfaceDelegate(Main.StatusMessageHandler), cGlobals.GetParentDir());

                Patcher.InitializeThread(out Patcher.m_dlClient, "Client", "Client", "ClientFiles.xml", cGlobals.aClientDirectories,
                    false);
                cGlobals.RemoveEmptyDirectories(cGlobals.GetParentDir(), cGlobals.aIgnoreEmptyDirectoriesList);

                // Loads the manifest, checks the patch, builds the file list, then installs the
                // package. Each step uses what the previous steps left on m_dlClient.
                Patcher.m_dlClient.LoadLocalManifest(true);
                string strTarget = "";
                Patcher.CheckPatch(ref Patcher.m_dlClient, false, ref strTarget, cPatcher.eType.Client);
                Patcher.m_dlClient.GeneratePatchFileList();

                // The counter starts at 0 and is passed by ref. The install adds to it, and the
                // total is logged afterward.
                int nUpdateFilesForCountingSpace = 0;
                Patcher.m_dlClient.PACKAGE_CD_Install(ref nUpdateFilesForCountingSpace);

                cLog.Write("EA BOX: updated " + nUpdateFilesForCountingSpace.ToString() + " files");
            }//private void test11()


            private void test12()
            {
                try
                {
                    // The three deletes target the same file. Windows file names ignore case, so
                    // the two spellings name the same file. A missing file does not throw, but a
                    // missing drive or folder does, and the catch logs it.
                    cGlobals.DeleteFile(@"D:\Readme.htm");
                    System.IO.File.Delete(@"D:\Readme.htm");
                    System.IO.File.Delete(@"D:\readme.htm");
                }
                catch (Exception e)
                {
                    cLog.Warning(e.ToString());
                }
            }//private void test12()


            private void test13()
            {
                // Each language enum is converted to its ISO enum. The underscores are removed
                // when printing, so a member named like "a_b" logs as "ab".
                cLanguageIdentifier.etPrimeLangISO eResult = cLanguageIdentifier.Convert(cLanguageIdentifier.etPrimeLang.Korean);
                cLanguageIdentifier.etPrimeLangISO eResult2 = cLanguageIdentifier.Convert(cLanguageIdentifier.etPrimeLang.Japanese);
                cLanguageIdentifier.etPrimeLangISO eResult3 = cLanguageIdentifier.Convert(cLanguageIdentifier.etPrimeLang.English);
                cLog.Write(eResult.ToString().Replace("_", ""));
                cLog.Write(eResult2.ToString().Replace("_", ""));
                cLog.Write(eResult3.ToString().Replace("_", ""));

                // Loads the configuration so the first log line shows the stored language, notes
                // URL and client parameters.
                cMain.LoadConfig();

                cLog.Write(cPatcherSettings.Language + ":" + cPatcherSettings.NotesURL + ":" + cClientSettings.sParameters);


                // The names carry trailing spaces and mixed case. Each log line shows what
                // Language, NotesURL and sParameters hold after that Set call.
                cPatcherSettings.Language.Set("French  ");
                cLog.Write(cPatcherSettings.Language + ":" + cPatcherSettings.NotesURL + ":" + cClientSettings.sParameters);

                cPatcherSettings.Language.Set("Italian  ");
                cLog.Write(cPatcherSettings.Language + ":" + cPatcherSettings.NotesURL + ":" + cClientSettings.sParameters);

                cPatcherSettings.Language.Set("German  ");
                cLog.Write(cPatcherSettings.Language + ":" + cPatcherSettings.NotesURL + ":" + cClientSettings.sParameters);

                cPatcherSettings.Language.Set("Spanish ");
                cLog.Write(cPatcherSettings.Language + ":" + cPatcherSettings.NotesURL + ":" + cClientSettings.sParameters);

                cPatcherSettings.Language.Set("Russian  ");
                cLog.Write(cPatcherSettings.Language + ":" + cPatcherSettings.NotesURL + ":" + cClientSettings.sParameters);

                cPatcherSettings.Language.Set("NO      ");
                cLog.Write(cPatcherSettings.Language + ":" + cPatcherSettings.NotesURL + ":" + cClientSettings.sParameters);

                cPatcherSettings.Language.Set("KOREAN  ");
                cLog.Write(cPatcherSettings.Language + ":" + cPatcherSettings.NotesURL + ":" + cClientSettings.sParameters);
                
                cPatcherSettings.Language.Set("JAPANESE");
                cLog.Write(cPatcherSettings.Language + ":" + cPatcherSettings.NotesURL + ":" + cClientSettings.sParameters);

                // Both saves use relative test file names, so they land in the working directory.
                cPatcherSettings.Save("test_launcher.config");
                cPatcherSettings.SaveEnvironment("test_environment.config");



            }//private void test13()
        }//class cTest7 //..
    }//class cTest //..
}//namespace Hosting //..
