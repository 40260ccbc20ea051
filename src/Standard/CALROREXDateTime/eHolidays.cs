/*
 * None is 0, so the default value means no holiday; the others run from 1 (Neujahr) to 14
 * (Winterzeit) in declaration order.
 */
namespace CALROREX.Standard
{
    namespace CALROREXDateTime
    {
        public enum eHolidays
        {
	        None		=	0,
	        Neujahr		=	1,
        	Berchtoldstag,
	        Karfreitag,
        	Ostern,
	        Ostermontag,
	        Auffahrt,
	        Pfingsten,
        	Pfingstmontag,
	        Fronleichnam,
	        ErstAugust,
	        Weihnachten,
	        Stefanstag,
	        Sommerzeit,
	        Winterzeit
        }
    }
}
