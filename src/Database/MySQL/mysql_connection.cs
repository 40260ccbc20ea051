using System;
using System.Linq;
using System.Text;
using CALROREX.Database.MySQL;

namespace CALROREX.Database.MySQL
{
   /// <summary>
   /// mySQL-Datenbank Connection
   /// Beschreibung: Die Klasse mysql_connection beinhaltet alle Methoden fuer die Verwendung von mySQL
   /// </summary>
   ///
   /// @brief mySQL-Datenbank Connection
   /// Klasse beinhaltet Methoden fuer die Verwendung von mySQL
   class mysql_connection : IDisposable
   {
      internal IntPtr m_mysql = IntPtr.Zero;

      /// <summary>
      /// Destructor zu mysql_connection()
      /// </summary>
      ~mysql_connection()
      {
         System.Console.WriteLine( "mysql_connection Finalizer " + GetHashCode().ToString());
         Dispose(false);
      }

      /// <summary>
      /// Konstruktor zu mysql_connection()
      /// </summary>
      public mysql_connection()
      {
         Init();
      }
      public void Dispose()
      {
         Dispose( true);
         // After an explicit Dispose the finalizer no longer runs, so it neither logs nor closes
         // again.
         System.GC.SuppressFinalize( this);
      }

      private void Dispose( bool disposing)
      {
         // Zeroing the handle after closing turns a second Dispose, or a later finalizer run, into
         // a no-op.
         if (m_mysql == IntPtr.Zero)
            return;

         LibMySQL.mysql_close(m_mysql);

         m_mysql = IntPtr.Zero;
      }

      protected void Init()
      {
         // A handle that is already set would be lost without being closed, so Init refuses to run
         // twice.
         if (m_mysql != IntPtr.Zero)
            throw new CMySQLException(CMySQLException.eError.MemberNotValid, "mysql_connection.m_mysql", "m_mysql muss 0 sein");

         // If the library cannot allocate a handle, m_mysql stays zero, the options are skipped,
         // Ping returns false and GetErrorMessage returns the default text.
         m_mysql = LibMySQL.mysql_init(IntPtr.Zero);

         // Optionen
         if (m_mysql != IntPtr.Zero)
            LibMySQL.mysql_options(m_mysql, LibMySQL.eMysqlOptions.MYSQL_OPT_RECONNECT, "");

      }

      public static string EscapeString(string from)
      {
         // An empty string comes back unchanged; a null string throws here before the library is
         // called.
         if (from.Length == 0)
            return from;

         // Each input character can become two escaped characters, plus one for the terminator: 10
         // characters need a capacity of 22.
         StringBuilder sb = new StringBuilder(2 * (from.Length + 1));
         LibMySQL.mysql_escape_string(sb, from, from.Length);

         return sb.ToString();
      }

      public bool Ping()
      {
         // Wenn keine Connection vorhanden ist, kann auch Ping nicht ausgefuehrt werden
         if (m_mysql == IntPtr.Zero)
            return false;

         // Any nonzero result from the library counts as a failed ping.
         if (LibMySQL.mysql_ping(m_mysql) == 0)
            return true;

         return false;
      }

      public int GetThreadID()
      {
         return LibMySQL.mysql_thread_id(m_mysql);
      }

      /// <summary>
      /// Fehlermeldung des MySQL Servers
      /// </summary>
      /// <returns>Error Message of MySQL server</returns>
      public string GetErrorMessage()
      {
         // Defaultmessage wenn keine DB Connection offen ist
         string fehler = "Keine Verbindung zum Server!";

         if (m_mysql == IntPtr.Zero)
            return fehler;

         if (GetErrorCode() != 0)
            fehler = string.Format("{0}: {1}", GetErrorCode(), GetErrorText());
         else
            fehler = "Kein Fehler!";

         return fehler;
      }

      /// <summary>
      /// Fehlereinummer des MySQL Servers
      /// </summary>
      /// <returns>Error Number of MySQL server</returns>
      public int GetErrorCode()
      {
         return LibMySQL.mysql_errno(m_mysql);
      }

      public string GetErrorText()
      {
         IntPtr errloc = LibMySQL.mysql_error(m_mysql);
         if (errloc == IntPtr.Zero)
            return "";

         string errstr = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(errloc);

         return errstr ?? "";
      }

      /// <summary>
      /// Serverinformation
      /// </summary>
      /// <returns>Server informations of MySQL</returns>
      public string GetServerInfo()
      {
         IntPtr infoloc = LibMySQL.mysql_get_server_info(m_mysql);

         if (infoloc == IntPtr.Zero)
            return "";

         string ret = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(infoloc);

         return ret ?? "";
      }

      /// <summary>
      /// Clientinformation
      /// </summary>
      /// <returns>Client informations of MySQL</returns>
      public string GetClientInfo()
      {
         // Client information comes from the library itself and needs no handle.
         IntPtr infoloc = LibMySQL.mysql_get_client_info();
         if (infoloc == IntPtr.Zero)
            return "";

         string ret = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(infoloc);

         return ret ?? "";
      }

      /// <summary>
      /// Verbindungsinformation
      /// </summary>
      /// <returns>Connection informations of MySQL</returns>
      public string GetHostInfo()
      {
         IntPtr infoloc = LibMySQL.mysql_get_host_info(m_mysql);
         if (infoloc == IntPtr.Zero)
            return "";

         string ret = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(infoloc);
         return ret ?? "";
      }

      public string GetInfo()
      {
         IntPtr infoloc = LibMySQL.mysql_info(m_mysql);
         if (infoloc == IntPtr.Zero)
            return "";

         string ret = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(infoloc);
         return ret ?? "";
      }

      public string GetServerStatus()
      {
         IntPtr infoloc = LibMySQL.mysql_stat(m_mysql);
         if (infoloc == IntPtr.Zero)
            return "";

         string ret = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(infoloc);
         return ret ?? "";
      }

      public long GetAffectedRows()
      {
         return LibMySQL.mysql_affected_rows(m_mysql);
      }

      public long GetLastInsertedID64()
      {
         return LibMySQL.mysql_insert_id(m_mysql);
      }

      /// <summary>
      /// Wird eine DB-Verbindung hergestellt?
      /// </summary>
      /// <param name="host">Host</param>
      /// <param name="username">Username</param>
      /// <param name="password">Passwort des Clients</param>
      /// <param name="database">Datenbankname</param>
      /// <param name="port">Port</param>
      /// <returns>true: Wenn Verbindung hergestellt wurde</returns>
      /// <returns>false: Wenn Verbindung nicht hergestellt werden konnte</returns>
      public bool RealConnect(string host, string username, string password, string database, int port)
      {
         int errorCode = 0;
         // Up to five attempts; only the three error codes below wait 100 ms and retry, so a run
         // of them costs at most 500 ms before the exception.
         for (int i = 0; i < 5; i++)
         {
            IntPtr mysql = LibMySQL.mysql_real_connect(m_mysql, host, username, password, database, port, "", 0);

            errorCode = GetErrorCode();
            if (errorCode == 0)
            {
               // mysql_real_connect returns the handle it was given on success, so any other
               // return value yields false.
               return (mysql == m_mysql);
            }

            // Bei Verbindungsabbruch oder fehlender Verbindung kurz warten und erneut versuchen
            if (errorCode == 2013 || errorCode == 2006 || errorCode == 2001)
               System.Threading.Thread.Sleep(100);
            else
               return (mysql == m_mysql);
         }

         // Reached only when all five attempts ended with a retryable code; any other error has
         // already returned.
         throw new CMySQLException(CMySQLException.eError.ResultUnexpected, errorCode, GetErrorMessage(), "");
      }

      /// <summary>
      /// Zuordnung des aktuellen Thread auf einen neuen Datenbank und Client
      /// </summary>
      /// <param name="username">Username</param>
      /// <param name="password">Passwort des Clients</param>
      /// <param name="database">Datenbankname</param>
      /// <returns>true: Wenn Client geaendert wurde</returns>
      /// <returns>false: Wenn Client nicht geaendert werden konnte</returns>
      public bool ChangeUser(string username, string password, string database)
      {
         // The library signals success with zero.
         return LibMySQL.mysql_change_user(m_mysql, username, password, database) == 0;
      }

      public int RealQuery(string query)
      {
         // The library result is passed through unchanged: zero on success, nonzero on error.
         return LibMySQL.mysql_real_query(m_mysql, query, query.Length);
      }
   };
}
