/*
 * Runs stored procedures or text commands over one SqlConnection per instance. Callers call Open,
 * then CreateParameters and AddParameters to fill the Parameters array, then ExecuteDataSet or
 * ExecuteNonQuery, and Dispose in a finally. The array stays on the instance, so every command
 * built afterwards gets whatever parameters were last set.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace DataAccessLayer
{
    public class DBManager
    {
        private SqlConnection connection;
        public string ConnectionString { get; private set; }
        public SqlParameter[] Parameters { get; private set; }

        public DBManager(string connectionString)
        {
            ConnectionString = connectionString;
            connection = new SqlConnection(connectionString);
        }
        public void Open()
        {
            if (connection.State != ConnectionState.Open)
                connection.Open();
        }
        public void CreateParameters(int count)
        {
            Parameters = new SqlParameter[count];
        }
        public void AddParameters(int index, string name, object value, string direction, int size)
        {
            Parameters[index] = new SqlParameter(name, value);
            // direction must be a ParameterDirection member name such as "Input" or "Output"; any
            // other text makes Enum.Parse throw.
            Parameters[index].Direction = (ParameterDirection)Enum.Parse(typeof(ParameterDirection), direction);
            if (size > 0)
                Parameters[index].Size = size;
        }
        private SqlCommand CreateCommand(CommandType commandType, string commandText)
        {
            SqlCommand command = new SqlCommand(commandText, connection);
            command.CommandType = commandType;
            // CreateParameters must have run first, and every slot must have been filled by
            // AddParameters before a command is built.
            command.Parameters.AddRange(Parameters);
            return command;
        }
        public DataSet ExecuteDataSet(CommandType commandType, string commandText)
        {
            DataSet ds = new DataSet();
            new SqlDataAdapter(CreateCommand(commandType, commandText)).Fill(ds);
            return ds;
        }
        public int ExecuteNonQuery(CommandType commandType, string commandText)
        {
            return CreateCommand(commandType, commandText).ExecuteNonQuery();
        }
        public void Dispose()
        {
            connection.Close();
        }
    }
}
