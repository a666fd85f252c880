using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Xunit;

namespace AlviZo.Tests
{
    /// <summary>VEN-01..08 vendor registration.</summary>
    public class VendorRegisterTests
    {
        const string U = "/SRM/ICSVenDorRegister/";

        internal static Dictionary<string, string> Q(params string[] kv)
        {
            var d = new Dictionary<string, string>();
            for (int i = 0; i + 1 < kv.Length; i += 2) d[kv[i]] = kv[i + 1];
            return d;
        }

        static JObject Tab(string code, params JObject[] rows) { return new JObject { { "TEMPVENDORCODE", code }, { "rows", new JArray(rows) } }; }

        /// <summary>Logs in, opens the registration page and keeps the basic tab of a new registration.</summary>
        static Site Register(out string code, out string name)
        {
            var site = Site.LogIn();
            site.Page(U + "ICSVendorImproveData");
            code = Site.Unique("REG");
            name = Site.Unique("公司");
            var saved = site.Post(U + "TemporaryCreate", Q("TsType", "0", "keyValue", new JObject { { "TEMPVENDORCODE", code }, { "TEMPVENDORNAME", name }, { "CONTACTEMAIL", code + "@example.com" } }.ToString()));
            Assert.Equal("信息暂存成功！", (string)saved["message"]);
            return site;
        }

        [Fact]
        public void ListsComeFromTheErpAndTheDictionary()
        {
            var site = Site.LogIn();
            site.Page(U + "ICSSupplyCompany");
            string country = Site.Unique("C"), currency = Site.Unique("Y").Substring(0, 8);
            Site.Sql("INSERT INTO UFDATA_001.dbo.Country (cCountryCode, cCountryName) VALUES (@c, N'测试国')", new SqlParameter("@c", country));
            Site.Sql("INSERT INTO UFDATA_001.dbo.foreigncurrency (cexch_code, cexch_name) VALUES (@c, N'测试币')", new SqlParameter("@c", currency));
            Assert.Contains(country, site.GetText(U + "GetU8Country"));
            Assert.Contains(country, site.GetText(U + "GetU8CountryByPN"));
            Assert.Contains(currency, site.GetText(U + "GetU8cVenExch"));
            Assert.Contains(currency, site.GetText(U + "GetU9cVenExchByPN"));
            Assert.Contains("生产物料", site.GetText(U + "GetBuisece"));
            Assert.Contains("总经理", site.GetText(U + "GetItemDetailsByPosition"));
            Assert.Equal(2, site.Get(U + "ToLoadInfo", Q("RoleEnCode", "Position", "WorkPoint", "1001"))["rows"].Count());
        }

        [Fact]
        public void ChecksFindNameMailWorkPointAndStatus()
        {
            string code, name;
            var site = Register(out code, out name);
            Assert.True((bool)site.Get(U + "SeachVendorName", Q("TEMPVENDORNAME", name, "WorkPoint", "1001"))["success"]);
            Assert.False((bool)site.Get(U + "SeachVendorName", Q("TEMPVENDORNAME", name + "X", "WorkPoint", "1001"))["success"]);
            Assert.False((bool)site.Get(U + "SeachVendorNameByOld", Q("TEMPVENDORNAME", name, "WorkPoint", "1001"))["success"]);
            Assert.True((bool)site.Get(U + "GetCountC", Q("CONTACTEMAIL", code + "@example.com", "WorkPoint", "1001"))["success"]);
            Assert.Equal("1001", (string)site.Get(U + "SeachVendorWorkprint", Q("TEMPVENDORCODE", code, "TEMPVENDORNAME", ""))["WorkPoint"]);
            Assert.False((bool)site.Get(U + "GetICSPREVENDORStatus", Q("TEMPVENDORCODE", code))["success"]);
            Assert.False((bool)site.Get(U + "GetPREVENDORRelatedPersonStatus", Q("TEMPVENDORCODE", code))["success"]);
            Assert.Contains("不是正式供应商", (string)site.Get(U + "ISRegistr", Q("VENDORCODE", code))["returnMsg"]);
        }

        [Fact]
        public void QichachaAnswersLegalDataOrNothing()
        {
            var site = Site.LogIn();
            site.Page(U + "ICSSupplyCompany");
            Assert.Equal("李敏", (string)site.Post(U + "GetQCC", Q("TEMPVENDORNAME", "上海新材电子科技有限公司"))["rows"]["OperName"]);
            Assert.Equal("91310115MA1YYYYY2B", (string)site.Post(U + "GetCreditCode", Q("TEMPVENDORNAME", "上海新材电子科技有限公司"))["rows"]["CreditCode"]);
            var none = site.Post(U + "GetQCC", Q("TEMPVENDORNAME", "不存在的公司"));
            Assert.Equal("error", (string)none["state"]);
            Assert.Contains("企查查未查到该企业", (string)none["message"]);
        }

        [Fact]
        public void TabsAreKeptListedAndDeleted()
        {
            string code, name;
            var site = Register(out code, out name);
            var person = new JObject { { "PERSONNAME", "张三" }, { "RELATION", "股东" } };
            var ok = new[] {
                site.Post(U + "TemporaryCreate", Q("TsType", "1", "keyValue", new JObject { { "TEMPVENDORCODE", code }, { "BANKNAME", "工商银行" }, { "BANKACCOUNT", "6222" } }.ToString())),
                site.Post(U + "TemporaryCreateByPN", Q("TsType", "2", "keyValue", Tab(code, person).ToString())),
                site.Post(U + "TemporaryCreate", Q("TsType", "4", "keyValue", Tab(code, new JObject { { "ITEMNAME", "李四" }, { "ITEMSPEC", "质量经理" } }, new JObject { { "ITEMNAME", "王五" } }).ToString())),
                site.Post(U + "TemporaryCreate", Q("TsType", "7", "keyValue", Tab(code, new JObject { { "INVNAME", "螺钉" }, { "NATURE", "制造商" } }, new JObject { { "INVNAME", "垫圈" }, { "NATURE", "送货商" }, { "ENTERPRISE", "甲公司" } }).ToString()))
            };
            foreach (var r in ok) Assert.Equal("信息暂存成功！", (string)r["message"]);
            var grid = Q("TEMPVENDORCODE", code, "rows", "20", "page", "1");
            Assert.Equal("工商银行", (string)site.Get(U + "GetGridJson", grid)["rows"][0]["BANKNAME"]);
            Assert.Equal(2, (int)site.Get(U + "GetPreVendorPersonnelStatusGrid", grid)["records"]);
            Assert.True((bool)site.Get(U + "GetPREVENDORRelatedPersonStatus", Q("TEMPVENDORCODE", code))["success"]);
            var supply = site.Get(U + "GetIntendedSupply", grid);
            Assert.Equal(2, (int)supply["records"]);
            Assert.Equal("删除成功！", (string)site.Get(U + "DeleteICSPREVENDORIntendedSupply", Q("ID", (string)supply["rows"][0]["ID"]))["message"]);
            Assert.Equal(1, (int)site.Get(U + "GetIntendedSupply", grid)["records"]);

            var all = site.Post(U + "TemporarySave", Q("keyValueVENDORBasic", new JObject { { "TEMPVENDORCODE", code }, { "TEMPVENDORNAME", name + "改" } }.ToString(),
                "keyValueVENDORContact", Tab(code, new JObject { { "ITEMNAME", "赵六" }, { "PHONE", "138" } }).ToString()));
            Assert.Equal("信息保存成功！", (string)all["message"]);
            Assert.Equal(name + "改", (string)site.Get(U + "GetGridJson", grid)["rows"][0]["TEMPVENDORNAME"]);
            // mistakes the code checks: no company name; bank before the basic tab
            Assert.Equal("供应商名称不能为空！", (string)site.Post(U + "TemporaryCreate", Q("TsType", "0", "keyValue", "{\"TEMPVENDORNAME\":\" \"}"))["message"]);
            Assert.Equal("请先暂存基本信息！", (string)site.Post(U + "TemporaryCreate", Q("TsType", "1", "keyValue", "{\"TEMPVENDORCODE\":\"" + code + "X\"}"))["message"]);
        }

        [Fact]
        public void EquipmentTabsAreSavedListedAndDeleted()
        {
            string code, name;
            var site = Register(out code, out name);
            var make = new JObject { { "TEMPVENDORCODE", code },
                { "Equipment", new JArray(new JObject { { "ITEMNAME", "冲床" }, { "QTY", 3 } }, new JObject { { "ITEMNAME", "车床" }, { "QTY", 2 } }) },
                { "MainProcess", new JArray(new JObject { { "ITEMNAME", "冲压" } }) } };
            Assert.Equal("信息保存成功！", (string)site.Post(U + "TemporarySaveByPN", Q("keyValueobj", make.ToString()))["message"]);
            var grid = Q("TEMPVENDORCODE", code, "rows", "20", "page", "1");
            var equipment = site.Get(U + "GetGridJsonByEquipmentByPN", grid);
            Assert.Equal(2, (int)equipment["records"]);
            Assert.Equal(1, (int)site.Get(U + "GetGridJsonByMainProcess", grid)["records"]);
            Assert.Equal(0, (int)site.Get(U + "GetGridJsonByChemicalSubstances", grid)["records"]);
            Assert.Equal("删除成功！", (string)site.Get(U + "EquipmentDel", Q("ID", (string)equipment["rows"][0]["ID"]))["message"]);
            Assert.Equal(1, (int)site.Get(U + "GetGridJsonByEquipment", grid)["records"]);
        }

        [Fact]
        public void CertificatesAreUploadedListedAndDeleted()
        {
            string code, name;
            var site = Register(out code, out name);
            string up = site.PostFile(U + "UpLoadFileImport", Q("ENDDATE", "2027-12-31", "ID", code, "GGUID", "", "ADDITION1", "营业执照", "CERTIFICATEITEMCODE", "YYZZ"), "licence.pdf", Encoding.UTF8.GetBytes("pdf"));
            Assert.Contains("上传成功！", up);
            var certs = site.Get(U + "GetVENDORCERTIFICATE", Q("TEMPVENDORCODE", code, "rows", "20", "page", "1"));
            Assert.Equal("licenceYYZZ.pdf;", (string)certs["rows"][0]["FILENAME"]);
            Assert.Equal(1, site.Get(U + "GetFileInfo", Q("TEMPVENDORCODE", code))["rows"].Count());
            Assert.Equal("删除成功！", (string)site.Get(U + "DeleteFileInfo", Q("ID", (string)certs["rows"][0]["ID"]))["message"]);
            Assert.Equal(0, (int)site.Get(U + "GetVENDORCERTIFICATE", Q("TEMPVENDORCODE", code, "rows", "20", "page", "1"))["records"]);
            string other = Site.Unique("f") + ".txt";
            Assert.True((bool)JObject.Parse(site.PostFile(U + "UpLoadFile", Q("Type", "其他"), other, Encoding.UTF8.GetBytes("x")))["sucess"]);
            Assert.Equal("不允许上传该类型的文件！", (string)JObject.Parse(site.PostFile(U + "UpLoadFile", Q("Type", "其他"), "other.aspx", Encoding.UTF8.GetBytes("x")))["message"]);
            Assert.Equal(1, (int)Site.Sql("SELECT COUNT(*) FROM ICSVENDORCERTIFICATE WHERE FILENAME = @f AND TEMPVENDORCODE = 'admin'", new SqlParameter("@f", other)));
        }

        [Fact]
        public void RegistrationIsSubmittedOnceAndOldVendorMustExist()
        {
            string code, name;
            var site = Register(out code, out name);
            var key = Q("keyValue", new JObject { { "TEMPVENDORCODE", code } }.ToString());
            var first = site.Post(U + "SubmitVendorRegister", key);
            Assert.True((bool)first["success"]);
            Assert.Equal("提交成功，请等待审核！", (string)first["returnMsg"]);
            Assert.True((bool)site.Get(U + "GetICSPREVENDORStatus", Q("TEMPVENDORCODE", code))["success"]);
            var again = site.Post(U + "SubmitVendorRegisterByYL", key);
            Assert.False((bool)again["success"]);
            Assert.Contains("不能重复提交", (string)again["returnMsg"]);

            string code2, name2, ven = Site.Unique("V");
            Register(out code2, out name2);
            var old = Q("keyValue", new JObject { { "TEMPVENDORCODE", code2 }, { "VENDORCODE", ven } }.ToString());
            Assert.Contains("不是正式供应商", (string)site.Post(U + "SubmitOldVendorRegister", old)["returnMsg"]);
            Site.Sql("INSERT INTO ICSVendor (ID, VenCode, VenName, WorkPoint) VALUES (@v, @v, N'老供应商', '1001')", new SqlParameter("@v", ven));
            Assert.Equal("老供应商", (string)site.Get(U + "GetOldVenDor", Q("Account", ven))["rows"][0]["VenName"]);
            Assert.True((bool)site.Post(U + "SubmitOldVendorRegister", old)["success"]);
        }

        static string Submitted(out Site site)
        {
            string code, name;
            site = Register(out code, out name);
            site.Post(U + "SubmitVendorRegister", Q("keyValue", new JObject { { "TEMPVENDORCODE", code } }.ToString()));
            return code;
        }

        [Fact]
        public void ReviewApprovesIntoAVendorOrRefuses()
        {
            Site site;
            string code = Submitted(out site), ven = Site.Unique("V");
            site.Page(U + "ICSPreVendor");
            Assert.Equal("审核通过", (string)site.Get(U + "TemporaryAuditing", Q("TEMPVENDORCODE", code, "VenCode", ven))["message"]);
            Assert.Equal(1, (int)Site.Sql("SELECT COUNT(*) FROM ICSVendor WHERE VenCode = @v AND WorkPoint = '1001'", new SqlParameter("@v", ven)));
            Assert.Contains("不是待初审状态", (string)site.Get(U + "TemporaryAuditing", Q("TEMPVENDORCODE", code, "VenCode", ven))["message"]);

            string pn = Submitted(out site), ven2 = Site.Unique("V");
            site.Get(U + "CGTemporaryAuditingByPN", Q("TEMPVENDORCODE", pn, "VenCode", ven2));
            Assert.Equal(0, (int)Site.Sql("SELECT COUNT(*) FROM ICSVendor WHERE VenCode = @v", new SqlParameter("@v", ven2)));
            Assert.Equal("审核通过", (string)site.Get(U + "JLTemporaryAuditingByPN", Q("TEMPVENDORCODE", pn, "VenCode", ven2))["message"]);
            Assert.Equal(1, (int)Site.Sql("SELECT COUNT(*) FROM ICSVendor WHERE VenCode = @v", new SqlParameter("@v", ven2)));

            string no = Submitted(out site);
            Assert.Equal("操作成功", (string)site.Get(U + "TemporaryAuditingRefuse", Q("TEMPVENDORCODE", no, "BUSINESSSCOPE", "资料不全"))["message"]);
            var grid = site.Get(U + "GetGridJsonOrderBy", Q("TEMPVENDORCODE", no, "rows", "20", "page", "1"));
            Assert.Equal("审核拒绝", (string)grid["rows"][0]["RegistrationStatus"]);
            Assert.Equal("请输入供应商编码！", (string)site.Get(U + "TemporaryAuditing", Q("TEMPVENDORCODE", no, "VenCode", ""))["message"]);
        }
    }
}
