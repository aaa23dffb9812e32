using System;
using System.IO;
using System.Threading;

namespace FTPs
{
	/// <summary>
    /// Exception thrown when the log file cannot be written.
	/// </summary>
	public class LogException : System.ApplicationException
	{
        /// <summary>
        /// Logging failures get their own type so Worker can tell them apart from upload errors and
        /// show them in a message box.
        /// </summary>
        public LogException(string msg) : base(msg) { }
	}

    /// <summary>
    /// Specifies debug levels for log messages
    /// </summary>
    enum LogLevels
    {
        Standard = 0,   // produce standard log output

        Detailed = 1    // produce detailed output for debugging
    }

    /// <summary>
    /// Class to perform logging operations
    /// </summary>
    class Logger : IDisposable
    {
        private System.IO.StreamWriter sw;

        private bool disposed;

        private LogLevels m_loglevel;
        public LogLevels LogLevel
        {
            get { return m_loglevel; }
            set { m_loglevel = value; }
        }

        /// <summary>
        /// Safe to call more than once; any later Log call throws LogException rather than
        /// reopening the file.
        /// </summary>
        public virtual void Dispose()
        {
            if (!disposed)
            {
                try
                {
                    // Release unused resources here
                    if (sw != null)
                    {
                        sw.Flush();
                        sw.Close();
                    }
                    sw = null;
                }
                finally
                {
                    disposed = true;
                }
            }
        }

        /// <summary>
        /// Make sure the log file is open before we try to write to it.
        /// </summary>
        private bool checkInitialized()
        {
            // Opens the log lazily in append mode with code page 1252. IOException, such as a file
            // held by another process, is retried 10 times a second apart, then becomes
            // LogException; access and security errors fail at once.
            if (disposed) throw new LogException("Attempted to write to closed log file");

            if (sw == null)
            {
                bool fSuccess = false;
                for (int i = 0; i < 10; i++)
                {
                    try
                    {
                        System.Text.Encoding cp1252 = System.Text.Encoding.GetEncoding(1252);
                        sw = new System.IO.StreamWriter(Program.FTPsLogFile, true, cp1252);
                        sw.AutoFlush = true;

                        fSuccess = true;
                    }
                    catch (UnauthorizedAccessException)
                    {
                        throw new LogException(string.Format("Access denied when writing {0}", Program.FTPsLogFile));
                    }
                    catch (System.Security.SecurityException)
                    {
                        throw new LogException(string.Format("Insuffient permissions to write to file: {0}", Program.FTPsLogFile));
                    }
                    catch (IOException ex)
                    {
                        if (i >= 9)
                        {
                            throw new LogException(string.Format("IO exception caught: {0}.  Exception info: {1}", Program.FTPsLogFile, ex.ToString()));
                        }

                        Thread.Sleep(1000);
                        if (sw != null)
                        {
                            sw.Close();
                            sw = null;
                        }
                    }

                    if (fSuccess)
                        break;
                }
            }

            if (sw == null)
                return (false);

            return (true);
        }

        /// <summary>
        /// Write a message to the log file
        /// </summary>
        /// <param name="p">Message string to be written</param>
        /// <param name="level">Level of message.  Messages will be
        /// filtered out if the level is greater than the log's 
        /// LogLevel.  Otherwise, the Level will be stored as metadata
        /// with the message.
        ///</param>
        internal void Log(string p, LogLevels level)
        {
            // Higher levels are more verbose, so with LogLevel Standard the Detailed messages are
            // dropped.
            if (level > LogLevel)
                return;

            if (!checkInitialized())
                return;

            // Standard messages get a "===" prefix so they stand out among detailed lines.
            if (level == LogLevels.Standard)
                sw.Write("===");

            sw.WriteLine(p);
            sw.Flush();
        }
    }
}
