/*
 * Manages one MySQL database whose table layout is described by a versioned RDD file, together
 * with an INF table that records the structure version and an INI table used for settings and
 * login counts. Open switches the target database name if needed and connects, creating the
 * database when it is missing. It then compares the stored version with the target version and
 * runs InitializeDatabase. CreateDatabase builds a new database from the RDD revision for a
 * version, statement by statement, and writes that version into the INF table.
 * UpdateDatabaseVersion steps the version up through ConvertDatabaseVersion inside one
 * transaction. CheckDBAndRDD verifies that the live tables match the RDD.
 */
namespace CALROREX.Database.MySQL
{
	using System;
	using System.Data;
	using System.Windows.Forms;
	using utilUIDotNet.Util;
	using CALROREX.Standard.CALROREXDateTime;
	using CALROREX.Standard.BasicFunc;
	using CALROREX.Database.DBDefs;

public class CMySQLDatabase : CMyDatabase
{
	protected string			m_sINITableName				= "";
	protected string			m_sINFTableName				= "";
	/// <summary>
	/// Key of the form "computer, user" set by RegisterLogin; RegisterLogout uses it and then
	/// empties it, so an empty value means no login is registered.
	/// </summary>
	protected string			m_sRegisterName				= "";

	protected string			m_sDatabaseShortName		= "";
	/// <summary>
	/// Structure version Open requires; a database with a lower stored version is rejected.
	/// </summary>
	private	int					m_nTargetVersion			= 1;
	/// <summary>
	/// When set, OpenOrCreate opens the database only if it already exists and otherwise falls
	/// through to creating it; the flag is cleared on first use.
	/// </summary>
	private	bool				m_bAutoCreateDB				= false;
	/// <summary>
	/// Gate for RegisterLogin and RegisterLogout; while false neither touches the INI table.
	/// </summary>
	protected bool				m_bRegisterLogins			= false;
	/// <summary>
	/// Cached stored version; 0 means not read yet, so GetDatabaseVersion queries the INF table
	/// again.
	/// </summary>
	protected int				m_nCurrentVersion			= 0;
	/// <summary>
	/// Created lazily by GetUserIniTable and released by CloseHelperTables.
	/// </summary>
	protected CMyINITable		m_UserIniTable				= null;
	/// <summary>
	/// Created lazily by GetIniTable and released by CloseHelperTables.
	/// </summary>
	protected CMyINITable		m_GlobalIniTable			= null;

	protected bool				m_bIsInitialized			= false;
	protected eDatabaseTypes	m_eDatabaseType				= eDatabaseTypes.UNKNOWN_DATABASE;
	protected eEngineTypes		m_eEngineType				= eEngineTypes.MyISAM;


	#region Public Member

	public string INITableName
	{
		get { return m_sINITableName; }
	}

	public string INFTableName
	{
		get { return m_sINFTableName; }
	}

	public bool IsInitialized
	{
		get { return m_bIsInitialized; }
	}

	public eDatabaseTypes DatabaseType
	{
		get { return m_eDatabaseType; }
	}

	/// <summary>
	/// Typ der Tabelle angeben: MyISAM, InnoDB, ...
	/// </summary>
	public eEngineTypes EngineType
	{
	  get { return m_eEngineType; }
    protected set { m_eEngineType = value; }
	}

	public string DatabaseShortName
	{
		get { return m_sDatabaseShortName; }
	}
	#endregion

	#region Public Methods

  /// <summary>
  /// Full constructor for concrete databases; all three names must be non-empty because version
  /// tracking, INI access and RDD lookup depend on them.
  /// </summary>
  protected CMySQLDatabase(CMyServer Server, string DatabaseName, eDatabaseTypes Type, 
    int TargetVersion, string INITableName, string INFTableName, string DatabaseShortName) : base(Server, DatabaseName)
  //Konstruktor
	{
		if (string.IsNullOrEmpty(INITableName))
    {
			throw new CMySQLException(CMySQLException.eError.ParameterInvalid, "INITableName",
			                          "Der Name der INI-Tabelle darf nicht leer sein");
	  }
	  
		if (string.IsNullOrEmpty(INFTableName))
    {
		  throw new CMySQLException(CMySQLException.eError.ParameterInvalid, "INFTableName",
		                            "Der Name der INF-Tabelle darf nicht leer sein");
	  }

    if (string.IsNullOrEmpty(DatabaseShortName))
    {
      throw new CMySQLException(CMySQLException.eError.ParameterInvalid, "DatabaseShortName",
                                "Das Kurzzeichen der Datenbank darf nicht leer sein");
    }

		m_sINITableName         = INITableName;
		m_sINFTableName         = INFTableName;
    m_sDatabaseShortName    = DatabaseShortName;
		m_nTargetVersion        = TargetVersion;
    m_eDatabaseType         = Type;
	}

  //für CMySQLClass
  public CMySQLDatabase(CMyServer server, string databaseName) : base(server, databaseName)
  {
    // This constructor takes the database name as the RDD short name and leaves the INI and INF
    // names empty, so Open on such an instance skips version checking and initialization.
    m_sDatabaseShortName = DatabaseName;
    if (string.IsNullOrEmpty(m_sDatabaseShortName))
    {
      throw new CMySQLException(CMySQLException.eError.MemberNotValid,"m_sDatabaseShortName",
                                "Das Kurzzeichen der Datenbank darf nicht leer sein");
    }
  }

  ~CMySQLDatabase()
  {
    // Finalizer path: false tells Dispose it runs from the finalizer rather than from an explicit
    // call.
    Dispose(false);
  }

  protected override bool Close(bool logout)
  {
    // The logout is registered first because RegisterLogout does nothing once the database is no
    // longer open.
    if (logout)
    {
      RegisterLogout();
    }

    // The cached INI tables hold references to this database and are released before the base
    // connection closes.
    CloseHelperTables();

    return base.Close(logout);
  }
    
  /// <summary>
  /// das Target angeben auf das eingestellt werden soll
  /// </summary>
	public int GetTargetVersion()
	{
		return m_nTargetVersion;
	}

	public bool Open(bool bShowErrorMessage, string databaseName)
	{
    // Fast path: same database name and a live connection need no further work.
    if (m_sDatabaseName == databaseName && Ping())
    {
      return true;
    }

    // Switching to another database name is refused while any connection or transaction is active;
    // after a switch the cached version and the initialized flag are reset so they are re-read for
    // the new database.
    if (null != databaseName && m_sDatabaseName != databaseName)
    {
      if (Connected || TransactionActive || IsOpen)
      {
        return false;
      }

      m_bIsInitialized                          = false;
      m_nCurrentVersion                         = 0;
      base.DatabaseName                         = databaseName;
    }

    // Covers the case where no new name was given and the connection is already live.
    if (IsOpen && Ping())
    {
      return true;
    }

    // Without an INF table there is no version to check, so the database is opened as is and
    // marked initialized directly.
    if (string.IsNullOrEmpty(INFTableName))
    {
      if (!base.Open(bShowErrorMessage, null))
      {
        return false;
      }

      m_bIsInitialized = true;
			RegisterLogin();

      return IsOpen;
    }


    //neu: auch wenn Datenbank nicht geöffnet werden kann --> Fehler zurückgeben
    if (!OpenOrCreate(bShowErrorMessage))
    {
      Close();
      return false;
    }

    // Only a lower stored version is rejected; a database newer than the target still opens.
    // Example: stored 3 with target 5 fails here, stored 6 with target 5 passes.
    if (GetCurrentVersion() < GetTargetVersion())
    {
      if (bShowErrorMessage)
      {
        MessageControl.ShowError("Databasestructure has wrong Version\n\n"
                                 + GetCurrentVersion() + " <> " + GetTargetVersion(),
                                 System.Windows.Forms.Application.ProductName);
      }

      Close();
      return false;
    }

    // A failed initialization is treated as an error rather than a false result, since the
    // structure itself was acceptable.
    if (!InitializeDatabase())
    {
      Close();
      throw new CMySQLException(CMySQLException.eError.ResultUnexpected,
                                "Die Datenbank: " + DatabaseName + " konnte nicht initialisiert werden!");
    }

    RegisterLogin();
    return IsOpen;
	}

	public bool Open(bool bShowErrorMessage)
	{
		return Open(bShowErrorMessage, null);
  }

  public bool Open()
  {
    return Open(false, null);
  }


  /// <summary>
  /// Builds every table of the RDD revision for DbTargetVersion into a new database, using a
  /// connection db that is connected to the server. Version 0 means the newest revision; revision
  /// indexes are zero-based, so version 3 reads revision index 2. Each statement can be vetoed by
  /// preCreateTable before it runs, or after it runs by postCreateTable. A veto stops the loop and
  /// returns false. On success the INF table receives the version.
  /// </summary>
  private static bool CreateSQLDatabase(CMyDatabase db, string DatabaseName, string RDDName, eEngineTypes engineType, int DbTargetVersion,
                                          string infTableName, PreCreateTable preCreateTable, PostCreateTable postCreateTable)
  {
    if (!db.Connected)
    {
      throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.Connected", "Die Datenbank muss Connected sein");
    }

    if (string.IsNullOrEmpty(DatabaseName))
    {
      throw new CMySQLException(CMySQLException.eError.ParameterInvalid, "DatabaseName",
                                "Der Datenbank-Name darf nicht leer sein");
    }

    CRDDFile rdd = MyDB.OpenRDDFile(db.Server, RDDName, DbTargetVersion, -1);
    if (0 == DbTargetVersion)
    {
      DbTargetVersion = rdd.RevisionCount;
    }

    string sql = rdd.GetSQLCreateStatement(DatabaseName, DbTargetVersion - 1);
    if (string.IsNullOrEmpty(sql))
    {
      throw new CMySQLException(CMySQLException.eError.ValueInvalid, "sql", 
        "rdd.GetSQLCreateTableStatement (" + DatabaseName + ", " + (DbTargetVersion - 1).ToString() + ") lieferte kein Resultat");
    }

    // The revision text is one script; splitting on ';' yields single statements, and empty pieces
    // such as the one after the final ';' are skipped below.
    string [] sqls = sql.Split(new char[] {';'});
    string		cmd;
    string		tableName = "";
    bool      bFailed = false;
    
    //Fremdschluesselpruefung (TagCnt) ausschalten
    db.ExecuteQuery("SET FOREIGN_KEY_CHECKS = 0;");
    
    for (int i = 0; i < sqls.Length; ++i)
    {
      sql = sqls[i];
    
      sql = sql.Trim();
      // Removes runs of four spaces used for indentation in the RDD script.
      sql = sql.Replace("    ", "");
    
      if (eEngineTypes.MyISAM != engineType)
      {
        // The RDD scripts are written for MyISAM; other engines are substituted by plain text
        // replacement.
        sql = sql.Replace("ENGINE=MyISAM", "ENGINE=" + engineType.ToString());
      }

      if (!string.IsNullOrEmpty(sql))
      {
        tableName = "";

        cmd   = sql;
        // Extracts the table name passed to the callbacks. Example: "CREATE TABLE `ADRESSE` ("
        // loses its first 13 characters, is cut at '(' to "`ADRESSE` " and is trimmed to
        // "ADRESSE". Statements that are not CREATE TABLE pass an empty name.
        if (cmd.StartsWith("CREATE TABLE ", StringComparison.OrdinalIgnoreCase))
        {
          cmd = cmd.Remove(0, 13);
          cmd = cmd.Substring(0, cmd.IndexOf('('));
          cmd = cmd.Trim(new char[] {' ', '(', '`'});

          tableName = cmd;
        }

        if (null != preCreateTable)
        {
          if (!preCreateTable(DatabaseName, tableName, sql, DbTargetVersion))
          {
            bFailed = true;
            break;
          }
        }

        db.ExecuteQuery(sql);

        if (null != postCreateTable)
        {
          if (!postCreateTable(DatabaseName, tableName, DbTargetVersion))
          {
            bFailed = true;
            break;
          }
        }
      }
    }

    if (!bFailed)
    {
      //Fremdschluesselpruefung (TagCnt) wieder einschalten
      db.ExecuteQuery("SET FOREIGN_KEY_CHECKS = 1;");

      // The two-argument constructor leaves the INF name empty, so this Open takes the plain path;
      // the version is then written explicitly into infTableName.
      using (CMySQLDatabase mySQLDB = new CMySQLDatabase(db.Server, DatabaseName))
      {
        if (mySQLDB.Open(false, DatabaseName))
        {
          mySQLDB.SetDatabaseVersion(infTableName, DbTargetVersion);

          return true;
        }
      }
    }

    //Fremdschluesselpruefung (TagCnt) wieder einschalten
    db.ExecuteQuery("SET FOREIGN_KEY_CHECKS = 1;");
    
    return false;
  }

  /// <summary>
  /// Creates a single table from the RDD named RDDName at the given version, using the same
  /// version-0 and zero-based revision rules as CreateSQLDatabase. It returns true once the
  /// statement has been executed; an empty RDD result throws instead.
  /// </summary>
  protected bool CreateSQLTable(string TableName, string RDDName, int Version)
	{
    if (!Connected)
    {
			throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.Connected", 
			                          "Die Datenbank muss Connected sein");
    }

    if (string.IsNullOrEmpty(TableName))
    {
			throw new CMySQLException(CMySQLException.eError.ParameterInvalid, "TableName", 
			                          "Der Tabellen-Name darf nicht leer sein");
    }

    CRDDFile rdd = MyDB.OpenRDDFile(Server, RDDName, Version, -1);
    if (0 == Version)
    {
      Version = rdd.RevisionCount;
    }

    string sql = rdd.GetSQLCreateTableStatement(TableName, Version - 1);
    if (string.IsNullOrEmpty(sql))
    {
      throw new CMySQLException(CMySQLException.eError.ValueInvalid, "sql", 
        "rdd.GetSQLCreateTableStatement (" + TableName + ", " + (Version - 1).ToString() 
        + ") lieferte kein Resultat");
    }

    ExecuteQuery(sql);

    return true;
  }

  #endregion

	#region Protected Methodes

  protected bool RegisterLogin()
	{
	  // Counts logins per computer and user in the LOGINS section of the INI table, for example
	  // the key "PC1, meier", and stores the count with a timestamp and the OS version.
	  if (!m_bRegisterLogins || false == IsOpen)
    {
      return false;
    }

		if (string.IsNullOrEmpty(INITableName))
		{
		  return false;
		}

		if (string.IsNullOrEmpty(INITableName))
		{
		  return false;
		}
			
    string userName = Server.User;
    if (string.IsNullOrEmpty(userName))
    {
      return false;
    }

    string regName = MyDB.GetComputerName() + ", " + MyDB.GetUserNameOnly(userName);
    if (string.IsNullOrEmpty(regName))
    {
      return false;
    }

		using (CMyINITable ini = new CMyINITable(this, INITableName))
    {
      CDateTime  dtNow = CDateTime.Now;
      string     osVer = MyDB.GetOSVersion();

      string     sLoginEntry = ini.ReadString("LOGINS", regName, "0");
      // The stored entry is converted with StrToInt32 and incremented; a missing key reads as "0"
      // and so becomes 1.
      int        anzLogins = CBasicFunc.StrToInt32(sLoginEntry) + 1;

  		sLoginEntry = ( anzLogins.ToString()
  			       + "  " + dtNow.ToString(eDateFormats.DD_MM_YYYY_HH_MM_SS)
  			       + " [" + osVer + "]");

	  	// Remembered so RegisterLogout decrements the same key even if the user or computer name
	  	// reported later differs.
	  	m_sRegisterName = regName;

			// An already running transaction is joined; otherwise the write gets its own
			// transaction, which is rolled back and the exception rethrown on failure.
			if (TransactionActive)
			{
        ini.WriteString("LOGINS", regName, sLoginEntry);
			}
			else
			{
				try
				{
					TransactionBegin(true);
          ini.WriteString("LOGINS", regName, sLoginEntry);
					TransactionCommit();
				}
				catch (Exception)
				{
					TransactionRollback();
					throw;
				}
			}
		}
		return true;
	}

  protected bool RegisterLogout()
	{
		if (!m_bRegisterLogins || false == IsOpen)
    {
      return false;
    }

    if (string.IsNullOrEmpty(m_sRegisterName) || string.IsNullOrEmpty(INITableName))
    {
      return false;
    }

    // The database may have been removed while open; in that case there is nothing to decrement.
    if (!Server.ExistDatabase(DatabaseName))
    {
      return false;
    }

    using (CMyINITable ini = new CMyINITable(this, INITableName))
    {
	  	// Reads the login count and lowers it by one; WriteInt32 stores only the number, so the
	  	// timestamp and OS text written at login are replaced.
	  	int anzLogins = (CBasicFunc.StrToInt32(ini.ReadString("LOGINS", m_sRegisterName, "0")) - 1);

			if (TransactionActive)
			{
        ini.WriteInt32("LOGINS", m_sRegisterName, anzLogins);
			}
			else
			{
				try
				{
					TransactionBegin(true);
          ini.WriteInt32("LOGINS", m_sRegisterName, anzLogins);
					TransactionCommit();
				}
				catch (Exception)
				{
					TransactionRollback();
					throw;
				}
			}
		}

  	// Cleared so a repeated logout does not decrement twice.
  	m_sRegisterName = "";
    return true;
	}

  /// <summary>
  /// Opens the database, or creates it when the open left it closed, and then caches the stored
  /// version. Creation uses GetCurrentVersion as the version to create. An existing database that
  /// still could not be opened is reported by an exception, not by false.
  /// </summary>
  protected bool OpenOrCreate(bool bShowErrorMessage)
  {
    if (m_bAutoCreateDB)
    {
      m_bAutoCreateDB = false;
      if (ExistDatabase())
      {
        if (!base.Open(bShowErrorMessage, null))
        {
          return false;
        }
      }
    }
    else if (!base.Open(bShowErrorMessage, null))
    {
      return false;
    }

    if (IsOpen)
    {
      // GetDatabaseVersion only queries when m_nCurrentVersion is 0, which Open resets after a
      // name switch.
      m_nCurrentVersion = GetDatabaseVersion(INFTableName);
      return true;
    }
    else
    {
      if (ExistDatabase())
      {
        string sMsg = "Die Datenbank: " + DatabaseName
                      + " existiert bereits.\nSie kann nicht erstellt werden!\n";
			  throw new CMySQLException(CMySQLException.eError.ResultUnexpected, sMsg);
      }
      
      if (!CreateDatabase(Server, DatabaseName, DatabaseShortName, EngineType,
                          GetCurrentVersion(), INFTableName, null, null))
      {
        string sMsg = "Die Datenbank: " + DatabaseName + " konnte nicht erstellt werden!";
			  throw new CMySQLException(CMySQLException.eError.ResultUnexpected, sMsg);
      }

      return true;
    }
  }

  /// <summary>
  /// Reads the version from the first row of TableName, preferring VERSION_STRUCT and falling back
  /// to a numeric PRGVERSION. An existing table with no rows gives 0. A non-zero result is served
  /// from m_nCurrentVersion without querying.
  /// </summary>
  protected int GetDatabaseVersion(string TableName)
	{
		if (string.IsNullOrEmpty(TableName))
		{
			throw new CMySQLException(CMySQLException.eError.ParameterInvalid, "TableName",
			                          "Der Tabellen-Name darf nicht leer sein");
		}

    if (0 != m_nCurrentVersion)
    {
      return m_nCurrentVersion;
    }

    if (!IsOpen)
    {
			throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.IsOpen",
			                          "Die Datenbank muss geöffnet sein");
    }

    using (CMyRec rec = new CMyRec(this, TableName))
    {
      int ver = 0;
      CMyTable table = rec.GetTable();
      if (rec.IsValidTable() && rec.Select(null, false) < 1)
      {
        return ver;
      }

      if (-1 != table.GetFieldIndex("VERSION_STRUCT"))
      {
        ver = rec.GetFieldInt32("VERSION_STRUCT");
      }

      if (0 == ver && -1 != table.GetFieldIndex("PRGVERSION"))
      {
        string tmp = rec.GetFieldValue("PRGVERSION");
        if (!string.IsNullOrEmpty(tmp))
        {
          // Convert.ToInt32 throws a FormatException when PRGVERSION is not a whole number.
          ver = System.Convert.ToInt32(tmp);
        }
      }

      return ver;
    }
  }

  /// <summary>
  /// Makes the INF table hold exactly one row and writes Version into it. Extra rows are deleted,
  /// and a missing row is appended with version 1. Version int.MaxValue stands for the target
  /// version. The method opens its own transaction when none is active and commits or rolls back
  /// only that one. Afterwards m_nCurrentVersion matches the stored value.
  /// </summary>
  protected bool SetDatabaseVersion(string TableName, int Version)
	{
    bool bStart = false;
    bool bSuccess = false;
    try
    {
      if (false == TransactionActive)
      {
        bStart = true;
        TransactionBegin();
      }

      if (string.IsNullOrEmpty(TableName))
      {
        throw new CMySQLException(CMySQLException.eError.ParameterInvalid, "TableName",
                                  "Der Tabellen-Name darf nicht leer sein");
      }

      if (!Connected && false == IsOpen)
      {
        throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.IsOpen",
                                  "Die Datenbank muss geöffnet oder Connected sein");
      }

      using (CMyRec rec = new CMyRec(this, TableName))
      {
        CMyTable table = rec.GetTable();
        if (null == table)
        {
          throw new CMySQLException(CMySQLException.eError.ResultUnexpected,
                                    "Die Tabelle: " + rec.DatabaseName + "." + rec.TableName + " wurde nicht gefunden");
        }

        long cnt = rec.Select(null, false);
        // Each pass deletes the current row and selects again until at most one row is left.
        while (cnt > 1)
        {
          rec.ModifyStart();
          rec.DeleteRec();
          rec.ModifyEnd();
          cnt = rec.Select(null, false);
        }

        if (cnt < 1)
        {
          rec.AppendStart();
          if (-1 != table.GetFieldIndex("VERSION_STRUCT"))
          {
            rec.SetFieldInt32("VERSION_STRUCT", 1);
          }
          if (-1 != table.GetFieldIndex("PRGVERSION"))
          {
            rec.SetFieldValue("PRGVERSION", "1");
          }
          if (-1 != table.GetFieldIndex("GUID"))
          {
            rec.SetFieldGUID("GUID");
          }
          rec.AppendEnd();
          cnt = rec.Select(null, false);
        }

        // Reached when appending did not produce exactly one row.
        if (1 != cnt)
        {
          throw new CMySQLException(CMySQLException.eError.ResultUnexpected, 
                                    "Der Versions-Record in der INF-Tabelle: " + rec.DatabaseName + "." + rec.TableName 
                                    + " muss vorhanden sein");
        }

        if (int.MaxValue == Version)
        {
          Version = GetTargetVersion();
        }

        rec.ModifyStart();
        if (-1 != table.GetFieldIndex("VERSION_STRUCT"))
        {
          rec.SetFieldInt32("VERSION_STRUCT", Version);
        }
        if (-1 != table.GetFieldIndex("VERSION_DATUM"))
        {
          rec.SetFieldDate("VERSION_DATUM", CDateTime.Now);
        }
        if (-1 != table.GetFieldIndex("VERSION_INFO"))
        {
          rec.SetFieldText("VERSION_INFO", Application.ProductName);
        }

        // Databases with the PRGVERSION layout also get the DATUM and INFO columns set together
        // with the version.
        if (-1 != table.GetFieldIndex("PRGVERSION"))
        {
          rec.SetFieldValue("PRGVERSION", Version.ToString());
          rec.SetFieldDate("DATUM", CDateTime.Now);
          rec.SetFieldText("INFO", Application.ProductName);
        }
        rec.ModifyEnd();

        m_nCurrentVersion = Version;
      }

      bSuccess = true;
      return bSuccess;
    }
    catch (Exception)
    {
      bSuccess = false;
      throw;
    }
    finally
    {
      // A transaction passed in by the caller is left for the caller to finish.
      if (TransactionActive && bStart)
      {
        if (bSuccess)
        {
          TransactionCommit();
        }
        else
        {
          TransactionRollback();
        }
      }
    }
	}

  #endregion

	#region Public methodes
  
  /// <summary>
  /// erstellt diese Datenbank und stellt sie auf die angegebene Version ein.
  /// </summary>
  /// <param name="dbTargetVersion">darf nicht 0 sein</param>
  public static bool CreateDatabase(CMyServer server, string dbName, string dbShortName,
                                    eEngineTypes engineType, int dbTargetVersion, string infTableName,
                                    PreCreateTable preCreateTable, PostCreateTable postCreateTable)
  {
    // Opens a server connection without a database name, since the database does not exist yet.
    CMyDatabase db = null;
    try
    {
      db = new CMyDatabase(server);
      if (!db.Open())
      {
        return false;
      }

      if (0 == dbTargetVersion)
      {
        throw new CMySQLException(CMySQLException.eError.ParameterInvalid, "dbTargetVersion",
                                  "Die Version darf nicht 0 sein");
      }

      if (string.IsNullOrEmpty(dbName))
      {
        throw new CMySQLException(CMySQLException.eError.ParameterInvalid, "dbName",
                                  "Der Name der Datenbank darf nicht leer sein");
      }

      if (string.IsNullOrEmpty(dbShortName))
      {
        throw new CMySQLException(CMySQLException.eError.MemberNotValid, "dbShortName",
                                  "Das Kurzzeichen der Datenbank darf nicht leer sein");
      }

      // dbShortName is passed as the RDD name, so the table layout comes from the RDD file of the
      // short name.
      if (!CreateSQLDatabase(db, dbName, dbShortName, engineType, dbTargetVersion, infTableName, preCreateTable, postCreateTable))
      {
        // A partly created database is removed so a later attempt starts from nothing; the
        // exception thrown next ends in the catch below and becomes false.
        db.Server.ClearTableCache();
        using (CMyDatabase db2 = new CMyDatabase(db.Server, dbName))
        {
          db2.RemoveDatabase();
        }

        string sMsg = "Die Datenbank " + dbName + " der Version " + dbTargetVersion.ToString() + " konnte nicht erstellt werden.";
        throw new CMySQLException(CMySQLException.eError.ResultUnexpected, sMsg);
      }

      // The RDD is loaded again for the new database, and the table cache is cleared so later
      // lookups read the new tables from the server.
      MyDB.OpenRDDFile(server, dbShortName, dbTargetVersion, -1);
      db.Server.ClearTableCache();

      db.Close();

      // Writes the version again through a database-level connection and runs the base
      // InitializeDatabase.
      using (CMySQLDatabase mysqlDB = new CMySQLDatabase(db.Server, dbName))
      {
        if (!mysqlDB.Open(false, dbName))
        {
          return false;
        }
        mysqlDB.SetDatabaseVersion(infTableName, dbTargetVersion);
        mysqlDB.InitializeDatabase();
      }
      return true;
    }
    catch (Exception)
    {
      // Every exception in creation, including invalid arguments, is reported as false.
      return false;
    }
    finally
    {
      if (null != db)
      {
        db.Dispose();
        db = null;
      }
    }
  }

  /// <summary>
  /// erstellt diese Datenbank und stellt sie auf die neuste Version aus der RDD ein.
  /// </summary>
  public bool CreateDatabase(string databaseName)
  {
    // Creates the database at the newest RDD revision; an RDD file that cannot be loaded or has no
    // revisions gives false.
    CRDDFile rdd = new CRDDFile();
    if (!rdd.LoadFile(MyDB.GetRddFilePath(Server, DatabaseShortName), false))
    {
      return false;
    }

    if (0 == rdd.RevisionCount)
    {
      return false;
    }

    int version = rdd.RevisionCount;
    return CreateDatabase(databaseName, version, null, null);
  }

  /// <summary>
  /// erstellt diese Datenbank und stellt sie auf die angegebene Version ein.
  /// </summary>
  public bool CreateDatabase(string databaseName, int dbTargetVersion, PreCreateTable preCreateTable, PostCreateTable postCreateTable)
  {
    // Zero or negative versions fall back to this object's target version, so the static overload
    // never receives 0 from here.
    if (dbTargetVersion <= 0)
    {
      dbTargetVersion = GetTargetVersion();
    }

    return CreateDatabase(Server, databaseName, DatabaseShortName, EngineType, dbTargetVersion, INFTableName, preCreateTable, postCreateTable);
  }

  /// <summary>
  /// Creates TableName from this database's RDD at DBVersion, where 0 means the newest revision.
  /// The database must open, and with bOverwriteIfExist an existing table is removed first. The
  /// cache entry is cleared so ExistTable reports the new state.
  /// </summary>
  public bool CreateTable(string TableName, bool bOverwriteIfExist, int DBVersion)
  {
    if (string.IsNullOrEmpty(m_sDatabaseShortName))
    {
      throw new CMySQLException(CMySQLException.eError.MemberNotValid, "m_sDatabaseShortName",
                                "Das Kurzzeichen der Datenbank darf nicht leer sein");
    }

    if (string.IsNullOrEmpty(DatabaseName))
    {
      throw new CMySQLException(CMySQLException.eError.ParameterInvalid, "DatabaseName",
                                "Der Name der Datenbank darf nicht leer sein");
    }

    if (!Open(false))
    {
      throw new CMySQLException(CMySQLException.eError.MemberNotValid, "Open()",
                                "Die Datenbank muss geöffnet sein");
    }

    if (string.IsNullOrEmpty(TableName))
    {
      throw new CMySQLException(CMySQLException.eError.ParameterInvalid, "TableName",
                                "Der Tabellen-Name der Datenbank darf nicht leer sein");
    }

    if (bOverwriteIfExist)
    {
      RemoveTable(TableName);
    }

    Server.ClearTableCache(TableName);

    if (!CreateSQLTable(TableName, m_sDatabaseShortName, DBVersion))
    {
      return false;
    }

    return ExistTable(TableName);
  }

  public bool CreateTable(string TableName, bool bOverwriteIfExist)
  {
    return CreateTable(TableName, bOverwriteIfExist, 0);
  }

  /// <summary>
  /// Decides whether a database column type matches an RDD type. Equal types match, but strings
  /// must also have equal sizes, for example String 40 against String 50 fails. Boolean and Byte
  /// count as the same type, and so do TimeStamp and DateTime.
  /// </summary>
  bool CompareDatatype(eSQLType type1, int size1, eSQLType type2, int size2)
  {
    if (type1 == type2)
    {
      return eSQLType.String == type1 ? size1 == size2 : true;
    }

    if ((eSQLType.Boolean == type1 || eSQLType.Byte == type1) && (eSQLType.Boolean == type2 || eSQLType.Byte == type2))
    {
      return true;
    }

    if ((eSQLType.TimeStamp == type1 || eSQLType.DateTime == type1) && (eSQLType.TimeStamp == type2 || eSQLType.DateTime == type2))
    {
      return true;
    }

    return false;
  }

  public void CheckDBAndRDD()
  //prüft daten übereinstimmung zwischen RDD und DB
  {
    // Checks the RDD revision for the stored version against the live database and throws
    // ApplicationException at the first mismatch. Each RDD table must exist, each RDD field must
    // exist with a compatible type, and every database field must appear in the RDD. Tables found
    // only in the database are not examined.
    CRDDFile rdd = MyDB.OpenRDDFile(Server, m_sDatabaseShortName, 0, -1);
    string rddName = rdd.FileName;
    CRevision aktuelleVersion = rdd.GetRevision(GetCurrentVersion() - 1);

    if (null == aktuelleVersion)
    {
      throw new ApplicationException("Die Revision " + GetCurrentVersion().ToString() + " muss vorhanden sein");
    }

    for (int tbl = 0; tbl < aktuelleVersion.TableCount; ++tbl)
    {
      CTable rddTable = aktuelleVersion.GetTable(tbl);
      
      CMyTable table  = GetTable(rddTable.Name);

      if (null == table)
      {
        throw new ApplicationException("Das RDD-File '" + rddName + "' passt nicht zur DB '" + ToString() + "'.\n"
          + "Die Tabelle `" + rddTable.Name + "` fehlt in der DB!");
      }

      for (int fld = 0; fld < rddTable.FieldCount; ++fld)
      {
        CField field = rddTable.GetField(fld);

        if (!table.ExistField(field.Name))
        {
          throw new ApplicationException("Das RDD-File '" + rddName + "' passt nicht zur DB '" + ToString() + "'.\n"
            + "Das Feld `" + rddTable.Name + "`.`" + field.Name + "` existiert nicht auf der DB!");
        }

        CMyField myField = table.GetField(field.Name);
        if (!CompareDatatype(myField.Type, myField.Length, field.Type, field.Size))
        {
          // For two strings CompareDatatype fails only on size, so the message reports the
          // lengths.
          if (myField.Type == eSQLType.String && field.Type == eSQLType.String)
          {
            throw new ApplicationException("Das RDD-File '" + rddName + "' passt nicht zur DB '" + ToString() + "'.\n"
              + "Das Feld `" + rddTable.Name + "`.`" + field.Name + "` hat die falsche Grösse! " + myField.Length + " statt " + field.Size + ".");
          }

          throw new ApplicationException("Das RDD-File '" + rddName + "' passt nicht zur DB '" + ToString() + "'.\n"
            + "Das Feld `" + rddTable.Name + "`.`" + field.Name + "` hat den falschen Datentyp! " + myField.Type + " statt " + field.Type + ".");
        }
      }

      for (int fld = 0; fld < table.FieldCount; ++fld)
      {
        CMyField field = table.GetField(fld);

        if (-1 == rddTable.FindField(field.Name))
        {
          throw new ApplicationException("Das RDD-File '" + rddName + "' passt nicht zur DB '" + ToString() + "'.\n"
            + "Das Feld `" + rddTable.Name + "`.`" + field.Name + "` existiert nicht im RDD!");
        }
      }
    }
  }

  /// <summary>
  /// Returns the INI table bound to the current server user, built and fully cached on first call
  /// and reused afterwards until CloseHelperTables releases it.
  /// </summary>
  public CMyINITable GetUserIniTable()
	{
    if (string.IsNullOrEmpty(INITableName))
    {
			throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.INITableName", 
			                          "Der INI-Tabellen-Name darf nicht leer sein");
    }

    if (null != m_UserIniTable)
    {
      return m_UserIniTable;
    }

    if (!Open())
    {
      throw new CMySQLException(CMySQLException.eError.MemberNotValid, "Open()",
                                "Die Datenbank muss geöffnet sein");
    }

    m_UserIniTable = new CMyINITable(this, INITableName, Server.User);
    m_UserIniTable.CacheAllData();
    return m_UserIniTable;
  }

  /// <summary>
  /// Same as GetUserIniTable but without a user binding; the result is cached separately.
  /// </summary>
  public CMyINITable GetIniTable()
	{
    if (string.IsNullOrEmpty(INITableName))
    {
			throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.INITableName", 
			                          "Der INI-Tabellen-Name darf nicht leer sein");
    }

    if (null != m_GlobalIniTable)
    {
      return m_GlobalIniTable;
    }

    if (!Open())
    {
      throw new CMySQLException(CMySQLException.eError.MemberNotValid, "Open()", 
                                "Die Datenbank muss geöffnet sein");
    }

    m_GlobalIniTable = new CMyINITable(this, INITableName);
    m_GlobalIniTable.CacheAllData();
    return m_GlobalIniTable;
  }

  /// <summary>
  /// Returns the MANDANT column of the first INF row as the display title, or the database name
  /// when there is no INF table, no row or no such column.
  /// </summary>
  public string GetDatabaseTitle()
  {
    string infoTable = INFTableName;

    if (string.IsNullOrEmpty(infoTable))
    {
      return DatabaseName;
    }

    if (!IsOpen)
    {
			throw new CMySQLException(CMySQLException.eError.MemberNotValid, "this.IsOpen", 
			                          "Die Datenbank muss geöffnet sein");
    }

    using (CMyRec rec = new CMyRec(this, infoTable))
    {
      CMyTable table = rec.GetTable();
      if (rec.IsValidTable() && rec.Select(null, false) >= 1 && -1 != table.GetFieldIndex("MANDANT"))
      {
        return rec.GetFieldText("MANDANT");
      }
    }

    return DatabaseName;
	}

  /// <summary>
  /// Runs once per open: the flag stays set until Open switches to another database name. Overrides
  /// that add their own setup must handle the flag themselves.
  /// </summary>
  public virtual bool InitializeDatabase()
  {
    if (m_bIsInitialized)
    {
      return true;
    }

    m_bIsInitialized = true;

    return true;
  }

  /// <summary>
  /// Base version converts nothing and returns false, so WorkerUpdateDatabaseVersion stops at once
  /// unless a subclass overrides it. An override must store the next version, for example through
  /// SetDatabaseVersion, because the loop re-reads the version after each step.
  /// </summary>
  public virtual bool ConvertDatabaseVersion(int fromVersion)
  //konvertiert die DB gemäss der aktuellen Version in die nächste Stufe
	{
		return false;
  }

  /// <summary>
  /// Version stored in this database's INF table, cached after the first read.
  /// </summary>
  public virtual int GetCurrentVersion()
  {
    return GetDatabaseVersion(INFTableName);
  }

  private bool SetCurrentVersion(int Version)
  {
    return SetDatabaseVersion(INFTableName, Version);
  }

  /// <summary>
  /// True only when the stored version is below the target and is not -1. Example: target 5 with
  /// stored 3 gives true; stored 5 or 6 gives false.
  /// </summary>
  public bool NeedToConvertDatabase()
	{
    int curVers = GetCurrentVersion();
    if (-1 == curVers)
    {
      return false;
    }

    if (curVers == GetTargetVersion())
    {
      return false;
    }

    if (curVers > GetTargetVersion())
    {
      return false;
    }
    return true;
	}

  /// <summary>
  /// Brings an open database up to the target version in one transaction that is rolled back
  /// completely if any step throws. The caller must not hold a transaction, and no one else may use
  /// the database.
  /// </summary>
  public bool UpdateDatabaseVersion()
	{
		if (!IsOpen)
		{
			throw new CMySQLException(CMySQLException.eError.MemberNotValid, "Die Datenbank muss geöffnet sein.");
	  }

		if (TransactionActive)
		{
			throw new CMySQLException(CMySQLException.eError.MemberNotValid, "Es darf keine Transaktion geöffnet sein.");
	  }

  	if (!NeedToConvertDatabase())
    {
      return true;
    }

    if (IsDatabaseInUse())
    {
      string sErrMsg;
      sErrMsg = "Die Datenbank: '" + DatabaseName + "' kann nicht konvertiert werden da sie noch benutzt wird!";
	  	throw new CMySQLException(CMySQLException.eError.ResultUnexpected, sErrMsg);
    }

    bool bSuccess = false;
    try
    {
      TransactionBegin(true);
  		bSuccess = WorkerUpdateDatabaseVersion();
	  	TransactionCommit();
	  }
	  catch (Exception)
	  {
		  TransactionRollback();
		  throw;
	  }

    // The table cache is cleared because conversion steps may have changed table structures; the
    // final comparison turns a run that stopped short of the target into an exception.
    Server.ClearTableCache(this);
    if (GetCurrentVersion() != GetTargetVersion())
    {
      throw new CMySQLException(CMySQLException.eError.ResultUnexpected, 
                                "Die Version der Datenbank muss jetzt " + GetTargetVersion() 
                                + " sein und nicht " + GetCurrentVersion());
    }
    return bSuccess;
	}

  /// <summary>
  /// Converts one step at a time, from the stored version until it reaches the target. Example:
  /// stored 2 with target 4 calls ConvertDatabaseVersion(2) and then ConvertDatabaseVersion(3). The
  /// table cache is cleared before each step so it sees the previous step's changes. A step that
  /// returns false ends the run with false.
  /// </summary>
  protected bool WorkerUpdateDatabaseVersion()
	{
		for ( int curVersion = GetCurrentVersion();
		      curVersion < GetTargetVersion();
		      curVersion = GetCurrentVersion())
		{
      Server.ClearTableCache(this);
      if (!ConvertDatabaseVersion(curVersion))
      {
        return false;
      }
		}

		return true;
  }

  /// <summary>
  /// Disposes both cached INI tables and clears the fields so the next Get call builds fresh ones.
  /// </summary>
  protected void CloseHelperTables()
  {
    if (null != m_UserIniTable)
    {
      m_UserIniTable.Dispose();
      m_UserIniTable = null;
    }

    if (null != m_GlobalIniTable)
    {
      m_GlobalIniTable.Dispose();
      m_GlobalIniTable = null;
    }
  }

  #endregion

  #region "ToString" and Delegtes

  public override string ToString()
  {
    // Renders as host::port.database (user), as used in the CheckDBAndRDD messages.
    return Server.Host + "::" + Server.Port + "." + DatabaseName + " (" + Server.User + ")";
  }

  /// <summary>
  /// Called before each statement during creation; returning false stops creation before that
  /// statement runs.
  /// </summary>
  public delegate bool PreCreateTable(string DatabaseName, string TableName, string CreateTableCommand, int DBVersion);
  /// <summary>
  /// Called after each statement during creation; returning false stops creation and the new
  /// database is removed.
  /// </summary>
  public delegate bool PostCreateTable(string DatabaseName, string TableName, int DBVersion);

  #endregion
}
}
