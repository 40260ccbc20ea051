/*
 * Holds a date, a time or both, together with a state that says which parts are set, and converts
 * between this value and text. TryParse tries the day-first dotted pattern, then MySQL's dashed
 * form, then a bare time. Every path checks ranges in Build or TryTime before a value is made, so
 * an impossible calendar date returns false instead of throwing. ToString renders the stored
 * DateTime with fixed patterns in the invariant culture. It gives empty text for the Null state
 * and picks its default pattern from the state.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace CALROREX.Standard.CALROREXDateTime
{
    /// <summary>
    /// Datum und/oder Uhrzeit. The default value holds no date (eDateState.Null). A time-only
    /// value keeps its time on the date 0001-01-01.
    /// </summary>
    public struct CDateTime
    {
        /// <summary>
        /// For TimeOnly values the date part is DateTime.MinValue's 0001-01-01, so a date pattern
        /// applied to such a value prints that date.
        /// </summary>
        private DateTime m_dtValue;
        /// <summary>
        /// Decides which parts of m_dtValue count. Valid, DateOnly, HasDate and HasTime read only
        /// this field.
        /// </summary>
        private eDateState m_eState;

        // d.M.yy oder d.M.yyyy, optional mit H:mm oder H:mm:ss
        private static readonly Regex s_rxGerman = new Regex(@"^([0-9]{1,2})\.([0-9]{1,2})\.([0-9]{4}|[0-9]{2})(?:\s+([0-9]{1,2}):([0-9]{2})(?::([0-9]{2}))?)?$", RegexOptions.CultureInvariant);
        // MySQL: yyyy-MM-dd oder yyyy-MM-dd HH:mm:ss
        private static readonly Regex s_rxMySQL = new Regex(@"^([0-9]{4})-([0-9]{2})-([0-9]{2})(?:\s+([0-9]{2}):([0-9]{2}):([0-9]{2}))?$", RegexOptions.CultureInvariant);
        // Nur Uhrzeit: H:mm oder H:mm:ss (MySQL TIME liefert HH:mm:ss)
        private static readonly Regex s_rxTime = new Regex(@"^([0-9]{1,2}):([0-9]{2})(?::([0-9]{2}))?$", RegexOptions.CultureInvariant);

        /// <summary>
        /// Private, so a state is only ever paired with a value built by Now or the parsing paths.
        /// </summary>
        private CDateTime(DateTime dtValue, eDateState eState)
        {
            m_dtValue = dtValue;
            m_eState = eState;
        }

        /// <summary>
        /// Current local date and time, to the second.
        /// </summary>
        public static CDateTime Now
        {
            get
            {
                DateTime dt = DateTime.Now;
                // Rebuilding from the parts drops the fractions of a second. The new value has
                // DateTimeKind.Unspecified instead of Local.
                return new CDateTime(new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second), eDateState.DateTime);
            }
        }

        public bool Valid { get { return m_eState != eDateState.Null; } }

        public bool DateOnly { get { return m_eState == eDateState.DateOnly; } }

        public bool HasDate { get { return m_eState == eDateState.DateTime || m_eState == eDateState.DateOnly; } }

        public bool HasTime { get { return m_eState == eDateState.DateTime || m_eState == eDateState.TimeOnly; } }

        /// <summary>
        /// Accepts d.M.yy / d.M.yyyy (a two-digit year means 20yy), each optionally followed by
        /// H:mm or H:mm:ss, a time alone, and MySQL's yyyy-MM-dd [HH:mm:ss]. Texts shaped like a
        /// date but not valid, e.g. "31.02.2020", fail and leave the default value.
        /// </summary>
        public static bool TryParse(string s, out CDateTime result)
        {
            // result is reset first, so every false return leaves the default Null value.
            result = new CDateTime();
            if (s == null)
                return false;
            // Outer blanks are dropped. The patterns are anchored, so any other extra text makes
            // the match fail.
            s = s.Trim();

            // The three patterns cannot match the same text: they separate with dots, with dashes,
            // or with colons only.
            Match m = s_rxGerman.Match(s);
            if (m.Success)
            {
                int nYear = ToInt(m.Groups[3]);
                // Only a two-digit year moves into the 2000s: "24" gives 2024 and "99" gives 2099,
                // while "0024" stays 24.
                if (m.Groups[3].Length == 2)
                    nYear += 2000;
                // Groups are passed as year, month, day, so "5.3.2024" is 5 March. The time groups
                // may be unmatched.
                return Build(nYear, ToInt(m.Groups[2]), ToInt(m.Groups[1]), m.Groups[4], m.Groups[5], m.Groups[6], out result);
            }

            m = s_rxMySQL.Match(s);
            if (m.Success)
                return Build(ToInt(m.Groups[1]), ToInt(m.Groups[2]), ToInt(m.Groups[3]), m.Groups[4], m.Groups[5], m.Groups[6], out result);

            m = s_rxTime.Match(s);
            if (m.Success)
            {
                TimeSpan ts;
                if (!TryTime(m.Groups[1], m.Groups[2], m.Groups[3], out ts))
                    return false;
                // Adding the time to DateTime.MinValue keeps it on 0001-01-01.
                result = new CDateTime(DateTime.MinValue.Add(ts), eDateState.TimeOnly);
                return true;
            }
            return false;
        }

        private static bool Build(int nYear, int nMonth, int nDay, Group gHour, Group gMinute, Group gSecond, out CDateTime result)
        {
            result = new CDateTime();
            // Year and month are checked before DaysInMonth, which throws for a month outside
            // 1..12. The short-circuit keeps "31.13.2020" a plain false. Example: 29.02.2023 fails
            // because February 2023 has 28 days.
            if (nYear < 1 || nMonth < 1 || nMonth > 12 || nDay < 1 || nDay > DateTime.DaysInMonth(nYear, nMonth))
                return false;

            DateTime dt = new DateTime(nYear, nMonth, nDay);
            // An unmatched hour group means no time was given, since the minute group only matches
            // together with it.
            if (!gHour.Success)
            {
                result = new CDateTime(dt, eDateState.DateOnly);
                return true;
            }

            TimeSpan ts;
            if (!TryTime(gHour, gMinute, gSecond, out ts))
                return false;
            result = new CDateTime(dt.Add(ts), eDateState.DateTime);
            return true;
        }

        private static bool TryTime(Group gHour, Group gMinute, Group gSecond, out TimeSpan ts)
        {
            ts = TimeSpan.Zero;
            // Seconds default to 0 when their optional group did not match, e.g. "8:05" gives
            // 08:05:00.
            int nHour = ToInt(gHour), nMinute = ToInt(gMinute), nSecond = gSecond.Success ? ToInt(gSecond) : 0;
            // No lower bounds are needed because the patterns admit only digits. 24:00 and 12:60
            // both fail.
            if (nHour > 23 || nMinute > 59 || nSecond > 59)
                return false;
            ts = new TimeSpan(nHour, nMinute, nSecond);
            return true;
        }

        private static int ToInt(Group g)
        {
            // Callers pass only matched groups, whose text the [0-9] patterns limit to ASCII
            // digits, which NumberStyles.None accepts.
            return int.Parse(g.Value, NumberStyles.None, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The MYSQL_ formats come as quoted SQL literals, e.g. "'2024-01-31'". Every format gives
        /// "" when no date is set.
        /// </summary>
        public string ToString(eDateFormats fmt)
        {
            // Checked before the switch, so no pattern is ever applied to the default DateTime.
            if (m_eState == eDateState.Null)
                return "";

            switch (fmt)
            {
                case eDateFormats.DD_MM_YY:            return Format("dd.MM.yy");
                case eDateFormats.DD_MM_YYYY:          return Format("dd.MM.yyyy");
                case eDateFormats.DD_MM_YY_HH_MM:      return Format("dd.MM.yy HH:mm");
                case eDateFormats.DD_MM_YY_HH_MM_SS:   return Format("dd.MM.yy HH:mm:ss");
                case eDateFormats.DD_MM_YYYY_HH_MM:    return Format("dd.MM.yyyy HH:mm");
                case eDateFormats.DD_MM_YYYY_HH_MM_SS: return Format("dd.MM.yyyy HH:mm:ss");
                case eDateFormats.YYYYMMDD:            return Format("yyyyMMdd");
                // The single quotes make the text a SQL string literal.
                case eDateFormats.MYSQL_DATE:          return "'" + Format("yyyy-MM-dd") + "'";
                // HH pads to two digits, so a time of 8:05 gives '08:05:00'.
                case eDateFormats.MYSQL_TIME:          return "'" + Format("HH:mm:ss") + "'";
                case eDateFormats.MYSQL_DATETIME:      return "'" + Format("yyyy-MM-dd HH:mm:ss") + "'";
                case eDateFormats.YYYY_MM_DD_HH_MM_SS: return Format("yyyy-MM-dd HH:mm:ss");
                case eDateFormats.HH_MM_SS:            return Format("HH:mm:ss");
                case eDateFormats.YYYY_MM_DD:          return Format("yyyy-MM-dd");
                case eDateFormats.HH_MM:               return Format("HH:mm");
                // An unknown format yields empty text, just like a missing date.
                default:                               return "";
            }
        }

        /// <summary>
        /// Formats by state: date and time, date only, time only, or "" for no date.
        /// </summary>
        public override string ToString()
        {
            // Time-only values get a time pattern only, so 0001-01-01 is never printed by this
            // overload.
            switch (m_eState)
            {
                case eDateState.DateTime: return ToString(eDateFormats.DD_MM_YYYY_HH_MM_SS);
                case eDateState.DateOnly: return ToString(eDateFormats.DD_MM_YYYY);
                case eDateState.TimeOnly: return ToString(eDateFormats.HH_MM_SS);
                default:                  return "";
            }
        }

        private string Format(string sPattern)
        {
            // Invariant culture keeps ':' fixed. Under a culture with another time separator, ':'
            // in a custom pattern would print that separator instead.
            return m_dtValue.ToString(sPattern, CultureInfo.InvariantCulture);
        }
    }
}
