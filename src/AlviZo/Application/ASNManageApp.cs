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
    /// 送货单(ICSASN/ICSASNDETAIL): 供应商把采购订单行的批次或箱号加入送货单, 采购方确认或退回.
    /// 供应商用户(VenCode 非空)只看到自己的数据.
    /// </summary>
    public class ASNManageApp
    {
        #region 公用
        internal static OperatorModel Op { get { return OperatorProvider.Provider.GetCurrent(); } }

        /// <summary>页面传来的工作点可能带引号或末尾逗号; 为空时取当前用户的工作点</summary>
        internal static string WP(string workPoint)
        {
            string wp = (workPoint ?? "").Trim().Trim('"', '\'', '[', ']').TrimEnd(',');
            return wp == "" ? Op.Location.TrimEnd(',') : wp;
        }

        /// <summary>逗号列表或 JSON 数组(可能已去掉两端字符)拆成值列表</summary>
        internal static List<string> Keys(string keyValue)
        {
            return (keyValue ?? "").Trim('[', ']').Split(',').Select(k => k.Trim().Trim('"', '\'').Trim()).Where(k => k != "").ToList();
        }

        /// <summary>JSON 数组, 也接受去掉了两端方括号的数组内容</summary>
        internal static JArray Items(string json)
        {
            json = (json ?? "").Trim();
            return JArray.Parse(json.StartsWith("[") ? json : "[" + json + "]");
        }

        internal static JObject Q(string queryJson)
        {
            return string.IsNullOrEmpty(queryJson) || !queryJson.Trim().StartsWith("{") ? new JObject() : JObject.Parse(queryJson);
        }

        internal static string In(IEnumerable<string> values, string prefix, List<SqlParameter> ps)
        {
            var names = new List<string>();
            foreach (string v in values)
            {
                string name = "@" + prefix + ps.Count;
                ps.Add(new SqlParameter(name, v));
                names.Add(name);
            }
            return names.Count > 0 ? string.Join(",", names) : "NULL";
        }

        /// <summary>前缀 + 日期 + 4 位流水号</summary>
        internal static string NextCode(string prefix, string table, string column, string workPoint)
        {
            prefix += DateTime.Now.ToString("yyyyMMdd");
            object max = SqlHelper.GetDataTableBySql("SELECT MAX(" + column + ") FROM " + table + " WHERE " + column + " LIKE @Like AND WorkPoint = @WorkPoint",
                new SqlParameter("@Like", prefix + "%"), new SqlParameter("@WorkPoint", workPoint)).Rows[0][0];
            int seq = 0;
            if (max != DBNull.Value)
                int.TryParse(max.ToString().Substring(prefix.Length), out seq);
            return prefix + (seq + 1).ToString("0000");
        }

        /// <summary>供应商用户只看自己的数据</summary>
        internal static string VendorScope(string column, List<SqlParameter> ps)
        {
            if (string.IsNullOrEmpty(Op.VenCode))
                return "";
            ps.Add(new SqlParameter("@OpVenCode", Op.VenCode));
            return " AND " + column + " = @OpVenCode";
        }

        internal static string Like(JObject q, string key, string column, List<SqlParameter> ps)
        {
            string v = (string)q[key];
            if (string.IsNullOrEmpty(v))
                return "";
            ps.Add(new SqlParameter("@" + key, "%" + v + "%"));
            return " AND " + column + " LIKE @" + key;
        }

        internal static string Eq(JObject q, string key, string column, List<SqlParameter> ps)
        {
            string v = (string)q[key];
            if (string.IsNullOrEmpty(v))
                return "";
            ps.Add(new SqlParameter("@" + key, v));
            return " AND " + column + " = @" + key;
        }

        internal const string LotJoins = @" FROM ICSInventoryLot l
            INNER JOIN ICSInventoryLotDetail ld ON ld.LotNo = l.LotNo AND ld.WorkPoint = l.WorkPoint
            INNER JOIN ICSPurchaseOrder po ON po.POCode = ld.TransCode AND po.Sequence = ld.TransSequence AND po.WorkPoint = ld.WorkPoint
            LEFT JOIN ICSInventory i ON i.InvCode = l.InvCode AND i.WorkPoint = l.WorkPoint
            LEFT JOIN ICSExtension e ON e.ID = l.ExtensionID AND e.WorkPoint = l.WorkPoint
            LEFT JOIN ICSITEMLot2Carton c ON c.LotNO = l.LotNo AND c.WorkPoint = l.WorkPoint";

        /// <summary>批次({0} 为其列)在未作废(Status 9)的送货单上</summary>
        internal const string OnAsn = "EXISTS (SELECT 1 FROM ICSASNDETAIL d LEFT JOIN ICSASN a ON a.STNO = d.STNO AND a.WorkPoint = d.WorkPoint WHERE d.LOTNO = {0} AND d.WorkPoint = @WorkPoint AND ISNULL(a.Status, '') <> '9')";

        /// <summary>采购订单行的批次; inCarton: null 不限, false 未装箱; 已在送货单上的批次不列出</summary>
        internal static DataTable AvailableLots(string queryJson, ref Pagination pagination, string workPoint, bool notInCarton)
        {
            JObject q = Q(queryJson);
            var ps = new List<SqlParameter> { new SqlParameter("@WorkPoint", WP(workPoint)) };
            string sql = @"SELECT l.ID, l.LotNo, l.InvCode, i.InvName, i.InvStd, i.InvUnit, l.Quantity, ld.TransCode AS POCode, ld.TransSequence AS PORow,
                    po.VenCode, e.BatchCode AS VenderLotNo, l.ProductDate, c.CartonNO" + LotJoins + @"
                WHERE l.WorkPoint = @WorkPoint AND NOT " + string.Format(OnAsn, "l.LotNo")
                + (notInCarton ? " AND c.CartonNO IS NULL" : "")
                + VendorScope("po.VenCode", ps) + Like(q, "POCode", "ld.TransCode", ps) + Like(q, "InvCode", "l.InvCode", ps) + Eq(q, "VenCode", "po.VenCode", ps);
            return Paging.GetPage(sql, "LotNo", ps, ref pagination);
        }

        /// <summary>箱号列表: 每箱的批次数与数量; notOnAsn 时只列未加入送货单的箱</summary>
        internal static DataTable Cartons(string queryJson, ref Pagination pagination, string workPoint, bool notOnAsn)
        {
            JObject q = Q(queryJson);
            var ps = new List<SqlParameter> { new SqlParameter("@WorkPoint", WP(workPoint)) };
            string sql = @"SELECT c.CartonNO, c.VenCode, COUNT(*) AS LotQty, SUM(l.Quantity) AS Quantity, MAX(c.MUSER) AS MUSER, MAX(c.MTIME) AS MTIME
                FROM ICSITEMLot2Carton c LEFT JOIN ICSInventoryLot l ON l.LotNo = c.LotNO AND l.WorkPoint = c.WorkPoint
                WHERE c.WorkPoint = @WorkPoint" + VendorScope("c.VenCode", ps) + Like(q, "CartonNo", "c.CartonNO", ps)
                + (notOnAsn ? " AND NOT " + string.Format(OnAsn, "c.LotNO") : "")
                + " GROUP BY c.CartonNO, c.VenCode";
            return Paging.GetPage(sql, "CartonNO", ps, ref pagination);
        }

        internal static DataTable CartonLots(string CartonNo, ref Pagination pagination)
        {
            var ps = new List<SqlParameter> { new SqlParameter("@CartonNo", CartonNo ?? ""), new SqlParameter("@WorkPoint", WP(null)) };
            string sql = @"SELECT c.ID, c.CartonNO, c.LotNO, l.InvCode, i.InvName, i.InvStd, l.Quantity, e.BatchCode AS VenderLotNo
                FROM ICSITEMLot2Carton c LEFT JOIN ICSInventoryLot l ON l.LotNo = c.LotNO AND l.WorkPoint = c.WorkPoint
                LEFT JOIN ICSInventory i ON i.InvCode = l.InvCode AND i.WorkPoint = l.WorkPoint
                LEFT JOIN ICSExtension e ON e.ID = l.ExtensionID AND e.WorkPoint = l.WorkPoint
                WHERE c.CartonNO = @CartonNo AND c.WorkPoint = @WorkPoint";
            return Paging.GetPage(sql, "LotNO", ps, ref pagination);
        }

        internal static DataTable Vendors()
        {
            return SqlHelper.GetDataTableBySql("SELECT VenCode, VenName FROM ICSVendor WHERE WorkPoint = @WorkPoint ORDER BY VenCode",
                new SqlParameter("@WorkPoint", WP(null)));
        }

        internal static DataTable WorkPoints()
        {
            return SqlHelper.GetDataTableBySql("SELECT WorkPointCode, WorkPointName FROM Sys_WorkPoint ORDER BY WorkPointCode");
        }
        #endregion

        #region 批次发布
        /// <summary>
        /// keyValue: [{Quantity, ProductDate, VendorLotNo}], 每项生成一个批次; 返回生成的批次数, 0 表示失败
        /// (订单行不存在、不属于当前供应商、数量不大于 0 或超过订单未发布数量).
        /// </summary>
        public int CreateItemLotNo(string POCode, string PORow, string keyValue)
        {
            string wp = WP(null);
            DataRow po = "SELECT InvCode, Quantity, VenCode FROM ICSPurchaseOrder WHERE POCode = @POCode AND Sequence = @PORow AND WorkPoint = @WorkPoint"
                .GetDataRowBySql(new SqlParameter("@POCode", POCode ?? ""), new SqlParameter("@PORow", PORow ?? ""), new SqlParameter("@WorkPoint", wp));
            if (po == null || (!string.IsNullOrEmpty(Op.VenCode) && Op.VenCode != po["VenCode"].ToString()))
                return 0;
            JArray lots = Items(keyValue);
            decimal sum = lots.Sum(x => (decimal?)x["Quantity"] ?? 0);
            if (lots.Count == 0 || lots.Any(x => ((decimal?)x["Quantity"] ?? 0) <= 0))
                return 0;
            DataRow done = @"SELECT COUNT(*), ISNULL(SUM(l.Quantity), 0) FROM ICSInventoryLotDetail ld
                INNER JOIN ICSInventoryLot l ON l.LotNo = ld.LotNo AND l.WorkPoint = ld.WorkPoint
                WHERE ld.TransCode = @POCode AND ld.TransSequence = @PORow AND ld.WorkPoint = @WorkPoint"
                .GetDataRowBySql(new SqlParameter("@POCode", POCode), new SqlParameter("@PORow", PORow), new SqlParameter("@WorkPoint", wp));
            if (Convert.ToDecimal(done[1]) + sum > Convert.ToDecimal(po["Quantity"]))
                return 0;
            int n = Convert.ToInt32(done[0]);
            foreach (JObject lot in lots)
            {
                n++;
                string extId = Guid.NewGuid().ToString();
                string lotNo = POCode + "-" + PORow + "-" + n.ToString("000");
                SqlHelper.ExecuteNonQuery(@"INSERT INTO ICSExtension (ID, BatchCode, WorkPoint) VALUES (@ID, @BatchCode, @WorkPoint);
                    INSERT INTO ICSInventoryLot (ID, LotNo, InvCode, Quantity, ProductDate, ExtensionID, MUSER, MTIME, WorkPoint)
                    VALUES (@LotID, @LotNo, @InvCode, @Quantity, @ProductDate, @ID, @MUSER, GETDATE(), @WorkPoint);
                    INSERT INTO ICSInventoryLotDetail (LotNo, TransCode, TransSequence, WorkPoint) VALUES (@LotNo, @POCode, @PORow, @WorkPoint)",
                    new SqlParameter("@ID", extId), new SqlParameter("@BatchCode", (string)lot["VendorLotNo"] ?? ""),
                    new SqlParameter("@LotID", Guid.NewGuid().ToString()), new SqlParameter("@LotNo", lotNo),
                    new SqlParameter("@InvCode", po["InvCode"]), new SqlParameter("@Quantity", (decimal)lot["Quantity"]),
                    new SqlParameter("@ProductDate", string.IsNullOrEmpty((string)lot["ProductDate"]) ? (object)DBNull.Value : (DateTime)lot["ProductDate"]),
                    new SqlParameter("@MUSER", Op.UserCode), new SqlParameter("@POCode", POCode), new SqlParameter("@PORow", PORow),
                    new SqlParameter("@WorkPoint", wp));
            }
            return lots.Count;
        }

        public DataTable GetSubGridJsonByCreate(string POCode, string PORow)
        {
            return SqlHelper.GetDataTableBySql(@"SELECT l.ID, l.LotNo, l.InvCode, l.Quantity, l.ProductDate, e.BatchCode AS VenderLotNo, l.MTIME
                FROM ICSInventoryLotDetail ld INNER JOIN ICSInventoryLot l ON l.LotNo = ld.LotNo AND l.WorkPoint = ld.WorkPoint
                LEFT JOIN ICSExtension e ON e.ID = l.ExtensionID AND e.WorkPoint = l.WorkPoint
                WHERE ld.TransCode = @POCode AND ld.TransSequence = @PORow AND ld.WorkPoint = @WorkPoint ORDER BY l.LotNo",
                new SqlParameter("@POCode", POCode ?? ""), new SqlParameter("@PORow", PORow ?? ""), new SqlParameter("@WorkPoint", WP(null)));
        }

        /// <summary>下一个供应商批号: 供应商 + 日期 + 3 位流水号</summary>
        public DataTable GetVendorLotNo(string VenCode, string WorkPoint)
        {
            string prefix = (string.IsNullOrEmpty(VenCode) ? Op.VenCode : VenCode) + DateTime.Now.ToString("yyyyMMdd");
            object count = SqlHelper.GetDataTableBySql("SELECT COUNT(*) FROM ICSExtension WHERE BatchCode LIKE @Like AND WorkPoint = @WorkPoint",
                new SqlParameter("@Like", prefix + "%"), new SqlParameter("@WorkPoint", WP(WorkPoint))).Rows[0][0];
            var dt = new DataTable();
            dt.Columns.Add("VendorLotNo");
            dt.Rows.Add(prefix + (Convert.ToInt32(count) + 1).ToString("000"));
            return dt;
        }
        #endregion

        #region 送货单
        internal const string HeaderSql = @"SELECT a.ID, a.STNO, a.ASNCode, a.VENDORCODE, a.VenCode, v.VenName, a.Status, a.ReturnRemark, a.ExpArrivalDate,
                a.CREATEDATE, a.CREATEUSER, a.ADDITION1, a.ADDITION2, a.EATTRIBUTE1, a.VenPerson, a.VenHand, a.MTIME, a.WorkPoint
            FROM ICSASN a LEFT JOIN ICSVendor v ON v.VenCode = a.VENDORCODE AND v.WorkPoint = a.WorkPoint WHERE a.WorkPoint = @WorkPoint";

        internal static DataTable Headers(string queryJson, ref Pagination pagination)
        {
            JObject q = Q(queryJson);
            var ps = new List<SqlParameter> { new SqlParameter("@WorkPoint", WP((string)q["WorkPoint"])) };
            if (q["STNO"] == null && q["ASNCode"] != null)
                q["STNO"] = q["ASNCode"];
            string sql = HeaderSql + VendorScope("a.VENDORCODE", ps) + Like(q, "STNO", "a.STNO", ps) + Eq(q, "VenCode", "a.VENDORCODE", ps) + Eq(q, "Status", "a.Status", ps);
            return Paging.GetPage(sql, "STNO", ps, ref pagination);
        }

        internal static DataTable Lines(string STNO, ref Pagination pagination, string WorkPoint)
        {
            var ps = new List<SqlParameter> { new SqlParameter("@STNO", STNO ?? ""), new SqlParameter("@WorkPoint", WP(WorkPoint)) };
            string sql = @"SELECT d.ID, d.STNO, d.LOTNO, d.ITEMCODE, i.InvName, i.InvStd, i.InvUnit, d.PLANQTY, d.RCVQTY, d.CartonNo,
                    ld.TransCode AS POCode, ld.TransSequence AS PORow, e.BatchCode AS VenderLotNo, l.ProductDate
                FROM ICSASNDETAIL d
                LEFT JOIN ICSInventoryLot l ON l.LotNo = d.LOTNO AND l.WorkPoint = d.WorkPoint
                LEFT JOIN ICSInventoryLotDetail ld ON ld.LotNo = d.LOTNO AND ld.WorkPoint = d.WorkPoint
                LEFT JOIN ICSExtension e ON e.ID = l.ExtensionID AND e.WorkPoint = l.WorkPoint
                LEFT JOIN ICSInventory i ON i.InvCode = d.ITEMCODE AND i.WorkPoint = d.WorkPoint
                WHERE d.STNO = @STNO AND d.WorkPoint = @WorkPoint";
            return Paging.GetPage(sql, "LOTNO", ps, ref pagination);
        }

        public DataTable GetGridJson(string queryJson, ref Pagination pagination)
        {
            return Headers(queryJson, ref pagination);
        }

        public DataTable GetGridJsonAdmin(string queryJson, ref Pagination pagination)
        {
            return Headers(queryJson, ref pagination);
        }

        /// <summary>key: 送货单号, 或含 STNO 的查询 JSON (ASN 列表页)</summary>
        public DataTable GetSubGridJson(string key, ref Pagination pagination, string WorkPoint)
        {
            return Lines(key != null && key.Trim().StartsWith("{") ? (string)Q(key)["STNO"] : key, ref pagination, WorkPoint);
        }

        /// <summary>新增页面下面的物料列表: queryJson {STNO}</summary>
        public DataTable GetSubGridJson_Add(string queryJson, ref Pagination pagination)
        {
            JObject q = Q(queryJson);
            return Lines((string)q["STNO"] ?? (string)q["ASNCode"], ref pagination, (string)q["WorkPoint"]);
        }

        public string GetSTNO(string WorkPoint)
        {
            return NextCode("ASN", "ICSASN", "STNO", WP(WorkPoint));
        }

        public string GetSTNOByPerson(string VenCode, string ExpArrivalDate, string WorkPoint)
        {
            return GetSTNO(WorkPoint);
        }

        /// <summary>
        /// 把批次加入送货单(没有表头时新建): 批次须存在、未在任何送货单上、属于送货单的供应商;
        /// 送货单须为新建或退回状态. 先全部校验再写入. header: 表头的其他字段(ALLARIX).
        /// </summary>
        internal static string AddLots(string STNO, List<KeyValuePair<string, string>> lotCartons, string workPoint, JObject header)
        {
            if (string.IsNullOrEmpty(STNO))
                return "送货单号不能为空！";
            if (lotCartons.Count == 0)
                return "请选择批次！";
            string wp = WP(workPoint);
            DataRow asn = "SELECT Status, VENDORCODE FROM ICSASN WHERE STNO = @STNO AND WorkPoint = @WorkPoint"
                .GetDataRowBySql(new SqlParameter("@STNO", STNO), new SqlParameter("@WorkPoint", wp));
            if (asn != null && asn["Status"].ToString() != "0" && asn["Status"].ToString() != "2")
                return "送货单" + STNO + "已确认，不能修改！";
            string venCode = asn != null ? asn["VENDORCODE"].ToString() : Op.VenCode;
            var rows = new List<DataRow>();
            foreach (var lc in lotCartons)
            {
                DataRow lot = ("SELECT l.LotNo, l.InvCode, l.Quantity, po.VenCode" + LotJoins + " WHERE l.LotNo = @LotNo AND l.WorkPoint = @WorkPoint")
                    .GetDataRowBySql(new SqlParameter("@LotNo", lc.Key), new SqlParameter("@WorkPoint", wp));
                if (lot == null)
                    return "批次" + lc.Key + "不存在！";
                if (SqlHelper.GetDataTableBySql("SELECT 1 WHERE " + string.Format(OnAsn, "@LotNo"),
                    new SqlParameter("@LotNo", lc.Key), new SqlParameter("@WorkPoint", wp)).Rows.Count > 0)
                    return "批次" + lc.Key + "已在送货单中！";
                if (string.IsNullOrEmpty(venCode))
                    venCode = lot["VenCode"].ToString();
                if (lot["VenCode"].ToString() != venCode)
                    return "批次" + lc.Key + "不属于供应商" + venCode + "！";
                rows.Add(lot);
            }
            if (asn == null)
            {
                header = header ?? new JObject();
                SqlHelper.ExecuteNonQuery(@"INSERT INTO ICSASN (ID, STNO, ASNCode, VENDORCODE, VenCode, Status, ExpArrivalDate, VenPerson, VenHand, EATTRIBUTE1,
                        CREATEDATE, CREATETIME, CREATEUSER, MUSER, MTIME, WorkPoint)
                    VALUES (@ID, @STNO, @STNO, @VenCode, @VenCode, '0', @ExpArrivalDate, @VenPerson, @VenHand, @EATTRIBUTE1, GETDATE(), GETDATE(), @MUSER, @MUSER, GETDATE(), @WorkPoint)",
                    new SqlParameter("@ID", Guid.NewGuid().ToString()), new SqlParameter("@STNO", STNO), new SqlParameter("@VenCode", venCode),
                    new SqlParameter("@ExpArrivalDate", string.IsNullOrEmpty((string)header["ExpArrivalDate"]) ? (object)DBNull.Value : (DateTime)header["ExpArrivalDate"]),
                    new SqlParameter("@VenPerson", (string)header["VenPerson"] ?? ""), new SqlParameter("@VenHand", (string)header["VenHand"] ?? ""),
                    new SqlParameter("@EATTRIBUTE1", (string)header["EATTRIBUTE1"] ?? ""), new SqlParameter("@MUSER", Op.UserCode), new SqlParameter("@WorkPoint", wp));
            }
            for (int i = 0; i < rows.Count; i++)
            {
                SqlHelper.ExecuteNonQuery(@"INSERT INTO ICSASNDETAIL (ID, STNO, ASNCode, ITEMCODE, LOTNO, CartonNo, PLANQTY, MUSER, MTIME, WorkPoint)
                    VALUES (@ID, @STNO, @STNO, @ITEMCODE, @LOTNO, @CartonNo, @PLANQTY, @MUSER, GETDATE(), @WorkPoint)",
                    new SqlParameter("@ID", Guid.NewGuid().ToString()), new SqlParameter("@STNO", STNO), new SqlParameter("@ITEMCODE", rows[i]["InvCode"]),
                    new SqlParameter("@LOTNO", rows[i]["LotNo"]), new SqlParameter("@CartonNo", (object)lotCartons[i].Value ?? DBNull.Value),
                    new SqlParameter("@PLANQTY", rows[i]["Quantity"]), new SqlParameter("@MUSER", Op.UserCode), new SqlParameter("@WorkPoint", wp));
            }
            return "";
        }

        internal static List<KeyValuePair<string, string>> LotsOf(JArray items)
        {
            return items.Select(x => new KeyValuePair<string, string>(x.Type == JTokenType.Object ? (string)x["LotNo"] : (string)x, null)).ToList();
        }

        /// <summary>json: [{LotNo}] (已去掉两端方括号)</summary>
        public string CheckSTNO_ItemCode(string json, string STNO, string WorkPoint)
        {
            return AddLots(STNO, LotsOf(Items(json)), WorkPoint, null);
        }

        /// <summary>json: [{CartonNo}] (已去掉两端方括号); 把箱内所有批次加入送货单</summary>
        public string CheckSTNO_CartonNo(string json, string STNO, string WorkPoint)
        {
            var lots = new List<KeyValuePair<string, string>>();
            foreach (JToken x in Items(json))
            {
                string carton = x.Type == JTokenType.Object ? (string)x["CartonNo"] : (string)x;
                DataTable dt = SqlHelper.GetDataTableBySql("SELECT LotNO FROM ICSITEMLot2Carton WHERE CartonNO = @CartonNo AND WorkPoint = @WorkPoint",
                    new SqlParameter("@CartonNo", carton ?? ""), new SqlParameter("@WorkPoint", WP(WorkPoint)));
                if (dt.Rows.Count == 0)
                    return "箱号" + carton + "没有批次！";
                lots.AddRange(dt.Rows.Cast<DataRow>().Select(r => new KeyValuePair<string, string>(r[0].ToString(), carton)));
            }
            return AddLots(STNO, lots, WorkPoint, null);
        }

        /// <summary>删除送货单明细: keyValue 为明细 ID 列表; 只能删新建或退回的送货单的明细</summary>
        public string DeleteInfo(string keyValue, string WorkPoint)
        {
            var ps = new List<SqlParameter> { new SqlParameter("@WorkPoint", WP(WorkPoint)) };
            string ids = In(Keys(keyValue), "ID", ps);
            if (SqlHelper.GetDataTableBySql("SELECT a.STNO FROM ICSASNDETAIL d INNER JOIN ICSASN a ON a.STNO = d.STNO AND a.WorkPoint = d.WorkPoint WHERE d.ID IN (" + ids
                + ") AND d.WorkPoint = @WorkPoint AND a.Status NOT IN ('0', '2')", ps.Select(p => new SqlParameter(p.ParameterName, p.Value)).ToArray()).Rows.Count > 0)
                return "送货单已确认，不能删除明细！";
            SqlHelper.ExecuteNonQuery("DELETE FROM ICSASNDETAIL WHERE ID IN (" + ids + ") AND WorkPoint = @WorkPoint", ps.ToArray());
            return "";
        }

        /// <summary>删除送货单(表头和明细); 已确认的不能删除</summary>
        public string DeleteSTNO(string keyValue, string WorkPoint, string EATTRIBUTE1)
        {
            string wp = WP(WorkPoint);
            foreach (string stno in Keys(keyValue))
            {
                DataRow asn = "SELECT Status FROM ICSASN WHERE STNO = @STNO AND WorkPoint = @WorkPoint"
                    .GetDataRowBySql(new SqlParameter("@STNO", stno), new SqlParameter("@WorkPoint", wp));
                if (asn != null && asn[0].ToString() != "0" && asn[0].ToString() != "2")
                    return "送货单" + stno + "已确认，不能删除！";
            }
            foreach (string stno in Keys(keyValue))
                SqlHelper.ExecuteNonQuery("DELETE FROM ICSASNDETAIL WHERE STNO = @STNO AND WorkPoint = @WorkPoint; DELETE FROM ICSASN WHERE STNO = @STNO AND WorkPoint = @WorkPoint",
                    new SqlParameter("@STNO", stno), new SqlParameter("@WorkPoint", wp));
            return "";
        }

        /// <summary>作废送货单: 状态改为 9, EATTRIBUTE1 记原因</summary>
        public string UpdateSTNO(string keyValue, string WorkPoint, string EATTRIBUTE1)
        {
            var ps = new List<SqlParameter> { new SqlParameter("@WorkPoint", WP(WorkPoint)), new SqlParameter("@EATTRIBUTE1", EATTRIBUTE1 ?? ""), new SqlParameter("@MUSER", Op.UserCode) };
            SqlHelper.ExecuteNonQuery("UPDATE ICSASN SET Status = '9', EATTRIBUTE1 = @EATTRIBUTE1, MUSER = @MUSER, MTIME = GETDATE() WHERE STNO IN ("
                + In(Keys(keyValue), "STNO", ps) + ") AND WorkPoint = @WorkPoint", ps.ToArray());
            return "";
        }

        public DataTable GetVendor() { return Vendors(); }

        public DataTable GetVendorBYQcc() { return Vendors(); }

        public DataTable GetWorkPoint() { return WorkPoints(); }

        public DataTable GetASNCode(string VenCode)
        {
            return SqlHelper.GetDataTableBySql("SELECT STNO FROM ICSASN WHERE VENDORCODE = @VenCode AND WorkPoint = @WorkPoint ORDER BY STNO",
                new SqlParameter("@VenCode", VenCode ?? ""), new SqlParameter("@WorkPoint", WP(null)));
        }

        /// <summary>送货单页面启用的列</summary>
        public DataTable SelectICSColumnEnableForLotEnablebyASN(string WorkPoint)
        {
            return SqlHelper.GetDataTableBySql("SELECT ColCode, ColName FROM ICSColumnEnable WHERE TableCode = 'ICSASN' AND Enable = 1 AND WorkPoint = @WorkPoint ORDER BY ColCode",
                new SqlParameter("@WorkPoint", WP(WorkPoint)));
        }

        public DataTable GetLoadShowForColumnByASN(string WorkPoint)
        {
            return SqlHelper.GetDataTableBySql("SELECT ColCode, ColName, Enable FROM ICSColumnEnable WHERE TableCode = 'ICSASN' AND WorkPoint = @WorkPoint ORDER BY ColCode",
                new SqlParameter("@WorkPoint", WP(WorkPoint)));
        }
        #endregion

        #region 送货单列表、导出
        private static string ListSql(JObject q, List<SqlParameter> ps)
        {
            ps.Add(new SqlParameter("@WorkPoint", WP(null)));
            string sql = @"SELECT d.ID, a.STNO, ld.TransCode AS ORDERNO, ld.TransSequence AS PORow, a.VENDORCODE AS VenCode, v.VenName, d.ITEMCODE AS InvCode, i.InvName,
                    d.LOTNO, e.BatchCode AS VenderLotNO, d.PLANQTY, d.RCVQTY, a.Status, a.CREATEDATE
                FROM ICSASNDETAIL d INNER JOIN ICSASN a ON a.STNO = d.STNO AND a.WorkPoint = d.WorkPoint
                LEFT JOIN ICSVendor v ON v.VenCode = a.VENDORCODE AND v.WorkPoint = a.WorkPoint
                LEFT JOIN ICSInventoryLot l ON l.LotNo = d.LOTNO AND l.WorkPoint = d.WorkPoint
                LEFT JOIN ICSInventoryLotDetail ld ON ld.LotNo = d.LOTNO AND ld.WorkPoint = d.WorkPoint
                LEFT JOIN ICSExtension e ON e.ID = l.ExtensionID AND e.WorkPoint = l.WorkPoint
                LEFT JOIN ICSInventory i ON i.InvCode = d.ITEMCODE AND i.WorkPoint = d.WorkPoint
                WHERE d.WorkPoint = @WorkPoint" + VendorScope("a.VENDORCODE", ps)
                + Like(q, "ORDERNO", "ld.TransCode", ps) + Like(q, "STNO", "a.STNO", ps) + Like(q, "VenCode", "a.VENDORCODE", ps)
                + Like(q, "VenName", "v.VenName", ps) + Like(q, "VenderLotNO", "e.BatchCode", ps);
            if (!string.IsNullOrEmpty((string)q["BeginDate"]))
            {
                sql += " AND a.CREATEDATE >= @BeginDate";
                ps.Add(new SqlParameter("@BeginDate", DateTime.Parse((string)q["BeginDate"])));
            }
            if (!string.IsNullOrEmpty((string)q["EndDate"]))
            {
                sql += " AND a.CREATEDATE < @EndDate";
                ps.Add(new SqlParameter("@EndDate", DateTime.Parse((string)q["EndDate"]).AddDays(1)));
            }
            if ((string)q["IsReceive"] == "1")
                sql += " AND ISNULL(d.RCVQTY, 0) > 0";
            if ((string)q["IsReceive"] == "0")
                sql += " AND ISNULL(d.RCVQTY, 0) = 0";
            return sql;
        }

        public DataTable GetASNListGridJson(string queryJson, ref Pagination pagination)
        {
            var ps = new List<SqlParameter>();
            return Paging.GetPage(ListSql(Q(queryJson), ps), "STNO DESC, LOTNO", ps, ref pagination);
        }

        /// <summary>导出选中行: keyValue 为明细 ID 的逗号列表</summary>
        public DataTable GetASNListExport(string keyValue)
        {
            var ps = new List<SqlParameter>();
            string sql = ListSql(new JObject(), ps);
            sql += " AND d.ID IN (" + In(Keys(keyValue), "ID", ps) + ") ORDER BY a.STNO, d.LOTNO";
            return SqlHelper.GetDataTableBySql(sql, ps.ToArray());
        }

        public DataTable GetASNListExport(string ORDERNO, string STNO, string BeginDate, string EndDate, string VenCode, string VenName, string VenderLotNO, string IsReceive)
        {
            var q = new JObject { { "ORDERNO", ORDERNO }, { "STNO", STNO }, { "BeginDate", BeginDate }, { "EndDate", EndDate },
                { "VenCode", VenCode }, { "VenName", VenName }, { "VenderLotNO", VenderLotNO }, { "IsReceive", IsReceive } };
            var ps = new List<SqlParameter>();
            return SqlHelper.GetDataTableBySql(ListSql(q, ps) + " ORDER BY a.STNO, d.LOTNO", ps.ToArray());
        }
        #endregion

        #region 选择批次、箱号
        public DataTable GetInfoBySelectItemCode(string queryJson, ref Pagination pagination, string WorkPoint)
        {
            return AvailableLots(queryJson, ref pagination, WorkPoint, false);
        }

        public DataTable GetCartonGridJson(string queryJson, ref Pagination pagination, string WorkPoint)
        {
            return Cartons(queryJson, ref pagination, WorkPoint, true);
        }

        public DataTable GetCartonSubGridJson(string CartonNo, ref Pagination pagination)
        {
            return CartonLots(CartonNo, ref pagination);
        }

        public string DeleteCartonNo(string keyValue)
        {
            return new CartonNoManageApp().DeleteCartonNo(keyValue, null);
        }
        #endregion

        #region 采购方审核
        public int UpDateBySTNOAdmin(string keyValue, string Status, string WorkPoint)
        {
            var ps = new List<SqlParameter> { new SqlParameter("@WorkPoint", WP(WorkPoint)), new SqlParameter("@Status", Status ?? ""), new SqlParameter("@MUSER", Op.UserCode) };
            return SqlHelper.ExecuteNonQuery("UPDATE ICSASN SET Status = @Status, MUSER = @MUSER, MTIME = GETDATE() WHERE STNO IN ("
                + In(Keys(keyValue), "STNO", ps) + ") AND WorkPoint = @WorkPoint", ps.ToArray());
        }

        /// <summary>送货单整体确认: 已确认返回 "1", 否则 "0"</summary>
        public string CheckIsAll(string STNO, string WorkPoint)
        {
            DataRow r = "SELECT Status FROM ICSASN WHERE STNO = @STNO AND WorkPoint = @WorkPoint"
                .GetDataRowBySql(new SqlParameter("@STNO", STNO ?? ""), new SqlParameter("@WorkPoint", WP(WorkPoint)));
            return r != null && r[0].ToString() == "1" ? "1" : "0";
        }

        public int UpdateBackRemark(string STNO, string ReturnRemark, string WorkPoint)
        {
            return SqlHelper.ExecuteNonQuery("UPDATE ICSASN SET ReturnRemark = @ReturnRemark, MUSER = @MUSER, MTIME = GETDATE() WHERE STNO = @STNO AND WorkPoint = @WorkPoint",
                new SqlParameter("@ReturnRemark", ReturnRemark ?? ""), new SqlParameter("@MUSER", Op.UserCode),
                new SqlParameter("@STNO", STNO ?? ""), new SqlParameter("@WorkPoint", WP(WorkPoint)));
        }
        #endregion
    }
}
