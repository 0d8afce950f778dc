/*
 * Checks CollateralConfirmation over the window 1 to 5 December 2026: which deposits each status
 * picks and by which date, the barcode and column sets it returns, and how client and exchange
 * lists, code and name ranges and branch-limited sessions narrow the rows. The constructor seeds
 * four collaterals. Call passes the fixed dates along with each test's other arguments, and
 * Collaterals sorts the returned COLLATERAL_NO values so the assertions don't depend on row order.
 */
using System;
using System.Data;
using Xunit;

namespace Initmargin.Tests
{
    public class CollateralConfirmationTests
    {
        private readonly TestDatabase moDatabase = new TestDatabase();

        public CollateralConfirmationTests()
        {
            // K1 by reference date (late on the last day), K2 by upload and activation only,
            // K3 by reference date with only an own-commodity value, K4 in the dates with no value at all.
            moDatabase.Execute(@"INSERT INTO initmargin_master (COLLATERAL_NO, SERIAL_NUMBER, CLIENT_CODE, BP_CODE, BP_NAME, SEG_FLAG,
                TRAN_BRANCH_CODE, FAMILY_CODE, REFERENCE_DATE, UPLOADED_DATE_TIME, ACTIVATED_DATE_TIME, MARGIN_AMOUNT, DEPOSIT_USERDEFINED_MARGIN, COL_OWN_COM_BASEVALUE) VALUES
                ('K1', 1, 'C1', 'C1', 'Asha', 'NSE', 'B1', 'FAM1', '2026-12-05 18:30:00', '2026-11-20 00:00:00', NULL, 500, 0, 0),
                ('K2', 2, 'C2', 'C2', 'Bala', 'BSE', 'B2', 'FAM2', '2026-11-20 00:00:00', '2026-12-02 10:00:00', '2026-12-03 09:00:00', 0, 300, 0),
                ('K3', 1, 'C3', 'C3', 'Chitra', 'MCX', 'B3', 'FAM3', '2026-12-02 00:00:00', '2026-11-20 00:00:00', NULL, 0, 0, 700),
                ('K4', 1, 'C4', 'C4', 'Deepa', 'NSE', 'B1', 'FAM1', '2026-12-03 00:00:00', '2026-12-03 00:00:00', NULL, 0, 0, 0)");
        }

        private static DataTable Call(Ldcommon.ldclasslibrary toLdcommon, string tcStatus, int tnAngleselection = 1, string tcClientfilter = "", string tcExchangecode = "",
            string tcStartcode = "", string tcEndcode = "", string tcStartname = "", string tcEndname = "")
        {
            using (Initmargincalc loCalc = new Initmargincalc())
            {
                return loCalc.CollateralConfirmation(tnAngleselection, tcClientfilter, toLdcommon, tcStartname, tcEndname, new DateTime(2026, 12, 1), new DateTime(2026, 12, 5), tcStatus, tcExchangecode, tcStartcode, tcEndcode);
            }
        }

        private string[] Collaterals(Ldcommon.ldclasslibrary toLdcommon, string tcStatus = "ACTIVTED", string tcClientfilter = "", string tcExchangecode = "",
            string tcStartcode = "", string tcEndcode = "", string tcStartname = "", string tcEndname = "")
        {
            string[] laCodes = TestDatabase.Column(Call(toLdcommon, tcStatus, 1, tcClientfilter, tcExchangecode, tcStartcode, tcEndcode, tcStartname, tcEndname), "COLLATERAL_NO").ToArray();
            Array.Sort(laCodes);
            return laCodes;
        }

        [Fact]
        public void ReturnsTheDepositsOfTheDatesWithTheirBarcode()
        {
            // K5 has no serial number: its barcode is firm and collateral number, as Oracle's || gives.
            moDatabase.Execute("INSERT INTO initmargin_master (COLLATERAL_NO, CLIENT_CODE, REFERENCE_DATE, MARGIN_AMOUNT) VALUES ('K5', 'C5', '2026-12-04 00:00:00', 100)");
            Ldcommon.ldclasslibrary loLdcommon = moDatabase.Session();
            // K4 is dropped although its reference date lies in the window, since all its amounts
            // are 0; K2's reference date, 20 November, is outside it.
            DataTable loTable = Call(loLdcommon, "ALL");

            // K1's reference time, 18:30 on 5 December, still counts, so the end date covers the
            // whole last day.
            Assert.Equal(new[] { "K1", "K3", "K5" }, TestDatabase.Column(loTable, "COLLATERAL_NO"));
            Assert.Equal("InitMarginData", loTable.TableName);
            // The barcode is firm, collateral number and serial: F01 + K1 + 1.
            Assert.Equal("F01K11", loTable.Rows[0]["BARCODE"]);
            Assert.Equal("F01K5", loTable.Rows[2]["BARCODE"]);
            Assert.Equal(500m, loTable.Rows[0]["MARGIN_AMOUNT"]);
            Assert.Equal("Total recods loaded:3", loLdcommon.gcErrormessage);
            // The method closes the session's connection before it returns.
            Assert.Equal(ConnectionState.Closed, loLdcommon.gcConn.State);
        }

        [Fact]
        public void EachStatusReadsItsOwnDate()
        {
            Assert.Equal(new[] { "K1", "K3" }, Collaterals(moDatabase.Session(), "ALL"));
            // ACTIVTED keeps K1 and K3 and adds K2 by its activation on 3 December; UPLOADED takes
            // only K2, uploaded on 2 December, since K1 and K3 were uploaded on 20 November.
            Assert.Equal(new[] { "K1", "K2", "K3" }, Collaterals(moDatabase.Session(), "ACTIVTED"));
            Assert.Equal(new[] { "K2" }, Collaterals(moDatabase.Session(), "UPLOADED"));
        }

        [Fact]
        public void AngleOneGivesTheFullColumnsAndAnyOtherTheShortOnes()
        {
            // Selection 1 gives the full column set and 2 the short one; row 1's barcode is the
            // same in both.
            DataTable loFull = Call(moDatabase.Session(), "ALL", 1), loShort = Call(moDatabase.Session(), "ALL", 2);

            Assert.True(loFull.Columns.Contains("DEPOSIT_USERDEFINED_MARGIN") && loFull.Columns.Contains("UPLOADED_DATE_TIME"));
            Assert.False(loShort.Columns.Contains("DEPOSIT_USERDEFINED_MARGIN") || loShort.Columns.Contains("UPLOADED_DATE_TIME"));
            Assert.Equal(loFull.Rows[1]["BARCODE"], loShort.Rows[1]["BARCODE"]);
            Assert.Equal("InitMarginData", loShort.TableName);
        }

        [Fact]
        public void ListsAndRangesNarrowTheRows()
        {
            // A client list is codes joined by #, with or without enclosing single quotes.
            Assert.Equal(new[] { "K2", "K3" }, Collaterals(moDatabase.Session(), tcClientfilter: "'C2#C3'"));
            Assert.Equal(new[] { "K1", "K2" }, Collaterals(moDatabase.Session(), tcClientfilter: "C1#C2"));
            // NSE#MCX keeps K1 and K3; K4 is NSE too but has no value.
            Assert.Equal(new[] { "K1", "K3" }, Collaterals(moDatabase.Session(), tcExchangecode: "NSE#MCX"));
            Assert.Equal(new[] { "K2", "K3" }, Collaterals(moDatabase.Session(), tcStartcode: "C2", tcEndcode: "C3"));
            // A start code without an end code narrows nothing, so K1 of C1 stays.
            Assert.Equal(new[] { "K1", "K2", "K3" }, Collaterals(moDatabase.Session(), tcStartcode: "C2"));
            Assert.Equal(new[] { "K1", "K2" }, Collaterals(moDatabase.Session(), tcStartname: "Asha", tcEndname: "Bala"));

            Ldcommon.ldclasslibrary loLdcommon = moDatabase.Session();
            // When nothing matches, the method returns null rather than an empty table and sets
            // the message to No records found.
            Assert.Null(Call(loLdcommon, "ALL", 2, "C9"));
            Assert.Equal("No records found", loLdcommon.gcErrormessage);
        }

        [Fact]
        public void BranchUsersSeeTheirBranches()
        {
            Assert.Equal(new[] { "K2" }, Collaterals(moDatabase.OneBranch("A01", "B2")));

            // K4 of B1 is still left out, having no value.
            Assert.Equal(new[] { "K1", "K2" }, Collaterals(moDatabase.SubHo("A01", "B1", "B2")));

            Ldcommon.ldclasslibrary loFamily = moDatabase.SubHo("A01", "B1", "B2", "B3");
            loFamily.gnFamilyfilter = 1;
            // Family codes FAM2 and FAM3 drop K1 of FAM1 even though B1 is among the branches.
            loFamily.gaSubbranchcode = new[] { "FAM2", "FAM3", "" };
            Assert.Equal(new[] { "K2", "K3" }, Collaterals(loFamily));

            // Lists filled to their last entry, with no blank after it.
            Ldcommon.ldclasslibrary loFull = moDatabase.SubHo("A01");
            loFull.gnFamilyfilter = 1;
            loFull.gaSubbranchho = new[] { "B1", "B2", "B3" };
            loFull.gaSubbranchcode = new[] { "FAM2", "FAM3" };
            Assert.Equal(new[] { "K2", "K3" }, Collaterals(loFull));

            // After U01 of firm F01 is given branch B3 in UPMSUSR and UPMSACS, a LongList session
            // sees only K3; the client list test sets up the same grant through brokucc instead.
            moDatabase.Execute("INSERT INTO UPMSUSR VALUES ('F01', 'U01'); INSERT INTO UPMSACS (FIRM_NUMBER, USER_ID, USER_BRANCH_CODE) VALUES ('F01', 'U01', 'B3')");
            Assert.Equal(new[] { "K3" }, Collaterals(moDatabase.LongList("A01")));
        }
    }
}
