using System;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Extension
{
    internal static class EnumExtension
    {
        /// <summary>
        /// True when the text is the member's name, ignoring case.
        /// </summary>
        public static bool EqualsEnum(this string text, Enum value)
        {
            return string.Equals(text, value.ToString(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
