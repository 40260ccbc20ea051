/*
 * Selects a date/time text layout by name, numbered 0 (DD_MM_YY) to 13 (HH_MM); the MYSQL entries
 * cover date, time and datetime separately.
 */
namespace CALROREX.Standard
{
    namespace CALROREXDateTime
    {
        public enum eDateFormats : int
        {
            DD_MM_YY = 0,
            DD_MM_YYYY,
            DD_MM_YY_HH_MM,
            DD_MM_YY_HH_MM_SS,
            DD_MM_YYYY_HH_MM,
            DD_MM_YYYY_HH_MM_SS,
            YYYYMMDD,
            MYSQL_DATE,
            MYSQL_TIME,
            MYSQL_DATETIME,
            YYYY_MM_DD_HH_MM_SS,
            HH_MM_SS,
            YYYY_MM_DD,
            HH_MM
        }
    }
}
