// Stand-in for the programs the launcher starts but this project does not make: the game client
// (Binaries\Stonehold.exe), the bug reporter (Launcher\BugReport.exe) and a third-party setup
// program (TPI\StandInRuntimeSetup.exe). One program, copied under each name; what it does
// follows its name. Each run appends its command line and working folder to <name>.txt in the
// folder STANDIN_RECORDS names (beside the program when it is not set).
using System;
using System.IO;
using System.Threading;
using Microsoft.Win32;

static class StandIn
{
    static int Main(string[] args)
    {
        string exe = typeof(StandIn).Assembly.Location;
        string dir = Path.GetDirectoryName(exe);
        string name = Path.GetFileNameWithoutExtension(exe);
        string records = Environment.GetEnvironmentVariable("STANDIN_RECORDS") ?? dir;
        Directory.CreateDirectory(records);
        File.AppendAllText(Path.Combine(records, name + ".txt"),
            string.Format("{0:o} args=[{1}] cwd={2}{3}", DateTime.Now, string.Join(" ", args), Environment.CurrentDirectory, Environment.NewLine));

        if (name.StartsWith("BugReport"))
        {
            // Keeps a copy of each file the report names (the argument after each -file).
            string kept = Path.Combine(records, "BugReports");
            Directory.CreateDirectory(kept);
            for (int i = 0; i + 1 < args.Length; ++i)
            {
                if (args[i] == "-file" && File.Exists(args[i + 1]))
                {
                    File.Copy(args[i + 1], Path.Combine(kept, DateTime.Now.Ticks + "_" + Path.GetFileName(args[i + 1])), true);
                }
            }
            return 0;
        }
        if (name.EndsWith("Setup"))
        {
            // Registers the runtime as a real setup would, then exits with the code asked for
            // (STANDIN_SETUP_EXITCODE, 0 by default; 3010 means "installed, reboot required").
            int code = 0;
            int.TryParse(Environment.GetEnvironmentVariable("STANDIN_SETUP_EXITCODE"), out code);
            if (code == 0 || code == 3010)
            {
                string version = Array.Find(args, a => a.StartsWith("/version=")) ?? "/version=0";
                Registry.LocalMachine.CreateSubKey(@"SOFTWARE\StandInRuntime\" + version.Substring(9)).Close();
            }
            return code;
        }
        // The game: stays up a few seconds (STANDIN_GAME_SECONDS, 3 by default), then exits.
        int seconds = 3;
        int.TryParse(Environment.GetEnvironmentVariable("STANDIN_GAME_SECONDS") ?? "3", out seconds);
        Thread.Sleep(seconds * 1000);
        return 0;
    }
}
