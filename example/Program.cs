/*
 * Runs a small command-line demo against a MySQL server. It reads the connection settings from the
 * file named in the first argument and makes sure the target database exists. It then recreates
 * the `kunde` table, appends two rows through CMyRec and prints the selected rows to standard
 * output. The process exits with 2 for a missing argument, 1 for an unusable settings file and 0
 * after a successful run.
 */
using System;
using CALROREX.Database.MySQL;

namespace CALROREX.Database.Example
{
    /// <summary>
    /// Loads the Server.ini given on the command line, creates a table, appends two records,
    /// selects them and prints them.
    /// Usage: mono CALROREX.Database.Example.exe path/to/Server.ini [database]
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: CALROREX.Database.Example.exe Server.ini [database]");
                // Exit code 2 keeps a usage error apart from exit code 1, which reports a bad
                // settings file.
                return 2;
            }
            string database = args.Length > 1 ? args[1] : "calrorex_example";

            using (CMyServer server = new CMyServer(args[0]))
            {
                if (!server.Valid)
                {
                    Console.Error.WriteLine("Server.ini is missing or incomplete: " + args[0]);
                    return 1;
                }

                // This connection has no database name because the database may not exist yet; IF
                // NOT EXISTS makes repeated runs harmless.
                using (CMyDatabase admin = new CMyDatabase(server))
                    admin.ExecuteQuery("CREATE DATABASE IF NOT EXISTS `" + database + "`");

                using (CMyDatabase db = new CMyDatabase(server, database))
                {
                    db.Open();
                    // Dropping and recreating the table gives every run an empty table, so the
                    // auto_increment IDs start over.
                    db.ExecuteQuery("DROP TABLE IF EXISTS `kunde`");
                    db.ExecuteQuery("CREATE TABLE `kunde` (`ID` int NOT NULL auto_increment, `NAME` varchar(40), `ORT` varchar(40), PRIMARY KEY (`ID`))");

                    using (CMyRec rec = new CMyRec(db, "kunde"))
                    {
                        foreach (string[] kunde in new[] { new[] { "Meier", "Bern" }, new[] { "Müller", "Zürich" } })
                        {
                            // AppendStart and AppendEnd frame each new record; ID is filled by
                            // auto_increment, so only NAME and ORT are set.
                            rec.AppendStart();
                            rec.SetFieldText("NAME", kunde[0]);
                            rec.SetFieldText("ORT", kunde[1]);
                            rec.AppendEnd();
                        }

                        // "ID" is passed as the third argument before the current result set is
                        // dumped.
                        rec.Select("", "", "ID");
                        rec.DumpRecordSet(Console.Out);
                    }
                }
            }
            return 0;
        }
    }
}
