/*
 * Parses a fixed seven-byte font-parameters reply. Byte 0 is skipped, followed by the error code,
 * a two-byte print-area width in dots stored low byte first, character width, character height and
 * font count.
 */
using System;

namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses
{
    /// <summary>
    /// Ответ на запрос параметров шрифта
    /// </summary>
    internal sealed class FontParametersResponse
    {
        public byte ErrorCode { get; }
        public ushort PrintAreaDots { get; }
        public byte CharacterWidth { get; }
        public byte CharacterHeight { get; }
        public byte TotalFonts { get; }

        public FontParametersResponse(byte[] data)
        {
            if (data == null || data.Length != 7)
                throw new ArgumentException("Invalid data length");

            var offset = 1; // Skip command code
            ErrorCode = data[offset];
            offset++;
            // Low byte first: 0x40 at offset 2 and 0x02 at offset 3 give 0x0240, which is 576
            // dots.
            PrintAreaDots = (ushort)(data[offset + 1] << 8 | data[offset]);
            offset += 2;
            CharacterWidth = data[offset];
            offset++;
            CharacterHeight = data[offset];
            offset++;
            TotalFonts = data[offset];
        }
    }
}
