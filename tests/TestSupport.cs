using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using System;
using System.Collections.Generic;
using System.IO;

namespace MovieMaker.Tests
{
    /// <summary>Keeps what is logged, for the tests to read.</summary>
    public class ListLog : ILog
    {
        public List<(LogType Type, string Message)> Entries { get; } = new List<(LogType, string)>();

        public void Log(LogType type, string message, Exception exception = null)
        {
            lock (Entries)
            {
                Entries.Add((type, message));
            }
        }
    }

    public static class TestFiles
    {
        public static string NewPath(string extension) => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("n") + extension);
    }
}
