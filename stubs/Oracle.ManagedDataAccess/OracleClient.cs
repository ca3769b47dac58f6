// STAND-IN: this is not the Oracle client. No Oracle server can be had on these
// machines, so these classes keep the names of Oracle.ManagedDataAccess.Client that the
// project calls and hand every statement to PostgreSQL through Npgsql. The connection
// string is a PostgreSQL one, passed on as it is. Of the given statements only what
// PostgreSQL does not take is rewritten: the outer-join mark (+) is dropped, and TO_DATE
// runs as TO_TIMESTAMP, since Oracle's DATE keeps the time. :NAME bind variables are left
// to Npgsql as written.
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    public class OracleConnection : IDisposable
    {
        internal NpgsqlConnection moConnection;

        public OracleConnection(string tcConnectionstring)
        {
            moConnection = new NpgsqlConnection(tcConnectionstring);
        }

        public ConnectionState State
        {
            get { return moConnection.State; }
        }

        public void Open()
        {
            moConnection.Open();
        }

        public void Close()
        {
            moConnection.Close();
        }

        public void Dispose()
        {
            moConnection.Dispose();
        }
    }

    public class OracleParameter
    {
        public string ParameterName;
        public object Value;

        public OracleParameter(string tcName, object toValue)
        {
            ParameterName = tcName;
            Value = toValue;
        }
    }

    public class OracleParameterCollection
    {
        internal List<OracleParameter> moItems = new List<OracleParameter>();

        public OracleParameter Add(OracleParameter toParameter)
        {
            moItems.Add(toParameter);
            return toParameter;
        }
    }

    public class OracleCommand : IDisposable
    {
        public string CommandText;
        public OracleConnection Connection;
        public OracleParameterCollection Parameters = new OracleParameterCollection();

        public OracleCommand(string tcCommandtext, OracleConnection toConnection)
        {
            CommandText = tcCommandtext;
            Connection = toConnection;
        }

        public int ExecuteNonQuery()
        {
            using (NpgsqlCommand loCommand = ToNpgsql())
            {
                return loCommand.ExecuteNonQuery();
            }
        }

        internal NpgsqlCommand ToNpgsql()
        {
            string lcText = CommandText.Replace("(+)", "");
            lcText = Regex.Replace(lcText, @"\bTO_DATE\s*\(", "TO_TIMESTAMP(", RegexOptions.IgnoreCase);
            NpgsqlCommand loCommand = new NpgsqlCommand(lcText, Connection.moConnection);
            foreach (OracleParameter loParameter in Parameters.moItems)
            {
                loCommand.Parameters.AddWithValue(loParameter.ParameterName, loParameter.Value ?? DBNull.Value);
            }
            return loCommand;
        }

        public void Dispose()
        {
        }
    }

    public class OracleDataAdapter : IDisposable
    {
        public OracleCommand SelectCommand;

        public OracleDataAdapter(string tcSelectcommandtext, OracleConnection toConnection)
        {
            SelectCommand = new OracleCommand(tcSelectcommandtext, toConnection);
        }

        public int Fill(DataTable toDataTable)
        {
            using (NpgsqlCommand loCommand = SelectCommand.ToNpgsql())
            using (NpgsqlDataAdapter loAdapter = new NpgsqlDataAdapter(loCommand))
            {
                return loAdapter.Fill(toDataTable);
            }
        }

        public void Dispose()
        {
        }
    }
}
