/*
 * Static helpers for the MySQL layer: they map MySQL column types to the internal eSQLType and
 * field flags, locate and version-check a table definition (RDD) file, and escape or normalise
 * text for SQL statements. They also convert GUIDs to and from text, and split or build database
 * names of the form "ServerIni::Database". All methods are stateless and independent. The blob and
 * memo mapping is the one exception: ChangeFieldType reads back the BLOB_FLAG and BINARY_FLAG
 * combination that ParseFieldInfos writes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CALROREX.Database.DBDefs;

namespace CALROREX.Database.MySQL
{
  public class MyDB
  {
    public const bool MYDB_OK = true;
    /// <summary>
    /// Both error codes are -1, so a returned -1 alone does not tell a failed query from a missing
    /// item.
    /// </summary>
    public const int MYDB_EXECUTE_QUERY_ERROR = -1;
    public const int MYDB_NOT_FOUND = -1;
    public const int MYDB_DEFAULT_PORT = 3306;
	  public const int DEFAULT_DATABASE_VERSION = 0;
    public const int INVALID_DATABASE_VERSION = int.MaxValue;

    /// <summary>
    /// The attributes matter only for the blob family, where BLOB_FLAG together with BINARY_FLAG
    /// picks Blob, and anything else picks Memo. ParseFieldInfos sets exactly these flags, so its
    /// Blob and Memo results map back unchanged. Null and Geometry are treated as String.
    /// </summary>
    internal static eSQLType ChangeFieldType( eMySQLTypes type, eFieldAttr attr )
    {
      switch( type )
      {
        case eMySQLTypes.Tiny:
          return eSQLType.Byte;
        case eMySQLTypes.Short:
        case eMySQLTypes.Year:
          return eSQLType.Int16;
        case eMySQLTypes.Long:
        case eMySQLTypes.Int24:
          return eSQLType.Int32;
     	  case eMySQLTypes.Float:
        case eMySQLTypes.Double:
          return eSQLType.Double;
        case eMySQLTypes.Longlong:
          return eSQLType.Int64;
        case eMySQLTypes.Timestamp:
        case eMySQLTypes.Date:
        case eMySQLTypes.Time:
        case eMySQLTypes.Datetime:
        case eMySQLTypes.Newdate:
          return eSQLType.DateTime;
        case eMySQLTypes.Tiny_blob:
        case eMySQLTypes.Medium_blob:
        case eMySQLTypes.Long_blob:
        case eMySQLTypes.Blob:
          if( ( attr & eFieldAttr.BLOB_FLAG ) != 0 && ( attr & eFieldAttr.BINARY_FLAG ) != 0 )
            return eSQLType.Blob;
          return eSQLType.Memo;
        case eMySQLTypes.Enum:
        case eMySQLTypes.Set:
        case eMySQLTypes.Var_string:
        case eMySQLTypes.String:
          return eSQLType.String;
        case eMySQLTypes.Decimal:
        case eMySQLTypes.Newdecimal:
          return eSQLType.Currency;
        case eMySQLTypes.Null:
        case eMySQLTypes.Geometry:
          return eSQLType.String;
        default:
          return eSQLType.Unknown;
      }
    }

    /// <summary>
    /// fromVersion 0 means "latest" and is replaced by RevisionCount. toVersion -1 means "no upper
    /// bound". Versions are 1-based, and GetRevision is 0-based, so version n is checked as
    /// revision n-1. For example, with 5 revisions and fromVersion 0, revision index 4 is checked.
    /// An invalid range, an unreadable file or a missing revision throws CMySQLException instead of
    /// returning null.
    /// </summary>
    internal static CRDDFile OpenRDDFile( CMyServer Server, string RDDShortName, int fromVersion, int toVersion )
    {
      // Sicherstellen dass die Versionen den gültigen Bereich haben:
      if( ( fromVersion < 0 ) || ( fromVersion > 999 ) )
        throw new CMySQLException( CMySQLException.eError.ParameterInvalid, "fromVersion", "fromVersion muss zwischen 0 und 999 sein" );
      // toVersion is only range-checked when it is not the -1 sentinel.
      if( toVersion != -1 )
        if( ( toVersion <= 0 ) || ( toVersion > 999 ) )
          throw new CMySQLException( CMySQLException.eError.ParameterInvalid, "toVersion", "toVersion muss -1 oder zwischen 1 und 999 sein" );

      CRDDFile RDDFile = new CRDDFile();

      string FileName = GetRddFilePath( Server, RDDShortName );
      if( !RDDFile.LoadFile( FileName, false ) )
      {
        string Msg = string.Format( "Die Datei {0} fehlt oder ist ungültig!", FileName );
        throw new CMySQLException( CMySQLException.eError.ParameterInvalid, Msg, true );
      }

      if( fromVersion == 0 )
        fromVersion = RDDFile.RevisionCount;

      // sicherstellen das die angeforderte Version existiert
      if( RDDFile.GetRevision( fromVersion - 1 ) == null )
      {
        string Msg = string.Format( "Die Version {0} in {1} existiert nicht.", fromVersion, FileName );
        throw new CMySQLException( CMySQLException.eError.ResultUnexpected, Msg );
      }

      // sicherstellen das die angeforderte Version existiert
      if( ( toVersion != -1 ) && ( RDDFile.GetRevision( toVersion - 1 ) == null ) )
      {
        string Msg = string.Format( "Die Version {0} in {1} existiert nicht.", toVersion, FileName );
        throw new CMySQLException( CMySQLException.eError.ResultUnexpected, Msg );
      }

      return RDDFile;
    }

    /// <summary>
    /// DataPath is concatenated without adding a separator, so it must already end with one. For
    /// example, "/data/" and "abc" give "/data/DBS/DAT/abc_SQL.rdd".
    /// </summary>
    internal static string GetRddFilePath( CMyServer server, string dbShortName )
    {
      char c = System.IO.Path.DirectorySeparatorChar;
      return server.DataPath + "DBS" + c + "DAT" + c + dbShortName + "_SQL.rdd";
    }

    internal static string GetComputerName()
    {
      return System.Environment.MachineName;
    }

    internal static string GetComputerUser()
    {
      if( string.IsNullOrEmpty( System.Environment.UserDomainName ) )
        return System.Environment.UserName;

      return System.Environment.UserDomainName + "\\" + System.Environment.UserName;
    }

    internal static string GetOSVersion()
    {
      return System.Environment.OSVersion.VersionString;
    }

    /// <summary>
    /// Prefixes each quote and backslash with a backslash. In LIKE mode it also escapes '_' and '%'
    /// so they match literally. Empty or null input yields "".
    /// </summary>
    public static string CheckMySQLString( string str, bool bUseInLIKE )
    {
      if( string.IsNullOrEmpty( str ) )
        return "";

      string CheckChars;
      // The backslash must come first in CheckChars, so that backslashes added for later
      // characters are not escaped again.
      if( bUseInLIKE == true )
        CheckChars = "\\'\"_%";
      else
        CheckChars = "\\'\"";

      if( str.IndexOfAny( CheckChars.ToCharArray() ) == -1 )
        return str;    // nichts zu tun? -> raus

      // In LIKE mode a backslash is doubled here and then doubled again by the loop. For example,
      // "a\b" becomes "a\\\\b", which MySQL reads as one literal backslash inside a LIKE pattern.
      // Outside LIKE mode it becomes "a\\b".
      if( bUseInLIKE == true )
      {
        // LIKE-Escape Behandlung
        if( str.IndexOf( '\\' ) != -1 )    // muß davor behandelt werden
        {
          str = str.Replace( "\\", "\\\\" );
        }
      }

      // Single-character builders are reused. Position 0 of FromChar and position 1 of ToChar are
      // overwritten with each character to be escaped, so the pair is "x" to "\x".
      StringBuilder FromChar = new StringBuilder( " " );    // Absichtlich Leerzeichen als Dummy zum ersetzen
      StringBuilder ToChar = new StringBuilder( "\\ " );

      for( int i = 0; i < CheckChars.Length; i++ )
      {
        FromChar[ 0 ] = CheckChars[ i ];
        ToChar[ 1 ] = CheckChars[ i ];
        str = str.Replace( FromChar.ToString(), ToChar.ToString() );
      }

      return str;
    }

    internal static string MakeDatabaseName( string DatabaseName )
    {
      if( DatabaseName == null )
        return "";
      // Strips surrounding spaces and backticks and lowercases the result, so "`Kunden` " becomes
      // "kunden". Table names get the same treatment, while field names are uppercased instead.
      return DatabaseName.Trim( new char[] { ' ', '`' } ).ToLower();
    }

    internal static string MakeTableName( string TableName )
    {
      if( TableName == null )
        return "";
      return TableName.Trim( new char[] { ' ', '`' } ).ToLower();
    }

    internal static string MakeFieldName( string FieldName )
    {
      if( FieldName == null )
        return "";
      return FieldName.Trim( new char[] { ' ', '`' } ).ToUpper();	// alles in Grossbuchsteben wandeln
    }

    internal static string MakeEscapeString( byte[] Buffer )
    {
      if( Buffer == null || Buffer.Length == 0 )
        return "";

      // Each input byte may expand to two characters, plus one for the terminator. That is why the
      // capacity is twice the length plus one.
      StringBuilder To = new StringBuilder( 2 * ( Buffer.Length + 1 ) );   // laut mysql_real_escape_string API aufruf zu 'to' muss dieser Puffer die 2-Fache größe haben!
      LibMySQL.mysql_escape_string( To, Buffer, Buffer.Length );
      return To.ToString();
    }

    internal static string MakeEscapeString( char ch )
    {
      // Only the low byte of the char is passed, so characters above 255 lose their upper bits.
      return MakeEscapeString( new byte[] { ( byte )ch } );
    }

    internal static string MakeEscapeString( string Text )
    {
      if( string.IsNullOrEmpty( Text ) )
        return "";

      StringBuilder To = new StringBuilder( 2 * ( Text.Length + 1 ) );   // laut mysql_real_escape_string API aufruf zu 'to' muss dieser Puffer die 2-Fache größe haben!
      LibMySQL.mysql_escape_string( To, Text, Text.Length );
      return To.ToString();
    }

    /// <summary>
    /// to is always cleared. If its capacity is too small, a new builder is created and returned
    /// instead, so callers must use the return value rather than the passed-in builder.
    /// </summary>
    internal static StringBuilder MakeEscapeString( StringBuilder from, StringBuilder to )
    {
      to.Length = 0;
      if( from == null || from.Length == 0 )
        return to;

      int newsize = 2 * ( from.Length + 1 );
      if( to.Capacity < newsize )
        to = new StringBuilder( 2 * ( from.Length + 1 ) );   // laut mysql_real_escape_string API aufruf zu 'to' muss dieser Puffer die 2-Fache größe haben!

      LibMySQL.mysql_escape_string( to, from, from.Length );
      return to;
    }

    /// <summary>
    /// Only the first and last characters are checked for '*' or '%'. A wildcard in the middle, as
    /// in "a*b", is not detected.
    /// </summary>
    public static bool HasSearchJoker( string SearchText )
    {
      if( string.IsNullOrEmpty( SearchText ) )
        return false;

      char c = SearchText[ 0 ];
      if( c == '*' || c == '%' )
        return true;

      c = SearchText[ SearchText.Length - 1 ];
      if( c == '*' || c == '%' )
        return true;

      return false;
    }

    /// <summary>
    /// A leading '*' becomes '%', and all trailing '*' become a single '%'. For example, "*abc**"
    /// becomes "%abc%". Inner '*' characters are left as they are.
    /// </summary>
    public static string ReplaceSearchJoker( string SearchText )
    {
      if( string.IsNullOrEmpty( SearchText ) )
        return "";

      if( SearchText[ 0 ] == '*' )
      {
        SearchText = SearchText.Remove( 0, 1 );
        SearchText = SearchText.Insert( 0, "%" );
      }
      // This test runs after the leading replacement, so "*" alone becomes "%" and the trailing
      // branch is skipped.
      if( SearchText[ SearchText.Length - 1 ] == '*' )
      {
        SearchText = SearchText.TrimEnd( new char[] { '*' } );
        SearchText += "%";
      }

      return SearchText;
    }

    /// <summary>
    /// Only the lowercase prefixes "guid" and "uuid", hyphens, braces and spaces are removed.
    /// Exactly 32 characters must remain. Wrong lengths and non-hex text both return Guid.Empty
    /// rather than throwing. This accepts what TextFromGUID produces.
    /// </summary>
    public static Guid GUIDFromText( string Value )
    {
      if( string.IsNullOrEmpty( Value ) )
        return Guid.Empty;

      Value = Value.Replace( "guid", "" );
      Value = Value.Replace( "uuid", "" );
      Value = Value.Replace( "-", "" );
      Value = Value.Replace( "{", "" );
      Value = Value.Replace( "}", "" );
      Value = Value.Replace( " ", "" );

      if( Value.Length != 32 )
        return Guid.Empty;

      try
      {
        return new Guid( Value );
      }
      catch( Exception )
      { ; }

      return Guid.Empty;
    }

    public static Guid NewGUID()
    {
      return Guid.NewGuid();
    }

    public static string TextFromGUID()
    {
      return TextFromGUID( Guid.NewGuid() );
    }

    public static string TextFromGUID( Guid guid )
    {
      // The default Guid.ToString format is hyphenated, so the result looks like
      // "{xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}".
      return "{" + guid.ToString() + "}";
    }

    public enum eDBNamePart { Database = 0, ServerIni };

    public static string StripFullDatabaseName( string DatabaseFullName )
    {
      return StripFullDatabaseName( DatabaseFullName, eDBNamePart.Database );
    }

    /// <summary>
    /// Splits "ServerIni::Database" at the first "::". For example, "C:\cfg::mydb" yields ServerIni
    /// "C:\cfg\Server.ini" and Database "mydb" when '\' is the separator. Without "::" the
    /// ServerIni part is "". Only the whole input is trimmed, so spaces after "::" stay in the
    /// database part.
    /// </summary>
    public static string StripFullDatabaseName( string DatabaseFullName, eDBNamePart part )
    {
      if( string.IsNullOrEmpty( DatabaseFullName ) )
        return "";

      string DBName = DatabaseFullName.Trim();
      if( DBName.Length == 0 )
        return "";

      string ServerFile = "";

      char c = System.IO.Path.DirectorySeparatorChar;

      if( DBName.IndexOf( "::" ) != -1 )
      {
        ServerFile = DBName.Substring( 0, DBName.IndexOf( "::" ) );
        DBName = DBName.Remove( 0, ServerFile.Length + 2 );
      }

      // If the server part names a directory rather than an .ini file, "Server.ini" is appended
      // after stripping trailing separators and spaces.
      ServerFile = ServerFile.TrimEnd( new char[] { ' ', c } );
      if( ServerFile.Length > 0 && !ServerFile.EndsWith( ".ini", StringComparison.OrdinalIgnoreCase ) )
        ServerFile += c + "Server.ini";

      if( part == eDBNamePart.ServerIni )
        return ServerFile;
      if( part == eDBNamePart.Database )
        return DBName;
      return "";
    }

    public static string MakeFullDatabaseName( string DatabaseName )
    {
      return MakeFullDatabaseName( DatabaseName, null );
    }

    /// <summary>
    /// This is the inverse of StripFullDatabaseName. For example, "mydb" with "C:\cfg\" gives
    /// "C:\cfg\Server.ini::mydb". With no usable ini path, only the trimmed database name is
    /// returned.
    /// </summary>
    public static string MakeFullDatabaseName( string DatabaseName, string ServerIniFileName )
    {
      if( string.IsNullOrEmpty( DatabaseName ) )
        return "";

      DatabaseName = DatabaseName.Trim();
      if( string.IsNullOrEmpty( ServerIniFileName ) )
        return DatabaseName;

      char c = System.IO.Path.DirectorySeparatorChar;
      ServerIniFileName = ServerIniFileName.TrimEnd( new char[] { ' ', c } );
      if( ServerIniFileName.Length == 0 )
        return DatabaseName;

      if( !ServerIniFileName.EndsWith( ".ini", StringComparison.OrdinalIgnoreCase ) )
        ServerIniFileName += c + "Server.ini";

      return string.Format( "{0}::{1}", ServerIniFileName, DatabaseName );
    }

    /// <summary>
    /// Reads consecutive digits from start and stops at the first non-digit. For example,
    /// "decimal(10,2)" from index 8 gives 10. If there are no digits, it returns 0.
    /// Convert.ToUInt32 throws on more digits than fit in a uint.
    /// </summary>
    internal static uint GetNum( string str, int start )
    {
      string NumStr = "";
      for( int i = start; i < str.Length; i++ )
      {
        char c = str[ i ];
        if( !Char.IsDigit( c ) )
          break;
        NumStr += c;
      }

      if( NumStr.Length == 0 )
        return 0;

      return Convert.ToUInt32( NumStr );
    }

    /// <summary>
    /// Builds a field description from textual column metadata: name, type text such as "int(10)
    /// unsigned", a null flag, key markers and extras. Comparisons are case-insensitive because of
    /// the lowercasing. If the type or name is empty, the field is returned with default values and
    /// no name.
    /// </summary>
    public static MYSQL_FIELD ParseFieldInfos( string col_Field, string col_Type, string col_Null, string col_Key, string col_Extra )
    {
      MYSQL_FIELD field = new MYSQL_FIELD();

      col_Type = col_Type.ToLower();
      col_Null = col_Null.ToLower();
      col_Key = col_Key.ToLower();
      col_Extra = col_Extra.ToLower();

      if( string.IsNullOrEmpty( col_Type ) )
        return field;
      if( string.IsNullOrEmpty( col_Field ) )
        return field;

      int openBracket = col_Type.IndexOf( '(' );
      int closeBracket = col_Type.IndexOf( ')' );
      int space = col_Type.IndexOf( ' ' );

      field.Name = col_Field;

      // The bracket positions were taken from the original string, and the space cut only removes
      // text after them. For example, "int(10) unsigned" becomes "int(10)" with brackets at 3 and
      // 6, giving Size 10 and type "int".
      if( space >= 0 )
        col_Type = col_Type.Substring( 0, space );
      if( ( openBracket >= 0 ) && ( closeBracket >= 0 ) && closeBracket > openBracket )
      {
        field.Size = GetNum( col_Type, openBracket + 1 );
        col_Type = col_Type.Substring( 0, openBracket );
      }

      // An explicit size from the brackets is kept. Otherwise each type gets a default display or
      // storage size. A type text that does not match any case keeps the default Type and the
      // parsed Size.
      switch( col_Type )
      {
        case "tinyint": // 8     4
          field.Size = field.Size == 0 ? 4 : field.Size;
          field.Type = eSQLType.Byte;
          break;
        case "smallint": // 16     6
          field.Size = field.Size == 0 ? 6 : field.Size;
          field.Type = eSQLType.Int16;
          break;
        case "mediumint": // 24
        case "int":    // 32    11
        case "integer":
          field.Size = field.Size == 0 ? 11 : field.Size;
          field.Type = eSQLType.Int32;
          break;
        case "bigint": // 64    20   
          field.Size = field.Size == 0 ? 20 : field.Size;
          field.Type = eSQLType.Int64;
          break;
        case "float":
          field.Size = field.Size == 0 ? 22 : field.Size;
          field.Type = eSQLType.Double;
          break;
        case "double":
          field.Size = field.Size == 0 ? 22 : field.Size;
          field.Type = eSQLType.Double;
          break;
        case "decimal":
          field.Size = field.Size == 0 ? 35 : field.Size;
          field.Type = eSQLType.Currency;
          break;
        case "date":
          field.Size = field.Size == 0 ? 10 : field.Size;
          field.Type = eSQLType.Date;
          break;
        case "datetime":
          field.Size = field.Size == 0 ? 19 : field.Size;
          field.Type = eSQLType.DateTime;
          break;
        case "time":
          field.Size = field.Size == 0 ? 8 : field.Size;
          field.Type = eSQLType.Time;
          break;
        case "timestamp":
          field.Size = field.Size == 0 ? 19 : field.Size;
          field.Type = eSQLType.DateTime;
          break;

        case "year":
          field.Size = field.Size == 0 ? 4 : field.Size;
          field.Type = eSQLType.Int16;
          break;

        case "char":
          field.Size = field.Size == 0 ? 1 : field.Size;
          field.Type = eSQLType.String;
          break;
        case "varchar":
          field.Size = field.Size == 0 ? 255 : field.Size;
          field.Type = eSQLType.String;
          break;
        case "binary":
          field.Size = field.Size == 0 ? 255 : field.Size;
          field.Type = eSQLType.String;
          break;
        case "varbinary":
          field.Size = field.Size == 0 ? 255 : field.Size;
          field.Type = eSQLType.String;
          break;

        case "tinyblob":
          field.Size = field.Size == 0 ? 255 : field.Size;
          field.Type = eSQLType.Blob;
          break;
        case "tinytext":
          field.Size = field.Size == 0 ? 255 : field.Size;
          field.Type = eSQLType.Memo;
          break;

        case "blob":
          field.Size = field.Size == 0 ? 65535 : field.Size;
          field.Type = eSQLType.Blob;
          break;
        case "text":
          field.Size = field.Size == 0 ? 65535 : field.Size;
          field.Type = eSQLType.Memo;
          break;

        case "mediumblob":
          field.Size = field.Size == 0 ? 16777215 : field.Size;
          field.Type = eSQLType.Blob;
          break;
        case "mediumtext":
          field.Size = field.Size == 0 ? 16777215 : field.Size;
          field.Type = eSQLType.Memo;
          break;

        case "longblob":
          field.Size = field.Size == 0 ? 4294967295 : field.Size;
          field.Type = eSQLType.Blob;
          break;
        case "longtext":
          field.Size = field.Size == 0 ? 4294967295 : field.Size;
          field.Type = eSQLType.Memo;
          break;

        case "enum":
          field.Size = field.Size == 0 ? 2 : field.Size;
          field.Type = eSQLType.String;
          break;
        case "set":
          field.Size = field.Size == 0 ? 8 : field.Size;
          field.Type = eSQLType.String;
          break;
      }

      eFieldAttr flags = 0;

      // Any value other than "yes", including an empty string, marks the column NOT NULL.
      if( col_Null != "yes" )
        flags |= eFieldAttr.NOT_NULL_FLAG;

      // Each key kind also sets PART_KEY_FLAG. Substring matching lets a Key value carry several
      // markers at once.
      if( col_Key.IndexOf( "pri" ) >= 0 )
        flags |= eFieldAttr.PRI_KEY_FLAG | eFieldAttr.PART_KEY_FLAG;

      if( col_Key.IndexOf( "mul" ) >= 0 )
        flags |= eFieldAttr.MULTIPLE_KEY_FLAG | eFieldAttr.PART_KEY_FLAG;

      if( col_Key.IndexOf( "uni" ) >= 0 )
        flags |= eFieldAttr.UNIQUE_KEY_FLAG | eFieldAttr.PART_KEY_FLAG;

      if( col_Extra.IndexOf( "auto_increment" ) >= 0 )
        flags |= eFieldAttr.AUTO_INCREMENT_FLAG | eFieldAttr.NUM_FLAG;

      // Blob gets BLOB_FLAG with BINARY_FLAG, and Memo gets BLOB_FLAG only. ChangeFieldType relies
      // on exactly this pair to tell the two apart.
      switch( field.Type )
      {
        case eSQLType.Boolean:
        case eSQLType.Byte:
        case eSQLType.Int16:
        case eSQLType.Int32:
        case eSQLType.Currency:
        case eSQLType.Double:
        case eSQLType.Int64:
          flags |= eFieldAttr.NUM_FLAG;
          break;

        case eSQLType.Blob:
          flags |= eFieldAttr.BLOB_FLAG | eFieldAttr.BINARY_FLAG;
          break;
        case eSQLType.Memo:
          flags |= eFieldAttr.BLOB_FLAG;
          break;

        case eSQLType.DateTime:
        case eSQLType.Time:
        case eSQLType.Date:
          flags |= eFieldAttr.BINARY_FLAG;
          break;
      }

      field.Flags = flags;

      return field;
    }

    /// <summary>
    /// Cuts at the last '_'. Only if there is no '_' does it cut at the last ':' instead. For
    /// example, "admin_prog" becomes "admin", and "ab_c:x" becomes "ab". Input with neither
    /// character is returned unchanged.
    /// </summary>
    internal static string GetUserNameOnly( string UserAndProgram )
    {
      int idx = -1;
      if( ( idx = UserAndProgram.LastIndexOf( '_' ) ) != -1 ||
        ( idx = UserAndProgram.LastIndexOf( ':' ) ) != -1 )
        UserAndProgram = UserAndProgram.Remove( idx, UserAndProgram.Length - idx );

      return UserAndProgram;
    }
  }
}
