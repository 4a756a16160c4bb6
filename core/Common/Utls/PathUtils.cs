using System;
using System.IO;

namespace MovieMaker.Common.Utls
{
    public static class PathUtils
    {
        /// <summary>The program's folder, where its settings files lie.</summary>
        public static string AppPath => AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>The program's folder in the user's local data.</summary>
        public static string DataPath => Folder(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MovieMaker");

        public static string CachePath => Folder(DataPath, "Cache");

        public static string ThumbCachePath => Folder(CachePath, "Thumb");

        private static string Folder(string parent, string name)
        {
            string path = Path.Combine(parent, name);
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
