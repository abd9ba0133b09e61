namespace com.bralavel.mobile.shared
{
    static class IntegerExtensionMethods
    {
        /// <summary>
        /// Returns the default suffix for a given integer such as "the "th" for "4th".
        /// </summary>
        public static string ToOccurrenceSuffix(this int integer)
        {
            // Covers 1 to 31, as for days of a month; 11, 12 and 13 fall through to "th" with
            // every other value.
            switch (integer)
            {
                case 1:
                case 21:
                case 31:
                    return "st";

                case 2:
                case 22:
                    return "nd";

                case 3:
                case 23:
                    return "rd";
            }

            return "th";
        }
    }
}
