/*
 * Builds and runs an Oracle query over the digital contract views, then turns every returned row
 * into a row of a document table that carries a PDF path and a flag showing whether that PDF
 * already exists on disk. The branch and dealer restrictions come first, as SQL fragments built
 * from the session arrays and flags on loLdcommon. Those fragments are then spliced into either a
 * single select or a union of two selects, depending on tnAngleselection. The document table's
 * columns come from an empty schema query, and the file path in each row depends on the provider
 * name passed in. Errors and the row count are reported through loLdcommon.gcErrormessage, and
 * once the connection check has passed, every return path closes loLdcommon.gcConn if it is still
 * open.
 */
using System;
using System.Data;
using System.IO;
using Oracle.ManagedDataAccess.Client;

namespace Initmargin
{
    public partial class Initmargincalc : BLL.BllDisposable
    {
        #region Getdigitalmargin
        /// <summary>
        /// Returns null on any failure or empty result, with the reason left in
        /// loLdcommon.gcErrormessage. Otherwise it returns one document row per query row. When
        /// tnAngleselection is 1 a single select is run; any other value runs a union whose second
        /// half adds ledger rows marked for MTM adjustment. tnSortorder 1 sorts by party first and
        /// any other value sorts by date first. tnOnlyclients 1 narrows the result to one
        /// transaction type. The caller must open loLdcommon.gcConn beforehand.
        /// </summary>
        public DataTable Initialmargindigitalclifilter(Ldcommon.ldclasslibrary loLdcommon, string tcClientFilter, int tnSortorder, DateTime tdStartdate, DateTime tdEnddate, int tnOnlyclients, int tnAngleselection, string tcClientnamefilter, string tcDigitalprovider, string tcFilepath, LdAddon.ldclasslibrary loLdAddon)
        {
            // Starts as null so the catch block can pass whatever SQL has been built so far to the
            // error log; that is null if the failure happens before the query text exists.
            string lcSqlCommand = null;
            DataTable loDatatable;
            // These four fragments all stay empty unless the branch checks below fill them, and
            // empty fragments add no branch or dealer restriction to the query.
            string lcWhereclausebranch, lcWhereclauseholder, lcBranchclausedealer, lcDealercodeclause;
            DataTable loDocumenttable;
            try
            {
                // The method never opens the connection itself. It only checks the state, and it
                // leaves a closed connection as it is.
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = ("Server connection not available, please contact to the system administrator");
                    return null;
                }

                // On a 64-bit OS a 32-bit process is turned away with a message and the connection
                // is closed. On a 32-bit OS this check is skipped entirely.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = ("Run this reports with 64 bit Report");
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }

                loDatatable = new DataTable();

                lcWhereclausebranch = string.Empty;
                lcWhereclauseholder = string.Empty;
                lcBranchclausedealer = string.Empty;
                lcDealercodeclause = string.Empty;
                // The branch restriction applies only when gcBranchid starts with "H" and is not
                // exactly "H100"; any other id leaves every branch fragment empty. An empty
                // gcBranchid makes Substring throw, which ends up in the catch block.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "H")
                {
                    if (loLdcommon.gcBranchid != ("H100"))
                    {
                        // gnSubho 1 selects a restriction over several branches. Any other value
                        // restricts the query to the single branch bound as :pcBranchcode.
                        if (loLdcommon.gnSubho == 1)
                        {
                            var i = 0;
                            // The plain | evaluates both conditions. An inline IN list is built
                            // when there are at most 75 sub-branch entries or when
                            // gnIndividuallogin is 1; otherwise the else branch below uses a
                            // subquery keyed on firm and user.
                            if (loLdcommon.gaSubbranchho.Length <= 75 | loLdcommon.gnIndividuallogin == 1)
                            {
                                // Each list is seeded with '-1' and a comma, so the first real
                                // code can follow directly. Example: gaSubbranchho {"B1","B2",""}
                                // produces "and LEDGER1.BRANCH_CODE IN ('-1','B1','B2')", because
                                // the blank third entry closes the list after B2.
                                lcWhereclausebranch = "and LEDGER1.BRANCH_CODE IN ('-1',";
                                lcWhereclauseholder = "and BANK_ACNO IN ('-1',";
                                lcBranchclausedealer = "and DLP_DEALER_BRANCH.BRANCH_CODE IN ('-1',";
                                i = 0;
                                // The same code is appended to all three fragments, so the
                                // ledger-branch, BANK_ACNO and dealer-branch lists always hold the
                                // same codes.
                                for (i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                                {
                                    lcWhereclausebranch = lcWhereclausebranch + "'" + loLdcommon.gaSubbranchho[i] + "'";
                                    lcWhereclauseholder = lcWhereclauseholder + "'" + loLdcommon.gaSubbranchho[i] + "'";
                                    lcBranchclausedealer = lcBranchclausedealer + "'" + loLdcommon.gaSubbranchho[i] + "'";

                                    // If another entry follows, the list stays open only when that
                                    // entry is not blank. A blank next entry closes the list and
                                    // breaks, so trailing blank entries act as padding and are
                                    // never quoted into the SQL.
                                    if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if ((loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty))
                                        {
                                            lcWhereclausebranch = lcWhereclausebranch + ",";
                                            lcWhereclauseholder = lcWhereclauseholder + ",";
                                            lcBranchclausedealer = lcBranchclausedealer + ",";
                                        }
                                        else
                                        {
                                            lcWhereclausebranch = lcWhereclausebranch + ")";
                                            lcWhereclauseholder = lcWhereclauseholder + ")";
                                            lcBranchclausedealer = lcBranchclausedealer + ")";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // Reached when the last array entry has been appended; it
                                        // closes all three lists.
                                        lcWhereclausebranch = lcWhereclausebranch + ")";
                                        lcWhereclauseholder = lcWhereclauseholder + ")";
                                        lcBranchclausedealer = lcBranchclausedealer + ")";
                                    }
                                }
                                // The dealer clause is built only when at least one of these eight
                                // filter flags is 1, and it then uses the codes in gaSubbranchcode
                                // rather than the sub-branch array.
                                if (loLdcommon.gnFamilyfilter == 1 | loLdcommon.gnSubFamilyfilter == 1 | loLdcommon.gnDealerfilter == 1 | loLdcommon.gnTeamleaderfilter == 1 | loLdcommon.gnIntroducerfilter == 1 | loLdcommon.gnRelationshipfilter == 1 | loLdcommon.gnCurDealerfilter == 1 | loLdcommon.gnCrossdealerfilter == 1)
                                {
                                    i = 0;

                                    // The clause opens an outer parenthesis plus an IN list seeded
                                    // with '-1'. Every code is appended with its own trailing
                                    // comma, and the list is finished with "'-1'))", which closes
                                    // both the IN list and the outer parenthesis.
                                    lcDealercodeclause += " and (TDEALER_INFO.DEALER_CODE IN ('-1',";
                                    for (i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                    {
                                        // Every branch except the cross-dealer one appends the
                                        // same text. Because of this ordering, the cross-dealer
                                        // form is used only when the family, sub-family, dealer
                                        // and current-dealer flags are all 0, even if the
                                        // team-leader or introducer flags are also set.
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcDealercodeclause = lcDealercodeclause + "'" + loLdcommon.gaSubbranchcode[i] + "',";
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcDealercodeclause = lcDealercodeclause + "'" + loLdcommon.gaSubbranchcode[i] + "',";
                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcDealercodeclause = lcDealercodeclause + "'" + loLdcommon.gaSubbranchcode[i] + "',";

                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            lcDealercodeclause = lcDealercodeclause + "'" + loLdcommon.gaSubbranchcode[i] + "',";
                                        }
                                        else if (loLdcommon.gnCrossdealerfilter == 1)
                                        {
                                            // Closes the current IN list, ORs in an equality on
                                            // CROSS_DEALER for this code and opens a new IN list.
                                            // Example: codes {"D1"} give " and
                                            // (TDEALER_INFO.DEALER_CODE IN ('-1','D1') or
                                            // TDEALER_INFO.CROSS_DEALER='D1' or
                                            // TDEALER_INFO.DEALER_CODE IN ('-1','-1'))".
                                            lcDealercodeclause = lcDealercodeclause + "'" + loLdcommon.gaSubbranchcode[i] + "') or TDEALER_INFO.CROSS_DEALER='" + loLdcommon.gaSubbranchcode[i] + "' or TDEALER_INFO.DEALER_CODE IN ('-1',";
                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcDealercodeclause = lcDealercodeclause + "'" + loLdcommon.gaSubbranchcode[i] + "',";
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcDealercodeclause = lcDealercodeclause + "'" + loLdcommon.gaSubbranchcode[i] + "',";
                                        }
                                        else
                                        {
                                            lcDealercodeclause = lcDealercodeclause + "'" + loLdcommon.gaSubbranchcode[i] + "',";
                                        }
                                        // Example with the family filter and codes {"D1","D2"}:
                                        // step 0 adds 'D1', and since D2 is not blank nothing more
                                        // is added. Step 1 adds 'D2', is the last entry, and
                                        // closes the list, giving " and (TDEALER_INFO.DEALER_CODE
                                        // IN ('-1','D1','D2','-1'))".
                                        if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if ((loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty))
                                            {
                                                // The comma was already appended together with the
                                                // code, so nothing needs to be added here.
                                                lcDealercodeclause = lcDealercodeclause + "";
                                            }
                                            else
                                            {
                                                // A blank next code ends the list early with the
                                                // closing '-1' element, the same way as the branch
                                                // lists above.
                                                lcDealercodeclause = lcDealercodeclause + "'-1'))";
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            lcDealercodeclause = lcDealercodeclause + "'-1'))";
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Used when the list is too long for an inline IN. Branch codes
                                // come from TBANK_BRANCHCLIENT_MAPPING for the firm and user, and
                                // :pcUserid is bound later only because this text contains it.
                                lcWhereclausebranch = "and LEDGER1.BRANCH_CODE ";
                                lcWhereclausebranch = lcWhereclausebranch + " in (SELECT BRANCH_CODE FROM TBANK_BRANCHCLIENT_MAPPING WHERE FIRM_NUMBER = :pcFirmnumber AND USER_ID = :pcUserid ";
                                lcWhereclausebranch = lcWhereclausebranch + ")";

                                lcWhereclauseholder = "and BANK_ACNO ";
                                lcWhereclauseholder = lcWhereclauseholder + " in (SELECT BRANCH_CODE FROM TBANK_BRANCHCLIENT_MAPPING WHERE FIRM_NUMBER = :pcFirmnumber AND USER_ID = :pcUserid ";
                                lcWhereclauseholder = lcWhereclauseholder + ")";

                                lcBranchclausedealer = "and DLP_DEALER_BRANCH.BRANCH_CODE ";
                                lcBranchclausedealer = lcBranchclausedealer + " in (SELECT BRANCH_CODE FROM TBANK_BRANCHCLIENT_MAPPING WHERE FIRM_NUMBER = :pcFirmnumber AND USER_ID = :pcUserid ";
                                lcBranchclausedealer = lcBranchclausedealer + ")";
                            }
                        }
                        else
                        {
                            // One bound value, loLdcommon.gcBranchcode, restricts the ledger
                            // branch, BANK_ACNO in the party subquery and the dealer-branch column
                            // alike.
                            lcWhereclausebranch = "and LEDGER1.BRANCH_CODE IN (:pcBranchcode)";
                            lcWhereclauseholder = "and BANK_ACNO IN (:pcBranchcode)";
                            lcBranchclausedealer = "and DLP_DEALER_BRANCH.BRANCH_CODE IN (:pcBranchcode)";
                        }
                    }
                }

                // Both forms start from the same select list, joins and filters. The else form
                // repeats them as the first half of a UNION, so edits to one select usually have
                // to be copied into the other two.
                if (tnAngleselection == 1)
                {
                    // The document loop below reads CONTRACT_NOTE, TEMPLATE, DPID, ACCOUNT_TYPE,
                    // BANK_ACNO, IFSC_CODE, PARTY_CODE and BRANCH_CODE from the result by name, so
                    // those columns and aliases must stay in the list.
                    lcSqlCommand = "SELECT DISTINCT LEDGER1.FIRM_NUMBER,DLP_ACTIVITY.AC_NOTE, ";
                    lcSqlCommand = lcSqlCommand + "DLP_ACTIVITY.SETT_NO,DLP_ACTIVITY.SETT_TYPE,'' AS FILLER, ";
                    lcSqlCommand = lcSqlCommand + "TDEALER_INFO.PRIMARY_EMAIL__C,TDEALER_INFO.PRIMARY_PHONE__C,CONTRACT_NOTE,DLP_ACTIVITY.TRANDATE, ";
                    lcSqlCommand = lcSqlCommand + "ltrim(DLP_ACTIVITY.SCRIP_CD) AS PROSCRIP_CD, ";
                    lcSqlCommand = lcSqlCommand + "ISIN_CODE,SCRIP_NAME,DLP_DOCINFO.ATTACH_LINK,DLP_DOCINFO.INTERNET_ORDER_ID,LEDGER1.PARTY_CODE,LEDGER1.BALANCE, ";
                    lcSqlCommand = lcSqlCommand + "NOTIONAL,NOTIONAL_RATE,LEDGER1.PARTY_NAME,LEGAL_NAME,LEDGER_DEPOSITORY,COMM_MEDIUM,ADDRESS1,ADDRESS2,ADDRESS3, ";
                    lcSqlCommand = lcSqlCommand + "LEDGER1.CITY,TAXDOW,TAXPER,TAXTYP,PARTY_POSCODE,PARTY_STATE,PARTY_EMAIL,PARTY_PHONE, ";
                    // This constant becomes PAGE_EDESC in every document row.
                    lcSqlCommand = lcSqlCommand + "'1-Contract Confirmation' AS TEMPLATE, ";
                    // The dealer code is replaced by BILL_PARTY_CODE with a '-REM' suffix when the
                    // BG party matches the ledger party, both BG amounts are non-zero and the slab
                    // type is '3'. For example, a bill party 'C1' yields 'C1-REM'. The same
                    // expression is repeated in the TDEALER_INFO join so the dealer details match
                    // this computed code.
                    lcSqlCommand = lcSqlCommand + "case when (DLP_ACTIVITY.BG_PARTY_CODE is not null and DLP_ACTIVITY.BG_CLIENT_SPLIT <> 0 and DLP_ACTIVITY.BG_SLAB_AMOUNT <> 0 ";
                    lcSqlCommand = lcSqlCommand + "and DLP_ACTIVITY.BG_PARTY_CODE = LEDGER1.PARTY_CODE ";
                    lcSqlCommand = lcSqlCommand + "AND DLP_ACTIVITY.BG_SLAB_TYPE = '3') ";
                    lcSqlCommand = lcSqlCommand + "then BILL_PARTY_CODE||'-REM' else DLP_ACTIVITY.DEALER_CODE END AS DEALER_CODE, ";
                    lcSqlCommand = lcSqlCommand + "DLP_ACTIVITY.STATUS,DLP_ACTIVITY.TAXONAMT,DLP_ACTIVITY.TRANSACTION_TYPE,ROUND(DLP_ACTIVITY.QUANTITY,0) AS QUANTITY,DLP_ACTIVITY.MARKET_RATE,";
                    // BROKERAGE_AMT adds brokerage, notional expense, notional STT and other
                    // charges, then subtracts DEALER_SHARE_AMT when DEALER_SHARE is 1. For
                    // example, 100 + 5 + 2 + 3 with a dealer share of 10 gives 100. In Oracle a
                    // null in any addend makes the whole sum null.
                    lcSqlCommand = lcSqlCommand + "(DLP_ACTIVITY.BROKERAGE_AMT + DLP_ACTIVITY.NOTIONAL_EXPENSE + NOTIONAL_STT + DLP_ACTIVITY.OTHER_AMT + ";
                    lcSqlCommand = lcSqlCommand + " CASE WHEN DLP_ACTIVITY.DEALER_SHARE = 1 THEN (DLP_ACTIVITY.DEALER_SHARE_AMT * -1) else 0 END) AS BROKERAGE_AMT, ";
                    lcSqlCommand = lcSqlCommand + "DLP_ACTIVITY.STT_AMT,CGST,SGST,IGST,";
                    lcSqlCommand = lcSqlCommand + "TCS_AMT,";
                    lcSqlCommand = lcSqlCommand + "NET_AMT,'' AS NEWS_CATEGORY,'' AS BORROWER_NAME,'' AS INVESTOR_NAME,'' AS LOCKIN_PERIOD, ";
                    // SUPPLIERID is the literal '-2' followed by the dealer PAN. When the left
                    // join finds no dealer, Oracle's || skips the null and the value is just '-2'.
                    lcSqlCommand = lcSqlCommand + "'' AS INTRODUCER_CODE,'' AS RELATIONSHIP,'' AS INVESTOR_NAME,'-2'||TDEALER_INFO.PAN_NO AS SUPPLIERID,";
                    lcSqlCommand = lcSqlCommand + "'' AS BYBACK_STARTDATE,'' AS BYBACK_ENDDATE, ";
                    //'--hence FAMILY_CODE no need to join with DLP_DEALER after taking view
                    lcSqlCommand = lcSqlCommand + "FAMILY_CODE, ";
                    lcSqlCommand = lcSqlCommand + "'' DEALER_BRANCH,'' AS SERVICE_CATEGORY, ";
                    lcSqlCommand = lcSqlCommand + "'' AS BRANCH_ADD1, ";
                    lcSqlCommand = lcSqlCommand + "'' AS BRANCH_ADD2, ";
                    lcSqlCommand = lcSqlCommand + "'' AS BRANCH_ADD3, ";
                    lcSqlCommand = lcSqlCommand + "'' AS BRANCH_CITY, ";
                    lcSqlCommand = lcSqlCommand + "'' AS BRANCH_STATE, ";
                    lcSqlCommand = lcSqlCommand + "'' AS BRANCH_POSCODE, ";
                    lcSqlCommand = lcSqlCommand + "LEDGER1.BRANCH_CODE,BILL_PARTY_CODE,LIVE_AC_FLAG,DLP_ACTIVITY.PARENT_NODE,DLP_ACTIVITY.CHILD_NODE,DLP_ACTIVITY.ACK_STATUS, ";
                    lcSqlCommand = lcSqlCommand + "LEDGER1.IFSC_CODE,LEDGER1.BANK_ACNO,LEDGER1.DPID,LEDGER1.ACCOUNT_TYPE ";
                    // The ledger view is inner joined to the settlement master on firm, year and
                    // branch, and to the activity view on seven keys, so a ledger row appears only
                    // when matching activity exists. DISTINCT in the select collapses identical
                    // rows these joins produce.
                    lcSqlCommand = lcSqlCommand + "FROM VW_DIGITALCONTRACT_LDG_MAST LEDGER1 ";
                    lcSqlCommand = lcSqlCommand + "INNER JOIN ";
                    lcSqlCommand = lcSqlCommand + "VW_DIGITALCONTRACT_SETT_MST SETT_MST ";
                    lcSqlCommand = lcSqlCommand + "ON LEDGER1.FIRM_NUMBER=SETT_MST.FIRM_NUMBER ";
                    lcSqlCommand = lcSqlCommand + "AND LEDGER1.FIN_YEAR=SETT_MST.FIN_YEAR ";
                    lcSqlCommand = lcSqlCommand + "AND LEDGER1.BRANCH_CODE=SETT_MST.BRANCH_CODE ";
                    lcSqlCommand = lcSqlCommand + "INNER JOIN VW_DIGITALCONTRACT_ACTIVITY DLP_ACTIVITY ";
                    lcSqlCommand = lcSqlCommand + "ON LEDGER1.FIRM_NUMBER=DLP_ACTIVITY.FIRM_NUMBER ";
                    lcSqlCommand = lcSqlCommand + "AND LEDGER1.FIN_YEAR=DLP_ACTIVITY.FIN_YEAR ";
                    lcSqlCommand = lcSqlCommand + "AND LEDGER1.DOC_NO=DLP_ACTIVITY.DOC_NO ";
                    lcSqlCommand = lcSqlCommand + "AND LEDGER1.DOC_DATE=DLP_ACTIVITY.DOC_DATE ";
                    lcSqlCommand = lcSqlCommand + "AND LEDGER1.PARTY_CODE=DLP_ACTIVITY.PARTY_CODE ";
                    lcSqlCommand = lcSqlCommand + "AND LEDGER1.SETT_NO=DLP_ACTIVITY.SETT_NO ";
                    lcSqlCommand = lcSqlCommand + "AND LEDGER1.SETT_TYPE=DLP_ACTIVITY.SETT_TYPE ";
                    // The broker-info, document-info and dealer joins are outer joins, so rows
                    // without a match in them are kept, with nulls in those columns (ATTACH_LINK,
                    // the dealer e-mail and phone, and so on).
                    lcSqlCommand = lcSqlCommand + "LEFT OUTER JOIN VW_DIGITALCONTRACT_DBKRINFO DLP_DBKRINFO ";
                    lcSqlCommand = lcSqlCommand + "ON DLP_DBKRINFO.FIRM_NUMBER=SETT_MST.FIRM_NUMBER ";
                    lcSqlCommand = lcSqlCommand + "AND DLP_DBKRINFO.FIN_YEAR=SETT_MST.FIN_YEAR ";
                    lcSqlCommand = lcSqlCommand + "AND DLP_DBKRINFO.DOC_NO=SETT_MST.DOC_NO ";
                    lcSqlCommand = lcSqlCommand + "AND DLP_DBKRINFO.DOC_DATE=SETT_MST.DOC_DATE ";
                    lcSqlCommand = lcSqlCommand + "AND DLP_DBKRINFO.SETT_NO=SETT_MST.SETT_NO ";
                    lcSqlCommand = lcSqlCommand + "AND DLP_DBKRINFO.PARTY_CODE=SETT_MST.PARTY_CODE ";
                    lcSqlCommand = lcSqlCommand + "LEFT OUTER JOIN VW_DIGITALCONTRACT_DOCINFO DLP_DOCINFO ";
                    lcSqlCommand = lcSqlCommand + "ON DLP_ACTIVITY.FIRM_NUMBER=DLP_DOCINFO.FIRM_NUMBER ";
                    lcSqlCommand = lcSqlCommand + "AND DLP_ACTIVITY.FIN_YEAR=DLP_DOCINFO.FIN_YEAR ";
                    lcSqlCommand = lcSqlCommand + "AND DLP_ACTIVITY.SETT_NO=DLP_DOCINFO.SETT_NO ";
                    lcSqlCommand = lcSqlCommand + "AND DLP_ACTIVITY.TRANDATE=DLP_DOCINFO.TRANDATE ";
                    lcSqlCommand = lcSqlCommand + "AND DLP_ACTIVITY.PARTY_CODE=DLP_DOCINFO.PARTY_CODE ";
                    lcSqlCommand = lcSqlCommand + "LEFT OUTER JOIN vw_digital_dealer TDEALER_INFO ON TDEALER_INFO.FIRM_NUMBER = LEDGER1.FIRM_NUMBER ";
                    lcSqlCommand = lcSqlCommand + "AND TDEALER_INFO.DEALER_CODE = case when (DLP_ACTIVITY.BG_PARTY_CODE is not null and DLP_ACTIVITY.BG_CLIENT_SPLIT <> 0 and DLP_ACTIVITY.BG_SLAB_AMOUNT <> 0 ";
                    lcSqlCommand = lcSqlCommand + "and DLP_ACTIVITY.BG_PARTY_CODE = LEDGER1.PARTY_CODE ";
                    lcSqlCommand = lcSqlCommand + "AND DLP_ACTIVITY.BG_SLAB_TYPE = '3') ";
                    lcSqlCommand = lcSqlCommand + "then BILL_PARTY_CODE||'-REM' else ";
                    lcSqlCommand = lcSqlCommand + "DLP_ACTIVITY.DEALER_CODE END ";
                    // Always true, so every filter that follows can start with "and" whether or
                    // not the optional ones are added.
                    lcSqlCommand = lcSqlCommand + "Where '0'='0' ";
                    // Only when no client filter is given are parties limited to those with ledger
                    // documents between the start and end dates in gnFinancialyear, further
                    // narrowed by lcWhereclauseholder on BANK_ACNO. With a client filter, no date
                    // range is applied anywhere in the query.
                    if (string.IsNullOrEmpty(tcClientFilter))
                    {
                        lcSqlCommand = lcSqlCommand + "and LEDGER1.PARTY_CODE in (SELECT DISTINCT PARTY_CODE ";
                        lcSqlCommand = lcSqlCommand + "FROM VW_DIGITALCONTRACT_LDG_MAST ";
                        lcSqlCommand = lcSqlCommand + "WHERE FIRM_NUMBER = :pcFirmnumber ";
                        // The dates are written into the SQL as literals through ToString, not
                        // bound as parameters, so the resulting text depends on how the process
                        // formats dates.
                        lcSqlCommand = lcSqlCommand + "AND DOC_DATE >= to_date('" + tdStartdate.ToString("dd/MMM/yyyy") + "','dd/mm/yyyy') ";
                        lcSqlCommand = lcSqlCommand + "and FIN_YEAR= " + loLdcommon.gnFinancialyear.ToString() + "  ";
                        lcSqlCommand = lcSqlCommand + "and DOC_DATE <=to_date('" + tdEnddate.ToString("dd/MMM/yyyy") + "','dd/mm/yyyy') " + lcWhereclauseholder + ") ";
                    }

                    // The firm filter, the exclusion of SETT_NO '999999' and the case-insensitive
                    // exclusion of status CANCELLED apply to every row. The branch and dealer
                    // fragments, each starting with "and", are appended right after them.
                    lcSqlCommand = lcSqlCommand + " and LEDGER1.FIRM_NUMBER = :pcFirmnumber ";
                    lcSqlCommand = lcSqlCommand + "AND LEDGER1.SETT_NO<>'" + "999999" + "'";
                    lcSqlCommand = lcSqlCommand + "AND upper(DLP_ACTIVITY.STATUS)<>" + "'" + "CANCELLED" + "'" + " " + lcWhereclausebranch + lcDealercodeclause;
                    // A null AMC_CODE is compared as 'NA'. Excluded codes come from DLPDPM for
                    // this firm, using DPID, or CODE wherever DPID is 'NA'.
                    lcSqlCommand = lcSqlCommand + " and nvl(AMC_CODE,'NA') not in ";
                    lcSqlCommand = lcSqlCommand + "(SELECT CASE DPID WHEN 'NA' THEN CODE ELSE DPID END  ";
                    lcSqlCommand = lcSqlCommand + "FROM DLPDPM WHERE FIRM_NUMBER = :pcFirmnumber) ";
                    // A prefix match: for example, a filter 'C1' keeps party codes starting with
                    // C1. An empty filter is bound as an empty string, which Oracle treats as
                    // null, and || skips it, so the pattern is just '%'.
                    lcSqlCommand = lcSqlCommand + "AND DLP_ACTIVITY.PARTY_CODE like :pcClientFilter";
                    lcSqlCommand = lcSqlCommand + " || '%' ";
                    // Activity rows whose scrip code is 'ONLYPARTY' in any letter case are
                    // dropped. This exclusion exists in this select and the first half of the
                    // union, but not in the MTM half.
                    lcSqlCommand = lcSqlCommand + "and upper(DLP_ACTIVITY.SCRIP_CD)<> " + "'" + "ONLYPARTY" + "'" + " ";

                    // With tnOnlyclients 1, only activity with transaction type 'NB' is kept; any
                    // other value keeps all types.
                    if ((tnOnlyclients == 1))
                    {
                        lcSqlCommand = lcSqlCommand + "and (DLP_ACTIVITY.TRANSACTION_TYPE='NB') ";
                    }

                    // Without a client filter, activity whose raw DEALER_CODE appears in
                    // dlp_dealer is excluded. The check uses the activity column, not the computed
                    // '-REM' code.
                    if (string.IsNullOrEmpty(tcClientFilter))
                    {
                        lcSqlCommand = lcSqlCommand + "and DLP_ACTIVITY.DEALER_CODE not in (SELECT dealer_code from dlp_dealer where dealer_code is not null) ";

                    }

                    // Within each order, CONTRACT_NOTE, PROSCRIP_CD and STATUS act as
                    // tie-breakers, so rows of the same contract note stay next to each other.
                    if (tnSortorder == 1)
                    {
                        lcSqlCommand = lcSqlCommand + "ORDER BY PARTY_CODE,DLP_ACTIVITY.TRANDATE,CONTRACT_NOTE,PROSCRIP_CD,DLP_ACTIVITY.STATUS";
                    }
                    else
                    {
                        lcSqlCommand = lcSqlCommand + "ORDER BY DLP_ACTIVITY.TRANDATE,CONTRACT_NOTE,PROSCRIP_CD,PARTY_CODE,DLP_ACTIVITY.STATUS";
                    }
                }
                else
                {
                    // The first half of the union: the same text as the single select, minus the
                    // ORDER BY, because a union can only be sorted once, at the very end.
                    lcSqlCommand = "SELECT DISTINCT LEDGER1.FIRM_NUMBER,DLP_ACTIVITY.AC_NOTE, ";
                    lcSqlCommand = lcSqlCommand + "DLP_ACTIVITY.SETT_NO,DLP_ACTIVITY.SETT_TYPE,'' AS FILLER, ";
                    lcSqlCommand = lcSqlCommand + "TDEALER_INFO.PRIMARY_EMAIL__C,TDEALER_INFO.PRIMARY_PHONE__C,CONTRACT_NOTE,DLP_ACTIVITY.TRANDATE, ";
                    lcSqlCommand = lcSqlCommand + "ltrim(DLP_ACTIVITY.SCRIP_CD) AS PROSCRIP_CD, ";
                    lcSqlCommand = lcSqlCommand + "ISIN_CODE,SCRIP_NAME,DLP_DOCINFO.ATTACH_LINK,DLP_DOCINFO.INTERNET_ORDER_ID,LEDGER1.PARTY_CODE,LEDGER1.BALANCE, ";
                    lcSqlCommand = lcSqlCommand + "NOTIONAL,NOTIONAL_RATE,LEDGER1.PARTY_NAME,LEGAL_NAME,LEDGER_DEPOSITORY,COMM_MEDIUM,ADDRESS1,ADDRESS2,ADDRESS3, ";
                    lcSqlCommand = lcSqlCommand + "LEDGER1.CITY,TAXDOW,TAXPER,TAXTYP,PARTY_POSCODE,PARTY_STATE,PARTY_EMAIL,PARTY_PHONE, ";
                    lcSqlCommand = lcSqlCommand + "'1-Contract Confirmation' AS TEMPLATE, ";
                    lcSqlCommand = lcSqlCommand + "case when (DLP_ACTIVITY.BG_PARTY_CODE is not null and DLP_ACTIVITY.BG_CLIENT_SPLIT <> 0 and DLP_ACTIVITY.BG_SLAB_AMOUNT <> 0 ";
                    lcSqlCommand = lcSqlCommand + "and DLP_ACTIVITY.BG_PARTY_CODE = LEDGER1.PARTY_CODE ";
                    lcSqlCommand = lcSqlCommand + "AND DLP_ACTIVITY.BG_SLAB_TYPE = '3') ";
                    lcSqlCommand = lcSqlCommand + "then BILL_PARTY_CODE||'-REM' else DLP_ACTIVITY.DEALER_CODE END AS DEALER_CODE, ";
                    lcSqlCommand = lcSqlCommand + "DLP_ACTIVITY.STATUS,DLP_ACTIVITY.TAXONAMT,DLP_ACTIVITY.TRANSACTION_TYPE,ROUND(DLP_ACTIVITY.QUANTITY,0) AS QUANTITY,DLP_ACTIVITY.MARKET_RATE, ";
                    lcSqlCommand = lcSqlCommand + "(DLP_ACTIVITY.BROKERAGE_AMT + DLP_ACTIVITY.NOTIONAL_EXPENSE + NOTIONAL_STT + DLP_ACTIVITY.OTHER_AMT + ";
                    lcSqlCommand = lcSqlCommand + " CASE WHEN DLP_ACTIVITY.DEALER_SHARE = 1 THEN (DLP_ACTIVITY.DEALER_SHARE_AMT * -1) else 0 END) AS BROKERAGE_AMT, ";
                    lcSqlCommand = lcSqlCommand + "DLP_ACTIVITY.STT_AMT,CGST,SGST,IGST,";
                    lcSqlCommand = lcSqlCommand + "TCS_AMT,";
                    lcSqlCommand = lcSqlCommand + "NET_AMT,'' AS NEWS_CATEGORY,'' AS BORROWER_NAME,'' AS INVESTOR_NAME,'' AS LOCKIN_PERIOD, ";
                    lcSqlCommand = lcSqlCommand + "'' AS INTRODUCER_CODE,'' AS RELATIONSHIP,'' AS INVESTOR_NAME,'-2'||TDEALER_INFO.PAN_NO AS SUPPLIERID,";
                    lcSqlCommand = lcSqlCommand + "'' AS BYBACK_STARTDATE,'' AS BYBACK_ENDDATE, ";
                    //'--hence FAMILY_CODE no need to join with DLP_DEALER after taking view
                    lcSqlCommand = lcSqlCommand + "FAMILY_CODE, ";
                    lcSqlCommand = lcSqlCommand + "'' DEALER_BRANCH,'' AS SERVICE_CATEGORY, ";
                    lcSqlCommand = lcSqlCommand + "'' AS BRANCH_ADD1, ";
                    lcSqlCommand = lcSqlCommand + "'' AS BRANCH_ADD2, ";
                    lcSqlCommand = lcSqlCommand + "'' AS BRANCH_ADD3, ";
                    lcSqlCommand = lcSqlCommand + "'' AS BRANCH_CITY, ";
                    lcSqlCommand = lcSqlCommand + "'' AS BRANCH_STATE, ";
                    lcSqlCommand = lcSqlCommand + "'' AS BRANCH_POSCODE, ";
                    lcSqlCommand = lcSqlCommand + "LEDGER1.BRANCH_CODE,BILL_PARTY_CODE,LIVE_AC_FLAG,DLP_ACTIVITY.PARENT_NODE,DLP_ACTIVITY.CHILD_NODE,DLP_ACTIVITY.ACK_STATUS, ";
                    lcSqlCommand = lcSqlCommand + "LEDGER1.IFSC_CODE,LEDGER1.BANK_ACNO,LEDGER1.DPID,LEDGER1.ACCOUNT_TYPE ";
                    lcSqlCommand = lcSqlCommand + "FROM VW_DIGITALCONTRACT_LDG_MAST LEDGER1 ";
                    lcSqlCommand = lcSqlCommand + "INNER JOIN ";
                    lcSqlCommand = lcSqlCommand + "VW_DIGITALCONTRACT_SETT_MST SETT_MST ";
                    lcSqlCommand = lcSqlCommand + "ON LEDGER1.FIRM_NUMBER=SETT_MST.FIRM_NUMBER ";
                    lcSqlCommand = lcSqlCommand + "AND LEDGER1.FIN_YEAR=SETT_MST.FIN_YEAR ";
                    lcSqlCommand = lcSqlCommand + "AND LEDGER1.BRANCH_CODE=SETT_MST.BRANCH_CODE ";
                    lcSqlCommand = lcSqlCommand + "INNER JOIN VW_DIGITALCONTRACT_ACTIVITY DLP_ACTIVITY ";
                    lcSqlCommand = lcSqlCommand + "ON LEDGER1.FIRM_NUMBER=DLP_ACTIVITY.FIRM_NUMBER ";
                    lcSqlCommand = lcSqlCommand + "AND LEDGER1.FIN_YEAR=DLP_ACTIVITY.FIN_YEAR ";
                    lcSqlCommand = lcSqlCommand + "AND LEDGER1.DOC_NO=DLP_ACTIVITY.DOC_NO ";
                    lcSqlCommand = lcSqlCommand + "AND LEDGER1.DOC_DATE=DLP_ACTIVITY.DOC_DATE ";
                    lcSqlCommand = lcSqlCommand + "AND LEDGER1.PARTY_CODE=DLP_ACTIVITY.PARTY_CODE ";
                    lcSqlCommand = lcSqlCommand + "AND LEDGER1.SETT_NO=DLP_ACTIVITY.SETT_NO ";
                    lcSqlCommand = lcSqlCommand + "AND LEDGER1.SETT_TYPE=DLP_ACTIVITY.SETT_TYPE ";
                    lcSqlCommand = lcSqlCommand + "LEFT OUTER JOIN VW_DIGITALCONTRACT_DBKRINFO DLP_DBKRINFO ";
                    lcSqlCommand = lcSqlCommand + "ON DLP_DBKRINFO.FIRM_NUMBER=SETT_MST.FIRM_NUMBER ";
                    lcSqlCommand = lcSqlCommand + "AND DLP_DBKRINFO.FIN_YEAR=SETT_MST.FIN_YEAR ";
                    lcSqlCommand = lcSqlCommand + "AND DLP_DBKRINFO.DOC_NO=SETT_MST.DOC_NO ";
                    lcSqlCommand = lcSqlCommand + "AND DLP_DBKRINFO.DOC_DATE=SETT_MST.DOC_DATE ";
                    lcSqlCommand = lcSqlCommand + "AND DLP_DBKRINFO.SETT_NO=SETT_MST.SETT_NO ";
                    lcSqlCommand = lcSqlCommand + "AND DLP_DBKRINFO.PARTY_CODE=SETT_MST.PARTY_CODE ";
                    lcSqlCommand = lcSqlCommand + "LEFT OUTER JOIN VW_DIGITALCONTRACT_DOCINFO DLP_DOCINFO ";
                    lcSqlCommand = lcSqlCommand + "ON DLP_ACTIVITY.FIRM_NUMBER=DLP_DOCINFO.FIRM_NUMBER ";
                    lcSqlCommand = lcSqlCommand + "AND DLP_ACTIVITY.FIN_YEAR=DLP_DOCINFO.FIN_YEAR ";
                    lcSqlCommand = lcSqlCommand + "AND DLP_ACTIVITY.SETT_NO=DLP_DOCINFO.SETT_NO ";
                    lcSqlCommand = lcSqlCommand + "AND DLP_ACTIVITY.TRANDATE=DLP_DOCINFO.TRANDATE ";
                    lcSqlCommand = lcSqlCommand + "AND DLP_ACTIVITY.PARTY_CODE=DLP_DOCINFO.PARTY_CODE ";
                    lcSqlCommand = lcSqlCommand + "LEFT OUTER JOIN vw_digital_dealer TDEALER_INFO ON TDEALER_INFO.FIRM_NUMBER = LEDGER1.FIRM_NUMBER ";
                    lcSqlCommand = lcSqlCommand + "AND TDEALER_INFO.DEALER_CODE = case when (DLP_ACTIVITY.BG_PARTY_CODE is not null and DLP_ACTIVITY.BG_CLIENT_SPLIT <> 0 and DLP_ACTIVITY.BG_SLAB_AMOUNT <> 0 ";
                    lcSqlCommand = lcSqlCommand + "and DLP_ACTIVITY.BG_PARTY_CODE = LEDGER1.PARTY_CODE ";
                    lcSqlCommand = lcSqlCommand + "AND DLP_ACTIVITY.BG_SLAB_TYPE = '3') ";
                    lcSqlCommand = lcSqlCommand + "then BILL_PARTY_CODE||'-REM' else ";
                    lcSqlCommand = lcSqlCommand + "DLP_ACTIVITY.DEALER_CODE END ";
                    lcSqlCommand = lcSqlCommand + "Where '0'='0' ";
                    if (string.IsNullOrEmpty(tcClientFilter))
                    {
                        lcSqlCommand = lcSqlCommand + "and LEDGER1.PARTY_CODE in (SELECT DISTINCT PARTY_CODE ";
                        lcSqlCommand = lcSqlCommand + "FROM VW_DIGITALCONTRACT_LDG_MAST ";
                        lcSqlCommand = lcSqlCommand + "WHERE FIRM_NUMBER = :pcFirmnumber ";
                        lcSqlCommand = lcSqlCommand + "AND DOC_DATE >= to_date('" + tdStartdate.ToString("dd/MMM/yyyy") + "','dd/mm/yyyy') ";
                        lcSqlCommand = lcSqlCommand + "and FIN_YEAR= " + loLdcommon.gnFinancialyear.ToString() + "  ";
                        lcSqlCommand = lcSqlCommand + "and DOC_DATE <=to_date('" + tdEnddate.ToString("dd/MMM/yyyy") + "','dd/mm/yyyy') " + lcWhereclauseholder + ") ";
                    }

                    lcSqlCommand = lcSqlCommand + " and LEDGER1.FIRM_NUMBER = :pcFirmnumber ";
                    lcSqlCommand = lcSqlCommand + "AND LEDGER1.SETT_NO<>'" + "999999" + "'";
                    lcSqlCommand = lcSqlCommand + "AND upper(DLP_ACTIVITY.STATUS)<>" + "'" + "CANCELLED" + "'" + " " + lcWhereclausebranch + lcDealercodeclause;
                    lcSqlCommand = lcSqlCommand + " and nvl(AMC_CODE,'NA') not in ";
                    lcSqlCommand = lcSqlCommand + "(SELECT CASE DPID WHEN 'NA' THEN CODE ELSE DPID END  ";
                    lcSqlCommand = lcSqlCommand + "FROM DLPDPM WHERE FIRM_NUMBER = :pcFirmnumber) ";
                    lcSqlCommand = lcSqlCommand + "AND DLP_ACTIVITY.PARTY_CODE like :pcClientFilter";
                    lcSqlCommand = lcSqlCommand + " || '%' ";
                    lcSqlCommand = lcSqlCommand + "and upper(DLP_ACTIVITY.SCRIP_CD)<> " + "'" + "ONLYPARTY" + "'" + " ";

                    if ((tnOnlyclients == 1))
                    {
                        lcSqlCommand = lcSqlCommand + "and (DLP_ACTIVITY.TRANSACTION_TYPE='NB') ";
                    }

                    if (string.IsNullOrEmpty(tcClientFilter))
                    {
                        lcSqlCommand = lcSqlCommand + "and DLP_ACTIVITY.DEALER_CODE not in (SELECT dealer_code from dlp_dealer where dealer_code is not null) ";

                    }

                    // UNION, not UNION ALL, so rows that appear in both halves come back only
                    // once.
                    lcSqlCommand = lcSqlCommand + "union ";
                    lcSqlCommand = lcSqlCommand + "SELECT DISTINCT LEDGER1.FIRM_NUMBER,DLP_ACTIVITY.AC_NOTE,DLP_ACTIVITY.SETT_NO,DLP_ACTIVITY.SETT_TYPE,'' AS FILLER, ";
                    lcSqlCommand = lcSqlCommand + "TDEALER_INFO.PRIMARY_EMAIL__C,TDEALER_INFO.PRIMARY_PHONE__C,CONTRACT_NOTE,DLP_ACTIVITY.TRANDATE, ";
                    lcSqlCommand = lcSqlCommand + "ltrim(DLP_ACTIVITY.SCRIP_CD) AS PROSCRIP_CD, ";
                    lcSqlCommand = lcSqlCommand + "ISIN_CODE,SCRIP_NAME,DLP_DOCINFO.ATTACH_LINK,DLP_DOCINFO.INTERNET_ORDER_ID,LEDGER1.PARTY_CODE,LEDGER1.BALANCE, ";
                    lcSqlCommand = lcSqlCommand + "NOTIONAL,NOTIONAL_RATE,LEDGER1.PARTY_NAME,LEGAL_NAME,LEDGER_DEPOSITORY,COMM_MEDIUM,ADDRESS1,ADDRESS2,ADDRESS3, ";
                    lcSqlCommand = lcSqlCommand + "LEDGER1.CITY,TAXDOW,TAXPER,TAXTYP,PARTY_POSCODE,PARTY_STATE,PARTY_EMAIL,PARTY_PHONE, ";
                    lcSqlCommand = lcSqlCommand + "'1-Contract Confirmation' AS TEMPLATE, ";
                    lcSqlCommand = lcSqlCommand + "case when (DLP_ACTIVITY.BG_PARTY_CODE is not null and DLP_ACTIVITY.BG_CLIENT_SPLIT <> 0 and DLP_ACTIVITY.BG_SLAB_AMOUNT <> 0 ";
                    lcSqlCommand = lcSqlCommand + "and DLP_ACTIVITY.BG_PARTY_CODE = LEDGER1.PARTY_CODE ";
                    lcSqlCommand = lcSqlCommand + "AND DLP_ACTIVITY.BG_SLAB_TYPE = '3') ";
                    lcSqlCommand = lcSqlCommand + "then BILL_PARTY_CODE||'-REM' else DLP_ACTIVITY.DEALER_CODE END AS DEALER_CODE, ";
                    lcSqlCommand = lcSqlCommand + "DLP_ACTIVITY.STATUS,DLP_ACTIVITY.TAXONAMT,DLP_ACTIVITY.TRANSACTION_TYPE,ROUND(DLP_ACTIVITY.QUANTITY,0) AS QUANTITY,DLP_ACTIVITY.MARKET_RATE, ";
                    lcSqlCommand = lcSqlCommand + "(DLP_ACTIVITY.BROKERAGE_AMT + DLP_ACTIVITY.NOTIONAL_EXPENSE + NOTIONAL_STT + DLP_ACTIVITY.OTHER_AMT + ";
                    lcSqlCommand = lcSqlCommand + " CASE WHEN DLP_ACTIVITY.DEALER_SHARE = 1 THEN (DLP_ACTIVITY.DEALER_SHARE_AMT * -1) else 0 END) AS BROKERAGE_AMT, ";
                    lcSqlCommand = lcSqlCommand + "DLP_ACTIVITY.STT_AMT,CGST,SGST,IGST,";
                    lcSqlCommand = lcSqlCommand + "TCS_AMT,";
                    lcSqlCommand = lcSqlCommand + "NET_AMT,'' AS NEWS_CATEGORY,'' AS BORROWER_NAME,'' AS INVESTOR_NAME,'' AS LOCKIN_PERIOD, ";
                    lcSqlCommand = lcSqlCommand + "'' AS INTRODUCER_CODE,'' AS RELATIONSHIP,'' AS INVESTOR_NAME,'-2'||TDEALER_INFO.PAN_NO AS SUPPLIERID,";
                    lcSqlCommand = lcSqlCommand + "'' AS BYBACK_STARTDATE,'' AS BYBACK_ENDDATE, ";
                    lcSqlCommand = lcSqlCommand + "FAMILY_CODE, ";
                    lcSqlCommand = lcSqlCommand + "'' DEALER_BRANCH,'' AS SERVICE_CATEGORY, ";
                    lcSqlCommand = lcSqlCommand + "'' AS BRANCH_ADD1, ";
                    lcSqlCommand = lcSqlCommand + "'' AS BRANCH_ADD2, ";
                    lcSqlCommand = lcSqlCommand + "'' AS BRANCH_ADD3, ";
                    lcSqlCommand = lcSqlCommand + "'' AS BRANCH_CITY, ";
                    lcSqlCommand = lcSqlCommand + "'' AS BRANCH_STATE, ";
                    lcSqlCommand = lcSqlCommand + "'' AS BRANCH_POSCODE, ";
                    lcSqlCommand = lcSqlCommand + "LEDGER1.BRANCH_CODE,BILL_PARTY_CODE,LIVE_AC_FLAG,DLP_ACTIVITY.PARENT_NODE,DLP_ACTIVITY.CHILD_NODE,DLP_ACTIVITY.ACK_STATUS, ";
                    lcSqlCommand = lcSqlCommand + "LEDGER1.IFSC_CODE,LEDGER1.BANK_ACNO,LEDGER1.DPID,LEDGER1.ACCOUNT_TYPE ";
                    lcSqlCommand = lcSqlCommand + "FROM VW_DIGITALCONTRACT_LDG_MAST LEDGER1 ";
                    lcSqlCommand = lcSqlCommand + "INNER JOIN ";
                    lcSqlCommand = lcSqlCommand + "VW_DIGITALCONTRACT_SETT_MST SETT_MST ";
                    lcSqlCommand = lcSqlCommand + "ON LEDGER1.FIRM_NUMBER=SETT_MST.FIRM_NUMBER ";
                    lcSqlCommand = lcSqlCommand + "AND LEDGER1.FIN_YEAR=SETT_MST.FIN_YEAR ";
                    lcSqlCommand = lcSqlCommand + "AND LEDGER1.BRANCH_CODE=SETT_MST.BRANCH_CODE ";
                    lcSqlCommand = lcSqlCommand + "INNER JOIN VW_DIGITALCONTRACT_ACTIVITY DLP_ACTIVITY ";
                    lcSqlCommand = lcSqlCommand + "ON LEDGER1.FIRM_NUMBER=DLP_ACTIVITY.FIRM_NUMBER ";
                    lcSqlCommand = lcSqlCommand + "AND LEDGER1.FIN_YEAR=DLP_ACTIVITY.FIN_YEAR ";
                    lcSqlCommand = lcSqlCommand + "AND LEDGER1.DOC_NO=DLP_ACTIVITY.DOC_NO ";
                    lcSqlCommand = lcSqlCommand + "AND LEDGER1.DOC_DATE=DLP_ACTIVITY.DOC_DATE ";
                    lcSqlCommand = lcSqlCommand + "AND LEDGER1.PARTY_CODE=DLP_ACTIVITY.PARTY_CODE ";
                    lcSqlCommand = lcSqlCommand + "AND LEDGER1.SETT_NO=DLP_ACTIVITY.SETT_NO ";
                    lcSqlCommand = lcSqlCommand + "AND LEDGER1.SETT_TYPE=DLP_ACTIVITY.SETT_TYPE ";
                    lcSqlCommand = lcSqlCommand + "LEFT OUTER JOIN VW_DIGITALCONTRACT_DBKRINFO DLP_DBKRINFO ";
                    lcSqlCommand = lcSqlCommand + "ON DLP_DBKRINFO.FIRM_NUMBER=SETT_MST.FIRM_NUMBER ";
                    lcSqlCommand = lcSqlCommand + "AND DLP_DBKRINFO.FIN_YEAR=SETT_MST.FIN_YEAR ";
                    lcSqlCommand = lcSqlCommand + "AND DLP_DBKRINFO.DOC_NO=SETT_MST.DOC_NO ";
                    lcSqlCommand = lcSqlCommand + "AND DLP_DBKRINFO.DOC_DATE=SETT_MST.DOC_DATE ";
                    lcSqlCommand = lcSqlCommand + "AND DLP_DBKRINFO.SETT_NO=SETT_MST.SETT_NO ";
                    lcSqlCommand = lcSqlCommand + "AND DLP_DBKRINFO.PARTY_CODE=SETT_MST.PARTY_CODE ";
                    lcSqlCommand = lcSqlCommand + "LEFT OUTER JOIN VW_DIGITALCONTRACT_DOCINFO DLP_DOCINFO ";
                    lcSqlCommand = lcSqlCommand + "ON DLP_ACTIVITY.FIRM_NUMBER=DLP_DOCINFO.FIRM_NUMBER ";
                    lcSqlCommand = lcSqlCommand + "AND DLP_ACTIVITY.FIN_YEAR=DLP_DOCINFO.FIN_YEAR ";
                    lcSqlCommand = lcSqlCommand + "AND DLP_ACTIVITY.SETT_NO=DLP_DOCINFO.SETT_NO ";
                    lcSqlCommand = lcSqlCommand + "AND DLP_ACTIVITY.TRANDATE=DLP_DOCINFO.TRANDATE ";
                    lcSqlCommand = lcSqlCommand + "AND DLP_ACTIVITY.PARTY_CODE=DLP_DOCINFO.PARTY_CODE ";
                    lcSqlCommand = lcSqlCommand + "LEFT OUTER JOIN vw_digital_dealer TDEALER_INFO ON TDEALER_INFO.FIRM_NUMBER = LEDGER1.FIRM_NUMBER ";
                    lcSqlCommand = lcSqlCommand + "AND TDEALER_INFO.DEALER_CODE = case when (DLP_ACTIVITY.BG_PARTY_CODE is not null and DLP_ACTIVITY.BG_CLIENT_SPLIT <> 0 and DLP_ACTIVITY.BG_SLAB_AMOUNT <> 0 ";
                    lcSqlCommand = lcSqlCommand + "and DLP_ACTIVITY.BG_PARTY_CODE = LEDGER1.PARTY_CODE ";
                    lcSqlCommand = lcSqlCommand + "AND DLP_ACTIVITY.BG_SLAB_TYPE = '3') ";
                    lcSqlCommand = lcSqlCommand + "then BILL_PARTY_CODE||'-REM' else ";
                    lcSqlCommand = lcSqlCommand + "DLP_ACTIVITY.DEALER_CODE END ";
                    // The second half keeps only ledger rows whose MTM_ADJUSTMENT is 'Y' in any
                    // case, combined with the same firm, settlement, status, branch, dealer, AMC
                    // and client filters as the first half.
                    lcSqlCommand = lcSqlCommand + "Where upper(LEDGER1.MTM_ADJUSTMENT)='Y' ";
                    if (string.IsNullOrEmpty(tcClientFilter))
                    {
                        // This party subquery differs from the first half's. It has no FIN_YEAR
                        // condition, and it is narrowed by lcBranchclausedealer instead of
                        // lcWhereclauseholder. The ledger view is aliased DLP_DEALER_BRANCH so
                        // that fragment's column prefix resolves.
                        lcSqlCommand = lcSqlCommand + "and LEDGER1.PARTY_CODE in (SELECT DISTINCT DLP_DEALER_BRANCH.PARTY_CODE ";
                        lcSqlCommand = lcSqlCommand + "FROM VW_DIGITALCONTRACT_LDG_MAST DLP_DEALER_BRANCH ";
                        lcSqlCommand = lcSqlCommand + "WHERE DLP_DEALER_BRANCH.FIRM_NUMBER = :pcFirmnumber ";
                        lcSqlCommand = lcSqlCommand + "AND DLP_DEALER_BRANCH.DOC_DATE >= to_date('" + tdStartdate.ToString("dd/MMM/yyyy") + "','dd/mm/yyyy') ";
                        lcSqlCommand = lcSqlCommand + "and DLP_DEALER_BRANCH.DOC_DATE <=to_date('" + tdEnddate.ToString("dd/MMM/yyyy") + "','dd/mm/yyyy') " + lcBranchclausedealer + ") ";
                    }

                    lcSqlCommand = lcSqlCommand + " and LEDGER1.FIRM_NUMBER = :pcFirmnumber ";
                    lcSqlCommand = lcSqlCommand + "AND LEDGER1.SETT_NO<>'" + "999999" + "'";
                    lcSqlCommand = lcSqlCommand + "AND upper(DLP_ACTIVITY.STATUS)<>" + "'" + "CANCELLED" + "'" + " " + lcWhereclausebranch + lcDealercodeclause;
                    lcSqlCommand = lcSqlCommand + " and nvl(AMC_CODE,'NA') not in ";
                    lcSqlCommand = lcSqlCommand + "(SELECT CASE DPID WHEN 'NA' THEN CODE ELSE DPID END  ";
                    lcSqlCommand = lcSqlCommand + "FROM DLPDPM WHERE FIRM_NUMBER = :pcFirmnumber) ";
                    lcSqlCommand = lcSqlCommand + "AND DLP_ACTIVITY.PARTY_CODE like :pcClientFilter";
                    lcSqlCommand = lcSqlCommand + " || '%' ";

                    if ((tnOnlyclients == 1))
                    {
                        lcSqlCommand = lcSqlCommand + "and (DLP_ACTIVITY.TRANSACTION_TYPE='NB') ";
                    }

                    if (string.IsNullOrEmpty(tcClientFilter))
                    {
                        lcSqlCommand = lcSqlCommand + "and DLP_ACTIVITY.DEALER_CODE not in (SELECT dealer_code from dlp_dealer where dealer_code is not null) ";

                    }

                    // The ORDER BY of a union refers to result column names, so the unqualified
                    // PARTY_CODE and TRANDATE are used here rather than the table-prefixed forms
                    // of the single select.
                    if (tnSortorder == 1)
                    {
                        lcSqlCommand = lcSqlCommand + "ORDER BY PARTY_CODE,TRANDATE ";
                    }
                    else
                    {
                        lcSqlCommand = lcSqlCommand + "ORDER BY TRANDATE,PARTY_CODE ";
                    }
                }

                // The command runs on the shared connection held in loLdcommon.
                OracleCommand loCommand = new OracleCommand(lcSqlCommand, loLdcommon.gcConn);
                // With binding by name, the single pcFirmnumber parameter serves every
                // :pcFirmnumber placeholder in the text, and the order in which parameters are
                // added does not matter.
                loCommand.BindByName = true;
                loCommand.Parameters.Add("pcFirmnumber", loLdcommon.gcFirmnumber);
                // A null client filter is bound as an empty string, which makes the LIKE pattern
                // match every party code that is not null.
                loCommand.Parameters.Add("pcClientFilter", tcClientFilter ?? string.Empty);
                // The user and branch parameters are added only when the text actually contains
                // their placeholders, which happens only on the subquery and single-branch paths
                // above.
                if (lcSqlCommand.Contains(":pcUserid"))
                {
                    loCommand.Parameters.Add("pcUserid", loLdcommon.gcUserid);
                }
                if (lcSqlCommand.Contains(":pcBranchcode"))
                {
                    loCommand.Parameters.Add("pcBranchcode", loLdcommon.gcBranchcode);
                }
                // The adapter is stored on the shared loLdcommon object, replacing whatever
                // adapter was there before; the schema query below replaces it again.
                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                loLdcommon.moDataadapter.Fill(loDatatable);

                // An empty result is reported as a message, not as an empty table, and the
                // connection is closed before null is returned.
                if (loDatatable.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = ("No records to display");
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                // Both selects end in "where 1 = 0", so no rows are returned; Fill only creates
                // the twenty columns, named after the first select, that the loop below fills.
                loDocumenttable = new DataTable();
                lcSqlCommand = "select firm_number,fin_year,contract_note,upper(page_edesc) as page_edesc,'' as file_type,date1, ";
                lcSqlCommand = lcSqlCommand + "'' as alternate_edesc,'' as submenu_id,0 as file_sel,'' as file_path,'' as digital_refno,'' as digital_maker, ";
                lcSqlCommand = lcSqlCommand + "'' as dpid,'' as account_type,'' as bank_acno,0 as tran_type,'' as ifsc_code,'' as client_code,'' as branch_code,'' as digital_mandatory ";
                lcSqlCommand = lcSqlCommand + "from v_bnksetmst_con where 1 = 0 union all select firm_number,fin_year,doc_no,page_edesc,'',date1, ";
                lcSqlCommand = lcSqlCommand + "'','',0,'','','','','','',0,'','','','' from tsms_upload where 1 = 0 ";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlCommand, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loDocumenttable);

                // One document row is written per query row. A contract note that appears on
                // several rows, for example with several scrips, therefore gets several document
                // rows.
                for (int i = 0; i <= loDatatable.Rows.Count - 1; i++)
                {
                    string lcFilepath = string.Empty;
                    DataRow loRow;
                    // The provider name is trimmed but compared case-sensitively, so "dsc" falls
                    // through to the default naming. A null provider throws and ends in the catch
                    // block.
                    string lcProvider = tcDigitalprovider.Trim();
                    if (lcProvider == "DSC")
                    {
                        // DSC example: a folder "C:\out" and note "CN1" give "C:\out\CN1_<end date
                        // as ddMMyyyy>_CN1.pdf", so every row of the same note maps to the same
                        // file.
                        lcFilepath = tcFilepath + "\\" + System.Convert.ToString(loDatatable.Rows[i]["CONTRACT_NOTE"]).Trim() + "_" + tdEnddate.ToString("ddMMyyyy") + "_" + System.Convert.ToString(loDatatable.Rows[i]["CONTRACT_NOTE"]).Trim() + ".pdf";
                    }
                    else if (lcProvider == "ESIGN")
                    {
                        // ESIGN adds no separator, so the folder must already end with one. The
                        // 1-based row number is included, so for row 0 and note CN1 the name is
                        // "CN1-1_<end date as ddMMyyyy>.pdf" and every row gets its own file.
                        lcFilepath = tcFilepath + System.Convert.ToString(loDatatable.Rows[i]["CONTRACT_NOTE"]).Trim() + "-" + System.Convert.ToString(i + 1).Trim() + "_" + tdEnddate.ToString("ddMMyyyy") + ".pdf";
                    }
                    else
                    {
                        // Every other provider value gets "\IM_<end date as yyyyMMdd>_<note>.pdf"
                        // under tcFilepath.
                        lcFilepath = tcFilepath + "\\IM_" + tdEnddate.ToString("yyyyMMdd") + "_" + System.Convert.ToString(loDatatable.Rows[i]["CONTRACT_NOTE"]).Trim() + ".pdf";
                    }
                    loRow = loDocumenttable.NewRow();
                    loRow["FIRM_NUMBER"] = loLdcommon.gcFirmnumber;
                    // The firm and year come from the session fields on loLdcommon rather than
                    // from the query row. The year here is gcFinancialyear, while the SQL used
                    // gnFinancialyear.
                    loRow["FIN_YEAR"] = loLdcommon.gcFinancialyear;
                    loRow["CONTRACT_NOTE"] = loDatatable.Rows[i]["CONTRACT_NOTE"];
                    // PAGE_EDESC receives the constant TEMPLATE column selected by the query.
                    loRow["PAGE_EDESC"] = loDatatable.Rows[i]["TEMPLATE"];
                    loRow["FILE_TYPE"] = "PDF";
                    // Every row is stamped with the end of the requested range as its date.
                    loRow["DATE1"] = tdEnddate;
                    loRow["ALTERNATE_EDESC"] = "";
                    loRow["SUBMENU_ID"] = "";
                    // FILE_SEL and TRAN_TYPE start at 0, and the reference, maker and menu fields
                    // start empty for every row.
                    loRow["FILE_SEL"] = 0;
                    loRow["FILE_PATH"] = lcFilepath;
                    loRow["DIGITAL_REFNO"] = "";
                    loRow["DIGITAL_MAKER"] = "";
                    loRow["DPID"] = loDatatable.Rows[i]["DPID"];
                    loRow["ACCOUNT_TYPE"] = loDatatable.Rows[i]["ACCOUNT_TYPE"];
                    loRow["BANK_ACNO"] = loDatatable.Rows[i]["BANK_ACNO"];
                    loRow["TRAN_TYPE"] = 0;
                    loRow["IFSC_CODE"] = loDatatable.Rows[i]["IFSC_CODE"];
                    // The query's PARTY_CODE is stored under CLIENT_CODE.
                    loRow["CLIENT_CODE"] = loDatatable.Rows[i]["PARTY_CODE"];
                    loRow["BRANCH_CODE"] = loDatatable.Rows[i]["BRANCH_CODE"];
                    // The check is made against disk when the method runs. "Yes" means a PDF is
                    // already present at the computed path, "No" means it is not.
                    if (System.IO.File.Exists(lcFilepath))
                    {
                        loRow["DIGITAL_MANDATORY"] = "Yes";
                    }
                    else
                    {
                        loRow["DIGITAL_MANDATORY"] = "No";
                    }
                    loDocumenttable.Rows.Add(loRow);
                }
                // The connection is closed before success is returned, so a following call needs
                // it opened again.
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // The count is document rows, not distinct contract notes, because one note can
                // span several rows.
                loLdcommon.gcErrormessage = "Files processed: " + loDocumenttable.Rows.Count.ToString();
                // No sort or filter is set on the default view here, so the returned copy holds
                // the same rows in the same order.
                return loDocumenttable.DefaultView.ToTable();
            }
            catch (Exception ex)
            {
                // Tries to pull a position out of the stack trace. lcMethodName stays empty when
                // the regex finds no "at " or its first match starts at index 0.
                string lcMethodName = string.Empty;
                var regex = new System.Text.RegularExpressions.Regex(@"at (.*?)[(\n]");
                if ((regex.IsMatch(ex.StackTrace) == true))
                {
                    if ((regex.Match(ex.StackTrace).Index > 0))
                    {
                        // Takes the text that starts six characters after the first "at ", running
                        // to the end of the trace.
                        lcMethodName = Convert.ToString(ex.StackTrace.Substring(ex.StackTrace.IndexOf("at ", 0) + 6));
                    }
                }
                // The message combines the exception text, this method's name found through
                // reflection and the extracted trace text, which is labelled as the line number.
                loLdcommon.gcErrormessage = "Error Occured: " + ex.Message + System.Environment.NewLine + "Method Name:" + System.Reflection.MethodBase.GetCurrentMethod().Name + ", Line no:" + lcMethodName;
                // The SQL built up to the point of failure is logged together with the trace, so a
                // bad query can be read back from the error log.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, "", "", lcSqlCommand);
                // The connection is closed on failure as well, matching the other return paths.
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }

        }

        #endregion

    }
}
