// Stand-in for the video engine, which this project doesn't hold (a renderer is not rebuilt): it serves
// one link on this machine at the port it is given, answers each command line as the engine would,
// from what it is sent, and exits when the link closes. Its "render" only counts frames and writes a
// placeholder output file.
using MovieMaker.Communication;
using MovieMaker.Models.JsonModels;
using MovieMaker.Models.Model.Export;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;

var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
listener.Start();
using var client = listener.AcceptTcpClient();
listener.Stop();
using var reader = new StreamReader(client.GetStream());
using var writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
int totalFrames = 0, frame = 0;
bool stopped = false;
var render = new CancellationTokenSource();
string line;
while ((line = reader.ReadLine()) != null)
{
    var command = JsonConvert.DeserializeObject<CommandModel>(line)!;
    string answer;
    try
    {
        answer = command.Command switch
        {
            MovieCommand.GET_EXPORT_MLTXML => CopyTimeline(),
            MovieCommand.EXPORT_MOVIE => Export(((JObject)command.Content!).ToObject<ExportMovieContent>()!),
            MovieCommand.GET_TOTAL_EXPORT_FRAME => totalFrames.ToString(),
            MovieCommand.GET_EXPORT_FRAME => frame.ToString(),
            MovieCommand.GET_EXPORT_STOP => stopped.ToString(),
            MovieCommand.RESET_EXPORT => Reset(),
            MovieCommand.GET_MATERIAL_MEDIAINFO => MediaInfo(((JObject)command.Content!).ToObject<Property>()!.FileName),
            MovieCommand.GET_HWACCEL_INFO => "[]",
            _ => "True"
        };
    }
    catch (Exception ex)
    {
        Console.Error.WriteLine($"{command.Command}: {ex.Message}");
        answer = "";
    }
    writer.WriteLine(answer);
}

static string CopyTimeline()
{
    string file = Path.Combine(Path.GetTempPath(), $"export_{Guid.NewGuid():n}.mlt");
    File.Copy(Path.Combine(AppContext.BaseDirectory, "timeline.mlt"), file);
    return file;
}

// Renders in the background: the current frame (0-based) runs to the last, then the output file is
// written and the export has stopped.
string Export(ExportMovieContent content)
{
    render.Cancel();
    var mlt = XDocument.Load(content.XmlFile).Root!;
    totalFrames = mlt.Elements("playlist").Select(playlist => playlist.Elements().Sum(item => item.Name == "blank"
        ? (int)item.Attribute("length")! : item.Name == "entry" ? (int)item.Attribute("out")! - (int)item.Attribute("in")! + 1 : 0)).DefaultIfEmpty(0).Max();
    frame = 0;
    stopped = false;
    render = new CancellationTokenSource();
    var token = render.Token;
    Task.Run(async () =>
    {
        while (frame < totalFrames - 1)
        {
            await Task.Delay(20, token);
            frame++;
        }
        File.WriteAllText(content.FileName, $"placeholder for a {content.Video.Width}x{content.Video.Height} {content.Video.Encoder} export");
        stopped = true;
    }, token);
    return "True";
}

string Reset()
{
    render.Cancel();
    return "True";
}

static string MediaInfo(string file)
{
    var ffprobe = Process.Start(new ProcessStartInfo("ffprobe", ["-v", "error", "-select_streams", "v:0", "-show_entries", "stream=r_frame_rate", "-of", "csv=p=0", file])
    {
        RedirectStandardOutput = true
    })!;
    string[] rate = ffprobe.StandardOutput.ReadToEnd().Trim().Split('/');
    ffprobe.WaitForExit();
    return ffprobe.ExitCode != 0 || rate.Length != 2 ? ""
        : JsonConvert.SerializeObject(new PropertiesInfo { Video = new VideoInfo { FrameRate = double.Parse(rate[0]) / double.Parse(rate[1]) } });
}
