/*
 * Builds and runs an Oracle query that lists collateral records from initmargin_master for a
 * report, then returns them as a DataTable. CollateralConfirmation checks the shared connection
 * and process bitness, and builds a branch or hierarchy restriction from the session's access
 * settings. It then appends the client, exchange, status-date and margin filters. BindInList turns
 * '#'-separated filter strings into named bind parameters, so every bound value travels in one
 * parameter list that is attached to the adapter's command. Each outcome is reported through
 * loLdcommon.gcErrormessage, and the method returns null on early exit, on an empty result or on
 * an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Oracle.ManagedDataAccess.Client;
namespace Initmargin {
    #region Calling Interface

    public partial class Initmargincalc: BLL.BllDisposable
    {
        /// <summary>
        /// Returns the filled table, or null when the connection is not open, the process is 32-bit
        /// on a 64-bit OS, no rows match, or an exception occurs; the caller reads gcErrormessage
        /// for the reason. Every return after the first check closes loLdcommon.gcConn, so the
        /// caller must reopen it before the next call.
        /// </summary>
        public DataTable  CollateralConfirmation(int tnAngleselection,string tcClientfilter,Ldcommon.ldclasslibrary   loLdcommon,string tcStartclientname,string tcEndclientname,DateTime tdStartTransactiondate,DateTime tdEndTransactiondate,string tcStatus,String tcExchangecode,String tcStartclientcode,String tcEndclientcode)
        {
            // Declared outside the try so the catch block can log whatever SQL text had been built
            // when the failure happened.
            String lcSqlstring = string.Empty;
            string lcBranchcode, lcCompanycode;
            DataTable    loDatatable;
            // Collects every bind parameter from the branch logic, BindInList and the range
            // filters; all of them are attached to the adapter's command in one step just before
            // Fill.
            List<OracleParameter> loParameters = new List<OracleParameter>();

            try
            {
                // This method never opens the connection itself; it only uses one the caller has
                // already opened.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                   loLdcommon.gcErrormessage = "Connection failed.Please Contact Administrator";
                  return (null);
                }
                // A 32-bit process on a 64-bit OS is rejected here, before any query is built.
                if (System.Environment.Is64BitOperatingSystem)
                {
                    if (!System.Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "Execute from 64 bit Folder";
                        if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                        return (null);
                    }
                }
                // Both fragments stay empty unless the branch id selects a restricted view; empty
                // fragments add nothing when they are spliced into the WHERE clause.
                lcBranchcode = "";lcCompanycode = "";
                // A branch id starting with "A" that is not exactly "ALL" triggers restriction;
                // "ALL" or any id with another first letter queries every branch.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "A")
                {
                    if (loLdcommon.gcBranchid != "ALL")
                    {
                        // gnSubho == 1 restricts by a list of sub-branches or by a user access
                        // lookup; any other value restricts to the single gcBranchcode.
                        if (loLdcommon.gnSubho == 1)
                        {
                            int lnI;
                            // Up to 75 sub-branches, or any count for an individual login, are
                            // inlined as an IN list; larger lists switch to the EXISTS lookup in
                            // the else branch.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                // Builds the IN list and stops at the first blank entry after the
                                // first one. Example: {"B1","B2",""} gives " and TRAN_BRANCH_CODE
                                // IN ('B1','B2')": 'B1' is followed by a comma because "B2" is not
                                // blank, and 'B2' is followed by ")" and a break because the next
                                // entry is blank.
                                lcBranchcode = " and TRAN_BRANCH_CODE IN (";
                                for (lnI = 0; lnI <= loLdcommon.gaSubbranchho.Length - 1; lnI++)
                                {
                                    lcBranchcode += "'" + loLdcommon.gaSubbranchho[lnI] + "'";
                                    // The last element of the array closes the list with ")" in
                                    // the else branch below.
                                    if (lnI + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[lnI + 1].Trim() != string.Empty)
                                        {
                                            lcBranchcode += ",";
                                        }
                                        else
                                        {
                                            lcBranchcode += ")";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcBranchcode += ")";
                                    }
                                }
                                // An optional second restriction over gaSubbranchcode, OR-joined
                                // inside one parenthesised group and added alongside the
                                // TRAN_BRANCH_CODE list.
                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                                {
                                    lnI = 0;
                                    lcCompanycode += " and (";
                                    for (lnI = 0; lnI <= loLdcommon.gaSubbranchcode.Length - 1; lnI++)
                                    {
                                        // Only one column is used for the whole loop, chosen by
                                        // first match in this order: family, subfamily, dealer,
                                        // current dealer, team leader, introducer, and otherwise
                                        // Trader_Employee_Code (reached when only the relationship
                                        // flag is set). Example: family flag with {"F1","F2"}
                                        // gives " and (Family_Code IN ('F1') or Family_Code IN
                                        // ('F2'))".
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcCompanycode += "Family_Code IN (" + "'" + loLdcommon.gaSubbranchcode[lnI] + "'" + ")";
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcCompanycode += "Subfamily_Code IN (" + "'" + loLdcommon.gaSubbranchcode[lnI] + "'" + ")";
                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcCompanycode += "Branch_Code IN (" + "'" + loLdcommon.gaSubbranchcode[lnI] + "'" + ")";
                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            lcCompanycode += "SUBBROKER_CODE IN (" + "'" + loLdcommon.gaSubbranchcode[lnI] + "'" + ")";
                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcCompanycode += "Branch_Status IN (" + "'" + loLdcommon.gaSubbranchcode[lnI] + "'" + ")";
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcCompanycode += "Taluk IN (" + "'" + loLdcommon.gaSubbranchcode[lnI] + "'" + ")";
                                        }
                                        else
                                        {
                                            lcCompanycode += "Trader_Employee_Code IN (" + "'" + loLdcommon.gaSubbranchcode[lnI] + "'" + ")";
                                        }
                                        // The same stop-at-first-blank rule as the branch list: "
                                        // or " when the next code is non-blank, ")" and a break
                                        // when it is blank, and ")" after the last element.
                                        if (lnI + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[lnI + 1].Trim() != string.Empty)
                                            {
                                                lcCompanycode += " or ";
                                            }
                                            else
                                            {
                                                lcCompanycode += ")";
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            lcCompanycode += ")";
                                        }

                                    }
                                }
                            }
                            else
                            {
                                // For larger sub-branch lists the filter instead requires that the
                                // user's access rows in UPMSUSR/UPMSACS, for this firm and user
                                // id, match the record on at least one of the columns compared
                                // below.
                                lcBranchcode = "";
                                lcBranchcode = lcBranchcode + " and exists ( SELECT 1 FROM UPMSUSR, UPMSACS WHERE UPMSACS.FIRM_NUMBER = UPMSUSR.FIRM_NUMBER AND UPMSACS.USER_ID = UPMSUSR.USER_ID AND UPMSACS.FIRM_NUMBER = :firmnumber AND UPMSUSR.USER_ID = :userid";
                                loParameters.Add(new OracleParameter("userid", loLdcommon.gcUserid));
                                // Each decode returns the access-row value unchanged whether or
                                // not it is '*', and then compares it with the corresponding
                                // column of T; one equal pair is enough for the EXISTS to succeed.
                                lcBranchcode = lcBranchcode + " AND (decode(STATUS_BROKER_FIRMCODE, '%', '%', STATUS_BROKER_FIRMCODE) = T.STATUS_BROKER_FIRMCODE or decode(Trader_branch_code, '*','*', Trader_branch_code)=T.TRAN_BRAN_BROK_CODE or decode (Subbroker_code,'*','*',SUBBROKER_CODE) = T.SUBBROKER_CODE or decode(family_code, '*', '*', family_code) =T.FAMILY_CODE or decode(Subfamily_Code, '*', '*', Subfamily_Code) = T.SUBFAMILY_CODE or decode(Trader_employee_code, '*', '*', Trader_employee_code) = T.Trader_employee_code or decode(Branch_code, '*', '*', Branch_code) = T.Branch_CODE or decode(Branch_Status, '*', '*', Branch_Status) = T.Branch_Status or decode(Taluk, '*', '*', Taluk) = T.Taluk or decode(User_branch_code, '*', '*', User_branch_code) = T.CUR_BRANCH_CODE or decode(User_branch_code, '*', '*', User_branch_code) = T.TRAN_BRANCH_CODE)) ";
                            }

                        }
                        else
                        {
                            // Single-branch restriction, bound by name rather than inlined.
                            lcBranchcode = " and TRAN_BRANCH_CODE = :branchcode";
                            loParameters.Add(new OracleParameter("branchcode", loLdcommon.gcBranchcode));
                        }
                    }
                }

                loDatatable = new DataTable();
                // Added unconditionally because :firmnumber appears in every SELECT list, in the
                // BARCODE expression; the EXISTS subquery may use it a second time.
                loParameters.Add(new OracleParameter("firmnumber", loLdcommon.gcFirmnumber));
                lcSqlstring = string.Empty;
                // tnAngleselection == 1 selects the wider column list (deposit margin, client and
                // branch codes, serial number, upload and activation audit, collateral type); any
                // other value gets the reduced list. The WHERE filters are the same in both
                // branches.
                if (tnAngleselection == 1)
                {
                    lcSqlstring =" SELECT  T.COLLATERAL_NO,";
                    lcSqlstring = lcSqlstring + "   T.SEG_FLAG,";
                    lcSqlstring = lcSqlstring + "      T.BP_CODE,BP_NAME,T.ORG_REFERENCE_DATE,";
                    lcSqlstring = lcSqlstring + "     T.REFERENCE_DATE,";
                    lcSqlstring = lcSqlstring + "     T.REMARKS,";
                    lcSqlstring = lcSqlstring + "     T.APP_REF_NO,";
                    lcSqlstring = lcSqlstring + "     T.APP_REV_FLAG,";
                    lcSqlstring = lcSqlstring + "     T.STATUS_FLAG,";
                    lcSqlstring = lcSqlstring + "     T.STATUS_BROKER_FIRMCODE,";
                    lcSqlstring = lcSqlstring + "     T.STATUS_ACTIVATED_USER_ID,";
                    lcSqlstring = lcSqlstring + "     T.MARGIN_AMOUNT,";
                    lcSqlstring = lcSqlstring + "     T.DEPOSIT_USERDEFINED_MARGIN,";
                    lcSqlstring = lcSqlstring + "     T.CLIENT_CODE,";
                    lcSqlstring = lcSqlstring + "     T.TRAN_BRAN_BROK_CODE,";
                    lcSqlstring = lcSqlstring + "     T.TRAN_BRANCH_CODE,";
                    lcSqlstring = lcSqlstring + "     T.SERIAL_NUMBER,";
                    lcSqlstring = lcSqlstring + "     T.INTERNAL_BRAN_BROK_CODE, T.INTERNAL_BRANCH_CODE,";
                    lcSqlstring = lcSqlstring + "     T.UPLOADED_BY, T.UPLOADED_DATE_TIME,";
                    lcSqlstring = lcSqlstring + "     T.ACTIVATED_BY, T.ACTIVATED_DATE_TIME,";
                    lcSqlstring = lcSqlstring + "     T.COLLATERAL_TYPE_INDICATOR,";
                    lcSqlstring = lcSqlstring + "     T.COL_TYPE,";
                    lcSqlstring = lcSqlstring + "     T.CUR_BRAN_BROK_CODE, T.CUR_BRANCH_CODE,";
                    // BARCODE is the firm number, collateral number and serial number
                    // concatenated. Example: firm "F", collateral "10", serial "3" give "F103".
                    lcSqlstring = lcSqlstring + " :firmnumber";
                    lcSqlstring = lcSqlstring + "   || T.COLLATERAL_NO";
                    lcSqlstring = lcSqlstring + "          || T.SERIAL_NUMBER";
                    lcSqlstring = lcSqlstring + "      BARCODE";
                    lcSqlstring = lcSqlstring + "  FROM initmargin_master T";
                    lcSqlstring = lcSqlstring + " WHERE ";
                    // The always-true seed lets every optional filter below start with " and".
                    lcSqlstring = lcSqlstring + " 1 = 1";
                    if (string.IsNullOrEmpty(tcClientfilter) == false)
                    {
                        // tcClientfilter is a '#'-separated list that BindInList expands into
                        // :clientfilter0, :clientfilter1, and so on.
                        lcSqlstring = lcSqlstring + " and CLIENT_CODE in (" + BindInList(tcClientfilter, "clientfilter", loParameters) + ")";
                    }
                    // The client-code range is applied only when both bounds are non-empty; one
                    // bound alone adds no filter.
                    if (string.IsNullOrEmpty(tcStartclientcode) == false)
                    {
                        if (string.IsNullOrEmpty(tcEndclientcode) == false)
                        {
                            lcSqlstring = lcSqlstring + "  and BP_CODE between  :startclientcode and :endclientcode";
                            loParameters.Add(new OracleParameter("startclientcode", tcStartclientcode));
                            loParameters.Add(new OracleParameter("endclientcode", tcEndclientcode));
                        }
                    }
                    // The client-name range also needs both bounds, with the same rule as the code
                    // range.
                    if (string.IsNullOrEmpty(tcStartclientname) == false)
                    {
                        if (string.IsNullOrEmpty(tcEndclientname) == false)
                        {
                            lcSqlstring = lcSqlstring + "  and BP_NAME between  :startclientname and :endclientname";
                            loParameters.Add(new OracleParameter("startclientname", tcStartclientname));
                            loParameters.Add(new OracleParameter("endclientname", tcEndclientname));
                        }

                    }
                    if (!string.IsNullOrEmpty(tcExchangecode))
                    {
                        // Exchange codes use the prefix "exchangecode", so their parameter names
                        // never clash with the clientfilter ones in the shared list.
                        lcSqlstring = lcSqlstring + "  and SEG_FLAG in (" + BindInList(tcExchangecode, "exchangecode", loParameters) + ")";
                    }
                    // The branch and hierarchy fragments built above are spliced in here; each
                    // already starts with " and", or is empty.
                    lcSqlstring = lcSqlstring + " " + lcBranchcode + " " + lcCompanycode;
                    // The status value picks which date column is tested against the range: "ALL"
                    // uses reference_date, "ACTIVTED" accepts either the activation date or the
                    // reference date, and any other value uses the upload date.
                    switch (tcStatus.Trim())
                    {
                        case "ALL":
                            // Dates are inlined as text: .NET "dd-MMM-yy" gives the current
                            // culture's month abbreviation, and Oracle's RR mask maps the
                            // two-digit year. trunc drops the time part, so the whole end day is
                            // included.
                            lcSqlstring = lcSqlstring + "  and trunc(reference_date) between to_date('" + tdStartTransactiondate.ToString("dd-MMM-yy") + "','dd-MMM-rr')";
                            lcSqlstring = lcSqlstring + " and to_date('" + tdEndTransactiondate.ToString("dd-MMM-yy") + "','dd-MMM-rr')";
                            break;
                        case "ACTIVTED":
                            lcSqlstring = lcSqlstring + "  and ((trunc(ACTIVATED_DATE_TIME) between to_date('" + tdStartTransactiondate.ToString("dd-MMM-yy") + "','dd-MMM-rr')";
                            lcSqlstring = lcSqlstring + " and to_date('" + tdEndTransactiondate.ToString("dd-MMM-yy") + "','dd-MMM-rr'))";
                            lcSqlstring = lcSqlstring + " or (trunc(reference_date) between to_date('" + tdStartTransactiondate.ToString("dd-MMM-yy") + "','dd-MMM-rr') ";
                            lcSqlstring = lcSqlstring + " and to_date('" + tdEndTransactiondate.ToString("dd-MMM-yy") + "','dd-MMM-rr')))";
                            break;
                        default:
                            lcSqlstring = lcSqlstring + "  and trunc(UPLOADED_DATE_TIME) between to_date('" + tdStartTransactiondate.ToString("dd-MMM-yy") + "','dd-MMM-rr')";
                            lcSqlstring = lcSqlstring + " and to_date('" + tdEndTransactiondate.ToString("dd-MMM-yy") + "','dd-MMM-rr')";
                            break;
                    }
                    // Keeps only rows where at least one of the three amounts is positive; rows
                    // with all of them zero or null are excluded.
                    lcSqlstring = lcSqlstring + "  and ((MARGIN_AMOUNT>0)";
                    lcSqlstring = lcSqlstring + "  OR ((deposit_userdefined_margin)>0) ";
                    lcSqlstring = lcSqlstring + "  OR ((COL_OWN_COM_BASEVALUE)>0))";
                }
                else
                {
                    lcSqlstring = lcSqlstring + " SELECT  T.COLLATERAL_NO,";
                    lcSqlstring = lcSqlstring + "   T.SEG_FLAG,";
                    lcSqlstring = lcSqlstring + "      T.BP_CODE,BP_NAME,T.ORG_REFERENCE_DATE,";
                    lcSqlstring = lcSqlstring + "     T.REFERENCE_DATE,";
                    lcSqlstring = lcSqlstring + "     T.REMARKS,";
                    lcSqlstring = lcSqlstring + "     T.APP_REF_NO,";
                    lcSqlstring = lcSqlstring + "     T.APP_REV_FLAG,";
                    lcSqlstring = lcSqlstring + "     T.STATUS_FLAG,";
                    lcSqlstring = lcSqlstring + "     T.STATUS_BROKER_FIRMCODE,";
                    lcSqlstring = lcSqlstring + "     T.STATUS_ACTIVATED_USER_ID,";
                    lcSqlstring = lcSqlstring + "     T.MARGIN_AMOUNT,";
                    lcSqlstring = lcSqlstring + "     T.CUR_BRAN_BROK_CODE, T.CUR_BRANCH_CODE,";
                    lcSqlstring = lcSqlstring + " :firmnumber";
                    lcSqlstring = lcSqlstring + "   || T.COLLATERAL_NO";
                    lcSqlstring = lcSqlstring + "          || T.SERIAL_NUMBER";
                    lcSqlstring = lcSqlstring + "      BARCODE";
                    lcSqlstring = lcSqlstring + "  FROM initmargin_master T";
                    lcSqlstring = lcSqlstring + " WHERE ";
                    lcSqlstring = lcSqlstring + " 1 = 1";
                    if (string.IsNullOrEmpty(tcClientfilter) == false)
                    {
                        lcSqlstring = lcSqlstring + " and CLIENT_CODE in (" + BindInList(tcClientfilter, "clientfilter", loParameters) + ")";
                    }
                    if (string.IsNullOrEmpty(tcStartclientcode) == false)
                    {
                        if (string.IsNullOrEmpty(tcEndclientcode) == false)
                        {
                            lcSqlstring = lcSqlstring + "  and BP_CODE between  :startclientcode and :endclientcode";
                            loParameters.Add(new OracleParameter("startclientcode", tcStartclientcode));
                            loParameters.Add(new OracleParameter("endclientcode", tcEndclientcode));
                        }
                    }
                    // Same both-bounds rule as the wide branch, written as a single condition.
                    if (string.IsNullOrEmpty(tcStartclientname) == false && string.IsNullOrEmpty(tcEndclientname) == false)
                    {
                        lcSqlstring = lcSqlstring + "  and BP_NAME between  :startclientname and :endclientname";
                        loParameters.Add(new OracleParameter("startclientname", tcStartclientname));
                        loParameters.Add(new OracleParameter("endclientname", tcEndclientname));
                    }
                    if (!string.IsNullOrEmpty(tcExchangecode))
                    {
                        lcSqlstring = lcSqlstring + "  and SEG_FLAG in (" + BindInList(tcExchangecode, "exchangecode", loParameters) + ")";
                    }
                    lcSqlstring = lcSqlstring + " " + lcBranchcode + " " + lcCompanycode;
                    switch (tcStatus.Trim())
                    {
                        case "ALL":
                            lcSqlstring = lcSqlstring + "  and trunc(reference_date) between to_date('" + tdStartTransactiondate.ToString("dd-MMM-yy") + "','dd-MMM-rr')";
                            lcSqlstring = lcSqlstring + " and to_date('" + tdEndTransactiondate.ToString("dd-MMM-yy") + "','dd-MMM-rr')";
                            break;
                        case "ACTIVTED":
                            lcSqlstring = lcSqlstring + "  and ((trunc(ACTIVATED_DATE_TIME) between to_date('" + tdStartTransactiondate.ToString("dd-MMM-yy") + "','dd-MMM-rr')";
                            lcSqlstring = lcSqlstring + " and to_date('" + tdEndTransactiondate.ToString("dd-MMM-yy") + "','dd-MMM-rr'))";
                            lcSqlstring = lcSqlstring + " or (trunc(reference_date) between to_date('" + tdStartTransactiondate.ToString("dd-MMM-yy") + "','dd-MMM-rr') ";
                            lcSqlstring = lcSqlstring + " and to_date('" + tdEndTransactiondate.ToString("dd-MMM-yy") + "','dd-MMM-rr')))";
                            break;
                        default:
                            lcSqlstring = lcSqlstring + "  and trunc(UPLOADED_DATE_TIME) between to_date('" + tdStartTransactiondate.ToString("dd-MMM-yy") + "','dd-MMM-rr')";
                            lcSqlstring = lcSqlstring + " and to_date('" + tdEndTransactiondate.ToString("dd-MMM-yy") + "','dd-MMM-rr')";
                            break;
                    }
                    lcSqlstring = lcSqlstring + "  and ((MARGIN_AMOUNT>0)";
                    lcSqlstring = lcSqlstring + "  OR ((deposit_userdefined_margin)>0) ";
                    lcSqlstring = lcSqlstring + "  OR ((COL_OWN_COM_BASEVALUE)>0))";
                }
                // The adapter is stored on the shared loLdcommon object, so it outlives this call
                // and is replaced by the next one.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstring, loLdcommon.gcConn);
                // Binding by name is required because parameters were added in build order, not
                // query order, and because :firmnumber can appear more than once in the text.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                loLdcommon.moDataadapter.SelectCommand.Parameters.AddRange(loParameters.ToArray());
                loLdcommon.moDataadapter.Fill(loDatatable);
                // An empty result is treated as a failure: the connection is closed and null is
                // returned instead of an empty table.
                if ((loDatatable.Rows.Count <= 0))
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open) {
                    loLdcommon.gcConn.Close(); }
                     loLdcommon.gcErrormessage = "No records found";
                    return (null);
                }
                // On success gcErrormessage holds a row-count message rather than an error, so
                // callers cannot judge the outcome from it being non-empty.
                loLdcommon.gcErrormessage = "Total recods loaded:" + loDatatable.Rows.Count.ToString();

                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                // The table name is set only on the success path, which is the only path that
                // returns a table.
                loDatatable.TableName = "InitMarginData";
                return (loDatatable);
            }

            catch (Exception loException)
            {
                // Stays 0 when no line number can be taken from the stack trace.
                int lnlinenoindex = 0;
                // Looks for a stack frame containing the marker text "Ldoea@" and, when the match
                // is not at the very start, parses the digits that immediately follow the marker's
                // first occurrence as a line number.
                if (System.Text.RegularExpressions.Regex.IsMatch(loException.StackTrace, @"[ ]+at[ ]+[^\\]*Ldoea@")==true)
                {
                    if (System.Text.RegularExpressions.Regex.Match(loException.StackTrace, @"[ ]+at[ ]+[^\\]*Ldoea@").Index > 0)
                    {
                        int.TryParse(System.Text.RegularExpressions.Regex.Match(loException.StackTrace.Substring(loException.StackTrace.IndexOf("Ldoea@", 0) + 6), "^[0-9]+").Value, out lnlinenoindex);
                    }
                }
                // GetCurrentMethod here yields this method's own name, CollateralConfirmation.
                loLdcommon.gcErrormessage = "Error at Program:" + loException.Message + Environment.NewLine + "Method Name:" + System.Reflection.MethodBase.GetCurrentMethod().Name + "Line No.:" + lnlinenoindex.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                // The log entry gets the stack trace, the composed message, the firm, the user id
                // joined with the login IP, and the partial or complete SQL text.
                loLdcommon.WriteToErrorLog("CALLERROR", loException.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlstring);
                return (null);
            }
        }

        /// <summary>
        /// Expands a list string into bind placeholders and appends one parameter per value to
        /// toParameters. Example: "'A#B'" with prefix "clientfilter" adds clientfilter0="A" and
        /// clientfilter1="B" and returns ":clientfilter0,:clientfilter1".
        /// </summary>
        private static string BindInList(string tcList, string tcPrefix, List<OracleParameter> toParameters)
        {
            string lcList = tcList.Trim();
            // Removes one pair of enclosing single quotes only when both ends have one, so a
            // quoted list and a bare list produce the same values.
            if (lcList.Length >= 2 && lcList.StartsWith("'") && lcList.EndsWith("'"))
            {
                lcList = lcList.Substring(1, lcList.Length - 2);
            }
            // A list with no '#' yields one value, and therefore one placeholder.
            string[] laValues = lcList.Split('#');
            List<string> loNames = new List<string>();
            for (int lnI = 0; lnI < laValues.Length; lnI++)
            {
                string lcName = tcPrefix + lnI.ToString();
                // Doubled single quotes inside a value collapse to one, because the value is bound
                // as a parameter rather than written into the SQL text.
                toParameters.Add(new OracleParameter(lcName, laValues[lnI].Replace("''", "'")));
                loNames.Add(":" + lcName);
            }
            return string.Join(",", loNames);
        }

    }
    #endregion
}
