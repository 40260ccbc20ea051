/*
 * Lists ten MySQL storage engines numbered from 0, so the default value is MyISAM.
 */
namespace CALROREX.Database
{
    namespace MySQL
    {
        public enum eEngineTypes : int
        {
            MyISAM = 0,
            InnoDB,
            MERGE,
            MEMORY,
            BDB,
            EXAMPLE,
            FEDERATED,
            ARCHIVE,
            CSV,
            BLACKHOLE
        }
    }
}
