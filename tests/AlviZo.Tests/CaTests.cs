using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Xunit;

namespace AlviZo.Tests
{
    /// <summary>CA-01 to CA-07: reconciliation statements from U8 receipt lines (vendor V001 at work point 1001).</summary>
    public class CaTests
    {
        private static Dictionary<string, string> D(params string[] kv)
        {
            var d = new Dictionary<string, string> { { "rows", "50" }, { "page", "1" } };
            for (int i = 0; i < kv.Length; i += 2) d[kv[i]] = kv[i + 1];
            return d;
        }

        private static JArray Rows(JToken grid) { return (JArray)grid["rows"]; }

        /// <summary>
        /// A PO of V001 with lines 1 (10 at 2.5) and 2 (5 at 4), received in U8 at the tax rate as the ERP holds it
        /// (receipt lines point at the PO lines by iPOsID = PODetailID); returns the receipt lines' AutoIDs.
        /// </summary>
        private static int[] Received(decimal tax, out string po)
        {
            po = Site.Unique("PO");
            string inv = Site.Unique("INV");
            int id = new Random(Guid.NewGuid().GetHashCode()).Next(1, int.MaxValue / 4);
            Site.Sql("INSERT INTO ICSInventory (ID, InvCode, InvName, WorkPoint) VALUES (@ID, @Inv, N'垫片', '1001')", new SqlParameter("@ID", Guid.NewGuid().ToString()), new SqlParameter("@Inv", inv));
            Site.Sql("INSERT INTO UFDATA_001.dbo.rdrecord01 (ID, cCode, dDate, cVenCode) VALUES (@I, @C, GETDATE(), 'V001')", new SqlParameter("@I", id), new SqlParameter("@C", "RK" + id));
            foreach (var l in new[] { new[] { 1m, 10m, 2.5m }, new[] { 2m, 5m, 4m } })
            {
                int n = (int)l[0];
                Site.Sql(@"INSERT INTO ICSPurchaseOrder (ID, POCode, Sequence, VenCode, InvCode, Quantity, UnitPrice, PODetailID, WorkPoint)
                    VALUES (@ID, @PO, @N, 'V001', @Inv, @Q, @P, @D, '1001')", new SqlParameter("@ID", Guid.NewGuid().ToString()), new SqlParameter("@PO", po),
                    new SqlParameter("@N", n.ToString()), new SqlParameter("@Inv", inv), new SqlParameter("@Q", l[1]), new SqlParameter("@P", l[2]), new SqlParameter("@D", id + n));
                Site.Sql(@"INSERT INTO UFDATA_001.dbo.rdrecords01 (AutoID, ID, cPOID, irowno, cInvCode, iQuantity, iPOsID, iTaxRate, iOriTaxPrice, iOriMoney, iOriSum)
                    VALUES (@A, @I, @PO, @N, @Inv, @Q, @A, @T, @TP, @M, @S)", new SqlParameter("@A", id + n), new SqlParameter("@I", id), new SqlParameter("@PO", po),
                    new SqlParameter("@N", n), new SqlParameter("@Inv", inv), new SqlParameter("@Q", l[1]), new SqlParameter("@T", tax),
                    new SqlParameter("@TP", l[2] * (1 + tax / 100)), new SqlParameter("@M", l[1] * l[2]), new SqlParameter("@S", l[1] * l[2] * (1 + tax / 100)));
            }
            return new[] { id + 1, id + 2 };
        }

        private static Site Vendor(string page = "/SRM/CAAdd/Index")
        {
            var site = Site.LogIn("V001", "vendor123");
            site.Page(page);
            return site;
        }

        private static string NewDocNo(Site site, string tax)
        {
            return (string)site.Get("/SRM/CAAdd/GetDocNo", D("Tax", tax, "WorkPoint", "1001", "Vendor", ""))["records"];
        }

        private static JObject Add(Site site, string doc, params int[] ids)
        {
            string json = new JArray(ids.Select(i => new JObject { { "AutoID", i } })).ToString();
            return site.Post("/SRM/CAAdd/SaveItemCode", D("queryJson", json, "DocNo", doc, "WorkPoint", "1001"));
        }

        /// <summary>A draft statement of V001 at 13% with both receipt lines of a new PO; sent when asked.</summary>
        private static string Composed(Site site, bool send, out string po)
        {
            int[] ids = Received(13m, out po);
            string doc = NewDocNo(site, "13");
            Assert.Equal("添加成功！", (string)Add(site, doc, ids)["message"]);
            if (send)
                Assert.Equal("修改成功！", (string)site.Post("/SRM/CAAdd/ISCA", D("queryJson", new JArray(doc).ToString(), "WorkPoint", "1001"))["message"]);
            return doc;
        }

        private static JArray Lines(Site site, string doc)
        {
            return Rows(site.Get("/SRM/CAManage/GetSubGridJson", D("ID", doc, "WorkPoint", "1001")));
        }

        private static string Status(string doc)
        {
            return (string)Site.Sql("SELECT Status FROM ICSCANew WHERE DocNo = @D", new SqlParameter("@D", doc));
        }

        [Fact]
        public void Ca01_VendorPicksReceiptLinesIntoAStatementPerTaxRate()
        {
            var site = Vendor();
            Assert.Equal("1", site.GetText("/SRM/CAAdd/GetVendorWorkPoint", D("WorkPoint", "1001")));
            string po;
            int[] ids = Received(13m, out po);
            string doc = NewDocNo(site, "13");
            Assert.StartsWith("CA" + DateTime.Now.ToString("yyyyMMdd"), doc);
            Assert.Equal(doc, NewDocNo(site, "13")); // the open draft of V001 at 13%
            site.Page("/SRM/CASelect/Index?DocNo=" + doc);
            var pick = D("queryJson", new JObject { { "DocNo", doc }, { "POCode", po } }.ToString(), "WorkPoint", "1001");
            Assert.Equal(ids, Rows(site.Get("/SRM/CASelect/GetInfoBySelectItemCode", pick)).Select(r => (int)r["AutoID"]));
            Assert.Equal("添加成功！", (string)Add(site, doc, ids)["message"]);
            var lines = Lines(site, doc);
            Assert.Equal(new[] { po + "/1/10/25", po + "/2/5/20" }, lines.Select(l => l["POCode"] + "/" + l["PORow"] + "/" + (decimal)l["Qty"] + "/" + (decimal)l["Amount"]));
            Assert.Equal(28.25m, (decimal)lines[0]["iOriSum"]);
            Assert.Empty(Rows(site.Get("/SRM/CASelect/GetInfoBySelectItemCode", pick)));
            // a buyer composes on the vendor's behalf
            var admin = Site.LogIn();
            admin.Page("/SRM/CAAdd/Index");
            Assert.Equal("0", admin.GetText("/SRM/CAAdd/GetVendorWorkPoint", D("WorkPoint", "1001")));
            var byPerson = admin.Get("/SRM/CAAdd/GetDocNoByPerson", D("SupplierCode", "V001", "Tax", "13", "WorkPoint", "1001"));
            Assert.Equal(doc, (string)byPerson["records"]);
            Assert.Equal("V001", (string)byPerson["VenCode"]);
        }

        [Fact]
        public void Ca01_LineOnAnotherStatementOrOfAnotherTaxIsRefused()
        {
            var site = Vendor();
            string po, po6;
            string sent = Composed(site, true, out po);
            string doc = NewDocNo(site, "13");
            Assert.NotEqual(sent, doc);
            int used = (int)Site.Sql("SELECT EATTRIBUTE1 FROM ICSCANewDetail WHERE DocNo = @D AND DocLineNo = 1", new SqlParameter("@D", sent));
            var again = Add(site, doc, used);
            Assert.Equal("error", (string)again["state"]);
            Assert.Equal("入库行" + used + "已在对账单中！", (string)again["message"]);
            int six = Received(6m, out po6)[0];
            Assert.Equal("入库行" + six + "的税率与对账单不符！", (string)Add(site, doc, six)["message"]);
        }

        [Fact]
        public void Ca02_LinesRemovedStatementWithdrawnAndDeleted()
        {
            var site = Vendor();
            string po;
            string doc = Composed(site, false, out po);
            var ids = Lines(site, doc).Select(l => (string)l["ID"]).ToList();
            Assert.Equal("删除成功！", (string)site.Post("/SRM/CAAdd/DeleteInfo", D("keyValue", new JArray(ids[0]).ToString(), "WorkPoint", "\"1001\""))["message"]);
            Assert.Single(Lines(site, doc));
            site.Post("/SRM/CAAdd/ISCA", D("queryJson", doc, "WorkPoint", "1001"));
            var locked = site.Post("/SRM/CAAdd/DeleteInfo", D("keyValue", new JArray(ids[1]).ToString(), "WorkPoint", "\"1001\""));
            Assert.Equal("对账单已发送，不能删除明细！", (string)locked["message"]);
            Assert.Equal("操作成功！", (string)site.Post("/SRM/CAAdd/DeleteDocNoSuit", D("keyValue", doc, "DeleteFlag", "2", "WorkPoint", "1001", "Tax", "13"))["message"]);
            Assert.Equal("0", Status(doc));
            var twice = site.Post("/SRM/CAAdd/DeleteDocNoSuit", D("keyValue", doc, "DeleteFlag", "2", "WorkPoint", "1001", "Tax", "13"));
            Assert.Equal("操作失败！：对账单" + doc + "不是已发送状态，不能撤回！", (string)twice["message"]);
            Assert.Equal("操作成功！", (string)site.Post("/SRM/CAAdd/DeleteDocNoSuit", D("keyValue", doc, "DeleteFlag", "1", "WorkPoint", "1001", "Tax", ""))["message"]);
            Assert.Null(Status(doc));
            Assert.Equal(0L, Convert.ToInt64(Site.Sql("SELECT COUNT(*) FROM ICSCANewDetail WHERE DocNo = @D", new SqlParameter("@D", doc))));
            Assert.Equal("对账单" + doc + "不存在！", (string)site.Post("/SRM/CAAdd/DeleteDocNo", D("keyValue", doc, "DeleteFlag", "1", "WorkPoint", "1001"))["message"]);
            Assert.Equal("error", (string)site.Post("/SRM/CAAdd/DeleteDocNoSuitBYX", D("keyValue", doc, "DeleteFlag", "", "WorkPoint", "1001"))["state"]);
            string other = Composed(site, false, out po);
            Assert.Equal("操作成功！", (string)site.Post("/SRM/CAAdd/DeleteDocNo", D("keyValue", other, "DeleteFlag", "1", "WorkPoint", "1001"))["message"]);
            Assert.Null(Status(other));
        }

        [Fact]
        public void Ca03_StatementIsSentOnlyWithLines()
        {
            var site = Vendor();
            string po;
            int[] ids = Received(13m, out po);
            string doc = NewDocNo(site, "13");
            var empty = site.Post("/SRM/CAAdd/ISCA", D("queryJson", new JArray(doc).ToString(), "WorkPoint", "1001"));
            Assert.Equal("对账单" + doc + "没有明细！", (string)empty["message"]);
            Add(site, doc, ids[0]);
            Assert.Equal("修改成功！", (string)site.Post("/SRM/CAAdd/ISCA", D("queryJson", new JArray(doc).ToString(), "WorkPoint", "1001"))["message"]);
            Assert.Equal("1", Status(doc));
            Assert.Equal("对账单" + doc + "已发送，不能修改！", (string)Add(site, doc, ids[1])["message"]);
        }

        [Fact]
        public void Ca04_VendorListsViewsSendsAndExports()
        {
            var site = Vendor("/SRM/CAManage/Index");
            site.Page("/SRM/CAManage/IndexByYL");
            string po;
            string doc = Composed(site, false, out po);
            var list = Rows(site.Get("/SRM/CAManage/GetGridJson", D("queryJson", new JObject { { "DocNo", doc } }.ToString())));
            Assert.Equal("0/2/13", list.Single()["Status"] + "/" + list.Single()["LineCount"] + "/" + (decimal)list.Single()["Tax"]);
            var lines = Rows(site.Get("/SRM/CAManage/GetSubGridJson_Add", D("queryJson", new JObject { { "DocNo", doc } }.ToString())));
            Assert.Equal(2, lines.Count);
            var receipt = Rows(site.Get("/SRM/CAManage/ChridenList", D("keyValue", (string)lines[1]["ID"], "WorkPoint", "1001")));
            Assert.Equal(5m, (decimal)receipt.Single()["iQuantity"]);
            Assert.Equal("操作成功！", (string)site.Post("/SRM/CAManage/UpDateByDocNo", D("keyValue", doc, "Status", "1", "WorkPoint", "1001"))["message"]);
            Assert.Equal("操作失败！", (string)site.Post("/SRM/CAManage/UpDateByDocNo", D("keyValue", doc, "Status", "1", "WorkPoint", "1001"))["message"]);
            Assert.Equal("0", (string)site.Get("/SRM/CAManage/CheckIsAll", D("STNO", doc))["success"]);
            byte[] xls = site.PostBytes("/SRM/CAManage/Export", D("DocNo", doc + ",", "WorkPoint", "1001"));
            Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }, xls.Take(4));
            Assert.Equal("删除成功！", (string)site.Post("/SRM/CAManage/DeleteDocNo", D("keyValue", doc, "WorkPoint", "1001"))["message"]);
        }

        [Fact]
        public void Ca05_BuyerReturnsConfirmsAndCannotDeleteConfirmed()
        {
            var vendor = Vendor();
            string po;
            string doc = Composed(vendor, true, out po);
            var admin = Site.LogIn();
            admin.Page("/SRM/CAManageAdmin/Index");
            admin.Page("/SRM/CAManageAdmin/CADetails");
            var list = Rows(admin.Get("/SRM/CAManageAdmin/GetGridJsonAdmin", D("queryJson", new JObject { { "DocNo", doc }, { "Status", "1" } }.ToString())));
            Assert.Equal("V001", (string)list.Single()["VenCode"]);
            var detail = admin.Get("/SRM/CAManageAdmin/GetGridJsonAdminDetail", D("queryJson", new JObject { { "POCode", po } }.ToString(), "WorkPoint", "1001"));
            Assert.Equal(2, (int)detail["records"]);
            Assert.Equal(2, Rows(admin.Get("/SRM/CAManageAdmin/GetSubGridJson", D("ID", doc, "WorkPoint", "1001"))).Count);
            Assert.Equal(2, Rows(admin.Get("/SRM/CAManageAdmin/GetSubGridJson_Add", D("queryJson", new JObject { { "DocNo", doc } }.ToString()))).Count);
            Assert.Equal("操作成功！", (string)admin.Post("/SRM/CAManageAdmin/UpDateByDocNoAdmin", D("keyValue", doc, "Status", "3", "WorkPoint", "1001"))["message"]);
            Assert.Equal("3", Status(doc));
            // a returned statement is not confirmed until the vendor sends it again
            Assert.Equal("操作失败！", (string)admin.Post("/SRM/CAManageAdmin/UpDateByDocNoAdmin", D("keyValue", doc, "Status", "2", "WorkPoint", "1001"))["message"]);
            vendor.Post("/SRM/CAAdd/ISCA", D("queryJson", doc, "WorkPoint", "1001"));
            Assert.Equal("操作成功！", (string)admin.Post("/SRM/CAManageAdmin/UpDateByDocNoAdmin", D("keyValue", doc, "Status", "2", "WorkPoint", "1001"))["message"]);
            Assert.Equal("1", (string)admin.Get("/SRM/CAManageAdmin/CheckIsAll", D("STNO", doc))["sat"]);
            Assert.Equal("对账单" + doc + "已确认，不能删除！", (string)admin.Post("/SRM/CAManageAdmin/DeleteDocNo", D("keyValue", doc, "WorkPoint", "1001"))["message"]);
        }

        [Fact]
        public void Ca06_StatementsArePrintedByVendorAndBuyer()
        {
            var vendor = Vendor("/SRM/CAManage/Index");
            string po1, po2;
            string doc1 = Composed(vendor, true, out po1), doc2 = Composed(vendor, true, out po2);
            var printed = vendor.Post("/SRM/CAManage/PrintItemLot", D("keyValue", "," + doc1 + "," + doc2 + ",", "WorkPoint", "1001"));
            string url = Encoding.UTF8.GetString(Convert.FromBase64String((string)printed["tofir"]));
            Assert.Matches("^http://127.0.0.1:8080/SRM/CAManage/PrintTemp/PrintTemp[0-9]+\\.txt$", url);
            Assert.StartsWith("http://", (string)vendor.Get(url.Substring(Site.BaseUrl.Length))["CookieUrl"]["ServerUrl"]);
            Assert.False((bool)printed["bIsInstallPrintControl"]);
            var admin = Site.LogIn();
            admin.Page("/SRM/CAManageAdmin/Index");
            var both = admin.Post("/SRM/CAManageAdmin/PrintItemLot", D("keyValue", "['" + doc1 + "','" + doc2 + "']", "WorkPoint", "\"1001\""));
            url = Encoding.UTF8.GetString(Convert.FromBase64String((string)both["strPrintData"]));
            string file = admin.GetText(url.Substring(Site.BaseUrl.Length));
            Assert.Contains(doc2, file);
            Assert.Contains(po2, file);
            Assert.Contains("28.25", file); // the receipt amount of line 1 joined from U8
            Assert.StartsWith("http://", (string)JObject.Parse(file)["CookieUrl"]["ServerUrl"]);
            string cookie = Guid.NewGuid().ToString();
            Assert.Equal("NOT", vendor.GetText("/SRM/CAManage/IsCheckInstall", D("checkInstall", cookie)));
            vendor.GetText("/SRM/CAManage/IsCheckInstall", D("cookie", cookie));
            Assert.Equal("PrintControlInstall", admin.GetText("/SRM/CAManageAdmin/IsCheckInstall", D("checkInstall", cookie)));
        }

        [Fact]
        public void Ca07_LotsPublishedForPoLineFromStatementPages()
        {
            var site = Vendor();
            string po;
            Received(13m, out po);
            string lotNo = (string)site.Get("/SRM/CAAdd/GetVendorLotNo", D("VenCode", "V001", "WorkPoint", "1001"))["records"];
            Assert.StartsWith("V001" + DateTime.Now.ToString("yyyyMMdd"), lotNo);
            var lots = new JArray(new JObject { { "Quantity", 4 }, { "VendorLotNo", lotNo } }).ToString();
            Assert.Equal("发布成功！", (string)site.Post("/SRM/CAAdd/SubmitForm", D("POCode", po, "PORow", "1", "keyValue", lots))["message"]);
            Assert.Equal(po + "-1-001", (string)Rows(site.Get("/SRM/CASelect/GetSubGridJsonByCreate", D("POCode", po, "PORow", "1"))).Single()["LotNo"]);
            Assert.StartsWith("V001", (string)site.Get("/SRM/CAManage/GetVendorLotNo", D("VenCode", "V001", "WorkPoint", "1001"))["rows"]);
            // only 5 of line 2 were ordered
            var tooMany = new JArray(new JObject { { "Quantity", 6 } }).ToString();
            Assert.Equal("发布失败！", (string)site.Post("/SRM/CASelect/SubmitForm", D("POCode", po, "PORow", "2", "keyValue", tooMany))["message"]);
            Assert.Equal("删除成功！", (string)site.Post("/SRM/CASelect/DeleteCartonNo", D("keyValue", Site.Unique("CT")))["message"]);
        }
    }
}
