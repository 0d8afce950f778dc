/*
 * Exercises Initmargincalc.Initialmargindigitalclifilter over seeded ledger, settlement, activity
 * and dealer views. The tests check which contract notes it lists, the file path it builds for
 * each digital-signing provider, and the DIGITAL_MANDATORY flag that reads Yes once that file
 * exists. The constructor seeds four ledger documents and seven contract lines, several of which
 * are left out by status, AMC code, dealer account, scrip or client filter. Each call gets a newly
 * opened session, because a call leaves the connection closed. The tests vary the client prefix,
 * sort order, only-clients flag, angle selection, provider, and the session's branch and dealer
 * fields.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace Initmargin.Tests
{
    /// <summary>
    /// Each test gets its own TestDatabase, so the rows inserted in one test never reach another.
    /// </summary>
    public class DigitalclifilterTests
    {
        private readonly TestDatabase moDatabase = new TestDatabase();

        public DigitalclifilterTests()
        {
            // P2's ledger is MTM-adjusted; DL1 is a dealer's own account; P4 has no ledger document in the dates.
            // CN2 is cancelled and CN3's AMC code is a DLPDPM code: neither is ever listed.
            moDatabase.Execute(@"INSERT INTO VW_DIGITALCONTRACT_LDG_MAST (FIRM_NUMBER, FIN_YEAR, BRANCH_CODE, DOC_NO, DOC_DATE, PARTY_CODE, SETT_NO, SETT_TYPE, BANK_ACNO, MTM_ADJUSTMENT) VALUES
                ('F01', 2026, 'B1', 'D1', '2026-12-02 00:00:00', 'P1', 'S1', 'N', 'AC1', 'N'),
                ('F01', 2026, 'B2', 'D2', '2026-12-03 00:00:00', 'P2', 'S1', 'N', 'AC2', 'Y'),
                ('F01', 2026, 'B1', 'D3', '2026-12-03 00:00:00', 'DL1', 'S1', 'N', 'AC3', 'N'),
                ('F01', 2026, 'B3', 'D4', '2026-11-20 00:00:00', 'P4', 'S1', 'N', 'AC4', 'N');
                INSERT INTO VW_DIGITALCONTRACT_SETT_MST (FIRM_NUMBER, FIN_YEAR, BRANCH_CODE) VALUES ('F01', 2026, 'B1'), ('F01', 2026, 'B2'), ('F01', 2026, 'B3');
                INSERT INTO VW_DIGITALCONTRACT_ACTIVITY (FIRM_NUMBER, FIN_YEAR, DOC_NO, DOC_DATE, PARTY_CODE, SETT_NO, SETT_TYPE, CONTRACT_NOTE, TRANDATE, SCRIP_CD, DEALER_CODE, STATUS, TRANSACTION_TYPE, AMC_CODE) VALUES
                ('F01', 2026, 'D1', '2026-12-02 00:00:00', 'P1', 'S1', 'N', 'CN1', '2026-12-02 00:00:00', 'INFY', 'DL9', 'ACTIVE', 'NB', NULL),
                ('F01', 2026, 'D1', '2026-12-02 00:00:00', 'P1', 'S1', 'N', 'CN2', '2026-12-02 00:00:00', 'TCS', 'DL9', 'Cancelled', 'NB', NULL),
                ('F01', 2026, 'D1', '2026-12-02 00:00:00', 'P1', 'S1', 'N', 'CN3', '2026-12-02 00:00:00', 'INFY', 'DL9', 'ACTIVE', 'NB', 'AMC1'),
                ('F01', 2026, 'D2', '2026-12-03 00:00:00', 'P2', 'S1', 'N', 'CN4', '2026-12-03 00:00:00', 'ONLYPARTY', 'DL7', 'ACTIVE', 'SQ', NULL),
                ('F01', 2026, 'D2', '2026-12-03 00:00:00', 'P2', 'S1', 'N', 'CN5', '2026-12-03 00:00:00', 'WIPRO', 'DL7', 'ACTIVE', 'SQ', NULL),
                ('F01', 2026, 'D3', '2026-12-03 00:00:00', 'DL1', 'S1', 'N', 'CN6', '2026-12-03 00:00:00', 'INFY', 'DL1', 'ACTIVE', 'NB', NULL),
                ('F01', 2026, 'D4', '2026-11-20 00:00:00', 'P4', 'S1', 'N', 'CN7', '2026-11-20 00:00:00', 'INFY', 'DL5', 'ACTIVE', 'NB', NULL);
                INSERT INTO DLPDPM VALUES ('F01', 'NA', 'AMC1');
                INSERT INTO dlp_dealer VALUES ('DL1');
                INSERT INTO vw_digital_dealer (FIRM_NUMBER, DEALER_CODE, CROSS_DEALER) VALUES ('F01', 'DL9', NULL), ('F01', 'DL7', 'DL8'), ('F01', 'DL5', NULL), ('F01', 'DL1', NULL);
                INSERT INTO v_bnksetmst_con VALUES ('F01', 2026, 'OLD1', 'listed', '2026-11-30 00:00:00');
                INSERT INTO tsms_upload VALUES ('F01', 2026, 'OLD2', 'sms', '2026-11-30 00:00:00')");
        }

        /// <summary>
        /// The window is five days and ends on the date that the expected file names carry. A new
        /// LdAddon instance is passed on every call.
        /// </summary>
        private DataTable Call(Ldcommon.ldclasslibrary toLdcommon, string tcClientFilter, int tnSortorder = 1, int tnOnlyclients = 0, int tnAngleselection = 1, string tcDigitalprovider = "DSC")
        {
            using (Initmargincalc loCalc = new Initmargincalc())
            {
                return loCalc.Initialmargindigitalclifilter(toLdcommon, tcClientFilter, tnSortorder, new DateTime(2026, 12, 1), new DateTime(2026, 12, 5), tnOnlyclients, tnAngleselection, "", tcDigitalprovider, moDatabase.gcFolder, new LdAddon.ldclasslibrary());
            }
        }

        // The contract notes of the rows: the documents already listed are not among them.
        private string[] Notes(Ldcommon.ldclasslibrary toLdcommon, string tcClientFilter, int tnSortorder = 1, int tnOnlyclients = 0, int tnAngleselection = 1, string tcColumn = "CONTRACT_NOTE")
        {
            // A null table yields an empty array, so a failed call reads as no notes.
            return TestDatabase.Column(Call(toLdcommon, tcClientFilter, tnSortorder, tnOnlyclients, tnAngleselection), tcColumn).ToArray();
        }

        [Fact]
        public void ListsTheDocumentsAndOneRowAContractLine()
        {
            // Only CN1's signed file is written, named from the note, the window's end day, month
            // and year, and the note again.
            File.WriteAllText(moDatabase.gcFolder + "\\CN1_05122026_CN1.pdf", "signed");
            Ldcommon.ldclasslibrary loLdcommon = moDatabase.Session();
            DataTable loTable = Call(loLdcommon, "");

            // One row is returned per contract line rather than per document. With the empty
            // filter, CN2, CN3, CN4, CN6 and CN7 are all left out.
            Assert.Equal(new[] { "CN1", "CN5" }, TestDatabase.Column(loTable, "CONTRACT_NOTE"));
            DataRow loRow = loTable.Rows[0];
            Assert.Equal(moDatabase.gcFolder + "\\CN1_05122026_CN1.pdf", loRow["FILE_PATH"]);
            // Only CN1 has its file on disk, so only its row reads Yes.
            Assert.Equal(("Yes", "No"), (loRow["DIGITAL_MANDATORY"], loTable.Rows[1]["DIGITAL_MANDATORY"]));
            // Client, branch and bank account come from CN1's ledger document, and the page
            // description and file type are fixed values.
            Assert.Equal(("P1", "B1", "AC1", "1-Contract Confirmation", "PDF"), (loRow["CLIENT_CODE"], loRow["BRANCH_CODE"], loRow["BANK_ACNO"], loRow["PAGE_EDESC"], loRow["FILE_TYPE"]));
            // DATE1 carries the end of the window.
            Assert.Equal(new DateTime(2026, 12, 5), loRow["DATE1"]);
            // The message counts the two rows returned.
            Assert.Equal("Files processed: 2", loLdcommon.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loLdcommon.gcConn.State);

            loLdcommon = moDatabase.Session();
            // A prefix matching no party gives null instead of an empty table, with its own
            // message.
            Assert.Null(Call(loLdcommon, "ZZ"));
            Assert.Equal("No records to display", loLdcommon.gcErrormessage);
        }

        [Fact]
        public void EachProviderHasItsPathAndYesOnlyWhenTheFileExists()
        {
            string lcFolder = moDatabase.gcFolder;
            // Each provider has its own expected path. DSC joins folder, note, date and note with
            // a backslash. ESIGN adds "-1" to the note and follows the folder with no separator.
            // NSDL uses an "IM_" prefix and year-month-day order.
            var laProviders = new[] { ("DSC", lcFolder + "\\CN1_05122026_CN1.pdf"), ("ESIGN", lcFolder + "CN1-1_05122026.pdf"), ("NSDL", lcFolder + "\\IM_20261205_CN1.pdf") };
            foreach ((string lcProvider, string lcPath) in laProviders)
            {
                // Row 0 is CN1, P1's only line left after CN2 and CN3 are excluded.
                DataRow loRow = Call(moDatabase.Session(), "P1", tcDigitalprovider: lcProvider).Rows[0];
                // Before the file is written the flag is No.
                Assert.Equal((lcPath, "No"), (loRow["FILE_PATH"], loRow["DIGITAL_MANDATORY"]));
                File.WriteAllText(lcPath, "signed");
                // Writing the file flips the next call to Yes, so the flag depends on what is on
                // disk at call time.
                Assert.Equal("Yes", Call(moDatabase.Session(), "P1", tcDigitalprovider: lcProvider).Rows[0]["DIGITAL_MANDATORY"]);
            }
        }

        [Fact]
        public void AngleOneLeavesOutOnlypartyAndOtherAnglesAddMtmLedgers()
        {
            // Angle 1 leaves out CN4, whose scrip is ONLYPARTY.
            Assert.Equal(new[] { "CN1", "CN5" }, Notes(moDatabase.Session(), ""));
            // Angle 2 keeps CN4. The result is sorted here, so only membership is checked.
            Assert.Equal(new[] { "CN1", "CN4", "CN5" }, Notes(moDatabase.Session(), "", tnAngleselection: 2).OrderBy(lcNote => lcNote));
        }

        [Fact]
        public void ClientPrefixAndOnlyClientsRules()
        {
            // Prefix "P" takes in P1, P2 and P4, and adds CN7, which the empty filter leaves out.
            Assert.Equal(new[] { "CN1", "CN5", "CN7" }, Notes(moDatabase.Session(), "P"));
            // Prefix "DL" lists CN6 on the dealer's own account, which the empty filter leaves
            // out.
            Assert.Equal(new[] { "CN6" }, Notes(moDatabase.Session(), "DL"));
            // The only-clients flag drops P2's CN5 and keeps CN1 and CN7.
            Assert.Equal(new[] { "CN1", "CN7" }, Notes(moDatabase.Session(), "P", tnOnlyclients: 1));
        }

        [Fact]
        public void SortOrderOneIsByPartyElseByDate()
        {
            // Sort order 0 puts P4's earlier document first, then P1 and P2 by date.
            Assert.Equal(new[] { "CN7", "CN1", "CN5" }, Notes(moDatabase.Session(), "P", 0));
            // With angle 2 both P2 lines appear, and order 1 groups rows by party code.
            Assert.Equal(new[] { "P1", "P2", "P2", "P4" }, Notes(moDatabase.Session(), "P", 1, tnAngleselection: 2, tcColumn: "CLIENT_CODE"));
            Assert.Equal(new[] { "P4", "P1", "P2", "P2" }, Notes(moDatabase.Session(), "P", 0, tnAngleselection: 2, tcColumn: "CLIENT_CODE"));
        }

        [Fact]
        public void BranchUsersSeeTheirBranchesAndDealers()
        {
            // A B2 user sees only P2's CN5.
            Assert.Equal(new[] { "CN5" }, Notes(moDatabase.OneBranch("H01", "B2"), "P"));

            // The sub-HO list B1 and B2 leaves out B3's CN7.
            Assert.Equal(new[] { "CN1", "CN5" }, Notes(moDatabase.SubHo("H01", "B1", "B2"), "P"));

            moDatabase.Execute("INSERT INTO TBANK_BRANCHCLIENT_MAPPING VALUES ('F01', 'U01', 'B3')");
            // With 80 entries the list itself is not used. The branches come from
            // TBANK_BRANCHCLIENT_MAPPING for the session's firm and user, and U01 mapped to B3
            // yields only CN7.
            Assert.Equal(new[] { "CN7" }, Notes(moDatabase.LongList("H01"), "P"));

            Ldcommon.ldclasslibrary loDealer = moDatabase.SubHo("H01", "B1", "B2", "B3");
            loDealer.gnDealerfilter = 1;
            loDealer.gaSubbranchcode = new[] { "DL9", "DL7", "" };
            // With the dealer filter on, gaSubbranchcode holds dealer codes. DL9 and DL7 keep CN1
            // and CN5, and CN7 under DL5 drops out.
            Assert.Equal(new[] { "CN1", "CN5" }, Notes(loDealer, "P"));

            // Lists filled to their last entry, with no blank after it.
            Ldcommon.ldclasslibrary loFull = moDatabase.SubHo("H01");
            loFull.gnDealerfilter = 1;
            loFull.gaSubbranchho = new[] { "B1", "B2", "B3" };
            loFull.gaSubbranchcode = new[] { "DL9", "DL7" };
            Assert.Equal(new[] { "CN1", "CN5" }, Notes(loFull, "P"));

            Ldcommon.ldclasslibrary loCrossdealer = moDatabase.SubHo("H01", "B1", "B2", "B3");
            loCrossdealer.gnCrossdealerfilter = 1;
            loCrossdealer.gaSubbranchcode = new[] { "DL8", "DL5", "" };
            // The cross-dealer filter keeps CN5 through DL7's cross dealer DL8 and CN7 through
            // DL5, which has no cross dealer. CN1 under DL9 drops out.
            Assert.Equal(new[] { "CN5", "CN7" }, Notes(loCrossdealer, "P"));
        }
    }
}
