/*
 * Builds a filtered client query over client2 joined with delivery_inst_margin, runs it on the
 * shared Oracle connection in loLdcommon, then turns each matched client into a new row appended
 * to a table loaded from angelclientschedulersettingclmst. Caller arguments become bound
 * parameters, while branch, family, dealer and similar restrictions taken from loLdcommon are
 * spliced into the SQL text. The caller must open loLdcommon.gcConn first, and the method closes
 * it on every later exit. Results and failures are reported through the return value and
 * loLdcommon.gcErrormessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Text.RegularExpressions;
using System.IO;
using System.Reflection;
using Oracle.ManagedDataAccess.Client;

namespace Initmargin
{
    public partial class Initmargincalc : BLL.BllDisposable
    {
        /// <summary>
        /// Returns a copy of the scheduler table, holding the existing settings rows plus one new
        /// row per matched client, or null when a check fails or any step throws.
        /// </summary>
        public DataTable Initmargindigclientfilter(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcOrdercriteria,
        string tcFostring, string tcBackend, Ldcommon.ldclasslibrary loLdcommon, string tcStartclientcode, string tcEndclientcode,
        string tcStartclientname, string tcEndclientname, string tcClientfilter, string tcFilepath, DateTime tdTransactiondate) {
            string lcQuery = string.Empty;
            string lcConclient;
            DataTable loDatatable;
            string lcSubbranch;
            string lcFilterconsolidation = "";
            // Collects values for the :p placeholders added to lcConclient; they are attached to
            // the select command before the first fill.
            List<OracleParameter> loParameters = new List<OracleParameter>();

            try
            {
                // A closed connection is rejected before anything else, so opening gcConn is the
                // caller's job; nothing is closed on this path because nothing is open.
                if ((loLdcommon.gcConn.State != ConnectionState.Open))
                {
                    loLdcommon.gcErrormessage = "Not connected to server";
                    return null;
                }

                // On a 64-bit OS the process must also be 64-bit; on a 32-bit OS this check is
                // skipped entirely.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "Run the page in 64bit mode";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        return null;
                    }
                }

                // tcFostring is later appended verbatim to the WHERE clause, so an empty value
                // stops the method before any query is built.
                if (string.IsNullOrEmpty(tcFostring))
                {
                    loLdcommon.gcErrormessage = "The Program must be accessed through a Problemfree F.o. String , Kindly Notify the System Administrator ";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;

                }

                lcConclient = string.Empty;
                // A * in the pattern becomes the SQL wildcard and a trailing % is added, so "AB*C"
                // matches names beginning "AB", any text, then "C". A null tcClientfilter throws
                // here, and the catch block turns that into a null return.
                if (tcClientfilter.Trim() != string.Empty)
                {
                    lcConclient = lcConclient + " and cm.ClientName like :pClientfilter";
                    loParameters.Add(new OracleParameter("pClientfilter", tcClientfilter.Replace("*", "%") + "%"));
                }

                // The code range is applied only when both ends are given; a single bound adds no
                // code condition.
                if (!(string.IsNullOrEmpty(tcStartclientcode)))
                    if (!(string.IsNullOrEmpty(tcEndclientcode)))
                    {
                        lcConclient = lcConclient + "  and cm.ClientCode between :pStartclientcode and :pEndclientcode ";
                        loParameters.Add(new OracleParameter("pStartclientcode", tcStartclientcode));
                        loParameters.Add(new OracleParameter("pEndclientcode", tcEndclientcode));
                    }

                // The same both-ends rule holds for the name range, which is ANDed with the name
                // pattern above when both are present.
                if (!(string.IsNullOrEmpty(tcStartclientname)) && !(string.IsNullOrEmpty(tcEndclientname)))
                {
                    lcConclient = lcConclient + "  and cm.ClientName between :pStartclientname and :pEndclientname ";
                    loParameters.Add(new OracleParameter("pStartclientname", tcStartclientname));
                    loParameters.Add(new OracleParameter("pEndclientname", tcEndclientname));
                }

                loDatatable = new DataTable();

                lcSubbranch = "";

                lcFilterconsolidation = "";

                int i = 0;

                #region branchfilter

                // Branch restrictions apply only to branch ids starting with C other than C00113;
                // any other id leaves lcSubbranch and lcFilterconsolidation empty, so no branch
                // condition is added.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "C")
                {
                    if (loLdcommon.gcBranchid != "C00113")
                    {
                        if (loLdcommon.gnSubho == 1)
                        {
                            i = 0;
                            // Up to 75 sub-branches, or any count for an individual login, are
                            // listed explicitly; larger lists fall back to the firm-and-user
                            // condition in the else branch.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                lcSubbranch = " and (cm.branchcode in (";
                                i = 0;
                                // Each code gets its own IN group closed with null, groups are
                                // joined by OR, and the loop stops at the first blank entry. For
                                // {"B1","B2",""} the result is " and (cm.branchcode in ('B1',
                                // null) or cm.branchcode in ('B2', null))".
                                for (i = 0; (i <= (loLdcommon.gaSubbranchho.Length - 1)); i++)
                                {
                                    lcSubbranch = lcSubbranch + "'" + loLdcommon.gaSubbranchho[i] + "',";

                                    if ((i + 1) <= (loLdcommon.gaSubbranchho.Length - 1))
                                    {
                                        if (loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty)
                                        {
                                            lcSubbranch += " null) or cm.branchcode in (";
                                        }
                                        else
                                        {
                                            lcSubbranch += " null))";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcSubbranch += " null))";
                                    }
                                }

                                // These extra filters are built only in the explicit-list branch.
                                // One column is used for every code: the first set flag in the
                                // else-if chain wins, so the final else is reached only when
                                // gnRelationshipfilter is the flag that is set.
                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                                {

                                    i = 0;

                                    lcFilterconsolidation += " and ( (";
                                    i = 0;
                                    // Each code becomes "(column = 'code' or 1=0)", where 1=0
                                    // absorbs the trailing or without changing the result; groups
                                    // are joined by OR and a blank next entry ends the list. With
                                    // the family flag and {"F1"} this gives " and ( (
                                    // cm.FamilyCode = 'F1' or  1=0 ))".
                                    for (i = 0; (i <= (loLdcommon.gaSubbranchcode.Length - 1)); i++)
                                    {
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {

                                            lcFilterconsolidation += " cm.FamilyCode = '" + loLdcommon.gaSubbranchcode[i] + "' or ";
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {

                                            lcFilterconsolidation += " cm.SubFamilyCode = '" + loLdcommon.gaSubbranchcode[i] + "' or ";
                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {

                                            lcFilterconsolidation += " cm.dealercode = '" + loLdcommon.gaSubbranchcode[i] + "' or ";

                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {

                                            lcFilterconsolidation += " cm.curdealercode = '" + loLdcommon.gaSubbranchcode[i] + "' or ";

                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {

                                            lcFilterconsolidation += "cm.teamleader = '" + loLdcommon.gaSubbranchcode[i] + "' or ";

                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {

                                            lcFilterconsolidation += " cm.introducerbranch = '" + loLdcommon.gaSubbranchcode[i] + "' or ";

                                        }

                                        else
                                        {

                                            lcFilterconsolidation += " cm.RelationshipManager = '" + loLdcommon.gaSubbranchcode[i] + "' or ";

                                        }

                                        if ((i + 1) <= (loLdcommon.gaSubbranchcode.Length - 1))
                                        {
                                            if (loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                            {
                                                lcFilterconsolidation += " 1=0) or (";
                                            }
                                            else
                                            {
                                                lcFilterconsolidation += " 1=0 ))";
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            lcFilterconsolidation += " 1=0 ))";
                                        }
                                    }
                                }

                            }
                            else
                            {
                                // In this branch BranchCode is compared with gcUserid, not with
                                // gcBranchcode, alongside the firm number.
                                lcSubbranch = " AND cm.FirmNumber=";
                                lcSubbranch += "'" + loLdcommon.gcFirmnumber + "'  AND cm.BranchCode = '" + loLdcommon.gcUserid + "'";
                                lcSubbranch += "";
                            }

                        }
                        else
                        {
                            // Without gnSubho the query is limited to the single branch in
                            // gcBranchcode.
                            lcSubbranch = lcSubbranch + "  and cm.branchcode='" + loLdcommon.gcBranchcode + "'";
                        }
                    }
                }

                #endregion branchfilter

                lcQuery = "";

                // distinct drops duplicate rows, and the left outer join keeps clients with no
                // delivery_inst_margin row, whose dim columns come back null.
                lcQuery += "select distinct firmnumber,companycode,branchcode,sysdate as sysdatetime,cm.login,cm.agentcode,parentagentname,agentname,cm.Clientcode";
                lcQuery += ",'01/01/2014' as fromdate ";
                lcQuery += ",to_date('01/01/2014', 'dd/mm/yyyy') as Todate";
                lcQuery += ",Firstname,Lastname";
                lcQuery += ",replace(address1 || ' ' || address2|| ' ' || city|| ' ' || state|| ' ' || country|| ' ' || pincode,'Remark A/c Closed','') as address,";
                lcQuery += "cm.OWN,cm.BUY,cm.SELL,to_date(LastCheckdate,'dd/MM/yyyy') as lastDATE, to_date(cm.LastCheckdate,'dd/MM/yyyy') as LastCheckdate,";
                lcQuery += "cm.Loginstatus ,cm.Clientstatus ,dim.nMarginfo as markmar,dim.nMarginamt as marginamt,dim.nLedbalance as nLedbalance ,cm.Angel_cl_group as Angelgroup,dim.nMarginfactor,sysdate as updatedon,cm.telphoneoffice as telephone,mobile as mobile,email as email";
                lcQuery += ",to_date('01/01/2014', 'dd/mm/yyyy') as ToDate,sysdate as todate1,bill_margin_additional as billmar,Sessionmargin as dateclient,Expiryclientmargin as expclient,clientmurgin as clientmargin,extendclientsessionmargin as extclient,others ";
                lcQuery += ",cm.Sendtime,cm.Date_fr,cm.Date_to,cm.Starttime,cm.Endtime,cm.Workingdays";
                lcQuery += " from client2 cm left outer join delivery_inst_margin dim on cm.clientcode=dim.clientcode";
                lcQuery += " where cm.firmnumber='" + loLdcommon.gcFirmnumber + "'";
                // Only clients with status 1 or 2 and login status 1 or 3 are selected, whatever
                // the other filters say.
                lcQuery += " and cm.Clientstatus in (1,2) and cm.Loginstatus in (1,3)";
                lcQuery = lcQuery + lcConclient;
                // The pieces are appended with nothing between them: bound client filters, then
                // tcFostring, then branch and consolidation text, so each piece must open with its
                // own connector.
                lcQuery = lcQuery + tcFostring + lcSubbranch + lcFilterconsolidation;

                // "Groupwise" sorts by Angelgroup and "Decendingorderbilldate" by Date_to
                // descending; any other value leaves the row order to the database.
                switch (tcOrdercriteria == "Groupwise")
                {
                    case true:
                        {
                            lcQuery += " order by Angelgroup";
                            break;
                        }

                    default:
                        {
                            if (tcOrdercriteria == "Decendingorderbilldate")
                            {
                                lcQuery += " order by Date_to desc";
                            }
                            else
                            {
                                lcQuery += " ";

                            }
                            break;
                        }
                }

                loLdcommon.moDataadapter = new OracleDataAdapter(lcQuery, loLdcommon.gcConn);
                // BindByName is needed because ODP.NET binds by position by default, and the set
                // of :p names present varies with which filters were supplied.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                loLdcommon.moDataadapter.SelectCommand.Parameters.AddRange(loParameters.ToArray());
                loLdcommon.moDataadapter.Fill(loDatatable);

                DataTable loSchedulertable;
                loSchedulertable = new DataTable();
                lcQuery = "";

                // The whole settings table is loaded without a filter, so the returned table keeps
                // every existing settings row as well as the rows appended below; this fill also
                // gives loSchedulertable the column schema that NewRow relies on.
                lcQuery += " Select Clientcode,Reqpath,to_char(date_fr,'dd/MM/yyyy') as frdate,to_char(date_to,'dd/MM/yyyy') as todate,";
                lcQuery += " receivemail,Starttime,Endtime,Options ";
                lcQuery += ",Firmnumber,Financialyear,\"DATE\",Sendto,Condate1,Con1,Con2,Option1,Schedulertype,Scheduler,Sendtime,Date_fr,Date_to,Gmtflag,Workingdays ";
                lcQuery += "from angelclientschedulersettingclmst";
                
                loLdcommon.moDataadapter = new OracleDataAdapter(lcQuery, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loSchedulertable);


                i = 0;

                // Each matched client yields exactly one new row, in the order the first query
                // returned them.
                while (i <= loDatatable.Rows.Count - 1)
                {
                    string lcFilepath = string.Empty;
                    // The image path is tcFilepath, a slash, the transaction date as yyyyMMdd,
                    // then the trimmed client code and ".jpg", with no separator between date and
                    // code.
                    lcFilepath = tcFilepath + "/" + tdTransactiondate.ToString("yyyyMMdd") + Convert.ToString(loDatatable.Rows[i]["Clientcode"]).Trim() + ".jpg";
                    // Rows are only added to the in-memory table; nothing in this method writes
                    // them back to the database.
                    DataRow loRow = loSchedulertable.NewRow();
                    loRow["Firmnumber"] = loLdcommon.gcFirmnumber;
                    loRow["Financialyear"] = loLdcommon.gcFinancialyear;
                    loRow["clientcode"] = loDatatable.Rows[i]["Clientcode"];
                    loRow["Date"] = tdTransactiondate;
                    // Sendto, Options, Con1, Option1, Schedulertype, Scheduler and Gmtflag get
                    // fixed values, while the timing columns are copied from the client2 row.
                    loRow["Sendto"] = "New Berry";
                    loRow["Condate1"] = tdTransactiondate;
                    loRow["Con1"] = "";
                    loRow["Option1"] = "";
                    loRow["Options"] = 0;
                    loRow["Reqpath"] = lcFilepath;

                    loRow["Schedulertype"] = "";
                    loRow["Scheduler"] = "";
                    loRow["Sendtime"] = loDatatable.Rows[i]["Sendtime"];
                    loRow["Date_fr"] = loDatatable.Rows[i]["Date_fr"];
                    loRow["Date_to"] = loDatatable.Rows[i]["Date_to"];
                    loRow["Gmtflag"] = 0;
                    // DataRow lookups by name fall back to case-insensitive matching, so startTime
                    // and endTime land in the Starttime and Endtime columns, as Date does in DATE.
                    loRow["startTime"] = loDatatable.Rows[i]["Starttime"];
                    loRow["endTime"] = loDatatable.Rows[i]["Endtime"];
                    loRow["Workingdays"] = loDatatable.Rows[i]["Workingdays"];

                    // Con2 takes one of two fixed codes depending on whether this client's image
                    // file exists on disk at the moment of the check.
                    if (System.IO.File.Exists(lcFilepath))

                        loRow["Con2"] = "327";

                    else

                        loRow["Con2"] = "820";

                    loSchedulertable.Rows.Add(loRow);
                    i = i + 1;
                }

                // Closing here means a further call needs gcConn reopened by the caller.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                // On success gcErrormessage carries the count of matched clients rather than an
                // error, which is lower than the returned row count because the preloaded settings
                // rows are included.
                loLdcommon.gcErrormessage = "Count: " + loDatatable.Rows.Count.ToString();
                // DefaultView.ToTable builds a new table from the view, so the caller receives a
                // separate copy of the rows.
                return loSchedulertable.DefaultView.ToTable();



            }
            catch (System.Exception excep)
            {
                int lnErrorlineno = 0;
                if ((Regex.IsMatch(excep.StackTrace, "line [0-9]*")) == true)
                {
                    if ((Regex.Match(excep.StackTrace, "line [0-9]*").Index > 0))
                        int.TryParse(Regex.Match(excep.StackTrace, "line [0-9]*").Value.Substring(5), out lnErrorlineno);
                }
                // The message combines the exception text, the name of the current method and the
                // parsed line number, so callers see it through gcErrormessage.
                loLdcommon.gcErrormessage = "Error: " + excep.Message + Environment.NewLine + "Method Name: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " Error Line No: " + lnErrorlineno.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                // lcQuery holds whichever query text was last built when the exception occurred,
                // and is empty if it was thrown before the first query was started.
                loLdcommon.WriteToErrorLog("Method Name: " + System.Reflection.MethodBase.GetCurrentMethod().Name, excep.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcQuery);
                return null;

            }
        }
    }
}
