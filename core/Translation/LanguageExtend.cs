using MovieMaker.Common.Utls;
using MovieMaker.Models.JsonModels;
using System.Collections.Generic;
using System.IO;

namespace MovieMaker.Translation
{
    public static class LanguageExtend
    {
        private static Dictionary<string, string> _texts;

        /// <summary>The text for the key from the language file; the key itself where the file or key is missing.</summary>
        public static string _T(string key)
        {
            if (_texts == null)
            {
                string file = Path.Combine(PathUtils.AppPath, "Languages", "en-US.json");
                _texts = File.Exists(file) ? IJsonObjectExt.FromJSON<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
            }
            return _texts.TryGetValue(key, out string text) ? text : key;
        }
    }
}
