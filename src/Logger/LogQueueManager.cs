using log4net.Core;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.SupportAssist.Client.Logger
{
    /// <summary>
    /// Process-wide buffer shared by every CustomizedFileAppender; ConcurrentQueue allows enqueue
    /// and dequeue from many threads without a lock.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class LogQueueManager
    {
        private static ConcurrentQueue<LoggingEvent> LogMessageQueue = new ConcurrentQueue<LoggingEvent>();

        /// <summary>
        /// Enqueue current logging events into log messge queue.
        /// </summary>
        /// <param name="logEvent">Logging event.</param>
        public static void Enqueue(LoggingEvent logEvent)
        {
            LogMessageQueue.Enqueue(logEvent);
        }

        /// <summary>
        /// Dequeue logging events from the queue.
        /// </summary>
        /// <param name="logEvent">Logging Event.</param> 
        /// <returns>True if the element is dequeued from the log queue, otherwise False.</returns>
        public static bool Dequeue(out LoggingEvent logEvent)
        {
            // Returns false and a null event when the queue is empty.
            return LogMessageQueue.TryDequeue(out logEvent);
        }

        /// <summary>
        /// Checks whether the log message queue has any items.
        /// </summary>
        /// <returns>True if the log message queue has the items, otherwise False.</returns>
        public static bool IsItemPresent()
        {
            // Only a snapshot; another thread may drain the queue right after this returns true.
            return !LogMessageQueue.IsEmpty;
        }
    }
}
