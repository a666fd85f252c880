using AlviZo.Application.SRM;
using AlviZo.Code;
using AlviZo.Data.Extensions;
using Newtonsoft.Json.Linq;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using static AlviZo.Application.SRM.RfqDb;

namespace AlviZo.Application
{
    /// <summary>
    /// 供应商报价: 已发布给本供应商的询价单, 报价行(ICSSORQuotation), 报价附件与 Excel 导入导出.
    /// </summary>
    public class QuotedPriceApp
    {
        private static string VenCode
        {
            get { return OperatorProvider.Provider.GetCurrent().VenCode ?? ""; }
        }

        /// <summary>询价单表头 + 供应商行, 按 RFQ-08 的 16 列顺序</summary>
        private const string HeadSql = @"SELECT r.RFQCODE, r.WorkPoint, v.VENDORCODE AS Vendor, v.VENNAME AS VenName, r.PURTEAM AS INVCODE, r.REMARK AS INVDESC,
            v.QUOTATIONCODE, r.PAYMENTCONDITION, r.DOCUMENTS AS CIQCODE, r.TAXRATE, v.CURRENCY AS VENDORCURRENCYUM, r.ISSHOWPRICE, r.BUYPERSONNEL, r.BUYPERSONCODE,
            r.RFQTYPE AS LNGPARTNO, r.DELIVERYDATE AS COLUMN15, v.STATUS, r.STATUS AS RFQSTATUS
            FROM ICSSORRFQVendor v INNER JOIN ICSSORRFQ r ON r.RFQCODE = v.RFQCODE AND r.WorkPoint = v.WorkPoint WHERE v.WorkPoint = @WorkPoint";

        public object GetGridJson(string queryJson, out Pagination pagination)
        {
            var ps = new List<SqlParameter> { P("@WorkPoint", WorkPoint), P("@Ven", VenCode) };
            string where = "";
            JObject q = Obj(queryJson);
            Filter(ref where, ps, q, "RFQCODE", "r.RFQCODE");
            Filter(ref where, ps, q, "STATUS", "v.STATUS", false);
            return All(HeadSql + " AND r.STATUS <> N'新建' AND (@Ven = '' OR v.VENDORCODE = @Ven)" + where, "r.RFQCODE DESC", ps, out pagination);
        }

        /// <summary>询价明细带该报价单已填的价格</summary>
        private static DataTable Lines(string rfq, string quotation, out Pagination pagination)
        {
            string sql = @"SELECT i.ROWNO, i.ITEMCODE, i.ITEMNAME, i.INVSTD, i.QTY, q.SUBITEMCODE, q.PRICE, q.DELIVERYDAYS, q.REMARK, q.RESULT
                FROM ICSSORRFQItem i LEFT JOIN ICSSORQuotation q ON q.QUOTATIONCODE = @Quo AND q.ITEMCODE = i.ITEMCODE AND q.WorkPoint = i.WorkPoint
                WHERE i.RFQCODE = @Code AND i.WorkPoint = @WorkPoint AND ISNULL(i.STATUS, '') <> N'退回'";
            return All(sql, "i.ROWNO", new List<SqlParameter> { P("@Quo", quotation ?? ""), P("@Code", rfq), P("@WorkPoint", WorkPoint) }, out pagination);
        }

        private static DataRow VendorRow(string rfq, string vendor)
        {
            return (HeadSql + " AND r.RFQCODE = @Code AND (@Ven = '' OR v.VENDORCODE = @Ven)").GetDataRowBySql(P("@WorkPoint", WorkPoint), P("@Code", rfq), P("@Ven", vendor ?? ""));
        }

        public object SelectOffer(string RFQCODE, out Pagination pagination, string WorkPoint)
        {
            DataRow v = VendorRow(RFQCODE, VenCode);
            return Lines(RFQCODE, v == null ? "" : v["QUOTATIONCODE"].ToString(), out pagination);
        }

        public object SelectOfferByYL(string RFQCODE, out Pagination pagination, string WorkPoint)
        {
            return SelectOffer(RFQCODE, out pagination, WorkPoint);
        }

        public object SecondSelectOffer(string RFQCODE, string QUOTATIONCODE, out Pagination pagination)
        {
            return Lines(RFQCODE, QUOTATIONCODE, out pagination);
        }

        public object SecondSelectOfferByYL(string RFQCODE, string QUOTATIONCODE, out Pagination pagination)
        {
            return Lines(RFQCODE, QUOTATIONCODE, out pagination);
        }

        public DataTable GetTxtInfo(string RFQCODE)
        {
            return Table(HeadSql + " AND r.RFQCODE = @Code AND (@Ven = '' OR v.VENDORCODE = @Ven)", P("@WorkPoint", WorkPoint), P("@Code", RFQCODE), P("@Ven", VenCode));
        }

        public object SecondGetTxtInfo(string RFQCODE, string QUOTATIONCODE)
        {
            return Table(HeadSql + " AND r.RFQCODE = @Code AND v.QUOTATIONCODE = @Quo", P("@WorkPoint", WorkPoint), P("@Code", RFQCODE), P("@Quo", QUOTATIONCODE));
        }

        /// <summary>本供应商在该询价单上的报价单号, 没有时新编一个</summary>
        public string GetQuotationNo(string RFQCODE, string WorkPoint)
        {
            DataRow v = VendorRow(RFQCODE, VenCode);
            if (v == null) return "";
            if (v["QUOTATIONCODE"].ToString() != "") return v["QUOTATIONCODE"].ToString();
            string code = NextCode("QT", "ICSSORRFQVendor", "QUOTATIONCODE");
            Exec("UPDATE ICSSORRFQVendor SET QUOTATIONCODE = @Quo WHERE RFQCODE = @Code AND VENDORCODE = @Ven AND WorkPoint = @WorkPoint",
                P("@Quo", code), P("@Code", RFQCODE), P("@Ven", v["Vendor"]), P("@WorkPoint", RfqDb.WorkPoint));
            return code;
        }

        public DataTable GetVendor(string RFQCODE)
        {
            return new RFQManagerApp().GetVendor(RFQCODE, null);
        }

        public DataTable GetcVenName(string VenCode, string RFQCODE)
        {
            return Table("SELECT F_Account, F_RealName FROM sys_SRM_User WHERE F_VenCode = @Ven", P("@Ven", VenCode));
        }

        /// <summary>keyValue: {RFQCODE, VENDORCODE(内部用户代报时), Lines: [{ITEMCODE, SUBITEMCODE, PRICE, DELIVERYDAYS, REMARK}]}</summary>
        public string SaveQuotation(string keyValue)
        {
            JObject o = Obj(keyValue);
            string rfq = (string)o["RFQCODE"], vendor = VenCode != "" ? VenCode : (string)o["VENDORCODE"];
            DataRow v = VendorRow(rfq, vendor);
            if (v == null || string.IsNullOrEmpty(vendor))
                return "您不是询价单" + rfq + "的供应商！";
            if (v["RFQSTATUS"].ToString() != "发布")
                return "询价单" + rfq + "未发布或已关闭，不能报价！";
            if (v["STATUS"].ToString() == "关闭")
                return "报价已关闭！";
            JArray lines = (JArray)o["Lines"] ?? new JArray();
            if (lines.Count == 0)
                return "没有报价明细！";
            foreach (JObject l in lines)
            {
                decimal price;
                if (!decimal.TryParse((string)l["PRICE"], out price) || price <= 0)
                    return "物料" + l["ITEMCODE"] + "的单价必须大于0！";
            }
            string quo = GetQuotationNo(rfq, null);
            if (quo == "")
            {
                quo = NextCode("QT", "ICSSORRFQVendor", "QUOTATIONCODE");
                Exec("UPDATE ICSSORRFQVendor SET QUOTATIONCODE = @Quo WHERE RFQCODE = @Code AND VENDORCODE = @Ven AND WorkPoint = @WorkPoint",
                    P("@Quo", quo), P("@Code", rfq), P("@Ven", vendor), P("@WorkPoint", WorkPoint));
            }
            Exec("DELETE FROM ICSSORQuotation WHERE QUOTATIONCODE = @Quo AND WorkPoint = @WorkPoint", P("@Quo", quo), P("@WorkPoint", WorkPoint));
            foreach (JObject l in lines)
                Insert("ICSSORQuotation", new Dictionary<string, object> {
                    { "ID", Guid.NewGuid().ToString() }, { "QUOTATIONCODE", quo }, { "RFQCODE", rfq }, { "VENDORCODE", vendor }, { "ITEMCODE", Val(l["ITEMCODE"]) },
                    { "SUBITEMCODE", Val(l["SUBITEMCODE"]) }, { "PRICE", decimal.Parse((string)l["PRICE"]) }, { "DELIVERYDAYS", Val(l["DELIVERYDAYS"]) },
                    { "REMARK", Val(l["REMARK"]) }, { "MTIME", DateTime.Now }, { "WorkPoint", WorkPoint } });
            Exec("UPDATE ICSSORRFQVendor SET STATUS = N'已报价' WHERE RFQCODE = @Code AND VENDORCODE = @Ven AND WorkPoint = @WorkPoint",
                P("@Code", rfq), P("@Ven", vendor), P("@WorkPoint", WorkPoint));
            return "";
        }

        public string SaveQuotationByYL(string keyValue)
        {
            return SaveQuotation(keyValue);
        }

        /// <summary>报价附件: ~/File/VendorFile/{上传人}/{报价单号}/</summary>
        public DataTable GetVenDorFileTB(string QUOTATIONCODE)
        {
            return Files("~/File/VendorFile/", QUOTATIONCODE);
        }

        /// <summary>报价单所属询价单的附件</summary>
        public DataTable GetSORRVenDorFile(string QUOTATIONCODE)
        {
            DataRow r = "SELECT RFQCODE FROM ICSSORRFQVendor WHERE QUOTATIONCODE = @Quo".GetDataRowBySql(P("@Quo", QUOTATIONCODE));
            return r == null ? Files("~/File/SORRFQFile/-/") : Files("~/File/SORRFQFile/" + r[0] + "/");
        }

        /// <summary>询价单下各供应商报价的附件</summary>
        public DataTable GetVenDorFileSSOR(string rfqno)
        {
            DataTable dt = Files("~/File/SORRFQFile/-/");
            foreach (DataRow r in Table("SELECT QUOTATIONCODE FROM ICSSORRFQVendor WHERE RFQCODE = @Code AND QUOTATIONCODE IS NOT NULL", P("@Code", rfqno)).Rows)
                dt.Merge(GetVenDorFileTB(r[0].ToString()));
            return dt;
        }

        /// <summary>报价模板: 询价明细, 价格列留空</summary>
        public DataTable GetPOListExport(string RFQCODE, string WorkPoint)
        {
            Pagination p;
            DataTable dt = Lines(RFQCODE, "", out p);
            dt.Columns.Remove("RESULT");
            return dt;
        }

        /// <summary>Excel 第一张表, 首行为列名</summary>
        public DataTable GetICSImport(string excelPath)
        {
            var dt = new DataTable();
            using (var fs = File.OpenRead(excelPath))
            {
                ISheet sheet = WorkbookFactory.Create(fs).GetSheetAt(0);
                IRow head = sheet.GetRow(0);
                foreach (ICell c in head.Cells)
                    dt.Columns.Add(c.ToString());
                for (int i = 1; i <= sheet.LastRowNum; i++)
                {
                    IRow row = sheet.GetRow(i);
                    if (row == null) continue;
                    dt.Rows.Add(Enumerable.Range(0, dt.Columns.Count).Select(c => (object)(row.GetCell(c) == null ? "" : row.GetCell(c).ToString())).ToArray());
                }
            }
            return dt;
        }
    }
}
