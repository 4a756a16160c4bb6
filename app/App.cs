/*
 * Runs one export from the command line. It checks the arguments and registers every shared
 * service as a single instance in a static provider. It then starts the preview and advance engine
 * processes, opens a project if a path is given, and drives ExportManager through a blocking
 * ExportAsync call that reports progress on the console. The engines are stopped afterwards. The
 * exit code is 0 when the completion callback reported success, 1 when it did not, and 2 when
 * there are too few arguments.
 */
using Microsoft.Extensions.DependencyInjection;
using MovieMaker.Common.Utls;
using MovieMaker.Communication;
using MovieMaker.Communication.ITF;
using MovieMaker.DependencyInjection;
using MovieMaker.ExportService;
using MovieMaker.GAService;
using MovieMaker.GAService.ITF;
using MovieMaker.Infrastructure;
using MovieMaker.Infrastructure.Interfaces;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models.Model.Export;
using MovieMaker.Models.Model.RatioModel;
using MovieMaker.ProjectXmlService;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows;

namespace MovieMaker
{
    /// <summary>The start: registers the services that ExportManager takes and runs one export.</summary>
    public class App : Application
    {
        [STAThread]
        public static int Main(string[] args)
        {
            // Seven arguments are required, with the duration last, as in "0:1:30". An eighth
            // argument, the project file, is optional.
            if (args.Length < 7)
            {
                Console.WriteLine("usage: MovieMaker output format videoEncoder resolution frameRate audioEncoder h:m:s [project]");
                return 2;
            }
            var settings = ConfigurationManager.AppSettings;
            var logger = new FileLog(Path.Combine(PathUtils.DataPath, "MovieMaker.log"));
            // The engine path is taken relative to the program folder, while the host is used as
            // it stands in the app settings.
            var container = new TcpIPCContainer(logger, Path.Combine(PathUtils.AppPath, settings["EnginePath"]), settings["EngineHost"]);
            var projectManager = new ProjectManager();
            // The provider is stored statically so that classes created later can resolve these
            // services. It is filled before ExportManager is created.
            ApplicationServiceExtensions.Provider = new ServiceCollection()
                .AddSingleton<ILog>(logger)
                .AddSingleton<IPCContainer>(container)
                .AddSingleton<IProjectManager>(projectManager)
                .AddSingleton<IUserOperateData>(new UserOperateData())
                .AddSingleton<IFileOpration>(new FileOpration(settings["FfmpegPath"]))
                .AddSingleton<IMltXmlConverter>(new MltXmlConverter(logger))
                .AddSingleton<IGAService>(new GAServiceStub(logger))
                .BuildServiceProvider();
            // Constructing the Application sets Application.Current for the code that runs after
            // it.
            new App();

            // The export below runs on the preview port, and the advance engine is the one
            // DecodeAccelInfo queries.
            container.Start(EPort.PORT_PREVIEW);
            container.Start(EPort.PORT_ADVANCE);
            if (args.Length > 7)
            {
                projectManager.Open(args[7]);
            }

            var exportManager = new ExportManager();
            // This stays false unless the completion callback is called with true, and it decides
            // the exit code.
            bool exported = false;
            exportManager.SetExportEvent(result =>
                {
                    exported = result;
                    Console.WriteLine(result ? "export complete: " + args[0] : "export failed");
                },
                error => Console.WriteLine("export error: " + error),
                percentage => Console.WriteLine($"exported {percentage}%"),
                time => Console.WriteLine("elapsed " + time));
            AspectRatioModel ratio = AspectRatioModel.Empty;
            ExportConfig config = exportManager.ExportConfig(ratio);
            var typeItem = new TypeItem { VideoDecoder = args[2], Resolution = args[3], FameRate = args[4], AudioDecoder = args[5] };
            var platformType = new ExportConfigPlatformType { Name = args[1], Items = new List<TypeItem> { typeItem } };
            double exportSize = exportManager.CalcExportSize(typeItem, args[6]);
            Console.WriteLine($"estimated size {exportSize} MB");
            // The bit-rate item is chosen by walking the encoder named by args[2], then the
            // resolution equal to args[3] (such as "1920x1080"), then the default quality, then
            // its default item. The ?. chain yields null as soon as any level is missing.
            var videoDecoderItem = config.VideoDecoders.FirstOrDefault(t => t.Name == typeItem.VideoDecoder)?.Resolutions
                .FirstOrDefault(t => t.value == typeItem.Resolution)?.Qualities.FirstOrDefault(t => t.IsDefault)?.Items.FirstOrDefault(t => t.IsDefault);
            var audioDecoder = config.AudioDecoders.FirstOrDefault(t => t.Name == typeItem.AudioDecoder);
            // Wait blocks until the export task ends. An exception inside the task surfaces here
            // wrapped in an AggregateException.
            exportManager.ExportAsync(args[0], platformType, typeItem, audioDecoder, videoDecoderItem, exportSize, args[6],
                false, true, EPort.PORT_PREVIEW, ratio, false).Wait();

            exportManager.Dispose();
            container.Stop(EPort.PORT_PREVIEW);
            container.Stop(EPort.PORT_ADVANCE);
            return exported ? 0 : 1;
        }
    }
}
