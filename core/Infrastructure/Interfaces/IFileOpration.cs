namespace MovieMaker.Infrastructure.Interfaces
{
    public interface IFileOpration
    {
        /// <summary>Writes the frame at that second of a video, or the picture itself, to the target JPEG at width x height.</summary>
        void GetCurrentPicture(string source, string target, double second, int width, int height);
    }
}
