namespace MovieMaker.Common.Utls
{
    /// <summary>Reads the engine's answers: false and 0 for anything that is not a boolean or a number.</summary>
    public static class StringExtensions
    {
        public static bool ToBoolean(this string value) => bool.TryParse(value, out bool result) && result;

        public static int ToInt(this string value) => int.TryParse(value, out int result) ? result : 0;
    }
}
