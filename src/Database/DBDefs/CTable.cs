using System;
using System.Collections.Generic;

namespace CALROREX.Database.DBDefs
{
    /// <summary>
    /// Eine Tabelle einer Revision der RDD-Datei mit ihren Spalten und dem CREATE TABLE-Statement,
    /// so wie es in der Datei steht.
    /// </summary>
    public class CTable
    {
        private string          m_sName;
        private string          m_sStatement;
        private List<CField>    m_Fields;

        internal CTable(string Name, string Statement, List<CField> Fields)
        {
            m_sName         = Name;
            m_sStatement    = Statement;
            m_Fields        = Fields;
        }

        public string Name
        {
            get { return m_sName; }
        }

        public int FieldCount
        {
            get { return m_Fields.Count; }
        }

        /// <summary>
        /// Liefert null, wenn der Index ausserhalb liegt.
        /// </summary>
        public CField GetField(int FieldIndex)
        {
            if (FieldIndex < 0 || FieldIndex >= m_Fields.Count)
                return null;

            return m_Fields[FieldIndex];
        }

        /// <summary>
        /// Index des Feldes (Gross-/Kleinschreibung egal, Backticks und Leerzeichen aussen werden
        /// ignoriert), -1 wenn es fehlt.
        /// </summary>
        public int FindField(string FieldName)
        {
            if (FieldName == null)
                return -1;

            FieldName = FieldName.Trim(new char[] { ' ', '`' });
            for (int i = 0; i < m_Fields.Count; i++)
            {
                if (string.Compare(m_Fields[i].Name, FieldName, StringComparison.OrdinalIgnoreCase) == 0)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Das CREATE TABLE-Statement wie in der Datei, mit dem abschliessenden ';'.
        /// </summary>
        internal string Statement
        {
            get { return m_sStatement; }
        }
    }
}
