using System;
using UnityEngine;

namespace LEGO.ModelSDK
{
    /// <summary>
    /// Logging front for the SDK and its apps. Messages are composite format strings; the
    /// arguments are applied only when some are given, so a message holding braces logs as is.
    /// </summary>
    public static class LEGOLogger
    {
        /// <summary>
        /// Development also logs debug messages; Info leaves them out. Warnings and errors are
        /// always logged.
        /// </summary>
        public enum LogCategory
        {
            Info,
            Development
        }

        private static LogCategory _logLevel = LogCategory.Info;

        /// <summary>
        /// Shows a message to the user, e.g. in a debug popup; LogPopupAndWarningMessage calls it
        /// when it is set.
        /// </summary>
        public static Action<string> ShowDebugPopupAction { get; set; }

        public static void SetLogLevel(LogCategory logLevel)
        {
            _logLevel = logLevel;
        }

        public static void LogDebug(string format, params object[] args)
        {
            if (_logLevel == LogCategory.Development)
            {
                Debug.Log(Format(format, args));
            }
        }

        public static void LogInfo(string format, params object[] args)
        {
            Debug.Log(Format(format, args));
        }

        public static void LogWarning(string format, params object[] args)
        {
            Debug.LogWarning(Format(format, args));
        }

        public static void LogError(string format, params object[] args)
        {
            Debug.LogError(Format(format, args));
        }

        /// <summary>
        /// Logs the error under the name of the exception type T; nothing is thrown.
        /// </summary>
        public static void LogError<T>(string format, params object[] args) where T : Exception
        {
            Debug.LogError(typeof(T).Name + ": " + Format(format, args));
        }

        /// <summary>
        /// Logs a warning and hands the same message to ShowDebugPopupAction.
        /// </summary>
        public static void LogPopupAndWarningMessage(string message)
        {
            LogWarning(message);
            ShowDebugPopupAction?.Invoke(message);
        }

        private static string Format(string format, object[] args)
        {
            return args == null || args.Length == 0 ? format : string.Format(format, args);
        }
    }
}
