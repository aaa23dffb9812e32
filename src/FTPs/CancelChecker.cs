/*
 * Decides whether the running transfer should stop, from an in-process flag set by Abort or from a
 * cancel file appearing on disk.
 */
using System.IO;
using System.Windows.Forms;

namespace FTPs
{
	static class CancelChecker
	{
		static public bool ShouldStop
		{
			get { lock (stopLock) { return m_bShouldStop; } }
			set { lock (stopLock) { m_bShouldStop = value; } }
		}

			

		private static readonly object stopLock = new object();
		private static volatile bool m_bShouldStop = false;

		public static bool IsCancelled()
		{
			// Once either signal is seen, Program.Status is set to cancelled, so later calls
			// return here without touching the file system.
			if (Program.Status == gexitStatus.EXIT_CANCELLED)
				return (true);

			if (ShouldStop)
			{
				Program.Status = gexitStatus.EXIT_CANCELLED;
				return (true);
			}

			if (File.Exists(Program.szCancelFile))
			{
				Program.Status = gexitStatus.EXIT_CANCELLED;
				ShouldStop = true;
				return (true);
			}
			return (false);  // go ahead on upload
		}


		public static void Abort()
		{
			ShouldStop = true;
		}

	}
}
