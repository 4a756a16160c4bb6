/*
 * Edits MLT XML in place: profile size, aspect and frame rate, and audio that runs past the video.
 * The implementation returns false on failure from the bool methods.
 */
using MovieMaker.Models.Model.Export;
using MovieMaker.Models.Model.RatioModel;

namespace MovieMaker.ProjectXmlService
{
    /// <summary>Rewrites the timeline's MLT XML file before an export.</summary>
    public interface IMltXmlConverter
    {
        void TrimAudioToVideoLength(string file);

        bool ConvertAspect(string file, VideoContent video, AspectRatioModel aspectRatio);

        bool ConverterFrameRate(string file, VideoContent video);

        bool CanTrimAudioToVideo(string file, ref int maxTime);
    }
}
