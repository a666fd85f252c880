using System.Data;
using System.Data.SqlClient;

namespace AlviZo.Data.Extensions
{
    /// <summary>
    /// 以默认连接串执行 SQL 的简便方法
    /// </summary>
    public static class SqlHelper
    {
        public static int ExecuteNonQuery(string sql, params SqlParameter[] ps)
        {
            return DbHelper.ExecuteNonQuery(DbHelper.ConnectionString, CommandType.Text, sql, ps);
        }

        public static int CmdExecuteNonQueryLi(string sql)
        {
            return ExecuteNonQuery(sql);
        }

        public static DataTable GetDataTableBySql(string sql, params SqlParameter[] ps)
        {
            return DbHelper.ExecuteTable(DbHelper.ConnectionString, CommandType.Text, sql, true, ps);
        }

        /// <summary>
        /// 第一行, 没有数据时为 null
        /// </summary>
        public static DataRow GetDataRowBySql(this string sql, params SqlParameter[] ps)
        {
            DataTable dt = GetDataTableBySql(sql, ps);
            return dt.Rows.Count > 0 ? dt.Rows[0] : null;
        }

        /// <summary>
        /// 数据字典(Sys_SRM_Items/Sys_SRM_ItemsDetail)中某工作点的配置值, 如 ERP001 为 U8 数据库名
        /// </summary>
        public static string GetItemsDetails(string code, string workPoint)
        {
            string sql = @"SELECT TOP 1 b.F_ItemName FROM Sys_SRM_Items a
                           INNER JOIN Sys_SRM_ItemsDetail b ON a.F_Id = b.F_ItemId
                           WHERE a.F_EnCode = @Code AND b.F_ItemCode = @WorkPoint";
            DataRow dr = GetDataRowBySql(sql, new SqlParameter("@Code", code), new SqlParameter("@WorkPoint", workPoint.TrimEnd(',')));
            return dr == null ? "" : dr[0].ToString();
        }
    }
}
