using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MovieMaker.Communication
{
    /// <summary>A command to the engine; its JSON is what goes over the link.</summary>
    public class CommandModel
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public MovieCommand Command { get; set; }

        public object Content { get; set; }

        /// <summary>Whether the command is written to the log when it is sent.</summary>
        public bool RecodeCommand { get; set; }

        public override string ToString() => JsonConvert.SerializeObject(this);
    }
}
