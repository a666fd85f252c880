using AlviZo.Code;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;

namespace AlviZo.Data.Extensions
{
    /// <summary>
    /// 表格分页: 统计 records/total, 按 sidx sord (否则默认排序) 取一页.
    /// </summary>
    public static class Paging
    {
        public static DataTable GetPage(string sql, string defaultOrder, List<SqlParameter> ps, ref Pagination pagination, string connectionString = null)
        {
            string order = defaultOrder;
            // sidx names a column of the grid; only a plain name is taken, so it can't change the SQL.
            if (!string.IsNullOrEmpty(pagination.sidx) && Regex.IsMatch(pagination.sidx, @"^[A-Za-z_][A-Za-z0-9_]*$"))
                order = pagination.sidx + (string.Equals(pagination.sord, "asc", StringComparison.OrdinalIgnoreCase) ? " ASC" : " DESC");
            int rows = pagination.rows > 0 ? pagination.rows : 20;
            int page = pagination.page > 0 ? pagination.page : 1;
            string conn = connectionString ?? DbHelper.ConnectionString;
            object count = DbHelper.ExecuteTable(conn, CommandType.Text, "SELECT COUNT(*) FROM (" + sql + ") t", true, Clone(ps).ToArray()).Rows[0][0];
            pagination.records = Convert.ToInt32(count);
            pagination.total = (pagination.records + rows - 1) / rows;
            string pageSql = "SELECT * FROM (SELECT ROW_NUMBER() OVER (ORDER BY " + order + ") AS RowNumber, t.* FROM (" + sql + ") t) p"
                + " WHERE RowNumber BETWEEN @PageStart AND @PageEnd ORDER BY RowNumber";
            var pagePs = Clone(ps);
            pagePs.Add(new SqlParameter("@PageStart", (page - 1) * rows + 1));
            pagePs.Add(new SqlParameter("@PageEnd", page * rows));
            DataTable dt = DbHelper.ExecuteTable(conn, CommandType.Text, pageSql, true, pagePs.ToArray());
            dt.Columns.Remove("RowNumber");
            return dt;
        }

        private static List<SqlParameter> Clone(List<SqlParameter> ps)
        {
            return ps.Select(p => new SqlParameter(p.ParameterName, p.Value)).ToList();
        }
    }
}
