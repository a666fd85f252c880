using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Text;
using Xunit;

namespace AlviZo.Tests
{
    /// <summary>ASN-01 to ASN-16: ASNs, cartons and containers (vendor V001 at work point 1001).</summary>
    public class AsnTests
    {
        private static Dictionary<string, string> D(params string[] kv)
        {
            var d = new Dictionary<string, string>();
            for (int i = 0; i < kv.Length; i += 2) d[kv[i]] = kv[i + 1];
            return d;
        }

        private static JArray Rows(JToken grid) { return (JArray)grid["rows"]; }

        /// <summary>A PO line 1 of 10 pieces of a new item for V001, as the PO module holds it.</summary>
        private static string NewPo()
        {
            string po = Site.Unique("PO"), inv = Site.Unique("INV");
            Site.Sql("INSERT INTO ICSInventory (ID, InvCode, InvName, InvUnit, WorkPoint) VALUES (@ID, @Inv, N'螺丝', 'PCS', '1001')",
                new SqlParameter("@ID", Guid.NewGuid().ToString()), new SqlParameter("@Inv", inv));
            Site.Sql(@"INSERT INTO ICSPurchaseOrder (ID, POCode, Sequence, VenCode, InvCode, Quantity, CreateDateTime, PlanArriveDate, WorkPoint)
                VALUES (@ID, @PO, '1', 'V001', @Inv, 10, GETDATE(), GETDATE(), '1001')", new SqlParameter("@ID", Guid.NewGuid().ToString()),
                new SqlParameter("@PO", po), new SqlParameter("@Inv", inv));
            return po;
        }

        private static Site Vendor(string page = "/SRM/ASNAdd/Index")
        {
            var site = Site.LogIn("V001", "vendor123");
            site.Page(page);
            return site;
        }

        private static JObject Publish(Site site, string po, params int[] qtys)
        {
            var lots = new JArray(qtys.Select(q => new JObject { { "Quantity", q }, { "VendorLotNo", "B" + q }, { "ProductDate", "2026-12-01" } }));
            return site.Post("/SRM/ASNAdd/SubmitForm", D("POCode", po, "PORow", "1", "keyValue", lots.ToString()));
        }

        private static List<string> Lots(Site site, string po)
        {
            var r = site.Get("/SRM/ASNAdd/GetSubGridJsonByCreate", D("POCode", po, "PORow", "1"));
            return Rows(r).Select(x => (string)x["LotNo"]).ToList();
        }

        private static string LotJson(IEnumerable<string> lots)
        {
            return new JArray(lots.Select(l => new JObject { { "LotNo", l } })).ToString();
        }

        /// <summary>An ASN of V001 with the two lots (4 + 6) of a new PO line.</summary>
        private static string NewAsn(Site site, out List<string> lots)
        {
            string po = NewPo();
            Publish(site, po, 4, 6);
            lots = Lots(site, po);
            string stno = (string)site.Get("/SRM/ASNAdd/GetSTNO", D("WorkPoint", "1001"))["STNO"];
            var saved = site.Post("/SRM/ASNAdd/SaveItemCode", D("queryJson", LotJson(lots), "STNO", stno, "WorkPoint", "\"1001\""));
            Assert.Equal("添加成功！", (string)saved["message"]);
            return stno;
        }

        private static string Status(string stno)
        {
            return (string)Site.Sql("SELECT Status FROM ICSASN WHERE STNO = @S", new SqlParameter("@S", stno));
        }

        private static JArray Lines(Site site, string stno)
        {
            return Rows(site.Get("/SRM/ASNManageAdmin/GetSubGridJson", D("STNO", stno, "WorkPoint", "1001", "rows", "50", "page", "1")));
        }

        [Fact]
        public void Asn05_LotsArePublishedForPoLineUpToItsQuantity()
        {
            var site = Vendor();
            string po = NewPo();
            string lotNo = (string)site.Get("/SRM/ASNAdd/GetVendorLotNo", D("VenCode", "V001", "WorkPoint", "1001"))["VendorLotNo"];
            Assert.StartsWith("V001" + DateTime.Now.ToString("yyyyMMdd"), lotNo);
            Assert.Equal("发布成功！", (string)Publish(site, po, 4, 6)["message"]);
            var lots = Rows(site.Get("/SRM/ASNAdd/GetSubGridJsonByCreate", D("POCode", po, "PORow", "1")));
            Assert.Equal(new[] { po + "-1-001", po + "-1-002" }, lots.Select(x => (string)x["LotNo"]));
            Assert.Equal("B6", (string)lots[1]["VenderLotNo"]);
            // the PO line has no quantity left
            Assert.Equal("发布失败！", (string)Publish(site, po, 1)["message"]);
            site.Page("/SRM/CartonNoAdd/Index");
            Assert.StartsWith("V001", (string)site.Get("/SRM/CartonNoAdd/GetVendorLotNo", D("VenCode", "V001", "WorkPoint", "1001"))["VendorLotNo"]);
            Assert.Equal(2, Rows(site.Get("/ALLARIX/ASNManage/GetSubGridJsonByCreate", D("POCode", po, "PORow", "1"))).Count);
        }

        [Fact]
        public void Asn01_02_VendorBuildsAsnFromLotsAndSeesItsLines()
        {
            var site = Vendor();
            List<string> lots;
            string stno = NewAsn(site, out lots);
            Assert.StartsWith("ASN" + DateTime.Now.ToString("yyyyMMdd"), stno);
            var list = Rows(site.Get("/SRM/ASNAdd/GetGridJson", D("queryJson", new JObject { { "STNO", stno } }.ToString(), "rows", "20", "page", "1")));
            Assert.Equal("V001", (string)list.Single()["VENDORCODE"]);
            Assert.Equal("0", (string)list.Single()["Status"]);
            var lines = Rows(site.Get("/SRM/ASNAdd/GetSubGridJson", D("queryJson", new JObject { { "STNO", stno } }.ToString(), "rows", "20", "page", "1")));
            Assert.Equal(lots, lines.Select(x => (string)x["LOTNO"]));
            Assert.Equal(10m, lines.Sum(x => (decimal)x["PLANQTY"]));
            var byCarton = site.Post("/SRM/ASNAdd/GetSubGridJson", D("CartonNo", stno, "WorkPoint", "1001", "rows", "20", "page", "1"));
            Assert.Equal(2, Rows(byCarton).Count);
            Assert.Contains(stno, site.GetText("/SRM/ASNAdd/GetASNCode", D("VenCode", "V001")));
            Assert.Contains("V001", site.GetText("/SRM/ASNAdd/GetVendor"));
            Assert.Contains("1001", site.GetText("/SRM/ASNAdd/GetVendors"));
            Assert.Contains("V001", site.GetText("/SRM/ASNAdd/GetVendorBYQcc"));
            Assert.Equal("[]", site.GetText("/SRM/ASNAdd/SelectICSColumnEnableForLotEnablebyASN", D("WorkPoint", "1001")));
            Assert.NotNull(site.Get("/SRM/ASNAdd/GetLoadShowForColumnByASN", D("WorkPoint", "1001"))["rows"]);
            Assert.StartsWith("ASN", (string)site.Get("/SRM/ASNAdd/GetSTNOByPerson", D("VenCode", "V001", "ExpArrivalDate", "2026-12-20", "WorkPoint", "1001"))["STNO"]);
        }

        [Fact]
        public void Asn02_LotAlreadyOnAnAsnIsRefused()
        {
            var site = Vendor();
            List<string> lots;
            NewAsn(site, out lots);
            var again = site.Post("/SRM/ASNAdd/SaveItemCode", D("queryJson", LotJson(lots.Take(1)), "STNO", Site.Unique("ASNX"), "WorkPoint", "\"1001\""));
            Assert.Equal("error", (string)again["state"]);
            Assert.Equal("批次" + lots[0] + "已在送货单中！", (string)again["message"]);
        }

        [Fact]
        public void Asn03_LinesRemovedAsnCancelledAndDeleted()
        {
            var site = Vendor();
            List<string> lots;
            string stno = NewAsn(site, out lots);
            var ids = Lines(site, stno).Select(x => (string)x["ID"]).ToList();
            Assert.Equal("删除成功！", (string)site.Post("/SRM/ASNAdd/DeleteItemLot", D("keyValue", new JArray(ids[0]).ToString(), "WorkPoint", "1001"))["message"]);
            Assert.Single(Lines(site, stno));
            Assert.Equal("删除成功！", (string)site.Post("/SRM/ASNAdd/DeleteInfo", D("keyValue", new JArray(ids[1]).ToString(), "WorkPoint", "1001"))["message"]);
            Assert.Empty(Lines(site, stno));
            site.Post("/SRM/ASNAdd/SaveItemCode", D("queryJson", LotJson(lots), "STNO", stno, "WorkPoint", "\"1001\""));
            Assert.Equal("操作成功！", (string)site.Post("/SRM/ASNAdd/DeleteSTNO", D("keyValue", stno, "WorkPoint", "1001", "DeleteFlag", "2", "EATTRIBUTE1", "取消"))["message"]);
            Assert.Equal("9", Status(stno));
            Assert.Equal("送货单" + stno + "已确认，不能删除！", (string)site.Post("/SRM/ASNAdd/DeleteSTNO", D("keyValue", stno, "WorkPoint", "1001", "DeleteFlag", "1", "EATTRIBUTE1", ""))["message"]);
            Assert.Equal("9", Status(stno)); // a cancelled ASN is not deleted
            var moved = site.Post("/SRM/ASNAdd/SaveItemCode", D("queryJson", LotJson(lots), "STNO", Site.Unique("ASNV"), "WorkPoint", "\"1001\""));
            Assert.Equal("success", (string)moved["state"]); // a cancelled ASN's lots go on another
            string other = NewAsn(site, out lots);
            Assert.Equal("操作成功！", (string)site.Post("/SRM/ASNAdd/DeleteSTNOBYX", D("keyValue", other, "DeleteFlag", "1", "WorkPoint", "1001", "EATTRIBUTE1", ""))["message"]);
            Assert.Null(Status(other));
            Assert.Empty(Lines(site, other));
        }

        /// <summary>Packs the lots of a new PO line into a new carton.</summary>
        private static string NewCarton(Site site, out List<string> lots)
        {
            string po = NewPo();
            Publish(site, po, 4, 6);
            lots = Lots(site, po);
            site.Page("/SRM/CartonNoAdd/Form");
            string carton = (string)site.Get("/SRM/CartonNoAdd/GetCartonNo", D("WorkPoint", "1001"))["CartonNo"];
            var packed = site.Post("/SRM/CartonNoAdd/SaveItemCode", D("queryJson", LotJson(lots), "CartonNo", carton, "WorkPoint", "1001,"));
            Assert.Equal("添加成功！", (string)packed["message"]);
            return carton;
        }

        [Fact]
        public void Asn04_CartonPopupAddsCartonLotsToAsn()
        {
            var site = Vendor();
            List<string> lots;
            string carton = NewCarton(site, out lots);
            site.Page("/SRM/ASNCartonSelect/Index");
            var cartons = Rows(site.Get("/SRM/ASNCartonSelect/GetCartonGridJson", D("queryJson", new JObject { { "CartonNo", carton } }.ToString(), "WorkPoint", "1001", "rows", "20", "page", "1")));
            Assert.Equal(2, (int)cartons.Single()["LotQty"]);
            Assert.Equal(lots, Rows(site.Get("/SRM/ASNCartonSelect/GetCartonSubGridJson", D("CartonNo", carton, "rows", "20", "page", "1"))).Select(x => (string)x["LotNO"]));
            Assert.Contains(lots[0], site.GetText("/SRM/ASNCartonSelect/GetInfoBySelectItemCode", D("queryJson", "{}", "WorkPoint", "1001", "rows", "500", "page", "1")));
            string stno = (string)site.Get("/SRM/ASNAdd/GetSTNO", D("WorkPoint", "1001"))["STNO"];
            var saved = site.Post("/SRM/ASNAdd/SaveCartonNo", D("queryJson", new JArray(new JObject { { "CartonNo", carton } }).ToString(), "STNO", stno, "WorkPoint", "1001"));
            Assert.Equal("添加成功！", (string)saved["message"]);
            Assert.Equal(new[] { carton, carton }, Lines(site, stno).Select(x => (string)x["CartonNo"]));
            Assert.Empty(Rows(site.Get("/SRM/ASNCartonSelect/GetCartonGridJson", D("queryJson", new JObject { { "CartonNo", carton } }.ToString(), "WorkPoint", "1001", "rows", "20", "page", "1"))));
            var refused = site.Post("/SRM/ASNSelect/DeleteCartonNo", D("keyValue", carton));
            Assert.Equal("箱号" + carton + "已在送货单中，不能删除！", (string)refused["message"]);
        }

        [Fact]
        public void Asn06_ListFiltersAndExportsToExcel()
        {
            var site = Vendor();
            List<string> lots;
            string stno = NewAsn(site, out lots);
            site.Page("/SRM/ASNList/Index");
            var rows = Rows(site.Get("/SRM/ASNList/GetASNListGridJson", D("queryJson", new JObject { { "STNO", stno }, { "IsReceive", "0" } }.ToString(), "rows", "20", "page", "1")));
            Assert.Equal(lots, rows.Select(x => (string)x["LOTNO"]).OrderBy(x => x));
            Assert.Equal("B4", (string)rows.First(x => (string)x["LOTNO"] == lots[0])["VenderLotNO"]);
            Assert.Empty(Rows(site.Get("/SRM/ASNList/GetASNListGridJson", D("queryJson", new JObject { { "STNO", stno }, { "IsReceive", "1" } }.ToString()))));
            Assert.Equal(2, Rows(site.Get("/SRM/ASNList/GetSubGridJson", D("queryJson", new JObject { { "STNO", stno } }.ToString(), "WorkPoint", "1001"))).Count);
            var xls = new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }; // an .xls (OLE2) file
            Assert.Equal(xls, site.PostBytes("/SRM/ASNList/Export", D("keyValue", (string)rows[0]["ID"] + ",")).Take(4));
            Assert.Equal(xls, site.PostBytes("/SRM/ASNList/ExportAll", D("keyValue", "", "STNO", stno, "VenCode", "V001", "IsReceive", "")).Take(4));
        }

        [Fact]
        public void Asn07_BuyerConfirmsReturnsAndRemarks()
        {
            List<string> lots;
            string stno = NewAsn(Vendor(), out lots);
            var admin = Site.LogIn();
            admin.Page("/SRM/ASNManageAdmin/Index");
            var list = Rows(admin.Get("/SRM/ASNManageAdmin/GetGridJson", D("queryJson", new JObject { { "STNO", stno } }.ToString(), "rows", "20", "page", "1")));
            Assert.Equal("供应商V001", (string)list.Single()["VenName"]);
            Assert.Equal(2, Lines(admin, stno).Count);
            Assert.Equal(2, Rows(admin.Get("/SRM/ASNManageAdmin/GetSubGridJson_Add", D("queryJson", new JObject { { "STNO", stno } }.ToString()))).Count);
            Assert.Equal("0", (string)admin.Get("/SRM/ASNManageAdmin/CheckIsAll", D("STNO", stno, "WorkPoint", "1001"))["result"]);
            Assert.Equal("操作成功！", (string)admin.Post("/SRM/ASNManageAdmin/UpDateBySTNOAdmin", D("keyValue", stno, "Status", "1", "WorkPoint", "1001"))["message"]);
            Assert.Equal("1", (string)admin.Get("/SRM/ASNManageAdmin/CheckIsAll", D("STNO", stno, "WorkPoint", "1001"))["result"]);
            admin.Page("/SRM/ASNManageAdmin/SendBack?STNO=" + stno);
            Assert.Equal("操作成功！", (string)admin.Post("/SRM/ASNManageAdmin/UpdateBackRemark", D("STNO", stno, "ReturnRemark", "数量不符", "WorkPoint", "1001"))["message"]);
            admin.Post("/SRM/ASNManageAdmin/UpDateBySTNOAdmin", D("keyValue", stno, "Status", "2", "WorkPoint", "1001"));
            Assert.Equal("2", Status(stno));
            Assert.Equal("数量不符", (string)Site.Sql("SELECT ReturnRemark FROM ICSASN WHERE STNO = @S", new SqlParameter("@S", stno)));
            var unknown = admin.Post("/SRM/ASNManageAdmin/UpDateBySTNOAdmin", D("keyValue", Site.Unique("NOASN"), "Status", "1", "WorkPoint", "1001"));
            Assert.Equal("操作失败！", (string)unknown["message"]);
        }

        [Fact]
        public void Asn08_PrintWritesReportAndCountsPrints()
        {
            List<string> lots;
            string stno = NewAsn(Vendor(), out lots);
            var admin = Site.LogIn();
            admin.Page("/SRM/ASNManageAdmin/Index");
            var printed = admin.Post("/SRM/ASNManageAdmin/PrintItemLot", D("keyValue", "['" + stno + "']"));
            string url = Encoding.UTF8.GetString(Convert.FromBase64String((string)printed["printData"]));
            Assert.Matches("^http://127.0.0.1:8080/SRM/ASNManageAdmin/PrintTemp/PrintTemp[0-9]+\\.txt$", url);
            Assert.StartsWith("http://", (string)admin.Get(url.Substring(Site.BaseUrl.Length))["CookieUrl"]["ServerUrl"]);
            Assert.False((bool)printed["isInstallPrintControl"]);
            admin.Post("/SRM/ASNManageAdmin/PrintItemLot", D("keyValue", "['" + stno + "',]"));
            Assert.Equal(2, Convert.ToInt32(Site.Sql("SELECT ADDITION1 FROM ICSASN WHERE STNO = @S", new SqlParameter("@S", stno))));
        }

        [Fact]
        public void Asn09_PrintControlHeartbeatIsCheckedForThirtySeconds()
        {
            var admin = Site.LogIn();
            string cookie = Guid.NewGuid().ToString();
            Assert.Equal("NOT", admin.GetText("/SRM/ASNManageAdmin/IsCheckInstall", D("checkInstall", cookie)));
            admin.GetText("/SRM/ASNManageAdmin/IsCheckInstall", D("cookie", cookie));
            Assert.Equal("PrintControlInstall", admin.GetText("/SRM/ASNManageAdmin/IsCheckInstall", D("checkInstall", cookie)));
            Assert.Equal("PrintControlInstall", admin.GetText("/ALLARIX/ASNManage/IsCheckInstall", D("checkInstall", cookie)));
            Site.Sql("UPDATE sys_SRM_CheckInstall SET LastAccessTime = DATEADD(second, -31, GETDATE()) WHERE Cookie = @C", new SqlParameter("@C", cookie));
            Assert.Equal("NOT", admin.GetText("/ALLARIX/ASNManage/IsCheckInstall", D("checkInstall", cookie)));
        }

        [Fact]
        public void Asn10_CartonsPackedUnpackedAndDeleted()
        {
            var site = Vendor("/SRM/CartonNoAdd/Index");
            List<string> lots;
            string carton = NewCarton(site, out lots);
            Assert.StartsWith("CT" + DateTime.Now.ToString("yyyyMMdd"), carton);
            var grid = Rows(site.Get("/SRM/CartonNoAdd/GetGridJson", D("queryJson", new JObject { { "CartonNo", carton } }.ToString(), "rows", "20", "page", "1")));
            Assert.Equal(10m, (decimal)grid.Single()["Quantity"]);
            var inCarton = Rows(site.Get("/SRM/CartonNoAdd/GetSubGridJson", D("CartonNo", carton, "rows", "20", "page", "1")));
            Assert.Equal(lots, inCarton.Select(x => (string)x["LotNO"]));
            Assert.DoesNotContain(lots[0], site.GetText("/SRM/CartonNoSelect/GetInfoBySelectItemCode", D("queryJson", "{}", "rows", "500", "page", "1")));
            var twice = site.Post("/SRM/CartonNoAdd/SaveItemCode", D("queryJson", LotJson(lots.Take(1)), "CartonNo", Site.Unique("CT"), "WorkPoint", "1001"));
            Assert.Equal("批次" + lots[0] + "已装箱(" + carton + ")！", (string)twice["message"]);
            Assert.Equal("删除成功！", (string)site.Post("/SRM/CartonNoAdd/DeleteItemLot", D("keyValue", new JArray((string)inCarton[0]["ID"]).ToString()))["message"]);
            Assert.Equal("删除成功！", (string)site.Post("/SRM/CartonNoAdd/DeleteInfo", D("keyValue", "['" + (string)inCarton[1]["ID"] + "']", "WorkPoint", "'1001'"))["message"]);
            site.PostContent("/SRM/CartonNoAdd/SaveItemCode", new FormUrlEncodedContent(D("queryJson", LotJson(lots.Take(1)), "CartonNo", Site.Unique("CT"), "WorkPoint", "1001"))); // without the page's token: not packed
            Assert.Contains(lots[0], site.GetText("/SRM/CartonNoSelect/GetInfoBySelectItemCode", D("queryJson", "{}", "rows", "500", "page", "1")));
            site.Post("/SRM/CartonNoAdd/SaveItemCode", D("queryJson", LotJson(lots), "CartonNo", carton, "WorkPoint", "1001"));
            Assert.Equal("操作成功！", (string)site.Post("/SRM/CartonNoAdd/DeleteCartonNos", D("keyValue", carton, "DeleteFlag", "1", "WorkPoint", "1001"))["message"]);
            Assert.Empty(Rows(site.Get("/SRM/CartonNoAdd/GetSubGridJson", D("CartonNo", carton))));
            site.Post("/SRM/CartonNoAdd/SaveItemCode", D("queryJson", LotJson(lots), "CartonNo", carton, "WorkPoint", "1001"));
            site.Page("/SRM/CartonNoSelect/Index");
            Assert.Equal("删除成功！", (string)site.Post("/SRM/CartonNoSelect/DeleteCartonNo", D("keyValue", carton, "Work", "1001"))["message"]);
            Assert.Empty(Rows(site.Get("/SRM/CartonNoAdd/GetSubGridJson", D("CartonNo", carton))));
            site.Post("/SRM/CartonNoAdd/SaveItemCode", D("queryJson", LotJson(lots), "CartonNo", carton, "WorkPoint", "1001"));
            string stno = Site.Unique("ASNC");
            site.Post("/SRM/ASNAdd/SaveItemCode", D("queryJson", LotJson(lots), "STNO", stno, "WorkPoint", "\"1001\""));
            string id = (string)Rows(site.Get("/SRM/CartonNoAdd/GetSubGridJson", D("CartonNo", carton)))[0]["ID"];
            Assert.Equal("批次已在送货单中，不能移出！", (string)site.Post("/SRM/CartonNoAdd/DeleteItemLot", D("keyValue", new JArray(id).ToString()))["message"]);
            Assert.Equal("箱号" + carton + "已在送货单中，不能删除！", (string)site.Post("/SRM/CartonNoAdd/DeleteCartonNos", D("keyValue", carton, "DeleteFlag", "1", "WorkPoint", "1001"))["message"]);
            Assert.Equal("箱号" + carton + "已在送货单中，不能删除！", (string)site.Post("/SRM/CartonNoAdd/DeleteCartonNo", D("keyValue", carton, "Work", "1001", "DeleteFlag", "1"))["message"]);
            site.Post("/SRM/ASNAdd/DeleteSTNO", D("keyValue", stno, "WorkPoint", "1001", "DeleteFlag", "2", "EATTRIBUTE1", "取消"));
            Assert.Equal("删除成功！", (string)site.Post("/SRM/CartonNoAdd/DeleteItemLot", D("keyValue", new JArray(id).ToString()))["message"]); // a voided ASN frees its cartons
            Assert.Equal("success", (string)site.Post("/SRM/CartonNoAdd/SaveItemCode", D("queryJson", LotJson(lots.Take(1)), "CartonNo", carton, "WorkPoint", "1001"))["state"]);
            Assert.Equal("删除成功！", (string)site.Post("/SRM/CartonNoSelect/DeleteCartonNo", D("keyValue", carton, "Work", "1001"))["message"]);
        }

        private static JObject AddContainer(Site site, string code)
        {
            return site.Post("/SRM/Container/InsertICSContainer", D("keyValue", new JObject { { "ContainerCode", code }, { "ContainerName", "托盘" + code }, { "ContainerType", "PALLET" } }.ToString()));
        }

        private static JArray Containers(Site site, string code)
        {
            return Rows(site.Get("/SRM/Container/GetGridJson", D("queryJson", new JObject { { "ContainerCode", code } }.ToString(), "rows", "20", "page", "1")));
        }

        [Fact]
        public void Asn11_ContainersAddedEditedAndDeleted()
        {
            var site = Site.LogIn();
            site.Page("/SRM/Container/ICSContainerAdd");
            string code = Site.Unique("C");
            Assert.Equal("添加成功！", (string)AddContainer(site, code)["message"]);
            Assert.Equal("容器编码" + code + "已存在！", (string)AddContainer(site, code)["message"]);
            var row = Containers(site, code).Single();
            Assert.Equal("托盘", (string)row["ContainerTypeName"]);
            var update = new JObject { { "ID", row["ID"] }, { "ContainerName", "周转箱1" }, { "ContainerType", "BOX" } };
            Assert.Equal("修改成功！", (string)site.Post("/SRM/Container/UpdateICSContainer", D("keyValue", update.ToString()))["message"]);
            Assert.Equal("周转箱1", (string)Containers(site, code).Single()["ContainerName"]);
            Assert.Contains("PALLET", site.GetText("/SRM/Container/GetContainerType"));
            Assert.Contains(code, site.GetText("/SRM/Container/GetContainerID"));
            Assert.Equal("删除成功！", (string)site.Post("/SRM/Container/DeleteICSContainer", D("keyValue", new JArray(row["ID"]).ToString()))["message"]);
            Assert.Empty(Containers(site, code));
        }

        [Fact]
        public void Asn12_ContainersAndLotsBound()
        {
            var vendor = Vendor();
            string po = NewPo();
            Publish(vendor, po, 4, 6);
            var lots = Lots(vendor, po);
            var site = Site.LogIn();
            site.Page("/SRM/Container/ICSContainerBinding");
            string sire = Site.Unique("P"), child = Site.Unique("C");
            AddContainer(site, sire);
            AddContainer(site, child);
            var bind = new JObject { { "SireCode", sire }, { "Codes", new JArray(child) } };
            Assert.Equal("绑定成功！", (string)site.Post("/SRM/Container/BindingContainerID", D("keyValue", bind.ToString()))["message"]);
            Assert.Equal(child, (string)Rows(site.Get("/SRM/Container/GetBindContainerID", D("SireCode", sire))).Single()["ContainerCode"]);
            Assert.Contains(child, site.GetText("/SRM/Container/GetGridJsonBinding", D("queryJson", new JObject { { "ContainerCode", child } }.ToString())));
            var self = new JObject { { "SireCode", sire }, { "Codes", new JArray(sire) } };
            Assert.Equal("容器不能绑定到自身！", (string)site.Post("/SRM/Container/BindingContainerID", D("keyValue", self.ToString()))["message"]);
            var lotBind = new JObject { { "ContainerCode", child }, { "LotNos", new JArray(lots[0]) } };
            Assert.Equal("绑定成功！", (string)site.Post("/SRM/Container/BindingContainerLotID", D("keyValue", lotBind.ToString()))["message"]);
            var one = new JObject { { "ContainerCode", child }, { "LotNo", lots[1] } };
            Assert.Equal("添加成功！", (string)site.Post("/SRM/Container/InsertICSContainerLot", D("keyValue", one.ToString()))["message"]);
            Assert.Equal("批次" + lots[1] + "已在容器中！", (string)site.Post("/SRM/Container/InsertICSContainerLot", D("keyValue", one.ToString()))["message"]);
            Assert.Equal(child, (string)Rows(site.Get("/SRM/Container/GetContainerLotInfo", D("LotNo", lots[0]))).Single()["ContainerCode"]);
            Assert.Equal(2, (int)Rows(site.Get("/SRM/Container/GetContainerInfo", D("Code", child))).Single()["LotCount"]);
            var inContainer = Rows(site.Get("/SRM/Container/GetSendContainerLot", D("queryJson", new JObject { { "ContainerCode", child } }.ToString())));
            Assert.Equal(lots, inContainer.Select(x => (string)x["LotNo"]).OrderBy(x => x));
            Assert.Single(Rows(site.Get("/SRM/Container/GetSendContainer", D("queryJson", new JObject { { "ContainerCode", child } }.ToString()))));
            Assert.Equal(2, Rows(site.Get("/SRM/Container/GetGridJson4", D("queryJson", new JObject { { "ContainerCode", child } }.ToString()))).Count);
            Assert.Equal(lots, Rows(site.Get("/ALLARIX/ASNManage/GetLotByContainer", D("Value", child, "WorkPoint", "1001"))).Select(x => (string)x["LotNo"]));
            Assert.Equal("删除成功！", (string)site.Post("/SRM/Container/DeleteICSContainerLot", D("keyValue", new JArray(inContainer[0]["ID"]).ToString()))["message"]);
            Assert.Single(Rows(site.Get("/SRM/Container/GetGridJson4", D("queryJson", new JObject { { "ContainerCode", child } }.ToString()))));
        }

        /// <summary>An ALLARIX ASN of the two lots of a new PO line, saved by the vendor through ASNAdd.</summary>
        private static string NewAllarixAsn(Site site, out List<string> lots)
        {
            string po = NewPo();
            Publish(site, po, 4, 6);
            lots = Lots(site, po);
            site.Page("/ALLARIX/ASNManage/ASNAdd");
            string code = (string)site.Get("/ALLARIX/ASNManage/GetICSASNCode", D("RoleEnCode", "", "WorkPoint", "1001"))["ResultFlag"];
            var asn = new JObject { { "ASNCode", code }, { "VenPerson", "张三" }, { "VenHand", "13800000000" }, { "ExpArrivalDate", "2026-12-20" },
                { "Detail", new JArray(lots.Select(l => new JObject { { "LotNo", l } })) } };
            Assert.Equal("添加成功！", (string)site.Post("/ALLARIX/ASNManage/SaveICSASNAndDetail", D("ICSASN", asn.ToString(), "WorkPoint", "1001"))["message"]);
            return code;
        }

        [Fact]
        public void Asn13_AllarixAsnConfirmedArrivedNotDeleted()
        {
            var site = Vendor("/ALLARIX/ASNManage/Index");
            List<string> lots;
            string code = NewAllarixAsn(site, out lots);
            site.Page("/ALLARIX/ASNManage/Index");
            var list = Rows(site.Get("/ALLARIX/ASNManage/GetGridJson", D("queryJson", new JObject { { "ASNCode", code } }.ToString(), "rows", "20", "page", "1")));
            Assert.Equal("张三", (string)list.Single()["VenPerson"]);
            Assert.Equal(2, Rows(site.Get("/ALLARIX/ASNManage/GetSubGridJson", D("STNO", code, "WorkPoint", "1001"))).Count);
            site.GetText("/ALLARIX/ASNManage/DeleteSTNO", D("keyValue", code, "WorkPoint", "1001", "EATTRIBUTE1", ""));
            site.PostContent("/ALLARIX/ASNManage/DeleteSTNO", new FormUrlEncodedContent(D("keyValue", code, "WorkPoint", "1001", "EATTRIBUTE1", "")));
            Assert.NotNull(Status(code)); // neither a link nor a post without the page's token deletes the ASN
            var early = site.Post("/ALLARIX/ASNManage/UpDateBySTNODH", D("keyValue", code));
            Assert.Equal("操作失败！失败原因:送货单" + code + "未确认！", (string)early["message"]);
            Assert.Equal("操作成功！", (string)site.Post("/ALLARIX/ASNManage/UpDateBySTNO", D("keyValue", code, "Status", "1", "WorkPoint", "1001"))["message"]);
            Assert.Equal("1", (string)site.Get("/ALLARIX/ASNManage/CheckIsAll", D("STNO", code, "WorkPoint", "1001"))["RowFlag"]);
            Assert.Equal("送货单" + code + "已确认，不能删除！", (string)site.Post("/ALLARIX/ASNManage/DeleteSTNO", D("keyValue", code, "WorkPoint", "1001", "EATTRIBUTE1", ""))["message"]);
            Assert.Equal("操作成功！", (string)site.Post("/ALLARIX/ASNManage/UpDateBySTNODH", D("keyValue", code))["message"]);
            Assert.Equal("3", Status(code));
            Assert.False((bool)site.Get("/ALLARIX/ASNManage/IsASNByCarton")["RowFlag"]);
            Site.Sql("INSERT INTO ICSConfiguration (ID, Code, Name, Enable, WorkPoint) VALUES (@ID, 'ASNAudit', N'送货单审核', 1, '1001')", new SqlParameter("@ID", Guid.NewGuid().ToString()));
            Assert.True((bool)site.Get("/ALLARIX/ASNManage/CheckIsASNAudit")["RowFlag"]);
        }

        [Fact]
        public void Asn14_AllarixAsnCreatedAndEdited()
        {
            var site = Vendor("/ALLARIX/ASNManage/ASNAdd");
            Assert.Contains("V001", site.GetText("/ALLARIX/ASNManage/GetVendor"));
            Assert.Contains("1001", site.GetText("/ALLARIX/ASNManage/GetWorkPoint"));
            Assert.Contains("PALLET", site.GetText("/ALLARIX/ASNManage/GetContainerListType"));
            List<string> lots;
            string code = NewAllarixAsn(site, out lots);
            Assert.DoesNotContain(lots[0], site.GetText("/ALLARIX/ASNManage/GetInfoBySelectItemCode", D("queryJson", "{}", "rows", "500", "page", "1")));
            var dup = new JObject { { "ASNCode", code }, { "Detail", new JArray() } };
            Assert.Equal("送货单号" + code + "已存在！", (string)site.Post("/ALLARIX/ASNManage/SaveICSASNAndDetail", D("ICSASN", dup.ToString(), "WorkPoint", "1001"))["message"]);
            site.Page("/ALLARIX/ASNManage/ASNUpdate?ASNCode=" + code);
            var edit = new JObject { { "ASNCode", code }, { "VenPerson", "李四" }, { "Detail", new JArray(new JObject { { "LotNo", lots[1] } }) } };
            Assert.Equal("修改成功！", (string)site.Post("/ALLARIX/ASNManage/UpdateICSASNAndDetail", D("ICSASN", edit.ToString()))["message"]);
            var lines = Rows(site.Get("/ALLARIX/ASNManage/GetSubGridJson_Add", D("queryJson", new JObject { { "ASNCode", code } }.ToString())));
            Assert.Equal(lots[1], (string)lines.Single()["LOTNO"]);
            Assert.Equal("李四", (string)Site.Sql("SELECT VenPerson FROM ICSASN WHERE ASNCode = @S", new SqlParameter("@S", code)));
            Assert.Contains(lots[0], site.GetText("/ALLARIX/ASNManage/GetInfoBySelectItemCode", D("queryJson", "{}", "rows", "500", "page", "1")));
            Assert.NotNull(site.Get("/ALLARIX/ASNManage/GetCartonGridJson", D("queryJson", "{}", "WorkPoint", "1001"))["rows"]);
        }

        [Fact]
        public void Asn15_AllarixPrintsAsnAndCartonLabels()
        {
            var site = Vendor("/ALLARIX/ASNManage/Index");
            List<string> lots;
            string code = NewAllarixAsn(site, out lots);
            site.Page("/ALLARIX/ASNManage/Index");
            var asn = site.Post("/ALLARIX/ASNManage/PrintItemLot", D("keyValue", new JArray(code).ToString(), "WorkPoint", new JArray("1001").ToString()));
            Assert.Contains("/ALLARIX/ASNManage/PrintTemp/PrintTemp", Encoding.UTF8.GetString(Convert.FromBase64String((string)asn["ResultFlag"])));
            var ids = Rows(site.Get("/ALLARIX/ASNManage/GetSubGridJson", D("STNO", code, "WorkPoint", "1001"))).Select(x => (string)x["ID"]);
            var labels = site.Post("/ALLARIX/ASNManage/PrintItemASNLot", D("keyValue", new JArray(ids).ToString(), "WorkPoint", new JArray("1001").ToString()));
            Assert.False(string.IsNullOrEmpty((string)labels["ResultFlag"]));
            var byYL = site.Post("/ALLARIX/ASNManage/PrintItemASNLotByYL", D("keyValue", new JArray(code).ToString()));
            Assert.False(string.IsNullOrEmpty((string)byYL["ResultFlag"]));
        }

        [Fact]
        public void Asn16_VendorUploadsFilePerAsnItem()
        {
            var site = Vendor("/ALLARIX/ASNManage/ASNUpload");
            List<string> lots;
            string code = NewAllarixAsn(site, out lots);
            var items = Rows(site.Get("/ALLARIX/ASNManage/GetGridJsonUpload", D("STNO", code, "queryJson", "{}", "WorkPoint", "1001")));
            Assert.Equal(2, items.Count); // one per batch
            var item = items.First(x => (string)x["BatchCode"] == "B4");
            var form = new MultipartFormDataContent();
            form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes("COA")), "file", "coa.txt");
            string qs = "?STNO=" + code + "&InvCode=" + item["InvCode"] + "&BatchCodeNum=4&BatchCode=B4&VenCode=V001&Type=1";
            var up = JObject.Parse(site.PostContent("/ALLARIX/ASNManage/UpLoadFile" + qs, form));
            Assert.Equal("上传成功！", (string)up["message"]);
            items = Rows(site.Get("/ALLARIX/ASNManage/GetGridJsonUpload", D("STNO", code, "queryJson", "{}", "WorkPoint", "1001")));
            Assert.Equal(1, (int)items.First(x => (string)x["BatchCode"] == "B4")["FileCount"]);
            Assert.Equal(0, (int)Rows(site.Get("/ALLARIX/ASNManage/GetGridJsonUpload2", D("STNO", code, "queryJson", "{}", "WorkPoint", "1001")))[0]["FileCount"]);
            Assert.True((bool)site.Get("/ALLARIX/ASNManage/ISEableReport", D("Code", code, "VenCode", "V001", "Type", "1"))["RowFlag"]);
            var bad = JObject.Parse(site.PostContent("/ALLARIX/ASNManage/UpLoadFile?STNO=x&InvCode=y&BatchCode=z&VenCode=..%2F..%2F..&Type=1", new MultipartFormDataContent { { new ByteArrayContent(new byte[1]), "file", "a.txt" } }));
            Assert.Equal("文件路径无效！", (string)bad["message"]);
            var script = new MultipartFormDataContent { { new ByteArrayContent(Encoding.UTF8.GetBytes("COA")), "file", "coa.aspx" } };
            Assert.Equal("不允许上传该类型的文件！", (string)JObject.Parse(site.PostContent("/ALLARIX/ASNManage/UpLoadFile" + qs, script))["message"]);
            site.PostContent("/ALLARIX/ASNManage/UpLoadFile" + qs, new MultipartFormDataContent { { new ByteArrayContent(Encoding.UTF8.GetBytes("C2")), "file", "coa.txt" } });
            string path = (string)Site.Sql("SELECT TOP 1 FilePath FROM ICSASNVendorFile WHERE ASNCode = @S", new SqlParameter("@S", code));
            Assert.Equal("C2", System.IO.File.ReadAllText(path)); // a shorter file of the same name replaces the whole file
        }
    }
}
