// Stand-in for the Jet OLE DB provider (Microsoft.Jet.OLEDB.4.0), a Windows database engine
// that cannot be had here: only the System.Data.OleDb members that WebSignDB calls.
// It hands on to SQLite (Mono.Data.Sqlite) in the file that the connection string's
// Data Source names; the SQL and its ? parameters pass through unchanged.
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public enum OleDbType
	{
		Char,
		Date,
		VarBinary
	}

	public class OleDbConnection
	{
		internal SqliteConnection m_oConnection;

		public OleDbConnection(string connectionString)
		{
			DbConnectionStringBuilder oBuilder = new DbConnectionStringBuilder();
			oBuilder.ConnectionString = connectionString;
			m_oConnection = new SqliteConnection("Data Source=" + oBuilder["Data Source"]);
		}

		public void Open()
		{
			m_oConnection.Open();
		}

		public void Close()
		{
			m_oConnection.Close();
		}
	}

	public class OleDbParameter
	{
		internal SqliteParameter m_oParameter = new SqliteParameter();

		public object Value
		{
			get { return m_oParameter.Value; }
			set { m_oParameter.Value = value; }
		}
	}

	public class OleDbParameterCollection
	{
		internal SqliteCommand m_oCommand;

		public OleDbParameter Add(string name, OleDbType type)
		{
			// the SQL marks its values with ?: they are bound in the order they are added
			OleDbParameter oParameter = new OleDbParameter();
			m_oCommand.Parameters.Add(oParameter.m_oParameter);
			return oParameter;
		}
	}

	public class OleDbCommand
	{
		private SqliteCommand m_oCommand = new SqliteCommand();
		private OleDbConnection m_oConnection;
		private OleDbParameterCollection m_oParameters = new OleDbParameterCollection();

		public OleDbCommand()
		{
			m_oParameters.m_oCommand = m_oCommand;
		}

		public OleDbConnection Connection
		{
			get { return m_oConnection; }
			set
			{
				m_oConnection = value;
				m_oCommand.Connection = value.m_oConnection;
			}
		}

		public string CommandText
		{
			get { return m_oCommand.CommandText; }
			set { m_oCommand.CommandText = value; }
		}

		public OleDbParameterCollection Parameters
		{
			get { return m_oParameters; }
		}

		public object ExecuteScalar()
		{
			return m_oCommand.ExecuteScalar();
		}

		public int ExecuteNonQuery()
		{
			return m_oCommand.ExecuteNonQuery();
		}
	}
}
