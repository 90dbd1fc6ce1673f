/*
 * Copies the nginx bundle into the test folder, turns on web server autostart with two PHP
 * threads, and checks that a new nginxHandler starts by itself, serves index.php on port 8000 and
 * writes one upstream server line per PHP thread.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using Xunit;

namespace PelvoRa.Tests
{
    public class nginxTests : testKiosk
    {
        [Fact]
        public void webServerStartsServesPhpAndStops()
        {
            string bundle = Path.GetFullPath(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/nginx"));
            // Using cp makes this test depend on a Unix-like system.
            Process.Start("cp", "-r " + bundle + " " + dir).WaitForExit();
            kioskSettings.setSetting("AutoStartWebServer", "Yes");
            kioskSettings.setSetting("phpThreads", "2");

            nginxHandler server = new nginxHandler();
            try
            {
                Assert.True(server.autoRestart);
                waitFor(() => server.isRunning());
                string page = null;
                waitFor(() =>
                {
                    try { page = new WebClient().DownloadString("http://127.0.0.1:8000/index.php"); } catch (WebException) { }
                    return page != null;
                });
                Assert.StartsWith("PHP ", page);
                // Two phpThreads give ports 9000 and 9001 in nginx.conf.
                Assert.Equal(new[] { "127.0.0.1:9000", "127.0.0.1:9001" },
                    File.ReadAllLines(Path.Combine(dir, "nginx/conf/nginx.conf")).Where(l => l.Contains("server 127")).Select(l => l.Trim().Split(' ')[1]));
            }
            finally
            {
                // stop runs even when an assertion fails, and the wait below allows 30 s for the
                // server to end.
                server.stop();
            }
            waitFor(() => !server.isRunning(), 30000);
        }
    }
}
