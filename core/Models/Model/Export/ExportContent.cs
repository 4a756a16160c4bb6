/*
 * Holds plain data for export: the format and encoder choices, and the contents of the OPEN_MOVIE
 * and EXPORT_MOVIE engine commands. Every field in the audio and video parts is a string, so
 * numbers such as width and bit rate reach the engine as JSON strings.
 */
using System.Collections.Generic;

namespace MovieMaker.Models.Model.Export
{
    /// <summary>A format offered for export, with the encoder, resolution and frame rate choices it allows.</summary>
    public class ExportConfigPlatformType
    {
        public string Name { get; set; }

        /// <summary>
        /// App fills this with a single item built from the command line.
        /// </summary>
        public List<TypeItem> Items { get; set; } = new List<TypeItem>();
    }

    public class TypeItem
    {
        public string VideoDecoder { get; set; }

        public string AudioDecoder { get; set; }

        /// <summary>"WIDTHxHEIGHT".</summary>
        public string Resolution { get; set; }

        public string FameRate { get; set; }
    }

    /// <summary>The EXPORT_MOVIE command's content.</summary>
    public class ExportMovieContent
    {
        public string FileName { get; set; }

        public string QulityLevel { get; set; }

        public string XmlFile { get; set; }

        public AudioContent Audio { get; set; }

        public VideoContent Video { get; set; }
    }

    public class AudioContent
    {
        public string Encoder { get; set; }

        public string Channel { get; set; }

        public string SampleRate { get; set; }

        public string BitRate { get; set; }
    }

    public class VideoContent
    {
        public string Encoder { get; set; }

        /// <summary>
        /// ConvertAspect reads Width and Height with int.Parse, so they must be whole numbers such
        /// as "1920".
        /// </summary>
        public string Width { get; set; }

        public string Height { get; set; }

        /// <summary>
        /// ConverterFrameRate parses this with invariant culture, so "29.97" needs a point rather
        /// than a comma.
        /// </summary>
        public string FrameRate { get; set; }

        public string BitRate { get; set; }
    }

    /// <summary>The OPEN_MOVIE command's content.</summary>
    public class OpenMovieContent
    {
        public string Profile { get; set; }

        public long WindowID { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public string CachePath { get; set; }
    }
}
