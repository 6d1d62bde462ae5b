using System;
using Torritix.SupportAssist.Client.Logger;

namespace LogExample
{
    /// <summary>
    /// Logs each line of standard input with Info, to the file named by the first argument, or to
    /// the library's default path when there is none.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            ILogger logger = LogManager.GetLogger(typeof(Program), args.Length > 0 ? args[0] : null);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                logger.Info(line);
            }
        }
    }
}
