using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace AlviZo.Data.Extensions
{
    /// <summary>
    /// SQL Server 访问(System.Data.SqlClient), 连接串取自 Web.config 的 "connstr".
    /// </summary>
    public static class DbHelper
    {
        public static string ConnectionString
        {
            get { return ConfigurationManager.ConnectionStrings["connstr"].ConnectionString; }
        }

        private static SqlCommand CreateCommand(SqlConnection conn, CommandType type, string sql, SqlParameter[] ps)
        {
            var cmd = new SqlCommand(sql, conn) { CommandType = type };
            if (ps != null)
                cmd.Parameters.AddRange(ps);
            return cmd;
        }

        /// <summary>
        /// 返回的读取器关闭时一并关闭连接
        /// </summary>
        public static SqlDataReader ExecuteReader(string conn, CommandType type, string sql, params SqlParameter[] ps)
        {
            var connection = new SqlConnection(conn);
            connection.Open();
            try
            {
                return CreateCommand(connection, type, sql, ps).ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                connection.Close();
                throw;
            }
        }

        public static DataTable ExecuteTable(string conn, CommandType type, string sql)
        {
            return ExecuteTable(conn, type, sql, true);
        }

        /// <summary>
        /// 查询结果填入 DataTable; 调用方总是传 true, 其值不影响结果
        /// </summary>
        public static DataTable ExecuteTable(string conn, CommandType type, string sql, bool b, params SqlParameter[] ps)
        {
            using (var connection = new SqlConnection(conn))
            {
                var cmd = CreateCommand(connection, type, sql, ps);
                var dt = new DataTable();
                new SqlDataAdapter(cmd).Fill(dt);
                cmd.Parameters.Clear();
                return dt;
            }
        }

        public static int ExecuteNonQuery(string conn, CommandType type, string sql, params SqlParameter[] ps)
        {
            using (var connection = new SqlConnection(conn))
            {
                connection.Open();
                var cmd = CreateCommand(connection, type, sql, ps);
                int count = cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                return count;
            }
        }

        public static DataSet GetDataSet(CommandType type, string sql, params SqlParameter[] ps)
        {
            using (var connection = new SqlConnection(ConnectionString))
            {
                var ds = new DataSet();
                new SqlDataAdapter(CreateCommand(connection, type, sql, ps)).Fill(ds);
                return ds;
            }
        }
    }
}
