/*
 * Keeps settings as rows keyed by user, section and entry in one database table, and reads and
 * writes them through CMyRec. Without a cache, each ReadString runs its own query. After
 * CacheAllData, reads are answered from an in-memory dictionary instead. WriteString updates the
 * existing row or inserts a new one, and refreshes the dictionary when it exists. Each instance is
 * bound to one user, where "" selects the global rows.
 */
using System;
using System.Collections.Generic;

namespace CALROREX.Database.MySQL
{
    /// <summary>
    /// INI-Einstellungen in einer Tabelle mit den Feldern USERNAME, SECTION, ENTRY und VALUE.
    /// Ohne Benutzer sind es die globalen Eintraege (USERNAME leer).
    /// </summary>
    public class CMyINITable : IDisposable
    {
        protected CMyDatabase m_db;
        protected string m_sTableName;
        protected string m_sUser;
        /// <summary>
        /// Stays null until CacheAllData runs; once set, ReadString no longer queries the table, so
        /// rows changed by other writers after loading are not seen.
        /// </summary>
        protected Dictionary<string, string> m_Cache;

        public CMyINITable(CMyDatabase db, string TableName)
            : this(db, TableName, "")
        {
        }

        public CMyINITable(CMyDatabase db, string TableName, string User)
        {
            m_db = db;
            m_sTableName = TableName;
            // A null user becomes "", so the USERNAME key value is never null.
            m_sUser = User ?? "";
        }

        public void Dispose()
        {
            m_Cache = null;
            m_db = null;
        }

        static string CacheKey(string Section, string Entry)
        {
            // Joins section and entry with a newline and upper-cases the result, e.g. ("Main",
            // "Port") becomes "MAIN\nPORT", so cache lookups ignore case.
            return (Section + "\n" + Entry).ToUpperInvariant();
        }

        protected CMyKey MakeKey(string Section, string Entry)
        {
            CMyKey key = new CMyKey();
            key.Add("USERNAME", m_sUser);
            key.Add("SECTION", Section);
            key.Add("ENTRY", Entry);
            return key;
        }

        /// <summary>
        /// Liest alle Eintraege; danach kommen die Werte aus dem Speicher.
        /// </summary>
        public void CacheAllData()
        {
            // The rows are collected in a local dictionary that is assigned only at the end, so an
            // exception while reading leaves the previous cache state unchanged.
            Dictionary<string, string> cache = new Dictionary<string, string>();
            using (CMyRec rec = new CMyRec(m_db, m_sTableName))
            {
                CMyKey key = new CMyKey();
                key.Add("USERNAME", m_sUser);
                // Only USERNAME is in the key, so all rows of this user are loaded; if a
                // section/entry pair appears twice, the last row read wins.
                bool bOk = rec.Select(key) > 0;
                while (bOk)
                {
                    cache[CacheKey(rec.GetFieldText("SECTION"), rec.GetFieldText("ENTRY"))] = rec.GetFieldText("VALUE");
                    bOk = rec.MoveNext();
                }
            }
            m_Cache = cache;
        }

        public string ReadString(string Section, string Entry, string Default)
        {
            if (m_Cache != null)
            {
                string sValue;
                // With the cache active, a missing entry returns Default without querying the
                // table.
                return m_Cache.TryGetValue(CacheKey(Section, Entry), out sValue) ? sValue : Default;
            }

            using (CMyRec rec = new CMyRec(m_db, m_sTableName))
            {
                if (rec.Select(MakeKey(Section, Entry)) > 0)
                    return rec.GetFieldText("VALUE");
            }
            return Default;
        }

        public void WriteString(string Section, string Entry, string Value)
        {
            using (CMyRec rec = new CMyRec(m_db, m_sTableName))
            {
                CMyKey key = MakeKey(Section, Entry);
                // The Select result decides between update and insert; an insert must also set the
                // three key fields, because they identify the row.
                bool bExists = rec.Select(key) > 0;
                if (bExists)
                {
                    rec.ModifyStart(key);
                }
                else
                {
                    rec.AppendStart();
                    rec.SetFieldText("USERNAME", m_sUser);
                    rec.SetFieldText("SECTION", Section);
                    rec.SetFieldText("ENTRY", Entry);
                }
                rec.SetFieldText("VALUE", Value);
                if (bExists)
                    rec.ModifyEnd();
                else
                    rec.AppendEnd();
            }

            // A write only updates an existing cache and never creates one.
            if (m_Cache != null)
                m_Cache[CacheKey(Section, Entry)] = Value;
        }

        public void WriteInt32(string Section, string Entry, int Value)
        {
            // The integer is stored as its decimal text.
            WriteString(Section, Entry, Value.ToString());
        }
    }
}
