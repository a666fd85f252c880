using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

namespace AlviZo.Tests
{
    /// <summary>RP-01 to RP-07: configurable common reports.</summary>
    public class CommonReportTests
    {
        private const string Base = "/SystemManage/CommonReport/";
        private readonly Site site = Site.LogIn();
        private readonly string menuID = Site.Unique("menu");
        private readonly string user = Site.Unique("U");
        private string sourceID;

        private static Dictionary<string, string> Form(params string[] pairs)
        {
            var d = new Dictionary<string, string>();
            for (int i = 0; i < pairs.Length; i += 2)
                d[pairs[i]] = pairs[i + 1];
            return d;
        }

        /// <summary>A menu whose data source lists three messages of its own user (RP-03).</summary>
        private JObject MenuWithSource()
        {
            Site.Sql("INSERT INTO Sys_ReportMenu (MenuID, MenuTag, MenuName) VALUES (@id, @id, N'消息报表')", new SqlParameter("@id", menuID));
            foreach (var n in new[] { "A", "B", "C" })
                Site.Sql("INSERT INTO ICSSrmMessage (MESSAGEID, MESSAGETITLE, MUSER, MTIME, WorkPoint) VALUES (@id, @t, @u, GETDATE(), '1001')",
                    new SqlParameter("@id", Site.Unique("m")), new SqlParameter("@t", "标题" + n), new SqlParameter("@u", user));
            site.Page(Base + "DataSource");
            string result = site.PostText(Base + "SetDataSource", Form("SysDataSourceFlag", "1", "DbId", "db-srm", "MenuID", menuID, "SourceID", "",
                "FormatSql", "SELECT MESSAGETITLE, MUSER, MTIME FROM ICSSrmMessage WHERE MUSER = '" + user + "'"));
            Assert.Equal("操作成功", result);
            JObject menu = (JObject)site.Get(Base + "GetMenu", Form("MenuID", menuID));
            sourceID = (string)menu["SourceID"];
            return menu;
        }

        [Fact]
        public void ConfiguredReportRunsWithConditionAndPaging()
        {
            JObject menu = MenuWithSource();
            Assert.Equal("1", (string)menu["IsExistsDataSource"]);
            Assert.Equal(new[] { "MESSAGETITLE", "MUSER", "MTIME" }, JArray.Parse((string)menu["Cols"]).Select(c => (string)c["name"]));
            var grid = site.Get(Base + "GetGridJsonNew", Form("MenuID", menuID, "sqlTxt_Condition", "MESSAGETITLE <> '标题A'", "DBName", "AlviZo", "TempName", "", "rows", "1", "page", "2"));
            Assert.Equal(2, (int)grid["records"]);
            Assert.Equal(2, (int)grid["total"]);
            Assert.Single(grid["rows"]);
        }

        [Fact]
        public void DataSourceWithBadSqlIsRefusedAndClearAllRemovesIt()
        {
            MenuWithSource();
            string result = site.PostText(Base + "SetDataSourceText", Form("SysDataSourceFlag", "1", "DbId", "db-srm", "FormatSql", "SELECT NoSuchColumn FROM ICSSrmMessage"));
            Assert.NotEqual("OK", result);
            Assert.Equal("清空成功", site.PostText(Base + "ClearAll", Form("MenuID", menuID)));
            Assert.Equal("0", (string)site.Get(Base + "GetMenuSQL", Form("MenuID", menuID))[0]["IsExistsDataSource"]);
        }

        [Fact]
        public void ColumnsAndFormatsAreSavedAndHiddenColumnsLeaveTheExport()
        {
            MenuWithSource();
            var cols = (JArray)site.Get(Base + "GetCols", Form("SourceID", sourceID))["rows"];
            var list = new JArray(cols.Select(c => new JObject { { "ColId", c["ColId"] }, { "ColCaption", (string)c["ColName"] == "MUSER" ? "创建人" : (string)c["ColName"] },
                { "ColWidth", 80 }, { "IsHidden", (string)c["ColName"] == "MTIME" ? "1" : "0" }, { "Sort", c["Sort"] } }));
            Assert.Equal("操作成功。", site.PostText(Base + "SetCols", Form("SourceID", sourceID, "List_Cols", list.ToString())));
            string colId = (string)cols.First(c => (string)c["ColName"] == "MUSER")["ColId"];
            Assert.Equal("保存成功。", site.PostText(Base + "SetGridFormat", Form("ColId", colId, "List_GridFormat", "[{\"FormatType\":\"color\",\"FormatValue\":\"red\"}]")));
            Assert.Equal("red", (string)site.Get(Base + "GetGridFormat", Form("ColId", colId))["rows"][0]["FormatValue"]);

            var menu = site.Get(Base + "GetMenu", Form("MenuID", menuID));
            Assert.True((bool)JArray.Parse((string)menu["Cols"]).Single(c => (string)c["name"] == "MTIME")["hidden"]);
            Assert.Equal("color", (string)menu["GridFormatCols"][0]["FormatType"]);

            // RP-02: the export leaves out the hidden column and uses the captions.
            byte[] xls = site.PostBytes(Base + "ExportAll", Form("sqlTxt", System.Uri.EscapeDataString((string)menu["sqlTxt"]), "DBName", "AlviZo", "TempName", "", "MenuID", menuID));
            Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }, xls.Take(4).ToArray());
            var workbook = new NPOI.HSSF.UserModel.HSSFWorkbook(new System.IO.MemoryStream(xls));
            var header = workbook.GetSheetAt(0).GetRow(0);
            Assert.Equal(new[] { "MESSAGETITLE", "创建人" }, header.Cells.Select(c => c.StringCellValue));
            Assert.Equal(4, workbook.GetSheetAt(0).PhysicalNumberOfRows);
        }

        [Fact]
        public void CrossExportSpreadsTheXColumn()
        {
            MenuWithSource();
            var cols = (JArray)site.Get(Base + "GetCols", Form("SourceID", sourceID))["rows"];
            var list = new JArray(cols.Select(c => new JObject { { "ColId", c["ColId"] }, { "ColCaption", (string)c["ColName"] == "MESSAGETITLE" ? "标题" : (string)c["ColName"] },
                { "ColWidth", 100 }, { "IsHidden", "0" }, { "Sort", c["Sort"] } }));
            Assert.Equal("操作成功。", site.PostText(Base + "SetCols", Form("SourceID", sourceID, "List_Cols", list.ToString())));
            string sql = "SELECT MUSER, MESSAGETITLE, 1 AS Qty FROM ICSSrmMessage WHERE MUSER = '" + user + "'";
            byte[] xls = site.PostBytes(Base + "ExportAllNew", Form("sqlTxt", System.Uri.EscapeDataString(sql), "DBName", "AlviZo", "TempName", "", "MenuID", menuID, "XCol", "MESSAGETITLE"));
            var sheet = new NPOI.HSSF.UserModel.HSSFWorkbook(new System.IO.MemoryStream(xls)).GetSheetAt(0);
            Assert.Equal(new[] { "MUSER", "标题A", "标题B", "标题C" }, sheet.GetRow(0).Cells.Select(c => c.StringCellValue));
            Assert.Equal(2, sheet.PhysicalNumberOfRows);
        }

        [Fact]
        public void ConditionsDefaultsAndValuePicker()
        {
            MenuWithSource();
            string bad = site.PostText(Base + "SetCondition", Form("SourceID", sourceID, "List_Condition", "[{\"ColName\":\"NoSuch\"}]"));
            Assert.Contains("不在数据源中", bad);
            Assert.Equal("操作成功。", site.PostText(Base + "SetCondition", Form("SourceID", sourceID,
                "List_Condition", "[{\"ColName\":\"MESSAGETITLE\",\"Caption\":\"标题\",\"Operator\":\"like\"}]")));
            var condition = site.Get(Base + "GetCondition", Form("SourceID", sourceID))["rows"].Single();
            Assert.Equal("操作成功。", site.PostText(Base + "SetDefaultRecord", Form("SourceID", sourceID, "List_Record", new JArray(new JObject { { "ID", condition["ID"] }, { "DefaultValue", "标题B" } }).ToString())));
            Assert.Equal("标题B", (string)site.Get(Base + "GetCondition", Form("SourceID", sourceID))["rows"][0]["DefaultValue"]);
            Assert.Equal(3, ((JArray)site.Get(Base + "GetFilter", Form("SourceID", sourceID))["rows"]).Count);

            var picked = site.Get(Base + "GetColsSelectGrid", Form("SourceID", sourceID, "ColsName", "MESSAGETITLE", "InputKey", "题c"));
            Assert.Equal("MESSAGETITLE", (string)picked["ColsName"]);
            Assert.Equal("标题C", (string)picked["TableInfos"].Single()["MESSAGETITLE"]);
            Assert.Equal("无菜单数据", site.GetText(Base + "GetColsSelectGrid", Form("SourceID", sourceID, "ColsName", "MUSER; DROP TABLE x", "InputKey", "")));
        }

        [Fact]
        public void ColumnLimitedToAnotherRoleIsHiddenUntilDeleted()
        {
            MenuWithSource();
            Assert.Equal("操作成功。", site.PostText(Base + "SetColsVisibleAdd", Form("Cols", "MUSER", "Roles", "role-buyer", "MenuID", menuID)));
            Assert.Equal("MUSER", (string)site.Get(Base + "GetHiddenCols", Form("MenuID", menuID, "Cols", "")).Single()["ColName"]);
            Assert.True((bool)JArray.Parse((string)site.Get(Base + "GetMenu", Form("MenuID", menuID))["Cols"]).Single(c => (string)c["name"] == "MUSER")["hidden"]);

            var grid = site.Get(Base + "GetColsVisible", Form("MenuID", menuID, "Roles", "role-buyer", "Cols", "", "rows", "10", "page", "1"));
            Assert.Equal("采购员", (string)grid["rows"].Single()["RoleName"]);
            Assert.Equal("操作成功。", site.PostText(Base + "SetColsVisibleAdd", Form("Cols", "MUSER", "Roles", "role-admin", "MenuID", menuID)));
            Assert.False((bool)JArray.Parse((string)site.Get(Base + "GetMenu", Form("MenuID", menuID))["Cols"]).Single(c => (string)c["name"] == "MUSER")["hidden"]);

            string ids = string.Join(",", site.Get(Base + "GetColsVisible", Form("MenuID", menuID, "Roles", "", "Cols", "MUSER", "rows", "10", "page", "1"))["rows"].Select(r => (string)r["ID"]));
            Assert.Equal("操作成功。", site.PostText(Base + "SetColsVisibleDel", Form("MenuID", menuID, "IDList", ids)));
            Assert.Equal(0, (int)site.Get(Base + "GetColsVisible", Form("MenuID", menuID, "Roles", "", "Cols", "", "rows", "10", "page", "1"))["records"]);
            Assert.Equal(2, ((JArray)site.Get(Base + "GetRoles")).Count);
        }
    }
}
