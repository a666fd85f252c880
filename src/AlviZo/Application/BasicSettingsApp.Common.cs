using AlviZo.Code;
using AlviZo.Data.Extensions;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace AlviZo.Application
{
    /// <summary>
    /// 基础设置(主数据): 公用的查询、保存、删除. 表名与栏位名只取自本类的常量, 值一律为参数.
    /// </summary>
    public partial class BasicSettingsApp
    {
        private static OperatorModel Op { get { return OperatorProvider.Provider.GetCurrent(); } }
        private static string WP { get { return Op.Location.TrimEnd(','); } }

        private static SqlParameter P(string name, object value)
        {
            return new SqlParameter(name, value ?? DBNull.Value);
        }

        private static DataTable Q(string sql, params SqlParameter[] ps)
        {
            return SqlHelper.GetDataTableBySql(sql, ps);
        }

        private static int Exec(string sql, params SqlParameter[] ps)
        {
            return SqlHelper.ExecuteNonQuery(sql, ps);
        }

        /// <summary>一页数据; sql 已含 WHERE WorkPoint = @WP, 其余条件由 where 追加</summary>
        private static DataTable Page(string sql, string order, ref Pagination pagination, params SqlParameter[] ps)
        {
            var list = ps.ToList();
            list.Add(P("@WP", WP));
            return Paging.GetPage(sql, order, list, ref pagination);
        }

        /// <summary>queryJson 中非空的栏位以 LIKE 过滤</summary>
        private static string Like(string queryJson, List<SqlParameter> ps, params string[] cols)
        {
            JObject q = string.IsNullOrEmpty(queryJson) ? new JObject() : JObject.Parse(queryJson);
            string where = "";
            foreach (string col in cols)
            {
                string name = col.Substring(col.IndexOf('.') + 1);
                string v = (string)q[name];
                if (string.IsNullOrEmpty(v)) continue;
                where += " AND " + col + " LIKE @" + name;
                ps.Add(P("@" + name, "%" + v + "%"));
            }
            return where;
        }

        private static string Try(Action action)
        {
            try
            {
                action();
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>JSON 值: 空为 NULL; 栏位名以 # 结尾为整数, 以 ! 结尾为小数</summary>
        private static object Val(JToken token, string col)
        {
            string v = token == null ? null : token.ToString();
            if (string.IsNullOrWhiteSpace(v)) return DBNull.Value;
            if (col.EndsWith("#")) return Convert.ToInt32(v);
            if (col.EndsWith("!")) return Convert.ToDecimal(v);
            return v.Trim();
        }

        /// <summary>
        /// 新增或修改一行: cols[0] 为代码, 必填且在工作点内唯一; 修改时按 ID, 没有 ID 时按代码.
        /// </summary>
        private static string Save(string table, string keyValue, bool insert, string label, params string[] cols)
        {
            return Try(() => SaveRow(table, JObject.Parse(keyValue), insert, label, cols));
        }

        private static void SaveRow(string table, JObject o, bool insert, string label, params string[] cols)
        {
            SaveIn(null, table, o, insert, label, cols);
        }

        /// <summary>scope: 代码只在该栏位值相同的行中唯一(如表代码、组)</summary>
        private static void SaveIn(string scope, string table, JObject o, bool insert, string label, params string[] cols)
        {
            string code = (string)o[cols[0]];
            string scopeWhere = scope == null ? "" : " AND " + scope + " = @Scope";
            var scopeValue = P("@Scope", scope == null ? "" : (string)o[scope] ?? "");
            if (string.IsNullOrWhiteSpace(code))
                throw new Exception(label + "不能为空！");
            code = code.Trim();
            string id = (string)o["ID"];
            if (insert)
                id = Guid.NewGuid().ToString();
            else if (string.IsNullOrEmpty(id))
                id = First(Q("SELECT ID FROM " + table + " WHERE " + cols[0] + " = @Code AND WorkPoint = @WP" + scopeWhere,
                    P("@Code", code), P("@WP", WP), P("@Scope", scopeValue.Value)));
            if (Q("SELECT ID FROM " + table + " WHERE " + cols[0] + " = @Code AND WorkPoint = @WP AND ID <> @ID" + scopeWhere,
                P("@Code", code), P("@WP", WP), P("@ID", id ?? ""), P("@Scope", scopeValue.Value)).Rows.Count > 0)
                throw new Exception(label + "已存在！");
            var names = cols.Select(c => c.TrimEnd('#', '!')).ToArray();
            var ps = new List<SqlParameter> { P("@ID", id ?? ""), P("@MUSER", Op.UserCode), P("@MUSERName", Op.UserName), P("@WP", WP) };
            for (int i = 0; i < cols.Length; i++)
                ps.Add(P("@" + names[i], i == 0 ? code : Val(o[names[i]], cols[i])));
            string sql = insert
                ? "INSERT INTO " + table + " (ID, " + string.Join(", ", names) + ", MUSER, MUSERName, MTIME, WorkPoint) VALUES (@ID, @"
                    + string.Join(", @", names) + ", @MUSER, @MUSERName, GETDATE(), @WP)"
                : "UPDATE " + table + " SET " + string.Join(", ", names.Select(n => n + " = @" + n))
                    + ", MUSER = @MUSER, MUSERName = @MUSERName, MTIME = GETDATE() WHERE ID = @ID AND WorkPoint = @WP";
            if (Exec(sql, ps.ToArray()) == 0)
                throw new Exception("数据不存在！");
        }

        private static string FindId(string table, string codeCol, string code)
        {
            return First(Q("SELECT ID FROM " + table + " WHERE " + codeCol + " = @Code AND WorkPoint = @WP", P("@Code", code), P("@WP", WP)));
        }

        /// <summary>第一行第一列, 没有时为空字符串</summary>
        private static string First(DataTable dt)
        {
            return dt.Rows.Count > 0 ? dt.Rows[0][0].ToString() : "";
        }

        /// <summary>keyValue: ID 或代码的 JSON 数组</summary>
        private static List<string> Keys(string keyValue)
        {
            return JArray.Parse(keyValue).Select(k => (string)k).Where(k => !string.IsNullOrEmpty(k)).ToList();
        }

        private static string Delete(string table, string codeCol, string keyValue, Action<string> before = null)
        {
            return Try(() =>
            {
                int count = 0;
                foreach (string key in Keys(keyValue))
                {
                    string id = FindId(table, "ID", key);
                    if (id == "") id = FindId(table, codeCol, key);
                    if (id == "") continue;
                    if (before != null) before(id);
                    count += Exec("DELETE FROM " + table + " WHERE ID = @ID AND WorkPoint = @WP", P("@ID", id), P("@WP", WP));
                }
                if (count == 0)
                    throw new Exception("没有找到要删除的数据！");
            });
        }

        /// <summary>按 ID 取一行, ID 为空时取工作点的全部</summary>
        private static DataTable ById(string select, string id, string order)
        {
            return Q(select + " WHERE WorkPoint = @WP AND (@ID = '' OR ID = @ID) ORDER BY " + order, P("@WP", WP), P("@ID", id ?? ""));
        }
    }
}
