/*
 * Runs the app through AppHarness with scripted console messages and checks its output lines.
 * Every module and view manager must answer under its JavaScript name. The window must be held to
 * a minimum size. An exception thrown on the UI thread must be sent as a report to a local HTTP
 * listener, the Sentry endpoint for the run, while later calls still get replies. Environment
 * variables set for a run are cleared right after it, so they do not reach other tests.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Xunit;
using static EVDERIA.Tests.AppHarness;

namespace EVDERIA.Tests
{
    public class AppTests
    {
        [Fact]
        public void EveryModuleAndViewManagerAnswersToItsJavaScriptName()
        {
            var views = new[] { "AxsySignatureCapture", "PullToRefresh", "Map", "CytatroMapView", "CytatroMapMarker", "CytatroMapPolygon", "CytatroMapPolyline", "CytatroMapCallout" };
            // The Select index gives tags 1 to 8, one per view, each created with empty props. The
            // calls use ids 1 to 9, one per module, with arguments that often name nothing that
            // exists, so the test checks only that each name resolves and replies.
            var output = Run(views.Select((view, tag) => (object)new { type = "create", view, tag = tag + 1, props = new { } })
                .Append(Call(1, "ImagePickerManager", "launchImageLibrary", new { }))
                .Append(Call(2, "RNBridgeModule", "getInitialNotification"))
                .Append(Call(3, "RNGeocoder", "geocodeAddress", "nowhere at all"))
                .Append(Call(4, "CytatroRNShare", "open", new { message = "hi" }))
                .Append(Call(5, "RNKeychainManager", "getGenericPasswordForOptions", "no such service"))
                .Append(Call(6, "RNFusedLocation", "getCurrentPosition", new { }))
                .Append(Call(7, "TouchDetection", "IsTouchDevice"))
                .Append(Call(8, "ValvoTor", "configExists"))
                .Append(Call(9, "RNDocumentPicker", "pickDirectory"))
                .ToArray());

            Assert.DoesNotContain(output, line => line["error"] != null);
            // No output line may carry an error, and each of the nine ids must have a reply; a
            // reject counts, as for the unknown keychain service.
            Assert.All(Enumerable.Range(1, 9), id => output.Reply(id));
        }

        [Fact]
        public void TheWindowIsKeptAtLeast800By600()
        {
            // The start size asks for 700 wide, under the 800 minimum, so the first window line
            // must read 800x900. The resize to 1000x500 then comes back as 1000x600, raising only
            // the short side.
            Environment.SetEnvironmentVariable("EVDERIA_WINDOW", "700x900");
            var output = Run(new { type = "input", input = "resize", width = 1000, height = 500 });
            Environment.SetEnvironmentVariable("EVDERIA_WINDOW", null);

            var sizes = output.Where(line => line["window"] is Newtonsoft.Json.Linq.JObject).Select(line => $"{line["window"]["width"]}x{line["window"]["height"]}");
            Assert.Equal(new[] { "800x900", "1000x600" }, sizes);
            // White, in the #AARRGGBB form that Color.ToString gives.
            Assert.Contains(output, line => (string)line["titleBar"]?["BackgroundColor"] == "#FFFFFFFF");
        }

        [Fact]
        public async Task AnExceptionOnTheUIThreadIsReportedAndTheAppGoesOn()
        {
            // Binding to port 0 lets the system pick a free port; the listener is stopped at once
            // only to learn the number, which the HttpListener then takes.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            var address = $"127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}";
            port.Stop();
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://{address}/");
            listener.Start();
            // Started before the run so a report sent during it is not missed.
            var received = Report(listener);
            // The DSN points the app's error reports at the local listener, with project 1.
            Environment.SetEnvironmentVariable("SENTRY_DSN", $"http://key@{address}/1");
            // The missing file is expected to be handled without a report. The Map whose focusOn
            // holds one empty object is expected to raise the KeyNotFoundException. Call 2 comes
            // afterwards to show the app still takes calls.
            var output = Run(Call(1, "Launcher", "launchFile", "/no/such/file.pdf"),
                new { type = "create", view = "Map", tag = 1, props = new { focusOn = new[] { new { } } } }, Call(2, "TouchDetection", "IsTouchDevice"));
            Environment.SetEnvironmentVariable("SENTRY_DSN", null);

            Assert.NotNull(output.Reply(2)["resolve"]);
            // WaitAsync throws TimeoutException if no report arrives within ten seconds, which
            // fails the test.
            var report = await received.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Contains("KeyNotFoundException", report);
            Assert.DoesNotContain("FileNotFoundException", report);
        }

        /// <summary>
        /// The first report that reaches the listener with an exception in it.
        /// </summary>
        private static async Task<string> Report(HttpListener listener)
        {
            while (true)
            {
                var context = await listener.GetContextAsync();
                // Bodies may arrive gzip-compressed, as the Content-Encoding header says; others
                // are read as sent.
                var body = context.Request.Headers["Content-Encoding"] == "gzip" ? new GZipStream(context.Request.InputStream, CompressionMode.Decompress) : context.Request.InputStream;
                var text = await new StreamReader(body).ReadToEndAsync();
                // Each request is answered so the sender is not left waiting; bodies without an
                // "exception" field are skipped and the loop waits for the next.
                context.Response.Close();
                if (text.Contains("\"exception\""))
                {
                    return text;
                }
            }
        }
    }
}
