/*
 * Bit flags for column attributes that combine with |, using the MySQL field flag values; for
 * example NOT_NULL_FLAG | PRI_KEY_FLAG is 3.
 */
using System;

namespace CALROREX.Database
{
    namespace MySQL
    {
        [Flags]
        public enum eFieldAttr
        {
            NOT_NULL_FLAG = 1,
            PRI_KEY_FLAG = 2,
            UNIQUE_KEY_FLAG = 4,
            MULTIPLE_KEY_FLAG = 8,
            BLOB_FLAG = 16,
            BINARY_FLAG = 128,
            AUTO_INCREMENT_FLAG = 512,
            NUM_FLAG = 32768,
            PART_KEY_FLAG = 16384,
        };
    }
}
