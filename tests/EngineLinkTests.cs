/*
 * Tests TcpIPCContainer against the engine program it launches from the test output folder. One
 * test starts the engine on the export port and sends the commands of an export in order: open,
 * get the timeline file, export, then poll the frame and the stop flag. It then checks the output
 * file and a media-info reply, and checks that stopping leaves no engine process. The other test
 * points the container at a path where no program exists and checks that every call answers an
 * empty string and is logged.
 */
using MovieMaker.Common.Utls;
using MovieMaker.Communication;
using MovieMaker.Models.JsonModels;
using MovieMaker.Models.Model.Export;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace MovieMaker.Tests
{
    /// <summary>The container, with the engine's stand-in that it launches.</summary>
    public class EngineLinkTests
    {
        /// <summary>
        /// The engine's path beside the test assembly, with no extension added.
        /// </summary>
        private static readonly string EnginePath = Path.Combine(AppContext.BaseDirectory, "MovieMaker.Engine");
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so each test counts only its own
        /// log entries.
        /// </summary>
        private readonly ListLog _log = new ListLog();

        [Fact]
        public void ExportExchangeEndsInTheOutputFile()
        {
            var container = new TcpIPCContainer(_log, EnginePath, "localhost");
            // Every command in this test goes to the export port with the same 60 000 timeout.
            string Send(MovieCommand command, object content = null) => container.Send(EPort.PORT_EXPORT, container.BuildCommand(command, content, false), 60 * 1000);
            string output = TestFiles.NewPath(".mp4");
            Assert.True(container.Start(EPort.PORT_EXPORT));
            try
            {
                Assert.True(Send(MovieCommand.OPEN_MOVIE, new OpenMovieContent { Profile = "atsc_450p_25", CachePath = Path.GetTempPath() }).ToBoolean());
                // The reply is the path of a timeline file, which the test passes back as the
                // export's XmlFile.
                string mltXml = Send(MovieCommand.GET_EXPORT_MLTXML);
                Assert.True(File.Exists(mltXml));
                var video = new VideoContent { Encoder = "libx264", Width = "1280", Height = "720", FrameRate = "25" };
                Assert.True(Send(MovieCommand.EXPORT_MOVIE, new ExportMovieContent { FileName = output, XmlFile = mltXml, Video = video }).ToBoolean());
                // The expected 150 depends on the timeline file the engine handed back in the
                // earlier step.
                int totalFrames = Send(MovieCommand.GET_TOTAL_EXPORT_FRAME).ToInt();
                Assert.Equal(150, totalFrames);
                // The frame answer is read as 0-based, so the wait ends when frame + 1 reaches the
                // total. There are at most 100 polls 100 ms apart, after which the test goes on
                // and the file check decides.
                for (int i = 0; i < 100 && Send(MovieCommand.GET_EXPORT_FRAME).ToInt() + 1 < totalFrames; i++)
                {
                    Thread.Sleep(100);
                }
                // Reaching the last frame does not mean the export has ended, so the test waits
                // again, with the same bound, for the stop answer before it looks for the output
                // file.
                for (int i = 0; i < 100 && !Send(MovieCommand.GET_EXPORT_STOP).ToBoolean(); i++)
                {
                    Thread.Sleep(100);
                }
                Assert.True(File.Exists(output));

                // TestFiles.Video is made at 25 fps, so the frame rate in the returned
                // PropertiesInfo JSON must be 25.
                string mediaInfo = Send(MovieCommand.GET_MATERIAL_MEDIAINFO, new Property { FileName = TestFiles.Video, FileType = "VIDEO" });
                Assert.Equal(25, IJsonObjectExt.FromJSON<PropertiesInfo>(mediaInfo).Video.FrameRate);
            }
            finally
            {
                // Stopping in finally closes the link even when an assertion above fails, and the
                // last line of the test relies on that.
                container.Stop(EPort.PORT_EXPORT);
            }
            // With the link stopped, Send answers an empty string instead of a stop flag.
            Assert.Equal("", Send(MovieCommand.GET_EXPORT_STOP));
            // The 15-character prefix matches the engine's process name whether or not the system
            // shortens names to that length.
            Assert.DoesNotContain(Process.GetProcesses(), t => t.ProcessName.StartsWith("MovieMaker.Engi"));
        }

        [Fact]
        public void NoEngineAnswersEmptyAndIsLogged()
        {
            // A fresh temp path names no file, so there is no program to launch.
            var container = new TcpIPCContainer(_log, TestFiles.NewPath(""), "localhost");
            var command = container.BuildCommand(MovieCommand.START_CONSUMER, "", false);

            // The test sends before any Start and again after a failed Start, and it expects these
            // three failed calls to leave three log entries.
            Assert.Equal("", container.Send(EPort.PORT_PREVIEW, command, 1000));
            Assert.False(container.Start(EPort.PORT_PREVIEW));
            Assert.Equal("", container.Send(EPort.PORT_PREVIEW, command, 1000));
            Assert.Equal(3, _log.Entries.Count);
        }
    }
}
