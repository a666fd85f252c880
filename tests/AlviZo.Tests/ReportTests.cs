using Newtonsoft.Json.Linq;
using System;
using System.Data.SqlClient;
using System.Linq;
using Xunit;
using static AlviZo.Tests.PerFormanceTests;

namespace AlviZo.Tests
{
    /// <summary>PF-07 to PF-09 charts and reports over purchase orders.</summary>
    public class ReportTests
    {
        private const string E = "/SRM/EcharsPerForm/";

        // a new vendor and item with two orders in the year: 10 at 2.00 arrived on time, 10 at 1.50 arrived 5 days late;
        // each line's 10 pieces are on a U8 receipt line (iPOsID = PODetailID)
        private static string Orders(int year, out string item)
        {
            string ven = Site.Unique("V");
            item = Site.Unique("I");
            int id = new Random(Guid.NewGuid().GetHashCode()).Next(1, int.MaxValue / 4);
            Site.Sql("INSERT INTO ICSVendor (ID, VenCode, VenName, WorkPoint) VALUES (@v, @v, @v, '1001')", new SqlParameter("@v", ven));
            Site.Sql("INSERT INTO ICSInventory (ID, InvCode, InvName, WorkPoint) VALUES (@i, @i, @i, '1001')", new SqlParameter("@i", item));
            Site.Sql("INSERT INTO UFDATA_001.dbo.rdrecord01 (ID, cCode, dDate, cVenCode) VALUES (@R, @R, GETDATE(), @v)", new SqlParameter("@R", id), new SqlParameter("@v", ven));
            for (int n = 1; n <= 2; n++)
            {
                Site.Sql(@"INSERT INTO ICSPurchaseOrder (ID, POCode, Sequence, VenCode, InvCode, Quantity, UnitPrice, PODetailID, CreateDateTime, PlanArriveDate, ArriveDate, CreatePerson, DepCode, WorkPoint)
                    VALUES (@po, @po, '1', @v, @i, 10, @price, @d, @c, @p, @a, 'buyer', 'D1', '1001')",
                    new SqlParameter("@po", ven + n), new SqlParameter("@v", ven), new SqlParameter("@i", item), new SqlParameter("@price", n == 1 ? 2.0m : 1.5m), new SqlParameter("@d", id + n),
                    new SqlParameter("@c", new DateTime(year, n, 1)), new SqlParameter("@p", new DateTime(year, n, 10)), new SqlParameter("@a", new DateTime(year, n, n == 1 ? 9 : 15)));
                Site.Sql("INSERT INTO UFDATA_001.dbo.rdrecords01 (AutoID, ID, cPOID, irowno, cInvCode, iQuantity, iPOsID) VALUES (@d, @R, @po, 1, @i, 10, @d)",
                    new SqlParameter("@d", id + n), new SqlParameter("@R", id), new SqlParameter("@po", ven + n), new SqlParameter("@i", item));
            }
            return ven;
        }

        private static JArray Chart(Site site, string action, params string[] query)
        {
            return JArray.Parse(site.GetText(E + action, D(query)));
        }

        [Fact]
        public void DeliveryAchievementChartGivesMonthlyOnTimeRate()
        {
            var site = Site.LogIn();
            int year = 2100 + new Random().Next(400);
            string item;
            Orders(year, out item);
            site.Page(E + "PerFormChars");
            var months = Chart(site, "GetJQDC", "Year", year.ToString());
            Assert.Equal("1:100 2:0", string.Join(" ", months.Select(m => m["name"] + ":" + (decimal)m["value"])));
        }

        [Fact]
        public void ArrivedAndInvoicedFiguresComeFromReceiptsAndInvoices()
        {
            var site = Site.LogIn();
            string item, ven = Orders(2026, out item);
            site.Page("/SRM/InvoiceManage/Index");
            var invoice = site.Post("/SRM/InvoiceManage/SubmitForm", D("POCode", ven + "1", "PORow", "1", "keyValue", J(new { DocNo = "", STNO = "", Quantity = "4", UnitPrice = "" })));
            Assert.Equal("发布成功！", (string)invoice["message"]);
            site.Page(E + "PORQuantity");
            Assert.Equal(20m, (decimal)Chart(site, "GetPorSearcs", "VenName", ven).Single()["InQuantity"]);
            Assert.Equal(2, (int)site.Get(E + "GetPorGridJsonByLB", D("queryJson", J(new { VenName = ven })))["records"]);
            Assert.Equal(8m, (decimal)Chart(site, "GetInvoicePriceSearcs", "VenName", ven).Single()["InvoiceAmount"]);
            Assert.Equal(4m, (decimal)site.Get(E + "GetInvoicePriceByLB", D("queryJson", J(new { VenName = ven })))["rows"].Single()["InvoiceQuantity"]);
        }

        [Fact]
        public void AnalysisChartsAndListsFilterByVendor()
        {
            var site = Site.LogIn();
            string item, ven = Orders(2026, out item);
            site.Page(E + "PoQuantity");
            var po = Chart(site, "GetPoQuantity", "VenName", ven).Single();
            Assert.Equal(ven + " 2 20", po["name"] + " " + po["POCount"] + " " + (int)po["Quantity"]);
            var costDown = Chart(site, "GetPoJBPriceSearcs", "VenName", ven, "selectedValue", "InvCode").Single();
            Assert.Equal(item + " 5", costDown["name"] + " " + (decimal)costDown["CostDown"]);
            var delivery = Chart(site, "GetDeliveryNoticeType2Searcs", "VenName", ven).Single();
            Assert.Equal("1 1", delivery["OnTime"] + " " + delivery["Late"]);
            var list = site.Get(E + "GetGridJsonByLB", D("queryJson", J(new { VenName = ven }), "rows", "1"));
            Assert.Equal("2 2", list["records"] + " " + list["total"]);
        }

        [Fact]
        public void OverviewSumsYearsAndVendors()
        {
            var site = Site.LogIn();
            int year = 2500 + new Random().Next(400);
            string item, ven = Orders(year, out item);
            site.Page(E + "ReportCountSum");
            Assert.Equal(35m, (decimal)Chart(site, "GetNCGJE").Single(y => (int?)y["name"] == year)["value"]);
            var vendor = site.Get(E + "GetGridJson", D("queryJson", J(new { VenName = ven })))["rows"].Single();
            Assert.Equal("2 35", vendor["POCount"] + " " + (decimal)vendor["Amount"]);
            Assert.Contains(Chart(site, "GetInvCode"), i => (string)i["InvCode"] == item);
        }

        [Fact]
        public void EveryPerformancePageOpens()
        {
            var site = Site.LogIn();
            foreach (string page in new[] { "PerFormance/PerFormanceType", "PerFormance/PerFormanceTypeAdd", "PerFormance/PerFormanceTypeRel", "PerFormance/PerFormanceTarget",
                "PerFormance/PerFormanceTargetAdd", "PerFormance/PerFormanceMark", "PerFormance/PerFormanceMarkAdd", "PerFormance/PerFormanceMarkAddInv",
                "PerFormance/PerFormanceMarkMaintenance", "PerFormance/PerFormanceMarkByVendor", "PerFormance/PerFormanceMarkSearch", "EcharsPerForm/PerFormChars",
                "EcharsPerForm/PerFormZLChars", "EcharsPerForm/PoQuantity", "EcharsPerForm/PoRrice", "EcharsPerForm/PORQuantity", "EcharsPerForm/InvoicePrice",
                "EcharsPerForm/PoPriceSum", "EcharsPerForm/Procurementcycle", "EcharsPerForm/VendorQuantity", "EcharsPerForm/PoJBPrice", "EcharsPerForm/POMaintenance",
                "EcharsPerForm/VendorQualifiedQuantity", "EcharsPerForm/DeliveryNoticeType2", "EcharsPerForm/VendorSORQUOTATION", "EcharsPerForm/PoJBPriceByInvCode",
                "EcharsPerForm/PoJBPriceByPersonCode", "EcharsPerForm/PoJBPriceByVenCode", "EcharsPerForm/BidChartsTB", "EcharsPerForm/BidChartsJB", "EcharsPerForm/ReportCountSum" })
                Assert.Contains("AlviZo SRM", site.Page("/SRM/" + page));
        }
    }
}
