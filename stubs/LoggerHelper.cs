// Stand-in for LoggerHelper of SysaLix.Log, the maker's logging library, which cannot be had here:
// one line a message, with time and level, to standard error.
using System;

namespace SysaLix.Log
{
    public static class LoggerHelper
    {
        public static void Debug(string message) => Write("DEBUG", message, null);

        public static void Info(string message) => Write("INFO", message, null);

        public static void Error(string message) => Write("ERROR", message, null);

        public static void Error(string message, Exception exception) => Write("ERROR", message, exception);

        private static void Write(string level, string message, Exception exception)
        {
            Console.Error.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}{(exception == null ? "" : " " + exception)}");
        }
    }
}
