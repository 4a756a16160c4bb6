/*
 * Represents an aspect ratio as two whole numbers compared by value, so any AspectRatioModel(0, 0)
 * equals Empty.
 */
namespace MovieMaker.Models.Model.RatioModel
{
    public class AspectRatioModel
    {
        /// <summary>No fixed ratio: the export keeps its own width and height.</summary>
        public static readonly AspectRatioModel Empty = new AspectRatioModel(0, 0);

        public AspectRatioModel(int ratioX, int ratioY)
        {
            RatioX = ratioX;
            RatioY = ratioY;
        }

        public int RatioX { get; }

        public int RatioY { get; }

        public override bool Equals(object obj) => obj is AspectRatioModel other && other.RatioX == RatioX && other.RatioY == RatioY;

        /// <summary>
        /// Multiplication comes before XOR: (16, 9) gives 16 * 397 = 6352, and 6352 ^ 9 = 6361.
        /// </summary>
        public override int GetHashCode() => RatioX * 397 ^ RatioY;
    }
}
