using AlviZo.Code;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace AlviZo.Application
{
    /// <summary>
    /// 基础设置: 仓库、库位、商品、供应商、部门、类型、系统设置、显示维护、报废代码/原因、批次管理、
    /// 库位绑定、容器、标签、工厂. 所有数据按当前工作点(Location).
    /// </summary>
    public partial class BasicSettingsApp
    {
        #region 仓库 (BS-01) 与库位 (BS-02)
        private const string WarehouseSql = "SELECT ID, WarehouseCode, WarehouseName, ApplyNeg, MUSERName, MTIME FROM ICSWarehouse";

        public DataTable GetICSWarehouseInfoId(string ID, ref Pagination pagination)
        {
            return Page(WarehouseSql + " WHERE WorkPoint = @WP AND (@Key = '' OR ID = @Key OR WarehouseCode LIKE @Like)",
                "WarehouseCode", ref pagination, P("@Key", ID ?? ""), P("@Like", "%" + ID + "%"));
        }

        public DataTable GetWareHouseInputValue(string ID) { return ById(WarehouseSql, ID, "WarehouseCode"); }
        public DataTable GetWarehouse() { return ById("SELECT ID, WarehouseCode, WarehouseName FROM ICSWarehouse", "", "WarehouseCode"); }
        public string InsertICSWareHouse(string keyValue) { return Save("ICSWarehouse", keyValue, true, "仓库代码", "WarehouseCode", "WarehouseName", "ApplyNeg"); }
        public string UpdateICSWareHouse(string keyValue) { return Save("ICSWarehouse", keyValue, false, "仓库代码", "WarehouseCode", "WarehouseName", "ApplyNeg"); }

        public string DeleteICSWareHouse(string keyValue)
        {
            return Delete("ICSWarehouse", "WarehouseCode", keyValue, id =>
            {
                if (Q("SELECT ID FROM ICSLocation WHERE WHID = @ID", P("@ID", id)).Rows.Count > 0)
                    throw new Exception("仓库下已有库位，不能删除！");
            });
        }

        private static string SaveStack(string keyValue, bool insert)
        {
            return Try(() =>
            {
                JObject o = JObject.Parse(keyValue);
                if (FindId("ICSWarehouse", "ID", (string)o["WHID"] ?? "") == "")
                    throw new Exception("请选择仓库！");
                SaveRow("ICSLocation", o, insert, "库位代码", "LocationCode", "LocationName", "WHID");
            });
        }

        public string InsertStack(string keyValue) { return SaveStack(keyValue, true); }
        public string UpdateStack(string keyValue) { return SaveStack(keyValue, false); }
        public string DeleteStack(string keyValue) { return Delete("ICSLocation", "LocationCode", keyValue); }
        #endregion

        #region 商品 (BS-18)、供应商 (BS-19)、部门 (BS-20)
        private static readonly string[] InvCols = { "InvCode", "InvName", "InvStd", "InvUnit", "ClassName", "InvDesc", "EffectiveDays#", "InvIQC" };
        public DataTable GetInputValue(string ID) { return ById("SELECT ID, InvCode, InvName, InvStd, InvUnit, ClassName, InvDesc, EffectiveDays, InvIQC, MUSERName, MTIME FROM ICSInventory", ID, "InvCode"); }
        public string InsertICSInventory(string keyValue) { return Save("ICSInventory", keyValue, true, "商品编码", InvCols); }
        public string UpdateICSInventory(string keyValue) { return Save("ICSInventory", keyValue, false, "商品编码", InvCols); }
        public string DeleteICSInventory(string keyValue) { return Delete("ICSInventory", "InvCode", keyValue); }
        public DataTable GetInvCode() { return ById("SELECT InvCode, InvName, InvStd FROM ICSInventory", "", "InvCode"); }

        public DataTable GetVenderInputValue(string ID) { return ById("SELECT ID, VenCode, VenName, cVenPerson, cVenPhone, cVenEmail, MUSERName, MTIME FROM ICSVendor", ID, "VenCode"); }

        /// <summary>供应商: cVenCode/cVCName 与 VenCode/VenName 同值(两种写法的 SQL 都读此表)</summary>
        private static string SaveVender(string keyValue, bool insert)
        {
            return Try(() =>
            {
                JObject o = JObject.Parse(keyValue);
                o["cVenCode"] = o["VenCode"];
                o["cVCName"] = o["VenName"];
                SaveRow("ICSVendor", o, insert, "供应商代码", "VenCode", "VenName", "cVenCode", "cVCName", "cVenPerson", "cVenPhone", "cVenEmail");
            });
        }

        public string InsertICSVender(string keyValue) { return SaveVender(keyValue, true); }
        public string UpdateICSVender(string keyValue) { return SaveVender(keyValue, false); }
        public string DeleteICSVender(string keyValue) { return Delete("ICSVendor", "VenCode", keyValue); }

        public DataTable GetDepInputValue(string ID) { return ById("SELECT ID, DepCode, DepName, MUSERName, MTIME FROM ICSDepartment", ID, "DepCode"); }
        public string InsertICSDeptment(string keyValue) { return Save("ICSDepartment", keyValue, true, "部门代码", "DepCode", "DepName"); }
        public string UpdateICSDeptment(string keyValue) { return Save("ICSDepartment", keyValue, false, "部门代码", "DepCode", "DepName"); }
        public string DeleteICSDeptment(string keyValue) { return Delete("ICSDepartment", "DepCode", keyValue); }
        #endregion

        #region 类型 (BS-05)、系统设置 (BS-06)、显示维护 (BS-07, BS-25)、PDA 版本 (BS-21)、语言 (BS-31)
        public string InsertICSType(string keyValue) { return Save("ICSType", keyValue, true, "类型代码", "TypeCode", "TypeName", "TypeClass"); }
        public string UpdateICSType(string keyValue) { return Save("ICSType", keyValue, false, "类型代码", "TypeCode", "TypeName", "TypeClass"); }
        public string DeleteICSType(string keyValue) { return Delete("ICSType", "TypeCode", keyValue); }

        private static DataTable Types(string typeClass)
        {
            return Q("SELECT TypeCode, TypeName FROM ICSType WHERE WorkPoint = @WP AND TypeClass = @Class ORDER BY TypeCode", P("@WP", WP), P("@Class", typeClass));
        }

        public DataTable GetContainerID() { return Types("容器型号"); }
        public DataTable GetContainerType() { return Types("容器类型"); }
        public DataTable GetLableType() { return Types("标签类型"); }

        public string InsertICSConfiguration(string keyValue) { return Save("ICSConfiguration", keyValue, true, "设置代码", "Code", "Name", "Value", "Enable"); }
        public string UpdateICSConfiguration(string keyValue) { return Save("ICSConfiguration", keyValue, false, "设置代码", "Code", "Name", "Value", "Enable"); }
        public string DeleteICSConfiguration(string keyValue) { return Delete("ICSConfiguration", "Code", keyValue); }

        public string InsertICSExtensionEnable(string keyValue) { return Save("ICSExtensionEnable", keyValue, true, "栏位代码", "ColCode", "ColName", "Enable"); }
        public string UpdateICSExtensionEnable(string keyValue) { return Save("ICSExtensionEnable", keyValue, false, "栏位代码", "ColCode", "ColName", "Enable"); }
        public string DeleteICSExtensionEnable(string keyValue) { return Delete("ICSExtensionEnable", "ColCode", keyValue); }

        /// <summary>栏位启用: 栏位代码(ColCode)在同一表(TableCode)内唯一</summary>
        private static string SaveColumn(string keyValue, bool insert)
        {
            return Try(() =>
            {
                JObject o = JObject.Parse(keyValue);
                if (string.IsNullOrWhiteSpace((string)o["TableCode"]))
                    throw new Exception("表代码不能为空！");
                SaveIn("TableCode", "ICSColumnEnable", o, insert, "栏位代码", "ColCode", "TableCode", "ColName", "Enable");
            });
        }

        public string InsertICSColumnEnable(string keyValue) { return SaveColumn(keyValue, true); }
        public string UpdateICSColumnEnable(string keyValue) { return SaveColumn(keyValue, false); }
        public string DeleteICSColumnEnable(string keyValue) { return Delete("ICSColumnEnable", "ColCode", keyValue); }

        private const string ColumnSql = "SELECT ID, TableCode, ColCode, ColName, Enable FROM ICSColumnEnable WHERE WorkPoint = @WP";
        public DataTable SelectICSColumnEnableForTypeEnable() { return Q(ColumnSql + " AND Enable = '1' ORDER BY TableCode, ColCode", P("@WP", WP)); }

        public DataTable SelectICSColumnEnableForEnablePulic(string TabName)
        {
            return Q(ColumnSql + " AND (@Tab = '' OR TableCode = @Tab) ORDER BY TableCode, ColCode", P("@WP", WP), P("@Tab", TabName ?? ""));
        }

        public DataTable GetLoadShowForColumn() { return ById("SELECT ID, ColCode, ColName, Enable FROM ICSExtensionEnable", "", "ColCode"); }

        /// <summary>PDA 版本只有一行: 没有时新增</summary>
        public string UpdatePDAVersion(string keyValue)
        {
            return Try(() =>
            {
                JObject o = JObject.Parse(keyValue);
                o["ID"] = FindId("ICSPDAVersion", "WorkPoint", WP);
                SaveRow("ICSPDAVersion", o, (string)o["ID"] == "", "版本号", "Version", "Url");
            });
        }

        public DataTable GetSys_Language(string ID) { return ById("SELECT ID, LanguageCode, LanguageName, MUSERName, MTIME FROM Sys_Language", ID, "LanguageCode"); }
        public string InsertSys_Language(string keyValue) { return Save("Sys_Language", keyValue, true, "语言代码", "LanguageCode", "LanguageName"); }
        public string UpdateSys_Language(string keyValue) { return Save("Sys_Language", keyValue, false, "语言代码", "LanguageCode", "LanguageName"); }
        public string DeleteSys_Language(string keyValue) { return Delete("Sys_Language", "LanguageCode", keyValue); }
        #endregion
    }
}
