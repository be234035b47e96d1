/*
 * Strips accents by decomposing text to Unicode form D, dropping every nonspacing-mark character,
 * then recomposing to form C, so "č" becomes "c".
 */
using System.Globalization;
using System.Text;

namespace PrireTia.Common
{
    public class StringTools
    {
        private static string RemoveDiacritics(string text)
        {
            var normalizedString = text.Normalize(NormalizationForm.FormD);
            var stringBuilder = new StringBuilder();

            foreach (var c in normalizedString)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    stringBuilder.Append(c);
            }

            return stringBuilder.ToString().Normalize(NormalizationForm.FormC);
        }
    }
}
