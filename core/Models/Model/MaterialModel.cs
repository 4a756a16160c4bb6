namespace MovieMaker.Models.Model
{
    /// <summary>A media file in the project: where it lies, and its size and frame rate (0: not known).</summary>
    public class MaterialModel
    {
        public MediaType Category { get; set; }

        public string ThumImagePath { get; set; }

        public string PreviewPath { get; set; }

        public string SourceFileAddress { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public double FrameRate { get; set; }
    }
}
