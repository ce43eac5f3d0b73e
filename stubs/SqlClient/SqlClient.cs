// Stand-in for SQL Server: the few System.Data.SqlClient members that Batch_EOD calls,
// handing each call on to a PostgreSQL database through Npgsql.
namespace System.Data.SqlClient
{
    using System.Data;
    using System.Data.Common;
    using Npgsql;
    using NpgsqlTypes;

    public class SqlConnection
    {
        public NpgsqlConnection Connection;

        // Reads the SQL Server keys: Data Source (host or host,port), Initial Catalog, User ID, Password.
        public SqlConnection(string connectionString)
        {
            DbConnectionStringBuilder sql = new DbConnectionStringBuilder();
            sql.ConnectionString = connectionString;
            NpgsqlConnectionStringBuilder pg = new NpgsqlConnectionStringBuilder();
            // Only these four keys are read; SqlClient synonyms such as Server or Database, and
            // Integrated Security, are ignored, and a missing key becomes an empty string.
            string[] source = Read(sql, "Data Source").Split(',');
            pg.Host = source[0].Trim();
            if (source.Length > 1)
                pg.Port = int.Parse(source[1].Trim());
            pg.Database = Read(sql, "Initial Catalog");
            pg.Username = Read(sql, "User ID");
            pg.Password = Read(sql, "Password");
            Connection = new NpgsqlConnection(pg.ConnectionString);
        }

        private static string Read(DbConnectionStringBuilder builder, string key)
        {
            object value;
            return builder.TryGetValue(key, out value) ? value.ToString() : "";
        }

        public ConnectionState State
        {
            get { return Connection.State; }
        }

        public void Open()
        {
            Connection.Open();
        }

        public void Close()
        {
            Connection.Close();
        }
    }

    public class SqlParameterCollection
    {
        public NpgsqlParameterCollection Parameters;

        public SqlParameterCollection(NpgsqlParameterCollection parameters)
        {
            Parameters = parameters;
        }

        // Untyped, so that PostgreSQL infers the type from the column, as SQL Server converts it.
        public NpgsqlParameter AddWithValue(string parameterName, object value)
        {
            NpgsqlParameter parameter = new NpgsqlParameter(parameterName, NpgsqlDbType.Unknown);
            parameter.Value = value;
            Parameters.Add(parameter);
            return parameter;
        }
    }

    public class SqlCommand
    {
        public NpgsqlCommand Command;
        public SqlParameterCollection Parameters;

        public SqlCommand(string cmdText, SqlConnection connection)
        {
            // The text reaches PostgreSQL as written, so T-SQL that SQL Server would run can fail
            // here.
            Command = new NpgsqlCommand(cmdText, connection.Connection);
            Parameters = new SqlParameterCollection(Command.Parameters);
        }

        public int ExecuteNonQuery()
        {
            return Command.ExecuteNonQuery();
        }
    }

    public class SqlDataAdapter
    {
        public SqlCommand SelectCommand;

        public SqlDataAdapter(string selectCommandText, SqlConnection selectConnection)
        {
            SelectCommand = new SqlCommand(selectCommandText, selectConnection);
        }

        public int Fill(DataSet dataSet)
        {
            return new NpgsqlDataAdapter(SelectCommand.Command).Fill(dataSet);
        }
    }
}
