/*
 * Names preset date ranges as byte values 1 to 9, so no option is 0.
 */
using System;

namespace CALROREX.Standard
{
    namespace CALROREXDateTime
    {
        /// <summary>
        /// The values are plain numbers, not single bits: WeekForTwo (3) has the bits of Week and
        /// WeekLast, so compare with ==.
        /// </summary>
        [Flags]
        public enum DateRangeOptions : byte
        {
            Week                    = 0x01,
            WeekLast                = 0x02,
            WeekForTwo              = 0x03,
            WeekForThree            = 0x04,
            Month                   = 0x05,
            Quarter                 = 0x06,
            Year                    = 0x07,
            YearLast                = 0x08,
            YearForTwo              = 0x09
        }

    }
}
