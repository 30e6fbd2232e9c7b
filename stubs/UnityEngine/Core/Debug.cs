// Stand-in for UnityEngine.Debug: the engine's log, written to the console, written for this project's callers.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Write("log", message, false);

        public static void LogFormat(string format, params object[] args) => Write("log", string.Format(format, args), false);

        public static void LogWarning(object message) => Write("warn", message, false);

        public static void LogError(object message) => Write("error", message, true);

        public static void LogException(Exception exception)
        {
            Host.Exceptions.Add(exception);
            Write("exception", exception, true);
        }

        /// <summary>
        /// Writes to the console, unlike Unity's log; with Host.QuietLog set, only errors and
        /// exceptions print.
        /// </summary>
        static void Write(string level, object message, bool error)
        {
            if (Host.QuietLog && !error)
            {
                return;
            }
            (error ? Console.Error : Console.Out).WriteLine($"[{level}] {message}");
        }
    }
}
