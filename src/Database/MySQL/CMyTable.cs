/*
 * Holds one table's column list and engine flag, taken from the server's shared table cache when
 * the object is constructed; name lookups pass through MakeFieldName and compare without regard to
 * case.
 */
using System.Collections.Generic;

namespace CALROREX.Database.MySQL
{
    /// <summary>
    /// Tabellen-Information (Felder, Transaktionsfaehigkeit) aus dem Tabellen-Cache des Servers.
    /// Eine fehlende Tabelle hat keine Felder.
    /// </summary>
    public class CMyTable
    {
        protected List<CMyField> m_Fields = new List<CMyField>();
        protected bool m_bSupportTransaction;

        public CMyTable(CMyDatabase db, string TableName)
        {
            // A null result means the table does not exist, which leaves an empty field list and
            // SupportTransaction false.
            CTableCache.CTableInfo info = db.Server.TABLE_CACHE.Register(db, TableName);
            if (info != null)
            {
                // The cache's own list instance is kept here, so it is shared with every other
                // CMyTable for the same table.
                m_Fields = info.Fields;
                m_bSupportTransaction = info.SupportTransaction;
            }
        }

        public int FieldCount { get { return m_Fields.Count; } }

        public bool SupportTransaction { get { return m_bSupportTransaction; } }

        public CMyField GetField(int FieldIndex)
        {
            // The index is not checked; an out-of-range index makes the List indexer throw.
            return m_Fields[FieldIndex];
        }

        public CMyField GetField(string FieldName)
        {
            int nIndex = GetFieldIndex(FieldName);
            return (nIndex == -1) ? null : m_Fields[nIndex];
        }

        public int GetFieldIndex(string FieldName)
        {
            // Returns -1 when no field matches.
            return m_Fields.FindIndex(f => string.Compare(f.Name, MyDB.MakeFieldName(FieldName), true) == 0);
        }

        public bool ExistField(string FieldName)
        {
            return GetFieldIndex(FieldName) != -1;
        }
    }
}
