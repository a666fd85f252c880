using AlviZo.Code;
using AlviZo.Data.Extensions;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace AlviZo.Application
{
    /// <summary>
    /// 采购订单(ICSPurchaseOrder, POCode)与委外订单(ICSOutsourcingOrder, OOCode)共用的查询:
    /// 内部用户看本工作点的订单, 供应商用户只看发给自己且已发布的订单.
    /// </summary>
    internal static class OrderQuery
    {
        public const string PO = "ICSPurchaseOrder", OO = "ICSOutsourcingOrder";

        public static string Code(string table)
        {
            return table == PO ? "POCode" : "OOCode";
        }

        public static JObject Parse(string json)
        {
            return string.IsNullOrEmpty(json) ? new JObject() : JObject.Parse(json);
        }

        public static OperatorModel Op()
        {
            return OperatorProvider.Provider.GetCurrent() ?? new OperatorModel();
        }

        public static string Location()
        {
            return (Op().Location ?? "").TrimEnd(',');
        }

        /// <summary>@p0,@p1... for a comma list; empty items are skipped.</summary>
        public static string InList(string csv, string prefix, List<SqlParameter> ps)
        {
            var names = new List<string>();
            foreach (string item in (csv ?? "").Split(','))
            {
                if (item.Trim() == "") continue;
                string name = "@" + prefix + names.Count;
                names.Add(name);
                ps.Add(new SqlParameter(name, item.Trim()));
            }
            return names.Count == 0 ? "''" : string.Join(",", names);
        }

        private static void Like(string column, JToken value, string name, ref string where, List<SqlParameter> ps)
        {
            string v = (string)value;
            if (string.IsNullOrEmpty(v)) return;
            where += " AND " + column + " LIKE @" + name;
            ps.Add(new SqlParameter("@" + name, "%" + v + "%"));
        }

        /// <summary>
        /// 订单行条件: POCode, VenCode, VenName, InvCode, PersonName, BeginDate, EndDate (CreateDateTime),
        /// POStatus (IsAll 为 1 时不限状态), STNO (含此发货单的订单行).
        /// </summary>
        public static string Where(string table, JObject q, List<SqlParameter> ps)
        {
            var op = Op();
            string where = " WHERE a.WorkPoint = @WorkPoint";
            ps.Add(new SqlParameter("@WorkPoint", Location()));
            if (!string.IsNullOrEmpty(op.VenCode))
            {
                where += " AND a.VenCode = @OpVenCode AND a.Status = '2'";
                ps.Add(new SqlParameter("@OpVenCode", op.VenCode));
            }
            Like("a." + Code(table), q["POCode"], "POCode", ref where, ps);
            Like("a.VenCode", q["VenCode"], "VenCode", ref where, ps);
            Like("v.VenName", q["VenName"], "VenName", ref where, ps);
            Like("a.InvCode", q["InvCode"], "InvCode", ref where, ps);
            Like("a.CreatePerson", q["PersonName"], "PersonName", ref where, ps);
            if (!string.IsNullOrEmpty((string)q["BeginDate"]))
            {
                where += " AND a.CreateDateTime >= @BeginDate";
                ps.Add(new SqlParameter("@BeginDate", (string)q["BeginDate"]));
            }
            if (!string.IsNullOrEmpty((string)q["EndDate"]))
            {
                where += " AND a.CreateDateTime < DATEADD(day, 1, CONVERT(datetime, @EndDate))";
                ps.Add(new SqlParameter("@EndDate", (string)q["EndDate"]));
            }
            if ((string)q["IsAll"] != "1" && !string.IsNullOrEmpty((string)q["POStatus"]))
            {
                where += " AND a.Status = @POStatus";
                ps.Add(new SqlParameter("@POStatus", (string)q["POStatus"]));
            }
            if (!string.IsNullOrEmpty((string)q["STNO"]))
            {
                where += @" AND EXISTS (SELECT 1 FROM ICSASNDetail s INNER JOIN ICSInventoryLotDetail l ON s.LotNo = l.LotNo AND s.WorkPoint = l.WorkPoint
                    WHERE s.ASNCode = @STNO AND l.TransCode = a." + Code(table) + " AND l.TransSequence = a.Sequence AND l.WorkPoint = a.WorkPoint)";
                ps.Add(new SqlParameter("@STNO", (string)q["STNO"]));
            }
            return where;
        }

        private static string From(string table)
        {
            return " FROM " + table + @" a
                LEFT JOIN ICSVendor v ON a.VenCode = v.VenCode AND a.WorkPoint = v.WorkPoint
                LEFT JOIN ICSInventory i ON a.InvCode = i.InvCode AND a.WorkPoint = i.WorkPoint";
        }

        private const string StatusName = "CASE a.Status WHEN '2' THEN N'已发布' ELSE N'未发布' END AS StatusName";

        /// <summary>订单头(一单一行)</summary>
        public static DataTable Heads(string table, string queryJson, ref Pagination pagination)
        {
            var ps = new List<SqlParameter>();
            string code = "a." + Code(table);
            string sql = "SELECT " + code + ", a.VenCode, v.VenName, a.CreatePerson, a.CreateDateTime, a.Status, " + StatusName
                + ", MAX(a.Remark) AS Remark, COUNT(*) AS LineCount, a.WorkPoint" + From(table) + Where(table, Parse(queryJson), ps)
                + " GROUP BY " + code + ", a.VenCode, v.VenName, a.CreatePerson, a.CreateDateTime, a.Status, a.WorkPoint";
            return Paging.GetPage(sql, "CreateDateTime DESC", ps, ref pagination);
        }

        private static string LineSql(string table)
        {
            return "SELECT a.ID, a." + Code(table) + ", a.Sequence, a.VenCode, v.VenName, a.InvCode, i.InvName, i.InvStd, i.InvUnit, a.Quantity, a.UnitPrice,"
                + " a.PlanArriveDate, a.ArriveDate, a.Status, " + StatusName + ", a.Remark, a.VenRemark, a.CreatePerson, a.CreateDateTime, a.WorkPoint" + From(table);
        }

        /// <summary>订单行, 按条件分页</summary>
        public static DataTable Lines(string table, JObject q, ref Pagination pagination)
        {
            var ps = new List<SqlParameter>();
            string sql = LineSql(table) + Where(table, q, ps);
            return Paging.GetPage(sql, Code(table) + ", CAST(Sequence AS INT)", ps, ref pagination);
        }

        /// <summary>订单行, 不分页 (导出)</summary>
        public static DataTable AllLines(string table, JObject q, string extra, List<SqlParameter> ps)
        {
            string sql = LineSql(table) + Where(table, q, ps) + extra + " ORDER BY a." + Code(table) + ", CAST(a.Sequence AS INT)";
            return SqlHelper.GetDataTableBySql(sql, ps.ToArray());
        }

        /// <summary>一张订单的行 (明细表格)</summary>
        public static DataTable LinesOf(string table, string code, ref Pagination pagination)
        {
            var ps = new List<SqlParameter>();
            string sql = LineSql(table) + Where(table, new JObject(), ps) + " AND a." + Code(table) + " = @Code";
            ps.Add(new SqlParameter("@Code", code ?? ""));
            return Paging.GetPage(sql, "CAST(Sequence AS INT)", ps, ref pagination);
        }
    }
}
