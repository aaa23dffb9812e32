/*
 * Entry point. It installs process-wide error, exit and certificate handlers, then turns
 * flag/value argument pairs into Parameter objects. It checks that the required flags are present,
 * builds an FtpHandling, and dispatches to the FTP or SFTP method for the chosen action. Paths
 * through Main end with Environment.Exit, and the ProcessExit handler prints the closing lines
 * then.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Threading;
using System.Windows.Forms;
namespace Ftps
{
    class Program
    {
        static void Main(string[] args)
        {
            //Main Handling
            Parameter parameter = null;
            // Windows Forms thread exceptions are routed to the ThreadException handler rather
            // than the default dialog.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledExceptionHandler);
            Application.ThreadException += new ThreadExceptionEventHandler(ApplicationThreadException);
            AppDomain.CurrentDomain.ProcessExit += new EventHandler(HandlerApplicationProcessExit);
            // This callback applies process-wide, so it decides every TLS certificate check made
            // by FtpWebRequest.
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);

            var parameters = new List<Parameter>();
            // Required-flag slots are 0 srv, 1 user, 2 pw, 3 action and 4 remotefile; port and
            // localfile are optional and have no slot.
            bool[] ValidParameter = new bool[5];

            //Check args[]
            if (args.Length == 1)
            {
                Console.WriteLine("Ftps.exe: Argument Error");
                Environment.Exit(-1);
            }
            else
            {
                Console.WriteLine("Ftps.exe: Starting ...");
                Console.WriteLine("Ftps.exe: ------------");
                for (int index = 0; index < args.Length; index++)
                {
                    try
                    {
                        // Every dash is removed, so "-srv" and "--srv" both parse. An unknown flag
                        // makes Enum.Parse throw, and the catch below reports it.
                        var parsedType = Enum.Parse(typeof(Parameter.TypeParameter), args[index].Replace("-", String.Empty));

                        if (parsedType is Parameter.TypeParameter)
                        {
                            switch ((Parameter.TypeParameter)parsedType)
                            {
                                case Parameter.TypeParameter.srv:
                                    CheckAttributes(args[index], Parameter.TypeParameter.srv, index + 1, ref parameter); index++; ValidParameter[0] = true;
                                    break;
                                case Parameter.TypeParameter.port:
                                    CheckAttributes(args[index], Parameter.TypeParameter.port, index + 1, ref parameter); index++;
                                    break;
                                case Parameter.TypeParameter.user:
                                    CheckAttributes(args[index], Parameter.TypeParameter.user, index + 1, ref parameter); index++; ValidParameter[1] = true;
                                    break;
                                case Parameter.TypeParameter.pw:
                                    CheckAttributes(args[index], Parameter.TypeParameter.pw, index + 1, ref parameter); index++; ValidParameter[2] = true;
                                    break;
                                case Parameter.TypeParameter.action:
                                    CheckAttributes(args[index], Parameter.TypeParameter.action, index + 1, ref parameter); index++; ValidParameter[3] = true;
                                    break;
                                case Parameter.TypeParameter.localfile:
                                    CheckAttributes(args[index], Parameter.TypeParameter.localfile, index + 1, ref parameter); index++;
                                    break;
                                case Parameter.TypeParameter.remotefile:
                                    CheckAttributes(args[index], Parameter.TypeParameter.remotefile, index + 1, ref parameter); index++; ValidParameter[4] = true;
                                    break;
                            }
                        }
                        else
                        {
                            Console.WriteLine("Ftps.exe: Argument Error - " + args[index].Replace("-", String.Empty) + " Not Valid");
                            Environment.Exit(0);
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Ftps.exe: Argument Error ");
                        Environment.Exit(-1);
                    }

                }
                // Any required flag that never appeared ends the run before a connection is
                // attempted.
                foreach (bool success in ValidParameter)
                {
                    if (success == false)
                    {
                        Console.WriteLine("Ftps.exe: Argument Error ");
                        Environment.Exit(-1);
                    }
                }

                var actualFtp = new FtpHandling(parameters);

                // FTP and FTPS share one request-based path that needs Connection first; SFTP
                // methods manage their own client.
                if (actualFtp.connectionType == FtpHandling.ConnectionType.SSL || actualFtp.connectionType == FtpHandling.ConnectionType.noSSL)
                {
                    actualFtp.Connection();
                    switch (actualFtp.action)
                    {
                        case FtpHandling.Actions.PUT:
                            actualFtp.FtpUpload();
                            break;
                        case FtpHandling.Actions.GET:
                            actualFtp.FtpDownload();
                            break;
                        case FtpHandling.Actions.DELETE:
                            actualFtp.FtpDelete();
                            break;
                    }
                }
                else if (actualFtp.connectionType == FtpHandling.ConnectionType.SSH)
                {

                    switch (actualFtp.action)
                    {
                        case FtpHandling.Actions.PUT:
                            actualFtp.SftpUpload();
                            break;
                        case FtpHandling.Actions.GET:
                            actualFtp.SftpDownload();
                            break;
                        case FtpHandling.Actions.DELETE:
                            actualFtp.SftpDelete();
                            break;
                    }
                }
            }
            Environment.Exit(0);

            // A local function that captures args and parameters. It re-checks the flag name and
            // stores the following argument as the value. A flag given last with no value makes
            // args[index] throw, which the loop's catch reports.
            void CheckAttributes(string arg, Parameter.TypeParameter typeParameter, int index, ref Parameter parameter)
            {
                if (arg.Replace("-", String.Empty) == typeParameter.ToString())
                {
                    parameter = new Parameter(args[index], typeParameter);
                    parameters.Add(parameter);
                }
                else
                {
                    Console.WriteLine("Ftps.exe: Argument Error - " + typeParameter.ToString());
                    Environment.Exit(0);
                }
            }
        }

        #region Application Lifecycle
        /// <summary>
        /// Prints only a fixed prefix; the exception itself is not shown.
        /// </summary>
        internal static void UnhandledExceptionHandler(object sender,UnhandledExceptionEventArgs e)
        {
            Console.WriteLine("Ftps.exe: Error - " );

        }
        internal static void ApplicationThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            Console.WriteLine("Ftps.exe: Error - " + e.Exception.Message);
        }

        internal static void HandlerApplicationProcessExit(object sender, EventArgs e)
        {
            Console.WriteLine("Ftps.exe: Closing ...");
            Console.WriteLine("Ftps.exe: Exit");
        }

        /// <summary>
        /// A certificate with no policy errors is accepted silently. Otherwise a Yes/No dialog asks
        /// the user: Yes accepts it, and No ends the process with -1.
        /// </summary>
        internal static bool ValidateServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
                return true;

            if (MessageBox.Show("The server certificate is not valid.\nAccept?", "Certificate Validation", MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes)
                return true;
            Environment.Exit(-1);
            return false;
        }
        #endregion
    }
}
