/*
 * Holds the constants and process-wide state shared by the upload code: the registry root, exit
 * status codes, the cancel-file path, the logger and the main form. Main starts only when launched
 * with the single expected argument, then runs the form's message loop.
 */
using System;
using System.Windows.Forms;

namespace FTPs
{
	class Constants
	{
		public const string szSafeDataBackupAppName = "Safe Data Backup";
		public const string szregistry = "Software\\Ralletor Software\\" + szSafeDataBackupAppName + "\\CurrentVersion\\";
		public const int REQD_PGM_ARGUMENT = 988; // an argument lower than the version number to facilitate version upgrade value increments
		public const int VERSION = 1;
	}

	/// <summary>
	/// Values stored in Program.Status; CancelChecker sets EXIT_CANCELLED and a fully verified
	/// upload sets EXIT_SUCCESS.
	/// </summary>
	class gexitStatus
	{
		public const int EXIT_RETRY = 0;
		public const int EXIT_SUCCESS = 1;
		public const int EXIT_ERROR = 2;
		public const int EXIT_CANCELLED = 3;
	}

	static class Program
	{

		static string m_FTPsLogFile = "";


		public static string FTPsLogFile
		{
			get { return m_FTPsLogFile; }
			set { m_FTPsLogFile = value; }
		}

		static string m_szCancelFile = "";

		public static string szCancelFile
		{
			get { return m_szCancelFile; }
			set { m_szCancelFile = value; }
		}

		static string m_szErrorMsg = "";

		public static string szErrorMsg
		{
			get { return m_szErrorMsg; }
			set { m_szErrorMsg = value; }
		}

		static int m_Status = 0; // 0 = unknown, 1 = success, 2 = failure, 3 = cancel

		public static int Status
		{
			get { return m_Status; }
			set { m_Status = value; }
		}

		static Logger m_ourlogger = null;

		public static Logger OurLogger
		{
			get { return m_ourlogger; }
			set { m_ourlogger = value; }
		}
		
		

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static int Main(string[] args)
		{
			bool bLaunchAppropriate = false;

			// Any other argument count or value, including a non-numeric one, shows the message
			// and exits with 0.
			if (args.Length == 1)
			{
				int v;
				if (int.TryParse(args[0], out v) && v == Constants.REQD_PGM_ARGUMENT)
				{
					bLaunchAppropriate = true;
				}
			}

			if (bLaunchAppropriate == false)
			{
				MessageBox.Show("This application should only be started by the " + Constants.szSafeDataBackupAppName + " program", Constants.szSafeDataBackupAppName);
				return (0);
			}

			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			// Kept in the public static gMainForm so other code can reach the running form.
			gMainForm = new Form1();
			Application.Run(gMainForm);

			return (0);
		}

		static public Form1 gMainForm = null;
	}
}
