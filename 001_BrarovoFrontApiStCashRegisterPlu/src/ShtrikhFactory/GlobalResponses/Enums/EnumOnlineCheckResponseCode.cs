/*
 * Reply codes for an online marking-code check, each with Russian display text in its EnumMember
 * value. The numbering has gaps: 6 and 8–31 have no names. A raw 6 cast to this type therefore
 * prints as "6", not as Unknown.
 */
using System.Runtime.Serialization;

namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses.Enums
{
    public enum EnumOnlineCheckResponseCode
    {
        [EnumMember(Value = "Успешный ответ")]
        Success = 0,
        
        [EnumMember(Value = "Неверный фискальный признак ответа")]
        InvalidFiscalSign = 1,
        
        [EnumMember(Value = "Неверный формат реквизитов ответа")]
        InvalidResponseFormat = 2,
        
        [EnumMember(Value = "Неверный номер запроса в ответе")]
        InvalidRequestNumber = 3,
        
        [EnumMember(Value = "Неверный номер ФН")]
        InvalidFnNumber = 4,
        
        [EnumMember(Value = "Неверный CRC блока данных")]
        InvalidCrc = 5,
        
        [EnumMember(Value = "Неверная длина ответа")]
        InvalidResponseLength = 7,
        
        [EnumMember(Value = "Ошибка сервера")]
        ServerError = 32,
        
        [EnumMember(Value = "Неизвестный код ответа")]
        Unknown = 255
    }
}
