/*
 * Exports rows from an Oracle database into flat text files in a chosen directory, with one public
 * method per export: ISIN haircut lines, exchange-provider lines grouped by firm, and client
 * records as semicolon-separated fields. Each method works through the ldclasslibrary passed in:
 * it queries that object's open gcConn, keeps its data adapter in moDataadapter, and leaves a
 * success or error text in gcErrormessage for the caller to read. Each export runs the same steps.
 * It refuses a connection that is not open or a 32-bit process on a 64-bit OS, then resolves or
 * creates the output directory and builds the SQL text. It then fills a DataTable, writes the
 * file, records statistics through setUserImportFilesstat, closes the connection, and returns the
 * table with the file path in the out parameter. On any failure both the returned table and the
 * out path are null. FirmFilterList checks a caller's firm list before two of the exports place it
 * into their SQL.
 */
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.IO;
using System.Text.RegularExpressions;
using System.Diagnostics;
using BLL;
using System.Reflection;
using Ldcommon;
using fecommon;
namespace Greek
{
    /// <summary>
    /// Keeps no state of its own: each export works only through its arguments and the
    /// ldclasslibrary passed in, whose gcConn, moDataadapter and gcErrormessage fields it reads and
    /// replaces. None of the three exports returns with gcConn open, so a caller must supply an
    /// open connection before each call and read gcErrormessage afterwards for the outcome text.
    /// </summary>
    public class Greek_ctclexport : BLL.BllDisposable 
    {
        #region Constructor
        /// <summary>
        /// Takes no arguments and sets nothing; every export receives what it needs through its
        /// parameters, so one instance can run several exports one after another.
        /// </summary>
        public Greek_ctclexport()
        {
        }

        #endregion

        /// <summary>
        /// Reads firm ISIN rows from two tables, writes them as '$'-prefixed lines and returns the
        /// filled table, with the file path in tcProductfile. Unlike the other two exports, the
        /// connection and 64-bit checks here also sit inside the try. The file name carries only
        /// the date, so a second run on the same day replaces the first file.
        /// </summary>
        public DataTable IsinHaircut(string tcFilepath, ldclasslibrary loLdcommon, out string tcProductfile, string tcVersionnumber, DateTime tdTransactiondate)
        {
            // Declared before the try so the catch can close a writer that a failure left open,
            // flushing whatever was already written.
            StreamWriter loStreamwriter = null;
            // Declared before the try so both error logs receive whatever SQL text exists when
            // they run: empty if the failure comes before the query is built, the full statement
            // if the query or the file writing fails.
            string lcSourceStatement = string.Empty;

            try
            {
                // Any state other than Open, such as Closed or Broken, ends the export with the
                // library's not-open message. tcProductfile is an out parameter, so every return
                // path assigns it, null on each failure.
                if (loLdcommon.gcConn.State != ConnectionState.Open) 
                {
                    loLdcommon.gcErrormessage = Ldcommon.CommonFunctions.msConnstate_notopen;
                    tcProductfile = null;
                    return null;
                }

                // Only the combination of a 64-bit OS and a 32-bit process is refused; on a 32-bit
                // OS the test is skipped and the export goes on. The connection is closed before
                // returning so the caller does not get it back open.
                if (System.Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = LanguageResource.GetApplicationString("app_common_64bitnotsupported", "app_common_64bitnotsupported");
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        tcProductfile = null;
                        return null;
                    }
                }

                // check the directory in write better to check before enter the loop
                string lcFilepath;
                // A blank or whitespace-only path falls back to the current user's temp directory;
                // any other path is trimmed and used as given, a relative one resolving against
                // the process's current directory. A null tcFilepath throws at Trim and ends in
                // the catch below with a null result.
                if (tcFilepath.Trim() == "")
                {
                    lcFilepath = Path.GetTempPath();
                }
                else
                {
                    lcFilepath = tcFilepath.Trim();
                }

                // The directory is checked and, if missing, created before any query runs, so a
                // bad path fails without reading the database. CreateDirectory also creates
                // missing parent directories, and a failure here returns null with the reason in
                // gcErrormessage.
                if (Directory.Exists(lcFilepath) == false)
                {
                    try
                    {
                        Directory.CreateDirectory(lcFilepath);
                    }
                    catch (Exception foErr1)
                    {
                        string lcStackTrace = string.Empty;

                        if (Regex.IsMatch(foErr1.StackTrace, BusinessLogicLayer.FindLineNumber) == true)
                        {
                            if (Regex.Match(foErr1.StackTrace, BusinessLogicLayer.FindLineNumber).Index > 0)
                            {
                                lcStackTrace = foErr1.StackTrace.Substring(foErr1.StackTrace.IndexOf(BusinessLogicLayer.LineTxt, 0) + BusinessLogicLayer.LineTxt.Length);
                            }
                        }

                        // The message puts the resolved path between two resource texts so the
                        // user sees which directory failed. The log call receives an empty
                        // lcSourceStatement, since no SQL has been built yet.
                        loLdcommon.gcErrormessage = LanguageResource.GetApplicationString("msg_common_lc", "msg_common_nodir") + " " + lcFilepath + LanguageResource.GetApplicationString("msg_common_lc", "msg_common_nodir1");

                        loLdcommon.WriteToErrorLog(BusinessLogicLayer.ErrorLogSource, foErr1.StackTrace, loLdcommon.gcErrormessage, string.Empty, BusinessLogicLayer.MessageTitle, lcSourceStatement);

                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }

                        tcProductfile = null;
                        return null;
                    }
                }

                string lcOutfilename = string.Empty;

                // The name is the directory, a separator, a resource prefix, today's local date in
                // YyyyMmddDateString format, a dot and a resource extension. With no user id in
                // it, every run on the same day targets the same file, and the StreamWriter below
                // truncates an existing one.
                lcOutfilename = lcFilepath + Path.DirectorySeparatorChar +
                                LanguageResource.GetApplicationString("msg_common_lc", "msg_common_ctlclient") +
                                DateTime.Now.ToString(DataTypeFormats.YyyyMmddDateString) + "." + LanguageResource.GetApplicationString("msg_common_lc", "msg_common_exe");

                // Starts without columns; Fill creates them from the SQL aliases, and the write
                // loop reads ARIT_HAIRCUT and ANASYM_ISIN by those names, so renaming an alias
                // breaks the loop.
                DataTable lodataTable = new DataTable();

                // Both UNION branches produce the same four columns. ANASYMET rows get RECORD_ID
                // '0001' and a haircut of 0 cast to DOUBLE PRECISION, so the column is numeric in
                // both branches; SECHED rows get '0002' and their MPO32 value. UNION drops rows
                // identical in all four columns, while an ISIN present in both tables still
                // appears twice because RECORD_ID differs.
                lcSourceStatement = "SELECT X.FIRM_NUMBER, X.RECORD_ID, X.ANASYM_ISIN, X.ARIT_HAIRCUT ";
                lcSourceStatement = lcSourceStatement + "FROM (";
                lcSourceStatement = lcSourceStatement + "SELECT ANASYMET.FIRM_NUMBER AS FIRM_NUMBER, '0001' AS RECORD_ID, ANASYMET.SIMB AS ANASYM_ISIN, ";
                lcSourceStatement = lcSourceStatement + "CAST(0 AS DOUBLE PRECISION) AS ARIT_HAIRCUT FROM ANASYMET ";
                lcSourceStatement = lcSourceStatement + "UNION SELECT SECHED.FIRM_NUMBER AS FIRM_NUMBER, '0002' AS RECORD_ID, SECHED.SIMB AS ANASYM_ISIN, ";
                lcSourceStatement = lcSourceStatement + "SECHED.MPO32 AS ARIT_HAIRCUT FROM SECHED";
                lcSourceStatement = lcSourceStatement + ") X ";
                // gcFirmnumber goes into the IN list as raw text, so it must already be a
                // comma-separated list such as 201,211; an empty value leaves 'IN ()', which
                // Oracle rejects, and the export ends in the catch.
                lcSourceStatement = lcSourceStatement + "WHERE X.FIRM_NUMBER IN (" + loLdcommon.gcFirmnumber + ")";
                lcSourceStatement = lcSourceStatement + " AND X.ANASYM_ISIN IS NOT NULL";
                // Sorting on RECORD_ID alone puts every '0001' row before every '0002' row; inside
                // each group the order is whatever Oracle returns.
                lcSourceStatement = lcSourceStatement + " ORDER BY UPPER(X.RECORD_ID)";

                // The adapter is stored on loLdcommon rather than in a local so the finally can
                // dispose it on every path.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSourceStatement, loLdcommon.gcConn);

                // The connection is already open, so Fill leaves it open afterwards; an error from
                // the query goes to the catch, which logs the SQL text.
                loLdcommon.moDataadapter.Fill(lodataTable);

                // Creates the file or truncates an existing one, writing UTF-8 without a
                // byte-order mark. The file is opened only after the query succeeded, so a failed
                // query leaves any earlier file of the same name untouched.
                loStreamwriter = new StreamWriter(lcOutfilename);

                //write the header
                loStreamwriter.WriteLine("$$EKK ISIN VERSION ");

                // Both counters exclude the header line. Here each row yields exactly one line, so
                // on success lnLinewritten ends equal to lnRetValueTotal.
                long lnRetValueTotal = lodataTable.Rows.Count;
                long lnLinewritten = 0;
                //write every line
                for (int lnCounter = 0; lnCounter <= lodataTable.Rows.Count - 1; lnCounter++)
                {
                    // Each line is '$', the haircut, five spaces and the trimmed ISIN: a haircut
                    // of 0 with ISIN ABC123 gives '$0     ABC123'. Convert.ToString formats the
                    // number with the current culture, so a fractional haircut may use a comma or
                    // a point, and a NULL MPO32 becomes an empty string, giving '$     ABC123'.
                    loStreamwriter.WriteLine("$" + Convert.ToString(lodataTable.Rows[lnCounter]["ARIT_HAIRCUT"]) + "     " + Convert.ToString(lodataTable.Rows[lnCounter]["ANASYM_ISIN"]).Trim());
                    lnLinewritten++;
                }
				
                //close the stream output
                if (loStreamwriter != null) loStreamwriter.Close();
                if (loStreamwriter != null) loStreamwriter.Dispose();
                // Clearing the reference keeps the catch from closing the writer a second time if
                // the statistics call below fails.
                loStreamwriter = null;
                // From here on a failure logs no SQL text, because the statement has been cleared.
                lcSourceStatement = null;

                // Reads the file size and last write time only now, after the writer was closed
                // and flushed, so the recorded length covers every line. Path and version are
                // joined with a comma; a null tcVersionnumber throws at Trim, leaving the written
                // file on disk while the method returns null.
                loLdcommon.setUserImportFilesstat(DateTime.Now, LanguageResource.GetApplicationString("app_common_importfunctiondescription", "app_common_exportctclclient"), lcOutfilename.Trim() + "," + tcVersionnumber.Trim(), string.Empty, string.Empty, 0, lnRetValueTotal, lnLinewritten, new FileInfo(lcOutfilename).Length, File.GetLastWriteTime(lcOutfilename), 0, 0);

                // Set only after the statistics are recorded, so a caller receives a path only for
                // a fully recorded export.
                tcProductfile = lcOutfilename;
                // On success gcErrormessage carries the result text rather than an error: a
                // resource text, a space and the row count, so twelve rows end the text with '
                // 12'.
                loLdcommon.gcErrormessage =  LanguageResource.GetApplicationString("app_common_numberofrecordsaffected", "app_common_numberofrecordsaffected1") + " " + lodataTable.Rows.Count.ToString();

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // The caller receives the same rows that were written, in file order.
                return lodataTable;
            }
            catch (Exception foErr)
            {
                int lnLinetoreport = 0;

                // lnLinetoreport stays 0 unless FindLineNumber matches somewhere after position 0
                // of the stack trace. It is then taken from the text that follows the last LineTxt,
                // which belongs to this method, the last frame of its own trace.
                if (Regex.IsMatch(foErr.StackTrace, BusinessLogicLayer.FindLineNumber) == true)
                {
                    if (Regex.Match(foErr.StackTrace, BusinessLogicLayer.FindLineNumber).Index > 0)
                    {
                        lnLinetoreport = Convert.ToInt32(foErr.StackTrace.Substring(foErr.StackTrace.LastIndexOf(BusinessLogicLayer.LineTxt) + BusinessLogicLayer.LineTxt.Length));
                    }
                }

                // Built from three fixed parts around the exception text, this method's name from
                // reflection and the line found above, which stays 0 when none was found.
                loLdcommon.gcErrormessage = BusinessLogicLayer.GeneralErr1 + foErr.Message + Environment.NewLine +
                                        BusinessLogicLayer.GeneralErr2 + MethodBase.GetCurrentMethod().Name +
                                        BusinessLogicLayer.GeneralErr3 + lnLinetoreport.ToString();

                // Logs the firm list, user id and the SQL built so far, so a failing statement can
                // be read back from the error log.
                loLdcommon.WriteToErrorLog(BusinessLogicLayer.ErrorLogSource, foErr.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSourceStatement);

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // Closing flushes what was written before the failure; the partial file stays on
                // disk while tcProductfile is set to null.
                if (loStreamwriter != null) loStreamwriter.Close();
                if (loStreamwriter != null) loStreamwriter.Dispose();
                loStreamwriter = null;

                tcProductfile = null;
                return null;
            }
            finally
            {
                // This finally block runs on every path out of the try, including the early
                // returns above. It disposes the adapter, where one was made, and the connection
                // and sets both fields on loLdcommon to null. A caller must therefore assign and
                // open a new gcConn before the next export.
                if (loLdcommon.moDataadapter != null) loLdcommon.moDataadapter.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
        /// <summary>
        /// The import-export of the invexchangeenabled table Accept parameters such as
        /// path files version number selection start and end ignore by date modified and ignore the provider
        /// </summary>
        /// <param name="tcFilepath"></param>
        /// <param name="loLdcommon"></param>
        /// <param name="tcFirmfilter"></param>
        /// <param name="tcProductfile"></param>
        /// <param name="tcVersionnumber"></param>
        /// <param name="tnTimeselection"></param>
        /// <param name="tdStartdate"></param>
        /// <param name="tdEnddate"></param>
        /// <param name="tnOnlymodified"></param>
        /// <param name="tnIgnoreProvider"></param>
        /// <returns></returns>
        public DataTable Invexchangeenabled(string tcFilepath, ldclasslibrary loLdcommon, string tcFirmfilter, out string tcProductfile, string tcVersionnumber, int tnTimeselection, DateTime tdStartdate, DateTime tdEnddate, int tnOnlymodified, int tnIgnoreProvider)
        {
            // These two checks run before the try, so their returns skip the finally below: gcConn
            // and moDataadapter stay assigned on loLdcommon, the connection left as it was on the
            // first path and closed on the second.
            if (loLdcommon.gcConn.State != ConnectionState.Open) 
            {
                loLdcommon.gcErrormessage = Ldcommon.CommonFunctions.msConnstate_notopen;
                tcProductfile = null;
                return null;
            }

            if (System.Environment.Is64BitOperatingSystem == true)
            {
                if (Environment.Is64BitProcess == false)
                {
                    loLdcommon.gcErrormessage = LanguageResource.GetApplicationString("app_common_64bitnotsupported", "app_common_64bitnotsupported");
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    tcProductfile = null;
                    return null;
                }
            }

            // Declared after the checks but before the try, so the catch and the directory-failure
            // log can use them; the log sees an empty statement until the query text is built.
            StreamWriter loStreamwriter = null;
            string lcSourceStatement = string.Empty;
			
            try
            {
                // check the directory in write better to check before enter the loop
                string lcFilepath;
                // Same resolution as in IsinHaircut: a blank path means the temp directory,
                // anything else is trimmed and used.
                if (tcFilepath.Trim() == "")
                {
                    lcFilepath = Path.GetTempPath();
                }
                else
                {
                    lcFilepath = tcFilepath.Trim();
                }

                if (Directory.Exists(lcFilepath) == false)
                {
                    try
                    {
                        Directory.CreateDirectory(lcFilepath);
                    }
                    catch (Exception foErr1)
                    {
                        string lcStackTrace = string.Empty;

                        if (Regex.IsMatch(foErr1.StackTrace, BusinessLogicLayer.FindLineNumber) == true)
                        {
                            if (Regex.Match(foErr1.StackTrace, BusinessLogicLayer.FindLineNumber).Index > 0)
                            {
                                lcStackTrace = foErr1.StackTrace.Substring(foErr1.StackTrace.IndexOf(BusinessLogicLayer.LineTxt, 0) + BusinessLogicLayer.LineTxt.Length);
                            }
                        }

                        loLdcommon.gcErrormessage = LanguageResource.GetApplicationString("msg_common_lc", "msg_common_nodir")  + " " + lcFilepath + LanguageResource.GetApplicationString("msg_common_lc", "msg_common_nodir1");

                        loLdcommon.WriteToErrorLog(BusinessLogicLayer.ErrorLogSource, foErr1.StackTrace, loLdcommon.gcErrormessage, string.Empty, BusinessLogicLayer.MessageTitle, lcSourceStatement);

                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }

                        tcProductfile = null;
                        // This return sits inside the try, so unlike the two earlier returns it
                        // still passes through the finally, which disposes the adapter and the
                        // connection.
                        return null;
                    }
                }

                // create the right name of the export. make sure that make
                string lcDatefilter;
                string lcOutfilename;

                lcDatefilter = string.Empty;
                // This range applies only to the main SELECT and only when tnTimeselection is 1;
                // the per-firm branches built when tnOnlymodified is 1 always carry the range,
                // whatever tnTimeselection is. Example: tnTimeselection 0 with tnOnlymodified 1
                // filters those branches by date but not the main SELECT. Dates are formatted with
                // OliviaDateFormat and parsed back by TO_DATE with OracleDateMask, so both must
                // describe the same layout.
                if (tnTimeselection == 1)
                {
                    lcDatefilter = lcDatefilter + " AND INVEXCHG.SYSTEMDATE >=  TO_DATE('" + tdStartdate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                    lcDatefilter = lcDatefilter + " AND INVEXCHG.SYSTEMDATE <= TO_DATE('" + tdEnddate.ToString(DataTypeFormats.OliviaDateFormat) +"','"+ DataTypeFormats.OracleDateMask + "') ";
                }

                // A non-empty filter is checked and stripped of quotes by FirmFilterList; an
                // invalid list throws ArgumentException, which the catch turns into a null result
                // and a logged message. A null or empty filter makes every WHERE clause fall back
                // to gcFirmnumber.
                if (!string.IsNullOrEmpty(tcFirmfilter))
                {
                    tcFirmfilter = FirmFilterList(tcFirmfilter);
                }

                lcOutfilename = string.Empty;
                // Unlike IsinHaircut, the name includes the trimmed user id before the date, so
                // different users on the same day get separate files while one user's repeat run
                // overwrites its own. A null gcUserid throws here and ends in the catch.
                lcOutfilename = lcFilepath + Path.DirectorySeparatorChar +
                                LanguageResource.GetApplicationString("msg_common_lc", "msg_common_AXIEXC") + loLdcommon.gcUserid.Trim() + "_" +
                                DateTime.Now.ToString(DataTypeFormats.YyyyMmddDateString) + "." + LanguageResource.GetApplicationString("msg_common_lc", "msg_common_txt");
				
                // Filled from the union below; Oracle returns the unquoted aliases in upper case,
                // matching the names FIRM_NUMBER and BROKER_CODE that the write loop reads.
                DataTable loDataTable = new DataTable();

                // When tnOnlymodified is 1, nine SELECT branches come before the main one. Each
                // reads the same INVEXCHG rows, limited by firm list and date range, but outputs a
                // fixed literal in place of the firm number, so one source row can come back under
                // each literal as well as under its own firm. These branches do not require I_TYPE
                // or PROVIDER to be non-null, unlike the main SELECT.
                if (tnOnlymodified == 1)
                {
                    // The (+) marks an Oracle outer join on SUPPORTREC.ALPHA, and SUPPORTREC.CODE
                    // = '1' carries no (+), so only INVEXCHG rows with a matching SUPPORTREC row
                    // of CODE '1' are returned; every branch and the main SELECT share this
                    // condition. SYSTEMDATE is split into separate date and time text columns.
                    lcSourceStatement = lcSourceStatement + "SELECT " +
                                        "201 as firm_number, " +
                                        "INVEXCHG.PROVIDER as broker_code, " +
                                        "INVEXCHG.NY_STC AS T_PLACE_NK, " +
                                        "TO_CHAR(INVEXCHG.SYSTEMDATE,'YYYY-MM-DD') as SYSTEM_DATE , " +
                                        "TO_CHAR(INVEXCHG.SYSTEMDATE,'HH24:MI:SS') as SYSTEM_TIME , " +
                                        "SUPPORTREC.I_TYPE " +
                                        "FROM SUPPORTREC, INVEXCHG " +
                                        "WHERE INVEXCHG.NY_STC = SUPPORTREC.ALPHA(+) AND SUPPORTREC.CODE = '1' ";
                    // Each branch takes the validated tcFirmfilter when one was given and
                    // gcFirmnumber otherwise, so every branch and the main SELECT use the same
                    // firm list.
                    if (string.IsNullOrEmpty(tcFirmfilter))
                        lcSourceStatement = lcSourceStatement + "AND INVEXCHG.FIRM_NUMBER IN (" + loLdcommon.gcFirmnumber + ")";
                    else
                        lcSourceStatement = lcSourceStatement + "AND INVEXCHG.FIRM_NUMBER IN (" + tcFirmfilter.Replace("'", "") + ") ";
                    lcSourceStatement = lcSourceStatement + " AND INVEXCHG.SYSTEMDATE >= TO_DATE('" + tdStartdate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                    lcSourceStatement = lcSourceStatement + " AND INVEXCHG.SYSTEMDATE <= TO_DATE('" + tdEnddate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                    lcSourceStatement = lcSourceStatement + "UNION ";

                    lcSourceStatement = lcSourceStatement + "SELECT " +
                                        "211 as firm_number, " +
                                        "INVEXCHG.PROVIDER as broker_code, " +
                                        "INVEXCHG.NY_STC AS T_PLACE_NK, " +
                                        "TO_CHAR(INVEXCHG.SYSTEMDATE,'YYYY-MM-DD') as SYSTEM_DATE , " +
                                        "TO_CHAR(INVEXCHG.SYSTEMDATE,'HH24:MI:SS') as SYSTEM_TIME , " +
                                        "SUPPORTREC.I_TYPE " +
                                        "FROM SUPPORTREC, INVEXCHG " +
                                        "WHERE INVEXCHG.NY_STC = SUPPORTREC.ALPHA(+) AND SUPPORTREC.CODE = '1' ";
                    if (string.IsNullOrEmpty(tcFirmfilter))
                        lcSourceStatement = lcSourceStatement + "AND INVEXCHG.FIRM_NUMBER IN (" + loLdcommon.gcFirmnumber + ")";
                    else
                        lcSourceStatement = lcSourceStatement + "AND INVEXCHG.FIRM_NUMBER IN (" + tcFirmfilter.Replace("'", "") + ") ";
                    lcSourceStatement = lcSourceStatement + " AND INVEXCHG.SYSTEMDATE >= TO_DATE('" + tdStartdate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                    lcSourceStatement = lcSourceStatement + " AND INVEXCHG.SYSTEMDATE <= TO_DATE('" + tdEnddate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                    lcSourceStatement = lcSourceStatement + "UNION ";

                    lcSourceStatement = lcSourceStatement + "SELECT " +
                                        "202 as firm_number, " +
                                        "INVEXCHG.PROVIDER as broker_code, " +
                                        "INVEXCHG.NY_STC AS T_PLACE_NK, " +
                                        "TO_CHAR(INVEXCHG.SYSTEMDATE,'YYYY-MM-DD') as SYSTEM_DATE , " +
                                        "TO_CHAR(INVEXCHG.SYSTEMDATE,'HH24:MI:SS') as SYSTEM_TIME , " +
                                        "SUPPORTREC.I_TYPE " +
                                        "FROM SUPPORTREC, INVEXCHG " +
                                        "WHERE INVEXCHG.NY_STC = SUPPORTREC.ALPHA(+) AND SUPPORTREC.CODE = '1' ";
                    if (string.IsNullOrEmpty(tcFirmfilter))
                        lcSourceStatement = lcSourceStatement + "AND INVEXCHG.FIRM_NUMBER IN (" + loLdcommon.gcFirmnumber + ")";
                    else
                        lcSourceStatement = lcSourceStatement + "AND INVEXCHG.FIRM_NUMBER IN (" + tcFirmfilter.Replace("'", "") + ") ";
                    lcSourceStatement = lcSourceStatement + " AND INVEXCHG.SYSTEMDATE >= TO_DATE('" + tdStartdate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                    lcSourceStatement = lcSourceStatement + " AND INVEXCHG.SYSTEMDATE <= TO_DATE('" + tdEnddate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                    lcSourceStatement = lcSourceStatement + "UNION ";

                    lcSourceStatement = lcSourceStatement + "SELECT " +
                                        "212 as firm_number, " +
                                        "INVEXCHG.PROVIDER as broker_code, " +
                                        "INVEXCHG.NY_STC AS T_PLACE_NK, " +
                                        "TO_CHAR(INVEXCHG.SYSTEMDATE,'YYYY-MM-DD') as SYSTEM_DATE , " +
                                        "TO_CHAR(INVEXCHG.SYSTEMDATE,'HH24:MI:SS') as SYSTEM_TIME , " +
                                        "SUPPORTREC.I_TYPE " +
                                        "FROM SUPPORTREC, INVEXCHG " +
                                        "WHERE INVEXCHG.NY_STC = SUPPORTREC.ALPHA(+) AND SUPPORTREC.CODE = '1' ";
                    if (string.IsNullOrEmpty(tcFirmfilter))
                        lcSourceStatement = lcSourceStatement + "AND INVEXCHG.FIRM_NUMBER IN (" + loLdcommon.gcFirmnumber + ")";
                    else
                        lcSourceStatement = lcSourceStatement + "AND INVEXCHG.FIRM_NUMBER IN (" + tcFirmfilter.Replace("'", "") + ") ";
                    lcSourceStatement = lcSourceStatement + " AND INVEXCHG.SYSTEMDATE >= TO_DATE('" + tdStartdate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                    lcSourceStatement = lcSourceStatement + " AND INVEXCHG.SYSTEMDATE <= TO_DATE('" + tdEnddate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                    lcSourceStatement = lcSourceStatement + "UNION ";

                    lcSourceStatement = lcSourceStatement + "SELECT " +
                                        "219 as firm_number, " +
                                        "INVEXCHG.PROVIDER as broker_code, " +
                                        "INVEXCHG.NY_STC AS T_PLACE_NK, " +
                                        "TO_CHAR(INVEXCHG.SYSTEMDATE,'YYYY-MM-DD') as SYSTEM_DATE , " +
                                        "TO_CHAR(INVEXCHG.SYSTEMDATE,'HH24:MI:SS') as SYSTEM_TIME , " +
                                        "SUPPORTREC.I_TYPE " +
                                        "FROM SUPPORTREC, INVEXCHG " +
                                        "WHERE INVEXCHG.NY_STC = SUPPORTREC.ALPHA(+) AND SUPPORTREC.CODE = '1' ";
                    if (string.IsNullOrEmpty(tcFirmfilter))
                        lcSourceStatement = lcSourceStatement + "AND INVEXCHG.FIRM_NUMBER IN (" + loLdcommon.gcFirmnumber + ")";
                    else
                        lcSourceStatement = lcSourceStatement + "AND INVEXCHG.FIRM_NUMBER IN (" + tcFirmfilter.Replace("'", "") + ") ";
                    lcSourceStatement = lcSourceStatement + " AND INVEXCHG.SYSTEMDATE >= TO_DATE('" + tdStartdate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                    lcSourceStatement = lcSourceStatement + " AND INVEXCHG.SYSTEMDATE <= TO_DATE('" + tdEnddate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                    lcSourceStatement = lcSourceStatement + "UNION ";

                    lcSourceStatement = lcSourceStatement + "SELECT " +
                                        "220 as firm_number, " +
                                        "INVEXCHG.PROVIDER as broker_code, " +
                                        "INVEXCHG.NY_STC AS T_PLACE_NK, " +
                                        "TO_CHAR(INVEXCHG.SYSTEMDATE,'YYYY-MM-DD') as SYSTEM_DATE , " +
                                        "TO_CHAR(INVEXCHG.SYSTEMDATE,'HH24:MI:SS') as SYSTEM_TIME , " +
                                        "SUPPORTREC.I_TYPE " +
                                        "FROM SUPPORTREC, INVEXCHG " +
                                        "WHERE INVEXCHG.NY_STC = SUPPORTREC.ALPHA(+) AND SUPPORTREC.CODE = '1' ";
                    if (string.IsNullOrEmpty(tcFirmfilter))
                        lcSourceStatement = lcSourceStatement + "AND INVEXCHG.FIRM_NUMBER IN (" + loLdcommon.gcFirmnumber + ")";
                    else
                        lcSourceStatement = lcSourceStatement + "AND INVEXCHG.FIRM_NUMBER IN (" + tcFirmfilter.Replace("'", "") + ") ";
                    lcSourceStatement = lcSourceStatement + " AND INVEXCHG.SYSTEMDATE >= TO_DATE('" + tdStartdate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                    lcSourceStatement = lcSourceStatement + " AND INVEXCHG.SYSTEMDATE <= TO_DATE('" + tdEnddate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                    lcSourceStatement = lcSourceStatement + "UNION ";

                    lcSourceStatement = lcSourceStatement + "SELECT " +
                                        "401 as firm_number, " +
                                        "INVEXCHG.PROVIDER as broker_code, " +
                                        "INVEXCHG.NY_STC AS T_PLACE_NK, " +
                                        "TO_CHAR(INVEXCHG.SYSTEMDATE,'YYYY-MM-DD') as SYSTEM_DATE , " +
                                        "TO_CHAR(INVEXCHG.SYSTEMDATE,'HH24:MI:SS') as SYSTEM_TIME , " +
                                        "SUPPORTREC.I_TYPE " +
                                        "FROM SUPPORTREC, INVEXCHG " +
                                        "WHERE INVEXCHG.NY_STC = SUPPORTREC.ALPHA(+) AND SUPPORTREC.CODE = '1' ";
                    if (string.IsNullOrEmpty(tcFirmfilter))
                        lcSourceStatement = lcSourceStatement + "AND INVEXCHG.FIRM_NUMBER IN (" + loLdcommon.gcFirmnumber + ")";
                    else
                        lcSourceStatement = lcSourceStatement + "AND INVEXCHG.FIRM_NUMBER IN (" + tcFirmfilter.Replace("'", "") + ") ";
                    lcSourceStatement = lcSourceStatement + " AND INVEXCHG.SYSTEMDATE >= TO_DATE('" + tdStartdate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                    lcSourceStatement = lcSourceStatement + " AND INVEXCHG.SYSTEMDATE <= TO_DATE('" + tdEnddate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                    lcSourceStatement = lcSourceStatement + "UNION ";

                    lcSourceStatement = lcSourceStatement + "SELECT " +
                                        "404 as firm_number, " +
                                        "INVEXCHG.PROVIDER as broker_code, " +
                                        "INVEXCHG.NY_STC AS T_PLACE_NK, " +
                                        "TO_CHAR(INVEXCHG.SYSTEMDATE,'YYYY-MM-DD') as SYSTEM_DATE , " +
                                        "TO_CHAR(INVEXCHG.SYSTEMDATE,'HH24:MI:SS') as SYSTEM_TIME , " +
                                        "SUPPORTREC.I_TYPE " +
                                        "FROM SUPPORTREC, INVEXCHG " +
                                        "WHERE INVEXCHG.NY_STC = SUPPORTREC.ALPHA(+) AND SUPPORTREC.CODE = '1' ";
                    if (string.IsNullOrEmpty(tcFirmfilter))
                        lcSourceStatement = lcSourceStatement + "AND INVEXCHG.FIRM_NUMBER IN (" + loLdcommon.gcFirmnumber + ")";
                    else
                        lcSourceStatement = lcSourceStatement + "AND INVEXCHG.FIRM_NUMBER IN (" + tcFirmfilter.Replace("'", "") + ") ";
                    lcSourceStatement = lcSourceStatement + " AND INVEXCHG.SYSTEMDATE >= TO_DATE('" + tdStartdate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                    lcSourceStatement = lcSourceStatement + " AND INVEXCHG.SYSTEMDATE <= TO_DATE('" + tdEnddate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                    lcSourceStatement = lcSourceStatement + "UNION ";

                    lcSourceStatement = lcSourceStatement + "SELECT " +
                                        "402 as firm_number, " +
                                        "INVEXCHG.PROVIDER as broker_code, " +
                                        "INVEXCHG.NY_STC AS T_PLACE_NK, " +
                                        "TO_CHAR(INVEXCHG.SYSTEMDATE,'YYYY-MM-DD') as SYSTEM_DATE , " +
                                        "TO_CHAR(INVEXCHG.SYSTEMDATE,'HH24:MI:SS') as SYSTEM_TIME , " +
                                        "SUPPORTREC.I_TYPE " +
                                        "FROM SUPPORTREC, INVEXCHG " +
                                        "WHERE INVEXCHG.NY_STC = SUPPORTREC.ALPHA(+) AND SUPPORTREC.CODE = '1' ";
                    if (string.IsNullOrEmpty(tcFirmfilter))
                        lcSourceStatement = lcSourceStatement + "AND INVEXCHG.FIRM_NUMBER IN (" + loLdcommon.gcFirmnumber + ")";
                    else
                        lcSourceStatement = lcSourceStatement + "AND INVEXCHG.FIRM_NUMBER IN (" + tcFirmfilter.Replace("'", "") + ") ";
                    lcSourceStatement = lcSourceStatement + " AND INVEXCHG.SYSTEMDATE >= TO_DATE('" + tdStartdate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                    lcSourceStatement = lcSourceStatement + " AND INVEXCHG.SYSTEMDATE <= TO_DATE('" + tdEnddate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                    // The last branch ends in UNION so the main SELECT below is appended as one
                    // more branch; when tnOnlymodified is not 1 the main SELECT is the whole
                    // query.
                    lcSourceStatement = lcSourceStatement + " UNION ";
                }

                // The main SELECT is the only branch that keeps each row's own FIRM_NUMBER.
                lcSourceStatement = lcSourceStatement + "SELECT " +
                                    "INVEXCHG.FIRM_NUMBER as firm_number, " +
                                    "INVEXCHG.PROVIDER as broker_code, " +
                                    "INVEXCHG.NY_STC AS T_PLACE_NK, " +
                                    "TO_CHAR(INVEXCHG.SYSTEMDATE,'YYYY-MM-DD') as SYSTEM_DATE , " +
                                    "TO_CHAR(INVEXCHG.SYSTEMDATE,'HH24:MI:SS') as SYSTEM_TIME , " +
                                    "SUPPORTREC.I_TYPE " +
                                    "FROM " +
                                    "SUPPORTREC, INVEXCHG " +
                                    "WHERE " +
                                    "INVEXCHG.NY_STC = SUPPORTREC.ALPHA(+) AND " +
                                    "SUPPORTREC.CODE = '1' ";
                // With tnOnlymodified 1, rows lacking a SYSTEMDATE or NY_STC are dropped from the
                // main SELECT only.
                if (tnOnlymodified == 1)
                {
                    lcSourceStatement = lcSourceStatement + "AND INVEXCHG.SYSTEMDATE IS NOT NULL ";
                    lcSourceStatement = lcSourceStatement + "AND INVEXCHG.NY_STC IS NOT NULL ";
                }
                if (string.IsNullOrEmpty(tcFirmfilter))
                    lcSourceStatement = lcSourceStatement + "AND INVEXCHG.FIRM_NUMBER IN (" + loLdcommon.gcFirmnumber + ")";
                else
                    lcSourceStatement = lcSourceStatement + "AND INVEXCHG.FIRM_NUMBER IN (" + tcFirmfilter.Replace("'", "") + ") ";
                // I_TYPE must be non-null in the main SELECT. lcDatefilter is empty unless
                // tnTimeselection is 1, and it starts with a space, so it joins directly after IS
                // NOT NULL.
                lcSourceStatement = lcSourceStatement + " AND SUPPORTREC.I_TYPE IS NOT NULL " + lcDatefilter;
                // tnIgnoreProvider 0 requires a provider; any other value lets rows with a NULL
                // PROVIDER through, and these write as '<firm> ;' with an empty broker code.
                if (tnIgnoreProvider == 0)
                {
                    lcSourceStatement = lcSourceStatement + "AND INVEXCHG.PROVIDER IS NOT NULL ";
                }

                // The ORDER BY names output aliases, so it sorts the whole union. Sorting by
                // FIRM_NUMBER first keeps each firm's rows together, which the group lines in the
                // loop rely on: a firm whose rows were split apart would get a second group line.
                lcSourceStatement = lcSourceStatement + "ORDER BY FIRM_NUMBER " +
                                                        "       ,BROKER_CODE " +
                                                        "       ,I_TYPE " +
                                                        "       ,T_PLACE_NK ";


                // Stored on loLdcommon so the finally can dispose it.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSourceStatement, loLdcommon.gcConn);

                loLdcommon.moDataadapter.Fill(loDataTable);

                // Truncates an existing file of the same name; the file is opened only after the
                // query succeeded.
                loStreamwriter = new StreamWriter(lcOutfilename);

                //write the header
                loStreamwriter.WriteLine("$$ Ste DG");
				
                // lnRetValueTotal counts rows read, while lnLinewritten counts every line after
                // the header, group lines included. Example: three rows across two firms give 3
                // read and 5 written.
                long lnRetValueTotal = loDataTable.Rows.Count;
                long lnLinewritten = 0;
                // Starts empty so the first row with a non-empty firm number always gets a group
                // line.
                string lcLastfirmnumber = string.Empty;
                //write every line
                for(int lnCounter=0;lnCounter<=loDataTable.Rows.Count-1;lnCounter++)
                {
                    // A group line "<firm> _" is written whenever the firm number changes, before
                    // that firm's first row. For example, rows (201,A), (201,B), (211,C) produce
                    // "201 _", "201 A;", "201 B;", "211 _", "211 C;". lcLastfirmnumber holds the
                    // firm number of the last group line written.
                    if (lcLastfirmnumber != Convert.ToString(loDataTable.Rows[lnCounter]["FIRM_NUMBER"]))
                    {
                        // A row with an empty or null firm number gets no group line and does not
                        // update lcLastfirmnumber. Its data line starts with a space, for example "
                        // B1;".
                        if (!string.IsNullOrEmpty(Convert.ToString(loDataTable.Rows[lnCounter]["FIRM_NUMBER"])))
                        {
                            loStreamwriter.WriteLine(Convert.ToString(loDataTable.Rows[lnCounter]["FIRM_NUMBER"]).Trim() + " _");
                            lnLinewritten++;
                            lcLastfirmnumber = Convert.ToString(loDataTable.Rows[lnCounter]["FIRM_NUMBER"]);
                        }
                    }
                    // Each data line is the trimmed firm number, a space, the trimmed broker code
                    // and a semicolon. T_PLACE_NK, SYSTEM_DATE, SYSTEM_TIME and I_TYPE are used
                    // only for sorting and in the returned table.
                    loStreamwriter.WriteLine( Convert.ToString(loDataTable.Rows[lnCounter]["FIRM_NUMBER"]).Trim() +" "+ Convert.ToString(loDataTable.Rows[lnCounter]["BROKER_CODE"]).Trim() + ";");
                    lnLinewritten ++;
                }
				
                //write the line
                if (loDataTable.Rows.Count > 0 && lcLastfirmnumber != Convert.ToString(loDataTable.Rows[loDataTable.Rows.Count - 1]["FIRM_NUMBER"]))
                {
                    if (!string.IsNullOrEmpty(Convert.ToString(loDataTable.Rows[loDataTable.Rows.Count - 1]["FIRM_NUMBER"])))
                    {
                        loStreamwriter.WriteLine(Convert.ToString(loDataTable.Rows[loDataTable.Rows.Count - 1]["FIRM_NUMBER"]).Trim() + " _");
                        lnLinewritten++;
                    }
                }

                //close the stream output
                if (loStreamwriter != null)
                    loStreamwriter.Close();
                tcProductfile = lcOutfilename;

                // The description here is a fixed text, not a resource as in the other exports.
                // The writer was closed above, so FileInfo reports the full flushed size.
                loLdcommon.setUserImportFilesstat(DateTime.Now, "export Invexchangeenabled", lcOutfilename.Trim() + "," + tcVersionnumber.Trim(), string.Empty, string.Empty, 0, lnRetValueTotal, lnLinewritten, new FileInfo(lcOutfilename).Length, File.GetLastWriteTime(lcOutfilename), 0, 0);

                // The count in the success text is rows read, so group lines are not included.
                loLdcommon.gcErrormessage =  LanguageResource.GetApplicationString("app_common_numberofrecordsaffected", "app_common_numberofrecordsaffected1")  +" "+ loDataTable.Rows.Count.ToString();

                // Closed here and then disposed by the finally.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                if (loStreamwriter != null) loStreamwriter.Dispose();
                loStreamwriter = null;
				
                return loDataTable;		
            }
            catch(Exception foErr)
            {
                int lnLinetoreport=0;

                // Same line-number extraction as in IsinHaircut; reflection reports this method as
                // Invexchangeenabled.
                if(Regex.IsMatch(foErr.StackTrace, BusinessLogicLayer.FindLineNumber) == true)
                {
                    if(Regex.Match(foErr.StackTrace, BusinessLogicLayer.FindLineNumber).Index > 0)
                    {
                        lnLinetoreport = Convert.ToInt32(foErr.StackTrace.Substring(foErr.StackTrace.LastIndexOf(BusinessLogicLayer.LineTxt) + BusinessLogicLayer.LineTxt.Length));
                    }
                }
				
                loLdcommon.gcErrormessage = BusinessLogicLayer.GeneralErr1  + foErr.Message + Environment.NewLine 
                    + BusinessLogicLayer.GeneralErr2 + MethodBase.GetCurrentMethod().Name
                        + BusinessLogicLayer.GeneralErr3 + lnLinetoreport.ToString();
			
                loLdcommon.WriteToErrorLog(BusinessLogicLayer.ErrorLogSource, foErr.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSourceStatement);
				
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
				
                // Closing flushes what was written before the failure; the partial file stays on
                // disk while tcProductfile is set to null.
                if(loStreamwriter!=null)loStreamwriter.Close();
                if(loStreamwriter!=null)loStreamwriter.Dispose();
                loStreamwriter = null;

                tcProductfile = null;
                return null;
            }
            finally
            {
                // Reached on every exit from the try, including the directory-failure return, but
                // not after the two checks above the try.
                if (loLdcommon.moDataadapter != null) loLdcommon.moDataadapter.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
        /// <summary>
        /// The export import function of the invclient CTCL client table Entire client
        /// contains clientlike used IgnoreActiveClient, ignore FirmList StartDate NDD EndDate IgnoreModifiedDate firmnumber
        /// </summary>
        /// <param name="tcFilepath"></param>
        /// <param name="loLdcommon"></param>
        /// <param name="tnEntireclient"></param>
        /// <param name="tcClientlike"></param>
        /// <param name="tnOnlyactiveclient"></param>
        /// <param name="tcFirmfilter"></param>
        /// <param name="tcProductfile"></param>
        /// <param name="tcVersionnumber"></param>
        /// <param name="tnTimeselection"></param>
        /// <param name="tdStartdate"></param>
        /// <param name="tdEnddate"></param>
        /// <param name="tnOnlymodified"></param>
        /// <returns></returns>
        public DataTable Clientexportenabled(string tcFilepath, ldclasslibrary loLdcommon, int tnEntireclient,string tcClientlike, int tnOnlyactiveclient, string tcFirmfilter, out string tcProductfile, string tcVersionnumber,int tnTimeselection, DateTime tdStartdate, DateTime tdEnddate, int tnOnlymodified)
        {
            // As in Invexchangeenabled these checks sit before the try. This method has no
            // finally, so on every path gcConn is at most closed, never disposed, and
            // moDataadapter stays assigned on loLdcommon for the caller to release.
            if (loLdcommon.gcConn.State != ConnectionState.Open) 
            {
                loLdcommon.gcErrormessage = Ldcommon.CommonFunctions.msConnstate_notopen;
                tcProductfile = null;
                return null;
            }

            if (System.Environment.Is64BitOperatingSystem == true)
            {
                if (Environment.Is64BitProcess == false)
                {
                    loLdcommon.gcErrormessage = LanguageResource.GetApplicationString("app_common_64bitnotsupported", "app_common_64bitnotsupported");
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    tcProductfile = null;
                    return null;
                }
            }

            StreamWriter loStreamwriter = null;
            string lcSourceStatement = string.Empty;
			
            try
            {
                // check the directory in write better to check before enter the loop
                string lcFilepath;
                // Same resolution as in the other exports: a blank path means the temp directory,
                // anything else is trimmed and used.
                if (tcFilepath.Trim() == "")
                {
                    lcFilepath = Path.GetTempPath();
                }
                else
                {
                    lcFilepath = tcFilepath.Trim();
                }

                if (Directory.Exists(lcFilepath) == false)
                {
                    try
                    {
                        Directory.CreateDirectory(lcFilepath);
                    }
                    catch (Exception foErr1)
                    {
                        string lcStackTrace = string.Empty;

                        if (Regex.IsMatch(foErr1.StackTrace, BusinessLogicLayer.FindLineNumber) == true)
                        {
                            if (Regex.Match(foErr1.StackTrace, BusinessLogicLayer.FindLineNumber).Index > 0)
                            {
                                lcStackTrace = foErr1.StackTrace.Substring(foErr1.StackTrace.IndexOf(BusinessLogicLayer.LineTxt, 0) + BusinessLogicLayer.LineTxt.Length);
                            }
                        }

                        loLdcommon.gcErrormessage = LanguageResource.GetApplicationString("msg_common_lc", "msg_common_nodir") + " " + lcFilepath + LanguageResource.GetApplicationString("msg_common_lc", "msg_common_nodir1");

                        loLdcommon.WriteToErrorLog(BusinessLogicLayer.ErrorLogSource, foErr1.StackTrace, loLdcommon.gcErrormessage, string.Empty, BusinessLogicLayer.MessageTitle, lcSourceStatement);

                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }

                        // Closes without disposing; with no finally here, gcConn stays assigned on
                        // loLdcommon.
                        tcProductfile = null;
                        return null;
                    }
                }

                // create the right name of the export. make sure that make
                string lcDatefilter;
                string lcOutfilename;

                lcDatefilter = string.Empty;
                // The outer date filter applies only when tnTimeselection is 1 and tnOnlymodified
                // is 0; with tnOnlymodified 1 the range moves into the CLIENTKEYS branches
                // instead, so it is applied once either way. Example: tnTimeselection 1 with
                // tnOnlymodified 0 filters INVCLIENT.SYSTEMDATE in the outer query, while
                // tnTimeselection 0 applies no date range at all.
                if (tnTimeselection == 1 && tnOnlymodified==0)
                {
                    lcDatefilter = lcDatefilter + " AND INVCLIENT.SYSTEMDATE >=  TO_DATE('" + tdStartdate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                    lcDatefilter = lcDatefilter + " AND INVCLIENT.SYSTEMDATE <= TO_DATE('" + tdEnddate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                }

                if (!string.IsNullOrEmpty(tcFirmfilter))
                {
                    // Validated and stripped of quotes as in Invexchangeenabled; an invalid list
                    // ends in the catch with a null result.
                    tcFirmfilter = FirmFilterList(tcFirmfilter);
                }

                lcOutfilename = string.Empty;
                // Built like the Invexchangeenabled name with a different resource prefix:
                // directory, prefix, trimmed user id, '_', date and extension.
                lcOutfilename = lcFilepath + Path.DirectorySeparatorChar +
                                LanguageResource.GetApplicationString("msg_common_lc", "msg_common_XELAT") + loLdcommon.gcUserid.Trim() + "_" +
                                DateTime.Now.ToString(DataTypeFormats.YyyyMmddDateString) + "." + LanguageResource.GetApplicationString("msg_common_lc", "msg_common_txt");
				
                DataTable loDataTable = new DataTable();

                // CLIENTKEYS is a WITH clause listing (FIRM_NUMBER, CLIENT_CODE) pairs; the outer
                // query joins INVCLIENT to it on both columns, so only clients whose pair appears
                // here are exported. The clause stays open until the closing parenthesis appended
                // after its last branch.
                lcSourceStatement = lcSourceStatement + "WITH CLIENTKEYS AS ( ";
                // When tnOnlymodified is 1, eleven branches each pick clients whose TRADING_ID is
                // 'SYSTEM' for one literal firm. Each branch also applies the firm list, so a
                // literal firm contributes rows only when it is in that list too; unlike
                // Invexchangeenabled, FIRM_NUMBER here is the real column, so no row is relabeled.
                if (tnOnlymodified == 1)
                {
                    lcSourceStatement = lcSourceStatement + "SELECT INVCLIENT.FIRM_NUMBER, INVCLIENT.CLIENT_CODE " +
                                        "FROM INVCLIENT " +
                                        "WHERE INVCLIENT.TRADING_ID = 'SYSTEM' AND INVCLIENT.FIRM_NUMBER = 201 ";
                    if (string.IsNullOrEmpty(tcFirmfilter))
                        lcSourceStatement = lcSourceStatement + "AND INVCLIENT.FIRM_NUMBER IN (" + loLdcommon.gcFirmnumber + ")";
                    else
                        lcSourceStatement = lcSourceStatement + "AND INVCLIENT.FIRM_NUMBER IN (" + tcFirmfilter.Replace("'", "") + ") ";
                    // Inside this block tnOnlymodified is always 1, so this test depends only on
                    // tnTimeselection; the same holds for each branch below.
                    if (tnTimeselection == 1 && tnOnlymodified == 1)
                    {
                        lcSourceStatement = lcSourceStatement + " AND INVCLIENT.SYSTEMDATE >= TO_DATE('" + tdStartdate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                        lcSourceStatement = lcSourceStatement + " AND INVCLIENT.SYSTEMDATE <= TO_DATE('" + tdEnddate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                    }
                    // Each UNION also removes duplicate (FIRM_NUMBER, CLIENT_CODE) pairs, so a
                    // client found by several branches joins the outer query once.
                    lcSourceStatement = lcSourceStatement + " UNION ";

                    lcSourceStatement = lcSourceStatement + "SELECT INVCLIENT.FIRM_NUMBER, INVCLIENT.CLIENT_CODE " +
                                        "FROM INVCLIENT WHERE INVCLIENT.TRADING_ID = 'SYSTEM' AND INVCLIENT.FIRM_NUMBER = 211 ";
                    if (string.IsNullOrEmpty(tcFirmfilter))
                        lcSourceStatement = lcSourceStatement + "AND INVCLIENT.FIRM_NUMBER IN (" + loLdcommon.gcFirmnumber + ")";
                    else
                        lcSourceStatement = lcSourceStatement + "AND INVCLIENT.FIRM_NUMBER IN (" + tcFirmfilter.Replace("'", "") + ") ";
                    if (tnTimeselection == 1 && tnOnlymodified == 1)
                    {
                        lcSourceStatement = lcSourceStatement + " AND INVCLIENT.SYSTEMDATE >= TO_DATE('" + tdStartdate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                        lcSourceStatement = lcSourceStatement + " AND INVCLIENT.SYSTEMDATE <= TO_DATE('" + tdEnddate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                    }
                    lcSourceStatement = lcSourceStatement + " UNION  ";

                    lcSourceStatement = lcSourceStatement + "SELECT INVCLIENT.FIRM_NUMBER, INVCLIENT.CLIENT_CODE " +
                                        "FROM INVCLIENT WHERE INVCLIENT.TRADING_ID = 'SYSTEM' AND INVCLIENT.FIRM_NUMBER = 202 ";
                    if (string.IsNullOrEmpty(tcFirmfilter))
                        lcSourceStatement = lcSourceStatement + "AND INVCLIENT.FIRM_NUMBER IN (" + loLdcommon.gcFirmnumber + ")";
                    else
                        lcSourceStatement = lcSourceStatement + "AND INVCLIENT.FIRM_NUMBER IN (" + tcFirmfilter.Replace("'", "") + ") ";
                    if (tnTimeselection == 1 && tnOnlymodified == 1)
                    {
                        lcSourceStatement = lcSourceStatement + " AND INVCLIENT.SYSTEMDATE >= TO_DATE('" + tdStartdate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                        lcSourceStatement = lcSourceStatement + " AND INVCLIENT.SYSTEMDATE <= TO_DATE('" + tdEnddate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                    }
                    lcSourceStatement = lcSourceStatement + " UNION ";

                    lcSourceStatement = lcSourceStatement + "SELECT INVCLIENT.FIRM_NUMBER, INVCLIENT.CLIENT_CODE " +
                                        "FROM INVCLIENT WHERE INVCLIENT.TRADING_ID = 'SYSTEM' AND INVCLIENT.FIRM_NUMBER = 212 ";
                    if (string.IsNullOrEmpty(tcFirmfilter))
                        lcSourceStatement = lcSourceStatement + "AND INVCLIENT.FIRM_NUMBER IN (" + loLdcommon.gcFirmnumber + ")";
                    else
                        lcSourceStatement = lcSourceStatement + "AND INVCLIENT.FIRM_NUMBER IN (" + tcFirmfilter.Replace("'", "") + ") ";
                    if (tnTimeselection == 1 && tnOnlymodified == 1)
                    {
                        lcSourceStatement = lcSourceStatement + " AND INVCLIENT.SYSTEMDATE >= TO_DATE('" + tdStartdate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                        lcSourceStatement = lcSourceStatement + " AND INVCLIENT.SYSTEMDATE <= TO_DATE('" + tdEnddate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                    }
                    lcSourceStatement = lcSourceStatement + " UNION  ";

                    lcSourceStatement = lcSourceStatement + "SELECT INVCLIENT.FIRM_NUMBER, INVCLIENT.CLIENT_CODE " +
                                        "FROM INVCLIENT WHERE INVCLIENT.TRADING_ID = 'SYSTEM' AND INVCLIENT.FIRM_NUMBER = 219 ";
                    if (string.IsNullOrEmpty(tcFirmfilter))
                        lcSourceStatement = lcSourceStatement + "AND INVCLIENT.FIRM_NUMBER IN (" + loLdcommon.gcFirmnumber + ")";
                    else
                        lcSourceStatement = lcSourceStatement + "AND INVCLIENT.FIRM_NUMBER IN (" + tcFirmfilter.Replace("'", "") + ") ";
                    if (tnTimeselection == 1 && tnOnlymodified == 1)
                    {
                        lcSourceStatement = lcSourceStatement + " AND INVCLIENT.SYSTEMDATE >= TO_DATE('" + tdStartdate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                        lcSourceStatement = lcSourceStatement + " AND INVCLIENT.SYSTEMDATE <= TO_DATE('" + tdEnddate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                    }
                    lcSourceStatement = lcSourceStatement + "  UNION ";

                    lcSourceStatement = lcSourceStatement + "SELECT INVCLIENT.FIRM_NUMBER, INVCLIENT.CLIENT_CODE " +
                                        "FROM INVCLIENT WHERE INVCLIENT.TRADING_ID = 'SYSTEM' AND INVCLIENT.FIRM_NUMBER = 220 ";
                    if (string.IsNullOrEmpty(tcFirmfilter))
                        lcSourceStatement = lcSourceStatement + "AND INVCLIENT.FIRM_NUMBER IN (" + loLdcommon.gcFirmnumber + ")";
                    else
                        lcSourceStatement = lcSourceStatement + "AND INVCLIENT.FIRM_NUMBER IN (" + tcFirmfilter.Replace("'", "") + ") ";
                    if (tnTimeselection == 1 && tnOnlymodified == 1)
                    {
                        lcSourceStatement = lcSourceStatement + " AND INVCLIENT.SYSTEMDATE >= TO_DATE('" + tdStartdate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                        lcSourceStatement = lcSourceStatement + " AND INVCLIENT.SYSTEMDATE <= TO_DATE('" + tdEnddate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                    }
                    lcSourceStatement = lcSourceStatement + " UNION ";

                    lcSourceStatement = lcSourceStatement + "SELECT INVCLIENT.FIRM_NUMBER, INVCLIENT.CLIENT_CODE " +
                                        "FROM INVCLIENT WHERE INVCLIENT.TRADING_ID = 'SYSTEM' AND INVCLIENT.FIRM_NUMBER = 401 ";
                    if (string.IsNullOrEmpty(tcFirmfilter))
                        lcSourceStatement = lcSourceStatement + "AND INVCLIENT.FIRM_NUMBER IN (" + loLdcommon.gcFirmnumber + ")";
                    else
                        lcSourceStatement = lcSourceStatement + "AND INVCLIENT.FIRM_NUMBER IN (" + tcFirmfilter.Replace("'", "") + ") ";
                    if (tnTimeselection == 1 && tnOnlymodified == 1)
                    {
                        lcSourceStatement = lcSourceStatement + " AND INVCLIENT.SYSTEMDATE >= TO_DATE('" + tdStartdate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                        lcSourceStatement = lcSourceStatement + " AND INVCLIENT.SYSTEMDATE <= TO_DATE('" + tdEnddate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                    }
                    lcSourceStatement = lcSourceStatement + " UNION ";

                    lcSourceStatement = lcSourceStatement + "SELECT INVCLIENT.FIRM_NUMBER, INVCLIENT.CLIENT_CODE " +
                                        "FROM INVCLIENT WHERE INVCLIENT.TRADING_ID = 'SYSTEM' AND INVCLIENT.FIRM_NUMBER = 404 ";
                    if (string.IsNullOrEmpty(tcFirmfilter))
                        lcSourceStatement = lcSourceStatement + "AND INVCLIENT.FIRM_NUMBER IN (" + loLdcommon.gcFirmnumber + ")";
                    else
                        lcSourceStatement = lcSourceStatement + "AND INVCLIENT.FIRM_NUMBER IN (" + tcFirmfilter.Replace("'", "") + ") ";
                    if (tnTimeselection == 1 && tnOnlymodified == 1)
                    {
                        lcSourceStatement = lcSourceStatement + " AND INVCLIENT.SYSTEMDATE >= TO_DATE('" + tdStartdate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                        lcSourceStatement = lcSourceStatement + " AND INVCLIENT.SYSTEMDATE <= TO_DATE('" + tdEnddate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                    }
                    lcSourceStatement = lcSourceStatement + " UNION ";

                    lcSourceStatement = lcSourceStatement + "SELECT INVCLIENT.FIRM_NUMBER, INVCLIENT.CLIENT_CODE " +
                                        "FROM INVCLIENT WHERE INVCLIENT.TRADING_ID = 'SYSTEM' AND INVCLIENT.FIRM_NUMBER = 402 ";
                    if (string.IsNullOrEmpty(tcFirmfilter))
                        lcSourceStatement = lcSourceStatement + "AND INVCLIENT.FIRM_NUMBER IN (" + loLdcommon.gcFirmnumber + ")";
                    else
                        lcSourceStatement = lcSourceStatement + "AND INVCLIENT.FIRM_NUMBER IN (" + tcFirmfilter.Replace("'", "") + ") ";
                    if (tnTimeselection == 1 && tnOnlymodified == 1)
                    {
                        lcSourceStatement = lcSourceStatement + " AND INVCLIENT.SYSTEMDATE >= TO_DATE('" + tdStartdate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                        lcSourceStatement = lcSourceStatement + " AND INVCLIENT.SYSTEMDATE <= TO_DATE('" + tdEnddate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                    }
                    lcSourceStatement = lcSourceStatement + " UNION ";

                    lcSourceStatement = lcSourceStatement + "SELECT INVCLIENT.FIRM_NUMBER, INVCLIENT.CLIENT_CODE " +
                                        "FROM INVCLIENT WHERE INVCLIENT.TRADING_ID = 'SYSTEM' AND INVCLIENT.FIRM_NUMBER = 403 ";
                    if (string.IsNullOrEmpty(tcFirmfilter))
                        lcSourceStatement = lcSourceStatement + "AND INVCLIENT.FIRM_NUMBER IN (" + loLdcommon.gcFirmnumber + ")";
                    else
                        lcSourceStatement = lcSourceStatement + "AND INVCLIENT.FIRM_NUMBER IN (" + tcFirmfilter.Replace("'", "") + ") ";
                    if (tnTimeselection == 1 && tnOnlymodified == 1)
                    {
                        lcSourceStatement = lcSourceStatement + " AND INVCLIENT.SYSTEMDATE >= TO_DATE('" + tdStartdate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                        lcSourceStatement = lcSourceStatement + " AND INVCLIENT.SYSTEMDATE <= TO_DATE('" + tdEnddate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                    }
                    lcSourceStatement = lcSourceStatement + " UNION ";

                    lcSourceStatement = lcSourceStatement + "SELECT INVCLIENT.FIRM_NUMBER, INVCLIENT.CLIENT_CODE " +
                                        "FROM INVCLIENT WHERE INVCLIENT.TRADING_ID = 'SYSTEM' AND INVCLIENT.FIRM_NUMBER = 410 ";
                    if (string.IsNullOrEmpty(tcFirmfilter))
                        lcSourceStatement = lcSourceStatement + "AND INVCLIENT.FIRM_NUMBER IN (" + loLdcommon.gcFirmnumber + ")";
                    else
                        lcSourceStatement = lcSourceStatement + "AND INVCLIENT.FIRM_NUMBER IN (" + tcFirmfilter.Replace("'", "") + ") ";
                    if (tnTimeselection == 1 && tnOnlymodified == 1)
                    {
                        lcSourceStatement = lcSourceStatement + " AND INVCLIENT.SYSTEMDATE >= TO_DATE('" + tdStartdate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                        lcSourceStatement = lcSourceStatement + " AND INVCLIENT.SYSTEMDATE <= TO_DATE('" + tdEnddate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                    }
                    lcSourceStatement = lcSourceStatement + " UNION   ";
                }
                // The final CTE branch has no TRADING_ID condition. It takes the date range as the
                // blocks above do, as it admits every client of the firms. "1 = 1" lets every
                // later condition start with AND.
                lcSourceStatement = lcSourceStatement + "SELECT INVCLIENT.FIRM_NUMBER, INVCLIENT.CLIENT_CODE " +
                                    "FROM INVCLIENT " +
                                    "WHERE " + " " + " 1 = 1 ";
                // The final branch takes every client of the firm list, with the date range only
                // when both flags are 1.
                if (string.IsNullOrEmpty(tcFirmfilter))
                    lcSourceStatement = lcSourceStatement + "AND INVCLIENT.FIRM_NUMBER IN (" + loLdcommon.gcFirmnumber + ")";
                else
                    lcSourceStatement = lcSourceStatement + "AND INVCLIENT.FIRM_NUMBER IN (" + tcFirmfilter.Replace("'", "") + ") ";
                if (tnTimeselection == 1 && tnOnlymodified == 1)
                {
                    lcSourceStatement = lcSourceStatement + " AND INVCLIENT.SYSTEMDATE >= TO_DATE('" + tdStartdate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                    lcSourceStatement = lcSourceStatement + " AND INVCLIENT.SYSTEMDATE <= TO_DATE('" + tdEnddate.ToString(DataTypeFormats.OliviaDateFormat) + "','" + DataTypeFormats.OracleDateMask + "') ";
                }

                // The closing parenthesis ends CLIENTKEYS and the outer SELECT lists the export
                // columns. DEPOSITARY is aliased deposisnch3, and SYSTEMDATE and BIRTHDATE become
                // YYYY-MM-DD text. CO_FLAG becomes 'CO' for 1 and 'NA' for anything else, NULL
                // included, and PATH_ID is the constant '00000'.
                lcSourceStatement = lcSourceStatement + ") " +
                                  "SELECT " +
                                  "INVCLIENT.FIRM_NUMBER, " +
                                  "INVCLIENT.CLIENT_CODE, " +
                                  "INVCLIENT.ACCOUNT_TYPE, " +
                                  "INVCLIENT.ALTERNATIVE_NUMBER, " +
                                  "INVCLIENT.NAME, " +
                                  "INVCLIENT.NAME2, " +
                                  "INVCLIENT.EKK_CODE, " +
                                  "INVCLIENT.ISACTIVE, " +
                                  "INVCLIENT.CLIENT_REFERENCE, " +
                                  "INVCLIENT.TAX_NUMBER, " +
                                  "INVCLIENT.NOTES, " +
                                  "INVCLIENT.ADDRESS1, " +
                                  "INVCLIENT.ADDRESS2, " +
                                  "INVCLIENT.ADDRESS3, " +
                                  "INVCLIENT.ADDRESS4, " +
                                  "INVCLIENT.SETTING1, " +
                                  "INVCLIENT.SETTING2, " +
                                  "INVCLIENT.COMMISSION_CODE, " +
                                  "INVCLIENT.DEPOSITARY as deposisnch3, " +
                                  "INVCLIENT.INTERNATIONAL_CODE, " +
                                  "INVCLIENT.CLIENT_RESTRICTIONS, " +
                                  "TO_CHAR(INVCLIENT.SYSTEMDATE,'YYYY-MM-DD') as systemdate, " +
                                  "INVCLIENT.OPERATOR_CODE, " +
                                  "INVCLIENT.SETTING3, " +
                                  "INVCLIENT.SETTING4, " +
                                  "INVCLIENT.USER_FIELD1, " +
                                  "INVCLIENT.USER_FIELD2, " +
                                  "INVCLIENT.USER_FIELD3, " +
                                  "INVCLIENT.USER_FIELD4, " +
                                  "INVCLIENT.INTERNATIONAL_CLIENT, " +
                                  "INVCLIENT.CL_UNDER_NAME, " +
                                  "INVCLIENT.USE_CUSTCODE, " +
                                  "INVCLIENT.CUSTODY_CODE, " +
                                  "INVCLIENT.CL_NATIONAL_ID, " +
                                  "INVCLIENT.COUNTRY_CODE, " +
                                  "INVCLIENT.BIRTHPLACE, " +
                                  "INVCLIENT.RESIDENCY_CODE, " +
                                  "INVCLIENT.TAX_OFFICE_CODE, " +
                                  "TO_CHAR(INVCLIENT.BIRTHDATE,'YYYY-MM-DD') as BIRTHDATE, " +
                                  "INVCLIENT.MIFID_DONT_CATEGORIZE, " +
                                  "( " +
                                  "CASE WHEN INVCLIENT.CO_FLAG = 1 THEN 'CO' ELSE 'NA' END) AS CO_FLAG, " +
                                  "'00000' AS PATH_ID " +
                                  "FROM INVCLIENT, CLIENTKEYS " +
                                  "WHERE " + " " + " 1 = 1 ";
                // With tnOnlymodified 1, clients lacking a SYSTEMDATE or CLIENT_CODE are left out.
                if (tnOnlymodified == 1)
                {
                    lcSourceStatement = lcSourceStatement + " AND INVCLIENT.SYSTEMDATE IS NOT NULL ";
                    lcSourceStatement = lcSourceStatement + " AND INVCLIENT.CLIENT_CODE IS NOT NULL ";
                }
                // Listing INVCLIENT and CLIENTKEYS in FROM with these two equalities forms an
                // inner join; without them every client row would pair with every key.
                lcSourceStatement = lcSourceStatement + " AND INVCLIENT.FIRM_NUMBER = CLIENTKEYS.FIRM_NUMBER AND INVCLIENT.CLIENT_CODE = CLIENTKEYS.CLIENT_CODE ";
                // Empty unless tnTimeselection is 1 and tnOnlymodified is 0.
                lcSourceStatement = lcSourceStatement + lcDatefilter;
                // With tnEntireclient 0 the client code must match the LIKE pattern in
                // tcClientlike, bound as :CLIENTLIKE; for example 'AB%' keeps codes starting with
                // AB. Any other value of tnEntireclient exports every client code.
                if (tnEntireclient == 0)
                    lcSourceStatement = lcSourceStatement + " and INVCLIENT.CLIENT_CODE like :CLIENTLIKE";
                // The firm list is applied in the outer query as well as in every CTE branch.
                if (string.IsNullOrEmpty(tcFirmfilter))
                    lcSourceStatement = lcSourceStatement + " and INVCLIENT.FIRM_NUMBER IN (" + loLdcommon.gcFirmnumber + ")";
                else
                    lcSourceStatement = lcSourceStatement + " and INVCLIENT.FIRM_NUMBER IN (" + tcFirmfilter.Replace("'", "")+ ") ";
                // tnOnlyactiveclient 1 keeps only clients whose ISACTIVE is '1'; any other value
                // includes inactive clients too.
                if (tnOnlyactiveclient == 1)
                    lcSourceStatement = lcSourceStatement + " and INVCLIENT.ISACTIVE = '1'";
                // Rows sort by client code, then upper-cased EKK_CODE, then firm number, so one
                // client code found under several firms appears together.
                lcSourceStatement = lcSourceStatement + " order by INVCLIENT.CLIENT_CODE,UPPER(INVCLIENT.EKK_CODE)," +
                                                        "INVCLIENT.FIRM_NUMBER";

                // Created before the parameter is added, since the parameter goes on the adapter's
                // SelectCommand.
                loLdcommon.moDataadapter=new OracleDataAdapter(lcSourceStatement, loLdcommon.gcConn);
                if (tnEntireclient == 0)
                {
                    // The parameter is added only when the SQL contains :CLIENTLIKE. A null
                    // tcClientlike is sent as DBNull, and LIKE NULL matches no row, so the export
                    // then returns an empty table. With a single bind variable, ODP.NET's default
                    // positional binding and the parameter name agree.
                    loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("CLIENTLIKE", (object)tcClientlike ?? DBNull.Value));
                }

                loLdcommon.moDataadapter.Fill(loDataTable);

                loStreamwriter = new StreamWriter(lcOutfilename);

                //write the header
                loStreamwriter.WriteLine("CLIENT_CODE;CLIENTTAX_NUMBER;ACCOUNT_TYPE;ALTERNATIVE_NUMBER;CLIENTNAME2;CLIENTNAME1;ISSUING_AUTHORITY;CLIENT_ISACTIVE;CLIENT_REFERENCE;ADDRESS1;ADDRESS2;ADDRESS3;GENERAL_INFO;");
				
                // lnRetValueTotal is the number of rows read, even when the version test below
                // writes none of them.
                long lnRetValueTotal = loDataTable.Rows.Count;
                long lnLinewritten = 0;
                //write every line
                for(int lnCounter=0;lnCounter<=loDataTable.Rows.Count-1;lnCounter++)
                {
                    // Data lines are written only when tcVersionnumber, trimmed, equals the
                    // msg_common_22 resource text. For any other version the file contains only
                    // the header. lnLinewritten counts only the data lines written.
                    if (tcVersionnumber.Trim() == LanguageResource.GetApplicationString("msg_common_newxli", "msg_common_22"))
                    {
                        // The line follows the 13-column header: code, tax number, account type,
                        // alternative number, an empty CLIENTNAME2, NAME as CLIENTNAME1, an empty
                        // ISSUING_AUTHORITY, ISACTIVE, reference, ADDRESS1, two empty address
                        // fields, and SETTING1 as GENERAL_INFO. Only CLIENT_REFERENCE has its
                        // semicolons replaced by spaces. SETTING1 is padded to 50 characters, cut
                        // to its first 50, then trimmed: a 60-character value keeps 50 characters,
                        // 'abc' stays 'abc', NULL becomes empty.
                        loStreamwriter.WriteLine(Convert.ToString(loDataTable.Rows[lnCounter]["CLIENT_CODE"]).Trim() +
                                                        ";" + Convert.ToString(loDataTable.Rows[lnCounter]["TAX_NUMBER"]).Trim() +
                                                        ";" + Convert.ToString(loDataTable.Rows[lnCounter]["ACCOUNT_TYPE"]).Trim() +
                                                        ";" + Convert.ToString(loDataTable.Rows[lnCounter]["ALTERNATIVE_NUMBER"]).Trim() +
                                                        ";;" + Convert.ToString(loDataTable.Rows[lnCounter]["NAME"]).Trim() +
                                                        ";;" + Convert.ToString(loDataTable.Rows[lnCounter]["ISACTIVE"]).Trim() +
                                                        ";" + Convert.ToString(loDataTable.Rows[lnCounter]["CLIENT_REFERENCE"]).Replace(";", " ").Trim() +
                                                        ";" + Convert.ToString(loDataTable.Rows[lnCounter]["ADDRESS1"]).Trim() +
                                                        ";;;" + Convert.ToString(loDataTable.Rows[lnCounter]["SETTING1"]).PadRight(50, ' ').Substring(0, 50).Trim() +
                                                        ";");
                        lnLinewritten ++;
                    }
                }
				
                //close the stream output
                if (loStreamwriter != null) loStreamwriter.Close();
                // The writer is closed and disposed before the statistics read the file size, so
                // the size includes every buffered line.
                if (loStreamwriter != null) loStreamwriter.Dispose();
                loStreamwriter = null;

                // Assigned before the statistics call; if that call fails, the catch resets it to
                // null.
                tcProductfile = lcOutfilename;

                // Uses the same description resource as IsinHaircut; lnLinewritten is 0 whenever
                // the version test wrote no data lines, while lnRetValueTotal still counts every
                // row read.
                loLdcommon.setUserImportFilesstat(DateTime.Now, LanguageResource.GetApplicationString("app_common_importfunctiondescription", "app_common_exportctclclient"), lcOutfilename.Trim() + "," + tcVersionnumber.Trim(), string.Empty, string.Empty, 0, lnRetValueTotal, lnLinewritten, new FileInfo(lcOutfilename).Length, File.GetLastWriteTime(lcOutfilename), 0, 0);

                // Success text with the number of rows read, whether or not they reached the file.
                loLdcommon.gcErrormessage =  LanguageResource.GetApplicationString("app_common_numberofrecordsaffected", "app_common_numberofrecordsaffected1")  +" "+ loDataTable.Rows.Count.ToString();

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                lcSourceStatement = null;
                return loDataTable;		
            }
            catch(Exception foErr)
            {
                int lnLinetoreport=0;

                if(Regex.IsMatch(foErr.StackTrace, BusinessLogicLayer.FindLineNumber) == true)
                {
                    if(Regex.Match(foErr.StackTrace, BusinessLogicLayer.FindLineNumber).Index > 0)
                    {
                        lnLinetoreport = Convert.ToInt32(foErr.StackTrace.Substring(foErr.StackTrace.LastIndexOf(BusinessLogicLayer.LineTxt) + BusinessLogicLayer.LineTxt.Length));
                    }
                }
				
                loLdcommon.gcErrormessage = BusinessLogicLayer.GeneralErr1  + foErr.Message + Environment.NewLine 
                            + BusinessLogicLayer.GeneralErr2 + MethodBase.GetCurrentMethod().Name
                            + BusinessLogicLayer.GeneralErr3 + lnLinetoreport.ToString();

                // The log source here is the method name from reflection, Clientexportenabled, in
                // place of ErrorLogSource used by the other exports.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, foErr.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSourceStatement);
				
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
				
                // Closing flushes what was written before the failure; the partial file stays on
                // disk while tcProductfile is set to null.
                if(loStreamwriter!=null)loStreamwriter.Close();
                if(loStreamwriter!=null)loStreamwriter.Dispose();
                loStreamwriter = null;

                tcProductfile = null;
                return null;
            }
        }

        /// <summary>
        /// Removes single quotes, then requires the rest to be digit groups separated by commas,
        /// with optional whitespace around numbers and commas; the returned text keeps that
        /// whitespace. Example: "'201', '211'" returns "201, 211", while "201;211" or "abc" throw
        /// ArgumentException, which the callers' catch blocks turn into a null result.
        /// </summary>
        private static string FirmFilterList(string tcFirmfilter)
        {
            string lcFirmlist = tcFirmfilter.Replace("'", "");
            // The pattern is anchored at both ends, so the whole string must match: a single
            // number such as 201 passes, while a whitespace-only string or a trailing comma fails.
            if (!Regex.IsMatch(lcFirmlist, @"^\s*\d+(\s*,\s*\d+)*\s*$"))
            {
                throw new ArgumentException("Invalid firm filter.", "tcFirmfilter");
            }
            return lcFirmlist;
        }
    }
}
