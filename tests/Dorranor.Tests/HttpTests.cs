/*
 * Tests the Http helpers against a small HttpListener server on localhost, which a fixture starts
 * once for the whole test class. The server answers by path, counts hits per path and makes /busy
 * fail on its first request, so tests can check how often a helper retries. Each counted path is
 * used by one test only, so counts from other tests do not disturb these checks. Besides plain
 * requests, the tests cover looking up status codes from a downloaded list, checking user agents,
 * and reading a posted body from an in-memory System.Web request inside a separate application
 * domain.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using Dorranor.Net;
using Xunit;

namespace Dorranor.Tests
{
    // HttpListener on localhost:8790 for the Http tests; also serves the status-codes file named in App.config.
    public class HttpServer : IDisposable
    {
        public const string Url = "http://localhost:8790/";
        /// <summary>
        /// Counts are shared by all tests in the class, because the fixture lives as long as the
        /// class does.
        /// </summary>
        public readonly ConcurrentDictionary<string, int> Hits = new ConcurrentDictionary<string, int>();
        readonly HttpListener listener = new HttpListener();

        public HttpServer()
        {
            // The prefix must be registered before Start.
            listener.Prefixes.Add(Url);
            listener.Start();
            // A background thread does not keep the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            // Close in Dispose makes the waiting GetContext throw, which ends this loop.
            try
            {
                while (true)
                {
                    // GetContext waits for the next request; each request is handled on the thread
                    // pool so that a slow echo does not hold up others.
                    HttpListenerContext c = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Answer(c));
                }
            }
            catch (Exception)
            {
                // closed
            }
        }

        void Answer(HttpListenerContext c)
        {
            string path = c.Request.Url.AbsolutePath, type = "text/plain";
            // AddOrUpdate returns the count including this request, so the first hit on a path
            // sees 1.
            int hits = Hits.AddOrUpdate(path, 1, (p, n) => n + 1);
            byte[] body = Encoding.UTF8.GetBytes("hello");
            HttpListenerResponse response = c.Response;

            // Each path sends "hello" as text/plain unless a branch below changes that.
            if (path == "/redirect") response.Redirect(Url + "text");
            else if (path == "/bin") { type = "application/octet-stream"; body = new byte[] { 0, 1, 2, 255 }; }
            else if (path == "/echo")
            {
                // The echo returns the request's own body and content type, and reports the
                // Transfer-Encoding it received in a response header so a test can see whether a
                // post was chunked.
                type = c.Request.ContentType ?? type;
                MemoryStream ms = new MemoryStream();
                c.Request.InputStream.CopyTo(ms);
                body = ms.ToArray();
                response.AddHeader("X-Transfer-Encoding", c.Request.Headers["Transfer-Encoding"]);
            }
            else if (path == "/down" || path == "/busy" && hits == 1) response.StatusCode = 503; // /busy: only the first time
            else if (path == "/http-status-codes.txt")
                body = Encoding.UTF8.GetBytes("HTTP Status Codes\n\n   Value    Description   Reference\n   1xx: Informational - Request received, continuing process\n   101   Switching Protocols [RFC9110, Section 15.2.2]\n   102-199 Unassigned\n   4xx: Client Error - The request contains bad syntax\n   404   Not Found  [RFC9110, Section 15.5.5]\n");
            else if (path != "/text" && path != "/busy") response.StatusCode = 404;
            response.ContentType = type;
            response.OutputStream.Write(body, 0, body.Length);
            // Close sends the response.
            response.Close();
        }

        public void Dispose()
        {
            // Stops the listener, and the serving thread then leaves its loop.
            listener.Close();
        }
    }

    public class HttpTests : IClassFixture<HttpServer>
    {
        const string Url = HttpServer.Url;
        readonly HttpServer server;
        /// <summary>
        /// This folder is shared by all the tests, so each test gives its files distinct names.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dorranor-http")).FullName;

        public HttpTests(HttpServer server)
        {
            this.server = server;
        }

        // A System.Web request whose body is carried by the worker request, as a host would hand it over.
        class BodyRequest : SimpleWorkerRequest
        {
            /// <summary>
            /// Returned as the preloaded entity body, so the HttpRequest can read it without a real
            /// connection.
            /// </summary>
            readonly byte[] body;
            /// <summary>
            /// Uses app path "/", the temp folder as the physical directory, page "post" and no
            /// query, and discards the output.
            /// </summary>
            public BodyRequest(byte[] body) : base("/", Path.GetTempPath(), "post", "", TextWriter.Null) { this.body = body; }
            public override byte[] GetPreloadedEntityBody() { return body; }
            /// <summary>
            /// The HttpContext built over this worker request exposes an HttpRequest whose input
            /// comes from the preloaded body.
            /// </summary>
            public static HttpRequest Make(byte[] body) { return new HttpContext(new BodyRequest(body)).Request; }
        }

        [Fact]
        public void WebDestinationFollowsRedirects()
        {
            // WebDestination returns the URL reached after following redirects, here /text.
            Assert.Equal(Url + "text", Http.WebDestination(Url + "redirect"));
        }

        [Fact]
        public void PostsReachTheServerWholeAndChunked()
        {
            // The ü checks that non-ASCII text survives the round trip through the echo.
            Http.WebResponseInfo text = Http.PostText(Url + "echo", "posted ü");
            Assert.Equal("posted ü", text.Text);
            // PostText sends its body with chunked transfer encoding, as the echoed header shows.
            Assert.Contains(text.Headers, h => h[0] == "X-Transfer-Encoding" && h[1] == "chunked");

            string file = Path.Combine(dir, "post.bin");
            // 100000 bytes, repeating 0 through 255.
            byte[] data = Enumerable.Range(0, 100000).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(file, data);
            Assert.Equal(data, Http.PostFile(Url + "echo", file).Data);

            // The content type passed here is echoed back, so the response is read as text; the
            // fourth argument is null.
            Http.WebResponseInfo xml = Http.PostStream(Url + "echo", new MemoryStream(Encoding.UTF8.GetBytes("<a/>")), "text/xml", null);
            Assert.Equal("<a/>", xml.Text);
            // ContentLength is the byte count of "<a/>".
            Assert.Equal(4, xml.ContentLength);
        }

        [Fact]
        public void GetsTextForTextAndBytesOtherwise()
        {
            Http.WebResponseInfo text = Http.Get(Url + "text");
            Assert.Equal("hello", text.Text);
            // A text content type fills Text and leaves Data null; other content types fill Data
            // instead.
            Assert.Null(text.Data);
            Http.WebResponseInfo bin = Http.Get(Url + "bin");
            Assert.Equal(new byte[] { 0, 1, 2, 255 }, bin.Data);
            Assert.Equal("application/octet-stream", bin.ContentType);
            Assert.Equal("hello", Http.GetText(Url + "text"));
            // Decoding as ASCII turns byte 255 into '?'.
            Assert.Equal("\0\u0001\u0002?", Http.GetText(Url + "bin", Encoding.ASCII));

            MemoryStream ms = new MemoryStream();
            Http.GetStream(Url + "bin", ms);
            Assert.Equal(new byte[] { 0, 1, 2, 255 }, ms.ToArray());
            string file = Path.Combine(dir, "get.bin");
            Http.GetDataFile(Url + "bin", file);
            Assert.Equal(new byte[] { 0, 1, 2, 255 }, File.ReadAllBytes(file));
        }

        [Fact]
        public void FailuresOtherThan503AreThrownAtOnceAndGetDataFileDeletesItsFile()
        {
            string file = Path.Combine(dir, "missing.bin");
            // The 404 comes out as a WebException with the response attached.
            WebException ex = Assert.Throws<WebException>(() => Http.GetDataFile(Url + "missing", file));
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)ex.Response).StatusCode);
            // GetDataFile removes its target file when the request fails.
            Assert.False(File.Exists(file));
            // One hit, so there was no retry after the 404.
            Assert.Equal(1, server.Hits["/missing"]);

            // With the third argument true, even the 503 from /down is requested only once.
            Assert.Throws<WebException>(() => Http.GetStream(Url + "down", new MemoryStream(), true));
            Assert.Equal(1, server.Hits["/down"]);
        }

        [Fact]
        public void A503IsTriedAgain()
        {
            // The first request gets 503 and the second one gets "hello".
            Assert.Equal("hello", Http.GetText(Url + "busy"));
            Assert.Equal(2, server.Hits["/busy"]);
        }

        [Fact]
        public void StatusCodeDownloadsTheListOnceAndStatusCodesReadsIt()
        {
            // Deleting the cached list makes StatusCode fetch it again from the URL configured for
            // this server.
            string file = Path.Combine(Config.ProgramData, "Data", "HttpStatusCodes.txt");
            File.Delete(file);
            // The result joins the class heading's name with the code's description, giving
            // "Client Error" and "Not Found" for 404.
            Assert.Equal("Client Error:Not Found", Http.StatusCode(404));
            // A code that is not in the list gives an empty string.
            Assert.Equal("", Http.StatusCode(500));

            // Columns are the code, "class:description" and the reference; the 102-199 range line
            // does not become a row, so only 101 and 404 appear.
            Assert.Equal(new object[] { 101, "Informational:Switching Protocols", "[RFC9110, Section 15.2.2]" }, Http.StatusCodes().Rows[0].ItemArray);
            Assert.Equal(2, Http.StatusCodes().Rows.Count);
            // Only one download across all these calls: later calls read the saved file.
            Assert.Equal(1, server.Hits["/http-status-codes.txt"]);
        }

        [Fact]
        public void IsUserAgentRealChecksTheMozillaForm()
        {
            // Only this Firefox form passes; the compatible bot form, a non-Mozilla prefix, a
            // non-numeric version and a parenthesis with a single token all fail.
            Assert.True(Http.IsUserAgentReal("Mozilla/5.0 (X11; Linux x86_64; rv:128.0) Gecko/20100101 Firefox/128.0"));
            Assert.False(Http.IsUserAgentReal("Mozilla/5.0 (compatible; Bot/2.1; +http://www.example.com/bot.html)"));
            Assert.False(Http.IsUserAgentReal("Opera/9.80 (X11; Linux x86_64; U; en) Presto/2.12.388 Version/12.16"));
            Assert.False(Http.IsUserAgentReal("Mozilla/x.y (X11; Linux x86_64; rv:128.0) Gecko/20100101 Firefox/128.0"));
            Assert.False(Http.IsUserAgentReal("Mozilla/5.0 (X11)"));
        }

        [Fact]
        public void PostedTextAndDataReadTheRequestBody()
        {
            // System.Web puts its own configuration in place of the process's: run it in an application domain of its own.
            AppDomain web = AppDomain.CreateDomain("web", null, AppDomain.CurrentDomain.SetupInformation);
            // AppDomain data carries the file path in and the results out, because Posted runs
            // inside the other domain.
            web.SetData("file", Path.Combine(dir, "posted.bin"));
            // DoCallBack runs the static Posted inside the web domain.
            web.DoCallBack(Posted);
            Assert.Equal("body ü", web.GetData("text"));
            Assert.Equal(Encoding.UTF8.GetBytes("body ü"), (byte[])web.GetData("data"));
            Assert.Equal("body ü", File.ReadAllText(Path.Combine(dir, "posted.bin")));
            // Unloading the domain discards the System.Web state that was set up in it.
            AppDomain.Unload(web);
        }

        static void Posted()
        {
            AppDomain domain = AppDomain.CurrentDomain;
            byte[] body = Encoding.UTF8.GetBytes("body ü");
            // Each helper call gets its own request, built from the same bytes.
            domain.SetData("text", Http.PostedText(BodyRequest.Make(body), Encoding.UTF8));
            domain.SetData("data", Http.PostedData(BodyRequest.Make(body)));
            // The overload that takes a path writes the body to that file, which the outer domain
            // then reads.
            Http.PostedData(BodyRequest.Make(body), (string)domain.GetData("file"));
        }
    }
}
