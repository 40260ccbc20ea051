using CALROREX.Database.DBDefs;

namespace CALROREX.Database.MySQL
{
    /// <summary>
    /// Beschreibung eines Feldes: Name, Groesse, Typ und Attribute, aus einem Resultat oder aus
    /// einer Spaltenliste (MyDB.ParseFieldInfos).
    /// </summary>
    public class MYSQL_FIELD
    {
        public string Name;
        public uint Size;
        public eSQLType Type;
        public eFieldAttr Flags;
    }
}
