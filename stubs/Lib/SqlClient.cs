// Stand-in for System.Data.SqlClient: SQL Server does not run here, so each command goes to
// PostgreSQL through Npgsql. With the stored-procedure switch below, CommandType.StoredProcedure
// runs "SELECT * FROM name(...)", naming each argument as its parameter is named.
using System;
using System.Data;
using Npgsql;

namespace System.Data.SqlClient
{
    public class SqlConnection : IDisposable
    {
        static SqlConnection()
        {
            AppContext.SetSwitch("Npgsql.EnableStoredProcedureCompatMode", true);
        }

        internal readonly NpgsqlConnection Inner;

        public SqlConnection(string connectionString)
        {
            Inner = new NpgsqlConnection(connectionString);
        }

        public ConnectionState State
        {
            get { return Inner.State; }
        }

        public void Open()
        {
            Inner.Open();
        }

        public void Close()
        {
            Inner.Close();
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }

    public class SqlCommand
    {
        private readonly NpgsqlCommand _inner = new NpgsqlCommand();

        public SqlCommand()
        {
        }

        public SqlCommand(string commandText, SqlConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public string CommandText
        {
            get { return _inner.CommandText; }
            set { _inner.CommandText = value; }
        }

        public CommandType CommandType
        {
            get { return _inner.CommandType; }
            set { _inner.CommandType = value; }
        }

        public int CommandTimeout
        {
            get { return _inner.CommandTimeout; }
            set { _inner.CommandTimeout = value; }
        }

        /// <summary>
        /// Only a setter here, unlike SqlCommand in System.Data.SqlClient, whose Connection can
        /// also be read; a null value throws NullReferenceException here, where the library accepts
        /// null.
        /// </summary>
        public SqlConnection Connection
        {
            set { _inner.Connection = value.Inner; }
        }

        /// <summary>
        /// Returns Npgsql's parameter collection rather than a SqlParameterCollection, so the
        /// parameters added are Npgsql parameters.
        /// </summary>
        public NpgsqlParameterCollection Parameters
        {
            get { return _inner.Parameters; }
        }

        public object ExecuteScalar()
        {
            return _inner.ExecuteScalar();
        }

        public int ExecuteNonQuery()
        {
            return _inner.ExecuteNonQuery();
        }

        public SqlDataReader ExecuteReader()
        {
            return new SqlDataReader(_inner.ExecuteReader());
        }
    }

    public class SqlDataReader : IDisposable
    {
        private readonly NpgsqlDataReader _inner;

        internal SqlDataReader(NpgsqlDataReader inner)
        {
            _inner = inner;
        }

        public object this[string name]
        {
            get { return _inner[name]; }
        }

        public bool Read()
        {
            return _inner.Read();
        }

        public void Dispose()
        {
            _inner.Dispose();
        }
    }
}
