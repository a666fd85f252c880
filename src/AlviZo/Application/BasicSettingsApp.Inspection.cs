using AlviZo.Code;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using Newtonsoft.Json.Linq;

namespace AlviZo.Application
{
    /// <summary>
    /// 基础设置: 检验设定、检验规则及其 Excel 导入, 商品检验设定与商品检验规则.
    /// </summary>
    public partial class BasicSettingsApp
    {
        #region 检验设定 (BS-24) 与检验规则 (BS-32)
        private const string InspectionListSql = "SELECT ID, GroupCode, ListCode, ListName, SetValueMin, SetValueMax, MUSERName, MTIME FROM ICSInspectionList WHERE WorkPoint = @WP";
        private const string RulesListSql = "SELECT ID, GroupCode, RulesCode, RulesName, LotQtyMin, LotQtyMax, SampleQty, MUSERName, MTIME FROM ICSInspectionRulesList WHERE WorkPoint = @WP";

        public DataTable GetICSInspectionGroup(ref Pagination pagination, string queryJson)
        {
            var ps = new List<SqlParameter>();
            return Page("SELECT ID, GroupCode, GroupName, MUSERName, MTIME FROM ICSInspectionGroup WHERE WorkPoint = @WP" + Like(queryJson, ps, "GroupCode", "GroupName"),
                "GroupCode", ref pagination, ps.ToArray());
        }

        public DataTable ICSInspectionList(string GroupCode, ref Pagination pagination) { return Page(InspectionListSql + " AND GroupCode = @Code", "ListCode", ref pagination, P("@Code", GroupCode ?? "")); }
        public DataTable ICSInspectionList2(string GroupCode) { return Q("SELECT ID, GroupCode, GroupName FROM ICSInspectionGroup WHERE WorkPoint = @WP AND GroupCode = @Code", P("@WP", WP), P("@Code", GroupCode ?? "")); }
        public string DeleteICSInspectionGroup(string keyValue) { return DeleteWithLines("ICSInspectionGroup", "GroupCode", keyValue,
            "DELETE FROM ICSInspectionList WHERE EXISTS (SELECT 1 FROM ICSInspectionGroup g WHERE g.ID = @ID AND g.GroupCode = ICSInspectionList.GroupCode AND g.WorkPoint = ICSInspectionList.WorkPoint)"); }

        public void DeleteList(string ID)
        {
            if (Exec("DELETE FROM ICSInspectionList WHERE ID = @ID AND WorkPoint = @WP", P("@ID", ID ?? ""), P("@WP", WP)) == 0)
                throw new Exception("没有找到要删除的数据！");
        }

        public DataTable GetICSInspectionRulesGroup(ref Pagination pagination, string queryJson)
        {
            var ps = new List<SqlParameter>();
            return Page("SELECT ID, GroupCode, GroupName, MUSERName, MTIME FROM ICSInspectionRulesGroup WHERE WorkPoint = @WP" + Like(queryJson, ps, "GroupCode", "GroupName"),
                "GroupCode", ref pagination, ps.ToArray());
        }

        public DataTable GetICSInspectionRulesList(string GroupCode, ref Pagination pagination) { return Page(RulesListSql + " AND GroupCode = @Code", "RulesCode", ref pagination, P("@Code", GroupCode ?? "")); }
        public DataTable GetICSInspectionRulesList2(string RulesCode) { return Q(RulesListSql + " AND RulesCode = @Code", P("@WP", WP), P("@Code", RulesCode ?? "")); }
        public DataTable GetICSInspectionRulesListBYCode(string RulesCode, ref Pagination pagination) { return Page(RulesListSql + " AND RulesCode LIKE @Code", "RulesCode", ref pagination, P("@Code", "%" + RulesCode + "%")); }
        public string DeleteICSInspectionRulesGroup(string keyValue) { return DeleteWithLines("ICSInspectionRulesGroup", "GroupCode", keyValue,
            "DELETE FROM ICSInspectionRulesList WHERE EXISTS (SELECT 1 FROM ICSInspectionRulesGroup g WHERE g.ID = @ID AND g.GroupCode = ICSInspectionRulesList.GroupCode AND g.WorkPoint = ICSInspectionRulesList.WorkPoint)"); }

        /// <summary>Excel 第一行为标题; 列: 检验组代码, 检验组名称, 检验项目代码, 检验项目名称, 下限, 上限</summary>
        public string UploadFileInvBadGroup(string physicalPath)
        {
            return Import(physicalPath, "ICSInspectionGroup", "ICSInspectionList", "检验项目代码", "ListCode", "ListName", "SetValueMin", "SetValueMax");
        }

        /// <summary>Excel 第一行为标题; 列: 规则组代码, 规则组名称, 规则代码, 规则名称, 批量下限, 批量上限, 抽样数</summary>
        public string UploadFileInspectionRulesList(string physicalPath)
        {
            return Import(physicalPath, "ICSInspectionRulesGroup", "ICSInspectionRulesList", "规则代码", "RulesCode", "RulesName", "LotQtyMin!", "LotQtyMax!", "SampleQty!");
        }

        /// <summary>
        /// 导入: 前两列为组代码与组名称(组不存在时新增), 其后为明细栏位; 明细按 组代码+代码 新增或修改.
        /// 任何一行有错时不导入, 返回错误; 成功时返回 "导入成功！".
        /// </summary>
        private static string Import(string path, string groupTable, string lineTable, string label, params string[] cols)
        {
            var rows = new List<JObject>();
            using (var stream = File.OpenRead(path))
            {
                ISheet sheet = WorkbookFactory.Create(stream).GetSheetAt(0);
                var formatter = new DataFormatter();
                for (int r = 1; r <= sheet.LastRowNum; r++)
                {
                    IRow row = sheet.GetRow(r);
                    if (row == null) continue;
                    var o = new JObject { { "GroupCode", formatter.FormatCellValue(row.GetCell(0)).Trim() }, { "GroupName", formatter.FormatCellValue(row.GetCell(1)).Trim() } };
                    for (int c = 0; c < cols.Length; c++)
                        o[cols[c].TrimEnd('!')] = formatter.FormatCellValue(row.GetCell(c + 2)).Trim();
                    if (string.Join("", o.PropertyValues()) == "") continue;
                    if ((string)o["GroupCode"] == "") return "第" + (r + 1) + "行组代码不能为空！";
                    if ((string)o[cols[0]] == "") return "第" + (r + 1) + "行" + label + "不能为空！";
                    for (int c = 1; c < cols.Length; c++)
                    {
                        decimal d;
                        string v = (string)o[cols[c].TrimEnd('!')];
                        if (cols[c].EndsWith("!") && v != "" && !decimal.TryParse(v, out d))
                            return "第" + (r + 1) + "行数值不正确：" + v;
                    }
                    rows.Add(o);
                }
            }
            if (rows.Count == 0) return "Excel 中没有数据！";
            string error = Try(() =>
            {
                foreach (JObject o in rows)
                {
                    if (FindId(groupTable, "GroupCode", (string)o["GroupCode"]) == "")
                        SaveRow(groupTable, o, true, "组代码", "GroupCode", "GroupName");
                    var all = new List<string>(cols);
                    all.Insert(1, "GroupCode");
                    SaveIn("GroupCode", lineTable, o, First(Q("SELECT ID FROM " + lineTable + " WHERE GroupCode = @G AND " + cols[0] + " = @C AND WorkPoint = @WP",
                        P("@G", (string)o["GroupCode"]), P("@C", (string)o[cols[0]]), P("@WP", WP))) == "", label, all.ToArray());
                }
            });
            return error == "" ? "导入成功！共 " + rows.Count + " 行" : error;
        }
        #endregion

        #region 商品检验设定 (BS-23) 与商品检验规则 (BS-33)
        private const string InvInspectionSql = @"SELECT a.ID, a.InvCode, i.InvName, a.GroupCode, g.GroupName, a.MUSERName, a.MTIME FROM ICSInventoryInspectionGroup a
            LEFT JOIN ICSInventory i ON a.InvCode = i.InvCode AND a.WorkPoint = i.WorkPoint
            LEFT JOIN ICSInspectionGroup g ON a.GroupCode = g.GroupCode AND a.WorkPoint = g.WorkPoint WHERE a.WorkPoint = @WP";
        private const string InvInspectionListSql = "SELECT ID, BID, ListCode, ListName, SetValueMin, SetValueMax, MUSERName, MTIME FROM ICSInventoryInspectionList WHERE WorkPoint = @WP";
        private const string InvRulesSql = @"SELECT a.ID, a.InvCode, i.InvName, a.GroupCode, g.GroupName, a.MUSERName, a.MTIME FROM ICSInventoryInspectionRulesGroup a
            LEFT JOIN ICSInventory i ON a.InvCode = i.InvCode AND a.WorkPoint = i.WorkPoint
            LEFT JOIN ICSInspectionRulesGroup g ON a.GroupCode = g.GroupCode AND a.WorkPoint = g.WorkPoint WHERE a.WorkPoint = @WP";

        public DataTable GetICSInventoryInspectionGroup(ref Pagination pagination, string queryJson)
        {
            var ps = new List<SqlParameter>();
            return Page(InvInspectionSql + Like(queryJson, ps, "a.InvCode", "a.GroupCode"), "InvCode", ref pagination, ps.ToArray());
        }

        public DataTable ICSInventoryInspectionList(string ID, ref Pagination pagination) { return Page(InvInspectionListSql + " AND BID = @ID", "ListCode", ref pagination, P("@ID", ID ?? "")); }
        public DataTable GetICSInventoryInspectionList(string BRGCode, ref Pagination pagination) { return ICSInspectionList(BRGCode, ref pagination); }
        public DataTable GetInspectionListInfo(string ID) { return Q(InvInspectionListSql + " AND ID = @ID", P("@WP", WP), P("@ID", ID ?? "")); }
        public DataTable GetICSInventoryInspectionList2(string BID) { return Q(InvInspectionSql + " AND a.ID = @ID", P("@WP", WP), P("@ID", BID ?? "")); }
        public DataTable GetGroupCode() { return ById("SELECT GroupCode, GroupName FROM ICSInspectionGroup", "", "GroupCode"); }

        public DataTable Getinv(string invcode, ref Pagination pagination)
        {
            return Page("SELECT ID, InvCode, InvName, InvStd, InvUnit FROM ICSInventory WHERE WorkPoint = @WP AND (InvCode LIKE @Inv OR InvName LIKE @Inv)",
                "InvCode", ref pagination, P("@Inv", "%" + invcode + "%"));
        }

        public string DeleteICSInventoryInspectionGroup(string keyValue) { return DeleteWithLines("ICSInventoryInspectionGroup", "InvCode", keyValue, "DELETE FROM ICSInventoryInspectionList WHERE BID = @ID"); }

        public void DeleteItem(string ID)
        {
            if (Exec("DELETE FROM ICSInventoryInspectionList WHERE ID = @ID AND WorkPoint = @WP", P("@ID", ID ?? ""), P("@WP", WP)) == 0)
                throw new Exception("没有找到要删除的数据！");
        }

        public DataTable GetICSInventoryInspectionRulesGroup(ref Pagination pagination, string queryJson)
        {
            var ps = new List<SqlParameter>();
            return Page(InvRulesSql + Like(queryJson, ps, "a.InvCode", "a.GroupCode"), "InvCode", ref pagination, ps.ToArray());
        }

        /// <summary>商品所设规则组的规则明细; ID 为商品检验规则表头</summary>
        public DataTable ICSInventoryInspectionRulesList(string ID, ref Pagination pagination)
        {
            return Page(RulesListSql + " AND GroupCode IN (SELECT GroupCode FROM ICSInventoryInspectionRulesGroup WHERE ID = @ID)", "RulesCode", ref pagination, P("@ID", ID ?? ""));
        }

        public DataTable GetICSInventoryInspectionRulesList(string BID, ref Pagination pagination) { return ICSInventoryInspectionRulesList(BID, ref pagination); }
        public DataTable GetICSInventoryInspectionRulesList2(string BID, ref Pagination pagination) { return Page(InvRulesSql + " AND a.ID = @ID", "InvCode", ref pagination, P("@ID", BID ?? "")); }
        public DataTable GetRulesName() { return ById("SELECT GroupCode, GroupName FROM ICSInspectionRulesGroup", "", "GroupCode"); }
        public DataTable GetInspectionListInfoByRules(string ID) { return Q(RulesListSql + " AND ID = @ID", P("@WP", WP), P("@ID", ID ?? "")); }
        public string DeleteICSInventoryInspectionRulesGroup(string keyValue) { return Delete("ICSInventoryInspectionRulesGroup", "InvCode", keyValue); }
        #endregion
    }
}
