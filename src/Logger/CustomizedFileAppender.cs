using log4net.Appender;
using log4net.Core;
using log4net.Util;

namespace Torritix.SupportAssist.Client.Logger
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Rolling appender that routes every event through the shared queue, so events queued by any
    /// appender instance are written here, each after a size check.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class CustomizedFileAppender : RollingFileAppender
    {
        /// <summary>
        /// Appends the logging events.
        /// </summary>
        /// <param name="loggingEvent">The logging event.</param>
        protected override void Append(LoggingEvent loggingEvent)
        {
            try
            {
                if (loggingEvent != null)
                {
                    LogQueueManager.Enqueue(loggingEvent);
                }

                // The queue is static, so it may hold events from other threads; this drains all
                // of them, not just the current one.
                if (LogQueueManager.IsItemPresent())
                {
                    while (LogQueueManager.Dequeue(out LoggingEvent logEvent))
                    {
                        if (logEvent != null)
                        {
                            // Check for Max size and rollover size and then call append method.
                            if (((CountingQuietTextWriter)QuietWriter).Count >= MaxFileSize)
                            {
                                // Rolls the file before writing when the byte count has reached
                                // MaxFileSize, so a file exceeds the limit by at most one event.
                                RollOverSize();
                            }

                            // Appends the logging event to the file.
                            base.Append(logEvent);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
