using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using CALROREX.Standard.CALROREXDateTime;
using CALROREX.Standard.BasicFunc;

namespace CALROREX.Database.MySQL
{
    public class CMyDatabase : IDisposable
    {
        #region Private Felder
        private mysql_connection m_connection;

        #endregion Private Felder

        #region Eigenschaften

        /// <summary>
        /// Ruft eine Referenz auf das MySQL Connection Objekt ab oder legt sie fest.
        /// </summary>
        internal mysql_connection Connection
        {
            get { return m_connection; }
            private set { m_connection = value; }
        }

        #endregion Eigenschaften

        #region IDisposable Member

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Finalizer and explicit Dispose both end in Close.
            Close(disposing);
        }

        #endregion IDisposable Member

        #region public Eigenschaften

        /// <summary>
        /// Ruft den Zeiger auf die MySQL-Instanz ab.
        /// </summary>
        public CMyServer Server { get { return m_Server; } }


        /// <summary>
        /// Ruft ab, ob diese Instanz mit einem MySQL-Server verbunden ist oder nicht.
        /// </summary>
        public bool Connected { get { return (Connection != null); } }

        /// <summary>
        /// Ruft ab, ob die Datenbank geöffnet ist oder nicht.
        /// </summary>
        public bool IsOpen { get { return (Connected && (!string.IsNullOrEmpty(this.DatabaseName))); } }

        /// <summary>
        /// Ruft die Verbindungs-ID vom MySQL-Server ab.
        /// </summary>
        public int ThreadID { get { return m_nThreadID; } }


        /// <summary>
        /// Gibt den Namen der im Moment geöffneten Datenbank zurück.
        /// </summary>
        /// <returns>
        /// Der zurückgegebene Wert kann NULL sein, falls die Datenbank im Moment nicht geöffnet ist.
        /// </returns>
        public string DatabaseName 
        { 
            get { return m_sDatabaseName; }
            // Every assigned name goes through MyDB.MakeDatabaseName before it is stored.
            internal set { m_sDatabaseName = MyDB.MakeDatabaseName(value); }
        }

        /// <summary>
        /// Gibt den Pfad (Costum-Path) für die aktuelle Datenbank zurück.
        /// </summary>
        /// <returns>
        /// Falls kein Datenbankname gesetzt ist, wird ein leerer String zurückgegeben.
        /// Falls ein gültiger Datenbankname vorhanden ist gibt diese Funktion also immmer den (Costum-Path) zurück.
        /// </returns>
        public string Path
        {
            get { return GetDbPath(m_Server, this.DatabaseName); }
        }

        static string GetDbPath(CMyServer server, string dbName)
        {
            if (string.IsNullOrEmpty(dbName))
                return String.Empty;

            // Example: DataPath "C:\Data" and name "shop" give "C:\Data\DBS\shop".
            return System.IO.Path.Combine(server.DataPath, "DBS", dbName);
        }

        /// <summary>
        /// Gibt die Anzahl der von der letzen Abfrage betroffenen Zeilen zurück.
        /// </summary>
        public long AffectedRows { get { return m_nAffectedRows; } }

        /// <summary>
        /// Gibt zusätzliche Informationen über die vorhergehende Datenbankabfrage zurück.
        /// </summary>
        public string QueryInfo
        {
            get 
            {
                // Without a connection the info is empty.
                if (this.Connection == null)
                    return "";

                string sInfo = this.Connection.GetInfo();

                if (sInfo == null)
                    sInfo = "";

                // When the server sends no info for a successful statement, a summary is built,
                // e.g. "Query OK. 1 Record" or "Query OK. 3 Records".
                if (sInfo.Length == 0 && this.Connection.GetErrorCode() == 0)
                    sInfo = string.Format("Query OK. {0} Record{1}", this.AffectedRows, (this.AffectedRows != 1) ? "s" : "");

                // Time is appended in seconds with current-culture separators: 1234 ms gives " in
                // 1.23 Sec" (or "1,23" in German).
                if (sInfo.Length != 0)
                    sInfo += string.Format(" in {0} Sec", (this.QueryTime / 1000.0).ToString("###,##0.00"));

                return sInfo;
            }
        }

        /// <summary>
        /// Gibt die Zeit in Millisekunden für die vorhergehende Datenbankabfrage zurück.
        /// </summary>
        public int QueryTime { get { return m_time; } }

        /// <summary>
        /// Gibt das letzte SQL-Query zurück.
        /// </summary>
        public string LastSQLCommand { get { return m_sql; } }

        /// <summary>
        /// Gibt die Anzahl von Tabellen in der aktuellen Datenbank zurück.
        /// </summary>
        /// <returns>Anzahl von Tabellen</returns>
        public int GetTableCount()
        {
            if (!this.IsOpen)
                throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.IsOpen", "Die Datenbank muss geöffnet sein");

            int nCnt = 0;
            using (CMyRec rs = new CMyRec(this))
            {
                // The table count is the number of rows SHOW TABLES returns.
                nCnt = (int)rs.Select("SHOW TABLES");
            }
            return nCnt;
        }

        /// <summary>
        /// Gibt den letzten aufgetretenen Fehler als Beschreibung zurück.
        /// </summary>
        public string ErrorMessage 
        { 
            get { return m_sLastErrorMsg; }
            private set { m_sLastErrorMsg = value; }
        }


        /// <summary>
        /// Gibt den letzten aufgetretenen Fehlercode zurück.
        /// </summary>
        public int ErrorCode 
        { 
            get { return m_nLastErrorCode; }
            private set { m_nLastErrorCode = value; }
        }

        #endregion public Eigenschaften

        #region public Methoden

        /// <summary>
        /// Schließt die Verbindung mit der aktuellen Datenbank
        /// </summary>
        /// <returns>
        /// Der Rückgabewert ist immer true;
        /// </returns>
        public bool Close()
        {
            return Close(true);
        }

        #region Constructor
        public CMyDatabase(CMyServer server)
            : this(server, null)
        {
        }

        public CMyDatabase(CMyServer server, string DatabaseName)
        {
            this.m_Server = server;
            this.DatabaseName = DatabaseName;
        }
        #endregion

        ~CMyDatabase()
        {
            // Finalization writes the database name and hash code to the console.
            Console.WriteLine("CMyDatabase Finalizer: " + this.DatabaseName + " " + this.GetHashCode().ToString());
            Dispose(false);
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // The format reads Host::Port.Database (User); the argument indices are deliberately
            // out of order.
            return string.Format("{0}::{1}.{3} ({2})",
                this.Server.Host, this.Server.Port, this.Server.User, this.DatabaseName);
        }

        /// <summary>
        /// Prüft, ob die Verbindung zum Server noch besteht und stellt sie gegebenenfalls wieder her.
        /// </summary>
        /// <returns>Die Funktion schlägt fehl wenn zum Server keine Verbindung besteht.</returns>
        public bool Ping()
        {
            if (!this.Connected)
                return false;

            return this.Connection.Ping();
        }

        /// <summary>
        /// Prüft die Integrität einer oder aller Tabellen der angegeben Datenbank.
        /// </summary>
        /// <param name="DatabaseName">Datenbank, deren Integrität geprüft werden soll
        /// Falls der Name nicht angegeben wird, wird die aktuelle Datenbank verwendet.</param>
        /// <param name="ErrorText">gibt die Fehlermeldungen zurück</param>
        /// <returns></returns>
        public eDbCheck CheckDatabaseIntegrity(string DatabaseName, ref string ErrorText)
        {
            // A null ErrorText means no message text is collected; only the verdict is returned.
            if (ErrorText != null)
                ErrorText = "";

            if (string.IsNullOrEmpty(DatabaseName))
                DatabaseName = this.DatabaseName;

            if (string.IsNullOrEmpty(DatabaseName))
                throw new CMySQLException(CMySQLException.eError.ParameterInvalid, "DatabaseName",
                    "DatenbankName darf hier nicht mehr leer sein");

            using (CMyRec rs = new CMyRec(this))
            {
                string sql = string.Format("SHOW TABLES FROM `{0}`", DatabaseName);

                // A database without tables counts as intact.
                if (rs.Select(sql) <= 0)
                    return eDbCheck.DatabaseOk;

                if (rs.GetFieldName(0).Substring(0, 10) != "Tables_in_")
                    throw new CMySQLException(CMySQLException.eError.ValueInvalid, rs.GetFieldName(0),
                        "Der Felder-Name muss 'Tables_in_????' heissen!");

                string sCheckSQL = "";
                string sTableName = "";
                eDbCheck rc = eDbCheck.DatabaseOk;
                int nColumnMin = int.MaxValue;
                int nColumnMax = 0;

                // All tables are checked with one CHECK TABLE statement, which returns one or more
                // message rows per table.
                sCheckSQL += "CHECK TABLE \r\n";

                bool bOk = rs.MoveFirst();

                while (bOk)
                {
                    sTableName = rs.GetFieldValue(0);
                    nColumnMin = Math.Min(nColumnMin, sTableName.Length);
                    nColumnMax = Math.Max(nColumnMax, sTableName.Length);

                    sCheckSQL += " `";
                    sCheckSQL += DatabaseName;
                    sCheckSQL += "`.`";
                    sCheckSQL += sTableName;
                    sCheckSQL += "`, \r\n";
                    bOk = rs.MoveNext();
                }

                // Removes the separator after the last table, so "CHECK TABLE `db`.`a`, \r\n
                // `db`.`b`, \r\n" ends in "`db`.`b`" before FAST QUICK is appended.
                sCheckSQL = sCheckSQL.TrimEnd(new char[] { ',', ' ', '\r', '\n' });
                sCheckSQL += "\r\n FAST QUICK";

                if (rs.Select(sCheckSQL) <= 0)
                    return rc;

                if (rs.GetFieldName(0) != "Table")
                    throw new CMySQLException(CMySQLException.eError.ValueInvalid, rs.GetFieldName(0),
                        "Der Felder-Name muss 'Table' heissen!");

                if (rs.GetFieldName(2) != "Msg_type")
                    throw new CMySQLException(CMySQLException.eError.ValueInvalid, rs.GetFieldName(2),
                        "Der Felder-Name muss 'Msg_type' heissen!");

                if (rs.GetFieldName(3) != "Msg_text")
                    throw new CMySQLException(CMySQLException.eError.ValueInvalid, rs.GetFieldName(3),
                        "Der Felder-Name muss 'Msg_text' heissen!");

                bOk = rs.MoveFirst();
                while (bOk)
                {
                    // Only rows whose Msg_type is "error" (case-insensitive) affect the result.
                    // Warnings and status rows are ignored.
                    if (string.Compare(rs.GetFieldValue(2), "error", true) == 0)
                    {
                        string strTableName = rs.GetFieldValue(0);
                        string msgText = rs.GetFieldValue(3);
                        if (ErrorText != null)
                        {
                            if (ErrorText.Length > 0)
                                ErrorText += "\n";

                            // The padding is the same for every line: the spread between the
                            // shortest and longest table name. Names of 3 and 8 characters give 5
                            // spaces.
                            string sSpacePadding = new String(' ', nColumnMax - nColumnMin);
                            ErrorText += string.Format("      {0}:{1} \t{2}", strTableName, sSpacePadding, msgText);
                        }

                        // A message naming a .FRM file marks the database as not repairable. The
                        // same applies to a missing .MYD file. Any other error is repairable, but
                        // it never downgrades an earlier not-repairable verdict.
                        if (msgText.IndexOf(".FRM", StringComparison.OrdinalIgnoreCase) != -1)
                            rc = eDbCheck.DefectNotRepairable;
                        else if (msgText.IndexOf(".MYD", StringComparison.OrdinalIgnoreCase) != -1 &&
                            msgText.IndexOf(" not found ", StringComparison.OrdinalIgnoreCase) != -1)
                            rc = eDbCheck.DefectNotRepairable;
                        else if (rc != eDbCheck.DefectNotRepairable)
                            rc = eDbCheck.DefectRepairIt;
                    }

                    bOk = rs.MoveNext();
                }

                return rc;
            }
        }

        /// <summary>
        /// Öffnet (falls noch nicht geschehen) die Verbindung zum MySQL-Server
        /// und öffnet anschließend die gesetzte Datenbank.
        /// </summary>
        /// <returns>
        /// Falls die Funktion erfolgreich abschließt kann die Datenbank benutzt werden.
        /// Schlägt die Funktion fehl, wird ErrorMessage und ErrorCode gesetzt.
        /// </returns>
        public bool Open(bool bShowErrorMessageAndCheckDatabase, string DatabaseName)
        {
            // The server settings must be valid before any connect attempt.
            if (!this.Server.Valid)
                throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.Server.Valid", "this.Server muss Valid sein");

            if (DatabaseName != null)
            {
                // A different name closes the current connection. The next connect then opens the
                // new database.
                if (this.DatabaseName != DatabaseName)
                {
                    Close();
                    this.DatabaseName = DatabaseName;
                }
            }

            if (this.Connected)
            {
                //Datenbank ist geöffnet und wird auch benutzt
                if (string.IsNullOrEmpty(this.DatabaseName))
                {
                    // Vorläufige Verwendung. Es ist nur connected
                    if (Ping())
                        return this.IsOpen;           // Datenbank ist vorhanden
                }
                else
                {
                    // Datenbank ist angegeben und geöffnet
                    if (this.IsOpen && Ping())
                        return true;                    // Datenbank ist geöffnet und ist vorhanden
                }

                // Falls irgendetwas nicht funktionierte oder sich verändert hat
                Close(false);
            }

            if (Connection != null)
                throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.Connection", "this.Connection muss null sein");

            this.Connection = new mysql_connection();

            if (!this.Connection.RealConnect(
                this.Server.Host,
                this.Server.User,
                this.Server.Password,
                this.DatabaseName,
                this.Server.Port))
            {
                this.ErrorCode = this.Connection.GetErrorCode();
                this.ErrorMessage = this.Connection.GetErrorMessage();

                if (bShowErrorMessageAndCheckDatabase)
                {
                    utilUIDotNet.Util.MessageControl.ShowError(
                        string.Format("Database Connect Error\n\n{0}", this.ErrorMessage),
                        Application.ProductName);
                }

                Close(false);
                return false;
            }

            this.m_nThreadID = this.Connection.GetThreadID();

            if (this.IsOpen)
            {
                // Controlle die Datenbank
                if (bShowErrorMessageAndCheckDatabase && !this.CheckAndRepairDatabaseIntegrity(true))
                    return false;

                // The server's table cache is cleared after every fresh open of a database.
                this.Server.ClearTableCache(this);
            }

            if (string.IsNullOrEmpty(this.DatabaseName))
            {
                // With no database name, being connected counts as success.
                return this.Connected;              // Ist immerhin schon connected
            }

            return this.IsOpen;                     // Datenbank ist gefunden
        }

        /// <summary>
        /// Öffnet (falls noch nicht geschehen) die Verbindung zum MySQL-Server
        /// und öffnet anschließend die gesetzte Datenbank.
        /// </summary>
        /// <returns>
        /// Falls die Funktion erfolgreich abschließt kann die Datenbank benutzt werden.
        /// Schlägt die Funktion fehl, wird ErrorMessage und ErrorCode gesetzt.
        /// </returns>
        public bool Open(bool bShowErrorMessageAndCheckDatabase)
        {
            return Open(bShowErrorMessageAndCheckDatabase, null);
        }

        /// <summary>
        /// Öffnet (falls noch nicht geschehen) die Verbindung zum MySQL-Server
        /// und öffnet anschließend die gesetzte Datenbank.
        /// </summary>
        /// <returns>
        /// Falls die Funktion erfolgreich abschließt kann die Datenbank benutzt werden.
        /// Schlägt die Funktion fehl, wird ErrorMessage und ErrorCode gesetzt.
        /// </returns>
        public bool Open()
        {
            return Open(false, null);
        }

        /// <summary>
        /// Wechselt den angemeldeten Benutzer der Verbindung.
        /// </summary>
        /// <param name="Username">neuer User</param>
        /// <param name="Password">Passwort des neuen Users</param>
        public bool ChangeUser(string Username, string Password)
        {
            return ChangeUser(Username, Password, DatabaseName);
        }

        /// <summary>
        /// Wechselt den angemeldeten Benutzer der Verbindung.
        /// </summary>
        /// <param name="Username">neuer User</param>
        /// <param name="Password">Passwort des neuen Users</param>
        /// <param name="DatabaseName">Datenbank</param>
        public bool ChangeUser(string Username, string Password, string DatabaseName)
        {
            // Without a connection nothing is changed, and the method still reports true.
            if (!this.Connected)
                return true;

            // The server resets the session on a user change and rolls back open transactions, so
            // the tracked transaction is dropped without a rollback call, and without the finalizer
            // that would send one later.
            if (this.m_Transaction != null)
                GC.SuppressFinalize(this.m_Transaction);
            this.m_Transaction = null;
            return this.Connection.ChangeUser(Username, Password, DatabaseName);
        }

        /// <summary>
        /// Prüft die Integrität einer oder aller Tabellen der aktuellen Datenbank,
        /// und repariert sie falls nötig.
        /// </summary>
        /// <param name="bShowErrorMessage">Ist true falls Status-Meldungen angezeigt werden sollen</param>
        /// <returns>
        /// Die Funktion liefert true falls die Datenbank OK ist bzw. repariert werden konnte.
        /// False bedeutet dass die Datenbank defekt ist und NICHT repariert werden konnte.
        /// Der Benutzer muss dann seine Datensicherung zurückholen.
        /// </returns>
        public virtual bool CheckAndRepairDatabaseIntegrity(bool bShowErrorMessage)
        {
            string sErrorText = "";
            eDbCheck rcCheck = CheckDatabaseIntegrity(null, ref sErrorText);

            if (rcCheck == eDbCheck.DatabaseOk)
                return true;

            string str = "";

            if (rcCheck == eDbCheck.DefectNotRepairable)
            {
                str = string.Format("Die Datenbank {0} ist defekt und kann NICHT repariert werden!\n" +
                    "Sie müssen diese Datenbank von Ihrer Datensicherung zurückholen.\n\n\n" +
                    "Fehlerbeschreibung:\n{1}\n\n\n", this.DatabaseName, sErrorText);

                // 1017 is the code set for every failed outcome of this check.
                this.ErrorCode = 1017;
                this.ErrorMessage = str;

                if (bShowErrorMessage)
                    utilUIDotNet.Util.MessageControl.ShowError(str, Application.ProductName);

                return false;
            }

            // Frage ist die Datenbank dann jetzt repariert werden soll
            bool bUserAnswer = false;
            str = string.Format("Die Datenbank {0} ist defekt, kann aber wahrscheinlich repariert werden.\n" +
                "Erstellen Sie zuerst eine Datensicherung dieser Datenbank bevor Sie die" +
                "\nReparatur durchführen.\n\n\n" +
                "Fehlerbeschreibung:\n{1}\n\n\n" +
                "Möchten Sie die Datenbank jetzt reparieren?\n", this.DatabaseName, sErrorText);

            this.ErrorCode = 1017;
            this.ErrorMessage = str;

            if (bShowErrorMessage)
            {
                if (utilUIDotNet.Util.MessageControl.ShowYesNo(str, Application.ProductName) == DialogResult.Yes)
                    bUserAnswer = true;
            }
            else
            {
                // Without a dialog the repair runs without asking.
                bUserAnswer = true;
            }

            if (bUserAnswer)
            {
                if (this.RepairDatabase(false, true))
                    return true;

                // Eine erneute Prüfung um die aktuellen Fehler (vom defekten Index) zu erhalten
                rcCheck = this.CheckDatabaseIntegrity(null, ref sErrorText);

                str = string.Format("Die Datenbank {0} ist defekt und kann NICHT repariert werden!\n" +
                    "Sie müssen diese Datenbank von Ihrer Datensicherung zurückholen.\n\n\n" +
                    "Fehlerbeschreibung:\n{1}\n\n\n", this.DatabaseName, sErrorText);

                this.ErrorCode = 1017;
                this.ErrorMessage = str;

                if (bShowErrorMessage)
                    utilUIDotNet.Util.MessageControl.ShowError(str, Application.ProductName);
            }

            return false;
        }

        /// <summary>
        /// Führt eine Datenbankabfrage aus, gibt das Abfrageergebnis und die Anzahl der ausgelesenen
        /// bzw betroffenen Zeilen zurück.
        /// </summary>
        /// <example>
        /// Hier ein Beispiel für das Auslesen der Datensätze aus einer Tabelle.
        /// <code>
        /// using (mysql_result Result = new mysql_result(db.Connection))
        /// {
        ///   Query query = new Query(db);
        ///   db.ExecuteQuery("SELECT * FROM mytable WHERE NAME LIKE 'Mu%'", Result);
        ///   while (Result.FetchRow())
        ///   {
        ///     string Nacname = Result.GetColumnLength(0);
        ///     string Vorname = Result.GetColumnLength(1);
        ///     Console.writeLine("{0} {1}", Nachname, Vorname);
        ///   }
        /// }
        /// </code>
        /// </example>
        /// <param name="Query">Das SQL-Query zum ausführen. Es muss ein gültiges Query sein, ansonsten wird ein Fehler ausgelöst.</param>
        /// <param name="Result">Falls hier null angegeben wird, wird von dieser Funktion ein temporäres Result-Objekt (chResult) benutzt.</param>
        /// <param name="bLargeResult">Gibt an, ob die Daten mit USE_RESULT ausgelesen und als Large-Result in eine Datei zwischengespeichert werden.
        /// Diese Parameter darf nur false sein wenn das Result != null ist!</param>
        /// <returns>Die Anzahl der vom Query betroffenen Zeilen wird zurückgegeben</returns>
        internal long ExecuteQuery(string Query, ref mysql_result Result, bool bLargeResult)
        {
            // The timing and counters are reset first, so a query that throws leaves QueryTime 0,
            // AffectedRows 0 and an empty LastSQLCommand.
            m_time = 0;
            this.m_nAffectedRows = 0;
            m_sql = "";

            if (!this.Connected && !this.Open())
                throw new CMySQLException(CMySQLException.eError.MemberNotValid, "!this.Connected && !Open()", "Keine Verbindung zum MySQL-Server");

            // Die letzte Query wird in ein Attribut gecoppelt
            this.m_sql = Query.TrimEnd();

            if (string.IsNullOrEmpty(m_sql))
                throw new CMySQLException(CMySQLException.eError.MemberNotValid, "CMyDatabase.m_sql", "Die Query darf nicht leer sein");

            Standard.BasicFunc.CTimer tm = new Standard.BasicFunc.CTimer();

            this.ErrorMessage = "";
            // A nonzero return is only a signal. The real code and message are read back from the
            // connection before deciding whether to retry.
            this.ErrorCode = this.Connection.RealQuery(m_sql);

            if (this.ErrorCode != 0)
            {
                this.ErrorCode = this.Connection.GetErrorCode();
                this.ErrorMessage = this.Connection.GetErrorMessage();

                // Connection-Daten reinitialisieren, und anmelden
                if (
                    this.ErrorCode == 2013 ||           // Connection lost"
                    this.ErrorCode == 2006 ||           // MySQL server has gone away - mysql_real_connect, mysql_options and mysql_ping
                    this.ErrorCode == 2001
                   )
                {
                    this.Close(false);

                    // On a lost connection (2013, 2006, 2001) the connection is rebuilt from
                    // scratch and the statement is sent exactly once more. If the retry loses the
                    // connection again, that code is thrown here. Any other retry error falls
                    // through to the general throw below.
                    if (this.Open() || this.Connected)
                    {
                        this.ErrorCode = this.Connection.RealQuery(m_sql);
                        this.ErrorMessage = this.Connection.GetErrorMessage();

                        if (
                            this.ErrorCode == 2013 ||           // Connection lost"
                            this.ErrorCode == 2006 ||           // MySQL server has gone away - mysql_real_connect, mysql_options and mysql_ping
                            this.ErrorCode == 2001
                           )
                            throw new CMySQLException(CMySQLException.eError.ExecuteQueryFailed, this.ErrorCode, this.ErrorMessage, Query);
                    }
                }
            }

            // ErrorCode here is either the original failure or the result of the single retry. Any
            // nonzero value ends in an exception, so callers never see a failed query as a return
            // value.
            if (this.ErrorCode != 0)
            {
                string sInfo = this.QueryInfo;
                string sSQLCommand = this.m_sql;
                string sErrorMessage = this.Connection.GetErrorMessage();

                // Only the exception text is shortened. A statement of 40000 characters is
                // reported with its first 32000. m_sql keeps the full text.
                if (sSQLCommand.Length > 32000)
                    sSQLCommand = sSQLCommand.Remove(32000);

                throw new CMySQLException(CMySQLException.eError.ExecuteQueryFailed, sErrorMessage, sInfo, sSQLCommand);
            }
            else
            {
                // With no caller result, the rows are still stored or fully fetched and then
                // freed. libmysql accepts the next statement on this connection only after the
                // pending result set is consumed.
                if (Result == null)
                {
                    // Kein Result-Obekt übergeben
                    using (mysql_result chResult = new mysql_result(this.Connection))
                    {
                        if (bLargeResult)
                        {
                            chResult.UseResult();
                            while (chResult.FetchRow()) { }
                        }
                        else
                        {
                            // STORE_RESULT reads the whole result into client memory;
                            // GetAffectedRows then also reports the number of selected rows.
                            chResult.StoreResult();
                        }
                    }
                }
                else
                {
                    // Result-Obekt übergeben
                    if (bLargeResult)
                        Result.UseResult();
                    else
                        Result.StoreResult();
                }

                if (bLargeResult)
                {
                    // With USE_RESULT the row count is unknown until every row is fetched. 1
                    // serves only as a "result present" marker.
                    m_nAffectedRows = 1;
                }
                else
                {
                    //RowsAffected
                    // Anzahl der von der letzten UPDATE-, DELETE- oder INSERT-Abfrage betroffenen Datensätze
                    // Anzahl der durch die letzte SELECT-Abfrage ausgewählten Zeilen
                    // -1, falls die letzte Abfrage misslungen ist.
                    m_nAffectedRows = this.Connection.GetAffectedRows();

                    // The driver reports -1 after a failed statement. It is mapped to 0 so
                    // AffectedRows never goes negative.
                    if (m_nAffectedRows == -1)
                        m_nAffectedRows = 0;
                }

                m_time = tm.Stop();
                return m_nAffectedRows;
            }
        }

        /// <summary>
        /// Führt eine Datenbankabfrage aus, gibt das Abfrageergebnis und die Anzahl der ausgelesenen
        /// bzw betroffenen Zeilen zurück.
        /// </summary>
        /// <example>
        /// Hier ein Beispiel für das Auslesen der Datensätze aus einer Tabelle.
        /// <code>
        /// using (mysql_result Result = new mysql_result(db.Connection))
        /// {
        ///   Query query = new Query(db);
        ///   db.ExecuteQuery("SELECT * FROM mytable WHERE NAME LIKE 'Mu%'", Result);
        ///   while (Result.FetchRow())
        ///   {
        ///     string Nacname = Result.GetColumnLength(0);
        ///     string Vorname = Result.GetColumnLength(1);
        ///     Console.writeLine("{0} {1}", Nachname, Vorname);
        ///   }
        /// }
        /// </code>
        /// </example>
        /// <param name="Query">Das SQL-Query zum ausführen. Es muss ein gültiges Query sein, ansonsten wird ein Fehler ausgelöst.</param>
        /// <param name="Result">Falls hier null angegeben wird, wird von dieser Funktion ein temporäres Result-Objekt (chResult) benutzt.</param>
        /// <returns>Die Anzahl der vom Query betroffenen Zeilen wird zurückgegeben</returns>
        internal long ExecuteQuery(string Query, ref mysql_result Result)
        {
            return this.ExecuteQuery(Query, ref Result, false);
        }

        /// <summary>
        /// Führt eine Datenbankabfrage aus, gibt das Abfrageergebnis und die Anzahl der ausgelesenen
        /// bzw betroffenen Zeilen zurück.
        /// </summary>
        /// <example>
        /// Hier ein Beispiel für das Auslesen der Datensätze aus einer Tabelle.
        /// <code>
        /// using (mysql_result Result = new mysql_result(db.Connection))
        /// {
        ///   Query query = new Query(db);
        ///   db.ExecuteQuery("SELECT * FROM mytable WHERE NAME LIKE 'Mu%'", Result);
        ///   while (Result.FetchRow())
        ///   {
        ///     string Nacname = Result.GetColumnLength(0);
        ///     string Vorname = Result.GetColumnLength(1);
        ///     Console.writeLine("{0} {1}", Nachname, Vorname);
        ///   }
        /// }
        /// </code>
        /// </example>
        /// <param name="Query">Das SQL-Query zum ausführen. Es muss ein gültiges Query sein, ansonsten wird ein Fehler ausgelöst.</param>
        /// <returns>Die Anzahl der vom Query betroffenen Zeilen wird zurückgegeben</returns>
        public long ExecuteQuery(string Query)
        {
            // Generate a Query
            mysql_result Result = null;

            return this.ExecuteQuery(Query, ref Result, false);
        }

        /// <summary>
        /// Gibt nach einem InsertQuery den Auto-Increment ID-Wert der eingefügten Zeile zurück.
        /// </summary>
        /// <returns>
        /// Der Rückgabewert ist der im letzen INSERT für eine AUTO_INCREMENT-Spalte erzeugte
        /// Wert (Primärschlüssel). Wird der Wert verwendet der von einem UPDATE-Statement eingefügt
        /// wird, wird dieser Wert nicht wie bei mysql_query () verändert.
        /// 
        /// Der letzte Auto-Wert wird auf dem Server für jede Verbindung individuell gepflegt, und
        /// er wird in keinem Falle von einer anderen Verbindung verändert.
        /// </returns>
        public long GetLastInsertedID64()
        {
            // An error left by the previous statement throws instead of returning an ID that may
            // be stale.
            if (this.Connection.GetErrorCode() != 0)
                throw new CMySQLException(CMySQLException.eError.ResultUnexpected, "Fehler beim letzten AppendEnd()");

            return this.Connection.GetLastInsertedID64();
        }

        /// <summary>
        /// Gibt nach einem InsertQuery den Auto-Increment ID-Wert der eingefügten Zeile zurück.
        /// </summary>
        /// <returns>
        /// Der Rückgabewert ist der im letzen INSERT für eine AUTO_INCREMENT-Spalte erzeugte
        /// Wert (Primärschlüssel). Wird der Wert verwendet der von einem UPDATE-Statement eingefügt
        /// wird, wird dieser Wert nicht wie bei mysql_query () verändert.
        /// 
        /// Der letzte Auto-Wert wird auf dem Server für jede Verbindung individuell gepflegt, und
        /// er wird in keinem Falle von einer anderen Verbindung verändert.
        /// </returns>
        public int GetLastInsertedID()
        {
            // In the default unchecked context, IDs above 2147483647 wrap to negative values.
            return (int)GetLastInsertedID64();
        }

        /// <summary>
        /// Prüft ob es ich um ein SELECT- oder SHOW- oder CHECK- oder REPAIR- oder OPTIMIZE- ODER
        /// EXPLAIN- oder BACKUP- oder RESTORE-Query handelt.
        /// </summary>
        /// <param name="sql">sql-Statement-Text</param>
        /// <returns>true oder false</returns>
        public bool IsSelectQuery(string sql)
        {
            // Statements under 10 characters are never treated as returning rows, e.g. "SELECT 1;"
            // with 9 characters returns false.
            if (string.IsNullOrEmpty(sql) || sql.Length < 10)
                return false;

            // CR and LF become spaces, so "SELECT\r\n*" still matches "SELECT ". Tabs are not
            // replaced.
            sql = sql.ToUpper();
            sql = sql.Replace('\r', ' ');
            sql = sql.Replace('\n', ' ');

            if (sql.StartsWith("SELECT ", StringComparison.OrdinalIgnoreCase))
            {
                // SELECT ... INTO OUTFILE and INTO DUMPFILE throw instead of returning false.
                if (sql.IndexOf(" INTO OUTFILE ") != -1)
                    throw new CMySQLException(CMySQLException.eError.ParameterInvalid, "sql",
                        "Das Statement SELECT INTO OUTFILE ist nicht erlaubt.");

                if (sql.IndexOf(" INTO DUMPFILE ") != -1)
                    throw new CMySQLException(CMySQLException.eError.ParameterInvalid, "sql",
                        "Das Statement SELECT INTO DUMPFILE ist nicht erlaubt.");

                return true;
            }

            if (sql.StartsWith("SHOW ", StringComparison.OrdinalIgnoreCase))
                return true;

            if (sql.StartsWith("CHECK ", StringComparison.OrdinalIgnoreCase))
                return true;

            if (sql.StartsWith("REPAIR ", StringComparison.OrdinalIgnoreCase))
                return true;

            if (sql.StartsWith("OPTIMIZE ", StringComparison.OrdinalIgnoreCase))
                return true;

            if (sql.StartsWith("EXPLAIN ", StringComparison.OrdinalIgnoreCase))
                return true;

            if (sql.StartsWith("BACKUP ", StringComparison.OrdinalIgnoreCase))
                return true;

            if (sql.StartsWith("RESTORE ", StringComparison.OrdinalIgnoreCase))
                return true;

            if (sql.StartsWith("DESCRIBE ", StringComparison.OrdinalIgnoreCase))
                return true;

            if (sql.StartsWith("ANALYZE ", StringComparison.OrdinalIgnoreCase))
                return true;

            // HANDLER counts only when it reads rows.
            if (sql.StartsWith("HANDLER ", StringComparison.OrdinalIgnoreCase) && sql.IndexOf(" READ ") != -1)
                return true;

            // Für das UNION ist auch ein Ergebnis-Datensatz zu rechnen.
            if (sql.IndexOf(" UNION ") != -1)
                return true;

            return false;
        }

        /// <summary>
        /// Prüft ob es sich um ein UPDATE- oder DELETE- oder INSERT- oder REPALCE-Query handelt.
        /// (Prüft ob der Inhalt von Tabellen verändert wird)
        /// </summary>
        /// <param name="sql">Das SQL-Query zum ausführen.</param>
        /// <returns>true oder false</returns>
        public bool IsUpdateQuery(string sql)
        {
            if (string.IsNullOrEmpty(sql) || sql.Length < 6)
                return false;

            sql = sql.ToUpper();
            sql = sql.Replace('\r', ' ');
            sql = sql.Replace('\n', ' ');

            if (sql.StartsWith("UPDATE ", StringComparison.OrdinalIgnoreCase))
                return true;

            if (sql.StartsWith("DELETE ", StringComparison.OrdinalIgnoreCase))
                return true;

            if (sql.StartsWith("INSERT ", StringComparison.OrdinalIgnoreCase))
                return true;

            if (sql.StartsWith("REPLACE ", StringComparison.OrdinalIgnoreCase))
                return true;

            if (sql.StartsWith("LOAD DATA ", StringComparison.OrdinalIgnoreCase))
                return true;

            return false;
        }

        public bool IsInCharacterClass(eCharacterClass eClass, int iChar)
        {
            // Zeichen, die ohne Server-Abfrage geprüft werden
            const string Gross = "ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÜÈÀÉ";
            const string Klein = "abcdefghijklmnopqrstuvwxyzäöüèàé";
            const string Digits = "0123456789";

            // Kein char nach MySQL
            if (iChar > 255)
                return false;

            char ch = (char)iChar;

            // Keine gültiger Klassen-Code
            if (eClass >= eCharacterClass.ClassCount)
                return false;

            if (!this.IsOpen)
                throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.IsOpen", "Die Datenbank muss geöffnet sein");

            if (eClass == eCharacterClass.alnum)
            {
                // The space character is never alphanumeric. Letters and digits in the fixed lists
                // are answered without a server round trip.
                if (ch == ' ')
                    return false;

                if ((Digits + Klein + Gross).IndexOf(ch) != -1)
                    return true;
            }
            else if (eClass == eCharacterClass.digit)
            {
                // Digit checks are answered locally only, with no server query.
                if ((Digits).IndexOf(ch) != -1)
                    return true;

                return false;
            }

            // The order of these names must match the eCharacterClass values; the enum value is
            // used as the index.
            string[] sClass = new string[] {
                "alnum",
                "alpha",
                "blank",
                "cntrl",
                "digit",
                "graph",
                "lower",
                "print",
                "punct",
                "space",
                "upper",
                "xdigit" };

            string sCharToCheck = MakeRealEscapeString(ch);
            // Anything not settled locally is asked of the server with a POSIX class in REGEXP,
            // e.g. SELECT 'x' REGEXP '[[:punct:]]'.
            string strQuery = string.Format("SELECT '{0}' REGEXP '[[:{1}:]]' AS RESULT", sCharToCheck, sClass[(int)eClass]);

            using (CMyRec rs = new CMyRec(this))
            {
                if (rs.Select(strQuery) > 0 && rs.GetFieldInt64("RESULT") != 0)
                    return true;
            }

            return false;
        }


        /// <summary>
        /// Liefert den Text zurück, in dem die Sonderzeichen zum Export behandelt werden, z.b "a\b"c"
        /// </summary>
        /// <param name="Buffer">Der Text, der behandelt werden soll</param>
        /// <returns>Der behandelte Text</returns>
        public string MakeRealEscapeString(byte[] Buffer)
        {
            if (Buffer == null || Buffer.Length == 0)
                return "";

            // mysql_real_escape_string needs room for 2 * length + 1 characters. 2 * (length + 1)
            // covers that: 5 bytes reserve 12.
            StringBuilder Buf = new StringBuilder(2 * (Buffer.Length + 1));
            LibMySQL.mysql_real_escape_string(this.Connection.m_mysql, Buf, Buffer, Buffer.Length);

            return Buf.ToString();
        }

        /// <summary>
        /// Liefert den Text zurück, in dem die Sonderzeichen zum Export behandelt werden, z.b "a\b"c"
        /// </summary>
        /// <param name="ch">Das Zeichen, das behandelt werden soll</param>
        /// <returns>Der behandelte Text</returns>
        public string MakeRealEscapeString(char ch)
        {
            // The cast keeps only the low byte of the char. IsInCharacterClass calls this only for
            // values up to 255.
            byte[] Buffer = { (byte)ch };
            return this.MakeRealEscapeString(Buffer);
        }

        /// <summary>
        /// Liefert den Text zurück, in dem die Sonderzeichen zum Export behandelt werden, z.b "a\b"c"
        /// </summary>
        /// <param name="Text">Der Text, der behandelt werden soll</param>
        /// <returns>Der behandelte Text</returns>
        public string MakeRealEscapeString(string Text)
        {
            if (string.IsNullOrEmpty(Text))
                return "";

            StringBuilder rBuf = new StringBuilder(2 * (Text.Length + 1));
            LibMySQL.mysql_real_escape_string(this.Connection.m_mysql, rBuf, Text, Text.Length);

            return rBuf.ToString();
        }

        /// <summary>
        /// Liefert den Text zurück, in dem die Sonderzeichen zum Export behandelt werden, z.b "a\b"c"
        /// </summary>
        /// <param name="from">Der Text, der behandelt werden soll</param>
        /// <param name="to">string Builder für das Ergebnis</param>
        /// <returns>string Builder (z.B. wenn zugewiesene im Parameter "to" zu klein war)</returns>
        public StringBuilder MakeRealEscapeString(StringBuilder from, StringBuilder to)
        {
            // The caller must use the returned builder. When `to` is too small a new builder is
            // returned, and the one passed in is left cleared and unused.
            to.Length = 0;

            if (from == null || from.Length <= 0)
                return to;

            int ToLen = (2 * (from.Length + 1));
            if (to.Capacity < ToLen)
                to = new StringBuilder(ToLen);

            LibMySQL.mysql_real_escape_string(this.Connection.m_mysql, to, from, from.Length);

            return to;
        }

        /// <summary>
        /// Gibt die Tabellennamen der aktuellen Datenbank zurück.
        /// </summary>
        /// <param name="LikeWild">Tabellennamen-Filter (Wildcat-Format) können auch gesetzt werden.</param>
        /// <returns>Tabellennamen der aktuellen Datenbank</returns>
        public string GetTables(string LikeWild)
        {
            if (!this.IsOpen)
                throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.IsOpen", "Die Datenbank muss geöffnet sein");

            string tables;

            using (CMyRec rs = new CMyRec(this))
            {
                string strQuery = "SHOW TABLES";
                if (!string.IsNullOrEmpty(LikeWild))
                    strQuery = string.Format("SHOW TABLES LIKE '{0}'", MakeRealEscapeString(LikeWild));

                tables = "";

                if (rs.Select(strQuery) <= 0)
                    return tables;

                if (!rs.GetFieldName(0).StartsWith("Tables_in_", StringComparison.OrdinalIgnoreCase))
                    throw new CMySQLException(CMySQLException.eError.ValueInvalid, "rs.GetFieldName (0)",
                        "Der Feldername muss mit 'Tables_in_' beginnen");

                bool bOk = rs.MoveFirst();

                while (bOk)
                {
                    // The result is a comma-separated list of backtick-quoted names, e.g.
                    // "`a`,`b`". It is empty when there are no tables, and other methods split it
                    // on ','.
                    tables += "`" + rs.GetFieldValue(0) + "`,";
                    bOk = rs.MoveNext();
                }

                tables = tables.TrimEnd(new char[] { ',' });

            }

            return tables;
        }

        /// <summary>
        /// Gibt die Tabellennamen der aktuellen Datenbank zurück.
        /// </summary>
        /// <returns>Tabellennamen der aktuellen Datenbank</returns>
        public string GetTables()
        {
            return GetTables(null);
        }

        /// <summary>
        /// Prüft, ob die Tabelle in der aktuell geöffneten Datenbank vorhanden ist
        /// </summary>
        /// <param name="TableName">Name der Tabelle</param>
        /// <returns>True oder false</returns>
        public bool ExistTable(string TableName)
        {
            if (!IsOpen)
                throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.IsOpen", "Die Datenbank muss geöffnet sein");

            if (string.IsNullOrEmpty(TableName))
                throw new CMySQLException(CMySQLException.eError.ParameterInvalid, "TableName", "Der Tabellen-Name darf nicht leer sein");

            // Existence is answered through the server's table cache. A non-null registration
            // means the table exists.
            return (this.Server.TABLE_CACHE.Register(this, TableName) != null);
        }

        /// <summary>
        /// Löscht die Tabelle in der aktuell geöffneten Datenbank
        /// </summary>
        /// <param name="TableName">Name der Tabelle</param>
        /// <returns>Tabelle existiert noch</returns>
        public bool RemoveTable(string TableName)
        {
            if (!IsOpen)
                throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.IsOpen", "Die Datenbank muss geöffnet sein");

            if (string.IsNullOrEmpty(TableName))
                throw new CMySQLException(CMySQLException.eError.ParameterInvalid, "TableName", "Der Tabellen-Name darf nicht leer sein");

            // The cache entry is dropped before the DROP, so the following ExistTable does not
            // return a stale entry.
            this.Server.ClearTableCache(TableName);

            string strQry = string.Format("DROP TABLE IF EXISTS {0}.{1}", this.DatabaseName, TableName);
            ExecuteQuery(strQry);

            // true means the table still exists after the DROP.
            return ExistTable(TableName);
        }

        public CMyTable GetTable(string TableName)
        {
            if (!IsOpen)
                throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.IsOpen", "Die Datenbank muss geöffnet sein");

            if (string.IsNullOrEmpty(TableName))
                throw new CMySQLException(CMySQLException.eError.ParameterInvalid, "TableName", "Der Tabellen-Name darf nicht leer sein");

            return new CMyTable(this, TableName);
        }

        /// <summary>
        /// Schreibt die gesamten (im IMS) gelesenen Adressdaten in eine Text-Datei (*.csv)
        /// </summary>
        /// <param name="FileName">Datei-Name der zu schreibende Datei</param>
        /// <param name="TableName">Name der Tabelle, die in die Datei geschrieben wird</param>
        /// <param name="bWriteHeaderLine">True, falls erste Zeile mit die Felder_Namen eingefügt werden soll</param>
        /// <param name="sql">Dump in ein spezielles Format (Join)</param>
        /// <param name="FieldTerminator"></param>
        /// <param name="FieldsEnclosed"></param>
        /// <param name="LineTerminator"></param>
        /// <param name="ProgCtrl">Fortschrittsanzeigebalken. Kann auch null sein.</param>
        /// <returns>
        /// Die Anzahl der geschriebenen Adress-Datensätze wird zurückgeliefert.
        /// Im Fehlerfall ist der Rückgabewert -1
        /// </returns>
        public long DumpTable(string FileName, string TableName, bool bWriteHeaderLine,
                        string sql, string FieldTerminator, string FieldsEnclosed, string LineTerminator, ProgressBar ProgCtrl)
        {
            m_time = 0;

            if (!IsOpen)
                throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.IsOpen", "Die Datenbank muss geöffnet sein");

            if (string.IsNullOrEmpty(TableName))
                throw new CMySQLException(CMySQLException.eError.ParameterInvalid, "TableName", "Der Tabellen-Name darf nicht leer sein");

            if (string.IsNullOrEmpty(FileName))
                throw new CMySQLException(CMySQLException.eError.ParameterInvalid, "FileName", "Der FileName darf nicht leer sein");

            if (string.IsNullOrEmpty(FieldTerminator))
                FieldTerminator = ",";

            if (string.IsNullOrEmpty(FieldsEnclosed))
                FieldsEnclosed = @"""";

            if (string.IsNullOrEmpty(LineTerminator))
                LineTerminator = "\r\n";

            int cnt = 0;

            using (System.IO.StreamWriter sw = System.IO.File.CreateText(FileName))
            {
                // Progress advances every iShow rows, at least 100. With Maximum 50000 the step is
                // 500.
                int iShow = 100;

                Standard.BasicFunc.CTimer tm = new Standard.BasicFunc.CTimer();

                if (ProgCtrl != null)
                    iShow = Math.Max(100, ProgCtrl.Maximum / 100);

                using (CMyRec rs = new CMyRec(this, TableName))
                {

                    // On -1 the output file has already been created and stays empty.
                    if (!rs.SelectLargeResult(sql))
                        return -1;

                    int nFeldCount = rs.FieldCount;
                    StringBuilder strBuffer = new StringBuilder(2048);

                    if (bWriteHeaderLine)
                    {

                        // Write the header line
                        for (int i = 0; i < nFeldCount; i++)
                        {
                            CMyField field = rs.GetField(i);
                            if (i > 0)
                                strBuffer.Append(FieldTerminator);

                            // Header names are written enclosed but not escaped.
                            strBuffer.Append(FieldsEnclosed); strBuffer.Append(field.Name); strBuffer.Append(FieldsEnclosed);
                        }

                        strBuffer.Append(LineTerminator);
                        sw.Write(strBuffer);
                    }

                    bool bMoveOk = rs.MoveFirst();
                    while (bMoveOk)
                    {
                        strBuffer.Length = 0;   // Alten Inhalt Löschen

                        for (int i = 0; i < nFeldCount; i++)
                        {
                            string strVal = rs.GetFieldValue(i);

                            if (i > 0)
                                strBuffer.Append(FieldTerminator);

                            if (rs.IsFieldNull(i))
                            {
                                // NULL-Wert
                                strBuffer.Append(@"\N");
                            }
                            else
                            {
                                // Normaler Wert
                                strBuffer.Append(FieldsEnclosed);
                                strBuffer.Append(MyDB.MakeEscapeString(strVal));
                                strBuffer.Append(FieldsEnclosed);
                            }
                        }

                        strBuffer.Append(LineTerminator);
                        sw.Write(strBuffer);
                        cnt++;

                        if (ProgCtrl != null && ((cnt % iShow) == 0))
                            ProgCtrl.Increment(iShow);

                        bMoveOk = rs.MoveNext();
                    }

                    // Adds the rows left after the last full step: 1234 rows with step 100 give 12
                    // steps of 100 plus 34.
                    if (ProgCtrl != null)
                        ProgCtrl.Increment(cnt % iShow);

                    // QueryTime covers only a completed dump; it stays 0 when the select fails.
                    m_time = tm.Stop();

                }

            }

            return cnt;
        }

        /// <summary>
        /// Schreibt die gesamten (im IMS) gelesenen Adressdaten in eine Text-Datei (*.csv).
        /// </summary>
        /// <param name="FileName">Datei-Name der zu schreibende Datei</param>
        /// <param name="TableName">Name der Tabelle, die in die Datei geschrieben wird</param>
        /// <param name="bWriteHeaderLine">True, falls erste Zeile mit die Felder_Namen eingefügt werden soll</param>
        /// <returns>
        /// Die Anzahl der geschriebenen Adress-Datensätze wird zurückgeliefert.
        /// Im Fehlerfall ist der Rückgabewert -1
        /// </returns>
        public long DumpTable(string FileName, string TableName, bool bWriteHeaderLine)
        {
            return DumpTable(FileName, TableName, bWriteHeaderLine, "", ",", @"""", "\r\n", null);
        }

        /// <summary>
        /// Startet eine Transaktion oder eine Dummy-Transaktion, die nichts bewirkt.
        /// </summary>
        /// <param name="bDummyTransaktion"></param>
        public void TransactionBegin(bool bDummyTransaktion)
        {
            // Transaktion schon gestartet
            if (!bDummyTransaktion && TransactionActive)
                throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.TransactionActive", "Es gibt bereits eine aktive Transaktion.");

            m_Transaction = new CTrans(this, (bDummyTransaktion) ? CTrans.eTransType.NothingTodo : CTrans.eTransType.Transaction, false);
            m_Transaction.Begin();
        }

        public void TransactionBegin()
        {
            TransactionBegin(false);
        }

        public void TransactionCommit()
        {
            // A dummy transaction is active as well. m_Transaction is cleared in finally even
            // when Commit throws.
            if (!this.TransactionActive)
                throw new CMySQLException(CMySQLException.eError.MemberNotValid, "!this.TransactionActive", "Es gibt keine aktive Transaktion.");

            try
            {
                m_Transaction.Commit();
            }
            finally
            {
                m_Transaction = null;
            }
        }

        public void TransactionRollback()
        {
            if (!this.TransactionActive)
                throw new CMySQLException(CMySQLException.eError.MemberNotValid, "!this.TransactionActive", "Es gibt keine aktive Transaktion.");

            try
            {
                m_Transaction.Rollback();
            }
            finally
            {
                m_Transaction = null;
            }
        }

        public bool TransactionActive
        {
            get { return m_Transaction != null; }
        }

        /// <summary>
        /// Sucht die Userbezeichnung der auf der angegebenen Datenbank (Links in MySQL) verwaltenden
        /// aktiven Clients raus.
        /// </summary>
        /// <param name="bThisExcluded">Das Objekt, für das die Methode aufgerufen wird, soll nicht ermittelt werden</param>
        /// <returns></returns>
        public string[] GetActivUsers(bool bThisExcluded)
        {
            // Zunächst die Verbindung zum SQL-Server herstellen
            if (!Open(false) && !this.Connected)
                throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.IsOpen, this.Connected", "Die Datenbank muss geöffnet oder Connected sein");

            List<string> lstUsers = new List<string>();

            // The process list is read over a second connection built from a copy of the server
            // settings. This object's connection is not used for it.
            using (CMyDatabase db2 = new CMyDatabase(Server.CopyForMultiThreading()))
            {
                if (!db2.Open(false) && !db2.Connected)
                    return new string[] { };

                using (CMyRec rs2 = new CMyRec(db2))
                {
                    String sUser = Server.User;
                    SearchString ss = new SearchString();

                    bool bOk = rs2.Select("SHOW PROCESSLIST") > 0;
                    while (bOk)
                    {
                        if (string.Compare(rs2.GetFieldText("db"), this.DatabaseName, true) == 0)
                        {
                            string strUser = rs2.GetFieldText("User");
                            // The exclusion compares only the first 16 characters of the user
                            // name, case-insensitively. Every process of the same user is
                            // excluded, not only this connection.
                            if (!bThisExcluded || string.Compare(strUser, 0, sUser, 0, 16, true) != 0)
                            {
                                // The name is cut at the first underscore, so "meier_2" is listed
                                // as "meier".
                                if (strUser.IndexOf('_') != -1)
                                    strUser = strUser.Substring(0, strUser.IndexOf('_'));

                                ss.StringToFind = strUser;

                                // SearchString makes the duplicate check case-insensitive.
                                if (!lstUsers.Exists(ss.Find))
                                    lstUsers.Add(strUser);
                            }
                        }

                        bOk = rs2.MoveNext();
                    }
                }
            }

            // die returnierende Liste erzeugen
            string[] users = new string[lstUsers.Count];
            lstUsers.CopyTo(users);
            return users;
        }

        /// <summary>
        /// Ermittelt die Anzahl der aktiven Benutzer der aktuellen Datenbank
        /// </summary>
        /// <param name="bThisExcluded"></param>
        /// <returns></returns>
        public int CountUsersOnThisDatabase(bool bThisExcluded)
        {
            return GetActivUsers(bThisExcluded).Length;
        }

        /// <summary>
        /// ermittelt ob die angegebene Datenbank momentan in Benutzung ist
        /// </summary>
        /// <returns></returns>
        public bool IsDatabaseInUse()
        {
            return (CountUsersOnThisDatabase(true) > 0);
        }

        /// <summary>
        /// Komprimiert die aktuelle Datenbank-Tabellen
        /// </summary>
        /// <param name="bCompressOnly">false: stattdessen wird RepairDatabase aufgerufen</param>
        /// <returns></returns>
        public bool CompressDatabase(bool bCompressOnly)
        {
            if (!IsOpen)
                throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.IsOpen", "Die Datenbank muss geöffnet sein");

            string tables = GetTables();

            if (string.IsNullOrEmpty(tables))
                throw new CMySQLException(CMySQLException.eError.ValueInvalid, "tables", "GetTables() lieferte keine Tabellen-Namen");

            // With bCompressOnly false the tables are repaired instead, and no OPTIMIZE runs.
            if (!bCompressOnly)
                return RepairDatabase(false, false);

            using (CMyRec rs = new CMyRec(this))
            {
                foreach (string Table in tables.Split(new char[] { ',' }))
                {
                    string strQuery = string.Format("OPTIMIZE TABLE {0}", Table);

                    // A progress handler that returns true stops optimizing and the method returns
                    // false.
                    if (SetProgressMessage(string.Format("Optimiere Tabelle: {0}.{1}",
                        this.DatabaseName.ToUpper(), Table.Trim(new char[] { '`', ' ' }).ToUpper())))
                        return false;

                    rs.Select(strQuery);

                    if (rs.GetFieldName(3) != "Msg_text")
                        throw new CMySQLException(CMySQLException.eError.ValueInvalid, rs.GetFieldName(3),
                            "Der Felder-Name muss 'Msg_text' heissen!");

                    if (rs.GetFieldName(2) != "Msg_type")
                        throw new CMySQLException(CMySQLException.eError.ValueInvalid, rs.GetFieldName(2),
                            "Der Felder-Name muss 'Msg_type' heissen!");

                    bool bOk = rs.MoveFirst();
                    while (bOk)
                    {
                        string msgType = rs.GetFieldText("Msg_type").ToLower();
                        string msgText = rs.GetFieldText("Msg_text").ToLower();

                        // Any error row from OPTIMIZE aborts the whole run with an exception.
                        if (msgType == "error")
                        {
                            // Es ist ein Fehler aufgetreten. Fehlercode und -meldung ausgeben, zurück
                            throw new CMySQLException(CMySQLException.eError.ResultUnexpected, string.Format
                                ("Fehler nach CompressDatabase().\r\n    Query: {0}\r\n    Fehler: {1}\r\n",
                                strQuery, msgText));
                        }

                        bOk = rs.MoveNext();
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Repariert die Tabellen der aktuellen Datenbank
        /// </summary>
        /// <param name="bBuildNew">Repariert mit USE_FRM statt EXTENDED</param>
        /// <param name="bRepairOnlyDefectTables">Prüft zuerst die Integrität der Datenbank und repariert nur defekte Tabllen</param>
        /// <returns>true falls die Reparierung erfolgreich abgeschlossen wurde</returns>
        public bool RepairDatabase(bool bBuildNew, bool bRepairOnlyDefectTables)
        {
            if (!IsOpen)
                throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.IsOpen", "Die Datenbank muss geöffnet sein");

            string tables = GetTables();

            if (string.IsNullOrEmpty(tables))
                throw new CMySQLException(CMySQLException.eError.ValueInvalid, "tables", "GetTables() lieferte keine Tabellen-Namen");

            if (bRepairOnlyDefectTables)
            {
                using (CMyRec rs = new CMyRec(this))
                {
                    // The backtick list from GetTables is used directly as the table list of CHECK
                    // TABLE.
                    string strQuery = string.Format("CHECK TABLE {0} FAST QUICK", tables);

                    if (SetProgressMessage(string.Format("Prüfe Tabellen der Datenbank: {0}",
                        this.DatabaseName.ToUpper())))
                        return false;

                    rs.Select(strQuery);

                    if (rs.GetFieldName(0) != "Table")
                        throw new CMySQLException(CMySQLException.eError.ValueInvalid, rs.GetFieldName(0),
                            "Der Felder-Name muss 'Table' heissen!");

                    if (rs.GetFieldName(3) != "Msg_text")
                        throw new CMySQLException(CMySQLException.eError.ValueInvalid, rs.GetFieldName(3),
                            "Der Felder-Name muss 'Msg_text' heissen!");

                    if (rs.GetFieldName(2) != "Msg_type")
                        throw new CMySQLException(CMySQLException.eError.ValueInvalid, rs.GetFieldName(2),
                            "Der Felder-Name muss 'Msg_type' heissen!");

                    tables = "";
                    bool bOk = rs.MoveFirst();
                    while (bOk)
                    {
                        if (string.Compare(rs.GetFieldValue(2), "error", true) == 0)
                        {
                            // The Table column of CHECK TABLE holds "database.table", so the
                            // repair list is built from qualified names. Each name is taken once
                            // even if several error rows name it.
                            string s = rs.GetFieldValue(0) + ",";

                            if (tables.IndexOf(s) == -1)
                                tables += s;
                        }

                        bOk = rs.MoveNext();
                    }

                    tables = tables.TrimEnd(new char[] { ',' });
                    // Kein Fehler
                    if (tables.Length == 0)
                        return true;

                }
            }

            if (string.IsNullOrEmpty(tables))
                throw new CMySQLException(CMySQLException.eError.ValueInvalid, "tables", "Keine Tabellen?");

            bool bRepairSuccessful = true;

            using (CMyRec rs = new CMyRec(this))
            {
                foreach (string Table in tables.Split(new char[] { ',' }))
                {
                    string strQuery = string.Format("REPAIR TABLE \r\n {0} \r\n {1}", Table, bBuildNew ? "USE_FRM" : "EXTENDED");

                    // A progress handler that returns true aborts the repair with false. Tables
                    // already repaired stay repaired.
                    if (SetProgressMessage(string.Format("Repariere Tabelle: {0}.{1}", this.DatabaseName.ToUpper(),
                        Table.Trim(new char[] { '`', ' ' }).ToUpper())))
                        return false;

                    rs.Select(strQuery);

                    if (rs.GetFieldName(0) != "Table")
                        throw new CMySQLException(CMySQLException.eError.ValueInvalid, rs.GetFieldName(0),
                            "Der Felder-Name muss 'Table' heissen!");

                    if (rs.GetFieldName(3) != "Msg_text")
                        throw new CMySQLException(CMySQLException.eError.ValueInvalid, rs.GetFieldName(3),
                            "Der Felder-Name muss 'Msg_text' heissen!");

                    if (rs.GetFieldName(2) != "Msg_type")
                        throw new CMySQLException(CMySQLException.eError.ValueInvalid, rs.GetFieldName(2),
                            "Der Felder-Name muss 'Msg_type' heissen!");

                    bool bOk = rs.MoveFirst();
                    while (bOk)
                    {
                        string msgType = rs.GetFieldText("Msg_type").ToLower();
                        string msgText = rs.GetFieldText("Msg_text").ToLower();

                        // A table counts as failed on any error row, or on a status row whose text
                        // is not "ok". The first failing row stops reading that table's rows, and
                        // the next table is still repaired.
                        if (msgType == "error" || (msgType == "status" && msgText != "ok"))
                        {
                            bRepairSuccessful = false;
                            break;
                        }

                        bOk = rs.MoveNext();
                    }

                }
            }

            // The first pass uses EXTENDED. If any table fails, the whole pass is repeated once
            // with USE_FRM. The second call has bBuildNew true, so it cannot recurse again.
            if (!bRepairSuccessful && !bBuildNew)
                return RepairDatabase(true, bRepairOnlyDefectTables);

            // The result comes from a fresh integrity check, not from the repair messages. A null
            // ErrorText skips message collection.
            string sErrorText = null;
            return (CheckDatabaseIntegrity(null, ref sErrorText) == eDbCheck.DatabaseOk);
        }

        /// <summary>
        /// Repariert die Tabellen der aktuellen Datenbank
        /// </summary>
        /// <returns></returns>
        public bool RepairDatabase()
        {
            return RepairDatabase(false, false);
        }

        /// <summary>
        /// Übergibt einen Text (z.B. Tabellenname) der in einem ProgressDialog angezeigt werden
        /// soll.
        /// </summary>
        /// <param name="text">Text</param>
        public bool SetProgressMessage(string text)
        {
            // A handler returning true asks the running operation to stop. Without a handler,
            // nothing is ever cancelled.
            if (ProgressMessageEvent != null)
                return ProgressMessageEvent(text);

            return false;
        }

        /// <summary>
        /// Ermittel die Menge der von der Datenbank belegten Files auf Platte inclusive Index-Daten
        /// </summary>
        /// <returns></returns>
        public long GetDBSize()
        {
            if (!IsOpen)
                throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.IsOpen", "Die Datenbank muss geöffnet sein");

            long lSize = 0;

            using (CMyRec rs = new CMyRec(this))
            {
                string strQuery = "SHOW TABLE STATUS";

                // A database without tables returns no status rows and throws here.
                if (rs.Select(strQuery) <= 0)
                    throw new CMySQLException(CMySQLException.eError.ResultUnexpected, "SHOW TABLE STATUS muss ein Resultat liefern");

                bool bOk = rs.MoveFirst();
                while (bOk)
                {
                    // The size in bytes is the sum of data and index lengths over all tables.
                    lSize += rs.GetFieldInt64("Data_length");
                    lSize += rs.GetFieldInt64("Index_length");
                    bOk = rs.MoveNext();
                }
            }

            return lSize;
        }


        /// <summary>
        /// Ändert den Typ der Tabellen
        /// </summary>
        /// <param name="EngineType">Typ der Tabelle</param>
        public void ChangeEngineType(eEngineTypes EngineType)
        {
            if (string.IsNullOrEmpty(this.DatabaseName))
                throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.DatabaseName",
                    "Der Datenbank-Name darf nicht leer sein");

            // The connection is closed and reopened so the ALTER statements run on a fresh
            // connection. It is closed again at the end, so callers must reopen.
            Close();
            if (!IsOpen && !Open(false, null))
                throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.IsOpen", "Die Datenbank muss geöffnet sein");

            string[] tabellen = GetTables().Split(new char[] { ',' });
            string sql = "";
            string sDatabaseName = this.DatabaseName;
            string sEngineType = EngineType.ToString();
            foreach (string sTabel in tabellen)
            {
                string stabname = sTabel.Trim(new char[] { ' ', '`', ',' }).ToUpper();
                if (!string.IsNullOrEmpty(stabname))
                {
                    // Names are trimmed of backticks and upper-cased before being quoted again.
                    sql = string.Format("ALTER TABLE `{0}`.`{1}` ENGINE={2}", sDatabaseName, stabname, sEngineType);
                    ExecuteQuery(sql);
                }
            }

            Close();
        }

        /// <summary>
        /// Prüft, ob die Datenbank, die im CMyDatabase.DatabaseName gesetzt ist, existiert
        /// </summary>
        /// <returns>True oder nicht</returns>
        public bool ExistDatabase()
        {
            if (string.IsNullOrEmpty(this.DatabaseName))
                    throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.DatabaseName",
                    "Der Datenbank-Name darf nicht leer sein");

            return this.Server.ExistDatabase(this.DatabaseName);
        }


        public bool RemoveDatabase()
        {
            return RemoveDatabase(this.Server, this.DatabaseName, this.Path);
        }

        public bool RemoveDatabase(string dbName)
        {
            string dbPath = GetDbPath(Server, dbName);
            return RemoveDatabase(this.Server, dbName, dbPath);
        }

        /// <summary>
        /// Löscht die angegebene Datenbank und anschließend ihr Verzeichnis.
        /// </summary>
        /// <param name="server">MySQL-Datenbank-Server</param>
        /// <param name="dbName">Datenbank, die gelöscht werden soll</param>
        /// <param name="dbPath">Verzeichnis der Datenbank, das gelöscht werden soll</param>
        /// <returns> Funktion liefert false im Fehlerfall</returns>
        public static bool RemoveDatabase(CMyServer server, string dbName, string dbPath)
        {
            CMyDatabase CurDatabase = null;

            try
            {
                if (server == null)
                    throw new CMySQLException(CMySQLException.eError.ParameterInvalid, "server", "Der Server darf nicht null sein");

                if (string.IsNullOrEmpty(dbName))
                    throw new CMySQLException(CMySQLException.eError.ParameterInvalid, "dbName", "Der Datenbank-Name darf nicht leer sein");

                if (string.IsNullOrEmpty(dbPath))
                    throw new CMySQLException(CMySQLException.eError.ParameterInvalid, "dbPath", "Der Datenbank-Pfad darf nicht leer sein");

                // A separate object is used so that the caller's own connection and transaction
                // are never touched.
                CurDatabase = new CMyDatabase(server);

                if (server.ExistDatabase(dbName))
                {
                    StringBuilder strSql = null;

                    if (!CurDatabase.Open(false, dbName) && !CurDatabase.Connected)
                        return false;           // Datenbank muss geöffnet werden

                    server.ClearTableCache(CurDatabase);

                    // Datenbank Schreibender Zugriff nicht mehr erlaubt, nur noch lesender Zugriff
                    string strTables = CurDatabase.GetTables();
                    if (!string.IsNullOrEmpty(strTables))
                    {
                        strSql = new StringBuilder();
                        // Tables are flushed before the database is dropped.
                        strSql.AppendFormat("FLUSH TABLES {0}", strTables);
                        CurDatabase.ExecuteQuery(strSql.ToString());
                    }

                    // The connection is rebuilt before the DROP.
                    CurDatabase.Close();
                    if (!CurDatabase.Open() && !CurDatabase.Connected)
                        return false;           // Datenbank muss geschlossen werden

                    // Datenbank löschen
                    strSql = new StringBuilder();
                    // Backticks in the name are doubled so it stays one quoted identifier.
                    strSql.AppendFormat("DROP DATABASE `{0}`", dbName.Replace("`", "``"));
                    CurDatabase.ExecuteQuery(strSql.ToString());
                }

                // The directory is deleted even if the database did not exist on the server. A
                // missing directory still counts as success.
                if (!System.IO.Directory.Exists(dbPath))
                    return true;

                try
                {
                    System.IO.Directory.Delete(dbPath, true);
                }
                catch (Exception)
                {
                    return false;
                }

                return true;
            }
            catch (Exception)
            {
                // Every exception, validation errors included, is reported as false. The temporary
                // connection is always disposed in finally.
                return false;
            }
            finally
            {
                if (CurDatabase != null)
                {
                    CurDatabase.Dispose();
                    CurDatabase = null;
                }
            }
        }

        /// <summary>
        /// Kopiert die aktuelle (sourceDatabase) in eine andere Datenbank targetDatabase.
        /// </summary>
        /// <param name="targetDB">Der Name der Ziel-Datenbank muss angegeben sein, die Datenbank darf noch nicht existieren</param>
        /// <param name="ProgressWnd"></param>
        /// <returns></returns>
        public bool CopyDatabase(CMyDatabase targetDB, ProgressBar ProgressWnd)
        {
            CMyDatabase sourceDB;
            sourceDB = this;

            // kopiert die aktuell geöffnete Datenbank, hier die this, in die angegebene
            if (!this.Open() && !this.Connected)
                throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.Open() || this.Connected", "Die Datenbank muss geöffnet oder connected sein");

            // targetDatabase muss mit einem freien Namen initialisiert sein
            if (string.IsNullOrEmpty(targetDB.DatabaseName))
                throw new CMySQLException(CMySQLException.eError.ParameterInvalid, "targetDatabase.DatabaseName",
                    "Der Datenbank-Name darf nicht leer sein");

            // The target name must not exist yet; an existing database throws here.
            if (targetDB.ExistDatabase())
                throw new CMySQLException(CMySQLException.eError.ValueInvalid, "targetDatabase",
                    "Die Zieldatenbank darf noch nicht existieren");

            // es müssen Tabellenmamen in dieser Database geben, sonst ist auch was falsch...
            string tablenames = sourceDB.GetTables();
            string[] tables = tablenames.Split(new char[] { ',' });
            if (tables == null || tables.Length <= 0)
                throw new CMySQLException(CMySQLException.eError.ValueInvalid, "tables", "Keine Tabellen vorhanden");

            // die geöffnete Datenbank kopieren
            try
            {
                using (CMyRec rs = new CMyRec(this))
                {
                    if (ProgressWnd != null)
                    {
                        ProgressWnd.Style = System.Windows.Forms.ProgressBarStyle.Blocks;
                        // Four steps per table: 1 while creating its structure and 3 while copying
                        // its rows. For 10 tables that gives Maximum 40.
                        ProgressWnd.Maximum = 4 * tables.Length;
                        ProgressWnd.Step = 1;
                    }

                    // The target connection is made before its database is created; CREATE
                    // DATABASE needs a live connection. Open with "" clears the target's name, so
                    // it is kept here.
                    string targetName = targetDB.DatabaseName;
                    if (!targetDB.Open(false, "") && !targetDB.Connected)
                        throw new CMySQLException(CMySQLException.eError.ValueInvalid, "targetDatabase.Open() || targetDatabase.Connected",
                            "Die Ziel-Datenbank muss geöffnet oder connected sein");

                    // -------------------------------------------
                    // neue DB erzeugen
                    string tableName = "";
                    string strSql = "";

                    strSql = string.Format("CREATE DATABASE `{0}`", targetName);
                    targetDB.ExecuteQuery(strSql);

                    // Reopening with the new name makes the unqualified statements below run in
                    // the target database.
                    if (!targetDB.Open(false, targetName))
                        throw new CMySQLException(CMySQLException.eError.ValueInvalid, "targetDatabase.Open()",
                            "Die Ziel-Datenbank muss geöffnet sein");

                    // -------------------------------------------
                    // Tabljenstruktur erzeugen
                    for (int i = 0; i < tables.Length; i++)
                    {
                        // Namenstabelle extrahieren
                        tableName = tables[i].Trim(new char[] { '`', ' ' });

                        if (ProgressWnd != null)
                            ProgressWnd.Increment(1);

                        // CREATE TABLE ... LIKE copies columns and indexes but not rows. The rows
                        // are copied in the second loop, after the source is flushed and locked.
                        strSql = string.Format("CREATE TABLE `{1}`.`{2}` LIKE `{0}`.`{2}`;", sourceDB.DatabaseName, targetDB.DatabaseName, tableName);
                        targetDB.ExecuteQuery(strSql);
                    }

                    // -------------------------------------------
                    // Tabellendaten kopieren
                    tablenames = sourceDB.GetTables();

                    // Tabellen bei Quelle auf Platte schreiben
                    strSql = string.Format("FLUSH TABLES {0};", tablenames);

                    // FLUSH TABLES writes pending table data to disk before the lock and copy, so
                    // the copy sees the current contents.
                    sourceDB.ExecuteQuery(strSql);
                    // Turns the backtick list into a LOCK TABLES list, e.g. "`a`,`b`" becomes "`a`
                    // READ,`b` READ".
                    tablenames = tablenames.Replace ("`,`", "` READ,`") + " READ";

                    // Tabellen bei Quelle für den Lesezugriff sperren
                    strSql = string.Format ("LOCK TABLES {0};", tablenames);
                    // The READ lock is held by the source connection. Other sessions can still
                    // read the tables, including the target connection's INSERT ... SELECT below,
                    // but no session can write to them until UNLOCK TABLES.
                    sourceDB.ExecuteQuery (strSql);

                    for (int i = 0; i < tables.Length; i++)
                    {
                        // Namenstabelle extrahieren
                        tableName = tables[i].Trim(new char[] { '`', ' ' });

                        if (ProgressWnd != null)
                            ProgressWnd.Increment(3);

                        strSql = string.Format("INSERT INTO `{1}`.`{2}` SELECT * FROM `{0}`.`{2}`;", sourceDB.DatabaseName, targetDB.DatabaseName, tableName);
                        targetDB.ExecuteQuery(strSql);
                    }
                    // Sperre der Quell-Datenbank wieder aufheben.
                    sourceDB.ExecuteQuery("UNLOCK TABLES;");

                    // -------------------------------------------
                    // Dateien aus dem Verzeichnis der Quell-Datenbank in das Zielverzeichnis kopieren
                    if (sourceDB.CopyAllFiles(sourceDB.Path, targetDB.Path, true,
                        ProgressWnd != null) < 0)
                        throw new CMySQLException(CMySQLException.eError.ResultUnexpected, "sourceDB.CopyAllFiles()",
                            "Die Dateien konnten nicht kopiert werden");
                }
            }
            catch (Exception)
            {
                // On any failure the source lock is released and the half-built target is dropped,
                // including its directory, before the exception is rethrown.
                sourceDB.ExecuteQuery("UNLOCK TABLES;");

                targetDB.RemoveDatabase();
                throw;
            }

            return true;
        }

        /// <summary>
        /// Sperrt die angegebene Datenbank, so lange bis das Objekt nicht mehr existiert.
        /// Der Datenbank muss dazu vorher im Objekt gesetzt sein ( this->DatabaseName)
        ///
        /// Die Methode blockt maximal TimeOutSec Sekunden!!! Danach liefert sie false zurück,
        /// falls die Datenbank nicht gelockt werden konnte!!
        /// </summary>
        /// <param name="TimeOutSec">TimeOut in Sekunden</param>
        public bool LockDatabase(int TimeOutSec)
        {
            // The timeout must be 1 to 999 seconds. The call blocks the calling thread for up to
            // that long.
            if (TimeOutSec <= 0 || TimeOutSec >= 1000)
                throw new CMySQLException(CMySQLException.eError.ParameterInvalid, "TimeOutSec", "Timeout muss zwischen 1 und 999 Sekunden sein");

            if (!Open(false) && !this.Connected)
                throw new CMySQLException(CMySQLException.eError.MemberNotValid, "Open() || this.Connected", "Die Datenbank muss geöffnet oder connected sein");

            using (CMyRec rs = new CMyRec(this))
            {
                // GET_LOCK takes a server-wide named lock "<name>_lock" held by this connection.
                // MySQL releases it when the connection ends, so Close also releases it. The
                // result is 1 when the lock was obtained, 0 on timeout and NULL on error, and only
                // "1" counts as locked.
                string strQuery = string.Format("SELECT GET_LOCK('{0}_lock', {1}) AS ISLOCKED;", MakeRealEscapeString(this.DatabaseName), TimeOutSec);
                if (rs.Select(strQuery) <= 0)
                    return false;

                return rs.GetFieldValue("ISLOCKED") == "1";
            }
        }

        /// <summary>
        /// Sperrt die angegebene Datenbank, so lange bis das Objekt nicht mehr existiert.
        /// Der Datenbank muss dazu vorher im Objekt gesetzt sein ( this->DatabaseName)
        ///
        /// Die Methode blockt maximal 5 Sekunden!!! Danach liefert sie false zurück,
        /// falls die Datenbank nicht gelockt werden konnte!!
        /// </summary>
        public bool LockDatabase()
        {
            return LockDatabase(5);
        }

        /// <summary>
        /// Hebt die Sperre für die aktuell angegebene Datenbank auf. Der Name der Datenbank muss
        /// dazu im Objekt gesetzt sein (this.DatabaseName)
        /// </summary>
        public bool UnLockDatabase()
        {
            if (!Open(false) && !this.Connected)
                throw new CMySQLException(CMySQLException.eError.MemberNotValid, "Open() || this.Connected", "Die Datenbank muss geöffnet oder connected sein");

            using (CMyRec rs = new CMyRec(this))
            {
                // RELEASE_LOCK returns 1 only when this connection held the lock. It returns 0
                // when another connection holds it and NULL when nobody does.
                string strQuery = string.Format("SELECT RELEASE_LOCK('{0}_lock') AS ISRELEASED;", MakeRealEscapeString(this.DatabaseName));
                if (rs.Select(strQuery) <= 0)
                    return false;

                return rs.GetFieldValue("ISRELEASED") == "1";
            }
        }

        /// <summary>
        /// Prüft, ob die Sperre für die aktuell angegebene Datenbank gesetzt ist.
        /// Der Datenbank muss dazu vorher im Objekt gesetzt sein ( this->DatabaseName)
        /// </summary>
        public bool IsDatabaseLocked()
        {
            if (!Open(false) && !this.Connected)
                throw new CMySQLException(CMySQLException.eError.MemberNotValid, "Open() || this.Connected", "Die Datenbank muss geöffnet oder connected sein");

            using (CMyRec rs = new CMyRec(this))
            {
                string strQuery = string.Format("SELECT IS_FREE_LOCK('{0}_lock') AS ISFREED;", MakeRealEscapeString(this.DatabaseName));
                if (rs.Select(strQuery) <= 0)
                    return false;

                // IS_FREE_LOCK returns 0 whenever any connection holds the lock, including this
                // one. The result is true after this object's own LockDatabase as well.
                return rs.GetFieldValue("ISFREED") == "0";
            }
        }

        public string GetInfo(eDBInfos eInfo)
        {
            string info = "";

            if (this.Connected)
            {
                // Unknown info kinds return an empty string while connected.
                switch (eInfo)
                {
                    case eDBInfos.StatusInformation:
                        info = FormatStatusInfo();
                        break;

                    case eDBInfos.ServerVersion: info = this.Connection.GetServerInfo(); break;
                    case eDBInfos.ClientVersion: info = this.Connection.GetClientInfo(); break;
                    case eDBInfos.HostInformation: info = this.Connection.GetHostInfo(); break;
                }
            }
            else
            {
                // Without a connection every info kind returns the same text.
                info = "Not connected";
            }

            return info;
        }

        /// <summary>
        /// Liefert die Systemzeit des Datenbank-Servers
        /// </summary>
        /// <returns>Datums-Zeit</returns>
        public Standard.CALROREXDateTime.CDateTime GetServerTime()
        {
            if (!this.Connected && !Open())
                throw new CMySQLException(CMySQLException.eError.MemberNotValid, "!this.Connected && !Open()", "Keine Verbindung zum MySQL-Server");

            // The query goes straight to the connection, so LastSQLCommand, AffectedRows and
            // QueryTime keep their values and no reconnect is attempted.
            int nRet = Connection.RealQuery("SELECT NOW()");

            if (nRet != 0)
                throw new CMySQLException(CMySQLException.eError.ExecuteQueryFailed, nRet, Connection.GetErrorMessage(), "SELECT NOW()");

            mysql_result Result = new mysql_result(Connection);
            Result.StoreResult();

            object obj = Result.GetColData(0);
            Result.Dispose();

            return (Standard.CALROREXDateTime.CDateTime)obj;
        }

        /// <summary>
        /// Gibt den Wert der angegebenen Status-Variable (als Zeichenkette codiert) zurück.
        /// Die Variablen-Namen hängen von der Datenbank und der Version ab, z.B.:
        /// Open_tables
        /// Qcache_free_memory
        /// Qcache_hits
        /// Qcache_inserts
        /// Qcache_lowmem_prunes
        /// Qcache_not_cached
        /// Qcache_queries_in_cache
        /// Qcache_total_blocks
        /// Table_locks_immediate
        /// Table_locks_waited
        /// Threads_running
        /// Threads_cached
        /// Threads_connected
        /// Threads_created
        /// </summary>
        /// <param name="VariableName">Variablen-Name bei MySQL</param>
        /// <returns>Resultat-String</returns>
        public String GetStatusValue(string VariableName)
        {
            return this.GetVariableValue("STATUS", VariableName);
        }

        /// <summary>
        /// Gibt den Wert der angegebenen Variable (als Zeichenkett codiert) zurück.
        /// Die Variablen-Namen hängen von der Datenbank und der Version ab (siehe Doku)
        /// Für Status-Variablen kann die Funktion GetStatusValue ()
        /// verwendet werden.
        /// </summary>
        /// <param name="VariableName">Variablen-Name bei MySQL</param>
        /// <returns>Resultat-String</returns>
        public String GetVariableValue(string VariableName)
        {
            return this.GetVariableValue("VARIABLES", VariableName);
        }

        public long GetVariableValueInt64 (string VariableName)
        {
            // The text value is converted with Convert.ToInt64, which throws on non-numeric values
            // such as ON or OFF.
            return Convert.ToInt64(GetVariableValue(VariableName));
        }

        public long GetStatusValueInt64(string VariableName)
        {
            return Convert.ToInt64(GetStatusValue(VariableName));
        }

        #endregion public Methoden

        #region Private Methoden

        /// <summary>
        /// Gibt den Wert der angegebenen Variable (als Zeichenkett codiert) zurück.
        /// Die Variablen-Namen hängen von der Datenbank und der Version ab (siehe Doku)
        /// </summary>
        /// <param name="Gruppe">VARIABLES oder STATUS</param>
        /// <param name="VariableName">Variablen-Name bei MySQL</param>
        /// <returns>Resultat-String</returns>
        protected String GetVariableValue(string Gruppe, string VariableName)
        {
            // The group is placed into the SQL unescaped, so only these two literals are accepted.
            if (string.IsNullOrEmpty(Gruppe) || (Gruppe != "VARIABLES" && Gruppe != "STATUS"))
                throw new CMySQLException(CMySQLException.eError.ParameterInvalid, "Gruppe", "Die Gruppe darf nur VARIABLES oder STATUS sein");

            if (string.IsNullOrEmpty (VariableName))
                throw new CMySQLException(CMySQLException.eError.ParameterInvalid, "VariableName", "Der Variablen-Name darf nicht leer sein");

            using (CMyRec rs = new CMyRec(this))
            {
                // _ and % in the name act as LIKE wildcards and may match several variables; Value
                // is read from the current row.
                string query = string.Format("SHOW {0} LIKE '{1}'", Gruppe, MyDB.MakeEscapeString(VariableName));
                if (rs.Select(query) <= 0)
                {
                    string sMessageText = string.Format("{0} muss ein Resultat liefern, sonst dürfte die Variable '{1}' unbekannt sein!", query, VariableName);
                    throw new CMySQLException(CMySQLException.eError.ResultUnexpected, sMessageText);
                }

                return rs.GetFieldValue("Value");
            }
        }

        /// <summary>
        /// Kopiert alle Dateien eines Verzeichnisses in ein Zielverzeichnis
        /// </summary>
        /// <param name="Path">Quellverzeichnis</param>
        /// <param name="targetPath">Zielverzeichnis</param>
        /// <param name="bInclSubDirs">Unterverzeichnisse mitkopieren</param>
        /// <param name="bShowProgress">Fortschritt anzeigen</param>
        /// <returns>Größe der Dateien im Zielverzeichnis, -1 bei Abbruch</returns>
        protected long CopyAllFiles(string Path, string targetPath, bool bInclSubDirs, bool bShowProgress)
        {
            long llCount = 0;
            if (string.IsNullOrEmpty (targetPath))
                throw new CMySQLException(CMySQLException.eError.ParameterInvalid, "targetPath",
                    "Das Zielverzeichnis darf nicht leer sein");

            char DELIMITER = System.IO.Path.DirectorySeparatorChar;

            targetPath = targetPath.TrimEnd(new char[] { DELIMITER, ' ' });
            Path = Path.TrimEnd(new char[] { DELIMITER, ' ' });

            // A missing source directory copies nothing and returns 0.
            if (!System.IO.Directory.Exists(Path))
                return llCount;

            // Verzeichnis erzeugen falls noch nicht vorhanden
            if (!System.IO.Directory.Exists(targetPath))
                System.IO.Directory.CreateDirectory(targetPath);

            // The target directory is created before the comparison. Identical paths copy nothing
            // and return 0.
            if (String.Compare(Path, targetPath, true) == 0)
                return llCount;

            Path = Path + DELIMITER.ToString() + "*.*" + char.MinValue + char.MinValue;

            Shell32.SHFILEOPSTRUCT fileOp = new Shell32.SHFILEOPSTRUCT();

            // The first open form owns any shell dialog, so progress and error windows stay with
            // the application.
            if (System.Windows.Forms.Application.OpenForms.Count > 0)
                fileOp.hwnd = Application.OpenForms[0].Handle;

            // SHFileOperation requires pFrom to end in two null characters. The `*.*` mask copies
            // the directory's contents rather than the directory itself.
            fileOp.wFunc = 2;       // FO_COPY
            fileOp.pFrom = Path;
            fileOp.pTo = targetPath;

            if (bInclSubDirs)
                fileOp.fFlags = 0x0610;     // FOF_NOCONFIRMATION | FOF_NOCONFIRMMKDIR | FOF_NOERRORUI
            else
                fileOp.fFlags = 0x1690;     // FOF_NOCONFIRMATION | FOF_FILESONLY | FOF_NOCONFIRMMKDIR | FOF_NOERRORUI | FOF_NORECURSION

            if (!bShowProgress)
                fileOp.fFlags |= 0x0004;    // FOF_SILENT

            // The result is the total file size in the target directory after the copy, not only
            // the bytes copied.
            if (Shell32.SHFileOperation(ref fileOp) == 0 && !fileOp.fAnyOperationsAborted)
                llCount = CFileFind.CountFileLength(targetPath, true);

            // -1 means the user cancelled the copy.
            if (fileOp.fAnyOperationsAborted)
                return -1;

            return llCount;
        }

        /// <summary>
        /// Hilfsfunktion, die im Text alle Gleitkomma-Werte der Reihe nach ansteuert.
        /// Falls ReplaceText gesetzt ist, wird die aktuelle Position des Textes durch den
        /// übergebenen Text ersetzt!.
        /// Die Funktion gibt den Gleitkomma-Wert vor der Ersetzung zurück.
        /// </summary>
        /// <param name="Text"></param>
        /// <param name="nIndex">Zero, beginnend</param>
        /// <param name="ReplaceText"></param>
        /// <returns>Wert vor der Ersetzung</returns>
        protected double ReplaceNumber(ref string Text, int nIndex, string ReplaceText)
        {
            // nIndex counts digit runs from zero. For "a 12.5 b 7" with nIndex 1 and ReplaceText
            // "x", the result is 7 and Text becomes "a 12.5 b x". An empty ReplaceText only
            // removes the number.
            if (string.IsNullOrEmpty(Text))
                return 0.0;

            int j, i = 0;
            char c = char.MinValue;
            for (j = 0; j < Text.Length; j++)
            {
                c = Text[j];

                if (char.IsDigit(c))
                {
                    if (i == nIndex)
                        break;

                    // Skips the whole run, dots included, so "12.5" counts as a single number.
                    while (j < Text.Length)
                    {
                        c = Text[j];
                        if (!char.IsDigit(c) && c != '.')
                            break;

                        j++;
                    }

                    i++;
                }
            }

            string strRet = "";

            // Past the last digit run j stands at the end of the text, and nothing is replaced.
            if (char.IsDigit(c) && j < Text.Length)
            {
                for (int k = j; k < Text.Length; k++)
                {
                    c = Text[k];
                    if (!char.IsDigit(c) && c != '.')
                        break;

                    strRet += c.ToString();
                }

                Text = Text.Remove(j, strRet.Length);

                if (!string.IsNullOrEmpty(ReplaceText))
                    Text = Text.Insert(j, ReplaceText);
            }

            return strRet.Length == 0 ? 0.0 : Convert.ToDouble(strRet, System.Globalization.CultureInfo.InvariantCulture);
        }

        protected string FormatStatusInfo()
        {
            // Maximaler Speicherbedarf:
            // key_buffer_size + net_buffer_length +
            // number_of_connections (max_connections) * (
            //      sort_buffer_size + readbuffer_size + join_buffer_size + ...)

            string ver = GetVariableValue("version");

            long lGlobalBuffers = 0;
            long lConnectionBuffers = 0;
            // Servers below 4.0 use the older variable names record_buffer and record_rnd_buffer.
            // The major version is compared as a number, so "10.11" is not taken for below 4.0.
            if (CBasicFunc.StrToInt32(ver) < 4)
            {
                lGlobalBuffers = GetVariableValueInt64("key_buffer_size") + GetVariableValueInt64("net_buffer_length");
                lConnectionBuffers = GetVariableValueInt64("myisam_sort_buffer_size") + GetVariableValueInt64("record_buffer") + GetVariableValueInt64("join_buffer_size") + GetVariableValueInt64("record_rnd_buffer");
            }
            else
            {
                lGlobalBuffers = GetVariableValueInt64("key_buffer_size") + GetVariableValueInt64("net_buffer_length");
                lConnectionBuffers = GetVariableValueInt64("sort_buffer_size") + GetVariableValueInt64("myisam_sort_buffer_size") + GetVariableValueInt64("read_buffer_size") + GetVariableValueInt64("join_buffer_size") + GetVariableValueInt64("read_rnd_buffer_size");
            }
            long lMaxConnections = GetVariableValueInt64("max_connections");
            // This is the estimated peak memory in MB: global buffers plus per-connection buffers
            // times max_connections. For example, 16 MB global, 4 MB per connection and 100
            // connections give (16 + 4 * 100) = 416.
            long lMaxMemoryMB = (lGlobalBuffers + (lConnectionBuffers * lMaxConnections)) / (1024 * 1024);

            // Laufzeit des Servers in Sekunden
            TimeSpan ts = TimeSpan.FromSeconds(GetStatusValueInt64("Uptime"));

            long lThreadsConnected = GetStatusValueInt64("Threads_connected");
            long lQuestions = GetStatusValueInt64("Questions");
            long lSlowQueries = GetStatusValueInt64("Slow_queries");
            long lOpenTables = GetStatusValueInt64("Open_tables");
            // Com_flush counts the FLUSH statements on MySQL and MariaDB alike; MariaDB has no
            // Flush_commands.
            long lFlushCommands = GetStatusValueInt64("Com_flush");

            // Hier wird die Zeit in Sekunden verwendet
            double dQueriesPerSec = lQuestions / ts.TotalSeconds;

            // Placeholders are not in argument order: {11} is DataPath, {12} Open tables and {13}
            // Queries/Sec.
            return string.Format(
                "Server: {0}\nVersion: {1}\n" +
                "DataDir: {11}\n" +
                "Memory max.: {2:###,##0} MB = {3:###,##0} + ({4:###,##0} * {5:###,##0})\n" +
                "Uptime: {6}\n" +
                "Threads: {7:###,##0}\n" +
                "Questions: {8}\n" +
                "Slow queries: {9:###,##0}\n" +
                "Flush tables: {10:###,##0}\n" +
                "Open tables: {12:###,##0}\n" +
                "Queries/Sec: {13:0.###}",
                this.Server.Host, ver, lMaxMemoryMB, lGlobalBuffers / (1024 * 1024), lMaxConnections, lConnectionBuffers / (1024 * 1024), ts, lThreadsConnected, lQuestions, lSlowQueries, lFlushCommands,
                this.Server.DataPath, lOpenTables, dQueriesPerSec);
        }

        #endregion Private Methoden

        #region Membervariablen

        protected int m_nThreadID;
        protected CMyServer m_Server;
        protected string m_sDatabaseName = "";
        protected string m_sLastErrorMsg = "";
        protected int m_nLastErrorCode;

        protected int m_time;
        protected long m_nAffectedRows;
        protected string m_sql = "";

        /// <summary>
        /// Diese Methode löst alle verwendeten Ressourcen und Server-Verbindungen
        /// des aktuellen Objektes. Das bedeutet dass das aktuelle Objekt dann nicht
        /// mehr benutzt werden kann. (ausser mit "this = new CMyDatabase()" ).
        /// Der Rückgabewert ist immer true.
        /// </summary>
        /// <param name="logout">Wird von dieser Klasse nicht verwendet</param>
        /// <returns></returns>
        protected virtual bool Close(bool logout)
        {
            // The transaction is disposed before the connection, because its Dispose may still
            // send ROLLBACK over that connection. It is taken off first, so the Close that its
            // Rollback's Open makes on a lost connection does not dispose it again.
            if (m_Transaction != null)
            {
                CTrans trans = m_Transaction;
                m_Transaction = null;
                trans.Dispose();
            }

            if (this.Connection != null)
            {
                // ThreadID is reset together with the connection, so it reads 0 whenever Connected
                // is false.
                m_nThreadID = 0;
                this.Connection.Dispose();
                this.Connection = null;
            }

            return true;
        }

        /// <summary>
        /// Behandelte Transaktion: Aktion,Einfuegen,Loeschung.
        /// </summary>
        public class CTrans : IDisposable
        {
            public enum eTransType
            {
                /// <summary>
                /// MySQL(3.x) hat keine Unterstützung
                /// </summary>
                NothingTodo,

                /// <summary>
                /// InnoDB-Tabellen für Transaktion
                /// </summary>
                Transaction,

                /// <summary>
                /// Sperrung der Tabellen (TABELLE READ,...)
                /// </summary>
                Locking
            }

            /// <summary>
            /// The states run NotStarted, then BeginCalled or LockCalled, then CommitCalled or
            /// RollbackCalled. Only the two middle states count as Started.
            /// </summary>
            public enum eTransState
            {
                NotStarted,
                BeginCalled,
                LockCalled,
                CommitCalled,
                RollbackCalled
            }

            protected eTransType m_eType;
            protected eTransState m_eState;
            protected CMyDatabase m_db;
            protected string m_sTableNames = "";

            /// <summary>
            /// TableNames null is stored as empty. Begin is called immediately when bStartTrans is
            /// set.
            /// </summary>
            protected bool Initialize(CMyDatabase db, bool bStartTrans, eTransType Type, string TableNames)
            {
                if (db == null)
                    throw new CMySQLException(CMySQLException.eError.TransactionFailed, "Die Datenbank muss vorhanden sein");

                m_db = db;
                m_sTableNames = (TableNames == null) ? "" : TableNames;

                m_eType = Type;

                m_eState = eTransState.NotStarted;

                if (bStartTrans)
                    Begin();

                return (m_db != null);
            }

            /// <summary>
            /// Definiert eine neue Transaktion.
            /// </summary>
            /// <param name="rs">Enthält das RecordSet was von der Transaktion betroffen ist</param>
            /// <param name="Type">Transaktionstyp</param>
            /// <param name="bStartTrans">Transaktion sofort starten</param>
            public CTrans(CMyRec rs, eTransType Type, bool bStartTrans)
            {
                Initialize(rs.Database, bStartTrans, Type, rs.TableName);
            }

            public CTrans(CMyRec rs, eTransType Type)
                : this(rs, Type, false)
            {
            }

            public CTrans(CMyRec rs)
                : this(rs, eTransType.Transaction, false)
            {
            }

            /// <summary>
            /// Definiert eine neue Transaktion.
            /// </summary>
            /// <param name="rs">Enthält das RecordSet was von der Transaktion betroffen ist</param>
            /// <param name="bStartTrans">Transaktion sofort starten</param>
            public CTrans(CMyRec rs, bool bStartTrans)
            {
                eTransType Type = eTransType.Transaction;

                // Tables whose engine does not support transactions fall back to table locking for
                // this recordset's table.
                if (!string.IsNullOrEmpty(rs.TableName) && !rs.Database.GetTable(rs.TableName).SupportTransaction)
                    Type = eTransType.Locking;

                Initialize(rs.Database, bStartTrans, Type, rs.TableName);
            }

            /// <summary>
            /// Definiert eine neue Transaktion.
            /// </summary>
            /// <param name="db">Datenbank</param>
            /// <param name="bStartTrans">Transaktion sofort starten</param>
            /// <param name="TableNames">Tabellen, die gesperrt werden sollen</param>
            public CTrans(CMyDatabase db, bool bStartTrans, string TableNames)
            {
                // Passing table names always yields a Locking transaction.
                Initialize(db, bStartTrans, eTransType.Locking, TableNames);
            }

            public CTrans(CMyDatabase db, eTransType Type, bool bStartTrans)
            {
                Initialize(db, bStartTrans, Type, "");
            }

            public CTrans(CMyDatabase db, eTransType Type)
                : this(db, Type, false)
            {
            }

            public CTrans(CMyDatabase db)
                : this(db, eTransType.Transaction, false)
            {
            }

            ~CTrans()
            {
                Dispose(false);
            }

            /// <summary>
            /// Destructor
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            private void Dispose(bool disposing)
            {
                // A transaction in BeginCalled state is rolled back, tables in LockCalled state are
                // unlocked. m_db is cleared afterwards, so a second Dispose does nothing.
                if (m_db != null && m_eState == eTransState.LockCalled)
                    UnlockTables();
                else if (m_db != null && this.Started)
                    Rollback();

                m_db = null;
                m_sTableNames = "";
            }

            public eTransType TransactionType
            {
                get { return m_eType; }
            }

            public eTransState TransactionState
            {
                get { return m_eState; }
            }

            /// <summary>
            /// Gibt an, ob die Transaktion gestartet wurde.
            /// </summary>
            /// <returns></returns>
            public bool Started { get { return (m_eState == eTransState.BeginCalled || m_eState == eTransState.LockCalled); } }

            /// <summary>
            /// Ermittelt, ob Tabellen die Transaktionen beherrschen
            /// </summary>
            public bool SupportTransactions { get { return m_eType == eTransType.Transaction; } }

            /// <summary>
            /// Startet die eigentliche Transaktion.
            /// </summary>
            /// <returns></returns>
            public bool Begin()
            {
                if (this.Started)
                    throw new CMySQLException(CMySQLException.eError.TransactionFailed, "Die Transaktion wurde bereits gestartet");

                if (!m_db.Open() && !m_db.Connected)
                    throw new CMySQLException(CMySQLException.eError.TransactionFailed, "Die Datenbank muss geöffnet oder Connected sein");

                if (m_eType == eTransType.NothingTodo)
                {
                    m_eState = eTransState.BeginCalled;
                    return true;
                }
                else if (m_eType == eTransType.Locking)
                {
                    // die Tabelle soll gelockt werden
                    return LockTables(m_sTableNames, false); // hier kann man Nur-Lesezugriff zulassen
                }

                if (m_db.Connection.RealQuery("START TRANSACTION") != 0)
                    throw new CMySQLException(CMySQLException.eError.TransactionFailed, string.Format("START TRANSACTION fehlgeschlagen: Fehler: {0}", m_db.Connection.GetErrorMessage()));

                m_eState = eTransState.BeginCalled;
                return true;
            }

            /// <summary>
            /// Beendet die Transaktion und übernimmt die Änderungen
            /// </summary>
            /// <returns></returns>
            public bool Commit()
            {
                if (!m_db.Open() && !m_db.Connected)
                    throw new CMySQLException(CMySQLException.eError.TransactionFailed, "Die Datenbank muss geöffnet oder Connected sein");

                if (!this.Started)
                    throw new CMySQLException(CMySQLException.eError.TransactionFailed, "Keine Transaktion gestartet");

                // evtl. sind wir ja schon fertig
                if (m_eType == eTransType.NothingTodo)
                {
                    m_eState = eTransState.CommitCalled;
                    return true;
                }
                else if (m_eState == eTransState.LockCalled)
                {
                    // zugriff wieder frei geben
                    return UnlockTables();
                }

                // The state is set before COMMIT is sent, so even a failed COMMIT leaves the
                // transaction no longer Started and Dispose will not roll it back.
                m_eState = eTransState.CommitCalled;

                if (m_db.Connection.RealQuery("COMMIT") != 0)
                    throw new CMySQLException(CMySQLException.eError.TransactionFailed, string.Format("COMMIT fehlgeschlagen: Fehler: {0}", m_db.Connection.GetErrorMessage()));

                return true;
            }

            /// <summary>
            /// Macht Änderungen rückgängig. Wird diese Methode aufgerufen muss auch der Datenbestand
            /// (evtl. durch neuen Lesezugriff) aufgefrischt sein.
            /// </summary>
            /// <returns></returns>
            public bool Rollback()
            {
                if (!m_db.Open() && !m_db.Connected)
                    throw new CMySQLException(CMySQLException.eError.TransactionFailed, "Die Datenbank muss geöffnet oder Connected sein");

                if (!this.Started)
                    throw new CMySQLException(CMySQLException.eError.TransactionFailed, "Keine Transaktion gestartet");

                // evtl. sind wir ja schon fertig
                if (m_eType == eTransType.NothingTodo)
                {
                    m_eState = eTransState.RollbackCalled;
                    return true;
                }
                else if (m_eState != eTransState.BeginCalled)
                    throw new CMySQLException(CMySQLException.eError.TransactionFailed, "Keine Rollback-Fähige Transaktion");

                // As in Commit, the state changes before the statement runs, so a failed ROLLBACK
                // is not retried by Dispose.
                m_eState = eTransState.RollbackCalled;

                if (m_db.Connection.RealQuery("ROLLBACK") != 0)
                    throw new CMySQLException(CMySQLException.eError.TransactionFailed, string.Format("ROLLBACK fehlgeschlagen: Fehler: {0}", m_db.Connection.GetErrorMessage()));

                return true;
            }

            /// <summary>
            /// hier wird eine Tabelle oder mehrere Tabellen für den Gebrauch gesperrt
            /// </summary>
            /// <param name="sTablesToLock">einzelner Tabellenname oder
            /// Tabellennamen-Liste mit ";" oder "," getrennt, oder ein vollständiges LOCK-Statement</param>
            /// <param name="bReadLocked">die Tabelle soll nur für den Lesezugriff gesperrt werden</param>
            /// <returns></returns>
            public bool LockTables(string sTablesToLock, bool bReadLocked)
            {
                if (this.Started)
                    throw new CMySQLException(CMySQLException.eError.TransactionFailed, "Die Transaktion wurde bereits gestartet");

                if (!m_db.Open() && !m_db.Connected)
                    throw new CMySQLException(CMySQLException.eError.TransactionFailed, "Die Datenbank muss geöffnet oder Connected sein");

                if (string.IsNullOrEmpty(sTablesToLock))
                    throw new CMySQLException(CMySQLException.eError.TransactionFailed, "Der Text darf nicht leer sein");

                if (m_eType != eTransType.Locking)
                    throw new CMySQLException(CMySQLException.eError.TransactionFailed, "Transaktions-Type muss eTransType.Locking sein");

                // Text that already starts with LOCK is sent unchanged. Otherwise "a,b;c" becomes
                // "LOCK TABLES a WRITE, b WRITE, c WRITE" (READ instead of WRITE when
                // bReadLocked).
                if (!sTablesToLock.StartsWith("LOCK", StringComparison.OrdinalIgnoreCase))
                {
                    sTablesToLock = sTablesToLock.Replace(",", ";");
                    sTablesToLock = sTablesToLock.Replace(";;", ";");

                    if (sTablesToLock.Length <= 0)
                        throw new CMySQLException(CMySQLException.eError.TransactionFailed, "Der Text darf nicht leer sein");

                    sTablesToLock = sTablesToLock.TrimEnd(new char[] { ';' }) + ";";

                    if (bReadLocked)
                        sTablesToLock = sTablesToLock.Replace(";", " READ, ");
                    else
                        sTablesToLock = sTablesToLock.Replace(";", " WRITE, ");

                    sTablesToLock = sTablesToLock.Insert(0, "LOCK TABLES ");
                    sTablesToLock = sTablesToLock.TrimEnd(new char[] { ',', ' ' });
                }

                if (m_db.Connection.RealQuery(sTablesToLock) != 0)
                    throw new CMySQLException(CMySQLException.eError.TransactionFailed, string.Format("LOCK TABLES fehlgeschlagen: Fehler: {0}", m_db.Connection.GetErrorMessage()));

                m_eState = eTransState.LockCalled;

                return true;
            }

            /// <summary>
            /// Die Tabellen wieder_freigeben
            /// </summary>
            /// <returns></returns>
            public bool UnlockTables()
            {
                if (!m_db.Open() && !m_db.Connected)
                    throw new CMySQLException(CMySQLException.eError.TransactionFailed, "Die Datenbank muss geöffnet oder Connected sein");

                if (!this.Started)
                    throw new CMySQLException(CMySQLException.eError.TransactionFailed, "Keine Transaktion gestartet");

                if (m_eState != eTransState.LockCalled)
                    throw new CMySQLException(CMySQLException.eError.TransactionFailed, "Transaktions-Type muss eTransType.Locking sein");

                // State moves to CommitCalled before UNLOCK TABLES runs, so the object is no
                // longer Started even if the statement fails.
                m_eState = eTransState.CommitCalled;

                if (m_db.Connection.RealQuery("UNLOCK TABLES") != 0)
                    throw new CMySQLException(CMySQLException.eError.TransactionFailed, string.Format("UNLOCK TABLES fehlgeschlagen: Fehler: {0}", m_db.Connection.GetErrorMessage()));

                return true;
            }

            public override string ToString()
            {
                return string.Format("CTrans: Active ({0}, {1})", this.Started, m_eState);
            }
        }

        private CTrans m_Transaction;

        #endregion Membervariablen

        protected class SearchString
        {
            protected string m_str;

            public string StringToFind
            {
                set { m_str = value; }
                get { return m_str; }
            }

            /// <summary>
            /// Used as the predicate for List.Exists; the comparison is case-insensitive.
            /// </summary>
            public bool Find(string str)
            {
                return (string.Compare(str, m_str, true) == 0);
            }
        }
		
		/// <summary>
		/// Returning true from the handler cancels the current repair, optimize or check.
		/// </summary>
		public delegate bool SetProgressMessageHandler(string text);
		public event SetProgressMessageHandler ProgressMessageEvent;
    }
}
