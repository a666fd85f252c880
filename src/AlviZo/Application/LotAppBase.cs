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
    /// 物料批次(条码)生成: 采购(PO)/委外(OO)订单行生成、查询、删除条码, 及生成前的设置查询.
    /// 五个客户版本(CreateItemLotApp 等)共用这些成员.
    /// 条码: ICSInventoryLot + ICSInventoryLotDetail(TransCode/TransSequence = 订单号/行) + ICSExtension(BatchCode).
    /// </summary>
    public class LotAppBase
    {
        protected static string Location { get { return OperatorProvider.Provider.GetCurrent().Location.TrimEnd(','); } }
        protected static string VenCode { get { return OperatorProvider.Provider.GetCurrent().VenCode; } }

        protected static object Scalar(string sql, params SqlParameter[] ps)
        {
            DataTable dt = SqlHelper.GetDataTableBySql(sql, ps);
            return dt.Rows.Count == 0 ? null : dt.Rows[0][0];
        }

        private static string Table(bool oo) { return oo ? "ICSOutsourcingOrder" : "ICSPurchaseOrder"; }
        private static string CodeCol(bool oo) { return oo ? "OOCode" : "POCode"; }

        /// <summary>
        /// 订单行列表; filter: "" 全部, "BB" 部分生成, "NOGK" 物料未启用批次(无固扩批次)
        /// </summary>
        protected DataTable Lines(bool oo, string filter, string queryJson, ref Pagination pagination)
        {
            JObject q = string.IsNullOrEmpty(queryJson) ? new JObject() : JObject.Parse(queryJson);
            string code = CodeCol(oo);
            var ps = new List<SqlParameter> { new SqlParameter("@WorkPoint", Location) };
            string where = " WHERE a.WorkPoint = @WorkPoint";
            if (!string.IsNullOrEmpty(VenCode))
            {
                where += " AND a.VenCode = @VenCode";
                ps.Add(new SqlParameter("@VenCode", VenCode));
            }
            foreach (string f in new[] { "Code", "InvCode", "VenCode" })
            {
                string v = (string)q[f];
                if (string.IsNullOrEmpty(v)) continue;
                where += " AND a." + (f == "Code" ? code : f) + " LIKE @" + f;
                ps.Add(new SqlParameter("@" + f, "%" + v + "%"));
            }
            if (filter == "NOGK")
                where += " AND NOT EXISTS (SELECT 1 FROM ICSInventoryBatchEnable d WHERE d.InvCode = a.InvCode AND d.WorkPoint = a.WorkPoint AND d.BatchEnable = 1)";
            string sql = "SELECT a." + code + ", a.Sequence, a.InvCode, c.InvName, c.InvStd, c.InvUnit, a.Quantity,"
                + " ISNULL((SELECT SUM(l.Quantity) FROM ICSInventoryLotDetail e INNER JOIN ICSInventoryLot l ON l.LotNo = e.LotNo AND l.WorkPoint = e.WorkPoint"
                + " WHERE e.TransCode = a." + code + " AND e.TransSequence = a.Sequence AND e.WorkPoint = a.WorkPoint), 0) AS LotQuantity,"
                + " a.VenCode, v.VenName, a.PlanArriveDate, a.CreateDateTime, a.WorkPoint"
                + " FROM " + Table(oo) + " a LEFT JOIN ICSInventory c ON c.InvCode = a.InvCode AND c.WorkPoint = a.WorkPoint"
                + " LEFT JOIN ICSVendor v ON v.VenCode = a.VenCode AND v.WorkPoint = a.WorkPoint" + where;
            if (filter == "BB")
                sql = "SELECT * FROM (" + sql + ") x WHERE x.LotQuantity > 0 AND x.LotQuantity < x.Quantity";
            return Paging.GetPage(sql, code + " DESC", ps, ref pagination);
        }

        private const string LotSql = @"SELECT a.ID, a.LotNo, a.InvCode, a.Quantity, a.ProductDate, g.BatchCode, e.TransCode, e.TransSequence,
            a.PrintTimes, a.LastPrintTime, a.MUSER, a.MTIME, a.WorkPoint
            FROM ICSInventoryLot a INNER JOIN ICSInventoryLotDetail e ON e.LotNo = a.LotNo AND e.WorkPoint = a.WorkPoint
            LEFT JOIN ICSExtension g ON g.ID = a.ExtensionID AND g.WorkPoint = a.WorkPoint
            WHERE e.TransCode = @Code AND e.TransSequence = @Row AND a.WorkPoint = @WorkPoint";

        private static List<SqlParameter> LotPs(string code, string row, string workPoint)
        {
            return new List<SqlParameter> { new SqlParameter("@Code", code ?? ""), new SqlParameter("@Row", row ?? ""), new SqlParameter("@WorkPoint", (workPoint ?? "").TrimEnd(',')) };
        }

        /// <summary>订单行已生成的条码</summary>
        protected DataTable Lots(string code, string row, string workPoint)
        {
            return SqlHelper.GetDataTableBySql(LotSql + " ORDER BY a.LotNo", LotPs(code, row, workPoint).ToArray());
        }

        public DataTable GetGridJson(string queryJson, ref Pagination p) { return Lines(false, "", queryJson, ref p); }
        public DataTable GetGridJsonByBB(string queryJson, ref Pagination p) { return Lines(false, "BB", queryJson, ref p); }
        public DataTable GetGridJsonNOGK(string queryJson, ref Pagination p) { return Lines(false, "NOGK", queryJson, ref p); }
        public DataTable GetGridJsonWeiWai(string queryJson, ref Pagination p) { return Lines(true, "", queryJson, ref p); }
        public DataTable GetGridJsonWeiWaiByBB(string queryJson, ref Pagination p) { return Lines(true, "BB", queryJson, ref p); }
        public DataTable GetGridJsonWeiWaiNOGK(string queryJson, ref Pagination p) { return Lines(true, "NOGK", queryJson, ref p); }

        public DataTable GetSubGridJson(string POCode, string PORow, string WorkPoint, ref Pagination p)
        {
            return Paging.GetPage(LotSql, "LotNo", LotPs(POCode, PORow, WorkPoint), ref p);
        }
        public DataTable GetSubGridJsonByWeiWai(string POCode, string PORow, string WorkPoint, ref Pagination p) { return GetSubGridJson(POCode, PORow, WorkPoint, ref p); }
        public DataTable GetSubGridJsonNOGK(string POCode, string PORow, string WorkPoint, ref Pagination p) { return GetSubGridJson(POCode, PORow, WorkPoint, ref p); }
        public DataTable GetSubGridJsonWeiWaiNOGK(string POCode, string PORow, string WorkPoint, ref Pagination p) { return GetSubGridJson(POCode, PORow, WorkPoint, ref p); }
        public DataTable GetSubGridJsonByCreate(string POCode, string PORow, string WorkPoint) { return Lots(POCode, PORow, WorkPoint); }
        public DataTable GetSubGridJsonByCreateBYMore(string POCode, string PORow, string WorkPoint) { return Lots(POCode, PORow, WorkPoint); }
        public DataTable GetSubGridJsonByCreateWeiWai(string OOCode, string Sequence, string WorkPoint) { return Lots(OOCode, Sequence, WorkPoint); }
        public DataTable GetSubGridJsonByCreateWeiWaiByMore(string OOCode, string Sequence, string WorkPoint) { return Lots(OOCode, Sequence, WorkPoint); }

        /// <summary>订单行的数量与已生成数量; 行不存在时为 null</summary>
        protected static DataRow Line(bool oo, string code, string row, string workPoint)
        {
            string sql = "SELECT a.InvCode, a.Quantity, ISNULL((SELECT SUM(l.Quantity) FROM ICSInventoryLotDetail e INNER JOIN ICSInventoryLot l ON l.LotNo = e.LotNo AND l.WorkPoint = e.WorkPoint"
                + " WHERE e.TransCode = a." + CodeCol(oo) + " AND e.TransSequence = a.Sequence AND e.WorkPoint = a.WorkPoint), 0) AS LotQuantity"
                + " FROM " + Table(oo) + " a WHERE a." + CodeCol(oo) + " = @Code AND a.Sequence = @Row AND a.WorkPoint = @WorkPoint";
            return sql.GetDataRowBySql(LotPs(code, row, workPoint).ToArray());
        }

        /// <summary>
        /// 为订单行生成条码. keyValue: [{Quantity, ProductDate, BatchCode}], 每项一个条码;
        /// 数量须大于 0 且合计不超过订单行未生成数量; IsEable 为 "1" 时批次号必填; noBatch 时不建批次(无固扩批次).
        /// 返回生成的条码数, 0 = 失败.
        /// </summary>
        protected int Create(bool oo, string code, string row, string keyValue, string workPoint, string IsEable, bool noBatch, string asnCode = null)
        {
            workPoint = (workPoint ?? "").TrimEnd(',');
            DataRow line = Line(oo, code, row, workPoint);
            JArray lots = string.IsNullOrEmpty(keyValue) ? new JArray() : JArray.Parse(keyValue);
            if (line == null || lots.Count == 0) return 0;
            decimal remain = Convert.ToDecimal(line["Quantity"]) - Convert.ToDecimal(line["LotQuantity"]);
            decimal sum = 0;
            foreach (JToken lot in lots)
            {
                decimal qty = lot.Value<decimal?>("Quantity") ?? 0;
                if (qty <= 0 || (IsEable == "1" && !noBatch && string.IsNullOrEmpty((string)lot["BatchCode"]))) return 0;
                sum += qty;
            }
            if (sum > remain) return 0;
            int next = Convert.ToInt32(Scalar("SELECT ISNULL(MAX(CONVERT(int, RIGHT(LotNo, 3))), 0) FROM ICSInventoryLotDetail WHERE TransCode = @Code AND TransSequence = @Row AND WorkPoint = @WorkPoint",
                LotPs(code, row, workPoint).ToArray()));
            string user = OperatorProvider.Provider.GetCurrent().UserCode;
            foreach (JToken lot in lots)
            {
                string lotNo = code + row.PadLeft(4, '0') + (++next).ToString("000");
                string batch = noBatch ? "" : (string)lot["BatchCode"] ?? "";
                string extId = Guid.NewGuid().ToString();
                string date = (string)lot["ProductDate"];
                SqlHelper.ExecuteNonQuery("INSERT INTO ICSExtension (ID, BatchCode, WorkPoint) VALUES (@ID, @BatchCode, @WorkPoint)",
                    new SqlParameter("@ID", extId), new SqlParameter("@BatchCode", batch), new SqlParameter("@WorkPoint", workPoint));
                SqlHelper.ExecuteNonQuery(@"INSERT INTO ICSInventoryLot (ID, LotNo, InvCode, Quantity, ProductDate, ExtensionID, PrintTimes, MUSER, MTIME, WorkPoint)
                    VALUES (@ID, @LotNo, @InvCode, @Quantity, @ProductDate, @ExtensionID, 0, @MUSER, GETDATE(), @WorkPoint)",
                    new SqlParameter("@ID", Guid.NewGuid().ToString()), new SqlParameter("@LotNo", lotNo), new SqlParameter("@InvCode", line["InvCode"]),
                    new SqlParameter("@Quantity", lot.Value<decimal>("Quantity")),
                    new SqlParameter("@ProductDate", string.IsNullOrEmpty(date) ? DateTime.Today : DateTime.Parse(date)),
                    new SqlParameter("@ExtensionID", extId), new SqlParameter("@MUSER", user), new SqlParameter("@WorkPoint", workPoint));
                SqlHelper.ExecuteNonQuery("INSERT INTO ICSInventoryLotDetail (LotNo, TransCode, TransSequence, WorkPoint) VALUES (@LotNo, @Code, @Row, @WorkPoint)",
                    new SqlParameter("@LotNo", lotNo), new SqlParameter("@Code", code), new SqlParameter("@Row", row), new SqlParameter("@WorkPoint", workPoint));
                if (!string.IsNullOrEmpty(asnCode))
                    SqlHelper.ExecuteNonQuery(@"INSERT INTO ICSASNDETAIL (ID, STNO, ASNCode, ITEMCODE, LOTNO, PLANQTY, MUSER, MTIME, WorkPoint)
                        VALUES (@ID, @STNO, @STNO, @ITEMCODE, @LOTNO, @PLANQTY, @MUSER, GETDATE(), @WorkPoint)",
                        new SqlParameter("@ID", Guid.NewGuid().ToString()), new SqlParameter("@STNO", asnCode), new SqlParameter("@ITEMCODE", line["InvCode"]),
                        new SqlParameter("@LOTNO", lotNo), new SqlParameter("@PLANQTY", lot.Value<decimal>("Quantity")), new SqlParameter("@MUSER", user), new SqlParameter("@WorkPoint", workPoint));
            }
            return lots.Count;
        }

        public int CreateItemLotNo(string POCode, string PORow, string keyValue, string WorkPoint, string IsEable) { return Create(false, POCode, PORow, keyValue, WorkPoint, IsEable, false); }
        public int SubmitFormWeiWai(string OOCode, string Sequence, string keyValue, string WorkPoint, string IsEable) { return Create(true, OOCode, Sequence, keyValue, WorkPoint, IsEable, false); }
        public int SubmitFormNOGK(string POCode, string PORow, string keyValue, string WorkPoint, string IsEable) { return Create(false, POCode, PORow, keyValue, WorkPoint, IsEable, true); }
        public int SubmitFormWeiWaiNOGK(string OOCode, string Sequence, string keyValue, string WorkPoint, string IsEable) { return Create(true, OOCode, Sequence, keyValue, WorkPoint, IsEable, true); }

        /// <summary>
        /// 多行一次生成. keyValue: [{Type("1" 采购/"2" 委外), Code, Row, WorkPoint, Quantity, ProductDate, BatchCode}], 每项一个条码
        /// </summary>
        public int BatchSubmitForm(string keyValue)
        {
            int count = 0;
            foreach (JToken l in JArray.Parse(keyValue ?? "[]"))
                count += Create((string)l["Type"] == "2", (string)l["Code"], (string)l["Row"], new JArray(l).ToString(), (string)l["WorkPoint"], "", false);
            return count;
        }

        /// <summary>
        /// keyValue: 'ID1','ID2', (逗号分隔的带引号条码 ID). 已生成送货单的条码不能删除. 返回空字符串表示成功
        /// </summary>
        public string DeleteItemLot(string keyValue, string WorkPoint)
        {
            string[] ids = (keyValue ?? "").Split(',').Select(s => s.Trim().Trim('\'', '"')).Where(s => s != "").ToArray();
            if (ids.Length == 0) return "请选择要删除的条码！";
            var ps = new List<SqlParameter> { new SqlParameter("@WorkPoint", (WorkPoint ?? "").Trim(',', '\'', '"')) };
            string inList = string.Join(",", ids.Select((id, i) => { ps.Add(new SqlParameter("@ID" + i, id)); return "@ID" + i; }));
            string lots = "SELECT LotNo FROM ICSInventoryLot WHERE ID IN (" + inList + ") AND WorkPoint = @WorkPoint";
            if (Convert.ToInt32(Scalar("SELECT COUNT(*) FROM ICSASNDetail WHERE LotNo IN (" + lots + ") AND WorkPoint = @WorkPoint", Clone(ps))) > 0
                || Convert.ToInt32(Scalar("SELECT COUNT(*) FROM ICSOASNDetail WHERE LotNo IN (" + lots + ") AND WorkPoint = @WorkPoint", Clone(ps))) > 0)
                return "条码已生成送货单，不能删除！";
            SqlHelper.ExecuteNonQuery("DELETE FROM ICSExtension WHERE ID IN (SELECT ExtensionID FROM ICSInventoryLot WHERE ID IN (" + inList + ") AND WorkPoint = @WorkPoint) AND WorkPoint = @WorkPoint", Clone(ps));
            SqlHelper.ExecuteNonQuery("DELETE FROM ICSInventoryLotDetail WHERE LotNo IN (" + lots + ") AND WorkPoint = @WorkPoint", Clone(ps));
            SqlHelper.ExecuteNonQuery("DELETE FROM ICSInventoryLot WHERE ID IN (" + inList + ") AND WorkPoint = @WorkPoint", Clone(ps));
            return "";
        }
        public string DeleteItemLotNOGK(string keyValue, string WorkPoint) { return DeleteItemLot(keyValue, WorkPoint); }

        private static SqlParameter[] Clone(List<SqlParameter> ps)
        {
            return ps.Select(p => new SqlParameter(p.ParameterName, p.Value)).ToArray();
        }

        /// <summary>供应商批号: 该物料最近一次生成条码用的批次号, 没有时为空</summary>
        public DataTable GetVendorLotNo(string InvCode, string WorkPoint)
        {
            return SqlHelper.GetDataTableBySql(@"SELECT ISNULL((SELECT TOP 1 g.BatchCode FROM ICSInventoryLot a INNER JOIN ICSExtension g ON g.ID = a.ExtensionID AND g.WorkPoint = a.WorkPoint
                WHERE a.InvCode = @InvCode AND a.WorkPoint = @WorkPoint AND g.BatchCode <> '' ORDER BY a.MTIME DESC), '') AS LotNo",
                new SqlParameter("@InvCode", InvCode ?? ""), new SqlParameter("@WorkPoint", (WorkPoint ?? "").TrimEnd(',')));
        }
        public DataTable GetVendorBatchBYInvCodeZZ(string InvCode, string WorkPoint) { return GetVendorLotNo(InvCode, WorkPoint); }

        /// <summary>物料批次扩展设置中生效日起(BeginTime)、生效日止(EndTime)两列的设置</summary>
        public DataTable SelectICSExtensionEnable(string BeginTime, string EndTime)
        {
            return SqlHelper.GetDataTableBySql("SELECT ColCode, ColName, Enable FROM ICSExtensionEnable WHERE WorkPoint = @WorkPoint AND ColCode IN (@BeginTime, @EndTime)",
                new SqlParameter("@WorkPoint", Location), new SqlParameter("@BeginTime", BeginTime ?? ""), new SqlParameter("@EndTime", EndTime ?? ""));
        }

        protected static SqlParameter Date(string name, string value, DateTime otherwise)
        {
            DateTime d;
            return new SqlParameter(name, DateTime.TryParse(value, out d) ? d : otherwise);
        }

        /// <summary>自 BeginTime 起修改过的物料档</summary>
        public DataTable SelectICSInventoryEnable(string BeginTime)
        {
            return SqlHelper.GetDataTableBySql("SELECT InvCode, InvName, InvStd, InvUnit, EffectiveDays, InvIQC, MTIME FROM ICSInventory WHERE WorkPoint = @WorkPoint AND MTIME >= @BeginTime ORDER BY InvCode",
                new SqlParameter("@WorkPoint", Location), Date("@BeginTime", BeginTime, DateTime.MinValue.AddYears(1900)));
        }

        /// <summary>条码表(ICSInventoryLot)启用的列</summary>
        public DataTable SelectICSColumnEnableForLotEnable(string WorkPoint) { return Columns(WorkPoint, "1"); }
        /// <summary>条码表隐藏(未启用)的列</summary>
        public DataTable GetLoadShowForColumn(string WorkPoint) { return Columns(WorkPoint, "0"); }

        private static DataTable Columns(string workPoint, string enable)
        {
            return SqlHelper.GetDataTableBySql("SELECT ColCode, ColName FROM ICSColumnEnable WHERE TableCode = 'ICSInventoryLot' AND Enable = @Enable AND WorkPoint = @WorkPoint ORDER BY ColCode",
                new SqlParameter("@Enable", enable), new SqlParameter("@WorkPoint", string.IsNullOrEmpty(workPoint) ? Location : workPoint.Trim(',', '\'', '"')));
        }

        public DataTable GetInventoryIsEnable(string InvCode, string WorkPoint)
        {
            return SqlHelper.GetDataTableBySql("SELECT COUNT(*) FROM ICSInventory WHERE InvCode = @InvCode AND WorkPoint = @WorkPoint",
                new SqlParameter("@InvCode", InvCode ?? ""), new SqlParameter("@WorkPoint", (WorkPoint ?? "").TrimEnd(',')));
        }

        public DataTable GetInvBatchEnable(string InvCode)
        {
            return SqlHelper.GetDataTableBySql("SELECT InvCode, WHCode, BatchEnable FROM ICSInventoryBatchEnable WHERE InvCode = @InvCode AND WorkPoint = @WorkPoint",
                new SqlParameter("@InvCode", InvCode ?? ""), new SqlParameter("@WorkPoint", Location));
        }

        /// <summary>
        /// 订单行未生成数量. keyValue: {Type("1" 采购/"2" 委外), Code, Row, WorkPoint}
        /// </summary>
        public object GetQiSetNum(string keyValue)
        {
            JObject k = JObject.Parse(keyValue);
            DataRow line = Line((string)k["Type"] == "2", (string)k["Code"], (string)k["Row"], (string)k["WorkPoint"] ?? Location);
            return line == null ? 0m : Convert.ToDecimal(line["Quantity"]) - Convert.ToDecimal(line["LotQuantity"]);
        }

        /// <summary>期间内下单的委外订单行及是否已全部生成条码(Complete = 1)</summary>
        public DataTable GetWWComplete(string BeginTime, string EndTime)
        {
            return SqlHelper.GetDataTableBySql(@"SELECT x.*, CASE WHEN x.LotQuantity >= x.Quantity THEN 1 ELSE 0 END AS Complete FROM (
                SELECT a.OOCode, a.Sequence, a.InvCode, a.Quantity, ISNULL((SELECT SUM(l.Quantity) FROM ICSInventoryLotDetail e INNER JOIN ICSInventoryLot l ON l.LotNo = e.LotNo AND l.WorkPoint = e.WorkPoint
                WHERE e.TransCode = a.OOCode AND e.TransSequence = a.Sequence AND e.WorkPoint = a.WorkPoint), 0) AS LotQuantity
                FROM ICSOutsourcingOrder a WHERE a.WorkPoint = @WorkPoint AND a.CreateDateTime >= @BeginTime AND a.CreateDateTime < @EndTime) x ORDER BY x.OOCode, x.Sequence",
                new SqlParameter("@WorkPoint", Location), Date("@BeginTime", BeginTime, DateTime.MinValue.AddYears(1900)), Date("@EndTime", EndTime, DateTime.Today.AddDays(1)));
        }

        /// <summary>物料启用了批次管理(台帐仓验证批次)时为 true</summary>
        public bool GetInvBatchCardControl(string InvCode, string BatchCode, string PRODUCTDATE)
        {
            return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM ICSInventoryBatchEnable WHERE InvCode = @InvCode AND WorkPoint = @WorkPoint AND BatchEnable = 1",
                new SqlParameter("@InvCode", InvCode ?? ""), new SqlParameter("@WorkPoint", Location))) > 0;
        }

        /// <summary>数据字典 ISPOBack 在当前工作点的设置值</summary>
        public string ISPOBack()
        {
            return SqlHelper.GetItemsDetails("ISPOBack", Location);
        }

        /// <summary>
        /// 订单顺序: 同供应商同物料有更早下单且未生成完条码的采购订单行时, 返回该行(单号-行号), 否则空字符串
        /// </summary>
        public string ISEableDDSX(string VenCode, string InvCode, string WorkPoint, string PODate, string POCode, string Sequence)
        {
            DataRow dr = @"SELECT TOP 1 x.POCode, x.Sequence FROM (SELECT a.POCode, a.Sequence, a.CreateDateTime, a.Quantity,
                ISNULL((SELECT SUM(l.Quantity) FROM ICSInventoryLotDetail e INNER JOIN ICSInventoryLot l ON l.LotNo = e.LotNo AND l.WorkPoint = e.WorkPoint
                WHERE e.TransCode = a.POCode AND e.TransSequence = a.Sequence AND e.WorkPoint = a.WorkPoint), 0) AS LotQuantity
                FROM ICSPurchaseOrder a WHERE a.VenCode = @VenCode AND a.InvCode = @InvCode AND a.WorkPoint = @WorkPoint AND a.CreateDateTime < @PODate
                AND NOT (a.POCode = @POCode AND a.Sequence = @Sequence)) x WHERE x.LotQuantity < x.Quantity ORDER BY x.CreateDateTime".GetDataRowBySql(
                new SqlParameter("@VenCode", VenCode ?? ""), new SqlParameter("@InvCode", InvCode ?? ""), new SqlParameter("@WorkPoint", (WorkPoint ?? "").TrimEnd(',')),
                Date("@PODate", PODate, DateTime.Today.AddDays(1)), new SqlParameter("@POCode", POCode ?? ""), new SqlParameter("@Sequence", Sequence ?? ""));
            return dr == null ? "" : dr["POCode"] + "-" + dr["Sequence"];
        }

        public DataTable SeachCreateLotOrderByPO() { return Recent(false); }
        public DataTable SeachCreateLotOrderByOO() { return Recent(true); }

        /// <summary>当前供应商(内部用户为本工作点)最近生成条码的物料</summary>
        private static DataTable Recent(bool oo)
        {
            string sql = "SELECT TOP 20 l.InvCode, MAX(l.MTIME) AS MTIME FROM ICSInventoryLot l INNER JOIN ICSInventoryLotDetail e ON e.LotNo = l.LotNo AND e.WorkPoint = l.WorkPoint"
                + " INNER JOIN " + Table(oo) + " a ON a." + CodeCol(oo) + " = e.TransCode AND a.Sequence = e.TransSequence AND a.WorkPoint = e.WorkPoint"
                + " WHERE l.WorkPoint = @WorkPoint AND (@VenCode = '' OR a.VenCode = @VenCode) GROUP BY l.InvCode ORDER BY MAX(l.MTIME) DESC";
            return SqlHelper.GetDataTableBySql(sql, new SqlParameter("@WorkPoint", Location), new SqlParameter("@VenCode", VenCode ?? ""));
        }

        /// <summary>订单行未过预计到货日(或未设)时为 true; Type "2" 为委外</summary>
        public bool SeachPoArriveDate(string Code, string Row, string Type)
        {
            bool oo = Type == "2";
            return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM " + Table(oo) + " WHERE " + CodeCol(oo) + " = @Code AND Sequence = @Row AND WorkPoint = @WorkPoint"
                + " AND (PlanArriveDate IS NULL OR PlanArriveDate >= @Today)",
                new SqlParameter("@Code", Code ?? ""), new SqlParameter("@Row", Row ?? ""), new SqlParameter("@WorkPoint", Location), new SqlParameter("@Today", DateTime.Today))) > 0;
        }
    }
}
