/*
 * Appends timestamped, level-tagged lines to a single text file. Each public level method forwards
 * to one private writer, which holds a shared lock for every append and swallows any exception
 * raised by the write.
 */
using System;
using System.IO;

namespace Common
{
    public class Logger
    {
        /// <summary>
        /// Resolved once in the static initializer, so every call writes to the same file for the
        /// life of the process.
        /// </summary>
        private static string logfile = Common.PathEx.GetFullPath("./log.txt");
        /// <summary>
        /// Only one thread can append at a time, so lines written from different threads are not
        /// interleaved.
        /// </summary>
        private static readonly object LOCK = new object();

        public static void debug(string msg)
        {
            Write("DEBUG", msg);
        }

        public static void info(string msg)
        {
            Write("INFO", msg);
        }

        public static void error(string msg)
        {
            Write("ERROR", msg);
        }

        public static void warning(string msg)
        {
            Write("WARN", msg);
        }

        /// <summary>
        /// Appends one line to the logfile; a failure to write is ignored.
        /// </summary>
        private static void Write(string level, string msg)
        {
            try
            {
                lock (LOCK)
                {
                    // Each line holds the local time to the millisecond, the level tag and the
                    // message, separated by single spaces and ended with the platform newline.
                    File.AppendAllText(logfile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + msg + Environment.NewLine);
                }
            }
            catch
            {
            }
        }
    }
}
