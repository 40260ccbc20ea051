/*
 * Table engine kinds with Unknown at 0, so MyISAM is 1 here but 0 in eEngineTypes, and Memory and
 * Merge come in swapped order.
 */
using System;

namespace CALROREX.Database
{
    namespace MySQL
    {
        public enum eTableTypes : int
        {
            Unknown = 0,
            MyISAM,
            InnoDB,
            Bdb,
            Memory,
            Merge,
            Example,
            Federated,
            Archive,
            Csv,
            Blackhole
        }
    }
}
