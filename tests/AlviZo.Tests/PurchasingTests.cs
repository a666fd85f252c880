using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

namespace AlviZo.Tests
{
    /// <summary>PO-12 receipts, PO-13 purchasing groups, PO-14 column enable, PO-16 announcements.</summary>
    public class PurchasingTests
    {
        private static JObject Post(Site site, string path, params string[] pairs)
        {
            var form = new Dictionary<string, string>();
            for (int i = 0; i < pairs.Length; i += 2) form[pairs[i]] = pairs[i + 1];
            return site.Post(path, form);
        }

        [Fact]
        public void ReceiptLinesAreListedFilteredAndExported()
        {
            string code = Site.Unique("RK");
            int id = new System.Random(code.GetHashCode()).Next(1, int.MaxValue / 2);
            Site.Sql("INSERT INTO UFDATA_001.dbo.rdrecord01 (ID, cCode, dDate, cVenCode, cPersonCode, cMaker) VALUES (@I, @C, '2026-12-10', 'V001', 'P01', 'wh')", new SqlParameter("@I", id), new SqlParameter("@C", code));
            foreach (var line in new[] { new object[] { 1, 8 }, new object[] { 2, -2 } })
                Site.Sql("INSERT INTO UFDATA_001.dbo.rdrecords01 (AutoID, ID, cPOID, irowno, cInvCode, iQuantity) VALUES (@A, @I, 'PO-R', @N, 'INV-R', @Q)",
                    new SqlParameter("@A", id + (int)line[0]), new SqlParameter("@I", id), new SqlParameter("@N", line[0]), new SqlParameter("@Q", line[1]));
            var site = Site.LogIn("V001", "vendor123");
            site.Page("/SRM/RCVList/Index");
            var q = new Dictionary<string, string> { { "rows", "1" }, { "page", "2" }, { "sidx", "irowno" }, { "sord", "asc" }, { "queryJson", new JObject { { "cCode", code } }.ToString() } };
            var grid = site.Get("/SRM/RCVList/GetRcvLineSubGridJson", q);
            Assert.Equal(2, (int)grid["records"]);
            Assert.Equal(-2m, (decimal)grid["rows"].Single()["iQuantity"]);
            q["queryJson"] = new JObject { { "cCode", code }, { "IsReceive", "1" } }.ToString();
            Assert.Equal(1, (int)site.Get("/SRM/RCVList/GetRcvLineSubGridJson", q)["records"]);
            byte[] file = site.PostBytes("/SRM/RCVList/ExportRcvLineAll", new Dictionary<string, string> { { "cCode", code }, { "PurOper", "P01" } });
            Assert.Contains(code, System.Text.Encoding.ASCII.GetString(file));
        }

        [Fact]
        public void PurchasingGroupIsSavedLoadedUpdatedAndDeleted()
        {
            var site = Site.LogIn();
            site.Page("/SRM/Purchug/PuchugAdd");
            string code = Site.Unique("PG");
            var group = new JObject { { "PURCHUGCODE", code }, { "PURCHUGNAME", "电子料组" }, { "PURCHUGCONECT", "0512-1234" } };
            Assert.Equal("保存成功！", (string)Post(site, "/SRM/Purchug/SubmitPURCHUGCODE", "keyValue", group.ToString())["message"]);
            group["PURCHUGNAME"] = "结构件组";
            Assert.Equal("保存成功！", (string)Post(site, "/SRM/Purchug/SubmitPURCHUGCODE", "keyValue", group.ToString())["message"]);
            var forged = new JObject(group) { ["PURCHUGNAME"] = "别组" };
            site.PostContent("/SRM/Purchug/SubmitPURCHUGCODE", new System.Net.Http.FormUrlEncodedContent(new Dictionary<string, string> { { "keyValue", forged.ToString() } })); // without the page's token: not saved
            var loaded = site.Get("/SRM/Purchug/GetPurchug", new Dictionary<string, string> { { "PURCHUGCODE", code }, { "WorkPoint", "1001" } });
            Assert.Equal("结构件组", (string)loaded["PURCHUGNAME"]);
            Assert.Equal("1001", (string)loaded["WorkPoint"]);
            Assert.Equal("采购组代码不能为空！", (string)Post(site, "/SRM/Purchug/SubmitPURCHUGCODE", "keyValue", new JObject { { "PURCHUGCODE", " " } }.ToString())["message"]);
            Assert.Equal("删除成功！", (string)Post(site, "/SRM/Purchug/DeletePurchug", "keyValue", code, "WorkPoint", "1001")["message"]);
            Assert.Equal("采购组不存在！", (string)site.Get("/SRM/Purchug/GetPurchug", new Dictionary<string, string> { { "PURCHUGCODE", code } })["message"]);
        }

        [Fact]
        public void ColumnSettingsAreAddedEditedAndDeletedWithoutDuplicates()
        {
            var site = Site.LogIn();
            site.Page("/SRM/ColumnEnable/ICSColumnEnable");
            string table = Site.Unique("PriceAdjust");
            var col = new JObject { { "TableCode", table }, { "ColCode", "UnitPrice" }, { "ColName", "单价" }, { "Enable", "1" } };
            Assert.Equal("添加成功！", (string)Post(site, "/SRM/ColumnEnable/InsertICSColumnEnable", "keyValue", col.ToString())["message"]);
            Assert.Equal("列代码已存在！", (string)Post(site, "/SRM/ColumnEnable/InsertICSColumnEnable", "keyValue", col.ToString())["message"]);
            col["ColCode"] = "TaxRate";
            Assert.Equal("添加成功！", (string)Post(site, "/SRM/ColumnEnable/InsertICSColumnEnable", "keyValue", col.ToString())["message"]);
            var q = new Dictionary<string, string> { { "rows", "20" }, { "page", "1" }, { "sidx", "ColCode" }, { "sord", "asc" }, { "queryJson", new JObject { { "TableCode", table } }.ToString() } };
            var rows = (JArray)site.Get("/SRM/ColumnEnable/GetGridJson", q)["rows"];
            Assert.Equal(new[] { "TaxRate", "UnitPrice" }, rows.Select(r => (string)r["ColCode"]));
            var edit = new JObject { { "ID", rows[0]["ID"] }, { "TableCode", table }, { "ColCode", "TaxRate" }, { "ColName", "税率" }, { "Enable", "0" } };
            Assert.Equal("修改成功！", (string)Post(site, "/SRM/ColumnEnable/UpdateICSColumnEnable", "keyValue", edit.ToString())["message"]);
            Assert.Equal("0", (string)site.Get("/SRM/ColumnEnable/GetGridJson", q)["rows"][0]["Enable"]);
            Assert.Equal("删除成功！", (string)Post(site, "/SRM/ColumnEnable/DeleteICSColumnEnable", "keyValue", new JArray(rows.Select(r => r["ID"])).ToString())["message"]);
            Assert.Equal(0, (int)site.Get("/SRM/ColumnEnable/GetGridJson", q)["records"]);
        }

        [Fact]
        public void AnnouncementIsPublishedListedEditedAndDeleted()
        {
            var site = Site.LogIn();
            site.Page("/SRM/ICSSrmportAlnotice/AnnouncementIssuedAdd");
            string title = Site.Unique("春节放假");
            Assert.Equal("保存成功！", (string)Post(site, "/SRM/ICSSrmportAlnotice/SubmitSrmportAlnotice", "keyValue",
                new JObject { { "NoticeTitle", title }, { "NoticeContent", "2月1日起" }, { "NoticeType", "2" } }.ToString(), "ID", "")["message"]);
            var q = new Dictionary<string, string> { { "rows", "20" }, { "page", "1" }, { "queryJson", new JObject { { "NoticeTitle", title }, { "NoticeType", "2" } }.ToString() } };
            var row = site.Get("/SRM/ICSSrmportAlnotice/GetGridJson", q)["rows"].Single();
            Assert.Equal("采购公告", (string)row["NoticeTypeName"]);
            string id = (string)row["NoticeID"];
            Post(site, "/SRM/ICSSrmportAlnotice/SubmitSrmportAlnotice", "keyValue", new JObject { { "NoticeTitle", title }, { "NoticeContent", "2月3日起" }, { "NoticeType", "2" } }.ToString(), "ID", id);
            var loaded = site.Get("/SRM/ICSSrmportAlnotice/ICSSrmportAlnoticeByCreate", new Dictionary<string, string> { { "NoticeID", id } });
            Assert.Equal("2月3日起", (string)loaded["rows"][0]["NoticeContent"]);
            Assert.Equal("公告标题不能为空！", (string)Post(site, "/SRM/ICSSrmportAlnotice/SubmitSrmportAlnotice", "keyValue", new JObject { { "NoticeTitle", "" } }.ToString(), "ID", "")["message"]);
            Assert.Equal("删除成功！", (string)Post(site, "/SRM/ICSSrmportAlnotice/DeleteSrmportAlnotice", "keyValue", new JArray(id).ToString())["message"]);
            Assert.Empty(site.Get("/SRM/ICSSrmportAlnotice/GetGridJson", q)["rows"]);
        }
    }
}
