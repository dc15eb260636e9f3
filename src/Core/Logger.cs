/*
 * Appends one line per Info call: a local-time timestamp with milliseconds, INFO, the message, and
 * the data's ToString after a space when data is not null.
 */
using System;
using System.IO;
using PelvaTec.Core.Interfaces;

namespace PelvaTec.Core
{
    /// <summary>
    /// Appends timestamped lines to the program's log file.
    /// </summary>
    public class Logger : ILogger
    {
        private readonly object sync = new object();

        public Logger(string filePath)
        {
            FilePath = filePath;
        }

        private string FilePath { get; }

        public void Info(string message)
        {
            Info(message, null);
        }

        public void Info(string message, object data)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} INFO {message}" + (data == null ? string.Empty : " " + data);
            // The lock is per instance, so it only keeps this logger's lines whole; the directory
            // is recreated on each write in case it was removed.
            lock (sync)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.AppendAllText(FilePath, line + Environment.NewLine);
            }
        }
    }
}
