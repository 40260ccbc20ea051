using System;
using System.Collections.Generic;
using System.Globalization;

namespace CALROREX.Database.MySQL
{
    /// <summary>
    /// Schluessel aus Feld/Wert-Paaren in der Reihenfolge des Zufuegens; CreateClause macht
    /// daraus eine WHERE-Klausel mit escapten Werten.
    /// </summary>
    public class CMyKey
    {
        protected List<KeyValuePair<string, object>> m_Fields = new List<KeyValuePair<string, object>>();

        public int Count { get { return m_Fields.Count; } }

        public void Add(string FieldName, object Value)
        {
            m_Fields.Add(new KeyValuePair<string, object>(MyDB.MakeFieldName(FieldName), Value));
        }

        public void Clear()
        {
            m_Fields.Clear();
        }

        /// <summary>
        /// z.B. `adr`.`NAME` = 'Meier' AND `adr`.`ORT` = 'Bern'
        /// </summary>
        public string CreateClause(CMyRec rec)
        {
            List<string> parts = new List<string>();
            foreach (KeyValuePair<string, object> kv in m_Fields)
            {
                string sValue = Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                parts.Add(string.Format("`{0}`.`{1}` = '{2}'", rec.TableName, kv.Key, MyDB.MakeEscapeString(sValue)));
            }
            return string.Join(" AND ", parts);
        }
    }
}
