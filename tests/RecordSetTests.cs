/*
 * These are integration tests that run the record set class against a live MySQL server. Each test
 * gets a server and a new database from TestServer, builds tables through RecordSetDb.Make and
 * opens CMyRec on one table. The tests then check reading, writing, transactions and locks only by
 * observable results. RecordSetDb holds the shared schema, the seed rows and a helper that swaps
 * in a decimal-comma culture, so tests can show that values do not depend on the culture. The
 * using blocks dispose the record sets first, then the databases, then the server.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using CALROREX.Database.DBDefs;
using CALROREX.Database.MySQL;
using CALROREX.Standard.CALROREXDateTime;
using Xunit;

namespace CALROREX.Database.Tests
{
    static class RecordSetDb
    {
        /// <summary>A fresh database with the given statements run in it.</summary>
        public static CMyDatabase Make(CMyServer server, string name, params string[] sql)
        {
            // The database comes from TestServer, and then each statement runs in the order given.
            // A CREATE TABLE must therefore come before the INSERT that fills it, as in
            // Make(server, name, People, PeopleRows).
            CMyDatabase db = TestServer.NewDatabase(server, name);
            foreach (string s in sql)
                db.ExecuteQuery(s);
            return db;
        }

        /// <summary>Runs the action under a culture that writes numbers with a decimal comma.</summary>
        public static void InGerman(Action action)
        {
            // The old culture is saved before the switch and restored in finally, so a failed
            // assertion inside the action cannot leave later code on the comma culture. Only the
            // current thread changes, so the action must do its work on this thread.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try { action(); }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }

        /// <summary>
        /// MyISAM has no transactions, which is why CTrans locks this table instead. CITY is the
        /// only nullable column and AGE defaults to 0, so an append that sets only NAME still
        /// succeeds.
        /// </summary>
        public const string People =
            "CREATE TABLE people (ID INT AUTO_INCREMENT PRIMARY KEY, NAME VARCHAR(40) NOT NULL, CITY VARCHAR(40) NULL, AGE INT NOT NULL DEFAULT 0) ENGINE=MyISAM";
        /// <summary>
        /// The four rows get IDs 1 to 4 in this order. Their ages are all different and only the
        /// third has a NULL CITY, so ordering by ID or AGE gives one fixed order for the tests that
        /// address rows by index.
        /// </summary>
        public const string PeopleRows =
            "INSERT INTO people (NAME, CITY, AGE) VALUES ('Meier','Bern',40), ('Müller','Zürich',30), ('Huber',NULL,50), ('Moser','Basel',20)";
    }

    /// <summary>
    /// Reading record sets.
    /// </summary>
    public class RecordSetReadTests
    {
        [Fact]
        public void SelectAndReadRows()
        {
            using (CMyServer server = TestServer.NewServer())
            using (CMyDatabase db = RecordSetDb.Make(server, "t3_read", RecordSetDb.People, RecordSetDb.PeopleRows))
            using (CMyRec rs = new CMyRec(db, "people"))
            {
                // With a condition, no field list and an order, Select returns the number of
                // matches. Two rows match, with ages 20 and 30, and the set is left on the younger
                // one.
                Assert.Equal(2, rs.Select("NAME LIKE 'M%' AND AGE < 40", null, "AGE"));
                Assert.Equal("Moser", rs.GetFieldText("NAME"));
                Assert.Equal(20, rs.GetFieldInt32("AGE"));
                Assert.True(rs.MoveNext());
                // Field names match without regard to case.
                Assert.Equal("Müller", rs.GetFieldText("name"));
                Assert.Equal("Zürich", rs.GetFieldText("CITY"));
                // MoveNext returns false once the last row has been passed.
                Assert.False(rs.MoveNext());
            }
        }

        [Fact]
        public void SelectFormsNavigationAndFindRow()
        {
            using (CMyServer server = TestServer.NewServer())
            using (CMyDatabase db = RecordSetDb.Make(server, "t3_read", RecordSetDb.People, RecordSetDb.PeopleRows))
            using (CMyRec rs = new CMyRec(db, "people"))
            {
                // Full SQL passes unchanged; WHERE text gets wrapped; where/fields/order builds the query.
                Assert.Equal(4, rs.Select("SELECT * FROM people ORDER BY ID"));
                // Only one row has a NULL CITY.
                Assert.Equal(1, rs.Select("WHERE CITY IS NULL"));
                Assert.Equal("Huber", rs.GetFieldText("NAME"));
                // With a field list only those two columns are in the result, so FieldCount is 2
                // and CITY does not exist. Three rows are aged 30 or more, and ordering by AGE
                // descending puts the 50-year-old first.
                Assert.Equal(3, rs.Select("AGE >= 30", "NAME, AGE", "AGE DESC"));
                Assert.Equal(2, rs.FieldCount);
                Assert.Equal("Huber", rs.GetFieldText("NAME"));
                Assert.False(rs.ExistField("CITY"));

                // A key matches all of its pairs together, and lower-case names still find the
                // columns.
                CMyKey key = new CMyKey();
                key.Add("city", "Zürich");
                key.Add("name", "Müller");
                Assert.Equal(1, rs.Select(key));
                Assert.Equal(30, rs.GetFieldInt32("AGE"));
                key.Clear();
                // The value contains a single quote. The built query still runs and returns 0 rows
                // instead of throwing.
                key.Add("NAME", "O'Neil");
                Assert.Equal(0, rs.Select(key));

                // MoveTo, MoveFirst and FindRow with * and % at either end.
                Assert.Equal(4, rs.Select("SELECT * FROM people ORDER BY ID"));
                // MoveTo takes a zero-based index, so 2 is the third row in ID order.
                rs.MoveTo(2);
                Assert.Equal("Huber", rs.GetFieldText("NAME"));
                Assert.True(rs.MoveFirst());
                Assert.Equal("Meier", rs.GetFieldText("NAME"));
                // FindRow returns the zero-based index of the first match at or after the start
                // index, or -1. The comparison ignores case, and * or % at either end matches any
                // run of characters: MO* finds index 3, %ler index 1 and *ub% index 2.
                Assert.Equal(1, rs.FindRow("NAME", "müller", 0));
                Assert.Equal(3, rs.FindRow("NAME", "MO*", 0));
                Assert.Equal(1, rs.FindRow("NAME", "%ler", 0));
                Assert.Equal(2, rs.FindRow("NAME", "*ub%", 0));
                // Starting at index 1 skips row 0, which holds the only exact match.
                Assert.Equal(-1, rs.FindRow("NAME", "Meier", 1));
                // Backwards from row 2 the search ends at row 0.
                Assert.Equal(0, rs.FindRow("NAME", "Meier", 2, false, null));
                // A name that is in no row also gives -1 when searching backwards.
                Assert.Equal(-1, rs.FindRow("NAME", "Nagel", 2, false, null));
                // An unknown field name throws instead of returning -1.
                Assert.Throws<CMySQLException>(() => rs.FindRow("NOPE", "x", 0));
            }
        }

        [Fact]
        public void TypedGettersAndFieldInfo()
        {
            // A new GUID is made on each run and written as text into a VARCHAR(38) column, so
            // reading it back tests the text-to-GUID conversion.
            Guid guid = Guid.NewGuid();
            using (CMyServer server = TestServer.NewServer())
            using (CMyDatabase db = RecordSetDb.Make(server, "t3_read",
                "CREATE TABLE typed (ID INT AUTO_INCREMENT PRIMARY KEY, B TINYINT, S SMALLINT, I INT, L BIGINT, D DOUBLE, C DECIMAL(10,2), " +
                "DT DATE, TS DATETIME, TM TIME, G VARCHAR(38), BL BLOB, TX TEXT, E VARCHAR(10), MI MEDIUMINT)",
                "INSERT INTO typed VALUES (NULL, 1, -12345, 2000000000, 9000000000, 2.5, 1234.56, '2024-01-31', '2024-01-31 13:45:00', '07:08:09', " +
                "'" + MyDB.TextFromGUID(guid) + "', X'00FF41', 'Grüße\\nZeile', '', 8000000)",
                "INSERT INTO typed (ID) VALUES (NULL)"))
            using (CMyRec rs = new CMyRec(db, "typed"))
            {
                // The first row fills every column. The second was inserted with only ID, so all
                // its other columns are NULL.
                Assert.Equal(2, rs.Select("SELECT * FROM typed ORDER BY ID"));
                // A TINYINT holding 1 reads as true.
                Assert.True(rs.GetFieldBool("B"));
                Assert.Equal(-12345, rs.GetFieldInt16("S"));
                Assert.Equal(2000000000, rs.GetFieldInt32("I"));
                Assert.Equal(9000000000L, rs.GetFieldInt64("L"));
                Assert.Equal(2.5, rs.GetFieldDouble("D"));
                Assert.Equal(1234.56m, rs.GetFieldDecimal("C"));
                // GetFieldObject returns a CDateTime for a DATETIME column, not a framework
                // DateTime.
                Assert.IsType<CDateTime>(rs.GetFieldObject("TS"));
                // ToString writes the day first with dots. A DATE value reports DateOnly, and a
                // TIME value prints only the time.
                Assert.Equal("31.01.2024 13:45:00", rs.GetFieldDate("TS").ToString());
                Assert.True(rs.GetFieldDate("DT").DateOnly);
                Assert.Equal("07:08:09", rs.GetFieldDate("TM").ToString());
                Assert.Equal(guid, rs.GetFieldGUID("G"));
                Assert.Equal(new byte[] { 0, 0xFF, 0x41 }, rs.GetFieldBlob("BL"));
                // The \\n inside the SQL literal is stored as a real line break, and the index
                // overload returns it unchanged.
                Assert.Equal("Grüße\nZeile", rs.GetFieldText(rs.GetFieldNameIndex("TX")));
                // An empty string counts as empty but not as NULL. The NULL row below shows the
                // opposite case.
                Assert.True(rs.IsFieldEmpty("E"));
                Assert.False(rs.IsFieldNull("E"));
                // By index, a number or a date reads as its text.
                Assert.Equal("2000000000", rs.GetFieldText(rs.GetFieldNameIndex("I")));
                Assert.False(rs.IsFieldEmpty("DT"));

                // Field metadata of the result and of the table.
                Assert.Equal(eSQLType.DateTime, rs.GetFieldType("TS"));
                Assert.Equal(eSQLType.Blob, rs.GetFieldType("BL"));
                Assert.Equal(eSQLType.Memo, rs.GetFieldType("TX"));
                Assert.Equal(38, rs.GetFieldSize("G"));
                // GetTableField describes the table column rather than the result column, which is
                // where the primary key and auto-increment flags come from.
                Assert.True(rs.GetTableField("ID").PrimaryKey);
                Assert.True(rs.GetTableField("ID").AutoNumber);
                Assert.Equal(eSQLType.Date, rs.GetTableFieldType("DT"));
                // MEDIUMINT must map to the same eSQLType in the result metadata and the table
                // metadata, whichever type that is.
                Assert.Equal(rs.GetTableFieldType("MI"), rs.GetFieldType("MI"));

                // The second row holds only NULLs.
                Assert.True(rs.MoveNext());
                // For a NULL column IsFieldNull is true and IsFieldEmpty is false, so "empty" only
                // ever means a non-NULL empty value.
                foreach (string f in new[] { "B", "I", "C", "TS", "G", "BL", "TX" })
                {
                    Assert.True(rs.IsFieldNull(f));
                    Assert.False(rs.IsFieldEmpty(f));
                }
                // Typed getters on NULL return defaults instead of throwing: 0, 0m, an invalid
                // date, empty text, Guid.Empty, and null for a blob.
                Assert.Equal(0, rs.GetFieldInt32("I"));
                Assert.Equal(0m, rs.GetFieldDecimal("C"));
                Assert.False(rs.GetFieldDate("TS").Valid);
                Assert.Equal("", rs.GetFieldValue("TS"));
                Assert.Equal(Guid.Empty, rs.GetFieldGUID("G"));
                Assert.Null(rs.GetFieldBlob("BL"));
                Assert.Equal("", rs.GetFieldText("TX"));
            }
        }

        [Fact]
        public void LargeResultDataSetDumpAndForeach()
        {
            using (CMyServer server = TestServer.NewServer())
            using (CMyDatabase db = RecordSetDb.Make(server, "t3_read", RecordSetDb.People, RecordSetDb.PeopleRows))
            using (CMyRec rs = new CMyRec(db, "people"))
            {
                // A large result reads row by row on a second connection.
                Assert.True(rs.SelectLargeResult("ORDER BY ID"));
                List<string> names = new List<string>();
                // This is a do-while because the set already stands on the first row after the
                // select. A loop that called MoveNext first would skip that row.
                do names.Add(rs.GetFieldText("NAME")); while (rs.MoveNext());
                Assert.Equal(new[] { "Meier", "Müller", "Huber", "Moser" }, names);
                // A large result is read forward only, so moving back to row 0 throws.
                Assert.Throws<CMySQLException>(() => rs.MoveTo(0));
                // The database connection still runs a normal query while the streamed result is
                // open.
                Assert.Equal(4, db.ExecuteQuery("SELECT * FROM people"));

                // SelectDataSet takes the same condition, field list and order as Select and names
                // its table after the table. Three rows are under 45, ordered 20, 30, 40.
                DataSet ds = rs.SelectDataSet("AGE < 45", "NAME, AGE", "AGE");
                DataTable dt = ds.Tables["people"];
                Assert.Equal(3, dt.Rows.Count);
                Assert.Equal("Moser", dt.Rows[0]["NAME"]);
                // The DataRow must hold AGE as an Int32, because a boxed value of any other type
                // would not equal 40.
                Assert.Equal(40, dt.Rows[2]["AGE"]);

                Assert.Equal(4, rs.Select("ORDER BY ID"));
                StringWriter sw = new StringWriter();
                // DumpRecordSet writes a text table, headed by the row and column counts, with
                // cells padded to a fixed width and separated by ¦.
                Assert.True(rs.DumpRecordSet(sw));
                string dump = sw.ToString();
                Assert.Contains("Result: 4 Rows with 4 Cols", dump);
                Assert.Contains("¦ Müller     ¦ Zürich     ¦", dump);

                names.Clear();
                // Enumerating the record set visits the rows in result order.
                foreach (CMyRec row in rs)
                    names.Add(row.GetFieldText("NAME"));
                Assert.Equal(new[] { "Meier", "Müller", "Huber", "Moser" }, names);

                // The list face holds the row numbers.
                System.Collections.IList list = rs;
                // Through IList the items are the row indexes 0 to 3, so 4 is not found and
                // IndexOf returns -1 for it.
                Assert.True(list.Contains(1));
                Assert.Equal(2, list.IndexOf(2));
                Assert.False(list.Contains(4));
                Assert.Equal(-1, list.IndexOf(4));
            }
        }

        [Fact]
        public void CountExistAndMax()
        {
            using (CMyServer server = TestServer.NewServer())
            using (CMyDatabase db = RecordSetDb.Make(server, "t3_read", RecordSetDb.People, RecordSetDb.PeopleRows))
            using (CMyRec rs = new CMyRec(db, "people"))
            {
                // With no argument CountSQL counts the whole table. A condition counts the
                // matching rows, and a full COUNT statement runs as given.
                Assert.Equal(4, rs.CountSQL());
                Assert.Equal(2, rs.CountSQL("AGE > 30"));
                Assert.Equal(1, rs.CountSQL("SELECT COUNT(*) FROM people WHERE CITY IS NULL"));
                CMyKey key = new CMyKey();
                key.Add("CITY", "Zürich");
                Assert.Equal(1, rs.CountSQL(key));
                // An empty key throws instead of counting every row.
                Assert.Throws<CMySQLException>(() => rs.CountSQL(new CMyKey()));

                // ExistRecord accepts a condition with or without WHERE, and also a key.
                Assert.True(rs.ExistRecord("NAME = 'Huber'"));
                Assert.False(rs.ExistRecord("WHERE NAME = 'Nobody'"));
                Assert.True(rs.ExistRecord(key));

                // GetMaxFieldValue returns the largest value of one column. GetMaxValue runs the
                // given statement and returns its single value.
                Assert.Equal(50, rs.GetMaxFieldValue("AGE"));
                Assert.Equal(30, rs.GetMaxValue("SELECT MAX(AGE) FROM people WHERE CITY LIKE 'Z%'"));
                // A statement that returns more than one row throws.
                Assert.Throws<CMySQLException>(() => rs.GetMaxValue("SELECT AGE FROM people"));
            }
        }
    }

    /// <summary>
    /// Writing records.
    /// </summary>
    public class RecordSetWriteTests
    {
        [Fact]
        public void AppendModifyAndDelete()
        {
            using (CMyServer server = TestServer.NewServer())
            using (CMyDatabase db = RecordSetDb.Make(server, "t3_write", RecordSetDb.People))
            using (CMyRec rs = new CMyRec(db, "people"))
            {
                // An append runs as AppendStart, then the setters, then AppendEnd. Columns left
                // unset take the table defaults, so CITY stays NULL and ID comes from
                // AUTO_INCREMENT.
                rs.AppendStart();
                rs.SetFieldText("NAME", "Kälin");
                rs.SetFieldInt32("AGE", 33);
                rs.AppendEnd();
                // The new table's counter starts at 1.
                int id = rs.GetLastInsertedID();
                Assert.Equal(1, id);

                Assert.Equal(1, rs.Select("ID = " + id));
                // With no argument, ModifyStart works on the row the preceding select found. Only
                // CITY is set, so NAME keeps its value.
                rs.ModifyStart();
                rs.SetFieldText("CITY", "Chur");
                rs.ModifyEnd();
                Assert.Equal(1, rs.AffectedRows);
                Assert.Equal(1, rs.Select("ID = " + id));
                Assert.Equal("Kälin", rs.GetFieldText("NAME"));
                Assert.Equal("Chur", rs.GetFieldText("CITY"));

                // DeleteRec between ModifyStart and ModifyEnd turns the pending change into a
                // delete of the rows that match the condition.
                rs.ModifyStart("ID = " + id);
                rs.DeleteRec();
                rs.ModifyEnd();
                Assert.Equal(0, rs.CountSQL());
            }
        }

        [Fact]
        public void EverySetterReadsBackUnchanged()
        {
            // The blob holds every byte value from 0 to 255, so the round trip covers zero, quote
            // and backslash bytes.
            byte[] all = new byte[256];
            for (int i = 0; i < all.Length; i++)
                all[i] = (byte)i;
            // The text contains umlauts, the euro sign, both quote kinds, a backslash, the LIKE
            // wildcards % and _, and CR, LF and tab. All of it must come back unchanged.
            string text = "Grüße aus Zürich: äöü ÄÖÜ éàè € 'x' \"y\" \\ 50% a_b\r\n\tEnde";
            Guid guid = Guid.NewGuid();
            // A default CDateTime is not valid, and written to a DATE column it reads back as an
            // invalid date.
            CDateTime when, day, never = new CDateTime();
            Assert.True(CDateTime.TryParse("31.01.2024 13:45:07", out when));
            // Dates parse in day-first form, and the 29th of February checks a leap day.
            Assert.True(CDateTime.TryParse("29.02.2024", out day));

            using (CMyServer server = TestServer.NewServer())
            using (CMyDatabase db = RecordSetDb.Make(server, "t3_write",
                "CREATE TABLE allkinds (ID INT AUTO_INCREMENT PRIMARY KEY, T VARCHAR(100), M TEXT, BL BLOB, B TINYINT, S SMALLINT, I INT, L BIGINT, " +
                "D DOUBLE, C DECIMAL(12,2), TS DATETIME, DT DATE, ZD DATE, G VARCHAR(38), N VARCHAR(10) NULL, NN VARCHAR(10) NOT NULL, V VARCHAR(20), F INT) ENGINE=InnoDB"))
            using (CMyRec rs = new CMyRec(db, "allkinds"))
            {
                rs.AppendStart();
                rs.SetFieldText("T", text);
                rs.SetFieldText("M", text);
                rs.SetFieldBlob("BL", all);
                rs.SetFieldBool("B", true);
                rs.SetFieldInt16("S", -32000);
                rs.SetFieldInt32("I", -7);
                rs.SetFieldInt64("L", 1L << 40);
                rs.SetFieldDouble("D", 3.25);
                rs.SetFieldDecimal("C", 1234567.89m);
                rs.SetFieldDate("TS", when);
                rs.SetFieldDate("DT", day);
                rs.SetFieldDate("ZD", never);
                rs.SetFieldGUID("G", guid);
                // N allows NULL and reads back as NULL. NN is NOT NULL and reads back as empty
                // instead.
                rs.SetFieldNull("N");
                rs.SetFieldNull("NN");
                rs.SetFieldValue("V", "O'Brien");
                // SetFieldOperation puts an SQL expression in place of a literal, so the server
                // computes 6 * 7 and F reads back as 42.
                rs.SetFieldOperation("F", "6 * 7");
                rs.AppendEnd();

                // This reloads the appended row so that each getter can be checked against the
                // value that was set.
                rs.SelectLastInsertedRecord();
                Assert.Equal(text, rs.GetFieldText("T"));
                Assert.Equal(text, rs.GetFieldText("M"));
                Assert.Equal(all, rs.GetFieldBlob("BL"));
                Assert.True(rs.GetFieldBool("B"));
                Assert.Equal(-32000, rs.GetFieldInt16("S"));
                Assert.Equal(-7, rs.GetFieldInt32("I"));
                Assert.Equal(1L << 40, rs.GetFieldInt64("L"));
                Assert.Equal(3.25, rs.GetFieldDouble("D"));
                Assert.Equal(1234567.89m, rs.GetFieldDecimal("C"));
                // Dates are compared by their text form.
                Assert.Equal(when.ToString(), rs.GetFieldDate("TS").ToString());
                Assert.Equal(day.ToString(), rs.GetFieldDate("DT").ToString());
                Assert.False(rs.GetFieldDate("ZD").Valid);
                Assert.Equal(guid, rs.GetFieldGUID("G"));
                Assert.True(rs.IsFieldNull("N"));
                Assert.True(rs.IsFieldEmpty("NN"));
                Assert.Equal("O'Brien", rs.GetFieldText("V"));
                Assert.Equal(42, rs.GetFieldInt32("F"));

                // Date texts as GetFieldValue gives them and in MySQL's form, set by value.
                rs.ModifyStart();
                // SetFieldValue accepts a date in either the day-first form that GetFieldValue
                // writes or MySQL's year-first form. Both read back day-first.
                rs.SetFieldValue("TS", "01.02.2025 08:09:10");
                rs.SetFieldValue("DT", "2025-03-04");
                rs.ModifyEnd();
                // With no argument, Select takes the whole table, which here is the single row.
                Assert.Equal(1, rs.Select());
                Assert.Equal("01.02.2025 08:09:10", rs.GetFieldValue("TS"));
                Assert.Equal("04.03.2025", rs.GetFieldValue("DT"));

                // Numbers go into the SQL with a decimal point under any culture.
                RecordSetDb.InGerman(() =>
                {
                    // Under the comma culture, a comma inside the statement would change its
                    // meaning, so 0.5 and 2.75 must still be written as 0.5 and 2.75.
                    rs.ModifyStart();
                    rs.SetFieldDouble("D", 0.5);
                    rs.SetFieldDecimal("C", 2.75m);
                    rs.ModifyEnd();
                });
                // The values are read back after the culture has been restored and are compared as
                // numbers.
                Assert.Equal(1, rs.Select());
                Assert.Equal(0.5, rs.GetFieldDouble("D"));
                Assert.Equal(2.75m, rs.GetFieldDecimal("C"));
            }
        }

        [Fact]
        public void ModifyByKeyAndWhereAndAutoFields()
        {
            using (CMyServer server = TestServer.NewServer())
            using (CMyDatabase db = RecordSetDb.Make(server, "t3_write",
                "CREATE TABLE audit (ID INT AUTO_INCREMENT PRIMARY KEY, NAME VARCHAR(40), REV_COUNT INT NOT NULL DEFAULT 0, " +
                "ERF_TIME DATETIME, ERFASST VARCHAR(40), MUT_TIME DATETIME, MUTATOR VARCHAR(40))"))
            using (CMyRec rs = new CMyRec(db, "audit"))
            {
                // Only NAME is set, yet REV_COUNT becomes 1, ERF_TIME gets a time and ERFASST gets
                // a user. The append fills these columns by name, and MUT_TIME stays NULL until a
                // modify.
                rs.AppendStart();
                rs.SetFieldText("NAME", "eins");
                rs.AppendEnd();
                rs.SelectLastInsertedRecord();
                Assert.Equal(1, rs.GetFieldInt32("REV_COUNT"));
                Assert.True(rs.GetFieldDate("ERF_TIME").HasTime);
                Assert.Equal("calrorex", rs.GetFieldText("ERFASST"));
                Assert.True(rs.IsFieldNull("MUT_TIME"));

                // Each modify, whether by key or by condition, raises REV_COUNT by one (1 to 3)
                // and fills MUT_TIME and MUTATOR.
                CMyKey key = new CMyKey();
                key.Add("NAME", "eins");
                rs.ModifyStart(key);
                rs.SetFieldText("NAME", "zwei");
                rs.ModifyEnd();
                rs.ModifyStart("NAME = 'zwei'");
                rs.SetFieldText("NAME", "drei");
                rs.ModifyEnd();
                // AffectedRows holds the row count of the last ModifyEnd.
                Assert.Equal(1, rs.AffectedRows);

                Assert.Equal(1, rs.Select());
                Assert.Equal("drei", rs.GetFieldText("NAME"));
                Assert.Equal(3, rs.GetFieldInt32("REV_COUNT"));
                Assert.True(rs.GetFieldDate("MUT_TIME").HasTime);
                Assert.Equal("calrorex", rs.GetFieldText("MUTATOR"));

                // Deleting by key; a delete that hits nothing throws.
                key.Clear();
                key.Add("ID", 1);
                rs.ModifyStart(key);
                rs.DeleteRec();
                rs.ModifyEnd();
                Assert.Equal(0, rs.CountSQL());
                // The key still names ID 1, which no longer exists.
                rs.ModifyStart(key);
                rs.DeleteRec();
                Assert.Throws<CMySQLException>(() => rs.ModifyEnd());
            }
        }

        [Fact]
        public void CopyRecordKeepsValuesAndDates()
        {
            using (CMyServer server = TestServer.NewServer())
            using (CMyDatabase db = RecordSetDb.Make(server, "t3_write",
                "CREATE TABLE src (ID INT AUTO_INCREMENT PRIMARY KEY, NAME VARCHAR(40), BORN DATE, SEEN DATETIME, AT TIME, AMOUNT DECIMAL(8,2), " +
                "NOTE VARCHAR(20) NULL, DATA BLOB, REV_COUNT INT NOT NULL DEFAULT 0)",
                "CREATE TABLE dst LIKE src",
                "INSERT INTO src VALUES (5, 'Zoë', '1999-12-31', '2024-01-31 13:45:00', '23:59:58', -12.5, NULL, X'0027005C', 5)"))
            using (CMyRec src = new CMyRec(db, "src"))
            using (CMyRec dst = new CMyRec(db, "dst"))
            {
                // src holds one row with ID 5 and REV_COUNT 5, and dst is an empty table with the
                // same layout.
                Assert.Equal(1, src.Select());
                dst.AppendStart();
                // The copy runs under the comma culture, so the decimal and the dates must not
                // pass through culture-dependent text.
                RecordSetDb.InGerman(() => dst.CopyRecord(src));
                dst.AppendEnd();

                // The new row gets ID 1 from dst's own counter, which the later modify on ID = 1
                // relies on. REV_COUNT is 1 rather than the source's 5.
                dst.SelectLastInsertedRecord();
                Assert.Equal("Zoë", dst.GetFieldText("NAME"));
                Assert.Equal("31.12.1999", dst.GetFieldValue("BORN"));
                Assert.Equal("31.01.2024 13:45:00", dst.GetFieldValue("SEEN"));
                Assert.Equal("23:59:58", dst.GetFieldValue("AT"));
                Assert.Equal(-12.5m, dst.GetFieldDecimal("AMOUNT"));
                Assert.True(dst.IsFieldNull("NOTE"));
                // The blob has a quote byte and a backslash byte next to zero bytes.
                Assert.Equal(new byte[] { 0, 0x27, 0, 0x5C }, dst.GetFieldBlob("DATA"));
                Assert.Equal(1, dst.GetFieldInt32("REV_COUNT"));

                // Copying onto an existing record.
                Assert.Equal(1, db.ExecuteQuery("UPDATE src SET NAME = 'Anna', BORN = '2000-02-29'"));
                Assert.Equal(1, src.Select());
                // Inside a modify, CopyRecord overwrites the fields of the existing row.
                dst.ModifyStart("ID = 1");
                dst.CopyRecord(src);
                dst.ModifyEnd();
                Assert.Equal(1, dst.Select());
                Assert.Equal("Anna", dst.GetFieldText("NAME"));
                Assert.Equal("29.02.2000", dst.GetFieldValue("BORN"));
            }
        }

        [Fact]
        public void WrongStatesThrow()
        {
            using (CMyServer server = TestServer.NewServer())
            using (CMyDatabase db = RecordSetDb.Make(server, "t3_write", RecordSetDb.People, RecordSetDb.PeopleRows))
            using (CMyRec rs = new CMyRec(db, "people"))
            {
                // With nothing started, ending, deleting, or starting a modify with an empty key
                // all throw.
                Assert.Throws<CMySQLException>(() => rs.AppendEnd());
                Assert.Throws<CMySQLException>(() => rs.ModifyEnd());
                Assert.Throws<CMySQLException>(() => rs.DeleteRec());
                Assert.Throws<CMySQLException>(() => rs.ModifyStart(new CMyKey()));

                // ModifyEnd with no field set throws and keeps the modify open for the fields.
                rs.ModifyStart("ID = 1");
                // An append cannot start while a modify is open.
                Assert.Throws<CMySQLException>(() => rs.AppendStart());
                Assert.Throws<CMySQLException>(() => rs.ModifyEnd());
                Assert.Equal(CMyRec.eModifyStates.ModifyStarted, rs.ModifyState);
                rs.SetFieldInt32("AGE", 41);
                rs.ModifyEnd();
                // Here GetMaxValue reads one value from one row.
                Assert.Equal(41, rs.GetMaxValue("SELECT AGE FROM people WHERE ID = 1"));

                rs.AppendStart();
                // Unknown field names throw at the setter, with messages starting
                // "ParameterInvalid".
                Assert.StartsWith("ParameterInvalid", Assert.Throws<CMySQLException>(() => rs.SetFieldInt32("NOPE", 1)).Message);
                Assert.StartsWith("ParameterInvalid", Assert.Throws<CMySQLException>(() => rs.SetFieldText("NOPE", "x")).Message);
                // With no field set, AppendEnd throws but leaves the append open, which is why the
                // setters below continue it.
                Assert.Throws<CMySQLException>(() => rs.AppendEnd());

                // A failed insert throws, ends the append and leaves the table as it was.
                rs.SetFieldInt32("ID", 1);
                rs.SetFieldText("NAME", "Doppel");
                Assert.Throws<CMySQLException>(() => rs.AppendEnd());
                Assert.Equal(CMyRec.eModifyStates.None, rs.ModifyState);
                Assert.Equal(4, rs.CountSQL());

                // The empty result leaves no row to copy from, so the CopyRecord below throws.
                Assert.Equal(0, rs.Select("ID > 99"));
                using (CMyRec other = new CMyRec(db, "people"))
                {
                    other.AppendStart();
                    Assert.Throws<CMySQLException>(() => other.CopyRecord(rs));
                }
            }
        }
    }

    /// <summary>
    /// Transactions and locks.
    /// </summary>
    public class RecordSetTransactionTests
    {
        /// <summary>
        /// Appends one row with only NAME set, as a complete append cycle.
        /// </summary>
        static void Append(CMyRec rs, string name)
        {
            rs.AppendStart();
            rs.SetFieldText("NAME", name);
            rs.AppendEnd();
        }

        [Fact]
        public void RollbackDropsAndCommitKeeps()
        {
            using (CMyServer server = TestServer.NewServer())
            using (CMyDatabase db = RecordSetDb.Make(server, "t3_trans",
                "CREATE TABLE acc (ID INT AUTO_INCREMENT PRIMARY KEY, NAME VARCHAR(40)) ENGINE=InnoDB"))
            using (CMyDatabase other = new CMyDatabase(server, "t3_trans"))
            using (CMyRec rs = new CMyRec(db, "acc"))
            using (CMyRec seen = new CMyRec(other, "acc"))
            {
                // rs works through db, and seen works through a separate connection to the same
                // database. Uncommitted rows therefore count in rs but not in seen.
                db.TransactionBegin();
                Append(rs, "weg");
                Assert.Equal(1, rs.CountSQL());
                Assert.Equal(0, seen.CountSQL());
                db.TransactionRollback();
                Assert.False(db.TransactionActive);
                Assert.Equal(0, rs.CountSQL());

                db.TransactionBegin();
                // Transactions do not nest, so a second begin while one is active throws.
                Assert.Throws<CMySQLException>(() => db.TransactionBegin());
                Append(rs, "bleibt");
                db.TransactionCommit();
                Assert.Equal(1, seen.CountSQL("NAME = 'bleibt'"));
                // After the commit nothing is active, so both rollback and commit throw; the
                // commit's message starts with "MemberNotValid".
                Assert.Throws<CMySQLException>(() => db.TransactionRollback());
                Assert.StartsWith("MemberNotValid", Assert.Throws<CMySQLException>(() => db.TransactionCommit()).Message);
                db.TransactionBegin(true);
                db.TransactionCommit();
                Assert.False(db.TransactionActive);

                // CTrans on an InnoDB record set is a transaction; disposing it unfinished rolls back.
                using (CMyDatabase.CTrans trans = new CMyDatabase.CTrans(rs, true))
                {
                    // Only the row committed earlier remains after the block, so seen counts 1.
                    Assert.True(trans.SupportTransactions);
                    Append(rs, "dispose");
                }
                Assert.Equal(1, seen.CountSQL());

                // The transaction that ChangeUser ends does not roll back a later one when finalized.
                BeginAndChangeUser(db);
                db.TransactionBegin();
                Append(rs, "neu");
                // The forced collection lets any finalizer left over from the transaction that
                // ChangeUser ended run while the new transaction is open. The commit must still
                // keep the row.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                db.TransactionCommit();
                Assert.Equal(1, seen.CountSQL("NAME = 'neu'"));

                // Closing while the connection of an open transaction is lost ends.
                db.TransactionBegin();
                // KILL with db's thread ID ends db's server session from the other connection.
                other.ExecuteQuery("KILL " + db.ThreadID);
                Assert.True(db.Close());
                Assert.False(db.TransactionActive);
            }
        }

        /// <summary>
        /// NoInlining keeps this call in its own frame, so nothing it created is still referenced
        /// from the caller when the caller forces a collection.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void BeginAndChangeUser(CMyDatabase db)
        {
            db.TransactionBegin();
            Assert.True(db.ChangeUser(db.Server.User, db.Server.Password));
        }

        [Fact]
        public void CTransLocksMyIsamTable()
        {
            using (CMyServer server = TestServer.NewServer())
            using (CMyDatabase db = RecordSetDb.Make(server, "t3_trans", RecordSetDb.People, RecordSetDb.PeopleRows,
                "CREATE TABLE other (ID INT) ENGINE=MyISAM"))
            using (CMyDatabase second = new CMyDatabase(server, "t3_trans"))
            using (CMyRec rs = new CMyRec(db, "people"))
            {
                // second is opened explicitly and given a one-second lock wait, so a blocked
                // statement fails quickly instead of hanging.
                Assert.True(second.Open());
                second.ExecuteQuery("SET SESSION lock_wait_timeout = 1");

                // On a MyISAM table CTrans falls back to a table lock, reported as Locking with
                // state LockCalled.
                using (CMyDatabase.CTrans trans = new CMyDatabase.CTrans(rs, true))
                {
                    Assert.Equal(CMyDatabase.CTrans.eTransType.Locking, trans.TransactionType);
                    Assert.Equal(CMyDatabase.CTrans.eTransState.LockCalled, trans.TransactionState);
                    Append(rs, "gesperrt");
                    // The locking connection may touch only the locked table; others must wait.
                    Assert.Throws<CMySQLException>(() => db.ExecuteQuery("SELECT * FROM other"));
                    Assert.Throws<CMySQLException>(() => second.ExecuteQuery("INSERT INTO people (NAME) VALUES ('x')"));
                    // Commit releases the lock, so second can then insert, and the count becomes 4
                    // seed rows plus 2.
                    Assert.True(trans.Commit());
                }
                Assert.Equal(1, second.ExecuteQuery("INSERT INTO people (NAME) VALUES ('frei')"));
                Assert.Equal(6, rs.CountSQL());

                // Disposing a lock that was not committed releases it as well.
                using (new CMyDatabase.CTrans(db, true, "people, other"))
                    Assert.Equal(0, db.ExecuteQuery("SELECT * FROM other"));
                // Within the one-second wait this insert succeeds, which shows that the lock on
                // other is gone.
                Assert.Equal(1, second.ExecuteQuery("INSERT INTO other VALUES (1)"));
            }
        }

        [Fact]
        public void DatabaseLockSeenFromSecondConnection()
        {
            using (CMyServer server = TestServer.NewServer())
            using (CMyDatabase db = TestServer.NewDatabase(server, "t3_trans"))
            using (CMyDatabase second = new CMyDatabase(server, "t3_trans"))
            {
                // The database lock is visible from every connection. While db holds it, second
                // cannot take it within one second and cannot release it.
                Assert.False(second.IsDatabaseLocked());
                Assert.True(db.LockDatabase());
                Assert.True(db.IsDatabaseLocked());
                Assert.True(second.IsDatabaseLocked());
                Assert.False(second.LockDatabase(1));
                Assert.False(second.UnLockDatabase());
                // Only the holder can unlock. Afterwards second can take the lock, and db's
                // attempt to lock with argument 0 throws while second holds it.
                Assert.True(db.UnLockDatabase());
                Assert.False(second.IsDatabaseLocked());
                Assert.True(second.LockDatabase(1));
                Assert.True(db.IsDatabaseLocked());
                Assert.Throws<CMySQLException>(() => db.LockDatabase(0));
                Assert.True(second.UnLockDatabase());
                Assert.False(db.IsDatabaseLocked());
            }
        }
    }
}
