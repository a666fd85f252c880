using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace AlviZo.Tests
{
    /// <summary>BID-01 to BID-17: bid documents, vendors' bids, evaluation, results.</summary>
    public class BidTests
    {
        private const string P = "/SRM/BicDoc_Publish/", S = "/SRM/BicDoc_Seller/", B = "/SRM/BicDoc_Bid/", R = "/SRM/BicDoc_BidResult/";

        private class Doc { public string ID, Code; public string[] Items, Vendors; }

        private static Dictionary<string, string> D(params object[] kv)
        {
            var d = new Dictionary<string, string>();
            for (int i = 0; i < kv.Length; i += 2) d[(string)kv[i]] = Convert.ToString(kv[i + 1]);
            return d;
        }

        private static JArray Rows(Site s, string path, params object[] kv)
        {
            JToken r = JToken.Parse(s.GetText(path, D(kv.Concat(new object[] { "rows", 100, "page", 1 }).ToArray())));
            return r is JArray a ? a : (JArray)(r["rows"] ?? ((JObject)r).Properties().First().Value);
        }

        private static string Item()
        {
            string c = Site.Unique("I");
            Site.Sql("INSERT INTO ICSInventory (ID, InvCode, InvName, InvStd, InvUnit, WorkPoint) VALUES (@c, @c, N'螺丝', 'M3', 'PCS', '1001')", new SqlParameter("@c", c));
            return c;
        }

        /// <summary>A vendor with a user of the same code (password vendor123).</summary>
        private static string Vendor()
        {
            string c = Site.Unique("V");
            Site.Sql("INSERT INTO ICSVendor (ID, VenCode, VenName, cVenEmail, WorkPoint) VALUES (@c, @c, N'供应商' + @c, @c + '@test.local', '1001')", new SqlParameter("@c", c));
            Site.Sql(@"INSERT INTO sys_SRM_User (F_Id, F_Account, F_RealName, F_Location, F_VenCode, F_UserPassword, F_UserSecretkey, F_EnabledMark)
                SELECT @c, @c, N'供应商' + @c, '1001', @c, F_UserPassword, F_UserSecretkey, 1 FROM sys_SRM_User WHERE F_Account = 'V001'", new SqlParameter("@c", c));
            return c;
        }

        private static Site Admin(string page = P + "ICSBicDocAdd_PubLish")
        {
            var s = Site.LogIn();
            s.Page(page);
            return s;
        }

        private static Site Vend(string code, string page = S + "ICSBiddingAdd_Seller")
        {
            var s = Site.LogIn(code, "vendor123");
            s.Page(page);
            return s;
        }

        private static JObject Save(Site s, string code, string[] items, string[] vendors, string id = "")
        {
            return s.Post(P + "SubmitForm", D("ID", id, "BidCode", code, "BidName", "测试招标", "BidUser", "admin", "WorkPoint", "1001",
                "StarTime", "2026-01-01 08:00", "EndTime", "2099-12-31 17:00",
                "BDJson", new JArray(items.Select((c, i) => new JObject { { "InvCode", c }, { "Quantity", 10 * (i + 1) } })).ToString(),
                "GYSJson", new JArray(vendors.Select(v => new JObject { { "VenCode", v } })).ToString()));
        }

        private static Doc NewBid(Site admin, bool publish = true, int vendors = 2)
        {
            var d = new Doc { Code = Site.Unique("ZB"), Items = new[] { Item(), Item() }.OrderBy(x => x).ToArray(), Vendors = Enumerable.Range(0, vendors).Select(i => Vendor()).ToArray() };
            Assert.Equal("招标书方案保存成功！", (string)Save(admin, d.Code, d.Items, d.Vendors)["message"]);
            d.ID = (string)Site.Sql("SELECT ID FROM ICSBidDoc WHERE BidCode = @c", new SqlParameter("@c", d.Code));
            if (publish)
                Assert.Equal("操作成功！", (string)admin.Post(P + "UpDateByDocNo", D("ID", d.ID, "BidCode", d.Code, "WorkPoint", "'1001'"))["message"]);
            return d;
        }

        /// <summary>The vendor prices the lines (in InvCode order) and submits.</summary>
        private static void Quote(Site v, Doc d, params decimal[] prices)
        {
            JArray lines = Rows(v, S + "SearchBidDocBDInfoByBidCodeSeller", "BidCode", d.Code, "WorkPoint", "1001", "sidx", "InvCode", "sord", "asc");
            for (int i = 0; i < prices.Length; i++)
                Assert.Equal("保存成功", (string)v.Post(S + "SaveForm", D("BidCode", d.Code, "BDID", lines[i]["ID"], "Price", prices[i], "WorkPoint", "1001"))["message"]);
            Assert.Equal("success", (string)v.Post(S + "SaveFormTiJiao", D("keyValue", "", "BidCode", d.Code, "TBCount", 1, "WorkPoint", "1001"))["state"]);
        }

        private static string Col(string sql, string code) { return Convert.ToString(Site.Sql(sql, new SqlParameter("@c", code))); }

        private static byte[] Xls(params object[][] rows)
        {
            var wb = new HSSFWorkbook();
            ISheet sheet = wb.CreateSheet("Sheet1");
            sheet.CreateRow(0).CreateCell(0).SetCellValue("物料编码");
            for (int i = 0; i < rows.Length; i++)
            {
                IRow row = sheet.CreateRow(i + 1);
                row.CreateCell(0).SetCellValue((string)rows[i][0]);
                row.CreateCell(1).SetCellValue(Convert.ToDouble(rows[i][1]));
            }
            var ms = new MemoryStream();
            wb.Write(ms);
            return ms.ToArray();
        }

        private static KeyValuePair<string, byte[]> F(string name, string text) { return new KeyValuePair<string, byte[]>(name, Encoding.UTF8.GetBytes(text)); }

        [Fact]
        public void Bid01_BuyerListsBidsAndOpensOne()
        {
            var admin = Admin();
            Doc d = NewBid(admin, publish: false);
            Assert.Contains("招标书发布", admin.Page(P + "ICSBicDoc_PubLish"));
            Assert.Contains("查看招标书", admin.Page(P + "ICSBicDocDetail_PubLish?ID=" + d.ID));
            JArray list = Rows(admin, P + "GetGridJson", "queryJson", new JObject { { "BidCode", d.Code }, { "BidStatus", "新建" } });
            Assert.Equal("测试招标", (string)list.Single()["BidName"]);
            JToken head = admin.Get(P + "GetFormDetail", D("ID", d.ID, "WorkPoint", "1001"));
            Assert.Equal("2099-12-31 17:00", (string)head["EndTime"]);
            string q = new JObject { { "BidCode", d.Code } }.ToString();
            Assert.Equal(2, Rows(admin, P + "GetBidDocBDInfoByCode", "queryJson", q).Count);
            Assert.Equal(2, Rows(admin, P + "GetBidDocBDInfoByBidCode", "queryJson", q, "WorkPoint", "1001").Count);
            Assert.Equal(d.Vendors.OrderBy(v => v), Rows(admin, P + "GetBidDocGYSInfoByCode", "queryJson", q, "WorkPoint", "1001").Select(r => (string)r["VenCode"]));
            Assert.Equal(20m, (decimal)Rows(admin, P + "GetSubGridJsonBid", "STNO", d.Code, "WorkPoint", "1001", "sidx", "Quantity", "sord", "desc")[0]["Quantity"]);
        }

        [Fact]
        public void Bid02_BuyerNumbersEditsAndDeletesLines()
        {
            var admin = Admin();
            Assert.Contains(Rows(admin, P + "GetBidUser", "WorkPoint", "1001"), u => (string)u["UserCode"] == "admin");
            Assert.Equal("1001", (string)Rows(admin, P + "GetWorkPointByUser")[0]["WorkPointCode"]);
            Assert.StartsWith("ZB" + DateTime.Now.ToString("yyyyMMdd"), (string)admin.Get(P + "GetBidCode", D("WorkPoint", "1001", "Vendor", ""))["Result"]);
            Assert.StartsWith("WL" + DateTime.Now.ToString("yyyyMMdd"), (string)admin.Get(P + "GetBidItemCode", D("WorkPoint", "1001", "Vendor", ""))["Result"]);
            Doc d = NewBid(admin, publish: false);
            string lineId = (string)admin.Get(P + "InsertID", D("ID", d.ID, "WorkPoints", "1001"))["Result"];
            var bd = new JArray(new JObject { { "ID", lineId }, { "InvCode", Item() }, { "Quantity", 5 } });
            Assert.Equal("success", (string)admin.Post(P + "SubmitForm", D("ID", d.ID, "BidCode", d.Code, "BidName", "改名", "WorkPoint", "1001", "BDJson", bd.ToString(), "GYSJson", "[]"))["state"]);
            Assert.Equal("改名", Col("SELECT BidName FROM ICSBidDoc WHERE BidCode = @c", d.Code));
            Assert.Equal("3", Col("SELECT COUNT(*) FROM ICSBidDocBD WHERE BidCode = @c", d.Code));
            Assert.Equal("删除成功！", (string)admin.Post(P + "DeleteBD", D("keyValue", new JArray(lineId), "WorkPoint", "1001"))["message"]);
            string gysId = Col("SELECT MIN(ID) FROM ICSBidDocGYS WHERE BidCode = @c", d.Code);
            Assert.Equal("删除成功！", (string)admin.Post(P + "DeleteSup", D("keyValue", new JArray(gysId), "WorkPoint", "1001"))["message"]);
            Assert.Equal("2/1", Col("SELECT CONVERT(VARCHAR(5), (SELECT COUNT(*) FROM ICSBidDocBD WHERE BidCode = @c)) + '/' + CONVERT(VARCHAR(5), (SELECT COUNT(*) FROM ICSBidDocGYS WHERE BidCode = @c))", d.Code));
        }

        [Fact]
        public void Bid03_ItemAndVendorPickers()
        {
            var admin = Admin();
            string item = Item(), vendor = Vendor();
            Assert.Contains("选择物料", admin.Page(P + "ICSBicDoc_Item"));
            Assert.Contains("选择供应商", admin.Page(P + "ICSBicDoc_Supplier"));
            Assert.Equal("PCS", (string)Rows(admin, P + "GetItemList", "queryJson", new JObject { { "InvCode", item } }, "WorkPoint", "'1001'").Single()["InvUnit"]);
            Assert.Equal("供应商" + vendor, (string)Rows(admin, P + "GetVendorList", "queryJson", new JObject { { "VenCode", vendor } }, "WorkPoint", "1001").Single()["VenName"]);
        }

        [Fact]
        public void Bid04_ImportsLinesFromExcel()
        {
            var admin = Admin();
            Doc d = NewBid(admin, publish: false);
            string a = Item(), b = Item();
            var form = D("ID", d.ID, "BidCode", d.Code, "WorkPoint", "1001");
            var file = new KeyValuePair<string, byte[]>("lines.xls", Xls(new object[] { a, 3 }, new object[] { b, 4.5 }));
            Assert.Equal("", (string)admin.Upload(P + "UploadFile", form, file)["result"]);
            Assert.Equal("4.5000", Col("SELECT Quantity FROM ICSBidDocBD WHERE InvCode = '" + b + "' AND BidCode = @c", d.Code));
            Assert.Equal("只可以选择Excel(.xls .xlsx)文件", (string)admin.Upload(P + "UploadFile", form, F("lines.txt", "x"))["result"]);
            var bad = new KeyValuePair<string, byte[]>("bad.xls", Xls(new object[] { a, 1 }, new object[] { "NOPE-" + a, 1 }));
            Assert.Equal("物料 NOPE-" + a + " 不存在！", (string)admin.Upload(P + "UploadFile", form, bad)["result"]);
            Assert.Equal("4", Col("SELECT COUNT(*) FROM ICSBidDocBD WHERE BidCode = @c", d.Code));
        }

        [Fact]
        public void Bid05_AttachesTenderFiles()
        {
            var admin = Admin();
            Doc d = NewBid(admin, publish: false);
            var r = admin.Upload(P + "UpLoadFileImport", D("BidCode", d.Code, "ID", d.ID), F("spec.pdf", "spec"), F("drawing.dwg", "drawing"));
            Assert.Equal("上传成功！", (string)r["message"]);
            Assert.Equal("spec.pdf;drawing.dwg;", (string)admin.Get(P + "GetFormDetail", D("ID", d.ID, "WorkPoint", "1001"))["FileName"]);
            admin.Upload(P + "UpLoadFileImport", D("BidCode", d.Code, "ID", d.ID), F("spec.pdf", "s"));
            Assert.Equal("s", admin.GetText("/File/ZTBFile/" + d.Code + "/spec.pdf")); // a shorter file replaces the whole file
            Assert.Equal("上传失败", (string)admin.Upload(P + "UpLoadFileImport", D("BidCode", "../..", "ID", d.ID), F("x.pdf", "x"))["message"]);
            Assert.Equal("不允许上传该类型的文件！", (string)admin.Upload(P + "UpLoadFileImport", D("BidCode", d.Code, "ID", d.ID), F("spec.aspx", "x"))["message"]);
            Assert.Equal("不允许上传该类型的文件！", (string)admin.Upload("/ALLARIX/BicDoc_Publish/UpLoadFileImport", D("BidCode", d.Code, "ID", d.ID), F("spec.aspx", "x"))["message"]);
            Assert.Equal("上传成功！", (string)admin.Upload("/ALLARIX/BicDoc_Publish/UpLoadFileImport", D("BidCode", d.Code, "ID", d.ID), F("spec2.pdf", "x"))["message"]);
        }

        [Fact]
        public void Bid06_PublishesUpdatesClosesAndDeletes()
        {
            var admin = Admin(P + "ICSBicDoc_PubLish");
            Doc d = NewBid(admin, publish: false), gone = NewBid(admin, publish: false, vendors: 0);
            var act = D("ID", gone.ID, "BidCode", gone.Code, "WorkPoint", "'1001'");
            Assert.Equal("操作失败！", (string)admin.Post(P + "UpDateByDocNo", act)["message"]);
            Assert.Equal("删除成功！", (string)admin.Post(P + "DeleteBidDoc", D("keyValue", new JArray(gone.ID), "WorkPoint", "'1001'"))["message"]);
            Assert.Equal("0", Col("SELECT COUNT(*) FROM ICSBidDocBD WHERE BidCode = @c", gone.Code));
            act["ID"] = d.ID; act["BidCode"] = d.Code;
            Assert.Equal("操作成功！", (string)admin.Post(P + "UpDateByDocNo", act)["message"]);
            Assert.Equal("操作成功！", (string)admin.Post(P + "UpDateByDocNo", act)["message"]);
            Assert.Equal("发布/2", Col("SELECT BidStatus + '/' + CONVERT(VARCHAR(5), ZTBCount) FROM ICSBidDoc WHERE BidCode = @c", d.Code));
            Assert.Equal("删除失败", (string)admin.Post(P + "DeleteBidDoc", D("keyValue", new JArray(d.ID), "WorkPoint", "'1001'"))["message"]);
            Assert.Equal("操作成功！", (string)admin.Post(P + "CloseBidding", act)["message"]);
            Assert.Equal("操作失败！", (string)admin.Post(P + "CloseBidding", act)["message"]);
            Assert.Equal("关闭", Col("SELECT BidStatus FROM ICSBidDoc WHERE BidCode = @c", d.Code));
        }

        private static bool Mailed(string to) { return Directory.GetFiles("/tmp/alvizo-mail").Any(f => File.ReadAllText(f).Contains("To: " + to)); }

        [Fact]
        public void Bid07_PushesBidToOAAndMailsVendors()
        {
            var admin = Admin(P + "ICSBicDoc_PubLish");
            Doc d = NewBid(admin);
            Assert.Equal("推送成功", (string)admin.Post(P + "SubmitOARejict", D("BidCode", d.Code, "WorkPoint", "1001"))["Result"]);
            Assert.True(d.Vendors.All(v => Mailed(v + "@test.local")));
            Site.Sql("UPDATE ICSBidDoc SET BidName = NULL WHERE BidCode = @c", new SqlParameter("@c", d.Code));
            Assert.Equal("推送内容缺少名称", (string)admin.Post(P + "SubmitOARejict", D("BidCode", d.Code, "WorkPoint", "1001"))["Result"]);
        }

        [Fact]
        public void Bid11_VendorDeclinesAndBuyerIsMailed()
        {
            var admin = Admin();
            Doc d = NewBid(admin);
            string buyer = Site.Unique("B");
            Site.Sql("INSERT INTO sys_SRM_User (F_Id, F_Account, F_RealName, F_Location, F_UserPassword, F_UserSecretkey, F_Email) VALUES (@c, @c, @c, '1001', '-', '-', @c + '@test.local')", new SqlParameter("@c", buyer));
            Site.Sql("UPDATE ICSBidDoc SET BidUser = @u WHERE BidCode = @c", new SqlParameter("@u", buyer), new SqlParameter("@c", d.Code));
            var v = Vend(d.Vendors[0], S + "ICSBidding_Seller");
            Assert.Equal("推送成功", (string)v.Post(S + "SellerSubmitOARejict", D("BidCode", d.Code, "WorkPoint", "1001"))["Status"]);
            Assert.Equal("拒绝投标", Col("SELECT Status FROM ICSBidDocGYS WHERE VenCode = @c", d.Vendors[0]));
            Assert.True(Mailed(buyer + "@test.local"));
        }

        [Fact]
        public void Bid08_EvaluatesAndAwardsLowestPrice()
        {
            var admin = Admin(P + "ICSBicDoc_AddFCS");
            Doc d = NewBid(admin);
            Quote(Vend(d.Vendors[0]), d, 5, 6);
            Quote(Vend(d.Vendors[1]), d, 4, 7);
            Assert.Contains("招标评估", admin.Page(P + "ICSBicDocByPU"));
            JArray ranks = Rows(admin, P + "GetBicDocByPU", "queryJson", new JObject { { "BidCode", d.Code } }, "WorkPoint", "'1001'", "sidx", "Price", "sord", "asc");
            Assert.Equal(new[] { "4:1", "5:2", "6:1", "7:2" }, ranks.Select(r => (decimal)r["Price"] + ":" + r["PriceRank"]));
            Assert.Equal("操作成功！", (string)admin.Post(P + "CloseBidding", D("ID", d.ID, "BidCode", d.Code, "WorkPoint", "'1001'"))["message"]);
            Assert.Equal(d.Vendors[1], Col("SELECT WinVenCode FROM ICSBidDocBD WHERE BidCode = @c AND InvCode = '" + d.Items.Min() + "'", d.Code));
            Assert.Equal(d.Vendors[0], Col("SELECT WinVenCode FROM ICSBidDocBD WHERE BidCode = @c AND InvCode = '" + d.Items.Max() + "'", d.Code));
        }

        [Fact]
        public void Bid09_VendorSeesInvitedBidsAndDocuments()
        {
            var admin = Admin();
            Doc d = NewBid(admin);
            admin.Upload(P + "UpLoadFileImport", D("BidCode", d.Code, "ID", d.ID), F("tender.pdf", "x"));
            var v = Vend(d.Vendors[0], S + "ICSBidding_Seller");
            Assert.Single(Rows(v, S + "GetGridJson", "queryJson", new JObject { { "BidCode", d.Code } }));
            Assert.Empty(Rows(Vend(Vendor()), S + "GetGridJson", "queryJson", new JObject { { "BidCode", d.Code } }));
            Assert.Equal(2, Rows(v, S + "GetSubGridJson", "STNO", d.Code, "WorkPoint", "1001").Count);
            Assert.Equal(1, (int)Rows(v, S + "SearchBidDocBDInfoByBidCodeSeller", "BidCode", d.Code, "WorkPoint", "1001")[0]["TBCount"]);
            Assert.Equal(2, Rows(v, S + "GetICSBidDocInfoSum", "BidCode", d.Code, "WorkPoint", "1001", "Status", "").Count);
            Assert.Equal("tender.pdf;", (string)Rows(v, S + "GetCGFile", "BidCode", d.Code, "WorkPoint", "1001")[0]["FileName"]);
            v.Upload(S + "UpLoadFileImport", D("BidCode", d.Code, "ID", ""), F("offer.pdf", "x"));
            Assert.Equal("不允许上传该类型的文件！", (string)v.Upload(S + "UpLoadFileImport", D("BidCode", d.Code, "ID", ""), F("offer.aspx", "x"))["message"]);
            Assert.Equal("不允许上传该类型的文件！", (string)v.Upload("/ALLARIX/BicDoc_Seller/UpLoadFileImport", D("BidCode", d.Code, "ID", ""), F("offer.aspx", "x"))["message"]);
            Assert.Equal("供应商V_offer.pdf;", (string)Rows(v, S + "GetVenDorFile", "BidCode", d.Code, "WorkPoint", "1001")[0]["FileName"]);
            Assert.Single(Rows(admin, S + "GetVenDorFileTB", "BidCode", d.Code, "WorkPoint", "1001"));
            Site.Sql("UPDATE sys_SRM_User SET F_RealName = N'张三' WHERE F_Account = @c", new SqlParameter("@c", d.Vendors[1]));
            var shortName = Vend(d.Vendors[1], S + "ICSBidding_Seller");
            Assert.Equal("上传成功！", (string)shortName.Upload(S + "UpLoadFileImport", D("BidCode", d.Code, "ID", ""), F("offer.pdf", "x"))["message"]);
            Assert.Equal("上传成功！", (string)shortName.Upload("/ALLARIX/BicDoc_Seller/UpLoadFileImport", D("BidCode", d.Code, "ID", ""), F("offer.pdf", "x"))["message"]);
        }

        [Fact]
        public void Bid10_VendorSavesSubmitsAndWithdraws()
        {
            var admin = Admin();
            Doc d = NewBid(admin);
            var v = Vend(d.Vendors[0]);
            string line = (string)Rows(v, S + "SearchBidDocBDInfoByBidCodeSeller", "BidCode", d.Code, "WorkPoint", "1001")[0]["ID"];
            Assert.Equal("单价必须大于0", (string)v.Post(S + "SaveForm", D("BidCode", d.Code, "BDID", line, "Price", "0", "WorkPoint", "1001"))["message"]);
            Assert.Equal("请先保存每行物料的报价", (string)v.Post(S + "SaveFormTiJiao", D("keyValue", "", "BidCode", d.Code, "TBCount", 1, "WorkPoint", "1001"))["message"]);
            Quote(v, d, 8, 9);
            Assert.Equal("已投标/1", Col("SELECT Status + '/' + CONVERT(VARCHAR(5), TBCount) FROM ICSBidDocGYS WHERE VenCode = @c", d.Vendors[0]));
            Assert.Equal("已提交，请先取消提交", (string)v.Post(S + "SaveForm", D("BidCode", d.Code, "BDID", line, "Price", "7", "WorkPoint", "1001"))["message"]);
            Assert.Equal("取消保存成功", (string)v.Post(S + "SaveFormQTiJiao", D("keyValue", "", "BidCode", d.Code))["message"]);
            Assert.Equal("保存成功", (string)v.Post(S + "SaveForm", D("BidCode", d.Code, "BDID", line, "Price", "7", "WorkPoint", "1001"))["message"]);
            Assert.Equal("未响应/保存", Col("SELECT g.Status + '/' + MIN(d.Status) FROM ICSBidDocGYS g INNER JOIN ICSBidInfoDetail d ON d.VenCode = g.VenCode WHERE g.VenCode = @c GROUP BY g.Status", d.Vendors[0]));
        }

        [Fact]
        public void Bid12_BidScreensSaveSubmitAndCancel()
        {
            var admin = Admin();
            Doc d = NewBid(admin);
            var v = Vend(d.Vendors[0], B + "ICSBiddingAdd_BidInfo");
            Assert.Contains("投标", v.Page(B + "ICSBidding_Bid"));
            Assert.Contains("投标明细", v.Page(B + "ICSBiddingAdd_Bid?BidCode=" + d.Code));
            Assert.Single(Rows(v, B + "GetGridJson", "queryJson", new JObject { { "BidCode", d.Code } }));
            Assert.Equal(2, Rows(v, B + "GetSubGridJson", "STNO", d.Code, "WorkPoint", "1001").Count);
            Assert.Equal(d.Vendors[0], (string)Rows(v, B + "SearchBidDocGYSInfoByBidCode", "BidCode", d.Code).Single()["VenCode"]);
            JArray lines = Rows(v, B + "SearchBidDocBDInfoByBidCode", "BidCode", d.Code);
            string l1 = (string)lines[0]["ID"], l2 = (string)lines[1]["ID"];
            Assert.Equal("保存成功", (string)v.Post(B + "SaveFormZB", D("BidCode", d.Code, "BDID", l1, "Price", "3.5", "WorkPoint", "1001"))["message"]);
            Assert.Equal(3.5m, (decimal)Rows(v, B + "GetBidInfoByBidCodeAndBDID", "BidCode", d.Code, "ID", l1, "WorkPoint", "1001").Single()["Price"]);
            Assert.Equal("保存", (string)Rows(v, B + "SearchBidDocBDInfoByBidCodeAndID", "BidCode", d.Code, "ID", l1, "WorkPoint", "1001").Single()["Status"]);
            Assert.Equal("保存成功", (string)v.Post(B + "SaveFormTiJiaoZB", D("BidCode", d.Code, "BDID", l2, "Price", "4", "WorkPoint", "1001"))["message"]);
            Assert.Equal("2", Col("SELECT COUNT(*) FROM ICSBidInfoDetail WHERE Status = N'提交' AND VenCode = @c", d.Vendors[0]));
            Assert.Equal("保存成功", (string)v.Post(B + "SaveFormQuX", D("BidCode", d.Code, "WorkPoint", "1001"))["message"]);
            Assert.Equal("本轮没有已提交的报价", (string)v.Post(B + "SaveFormQuX", D("BidCode", d.Code, "WorkPoint", "1001"))["message"]);
        }

        [Fact]
        public void Bid13_SummaryWithAColumnPerVendor()
        {
            var admin = Admin();
            Doc d = NewBid(admin);
            Quote(Vend(d.Vendors[0]), d, 5, 6);
            Quote(Vend(d.Vendors[1]), d, 4, 7);
            Assert.Equal(d.Vendors.OrderBy(x => x), Rows(admin, B + "SelectColumnName", "BidCode", d.Code).Select(c => (string)c["VenCode"]));
            Assert.Equal(4, Rows(admin, B + "GetListGridJsonTOZ", "BidCode", d.Code).Count);
            JArray sum = Rows(admin, B + "GetListGridJsonTOZSUM", "BidCode", d.Code, "sidx", "InvCode", "sord", "asc");
            Assert.Equal(new[] { 5m, 4m }, d.Vendors.Select(v => (decimal)sum[0][v]));
            Assert.Equal(new[] { 6m, 7m }, d.Vendors.Select(v => (decimal)sum[1][v]));
        }

        [Fact]
        public void Bid14_SubmitterAndZipDownload()
        {
            var admin = Admin(B + "ICSBiddingAdd_Bid");
            Doc d = NewBid(admin);
            Assert.Equal("admin", (string)Rows(admin, B + "GetECNSubmitPerson", "BidCode", d.Code).Single()["BidUser"]);
            admin.Upload(P + "UpLoadFileImport", D("BidCode", d.Code, "ID", d.ID), F("a.txt", "aaa"), F("b.txt", "bbb"));
            byte[] zip = admin.PostBytes(B + "DownloadFile", D("BidCode", d.Code));
            Assert.Equal("PK", Encoding.ASCII.GetString(zip, 0, 2));
            using (var z = new System.IO.Compression.ZipArchive(new MemoryStream(zip)))
                Assert.Equal(new[] { "a.txt", "b.txt" }, z.Entries.Select(e => e.Name).OrderBy(n => n));
        }

        [Fact]
        public void Bid15_ResultsPerLineItemAndVendor()
        {
            var admin = Admin(P + "ICSBicDoc_AddFCS");
            Doc d = NewBid(admin);
            Quote(Vend(d.Vendors[0]), d, 5, 6);
            Quote(Vend(d.Vendors[1]), d, 4, 7);
            admin.Post(P + "CloseBidding", D("ID", d.ID, "BidCode", d.Code, "WorkPoint", "'1001'"));
            foreach (string page in new[] { "BidResult", "BidResultAdd", "BidResultDetail" })
                Assert.Contains("招标结果", admin.Page(R + page + "?BidCode=" + d.Code));
            Assert.Single(Rows(admin, R + "GetGrid", "queryJson", new JObject { { "BidCode", d.Code } }));
            JArray lines = Rows(admin, R + "GetSubGridJsonResult", "BidCode", d.Code, "WorkPoint", "1001", "sidx", "InvCode", "sord", "asc");
            Assert.Equal(new[] { 40m, 120m }, lines.Select(l => (decimal)l["Amount"]));
            Assert.Equal(2, Rows(admin, R + "GetSubGridJson", "BidCode", d.Code).Count);
            Assert.Equal("关闭", (string)Rows(admin, R + "GetICSBidDocInfo", "BidCode", d.Code, "WorkPoint", "1001").Single()["BidStatus"]);
            Assert.Equal(160m, Rows(admin, R + "BidResultINVENTORY", "BidCode", d.Code, "WorkPoint", "1001").Sum(r => (decimal)r["Amount"]));
            JArray ven = Rows(admin, R + "BidResultVendor", "BidCode", d.Code, "WorkPoint", "1001", "sidx", "VenCode", "sord", "asc");
            Assert.Equal(new[] { 120m, 40m }, d.Vendors.Select(v => (decimal)ven.Single(x => (string)x["VenCode"] == v)["Amount"]));
        }

        [Fact]
        public void Bid16_QuoteRoundsHistoryAndChart()
        {
            var admin = Admin(P + "ICSBicDoc_PubLish");
            Doc d = NewBid(admin, vendors: 1);
            Quote(Vend(d.Vendors[0]), d, 9, 9);
            admin.Post(P + "UpDateByDocNo", D("ID", d.ID, "BidCode", d.Code, "WorkPoint", "'1001'"));
            Quote(Vend(d.Vendors[0]), d, 8, 7);
            foreach (string page in new[] { "BidCourse", "BidCourseAdd", "BidCourseDetail", "BidCourseSearch", "BidCourseHistory", "BidCourseZSum" })
                Assert.Contains("报价", admin.Page(R + page));
            Assert.Single(Rows(admin, R + "GetGridCourse", "queryJson", new JObject { { "BidCode", d.Code } }));
            Assert.Equal(new[] { 9m, 7m }, Rows(admin, R + "GetSubGridJsonCourse", "BidCode", d.Code, "WorkPoint", "1001", "sidx", "TBCount", "sord", "asc").Select(r => (decimal)r["MinPrice"]));
            string inv = d.Items.Min(), bd = Col("SELECT ID FROM ICSBidDocBD WHERE InvCode = @c", inv);
            Assert.Equal(inv, (string)Rows(admin, R + "GetBidCourseInfo", "BidCode", d.Code, "WorkPoint", "1001", "ID", bd).Single()["InvCode"]);
            JArray quotes = Rows(admin, R + "GetSubGridJsonCourseInfo", "BidCode", d.Code, "WorkPoint", "1001", "ID", bd);
            Assert.Equal(2, quotes.Count);
            Assert.Equal(new[] { 9m, 8m }, Rows(admin, R + "BidCourseHistoryInfo", "BidCode", d.Code, "WorkPoint", "1001", "InfoID", quotes[0]["ID"], "BDID", bd, "sidx", "TBCount", "sord", "asc").Select(r => (decimal)r["Price"]));
            Assert.Equal(2, Rows(admin, R + "BidCourseHistoryInfoInvCode", "BidCode", d.Code, "WorkPoint", "1001", "ID", "").Count);
            Assert.Equal(new[] { "1:9", "2:8" }, Rows(admin, R + "BidCourseHistoryInfoCahrs", "BidCode", d.Code, "WorkPoint", "1001", "ID", "", "InvCode", inv).Select(r => r["TBCount"] + ":" + (decimal)r["Price"]));
        }

        [Fact]
        public void Bid17_ExportsTheBidReport()
        {
            var admin = Admin(R + "BidResult");
            Doc d = NewBid(admin);
            Quote(Vend(d.Vendors[0]), d, 5, 6);
            admin.Post(P + "CloseBidding", D("ID", d.ID, "BidCode", d.Code, "WorkPoint", "'1001'"));
            byte[] xls = admin.PostBytes(R + "ExportAll", D("BidCode", d.Code, "BeginDate", "2026-01-01", "EndDate", "2026-01-01", "selShow", "1"));
            ISheet sheet = new HSSFWorkbook(new MemoryStream(xls)).GetSheetAt(0);
            Assert.Equal("招标单号", sheet.GetRow(0).GetCell(0).StringCellValue);
            Assert.Equal(2, sheet.LastRowNum);
            Assert.Equal(d.Vendors[0], sheet.GetRow(1).GetCell(6).StringCellValue);
        }

        [Fact]
        public void DuplicateBidCodeAndUnknownItemAreRefused()
        {
            var admin = Admin();
            Doc d = NewBid(admin, publish: false);
            Assert.Equal("招标单号已存在！", (string)Save(admin, d.Code, d.Items, d.Vendors)["message"]);
            Assert.Equal("物料 X" + d.Code + " 不存在！", (string)Save(admin, Site.Unique("ZB"), new[] { "X" + d.Code }, d.Vendors)["message"]);
        }

        [Fact]
        public void OnlyInvitedVendorsBidWhileTheBidIsOpen()
        {
            var admin = Admin();
            Doc d = NewBid(admin);
            string line = Col("SELECT MIN(ID) FROM ICSBidDocBD WHERE BidCode = @c", d.Code);
            var outsider = Vend(Vendor());
            Assert.Equal("未被邀请参加此招标", (string)outsider.Post(S + "SaveForm", D("BidCode", d.Code, "BDID", line, "Price", "1", "WorkPoint", "1001"))["message"]);
            var v = Vend(d.Vendors[0]);
            Quote(v, d, 1, 2);
            Assert.Equal("已有报价，不能删除", (string)admin.Post(P + "DeleteBD", D("keyValue", new JArray(line), "WorkPoint", "1001"))["message"]);
            admin.Post(P + "CloseBidding", D("ID", d.ID, "BidCode", d.Code, "WorkPoint", "'1001'"));
            Assert.Equal("招标未发布或已截止，不能投标", (string)v.Post(S + "SaveFormQTiJiao", D("keyValue", "", "BidCode", d.Code))["message"]);
        }

        [Fact]
        public void AllarixPagesAnswerWithTheirOwnKeys()
        {
            var admin = Admin("/ALLARIX/BicDoc_Publish/ICSBicDocAdd_PubLish");
            Doc d = NewBid(admin);
            Assert.Contains("招标书发布", admin.Page("/ALLARIX/BicDoc_Publish/ICSBicDoc_PubLish"));
            Assert.StartsWith("ZB", (string)admin.Get("/ALLARIX/BicDoc_Publish/GetBidCode", D("WorkPoint", "1001", "Vendor", ""))["number"]);
            JToken page2 = admin.Get("/ALLARIX/BicDoc_Publish/GetBidDocBDInfoByBidCode", D("queryJson", new JObject { { "BidCode", d.Code } }, "WorkPoint", "1001", "rows", 1, "page", 2));
            Assert.Equal(2, (int)page2["records"]);
            Assert.Equal(d.Items.Max(), (string)page2["rows"].Single()["InvCode"]);
            Assert.Equal("只可以选择Excel(.xls .xlsx)文件", (string)admin.Upload("/ALLARIX/BicDoc_Publish/UploadFile", D("ID", d.ID, "BidCode", d.Code, "WorkPoint", "1001"), F("lines.txt", "x"))["success"]);
            var v = Vend(d.Vendors[0], "/ALLARIX/BicDoc_Seller/ICSBiddingAdd_Seller");
            Assert.Single(v.Get("/ALLARIX/BicDoc_Seller/GetCGFile", D("BidCode", d.Code, "WorkPoint", "1001"))["ICSBidDocInfoSum"]);
        }
    }
}
