/*
 * Integration tests that run the administration side of CMyServer and CMyDatabase against a live
 * server. They cover listing and dropping tables, reading column metadata, checking whether a
 * database exists, copying and removing databases together with their data folders, switching
 * storage engines, measuring database size, seeing other connections, integrity check, repair and
 * compress, and CSV export. Each test gets a server from TestServer.NewServer and its own database
 * from TestServer.NewDatabase under a distinct t4_ name, so tests do not share tables. Connections
 * are held in nested using blocks, so they are disposed in reverse order of opening. The static
 * Admin class runs SQL on a separate connection and maps a database name to its folder under
 * TestServer.DataRoot.
 */
using System;
using System.IO;
using CALROREX.Database.MySQL;
using CALROREX.Database.DBDefs;
using Xunit;

namespace CALROREX.Database.Tests
{
    /// <summary>
    /// Helpers shared by every test class in this file.
    /// </summary>
    static class Admin
    {
        /// <summary>Runs a query on its own connection and returns the first column of the first row.</summary>
        public static string Scalar(CMyServer server, string sql)
        {
            // Scalar uses a CMyDatabase built from the server alone, so the tests pass
            // schema-qualified names such as t4_copy_dst.adr. It answers without touching the
            // test's own connection or record sets.
            using (CMyDatabase db = new CMyDatabase(server))
            using (CMyRec rec = new CMyRec(db))
                return rec.Select(sql) > 0 ? rec.GetFieldValue(0) : null;
        }

        /// <summary>
        /// Statements run one by one in the order given, so a CREATE TABLE must come before the
        /// INSERT that fills it.
        /// </summary>
        public static void Exec(CMyDatabase db, params string[] sql)
        {
            foreach (string s in sql)
                db.ExecuteQuery(s);
        }

        /// <summary>
        /// This is the per-database folder that CopyDatabase and RemoveDatabase handle alongside
        /// the database itself. For example, DataRoot "/data" and name "t4_remove" give
        /// "/data/DBS/t4_remove".
        /// </summary>
        public static string DbFolder(string name)
        {
            return Path.Combine(TestServer.DataRoot, "DBS", name);
        }
    }

    /// <summary>
    /// Tables and databases.
    /// </summary>
    public class AdminTableTests
    {
        [Fact]
        public void ListFindAndRemoveTables()
        {
            using (CMyServer server = TestServer.NewServer())
            using (CMyDatabase db = TestServer.NewDatabase(server, "t4_tables"))
            {
                // A new database has no tables: the list is the empty string and the count is
                // zero.
                Assert.Equal("", db.GetTables());
                Assert.Equal(0, db.GetTableCount());
                Admin.Exec(db, "CREATE TABLE adr (ID INT)", "CREATE TABLE adr_x (ID INT)", "CREATE TABLE bank (ID INT)");

                // GetTables gives back-quoted names, comma separated and in name order. The
                // optional argument is a LIKE pattern, so "adr%" keeps adr and adr_x and drops
                // bank.
                Assert.Equal("`adr`,`adr_x`,`bank`", db.GetTables());
                Assert.Equal("`adr`,`adr_x`", db.GetTables("adr%"));
                Assert.Equal(3, db.GetTableCount());
                // The table lookup ignores case: "BANK" finds bank.
                Assert.True(db.ExistTable("BANK"));
                Assert.False(db.ExistTable("konto"));

                Assert.False(db.RemoveTable("bank"));
                // The table is gone afterwards and the count drops from 3 to 2.
                Assert.False(db.ExistTable("bank"));
                Assert.Equal(2, db.GetTableCount());
            }
        }

        [Fact]
        public void GetTableDescribesFieldsAndForgetsADroppedTable()
        {
            using (CMyServer server = TestServer.NewServer())
            using (CMyDatabase db = TestServer.NewDatabase(server, "t4_fields"))
            {
                Admin.Exec(db, "CREATE TABLE kinds (ID INT(11) NOT NULL AUTO_INCREMENT PRIMARY KEY, NAME VARCHAR(40) NOT NULL, " +
                    "PRICE DECIMAL(10,2), BORN DATE, STAMP DATETIME, NOTE TEXT, DATA BLOB, FLAG TINYINT(1), BIG BIGINT(20), CODE CHAR(3)) ENGINE=InnoDB");

                // The table name is matched without regard to case, so "KINDS" reads the table
                // created as kinds.
                CMyTable table = db.GetTable("KINDS");
                Assert.Equal(10, table.FieldCount);
                // InnoDB reports transaction support; the MyISAM table made later in this test
                // does not.
                Assert.True(table.SupportTransaction);
                // Shows how column types map to eSQLType and Length. INT(11) becomes Int32 with
                // length 11, and DECIMAL(10,2) becomes Currency with length 10, dropping the
                // scale. DATE has length 10 and DATETIME 19. TEXT and BLOB both report 65535,
                // TINYINT(1) becomes Byte and BIGINT(20) becomes Int64.
                var expected = new[] {
                    Tuple.Create("ID", eSQLType.Int32, 11), Tuple.Create("NAME", eSQLType.String, 40),
                    Tuple.Create("PRICE", eSQLType.Currency, 10), Tuple.Create("BORN", eSQLType.Date, 10),
                    Tuple.Create("STAMP", eSQLType.DateTime, 19), Tuple.Create("NOTE", eSQLType.Memo, 65535),
                    Tuple.Create("DATA", eSQLType.Blob, 65535), Tuple.Create("FLAG", eSQLType.Byte, 1),
                    Tuple.Create("BIG", eSQLType.Int64, 20), Tuple.Create("CODE", eSQLType.String, 3) };
                // GetField(i) follows the column order of the CREATE TABLE statement.
                for (int i = 0; i < expected.Length; i++)
                {
                    CMyField f = table.GetField(i);
                    Assert.Equal(expected[i], Tuple.Create(f.Name, f.Type, f.Length));
                }
                // Field names are also matched without regard to case ("id" finds ID).
                CMyField id = table.GetField("id");
                Assert.True(id.PrimaryKey && id.AutoNumber && id.NotNull);
                Assert.True(table.GetField("NAME").NotNull);
                Assert.False(table.GetField("NAME").PrimaryKey || table.GetField("NAME").AutoNumber);
                Assert.False(table.GetField("PRICE").NotNull);
                // The type string combines the eSQLType name with the length in parentheses.
                Assert.Equal("String(40)", table.GetField("NAME").GetFieldTypeString());
                // An unknown field name gives null.
                Assert.Null(table.GetField("MISSING"));
                // A missing table yields a table object with no fields, not null and not an
                // exception.
                Assert.Equal(0, db.GetTable("missing").FieldCount);

                // A table removed and made again with other columns is read afresh.
                db.RemoveTable("kinds");
                Assert.False(db.ExistTable("kinds"));
                Admin.Exec(db, "CREATE TABLE kinds (OTHER INT) ENGINE=MyISAM");
                table = db.GetTable("kinds");
                Assert.Equal(1, table.FieldCount);
                Assert.Equal("OTHER", table.GetField(0).Name);
                Assert.False(table.SupportTransaction);
            }
        }

        /// <summary>
        /// ExistDatabase compares the whole name, ignoring case. It must treat LIKE wildcards and
        /// quotes in the argument as plain characters.
        /// </summary>
        [Fact]
        public void ExistDatabaseMatchesTheExactNameOnly()
        {
            using (CMyServer server = TestServer.NewServer())
            using (CMyDatabase db = TestServer.NewDatabase(server, "t4_exist_x1"))
            {
                Assert.True(server.ExistDatabase("t4_exist_x1"));
                Assert.True(server.ExistDatabase("T4_EXIST_X1"));
                Assert.True(db.ExistDatabase());
                // _ and % are wildcards to LIKE but must not match other names here.
                Assert.False(server.ExistDatabase("t4_exist__1"));
                Assert.False(server.ExistDatabase("t4_exist%"));
                // A trailing quote neither breaks the query nor matches anything.
                Assert.False(server.ExistDatabase("t4_exist_x1'"));
                // An empty name is an error, not a false answer.
                Assert.Throws<CMySQLException>(() => server.ExistDatabase(""));
            }
        }

        /// <summary>
        /// CopyDatabase must copy every table with its rows and engine, plus the database's folder
        /// tree under DBS. While copying it may hold the source, and it must release the source on
        /// success and on failure.
        /// </summary>
        [Fact]
        public void CopyDatabaseCopiesRowsAndFolder()
        {
            using (CMyServer server = TestServer.NewServer())
            using (CMyDatabase source = TestServer.NewDatabase(server, "t4_copy_src"))
            using (CMyDatabase target = new CMyDatabase(server, "t4_copy_dst"))
            {
                // Clears any target left behind by an earlier run. RemoveDatabase reports true
                // even when nothing was there.
                Assert.True(CMyDatabase.RemoveDatabase(server, "t4_copy_dst", Admin.DbFolder("t4_copy_dst")));
                Admin.Exec(source, "CREATE TABLE adr (ID INT PRIMARY KEY, NAME VARCHAR(20)) ENGINE=MyISAM",
                    "INSERT INTO adr VALUES (1, 'Meier'), (2, 'Müller')",
                    "CREATE TABLE konto (NR INT) ENGINE=InnoDB", "INSERT INTO konto VALUES (7)");
                string folder = Admin.DbFolder("t4_copy_src");
                // A nested subfolder checks that the folder copy is recursive.
                Directory.CreateDirectory(Path.Combine(folder, "sub"));
                File.WriteAllText(Path.Combine(folder, "a.txt"), "alpha");
                File.WriteAllText(Path.Combine(folder, "sub", "b.dat"), "beta");

                Assert.True(source.CopyDatabase(target, null));

                // The target object keeps the name it was built with.
                Assert.Equal("t4_copy_dst", target.DatabaseName);
                Assert.Equal("2", Admin.Scalar(server, "SELECT COUNT(*) FROM t4_copy_dst.adr"));
                Assert.Equal("Müller", Admin.Scalar(server, "SELECT NAME FROM t4_copy_dst.adr WHERE ID = 2"));
                Assert.Equal("7", Admin.Scalar(server, "SELECT NR FROM t4_copy_dst.konto"));
                // The InnoDB table keeps its engine in the copy rather than taking the source's
                // other engine.
                Assert.Equal("InnoDB", Admin.Scalar(server, "SELECT ENGINE FROM information_schema.TABLES WHERE TABLE_SCHEMA = 't4_copy_dst' AND TABLE_NAME = 'konto'"));
                Assert.Equal("alpha", File.ReadAllText(Path.Combine(Admin.DbFolder("t4_copy_dst"), "a.txt")));
                Assert.Equal("beta", File.ReadAllText(Path.Combine(Admin.DbFolder("t4_copy_dst"), "sub", "b.dat")));

                // The source is unlocked again, and an existing target is refused and kept.
                source.ExecuteQuery("INSERT INTO adr VALUES (3, 'Huber')");
                using (CMyDatabase again = new CMyDatabase(server, "t4_copy_dst"))
                    Assert.Contains("darf noch nicht existieren", Assert.Throws<CMySQLException>(() => source.CopyDatabase(again, null)).Message);
                Assert.True(server.ExistDatabase("t4_copy_dst"));
                // The target still holds 2 rows, so it was neither overwritten nor given the row
                // inserted into the source after the copy.
                Assert.Equal("2", Admin.Scalar(server, "SELECT COUNT(*) FROM t4_copy_dst.adr"));

                // A copy that fails on the folder drops its half-made target and unlocks the source.
                Assert.True(CMyDatabase.RemoveDatabase(server, "t4_copy_bad", Admin.DbFolder("t4_copy_bad")));
                // A plain file where the target folder should go makes the folder copy fail with
                // an IOException.
                File.WriteAllText(Admin.DbFolder("t4_copy_bad"), "a file in the folder's place");
                using (CMyDatabase bad = new CMyDatabase(server, "t4_copy_bad"))
                    Assert.ThrowsAny<IOException>(() => source.CopyDatabase(bad, null));
                // The database part of the failed copy has been dropped again.
                Assert.False(server.ExistDatabase("t4_copy_bad"));
                // This insert only succeeds if the failed copy released the source.
                source.ExecuteQuery("INSERT INTO adr VALUES (4, 'Kunz')");
                // Removes the blocking file so later runs can use the name.
                File.Delete(Admin.DbFolder("t4_copy_bad"));
            }
        }

        [Fact]
        public void RemoveDatabaseDropsDatabaseAndFolder()
        {
            using (CMyServer server = TestServer.NewServer())
            using (CMyDatabase db = TestServer.NewDatabase(server, "t4_remove"))
            {
                db.ExecuteQuery("CREATE TABLE adr (ID INT) ENGINE=MyISAM");
                string folder = Admin.DbFolder("t4_remove");
                Directory.CreateDirectory(Path.Combine(folder, "sub"));
                File.WriteAllText(Path.Combine(folder, "sub", "x.txt"), "x");

                // Dropping removes the database and the whole folder, including subfolders.
                Assert.True(db.RemoveDatabase());
                Assert.False(server.ExistDatabase("t4_remove"));
                Assert.False(Directory.Exists(folder));
                // Neither database nor folder left: still true.
                Assert.True(db.RemoveDatabase("t4_remove"));
            }
        }

        [Fact]
        public void ChangeEngineTypeAndDatabaseSize()
        {
            using (CMyServer server = TestServer.NewServer())
            using (CMyDatabase db = TestServer.NewDatabase(server, "t4_engine"))
            {
                // With no tables yet, GetDBSize throws.
                Assert.Throws<CMySQLException>(() => db.GetDBSize());
                Admin.Exec(db, "CREATE TABLE adr (ID INT PRIMARY KEY, NAME VARCHAR(200)) ENGINE=MyISAM",
                    "CREATE TABLE konto (NR INT) ENGINE=MyISAM",
                    "INSERT INTO adr VALUES (1, REPEAT('a', 200)), (2, REPEAT('b', 200))");

                // The reference figure is the sum of data and index lengths for all tables of the
                // schema in information_schema.
                string sum = "SELECT SUM(DATA_LENGTH + INDEX_LENGTH) FROM information_schema.TABLES WHERE TABLE_SCHEMA = 't4_engine'";
                long size = db.GetDBSize();
                // Two rows of 200 characters each take more than 400 bytes.
                Assert.True(size > 400);
                // GetDBSize must equal the information_schema sum exactly, compared as text.
                Assert.Equal(Admin.Scalar(server, sum), size.ToString());

                // Every table of the database is converted, so both MyISAM tables report InnoDB
                // afterwards.
                db.ChangeEngineType(eEngineTypes.InnoDB);
                Assert.Equal("InnoDB,InnoDB", Admin.Scalar(server,
                    "SELECT GROUP_CONCAT(ENGINE) FROM information_schema.TABLES WHERE TABLE_SCHEMA = 't4_engine'"));
                // The database can be opened after the conversion, and the rows are kept.
                Assert.True(db.Open());
                Assert.Equal("2", Admin.Scalar(server, "SELECT COUNT(*) FROM t4_engine.adr"));
            }
        }

        [Fact]
        public void ActiveUsersOfTheDatabase()
        {
            using (CMyServer server = TestServer.NewServer())
            using (CMyDatabase db = TestServer.NewDatabase(server, "t4_users"))
            using (CMyServer otherServer = new CMyServer("127.0.0.1", "", TestServer.Port, "t4_other", "other_pw", "", TestServer.DataRoot))
            using (CMyDatabase other = new CMyDatabase(otherServer, "t4_users"))
            {
                // Dropping the user first lets the test run again. The grant covers only t4_users.
                Admin.Exec(db, "DROP USER IF EXISTS 't4_other'@'%'", "CREATE USER 't4_other'@'%' IDENTIFIED BY 'other_pw'",
                    "GRANT ALL PRIVILEGES ON `t4_users`.* TO 't4_other'@'%'");

                // With only the test's own connection, the list without exclusion names one
                // account, and the list with exclusion is empty.
                Assert.Equal(new[] { "calrorex" }, db.GetActivUsers(false));
                Assert.Empty(db.GetActivUsers(true));
                // The database counts as in use only when some other connection is on it.
                Assert.False(db.IsDatabaseInUse());

                Assert.True(other.Open());
                // Once the other login opens the database, it appears in the sorted list as "t4".
                // With exclusion it is the only entry, and the count is 1.
                Assert.Equal(new[] { "calrorex", "t4" }, db.GetActivUsers(false));
                Assert.Equal(new[] { "t4" }, db.GetActivUsers(true));
                Assert.Equal(1, db.CountUsersOnThisDatabase(true));
                Assert.True(db.IsDatabaseInUse());

                // The server may list a closed connection for a moment.
                other.Close();
                // Polls up to 50 times at 100 ms, about 5 seconds, until the server stops listing
                // the closed connection.
                for (int i = 0; i < 50 && db.IsDatabaseInUse(); i++)
                    System.Threading.Thread.Sleep(100);
                Assert.False(db.IsDatabaseInUse());
            }
        }
    }

    /// <summary>
    /// Integrity, repair and compress.
    /// </summary>
    public class AdminIntegrityTests
    {
        /// <summary>
        /// Builds two MyISAM tables, konto with a secondary index, and deletes one adr row so adr
        /// holds a gap. The caller owns and disposes the returned database.
        /// </summary>
        static CMyDatabase NewMyIsamDatabase(CMyServer server, string name)
        {
            CMyDatabase db = TestServer.NewDatabase(server, name);
            Admin.Exec(db, "CREATE TABLE adr (ID INT PRIMARY KEY, NAME VARCHAR(20)) ENGINE=MyISAM",
                "CREATE TABLE konto (NR INT, KEY (NR)) ENGINE=MyISAM",
                "INSERT INTO adr VALUES (1, 'a'), (2, 'b')", "INSERT INTO konto VALUES (1), (2), (3)",
                "DELETE FROM adr WHERE ID = 1");
            return db;
        }

        [Fact]
        public void CheckRepairAndCompressASoundDatabase()
        {
            using (CMyServer server = TestServer.NewServer())
            using (CMyDatabase db = NewMyIsamDatabase(server, "t4_check"))
            {
                // The text starts non-empty to show that a successful check of a database with
                // tables resets it to "".
                string text = "old";
                // A null name checks the database the object is connected to.
                Assert.Equal(eDbCheck.DatabaseOk, db.CheckDatabaseIntegrity(null, ref text));
                Assert.Equal("", text);
                Assert.True(db.RepairDatabase());
                Assert.True(db.RepairDatabase(true, true));
                // Compress succeeds with either flag value on a sound database.
                Assert.True(db.CompressDatabase(true));
                Assert.True(db.CompressDatabase(false));
                Assert.True(db.CheckAndRepairDatabaseIntegrity(false));
                // The rows survive repair and compress: adr keeps its one remaining row and konto
                // its three.
                Assert.Equal("1", Admin.Scalar(server, "SELECT COUNT(*) FROM t4_check.adr"));
                Assert.Equal("3", Admin.Scalar(server, "SELECT COUNT(*) FROM t4_check.konto"));
            }
        }

        [Fact]
        public void DefectTableIsFoundAndRepaired()
        {
            using (CMyServer server = TestServer.NewServer())
            using (CMyDatabase db = NewMyIsamDatabase(server, "t4_defect"))
            {
                // Marks adr.MYI as crashed and overwrites its index pages.
                db.ExecuteQuery("FLUSH TABLES adr");
                // The file path comes from the server's own data directory, not from
                // TestServer.DataRoot.
                string myi = Path.Combine(Admin.Scalar(server, "SELECT @@datadir"), "t4_defect", "adr.MYI");
                byte[] bytes = File.ReadAllBytes(myi);
                bytes[26] |= 2;
                for (int i = 1024; i < bytes.Length; i++)
                    bytes[i] = 0xFF;
                File.WriteAllBytes(myi, bytes);

                // Checked by name from a connection to another, empty database.
                string text = "";
                using (CMyDatabase other = TestServer.NewDatabase(server, "t4_defect_other"))
                    Assert.Equal(eDbCheck.DefectRepairIt, other.CheckDatabaseIntegrity("t4_defect", ref text));
                // Each report line starts with the padded "db.table:" prefix and a tab. There are
                // at least two lines, and one mentions the index file.
                string[] lines = text.Split('\n');
                Assert.True(lines.Length >= 2);
                Assert.All(lines, line => Assert.StartsWith("      t4_defect.adr:   \t", line));
                Assert.Contains(lines, line => line.Contains("adr.MYI"));

                // Check and repair together bring the table back: the following check reports
                // DatabaseOk.
                Assert.True(db.CheckAndRepairDatabaseIntegrity(false));
                Assert.Equal(eDbCheck.DatabaseOk, db.CheckDatabaseIntegrity(null, ref text));
                // The data row survives the repair of the index.
                Assert.Equal("b", Admin.Scalar(server, "SELECT NAME FROM t4_defect.adr WHERE ID = 2"));
            }
        }

        [Fact]
        public void EmptyDatabaseIsSoundButCannotBeCompressed()
        {
            using (CMyServer server = TestServer.NewServer())
            using (CMyDatabase db = TestServer.NewDatabase(server, "t4_check_empty"))
            {
                // Starts as null to show it is left untouched when there are no tables. This
                // differs from the "" a sound database with tables writes.
                string text = null;
                // An empty name, like null, means the connected database.
                Assert.Equal(eDbCheck.DatabaseOk, db.CheckDatabaseIntegrity("", ref text));
                Assert.Null(text);
                // Compress and repair need at least one table and throw on an empty database.
                Assert.Throws<CMySQLException>(() => db.CompressDatabase(true));
                Assert.Throws<CMySQLException>(() => db.RepairDatabase());
            }
        }

        [Fact]
        public void ProgressHandlerSeesEachTableAndCanStop()
        {
            using (CMyServer server = TestServer.NewServer())
            using (CMyDatabase db = NewMyIsamDatabase(server, "t4_progress"))
            {
                var seen = new System.Collections.Generic.List<string>();
                // The handler receives one message per table and returns false to let the work go
                // on.
                db.ProgressMessageEvent += text => { seen.Add(text); return false; };
                Assert.True(db.CompressDatabase(true));
                // Messages name each table as DATABASE.TABLE in upper case, in table order.
                Assert.Equal(new[] { "Optimiere Tabelle: T4_PROGRESS.ADR", "Optimiere Tabelle: T4_PROGRESS.KONTO" }, seen);

                seen.Clear();
                // Adding a second handler keeps the first one recording. A multicast delegate
                // yields the last handler's return value, so true now stops the work.
                db.ProgressMessageEvent += text => true;
                // The stop makes CompressDatabase return false after the first table's message,
                // hence a single entry.
                Assert.False(db.CompressDatabase(true));
                Assert.Single(seen);
            }
        }
    }

    /// <summary>
    /// CSV export.
    /// </summary>
    public class AdminDumpTests
    {
        [Fact]
        public void DumpTableWritesCsv()
        {
            using (CMyServer server = TestServer.NewServer())
            using (CMyDatabase db = TestServer.NewDatabase(server, "t4_dump"))
            {
                // The test data covers NULL, a double quote, an escaped newline and an empty
                // string. The SQL literal 'a\nb' stores a real line break.
                Admin.Exec(db, "CREATE TABLE adr (ID INT PRIMARY KEY, NAME VARCHAR(40), NOTE TEXT)",
                    "INSERT INTO adr VALUES (1, 'Meier', NULL), (2, 'O\"Neil', 'a\\nb'), (3, 'Müller', '')");
                // Every DumpTable call below overwrites this same file.
                string file = Path.Combine(TestServer.DataRoot, "temp", "t4_adr.csv");

                // The return value is the number of rows written. With the header flag, the first
                // line holds the quoted column names.
                Assert.Equal(3, db.DumpTable(file, "adr", true));
                // Every value is enclosed in double quotes and lines end in CRLF. NULL is written
                // unquoted as \N, a double quote inside a value becomes \", the line break becomes
                // \n, and the empty string stays "".
                Assert.Equal("\"ID\",\"NAME\",\"NOTE\"\r\n\"1\",\"Meier\",\\N\r\n\"2\",\"O\\\"Neil\",\"a\\nb\"\r\n\"3\",\"Müller\",\"\"\r\n",
                    File.ReadAllText(file));

                // Without the header flag the file starts directly with the first row.
                Assert.Equal(3, db.DumpTable(file, "adr", false));
                Assert.StartsWith("\"1\",\"Meier\",\\N\r\n", File.ReadAllText(file));

                // The extra arguments are a WHERE condition, the field separator, the enclosure
                // and the line end. Only row 2 is written, with ; and ' and a bare LF. The double
                // quote is still escaped with a backslash.
                Assert.Equal(1, db.DumpTable(file, "adr", false, "ID = 2", ";", "'", "\n", null));
                Assert.Equal("'2';'O\\\"Neil';'a\\nb'\n", File.ReadAllText(file));
                // An empty table name is an error.
                Assert.Throws<CMySQLException>(() => db.DumpTable(file, "", false));
            }
        }
    }
}
