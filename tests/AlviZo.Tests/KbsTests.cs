using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using Xunit;
using static AlviZo.Tests.InvoiceTests;

namespace AlviZo.Tests
{
    /// <summary>IV-06 to IV-10: KBSSRM item maintenance (import/export) and monthly material plans (import, save, delete, notices, export).</summary>
    public class KbsTests
    {
        const string I = "/KBSSRM/InvMaintenance/", M = "/KBSSRM/MaterialImport/";

        static string Item()
        {
            string inv = Site.Unique("INV");
            Site.Sql("INSERT INTO ICSInventory (ID, InvCode, InvName, WorkPoint) VALUES (@ID, @Inv, N'支架', '1001')", new SqlParameter("@ID", Guid.NewGuid().ToString()), new SqlParameter("@Inv", inv));
            return inv;
        }

        static string Vendor(string email)
        {
            string ven = Site.Unique("V");
            Site.Sql("INSERT INTO ICSVendor (ID, VenCode, VenName, cVenEmail, WorkPoint) VALUES (@ID, @V, N'看板供应商', @E, '1001')",
                new SqlParameter("@ID", Guid.NewGuid().ToString()), new SqlParameter("@V", ven), new SqlParameter("@E", email));
            return ven;
        }

        static byte[] Xlsx(params string[][] rows)
        {
            var book = new XSSFWorkbook();
            ISheet sheet = book.CreateSheet("Sheet1");
            for (int r = 0; r < rows.Length; r++)
            {
                IRow row = sheet.CreateRow(r);
                for (int c = 0; c < rows[r].Length; c++) row.CreateCell(c).SetCellValue(rows[r][c]);
            }
            var ms = new MemoryStream();
            book.Write(ms);
            return ms.ToArray();
        }

        static string Upload(Site site, string url, byte[] file, string name = "a.xlsx")
        {
            return (string)JObject.Parse(site.PostFile(url, D(), name, file))["rows"];
        }

        static ISheet Sheet(byte[] xls) { return new HSSFWorkbook(new MemoryStream(xls)).GetSheetAt(0); }

        static JArray Items(Site site, string inv)
        {
            return (JArray)site.Get(I + "GetGridJson", D("queryJson", new JObject { { "InvCode", inv } }.ToString(), "rows", "20", "page", "1"))["rows"];
        }

        static JArray Plans(Site site, string inv)
        {
            string q = new JObject { { "InvCode", inv }, { "BeginTime", "2027-01" }, { "EndTime", "2027-03" } }.ToString();
            return (JArray)site.Get(M + "GetListGridJsonTOZ", D("queryJson", q, "rows", "20", "page", "1"))["rows"];
        }

        [Fact]
        public void Iv06_ItemIsMaintained()
        {
            var site = Site.LogIn();
            site.Page(I + "InvMaintenance");
            string inv = Item();
            site.Page(I + "InvMaintenanceUpdate?InvCode=" + inv + "&WorkPoint=1001");
            Assert.Equal("维护成功！", (string)site.Post(I + "UpdateICSInventory", D("keyValue", new JObject { { "InvCode", inv }, { "WorkPoint", "1001" }, { "VenCode", "V001" }, { "MinPackQty", "50" } }.ToString()))["message"]);
            var row = Items(site, inv).Single();
            Assert.Equal("供应商V001", (string)row["VenName"]);
            Assert.Equal(50m, (decimal)row["MinPackQty"]);
            Assert.Equal(inv, (string)site.Post(I + "GetICSInventoryInfo", D("InvCode", inv, "WorkPoint", "1001"))["rows"][0]["InvCode"]);
            Assert.Equal("供应商NOPE不存在！", (string)site.Post(I + "UpdateICSInventory", D("keyValue", new JObject { { "InvCode", inv }, { "VenCode", "NOPE" } }.ToString()))["message"]);
        }

        [Fact]
        public void Iv07_ItemsAreImportedAndExported()
        {
            var site = Site.LogIn();
            site.Page(I + "InvMaintenance");
            string old = Item(), inv = Site.Unique("INV");
            string[] head = { "物料编码", "物料名称", "规格型号", "单位", "供应商编码", "最小包装量" };
            Assert.Equal("第3行：供应商NOPE不存在！", Upload(site, I + "UploadFile", Xlsx(head, new[] { inv, "新件", "M6", "PCS", "V001", "10" }, new[] { old, "支架", "", "", "NOPE", "" })));
            Assert.Empty(Items(site, inv));
            Assert.Equal("只可以选择Excel(.xls .xlsx)文件", Upload(site, I + "UploadFile", new byte[1], "a.txt"));
            Assert.Equal("导入成功2条！", Upload(site, I + "UploadFile", Xlsx(head, new[] { inv, "新件", "M6", "PCS", "V001", "10" }, new[] { old, "支架2", "", "", "V001", "20" })));
            Assert.Equal(20m, (decimal)Items(site, old).Single()["MinPackQty"]);

            ISheet sheet = Sheet(site.PostBytes(I + "ExportAll", D("keyValue", "", "InvCode", inv, "InvName", "", "VenCode", "V001", "VenName", "")));
            Assert.Equal(1, sheet.LastRowNum);
            Assert.Equal("新件", sheet.GetRow(1).GetCell(2).StringCellValue);
        }

        [Fact]
        public void Iv08_PlansAreImportedShownByMonthSavedAndDeleted()
        {
            var site = Site.LogIn();
            site.Page(M + "MaterialImport");
            string a = Item(), b = Item(), ven = Vendor("");
            Assert.Equal(3, ((JArray)site.Get(M + "SelectColumnName", D("BeginTime", "2027-01", "EndTime", "2027-03"))).Count);
            Assert.Equal("第1行：月份下月格式不正确！", Upload(site, M + "UploadFile", Xlsx(new[] { "物料编码", "供应商编码", "下月" })));
            Assert.Equal("导入成功3条！", Upload(site, M + "UploadFile", Xlsx(new[] { "物料编码", "供应商编码", "2027-01", "2027-02" }, new[] { a, ven, "5", "6" }, new[] { b, ven, "", "7" })));
            Assert.Equal("2027-01", (string)site.Get(M + "GetStartMonth", D("keyValue", ven)));
            var row = Plans(site, a).Single();
            Assert.Equal(5m, (decimal)row["2027-01"]);
            Assert.Equal(JTokenType.Null, row["2027-03"].Type);

            string save = new JArray(new JObject { { "InvCode", a }, { "VenCode", ven }, { "PlanMonth", "2027-03" }, { "Quantity", "9" } }).ToString();
            Assert.Equal("添加成功！", (string)site.Post(M + "SaveAndUpdate", D("ICSInvImport", save))["message"]);
            Assert.Equal(9m, (decimal)Plans(site, a).Single()["2027-03"]);
            Assert.Equal("数量x不是有效数字！", (string)site.Post(M + "SaveAndUpdate", D("ICSInvImport", save.Replace("\"9\"", "\"x\"")))["message"]);
            Assert.Equal("删除成功！", (string)site.Post(M + "Delete", D("ICSInvImport", new JArray(new JObject { { "InvCode", a }, { "VenCode", ven } }).ToString()))["message"]);
            Assert.Empty(Plans(site, a));
            Assert.Single(Plans(site, b));
        }

        [Fact]
        public void Iv09_PlansAreReleasedAndMailedToTheVendor()
        {
            var site = Site.LogIn();
            site.Page(M + "MaterialImport");
            string email = Site.Unique("plan") + "@example.com", a = Item(), ven = Vendor(email), noMail = Vendor("");
            string rows = new JArray(new JObject { { "InvCode", a }, { "VenCode", ven }, { "PlanMonth", "2027-02" }, { "Quantity", "8" } }).ToString();
            site.Post(M + "SaveAndUpdate", D("ICSInvImport", rows));
            Assert.Equal("添加成功！", (string)site.Post(M + "KBSTZ", D("ICSInvImport", rows))["message"]);
            Assert.Equal("1", (string)Plans(site, a).Single()["Status"]);

            string mailed = new JArray(Plans(site, a)).ToString();
            Assert.Equal("", (string)site.Post(M + "EmailNotice", D("ICSInvImport", mailed))["rows"]);
            Assert.Contains(Directory.GetFiles("/tmp/alvizo-mail"), f => File.ReadAllText(f).Contains(email));
            Assert.Equal("供应商" + noMail + "没有邮箱！", (string)site.Post(M + "EmailNotice", D("ICSInvImport", mailed.Replace(ven, noMail)))["rows"]);
        }

        [Fact]
        public void Iv10_PageRowsAreExported()
        {
            var site = Site.LogIn();
            site.Page(M + "MaterialImport");
            var rows = new JArray(new JObject { { "InvCode", "A1" }, { "2027-01", 5 } }, new JObject { { "InvCode", "B2" }, { "2027-01", 7 } });
            ISheet sheet = Sheet(site.PostBytes(M + "StatementExportAll", D("ICSInvImport", WebUtility.UrlEncode(rows.ToString()))));
            Assert.Equal("2027-01", sheet.GetRow(0).GetCell(1).StringCellValue);
            Assert.Equal("B2", sheet.GetRow(2).GetCell(0).StringCellValue);
        }
    }
}
