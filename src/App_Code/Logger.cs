/*
 * Appends timestamped error lines to Error.log in the application's base directory; the exception
 * overload writes ex.ToString(), so type, message and stack trace.
 */
using System;
using System.IO;

namespace QuasaLia.WACommon.Log
{
    public static class Logger
    {
        private static readonly object _lock = new object();

        public static void WriteErrorLog(string message)
        {
            // The lock stops concurrent callers in this process from interleaving their appends.
            lock (_lock)
            {
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Error.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
            }
        }

        public static void WriteErrorLog(Exception ex)
        {
            WriteErrorLog(ex.ToString());
        }
    }
}
