using AlviZo.Code;
using AlviZo.Data.Extensions;
using AlviZo.Domain._03_Entity.SRM;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using static AlviZo.Application.SRM.RfqDb;

namespace AlviZo.Application.SRM
{
    /// <summary>
    /// 按料号询价(RFQTYPE = PN): 创建、分配采购员与供应商人员、退回物料、Excel 导入; 技术要求单(ICSSORRFQRequestFrom);
    /// 报价与审价沿用询价单和供应商报价的做法.
    /// </summary>
    public class PriceInquiryApp
    {
        private readonly RFQManagerApp rfq = new RFQManagerApp();
        private readonly QuotedPriceApp quote = new QuotedPriceApp();

        private static List<SqlParameter> Ps(params SqlParameter[] more)
        {
            var ps = new List<SqlParameter> { P("@WorkPoint", WorkPoint) };
            ps.AddRange(more);
            return ps;
        }

        #region 询价单与明细
        public object GetGridJson(string JSON, ref Pagination pagination)
        {
            JObject q = Obj(JSON);
            q["RFQTYPE"] = "PN";
            return rfq.GetGridJson(q.ToString(), ref pagination);
        }

        /// <summary>按料号询价的明细(分配采购员用)</summary>
        public object GetGridJsonByPN(string queryJson, ref Pagination pagination)
        {
            var ps = Ps();
            string where = "";
            JObject q = Obj(queryJson);
            Filter(ref where, ps, q, "RFQCODE", "i.RFQCODE");
            Filter(ref where, ps, q, "ITEMCODE", "i.ITEMCODE");
            Filter(ref where, ps, q, "PURCHASER", "i.PURCHASER");
            return Paging.GetPage(@"SELECT i.ID, i.RFQCODE, i.ROWNO, i.ITEMCODE, i.ITEMNAME, i.QTY, i.PURCHASER, i.STATUS, r.STATUS AS RFQSTATUS FROM ICSSORRFQItem i INNER JOIN ICSSORRFQ r ON r.RFQCODE = i.RFQCODE AND r.WorkPoint = i.WorkPoint
                WHERE r.RFQTYPE = N'PN' AND i.WorkPoint = @WorkPoint" + where, "RFQCODE DESC, ROWNO", ps, ref pagination);
        }

        public object GetGridPriceByPN(string queryJson, ref Pagination pagination)
        {
            var ps = Ps();
            string where = "";
            JObject q = Obj(queryJson);
            Filter(ref where, ps, q, "RFQCODE", "q.RFQCODE");
            Filter(ref where, ps, q, "ITEMCODE", "q.ITEMCODE");
            Filter(ref where, ps, q, "VENDORCODE", "q.VENDORCODE");
            return Paging.GetPage(RFQManagerApp.QuoteSql + " AND q.RFQCODE IN (SELECT RFQCODE FROM ICSSORRFQ WHERE RFQTYPE = N'PN')" + where, "RFQCODE DESC", ps, ref pagination);
        }

        public object GetGridMaterialByPN(ref Pagination pagination, string ITEMCODE, string VenCode, string FPRFQCODE)
        {
            Pagination p;
            object data = new ComparisonApp().GetGridMaterial(out p, ITEMCODE, VenCode, FPRFQCODE);
            pagination = p;
            return data;
        }

        private static DataTable Items(string rfqno, string extra)
        {
            return Table("SELECT " + ItemCols + " FROM ICSSORRFQItem WHERE RFQCODE = @Code AND WorkPoint = @WorkPoint" + extra + " ORDER BY ROWNO", Ps(P("@Code", rfqno)).ToArray());
        }

        public object GetInvTabByPN(string rfqno)
        {
            return Items(rfqno, " AND ISNULL(STATUS, '') <> N'退回'");
        }

        public object GetInvTabByPNForVendor(string rfqno)
        {
            Pagination p;
            return quote.SelectOffer(rfqno, out p, null);
        }

        public object GetInvTable(string rfqno)
        {
            return Items(rfqno, "");
        }

        /// <summary>可加入询价单的物料(不含已在 sfqcode 上的)</summary>
        public object GetPriceInquiryItem(string invcode, ref Pagination pagination, string workpoint, string InvName, string sfqcode)
        {
            var ps = Ps(P("@Code", sfqcode ?? ""));
            string where = "";
            var q = new JObject { { "InvCode", invcode }, { "InvName", InvName } };
            Filter(ref where, ps, q, "InvCode", "a.InvCode");
            Filter(ref where, ps, q, "InvName", "a.InvName");
            return Paging.GetPage(@"SELECT a.InvCode AS ITEMCODE, a.InvName AS ITEMNAME, a.InvStd AS INVSTD, a.InvType FROM ICSINVENTORY a WHERE a.WorkPoint = @WorkPoint
                AND NOT EXISTS (SELECT 1 FROM ICSSORRFQItem i WHERE i.RFQCODE = @Code AND i.ITEMCODE = a.InvCode AND i.WorkPoint = a.WorkPoint)" + where, "ITEMCODE", ps, ref pagination);
        }
        #endregion

        #region 创建与分配
        public void AddRFQByPN(ICSSORRFQ details)
        {
            RFQManagerApp.AddRfq(details, "PN");
        }

        /// <summary>分配采购员: Items 为 [{ID, PURCHASER}]</summary>
        public void AddRFQByPNPurchasing(ICSSORRFQ details)
        {
            JArray items = Arr(details.Items);
            if (items.Count == 0)
                throw new Exception("请选择要分配的物料！");
            foreach (JObject it in items)
            {
                if (string.IsNullOrEmpty((string)it["PURCHASER"]))
                    throw new Exception("请选择采购员！");
                Exec("UPDATE ICSSORRFQItem SET PURCHASER = @Buyer WHERE ID = @ID AND WorkPoint = @WorkPoint", P("@Buyer", (string)it["PURCHASER"]), P("@ID", (string)it["ID"]), P("@WorkPoint", WorkPoint));
            }
        }

        /// <summary>分配供应商及其人员: RFQCODE + Vendors 为 [{VENDORCODE, VENNAME, VENPERSON}]</summary>
        public void AddRFQByPNVendorsing(ICSSORRFQ details)
        {
            JArray vendors = Arr(details.Vendors);
            if (vendors.Count == 0)
                throw new Exception("请选择供应商！");
            if (rfq.GetRFQ(details.RFQCODE) is DataTable dt && dt.Rows.Count == 0)
                throw new Exception("询价单" + details.RFQCODE + "不存在！");
            foreach (JObject v in vendors)
            {
                RFQManagerApp.AddVendor(details.RFQCODE, v, WorkPoint);
                Exec("UPDATE ICSSORRFQVendor SET VENPERSON = @Person WHERE RFQCODE = @Code AND VENDORCODE = @Ven AND WorkPoint = @WorkPoint",
                    P("@Person", Val(v["VENPERSON"])), P("@Code", details.RFQCODE), P("@Ven", (string)v["VENDORCODE"]), P("@WorkPoint", WorkPoint));
            }
        }

        public object GetSelectBuiess(string WorkPoint)
        {
            return Table("SELECT F_Account, F_RealName FROM sys_SRM_User WHERE F_VenCode IS NULL AND F_Location = @WorkPoint ORDER BY F_Account", Ps().ToArray());
        }

        public object GetSelectVendor(string WorkPoint)
        {
            return Table("SELECT VenCode, VenName FROM ICSVendor WHERE WorkPoint = @WorkPoint ORDER BY VenCode", Ps().ToArray());
        }

        /// <summary>供应商的用户账号, 逗号分隔</summary>
        public string GetPurchasing(string VenCode)
        {
            return string.Join(",", quote.GetcVenName(VenCode, null).Rows.Cast<DataRow>().Select(r => r[0].ToString()));
        }

        /// <summary>keyValue: 明细 ID 数组, 退回询价物料</summary>
        public string InvCodeBack(string keyValue, string RFQNO)
        {
            int n = 0;
            foreach (string id in Arr(keyValue))
                n += Exec("UPDATE ICSSORRFQItem SET STATUS = N'退回' WHERE ID = @ID AND RFQCODE = @Code AND WorkPoint = @WorkPoint AND ISNULL(STATUS, '') <> N'退回'",
                    P("@ID", id), P("@Code", RFQNO), P("@WorkPoint", WorkPoint));
            return n > 0 ? "" : "没有可退回的物料！";
        }

        /// <summary>Excel(列 ITEMCODE, QTY) 导入询价物料; 返回 {state, message, rows}</summary>
        public object SetData_PR(string filePath, string ID, string BidCode, string WorkPoint)
        {
            DataTable dt = quote.GetICSImport(filePath);
            File.Delete(filePath);
            if (!dt.Columns.Contains("ITEMCODE") || !dt.Columns.Contains("QTY"))
                return new { state = "error", message = "Excel 须有 ITEMCODE 与 QTY 列！" };
            var rows = new List<object>();
            foreach (DataRow r in dt.Rows)
            {
                DataRow inv = "SELECT InvName, InvStd FROM ICSINVENTORY WHERE InvCode = @Code AND WorkPoint = @WorkPoint".GetDataRowBySql(Ps(P("@Code", r["ITEMCODE"])).ToArray());
                if (inv == null)
                    return new { state = "error", message = "物料" + r["ITEMCODE"] + "不存在！" };
                rows.Add(new { ITEMCODE = r["ITEMCODE"], ITEMNAME = inv[0], INVSTD = inv[1], QTY = r["QTY"] });
            }
            return new { state = "success", message = "导入成功！", rows };
        }
        #endregion

        #region 技术要求单
        public object GetGridJsonICSSORRFQRequestFrom(string JSON, ref Pagination pagination)
        {
            var ps = Ps();
            string where = "";
            JObject q = Obj(JSON);
            Filter(ref where, ps, q, "RFQCODE", "RFQCODE");
            Filter(ref where, ps, q, "STATUS", "STATUS", false);
            return Paging.GetPage("SELECT RFQCODE, STATUS, MUSER, MAX(MTIME) AS MTIME, COUNT(*) AS LINES FROM ICSSORRFQRequestFrom WHERE WorkPoint = @WorkPoint" + where
                + " GROUP BY RFQCODE, STATUS, MUSER", "RFQCODE DESC", ps, ref pagination);
        }

        public object GetSubGridJsonICSSORRFQRequestFrom(string RFQCODE, ref Pagination pagination, string WorkPoint)
        {
            return Paging.GetPage("SELECT " + FormCols + " FROM ICSSORRFQRequestFrom WHERE RFQCODE = @Code AND WorkPoint = @WorkPoint", "ITEMCODE", Ps(P("@Code", RFQCODE)), ref pagination);
        }

        public object GetInvTabICSSORRFQRequestFrom(string rfqno)
        {
            return Table("SELECT " + FormCols + " FROM ICSSORRFQRequestFrom WHERE RFQCODE = @Code AND WorkPoint = @WorkPoint ORDER BY ITEMCODE", Ps(P("@Code", rfqno)).ToArray());
        }

        public object GetICSSORRFQRequestFromrow(string rfqcode)
        {
            return Table("SELECT RFQCODE, STATUS, MUSER, MAX(MTIME) AS MTIME FROM ICSSORRFQRequestFrom WHERE RFQCODE = @Code AND WorkPoint = @WorkPoint GROUP BY RFQCODE, STATUS, MUSER",
                Ps(P("@Code", rfqcode)).ToArray());
        }

        public object GetICSSORRFQRequestFromVenDorFile(string rfqcode)
        {
            return rfq.GetSORRVenDorFile(rfqcode);
        }

        public string GetSercodeICSSORRFQRequestFrom(string workpoint)
        {
            return NextCode("JS", "ICSSORRFQRequestFrom", "RFQCODE");
        }

        private static string FormStatus(string code)
        {
            DataRow r = "SELECT MAX(STATUS) FROM ICSSORRFQRequestFrom WHERE RFQCODE = @Code AND WorkPoint = @WorkPoint".GetDataRowBySql(Ps(P("@Code", code)).ToArray());
            return r[0].ToString();
        }

        /// <summary>新增技术要求单或追加明细: Items 为 [{ITEMCODE, ITEMNAME, QTY, REQUIREMENT}]</summary>
        public void AddICSSORRFQRequestFromByPN(ICSSORRFQ details)
        {
            JArray items = Arr(details.Items);
            if (items.Count == 0)
                throw new Exception("请选择物料！");
            string code = string.IsNullOrEmpty(details.RFQCODE) ? GetSercodeICSSORRFQRequestFrom(null) : details.RFQCODE;
            if (FormStatus(code) == "已发布")
                throw new Exception("技术要求单" + code + "已发布，不能修改！");
            foreach (JObject it in items)
                if (string.IsNullOrEmpty((string)it["REQUIREMENT"]))
                    throw new Exception("物料" + it["ITEMCODE"] + "的技术要求不能为空！");
            foreach (JObject it in items)
                Insert("ICSSORRFQRequestFrom", new Dictionary<string, object> {
                    { "ID", Guid.NewGuid().ToString() }, { "RFQCODE", code }, { "ITEMCODE", Val(it["ITEMCODE"]) }, { "ITEMNAME", Val(it["ITEMNAME"]) }, { "QTY", Val(it["QTY"]) },
                    { "REQUIREMENT", (string)it["REQUIREMENT"] }, { "STATUS", "新建" }, { "MUSER", OperatorProvider.Provider.GetCurrent().UserCode }, { "MTIME", DateTime.Now },
                    { "WorkPoint", WorkPoint } });
        }

        public string DeleteInvRowICSSORRFQRequestFrom(string keyValue)
        {
            foreach (string id in Arr(keyValue))
                if (Exec("DELETE FROM ICSSORRFQRequestFrom WHERE ID = @ID AND WorkPoint = @WorkPoint AND STATUS = N'新建'", P("@ID", id), P("@WorkPoint", WorkPoint)) == 0)
                    return "明细不存在或已发布，不能删除！";
            return "";
        }

        private static string FormAction(string json, string action)
        {
            foreach (string code in Arr(json))
            {
                if (FormStatus(code) != "新建")
                    return Reply("技术要求单" + code + "不存在或已发布，不能" + action + "！", null);
                if (action == "删除")
                    Exec("DELETE FROM ICSSORRFQRequestFrom WHERE RFQCODE = @Code AND WorkPoint = @WorkPoint", Ps(P("@Code", code)).ToArray());
                else
                    Exec("UPDATE ICSSORRFQRequestFrom SET STATUS = N'已发布' WHERE RFQCODE = @Code AND WorkPoint = @WorkPoint", Ps(P("@Code", code)).ToArray());
            }
            return Reply(null, action + "成功！");
        }

        public string DELETEICSSORRFQRequestFrom(string json)
        {
            return FormAction(json, "删除");
        }

        public string JSPublish(string json)
        {
            return FormAction(json, "发布");
        }
        #endregion

        #region 报价与审价
        /// <summary>RFQ-13 表头的 16 列</summary>
        public DataTable GetTxtInfoByPN(string RFQCODE)
        {
            return Table(@"SELECT r.RFQCODE, r.BUYPERSONCODE AS KINDCODE, r.BUYPERSONNEL AS KINDNAME, w.WorkPointName AS COMPANY, r.WorkPoint, r.DEPTCODE, r.DEPTNAME,
                r.MUSER AS EMPCODE, r.MUSERName AS EMPNAME, r.DELIVERYDATE, r.CHANCODE, r.CHANNAME, r.PT1CODE, r.CUSTOMERCODE, r.CUSTOMERNAME, r.DOCUMENTS
                FROM ICSSORRFQ r LEFT JOIN Sys_WorkPoint w ON w.WorkPointCode = r.WorkPoint WHERE r.RFQCODE = @Code AND r.WorkPoint = @WorkPoint", Ps(P("@Code", RFQCODE)).ToArray());
        }

        public object SelectOfferByPN(string RFQCODE, ref Pagination pagination, string WorkPoint)
        {
            Pagination p;
            object data = quote.SelectOffer(RFQCODE, out p, WorkPoint);
            pagination = p;
            return data;
        }

        public object SecondGetTxtInfoByPN(string RFQCODE, string QUOTATIONCODE)
        {
            return quote.SecondGetTxtInfo(RFQCODE, QUOTATIONCODE);
        }

        public object SecondSelectOfferByPN(string RFQCODE, string QUOTATIONCODE, ref Pagination pagination)
        {
            Pagination p;
            object data = quote.SecondSelectOffer(RFQCODE, QUOTATIONCODE, out p);
            pagination = p;
            return data;
        }

        public string SaveQuotationByPN(string keyValue)
        {
            return quote.SaveQuotation(keyValue);
        }

        public object GetVenDorFileSSORByPN(string FPRFQCODE)
        {
            return quote.GetVenDorFileSSOR(FPRFQCODE);
        }

        public object SORRFQCourseHistoryInfoCahrsByPN(string FPRFQCODE, string workpoint, string ITEMCODE)
        {
            return rfq.SORRFQCourseHistoryInfoCahrs(FPRFQCODE, workpoint, ITEMCODE);
        }

        /// <summary>json: 报价行 ID 数组, 同意价格</summary>
        public string AgreeByPN(string json)
        {
            return rfq.AgreeCS(json);
        }
        #endregion
    }
}
