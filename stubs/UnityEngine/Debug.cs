// Stand-in for UnityEngine.Debug: the log goes to the console (errors and exceptions to stderr).
using System;

namespace UnityEngine {
    public static class Debug {
        static readonly object gate = new object();

        public static void Log(object message) { Write(Console.Out, "", message); }
        public static void LogWarning(object message) { Write(Console.Out, "Warning: ", message); }
        public static void LogError(object message) { Write(Console.Error, "Error: ", message); }
        public static void LogException(Exception exception) { Write(Console.Error, "Exception: ", exception); }

        /// <summary>
        /// A null message prints as empty text here, where Unity prints Null.
        /// </summary>
        static void Write(System.IO.TextWriter to, string prefix, object message) {
            lock (gate) { to.WriteLine(prefix + message); }
        }
    }
}
