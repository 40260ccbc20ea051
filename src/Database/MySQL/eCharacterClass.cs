/*
 * Lists the twelve POSIX character classes as values 0 to 11; the trailing ClassCount equals 12,
 * the number of classes.
 */
namespace CALROREX.Database
{
    namespace MySQL
    {
        public enum eCharacterClass : int
        {
            alnum,
            alpha, 
            blank,
            cntrl, 
            digit, 
            graph, 
            lower,
            print, 
            punct, 
            space, 
            upper,
            xdigit,
            /// <summary>
            /// Anzahl der Eintr„ge
            /// </summary>
            ClassCount
        }
    }
}
