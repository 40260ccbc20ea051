/*
 * Caches table descriptions per database and table, built from SHOW TABLE STATUS and SHOW COLUMNS,
 * so each table's metadata is read only once until it is removed. Register answers hits from the
 * dictionary and fills misses while still holding the lock. Remove, RemoveTables and RemoveAll
 * drop entries, and the next Register reads them again. Every access to the dictionary is made
 * under a lock on it.
 */
using System;
using System.Collections.Generic;

namespace CALROREX.Database.MySQL
{
    /// <summary>
    /// Cache der Tabellen-Beschreibungen eines Servers, nach Datenbank und Tabelle (ohne Gross-/Kleinschreibung).
    /// </summary>
    internal class CTableCache : IDisposable
    {
        internal class CTableInfo
        {
            public string DatabaseName;
            public string TableName;
            public List<CMyField> Fields = new List<CMyField>();
            public bool SupportTransaction;
        }

        /// <summary>
        /// The key is "database.table", e.g. "calrorex_example.kunde", compared without regard to
        /// case.
        /// </summary>
        Dictionary<string, CTableInfo> m_Tables = new Dictionary<string, CTableInfo>(StringComparer.OrdinalIgnoreCase);

        static string Quote(string Name)
        {
            // Backticks inside the name are doubled, e.g. a`b becomes `a``b`.
            return "`" + Name.Replace("`", "``") + "`";
        }

        /// <summary>
        /// Gibt die Beschreibung der Tabelle zurueck und liest sie beim ersten Gebrauch (SHOW TABLE
        /// STATUS, SHOW COLUMNS); null, falls die Tabelle nicht existiert.
        /// </summary>
        public CTableInfo Register(CMyDatabase db, string TableName)
        {
            string sDatabase = db.DatabaseName;
            string sTable = MyDB.MakeTableName(TableName);
            string sKey = sDatabase + "." + sTable;

            // The lock is held during the queries, so concurrent registrations of the same table
            // wait instead of reading it twice.
            lock (m_Tables)
            {
                CTableInfo info;
                if (m_Tables.TryGetValue(sKey, out info))
                    return info;

                using (CMyRec rs = new CMyRec(db))
                {
                    // Scans the status rows of all tables until Name matches without regard to
                    // case; when none matches, nothing is cached, so the next call queries again.
                    bool bOk = rs.Select("SHOW TABLE STATUS") > 0;
                    while (bOk && string.Compare(rs.GetFieldText("Name"), sTable, true) != 0)
                        bOk = rs.MoveNext();
                    if (!bOk)
                        return null;

                    info = new CTableInfo() { DatabaseName = sDatabase, TableName = sTable };
                    // Only the InnoDB engine counts as transactional; every other engine gives
                    // false.
                    info.SupportTransaction = string.Compare(rs.GetFieldText("Engine"), "InnoDB", true) == 0;

                    // The same CMyRec is reused, which replaces the status result; the column
                    // query uses the table name as the server spelled it.
                    bOk = rs.Select("SHOW COLUMNS FROM " + Quote(rs.GetFieldText("Name"))) > 0;
                    while (bOk)
                    {
                        // Each column row is turned into a field by ParseFieldInfos from its Type,
                        // Null, Key and Extra text.
                        info.Fields.Add(new CMyField(MyDB.ParseFieldInfos(rs.GetFieldText("Field"), rs.GetFieldText("Type"),
                            rs.GetFieldText("Null"), rs.GetFieldText("Key"), rs.GetFieldText("Extra"))));
                        bOk = rs.MoveNext();
                    }
                }

                m_Tables[sKey] = info;
                return info;
            }
        }

        /// <summary>
        /// Entfernt die Tabelle in allen Datenbanken
        /// </summary>
        public bool Remove(string TableName)
        {
            string sTable = MyDB.MakeTableName(TableName);
            // Matches the table name alone, so entries for that table are removed in every
            // database.
            return RemoveWhere(info => string.Compare(info.TableName, sTable, true) == 0);
        }

        public bool RemoveTables(CMyDatabase db)
        {
            return RemoveWhere(info => string.Compare(info.DatabaseName, db.DatabaseName, true) == 0);
        }

        bool RemoveWhere(Predicate<CTableInfo> match)
        {
            lock (m_Tables)
            {
                // The keys are collected first because a Dictionary cannot be changed while it is
                // being enumerated.
                List<string> keys = new List<string>();
                foreach (KeyValuePair<string, CTableInfo> kv in m_Tables)
                {
                    if (match(kv.Value))
                        keys.Add(kv.Key);
                }
                keys.ForEach(k => m_Tables.Remove(k));
                // Returns true when at least one entry was removed.
                return keys.Count > 0;
            }
        }

        public void RemoveAll()
        {
            lock (m_Tables)
                m_Tables.Clear();
        }

        public void Dispose()
        {
            RemoveAll();
        }
    }
}
