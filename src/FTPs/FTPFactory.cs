/*
 * Uploads one file over FTP with TLS: it opens and greets a control connection, can wrap it in
 * TLS, logs in, then opens a passive data connection, requests protection and runs the data
 * handshake after STOR. Every command goes through sendCommand, which leaves the server's text in
 * reply and its code in retValue, so each caller checks those fields right after. The useStream
 * flag picks the raw socket or the TLS stream for control traffic. A static certificate callback,
 * shared by both connections, accepts a faulty certificate only by registry override, earlier
 * acceptance in this process, or the user's prompt. Progress and cancellation flow through Worker
 * and CancelChecker.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using System.Text;
using System.IO;


namespace FTPs
{
	public class FTPFactory
	{
		/// <summary>
		/// Hash of the last certificate the user accepted in the prompt; being static, it applies
		/// to both connections and to any instance in the same process.
		/// </summary>
		private static string szOkayedHash = "";

		/// <summary>
		/// Shared by readLine and the upload loop, so its size caps both each socket receive and
		/// each file chunk sent.
		/// </summary>
		private byte[] buffer = new byte[BLOCK_SIZE];
		private System.Text.Encoding ASCII = System.Text.Encoding.ASCII;
		/// <summary>
		/// mes is scratch text that readLine and readReply clear and rebuild for each reply.
		/// </summary>
		private string remoteHost, remotePath, remoteUser, remotePass, mes;
		private int remotePort, bytes;
		private Socket clientSocket;
		/// <summary>
		/// Code of the latest reply, set by readReply or ResponseMsg; every check after sendCommand
		/// reads it.
		/// </summary>
		private int retValue;
		private bool debug;

		/// <summary>
		/// True after a successful USER/PASS exchange; cleanup clears it so the next operation that
		/// needs a session logs in again.
		/// </summary>
		private bool logined;
		private string reply;

		/// <summary>
		/// Host name the static certificate callback uses as the registry value name; it is set
		/// before each TLS handshake because the callback has no instance to read it from.
		/// </summary>
		private static string szRemoteHostCheck = "";

		/// <summary>
		/// When true, commands and replies go through stream, the TLS-wrapped control connection,
		/// instead of the raw socket.
		/// </summary>
		private bool useStream = false;
		/// <summary>
		/// Set by uploadSecure; makes getSslStream store an authenticated stream in dataStream
		/// rather than stream.
		/// </summary>
		private bool isUpload = false;
		private Stream stream = null;
		private SslStream dataStream = null;

		private static int BLOCK_SIZE = 16384;

		/// <summary>
		/// Defaults are port 21 and remote path ".", which chdir treats as staying in the login
		/// directory.
		/// </summary>
		public FTPFactory()
		{
			remoteHost = string.Empty;
			remotePath = ".";
			remoteUser = string.Empty;
			remotePass = string.Empty;
			remotePort = 21;
			debug = false;
			logined = false;
		}

		/// <summary>
		/// 设置文件服务器主机ip.
		/// </summary>
		/// <param name="remoteHost">remotehost ip</param>
		public void setRemoteHost(string remoteHost)
		{
			this.remoteHost = remoteHost;
		}

		public void setUseStream(bool value)
		{
			useStream = value;
		}

		/// <summary>
		/// 获取文件服务器名称.
		/// </summary>
		/// <returns>remote host</returns>
		public string getRemoteHost()
		{
			return remoteHost;
		}

		/// <summary>
		/// 设置文件服务器端口.
		/// </summary>
		/// <param name="remoteHost">remote port</param>
		public void setRemotePort(int remotePort)
		{
			this.remotePort = remotePort;
		}

		/// <summary>
		/// 获取文件服务器端口.
		/// </summary>
		/// <returns>remote port</returns>
		public int getRemotePort()
		{
			return remotePort;
		}

		/// <summary>
		/// 设置文件服务器限定目录.
		/// </summary>
		/// <param name="remotePath">remote path (absolute path)</param>
		public void setRemotePath(string remotePath)
		{
			this.remotePath = remotePath;
		}

		/// <summary>
		/// 获取文件服务器目录.
		/// </summary>
		/// <returns>remote path</returns>
		public string getRemotePath()
		{
			return remotePath;
		}

		/// <summary>
		/// 设置登录文件服务器用户.
		/// </summary>
		/// <param name="remotePath">remote user</param>
		public void setRemoteUser(string remoteUser)
		{
			this.remoteUser = remoteUser;
		}

		/// <summary>
		/// 设置服务器用户登录密码.
		/// </summary>
		/// <param name="remotePath">remote user password</param>
		public void setRemotePass(string remotePass)
		{
			this.remotePass = remotePass;
		}

		/// <summary>
		/// 获取文件大小.
		/// </summary>
		/// <param name="fileName">the notes file name</param>
		/// <returns>file length</returns>
		public long getFileSize(string fileName)
		{
			if (!logined)
			{
				login();
			}

			sendCommand("SIZE " + fileName);
			long size = 0;
			// A 213 reply carries the size after the code, e.g. "213 40960" gives Substring(4) =
			// "40960" and a size of 40960; any other code throws with the server's message text.
			if (retValue == 213)
			{
				size = Int64.Parse(reply.Substring(4));
			}
			else
			{
				throw new IOException(reply.Substring(4));
			}
			return size;
		}

		/// <summary>
		/// 登录到文件服务器.
		/// </summary>
		public void login()
		{
			Worker.Status = "Logging into remote server";
			try
			{
				// Connects only when there is no usable control socket, so a connection already
				// opened by loginWithoutUser and secured by getSslStream is reused.
				if ((clientSocket==null) || !clientSocket.Connected)
				{
					loginWithoutUser();
				}
			}
			catch (Exception)
			{
				// Every connect failure, DNS errors included, is reported as this one IOException.
				throw new IOException("Couldn't connect to remote server");
			}

			sendCommand("USER " + remoteUser);
			// 230 means logged in without a password, 331 asks for PASS; any other code drops the
			// connection and throws.
			if (retValue != 331 && retValue != 230)
			{
				cleanup();
				throw new IOException(reply.Substring(4));
			}
			if (retValue != 230)
			{
				sendCommand("PASS " + remotePass);
				// 202 (command superfluous) is accepted as success as well as 230.
				if (retValue != 230 && retValue != 202)
				{
					cleanup();
					throw new IOException(reply.Substring(4));
				}
			}
			logined = true;
			// With the default path "." this returns at once; otherwise a failed CWD throws even
			// though logined is already true.
			chdir(remotePath);
		}

		/// <summary>
		/// Opens the control connection to the remote server and reads its greeting,
		/// without issuing the USER and PASS commands.
		/// This is a separate function in order to allow the explicit SSL connection:
		/// 1. Establish the control connection TCP
		/// 2. Issue the AUTH TLS command
		/// 3. Authenticate the server to the client
		/// 4. Login with USER/PASS
		/// 
		/// Note that this function expects an unencrypted control connection.
		/// </summary>
		public void loginWithoutUser()
		{
			Worker.Status = "Connecting to remote server";

			Program.OurLogger.Log(string.Format("Connecting to {0} on port {1}", remoteHost, remotePort), LogLevels.Detailed);

			IPAddress remote_address;
			IPHostEntry IPHost;

			// A literal address is used directly; a host name is resolved and only its first
			// address is tried, whose family decides the socket's family.
			if (IPAddress.TryParse(remoteHost, out remote_address) == false)
			{
				IPHost = Dns.GetHostEntry(remoteHost);
				remote_address = IPHost.AddressList[0];
				Program.OurLogger.Log(string.Format("DNS lookup result: {0} -> {1}", remoteHost, remote_address.ToString()), LogLevels.Detailed);
			}

			clientSocket = new Socket(remote_address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			IPEndPoint ep = new IPEndPoint(remote_address, remotePort);
			try
			{
				clientSocket.Connect(ep);
			}
			catch (Exception)
			{
				throw new IOException("Could not connect to remote server");
			}

			readReply();
			// A server greets with 220; any other code closes the connection and throws with the
			// greeting's text.
			if (retValue != 220)
			{
				close(false);
				throw new IOException(reply.Substring(4));
			}
		}

		/**
		 * <summary>Accepts a validated server certificate.</summary>
		 * 
		 * <remarks>A certificate with validation errors is accepted only when its hash matches
		 * an override stored in the registry for the host, a certificate already accepted
		 * in this session, or when the user accepts it in the prompt.</remarks>
		 **/
		private static bool OnCertificateValidation(object sender, X509Certificate certificate, X509Chain chain
			, System.Net.Security.SslPolicyErrors errors)
		{
			Program.OurLogger.Log(string.Format("Server Certificate Issued To: {0}", certificate.Subject), LogLevels.Detailed);
			Program.OurLogger.Log(string.Format("Server Certificate Issued By: {0}", certificate.Issuer), LogLevels.Detailed);

			// Only a certificate with policy errors reaches the overrides; one without errors is
			// accepted after logging.
			if (errors != SslPolicyErrors.None)
			{
				Program.OurLogger.Log("Certificate Validation Error", LogLevels.Detailed);
				Program.OurLogger.Log(errors.ToString(), LogLevels.Detailed);

				// allow the user to override the SSL security check if true
				Microsoft.Win32.RegistryKey key;
				// CreateSubKey opens the key, creating it if absent; the value named after the
				// host holds an accepted hash, read as "notfound" when there is none.
				key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Constants.szregistry + "FTPs", Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree);
				string szHash = (string)key.GetValue(szRemoteHostCheck, "notfound");
				key.Close();

				if (String.Compare(szHash, certificate.GetCertHashString()) == 0)
				{
					Program.OurLogger.Log(string.Format("User certificate override found: {0} -> {1}", szRemoteHostCheck, szHash), LogLevels.Detailed);
					return (true);
				}

				// Acceptance from an earlier prompt, so the data connection presenting the same
				// certificate does not prompt again.
				if (String.Compare(szOkayedHash, certificate.GetCertHashString()) == 0)
				{
					return (true);
				}

				// prompt the user
				CertificatePrompt CertificateRequest = new CertificatePrompt();
				CertificateRequest.szFTPHost = szRemoteHostCheck;
				CertificateRequest.szErrorText = errors.ToString();
				CertificateRequest.szCertHash = certificate.GetCertHashString();
				CertificateRequest.szCertDetails = string.Format("Certficate Information: {0}\n\n", certificate.Subject);
				CertificateRequest.szCertDetails += string.Format("Valid Dates: {0} - {1}\n\n", 
					certificate.GetEffectiveDateString(), 
					certificate.GetExpirationDateString());
				CertificateRequest.szCertDetails += string.Format("Issuer Name: {0}", certificate.Issuer);
				// Only OK accepts; the hash is kept for the rest of the process but not written to
				// the registry here.
				if (CertificateRequest.ShowDialog() == DialogResult.OK)
				{
					szOkayedHash = certificate.GetCertHashString();
					return (true);
				}

				return (false);
			}
			else
			{
				Program.OurLogger.Log("Certificate Validated", LogLevels.Detailed);
			}

			return true;
		}

		/**
		 * <summary>Write specified information about certificate.</summary>
		 **/
		private void showCertificateInfo(X509Certificate remoteCertificate, bool verbose)
		{
			// Print detail info about the authenticated stream.
			Program.OurLogger.Log(string.Format("Certficate Information for:\n{0}\n", remoteCertificate.Subject), LogLevels.Detailed);

			Program.OurLogger.Log(string.Format("Valid From: \n{0}", remoteCertificate.GetEffectiveDateString()), LogLevels.Detailed);
			Program.OurLogger.Log(string.Format("Valid To: \n{0}", remoteCertificate.GetExpirationDateString()), LogLevels.Detailed);
			Program.OurLogger.Log(string.Format("Certificate Format: \n{0}\n", remoteCertificate.GetFormat()), LogLevels.Detailed);
			Program.OurLogger.Log(string.Format("Issuer Name: \n{0}", remoteCertificate.Issuer), LogLevels.Detailed);
			// verbose adds serial number, hash, key algorithm and public key to the subject,
			// dates, format and issuer logged above.
			if (verbose)
			{
				Program.OurLogger.Log(string.Format("Serial Number: \n{0}", remoteCertificate.GetSerialNumberString()), LogLevels.Detailed);
				Program.OurLogger.Log(string.Format("Hash: \n{0}", remoteCertificate.GetCertHashString()), LogLevels.Detailed);
				Program.OurLogger.Log(string.Format("Key Algorithm: \n{0}", remoteCertificate.GetKeyAlgorithm()), LogLevels.Detailed);
				Program.OurLogger.Log(string.Format("Key Algorithm Parameters: \n{0}", remoteCertificate.GetKeyAlgorithmParametersString()), LogLevels.Detailed);
				Program.OurLogger.Log(string.Format("Public Key: \n{0}", remoteCertificate.GetPublicKeyString()), LogLevels.Detailed);
			}
		}

		/**
		 * <summary>Shows all SSL and certificate details of authenticated connection.</summary>
		 * <remarks>This is a diagnostic function.</remarks>
		 **/
		private void showSslInfo(string serverName, SslStream sslStream, bool verbose)
		{
			// Logs the certificate first, then the negotiated protocol, cipher, hash and
			// key-exchange details of an already authenticated stream.
			showCertificateInfo(sslStream.RemoteCertificate, verbose);

			// Print SSL connection Information
			Program.OurLogger.Log(string.Format("\n\nSSL Connect Report for : {0}\n", serverName), LogLevels.Detailed);
			Program.OurLogger.Log(	string.Format("Is Authenticated: {0}", sslStream.IsAuthenticated)
									, LogLevels.Detailed);
			Program.OurLogger.Log(string.Format("Is Encrypted: {0}", sslStream.IsEncrypted)
									, LogLevels.Detailed);
			Program.OurLogger.Log(string.Format("Is Signed: {0}", sslStream.IsSigned)
									, LogLevels.Detailed);
			Program.OurLogger.Log(	string.Format("Is Mutually Authenticated: {0}\n", sslStream.IsMutuallyAuthenticated)
									, LogLevels.Detailed);
			Program.OurLogger.Log(string.Format("Hash Algorithm: {0}", sslStream.HashAlgorithm)
									, LogLevels.Detailed);
			Program.OurLogger.Log(string.Format("Hash Strength: {0}", sslStream.HashStrength)
									, LogLevels.Detailed);
			Program.OurLogger.Log(string.Format("Cipher Algorithm: {0}", sslStream.CipherAlgorithm)
									, LogLevels.Detailed);
			Program.OurLogger.Log(	string.Format("Cipher Strength: {0}\n", sslStream.CipherStrength)
									, LogLevels.Detailed);
			Program.OurLogger.Log(string.Format("Key Exchange Algorithm: {0}", sslStream.KeyExchangeAlgorithm)
									, LogLevels.Detailed);
			Program.OurLogger.Log(	string.Format("Key Exchange Strength: {0}\n", sslStream.KeyExchangeStrength)
									, LogLevels.Detailed); 
			Program.OurLogger.Log(	string.Format("SSL Protocol: {0}", sslStream.SslProtocol)
									, LogLevels.Detailed); 
		}

		public void getSslDataStream(Socket Csocket)
		{
			Worker.Status = "Establishing a secure data connection";
			// Only wraps the data socket; the TLS handshake happens later in uploadSecure, after
			// STOR has been sent.
			dataStream = new SslStream(new NetworkStream(Csocket), false, new RemoteCertificateValidationCallback(OnCertificateValidation));
		}

		public void getSslStream()
		{
			getSslStream(clientSocket);
		}

		public void getSslStream(Socket Csocket) 
		{
			Worker.Status = "Establishing a secure connection";
			// The handshake requests TLS 1.2 or 1.3 with revocation checking; any failure,
			// including a rejected certificate, surfaces as an IOException with the original
			// message.
			SslStream sslStream = new SslStream(new NetworkStream(Csocket), false, new RemoteCertificateValidationCallback(OnCertificateValidation));
			try
			{
				// Must be set before AuthenticateAsClient, since OnCertificateValidation runs
				// inside that call.
				szRemoteHostCheck = remoteHost;
				sslStream.AuthenticateAsClient(remoteHost, null, SslProtocols.Tls12 | SslProtocols.Tls13, true);
				if (sslStream.IsAuthenticated)
				{
					// The stream is kept only if the handshake reports authenticated; outside an
					// upload it becomes the control stream used when useStream is true.
					if (isUpload)
					{
						dataStream = sslStream;
					}
					else
					{
						stream = sslStream;
					}
				}
			}
			catch (Exception exn)
			{
				throw new IOException(exn.Message);
			}
		}


		public void setBinaryMode(bool mode)
		{
			if (mode)
				sendCommand("TYPE I");
			else
				sendCommand("TYPE A");
			if (retValue != 200)
			{
				throw new IOException(reply.Substring(4));
		  }
		}

		public void uploadSecure(string fileName, bool resume, ref bool bRetry)
		{
			if (!logined)
			{
				login();
			}
			// Order matters: PBSZ, PROT P and PASV run and the data socket connects before REST
			// and STOR, and the data handshake waits until STOR has been sent.
			Socket cSocket = createUploadDataSocket();
			isUpload = true;

			getSslDataStream(cSocket);
			long offset = 0;

			/* security issue:  the target is user writable, we can't trust the data as having
			 * been completed previously, it could have over-written or modified the file...
			 * but this is no worse than having them in possession of the previous good file,
			 * so it is sensable to resume in the normal sense
			 */

			if (resume)
			{
				// The resume offset is the current remote size in binary mode; any failure, such
				// as a non-213 SIZE reply, falls back to a full upload from 0.
				try
				{
					setBinaryMode(true);
					offset = getFileSize(Path.GetFileName(fileName));
				}
				catch (Exception)
				{
					offset = 0;
				}
			}

			if (offset > 0)
			{
				// If the server refuses REST with anything but 350, the upload restarts from 0;
				// e.g. a remote size of 40960 with a 350 reply seeks the local file to byte 40960
				// and sends only the rest.
				sendCommand("REST " + offset);
				if (retValue != 350)
				{
					offset = 0;
				}
			}


			sendCommand("STOR " + Path.GetFileName(fileName));
			
			szRemoteHostCheck = remoteHost;
			// The STOR reply was read before this handshake but is checked only after it succeeds.
			dataStream.AuthenticateAsClient(remoteHost, null, SslProtocols.Tls12 | SslProtocols.Tls13, true);

			long store = offset;
			long total = 0;
			bool isAuthenticated = false;

			// once this returned true, only a successful complete transmission counts...
			// a retryable error is a dangerous proposition, short of checking the file length on the server

			if (dataStream.IsAuthenticated)
			{
				isAuthenticated = true;
				
				// 125 is data connection open, starting transfer
				if (retValue != 125 && retValue != 150)
				{
					dataStream.Close();
					cSocket.Close();
					throw new IOException(reply.Substring(4));
				}

				FileInfo fileInfo = new FileInfo(fileName);
				// The local length drives the completeness test and percentages; an empty local
				// file skips the send loop, leaving store at the offset.
				total = fileInfo.Length; // local copy of file length

				FileStream input = File.OpenRead(fileName);
				if (offset != 0)
				{
					if (debug)
						Program.OurLogger.Log("seeking to " + offset, LogLevels.Detailed);
					input.Seek(offset, SeekOrigin.Begin);
				}

				Program.OurLogger.Log("Uploading file " + fileName + " to " + remotePath, LogLevels.Detailed);
				Worker.Status = "Uploading...";

				store = offset;
				int last_percent = -1;

				if (cSocket.Connected && (total > 0))
				{
					// Each chunk of up to BLOCK_SIZE bytes is counted only after its write
					// succeeds; a write IOException flags bRetry for the caller, and a cancel
					// stops after the chunk just sent.
					while ((bytes = input.Read(buffer, 0, buffer.Length)) > 0)
					{
						try
						{
							dataStream.Write(buffer, 0, bytes);
							store += bytes;
						}
						catch (System.IO.IOException ex)
						{
							Program.OurLogger.Log(string.Format("Stream Write Error: {0}", ex.Message), LogLevels.Standard);
							bRetry = true;
							break;
						}

						if (CancelChecker.IsCancelled())
						{
							Program.OurLogger.Log("User Cancelled", LogLevels.Standard);
							break;
						}

						// The resumed offset counts as already sent, e.g. 16384 of 131072 bytes
						// gives 12.5, which Math.Round's default rounding to even makes 12; the
						// caller is notified only when the whole percent changes.
						int percent_done = (int)Math.Round(100.0 * store / total);
						Worker.PercentDone = percent_done;
						if (percent_done != last_percent)
							Worker.NotifyCallerOfStatus();
						last_percent = percent_done;
					}
				}
				input.Close();
			}

			// Closing the data connection marks the end of the file for the server, so it comes
			// before the final reply is read.
			dataStream.Close();

			if (cSocket.Connected)
				cSocket.Close();

			//if we were forced to stop, then we won't hang in here waiting for a reply
			if (!CancelChecker.IsCancelled() && !bRetry)
			{
				// 226 or 250 confirms the transfer; any other final reply throws.
				readReply();
				if (retValue != 226 && retValue != 250)
				{
					throw new IOException(reply.Substring(4));
				}
			}

			if (isAuthenticated)
			{
				// Verification runs only when every local byte was sent; a failed SIZE counts as
				// length 0, which fails the check for a non-empty file and throws.
				if (total == store)
				{
					long nServerFileLength;
					try
					{
						nServerFileLength = getFileSize(Path.GetFileName(fileName));
					}
					catch (Exception)
					{
						Program.OurLogger.Log("Warning: Failed to retrieve size of file on server for verification", LogLevels.Detailed);
						nServerFileLength = 0;
					}
						
					if (total != nServerFileLength)
						throw new ApplicationException(string.Format("Post-Upload File Size Verification Failed.  Server reported {0} versus local file size of {1}", nServerFileLength, total));
				
					Program.OurLogger.Log(string.Format("File Uploaded Successfully: {0} bytes", store), LogLevels.Standard);
					// The only place in this class that marks the program's status as success.
					Program.Status = gexitStatus.EXIT_SUCCESS;
				}
				else
				{
					// An incomplete upload, from a cancel or a write error, is only logged; the
					// caller learns of it through bRetry or the cancelled status.
					Program.OurLogger.Log(string.Format("File Upload Incomplete: {0} of {1} bytes uploaded", store, total), LogLevels.Standard);
				}
			}
			else
			{
				throw new ApplicationException("Failed to authenticate stream");
			}
		}


		/// <summary>
		/// 进入到文件服务器下某目录.
		/// </summary>
		/// <param name="dirName">dir to go</param>
		public void chdir(string dirName)
		{
			// "." means stay put and needs no login; a successful CWD records the new path.
			if (dirName.Equals("."))
			{
				return;
			}
			if (!logined)
			{
				login();
			}
			sendCommand("CWD " + dirName);
			if (retValue != 250)
			{
				throw new IOException(reply.Substring(4));
			}
			this.remotePath = dirName;
		}

		/// <summary>
		/// 关闭连接.
		/// </summary>
		public void close(bool bRetry)
		{
			// QUIT is skipped after a cancel or a retryable failure, since sendCommand would block
			// reading its reply on a connection that may no longer answer.
			if( clientSocket != null && !CancelChecker.IsCancelled() && ! bRetry)
			{
				sendCommand("QUIT");
			}
			cleanup();
			Program.OurLogger.Log("Closing FTP connection", LogLevels.Detailed);
		}

		/// <summary>
		/// 设置调试模式.
		/// </summary>
		/// <param name="debug">debug model</param>
		public void setDebug(bool debug)
		{
			this.debug = debug;
		}

		private void readReply()
		{
			Worker.Status = "Reading reply from remote server";
			// In stream mode ResponseMsg sets retValue itself; in socket mode the code is parsed
			// here from the first three characters, e.g. "227 Entering..." gives 227.
			if(useStream)
			{
				reply = ResponseMsg();
			}
			else
			{
				mes = "";
				reply =  readLine();
				retValue = Int32.Parse(reply.Substring(0, 3));
			}
		}

		private void cleanup()
		{
			// Drops the control socket and login state, so login and loginWithoutUser connect
			// afresh.
			if (clientSocket != null)
			{
				clientSocket.Close();
				clientSocket = null;
			}
			logined = false;
		}

		private string readLine()
		{
			while (true)
			{
				mes = "";
				// Keeps receiving while each read fills the whole buffer, treating a short read as
				// the end of what the server has sent so far.
				while (true)
				{
					if (useStream)
					{
						bytes = stream.Read(buffer, buffer.Length, 0);
					}
					else
					{
						bytes = clientSocket.Receive(buffer, buffer.Length, 0);
					}
					if (bytes == 0)
					{
						throw new IOException("Connection closed by remote server");
					}
					mes += ASCII.GetString(buffer, 0, bytes);
					if (bytes < buffer.Length)
					{
						break;
					}
				}

				// Takes the last complete line: e.g. "220-Hi\r\n220 Ready\r\n" splits into three
				// parts, the last empty, so end = 1 picks "220 Ready\r"; with one or two parts
				// index 0 is used.
				string[] terms = mes.Split('\n');
				int end = terms.Length;
				end = end > 2 ? end - 2 : 0;

				
				mes = terms[end] + '\n';

				// Logs every part except the trailing one, which is empty when the data ends in a
				// newline.
				for(int i=0; i < terms.Length - 1; i++)
				{
					Program.OurLogger.Log("RX:" + terms[i], LogLevels.Detailed);
				}

				// A space after the code marks a reply's final line; a hyphen means more lines
				// follow, so the outer loop reads again.
				if (mes.Length > 4 && mes.Substring(3, 1).Equals(" "))
				{
					return mes;
				}
			}
		}

		private void WriteMsg(string message) 
		{
			// Sends the command's ASCII bytes over the TLS control stream, taking the place of
			// Socket.Send when useStream is set.
			System.Text.ASCIIEncoding asen = new ASCIIEncoding();
			byte[] ba = asen.GetBytes(message);
			stream.Write(ba, 0, ba.Length);
		} 
	

		private string ResponseMsg()
		{
			System.Text.ASCIIEncoding asen = new ASCIIEncoding();
			byte[] buffer = new byte[1024];
			int indx = 0;
			byte[] one = new byte[2];
			int count;
			// Reads one byte at a time up to and including the LF (10), so no bytes of a following
			// reply are consumed; a short read ends the line early.
			do
			{
				count = stream.Read(one, 0, 1);
				if (count != 1)
					break;
				buffer[indx] = one[0];
				indx++;
			}
			while (one[0] != 10);
		
			string str = asen.GetString(buffer, 0, indx);
			Program.OurLogger.Log("RX:" + str, LogLevels.Detailed);
			// a reply of several lines ends with the line whose code is followed by a space
			if (count == 1 && !(str.Length > 4 && str.Substring(3, 1).Equals(" ")))
				return ResponseMsg();
			// Only the final line's code and text are returned; earlier lines of a multi-line
			// reply are just logged on the way through the recursion.
			retValue = Int32.Parse(str.Substring(0, 3));

			return str;
		}


		/// <summary>
		/// 发送命令.
		/// </summary>
		/// <param name="command">命令字</param>
		public void sendCommand(string command)
		{
			Worker.Status = "Sending command: " + command;
			// FTP commands end in CRLF, and each send is followed by readReply so reply and
			// retValue describe this command's response.
			byte[] cmdBytes = Encoding.ASCII.GetBytes(command + "\r\n");
			// Any command containing PASS is logged with the password masked.
			if (command.IndexOf("PASS") == -1)
			{
				Program.OurLogger.Log("TX:" + command, LogLevels.Detailed);
			}
			else
			{
				Program.OurLogger.Log("TX:PASS xxx", LogLevels.Detailed);
			}
			if (useStream)
			{
				WriteMsg(command + "\r\n");
			}
			else
			{
				clientSocket.Send(cmdBytes, cmdBytes.Length, 0);
			}
			readReply();
		}

		public Socket createUploadDataSocket()
		{
			// PBSZ 0 then PROT P request a TLS-protected data channel; PASV must answer 227 with
			// six comma-separated numbers in parentheses.
			sendCommand("PBSZ 0");
			if (retValue != 200)
			{
				throw new IOException(reply.Substring(4));
			}
			sendCommand("PROT P");
			if (retValue != 200)
			{
				throw new IOException(reply.Substring(4));
			}
			sendCommand("PASV");
			if (retValue != 227)
			{
				throw new IOException(reply.Substring(4));
			}

			Worker.Status = "Establishing Data Connection";

			int index1 = reply.IndexOf('(');
			int index2 = reply.IndexOf(')');
			if (index1 < 0 || index2 <= index1)
			{
				throw new IOException("Malformed PASV reply: " + reply);
			}
			string ipData = reply.Substring(index1 + 1, index2 - index1 - 1);
			int[] parts = new int[6];

			int len = ipData.Length;
			int partCount = 0;
			string buf = "";
			// Collects digits between commas; any other character, an empty or unparsable field, a
			// value above 255 or a count other than six is rejected.
			for (int i = 0; i < len; i++)
			{
				char ch = Char.Parse(ipData.Substring(i, 1));
				if (Char.IsDigit(ch))
					buf += ch;
				else if (ch != ',')
				{
					throw new IOException("Malformed PASV reply: " + reply);
				}
				if (ch == ',' || i + 1 == len)
				{
					if (partCount >= parts.Length)
					{
						throw new IOException("Malformed PASV reply: " + reply);
					}
					try
					{
						parts[partCount++] = Int32.Parse(buf);
						buf = "";
					}
					catch (Exception)
					{
						throw new IOException("Malformed PASV reply: " + reply);
					}
					if (parts[partCount - 1] > 255)
					{
						throw new IOException("Malformed PASV reply: " + reply);
					}
				}
			}
			if (partCount != parts.Length)
			{
				throw new IOException("Malformed PASV reply: " + reply);
			}
			// the data connection goes to the host of the control connection
			IPAddress ip = ((IPEndPoint)clientSocket.RemoteEndPoint).Address;
			// The port is the last two numbers as high and low bytes, e.g. (192,168,1,5,19,137)
			// gives 19*256+137 = 5001; the first four numbers are not used.
			int port = (parts[4] << 8) + parts[5];

			Program.OurLogger.Log(string.Format("Establishing data connection at IP address {0} on port {1}", ip, port), LogLevels.Detailed);

			Socket s = new Socket(ip.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			IPEndPoint ep = new IPEndPoint(ip, port);
			try
			{
				s.Connect(ep);
			}
			catch (Exception)
			{
				// The unconnected socket is closed before the failure is reported.
				s.Close();
				throw new IOException("Can't connect to remoteserver");
			}
			return s;
		}
	}
}
