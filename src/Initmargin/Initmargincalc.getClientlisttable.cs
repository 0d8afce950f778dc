/*
 * Builds and runs an Oracle query that returns a client list as a DataTable. The list can be
 * narrowed by code and name ranges, by a filter string from the caller, and by branch and family,
 * dealer or manager restrictions read from the shared ldclasslibrary object. That object supplies
 * the connection, the data adapter, the branch settings and the error message field. The
 * connection must already be open, and every return after the first check closes it if it is open.
 * A failure returns null with gcErrormessage set, and the catch block also writes an error log
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Data;
using System.Data.SqlClient;
using Oracle.ManagedDataAccess.Client;
using System.Text.RegularExpressions;
using BLL;
using Microsoft.SqlServer.Server;
using Ldcommon;
using System.Reflection;
using System.Data.Common;

namespace Initmargin {
    public partial class Initmargincalc: BllDisposable {
        /// <summary>
        /// Returns the filled table on success and null on any failure, with the reason in
        /// loLdcommon.gcErrormessage. tcFostring is appended as-is after the other filters, so it
        /// must carry its own leading connector such as " and ". tcOrdercriteria "1" sorts by
        /// client name, and any other value sorts by client code.
        /// </summary>
        public DataTable getClientlisttable(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcOrdercriteria, string tcFostring, string tcBackend, ldclasslibrary loLdcommon, string tcStartclientcode, string tcEndclientcode, string tcStartclientname, string tcEndclientname, string tcClientfilter) {
            // Declared outside the try so the catch block can log whatever SQL text was built
            // before the exception.
            string loSQl = string.Empty;
            try {
                // The method does not open the connection itself, so the caller must open it
                // before calling.
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open) {
                    loLdcommon.gcErrormessage = "Problem While Connecting to Backend Exiting...";
                    return null;
                }
                // On a 64-bit OS, a 32-bit process gets an error message and the connection is
                // closed before the method returns.
                if (Environment.Is64BitOperatingSystem) {
                    if (!Environment.Is64BitProcess) {
                        loLdcommon.gcErrormessage = "Go to Properties of EXE and uncheck prefer 32 bit";
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open) {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                // A null or empty tcFostring stops the method here, because that string is
                // concatenated straight into the WHERE clause further down.
                if (string.IsNullOrEmpty(tcFostring)) {
                    loLdcommon.gcErrormessage = "Failed to Generate Family Subbranch / Subfamily Codes Exiting...";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                string lcOtherfilters = string.Empty;
                // tcClientfilter must not be null: Trim on null throws and sends control to the
                // catch block. A non-blank value is added verbatim behind " and ".
                if (tcClientfilter.Trim() != string.Empty) {
                    lcOtherfilters = lcOtherfilters + " and " + tcClientfilter + "";
                }
                // A range is applied only when both ends are given, so a single bound is ignored.
                // Single quotes are doubled to keep each value inside its SQL literal. For
                // example, A001 and A099 give " and reltable.accoutcode between 'A001' and
                // 'A099'".
                if (!string.IsNullOrEmpty(tcStartclientcode) && !string.IsNullOrEmpty(tcEndclientcode)) {
                    lcOtherfilters = lcOtherfilters + " and reltable.accoutcode between '" + tcStartclientcode.Replace("'", "''") + "' and '" + tcEndclientcode.Replace("'", "''") + "'";
                }
                if (!string.IsNullOrEmpty(tcStartclientname) && !string.IsNullOrEmpty(tcEndclientname)) {
                    lcOtherfilters = lcOtherfilters + " and reltable.accountname between '" + tcStartclientname.Replace("'", "''") + "' and '" + tcEndclientname.Replace("'", "''") + "'";
                }

                DataTable loClidt = new DataTable();
                string lcBranchfilter = "";
                string lcFoCond = "";
                int j = 0;
                // Branch and family restrictions apply only when gcBranchid starts with "1".
                // Otherwise both filter strings stay empty and no branch condition is added. An
                // empty gcBranchid makes Substring throw.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "1") {
                    if (loLdcommon.gcBranchid != "0000000000") {
                        // When gnSubho is 1, the user covers a set of sub-branches. Otherwise the
                        // query is limited to the single gcBranchcode.
                        if (loLdcommon.gnSubho == 1) {
                            j = 0;
                            // Up to 75 sub-branches, or any count for an individual login, are
                            // written inline as an IN list. Larger sets switch to the subquery on
                            // brokucc.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1) {
                                lcBranchfilter = " and reltable.branchcode in (";
                                // Each code is quoted and followed by a comma. At the first blank
                                // entry, or after the last one, the list is closed with '' and
                                // ")", which absorbs the trailing comma. For example,
                                // {"B1","B2",""} gives " and reltable.branchcode in
                                // ('B1','B2','')".
                                for (j = 0; j <= loLdcommon.gaSubbranchho.Length - 1; j++) {
                                    lcBranchfilter = lcBranchfilter + "'" + loLdcommon.gaSubbranchho[j] + "',";
                                    if (j + 1 <= loLdcommon.gaSubbranchho.Length - 1) {
                                        if (loLdcommon.gaSubbranchho[j + 1].Trim() != string.Empty) {
                                            lcBranchfilter = lcBranchfilter + "";
                                        } else {
                                            lcBranchfilter = lcBranchfilter + "'')";
                                            break;
                                        }
                                    } else {
                                        lcBranchfilter = lcBranchfilter + "'')";
                                    }
                                }
                                // Only one column is used for every code, chosen in this order:
                                // family, subfamily, dealer, care-of dealer, team leader,
                                // introducer, then relationship manager. So if several flags are
                                // 1, the first match in that order wins.
                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1) {
                                    j = 0;
                                    lcFoCond += " and (";
                                    // Conditions are joined by " or " and ended with "1=0)". That
                                    // term is false, so it absorbs the trailing " or " without
                                    // widening the match. For example, family codes F1 and F2 give
                                    // " and (reltable.familycode= 'F1' or reltable.familycode=
                                    // 'F2' or 1=0)". The loop stops at the first blank entry that
                                    // follows a code.
                                    for (j = 0; j <= loLdcommon.gaSubbranchcode.Length - 1; j++) {
                                        if (loLdcommon.gnFamilyfilter == 1) {
                                            lcFoCond = lcFoCond + "reltable.familycode= '" + loLdcommon.gaSubbranchcode[j] + "'" + " or ";
                                        } else if (loLdcommon.gnSubFamilyfilter == 1) {
                                            lcFoCond = lcFoCond + "reltable.subfamilycode = '" + loLdcommon.gaSubbranchcode[j] + "'" + " or ";
                                        } else if (loLdcommon.gnDealerfilter == 1) {
                                            lcFoCond = lcFoCond + "reltable.dealcode = '" + loLdcommon.gaSubbranchcode[j] + "'" + " or ";
                                        } else if (loLdcommon.gnCurDealerfilter == 1) {
                                            lcFoCond = lcFoCond + "reltable.careofdealcode = '" + loLdcommon.gaSubbranchcode[j] + "'" + " or ";
                                        } else if (loLdcommon.gnTeamleaderfilter == 1) {
                                            // The team leader code is matched on BILLTABLE rather
                                            // than reltable, so the comparison depends on the
                                            // BILLTABLE join in the main query.
                                            lcFoCond = lcFoCond + "BILLTABLE.TEAMLEADCODE = '" + loLdcommon.gaSubbranchcode[j] + "'" + " or ";
                                        } else if (loLdcommon.gnIntroducerfilter == 1) {
                                            lcFoCond = lcFoCond + "reltable.introducercode = '" + loLdcommon.gaSubbranchcode[j] + "'" + " or ";
                                        } else {
                                            lcFoCond = lcFoCond + "reltable.RELATIONSHIPMGR = '" + loLdcommon.gaSubbranchcode[j] + "'" + " or ";
                                        }
                                        if (j + 1 <= loLdcommon.gaSubbranchcode.Length - 1) {
                                            if (loLdcommon.gaSubbranchcode[j + 1].Trim() != string.Empty) {
                                                lcFoCond = lcFoCond + "";
                                            } else {
                                                lcFoCond = lcFoCond + "1=0)";
                                                break;
                                            }
                                        } else {
                                            lcFoCond = lcFoCond + "1=0)";
                                        }
                                    }
                                }

                            } else {
                                // For large sub-branch sets, the allowed branches are read at
                                // query time from brokucc, using the firm number and user id.
                                lcBranchfilter = " and reltable.branchcode in (";
                                lcBranchfilter = lcBranchfilter + "select subbranchcode from angelcommon.brokucc where mapinid =  '" + loLdcommon.gcFirmnumber + "' and userid = '" + loLdcommon.gcUserid + "')";

                            }
                        } else {
                            // Without sub-branch mapping, clients are restricted to the user's own
                            // branch code.
                            lcBranchfilter = lcBranchfilter + " and reltable.branchcode = '" + loLdcommon.gcBranchcode + "'";
                        }
                    }
                }

                // The DISTINCT select is wrapped in an outer SELECT * so the later ORDER BY can
                // use the aliases clientcode and clientname.
                loSQl = " select * from (Select distinct a.accoutcode clientcode,a.accountname clientname,p.ACTDEACTREASON,p.ACTDEACTDESC,p.ACTDEACTDATE,";
                loSQl = loSQl + "  a.BSECODE, a.NSECODE,   A.MCXCODE,A.NCDEXCODE,BILLTABLE.BANKCODE, FO.FCODE as  SUBFAMILYCODE,FO.FNAME as SUBFAMILYNAME,FOFAMILY.fcode as FAMILYCODE,FOFAMILY.FNAME FAMILYNAME,";
                loSQl = loSQl + " A.MOBILE MOBILE, A.EMAIL EMAIL, A.PANNO PAN,";
                loSQl = loSQl + " A.branchcode,a.fedcode,a.SEGMENT, N.NAME,  to_char(a.begdate, 'dd/mm/yyyy') openingdate, p.UCCPASSSTATUS as activeinactive,";
                loSQl = loSQl + " reltable.DEALCODE, reltable.CAREOFDEALCODE, a.INTRODUCERCODE, FODEALER.FNAME AS DEALERNAME,";
                loSQl = loSQl + "";
                loSQl = loSQl + " BILLTABLE.TEAMLEADCODE,TEAMLEAD.FCODE AS TEAMLEADFCODE,";
                loSQl = loSQl + " RELATIONSHIPMGR ,RELMGR.FNAME RELATIONSHIPNAME, reltable.srno ";
                loSQl = loSQl + " FROM";
                loSQl = loSQl + "  reltable ";
                loSQl = loSQl + " LEFT JOIN DEALMAST ON DEALMAST.accoutcode=reltable.accoutcode";
                loSQl = loSQl + " LEFT jOIN client.client1 A ON DEALMAST.CARPORATE=A.CARPORATEE";
                loSQl = loSQl + " INNER JOIN apmas ON apmas.acccode = a.branchcode";
                loSQl = loSQl + " LEFT JOIN BILLTABLE ON BILLTABLE.accoutcode=reltable.accoutcode";
                loSQl = loSQl + " LEFT  JOIN lcommon.folio FO ON reltable.familycode=FO.FCODE";
                loSQl = loSQl + " LEFT  JOIN lcommon.folio FOFAMILY ON DEALMAST.FAMILYCODE=FOFAMILY.FCODE";
                loSQl = loSQl + " LEFT  JOIN lcommon.folio FODEALER ON DEALMAST.SUBFAMILYCODE=FODEALER.FCODE";
                loSQl = loSQl + " LEFT  JOIN lcommon.folio TEAMLEAD ON BILLTABLE.TEAMLEADCODE=TEAMLEAD.FCODE ";
                loSQl = loSQl + " LEFT  JOIN NATIONALITYMAS N ON N.nationid=a.REGIONID";
                loSQl = loSQl + " LEFT OUTER JOIN";
                loSQl = loSQl + " (";
                // Subquery P groups brokucc by fedcode and status columns and rewrites 'NSE-CM' to
                // 'NSECM' and 'NSE-FO' to 'NSEFO'. It is joined to the client on fedcode, and its
                // activation fields feed the output columns.
                loSQl = loSQl + " SELECT fedcode, max(todate) todate, ACTDEACTREASON, ACTDEACTDESC, ACTDEACTDATE, UCCPASSSTATUS,  BRANCHCODE,  REPLACE(REPLACE(EXCH,'NSE-CM','NSECM'),'NSE-FO','NSEFO')  ";
                loSQl = loSQl + " EXCH FROM angelcommon.brokucc GROUP BY fedcode, ACTDEACTREASON, ACTDEACTDESC, ACTDEACTDATE, UCCPASSSTATUS, BRANCHCODE, EXCH";
                loSQl = loSQl + " ) P";
                loSQl = loSQl + " ON p.FEDCODE = A.FEDCODE";
                loSQl = loSQl + "  ";
                loSQl = loSQl + " Inner join ";
                loSQl = loSQl + " unitable";
                // The inner join to unitable keeps only reltable rows whose exchange, segment,
                // fedcode and branch all have a matching unitable row.
                loSQl = loSQl + " On unitable.licabbr = reltable.exchange and unitable.exchangesegment = reltable.tradesubscode";
                loSQl = loSQl + " and unitable.fedcode = reltable.fedcode";
                loSQl = loSQl + " and unitable.branchcode = reltable.branchcode";
                loSQl = loSQl + " LEFT JOIN";
                loSQl = loSQl + " lcommon.folio RELMGR ON reltable.RELATIONSHIPMGR=RELMGR.FCODE";
                // The trade subscription rows are limited to the current firm number before being
                // joined on sub-branch and trade subscription code.
                loSQl = loSQl + " left join (select carporate, subbranch,dealcode,careofdealcode,tradesubscode,ratetable,familycode from lcommon.tradsubamst where mapinid='" + loLdcommon.gcFirmnumber + "') TS ON TS.SUBBRANCH=A.BRANCHCODE ";
                loSQl = loSQl + " AND TS.TRADESUBSCODE=reltable.tradesubscode";
                loSQl = loSQl + " inner join";
                loSQl = loSQl + " (";
                loSQl = loSQl + " SELECT fedcode, max(todate) todate,branchcode, clientcode,";
                loSQl = loSQl + " REPLACE(REPLACE(EXCH,'NSE-CM','NSECM'),'NSE-FO','NSEFO')";
                loSQl = loSQl + " EXCH,UCCPASSSTATUS,ACTDEACTREASON,ACTDEACTDESC,ACTDEACTDATE";
                loSQl = loSQl + " FROM angelcommon.brokucc GROUP BY fedcode, branchcode, clientcode, EXCH, UCCPASSSTATUS, ACTDEACTREASON, ACTDEACTDESC, ACTDEACTDATE";
                // The "WHERE 1 = 1" lets every appended fragment start with " and " whether or not
                // any fragment comes before it.
                loSQl = loSQl + " ) U ON U.clientcode=reltable.accoutcode WHERE 1 = 1";
                loSQl = loSQl + " " + lcOtherfilters;
                // Fragments are added in this order: code and name ranges, the caller's fragment,
                // the branch filter, then the family or dealer condition. Each supplies its own
                // leading " and ".
                loSQl = loSQl + tcFostring + lcBranchfilter + lcFoCond;
                loSQl = loSQl + " ) ";
                if (tcOrdercriteria == "0") {
                    loSQl = loSQl + " ORDER BY clientcode";
                } else if (tcOrdercriteria == "1") {
                    loSQl = loSQl + " ORDER BY clientname";
                } else {
                    loSQl = loSQl + " ORDER BY clientcode";
                }
                // The adapter is stored on the shared object. Fill appends the result rows to
                // loClidt over the already-open connection.
                loLdcommon.moDataadapter = new OracleDataAdapter(loSQl, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loClidt);
                // On success the message reports the row count, for example "Records fetched -
                // 42".
                loLdcommon.gcErrormessage = "Client List fetched successfully. Records fetched - " + loClidt.Rows.Count.ToString();
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open) {
                    loLdcommon.gcConn.Close();
                }
                return loClidt;
            } catch (Exception e) {
                int lnLinenumber = 0;
                if (Regex.IsMatch(e.StackTrace, @":line [0-9]+")) {
                    if (Regex.Match(e.StackTrace, @":line [0-9]+").Index > 0) {
                        lnLinenumber = Convert.ToInt32(Regex.Match(e.StackTrace, @":line [0-9]+").Value.Substring(6));
                    }
                }
                loLdcommon.gcErrormessage = "Error occured while fetching clients" + e.Message + System.Environment.NewLine + "Error occured in" + MethodBase.GetCurrentMethod().Name + " Line number - " + lnLinenumber.ToString();
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open) {
                    loLdcommon.gcConn.Close();
                }
                // The log entry passes the user id joined directly to the login IP address, plus
                // the SQL text built up to the point of failure.
                loLdcommon.WriteToErrorLog("Error at " + MethodBase.GetCurrentMethod().Name, e.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, loSQl);
                return null;
            }

        }
    }
}
