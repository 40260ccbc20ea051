/*
 * Tests for CMyParser, which turns user search text into SQL WHERE clauses, and for the MyDB,
 * CDateTime and CTimer helpers. Most parser tests check the generated clause as text and then run
 * it against the small t6_search table through SearchTable.Ids, so each expectation is confirmed
 * by the rows the server returns. "###" stands in for the field wherever no field name is given,
 * and tests replace it before running the clause. The constructor's second argument picks the
 * keyword language, 0, 1 and 2 as the tests use them, and the third turns on begin mode. Several
 * helper tests need no server.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using CALROREX.Database.MySQL;
using CALROREX.Database.DBDefs;
using CALROREX.Standard.BasicFunc;
using CALROREX.Standard.CALROREXDateTime;
using Xunit;
using A = CALROREX.Database.MySQL.eFieldAttr;

namespace CALROREX.Database.Tests
{
    /// <summary>
    /// A small table in t6_search for running the parser's clauses on the server.
    /// </summary>
    static class SearchTable
    {
        /// <summary>
        /// Creates table t with eight rows chosen for edge cases: NULL and empty names, umlauts, a
        /// quote, an underscore, differently formatted phone numbers, and NULL dates. One test adds
        /// a ninth row. The caller disposes the returned database.
        /// </summary>
        public static CMyDatabase Open(CMyServer server)
        {
            CMyDatabase db = TestServer.NewDatabase(server, "t6_search");
            db.ExecuteQuery("CREATE TABLE t (ID INT PRIMARY KEY, NAME VARCHAR(40) NULL, ORT VARCHAR(40) NULL, " +
                            "N INT NULL, D DATE NULL, DT DATETIME NULL, TEL VARCHAR(20) NULL)");
            db.ExecuteQuery("INSERT INTO t VALUES " +
                "(1, 'Hans Meier', 'Bern', 1, '2020-02-01', '2020-02-01 12:30:00', '031/12')," +
                "(2, 'Meierhof', 'Basel', 5, '2020-02-10', '2020-02-10 08:00:00', '03112')," +
                "(3, 'Meier Fritz', 'Bern', 8, '2020-02-11', '2020-02-11 12:30:00', '031 123')," +
                "(4, 'O\"Neil', 'Zug', 10, '2020-03-15', '2020-03-15 23:59:59', '+41 31 12')," +
                "(5, NULL, 'Bern', 6, '2020-01-31', NULL, NULL)," +
                "(6, '', 'Chur', 12, '2020-03-16', NULL, '')," +
                "(7, 'Müller-Lüdenscheid', 'Zürich', 3, NULL, NULL, NULL)," +
                "(8, 'Mei_er', 'Bern', 20, NULL, NULL, NULL)");
            return db;
        }

        /// <summary>The IDs the WHERE clause selects, in order, e.g. "1,3"; "" for none.</summary>
        public static string Ids(CMyDatabase db, string where)
        {
            using (CMyRec rec = new CMyRec(db))
            {
                // GROUP_CONCAT without GROUP BY always yields exactly one row, even when nothing
                // matches, so the row count must be 1.
                Assert.Equal(1, rec.Select("SELECT GROUP_CONCAT(ID ORDER BY ID) AS IDS FROM t WHERE " + where, false));
                // When nothing matches, the concatenation is NULL and comes back as "", as the
                // tests expecting "" confirm.
                return rec.GetFieldText("IDS");
            }
        }
    }

    /// <summary>
    /// Search text to WHERE clause.
    /// </summary>
    public class SearchParserTests
    {
        [Fact]
        public void ParseMakesAClauseThatRunsOnTheServer()
        {
            using (CMyServer server = TestServer.NewServer())
            using (CMyDatabase db = SearchTable.Open(server))
            {
                // The default parser wraps a word in word-boundary markers inside a REGEXP.
                string where = new CMyParser().Parse("Meier", "NAME");
                Assert.Equal("(NAME REGEXP '[[:<:]]Meier[[:>:]]')", where);
                // The word-boundary markers hold on MariaDB's PCRE: Meierhof is no match.
                Assert.Equal("1,3", SearchTable.Ids(db, where));
            }
        }

        [Fact]
        public void WordsJoinWithAndOrNotInThreeLanguages()
        {
            // de uses language 0, fr language 1 and it language 2. Each understands its own
            // keywords, and the English ones also work with de.
            CMyParser de = new CMyParser(), fr = new CMyParser(null, 1, false, true), it = new CMyParser(null, 2, false, true);
            using (CMyServer server = TestServer.NewServer())
            using (CMyDatabase db = SearchTable.Open(server))
            {
                // Words separated by spaces are joined with AND. Only row 1 holds both words.
                string and = de.Parse("Meier Hans", "NAME");
                Assert.Equal("((NAME REGEXP '[[:<:]]Meier[[:>:]]') AND (NAME REGEXP '[[:<:]]Hans[[:>:]]'))", and);
                Assert.Equal("1", SearchTable.Ids(db, and));
                string or = de.Parse("Meier OR Neil", "NAME");
                Assert.Equal("((NAME REGEXP '[[:<:]]Meier[[:>:]]') OR (NAME REGEXP '[[:<:]]Neil[[:>:]]'))", or);
                // The double quote in row 4's name is not a word character, so the second word
                // matches as a whole word there.
                Assert.Equal("1,3,4", SearchTable.Ids(db, or));
                string not = de.Parse("Meier NOT Hans", "NAME");
                Assert.Equal("((NAME REGEXP '[[:<:]]Meier[[:>:]]') AND NOT (NAME REGEXP '[[:<:]]Hans[[:>:]]'))", not);
                Assert.Equal("3", SearchTable.Ids(db, not));
                // A leading "!" negates. Row 5 is missing because NOT applied to a NULL comparison
                // is NULL, while row 6's empty name is included.
                Assert.Equal("2,4,6,7,8", SearchTable.Ids(db, de.Parse("! Meier", "NAME")));

                // EMPTY and its words find NULL and ''.
                string empty = de.Parse("LEER", "NAME");
                Assert.Equal("((NAME IS NULL) OR (NAME = ''))", empty);
                Assert.Equal("5,6", SearchTable.Ids(db, empty));

                // Each language's words give the same clause as the English ones.
                foreach (var (parser, text, clause) in new[] {
                    (de, "Meier UND Hans", and), (fr, "Meier ET Hans", and), (it, "Meier E Hans", and),
                    (de, "Meier ODER Neil", or), (fr, "Meier OU Neil", or), (it, "Meier OPPURE Neil", or),
                    (de, "Meier OHNE Hans", not), (fr, "Meier SANS Hans", not), (it, "Meier NON Hans", not),
                    (it, "Meier SENZA Hans", not), (fr, "Meier ne pas Hans", not), (de, "EMPTY", empty), (fr, "VIDE", empty), (it, "vuoto", empty) })
                    Assert.Equal(clause, parser.Parse(text, "NAME"));
                // Another language's word is text; so is an operator at the end.
                Assert.Contains("AND (NAME REGEXP '[[:<:]]OU[[:>:]]') AND", it.Parse("Meier OU Hans", "NAME"));
                // A trailing operator has nothing to join, so it is searched as an ordinary word.
                Assert.Equal("((NAME REGEXP '[[:<:]]Meier[[:>:]]') AND (NAME REGEXP '[[:<:]]OR[[:>:]]'))", de.Parse("Meier OR", "NAME"));
                // EMPTY combines with other terms like any word: rows 5 and 6 plus row 4.
                Assert.Equal("4,5,6", SearchTable.Ids(db, de.Parse("LEER ODER Neil", "NAME")));
            }
        }

        [Fact]
        public void PhrasesJokersAndPrefixes()
        {
            // Escaping without a database works before any connection was made.
            CMyParser p = new CMyParser();
            // The phrase is parsed before any server exists, so escaping needs no connection.
            string phrase = p.Parse("\"Meier Fritz\"", "NAME");
            using (CMyServer server = TestServer.NewServer())
            using (CMyDatabase db = SearchTable.Open(server))
            {
                // Inside a phrase each word keeps its boundaries. The space becomes \\ in the SQL
                // literal, which the regex reads as an escaped space.
                Assert.Equal("(NAME REGEXP '[[:<:]]Meier[[:>:]]\\\\ [[:<:]]Fritz[[:>:]]')", phrase);
                Assert.Equal("3", SearchTable.Ids(db, phrase));
                // A doubled quote inside a phrase is one quote; '*' inside quotes stays a character.
                string quote = p.Parse("\"O\"\"Neil\"", "NAME");
                Assert.Equal("(NAME REGEXP '[[:<:]]O[[:>:]]\\\\\\\"[[:<:]]Neil[[:>:]]')", quote);
                Assert.Equal("4", SearchTable.Ids(db, quote));
                // Because '*' inside quotes is a plain character, no name matches.
                Assert.Equal("", SearchTable.Ids(db, p.Parse("\"Mei*\"", "NAME")));

                // * and % let a word run on inside a word.
                Assert.Equal("(NAME REGEXP '[[:<:]]Mei.*[[:>:]]')", p.Parse("Mei*", "NAME"));
                // A leading and trailing % drop the boundaries, so the part matches inside longer
                // words: rows 1, 2 and 3.
                Assert.Equal("1,2,3", SearchTable.Ids(db, p.Parse("%eier%", "NAME")));
                // Without jokers the whole word is needed, and no name has "eier" as a separate
                // word.
                Assert.Equal("", SearchTable.Ids(db, p.Parse("eier", "NAME")));

                // ^ is a LIKE pattern with the jokers as wildcards, ~ compares by sound.
                Assert.Equal("(NAME LIKE 'Meier%')", p.Parse("^Meier*", "NAME"));
                // 'Meier%' matches names that begin with it: rows 2 and 3, but not row 1, where
                // the word comes second.
                Assert.Equal("2,3", SearchTable.Ids(db, p.Parse("^Meier*", "NAME")));
                // The sound comparison finds row 2 from a differently spelt word.
                Assert.Equal("2", SearchTable.Ids(db, p.Parse("~Mayerhof", "NAME")));

                // Without automatic jokers a word must equal the field.
                CMyParser exact = new CMyParser(false);
                // Equality follows the server's collation, so case does not matter.
                Assert.Equal("2", SearchTable.Ids(db, exact.Parse("meierhof", "NAME")));
                // Even without automatic jokers, an explicit * still gives a pattern match.
                Assert.Equal("1,2,3", SearchTable.Ids(db, exact.Parse("Meier*", "NAME")));
                // = compares the text itself: _ is no joker there, and a backslash is escaped once.
                Assert.Equal("8", SearchTable.Ids(db, exact.Parse("Mei_er", "NAME")));
                // The C# text puts a\\b into SQL, which stores a single backslash: a\b.
                db.ExecuteQuery("INSERT INTO t (ID, NAME) VALUES (9, 'a\\\\b')");
                // The search text a\b, with one backslash, must find that row.
                Assert.Equal("9", SearchTable.Ids(db, exact.Parse("a\\b", "NAME")));
            }
        }

        [Fact]
        public void BeginModeRangesFieldsAndTheCommaSplit()
        {
            // This parser is in begin mode: a word becomes a LIKE prefix rather than a REGEXP
            // word.
            CMyParser p = new CMyParser(null, 0, true, true);
            using (CMyServer server = TestServer.NewServer())
            using (CMyDatabase db = SearchTable.Open(server))
            {
                // Begin mode: the words form one begins-with phrase; keywords still split it.
                Assert.Equal("(NAME LIKE 'Meier Fritz%')", p.Parse("Meier Fritz", "NAME"));
                // A keyword still splits begin mode into separate prefixes.
                Assert.Equal("((NAME LIKE 'Meier%') OR (NAME LIKE 'Hans%'))", p.Parse("Meier ODER Hans", "NAME"));
                // 'Hans%' gives row 1 and 'Meier%' gives rows 2 and 3.
                Assert.Equal("1,2,3", SearchTable.Ids(db, p.Parse("Meier ODER Hans", "NAME")));
                Assert.Equal("5,6", SearchTable.Ids(db, p.Parse("LEER", "NAME")));

                // "from-to" on a text field compares the field's start.
                string range = p.Parse("A-M", "NAME");
                Assert.Equal("((SUBSTR(NAME,1,1) BETWEEN 'A' AND 'M'))", range);
                // First letters between A and M give rows 1, 2, 3, 7 and 8. Row 4 starts with O,
                // and the NULL and empty names fail the comparison.
                Assert.Equal("1,2,3,7,8", SearchTable.Ids(db, range));
                string rangeAnd = p.Parse("A-M Meier", "NAME");
                Assert.Equal("((SUBSTR(NAME,1,1) BETWEEN 'A' AND 'M') AND (NAME LIKE 'Meier%'))", rangeAnd);
                // The range ANDs with the prefix, leaving rows 2 and 3.
                Assert.Equal("2,3", SearchTable.Ids(db, rangeAnd));
                // Parsing does not reset begin mode.
                Assert.True(p.BeginMode);

                // Several fields: each gets the clause, joined with OR.
                string fields = new CMyParser().Parse("Bern", "NAME, ORT");
                Assert.Equal("((NAME REGEXP '[[:<:]]Bern[[:>:]]') OR (ORT REGEXP '[[:<:]]Bern[[:>:]]'))", fields);
                // Row 5 matches through ORT only. Its NULL NAME does not stop the OR.
                Assert.Equal("1,3,5,8", SearchTable.Ids(db, fields));
                // Without any field name, the "###" placeholder takes the field's place.
                Assert.Equal("(### REGEXP '[[:<:]]meier[[:>:]]')", new CMyParser().Parse("meier", ""));

                // CreateWhereClause: text before the first comma for the first fields, after it for the second.
                CMyParser c = new CMyParser();
                string both = c.CreateWhereClause("Meier, Bern", false, "NAME", true, "ORT");
                // Each boolean sets the mode for its own group. The first group stays a REGEXP
                // word, and the second, in begin mode, becomes a LIKE prefix. The two groups are
                // joined with AND.
                Assert.Equal("((NAME REGEXP '[[:<:]]Meier[[:>:]]') AND (ORT LIKE 'Bern%'))", both);
                Assert.Equal("1,3", SearchTable.Ids(db, both));
                Assert.True(c.BeginMode);
                // Nothing before the comma adds no NAME condition, so only ORT starting with Z
                // counts: rows 4 and 7.
                Assert.Equal("4,7", SearchTable.Ids(db, c.CreateWhereClause(",Z", false, "NAME", true, "ORT")));
                // In begin mode NAME must start with the first part, giving rows 2 and 3. The
                // second part must begin ORT or NAME with B, which rows 2 and 3 also meet.
                Assert.Equal("2,3", SearchTable.Ids(db, c.CreateWhereClause("Meier, B", true, "NAME", true, "ORT, NAME")));
            }
        }

        [Fact]
        public void NumericAndDateRanges()
        {
            CMyParser p = new CMyParser();
            using (CMyServer server = TestServer.NewServer())
            using (CMyDatabase db = SearchTable.Open(server))
            {
                // Ranges and single numbers may be mixed with commas. Spaces after commas and
                // decimal numbers are allowed.
                Assert.True(CMyParser.IsNumericRange("1-5, 8,10"));
                Assert.True(CMyParser.IsNumericRange("1.5-2"));
                // Rejected: empty or blank text, a chained range, a trailing comma, a leading
                // minus, a tab and letters.
                foreach (string bad in new[] { "", " ", "1-2-3", "1,", "-5", "1\t2", "a" })
                    Assert.False(CMyParser.IsNumericRange(bad), bad);
                // Ranges become BETWEEN, and all single numbers are collected into one IN list.
                // Spaces around the dash are allowed.
                Assert.Equal("((### BETWEEN 1 AND 5) OR (### IN (8,10)))", CMyParser.MakeNumericRangeClause("1 - 5,8,10"));
                // With the flag, values are quoted and each single value gets its own equality
                // instead of IN.
                Assert.Equal("((### BETWEEN '1' AND '5') OR (### = '8'))", CMyParser.MakeNumericRangeClause("1-5,8", true));
                // An open-ended range gives an empty clause.
                Assert.Equal("", CMyParser.MakeNumericRangeClause("1-"));

                // For a numeric field type, the range syntax uses the field name.
                string num = p.Parse("1-5,8,10", "N", eSQLType.Int32);
                Assert.Equal("((N BETWEEN 1 AND 5) OR (N IN (8,10)))", num);
                // N from 1 to 5 selects rows 1, 2 and 7, and 8 and 10 add rows 3 and 4.
                Assert.Equal("1,2,3,4,7", SearchTable.Ids(db, num));
                Assert.Equal("8", SearchTable.Ids(db, p.ParseField("20", "N", eSQLType.Int64)));
                // With a keyword the text is no longer a range, so each term becomes a quoted
                // equality.
                Assert.Equal("((N = '5') OR (N = '20'))", p.Parse("5 OR 20", "N", eSQLType.Int32));

                Assert.True(CMyParser.IsDateRange("01.02.2020-10.02.2020,15.03.20"));
                // One-digit day and month and a two-digit year are accepted. 29.02.2020 is valid
                // because 2020 is a leap year.
                Assert.True(CMyParser.IsDateRange("1.2.20, 29.02.2020"));
                // Rejected: impossible days, 29 February in a non-leap year, month 13, a
                // three-digit day, a five-digit year, an open range and empty text.
                foreach (string bad in new[] { "31.02.2020", "29.02.2021", "01.13.2020", "001.02.2020", "01.02.20201", "1.2.2020-", "" })
                    Assert.False(CMyParser.IsDateRange(bad), bad);
                string dates = CMyParser.MakeDateRangeClause("01.02.2020-10.02.2020,15.03.20");
                // The two-digit year 20 becomes 2020. Dates are written as YYYY-MM-DD and compared
                // through DATE().
                Assert.Equal("((DATE(###) BETWEEN '2020-02-01' AND '2020-02-10') OR (DATE(###) IN ('2020-03-15')))", dates);
                // D from 1 to 10 February gives rows 1 and 2, and 15 March gives row 4.
                Assert.Equal("1,2,4", SearchTable.Ids(db, dates.Replace("###", "D")));
                Assert.Equal("", CMyParser.MakeDateRangeClause("31.02.2020"));

                // Parse on date columns: one date, "from - to", date and time parts of a DATETIME.
                Assert.Equal("(DATE(D) = '2020-02-10')", p.Parse("10.02.20", "D", eSQLType.Date));
                string from_to = p.Parse("01.02.2020 - 10.02.2020", "D", eSQLType.Date);
                Assert.Equal("(DATE(D) BETWEEN '2020-02-01' AND '2020-02-10')", from_to);
                Assert.Equal("1,2", SearchTable.Ids(db, from_to));
                Assert.Equal("1,2", SearchTable.Ids(db, p.Parse("01.02.2020-10.02.2020", "D", eSQLType.Date)));
                // On a DATETIME, DATE() keeps whole days, so both 10 and 11 February count
                // whatever the time: rows 2 and 3.
                Assert.Equal("2,3", SearchTable.Ids(db, p.Parse("10.02.2020-11.02.2020", "DT", eSQLType.DateTime)));
                // The default parser is not in begin mode, and date parsing does not turn it on.
                Assert.False(p.BeginMode);
                // A time alone compares the time part, and the seconds are filled in as 00.
                Assert.Equal("(TIME(DT) = '12:30:00')", p.Parse("12:30", "DT", eSQLType.DateTime));
                Assert.Equal("1,3", SearchTable.Ids(db, p.Parse("12:30", "DT", eSQLType.DateTime)));
                Assert.Equal("2,3", SearchTable.Ids(db, p.Parse("10.02.2020 - 11.02.2020", "DT", eSQLType.DateTime)));
                // An invalid date stays text and selects nothing.
                Assert.Equal("(DATE(D) = '31.02.2020')", p.Parse("31.02.2020", "D", eSQLType.Date));
                Assert.Equal("", SearchTable.Ids(db, p.Parse("31.02.2020", "D", eSQLType.Date)));
            }
        }

        [Fact]
        public void PhoneSearchStrings()
        {
            // Each digit may be preceded by any run of non-digits, so spaces, slashes and dashes
            // between digits do not matter.
            const string digits = "[^[:digit:]]*0[^[:digit:]]*3[^[:digit:]]*1[^[:digit:]]*1[^[:digit:]]*2";
            // Without the begin flag the pattern has no anchors and may match anywhere in the
            // number.
            Assert.Equal("(### REGEXP '" + digits + "')", CMyParser.MakePhoneDigitsSearchString("031 12"));
            // With the flag the pattern is anchored at both ends. Surrounding spaces and the dash
            // are dropped.
            Assert.Equal("(### REGEXP '^" + digits + "[^[:digit:]]*$')", CMyParser.MakePhoneDigitsSearchString(" 031-12 ", true));
            // A leading % drops the start anchor.
            Assert.Equal("(### REGEXP '" + digits + "[^[:digit:]]*$')", CMyParser.MakePhoneDigitsSearchString("%03112", true));
            // A trailing * drops the end anchor.
            Assert.Equal("(### REGEXP '^" + digits + "')", CMyParser.MakePhoneDigitsSearchString("03112*", true));
            // Text with no digits, or with a letter among the digits, gives no pattern.
            foreach (string bad in new[] { "Bern", "0A1", "%", "", "*" })
                Assert.Equal("", CMyParser.MakePhoneDigitsSearchString(bad, true));
            // A separate word after the digits is accepted, but a letter inside the digit group is
            // not.
            Assert.True(CMyParser.IsPhoneSearchString("031 Bern"));
            Assert.False(CMyParser.IsPhoneSearchString("0A1"));

            using (CMyServer server = TestServer.NewServer())
            using (CMyDatabase db = SearchTable.Open(server))
            {
                // Each call replaces the placeholder with TEL and runs the clause on the test
                // table.
                string Tel(string text, bool begin) => SearchTable.Ids(db, CMyParser.MakePhoneDigitsSearchString(text, begin).Replace("###", "TEL"));
                // Unanchored, row 3's "031 123" also contains the digit sequence, while row 4's
                // digits start with 41.
                Assert.Equal("1,2,3", Tel("031 12", false));
                // Anchoring drops row 3 because of its trailing 3.
                Assert.Equal("1,2", Tel("031 12", true));
                Assert.Equal("1,2,3", Tel("03112*", true));
                // A leading * leaves only the end anchor, so row 4, which ends in ...3112, matches
                // too.
                Assert.Equal("1,2,4", Tel("*3112", true));
            }
        }

        [Fact]
        public void CharacterClassesAndEscapingWithADatabase()
        {
            using (CMyServer server = TestServer.NewServer())
            using (CMyDatabase db = SearchTable.Open(server))
            {
                // Answered locally (letters, digits, umlauts) or by the server.
                Assert.True(db.IsInCharacterClass(eCharacterClass.alnum, 'Ä'));
                Assert.True(db.IsInCharacterClass(eCharacterClass.alnum, 'ß'));
                Assert.False(db.IsInCharacterClass(eCharacterClass.alnum, '-'));
                Assert.True(db.IsInCharacterClass(eCharacterClass.digit, '7'));
                Assert.True(db.IsInCharacterClass(eCharacterClass.punct, '\''));
                Assert.True(db.IsInCharacterClass(eCharacterClass.upper, 'Z'));
                Assert.False(db.IsInCharacterClass(eCharacterClass.alpha, '5'));
                // The en dash does not count as alphanumeric.
                Assert.False(db.IsInCharacterClass(eCharacterClass.alnum, '\u2013'));
                // ClassCount is answered false instead of throwing.
                Assert.False(db.IsInCharacterClass(eCharacterClass.ClassCount, 'a'));
                // The database object was never opened, and the call throws even for a plain
                // letter.
                using (CMyDatabase closed = new CMyDatabase(server, "t6_search"))
                    Assert.Throws<CMySQLException>(() => closed.IsInCharacterClass(eCharacterClass.alpha, 'a'));

                // Single quote, double quote, backslash, newline and NUL each get a backslash
                // escape.
                Assert.Equal("O\\'Neil \\\"x\\\" a\\\\b\\n\\0", db.MakeRealEscapeString("O'Neil \"x\" a\\b\n\0"));
                // Non-ASCII text passes through unchanged.
                Assert.Equal("Müller €", db.MakeRealEscapeString("Müller €"));
                // The byte overload maps each byte to one character, so 0x80 comes back as U+0080
                // between the escaped quote and NUL.
                Assert.Equal("\\'\u0080\\0", db.MakeRealEscapeString(new byte[] { 0x27, 0x80, 0x00 }));

                // The parser with a database: other characters split words and are escaped.
                CMyParser p = new CMyParser(db, 0, false, true);
                string split = p.Parse("Müller-Lüdenscheid", "NAME");
                // With a database, characters outside the word classes split words. The dash is
                // written as an escaped \- between the two bounded words, and only row 7 matches.
                Assert.Equal("(NAME REGEXP '[[:<:]]Müller[[:>:]]\\\\-[[:<:]]Lüdenscheid[[:>:]]')", split);
                Assert.Equal("7", SearchTable.Ids(db, split));
                // The underscore counts as part of the word, so the search finds row 8, ignoring
                // case, and nothing else.
                Assert.Equal("8", SearchTable.Ids(db, p.Parse("mei_er", "NAME")));
                Assert.Equal("4", SearchTable.Ids(db, p.Parse("\"O\"\"Neil\"", "NAME")));
            }
        }
    }

    /// <summary>
    /// MyDB's helpers, CDateTime and CTimer.
    /// </summary>
    public class SearchHelperTests
    {
        [Fact]
        public void HelpersMakeTextSafeAndNamesWhole()
        {
            Assert.Equal("O\\'Neil", MyDB.CheckMySQLString("O'Neil", false));
            Guid g = Guid.NewGuid();
            // A GUID survives the round trip through its text form.
            Assert.Equal(g, MyDB.GUIDFromText(MyDB.TextFromGUID(g)));
            Assert.Equal("shop", MyDB.StripFullDatabaseName(MyDB.MakeFullDatabaseName("shop", "/cfg")));

            // CMyDatabase.ReplaceNumber reads the number with a decimal point under any culture.
            using (NumberText db = new NumberText())
                RecordSetDb.InGerman(() =>
                {
                    string text = "a 12.5 b 7";
                    // With index 0 the 12.5 is read and replaced by the given text, while the
                    // later 7 stays.
                    Assert.Equal(12.5, db.Replace(ref text, 0, "x"));
                    Assert.Equal("a x b 7", text);
                });
        }

        /// <summary>
        /// Exposes the protected ReplaceNumber. It is built with a null server and never connects.
        /// </summary>
        class NumberText : CMyDatabase
        {
            public NumberText() : base(null) { }
            public double Replace(ref string text, int index, string replaceText) { return ReplaceNumber(ref text, index, replaceText); }
        }

        [Fact]
        public void CheckMySQLStringAndSearchJokers()
        {
            // Without the LIKE flag, backslash and both quote kinds are escaped, and _ and % stay
            // as they are.
            Assert.Equal("a\\\\b \\'c\\' \\\"d\\\" e_f%", MyDB.CheckMySQLString("a\\b 'c' \"d\" e_f%", false));
            // With the LIKE flag, _ and % are escaped too, and the backslash is escaped twice so
            // that LIKE still sees a literal backslash.
            Assert.Equal("a\\\\\\\\b \\'c\\' \\\"d\\\" e\\_f\\%", MyDB.CheckMySQLString("a\\b 'c' \"d\" e_f%", true));
            using (CMyServer server = TestServer.NewServer())
            using (CMyDatabase db = SearchTable.Open(server))
            {
                // As the server reads them: plain text back unchanged, LIKE text as a literal pattern.
                string text = "a\\b 'c' \"d\" e_f%";
                using (CMyRec rec = new CMyRec(db))
                {
                    // T reads the plain literal back. L1 tests the text against its own
                    // LIKE-escaped pattern and must be 1. L2 puts X and Y where _ and % were and
                    // must be 0, which proves they are not wildcards.
                    rec.Select("SELECT '" + MyDB.CheckMySQLString(text, false) + "' AS T, '" + MyDB.CheckMySQLString(text, false) +
                               "' LIKE '" + MyDB.CheckMySQLString(text, true) + "' AS L1, 'a\\\\b ''c'' \"d\" eXfY' LIKE '" +
                               MyDB.CheckMySQLString(text, true) + "' AS L2", false);
                    Assert.Equal(text, rec.GetFieldText("T"));
                    Assert.Equal(1, rec.GetFieldInt32("L1"));
                    Assert.Equal(0, rec.GetFieldInt32("L2"));
                }
            }

            // A joker counts only at the start or end of the text. One in the middle, or null,
            // gives false.
            Assert.True(MyDB.HasSearchJoker("*ab"));
            Assert.True(MyDB.HasSearchJoker("ab%"));
            Assert.False(MyDB.HasSearchJoker("a*b"));
            Assert.False(MyDB.HasSearchJoker(null));
            // The star runs at the ends of "*ab**" each become one %. From "**ab" the result is
            // "%*ab", inner stars stay, and null gives "".
            Assert.Equal("%ab%", MyDB.ReplaceSearchJoker("*ab**"));
            Assert.Equal("%*ab", MyDB.ReplaceSearchJoker("**ab"));
            Assert.Equal("a*b", MyDB.ReplaceSearchJoker("a*b"));
            Assert.Equal("", MyDB.ReplaceSearchJoker(null));
        }

        [Fact]
        public void GuidTextAndFullDatabaseNames()
        {
            Guid g = Guid.NewGuid();
            string text = MyDB.TextFromGUID(g);
            // The text form is the hyphenated GUID in braces.
            Assert.Equal("{" + g.ToString("D") + "}", text);
            // The GUID is found after leading text and accepted in the N and B formats.
            Assert.Equal(g, MyDB.GUIDFromText("guid " + g.ToString("N")));
            Assert.Equal(g, MyDB.GUIDFromText("uuid" + g.ToString("B")));
            // Null, empty, non-hex text and 33 hex digits all give Guid.Empty.
            foreach (string bad in new[] { null, "", "xyz", new string('z', 32), g.ToString("N") + "0" })
                Assert.Equal(Guid.Empty, MyDB.GUIDFromText(bad));

            // Using the platform separator keeps the expected paths right on any OS.
            char c = System.IO.Path.DirectorySeparatorChar;
            string dir = c + "cfg";
            // The name is trimmed. A folder ending in a separator gets Server.ini appended, and
            // the two parts are joined with "::".
            string full = MyDB.MakeFullDatabaseName(" shop ", dir + c);
            Assert.Equal(dir + c + "Server.ini::shop", full);
            Assert.Equal("shop", MyDB.StripFullDatabaseName(full));
            Assert.Equal(dir + c + "Server.ini", MyDB.StripFullDatabaseName(full, MyDB.eDBNamePart.ServerIni));
            // A folder argument that already names an ini file is kept as given.
            Assert.Equal(dir + c + "Other.INI::shop", MyDB.MakeFullDatabaseName("shop", dir + c + "Other.INI"));
            // Asking for the ServerIni part of a bare folder before "::" adds Server.ini.
            Assert.Equal(dir + c + "Server.ini", MyDB.StripFullDatabaseName(dir + c + "::shop", MyDB.eDBNamePart.ServerIni));
            // A blank folder leaves the bare name.
            Assert.Equal("shop", MyDB.MakeFullDatabaseName("shop", "  "));
            Assert.Equal("shop", MyDB.StripFullDatabaseName(" shop "));
            // Without "::" there is no ServerIni part, so the result is "".
            Assert.Equal("", MyDB.StripFullDatabaseName("shop", MyDB.eDBNamePart.ServerIni));
        }

        [Fact]
        public void ParseFieldInfosReadsTheServersColumns()
        {
            var fields = new Dictionary<string, MYSQL_FIELD>();
            using (CMyServer server = TestServer.NewServer())
            using (CMyDatabase db = TestServer.NewDatabase(server, "t6_helper"))
            {
                db.ExecuteQuery("CREATE TABLE k (ID INT AUTO_INCREMENT PRIMARY KEY, NAME VARCHAR(40) NOT NULL, CODE CHAR(3) NULL UNIQUE, " +
                                "BETRAG DECIMAL(10,2), ANZ TINYINT UNSIGNED, D DATE, DT DATETIME, MEMO TEXT, " +
                                "BIN LONGBLOB, IDX INT, KEY(IDX))");
                using (CMyRec rec = new CMyRec(db))
                {
                    // SHOW COLUMNS returns one row per column, 10 here. The record set is placed
                    // on the first row, so the do-while reads before moving on.
                    Assert.Equal(10, rec.Select("SHOW COLUMNS FROM k", false));
                    do
                    {
                        // ParseFieldInfos builds a MYSQL_FIELD from the five text columns.
                        MYSQL_FIELD f = MyDB.ParseFieldInfos(rec.GetFieldText("Field"), rec.GetFieldText("Type"),
                            rec.GetFieldText("Null"), rec.GetFieldText("Key"), rec.GetFieldText("Extra"));
                        fields[f.Name] = f;
                    } while (rec.MoveNext());
                }
            }
            void Check(string name, eSQLType type, uint size, eFieldAttr flags)
            {
                Assert.Equal(type, fields[name].Type);
                Assert.Equal(size, fields[name].Size);
                Assert.Equal(flags, fields[name].Flags);
            }
            // An auto-increment primary key carries the not-null, primary, part-key,
            // auto-increment and numeric flags.
            Check("ID", eSQLType.Int32, 11, A.NOT_NULL_FLAG | A.PRI_KEY_FLAG | A.PART_KEY_FLAG | A.AUTO_INCREMENT_FLAG | A.NUM_FLAG);
            Check("NAME", eSQLType.String, 40, A.NOT_NULL_FLAG);
            // UNIQUE gives the unique and part-key flags. The NULL column lacks NOT_NULL.
            Check("CODE", eSQLType.String, 3, A.UNIQUE_KEY_FLAG | A.PART_KEY_FLAG);
            Check("BETRAG", eSQLType.Currency, 10, A.NUM_FLAG);
            // TINYINT UNSIGNED maps to Byte with size 3.
            Check("ANZ", eSQLType.Byte, 3, A.NUM_FLAG);
            // DATE and DATETIME carry the binary flag.
            Check("D", eSQLType.Date, 10, A.BINARY_FLAG);
            Check("DT", eSQLType.DateTime, 19, A.BINARY_FLAG);
            Check("MEMO", eSQLType.Memo, 65535, A.BLOB_FLAG);
            // LONGBLOB reports 4294967295, the largest uint value, with the blob and binary flags.
            Check("BIN", eSQLType.Blob, 4294967295, A.BLOB_FLAG | A.BINARY_FLAG);
            // An ordinary index gives the multiple-key and part-key flags.
            Check("IDX", eSQLType.Int32, 11, A.MULTIPLE_KEY_FLAG | A.PART_KEY_FLAG | A.NUM_FLAG);

            // Default sizes, upper-case types, and what gives the empty field.
            Assert.Equal(255u, MyDB.ParseFieldInfos("V", "VARCHAR", "", "", "").Size);
            // An unrecognised type gives Unknown.
            Assert.Equal(eSQLType.Unknown, MyDB.ParseFieldInfos("G", "geometry", "YES", "", "").Type);
            // An empty column name gives an empty MYSQL_FIELD, with no name and size 0, even
            // though the type is valid.
            MYSQL_FIELD none = MyDB.ParseFieldInfos("", "int(11)", "", "", "");
            Assert.Null(none.Name);
            Assert.Equal(0u, none.Size);
        }

        [Fact]
        public void CDateTimeParsesAndFormats()
        {
            CDateTime d;
            // Surrounding spaces are trimmed, and one-digit day, month and hour are accepted.
            Assert.True(CDateTime.TryParse(" 1.2.2024 8:05:09 ", out d));
            Assert.True(d.Valid && d.HasDate && d.HasTime && !d.DateOnly);
            var expected = new Dictionary<eDateFormats, string> {
                { eDateFormats.DD_MM_YY, "01.02.24" }, { eDateFormats.DD_MM_YYYY, "01.02.2024" },
                { eDateFormats.DD_MM_YY_HH_MM, "01.02.24 08:05" }, { eDateFormats.DD_MM_YY_HH_MM_SS, "01.02.24 08:05:09" },
                { eDateFormats.DD_MM_YYYY_HH_MM, "01.02.2024 08:05" }, { eDateFormats.DD_MM_YYYY_HH_MM_SS, "01.02.2024 08:05:09" },
                { eDateFormats.YYYYMMDD, "20240201" }, { eDateFormats.MYSQL_DATE, "'2024-02-01'" },
                { eDateFormats.MYSQL_TIME, "'08:05:09'" }, { eDateFormats.MYSQL_DATETIME, "'2024-02-01 08:05:09'" },
                { eDateFormats.YYYY_MM_DD_HH_MM_SS, "2024-02-01 08:05:09" }, { eDateFormats.HH_MM_SS, "08:05:09" },
                { eDateFormats.YYYY_MM_DD, "2024-02-01" }, { eDateFormats.HH_MM, "08:05" } };
            // Checks that the table below covers every eDateFormats value.
            Assert.Equal(expected.Count, Enum.GetValues(typeof(eDateFormats)).Length);
            foreach (var e in expected)
            {
                Assert.Equal(e.Value, d.ToString(e.Key));
                // A default CDateTime formats as "" in every format.
                Assert.Equal("", new CDateTime().ToString(e.Key));
            }
            Assert.Equal("01.02.2024 08:05:09", d.ToString());

            // A date alone reads 24 as 2024 and has no time part.
            Assert.True(CDateTime.TryParse("31.01.24", out d));
            Assert.True(d.DateOnly && !d.HasTime);
            Assert.Equal("31.01.2024", d.ToString());
            Assert.True(CDateTime.TryParse("2024-01-31 13:45:00", out d));
            Assert.Equal("'2024-01-31 13:45:00'", d.ToString(eDateFormats.MYSQL_DATETIME));
            // A time alone gets seconds 00 and no date.
            Assert.True(CDateTime.TryParse("13:45", out d));
            Assert.True(d.HasTime && !d.HasDate);
            Assert.Equal("13:45:00", d.ToString());
            // Each failure leaves the out value invalid, and it formats as "".
            foreach (string bad in new[] { "31.02.2020", "1.13.2020", "24:00", "12:60", "2024-1-31", "1.2.2024 25:00", "abc", "", null })
            {
                Assert.False(CDateTime.TryParse(bad, out d), bad);
                Assert.False(d.Valid);
                Assert.Equal("", d.ToString());
            }
        }

        [Fact]
        public void CTimerMeasuresSplitsAndRestarts()
        {
            CTimer timer = new CTimer();
            // The timer counts milliseconds. The lower bound of 50 after sleeping 60 allows for
            // scheduler slack.
            Thread.Sleep(60);
            int split = timer.Split();
            Assert.InRange(split, 50, 10000);
            Thread.Sleep(60);
            // Stop returns the total since start, including the time before the split.
            int stop = timer.Stop();
            Assert.InRange(stop, split + 50, 10000);
            Thread.Sleep(30);
            // A stopped timer does not move on.
            Assert.Equal(stop, timer.Stop());

            // ToString resumes the stopped timer; Start begins again from zero.
            Assert.Matches(new Regex(@"^\d+[.,]\d\d sec$"), timer.ToString());
            Thread.Sleep(60);
            // Since ToString resumed the timer, the next Stop includes the further sleep.
            Assert.InRange(timer.Stop(), stop + 50, 10000);
            timer.Start();
            // Start begins again from zero, so an immediate Stop is close to 0.
            Assert.InRange(timer.Stop(), 0, 50);
        }
    }
}
