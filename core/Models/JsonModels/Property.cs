namespace MovieMaker.Models.JsonModels
{
    /// <summary>The file whose media info the engine is asked for.</summary>
    public class Property
    {
        public string FileName { get; set; }

        public string FileType { get; set; }
    }
}
