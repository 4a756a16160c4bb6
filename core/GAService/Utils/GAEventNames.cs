namespace MovieMaker.GAService.Utils
{
    /// <summary>The categories and actions of the analytics events.</summary>
    public static class GAEventNames
    {
        public const string ExportCategory = "Export";

        public const string ExportCanceled = "ExportCanceledClick";

        public const string ExecExport = "ExecExport";
    }
}
