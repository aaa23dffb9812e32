/*
 * Runs one secure FTP upload described by a command file and reports the outcome to the launching
 * process. StartWork opens two named events shared with that process, builds paths under the
 * user's application-data folder, and parses the ten-line command file. It then tries the upload
 * up to the configured count, with a cancellable three-minute wait between attempts. Any error
 * becomes an error status and message, which NotifyCallerOfStatus writes to a status file under an
 * event handshake. Progress lives in lock-guarded statics, and IsFTPDone reports when StartWork
 * has finished.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Net.Security;
using System.Threading;
using System.Windows.Forms;

namespace FTPs
{
    class Worker
    {

        /// <summary>
        /// One lock guards both static progress fields, which other threads may read while
        /// StartWork runs.
        /// </summary>
        private static readonly object stopLock = new object();
        private static volatile int m_nPercentDone = 0;
        private static volatile string m_strStatus = "Initializing...";
        private volatile bool m_FTPFinished = false;

        public static int PercentDone
        {
            get
            {
                lock (stopLock)
                {
                    return (m_nPercentDone);
                }
            }
            set
            {
                lock (stopLock)
                {
                    // Clamps to 0..100, so 150 is stored as 100 and -5 as 0.
                    m_nPercentDone = Math.Max(Math.Min(100, value), 0);
                }
            }
        }
        public static string Status
        {
            get
            {
                lock (stopLock)
                {
                    return (m_strStatus);
                }
            }
            set
            {
                lock (stopLock)
                {
                    m_strStatus = value;
                }
            }
        }


        public Worker()
        {

        }

        /// <summary>
        /// Errors are caught inside rather than thrown out, so every run goes on to notify the
        /// parent and dispose the logger.
        /// </summary>
        public void StartWork()
        {
            bool bRetry = false;
            bool fResumeSession = false;
            PercentDone = 0;
            try
            {
                try
                {
                    // If the first event opens and the second fails, evwChild stays null, and
                    // NotifyCallerOfStatus later returns without writing anything.
                    evwParent = EventWaitHandle.OpenExisting(gszSyncEventName);
                    evwChild = EventWaitHandle.OpenExisting(gszSyncEventNameChild);
                }
                catch (WaitHandleCannotBeOpenedException)
                {
                    MessageBox.Show("Could not open process sync event.  Please make sure you are only starting this program from Safe Data Backup", gszProduct);
                    throw new ApplicationException("Couldn't open process sync event");
                }

                // The application-data folder is the base for the command file, the log and a
                // default status path. After the combines, gszWorkFolder holds the command file's
                // full path rather than a folder.
                string gszWorkFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                Program.FTPsLogFile = gszWorkFolder;
                gszStatusFile = gszWorkFolder;
                gszWorkFolder = System.IO.Path.Combine(gszWorkFolder, gszFTPsCmd);
                Program.FTPsLogFile = System.IO.Path.Combine(Program.FTPsLogFile, gszFTPsLog);
                gszStatusFile = System.IO.Path.Combine(gszStatusFile, gszWorkFolderName + "\\" + gszStatusFilename);

                /* Initialize logging */
                Program.OurLogger = new Logger();
                Program.OurLogger.LogLevel = LogLevels.Detailed;
                Program.OurLogger.Log(string.Format("Started FTPs: {0}", DateTime.Now), LogLevels.Standard);

                string[] FTPsCommandLines;
                try
                {
                    FTPsCommandLines = File.ReadAllLines(gszWorkFolder);
                }
                catch (FileNotFoundException ex)
                {
                    throw new ApplicationException("Missing " + gszWorkFolder, ex);
                }

                // The first line must parse as version 1. A non-numeric value makes int.Parse
                // throw, which the catch-all reports as an error.
                if (FTPsCommandLines.Length < 1 || int.Parse(FTPsCommandLines[0]) != gnFTPsCommVersion)
                {
                    throw new ApplicationException(string.Format("Un-supported communication version.  Make sure you have the latest version of {0} installed.", gszProduct));
                }

                // Exactly ten lines: version, retry count, server, port, user, password,
                // destination path, source file, cancel file and status file.
                if (FTPsCommandLines.Length != gnFTPsCommFileLines)
                {
                    throw new ApplicationException(string.Format("Badly formatted command file {0}", FTPsCommandLines.Length));
                }

                int nMaxRetries = int.Parse(FTPsCommandLines[1]);
                // For example 0 becomes 1 and 1000 becomes 500, so the loop below always makes at
                // least one attempt.
                nMaxRetries = Math.Max(Math.Min(500, nMaxRetries), 1);   // Restrict to 1..500

                string szFTPServer = FTPsCommandLines[2];
                int nFTPPort = int.Parse(FTPsCommandLines[3]);
                // A port of 0 in the command file selects 990.
                if (nFTPPort == 0)
                    nFTPPort = 990;     // Use this as a default

                string szFTPUser = FTPsCommandLines[4];
                string szFTPPass = FTPsCommandLines[5];
                string szFTPDestPath = FTPsCommandLines[6];

                string szSourceFilename = FTPsCommandLines[7];
                Program.gMainForm.Update_Labels(szSourceFilename, szFTPDestPath);
                Program.szCancelFile = FTPsCommandLines[8];
                // This path from the command file is the one NotifyCallerOfStatus writes to.
                gszStatusFile = FTPsCommandLines[9];

                fResumeSession = false;
                // Each attempt builds a fresh FTPFactory and repeats the whole sequence. It
                // connects without a user, sends AUTH SSL and calls getSslStream. Then it logs in
                // with the credentials and sets binary mode before uploading.
                for (int i = 0; i < nMaxRetries; i++)
                {
                    FTPFactory ftp = new FTPFactory();
                    ftp.setDebug(true);
                    ftp.setRemoteHost(szFTPServer);
                    ftp.setRemotePort(nFTPPort);
                    ftp.loginWithoutUser();

                    string cmd = "AUTH SSL";
                    ftp.sendCommand(cmd);
                    ftp.getSslStream();
                    ftp.setUseStream(true);
                    ftp.setRemoteUser(szFTPUser);
                    ftp.setRemotePass(szFTPPass);
                    ftp.setRemotePath(szFTPDestPath);

                    ftp.login();
                    ftp.setBinaryMode(true);

                    bRetry = false;
                    // bRetry is reset before each attempt because it is passed by ref and reused
                    // across iterations.
                    ftp.uploadSecure(szSourceFilename, fResumeSession, ref bRetry);
                    ftp.close(bRetry);

                    // The loop stops when no retry is needed and goes on to the wait and another
                    // attempt when it is.
                    if (!bRetry)
                        break;

                    // Attempts after the first pass true for resuming the session.
                    fResumeSession = true;

                    Status = "Waiting for 3 minutes before retrying the upload";

                    // 180 one-second sleeps make the three-minute wait, with a cancellation check
                    // each second. On cancel, setting i to nMaxRetries plus the loop's own
                    // increment ends the outer loop as well.
                    for (int cut = 0; cut < 60 * 3; cut++)
                    {
                        if (CancelChecker.IsCancelled())
                        {
                            i = nMaxRetries;
                            break;
                        }
                        Thread.Sleep(1000);
                    }
                }

            }
            catch (LogException ex)
            {
                // Log failures go to a message box, since the log is what failed.
                Program.szErrorMsg = string.Format("Caught Log Error: {0}", ex.Message);
                MessageBox.Show(Program.szErrorMsg, gszProduct);
                Program.Status = gexitStatus.EXIT_ERROR;
            }
            catch (Exception ex) /* Catch all */
            {
                // Other errors are logged only when a logger exists, which it does not if the
                // failure came before its creation.
                Program.szErrorMsg = string.Format("Caught Error: {0}", ex.Message);
                if (Program.OurLogger != null)
                    Program.OurLogger.Log(Program.szErrorMsg, LogLevels.Standard);
                Program.Status = gexitStatus.EXIT_ERROR;
            }

            // Any status outside EXIT_SUCCESS..EXIT_CANCELLED, by underlying enum value, is
            // reported as an error with a fixed message.
            if (Program.Status < gexitStatus.EXIT_SUCCESS || Program.Status > gexitStatus.EXIT_CANCELLED)
            {
                Program.Status = gexitStatus.EXIT_ERROR;
                Program.szErrorMsg = "Invalid status error";
            }

            try
            {
                // Notification failures are shown rather than rethrown, so the logger is still
                // disposed below.
                NotifyCallerOfStatus();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to notify caller of exit status: " + ex.ToString(), gszProduct);
            }

            try
            {
                if (Program.OurLogger != null)
                    Program.OurLogger.Dispose();
                Program.OurLogger = null;
            }
            finally
            {
                // Set in finally so IsFTPDone turns true even if disposing the logger throws.
                m_FTPFinished = true;
            }
        }

        const string gszProduct = Constants.szSafeDataBackupAppName;
        const int gnFTPsCommVersion = 1; // This value must match what Safe Data Backup specifies
        const int gnFTPsCommFileLines = 10;
        const string gszWorkFolderName = @"Safe Data Backup";
        const string gszFTPsLog = @"Safe Data Backup\FTPsLog.txt";
        const string gszFTPsCmd = @"Safe Data Backup\FTPsCmd.txt";
        const string gszStatusFilename = "FTPsStatus.txt";

        static string gszStatusFile = "";

        static EventWaitHandle evwParent = null;
        static EventWaitHandle evwChild = null;
        const string gszSyncEventName = "BS_SDB_ParentProcess";
        const string gszSyncEventNameChild = "BS_SDB_ChildProcess";

        /// <summary>
        /// Handshake: clear the child event, wait up to 60 seconds for the parent event, and write
        /// the file. The child event is set again in finally, whether or not the write succeeded.
        /// </summary>
        public static void NotifyCallerOfStatus()
        {
            FileStream fs = null;
            // With either event unopened, no status file is written at all.
            if (evwParent == null ||evwChild == null)
                return;

            evwChild.Reset();
            if (!evwParent.WaitOne(60000))
            {
                // On timeout the child event is set again before throwing, so it is not left
                // reset.
                evwChild.Set();
                throw new ApplicationException("Parent kept write lock on status file for 60 seconds");
            }

            try
            {
                // FileMode.Create truncates any existing file, and FileShare.Read lets other
                // readers open it while it is written.
                fs = new FileStream(gszStatusFile, FileMode.Create, FileAccess.Write, FileShare.Read);

                // Stream binary format to reduce possibility of any legacy encoding issues
                byte[] szTemp = null;

                // The first line is a code. 0 is retry, with percent done on a second line; 1 is
                // success; 2 is error, followed by the message with no trailing newline; 3 is
                // cancelled. Any other status leaves the file empty.
                switch (Program.Status)
                {
                    case gexitStatus.EXIT_RETRY:
                        {
                            szTemp = System.Text.Encoding.ASCII.GetBytes("0\n");
                            fs.Write(szTemp, 0, szTemp.Length);

                            szTemp = System.Text.Encoding.ASCII.GetBytes(string.Format("{0}\n", PercentDone));
                            fs.Write(szTemp, 0, szTemp.Length);
                        }
                        break;
                    case gexitStatus.EXIT_SUCCESS:
                        {
                            szTemp = System.Text.Encoding.ASCII.GetBytes("1\n");
                            fs.Write(szTemp, 0, szTemp.Length);
                        }
                        break;
                    case gexitStatus.EXIT_ERROR:
                        {
                            szTemp = System.Text.Encoding.ASCII.GetBytes("2\n");
                            fs.Write(szTemp, 0, szTemp.Length);

                            szTemp = System.Text.Encoding.ASCII.GetBytes(Program.szErrorMsg);
                            fs.Write(szTemp, 0, szTemp.Length);
                        }
                        break;
                    case gexitStatus.EXIT_CANCELLED:
                        {
                            szTemp = System.Text.Encoding.ASCII.GetBytes("3\n");
                            fs.Write(szTemp, 0, szTemp.Length);
                        }
                        break;
                }

            }
            catch (UnauthorizedAccessException ex)
            {
                // Each failure is rewrapped as ApplicationException naming the file, with the
                // original kept as the inner exception.
                throw new ApplicationException(string.Format("Access denied when writing {0}", gszStatusFile), ex);
            }
            catch (System.Security.SecurityException ex)
            {
                throw new ApplicationException(string.Format("Insuffient permissions to write to file: {0}", gszStatusFile), ex);
            }
            catch (IOException ex)
            {
                throw new ApplicationException(string.Format("IO exception caught: {0}.  Exception info: {1}", gszStatusFile, ex.ToString()), ex);
            }
            catch (Exception ex)
            {
                throw new ApplicationException(string.Format("Unknown exception caught writing to file {0}.  Exception info: {1}", gszStatusFile, ex.ToString()), ex);
            }
            finally
            {
                if (fs != null)
                    fs.Close();
                evwChild.Set();
            }
        }

        /// <summary>
        /// True once StartWork has reached its final cleanup.
        /// </summary>
        public bool IsFTPDone()
        {
            return ( m_FTPFinished );
        }

    }

}
