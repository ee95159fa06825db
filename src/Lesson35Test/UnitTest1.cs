/*
 * Tests a WebServer on port 8192 under /lesson/ that routes each request by its first path segment
 * to a registered service. With no matching service, or after a service is removed, the server
 * answers 404. An HtmlViewer over the temp directory lists its files as links. A page request
 * through it is expected to open a full-screen Internet Explorer window showing that page, and a
 * listing request to close it. Every test builds its own server on the same prefix and disposes it
 * before finishing, directly or in the cleanup method.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Lesson35;

namespace Lesson35Test
{
    [TestClass]
    public class UnitTest1
    {
        /// <summary>
        /// The "+" host makes HttpListener accept any host name on this port, which is why the
        /// clients can connect through 127.0.0.1.
        /// </summary>
        const string serverUri = "http://+:8192/lesson/";
        /// <summary>
        /// The path the service is expected to receive is the request URL minus the server prefix:
        /// .../lesson/test/OK gives "test/OK", which still includes the service name.
        /// </summary>
        const string ExpectedFragment = "test/OK";
        /// <summary>
        /// WebClient reports a 4xx reply as a WebException with status ProtocolError, so the status
        /// code is read from the attached HttpWebResponse, which is disposed here.
        /// </summary>
        void CheckNotFound(WebException e)
        {
            Assert.AreEqual(WebExceptionStatus.ProtocolError, e.Status);
            using (HttpWebResponse r = e.Response as HttpWebResponse)
            {
                Assert.AreEqual(HttpStatusCode.NotFound, r.StatusCode);
            }
        }
        [TestMethod]
        public void TestNotFound()
        {
            // No service is registered, so the request has nothing to route to and should get 404.
            using (WebServer server = new WebServer(serverUri))
            {
                using (WebClient client = new WebClient())
                {
                    try
                    {
                        client.DownloadString("http://127.0.0.1:8192/lesson/test/OK");
                        // This line is reached only if the download succeeded.
                        // AssertFailedException is not a WebException, so it passes through the
                        // catch below.
                        Assert.Fail("return OK");
                    }
                    catch (WebException e)
                    {
                        CheckNotFound(e);
                    }
                }
            }
        }
        /// <summary>
        /// Records the path it was given and replies 200 with the text "OK". The tests compare that
        /// path and body with the expected values.
        /// </summary>
        private class TestService : IService
        {
            internal string Path
            {
                get;
                set;
            }
            public void service(string path, HttpListenerRequest request, HttpListenerResponse response)
            {
                Path = path;
                response.StatusCode = 200;
                response.ContentType = "text/plain";
                // Disposing the writer closes the response's output stream, which sends the body
                // and lets the client's DownloadString return.
                using(StreamWriter sw = new StreamWriter(response.OutputStream))
                {
                    sw.Write("OK");
                    sw.Flush();
                }
            }
        }
        [TestMethod]
        public void TestOK()
        {
            TestService service = new TestService();
            using(WebServer server = new WebServer(serverUri))
            {
                server.AddService("test", service);
                using (WebClient client = new WebClient())
                {
                    string response = client.DownloadString("http://127.0.0.1:8192/lesson/test/OK");
                    // Path is set before the body is written, so it is already assigned once
                    // DownloadString has returned.
                    Assert.AreEqual(ExpectedFragment, service.Path);
                    Assert.AreEqual("OK", response);
                }
            }
        }
        [TestMethod]
        public void TestRemoveService()
        {
            using (WebServer server = new WebServer(serverUri))
            {
                server.AddService("test", new TestService());
                using(WebClient client = new WebClient())
                {
                    Assert.AreEqual("OK", client.DownloadString("http://127.0.0.1:8192/lesson/test/OK"));
                    // The same client and URL are used again; once the service is removed, the
                    // request must fail with 404.
                    server.RemoveService("test");
                    try
                    {
                        client.DownloadString("http://127.0.0.1:8192/lesson/test/OK");
                        Assert.Fail("return OK");
                    }
                    catch(WebException e)
                    {
                        CheckNotFound(e);

                    }
                }
            }
        }
    }
    [TestClass]
    public class HtmlViewTest
    {
        const string ServerPrefix = "http://127.0.0.1:8192/lesson/";
        const string AppPrefix = "testhtml";
        const int HtmlCount = 2;
        const string FileNameTemplate = "testhtml{0}.html"; 

        private WebServer server;    

        /// <summary>
        /// Walks every shell window and returns the first Internet Explorer window in full-screen
        /// mode, or null if there is none. Full-screen mode is how the viewer's window is told
        /// apart from the others.
        /// </summary>
        SHDocVw.InternetExplorer GetInternetExplorer()
        {
            SHDocVw.ShellWindows shellWindows = new SHDocVw.ShellWindows();
            foreach (object obj in shellWindows)
            {
                if (obj is SHDocVw.InternetExplorer)
                {
                    SHDocVw.InternetExplorer ie = (SHDocVw.InternetExplorer)obj;
                    // fullscreenプロパティがtrueのものを検索
                    if (ie.FullScreen == true)
                    {
                        return ie;
                    }
                }
            }
            return null;
        }
        [TestInitialize]
        public void Setup()
        {
            // Closes a full-screen window left over from an earlier run, so the IsNull check at
            // the start of TestNavigate can hold.
            SHDocVw.InternetExplorer ie = GetInternetExplorer();
            if (ie != null)
            {
                ie.Quit();
            }
            for (int i = 0; i < HtmlCount; i++)
            {
                // Creates testhtml0.html and testhtml1.html in the temp directory, each with its
                // index as both title and body. TestNavigate checks those titles.
                FileInfo testFile = new FileInfo(Path.Combine(Path.GetTempPath(), String.Format(FileNameTemplate, i)));
                using (StreamWriter sw = testFile.CreateText())
                {
                    sw.Write("<html><head><title>" + i + "</title></head>");
                    sw.Write("<body>" + i + "</body></html>");
                }        
            }
            this.server = new WebServer("http://+:8192/lesson/");
            // Requests under "testhtml" are served from the temp directory, the same place the
            // files above are written.
            this.server.AddService(AppPrefix, new HtmlViewer(Path.GetTempPath()));
        }
        [TestCleanup]
        public void Teardown()
        {
            // The server is disposed before the files are deleted.
            server.Dispose();
            for (int i = 0; i < HtmlCount; i++)
            {
                File.Delete(Path.Combine(Path.GetTempPath(), String.Format(FileNameTemplate, i)));
            }
        }
        [TestMethod]
        public void TestHtmlWithoutSeparator()
        {
            using (WebClient client = new WebClient())
            {
                // Without a trailing slash, relative links resolve one level up, so each expected
                // href carries the "testhtml/" prefix, for example testhtml/testhtml0.html.
                string html = client.DownloadString("http://127.0.0.1:8192/lesson/testhtml");
                for (int i = 0; i < HtmlCount; i++)
                {
                    Assert.IsTrue(html.IndexOf("<a href=\"testhtml/" + String.Format(FileNameTemplate, i) + "\">") >= 0);
                }
                Assert.IsTrue(html.IndexOf("<a href=\"testhtml/\"") >= 0);
            }
        }
        [TestMethod]
        public void TestHtmlWithSeparator()
        {
            using (WebClient client = new WebClient())
            {
                // With a trailing slash, the expected hrefs are bare file names, and the self link
                // is an empty href.
                string html = client.DownloadString("http://127.0.0.1:8192/lesson/testhtml/");
                for (int i = 0; i < HtmlCount; i++)
                {
                    Assert.IsTrue(html.IndexOf("<a href=\"" + String.Format(FileNameTemplate, i) + "\">") >= 0);
                }
                Assert.IsTrue(html.IndexOf("<a href=\"\"") >= 0);
            }
        }
        [TestMethod]
        public void TestMissingPage()
        {
            using (WebClient client = new WebClient())
            {
                try
                {
                    client.DownloadString("http://127.0.0.1:8192/lesson/testhtml/missing.html");
                    Assert.Fail("return OK");
                }
                catch (WebException e)
                {
                    // A missing file under a registered service should also give 404.
                    Assert.AreEqual(HttpStatusCode.NotFound, ((HttpWebResponse)e.Response).StatusCode);
                }
            }
        }
        /// <summary>
        /// Checks the condition first and then every 100 ms, failing once more than timeout
        /// milliseconds of wall-clock time have passed. A condition that is already true returns
        /// without sleeping.
        /// </summary>
        void WaitTillTimeout(Func<bool> condition, int timeout) {
            DateTime start = DateTime.Now;
            while (!condition())
            {
                if (DateTime.Now - start > TimeSpan.FromMilliseconds(timeout))
                {
                    Assert.Fail("timeout");
                }
                //	タイムアウト前の100ミリ秒間隔でのループ
                Thread.Sleep(100);
            }
        }
        [TestMethod]
        public void TestNavigate() 
        {
            using (WebClient client = new WebClient())
            {
                // No full-screen window may exist before the first page request, otherwise the
                // search below could find a stale one.
                Assert.IsNull(GetInternetExplorer());
                client.DownloadString("http://127.0.0.1:8192/lesson/testhtml/testhtml0.html");
                SHDocVw.InternetExplorer ie = null;
                // The lambda assigns the captured ie, so the later waits and title checks use the
                // window found here.
                WaitTillTimeout(() => {
                    ie = GetInternetExplorer();
                    return ie != null;
                }, 3000);
                // Waits up to one second for the page to finish loading before its Title is read.
                WaitTillTimeout(() => ie.ReadyState == SHDocVw.tagREADYSTATE.READYSTATE_COMPLETE, 1000);
                Assert.AreEqual("0", ie.Document.Title);
                // The second request reuses the same full-screen window, so the wait and title
                // check run against the ie already found rather than a new search. Its ready state
                // still reads complete for the first page until the new navigation starts, so the
                // wait also waits for the second page's title.
                client.DownloadString("http://127.0.0.1:8192/lesson/testhtml/testhtml1.html");
                WaitTillTimeout(() => ie.ReadyState == SHDocVw.tagREADYSTATE.READYSTATE_COMPLETE && ie.Document.Title == "1", 1000);
                Assert.AreEqual("1", ie.Document.Title);

                // After the listing request, the full-screen window is expected to close within
                // three seconds.
                ie = null;
                client.DownloadString("http://127.0.0.1:8192/lesson/testhtml");
                WaitTillTimeout(() => {
                    ie = GetInternetExplorer();
                    return ie == null;
            }, 3000);
            }
        }
    }
}
