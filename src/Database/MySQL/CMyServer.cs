/*
 * Describes a MySQL server endpoint (host, alias, port, user, password, program path and data
 * path), read from an ini file or passed to a constructor, together with a per-server table cache
 * and a query counter used by internal callers. Every constructor chains to the parameterless one,
 * which loads two native libraries; Dispose or the finalizer frees them. Connection checks open a
 * temporary CMyDatabase on this server. ConnectApplicationToServer runs the ini load, a test
 * connect and a data-directory check in that order and stops at the first failure, while
 * ExistDatabase works on a copy so an ini named inside the database name can repoint the copy
 * without changing this instance.
 */
namespace CALROREX.Database.MySQL { using System; using System.Windows.Forms; using System.Collections.Generic; using System.Text; using CALROREX.Standard.BasicFunc; using utilUIDotNet.Util; using System.Runtime.InteropServices; using CALROREX.Standard.DES; public class CMyServer : IDisposable
    {
        /// <summary>
        /// LoadServerINI sets this back to true before reading, so a value from an earlier load
        /// does not carry over.
        /// </summary>
        private bool m_bConnectAllowed = true;
        private string m_sHost = "";
        private string m_sAlias = "";
        private int m_nPort = 0;
        private string m_sUser = "calrorex_root";
        private string m_sPassword = "";
        private string m_sMySQLProgramPath = "";
        private string m_sDataRootPath = "";
        private int m_QUERY_COUNTER = 0;
        /// <summary>
        /// Owned by this instance and disposed in Dispose(true); a copy from CopyForMultiThreading
        /// gets its own new, empty cache through this initializer.
        /// </summary>
        private CTableCache m_TABLE_CACHE = new CTableCache();
        /// <summary>
        /// Set by the parameterless constructor; both handles are freed and zeroed in
        /// Dispose(bool).
        /// </summary>
        IntPtr m_hLibMySQLDLL = IntPtr.Zero;
        IntPtr m_hLibMySQLExDLL = IntPtr.Zero;

        internal int QUERY_COUNTER { get { return m_QUERY_COUNTER; } set { m_QUERY_COUNTER = value; } }

        internal CTableCache TABLE_CACHE { get { return m_TABLE_CACHE; } }

        /// <summary>
        /// True when Register hands back a non-null entry.
        /// </summary>
        internal bool RegisterTableCache(CMyDatabase db, string TableName) { return TABLE_CACHE.Register(db, TableName) != null; }

        /// <summary>
        /// With disposing false (finalizer path) the managed cache is left alone; the native
        /// handles are released in both paths.
        /// </summary>
        private void Dispose(bool disposing) { if(disposing && (m_TABLE_CACHE != null) ) { m_TABLE_CACHE.Dispose(); m_TABLE_CACHE = null; } // IntPtr ist non Managed-Resource.
            // verwaltete Ressourcen werden grunds鋞zlich vom GC freigegeben. Details s. MSDN
            CWin32Ex.FreeLibrary(m_hLibMySQLDLL); CWin32Ex.FreeLibrary(m_hLibMySQLExDLL); m_hLibMySQLDLL = IntPtr.Zero; m_hLibMySQLExDLL = IntPtr.Zero;
        }
        /// <summary>
        /// Suppressing finalization keeps the finalizer from running Dispose(false) a second time.
        /// </summary>
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }

        /// <summary>
        /// Static wrapper on the native client library, independent of any instance.
        /// </summary>
        public static void ExitLibMySQL() { LibMySQL.mysql_server_end(); }
        /// <summary>
        /// True only when the native call returns exactly 1.
        /// </summary>
        public static bool IsLibraryThreadSafe() { return LibMySQL.mysql_thread_safe() == 1; }
        public static Int64 LibraryVersion() { return LibMySQL.mysql_get_client_version(); }

        public void ClearTableCache() { TABLE_CACHE.RemoveAll(); }
        public bool ClearTableCache(CMyDatabase db) { return TABLE_CACHE.RemoveTables(db); }
        public bool ClearTableCache(string TableName) { return TABLE_CACHE.Remove(TableName); }

        public string Host { get { return m_sHost; } }
        public string Alias { get { return m_sAlias; } }
        public string User { get { return m_sUser; } set { m_sUser = value; } }
        public string Password { get { return m_sPassword; } }
        public int Port { get { return m_nPort; } }
        public string DataPath { get { return m_sDataRootPath; } }
        public string MySQLProgramPath { get { return m_sMySQLProgramPath; } }
        
        public bool ConnectAllowed { get { return m_bConnectAllowed; } private set { m_bConnectAllowed = value; } }
        
        /// <summary>
        /// Password and paths are not checked here; LoadServerINI returns this value and
        /// TestConnect requires it.
        /// </summary>
        public bool Valid { get { if(Port == 0) return false; if(string.IsNullOrEmpty(Host)) return false; if(string.IsNullOrEmpty(User)) return false; return true; } }
        public string AliasDisplayText { get {
                string sAlias = Alias; if(string.IsNullOrEmpty(Alias)) { sAlias = string.Format("{0}::{1}", Host, Port); }
                // Example: Alias "Alpha", Port 3307: "::3307" is missing, so the result is
                // "Alpha::3307"; Alias "Alpha::3307" already has it and stays. An empty Alias
                // already became "host::3307" above and passes this test, so the Format here only
                // runs with a non-empty Alias.
                string sSeparator = string.Format("::{0}", Port); if(sAlias.IndexOf(sSeparator, StringComparison.OrdinalIgnoreCase) == -1) { sAlias = string.Format("{0}::{1}", Alias, Port); }
                return sAlias; // z.B. "Alpha::3307" wird sonst als Alpha mit Port 3307 interpretiert
            } }

        public CMyServer()
        {
            m_hLibMySQLDLL = CWin32Ex.LoadLibrary("libMySQL.dll"); m_hLibMySQLExDLL = CWin32Ex.LoadLibrary("LibMySQLEx.dll");
        }
        /// <summary>
        /// Loads settings from the ini path; the result of LoadServerINI is not kept, so check
        /// Valid afterwards.
        /// </summary>
        public CMyServer(string ServerIniFileName) : this() { LoadServerINI(ServerIniFileName); }
        public CMyServer(string host, string alias, int port, string user, string password, string mysqlProgramPath, string mysqlDataPath) : this()
        {
            m_sHost = host;
            m_sAlias = alias;
            m_nPort = port;
            m_sUser = user;
            m_sPassword = password;
            m_sMySQLProgramPath = mysqlProgramPath;
            m_sDataRootPath = mysqlDataPath;
        }
        /// <summary>
        /// Writes a trace line and then frees only the native handles.
        /// </summary>
        ~CMyServer() { Console.WriteLine("Server Finalizer " + this.GetHashCode().ToString()); Dispose(false); }

        public CMyServer CopyForMultiThreading()
        {
            // Copies settings and the counter; the new instance loads its own library handles and
            // starts with an empty table cache.
            return new CMyServer() { ConnectAllowed = this.ConnectAllowed, m_sHost = this.m_sHost, m_sAlias = this.m_sAlias, m_nPort = this.m_nPort, m_sUser = this.m_sUser, m_sPassword = this.m_sPassword, m_sMySQLProgramPath = this.m_sMySQLProgramPath, m_sDataRootPath = this.m_sDataRootPath, QUERY_COUNTER = this.QUERY_COUNTER };
        }
        /// <summary>
        /// Only host (case-insensitive) and port count; user, alias and password are ignored.
        /// </summary>
        public virtual bool Equals(CMyServer obj) {
			if(ReferenceEquals(obj, null)) return false;
			if(string.Compare(Host, obj.Host, true) != 0) return false;
			if(Port != obj.Port) return false;
			return true;
        }
		/// <summary>
		/// Two nulls are equal; null against an instance is not.
		/// </summary>
		public static bool Equals(CMyServer objA, CMyServer objB) { return ReferenceEquals(objA, null) ? ReferenceEquals(objB, null) : objA.Equals(objB); }
		public override string ToString() { return string.Format("{0}::{1} ({2})", this.m_sHost, this.m_nPort, this.m_sUser); }

		// Test, ob das Application-Verzeichnis und die MySQL.exe existieren
        public bool ConnectApplicationToServer(string ProgramExePath, string ConnectErrorMsg, string DataDirErrorMsg)
        {
            // The path may name a directory or a file; a null path is shown as empty in the
            // message.
            if(string.IsNullOrEmpty(ProgramExePath) || (!System.IO.Directory.Exists(ProgramExePath) && !System.IO.File.Exists(ProgramExePath))) { 
                throw new CMySQLException(CMySQLException.eError.ParameterInvalid, "ProgramExePath", string.Format("Das Programm-Verzeichnis {0} muss existieren", ProgramExePath == null ? "" : ProgramExePath)); 
			}
            int nError = 0; string sError=""; string sWrongPath = "";
            // Short-circuit: TestConnect runs only if the ini loaded and is Valid; otherwise
            // nError and sError stay 0 and "". The message format gets {0} code, {1} text, {2}
            // alias, and a null format suppresses the box.
            if(!LoadServerINI(ProgramExePath) || !TestConnect(false, ref nError, ref sError)) { 
                if(ConnectErrorMsg != null) { MessageControl.Show(string.Format(ConnectErrorMsg, nError, sError, Alias), System.Windows.Forms.Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Stop); } 
                return false; 
            }
            // Here the format gets {0} the first missing path and {1} the data root.
            if(!CheckDirectoryAccess(ref sWrongPath)) { 
                if(DataDirErrorMsg != null) { MessageControl.Show(string.Format(DataDirErrorMsg, sWrongPath, DataPath), System.Windows.Forms.Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Stop); } 
                return false; 
            } return true;
        }
        /// <summary>
        /// Passing null messages means failures only return false, with no message box.
        /// </summary>
        public bool ConnectApplicationToServer(string ProgramExePath) { return ConnectApplicationToServer(ProgramExePath, null, null); }

        public bool LoadServerINI(string ServerIniFileName)
        {
            if(string.IsNullOrEmpty(ServerIniFileName)) { throw new CMySQLException(CMySQLException.eError.ParameterInvalid, "ServerIniFileName", "ServerIniFileName darf nicht leer sein"); }

            // Defaults: Werte, die z.B. eine 鋠tere 'server.ini' nicht enthielt.
            m_bConnectAllowed = true;
            // Every field is cleared before the file check, so a false return leaves the instance
            // with port 0 and therefore invalid.
            m_sHost = ""; m_sAlias = ""; m_nPort = 0; m_sUser = ""; m_sPassword = ""; m_sMySQLProgramPath = ""; m_sDataRootPath = "";

            char cDirSeparator = System.IO.Path.DirectorySeparatorChar;
            // Trailing spaces and separators are trimmed, so "C:\App\" becomes "C:\App" before a
            // file name is appended.
            string sIniFile = ServerIniFileName.TrimEnd(' ', cDirSeparator);

            if(string.IsNullOrEmpty(sIniFile)) { throw new CMySQLException(CMySQLException.eError.ValueInvalid, "server_ini", "server_ini darf nicht leer sein"); }
            // A path not ending in ".ini" is taken as a directory and a fixed ini file name is
            // appended.
            if(!sIniFile.EndsWith(".ini", StringComparison.OrdinalIgnoreCase)) { sIniFile += cDirSeparator.ToString() + ""+"S"+"e"+"rv"+"e"+"r"+"."+"in"+"i"; }
            
            if(!System.IO.File.Exists(sIniFile)) return false;
            CIniFile cIni = new CIniFile(sIniFile);
            m_sHost = cIni.Read(""+"SQL-S"+"e"+"rver", ""+"Server", ""+"loc"+"alhost");
            m_sDataRootPath = cIni.ReadPath(""+"SQL-S"+"e"+"rver", ""+"DataD"+"i"+"r"); m_sMySQLProgramPath = cIni.ReadPath(""+"SQL-S"+"e"+"rver", ""+"Serv"+"e"+"rDir");
            m_bConnectAllowed = cIni.ReadBool(""+"S"+"QL"+"-"+"S"+"e"+"rv"+"e"+"r", ""+"Ca"+"nCo"+"n"+"nec"+"t", true);

            // Optionale Parameter
            m_sAlias = cIni.Read("SQL-Server", "Alias"); m_nPort = cIni.ReadInt32("SQL-Server", "Port", 0); m_sUser = cIni.Read("SQL-Server", "User", "calrorex_root"); m_sPassword = cIni.Read("SQL-Server", "Password");
            // The stored password is encoded; it is decoded with CDES only when non-empty, so an
            // empty one stays empty.
            if(!string.IsNullOrEmpty(m_sPassword))
            { CDES Decoder = new CDES(); m_sPassword = Decoder.DecodeToString(m_sPassword); } // einfache Vers鋜r黙elung des Datenbanknutzer-Kennwortes
            // A file that exists but lacks a port still returns false, because the port default is
            // 0.
            return Valid;
        }
        public bool TestConnect(bool bShowErrorMessage, ref int ErrorCode, ref string ErrorMsg)
        {
            // Throws instead of returning false when the settings are incomplete.
            if(!Valid) { throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.Valid", "CMyServer muss Valid sein"); }
			using(CMyDatabase db = new CMyDatabase(this)) {
				// True when Open succeeds or the database reports a connection afterwards; the
				// using block closes it before returning.
				bool bResult = db.Open(bShowErrorMessage) || db.Connected; // vor .Open ist .Connected immer 'false'
				// ErrorMsg is overwritten only when the caller passed a non-null string.
				ErrorCode = db.ErrorCode; if(ErrorMsg != null) ErrorMsg = db.ErrorMessage; return bResult;
			}
        }
        public bool TestConnect(bool bShowErrorMessage) { int nError = 0; string sError = ""; return TestConnect(bShowErrorMessage, ref nError, ref sError); }
        /// <summary>
        /// The shortest overload shows error messages.
        /// </summary>
        public bool TestConnect() { return TestConnect(true); }

        // Test, ob das Daten-Verzeichnis und die Unterverzeichnisse existieren und zugreifbar sind
        public bool CheckDirectoryAccess(ref string WrongPath)
        {
            // Four directories are required: the data root and its dbs, mdbs and temp subfolders.
            string sDataDir = DataPath; string sDbsDir = System.IO.Path.Combine(DataPath, "dbs"); string sMDbsDir = System.IO.Path.Combine(DataPath, "mdbs"); string sTempDir = System.IO.Path.Combine(DataPath, "temp");
            // Cleared first so a successful check returns an empty path.
            WrongPath = "";
            // Checked in order; only the first missing directory is reported.
            if(!System.IO.Directory.Exists(sDataDir)) { WrongPath = sDataDir; return false; }
            if(!System.IO.Directory.Exists(sDbsDir)) { WrongPath = sDbsDir; return false; }
            if(!System.IO.Directory.Exists(sMDbsDir)) { WrongPath = sMDbsDir; return false; }
            if(!System.IO.Directory.Exists(sTempDir)) { WrongPath = sTempDir; return false; }
            return true;
        }
        public bool CheckDirectoryAccess() { string sWrongPath = ""; return CheckDirectoryAccess(ref sWrongPath); }
		
		public bool ExistDatabase(string DatabaseName)
		{
            if(string.IsNullOrEmpty(DatabaseName)) { throw new CMySQLException(CMySQLException.eError.ParameterInvalid, "DatabaseName", "Der Datenbank-Name darf nicht leer sein"); }
            // MyDB.StripFullDatabaseName splits the name into an optional ini part and the
            // database part.
            string sDatabaseIni = MyDB.StripFullDatabaseName(DatabaseName, MyDB.eDBNamePart.ServerIni);
            string sDatabaseName = MyDB.StripFullDatabaseName(DatabaseName, MyDB.eDBNamePart.Database);
            // The copy lets LoadServerINI repoint the server without touching this instance;
            // disposing it frees the copy's own library handles.
            using(CMyServer server = this.CopyForMultiThreading()) {
                // A named ini that fails to load or is invalid means the database is reported as
                // absent.
                if(!string.IsNullOrEmpty(sDatabaseIni) && !server.LoadServerINI(sDatabaseIni)) return false;
                using(CMyDatabase dbase = new CMyDatabase(server)) {
                    using(CMyRec mrc = new CMyRec(dbase)) {
                            // Backslashes are doubled before quotes are escaped; in the other
                            // order the backslash added for a quote would be doubled too. Example:
                            // O'Neil becomes O\'Neil.
                            string sEscapedName = (sDatabaseName ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
                            string sSql = string.Format("SHOW DATABASES LIKE '{0}'", sEscapedName);
                            bool bRow = mrc.Select(sSql) > 0;
                            while(bRow) {
                                // LIKE treats % and _ as wildcards, so each returned row is
                                // compared case-insensitively against the exact name; returning
                                // here still disposes the record, database and copy.
                                if(string.Compare(mrc.GetFieldText(0), sDatabaseName, true) == 0) { return true; }
                                bRow = mrc.MoveNext();
                            }
                    }
                }
            }
            // Reached when no row came back or none matched exactly.
            return false;
		}
    }
}
