namespace CALROREX.Database.DBDefs
{
    /// <summary>
    /// Eine Spalte einer Tabelle aus der RDD-Datei. Typ und Groesse kommen aus
    /// MyDB.ParseFieldInfos, damit sie den Werten aus SHOW COLUMNS entsprechen.
    /// </summary>
    public class CField
    {
        private string      m_sName;
        private eSQLType    m_eType;
        private int         m_nSize;

        internal CField(string Name, eSQLType Type, int Size)
        {
            m_sName = Name;
            m_eType = Type;
            m_nSize = Size;
        }

        public string Name
        {
            get { return m_sName; }
        }

        public eSQLType Type
        {
            get { return m_eType; }
        }

        public int Size
        {
            get { return m_nSize; }
        }
    }
}
