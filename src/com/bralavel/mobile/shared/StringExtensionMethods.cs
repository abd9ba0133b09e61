/*
 * String helpers: an invariant-culture decimal check, and line counting that EqualiseLineBreaks
 * uses to pad the shorter of two strings with newlines.
 */
using System;
using System.Linq;
using System.Globalization;

namespace com.bralavel.mobile.shared
{
    static class StringExtensionMethods
    {
        internal static bool IsDecimal(this String source)
        {

            Decimal test = 0;
            // NumberStyles.Any allows currency symbols, thousands separators, parentheses and
            // exponents, so "(1,000)" counts as a decimal.
            return Decimal.TryParse(source, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out test);
        }

        #region Textbox helpers
        internal static string[] Lines(this string source)
        {
            return source?.Split(Environment.NewLine);
        }
        internal static int LineCount(this string source)
        {
            // Null gives 0, but an empty string gives 1 because Split returns one empty element.
            return source?.Lines()?.Length ?? 0;
        }

        /// <summary>
        /// Makes the line count of strings equal by adding newlines (line breaks) to the shorter
        /// string or both strings are empty strings.
        /// </summary>
        /// <param name="left">string</param>
        /// <param name="right">string</param>
        public static void EqualiseLineBreaks(ref string left, ref string right)
        {
            // For example, with left "a" (1 line) and right holding 3 lines, the second loop
            // appends two newlines to left, giving it 3 lines.
            var linesLeft = left.LineCount();
            var linesRight = right.LineCount();

            if (linesLeft > linesRight)
            {
                for (int i = linesRight; i < linesLeft; i++)
                {
                    right += Environment.NewLine;
                }
                return;
            }

            if (linesRight > linesLeft)
            {
                for (int i = linesLeft; i < linesRight; i++)
                {
                    left += Environment.NewLine;
                }
            }
        }
        #endregion
    }
}
