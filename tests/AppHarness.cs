using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace EVDERIA.Tests
{
    /// <summary>
    /// Starts the app as its Main does, types the messages on its console, and returns every line
    /// it wrote once it has ended.
    /// </summary>
    public static class AppHarness
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        /// <summary>
        /// Every test's app data lives in a fresh temporary folder, set before any test runs.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void UseTemporaryAppData()
        {
            Environment.SetEnvironmentVariable("EVDERIA_APPDATA", Directory.CreateTempSubdirectory("evderia-tests").FullName);
        }

        public static List<JObject> Run(params object[] messages)
        {
            var output = new StringWriter();
            Stubs.HostConsole.In = new PausingReader(messages);
            Stubs.HostConsole.Out = output;
            typeof(App).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
            return output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(line => JsonConvert.DeserializeObject<JObject>(line, Settings)).ToList();
        }

        /// <summary>
        /// The reply to the call with that id.
        /// </summary>
        public static JObject Reply(this List<JObject> output, int id) => output.Single(line => (int?)line["reply"] == id);

        public static object Call(int id, string module, string method, params object[] args) => new { type = "call", module, method, args, id };

        /// <summary>
        /// Types the messages a line each; a TimeSpan among them is a pause before the next, as a
        /// person takes.
        /// </summary>
        private sealed class PausingReader : TextReader
        {
            private readonly Queue<object> messages;

            public PausingReader(IEnumerable<object> messages) { this.messages = new Queue<object>(messages); }

            public override string ReadLine()
            {
                while (messages.TryDequeue(out var message))
                {
                    if (message is not TimeSpan pause)
                    {
                        return JsonConvert.SerializeObject(message);
                    }
                    Thread.Sleep(pause);
                }
                return null;
            }
        }
    }
}
