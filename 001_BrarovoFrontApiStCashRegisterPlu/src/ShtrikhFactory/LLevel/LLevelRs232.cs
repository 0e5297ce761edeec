/*
 * Carries the base class's device exchange over a serial port opened with 8 data bits, no parity,
 * one stop bit and no handshaking. SetCommunication takes a port name and baud rate, replaces
 * unsupported rates and opens the port. Execute takes a lock, reopens the port when it is closed
 * and runs CommandExecution on the port stream. If the first try throws, it retries once after 500
 * ms with a fresh port.
 */
using System;
using RJCP.IO.Ports;

namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.LLevel
{
    internal sealed class LLevelRs232 : LLevelAbstraction, ILLevel, IDisposable
    {
        private readonly object _portLock = new object();

        private SerialPortStream _serialPort;

        private string _port;

        private int _baudrate;

        private bool _disposed;

        public bool Trace { get; set; }

        /// <summary>
        /// False when no port object exists.
        /// </summary>
        public bool Opened => _serialPort?.IsOpen ?? false;

        public byte[] Execute(byte[] data)
        {
            lock (_portLock)
            {
                int attempt = 0;
                while (attempt < 2)
                {
                    try
                    {
                        if (!Opened)
                            ReopenPort();
                        return CommandExecution(_serialPort, Trace, data);
                    }
                    catch (Exception) when (attempt < 1)
                    {
                        attempt++;
                        System.Threading.Thread.Sleep(500);
                        ClosePort();
                    }
                }
                throw new Exception("Не удалось выполнить команду после нескольких попыток");
            }
        }

        public void SetCommunication(string[] args)
        {
            if (args.Length != 2)
                throw new Exception($"(StLLevelRs232) Неверное количество входных аргументов");

            _port = args[0];
            _baudrate = ValidateBaudRate(Convert.ToInt32(args[1]));

            OpenPort();
        }

        /// <summary>
        /// Any rate outside the seven listed, such as 38400, becomes 115200 without raising an
        /// error.
        /// </summary>
        private static int ValidateBaudRate(int rate)
        {
            switch (rate)
            {
                case 9600:
                case 14400:
                case 19200:
                case 28800:
                case 33600:
                case 57600:
                case 115200:
                    return rate;
                default:
                    return 115200;
            }
        }

        private void OpenPort()
        {
            try
            {
                PluginContext.Log.Info($"OpenPort :: Установка соединения {_port} {_baudrate}");
                _serialPort = new SerialPortStream(_port, _baudrate)
                {
                    WriteTimeout = LLevelTimeouts.StreamWriteMs,
                    ReadTimeout = LLevelTimeouts.StreamReadMs,
                    Handshake = Handshake.None,
                    Parity = Parity.None,
                    DataBits = 8,
                    StopBits = StopBits.One
                };

                _serialPort.Open();

                if (!Opened)
                    throw new Exception($"(Rs232) {_port} не открылся");
            }
            catch (Exception ex)
            {
                // Any failure, including a port that opens but reports closed, disposes the port
                // and is rethrown as a plain Exception carrying only the message, without the
                // inner exception.
                ClosePort();
                throw new Exception($"(Rs232) Ошибка открытия порта: {ex.Message}");
            }
        }

        private void ReopenPort()
        {
            // Closing first disposes a port object that exists but is no longer open before a new
            // one is created.
            ClosePort();
            OpenPort();
        }

        public void SetTrace(bool trace) => Trace = trace;

        /// <summary>
        /// Each step swallows its own errors so disposal still runs and the field is cleared on
        /// every path.
        /// </summary>
        private void ClosePort()
        {
            try
            {
                if (_serialPort?.IsOpen ?? false)
                    _serialPort.Close();
            }
            catch
            {
                // игнорируем
            }

            try
            {
                _serialPort?.Dispose();
            }
            catch
            {
                // игнорируем
            }

            _serialPort = null;
        }

        ~LLevelRs232()
        {
            Dispose(false);
        }

        /// <summary>
        /// Only the finalizer calls this, with disposing false, so it sets the flag without closing
        /// the port.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed) return;
            if (disposing)
                ClosePort();
            _disposed = true;
        }

        /// <summary>
        /// Closes the port directly and suppresses the finalizer. _disposed is left unchanged, and
        /// a later Execute reopens the port with the stored name and rate.
        /// </summary>
        public void Dispose()
        {
            ClosePort();
            GC.SuppressFinalize(this);
        }
    }
}
