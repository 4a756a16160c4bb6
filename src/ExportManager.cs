/*
 * Drives a video export by sending commands over IPC to a separate engine process and reporting
 * progress back through callbacks. ExportAsync is the entry point: it fetches and adjusts the
 * engine's MLT XML, starts the export port, opens and exports the movie, then polls frame counts
 * once a second until the engine reports it has stopped. Per-aspect-ratio export settings are
 * loaded from XML into a cached ExportConfig, and GetPlatformVideoDecoder, GetVideoQuality,
 * PackExportContent and CalcExportSize all read that cache, so ExportConfig(ratio) must run first.
 * A timer reports elapsed time, and a shared CancellationTokenSource lets CancelExport stop the
 * run between steps.
 */
using MovieMaker.Common.Utls;
using MovieMaker.Communication;
using MovieMaker.Communication.ITF;
using MovieMaker.DependencyInjection;
using MovieMaker.GAService.ITF;
using MovieMaker.GAService.Models;
using MovieMaker.GAService.Models.Export;
using MovieMaker.GAService.Utils;
using MovieMaker.Infrastructure.Helpers;
using MovieMaker.Infrastructure.Interfaces;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models;
using MovieMaker.Models.JsonModels;
using MovieMaker.Models.Model;
using MovieMaker.Models.Model.EnumType;
using MovieMaker.Models.Model.Export;
using MovieMaker.Models.Model.ProjectManagementModel;
using MovieMaker.Models.Model.RatioModel;
using MovieMaker.ProjectXmlService;
using MovieMaker.Translation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace MovieMaker.ExportService
{
    public class ExportManager : IDisposable
    {
        /// <summary>
        /// Fallback frame rate. It is used when frame-rate conversion fails, for non-video exports,
        /// and whenever GetDefauleFrameRate cannot settle on a single known rate.
        /// </summary>
        private const double DefaultRate = 25;

        #region DataContainer
        private IProjectManager _project;
        private IPCContainer _ipcContainer;
        private ILog _logger = null;
        private IUserOperateData _userOperateData;
        private IGAService _gAService;
        private IFileOpration _fileOpration;
        private IMltXmlConverter _mltXmlConverter;

        /// <summary>
        /// Cached settings for _CurrentExportRatio. GetPlatformVideoDecoder reads this field
        /// directly rather than through ExportConfig().
        /// </summary>
        private ExportConfig _exportConfig;

        /// <summary>
        /// Reloads from disk only when the ratio differs from the cached one. Repeated calls with
        /// an equal ratio return the same instance, including any hardware decoders GetExportConfig
        /// appended to it.
        /// </summary>
        public ExportConfig ExportConfig(AspectRatioModel aspectRatio)
        {
            if (_CurrentExportRatio == null || !aspectRatio.Equals(_CurrentExportRatio))
            {
                _CurrentExportRatio = aspectRatio;
                string exportConfigFile = GetExportConfigFile(aspectRatio);
                _exportConfig = GetExportConfig(exportConfigFile, aspectRatio);
            }
            return _exportConfig;
        }

        private string GetExportConfigFile(AspectRatioModel aspectRatio)
        {
            // For a ratio of 16 by 9 this resolves to Configs\Export\ExportConfig16_9.xml under
            // the application path.
            string exportConfigFile =
                Path.Combine(PathUtils.AppPath, string.Format(@"Configs\Export\ExportConfig{0}.xml", $"{aspectRatio.RatioX}_{aspectRatio.RatioY}"));
            return exportConfigFile;
        }
        /// <summary>
        /// Every command after the MLT XML fetch goes to this port, whatever ePort the caller
        /// passes to ExportAsync.
        /// </summary>
        private EPort _ePort = EPort.PORT_EXPORT;
        /// <summary>
        /// Path of the MLT XML the engine returns. SaveMLTCache edits the file in place and then
        /// hands the path on in the export content.
        /// </summary>
        private string _mltXMLFile;
        /// <summary>
        /// Last progress value sent, already clamped to between 2 and 100.
        /// </summary>
        private double _percentage;
        /// <summary>
        /// Level name CalcExportSize uses to choose the audio bitrate for its estimate.
        /// </summary>
        private const string defaultAudioDecoderLevel = "normal";


        private Action<string> _exportErrorAction;
        private Action<double> _exportPercentageAction;        
        private Action<string> _exportTakeTimeAction;
        private Action<bool> _exportComplete;

        /// <summary>
        /// Cache key for _exportConfig. PackExportContent and CalcExportSize reuse it, so a ratio
        /// must have been passed to ExportConfig first.
        /// </summary>
        private AspectRatioModel _CurrentExportRatio;
        #endregion
        public ExportManager()
        {
            _project = Application.Current.GetService<IProjectManager>();
            _ipcContainer = Application.Current.GetService<IPCContainer>();
            _logger = Application.Current.GetService<ILog>();
            _userOperateData = Application.Current.GetService<IUserOperateData>();
            _fileOpration = Application.Current.GetService<IFileOpration>();
            _mltXmlConverter = Application.Current.GetService<IMltXmlConverter>();
            _gAService = Application.Current.GetService<IGAService>();
        }
        /// <summary>
        /// Blocks for up to 60 seconds waiting for the engine's reply and turns that reply into a
        /// bool.
        /// </summary>
        public bool StartConsumer(EPort ePort)
        {
            CommandModel cmdStartConsumer = _ipcContainer.BuildCommand(MovieCommand.START_CONSUMER, "", false);
            bool isConsumerRunning = _ipcContainer.Send(ePort, cmdStartConsumer, 60 * 1000).ToBoolean();
            _logger.Log(LogType.INF, $"export start_consumer command {isConsumerRunning}", null);
            return isConsumerRunning;
        }

        public bool StopConsumer(EPort ePort)
        {
            CommandModel cmdStopConsumer = _ipcContainer.BuildCommand(MovieCommand.STOP_CONSUMER, "", false);
            bool isConsumerStopped = _ipcContainer.Send(ePort, cmdStopConsumer, 60 * 1000).ToBoolean();
            _logger.Log(LogType.INF, $"export stop_consumer command {isConsumerStopped}", null);
            return isConsumerStopped;
        }
        /// <summary>
        /// The callbacks run on worker threads, either the export task or the timer. Any of them
        /// may be null, since every call site checks before invoking.
        /// </summary>
        public void SetExportEvent(Action<bool> exportComplete, Action<string> exportErrorAction,
            Action<double> exportPercentageAction, Action<string> exportTakeTimeAction)
        {
            _exportComplete = exportComplete;
            _exportErrorAction = exportErrorAction;
            _exportPercentageAction = exportPercentageAction;
            _exportTakeTimeAction = exportTakeTimeAction;
        }

        private bool _isExporting;
        private string _exportUsedTime;
        private System.Timers.Timer _userTimer;
        private int _timeCount;

        /// <summary>
        /// A timer that already exists is kept rather than replaced. The counter is still reset, so
        /// elapsed time starts again from zero. The initial "00:00:00" is only pushed when a new
        /// timer is created.
        /// </summary>
        private void StartUserTimer()
        {
            _timeCount = 0;
            _exportUsedTime = "00:00:00";
            if (_userTimer == null)
            {
                _userTimer = new System.Timers.Timer(1000);
                _userTimer.Elapsed += UserTimer_Elapsed;
                _userTimer.Start();
                _logger.Log(LogType.DBG, "user time timer run.", null);
                if (_exportTakeTimeAction != null)
                {
                    _exportTakeTimeAction(_exportUsedTime);
                }
            }
        }
        /// <summary>
        /// Unhooking the handler before Dispose stops further elapsed-time callbacks. The field is
        /// cleared even if disposal throws, so the next StartUserTimer builds a fresh timer.
        /// </summary>
        private void StopUserTimer()
        {
            if (_userTimer != null)
            {
                try
                {
                    _userTimer.Elapsed -= UserTimer_Elapsed;
                    _userTimer.Stop();
                    _userTimer.Dispose();
                }
                catch (Exception ex)
                {
                    _logger.Log(LogType.ERR, "stop user timer fail.", ex);
                }
                finally
                {
                    _userTimer = null;
                }
            }
            _timeCount = 0;
            _exportUsedTime = "00:00:00";
        }

        /// <summary>
        /// Runs once per second on a timer thread. A count of 3725 gives 01:02:05. Hours come from
        /// TimeSpan.Hours, which wraps after 24.
        /// </summary>
        private void UserTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            this._timeCount++;
            TimeSpan ts = new TimeSpan(0, 0, this._timeCount);
            this._exportUsedTime = $"{ts.Hours.ToString("00")}:{ts.Minutes.ToString("00")}:{ts.Seconds.ToString("00")}";
            if (_exportTakeTimeAction != null)
            {
                _exportTakeTimeAction(_exportUsedTime);
            }
        }

        private CancellationTokenSource _tokenSource;
        private readonly object _tokenSourceLock = new object();
        public void CancelExport()
        {
            // The cancel is recorded even when no export is running; cancelling only signals the
            // token, and cleanup happens in ExportAsync's finally. The lock keeps that cleanup
            // from disposing the source between the null check and Cancel.
            _gAService?.RecordBehavior(new ExportcanceledClick());
            lock (_tokenSourceLock)
            {
                if (_tokenSource != null)
                {
                    _tokenSource.Cancel();
                }
            }
        }
        /// <summary>
        /// Only sends RESET_EXPORT while _isExporting is set. ExportAsync's finally therefore calls
        /// this before clearing the flag.
        /// </summary>
        private void ResetExport()
        {
            if (_isExporting)
            {
                CommandModel cmdResetExport = _ipcContainer.BuildCommand(MovieCommand.RESET_EXPORT, null, true);
                _ipcContainer.Send(_ePort, cmdResetExport, 60 * 1000);
            }
        }
        /// <summary>
        /// Each step is matched against the cache. The decoder must match by accel name or name,
        /// the resolution by its exact string, and the quality by a min-to-max bitrate range that
        /// contains the chosen bitrate. For a 5000 bitrate, a quality spanning 4000–6000 is picked.
        /// A miss at any step yields null.
        /// </summary>
        private string GetVideoQuality(ExportConfigPlatformType platformType, TypeItem platFormTypeItem, ExportConfigDecoderItem videoDecoderItem)
        {
            var exportConfigSelect = GetPlatformVideoDecoder(platformType).FirstOrDefault(t => t.DecodeAccelName == platFormTypeItem.VideoDecoder || t.Name == platFormTypeItem.VideoDecoder);
            var resolution = exportConfigSelect?.Resolutions.FirstOrDefault(t => t.value == platFormTypeItem.Resolution);
            var quality = resolution?.Qualities.FirstOrDefault(t => t.GetMaxBitRate() >= videoDecoderItem.BitRate && t.GetMinBitRate() <= videoDecoderItem.BitRate);
            return quality?.Name;
        }

        /// <summary>
        /// Runs the whole export on a thread pool task. The finally block always runs, in this
        /// order: reset the engine, stop the port, dispose the token source, clear the flag, delete
        /// the output on failure, stop the timer, and finally fire the completion callback. When
        /// _exportComplete runs, any failed output is already gone.
        /// </summary>
        public async Task ExportAsync(string savePath, ExportConfigPlatformType platformType, TypeItem platFormTypeItem,
            ExportConfigAudioDecoder audioDecoder, ExportConfigDecoderItem videoDecoderItem, double exportSize, string exportDuration, 
            bool isTemplateExport, bool isVideo, EPort ePort, AspectRatioModel aspectRatio, bool isTrimAudio)
        {
            await Task.Run(async () =>
            {
                bool result = false;
                string exportName = string.Empty;

                try
                {
                    StartUserTimer();
                    _logger.Log(LogType.DBG, "start export.", null);
                    _isExporting = true;
                    _tokenSource = new CancellationTokenSource();
                    exportName = Path.GetFileName(savePath);
                    // The export content is built before the engine is contacted. Its frame rate
                    // may still be rewritten by SaveMLTCache.
                    var exportContent = PackExportContent(savePath, platformType, platFormTypeItem, audioDecoder, videoDecoderItem, isTemplateExport, isVideo);
                    result = await DoExport(exportContent, ePort, isTemplateExport, isVideo, platformType.Name, aspectRatio, isTrimAudio);
                    if (result)
                    {
                        // The usage record and analytics event are written only after a successful
                        // export. A cancelled or failed export records neither.
                        _userOperateData.GeneralOperate("Export", "FormatType:" + platformType.Name
                            + ";ExportName:" + exportName
                            + ";ExportFullName:" + savePath
                            + ";ExportResolution:" + platFormTypeItem.Resolution
                            + ";ExportSize:" + exportSize
                            + "M;ExportDuration:" + exportDuration
                            + ";ExportFrameRate:" + platFormTypeItem.FameRate, false);

                        _gAService?.RecordBehavior(new ExecExport(Path.GetExtension(savePath), exportDuration, platFormTypeItem.Resolution, platFormTypeItem.FameRate, platformType.Name));
                    }
                }
                catch (Exception ex)
                {
                    // Cancellation surfaces as OperationCanceledException from the token checks.
                    // It is treated as a normal stop, with no error callback and no log, though
                    // result stays false so the file is still deleted.
                    if (!(ex is OperationCanceledException))
                    {
                        if (_exportErrorAction != null)
                        {
                            _exportErrorAction(LanguageExtend._T("ExportManager_Export_Error"));
                        }
                        _logger.Log(LogType.ERR, "export error.", ex);
                    }
                }
                finally
                {
                    ResetExport();
                    _ipcContainer.Stop(_ePort);
                    // _tokenSource is set inside try. If an exception occurs before that, the
                    // Dispose below faces a null or stale source.
                    lock (_tokenSourceLock)
                    {
                        _tokenSource.Dispose();
                        _tokenSource = null;
                    }
                    _isExporting = false;
                    if (!result)
                    {
                        // Any export that did not return true is removed, whether it failed, was
                        // cancelled or threw, so a partial file is not left at savePath.
                        DeleteExportFile(savePath);
                    }
                    _logger.Log(LogType.DBG, "end export.", null);
                    StopUserTimer();
                    if (_exportComplete != null)
                    {
                        _exportComplete(result);
                    }
                }
            });
        }

        private void DeleteExportFile(string savePath)
        {
            if (File.Exists(savePath))
            {
                try
                {
                    File.Delete(savePath);
                }
                catch (Exception ex)
                {
                    _logger.Log(LogType.ERR, "delete export file fail by export error.", ex);
                }
            }
        }
        /// <summary>
        /// Steps run strictly in order. The MLT XML is prepared, then the engine is started and
        /// told to export, then the total frame count is read, then progress is polled until done.
        /// A false from an early step returns at once. Between steps the token is checked, so a
        /// cancel throws instead of returning false.
        /// </summary>
        private async Task<bool> DoExport(ExportMovieContent exportContent, EPort ePort, bool isTemplateExport, bool isVideo, string formatTypeName, AspectRatioModel ratioModel, bool isTrimAudio)
        {
            // The token is captured before the task starts. It also cancels the Task.Run if
            // cancellation happens before the delegate begins.
            var token = _tokenSource.Token;
            return await Task.Run(() =>
            {           
                bool result = SaveMLTCache(exportContent, ePort, isTemplateExport, isVideo, formatTypeName, ratioModel, isTrimAudio);
                if (!result)
                {
                    return result;
                }
                if (token.IsCancellationRequested)
                {
                    token.ThrowIfCancellationRequested();
                }
                result = CreateExportService(exportContent, token);
                if (!result)
                {
                    return result;
                }
                if (token.IsCancellationRequested)
                {
                    token.ThrowIfCancellationRequested();
                }
                // The total is read after EXPORT_MOVIE is sent, because it is the engine's count
                // for the export it just accepted.
                int frames = GetExportTotalFrames();
                if (token.IsCancellationRequested)
                {
                    token.ThrowIfCancellationRequested();
                }
                NotifyExportPercentage(frames, token);

                if (token.IsCancellationRequested)
                {
                    token.ThrowIfCancellationRequested();
                }
                return true;
            }, token);
        }
        /// <summary>
        /// Polls the current frame index once a second. It stops when the count reaches the total,
        /// or logs and stops when the count exceeds it. Before exiting it waits for the engine to
        /// report stopped and then sends the final percentage once more.
        /// </summary>
        private void NotifyExportPercentage(int totalFrames, CancellationToken token)
        {
            bool isRun = true;
            CommandModel cmdGetExportFrame = _ipcContainer.BuildCommand(MovieCommand.GET_EXPORT_FRAME, null, false);
            // Flags this frequently repeated command so the IPC layer does not record it.
            cmdGetExportFrame.RecodeCommand = false;
            while (isRun)
            {
                if (token.IsCancellationRequested)
                {
                    token.ThrowIfCancellationRequested();
                }
                // Example: with a total of 500 and a reported index of 249, currentFrames is 250
                // and progress is 50. An index of 0 gives 0.2 percent, which floors to 0 and is
                // raised to 2.
                int currentFrames = _ipcContainer.Send(_ePort, cmdGetExportFrame, 60 * 1000).ToInt() + 1;
                // Progress is floored to whole percent and shown between 2 and 100. The reported
                // frame is offset by one so that the last index equals the total. A total of 0 is
                // divided as 1 to avoid division by zero.
                double percentage = Math.Floor(Convert.ToDouble(currentFrames) / (totalFrames == 0 ? 1 : totalFrames) * 100);
                if (percentage < 2)
                {
                    percentage = 2;
                }
                _percentage = Math.Min(percentage, 100);
                // With a total of 0, the first report already exceeds it. The error branch ends
                // the loop, and the final callback still sends 100.
                if (currentFrames > totalFrames)
                {
                    _logger.Log(LogType.ERR, string.Format("export {0}---{1}", currentFrames, totalFrames), null);
                    isRun = false;
                }
                else
                {
                    if (_exportPercentageAction != null)
                    {
                        _exportPercentageAction(_percentage);
                    }
                    if (currentFrames == totalFrames)
                    {
                        isRun = false;
                    }
                }
                if (!isRun)
                {
                    IsExportStop(token);                    
                    if (_exportPercentageAction != null)
                    {
                        _exportPercentageAction(_percentage);
                    }
                }
                // The delay also runs after isRun turns false, so the loop ends one second after
                // completion. It throws at once if the token is cancelled while waiting.
                Task.Delay(1000, token).Wait(token);
            }
        }
        /// <summary>
        /// Asks the engine whether the export has stopped, up to 300 times with one-second pauses
        /// in between. That comes to roughly five minutes plus the send times. The result is false
        /// if the engine never confirms.
        /// </summary>
        private bool IsExportStop(CancellationToken token)
        {
            CommandModel cmdGetExportStop = _ipcContainer.BuildCommand(MovieCommand.GET_EXPORT_STOP, null, false);
            bool isStopped = false;
            for (int i = 0; i < 300; i++)
            {
                if (token.IsCancellationRequested)
                {
                    token.ThrowIfCancellationRequested();
                }
                // Each query runs as its own task waited with the token, so a cancel can end the
                // wait before the IPC reply arrives.
                Task.Run(() =>
                {
                    isStopped = _ipcContainer.Send(_ePort, cmdGetExportStop, 60 * 1000).ToBoolean();
                }, token).Wait(token);
                if (isStopped)
                {
                    break;
                }
                else
                {
                    Task.Delay(1000, token).Wait(token);
                }
            }

            return isStopped;
        }
        /// <summary>
        /// The engine's reply is parsed as an int. This value is the denominator for progress in
        /// NotifyExportPercentage.
        /// </summary>
        private int GetExportTotalFrames()
        {
            CommandModel cmdGetExportTotalFrames = _ipcContainer.BuildCommand(MovieCommand.GET_TOTAL_EXPORT_FRAME, null, false);
            int totalFrames = _ipcContainer.Send(_ePort, cmdGetExportTotalFrames, 60 * 1000).ToInt();
            _logger.Log(LogType.DBG, string.Format("get export total frames {0} : {1}", totalFrames, cmdGetExportTotalFrames), null);
            return totalFrames;
        }                
        /// <summary>
        /// Three stages must succeed in order. The engine process on _ePort is started, a movie is
        /// opened with a fixed profile and no preview window, and the export command is sent. Each
        /// failure raises the localized error callback and returns false.
        /// </summary>
        private bool CreateExportService(ExportMovieContent exportContent, CancellationToken token)
        {
            bool result = _ipcContainer.Start(_ePort);
            _logger.Log(LogType.DBG, "create export service " + (result ? "success" : "fail") + ".", null);
            if (!result)
            {
                if (_exportErrorAction != null)
                {
                    _exportErrorAction(LanguageExtend._T("ExportManager_Export_Error"));
                }                
                return result;
            }
            if (token.IsCancellationRequested)
            {
                token.ThrowIfCancellationRequested();
            }
            OpenMovieContent openMovieContent = new OpenMovieContent
            {
                Profile = "atsc_450p_25",
                WindowID = 0,
                Width = 0,
                Height = 0,
                CachePath = PathUtils.CachePath
            };
            CommandModel cmdOpen = _ipcContainer.BuildCommand(MovieCommand.OPEN_MOVIE, openMovieContent, false);
            result = _ipcContainer.Send(_ePort, cmdOpen, 60 * 1000).ToBoolean();
            _logger.Log(LogType.DBG, string.Format("open movie {0} : {1}", result ? "success" : "fail", cmdOpen), null);
            if (!result)
            {
                if (_exportErrorAction != null)
                {
                    _exportErrorAction(LanguageExtend._T("ExportManager_Export_Error"));
                }                
                return result;
            }
            if (token.IsCancellationRequested)
            {
                token.ThrowIfCancellationRequested();
            }
            CommandModel cmdExport = _ipcContainer.BuildCommand(MovieCommand.EXPORT_MOVIE, exportContent, true);
            // The export command gets a five-minute timeout instead of the usual 60 seconds.
            result = _ipcContainer.Send(_ePort, cmdExport, Convert.ToInt32(TimeSpan.FromMinutes(5).TotalMilliseconds)).ToBoolean();
            _logger.Log(LogType.DBG, string.Format("export movie {0} : {1}", result ? "success" : "fail", cmdExport), null);
            if (!result)
            {
                if (_exportErrorAction != null)
                {
                    _exportErrorAction(LanguageExtend._T("ExportManager_Export_Error"));
                }
                _logger.Log(LogType.ERR, "export send EXPORT_MOVIE Command fail.", null);
                return result;
            }
            if (token.IsCancellationRequested)
            {
                token.ThrowIfCancellationRequested();
            }
            return result;
        }
        /// <summary>
        /// Gets the MLT XML path from the engine. For non-template exports it edits that file in
        /// place before it becomes the export input. Audio can be trimmed to the video length, and
        /// for video exports the display aspect is converted and the frame rate adjusted. An aspect
        /// failure aborts the export. A frame-rate failure falls back to 25 instead.
        /// </summary>
        private bool SaveMLTCache(ExportMovieContent exportContent, EPort ePort, bool isTemplateExport, bool isVideo, string formatTypeName, AspectRatioModel aspectRatio, bool isTrimAudio)
        {
            CommandModel cmdGetExportMLTXml = _ipcContainer.BuildCommand(MovieCommand.GET_EXPORT_MLTXML, null, false);
            _mltXMLFile = _ipcContainer.Send(ePort, cmdGetExportMLTXml, 60 * 1000);
            if(!isTemplateExport)
            {
                if(isTrimAudio)
                {
                    _mltXmlConverter.TrimAudioToVideoLength(_mltXMLFile);
                }
                if (isVideo)
                {
                    if (!_mltXmlConverter.ConvertAspect(_mltXMLFile, exportContent.Video, aspectRatio))
                    {
                        _logger.Log(LogType.DBG, "export change mlt display aspect fail.", null);
                        if (_exportErrorAction != null)
                        {
                            _exportErrorAction(LanguageExtend._T("ExportManager_Export_Error"));
                        }
                        return false;
                    }
                    if (!_mltXmlConverter.ConverterFrameRate(_mltXMLFile, exportContent.Video))
                    {
                        exportContent.Video.FrameRate = DefaultRate.ToString();
                    }
                }
            }

            // The empty-path check comes after the converters have already been handed the path.
            // Template exports skip the converters and reach this check directly.
            if (string.IsNullOrEmpty(_mltXMLFile))
            {
                _logger.Log(LogType.DBG, "export save mlt xml file fail.", null);
                if (_exportErrorAction != null)
                {
                    _exportErrorAction(LanguageExtend._T("ExportManager_Export_Error"));
                }
                return false;
            }
            exportContent.XmlFile = _mltXMLFile;
            _logger.Log(LogType.DBG, "export save mlt xml file.", null);
            return true;
        }
        /// <summary>
        /// ExportConfig(_CurrentExportRatio) refreshes the cache that GetVideoQuality reads through
        /// GetPlatformVideoDecoder.
        /// </summary>
        private ExportMovieContent PackExportContent(string savePath, ExportConfigPlatformType platformType, TypeItem platFormTypeItem,
            ExportConfigAudioDecoder audioDecoder, ExportConfigDecoderItem videoDecoderItem, bool isTemplateExport, bool isVideo)
        {
            ExportConfig(_CurrentExportRatio);
            string qualityLevel = GetVideoQuality(platformType, platFormTypeItem, videoDecoderItem);
            ExportMovieContent exportContent = new ExportMovieContent { Audio = null };
            exportContent.FileName = savePath;
            exportContent.QulityLevel = qualityLevel;
            if (audioDecoder != null)
            {
                // Audio settings come from the first level and from the IsDefault entry in each of
                // its channel, sample-rate and bitrate lists.
                var audioLevel = audioDecoder.Levels.First();
                exportContent.Audio = new AudioContent
                {
                    Channel = audioLevel.Channels.FirstOrDefault(t => t.IsDefault).Channel,
                    Encoder = audioDecoder.Name,
                    SampleRate = audioLevel.Samplerates.FirstOrDefault(t => t.IsDefault).SmpRate,
                    BitRate = audioLevel.Bitrates.FirstOrDefault(t => t.IsDefault).BitRate.ToString()
                };
                _logger.Log(LogType.DBG, "Export Audio Encoder:" + exportContent.Audio.Encoder + "  BitRate:" + exportContent.Audio.BitRate);
            }            
            // "1920x1080" splits into width "1920" and height "1080". A value without 'x' becomes
            // the width, with an empty height.
            var resolutionArr = platFormTypeItem.Resolution.Split('x');            
            exportContent.Video = new VideoContent
            {
                Encoder = platFormTypeItem.VideoDecoder,
                Width = resolutionArr[0],
                Height = resolutionArr.Length < 2 ? "" : resolutionArr[1],
                FrameRate = platFormTypeItem.FameRate,
                BitRate = videoDecoderItem == null ? "" : videoDecoderItem.BitRate.ToString()
            };
            // Template exports keep the platform frame rate. Other exports use it only when
            // isVideo is set, and otherwise use 25.
            if (!isTemplateExport)
            {
                exportContent.Video.FrameRate = isVideo ? platFormTypeItem.FameRate : DefaultRate.ToString();
            }
            return exportContent;
        }
        
        /// <summary>
        /// The estimate uses default bitrates rather than the user's selection. The video rate
        /// comes from the default quality and item at the matching resolution, and the audio rate
        /// from the "normal" level. Example: video 4000 plus audio 128 over "00:01:00" gives 4128 ×
        /// 60 / 8 / 1024 = 30.23. A missing setting counts as 0.
        /// </summary>
        public double CalcExportSize(TypeItem platFormTypeItem, string duration)
        {
            ExportConfig exportConfig = ExportConfig(_CurrentExportRatio);
            // The duration must be in H:M:S form with three numeric parts.
            var durations = duration.Split(':');
            var seconds = new TimeSpan(Convert.ToInt32(durations[0]), Convert.ToInt32(durations[1]), Convert.ToInt32(durations[2])).TotalSeconds;
            // The second filter keeps only exact name matches, so hardware entries matched only by
            // their accel name are dropped from the estimate.
            var exportConfigSelect = exportConfig.VideoDecoders.Where(t => t.Name == platFormTypeItem.VideoDecoder || t.DecodeAccelName == platFormTypeItem.VideoDecoder).Where(t=>t.Name == platFormTypeItem.VideoDecoder).FirstOrDefault();
            var resolution = exportConfigSelect?.Resolutions.FirstOrDefault(t => t.value == platFormTypeItem.Resolution);
            var quality = resolution?.Qualities.FirstOrDefault(t => t.IsDefault);
            var vidBitRate = quality?.Items.FirstOrDefault(t => t.IsDefault);
            var audioDecoder = exportConfig.AudioDecoders.FirstOrDefault(t=>t.Name == platFormTypeItem.AudioDecoder);
            var audioLevel = audioDecoder?.Levels.FirstOrDefault(t => t.Name == defaultAudioDecoderLevel);
            var audBitRate = audioLevel?.Bitrates.FirstOrDefault(t => t.IsDefault);
            double vidSize = vidBitRate == null ? 0 : vidBitRate.BitRate;
            double audSize = audBitRate == null ? 0 : audBitRate.BitRate;
            return Math.Round(((vidSize + audSize) * seconds) / 8 / 1024, 2);
        }
        /// <summary>
        /// Groups the platform's items by decoder name. For each group it finds the cached decoders
        /// whose name or accel name matches, and keeps only the resolutions the group uses that the
        /// decoder also lists. Hardware-only resolutions are kept for hardware decoders alone.
        /// Resolutions are de-duplicated by value and decoders by Name, with the first entry
        /// winning.
        /// </summary>
        public List<ExportConfigVideoDecoder> GetPlatformVideoDecoder(ExportConfigPlatformType platformType)
        {
            List<ExportConfigVideoDecoder> result = new List<ExportConfigVideoDecoder>();
            foreach (var item in platformType.Items.GroupBy(t => t.VideoDecoder))
            {
                var exportConfigSelect = _exportConfig.VideoDecoders.Where(t => t.Name == item.Key || t.DecodeAccelName == item.Key).ToList();
                if (exportConfigSelect != null && exportConfigSelect.Count > 0)
                {
                    foreach (var videoDecoder in exportConfigSelect)
                    {
                        List<VideoDecoderResolution> selectResolutions = new List<VideoDecoderResolution>();
                        foreach (var typeItem in item)
                        {
                            var resolution = videoDecoder.Resolutions.FirstOrDefault(t => t.value == typeItem.Resolution);
                            // A software decoder listing "3840x2160" as hardware-only leaves it
                            // out, while a hardware decoder with the same resolution keeps it.
                            if (resolution != null && !selectResolutions.Any(t => t.value == resolution.value))
                            {
                                if (videoDecoder.IsHWDecode || !resolution.IsOnlyHardExport)
                                {
                                    selectResolutions.Add(resolution);
                                }
                            }
                        }
                        var videoDecoderItem = new ExportConfigVideoDecoder
                        {

                            DecodeAccelName = videoDecoder.DecodeAccelName,
                            IsHWDecode = videoDecoder.IsHWDecode,
                            Name = videoDecoder.Name,
                            Resolutions = selectResolutions,
                            IsDefault = videoDecoder.IsDefault,
                        };
                        if (!result.Any(t => t.Name == videoDecoderItem.Name))
                        {
                            result.Add(videoDecoderItem);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Loads the XML for the ratio. Hardware encoders are added only when the ratio equals
        /// AspectRatioModel.Empty. For each enabled accelerator whose DecoderName matches a
        /// configured decoder, a new hardware entry is appended, pointing back to that decoder
        /// through DecodeAccelName. Any exception yields an empty ExportConfig instead of null.
        /// </summary>
        private ExportConfig GetExportConfig(string exportConfigFile, AspectRatioModel aspectRatio)
        {
            ExportConfig exportConfig = null;
            _logger.Log(LogType.DBG, "Begin LoadExportConfig");
            try
            {
                exportConfig = XMLHelper.GetExportConfig(_logger, exportConfigFile);
                if (!aspectRatio.Equals(AspectRatioModel.Empty))
                {
                    return exportConfig;
                }
                // Accelerator capabilities come from the IPC container, so the engine must already
                // have reported them. When null, the config is returned unchanged.
                HwaccelAbility hwAccelAbility = _ipcContainer.DecodeAccelInfo;
                if (hwAccelAbility != null)
                {
                    bool defaultEncode = true;

                    foreach (var abilityInfo in hwAccelAbility.ToList())
                    {
                        if (abilityInfo.IsEnable)
                        {
                            var exportConfigVideoDecoder = exportConfig.VideoDecoders.FirstOrDefault(v => v.Name == abilityInfo.DecoderName);
                            if (exportConfigVideoDecoder != null)
                            {
                                List<VideoDecoderResolution> selectVideoDecoderResolution = new List<VideoDecoderResolution>();
                                var videoDecoderResolution = exportConfigVideoDecoder.Resolutions.ToList();
                                foreach (var resolution in videoDecoderResolution)
                                {
                                    string value = resolution.value;
                                    // Resolutions of the form WxH are kept only if the width is at
                                    // least 1280. "1280x720" stays and "854x480" is dropped. A
                                    // three-part value is logged and skipped, and values without
                                    // 'x' are always kept.
                                    if (value.Contains("x"))
                                    {
                                        string[] valueSize = value.Split('x');
                                        if (valueSize.Length != 2)
                                        {
                                            _logger.Log(LogType.DBG, "resolution:" + value + " is error");
                                            continue;
                                        }
                                        if (int.TryParse(valueSize[0], out var width))
                                        {
                                            if (width >= 1280)
                                            {
                                                selectVideoDecoderResolution.Add(resolution);
                                            }
                                        }

                                    }
                                    else
                                    {
                                        selectVideoDecoderResolution.Add(resolution);
                                    }
                                }
                                var cfgItem = new ExportConfigVideoDecoder
                                {
                                    Name = abilityInfo.Name,
                                    DecodeAccelName = exportConfigVideoDecoder.Name,
                                    Resolutions = selectVideoDecoderResolution,
                                    IsHWDecode = true,
                                    IsDefault = defaultEncode
                                };

                                exportConfig.VideoDecoders.Add(cfgItem);
                                // Only the first hardware entry added is marked as default.
                                defaultEncode = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Log(LogType.FTL, ex.StackTrace, ex);
                exportConfig = new ExportConfig();
            }
            finally
            {
                _logger.Log(LogType.DBG, "End LoadExportConfig");
            }
            return exportConfig;
        }

        /// <summary>
        /// Looks at the first operation log of the current project and gathers the frame rate of
        /// each video clip, cached per preview path. If all clips share one rate, that rate is
        /// snapped to a standard value. A clip with a different rate forces the default at once.
        /// </summary>
        public double GetDefauleFrameRate()
        {
            OperationLog operationLog = _project?.CurrentProject?._OperationLogs?.FirstOrDefault();
            if(operationLog == null)
            {
                return DefaultRate;
            }

            Dictionary<string, double> fileFrameRate = new Dictionary<string, double>();
            double frameRate = 0;
            foreach (var video in operationLog._videos)
            {
                if (video.RawModel.Category == MediaType.Videos)
                {
                    double tempFrameRate = 0;
                    if(!fileFrameRate.TryGetValue(video.RawModel.PreviewPath, out tempFrameRate))
                    {
                        // A stored rate of 0 triggers a media-info query to the engine. If that
                        // fails, the clip counts as 25.
                        if(video.RawModel.FrameRate == 0)
                        {
                            var properties = GetVideoProperties(video.RawModel.PreviewPath);
                            if (properties != null)
                            {
                                tempFrameRate = properties.Video.FrameRate;
                            }
                            else
                            {
                                tempFrameRate = DefaultRate;
                            }
                        }
                        else
                        {
                            tempFrameRate = video.RawModel.FrameRate;
                        }
                        fileFrameRate[video.RawModel.PreviewPath] = tempFrameRate;
                    }
                    if(frameRate == 0)
                    {
                        frameRate = tempFrameRate;
                    }
                    else if(frameRate != tempFrameRate)
                    {
                        frameRate = DefaultRate;
                        break;
                    }                    
                }
            }
            // Snapping example: 23.976 becomes 24, 29.97 becomes 25 (the default), 50 and 59.94
            // become 30, and 120 becomes 60. A rate of 0 (no video clips) also falls to the
            // default.
            if(frameRate >= 23.976 && frameRate < 25)
            {
                frameRate = 24;
            }
            else if(frameRate >= 30 && frameRate < 60)
            {
                frameRate = 30;
            }
            else if(frameRate >= 60)
            {
                frameRate = 60;
            }
            else
            {
                frameRate = DefaultRate;
            }
            return frameRate;
        }

        /// <summary>
        /// Returns a new image file in the thumbnail cache for the material, or an empty string if
        /// none can be produced. A picture's existing thumbnail is copied. Otherwise a frame is
        /// extracted from the preview file, or from the source file when the preview is missing.
        /// The GUID file names keep each result separate from the source and from earlier calls.
        /// </summary>
        public string ConverImage(MaterialModel material)
        {
            bool isSourceFile = true;
            string imageFile = string.Empty;
            if (material == null)
            {
                return imageFile;
            }
            string sourceFile = string.Empty;
            if (material.Category == MediaType.Pictures && File.Exists(material.ThumImagePath))
            {
                imageFile = material.ThumImagePath;
            }
            else if (File.Exists(material.PreviewPath))
            {
                sourceFile = material.PreviewPath;
            }
            else if (File.Exists(material.SourceFileAddress))
            {
                sourceFile = material.SourceFileAddress;
            }
            if (!string.IsNullOrEmpty(sourceFile))
            {
                string thumFile = Path.Combine(PathUtils.ThumbCachePath, Guid.NewGuid().ToString("n") + ".jpg");
                try
                {
                    _fileOpration.GetCurrentPicture(sourceFile, thumFile, 1, material.Width, material.Height);
                }
                catch (Exception ex)
                {
                    _logger.Log(LogType.ERR, sourceFile + " get thumb fail.", ex);
                }
                // A failed extraction leaves imageFile empty for video sources. The copy step
                // below then finds no file, and an empty string is returned.
                if (File.Exists(thumFile))
                {
                    imageFile = thumFile;
                    isSourceFile = false;
                }
            }
            if (isSourceFile)
            {
                if (File.Exists(imageFile))
                {
                    string newFile = Path.Combine(PathUtils.ThumbCachePath, Guid.NewGuid().ToString("n") + Path.GetExtension(imageFile));
                    File.Copy(imageFile, newFile);
                    imageFile = newFile;
                }
            }
            return imageFile;
        }

        /// <summary>
        /// Fetches the current MLT XML path from the engine and lets the converter decide whether
        /// the audio can be trimmed to the video, filling maxTime. An IPC error, exception or
        /// missing file returns false with maxTime 0.
        /// </summary>
        public bool CanTrimAudio(EPort ePort, out int maxTime)
        {
            maxTime = 0;
            string mltXml;
            try
            {
                CommandModel cmdExportMLTXml = _ipcContainer.BuildCommand(MovieCommand.GET_EXPORT_MLTXML, null, false);
                mltXml = _ipcContainer.Send(ePort, cmdExportMLTXml, 60 * 1000);
                if (File.Exists(mltXml))
                {
                    return _mltXmlConverter.CanTrimAudioToVideo(mltXml, ref maxTime);
                }
            }
            catch(Exception exception)
            {
                _logger.Log(LogType.ERR, "Calc CanTrimAudio Fail.", exception);
            }
            return false;
            
        }

        /// <summary>
        /// Queries media info on PORT_ADVANCE, not the export port, and parses the JSON reply. An
        /// empty reply or any exception gives null, which the caller treats as the default rate.
        /// </summary>
        private PropertiesInfo GetVideoProperties(string filePath)
        {
            try
            {
                Property property = new Property
                {
                    FileName = filePath,
                    FileType = FileType.VIDEO.ToString()
                };
                CommandModel cmdGetMediaInfo = _ipcContainer.BuildCommand(MovieCommand.GET_MATERIAL_MEDIAINFO, property, false);
                string propertyJson = _ipcContainer.Send(EPort.PORT_ADVANCE, cmdGetMediaInfo, 60 * 1000);
                if (string.IsNullOrEmpty(propertyJson))
                {
                    return null;
                }
                return IJsonObjectExt.FromJSON<PropertiesInfo> (propertyJson);
            }
            catch (Exception exception)
            {
                _logger.Log(LogType.ERR, string.Format("Export GetDefaultRate file:{0} .Error:{1}", filePath, exception), null);
                return null;
            }
        }

        public void Dispose()
        {

        }
    }
}
