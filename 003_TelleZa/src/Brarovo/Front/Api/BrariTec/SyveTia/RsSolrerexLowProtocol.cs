/*
 * Drives a fiscal device over a serial port with a framed text protocol: SetCommunication stores
 * the port number and baud rate and opens the port, and Execute sends one command and waits for
 * its reply. Each command goes out as STX, a two-byte length, the command text, ETX and an XOR
 * checksum. The reply is read back as text from a leading '<' up to ETX. Execute retries up to
 * three times, sleeping after a NAK and closing and reopening the port after a 15 s silence.
 * Progress and errors are reported as text through TransmissionEvent.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using RJCP.IO.Ports;

namespace Brarovo.Front.Api.BrariTec.SyveTia
{
    public class RsSolrerexLowProtocol:ISolrerexLowProtocol
    {
        public event ISolrerexLowProtocol.TransmissionDelegate TransmissionEvent;

        /// <summary>
        /// Copies the delegate to a local first, so a handler removed during the call cannot leave
        /// a null to invoke.
        /// </summary>
        public void Notify(string message)
        {
            var handle = TransmissionEvent;
            handle?.Invoke(message);
        }

        private SerialPortStream _serialPort;

        /// <summary>
        /// True only when a port object exists and reports itself open; every read path checks this
        /// before touching _serialPort.
        /// </summary>
        private bool opened
        {
            get => _serialPort?.IsOpen == true;
        }

        private string _port;
        private int _baudrate;

        public RsSolrerexLowProtocol()
        {
        }

        public void Dispose()
        {
            ClosePort();
        }

        /// <summary>
        /// Expects exactly two arguments: the number appended to "COM" and the baud rate. A
        /// non-numeric rate throws from Convert.ToInt32 before the port is opened.
        /// </summary>
        public void SetCommunication(string[] args)
        {
            if (args.Length != 2)
                throw new Exception("(RsSolrerexLowProtocol) Неверное количество входных аргументов");
            _port = args[0];
            _baudrate = Convert.ToInt32(args[1]);
            OpenPort();
        }

        public void OpenPort()
        {
            // Any rate outside the listed set becomes 115200, so a configured 38400 opens the port
            // at 115200.
            switch (_baudrate)
            {
                case 9600:
                case 14400:
                case 19200:
                case 28800:
                case 33600:
                case 57600:
                case 115200:
                    break;
                default:
                    _baudrate = 115200;
                    break;
            }

            _serialPort = new SerialPortStream("COM" + _port, _baudrate) {WriteTimeout = 10000, ReadTimeout = 15000};
            _serialPort?.Open();
            if (!opened)
                throw new Exception("(RsSolrerexLowProtocol) COM" + _port + " не открылся");
        }

        /// <summary>
        /// Can be called repeatedly; the field is set to null every time, so opened turns false
        /// afterwards.
        /// </summary>
        public void ClosePort()
        {
            if (_serialPort != null)
            {
                if (_serialPort.IsOpen) _serialPort?.Close();
                _serialPort?.Dispose();
            }

            _serialPort = null;
        }


        /// <summary>
        /// Returns the reply text starting with '&lt;', without the ETX. A null command sends
        /// nothing and only waits for a reply. After three attempts that end in a NAK or in a
        /// timeout followed by a reconnect, it throws "Получен NAK".
        /// </summary>
        public string Execute(string command)
        {
            if (!opened) throw new Exception("Порт не открыт");
            for (int i = 0; i < 3; i++)
            {
                var b = new byte[1];
                if (command != null && !SendCommand(command)) throw new SolrerexException("Ошибка передачи");
                // On a timeout the port is reopened and the loop moves to the next attempt, which
                // sends the command again.
                if (RsTimeOut(15000))
                {
                    Notify("Таймаут ответа от ККТ. Пытаемся переподключиться...");

                    ClosePort();
                    try
                    {
                        OpenPort();
                    }
                    catch (Exception ex)
                    {
                        Notify("Ошибка переподключения: " + ex.Message);
                        throw new SolrerexException("Ошибка переподключения после таймаута");
                    }
                }

                else
                {
                    // Every exception in this block is rethrown wrapped with the port name,
                    // including the SolrerexException raised inside it.
                    try
                    {
                        if (_serialPort.Read(b, 0, 1) == 0)
                            throw new SolrerexException("Не получен префикс ответа");
                        Notify("Prefix : " + BitConverter.ToString(b));

                        switch (b[0])
                        {
                            case 0x15: //NAK
                                Notify("Sleep 500 ms");
                                // After the pause the loop starts the next attempt and sends the
                                // command again.
                                Thread.Sleep(500);
                                break;
                            case 0x3c: //STX
                                // The '<' byte has already been read as the prefix, so the text
                                // starts with it.
                                var receiveString = new StringBuilder("<");
                                var buffer = new byte[2048];
                                var etxFound = false;
                                Stopwatch sw = Stopwatch.StartNew();

                                while (!etxFound && sw.ElapsedMilliseconds < 10000)
                                {
                                    if (_serialPort.BytesToRead > 0)
                                    {
                                        int maxToRead = Math.Min(buffer.Length, _serialPort.BytesToRead);
                                        int bytesRead = _serialPort.Read(buffer, 0, maxToRead);

                                        for (int j = 0; j < bytesRead; j++)
                                        {
                                            // Only the bytes before ETX in this chunk are kept.
                                            // Anything read after ETX in the same chunk is
                                            // dropped.
                                            if (buffer[j] == 0x03)
                                            {
                                                receiveString.Append(Encoding.Default.GetString(buffer, 0, j));
                                                etxFound = true;
                                                break;
                                            }
                                        }

                                        if (!etxFound)
                                        {
                                            receiveString.Append(Encoding.Default.GetString(buffer, 0, bytesRead));
                                        }
                                    }
                                    else
                                    {
                                        Thread.Sleep(10);
                                    }
                                }


                                if (!etxFound) throw new SolrerexException("Не найден маркер конца сообщения (ETX)");
                                return receiveString.ToString();
                            default:
                                Notify($"Данные не распознаны: 0x{b[0]:X2}");
                                throw new SolrerexException("Данные не распознаны");
                        }
                    }

                    catch (Exception ex)
                    {
                        throw new SolrerexException($"Ошибка чтения из устройства: {_serialPort.PortName} ex: {ex}");
                    }
                }
            }

            throw new SolrerexException("Получен NAK");
        }

        /// <summary>
        /// Polls every 10 ms. Returns false as soon as a byte is waiting, and true when time runs
        /// out or the port is closed.
        /// </summary>
        private bool RsTimeOut(long millisecondsTimeout)
        {
            Stopwatch sw = Stopwatch.StartNew();

            while (sw.ElapsedMilliseconds < millisecondsTimeout)
            {
                if (!opened) return true;
                if (_serialPort.BytesToRead > 0) return false;
                Thread.Sleep(10); // Небольшая пауза 10 мс
            }

            return true;
        }

        private bool SendCommand(string command)
        {
            // An empty command is reported as a failure, and Execute then throws "Ошибка
            // передачи".
            if (string.IsNullOrEmpty(command)) return false;
            // Stale bytes are discarded so the next read sees only the reply to this command.
            if (_serialPort?.BytesToRead > 0) _serialPort?.DiscardInBuffer();
            // Three leading and two trailing spaces reserve room for STX, the two length bytes,
            // ETX and the checksum. For "ABC" the frame is 8 bytes: 02 03 00 'A' 'B' 'C' 03
            // followed by the XOR of those seven bytes.
            var toSend = Extensions.DeviceEncoding.GetBytes("   " + command + "  ");
            // The length is written little-endian, low byte first, and counts only the command.
            short length = Convert.ToInt16(command.Length);
            toSend[0] = 0x02; //STX
            toSend[1] = Convert.ToByte(length % 256);
            toSend[2] = Convert.ToByte(length / 256);
            length += 3;
            toSend[length++] = 0x03; //ETX
            byte checksum = 0;
            // The checksum covers every byte from STX through ETX.
            for (int i = 0; i < length; i++)
            {
                checksum ^= toSend[i];
            }

            toSend[length++] = checksum;

            try
            {
                _serialPort?.Write(toSend, 0, length);
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
