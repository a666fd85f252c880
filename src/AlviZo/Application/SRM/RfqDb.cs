using AlviZo.Code;
using AlviZo.Data.Extensions;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace AlviZo.Application.SRM
{
    /// <summary>
    /// 询报价各 App 共用: 参数、查询、分页、编号、附件目录与 OA 推送.
    /// </summary>
    internal static class RfqDb
    {
        // 各表的列(不用 SELECT *, 结果列名保持这里的写法)
        public const string RfqCols = "ID, RFQCODE, RFQTYPE, STATUS, OASTATUS, PURORGANIZE, PURTEAM, CURRENCY, TAXRATE, PAYMENTCONDITION, ISSHOWPRICE, DELIVERYDATE, BUYPERSONCODE, BUYPERSONNEL, DEPTCODE, DEPTNAME, CHANCODE, CHANNAME, PT1CODE, CUSTOMERCODE, CUSTOMERNAME, DOCUMENTS, REMARK, MUSER, MUSERName, MTIME, WorkPoint";
        public const string ItemCols = "ID, RFQCODE, ROWNO, ITEMCODE, ITEMNAME, INVSTD, QTY, SOURCECODE, SOURCEROW, PURCHASER, STATUS";
        public const string CompareCols = "ID, COMPARECODE, RFQCODE, ITEMCODE, ITEMNAME, VENDORCODE, VENNAME, PRICE, STATUS, MUSER, MTIME";
        public const string ArticleCols = "ID, PURCHUG, PURCHUGName, COMPARECODE, ITEMCODE, ITEMNAME, INVSTD, InvType, VENDORCODE, VENNAME, PRICE, CREATETIME";
        public const string FormCols = "ID, RFQCODE, ITEMCODE, ITEMNAME, QTY, REQUIREMENT, STATUS, MUSER, MTIME";

        public static string WorkPoint
        {
            get { return OperatorProvider.Provider.GetCurrent().Location.TrimEnd(','); }
        }

        public static SqlParameter P(string name, object value)
        {
            return new SqlParameter(name, value ?? DBNull.Value);
        }

        public static DataTable Table(string sql, params SqlParameter[] ps)
        {
            return SqlHelper.GetDataTableBySql(sql, ps);
        }

        public static int Exec(string sql, params SqlParameter[] ps)
        {
            return SqlHelper.ExecuteNonQuery(sql, ps);
        }

        /// <summary>不分页: 全部行, 分页信息为一页</summary>
        public static DataTable All(string sql, string order, List<SqlParameter> ps, out Pagination p)
        {
            DataTable dt = Table(sql + " ORDER BY " + order, ps.ToArray());
            p = new Pagination { page = 1, rows = dt.Rows.Count, records = dt.Rows.Count, total = 1 };
            return dt;
        }

        public static JObject Obj(string json)
        {
            return string.IsNullOrEmpty(json) ? new JObject() : JObject.Parse(json);
        }

        /// <summary>JSON 数组; 单个值或对象也当作一项</summary>
        public static JArray Arr(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return new JArray();
            JToken t = JToken.Parse(json);
            return t as JArray ?? new JArray(t);
        }

        /// <summary>查询条件: queryJson 中非空的字段以 LIKE 或 = 加入 where</summary>
        public static void Filter(ref string where, List<SqlParameter> ps, JObject q, string key, string column, bool like = true)
        {
            string v = (string)q[key];
            if (string.IsNullOrEmpty(v)) return;
            where += " AND " + column + (like ? " LIKE @" : " = @") + key;
            ps.Add(P("@" + key, like ? "%" + v + "%" : v));
        }

        /// <summary>回复页面的 {state, message} 文本</summary>
        public static string Reply(string error, string ok)
        {
            return string.IsNullOrEmpty(error) ? new { state = "success", message = ok }.ToJson() : new { state = "error", message = error }.ToJson();
        }

        /// <summary>单号: 前缀 + yyyyMMdd + 3 位流水</summary>
        public static string NextCode(string prefix, string table, string column)
        {
            string head = prefix + DateTime.Now.ToString("yyyyMMdd");
            object max = Table("SELECT MAX(" + column + ") FROM " + table + " WHERE " + column + " LIKE @Head", P("@Head", head + "%")).Rows[0][0];
            int n;
            n = max != DBNull.Value && int.TryParse(max.ToString().Substring(head.Length), out n) ? n + 1 : 1;
            return head + n.ToString("000");
        }

        /// <summary>按列名插入一行</summary>
        public static int Insert(string table, Dictionary<string, object> row)
        {
            string sql = "INSERT INTO " + table + " (" + string.Join(", ", row.Keys) + ") VALUES (" + string.Join(", ", row.Keys.Select(k => "@" + k)) + ")";
            return Exec(sql, row.Select(kv => P("@" + kv.Key, kv.Value)).ToArray());
        }

        public static object Val(JToken t)
        {
            return t == null || t.Type == JTokenType.Null || (t.Type == JTokenType.String && (string)t == "") ? null : ((JValue)t).Value;
        }

        /// <summary>附件目录(如 ~/File/SORRFQFile/单号/)下的文件; 给出 subFolder 时取各层中该名称的子目录下的文件</summary>
        public static DataTable Files(string folder, string subFolder = null)
        {
            var dt = new DataTable();
            dt.Columns.Add("FileName");
            dt.Columns.Add("FilePath");
            if (folder.Contains("..") || (subFolder ?? "").Contains("..")) return dt;
            string root = HttpContext.Current.Server.MapPath(folder);
            if (!Directory.Exists(root)) return dt;
            IEnumerable<string> dirs = subFolder == null ? new[] { root } : Directory.GetDirectories(root, subFolder, SearchOption.AllDirectories);
            foreach (string dir in dirs)
                foreach (string f in Directory.GetFiles(dir))
                    dt.Rows.Add(Path.GetFileName(f), VirtualPathUtility.ToAbsolute(folder) + f.Substring(root.Length).Replace('\\', '/').TrimStart('/'));
            return dt;
        }

        /// <summary>推送 OA 审批(Web.config 的 OAUrl + push): 返回空表示成功, requestId 为 OA 流程号</summary>
        public static string PushOA(string document, string code, string name, object data, out string requestId)
        {
            JObject r = PostOA("push", new { document, code, name, user = OperatorProvider.Provider.GetCurrent().UserCode, data });
            requestId = (string)r["requestid"];
            return (bool)r["success"] ? "" : (string)r["message"];
        }

        /// <summary>撤回 OA 审批: 返回空表示成功</summary>
        public static string RevokeOA(string document, string requestId)
        {
            JObject r = PostOA("revoke", new { document, requestid = requestId });
            return (bool)r["success"] ? "" : (string)r["message"];
        }

        private static JObject PostOA(string action, object body)
        {
            try
            {
                return VendorDb.Call("OAUrl", action, JObject.Parse(body.ToJson()));
            }
            catch (Exception ex)
            {
                return new JObject { { "success", false }, { "message", ex.Message } };
            }
        }
    }
}
