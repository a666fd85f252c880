using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace AlviZo.Tests
{
    /// <summary>RFQ-01 to RFQ-15: RFQs, quotations, comparison sheets and prices.</summary>
    public class RfqTests
    {
        private static Dictionary<string, string> D(params string[] kv)
        {
            var d = new Dictionary<string, string>();
            for (int i = 0; i < kv.Length; i += 2) d[kv[i]] = kv[i + 1];
            return d;
        }

        private static string Item()
        {
            string code = Site.Unique("I");
            Site.Sql("INSERT INTO ICSINVENTORY (ID, InvCode, InvName, InvStd, InvType, YiCode, WorkPoint) VALUES (@c, @c, @n, 'M8', N'原材料', 'Y1', '1001')",
                new SqlParameter("@c", code), new SqlParameter("@n", "螺栓" + code));
            return code;
        }

        /// <summary>A vendor and its user (account = code, password pw123).</summary>
        private static string Vendor()
        {
            string code = Site.Unique("V");
            Site.Sql("INSERT INTO ICSVendor (ID, VenCode, VenName, WorkPoint) VALUES (@c, @c, @n, '1001')", new SqlParameter("@c", code), new SqlParameter("@n", "供应商" + code));
            string hash = string.Concat(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("k1pw123")).Select(b => b.ToString("x2")));
            Site.Sql("INSERT INTO sys_SRM_User (F_Id, F_Account, F_RealName, F_Location, F_VenCode, F_UserPassword, F_UserSecretkey, F_EnabledMark) VALUES (@c, @c, @c, '1001', @c, @h, 'k1', 1)",
                new SqlParameter("@c", code), new SqlParameter("@h", hash));
            return code;
        }

        private static JObject Create(Site admin, string code, params string[] items)
        {
            admin.Page("/SRM/RFQAdd/Index");
            var lines = new JArray(items.Select(i => new JObject { { "ITEMCODE", i }, { "ITEMNAME", "螺栓" + i }, { "QTY", "100" } }));
            return admin.Post("/SRM/RFQAdd/AddRFQ", D("RFQCODE", code, "CURRENCY", "RMB", "TAXRATE", "13", "PAYMENTCONDITION", "月结30天", "Items", lines.ToString()));
        }

        /// <summary>A published RFQ for the items, sent to the vendors.</summary>
        private static string Published(Site admin, string[] items, params string[] vendors)
        {
            string code = Site.Unique("RFQ");
            Create(admin, code, items);
            admin.Page("/SRM/SupplierAdd/Index");
            admin.GetText("/SRM/SupplierAdd/AddSuptoTemp", D("json", new JArray(vendors.Select(v => new JObject { { "RFQCODE", code }, { "VENDORCODE", v }, { "VENNAME", "供应商" + v } })).ToString()));
            Assert.Equal("success", (string)admin.Post("/SRM/SORRFQ/Publish", D("json", new JArray(code).ToString()))["state"]);
            return code;
        }

        private static JObject Quote(string vendor, string rfq, params string[] itemPrices)
        {
            var site = Site.LogIn(vendor, vendor == "V001" ? "vendor123" : "pw123");
            site.Page("/SRM/QuotedPrice/QuotedPriceDetails");
            var lines = new JArray();
            for (int i = 0; i < itemPrices.Length; i += 2)
                lines.Add(new JObject { { "ITEMCODE", itemPrices[i] }, { "PRICE", itemPrices[i + 1] }, { "DELIVERYDAYS", "7" }, { "REMARK", "" } });
            return site.Post("/SRM/QuotedPrice/SaveQuotation", D("keyValue", new JObject { { "RFQCODE", rfq }, { "Lines", lines } }.ToString()));
        }

        /// <summary>Two vendors quote; the buyer agrees to the cheaper line of each item and makes the comparison sheet.</summary>
        private static string Compared(Site admin, out string rfq, out string v1, out string item)
        {
            item = Item();
            string item2 = Item();
            v1 = Vendor();
            string v2 = Vendor();
            rfq = Published(admin, new[] { item, item2 }, v1, v2);
            Quote(v1, rfq, item, "9.5", item2, "3");
            Quote(v2, rfq, item, "11", item2, "2.8");
            var quotes = (JArray)admin.Get("/SRM/RFQMes/GetListSORRFQ", D("rfqno", rfq, "workpoint", "1001"))["rows"];
            string v = v1, it = item;
            var win = quotes.Where(q => (string)q["VENDORCODE"] == v && (string)q["ITEMCODE"] == it).Select(q => (string)q["ID"]).ToList();
            admin.Page("/SRM/RFQMes/WatchBJ");
            Assert.Equal("success", (string)admin.Post("/SRM/RFQMes/Agree", D("json", new JArray(win).ToString()))["state"]);
            string msg = (string)admin.Post("/SRM/RFQMes/CreateBJ", D("json", new JObject { { "RFQCODE", rfq } }.ToString()))["message"];
            return msg.Substring(3, msg.IndexOf("已生成") - 3);
        }

        [Fact]
        public void Rfq01_BuyerCreatesRfqFromPurchaseOrderLines()
        {
            var admin = Site.LogIn();
            string po = Site.Unique("PO"), i1 = Item(), i2 = Item(), org = Site.Unique("ORG");
            foreach (var (seq, inv) in new[] { ("1", i1), ("2", i2) })
                Site.Sql("INSERT INTO ICSPurchaseOrder (ID, POCode, Sequence, VenCode, InvCode, Quantity, UnitPrice, WorkPoint) VALUES (@id, @po, @s, 'V001', @inv, 50, 2.5, '1001')",
                    new SqlParameter("@id", Guid.NewGuid().ToString()), new SqlParameter("@po", po), new SqlParameter("@s", seq), new SqlParameter("@inv", inv));
            Site.Sql("INSERT INTO ICSPurOrganize (Code, Name, ParentCode, WorkPoint) VALUES (@o, N'采购一部', NULL, '1001'), (@t, N'五金组', @o, '1001')",
                new SqlParameter("@o", org), new SqlParameter("@t", org + "T"));
            admin.Page("/SRM/RFQAdd/ICSSORRFQByPO");
            Assert.Contains(org, admin.GetText("/SRM/RFQAdd/GetPUROrganize", D("workpoint", "1001")));
            Assert.Contains(org + "T", admin.GetText("/SRM/RFQAdd/GetPurTeam", D("code", org)));
            Assert.StartsWith("RFQ" + DateTime.Now.ToString("yyyyMMdd"), admin.GetText("/SRM/RFQAdd/GetSercode", D("workpoint", "1001")));
            var rows = (JArray)admin.Get("/SRM/RFQAdd/GetItemDocByPO", D("queryJson", new JObject { { "POCode", po } }.ToString(), "WorkPoint", "'1001'"))["rows"];
            Assert.Equal(new[] { i1, i2 }, rows.Select(r => (string)r["ITEMCODE"]));
            Assert.Contains(i1, (string)admin.Get("/SRM/RFQAdd/GetBidItemCode", D("WorkPoint", "1001", "Vendor", "V001"))["DV"]);
            string code = Site.Unique("RFQ");
            var saved = admin.Post("/SRM/RFQAdd/AddRFQ", D("RFQCODE", code, "RFQTYPE", "PO", "PURORGANIZE", org, "Items", rows.ToString()));
            Assert.Equal("询报价创建成功！", (string)saved["message"]);
            var lines = admin.Get("/SRM/SORRFQ/GetSubGridJson", D("RFQCODE", code, "WorkPoint", "1001"));
            Assert.Equal(2, (int)lines["records"]);
            Assert.Equal(po, (string)lines["rows"][0]["SOURCECODE"]);
            Assert.Equal("error", (string)Create(admin, code, i1)["state"]);
            Assert.Equal("请选择询价物料！", (string)Create(admin, Site.Unique("RFQ"))["message"]);
        }

        [Fact]
        public void Rfq02_AttachmentsAreUploadedAndListed()
        {
            var admin = Site.LogIn();
            string code = Site.Unique("RFQ");
            admin.Page("/SRM/RFQAdd/ICSBicDoc_AddFCS");
            Assert.Contains("上传成功", admin.PostFile("/SRM/RFQAdd/UpLoadFileImport", D("RFQNO", code), "drawing.txt", Encoding.UTF8.GetBytes("drawing")));
            var files = admin.Get("/SRM/RFQAdd/GetSORRVenDorFile", D("rfqcode", code))["fileNameList"];
            Assert.Equal("drawing.txt", (string)files.Single()["FileName"]);
            Assert.Contains("文件路径无效", admin.PostFile("/SRM/RFQAdd/UpLoadFileImport", D("RFQNO", "../../x"), "a.txt", new byte[] { 1 }));
            Assert.Contains("不允许上传该类型的文件！", admin.PostFile("/SRM/RFQAdd/UpLoadFileImport", D("RFQNO", code), "drawing.aspx", new byte[] { 1 }));
        }

        [Fact]
        public void Rfq03_SuppliersAreChosenListedAndRemoved()
        {
            var admin = Site.LogIn();
            string v1 = Vendor(), v2 = Vendor(), code = Site.Unique("RFQ");
            Create(admin, code, Item());
            admin.Page("/SRM/SupplierAdd/Index");
            var found = admin.Get("/SRM/SupplierAdd/GetSupplier", D("queryJson", new JObject { { "VenCode", v1 } }.ToString(), "rows", "10", "page", "1"));
            Assert.Equal(v1, (string)found["rows"].Single()["VenCode"]);
            var list = new JArray(new[] { v1, v2 }.Select(v => new JObject { { "RFQCODE", code }, { "VENDORCODE", v }, { "CURRENCY", "USD" } }));
            admin.GetText("/SRM/SupplierAdd/AddSuptoTemp", D("json", list.ToString()));
            var sups = (JArray)admin.Get("/SRM/SupplierAdd/GetSupTable", D("rfqno", code))["rows"];
            Assert.Equal(new[] { v1, v2 }.OrderBy(v => v), sups.Select(s => (string)s["VENDORCODE"]));
            string id = (string)sups[0]["ID"];
            Assert.Equal("USD", (string)JArray.Parse(admin.GetText("/SRM/SupplierAdd/GetSupRow", D("Id", id)))[0]["CURRENCY"]);
            admin.GetText("/SRM/SupplierAdd/Delete", D("keyValue", new JArray((string)sups[1]["ID"]).ToString())); // a link deletes nothing
            Assert.Equal("删除成功！", (string)admin.Post("/SRM/SupplierAdd/Delete", D("keyValue", new JArray(id).ToString()))["message"]);
            Assert.Single((JArray)admin.Get("/SRM/SupplierAdd/GetSupTable", D("rfqno", code))["rows"]);
            Site.Sql("DELETE FROM UFDATA_001.dbo.foreigncurrency WHERE cexch_code = 'USD'; INSERT INTO UFDATA_001.dbo.foreigncurrency (cexch_code, cexch_name) VALUES ('USD', N'美元')");
            Assert.Contains("美元", admin.GetText("/SRM/SupplierAdd/GetCurrency"));
        }

        [Fact]
        public void Rfq04_RfqIsPublishedOnlyWithSuppliersThenClosedNotDeleted()
        {
            var admin = Site.LogIn();
            string code = Site.Unique("RFQ");
            Create(admin, code, Item(), Item());
            admin.Page("/SRM/SORRFQ/Index");
            var json = new JArray(code).ToString();
            Assert.Contains("没有选择供应商", (string)admin.Post("/SRM/SORRFQ/Publish", D("json", json))["message"]);
            admin.GetText("/SRM/SupplierAdd/AddSuptoTemp", D("json", new JArray(new JObject { { "RFQCODE", code }, { "VENDORCODE", "V001" } }).ToString()));
            Assert.Equal("发布成功！", (string)admin.Post("/SRM/SORRFQ/Publish", D("json", json))["message"]);
            admin.GetText("/SRM/SORRFQ/Close", D("json", json)); // a link closes nothing
            var grid = admin.Get("/SRM/SORRFQ/GetGridJson", D("JSON", new JObject { { "RFQCODE", code } }.ToString(), "rows", "10", "page", "1"));
            Assert.Equal("发布", (string)grid["rows"].Single()["STATUS"]);
            Assert.Equal("V001", (string)JArray.Parse(admin.GetText("/SRM/SORRFQ/SelectSORRFQColumnName", D("rfqcode", code, "workpoint", "1001")))[0]["VENDORCODE"]);
            Assert.Equal("admin", (string)JArray.Parse(admin.GetText("/SRM/SORRFQ/GettPerson", D("rfqno", code, "workpoint", "1001")))[0]["MUSER"]);
            Assert.Contains("不能删除", (string)admin.Post("/SRM/SORRFQ/DELETE", D("json", json))["message"]);
            Assert.Equal("关闭成功！", (string)admin.Post("/SRM/SORRFQ/Close", D("json", json))["message"]);
        }

        [Fact]
        public void Rfq05_ProgressHistoryChartAndExport()
        {
            var admin = Site.LogIn();
            string item = Item(), v1 = Vendor(), v2 = Vendor();
            string rfq = Published(admin, new[] { item }, v1, v2);
            Quote(v1, rfq, item, "8");
            admin.Page("/SRM/SORRFQ/RFQProcessSearch");
            var sum = admin.Get("/SRM/SORRFQ/GetListSORRFQGridJsonTOZSUM", D("rfqcode", rfq, "workpoint", "1001", "rows", "10", "page", "1"))["rows"].Single();
            Assert.Equal(2, (int)sum["VENDORCOUNT"]);
            Assert.Equal(1, (int)sum["QUOTECOUNT"]);
            Assert.Equal(8m, (decimal)sum["MINPRICE"]);
            Quote(v2, rfq, item, "7.5");
            var course = admin.Get("/SRM/SORRFQ/GetSubGridJsonCourseInfoSORRFQ", D("rfqcode", rfq, "workpoint", "1001", "ITEMCODE", item, "rows", "10", "page", "1"));
            Assert.Equal(v2, (string)course["rows"][0]["VENDORCODE"]);
            var history = admin.Get("/SRM/SORRFQ/SORRFQHistoryInfo", D("workpoint", "1001", "ITEMCODE", item, "VENDORCODE", v1, "rows", "10", "page", "1"));
            Assert.Equal(1, (int)history["records"]);
            Assert.Equal(2, JArray.Parse(admin.GetText("/SRM/SORRFQ/SORRFQCourseHistoryInfoCahrs", D("workpoint", "1001", "ITEMCODE", item))).Count);
            byte[] xls = admin.PostBytes("/SRM/SORRFQ/Export", D("rfqcode", rfq, "workpoint", "1001"));
            Assert.Equal(0xD0, xls[0]);
        }

        [Fact]
        public void Rfq06_07_BuyerComparesAdjustsAgreesAndPushesToOa()
        {
            var admin = Site.LogIn();
            string code = Compared(admin, out string rfq, out string v1, out string item);
            Assert.StartsWith("BJ", code);
            admin.Page("/SRM/RFQMes/Index");
            var items = admin.Get("/SRM/RFQMes/GetRfqAndBJ", D("rfqno", rfq))["rows"];
            Assert.Equal(9.5m, (decimal)items.First(i => (string)i["ITEMCODE"] == item)["MINPRICE"]);
            Assert.Equal(v1, (string)admin.Get("/SRM/RFQMes/GetMinPice", D("RFQCODE", rfq, "ITEMCODE", item))["rows"].Single()["VENDORCODE"]);
            var q = admin.Get("/SRM/RFQMes/GetRfqSup1", D("rfqno", rfq, "invcode", item, "workpoint", "1001"))["rows"][0];
            Assert.Equal("中标", (string)q["RESULT"]);
            admin.Page("/SRM/RFQMes/WatchBJ");
            admin.Post("/SRM/RFQMes/UpdatePrice", D("json", new JArray(new JObject { { "ID", q["ID"] }, { "SCPRICE", "9" } }).ToString()));
            admin.GetText("/SRM/RFQMes/UpdatePrice", D("json", new JArray(new JObject { { "ID", q["ID"] }, { "SCPRICE", "1" } }).ToString())); // a link saves no price
            Assert.Equal(9m, (decimal)admin.Get("/SRM/RFQMes/GetListSORRFQByDJ", D("rfqno", rfq, "workpoint", "1001"))["rows"].First(r => (string)r["ID"] == (string)q["ID"])["SCPRICE"]);
            Assert.Contains("已生成比价单", (string)admin.Post("/SRM/RFQMes/CreateBJ", D("json", new JObject { { "RFQCODE", rfq } }.ToString()))["message"]);
            string json = new JObject { { "RFQCODE", rfq } }.ToString();
            Assert.Equal("OA推送成功！", (string)admin.Post("/SRM/RFQMes/AgreeByOA", D("json", json))["message"]);
            Assert.Equal("审批中", (string)JArray.Parse(admin.GetText("/SRM/RFQMes/GetRfqrow", D("rfqcode", rfq)))[0]["OASTATUS"]);
            Assert.Equal("OA撤销成功！", (string)admin.Post("/SRM/RFQMes/CleanAgreeByOA", D("json", json))["message"]);
            Assert.Equal("OA撤销失败！", (string)admin.Post("/SRM/RFQMes/CleanAgreeByOA", D("json", json))["message"]);
            Assert.Equal("退回成功！", (string)admin.Post("/SRM/RFQMes/WatchBJByDJBack", D("rfqno", rfq, "Vendor", v1, "workpoint", "1001"))["message"]);
            Assert.Equal("退回失败！", (string)admin.Post("/SRM/RFQMes/WatchBJByDJBack", D("rfqno", rfq, "Vendor", v1, "workpoint", "1001"))["message"]);
            Assert.Equal("操作成功！", (string)admin.Post("/SRM/RFQMes/CloseRFQPrice", D("VenCode", v1, "RFQNO", rfq, "ReturnRemark", "价格过高"))["message"]);
            Assert.Equal("报价已关闭！", (string)Quote(v1, rfq, item, "9")["message"]);
        }

        [Fact]
        public void Rfq08_SupplierQuotesAndReopensItsQuotation()
        {
            var admin = Site.LogIn();
            string i1 = Item(), i2 = Item(), v = Vendor();
            string rfq = Published(admin, new[] { i1, i2 }, v);
            var vendor = Site.LogIn(v, "pw123");
            vendor.Page("/SRM/QuotedPrice/Index");
            var list = vendor.Get("/SRM/QuotedPrice/GetGridJson", D("queryJson", new JObject { { "RFQCODE", rfq } }.ToString()));
            Assert.Equal("未报价", (string)list["rows"].Single()["STATUS"]);
            var head = vendor.Get("/SRM/QuotedPrice/GetTxtInfo", D("RFQCODE", rfq));
            Assert.Equal(v, (string)head["Vendor"]);
            Assert.Equal("月结30天", (string)head["PAYMENTCONDITION"]);
            Assert.Equal(2, (int)vendor.Get("/SRM/QuotedPrice/SelectOffer", D("RFQCODE", rfq, "WorkPoint", "1001"))["records"]);
            Assert.Contains("单价必须大于0", (string)Quote(v, rfq, i1, "5", i2, "0")["message"]);
            Assert.Equal("信息保存成功！", (string)Quote(v, rfq, i1, "5", i2, "6.25")["message"]);
            string quo = (string)vendor.Get("/SRM/QuotedPrice/GetQuotationNo", D("RFQCODE", rfq, "WorkPoint", "1001"))["QuotationNo"];
            var second = vendor.Get("/SRM/QuotedPrice/SecondSelectOfferByYL", D("RFQCODE", rfq, "QUOTATIONCODE", quo));
            Assert.Equal(6.25m, (decimal)second["rows"].First(r => (string)r["ITEMCODE"] == i2)["PRICE"]);
            Assert.Equal(quo, (string)vendor.Get("/SRM/QuotedPrice/SecondGetTxtInfo", D("RFQCODE", rfq, "QUOTATIONCODE", quo))["txtInfo"][0]["QUOTATIONCODE"]);
            Assert.Equal(v, (string)JArray.Parse(vendor.GetText("/SRM/QuotedPrice/GetcVenName", D("VenCode", v, "RFQCODE", rfq)))[0]["F_Account"]);
            Assert.Contains("不是询价单", (string)Quote("V001", rfq, i1, "5")["message"]);
        }

        [Fact]
        public void Rfq09_QuotationFilesAndExcelRoundTrip()
        {
            var admin = Site.LogIn();
            string i1 = Item(), v = Vendor();
            string rfq = Published(admin, new[] { i1 }, v);
            var vendor = Site.LogIn(v, "pw123");
            vendor.Page("/SRM/QuotedPrice/QuotedPriceDetails");
            string quo = (string)vendor.Get("/SRM/QuotedPrice/GetQuotationNo", D("RFQCODE", rfq, "WorkPoint", "1001"))["QuotationNo"];
            Assert.Contains("上传成功", vendor.PostFile("/SRM/QuotedPrice/UpLoadFile", D("QuotationNo", quo), "note.txt", Encoding.UTF8.GetBytes("说明")));
            Assert.Contains("不允许上传该类型的文件！", vendor.PostFile("/SRM/QuotedPrice/UpLoadFile", D("QuotationNo", quo), "note.aspx", new byte[] { 1 }));
            // Quotation numbers start again with each fresh database, while the files stay: look for the file, not a count.
            Assert.Contains("note.txt", admin.Get("/SRM/QuotedPrice/GetVenDorFileTB", D("QUOTATIONCODE", quo))["fileNameList"].Select(f => (string)f["FileName"]));
            Assert.Contains("note.txt", admin.GetText("/SRM/QuotedPrice/GetVenDorFileSSOR", D("rfqno", rfq)));
            Assert.Empty(admin.Get("/SRM/QuotedPrice/GetSORRVenDorFile", D("QUOTATIONCODE", quo))["fileNameList"]);
            byte[] xls = vendor.PostBytes("/SRM/QuotedPrice/ExportAll", D("RFQCODE", rfq, "WorkPoint", "1001"));
            var rows = JArray.Parse(vendor.PostFile("/SRM/QuotedPrice/GetICSImport", D("BidCode", rfq, "WorkPoint", "1001"), "quote.xls", xls));
            Assert.Equal(i1, (string)rows.Single()["ITEMCODE"]);
            Assert.Equal("只可以选择Excel(.xls .xlsx)文件", (string)JObject.Parse(vendor.PostFile("/SRM/QuotedPrice/GetICSImport", D("BidCode", rfq), "quote.txt", new byte[] { 1, 2 }))["message"]);
        }

        [Fact]
        public void Rfq10_ComparisonSheetIsSentForSigningAuditedNotDeleted()
        {
            var admin = Site.LogIn();
            string code = Compared(admin, out string rfq, out string v1, out string item);
            admin.Page("/SRM/Comparison/Index");
            var sheet = admin.Get("/SRM/Comparison/GetGridJson", D("queryJson", new JObject { { "COMPARECODE", code } }.ToString()))["rows"].Single();
            Assert.Equal("新建", (string)sheet["STATUS"]);
            Assert.Contains("未送签", (string)admin.Post("/SRM/Comparison/AuditCompareCode", D("COMPARECODE", code, "VENDORCODE", v1))["message"]);
            Assert.Equal("送签成功！", (string)admin.Post("/SRM/Comparison/UpdateCompareCode", D("keyValue", new JArray(code).ToString(), "DeleteFlag", ""))["message"]);
            Assert.Contains("不能送签", (string)admin.Post("/SRM/Comparison/UpdateCompareCode", D("keyValue", new JArray(code).ToString(), "DeleteFlag", ""))["message"]);
            Assert.Contains("不能删除", (string)admin.Post("/SRM/Comparison/DeleteCOMPARECODE", D("keyValue", new JArray(code).ToString()))["message"]);
            Assert.Equal("审核成功！", (string)admin.Post("/SRM/Comparison/AuditCompareCode", D("COMPARECODE", code, "VENDORCODE", v1))["message"]);
            Assert.Equal("已审核", (string)admin.Get("/SRM/Comparison/GetSelectPrice", D("COMPARECODE", code))["rows"].Single()["STATUS"]);
            Assert.Equal(9.5m, (decimal)admin.Get("/SRM/Comparison/GetGridPrice", D("queryJson", new JObject { { "COMPARECODE", code } }.ToString()))["rows"][0]["PRICE"]);
            Assert.Equal(2, (int)admin.Get("/SRM/Comparison/GetGridMaterial", D("ITEMCODE", item, "RFQCODE", rfq))["records"]);
        }

        [Fact]
        public void Rfq11_PriceInquiryIsCreatedAllocatedReturnedAndImported()
        {
            var admin = Site.LogIn();
            string i1 = Item(), i2 = Item(), v = Vendor(), code = Site.Unique("PN");
            admin.Page("/SRM/PriceInquiry/PriceInquiryAdd");
            var picked = admin.Get("/SRM/PriceInquiry/GetPriceInquiryItem", D("invcode", i1, "workpoint", "1001", "sfqcode", ""))["rows"];
            Assert.Equal(i1, (string)picked.Single()["ITEMCODE"]);
            var items = new JArray(new JObject { { "ITEMCODE", i1 }, { "QTY", "5" } }, new JObject { { "ITEMCODE", i2 }, { "QTY", "6" } });
            Assert.Equal("询报价创建成功！", (string)admin.Post("/SRM/PriceInquiry/AddRFQByPN", D("RFQCODE", code, "CUSTOMERNAME", "客户甲", "Items", items.ToString()))["message"]);
            Assert.Equal("PN", (string)admin.Get("/SRM/PriceInquiry/GetGridJson", D("JSON", new JObject { { "RFQCODE", code } }.ToString()))["rows"].Single()["RFQTYPE"]);
            var lines = (JArray)admin.Get("/SRM/PriceInquiry/GetGridJsonByPN", D("queryJson", new JObject { { "RFQCODE", code } }.ToString()))["rows"];
            var alloc = new JArray(lines.Select(l => new JObject { { "ID", l["ID"] }, { "PURCHASER", "admin" } }));
            Assert.Equal("success", (string)admin.Post("/SRM/PriceInquiry/AddRFQByPNPurchasing", D("Items", alloc.ToString()))["state"]);
            Assert.Equal("请选择供应商！", (string)admin.Post("/SRM/PriceInquiry/AddRFQByPNVendorsing", D("RFQCODE", code, "Vendors", "[]"))["message"]);
            Assert.Equal(v, (string)admin.Get("/SRM/PriceInquiry/GetPurchasing", D("VenCode", v))["data"]);
            var vendors = new JArray(new JObject { { "VENDORCODE", v }, { "VENPERSON", v } });
            Assert.Equal("success", (string)admin.Post("/SRM/PriceInquiry/AddRFQByPNVendorsing", D("RFQCODE", code, "Vendors", vendors.ToString()))["state"]);
            Assert.Equal("退回成功！", (string)admin.Post("/SRM/PriceInquiry/InvCodeBack", D("keyValue", new JArray(lines[0]["ID"]).ToString(), "RFQNO", code))["message"]);
            Assert.Equal("没有可退回的物料！", (string)admin.Post("/SRM/PriceInquiry/InvCodeBack", D("keyValue", new JArray(lines[0]["ID"]).ToString(), "RFQNO", code))["message"]);
            Assert.Single(admin.Get("/SRM/PriceInquiry/GetInvTabByPN", D("rfqno", code))["rows"]);
            var first = admin.Get("/SRM/PriceInquiry/GetInvTab", D("rfqno", code))["rows"][0];
            Assert.Equal("admin", (string)first["PURCHASER"]);
            Assert.Equal("螺栓" + i1, (string)first["ITEMNAME"]);
            byte[] xls = admin.PostBytes("/SRM/QuotedPrice/ExportAll", D("RFQCODE", code, "WorkPoint", "1001"));
            var imported = JObject.Parse(admin.PostFile("/SRM/PriceInquiry/UploadFile", D("ID", "", "BidCode", code, "WorkPoint", "1001"), "items.xls", xls));
            Assert.Equal(i2, (string)imported["rows"].Single()["ITEMCODE"]);
            Assert.Contains("只支持上传Excel", admin.PostFile("/SRM/PriceInquiry/UploadFile", D("ID", ""), "items.txt", new byte[] { 1 }));
        }

        [Fact]
        public void Rfq12_TechnicalRequirementFormsNeedRequirementsAndLockWhenPublished()
        {
            var admin = Site.LogIn();
            admin.Page("/SRM/PriceInquiry/TechnicalRequirementsFormAdd");
            string code = Site.Unique("JS"), item = Item();
            Assert.StartsWith("JS", admin.GetText("/SRM/PriceInquiry/GetSercodeICSSORRFQRequestFrom", D("workpoint", "1001")));
            var bad = new JArray(new JObject { { "ITEMCODE", item }, { "QTY", "1" } });
            Assert.Contains("技术要求不能为空", (string)admin.Post("/SRM/PriceInquiry/AddICSSORRFQRequestFromByPN", D("RFQCODE", code, "Items", bad.ToString()))["message"]);
            var good = new JArray(new JObject { { "ITEMCODE", item }, { "QTY", "1" }, { "REQUIREMENT", "镀锌" } }, new JObject { { "ITEMNAME", "垫片" }, { "REQUIREMENT", "不锈钢" } });
            Assert.Equal("success", (string)admin.Post("/SRM/PriceInquiry/AddICSSORRFQRequestFromByPN", D("RFQCODE", code, "Items", good.ToString()))["state"]);
            var rows = (JArray)admin.Get("/SRM/PriceInquiry/GetSubGridJsonICSSORRFQRequestFrom", D("RFQCODE", code, "WorkPoint", "1001"))["rows"];
            Assert.Equal(2, rows.Count);
            Assert.Equal("删除成功！", (string)admin.Post("/SRM/PriceInquiry/DeleteInvRowICSSORRFQRequestFrom", D("keyValue", new JArray(rows[0]["ID"]).ToString()))["message"]);
            Assert.Equal(1, (int)admin.Get("/SRM/PriceInquiry/GetGridJsonICSSORRFQRequestFrom", D("JSON", new JObject { { "RFQCODE", code } }.ToString()))["rows"].Single()["LINES"]);
            Assert.Equal("发布成功！", (string)admin.Post("/SRM/PriceInquiry/JSPublish", D("json", new JArray(code).ToString()))["message"]);
            Assert.Equal("已发布", (string)JArray.Parse(admin.GetText("/SRM/PriceInquiry/GetICSSORRFQRequestFromrow", D("rfqcode", code)))[0]["STATUS"]);
            Assert.Contains("不能删除", (string)admin.Post("/SRM/PriceInquiry/DELETEICSSORRFQRequestFrom", D("json", new JArray(code).ToString()))["message"]);
        }

        [Fact]
        public void Rfq13_PriceInquiryIsQuotedAndAgreed()
        {
            var admin = Site.LogIn();
            string item = Item(), v = Vendor(), code = Site.Unique("PN");
            admin.Page("/SRM/PriceInquiry/PriceInquiryAdd");
            admin.Post("/SRM/PriceInquiry/AddRFQByPN", D("RFQCODE", code, "DEPTNAME", "研发部", "CUSTOMERNAME", "客户乙", "Items", new JArray(new JObject { { "ITEMCODE", item }, { "QTY", "3" } }).ToString()));
            admin.Post("/SRM/PriceInquiry/AddRFQByPNVendorsing", D("RFQCODE", code, "Vendors", new JArray(new JObject { { "VENDORCODE", v } }).ToString()));
            admin.Post("/SRM/SORRFQ/Publish", D("json", new JArray(code).ToString()));
            var vendor = Site.LogIn(v, "pw123");
            vendor.Page("/SRM/PriceInquiry/QuotedPriceDetail");
            var head = vendor.Get("/SRM/PriceInquiry/GetTxtInfoByPN", D("RFQCODE", code));
            Assert.Equal("客户乙", (string)head["CUSTOMERNAME"]);
            Assert.Equal("总厂", (string)head["COMPANY"]);
            Assert.Single(vendor.Get("/SRM/PriceInquiry/SelectOfferByPN", D("RFQCODE", code, "WorkPoint", "1001"))["rows"]);
            var lines = new JArray(new JObject { { "ITEMCODE", item }, { "PRICE", "12.5" } });
            Assert.Equal("信息保存成功！", (string)vendor.Post("/SRM/PriceInquiry/SaveQuotationByPN", D("keyValue", new JObject { { "RFQCODE", code }, { "Lines", lines } }.ToString()))["message"]);
            admin.Page("/SRM/PriceInquiry/ReviewPrice");
            var quote = admin.Get("/SRM/PriceInquiry/GetGridPriceByPN", D("queryJson", new JObject { { "RFQCODE", code } }.ToString()))["rows"].Single();
            Assert.Equal(12.5m, (decimal)quote["PRICE"]);
            Assert.Equal(1, (int)admin.Get("/SRM/PriceInquiry/GetGridMaterialByPN", D("ITEMCODE", item, "FPRFQCODE", code))["records"]);
            Assert.Single(JArray.Parse(admin.GetText("/SRM/PriceInquiry/SORRFQCourseHistoryInfoCahrsByPN", D("FPRFQCODE", code, "ITEMCODE", item))));
            Assert.Equal("操作成功！", (string)admin.Post("/SRM/PriceInquiry/AgreeByPN", D("json", new JArray(quote["ID"]).ToString()))["message"]);
            string quo = (string)quote["QUOTATIONCODE"];
            Assert.Equal("中标", (string)vendor.Get("/SRM/PriceInquiry/SecondSelectOfferByPN", D("RFQCODE", code, "QUOTATIONCODE", quo))["rows"][0]["RESULT"]);
        }

        [Fact]
        public void Rfq14_AuditedPricesAreFiledUnderPurchaseGroups()
        {
            var admin = Site.LogIn();
            string code = Compared(admin, out string rfq, out string v1, out string item);
            admin.Page("/SRM/Comparison/Index");
            admin.Post("/SRM/Comparison/UpdateCompareCode", D("keyValue", new JArray(code).ToString()));
            admin.Post("/SRM/Comparison/AuditCompareCode", D("COMPARECODE", code, "VENDORCODE", v1));
            admin.Page("/SRM/PriceArticle/PriceArticComit");
            var q = new JObject { { "COMPARECODE", code } }.ToString();
            var mat = admin.Get("/SRM/PriceArticle/GetCompareCodeMaterial", D("queryJson", q))["rows"].Single();
            string ids = new JArray(new JObject { { "ID", mat["ID"] } }).ToString();
            Assert.Equal("请选择采购组！", (string)admin.Post("/SRM/PriceArticle/SaveItemCode", D("queryJson", ids, "PURCHUG", "", "PURCHUGName", ""))["message"]);
            string group = Site.Unique("G");
            Assert.Equal("添加成功！", (string)admin.Post("/SRM/PriceArticle/SaveItemCode", D("queryJson", ids, "PURCHUG", group, "PURCHUGName", "五金"))["message"]);
            Assert.Contains("已在采购组", (string)admin.Post("/SRM/PriceArticle/SaveItemCode", D("queryJson", ids, "PURCHUG", group, "PURCHUGName", "五金"))["message"]);
            Assert.Empty(admin.Get("/SRM/PriceArticle/GetCompareCodeMaterial", D("queryJson", q))["rows"]);
            Assert.Equal(group, (string)admin.Get("/SRM/PriceArticle/GetCompareCodeMaterials", D("queryJson", q))["rows"].Single()["PURCHUG"]);
            Assert.Single(admin.Get("/SRM/PriceArticle/GetCompareCodeMateriaList", D("queryJson", q))["rows"]);
            var art = admin.Get("/SRM/PriceArticle/GetGridJson", D("queryJson", new JObject { { "PURCHUG", group } }.ToString()))["rows"].Single();
            Assert.Equal("M8", (string)art["INVSTD"]);
            var upd = new JArray(new JObject { { "ID", art["ID"] }, { "PRICE", "9.2" } }).ToString();
            Assert.Equal("添加成功！", (string)admin.Post("/SRM/PriceArticle/UpdateItemCode", D("queryJson", upd, "PURCHUG", group + "B", "PURCHUGName", "标准件"))["message"]);
            Assert.Equal(0xD0, admin.PostBytes("/SRM/PriceArticle/Export", D("keyValue", art["ID"] + ","))[0]);
            Assert.Equal(0xD0, admin.PostBytes("/SRM/PriceArticle/ExportAll", D("PURCHUGCODE", group + "B", "CREATETIME", DateTime.Now.ToString("yyyy-MM-dd")))[0]);
        }

        [Fact]
        public void Rfq15_EffectivePriceLookups()
        {
            var admin = Site.LogIn();
            string item = Item(), v = Vendor();
            admin.Page("/SRM/TakeEffectPrice/Index");
            Assert.Contains("总厂", admin.GetText("/SRM/TakeEffectPrice/GetWorkPint"));
            Assert.Contains("原材料", admin.GetText("/SRM/TakeEffectPrice/GetMaterials"));
            Assert.Contains(item, admin.GetText("/SRM/TakeEffectPrice/GetInvCode"));
            Assert.Contains(v, admin.GetText("/SRM/TakeEffectPrice/GetVendor"));
            var inv = admin.Get("/SRM/TakeEffectPrice/GetInvNameType", D("InvCode", item));
            Assert.Equal("Y1", (string)inv["YiCode"]);
            Assert.Equal("原材料", (string)inv["InvType"]);
            Assert.Equal("", (string)admin.Get("/SRM/TakeEffectPrice/GetInvNameType", D("InvCode", ""))["InvName"]); // the blank choice
            Assert.Equal("供应商" + v, (string)admin.Get("/SRM/TakeEffectPrice/GetVenName", D("VenCode", v))["VenName"]);
        }

        [Fact]
        public void EveryRfqPageOpens()
        {
            var admin = Site.LogIn();
            var pages = new Dictionary<string, string[]> {
                { "RFQAdd", new[] { "Index", "ICSSORRFQByPU", "ICSSORRFQByPO", "ICSBicDoc_AddFCS" } },
                { "SupplierAdd", new[] { "Index", "CustomerMes" } },
                { "SORRFQ", new[] { "Index", "RFQProcessSearch", "RFQProcessSearchDetail", "SORRFQSearchItem" } },
                { "RFQMes", new[] { "Index", "WatchBJ", "WatchBJByDJ", "WatchBJByDJBack", "CloseRFQss" } },
                { "QuotedPrice", new[] { "Index", "QuotedPriceDetails", "QuotedPrice", "QuotedPriceLIst", "IndexByYL", "QuotedPriceDetailsByYL", "LookQuotedPriceDetails" } },
                { "Comparison", new[] { "Index", "ComPricelist", "CompPrice", "SelectPrice", "AuditComPrice" } },
                { "PriceInquiry", new[] { "Index", "NoProductionMaterialAdd", "PriceInquiryAdd", "PurchaserAllocation", "VendorPersAllocation", "VendorPersAddItem",
                    "QuotedPriceIndex", "QuotedPriceDetail", "ReviewPrice", "CompPrice", "ComPricelistByPN", "TechnicalRequirementsForm", "TechnicalRequirementsFormAdd", "TechnicalRequirementsFormLook" } },
                { "PriceArticle", new[] { "Index", "PriceArtList", "PriceArtStage", "PriceArticComit" } },
                { "TakeEffectPrice", new[] { "Index", "TakeEffDetails", "TakeEffList" } } };
            foreach (var c in pages)
                foreach (string page in c.Value)
                    Assert.Contains("<h2>", admin.Page("/SRM/" + c.Key + "/" + page));
        }
    }
}
