/*
 * Carries the state one export run works on. It holds an open connection, the firm list and user
 * id the run filters by and names files by, and gcErrormessage, where the exports leave their
 * result text. It also appends failures to a text log beside the assembly and stores one
 * statistics row per file through gcConn. Because of that, the connection must still be open when
 * the statistics are stored.
 */
using System;
using System.IO;
using Oracle.ManagedDataAccess.Client;

namespace Ldcommon
{
    /// <summary>
    /// What the calling program hands each export: the open connection, the firm list, the
    /// user, and the error log and statistics that the exports write to.
    /// </summary>
    public class ldclasslibrary
    {
        /// <summary>
        /// The caller opens this before an export; the tests expect an export to leave it null
        /// after success and after a failed query.
        /// </summary>
        public OracleConnection gcConn;
        public OracleDataAdapter moDataadapter;
        /// <summary>
        /// Holds a summary such as "Number of records affected: 3" or the error text, and callers
        /// read it after each call.
        /// </summary>
        public string gcErrormessage;
        /// <summary>
        /// A comma-separated list of firms, such as "201,211".
        /// </summary>
        public string gcFirmnumber;
        public string gcUserid;

        /// <summary>
        /// Appends one entry to ErrorLog.txt beside the assembly.
        /// </summary>
        public void WriteToErrorLog(string tcSource, string tcStacktrace, string tcMessage, string tcFirmnumber, string tcUserid, string tcStatement)
        {
            // The log sits beside the assembly, not in the working folder. AppendAllText creates
            // the file on the first entry and adds to it afterwards, so entries from every run
            // pile up until the file is deleted.
            string lcFile = Path.Combine(Path.GetDirectoryName(typeof(ldclasslibrary).Assembly.Location), "ErrorLog.txt");
            // Each entry is a block of labelled lines ended by "----", so a message can be found
            // by its "Message: " prefix.
            File.AppendAllText(lcFile,
                "Time: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + Environment.NewLine +
                "Source: " + tcSource + Environment.NewLine +
                "Firm: " + tcFirmnumber + Environment.NewLine +
                "User: " + tcUserid + Environment.NewLine +
                "Message: " + tcMessage + Environment.NewLine +
                "Statement: " + tcStatement + Environment.NewLine +
                "Stack trace: " + tcStacktrace + Environment.NewLine +
                "----" + Environment.NewLine);
        }

        /// <summary>
        /// Stores one statistics record of an import or export in USERIMPORTFILESSTAT over
        /// gcConn. Returns an empty string when stored and the error text when not.
        /// </summary>
        public string setUserImportFilesstat(DateTime tdStatdate, string tcDescription, string tcFilename, string tcInfo1, string tcInfo2, long tnRecordsskipped, long tnRecordstotal, long tnLineswritten, long tnFilesize, DateTime tdFiletime, long tnErrors, long tnWarnings)
        {
            // Any failure, including a connection that is closed, comes back as the returned text
            // instead of an exception, so the caller must check for a non-empty result.
            try
            {
                // The values go in as named bind variables rather than as text, so descriptions
                // and file names with quotes need no escaping.
                using (OracleCommand loCommand = new OracleCommand("INSERT INTO USERIMPORTFILESSTAT (STAT_DATE, DESCRIPTION, FILE_NAME, INFO1, INFO2, RECORDS_SKIPPED, RECORDS_TOTAL, LINES_WRITTEN, FILE_SIZE, FILE_TIME, ERRORS, WARNINGS) " +
                                                                   "VALUES (:STAT_DATE, :DESCRIPTION, :FILE_NAME, :INFO1, :INFO2, :RECORDS_SKIPPED, :RECORDS_TOTAL, :LINES_WRITTEN, :FILE_SIZE, :FILE_TIME, :ERRORS, :WARNINGS)", gcConn))
                {
                    loCommand.Parameters.Add(new OracleParameter("STAT_DATE", tdStatdate));
                    loCommand.Parameters.Add(new OracleParameter("DESCRIPTION", tcDescription));
                    loCommand.Parameters.Add(new OracleParameter("FILE_NAME", tcFilename));
                    loCommand.Parameters.Add(new OracleParameter("INFO1", tcInfo1));
                    loCommand.Parameters.Add(new OracleParameter("INFO2", tcInfo2));
                    loCommand.Parameters.Add(new OracleParameter("RECORDS_SKIPPED", tnRecordsskipped));
                    loCommand.Parameters.Add(new OracleParameter("RECORDS_TOTAL", tnRecordstotal));
                    loCommand.Parameters.Add(new OracleParameter("LINES_WRITTEN", tnLineswritten));
                    loCommand.Parameters.Add(new OracleParameter("FILE_SIZE", tnFilesize));
                    loCommand.Parameters.Add(new OracleParameter("FILE_TIME", tdFiletime));
                    loCommand.Parameters.Add(new OracleParameter("ERRORS", tnErrors));
                    loCommand.Parameters.Add(new OracleParameter("WARNINGS", tnWarnings));
                    loCommand.ExecuteNonQuery();
                }
                // An empty string means the row was stored.
                return string.Empty;
            }
            catch (Exception loErr)
            {
                return loErr.Message;
            }
        }
    }
}
