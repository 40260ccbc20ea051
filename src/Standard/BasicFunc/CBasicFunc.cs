using System;
using System.Globalization;

namespace CALROREX.Standard.BasicFunc
{
    /// <summary>
    /// Allgemeine Hilfsfunktionen.
    /// </summary>
    public class CBasicFunc
    {
        /// <summary>
        /// Reads the integer at the start of the text, after leading blanks and an optional sign,
        /// e.g. "3  12.01.2024 13:45:00 [...]" gives 3. Gives 0 for null, for a text without a
        /// leading number and for a number outside the Int32 range.
        /// </summary>
        public static int StrToInt32(string s)
        {
            if (s == null)
                return 0;

            int nStart = 0;
            while (nStart < s.Length && char.IsWhiteSpace(s[nStart]))
                nStart++;

            int nEnd = nStart;
            if (nEnd < s.Length && (s[nEnd] == '+' || s[nEnd] == '-'))
                nEnd++;
            while (nEnd < s.Length && s[nEnd] >= '0' && s[nEnd] <= '9')
                nEnd++;

            int nResult;
            if (!int.TryParse(s.Substring(nStart, nEnd - nStart), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out nResult))
                return 0;
            return nResult;
        }
    }
}
