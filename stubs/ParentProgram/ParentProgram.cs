// Stand-in for the parent backup program that starts FTPs.exe. It is not that program: it does
// only what FTPs needs of its parent, so that FTPs can be started the way its users start it.
using System;
using System.IO;
using System.Threading;

namespace ParentProgram
{
	static class Program
	{
		/// <summary>
		/// Writes the command file, creates the two events, runs FTPs.exe 988 in this process (Mono's
		/// named events are process-local) and prints each new status that FTPs reports.
		/// </summary>
		static int Main(string[] args)
		{
			if (args.Length != 9)
			{
				Console.Error.WriteLine("usage: ParentProgram.exe <retries> <server> <port> <user> <password> <remote path> <source file> <cancel file> <status file>");
				return 1;
			}

			string szAppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			Directory.CreateDirectory(szAppData);
			File.WriteAllText(Path.Combine(szAppData, @"Safe Data Backup\FTPsCmd.txt"), "1\n" + string.Join("\n", args) + "\n");
			string szStatusFile = args[8];
			File.Delete(szStatusFile);

			using (EventWaitHandle evwParent = new EventWaitHandle(true, EventResetMode.ManualReset, "BS_SDB_ParentProcess"))
			using (EventWaitHandle evwChild = new EventWaitHandle(true, EventResetMode.ManualReset, "BS_SDB_ChildProcess"))
			{
				string szFTPs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FTPs.exe");
				Thread ftps = new Thread(() => AppDomain.CurrentDomain.ExecuteAssembly(szFTPs, new string[] { "988" }));
				ftps.SetApartmentState(ApartmentState.STA);
				ftps.Start();

				string szLast = null;
				do
				{
					szLast = ReadStatus(szStatusFile, evwParent, evwChild, szLast);
				}
				while (!ftps.Join(200));
				ReadStatus(szStatusFile, evwParent, evwChild, szLast);
			}
			return 0;
		}

		/// <summary>
		/// Holds the status file (BS_SDB_ParentProcess reset), waits until FTPs is not writing it
		/// (BS_SDB_ChildProcess set), reads it and lets FTPs write again. Prints the status when it
		/// has changed and returns it.
		/// </summary>
		static string ReadStatus(string szStatusFile, EventWaitHandle evwParent, EventWaitHandle evwChild, string szLast)
		{
			evwParent.Reset();
			try
			{
				// FTPs may be waiting for us already: give up this round rather than wait for each other.
				if (!evwChild.WaitOne(100) || !File.Exists(szStatusFile))
					return szLast;

				string szText = File.ReadAllText(szStatusFile);
				int nEnd = szText.IndexOf('\n');
				string szStatus = nEnd < 0 ? szText : szText.Substring(0, nEnd);
				string szRest = nEnd < 0 ? "" : szText.Substring(nEnd + 1);
				if (szStatus == "0")
					szStatus += " " + szRest.TrimEnd('\n') + "%";
				else if (szStatus == "2")
					szStatus += " " + szRest;

				if (szStatus != szLast)
					Console.WriteLine("status: " + szStatus);
				return szStatus;
			}
			finally
			{
				evwParent.Set();
			}
		}
	}
}
