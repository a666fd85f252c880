using AlviZo.Code;
using AlviZo.Data.Extensions;
using Newtonsoft.Json.Linq;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using static AlviZo.Application.ASNManageApp;

namespace AlviZo.Application.KBSSRM
{
    /// <summary>
    /// 看板物料维护: 物料(ICSInventory)的供应商(SupplierCode)与最小包装量, 查询、维护、Excel 导入导出.
    /// </summary>
    public class InvMaintenanceApp
    {
        private const string Select = @"SELECT i.ID, i.InvCode, i.InvName, i.InvStd, i.InvUnit, i.SupplierCode AS VenCode, v.VenName, i.MinPackQty, i.InvDesc, i.MUSER, i.MTIME, i.WorkPoint
            FROM ICSInventory i LEFT JOIN ICSVendor v ON v.VenCode = i.SupplierCode AND v.WorkPoint = i.WorkPoint WHERE i.WorkPoint = @WorkPoint";

        private static string Where(JObject q, List<SqlParameter> ps)
        {
            return VendorScope("i.SupplierCode", ps) + Like(q, "InvCode", "i.InvCode", ps) + Like(q, "InvName", "i.InvName", ps)
                + Like(q, "VenCode", "i.SupplierCode", ps) + Like(q, "VenName", "v.VenName", ps);
        }

        public DataTable GetGridJson(string queryJson, ref Pagination pagination)
        {
            var ps = new List<SqlParameter> { new SqlParameter("@WorkPoint", WP(null)) };
            return Paging.GetPage(Select + Where(Q(queryJson), ps), "InvCode", ps, ref pagination);
        }

        public DataTable GetICSInventoryInfo(string InvCode, string WorkPoint)
        {
            return SqlHelper.GetDataTableBySql(Select + " AND i.InvCode = @InvCode", new SqlParameter("@WorkPoint", WP(WorkPoint)), new SqlParameter("@InvCode", InvCode ?? ""));
        }

        /// <summary>导出: 与列表相同的条件</summary>
        public DataTable GetInvInfo(string InvCode, string InvName, string VenCode, string VenName)
        {
            var q = new JObject { { "InvCode", InvCode }, { "InvName", InvName }, { "VenCode", VenCode }, { "VenName", VenName } };
            var ps = new List<SqlParameter> { new SqlParameter("@WorkPoint", WP(null)) };
            return SqlHelper.GetDataTableBySql(Select + Where(q, ps) + " ORDER BY i.InvCode", ps.ToArray());
        }

        /// <summary>keyValue: {InvCode, WorkPoint, VenCode, MinPackQty, InvDesc}; 返回空字符串表示成功</summary>
        public string UpdateICSInventory(string keyValue)
        {
            JObject o = JObject.Parse(keyValue);
            string wp = WP((string)o["WorkPoint"]);
            string err = Check(o, wp);
            if (err != "") return err;
            int n = SqlHelper.ExecuteNonQuery(@"UPDATE ICSInventory SET SupplierCode = @VenCode, MinPackQty = @MinPackQty, InvDesc = @InvDesc,
                MUSER = @MUSER, MUSERName = @MUSERName, MTIME = GETDATE() WHERE InvCode = @InvCode AND WorkPoint = @WorkPoint", Params(o, wp));
            return n > 0 ? "" : "物料" + (string)o["InvCode"] + "不存在！";
        }

        /// <summary>Excel 首行为标题, 各列: 物料编码, 物料名称, 规格型号, 单位, 供应商编码, 最小包装量; 先逐行检查, 全部正确才导入(已有物料更新, 没有的新增)</summary>
        public string SetData_PR(string excelPath)
        {
            string wp = WP(null);
            var rows = new List<JObject>();
            using (var fs = File.OpenRead(excelPath))
            {
                ISheet sheet = WorkbookFactory.Create(fs).GetSheetAt(0);
                string[] cols = { "InvCode", "InvName", "InvStd", "InvUnit", "VenCode", "MinPackQty" };
                for (int i = 1; i <= sheet.LastRowNum; i++)
                {
                    IRow row = sheet.GetRow(i);
                    if (row == null) continue;
                    var o = new JObject();
                    for (int c = 0; c < cols.Length; c++) o[cols[c]] = row.GetCell(c) == null ? "" : row.GetCell(c).ToString().Trim();
                    if ((string)o["InvCode"] == "" && (string)o["InvName"] == "") continue;
                    if ((string)o["InvCode"] == "") return "第" + (i + 1) + "行：物料编码不能为空！";
                    string err = Check(o, wp);
                    if (err != "") return "第" + (i + 1) + "行：" + err;
                    rows.Add(o);
                }
            }
            foreach (JObject o in rows)
            {
                var ps = new List<SqlParameter>(Params(o, wp)) { new SqlParameter("@ID", Guid.NewGuid().ToString()),
                    new SqlParameter("@InvName", (string)o["InvName"]), new SqlParameter("@InvStd", (string)o["InvStd"]), new SqlParameter("@InvUnit", (string)o["InvUnit"]) };
                if (SqlHelper.ExecuteNonQuery(@"UPDATE ICSInventory SET InvName = @InvName, InvStd = @InvStd, InvUnit = @InvUnit, SupplierCode = @VenCode, MinPackQty = @MinPackQty,
                    MUSER = @MUSER, MUSERName = @MUSERName, MTIME = GETDATE() WHERE InvCode = @InvCode AND WorkPoint = @WorkPoint", Clone(ps)) == 0)
                    SqlHelper.ExecuteNonQuery(@"INSERT INTO ICSInventory (ID, InvCode, InvName, InvStd, InvUnit, SupplierCode, MinPackQty, MUSER, MUSERName, MTIME, WorkPoint)
                        VALUES (@ID, @InvCode, @InvName, @InvStd, @InvUnit, @VenCode, @MinPackQty, @MUSER, @MUSERName, GETDATE(), @WorkPoint)", Clone(ps));
            }
            return "导入成功" + rows.Count + "条！";
        }

        /// <summary>供应商须存在, 最小包装量须为不小于 0 的数字</summary>
        private static string Check(JObject o, string wp)
        {
            string ven = (string)o["VenCode"] ?? "";
            if (ven != "" && "SELECT VenCode FROM ICSVendor WHERE VenCode = @VenCode AND WorkPoint = @WorkPoint"
                .GetDataRowBySql(new SqlParameter("@VenCode", ven), new SqlParameter("@WorkPoint", wp)) == null)
                return "供应商" + ven + "不存在！";
            decimal qty;
            string pack = (string)o["MinPackQty"] ?? "";
            if (pack != "" && (!decimal.TryParse(pack, out qty) || qty < 0))
                return "最小包装量" + pack + "不是有效数字！";
            return "";
        }

        private static SqlParameter[] Params(JObject o, string wp)
        {
            string pack = (string)o["MinPackQty"] ?? "";
            return new[] { new SqlParameter("@InvCode", (string)o["InvCode"] ?? ""), new SqlParameter("@WorkPoint", wp),
                new SqlParameter("@VenCode", (object)(string)o["VenCode"] ?? DBNull.Value), new SqlParameter("@MinPackQty", pack == "" ? (object)DBNull.Value : decimal.Parse(pack)),
                new SqlParameter("@InvDesc", (object)(string)o["InvDesc"] ?? DBNull.Value), new SqlParameter("@MUSER", Op.UserCode), new SqlParameter("@MUSERName", Op.UserName) };
        }

        private static SqlParameter[] Clone(List<SqlParameter> ps)
        {
            return ps.ConvertAll(p => new SqlParameter(p.ParameterName, p.Value)).ToArray();
        }
    }
}
