/*
 * Says which parts a date value holds; Null is 0, the default value.
 */
using System;

namespace CALROREX.Standard
{
    namespace CALROREXDateTime
    {
        public enum eDateState : int
        {
            Null = 0,
            DateTime,
            DateOnly,
            TimeOnly
        }
    }
}
