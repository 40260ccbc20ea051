using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CALROREX.Database.MySQL;
using utilUIDotNet.Util;

namespace CALROREX.Database.DBDefs
{
    /// <summary>
    /// Liest eine RDD-Datei (DBS\DAT\&lt;Kurzzeichen&gt;_SQL.rdd) mit dem Schema einer Datenbank.
    /// Aufbau: eine Zeile, die mit '[' beginnt, eroeffnet die naechste Revision (die erste ist
    /// Revision 1, GetRevision zaehlt ab 0); Zeilen mit '#' sind Kommentare. Jede Revision enthaelt
    /// das ganze Schema ihrer Version als Statements, die mit ';' am Zeilenende enden, z.B.
    /// <code>
    /// CREATE TABLE `name` (
    ///     `FELD` varchar(40) NOT NULL default '',
    ///     PRIMARY KEY (`FELD`)
    /// ) ENGINE=MyISAM;
    /// </code>
    /// Die Statements bleiben so, wie sie in der Datei stehen (Zeilenumbrueche und Einrueckung),
    /// weil CMySQLDatabase sie an ';' trennt und die Einrueckung selbst entfernt. Ein ';' innerhalb
    /// eines Statements ist darum nicht erlaubt.
    /// </summary>
    public class CRDDFile
    {
        private string              m_sFileName     = "";
        private List<CRevision>     m_Revisions     = new List<CRevision>();

        public string FileName
        {
            get { return m_sFileName; }
        }

        public int RevisionCount
        {
            get { return m_Revisions.Count; }
        }

        /// <summary>
        /// Laedt die Datei; false, wenn sie fehlt, nicht lesbar ist oder keine Revision enthaelt.
        /// Mit bShowErrorMessage wird der Fehler zusaetzlich angezeigt.
        /// </summary>
        public bool LoadFile(string FileName, bool bShowErrorMessage)
        {
            m_sFileName = FileName ?? "";
            m_Revisions.Clear();

            string sError = null;
            if (string.IsNullOrEmpty(FileName) || !File.Exists(FileName))
            {
                sError = string.Format("Die RDD-Datei '{0}' existiert nicht.", FileName);
            }
            else
            {
                try
                {
                    Parse(File.ReadAllLines(FileName, Encoding.Default));
                    if (m_Revisions.Count == 0)
                        sError = string.Format("Die RDD-Datei '{0}' enthaelt keine Revision.", FileName);
                }
                catch (Exception ex)
                {
                    if (!(ex is IOException) && !(ex is UnauthorizedAccessException) && !(ex is NotSupportedException))
                        throw;
                    sError = string.Format("Die RDD-Datei '{0}' konnte nicht gelesen werden:\n{1}", FileName, ex.Message);
                }
            }

            if (sError == null)
                return true;

            m_Revisions.Clear();
            if (bShowErrorMessage)
                MessageControl.ShowError(sError, "RDD-Datei");
            return false;
        }

        /// <summary>
        /// Liefert null, wenn die Revision (ab 0 gezaehlt) nicht existiert.
        /// </summary>
        public CRevision GetRevision(int Revision)
        {
            if (Revision < 0 || Revision >= m_Revisions.Count)
                return null;

            return m_Revisions[Revision];
        }

        /// <summary>
        /// CREATE DATABASE, USE und alle Statements der Revision, jedes mit ';' abgeschlossen.
        /// "" wenn die Revision fehlt.
        /// </summary>
        public string GetSQLCreateStatement(string DatabaseName, int Revision)
        {
            CRevision rev = GetRevision(Revision);
            if (rev == null || DatabaseName == null)
                return "";

            DatabaseName = DatabaseName.Trim(new char[] { ' ', '`' });
            if (DatabaseName.Length == 0)
                return "";

            StringBuilder sql = new StringBuilder();
            sql.AppendFormat("CREATE DATABASE `{0}`;\n", DatabaseName);
            sql.AppendFormat("USE `{0}`;\n", DatabaseName);
            foreach (string statement in rev.Statements)
                sql.Append(statement).Append('\n');

            return sql.ToString();
        }

        /// <summary>
        /// Das CREATE TABLE-Statement der Tabelle in der Revision, "" wenn es fehlt. Der Name wird
        /// ohne Beachtung der Gross-/Kleinschreibung verglichen.
        /// </summary>
        public string GetSQLCreateTableStatement(string TableName, int Revision)
        {
            CRevision rev = GetRevision(Revision);
            if (rev == null || TableName == null)
                return "";

            TableName = TableName.Trim(new char[] { ' ', '`' });
            foreach (CTable table in rev.Tables)
            {
                if (string.Compare(table.Name, TableName, StringComparison.OrdinalIgnoreCase) == 0)
                    return table.Statement;
            }

            return "";
        }

        private void Parse(string[] Lines)
        {
            CRevision       rev         = null;
            StringBuilder   statement   = new StringBuilder();

            foreach (string line in Lines)
            {
                string trimmed = line.Trim();

                if (trimmed.StartsWith("["))
                {
                    AddStatement(rev, statement);
                    rev = new CRevision();
                    m_Revisions.Add(rev);
                    continue;
                }

                // Kommentare und Text vor der ersten Revision
                if (trimmed.StartsWith("#") || rev == null)
                    continue;

                // Leerzeilen zwischen den Statements
                if (trimmed.Length == 0 && statement.Length == 0)
                    continue;

                if (statement.Length > 0)
                    statement.Append('\n');
                statement.Append(line.TrimEnd());

                if (trimmed.EndsWith(";"))
                    AddStatement(rev, statement);
            }

            AddStatement(rev, statement);
        }

        /// <summary>
        /// Uebernimmt das gesammelte Statement in die Revision und leert den Puffer. Einem
        /// Statement ohne ';' am Ende einer Revision wird es angehaengt.
        /// </summary>
        private static void AddStatement(CRevision rev, StringBuilder statement)
        {
            string text = statement.ToString().Trim('\n');
            statement.Length = 0;

            if (rev == null || text.Trim().Length == 0)
                return;

            if (!text.EndsWith(";"))
                text += ";";

            rev.Statements.Add(text);

            if (text.TrimStart().StartsWith("CREATE TABLE ", StringComparison.OrdinalIgnoreCase))
                rev.Tables.Add(ParseTable(text));
        }

        /// <summary>
        /// Liest Name und Spalten aus einem CREATE TABLE-Statement. Spalten sind die Zeilen, die
        /// (nach der Einrueckung) mit einem Backtick beginnen; PRIMARY KEY usw. zaehlen nicht.
        /// </summary>
        private static CTable ParseTable(string statement)
        {
            string text = statement.TrimStart();
            text = text.Substring(13);     // "CREATE TABLE "
            int bracket = text.IndexOf('(');
            if (bracket >= 0)
                text = text.Substring(0, bracket);
            string tableName = text.Trim(new char[] { ' ', '\t', '\r', '\n', '`' });

            List<CField> fields = new List<CField>();
            string[] lines = statement.Split('\n');
            for (int i = 1; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (!line.StartsWith("`"))
                    continue;

                int end = line.IndexOf('`', 1);
                if (end < 0)
                    continue;

                string fieldName = line.Substring(1, end - 1);
                string fieldType = GetTypeWord(line.Substring(end + 1).TrimStart());

                MYSQL_FIELD info = MyDB.ParseFieldInfos(fieldName, fieldType, "", "", "");
                fields.Add(new CField(fieldName, info.Type, (int)info.Size));
            }

            return new CTable(tableName, statement, fields);
        }

        /// <summary>
        /// Der Typ einer Spalte mit seiner Klammer, z.B. "varchar(40)" aus "varchar(40) NOT NULL,"
        /// oder "decimal(10,2)". Kommas und Leerzeichen in der Klammer (auch in Quotes) gehoeren dazu.
        /// </summary>
        private static string GetTypeWord(string text)
        {
            int     depth   = 0;
            char    quote   = '\0';
            int     i       = 0;

            for (; i < text.Length; i++)
            {
                char c = text[i];
                if (quote != '\0')
                {
                    if (c == quote)
                        quote = '\0';
                    continue;
                }

                if (c == '\'' || c == '"')
                    quote = c;
                else if (c == '(')
                    depth++;
                else if (c == ')')
                {
                    if (depth == 0)
                        break;
                    depth--;
                }
                else if (depth == 0 && (c == ',' || char.IsWhiteSpace(c)))
                    break;
            }

            return text.Substring(0, i);
        }
    }
}
