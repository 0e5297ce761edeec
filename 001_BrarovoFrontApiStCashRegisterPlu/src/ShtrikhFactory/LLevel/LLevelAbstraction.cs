/*
 * Runs one request-reply exchange with the device over any Stream supplied by a subclass, using
 * single control bytes around framed messages. Each attempt sends ENQ and reads ACK or NAK; ACK
 * triggers a drain of pending bytes and a fresh start, while NAK lets the command bytes be
 * written. ReadResponse then waits for STX, ReadMessage reads a length-prefixed frame and checks
 * its XOR checksum when enabled, and the frame is acknowledged. A busy reply makes
 * CommandExecution sleep and resend, timeouts and I/O errors are retried, and every other failure
 * surfaces as a plain exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Brarovo.Front.Api.StCashRegisterPlugin.LLevel;

namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.LLevel
{
    public abstract class LLevelAbstraction
    {
        // Ответ ККТ 'P': идет печать предыдущего документа.
        private const byte BusyResponse = 0x50;

        /// <summary>
        /// Read by every later ReadMessage call on this instance. It is true by default; when
        /// false, frames are returned without comparing the checksum.
        /// </summary>
        private bool _lrcCheckEnabled = true;

        /// <summary>
        /// Контроль LRC входящих кадров. При обнаружении
        /// ошибки выбрасывается обычное исключение.
        /// </summary>
        public void SetLrcCheck(bool enabled)
        {
            _lrcCheckEnabled = enabled;
        }

        /// <summary>
        /// Выполняет протокол обмена с ККТ. Если ККТ отвечает, что печатает
        /// предыдущий документ (ответ P), выполняется пауза и повтор команды.
        /// </summary>
        protected byte[] CommandExecution(Stream stream, bool trace, byte[] data)
        {
            // One entry per attempt. Busy replies, timeouts and I/O errors each use up an entry,
            // so at most eight tries run and busy waits total 20 seconds. Only busy replies sleep;
            // a timeout or I/O error retries at once.
            int[] pauses = { 1000, 2000, 3000, 4000, 1000, 2000, 3000, 4000 };

            int attempt = 0;
            while (attempt < pauses.Length)
            {
                try
                {
                    var initialByte = InitializeConnection(stream, trace);

                    // This branch restarts the loop without advancing attempt, so it does not use
                    // up one of the eight tries.
                    if (initialByte == StLControlCharacters.ACK)
                    {
                        // ККТ держит неподтверждённый ответ: вычитываем его, подтверждаем и начинаем заново.
                        if (stream.CanRead)
                        {
                            int savedTimeout = stream.ReadTimeout;
                            // Short timeout so the drain loop ends quickly; the drain normally
                            // ends by a read timeout (TimeoutException, or IOException on a
                            // socket), which ends the drain and the pending reply is acknowledged.
                            stream.ReadTimeout = LLevelTimeouts.DrainByteReadMs;
                            try { while (stream.ReadByte() != -1) { } }
                            catch (TimeoutException) { }
                            catch (IOException) { }
                            finally { stream.ReadTimeout = savedTimeout; }

                            if (stream.CanWrite)
                                stream.WriteByte((byte)StLControlCharacters.ACK);
                        }
                        continue;
                    }
                    else if (initialByte == StLControlCharacters.UNKNOWN)
                    {
                        // UNKNOWN means three ENQ rounds got neither ACK nor NAK. This plain
                        // Exception is not matched by either catch clause below, so it ends the
                        // call at once.
                        throw new Exception("Не удалось инициализировать соединение с ККТ");
                    }

                    // Reached only when the handshake byte was NAK. Exceptions other than
                    // TimeoutException and IOException raised by ReadResponse or ReadMessage, such
                    // as a checksum mismatch, are not retried here and go straight to the caller.
                    SendCommand(stream, trace, data);
                    var response = ReadResponse(stream, trace);

                    // Принтер печатает предыдущий документ — ждём и повторяем команду.
                    if (response.Length == 1 &&
                        response[0] == BusyResponse)
                    {
                        if (trace)
                            PluginContext.Log.Info(
                                $"CommandExecution :: Идет печать предыдущего документа. Пауза {pauses[attempt]}");

                        Thread.Sleep(pauses[attempt]);
                        attempt++;
                        continue;
                    }
                    return response;
                }
                catch (TimeoutException)
                {
                    // On the last entry the timeout is rethrown as a plain Exception, which
                    // callers cannot tell apart from other failures by type.
                    if (attempt == pauses.Length - 1)
                        throw new Exception("Тайм-аут при чтении данных из потока.");
                    if (trace)
                        PluginContext.Log.Warn($"CommandExecution :: Тайм-аут, повторная попытка {attempt + 1}/{pauses.Length}");
                    attempt++;
                }
                catch (IOException ex)
                {
                    if (attempt == pauses.Length - 1)
                        throw new Exception($"Ошибка ввода-вывода: {ex.Message}");
                    if (trace)
                        PluginContext.Log.Warn($"CommandExecution :: Ошибка ввода-вывода, повторная попытка {attempt + 1}/{pauses.Length}");
                    attempt++;
                }
            }
            // Reached only after the eighth busy reply, when attempt becomes 8 following the final
            // 4000 ms pause.
            throw new Exception($"Превышено максимальное количество попыток ({pauses.Length}) выполнения команды");
        }

        private static void SendCommand(Stream stream, bool trace, byte[] data)
        {
            // Writes the bytes unchanged, so any framing must already be present in data.
            if (!stream.CanWrite)
                throw new Exception("Поток не доступен для записи.");

            stream.Write(data, 0, data.Length);
            if (trace)
                PluginContext.Log.Info($"SendCommand :: (=>) : {BitConverter.ToString(data).Replace("-", " ")}");
        }

        private byte[] ReadResponse(Stream stream, bool trace)
        {
            // Each pass reads one control byte. ACK bytes are skipped and NAK is answered with
            // ENQ, so the loop ends only on STX, an unexpected byte, end of stream, a read timeout
            // or after MaxNakHandshakeCycles passes.
            for (int readAttempt = 0; readAttempt < LLevelTimeouts.MaxNakHandshakeCycles; readAttempt++)
            {
                if (!stream.CanRead)
                    throw new Exception("Поток не доступен для чтения.");

                int responseCode = stream.ReadByte();
                if (responseCode == -1)
                    throw new Exception("Не получен байт подтверждения (конец потока).");

                if (trace)
                    PluginContext.Log.Info($"Execute :: (<=) : Получен {(StLControlCharacters)(byte)responseCode}");

                switch (responseCode)
                {
                    case (int)StLControlCharacters.STX:
                        // Ответ получен — подтверждаем его.
                        var message = ReadMessage(stream, trace);
                        // The busy marker is the second message byte. The frame is still
                        // acknowledged, and a one-byte array holding 0x50 is returned so
                        // CommandExecution can recognise it by its length.
                        if (message.Length > 1 && message[1] == BusyResponse)
                        {
                            if (trace)
                                PluginContext.Log.Warn("Execute :: Обнаружена печать предыдущей команды");
                            if (stream.CanWrite)
                                stream.WriteByte((byte)StLControlCharacters.ACK);
                            return new byte[] { BusyResponse };
                        }
                        stream.WriteByte((byte)StLControlCharacters.ACK);
                        return message;

                    case (int)StLControlCharacters.NAK:
                        stream.WriteByte((byte)StLControlCharacters.ENQ);
                        if (trace)
                            PluginContext.Log.Info("Execute :: (=>) : Отправлен ENQ");
                        break;

                    case (int)StLControlCharacters.ACK:
                        break;

                    default:
                        throw new Exception($"(StLLevelLan) Код ответа: {(StLControlCharacters)(byte)responseCode}");
                }
            }

            throw new Exception("Превышено количество попыток чтения ответа");
        }

        /// <summary>
        /// Runs up to maxAttempts rounds, each sending ENQ and reading one byte. Only ACK or NAK
        /// ends the loop; any other byte or end of stream waits 50 ms and tries again. A read
        /// timeout is not caught here and passes up to CommandExecution.
        /// </summary>
        private static StLControlCharacters InitializeConnection(Stream stream, bool trace, int maxAttempts = 3)
        {
            for (int attempt = 0; attempt < maxAttempts; attempt++)
            {
                if (stream.CanWrite)
                {
                    stream.WriteByte((byte)StLControlCharacters.ENQ);
                    if (trace)
                        PluginContext.Log.Info("InitializeConnection :: (=>) ENQ");
                }

                if (stream.CanRead)
                {
                    int response = stream.ReadByte();

                    if (trace)
                        PluginContext.Log.Info($"InitializeConnection :: (<=) {response}");

                    if (response == (int)StLControlCharacters.ACK || response == (int)StLControlCharacters.NAK)
                    {
                        return (StLControlCharacters)(byte)response;
                    }
                }
                Thread.Sleep(50); // Пауза перед следующей попыткой
            }
            return StLControlCharacters.UNKNOWN;
        }

        /// <summary>
        /// Reads a length byte L, then L data bytes and one checksum byte, and returns only the L
        /// data bytes. Example: L = 3 with data 10 00 05 gives 03 ^ 10 ^ 00 ^ 05 = 0x16, which must
        /// equal the checksum byte. L = 0 reads just the checksum, which must then be 0, and
        /// returns an empty array.
        /// </summary>
        private byte[] ReadMessage(Stream stream, bool trace)
        {
            List<byte> lrc = new List<byte>();

            int lenByte = stream.ReadByte();
            if (lenByte == -1)
                throw new Exception("Не получен байт длины сообщения (конец потока).");

            if (trace)
                PluginContext.Log.Info($"ReadMessage :: (<=) : Длина сообщения {lenByte}");

            for (int i = 0; i < lenByte + 1; i++)
            {
                int b = stream.ReadByte();
                if (b == -1)
                    throw new Exception($"Не удалось прочитать байт {i} сообщения (конец потока).");
                lrc.Add((byte)b);
            }

            // LRC: XOR байта длины и принятых байт данных должен совпасть с последним принятым байтом.
            if (_lrcCheckEnabled)
            {
                byte computed = (byte)lenByte;
                for (int i = 0; i < lrc.Count - 1; i++)
                    computed ^= lrc[i];
                byte received = lrc[lrc.Count - 1];
                if (computed != received)
                    throw new Exception(
                        $"Ошибка LRC входящего кадра: рассчитано 0x{computed:X2}, получено 0x{received:X2}. " +
                        $"Кадр: LEN={lenByte:X2} DATA={BitConverter.ToString(lrc.ToArray()).Replace("-", " ")}");
            }

            byte[] response = new byte[lrc.Count - 1];
            lrc.CopyTo(0, response, 0, lrc.Count - 1);

            // The trace shows the data bytes with the checksum byte appended, not the returned
            // array.
            if (trace)
                PluginContext.Log.Info($"ReadMessage :: (<=) : {BitConverter.ToString(lrc.ToArray()).Replace("-", " ")}");

            return response;
        }
    }
}
