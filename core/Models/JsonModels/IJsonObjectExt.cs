/*
 * Parses JSON text into T with Newtonsoft.Json, as used for engine replies.
 */
using Newtonsoft.Json;

namespace MovieMaker.Models.JsonModels
{
    public static class IJsonObjectExt
    {
        public static T FromJSON<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }
}
