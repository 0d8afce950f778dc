// Stand-in for ODP.NET (Oracle.ManagedDataAccess) and the Oracle database, which can't run here.
// It keeps ODP.NET's assembly and namespace and only the members Initmargin calls, and hands the
// SQL to SQLite through Microsoft.Data.Sqlite: the connection opens <folder>/<name>.db, attaches
// the folder's other .db files under their names (lcommon.db holds lcommon.folio), and registers
// the Oracle functions and behaviours the project's SQL relies on. Not the real client.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Oracle.ManagedDataAccess.Client
{
    public class OracleConnection
    {
        internal const string gcDateformat = "yyyy-MM-dd HH:mm:ss";
        internal SqliteConnection moConnection;
        private readonly string gcDatasource;

        public OracleConnection(string tcConnectionstring)
        {
            // Only Data Source is read, and it names a SQLite file; other keys such as User Id or
            // Password are ignored here, unlike ODP.NET, which uses them to log on to the server.
            DbConnectionStringBuilder loBuilder = new DbConnectionStringBuilder { ConnectionString = tcConnectionstring };
            gcDatasource = Convert.ToString(loBuilder["Data Source"]);
        }

        public ConnectionState State
        {
            get { return moConnection == null ? ConnectionState.Closed : moConnection.State; }
        }

        public void Open()
        {
            moConnection = new SqliteConnection("Data Source=" + gcDatasource + ";Mode=ReadWrite;Pooling=False");
            moConnection.Open();
            string lcFolder = Path.GetDirectoryName(Path.GetFullPath(gcDatasource));
            foreach (string lcFile in Directory.GetFiles(lcFolder, "*.db"))
            {
                if (Path.GetFullPath(lcFile) == Path.GetFullPath(gcDatasource)) continue;
                SqliteCommand loAttach = moConnection.CreateCommand();
                loAttach.CommandText = "ATTACH DATABASE $file AS \"" + Path.GetFileNameWithoutExtension(lcFile) + "\"";
                loAttach.Parameters.AddWithValue("$file", lcFile);
                loAttach.ExecuteNonQuery();
            }
            SqliteCommand loPragma = moConnection.CreateCommand();
            loPragma.CommandText = "PRAGMA case_sensitive_like = ON";
            loPragma.ExecuteNonQuery();
            // sysdate reads this machine's local clock, whereas Oracle's SYSDATE reads the
            // database server's time.
            moConnection.CreateFunction("sysdate", () => DateTime.Now.ToString(gcDateformat, CultureInfo.InvariantCulture));
            moConnection.CreateFunction("to_date", (object toValue, string tcFormat) => toValue == null ? null : OracleFunctions.ToDate(Convert.ToString(toValue, CultureInfo.InvariantCulture), tcFormat));
            // to_char here only formats dates, whose text must match gcDateformat or yyyy-MM-dd;
            // Oracle's TO_CHAR also formats numbers.
            moConnection.CreateFunction("to_char", (object toValue, string tcFormat) => OracleFunctions.ToChar(toValue, tcFormat));
            // trunc here takes one argument and only cuts dates to midnight; Oracle's TRUNC also
            // accepts a format argument and truncates numbers, which would fail ParseDate here.
            moConnection.CreateFunction("trunc", (object toValue) => toValue == null ? null : OracleFunctions.ParseDate(toValue).ToString("yyyy-MM-dd 00:00:00", CultureInfo.InvariantCulture));
            moConnection.CreateFunction("nvl", (object toValue, object toDefault) => toValue ?? toDefault);
            moConnection.CreateFunction("decode", (object[] taArgs) => OracleFunctions.Decode(taArgs));
        }

        public void Close()
        {
            if (moConnection != null) moConnection.Close();
        }
    }

    public class OracleParameter
    {
        internal readonly string gcName;
        internal readonly object moValue;

        public OracleParameter(string tcName, object toValue)
        {
            gcName = tcName;
            moValue = toValue;
        }
    }

    public class OracleParameterCollection
    {
        internal readonly List<OracleParameter> moList = new List<OracleParameter>();

        public OracleParameter Add(string tcName, object toValue)
        {
            OracleParameter loParameter = new OracleParameter(tcName, toValue);
            moList.Add(loParameter);
            return loParameter;
        }

        public void AddRange(OracleParameter[] taParameters)
        {
            moList.AddRange(taParameters);
        }
    }

    public class OracleCommand
    {
        /// <summary>
        /// BindByName is only stored: parameters always reach SQLite by their names, whereas
        /// ODP.NET binds by position unless BindByName is set to true.
        /// </summary>
        public bool BindByName;
        public OracleParameterCollection Parameters { get; } = new OracleParameterCollection();
        internal readonly string gcCommandtext;
        internal readonly OracleConnection moConnection;

        public OracleCommand(string tcCommandtext, OracleConnection toConnection)
        {
            gcCommandtext = tcCommandtext;
            moConnection = toConnection;
        }
    }

    public class OracleDataAdapter
    {
        public OracleCommand SelectCommand { get; }

        public OracleDataAdapter(string tcCommandtext, OracleConnection toConnection) : this(new OracleCommand(tcCommandtext, toConnection)) { }

        public OracleDataAdapter(OracleCommand toCommand)
        {
            SelectCommand = toCommand;
        }

        // Columns typed as ODP.NET gives them: DATE as DateTime, NUMBER as decimal, the rest as string.
        public int Fill(DataTable toTable)
        {
            // Fill needs the connection already opened here, since moConnection stays null until
            // Open; a DbDataAdapter such as ODP.NET's opens a closed connection itself and closes
            // it again afterwards.
            SqliteCommand loCommand = SelectCommand.moConnection.moConnection.CreateCommand();
            loCommand.CommandText = OracleFunctions.ToSqlite(SelectCommand.gcCommandtext);
            foreach (OracleParameter loParameter in SelectCommand.Parameters.moList)
            {
                loCommand.Parameters.AddWithValue(loParameter.gcName, loParameter.moValue ?? DBNull.Value);
            }
            using (SqliteDataReader loReader = loCommand.ExecuteReader())
            {
                int lnFields = loReader.FieldCount;
                string[] laDeclared = new string[lnFields];
                for (int lnI = 0; lnI < lnFields; lnI++)
                {
                    laDeclared[lnI] = loReader.GetDataTypeName(lnI).ToUpperInvariant();
                }
                List<object[]> loRows = new List<object[]>();
                while (loReader.Read())
                {
                    object[] laValues = new object[lnFields];
                    loReader.GetValues(laValues);
                    loRows.Add(laValues);
                }
                for (int lnI = 0; lnI < lnFields; lnI++)
                {
                    Type loType = typeof(string);
                    object loFirst = loRows.Find(laRow => laRow[lnI] != DBNull.Value)?[lnI];
                    bool llExpression = Array.IndexOf(new[] { "INTEGER", "REAL", "TEXT", "BLOB" }, laDeclared[lnI]) >= 0;
                    if (laDeclared[lnI].Contains("DATE") || (llExpression && loFirst is string lcText && Regex.IsMatch(lcText, @"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d$")))
                    {
                        loType = typeof(DateTime);
                    }
                    else if (laDeclared[lnI].Contains("NUMBER") || (llExpression && (loFirst is long || loFirst is double)))
                    {
                        loType = typeof(decimal);
                    }
                    string lcName = loReader.GetName(lnI), lcUnique = lcName;
                    // Every result column is added anew, with a number appended when the name is
                    // taken, so a second Fill into the same table adds DOC_NO1-style copies; a
                    // DataAdapter fills existing columns of the same name instead.
                    for (int lnN = 1; toTable.Columns.Contains(lcUnique); lnN++) lcUnique = lcName + lnN;
                    toTable.Columns.Add(lcUnique, loType);
                }
                foreach (object[] laValues in loRows)
                {
                    for (int lnI = 0; lnI < lnFields; lnI++)
                    {
                        Type loType = toTable.Columns[lnI].DataType;
                        if (laValues[lnI] == DBNull.Value) continue;
                        laValues[lnI] = loType == typeof(DateTime) ? OracleFunctions.ParseDate(laValues[lnI]) : Convert.ChangeType(laValues[lnI], loType, CultureInfo.InvariantCulture);
                    }
                    toTable.Rows.Add(laValues);
                }
                return loRows.Count;
            }
        }
    }

    internal static class OracleFunctions
    {
        private static readonly Regex moFormattoken = new Regex("YYYY|RRRR|YY|RR|MONTH|MON|MMM|MM|DD|HH24|HH|MI|SS|.", RegexOptions.IgnoreCase);

        internal static DateTime ParseDate(object toValue)
        {
            return DateTime.ParseExact(Convert.ToString(toValue, CultureInfo.InvariantCulture), new[] { OracleConnection.gcDateformat, "yyyy-MM-dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        // As Oracle: a format's MM also takes a month's name, MMM reads as MON and RR as YY.
        internal static string ToDate(string tcValue, string tcFormat)
        {
            int lnPos = 0, lnYear = 1, lnMonth = 1, lnDay = 1, lnHour = 0, lnMinute = 0, lnSecond = 0;
            foreach (Match loToken in moFormattoken.Matches(tcFormat))
            {
                string lcToken = loToken.Value.ToUpperInvariant();
                if (lcToken.StartsWith("M") && lcToken != "MI" && lnPos < tcValue.Length && char.IsLetter(tcValue[lnPos]))
                {
                    int lnStart = lnPos;
                    while (lnPos < tcValue.Length && char.IsLetter(tcValue[lnPos])) lnPos++;
                    string lcMonth = tcValue.Substring(lnStart, Math.Min(3, lnPos - lnStart));
                    lnMonth = Array.FindIndex(CultureInfo.InvariantCulture.DateTimeFormat.AbbreviatedMonthNames, lcName => string.Equals(lcName, lcMonth, StringComparison.OrdinalIgnoreCase)) + 1;
                    continue;
                }
                if (lcToken.Length == 1)
                {
                    if (lnPos < tcValue.Length && !char.IsLetterOrDigit(tcValue[lnPos])) lnPos++;
                    continue;
                }
                int lnDigits = lcToken == "YYYY" || lcToken == "RRRR" || lcToken == "YY" || lcToken == "RR" ? 4 : 2, lnValue = 0, lnRead = 0;
                while (lnRead < lnDigits && lnPos < tcValue.Length && char.IsDigit(tcValue[lnPos]))
                {
                    lnValue = lnValue * 10 + (tcValue[lnPos++] - '0');
                    lnRead++;
                }
                switch (lcToken)
                {
                    // Two-digit years always land in 2000 to 2099, so RR 99 gives 2099; Oracle's
                    // RR gives 1999 while the current year ends in 00 to 49, and its YY takes the
                    // current century.
                    case "YYYY": case "RRRR": case "YY": case "RR": lnYear = lnRead <= 2 ? 2000 + lnValue : lnValue; break;
                    case "DD": lnDay = lnValue; break;
                    case "HH24": case "HH": lnHour = lnValue; break;
                    case "MI": lnMinute = lnValue; break;
                    case "SS": lnSecond = lnValue; break;
                    default: lnMonth = lnValue; break;
                }
            }
            return new DateTime(lnYear, lnMonth, lnDay, lnHour, lnMinute, lnSecond).ToString(OracleConnection.gcDateformat, CultureInfo.InvariantCulture);
        }

        internal static string ToChar(object toValue, string tcFormat)
        {
            if (toValue == null) return null;
            string lcFormat = "";
            foreach (Match loToken in moFormattoken.Matches(tcFormat))
            {
                switch (loToken.Value.ToUpperInvariant())
                {
                    case "YYYY": case "RRRR": lcFormat += "yyyy"; break;
                    case "YY": case "RR": lcFormat += "yy"; break;
                    case "MONTH": lcFormat += "MMMM"; break;
                    case "MON": case "MMM": lcFormat += "MMM"; break;
                    case "MM": lcFormat += "MM"; break;
                    case "DD": lcFormat += "dd"; break;
                    case "HH24": lcFormat += "HH"; break;
                    case "HH": lcFormat += "hh"; break;
                    case "MI": lcFormat += "mm"; break;
                    case "SS": lcFormat += "ss"; break;
                    default: lcFormat += "\\" + loToken.Value; break;
                }
            }
            return ParseDate(toValue).ToString(lcFormat, CultureInfo.InvariantCulture);
        }

        // decode(value, search1, result1, ..., default): null matches null, as in Oracle.
        internal static object Decode(object[] taArgs)
        {
            for (int lnI = 1; lnI + 1 < taArgs.Length; lnI += 2)
            {
                if (Equals(taArgs[0], taArgs[lnI]) || (taArgs[0] != null && taArgs[lnI] != null && Convert.ToString(taArgs[0], CultureInfo.InvariantCulture) == Convert.ToString(taArgs[lnI], CultureInfo.InvariantCulture)))
                {
                    return taArgs[lnI + 1];
                }
            }
            return taArgs.Length % 2 == 0 ? taArgs[taArgs.Length - 1] : null;
        }

        // sysdate becomes a call, each operand of || (a name, bind parameter or string literal) counts
        // NULL as '', and an ORDER BY closing the statement is resolved as Oracle does,
        // against the names of the select list: a term naming a select-list column becomes its position,
        // and one naming two of them is ambiguous (ORA-00960).
        internal static string ToSqlite(string tcSql)
        {
            string lcSql = Regex.Replace(tcSql, @"\bsysdate\b", "sysdate()", RegexOptions.IgnoreCase);
            lcSql = Regex.Replace(lcSql, @"(?<=\|\|\s*)(:?[\w$#.]+|'(?:[^']|'')*')|(:?[\w$#.]+|'(?:[^']|'')*')(?=\s*\|\|)", "ifnull($0,'')");
            char[] laMask = lcSql.ToCharArray();
            int lnDepth = 0;
            char lcQuote = '\0';
            for (int lnI = 0; lnI < laMask.Length; lnI++)
            {
                char lcChar = laMask[lnI];
                bool llInside = lnDepth > 0 || (lcQuote != '\0' && lcChar != lcQuote);
                if (lcQuote != '\0') { if (lcChar == lcQuote) lcQuote = '\0'; }
                else if (lcChar == '\'' || lcChar == '"') lcQuote = lcChar;
                else if (lcChar == '(') llInside = ++lnDepth > 1;
                else if (lcChar == ')') llInside = --lnDepth > 0;
                if (llInside) laMask[lnI] = ' ';
            }
            string lcMask = new string(laMask);
            MatchCollection loOrders = Regex.Matches(lcMask, @"\border\s+by\b", RegexOptions.IgnoreCase);
            Match loSelect = Regex.Match(lcMask, @"\bselect\s+((distinct|all)\s+)?", RegexOptions.IgnoreCase);
            if (loOrders.Count == 0 || !loSelect.Success) return lcSql;
            Match loFrom = Regex.Match(lcMask.Substring(loSelect.Index), @"\bfrom\b", RegexOptions.IgnoreCase);
            int lnListstart = loSelect.Index + loSelect.Length;
            int lnListend = loFrom.Success ? loSelect.Index + loFrom.Index : lnListstart;
            List<string> loExpressions = new List<string>(), loNames = new List<string>();
            foreach (int[] laPart in SplitOnCommas(lcMask, lnListstart, lnListend))
            {
                string lcItem = lcSql.Substring(laPart[0], laPart[1]).Trim();
                Match loAlias = Regex.Match(lcMask.Substring(laPart[0], laPart[1]).Trim(), @"\s(as\s+)?([A-Za-z_][\w$#]*)$", RegexOptions.IgnoreCase);
                string lcExpression = loAlias.Success ? lcItem.Substring(0, lcItem.Length - loAlias.Length).Trim() : lcItem;
                loExpressions.Add(Regex.Replace(lcExpression, @"\s+", "").ToUpperInvariant());
                loNames.Add(loAlias.Success ? loAlias.Groups[2].Value.ToUpperInvariant() : lcExpression.Substring(lcExpression.LastIndexOf('.') + 1).ToUpperInvariant());
            }
            Match loOrder = loOrders[loOrders.Count - 1];
            int lnTermsstart = loOrder.Index + loOrder.Length;
            List<string> loTerms = new List<string>();
            foreach (int[] laPart in SplitOnCommas(lcMask, lnTermsstart, lcSql.Length))
            {
                string lcTerm = lcSql.Substring(laPart[0], laPart[1]);
                Match loTerm = Regex.Match(lcTerm, @"^\s*([\w$#.]+)(.*)$", RegexOptions.Singleline);
                if (loTerm.Success)
                {
                    string lcKey = loTerm.Groups[1].Value.ToUpperInvariant();
                    int lnPosition = loExpressions.IndexOf(lcKey);
                    if (lnPosition < 0 && !lcKey.Contains(".")) lnPosition = loNames.IndexOf(lcKey);
                    // The ambiguity surfaces as InvalidOperationException carrying the ORA-00960
                    // text, whereas ODP.NET raises OracleException with Number 960.
                    if (lnPosition >= 0 && loExpressions[lnPosition] != lcKey && loNames.LastIndexOf(lcKey) != lnPosition) throw new InvalidOperationException("ORA-00960: ambiguous column naming in select list");
                    if (lnPosition >= 0) lcTerm = " " + (lnPosition + 1) + loTerm.Groups[2].Value;
                }
                loTerms.Add(lcTerm);
            }
            return lcSql.Substring(0, lnTermsstart) + string.Join(",", loTerms);
        }

        private static List<int[]> SplitOnCommas(string tcMask, int tnStart, int tnEnd)
        {
            List<int[]> loParts = new List<int[]>();
            int lnFrom = tnStart;
            for (int lnI = tnStart; lnI <= tnEnd; lnI++)
            {
                if (lnI == tnEnd || tcMask[lnI] == ',')
                {
                    loParts.Add(new[] { lnFrom, lnI - lnFrom });
                    lnFrom = lnI + 1;
                }
            }
            return loParts;
        }
    }
}
