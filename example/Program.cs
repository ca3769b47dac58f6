/*
 * Runs the three exports one after another into one output folder, each with its own freshly
 * opened ldclasslibrary, and prints the file each one produced and the message it left behind. One
 * exporter is created in a using block and shared by all three calls.
 */
using System;
using Greek;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;

namespace Example
{
    /// <summary>
    /// Runs the three exports in turn, as a calling program would.
    /// Arguments: connection string, output folder, firm list (such as 201,211), user id, version.
    /// </summary>
    public class Program
    {
        public static int Main(string[] taArgs)
        {
            // All five positional arguments are required; any other count prints the usage and
            // exits with 2.
            if (taArgs.Length != 5)
            {
                Console.WriteLine("usage: Example CONNECTIONSTRING FOLDER FIRMS USERID VERSION");
                return 2;
            }
            string lcFile;
            using (Greek_ctclexport loExport = new Greek_ctclexport())
            {
                ldclasslibrary loLdcommon = NewLdcommon(taArgs);
                loExport.IsinHaircut(taArgs[1], loLdcommon, out lcFile, taArgs[4], DateTime.Now);
                Report("IsinHaircut", lcFile, loLdcommon);

                // Each export gets a new context, because the previous run leaves its connection
                // closed.
                loLdcommon = NewLdcommon(taArgs);
                loExport.Invexchangeenabled(taArgs[1], loLdcommon, string.Empty, out lcFile, taArgs[4], 0, DateTime.Now, DateTime.Now, 0, 0);
                Report("Invexchangeenabled", lcFile, loLdcommon);

                loLdcommon = NewLdcommon(taArgs);
                loExport.Clientexportenabled(taArgs[1], loLdcommon, 1, string.Empty, 0, string.Empty, out lcFile, taArgs[4], 0, DateTime.Now, DateTime.Now, 0);
                Report("Clientexportenabled", lcFile, loLdcommon);
            }
            // Returns 0 even when an export reported an error; the outcome of each export is only
            // printed.
            return 0;
        }

        // Each export closes the connection, so every run gets a new one.
        private static ldclasslibrary NewLdcommon(string[] taArgs)
        {
            ldclasslibrary loLdcommon = new ldclasslibrary();
            loLdcommon.gcConn = new OracleConnection(taArgs[0]);
            loLdcommon.gcConn.Open();
            loLdcommon.gcFirmnumber = taArgs[2];
            loLdcommon.gcUserid = taArgs[3];
            return loLdcommon;
        }

        private static void Report(string tcExport, string tcFile, ldclasslibrary loLdcommon)
        {
            // lcFile is null when an export fails, as the tests expect, so "(no file)" is printed
            // instead.
            Console.WriteLine(tcExport + ": " + (tcFile ?? "(no file)"));
            Console.WriteLine("  " + loLdcommon.gcErrormessage);
        }
    }
}
