using System;

namespace CommonClassLib.Log
{
    public enum Level { Debug, Warn, Error }

    /// <summary>
    /// Writes one line a call to standard error: time, level, logger name and text. The format is
    /// applied only when arguments are given, so preformatted text passes as it is.
    /// </summary>
    public static class LogManagement
    {
        public enum Level { DEBUG, ERROR, EXCEPTION }

        public static void Log(string name, string format, params object[] args)
        {
            Write(name, "DEBUG", format, args);
        }

        public static void Log(string name, CommonClassLib.Log.Level level, string format, params object[] args)
        {
            Write(name, level.ToString().ToUpperInvariant(), format, args);
        }

        public static void Log(string name, Level level, string format, params object[] args)
        {
            Write(name, level.ToString(), format, args);
        }

        private static void Write(string name, string level, string format, object[] args)
        {
            string text = args == null || args.Length == 0 ? format : string.Format(format, args);
            Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1} [{2}] {3}", DateTime.Now, level, name, text);
        }
    }
}
