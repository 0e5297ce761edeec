/*
 * Carries the base class's device exchange over a TCP connection to an address and port given as
 * two strings. SetCommunication stores them and connects at once. Execute holds a lock so only one
 * command runs at a time, reconnects when the client is missing or disconnected, reapplies stream
 * timeouts and passes the network stream to CommandExecution. If the first try fails for any
 * reason, the connection is closed and one more try follows after one second.
 */
using System;
using System.IO;
using System.Net.Sockets;
using Brarovo.Front.Api.StCashRegisterPlugin.LLevel;

namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.LLevel
{
    internal sealed class LLevelLan : LLevelAbstraction, ILLevel, IDisposable
    {
        private readonly object _lock = new object();
        private string _address;
        private int _port;
        private TcpClient _client;
        private Stream _stream;
        private bool _disposed;

        public bool Trace { get; set; }
        public void SetTrace(bool trace) => Trace = trace;


        public void SetCommunication(string[] args)
        {
            if (args.Length != 2)
                throw new Exception("(Lan) Неверное количество входных аргументов");
            _address = args[0];
            _port = Convert.ToInt32(args[1]);
            Reconnect();
        }

        public byte[] Execute(byte[] data)
        {
            lock (_lock)
            {
                int attempt = 0;
                while (attempt < 2)
                {
                    try
                    {
                        // _client is null after ClosePort or a failed connect, and that counts as
                        // not connected.
                        if (_client?.Connected != true)
                            Reconnect();

                        _stream = _client.GetStream();
                        ApplyStreamTimeouts(_stream);
                        return CommandExecution(_stream, Trace, data);
                    }
                    catch (Exception) when (attempt < 1)
                    {
                        attempt++;
                        System.Threading.Thread.Sleep(1000);
                        ClosePort();
                    }
                }
                throw new Exception("Не удалось выполнить команду после нескольких попыток");
            }
        }

        private static void ApplyStreamTimeouts(Stream stream)
        {
            stream.ReadTimeout = LLevelTimeouts.StreamReadMs;
            stream.WriteTimeout = LLevelTimeouts.StreamWriteMs;
        }

        /// <summary>
        /// Discards any existing connection, then opens a new one with Nagle's delay disabled and
        /// send and receive timeouts set. The connect wait is bounded by TcpConnectMs; when it
        /// expires, the client is closed and a TimeoutException is raised, which the last catch
        /// rethrows as is. Other errors are wrapped with the original kept as the inner exception.
        /// Both catches close the port first, so no half-open client is kept.
        /// </summary>
        private void Reconnect()
        {
            if (Trace)
                PluginContext.Log.Info($"Reconnect :: Установка соединения {_address}:{_port}");

            try
            {
                ClosePort();

                _client = new TcpClient { NoDelay = true };
                _client.ReceiveTimeout = LLevelTimeouts.StreamReadMs;
                _client.SendTimeout = LLevelTimeouts.StreamWriteMs;

                // Асинхронное подключение с ограниченным окном ожидания вместо
                // длительного ожидания синхронного TcpClient.Connect.
                // The connect wait is limited to 4 seconds; on timeout the client is dropped and a
                // TimeoutException is raised.
                var ar = _client.BeginConnect(_address, _port, null, null);
                if (!ar.AsyncWaitHandle.WaitOne(LLevelTimeouts.TcpConnectMs))
                {
                    try { _client.Close(); } catch { /* игнорируем */ }
                    _client = null;
                    throw new TimeoutException(
                        $"Таймаут подключения к {_address}:{_port} " +
                        $"({LLevelTimeouts.TcpConnectMs} мс)");
                }
                _client.EndConnect(ar);

                if (Trace)
                    PluginContext.Log.Info("Reconnect :: Соединение установлено");

                _stream = _client.GetStream();
                if (!_stream.CanRead || !_stream.CanWrite)
                    throw new Exception("Поток закрыт для чтения или записи");
                ApplyStreamTimeouts(_stream);
                // ENQ is written right after connecting, and no reply is read here.
                _stream.WriteByte((byte)StLControlCharacters.ENQ);
            }
            catch (Exception ex) when (!(ex is TimeoutException))
            {
                ClosePort();
                throw new Exception("Ошибка переподключения: " + ex.Message, ex);
            }
            catch (TimeoutException)
            {
                ClosePort();
                throw;
            }
        }

        private void ClosePort()
        {
            try
            {
                _stream?.Close();
                _stream?.Dispose();
            }
            catch
            {
                // игнорируем
            }

            _stream = null;

            try
            {
                _client?.Close();
                _client?.Dispose();
            }
            catch
            {
                // игнорируем
            }

            _client = null;
        }

        ~LLevelLan()
        {
            Dispose(false);
        }

        /// <summary>
        /// Only the finalizer calls this, with disposing false, so it sets the flag without closing
        /// the socket.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    ClosePort();
                }
                _disposed = true;
            }
        }

        /// <summary>
        /// Closes the stream and socket directly and suppresses the finalizer. _disposed is left
        /// unchanged, and a later Execute reconnects with the stored address and port.
        /// </summary>
        public void Dispose()
        {
            ClosePort();
            GC.SuppressFinalize(this);
        }
    }
}
