/*
 * Carries out one file transfer over plain FTP, FTP with TLS, or SFTP, based on the parsed
 * command-line parameters. The constructor walks the parameter list once. It sets the connection
 * type from the server string's scheme, and for the FTP variants it folds the port and remote path
 * into the host URL. For FTP, Connection must run before FtpUpload, FtpDownload or FtpDelete,
 * because those reuse the request it builds. Each Sftp method instead creates, uses and disposes
 * its own client. Caught errors print a message and end the process with exit code -1 rather than
 * returning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ByteSizeLib;
using Renci.SshNet;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
namespace Ftps
{
    public class FtpHandling
    {
        //Vars
        private string host;
        /// <summary>
        /// Zero means no port was given, so the FTP URL carries no port and the SftpClient
        /// constructor without a port is used.
        /// </summary>
        private int port;
        private string username;
        private string password;
        private string localFile;
        private string remoteFile;
        /// <summary>
        /// Built by Connection; each Ftp action method sets its Method and sends it, so one request
        /// serves one operation.
        /// </summary>
        private FtpWebRequest request;
        /// <summary>
        /// Assigned afresh and disposed inside each Sftp method; no client outlives a single call.
        /// </summary>
        private SftpClient sftpClient;

        public Actions action;
        public ConnectionType connectionType;
        //Using List parameters
        public FtpHandling(List<Parameter> parameters)
        {
            // Parameters are applied in list order, and the order matters. Remotefile appends port
            // and path to host, so srv and port must come earlier. Localfile validation reads
            // action, so action must come before it.
            foreach (var item in parameters)
            {
                switch (item.type)
                {
                    case Parameter.TypeParameter.srv:
                        host = (string)item.value;
                        //Detect FTP Conection Type
                        if (host.Substring(0, 4) == "ftp:")
                        {
                            connectionType = ConnectionType.noSSL;
                        }
                        else if (host.Substring(0, 4) == "ftps")
                        {
                            connectionType = ConnectionType.SSL;
                            host = host.Remove(3, 1);
                        }
                        else if (host.Substring(0, 4) == "sftp")
                        {
                            connectionType = ConnectionType.SSH;
                            host = host.Remove(0, 7);
                        }
                        else
                        {
                            Console.WriteLine("Ftps.exe: host Not Valid");
                            Environment.Exit(-1);
                        }
                        break;
                    case Parameter.TypeParameter.port:
                        // Validate ends the process on a bad port, so TryParse only runs on text
                        // already known to parse within 0–65535.
                        if (item.Validate(item.type))
                        { Int32.TryParse((string)item.value, out port); }
                        break;
                    case Parameter.TypeParameter.user:
                        username = (string)item.value;
                        break;
                    case Parameter.TypeParameter.pw:
                        password = (string)item.value;
                        break;
                    case Parameter.TypeParameter.action:
                        if (item.Validate(item.type))
                        { action = (Actions)Enum.Parse(typeof(Actions), (string)item.value); }
                        break;
                    case Parameter.TypeParameter.localfile:
                        // The action parsed so far is passed so the check can require an existing
                        // file for PUT or only an existing folder otherwise.
                        if (item.Validate(item.type, action))
                        { localFile = (string)item.value; }
                        break;
                    case Parameter.TypeParameter.remotefile:
                        remoteFile = (string)item.value;
                        if (connectionType != ConnectionType.SSH)
                        {
                            if (port != 0)
                                host = host + ":" + port + remoteFile;
                            else
                                host = host + remoteFile;
                        }
                        break;
                }
            }
        }
        public enum Actions
        {
            GET,
            PUT,
            DELETE
        }
        public enum ConnectionType
        {
            noSSL,
            SSL,
            SSH
        }

        //Connection with Credentials
        public void Connection()
        {
            try
            {
                request = (FtpWebRequest)WebRequest.Create(host);
                if (connectionType == ConnectionType.SSL)
                {
                    request.EnableSsl = true;
                }
                // Binary mode transfers bytes unchanged, and passive mode has the client open the
                // data connection to the server.
                request.UseBinary = true;
                request.KeepAlive = true;        
                request.UsePassive = true;
                request.Credentials = new NetworkCredential(username, password);
            }
            catch (Exception e)
            {
                Console.WriteLine("Ftps.exe: Code - " + e.Message);
                Environment.Exit(-1);
            }
        }

        public void FtpUpload()
        {
            // The method must be set before GetRequestStream, which opens the data connection for
            // that command.
            request.Method = WebRequestMethods.Ftp.UploadFile;
            Console.WriteLine("Ftps.exe: Uploading {0}", localFile);
            try
            {
                using (var fileStream = File.OpenRead(localFile))
                using (var requestStream = request.GetRequestStream())
                {
                    var totalSize = fileStream.Length;
                    // The file is copied in 8000-byte chunks, so memory use stays fixed regardless
                    // of file size.
                    var chunkBuffer = new byte[8000];
                    int bytesReadChunk;

                    while ((bytesReadChunk = fileStream.Read(chunkBuffer, 0, chunkBuffer.Length)) > 0)
                    {
                        requestStream.Write(chunkBuffer, 0, bytesReadChunk);
                        // Progress is throttled by file size. Under 1,000,000 bytes it prints when
                        // the position in kilobytes is a multiple of 128, up to 25,000,000 bytes
                        // at multiples of 5 megabytes, and above that at multiples of 20. The
                        // position is usually fractional, so a line appears only when a chunk
                        // boundary lands exactly on such a multiple.
                        double chunk = ByteSize.FromBytes(fileStream.Position).KiloBytes;

                        if (totalSize < 1000000 && chunk % 128 == 0)
                        { Console.WriteLine("Ftps.exe: Uploaded - " + ByteSize.FromBytes(fileStream.Position).ToString()); }

                        chunk = ByteSize.FromBytes(fileStream.Position).MegaBytes;

                        if (totalSize > 1000000 && totalSize < 25000000 && chunk % 5 == 0)
                        { Console.WriteLine("Ftps.exe: Uploaded - " + ByteSize.FromBytes(fileStream.Position).ToString()); }

                        if (totalSize > 25000000 && chunk % 20 == 0)
                        { Console.WriteLine("Ftps.exe: Uploaded - " + ByteSize.FromBytes(fileStream.Position).ToString()); }
                    };
                }
                // The request stream is closed by the end of the using block before this call,
                // which completes the upload and returns the server's final status.
                using (var response = (FtpWebResponse)request.GetResponse())
                {
                    Console.WriteLine("Ftps.exe: File Upload - status " + response.StatusDescription);
                }
            }
            catch (WebException e)
            {
                // e.Response is absent when no FTP reply was received, for example on a connection
                // failure, so the exception message is printed instead.
                var response = e.Response as FtpWebResponse;
                Console.WriteLine("Ftps.exe: Error Server: Code - " + (response != null ? response.StatusDescription : e.Message));
                // Aborting releases the request's connections before the process exits.
                request.Abort();
                Environment.Exit(-1);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                request.Abort();
                Environment.Exit(-1);
            }
        }
        public void FtpDownload()
        {
            request.Method = WebRequestMethods.Ftp.DownloadFile;
            Console.WriteLine("Ftps.exe: Downloading {0}", remoteFile);
            try
            {
                // GetResponse issues the download command, and the response stream yields the
                // file's bytes. File.Create creates or overwrites the local file.
                using (var responseStream = request.GetResponse().GetResponseStream())
                using (var writeStream = File.Create(localFile))
                {
                    var chunkBuffer = new byte[8000];
                    int bytesReadChunk;

                    while ((bytesReadChunk = responseStream.Read(chunkBuffer, 0, chunkBuffer.Length)) > 0)
                    {

                        writeStream.Write(chunkBuffer, 0, bytesReadChunk);

                        double chunk = ByteSize.FromBytes(writeStream.Position).MegaBytes;

                        // Prints only when the written size in megabytes is an exact even whole
                        // number, which depends on where chunk boundaries fall.
                        if (chunk % 2 == 0)
                        { Console.WriteLine("Ftps.exe: Downloaded - " + ByteSize.FromBytes(writeStream.Position).ToString()); }

                    }
                };
                // Gets the response from the same request to print the server's status line.
                using (var response = (FtpWebResponse)request.GetResponse())
                {
                    Console.WriteLine("Ftps.exe: File Download - status " + response.StatusDescription);
                }
            }
            catch (WebException e)
            {
                var response = e.Response as FtpWebResponse;
                Console.WriteLine("Ftps.exe: Error Server: Code - " + (response != null ? response.StatusDescription : e.Message));
                request.Abort();
                Environment.Exit(-1);

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                request.Abort();
                Environment.Exit(-1);
            }

        }
        public void FtpDelete()
        {
            Console.WriteLine("Ftps.exe: Deleting {0}", remoteFile);
            // Delete carries no data stream, so the single GetResponse call sends the command and
            // returns the outcome.
            request.Method = WebRequestMethods.Ftp.DeleteFile;
            try
            {
                using (var response = (FtpWebResponse)request.GetResponse())
                {
                    Console.WriteLine("Ftps.exe: Delete File Complete - status " + response.StatusDescription);
                }
            }
            catch (WebException e)
            {
                var response = e.Response as FtpWebResponse;
                Console.WriteLine("Ftps.exe: Error Server: Code - " + (response != null ? response.StatusDescription : e.Message));
                request.Abort();
                Environment.Exit(-1);

            }
            catch (Exception e)
            {
                // Prints the whole exception, including its type and stack trace, not just the
                // message.
                Console.WriteLine(e);
                request.Abort();
                Environment.Exit(-1);
            }
        }
        public void SftpUpload()
        {
            // Same port rule as FTP: zero selects the constructor without a port.
            if (port != 0)
            {
                sftpClient = new SftpClient(host, port, username, password);
            }
            else
            {
                sftpClient = new SftpClient(host, username, password);
            }
            // The using block disposes the client whether the body finishes or the catch runs.
            using (sftpClient)
            {
                try
                {
                    // Only the upload sets these: keep-alive packets every 30 seconds, and a
                    // 30-second limit on each SFTP operation.
                    sftpClient.KeepAliveInterval = TimeSpan.FromSeconds(30);
                    sftpClient.OperationTimeout = TimeSpan.FromSeconds(30);
                    sftpClient.Connect();
                    Console.WriteLine("Ftps.exe: Uploading {0}", localFile);
                    using (var stream = File.OpenRead(localFile))
                    {
                        sftpClient.UploadFile(stream, remoteFile);
                    }
                    // Success is judged only by equal byte counts between the remote and local
                    // files; contents are not compared.
                    long remoteFileLength = sftpClient.Get(remoteFile).Length;
                    long localFileLength = new FileInfo(localFile).Length;

                    if (remoteFileLength == localFileLength)
                    {
                        Console.WriteLine("Ftps.exe: File Upload - status Success");
                    }
                    else
                    {
                        Console.WriteLine("Ftps.exe: File Upload - status Fail");
                    }
                    sftpClient.Disconnect();
                }
                catch (Exception e)
                {
                    Console.WriteLine("Ftps.exe: Error - " + e.Message);
                    Environment.Exit(-1);
                }
            }

        }

        public void SftpDownload()
        {
            if (port != 0)
            {
                sftpClient = new SftpClient(host, port, username, password);
            }
            else
            {
                sftpClient = new SftpClient(host, username, password);

            }
            using (sftpClient)
            {
                try
                {

                    sftpClient.Connect();
                    Console.WriteLine("Ftps.exe: Downloading {0}", remoteFile);
                    using (var stream = File.Create(localFile))
                    {
                        // The local file is created or overwritten before the download starts, so
                        // a failed transfer can leave a partial or empty file.
                        sftpClient.DownloadFile(remoteFile, stream);
                    }
                    // The download is checked the same way as the upload, by comparing the remote
                    // file's length with the local file's length.
                    long remoteFileLength = sftpClient.Get(remoteFile).Length;
                    long localFileLength = new FileInfo(localFile).Length;

                    if (remoteFileLength == localFileLength)
                    {
                        Console.WriteLine("Ftps.exe: File Download - status Success");
                    }
                    else
                    {
                        Console.WriteLine("Ftps.exe: File Download - status Fail");
                    }
                    sftpClient.Disconnect();
                }
                catch (Exception e)
                {
                    Console.WriteLine("Ftps.exe: Error - " + e.Message);
                    Environment.Exit(-1);
                }
            }


        }
        public void SftpDelete()
        {
            if (port != 0)
            {
                sftpClient = new SftpClient(host, port, username, password);
            }
            else
            {
                sftpClient = new SftpClient(host, username, password);

            }
            using (sftpClient)
            {
                try
                {

                    sftpClient.Connect();
                    Console.WriteLine("Ftps.exe: Deleting {0}", remoteFile);
                    sftpClient.DeleteFile(remoteFile);
                    // Deletion is confirmed by checking that the path no longer exists on the
                    // server.
                    if (sftpClient.Exists(remoteFile))
                    {
                        Console.WriteLine("Ftps.exe: File Delete - status Fail");
                    }
                    else
                    {
                        Console.WriteLine("Ftps.exe: File Delete - status Success");
                    }
                    sftpClient.Disconnect();
                }
                catch (Exception e)
                {
                    Console.WriteLine("Ftps.exe: Error - " + e.Message);
                    Environment.Exit(-1);
                }
            }
        }
    }

}
