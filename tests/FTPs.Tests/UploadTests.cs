/*
 * Runs uploads end to end against the loopback FTP server. Some cases start ParentProgram.exe
 * under Mono, which writes the command file from its nine arguments and prints each new status, so
 * the last printed line is the final status. Others write the command file themselves, run the
 * window in this process with Loopback.RunForm and read the status file.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;
using Xunit;

namespace FTPs.Tests
{
    public class UploadTests
    {
        const string ParentProgram = "stubs/ParentProgram/bin/{0}/net48/ParentProgram.exe";

        [Fact]
        public void ParentProgramRunsAnUploadThatArrivesWhole()
        {
            string source = Loopback.NewFile(3 * 1024 * 1024);
            // vsftpd sends this file's text in replies of several lines, at login and on CWD.
            string message = Path.Combine(Loopback.RemoteDir, ".message");
            // The finally block deletes this so later tests see the remote folder without it.
            File.WriteAllText(message, "Backups land here");
            string output;
            try
            {
                // The arguments follow ParentProgram's order: retries, server, port, user,
                // password, remote folder, source, cancel file and a new status file.
                output = Loopback.Mono(ParentProgram, "3", Loopback.Host, "2121", Loopback.User, Loopback.Password,
                    Loopback.RemoteDir, source, source + ".cancel", Path.GetTempFileName());
            }
            finally
            {
                File.Delete(message);
            }

            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(Loopback.Remote(source)));
            // ParentProgram prints a status only when it changes, so a finished upload leaves
            // "status: 1" as the last line.
            Assert.Equal("status: 1", output.Trim().Split('\n').Last());
        }

        [Fact]
        public void ErrorWithABraceInItsMessageEndsInStatus2()
        {
            // The file is never created, and the braces must come through unchanged in the
            // reported error text.
            string source = Path.Combine(Path.GetTempPath(), "no {such} file.bin");

            string output = Loopback.Mono(ParentProgram, "1", Loopback.Host, "2121", Loopback.User, Loopback.Password,
                Loopback.RemoteDir, source, source + ".cancel", Path.GetTempFileName());

            Assert.Equal("status: 2 Caught Error: Could not find file '" + source + "'.", output.Trim().Split('\n').Last());
        }

        [Fact]
        public void ServerThatClosesTheConnectionEndsTheUploadWithStatus2()
        {
            string source = Loopback.NewFile(10);
            // Port 0 takes any free port; the listener accepts one connection and closes it at
            // once, before any server reply.
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            server.AcceptSocketAsync().ContinueWith(accepted => accepted.Result.Close());

            string output = Loopback.Mono(ParentProgram, "1", Loopback.Host, ((IPEndPoint)server.LocalEndpoint).Port.ToString(), Loopback.User,
                Loopback.Password, Loopback.RemoteDir, source, source + ".cancel", Path.GetTempFileName());
            server.Stop();

            Assert.Equal("status: 2 Caught Error: Connection closed by remote server", output.Trim().Split('\n').Last());
        }

        [Fact]
        public void CancelFileEndsTheUploadWithStatus3AndTheRemoteFileIncomplete()
        {
            string source = Loopback.NewFile(1024 * 1024);
            string status = Path.GetTempFileName();
            // The cancel file exists before the run starts, so the 1 MiB upload must stop with
            // status 3 and leave a shorter remote copy.
            File.WriteAllText(source + ".cancel", "");
            Loopback.WriteCommandFile(Loopback.Host, source, source + ".cancel", status);

            Loopback.RunForm();

            Assert.Equal("3\n", File.ReadAllText(status));
            Assert.True(new FileInfo(Loopback.Remote(source)).Length < new FileInfo(source).Length);
        }

        [Theory]
        [InlineData("missing", "Caught Error: Missing ")]
        [InlineData("version", "Caught Error: Un-supported communication version.  Make sure you have the latest version of Safe Data Backup installed.")]
        [InlineData("lines", "Caught Error: Badly formatted command file 9")]
        public void CommandFileErrorsEndInStatus2WithTheMessageAndNoNewlineAfterIt(string fault, string message)
        {
            string status = Loopback.AppDataFile("FTPsStatus.txt");
            // "missing" removes the command file, "version" puts 2 in the first line instead of 1,
            // and "lines" writes nine lines where an upload writes ten.
            if (fault == "missing")
            {
                File.Delete(Loopback.CommandFile);
                message += Loopback.CommandFile;
            }
            else if (fault == "version")
                Loopback.WriteCommandLines("2", "1", Loopback.Host, "2121", "u", "p", ".", "f", "c", status);
            else
                Loopback.WriteCommandLines("1", "1", Loopback.Host, "2121", "u", "p", ".", "f", "c");

            Loopback.RunForm();

            // The status goes to FTPsStatus.txt in the application data folder and must end right
            // after the message, with no newline.
            Assert.Equal("2\n" + message, File.ReadAllText(status));
        }

        [Fact]
        public void RetryStatusHasThePercentOnALineOfItsOwn()
        {
            // Deleting the command file makes the run end with an error; status and percent are
            // then set by hand and NotifyCallerOfStatus is called directly.
            File.Delete(Loopback.CommandFile);
            Loopback.RunForm();

            Program.Status = gexitStatus.EXIT_RETRY;
            Worker.PercentDone = 42;
            Worker.NotifyCallerOfStatus();

            Assert.Equal("0\n42\n", File.ReadAllText(Loopback.AppDataFile("FTPsStatus.txt")));
        }

        [Fact]
        public void StoredCertificateOverrideUploadsWithoutAPrompt()
        {
            // Mono reports a name mismatch for 127.0.0.1: the certificate is for localhost.
            string hash = new X509Certificate(Loopback.ServerCertificate).GetCertHashString();
            string log = Loopback.AppDataFile("FTPsLog.txt");
            // The log is shared across runs, so only the part written after this length is
            // searched.
            long logStart = File.Exists(log) ? new FileInfo(log).Length : 0;
            string source = Loopback.NewFile(64 * 1024);
            string status = Path.GetTempFileName();
            Loopback.WriteCommandFile("127.0.0.1", source, source + ".cancel", status);
            // The value is named after the host and holds the certificate hash. The finally block
            // removes it so no other test inherits the override.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Constants.szregistry + "FTPs"))
                key.SetValue("127.0.0.1", hash);
            try
            {
                Loopback.RunForm();
            }
            finally
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Constants.szregistry + "FTPs"))
                    key.DeleteValue("127.0.0.1");
            }

            // RunForm closes all forms after 30 seconds, so a certificate prompt would end the run
            // without status 1.
            Assert.Equal("1\n", File.ReadAllText(status));
            Assert.Contains("User certificate override found: 127.0.0.1 -> " + hash, File.ReadAllText(log).Substring((int)logStart));
        }
    }
}
