using AlviZo.Code;
using AlviZo.Data.Extensions;
using AlviZo.Domain._03_Entity.SRM;
using Newtonsoft.Json.Linq;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Web;

namespace AlviZo.Application.SRM
{
    /// <summary>
    /// 招标书发布(采购方): 抬头 ICSBidDoc, 物料行 ICSBidDocBD, 受邀供应商 ICSBidDocGYS.
    /// </summary>
    public class BicDoc_PublishApp
    {
        /// <summary>name/value 成对的参数, null 为 DBNull</summary>
        internal static List<SqlParameter> P(params object[] kv)
        {
            var ps = new List<SqlParameter>();
            for (int i = 0; i < kv.Length; i += 2)
                ps.Add(new SqlParameter((string)kv[i], kv[i + 1] ?? DBNull.Value));
            return ps;
        }

        internal static DataTable Table(string sql, params object[] kv) { return SqlHelper.GetDataTableBySql(sql, P(kv).ToArray()); }

        internal static int Exec(string sql, params object[] kv) { return SqlHelper.ExecuteNonQuery(sql, P(kv).ToArray()); }

        /// <summary>
        /// 传 out Pagination 的表格: 页码、行数、排序取自当前请求的查询串.
        /// </summary>
        internal static DataTable Page(string sql, string order, List<SqlParameter> ps, out Pagination p)
        {
            var q = HttpContext.Current.Request.QueryString;
            int rows, page;
            int.TryParse(q["rows"], out rows);
            int.TryParse(q["page"], out page);
            p = new Pagination { rows = rows, page = page, sidx = q["sidx"], sord = q["sord"] };
            return Paging.GetPage(sql, order, ps, ref p);
        }

        internal static JObject Query(string queryJson) { return string.IsNullOrEmpty(queryJson) ? new JObject() : JObject.Parse(queryJson); }

        internal static string Location { get { return OperatorProvider.Provider.GetCurrent().Location.TrimEnd(','); } }

        /// <summary>抬头列表的条件: BidCode/BidName 模糊, BidStatus 等于</summary>
        internal static string HeadWhere(JObject q, List<SqlParameter> ps)
        {
            string where = "";
            foreach (string key in new[] { "BidCode", "BidName", "BidStatus" })
            {
                string v = (string)q[key];
                if (string.IsNullOrEmpty(v)) continue;
                where += key == "BidStatus" ? " AND a.BidStatus = @BidStatus" : " AND a." + key + " LIKE @" + key;
                ps.Add(new SqlParameter("@" + key, key == "BidStatus" ? v : "%" + v + "%"));
            }
            return where;
        }

        internal const string HeadCols = "a.ID, a.BidCode, a.BidName, a.BidUser, CONVERT(VARCHAR(16), a.StarTime, 120) AS StarTime, CONVERT(VARCHAR(16), a.EndTime, 120) AS EndTime, a.BidStatus, a.ZTBCount, a.Remark, a.FileName, a.MUSER, a.MTIME, a.WorkPoint";
        internal const string BDCols = "ID, BidCode, InvCode, InvName, InvStd, InvUnit, Quantity, Remark, WinVenCode, WinPrice, WorkPoint";

        public DataTable GetGridJson(string queryJson, out Pagination p)
        {
            var ps = P("@WorkPoint", Location);
            string sql = "SELECT " + HeadCols + " FROM ICSBidDoc a WHERE a.WorkPoint = @WorkPoint" + HeadWhere(Query(queryJson), ps);
            return Page(sql, "MTIME DESC", ps, out p);
        }

        /// <summary>采购员: 工作点的内部用户</summary>
        public DataTable GetBidUser(string WorkPoint)
        {
            return Table("SELECT F_Account AS UserCode, F_RealName AS UserName FROM sys_SRM_User WHERE F_Location = @WorkPoint AND F_VenCode IS NULL ORDER BY F_Account",
                "@WorkPoint", string.IsNullOrEmpty(WorkPoint) ? Location : WorkPoint);
        }

        public DataTable GetBidDocBDInfoByCode(string queryJson, out Pagination p)
        {
            return GetBidDocBDInfoByBidCode(queryJson, out p, Location);
        }

        public DataTable GetBidDocBDInfoByBidCode(string queryJson, out Pagination p, string WorkPoint)
        {
            string sql = "SELECT " + BDCols + " FROM ICSBidDocBD WHERE BidCode = @BidCode AND WorkPoint = @WorkPoint";
            return Page(sql, "InvCode", P("@BidCode", (string)Query(queryJson)["BidCode"] ?? "", "@WorkPoint", WorkPoint), out p);
        }

        public DataTable GetBidDocGYSInfoByCode(string queryJson, out Pagination p, string WorkPoint)
        {
            string sql = "SELECT ID, BidCode, VenCode, VenName, Status, TBCount, FileName, WorkPoint FROM ICSBidDocGYS WHERE BidCode = @BidCode AND WorkPoint = @WorkPoint";
            return Page(sql, "VenCode", P("@BidCode", (string)Query(queryJson)["BidCode"] ?? "", "@WorkPoint", WorkPoint), out p);
        }

        public DataTable GetItemList(string queryJson, out Pagination p, string WorkPoint)
        {
            var ps = P("@WorkPoint", WorkPoint, "@Key", "%" + ((string)Query(queryJson)["InvCode"] ?? "") + "%");
            string sql = "SELECT InvCode, InvName, InvStd, InvUnit FROM ICSInventory WHERE WorkPoint = @WorkPoint AND (InvCode LIKE @Key OR InvName LIKE @Key)";
            return Page(sql, "InvCode", ps, out p);
        }

        public DataTable GetVendorList(string queryJson, out Pagination p, string WorkPoint)
        {
            var ps = P("@WorkPoint", WorkPoint, "@Key", "%" + ((string)Query(queryJson)["VenCode"] ?? "") + "%");
            string sql = "SELECT VenCode, VenName FROM ICSVendor WHERE WorkPoint = @WorkPoint AND (VenCode LIKE @Key OR VenName LIKE @Key)";
            return Page(sql, "VenCode", ps, out p);
        }

        /// <summary>STNO 为招标单号: 该单的物料行</summary>
        public DataTable GetSubGridJsonBid(string STNO, out Pagination p, string WorkPoint)
        {
            return GetBidDocBDInfoByBidCode(new JObject { { "BidCode", STNO } }.ToString(), out p, WorkPoint);
        }

        /// <summary>采购评估: 某招标书各物料行已提交的报价, 按单价排名</summary>
        public DataTable GetBicDocByPU(string queryJson, out Pagination p, string WorkPoint)
        {
            string sql = @"SELECT d.ID, d.BidCode, b.InvCode, b.InvName, b.Quantity, d.VenCode, v.VenName, d.TBCount, d.Price,
                (SELECT COUNT(*) FROM ICSBidInfoDetail x WHERE x.BDID = d.BDID AND x.TBCount = d.TBCount AND x.Status = N'提交' AND x.Price < d.Price) + 1 AS PriceRank,
                b.WinVenCode
                FROM ICSBidInfoDetail d INNER JOIN ICSBidDocBD b ON b.ID = d.BDID
                LEFT JOIN ICSBidDocGYS v ON v.BidCode = d.BidCode AND v.VenCode = d.VenCode AND v.WorkPoint = d.WorkPoint
                WHERE d.BidCode = @BidCode AND d.WorkPoint = @WorkPoint AND d.Status = N'提交'
                AND d.TBCount = (SELECT ZTBCount FROM ICSBidDoc h WHERE h.BidCode = d.BidCode AND h.WorkPoint = d.WorkPoint)";
            return Page(sql, "InvCode", P("@BidCode", (string)Query(queryJson)["BidCode"] ?? "", "@WorkPoint", WorkPoint), out p);
        }

        /// <summary>当前用户的工作点</summary>
        public DataTable GetWorkPointByUser()
        {
            return Table("SELECT WorkPointCode, WorkPointName FROM Sys_WorkPoint WHERE WorkPointCode = @WorkPoint", "@WorkPoint", Location);
        }

        /// <summary>新增或修改抬头, 并新增或修改其物料行和受邀供应商行(没有 ID 的行为新行)</summary>
        public void SaveDetail(ICSBicDoc d)
        {
            if (string.IsNullOrWhiteSpace(d.BidCode))
                throw new Exception("招标单号不能为空！");
            string wp = string.IsNullOrEmpty(d.WorkPoint) ? Location : d.WorkPoint;
            var lines = Lines(d.BDJson, d.GYSJson, wp);
            string user = OperatorProvider.Provider.GetCurrent().UserName;
            object[] kv = { "@ID", d.ID ?? "", "@BidCode", d.BidCode, "@BidName", d.BidName, "@BidUser", d.BidUser, "@StarTime", d.StarTime, "@EndTime", d.EndTime,
                "@Remark", d.Remark, "@MUSER", user, "@WorkPoint", wp };
            if (string.IsNullOrEmpty(d.ID))
            {
                if (Table("SELECT ID FROM ICSBidDoc WHERE BidCode = @BidCode AND WorkPoint = @WorkPoint", "@BidCode", d.BidCode, "@WorkPoint", wp).Rows.Count > 0)
                    throw new Exception("招标单号已存在！");
                kv[1] = Common.GuId();
                Exec(@"INSERT INTO ICSBidDoc (ID, BidCode, BidName, BidUser, StarTime, EndTime, BidStatus, Remark, ZTBCount, MUSER, MTIME, WorkPoint)
                    VALUES (@ID, @BidCode, @BidName, @BidUser, @StarTime, @EndTime, N'新建', @Remark, 0, @MUSER, GETDATE(), @WorkPoint)", kv);
            }
            else if (Exec(@"UPDATE ICSBidDoc SET BidName = @BidName, BidUser = @BidUser, StarTime = @StarTime, EndTime = @EndTime, Remark = @Remark, MUSER = @MUSER, MTIME = GETDATE()
                    WHERE ID = @ID AND BidCode = @BidCode AND WorkPoint = @WorkPoint AND BidStatus <> N'关闭'", kv) == 0)
                throw new Exception("招标书不存在或已关闭！");
            SaveLines(d.BidCode, wp, lines);
        }

        /// <summary>核对物料与供应商, 返回要写的行: [物料行..., 供应商行...], 各带名称</summary>
        private static List<JObject> Lines(string bdJson, string gysJson, string wp)
        {
            var list = new List<JObject>();
            foreach (JObject r in string.IsNullOrEmpty(bdJson) ? new JArray() : JArray.Parse(bdJson))
            {
                DataTable inv = Table("SELECT InvName, InvStd, InvUnit FROM ICSInventory WHERE InvCode = @InvCode AND WorkPoint = @WorkPoint", "@InvCode", (string)r["InvCode"] ?? "", "@WorkPoint", wp);
                if (inv.Rows.Count == 0)
                    throw new Exception("物料 " + r["InvCode"] + " 不存在！");
                r["InvName"] = inv.Rows[0]["InvName"] as string; r["InvStd"] = inv.Rows[0]["InvStd"] as string; r["InvUnit"] = inv.Rows[0]["InvUnit"] as string;
                list.Add(r);
            }
            foreach (JObject r in string.IsNullOrEmpty(gysJson) ? new JArray() : JArray.Parse(gysJson))
            {
                DataRow ven = "SELECT VenName FROM ICSVendor WHERE VenCode = @VenCode AND WorkPoint = @WorkPoint".GetDataRowBySql(P("@VenCode", (string)r["VenCode"] ?? "", "@WorkPoint", wp).ToArray());
                if (ven == null)
                    throw new Exception("供应商 " + r["VenCode"] + " 不存在！");
                r["VenName"] = ven[0] as string;
                list.Add(r);
            }
            return list;
        }

        private static void SaveLines(string bidCode, string wp, List<JObject> lines)
        {
            foreach (JObject r in lines)
            {
                decimal qty;
                object[] kv = { "@ID", string.IsNullOrEmpty((string)r["ID"]) ? Common.GuId() : (string)r["ID"], "@BidCode", bidCode, "@WorkPoint", wp,
                    "@InvCode", (string)r["InvCode"], "@InvName", (string)r["InvName"], "@InvStd", (string)r["InvStd"], "@InvUnit", (string)r["InvUnit"],
                    "@Quantity", decimal.TryParse((string)r["Quantity"], out qty) ? qty : (decimal?)null, "@Remark", (string)r["Remark"],
                    "@VenCode", (string)r["VenCode"], "@VenName", (string)r["VenName"] };
                if (r["VenCode"] == null)
                {
                    if (Exec("UPDATE ICSBidDocBD SET InvCode = @InvCode, InvName = @InvName, InvStd = @InvStd, InvUnit = @InvUnit, Quantity = @Quantity, Remark = @Remark WHERE ID = @ID", kv) == 0)
                        Exec(@"INSERT INTO ICSBidDocBD (ID, BidCode, InvCode, InvName, InvStd, InvUnit, Quantity, Remark, WorkPoint)
                            VALUES (@ID, @BidCode, @InvCode, @InvName, @InvStd, @InvUnit, @Quantity, @Remark, @WorkPoint)", kv);
                }
                else if (Exec("UPDATE ICSBidDocGYS SET VenCode = @VenCode, VenName = @VenName WHERE ID = @ID", kv) == 0)
                    Exec(@"INSERT INTO ICSBidDocGYS (ID, BidCode, VenCode, VenName, Status, TBCount, MTIME, WorkPoint)
                        VALUES (@ID, @BidCode, @VenCode, @VenName, N'未响应', 0, GETDATE(), @WorkPoint)", kv);
            }
        }

        public DataRow GetFormDetail(string ID, string WorkPoint)
        {
            DataRow row = ("SELECT " + HeadCols + " FROM ICSBidDoc a WHERE a.ID = @ID").GetDataRowBySql(new SqlParameter("@ID", ID ?? ""));
            if (row == null)
                throw new Exception("招标书不存在！");
            return row;
        }

        /// <summary>发布(新建)或更新(已发布)招标书: 开始新一轮报价; 没有物料行或供应商行时不发布</summary>
        public int UpDateByDocNo(string ID, string BidCode, string WorkPoint)
        {
            return Exec(@"UPDATE ICSBidDoc SET BidStatus = N'发布', ZTBCount = ZTBCount + 1, MTIME = GETDATE()
                WHERE ID = @ID AND BidStatus IN (N'新建', N'发布')
                AND EXISTS (SELECT 1 FROM ICSBidDocBD b WHERE b.BidCode = ICSBidDoc.BidCode AND b.WorkPoint = ICSBidDoc.WorkPoint)
                AND EXISTS (SELECT 1 FROM ICSBidDocGYS g WHERE g.BidCode = ICSBidDoc.BidCode AND g.WorkPoint = ICSBidDoc.WorkPoint)", "@ID", ID);
        }

        /// <summary>关闭招标: 每行物料由本轮已提交报价中单价最低的供应商中标</summary>
        public int CloseBidding(string ID, string BidCode, string WorkPoint)
        {
            int n = Exec("UPDATE ICSBidDoc SET BidStatus = N'关闭', MTIME = GETDATE() WHERE ID = @ID AND BidStatus = N'发布'", "@ID", ID);
            if (n > 0)
                Exec(@"UPDATE ICSBidDocBD SET
                    WinVenCode = (SELECT TOP 1 d.VenCode FROM ICSBidInfoDetail d INNER JOIN ICSBidDoc h ON h.BidCode = d.BidCode AND h.WorkPoint = d.WorkPoint
                        WHERE d.BDID = ICSBidDocBD.ID AND d.Status = N'提交' AND d.TBCount = h.ZTBCount ORDER BY d.Price, d.MTIME),
                    WinPrice = (SELECT MIN(d.Price) FROM ICSBidInfoDetail d INNER JOIN ICSBidDoc h ON h.BidCode = d.BidCode AND h.WorkPoint = d.WorkPoint
                        WHERE d.BDID = ICSBidDocBD.ID AND d.Status = N'提交' AND d.TBCount = h.ZTBCount)
                    WHERE BidCode = (SELECT BidCode FROM ICSBidDoc WHERE ID = @ID)", "@ID", ID);
            return n;
        }

        /// <summary>keyValue: 抬头 ID 的 JSON 数组; 只删自己新建且未发布的招标书</summary>
        public string DeleteBidDoc(string keyValue, string WorkPoint)
        {
            try
            {
                foreach (string id in JArray.Parse(keyValue))
                {
                    DataRow row = "SELECT BidCode, BidStatus, MUSER FROM ICSBidDoc WHERE ID = @ID".GetDataRowBySql(new SqlParameter("@ID", id));
                    if (row == null || (string)row["BidStatus"] != "新建" || (string)row["MUSER"] != OperatorProvider.Provider.GetCurrent().UserName)
                        return "只能删除自己新建的招标书";
                    foreach (string t in new[] { "ICSBidDocBD", "ICSBidDocGYS", "ICSBidDoc" })
                        Exec("DELETE FROM " + t + " WHERE BidCode = @BidCode AND WorkPoint = @WorkPoint", "@BidCode", row["BidCode"], "@WorkPoint", WorkPoint);
                }
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        public string DeleteSup(string keyValue, string WorkPoint)
        {
            return DeleteLines("ICSBidDocGYS", keyValue, "SELECT d.ID FROM ICSBidInfoDetail d INNER JOIN ICSBidDocGYS t ON t.BidCode = d.BidCode AND t.VenCode = d.VenCode AND t.WorkPoint = d.WorkPoint WHERE t.ID = @ID");
        }

        public string DeleteBD(string keyValue, string WorkPoint)
        {
            return DeleteLines("ICSBidDocBD", keyValue, "SELECT ID FROM ICSBidInfoDetail WHERE BDID = @ID");
        }

        /// <summary>keyValue: 行 ID 的 JSON 数组; 已有报价的行不能删除</summary>
        private static string DeleteLines(string table, string keyValue, string quoted)
        {
            try
            {
                foreach (string id in JArray.Parse(keyValue))
                {
                    if (Table(quoted, "@ID", id).Rows.Count > 0)
                        return "已有报价，不能删除";
                    Exec("DELETE FROM " + table + " WHERE ID = @ID", "@ID", id);
                }
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>招标文件: 名称和路径(";"分隔)追加到抬头</summary>
        public int UpLoadFile(string fileNames, string filePaths, string BidCode, string ID)
        {
            return Exec("UPDATE ICSBidDoc SET FileName = ISNULL(FileName, '') + @FileName, FilePath = ISNULL(FilePath, '') + @FilePath WHERE ID = @ID",
                "@FileName", fileNames, "@FilePath", filePaths, "@ID", ID);
        }

        /// <summary>Excel 第一张表: 首行为表头, 以下每行 物料编码, 数量[, 备注]; 有错时整表不导入. 返回 "" 表示成功</summary>
        public string SetData_PR(string excelPath, string ID, string BidCode, string WorkPoint)
        {
            var lines = new JArray();
            using (var fs = File.OpenRead(excelPath))
            {
                ISheet sheet = WorkbookFactory.Create(fs).GetSheetAt(0);
                for (int i = 1; i <= sheet.LastRowNum; i++)
                {
                    IRow row = sheet.GetRow(i);
                    string inv = row?.GetCell(0)?.ToString().Trim();
                    if (string.IsNullOrEmpty(inv)) continue;
                    decimal qty;
                    if (!decimal.TryParse(row.GetCell(1)?.ToString(), out qty) || qty <= 0)
                        return "第" + (i + 1) + "行数量不正确";
                    lines.Add(new JObject { { "InvCode", inv }, { "Quantity", qty }, { "Remark", row.GetCell(2)?.ToString() } });
                }
            }
            if (lines.Count == 0)
                return "Excel 中没有数据";
            if (Table("SELECT ID FROM ICSBidDoc WHERE ID = @ID AND BidCode = @BidCode AND BidStatus = N'新建'", "@ID", ID, "@BidCode", BidCode).Rows.Count == 0)
                return "只能导入到新建的招标书";
            try
            {
                SaveLines(BidCode, WorkPoint, Lines(lines.ToString(), null, WorkPoint));
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>新行的 ID</summary>
        public string InsertID(string ID, string WorkPoints)
        {
            return Common.GuId();
        }

        /// <summary>下一个招标单号: ZB + 日期 + 3 位流水</summary>
        public string GetBidCode(string WorkPoint, string Vendor) { return NextCode("ZB", WorkPoint); }

        /// <summary>下一个物料招标单号: WL + 日期 + 3 位流水</summary>
        public string GetBidItemCode(string WorkPoint, string Vendor) { return NextCode("WL", WorkPoint); }

        private static string NextCode(string prefix, string WorkPoint)
        {
            prefix += DateTime.Now.ToString("yyyyMMdd");
            object max = SqlHelper.GetDataRowBySql("SELECT MAX(BidCode) FROM ICSBidDoc WHERE BidCode LIKE @Prefix AND WorkPoint = @WorkPoint",
                P("@Prefix", prefix + "%", "@WorkPoint", string.IsNullOrEmpty(WorkPoint) ? Location : WorkPoint).ToArray())[0];
            int n = max is string m && m.Length >= prefix.Length + 3 ? int.Parse(m.Substring(prefix.Length, 3)) : 0;
            return prefix + (n + 1).ToString("000");
        }

        /// <summary>推送 OA 审批, 并邮件通知受邀供应商</summary>
        public string SubmitOARejict(string BidCode, string WorkPoint)
        {
            DataTable head = Table("SELECT BidCode, BidName, BidUser, BidStatus, CONVERT(VARCHAR(16), EndTime, 120) AS EndTime FROM ICSBidDoc WHERE BidCode = @BidCode AND WorkPoint = @WorkPoint",
                "@BidCode", BidCode, "@WorkPoint", WorkPoint);
            if (head.Rows.Count == 0)
                return "招标书不存在";
            DataTable lines = Table("SELECT InvCode, InvName, Quantity FROM ICSBidDocBD WHERE BidCode = @BidCode AND WorkPoint = @WorkPoint", "@BidCode", BidCode, "@WorkPoint", WorkPoint);
            DataTable vendors = Table(@"SELECT g.VenCode, g.VenName, v.cVenEmail AS EMail FROM ICSBidDocGYS g LEFT JOIN ICSVendor v ON v.VenCode = g.VenCode AND v.WorkPoint = g.WorkPoint
                WHERE g.BidCode = @BidCode AND g.WorkPoint = @WorkPoint", "@BidCode", BidCode, "@WorkPoint", WorkPoint);
            string error = BidOA.Push("BidDoc", BidCode, head.Rows[0]["BidName"] as string, new JObject { { "head", JArray.FromObject(head)[0] }, { "lines", JArray.FromObject(lines) }, { "vendors", JArray.FromObject(vendors) } });
            if (error != "")
                return error;
            foreach (DataRow v in vendors.Rows)
                BidOA.Mail(v["EMail"] as string, "招标通知 " + BidCode, "贵司受邀参加招标 " + BidCode + " " + head.Rows[0]["BidName"] + "，截止时间 " + head.Rows[0]["EndTime"] + "。");
            return "推送成功";
        }
    }
}
