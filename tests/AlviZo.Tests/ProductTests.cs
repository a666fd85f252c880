using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

namespace AlviZo.Tests
{
    /// <summary>PM-01 to PM-10: product management and pre-sale orders.</summary>
    public class ProductTests
    {
        private readonly Site site = Site.LogIn();

        private static Dictionary<string, string> Form(params string[] pairs)
        {
            var d = new Dictionary<string, string>();
            for (int i = 0; i < pairs.Length; i += 2)
                d[pairs[i]] = pairs[i + 1];
            return d;
        }

        private static string Query(string keyword)
        {
            return new JObject { { "keyword", keyword } }.ToString();
        }

        private static string Customer()
        {
            string code = Site.Unique("C");
            Site.Sql("INSERT INTO Sys_Customer (F_Id, F_CusCode, F_CusName) VALUES (@id, @code, N'测试客户')", new SqlParameter("@id", "cus-" + code), new SqlParameter("@code", code));
            return code;
        }

        /// <summary>Products made through the maintenance page (PM-04); returns their ids.</summary>
        private List<string> Products(string prefix, int count)
        {
            site.Page("/ProductManage/Maintain/Form");
            for (int i = 1; i <= count; i++)
                Assert.Equal("Successful operation.", (string)site.Post("/ProductManage/Maintain/SubmitForm",
                    Form("ProductSN", prefix + i, "ProductName", "钻石" + i, "Amount", (100 * i).ToString(), "InvQty", "1", "keyValue", ""))["message"]);
            var rows = site.Get("/ProductManage/Maintain/GetGridJson", Form("queryJson", Query(prefix), "rows", "50", "page", "1"))["rows"];
            return rows.Select(r => (string)r["F_Id"]).ToList();
        }

        [Fact]
        public void CustomerDiscountRatesAreSavedEditedAndDeleted()
        {
            string cus = Customer();
            site.Page("/ProductManage/DiscountRate/Forms");
            Assert.Contains(cus, site.GetText("/ProductManage/DiscountRate/GetSelectJsonCustomer"));
            site.Post("/ProductManage/DiscountRate/SubmitForm", Form("CusCode", cus, "DiscountC1", "0.9", "DiscountC2", "0.85", "DiscountC3", "0.8",
                "DiscountP1", "0.7", "DiscountP2", "0.65", "DiscountP3", "0.6", "keyValue", ""));
            var rows = (JArray)site.Get("/ProductManage/DiscountRate/GetGridJson", Form("queryJson", Query(cus), "rows", "20", "page", "1"))["rows"];
            Assert.Equal(6, rows.Count);
            var p3 = rows.Single(r => (string)r["WHType"] == "12" && (decimal)r["StartValue"] == 2.00m);
            Assert.Equal(0.6m, (decimal)p3["Discount"]);

            site.Post("/ProductManage/DiscountRate/SubmitForms", Form("CusCode", cus, "WHType", "12", "StartValue", "2.00", "EndValue", "2.50", "Discount", "0.55", "keyValue", (string)p3["F_Id"]));
            Assert.Equal(0.55m, (decimal)site.Get("/ProductManage/DiscountRate/GetFormJson", Form("keyValue", (string)p3["F_Id"]))["Discount"]);

            // PM-02: the POS print answers the print script, then the message.
            string print = site.PostText("/ProductManage/DiscountRate/chulingPrintForm", Form("keyValue", (string)p3["F_Id"]));
            Assert.Contains("WebPrint.WebPrintUnit", print);
            Assert.Contains("ShowReport('3C3F786D6C", print);
            Assert.Contains("CusCode=\\\"" + cus, print);
            Assert.EndsWith("{\"state\":\"success\",\"message\":\"Delete success.\"}", print);

            site.Post("/ProductManage/DiscountRate/DeleteForm", Form("keyValue", (string)p3["F_Id"]));
            Assert.Equal(5, (int)site.Get("/ProductManage/DiscountRate/GetGridJson", Form("queryJson", Query(cus), "rows", "20", "page", "1"))["records"]);
        }

        [Fact]
        public void RapaportPricesAreKeptApartFromCustomerRates()
        {
            string type = Site.Unique("RB");
            site.Page("/ProductManage/RapaPort/Forms");
            site.Post("/ProductManage/RapaPort/SubmitForm", Form("WHType", type, "StartValue", "1.00", "EndValue", "1.49", "Discount", "6200", "keyValue", ""));
            var row = site.Get("/ProductManage/RapaPort/GetGridJson", Form("queryJson", Query(type), "rows", "20", "page", "1"))["rows"].Single();
            Assert.Equal(6200m, (decimal)row["Discount"]);
            Assert.Equal(0, (int)site.Get("/ProductManage/DiscountRate/GetGridJson", Form("queryJson", Query(type), "rows", "20", "page", "1"))["records"]);
            site.Post("/ProductManage/RapaPort/DeleteForm", Form("keyValue", (string)row["F_Id"]));
            Assert.Empty(site.Get("/ProductManage/RapaPort/GetGridJson", Form("queryJson", Query(type), "rows", "20", "page", "1"))["rows"]);
        }

        [Fact]
        public void ProductIsMaintained()
        {
            string prefix = Site.Unique("SN");
            string id = Products(prefix, 1).Single();
            site.Post("/ProductManage/Maintain/SubmitForm", Form("ProductSN", prefix + "1", "ProductName", "改名", "Amount", "150", "keyValue", id));
            var product = site.Get("/ProductManage/Maintain/GetFormJson", Form("keyValue", id));
            Assert.Equal("改名", (string)product["ProductName"]);
            Assert.Equal(false, (bool)product["IsLock"]);
            site.Post("/ProductManage/Maintain/DeleteForm", Form("keyValue", id));
            Assert.Equal("null", site.GetText("/ProductManage/Maintain/GetFormJson", Form("keyValue", id)));
        }

        /// <summary>PM-05: a new pre-sale order with two products, then a third added to it.</summary>
        private string PreSell(string prefix, out List<string> ids)
        {
            string cus = Customer();
            ids = Products(prefix, 3);
            site.Page("/ProductManage/PreSell/Index");
            string no = site.GetText("/ProductManage/PreSell/GetOrderNo");
            Assert.Matches("^admin-" + DateTime.Now.ToString("yyyyMMdd") + @"-\d{3}$", no);
            var result = site.Post("/ProductManage/PreSell/SubmitForm", Form("newPreSellNo", no, "oldPreSell", "", "IsUse", "false",
                "keyValue", ids[0] + "," + ids[1], "cusID", cus, "cusName", ""));
            Assert.Contains("expire in 7 days", (string)result["message"]);
            string order = (string)site.Get("/ProductManage/PreSell/GetGridJsonPS", Form("keyword", no)).Single()["F_Id"];
            site.Post("/ProductManage/PreSell/SubmitForm", Form("newPreSellNo", "", "oldPreSell", order, "IsUse", "true", "keyValue", ids[2], "cusID", cus, "cusName", ""));
            return order;
        }

        [Fact]
        public void ReservedProductsAreLockedAndOrderNumbersCount()
        {
            string prefix = Site.Unique("PS");
            List<string> ids;
            string order = PreSell(prefix, out ids);
            Assert.Empty(site.Get("/ProductManage/PreSell/GetGridJson", Form("queryJson", Query(prefix), "rows", "20", "page", "1"))["rows"]);
            string no = site.GetText("/ProductManage/PreSell/GetOrderNo");
            string used = (string)site.Get("/ProductManage/PreSell/GetGridJsonPS", Form("keyword", "")).First(o => (string)o["F_Id"] == order)["PreSellNo"];
            Assert.True(string.CompareOrdinal(no, used) > 0);

            // PM-07: the order is in the tree; deleting a line unlocks its product, deleting the order the rest.
            Assert.Contains(order, site.GetText("/ProductManage/PreSaleOrder/GetTreeJson"));
            var lines = (JArray)site.Get("/ProductManage/PreSaleOrder/GetGridJson", Form("itemId", order, "keyword", ""));
            Assert.Equal(3, lines.Count);
            site.Page("/ProductManage/PreSaleOrder/Index");
            site.Post("/ProductManage/PreSaleOrder/DeleteForm", Form("keyValue", (string)lines[0]["F_Id"]));
            Assert.Single(site.Get("/ProductManage/PreSell/GetGridJson", Form("queryJson", Query(prefix), "rows", "20", "page", "1"))["rows"]);
            site.Post("/ProductManage/PreSaleOrder/DeleteFormOrder", Form("keyValue", order));
            Assert.Equal(3, ((JArray)site.Get("/ProductManage/PreSell/GetGridJson", Form("queryJson", Query(prefix), "rows", "20", "page", "1"))["rows"]).Count);
            Assert.DoesNotContain(order, site.GetText("/ProductManage/PreSaleOrder/GetTreeJson"));
        }

        [Fact]
        public void ProductsAndOrderLinesExportToExcel()
        {
            string prefix = Site.Unique("EX");
            List<string> ids;
            string order = PreSell(prefix, out ids);
            site.Page("/ProductManage/PreSell/Index");
            var sheet = new NPOI.HSSF.UserModel.HSSFWorkbook(new System.IO.MemoryStream(site.PostBytes("/ProductManage/PreSell/Export", Form("keyValue", ids[0])))).GetSheetAt(0);
            Assert.Equal("ProductSN", sheet.GetRow(0).GetCell(0).StringCellValue);
            Assert.Contains(Enumerable.Range(1, sheet.LastRowNum).Select(r => sheet.GetRow(r).GetCell(0).StringCellValue), sn => sn == prefix + "3");

            // PM-09: the lines of one order, named after the order.
            var lines = new NPOI.HSSF.UserModel.HSSFWorkbook(new System.IO.MemoryStream(site.PostBytes("/ProductManage/OrderManage/Export", Form("keyValue", order, "keyword", "")))).GetSheetAt(0);
            Assert.Equal(3, lines.LastRowNum);
            Assert.Equal("Product_SN", lines.GetRow(0).GetCell(0).StringCellValue);
        }

        [Fact]
        public void ConfirmedOrderGoesToU8AndCancelUnlocks()
        {
            string prefix = Site.Unique("CF");
            List<string> ids;
            string order = PreSell(prefix, out ids);
            site.Page("/ProductManage/OrderManage/Index");
            Assert.Equal("Pre sale order confirmed successfully.", (string)site.Post("/ProductManage/OrderManage/ConfirmOrders", Form("keyValue", order))["message"]);
            var row = site.Get("/ProductManage/OrderManage/GetGridJson", Form("keyword", "", "keyword2", "测试客户", "rows", "200", "page", "1"))["rows"].Single(r => (string)r["F_Id"] == order);
            Assert.True((bool)row["IsConfirm"]);
            Assert.Equal(3, ((JArray)site.Get("/ProductManage/OrderManage/GetGridJsonMX", Form("keyValue", order, "keyword", ""))).Count);
            Assert.Equal("Pre sale order cancel confirmed successfully.", (string)site.Post("/ProductManage/OrderManage/CancelConfirmOrders", Form("keyValue", order))["message"]);
            Assert.Equal(false, (bool)site.Get("/ProductManage/OrderManage/GetFormJson", Form("keyValue", ids[0]))["IsLock"]);
        }

        [Fact]
        public void OrderOfCustomerWithoutCodeIsRefusedByU8()
        {
            string cus = Site.Unique("cus");
            Site.Sql("INSERT INTO Sys_Customer (F_Id, F_CusCode, F_CusName) VALUES (@id, '', N'无编码客户')", new SqlParameter("@id", cus));
            string id = Products(Site.Unique("NC"), 1).Single();
            site.Page("/ProductManage/PreSell/Index");
            site.Post("/ProductManage/PreSell/SubmitForm", Form("newPreSellNo", Site.Unique("NO"), "oldPreSell", "", "IsUse", "false", "keyValue", id, "cusID", cus, "cusName", ""));
            string order = (string)Site.Sql("SELECT PreSell_Id FROM ICSProductPreSellDetail WHERE Product_Id = @p", new SqlParameter("@p", id));
            var refused = site.Post("/ProductManage/OrderManage/ConfirmOrders", Form("keyValue", order));
            Assert.Equal("error", (string)refused["state"]);
            Assert.Contains("没有客户", (string)refused["message"]);
            Assert.Equal(false, (bool)Site.Sql("SELECT IsConfirm FROM ICSProductPreSell WHERE F_Id = @id", new SqlParameter("@id", order))); // U8 refused: not confirmed
        }

        [Fact]
        public void U8SalesOrdersAreShownWithTheirLines()
        {
            string so = Site.Unique("SO");
            Site.Sql("INSERT INTO UFDATA_001.dbo.SO_SOMain (ID, cSOCode, dDate, cCusCode, cMaker) VALUES (@id, @so, GETDATE(), 'C001', N'张三')", new SqlParameter("@id", so), new SqlParameter("@so", so));
            Site.Sql("INSERT INTO UFDATA_001.dbo.SO_SODetails (ID, cSOCode, cInvCode, iQuantity, iTaxUnitPrice, iSum) VALUES (@id, @so, 'D001', 2, 50, 100)", new SqlParameter("@id", so), new SqlParameter("@so", so));
            site.Page("/ProductManage/SaleOrderView/Index");
            Assert.Equal("C001", (string)site.Get("/ProductManage/SaleOrderView/GetGridJson", Form("keyword", so)).Single()["cCusCode"]);
            Assert.Equal(100m, (decimal)site.Get("/ProductManage/SaleOrderView/GetGridJsonMX", Form("keyValue", so)).Single()["iSum"]);
        }
    }
}
