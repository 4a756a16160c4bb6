/*
 * Loads an MLT XML file, changes its profile or its audio playlists, and saves it back over the
 * same path. Playlists are matched to tractor tracks by id, and all lengths are counted in frames.
 * The aspect and frame-rate methods set profile attributes from the export's video settings.
 * CanTrimAudioToVideo reports whether any audio track outlasts the video and gives the video's
 * length in seconds, and TrimAudioToVideoLength cuts audio tracks to the video's frame count.
 * Errors are logged rather than thrown.
 */
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models.Model.Export;
using MovieMaker.Models.Model.RatioModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace MovieMaker.ProjectXmlService
{
    /// <summary>
    /// Works on MLT XML: a profile, playlists of entries (in, out) and blanks (length), in frames, and a
    /// tractor whose tracks name the playlists; audio-only tracks carry hide="video". The video's length
    /// is its longest track that is not audio-only.
    /// </summary>
    public class MltXmlConverter : IMltXmlConverter
    {
        private readonly ILog _logger;

        public MltXmlConverter(ILog logger)
        {
            _logger = logger;
        }

        public bool ConvertAspect(string file, VideoContent video, AspectRatioModel aspectRatio)
        {
            return Edit(file, mlt =>
            {
                XElement profile = Profile(mlt);
                // A non-numeric width or height throws here. Edit then returns false before
                // saving, so the file stays as it was.
                int width = int.Parse(video.Width);
                int height = int.Parse(video.Height);
                int ratioX = aspectRatio.RatioX;
                int ratioY = aspectRatio.RatioY;
                // With Empty the ratio is reduced from the size: 1920x1080 has GCD 120 and gives
                // 16:9. A 0x0 size divides by zero, which Edit turns into false.
                if (aspectRatio.Equals(AspectRatioModel.Empty))
                {
                    int divisor = Gcd(width, height);
                    ratioX = width / divisor;
                    ratioY = height / divisor;
                }
                profile.SetAttributeValue("width", width);
                profile.SetAttributeValue("height", height);
                profile.SetAttributeValue("display_aspect_num", ratioX);
                profile.SetAttributeValue("display_aspect_den", ratioY);
                // A sample aspect of 1:1 declares square pixels.
                profile.SetAttributeValue("sample_aspect_num", 1);
                profile.SetAttributeValue("sample_aspect_den", 1);
            });
        }

        public bool ConverterFrameRate(string file, VideoContent video)
        {
            return Edit(file, mlt =>
            {
                double rate = double.Parse(video.FrameRate, CultureInfo.InvariantCulture);
                // 30 gives 30/1. 29.97 rounds to 30, lies within 0.01 of 30000/1001 and gives
                // that. 23.976 gives 24000/1001. 12.5 rounds to 12 under banker's rounding, is not
                // near 12000/1001 and gives 12500/1000.
                int whole = (int)Math.Round(rate);
                // Rates such as 29.97 and 23.976 are the whole rate times 1000/1001.
                var (num, den) = rate == whole ? (whole, 1)
                    : Math.Abs(rate - whole * 1000.0 / 1001) < 0.01 ? (whole * 1000, 1001)
                    : ((int)Math.Round(rate * 1000), 1000);
                XElement profile = Profile(mlt);
                profile.SetAttributeValue("frame_rate_num", num);
                profile.SetAttributeValue("frame_rate_den", den);
            });
        }

        public bool CanTrimAudioToVideo(string file, ref int maxTime)
        {
            try
            {
                XElement mlt = XDocument.Load(file).Root;
                int videoLength = VideoLength(mlt);
                // This returns false when no audio track is longer than the video, including when
                // there are no tracks, and maxTime is then left unchanged.
                if (!Tracks(mlt).Any(t => t.IsAudio && TrackLength(t.Playlist) > videoLength))
                {
                    return false;
                }
                XElement profile = Profile(mlt);
                // Frames are converted to whole seconds, truncated: 2700 frames at 30000/1001 is
                // 2700 × 1001 / 30000 = 90.09, which gives 90. A missing rate attribute throws,
                // and the catch below turns that into false.
                maxTime = (int)(videoLength * (double)profile.Attribute("frame_rate_den") / (double)profile.Attribute("frame_rate_num"));
                return true;
            }
            catch (Exception ex)
            {
                _logger.Log(LogType.ERR, "read mlt xml " + file + " fail.", ex);
                return false;
            }
        }

        public void TrimAudioToVideoLength(string file)
        {
            Edit(file, mlt =>
            {
                int videoLength = VideoLength(mlt);
                // ToList takes a snapshot so that removing items does not disturb the enumeration
                // of tracks or items.
                foreach (var track in Tracks(mlt).Where(t => t.IsAudio).ToList())
                {
                    // This is the frame where the current item starts, counted from the start of
                    // the playlist.
                    int position = 0;
                    foreach (XElement item in Items(track.Playlist).ToList())
                    {
                        int length = Length(item);
                        // An item that starts at or after the video's end is removed.
                        if (position >= videoLength)
                        {
                            item.Remove();
                        }
                        else if (position + length > videoLength)
                        {
                            // An item crossing the end keeps videoLength - position frames. With a
                            // video of 100 frames, an entry with in=10 and out=59 at position 80
                            // gets out = 10 + 100 - 80 - 1 = 29, which is 20 frames.
                            if (item.Name == "blank")
                            {
                                item.SetAttributeValue("length", videoLength - position);
                            }
                            else
                            {
                                item.SetAttributeValue("out", (int)item.Attribute("in") + videoLength - position - 1);
                            }
                        }
                        // The position advances by the length read before any change, so later
                        // items are judged against the untrimmed timeline.
                        position += length;
                    }
                }
            });
        }

        /// <summary>Loads the file, changes it and saves it; false, logged, where any of that fails.</summary>
        private bool Edit(string file, Action<XElement> change)
        {
            try
            {
                XDocument document = XDocument.Load(file);
                change(document.Root);
                // The file is saved only after the change succeeds, so a failing change leaves it
                // untouched.
                document.Save(file);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Log(LogType.ERR, "convert mlt xml " + file + " fail.", ex);
                return false;
            }
        }

        private static XElement Profile(XElement mlt) => mlt.Element("profile") ?? throw new InvalidDataException("the mlt xml has no profile.");

        private static IEnumerable<(XElement Playlist, bool IsAudio)> Tracks(XElement mlt)
        {
            // A playlist without an id, or two playlists sharing one, makes ToDictionary throw,
            // and callers turn that into false.
            var playlists = mlt.Elements("playlist").ToDictionary(p => (string)p.Attribute("id"));
            foreach (XElement track in mlt.Descendants("tractor").Descendants("track"))
            {
                // A track whose producer is not a playlist is skipped and counts toward neither
                // length.
                if (playlists.TryGetValue((string)track.Attribute("producer") ?? "", out XElement playlist))
                {
                    yield return (playlist, (string)track.Attribute("hide") == "video");
                }
            }
        }

        private static IEnumerable<XElement> Items(XElement playlist) => playlist.Elements().Where(e => e.Name == "entry" || e.Name == "blank");

        /// <summary>
        /// Entry in and out are inclusive: in 0 and out 24 give 25 frames.
        /// </summary>
        private static int Length(XElement item) => item.Name == "blank" ? (int)item.Attribute("length") : (int)item.Attribute("out") - (int)item.Attribute("in") + 1;

        private static int TrackLength(XElement playlist) => Items(playlist).Sum(Length);

        /// <summary>
        /// With no video track the length is 0, so trimming removes every audio item.
        /// </summary>
        private static int VideoLength(XElement mlt) => Tracks(mlt).Where(t => !t.IsAudio).Select(t => TrackLength(t.Playlist)).DefaultIfEmpty(0).Max();

        /// <summary>
        /// This is Euclid's algorithm: Gcd(1920, 1080) steps through (1080, 840), (840, 240), (240,
        /// 120) and (120, 0), giving 120.
        /// </summary>
        private static int Gcd(int a, int b) => b == 0 ? a : Gcd(b, a % b);
    }
}
