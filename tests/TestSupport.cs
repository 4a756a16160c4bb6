/*
 * Test helpers: ListLog keeps each logged type and message in memory so tests can count entries,
 * and TestFiles hands out fresh temp paths and a sample video.
 */
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace MovieMaker.Tests
{
    /// <summary>Keeps what is logged, for the tests to read.</summary>
    public class ListLog : ILog
    {
        public List<(LogType Type, string Message)> Entries { get; } = new List<(LogType, string)>();

        /// <summary>
        /// The exception is not kept; only the type and message are.
        /// </summary>
        public void Log(LogType type, string message, Exception exception = null)
        {
            // The lock lets several threads log at once without corrupting the list.
            lock (Entries)
            {
                Entries.Add((type, message));
            }
        }
    }

    public static class TestFiles
    {
        /// <summary>
        /// Lazy runs ffmpeg only on the first use of Video, once per test run, even if several
        /// tests ask at the same time.
        /// </summary>
        private static readonly Lazy<string> _video = new Lazy<string>(() =>
        {
            string video = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("n") + ".mp4");
            // Uses ffmpeg's built-in test pattern at 320x240 and 25 fps for 2 s; WaitForExit lets
            // the file be completed before the path is returned.
            Process.Start("ffmpeg", $"-v error -f lavfi -i testsrc=size=320x240:rate=25 -t 2 -pix_fmt yuv420p {video}").WaitForExit();
            return video;
        });

        /// <summary>A 2 s video at 25 fps, made once with ffmpeg.</summary>
        public static string Video => _video.Value;

        /// <summary>
        /// Only names a path, a new GUID in the temp folder, without creating a file; an empty
        /// extension gives a bare name.
        /// </summary>
        public static string NewPath(string extension) => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("n") + extension);
    }
}
