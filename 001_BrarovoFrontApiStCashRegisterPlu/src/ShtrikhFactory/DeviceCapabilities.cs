using System;

namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory
{
    /// <summary>
    /// Модель-зависимые возможности ККТ из результатов F7h (EXT_REQUEST) SubCode=1.
    /// </summary>
    internal sealed class DeviceCapabilities
    {
        /// <summary>
        /// Shared instance for "not read"; IsLoaded stays false and ModelParameters stays zero.
        /// </summary>
        public static readonly DeviceCapabilities Unknown = new DeviceCapabilities();

        public bool IsLoaded { get; }
        public ulong ModelParameters { get; }
        public ushort MaxCommandLength { get; }

        private DeviceCapabilities() { }

        public DeviceCapabilities(byte[] data)
        {
            if (data == null || data.Length < 8)
                throw new ArgumentException($"F7h(1): ожидается минимум 8 байт параметров модели, получено {data?.Length ?? 0}.");

            // Bytes 0..7 form one little-endian 64-bit bit mask: bytes 0..3 are the low word and
            // bytes 4..7 are shifted into the high 32 bits, so bit 36 is bit 4 of byte 4.
            ModelParameters = BitConverter.ToUInt32(data, 0) | ((ulong)BitConverter.ToUInt32(data, 4) << 32);
            // MaxCommandLength is read only when the reply reaches byte 26; shorter replies leave
            // it at zero, and ToString then shows zero.
            if (data.Length >= 27)
                MaxCommandLength = BitConverter.ToUInt16(data, 25);
            IsLoaded = true;
        }

        /// <summary>
        /// Always false for Unknown, so every capability check reports unsupported when F7h was not
        /// read.
        /// </summary>
        public bool HasBit(int bit) => IsLoaded && (ModelParameters & (1UL << bit)) != 0;

        /// <summary>Бит 36: ККТ поддерживает команду 6Bh с кодами стандартных ошибок.</summary>
        public bool SupportsErrorDescription => HasBit(36);
        /// <summary>Бит 50: ККТ поддерживает формирование чека с расширенными полями формата ФФД.</summary>
        public bool SupportsExtendedFdResponses => HasBit(50);
        /// <summary>Бит 54: ККТ поддерживает ставку НДС 22%.</summary>
        public bool SupportsVat22 => HasBit(54);

        public override string ToString() => !IsLoaded
            ? "DeviceCapabilities: не загружены (F7h не поддерживается моделью)"
            : $"DeviceCapabilities: ModelParameters=0x{ModelParameters:X16}, MaxCommandLength={MaxCommandLength}, " +
              $"6Bh={SupportsErrorDescription}, ExtFdResp={SupportsExtendedFdResponses}, Vat22={SupportsVat22}";
    }
}
