using System;
using System.Linq;

namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses
{
    /// <summary>
    /// Reply to GetDeviceType (FCh): command code, error code (checked before), device type, subtype, protocol
    /// version and subversion, model, language, then the device name in CP1251.
    /// </summary>
    internal sealed class DeviceInfoResponse
    {
        public byte DeviceType { get; }
        public byte DeviceSubType { get; }
        public byte ProtocolVersion { get; }
        public byte ProtocolSubVersion { get; }
        public byte DeviceModel { get; }
        public byte Language { get; }
        public string DeviceName { get; }

        public DeviceInfoResponse(byte[] data)
        {
            if (data == null || data.Length < 8)
                throw new ArgumentException("FCh: ожидается не менее 8 байт ответа.");

            DeviceType = data[2];
            DeviceSubType = data[3];
            ProtocolVersion = data[4];
            ProtocolSubVersion = data[5];
            DeviceModel = data[6];
            Language = data[7];
            DeviceName = Extensions.DeviceEncoding.GetString(data.Skip(8).TakeWhile(b => b != 0).ToArray()).Trim();
        }

        public override string ToString() =>
            $"Устройство: {DeviceName}, модель {DeviceModel}, тип {DeviceType}.{DeviceSubType}, протокол {ProtocolVersion}.{ProtocolSubVersion}, язык {Language}";
    }
}
