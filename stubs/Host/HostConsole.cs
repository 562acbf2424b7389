// Stand-in for the JavaScript side of React Native: the console that the host reads and writes.
// One JSON message a line comes in on standard input, one JSON line goes out for everything that
// would reach JavaScript or a person's screen.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public static class HostConsole
    {
        private static readonly object writeLock = new object();
        private static readonly ConcurrentDictionary<string, ConcurrentQueue<JObject>> queued = new ConcurrentDictionary<string, ConcurrentQueue<JObject>>();
        private static readonly ConcurrentDictionary<string, Action<JObject>> handlers = new ConcurrentDictionary<string, Action<JObject>>();

        public static TextReader In = Console.In;
        public static TextWriter Out = Console.Out;

        /// <summary>
        /// Writes one message as one JSON line.
        /// </summary>
        public static void Write(JObject message)
        {
            lock (writeLock)
            {
                Out.WriteLine(message.ToString(Formatting.None));
                Out.Flush();
            }
        }

        /// <summary>
        /// The next queued system input of that name (a person's choice in a picker, say), or
        /// null when none is queued.
        /// </summary>
        public static JObject Next(string input)
        {
            return queued.TryGetValue(input, out var queue) && queue.TryDequeue(out var message) ? message : null;
        }

        /// <summary>
        /// Handles every later system input of that name on the UI thread instead of queueing it.
        /// </summary>
        public static void On(string input, Action<JObject> handler)
        {
            handlers[input] = handler;
        }

        internal static void Input(string input, JObject message)
        {
            if (handlers.TryGetValue(input, out var handler))
            {
                handler(message);
            }
            else
            {
                queued.GetOrAdd(input, _ => new ConcurrentQueue<JObject>()).Enqueue(message);
            }
        }

        internal static void Reset()
        {
            queued.Clear();
            handlers.Clear();
        }
    }
}
