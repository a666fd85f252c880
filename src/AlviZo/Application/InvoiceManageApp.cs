using AlviZo.Code;
using AlviZo.Data.Extensions;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using static AlviZo.Application.ASNManageApp;

namespace AlviZo.Application
{
    /// <summary>
    /// 发票(ICSInvoice/ICSInvoiceDetail): 供应商按采购订单行开票(对应一张送货单), 采购方确认或退回.
    /// 供应商用户只看到、只改自己的发票.
    /// </summary>
    public class InvoiceManageApp
    {
        public DataTable GetGridJson(string queryJson, ref Pagination pagination)
        {
            JObject q = Q(queryJson);
            var ps = new List<SqlParameter> { new SqlParameter("@WorkPoint", WP((string)q["WorkPoint"])) };
            string sql = @"SELECT a.ID, a.DocNo, a.STNO, a.VenCode, v.VenName, a.Status, d.Quantity, d.Amount, a.FileName, a.MUSER, a.MTIME, a.WorkPoint
                FROM ICSInvoice a LEFT JOIN ICSVendor v ON v.VenCode = a.VenCode AND v.WorkPoint = a.WorkPoint
                LEFT JOIN (SELECT DocNo, WorkPoint, SUM(Quantity) AS Quantity, SUM(Amount) AS Amount FROM ICSInvoiceDetail GROUP BY DocNo, WorkPoint) d
                    ON d.DocNo = a.DocNo AND d.WorkPoint = a.WorkPoint
                WHERE a.WorkPoint = @WorkPoint" + VendorScope("a.VenCode", ps)
                + Like(q, "DocNo", "a.DocNo", ps) + Like(q, "STNO", "a.STNO", ps) + Eq(q, "VenCode", "a.VenCode", ps) + Eq(q, "Status", "a.Status", ps);
            return Paging.GetPage(sql, "DocNo", ps, ref pagination);
        }

        /// <summary>查看: 发票 ID(单号)的明细</summary>
        public DataTable GetSubGridJson(string ID, ref Pagination pagination, string WorkPoint)
        {
            var ps = new List<SqlParameter> { new SqlParameter("@DocNo", ID ?? ""), new SqlParameter("@WorkPoint", WP(WorkPoint)) };
            string sql = @"SELECT d.ID, d.DocNo, d.POCode, d.PORow, d.InvCode, i.InvName, i.InvStd, d.Quantity, d.UnitPrice, d.Amount, d.MTIME
                FROM ICSInvoiceDetail d LEFT JOIN ICSInventory i ON i.InvCode = d.InvCode AND i.WorkPoint = d.WorkPoint
                WHERE d.DocNo = @DocNo AND d.WorkPoint = @WorkPoint";
            return Paging.GetPage(sql, "POCode", ps, ref pagination);
        }

        /// <summary>新增: 还可开票的采购订单行(订单数量大于已开票数量); queryJson {POCode, InvCode, VenCode}</summary>
        public DataTable GetSubGridJson_Add(string queryJson, ref Pagination pagination)
        {
            JObject q = Q(queryJson);
            var ps = new List<SqlParameter> { new SqlParameter("@WorkPoint", WP((string)q["WorkPoint"])) };
            string sql = @"SELECT po.POCode, po.Sequence AS PORow, po.VenCode, po.InvCode, i.InvName, i.InvStd, po.Quantity, po.UnitPrice,
                    ISNULL(x.InvoiceQty, 0) AS InvoiceQty, po.Quantity - ISNULL(x.InvoiceQty, 0) AS LeftQty
                FROM ICSPurchaseOrder po LEFT JOIN ICSInventory i ON i.InvCode = po.InvCode AND i.WorkPoint = po.WorkPoint
                LEFT JOIN (SELECT POCode, PORow, WorkPoint, SUM(Quantity) AS InvoiceQty FROM ICSInvoiceDetail GROUP BY POCode, PORow, WorkPoint) x
                    ON x.POCode = po.POCode AND x.PORow = po.Sequence AND x.WorkPoint = po.WorkPoint
                WHERE po.WorkPoint = @WorkPoint AND po.Quantity > ISNULL(x.InvoiceQty, 0)" + VendorScope("po.VenCode", ps)
                + Like(q, "POCode", "po.POCode", ps) + Like(q, "InvCode", "po.InvCode", ps) + Eq(q, "VenCode", "po.VenCode", ps);
            return Paging.GetPage(sql, "POCode", ps, ref pagination);
        }

        /// <summary>订单行已开的发票明细</summary>
        public DataTable GetSubGridJsonByCreate(string POCode, string PORow)
        {
            return SqlHelper.GetDataTableBySql(@"SELECT d.DocNo, a.STNO, a.Status, d.InvCode, d.Quantity, d.UnitPrice, d.Amount, d.MTIME
                FROM ICSInvoiceDetail d INNER JOIN ICSInvoice a ON a.DocNo = d.DocNo AND a.WorkPoint = d.WorkPoint
                WHERE d.POCode = @POCode AND d.PORow = @PORow AND d.WorkPoint = @WorkPoint ORDER BY d.DocNo",
                new SqlParameter("@POCode", POCode ?? ""), new SqlParameter("@PORow", PORow ?? ""), new SqlParameter("@WorkPoint", WP(null)));
        }

        /// <summary>获取客户打印日志信息: keyValue 送货单号, 返回打印次数与最后打印时间</summary>
        public string ChridenList(string keyValue, string WorkPoint)
        {
            DataRow r = "SELECT ADDITION1, ADDITION2 FROM ICSASN WHERE STNO = @STNO AND WorkPoint = @WorkPoint"
                .GetDataRowBySql(new SqlParameter("@STNO", keyValue ?? ""), new SqlParameter("@WorkPoint", WP(WorkPoint)));
            if (r == null || r["ADDITION1"] == DBNull.Value)
                return "未打印";
            return "已打印" + r["ADDITION1"] + "次，最后打印时间：" + r["ADDITION2"];
        }

        /// <summary>
        /// 保存数据: keyValue {DocNo, STNO, Quantity, UnitPrice}, 订单行 POCode/PORow 开票到 DocNo (不存在则新建);
        /// 返回 1 成功, 0 失败(订单行不存在或不属于当前供应商、数量不大于 0 或超过未开票数量、发票已确认或属于别的供应商).
        /// </summary>
        public int CreateItemLotNo(string POCode, string PORow, string keyValue)
        {
            string wp = WP(null);
            JObject o = Q(keyValue);
            DataRow po = "SELECT InvCode, Quantity, UnitPrice, VenCode FROM ICSPurchaseOrder WHERE POCode = @POCode AND Sequence = @PORow AND WorkPoint = @WorkPoint"
                .GetDataRowBySql(new SqlParameter("@POCode", POCode ?? ""), new SqlParameter("@PORow", PORow ?? ""), new SqlParameter("@WorkPoint", wp));
            if (po == null || (!string.IsNullOrEmpty(Op.VenCode) && Op.VenCode != po["VenCode"].ToString()))
                return 0;
            decimal qty, price;
            decimal.TryParse((string)o["Quantity"], out qty);
            object done = SqlHelper.GetDataTableBySql("SELECT ISNULL(SUM(Quantity), 0) FROM ICSInvoiceDetail WHERE POCode = @POCode AND PORow = @PORow AND WorkPoint = @WorkPoint",
                new SqlParameter("@POCode", POCode), new SqlParameter("@PORow", PORow), new SqlParameter("@WorkPoint", wp)).Rows[0][0];
            if (qty <= 0 || Convert.ToDecimal(done) + qty > Convert.ToDecimal(po["Quantity"]))
                return 0;
            string docNo = (string)o["DocNo"];
            if (string.IsNullOrEmpty(docNo))
                docNo = GetVendorLotNo(po["VenCode"].ToString(), wp).Rows[0][0].ToString();
            DataRow head = "SELECT VenCode, Status FROM ICSInvoice WHERE DocNo = @DocNo AND WorkPoint = @WorkPoint"
                .GetDataRowBySql(new SqlParameter("@DocNo", docNo), new SqlParameter("@WorkPoint", wp));
            if (head != null && (head["VenCode"].ToString() != po["VenCode"].ToString() || head["Status"].ToString() == "1"))
                return 0;
            if (!decimal.TryParse((string)o["UnitPrice"], out price))
                price = po["UnitPrice"] == DBNull.Value ? 0 : Convert.ToDecimal(po["UnitPrice"]);
            string sql = (head == null ? @"INSERT INTO ICSInvoice (ID, DocNo, STNO, VenCode, Status, MUSER, MTIME, WorkPoint)
                    VALUES (@HeadID, @DocNo, @STNO, @VenCode, '0', @MUSER, GETDATE(), @WorkPoint);" : "")
                + @"INSERT INTO ICSInvoiceDetail (ID, DocNo, POCode, PORow, InvCode, Quantity, UnitPrice, Amount, MUSER, MTIME, WorkPoint)
                    VALUES (@ID, @DocNo, @POCode, @PORow, @InvCode, @Quantity, @UnitPrice, @Amount, @MUSER, GETDATE(), @WorkPoint)";
            SqlHelper.ExecuteNonQuery(sql, new SqlParameter("@HeadID", Guid.NewGuid().ToString()), new SqlParameter("@DocNo", docNo),
                new SqlParameter("@STNO", (string)o["STNO"] ?? ""), new SqlParameter("@VenCode", po["VenCode"]), new SqlParameter("@MUSER", Op.UserCode),
                new SqlParameter("@WorkPoint", wp), new SqlParameter("@ID", Guid.NewGuid().ToString()), new SqlParameter("@POCode", POCode),
                new SqlParameter("@PORow", PORow), new SqlParameter("@InvCode", po["InvCode"]), new SqlParameter("@Quantity", qty),
                new SqlParameter("@UnitPrice", price), new SqlParameter("@Amount", qty * price));
            return 1;
        }

        /// <summary>下一个发票单号: FP + 供应商 + 日期 + 4 位流水号</summary>
        public DataTable GetVendorLotNo(string VenCode, string WorkPoint)
        {
            var dt = new DataTable();
            dt.Columns.Add("DocNo");
            dt.Rows.Add(NextCode("FP" + (string.IsNullOrEmpty(VenCode) ? Op.VenCode : VenCode), "ICSInvoice", "DocNo", WP(WorkPoint)));
            return dt;
        }

        /// <summary>删除发票(单号逗号列表); 已确认的不能删除</summary>
        public string DeleteDocNo(string keyValue, string WorkPoint)
        {
            string wp = WP(WorkPoint);
            List<string> keys = Keys(keyValue);
            foreach (string k in keys)
            {
                DataRow r = Head(k, wp);
                if (r == null) return "单据" + k + "不存在！";
                if (r["Status"].ToString() == "1") return "单据" + k + "已确认，不能删除！";
            }
            foreach (string k in keys)
                SqlHelper.ExecuteNonQuery("DELETE FROM ICSInvoiceDetail WHERE DocNo = @DocNo AND WorkPoint = @WorkPoint; DELETE FROM ICSInvoice WHERE DocNo = @DocNo AND WorkPoint = @WorkPoint",
                    new SqlParameter("@DocNo", k), new SqlParameter("@WorkPoint", wp));
            return "";
        }

        /// <summary>ASN(送货单)是否完全匹配: 发票数量合计等于送货数量合计时为 "1"(已确认), 否则 "0"</summary>
        public string CheckIsAll(string STNO)
        {
            var ps = new[] { new SqlParameter("@STNO", STNO ?? ""), new SqlParameter("@WorkPoint", WP(null)) };
            DataRow r = @"SELECT (SELECT ISNULL(SUM(PLANQTY), 0) FROM ICSASNDETAIL WHERE STNO = @STNO AND WorkPoint = @WorkPoint) AS AsnQty,
                (SELECT ISNULL(SUM(d.Quantity), 0) FROM ICSInvoiceDetail d INNER JOIN ICSInvoice a ON a.DocNo = d.DocNo AND a.WorkPoint = d.WorkPoint
                 WHERE a.STNO = @STNO AND a.WorkPoint = @WorkPoint) AS InvoiceQty".GetDataRowBySql(ps);
            decimal asn = Convert.ToDecimal(r["AsnQty"]);
            return asn > 0 && asn == Convert.ToDecimal(r["InvoiceQty"]) ? "1" : "0";
        }

        /// <summary>确认(Status 1)或退回(Status 2)新建的发票(单号逗号列表); 失败时抛出异常</summary>
        public void UpDateByDocNoBYPush(string keyValue, string Status, string WorkPoint)
        {
            if (Status != "1" && Status != "2")
                throw new Exception("状态无效！");
            string wp = WP(WorkPoint);
            List<string> keys = Keys(keyValue);
            foreach (string k in keys)
            {
                DataRow r = Head(k, wp);
                if (r == null) throw new Exception("单据" + k + "不存在！");
                if (r["Status"].ToString() != "0") throw new Exception("单据" + k + "不是新建状态！");
            }
            foreach (string k in keys)
                SqlHelper.ExecuteNonQuery("UPDATE ICSInvoice SET Status = @Status, MUSER = @MUSER, MTIME = GETDATE() WHERE DocNo = @DocNo AND WorkPoint = @WorkPoint",
                    new SqlParameter("@Status", Status), new SqlParameter("@MUSER", Op.UserCode), new SqlParameter("@DocNo", k), new SqlParameter("@WorkPoint", wp));
        }

        /// <summary>记录发票附件</summary>
        public string UpLoadFile(string docNo, string fileName, string physicalPath, string WorkPoint)
        {
            var ps = new List<SqlParameter> { new SqlParameter("@Name", fileName), new SqlParameter("@Path", physicalPath),
                new SqlParameter("@DocNo", docNo), new SqlParameter("@WorkPoint", WP(WorkPoint)) };
            int n = SqlHelper.ExecuteNonQuery("UPDATE ICSInvoice SET FileName = @Name, FilePath = @Path WHERE DocNo = @DocNo AND WorkPoint = @WorkPoint" + VendorScope("VenCode", ps), ps.ToArray());
            return n > 0 ? "" : "单据" + docNo + "不存在！";
        }

        private static DataRow Head(string docNo, string wp)
        {
            var ps = new List<SqlParameter> { new SqlParameter("@DocNo", docNo), new SqlParameter("@WorkPoint", wp) };
            return ("SELECT Status FROM ICSInvoice WHERE DocNo = @DocNo AND WorkPoint = @WorkPoint" + VendorScope("VenCode", ps)).GetDataRowBySql(ps.ToArray());
        }
    }
}
