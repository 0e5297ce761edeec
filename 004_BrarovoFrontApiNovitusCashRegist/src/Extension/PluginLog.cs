/*
 * Formats plug-in log lines and passes them to the host log. Start and finish lines carry the
 * caller's member name, and debug lines are written at info, warn or error level. Every line is
 * built by Line, which joins a head, an optional message and an optional value.
 */
using System;
using System.Runtime.CompilerServices;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Extension
{
    /// <summary>
    /// Log helpers used across the plug-in: the start and finish of a method (with the calling
    /// member's name) and debug lines, written through the host log.
    /// </summary>
    internal static class PluginLog
    {
        public static void StartMethod(this ILog log, string message = "", object value = null, [CallerMemberName] string method = "")
        {
            log.Info(Line("Start " + method, message, value));
        }

        public static void FinishMethod(this ILog log, string message = "", object value = null, [CallerMemberName] string method = "")
        {
            log.Info(Line("Finish " + method, message, value));
        }

        public static void DebugInfo(this ILog log, string message, object value = null)
        {
            log.Info(Line("Debug", message, value));
        }

        public static void DebugWarn(this ILog log, string message, object value = null)
        {
            log.Warn(Line("Debug", message, value));
        }

        /// <summary>
        /// Takes the message first and an optional exception. The overload below takes the
        /// exception first and always passes it on.
        /// </summary>
        public static void DebugError(this ILog log, string message, Exception exception = null)
        {
            if (exception == null)
                log.Error(Line("Debug", message, null));
            else
                log.Error(Line("Debug", message, null), exception);
        }

        public static void DebugError(this ILog log, Exception exception, string message = "")
        {
            log.Error(Line("Debug", message, null), exception);
        }

        private static string Line(string head, string message, object value)
        {
            // For example, Line("Start Open", "port", 3) gives "Start Open :: port 3", and
            // Line("Debug", "", null) gives just "Debug".
            var text = string.IsNullOrEmpty(message) ? head : head + " :: " + message;
            return value == null ? text : text + " " + value;
        }
    }
}
