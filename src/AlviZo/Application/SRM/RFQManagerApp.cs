using AlviZo.Code;
using AlviZo.Data.Extensions;
using AlviZo.Domain._03_Entity.SRM;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using static AlviZo.Application.SRM.RfqDb;

namespace AlviZo.Application.SRM
{
    /// <summary>
    /// 询价单(ICSSORRFQ/ICSSORRFQItem)、询价供应商(ICSSORRFQVendor)、供应商报价(ICSSORQuotation)与比价.
    /// 状态: 询价单 新建→发布→关闭; 供应商 未报价→已报价(→退回/关闭); 报价行 RESULT 中标/未中标.
    /// </summary>
    public class RFQManagerApp
    {
        /// <summary>报价行(含供应商名称); where 以 " AND ..." 追加</summary>
        internal const string QuoteSql = @"SELECT q.ID, q.RFQCODE, q.QUOTATIONCODE, q.VENDORCODE, v.VENNAME, q.ITEMCODE, i.ITEMNAME, i.QTY, q.SUBITEMCODE, q.PRICE, q.SCPRICE,
            q.DELIVERYDAYS, q.REMARK, q.RESULT, q.MTIME FROM ICSSORQuotation q
            LEFT JOIN ICSSORRFQVendor v ON v.RFQCODE = q.RFQCODE AND v.VENDORCODE = q.VENDORCODE AND v.WorkPoint = q.WorkPoint
            LEFT JOIN ICSSORRFQItem i ON i.RFQCODE = q.RFQCODE AND i.ITEMCODE = q.ITEMCODE AND i.WorkPoint = q.WorkPoint
            WHERE q.WorkPoint = @WorkPoint";

        private static string Wp(string workpoint)
        {
            return string.IsNullOrEmpty(workpoint) ? WorkPoint : workpoint.TrimEnd(',');
        }

        private static List<SqlParameter> Ps(string workpoint, params SqlParameter[] more)
        {
            var ps = new List<SqlParameter> { P("@WorkPoint", Wp(workpoint)) };
            ps.AddRange(more);
            return ps;
        }

        #region 创建询价单
        public DataTable GetPUROrganize(string workpoint)
        {
            return Table("SELECT Code, Name FROM ICSPurOrganize WHERE ParentCode IS NULL AND WorkPoint = @WorkPoint ORDER BY Code", P("@WorkPoint", Wp(workpoint)));
        }

        public DataTable GetPURTeam(string code)
        {
            return Table("SELECT Code, Name FROM ICSPurOrganize WHERE ParentCode = @Code AND WorkPoint = @WorkPoint ORDER BY Code", P("@Code", code), P("@WorkPoint", WorkPoint));
        }

        public string GetSercode(string workpoint)
        {
            return NextCode("RFQ", "ICSSORRFQ", "RFQCODE");
        }

        public object GetInvType()
        {
            return Table("SELECT DISTINCT InvType FROM ICSINVENTORY WHERE WorkPoint = @WorkPoint AND InvType IS NOT NULL", P("@WorkPoint", WorkPoint));
        }

        /// <summary>采购订单行, 作为询价明细的来源</summary>
        public DataTable GetItemDocByPO(string queryJson, out Pagination pagination, string WorkPoint)
        {
            JObject q = Obj(queryJson);
            var ps = Ps(WorkPoint);
            string where = "";
            Filter(ref where, ps, q, "POCode", "a.POCode");
            Filter(ref where, ps, q, "VenCode", "a.VenCode");
            Filter(ref where, ps, q, "InvCode", "a.InvCode");
            string sql = @"SELECT a.POCode AS SOURCECODE, a.Sequence AS SOURCEROW, a.VenCode, a.InvCode AS ITEMCODE, b.InvName AS ITEMNAME, b.InvStd AS INVSTD,
                a.Quantity AS QTY, a.UnitPrice FROM ICSPurchaseOrder a LEFT JOIN ICSINVENTORY b ON a.InvCode = b.InvCode AND a.WorkPoint = b.WorkPoint
                WHERE a.WorkPoint = @WorkPoint" + where;
            return All(sql, "a.POCode, a.Sequence", ps, out pagination);
        }

        /// <summary>U8 请购单行(PU_AppVouch/PU_AppVouchs), 作为询价明细的来源</summary>
        public DataTable GetRFByPU(string queryJson, out Pagination pagination, string WorkPoint)
        {
            JObject q = Obj(queryJson);
            var ps = Ps(WorkPoint);
            string where = "";
            Filter(ref where, ps, q, "PUCode", "a.cCode");
            Filter(ref where, ps, q, "InvCode", "b.cInvCode");
            string db = SqlHelper.GetItemsDetails("ERP001", Wp(WorkPoint));
            string sql = @"SELECT a.cCode AS SOURCECODE, CONVERT(VARCHAR(20), b.AutoID) AS SOURCEROW, b.cInvCode AS ITEMCODE, c.InvName AS ITEMNAME, c.InvStd AS INVSTD,
                b.fQuantity AS QTY FROM " + db + ".dbo.PU_AppVouch a INNER JOIN " + db + @".dbo.PU_AppVouchs b ON a.ID = b.ID
                LEFT JOIN ICSINVENTORY c ON b.cInvCode = c.InvCode AND c.WorkPoint = @WorkPoint WHERE 1 = 1" + where;
            return All(sql, "a.cCode, b.AutoID", ps, out pagination);
        }

        /// <summary>供应商供货过的物料(图号), 逗号分隔</summary>
        public string GetBidItemCode(string WorkPoint, string Vendor)
        {
            DataTable dt = Table("SELECT DISTINCT InvCode FROM ICSPurchaseOrder WHERE VenCode = @Vendor AND WorkPoint = @WorkPoint ORDER BY InvCode",
                P("@Vendor", Vendor), P("@WorkPoint", Wp(WorkPoint)));
            return string.Join(",", dt.Rows.Cast<DataRow>().Select(r => r[0].ToString()));
        }

        public void AddRFQ(ICSSORRFQ details)
        {
            AddRfq(details, details.RFQTYPE);
        }

        /// <summary>新建询价单: 表头 + 明细(Items) + 供应商(Vendors); 出错时抛出提示</summary>
        internal static string AddRfq(ICSSORRFQ d, string type)
        {
            JArray items = Arr(d.Items);
            if (items.Count == 0)
                throw new Exception("请选择询价物料！");
            var op = OperatorProvider.Provider.GetCurrent();
            string wp = Wp(d.WorkPoint);
            string code = string.IsNullOrEmpty(d.RFQCODE) ? NextCode("RFQ", "ICSSORRFQ", "RFQCODE") : d.RFQCODE;
            if (Table("SELECT RFQCODE FROM ICSSORRFQ WHERE RFQCODE = @Code AND WorkPoint = @WorkPoint", P("@Code", code), P("@WorkPoint", wp)).Rows.Count > 0)
                throw new Exception("询价单号" + code + "已存在！");
            foreach (JObject it in items)
                if (string.IsNullOrEmpty((string)it["ITEMCODE"]) && string.IsNullOrEmpty((string)it["ITEMNAME"]))
                    throw new Exception("物料编码和名称不能都为空！");
            var head = typeof(ICSSORRFQ).GetProperties().Where(p => p.Name != "Items" && p.Name != "Vendors").ToDictionary(p => p.Name, p => p.GetValue(d));
            head["ID"] = Guid.NewGuid().ToString();
            head["RFQCODE"] = code;
            head["RFQTYPE"] = type;
            head["STATUS"] = "新建";
            head["MUSER"] = op.UserCode;
            head["MUSERName"] = op.UserName;
            head["MTIME"] = DateTime.Now;
            head["WorkPoint"] = wp;
            Insert("ICSSORRFQ", head);
            int row = 0;
            foreach (JObject it in items)
            {
                // 只给了物料编码时, 名称和规格取自物料档案
                DataRow inv = string.IsNullOrEmpty((string)it["ITEMNAME"]) ? "SELECT InvName, InvStd FROM ICSINVENTORY WHERE InvCode = @Code AND WorkPoint = @WorkPoint"
                    .GetDataRowBySql(P("@Code", (string)it["ITEMCODE"]), P("@WorkPoint", wp)) : null;
                Insert("ICSSORRFQItem", new Dictionary<string, object> {
                    { "ID", Guid.NewGuid().ToString() }, { "RFQCODE", code }, { "ROWNO", ++row }, { "ITEMCODE", Val(it["ITEMCODE"]) },
                    { "ITEMNAME", inv == null ? Val(it["ITEMNAME"]) : inv[0] }, { "INVSTD", inv == null ? Val(it["INVSTD"]) : inv[1] }, { "QTY", Val(it["QTY"]) }, { "SOURCECODE", Val(it["SOURCECODE"]) },
                    { "SOURCEROW", Val(it["SOURCEROW"]) }, { "PURCHASER", Val(it["PURCHASER"]) }, { "WorkPoint", wp } });
            }
            foreach (JObject v in Arr(d.Vendors))
                AddVendor(code, v, wp);
            return code;
        }

        internal static void AddVendor(string code, JObject v, string wp)
        {
            if (Table("SELECT ID FROM ICSSORRFQVendor WHERE RFQCODE = @Code AND VENDORCODE = @Ven AND WorkPoint = @WorkPoint",
                P("@Code", code), P("@Ven", (string)v["VENDORCODE"]), P("@WorkPoint", wp)).Rows.Count > 0)
                return;
            Insert("ICSSORRFQVendor", new Dictionary<string, object> {
                { "ID", Guid.NewGuid().ToString() }, { "RFQCODE", code }, { "VENDORCODE", (string)v["VENDORCODE"] }, { "VENNAME", Val(v["VENNAME"]) },
                { "CURRENCY", Val(v["CURRENCY"]) }, { "VENPERSON", Val(v["VENPERSON"]) }, { "STATUS", "未报价" }, { "WorkPoint", wp } });
        }

        public void updateS(string ID, string paymentcondition)
        {
            Exec("UPDATE ICSSORRFQ SET PAYMENTCONDITION = @Value WHERE ID = @ID", P("@Value", paymentcondition), P("@ID", ID));
        }

        public void updateiss(string ID, string isshowprice)
        {
            Exec("UPDATE ICSSORRFQ SET ISSHOWPRICE = @Value WHERE ID = @ID", P("@Value", isshowprice), P("@ID", ID));
        }

        public DataTable GetSORRVenDorFile(string rfqcode)
        {
            return Files("~/File/SORRFQFile/" + rfqcode + "/");
        }
        #endregion

        #region 询价单列表: 发布、关闭、删除
        public object GetGridJson(string JSON, ref Pagination pagination)
        {
            JObject q = Obj(JSON);
            var ps = Ps(null);
            string where = "";
            Filter(ref where, ps, q, "RFQCODE", "RFQCODE");
            Filter(ref where, ps, q, "STATUS", "STATUS", false);
            Filter(ref where, ps, q, "RFQTYPE", "RFQTYPE", false);
            return Paging.GetPage("SELECT " + RfqCols + " FROM ICSSORRFQ WHERE WorkPoint = @WorkPoint" + where, "MTIME DESC", ps, ref pagination);
        }

        public DataTable GetSubGridJson(string RFQCODE, ref Pagination pagination, string WorkPoint)
        {
            return Paging.GetPage("SELECT " + ItemCols + " FROM ICSSORRFQItem WHERE RFQCODE = @Code AND WorkPoint = @WorkPoint", "ROWNO", Ps(WorkPoint, P("@Code", RFQCODE)), ref pagination);
        }

        /// <summary>json: 询价单号数组; 逐单检查状态后改状态</summary>
        private static string SetStatus(string json, string from, string to, Func<string, string> check)
        {
            string wp = WorkPoint;
            foreach (string code in Arr(json))
            {
                DataTable dt = Table("SELECT STATUS FROM ICSSORRFQ WHERE RFQCODE = @Code AND WorkPoint = @WorkPoint", P("@Code", code), P("@WorkPoint", wp));
                if (dt.Rows.Count == 0)
                    return Reply("询价单" + code + "不存在！", null);
                if (dt.Rows[0][0].ToString() != from)
                    return Reply("询价单" + code + "状态为" + dt.Rows[0][0] + "，不能" + to + "！", null);
                string err = check(code);
                if (!string.IsNullOrEmpty(err))
                    return Reply(err, null);
                if (to == "删除")
                    foreach (string t in new[] { "ICSSORRFQItem", "ICSSORRFQVendor", "ICSSORRFQ" })
                        Exec("DELETE FROM " + t + " WHERE RFQCODE = @Code AND WorkPoint = @WorkPoint", P("@Code", code), P("@WorkPoint", wp));
                else
                    Exec("UPDATE ICSSORRFQ SET STATUS = @Status WHERE RFQCODE = @Code AND WorkPoint = @WorkPoint", P("@Status", to), P("@Code", code), P("@WorkPoint", wp));
            }
            return Reply(null, to + "成功！");
        }

        public string Publish(string json)
        {
            return SetStatus(json, "新建", "发布", code =>
                Table("SELECT ID FROM ICSSORRFQVendor WHERE RFQCODE = @Code AND WorkPoint = @WorkPoint", P("@Code", code), P("@WorkPoint", WorkPoint)).Rows.Count == 0
                ? "询价单" + code + "没有选择供应商，不能发布！" : "");
        }

        public string Close(string json)
        {
            return SetStatus(json, "发布", "关闭", code => "");
        }

        public string delete(string json)
        {
            return SetStatus(json, "新建", "删除", code => "");
        }

        /// <summary>比价表的供应商列(每个询价单不同)</summary>
        public DataTable SelectSORRFQColumnName(string rfqcode, string workpoint)
        {
            return Table("SELECT VENDORCODE, VENNAME, CURRENCY FROM ICSSORRFQVendor WHERE RFQCODE = @Code AND WorkPoint = @WorkPoint ORDER BY VENDORCODE",
                Ps(workpoint, P("@Code", rfqcode)).ToArray());
        }

        public DataTable GettPerson(string rfqno, string workpoint)
        {
            return Table("SELECT BUYPERSONCODE, BUYPERSONNEL, MUSER, MUSERName FROM ICSSORRFQ WHERE RFQCODE = @Code AND WorkPoint = @WorkPoint",
                Ps(workpoint, P("@Code", rfqno)).ToArray());
        }
        #endregion

        #region 询价进度与历史价
        private const string SumSql = @"SELECT i.RFQCODE, i.ROWNO, i.ITEMCODE, i.ITEMNAME, i.INVSTD, i.QTY, i.STATUS,
            (SELECT COUNT(*) FROM ICSSORRFQVendor v WHERE v.RFQCODE = i.RFQCODE AND v.WorkPoint = i.WorkPoint) AS VENDORCOUNT,
            (SELECT COUNT(*) FROM ICSSORQuotation q WHERE q.RFQCODE = i.RFQCODE AND q.ITEMCODE = i.ITEMCODE AND q.WorkPoint = i.WorkPoint AND q.PRICE IS NOT NULL) AS QUOTECOUNT,
            (SELECT MIN(q.PRICE) FROM ICSSORQuotation q WHERE q.RFQCODE = i.RFQCODE AND q.ITEMCODE = i.ITEMCODE AND q.WorkPoint = i.WorkPoint) AS MINPRICE
            FROM ICSSORRFQItem i WHERE i.WorkPoint = @WorkPoint AND (@Code = '' OR i.RFQCODE = @Code)";

        public DataTable GetListSORRFQGridJsonTOZSUM(string rfqcode, string workpoint, ref Pagination pagination)
        {
            return Paging.GetPage(SumSql, "RFQCODE DESC, ROWNO", Ps(workpoint, P("@Code", rfqcode ?? "")), ref pagination);
        }

        public DataTable GetSubGridJsonCourseInfoSORRFQ(string rfqcode, string workpoint, string ITEMCODE, ref Pagination pagination)
        {
            return Paging.GetPage(QuoteSql + " AND q.RFQCODE = @Code AND q.ITEMCODE = @Item", "PRICE", Ps(workpoint, P("@Code", rfqcode), P("@Item", ITEMCODE)), ref pagination);
        }

        private const string HistorySql = QuoteSql + " AND q.ITEMCODE = @Item AND q.PRICE IS NOT NULL AND (@Ven = '' OR q.VENDORCODE = @Ven)";

        public DataTable SORRFQHistoryInfo(string rfqcode, string workpoint, string ITEMCODE, string VENDORCODE, ref Pagination pagination)
        {
            return Paging.GetPage(HistorySql, "MTIME DESC", Ps(workpoint, P("@Item", ITEMCODE), P("@Ven", VENDORCODE ?? "")), ref pagination);
        }

        public DataTable SORRFQCourseHistoryInfoCahrs(string rfqcode, string workpoint, string ITEMCODE)
        {
            return Table(HistorySql + " ORDER BY q.MTIME", Ps(workpoint, P("@Item", ITEMCODE), P("@Ven", "")).ToArray());
        }

        public DataTable GetPOListExport(string rfqcode, string workpoint, ref Pagination pagination)
        {
            return Table(SumSql + " ORDER BY i.RFQCODE, i.ROWNO", Ps(workpoint, P("@Code", rfqcode ?? "")).ToArray());
        }
        #endregion

        #region 比价: 查看报价
        public object GetRFQ(string rfqcode)
        {
            return Table("SELECT " + RfqCols + " FROM ICSSORRFQ WHERE RFQCODE = @Code AND WorkPoint = @WorkPoint", P("@Code", rfqcode), P("@WorkPoint", WorkPoint));
        }

        public DataTable GetRfqAndBJ(string rfqno)
        {
            return Table(SumSql + " ORDER BY i.ROWNO", Ps(null, P("@Code", rfqno ?? "")).ToArray());
        }

        public DataTable GetRfqSup(string rfqno)
        {
            return GetVendor(rfqno, null);
        }

        public DataTable GetRfqSup(string rfqno, string invcode, string workpoint, string queryJson, out Pagination pagination)
        {
            var ps = Ps(workpoint, P("@Code", rfqno), P("@Item", invcode));
            string where = "";
            Filter(ref where, ps, Obj(queryJson), "VENDORCODE", "q.VENDORCODE");
            return All(QuoteSql + " AND q.RFQCODE = @Code AND q.ITEMCODE = @Item" + where, "q.PRICE", ps, out pagination);
        }

        public DataTable GetListSORRFQ(string rfqno, string workpoint, out Pagination pagination)
        {
            return All(QuoteSql + " AND q.RFQCODE = @Code", "q.ITEMCODE, q.PRICE", Ps(workpoint, P("@Code", rfqno)), out pagination);
        }

        public DataTable GetListSORRFQByDJ(string rfqno, string workpoint, out Pagination pagination)
        {
            return All(QuoteSql + " AND q.RFQCODE = @Code AND q.PRICE > 0", "q.ITEMCODE, q.PRICE", Ps(workpoint, P("@Code", rfqno)), out pagination);
        }

        public DataTable GetListSORRFQbyRemark(string rfqno, string workpoint)
        {
            return Table(QuoteSql + " AND q.RFQCODE = @Code AND q.REMARK <> '' ORDER BY q.ITEMCODE", Ps(workpoint, P("@Code", rfqno)).ToArray());
        }

        public DataTable GetVendor(string rfqno, string workpoint)
        {
            return Table(@"SELECT v.ID, v.RFQCODE, v.VENDORCODE, v.VENNAME, v.CURRENCY, v.VENPERSON, v.QUOTATIONCODE, v.STATUS, v.RETURNREMARK,
                (SELECT COUNT(*) FROM ICSSORQuotation q WHERE q.QUOTATIONCODE = v.QUOTATIONCODE AND q.PRICE IS NOT NULL) AS QUOTECOUNT
                FROM ICSSORRFQVendor v WHERE v.RFQCODE = @Code AND v.WorkPoint = @WorkPoint ORDER BY v.VENDORCODE", Ps(workpoint, P("@Code", rfqno)).ToArray());
        }

        public DataTable GetMinPice(string RFQCODE, string ITEMCODE)
        {
            return Table(QuoteSql + @" AND q.RFQCODE = @Code AND q.ITEMCODE = @Item AND q.PRICE =
                (SELECT MIN(PRICE) FROM ICSSORQuotation WHERE RFQCODE = @Code AND ITEMCODE = @Item AND WorkPoint = @WorkPoint)", Ps(null, P("@Code", RFQCODE), P("@Item", ITEMCODE)).ToArray());
        }

        public DataTable GetPOListExport(string rfqno, string workpoint)
        {
            return Table(QuoteSql + " AND q.RFQCODE = @Code ORDER BY q.ITEMCODE, q.PRICE", Ps(workpoint, P("@Code", rfqno)).ToArray());
        }
        #endregion

        #region 比价: 调价、同意、拒绝、比价单、OA、退回
        /// <summary>json: [{ID, SCPRICE}] 采购调整后的价格</summary>
        public string SaveSCprice(string json)
        {
            foreach (JObject o in Arr(json))
                if (Exec("UPDATE ICSSORQuotation SET SCPRICE = @Price WHERE ID = @ID AND WorkPoint = @WorkPoint",
                    P("@Price", Val(o["SCPRICE"])), P("@ID", (string)o["ID"]), P("@WorkPoint", WorkPoint)) == 0)
                    return Reply("报价行不存在！", null);
            return Reply(null, "保存成功！");
        }

        private static string SetResult(string json, string result)
        {
            foreach (string id in Arr(json).Select(t => t is JObject ? (string)t["ID"] : (string)t))
                if (Exec("UPDATE ICSSORQuotation SET RESULT = @Result WHERE ID = @ID AND WorkPoint = @WorkPoint AND PRICE IS NOT NULL",
                    P("@Result", result), P("@ID", id), P("@WorkPoint", WorkPoint)) == 0)
                    return Reply("报价行不存在或未报价！", null);
            return Reply(null, "操作成功！");
        }

        /// <summary>json: 报价行 ID 数组</summary>
        public string AgreeCS(string json)
        {
            return SetResult(json, "中标");
        }

        public string RejectCS(string json)
        {
            return SetResult(json, "未中标");
        }

        /// <summary>json: {RFQCODE}; 由中标的报价行生成比价单</summary>
        public string CreateBJ(string json)
        {
            string code = (string)Obj(json)["RFQCODE"], wp = WorkPoint;
            if (Table("SELECT ID FROM ICSCompare WHERE RFQCODE = @Code AND WorkPoint = @WorkPoint", P("@Code", code), P("@WorkPoint", wp)).Rows.Count > 0)
                return Reply("询价单" + code + "已生成比价单！", null);
            DataTable dt = Table(QuoteSql + " AND q.RFQCODE = @Code AND q.RESULT = N'中标'", P("@Code", code), P("@WorkPoint", wp));
            if (dt.Rows.Count == 0)
                return Reply("询价单" + code + "没有同意的报价，不能生成比价单！", null);
            string compare = NextCode("BJ", "ICSCompare", "COMPARECODE");
            foreach (DataRow r in dt.Rows)
                Insert("ICSCompare", new Dictionary<string, object> {
                    { "ID", Guid.NewGuid().ToString() }, { "COMPARECODE", compare }, { "RFQCODE", code }, { "ITEMCODE", r["ITEMCODE"] }, { "ITEMNAME", r["ITEMNAME"] },
                    { "VENDORCODE", r["VENDORCODE"] }, { "VENNAME", r["VENNAME"] }, { "PRICE", r["SCPRICE"] == DBNull.Value ? r["PRICE"] : r["SCPRICE"] },
                    { "STATUS", "新建" }, { "MUSER", OperatorProvider.Provider.GetCurrent().UserCode }, { "MTIME", DateTime.Now }, { "WorkPoint", wp } });
            return Reply(null, "比价单" + compare + "已生成！");
        }

        /// <summary>json: {RFQCODE}; 把中标结果推送 OA 审批, 返回空表示成功</summary>
        public string AgreeByOA(string json)
        {
            string code = (string)Obj(json)["RFQCODE"], requestId;
            DataTable dt = Table(QuoteSql + " AND q.RFQCODE = @Code AND q.RESULT = N'中标'", P("@Code", code), P("@WorkPoint", WorkPoint));
            if (dt.Rows.Count == 0)
                return "没有同意的报价！";
            string err = PushOA("RFQ", code, "询价单" + code + "比价结果", dt, out requestId);
            if (err == "")
                Exec("UPDATE ICSSORRFQ SET OASTATUS = N'审批中', OAREQUESTID = @Req WHERE RFQCODE = @Code AND WorkPoint = @WorkPoint", P("@Req", requestId), P("@Code", code), P("@WorkPoint", WorkPoint));
            return err;
        }

        /// <summary>json: {RFQCODE}; 撤回 OA 审批</summary>
        public string CleanAgreeByOA(string json)
        {
            string code = (string)Obj(json)["RFQCODE"];
            DataRow r = "SELECT OAREQUESTID FROM ICSSORRFQ WHERE RFQCODE = @Code AND WorkPoint = @WorkPoint".GetDataRowBySql(P("@Code", code), P("@WorkPoint", WorkPoint));
            if (r == null || r[0].ToString() == "")
                return "询价单" + code + "未推送OA！";
            string err = RevokeOA("RFQ", r[0].ToString());
            if (err == "")
                Exec("UPDATE ICSSORRFQ SET OASTATUS = N'已撤销', OAREQUESTID = NULL WHERE RFQCODE = @Code AND WorkPoint = @WorkPoint", P("@Code", code), P("@WorkPoint", WorkPoint));
            return err;
        }

        public int CloseRFQPrice(string VenCode, string RFQNO, string ReturnRemark)
        {
            return Exec("UPDATE ICSSORRFQVendor SET STATUS = N'关闭', RETURNREMARK = @Remark WHERE RFQCODE = @Code AND VENDORCODE = @Ven AND WorkPoint = @WorkPoint",
                P("@Remark", ReturnRemark), P("@Code", RFQNO), P("@Ven", VenCode), P("@WorkPoint", WorkPoint));
        }

        /// <summary>把供应商的报价退回, 供应商可重新报价</summary>
        public int WatchBJByDJBack(string rfqno, string Vendor, string workpoint)
        {
            return Exec("UPDATE ICSSORRFQVendor SET STATUS = N'退回' WHERE RFQCODE = @Code AND VENDORCODE = @Ven AND WorkPoint = @WorkPoint AND STATUS = N'已报价'",
                Ps(workpoint, P("@Code", rfqno), P("@Ven", Vendor)).ToArray());
        }
        #endregion

        #region 选择供应商
        public object GetSup(string queryJson, ref Pagination pagination)
        {
            var ps = Ps(null);
            string where = "";
            JObject q = Obj(queryJson);
            Filter(ref where, ps, q, "VenCode", "VenCode");
            Filter(ref where, ps, q, "VenName", "VenName");
            return Paging.GetPage("SELECT VenCode, VenName FROM ICSVendor WHERE WorkPoint = @WorkPoint" + where, "VenCode", ps, ref pagination);
        }

        /// <summary>json: [{RFQCODE, VENDORCODE, VENNAME, CURRENCY}]; 已在单上的供应商跳过</summary>
        public void AddSuptoTemp(string json)
        {
            foreach (JObject v in Arr(json))
                AddVendor((string)v["RFQCODE"], v, WorkPoint);
        }

        public object GetSupTable(string rfqno)
        {
            return GetVendor(rfqno, null);
        }

        /// <summary>keyValue: 供应商行 ID 数组; 已报价的不能删除</summary>
        public string DeleteSupTab(string keyValue)
        {
            foreach (string id in Arr(keyValue))
            {
                DataRow r = "SELECT STATUS FROM ICSSORRFQVendor WHERE ID = @ID".GetDataRowBySql(P("@ID", id));
                if (r != null && r[0].ToString() == "已报价")
                    return "已报价的供应商不能删除！";
                Exec("DELETE FROM ICSSORRFQVendor WHERE ID = @ID", P("@ID", id));
            }
            return "";
        }

        public object GetSuprow(string Id)
        {
            return Table("SELECT ID, RFQCODE, VENDORCODE, VENNAME, CURRENCY, VENPERSON, QUOTATIONCODE, STATUS, RETURNREMARK FROM ICSSORRFQVendor WHERE ID = @ID", P("@ID", Id));
        }

        /// <summary>U8 币种(foreigncurrency)</summary>
        public object GetCurrencty()
        {
            string db = SqlHelper.GetItemsDetails("ERP001", WorkPoint);
            return Table("SELECT cexch_code, cexch_name FROM " + db + ".dbo.foreigncurrency ORDER BY cexch_code");
        }
        #endregion
    }
}
