/*
 * Drives the device modules through AppHarness and checks their replies and output lines: the
 * image picker, the keychain, the file launcher, touch detection, the signature canvas and
 * pull-to-refresh. Each test gets its own empty app-data folder through EVDERIA_APPDATA. The
 * constructor sets that folder and Dispose puts the old one back. xUnit builds a new instance per
 * test, so the two run around every test. Picked files arrive as scripted input messages, and
 * pointer devices as an environment variable.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using Xunit;
using static EVDERIA.Tests.AppHarness;

namespace EVDERIA.Tests
{
    public class DeviceModuleTests : IDisposable
    {
        private readonly string appData = Directory.CreateTempSubdirectory().FullName;
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the folder in use
        /// before this test swaps in its own.
        /// </summary>
        private readonly string sharedAppData = Environment.GetEnvironmentVariable("EVDERIA_APPDATA");

        public DeviceModuleTests()
        {
            Environment.SetEnvironmentVariable("EVDERIA_APPDATA", appData);
        }

        /// <summary>
        /// ValvoTor keeps the config path it first read, so the other tests go on in the shared
        /// folder.
        /// </summary>
        public void Dispose()
        {
            Environment.SetEnvironmentVariable("EVDERIA_APPDATA", sharedAppData);
        }

        [Fact]
        public void ImagePickerCopiesThePickedImageIntoTheCacheAndReportsItsSize()
        {
            // The picked image is written outside the app-data folder, so a URI under LocalCache
            // shows it was copied; 3 by 2 pixels gives sizes to check.
            var picked = Path.Combine(Directory.CreateTempSubdirectory().FullName, "photo.png");
            using (var bitmap = new SKBitmap(3, 2))
            using (var file = File.Create(picked))
            {
                bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
            }

            // The pick input supplies one file, which the first launchImageLibrary takes; the
            // second call finds none left and must report didCancel.
            var output = Run(new { type = "input", input = "pick", files = new[] { picked } },
                Call(1, "ImagePickerManager", "launchImageLibrary", new { }), Call(2, "ImagePickerManager", "launchImageLibrary", new { }));

            var asset = output.Reply(1)["resolve"][0]["assets"][0];
            Assert.Equal("file:///" + Path.Combine(appData, "LocalCache", "photo.png"), (string)asset["uri"]);
            Assert.Equal((3, 2, "image/png"), ((int)asset["width"], (int)asset["height"], (string)asset["type"]));
            // The copy must keep the byte length of the original file.
            Assert.Equal(new FileInfo(picked).Length, (long)asset["fileSize"]);
            Assert.True((bool)output.Reply(2)["resolve"][0]["didCancel"]);
        }

        [Fact]
        public void KeychainGetsWhatWasSetLastAndRejectsAServiceWithoutCredential()
        {
            // Two sets for the same service, bob then ann, so the get must return ann and secret.
            // The bank service was never set and must reject. After the reset, mail rejects too.
            // The fourth argument of each set is null.
            var output = Run(Call(1, "RNKeychainManager", "setGenericPasswordForOptions", "mail", "bob", "old", null),
                Call(2, "RNKeychainManager", "setGenericPasswordForOptions", "mail", "ann", "secret", null),
                Call(3, "RNKeychainManager", "getGenericPasswordForOptions", "mail"), Call(4, "RNKeychainManager", "getGenericPasswordForOptions", "bank"),
                Call(5, "RNKeychainManager", "resetGenericPasswordForOptions", "mail"), Call(6, "RNKeychainManager", "getGenericPasswordForOptions", "mail"));

            Assert.True(JToken.DeepEquals(JObject.FromObject(new { username = "ann", password = "secret" }), output.Reply(3)["resolve"][0]));
            Assert.NotNull(output.Reply(4)["reject"]);
            Assert.True((bool)output.Reply(5)["resolve"][0]);
            Assert.NotNull(output.Reply(6)["reject"]);
        }

        [Fact]
        public void LauncherOpensAnAppDataFileWithTheApplicationPicker()
        {
            var file = Path.Combine(appData, "LocalState", "report.pdf");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "%PDF");

            var output = Run(Call(1, "Launcher", "launchFile", "ms-appdata:///local/report.pdf"));

            // The launch line must carry the full resolved path and ask for the application
            // picker.
            Assert.Contains(output, line => JToken.DeepEquals(line["launch"], JObject.FromObject(new { file, displayApplicationPicker = true })));
        }

        [Theory]
        [InlineData("mouse,touch", true)]
        [InlineData(null, false)]
        public void TouchDetectionReportsATouchDeviceTheSettingNames(string devices, bool touch)
        {
            // A value of "mouse,touch" names touch, so the reply is true; with the variable unset
            // the reply is false. It is cleared after the run so later tests start without it.
            Environment.SetEnvironmentVariable("EVDERIA_POINTER_DEVICES", devices);
            var output = Run(Call(1, "TouchDetection", "IsTouchDevice"));
            Environment.SetEnvironmentVariable("EVDERIA_POINTER_DEVICES", null);

            Assert.Equal(touch, (bool)output.Reply(1)["resolve"][0]);
        }

        [Fact]
        public void SignatureStrokeSendsThePngAndResetImageClearsIt()
        {
            // Two strokes with a ResetImage between them; each stroke is expected to send an
            // onChange whose data is a base64 image.
            var output = Run(new { type = "create", view = "AxsySignatureCapture", tag = 1 },
                new { type = "input", input = "stroke", tag = 1, points = new[] { new[] { 0, 0 }, new[] { 100, 60 } } },
                new { type = "command", tag = 1, command = "ResetImage", args = new object[0] },
                new { type = "input", input = "stroke", tag = 1, points = new[] { new[] { 0, 0 }, new[] { 10, 10 } } });

            var widths = output.Where(line => (string)line["event"] == "onChange").Select(line => SKBitmap.Decode(Convert.FromBase64String((string)line["data"])).Width).ToList();
            Assert.Equal(2, widths.Count);
            // The saved image spans the stroke's points plus a margin of the pen size on each
            // side. The first stroke reaches x = 100, so its image is wider than 100. The second
            // reaches only x = 10 and stays under 30 only if the reset removed the first stroke.
            // Exactly two images means the reset itself sends none.
            Assert.True(widths[0] > 100 && widths[1] < 30);
        }

        [Fact]
        public void PullSendsOnRefreshUnlessRefreshing()
        {
            // The first pull sends onRefresh. Once the refreshing prop is true, the second pull
            // must send nothing, so exactly one event is expected.
            var output = Run(new { type = "create", view = "PullToRefresh", tag = 1 }, new { type = "input", input = "pull", tag = 1 },
                new { type = "update", tag = 1, props = new { refreshing = true } }, new { type = "input", input = "pull", tag = 1 });

            Assert.Single(output, line => (string)line["event"] == "onRefresh");
        }
    }
}
