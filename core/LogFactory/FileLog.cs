/*
 * Appends log entries to one file, one line each, with a lock around every write.
 */
using MovieMaker.LogFactory.ITF;
using System;
using System.IO;

namespace MovieMaker.LogFactory
{
    /// <summary>Writes one line per entry: time, type, message and exception.</summary>
    public class FileLog : ILog
    {
        private readonly string _file;
        private readonly object _lock = new object();

        public FileLog(string file)
        {
            _file = file;
        }

        public void Log(LogType type, string message, Exception exception = null)
        {
            // Newlines in the message or the exception text become spaces, so an entry with a
            // stack trace still takes a single line.
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {type} {message} {exception}".Replace(Environment.NewLine, " ");
            lock (_lock)
            {
                File.AppendAllText(_file, line + Environment.NewLine);
            }
        }
    }
}
