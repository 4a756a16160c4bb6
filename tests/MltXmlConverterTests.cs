/*
 * Tests MltXmlConverter on a small MLT timeline written to a fresh temp file before each test. The
 * aspect and frame-rate tests read the profile element back from disk after each call to see what
 * was saved. They also check that bad input returns false, leaves the file as it was and is
 * logged. The trim tests check that audio longer than the video is found and cut back to the
 * video's length, and that a missing file is only logged.
 */
using MovieMaker.Models.Model.Export;
using MovieMaker.Models.Model.RatioModel;
using MovieMaker.ProjectXmlService;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace MovieMaker.Tests
{
    public class MltXmlConverterTests
    {
        // A 5 s video track (125 frames at 25 fps) under a 7 s audio track.
        private const string Timeline = @"<mlt>
  <profile width='1280' height='720' frame_rate_num='25' frame_rate_den='1' display_aspect_num='16' display_aspect_den='9' sample_aspect_num='1' sample_aspect_den='1' />
  <playlist id='video'><entry producer='clip' in='0' out='49' /><blank length='25' /><entry producer='clip' in='100' out='149' /></playlist>
  <playlist id='music'><entry producer='song' in='10' out='109' /><blank length='10' /><entry producer='song' in='0' out='49' /><blank length='5' /><entry producer='song' in='0' out='9' /></playlist>
  <tractor><multitrack><track producer='video' /><track producer='music' hide='video' /></multitrack></tractor>
</mlt>";

        private readonly ListLog _log = new ListLog();
        private readonly MltXmlConverter _converter;
        /// <summary>
        /// A new path per test instance, so each test edits its own copy of the timeline.
        /// </summary>
        private readonly string _file = TestFiles.NewPath(".mlt");

        public MltXmlConverterTests()
        {
            _converter = new MltXmlConverter(_log);
            File.WriteAllText(_file, Timeline);
        }

        /// <summary>
        /// Loads the file anew on each call, so it sees what the converter saved; a missing
        /// attribute gives null.
        /// </summary>
        private string Profile(string name) => (string)XDocument.Load(_file).Root.Element("profile").Attribute(name);

        [Fact]
        public void ConvertAspectSetsSizeAndDisplayAspect()
        {
            // The given 4:3 ratio is written as the display aspect although 1920x1080 itself is
            // 16:9, and the sample aspect stays 1.
            Assert.True(_converter.ConvertAspect(_file, new VideoContent { Width = "1920", Height = "1080" }, new AspectRatioModel(4, 3)));
            Assert.Equal(("1920", "1080", "4", "3", "1"), (Profile("width"), Profile("height"), Profile("display_aspect_num"), Profile("display_aspect_den"), Profile("sample_aspect_num")));

            // With AspectRatioModel.Empty the test expects the display aspect to come from the
            // size: 640:480 divided by their common factor 160 is 4:3.
            Assert.True(_converter.ConvertAspect(_file, new VideoContent { Width = "640", Height = "480" }, AspectRatioModel.Empty));
            Assert.Equal(("640", "4", "3"), (Profile("width"), Profile("display_aspect_num"), Profile("display_aspect_den")));
        }

        [Fact]
        public void ConvertAspectFailsOnBadSizeOrNoProfileOrFile()
        {
            // A width that isn't a number returns false with nothing saved, so the profile keeps
            // its 1280.
            Assert.False(_converter.ConvertAspect(_file, new VideoContent { Width = "wide", Height = "720" }, AspectRatioModel.Empty));
            Assert.Equal("1280", Profile("width"));
            // Overwrites the timeline with a document that has no profile element.
            File.WriteAllText(_file, "<mlt />");
            Assert.False(_converter.ConvertAspect(_file, new VideoContent { Width = "1920", Height = "1080" }, AspectRatioModel.Empty));
            Assert.False(_converter.ConvertAspect(TestFiles.NewPath(".mlt"), new VideoContent { Width = "1920", Height = "1080" }, AspectRatioModel.Empty));
            // The three failures above are expected to leave three log entries.
            Assert.Equal(3, _log.Entries.Count);
        }

        [Fact]
        public void ConverterFrameRateWritesTheRateAsAFraction()
        {
            // 29.97 is expected as 30000/1001 (about 29.97003), while a whole rate such as 24 gets
            // the denominator 1.
            Assert.True(_converter.ConverterFrameRate(_file, new VideoContent { FrameRate = "29.97" }));
            Assert.Equal(("30000", "1001"), (Profile("frame_rate_num"), Profile("frame_rate_den")));
            Assert.True(_converter.ConverterFrameRate(_file, new VideoContent { FrameRate = "24" }));
            Assert.Equal(("24", "1"), (Profile("frame_rate_num"), Profile("frame_rate_den")));

            // An unreadable rate returns false and leaves the last saved rate of 24.
            Assert.False(_converter.ConverterFrameRate(_file, new VideoContent { FrameRate = "fast" }));
            Assert.Equal("24", Profile("frame_rate_num"));
        }

        [Fact]
        public void AudioPastTheVideoCanBeTrimmedToIt()
        {
            int maxTime = 0;
            // The video track is 50 + 25 + 50 = 125 frames (5 s at 25 fps) and the music is 100 +
            // 10 + 50 + 5 + 10 = 175 frames (7 s). So trimming is possible, and maxTime is set to
            // the video's 5 s.
            Assert.True(_converter.CanTrimAudioToVideo(_file, ref maxTime));
            Assert.Equal(5, maxTime);

            _converter.TrimAudioToVideoLength(_file);

            var playlists = XDocument.Load(_file).Root.Elements("playlist").ToList();
            Assert.Equal(new[] { "entry:0-49", "blank:25", "entry:100-149" }, Describe(playlists[0]));
            // The music is cut at frame 125. After 100 + 10 frames, 15 frames of the 0-49 entry
            // remain, so it ends at 14, and the blank and entry after it are dropped; the video is
            // unchanged.
            Assert.Equal(new[] { "entry:10-109", "blank:10", "entry:0-14" }, Describe(playlists[1]));
            maxTime = 0;
            // Once the audio ends with the video there is nothing to trim, and maxTime keeps the 0
            // it was given.
            Assert.False(_converter.CanTrimAudioToVideo(_file, ref maxTime));
            Assert.Equal(0, maxTime);
        }

        [Fact]
        public void TrimmingAMissingFileIsLogged()
        {
            int maxTime = 0;
            string missing = TestFiles.NewPath(".mlt");
            // Neither call may create the missing file, and the two calls are expected to leave
            // two log entries.
            Assert.False(_converter.CanTrimAudioToVideo(missing, ref maxTime));
            _converter.TrimAudioToVideoLength(missing);
            Assert.False(File.Exists(missing));
            Assert.Equal(2, _log.Entries.Count);
        }

        /// <summary>
        /// Writes each child as "blank:length" or "entry:in-out"; any child not named blank is read
        /// as an entry.
        /// </summary>
        private static string[] Describe(XElement playlist) => playlist.Elements()
            .Select(t => t.Name == "blank" ? $"blank:{t.Attribute("length").Value}" : $"entry:{t.Attribute("in").Value}-{t.Attribute("out").Value}").ToArray();
    }
}
