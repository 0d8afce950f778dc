/*
 * Checks getClientlisttable against a small fixed set of clients: which rows come back, how they
 * are ordered and narrowed, which joined details each row carries, and what branch-limited
 * sessions see. The constructor seeds every table the query reads into a new TestDatabase. Call
 * wraps the method with its fixed arguments and leaves the order criterion, code and name ranges
 * and client filter to each test; Clients reduces the result to its clientcode column.
 */
using System.Data;
using System.Linq;
using Xunit;

namespace Initmargin.Tests
{
    public class ClientlisttableTests
    {
        private readonly TestDatabase moDatabase = new TestDatabase();

        /// <summary>
        /// C2's UCC status is INACTIVE and C3's exchange is NSE-FO, yet both are listed, as
        /// ListsEachClientWithItsJoinedDetails asserts.
        /// </summary>
        public ClientlisttableTests()
        {
            // The names run the other way from the codes; C4 has no UCC record and is never listed.
            moDatabase.Execute(@"INSERT INTO reltable (accoutcode, accountname, branchcode, exchange, tradesubscode, fedcode, familycode, dealcode, careofdealcode, RELATIONSHIPMGR, srno) VALUES
                ('C1', 'Chitra', 'B1', 'NSE', 'CM', 'FD1', 'FAM1', 'DL1', 'DL2', 'RM1', 1),
                ('C2', 'Bala', 'B2', 'NSE', 'CM', 'FD2', 'FAM2', 'DL1', NULL, NULL, 2),
                ('C3', 'Asha', 'B3', 'NSE', 'CM', 'FD3', 'FAM3', 'DL3', NULL, NULL, 3),
                ('C4', 'Deepa', 'B1', 'NSE', 'CM', 'FD4', 'FAM1', 'DL1', NULL, NULL, 4);
                INSERT INTO DEALMAST VALUES ('C1', 'K1', 'FAM1', 'SF1'), ('C2', 'K2', 'FAM2', NULL), ('C3', 'K3', 'FAM3', NULL), ('C4', 'K4', 'FAM1', NULL);
                INSERT INTO client.client1 (accoutcode, accountname, CARPORATEE, branchcode, fedcode, begdate, REGIONID) VALUES
                ('C1', 'Chitra', 'K1', 'B1', 'FD1', '2020-04-01 00:00:00', 'IN'), ('C2', 'Bala', 'K2', 'B2', 'FD2', NULL, NULL),
                ('C3', 'Asha', 'K3', 'B3', 'FD3', NULL, NULL), ('C4', 'Deepa', 'K4', 'B1', 'FD4', NULL, NULL);
                INSERT INTO apmas VALUES ('B1'), ('B2'), ('B3');
                INSERT INTO BILLTABLE VALUES ('C1', 'HDFC', 'TL1');
                INSERT INTO lcommon.folio VALUES ('FAM1', 'Family One'), ('SF1', 'Dealer One'), ('TL1', 'Team Lead'), ('RM1', 'Relation Manager');
                INSERT INTO NATIONALITYMAS VALUES ('IN', 'INDIAN');
                INSERT INTO unitable VALUES ('NSE', 'CM', 'FD1', 'B1'), ('NSE', 'CM', 'FD2', 'B2'), ('NSE', 'CM', 'FD3', 'B3'), ('NSE', 'CM', 'FD4', 'B1');
                INSERT INTO lcommon.tradsubamst (mapinid, subbranch, tradesubscode, dealcode) VALUES ('F01', 'B1', 'CM', 'DL1');
                INSERT INTO angelcommon.brokucc (clientcode, fedcode, branchcode, EXCH, todate, UCCPASSSTATUS) VALUES
                ('C1', 'FD1', 'B1', 'NSE-CM', '2026-11-01 00:00:00', 'ACTIVE'), ('C2', 'FD2', 'B2', 'NSE-CM', '2026-11-01 00:00:00', 'INACTIVE'),
                ('C3', 'FD3', 'B3', 'NSE-FO', '2026-11-01 00:00:00', 'ACTIVE')");
        }

        private static DataTable Call(Ldcommon.ldclasslibrary toLdcommon, string tcOrdercriteria = "0", string tcStartcode = "", string tcEndcode = "",
            string tcStartname = "", string tcEndname = "", string tcClientfilter = "")
        {
            using (Initmargincalc loCalc = new Initmargincalc())
            {
                return loCalc.getClientlisttable(1, 0, "", tcOrdercriteria, " and 1=1", "", toLdcommon, tcStartcode, tcEndcode, tcStartname, tcEndname, tcClientfilter);
            }
        }

        private static string[] Clients(Ldcommon.ldclasslibrary toLdcommon, string tcOrdercriteria = "0", string tcStartcode = "", string tcEndcode = "",
            string tcStartname = "", string tcEndname = "", string tcClientfilter = "")
        {
            return TestDatabase.Column(Call(toLdcommon, tcOrdercriteria, tcStartcode, tcEndcode, tcStartname, tcEndname, tcClientfilter), "clientcode").ToArray();
        }

        [Fact]
        public void ListsEachClientWithItsJoinedDetails()
        {
            Ldcommon.ldclasslibrary loLdcommon = moDatabase.Session();
            DataTable loTable = Call(loLdcommon);

            Assert.Equal(new[] { "C1", "C2", "C3" }, TestDatabase.Column(loTable, "clientcode"));
            DataRow loRow = loTable.Rows[0];
            // The names match lcommon.folio rows: FAM1 gives Family One, DEALMAST's SF1 gives
            // Dealer One and reltable's RM1 gives Relation Manager; HDFC and TL1 are C1's
            // BILLTABLE values.
            Assert.Equal(("Chitra", "Family One", "Dealer One", "HDFC", "TL1", "Relation Manager"), (loRow["clientname"], loRow["FAMILYNAME"], loRow["DEALERNAME"], loRow["BANKCODE"], loRow["TEAMLEADFCODE"], loRow["RELATIONSHIPNAME"]));
            // begdate 2020-04-01 comes back as the text 01/04/2020, REGIONID IN gives INDIAN, and
            // srno is the decimal 1 because numbers are filled as decimal.
            Assert.Equal(("ACTIVE", "01/04/2020", "INDIAN", "DL1", "DL2", 1m), (loRow["activeinactive"], loRow["openingdate"], loRow["NAME"], loRow["DEALCODE"], loRow["CAREOFDEALCODE"], loRow["srno"]));
            Assert.Equal("INACTIVE", loTable.Rows[1]["activeinactive"]);
            Assert.Equal("Client List fetched successfully. Records fetched - 3", loLdcommon.gcErrormessage);
            // getClientlisttable closes the session's connection before it returns.
            Assert.Equal(ConnectionState.Closed, loLdcommon.gcConn.State);
        }

        [Fact]
        public void OrdersByCodeOrByName()
        {
            Assert.Equal(new[] { "C1", "C2", "C3" }, Clients(moDatabase.Session(), "0"));
            // Criterion 1 sorts by name: Asha, Bala, Chitra are C3, C2, C1.
            Assert.Equal(new[] { "C3", "C2", "C1" }, Clients(moDatabase.Session(), "1"));
        }

        [Fact]
        public void RangesAndTheClientFilterNarrowTheList()
        {
            Assert.Equal(new[] { "C2", "C3" }, Clients(moDatabase.Session(), tcStartcode: "C2", tcEndcode: "C3"));
            // Names Asha to Bala select C3 and C2, still in code order because the criterion stays
            // 0; a start name with an empty end name narrows nothing.
            Assert.Equal(new[] { "C2", "C3" }, Clients(moDatabase.Session(), tcStartname: "Asha", tcEndname: "Bala"));
            Assert.Equal(new[] { "C1", "C2", "C3" }, Clients(moDatabase.Session(), tcStartname: "Asha"));
            // The client filter is SQL condition text; excluding branch B2 drops C2.
            Assert.Equal(new[] { "C1", "C3" }, Clients(moDatabase.Session(), tcClientfilter: "reltable.branchcode <> 'B2'"));
        }

        [Fact]
        public void BranchUsersSeeTheirBranches()
        {
            Assert.Equal(new[] { "C2" }, Clients(moDatabase.OneBranch("1001", "B2")));

            // C4 of B1 stays out here too, since it has no UCC record.
            Assert.Equal(new[] { "C1", "C2" }, Clients(moDatabase.SubHo("1001", "B1", "B2")));

            Ldcommon.ldclasslibrary loFamily = moDatabase.SubHo("1001", "B1", "B2", "B3");
            // With the family filter on, FAM1 and FAM3 keep C1 and C3 and drop C2 of FAM2, even
            // though B2 is among the branches.
            loFamily.gnFamilyfilter = 1;
            loFamily.gaSubbranchcode = new[] { "FAM1", "FAM3", "" };
            Assert.Equal(new[] { "C1", "C3" }, Clients(loFamily));

            // Lists filled to their last entry, with no blank after it.
            Ldcommon.ldclasslibrary loFull = moDatabase.SubHo("1001");
            loFull.gnFamilyfilter = 1;
            loFull.gaSubbranchho = new[] { "B1", "B2", "B3" };
            loFull.gaSubbranchcode = new[] { "FAM1", "FAM3" };
            Assert.Equal(new[] { "C1", "C3" }, Clients(loFull));

            // Once this brokucc row for firm F01, user U01 and sub-branch B3 is added, a LongList
            // session sees only C3, the client of B3.
            moDatabase.Execute("INSERT INTO angelcommon.brokucc (mapinid, userid, subbranchcode) VALUES ('F01', 'U01', 'B3')");
            Assert.Equal(new[] { "C3" }, Clients(moDatabase.LongList("1001")));
        }
    }
}
