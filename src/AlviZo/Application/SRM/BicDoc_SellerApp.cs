using AlviZo.Code;
using AlviZo.Data.Extensions;
using AlviZo.Domain._03_Entity.SRM;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using static AlviZo.Application.SRM.BicDoc_PublishApp;

namespace AlviZo.Application.SRM
{
    /// <summary>
    /// 供应商投标: 受邀供应商(当前用户的 VenCode)查看招标书、报价(ICSBidInfoDetail, 每轮每物料行一行)、提交、取消、拒绝投标.
    /// </summary>
    public class BicDoc_SellerApp
    {
        private static string Vendor { get { return OperatorProvider.Provider.GetCurrent().VenCode ?? ""; } }

        private const string MyBids = "SELECT " + HeadCols + @", g.ID AS GYSID, g.Status AS GYSStatus, g.TBCount FROM ICSBidDoc a
            INNER JOIN ICSBidDocGYS g ON g.BidCode = a.BidCode AND g.WorkPoint = a.WorkPoint AND g.VenCode = @VenCode
            WHERE a.BidStatus IN (N'发布', N'关闭')";

        /// <summary>本供应商本轮对各物料行的报价</summary>
        private const string MyLines = @"SELECT b.ID, b.BidCode, b.InvCode, b.InvName, b.InvStd, b.InvUnit, b.Quantity, b.Remark, h.ZTBCount AS TBCount, d.Price, d.Remark AS PriceRemark, d.Status
            FROM ICSBidDocBD b INNER JOIN ICSBidDoc h ON h.BidCode = b.BidCode AND h.WorkPoint = b.WorkPoint
            LEFT JOIN ICSBidInfoDetail d ON d.BDID = b.ID AND d.VenCode = @VenCode AND d.TBCount = h.ZTBCount
            WHERE b.BidCode = @BidCode AND b.WorkPoint = @WorkPoint";

        public DataTable GetGridJson(string queryJson, ref Pagination p)
        {
            var ps = P("@VenCode", Vendor);
            return Paging.GetPage(MyBids + HeadWhere(Query(queryJson), ps), "MTIME DESC", ps, ref p);
        }

        public DataTable GetSubGridJson(string STNO, ref Pagination p, string WorkPoint)
        {
            return Paging.GetPage("SELECT " + BDCols + " FROM ICSBidDocBD WHERE BidCode = @BidCode AND WorkPoint = @WorkPoint", "InvCode", P("@BidCode", STNO, "@WorkPoint", WorkPoint), ref p);
        }

        public DataTable SearchBidDocBDInfoByBidCodeSeller(string BidCode, string WorkPoint, ref Pagination p)
        {
            return Paging.GetPage(MyLines, "InvCode", P("@BidCode", BidCode, "@WorkPoint", WorkPoint, "@VenCode", Vendor), ref p);
        }

        /// <summary>本轮可投标时返回招标书抬头, 否则抛出原因</summary>
        private static DataRow Open(string BidCode, string WorkPoint)
        {
            DataRow h = "SELECT ID, ZTBCount, BidUser, BidName FROM ICSBidDoc WHERE BidCode = @BidCode AND WorkPoint = @WorkPoint AND BidStatus = N'发布' AND (EndTime IS NULL OR EndTime >= GETDATE())"
                .GetDataRowBySql(P("@BidCode", BidCode ?? "", "@WorkPoint", WorkPoint ?? Location).ToArray());
            if (h == null)
                throw new Exception("招标未发布或已截止，不能投标");
            if (Table("SELECT ID FROM ICSBidDocGYS WHERE BidCode = @BidCode AND WorkPoint = @WorkPoint AND VenCode = @VenCode", "@BidCode", BidCode, "@WorkPoint", WorkPoint ?? Location, "@VenCode", Vendor).Rows.Count == 0)
                throw new Exception("未被邀请参加此招标");
            return h;
        }

        /// <summary>保存本轮一行物料的报价</summary>
        public void SaveForm(ICSBidInfoDetail main)
        {
            string wp = main.WorkPoint ?? Location;
            DataRow h = Open(main.BidCode, wp);
            if (!(main.Price > 0))
                throw new Exception("单价必须大于0");
            if (Table("SELECT ID FROM ICSBidDocBD WHERE ID = @BDID AND BidCode = @BidCode", "@BDID", main.BDID ?? "", "@BidCode", main.BidCode).Rows.Count == 0)
                throw new Exception("物料行不存在");
            object[] kv = { "@ID", Common.GuId(), "@BidCode", main.BidCode, "@BDID", main.BDID, "@VenCode", Vendor, "@TBCount", h["ZTBCount"], "@Price", main.Price,
                "@Remark", main.Remark, "@MUSER", OperatorProvider.Provider.GetCurrent().UserName, "@WorkPoint", wp };
            if (Table("SELECT ID FROM ICSBidInfoDetail WHERE BDID = @BDID AND VenCode = @VenCode AND TBCount = @TBCount AND Status = N'提交'", kv).Rows.Count > 0)
                throw new Exception("已提交，请先取消提交");
            if (Exec("UPDATE ICSBidInfoDetail SET Price = @Price, Remark = @Remark, MUSER = @MUSER, MTIME = GETDATE() WHERE BDID = @BDID AND VenCode = @VenCode AND TBCount = @TBCount", kv) == 0)
                Exec(@"INSERT INTO ICSBidInfoDetail (ID, InfoID, BidCode, BDID, VenCode, InvCode, TBCount, Price, Remark, Status, MUSER, MTIME, WorkPoint)
                    VALUES (@ID, @ID, @BidCode, @BDID, @VenCode, (SELECT InvCode FROM ICSBidDocBD WHERE ID = @BDID), @TBCount, @Price, @Remark, N'保存', @MUSER, GETDATE(), @WorkPoint)", kv);
        }

        /// <summary>提交本轮报价(每行物料都要有报价), 投标次数为已提交的轮数; keyValue、TBCount 不用, 轮次取招标书当前轮</summary>
        public void SaveFormTiJiao(string keyValue, string BidCode, string TBCount, string WorkPoint)
        {
            DataRow h = Open(BidCode, WorkPoint);
            object[] kv = { "@BidCode", BidCode, "@WorkPoint", WorkPoint ?? Location, "@VenCode", Vendor, "@TBCount", h["ZTBCount"] };
            if (Table(MyLines + " AND d.Price IS NULL", kv).Rows.Count > 0)
                throw new Exception("请先保存每行物料的报价");
            Exec("UPDATE ICSBidInfoDetail SET Status = N'提交', MTIME = GETDATE() WHERE BidCode = @BidCode AND WorkPoint = @WorkPoint AND VenCode = @VenCode AND TBCount = @TBCount", kv);
            Exec(@"UPDATE ICSBidDocGYS SET Status = N'已投标', MTIME = GETDATE(),
                TBCount = (SELECT COUNT(DISTINCT d.TBCount) FROM ICSBidInfoDetail d WHERE d.BidCode = @BidCode AND d.WorkPoint = @WorkPoint AND d.VenCode = @VenCode AND d.Status = N'提交')
                WHERE BidCode = @BidCode AND WorkPoint = @WorkPoint AND VenCode = @VenCode", kv);
        }

        /// <summary>取消本轮提交; keyValue 不用</summary>
        public void SaveFormQTiJiao(string keyValue, string BidCode)
        {
            SaveFormQuX(BidCode, Location);
        }

        /// <summary>应答文件: 名称和路径(";"分隔)追加到本供应商的受邀行</summary>
        public int UpLoadFile(string fileNames, string filePaths, string BidCode)
        {
            return Exec("UPDATE ICSBidDocGYS SET FileName = ISNULL(FileName, '') + @FileName, FilePath = ISNULL(FilePath, '') + @FilePath WHERE BidCode = @BidCode AND VenCode = @VenCode",
                "@FileName", fileNames, "@FilePath", filePaths, "@BidCode", BidCode ?? "", "@VenCode", Vendor);
        }

        /// <summary>供应商响应态度: 各受邀供应商的状态, Status 为空时全部</summary>
        public DataTable GetICSBidDocInfoSum(string BidCode, string WorkPoint, string Status)
        {
            return Table("SELECT VenCode, VenName, Status, TBCount, MTIME FROM ICSBidDocGYS WHERE BidCode = @BidCode AND WorkPoint = @WorkPoint AND (@Status = '' OR Status = @Status) ORDER BY VenCode",
                "@BidCode", BidCode, "@WorkPoint", WorkPoint, "@Status", Status ?? "");
        }

        /// <summary>采购方的招标文件</summary>
        public DataTable GetCGFile(string BidCode, string WorkPoint)
        {
            return Table("SELECT BidCode, FileName FROM ICSBidDoc WHERE BidCode = @BidCode AND WorkPoint = @WorkPoint", "@BidCode", BidCode, "@WorkPoint", WorkPoint);
        }

        /// <summary>本供应商的应答文件</summary>
        public DataTable GetVenDorFile(string BidCode, string WorkPoint)
        {
            return Table("SELECT VenCode, VenName, FileName FROM ICSBidDocGYS WHERE BidCode = @BidCode AND WorkPoint = @WorkPoint AND VenCode = @VenCode", "@BidCode", BidCode, "@WorkPoint", WorkPoint, "@VenCode", Vendor);
        }

        /// <summary>各供应商已上传的投标文件</summary>
        public DataTable GetVenDorFileTB(string BidCode, string WorkPoint)
        {
            return Table("SELECT VenCode, VenName, FileName FROM ICSBidDocGYS WHERE BidCode = @BidCode AND WorkPoint = @WorkPoint AND FileName IS NOT NULL ORDER BY VenCode", "@BidCode", BidCode, "@WorkPoint", WorkPoint);
        }

        /// <summary>拒绝投标: 推送 OA, 邮件通知采购员</summary>
        public string SellerSubmitOARejict(string BidCode, string WorkPoint)
        {
            DataRow h = Open(BidCode, WorkPoint);
            var op = OperatorProvider.Provider.GetCurrent();
            string error = BidOA.Push("BidReject", BidCode, h["BidName"] as string, new JObject { { "BidCode", BidCode }, { "VenCode", op.VenCode }, { "UserName", op.UserName } });
            if (error != "")
                return error;
            Exec("UPDATE ICSBidDocGYS SET Status = N'拒绝投标', MTIME = GETDATE() WHERE BidCode = @BidCode AND WorkPoint = @WorkPoint AND VenCode = @VenCode", "@BidCode", BidCode, "@WorkPoint", WorkPoint, "@VenCode", Vendor);
            DataRow buyer = "SELECT F_Email FROM sys_SRM_User WHERE F_Account = @Account".GetDataRowBySql(P("@Account", h["BidUser"] as string ?? "").ToArray());
            BidOA.Mail(buyer?[0] as string, "拒绝投标 " + BidCode, "供应商 " + op.VenCode + " 拒绝参加招标 " + BidCode + " " + h["BidName"] + "。");
            return "推送成功";
        }

        // ---- /SRM/BicDoc_Bid ----

        public DataTable GetGridJsonBid(string queryJson, out Pagination p)
        {
            var ps = P("@VenCode", Vendor);
            return Page(MyBids + HeadWhere(Query(queryJson), ps), "MTIME DESC", ps, out p);
        }

        public DataTable GetSubGridJsonBid(string STNO, out Pagination p, string WorkPoint)
        {
            return new BicDoc_PublishApp().GetSubGridJsonBid(STNO, out p, WorkPoint);
        }

        public DataTable SearchBidDocBDInfoByBidCode(string BidCode, out Pagination p)
        {
            return Page(MyLines, "InvCode", P("@BidCode", BidCode, "@WorkPoint", Location, "@VenCode", Vendor), out p);
        }

        /// <summary>受邀供应商; 供应商用户只看自己一行</summary>
        public DataTable SearchBidDocGYSInfoByBidCode(string BidCode, out Pagination p)
        {
            return Page("SELECT ID, BidCode, VenCode, VenName, Status, TBCount, FileName FROM ICSBidDocGYS WHERE BidCode = @BidCode AND WorkPoint = @WorkPoint AND (@VenCode = '' OR VenCode = @VenCode)",
                "VenCode", P("@BidCode", BidCode, "@WorkPoint", Location, "@VenCode", Vendor), out p);
        }

        /// <summary>本供应商对一行物料各轮的报价</summary>
        public DataTable GetBidInfoByBidCodeAndBDID(string BidCode, string ID, string WorkPoint)
        {
            return Table("SELECT ID, BDID, TBCount, Price, Remark, Status, MTIME FROM ICSBidInfoDetail WHERE BidCode = @BidCode AND BDID = @BDID AND WorkPoint = @WorkPoint AND VenCode = @VenCode ORDER BY TBCount",
                "@BidCode", BidCode, "@BDID", ID, "@WorkPoint", WorkPoint, "@VenCode", Vendor);
        }

        public DataTable SearchBidDocBDInfoByBidCodeAndID(string BidCode, string ID, string WorkPoint)
        {
            return Table(MyLines + " AND b.ID = @ID", "@BidCode", BidCode, "@WorkPoint", WorkPoint, "@VenCode", Vendor, "@ID", ID);
        }

        public void SaveFormZB(ICSBidInfoDetail main) { SaveForm(main); }

        /// <summary>保存这一行(有 BDID 时)后提交本轮报价</summary>
        public void SaveFormTiJiaoZB(string BidCode, ICSBidInfoDetail main)
        {
            if (!string.IsNullOrEmpty(main.BDID))
                SaveForm(main);
            SaveFormTiJiao("", BidCode, "", main.WorkPoint ?? Location);
        }

        /// <summary>取消本轮提交</summary>
        public void SaveFormQuX(string BidCode, string WorkPoint)
        {
            DataRow h = Open(BidCode, WorkPoint);
            object[] kv = { "@BidCode", BidCode, "@WorkPoint", WorkPoint, "@VenCode", Vendor, "@TBCount", h["ZTBCount"] };
            if (Exec("UPDATE ICSBidInfoDetail SET Status = N'保存' WHERE BidCode = @BidCode AND WorkPoint = @WorkPoint AND VenCode = @VenCode AND TBCount = @TBCount AND Status = N'提交'", kv) == 0)
                throw new Exception("本轮没有已提交的报价");
            Exec("UPDATE ICSBidDocGYS SET Status = N'未响应', TBCount = TBCount - 1, MTIME = GETDATE() WHERE BidCode = @BidCode AND WorkPoint = @WorkPoint AND VenCode = @VenCode", kv);
        }

        /// <summary>汇总表的供应商列</summary>
        public object SelectColumnName(string BidCode)
        {
            return Table("SELECT VenCode, VenName FROM ICSBidDocGYS WHERE BidCode = @BidCode AND WorkPoint = @WorkPoint ORDER BY VenCode", "@BidCode", BidCode, "@WorkPoint", Location);
        }

        /// <summary>投标信息汇总明细: 已提交的全部报价</summary>
        public DataTable GetListGridJsonTOZ(string BidCode, out Pagination p)
        {
            return Page(@"SELECT d.ID, d.BidCode, b.InvCode, b.InvName, b.Quantity, d.VenCode, g.VenName, d.TBCount, d.Price, d.Remark, d.MTIME
                FROM ICSBidInfoDetail d INNER JOIN ICSBidDocBD b ON b.ID = d.BDID
                LEFT JOIN ICSBidDocGYS g ON g.BidCode = d.BidCode AND g.WorkPoint = d.WorkPoint AND g.VenCode = d.VenCode
                WHERE d.BidCode = @BidCode AND d.WorkPoint = @WorkPoint AND d.Status = N'提交'", "InvCode", P("@BidCode", BidCode, "@WorkPoint", Location), out p);
        }

        /// <summary>投标信息汇总: 每行物料一行, 每个供应商一列(最近一轮已提交的单价)</summary>
        public DataTable GetListGridJsonTOZSUM(string BidCode, out Pagination p)
        {
            var ps = P("@BidCode", BidCode, "@WorkPoint", Location);
            DataTable dt = Page("SELECT ID, InvCode, InvName, Quantity FROM ICSBidDocBD WHERE BidCode = @BidCode AND WorkPoint = @WorkPoint", "InvCode", ps, out p);
            foreach (DataRow v in ((DataTable)SelectColumnName(BidCode)).Rows)
                dt.Columns.Add((string)v["VenCode"], typeof(decimal));
            DataTable prices = Table(@"SELECT d.BDID, d.VenCode, d.Price FROM ICSBidInfoDetail d WHERE d.BidCode = @BidCode AND d.WorkPoint = @WorkPoint AND d.Status = N'提交'
                ORDER BY d.TBCount", "@BidCode", BidCode, "@WorkPoint", Location);
            foreach (DataRow row in dt.Rows)
                foreach (DataRow d in prices.Select("BDID = '" + ((string)row["ID"]).Replace("'", "''") + "'"))
                    if (dt.Columns.Contains((string)d["VenCode"]))
                        row[(string)d["VenCode"]] = d["Price"];
            return dt;
        }

        /// <summary>招标书的采购员(转入人)与建单人(提交人)</summary>
        public object GetECNSubmitPerson(string BidCode)
        {
            return Table("SELECT BidCode, BidUser, MUSER FROM ICSBidDoc WHERE BidCode = @BidCode AND WorkPoint = @WorkPoint", "@BidCode", BidCode, "@WorkPoint", Location);
        }
    }
}
