/*
 * Runs one engine process per port and talks to it over its own TCP connection, keyed by port in a
 * concurrent dictionary. Start launches the engine with the port as its argument and keeps
 * retrying the connection until it succeeds, the process exits or ten seconds pass. Send writes
 * one JSON line and waits for one reply line while holding that link's lock. Any failure in Send
 * removes and closes the link, so Start must be called again before that port answers.
 */
using MovieMaker.Communication.ITF;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models.JsonModels;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace MovieMaker.Communication
{
    /// <summary>
    /// Drives the engine program, one process per port, over TCP at the engine host's port (int)EPort:
    /// a command goes as one line of JSON, and the engine answers with one line of text.
    /// </summary>
    public class TcpIPCContainer : IPCContainer
    {
        private const int ConnectTimeoutMs = 10 * 1000;
        private readonly ILog _logger;
        private readonly string _enginePath;
        private readonly string _host;
        /// <summary>
        /// This holds only fully connected links, since Start adds a link after its reader and
        /// writer exist.
        /// </summary>
        private readonly ConcurrentDictionary<EPort, EngineLink> _links = new ConcurrentDictionary<EPort, EngineLink>();
        /// <summary>
        /// An empty reply deserializes to null and leaves this field null, so the next read queries
        /// the engine again.
        /// </summary>
        private HwaccelAbility _decodeAccelInfo;

        public TcpIPCContainer(ILog logger, string enginePath, string host)
        {
            _logger = logger;
            _enginePath = enginePath;
            _host = host;
        }

        /// <summary>Asked of the advance engine until it answers.</summary>
        public HwaccelAbility DecodeAccelInfo => _decodeAccelInfo ??= IJsonObjectExt.FromJSON<HwaccelAbility>(
            Send(EPort.PORT_ADVANCE, BuildCommand(MovieCommand.GET_HWACCEL_INFO, null, false), 60 * 1000));

        public CommandModel BuildCommand(MovieCommand command, object content, bool recodeCommand)
        {
            return new CommandModel { Command = command, Content = content, RecodeCommand = recodeCommand };
        }

        public bool Start(EPort port)
        {
            // A port that is already running returns true without starting a second process.
            if (_links.ContainsKey(port))
            {
                return true;
            }
            var link = new EngineLink();
            try
            {
                // The port number is the engine's only argument, for example "37001" for
                // PORT_PREVIEW.
                link.Process = Process.Start(new ProcessStartInfo(_enginePath, ((int)port).ToString()) { UseShellExecute = false, CreateNoWindow = true });
                DateTime deadline = DateTime.Now.AddMilliseconds(ConnectTimeoutMs);
                // Connections are refused while the engine boots, so each refusal waits 100 ms.
                // The filter lets the SocketException escape to the outer catch once the deadline
                // has passed or the process has exited.
                while (link.Client == null)
                {
                    try
                    {
                        link.Client = new TcpClient(_host, (int)port);
                    }
                    catch (SocketException) when (DateTime.Now < deadline && !link.Process.HasExited)
                    {
                        Thread.Sleep(100);
                    }
                }
                link.Reader = new StreamReader(link.Client.GetStream());
                // AutoFlush sends each WriteLine at once; without it the command would sit in the
                // buffer and Send would time out waiting for a reply.
                link.Writer = new StreamWriter(link.Client.GetStream()) { AutoFlush = true };
                // The link is stored only after setup is complete, so Send never finds a
                // half-built link.
                _links[port] = link;
                return true;
            }
            catch (Exception ex)
            {
                _logger.Log(LogType.ERR, $"start engine {_enginePath} on {port} fail.", ex);
                // Close kills the process started above and tolerates a null Client, so a failed
                // start leaves no engine running.
                link.Close();
                return false;
            }
        }

        public void Stop(EPort port)
        {
            // TryRemove makes a repeated Stop, or a Stop after Send has already dropped the link,
            // do nothing.
            if (_links.TryRemove(port, out EngineLink link))
            {
                link.Close();
            }
        }

        /// <summary>One request at a time per port; a link that fails or times out is stopped.</summary>
        public string Send(EPort port, CommandModel command, int timeoutMs)
        {
            if (!_links.TryGetValue(port, out EngineLink link))
            {
                _logger.Log(LogType.ERR, $"send {command.Command} fail: {port} is not started.");
                return "";
            }
            // The per-link lock keeps each request paired with its own reply when several threads
            // send to the same port.
            lock (link)
            {
                try
                {
                    if (command.RecodeCommand)
                    {
                        _logger.Log(LogType.INF, $"send to {port}: {command}");
                    }
                    link.Writer.WriteLine(command.ToString());
                    // Reading asynchronously lets the wait be bounded. A null line means the
                    // engine closed the connection.
                    var answer = link.Reader.ReadLineAsync();
                    if (!answer.Wait(timeoutMs) || answer.Result == null)
                    {
                        throw new TimeoutException($"no answer in {timeoutMs} ms.");
                    }
                    return answer.Result;
                }
                catch (Exception ex)
                {
                    _logger.Log(LogType.ERR, $"send {command.Command} to {port} fail.", ex);
                    // Stopping removes and closes the link, and closing the socket also ends the
                    // pending read. Later Sends to this port return "" until Start runs again.
                    Stop(port);
                    return "";
                }
            }
        }

        /// <summary>
        /// EngineLink groups one engine's process, socket and line reader and writer, which Close
        /// tears down together.
        /// </summary>
        private class EngineLink
        {
            public Process Process;
            public TcpClient Client;
            public StreamReader Reader;
            public StreamWriter Writer;

            public void Close()
            {
                Client?.Close();
                try
                {
                    Process?.Kill();
                    // Waiting for exit ensures the process is gone before it is disposed. Kill on
                    // a process that has already exited throws the InvalidOperationException
                    // caught below.
                    Process?.WaitForExit();
                }
                catch (InvalidOperationException)
                {
                    // it has already exited
                }
                Process?.Dispose();
            }
        }
    }
}
