using AlviZo.Code;
using AlviZo.Data.Extensions;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using A = AlviZo.Application.ASNManageApp;

namespace AlviZo.Application
{
    /// <summary>
    /// 对账单(ICSCANew/ICSCANewDetail): 供应商按税率把 U8 采购入库行(rdrecords01)汇成对账单并发送, 采购方确认或退回.
    /// Status: 0 新建, 1 已发送, 2 已确认, 3 退回. 行单价取采购订单, 金额取入库行. 供应商用户只看到自己的对账单.
    /// </summary>
    public class CAManageApp
    {
        #region 公用
        private static string Erp(string workPoint)
        {
            return SqlHelper.GetItemsDetails("ERP001", workPoint);
        }

        /// <summary>入库行 rd、入库单 r、对应的采购订单行 po (PODetailID = iPOsID)、物料 i</summary>
        private static string ReceiptJoins(string db)
        {
            return " FROM " + db + ".dbo.rdrecords01 rd INNER JOIN " + db + @".dbo.rdrecord01 r ON r.ID = rd.ID
                INNER JOIN ICSPurchaseOrder po ON po.PODetailID = rd.iPOsID AND po.WorkPoint = @WorkPoint
                LEFT JOIN ICSInventory i ON i.InvCode = po.InvCode AND i.WorkPoint = po.WorkPoint";
        }

        private static SqlParameter[] Copy(List<SqlParameter> ps)
        {
            return ps.Select(p => new SqlParameter(p.ParameterName, p.Value)).ToArray();
        }

        /// <summary>对账单表头(含明细行数); 供应商用户只能取到自己的</summary>
        private static DataRow Header(string docNo, string workPoint)
        {
            var ps = new List<SqlParameter> { new SqlParameter("@DocNo", docNo ?? ""), new SqlParameter("@WorkPoint", A.WP(workPoint)) };
            return (@"SELECT a.Status, a.VenCode, a.Tax, (SELECT COUNT(*) FROM ICSCANewDetail d WHERE d.DocNo = a.DocNo AND d.WorkPoint = a.WorkPoint) AS Lines
                FROM ICSCANew a WHERE a.DocNo = @DocNo AND a.WorkPoint = @WorkPoint" + A.VendorScope("a.VenCode", ps)).GetDataRowBySql(ps.ToArray());
        }

        private static bool Editable(DataRow ca)
        {
            return ca["Status"].ToString() == "0" || ca["Status"].ToString() == "3";
        }

        /// <summary>把 from 状态的对账单改为 status; 返回改动的张数</summary>
        private static int SetStatus(string keyValue, string workPoint, string status, string from)
        {
            var ps = new List<SqlParameter> { new SqlParameter("@WorkPoint", A.WP(workPoint)), new SqlParameter("@Status", status),
                new SqlParameter("@MUSER", A.Op.UserCode), new SqlParameter("@MUSERName", A.Op.UserName) };
            return SqlHelper.ExecuteNonQuery("UPDATE ICSCANew SET Status = @Status, MUSER = @MUSER, MUSERName = @MUSERName, MTIME = GETDATE() WHERE DocNo IN ("
                + A.In(A.Keys(keyValue), "DocNo", ps) + ") AND WorkPoint = @WorkPoint AND Status IN (" + from + ")" + A.VendorScope("VenCode", ps), ps.ToArray());
        }
        #endregion

        #region 列表
        public DataTable GetGridJson(string queryJson, ref Pagination pagination)
        {
            JObject q = A.Q(queryJson);
            var ps = new List<SqlParameter> { new SqlParameter("@WorkPoint", A.WP((string)q["WorkPoint"])) };
            string sql = @"SELECT a.ID, a.DocNo, a.VenCode, v.VenName, a.Tax, a.Status, a.MUSERName, a.MTIME,
                    (SELECT COUNT(*) FROM ICSCANewDetail d WHERE d.DocNo = a.DocNo AND d.WorkPoint = a.WorkPoint) AS LineCount
                FROM ICSCANew a LEFT JOIN ICSVendor v ON v.VenCode = a.VenCode AND v.WorkPoint = a.WorkPoint WHERE a.WorkPoint = @WorkPoint"
                + A.VendorScope("a.VenCode", ps) + A.Like(q, "DocNo", "a.DocNo", ps) + A.Eq(q, "VenCode", "a.VenCode", ps) + A.Eq(q, "Status", "a.Status", ps);
            return Paging.GetPage(sql, "DocNo DESC", ps, ref pagination);
        }

        public object GetGridJsonAdmin(string queryJson, ref Pagination pagination)
        {
            return GetGridJson(queryJson, ref pagination);
        }

        private static string LineSql(string db)
        {
            return @"SELECT d.ID, d.DocNo, d.DocLineNo, d.POCode, d.PORow, po.InvCode, i.InvName, i.InvStd, d.Qty, po.UnitPrice, d.Qty * po.UnitPrice AS Amount,
                    r.cCode, rd.irowno, rd.iQuantity, rd.iTaxRate, rd.iOriTaxPrice, rd.iOriMoney, rd.iOriSum, d.Remark, a.VenCode, a.Status
                FROM ICSCANewDetail d INNER JOIN ICSCANew a ON a.DocNo = d.DocNo AND a.WorkPoint = d.WorkPoint
                LEFT JOIN ICSPurchaseOrder po ON po.POCode = d.POCode AND po.Sequence = d.PORow AND po.WorkPoint = d.WorkPoint
                LEFT JOIN ICSInventory i ON i.InvCode = po.InvCode AND i.WorkPoint = po.WorkPoint
                LEFT JOIN " + db + ".dbo.rdrecords01 rd ON rd.AutoID = d.EATTRIBUTE1 LEFT JOIN " + db + @".dbo.rdrecord01 r ON r.ID = rd.ID
                WHERE d.WorkPoint = @WorkPoint";
        }

        /// <summary>对账单明细: docNo 不为 null 时只取这张; 条件: DocNo, VenCode, Status, POCode, InvCode</summary>
        private static DataTable Lines(JObject q, string workPoint, ref Pagination pagination, string docNo = null)
        {
            string wp = A.WP(workPoint);
            var ps = new List<SqlParameter> { new SqlParameter("@WorkPoint", wp) };
            string sql = LineSql(Erp(wp)) + A.VendorScope("a.VenCode", ps);
            if (docNo != null)
            {
                sql += " AND d.DocNo = @OneDocNo";
                ps.Add(new SqlParameter("@OneDocNo", docNo));
            }
            sql += A.Eq(q, "DocNo", "d.DocNo", ps) + A.Eq(q, "VenCode", "a.VenCode", ps)
                + A.Eq(q, "Status", "a.Status", ps) + A.Like(q, "POCode", "d.POCode", ps) + A.Like(q, "InvCode", "po.InvCode", ps);
            return Paging.GetPage(sql, "DocNo, DocLineNo", ps, ref pagination);
        }

        public DataTable GetSubGridJson(string ID, ref Pagination pagination, string WorkPoint)
        {
            return Lines(new JObject(), WorkPoint, ref pagination, ID ?? "");
        }

        /// <summary>queryJson: {DocNo}</summary>
        public DataTable GetSubGridJson_Add(string queryJson, ref Pagination pagination)
        {
            JObject q = A.Q(queryJson);
            return Lines(new JObject(), (string)q["WorkPoint"], ref pagination, (string)q["DocNo"] ?? "");
        }

        public object GetGridJsonAdminDetail(string queryJson, ref Pagination pagination, string WorkPoint)
        {
            return Lines(A.Q(queryJson), WorkPoint, ref pagination);
        }

        /// <summary>明细行(keyValue 为明细 ID)对应的 U8 入库行</summary>
        public object ChridenList(string keyValue, string WorkPoint)
        {
            string wp = A.WP(WorkPoint), db = Erp(wp);
            return SqlHelper.GetDataTableBySql(@"SELECT r.cCode, r.dDate, rd.AutoID, rd.cPOID, rd.irowno, rd.cInvCode, rd.iQuantity, rd.iTaxRate, rd.iOriTaxPrice, rd.iOriMoney, rd.iOriSum
                FROM ICSCANewDetail d INNER JOIN " + db + ".dbo.rdrecords01 rd ON rd.AutoID = d.EATTRIBUTE1 INNER JOIN " + db + @".dbo.rdrecord01 r ON r.ID = rd.ID
                WHERE d.ID = @ID AND d.WorkPoint = @WorkPoint", new SqlParameter("@ID", keyValue ?? ""), new SqlParameter("@WorkPoint", wp));
        }

        /// <summary>可加入对账单的入库行: 未在任何对账单上; queryJson {DocNo (取其供应商和税率), POCode, InvCode, cCode, VenCode, Tax}</summary>
        public DataTable GetInfoBySelectItemCode(string queryJson, ref Pagination pagination, string WorkPoint)
        {
            JObject q = A.Q(queryJson);
            string wp = A.WP(WorkPoint);
            DataRow ca = string.IsNullOrEmpty((string)q["DocNo"]) ? null : Header((string)q["DocNo"], wp);
            if (ca != null)
            {
                q["VenCode"] = ca["VenCode"].ToString();
                q["Tax"] = ca["Tax"].ToString();
            }
            var ps = new List<SqlParameter> { new SqlParameter("@WorkPoint", wp) };
            string sql = @"SELECT rd.AutoID, r.cCode, r.dDate, rd.irowno, po.POCode, po.Sequence AS PORow, po.VenCode, po.InvCode, i.InvName, i.InvStd,
                    rd.iQuantity, po.UnitPrice, rd.iTaxRate, rd.iOriTaxPrice, rd.iOriMoney, rd.iOriSum" + ReceiptJoins(Erp(wp)) + @"
                WHERE NOT EXISTS (SELECT 1 FROM ICSCANewDetail d WHERE d.EATTRIBUTE1 = rd.AutoID AND d.WorkPoint = po.WorkPoint)"
                + A.VendorScope("po.VenCode", ps) + A.Eq(q, "VenCode", "po.VenCode", ps) + A.Like(q, "POCode", "po.POCode", ps)
                + A.Like(q, "InvCode", "po.InvCode", ps) + A.Like(q, "cCode", "r.cCode", ps);
            decimal tax;
            if (decimal.TryParse((string)q["Tax"], out tax))
            {
                sql += " AND rd.iTaxRate = @Tax";
                ps.Add(new SqlParameter("@Tax", tax));
            }
            return Paging.GetPage(sql, "AutoID", ps, ref pagination);
        }
        #endregion

        #region 编制
        /// <summary>供应商(供应商用户为本人)与税率的新建对账单号: 已有新建状态的对账单时返回它, 否则新建表头</summary>
        public string GetDocNo(string Tax, string WorkPoint, string Vendor)
        {
            string wp = A.WP(WorkPoint), venCode = string.IsNullOrEmpty(A.Op.VenCode) ? Vendor : A.Op.VenCode;
            decimal tax;
            if (string.IsNullOrEmpty(venCode) || !decimal.TryParse(Tax, out tax))
                return "";
            DataRow open = "SELECT DocNo FROM ICSCANew WHERE VenCode = @VenCode AND Tax = @Tax AND Status = '0' AND WorkPoint = @WorkPoint"
                .GetDataRowBySql(new SqlParameter("@VenCode", venCode), new SqlParameter("@Tax", tax), new SqlParameter("@WorkPoint", wp));
            if (open != null)
                return open[0].ToString();
            string docNo = A.NextCode("CA", "ICSCANew", "DocNo", wp);
            SqlHelper.ExecuteNonQuery(@"INSERT INTO ICSCANew (ID, DocNo, VenCode, Tax, Status, MUSER, MUSERName, MTIME, WorkPoint)
                VALUES (@ID, @DocNo, @VenCode, @Tax, '0', @MUSER, @MUSERName, GETDATE(), @WorkPoint)",
                new SqlParameter("@ID", Guid.NewGuid().ToString()), new SqlParameter("@DocNo", docNo), new SqlParameter("@VenCode", venCode),
                new SqlParameter("@Tax", tax), new SqlParameter("@MUSER", A.Op.UserCode), new SqlParameter("@MUSERName", A.Op.UserName), new SqlParameter("@WorkPoint", wp));
            return docNo;
        }

        /// <summary>采购方代供应商 SupplierCode 编制</summary>
        public string GetDocNoByPerson(string SupplierCode, string Tax, string WorkPoint)
        {
            return GetDocNo(Tax, WorkPoint, SupplierCode);
        }

        /// <summary>
        /// 把入库行加入对账单. json: [{AutoID}] 或 [AutoID] (已去掉两端方括号). 入库行须属于对账单的供应商、税率相同、
        /// 未在任何对账单上; 对账单须为新建或退回状态. 先全部校验再写入.
        /// </summary>
        public string CheckSTNO_ItemCode(string json, string DocNo, string WorkPoint)
        {
            string wp = A.WP(WorkPoint);
            DataRow ca = Header(DocNo, wp);
            if (ca == null)
                return "对账单" + DocNo + "不存在！";
            if (!Editable(ca))
                return "对账单" + DocNo + "已发送，不能修改！";
            List<string> ids = A.Items(json).Select(x => x.Type == JTokenType.Object ? (string)x["AutoID"] : (string)x).Distinct().ToList();
            if (ids.Count == 0)
                return "请选择入库行！";
            string db = Erp(wp);
            var rows = new List<DataRow>();
            foreach (string id in ids)
            {
                int autoId;
                int.TryParse(id, out autoId);
                DataRow rd = (@"SELECT rd.AutoID, rd.iQuantity, rd.iTaxRate, po.POCode, po.Sequence, po.VenCode,
                        (SELECT COUNT(*) FROM ICSCANewDetail d WHERE d.EATTRIBUTE1 = rd.AutoID AND d.WorkPoint = po.WorkPoint) AS Used"
                    + ReceiptJoins(db) + " WHERE rd.AutoID = @AutoID").GetDataRowBySql(new SqlParameter("@AutoID", autoId), new SqlParameter("@WorkPoint", wp));
                if (rd == null)
                    return "入库行" + id + "不存在！";
                if (rd["VenCode"].ToString() != ca["VenCode"].ToString())
                    return "入库行" + id + "不属于供应商" + ca["VenCode"] + "！";
                if (rd["iTaxRate"] != DBNull.Value && Convert.ToDecimal(rd["iTaxRate"]) != Convert.ToDecimal(ca["Tax"]))
                    return "入库行" + id + "的税率与对账单不符！";
                if (Convert.ToInt32(rd["Used"]) > 0)
                    return "入库行" + id + "已在对账单中！";
                rows.Add(rd);
            }
            int line = Convert.ToInt32("SELECT ISNULL(MAX(DocLineNo), 0) FROM ICSCANewDetail WHERE DocNo = @DocNo AND WorkPoint = @WorkPoint"
                .GetDataRowBySql(new SqlParameter("@DocNo", DocNo), new SqlParameter("@WorkPoint", wp))[0]);
            foreach (DataRow rd in rows)
                SqlHelper.ExecuteNonQuery(@"INSERT INTO ICSCANewDetail (ID, DocNo, DocLineNo, POCode, PORow, Qty, Remark, EATTRIBUTE1, MUSER, MTIME, WorkPoint)
                    VALUES (@ID, @DocNo, @DocLineNo, @POCode, @PORow, @Qty, '', @AutoID, @MUSER, GETDATE(), @WorkPoint)",
                    new SqlParameter("@ID", Guid.NewGuid().ToString()), new SqlParameter("@DocNo", DocNo), new SqlParameter("@DocLineNo", ++line),
                    new SqlParameter("@POCode", rd["POCode"]), new SqlParameter("@PORow", rd["Sequence"]), new SqlParameter("@Qty", rd["iQuantity"]),
                    new SqlParameter("@AutoID", rd["AutoID"]), new SqlParameter("@MUSER", A.Op.UserCode), new SqlParameter("@WorkPoint", wp));
            SqlHelper.ExecuteNonQuery("UPDATE ICSCANew SET MUSER = @MUSER, MUSERName = @MUSERName, MTIME = GETDATE() WHERE DocNo = @DocNo AND WorkPoint = @WorkPoint",
                new SqlParameter("@MUSER", A.Op.UserCode), new SqlParameter("@MUSERName", A.Op.UserName), new SqlParameter("@DocNo", DocNo), new SqlParameter("@WorkPoint", wp));
            return "";
        }

        /// <summary>删除明细: keyValue 为明细 ID 列表; 只能删新建或退回的对账单的明细</summary>
        public string DeleteInfo(string keyValue, string WorkPoint)
        {
            var ps = new List<SqlParameter> { new SqlParameter("@WorkPoint", A.WP(WorkPoint)) };
            string ids = A.In(A.Keys(keyValue), "ID", ps);
            if (SqlHelper.GetDataTableBySql("SELECT a.DocNo FROM ICSCANewDetail d INNER JOIN ICSCANew a ON a.DocNo = d.DocNo AND a.WorkPoint = d.WorkPoint WHERE d.ID IN ("
                + ids + ") AND d.WorkPoint = @WorkPoint AND a.Status NOT IN ('0', '3')", Copy(ps)).Rows.Count > 0)
                return "对账单已发送，不能删除明细！";
            SqlHelper.ExecuteNonQuery("DELETE FROM ICSCANewDetail WHERE ID IN (" + ids + ") AND WorkPoint = @WorkPoint", ps.ToArray());
            return "";
        }

        /// <summary>删除对账单(表头和明细): keyValue 为单号列表; 已确认的不能删除</summary>
        public string DeleteDocNo(string keyValue, string WorkPoint)
        {
            List<string> docs = A.Keys(keyValue);
            if (docs.Count == 0)
                return "请选择对账单！";
            foreach (string doc in docs)
            {
                DataRow ca = Header(doc, WorkPoint);
                if (ca == null)
                    return "对账单" + doc + "不存在！";
                if (ca["Status"].ToString() == "2")
                    return "对账单" + doc + "已确认，不能删除！";
            }
            foreach (string doc in docs)
                SqlHelper.ExecuteNonQuery("DELETE FROM ICSCANewDetail WHERE DocNo = @DocNo AND WorkPoint = @WorkPoint; DELETE FROM ICSCANew WHERE DocNo = @DocNo AND WorkPoint = @WorkPoint",
                    new SqlParameter("@DocNo", doc), new SqlParameter("@WorkPoint", A.WP(WorkPoint)));
            return "";
        }

        /// <summary>直接删除对账单; 不能删除时抛出原因(调用方只报告异常)</summary>
        public string DeleteDocNoSuit(string keyValue, string WorkPoint)
        {
            string msg = DeleteDocNo(keyValue, WorkPoint);
            if (msg != "")
                throw new Exception(msg);
            return "";
        }

        /// <summary>撤回: 已发送(未确认)的对账单改回新建; 不能撤回时抛出原因</summary>
        public string UpdateSTNO(string keyValue, string WorkPoint, string Tax)
        {
            foreach (string doc in A.Keys(keyValue))
            {
                DataRow ca = Header(doc, WorkPoint);
                if (ca == null || ca["Status"].ToString() != "1")
                    throw new Exception("对账单" + doc + "不是已发送状态，不能撤回！");
            }
            SetStatus(keyValue, WorkPoint, "0", "'1'");
            return "";
        }
        #endregion

        #region 发送、状态、导出
        /// <summary>发送: queryJson 为单号列表(JSON 数组或逗号分隔); 须为新建或退回且有明细, 否则抛出原因</summary>
        public void ISCA(string queryJson, string WorkPoint)
        {
            List<string> docs = A.Keys(queryJson);
            if (docs.Count == 0)
                throw new Exception("请选择对账单！");
            foreach (string doc in docs)
            {
                DataRow ca = Header(doc, WorkPoint);
                if (ca == null)
                    throw new Exception("对账单" + doc + "不存在！");
                if (!Editable(ca))
                    throw new Exception("对账单" + doc + "已发送！");
                if (Convert.ToInt32(ca["Lines"]) == 0)
                    throw new Exception("对账单" + doc + "没有明细！");
            }
            SetStatus(queryJson, WorkPoint, "1", "'0', '3'");
        }

        /// <summary>当前用户是否为该工作点的供应商: "1" 是(按本人编制), "0" 否(代供应商编制)</summary>
        public string GetVendorWorkPoint(string WorkPoint)
        {
            if (string.IsNullOrEmpty(A.Op.VenCode))
                return "0";
            return SqlHelper.GetDataTableBySql("SELECT VenCode FROM ICSVendor WHERE VenCode = @VenCode AND WorkPoint = @WorkPoint",
                new SqlParameter("@VenCode", A.Op.VenCode), new SqlParameter("@WorkPoint", A.WP(WorkPoint))).Rows.Count > 0 ? "1" : "0";
        }

        /// <summary>供应商: Status 1 发送(新建或退回的), 0 撤回(已发送的)</summary>
        public int UpDateByDocNo(string keyValue, string Status, string WorkPoint)
        {
            if (Status == "1")
                return SetStatus(keyValue, WorkPoint, "1", "'0', '3'");
            if (Status == "0")
                return SetStatus(keyValue, WorkPoint, "0", "'1'");
            return 0;
        }

        /// <summary>采购方: Status 2 确认, 3 退回; 只对已发送的对账单</summary>
        public int UpDateByDocNoAdmin(string keyValue, string Status, string WorkPoint)
        {
            return Status == "2" || Status == "3" ? SetStatus(keyValue, WorkPoint, Status, "'1'") : 0;
        }

        /// <summary>已确认返回 "1", 否则 "0"</summary>
        public string CheckIsAll(string STNO)
        {
            DataRow ca = Header(STNO, null);
            return ca != null && ca["Status"].ToString() == "2" ? "1" : "0";
        }

        /// <summary>导出: DocNo 为单号的逗号列表</summary>
        public DataTable GetPOListExport(string DocNo, string WorkPoint)
        {
            string wp = A.WP(WorkPoint);
            var ps = new List<SqlParameter> { new SqlParameter("@WorkPoint", wp) };
            return SqlHelper.GetDataTableBySql(LineSql(Erp(wp)) + A.VendorScope("a.VenCode", ps) + " AND d.DocNo IN (" + A.In(A.Keys(DocNo), "DocNo", ps)
                + ") ORDER BY d.DocNo, d.DocLineNo", ps.ToArray());
        }
        #endregion

        #region 批次、箱号 (与送货单相同)
        public int CreateItemLotNo(string POCode, string PORow, string keyValue)
        {
            return new ASNManageApp().CreateItemLotNo(POCode, PORow, keyValue);
        }

        public DataTable GetSubGridJsonByCreate(string POCode, string PORow)
        {
            return new ASNManageApp().GetSubGridJsonByCreate(POCode, PORow);
        }

        public DataTable GetVendorLotNo(string VenCode, string WorkPoint)
        {
            return new ASNManageApp().GetVendorLotNo(VenCode, WorkPoint);
        }

        public string DeleteCartonNo(string keyValue)
        {
            return new ASNManageApp().DeleteCartonNo(keyValue);
        }
        #endregion
    }
}
