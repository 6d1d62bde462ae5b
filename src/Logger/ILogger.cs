/*
 * Declares the logging operations that loggers in this namespace expose, one per severity level.
 */
namespace Torritix.SupportAssist.Client.Logger
{
    public interface ILogger
    {
        void Info(object message);

        void Debug(object message);

        void Warning(object message);

        void Error(object message);

        void Fatal(object message);

        void LogESupportMessageInfo(object message);
    }
}
