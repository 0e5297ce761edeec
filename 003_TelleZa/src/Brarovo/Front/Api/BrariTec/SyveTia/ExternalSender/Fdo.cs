using System;
using System.IO;
using System.Net.Sockets;

namespace Brarovo.Front.Api.BrariTec.SyveTia.ExternalSender
{
    /// <summary>
    /// Relays a message of the fiscal drive to the OFD, OISM or OKP server over TCP and returns
    /// the server's reply, which the caller loads back into the device.
    /// </summary>
    internal sealed class Fdo
    {
        public enum EnumOperator
        {
            Ofd,
            Oism,
            Okp
        }

        private const int Timeout = 30000;

        // Session header of the exchange: signature 2A 08 41 0A, message length (LE) at offset 24.
        private const int HeaderLength = 30;

        /// <summary>
        /// Returns null when the server answers with nothing.
        /// </summary>
        public byte[] SendPacket(byte[] data, string host, int port, EnumOperator op)
        {
            using (var client = new TcpClient { NoDelay = true, ReceiveTimeout = Timeout, SendTimeout = Timeout })
            {
                bool connected;
                try
                {
                    connected = client.ConnectAsync(host, port).Wait(Timeout);
                }
                catch (AggregateException ex)
                {
                    throw new Exception($"({op}) Нет связи с сервером {host}:{port}: {ex.InnerException?.Message}");
                }

                if (!connected)
                {
                    throw new Exception($"({op}) Нет связи с сервером {host}:{port}");
                }

                var stream = client.GetStream();
                stream.Write(data, 0, data.Length);
                stream.Flush();

                var reply = new MemoryStream();
                var buffer = new byte[4096];
                int read;
                while (!IsComplete(reply) && (read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    reply.Write(buffer, 0, read);
                }

                return reply.Length == 0 ? null : reply.ToArray();
            }
        }

        private static bool IsComplete(MemoryStream reply)
        {
            if (reply.Length < HeaderLength)
            {
                return false;
            }

            var bytes = reply.GetBuffer();
            if (bytes[0] != 0x2A || bytes[1] != 0x08 || bytes[2] != 0x41 || bytes[3] != 0x0A)
            {
                // Not a framed reply: read until the server closes the connection.
                return false;
            }

            return reply.Length >= HeaderLength + (bytes[24] | bytes[25] << 8);
        }
    }
}
