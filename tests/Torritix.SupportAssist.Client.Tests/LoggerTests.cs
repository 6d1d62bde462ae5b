/*
 * These xUnit tests drive the library's LogManager and ILogger and then read back the log files it
 * writes. In-process tests each get a fresh path from NewLogFile, in a GUID-named temp folder that
 * is never created beforehand, so the logger must create it. Behaviour fixed at process-wide
 * configuration goes through CopyExample and RunExample instead. Those helpers start the
 * LogExample program under dotnet in a child process, feed it one line and require exit code 0.
 * The assertions then inspect the file it produced.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Torritix.SupportAssist.Client.Logger;
using Xunit;
using LogManager = Torritix.SupportAssist.Client.Logger.LogManager;

namespace Torritix.SupportAssist.Client.Tests
{
    /// <summary>
    /// Each test makes its own logger with its own file right before it logs, since every new
    /// Logger repoints the process-wide file appender.
    /// </summary>
    public class LoggerTests
    {
        private static string NewLogFile() =>
            Path.Combine(Path.GetTempPath(), "logger-tests-" + Guid.NewGuid().ToString("N"), "app.log");

        /// <summary>Puts the example and the library in a folder of their own.</summary>
        private static void CopyExample(string folder)
        {
            Directory.CreateDirectory(folder);
            // These four files are what the example needs to start from the folder; they come from
            // the test's own output directory.
            foreach (string name in new[] { "LogExample.dll", "LogExample.runtimeconfig.json", "Torritix.SupportAssist.Client.dll", "log4net.dll" })
            {
                // File.Copy without overwrite throws if the target exists, so the folder must be
                // new.
                File.Copy(Path.Combine(AppContext.BaseDirectory, name), Path.Combine(folder, name));
            }
        }

        /// <summary>
        /// Runs the example from the folder in a process of its own, since LogManager configures once
        /// per process, with one line on its input; its LocalApplicationData is the folder's parent.
        /// </summary>
        private static void RunExample(string folder, string line, params string[] arguments)
        {
            // Only standard input is redirected, so the example's console output still goes to the
            // test's console.
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true };
            start.ArgumentList.Add(Path.Combine(folder, "LogExample.dll"));
            foreach (string argument in arguments)
            {
                start.ArgumentList.Add(argument);
            }
            // On Unix .NET reads XDG_DATA_HOME for LocalApplicationData; for a folder like
            // /tmp/logger-tests-ab/WindowsApps/client that gives /tmp/logger-tests-ab/WindowsApps.
            start.Environment["XDG_DATA_HOME"] = Path.GetDirectoryName(folder);
            using (Process example = Process.Start(start))
            {
                example.StandardInput.WriteLine(line);
                // Closing input makes the example's ReadLine return null, ending its loop; without
                // it WaitForExit would block forever.
                example.StandardInput.Close();
                example.WaitForExit();
                // A non-zero code means the example failed, for instance by throwing while
                // logging.
                Assert.Equal(0, example.ExitCode);
            }
        }

        [Fact]
        public void NamedLoggerWritesInfoAndAboveInDefaultLayout()
        {
            string file = NewLogFile();
            ILogger logger = LogManager.GetLogger("some.name", file);

            logger.Debug("debug message");
            logger.Info("info message");
            logger.Warning("warning message");
            logger.Error("error message");
            logger.Fatal("fatal message");

            // Group 1 captures level, logger name and message after the timestamp with comma
            // milliseconds, the library's assembly version, and the process id followed by a
            // thread field.
            string layout = $@"^\d{{4}}-\d\d-\d\d \d\d:\d\d:\d\d,\d{{3}} \[{typeof(Logger.Logger).Assembly.GetName().Version}\] \[{Environment.ProcessId} - [^\]]+\] (.*)$";
            // A line that misses the layout yields an empty string and fails the comparison; the
            // missing Debug line shows the default threshold is Info, and Warning is written as
            // WARN.
            Assert.Equal(
                new[] { "INFO some.name - info message", "WARN some.name - warning message", "ERROR some.name - error message", "FATAL some.name - fatal message" },
                File.ReadAllLines(file).Select(line => Regex.Match(line, layout).Groups[1].Value));
        }

        [Fact]
        public void TypeLoggerWritesUnderTheTypeNameAndNullTypeGivesNull()
        {
            string file = NewLogFile();
            LogManager.GetLogger(typeof(LoggerTests), file).Info("from a type");

            // The logger name is the type's full name, namespace included.
            Assert.EndsWith($" INFO {typeof(LoggerTests).FullName} - from a type", File.ReadAllLines(file).Single());
            // The cast picks the Type overload; a null type returns null instead of throwing.
            Assert.Null(LogManager.GetLogger((Type)null));
        }

        [Fact]
        public void SensitiveMessagesAreDroppedExceptThroughLogESupportMessageInfo()
        {
            string file = NewLogFile();
            ILogger logger = LogManager.GetLogger("filter.name", file);
            // Only this test's logger is lowered to Debug, so that the Debug filter can be seen.
            ((log4net.Repository.Hierarchy.Logger)log4net.LogManager.GetLogger("filter.name").Logger).Level = log4net.Core.Level.Debug;

            // Each word, whatever its case, must suppress all five levels, so none of these thirty
            // calls may reach the file.
            foreach (string word in new[] { "UserName", "SECRETCODE", "password", "ProxyUser", "proxyPassword", "Proxy" })
            {
                logger.Info("info " + word);
                logger.Debug("debug " + word);
                logger.Warning("warning " + word);
                logger.Error("error " + word);
                logger.Fatal("fatal " + word);
            }

            // With the level lowered, a Debug message without those words is written, proving the
            // drops above are word-based.
            logger.Debug("plain debug");
            // This call is written even though it contains Password.
            logger.LogESupportMessageInfo("support Password");
            // A null message still produces an entry, with an empty message.
            logger.Info(null);

            // Everything after the logger name and its separator is the message.
            string[] messages = File.ReadAllLines(file).Select(line => line.Split(" filter.name - ")[1]).ToArray();
            Assert.Equal(new[] { "plain debug", "support Password", "" }, messages);
        }

        [Fact]
        public void LogPathDefaultsToCommonApplicationDataAndFollowsTheNewestLogger()
        {
            // A logger without a path keeps the path an earlier one gave, so the default shows only
            // in a process of its own, where the example is given no path.
            string message = Guid.NewGuid().ToString("N");
            RunExample(AppContext.BaseDirectory, message);
            // Last is used because this default file is shared by every run and may hold earlier
            // lines.
            Assert.EndsWith(" INFO LogExample.Program - " + message, File.ReadAllLines(
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "Torritix", "SupportAssist", "Agent", "logs", "Application", "SupportAssistAgent.log")).Last());

            string firstFile = NewLogFile();
            string secondFile = NewLogFile();
            ILogger first = LogManager.GetLogger("path.first", firstFile);
            ILogger second = LogManager.GetLogger("path.second", secondFile);
            // Given no path, this logger keeps the file the second logger set.
            ILogger third = LogManager.GetLogger("path.third");
            first.Info("from first");
            second.Info("from second");
            third.Info("from third");

            // The first file is absent or empty: once the second logger repoints the appender,
            // even the first logger writes to the second file.
            Assert.False(File.Exists(firstFile) && new FileInfo(firstFile).Length > 0);
            // Substring starts one past the space before the logger name, leaving name, separator
            // and message.
            Assert.Equal(new[] { "path.first - from first", "path.second - from second", "path.third - from third" },
                File.ReadAllLines(secondFile).Select(line => line.Substring(line.IndexOf(" path.") + 1)));
        }

        [Fact]
        public void StoreAppInstallLogsToLocalApplicationData()
        {
            // The folder lies under a WindowsApps directory, the case the test name calls a store
            // app install.
            string folder = Path.Combine(Path.GetDirectoryName(NewLogFile()), "WindowsApps", "client");
            CopyExample(folder);
            // The library's size is kept to show the run left the installed file unchanged.
            long libraryLength = new FileInfo(Path.Combine(folder, "Torritix.SupportAssist.Client.dll")).Length;

            // The path argument is ignored here; the log must land under the folder's parent
            // instead.
            RunExample(folder, "from the store", Path.Combine(folder, "..", "unused.log"));

            Assert.Equal(libraryLength, new FileInfo(Path.Combine(folder, "Torritix.SupportAssist.Client.dll")).Length);
            Assert.EndsWith(" INFO LogExample.Program - from the store", File.ReadAllLines(
                Path.Combine(folder, "..", "Torritix", "SupportAssist", "Agent", "logs", "Application", "SupportAssistAgent.log")).Single());
        }

        [Fact]
        public void FileRollsAtOneMegabyteAndKeepsEveryEventFromManyThreads()
        {
            string file = NewLogFile();
            ILogger logger = LogManager.GetLogger("roll.name", file);
            // Each event is over a thousand bytes, so 1200 events exceed one megabyte and force at
            // least one roll.
            string padding = new string('x', 1000);

            // Four parallel loops of 300 give the 1200 events counted below.
            Parallel.For(0, 4, thread =>
            {
                for (int i = 0; i < 300; i++)
                {
                    logger.Info($"event-{thread}-{i}-end {padding}");
                }
            });

            string[] files = Directory.GetFiles(Path.GetDirectoryName(file));
            Assert.Contains(file + ".1", files);
            // Every file holds something and stays within the limit plus about one event's length.
            Assert.All(files, path => Assert.InRange(new FileInfo(path).Length, 1, 1024 * 1024 + 1200));
            string[] events = files.SelectMany(File.ReadAllLines)
                .Select(line => Regex.Match(line, @"event-\d+-\d+-end").Value).ToArray();
            // Equal counts of total and distinct events show no event was lost or written twice
            // across the rolled files.
            Assert.Equal(1200, events.Length);
            Assert.Equal(1200, events.Distinct().Count());
        }

        [Fact]
        public void ConfigBesideTheAssemblyReplacesTheDefaults()
        {
            // LogManager configures once per process, so the example runs in a process of its own,
            // from a folder that holds the library and a log4net5.config.
            string folder = Path.GetDirectoryName(NewLogFile());
            // CopyExample creates the temp folder, which NewLogFile only named.
            CopyExample(folder);

            // The config's file value is unused.log, yet the test expects example.log. So the path
            // argument overrides the file, while the layout and the DEBUG root level come from the
            // config.
            File.WriteAllText(Path.Combine(folder, "log4net5.config"),
                @"<log4net>
                    <appender name=""file"" type=""log4net.Appender.FileAppender"">
                      <file value=""unused.log"" />
                      <layout type=""log4net.Layout.PatternLayout""><conversionPattern value=""%level|%logger|%message%newline"" /></layout>
                    </appender>
                    <root><level value=""DEBUG"" /><appender-ref ref=""file"" /></root>
                  </log4net>");
            string file = Path.Combine(folder, "example.log");

            RunExample(folder, "hello", file);

            // The config's pipe layout replaces the default layout, and the file holds exactly the
            // one event.
            Assert.Equal(new[] { "INFO|LogExample.Program|hello" }, File.ReadAllLines(file));
        }
    }
}
