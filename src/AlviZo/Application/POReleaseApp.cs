using AlviZo.Code;
using AlviZo.Data.Extensions;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace AlviZo.Application
{
    /// <summary>
    /// PO 列表与发布(采购版、全量查询版): 采购订单与委外订单的查询、发布、取消发布、备注、导出.
    /// </summary>
    public class POReleaseApp
    {
        public DataTable GetPOListGridJson(string queryJson, ref Pagination pagination)
        {
            return OrderQuery.Heads(OrderQuery.PO, queryJson, ref pagination);
        }

        /// <summary>PO运联专用列表: 按行列出</summary>
        public DataTable GetPOlistbyYLGridJson(string queryJson, ref Pagination pagination)
        {
            return OrderQuery.Lines(OrderQuery.PO, OrderQuery.Parse(queryJson), ref pagination);
        }

        public DataTable GetGridJson(string queryJson, ref Pagination pagination)
        {
            return OrderQuery.Heads(OrderQuery.PO, queryJson, ref pagination);
        }

        public DataTable GetGridJsonByBB(string queryJson, ref Pagination pagination)
        {
            return OrderQuery.Heads(OrderQuery.PO, queryJson, ref pagination);
        }

        public DataTable GetGridJsonWeiWai(string queryJson, ref Pagination pagination)
        {
            return OrderQuery.Heads(OrderQuery.OO, queryJson, ref pagination);
        }

        public DataTable GetGridJsonWeiWaiByBB(string queryJson, ref Pagination pagination)
        {
            return OrderQuery.Heads(OrderQuery.OO, queryJson, ref pagination);
        }

        /// <summary>一张 PO 的行; POList 与 PORelease 都传 PO 号</summary>
        public DataTable GetSubGridJson(string POCode, ref Pagination pagination, string WorkPoint)
        {
            return OrderQuery.LinesOf(OrderQuery.PO, POCode, ref pagination);
        }

        public DataTable GetSubGridJsonBYBB(string POCode, ref Pagination pagination, string WorkPoint)
        {
            return OrderQuery.LinesOf(OrderQuery.PO, POCode, ref pagination);
        }

        public DataTable GetSubGridJsonWW(string OOCode, ref Pagination pagination, string WorkPoint)
        {
            return OrderQuery.LinesOf(OrderQuery.OO, OOCode, ref pagination);
        }

        public DataTable GetSubGridJsonWWByBB(string OOCode, ref Pagination pagination, string WorkPoint)
        {
            return OrderQuery.LinesOf(OrderQuery.OO, OOCode, ref pagination);
        }

        /// <summary>keyValue: 订单号逗号列表; 只发布未发布的订单, 返回发布的行数</summary>
        private int SetStatus(string table, string keyValue, string WorkPoint, string from, string to)
        {
            var op = OrderQuery.Op();
            var ps = new List<SqlParameter>
            {
                new SqlParameter("@WorkPoint", (WorkPoint ?? "").TrimEnd(',')), new SqlParameter("@From", from), new SqlParameter("@To", to),
                new SqlParameter("@MUSER", op.UserCode ?? ""), new SqlParameter("@MUSERName", op.UserName ?? "")
            };
            string sql = "UPDATE " + table + " SET Status = @To, ReleaseDate = CASE WHEN @To = '2' THEN GETDATE() END, MUSER = @MUSER, MUSERName = @MUSERName, MTIME = GETDATE() WHERE "
                + OrderQuery.Code(table) + " IN (" + OrderQuery.InList(keyValue, "Code", ps) + ") AND WorkPoint = @WorkPoint AND ISNULL(Status, '1') = @From";
            return SqlHelper.ExecuteNonQuery(sql, ps.ToArray());
        }

        public int SubmitPoRelease(string keyValue, string WorkPoint)
        {
            return SetStatus(OrderQuery.PO, keyValue, WorkPoint, "1", "2");
        }

        public int CeanlSubmitForm(string keyValue, string WorkPoint)
        {
            return SetStatus(OrderQuery.PO, keyValue, WorkPoint, "2", "1");
        }

        public int SubmitFormWeiWai(string keyValue, string WorkPoint)
        {
            return SetStatus(OrderQuery.OO, keyValue, WorkPoint, "1", "2");
        }

        public int CeanlSubmitFormWeiWai(string keyValue, string WorkPoint)
        {
            return SetStatus(OrderQuery.OO, keyValue, WorkPoint, "2", "1");
        }

        /// <summary>
        /// 这些订单行是否已生成发货通知(ASN): POCode 与 PORow 是对应的逗号列表, 行号为空表示整张订单.
        /// 返回 "1" 已生成, "0" 未生成.
        /// </summary>
        public string CheckIsAgaion(string POCode, string PORow)
        {
            string[] codes = POCode.Split(','), rows = PORow.Split(',');
            var ps = new List<SqlParameter> { new SqlParameter("@WorkPoint", OrderQuery.Location()) };
            var terms = new List<string>();
            for (int n = 0; n < codes.Length; n++)
            {
                string row = n < rows.Length ? rows[n].Trim() : "";
                terms.Add("(l.TransCode = @C" + n + (row == "" ? "" : " AND l.TransSequence = @R" + n) + ")");
                ps.Add(new SqlParameter("@C" + n, codes[n].Trim()));
                if (row != "") ps.Add(new SqlParameter("@R" + n, row));
            }
            string sql = @"SELECT COUNT(*) FROM ICSASNDetail s INNER JOIN ICSInventoryLotDetail l ON s.LotNo = l.LotNo AND s.WorkPoint = l.WorkPoint
                WHERE s.WorkPoint = @WorkPoint AND (" + string.Join(" OR ", terms) + ")";
            return Convert.ToInt32(SqlHelper.GetDataTableBySql(sql, ps.ToArray()).Rows[0][0]) > 0 ? "1" : "0";
        }

        /// <summary>查询动态列(暂时未用): 区间内的每一天</summary>
        public DataTable SelectColumnName(string BeginTime, string EndTime)
        {
            var dt = new DataTable();
            dt.Columns.Add("ColumnName");
            for (DateTime d = DateTime.Parse(BeginTime).Date; d <= DateTime.Parse(EndTime).Date; d = d.AddDays(1))
                dt.Rows.Add(d.ToString("yyyy-MM-dd"));
            return dt;
        }

        /// <summary>查询动态列(暂时未用): 区间内有 PO 计划到货的日期</summary>
        public DataTable SelectTableColumnName(string BeginTime, string EndTime)
        {
            return SqlHelper.GetDataTableBySql(@"SELECT DISTINCT CONVERT(varchar(10), PlanArriveDate, 23) AS ColumnName FROM ICSPurchaseOrder
                WHERE WorkPoint = @WorkPoint AND PlanArriveDate >= @Begin AND PlanArriveDate < DATEADD(day, 1, CONVERT(datetime, @End)) ORDER BY ColumnName",
                new SqlParameter("@WorkPoint", OrderQuery.Location()), new SqlParameter("@Begin", BeginTime ?? ""), new SqlParameter("@End", EndTime ?? ""));
        }

        /// <summary>keyValue: {Code, Remark, WorkPoint}; Type 1 采购订单, 2 委外订单</summary>
        public string SaveRemark(string keyValue, string Type)
        {
            JObject obj = JObject.Parse(keyValue);
            string table = Type == "2" ? OrderQuery.OO : OrderQuery.PO;
            int count = SqlHelper.ExecuteNonQuery("UPDATE " + table + " SET Remark = @Remark WHERE " + OrderQuery.Code(table) + " = @Code AND WorkPoint = @WorkPoint",
                new SqlParameter("@Remark", (string)obj["Remark"] ?? ""), new SqlParameter("@Code", (string)obj["Code"] ?? ""),
                new SqlParameter("@WorkPoint", ((string)obj["WorkPoint"] ?? OrderQuery.Location()).TrimEnd(',')));
            return count > 0 ? "" : "未找到订单！";
        }

        /// <summary>导出选中订单(订单号逗号列表)的行</summary>
        public DataTable GetPOListExport(string keyValue)
        {
            var ps = new List<SqlParameter>();
            string extra = " AND a.POCode IN (" + OrderQuery.InList(keyValue, "Key", ps) + ")";
            return OrderQuery.AllLines(OrderQuery.PO, new JObject(), extra, ps);
        }

        /// <summary>按查询条件导出 PO 行</summary>
        public DataTable GetPOListExport(string ORDERNO, string STNO, string BeginDate, string EndDate, string VenCode, string VenName, string InvCode, string PersonName, string POStatus, string IsAll)
        {
            var q = new JObject
            {
                { "POCode", ORDERNO }, { "STNO", STNO }, { "BeginDate", BeginDate }, { "EndDate", EndDate }, { "VenCode", VenCode }, { "VenName", VenName },
                { "InvCode", InvCode }, { "PersonName", PersonName }, { "POStatus", POStatus }, { "IsAll", IsAll }
            };
            return OrderQuery.AllLines(OrderQuery.PO, q, "", new List<SqlParameter>());
        }
    }
}
