/*
 * Holds shared Oracle connection, session and filter values as public fields for callers to set
 * and read, and appends error details to a text log in the application directory.
 */
using System;
using System.IO;
using Oracle.ManagedDataAccess.Client;

namespace Ldcommon
{
    public class ldclasslibrary
    {
        public OracleConnection gcConn;
        public OracleDataAdapter moDataadapter;
        public string gcErrormessage;
        public string gcBranchid, gcBranchcode, gcFirmnumber, gcUserid, gcLoginipaddress, gcFinancialyear;
        public int gnFinancialyear, gnSubho, gnIndividuallogin;
        public int gnFamilyfilter, gnSubFamilyfilter, gnDealerfilter, gnCurDealerfilter, gnCrossdealerfilter, gnTeamleaderfilter, gnIntroducerfilter, gnRelationshipfilter;
        public string[] gaSubbranchho, gaSubbranchcode;

        public void WriteToErrorLog(string tcTitle, string tcStacktrace, string tcMessage, string tcFirmnumber, string tcUser, string tcSqlstring)
        {
            // The entry is the local timestamp followed by each argument on its own line, then a
            // blank line separating entries; null arguments concatenate as empty text.
            string lcEntry = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + Environment.NewLine + tcTitle + Environment.NewLine + tcStacktrace + Environment.NewLine + tcMessage + Environment.NewLine + tcFirmnumber + Environment.NewLine + tcUser + Environment.NewLine + tcSqlstring + Environment.NewLine + Environment.NewLine;
            // AppendAllText creates ErrorLog.txt if absent, so entries accumulate without limit.
            File.AppendAllText(Path.Combine(AppContext.BaseDirectory, "ErrorLog.txt"), lcEntry);
        }
    }
}
