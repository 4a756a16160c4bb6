/*
 * Checks data files that ship with the program: the export settings read through
 * XMLHelper.GetExportConfig, how that method fails, and the texts found through LanguageExtend._T.
 * The settings tests pin the defaults each file must hold, so changing a shipped default means
 * changing these tests too.
 */
using MovieMaker.Infrastructure.Helpers;
using MovieMaker.LogFactory;
using MovieMaker.Translation;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace MovieMaker.Tests
{
    public class ShippedDataTests
    {
        /// <summary>
        /// The same checks run on both export settings files, so the two files must agree on every
        /// value below.
        /// </summary>
        [Theory]
        [InlineData("ExportConfig0_0.xml")]
        [InlineData("ExportConfig16_9.xml")]
        public void ExportSettingsFilesLoad(string fileName)
        {
            var config = XMLHelper.GetExportConfig(new ListLog(), Path.Combine(AppContext.BaseDirectory, "Configs", "Export", fileName));

            var encoder = Assert.Single(config.VideoDecoders);
            Assert.Equal("libx264", encoder.Name);
            Assert.False(encoder.IsHWDecode);
            // Exactly one resolution may be marked for hardware export only.
            Assert.Single(encoder.Resolutions, t => t.IsOnlyHardExport);
            var resolution = encoder.Resolutions.Single(t => t.value == "1920x1080");
            var quality = Assert.Single(resolution.Qualities, t => t.IsDefault);
            Assert.Equal(5000, Assert.Single(quality.Items, t => t.IsDefault).BitRate);
            // The lowest and highest bit rates among the quality's items.
            Assert.Equal((4000, 5000), (quality.GetMinBitRate(), quality.GetMaxBitRate()));
            var level = Assert.Single(config.AudioDecoders, t => t.Name == "aac").Levels.Single(t => t.Name == "normal");
            Assert.Equal("2", level.Channels.Single(t => t.IsDefault).Channel);
            Assert.Equal("44100", level.Samplerates.Single(t => t.IsDefault).SmpRate);
            Assert.Equal(128, level.Bitrates.Single(t => t.IsDefault).BitRate);
        }

        [Fact]
        public void MissingOrBrokenSettingsFileIsLoggedAndThrown()
        {
            var log = new ListLog();
            string broken = TestFiles.NewPath(".xml");
            // The file is cut off inside an attribute, so its XML can't be parsed.
            File.WriteAllText(broken, "<ExportConfig><VideoDecoder Name=");

            Assert.Throws<FileNotFoundException>(() => XMLHelper.GetExportConfig(log, TestFiles.NewPath(".xml")));
            Assert.Throws<InvalidOperationException>(() => XMLHelper.GetExportConfig(log, broken));
            // Only ERR entries are counted, and the two failures above are expected to log two
            // errors.
            Assert.Equal(2, log.Entries.Count(t => t.Type == LogType.ERR));
        }

        [Fact]
        public void TextsComeFromTheLanguageFileOrAreTheKey()
        {
            // _T loads Languages/en-US.json beside the program once and keeps it for the rest of
            // the process, so this test needs the shipped file to hold this key.
            Assert.Equal("The export failed.", LanguageExtend._T("ExportManager_Export_Error"));
            // A key that is not in the file comes back as itself.
            Assert.Equal("No_Such_Key", LanguageExtend._T("No_Such_Key"));
        }
    }
}
