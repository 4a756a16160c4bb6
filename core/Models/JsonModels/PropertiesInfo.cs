namespace MovieMaker.Models.JsonModels
{
    /// <summary>The engine's media info of a file.</summary>
    public class PropertiesInfo
    {
        public VideoInfo Video { get; set; }
    }

    public class VideoInfo
    {
        public double FrameRate { get; set; }
    }
}
