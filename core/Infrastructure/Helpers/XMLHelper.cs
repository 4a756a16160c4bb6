/*
 * Deserializes an ExportConfig from an XML file with XmlSerializer. Any failure, whether opening
 * or parsing, is logged with the file name and then rethrown, so callers still receive the
 * original exception.
 */
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models.Model.Export;
using System;
using System.IO;
using System.Xml.Serialization;

namespace MovieMaker.Infrastructure.Helpers
{
    public static class XMLHelper
    {
        /// <summary>Reads an export settings file; a missing or broken file is logged and thrown.</summary>
        public static ExportConfig GetExportConfig(ILog logger, string file)
        {
            try
            {
                using (var stream = File.OpenRead(file))
                {
                    return (ExportConfig)new XmlSerializer(typeof(ExportConfig)).Deserialize(stream);
                }
            }
            catch (Exception ex)
            {
                logger.Log(LogType.ERR, "read export config " + file + " fail.", ex);
                // A bare throw keeps the original stack trace.
                throw;
            }
        }
    }
}
