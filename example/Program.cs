/*
 * Builds SQLite files that the OracleConnection in stubs can open, then runs four Initmargincalc
 * queries against them and prints each result. Main sets gcFolder, attaches one .db file per
 * schema prefix found in schema.sql, and seeds the tables in one command before any session
 * exists. Session opens an OracleConnection on backoffice.db, which attaches those same files by
 * name. Print shows each session's gcErrormessage and the returned rows.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Initmargin;
using Microsoft.Data.Sqlite;
using Oracle.ManagedDataAccess.Client;

// Makes a stand-in database in a temporary folder from src/schema.sql and a few rows,
// then calls the library's four methods and prints what each gives.
class Program
{
    /// <summary>
    /// Set once in Main before any Session call; Session builds every data source from it.
    /// </summary>
    static string gcFolder;

    static void Main()
    {
        gcFolder = Directory.CreateTempSubdirectory("initmargin").FullName;
        string lcSchema = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql"));
        // With pooling off, disposing this connection really closes backoffice.db rather than
        // keeping it in Microsoft.Data.Sqlite's pool.
        using (SqliteConnection loConn = new SqliteConnection("Data Source=" + Path.Combine(gcFolder, "backoffice.db") + ";Pooling=False"))
        {
            loConn.Open();
            // Each distinct schema prefix of a CREATE TABLE, such as client from client.client1,
            // is attached once as <name>.db in this folder, so the qualified tables land in files
            // that OracleConnection.Open later attaches under the same names.
            foreach (string lcName in Regex.Matches(lcSchema, @"CREATE TABLE (\w+)\.").Select(loMatch => loMatch.Groups[1].Value).Distinct())
            {
                // ATTACH creates the file when it doesn't exist yet.
                new SqliteCommand("ATTACH DATABASE '" + Path.Combine(gcFolder, lcName + ".db") + "' AS " + lcName, loConn).ExecuteNonQuery();
            }
            // One command runs the whole schema and every INSERT, since Microsoft.Data.Sqlite
            // executes each statement of the text in turn; dates are written as yyyy-MM-dd
            // HH:mm:ss text, the form OracleConnection's adapter parses back into DateTime.
            new SqliteCommand(lcSchema + @"
INSERT INTO initmargin_master (COLLATERAL_NO, SERIAL_NUMBER, SEG_FLAG, BP_CODE, BP_NAME, CLIENT_CODE, TRAN_BRANCH_CODE, REFERENCE_DATE, MARGIN_AMOUNT)
VALUES ('COL001', 1, 'NSE', 'C001', 'Asha Rao', 'C001', 'B01', '2026-12-01 10:30:00', 50000),
       ('COL002', 1, 'BSE', 'C002', 'Vikram Shah', 'C002', 'B01', '2026-12-03 00:00:00', 25000);
INSERT INTO client2 (firmnumber, branchcode, Clientcode, ClientName, Clientstatus, Loginstatus, Angel_cl_group, Sendtime)
VALUES ('F01', 'B01', 'C001', 'Asha Rao', 1, 1, 'G1', '09:00');
INSERT INTO delivery_inst_margin (clientcode, nMarginamt) VALUES ('C001', 50000);
INSERT INTO VW_DIGITALCONTRACT_LDG_MAST (FIRM_NUMBER, FIN_YEAR, BRANCH_CODE, DOC_NO, DOC_DATE, PARTY_CODE, SETT_NO, SETT_TYPE, PARTY_NAME, MTM_ADJUSTMENT)
VALUES ('F01', 2026, 'B01', 'D1', '2026-12-02 00:00:00', 'C001', 'S1', 'N', 'Asha Rao', 'N');
INSERT INTO VW_DIGITALCONTRACT_SETT_MST (FIRM_NUMBER, FIN_YEAR, BRANCH_CODE) VALUES ('F01', 2026, 'B01');
INSERT INTO VW_DIGITALCONTRACT_ACTIVITY (FIRM_NUMBER, FIN_YEAR, DOC_NO, DOC_DATE, PARTY_CODE, SETT_NO, SETT_TYPE, CONTRACT_NOTE, TRANDATE, SCRIP_CD, DEALER_CODE, STATUS, TRANSACTION_TYPE)
VALUES ('F01', 2026, 'D1', '2026-12-02 00:00:00', 'C001', 'S1', 'N', 'CN001', '2026-12-02 00:00:00', 'INFY', 'DL1', 'ACTIVE', 'NB');
INSERT INTO reltable (accoutcode, accountname, branchcode, exchange, tradesubscode, fedcode) VALUES ('C001', 'Asha Rao', 'B01', 'NSE', 'CM', 'FD1');
INSERT INTO DEALMAST (accoutcode, CARPORATE) VALUES ('C001', 'C001');
INSERT INTO client.client1 (accoutcode, accountname, CARPORATEE, branchcode, fedcode, begdate) VALUES ('C001', 'Asha Rao', 'C001', 'B01', 'FD1', '2020-04-01 00:00:00');
INSERT INTO apmas (acccode) VALUES ('B01');
INSERT INTO unitable (licabbr, exchangesegment, fedcode, branchcode) VALUES ('NSE', 'CM', 'FD1', 'B01');
INSERT INTO angelcommon.brokucc (clientcode, fedcode, branchcode, EXCH, todate, UCCPASSSTATUS) VALUES ('C001', 'FD1', 'B01', 'NSE-CM', '2026-12-01 00:00:00', 'ACTIVE');", loConn).ExecuteNonQuery();
        }

        // Both seeded collaterals fall inside this range: COL001 at 10:30 on 1 December and COL002
        // on 3 December.
        DateTime ldFrom = new DateTime(2026, 12, 1), ldTo = new DateTime(2026, 12, 5);
        using (Initmargincalc loCalc = new Initmargincalc())
        {
            // A fresh session per call: the tests assert that getClientlisttable and
            // CollateralConfirmation leave the session's connection closed.
            Ldcommon.ldclasslibrary loLdcommon = Session();
            Print("CollateralConfirmation", loCalc.CollateralConfirmation(1, "", loLdcommon, "", "", ldFrom, ldTo, "ALL", "", "", ""), loLdcommon);
            loLdcommon = Session();
            Print("Initmargindigclientfilter", loCalc.Initmargindigclientfilter(1, 0, "", "Groupwise", " and 1=1", "", loLdcommon, "", "", "", "", "", gcFolder, ldTo), loLdcommon);
            loLdcommon = Session();
            Print("Initialmargindigitalclifilter", loCalc.Initialmargindigitalclifilter(loLdcommon, "C", 1, ldFrom, ldTo, 0, 1, "", "DSC", gcFolder, new LdAddon.ldclasslibrary()), loLdcommon);
            loLdcommon = Session();
            Print("getClientlisttable", loCalc.getClientlisttable(1, 0, "", "0", " and 1=1", "", loLdcommon, "", "", "", "", ""), loLdcommon);
        }
    }

    // A head-office session: gcBranchid "ALL" passes every branch filter.
    static Ldcommon.ldclasslibrary Session()
    {
        Ldcommon.ldclasslibrary loLdcommon = new Ldcommon.ldclasslibrary { gcBranchid = "ALL", gcFirmnumber = "F01", gcUserid = "U01", gcFinancialyear = "2026", gnFinancialyear = 2026 };
        loLdcommon.gcConn = new OracleConnection("Data Source=" + Path.Combine(gcFolder, "backoffice.db"));
        loLdcommon.gcConn.Open();
        return loLdcommon;
    }

    /// <summary>
    /// Prints the call's message even when the table is null; Convert.ToString turns a DBNull cell
    /// into an empty string.
    /// </summary>
    static void Print(string tcCall, DataTable toTable, Ldcommon.ldclasslibrary toLdcommon)
    {
        Console.WriteLine(tcCall + ": " + toLdcommon.gcErrormessage);
        if (toTable == null) return;
        foreach (DataRow loRow in toTable.Rows)
        {
            Console.WriteLine("  " + string.Join(" | ", Array.ConvertAll(loRow.ItemArray, loValue => Convert.ToString(loValue))));
        }
    }
}
