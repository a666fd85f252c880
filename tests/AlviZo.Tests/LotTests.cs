using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Xunit;

namespace AlviZo.Tests
{
    /// <summary>LOT-01 to LOT-15: item lots (barcodes) of PO/OO lines and their printing.</summary>
    public class LotTests
    {
        /// <summary>Makes an item and an order (PO, or OO when oo) with one line per quantity; returns the order code.</summary>
        public static string Order(string inv, bool oo, params decimal[] qtys)
        {
            string code = Site.Unique(oo ? "OO" : "PO");
            Site.Sql("INSERT INTO ICSInventory (ID, InvCode, InvName, InvUnit, EffectiveDays, InvIQC, MTIME, WorkPoint) VALUES (@Inv, @Inv, N'螺丝', 'PCS', 30, '0', GETDATE(), '1001')", new SqlParameter("@Inv", inv));
            for (int i = 0; i < qtys.Length; i++)
                Site.Sql("INSERT INTO " + (oo ? "ICSOutsourcingOrder (ID, OOCode" : "ICSPurchaseOrder (ID, POCode") + @", Sequence, InvCode, Quantity, UnitPrice, PlanArriveDate, CreateDateTime, VenCode, CreatePerson, WorkPoint)
                    VALUES (@Code + '-' + @Seq, @Code, @Seq, @Inv, @Qty, 2.5, DATEADD(year, 1, GETDATE()), GETDATE(), 'V001', 'admin', '1001')",
                    new SqlParameter("@Code", code), new SqlParameter("@Seq", (i + 1).ToString()), new SqlParameter("@Inv", inv), new SqlParameter("@Qty", qtys[i]));
            return code;
        }

        public static string Lots(params object[] qtyBatch)
        {
            var a = new JArray();
            for (int i = 0; i < qtyBatch.Length; i += 2)
                a.Add(new JObject { { "Quantity", Convert.ToDecimal(qtyBatch[i]) }, { "ProductDate", "2026-12-01" }, { "BatchCode", (string)qtyBatch[i + 1] } });
            return a.ToString();
        }

        public static JObject Submit(Site site, string ctl, string code, string row, string lots, string isEable = "0", string action = "SubmitForm")
        {
            return site.Post(ctl + action, new Dictionary<string, string>
            {
                { "POCode", code }, { "PORow", row }, { "OOCode", code }, { "Sequence", row }, { "keyValue", lots }, { "WorkPoint", "1001" }, { "IsEable", isEable }
            });
        }

        private static JArray Rows(Site site, string url, string code, string row)
        {
            return (JArray)site.Get(url, new Dictionary<string, string> { { "POCode", code }, { "PORow", row }, { "OOCode", code }, { "Sequence", row }, { "WorkPoint", "1001" } })["rows"];
        }

        private static string Ids(JArray lots) { return "\"" + string.Join(",", lots.Select(l => "'" + l["ID"] + "'")) + ",\""; }

        [Fact]
        public void EveryLotAndPrintPageOpens()
        {
            var site = Site.LogIn();
            string home = site.Page("/Home/Index");
            foreach (string page in new[] { "SRM/CreateItemLot/Index", "SRM/CreateItemLot/IndexByBB", "SRM/CreateItemLot/Form2", "SRM/CreateItemLot/FormByYL",
                "KBSSRM/CreateItemLot/Index", "KBSSRM/CreateItemLot/IndexByBB", "KBSSRM/CreateItemLot/Form2", "KBSSRM/CreateItemLot/FormByYL",
                "ALLARIX/CreateItemLot/Index", "ALLARIX/CreateItemLot/IndexByBB", "ALLARIX/CreateItemLot/Form2", "ALLARIX/CreateItemLot/FormByYL",
                "SRM/DXCreateItemLot/Index", "SRM/DXCreateItemLot/Form2", "SRM/DXCreateItemLot/Form3", "SRM/DXCreateItemLot/Form4",
                "SRM/DHCreateItemLot/Index", "SRM/DHCreateItemLot/Form2", "SRM/DHCreateItemLot/Form3", "SRM/DHCreateItemLot/Form4",
                "SRM/Print/PrintView", "SRM/Print/PrintViewByLot", "SRM/Print/PrintViewBySession", "SRM/Verification/Verification" })
            {
                Assert.Contains("srm.", site.Page("/" + page));
                if (!page.Contains("Form")) Assert.Contains("/" + page, home);
            }
        }

        [Fact]
        public void PoLinesAreListedLotsGeneratedAndListed()
        {
            var site = Site.LogIn();
            site.Page("/SRM/CreateItemLot/Index");
            string inv = Site.Unique("INV"), po = Order(inv, false, 100, 50);
            var grid = site.Get("/SRM/CreateItemLot/GetGridJson", new Dictionary<string, string> { { "queryJson", new JObject { { "Code", po } }.ToString() }, { "rows", "20" }, { "page", "1" } });
            Assert.Equal(2, (int)grid["records"]);
            Assert.Equal("生成成功！", (string)Submit(site, "/SRM/CreateItemLot/", po, "1", Lots(30, "B1", 30, "B1"))["message"]);
            JArray lots = Rows(site, "/SRM/CreateItemLot/GetSubGridJsonByCreate", po, "1");
            Assert.Equal(new[] { po + "0001001", po + "0001002" }, lots.Select(l => (string)l["LotNo"]));
            Assert.Equal("B1", (string)lots[0]["BatchCode"]);
            var sub = site.Get("/SRM/CreateItemLot/GetSubGridJson", new Dictionary<string, string> { { "POCode", po }, { "PORow", "1" }, { "WorkPoint", "1001" }, { "rows", "1" }, { "page", "2" } });
            Assert.Equal(2, (int)sub["records"]);
            var bb = site.Get("/SRM/CreateItemLot/GetGridJsonByBB", new Dictionary<string, string> { { "queryJson", new JObject { { "Code", po } }.ToString() } });
            Assert.Equal(60m, (decimal)bb["rows"].Single()["LotQuantity"]);
        }

        [Fact]
        public void MoreThanTheOpenQuantityOrNoBatchWhenRequiredIsRefused()
        {
            var site = Site.LogIn();
            site.Page("/SRM/CreateItemLot/Index");
            string po = Order(Site.Unique("INV"), false, 10);
            Assert.Equal("生成失败！", (string)Submit(site, "/SRM/CreateItemLot/", po, "1", Lots(6, "B", 6, "B"))["message"]);
            Assert.Equal("生成失败！", (string)Submit(site, "/SRM/CreateItemLot/", po, "1", Lots(6, ""), "1")["message"]);
            Assert.Equal(0, Convert.ToInt32(Site.Sql("SELECT COUNT(*) FROM ICSInventoryLotDetail WHERE TransCode = @Code", new SqlParameter("@Code", po))));
        }

        [Fact]
        public void KbssrmBatchGeneratesForSeveralLines()
        {
            var site = Site.LogIn();
            site.Page("/KBSSRM/CreateItemLot/IndexByBB");
            string po = Order(Site.Unique("INV"), false, 10, 20);
            var lines = new JArray(new JObject { { "Type", "1" }, { "Code", po }, { "Row", "1" }, { "WorkPoint", "1001" }, { "Quantity", 10 }, { "BatchCode", "K1" } },
                new JObject { { "Type", "1" }, { "Code", po }, { "Row", "2" }, { "WorkPoint", "1001" }, { "Quantity", 20 }, { "BatchCode", "K1" } });
            Assert.Equal("生成成功！", (string)site.Post("/KBSSRM/CreateItemLot/BatchSubmitForm", new Dictionary<string, string> { { "keyValue", lines.ToString() } })["message"]);
            var grid = site.Get("/KBSSRM/CreateItemLot/GetGridJson", new Dictionary<string, string> { { "queryJson", new JObject { { "Code", po } }.ToString() } });
            Assert.Equal(2, (int)grid["records"]);
            Assert.All(grid["rows"], r => Assert.Equal((decimal)r["Quantity"], (decimal)r["LotQuantity"]));
        }

        [Fact]
        public void AllarixLotsJoinTheAsnLineAndCannotThenBeDeleted()
        {
            var site = Site.LogIn();
            site.Page("/ALLARIX/CreateItemLot/Index");
            string po = Order(Site.Unique("INV"), false, 10), asn = Site.Unique("ASN");
            var r = site.Post("/ALLARIX/CreateItemLot/SubmitForm", new Dictionary<string, string>
                { { "POCode", po }, { "PORow", "1" }, { "ASCode", asn }, { "ASRow", "1" }, { "keyValue", Lots(4, "A1") }, { "WorkPoint", "1001" }, { "IsEable", "0" } });
            Assert.Equal("生成成功！", (string)r["message"]);
            Assert.Equal(po + "0001001", (string)Site.Sql("SELECT LotNo FROM ICSASNDetail WHERE ASNCode = @A", new SqlParameter("@A", asn)));
            JArray lots = Rows(site, "/ALLARIX/CreateItemLot/GetSubGridJsonByCreate", po, "1");
            var del = site.Post("/ALLARIX/CreateItemLot/DeleteItemLot", new Dictionary<string, string> { { "keyValue", Ids(lots) }, { "WorkPoint", "\"1001\"" } });
            Assert.Equal("条码已生成送货单，不能删除！", (string)del["message"]);
        }

        [Fact]
        public void OutsourcingLotsAreGeneratedListedAndDeleted()
        {
            var site = Site.LogIn();
            site.Page("/SRM/DXCreateItemLot/Index");
            string oo = Order(Site.Unique("INV"), true, 8);
            Assert.Equal("生成成功！", (string)Submit(site, "/SRM/DXCreateItemLot/", oo, "1", Lots(3, "W1", 5, "W1"), "0", "SubmitFormWeiWai")["message"]);
            var grid = site.Get("/SRM/DXCreateItemLot/GetGridJsonWeiWai", new Dictionary<string, string> { { "queryJson", new JObject { { "Code", oo } }.ToString() } });
            Assert.Equal(8m, (decimal)grid["rows"].Single()["LotQuantity"]);
            JArray lots = Rows(site, "/SRM/DXCreateItemLot/GetSubGridJsonByCreateWeiWaiByMore", oo, "1");
            Assert.Equal(2, lots.Count);
            var del = site.Post("/SRM/DXCreateItemLot/DeleteItemLot", new Dictionary<string, string> { { "keyValue", Ids(lots) }, { "WorkPoint", "\"1001\"" } });
            Assert.Equal("删除成功！", (string)del["message"]);
            Assert.Empty(Rows(site, "/SRM/DXCreateItemLot/GetSubGridJsonByCreateWeiWai", oo, "1"));
        }

        [Fact]
        public void LinesWithoutBatchGetLotsWithoutBatchCode()
        {
            var site = Site.LogIn();
            site.Page("/SRM/DHCreateItemLot/Form3");
            string inv = Site.Unique("INV"), po = Order(inv, false, 5), batched = Order(Site.Unique("INV"), false, 5);
            Site.Sql("INSERT INTO ICSInventoryBatchEnable (ID, InvCode, WHCode, BatchEnable, WorkPoint) SELECT InvCode, InvCode, 'WH1', 1, WorkPoint FROM ICSPurchaseOrder WHERE POCode = @Code", new SqlParameter("@Code", batched));
            Func<string, int> listed = c => (int)site.Get("/SRM/DHCreateItemLot/GetGridJsonNOGK", new Dictionary<string, string> { { "queryJson", new JObject { { "Code", c } }.ToString() } })["records"];
            Assert.Equal(1, listed(po));
            Assert.Equal(0, listed(batched));
            Assert.Equal("生成成功！", (string)Submit(site, "/SRM/DHCreateItemLot/", po, "1", Lots(5, "IGNORED"), "0", "SubmitFormNOGK")["message"]);
            var sub = site.Get("/SRM/DHCreateItemLot/GetSubGridJsonNOGK", new Dictionary<string, string> { { "POCode", po }, { "PORow", "1" }, { "WorkPoint", "1001" } });
            Assert.Equal("", (string)sub["rows"][0]["BatchCode"]);
            var del = site.Post("/SRM/DHCreateItemLot/DeleteItemLotNOGK", new Dictionary<string, string> { { "keyValue", Ids((JArray)sub["rows"]) }, { "WorkPoint", "\"1001\"" } });
            Assert.Equal("删除成功！", (string)del["message"]);
        }

        [Fact]
        public void ItemSettingsAndOrderChecksAnswer()
        {
            var site = Site.LogIn();
            site.Page("/SRM/CreateItemLot/Index");
            string inv = Site.Unique("INV"), po = Order(inv, false, 10, 10);
            Submit(site, "/SRM/CreateItemLot/", po, "2", Lots(4, "VB7"));
            var q = new Dictionary<string, string> { { "InvCode", inv }, { "WorkPoint", "1001" } };
            Assert.Equal("VB7", (string)site.Get("/SRM/CreateItemLot/GetVendorLotNo", q)["vendorLotNo"]);
            Assert.Equal("VB7", (string)site.Get("/SRM/DXCreateItemLot/GetVendorBatchBYInvCodeZZ", q)["LotNo"]);
            Assert.Equal("1", (string)site.Get("/SRM/CreateItemLot/GetInventoryIsEnable", q)["IsEableCount"]);
            Assert.Equal("6.0000", site.GetText("/SRM/CreateItemLot/GetQiSetNum", new Dictionary<string, string> { { "keyValue", new JObject { { "Type", "1" }, { "Code", po }, { "Row", "2" }, { "WorkPoint", "1001" } }.ToString() } }));
            // line 1 is older and still open, so line 2 is not next in order
            Site.Sql("UPDATE ICSPurchaseOrder SET CreateDateTime = DATEADD(day, -1, CreateDateTime) WHERE POCode = @Code AND Sequence = '1'", new SqlParameter("@Code", po));
            Assert.Equal(po + "-1", (string)site.Get("/SRM/CreateItemLot/ISEableDDSX", new Dictionary<string, string>
                { { "VenCode", "V001" }, { "InvCode", inv }, { "WorkPoint", "1001" }, { "PODate", DateTime.Now.AddMinutes(1).ToString("yyyy-MM-dd HH:mm:ss") }, { "POCode", po }, { "Sequence", "2" } })["keyValue"]);
            Assert.True((bool)site.Get("/SRM/CreateItemLot/SeachPoArriveDate", new Dictionary<string, string> { { "Code", po }, { "Row", "1" }, { "Type", "1" } })["Enable"]);
            Assert.False((bool)site.Get("/SRM/CreateItemLot/GetInvBatchCardControl", new Dictionary<string, string> { { "InvCode", inv } })["IsControl"]);
            Assert.Contains(inv, site.GetText("/SRM/CreateItemLot/SeachCreateLotOrderByPO"));
            Assert.Contains(inv, site.GetText("/SRM/CreateItemLot/SelectICSInventoryEnable", new Dictionary<string, string> { { "BeginTime", DateTime.Today.ToString("yyyy-MM-dd") } }));
            Assert.Equal("", (string)site.Get("/SRM/CreateItemLot/ISPOBack")["keyValue"]);
            string ext = Site.Unique("E");
            Site.Sql("INSERT INTO ICSExtensionEnable (ID, ColCode, ColName, Enable, WorkPoint) VALUES (@ID, @ID, N'生效日起', '1', '1001')", new SqlParameter("@ID", ext));
            Assert.Contains("生效日起", site.GetText("/SRM/CreateItemLot/SelectICSExtensionEnable", new Dictionary<string, string> { { "BeginTime", ext }, { "EndTime", "EndTime" } }));
            Assert.StartsWith("[", site.GetText("/SRM/CreateItemLot/GetWWComplete", new Dictionary<string, string> { { "BeginTime", "2026-01-01" } }));
            string col = Site.Unique("C");
            Site.Sql("INSERT INTO ICSColumnEnable (ID, TableCode, ColCode, ColName, Enable, WorkPoint) VALUES (@ID, 'ICSInventoryLot', @ID, N'颜色', '0', '1001')", new SqlParameter("@ID", col));
            Assert.Contains(col, site.GetText("/SRM/CreateItemLot/GetLoadShowForColumn", new Dictionary<string, string> { { "WorkPoint", "1001" } }));
            Assert.DoesNotContain(col, site.GetText("/SRM/CreateItemLot/SelectICSColumnEnableForLotEnable", new Dictionary<string, string> { { "WorkPoint", "1001" } }));
        }

        private static JObject PrintFile(Site site, JObject answer, string key = "strPrintData")
        {
            string url = Encoding.UTF8.GetString(Convert.FromBase64String((string)answer[key]));
            Assert.Contains("/PrintTemp/PrintTemp", url);
            JObject file = JObject.Parse(site.GetText(url));
            Assert.StartsWith("http://", (string)file["CookieUrl"]["ServerUrl"]); // the control calls back to IsCheckInstall
            return file;
        }

        [Fact]
        public void LotLabelsArePrintedAndCounted()
        {
            var site = Site.LogIn();
            site.Page("/SRM/CreateItemLot/Index");
            string po = Order(Site.Unique("INV"), false, 10);
            Submit(site, "/SRM/CreateItemLot/", po, "1", Lots(4, "P1", 6, "P1"));
            JArray lots = Rows(site, "/SRM/CreateItemLot/GetSubGridJsonByCreate", po, "1");
            var r = site.Post("/SRM/CreateItemLot/PrintItemLot", new Dictionary<string, string> { { "keyValue", Ids(lots) }, { "WorkPoint", "\"1001\"" }, { "Type", "1" } });
            JObject file = PrintFile(site, r);
            Assert.Equal("ShowReport", (string)file["Method"]);
            Assert.NotEqual("", (string)file["ReportFileValue"]);
            Assert.Contains("V001_", (string)file["PrintData"][0]);
            Assert.Contains(po + "0001002", (string)file["PrintData"][0]);
            Assert.Contains("IsCheckInstall", (string)file["CookieUrl"]["ServerUrl"]);
            Assert.Equal(1, Convert.ToInt32(Site.Sql("SELECT MIN(PrintTimes) FROM ICSInventoryLot WHERE LotNo LIKE @L", new SqlParameter("@L", po + "%"))));
        }

        [Fact]
        public void EveryVariantPrintsPoAndOoLotsAndOrders()
        {
            var site = Site.LogIn();
            site.Page("/SRM/CreateItemLot/Index");
            string po = Order(Site.Unique("INV"), false, 10), oo = Order(Site.Unique("INV"), true, 10);
            Submit(site, "/SRM/CreateItemLot/", po, "1", Lots(5, "B", 5, ""));
            Submit(site, "/SRM/CreateItemLot/", oo, "1", Lots(5, "B", 5, ""), "0", "SubmitFormWeiWai");
            foreach (string ctl in new[] { "/SRM/CreateItemLot/", "/KBSSRM/CreateItemLot/", "/ALLARIX/CreateItemLot/", "/SRM/DXCreateItemLot/", "/SRM/DHCreateItemLot/" })
                foreach (var t in new[] { new[] { "1", po }, new[] { "2", oo } })
                {
                    string ids = Ids(Rows(site, ctl + "GetSubGridJsonByCreate" + (t[0] == "2" ? "WeiWai" : ""), t[1], "1"));
                    var r = site.Post(ctl + "PrintItemLot", new Dictionary<string, string> { { "keyValue", ids }, { "WorkPoint", "\"1001\"" }, { "Type", t[0] } });
                    string data = (string)PrintFile(site, r, ctl.Contains("KBS") ? "PrintData" : ctl.Contains("DH") ? "strData" : "strPrintData")["PrintData"][0];
                    Assert.Contains("_" + t[1] + "0001002</erweima>", data);
                    Assert.Contains("B_", data);
                    if (ctl.Contains("/CreateItemLot/"))
                    {
                        r = site.Post(ctl + "PrintPurchaseOrder", new Dictionary<string, string> { { "keyValue", "\"'" + t[1] + "',\"" }, { "Type", t[0] } });
                        Assert.Contains("<POCode>" + t[1], (string)PrintFile(site, r, ctl.Contains("KBS") ? "PrintData" : "strPrintData")["PrintData"][1]);
                    }
                }
        }

        [Fact]
        public void ShipmentLabelsArePrintedTwoUp()
        {
            var site = Site.LogIn();
            site.Page("/SRM/DHCreateItemLot/Form4");
            string po = Order(Site.Unique("INV"), false, 10);
            var ids = new List<string>();
            for (int i = 0; i < 3; i++)
            {
                ids.Add(Site.Unique("S"));
                Site.Sql(@"INSERT INTO ICSFinishedProductShipment (ID, InvCode, LotNo, TransCode, TransSequence, Quantity, ProductDate, EATTRIBUTE9, EATTRIBUTE10, WorkPoint)
                    SELECT @ID, InvCode, @ID, POCode, Sequence, 2, GETDATE(), 'LP1', 'E10', WorkPoint FROM ICSPurchaseOrder WHERE POCode = @Code", new SqlParameter("@ID", ids[i]), new SqlParameter("@Code", po));
            }
            string keys = "\"" + string.Join(",", ids.Select(i => "'" + i + "'")) + ",\"";
            foreach (string ctl in new[] { "DX", "DH" })
                foreach (string type in new[] { "3", "4" })
                {
                    var r = site.Post("/SRM/" + ctl + "CreateItemLot/PrintItemLot", new Dictionary<string, string> { { "keyValue", keys }, { "WorkPoint", "\"1001\"" }, { "Type", type } });
                    string data = (string)PrintFile(site, r, ctl == "DH" ? "strData" : "strPrintData")["PrintData"][0];
                    Assert.Contains("QRLotNo2", data);
                    Assert.Contains(ids[2], data);
                }
        }

        [Fact]
        public void PurchaseOrderIsPrintedWithItsLines()
        {
            var site = Site.LogIn();
            site.Page("/SRM/CreateItemLot/Index");
            string po = Order(Site.Unique("INV"), false, 10, 20);
            var r = site.Post("/KBSSRM/CreateItemLot/PrintPurchaseOrder", new Dictionary<string, string> { { "keyValue", "\"'" + po + "',\"" }, { "Type", "1" } });
            JObject file = PrintFile(site, r, "PrintData");
            Assert.Equal(2, ((JArray)file["PrintData"]).Count);
            Assert.Contains("管理员", (string)file["PrintData"][0]);
            Assert.Contains("<TaxPrice>50.0000</TaxPrice>", (string)file["PrintData"][1]);
        }

        [Fact]
        public void LabelsAndOrdersPrintForTheirOwnWorkPoint()
        {
            var site = Site.LogIn();
            site.Page("/SRM/CreateItemLot/Index");
            string inv = Site.Unique("INV"), po = Order(inv, false, 10);
            Submit(site, "/SRM/CreateItemLot/", po, "1", Lots(10, "B"));
            Site.Sql(@"INSERT INTO ICSWareHouseLotInfo (InvCode, WarehouseCode, LocationCode, Quantity, MTIME, WorkPoint) VALUES (@Inv, 'W1', 'ELSEWHERE', 5, DATEADD(day, -9, GETDATE()), 'WPX'),
                (@Inv, 'W1', 'HERE', 5, GETDATE(), '1001')", new SqlParameter("@Inv", inv));
            string ids = Ids(Rows(site, "/SRM/CreateItemLot/GetSubGridJsonByCreate", po, "1"));
            foreach (string ctl in new[] { "/SRM/", "/KBSSRM/", "/ALLARIX/" })
            {
                var r = site.Post(ctl + "CreateItemLot/PrintItemLot", new Dictionary<string, string> { { "keyValue", ids }, { "WorkPoint", "\"1001\"" }, { "Type", "1" } });
                Assert.Contains("<LocationCode>HERE</LocationCode>", (string)PrintFile(site, r, ctl.Contains("KBS") ? "PrintData" : "strPrintData")["PrintData"][0]);
            }
            // the same order code and line at another work point is not joined
            Site.Sql("INSERT INTO ICSPurchaseOrder (ID, POCode, Sequence, VenCode, InvCode, Quantity, WorkPoint) SELECT NEWID(), POCode, Sequence, 'VX', InvCode, Quantity, 'WPX' FROM ICSPurchaseOrder WHERE POCode = @C", new SqlParameter("@C", po));
            var dh = site.Post("/SRM/DHCreateItemLot/PrintItemLot", new Dictionary<string, string> { { "keyValue", ids }, { "WorkPoint", "\"1001\"" }, { "Type", "1" } });
            Assert.DoesNotContain("VX_", (string)PrintFile(site, dh, "strData")["PrintData"][0]);
            // a work point whose code has letters prints its own orders
            string wpaPo = Order(Site.Unique("INV"), false, 5);
            Site.Sql("UPDATE ICSPurchaseOrder SET WorkPoint = 'WPA' WHERE POCode = @C", new SqlParameter("@C", wpaPo));
            var wpa = Site.LogInAt("WPA");
            wpa.Page("/SRM/CreateItemLot/Index");
            foreach (string ctl in new[] { "/SRM/", "/KBSSRM/", "/ALLARIX/" })
            {
                var r = wpa.Post(ctl + "CreateItemLot/PrintPurchaseOrder", new Dictionary<string, string> { { "keyValue", "\"'" + wpaPo + "',\"" }, { "Type", "1" } });
                Assert.Contains("<POCode>" + wpaPo, (string)PrintFile(wpa, r, ctl.Contains("KBS") ? "PrintData" : "strPrintData")["PrintData"][1]);
            }
        }

        [Fact]
        public void PrintControlHeartbeatIsSeenForThirtySeconds()
        {
            var site = Site.LogIn();
            string cookie = Guid.NewGuid().ToString();
            Assert.Equal("NOT", site.GetText("/SRM/DXCreateItemLot/IsCheckInstall?checkInstall=" + cookie));
            site.GetText("/SRM/DXCreateItemLot/IsCheckInstall?cookie=" + cookie);
            Assert.Equal("PrintControlInstall", site.GetText("/SRM/DXCreateItemLot/IsCheckInstall?checkInstall=" + cookie));
            foreach (string ctl in new[] { "/ALLARIX/CreateItemLot/", "/SRM/CreateItemLot/", "/KBSSRM/CreateItemLot/", "/SRM/DHCreateItemLot/" })
                Assert.Equal("PrintControlInstall", site.GetText(ctl + "IsCheckInstall?checkInstall=" + cookie));
        }
    }
}
