// Stand-in for Unity's UnityEngine.Debug and the log types: messages go to the console and to EngineHost.Logs (engine not rebuilt).
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }

    public interface ILogger : ILogHandler
    {
        void Log(LogType logType, object message);
    }

    public class Logger : ILogger
    {
        public Logger(ILogHandler logHandler)
        {
            this.logHandler = logHandler;
            logEnabled = true;
        }

        public ILogHandler logHandler { get; set; }
        public bool logEnabled { get; set; }

        /// <summary>
        /// No filterLogType check here, unlike Unity's Logger: every log type passes while
        /// logEnabled is true.
        /// </summary>
        public void Log(LogType logType, object message)
        {
            if (logEnabled)
                logHandler.LogFormat(logType, null, "{0}", message == null ? "Null" : message.ToString());
        }

        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            if (logEnabled)
                logHandler.LogFormat(logType, context, format, args);
        }

        public void LogException(Exception exception, Object context)
        {
            if (logEnabled)
                logHandler.LogException(exception, context);
        }
    }

    internal sealed class ConsoleLogHandler : ILogHandler
    {
        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            // The context is ignored, and with no arguments the format is written as it is, where
            // Unity runs string.Format anyway (so "{{" stays doubled here).
            EngineHost.WriteLog(logType, args == null || args.Length == 0 ? format : string.Format(format, args), null);
        }

        public void LogException(Exception exception, Object context)
        {
            EngineHost.WriteLog(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);
        }
    }

    public static class Debug
    {
        private static readonly ILogger _logger = new Logger(new ConsoleLogHandler());

        /// <summary>A development build: the host setting EngineHost.DebugBuild.</summary>
        public static bool isDebugBuild
        {
            get { return EngineHost.DebugBuild; }
        }

        private static string Text(object message)
        {
            return message == null ? "Null" : message.ToString();
        }

        public static void Log(object message) { _logger.Log(LogType.Log, Text(message)); }
        public static void LogWarning(object message) { _logger.Log(LogType.Warning, Text(message)); }
        public static void LogError(object message) { _logger.Log(LogType.Error, Text(message)); }
        public static void LogFormat(string format, params object[] args) { _logger.LogFormat(LogType.Log, null, format, args); }
        public static void LogErrorFormat(string format, params object[] args) { _logger.LogFormat(LogType.Error, null, format, args); }
        public static void LogException(Exception exception) { _logger.LogException(exception, null); }
        public static void LogException(Exception exception, Object context) { _logger.LogException(exception, context); }
    }
}
