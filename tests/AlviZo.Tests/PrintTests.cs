using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Xunit;

namespace AlviZo.Tests
{
    /// <summary>LOT-12 to LOT-17: label printing from configured labels, print status, certificate verification.</summary>
    public class PrintTests
    {
        private static readonly string Lable = new JObject { { "Sys_LablesID", "lable-lot" } }.ToString();

        private static JArray MakeLots(Site site, out string po)
        {
            site.Page("/SRM/CreateItemLot/Index");
            po = LotTests.Order(Site.Unique("INV"), false, 10);
            LotTests.Submit(site, "/SRM/CreateItemLot/", po, "1", LotTests.Lots(4, "P1", 6, "P1"));
            var lots = site.Get("/SRM/CreateItemLot/GetSubGridJsonByCreate", new Dictionary<string, string> { { "POCode", po }, { "PORow", "1" }, { "WorkPoint", "1001" } });
            site.Page("/SRM/Print/PrintView");
            return (JArray)lots["rows"];
        }

        private static string Data(Site site, JObject answer)
        {
            string url = Encoding.UTF8.GetString(Convert.FromBase64String((string)answer["strPrintData"]));
            return (string)JObject.Parse(site.GetText(url))["PrintData"][0];
        }

        [Fact]
        public void LableTypesLablesAndLookupsAnswer()
        {
            var site = Site.LogIn();
            Assert.Contains("条码", site.GetText("/SRM/Print/GetLableType"));
            Assert.Equal("lable-lot", (string)JArray.Parse(site.GetText("/SRM/Print/GetSys_LablesID?LableType=" + Uri.EscapeDataString("条码")))[0]["ID"]);
            Assert.Contains("lds-lot", site.GetText("/SRM/Print/GetLableSourceID"));
            string col = Site.Unique("C");
            Site.Sql("INSERT INTO ICSColumnEnable (ID, TableCode, ColCode, ColName, Enable, WorkPoint) VALUES (@ID, 'ICSInventoryLot', @ID, N'颜色', '1', '1001')", new SqlParameter("@ID", col));
            Assert.Equal("颜色", (string)site.Get("/SRM/Print/GetCnValue?Code=" + col)["data"]);
            Assert.Equal("编号NOPEX不存在！", (string)site.Get("/SRM/Print/GetCnValue?Code=NOPEX")["message"]);
            Assert.Contains(col, site.GetText("/SRM/Print/SelectColumnName"));
            string po;
            JArray lots = MakeLots(site, out po);
            var moid = JArray.Parse(site.GetText("/SRM/Print/GetItemDetailsMoid?keyValue=" + Uri.EscapeDataString("\"" + lots[0]["LotNo"] + "\"")));
            Assert.Equal(po, (string)moid[0]["TransCode"]);
        }

        [Fact]
        public void ConfiguredLableIsPrintedAndTasksRecorded()
        {
            var site = Site.LogIn();
            string po;
            JArray lots = MakeLots(site, out po);
            string ids = string.Join(",", lots.Select(l => "'" + l["ID"] + "'"));
            var r = site.Post("/SRM/Print/PrintItemLot", new Dictionary<string, string> { { "keyValue", Lable }, { "Parameter", "{" + ids + "}}" } });
            Assert.Contains(po + "0001002", Data(site, r));
            Assert.Equal(2, Convert.ToInt32(Site.Sql("SELECT COUNT(*) FROM Sys_LableTask WHERE ValueParameters IN (@A, @B) AND LableCode = 'LOT' AND WorkPoint = '1001'",
                new SqlParameter("@A", (string)lots[0]["ID"]), new SqlParameter("@B", (string)lots[1]["ID"]))));
            r = site.Post("/SRM/Print/PrintByLot", new Dictionary<string, string> { { "keyValue", Lable }, { "Parameter", "{" + ids + "}}" } });
            Assert.Contains(po + "0001001", Data(site, r));
            Assert.Equal("admin", (string)Site.Sql("SELECT LastPrintUser FROM ICSInventoryLot WHERE ID = @ID AND PrintTimes = 1", new SqlParameter("@ID", (string)lots[0]["ID"])));
            foreach (var action in new[] { new[] { "PrintItemLotTwoPrint", "{", "}}" }, new[] { "BQPrintItemLot", "{{", "}" }, new[] { "PrintByStatements", "{{", "}" } })
                Assert.Contains(po + "0001002", Data(site, site.Post("/SRM/Print/" + action[0], new Dictionary<string, string> { { "keyValue", Lable }, { "Parameter", action[1] + ids + action[2] } })));
            var apply = new JArray(new JObject { { "ApplyCode", po }, { "LotNO", lots[1]["LotNo"] } });
            r = site.Post("/SRM/Print/DHPrintItemLot", new Dictionary<string, string> { { "keyValue", new JObject { { "Sys_LablesID", "lable-apply" } }.ToString() }, { "Parameter", apply.ToString() } });
            string data = Data(site, r);
            Assert.Contains((string)lots[1]["LotNo"], data);
            Assert.DoesNotContain((string)lots[0]["LotNo"] + "<", data);
            string quoted = "AP'" + Site.Unique("");
            Site.Sql("UPDATE ICSInventoryLotDetail SET TransCode = @T WHERE LotNo = @L", new SqlParameter("@T", quoted), new SqlParameter("@L", (string)lots[0]["LotNo"]));
            apply = new JArray(new JObject { { "ApplyCode", quoted }, { "LotNO", lots[0]["LotNo"] } });
            r = site.Post("/SRM/Print/DHPrintItemLot", new Dictionary<string, string> { { "keyValue", new JObject { { "Sys_LablesID", "lable-apply" } }.ToString() }, { "Parameter", apply.ToString() } });
            Assert.Contains((string)lots[0]["LotNo"], Data(site, r)); // an apply code with an apostrophe is printed as it is
        }

        [Fact]
        public void RowsFromThePageArePrintedAsGiven()
        {
            var site = Site.LogIn();
            site.Page("/SRM/Print/PrintViewBySession");
            var rows = new JArray(new JObject { { "LotNo", "L-A" }, { "Code", "PO1" }, { "Sequence", "1" } }, new JObject { { "LotNo", "L-B" }, { "Code", "PO1" }, { "Sequence", "1" } });
            string data = Data(site, site.Post("/SRM/Print/YLPrintItemLot", new Dictionary<string, string> { { "keyValue", Lable }, { "Parameter", rows.ToString() } }));
            Assert.Contains("L-A", data);
            Assert.Contains("L-B", data);
            Assert.Contains("L-B", Data(site, site.Post("/SRM/Print/BasePrintItemLot", new Dictionary<string, string> { { "keyValue", Lable }, { "Parameter", rows.ToString() } })));
            var pn = site.Post("/SRM/Print/PNPrintItemLot", new Dictionary<string, string> { { "keyValue", Lable }, { "Parameter", rows.ToString() } });
            Assert.NotEqual("", (string)pn["strPrintControlCookie"]);
            Assert.Contains("IsCheckInstall", site.GetText(Encoding.UTF8.GetString(Convert.FromBase64String((string)pn["strPrintData"]))));
            Assert.DoesNotContain("L-B", Data(site, pn));
        }

        [Fact]
        public void PrintStatusIsRecordedForAKnownLotOnly()
        {
            var site = Site.LogIn();
            string po;
            JArray lots = MakeLots(site, out po);
            var r = site.Get("/SRM/Print/updatePrintStatus?LotNo=" + lots[0]["LotNo"]);
            Assert.Equal("打印人、打印次数、打印时间更新成功！", (string)r["message"]);
            Assert.Equal(1, Convert.ToInt32(Site.Sql("SELECT PrintTimes FROM ICSInventoryLot WHERE ID = @ID", new SqlParameter("@ID", (string)lots[0]["ID"]))));
            Assert.Equal("error", (string)site.Get("/SRM/Print/updatePrintStatus?LotNo=NOLOT")["state"]);
        }

        /// <summary>A new vendor tied to a type with items A and B, A's certificate entered as on the certification page; returns the vendor.</summary>
        private static string Certificate(Site site)
        {
            string type = CertificationTests.TypeWithItems(site), ven = CertificationTests.Vendor();
            site.Post("/SRM/CertifiCation/SubmitCeriIFicate", VendorRegisterTests.Q("keyValue", new JArray(ven).ToString(), "keyValue2", new JArray(type).ToString(), "WorkPoint", "1001"));
            string item = (string)Site.Sql("SELECT ID FROM ICSCERTIFICATEITEMDETAIL WHERE VENDORCODE = @Ven AND CERTIFICATEITEMCODE = @Item", new SqlParameter("@Ven", ven), new SqlParameter("@Item", type + "A"));
            var cert = new JObject { { "CERTIFICATENO", "ISO-" + ven }, { "BEGINDATE", "2026-01-01" }, { "ENDDATE", "2028-12-31" } };
            Assert.Equal("保存成功！", (string)site.Post("/SRM/CertifiCation/SubmitCertificateItemDetail", VendorRegisterTests.Q("keyValue", cert.ToString(), "ItemID", item, "ID", ""))["message"]);
            return ven;
        }

        [Fact]
        public void CertificatesAreAuditedApprovedAndCancelled()
        {
            var site = Site.LogIn();
            site.Page("/SRM/Verification/Verification");
            string ven = Certificate(site);
            Func<JToken> grid = () => site.Get("/SRM/Verification/GetGridJson", new Dictionary<string, string> { { "queryJson", new JObject { { "VENDORCODE", ven }, { "TimeFrom", DateTime.Today.ToString("yyyy-MM-dd") } }.ToString() } });
            var row = grid()["rows"].Single();
            Assert.Equal("项目A", (string)row["CERTIFICATEITEMNAME"]);
            Assert.Equal("待审核", (string)row["STATUSNAME"]);
            var keys = new Dictionary<string, string> { { "keyValue", new JArray(row["ID"]).ToString() }, { "WorkPoint", "1001" } };
            Assert.Equal("请先初审！", (string)site.Post("/SRM/Verification/AuditJL", keys)["message"]);
            Assert.Equal("操作成功！", (string)site.Post("/SRM/Verification/Audit", keys)["message"]);
            Assert.Equal("操作成功！", (string)site.Post("/SRM/Verification/AuditJL", keys)["message"]);
            Assert.Equal("已审核", (string)grid()["rows"][0]["STATUSNAME"]);
            var cancel = new Dictionary<string, string>(keys) { { "VENDORCODE", ven }, { "Type", "2" }, { "Remark", "证书过期" } };
            Assert.Equal("操作成功！", (string)site.Post("/SRM/Verification/CancelAudit", cancel)["message"]);
            Assert.Equal("证书过期", (string)grid()["rows"][0]["REMARK"]);
            Assert.Equal("1", (string)grid()["rows"][0]["STATUS"]);
            var again = new JObject { { "CERTIFICATENO", "ISO2-" + ven }, { "BEGINDATE", "2026-01-01" }, { "ENDDATE", "2029-12-31" } };
            site.Post("/SRM/CertifiCation/SubmitCertificateItemDetail", VendorRegisterTests.Q("keyValue", again.ToString(), "ItemID", (string)row["ID"], "ID", ""));
            Assert.Equal("待审核", (string)grid()["rows"][0]["STATUSNAME"]); // a re-entered certificate is reviewed again
        }

        [Fact]
        public void VerificationListIsExportedToExcel()
        {
            var site = Site.LogIn();
            site.Page("/SRM/Verification/Verification");
            string ven = Certificate(site);
            byte[] xls = site.PostBytes("/SRM/Verification/ExportAll", new Dictionary<string, string> { { "VENDORCODE", ven }, { "status", "0" } });
            Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }, xls.Take(4));
            Assert.Contains("ISO-" + ven, Encoding.Unicode.GetString(xls) + Encoding.ASCII.GetString(xls));
        }
    }
}
