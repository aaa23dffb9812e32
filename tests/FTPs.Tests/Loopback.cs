using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

// The tests share Program's, Worker's and CancelChecker's static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FTPs.Tests
{
    /// <summary>
    /// The loopback servers that .ci/servers starts, and the parent's side of FTPs' command file
    /// and events.
    /// </summary>
    static class Loopback
    {
        public const string Host = "localhost";
        public const string User = "ftpstest";
        public const string Password = "ftpstest";
        public const string RemoteDir = "/home/" + User;
        public const string ServerCertificate = "/etc/ftps-test/cert.pem";

        public static string AppDataFile(string name)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Safe Data Backup\" + name);
        }

        public static readonly string CommandFile = AppDataFile("FTPsCmd.txt");

        /// <summary>A file of random bytes with a name of its own.</summary>
        public static string NewFile(int size)
        {
            string path = Path.Combine(Path.GetTempPath(), "ftps-" + Guid.NewGuid().ToString("N") + ".bin");
            byte[] data = new byte[size];
            new Random().NextBytes(data);
            File.WriteAllBytes(path, data);
            return path;
        }

        public static string Remote(string localFile)
        {
            return Path.Combine(RemoteDir, Path.GetFileName(localFile));
        }

        /// <summary>The command file for an upload of source to the loopback vsftpd.</summary>
        public static void WriteCommandFile(string host, string source, string cancelFile, string statusFile)
        {
            WriteCommandLines("1", "1", host, "2121", User, Password, RemoteDir, source, cancelFile, statusFile);
        }

        public static void WriteCommandLines(params string[] lines)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(CommandFile));
            File.WriteAllText(CommandFile, string.Join("\n", lines) + "\n");
        }

        /// <summary>The exit code of the last program that Mono ran.</summary>
        public static int ExitCode;

        /// <summary>
        /// Runs a program of this repository (path from the root, {0} for the build configuration)
        /// under Mono and returns what it printed.
        /// </summary>
        public static string Mono(string program, params string[] args)
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            string configuration = dir.Parent.Name;
            while (!File.Exists(Path.Combine(dir.FullName, "FTPs.sln")))
                dir = dir.Parent;
            ProcessStartInfo start = new ProcessStartInfo("mono");
            start.Arguments = "\"" + Path.Combine(dir.FullName, string.Format(program, configuration)) + "\" "
                + string.Join(" ", args.Select(a => "\"" + a + "\""));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (Process process = Process.Start(start))
            {
                Task<string> output = process.StandardOutput.ReadToEndAsync();
                if (!process.WaitForExit(120000))
                {
                    process.Kill();
                    Assert.Fail(program + " did not end");
                }
                ExitCode = process.ExitCode;
                return output.Result;
            }
        }

        /// <summary>Runs the main window as Program.Main does, with the parent's events in place.</summary>
        public static void RunForm()
        {
            Program.Status = 0;
            Program.szErrorMsg = "";
            CancelChecker.ShouldStop = false;
            using (new EventWaitHandle(true, EventResetMode.ManualReset, "BS_SDB_ParentProcess"))
            using (new EventWaitHandle(true, EventResetMode.ManualReset, "BS_SDB_ChildProcess"))
            using (new System.Threading.Timer(_ => CloseAll(), null, 30000, Timeout.Infinite))
            {
                Program.gMainForm = new Form1();
                Application.Run(Program.gMainForm);
            }
        }

        /// <summary>Ends a run that hangs, such as one waiting on a prompt, so that its test fails.</summary>
        static void CloseAll()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                form.BeginInvoke(new Action(form.Close));
        }
    }
}
