using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Xunit;

namespace AlviZo.Tests
{
    /// <summary>PF-01 to PF-06 vendor performance: templates, targets, evaluations, self-assessment, results, import.</summary>
    public class PerFormanceTests
    {
        private const string U = "/SRM/PerFormance/";

        internal static Dictionary<string, string> D(params string[] kv)
        {
            var d = new Dictionary<string, string> { { "rows", "20" }, { "page", "1" } };
            for (int i = 0; i < kv.Length; i += 2) d[kv[i]] = kv[i + 1];
            return d;
        }

        internal static string J(object o) { return JToken.FromObject(o).ToString(); }

        // a template with two clauses of 60 and 40 points
        private static string Template(Site site, out string[] items)
        {
            site.Page(U + "PerFormanceTypeRel");
            string code = Site.Unique("T");
            Assert.Equal("保存成功！", (string)site.Post(U + "SavePerFormance", D("keyValue", J(new { ID = "", TEMPLATECODE = code, TEMPLATENAME = "季度考核" })))["message"]);
            items = new[] { Site.Unique("Q"), Site.Unique("D") };
            for (int i = 0; i < 2; i++)
                site.Post(U + "SubmitPERFTEMPLATEMItem", D("keyValue", J(new { TEMPLATECODE = code, MITEMCODE = items[i], MITEMNAME = "条款", MITEMSCORE = i == 0 ? "60" : "40" }), "ID", ""));
            return code;
        }

        private static string Vendor()
        {
            string code = Site.Unique("V");
            Site.Sql("INSERT INTO ICSVendor (ID, VenCode, VenName, WorkPoint) VALUES (@c, @c, @c, '1001')", new SqlParameter("@c", code));
            return code;
        }

        // an evaluation of the vendors for period {year}-12; CHECKCODE by vendor
        private static Dictionary<string, string> Evaluate(Site site, string template, string year, string type, params string[] vendors)
        {
            var r = site.Post(U + "SaveFormMarkMaintenance", D("queryJson", J(new { TEMPLATECODE = template, year, Moth = "12", Type = type, VenCodes = vendors })));
            Assert.Equal("保存成功", (string)r["message"]);
            return Grid(site, "GetPerFormanceMarkGrid", year).ToDictionary(x => (string)x["VenCode"], x => (string)x["CHECKCODE"]);
        }

        private static JArray Grid(Site site, string action, string year)
        {
            return (JArray)site.Get(U + action, D("queryJson", J(new { CHECKPERIOD = year })))["rows"];
        }

        private static JArray Lines(Site site, params string[] codes)
        {
            return (JArray)site.Get(U + "GetPerFormanceMarkInfo", D("objArr", J(codes), "WorkPoint", "1001"))["rows"];
        }

        [Fact]
        public void TemplateClausesAreSavedAssignedAndDeleted()
        {
            var site = Site.LogIn();
            string[] items;
            string t = Template(site, out items);
            string id = (string)site.Get(U + "GetGridJson", D("queryJson", J(new { TEMPLATECODE = t })))["rows"].Single()["ID"];
            Assert.Equal(2, (int)site.Get(U + "GetPerFormanceMark", D("BidCode", t))["records"]);
            var clauses = JArray.Parse(site.GetText(U + "GetICSPERFTEMPLATEMITEM", D("queryJson", J(new { TEMPLATECODE = t }))));
            string second = (string)clauses.Single(c => (string)c["MITEMCODE"] == items[1])["ID"];
            site.Post(U + "SubmitICSPERFTEMPLATEMITEM", D("keyValue", J(new[] { second }), "keyValue2", ""));
            Assert.Single(JArray.Parse(site.GetText(U + "GetPerFormanceMarkBYColumn", D("BidCode", t))));
            Assert.Equal("60.00", (string)site.Get(U + "GetList", D("MITEMCODE", items[0], "WorkPoint", "1001"))["MITEMSCORE"]);
            Assert.True((decimal)site.Get(U + "GetEMSCORE")["score"] >= 100);
            Assert.True((decimal)site.Get(U + "GetScore", D("WorkPoint", "1001"))["Score"] >= 100);
            Assert.Equal("删除成功！", (string)site.Post(U + "DeletePerFormanceType", D("keyValue", J(new[] { id })))["message"]);
            Assert.Equal(0, (int)site.Get(U + "GetGridJson", D("queryJson", J(new { TEMPLATECODE = t })))["records"]);
        }

        [Fact]
        public void DuplicateClauseCodeIsRefused()
        {
            var site = Site.LogIn();
            string[] items;
            Template(site, out items);
            var r = site.Post(U + "SubmitPERFTEMPLATEMItem", D("keyValue", J(new { MITEMCODE = items[0], MITEMSCORE = "5" }), "ID", ""));
            Assert.Equal("条款编码已存在！", (string)r["message"]);
        }

        [Fact]
        public void TargetIsAddedEditedAndScored()
        {
            var site = Site.LogIn();
            site.Page(U + "PerFormanceTargetAdd");
            string cat = Site.Unique("交期");
            var target = new { NORMALTARGETCATEGORY = cat, NORMALTARGETValue = "95%", TARGETSCORE = "30", EffDate = "2090-01-01", DisDate = "2090-12-31" };
            site.Post(U + "SubmitPerFormanceTarget", D("keyValue", J(target), "ID", ""));
            string id = (string)site.Get(U + "GetPerFormanceTarget", D("queryJson", J(new { NORMALTARGETCATEGORY = cat })))["rows"].Single()["ID"];
            Assert.Equal("保存成功！", (string)site.Post(U + "SubmitPerFormanceTarget", D("keyValue", J(new { NORMALTARGETCATEGORY = cat, TARGETSCORE = "20", EffDate = "2090-01-01", DisDate = "2090-12-31" }), "ID", id))["message"]);
            var row = site.Get(U + "GetPerFormanceTargetAdd", D("ID", id));
            Assert.Equal("20.00", (string)row["TARGETSCORE"]);
            Assert.Equal("2090-01-01", (string)row["EffDate"]);
            Assert.Equal("20.00", (string)site.Get(U + "GetScoreByTarget", D("EffDate", "2090-06-01", "DisDate", "2090-06-30"))["Score"]);
            Assert.Equal("20.00", (string)site.Get(U + "GetEMSCOREByTarget", D("EffDate", "2090-06-01", "DisDate", "2090-06-30"))["score"]);
        }

        [Fact]
        public void TargetEndingBeforeItStartsIsRefused()
        {
            var site = Site.LogIn();
            site.Page(U + "PerFormanceTargetAdd");
            var r = site.Post(U + "SubmitPerFormanceTarget", D("keyValue", J(new { NORMALTARGETCATEGORY = "交期", EffDate = "2090-02-01", DisDate = "2090-01-01" }), "ID", ""));
            Assert.Equal("生效日期不能晚于失效日期！", (string)r["message"]);
        }

        [Fact]
        public void EvaluationIsPublishedScoredAndClosed()
        {
            var site = Site.LogIn();
            string[] items;
            string t = Template(site, out items);
            string v1 = Vendor(), v2 = Vendor(), year = Site.Unique("Y");
            var offered = D("queryJson", J(new { VenCode = v1 }), "WorkPoint", "1001", "year", year, "Moth", "12", "Day", "");
            Assert.Single(site.Get(U + "GetVendorList", offered)["rows"]);
            Assert.Equal(4, (int)site.Get(U + "GetPerFormanceMarkByMain", D("objArr", J(new { TEMPLATECODE = t, VenCodes = new[] { v1, v2 } }), "WorkPoint", "1001"))["records"]);
            var codes = Evaluate(site, t, year, "提交", v1, v2);
            Assert.Empty(site.Get(U + "GetVendorList", offered)["rows"]);
            Assert.Equal("发布成功！", (string)site.Post(U + "PERFPublish", D("json", J(codes.Values)))["message"]);
            foreach (var v in new[] { v1, v2 })
            {
                var scores = Lines(site, codes[v]).Select(l => new { ID = (string)l["ID"], SCORE = v == v1 ? "35" : "10" });
                Assert.Equal("保存成功", (string)site.Post(U + (v == v1 ? "SaveFormOK" : "SaveFormNG"), D("json", J(scores)))["message"]);
            }
            var grid = Grid(site, "GetPerFormanceMarkGrid", year).ToDictionary(x => (string)x["VenCode"]);
            Assert.Equal(70m, (decimal)grid[v1]["SCORE"]);
            Assert.Equal("OK", (string)grid[v1]["RESULT"]);
            Assert.Equal("NG", (string)grid[v2]["RESULT"]);
            Assert.Equal("关闭成功！", (string)site.Post(U + "PERFClose", D("json", J(codes.Values)))["message"]);
            Assert.Equal("已发布的考核不能删除！", (string)site.Post(U + "PERFDELETE", D("json", J(new[] { codes[v1] })))["message"]);
        }

        [Fact]
        public void DraftIsNotPublishedAndIsMaintainedAndDeleted()
        {
            var site = Site.LogIn();
            string[] items;
            string t = Template(site, out items);
            string v = Vendor(), year = Site.Unique("Y");
            string code = Evaluate(site, t, year, "暂存", v)[v];
            Assert.Equal("只有已提交的考核可以发布！", (string)site.Post(U + "PERFPublish", D("json", J(new[] { code })))["message"]);
            site.Page(U + "PerFormanceMarkMaintenance");
            var lines = site.Get(U + "GetPerFormanceMarkByMainUpdate", D("objArr", J(new[] { code }), "WorkPoint", "1001"));
            Assert.Equal(2, (int)lines["records"]);
            site.Post(U + "DeleteICSPERFCHECKRESULT", D("keyValue", J(new[] { (string)lines["rows"][0]["ID"] })));
            Assert.Single(Lines(site, code));
            site.GetText(U + "PERFDELETE", D("json", J(new[] { code }))); // a link deletes nothing
            Assert.Single(Lines(site, code));
            Assert.Equal("删除成功！", (string)site.Post(U + "PERFDELETE", D("json", J(new[] { code })))["message"]);
            Assert.Empty(Lines(site, code));
        }

        [Fact]
        public void VendorScoresItselfAndUploadsEvidence()
        {
            var admin = Site.LogIn();
            string[] items;
            string t = Template(admin, out items), year = Site.Unique("Y");
            string code = Evaluate(admin, t, year, "提交", "V001")["V001"];
            admin.Post(U + "PERFPublish", D("json", J(new[] { code })));
            var vendor = Site.LogIn("V001", "vendor123");
            vendor.Page(U + "PerFormanceMarkByVendor");
            var rows = (JArray)vendor.Get(U + "GetPerFormanceMarkGridByVendor", D("queryJson", J(new { CHECKPERIOD = year })))["rows"];
            Assert.Equal(2, rows.Count);
            var tooHigh = vendor.Post(U + "SaveFormTiJiaoZB", D("arrayShellFabricDetail", J(rows.Select(r => new { ID = (string)r["ID"], SELFSCORE = "50" })), "Type", "提交"));
            Assert.Equal("自评分不能大于条款分值！", (string)tooHigh["message"]);
            vendor.Post(U + "SaveFormTiJiaoZB", D("arrayShellFabricDetail", J(rows.Select(r => new { ID = (string)r["ID"], SELFSCORE = "35" })), "Type", "提交"));
            Assert.All(Lines(admin, code), l => Assert.Equal("35|提交", (decimal)l["SELFSCORE"] + "|" + l["SELFSTATUS"]));
            var up = JObject.Parse(vendor.PostFile(U + "UpLoadFileImport", new Dictionary<string, string> { { "VENDORCODE", "V001" }, { "CERTIFICATEITEMCODE", items[0] } }, "cert.pdf", new byte[] { 1, 2, 3 }));
            Assert.Equal("上传成功！", (string)up["message"]);
            vendor.PostFile(U + "UpLoadFileImport", new Dictionary<string, string> { { "VENDORCODE", "V001" }, { "CERTIFICATEITEMCODE", items[0] } }, "cert.pdf", new byte[] { 120 });
            Assert.Equal("x", vendor.GetText("/File/PerFormanceFile/V001/cert" + items[0] + ".pdf")); // a shorter file replaces the whole file
            up = JObject.Parse(vendor.PostFile(U + "UpLoadFileImport", new Dictionary<string, string> { { "VENDORCODE", "V001" }, { "CERTIFICATEITEMCODE", items[0] } }, "cert.aspx", new byte[] { 1 }));
            Assert.Equal("不允许上传该类型的文件！", (string)up["message"]);
        }

        [Fact]
        public void OnlyJudgedEvaluationsAreInResults()
        {
            var site = Site.LogIn();
            string[] items;
            string t = Template(site, out items);
            string v1 = Vendor(), v2 = Vendor(), year = Site.Unique("Y");
            var codes = Evaluate(site, t, year, "提交", v1, v2);
            site.Post(U + "PERFPublish", D("json", J(codes.Values)));
            site.Post(U + "SaveFormOK", D("json", J(Lines(site, codes[v1]).Select(l => new { ID = (string)l["ID"], SCORE = (string)l["MITEMSCORE"] }))));
            var found = Grid(site, "GetPerFormanceMarkSearch", year).Single();
            Assert.Equal(v1 + "|100|OK", found["VenCode"] + "|" + (decimal)found["SCORE"] + "|" + found["RESULT"]);
        }

        private static byte[] Excel(params string[][] rows)
        {
            var book = new HSSFWorkbook();
            var sheet = book.CreateSheet("条款");
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < rows[r].Length; c++)
                    (sheet.GetRow(r) ?? sheet.CreateRow(r)).CreateCell(c).SetCellValue(rows[r][c]);
            var ms = new MemoryStream();
            book.Write(ms);
            return ms.ToArray();
        }

        [Fact]
        public void ClausesAreImportedFromExcel()
        {
            var site = Site.LogIn();
            string t = Site.Unique("T");
            byte[] xls = Excel(new[] { "模板编码", "条款编码", "条款名称", "条款描述", "分值" }, new[] { t, Site.Unique("Q"), "质量", "合格率", "70" }, new[] { t, Site.Unique("D"), "交期", "准时率", "30" });
            var r = JObject.Parse(site.PostFile(U + "UploadFile", new Dictionary<string, string>(), "clauses.xls", xls));
            Assert.Equal("导入成功！共 2 条", (string)r["message"]);
            Assert.Equal(2, JArray.Parse(site.GetText(U + "GetICSPERFTEMPLATEMITEM", D("queryJson", J(new { TEMPLATECODE = t })))).Count);
        }

        [Fact]
        public void NonExcelFileIsNotImported()
        {
            var site = Site.LogIn();
            string t = Site.Unique("T");
            var r = JObject.Parse(site.PostFile(U + "UploadFile", new Dictionary<string, string>(), "clauses.txt", Excel(new[] { "", "", "", "", "" }, new[] { t, Site.Unique("Q") })));
            Assert.Equal("只可以选择Excel(.xls .xlsx)文件", (string)r["message"]);
            Assert.Empty(JArray.Parse(site.GetText(U + "GetICSPERFTEMPLATEMITEM", D("queryJson", J(new { TEMPLATECODE = t })))));
        }
    }
}
