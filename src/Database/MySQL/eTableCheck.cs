/*
 * Results of a table check; TableOk is 0, the default value.
 */
namespace CALROREX.Database
{
    namespace MySQL
    {
        public enum eTableCheck
        {
            TableOk = 0,
            NoTable,
            DefectRepairIt,
            DefectNotRepairable
        }
    }
}
