using AlviZo.Code;
using AlviZo.Data.Extensions;
using Newtonsoft.Json.Linq;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using static AlviZo.Application.ASNManageApp;

namespace AlviZo.Application.KBSSRM
{
    /// <summary>
    /// 物料月计划导入(ICSInvImport): 每行为 物料 + 供应商 + 月份(yyyy-MM) 的数量; 列表按月份展开为列.
    /// 看板通知(KBSTZ)后供应商可见, 并可邮件通知供应商.
    /// </summary>
    public class MaterialImportApp
    {
        private static readonly string[] MonthFormats = { "yyyy-MM", "yyyy/MM", "yyyy-M", "yyyy/M", "yyyyMM", "yyyy-MM-dd", "yyyy/M/d" };

        private static string Month(string s)
        {
            DateTime d;
            return DateTime.TryParseExact((s ?? "").Trim(), MonthFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? d.ToString("yyyy-MM") : null;
        }

        /// <summary>区间内的月份列(yyyy-MM); 未给时从本月起 6 个月</summary>
        public DataTable SelectColumnName(string BeginTime, string EndTime)
        {
            DateTime begin = DateTime.ParseExact(Month(BeginTime) ?? DateTime.Now.ToString("yyyy-MM"), "yyyy-MM", CultureInfo.InvariantCulture);
            DateTime end = Month(EndTime) == null ? begin.AddMonths(5) : DateTime.ParseExact(Month(EndTime), "yyyy-MM", CultureInfo.InvariantCulture);
            var dt = new DataTable();
            dt.Columns.Add("ColumnName");
            for (DateTime m = begin; m <= end && dt.Rows.Count < 60; m = m.AddMonths(1))
                dt.Rows.Add(m.ToString("yyyy-MM"));
            return dt;
        }

        /// <summary>queryJson {InvCode, VenCode, BeginTime, EndTime}: 每个物料+供应商一行, 每月一列</summary>
        public DataTable GetListGridJsonTOZ2(string queryJson, ref Pagination pagination)
        {
            JObject q = Q(queryJson);
            var ps = new List<SqlParameter> { new SqlParameter("@WorkPoint", WP(null)) };
            var cols = new StringBuilder();
            var months = SelectColumnName((string)q["BeginTime"], (string)q["EndTime"]).Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToList();
            for (int n = 0; n < months.Count; n++)
            {
                cols.Append(", SUM(CASE WHEN m.PlanMonth = @M" + n + " THEN m.Quantity END) AS [" + months[n] + "]");
                ps.Add(new SqlParameter("@M" + n, months[n]));
            }
            string vendor = string.IsNullOrEmpty(Op.VenCode) ? "" : " AND m.Status = '1'";
            string sql = "SELECT m.InvCode, i.InvName, m.VenCode, v.VenName, MIN(m.Status) AS Status" + cols + @"
                FROM ICSInvImport m LEFT JOIN ICSInventory i ON i.InvCode = m.InvCode AND i.WorkPoint = m.WorkPoint
                LEFT JOIN ICSVendor v ON v.VenCode = m.VenCode AND v.WorkPoint = m.WorkPoint
                WHERE m.WorkPoint = @WorkPoint AND m.PlanMonth IN (" + string.Join(",", months.Select((x, n) => "@M" + n)) + ")" + vendor
                + VendorScope("m.VenCode", ps) + Like(q, "InvCode", "m.InvCode", ps) + Like(q, "VenCode", "m.VenCode", ps)
                + " GROUP BY m.InvCode, i.InvName, m.VenCode, v.VenName";
            return Paging.GetPage(sql, "InvCode", ps, ref pagination);
        }

        /// <summary>Excel 首行为标题: 物料编码, 供应商编码, 之后每列一个月份(yyyy-MM); 先逐行检查, 全部正确才导入</summary>
        public string SetData_PR(string excelPath)
        {
            var rows = new List<JObject>();
            using (var fs = File.OpenRead(excelPath))
            {
                ISheet sheet = WorkbookFactory.Create(fs).GetSheetAt(0);
                IRow head = sheet.GetRow(0);
                var months = new List<string>();
                for (int c = 2; head != null && c < head.LastCellNum; c++)
                {
                    ICell cell = head.GetCell(c);
                    string text = cell == null ? "" : cell.CellType == CellType.Numeric && DateUtil.IsCellDateFormatted(cell) ? cell.DateCellValue.ToString("yyyy-MM") : cell.ToString();
                    if (Month(text) == null) return "第1行：月份" + text + "格式不正确！";
                    months.Add(Month(text));
                }
                for (int i = 1; i <= sheet.LastRowNum; i++)
                {
                    IRow row = sheet.GetRow(i);
                    if (row == null || row.GetCell(0) == null || row.GetCell(0).ToString().Trim() == "") continue;
                    for (int c = 0; c < months.Count; c++)
                    {
                        ICell cell = row.GetCell(c + 2);
                        if (cell == null || cell.ToString().Trim() == "") continue;
                        var o = new JObject { { "InvCode", row.GetCell(0).ToString().Trim() }, { "VenCode", row.GetCell(1) == null ? "" : row.GetCell(1).ToString().Trim() },
                            { "PlanMonth", months[c] }, { "Quantity", cell.ToString().Trim() } };
                        string err = Check(o);
                        if (err != "") return "第" + (i + 1) + "行：" + err;
                        rows.Add(o);
                    }
                }
            }
            rows.ForEach(Save);
            return "导入成功" + rows.Count + "条！";
        }

        /// <summary>ICSInvImport: [{InvCode, VenCode, PlanMonth, Quantity}]; 有则改数量, 无则新增</summary>
        public string SaveAndUpdate(string ICSInvImport)
        {
            var rows = Items(ICSInvImport).Cast<JObject>().ToList();
            foreach (JObject o in rows)
            {
                string err = Check(o);
                if (err != "") return err;
            }
            rows.ForEach(Save);
            return "";
        }

        /// <summary>ICSInvImport: [{InvCode, VenCode}] 或再带 PlanMonth 只删那个月</summary>
        public string Delete(string ICSInvImport)
        {
            int n = 0;
            foreach (JObject o in Items(ICSInvImport))
            {
                string month = (string)o["PlanMonth"] ?? "";
                n += SqlHelper.ExecuteNonQuery("DELETE FROM ICSInvImport WHERE InvCode = @InvCode AND VenCode = @VenCode AND WorkPoint = @WorkPoint"
                    + (month == "" ? "" : " AND PlanMonth = @PlanMonth"), Key(o, month));
            }
            return n > 0 ? "" : "未找到要删除的数据！";
        }

        /// <summary>看板通知: 选中的行(物料+供应商)发布给供应商</summary>
        public string KBSTZ(string ICSInvImport)
        {
            int n = 0;
            foreach (JObject o in Items(ICSInvImport))
                n += SqlHelper.ExecuteNonQuery("UPDATE ICSInvImport SET Status = '1', MTIME = GETDATE() WHERE InvCode = @InvCode AND VenCode = @VenCode AND WorkPoint = @WorkPoint", Key(o, ""));
            return n > 0 ? "" : "未找到数据！";
        }

        /// <summary>按供应商发邮件(ICSVendor.cVenEmail), 正文为所选行的各月数量; 返回发出的邮件数, 供应商没有邮箱时抛出异常</summary>
        public int EmailNotice(DataTable data)
        {
            var mails = new Dictionary<string, StringBuilder>();
            var to = new Dictionary<string, string>();
            foreach (DataRow r in data.Rows)
            {
                string ven = r["VenCode"].ToString();
                if (!to.ContainsKey(ven))
                {
                    DataRow v = "SELECT cVenEmail FROM ICSVendor WHERE VenCode = @VenCode AND WorkPoint = @WorkPoint"
                        .GetDataRowBySql(new SqlParameter("@VenCode", ven), new SqlParameter("@WorkPoint", WP(null)));
                    if (v == null || v["cVenEmail"].ToString() == "") throw new Exception("供应商" + ven + "没有邮箱！");
                    to[ven] = v["cVenEmail"].ToString();
                    mails[ven] = new StringBuilder("您好，以下为物料月计划：\r\n");
                }
                mails[ven].Append("物料 " + r["InvCode"]);
                foreach (DataColumn c in data.Columns)
                    if (Month(c.ColumnName) != null && r[c].ToString() != "") mails[ven].Append("，" + c.ColumnName + "：" + r[c]);
                mails[ven].Append("\r\n");
            }
            foreach (var m in mails)
                Mail.Send(to[m.Key], "物料计划通知 " + m.Key, m.Value.ToString());
            return mails.Count;
        }

        /// <summary>起始月份: keyValue 为供应商时只看该供应商, 取已导入数据的最早月份, 没有数据时为本月</summary>
        public string GetStartMonth(string keyValue)
        {
            var ps = new List<SqlParameter> { new SqlParameter("@WorkPoint", WP(null)), new SqlParameter("@VenCode", keyValue ?? "") };
            object min = SqlHelper.GetDataTableBySql("SELECT MIN(PlanMonth) FROM ICSInvImport WHERE WorkPoint = @WorkPoint AND (@VenCode = '' OR VenCode = @VenCode)", ps.ToArray()).Rows[0][0];
            return min == DBNull.Value ? DateTime.Now.ToString("yyyy-MM") : min.ToString();
        }

        /// <summary>物料、供应商须存在, 月份 yyyy-MM, 数量为不小于 0 的数字</summary>
        private static string Check(JObject o)
        {
            var wp = new SqlParameter("@WorkPoint", WP(null));
            if ("SELECT InvCode FROM ICSInventory WHERE InvCode = @Code AND WorkPoint = @WorkPoint".GetDataRowBySql(new SqlParameter("@Code", (string)o["InvCode"] ?? ""), wp) == null)
                return "物料" + (string)o["InvCode"] + "不存在！";
            if ("SELECT VenCode FROM ICSVendor WHERE VenCode = @Code AND WorkPoint = @WorkPoint".GetDataRowBySql(new SqlParameter("@Code", (string)o["VenCode"] ?? ""), new SqlParameter("@WorkPoint", WP(null))) == null)
                return "供应商" + (string)o["VenCode"] + "不存在！";
            if (Month((string)o["PlanMonth"]) == null)
                return "月份" + (string)o["PlanMonth"] + "格式不正确！";
            decimal qty;
            if (!decimal.TryParse((string)o["Quantity"], NumberStyles.Number, CultureInfo.InvariantCulture, out qty) || qty < 0)
                return "数量" + (string)o["Quantity"] + "不是有效数字！";
            return "";
        }

        private static void Save(JObject o)
        {
            var ps = Key(o, Month((string)o["PlanMonth"])).ToList();
            ps.Add(new SqlParameter("@Quantity", decimal.Parse((string)o["Quantity"], CultureInfo.InvariantCulture)));
            ps.Add(new SqlParameter("@MUSER", Op.UserCode));
            ps.Add(new SqlParameter("@ID", Guid.NewGuid().ToString()));
            if (SqlHelper.ExecuteNonQuery("UPDATE ICSInvImport SET Quantity = @Quantity, MUSER = @MUSER, MTIME = GETDATE() WHERE InvCode = @InvCode AND VenCode = @VenCode AND PlanMonth = @PlanMonth AND WorkPoint = @WorkPoint",
                ps.Select(p => new SqlParameter(p.ParameterName, p.Value)).ToArray()) == 0)
                SqlHelper.ExecuteNonQuery(@"INSERT INTO ICSInvImport (ID, InvCode, VenCode, PlanMonth, Quantity, Status, MUSER, MTIME, WorkPoint)
                    VALUES (@ID, @InvCode, @VenCode, @PlanMonth, @Quantity, '0', @MUSER, GETDATE(), @WorkPoint)", ps.ToArray());
        }

        private static SqlParameter[] Key(JObject o, string month)
        {
            return new[] { new SqlParameter("@InvCode", (string)o["InvCode"] ?? ""), new SqlParameter("@VenCode", (string)o["VenCode"] ?? ""),
                new SqlParameter("@PlanMonth", month ?? ""), new SqlParameter("@WorkPoint", WP(null)) };
        }
    }
}
