/*
 * Builds the print settings for three receipt fonts, f0, f1 and f2, each as a FORM code string
 * plus the number of characters that fit on one line. UpdateFonts first fills three static line
 * lengths from the paper width and the base font type. GenerateFontData then reads those lengths
 * while composing each font from the default values in the settings, so it depends on UpdateFonts
 * having set them earlier in the same call. The results are logged and compared before being
 * returned, and any mismatch only produces a warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Brarovo.Front.Api.BrariTec
{
    /// <summary>
    /// Outside code cannot change an instance: the private setters mean values come only from
    /// GenerateFontData.
    /// </summary>
    public class SolrerexFont
    {
        public int Length { get; private set; }
        public string Form { get; private set; }

        /// <summary>
        /// Shared by the two methods within one UpdateFonts call; reset to 0 at its start so values
        /// from an earlier call never carry over.
        /// </summary>
        private static int _defaultLength, _standardLength, _compactLength;

        public static Dictionary<string, SolrerexFont> UpdateFonts(int paperLength, int fontType, int length, SolrerexCashRegisterSettings settings)
        {
            Dictionary<string, SolrerexFont> result = new Dictionary<string, SolrerexFont>();

            _defaultLength = _standardLength = _compactLength = 0;

            //При заполнении шрифтов может не совпадать количество символов в строках на бумаге.
            //Также, необходимо учитывать что есть тип шрифта (он влияет на кол-во символов в строке):
            //0 - Normal (10x24/14x24) и 1 - Compact (10x20/14x20)

            if (paperLength == 80 && fontType == 0)
            {
                // For paper 80 with base type 0, the given length becomes both the default and the
                // standard width, and compact is fixed at 64; with length 48, a compact font of
                // width 0 gets 64 characters.
                _defaultLength = _standardLength = length;
                _compactLength = 64;
            }
            else if (paperLength == 80 && fontType == 1)
            {
                _defaultLength = _compactLength = length;
                _standardLength = 48;
            }

            // Any paper and type combination other than these four leaves all three lengths at 0,
            // so every font's Length comes out 0.
            if (paperLength == 57 && fontType == 0)
            {
                _defaultLength = _standardLength = length;
                _compactLength = 42;
            }
            else if (paperLength == 57 && fontType == 1)
            {
                _defaultLength = _compactLength = length;
                _standardLength = 32;
            }

            // First throws if a setting has no value marked IsDefault; the chosen Name strings go
            // straight into the FORM code.
            result.Add("f0", GenerateFontData(
                settings.Font0Inversion.Value,
                settings.Font0Width.Values.First(x => x.IsDefault).Name,
                settings.Font0Height.Values.First(x => x.IsDefault).Name,
                settings.Font0Type.Values.First(x => x.IsDefault).Name,
                settings.Font0Underline.Values.First(x => x.IsDefault).Name));

            result.Add("f1", GenerateFontData(
                settings.Font1Inversion.Value,
                settings.Font1Width.Values.First(x => x.IsDefault).Name,
                settings.Font1Height.Values.First(x => x.IsDefault).Name,
                settings.Font1Type.Values.First(x => x.IsDefault).Name,
                settings.Font1Underline.Values.First(x => x.IsDefault).Name));

            result.Add("f2", GenerateFontData(
                settings.Font2Inversion.Value,
                settings.Font2Width.Values.First(x => x.IsDefault).Name,
                settings.Font2Height.Values.First(x => x.IsDefault).Name,
                settings.Font2Type.Values.First(x => x.IsDefault).Name,
                settings.Font2Underline.Values.First(x => x.IsDefault).Name));

            foreach (KeyValuePair<string, SolrerexFont> pair in result)
            {
                PluginContext.Log.Info(
                    $"Настройки шрифта <{pair.Key}>: строка = {pair.Value.Length} / значение FORM='{pair.Value.Form}'");
            }

            //Проверки, на всякий случай)
            if (result["f0"].Length < result["f1"].Length)
            {
                PluginContext.Log.Warn("Длина строки шрифта <f0> больше длины строки шрифта  <f1>.");
            }

            if (result["f0"].Length < result["f2"].Length)
            {
                PluginContext.Log.Warn("Длина строки шрифта <f0> больше длины строки шрифта  <f2>.");
            }

            if (result["f1"].Length > result["f0"].Length)
            {
                PluginContext.Log.Warn("Длина строки шрифта <f1> меньше длины строки шрифта  <f0>.");
            }

            if (result["f1"].Length < result["f2"].Length)
            {
                PluginContext.Log.Warn("Длина строки шрифта <f1> больше длины строки шрифта  <f2>.");
            }

            if (result["f2"].Length > result["f0"].Length)
            {
                PluginContext.Log.Warn("Длина строки шрифта <f2> меньше длины строки шрифта  <f0>.");
            }

            if (result["f2"].Length > result["f1"].Length)
            {
                PluginContext.Log.Warn("Длина строки шрифта <f2> меньше длины строки шрифта  <f1>.");
            }

            return result;
        }

        private static SolrerexFont GenerateFontData(bool fontInversion, string fontWidth, string fontHeight, string fontType, string fontUnderline)
        {
            int length = 0, fontWidthInt = 0;
            //Инверсия (светлое печатает на темном фоне) - True=1 / False=0
            //WIDTH : 0 (x1)x24 / 1 (x2)x24  - Для типа Normal - 0 (x1)x20 / 1 (x2)x20 - Для типа Compact
            //HEIGHT : 0 (x1)24 / 1 (x2)24  - Для типа Normal - 0 (x1)20 / 1 (x2)20 - Для типа Compact
            //FONT : 0 — Normal 10x24/14x24 - 1 — Standard 13x24/18x24 - 2 — Compact 10x20/14x20
            //UL: 0 — не печатать подчеркивание - 1 — печатать подчеркивание
            //Удаление лишних пробелов (не думаю что оно нам требуется) - True=1 / False=0

            var form = new StringBuilder();
            // When each setting name is one character, FORM is six characters: inversion, width,
            // height, font type, underline, then a fixed 0 for the extra-space option.
            form.Append(fontInversion ? "1" : "0"); //Инверсия
            // Convert.ToInt32 throws on a width name that is not numeric.
            fontWidthInt = Convert.ToInt32(fontWidth);
            form.Append(fontWidthInt); //WIDTH
            // A width of 0 divides by 1 so the base length is kept; width 2 with a standard length
            // of 48 gives 24.
            if (fontWidthInt == 0) //Определяем по какому значению будет высчитываться длина строки
                fontWidthInt = 1;
            form.Append(fontHeight); //HEIGHT
            form.Append(fontType); //FONT

            // A font type outside "0" to "2" leaves length at 0 while the FORM string is still
            // built.
            switch (fontType) //Высчитываем длину строки
            {
                case "0":
                    length = _defaultLength / fontWidthInt;
                    break;
                case "1":
                    length = _standardLength / fontWidthInt;
                    break;
                case "2":
                    length = _compactLength / fontWidthInt;
                    break;
            }

            form.Append(fontUnderline); //UL
            form.Append("0"); //Удаление лишних пробелов

            return new SolrerexFont { Length = length, Form = form.ToString() };
        }
    }
}
