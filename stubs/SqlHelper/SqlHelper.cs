// Stands in for Microsoft.ApplicationBlocks.Data, which NuGet does not serve: only the SqlHelper members that the site calls.
using System.Data;
using System.Data.SqlClient;

namespace Microsoft.ApplicationBlocks.Data
{
    public sealed class SqlHelper
    {
        private SqlHelper()
        {
        }

        /// <summary>
        /// Parameters are attached as given; unlike the library's SqlHelper, this stub does not
        /// turn a null parameter value into DBNull.Value, and it never clears the parameters from
        /// the command after running it, so passing one SqlParameter to a second call throws.
        /// </summary>
        private static SqlCommand CreateCommand(SqlConnection connection, CommandType commandType, string commandText, SqlParameter[] commandParameters)
        {
            SqlCommand command = new SqlCommand(commandText, connection);
            command.CommandType = commandType;
            if (commandParameters != null)
            {
                command.Parameters.AddRange(commandParameters);
            }
            return command;
        }

        public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                return CreateCommand(connection, commandType, commandText, commandParameters).ExecuteNonQuery();
            }
        }

        public static object ExecuteScalar(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                return CreateCommand(connection, commandType, commandText, commandParameters).ExecuteScalar();
            }
        }

        public static SqlDataReader ExecuteReader(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            SqlConnection connection = new SqlConnection(connectionString);
            try
            {
                connection.Open();
                return CreateCommand(connection, commandType, commandText, commandParameters).ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                connection.Close();
                throw;
            }
        }

        public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                DataSet ds = new DataSet();
                new SqlDataAdapter(CreateCommand(connection, commandType, commandText, commandParameters)).Fill(ds);
                return ds;
            }
        }
    }
}
