/*
 * Shared test plumbing: PatchServer builds a patch tree with the repository's patchserver.py from
 * a launcher folder, a client folder and the server content, then serves it over HTTP on a free
 * loopback port and logs each fetched path. Temp makes unique folders, files and executable
 * scripts, and PatchTest gives each test an install root whose launcher matches the served one,
 * then through Serve a server and a cPatcher that records every status message. The launcher's
 * settings, stats and globals are static, so the assembly turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using Hosting;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Launcher.Tests
{
    /// <summary>
    /// The stand-in patch server (stubs/patchserver.py) built from small content folders and
    /// served on a free loopback port.
    /// </summary>
    internal sealed class PatchServer : IDisposable
    {
        public static readonly string Repo = FindRepo();
        public readonly string Tree;
        public readonly int Port;
        private readonly string m_sLog;
        private readonly Process m_Process;

        /// <summary>
        /// Walks up one folder at a time from the build folder until stubs/patchserver.py is found.
        /// </summary>
        static string FindRepo()
        {
            // The tests run from their build folder inside the checkout.
            string sDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
            while (!File.Exists(Path.Combine(sDir, "stubs", "patchserver.py")))
            {
                sDir = Path.GetDirectoryName(sDir);
            }
            return sDir;
        }

        public static void Run(string sFile, string sArgs)
        {
            ProcessStartInfo info = new ProcessStartInfo(sFile, sArgs) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
            using (Process p = Process.Start(info))
            {
                // Output is read fully before WaitForExit, and it goes into the failure message
                // when the exit code isn't 0.
                string sOut = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, sFile + " " + sArgs + ": " + sOut);
            }
        }

        public PatchServer(string sLauncher, string sClient, string sClientVersion = "1.0.0.1", string sBackgroundVersion = null)
        {
            Tree = Temp.Dir();
            string sScript = Path.Combine(Repo, "stubs", "patchserver.py");
            // build lays out the launcher and client patches, with --background-version added only
            // when one is given.
            Run("python3", string.Format("\"{0}\" build \"{1}\" --launcher \"{2}\" --client \"{3}\" --server-files \"{4}\" --client-version {5}{6}",
                sScript, Tree, sLauncher, sClient, Path.Combine(Repo, "stubs", "content", "Server"), sClientVersion,
                sBackgroundVersion == null ? "" : " --background-version " + sBackgroundVersion));
            // Port 0 lets the system pick a free port; the listener is stopped so the server can
            // bind it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            m_sLog = Path.Combine(Temp.Dir(), "server.log");
            // exec makes the shell become python, so Kill in Dispose ends the server itself;
            // stderr goes to the log that Requests reads.
            m_Process = Process.Start(new ProcessStartInfo("/bin/sh", string.Format("-c 'exec python3 \"{0}\" serve \"{1}\" --port {2} >/dev/null 2>\"{3}\"'", sScript, Tree, Port, m_sLog)) { UseShellExecute = false });
            // Tries to connect up to 100 times, 100 ms apart, about ten seconds, and returns once
            // the server accepts a connection.
            for (int i = 0; i < 100; ++i)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port)) return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new TimeoutException("stand-in server did not start");
        }

        public string Url { get { return "http://127.0.0.1:" + Port + "/Patches.xml"; } }

        /// <summary>
        /// The paths the launcher fetched, as the server logged them.
        /// </summary>
        public string[] Requests
        {
            // Empty until the server has logged anything.
            get { return File.Exists(m_sLog) ? File.ReadAllLines(m_sLog) : new string[0]; }
        }

        /// <summary>
        /// The File elements of a served manifest: name to CRC.
        /// </summary>
        public Dictionary<string, string> Manifest(string sPatch)
        {
            // Launcher patches keep LauncherFiles.xml, all others ClientFiles.xml.
            string sFile = Path.Combine(Tree, sPatch, sPatch.StartsWith("Launcher") ? "LauncherFiles.xml" : "ClientFiles.xml");
            return XDocument.Load(sFile).Root.Elements("File").ToDictionary(e => (string)e.Attribute("Name"), e => (string)e.Attribute("CRC"));
        }

        public void Dispose()
        {
            // Kill may throw if the process has already ended; that is ignored.
            try { m_Process.Kill(); } catch (Exception) { }
            m_Process.WaitForExit(5000);
        }
    }

    internal static class Temp
    {
        public static string Dir()
        {
            // Each call gets a new GUID-named folder under launcher-tests in the temp path.
            string sDir = Path.Combine(Path.GetTempPath(), "launcher-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sDir);
            return sDir;
        }

        public static string Write(string sRoot, string sRelative, string sText)
        {
            string sPath = Path.Combine(sRoot, sRelative);
            // Parent folders are made first, so deep relative paths can be written.
            Directory.CreateDirectory(Path.GetDirectoryName(sPath));
            File.WriteAllText(sPath, sText);
            return sPath;
        }

        /// <summary>
        /// An executable shell script, standing in for a program the launcher starts.
        /// </summary>
        public static string Script(string sRoot, string sRelative, string sBody)
        {
            // The shebang plus chmod +x lets the script be started directly as a program.
            string sPath = Write(sRoot, sRelative, "#!/bin/sh\n" + sBody + "\n");
            PatchServer.Run("/bin/chmod", "+x \"" + sPath + "\"");
            return sPath;
        }
    }

    /// <summary>
    /// A patch job as the window runs it: an install root, the stand-in server, and a cPatcher
    /// whose status messages are recorded.
    /// </summary>
    public abstract class PatchTest : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own root and source folders.
        /// </summary>
        internal readonly string Root = Temp.Dir();
        internal readonly string LauncherSource = Temp.Dir();
        internal readonly string ClientSource = Temp.Dir();
        internal readonly List<KeyValuePair<etStatusCode, string>> Messages = new List<KeyValuePair<etStatusCode, string>>();
        internal PatchServer Server;
        internal cPatcher Patcher;

        protected PatchTest()
        {
            Temp.Write(LauncherSource, "Launcher.exe", "launcher 2");
            Temp.Write(LauncherSource, "launcher.config", "<Launcher/>");
            // Installed launcher matches the one served, so only the client is patched.
            Temp.Write(Root, "Launcher/Launcher.exe", "launcher 2");
            Temp.Write(Root, "Launcher/Version.txt", "1.0.0.2");
            Temp.Write(Root, "Launcher/launcher.config", "<Launcher/>");
            // The client source: four files in three top-level folders.
            Temp.Write(ClientSource, "Binaries/Stonehold.exe", "game");
            Temp.Write(ClientSource, "Stonehold/Config/DefaultGame.ini", "[Game]");
            Temp.Write(ClientSource, "Stonehold/CookedPC/Startup.upk", "package");
            Temp.Write(ClientSource, "Engine/Config/BaseEngine.ini", "[Engine]");
            // Resets the static stats, words, application state and region left by earlier tests.
            cStats.CreatePatcherStats();
            cLocalizationTable.Initialize();
            cGlobals.eApplicationState = etApplicationState.RUNNING;
            cPatcherSettings.CurrentRegion = RegionSelection.PlayerChoices[0];
        }

        internal void Serve(string sClientVersion = "1.0.0.1", string sBackgroundVersion = null)
        {
            // A second Serve replaces the running server, and a new cPatcher is made for the new
            // URL.
            if (Server != null) Server.Dispose();
            Server = new PatchServer(LauncherSource, ClientSource, sClientVersion, sBackgroundVersion);
            cPatcherSettings.PatchURL = Server.Url;
            Patcher = new cPatcher();
            // The lock guards Messages because status callbacks can come from the background
            // thread while the test reads them.
            Patcher.Init((code, message) => { lock (Messages) Messages.Add(new KeyValuePair<etStatusCode, string>(code, message)); }, Root);
        }

        /// <summary>
        /// The launcher update, then the client update, as the window chains them.
        /// </summary>
        internal void ClientPatch(string sArgs)
        {
            Patcher.PatcherUpdate(sArgs);
            // The launcher update must end with the same message as the arguments, empty for null,
            // before the client update runs.
            Assert.Equal(sArgs ?? "", Last(etStatusCode.STATUS_PATCHER_UPDATE_COMPLETED));
            Patcher.ClientUpdate(sArgs);
        }

        /// <summary>
        /// The message of the last status of this kind.
        /// </summary>
        internal string Last(etStatusCode eCode)
        {
            // Enumerable.Last throws when no status of that kind was recorded.
            lock (Messages) return Messages.Last(m => m.Key == eCode).Value;
        }

        internal string Installed(string sRelative)
        {
            return File.ReadAllText(Path.Combine(Root, sRelative));
        }

        /// <summary>
        /// The table of local files the launcher saved: name to CRC.
        /// </summary>
        internal Dictionary<string, string> LocalManifest(string sFile)
        {
            // Reads a saved table under Root, such as ClientFiles.xml.
            return XDocument.Load(Path.Combine(Root, sFile)).Root.Elements("File").ToDictionary(e => (string)e.Attribute("Name"), e => (string)e.Attribute("CRC"));
        }

        public void Dispose()
        {
            // Only the server is stopped; the temp folders stay.
            if (Server != null) Server.Dispose();
        }
    }
}
