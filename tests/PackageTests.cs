/*
 * Exercises the ValvoTor config store and the document picker through the harness. Config tests
 * prepare the file at GetConfigPath before each run and rely on it surviving between runs. Picker
 * tests queue a pick or pickFolder input that the next matching call consumes, so a second call
 * with nothing queued rejects.
 */
using System.IO;
using Xunit;
using static EVDERIA.Tests.AppHarness;

namespace EVDERIA.Tests
{
    public class PackageTests
    {
        [Fact]
        public void ValvoTorKeepsTheCodePushStateInConfigJson()
        {
            // Deleting the file first keeps the test independent of whatever an earlier test left
            // in the shared config file.
            File.Delete(ValvoTor.FileUtils.GetConfigPath());
            var first = Run(Call(1, "ValvoTor", "readConfigAsync"), Call(2, "ValvoTor", "configExists"), Call(3, "ValvoTor", "getCurrentVersion"),
                Call(4, "ValvoTor", "setCurrentVersion", "v2"), Call(5, "ValvoTor", "writeConfigAsync"), Call(6, "ValvoTor", "configExists"));
            Assert.False((bool)first.Reply(2)["resolve"][0]);
            Assert.Equal("", (string)first.Reply(3)["resolve"][0]);
            Assert.True((bool)first.Reply(6)["resolve"][0]);

            // A fresh run reads back v2, showing that writeConfigAsync persisted the value set in
            // the first run.
            var second = Run(Call(1, "ValvoTor", "readConfigAsync"), Call(2, "ValvoTor", "getCurrentVersion"));
            Assert.Equal("v2", (string)second.Reply(2)["resolve"][0]);
        }

        /// <summary>
        /// Malformed JSON, a JSON null and an object holding only currentVersionId all load, and
        /// any missing key falls back to an empty string.
        /// </summary>
        [Theory]
        [InlineData("{not json", "")]
        [InlineData("null", "")]
        [InlineData("{\"currentVersionId\":\"v1\"}", "v1")]
        public void AnUnreadableConfigOrAKeyItLacksFallsBackToTheDefaults(string text, string currentVersion)
        {
            File.WriteAllText(ValvoTor.FileUtils.GetConfigPath(), text);
            var output = Run(Call(1, "ValvoTor", "readConfigAsync"), Call(2, "ValvoTor", "getCompatibilityVersion"), Call(3, "ValvoTor", "getCurrentVersion"));
            Assert.Equal("", (string)output.Reply(2)["resolve"][0]);
            Assert.Equal(currentVersion, (string)output.Reply(3)["resolve"][0]);
        }

        [Fact]
        public void PickResolvesEachChosenFileAndACancelRejects()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            // Five bytes of text, so the reported size is 5.
            File.WriteAllText(Path.Combine(folder, "a.pdf"), "12345");
            File.WriteAllText(Path.Combine(folder, "b.txt"), "1");
            var output = Run(new { type = "input", input = "pick", files = new[] { Path.Combine(folder, "a.pdf"), Path.Combine(folder, "b.txt") } },
                Call(1, "RNDocumentPicker", "pick", new { type = new[] { ".pdf", ".txt" }, allowMultiSelection = true }),
                Call(2, "RNDocumentPicker", "pick", new { }));

            var files = output.Reply(1)["resolve"][0];
            Assert.Equal("a.pdf", (string)files[0]["name"]);
            Assert.Equal(5, (int)files[0]["size"]);
            Assert.Equal("application/pdf", (string)files[0]["type"]);
            Assert.Equal("b.txt", (string)files[1]["name"]);
            Assert.NotNull(output.Reply(2)["reject"]);
        }

        [Fact]
        public void PickDirectoryResolvesTheChosenFolder()
        {
            var output = Run(new { type = "input", input = "pickFolder", folder = "/tmp" }, Call(1, "RNDocumentPicker", "pickDirectory"), Call(2, "RNDocumentPicker", "pickDirectory"));
            Assert.Equal("file:///tmp", (string)output.Reply(1)["resolve"][0]["uri"]);
            Assert.NotNull(output.Reply(2)["reject"]);
        }
    }
}
