using AlviZo.Code;
using AlviZo.Data.Extensions;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Text;

namespace AlviZo.Application.SRM
{
    /// <summary>
    /// 供应商注册与认证共用: 参数化 SQL(参数按 名称, 值 成对传入), 按列表插入/更新 JSON 行, ERP 库名, 外部接口.
    /// </summary>
    internal static class VendorDb
    {
        static readonly string[] Dates = { "ENDDATE", "BEGINDATE", "cVenStartTime", "cVenStartEnd" };
        static readonly string[] Ints = { "PLANFINISHDAYS" };
        static readonly string[] Bits = { "ISKEYTASK", "NEEDUPLOADFILE", "bVenCargo", "bProxyForeign", "bVenService", "bVenOverseas" };
        static readonly string[] Decimals = { "QTY", "iTaxRateNum", "iVenTaxRate" };

        public static string WorkPoint { get { return OperatorProvider.Provider.GetCurrent().Location.TrimEnd(','); } }
        public static string User { get { return OperatorProvider.Provider.GetCurrent().UserName; } }

        public static SqlParameter[] Ps(object[] nv)
        {
            var ps = new List<SqlParameter>();
            for (int i = 0; i + 1 < nv.Length; i += 2)
                ps.Add(new SqlParameter((string)nv[i], nv[i + 1] ?? DBNull.Value));
            return ps.ToArray();
        }

        public static DataTable Table(string sql, params object[] nv) { return SqlHelper.GetDataTableBySql(sql, Ps(nv)); }
        public static DataRow Row(string sql, params object[] nv) { return sql.GetDataRowBySql(Ps(nv)); }
        public static int Exec(string sql, params object[] nv) { return SqlHelper.ExecuteNonQuery(sql, Ps(nv)); }
        public static DataTable Grid(string sql, string order, ref Pagination p, params object[] nv) { return Paging.GetPage(sql, order, Ps(nv).ToList(), ref p); }

        public static JObject Obj(string json) { return string.IsNullOrWhiteSpace(json) ? new JObject() : JObject.Parse(json); }
        public static JArray Arr(string json) { return string.IsNullOrWhiteSpace(json) ? new JArray() : JArray.Parse(json); }
        public static string Str(JToken o, string key)
        {
            JToken v = o == null ? null : o[key];
            return v == null || v.Type == JTokenType.Null ? "" : v.ToString().Trim();
        }

        /// <summary>JSON 值按列的类型转换; 空值为 NULL</summary>
        public static object Val(string col, JToken row)
        {
            string s = Str(row, col);
            if (s == "") return DBNull.Value;
            if (Dates.Contains(col)) return DateTime.Parse(s);
            if (Ints.Contains(col)) return int.Parse(s);
            if (Decimals.Contains(col)) return decimal.Parse(s);
            if (Bits.Contains(col)) return s == "1" || s.ToLower() == "true";
            return s;
        }

        /// <summary>插入一行: cols 取自 JSON 行, extra 为另加的 名称, 值</summary>
        public static int Insert(string table, JToken row, string[] cols, params object[] extra)
        {
            var names = new List<string>(cols);
            var nv = new List<object>();
            foreach (string c in cols) { nv.Add("@" + c); nv.Add(Val(c, row)); }
            for (int i = 0; i + 1 < extra.Length; i += 2) { names.Add(((string)extra[i]).TrimStart('@')); nv.Add(extra[i]); nv.Add(extra[i + 1]); }
            return Exec("INSERT INTO " + table + " (" + string.Join(", ", names) + ") VALUES (@" + string.Join(", @", names) + ")", nv.ToArray());
        }

        /// <summary>按 keyCol 更新 cols; 返回影响行数</summary>
        public static int Update(string table, JToken row, string[] cols, string keyCol, string key)
        {
            var nv = new List<object> { "@Key", key };
            foreach (string c in cols) { nv.Add("@" + c); nv.Add(Val(c, row)); }
            return Exec("UPDATE " + table + " SET " + string.Join(", ", cols.Select(c => c + " = @" + c)) + " WHERE " + keyCol + " = @Key", nv.ToArray());
        }

        public static string Try(Action action)
        {
            try { action(); return ""; }
            catch (Exception ex) { return ex.Message; }
        }

        /// <summary>当前工作点的 U8 数据库中的列表; sql 中 {0} 为库名</summary>
        public static DataTable Erp(string sql)
        {
            return Table(string.Format(sql, SqlHelper.GetItemsDetails("ERP001", WorkPoint)));
        }

        /// <summary>数据字典(Sys_SRM_Items.F_EnCode)的明细</summary>
        public static DataTable Items(string code)
        {
            return Table(@"SELECT b.F_ItemCode, b.F_ItemName FROM Sys_SRM_Items a INNER JOIN Sys_SRM_ItemsDetail b ON a.F_Id = b.F_ItemId
                           WHERE a.F_EnCode = @Code ORDER BY b.F_ItemCode", "@Code", code ?? "");
        }

        /// <summary>调用外部接口(OA/BPM、企查查; 地址见 Web.config appSettings), 返回 JSON 回复</summary>
        public static JObject Call(string setting, string path, JObject body)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                string url = ConfigurationManager.AppSettings[setting] + path;
                if (body == null)
                    return JObject.Parse(client.DownloadString(url));
                client.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
                return JObject.Parse(client.UploadString(url, body.ToString()));
            }
        }
    }
}
