/*
 * Appends timestamped lines to a named log file in the temp folder, one file per log name, under a
 * process-wide lock; Debug("x") adds a line ending in "DEBUG x" to BradeTra.log.
 */
using System;
using System.IO;

namespace FileLogLib
{
    public static class FileLog
    {
        const string DEFAULT_LOG = "BradeTra";
        static readonly object sync = new object();

        public static void Debug(string msg)
        {
            Debug(DEFAULT_LOG, msg);
        }

        public static void Debug(string log, string msg)
        {
            Write(log, "DEBUG " + msg);
        }

        public static void Error(string msg)
        {
            Write(DEFAULT_LOG, "ERROR " + msg);
        }

        static void Write(string log, string line)
        {
            lock (sync)
            {
                File.AppendAllText(Path.Combine(Path.GetTempPath(), log + ".log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + line + Environment.NewLine);
            }
        }
    }
}
