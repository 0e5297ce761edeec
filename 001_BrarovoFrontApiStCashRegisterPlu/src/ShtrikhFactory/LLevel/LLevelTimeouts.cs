namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.LLevel
{
    /// <summary>
    /// Таймауты для транспорта LLevel (TCP / RS-232) и протокола ENQ–ACK–STX.
    /// </summary>
    internal static class LLevelTimeouts
    {
        /// <summary>Подключение по TCP (мс).</summary>
        public const int TcpConnectMs = 4000;

        /// <summary>Чтение ответа (мс).</summary>
        public const int StreamReadMs = 15000;

        /// <summary>Запись кадра (мс).</summary>
        public const int StreamWriteMs = 8000;

        /// <summary>Ожидание байта при дочитывании потока (мс).</summary>
        public const int DrainByteReadMs = 500;

        /// <summary>Максимальное число циклов NAK при рукопожатии.</summary>
        public const int MaxNakHandshakeCycles = 4;
    }
}
