/*
 * Defines two export analytics events: a cancel, and a run whose label joins format, extension,
 * resolution, frame rate and duration with semicolons, such as "mp4;.mp4;1920x1080;30;90".
 */
using MovieMaker.GAService.Utils;

namespace MovieMaker.GAService.Models.Export
{
    public class ExportcanceledClick : BehaviorEvent
    {
        public ExportcanceledClick() : base(GAEventNames.ExportCategory, GAEventNames.ExportCanceled)
        {
        }
    }

    public class ExecExport : BehaviorEvent
    {
        public ExecExport(string extension, string duration, string resolution, string frameRate, string formatName)
            : base(GAEventNames.ExportCategory, GAEventNames.ExecExport, $"{formatName};{extension};{resolution};{frameRate};{duration}")
        {
        }
    }
}
