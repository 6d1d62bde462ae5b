/*
 * Wraps a named log4net logger and drops messages whose text contains credential or proxy words,
 * except those sent through LogESupportMessageInfo. Constructing a Logger also redirects every
 * file appender on the root logger to one path. That path is the one given, else the last one
 * remembered in the static field, else a default under common application data, and it is replaced
 * by a local application data path for a packaged install. Because the path and appenders are
 * shared, creating any Logger changes where all loggers write.
 */
using log4net;
using log4net.Appender;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;

namespace Torritix.SupportAssist.Client.Logger
{
    [ExcludeFromCodeCoverage]
    public class Logger : ILogger
    {
        private readonly ILog _log;

        // The newest path given to any Logger, kept for the Loggers made without one.
        private static string _logFilePath;

        public Logger(string type, string logFilePath = null)
        {
            _log = log4net.LogManager.GetLogger(type);
            // Runs on every construction, so each new Logger reopens the shared appenders.
            SetLogPath(logFilePath);
        }

        private static void SetLogPath(string logFilePath = null)
        {
            // A Logger made without a path keeps the path that an earlier Logger gave.
            logFilePath = !string.IsNullOrWhiteSpace(logFilePath) ? logFilePath : _logFilePath;
            // A blank path never clears the remembered one; it is replaced by it first.
            _logFilePath = logFilePath;

            // With no path given now or before, it falls back to the shared data folder, e.g.
            // ProgramData\Torritix\SupportAssist\Agent\logs\Application\SupportAssistAgent.log.
            string logPath = !string.IsNullOrWhiteSpace(logFilePath) ? logFilePath
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                      "Torritix", "SupportAssist", "Agent", "logs", "Application", "SupportAssistAgent.log");

            // Any failure while redirecting is swallowed, and the appenders keep whatever file
            // they had.
            try
            {
                // A store app's install folder is read-only, so it logs to the user's local data folder.
                if (Assembly.GetExecutingAssembly().Location.Contains("WindowsApps"))
                {
                    logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                      "Torritix", "SupportAssist", "Agent", "logs", "Application", "SupportAssistAgent.log");
                }

                // Only root appenders are touched; RollingFileAppender and CustomizedFileAppender
                // match because they derive from FileAppender.
                foreach (IAppender configuredAppender in ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Root.Appenders)
                {
                    if (configuredAppender is FileAppender appender)
                    {
                        appender.File = logPath;
                        appender.AppendToFile = true;
                        // Reopens the appender with the new File setting; without it the change
                        // has no effect.
                        appender.ActivateOptions();
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        public void Info(object message)
        {
            if (!IsSensitiveMessage(message))
            {
                _log.Info(message);
            }
        }

        /// <summary>
        /// Skips the sensitive-word check and always logs at Info.
        /// </summary>
        public void LogESupportMessageInfo(object message)
        {
            _log.Info(message);
        }

        public void Debug(object message)
        {
            if (!IsSensitiveMessage(message))
            {
                _log.Debug(message);
            }
        }

        public void Warning(object message)
        {
            if (!IsSensitiveMessage(message))
            {
                _log.Warn(message);
            }
        }

        public void Error(object message)
        {
            if (!IsSensitiveMessage(message))
            {
                _log.Error(message);
            }
        }

        public void Fatal(object message)
        {
            if (!IsSensitiveMessage(message))
            {
                _log.Fatal(message);
            }
        }

        /// <summary>
        /// Checks whether the message is sensitive
        /// </summary>
        /// <param name="obj">logging message</param>
        /// <returns>Boolean value.</returns>
        private static bool IsSensitiveMessage(object obj)
        {
            try
            {
                // A null message throws here and is caught, so it counts as not sensitive;
                // lowering makes the match case-insensitive.
                string message = obj.ToString().ToLowerInvariant();
                // Matching is by substring, e.g. "Proxy set" becomes "proxy set", which contains
                // "proxy", so the message is dropped.
                if (message.Contains("username") ||
                   message.Contains("secretcode") ||
                   message.Contains("password") ||
                   message.Contains("proxyuser") ||
                   message.Contains("proxypassword") ||
                   message.Contains("proxy"))
                {
                    return true;
                }
            }
            catch
            {
            }
            // Reached when no word matches or when ToString throws.
            return false;
        }
    }
}
