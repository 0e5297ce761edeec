/*
 * Combined outcome of checking a marking code's check code together with the goods status, with
 * Russian display text in each EnumMember value. The named values follow a bit pattern: 1 marks a
 * completed check, 2 a positive result, 4 a checked goods status, 8 a valid goods status, and 16
 * autonomous mode. For example, 15 = 1+2+4+8 and 19 = 16+2+1. There is no [Flags] attribute, so
 * only these exact sums have names.
 */
using System.Runtime.Serialization;

namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses.Enums
{
    public enum EnumMarkingCodeCheckResult
    {
        [EnumMember(Value = "Проверка КП КМ не выполнена, статус товара ОИСМ не проверен [М]")]
        NotCheckedOismNotChecked = 0,
        
        [EnumMember(Value = "Проверка КП КМ выполнена в ФН с отрицательным результатом, статус товара ОИСМ не проверен [М-]")]
        CheckedNegativeOismNotChecked = 1,
        
        [EnumMember(Value = "Проверка КП КМ выполнена с положительным результатом, статус товара ОИСМ не проверен [М]")]
        CheckedPositiveOismNotChecked = 3,
        
        [EnumMember(Value = "Проверка КП КМ не выполнена, статус товара ОИСМ не проверен (автономный режим) [М]")]
        NotCheckedOismNotCheckedAutonomous = 16,
        
        [EnumMember(Value = "Проверка КП КМ выполнена в ФН с отрицательным результатом, статус товара ОИСМ не проверен (автономный режим) [М-]")]
        CheckedNegativeOismNotCheckedAutonomous = 17,
        
        [EnumMember(Value = "Проверка КП КМ выполнена в ФН с положительным результатом, статус товара ОИСМ не проверен (автономный режим) [М]")]
        CheckedPositiveOismNotCheckedAutonomous = 19,
        
        [EnumMember(Value = "Проверка КП КМ выполнена с отрицательным результатом, статус товара у ОИСМ некорректен [М-]")]
        CheckedNegativeOismInvalid = 5,
        
        [EnumMember(Value = "Проверка КП КМ выполнена с положительным результатом, статус товара у ОИСМ некорректен [М-]")]
        CheckedPositiveOismInvalid = 7,
        
        [EnumMember(Value = "Проверка КП КМ выполнена с положительным результатом, статус товара у ОИСМ корректен [М+]")]
        CheckedPositiveOismValid = 15,
        
        [EnumMember(Value = "Неизвестный результат проверки КМ")]
        Unknown = 255,
        
        /// <summary>
        /// -1 is below every byte value from 0 to 255, so it never collides with a code read from a
        /// single byte. The enum keeps the default int base, which is what allows a negative value.
        /// </summary>
        [EnumMember(Value = "Результат проверки КМ недоступен")]
        NotAvailable = -1
    }
}
