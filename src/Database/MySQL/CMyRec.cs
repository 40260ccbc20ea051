/*
 * Wraps one MySQL connection and one result set so callers can run queries against a single table,
 * walk the returned rows with a cursor and read columns as typed values. Writes are collected
 * rather than sent one by one: ModifyStart or AppendStart fix the target, the SetField methods
 * store ready-to-use SQL fragments in m_SETDataList, and ModifyEnd or AppendEnd turn that list
 * into a single UPDATE, DELETE or INSERT. The result, the row cursor, the pending list, the WHERE
 * clause and the modify state all live in fields of the same object, and every Select, Close or
 * cursor move clears the pending list and the WHERE clause. Large results are read forward-only
 * over a second connection that exists only while such a result is open. Helper queries such as
 * ExistRecord, CountSQL and GetMaxValue run on a temporary CMyRec so the caller's current result
 * stays untouched.
 */
namespace CALROREX.Database.MySQL {
    using System;
    using System.IO;
    using System.Text;
    using System.Collections;
    using System.Collections.Generic;
    using CALROREX.Database.MySQL;

using CALROREX.Standard.CALROREXDateTime;
using CALROREX.Database.DBDefs;
    using System.Data;
    using System.Globalization;
    ///<summary>Klasse die sämtliche Funktionen für das Lesen/Schreiben und Ändern von Records/Feldern enthält.
    ///</summary> 
    ///<remarks>Die Klasse enhält Funktionen zum Executieren von SQL. Die Ergebnisse/Daten der SQL-Statements werden zurückgegeben. 
    ///Desweiteren ist diese Klasse verantwortlich, dass bei ändern (MODIFY_START/END) und hinzufügen (APPEND_START/END) 
    ///von Records die automatischen Felder berücksichtigt werden;</remarks>
    public class CMyRec : IList, IDisposable {
        
        #region Private Member
        /// <summary>
        /// Object handed out by the SyncRoot property; the class itself never locks on it.
        /// </summary>
        protected object m_SyncRoot = new object();
        /// <summary>
        /// Text of the last statement as reported by the database after SetSQLCommand, or the
        /// marker "ListFields"; it appears in exception messages and in the dump header and is
        /// reset to "" whenever the result is freed.
        /// </summary>
        protected string m_sql = "";
        /// <summary>
        /// Info text the database returned for the last statement; ModifyEnd reads its first number
        /// to get the row count of an UPDATE, because AffectedRows is not used there.
        /// </summary>
        protected string m_sQueryInfo = "";
        #endregion
        
        #region Protected Datafelder
        /// <summary>
        /// m_db is the connection given by the caller and stays the default for all work; it is
        /// disposed by this object only when CloseConnectionOnExit is set. m_db_use is non-null
        /// only while a large result is open, and FreeRecordSet disposes it again.
        /// </summary>
        protected CMyDatabase m_db;
        protected CMyDatabase m_db_use;		// enthaelt aktuelle verwendeten Database, normalerweise = m_db

        /// <summary>
        /// Resultat-Struktue
        /// </summary>
        internal mysql_result m_result;

        /// <summary>
        /// Decides whether Dispose also disposes m_db; when false the caller keeps ownership of the
        /// connection.
        /// </summary>
        protected bool m_bCloseConnectionOnExit;
        /// <summary>
        /// Index of the current row, -1 when no row is selected. For normal results it is the row
        /// passed to MoveTo; for large results it counts rows already fetched, because those cannot
        /// be addressed directly.
        /// </summary>
        protected long m_CurRowIndex = -1;

        /// <summary>
        /// Starts empty; every later value goes through the TableName setter and therefore through
        /// MyDB.MakeTableName.
        /// </summary>
        protected string m_TableName = "";

        /// <summary>
        /// Query time taken from the database after each statement; the dump divides it by 1000 and
        /// prints it under the label seconds, and FreeRecordSet and ListFields set it to 0.
        /// </summary>
        protected int m_time;

        /// <summary>
        /// Condition that ModifyEnd puts into its UPDATE or DELETE. ModifyStart sets it, and
        /// ClearFieldCache empties it, so a Select, Close or cursor move between ModifyStart and
        /// ModifyEnd makes ModifyEnd fail.
        /// </summary>
        protected string m_WHEREClause = "";
        /// <summary>
        /// Holds the count from the last operation: rows of a SELECT, rows deleted or inserted, the
        /// first number of the UPDATE info text, or the field count after ListFields.
        /// </summary>
        protected long m_nAffectedRows;
        /// <summary>
        /// Pending SET values in the order they were set; created on first use and set back to
        /// null, not only emptied, whenever the field cache is cleared.
        /// </summary>
        protected List<FIELD_DATA> m_SETDataList;

        /// <summary>
        /// When false, SetAutoFields adds nothing, so revision counter, time stamps and user fields
        /// are left as the caller set them.
        /// </summary>
        protected bool m_bAutoFieldsUpdateEnabled = true;

        /// <summary>
        /// Tracks where a write sequence stands; see eModifyStates for the allowed transitions.
        /// </summary>
        protected eModifyStates m_nModifyStatus = eModifyStates.None;
        #endregion
        
        #region Public Properties
        /// <summary>
        /// Returns the second connection while a large result is open, so queries, error text and
        /// database name follow the connection that produced the result; otherwise the caller's
        /// connection.
        /// </summary>
        protected CMyDatabase db {
            get {
                if(this.m_db_use != null) {
                    return this.m_db_use;
                }
                return this.m_db;
            }
        }

        /// <summary>
        /// Case-insensitive prefix test that treats a null on either side as no match instead of
        /// throwing.
        /// </summary>
        protected bool StartsWith(String str1, String str2) {
            if( (str1 == null) || (str2 == null) ) return false;
            if(str1.Length < str2.Length) return false;
            
            return str1.StartsWith(str2, StringComparison.OrdinalIgnoreCase);
        }

        // ergibt für akutellen MySQL-Query das Resultat der Update-Anweisung
        protected long ParseUpdateResult(String Text, int nIndex) {
            // Returns the nIndex-th run of decimal digits in Text as a number, counting from 0, or
            // 0 when Text is empty or has fewer runs. With "Rows matched: 3  Changed: 2  Warnings:
            // 0" and nIndex 1, the run "3" is skipped and counted, the next run "2" is cut out and
            // converted, giving 2.
            if(String.IsNullOrEmpty(Text)) return 0;
          
            int i = 0;
            
            int iTextLength = Text.Length;
            for(int x=0; x < iTextLength; x++) {
                char c = Text[x];
                if(char.IsDigit(c)) {
                    if(i != nIndex) {
                        while((x < iTextLength) && char.IsDigit(Text[x])) x++;
                        i++;
                    }
                    else {
                        // The run starts at x; j moves to the first non-digit so Substring takes
                        // exactly the digits, and a run reaching the end of the text is taken up
                        // to its last character.
                        int j = x + 1;
                        while(j < Text.Length) {
                            c = Text[j];
                            if(!char.IsDigit(c)) break;
                            j++;
                        }
                        Text = Text.Substring(x, j-x);
                        return Convert.ToInt64(Text);
                    }
                }
            }
            
            return 0;
        }

        /// <summary>
        /// Turns a partial statement into a full SELECT on the current table. Null or blank input
        /// yields a select of all rows; a complete SELECT is returned unchanged; a text already
        /// starting with WHERE, ORDER BY, GROUP BY, HAVING or LIMIT is appended as is; anything
        /// else is taken as a condition. With table T and input "ID = 5" the result is SELECT `T`.*
        /// FROM `T` followed by a line break and WHERE (ID = 5).
        /// </summary>
        public String PrepareSelect(String sql) {
            if(sql == null) sql = "";
            else sql = sql.Trim();

            if((sql == null) || (sql.Length == 0)) {
                sql = String.Format("SELECT `{0}`.* FROM `{0}`", this.TableName);
                return sql;
            }

            // A complete query needs no table name, so it passes before the table-name check
            // below.
            if(m_db.IsSelectQuery(sql)) return sql;

            // The parentheses keep an OR inside the caller's condition grouped as a single
            // expression.
            if( !StartsWith(sql, "WHERE") && !StartsWith(sql, "ORDER BY") && !StartsWith(sql, "GROUP BY") && !StartsWith(sql, "HAVING") && !StartsWith(sql, "LIMIT")) sql = "WHERE (" + sql + ")";

            if(String.IsNullOrEmpty(this.TableName)) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.TableName", "Der Tabellen-Name darf nicht leer sein");

            sql = String.Format("SELECT `{0}`.* FROM `{0}` \r\n {1}", this.TableName, sql);

            return sql;
        }
        
        /// <summary>
        /// Runs a query and fills m_result, the statistics fields and the cursor. The previous
        /// result is freed first, which also drops any pending SET values and WHERE clause. On
        /// success the cursor stands on the first row; the return value is the row count, forced to
        /// 0 when no first row could be reached. A negative count from the database raises an
        /// exception instead of being returned.
        /// </summary>
        protected long SetSQLCommand(String sql, Boolean bShowErrorMessage, Boolean bLargeResult) {
            if(this.m_db == null || (this.m_db.Open() == false && this.m_db.Connected == false)) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "m_db.Open() || m_db..Connected", "Die Datenbank muss geöffnet oder connected sein");
            if(!this.IsValid) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.IsValid", "CMyRec muss gültig sein");
            if(String.IsNullOrEmpty(sql)) throw new CMySQLException(CMySQLException.eError.ParameterInvalid, "sql", "Die Query darf nicht leer sein");               

            // Must run before a large result opens its own connection, because freeing a large
            // result disposes m_db_use.
            Close();
            
            // A large result is streamed over a second connection to the same server and database,
            // so the caller's connection stays free for other statements while rows are still
            // being fetched.
            if(bLargeResult == true) {
                this.m_db_use = new CMyDatabase(this.m_db.Server, this.m_db.DatabaseName);
                if(this.m_db_use.Open() == false) { this.m_db_use.Dispose(); this.m_db_use = null; throw new CMySQLException(CMySQLException.eError.MemberNotValid, "m_db.Open()", "Die Datenbank muss geöffnet sein"); }
            }
            
            m_result = new mysql_result(this.db.Connection);
            this.db.ExecuteQuery(sql, ref m_result, bLargeResult);
            
            m_sql			= this.db.LastSQLCommand;
            m_nAffectedRows	= this.db.AffectedRows;
            m_time			= this.db.QueryTime;
            m_sQueryInfo	= this.db.QueryInfo;
            
            // For a normal result with zero rows MoveFirst is not called at all. For a large
            // result the row count may not be known yet, so MoveFirst fetches the first row and
            // the count drops to 0 only when that fetch fails.
            if(m_nAffectedRows >= 0) {
                if((m_nAffectedRows == 0 && bLargeResult == false) || MoveFirst() == false) m_nAffectedRows = 0;

                return m_nAffectedRows;
            }
            
            throw new CMySQLException(CMySQLException.eError.ResultUnexpected, String.Format("CMyRec.SetSQLCommand ({0}) liefert {1} zurück", this.m_sql, this.m_nAffectedRows));
        }

        /// <summary>
        /// Replaces the current result with the column list of the table instead of data rows and
        /// returns the number of columns; LastSQLCommand reads "ListFields" afterwards.
        /// </summary>
        public int ListFields() {
            Close();
            if(this.db.Open() == false) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.db.Open()", "Die Datenbank muss geöffnet sein");
            
            m_result		= new mysql_result(this.db.Connection);
            m_nAffectedRows	= m_result.ListFields(this.TableName);
            m_sql			= "ListFields";
            m_time			= 0;
            m_sQueryInfo	= "";
            return (int)m_nAffectedRows;
        }

        /// <summary>
        /// Converts a value to the SQL text used in SET and stores it together with the raw input
        /// in the pending list. The field must exist in the table schema, otherwise an exception is
        /// thrown. The type only decides quoting and formatting; nothing is sent to the database
        /// here.
        /// </summary>
        protected Boolean SetFieldValue(String FieldName, String FieldValue, eSQLType type) {
            if(!this.IsValid) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.IsValid", "CMyRec muss gültig sein");
            if(String.IsNullOrEmpty(FieldName) || this.GetTableField(FieldName) == null) throw new CMySQLException(CMySQLException.eError.ParameterInvalid, "FieldName", String.Format("Das Feld {0} muss vorhanden sein", FieldName));
            
            String	FieldSrc = "";
            // Null and the word null in any letter case both become SQL NULL; the stored original
            // is then the text "null", which GetFieldValue by name turns back into null.
            if((FieldValue == null) || (0 == String.Compare(FieldValue, "null", true))) {
                FieldSrc	= "null";
                FieldValue	= FieldSrc;
            }
            else {
                switch(type) {
                    case eSQLType.String:
                    case eSQLType.Memo:
                    case eSQLType.Date:
                    case eSQLType.Time:
                    case eSQLType.DateTime:
                    case eSQLType.Blob:
                        // An empty value becomes an empty SQL string for all of these types,
                        // including dates and blobs.
                        if(FieldValue.Length == 0) FieldSrc = "''";
                        else if(type == eSQLType.DateTime || type == eSQLType.Date || type == eSQLType.Time) {
                            CDateTime date;
                            if(CDateTime.TryParse(FieldValue.Trim('\''), out date)) FieldSrc = date.ToString(date.HasTime ? (date.HasDate ? eDateFormats.MYSQL_DATETIME : eDateFormats.MYSQL_TIME) : eDateFormats.MYSQL_DATE);
                            else if(IsPlainLiteral(FieldValue)) FieldSrc = FieldValue;
                            else FieldSrc = "'" + MyDB.MakeEscapeString(FieldValue) + "'";
                        }
                        else {
                            // Plain strings are always quoted; escaping is only applied when one
                            // of the listed special characters occurs, so "abc" becomes 'abc'
                            // while a value containing a quote or a backslash goes through
                            // MyDB.MakeEscapeString first.
                            FieldSrc = "'";
                            if(FieldValue.IndexOfAny(new char[] { '\"', '\'', '\b', (char)26, '%', '_', '\r', '\n', '\t', '\\' }) != -1) FieldSrc += MyDB.MakeEscapeString(FieldValue);
                            else FieldSrc += FieldValue;
                            FieldSrc += "'";
                        }
                        break;
                    // Unknown is used by SetFieldOperation: the text is taken as a raw SQL
                    // expression, such as a column increment or NOW().
                    case eSQLType.Unknown:
                        FieldSrc = FieldValue;
                        break;
                    // Numeric and other types stay unquoted when IsPlainLiteral accepts them, so
                    // "12.5" is written as 12.5, while "abc" is escaped and quoted.
                    default:
                        if(IsPlainLiteral(FieldValue)) FieldSrc = FieldValue;
                        else FieldSrc = "'" + MyDB.MakeEscapeString(FieldValue) + "'";
                        break;
                }
            }

            // Replaces any earlier pending value for the same field, so the last SetField call
            // wins and the field moves to the end of the SET list.
            SaveFieldValue(FieldName, FieldSrc, FieldValue);
            
            return true;
        }

        // prüft, ob der Wert nur aus Zahl-/Datums-Zeichen besteht (optional in einfachen Hochkommas)
        private static Boolean IsPlainLiteral(String value) {
            // A value enclosed in single quotes is judged by its inner text and kept with its
            // quotes, so '12.5' passes. Only digits, sign, decimal point, comma, colon, exponent
            // letter e or E and spaces are accepted; any other character makes the value a string
            // to be quoted.
            String inner = value;
            if(inner.Length >= 2 && inner[0] == '\'' && inner[inner.Length - 1] == '\'') inner = inner.Substring(1, inner.Length - 2);
            foreach(char c in inner) {
                if(!char.IsDigit(c) && "+-.,:eE ".IndexOf(c) == -1) return false;
            }
            return true;
        }
        
        /// <summary>
        /// Binary version of SetFieldValue: null becomes SQL NULL, an empty array an empty string,
        /// anything else an escaped quoted literal. The array itself is kept as the original value,
        /// so GetFieldObject by name returns it until the record is written.
        /// </summary>
        protected Boolean SetFieldBuffer(String FieldName, byte[] Buffer) {
            if(!this.IsValid) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.IsValid", "CMyRec muss gültig sein");
            if(String.IsNullOrEmpty(FieldName) || this.GetTableField(FieldName) == null) throw new CMySQLException(CMySQLException.eError.ParameterInvalid, "FieldName", String.Format("Das Feld {0} muss vorhanden sein", FieldName));

            String	FieldSrc = "";
            if(Buffer == null) FieldSrc = "null";
            else if(Buffer.Length == 0) FieldSrc = "''";
            else {
                FieldSrc = "'";
                FieldSrc += MyDB.MakeEscapeString(Buffer);
                FieldSrc += "'";
            }

            SaveFieldValue(FieldName, FieldSrc, Buffer);

            return true;
        }

        /// <summary>
        /// The earlier entry is only looked for when the list already exists; a new list is started
        /// with room for ten fields.
        /// </summary>
        protected void SaveFieldValue(String FieldName, String FieldValue, Object OrigFieldValue) {
            if(m_SETDataList == null) m_SETDataList = new List<FIELD_DATA>(10);
            else RemoveFieldInSetList(FieldName);

            m_SETDataList.Add(new FIELD_DATA(FieldName, FieldValue, OrigFieldValue));
        }

        /// <summary>
        /// Joins the pending values into the body of a SET clause, each column qualified with the
        /// table name and entries separated by a comma and a line break, for example `T`.`A` = 1
        /// then `T`.`B` = 'x'. The initial capacity is an estimate of the final length to avoid
        /// regrowing the builder.
        /// </summary>
        protected StringBuilder CreateSetClause() {
            int nSetDataLen =  (14 + this.m_TableName.Length) * this.m_SETDataList.Count;
            foreach(FIELD_DATA fd in this.m_SETDataList) {
                nSetDataLen += fd.FieldName.Length + fd.FieldValue.Length;
            }
            StringBuilder SETData = new StringBuilder(nSetDataLen);
            foreach(FIELD_DATA fd in this.m_SETDataList) {
                if(SETData.Length == 0) {
                    SETData.Append("`");
                }
                else {
                    SETData.Append(", \r\n`");
                }
                SETData.Append(this.m_TableName);
                SETData.Append("`.`");
                SETData.Append(fd.FieldName);
                SETData.Append("` = ");
                SETData.Append(fd.FieldValue);
            }

            return SETData;
        }

        /// <summary>
        /// Adds the bookkeeping columns the table actually has to the pending list and returns
        /// whether any was added. It is called by ModifyEnd and AppendEnd before they check that
        /// the list is not empty, so on a table with such columns that check passes even when the
        /// caller set nothing.
        /// </summary>
        protected Boolean SetAutoFields(Boolean bRecordAppended) {
            if(!this.IsValid) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.IsValid", "CMyRec muss gültig sein");
               
            if(this.EnableUpdateAutoFields == false) return false;   // wurde einfach nicht gewünscht

            Boolean bSetAutoFieldsUsed = false;

                // wenn ein Revisions-Counter vorhanden ist, dann diesen einfach automatisch hochzählen
                if(this.ExistTableField("REV_COUNT")) {
                    bSetAutoFieldsUsed = true;
                    SetFieldOperation("REV_COUNT", String.Format("`{0}`.`REV_COUNT` + 1", this.TableName));
                }

                // Erfassungs-Zeit im Record absetzen, falls vorhanden
                String	sField = "ERF_TIME";
                // Appending fills the creation time column, modifying fills the change time
                // column; both get the database clock through NOW() rather than the client clock.
                if(bRecordAppended == false) sField = "MUT_TIME";
                if(this.ExistTableField(sField)) {
                    bSetAutoFieldsUsed = true;
                    SetFieldOperation(sField, "NOW()");
                }
                
                // Same split for the user columns: the creator on append, the changer on modify,
                // both filled with the user name derived from the server login by
                // MyDB.GetUserNameOnly.
                sField = "ERFASST";
                if(bRecordAppended == false) sField = "MUTATOR";
                if(this.ExistTableField(sField)) {
                    bSetAutoFieldsUsed = true;
                    SetFieldText(sField, MyDB.GetUserNameOnly(this.Database.Server.User));
                }

            return bSetAutoFieldsUsed;
        }

        /// <summary>
        /// gibt Resultatespeicher frei und setzt alle Daten aktuellen Abfrage auf ungültig (kein Pointer erneuert)
        /// </summary>
        protected void FreeRecordSet() {
            // When a large result is still open, its remaining rows are read to the end before the
            // second connection is disposed, and only then is the result itself freed.
            if(this.m_result != null) {
                if(this.m_db_use != null) {
                    // muss zuerst ausgelesen werden, weil vorhin LargeResult gebraucht wurde
                    while(this.m_result.FetchRow() == true) ;   // read all data

                    this.m_db_use.Dispose();
                    this.m_db_use = null;
                }
                this.m_result.FreeResult();	// Has Connection to the database, all data are here !
                this.m_result = null;
            }

            // All statistics go back to their empty values, so after Close the properties
            // LastSQLCommand, QueryInfo, QueryTime and AffectedRows describe nothing.
            m_CurRowIndex			=	-1;
            m_nAffectedRows		=	0;
            m_time				=	0;
            m_sQueryInfo			=	"";
            m_sql					=	"";
            m_WHEREClause = "";

            // Clearing the field cache here is why any new query discards pending SetField values
            // and the WHERE clause of a running modify; the modify state itself is not reset.
            ClearFieldCache();
        }
        
        /// <summary>
        /// Empties both halves of a pending write while leaving m_nModifyStatus as it is; the
        /// cursor methods call it on every move, so values set for one row never leak into the
        /// next.
        /// </summary>
        protected void ClearFieldCache() {
            m_WHEREClause = "";
            if(this.m_SETDataList != null) {
                this.m_SETDataList.Clear();
                this.m_SETDataList = null;
            }
        }
        

        /// <summary>
        /// Gibt true zurück, falls das CMyRec-Objekt im Status ist, dass momentan ein Append oder Modify (egal ob Delete) läuft
        /// </summary>
        /// <returns>Gibt true zurück, falls das CMyRec-Objekt im Status ist, dass momentan ein Append oder Modify (egal ob Delete) läuft</returns>
        protected Boolean IsAppendOrModifyStarted() {
            // True from ModifyStart or AppendStart until ModifyEnd or AppendEnd have been called.
            return this.ModifyState != eModifyStates.None;
        }

        #endregion

        #region Public Properties
        public CMyDatabase Database {
            get { return this.m_db; }
        }

        /// <summary>
        /// Decides at Dispose time whether the connection in Database is disposed together with
        /// this object.
        /// </summary>
        public Boolean CloseConnectionOnExit {
            get { return this.m_bCloseConnectionOnExit; }
            set { this.m_bCloseConnectionOnExit = value; }
        }

        public String TableName {
            get { return this.m_TableName; }
            // Every assigned name is normalized by MyDB.MakeTableName before it is stored and
            // later written between backticks.
            protected set { this.m_TableName = MyDB.MakeTableName(value); }
        }

        public Boolean HasResult {
            get { return (m_result != null); }
        }

        /// <summary>
        /// Only checks that a connection object is present; it does not check that the connection
        /// is open or that a table name is set.
        /// </summary>
        public Boolean IsValid {
            get { return (m_db != null); }
        }

        /// <summary>
        /// Counts rows of the current result, 0 when there is none; for a large result the value
        /// comes from the result object, which reads rows one by one.
        /// </summary>
        public long RecordCount {
            get {
                if(this.m_result == null) {
                    return 0;
                }
                return m_result.RecordCount;
            }
        }

        public int FieldCount {
            get {
                if(this.m_result == null) {
                    return 0;
                }
                return m_result.FieldCount;
            }
        }

        /// <summary>
        /// With no result this reports end of data, so loops over IsEOF simply do nothing before
        /// the first Select.
        /// </summary>
        public Boolean IsEOF {
            get {
                if(this.m_result == null) return true;
                return m_result.IsEOF;
            }
        }

        /// <summary>
        /// Error text of the connection returned by db, so during a large result it is the error of
        /// the second connection.
        /// </summary>
        public String ErrorMessage {
            get {
                if(this.db == null) return "";
                return this.db.ErrorMessage;
            }
        }

        public String DatabaseName {
            get {
                if(this.db == null) return "";
                return this.db.DatabaseName;
            }
        }

        public int QueryTime {
            get { return this.m_time; }
        }

        public String LastSQLCommand {
            get { return this.m_sql; }
        }

        public String QueryInfo {
            get { return this.m_sQueryInfo; }
        }

        public Boolean EnableUpdateAutoFields {
            get { return this.m_bAutoFieldsUpdateEnabled; }
            set { this.m_bAutoFieldsUpdateEnabled = value; }
        }

        public eModifyStates ModifyState {
            get { return this.m_nModifyStatus; }
        }

        public long AffectedRows {
            get { return m_nAffectedRows; }
        }

        public long CurrentRow {
            get { return this.m_CurRowIndex; }
        }
        #endregion

        #region Construction,...
        /// <summary>
        /// Creates an unbound object; IsValid stays false until SetDatabase is given a connection.
        /// </summary>
        public CMyRec() 
            : this(null, null) {
        }

        public CMyRec(CMyDatabase db) 
            : this(db, null) {
        }

        /// <summary>
        /// Binds the connection and table at once; any exception from SetDatabase about an unopened
        /// connection reaches the caller.
        /// </summary>
        public CMyRec(CMyDatabase db, String TableName) {
            this.SetDatabase(db, TableName);
        }

        /// <summary>
        /// The finalizer only frees the result set; the connection and the result object are left
        /// alone on this path.
        /// </summary>
        ~CMyRec() {
            Dispose(false);
        }

        /// <summary>
        /// Always frees the current result, including the second connection of a large result. Only
        /// on an explicit Dispose is the caller's connection disposed, and then only when
        /// CloseConnectionOnExit is set.
        /// </summary>
        private void Dispose(Boolean disposing) {
            Close();
            if(disposing) {
                if((this.m_db != null) && this.m_bCloseConnectionOnExit) {
                    this.m_db.Dispose();
                    this.m_db = null;
                }

                if(this.m_result != null) this.m_result.Dispose();
            }
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Frees the current result, then switches to the given connection, trying to open it when
        /// it is not open. Returns false for a null connection, which leaves the object invalid;
        /// throws when the connection can neither be opened nor is connected.
        /// </summary>
        public Boolean SetDatabase(CMyDatabase db, String TableName) {
            Close();
            
            this.m_db = db;
            if(this.m_db != null) {
                if(this.m_db.IsOpen == false && this.m_db.Open() == false && this.m_db.Connected == false) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.IsOpen", "Die Datenbank muss geöffnet oder Connected sein");

                // A null table name keeps the name already set, so the connection can be swapped
                // without repeating the table.
                this.TableName = (TableName == null ? this.m_TableName : TableName);
                return true;
            }

            return false;
        }
        #endregion
        #region Public Access-Methods
        #region Debug
        /// <summary>
        /// Throws when the table name or the connection is missing; otherwise asks the database
        /// whether the table exists and returns the answer.
        /// </summary>
        public Boolean IsValidTable() {
            if(String.IsNullOrEmpty(this.m_TableName)) throw new CMySQLException(CMySQLException.eError.MemberNotInitialized, "this.m_TableName", "Der Tabellen-Name darf nicht leer sein");
            if(this.m_db == null) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.m_db", "Die Datenbank muss definiert sein");
            if(this.m_db.ExistTable(this.m_TableName) == true) return true;

            return false;
        }

        /// <summary>
        /// Writes the current result as a boxed text table: a header with database, table, query
        /// and timing, then field names, field types and the selected rows. It walks the rows
        /// twice, once to measure column widths and once to print, so afterwards the cursor stands
        /// behind the last printed row. With a null writer all the work is still done but nothing
        /// is written.
        /// </summary>
        public Boolean DumpRecordSet(long StartRow, long EndRow, TextWriter Output, int MaxColLen) {
            if(!this.HasResult) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.HasResult", "Das Record-Set muss ein Resultat besitzen");

            String		s				= "";
            String		LineInfo		= "";
            String		FieldName		= "";
            String		FieldTypeLine	= "";
            String		Line			= "";
            String		Buffer			= "";

            long		nRecordCount	= RecordCount;
            long		nFieldCount     = FieldCount;
            int[]		aColumnWidth	= new int[nFieldCount];

            // The row range is clamped to the result: with 10 rows, a request for rows 5 to 50
            // becomes 5 to 9, and the header prints the numbers 1-based as 6 to 10.
            StartRow	= Math.Max(0, StartRow);
            EndRow		= Math.Min(Math.Max(0, EndRow), nRecordCount-1);

            // The query is folded into one line by removing line breaks and collapsing repeated
            // spaces, so it fits on the Command header line.
            s = m_sql.Replace("\r", "").Replace("\n", "");
            while(s.IndexOf("  ") != -1) s = s.Replace("  ", " ");
            s = String.Format(
"   Database: {0}\n      Table: {1}\n    Command: {2}\n     Result: {3} Rows with {4} Cols\nDumped Rows: from {6} to {7}\n Query-Time: {5} sec\n\n",  DatabaseName, TableName, s, nRecordCount, nFieldCount, (QueryTime / 1000.0).ToString("###,##0.00"), (StartRow+1).ToString("###,##0"), (EndRow+1).ToString("###,##0"));
            if(Output != null) {
                Output.WriteLine(s);
            }

            for(int i=0; i < nFieldCount; i++) {
                aColumnWidth[i] = 0;
                FieldName		= GetFieldName(i);
                FieldTypeLine	= GetFieldTypeString(FieldName);
                aColumnWidth[i]	= Math.Max(FieldName.Length, FieldTypeLine.Length);
            }

            // First the cursor skips to StartRow, then each printed value widens its column if
            // needed; line breaks and tabs are escaped first, because they are escaped the same
            // way when printed.
            if(nRecordCount > 0) {
                long RowIndex = 0;
                for(Boolean bMoveResult = MoveFirst(); (bMoveResult == true) && (RowIndex < StartRow); bMoveResult = MoveNext(), RowIndex++) ;

                for(Boolean bMoveResult = true; (bMoveResult == true) && (RowIndex <= EndRow); bMoveResult = MoveNext(), RowIndex++) {
                    for(int i=0; i < nFieldCount; i++) {
                        s = GetFieldValue(i);
                        if(s.Length > 0) {
                            s = s.Replace("\n", "\\n");
                            s = s.Replace("\r", "\\r");
                            s = s.Replace("\t", "\\t");
                        }
                        aColumnWidth[i] = Math.Max(aColumnWidth[i], s.Length);
                    }
                }
            }

            // No column is wider than MaxColLen, whatever the longest value was.
            for(int i=0; i < nFieldCount; i++) {
                aColumnWidth[i] = Math.Min(MaxColLen, aColumnWidth[i]);
            }

            LineInfo		= "";
            FieldName	    = "";
            FieldTypeLine	= "";
            // Text columns are left-aligned, all other types right-aligned, in the header as well
            // as in the rows; the first column holds the 1-based row number.
            LineInfo		+= "+-------+";
            FieldName		+= "¦   Row ¦";
            FieldTypeLine	+= "¦       ¦";

            for(int i=0; i < nFieldCount; i++) {
                eSQLType	Type		= GetFieldType(GetFieldName(i));
                Boolean		bLeftAlign	= false;
                switch(Type) {
                    case eSQLType.String:
                    case eSQLType.Memo:
                    case eSQLType.Blob:
                        bLeftAlign = true;
                        break;
                    default:
                        break;
                }

                String	DataHlp		= new String('-', aColumnWidth[i]+2);
                String	sFieldName	= GetFieldName(i);
                String	sTypeName	= Type.ToString();
                if(bLeftAlign) {
                    sFieldName	= sFieldName.PadRight(aColumnWidth[i], ' ');
                    sTypeName	= sTypeName.PadRight(aColumnWidth[i], ' ');
                }
                else {
                    sFieldName	= sFieldName.PadLeft(aColumnWidth[i], ' ');
                    sTypeName	= sTypeName.PadLeft(aColumnWidth[i], ' ');
                }

                LineInfo			+= DataHlp + "+";
                FieldName		+= " " + sFieldName + " ¦";
                FieldTypeLine		+= " " + sTypeName + " ¦";
            }

            Line = LineInfo + "\n" + FieldName + "\n" + FieldTypeLine + "\n" + LineInfo;
            if(Output != null) {
                Output.WriteLine(Line);
            }

            // Second pass over the same range prints one line per row, with the cursor moved back
            // to the start first.
            if(nRecordCount > 0) {
                long RowIndex = 0;
                for(Boolean bMoveResult = MoveFirst(); (bMoveResult == true) && (RowIndex < StartRow); bMoveResult = MoveNext(), RowIndex++) ;

                for(Boolean bMoveResult = true; (bMoveResult == true) && (RowIndex <= EndRow); bMoveResult = MoveNext(), RowIndex++) {
                    Line = String.Format("¦{0,6} ¦", RowIndex+1);
                    for(int i=0; i < nFieldCount; i++) {
                        eSQLType	Type		= GetFieldType(GetFieldName(i));
                        Boolean		bLeftAlign	= false;
                        switch(Type) {
                            case eSQLType.String:
                            case eSQLType.Memo:
                            case eSQLType.Blob:
                                bLeftAlign = true;
                                break;
                            default:
                                break;
                        }

                        // Trailing NUL characters and spaces are removed, control characters
                        // escaped, and values longer than MaxColLen cut to MaxColLen-3 characters
                        // plus three dots, so with 1024 a value keeps 1021 characters.
                        Buffer = GetFieldValue(i);
                        Buffer = Buffer.TrimEnd(new char[] { '\0', ' ' });
                        if(Buffer.Length > 0) {
                            Buffer = Buffer.Replace("\n", "\\n");
                            Buffer = Buffer.Replace("\r", "\\r");
                            Buffer = Buffer.Replace("\t", "\\t");
                            if(Buffer.Length > MaxColLen) {
                                Buffer = Buffer.Substring(0, MaxColLen-3);
                                Buffer += "...";
                            }
                        }

                        if(bLeftAlign) Buffer = Buffer.PadRight(aColumnWidth[i], ' ');
                        else Buffer = Buffer.PadLeft(aColumnWidth[i], ' ');
                        Line += " " + Buffer + " ¦";
                    }
                    if(Output != null) {
                        Output.WriteLine(Line);
                    }
                }

                // The closing border is only written when the result has rows; an empty result
                // ends after the header lines.
                LineInfo += "\n\n";
                if(Output != null) {
                    Output.WriteLine(LineInfo);
                    Output.Flush();
                }
            }

            return true;
        }

        public Boolean DumpRecordSet(TextWriter Output) {
            // Dumps every row with columns capped at 1024 characters.
            return this.DumpRecordSet(0, this.RecordCount-1, Output, 1024);
        }

        public Boolean DumpRecordSet() {
            // Without a writer nothing is output; only the cursor is moved through the rows.
            return this.DumpRecordSet(0, this.RecordCount-1, null, 1024);
        }
        #endregion


        /// <summary>
        /// Opens a forward-only large result on a second connection. Since SetSQLCommand throws
        /// instead of returning a negative count, this returns true whenever it returns at all.
        /// </summary>
        public Boolean SelectLargeResult(String sql) {
            return( SetSQLCommand(this.PrepareSelect(sql), false, true) >= 0 );
        }

        public Boolean SelectLargeResult() {
            return( SelectLargeResult(null) );
        }

        /// <summary>
        /// Input is completed by PrepareSelect, so a bare condition, a WHERE or ORDER BY tail or a
        /// complete SELECT are all accepted; the return value is the number of rows, with the
        /// cursor on the first one.
        /// </summary>
        public long Select(String sql, Boolean bShowErrorMessage) {
            return SetSQLCommand(this.PrepareSelect(sql), bShowErrorMessage, false);
        }

        public long Select(String sql) {
            return this.Select(sql, true);
        }
        
        public long Select() {
            return this.Select(null, true);
        }
        
        /// <summary>
        /// Builds a SELECT from its parts: no field list means all columns of the table, a
        /// non-empty condition gets WHERE in front, and the ORDER part is added last. The resulting
        /// full statement passes through PrepareSelect unchanged.
        /// </summary>
        public long Select(String WhereClause, String FieldList, String ORDERClause) {
            if(String.IsNullOrEmpty(this.TableName)) throw new CMySQLException(CMySQLException.eError.MemberNotInitialized, "this.TableName", "Der Tabellen-Name darf nicht leer sein");
            
            String	sWhere = WhereClause;
            
            if(String.IsNullOrEmpty(FieldList)) FieldList = String.Format("`{0}`.*", this.TableName);
            if(!String.IsNullOrEmpty(sWhere)) sWhere = " \r\n WHERE " + sWhere;
            String	sQuery = String.Format("SELECT {0} FROM `{1}` {2} ", FieldList, this.TableName, sWhere);

            if(!String.IsNullOrEmpty(ORDERClause)) {
                // The prefix is added unless the text already starts with ORDER BY in any letter
                // case, so "NAME DESC" becomes ORDER BY NAME DESC.
                if(ORDERClause.Length < 8 || !StartsWith(ORDERClause, "ORDER BY")) ORDERClause = "ORDER BY " + ORDERClause;
              
                sQuery += "\r\n ";
                sQuery += ORDERClause;
            }

            return this.Select(sQuery, true);
        }

        /// <summary>
        /// The key builds its own condition for this table.
        /// </summary>
        public long Select(CMyKey key, String FieldList, String ORDERClause) {
            return this.Select(key.CreateClause(this), FieldList, ORDERClause);
        }

        public long Select(CMyKey key) {
            return this.Select(key, null, null);
        }
        
        /// <summary>
        /// Runs the query and copies all rows into a new DataSet holding one DataTable named after
        /// the table. The result and cursor of this object are replaced by the query, as with
        /// Select.
        /// </summary>
        public DataSet SelectDataSet(String sql) {
            if(!this.IsValid) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.IsValid", "CMyRec muss gültig sein");
            if(this.m_db == null || (this.m_db.Open() == false && this.m_db.Connected == false)) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "m_db.Open() || m_db.Connected", "Die Datenbank muss geöffnet oder connected sein");
            if(String.IsNullOrEmpty(this.TableName)) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.TableName", "Der Tabellen-Name darf nicht leer sein");
            
            long nRecordCount = this.Select(this.PrepareSelect(sql));
            int nFieldCount = this.FieldCount;
            DataSet ds = new DataSet();
            DataTable dt = new DataTable(this.TableName);
            ds.Tables.Add(dt);

            // A query with no rows or no columns still returns a DataSet with one empty table,
            // never null.
            if((nRecordCount<=0) || (nFieldCount <= 0)) return ds;

            for(int i=0; i<nFieldCount; i++) {
                MYSQL_FIELD field = m_result.FetchField(i);
                // Column types follow the field type: integers, double, currency as decimal and
                // date and time fields as CDateTime; Boolean and all other types become text
                // columns.
                switch(field.Type) {
                    case CALROREX.Database.DBDefs.eSQLType.Byte :
                        dt.Columns.Add(field.Name, typeof(Byte));
                        break;
                    case CALROREX.Database.DBDefs.eSQLType.Int16 :
                        dt.Columns.Add(field.Name, typeof(Int16));
                        break;
                    case CALROREX.Database.DBDefs.eSQLType.Int32 :
                        dt.Columns.Add(field.Name, typeof(Int32));
                        break;
                    case CALROREX.Database.DBDefs.eSQLType.Int64 :
                        dt.Columns.Add(field.Name, typeof(Int64));
                        break;
                    case CALROREX.Database.DBDefs.eSQLType.String :
                        dt.Columns.Add(field.Name);
                        break;
                    case CALROREX.Database.DBDefs.eSQLType.Boolean :
                        dt.Columns.Add(field.Name);
                        break;
                    case CALROREX.Database.DBDefs.eSQLType.Double :
                        dt.Columns.Add(field.Name, typeof(Double));
                        break;
                    case CALROREX.Database.DBDefs.eSQLType.Currency :
                        dt.Columns.Add(field.Name, typeof(Decimal));
                        break;
                    case CALROREX.Database.DBDefs.eSQLType.DateTime :
                    case CALROREX.Database.DBDefs.eSQLType.Time :
                    case CALROREX.Database.DBDefs.eSQLType.Date :
                        dt.Columns.Add(field.Name, typeof(CDateTime));
                        break;
                    default :
                        dt.Columns.Add(field.Name);
                        break;
                }
            }

            // Rows are copied by index through GetRowData, so this uses the normal buffered result
            // rather than the cursor.
            for(long RowIndex = 0; RowIndex < nRecordCount; RowIndex ++) {
                dt.Rows.Add(m_result.GetRowData(RowIndex));
            }
            return ds;
        }

        /// <summary>
        /// Same query building as the matching Select overload, then the DataSet conversion.
        /// </summary>
        public DataSet SelectDataSet(String WhereClause, String FieldList, String ORDERClause) {
            if(String.IsNullOrEmpty(this.TableName)) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.TableName", "Der Tabellen-Name darf nicht leer sein");
            
            String	sWhere = WhereClause;
            
            if(String.IsNullOrEmpty(FieldList)) FieldList = String.Format("`{0}`.*", this.TableName);
            if(!String.IsNullOrEmpty(sWhere)) sWhere = " \r\n WHERE " + sWhere;
            String	sQuery = String.Format("SELECT {0} FROM `{1}` {2} ", FieldList, this.TableName, sWhere);

            if(!String.IsNullOrEmpty(ORDERClause)) {
                if(ORDERClause.Length < 8 || !StartsWith(ORDERClause, "ORDER BY")) ORDERClause = "ORDER BY " + ORDERClause;
              
                sQuery += "\r\n ";
                sQuery += ORDERClause;
            }

            return this.SelectDataSet(sQuery);
        }
        
        public DataSet SelectDataSet(CMyKey key) {
            return this.SelectDataSet(key, null, null);
        }

        public DataSet SelectDataSet(CMyKey key, String FieldList, String ORDERClause) {
            return this.SelectDataSet(key.CreateClause(this), FieldList, ORDERClause);
        }

        /// <summary>Ermittelt anhand der WHERE-Klausel, ob der Datensatz exsitiert</summary>
        /// <returns>Liefert true, falls der Datensatz existiert, ansonsten false</returns>
        public Boolean ExistRecord(String WhereClause) {
            // Runs a LIMIT 1 query on a temporary CMyRec and reports whether it returned a row.
            // The condition may be empty, a bare expression, a text starting with WHERE or a
            // complete SELECT.
            if(String.IsNullOrEmpty(this.TableName)) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.TableName", "Der Tabellen-Name darf nicht leer sein");

            String	sqlWHERE = (WhereClause == null ? "" : WhereClause);
            sqlWHERE = sqlWHERE.TrimEnd(new Char[]{';',' '});
            // Trailing semicolons and spaces were removed first so the appended LIMIT stays in the
            // statement. With table T, "ID=5" becomes SELECT '1' FROM `T`, then WHERE (ID=5), then
            // LIMIT 1 on separate lines.
            if(!StartsWith(sqlWHERE, "SELECT ")) {
                if((sqlWHERE.Length > 0) && !StartsWith(sqlWHERE, "WHERE ")) sqlWHERE = "WHERE (" + sqlWHERE + ")";
                sqlWHERE = String.Format("SELECT '1' FROM `{0}` \r\n", this.TableName) + sqlWHERE;
                sqlWHERE = sqlWHERE.TrimEnd();
            }
            
            sqlWHERE += " \r\nLIMIT 1";
            // The temporary object shares the connection but has its own result, so the caller's
            // result and pending values stay as they were.
            using(CMyRec rec = new CMyRec(this.Database)) {
                if(rec.Select(sqlWHERE) > 0) return true;

                return false;
            }
        }

        public Boolean ExistRecord(CMyKey key) {
            return this.ExistRecord(key.CreateClause(this));
        }

        /// <summary>Ermittelt die Anzahl Records, welche diese Where-Clause erfüllen.</summary>
        /// <returns>Liefert die Anzahl akkurater Records</returns>
        public long CountSQL(String WhereClause) {
            // Counts rows with COUNT(*) on a temporary CMyRec. Unlike ExistRecord, a bare
            // condition is prefixed with WHERE but not put in parentheses, and the table name is
            // only required when no complete SELECT is given.
            String	sqlWHERE = (WhereClause == null ? "" : WhereClause);
            if(!StartsWith(sqlWHERE, "SELECT ")) {
                if(String.IsNullOrEmpty(this.TableName)) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.TableName", "Der Tabellen-Name darf nicht leer sein");
                if((sqlWHERE.Length > 0) && !StartsWith(sqlWHERE, "WHERE ")) sqlWHERE = "WHERE " + sqlWHERE;
                sqlWHERE = String.Format("SELECT COUNT(*) FROM `{0}` \r\n", this.TableName) + sqlWHERE;
            }

            // COUNT(*) always yields a single row, so any other row count is reported as an
            // unexpected result.
            using(CMyRec rec = new CMyRec(this.Database)) {
                if(rec.Select(sqlWHERE) == 1) return rec.GetFieldInt64(0);
            }

            throw new CMySQLException(CMySQLException.eError.ResultUnexpected, String.Format("CMyRec.Select ({0}) in CMyRec.CountSQL() sollte immer 1 zurückgeben", sqlWHERE));
        }

        public long CountSQL() {
            return this.CountSQL("");
        }

        /// <summary>
        /// An empty key is refused here rather than counting the whole table.
        /// </summary>
        public long CountSQL(CMyKey key) {
            if(key == null || key.Count <= 0) throw new CMySQLException(CMySQLException.eError.ParameterInvalid, "key", "Der key (CMyKey) darf nicht leer sein");
            
            return this.CountSQL(key.CreateClause(this));
        }
        
        /// <summary>Ermittelt den grössten Wert eines speziellen Feldes.</summary>
        /// <returns>Liefert den grössten Wert eines speziellen Feldes</returns>
        public long GetMaxFieldValue(String ValueField) {
            // The field name is placed inside MAX() without backticks, so an expression can be
            // passed as well as a plain column name.
            if(String.IsNullOrEmpty(this.TableName)) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.TableName", "Der Tabellen-Name darf nicht leer sein");
            if(String.IsNullOrEmpty(ValueField)) throw new CMySQLException(CMySQLException.eError.ParameterInvalid, "ValueField", "Der Felder-Name darf nicht leer sein");

            String	sqlSELECT = String.Format("SELECT MAX({1}) FROM `{0}`", this.TableName, ValueField);
            
            return GetMaxValue(sqlSELECT);
        }
            
        /// <summary>Ermittelt den grössten Wert anhand SQL-Statement.</summary>
        /// <returns>Liefert den grössten Wert anhand SQL-Statement</returns>
        public long GetMaxValue(String sql) {
            // Expects exactly one row from the query. A MAX over an empty table gives NULL, which
            // GetFieldInt64 turns into 0, so 0 is returned rather than an exception.
            if(String.IsNullOrEmpty(sql)) throw new CMySQLException(CMySQLException.eError.ParameterInvalid, "sql", "Die Query darf nicht leer sein");

            using(CMyRec rec = new CMyRec(this.Database, this.TableName)) {
                if(rec.Select(sql) != 1) throw new CMySQLException(CMySQLException.eError.ResultUnexpected, String.Format("CMyRec.Select ({0}) in CMyRec.GetMaxValue() sollte immer 1 zurückgeben", sql));

                 return rec.GetFieldInt64(0);
            }
        }

        
        //  Alles zurücksetzen
        public Boolean Close() {
            // Returns true when no result is left after freeing, which is the case whenever
            // FreeRecordSet ran through.
            this.FreeRecordSet();

            return this.HasResult == false;
        }
        
        /// <summary>Ermittelt den Primary-Key.</summary>
        /// <returns>Liefert true, falls ein Primary-Key vorhanden ist, ansonsten false</returns>
        public Boolean GetPrimaryKey(ref CMyKey key) {
            // Collects the primary-key columns of the table schema with their values in the
            // current row. If any key column is missing from the result, false is returned with
            // the key possibly partly filled. Values are read by name, so a pending SetField value
            // for a key column is used instead of the value in the row.
            if(key == null) key = new CMyKey();
            key.Clear();

            CMyTable table = this.db.GetTable(this.TableName);
            for(int i=0, nCount=table.FieldCount; i<nCount; i++) {
                CMyField	field = table.GetField(i);
                if(field != null && field.PrimaryKey == true) {
                    // Only the presence of the column is tested here; GetFieldNameIndex throws
                    // when the column is absent, which is turned into a false return.
                    try {
                        GetFieldNameIndex(field.Name);
                    }
                    catch {
                        return false;
                    }
                    key.Add(field.Name, GetFieldValue(field.Name));
                }
            }
                                                
            return( key.Count > 0 );
        }

        /// <summary>
        /// Targets the row under the cursor through its primary key, which must be fully present in
        /// the result set.
        /// </summary>
        public void ModifyStart() {
            CMyKey key = new CMyKey();
            if(this.GetPrimaryKey(ref key) == false) throw new CMySQLException(CMySQLException.eError.ModifyRecordFailed, "Kein Primarykey im Resultat-Set gefunden.");

            this.ModifyStart(key.CreateClause(this));
        }

        public void ModifyStart(CMyKey key) {
            if(key == null || key.Count <= 0) throw new CMySQLException(CMySQLException.eError.ModifyRecordFailed, "Der key (CMyKey) darf nicht leer sein");

            this.ModifyStart(key.CreateClause(this));
        }

        /// <summary>Beginnt mit dem Ändern eines bestehenden Records.</summary>
        public void ModifyStart(String WhereClause) {
            // Starts a modify on the rows matched by the condition. Any pending values and earlier
            // condition are cleared first, and a second start without an end is refused.
            if(!IsValid) throw new CMySQLException(CMySQLException.eError.ModifyRecordFailed, "CMyRec muss gültig sein");
            if(String.IsNullOrEmpty(this.TableName)) throw new CMySQLException(CMySQLException.eError.ModifyRecordFailed, "Der Tabellen-Name darf nicht leer sein");
            if(String.IsNullOrEmpty(WhereClause)) throw new CMySQLException(CMySQLException.eError.ModifyRecordFailed, "Die WHERE-Klausel muss vorhanden sein");
            if(this.ModifyState != eModifyStates.None) throw new CMySQLException(CMySQLException.eError.ModifyRecordFailed, "Der Status muss eModifyStates.None sein ansonsten scheint bereits eine Änderung aktiv zu sein.");

            this.m_nModifyStatus	= eModifyStates.ModifyStarted;
            // Clearing before storing the condition matters, since ClearFieldCache also empties
            // m_WHEREClause.
            this.ClearFieldCache();
            this.m_WHEREClause		= WhereClause;
        }

        /// <summary>Beendet das Ändern eines bestehenden Records.</summary>
        public virtual void ModifyEnd() {
            // Finishes a modify: after DeleteRec it sends a DELETE, otherwise an UPDATE built from
            // the pending values plus the automatic fields. Both statements carry the stored
            // condition in parentheses. Errors are reported by exceptions; the pending list and
            // condition are not cleared here.
            if(!IsValid) throw new CMySQLException(CMySQLException.eError.ModifyRecordFailed, "CMyRec muss gültig sein");
            if(String.IsNullOrEmpty(this.TableName)) throw new CMySQLException(CMySQLException.eError.ModifyRecordFailed, "Der Tabellen-Name darf nicht leer sein");
            if(String.IsNullOrEmpty(this.m_WHEREClause)) throw new CMySQLException(CMySQLException.eError.ModifyRecordFailed, "Die WHERE-Klausel muss vorhanden sein");
            if(this.ModifyState != eModifyStates.ModifyStarted && this.ModifyState != eModifyStates.DeleteCalled) throw new CMySQLException(CMySQLException.eError.ModifyRecordFailed, "Der Status muss eModifyStates.ModifyStarted oder eModifyStates.DeleteCalled sein, ansonsten scheint bereits eine Änderung aktiv zu sein.");

            this.m_nAffectedRows	=	0;
            this.m_sQueryInfo			=	"";

            // Delete ?
            if(this.ModifyState == eModifyStates.DeleteCalled) {
                // The state is reset before the statement is sent, so a failing DELETE still
                // leaves the object ready for a new ModifyStart or AppendStart.
                String	sqlDEL = String.Format("DELETE FROM `{0}` \r\nWHERE ({1})", this.TableName, this.m_WHEREClause);
                this.m_nModifyStatus = eModifyStates.None;
                this.db.ExecuteQuery(sqlDEL);

                this.m_sQueryInfo			=	this.db.QueryInfo;
                this.m_nAffectedRows		=	this.db.AffectedRows;
                
                // A delete that removes no row counts as a failure, unlike an update.
                if(this.m_nAffectedRows <= 0 || this.db.ErrorCode != 0) throw new CMySQLException(CMySQLException.eError.ModifyRecordFailed, "Fehler beim löschen von Records. Es waren keine Records vom DELET betroffen.");
            }
            else if(this.ModifyState == eModifyStates.ModifyStarted) {
                // Record modifiziert, dann Update-Info's schreiben
                this.SetAutoFields(false);
                
                // The automatic fields are added before this check, so a table with such columns
                // always yields a non-empty list.
                if(this.m_SETDataList == null || this.m_SETDataList.Count == 0) throw new CMySQLException(CMySQLException.eError.ModifyRecordFailed, "Die Änderungsliste darf nicht leer sein.");

                StringBuilder	SETData	= this.CreateSetClause();                

                int nLen = (30 + this.TableName.Length + SETData.Length + this.m_WHEREClause.Length);
                StringBuilder	sqlUPD = new StringBuilder(nLen);

                sqlUPD.Append("UPDATE `");
                sqlUPD.Append(this.TableName);
                sqlUPD.Append("` \r\nSET ");
                sqlUPD.Append(SETData);
                sqlUPD.Append(" \r\nWHERE (");
                sqlUPD.Append(this.m_WHEREClause);
                sqlUPD.Append(")");
                
                this.m_nModifyStatus = eModifyStates.None;
                this.db.ExecuteQuery(sqlUPD.ToString());

                this.m_sQueryInfo			=	this.db.QueryInfo;
                // The row count is read from the first number of the info text, the matched rows,
                // so an update that matches rows without changing their values still reports them;
                // an update matching nothing raises no exception.
                this.m_nAffectedRows			=	ParseUpdateResult(this.m_sQueryInfo, 0);

                if(this.db.ErrorCode != 0) throw new CMySQLException(CMySQLException.eError.ModifyRecordFailed, "Fehler beim ändern der Records");
                
            }
        }

        /// <summary>Neuen Record zufügen.</summary>
        public void AppendStart() {
            // Starts collecting values for a new row; there is no condition, and any earlier
            // pending values are dropped.
            if(!IsValid) throw new CMySQLException(CMySQLException.eError.AppendRecordFailed, "CMyRec muss gültig sein");
            if(this.ModifyState != eModifyStates.None) throw new CMySQLException(CMySQLException.eError.AppendRecordFailed, "Der Status muss eModifyStates.None sein ansonsten scheint bereits eine Änderung aktiv zu sein.");
            if(String.IsNullOrEmpty(this.TableName)) throw new CMySQLException(CMySQLException.eError.AppendRecordFailed, "Der Tabellen-Name darf nicht leer sein");

            this.m_WHEREClause	= "";
            this.ClearFieldCache();
                                                
            this.m_nModifyStatus		= eModifyStates.AppendStarted;
        }

        /// <summary>Übernimmt die Feld-Werte des aktuellen Records eines anderen Resultat-Sets (ohne automatische Felder und Schlüssel).</summary>
        public void CopyRecord(CMyRec source) {
            // Copies the current row of another result into the pending list of this object.
            // Columns missing in this table, auto-number and key columns and the bookkeeping
            // columns, matched by exact case-sensitive name, are skipped, so the copy gets new
            // keys and fresh audit values. NULLs stay NULL and blobs are copied as bytes.
            if(!source.HasResult || source.IsEOF) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "source.HasResult && !source.IsEOF", "Der Quell-Record muss ein Resultat enthalten");
            if(this.ModifyState != eModifyStates.ModifyStarted && this.ModifyState != eModifyStates.AppendStarted) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.ModifyState", "Der Status muss eModifyStates.None sein ansonsten scheint bereits eine Änderung aktiv zu sein.");
            if(String.IsNullOrEmpty(this.TableName)) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.TableName", "Der Tabellen-Name darf nicht leer sein");

            CMyTable	table = this.db.GetTable(this.TableName);
            for(int i=0, nCount=source.FieldCount; i<nCount; i++) {
                String		sFieldName = source.GetFieldName(i);
                CMyField	field = table.GetField(sFieldName);
                // Values are converted with the type from this table's schema, not the source
                // result, so the quoting matches the target column.
                if(field != null && !field.AutoNumber && !field.PrimaryKey && sFieldName != "ERF_TIME" && sFieldName != "ERFASST" && sFieldName != "MUT_TIME" && sFieldName != "MUTATOR" && sFieldName != "REV_COUNT") {
                    if(source.IsFieldNull(i)) this.SetFieldNull(sFieldName);
                    else if(field.Type == eSQLType.Blob) this.SetFieldBlob(sFieldName, source.GetFieldBlob(i));
                    else this.SetFieldValue(sFieldName, source.GetFieldValue(i), field.Type);
                }
            }
        }

        /// <summary>Beendet das Hinzufügen eines Records.</summary>
        public virtual void AppendEnd() {
            // Finishes an append by sending one INSERT with the SET syntax built from the pending
            // values plus the automatic fields. The state is reset before the statement is sent;
            // an insert that affects no row or reports an error raises an exception.
            if(!IsValid) throw new CMySQLException(CMySQLException.eError.AppendRecordFailed, "CMyRec muss gültig sein");
            if(String.IsNullOrEmpty(this.TableName)) throw new CMySQLException(CMySQLException.eError.AppendRecordFailed, "Der Tabellen-Name darf nicht leer sein");
            if(this.ModifyState != eModifyStates.AppendStarted) throw new CMySQLException(CMySQLException.eError.AppendRecordFailed, "Der Status muss eModifyStates.AppendStarted sein ansonsten scheint bereits eine Änderung aktiv zu sein.");

            this.m_nAffectedRows		=	0;
            this.m_sQueryInfo			=	"";
                                                
            this.SetAutoFields(true);

            if(this.m_SETDataList == null || this.m_SETDataList.Count == 0) throw new CMySQLException(CMySQLException.eError.AppendRecordFailed, "Die Änderungsliste darf nicht leer sein.");

            StringBuilder	SETData	= this.CreateSetClause();

            int nLen = (30 + this.TableName.Length + SETData.Length + this.m_WHEREClause.Length);
            StringBuilder	sqlINS = new StringBuilder(nLen);
            

            sqlINS.Append("INSERT INTO `");
            sqlINS.Append(this.TableName);
            sqlINS.Append("` \r\nSET ");
            sqlINS.Append(SETData);

            // From here on a new AppendStart is allowed even if the INSERT below fails.
            this.m_nModifyStatus = eModifyStates.None;
            this.db.ExecuteQuery(sqlINS.ToString());

            this.m_sQueryInfo			=	this.db.QueryInfo;
            this.m_nAffectedRows		=	this.db.AffectedRows;

            if(this.m_nAffectedRows <= 0 || this.db.ErrorCode != 0) {
                throw new CMySQLException(CMySQLException.eError.AppendRecordFailed, "Es wurde kein Record eingefügt");
            }
        }

        /// <summary>Ermittelt die Record-ID des zuletzt eingefügten Records (INSERT).</summary>
        /// <returns>Liefert den Wert der letzten Record-ID. Trat beim letzten Befehl ein Fehler auf, so tritt eine Exception auf</returns>
        public long GetLastInsertedID64() {
            // Reads the id the connection reports for its last insert, after checking that the
            // connection reports no error; call it right after AppendEnd, before other statements
            // on the same connection.
            if(!IsValid) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.IsValid", "CMyRec muss gültig sein");

            if(this.db.Connection.GetErrorCode() != 0) throw new CMySQLException(CMySQLException.eError.ResultUnexpected, "Fehler beim letzten AppendEnd()");

            return this.db.Connection.GetLastInsertedID64();
        }

        public int GetLastInsertedID() {
            // The 64-bit id is narrowed to int by a cast.
            return (int)GetLastInsertedID64();
        }

        /// <summary>Selektiert den zuletzt eingefügten Record anhand des AUTO_INCREMENT Feldes.</summary>
        public void SelectLastInsertedRecord() {
            // Looks up the last inserted id and selects that row through the first auto-number
            // column of the table schema. A missing id, no auto-number column or a select that
            // does not return exactly one row all end in an exception.
            long lastId = this.GetLastInsertedID64();
            if(lastId <= 0) throw new CMySQLException(CMySQLException.eError.ResultUnexpected, "CMyRec.SelectLastInsertedRecord(), keine Record-ID vorhanden");

            CMyTable	table = this.db.GetTable(this.TableName);
            for(int i=0, nCount=table.FieldCount; i<nCount; i++) {
                CMyField	field = table.GetField(i);
                if(field != null && field.AutoNumber) {
                    CMyKey key = new CMyKey();
                    key.Add(field.Name, lastId);
                    // Only the first auto-number column is tried; if its select does not find the
                    // row, the loop ends and the exception below is raised.
                    if(this.Select(key) != 1) break;
                    // Gesucht
                    return;
                }
            }
                                                
            throw new CMySQLException(CMySQLException.eError.ResultUnexpected, "CMyRec.SelectLastInsertedRecord(), kein AUTO_INCREMENT Feld vorhanden");
        }

        public void DeleteRec() {
            // Only marks the modify as a delete; nothing is sent until ModifyEnd, and values set
            // before are ignored then.
            if(!IsValid) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.IsValid", "CMyRec muss gültig sein");
            if(String.IsNullOrEmpty(m_TableName)) throw new CMySQLException(CMySQLException.eError.ParameterInvalid, "TableName", "Der Tabellen-Name darf nicht leer sein");
            if(this.ModifyState != eModifyStates.ModifyStarted) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.ModifyState", "Der Status muss eModifyStates.ModifyStarted sein sonst wurde ModifyStart() nicht aufgerufen.");
            if(String.IsNullOrEmpty(this.m_WHEREClause)) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "m_WHEREClause", "Die WHERE-Klausel muss vorhanden sein");

            this.m_nModifyStatus = eModifyStates.DeleteCalled;
        }

        /// <summary>Erster Record in Resultat-Set.</summary>
        /// <returns>Liefert true, falls das Resultat-Set <b>nicht leer ist.</b> ansonsten false</returns>
        public Boolean MoveFirst() {
            // Moves the cursor to the first row and returns whether there is one. The pending list
            // and condition are cleared even when the call then throws for a missing result.
            long CurRow = this.m_CurRowIndex;
            this.m_CurRowIndex = -1;
            this.ClearFieldCache();

            if(!this.HasResult) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.HasResult", "Kein Resultat vorhaben? Kein SELECT aufgerufen?");

            if(this.m_db_use != null) {
                // A large result cannot go back; standing on its first row, it stays there.
                if(CurRow == 0 || this.m_result.FetchRow() == true) {
                    this.m_CurRowIndex = 0;
                    return true;
                }
                else return false;
            }

            // A normal result is buffered, so the first row can be reached again at any time.
            if(this.RecordCount > 0) {
                MoveTo(0);
                return true;
            }

            return false;
        }

        /// <summary>Nächster Record im Resultat-Set.</summary>
        /// <returns>Gibt true zurück, falls der nächste Record existiert.</returns>
        public Boolean MoveNext() {
            // Advances the cursor by one row and returns false at the end, leaving the cursor at
            // -1 in that case.
            long CurRow = this.m_CurRowIndex;
            this.m_CurRowIndex = -1;

            this.ClearFieldCache();
            
            if(!this.HasResult) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.HasResult", "Kein Resultat vorhaben? Kein SELECT aufgerufen?");

            // A large result can only move forward, one fetch per call.
            if(this.m_db_use != null) {
                if(this.m_result.FetchRow() == true) {
                    this.m_CurRowIndex = CurRow + 1;
                    return true;
                }
                else return false;
            }

            // With 3 rows and the cursor on row 1, row 2 is reached; a further call finds 3 not
            // below 3 and returns false.
            if(CurRow + 1 < this.RecordCount) {
                MoveTo(CurRow + 1);
                return true;
            }

            return false;
        }

        /// <summary>Fährt zur gewünschten Zeile im Resultat-Set.</summary>
        /// <param name="row">Die zu bewegende Zeile</param>
        public void MoveTo(long row) {
            // Positions a buffered result on the given row; large results cannot seek and are
            // refused.
            this.ClearFieldCache();

            if(this.m_db_use != null) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "CMyRec.m_db_use", "MoveTo() darf nicht mit LargeResult verwendet werden");
            if(!this.HasResult) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "CMyRec.HasResult", "Es gibt kein Resultat");

            m_result.MoveTo(row);
            m_CurRowIndex = row;
        }

        /// <summary>
        /// Signature for custom comparisons used by FindRow, taking the column text and the search
        /// text.
        /// </summary>
        public delegate Boolean CompareText(String FieldData, String SearchText);

        protected Boolean FindRowCompareText(String FieldData, String SearchText) {
            // Default comparison of FindRow, always ignoring case. A leading or trailing % or * is
            // a wildcard: "*mei*" tests for containment, "%er" for an ending, "Ab*" for a
            // beginning. Without wildcards the whole text must be equal. An empty search text
            // never matches.
            if(SearchText == null || SearchText.Length == 0) return false;

            char cFirst = SearchText[0];
            char cLast = SearchText[SearchText.Length - 1];
            if(cFirst == '%' || cFirst == '*' || cLast == '%' || cLast == '*') {
                SearchText = SearchText.Trim(new char[] { '*', '%' });
                if((cFirst == '%' || cFirst == '*') && (cLast == '%' || cLast == '*')) return (FieldData.IndexOf(SearchText, 0, StringComparison.OrdinalIgnoreCase) != -1);
                if(cFirst == '%' || cFirst == '*') return FieldData.EndsWith(SearchText, StringComparison.OrdinalIgnoreCase);
                if(cLast == '%' || cLast == '*') return FieldData.StartsWith(SearchText, StringComparison.OrdinalIgnoreCase);
                return (FieldData.IndexOf(SearchText, 0, StringComparison.OrdinalIgnoreCase) != -1);
            }
            return( String.Compare(FieldData, SearchText, true)==0 );
        }
        /// <summary>Sucht Spaltenweise von StartRow bis zu Ende nach der Suchausdruck und gibt gegebenfalls die gefundene RecordNr. zurück</summary>
        /// <returns>Wird der Record nicht gefunden, so wird -1 zurückgegeben, ansonsten wird die gefundene RecordNo. geliefert</returns>
        public long FindRow(String FieldName, String SearchText, long StartRow, Boolean bSearchNext, CompareText CompareFunc) {
            // Searches one column row by row from StartRow, forward or backward, and returns the
            // first matching row index or -1. It moves the cursor with MoveTo, so it only works on
            // buffered results and leaves the cursor on the found or last checked row.
            if(String.IsNullOrEmpty(SearchText)) throw new CMySQLException(CMySQLException.eError.ParameterInvalid, "SearchText", "Der Such-Text darf nicht leer sein");

            int	ColumnIndex = this.GetFieldNameIndex(FieldName);
            if(ColumnIndex == -1)  throw new CMySQLException(CMySQLException.eError.FieldNameNotFound, FieldName, this.LastSQLCommand);
            if(CompareFunc == null) CompareFunc = this.FindRowCompareText;

            long	RecNr = StartRow;
            // A start row outside the result returns -1 without checking any row.
            while(RecNr >= 0 && RecNr < this.RecordCount) {
                this.MoveTo(RecNr);
                String FieldData = this.GetFieldValue(ColumnIndex); 
                if(CompareFunc(FieldData, SearchText)) return RecNr;

                RecNr += (bSearchNext ? +1 : -1);
            }

            return -1;
        }

        /// <summary>
        /// Forward search with the default wildcard comparison.
        /// </summary>
        public long FindRow(String FieldName, String SearchText, long StartRow) {
            return this.FindRow(FieldName, SearchText, StartRow, true, null);
        }
        #endregion
        #region Fields and Field-Information
        /// <summary>Ermittelt die Tabellen-Information zum aktuellen Tabellen-Namen</summary>
        /// <returns>Liefert die Tabellen-Information</returns>
        public CMyTable GetTable() {
            // Asks the connection for the schema of the current table and throws instead of
            // returning null when the table is not known.
            if(!IsValid) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.IsValid", "CMyRec muss gültig sein");
            if(String.IsNullOrEmpty(this.TableName)) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.TableName", "Der Tabellen-Name darf nicht leer sein");
            if(this.db == null) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.db", "Die Datenbank muss definiert sein");

            CMyTable	ret = this.db.GetTable(this.TableName);
            if(ret == null) throw new CMySQLException(CMySQLException.eError.ResultUnexpected, String.Format("Die Tabelle: {0}.{1} wurde nicht gefunden", this.db.DatabaseName, this.TableName));
            
            return ret;
        }

        /// <summary>Ermittelt aus der Tabellen-Information die Anzahl Felder</summary>
        /// <returns>Liefert aus der Tabellen-Information die Anzahl Felder</returns>
        public int GetTableFieldCount() {
            return this.GetTable().FieldCount;
        }

        /// <summary>Ermittelt aus der Tabellen-Information die ein bestimmtes Datenbank-Feld</summary>
        /// <returns>Liefert aus der Tabellen-Information ein bestimmtes Datenbank-Feld</returns>
        public CMyField GetTableField(String FieldName) {
            // Looks up the field in the table schema, not in the current result, so it works
            // without a Select.
            if(String.IsNullOrEmpty(FieldName)) throw new CMySQLException(CMySQLException.eError.ParameterInvalid, "FieldName", "Der Felder-Name darf nicht leer sein");

            return this.GetTable().GetField(FieldName);
        }

        /// <summary>Ermittelt aus der Tabellen-Information die ein Datenbank-Feld existiert</summary>
        /// <returns>Liefert true, falls das Feld existiert, ansonsten false</returns>
        public Boolean ExistTableField(String FieldName) {
            // Schema lookup like GetTableField; used by SetAutoFields to decide which bookkeeping
            // columns exist.
            return this.GetTable().ExistField(FieldName);
        }

        public CMyField GetTableField(int FieldIndex) {
            if(!IsValid) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.IsValid", "CMyRec muss gültig sein");

            CMyTable	table = this.GetTable();
            // Index is checked against the schema's field count, which can differ from the
            // result's field count.
            if(FieldIndex < 0 || FieldIndex >= table.FieldCount) throw new CMySQLException(CMySQLException.eError.FieldIndexOutOfRange, FieldIndex, table.FieldCount);

            return table.GetField(FieldIndex);
        }

        public eSQLType GetTableFieldType(String FieldName) {
            if(!IsValid) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.IsValid", "CMyRec muss gültig sein");
            
            return this.GetTableField(FieldName).Type;
        }

        public int GetTableFieldSize(String FieldName) {
            if(!IsValid) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.IsValid", "CMyRec muss gültig sein");

            return this.GetTableField(FieldName).Length;
        }

        public int FindFieldNameIndex(String FieldName) {
            if(this.FieldCount <= 0) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.FieldCount", "Keine Felder vorhanden");
            
            // Maps a result column name to its index and throws when the name is missing, so
            // callers never receive -1.
            int	ret = this.m_result.GetFieldIndex(FieldName);
            if(ret == -1) throw new CMySQLException(CMySQLException.eError.FieldNameNotFound, FieldName, this.LastSQLCommand);

            return ret;
        }

        /// <summary>Ermittelt, ob das Feld im aktuellem Resultat-Set existiert</summary>
        /// <returns>Liefert true, falls das Feld existiert, ansonsten false</returns>
        public Boolean ExistField(String FieldName) {
            // Non-throwing form of the lookup: false without a result or for an empty name.
            if(String.IsNullOrEmpty(FieldName) || this.FieldCount <= 0) return false;

            return this.m_result.GetFieldIndex(FieldName) != -1;
        }

        /// <summary>Ermittelt den Feld-Index anhand des Namens</summary>
        /// <returns>Index zum spez. Feld; ist das Feld nicht vorhanden, tritt eine Exception auf</returns>
        public int GetFieldNameIndex(String FieldName) {
            // Adds the check for an existing result before the name lookup.
            if(!HasResult) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.HasResult", "CMyRec muss ein Resultat enthalten. Wurde Select() aufgerufen?");

            return FindFieldNameIndex(FieldName);
        }

        /// <summary>Ermittelt den Feld-Name anhand des Index</summary>
        /// <returns>Name des Feldes</returns>
        public String GetFieldName(int FieldIndex) {
            if(!HasResult) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.HasResult", "CMyRec muss ein Resultat enthalten. Wurde Select() aufgerufen?");

            if(FieldIndex < 0 || FieldIndex >= FieldCount) throw new CMySQLException(CMySQLException.eError.FieldIndexOutOfRange, FieldIndex, FieldCount, LastSQLCommand);

            // A new CMyField is built from the result metadata on every call.
            return GetField(FieldIndex).Name;
        }

        /// <summary>Ermittelt die Feldlänge eines spezifizierten Feldes</summary>
        /// <returns>Liefert die Feldlänge eines spezifizierten Feldes</returns>
        public int GetFieldSize(String FieldName) {	
            if(!HasResult) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.HasResult", "CMyRec muss ein Resultat enthalten. Wurde Select() aufgerufen?");

            int	nIndex = GetFieldNameIndex(FieldName);
            return GetField(nIndex).Length;
        }

        /// <summary>Ermittelt den Feld-Typ anhand des Feld's</summary>
        /// <returns>Liefert den Feld-Typ anhand des Feld</returns>
        public eSQLType GetFieldType(String FieldName) {
            return GetFieldType(GetFieldNameIndex(FieldName));
        }

        public eSQLType GetFieldType(int FieldIndex) {
            return GetField(FieldIndex).Type;
        }

        public Type GetFieldTypeOf(String FieldName) {
            return GetFieldTypeOf(GetFieldNameIndex(FieldName));
        }

        public Type GetFieldTypeOf(int FieldIndex) {
            Type	fieldType;
            // Maps the result's field type to a .NET type; date and time types map to DateTime,
            // Guid to Guid, and any type without a case raises an exception.
            eSQLType	mysqlFieldType = this.GetFieldType(FieldIndex);

            switch(mysqlFieldType) {
                case eSQLType.Byte :
                    fieldType = typeof(Byte);
                    break;
                case eSQLType.Boolean :
                    fieldType = typeof(Boolean);
                    break;
                case eSQLType.Int16 :
                    fieldType = typeof(Int16);
                    break;
                case eSQLType.Int32 :
                    fieldType = typeof(Int32);
                    break;
                case eSQLType.Int64 :
                    fieldType = typeof(Int64);
                    break;
                case eSQLType.Double :
                    fieldType = typeof(Double);
                    break;
                case eSQLType.Currency :
                    fieldType = typeof(Decimal);
                    break;
                case eSQLType.String :
                case eSQLType.Memo :
                    fieldType = typeof(String);
                    break;
                case eSQLType.Blob :
                    fieldType = typeof(Byte[]);
                    break;
                case eSQLType.DateTime :
                case eSQLType.Time :
                case eSQLType.Date :
                    fieldType = typeof(DateTime);
                    break;

                 case eSQLType.Guid :
                    fieldType = typeof(Guid);
                    break;

               default :
                    throw new CMySQLException(CMySQLException.eError.SwitchCaseNotSpecified, mysqlFieldType);
            }

            return fieldType;
        }

        public String GetFieldTypeString(String FieldName) {
            // Type text comes from the result column, so the field must be part of the current
            // result.
            return this.GetField(FieldName).GetFieldTypeString();
        }

        public CMyField GetField(String FieldName) {
            return GetField(GetFieldNameIndex(FieldName));
        }

        public CMyField GetField(int FieldIndex) {
            if(!HasResult) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.HasResult", "CMyRec muss ein Resultat enthalten. Wurde Select() aufgerufen?");
            if(FieldIndex < 0 || FieldIndex >= FieldCount) throw new CMySQLException(CMySQLException.eError.FieldIndexOutOfRange, FieldIndex, FieldCount, LastSQLCommand);

            // Range is checked against the current result, not the table schema.
            return new CMyField(m_result.FetchField(FieldIndex));
        }
        #endregion

        #region SET Field XXX (Value) Funktionen, die für ModifyStart/End, AppendStart/End die verschiedenen Feldtypen anhand Value neu setzen
        public Boolean SetFieldOperation(String FieldName, String Function) {
            // The expression is written without quoting or escaping, so it must already be valid
            // SQL.
            return SetFieldValue(FieldName, Function, eSQLType.Unknown);
        }

        public Boolean SetFieldValue(String FieldName, String Value) {
            // The conversion follows the column type in the table schema.
            return SetFieldValue(FieldName, Value, this.GetTableFieldType(FieldName));
        }

        public Boolean SetFieldText(String FieldName, String Value) {
            // Always quoted as text, whatever the column type.
            return SetFieldValue(FieldName, Value, eSQLType.String);
        }

        public Boolean SetFieldInt16(String FieldName, Int16 Value) {
            return SetFieldValue(FieldName, Value.ToString(), eSQLType.Int16);
        }

        public Boolean SetFieldInt32(String FieldName, Int32 Value) {
            return SetFieldValue(FieldName, Value.ToString(), eSQLType.Int32);
        }

        public Boolean SetFieldInt32(String fieldName, Int32? value) {
            // A missing value goes through SetFieldNull, so a NOT NULL column gets an empty string
            // instead.
            if(value.HasValue == false) {
                return this.SetFieldNull(fieldName);
            }
            return SetFieldValue(fieldName, value.ToString(), eSQLType.Int32);
        }
        
        public Boolean SetFieldInt64(String FieldName, Int64 Value) {
            return SetFieldValue(FieldName, Value.ToString(), eSQLType.Int64);
        }

        public Boolean SetFieldDouble(String FieldName, Double Value) {
            // Invariant culture keeps the decimal point regardless of locale; at least two and at
            // most eight decimals are written, so 2 becomes 2.00 and 1.123456789 becomes
            // 1.12345679.
            return SetFieldValue(FieldName, Value.ToString("0.00######", CultureInfo.InvariantCulture), eSQLType.Double);
        }

        public Boolean SetFieldDecimal(String FieldName, Decimal Value) {
            // Same idea with up to ten decimals, so 19.5m becomes 19.50.
            return SetFieldValue(FieldName, Value.ToString("0.00########", CultureInfo.InvariantCulture), eSQLType.Currency);
        }

        public Boolean SetFieldUInt32(String FieldName, UInt32 Value) {
            // Goes through Int64 because the full unsigned 32-bit range does not fit into Int32.
            return SetFieldInt64(FieldName, Value);
        }

        public Boolean SetFieldUInt16(String FieldName, UInt16 Value) {
            return SetFieldInt32(FieldName, Value);
        }
        
        public Boolean SetFieldByte(String FieldName, Byte Value) {
            return SetFieldValue(FieldName, Value.ToString(), eSQLType.Byte);
        }

        public Boolean SetFieldBool(String FieldName, Boolean Value) {
            // Booleans are stored as 1 or 0 through the Byte path, matching GetFieldBool, which
            // treats any non-zero byte as true.
            return SetFieldValue(FieldName, (Value == true ? "1" : "0"), eSQLType.Byte);
        }

        public Boolean SetFieldBlob(String FieldName, Byte[] arr) {
            return SetFieldBuffer(FieldName, arr);
        }

        public Boolean SetFieldDate(String FieldName, CDateTime date) {
            // An invalid date is written as 0; a date-only value uses the date format, anything
            // else the date-time format. SetFieldValue then parses the text again, and if parsing
            // fails, IsPlainLiteral keeps 0 unquoted.
            String	DateValue = "0";

            if(date.Valid == true) {
                if(date.DateOnly == true) DateValue = date.ToString(CALROREX.Standard.CALROREXDateTime.eDateFormats.MYSQL_DATE);
                else DateValue = date.ToString(CALROREX.Standard.CALROREXDateTime.eDateFormats.MYSQL_DATETIME);
            }

            return SetFieldValue(FieldName, DateValue, eSQLType.DateTime);
        }

        /// <summary>
        /// Setzt eine GUID in ein Datenbank-Feld. Dieses muss als VARCHAR(37) definiert sein.
        /// </summary>
        /// <param name="FieldName">Name des Datenbank-Felds.</param>
        /// <param name="guid">GUID</param>
        public Boolean SetFieldGUID(String FieldName, System.Guid guid) {
            // The GUID is stored as text through MyDB.TextFromGUID and quoted like any string.
            String	sGUID = MyDB.TextFromGUID( guid );

            return SetFieldValue(FieldName, sGUID, eSQLType.String);
        }

        /// <summary>
        /// Setzt eine GUID in ein Datenbank-Feld. Dieses muss als VARCHAR(37) definiert sein.
        /// </summary>
        /// <param name="FieldName">Name des Datenbank-Felds.</param>
        public Boolean SetFieldGUID(String FieldName) {
            return this.SetFieldGUID(FieldName, Guid.NewGuid());
        }

        /// <summary>Setzt den angegebenen Feld-Inhalt auf NULL.</summary>
        /// <returns>true, falls das NULL-Setzen erfolgreich ist, ansonsten false</returns>
        public Boolean SetFieldNull(String FieldName) {
            // A column declared NOT NULL gets an empty string instead of NULL, so the statement
            // does not fail on the constraint; other columns get real NULL.
            if(!IsValid) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.IsValid", "CMyRec muss gültig sein");

            CMyField	pField = this.GetTableField(FieldName);

            if(pField != null && pField.NotNull == true) {
                // NotNull Felder können nicht I.O. ein NULL gesetzt werden -> gibt Fehler
                return SetFieldValue(FieldName, "", eSQLType.String);
            }

            // NULL Felder kann problemlos ein NULL gesetzt werden
            return SetFieldValue(FieldName, null, eSQLType.String);
        }

        /// <summary>Entfernt einen angegebenen Feld-Wert aus der Set-Liste.</summary>
        /// <returns>true, falls das Remove erfolgreich ist, ansonsten false</returns>
        public Boolean RemoveFieldInSetList(String FieldName) {
            // Throws when nothing is pending. The first entry whose name matches without regard to
            // case is removed, and the method returns right away, so the loop never continues over
            // the changed list.
            if(this.m_SETDataList == null || this.m_SETDataList.Count <= 0) throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.m_SETDataList", "Die Datenliste darf nicht leer sein. Es wurde keine SetField... Funktion vorgängig aufgerufen.");
			if(String.IsNullOrEmpty(FieldName)) throw new CMySQLException(CMySQLException.eError.ParameterInvalid, "FieldName", "Der Felder-Name darf nicht leer sein");

            foreach(FIELD_DATA fd in this.m_SETDataList) {
                if(String.Compare(fd.FieldName, FieldName, true) == 0) {
                    this.m_SETDataList.Remove(fd);
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Is Field XXX Funktionen, die alle Feldtypen auf NULL, Leer,.. prüfen
        /// <summary>Gibt true zurück, falls der Feld-Inhalt ein Leerstring ist, dh 0 Bytes enthält</summary>
        /// <returns><b>true</b> falls das Feld ein Leerstring enthält, ansonsten <b>false</b> (auch bei NULL)</returns>
        public Boolean IsFieldEmpty(int FieldIndex) {
            // NULL does not count as empty; only a non-null value whose text has length 0 does.
            if(FieldIndex < 0 || FieldIndex >= FieldCount) throw new CMySQLException(CMySQLException.eError.FieldIndexOutOfRange, FieldIndex, FieldCount, LastSQLCommand);

            if(IsFieldNull(FieldIndex) == true) return false;

            return( this.GetFieldText(FieldIndex).Length == 0 );
        }

        public Boolean IsFieldEmpty(String FieldName) {
            return IsFieldEmpty(GetFieldNameIndex(FieldName));
        }

        public Boolean IsFieldNull(int FieldIndex) {
            return( m_result.GetColData(FieldIndex) == null );
        }

        public Boolean IsFieldNull(String FieldName) {
            return IsFieldNull(GetFieldNameIndex(FieldName));
        }
        #endregion

        #region Get Field XXX (Index/Name) Funktionen, die alle Feldtypen (Value) holen
        /// <summary>Ermittelt den Feld-Wert in String-Format vom spezifizierten Feld, anhand Index</summary>
        /// <returns>Liefert Feld-Wert in String-Format vom spezifizierten Feld, anhand Index</returns>
        public String GetFieldValue(int FieldIndex) {
            // NULL is returned as an empty string, so callers cannot tell NULL from empty here;
            // IsFieldNull tells them apart. Non-string values are converted with the invariant
            // culture.
            Object	o = m_result.GetColData(FieldIndex);
            
            if(o == null) return ""; 

            if(o.GetType() == typeof(String)) return (String)o;

            return Convert.ToString(o, CultureInfo.InvariantCulture);
        }

        /// <summary>Ermittelt den Feld-Wert in String-Format vom spezifizierten Feld, anhand Name</summary>
        /// <returns>Liefert Feld-Wert in String-Format vom spezifizierten Feld, anhand Name</returns>
        public String GetFieldValue(String FieldName) {
            // While a write is pending, a field set by name is read back from the pending list
            // instead of the row, so code between ModifyStart and ModifyEnd sees the new values.
            // Only this name-based overload and GetFieldObject by name do so; typed getters read
            // the row.
            if(this.m_SETDataList != null && this.m_SETDataList.Count > 0) {
                foreach(FIELD_DATA fd in this.m_SETDataList) {
                    if(String.Compare(fd.FieldName, FieldName, true) == 0) {
                        if(fd.OrigValue == null) return null;
                        if(fd.FieldValue == "null") return null;
                        
                        // The surrounding quotes of the SQL fragment are stripped: after
                        // SetFieldText with abc the fragment is 'abc' and abc is returned. Escaped
                        // characters stay escaped, and values of SetFieldOperation come back as
                        // the expression text.
                        return( fd.FieldValue.Trim(new Char[] { '\'' }) );
                    }
                }
            }

            return this.GetFieldValue(this.GetFieldNameIndex(FieldName));
        }

        public object GetFieldObject(int FieldIndex) {
            return m_result.GetColData(FieldIndex);
        }
        public object GetFieldObject(String FieldName) {
            // Returns the raw value given to SetField while pending, the byte array for blobs or
            // the text for others, else the value from the row.
            if(this.m_SETDataList != null && this.m_SETDataList.Count > 0) {
                foreach(FIELD_DATA fd in this.m_SETDataList) {
                    if(String.Compare(fd.FieldName, FieldName, true) == 0) {
                        return fd.OrigValue;
                    }
                }
            }
            return this.GetFieldObject(this.GetFieldNameIndex(FieldName));
        }

        public String GetFieldText(int FieldIndex) {
            return GetFieldValue(FieldIndex);
        }

        public String GetFieldText(String FieldName) {
            return GetFieldValue(FieldName);
        }

        public Int32 GetFieldInt32(int FieldIndex) {
            // Reads through Int64 and narrows with a cast, so values outside the Int32 range are
            // not checked here.
            return (Int32)GetFieldInt64(FieldIndex);
        }

        public Int32 GetFieldInt32(String FieldName) {
            return GetFieldInt32(GetFieldNameIndex(FieldName));
        }

        public Int64 GetFieldInt64(int FieldIndex) {
            // NULL reads as 0; other values go through Convert.ToInt64, which throws for text that
            // is not a number.
            Object	o = GetFieldObject(FieldIndex);

            if(o == null) return 0; 

            return Convert.ToInt64(o);
        }

        public Int64 GetFieldInt64(String FieldName) {
            return GetFieldInt64(GetFieldNameIndex(FieldName));
        }

        public Int16 GetFieldInt16(int FieldIndex) {
            return (Int16)GetFieldInt32(FieldIndex);
        }

        public Int16 GetFieldInt16(String FieldName) {
            return GetFieldInt16(GetFieldNameIndex(FieldName));
        }

        public Double GetFieldDouble(int FieldIndex) {
            Object	o = GetFieldObject(FieldIndex);

            if(o == null) return 0; 

            return Convert.ToDouble(o);
        }

        public Double GetFieldDouble(String FieldName) {
            return GetFieldDouble(GetFieldNameIndex(FieldName));
        }

        public Decimal GetFieldDecimal(int FieldIndex) {
            Object	o = GetFieldObject(FieldIndex);

            if(o == null) return Decimal.Zero; 

            return Convert.ToDecimal(o);
        }

        public Decimal GetFieldDecimal(String FieldName) {
            return GetFieldDecimal(GetFieldNameIndex(FieldName));
        }

        public UInt32 GetFieldUInt32(int FieldIndex) {
            // Unsigned getters reuse the signed ones and cast the result.
            return (UInt32)GetFieldInt32(FieldIndex);
        }

        public UInt32 GetFieldUInt32(String FieldName) {
            return GetFieldUInt32(GetFieldNameIndex(FieldName));
        }

        public UInt16 GetFieldUInt16(int FieldIndex) {
            return (UInt16)GetFieldInt16(FieldIndex);
        }

        public UInt16 GetFieldUInt16(String FieldName) {
            return GetFieldUInt16(GetFieldNameIndex(FieldName));
        }

        public Byte GetFieldByte(int FieldIndex) {
            Object	o = GetFieldObject(FieldIndex);

            if(o == null) return 0; 

            return Convert.ToByte(o);
        }

        public Byte GetFieldByte(String FieldName) {
            return GetFieldByte(GetFieldNameIndex(FieldName));
        }

        public Boolean GetFieldBool(int FieldIndex) {
            // Any non-zero byte counts as true.
            return (GetFieldByte(FieldIndex) != 0);
        }

        public Boolean GetFieldBool(String FieldName) {
            return GetFieldBool(GetFieldNameIndex(FieldName));
        }

        public CDateTime GetFieldDate(int FieldIndex) {
            Object	o = GetFieldObject(FieldIndex);

            if(o == null) return new CDateTime(); 

            // NULL yields a default CDateTime; any other value must already be a CDateTime, since
            // it is cast rather than converted.
            return (CDateTime)o;
        }

        public CDateTime GetFieldDate(String FieldName) {
            return GetFieldDate(GetFieldNameIndex(FieldName));
        }

        public Guid GetFieldGUID(int FieldIndex) {
            if(FieldIndex < 0 || FieldIndex >= FieldCount) throw new CMySQLException(CMySQLException.eError.FieldIndexOutOfRange, FieldIndex, FieldCount, LastSQLCommand);

            // NULL and empty text both give Guid.Empty; other text is converted by
            // MyDB.GUIDFromText.
            String	sGUID = this.GetFieldText(FieldIndex);

            if(string.IsNullOrEmpty(sGUID) == true) {
                return Guid.Empty;
            }

            return MyDB.GUIDFromText(sGUID);
        }
        
        public Guid GetFieldGUID(String FieldName) {
            return GetFieldGUID(GetFieldNameIndex(FieldName));
        }

        public Byte[] GetFieldBlob(int FieldIndex) {
            // Byte arrays are returned as they are, text is converted to bytes with the result's
            // blob conversion, and NULL or other types give null.
            Object	o =m_result.GetColData(FieldIndex);

            if(o == null) return null;

            if(o.GetType() == typeof(Byte[])) return (Byte[])o;

            if(o.GetType() == typeof(String)) {
                return (Byte[])mysql_result.StringToObject((String)o, eSQLType.Blob);
            }

            return null;
        }

        public Byte[] GetFieldBlob(String FieldName) {
            return GetFieldBlob(GetFieldNameIndex(FieldName));
        }

        /// <summary>
        /// Length of the raw column data as reported by the result.
        /// </summary>
        public int GetFieldDataLen(int FieldIndex) {
            return m_result.GetColDataLength(FieldIndex);
        }
        
        public int GetFieldDataLen(String FieldName) {
            return GetFieldDataLen(GetFieldNameIndex(FieldName));
        }
        #endregion

        #region IEnumerator

        public override String ToString() {
            // Summary text with database, table, row count and field count.
            return String.Format("CMyRec: {0}.{1}  (Rows: {2}, Fields: {3}", this.DatabaseName, this.TableName, this.RecordCount, this.FieldCount);
        }
        public System.Collections.IEnumerator GetEnumerator() {
            return new CMyRecEnum(this);
        }

        [System.ComponentModel.Browsable(false)]
        public int Count {
            get {
                // The 64-bit row count is cast to int.
                return (int)this.RecordCount;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public Boolean IsSynchronized {
            get {
                return false;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public object SyncRoot {
            get {
                return this.m_SyncRoot;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public Boolean IsFixedSize {
            get {
                // The list view is fixed-size and read-only; all members that would change it
                // throw NotSupportedException.
                return true;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public Boolean IsReadOnly {
            get {
                return true;
            }
        }

        /// <summary>
        /// Copies the contents of an CMyRec to a compatible one-dimensional <see cref="System.Array"/>, starting at the specified index of the target array.
        /// </summary>
        /// <param name="array">The destination array.</param>
        /// <param name="index">The starting index in the destination array.</param>
        /// <exception cref="ArgumentOutOfRangeException"><i>index</i> is out of range.</exception>
        /// <exception cref="ArgumentException">The one-dimensional <i>array</i> is not long enough to hold all values.</exception>
        public void CopyTo(System.Array array, int index) {
            if(index < 0 || index >= this.Count) {
                throw new System.ArgumentOutOfRangeException("The index is out of range.");
            }
            if(array.Length < (this.Count - index)) {
                throw new ArgumentException("Array cannot hold all values.");
            }
            for(int i=0, iCount=this.Count-index; i<iCount; i++) {
                array.SetValue(this[i+index], i);
            }
        }

        /// <summary>
        /// Gets the element at the specified index (read-only).
        /// </summary>
        /// <param name="index">The zero-based index of the element to get.</param>
        /// <returns>A <see cref="System.Object"/> containing the specified index.</returns>
        public object this[int index] {
            get {
                return index;
            }
            set {
                throw new System.NotSupportedException();
            }
        }

        public int Add(object value) {
            throw new System.NotSupportedException();
        }

        public void Clear() {
            throw new System.NotSupportedException();
        }

        public Boolean Contains(object value) {
            for(int i=0, iCount=this.Count; i<iCount; i++) {
                if(Object.Equals(this[i], value)) return true;
            }
            return false;
        }

        public int IndexOf(object value) {
            for(int i=0, iCount=this.Count; i<iCount; i++) {
                if(Object.Equals(this[i], value)) return i;
            }
            return -1;
        }

        public void Insert(int index, object value) {
            throw new System.NotSupportedException();
        }

        public void Remove(object value) {
            throw new System.NotSupportedException();
        }

        public void RemoveAt(int index) {
            throw new System.NotSupportedException();
        }

        #endregion

        #region SetFieldData
        /// <summary>
        /// Diese Klasse hält die Daten der SET-Funktion, damit bei ModifyEnd alles in einem Query abgewickelt werden kann.
        /// </summary>
        protected class FIELD_DATA {
            /// <summary>
            /// Originaler Wert des Datenfeldes, benutzt von GetFieldXXX() Funktionen bis der Record gespeichert wird.
            /// Dies wird bei ModifyStart()/ModifyEnd() und AppendStart()/AppendEnd() verwendet.
            /// </summary>
            public Object OrigValue = null;
            
            /// <summary>Name des Datenfeldes.
            /// Dies wird bei ModifyStart()/ModifyEnd() und AppendStart()/AppendEnd() verwendet.
            /// </summary>
            public String FieldName = "";
            /// <summary>
            /// Dieser Wert wird von ModifyStart()/ModifyEnd() und AppendStart()/AppendEnd() verwendet und für Datenbank-Befehle in String-Format hinterlegt.
            /// Testwert ist z.B. null, 'Test', 'Test''sText', 123 usw.
            /// </summary>
            public String FieldValue = "";

            /// <summary>
            /// Konstruktor
            /// </summary>
            public FIELD_DATA(String name, String value, Object orig_value) {
                // All construction goes through SetData, so the name is normalized the same way in
                // both paths.
                this.SetData(name, value, orig_value);
            }
            /// <summary>
            /// Setzt die einzelnen Datenbank-Felder.
            /// </summary>
            public void SetData(String name, String value, Object orig_value) {
                // The stored name is normalized by MyDB.MakeFieldName, while lookups in
                // RemoveFieldInSetList and GetFieldValue compare it with the caller's name
                // ignoring case.
                this.FieldName = MyDB.MakeFieldName(name);
                this.FieldValue = value;
                this.OrigValue = orig_value;
            }
        }
        #endregion

        #region enums
        /// <summary>
        /// A modify runs from None to ModifyStarted, optionally to DeleteCalled through DeleteRec,
        /// and back to None in ModifyEnd. An append runs from None to AppendStarted and back in
        /// AppendEnd. Freeing the result does not reset this state.
        /// </summary>
        public enum eModifyStates {
            /// <summary>
            /// None
            /// </summary>
            None = 0,
            ModifyStarted,
            AppendStarted,
            DeleteCalled,
        }
        #endregion
    }
}
