/*
 * Sends a text command to a device over TCP and returns its full reply. SetCommunication must set
 * the address and port before Execute is called. OpenPort does nothing, because Execute opens a
 * new connection for every chunk of a command. Long commands go out in 534-character chunks, each
 * except the last ending with character 0x17, and the reply is read from the last connection until
 * the device closes it. Messages passed to Notify reach subscribers of TransmissionEvent.
 */
using Brarovo.Front.Api.BrariTec.SyveTia.ExternalSender;

using System;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Brarovo.Front.Api.BrariTec.SyveTia
{
    /// <summary>
    /// Реализация интерфейса ISolrerexLowProtocol для взаимодействия посредством локальной сети.
    /// </summary>
    internal sealed class LanSolrerexLowProtocol : ISolrerexLowProtocol, IDisposable
    {
        public event ISolrerexLowProtocol.TransmissionDelegate TransmissionEvent;

        /// <summary>
        /// Each instance adds another handler to the process-wide UnobservedTaskException event,
        /// and the handler is never removed. It marks every unobserved task exception as observed
        /// and handled.
        /// </summary>
        public LanSolrerexLowProtocol()
        {
            // подавить исключение
            TaskScheduler.UnobservedTaskException += (sender, eventArgs) =>
            {
                eventArgs.SetObserved();

                eventArgs.Exception.Handle(_ => true);
            };
        }

        public void Notify(string message)
        {
            TransmissionEvent?.Invoke(message);
        }

        /// <summary>
        /// Expects exactly the address and the port as text. The port is parsed with
        /// Convert.ToInt32, which throws on non-numeric input.
        /// </summary>
        public void SetCommunication(string[] args)
        {
            if (args.Length != 2)
            {
                throw new Exception("(LanSolrerexLowProtocol) Неверное количество входных аргументов");
            }

            _address = args[0];
            _port = Convert.ToInt32(args[1]);
        }

        public string Execute(string command)
        {
            var result = new StringBuilder();

            try
            {
                if (string.IsNullOrEmpty(command))
                {
                    throw new Exception("(LanSolrerexLowProtocol) Запрос не может быть пустой");
                }

                // Example: a 1200-character command gives chunks of 534, 534 and 132 characters.
                var commandList = command.SplitStr(534).ToList();

                // i advances only after a successful write, and every other path throws, so no
                // chunk is sent twice.
                for (int i = 0; i < commandList.Count;)
                {
                    Task<bool> connectTask = null;
                    try
                    {
                        // Each chunk gets a fresh TcpClient and the previous one is disposed. The
                        // connect attempt waits at most 3 seconds and reports whether it finished
                        // in time, and reads and writes then time out after 25 seconds.
                        connectTask = Task.Run(() =>
                        {
                            _client?.Dispose();

                            _client = new TcpClient
                            {
                                NoDelay = true,
                                ReceiveTimeout = 25000,
                                SendTimeout = 25000
                            };

                            return _client.ConnectAsync(_address, _port).Wait(3000);
                        }, new CancellationToken());

                        Task.WaitAll(connectTask);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception($"(LanSolrerexLowProtocol) {ex.Message}");
                    }

                    // False means the connection did not complete within 3 seconds.
                    if (!connectTask.Result)
                    {
                        throw new Exception($"(LanSolrerexLowProtocol) Нет связи с принтером {_address}:{_port}");
                    }

                    _stream = _client.GetStream();

                    if (_stream.CanWrite)
                    {
                        var postfix = string.Empty;
                        if (i != commandList.Count - 1)
                        {
                            postfix = "\u0017";
                        }
                        _stream.Write(Extensions.DeviceEncoding.GetBytes(commandList[i] + postfix), 0, (commandList[i] + postfix).Length);
                        i++;
                    }
                    else
                    {
                        throw new Exception("(LanSolrerexLowProtocol) Поток закрыт для записи");
                    }
                }

                if (_stream.CanRead)
                {
                    var buffer = new byte[1024];
                    int readBytes;

                    do
                    {
                        // Read returns 0 only when the device closes the connection, so the loop
                        // collects the whole reply. A connection left open without data ends with
                        // an exception from the 25-second receive timeout.
                        readBytes = _stream.Read(buffer, 0, buffer.Length);

                        result.Append(Extensions.DeviceEncoding.GetString(buffer, 0, readBytes));
                    } while (readBytes > 0);
                }
                else
                {
                    throw new Exception("(LanSolrerexLowProtocol) Поток закрыт для чтения");
                }
            }
            catch
            {
                // ClosePort clears its fields, so the second call from finally does nothing.
                ClosePort();

                throw;
            }
            finally
            {
                ClosePort();
            }

            return result.ToString();
        }

        public void OpenPort()
        {
        }

        /// <summary>
        /// Closes the stream and the client and clears both fields, so it can be called repeatedly,
        /// and also before any connection exists.
        /// </summary>
        public void ClosePort()
        {
            _stream?.Close();
            _stream?.Dispose();
            _stream = null;
            _client?.Close();
            _client = null;
            GC.Collect();
        }

        public void Dispose()
        {
            ClosePort();
        }

        #region ISolrerexLowProtocol

        private string _address;
        private int _port;

        private TcpClient _client;
        private NetworkStream _stream;

        #endregion
    }
}
