using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Oracle.ManagedDataAccess.Client;

// The error log is one file: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Initmargin.Tests
{
    // A fresh stand-in database a test: the files of src/schema.sql in a temporary folder.
    public class TestDatabase
    {
        /// <summary>
        /// One temporary folder per instance holds the database files and any files a test writes.
        /// xUnit builds a new test class, and so a new database, for each test.
        /// </summary>
        public readonly string gcFolder = Directory.CreateTempSubdirectory("initmargin").FullName;
        private readonly string[] gaSchemas;

        public TestDatabase()
        {
            string lcSchema = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql"));
            // Each schema prefix becomes a database file of its own, attached under that name so
            // "schema.table" resolves. Distinct attaches each schema only once.
            gaSchemas = Regex.Matches(lcSchema, @"CREATE TABLE (\w+)\.").Select(loMatch => loMatch.Groups[1].Value).Distinct().ToArray();
            Execute(lcSchema);
        }

        public void Execute(string tcSql)
        {
            using SqliteConnection loConn = new SqliteConnection("Data Source=" + Path.Combine(gcFolder, "backoffice.db") + ";Pooling=False");
            loConn.Open();
            // Attachments last only for one connection, so each Execute makes them again.
            foreach (string lcName in gaSchemas)
            {
                new SqliteCommand("ATTACH DATABASE '" + Path.Combine(gcFolder, lcName + ".db") + "' AS " + lcName, loConn).ExecuteNonQuery();
            }
            // Seed strings carry several statements joined by ";", and all of them run in this one
            // command.
            new SqliteCommand(tcSql, loConn).ExecuteNonQuery();
        }

        // A head-office session of firm F01 ("ALL" passes every branch filter) on an open connection.
        public Ldcommon.ldclasslibrary Session()
        {
            Ldcommon.ldclasslibrary loLdcommon = new Ldcommon.ldclasslibrary { gcBranchid = "ALL", gcFirmnumber = "F01", gcUserid = "U01", gcFinancialyear = "2026", gnFinancialyear = 2026 };
            loLdcommon.gcConn = new OracleConnection("Data Source=" + Path.Combine(gcFolder, "backoffice.db"));
            loLdcommon.gcConn.Open();
            return loLdcommon;
        }

        // The same session as a user of one branch.
        public Ldcommon.ldclasslibrary OneBranch(string tcBranchid, string tcBranchcode)
        {
            Ldcommon.ldclasslibrary loLdcommon = Session();
            loLdcommon.gcBranchid = tcBranchid;
            loLdcommon.gcBranchcode = tcBranchcode;
            return loLdcommon;
        }

        // The same session as a sub-HO user of the given branch id with a short list of branches.
        public Ldcommon.ldclasslibrary SubHo(string tcBranchid, params string[] taBranches)
        {
            Ldcommon.ldclasslibrary loLdcommon = OneBranch(tcBranchid, "");
            loLdcommon.gnSubho = 1;
            // Lists end with a blank entry. The tests set lists without one to check both forms.
            loLdcommon.gaSubbranchho = taBranches.Append("").ToArray();
            return loLdcommon;
        }

        // A sub-HO user whose list is too long to write out: the database maps the user's branches.
        public Ldcommon.ldclasslibrary LongList(string tcBranchid)
        {
            // Eighty branches are enough to switch the calls to the mapping table.
            return SubHo(tcBranchid, Enumerable.Range(1, 80).Select(lnI => "X" + lnI).ToArray());
        }

        public static List<string> Column(DataTable toTable, string tcColumn)
        {
            // A null table reads as no rows. A DBNull cell becomes "".
            return toTable == null ? new List<string>() : toTable.Rows.Cast<DataRow>().Select(loRow => Convert.ToString(loRow[tcColumn])).ToList();
        }
    }
}
