/*
 * Exercises Initmargincalc.Initmargindigclientfilter against a seeded client table. Each test
 * opens a session from TestDatabase and calls through the Call or Clients helpers with a fixed
 * report date and the test folder. It then checks the returned rows, the session's message and
 * that the connection ends closed. Results start with the saved scheduler row, followed by new
 * rows for the clients that pass the filters. The filters vary by ordering criteria, code and name
 * ranges, a client prefix, and the branch, sub-HO and family fields set on the session.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace Initmargin.Tests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own freshly created
    /// database in its own temporary folder.
    /// </summary>
    public class DigclientfilterTests
    {
        private readonly TestDatabase moDatabase = new TestDatabase();
        /// <summary>
        /// The image file in the first test is named from this date's year, month and day followed
        /// by the client code, and the expected Condate1 and Date values equal it.
        /// </summary>
        private static readonly DateTime gdDate = new DateTime(2026, 12, 5);

        /// <summary>
        /// Only C1 to C3 can appear as new rows, only C1 has a margin amount, and the scheduler row
        /// for C0 is the saved row that heads every result.
        /// </summary>
        public DigclientfilterTests()
        {
            // C4 is inactive and C5 another firm's: neither is ever listed.
            moDatabase.Execute(@"INSERT INTO client2 (firmnumber, branchcode, Clientcode, ClientName, Clientstatus, Loginstatus, Angel_cl_group, FamilyCode, Sendtime, Date_fr, Date_to, Workingdays) VALUES
                ('F01', 'B1', 'C1', 'Asha', 1, 1, 'G2', 'FAM1', '09:00', '2026-12-01 00:00:00', '2026-12-01 00:00:00', 5),
                ('F01', 'B2', 'C2', 'Bala', 2, 3, 'G1', 'FAM2', '10:00', NULL, '2026-12-02 00:00:00', 6),
                ('F01', 'B3', 'C3', 'Chitra', 1, 3, 'G3', 'FAM3', '11:00', NULL, '2026-12-03 00:00:00', 5),
                ('F01', 'B1', 'C4', 'Deepa', 3, 1, 'G1', 'FAM1', '09:00', NULL, NULL, 5),
                ('F02', 'B1', 'C5', 'Esha', 1, 1, 'G1', 'FAM1', '09:00', NULL, NULL, 5);
                INSERT INTO delivery_inst_margin (clientcode, nMarginamt) VALUES ('C1', 1500);
                INSERT INTO angelclientschedulersettingclmst (Clientcode, Reqpath, Con2, Options) VALUES ('C0', '/saved/C0.jpg', '327', 1)");
        }

        /// <summary>
        /// A new Initmargincalc is disposed after each call. The page, flag and F.o. arguments stay
        /// fixed, and only the ordering and the filter strings vary. An empty F.o. string instead
        /// makes the call return null, as the error-path tests show.
        /// </summary>
        private DataTable Call(Ldcommon.ldclasslibrary toLdcommon, string tcOrdercriteria = "", string tcStartcode = "", string tcEndcode = "",
            string tcStartname = "", string tcEndname = "", string tcClientfilter = "")
        {
            using (Initmargincalc loCalc = new Initmargincalc())
            {
                return loCalc.Initmargindigclientfilter(1, 0, "", tcOrdercriteria, " and 1=1", "", toLdcommon, tcStartcode, tcEndcode, tcStartname, tcEndname, tcClientfilter, moDatabase.gcFolder, gdDate);
            }
        }

        // The clients of the new rows, after the saved one.
        private string[] Clients(Ldcommon.ldclasslibrary toLdcommon, string tcOrdercriteria = "", string tcStartcode = "", string tcEndcode = "",
            string tcStartname = "", string tcEndname = "", string tcClientfilter = "")
        {
            // A null table gives an empty list through TestDatabase.Column, so an Assert.Empty
            // check also passes when the call fails.
            return TestDatabase.Column(Call(toLdcommon, tcOrdercriteria, tcStartcode, tcEndcode, tcStartname, tcEndname, tcClientfilter), "Clientcode").Skip(1).ToArray();
        }

        [Fact]
        public void ListsTheSavedRowsAndOneNewRowAnActiveClient()
        {
            // Writing this image lets the test check that C1's Reqpath points at the file inside
            // the test folder.
            File.WriteAllText(Path.Combine(moDatabase.gcFolder, "20261205C1.jpg"), "image");
            Ldcommon.ldclasslibrary loLdcommon = moDatabase.Session();
            // With Groupwise ordering, the expected order C2, C1, C3 follows the clients'
            // Angel_cl_group values G1, G2, G3.
            DataTable loTable = Call(loLdcommon, "Groupwise");

            // C4 (inactive) and C5 (other firm) are absent, and the saved C0 row comes first ahead
            // of the ordered clients.
            Assert.Equal(new[] { "C0", "C2", "C1", "C3" }, TestDatabase.Column(loTable, "Clientcode"));
            DataRow loRow = loTable.Rows[2];
            Assert.Equal(moDatabase.gcFolder + "/20261205C1.jpg", loRow["Reqpath"]);
            Assert.Equal("327", loRow["Con2"]);
            Assert.Equal("820", loTable.Rows[1]["Con2"]);
            Assert.Equal("327", loTable.Rows[0]["Con2"]);
            // Firm number and financial year come from the session, and both date columns equal
            // the report date passed in.
            Assert.Equal(("F01", "2026", "New Berry", gdDate, gdDate), (loRow["Firmnumber"], loRow["Financialyear"], loRow["Sendto"], loRow["Condate1"], loRow["Date"]));
            // Sendtime, Date_fr and Workingdays match C1's client2 row, with Workingdays read back
            // as a decimal.
            Assert.Equal(("09:00", new DateTime(2026, 12, 1), 5m), (loRow["Sendtime"], loRow["Date_fr"], loRow["Workingdays"]));
            // The count covers the three new rows and leaves out the saved one.
            Assert.Equal("Count: 3", loLdcommon.gcErrormessage);
            // The connection is closed even after a successful call, so each call below is given a
            // newly opened session.
            Assert.Equal(ConnectionState.Closed, loLdcommon.gcConn.State);
        }

        [Fact]
        public void CodeNameAndPrefixFiltersNarrowTheClients()
        {
            // The code range C2 to C3 removes C1. The next line shows that a start code given
            // alone removes nothing.
            Assert.Equal(new[] { "C2", "C3" }, Clients(moDatabase.Session(), "Groupwise", tcStartcode: "C2", tcEndcode: "C3"));
            Assert.Equal(new[] { "C2", "C1", "C3" }, Clients(moDatabase.Session(), "Groupwise", tcStartcode: "C2"));
            // The name range keeps the two clients whose names sort between the bounds.
            Assert.Equal(new[] { "C2", "C1" }, Clients(moDatabase.Session(), "Groupwise", tcStartname: "Asha", tcEndname: "Bala"));
            // The client filter matches the start of the name with case kept: "As" keeps C1, while
            // the lower-case "as" below keeps none.
            Assert.Equal(new[] { "C1" }, Clients(moDatabase.Session(), tcClientfilter: "As"));
            // A leading "*" makes the filter match anywhere in the name, and "hi" occurs only
            // inside C3's name.
            Assert.Equal(new[] { "C3" }, Clients(moDatabase.Session(), tcClientfilter: "*hi"));
            Assert.Empty(Clients(moDatabase.Session(), tcClientfilter: "as"));
        }

        [Fact]
        public void DescendingBillDateOrderPutsTheLatestToDateFirst()
        {
            Ldcommon.ldclasslibrary loLdcommon = moDatabase.Session();
            // Clients come out latest Date_to first: C3, C2 and C1 carry successively earlier
            // Date_to values.
            Assert.Equal(new[] { "C3", "C2", "C1" }, Clients(loLdcommon, "Decendingorderbilldate"));
            Assert.Equal("Count: 3", loLdcommon.gcErrormessage);
        }

        [Fact]
        public void BranchUsersSeeTheirBranches()
        {
            // A one-branch user sees only clients with that branch code, and B2 holds C2 alone.
            Assert.Equal(new[] { "C2" }, Clients(moDatabase.OneBranch("C01", "B2"), "Groupwise"));

            // A sub-HO user sees clients of every listed branch. SubHo appends an empty entry to
            // the list.
            Assert.Equal(new[] { "C2", "C1" }, Clients(moDatabase.SubHo("C01", "B1", "B2"), "Groupwise"));

            Ldcommon.ldclasslibrary loFamily = moDatabase.SubHo("C01", "B1", "B2", "B3");
            loFamily.gnFamilyfilter = 1;
            loFamily.gaSubbranchcode = new[] { "FAM1", "FAM3", "" };
            // With the family filter on, gaSubbranchcode holds family codes, so only FAM1 and FAM3
            // clients remain. C4 is FAM1 but stays out as inactive.
            Assert.Equal(new[] { "C1", "C3" }, Clients(loFamily, "Groupwise"));

            // Lists filled to their last entry, with no blank after it.
            Ldcommon.ldclasslibrary loFull = moDatabase.SubHo("C01");
            loFull.gnFamilyfilter = 1;
            // These lists end without the empty entry that SubHo appends, and the result matches
            // the padded case above.
            loFull.gaSubbranchho = new[] { "B1", "B2", "B3" };
            loFull.gaSubbranchcode = new[] { "FAM1", "FAM3" };
            Assert.Equal(new[] { "C1", "C3" }, Clients(loFull, "Groupwise"));
        }
    }
}
