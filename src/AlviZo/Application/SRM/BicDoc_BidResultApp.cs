using AlviZo.Code;
using System;
using System.Data;
using static AlviZo.Application.SRM.BicDoc_PublishApp;

namespace AlviZo.Application.SRM
{
    /// <summary>
    /// 招标结果(关闭后各物料行的中标供应商)、投标过程(各轮报价)与报表导出.
    /// </summary>
    public class BicDoc_BidResultApp
    {
        private const string Quotes = @"SELECT d.ID, d.BidCode, d.BDID, b.InvCode, b.InvName, b.Quantity, d.VenCode, g.VenName, d.TBCount, d.Price, d.Status, d.Remark, d.MTIME
            FROM ICSBidInfoDetail d INNER JOIN ICSBidDocBD b ON b.ID = d.BDID
            LEFT JOIN ICSBidDocGYS g ON g.BidCode = d.BidCode AND g.WorkPoint = d.WorkPoint AND g.VenCode = d.VenCode
            WHERE d.BidCode = @BidCode AND d.WorkPoint = @WorkPoint AND d.Status = N'提交'";

        /// <summary>已关闭(有结果)的招标书</summary>
        public DataTable GetGrid(string queryJson, out Pagination p)
        {
            var ps = P("@WorkPoint", Location);
            return Page("SELECT " + HeadCols + " FROM ICSBidDoc a WHERE a.WorkPoint = @WorkPoint AND a.BidStatus = N'关闭'" + HeadWhere(Query(queryJson), ps), "MTIME DESC", ps, out p);
        }

        /// <summary>各物料行的中标结果</summary>
        public DataTable GetSubGridJsonResult(string BidCode, string WorkPoint, out Pagination p)
        {
            return Page(@"SELECT b.ID, b.InvCode, b.InvName, b.InvStd, b.Quantity, b.WinVenCode, g.VenName AS WinVenName, b.WinPrice, b.Quantity * b.WinPrice AS Amount
                FROM ICSBidDocBD b LEFT JOIN ICSBidDocGYS g ON g.BidCode = b.BidCode AND g.WorkPoint = b.WorkPoint AND g.VenCode = b.WinVenCode
                WHERE b.BidCode = @BidCode AND b.WorkPoint = @WorkPoint", "InvCode", P("@BidCode", BidCode, "@WorkPoint", WorkPoint), out p);
        }

        /// <summary>受邀供应商及其响应</summary>
        public DataTable GetSubGridJson(string BidCode, out Pagination p)
        {
            return Page("SELECT VenCode, VenName, Status, TBCount, FileName FROM ICSBidDocGYS WHERE BidCode = @BidCode AND WorkPoint = @WorkPoint",
                "VenCode", P("@BidCode", BidCode, "@WorkPoint", Location), out p);
        }

        public DataTable GetICSBidDocInfo(string BidCode, string WorkPoint)
        {
            return Table("SELECT " + HeadCols + " FROM ICSBidDoc a WHERE a.BidCode = @BidCode AND a.WorkPoint = @WorkPoint", "@BidCode", BidCode, "@WorkPoint", WorkPoint);
        }

        /// <summary>按物料: 中标供应商、单价与金额</summary>
        public DataTable BidResultINVENTORY(string BidCode, string WorkPoint, out Pagination p)
        {
            return Page(@"SELECT InvCode, InvName, SUM(Quantity) AS Quantity, MIN(WinPrice) AS WinPrice, SUM(Quantity * WinPrice) AS Amount, COUNT(WinVenCode) AS WinCount
                FROM ICSBidDocBD WHERE BidCode = @BidCode AND WorkPoint = @WorkPoint GROUP BY InvCode, InvName", "InvCode", P("@BidCode", BidCode, "@WorkPoint", WorkPoint), out p);
        }

        /// <summary>按供应商: 中标行数与金额</summary>
        public DataTable BidResultVendor(string BidCode, string WorkPoint, out Pagination p)
        {
            return Page(@"SELECT g.VenCode, g.VenName, g.Status, COUNT(b.ID) AS WinCount, ISNULL(SUM(b.Quantity * b.WinPrice), 0) AS Amount
                FROM ICSBidDocGYS g LEFT JOIN ICSBidDocBD b ON b.BidCode = g.BidCode AND b.WorkPoint = g.WorkPoint AND b.WinVenCode = g.VenCode
                WHERE g.BidCode = @BidCode AND g.WorkPoint = @WorkPoint GROUP BY g.VenCode, g.VenName, g.Status", "VenCode", P("@BidCode", BidCode, "@WorkPoint", WorkPoint), out p);
        }

        /// <summary>已发布或关闭的招标书(有报价轮次)</summary>
        public DataTable GetGridCourse(string queryJson, out Pagination p)
        {
            var ps = P("@WorkPoint", Location);
            return Page("SELECT " + HeadCols + " FROM ICSBidDoc a WHERE a.WorkPoint = @WorkPoint AND a.ZTBCount > 0" + HeadWhere(Query(queryJson), ps), "MTIME DESC", ps, out p);
        }

        /// <summary>各轮报价概况: 轮次、报价供应商数、最低与最高单价</summary>
        public DataTable GetSubGridJsonCourse(string BidCode, string WorkPoint, out Pagination p)
        {
            return Page("SELECT TBCount, COUNT(DISTINCT VenCode) AS VenCount, COUNT(*) AS QuoteCount, MIN(Price) AS MinPrice, MAX(Price) AS MaxPrice FROM ICSBidInfoDetail WHERE BidCode = @BidCode AND WorkPoint = @WorkPoint AND Status = N'提交' GROUP BY TBCount",
                "TBCount", P("@BidCode", BidCode, "@WorkPoint", WorkPoint), out p);
        }

        /// <summary>一行物料(ID)的信息</summary>
        public DataTable GetBidCourseInfo(string BidCode, string WorkPoint, string ID)
        {
            return Table("SELECT " + BDCols + " FROM ICSBidDocBD WHERE BidCode = @BidCode AND WorkPoint = @WorkPoint AND ID = @ID", "@BidCode", BidCode, "@WorkPoint", WorkPoint, "@ID", ID);
        }

        /// <summary>一行物料(ID)各供应商各轮的报价</summary>
        public DataTable GetSubGridJsonCourseInfo(string BidCode, string WorkPoint, string ID, out Pagination p)
        {
            return Page(Quotes + " AND d.BDID = @ID", "TBCount", P("@BidCode", BidCode, "@WorkPoint", WorkPoint, "@ID", ID), out p);
        }

        /// <summary>报价 InfoID 的供应商对物料行 BDID 的历次报价</summary>
        public DataTable BidCourseHistoryInfo(string BidCode, string WorkPoint, string InfoID, string BDID, out Pagination p)
        {
            return Page(Quotes + " AND d.BDID = @BDID AND d.VenCode = (SELECT VenCode FROM ICSBidInfoDetail WHERE ID = @InfoID)", "TBCount",
                P("@BidCode", BidCode, "@WorkPoint", WorkPoint, "@BDID", BDID, "@InfoID", InfoID), out p);
        }

        /// <summary>招标书的物料(图表的选项); ID 不用</summary>
        public DataTable BidCourseHistoryInfoInvCode(string BidCode, string WorkPoint, string ID)
        {
            return Table("SELECT DISTINCT InvCode, InvName FROM ICSBidDocBD WHERE BidCode = @BidCode AND WorkPoint = @WorkPoint ORDER BY InvCode", "@BidCode", BidCode, "@WorkPoint", WorkPoint);
        }

        /// <summary>图表数据: 物料 InvCode 各供应商各轮的单价; ID 不用</summary>
        public DataTable BidCourseHistoryInfoCahrs(string BidCode, string WorkPoint, string ID, string InvCode)
        {
            return Table("SELECT VenCode, TBCount, Price FROM (" + Quotes + " AND b.InvCode = @InvCode) t ORDER BY VenCode, TBCount",
                "@BidCode", BidCode, "@WorkPoint", WorkPoint, "@InvCode", InvCode);
        }

        /// <summary>报表: 开始日期在 BeginDate..EndDate 的招标书(BidCode 为空时全部)各物料行; selShow 为 "1" 时只列已中标的行</summary>
        public DataTable ExportAll(string BidCode, string BeginDate, string EndDate, string selShow)
        {
            DateTime begin, end;
            return Table(@"SELECT h.BidCode AS 招标单号, h.BidName AS 招标名称, h.BidStatus AS 状态, b.InvCode AS 物料编码, b.InvName AS 物料名称, b.Quantity AS 数量,
                b.WinVenCode AS 中标供应商, b.WinPrice AS 中标单价, b.Quantity * b.WinPrice AS 金额
                FROM ICSBidDoc h INNER JOIN ICSBidDocBD b ON b.BidCode = h.BidCode AND b.WorkPoint = h.WorkPoint
                WHERE h.WorkPoint = @WorkPoint AND (@BidCode = '' OR h.BidCode = @BidCode)
                AND (@Begin IS NULL OR h.StarTime >= @Begin) AND (@End IS NULL OR h.StarTime < @End) AND (@Won = 0 OR b.WinVenCode IS NOT NULL)
                ORDER BY h.BidCode, b.InvCode",
                "@WorkPoint", Location, "@BidCode", BidCode ?? "", "@Begin", DateTime.TryParse(BeginDate, out begin) ? begin : (DateTime?)null,
                "@End", DateTime.TryParse(EndDate, out end) ? end.AddDays(1) : (DateTime?)null, "@Won", selShow == "1" ? 1 : 0);
        }
    }
}
