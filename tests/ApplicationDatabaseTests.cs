/*
 * Integration tests of the MySQL application-database layer, run against a live server on
 * TestServer.Port. AppDb writes a private data root holding a two-revision t5a_SQL.rdd and offers
 * helpers to drop, create and query databases. TestAppDatabase derives from CMySQLDatabase over
 * that schema and can replace the version conversion with one counted step. Each test first drops
 * or recreates the databases it names, so a leftover from an earlier run does not change the
 * outcome.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ArCalcCost;
using CALROREX.Database.DBDefs;
using CALROREX.Database.MySQL;
using Xunit;

namespace CALROREX.Database.Tests
{
    /// <summary>
    /// Helpers: a data root of its own holding DBS/DAT/t5a_SQL.rdd (two revisions) and a
    /// CMySQLDatabase subclass over it.
    /// </summary>
    static class AppDb
    {
        /// <summary>
        /// Each table text is one statement ending in ';' followed by blank lines. Revision 1 holds
        /// t5a_inf and t5a_ini, and revision 2 adds t5a_items.
        /// </summary>
        const string Inf = "CREATE TABLE `t5a_inf` (\n    `ID` int(11) NOT NULL auto_increment,\n    `VERSION_STRUCT` int(11),\n"
                         + "    `MANDANT` varchar(80),\n    PRIMARY KEY (`ID`)\n) ENGINE=MyISAM;\n\n";
        const string Ini = "CREATE TABLE `t5a_ini` (\n    `USERNAME` varchar(40) NOT NULL default '',\n    `SECTION` varchar(80) NOT NULL default '',\n"
                         + "    `ENTRY` varchar(80) NOT NULL default '',\n    `VALUE` text,\n    PRIMARY KEY (`USERNAME`,`SECTION`,`ENTRY`)\n) ENGINE=MyISAM;\n\n";
        const string Items = "CREATE TABLE `t5a_items` (\n    `NR` int(11) NOT NULL default '0',\n    `NAME` varchar(40) NOT NULL default '',\n"
                           + "    `PRICE` decimal(10,2),\n    PRIMARY KEY (`NR`)\n) ENGINE=MyISAM;\n";

        /// <summary>
        /// Static readonly, so the folder and file are written once per test process, when AppDb is
        /// first used, and every test reads the same file.
        /// </summary>
        public static readonly string Root = MakeRoot();
        public static string RddPath { get { return Path.Combine(Root, "DBS", "DAT", "t5a_SQL.rdd"); } }

        static string MakeRoot()
        {
            // A GUID in the folder name keeps repeated or parallel runs apart. The root keeps a
            // trailing directory separator.
            string root = Path.Combine(Path.GetTempPath(), "t5-appdb-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Path.Combine(root, "dbs"));
            Directory.CreateDirectory(Path.Combine(root, "DBS", "DAT"));
            // Lines starting with '#' are comments, and "[n]" starts revision n. Each revision
            // lists every table it contains, so revision 2 repeats t5a_inf and t5a_ini.
            File.WriteAllText(Path.Combine(root, "DBS", "DAT", "t5a_SQL.rdd"),
                "# test schema t5a\n[1]\n# revision 1\n" + Inf + Ini + "[2]\n" + Inf + Ini + Items);
            return root;
        }

        public static CMyServer Server()
        {
            // The last argument points the server's data root at Root, which lets lookups by short
            // name find t5a_SQL.rdd here.
            return new CMyServer("127.0.0.1", "", TestServer.Port, "calrorex_root", "calrorex_pw", "", Root);
        }

        public static void Drop(CMyServer server, string name)
        {
            // An admin connection with no database name. IF EXISTS lets this run before the
            // database was ever made.
            using (CMyDatabase admin = new CMyDatabase(server))
                admin.ExecuteQuery("DROP DATABASE IF EXISTS `" + name + "`");
        }

        /// <summary>Drops the database and creates it anew from t5a_SQL.rdd at the version.</summary>
        public static void Create(CMyServer server, string name, int version)
        {
            Drop(server, name);
            // "t5a" is the short name that selects t5a_SQL.rdd, version picks the revision,
            // t5a_inf is passed as the INF table, and no callbacks are given.
            Assert.True(CMySQLDatabase.CreateDatabase(server, name, "t5a", eEngineTypes.MyISAM, version, "t5a_inf", null, null));
        }

        /// <summary>The first column of the first row, null when there is none.</summary>
        public static string Query(CMyDatabase db, string sql)
        {
            using (CMyRec rec = new CMyRec(db))
                return rec.Select(sql) > 0 ? rec.GetFieldText(0) : null;
        }
    }

    /// <summary>
    /// Target version, ini and inf table names and short name are fixed per instance. shortName
    /// lets a test point at an RDD file the root does not hold.
    /// </summary>
    class TestAppDatabase : CMySQLDatabase
    {
        /// <summary>
        /// Convert switches ConvertDatabaseVersion from the base behaviour to the test step, and
        /// Steps counts the steps taken.
        /// </summary>
        public bool Convert;
        public int Steps;

        public TestAppDatabase(CMyServer server, string name, int target, string shortName = "t5a", bool registerLogins = false)
            : base(server, name, eDatabaseTypes.UNKNOWN_DATABASE, target, "t5a_ini", "t5a_inf", shortName)
        {
            // m_bRegisterLogins is a base field. Setting it makes Open and Close maintain the
            // LOGINS entries that AppDbLoginTests reads.
            m_bRegisterLogins = registerLogins;
        }

        /// <summary>One step: adds the items table of the next revision and raises the version.</summary>
        public override bool ConvertDatabaseVersion(int fromVersion)
        {
            // Without Convert the base method runs, which is what makes UpdateDatabaseVersion
            // throw in the conversion test.
            if (!Convert)
                return base.ConvertDatabaseVersion(fromVersion);

            // Creates t5a_items as defined at fromVersion + 1, then writes that version into the
            // INF table, which GetCurrentVersion later reads as 2.
            Assert.True(CreateTable("t5a_items", false, fromVersion + 1));
            Assert.True(SetDatabaseVersion(INFTableName, fromVersion + 1));
            Steps++;
            return true;
        }
    }

    /// <summary>
    /// An NPK database created from the shipped RDD and opened by its descriptor.
    /// </summary>
    public class AppDbCreateTests
    {
        [Fact]
        public void CreateDatabaseFromRddAndOpenNpkDescriptor()
        {
            // The npk schema comes from the data root of TestServer.NewServer. AppDb's root holds
            // only t5a files.
            using (CMyServer server = TestServer.NewServer())
            {
                AppDb.Drop(server, "t5_npk");
                Assert.True(CMySQLDatabase.CreateDatabase(server, "t5_npk", "npk", eEngineTypes.MyISAM, 1, "npk_inf", null, null));
                using (CMyDatabase db = new CMyDatabase(server, "t5_npk"))
                {
                    Assert.True(db.Open());
                    // The descriptor's title is read from MANDANT, so the value is set before the
                    // descriptor opens the database.
                    db.ExecuteQuery("UPDATE npk_inf SET MANDANT = 'Muster AG'");
                }

                using (CNpkDescriptor npk = new CNpkDescriptor(server))
                {
                    // The descriptor opens by name and finds version 1, as CreateDatabase stored
                    // it, so no conversion is needed.
                    Assert.True(npk.Open(false, "t5_npk"));
                    Assert.True(npk.IsInitialized);
                    Assert.Equal(1, npk.GetCurrentVersion());
                    Assert.False(npk.NeedToConvertDatabase());
                    Assert.Equal("Muster AG", npk.GetDatabaseTitle());
                }
            }
        }

        [Fact]
        public void CreateDatabaseCallbacksCanStopItAndTheRestIsRemoved()
        {
            using (CMyServer server = AppDb.Server())
            {
                AppDb.Drop(server, "t5_cb");
                var seen = new List<string>();
                // The pre callback sees every statement before it runs and stops the creation by
                // returning false for t5a_ini.
                CMySQLDatabase.PreCreateTable pre = (db, table, sql, version) => { seen.Add(table + "|" + sql); return table != "t5a_ini"; };
                Assert.False(CMySQLDatabase.CreateDatabase(server, "t5_cb", "t5a", eEngineTypes.InnoDB, 1, "t5a_inf", pre, null));
                Assert.False(server.ExistDatabase("t5_cb"));
                // The CREATE DATABASE statement reaches the callback with an empty table name.
                Assert.Equal("|CREATE DATABASE `t5_cb`", seen[0]);
                // The callback gets the statement without the file's indentation and trailing ';',
                // and with the engine replaced by the requested InnoDB.
                Assert.StartsWith("t5a_inf|CREATE TABLE `t5a_inf` (\n`ID` int(11)", seen[2]);
                Assert.EndsWith(") ENGINE=InnoDB", seen[2]);
                // Four calls means nothing was offered after t5a_ini. The failed creation also
                // removed the database it had started.
                Assert.Equal(4, seen.Count);

                // A false from the post callback, which runs after a table is made, fails the
                // creation the same way.
                CMySQLDatabase.PostCreateTable post = (db, table, version) => table != "t5a_inf";
                Assert.False(CMySQLDatabase.CreateDatabase(server, "t5_cb", "t5a", eEngineTypes.InnoDB, 1, "t5a_inf", null, post));
                Assert.False(server.ExistDatabase("t5_cb"));

                // With both callbacks passing, the InnoDB engine reaches the tables, which then
                // report SupportTransaction.
                Assert.True(CMySQLDatabase.CreateDatabase(server, "t5_cb", "t5a", eEngineTypes.InnoDB, 1, "t5a_inf", (d, t, s, v) => true, (d, t, v) => true));
                using (TestAppDatabase db = new TestAppDatabase(server, "t5_cb", 1))
                {
                    Assert.True(db.Open());
                    Assert.True(db.GetTable("t5a_ini").SupportTransaction);
                }

                // An existing database is neither created over nor removed.
                Assert.False(CMySQLDatabase.CreateDatabase(server, "t5_cb", "t5a", eEngineTypes.MyISAM, 1, "t5a_inf", null, null));
                Assert.True(server.ExistDatabase("t5_cb"));
            }
        }
    }

    /// <summary>
    /// The RDD file, its revisions and statements, and the schema check against a database.
    /// </summary>
    public class AppDbRddTests
    {
        [Fact]
        public void RevisionsTablesAndStatementsAreRead()
        {
            CRDDFile rdd = new CRDDFile();
            Assert.True(rdd.LoadFile(AppDb.RddPath, false));
            // Revisions are numbered from 0 here: GetRevision(0) is the file's [1] with two
            // tables, and GetRevision(2) is past the end.
            Assert.Equal(2, rdd.RevisionCount);
            Assert.Null(rdd.GetRevision(2));
            Assert.Equal(2, rdd.GetRevision(0).TableCount);

            // Index 2 is the third table of revision 2. The PRIMARY KEY line is not counted as a
            // field, so there are three, and FindField ignores case.
            CTable items = rdd.GetRevision(1).GetTable(2);
            Assert.Equal("t5a_items", items.Name);
            Assert.Equal(3, items.FieldCount);
            Assert.Equal(1, items.FindField("name"));
            Assert.Equal(-1, items.FindField("PRIMARY"));
            // int(11) maps to Int32, and varchar(40) maps to String with Size 40.
            Assert.Equal(eSQLType.Int32, items.GetField(0).Type);
            Assert.Equal(eSQLType.String, items.GetField(1).Type);
            Assert.Equal(40, items.GetField(1).Size);

            // The create script uses revision 0 only, adds CREATE DATABASE and USE for the given
            // name, and leaves out comment lines.
            string create = rdd.GetSQLCreateStatement("t5_x", 0);
            Assert.StartsWith("CREATE DATABASE `t5_x`;\nUSE `t5_x`;\nCREATE TABLE `t5a_inf` (\n", create);
            Assert.Contains(") ENGINE=MyISAM;\nCREATE TABLE `t5a_ini` (", create);
            Assert.DoesNotContain("t5a_items", create);
            Assert.DoesNotContain("#", create);

            // A table missing from the revision gives an empty statement rather than an exception.
            // The name lookup ignores case, and the returned statement keeps the file's
            // indentation and its ';'.
            Assert.Equal("", rdd.GetSQLCreateTableStatement("t5a_items", 0));
            string table = rdd.GetSQLCreateTableStatement("T5A_ITEMS", 1);
            Assert.StartsWith("CREATE TABLE `t5a_items` (\n    `NR` int(11)", table);
            Assert.EndsWith("PRIMARY KEY (`NR`)\n) ENGINE=MyISAM;", table);

            string empty = Path.Combine(AppDb.Root, "DBS", "DAT", "t5e_SQL.rdd");
            // A file with no "[n]" header has no revision. The failed load also clears the two
            // revisions loaded before.
            File.WriteAllText(empty, "# no revision\nCREATE TABLE `x` (\n    `A` int\n);\n");
            Assert.False(rdd.LoadFile(empty, false));
            Assert.Equal(0, rdd.RevisionCount);
            // A missing file makes LoadFile return false rather than throw.
            Assert.False(rdd.LoadFile(AppDb.RddPath + ".missing", false));
        }

        [Fact]
        public void MissingFileOrRevisionThrows()
        {
            using (CMyServer server = AppDb.Server())
            {
                AppDb.Create(server, "t5_rddmiss", 1);
                // t5none_SQL.rdd is absent from the root. Open still succeeds, and only the
                // RDD-based calls below fail.
                using (TestAppDatabase noFile = new TestAppDatabase(server, "t5_rddmiss", 1, "t5none"))
                {
                    Assert.True(noFile.Open());
                    Assert.Contains("t5none_SQL.rdd", Assert.Throws<CMySQLException>(() => noFile.CreateTable("t5a_items", false, 1)).Message);
                    Assert.Throws<CMySQLException>(() => noFile.CheckDBAndRDD());
                }

                using (TestAppDatabase db = new TestAppDatabase(server, "t5_rddmiss", 1))
                {
                    Assert.True(db.Open());
                    // A two-revision file has no version 3, and the message names that version.
                    Assert.Contains("Version 3", Assert.Throws<CMySQLException>(() => db.CreateTable("t5a_items", false, 3)).Message);
                    // The table is not in revision 1.
                    Assert.Throws<CMySQLException>(() => db.CreateTable("t5a_items", false, 1));
                    // The failed CreateTable leaves no table behind.
                    Assert.False(db.ExistTable("t5a_items"));
                }

                AppDb.Drop(server, "t5_rddmiss");
                // The static CreateDatabase returns false for an absent revision or RDD file, and
                // ExistDatabase confirms it leaves no database.
                Assert.False(CMySQLDatabase.CreateDatabase(server, "t5_rddmiss", "t5a", eEngineTypes.MyISAM, 3, "t5a_inf", null, null));
                Assert.False(CMySQLDatabase.CreateDatabase(server, "t5_rddmiss", "t5none", eEngineTypes.MyISAM, 1, "t5a_inf", null, null));
                Assert.False(server.ExistDatabase("t5_rddmiss"));
            }
        }

        [Fact]
        public void CheckDBAndRDDPassesAndNamesTheDifferingField()
        {
            using (CMyServer server = AppDb.Server())
            {
                AppDb.Create(server, "t5_check", 2);
                using (TestAppDatabase db = new TestAppDatabase(server, "t5_check", 2))
                {
                    Assert.True(db.Open());
                    // A freshly created version-2 database matches the RDD, so the check returns
                    // without throwing.
                    db.CheckDBAndRDD();

                    db.ExecuteQuery("ALTER TABLE t5a_items MODIFY `NAME` varchar(50) NOT NULL default ''");
                    // Clearing the server's table cache makes the next check read the altered
                    // structure from the database. The same holds after each ALTER below.
                    server.ClearTableCache();
                    // A size difference is reported with the database value first: 50 in the table
                    // against 40 in the RDD.
                    Assert.Contains("`t5a_items`.`NAME` hat die falsche Grösse! 50 statt 40", Assert.Throws<ApplicationException>(() => db.CheckDBAndRDD()).Message);

                    // The size is restored in the same statement, so only NR's type differs.
                    db.ExecuteQuery("ALTER TABLE t5a_items MODIFY `NAME` varchar(40) NOT NULL default '', MODIFY `NR` datetime");
                    server.ClearTableCache();
                    Assert.Contains("`t5a_items`.`NR` hat den falschen Datentyp!", Assert.Throws<ApplicationException>(() => db.CheckDBAndRDD()).Message);

                    db.ExecuteQuery("ALTER TABLE t5a_items MODIFY `NR` int(11) NOT NULL default '0', ADD `EXTRA` int");
                    server.ClearTableCache();
                    // A column the RDD lacks is an error too, not only a missing or changed one.
                    Assert.Contains("`t5a_items`.`EXTRA` existiert nicht im RDD", Assert.Throws<ApplicationException>(() => db.CheckDBAndRDD()).Message);

                    db.ExecuteQuery("DROP TABLE t5a_items");
                    server.ClearTableCache();
                    // A dropped table makes the check fail with a message naming it.
                    Assert.Contains("t5a_items", Assert.Throws<ApplicationException>(() => db.CheckDBAndRDD()).Message);
                }
            }
        }
    }

    /// <summary>
    /// The version check of Open, the conversion to the target version and CreateTable.
    /// </summary>
    public class AppDbVersionTests
    {
        [Fact]
        public void OpenRefusesAVersionBelowTheTarget()
        {
            using (CMyServer server = AppDb.Server())
            {
                AppDb.Create(server, "t5_ver", 1);
                using (TestAppDatabase newer = new TestAppDatabase(server, "t5_ver", 2))
                {
                    // A target-2 instance refuses a database at version 1, and the failed Open
                    // leaves it neither open nor initialized.
                    Assert.False(newer.Open());
                    Assert.False(newer.IsOpen);
                    Assert.False(newer.IsInitialized);
                    AppDb.Drop(server, "t5_ver2");
                    // Opening a name that does not exist fails too. The Drop just before makes
                    // sure it is absent.
                    Assert.False(newer.Open(false, "t5_ver2"));
                    // The instance method creates the newest revision of the RDD.
                    Assert.True(newer.CreateDatabase("t5_ver2"));
                }

                using (TestAppDatabase older = new TestAppDatabase(server, "t5_ver2", 1))
                {
                    // A version above the target is accepted. Only versions below it are refused.
                    Assert.True(older.Open());
                    Assert.Equal(2, older.GetCurrentVersion());
                    // While open, Open with another name fails. Close is needed before switching.
                    Assert.False(older.Open(false, "t5_ver"));
                    older.Close();
                    // Another name is read afresh.
                    Assert.True(older.Open(false, "t5_ver"));
                    Assert.Equal(1, older.GetCurrentVersion());
                }
            }
        }

        [Fact]
        public void UpdateDatabaseVersionConvertsStepByStepToTheTarget()
        {
            using (CMyServer server = AppDb.Server())
            {
                AppDb.Create(server, "t5_conv", 1);
                using (TestAppDatabase plain = new TestAppDatabase(server, "t5_conv", 2))
                {
                    // Open refuses the old version, so the connection is opened as a plain database.
                    Assert.True(((CMyDatabase)plain).Open());
                    // NeedToConvertDatabase compares the stored version 1 with the target 2.
                    Assert.True(plain.NeedToConvertDatabase());
                    Assert.Throws<CMySQLException>(() => plain.UpdateDatabaseVersion());
                }

                using (TestAppDatabase conv = new TestAppDatabase(server, "t5_conv", 2) { Convert = true })
                {
                    Assert.True(((CMyDatabase)conv).Open());
                    conv.ExecuteQuery("UPDATE t5a_inf SET MANDANT = 'M1'");
                    // The override runs once per missing version, so going from 1 to 2 is one
                    // step, and the existing t5a_inf rows survive.
                    Assert.True(conv.UpdateDatabaseVersion());
                    Assert.Equal("M1", AppDb.Query(conv, "SELECT GROUP_CONCAT(MANDANT) FROM t5a_inf"));
                    Assert.Equal(1, conv.Steps);
                    Assert.Equal(2, conv.GetCurrentVersion());
                    Assert.False(conv.NeedToConvertDatabase());
                    Assert.True(conv.ExistTable("t5a_items"));
                    // The table added by the step matches revision 2, so the full schema check
                    // passes.
                    conv.CheckDBAndRDD();
                }

                using (TestAppDatabase db = new TestAppDatabase(server, "t5_conv", 2))
                {
                    Assert.True(db.Open());
                    db.ExecuteQuery("INSERT INTO t5a_items (NR, NAME) VALUES (1, 'a')");
                    // Overwriting drops the table and creates it again, empty.
                    Assert.True(db.CreateTable("t5a_items", true));
                    // Null from Query means no row came back, so the inserted row is gone.
                    Assert.Null(AppDb.Query(db, "SELECT NR FROM t5a_items"));
                }
            }
        }
    }

    /// <summary>
    /// The INI tables of an application database.
    /// </summary>
    public class AppDbIniTests
    {
        [Fact]
        public void UserAndGlobalEntriesAreKeptApartAndCached()
        {
            using (CMyServer server = AppDb.Server())
            {
                AppDb.Create(server, "t5_ini", 1);
                using (TestAppDatabase db = new TestAppDatabase(server, "t5_ini", 1))
                {
                    Assert.True(db.Open());
                    // GetIniTable hands out one cached instance while the database stays open, as
                    // Assert.Same checks.
                    CMyINITable global = db.GetIniTable();
                    CMyINITable user = db.GetUserIniTable();
                    Assert.Same(global, db.GetIniTable());

                    // Global and user entries share t5a_ini and are told apart by USERNAME, so the
                    // same section and entry can hold different values.
                    global.WriteString("Opt", "Color", "blue");
                    user.WriteString("Opt", "Color", "red");
                    // The integer is stored as text and reads back as "7".
                    user.WriteInt32("Opt", "Count", 7);
                    // Section and entry names match regardless of case.
                    Assert.Equal("blue", global.ReadString("OPT", "color", ""));
                    Assert.Equal("red", user.ReadString("Opt", "Color", ""));

                    // Closing drops the cached tables; the new ones load what is stored.
                    db.Close();
                    Assert.True(db.Open());
                    Assert.NotSame(global, db.GetIniTable());
                    global = db.GetIniTable();
                    user = db.GetUserIniTable();
                    Assert.Equal("blue", global.ReadString("OPT", "color", ""));
                    Assert.Equal("red", user.ReadString("Opt", "Color", ""));
                    Assert.Equal("7", user.ReadString("Opt", "Count", ""));
                    // The user's Count is not visible through the global table, so the default
                    // comes back.
                    Assert.Equal("none", global.ReadString("Opt", "Count", "none"));
                    // Global rows carry no user name. User rows carry the login name the server
                    // was created with.
                    Assert.Equal("", AppDb.Query(db, "SELECT USERNAME FROM t5a_ini WHERE VALUE = 'blue'"));
                    Assert.Equal("calrorex_root", AppDb.Query(db, "SELECT USERNAME FROM t5a_ini WHERE VALUE = 'red'"));

                    // A change behind its back is not seen by the cached table, only by an uncached one.
                    db.ExecuteQuery("UPDATE t5a_ini SET VALUE = 'green' WHERE VALUE = 'blue'");
                    // The cached global table keeps its loaded value after the UPDATE above.
                    Assert.Equal("blue", global.ReadString("Opt", "Color", ""));
                    using (CMyINITable direct = new CMyINITable(db, "t5a_ini"))
                    {
                        Assert.Equal("green", direct.ReadString("Opt", "Color", ""));
                        // Writing through the cached table goes to the database, so the uncached
                        // table reads the new value at once.
                        global.WriteString("Opt", "Color", "yellow");
                        Assert.Equal("yellow", global.ReadString("Opt", "Color", ""));
                        Assert.Equal("yellow", direct.ReadString("Opt", "Color", ""));
                    }
                }
            }
        }
    }

    /// <summary>
    /// The login registration a subclass switches on.
    /// </summary>
    public class AppDbLoginTests
    {
        [Fact]
        public void LoginsAreCountedAndTakenBackOnClose()
        {
            using (CMyServer server = AppDb.Server())
            {
                AppDb.Create(server, "t5_login", 1);
                // The login entry lives in the LOGINS section and is keyed by machine name plus a
                // fixed suffix.
                string sql = "SELECT VALUE FROM t5a_ini WHERE SECTION = 'LOGINS' AND ENTRY = '" + Environment.MachineName + ", calrorex'";
                using (TestAppDatabase plain = new TestAppDatabase(server, "t5_login", 1))
                {
                    Assert.True(plain.Open());
                    // An instance without registerLogins writes no LOGINS entry.
                    Assert.Null(AppDb.Query(plain, "SELECT VALUE FROM t5a_ini WHERE SECTION = 'LOGINS'"));

                    // Not in a using block, because the test closes this instance itself at the
                    // end to see the count drop to 0.
                    TestAppDatabase first = new TestAppDatabase(server, "t5_login", 1, registerLogins: true);
                    Assert.True(first.Open());
                    // The value starts with the login count followed by two spaces. Only that
                    // start is checked.
                    Assert.StartsWith("1  ", AppDb.Query(plain, sql));
                    using (TestAppDatabase second = new TestAppDatabase(server, "t5_login", 1, registerLogins: true))
                    {
                        Assert.True(second.Open());
                        Assert.StartsWith("2  ", AppDb.Query(plain, sql));
                    }
                    // Disposing the second instance takes its login back, and the value then holds
                    // only the count.
                    Assert.Equal("1", AppDb.Query(plain, sql));
                    first.Close();
                    // Close takes the last login back without a Dispose.
                    Assert.Equal("0", AppDb.Query(plain, sql));
                }
            }
        }
    }
}
