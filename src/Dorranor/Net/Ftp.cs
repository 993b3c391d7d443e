/*
 * Wraps FtpWebRequest in a per-server client. A constructor fixes the host, credentials, passive
 * or active mode and SSL, and each operation builds its request through MakeRequest, sends one FTP
 * command and disposes the reply. All requests from one instance share a connection group keyed by
 * address and user name, with keep-alive on, so connections can be pooled across calls.
 * Higher-level methods are built from the primitives: AppendFile uses GetFileSize to find where to
 * resume. DownloadDirectory and UploadDirectory compare ListDirectory output with a local folder
 * and transfer only files missing on the other side. ParseDirectoryDetailsUNIX turns
 * ListDirectoryDetails lines into a DataTable.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace Dorranor.Net
{
    public class Ftp
    {
        /// <summary>
        /// Credential lookup key from the first constructor; it also appears in the directory sync
        /// log lines, and stays null when the explicit-host constructor is used.
        /// </summary>
        private string Key;
        /// <summary>
        /// Holds only the user name and password; the Domain of the looked-up credential is not
        /// copied, because that Domain carries the host.
        /// </summary>
        private NetworkCredential NetworkCredential;
        private bool UsePassive;
        private bool EnableSsl;
        private string Address;
        /// <summary>
        /// Set by the first MakeRequest call and then reused by every later request of this
        /// instance.
        /// </summary>
        private string ConnectionGroupName;

        /// <summary>
        /// Each transfer call allocates its own buffer of this size, so concurrent transfers do not
        /// share one.
        /// </summary>
        private int BufferSize = 1048576; //plenty of bufferfing 1024 * 1024

        /// <summary>
        /// Reads the host from the Domain of the credential stored under key. Marker characters in
        /// it switch modes: '*' selects active mode (UsePassive false) and '$' turns SSL on.
        /// </summary>
        public Ftp(string key)
        {
            Key = key;
            NetworkCredential credential = Credentials.GetCredential(Key);
            string host = credential.Domain;

            UsePassive = true;
            EnableSsl = false;

            int modify = 0;

            if (host.Contains("*"))
            {
                UsePassive = false;
                modify++;
            }

            if (host.Contains("$"))
            {
                EnableSsl = true;
                modify++;
            }

            // Strips one character from the end for each marker found, so markers are expected as
            // the last characters. For example, "host*$" gives modify 2 and host "host", with
            // active mode and SSL.
            host = host.Substring(0, host.Length - modify);

            NetworkCredential = new NetworkCredential(credential.UserName, credential.Password);
            Address = "ftp://" + host;


            if (EnableSsl)
            {
                WebServices.SetServerCertificateValidation();
            }
        }
        /// <summary>
        /// Explicit-host form: activeMode true maps to UsePassive false, and Key is left null.
        /// </summary>
        public Ftp(string host, string userName, string password, bool activeMode, bool secure)
        {
            NetworkCredential = new NetworkCredential(userName, password);
            UsePassive = !activeMode;
            EnableSsl = secure;

            Address = "ftp://" + host;

            if (EnableSsl)
            {
                WebServices.SetServerCertificateValidation();
            }
        }

        private FtpWebRequest MakeRequest(string path, string method, bool useBinary)
        {
            if (path != null)
            {
                if (path[0] != '/')
                {
                    throw new ApplicationException("FTP, Please supply an absolute FTP Path:\t" + path);
                }
            }

            if (ConnectionGroupName == null)
            {
                ConnectionGroupName = Address + "/" + NetworkCredential.UserName;
            }

            FtpWebRequest ftp = (FtpWebRequest)FtpWebRequest.Create(Address + path);

            ftp.Method = method;

            ftp.Credentials = NetworkCredential;

            ftp.UsePassive = UsePassive;

            // Callers pass true for file transfers and false for listings and commands, so
            // directory text comes back in ASCII mode.
            ftp.UseBinary = useBinary; //use binary upload for speed

            ftp.KeepAlive = true;

            ftp.ConnectionGroupName = ConnectionGroupName; //login ONCE only for all connections being made on the same host

            ftp.EnableSsl = EnableSsl;

            return ftp;
        }
        /// <summary>
        /// Returns the names from the NLST listing, one per response line, sorted with the default
        /// string comparer; an empty directory gives an empty array.
        /// </summary>
        public string[] ListDirectory(string directory)
        {
            FtpWebRequest requestDir = MakeRequest(directory, WebRequestMethods.Ftp.ListDirectory, false);

            List<string> results = new List<string>();

            using (FtpWebResponse response = (FtpWebResponse)requestDir.GetResponse())
            {
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    string line;

                    while ((line = reader.ReadLine()) != null)
                    {
                        results.Add(line);
                    }
                }
            }

            results.Sort();

            return results.ToArray();
        }
        /// <summary>
        /// Returns the raw LIST lines in server order, unsorted, for ParseDirectoryDetailsUNIX;
        /// their format depends on the server.
        /// </summary>
        public string[] ListDirectoryDetails(string directory)
        {
            FtpWebRequest requestDir = MakeRequest(directory, WebRequestMethods.Ftp.ListDirectoryDetails, false);

            List<string> results = new List<string>();

            using (FtpWebResponse response = (FtpWebResponse)requestDir.GetResponse())
            {
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    string line;

                    while ((line = reader.ReadLine()) != null)
                    {
                        results.Add(line);
                    }
                }
            }

            return results.ToArray();
        }
        /// <summary>
        /// Builds a table of FullName, LastWriteTime, Length and IsDirectory from UNIX-style LIST
        /// lines. A line that doesn't split into nine words, or that has a non-numeric size or an
        /// unparseable date, throws, so one bad line fails the whole batch. An empty input gives an
        /// empty table.
        /// </summary>
        public static System.Data.DataTable ParseDirectoryDetailsUNIX(string[] directoryListings)
        {
            // Taken once so every line is judged against the same current time.
            DateTime now = DateTime.Now;

            // The first text line names the columns and the second gives their types, matching the
            // four values each row adds below.
            DataTable result = Dorranor.Data.TextTable.ReadText(new string[]
            {
                "FullName\tLastWriteTime\tLength\tIsDirectory",
                "String\t\tDateTime\t\tInt64\tBoolean",
            });

            foreach (string directoryListing in directoryListings) //"-rw-r--r--    1 user group        350 May 12  2016 .htaccess"
            {
                // For the sample line, indexes 0 to 8 hold the permissions, link count, user,
                // group, size "350", month "May", day "12", year-or-time "2016" and name
                // ".htaccess".
                string[] words = Text.Split(directoryListing, ' ', true, false, 9);
                if (words.Length != 9)
                {
                    throw new ApplicationException("ParseDirectoryDetailsUnix; Bad word count in directory line:\t" + directoryListing);
                }

                long size = Int64.Parse(words[4]);

                // Pads a one-digit day such as "5" to "05" so it fits the "dd" format below.
                if (words[6].Length == 1)
                {
                    words[6] = "0" + words[6];
                }
                DateTime time;
                // A time of day in place of a year marks a recent entry with no year. The current
                // year is assumed, and if that lands after now the entry must be from last year.
                // For example, a December entry read in January first parses into this coming
                // December, so one year is subtracted.
                if (words[7].Contains(":"))
                {
                    time = DateTime.ParseExact(words[5] + " " + words[6] + " " + now.Year.ToString() + " " + words[7], "MMM dd yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                    if (time > now)
                    {
                        time = time.AddYears(-1);
                    }
                }
                else
                {
                    // Older entries carry the year in this word, parsed with invariant-culture
                    // month names such as "May".
                    time = DateTime.ParseExact(words[5] + " " + words[6] + " " + words[7], "MMM dd yyyy", System.Globalization.CultureInfo.InvariantCulture);
                }

                bool isDirectory = false;
                // Only a leading 'd' in the permissions counts as a directory; links and other
                // entry types report false.
                if (words[0][0] == 'd')
                {
                    isDirectory = true;
                }

                result.Rows.Add(new object[] { words[8], time, size, isDirectory});
            }

            return result;
        }
        /// <summary>
        /// DeleteFile, RemoveDirectory and MakeDirectory each send one command and dispose the
        /// reply at once. A server refusal surfaces as the WebException thrown by GetResponse.
        /// </summary>
        public void DeleteFile(string filename)
        {
            FtpWebRequest request = MakeRequest(filename, WebRequestMethods.Ftp.DeleteFile, false);
            FtpWebResponse responce = (FtpWebResponse)request.GetResponse();
            responce.Dispose();
        }
        public void RemoveDirectory(string directory)
        {
            FtpWebRequest request = MakeRequest(directory, WebRequestMethods.Ftp.RemoveDirectory, false);
            FtpWebResponse responce = (FtpWebResponse)request.GetResponse();
            responce.Dispose();
        }
        public void MakeDirectory(string directory)
        {
            FtpWebRequest request = MakeRequest(directory, WebRequestMethods.Ftp.MakeDirectory, false);
            FtpWebResponse responce = (FtpWebResponse)request.GetResponse();
            responce.Dispose();
        }
        /// <summary>
        /// Returns the SIZE reply length. A missing file (ActionNotTakenFileUnavailable) returns 0
        /// instead of throwing, so 0 means either empty or absent; any other failure is rethrown.
        /// </summary>
        public long GetFileSize(string filename)
        {
            FtpWebRequest request = MakeRequest(filename, WebRequestMethods.Ftp.GetFileSize, false);
            long size = 0;

            try
            {
                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                {
                    size = response.ContentLength;
                }
            }
            catch (WebException ex)
            {
                FtpWebResponse response = ex.Response as FtpWebResponse;
                if (response != null && response.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable)
                {
                    response.Dispose();
                    return 0;
                }
                else
                {
                    throw ex;
                }
            }

            return size;
        }
        /// <summary>
        /// Probes with the SIZE command: a reply means true, the file-unavailable status means
        /// false, and other errors propagate.
        /// </summary>
        public bool FileExists(string filename)
        {
            FtpWebRequest request = MakeRequest(filename, WebRequestMethods.Ftp.GetFileSize, false);

            try
            {
                FtpWebResponse responce = (FtpWebResponse)request.GetResponse();
                responce.Dispose();
                return true;
            }
            catch (WebException ex)
            {
                FtpWebResponse response = ex.Response as FtpWebResponse;
                if (response != null && response.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable)
                {
                    response.Dispose();
                    return false;
                }
                else
                {
                    throw ex;
                }
            }
        }
        /// <summary>
        /// Streams the remote file in binary mode into localFilename, creating or overwriting it.
        /// </summary>
        public void DownloadFile(string ftpFilename, string localFilename)
        {
            byte[] buffer = new byte[BufferSize];

            FtpWebRequest requestFile = MakeRequest(ftpFilename, WebRequestMethods.Ftp.DownloadFile, true);

            using (FtpWebResponse response = (FtpWebResponse)requestFile.GetResponse())
            {
                using (Stream reader = response.GetResponseStream())
                {
                    // Only the local write is guarded, so a failure in GetResponse never deletes
                    // an existing local file of the same name.
                    try
                    {
                        using (FileStream writer = new FileStream(localFilename, FileMode.Create))
                        {
                            int readCount;
                            while ((readCount = reader.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                writer.Write(buffer, 0, readCount);
                            }
                        }
                    }
                    catch
                    {
                        File.Delete(localFilename); // a part file would count as downloaded
                        throw;
                    }
                }
            }
        }
        /// <summary>
        /// Encodes text with Text.GetBytes and sends it with the upload command in binary mode.
        /// </summary>
        public void UploadText(string text, string ftpFilename)
        {
            byte[] data = Text.GetBytes(text);

            FtpWebRequest requestFile = MakeRequest(ftpFilename, WebRequestMethods.Ftp.UploadFile, true);

            // The request stream must be closed before GetResponse, which then waits for the
            // server's completion reply.
            using (Stream dataStream = requestFile.GetRequestStream())
            {
                dataStream.Write(data, 0, data.Length);
            }

            FtpWebResponse response = (FtpWebResponse)requestFile.GetResponse();
            response.Dispose();
        }
        /// <summary>
        /// Copies the local file to the server in buffer-sized chunks. FileShare.ReadWrite lets it
        /// read a file that another process still has open for writing.
        /// </summary>
        public void UploadFile(string localFilename, string ftpFilename)
        {
            byte[] buffer = new byte[BufferSize];

            FtpWebRequest requestFile = MakeRequest(ftpFilename, WebRequestMethods.Ftp.UploadFile, true);

            using (FileStream reader = new FileStream(localFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (Stream writer = requestFile.GetRequestStream())
                {
                    int readCount;
                    while ((readCount = reader.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        writer.Write(buffer, 0, readCount);
                    }
                }
            }

            FtpWebResponse responce = (FtpWebResponse)requestFile.GetResponse();
            responce.Dispose();
        }
        /// <summary>
        /// Resumes an upload by sending only the bytes past the remote size, and returns how many
        /// were sent. For example, with a local file of 1000 bytes and a remote one of 600, the
        /// reader seeks to 600 and sends 400 bytes with the append command, returning 400. Equal
        /// sizes return 0 with no request, and a larger remote file throws. A missing remote file
        /// reads as size 0, so the whole file is appended. Contents are not compared, so the remote
        /// bytes are taken to be a prefix of the local file.
        /// </summary>
        public long AppendFile(string localFilename, string ftpFilename)
        {
            long localSize = Dorranor.Io.Files.FileLength(localFilename);
            long remoteSize = GetFileSize(ftpFilename);
            long totalBytes = 0L;

            if (remoteSize == localSize)
            {
                return 0;
            }
            else if (remoteSize > localSize)
            {
                throw new ApplicationException("FTP Append, FTP File size is greater than local file size:\t" + localFilename + ", " + remoteSize.ToString());
            }

            byte[] buffer = new byte[BufferSize];

            FtpWebRequest requestFile = MakeRequest(ftpFilename, WebRequestMethods.Ftp.AppendFile, true);

            using (FileStream reader = new FileStream(localFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                reader.Seek(remoteSize, SeekOrigin.Begin); //Skip up to the append point

                using (Stream writer = requestFile.GetRequestStream())
                {
                    int readCount;
                    while ((readCount = reader.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        writer.Write(buffer, 0, readCount);
                        totalBytes += readCount;
                    }
                }
            }

            FtpWebResponse responce = (FtpWebResponse)requestFile.GetResponse();
            responce.Dispose();

            return totalBytes;
        }

        /// <summary>
        /// Downloads each remote file whose name is not already in localDirectory and returns how
        /// many were fetched. Matching is by case-sensitive file name only, so a changed file under
        /// an existing name is never fetched again, and no local file is deleted.
        /// </summary>
        public int DownloadDirectory(string ftpDirectory, string localDirectory)
        {
            List<string> ftpFilenames = new List<string>();

            // Path.GetFileName keeps only the last segment, so entries that come back with a path
            // prefix still compare as bare names.
            foreach (string ftpFilename in ListDirectory(ftpDirectory))
            {
                ftpFilenames.Add(Path.GetFileName(ftpFilename));
            }

            List<string> localFilenames = new List<string>();
            foreach (string localFilename in Directory.GetFiles(localDirectory))
            {
                localFilenames.Add(Path.GetFileName(localFilename));
            }

            List<string> downloadFilenames = new List<string>();
            {
                foreach (string ftpFilename in ftpFilenames)
                {
                    if (localFilenames.Contains(ftpFilename) == false)
                    {
                        downloadFilenames.Add(ftpFilename);
                    }
                }
            }

            // These counters feed only the log line: gone counts local files absent on the server,
            // got counts those present on both sides.
            int gone = 0;
            int got = 0;
            foreach (string localFilename in localFilenames)
            {
                if (ftpFilenames.Contains(localFilename) == false)
                {
                    gone++;
                }
                else
                {
                    got++;
                }
            }

            foreach (string filename in downloadFilenames)
            {
                // ftpDirectory must itself be absolute, since MakeRequest rejects paths not
                // starting with '/'.
                string ftpFullFilename = ftpDirectory + "/" + filename;
                string localFullFilename = Path.Combine(localDirectory, filename);

                DownloadFile(ftpFullFilename, localFullFilename);
            }

            Log.Info("FTP, Download Directory:" + Key + ", Ftp:" + ftpFilenames.Count.ToString() + ", Local:" + localFilenames.Count.ToString() + ", Download:" + downloadFilenames.Count.ToString() + ", Gone:" + gone.ToString() + ", Got:" + got.ToString());

            return downloadFilenames.Count;
        }
        /// <summary>
        /// Works like DownloadDirectory in the other direction: uploads local files whose names are
        /// absent from the remote listing, matching by name only, and returns the number uploaded.
        /// Files present on both sides are left untouched.
        /// </summary>
        public int UploadDirectory(string localDirectory, string ftpDirectory)
        {
            List<string> localFilenames = new List<string>();

            foreach (string localFilename in Directory.GetFiles(localDirectory))
            {
                localFilenames.Add(Path.GetFileName(localFilename));
            }

            List<string> ftpFilenames = new List<string>();
            foreach (string ftpFilename in ListDirectory(ftpDirectory))
            {
                ftpFilenames.Add(Path.GetFileName(ftpFilename));
            }

            List<string> uploadFilenames = new List<string>();
            {
                foreach (string localFilename in localFilenames)
                {
                    if (ftpFilenames.Contains(localFilename) == false)
                    {
                        uploadFilenames.Add(localFilename);
                    }
                }
            }

            foreach (string filename in uploadFilenames)
            {
                string localFullFilename = Path.Combine(localDirectory, filename);
                string ftpFullFilename = ftpDirectory + "/" + filename;

                UploadFile(localFullFilename, ftpFullFilename);
            }

            Log.Info("FTP, Upload Directory:" + Key + ", Ftp:" + ftpFilenames.Count.ToString() + ", Local:" + localFilenames.Count.ToString() + ", Upload:" + uploadFilenames.Count.ToString());

            return uploadFilenames.Count;
        }
    }
}
