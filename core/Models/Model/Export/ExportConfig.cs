/*
 * Maps the export settings XML onto classes. The root repeats video and audio encoder elements;
 * each video encoder lists resolutions, each resolution lists qualities, and each quality lists
 * bit-rate items. Each audio encoder lists levels with channel, sample-rate and bit-rate choices.
 * Several levels flag one entry with IsDefault, and App relies on the default quality and item to
 * choose the video bit rate.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace MovieMaker.Models.Model.Export
{
    /// <summary>The export settings of one aspect ratio, as in Configs/Export/ExportConfig{X}_{Y}.xml. Bit rates are in kbps.</summary>
    public class ExportConfig
    {
        /// <summary>
        /// XmlElement on a list makes each entry a direct child with no wrapping element, so a file
        /// repeats &lt;VideoDecoder .../&gt; under the root. The other lists below follow the same
        /// layout.
        /// </summary>
        [XmlElement("VideoDecoder")]
        public List<ExportConfigVideoDecoder> VideoDecoders { get; set; } = new List<ExportConfigVideoDecoder>();

        [XmlElement("AudioDecoder")]
        public List<ExportConfigAudioDecoder> AudioDecoders { get; set; } = new List<ExportConfigAudioDecoder>();
    }

    public class ExportConfigVideoDecoder
    {
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>For a hardware encoder, the software encoder it stands for.</summary>
        [XmlAttribute]
        public string DecodeAccelName { get; set; }

        /// <summary>
        /// Boolean attributes missing from the file deserialize as false.
        /// </summary>
        [XmlAttribute]
        public bool IsHWDecode { get; set; }

        [XmlAttribute]
        public bool IsDefault { get; set; }

        [XmlElement("Resolution")]
        public List<VideoDecoderResolution> Resolutions { get; set; } = new List<VideoDecoderResolution>();
    }

    public class VideoDecoderResolution
    {
        /// <summary>"WIDTHxHEIGHT".</summary>
        [XmlAttribute]
        public string value { get; set; }

        [XmlAttribute]
        public bool IsOnlyHardExport { get; set; }

        [XmlElement("Quality")]
        public List<ExportConfigQuality> Qualities { get; set; } = new List<ExportConfigQuality>();
    }

    public class ExportConfigQuality
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public bool IsDefault { get; set; }

        [XmlElement("Item")]
        public List<ExportConfigDecoderItem> Items { get; set; } = new List<ExportConfigDecoderItem>();

        /// <summary>
        /// Max and Min throw InvalidOperationException when Items is empty. Items of 2000, 4000 and
        /// 8000 give 8000 and 2000.
        /// </summary>
        public int GetMaxBitRate() => Items.Max(t => t.BitRate);

        public int GetMinBitRate() => Items.Min(t => t.BitRate);
    }

    public class ExportConfigDecoderItem
    {
        [XmlAttribute]
        public int BitRate { get; set; }

        [XmlAttribute]
        public bool IsDefault { get; set; }
    }

    public class ExportConfigAudioDecoder
    {
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Audio has no resolution or quality level: each encoder goes straight to named levels.
        /// </summary>
        [XmlElement("Level")]
        public List<AudioDecoderLevel> Levels { get; set; } = new List<AudioDecoderLevel>();
    }

    public class AudioDecoderLevel
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlElement("Channel")]
        public List<AudioChannel> Channels { get; set; } = new List<AudioChannel>();

        [XmlElement("Samplerate")]
        public List<AudioSamplerate> Samplerates { get; set; } = new List<AudioSamplerate>();

        [XmlElement("Bitrate")]
        public List<AudioBitrate> Bitrates { get; set; } = new List<AudioBitrate>();
    }

    public class AudioChannel
    {
        /// <summary>
        /// Channel and sample rate are kept as strings, while bit rates are integers.
        /// </summary>
        [XmlAttribute]
        public string Channel { get; set; }

        [XmlAttribute]
        public bool IsDefault { get; set; }
    }

    public class AudioSamplerate
    {
        [XmlAttribute]
        public string SmpRate { get; set; }

        [XmlAttribute]
        public bool IsDefault { get; set; }
    }

    public class AudioBitrate
    {
        [XmlAttribute]
        public int BitRate { get; set; }

        [XmlAttribute]
        public bool IsDefault { get; set; }
    }
}
