/*
 * Runs the three exports of Greek_ctclexport against a real database reached through Npgsql. Each
 * test checks the written file line by line, the returned table, gcErrormessage, the error log and
 * the single USERIMPORTFILESSTAT row. xUnit runs the constructor before every test; it loads the
 * schema once per process, empties the tables, deletes the error log and makes a temporary folder
 * that Dispose removes. Tests insert data through Exec and Client and read results through Query,
 * and each export gets a fresh, opened context from Ld.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Greek;
using Ldcommon;
using Npgsql;
using Oracle.ManagedDataAccess.Client;
using Xunit;

namespace Greek.Tests
{
    /// <summary>
    /// Runs the exports on the PostgreSQL that GREEK_TEST_CONNECTION names (scripts/test sets
    /// it). Every test starts from empty tables and a folder of its own.
    /// </summary>
    public class ExportTests : IDisposable
    {
        private static readonly string gcConnection = Environment.GetEnvironmentVariable("GREEK_TEST_CONNECTION");
        /// <summary>
        /// This is the same path ldclasslibrary.WriteToErrorLog appends to, so the tests can read
        /// the log and reset it.
        /// </summary>
        private static readonly string gcErrorLog = Path.Combine(Path.GetDirectoryName(typeof(ldclasslibrary).Assembly.Location), "ErrorLog.txt");
        /// <summary>
        /// The date part of the expected file names, taken once when the class loads.
        /// </summary>
        private static readonly string gcToday = DateTime.Now.ToString("yyyyMMdd");
        /// <summary>
        /// Because this flag is static, the schema script runs only for the first test instance in
        /// the process.
        /// </summary>
        private static bool glSchemaloaded;
        /// <summary>
        /// The client export writes this header first, and each data line has the same thirteen
        /// fields, each followed by a semicolon.
        /// </summary>
        private const string mcClientHeader = "CLIENT_CODE;CLIENTTAX_NUMBER;ACCOUNT_TYPE;ALTERNATIVE_NUMBER;CLIENTNAME2;CLIENTNAME1;ISSUING_AUTHORITY;CLIENT_ISACTIVE;CLIENT_REFERENCE;ADDRESS1;ADDRESS2;ADDRESS3;GENERAL_INFO;";
        private readonly string mcFolder;
        private readonly Greek_ctclexport moExport = new Greek_ctclexport();

        public ExportTests()
        {
            Assert.False(string.IsNullOrEmpty(gcConnection), "GREEK_TEST_CONNECTION is not set: run the tests with bash scripts/test");
            // Invariant culture makes a value such as 12.5 come out and compare as "12.5", not
            // "12,5".
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            if (!glSchemaloaded)
            {
                // Dropping and recreating the public schema removes tables left by earlier runs
                // before schema.sql builds them again.
                Exec("DROP SCHEMA public CASCADE; CREATE SCHEMA public; " + File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));
                glSchemaloaded = true;
            }
            // The tables are emptied here, so every test starts clean even though the schema is
            // loaded only once.
            Exec("DELETE FROM ANASYMET; DELETE FROM SECHED; DELETE FROM SUPPORTREC; DELETE FROM INVEXCHG; DELETE FROM INVCLIENT; DELETE FROM USERIMPORTFILESSTAT");
            // The log is deleted so that log assertions see only the entries written by the
            // current test.
            File.Delete(gcErrorLog);
            mcFolder = Directory.CreateTempSubdirectory("greek").FullName;
        }

        public void Dispose()
        {
            // The recursive delete also removes the export files written into the folder.
            Directory.Delete(mcFolder, true);
        }

        private static void Exec(string tcSql)
        {
            // Each statement gets a connection of its own, apart from the one the export under
            // test uses.
            using (NpgsqlConnection loConn = new NpgsqlConnection(gcConnection))
            {
                loConn.Open();
                new NpgsqlCommand(tcSql, loConn).ExecuteNonQuery();
            }
        }

        private static DataTable Query(string tcSql)
        {
            DataTable loTable = new DataTable();
            new NpgsqlDataAdapter(tcSql, gcConnection).Fill(loTable);
            return loTable;
        }

        /// <summary>
        /// The user id " u1 " has spaces around it, and the expected file names such as "AXIEXCu1_"
        /// show it trimmed.
        /// </summary>
        private static ldclasslibrary Ld(string tcFirms)
        {
            ldclasslibrary loLdcommon = new ldclasslibrary();
            loLdcommon.gcConn = new OracleConnection(gcConnection);
            loLdcommon.gcConn.Open();
            loLdcommon.gcFirmnumber = tcFirms;
            loLdcommon.gcUserid = " u1 ";
            return loLdcommon;
        }

        /// <summary>
        /// Inserts one client whose fields are derived from its code. For C1 this gives ALTC1,
        /// "Name C1", TXC1, the reference "ref;C1" and "Street C1". SYSTEMDATE is fixed at
        /// 2026-01-10 10:00.
        /// </summary>
        private static void Client(int tnFirm, string tcCode, string tcActive, string tcSetting1)
        {
            Exec("INSERT INTO INVCLIENT (FIRM_NUMBER, CLIENT_CODE, TRADING_ID, SYSTEMDATE, ACCOUNT_TYPE, ALTERNATIVE_NUMBER, NAME, EKK_CODE, ISACTIVE, " +
                 "CLIENT_REFERENCE, TAX_NUMBER, ADDRESS1, SETTING1, CO_FLAG) VALUES (" + tnFirm + ", '" + tcCode + "', 'SYSTEM', '2026-01-10 10:00:00', 'A', 'ALT" + tcCode +
                 "', 'Name " + tcCode + "', 'E', '" + tcActive + "', 'ref;" + tcCode + "', 'TX" + tcCode + "', 'Street " + tcCode + "', '" + tcSetting1 + "', 1)");
        }

        /// <summary>
        /// Expects exactly one statistics row. Its file name carries the version after a comma,
        /// FILE_SIZE equals the real file length, and the total and written counts match the given
        /// numbers.
        /// </summary>
        private static void AssertStatistics(string tcFile, string tcDescription, long tnTotal, long tnWritten)
        {
            DataTable loStat = Query("SELECT * FROM USERIMPORTFILESSTAT");
            Assert.Equal(1, loStat.Rows.Count);
            Assert.Equal(tcDescription, loStat.Rows[0]["DESCRIPTION"]);
            Assert.Equal(tcFile + ",22", loStat.Rows[0]["FILE_NAME"]);
            Assert.Equal(tnTotal, Convert.ToInt64(loStat.Rows[0]["RECORDS_TOTAL"]));
            Assert.Equal(tnWritten, Convert.ToInt64(loStat.Rows[0]["LINES_WRITTEN"]));
            Assert.Equal(new FileInfo(tcFile).Length, Convert.ToInt64(loStat.Rows[0]["FILE_SIZE"]));
        }

        [Fact]
        public void IsinHaircutWritesAnasymetThenSchedSymbolsOfTheFirmsAndItsStatistics()
        {
            // Only firms 201 and 211 count: A1 and A2 from ANASYMET and S1 from SECHED. The firm
            // 300 rows fall outside the list and the NULL symbol is dropped, which leaves 3 rows.
            Exec("INSERT INTO SECHED VALUES (201, 'S1', 12.5), (300, 'S9', 1); " +
                 "INSERT INTO ANASYMET VALUES (201, 'A1 '), (211, 'A2'), (211, NULL), (300, 'A9')");
            ldclasslibrary loLdcommon = Ld("201,211");
            string lcFile;

            // The version " 22 " is passed with spaces and is expected trimmed to 22 in the
            // statistics file name.
            DataTable loTable = moExport.IsinHaircut(mcFolder, loLdcommon, out lcFile, " 22 ", DateTime.Now);

            Assert.Equal(Path.Combine(mcFolder, "ctlclient" + gcToday + ".exe"), lcFile);
            string[] laLines = File.ReadAllLines(lcFile);
            Assert.Equal(4, laLines.Length);
            Assert.Equal("$$EKK ISIN VERSION ", laLines[0]);
            // The order of the two ANASYMET lines is not fixed, so they are sorted before the
            // comparison; the trailing space of "A1 " is gone.
            Assert.Equal(new[] { "$0     A1", "$0     A2" }, laLines.Skip(1).Take(2).OrderBy(lc => lc));
            // The SECHED line comes after the ANASYMET lines and carries its value, here 12.5.
            Assert.Equal("$12.5     S1", laLines[3]);
            Assert.Equal(3, loTable.Rows.Count);
            Assert.Equal("Number of records affected: 3", loLdcommon.gcErrormessage);
            // The export closes and clears the connection it was given.
            Assert.Null(loLdcommon.gcConn);
            // Three records are read and three lines written; the header line is not counted.
            AssertStatistics(lcFile, "export CTCL client", 3, 3);
        }

        [Fact]
        public void IsinHaircutWithAnEmptyFolderWritesToTheTempFolder()
        {
            // On Unix, Path.GetTempPath reads TMPDIR, so pointing it at the test folder makes the
            // export write there; the old value is restored in finally.
            string lcTemp = Environment.GetEnvironmentVariable("TMPDIR");
            Environment.SetEnvironmentVariable("TMPDIR", mcFolder + "/");
            try
            {
                string lcFile;
                // A folder of only spaces counts as empty. Firm 201 has no rows here, so only the
                // header is written.
                Assert.NotNull(moExport.IsinHaircut("  ", Ld("201"), out lcFile, "22", DateTime.Now));
                Assert.Equal(Path.Combine(mcFolder, "ctlclient" + gcToday + ".exe"), Path.GetFullPath(lcFile));
                Assert.Equal(new[] { "$$EKK ISIN VERSION " }, File.ReadAllLines(lcFile));
            }
            finally
            {
                Environment.SetEnvironmentVariable("TMPDIR", lcTemp);
            }
        }

        [Fact]
        public void InvexchangeenabledWritesAGroupLineBeforeEachFirmsBrokers()
        {
            // Only exchanges in group '1' of SUPPORTREC (ATH and LSE) count. That drops BRK9 on
            // NYS, along with the NULL broker and firm 300, which leaves BRK1, BRK2 and BRK3.
            Exec("INSERT INTO SUPPORTREC VALUES ('1', 'ATH', 'A'), ('1', 'LSE', 'B'), ('2', 'NYS', 'C'); " +
                 "INSERT INTO INVEXCHG VALUES (211, 'BRK3', 'ATH', '2026-03-10 10:00:00'), (201, 'BRK2', 'LSE', '2026-02-10 10:00:00'), " +
                 "(201, 'BRK1', 'ATH', '2026-01-10 10:00:00'), (211, NULL, 'ATH', '2026-03-10 10:00:00'), " +
                 "(201, 'BRK9', 'NYS', '2026-03-10 10:00:00'), (300, 'BRK5', 'ATH', '2026-03-10 10:00:00')");
            ldclasslibrary loLdcommon = Ld("201,211");
            string lcFile;

            DataTable loTable = moExport.Invexchangeenabled(mcFolder, loLdcommon, string.Empty, out lcFile, "22", 0, DateTime.Now, DateTime.Now, 0, 0);

            Assert.Equal(Path.Combine(mcFolder, "AXIEXCu1_" + gcToday + ".txt"), lcFile);
            // Lines are grouped by firm and sorted by broker, and each group is opened by a "firm
            // _" line.
            Assert.Equal(new[] { "$$ Ste DG", "201 _", "201 BRK1;", "201 BRK2;", "211 _", "211 BRK3;" }, File.ReadAllLines(lcFile));
            Assert.Equal(3, loTable.Rows.Count);
            Assert.Equal("Number of records affected: 3", loLdcommon.gcErrormessage);
            // The table has 3 rows, but 5 lines are counted: the three brokers plus the two group
            // lines, without the header.
            AssertStatistics(lcFile, "export Invexchangeenabled", 3, 5);
        }

        [Fact]
        public void InvexchangeenabledFiltersFirmsAndAnInclusiveDateRangeAndCanKeepRowsWithoutProvider()
        {
            Exec("INSERT INTO SUPPORTREC VALUES ('1', 'ATH', 'A'); " +
                 "INSERT INTO INVEXCHG VALUES (211, 'BRK3', 'ATH', '2026-03-01 10:00:00'), (211, NULL, 'ATH', '2026-03-31 10:00:00'), " +
                 "(211, 'BRK4', 'ATH', '2026-03-31 10:00:01'), (201, 'BRK1', 'ATH', '2026-03-10 10:00:00')");
            string lcFile;

            // With the firm filter '211' and the inclusive range from 10:00 on 1 March to 10:00 on
            // 31 March, BRK3 at the start and the NULL row at the end stay. BRK4, one second late,
            // drops out, and so does firm 201. As the test name says, the row without a provider
            // is kept and written as "211 ;".
            moExport.Invexchangeenabled(mcFolder, Ld("201,211"), "'211'", out lcFile, "22", 1, new DateTime(2026, 3, 1, 10, 0, 0), new DateTime(2026, 3, 31, 10, 0, 0), 0, 1);

            Assert.Equal(new[] { "$$ Ste DG", "211 _", "211 BRK3;", "211 ;" }, File.ReadAllLines(lcFile));
        }

        [Fact]
        public void InvexchangeenabledOnlyModifiedRepeatsRowsOfTheDateRangeUnderEachFixedFirm()
        {
            Exec("INSERT INTO SUPPORTREC VALUES ('1', 'ATH', 'A'); " +
                 "INSERT INTO INVEXCHG VALUES (201, 'BRK1', 'ATH', '2026-03-10 10:00:00'), (211, 'BRK3', 'ATH', '2025-03-10 10:00:00')");
            string lcFile;

            // With only-modified set (the 1 after the dates), rows in the date range are expected
            // under each firm of a fixed list, whatever the firm list says. BRK1 from March 2026
            // shows under all nine firms, while BRK3, from 2025, shows only under its own firm
            // 211.
            DataTable loTable = moExport.Invexchangeenabled(mcFolder, Ld("201,211"), string.Empty, out lcFile, "22", 0, new DateTime(2026, 3, 1), new DateTime(2026, 4, 1), 1, 0);

            Assert.Equal(new[] { "$$ Ste DG", "201 _", "201 BRK1;", "202 _", "202 BRK1;", "211 _", "211 BRK1;", "211 BRK3;", "212 _", "212 BRK1;",
                                 "219 _", "219 BRK1;", "220 _", "220 BRK1;", "401 _", "401 BRK1;", "402 _", "402 BRK1;", "404 _", "404 BRK1;" }, File.ReadAllLines(lcFile));
            // Ten rows: BRK1 nine times and BRK3 once.
            Assert.Equal(10, loTable.Rows.Count);
        }

        [Fact]
        public void ClientexportenabledWritesTheHeaderAndOneLinePerClientOfTheFirms()
        {
            // The clients are inserted out of order to show that the export sorts by client code;
            // C3 of firm 300 lies outside the list.
            Client(211, "C2", "0", "x");
            Client(201, "C1", "1", "general info");
            Client(300, "C3", "1", "y");
            ldclasslibrary loLdcommon = Ld("201,211");
            string lcFile;

            DataTable loTable = moExport.Clientexportenabled(mcFolder, loLdcommon, 1, string.Empty, 0, string.Empty, out lcFile, "22", 0, DateTime.Now, DateTime.Now, 0);

            Assert.Equal(Path.Combine(mcFolder, "XELATu1_" + gcToday + ".txt"), lcFile);
            // The semicolon in "ref;C1" comes out as a space, since ; separates the fields. The
            // second name, the issuing authority and addresses 2 and 3 stay empty.
            Assert.Equal(new[] { mcClientHeader, "C1;TXC1;A;ALTC1;;Name C1;;1;ref C1;Street C1;;;general info;", "C2;TXC2;A;ALTC2;;Name C2;;0;ref C2;Street C2;;;x;" }, File.ReadAllLines(lcFile));
            Assert.Equal(2, loTable.Rows.Count);
            Assert.Equal("Number of records affected: 2", loLdcommon.gcErrormessage);
            AssertStatistics(lcFile, "export CTCL client", 2, 2);
        }

        [Fact]
        public void ClientexportenabledFiltersByPatternActivityAndModifiedDatesCutsSetting1AndWritesDataOnlyForItsVersion()
        {
            // The SETTING1 value is 49 a's, a space and ten b's, and it is expected to come out as
            // the 49 a's alone.
            Client(201, "C1", "1", new string('a', 49) + " " + new string('b', 10));
            Client(201, "C11", "0", "inactive");
            Client(201, "D1", "1", "other code");
            string lcFile;

            // With the pattern C1% and, as the test name says, the activity filter on, only C1
            // remains: C11 is inactive and D1 does not match.
            moExport.Clientexportenabled(mcFolder, Ld("201"), 0, "C1%", 1, string.Empty, out lcFile, "22", 0, DateTime.Now, DateTime.Now, 0);
            Assert.Equal(new[] { mcClientHeader, "C1;TXC1;A;ALTC1;;Name C1;;1;ref C1;Street C1;;;" + new string('a', 49) + ";" }, File.ReadAllLines(lcFile));

            // With version 21 the file holds only the header, yet the returned table still has all
            // three clients.
            DataTable loTable = moExport.Clientexportenabled(mcFolder, Ld("201"), 1, null, 0, string.Empty, out lcFile, "21", 0, DateTime.Now, DateTime.Now, 0);
            Assert.Equal(new[] { mcClientHeader }, File.ReadAllLines(lcFile));
            Assert.Equal(3, loTable.Rows.Count);

            // Moving D1 back to 2025 leaves it as the only client outside the January 2026 range,
            // so C1 and C11 remain.
            Exec("UPDATE INVCLIENT SET SYSTEMDATE = '2025-01-10 10:00:00' WHERE CLIENT_CODE = 'D1'");
            loTable = moExport.Clientexportenabled(mcFolder, Ld("201"), 1, null, 0, string.Empty, out lcFile, "21", 1, new DateTime(2026, 1, 1), new DateTime(2026, 2, 1), 1);
            Assert.Equal(new[] { "C1", "C11" }, loTable.Rows.Cast<DataRow>().Select(loRow => Convert.ToString(loRow["CLIENT_CODE"])));
        }

        [Fact]
        public void AnExportOnAConnectionThatIsNotOpenReturnsNullWithItsMessage()
        {
            // The context gets a connection that is constructed but never opened.
            ldclasslibrary loLdcommon = new ldclasslibrary();
            loLdcommon.gcFirmnumber = "201";
            loLdcommon.gcUserid = "u1";
            string lcFile;

            loLdcommon.gcConn = new OracleConnection(gcConnection);
            Assert.Null(moExport.IsinHaircut(mcFolder, loLdcommon, out lcFile, "22", DateTime.Now));
            Assert.Null(lcFile);
            Assert.Equal(CommonFunctions.msConnstate_notopen, loLdcommon.gcErrormessage);

            loLdcommon.gcConn = new OracleConnection(gcConnection);
            // The message is reset so that each assertion sees the message of its own call.
            loLdcommon.gcErrormessage = null;
            Assert.Null(moExport.Invexchangeenabled(mcFolder, loLdcommon, string.Empty, out lcFile, "22", 0, DateTime.Now, DateTime.Now, 0, 0));
            Assert.Null(lcFile);
            Assert.Equal(CommonFunctions.msConnstate_notopen, loLdcommon.gcErrormessage);

            loLdcommon.gcErrormessage = null;
            Assert.Null(moExport.Clientexportenabled(mcFolder, loLdcommon, 1, string.Empty, 0, string.Empty, out lcFile, "22", 0, DateTime.Now, DateTime.Now, 0));
            Assert.Null(lcFile);
            Assert.Equal(CommonFunctions.msConnstate_notopen, loLdcommon.gcErrormessage);
            // An export that fails the connection check writes no file.
            Assert.Empty(Directory.GetFiles(mcFolder));
        }

        [Fact]
        public void AFolderThatCannotBeCreatedReturnsNullWithItsMessageAndIsLogged()
        {
            // A plain file named "plain" makes it impossible to create plain/out as a folder.
            File.WriteAllText(Path.Combine(mcFolder, "plain"), string.Empty);
            string lcFolder = Path.Combine(mcFolder, "plain", "out");
            string lcMessage = "The folder " + lcFolder + " does not exist and cannot be created.";
            string lcFile;

            ldclasslibrary loLdcommon = Ld("201");
            Assert.Null(moExport.IsinHaircut(lcFolder, loLdcommon, out lcFile, "22", DateTime.Now));
            Assert.Null(lcFile);
            Assert.Equal(lcMessage, loLdcommon.gcErrormessage);
            Assert.Contains("Message: " + lcMessage, File.ReadAllText(gcErrorLog));

            loLdcommon = Ld("201");
            Assert.Null(moExport.Invexchangeenabled(lcFolder, loLdcommon, string.Empty, out lcFile, "22", 0, DateTime.Now, DateTime.Now, 0, 0));
            Assert.Null(lcFile);
            Assert.Equal(lcMessage, loLdcommon.gcErrormessage);

            loLdcommon = Ld("201");
            Assert.Null(moExport.Clientexportenabled(lcFolder, loLdcommon, 1, string.Empty, 0, string.Empty, out lcFile, "22", 0, DateTime.Now, DateTime.Now, 0));
            Assert.Null(lcFile);
            Assert.Equal(lcMessage, loLdcommon.gcErrormessage);
            // Each of the three failures adds its own log entry, so the message appears three
            // times.
            Assert.Equal(3, File.ReadAllText(gcErrorLog).Split("Message: " + lcMessage).Length - 1);
        }

        [Fact]
        public void AnInvalidFirmFilterOrAFailingQueryReturnsNullWithTheMethodAndLineAndIsLogged()
        {
            string lcFile;

            ldclasslibrary loLdcommon = Ld("201");
            Assert.Null(moExport.Invexchangeenabled(mcFolder, loLdcommon, "ABC", out lcFile, "22", 0, DateTime.Now, DateTime.Now, 0, 0));
            Assert.Null(lcFile);
            // The first line holds the error text, and the second names the method and a positive
            // line number. The connection is cleared even on this failure.
            Assert.Matches(@"^Error: Invalid firm filter\..*\r?\nMethod: Invexchangeenabled, line: [1-9]\d*$", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
            Assert.Contains("Message: " + loLdcommon.gcErrormessage, File.ReadAllText(gcErrorLog));

            loLdcommon = Ld("201");
            Assert.Null(moExport.Clientexportenabled(mcFolder, loLdcommon, 1, string.Empty, 0, "ABC", out lcFile, "22", 0, DateTime.Now, DateTime.Now, 0));
            Assert.Null(lcFile);
            Assert.Matches(@"^Error: Invalid firm filter\..*\r?\nMethod: Clientexportenabled, line: [1-9]\d*$", loLdcommon.gcErrormessage);
            Assert.Contains("Message: " + loLdcommon.gcErrormessage, File.ReadAllText(gcErrorLog));

            loLdcommon = Ld("NOFIRM");
            Assert.Null(moExport.IsinHaircut(mcFolder, loLdcommon, out lcFile, "22", DateTime.Now));
            Assert.Null(lcFile);
            // A firm that is not a number makes the query itself fail. The database message, which
            // names the value in lower case, is expected, and the failing statement lands in the
            // log.
            Assert.Matches(@"(?s)^Error: .*nofirm.*\r?\nMethod: IsinHaircut, line: [1-9]\d*$", loLdcommon.gcErrormessage);
            Assert.Contains("Statement: SELECT X.FIRM_NUMBER", File.ReadAllText(gcErrorLog));
            Assert.Empty(Directory.GetFiles(mcFolder));
            // A failed query writes no file and stores no statistics.
            Assert.Equal(0, Query("SELECT * FROM USERIMPORTFILESSTAT").Rows.Count);
        }
    }
}
