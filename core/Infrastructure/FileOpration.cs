/*
 * Writes one still frame with ffmpeg. It first seeks to the requested second, and if no file
 * appears it retries from the start, so pictures and short videos still yield an image. When
 * neither attempt produces the target, the stderr text of the last run goes into the IOException.
 */
using MovieMaker.Infrastructure.Interfaces;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace MovieMaker.Infrastructure
{
    /// <summary>Grabs pictures through ffmpeg.</summary>
    public class FileOpration : IFileOpration
    {
        private readonly string _ffmpegPath;

        public FileOpration(string ffmpegPath = "ffmpeg")
        {
            _ffmpegPath = ffmpegPath;
        }

        public void GetCurrentPicture(string source, string target, double second, int width, int height)
        {
            // A size is passed only when both dimensions are positive: 320 and 180 give "-s
            // 320x180 ", while 0 keeps the source size.
            string output = $"-frames:v 1 {(width > 0 && height > 0 ? $"-s {width}x{height} " : "")}\"{target}\"";
            // Invariant culture writes 1.5 as "1.5" under every locale, never "1,5".
            string error = RunFfmpeg($"-ss {second.ToString(CultureInfo.InvariantCulture)} -i \"{source}\" {output}");
            // A picture, or a video shorter than the second, has no frame there: its first frame is taken.
            if (!File.Exists(target))
            {
                error = RunFfmpeg($"-i \"{source}\" {output}");
            }
            if (!File.Exists(target))
            {
                throw new IOException($"no picture from {source}: {error}");
            }
        }

        private string RunFfmpeg(string arguments)
        {
            // -y overwrites the target without prompting, and -v error limits stderr to the errors
            // returned to the caller.
            var startInfo = new ProcessStartInfo(_ffmpegPath, "-y -v error " + arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardError = true
            };
            using (var process = Process.Start(startInfo))
            {
                // Stderr is read to the end before WaitForExit so that ffmpeg cannot block on a
                // full pipe.
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                return error;
            }
        }
    }
}
