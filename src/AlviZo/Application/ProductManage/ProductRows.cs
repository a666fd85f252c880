using AlviZo.Code;
using AlviZo.Data.Extensions;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace AlviZo.Application.ProductManage
{
    /// <summary>
    /// 产品管理各 App 共用: 查询结果转实体, 参数化的 IN 列表.
    /// </summary>
    internal static class ProductRows
    {
        /// <summary>
        /// 一页数据; queryJson 的 keyword 不为空时加上 keywordWhere(其中以 @keyword 引用关键字)
        /// </summary>
        public static DataTable KeywordPage(string sql, string keywordWhere, string order, string queryJson, Pagination pagination)
        {
            string keyword = string.IsNullOrEmpty(queryJson) ? null : (string)JObject.Parse(queryJson)["keyword"];
            var ps = new List<SqlParameter> { new SqlParameter("@keyword", "%" + keyword + "%") };
            return Paging.GetPage(sql + (string.IsNullOrEmpty(keyword) ? "" : " AND (" + keywordWhere + ")"), order, ps, ref pagination);
        }

        public static T ToEntity<T>(DataRow dr) where T : new()
        {
            T entity = new T();
            foreach (var p in typeof(T).GetProperties())
            {
                if (!dr.Table.Columns.Contains(p.Name) || dr[p.Name] == DBNull.Value)
                    continue;
                Type type = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                p.SetValue(entity, Convert.ChangeType(dr[p.Name], type), null);
            }
            return entity;
        }

        public static List<T> ToList<T>(DataTable dt) where T : new()
        {
            return dt.Rows.Cast<DataRow>().Select(ToEntity<T>).ToList();
        }

        public static T First<T>(string sql, params SqlParameter[] ps) where T : new()
        {
            DataRow dr = sql.GetDataRowBySql(ps);
            return dr == null ? default(T) : ToEntity<T>(dr);
        }

        /// <summary>
        /// "@p0,@p1,..." 并把各值加入参数列表
        /// </summary>
        public static string InList(IEnumerable<string> values, string prefix, List<SqlParameter> ps)
        {
            var names = new List<string>();
            foreach (string v in values)
            {
                string name = "@" + prefix + names.Count;
                names.Add(name);
                ps.Add(new SqlParameter(name, v));
            }
            return names.Count == 0 ? "NULL" : string.Join(",", names);
        }

        /// <summary>
        /// 一个事务里执行多条语句
        /// </summary>
        public static void InTransaction(Action<SqlConnection, SqlTransaction> work)
        {
            using (var conn = new SqlConnection(DbHelper.ConnectionString))
            {
                conn.Open();
                using (var tran = conn.BeginTransaction())
                {
                    work(conn, tran);
                    tran.Commit();
                }
            }
        }

        public static void Execute(SqlConnection conn, SqlTransaction tran, string sql, params SqlParameter[] ps)
        {
            var cmd = new SqlCommand(sql, conn, tran);
            cmd.Parameters.AddRange(ps);
            cmd.ExecuteNonQuery();
        }

        public static object Value(object v)
        {
            return v ?? DBNull.Value;
        }
    }
}
