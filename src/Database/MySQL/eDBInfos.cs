/*
 * Selects one of four kinds of database information, numbered 0 to 3.
 */
namespace CALROREX.Database
{
    namespace MySQL
    {
        public enum eDBInfos : int
        {
            StatusInformation = 0,
            ServerVersion,
            ClientVersion,
            HostInformation
        }
    }
}
