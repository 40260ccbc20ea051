using CALROREX.Database.DBDefs;

namespace CALROREX.Database.MySQL
{
    /// <summary>
    /// Ein Datenbank-Feld: Name, Typ, Laenge und die Attribute aus den Feld-Flags.
    /// </summary>
    public class CMyField
    {
        protected MYSQL_FIELD m_field;

        public CMyField(MYSQL_FIELD field)
        {
            m_field = field;
        }

        public string Name { get { return m_field.Name; } }
        public eSQLType Type { get { return m_field.Type; } }
        public int Length { get { return (int)m_field.Size; } }
        public bool PrimaryKey { get { return (m_field.Flags & eFieldAttr.PRI_KEY_FLAG) != 0; } }
        public bool AutoNumber { get { return (m_field.Flags & eFieldAttr.AUTO_INCREMENT_FLAG) != 0; } }
        public bool NotNull { get { return (m_field.Flags & eFieldAttr.NOT_NULL_FLAG) != 0; } }

        /// <summary>
        /// Typ und Laenge, z.B. "String(40)"
        /// </summary>
        public string GetFieldTypeString()
        {
            return string.Format("{0}({1})", Type, Length);
        }
    }
}
