/*
 * Exercises the Ftps.exe console program end to end against the loopback servers. Each case starts
 * it under Mono through Loopback.Mono, which returns everything it printed and leaves its exit
 * code in Loopback.ExitCode. The tests therefore check printed lines and exit codes rather than
 * calling its code directly.
 */
using System;
using System.IO;
using Xunit;

namespace FTPs.Tests
{
    /// <summary>Ftps.exe ends in Environment.Exit, so it runs as a child process.</summary>
    public class FtpsConsoleTests
    {
        /// <summary>
        /// Loopback.Mono fills {0} with the build configuration, taken from the name of the test
        /// output folder's parent.
        /// </summary>
        const string Ftps = "src/FtpsConsole/bin/{0}/net48/Ftps.exe";

        [Theory]
        [InlineData("ftp", "2121", "File Upload - status 226", "File Download - status 226", "Delete File Complete - status 250")]
        [InlineData("ftps", "2121", "File Upload - status 226", "File Download - status 226", "Delete File Complete - status 250")]
        [InlineData("sftp", "2222", "File Upload - status Success", "File Download - status Success", "File Delete - status Success")]
        public void PutGetAndDeleteOneFile(string scheme, string port, string putStatus, string getStatus, string deleteStatus)
        {
            // A fresh random name per run keeps the three schemes from meeting each other's remote
            // file.
            string local = Loopback.NewFile(200 * 1024);
            string back = local + ".back";
            // FtpWebRequest's paths start in the user's home; SFTP's are the server's own.
            string remote = scheme == "sftp" ? Loopback.Remote(local) : "/" + Path.GetFileName(local);
            // Only the action and the local file change between the three runs; the remote path is
            // fixed, so GET and DELETE act on what PUT stored.
            Func<string, string, string> run = (action, localFile) => Loopback.Mono(Ftps, "-srv", scheme + "://" + Loopback.Host, "-port", port,
                "-user", Loopback.User, "-pw", Loopback.Password, "-action", action, "-localfile", localFile, "-remotefile", remote);

            Assert.Contains("Ftps.exe: " + putStatus, run("PUT", local));
            // The server's home is a local folder, so the upload is checked by reading it straight
            // from disk.
            Assert.Equal(File.ReadAllBytes(local), File.ReadAllBytes(Loopback.Remote(local)));

            // Downloading to a second name makes this compare two different files rather than one
            // file with itself.
            Assert.Contains("Ftps.exe: " + getStatus, run("GET", back));
            Assert.Equal(File.ReadAllBytes(local), File.ReadAllBytes(back));

            Assert.Contains("Ftps.exe: " + deleteStatus, run("DELETE", back));
            Assert.False(File.Exists(Loopback.Remote(local)));
        }

        [Theory]
        [InlineData("PUT")]
        [InlineData("GET")]
        [InlineData("DELETE")]
        public void FailedTransferEndsWithAnErrorCode(string action)
        {
            // Nothing listens on port 1.
            string output = Loopback.Mono(Ftps, "-srv", "ftp://" + Loopback.Host, "-port", "1", "-user", Loopback.User, "-pw", Loopback.Password,
                "-action", action, "-localfile", Loopback.NewFile(10), "-remotefile", "/r.bin");

            Assert.Contains("Ftps.exe: Error Server: Code - ", output);
            Assert.NotEqual(0, Loopback.ExitCode);
        }

        /// <summary>
        /// Each row fails one check: no -remotefile, an unknown action, a port above 65535, a
        /// non-FTP scheme, then a missing local file. Every row names that missing file, so rows
        /// two to four pass only if their checks report first. The arguments are split on spaces,
        /// so no value may contain one.
        /// </summary>
        [Theory]
        [InlineData("-srv ftp://localhost -port 2121 -user u -pw p -action PUT -localfile /nonexistent.bin", "Argument Error")]
        [InlineData("-srv ftp://localhost -port 2121 -user u -pw p -action MOVE -localfile /nonexistent.bin -remotefile /r", "Action Not Valid")]
        [InlineData("-srv ftp://localhost -port 70000 -user u -pw p -action PUT -localfile /nonexistent.bin -remotefile /r", "Port Not Valid")]
        [InlineData("-srv http://localhost -port 2121 -user u -pw p -action PUT -localfile /nonexistent.bin -remotefile /r", "host Not Valid")]
        [InlineData("-srv ftp://localhost -port 2121 -user u -pw p -action PUT -localfile /nonexistent.bin -remotefile /r", "local file Not Valid")]
        public void ArgumentErrorsAreReported(string args, string message)
        {
            Assert.Contains("Ftps.exe: " + message, Loopback.Mono(Ftps, args.Split(' ')));
            Assert.NotEqual(0, Loopback.ExitCode);
        }
    }
}
