using Newtonsoft.Json.Linq;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace AlviZo.Tests
{
    /// <summary>BS-01 to BS-33 basic settings (master data), over HTTP as the pages call them.</summary>
    public class BasicSettingsTests
    {
        private const string B = "/SRM/BasicSettings/";

        private static Site Open(string page = "Warehouse")
        {
            var site = Site.LogIn();
            site.Page(B + page);
            return site;
        }

        private static Dictionary<string, string> D(string[] kv)
        {
            var d = new Dictionary<string, string>();
            for (int i = 0; i < kv.Length; i += 2) d[kv[i]] = kv[i + 1];
            return d;
        }

        private static string J(params object[] kv)
        {
            var o = new JObject();
            for (int i = 0; i < kv.Length; i += 2) o[(string)kv[i]] = JToken.FromObject(kv[i + 1]);
            return o.ToString();
        }

        private static string A(params string[] items) { return new JArray(items).ToString(); }
        private static JObject Post(Site s, string action, params string[] kv) { return s.Post(B + action, D(kv)); }
        private static JToken Get(Site s, string action, params string[] kv) { return JToken.Parse(s.GetText(B + action, D(kv))); }
        private static JArray Rows(JToken r) { return r is JArray ? (JArray)r : (JArray)r["rows"]; }
        private static JToken Row(JToken r, string col, string value) { return Rows(r).FirstOrDefault(x => (string)x[col] == value); }

        private static void Ok(JObject r, string message = null)
        {
            Assert.True((string)r["state"] == "success", r.ToString());
            if (message != null) Assert.Equal(message, (string)r["message"]);
        }

        private static void Fails(JObject r, string message)
        {
            Assert.Equal("error", (string)r["state"]);
            Assert.Equal(message, (string)r["message"]);
        }

        private static object Sql(string sql, params object[] kv)
        {
            var ps = new List<SqlParameter>();
            for (int i = 0; i < kv.Length; i += 2) ps.Add(new SqlParameter((string)kv[i], kv[i + 1]));
            return Site.Sql(sql, ps.ToArray());
        }

        private static string Warehouse(Site s, string code)
        {
            Ok(Post(s, "InsertICSWareHouse", "keyValue", J("WarehouseCode", code, "WarehouseName", "仓库" + code)));
            return (string)Row(Get(s, "GetWarehouse"), "WarehouseCode", code)["ID"];
        }

        private static string Location(Site s, string whId, string code)
        {
            Ok(Post(s, "InsertStack", "keyValue", J("LocationCode", code, "LocationName", "库位" + code, "WHID", whId)));
            return (string)Rows(Get(s, "GetICSLocation", "queryJson", J("LocationCode", code)))[0]["ID"];
        }

        private static void Item(Site s, string code)
        {
            Ok(Post(s, "InsertICSInventory", "keyValue", J("InvCode", code, "InvName", "商品" + code, "InvUnit", "PCS", "EffectiveDays", "30")));
        }

        private static byte[] Xlsx(params string[][] rows)
        {
            var book = new XSSFWorkbook();
            ISheet sheet = book.CreateSheet("Sheet1");
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < rows[r].Length; c++)
                    sheet.CreateRow(r).CreateCell(c);
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < rows[r].Length; c++)
                    sheet.GetRow(r).GetCell(c, MissingCellPolicy.CREATE_NULL_AS_BLANK).SetCellValue(rows[r][c]);
            var ms = new MemoryStream();
            book.Write(ms);
            return ms.ToArray();
        }

        [Fact]
        public void EveryPageOpens()
        {
            var site = Site.LogIn();
            foreach (string page in new[] { "Warehouse", "WarehouseApplyNegAdd", "WarehouseApplyNegUpdate", "ICSStackWMS", "ICSStackWMSAdd", "ICSBadCode", "ICSBadCodeAdd",
                "ICSTypeMaintain", "ICSTypeMaintainAdd", "ICSConfiguration", "ICSConfigurationAdd", "ICSExtensionEnable", "ICSColumnEnable", "ICSExtensionEnableAdd",
                "ICSColumnEnableAdd", "ICSBadReasonGroup", "ICSBadReasonGroupAdd", "ICSInventoryBadGroupAdd", "ICSInventoryBadGroup", "ICSInventoryBadGroupUpdate",
                "ICSContainerBinding", "ICSInventoryBatchEnable", "ICSInventoryBatchEnableAdd", "ICSInventoryBatchEnableUpadte", "ICSInventoryLocation",
                "ICSInventoryLocationAdd", "ICSInventoryLocationUpdate", "ICSContainer", "ICSContainerAdd", "ICSContainerLot", "ICSContainerLotAdd", "ICSContainerLotBinding",
                "ICSLableManage", "ICSLableManageAdd", "ICSLabelTemplate", "ICSLabelTemplateAdd", "ICSINVENTORY", "ICSINVEBTORYAdd", "ICSECG", "ICSSDN", "ICSVenderAdd",
                "ICSDepartmentAdd", "ICSInventoryInspectionGroup", "ICSInventoryInspectionGroupAdd", "ICSSearchInventory", "ICSInspectionGroup", "ICSInspectionListAdd",
                "Sys_WorkPoint", "Sys_WorkPointAdd", "Sys_WorkPointClone", "CleanUpTableData", "MaintainBarcodeTime", "MaintainBarcodeTimeUpdate", "MaintainBatchTime",
                "MaintainBatchTimeUpdate", "ICSlanguage", "ICSlanguageAdd", "ICSInventoryInspectionRulesGroup", "ICSInventoryInspectionRulesGroupAdd",
                "ICSInspectionRulesGroup", "ICSInspectionRulesListAdd" })
                Assert.Contains("<h2>", site.Page(B + page));
            Assert.Contains("SRM/BasicSettings/Warehouse", site.Page("/Home/Index"));
        }

        [Fact]
        public void BS01_WarehousesAreAddedListedLoadedEditedAndDeleted()
        {
            var s = Open();
            string p = Site.Unique("W");
            Warehouse(s, p + "1");
            Warehouse(s, p + "2");
            var list = Get(s, "GetICSWarehouseInfoId", "ID", p, "rows", "20", "page", "1");
            Assert.Equal(2, (int)list["records"]);
            string id = (string)Row(list, "WarehouseCode", p + "1")["ID"];
            Ok(Post(s, "UpdateICSWareHouse", "keyValue", J("ID", id, "WarehouseCode", p + "1", "WarehouseName", "改名", "ApplyNeg", "Y")), "修改成功！");
            var loaded = Post(s, "GetWareHouseInputValue", "ID", id);
            Assert.Equal("改名", (string)loaded["rows"][0]["WarehouseName"]);
            Fails(Post(s, "InsertICSWareHouse", "keyValue", J("WarehouseCode", p + "2")), "仓库代码已存在！");
            Ok(Post(s, "DeleteICSWareHouse", "keyValue", A(id, p + "2")), "删除成功！");
            Assert.Equal(0, (int)Get(s, "GetICSWarehouseInfoId", "ID", p)["records"]);
        }

        [Fact]
        public void BS02_LocationsAreAddedEditedAndDeletedInAWarehouse()
        {
            var s = Open("ICSStackWMS");
            string p = Site.Unique("L");
            string wh = Warehouse(s, p);
            string loc = Location(s, wh, p + "1");
            Location(s, wh, p + "2");
            Fails(Post(s, "InsertStack", "keyValue", J("LocationCode", p + "3", "WHID", "")), "请选择仓库！");
            Ok(Post(s, "UpdateStack", "keyValue", J("ID", loc, "LocationCode", p + "1", "LocationName", "新名", "WHID", wh)));
            var list = Get(s, "GetICSLocation", "queryJson", J("WarehouseCode", p));
            Assert.Equal(2, Rows(list).Count);
            Assert.Equal("新名", (string)Row(list, "ID", loc)["LocationName"]);
            Fails(Post(s, "DeleteICSWareHouse", "keyValue", A(wh)), "仓库下已有库位，不能删除！");
            Ok(Post(s, "DeleteStack", "keyValue", A(loc, p + "2")));
            Ok(Post(s, "DeleteICSWareHouse", "keyValue", A(wh)));
        }

        [Fact]
        public void BS03_LocationLabelsArePrintedAndThePrintControlIsChecked()
        {
            var s = Open("ICSStackWMS");
            string p = Site.Unique("P");
            string wh = Warehouse(s, p);
            string l1 = Location(s, wh, p + "1"), l2 = Location(s, wh, p + "2");
            var r = Post(s, "PrintStack", "keyValue", "['" + l1 + "', '" + l2 + "']");
            Assert.False((bool)r["bIsInstallPrintControl"]);
            string url = Encoding.UTF8.GetString(Convert.FromBase64String((string)r["strPrintData"]));
            Assert.StartsWith(Site.BaseUrl + B + "PrintTemp/PrintTemp", url);
            JObject print = JObject.Parse(s.GetText(url.Substring(Site.BaseUrl.Length)));
            var data = print["PrintData"].ToString();
            Assert.Contains(p + "1", data);
            Assert.Contains(p + "2", data);
            Assert.NotEqual("", (string)print["ReportFileValue"]);
            Assert.StartsWith("http://", (string)print["CookieUrl"]["ServerUrl"]);

            string cookie = Guid.NewGuid().ToString();
            Assert.Equal("NOT", s.GetText(B + "IsCheckInstall?checkInstall=" + cookie));
            s.GetText(B + "IsCheckInstall?cookie=" + cookie);
            Assert.Equal("PrintControlInstall", s.GetText(B + "IsCheckInstall?checkInstall=" + cookie));
        }

        [Fact]
        public void BS04_ScrapCodesAreAddedWithTheirGroupEditedAndDeleted()
        {
            var s = Open("ICSBadCode");
            string p = Site.Unique("BC");
            Item(s, p);
            Assert.NotNull(Row(Get(s, "GetInvCode"), "InvCode", p));
            Ok(Post(s, "InsertBadCode", "keyValue", J("BCGCode", p, "BCGDesc", "外观", "BadCode", p + "1", "BadDesc", "划伤", "InvCode", p)), "添加成功！");
            Ok(Post(s, "InsertBadCode", "keyValue", J("BCGCode", p, "BadCode", p + "2", "BadDesc", "变形")));
            Fails(Post(s, "InsertBadCode", "keyValue", J("BCGCode", "", "BadCode", p + "3")), "报废代码组不能为空！");
            Fails(Post(s, "InsertBadCode", "keyValue", J("BCGCode", p, "BadCode", p + "2")), "报废代码已存在！");
            var lines = Get(s, "GetICSBadCodeGroupdetil2", "ID", p);
            Assert.Equal(2, (int)lines["records"]);
            string id = (string)Row(lines, "BadCode", p + "1")["ID"];
            Ok(Post(s, "UpdateBadCode", "keyValue", J("ID", id, "BCGCode", p, "BadCode", p + "1", "BadDesc", "严重划伤")));
            Assert.Equal("严重划伤", (string)Row(Get(s, "GetICSBadCodeGroupdetil2", "ID", p), "ID", id)["BadDesc"]);
            Ok(Post(s, "DeleteBadCode", "keyValue", A(id)));
            Assert.Equal(1, (int)Get(s, "GetICSBadCodeGroupdetil2", "ID", p)["records"]);
        }

        [Fact]
        public void BS05_TypesAreAddedEditedByCodeAndDeleted()
        {
            var s = Open("ICSTypeMaintain");
            string p = Site.Unique("T");
            Ok(Post(s, "InsertICSType", "keyValue", J("TypeCode", p, "TypeName", "铁箱", "TypeClass", "容器类型")));
            Ok(Post(s, "UpdateICSType", "keyValue", J("ID", "", "TypeCode", p, "TypeName", "木箱", "TypeClass", "容器类型")), "修改成功！");
            Assert.Equal("木箱", (string)Row(Get(s, "GetContainerType"), "TypeCode", p)["TypeName"]);
            Fails(Post(s, "InsertICSType", "keyValue", J("TypeName", "无代码")), "类型代码不能为空！");
            Ok(Post(s, "DeleteICSType", "keyValue", A(p)));
            Assert.Null(Row(Get(s, "GetContainerType"), "TypeCode", p));
        }

        [Fact]
        public void BS06_SettingsAreAddedEditedAndDeleted()
        {
            var s = Open("ICSConfiguration");
            string p = Site.Unique("C");
            Ok(Post(s, "InsertICSConfiguration", "keyValue", J("Code", p, "Name", "ASN审核", "Value", "1", "Enable", "1")));
            Fails(Post(s, "InsertICSConfiguration", "keyValue", J("Code", p)), "设置代码已存在！");
            Ok(Post(s, "UpdateICSConfiguration", "keyValue", J("Code", p, "Name", "ASN审核", "Value", "0", "Enable", "0")));
            Assert.Equal("0", (string)Sql("SELECT Value FROM ICSConfiguration WHERE Code = @C", "@C", p));
            Ok(Post(s, "DeleteICSConfiguration", "keyValue", A(p)));
            Assert.Null(Sql("SELECT Value FROM ICSConfiguration WHERE Code = @C", "@C", p));
        }

        [Fact]
        public void BS07_ExtensionFieldsAndColumnsAreEnabledEditedAndDeleted()
        {
            var s = Open("ICSExtensionEnable");
            string p = Site.Unique("X");
            Ok(Post(s, "InsertICSExtensionEnable", "keyValue", J("ColCode", p, "ColName", "颜色", "Enable", "1")));
            Ok(Post(s, "UpdateICSExtensionEnable", "keyValue", J("ColCode", p, "ColName", "顏色", "Enable", "0")));
            Assert.Equal("0", (string)Row(Get(s, "GetLoadShowForColumn"), "ColCode", p)["Enable"]);
            Ok(Post(s, "DeleteICSExtensionEnable", "keyValue", A(p)));

            Ok(Post(s, "InsertICSColumnEnable", "keyValue", J("TableCode", p + "A", "ColCode", "Remark", "ColName", "备注", "Enable", "1")));
            Ok(Post(s, "InsertICSColumnEnable", "keyValue", J("TableCode", p + "B", "ColCode", "Remark", "ColName", "备注", "Enable", "1")));
            Fails(Post(s, "InsertICSColumnEnable", "keyValue", J("TableCode", p + "A", "ColCode", "Remark")), "栏位代码已存在！");
            var a = Rows(Get(s, "SelectICSColumnEnableForEnablePulic", "TabName", p + "A")).Single();
            Ok(Post(s, "UpdateICSColumnEnable", "keyValue", J("ID", (string)a["ID"], "TableCode", p + "A", "ColCode", "Remark", "ColName", "说明", "Enable", "1")));
            Ok(Post(s, "DeleteICSColumnEnable", "keyValue", A((string)a["ID"])));
            Assert.Empty(Rows(Get(s, "SelectICSColumnEnableForEnablePulic", "TabName", p + "A")));
            Assert.Single(Rows(Get(s, "SelectICSColumnEnableForEnablePulic", "TabName", p + "B")));
        }

        [Fact]
        public void BS08_ScrapCodeGroupsAndLinesAreBrowsedAndDeleted()
        {
            var s = Open("ICSBadReasonGroup");
            string p = Site.Unique("G");
            Ok(Post(s, "InsertBadCode", "keyValue", J("BCGCode", p, "BCGDesc", "来料不良", "BadCode", p + "1")));
            Ok(Post(s, "InsertBadCode", "keyValue", J("BCGCode", p, "BadCode", p + "2")));
            Assert.NotNull(Row(Get(s, "GetBCGroup"), "BCGCode", p));
            var group = Rows(Get(s, "GetICSBadCodeGroup", "queryJson", J("BCGCode", p), "rows", "20", "page", "1")).Single();
            string gid = (string)group["ID"];
            var lines = Get(s, "GetICSBadCodeGroupdetil", "ID", gid);
            Assert.Equal(2, (int)lines["records"]);
            Ok(Post(s, "DeleteBCItem", "ID", (string)Rows(lines)[0]["ID"]));
            Fails(Post(s, "DeleteBCItem", "ID", "none"), "没有找到要删除的数据！");
            Ok(Post(s, "DeleteICSBadCodeGroup", "keyValue", A(gid)));
            Assert.Equal(0, (int)Get(s, "GetICSBadCodeGroupdetil", "ID", gid)["records"]);
            Assert.Equal(0, (int)Get(s, "GetICSBadCodeGroup", "queryJson", J("BCGCode", p))["records"]);
        }

        [Fact]
        public void BS09_ScrapReasonGroupsArePostedWithTheirLinesEditedAndDeleted()
        {
            var s = Open("ICSInventoryBadGroupAdd");
            string p = Site.Unique("R");
            var lines = new JArray(JObject.Parse(J("BadReasonCode", "R1", "BadReasonDesc", "破损")), JObject.Parse(J("BadReasonCode", "R2", "BadReasonDesc", "受潮")));
            Ok(Post(s, "InsertInventoryBadGroup", "keyValue", new JObject { { "BRGCode", p }, { "BRGDesc", "包装" }, { "Lines", lines } }.ToString()));
            Fails(Post(s, "InsertInventoryBadGroup", "keyValue", new JObject { { "BRGCode", p + "X" }, { "Lines", new JArray() } }.ToString()), "请至少输入一条报废原因！");
            var twice = new JArray(JObject.Parse(J("BadReasonCode", "R1")), JObject.Parse(J("BadReasonCode", "r1")));
            Fails(Post(s, "InsertInventoryBadGroup", "keyValue", new JObject { { "BRGCode", p + "D" }, { "Lines", twice } }.ToString()), "报废原因代码已存在！");
            Assert.Equal(0, (int)Get(s, "GetICSBadReasonGroup", "queryJson", J("BRGCode", p + "D"))["records"]);
            string id = (string)Row(Get(s, "BRGroupID"), "BRGCode", p)["ID"];
            Assert.Equal(1, (int)Get(s, "GetICSBadReasonGroup", "queryJson", J("BRGCode", p))["records"]);
            Assert.Equal(2, (int)Get(s, "GetICSBadReason", "BRGroupID", id)["records"]);
            lines.RemoveAt(1);
            Ok(Post(s, "UpdateInventoryBadGroup", "keyValue", new JObject { { "ID", id }, { "BRGCode", p }, { "BRGDesc", "包装" }, { "Lines", lines } }.ToString()));
            Assert.Equal("R1", (string)Rows(Get(s, "GetICSBadReason2", "BID", id)).Single()["BadReasonCode"]);
            Ok(Post(s, "DeleteInventoryBadGroup", "keyValue", A(id)));
            Assert.Equal(0, (int)Get(s, "GetICSBadReason", "BRGroupID", id)["records"]);
            Ok(Post(s, "InsertInventoryBadGroup", "keyValue", new JObject { { "BRGCode", p }, { "Lines", lines } }.ToString()));
            Ok(Post(s, "DeleteICSBadReasonGroup", "keyValue", A(p)));
        }

        [Fact]
        public void BS10_ItemsAreSetBatchManagedPerWarehouse()
        {
            var s = Open("ICSInventoryBatchEnableAdd");
            string p = Site.Unique("BE");
            Item(s, p + "1");
            Item(s, p + "2");
            Warehouse(s, p);
            Assert.Equal(2, (int)Get(s, "GetICSInventoryInfo", "queryJson", J("InvCode", p))["records"]);
            Assert.Equal(1, (int)Get(s, "GetICSWarehouseInfo", "queryJson", J("WarehouseCode", p))["records"]);
            Ok(Post(s, "InsertICSInventoryBatchEnable", "keyValue", A(p + "1", p + "2"), "keyValue2", A(p)));
            Fails(Post(s, "InsertICSInventoryBatchEnable", "keyValue", A(p + "1"), "keyValue2", A()), "请选择仓库！");
            var set = Get(s, "GetICSInventoryInfo", "queryJson", J("InvCode", p, "Setting", "1"));
            Assert.Equal(2, (int)set["records"]);
            Assert.All(Rows(set), r => Assert.Equal(1, (int)r["BatchEnable"]));
            string id = (string)Row(set, "InvCode", p + "1")["ID"];
            Ok(Post(s, "UpdateICSInventoryBatchEnable", "keyValue", J("ID", id, "BatchEnable", "0")));
            Assert.Equal(0, (int)Row(Get(s, "GetICSInventoryInfo", "queryJson", J("InvCode", p, "Setting", "1")), "ID", id)["BatchEnable"]);
            Ok(Post(s, "DeleteICSInventoryBatchEnable", "keyValue", A(id)));
            Assert.Equal(1, (int)Get(s, "GetICSInventoryInfo", "queryJson", J("InvCode", p, "Setting", "1"))["records"]);
        }

        [Fact]
        public void BS11_ItemsAreBoundToLocations()
        {
            var s = Open("ICSInventoryLocationAdd");
            string p = Site.Unique("IL");
            Item(s, p);
            string wh = Warehouse(s, p);
            string l1 = Location(s, wh, p + "1"), l2 = Location(s, wh, p + "2");
            Ok(Post(s, "InsertICSInventoryLocation", "keyValue", A(p), "keyValue2", A(l1, l2)));
            Fails(Post(s, "InsertICSInventoryLocation", "keyValue", A(p + "none"), "keyValue2", A(l1)), "商品不存在：" + p + "none");
            var set = Get(s, "GetICSLocation", "queryJson", J("InvCode", p, "Setting", "1"));
            Assert.Equal(2, (int)set["records"]);
            string id = (string)Row(set, "LocationID", l1)["ID"];
            Ok(Post(s, "UpdateICSInventoryLocation", "keyValue", J("ID", id, "LocationID", l2)));
            Assert.Equal(p + "2", (string)Row(Get(s, "GetICSLocation", "queryJson", J("InvCode", p, "Setting", "1")), "ID", id)["LocationCode"]);
            Ok(Post(s, "DeleteICSInventoryLocation", "keyValue", A(id)));
            Assert.Equal(1, (int)Get(s, "GetICSLocation", "queryJson", J("InvCode", p, "Setting", "1"))["records"]);
        }

        [Fact]
        public void BS12_ContainersAreAddedAndEdited()
        {
            var s = Open("ICSContainerAdd");
            string p = Site.Unique("CT");
            Ok(Post(s, "InsertICSType", "keyValue", J("TypeCode", p + "T", "TypeName", "托盘", "TypeClass", "容器类型")));
            Ok(Post(s, "InsertICSType", "keyValue", J("TypeCode", p + "M", "TypeName", "1200x1000", "TypeClass", "容器型号")));
            Assert.NotNull(Row(Get(s, "GetContainerType"), "TypeCode", p + "T"));
            Assert.NotNull(Row(Get(s, "GetContainerID"), "TypeCode", p + "M"));
            Ok(Post(s, "InsertICSContainer", "keyValue", J("ContainerCode", p, "ContainerName", "托盘1", "ContainerType", p + "T", "ContainerModel", p + "M")));
            Ok(Post(s, "InsertICSContainer", "keyValue", J("ContainerCode", p + "C", "ContainerName", "箱1", "SireCode", p)));
            Fails(Post(s, "InsertICSContainer", "keyValue", J("ContainerCode", p + "D", "SireCode", p + "none")), "上级容器不存在！");
            string id = (string)Rows(Get(s, "GetContainerInfo", "Code", p)).Single()["ID"];
            Ok(Post(s, "UpdateICSContainer", "keyValue", J("ID", id, "ContainerCode", p, "ContainerName", "托盘A", "ContainerType", p + "T")));
            Assert.Equal("托盘A", (string)Rows(Get(s, "GetContainerInfo", "Code", p)).Single()["ContainerName"]);
        }

        [Fact]
        public void BS13_ContainerLotsAreAddedAndEdited()
        {
            var s = Open("ICSContainerLotAdd");
            string p = Site.Unique("CL");
            Ok(Post(s, "InsertICSContainer", "keyValue", J("ContainerCode", p + "A")));
            Ok(Post(s, "InsertICSContainer", "keyValue", J("ContainerCode", p + "B")));
            Ok(Post(s, "InsertICSContainerLot", "keyValue", J("LotNo", p + "L1", "ContainerCode", p + "A")));
            Fails(Post(s, "InsertICSContainerLot", "keyValue", J("LotNo", p + "L2", "ContainerCode", p + "Z")), "容器不存在！");
            string id = (string)Rows(Get(s, "GetContainerLotInfo", "LotNo", p + "L1")).Single()["ID"];
            Ok(Post(s, "UpdateICSContainerLot", "keyValue", J("ID", id, "LotNo", p + "L1", "ContainerCode", p + "B")));
            Assert.Equal(p + "B", (string)Rows(Get(s, "GetContainerLotInfo", "LotNo", p + "L1")).Single()["ContainerCode"]);
        }

        [Fact]
        public void BS14_ContainersLotsAndBindingsAreReviewed()
        {
            var s = Open("ICSContainerLotBinding");
            string p = Site.Unique("CB");
            Ok(Post(s, "InsertICSContainer", "keyValue", J("ContainerCode", p)));
            Ok(Post(s, "InsertICSContainer", "keyValue", J("ContainerCode", p + "1", "SireCode", p)));
            Ok(Post(s, "InsertICSContainer", "keyValue", J("ContainerCode", p + "2", "SireCode", p)));
            Ok(Post(s, "InsertICSContainerLot", "keyValue", J("LotNo", p + "L", "ContainerCode", p + "1")));
            Assert.Equal(3, (int)Get(s, "GetSendContainer", "queryJson", J("ContainerCode", p))["records"]);
            Assert.Equal(2, Rows(Get(s, "GetBindContainerID", "SireCode", p)).Count);
            Assert.Equal(p + "1", (string)Rows(Get(s, "GetSendContainerLot", "queryJson", J("LotNo", p + "L"))).Single()["ContainerCode"]);
            Assert.Equal(p, (string)Rows(Get(s, "GetContainerLotInfo", "LotNo", p + "L")).Single()["SireCode"]);
            Assert.Single(Rows(Get(s, "GetContainerInfo", "Code", p + "2")));
        }

        [Fact]
        public void BS15_LabelDataSourcesAreAddedEditedAndDeleted()
        {
            var s = Open("ICSLableManageAdd");
            string p = Site.Unique("DS");
            Ok(Post(s, "CreateLableDataSource", "Sys_LableDataSource", J("SourceName", p, "SqlTxt", "SELECT LotNo FROM ICSInventoryLot WHERE WorkPoint='[WorkPoint]'", "Paras", "[LotNo]")));
            Fails(Post(s, "CreateLableDataSource", "Sys_LableDataSource", J("SourceName", p)), "数据源名称已存在！");
            string id = (string)Row(Get(s, "GetTXT", "ID", ""), "SourceName", p)["ID"];
            Ok(Post(s, "updateLableDataSource", "Sys_LableDataSource", J("ID", id, "SourceName", p, "SqlTxt", "SELECT 1", "Paras", "")), "修改成功！");
            Assert.Equal("SELECT 1", (string)Rows(Get(s, "GetTXT", "ID", id)).Single()["SqlTxt"]);
            Ok(Post(s, "DeleteLableDataSource", "keyValue", A(id)));
            Assert.Empty(Rows(Get(s, "GetTXT", "ID", id)));
        }

        [Fact]
        public void BS16_LabelTemplatesAreAddedGivenAFileEditedAndDeleted()
        {
            var s = Open("ICSLabelTemplate");
            string p = Site.Unique("LT");
            Ok(Post(s, "CreateLableDataSource", "Sys_LableDataSource", J("SourceName", p)));
            Ok(Post(s, "InsertICSType", "keyValue", J("TypeCode", p, "TypeName", "批次标签", "TypeClass", "标签类型")));
            Assert.NotNull(Row(Get(s, "GetLableType"), "TypeCode", p));
            string source = (string)Row(Get(s, "GetSys_LablesID"), "SourceName", p)["ID"];
            Ok(Post(s, "CreateLables", "txtLableName", p, "sel_LableType", p, "sel_LableSourceID", source));
            Fails(Post(s, "CreateLables", "txtLableName", p + "X", "sel_LableType", p, "sel_LableSourceID", ""), "请选择数据源！");
            string id = (string)Row(Get(s, "GetLabelTXT", "ID", ""), "LableName", p)["ID"];
            Ok(Post(s, "updateLables", "ID", id, "txtLableName", p + "B", "sel_LableType", p, "sel_LableSourceID", source));
            Assert.Equal("上传成功！", (string)JObject.Parse(s.PostFile(B + "UpLoadLabelFile", D(new[] { "ID", id, "LableName", p + "B" }), "lot.fr3", Encoding.UTF8.GetBytes("<Report/>")))["message"]);
            var t = Rows(Get(s, "GetLabelTXT", "ID", id)).Single();
            Assert.Equal("lot_" + p + "B.fr3", (string)t["FileAddress"]);
            Assert.Equal(p, (string)t["SourceName"]);
            s.PostFile(B + "UpLoadLabelFile", D(new[] { "ID", id, "LableName", p + "B" }), "lot.fr3", Encoding.UTF8.GetBytes("<R/>"));
            Assert.Equal("<R/>", s.GetText("/File/LablesFile/lot_" + p + "B.fr3")); // a shorter file replaces the whole file
            Fails(Post(s, "DeleteLableDataSource", "keyValue", A(source)), "数据源已被标签模板使用，不能删除！");
            Ok(Post(s, "DeleteICSLabelTemplate", "keyValue", A(id)));
            Assert.Empty(Rows(Get(s, "GetLabelTXT", "ID", id)));
        }

        [Fact]
        public void BS17_AFileIsAttachedToALot()
        {
            var s = Open("MaintainBarcodeTime");
            string lot = Site.Unique("LOT"), name = Site.Unique("f") + ".txt";
            var r = JObject.Parse(s.PostFile(B + "UpLoadFileTxT", D(new[] { "LotNo", lot }), name, Encoding.UTF8.GetBytes("检验报告")));
            Ok(r, "上传成功！");
            Assert.Equal(name, (string)Sql("SELECT FileName FROM ICSInventoryLotFile WHERE LotNo = @L", "@L", lot));
            s.PostFile(B + "UpLoadFileTxT", D(new[] { "LotNo", lot }), name, Encoding.UTF8.GetBytes("r2"));
            Assert.Equal("r2", s.GetText("/File/UPLoadFile/" + name));
            Assert.Equal("上传失败", (string)JObject.Parse(s.PostFile(B + "UpLoadFileTxT", D(new[] { "LotNo", "" }), name, new byte[1]))["message"]);
            Assert.Equal("不允许上传该类型的文件！", (string)JObject.Parse(s.PostFile(B + "UpLoadFileTxT", D(new[] { "LotNo", lot }), "report.aspx", new byte[1]))["message"]);
        }

        [Fact]
        public void BS18_ItemsAreAddedLoadedEditedAndDeleted()
        {
            var s = Open("ICSINVEBTORYAdd");
            string p = Site.Unique("I");
            Item(s, p + "1");
            Item(s, p + "2");
            Fails(Post(s, "InsertICSInventory", "keyValue", J("InvCode", p + "1")), "商品编码已存在！");
            string id = (string)Row(Get(s, "GetICSInventoryInfo", "queryJson", J("InvCode", p)), "InvCode", p + "1")["ID"];
            Ok(Post(s, "UpdateICSInventory", "keyValue", J("ID", id, "InvCode", p + "1", "InvName", "螺丝", "EffectiveDays", "90", "InvIQC", "0")));
            var row = Post(s, "GetInputValue", "ID", id)["rows"][0];
            Assert.Equal(90, (int)row["EffectiveDays"]);
            Assert.Equal("螺丝", (string)row["InvName"]);
            Ok(Post(s, "DeleteICSInventory", "keyValue", A(id, p + "2")));
            Assert.Equal(0, (int)Get(s, "GetICSInventoryInfo", "queryJson", J("InvCode", p))["records"]);
        }

        [Fact]
        public void BS19_VendorsAreAddedLoadedEditedAndDeleted()
        {
            var s = Open("ICSVenderAdd");
            string p = Site.Unique("V");
            Ok(Post(s, "InsertICSVender", "keyValue", J("VenCode", p, "VenName", "华东五金", "cVenPerson", "王")));
            Ok(Post(s, "InsertICSVender", "keyValue", J("VenCode", p + "2", "VenName", "华南塑胶")));
            Fails(Post(s, "InsertICSVender", "keyValue", J("VenName", "无代码")), "供应商代码不能为空！");
            string id = (string)Row(Post(s, "GetVenderInputValue", "ID", ""), "VenCode", p)["ID"];
            Ok(Post(s, "UpdateICSVender", "keyValue", J("ID", id, "VenCode", p, "VenName", "华东五金厂", "cVenEmail", "sales@hd.example")));
            var vendor = Post(s, "GetVenderInputValue", "ID", id)["rows"][0];
            Assert.Equal("华东五金厂 sales@hd.example", vendor["VenName"] + " " + vendor["cVenEmail"]);
            Assert.Equal("华东五金厂", (string)Sql("SELECT cVCName FROM ICSVendor WHERE cVenCode = @V", "@V", p));
            Ok(Post(s, "DeleteICSVender", "keyValue", A(id, p + "2")));
            Assert.Null(Row(Post(s, "GetVenderInputValue", "ID", ""), "VenCode", p));
        }

        [Fact]
        public void BS20_DepartmentsAreAddedLoadedEditedAndDeleted()
        {
            var s = Open("ICSDepartmentAdd");
            string p = Site.Unique("D");
            Ok(Post(s, "InsertICSDeptment", "keyValue", J("DepCode", p, "DepName", "采购部")));
            Ok(Post(s, "InsertICSDeptment", "keyValue", J("DepCode", p + "2", "DepName", "品管部")));
            Fails(Post(s, "InsertICSDeptment", "keyValue", J("DepCode", p)), "部门代码已存在！");
            string id = (string)Row(Post(s, "GetDepInputValue", "ID", ""), "DepCode", p)["ID"];
            Ok(Post(s, "UpdateICSDeptment", "keyValue", J("ID", id, "DepCode", p, "DepName", "采购一部")));
            Assert.Equal("采购一部", (string)Post(s, "GetDepInputValue", "ID", id)["rows"][0]["DepName"]);
            Ok(Post(s, "DeleteICSDeptment", "keyValue", A(id, p + "2")));
            Assert.Null(Row(Post(s, "GetDepInputValue", "ID", ""), "DepCode", p + "2"));
        }

        [Fact]
        public void BS21_PdaVersionIsKeptInOneRow()
        {
            var s = Open("ICSConfiguration");
            Ok(Post(s, "UpdatePDAVersion", "keyValue", J("Version", "1.0.1", "Url", "http://srm/pda.apk")), "修改成功！");
            Ok(Post(s, "UpdatePDAVersion", "keyValue", J("Version", "1.0.2", "Url", "http://srm/pda.apk")));
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT COUNT(*) FROM ICSPDAVersion WHERE WorkPoint = '1001'")));
            Assert.Equal("1.0.2", (string)Sql("SELECT Version FROM ICSPDAVersion WHERE WorkPoint = '1001'"));
            Fails(Post(s, "UpdatePDAVersion", "keyValue", J("Version", "")), "版本号不能为空！");
        }

        private static string InsertRow(string table, params object[] kv)
        {
            string id = Guid.NewGuid().ToString();
            var cols = new List<string> { "ID", "WorkPoint" };
            var vals = new List<object> { "@ID", id, "@WorkPoint", "1001" };
            for (int i = 0; i < kv.Length; i += 2) { cols.Add((string)kv[i]); vals.Add("@" + kv[i]); vals.Add(kv[i + 1]); }
            Sql("INSERT INTO " + table + " (" + string.Join(", ", cols) + ") VALUES (@" + string.Join(", @", cols) + ")", vals.ToArray());
            return id;
        }

        [Fact]
        public void BS23_ItemInspectionSettingsAreBrowsedAndDeleted()
        {
            var s = Open("ICSInventoryInspectionGroup");
            string p = Site.Unique("II");
            Item(s, p);
            InsertRow("ICSInspectionGroup", "GroupCode", p, "GroupName", "外观检验");
            InsertRow("ICSInspectionList", "GroupCode", p, "ListCode", "A1", "ListName", "长度", "SetValueMin", "9", "SetValueMax", "11");
            string head = InsertRow("ICSInventoryInspectionGroup", "InvCode", p, "GroupCode", p);
            string l1 = InsertRow("ICSInventoryInspectionList", "BID", head, "ListCode", "A1", "ListName", "长度");
            string l2 = InsertRow("ICSInventoryInspectionList", "BID", head, "ListCode", "A2", "ListName", "宽度");
            string l3 = InsertRow("ICSInventoryInspectionList", "BID", head, "ListCode", "A3", "ListName", "高度");
            var heads = Get(s, "GetICSInventoryInspectionGroup", "queryJson", J("InvCode", p));
            Assert.Equal("外观检验", (string)Rows(heads).Single()["GroupName"]);
            Assert.Equal(3, (int)Get(s, "ICSInventoryInspectionList", "ID", head)["records"]);
            Assert.Equal("长度", (string)Rows(Get(s, "GetICSInventoryInspectionList", "BRGCode", p)).Single()["ListName"]);
            Assert.Equal("宽度", (string)Rows(Get(s, "GetInspectionListInfo", "ID", l2)).Single()["ListName"]);
            Assert.Equal(p, (string)Rows(Get(s, "GetICSInventoryInspectionList2", "BID", head)).Single()["InvCode"]);
            Assert.Equal(1, (int)Get(s, "GetINv", "invcode", p)["records"]);
            Assert.NotNull(Row(Get(s, "GetGroupCode"), "GroupCode", p));
            s.GetText(B + "DeleteItem", D(new[] { "ID", l1 })); // a link or image deletes nothing
            s.PostContent(B + "DeleteINvItem", new System.Net.Http.FormUrlEncodedContent(D(new[] { "ID", l2 }))); // nor a post without the page's token
            Assert.Equal(3, (int)Get(s, "ICSInventoryInspectionList", "ID", head)["records"]);
            Ok(Post(s, "DeleteItem", "ID", l1));
            Ok(Post(s, "DeleteINvItem", "ID", l2));
            Assert.Equal(1, (int)Get(s, "ICSInventoryInspectionList", "ID", head)["records"]);
            Ok(Post(s, "DeleteICSInventoryInspectionGroup", "keyValue", A(head)));
            Assert.Equal(0, (int)Get(s, "ICSInventoryInspectionList", "ID", head)["records"]);
        }

        [Fact]
        public void BS24_InspectionSettingsAreImportedFromExcelBrowsedAndDeleted()
        {
            var s = Open("ICSInspectionListAdd");
            string p = Site.Unique("IG");
            byte[] xlsx = Xlsx(new[] { "检验组代码", "检验组名称", "检验项目代码", "检验项目名称", "下限", "上限" },
                new[] { p, "尺寸", "L1", "长度", "9.5", "10.5" }, new[] { p, "尺寸", "L2", "宽度", "4", "5" });
            Assert.Equal("导入成功！共 2 行", s.PostFile(B + "UploadFileInvBadGroup", D(new string[0]), "rules.xlsx", xlsx));
            Assert.Equal("只可以选择Excel(.xls .xlsx)文件", s.PostFile(B + "UploadFileInvBadGroup", D(new string[0]), "rules.txt", xlsx));
            Assert.Equal("第3行检验项目代码不能为空！", s.PostFile(B + "UploadFileInvBadGroup", D(new string[0]), "bad.xlsx",
                Xlsx(new[] { "h" }, new[] { p, "尺寸", "L3", "高" }, new[] { p, "尺寸", "", "无代码" })));
            Assert.Equal(1, (int)Get(s, "GetICSInspectionGroup", "queryJson", J("GroupCode", p))["records"]);
            Assert.Equal("尺寸", (string)Rows(Get(s, "ICSInspectionList2", "GroupCode", p)).Single()["GroupName"]);
            var lines = Get(s, "ICSInspectionList", "GroupCode", p);
            Assert.Equal(2, (int)lines["records"]);
            Assert.Equal("10.5", (string)Row(lines, "ListCode", "L1")["SetValueMax"]);
            Ok(Post(s, "DeleteList", "ID", (string)Row(lines, "ListCode", "L2")["ID"]));
            Ok(Post(s, "DeleteICSInspectionGroup", "keyValue", A(p)));
            Assert.Equal(0, (int)Get(s, "ICSInspectionList", "GroupCode", p)["records"]);
        }

        [Fact]
        public void BS25_EnabledColumnsAreGivenToOtherPages()
        {
            var s = Open("ICSColumnEnable");
            string p = Site.Unique("CE");
            Ok(Post(s, "InsertICSColumnEnable", "keyValue", J("TableCode", p, "ColCode", "Color", "ColName", "颜色", "Enable", "1")));
            Ok(Post(s, "InsertICSColumnEnable", "keyValue", J("TableCode", p, "ColCode", "Size", "ColName", "尺寸", "Enable", "0")));
            Ok(Post(s, "InsertICSExtensionEnable", "keyValue", J("ColCode", p, "ColName", "批号", "Enable", "1")));
            var enabled = Rows(Get(s, "SelectICSColumnEnableForTypeEnable")).Where(r => (string)r["TableCode"] == p).ToList();
            Assert.Equal("Color", (string)enabled.Single()["ColCode"]);
            Assert.Equal(2, Rows(Get(s, "SelectICSColumnEnableForEnablePulic", "TabName", p)).Count);
            Assert.Equal("批号", (string)Row(Get(s, "GetLoadShowForColumn"), "ColCode", p)["ColName"]);
        }

        [Fact]
        public void BS26_WorkPointsAreListedAndDeleted()
        {
            var s = Open("Sys_WorkPoint");
            string code = Site.Unique("WP");
            Sql("INSERT INTO Sys_WorkPoint (F_Id, WorkPointCode, WorkPointName, F_EnabledMark) VALUES (@I, @C, N'分厂', 1)", "@I", code, "@C", code);
            Assert.NotNull(Row(Get(s, "GetWorkPointNotInID", "WorkPointCode", ""), "WorkPointCode", code));
            Assert.Null(Row(Get(s, "GetWorkPointNotInID", "WorkPointCode", "1001"), "WorkPointCode", "1001"));
            Fails(Post(s, "DeleteWorkPoint", "keyValue", A("wp-1001")), "不能删除当前登录的工厂！");
            Ok(Post(s, "DeleteWorkPoint", "keyValue", A(code)));
            Assert.Null(Row(Get(s, "GetWorkPointNotInID", "WorkPointCode", ""), "WorkPointCode", code));
        }

        [Fact]
        public void BS27_AWorkPointsMasterDataIsClonedToAnother()
        {
            var s = Open("Sys_WorkPointClone");
            string code = Site.Unique("WP"), p = Site.Unique("CW");
            Sql("INSERT INTO Sys_WorkPoint (F_Id, WorkPointCode, WorkPointName) VALUES (@I, @C, N'新厂')", "@I", code, "@C", code);
            Warehouse(s, p);
            Item(s, p);
            Ok(Post(s, "CloneWorkPointByCode", "WorkPoint", "1001", "WorkPointCode", code));
            Assert.Equal("仓库" + p, (string)Sql("SELECT WarehouseName FROM ICSWarehouse WHERE WarehouseCode = @C AND WorkPoint = @W", "@C", p, "@W", code));
            Assert.Equal(30, Convert.ToInt32(Sql("SELECT EffectiveDays FROM ICSInventory WHERE InvCode = @C AND WorkPoint = @W", "@C", p, "@W", code)));
            Ok(Post(s, "CloneWorkPointByCode", "WorkPoint", "1001", "WorkPointCode", code));
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT COUNT(*) FROM ICSWarehouse WHERE WarehouseCode = @C AND WorkPoint = @W", "@C", p, "@W", code)));
            Fails(Post(s, "CloneWorkPointByCode", "WorkPoint", "1001", "WorkPointCode", "1001"), "不能复制到同一工厂！");
        }

        [Fact]
        public void BS28_ATablesDataIsClearedForTheWorkPointOnly()
        {
            string wp = Site.Unique("WP");
            var s = Site.LogInAt(wp);
            s.Page(B + "CleanUpTableData");
            Ok(Post(s, "InsertICSDeptment", "keyValue", J("DepCode", "D1")));
            Ok(Post(s, "InsertICSDeptment", "keyValue", J("DepCode", "D2")));
            Fails(Post(s, "DeleteTableByCode", "TableCode", "sys_SRM_User"), "不支持清理该表：sys_SRM_User");
            Ok(Post(s, "DeleteTableByCode", "TableCode", "ICSDepartment"), "删除成功！");
            Assert.Equal(0, Convert.ToInt32(Sql("SELECT COUNT(*) FROM ICSDepartment WHERE WorkPoint = @W", "@W", wp)));
            Assert.Empty(Rows(Post(s, "GetDepInputValue", "ID", "")));
        }

        [Fact]
        public void BS29_OneLotsExpiryDateIsChanged()
        {
            var s = Open("MaintainBarcodeTimeUpdate");
            string lot = Site.Unique("LOT");
            string id = InsertRow("ICSInventoryLot", "LotNo", lot, "InvCode", "INV1", "Quantity", 5m);
            Assert.Equal(lot, (string)Rows(Get(s, "GetICSInventoryLotInfo", "ID", lot)).Single()["LotNo"]);
            Ok(Post(s, "UpdateExpirationDate", "ID", id, "ExpirationDate", "2027-06-30", "Inv", "", "LotNo", lot, "InvCode", "INV1", "Quantity", "5"), "维护成功！");
            Assert.StartsWith("2027-06-30", (string)Rows(Get(s, "GetICSInventoryLotInfo", "ID", id)).Single()["ExpirationDate"]);
            Fails(Post(s, "UpdateExpirationDate", "ID", id, "ExpirationDate", "明年", "Inv", "", "LotNo", lot, "InvCode", "INV1", "Quantity", "5"), "维护失败！");
        }

        [Fact]
        public void BS30_ABatchsLotsGetANewExpiryDate()
        {
            var s = Open("MaintainBatchTimeUpdate");
            string p = Site.Unique("B");
            string ext = InsertRow("ICSExtension", "BatchCode", p);
            InsertRow("ICSInventoryLot", "LotNo", p + "1", "InvCode", p, "ExtensionID", ext);
            InsertRow("ICSInventoryLot", "LotNo", p + "2", "InvCode", p, "ExtensionID", ext);
            InsertRow("ICSInventoryLot", "LotNo", p + "3", "InvCode", p);
            Assert.Equal(2, Rows(Get(s, "GetICSBatchInfo", "BatchCode", p, "INVCode", p)).Count);
            Ok(Post(s, "UpdateBatchExpirationDate", "ExpirationDate", "2028-01-31", "BatchCode", p, "InvCode", p), "维护成功！");
            Assert.All(Rows(Get(s, "GetICSBatchInfo", "BatchCode", p, "INVCode", "")), r => Assert.StartsWith("2028-01-31", (string)r["ExpirationDate"]));
            Assert.Null(Sql("SELECT ExpirationDate FROM ICSInventoryLot WHERE LotNo = @L", "@L", p + "3") as DateTime?);
            Fails(Post(s, "UpdateBatchExpirationDate", "ExpirationDate", "x", "BatchCode", p, "InvCode", p), "效期格式不正确！");
            Fails(Post(s, "UpdateBatchExpirationDate", "ExpirationDate", "2028-01-31", "BatchCode", p + "none", "InvCode", p), "维护失败！");
        }

        [Fact]
        public void BS31_LanguagesAreAddedLoadedEditedAndDeleted()
        {
            var s = Open("ICSlanguageAdd");
            string p = Site.Unique("zh");
            Ok(Post(s, "InsertSys_Language", "keyValue", J("LanguageCode", p, "LanguageName", "简体中文")));
            Ok(Post(s, "InsertSys_Language", "keyValue", J("LanguageCode", p + "en", "LanguageName", "English")));
            string id = (string)Row(Get(s, "GetSys_Language", "ID", ""), "LanguageCode", p)["ID"];
            Ok(Post(s, "UpdateSys_Language", "keyValue", J("ID", id, "LanguageCode", p, "LanguageName", "中文")));
            Assert.Equal("中文", (string)Rows(Get(s, "GetSys_Language", "ID", id)).Single()["LanguageName"]);
            Fails(Post(s, "UpdateSys_Language", "keyValue", J("ID", id, "LanguageCode", p + "en")), "语言代码已存在！");
            Ok(Post(s, "DeleteSys_Language", "keyValue", A(id, p + "en")));
            Assert.Empty(Rows(Get(s, "GetSys_Language", "ID", id)));
        }

        [Fact]
        public void BS32_InspectionRulesAreImportedBrowsedAndDeleted()
        {
            var s = Open("ICSInspectionRulesListAdd");
            string p = Site.Unique("RG");
            byte[] xlsx = Xlsx(new[] { "规则组代码", "规则组名称", "规则代码", "规则名称", "批量下限", "批量上限", "抽样数" },
                new[] { p, "一般检验", p + "R1", "小批", "1", "100", "5" }, new[] { p, "一般检验", p + "R2", "大批", "101", "1000", "20" });
            Assert.Equal("导入成功！共 2 行", s.PostFile(B + "UploadFileInspectionRulesList", D(new string[0]), "rules.xlsx", xlsx));
            Assert.Equal("第2行数值不正确：很多", s.PostFile(B + "UploadFileInspectionRulesList", D(new string[0]), "bad.xlsx",
                Xlsx(new[] { "h" }, new[] { p, "一般检验", p + "R3", "错", "1", "很多", "1" })));
            Assert.Equal(1, (int)Get(s, "GetICSInspectionRulesGroup", "queryJson", J("GroupCode", p))["records"]);
            Assert.Equal(2, (int)Get(s, "GetICSInspectionRulesList", "GroupCode", p)["records"]);
            Assert.Equal(20m, (decimal)Rows(Get(s, "GetICSInspectionRulesList2", "RulesCode", p + "R2")).Single()["SampleQty"]);
            Assert.Equal(2, (int)Get(s, "GetICSInspectionRulesListBYCode", "RulesCode", p)["records"]);
            Ok(Post(s, "DeleteICSInspectionRulesGroup", "keyValue", A(p)));
            Assert.Equal(0, (int)Get(s, "GetICSInspectionRulesList", "GroupCode", p)["records"]);
        }

        [Fact]
        public void BS33_ItemInspectionRulesAreBrowsedAndDeleted()
        {
            var s = Open("ICSInventoryInspectionRulesGroup");
            string p = Site.Unique("IR");
            Item(s, p);
            InsertRow("ICSInspectionRulesGroup", "GroupCode", p, "GroupName", "加严检验");
            string rule = InsertRow("ICSInspectionRulesList", "GroupCode", p, "RulesCode", "R1", "RulesName", "小批", "SampleQty", 8m);
            InsertRow("ICSInspectionRulesList", "GroupCode", p, "RulesCode", "R2", "RulesName", "大批", "SampleQty", 32m);
            string head = InsertRow("ICSInventoryInspectionRulesGroup", "InvCode", p, "GroupCode", p);
            Assert.Equal("加严检验", (string)Rows(Get(s, "GetICSInventoryInspectionRulesGroup", "queryJson", J("InvCode", p))).Single()["GroupName"]);
            Assert.Equal(2, (int)Get(s, "ICSInventoryInspectionRulesList", "ID", head)["records"]);
            Assert.Equal(2, (int)Get(s, "GetICSInventoryInspectionRulesList", "BID", head)["records"]);
            Assert.Equal(p, (string)Rows(Get(s, "GetICSInventoryInspectionRulesList2", "BID", head)).Single()["InvCode"]);
            Assert.NotNull(Row(Get(s, "GetRulesName"), "GroupCode", p));
            Assert.Equal("小批", (string)Rows(Get(s, "GetInspectionListInfoByRules", "ID", rule)).Single()["RulesName"]);
            Ok(Post(s, "DeleteICSInventoryInspectionRulesGroup", "keyValue", A(head)));
            Assert.Equal(0, (int)Get(s, "GetICSInventoryInspectionRulesGroup", "queryJson", J("InvCode", p))["records"]);
            Fails(Post(s, "DeleteICSInventoryInspectionRulesGroup", "keyValue", A(head)), "没有找到要删除的数据！");
        }
    }
}
