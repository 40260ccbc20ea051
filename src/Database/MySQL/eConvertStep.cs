/*
 * Names four conversion stages, BeforeStart (0) through BeforeRemove (3), in declaration order.
 */
namespace CALROREX.Database
{
    namespace MySQL
    {
        public enum eConvertStep : int
        {
            BeforeStart = 0,
            AfterCreate,
            AfterCopy,
            BeforeRemove,
        }
    }
}
