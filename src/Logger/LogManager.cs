/*
 * Sets up log4net once per process and hands out Logger instances. The first GetLogger call loads
 * a log4net5.config file beside the executing assembly if one exists, or else builds a default
 * configuration in Configure. It then stores the process id and assembly version as global
 * properties, which the default pattern layout prints on every line. Every call returns a new
 * Logger, and constructing one can point the root file appenders at a new path.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using log4net.Util;

namespace Torritix.SupportAssist.Client.Logger
{

    public static class LogManager
    {
        /// <summary>
        /// Guards the one-time setup; the flag is checked again inside the lock so two threads that
        /// both pass the outer check configure only once.
        /// </summary>
        private static readonly object Lock = new object();
        private static bool _isInitialized;
        public static ILogger GetLogger(string type, string logFilePath = null)
        {
            if (!_isInitialized)
            {
                lock (Lock)
                {
                    if (!_isInitialized)
                    {
                        XmlDocument log4NetConfig = new XmlDocument();
                        string location = Assembly.GetExecutingAssembly().Location;
                        // An empty location skips straight to the built-in configuration, so
                        // GetDirectoryName is never called on it.
                        if (!string.IsNullOrWhiteSpace(location) && File.Exists(Path.Combine(Path.GetDirectoryName(location), "log4net5.config")))
                        {
                            log4NetConfig.Load(Path.Combine(Path.GetDirectoryName(location), "log4net5.config"));
                            // Only the log4net element of the loaded file is handed to the
                            // configurator.
                            XmlConfigurator.Configure(log4NetConfig["log4net"]);
                        }
                        else
                        {
                            Configure();
                        }

                        // Initialize the global PID variable.
                        GlobalContext.Properties["pid"] = Environment.ProcessId;

                        // Initialize the global version variable.
                        string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                        GlobalContext.Properties["version"] = version;

                        // Set only after configuration and the global properties, so later callers
                        // skip the whole block.
                        _isInitialized = true;
                    }
                }
            }

            // A fresh Logger on every call, never a cached one.
            return new Logger(type, logFilePath);
        }

        public static ILogger GetLogger(Type classType, string logFilePath = null)
        {
            if (classType == null)
            {
                // A null type gives a null logger rather than an exception, so callers must check
                // the result.
                return null;
            }

            // The full type name becomes the log4net logger name.
            return GetLogger(classType.ToString(), logFilePath);
        }

        public static void Configure()
        {

            // Configures the default repository's root, so every named logger inherits this
            // appender and level.
            Hierarchy hierarchy = (Hierarchy)log4net.LogManager.GetRepository();

            PatternLayout patternLayout = new PatternLayout();
            // Pattern layout uses the global pid so each message has a unique PID pair.
            patternLayout.ConversionPattern = "%date [%property{version}] [%property{pid} - %thread] %level %logger - %message%newline%exception";

            // Must run after ConversionPattern is set, or the layout keeps its old pattern.
            patternLayout.ActivateOptions();

            CustomizedFileAppender roller = new CustomizedFileAppender();
            roller.AppendToFile = true;
            roller.DatePattern = "yyyyMMdd";
            roller.Layout = patternLayout;

            // In Size mode the file rolls when it reaches 1MB, keeping at most 10 backups.
            roller.MaxSizeRollBackups = 10;
            roller.MaximumFileSize = "1MB";
            roller.RollingStyle = RollingFileAppender.RollingMode.Size;
            // Opens the file only while writing each event, so other processes can write to the
            // same file.
            roller.LockingModel = new FileAppender.MinimalLock();
            hierarchy.Root.AddAppender(roller);

            // Info level means Debug messages are dropped.
            hierarchy.Root.Level = Level.Info;
            hierarchy.Configured = true;
        }
    }

}
