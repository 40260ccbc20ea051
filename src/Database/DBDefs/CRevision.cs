using System.Collections.Generic;

namespace CALROREX.Database.DBDefs
{
    /// <summary>
    /// Eine Revision der RDD-Datei: das vollstaendige Schema dieser Version, als Liste der
    /// Statements und der daraus gelesenen Tabellen.
    /// </summary>
    public class CRevision
    {
        private List<string>    m_Statements    = new List<string>();
        private List<CTable>    m_Tables        = new List<CTable>();

        internal CRevision()
        {
        }

        public int TableCount
        {
            get { return m_Tables.Count; }
        }

        /// <summary>
        /// Liefert null, wenn der Index ausserhalb liegt.
        /// </summary>
        public CTable GetTable(int TableIndex)
        {
            if (TableIndex < 0 || TableIndex >= m_Tables.Count)
                return null;

            return m_Tables[TableIndex];
        }

        /// <summary>
        /// Alle Statements der Revision in der Reihenfolge der Datei, jedes mit ';' am Ende.
        /// </summary>
        internal List<string> Statements
        {
            get { return m_Statements; }
        }

        internal List<CTable> Tables
        {
            get { return m_Tables; }
        }
    }
}
