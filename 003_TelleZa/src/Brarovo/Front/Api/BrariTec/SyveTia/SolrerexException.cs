/*
 * Turns an XML device error reply into an exception that carries a numeric code, a readable
 * message and the FSE/TAG/PAR attributes. The XElement constructor has CreateMessage parse the
 * element before the base constructor runs, and its out parameters bring the code and attributes
 * back to be stored in public fields. Elements named ERROR (any case) and all other elements are
 * handled by separate branches, and both look up descriptions in SolrerexErrInfo.Err2Description.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Brarovo.Front.Api.BrariTec.SyveTia.Errors;

namespace Brarovo.Front.Api.BrariTec.SyveTia
{
    [Serializable]
    public sealed class SolrerexException : Exception
    {
        public string Fse;
        public string Tag;
        public string Par;
        public int ErrorCode;

        public SolrerexException(string msg)
            : base(msg ?? string.Empty)
        {
            // The code 9999 marks an exception built from plain text, and Fse, Tag and Par stay
            // null.
            ErrorCode = 9999;
        }

        public SolrerexException(XElement error)
            : base(CreateMessage(error, out var errorCode, out var fse, out var tag, out var par))
        {
            ErrorCode = errorCode;
            Fse = fse;
            Tag = tag;
            Par = par;
        }

        /// <summary>
        /// Человекочитаемый текст:
        /// 1) предпочитает расшифровку из Errors.SolrerexErrInfo.Err2Description по коду NO;
        /// 2) затем FSE/TAG/PAR и исходный текст ответа;
        /// 3) если код неизвестен — вернет что можно, но пометит как без расшифровки.
        /// </summary>
        private static string CreateMessage(XElement error, out int errorCode, out string fse, out string tag, out string par)
        {
            errorCode = 0;
            fse = null;
            tag = null;
            par = null;

            // A null element leaves the code at 0 and every attribute null.
            if (error == null)
            {
                return "Пустой ответ устройства";
            }

            var elementName = error.Name?.LocalName ?? string.Empty;
            var attrNo = error.Attribute("No");
            fse = error.Attribute("FSE")?.Value;
            tag = error.Attribute("TAG")?.Value;
            par = error.Attribute("PAR")?.Value;

            // Для <Error No="NN" ...>Сообщение</Error>
            if (string.Equals(elementName, "ERROR", StringComparison.OrdinalIgnoreCase))
            {
                // The element text is used only when No is missing or is not an invariant-culture
                // integer.
                var msg = error.Value ?? string.Empty;

                // For example, <Error No="12">text</Error> returns just the dictionary description
                // for 12, with no code prefix and no attributes, and the element text is ignored.
                if (attrNo != null && int.TryParse(attrNo.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var no))
                {
                    errorCode = no;

                    // 1) пробуем по словарю
                    if (SolrerexErrInfo.Err2Description.TryGetValue(no, out var descr))
                    {
                        return descr;
                    }

                    // 2) не нашли в словаре
                    return $"({no}) Неизвестная ошибка";
                }

                // No нет — вернем текст, если был
                if (!string.IsNullOrEmpty(msg))
                {
                    return msg;
                }

                // An ERROR element with no usable No and empty text ends here with code 0.
                return "Ошибка устройства";
            }

            // Для <Err No="NN" .../>
            var parts = new System.Collections.Generic.List<string>();
            if (!string.IsNullOrEmpty(fse))
            {
                parts.Add($"FSE: {fse}");
            }

            if (!string.IsNullOrEmpty(tag))
            {
                parts.Add($"TAG: {tag}");
            }

            if (!string.IsNullOrEmpty(par))
            {
                parts.Add($"PAR: {par}");
            }

            if (attrNo != null && int.TryParse(attrNo.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var err2No))
            {
                errorCode = err2No;
                // FSE="1" and PAR="x" give " (FSE: 1,PAR: x)", while empty attributes are skipped.
                var suffix = parts.Any() ? " (" + string.Join(",", parts) + ")" : string.Empty;

                if (SolrerexErrInfo.Err2Description.TryGetValue(err2No, out var descr2))
                {
                    return $"({err2No}) {descr2}{suffix}";
                }

                // "(F)" marks an unknown code that came from a non-ERROR element.
                return $"({err2No}) Неизвестная ошибка (F){suffix}";
            }

            // No нет — пробуем текст самого узла
            var inner = string.IsNullOrWhiteSpace(error.Value) ? null : error.Value.Trim();
            if (!string.IsNullOrEmpty(inner))
            {
                return inner;
            }

            if (!string.IsNullOrEmpty(elementName))
            {
                return $"Неизвестная ошибка протокола ({elementName})";
            }

            return "Неизвестная ошибка протокола";
        }
    }
}
