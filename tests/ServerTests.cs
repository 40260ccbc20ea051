/*
 * xUnit tests for CMyServer and CMyDatabase that run against a live server described by the
 * TestServer helper at 127.0.0.1. The ServerSettingsTests check how server settings are read from
 * Server.ini, how the alias text is built, how copies are made and compared, and how folder checks
 * report failures. The ConnectionTests open real connections, query server information, switch
 * users and check the error codes left after failures. Every server and database is created in a
 * using block, so it is disposed even when an assertion fails.
 */
using System;
using System.IO;
using CALROREX.Database.MySQL;
using CALROREX.Database.DBDefs;
using Xunit;

namespace CALROREX.Database.Tests
{
    /// <summary>
    /// Server settings from Server.ini.
    /// </summary>
    public class ServerSettingsTests
    {
        /// <summary>
        /// Writes the body as Server.ini into a new temp folder and returns that folder. The folder
        /// name includes a GUID, so tests never share or overwrite each other's files.
        /// </summary>
        static string WriteIni(string body)
        {
            string dir = Path.Combine(Path.GetTempPath(), "calrorex-ini-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "Server.ini"), body);
            return dir;
        }

        [Fact]
        public void LoadServerIniReadsAllSettings()
        {
            using (CMyServer server = TestServer.NewServer())
            {
                Assert.True(server.Valid);
                Assert.Equal("127.0.0.1", server.Host);
                Assert.Equal(TestServer.Port, server.Port);
                Assert.Equal("calrorex_root", server.User);
                Assert.Equal("calrorex_pw", server.Password);
                Assert.Equal(TestServer.DataRoot, server.DataPath);
                Assert.True(server.ConnectAllowed);
                // With the alias Test and no port in it, the display text appends "::" and the
                // port, while ToString shows host::port followed by the user in parentheses.
                Assert.Equal("Test::" + TestServer.Port, server.AliasDisplayText);
                Assert.Equal("127.0.0.1::" + TestServer.Port + " (calrorex_root)", server.ToString());
                Assert.True(server.CheckDirectoryAccess());
                Assert.True(server.ConnectApplicationToServer(TestServer.DataRoot));
            }
        }

        [Fact]
        public void LoadServerIniFromFolderAndItsFailures()
        {
            // Lowercase section and key names still load, and User and Password are absent. The
            // asserts below show that User falls back to calrorex_root, Password to an empty
            // string, canconnect=0 turns connecting off, and serverdir gets a trailing separator.
            string dir = WriteIni("[sql-server]\nserver=db1\nport=3310\ncanconnect=0\nserverdir=/opt/mysql\n");
            // The folder is passed with a trailing separator and a space, and Valid still becomes
            // true.
            using (CMyServer server = new CMyServer(dir + Path.DirectorySeparatorChar + " "))
            {
                Assert.True(server.Valid);
                Assert.Equal("db1", server.Host);
                Assert.Equal("calrorex_root", server.User);
                Assert.Equal("", server.Password);
                Assert.False(server.ConnectAllowed);
                Assert.Equal("/opt/mysql" + Path.DirectorySeparatorChar, server.MySQLProgramPath);
                // With no alias set, the display text is host::port.
                Assert.Equal("db1::3310", server.AliasDisplayText);

                // A file without a port and a missing file both leave the server invalid.
                File.WriteAllText(Path.Combine(dir, "NoPort.ini"), "[SQL-Server]\nServer=db1\n");
                // A file without a Port key is rejected, just like a file that does not exist.
                Assert.False(server.LoadServerINI(Path.Combine(dir, "NoPort.ini")));
                Assert.False(server.LoadServerINI(Path.Combine(dir, "Missing.ini")));
                // A failed load clears the earlier settings, so Valid turns false and Host goes
                // back to empty.
                Assert.False(server.Valid);
                Assert.Equal("", server.Host);
                // An empty path throws instead of returning false, and TestConnect on an invalid
                // server also throws.
                Assert.Throws<CMySQLException>(() => server.LoadServerINI(""));
                Assert.Throws<CMySQLException>(() => server.TestConnect());
            }
        }

        [Fact]
        public void AliasDisplayTextAppendsThePort()
        {
            using (CMyServer alpha = new CMyServer("h", "Alpha", 3306, "u", "", "", ""))
            using (CMyServer withPort = new CMyServer("h", "Beta::3306", 3306, "u", "", "", ""))
            {
                // An alias without "::" gets the port appended, and an alias that already has it
                // is kept as it is.
                Assert.Equal("Alpha::3306", alpha.AliasDisplayText);
                Assert.Equal("Beta::3306", withPort.AliasDisplayText);
            }
        }

        [Fact]
        public void CopyAndEqualsCompareHostAndPortOnly()
        {
            using (CMyServer server = TestServer.NewServer())
            using (CMyServer copy = server.CopyForMultiThreading())
            using (CMyServer other = new CMyServer("127.0.0.1".ToUpper(), "x", TestServer.Port, "someone", "", "", ""))
            using (CMyServer otherPort = new CMyServer("127.0.0.1", "", TestServer.Port + 1, "calrorex_root", "", "", ""))
            {
                // The copy keeps the password and data path, not only the text that ToString
                // shows.
                Assert.Equal(server.ToString(), copy.ToString());
                Assert.Equal(server.Password, copy.Password);
                Assert.Equal(server.DataPath, copy.DataPath);
                Assert.True(server.Equals(copy));
                // other has a different alias and user but the same host and port, so it compares
                // equal. A different port alone makes the servers unequal.
                Assert.True(CMyServer.Equals(server, other));
                Assert.False(server.Equals(otherPort));
            }
        }

        [Fact]
        public void DirectoryChecksNameTheFirstMissingFolder()
        {
            // The root only gets a dbs subfolder, so the next check fails at mdbs.
            string root = Path.Combine(Path.GetTempPath(), "calrorex-root-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Path.Combine(root, "dbs"));
            using (CMyServer server = new CMyServer("127.0.0.1", "", TestServer.Port, "calrorex_root", "calrorex_pw", "", root))
            {
                string wrong = "";
                // The ref overload returns false and writes the full path of the first missing
                // folder.
                Assert.False(server.CheckDirectoryAccess(ref wrong));
                Assert.Equal(Path.Combine(root, "mdbs"), wrong);
            }

            // The application check loads Server.ini from the program folder; without message
            // texts it shows no dialog.
            string dir = WriteIni(string.Format("[SQL-Server]\nServer=127.0.0.1\nPort={0}\nPassword={1}\nDataDir={2}\n",
                TestServer.Port, TestServer.EncodedPassword, root));
            // The INI holds an encoded password and the root that lacks mdbs. The application
            // check therefore returns false after a successful load, while a program folder with
            // no Server.ini throws instead.
            using (CMyServer server = new CMyServer())
            {
                Assert.False(server.ConnectApplicationToServer(dir));
                Assert.True(server.Valid);
                Assert.Throws<CMySQLException>(() => server.ConnectApplicationToServer(Path.Combine(dir, "missing")));
            }
        }
    }

    /// <summary>
    /// Connecting and asking the server.
    /// </summary>
    public class ConnectionTests
    {
        [Fact]
        public void ConnectAndAskTheServer()
        {
            using (CMyServer server = TestServer.NewServer())
            using (CMyDatabase db = new CMyDatabase(server))
            {
                // TestConnect(false) succeeds on its own before the database is opened.
                Assert.True(server.TestConnect(false));
                Assert.True(db.Open());
                Assert.True(db.Connected);
                // Open leaves IsOpen false while Connected is true, so the two properties answer
                // different questions.
                Assert.False(db.IsOpen);
                Assert.True(db.Ping());
                Assert.NotEqual(0, db.ThreadID);

                // These version prefixes match the server and client library installed for the
                // tests.
                Assert.StartsWith("10.", db.GetInfo(eDBInfos.ServerVersion));
                Assert.StartsWith("3.", db.GetInfo(eDBInfos.ClientVersion));
                Assert.Contains("127.0.0.1", db.GetInfo(eDBInfos.HostInformation));
                string status = db.GetInfo(eDBInfos.StatusInformation);
                Assert.Contains("Server: 127.0.0.1", status);
                Assert.Contains("Version: " + db.GetInfo(eDBInfos.ServerVersion), status);

                // Expects the test server to be set to lower_case_table_names=1. An unknown
                // variable throws rather than returning an empty string.
                Assert.Equal("1", db.GetVariableValue("lower_case_table_names"));
                Assert.True(db.GetStatusValueInt64("Uptime") >= 0);
                Assert.Throws<CMySQLException>(() => db.GetVariableValue("no_such_variable"));

                CALROREX.Standard.CALROREXDateTime.CDateTime now = db.GetServerTime();
                Assert.True(now.HasDate && now.HasTime);
                // The server time is formatted and parsed back so it can be compared with the
                // local clock. The five-minute margin allows for small clock differences.
                DateTime serverNow = DateTime.ParseExact(now.ToString(CALROREX.Standard.CALROREXDateTime.eDateFormats.YYYY_MM_DD_HH_MM_SS),
                    "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                Assert.True(Math.Abs((serverNow - DateTime.Now).TotalMinutes) < 5);

                Assert.True(db.Close());
                Assert.False(db.Connected);
                Assert.False(db.Ping());
                // After Close, GetInfo returns the text "Not connected" instead of throwing.
                Assert.Equal("Not connected", db.GetInfo(eDBInfos.ServerVersion));
            }
            // Both library checks are static and work without an open connection.
            Assert.True(CMyServer.LibraryVersion() >= 30000);
            Assert.True(CMyServer.IsLibraryThreadSafe());
        }

        [Fact]
        public void WrongPasswordOrDatabaseFailsWithTheServersError()
        {
            using (CMyServer server = new CMyServer("127.0.0.1", "", TestServer.Port, "calrorex_root", "wrong", "", TestServer.DataRoot))
            {
                int code = 0;
                string message = "";
                Assert.False(server.TestConnect(false, ref code, ref message));
                // 1045 is the server's access-denied code, and the message starts with the code
                // followed by ": ".
                Assert.Equal(1045, code);
                Assert.StartsWith("1045: ", message);
            }
            using (CMyServer server = TestServer.NewServer())
            using (CMyDatabase db = new CMyDatabase(server, "no_such_database"))
            {
                Assert.False(db.Open());
                // 1049 is the server's unknown-database code. Open returns false and leaves the
                // database disconnected.
                Assert.Equal(1049, db.ErrorCode);
                Assert.False(db.Connected);
            }
        }

        [Fact]
        public void ChangeUserSwitchesTheConnectionsUser()
        {
            using (CMyServer server = TestServer.NewServer())
            using (CMyDatabase db = new CMyDatabase(server))
            {
                Assert.True(db.Open());
                // The user is dropped first, so the create succeeds when the test is run again.
                db.ExecuteQuery("DROP USER IF EXISTS 'calrorex_other'@'%'");
                db.ExecuteQuery("CREATE USER 'calrorex_other'@'%' IDENTIFIED BY 'other_pw'");
                Assert.True(db.ChangeUser("calrorex_other", "other_pw"));
                using (CMyRec rec = new CMyRec(db))
                {
                    rec.Select("SELECT CURRENT_USER() AS U");
                    // CURRENT_USER() returns user@host, so only the prefix is checked.
                    Assert.StartsWith("calrorex_other@", rec.GetFieldText("U"));
                }
                // A wrong password makes ChangeUser return false rather than throw.
                Assert.False(db.ChangeUser("calrorex_other", "wrong"));
            }
        }

        [Fact]
        public void FailedQueryThrowsAndKeepsTheConnection()
        {
            using (CMyServer server = TestServer.NewServer())
            using (CMyDatabase db = new CMyDatabase(server))
            {
                Assert.True(db.Open());
                CMySQLException e = Assert.Throws<CMySQLException>(() => db.ExecuteQuery("SELEKT 1"));
                // The exception message contains ExecuteQueryFailed, and ErrorCode holds 1064, the
                // server's syntax-error code.
                Assert.Contains("ExecuteQueryFailed", e.Message);
                Assert.Equal(1064, db.ErrorCode);
                // The same connection still works afterwards: the one-row SELECT returns 1 and
                // ErrorCode is reset to 0.
                Assert.Equal(1, db.ExecuteQuery("SELECT 1 AS X"));
                Assert.Equal(0, db.ErrorCode);
            }
        }
    }
}
