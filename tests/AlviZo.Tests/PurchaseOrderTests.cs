using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using Xunit;

namespace AlviZo.Tests
{
    /// <summary>PO-01 to PO-11, PO-17: orders imported from the U8 stand-in, listed, released, maintained.</summary>
    public class PurchaseOrderTests
    {
        private static int Id()
        {
            return new Random(Guid.NewGuid().GetHashCode()).Next(1, int.MaxValue);
        }

        /// <summary>Puts an order with the given lines into the ERP stand-in (PO_Pomain/Podetails or OM_MOMain/MODetails).</summary>
        internal static string ErpOrder(bool outsourcing, params string[] invCodes)
        {
            string code = Site.Unique(outsourcing ? "OO" : "PO");
            int head = Id();
            Site.Sql(outsourcing
                ? "INSERT INTO UFDATA_001.dbo.OM_MOMain (MOID, cCode, dDate, cVenCode, cMaker) VALUES (@H, @C, '2026-12-01', 'V001', 'buyer')"
                : "INSERT INTO UFDATA_001.dbo.PO_Pomain (POID, cPOID, dPODate, cVenCode, cMaker) VALUES (@H, @C, '2026-12-01', 'V001', 'buyer')",
                new SqlParameter("@H", head), new SqlParameter("@C", code));
            for (int n = 0; n < invCodes.Length; n++)
                Site.Sql((outsourcing
                    ? "INSERT INTO UFDATA_001.dbo.OM_MODetails (MODetailsID, MOID, ivouchrowno, cInvCode, iQuantity, iUnitPrice, dArriveDate)"
                    : "INSERT INTO UFDATA_001.dbo.PO_Podetails (ID, POID, ivouchrowno, cInvCode, iQuantity, iUnitPrice, dArriveDate)")
                    + " VALUES (@D, @H, @N, @I, 10, 2.5, '2026-12-20')",
                    new SqlParameter("@D", Id()), new SqlParameter("@H", head), new SqlParameter("@N", n + 1), new SqlParameter("@I", invCodes[n]));
            return code;
        }

        internal static Site Import(string page = "/SRM/PORelease/Index")
        {
            var site = Site.LogIn();
            site.Page(page);
            Assert.Equal("成功", (string)Post(site, "/SRM/ICSSrmportAlnotice/ImportOrder")["message"]);
            return site;
        }

        internal static JToken Get(Site site, string path, params string[] pairs)
        {
            var q = new Dictionary<string, string> { { "rows", "20" }, { "page", "1" } };
            for (int i = 0; i < pairs.Length; i += 2) q[pairs[i]] = pairs[i + 1];
            return site.Get(path, q);
        }

        private static string Q(string code)
        {
            return new JObject { { "POCode", code } }.ToString();
        }

        private static JObject Post(Site site, string path, params string[] pairs)
        {
            var form = new Dictionary<string, string>();
            for (int i = 0; i < pairs.Length; i += 2) form[pairs[i]] = pairs[i + 1];
            return site.Post(path, form);
        }

        [Fact]
        public void ImportedOrderIsListedWithItsLines()
        {
            string po = ErpOrder(false, "INV-A", "INV-B");
            var site = Site.LogIn();
            site.GetText("/SRM/ICSSrmportAlnotice/ImportOrder");
            Assert.Empty((JArray)Get(site, "/SRM/POList/GetPOListGridJson", "queryJson", Q(po))["rows"]); // a link starts no import
            site = Import("/SRM/POList/Index");
            Assert.Equal("成功", (string)Post(site, "/SRM/ICSSrmportAlnotice/ImportOrder")["message"]);
            var other = Site.LogInAt("WPN"); // a work point without an ERP database: the failed import is shown as an error
            other.Page("/SRM/POList/Index");
            var failed = Post(other, "/SRM/ICSSrmportAlnotice/ImportOrder");
            Assert.Equal("error 未配置 ERP 数据库！", failed["state"] + " " + failed["message"]);
            var head = (JArray)Get(site, "/SRM/POList/GetPOListGridJson", "queryJson", Q(po))["rows"];
            Assert.Equal(2, (int)head.Single()["LineCount"]);
            Assert.Equal("未发布", (string)head[0]["StatusName"]);
            var lines = (JArray)Get(site, "/SRM/POList/GetSubGridJson", "queryJson", po, "WorkPoint", "1001", "sidx", "Sequence", "sord", "asc")["rows"];
            Assert.Equal(new[] { "INV-A", "INV-B" }, lines.Select(l => (string)l["InvCode"]));
            Assert.Equal("0", (string)site.Get("/SRM/POList/GetUserAuth")["result"]);
            Assert.Equal("1", (string)Site.LogIn("V001", "vendor123").Get("/SRM/POList/GetUserAuth")["result"]);
            var yl = (JArray)Get(site, "/SRM/POList/GetPOlistbyYLGridJson", "queryJson", new JObject { { "POCode", po }, { "InvCode", "INV-B" } }.ToString())["rows"];
            Assert.Equal("2", (string)yl.Single()["Sequence"]);
        }

        [Fact]
        public void ReleasedOrderReachesVendorAndCancelIsCheckedAgainstDeliveryNotices()
        {
            string po = ErpOrder(false, "INV-A");
            var site = Import();
            var vendor = Site.LogIn("V001", "vendor123");
            Assert.Empty((JArray)Get(vendor, "/SRM/PORelease/GetGridJson", "queryJson", Q(po))["rows"]);
            Assert.Equal("发布成功！", (string)Post(site, "/SRM/PORelease/SubmitForm", "keyValue", po + ",", "WorkPoint", "1001")["message"]);
            Assert.Equal("发布失败！", (string)Post(site, "/SRM/PORelease/SubmitForm", "keyValue", po, "WorkPoint", "1001")["message"]);
            Assert.Single((JArray)Get(vendor, "/SRM/PORelease/GetGridJson", "queryJson", Q(po))["rows"]);
            Assert.Equal("保存成功！", (string)Post(site, "/SRM/PORelease/SaveRemark", "keyValue", new JObject { { "Code", po }, { "Remark", "加急" }, { "WorkPoint", "1001" } }.ToString(), "Type", "1")["message"]);
            site.PostContent("/SRM/PORelease/SaveRemark", new FormUrlEncodedContent(new Dictionary<string, string> { { "keyValue", new JObject { { "Code", po }, { "Remark", "改" }, { "WorkPoint", "1001" } }.ToString() }, { "Type", "1" } }));
            Assert.Equal("加急", (string)Get(site, "/SRM/PORelease/GetGridJson", "queryJson", Q(po))["rows"][0]["Remark"]);

            Assert.Equal("0", (string)Get(site, "/SRM/PORelease/CheckIsAgaion", "POCode", po + ",", "PORow", "1,")["result"]);
            string lot = Site.Unique("LOT");
            Site.Sql("INSERT INTO ICSInventoryLotDetail (LotNo, TransCode, TransSequence, WorkPoint) VALUES (@L, @C, '1', '1001')", new SqlParameter("@L", lot), new SqlParameter("@C", po));
            Site.Sql("INSERT INTO ICSASNDetail (ID, STNO, ASNCode, LotNo, WorkPoint) VALUES (@I, @A, @A, @L, '1001')", new SqlParameter("@I", lot), new SqlParameter("@A", Site.Unique("ASN")), new SqlParameter("@L", lot));
            Assert.Equal("1", (string)Get(site, "/SRM/PORelease/CheckIsAgaion", "POCode", po, "PORow", "1")["result"]);

            Assert.Equal("取消发布成功！", (string)Post(site, "/SRM/PORelease/CeanlSubmitForm", "keyValue", po, "WorkPoint", "1001")["message"]);
            Assert.Empty((JArray)Get(vendor, "/SRM/PORelease/GetGridJson", "queryJson", Q(po))["rows"]);
        }

        [Fact]
        public void OutsourcingOrderIsReleasedCancelledAndQueried()
        {
            string oo = ErpOrder(true, "INV-C", "INV-D");
            var site = Import();
            Assert.Equal(2, (int)Get(site, "/SRM/PORelease/GetSubGridJsonWW", "OOCode", oo, "WorkPoint", "1001")["records"]);
            Assert.Equal("发布成功！", (string)Post(site, "/SRM/PORelease/SubmitFormWeiWai", "keyValue", oo, "WorkPoint", "1001")["message"]);
            Assert.Equal("已发布", (string)Get(site, "/SRM/PORelease/GetGridJsonWeiWaiByBB", "queryJson", Q(oo))["rows"][0]["StatusName"]);
            Assert.Equal(2, (int)Get(site, "/SRM/PORelease/GetSubGridJsonWWByBB", "OOCode", oo, "WorkPoint", "1001")["records"]);
            Assert.Equal("取消发布成功！", (string)Post(site, "/SRM/PORelease/CeanlSubmitFormWeiWai", "keyValue", oo, "WorkPoint", "1001")["message"]);
            Assert.Equal("取消发布失败！", (string)Post(site, "/SRM/PORelease/CeanlSubmitFormWeiWai", "keyValue", oo, "WorkPoint", "1001")["message"]);
            Assert.Equal("未发布", (string)Get(site, "/SRM/PORelease/GetGridJsonWeiWai", "queryJson", Q(oo))["rows"][0]["StatusName"]);
        }

        [Fact]
        public void FullQueryListAndDynamicColumns()
        {
            string po = ErpOrder(false, "INV-A", "INV-B", "INV-C");
            var site = Import("/SRM/PORelease/IndexByBB");
            Assert.Equal(3, (int)Get(site, "/SRM/PORelease/GetGridJsonByBB", "queryJson", Q(po))["rows"][0]["LineCount"]);
            Assert.Equal(3, (int)Get(site, "/SRM/PORelease/GetSubGridJsonBYBB", "POCode", po, "WorkPoint", "1001")["records"]);
            var days = JArray.Parse(site.GetText("/SRM/PORelease/SelectColumnName", new Dictionary<string, string> { { "BeginTime", "2026-12-19" }, { "EndTime", "2026-12-21" } }));
            Assert.Equal(new[] { "2026-12-19", "2026-12-20", "2026-12-21" }, days.Select(d => (string)d["ColumnName"]));
            var planned = JArray.Parse(site.GetText("/SRM/PORelease/SelectTableColumnName", new Dictionary<string, string> { { "BeginTime", "2026-12-19" }, { "EndTime", "2026-12-21" } }));
            Assert.Equal("2026-12-20", (string)planned.Single()["ColumnName"]);
        }

        [Fact]
        public void SelectedAndFilteredOrdersExportToExcel()
        {
            string po = ErpOrder(false, "INV-A", "INV-B");
            var site = Import("/SRM/POList/Index");
            byte[] selected = site.PostBytes("/SRM/POList/Export", new Dictionary<string, string> { { "keyValue", po + ",," } });
            Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }, selected.Take(4));
            string text = System.Text.Encoding.ASCII.GetString(selected);
            Assert.Contains(po, text);
            Assert.Contains("INV-B", text);
            byte[] all = site.PostBytes("/SRM/POList/ExportAll", new Dictionary<string, string> { { "ORDERNO", po }, { "POStatus", "2" }, { "IsAll", "1" } });
            Assert.Contains("INV-A", System.Text.Encoding.ASCII.GetString(all));
        }

        [Fact]
        public void VendorMaintainsArrivalDatesLineByLineManyAndInBatch()
        {
            string po = ErpOrder(false, "INV-A", "INV-B", "INV-C");
            var site = Import();
            Post(site, "/SRM/PORelease/SubmitForm", "keyValue", po, "WorkPoint", "1001");
            var vendor = Site.LogIn("V001", "vendor123");
            vendor.Page("/SRM/POMaintenance/Index");
            Assert.Equal(1, (int)Get(vendor, "/SRM/POMaintenance/GetGridJson", "queryJson", Q(po))["records"]);
            var lines = (JArray)Get(vendor, "/SRM/POMaintenance/GetSubGridJson", "queryJson", po, "WorkPoint", "1001", "sidx", "Sequence", "sord", "asc")["rows"];
            string[] ids = lines.Select(l => (string)l["ID"]).ToArray();

            Assert.Equal("维护成功！", (string)Post(vendor, "/SRM/POMaintenance/SubmitForm", "keyValue", new JObject { { "ID", ids[0] }, { "ArriveDate", "2026-12-24" }, { "VenRemark", "分批" } }.ToString())["message"]);
            Assert.Equal("到货日期格式不正确！", (string)Post(vendor, "/SRM/POMaintenance/SubmitForm", "keyValue", new JObject { { "ID", ids[0] }, { "ArriveDate", "24号" } }.ToString())["message"]);
            var many = new JArray(ids.Skip(1).Select(id => new JObject { { "ID", id }, { "ArriveDate", "2026-12-25" } }));
            Assert.Equal("维护成功！", (string)Post(vendor, "/SRM/POMaintenance/MoreSubmitForm", "keyValue", many.ToString())["message"]);
            Assert.Equal("维护成功！", (string)Post(vendor, "/SRM/POMaintenance/SubmitFormByYL", "keyValue", new JArray(new JObject { { "ID", ids[2] }, { "ArriveDate", "2026-12-26" } }).ToString())["message"]);
            var more = (JArray)Get(vendor, "/SRM/POMaintenance/GetGridJsonByMore", "queryJson", Q(po), "sidx", "Sequence", "sord", "asc")["rows"];
            Assert.Equal(new[] { "2026-12-24", "2026-12-25", "2026-12-26" }, more.Select(l => ((string)l["ArriveDate"]).Substring(0, 10)));
            Assert.Equal("分批", (string)Get(vendor, "/SRM/POMaintenance/GetSubGridJsonByYL", "queryJson", po, "WorkPoint", "1001", "sidx", "Sequence", "sord", "asc")["rows"][0]["VenRemark"]);

            vendor.Page("/SRM/POMaintenance/BatchForm");
            Assert.Equal("维护成功！", (string)Post(vendor, "/SRM/POMaintenance/SubmitFormByBatch", "POCodeRow", po + "|1," + po + "|3,", "ArriveDate", "2026-12-28")["message"]);
            Assert.Equal("维护失败！", (string)Post(vendor, "/SRM/POMaintenance/SubmitFormByBatch", "POCodeRow", po + "|2,", "ArriveDate", "下周")["message"]);
            more = (JArray)Get(vendor, "/SRM/POMaintenance/GetGridJsonByMore", "queryJson", Q(po), "sidx", "Sequence", "sord", "asc")["rows"];
            Assert.Equal(new[] { "2026-12-28", "2026-12-25", "2026-12-28" }, more.Select(l => ((string)l["ArriveDate"]).Substring(0, 10)));
        }

        [Fact]
        public void VendorMaintainsOutsourcingLines()
        {
            string oo = ErpOrder(true, "INV-C", "INV-D");
            var site = Import();
            Post(site, "/SRM/PORelease/SubmitFormWeiWai", "keyValue", oo, "WorkPoint", "1001");
            var vendor = Site.LogIn("V001", "vendor123");
            vendor.Page("/SRM/POMaintenance/IndexMore");
            Assert.Equal(1, (int)Get(vendor, "/SRM/POMaintenance/GetGridJsonWeiWai", "queryJson", Q(oo))["records"]);
            var lines = (JArray)Get(vendor, "/SRM/POMaintenance/GetSubGridJsonWeiWai", "queryJson", oo, "WorkPoint", "1001", "sidx", "Sequence", "sord", "asc")["rows"];
            Assert.Equal("维护成功！", (string)Post(vendor, "/SRM/POMaintenance/SubmitFormWeiWai", "keyValue", new JObject { { "ID", (string)lines[0]["ID"] }, { "ArriveDate", "2026-12-22" } }.ToString())["message"]);
            Assert.Equal("维护成功！", (string)Post(vendor, "/SRM/POMaintenance/MoreSubmitFormWeiWai", "keyValue", new JArray(new JObject { { "ID", (string)lines[1]["ID"] }, { "ArriveDate", "2026-12-23" } }).ToString())["message"]);
            Assert.Equal("维护成功！", (string)Post(vendor, "/SRM/POMaintenance/SubmitFormByBatchWeiWai", "POCodeRow", oo + "|2", "ArriveDate", "2026-12-27")["message"]);
            var rows = (JArray)Get(vendor, "/SRM/POMaintenance/GetGridJsonWeiWaiByMore", "queryJson", Q(oo), "sidx", "Sequence", "sord", "asc")["rows"];
            Assert.Equal(new[] { "2026-12-22", "2026-12-27" }, rows.Select(l => ((string)l["ArriveDate"]).Substring(0, 10)));
        }

        [Fact]
        public void LineAttachmentsAreUploadedListedAndDeleted()
        {
            string po = ErpOrder(false, "INV-A");
            var site = Import("/SRM/POMaintenance/DeleteFileInfo");
            foreach (var name in new[] { "drawing.pdf", "spec.txt" })
            {
                var up = JObject.Parse(site.PostFile("/SRM/POMaintenance/UpLoadFileImport?pocode=" + po + "&sequence=1", new Dictionary<string, string>(), name, new byte[] { 1, 2, 3 }));
                Assert.Equal("上传成功！", (string)up["message"]);
            }
            string upload = "/SRM/POMaintenance/UpLoadFileImport?pocode=" + po + "&sequence=1";
            Assert.Equal("不允许上传该类型的文件！", (string)JObject.Parse(site.PostFile(upload, new Dictionary<string, string>(), "page.aspx", new byte[] { 1 }))["message"]);
            site.PostContent(upload, new MultipartFormDataContent { { new ByteArrayContent(new byte[] { 1 }), "file", "extra.txt" } }); // without the page's token: not stored
            var list = (JArray)Get(site, "/SRM/POMaintenance/GetFileInfo", "POCode", po, "Sequence", "1", "sidx", "FileName", "sord", "asc")["rows"];
            Assert.Equal(new[] { "drawing" + po + "1.pdf", "spec" + po + "1.txt" }, list.Select(f => (string)f["FileName"]));
            site.GetText("/SRM/POMaintenance/DeleteFileByCode", new Dictionary<string, string> { { "keyValue", "'spec" + po + "1.txt'," }, { "POCode", po }, { "Sequence", "1" }, { "Type", "" } }); // a link deletes nothing
            var del = Post(site, "/SRM/POMaintenance/DeleteFileByCode", "keyValue", "'drawing" + po + "1.pdf',", "POCode", po, "Sequence", "1", "Type", "");
            Assert.Equal("删除成功！", (string)del["message"]);
            Assert.Equal(1, (int)Get(site, "/SRM/POMaintenance/GetFileInfo", "POCode", po, "Sequence", "1")["records"]);
            Assert.Equal("文件路径无效！", (string)Post(site, "/SRM/POMaintenance/DeleteFileByCode", "keyValue", "'x',", "POCode", "..", "Sequence", "1")["message"]);
        }
    }
}
