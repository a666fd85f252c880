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
    /// <summary>VEN-09..16 certification, temporary vendor archive, OA, mail, import and export.</summary>
    public class CertificationTests
    {
        const string U = "/SRM/CertifiCation/";
        static Dictionary<string, string> Q(params string[] kv) { return VendorRegisterTests.Q(kv); }
        static string Json(params string[] kv) { var o = new JObject(); for (int i = 0; i + 1 < kv.Length; i += 2) o[kv[i]] = kv[i + 1]; return o.ToString(); }
        static string List(params string[] items) { return new JArray(items).ToString(); }

        static Site Open(string page)
        {
            var site = Site.LogIn();
            site.Page(U + page);
            return site;
        }

        /// <summary>A certification type with items A and B (7 days each).</summary>
        internal static string TypeWithItems(Site site)
        {
            string type = Site.Unique("T");
            Assert.Equal("保存成功！", (string)site.Post(U + "SubmitCertificateType", Q("keyValue", Json("CERTIFICATETPYECODE", type, "CERTIFICATETYPENAME", "入驻认证"), "ID", ""))["message"]);
            foreach (var item in new[] { "A", "B" })
                Assert.Equal("保存成功！", (string)site.Post(U + "SubmitFormCFType", Q("keyValue", Json("CERTIFICATETPYECODE", type, "CERTIFICATEITEMCODE", type + item,
                    "CERTIFICATEITEMNAME", "项目" + item, "ISKEYTASK", "1", "NEEDUPLOADFILE", "0", "PLANFINISHDAYS", "7"), "ID", ""))["message"]);
            return type;
        }

        internal static string Vendor()
        {
            string ven = Site.Unique("V");
            Site.Sql("INSERT INTO ICSVendor (ID, VenCode, VenName, WorkPoint) VALUES (@v, @v, N'认证供应商', '1001')", new SqlParameter("@v", ven));
            return ven;
        }

        static JObject Grid(Site site, string action, string queryJson) { return (JObject)site.Get(U + action, Q("queryJson", queryJson, "rows", "20", "page", "1")); }

        [Fact]
        public void TypesAreAddedEditedListedAndDeleted()
        {
            var site = Open("CertificateTypeAdd");
            string type = Site.Unique("T");
            site.Post(U + "SubmitCertificateType", Q("keyValue", Json("CERTIFICATETPYECODE", type, "CERTIFICATETYPENAME", "质量体系"), "ID", ""));
            var row = Grid(site, "GetCertificateTypeMaintion", Json("CERTIFICATETPYECODE", type))["rows"].Single();
            Assert.Equal("质量体系", (string)site.Get(U + "GetCertificateTypeAdd", Q("CERTIFICATETPYECODE", type, "WorkPoint", "1001"))["CERTIFICATETYPENAME"]);
            site.Post(U + "SubmitCertificateType", Q("keyValue", Json("CERTIFICATETPYECODE", type, "CERTIFICATETYPENAME", "质量体系认证"), "ID", (string)row["ID"]));
            Assert.Contains("质量体系认证", site.GetText(U + "GetCertiFicateTypeName", Q("WorkPoint", "1001")));
            Assert.Contains(type, site.GetText("/SRM/ICSVenDorRegister/GetCertiFicateTypeName", Q("WorkPoint", "1001")));
            var twice = site.Post(U + "SubmitCertificateType", Q("keyValue", Json("CERTIFICATETPYECODE", type, "CERTIFICATETYPENAME", "重复"), "ID", ""));
            Assert.Equal("认证类型代码" + type + "已存在！", (string)twice["message"]);
            Assert.Equal("删除成功！", (string)site.Post(U + "DeleteCertificateType", Q("keyValue", List((string)row["ID"])))["message"]);
            Assert.Equal(0, (int)Grid(site, "GetCertificateTypeMaintion", Json("CERTIFICATETPYECODE", type))["records"]);
        }

        [Fact]
        public void ItemsAreAddedEditedListedAndDeleted()
        {
            var site = Open("CeriIFicateItemAdd");
            string type = TypeWithItems(site);
            var items = Grid(site, "GetICSCertifiiCateItem", Json("CERTIFICATETPYECODE", type));
            Assert.Equal(2, (int)items["records"]);
            var a = site.Get(U + "GetCertifiCateTpye", Q("CERTIFICATETPYECODE", type + "A", "WorkPoint", "1001"));
            Assert.Equal("项目A", (string)a["CERTIFICATEITEMNAME"]);
            Assert.Equal("7", (string)a["PLANFINISHDAYS"]);
            string idA = (string)items["rows"].First(r => (string)r["CERTIFICATEITEMCODE"] == type + "A")["ID"];
            site.Post(U + "SubmitFormCFType", Q("keyValue", Json("CERTIFICATETPYECODE", type, "CERTIFICATEITEMCODE", type + "A", "CERTIFICATEITEMNAME", "营业执照"), "ID", idA));
            Assert.Equal("营业执照", (string)site.Get(U + "GetCertifiCateTpye", Q("CERTIFICATETPYECODE", type + "A", "WorkPoint", "1001"))["CERTIFICATEITEMNAME"]);
            var noType = site.Post(U + "SubmitFormCFType", Q("keyValue", Json("CERTIFICATETPYECODE", type + "X", "CERTIFICATEITEMCODE", "X1", "CERTIFICATEITEMNAME", "X"), "ID", ""));
            Assert.Equal("认证类型" + type + "X不存在！", (string)noType["message"]);
            Assert.Equal("删除成功！", (string)site.Post(U + "DeleteCertiFicateite", Q("keyValue", List(idA)))["message"]);
            Assert.Equal(1, (int)Grid(site, "GetICSCertifiiCateItem", Json("CERTIFICATETPYECODE", type))["records"]);
        }

        [Fact]
        public void RelationsTieVendorsToTypes()
        {
            var site = Open("CertifiCationMaintionRelAdd");
            string type = TypeWithItems(site), v1 = Vendor(), v2 = Vendor();
            Assert.Contains(v1, site.GetText(U + "GetVendor", Q("queryJson", Json("VenCode", v1), "WorkPoint", "1001")));
            Assert.Equal("保存成功！", (string)site.Post(U + "SubmitCeriIFicate", Q("keyValue", List(v1, v2), "keyValue2", List(type), "WorkPoint", "1001"))["message"]);
            var rel = JArray.Parse(site.GetText(U + "GetCertifiCationMaintionRel", Q("queryJson", Json("CERTIFICATETPYECODE", type), "WorkPoint", "1001")));
            Assert.Equal(2, rel.Count);
            Assert.Equal((string)rel[0]["VENDORCODE"], (string)site.Get(U + "GetCeriIFicateItem", Q("ID", (string)rel[0]["ID"]))["VENDORCODE"]);
            Assert.Equal(2, JArray.Parse(site.GetText(U + "GetCertifiCationMaintionRelXM", Q("queryJson", Json("VENDORCODE", v1), "WorkPoint", "1001"))).Count);
            Assert.Equal("删除成功！", (string)site.Post(U + "DeleteCertifiCationMaintionRelAdd", Q("keyValue", List(v2), "CERTIFICATETPYECODE", type))["message"]);
            Assert.Single(JArray.Parse(site.GetText(U + "GetCertifiCationMaintionRel", Q("queryJson", Json("CERTIFICATETPYECODE", type), "WorkPoint", "1001"))));
            var none = site.Post(U + "SubmitCeriIFicate", Q("keyValue", "[]", "keyValue2", List(type), "WorkPoint", "1001"));
            Assert.Equal("请选择供应商和认证类型！", (string)none["message"]);
        }

        [Fact]
        public void OnboardingProgressIsFilledItemByItem()
        {
            var site = Open("CeriIFicateItemDetail");
            string type = TypeWithItems(site), ven = Vendor();
            site.Post(U + "SubmitCeriIFicate", Q("keyValue", List(ven), "keyValue2", List(type), "WorkPoint", "1001"));
            var vendor = Grid(site, "GetGridJson", Json("VENDORCODE", ven))["rows"].Single();
            Assert.Equal(2, (int)vendor["ITEMCOUNT"]);
            Assert.Equal(0, (int)vendor["FINISHCOUNT"]);
            var items = site.Get(U + "GetICSCertifiiCateItemDetailCK", Q("CERTIFICATETPYECODE", type, "VENDORCODE", ven, "WorkPoint", "1001", "rows", "20", "page", "1"));
            string item = (string)items["rows"].First(r => (string)r["CERTIFICATEITEMCODE"] == type + "A")["ID"];
            Assert.Equal("入驻认证", (string)site.Get(U + "GetCertifiCateTpyeDetail", Q("ItemID", item))["CERTIFICATETYPENAME"]);
            var wrong = site.Post(U + "SubmitCertificateItemDetail", Q("keyValue", Json("BEGINDATE", "2026-06-01", "ENDDATE", "2026-01-01"), "ItemID", item, "ID", ""));
            Assert.Equal("结束日期不能早于开始日期！", (string)wrong["message"]);
            var saved = site.Post(U + "SubmitCertificateItemDetail", Q("keyValue", Json("CERTIFICATIONINSTITUTIONS", "SGS", "BEGINDATE", "2026-01-01", "ENDDATE", "2028-12-31", "CERTIFICATENO", "ISO-1"), "ItemID", item, "ID", ""));
            Assert.Equal("保存成功！", (string)saved["message"]);
            Assert.Contains("上传成功！", site.PostFile(U + "UpLoadFileImport", Q("ID", item), "iso.pdf", Encoding.UTF8.GetBytes("pdf")));
            Assert.Contains("不允许上传该类型的文件！", site.PostFile(U + "UpLoadFileImport", Q("ID", item), "iso.aspx", Encoding.UTF8.GetBytes("pdf")));
            Assert.Equal("iso.pdf;", (string)site.Get(U + "GetCertifiCateTpyeDetail", Q("ItemID", item))["CERTIFICATETYPENFileName"]);
            site.PostFile(U + "UpLoadFileImport", Q("ID", item), "iso.pdf", Encoding.UTF8.GetBytes("p")); // a shorter file replaces the whole file
            Assert.Equal("p", File.ReadAllText(((string)Site.Sql("SELECT FILEPATH FROM ICSCERTIFICATEITEMDETAIL WHERE ID = @ID", new SqlParameter("@ID", item))).TrimEnd(';')));
            Assert.Equal(1, (int)Grid(site, "GetGridJson", Json("VENDORCODE", ven))["rows"][0]["FINISHCOUNT"]);
            Assert.Equal("ISO-1", (string)Grid(site, "GetICSCertifiiCateItemDetailSearch", Json("VENDORCODE", ven, "STATUS", "已完成"))["rows"].Single()["CERTIFICATENO"]);
            Assert.Equal(2, (int)Grid(site, "GetICSCertifiiCateItemDetail", Json("VENDORCODE", ven, "CERTIFICATETPYECODE", type))["records"]);
        }

        [Fact]
        public void QualityCertificationIsAddedFilledAndDeleted()
        {
            var site = Open("CertificateItemDetailAdd");
            string type = TypeWithItems(site), ven = Vendor();
            Assert.Equal("保存成功！", (string)site.Post(U + "SubmitCeriIFicateRel", Q("keyValue", List(ven), "keyValue2", List(type)))["message"]);
            Assert.Equal(2, (int)Grid(site, "GetGridJsonICSCERTIFICATE2", Json("VENDORCODE", ven))["rows"].Single()["ITEMCOUNT"]);
            var types = JArray.Parse(site.GetText(U + "GetCertiFicateTypeNameRZ", Q("queryJson", Json("VENDORCODE", ven), "WorkPoint", "1001")));
            Assert.Equal(1, (int)types.Single(t => (string)t["CERTIFICATETPYECODE"] == type)["CHECKED"]);
            var details = Grid(site, "GetICSCertifiiCateItemDetailSearchZL", Json("VENDORCODE", ven));
            Assert.Equal(2, (int)details["records"]);
            Assert.Contains("上传成功！", site.PostFile(U + "UpLoadFileImportXM", Q("ID", (string)details["rows"][0]["ID"], "WorkPoint", "1001"), "zl.pdf", Encoding.UTF8.GetBytes("pdf")));
            site.PostFile(U + "UpLoadFileImportXM", Q("ID", (string)details["rows"][0]["ID"], "WorkPoint", "1001"), "zl.pdf", Encoding.UTF8.GetBytes("z"));
            Assert.Equal("z", site.GetText("/File/VendorFile/1001/zl.pdf"));
            Assert.Contains("上传失败", site.PostFile(U + "UpLoadFileImportXM", Q("ID", "", "WorkPoint", "1001"), "zl.pdf", Encoding.UTF8.GetBytes("pdf")));
            Assert.Equal("删除成功！", (string)site.Post(U + "DeleteCertiFicateiteRZ", Q("keyValue", List(type), "VENDORCODE", ven))["message"]);
            Assert.Equal(0, (int)Grid(site, "GetGridJsonICSCERTIFICATE2", Json("VENDORCODE", ven))["records"]);
            Assert.Equal(0, (int)Grid(site, "GetICSCertifiiCateItemDetailSearchZL", Json("VENDORCODE", ven))["records"]);
        }

        static string Archive(Site site, string email)
        {
            string code = Site.Unique("TV");
            var saved = site.Post(U + "SubmitVendor", Q("keyValue", Json("TEMPVENDORCODE", code, "cVenCode", code, "cVenName", "临时供应商" + code, "cVenEmail", email, "ADDITION4", "XM1")));
            Assert.Equal("保存成功！", (string)saved["message"]);
            return code;
        }

        [Fact]
        public void TemporaryArchiveIsNumberedSavedAndAttached()
        {
            var site = Open("TemporaryVendorAdd");
            string cls = Site.Unique("K");
            Site.Sql("INSERT INTO UFDATA_001.dbo.VendorClass (cVCCode, cVCName) VALUES (@c, N'原材料')", new SqlParameter("@c", cls));
            Assert.Contains(cls, site.GetText(U + "GetCVCCode"));
            Assert.Contains(cls, site.GetText(U + "GetVCCode"));
            foreach (var list in new[] { "GetVenSSCode", "GetcVenExch_name", "GetVenBankCode" })
                Assert.StartsWith("[", site.GetText(U + list));
            string no = (string)site.Get(U + "GetSTNO", Q("WorkPoint", "1001"))["TEMPVENDORCODE"];
            Assert.StartsWith("LS" + DateTime.Now.ToString("yyyyMMdd"), no);
            Assert.StartsWith("XM", (string)site.Get(U + "GetProjectCode", Q("WorkPoint", "1001"))["ADDITION4"]);
            var saved = site.Post(U + "SubmitVendor", Q("keyValue", Json("TEMPVENDORCODE", no, "cVenName", "临时供应商甲", "cVCCode", cls, "iVenTaxRate", "13", "bVenCargo", "1", "cVenStartTime", "2026-01-01")));
            Assert.Equal("保存成功！", (string)saved["message"]);
            Assert.NotEqual(no, (string)site.Get(U + "GetSTNO", Q("WorkPoint", "1001"))["TEMPVENDORCODE"]);
            var vendor = site.Get(U + "GetCertifiCateVendor", Q("cVenCode", no));
            Assert.Equal("临时供应商甲", (string)vendor["cVenName"]);
            Assert.Equal("True", (string)vendor["bVenCargo"]);
            Assert.Equal("临时供应商甲", (string)Grid(site, "GetVendorTempByYL", Json("TEMPVENDORCODE", no))["rows"].Single()["cVenName"]);
            Assert.Contains("上传成功！", site.PostFile(U + "UpLoadFileImportBYPRVendor", Q("TEMPVENDORCODELS", no, "WorkPoint", "1001"), "agreement.pdf", Encoding.UTF8.GetBytes("pdf")));
            site.PostFile(U + "UpLoadFileImportBYPRVendor", Q("TEMPVENDORCODELS", no, "WorkPoint", "1001"), "agreement.pdf", Encoding.UTF8.GetBytes("a"));
            Assert.Equal("a", site.GetText("/File/VendorFile/" + no + "/agreement.pdf"));
            Assert.Equal("agreement.pdf;", (string)Grid(site, "GetVendorTemp", Json("TEMPVENDORCODE", no))["rows"].Single()["FILENAME"]);
            Assert.Equal("临时编码和供应商名称不能为空！", (string)site.Post(U + "SubmitVendor", Q("keyValue", Json("TEMPVENDORCODE", no)))["message"]);
        }

        [Fact]
        public void ArchiveIsPushedToOaRevokedAndMailed()
        {
            var site = Open("TemporaryVendor");
            string code = Archive(site, "buyer@example.com");
            var pushed = site.Post(U + "SubmitVendorRegister", Q("keyValue", Json("TEMPVENDORCODE", code)));
            Assert.True((bool)pushed["code"]);
            string oa = (string)pushed["success"];
            Assert.StartsWith("OA", oa);
            Assert.Contains(Directory.GetFiles("/tmp/alvizo-run/services/received"), f => File.ReadAllText(f).Contains(code));
            var row = Grid(site, "GetVendorTemp", Json("TEMPVENDORCODE", code))["rows"].Single();
            Assert.Equal(oa, (string)row["ADDITION3"]);
            Assert.Equal("OA撤销成功！", (string)site.Post(U + "CleanPreSubmitOARejict", Q("ADDITION3", oa, "WorkPoint", "1001", "ADDITION4", "XM1", "TEMPVENDORCODE", code))["message"]);
            Assert.Equal("OA撤销失败！", (string)site.Post(U + "CleanPreSubmitOARejict", Q("ADDITION3", "", "WorkPoint", "1001", "ADDITION4", "XM1", "TEMPVENDORCODE", code))["message"]);
            Assert.Equal("OA推送成功", (string)site.Post(U + "PreSubmitOARejict", Q("TEMPVENDORCODE", code, "WorkPoint", "1001", "Vendor", ""))["message"]);
            Assert.Equal("邮件发送成功", (string)site.Post(U + "PreSendMail", Q("TEMPVENDORCODE", code, "WorkPoint", "1001", "Vendor", "甲"))["message"]);
            Assert.Contains(Directory.GetFiles("/tmp/alvizo-mail"), f => File.ReadAllText(f).Contains("buyer@example.com") && File.ReadAllText(f).Contains(code));
            string noMail = Archive(site, "");
            Assert.Equal("邮件发送失败，失败原因：供应商" + noMail + "没有邮箱！", (string)site.Post(U + "PreSendMail", Q("TEMPVENDORCODE", noMail, "WorkPoint", "1001", "Vendor", ""))["message"]);
            Assert.Equal("推送失败，失败原因：临时档案X" + noMail + "不存在！", (string)site.Post(U + "PreSubmitOARejict", Q("TEMPVENDORCODE", "X" + noMail, "WorkPoint", "1001", "Vendor", ""))["message"]);
        }

        static byte[] Excel(params string[][] rows)
        {
            var book = new HSSFWorkbook();
            ISheet sheet = book.CreateSheet("人员");
            var all = new[] { new[] { "临时编码", "姓名", "岗位", "电话", "邮箱", "资格" } }.Concat(rows).ToArray();
            for (int r = 0; r < all.Length; r++)
            {
                IRow row = sheet.CreateRow(r);
                for (int c = 0; c < all[r].Length; c++) row.CreateCell(c).SetCellValue(all[r][c]);
            }
            using (var ms = new MemoryStream()) { book.Write(ms); return ms.ToArray(); }
        }

        [Fact]
        public void PersonnelAreImportedFromExcel()
        {
            var site = Open("TemporaryVendor");
            string code = Archive(site, "");
            var done = JObject.Parse(site.PostFile(U + "UploadFile", Q(), "staff.xls", Excel(new[] { code, "张三", "质检员", "138", "", "内审员" }, new[] { code, "李四", "工程师", "139", "", "" })));
            Assert.Equal("导入成功2条！", (string)done["success"]);
            Assert.Equal(2, (int)Site.Sql("SELECT COUNT(*) FROM ICSPREVENDORDetail WHERE TEMPVENDORCODE = @c AND TABTYPE = 'PersonnelStatus'", new SqlParameter("@c", code)));
            var unknown = JObject.Parse(site.PostFile(U + "UploadFile", Q(), "staff.xls", Excel(new[] { code + "X", "王五", "", "", "", "" })));
            Assert.Equal("第2行：临时供应商编码" + code + "X不存在！", (string)unknown["success"]);
            var text = JObject.Parse(site.PostFile(U + "UploadFile", Q(), "staff.txt", Encoding.UTF8.GetBytes("张三")));
            Assert.Equal("只可以选择Excel(.xls .xlsx)文件", (string)text["success"]);
        }

        [Fact]
        public void CertificationQueryIsExportedToExcel()
        {
            var site = Open("CeriIFicateItemDetailSearch");
            string type = TypeWithItems(site), ven = Vendor();
            site.Post(U + "SubmitCeriIFicate", Q("keyValue", List(ven), "keyValue2", List(type), "WorkPoint", "1001"));
            byte[] xls = site.PostBytes(U + "ExportAll", Q("WorkPoint", "1001", "VenCode", ven, "VenName", "", "CERTIFICATETPYECODE", type, "CERTIFICATETYPENAME", "",
                "CERTIFICATEITEMCODE", "", "CERTIFICATEITEMNAME", "", "status", "未完成"));
            ISheet sheet = new HSSFWorkbook(new MemoryStream(xls)).GetSheetAt(0);
            Assert.Equal(2, sheet.LastRowNum);
            Assert.Equal(ven, sheet.GetRow(1).GetCell(1).StringCellValue);
        }
    }
}
