using AlviZo.Code;
using AlviZo.Data.Extensions;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace AlviZo.Application.SRM
{
    /// <summary>
    /// 采购分析报表(当前工作点): 图表方法返回 name 列与一个或多个数值列, 列表方法(...ByLB)返回分页明细.
    /// 来源: 采购订单 ICSPurchaseOrder(到货数量取 U8 入库行, 开票数量取发票行), 报价 ICSSORQUOTATION, 投标 ICSBidInfoDetail, 考核结果 ICSPERFCHECKRESULT.
    /// 图表条件: VenName/InvName 模糊, BegionDate~EndDate(单据日期), DETP 部门, selectedValue 分组(VenCode/InvCode/PersonCode/DepCode/Month).
    /// </summary>
    public class EcharsPerFormApp
    {
        private class Src { public string From, Date, Dep; public bool Inv; }

        private static string Join(string table, bool inv)
        {
            return " FROM " + table + " a LEFT JOIN ICSVendor v ON a.VenCode=v.VenCode AND a.WorkPoint=v.WorkPoint"
                + (inv ? " LEFT JOIN ICSInventory i ON a.InvCode=i.InvCode AND a.WorkPoint=i.WorkPoint" : "") + " WHERE a.WorkPoint=@WorkPoint";
        }

        // 首次采购单价; 降本 = (首次单价 - 单价) * 数量
        private const string WithFirstPrice = "(SELECT a.*, (SELECT TOP 1 b.UnitPrice FROM ICSPurchaseOrder b WHERE b.InvCode=a.InvCode AND b.WorkPoint=a.WorkPoint ORDER BY b.CreateDateTime) AS FirstPrice FROM ICSPurchaseOrder a)";
        // 订单行的到货数量(U8 采购入库行 rdrecords01, iPOsID = PODetailID)与开票数量(发票行 ICSInvoiceDetail)
        private static string WithInQuantity
        {
            get
            {
                return "(SELECT a.*, (SELECT SUM(rd.iQuantity) FROM " + SqlHelper.GetItemsDetails("ERP001", WP) + @".dbo.rdrecords01 rd WHERE rd.iPOsID = a.PODetailID) AS InQuantity,
                    (SELECT SUM(d.Quantity) FROM ICSInvoiceDetail d WHERE d.POCode = a.POCode AND d.PORow = a.Sequence AND d.WorkPoint = a.WorkPoint) AS InvoiceQuantity FROM ICSPurchaseOrder a)";
            }
        }
        private static Src PO { get { return new Src { From = Join(WithInQuantity, true), Date = "a.CreateDateTime", Dep = "a.DepCode", Inv = true }; } }
        private static readonly Src JB = new Src { From = Join(WithFirstPrice, true), Date = "a.CreateDateTime", Dep = "a.DepCode", Inv = true };
        // 报价(询报价模块的 ICSSORQuotation), 列名对齐为 VenCode/InvCode/UnitPrice/CreateDateTime
        private const string Quotations = "(SELECT QUOTATIONCODE, VENDORCODE AS VenCode, ITEMCODE AS InvCode, PRICE AS UnitPrice, MTIME AS CreateDateTime, WorkPoint FROM ICSSORQuotation)";
        private static readonly Src QT = new Src { From = Join(Quotations, true), Date = "a.CreateDateTime", Inv = true };
        private static readonly Src BID = new Src { From = Join("ICSBidInfoDetail", true), Date = "a.MTIME", Inv = true };
        private static readonly Src RES = new Src { From = Join("ICSPERFCHECKRESULT", false), Date = "a.MTIME" };

        private const string Amount = "a.Quantity*a.UnitPrice";
        private const string Arrived = " AND a.ArriveDate IS NOT NULL";
        private const string OnTime = "CASE WHEN a.ArriveDate<=a.PlanArriveDate THEN 1 ELSE 0 END";
        private const string Line = "a.POCode, a.Sequence, a.VenCode, v.VenName, a.InvCode, i.InvName, a.Quantity, a.UnitPrice, a.CreateDateTime, a.CreatePerson, a.DepCode";

        private static string WP { get { return OperatorProvider.Provider.GetCurrent().Location.TrimEnd(','); } }
        private static SqlParameter P(string name, object value) { return new SqlParameter(name, value ?? DBNull.Value); }

        private static string Where(Src src, List<SqlParameter> ps, string VenName, string InvName, string BegionDate, string EndDate, string DETP)
        {
            ps.Add(P("@WorkPoint", WP));
            string w = "";
            if (!string.IsNullOrEmpty(VenName)) { w += " AND (a.VenCode LIKE @VenName OR v.VenName LIKE @VenName)"; ps.Add(P("@VenName", "%" + VenName + "%")); }
            if (!string.IsNullOrEmpty(InvName) && src.Inv) { w += " AND (a.InvCode LIKE @InvName OR i.InvName LIKE @InvName)"; ps.Add(P("@InvName", "%" + InvName + "%")); }
            if (!string.IsNullOrEmpty(BegionDate)) { w += " AND " + src.Date + " >= @Beg"; ps.Add(P("@Beg", DateTime.Parse(BegionDate))); }
            if (!string.IsNullOrEmpty(EndDate)) { w += " AND " + src.Date + " < @End"; ps.Add(P("@End", DateTime.Parse(EndDate).AddDays(1))); }
            if (!string.IsNullOrEmpty(DETP) && src.Dep != null) { w += " AND " + src.Dep + " = @DETP"; ps.Add(P("@DETP", DETP)); }
            return w;
        }

        private static DataTable Chart(Src src, string measures, string group, string extra, string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue)
        {
            switch (selectedValue)
            {
                case "VenCode": group = "ISNULL(v.VenName, a.VenCode)"; break;
                case "InvCode": group = "ISNULL(i.InvName, a.InvCode)"; break;
                case "PersonCode": group = "a.CreatePerson"; break;
                case "DepCode": group = "a.DepCode"; break;
                case "Month": group = "CONVERT(varchar(7), " + src.Date + ", 120)"; break;
            }
            var ps = new List<SqlParameter>();
            string sql = "SELECT " + group + " AS name, " + measures + src.From + Where(src, ps, VenName, InvName, BegionDate, EndDate, DETP) + extra + " GROUP BY " + group + " ORDER BY 1";
            return SqlHelper.GetDataTableBySql(sql, ps.ToArray());
        }

        private static DataTable List(Src src, string columns, string extra, string order, string queryJson, ref Pagination pagination)
        {
            JObject q = string.IsNullOrEmpty(queryJson) ? new JObject() : JObject.Parse(queryJson);
            var ps = new List<SqlParameter>();
            string w = Where(src, ps, (string)q["VenName"], (string)q["InvName"], (string)q["BegionDate"], (string)q["EndDate"], (string)q["DETP"]);
            return Paging.GetPage("SELECT " + columns + src.From + w + extra, order, ps, ref pagination);
        }

        private const string Vendor = "ISNULL(v.VenName, a.VenCode)";
        private const string Item = "ISNULL(i.InvName, a.InvCode)";
        private const string Month = "CONVERT(varchar(7), a.CreateDateTime, 120)";

        #region 图表
        public DataTable GetPoQuantity(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            return Chart(PO, "COUNT(DISTINCT a.POCode) AS POCount, SUM(a.Quantity) AS Quantity", Vendor, "", VenName, InvName, BegionDate, EndDate, DETP, selectedValue);
        }

        public DataTable GetPoSearcs(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            return Chart(PO, "SUM(" + Amount + ") AS Amount", Month, "", VenName, InvName, BegionDate, EndDate, DETP, selectedValue);
        }

        /// <summary>计划执行: 订单数量与到货数量</summary>
        public DataTable GetJHImplementSearcs(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            return Chart(PO, "SUM(a.Quantity) AS Quantity, SUM(ISNULL(a.InQuantity,0)) AS InQuantity", Vendor, "", VenName, InvName, BegionDate, EndDate, DETP, selectedValue);
        }

        public DataTable GetPorSearcs(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            return Chart(PO, "SUM(ISNULL(a.InQuantity,0)) AS InQuantity", Vendor, "", VenName, InvName, BegionDate, EndDate, DETP, selectedValue);
        }

        public DataTable GetInvoicePriceSearcs(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            return Chart(PO, "SUM(ISNULL(a.InvoiceQuantity,0)*a.UnitPrice) AS InvoiceAmount", Vendor, "", VenName, InvName, BegionDate, EndDate, DETP, selectedValue);
        }

        public DataTable GetPoPriceSumSearcs(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            return Chart(PO, "SUM(" + Amount + ") AS Amount", Item, "", VenName, InvName, BegionDate, EndDate, DETP, selectedValue);
        }

        /// <summary>考核评定为 OK/NG 的厂商数</summary>
        public DataTable GetVendorQualifiedQuantitySearcs(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            return Chart(RES, "COUNT(DISTINCT CASE WHEN a.RESULT='OK' THEN a.VenCode END) AS OK, COUNT(DISTINCT CASE WHEN a.RESULT='NG' THEN a.VenCode END) AS NG",
                "a.CHECKPERIOD", " AND a.RESULT IS NOT NULL", VenName, InvName, BegionDate, EndDate, DETP, selectedValue);
        }

        /// <summary>到货(送货)行数与数量</summary>
        public DataTable GetDeliveryNoticeSearcs(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            return Chart(PO, "COUNT(*) AS Lines, SUM(a.InQuantity) AS InQuantity", Month, Arrived, VenName, InvName, BegionDate, EndDate, DETP, selectedValue);
        }

        /// <summary>准时与延迟到货行数</summary>
        public DataTable GetDeliveryNoticeType2Searcs(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            return Chart(PO, "SUM(" + OnTime + ") AS OnTime, SUM(1-" + OnTime + ") AS Late", Vendor, Arrived, VenName, InvName, BegionDate, EndDate, DETP, selectedValue);
        }

        /// <summary>交期达成率 %</summary>
        public DataTable GetDeliveryNoticeType2JQSearcs(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            return Chart(PO, "CAST(100.0*SUM(" + OnTime + ")/COUNT(*) AS DECIMAL(18,2)) AS OnTimeRate", Vendor, Arrived, VenName, InvName, BegionDate, EndDate, DETP, selectedValue);
        }

        public DataTable GetVendorSORQUOTATIONSearcs(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            return Chart(QT, "COUNT(DISTINCT a.QUOTATIONCODE) AS Quotations", Vendor, "", VenName, InvName, BegionDate, EndDate, DETP, selectedValue);
        }

        /// <summary>降本金额; 按物料/采购员/厂商/月份(selectedValue)</summary>
        public DataTable GetPoJBPriceSearcs(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            return Chart(JB, "SUM((a.FirstPrice-a.UnitPrice)*a.Quantity) AS CostDown", Month, "", VenName, InvName, BegionDate, EndDate, DETP, selectedValue);
        }

        /// <summary>投标次数</summary>
        public DataTable GetBidChartsTBSearcs(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            return Chart(BID, "COUNT(*) AS Bids", Vendor, "", VenName, InvName, BegionDate, EndDate, DETP, selectedValue);
        }

        /// <summary>招标降本: 每次招标最高与最低报价之差</summary>
        public DataTable GetBidChartsJBSearcs(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            return Chart(BID, "MAX(a.Price)-MIN(a.Price) AS Saving", "a.BidCode", "", VenName, InvName, BegionDate, EndDate, DETP, selectedValue);
        }

        /// <summary>采购周期: 下单到到货的平均天数</summary>
        public DataTable GetProcurementcycle(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            return Chart(PO, "AVG(CAST(DATEDIFF(day, a.CreateDateTime, a.ArriveDate) AS DECIMAL(18,2))) AS Days", Vendor, Arrived, VenName, InvName, BegionDate, EndDate, DETP, selectedValue);
        }

        private static DataTable Get(string sql, int year = 0)
        {
            return SqlHelper.GetDataTableBySql(sql, P("@WorkPoint", WP), P("@Year", year));
        }

        private static int ToYear(string year)
        {
            return string.IsNullOrEmpty(year) ? DateTime.Now.Year : int.Parse(year);
        }

        public DataTable GetVendorQuantitySearcs()
        {
            return Get(@"SELECT N'供应商' AS name, COUNT(*) AS value FROM ICSVendor WHERE WorkPoint=@WorkPoint
                UNION ALL SELECT N'有订单供应商', COUNT(DISTINCT VenCode) FROM ICSPurchaseOrder WHERE WorkPoint=@WorkPoint");
        }

        /// <summary>订单行到货状态</summary>
        public DataTable GetPOMaintenanceSearcs()
        {
            return Get(@"SELECT name, COUNT(*) AS value FROM (SELECT CASE WHEN ISNULL(InQuantity,0)=0 THEN N'未到货' WHEN InQuantity<Quantity THEN N'部分到货' ELSE N'已到货' END AS name
                FROM " + WithInQuantity + " a WHERE WorkPoint=@WorkPoint) t GROUP BY name ORDER BY 1");
        }
        #endregion

        #region 列表
        public DataTable GetGridJsonByLB(string queryJson, ref Pagination pagination)
        {
            return List(PO, Line + ", " + Amount + " AS Amount", "", "POCode DESC", queryJson, ref pagination);
        }

        public DataTable GetJHImplementByLB(string queryJson, ref Pagination pagination)
        {
            return List(PO, Line + ", a.InQuantity, a.PlanArriveDate", "", "POCode DESC", queryJson, ref pagination);
        }

        public DataTable GetPorGridJsonByLB(string queryJson, ref Pagination pagination)
        {
            return List(PO, Line + ", a.InQuantity, a.ArriveDate", " AND a.InQuantity > 0", "POCode DESC", queryJson, ref pagination);
        }

        public DataTable GetInvoicePriceByLB(string queryJson, ref Pagination pagination)
        {
            return List(PO, Line + ", a.InvoiceQuantity, a.InvoiceQuantity*a.UnitPrice AS InvoiceAmount", " AND a.InvoiceQuantity > 0", "POCode DESC", queryJson, ref pagination);
        }

        public DataTable GetPoPriceSumGridJsonByLB(string queryJson, ref Pagination pagination)
        {
            return List(PO, "a.InvCode, MAX(i.InvName) AS InvName, SUM(a.Quantity) AS Quantity, SUM(" + Amount + ") AS Amount", " GROUP BY a.InvCode", "InvCode", queryJson, ref pagination);
        }

        public DataTable GetProcurementcycleJsonByLB(string queryJson, ref Pagination pagination)
        {
            return List(PO, Line + ", a.ArriveDate, DATEDIFF(day, a.CreateDateTime, a.ArriveDate) AS Days", Arrived, "POCode DESC", queryJson, ref pagination);
        }

        public DataTable GetVendorQualifiedQuantityByLB(string queryJson, ref Pagination pagination)
        {
            return List(RES, "a.CHECKCODE, a.CHECKPERIOD, a.VenCode, MAX(v.VenName) AS VenName, SUM(a.SCORE) AS SCORE, MAX(a.RESULT) AS RESULT",
                " AND a.RESULT IS NOT NULL GROUP BY a.CHECKCODE, a.CHECKPERIOD, a.VenCode", "CHECKCODE DESC", queryJson, ref pagination);
        }

        public DataTable GetDeliveryNoticeByLB(string queryJson, ref Pagination pagination)
        {
            return List(PO, Line + ", a.PlanArriveDate, a.ArriveDate, a.InQuantity", Arrived, "POCode DESC", queryJson, ref pagination);
        }

        public DataTable GetDeliveryNoticeType2ByLB(string queryJson, ref Pagination pagination)
        {
            return List(PO, Line + ", a.PlanArriveDate, a.ArriveDate, CASE WHEN " + OnTime + "=1 THEN N'准时' ELSE N'延迟' END AS OnTime", Arrived, "POCode DESC", queryJson, ref pagination);
        }

        /// <summary>延迟到货的行与延迟天数</summary>
        public DataTable GetDeliveryNoticeTypeJQ2ByLB(string queryJson, ref Pagination pagination)
        {
            return List(PO, Line + ", a.PlanArriveDate, a.ArriveDate, DATEDIFF(day, a.PlanArriveDate, a.ArriveDate) AS LateDays", " AND a.ArriveDate > a.PlanArriveDate", "POCode DESC", queryJson, ref pagination);
        }

        public DataTable GetVendorSORQUOTATIONByLB(string queryJson, ref Pagination pagination)
        {
            return List(QT, "a.QUOTATIONCODE, a.VenCode, v.VenName, a.InvCode, i.InvName, a.UnitPrice, a.CreateDateTime", "", "QUOTATIONCODE DESC", queryJson, ref pagination);
        }

        public DataTable GetPoJBPriceByLB(string queryJson, ref Pagination pagination)
        {
            return List(JB, Line + ", a.FirstPrice, (a.FirstPrice-a.UnitPrice)*a.Quantity AS CostDown", "", "POCode DESC", queryJson, ref pagination);
        }
        #endregion

        #region 总
        private const string VendorSum = "a.VenCode, MAX(v.VenName) AS VenName, COUNT(DISTINCT a.POCode) AS POCount, SUM(" + Amount + ") AS Amount, SUM(ISNULL(a.InQuantity,0)*a.UnitPrice) AS InAmount";

        /// <summary>中间表: 按厂商汇总订单</summary>
        public DataTable GetGridJson(string queryJson, ref Pagination pagination)
        {
            return List(PO, VendorSum, " GROUP BY a.VenCode", "VenCode", queryJson, ref pagination);
        }

        /// <summary>交期达成率 % (按计划到货月)</summary>
        public DataTable GetJQDC(string Year)
        {
            return Get(@"SELECT MONTH(a.PlanArriveDate) AS name, CAST(100.0*SUM(" + OnTime + @")/COUNT(*) AS DECIMAL(18,2)) AS value FROM ICSPurchaseOrder a
                WHERE a.WorkPoint=@WorkPoint AND YEAR(a.PlanArriveDate)=@Year" + Arrived + " GROUP BY MONTH(a.PlanArriveDate) ORDER BY 1", ToYear(Year));
        }

        /// <summary>质量: 考核得分率 % (按月)</summary>
        public DataTable GetZL(string Year)
        {
            return Get(@"SELECT MONTH(MTIME) AS name, CAST(100.0*SUM(SCORE)/SUM(MITEMSCORE) AS DECIMAL(18,2)) AS value FROM ICSPERFCHECKRESULT
                WHERE WorkPoint=@WorkPoint AND SCORE IS NOT NULL AND YEAR(MTIME)=@Year GROUP BY MONTH(MTIME) ORDER BY 1", ToYear(Year));
        }

        /// <summary>延迟订单行数(到货晚于计划, 或逾期未到), 按计划到货月</summary>
        public DataTable GetDelayOrder(string Year)
        {
            return Get(@"SELECT MONTH(PlanArriveDate) AS name, COUNT(*) AS value FROM ICSPurchaseOrder WHERE WorkPoint=@WorkPoint AND YEAR(PlanArriveDate)=@Year
                AND (ArriveDate > PlanArriveDate OR (ArriveDate IS NULL AND PlanArriveDate < GETDATE())) GROUP BY MONTH(PlanArriveDate) ORDER BY 1", ToYear(Year));
        }

        /// <summary>本年订单数、行数、金额、厂商数</summary>
        public DataTable GetPoMain()
        {
            return Get(@"SELECT COUNT(DISTINCT POCode) AS POCount, COUNT(*) AS Lines, ISNULL(SUM(Quantity*UnitPrice),0) AS Amount, COUNT(DISTINCT VenCode) AS Vendors
                FROM ICSPurchaseOrder WHERE WorkPoint=@WorkPoint AND YEAR(CreateDateTime)=@Year", DateTime.Now.Year);
        }

        public DataTable GetInvCode()
        {
            return Get("SELECT InvCode, InvName FROM ICSInventory WHERE WorkPoint=@WorkPoint ORDER BY InvCode");
        }

        /// <summary>年采购金额</summary>
        public DataTable GetNCGJE()
        {
            return Get("SELECT YEAR(CreateDateTime) AS name, SUM(Quantity*UnitPrice) AS value FROM ICSPurchaseOrder WHERE WorkPoint=@WorkPoint GROUP BY YEAR(CreateDateTime) ORDER BY 1");
        }

        /// <summary>本年月采购金额</summary>
        public DataTable GetYCGJE()
        {
            return Get(@"SELECT MONTH(CreateDateTime) AS name, SUM(Quantity*UnitPrice) AS value FROM ICSPurchaseOrder WHERE WorkPoint=@WorkPoint AND YEAR(CreateDateTime)=@Year
                GROUP BY MONTH(CreateDateTime) ORDER BY 1", DateTime.Now.Year);
        }

        // 本年采购金额占比 %, 按 group
        private static DataTable Share(string group)
        {
            return Get("SELECT " + group + " AS name, CAST(100.0*SUM(" + Amount + ")/(SELECT SUM(Quantity*UnitPrice) FROM ICSPurchaseOrder WHERE WorkPoint=@WorkPoint AND YEAR(CreateDateTime)=@Year) AS DECIMAL(18,2)) AS value"
                + PO.From + " AND YEAR(a.CreateDateTime)=@Year GROUP BY " + group + " ORDER BY 2 DESC", DateTime.Now.Year);
        }

        public DataTable GetWLCGJEZB()
        {
            return Share(Item);
        }

        public DataTable GetGYSCGJEZB()
        {
            return Share(Vendor);
        }

        /// <summary>本年月降本金额</summary>
        public DataTable GetCGJBE()
        {
            return Get("SELECT MONTH(a.CreateDateTime) AS name, SUM((a.FirstPrice-a.UnitPrice)*a.Quantity) AS value" + JB.From
                + " AND YEAR(a.CreateDateTime)=@Year GROUP BY MONTH(a.CreateDateTime) ORDER BY 1", DateTime.Now.Year);
        }

        /// <summary>本年订单行送达状态: 准时/延迟/未到货</summary>
        public DataTable GetCGSDZT()
        {
            return Get(@"SELECT name, COUNT(*) AS value FROM (SELECT CASE WHEN ArriveDate IS NULL THEN N'未到货' WHEN ArriveDate<=PlanArriveDate THEN N'准时' ELSE N'延迟' END AS name
                FROM ICSPurchaseOrder WHERE WorkPoint=@WorkPoint AND YEAR(CreateDateTime)=@Year) t GROUP BY name ORDER BY 1", DateTime.Now.Year);
        }

        /// <summary>本年供应商台账</summary>
        public DataTable GetGYSTZ()
        {
            return Get("SELECT " + VendorSum + PO.From + " AND YEAR(a.CreateDateTime)=@Year GROUP BY a.VenCode ORDER BY a.VenCode", DateTime.Now.Year);
        }

        /// <summary>重复采购(多张订单)的物料数与采购物料数</summary>
        public DataTable GetWLCFCGBL()
        {
            return Get(@"SELECT N'重复采购物料' AS name, COUNT(*) AS value FROM (SELECT InvCode FROM ICSPurchaseOrder WHERE WorkPoint=@WorkPoint GROUP BY InvCode HAVING COUNT(DISTINCT POCode)>1) t
                UNION ALL SELECT N'采购物料', COUNT(DISTINCT InvCode) FROM ICSPurchaseOrder WHERE WorkPoint=@WorkPoint");
        }
        #endregion
    }
}
