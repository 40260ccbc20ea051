/*
 * Sets up the shared test fixture: a fresh data root under the temp folder with the expected
 * subfolders, a copy of npk_SQL.rdd and a Server.ini naming the local server. Helpers then open a
 * CMyServer from that ini and give a freshly recreated database. Static fields initialise in
 * textual order, so Port is set before MakeDataRoot writes it, and DataRoot is set before IniFile.
 * Parallel test runs are disabled.
 */
using System;
using System.IO;
using CALROREX.Database.MySQL;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CALROREX.Database.Tests
{
    /// <summary>
    /// The MariaDB that .ci/run starts on 127.0.0.1 (port CALROREX_TEST_PORT, default 3307), and
    /// a data root with a Server.ini for it, made afresh for each test run.
    /// </summary>
    public static class TestServer
    {
        /// <summary>calrorex_pw, CDES-encoded as Server.ini stores it.</summary>
        public const string EncodedPassword = "8C0A79E0FAFA235F4905570A5AC671D6";

        /// <summary>
        /// An unset variable gives 3307, while a non-numeric value makes int.Parse throw inside the
        /// type initializer.
        /// </summary>
        public static readonly int Port = int.Parse(Environment.GetEnvironmentVariable("CALROREX_TEST_PORT") ?? "3307");
        public static readonly string DataRoot = MakeDataRoot();
        public static readonly string IniFile = Path.Combine(DataRoot, "Server.ini");

        static string MakeDataRoot()
        {
            // A new GUID per run gives a separate root, and the trailing separator makes DataDir
            // end in one.
            string root = Path.Combine(Path.GetTempPath(), "calrorex-tests-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            foreach (string dir in new[] { "dbs", "mdbs", "temp", Path.Combine("DBS", "DAT") })
                Directory.CreateDirectory(Path.Combine(root, dir));
            string rdd = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "DBS", "DAT", "npk_SQL.rdd");
            File.Copy(rdd, Path.Combine(root, "DBS", "DAT", "npk_SQL.rdd"));
            File.WriteAllText(Path.Combine(root, "Server.ini"), string.Format(
                "[SQL-Server]\nServer=127.0.0.1\nPort={0}\nUser=calrorex_root\nPassword={1}\nAlias=Test\nDataDir={2}\n",
                Port, EncodedPassword, root));
            return root;
        }

        public static CMyServer NewServer()
        {
            return new CMyServer(IniFile);
        }

        /// <summary>
        /// Drops and creates the database, then opens it.
        /// </summary>
        public static CMyDatabase NewDatabase(CMyServer server, string name)
        {
            using (CMyDatabase admin = new CMyDatabase(server))
            {
                admin.ExecuteQuery("DROP DATABASE IF EXISTS `" + name + "`");
                admin.ExecuteQuery("CREATE DATABASE `" + name + "`");
            }
            CMyDatabase db = new CMyDatabase(server, name);
            // A failed Open fails the calling test here instead of returning an unopened database.
            Assert.True(db.Open());
            return db;
        }
    }
}
