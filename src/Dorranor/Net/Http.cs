/*
 * Static HTTP client helpers. The GetText, Get, GetStream, GetDataFile, PostText, PostFile and
 * PostStream overloads fill in defaults and pack their arguments into a WebRequestInfo.
 * WebOperation runs that request with retries for unavailability and network errors, and
 * WebOperationRaw performs it as a single HttpWebRequest. The response comes back in a
 * WebResponseInfo: as Text for xml or text content types, as Data for other types, or copied into
 * a caller-supplied stream. Other helpers read the body of an incoming ASP.NET request, look up
 * HTTP status descriptions from a table cached in memory and on disk, and apply a rough shape test
 * to user-agent strings.
 */
using Dorranor.Data;
using Dorranor.Io;
using System;
using System.Data;
using System.Net;
using System.Text;
using System.ServiceProcess;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Data.OleDb;
using System.Threading;

namespace Dorranor.Net
{
    public class Http
    {
        /// <summary>
        /// One hour in milliseconds (3,600,000), applied to every POST; GETs leave Timeout at 0 and
        /// so keep the HttpWebRequest default.
        /// </summary>
        public const int PostTimeout = 1000 * 60 * 60;

        public static string WebDestination(string url)
        {
            return WebDestination(url, null);
        }
        /// <summary>
        /// Lets HttpWebRequest follow redirects as it does by default and returns the final
        /// ResponseUri without reading the body. A null userAgent leaves that header unset.
        /// </summary>
        public static string WebDestination(string url, string userAgent)
        {
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);

            request.UserAgent = userAgent;

            using (WebResponse response = request.GetResponse())
            {
                return response.ResponseUri.ToString();
            }
        }
        public static WebResponseInfo PostText(string address, string text)
        {
            return PostText(address, text, Encoding.Default);
        }
        /// <summary>
        /// The same encoding turns text into body bytes and later decodes a text response; the
        /// shorter overload passes Encoding.Default.
        /// </summary>
        public static WebResponseInfo PostText(string address, string text, Encoding encoding)
        {
            using (MemoryStream ms = new MemoryStream(encoding.GetBytes(text)))
            {
                return PostStream(address, ms, null, null, null, null, null, encoding, false);
            }
        }
        public static WebResponseInfo PostText(string address, string text, string contentType, string[][] headers, NetworkCredential credential, string referer, string userAgent, Encoding encoding)
        {
            using (MemoryStream ms = new MemoryStream(encoding.GetBytes(text)))
            {
                return PostStream(address, ms, contentType, headers, credential, referer, userAgent, encoding, false);
            }
        }
        public static WebResponseInfo PostFile(string address, string filename)
        {
            return PostFile(address, filename, "application/octet-stream", null, null, null, null, Encoding.Default);
        }
        /// <summary>
        /// Opens an existing file, since FileMode.Open throws if it is missing, and posts its
        /// content as the body. The stream must stay seekable because retries rewind it.
        /// </summary>
        public static WebResponseInfo PostFile(string address, string filename, string contentType, string[][] headers, NetworkCredential credential, string referer, string userAgent, Encoding responseTextEncoding)
        {
            using (FileStream fs = new FileStream(filename, FileMode.Open))
            {
                return PostStream(address, fs, contentType, headers, credential, referer, userAgent, responseTextEncoding, false);
            }
        }
        public static WebResponseInfo PostStream(string address, Stream stream, string contentType, string[][] headers)
        {
            return PostStream(address, stream, contentType, headers, null, null, null, Encoding.Default, false);
        }
        /// <summary>
        /// All POST overloads end here. The request carries PostTimeout and, unless dontRetry is
        /// true, goes through the retry loop, which rewinds stream to position 0 on each retry, so
        /// the stream must support seeking.
        /// </summary>
        public static WebResponseInfo PostStream(string address, Stream stream, string contentType, string[][] headers, NetworkCredential credential, string referer, string userAgent, Encoding responseTextEncoding, bool dontRetry)
        {
            return WebOperation(new WebRequestInfo()
            {
                Address = address,
                Method = "POST",
                PostStream = stream,
                ContentType = contentType,
                Headers = headers,
                Credential = credential,
                Timeout = PostTimeout,
                Referer = referer,
                UserAgent = userAgent,
                ResponseTextEncoding = responseTextEncoding,
                DontRetry = dontRetry,
            });
        }
        public static WebResponseInfo GetDataFile(string address, string filename)
        {
            return GetDataFile(address, filename, null, null, null, null, false);
        }
        public static WebResponseInfo GetDataFile(string address, string filename, string[][] headers, NetworkCredential credential, string referer, string userAgent)
        {
            return GetDataFile(address, filename, headers, credential, referer, userAgent, false);
        }
        /// <summary>
        /// Saves the body to filename, creating or truncating it. On any failure, the catch runs
        /// after the using block has closed the file, so File.Delete can remove the partial file
        /// before the exception is rethrown.
        /// </summary>
        public static WebResponseInfo GetDataFile(string address, string filename, string[][] headers, NetworkCredential credential, string referer, string userAgent, bool dontRetry)
        {
            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Create))
                {
                    return GetStream(address, fs, headers, credential, referer, userAgent, dontRetry);
                }
            }
            catch
            {
                File.Delete(filename);
                throw;
            }
        }
        public static string GetText(string address)
        {
            return GetText(address, null, null, null, null, Encoding.Default, false);
        }
        public static string GetText(string address, Encoding responseTextEncoding)
        {
            return GetText(address, null, null, null, null, responseTextEncoding, false);
        }
        public static string GetText(string address, string[][] headers, NetworkCredential credential, string referer, string userAgent)
        {
            return GetText(address, headers, credential, referer, userAgent, Encoding.Default, false);
        }
        /// <summary>
        /// Returns Text as is when WebOperationRaw classed the content as text. Otherwise the bytes
        /// are decoded with the same encoding, so a binary body comes back as a decoded string
        /// instead of failing. Returns null only when neither field was set.
        /// </summary>
        public static string GetText(string address, string[][] headers, NetworkCredential credential, string referer, string userAgent, Encoding responseTextEncoding, bool dontRetry)
        {
            WebResponseInfo result = Get(address, headers, credential, referer, userAgent, responseTextEncoding, dontRetry);

            if (result.Text != null)
            {
                return result.Text;
            }
            else if (result.Data != null)
            {
                return Text.GetString(result.Data, responseTextEncoding);
            }

            return null;
        }
        public static WebResponseInfo Get(string address)
        {
            return Get(address, null, null, null, null, Encoding.Default, false);
        }
        /// <summary>
        /// Builds a GET with Timeout 0, so the default timeout applies, and returns the body in
        /// Text or Data.
        /// </summary>
        public static WebResponseInfo Get(string address, string[][] headers, NetworkCredential credential, string referer, string userAgent, Encoding responseTextEncoding, bool dontRetry)
        {
            return WebOperation(new WebRequestInfo()
            {
                Address = address,
                Method = "GET",
                Headers = headers,
                Credential = credential,
                Referer = referer,
                UserAgent = userAgent,
                ResponseTextEncoding = responseTextEncoding,
                DontRetry = dontRetry,
            });
        }
        public static WebResponseInfo GetStream(string address, Stream stream)
        {
            return GetStream(address, stream, null, null, null, null, false);
        }
        public static WebResponseInfo GetStream(string address, Stream stream, bool dontRetry)
        {
            return GetStream(address, stream, null, null, null, null, dontRetry);
        }
        public static WebResponseInfo GetStream(string address, Stream stream, string[][] headers)
        {
            return GetStream(address, stream, headers, null, null, null, false);
        }
        public static WebResponseInfo GetStream(string address, Stream stream, string[][] headers, bool dontRetry)
        {
            return GetStream(address, stream, headers, null, null, null, dontRetry);
        }
        public static WebResponseInfo GetStream(string address, Stream stream, string[][] headers, NetworkCredential credential)
        {
            return GetStream(address, stream, headers, credential, null, null, false);
        }
        public static WebResponseInfo GetStream(string address, Stream stream, string[][] headers, NetworkCredential credential, bool dontRetry)
        {
            return GetStream(address, stream, headers, credential, null, null, dontRetry);
        }
        /// <summary>
        /// All GetStream overloads end here. The body is copied into stream instead of being kept,
        /// so the returned WebResponseInfo holds only the content type and headers, with
        /// ContentLength 0.
        /// </summary>
        public static WebResponseInfo GetStream(string address, Stream stream, string[][] headers, NetworkCredential credential, string referer, string userAgent, bool dontRetry)
        {
            return WebOperation(new WebRequestInfo()
            {
                Address = address,
                Method = "GET",
                GetStream = stream,
                Headers = headers,
                Credential = credential,
                Referer = referer,
                UserAgent = userAgent,
                DontRetry = dontRetry,
            });
        }

        /// <summary>
        /// Runs the request up to four times with an eight-second pause before each retry, at most
        /// three pauses totalling 24 seconds; DontRetry makes it a single direct attempt. Retries
        /// happen only for 503 Service Unavailable, for a WebException wrapping a SocketException
        /// or IOException, and for an IOException wrapping a SocketException. Any other error is
        /// logged and rethrown at once. When all four attempts fail, the last error is wrapped in
        /// an ApplicationException naming the method and address.
        /// </summary>
        public static WebResponseInfo WebOperation(WebRequestInfo requestInfo)
        {
            if (requestInfo.DontRetry == true)
            {
                return WebOperationRaw(requestInfo);
            }

            int maxAttempts = 4;
            int sleepTime = 1000 * 8;
            Exception ex = null;
            string description = requestInfo.Method + ":" + requestInfo.Address;

            for (int attempt = 0; attempt < maxAttempts; attempt++)
            {
                if (attempt != 0)
                {
                    Thread.Sleep(sleepTime);
                }

                // Rewinding is needed because the failed attempt already read the post stream or
                // wrote part of the body into the get stream; a non-seekable stream throws here on
                // the second attempt.
                if (requestInfo.GetStream != null)
                {
                    if (attempt > 0)
                    {
                        requestInfo.GetStream.Position = 0; //because of previous attempt
                    }
                }
                if (requestInfo.PostStream != null)
                {
                    if (attempt > 0)
                    {
                        requestInfo.PostStream.Position = 0; //because of previous attempt
                    }
                }

                try
                {
                    return WebOperationRaw(requestInfo);
                }
                catch (Exception wex)
                {
                    ex = wex;

                    // Timeout
                    if (wex is WebException)
                    {
                        WebException webException = (WebException)wex;

                        // OK stands for "no HTTP status", meaning no response came back, so such
                        // errors skip the 503 match and go on to the inner-exception checks.
                        HttpStatusCode statusCode = HttpStatusCode.OK; //bit of a HACK

                        if (webException.Response != null)
                        {
                            // Error statuses from the server arrive as a WebException whose
                            // Response carries the status code.
                            statusCode = ((HttpWebResponse)webException.Response).StatusCode;
                        }

                        if (statusCode == HttpStatusCode.ServiceUnavailable)
                        {
                            Log.Warning("HTTP, Attempt Failed WebException (" + attempt.ToString() + "): " + description, wex); //log and give one more try
                            continue;
                        }
                        else if (webException.InnerException != null) //nested excptions
                        {
                            //The operation has timed out
                            if (webException.InnerException is System.Net.Sockets.SocketException || webException.InnerException is IOException)
                            {
                                Log.Warning("HTTP, Attempt Failed WebException (" + attempt.ToString() + "): " + description, wex); //log and give one more try
                                continue;
                            }
                        }
                    }
                    // Connection reset ?
                    else if (wex is IOException && wex.InnerException != null && wex.InnerException is System.Net.Sockets.SocketException)
                    {
                        Log.Warning("HTTP, Attempt Failed IOException (" + attempt.ToString() + "): " + description, wex);
                        continue;
                    }

                    Log.Error("HTTP Error: " + description, wex);
                    throw wex;
                }
            }

            // ex is assigned in every catch before a continue, so it is null only if the loop
            // never ran.
            if (ex == null)
            {
                ex = new ApplicationException("Unknown Error");
            }

            throw new ApplicationException("HTTP, Failed all attempts: " + description + ", " + ex.Message, ex);
        }
        /// <summary>
        /// Performs exactly one request with no retry. GetResponse throws WebException for error
        /// statuses and network failures, which WebOperation then classifies.
        /// </summary>
        public static WebResponseInfo WebOperationRaw(WebRequestInfo requestInfo)
        {
            WebServices.SetServerCertificateValidation();

            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(requestInfo.Address);

            request.Method = requestInfo.Method;
            request.ContentType = requestInfo.ContentType;
            AddHeaders(request, requestInfo.Headers);
            request.Credentials = requestInfo.Credential;
            // A Timeout of 0 or less keeps the HttpWebRequest default instead of causing an
            // immediate timeout.
            if (requestInfo.Timeout > 0)
            {
                request.Timeout = requestInfo.Timeout;
            }
            request.UserAgent = requestInfo.UserAgent;
            request.Referer = requestInfo.Referer;

            if (requestInfo.PostStream != null)
            {
                // With buffering off and chunked transfer on, the body is streamed from PostStream
                // as it is read, so it need not be held in memory or have a known length.
                // ContentType stays whatever the caller gave, possibly null.
                request.AllowWriteStreamBuffering = false;
                request.SendChunked = true;

                using (Stream requestStream = request.GetRequestStream())
                {
                    requestInfo.PostStream.CopyTo(requestStream);
                }
            }

            using (WebResponse response = request.GetResponse())
            {
                WebResponseInfo responseInfo = new WebResponseInfo();

                responseInfo.ContentType = response.ContentType;

                // Response headers are copied as two-element name/value arrays, the same shape
                // AddHeaders accepts.
                List<string[]> headerList = new List<string[]>();
                foreach (string header in response.Headers)
                {
                    headerList.Add(new string[] { header, response.Headers[header] });
                }
                responseInfo.Headers = headerList.ToArray();

                using (Stream responseStream = response.GetResponseStream())
                {
                    if (requestInfo.GetStream == null)
                    {
                        // Content types containing "xml" or starting with "text" are decoded with
                        // ResponseTextEncoding, and ContentLength then counts characters, not
                        // bytes. For example, "application/json" falls to the byte branch.
                        if (response.ContentType.Contains("xml") || response.ContentType.StartsWith("text"))
                        {
                            responseInfo.Text = Dorranor.Io.Files.ReadAllText(responseStream, requestInfo.ResponseTextEncoding);
                            responseInfo.ContentLength = responseInfo.Text.Length;
                        }
                        else
                        {
                            responseInfo.Data = Dorranor.Io.Files.ReadAllBytes(responseStream);
                            responseInfo.ContentLength = responseInfo.Data.Length;
                        }
                    }
                    else
                    {
                        // With a caller stream, the body is copied from that stream's current
                        // position; Text and Data stay null and ContentLength stays 0.
                        responseStream.CopyTo(requestInfo.GetStream);
                    }

                    return responseInfo;
                }
            }
        }
        /// <summary>
        /// Null arrays, null entries and empty entries are skipped, a one-element entry gets an
        /// empty value, and elements past the second are ignored. WebHeaderCollection rejects
        /// restricted headers such as Content-Type or User-Agent here, so those travel in their own
        /// WebRequestInfo fields.
        /// </summary>
        private static void AddHeaders(HttpWebRequest request, string[][] headers)
        {
            if (headers != null)
            {
                foreach (string[] pair in headers)
                {
                    if (pair != null)
                    {
                        if (pair.Length != 0)
                        {
                            string value = "";
                            if (pair.Length > 1)
                            {
                                value = pair[1];
                            }

                            request.Headers.Add(pair[0], value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Bundles one request for WebOperation. GetStream receives the response body and
        /// PostStream supplies the request body, and either may be null. Timeout is in
        /// milliseconds, with 0 meaning the default.
        /// </summary>
        public class WebRequestInfo
        {
            public string Address;
            public string Method;
            public Stream GetStream;
            public Stream PostStream;
            public string ContentType;
            public string[][] Headers;
            public NetworkCredential Credential;
            public int Timeout;
            public string Referer;
            public string UserAgent;
            /// <summary>
            /// Stays at Encoding.Default for the GetStream overloads, which never set it.
            /// </summary>
            public Encoding ResponseTextEncoding = Encoding.Default;
            public bool DontRetry;
        }

        /// <summary>
        /// When no caller stream was given, exactly one of Text or Data is filled. ContentLength is
        /// the character count for Text and the byte count for Data.
        /// </summary>
        public class WebResponseInfo
        {
            public long ContentLength;
            public string ContentType;
            public byte[] Data;
            public string Text;
            public string[][] Headers;
        }

        public static string PostedText(System.Web.HttpRequest request)
        {
            return PostedText(request, Encoding.Default);
        }
        /// <summary>
        /// Reads the rest of the incoming body as text, with the reader also checking for a byte
        /// order mark. Disposing the reader closes request.InputStream, so the body can be read
        /// only once this way.
        /// </summary>
        public static string PostedText(System.Web.HttpRequest request, Encoding encoding)
        {
            using (StreamReader reader = new StreamReader(request.InputStream, encoding))
            {
                return reader.ReadToEnd();
            }
        }
        /// <summary>
        /// Copies the body from the stream's current position into a new array; an empty body gives
        /// an empty array.
        /// </summary>
        public static byte[] PostedData(System.Web.HttpRequest request)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                request.InputStream.CopyTo(ms);
                return ms.ToArray();
            }
        }
        /// <summary>
        /// Writes the incoming body to filename, creating or truncating the file.
        /// </summary>
        public static void PostedData(System.Web.HttpRequest request, string filename)
        {
            using (FileStream fs = new FileStream(filename, FileMode.Create))
            {
                request.InputStream.CopyTo(fs);
            }
        }
        /// <summary>
        /// Loads the status table through StatusCodes on first use and keeps it in Caching under a
        /// fixed key; an unknown code returns an empty string. Rows.Find requires a primary key on
        /// the table, and the Code column is declared with type "Int32*" where the table is built.
        /// </summary>
        public static string StatusCode(int statusCode)
        {
            string cacheKey = "Dorranor.Http.StatusCode";

            DataTable table = (DataTable)Caching.Get(cacheKey);

            if (table == null)
            {
                table = StatusCodes();

                Caching.Set(cacheKey, table);
            }

            DataRow row = table.Rows.Find(statusCode);

            if (row == null)
            {
                return "";
            }

            return (string)row["Description"];
        }
        public static DataTable StatusCodes()
        {
            // Config can override the source address. The parsed table is saved under
            // ProgramData/Data, and once that file exists it is read instead, so the source is
            // fetched only while the file is absent.
            string tableUrl = Config.Get("Dorranor.HttpStatusCodesUrl") ?? "http://www.iana.org/assignments/http-status-codes/http-status-codes.txt";
            string tableFilePath = Path.Combine(Config.ProgramData, "Data", "HttpStatusCodes.txt");

            if (File.Exists(tableFilePath))
            {
                return Dorranor.Data.TextTable.ReadFile(tableFilePath);
            }
            else
            {
                string text = Http.GetText(tableUrl, Encoding.UTF8);

                DataTable table = Dorranor.Data.TextTable.ReadText("HttpStatusCodes", new string[] { "Code\tDescription\tRFC", "Int32*\tString\t\tString" });

                //101             Switching Protocols [RFC7231, Section 6.2.2]
                Dictionary<int, string> headings = new Dictionary<int, string>();

                using (StringReader reader = new StringReader(text))
                {
                    string line;

                    while ((line = reader.ReadLine()) != null)
                    {
                        line = line.Trim();

                        // This check also guarantees that indexes 0 to 3 exist for the tests
                        // below.
                        if (line.Length < 7)
                        {
                            continue; //minimum Code + Desc.
                        }

                        // A heading line such as "1xx: Informational - x" keys the class digit 1,
                        // is cut at the first '-', and from index 5 on is trimmed to
                        // "Informational". A heading line must contain a '-', and each class digit
                        // may appear only once, since Dictionary.Add throws on a repeat.
                        if (Char.IsDigit(line[0]) == true && line.Substring(1, 3) == "xx:") //QC the line
                        {
                            int headingCode = Int32.Parse(line.Substring(0, 1));

                            int point = line.IndexOf("-");

                            line = line.Substring(0, point);

                            string headingDescription = line.Substring(5).Trim();

                            headings.Add(headingCode, headingDescription);
                        }
                        else if (Char.IsDigit(line[0]) == true && Char.IsDigit(line[1]) == true && Char.IsDigit(line[2]) == true && line[3] == ' ' && line[line.Length - 1] == ']') //QC the line
                        {
                            // A status line needs three digits and a space, and must end with ']'.
                            // For the sample above, this gives code 101 and class 1. Dropping six
                            // characters leaves the padded description, which is split at '[' into
                            // "Switching Protocols" and "[RFC7231, Section 6.2.2]". The stored
                            // description is the class heading, a colon, then "Switching
                            // Protocols". The heading must have been read earlier, or
                            // headings[...] throws KeyNotFoundException.
                            int headingCode = Int32.Parse(line.Substring(0, 1));
                            int statusCode = Int32.Parse(line.Substring(0, 3));

                            line = line.Substring(6);
                            int point = line.IndexOf("[");

                            string statusDescription = line.Substring(0, point).Trim();
                            string statusRFC = line.Substring(point).Trim();

                            string headingDescription = headings[headingCode];

                            table.Rows.Add(new object[] { statusCode, headingDescription + ":" + statusDescription, statusRFC });
                        }
                    }
                }

                // Creates the Data folder if needed, then writes the file in UTF-8, the encoding
                // the source text was read with.
                Directory.CreateDirectory(Path.GetDirectoryName(tableFilePath));
                Dorranor.Data.TextTable.Write(tableFilePath, table, Encoding.UTF8);

                return table;
            }
        }
        public static bool IsUserAgentReal(string userAgent)
        {
            userAgent = userAgent.Trim();

            if (userAgent.Length < 48 || userAgent.Length > 256)
            {
                //The Firefox longest in world 166 chars, dont want to block someone with a very long UA ?
                return false;
            }

            if (userAgent.StartsWith("Mozilla/") == false)
            {
                return false;
            }

            int spacePos = userAgent.IndexOf(" ");
            if (spacePos == -1)
            {
                return false;
            }

            // For example, "Mozilla/5.0 (...)" gives the first token "Mozilla/5.0", 11 characters
            // long, and the version text "5.0". Only whether that text parses as a float in the
            // current culture matters.
            string mozillaPart = userAgent.Substring(0, spacePos).Trim();

            if (mozillaPart.Length < 9 || mozillaPart.Length > 12)
            {
                return false;
            }

            float version = 0.0F;
            if (float.TryParse(mozillaPart.Substring(8), out version) == false)
            {
                return false;
            }

            string restPart = userAgent.Substring(spacePos + 1).Trim();

            // URLs and '@' signs anywhere in the remainder reject the string, so an agent carrying
            // a contact link or e-mail address fails.
            if (restPart.Contains("http://") == true || restPart.Contains("https://") == true || restPart.Contains("@") == true)
            {
                return false;
            }

            return true;
        }
    }
}
