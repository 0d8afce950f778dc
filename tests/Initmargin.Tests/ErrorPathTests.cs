/*
 * Checks that each of the four Initmargincalc calls returns null and leaves a different message in
 * gcErrormessage when it fails. One test closes the connection before calling, then passes an
 * empty F.o. string to the two calls that take one. The other drops the tables the calls read. It
 * checks that the message carries the database error, that the connection ends closed, and that
 * the error log gains an entry quoting part of the failing SQL. Because the log is shared, each
 * case reads only what was appended after its recorded length.
 */
using System;
using System.Data;
using System.IO;
using Xunit;

namespace Initmargin.Tests
{
    // The pre-checks and the error path that the four calls share, each with its own message.
    public class ErrorPathTests
    {
        private readonly TestDatabase moDatabase = new TestDatabase();
        private static readonly DateTime gdDate = new DateTime(2026, 12, 5);

        /// <summary>
        /// These wrappers fix every argument except the session, plus the F.o. string for two of
        /// them. Both dates are the report date.
        /// </summary>
        private static DataTable Collateral(Initmargincalc toCalc, Ldcommon.ldclasslibrary toLdcommon) => toCalc.CollateralConfirmation(1, "", toLdcommon, "", "", gdDate, gdDate, "ALL", "", "", "");
        private static DataTable Digclient(Initmargincalc toCalc, Ldcommon.ldclasslibrary toLdcommon, string tcFostring = " and 1=1") => toCalc.Initmargindigclientfilter(1, 0, "", "", tcFostring, "", toLdcommon, "", "", "", "", "", "", gdDate);
        private static DataTable Digital(Initmargincalc toCalc, Ldcommon.ldclasslibrary toLdcommon) => toCalc.Initialmargindigitalclifilter(toLdcommon, "", 1, gdDate, gdDate, 0, 1, "", "DSC", "", new LdAddon.ldclasslibrary());
        private static DataTable Clientlist(Initmargincalc toCalc, Ldcommon.ldclasslibrary toLdcommon, string tcFostring = " and 1=1") => toCalc.getClientlisttable(1, 0, "", "0", tcFostring, "", toLdcommon, "", "", "", "", "");

        [Fact]
        public void PreChecksStopEachCallWithItsOwnMessage()
        {
            Initmargincalc loCalc = new Initmargincalc();
            Ldcommon.ldclasslibrary loLdcommon = moDatabase.Session();
            // The same closed session is reused for all four calls, since each is expected to stop
            // at its connection check and leave the connection closed.
            loLdcommon.gcConn.Close();
            Assert.Null(Collateral(loCalc, loLdcommon));
            Assert.Equal("Connection failed.Please Contact Administrator", loLdcommon.gcErrormessage);
            Assert.Null(Digclient(loCalc, loLdcommon));
            Assert.Equal("Not connected to server", loLdcommon.gcErrormessage);
            Assert.Null(Digital(loCalc, loLdcommon));
            Assert.Equal("Server connection not available, please contact to the system administrator", loLdcommon.gcErrormessage);
            Assert.Null(Clientlist(loCalc, loLdcommon));
            Assert.Equal("Problem While Connecting to Backend Exiting...", loLdcommon.gcErrormessage);

            loLdcommon = moDatabase.Session();
            // An empty F.o. string fails a different check on an open session, and the connection
            // is still closed afterwards.
            Assert.Null(Digclient(loCalc, loLdcommon, ""));
            Assert.StartsWith("The Program must be accessed through a Problemfree F.o. String", loLdcommon.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loLdcommon.gcConn.State);
            loLdcommon = moDatabase.Session();
            // For the client list, the same empty F.o. string is reported as a failure to build
            // family codes.
            Assert.Null(Clientlist(loCalc, loLdcommon, ""));
            Assert.Equal("Failed to Generate Family Subbranch / Subfamily Codes Exiting...", loLdcommon.gcErrormessage);
        }

        [Fact]
        public void AFailingQueryIsReportedAndLoggedWithItsSql()
        {
            // Dropping one table each call reads makes every query fail with SQLite's "no such
            // table".
            moDatabase.Execute("DROP TABLE initmargin_master; DROP TABLE client2; DROP TABLE VW_DIGITALCONTRACT_ACTIVITY; DROP TABLE reltable");
            Initmargincalc loCalc = new Initmargincalc();
            // The log lives in the test output folder. Test parallelization is disabled for the
            // assembly so entries from different tests do not interleave.
            string lcLog = Path.Combine(AppContext.BaseDirectory, "ErrorLog.txt");
            var laCalls = new (Func<Ldcommon.ldclasslibrary, DataTable> Call, string Message, string Sql)[]
            {
                (loLdcommon => Collateral(loCalc, loLdcommon), "Error at Program:", "FROM initmargin_master T"),
                (loLdcommon => Digclient(loCalc, loLdcommon), "Error: ", "from client2 cm"),
                (loLdcommon => Digital(loCalc, loLdcommon), "Error Occured: ", "INNER JOIN VW_DIGITALCONTRACT_ACTIVITY DLP_ACTIVITY"),
                (loLdcommon => Clientlist(loCalc, loLdcommon), "Error occured while fetching clients", "reltable"),
            };
            foreach (var loCase in laCalls)
            {
                // The length before the call marks where this case's entry starts, and it is zero
                // when no log exists yet.
                long lnLogged = File.Exists(lcLog) ? new FileInfo(lcLog).Length : 0;
                Ldcommon.ldclasslibrary loLdcommon = moDatabase.Session();

                Assert.Null(loCase.Call(loLdcommon));
                Assert.StartsWith(loCase.Message, loLdcommon.gcErrormessage);
                Assert.Contains("no such table", loLdcommon.gcErrormessage);
                Assert.Equal(ConnectionState.Closed, loLdcommon.gcConn.State);
                // Taking the substring from that length reads only the newly appended entry.
                string lcEntry = File.ReadAllText(lcLog).Substring((int)lnLogged);
                Assert.Contains(loCase.Sql, lcEntry);
                // The entry holds both the SQL and the same message the session reports.
                Assert.Contains(loLdcommon.gcErrormessage, lcEntry);
            }
        }
    }
}
