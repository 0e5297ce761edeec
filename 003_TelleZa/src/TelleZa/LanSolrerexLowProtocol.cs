/*
 * TCP transport for device commands: SetCommunication stores address and port, and Execute sends a
 * command and returns the text reply. Execute cuts the command into 534-character chunks and opens
 * a fresh connection for each, appending character 23 to every chunk but the last. It reads the
 * reply only from the last connection, until the device closes it, and then ClosePort releases the
 * stream and client. TransmissionEvent subscribers receive messages passed to Notify.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Net.Sockets;

namespace TelleZa
{
    public class LanSolrerexLowProtocol : ISolrerexLowProtocol, IDisposable
    {
        private string address;
        private int port;

        private TcpClient _client;
        private NetworkStream _stream;

        public event ISolrerexLowProtocol.TransmissionDelegate TransmissionEvent;

        public void Notify(string message)
        {
            TransmissionEvent?.Invoke(message);
        }

        public LanSolrerexLowProtocol()
        {
            // The event is static and process-wide, so each instance adds another handler; every
            // unobserved task exception is marked observed and handled.
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (sender, eventArgs) =>
            {
                eventArgs.SetObserved();
                eventArgs.Exception.Handle((ex) =>
                {
                    return true;
                });
            };
        }

        public void SetCommunication(string[] args)
        {
            // Port must parse as an integer, or Convert throws.
            if (args.Length != 2)
                throw new Exception($"({GetType().Name}) Неверное количество входных аргументов");

            address = args[0];
            // Args are address, then port.
            port = Convert.ToInt32(args[1]);
        }

        public string Execute(string command)
        {
            var responseBuilder = new StringBuilder();

            try
            {
                if(string.IsNullOrEmpty(command))
                    throw new Exception($"({GetType().Name}) Запрос не может быть пустой");

                var commands = command.SplitStr(534).ToList();

                for (var i = 0; i < commands.Count; i++)
                {
                    // The previous client is disposed before a new one is made. The task yields
                    // false when the connect takes more than 3 seconds, which triggers the
                    // no-connection error below. A failed connect instead surfaces from WaitAll
                    // and is rethrown with the class name.
                    var connectionTask = Task.Run(() =>
                        {
                            _client?.Dispose();
                            _client = new TcpClient {NoDelay = true, ReceiveTimeout = 25000, SendTimeout = 25000};

                            return _client.ConnectAsync(address, port).Wait(3000);
                        });

                    try
                    {
                        Task.WaitAll(connectionTask);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception($"({GetType().Name}) {ex.Message}");
                    }

                    if (!connectionTask.Result)
                        throw new Exception($"({GetType().Name}) Нет связи с принтером {address}:{port}");

                    _stream = _client.GetStream();

                    if (_stream.CanWrite)
                    {
                        var postfix = string.Empty;
                        if(i != commands.Count - 1)
                            postfix = ((char)23).ToString();

                        // Passing the character count as the byte count is correct only because
                        // windows-1251 uses one byte per character.
                        _stream.Write(Extensions.DeviceEncoding.GetBytes(commands[i] + postfix), 0, (commands[i] + postfix).Length);
                    }
                    else
                        throw new Exception($"({GetType().Name}) Поток закрыт для записи");
                }

                if (_stream.CanRead)
                {
                    var bytes = new Byte[1024];
                    int readBytes;

                    // Stops only when Read returns 0, that is when the device closes the
                    // connection. A device that stays silent past the 25-second ReceiveTimeout
                    // makes Read throw instead.
                    do
                    {
                        readBytes = _stream.Read(bytes, 0, bytes.Length);
                        responseBuilder.Append(Extensions.DeviceEncoding.GetString(bytes, 0, readBytes));
                    } while (readBytes > 0);
                    
                }
                else
                {
                    throw new Exception($"({GetType().Name}) Поток закрыт для чтения");
                }
            }
            catch
            {
                // Calling ClosePort again in finally does nothing more, since it nulls both
                // fields.
                ClosePort();
                throw;
            }
            finally
            {
                ClosePort();
            }

            return responseBuilder.ToString();
        }

        public void OpenPort()
        {
        }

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
    }
}
