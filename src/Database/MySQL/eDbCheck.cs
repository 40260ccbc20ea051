/*
 * Outcomes of a database check; DatabaseOk is 0, the default value.
 */
namespace CALROREX.Database
{
    namespace MySQL
    {
        public enum eDbCheck : int
        {
            DatabaseOk = 0,
            NoDatabase,
            DefectRepairIt,
            DefectNotRepairable
        }
    }
}
