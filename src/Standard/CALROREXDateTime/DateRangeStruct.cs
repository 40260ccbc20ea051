/*
 * Pairs a start and an end CDateTime to hold one date range.
 */
namespace CALROREX.Standard
{
    namespace CALROREXDateTime
    {
        public struct DateRangeStruct
        {
            public CDateTime startDate;
            public CDateTime endDate;
        }
    }
}
