/*
 * Serves the supplier and purchasing report pages. The view actions only render views and pass no
 * model. Each data action forwards its request values to one EcharsPerFormApp field and returns
 * the result as JSON text through ToJson and Content. Chart actions pass their filter strings
 * through unchanged. Grid actions hand a Pagination object to the app by ref, then copy its total,
 * page and records into the response next to the rows. The controller keeps no state besides the
 * app field and checks no input, so filter rules, date handling and empty results are all decided
 * by the app.
 */
using AlviZo.Application.SRM;
using AlviZo.Code;
using AlviZo.Domain.Entity.BaseManage;
using AlviZo.Application.OrganizationManage;
using AlviZo.Domain.Entity.AuthorizeManage;
using AlviZo.Web.Controllers;
using System.Data;
using System.Web.Mvc;

namespace AlviZo.Web.Areas.SRM.Controllers
{
    /// <summary>
    /// 供应商/采购报表页面
    /// </summary>
    public class EcharsPerFormController : ControllerBase
    {
       
        /// <summary>
        /// Created with the controller, and every data action below goes through this one field.
        /// MVC builds a new controller for each request, so each request gets its own
        /// EcharsPerFormApp.
        /// </summary>
        EcharsPerFormApp app = new EcharsPerFormApp();
        /// <summary>
        /// Renders the view that matches the action name by MVC convention and passes no model, so
        /// anything the page shows must come from separate requests to the data actions.
        /// </summary>
        public ActionResult PerFormChars()
        {
            return View();
        }
        /// <summary>
        /// Another model-less view action; it shares nothing with the others except the convention
        /// that the view name equals the action name.
        /// </summary>
        public ActionResult PerFormZLChars()
        {
            return View();
        }

        public ActionResult PoQuantity(){
            return View();
        }
        public ActionResult PoRrice(){
            return View();
        }
        public ActionResult PORQuantity()
        {
            return View();
        }
        public ActionResult InvoicePrice()
        {
            return View();
        }
        public ActionResult PoPriceSum()
        {
            return View();
        }
        public ActionResult Procurementcycle()
        {
            return View();
        }
        public ActionResult VendorQuantity()
        {
            return View();
        }
        public ActionResult PoJBPrice()
        {
            return View();
        }
        public ActionResult POMaintenance()
        {
            return View();
        }
        /// <summary>
        /// If this action is renamed, MVC will look for a view under the new name, so the view file
        /// must be renamed with it.
        /// </summary>
        public ActionResult VendorQualifiedQuantity()
        {
            return View();
        }
        public ActionResult DeliveryNoticeType2()
        {
            return View();
        }
        public ActionResult VendorSORQUOTATION()
        {
            return View();
        }
        public ActionResult PoJBPriceByInvCode()
        {
            return View();
        }
        public ActionResult PoJBPriceByPersonCode()
        {
            return View();
        }
        public ActionResult PoJBPriceByVenCode()
        {
            return View();
        }
        /// <summary>
        /// Like the other view actions, it reads no parameters and never touches the app field.
        /// </summary>
        public ActionResult BidChartsTB()
        {
            return View();
        }
        public ActionResult BidChartsJB()
        {
            return View();
        }
        #region 方法
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetJQDC(string Year)
        {
            // Year is bound from the query string and forwarded untouched. If it is missing, model
            // binding leaves it null and that null reaches the app.
            var data = app.GetJQDC(Year);
            // The serialized string is written as raw content rather than through a JsonResult, so
            // the response shape is whatever ToJson produces for the returned object.
            return Content(data.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetPoQuantity(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            // All seven filters are bound by name from the query string and forwarded in the same
            // order. Any filter left out of the request arrives as null. The controller neither
            // trims nor parses them, so BegionDate and EndDate keep whatever format the caller
            // sent.
            var data = app.GetPoQuantity(VenName, InvName, BegionDate, EndDate, DETP, selectedValue, radios);
            return Content(data.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetPoSearcs(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            // Takes the same seven filters in the same order as GetPoQuantity. The app method
            // takes them by position, so swapping two of these strings would still compile but
            // would filter on the wrong field.
            var data = app.GetPoSearcs(VenName, InvName, BegionDate, EndDate, DETP, selectedValue, radios);
            return Content(data.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetJHImplementSearcs(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            // Forwards the filters with no defaults applied, so an empty-string value and a
            // missing one reach the app as different values (empty versus null).
            var data = app.GetJHImplementSearcs(VenName, InvName, BegionDate, EndDate, DETP, selectedValue, radios);
            return Content(data.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetPorSearcs(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            // The controller adds nothing beyond serialization, so the meaning of selectedValue
            // and radios for this chart is set entirely by the app method.
            var data = app.GetPorSearcs(VenName, InvName, BegionDate, EndDate, DETP, selectedValue, radios);
            return Content(data.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetInvoicePriceSearcs(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            // Shares the seven-string signature with the chart actions above; no filter here is
            // required by the controller itself.
            var data = app.GetInvoicePriceSearcs(VenName, InvName, BegionDate, EndDate, DETP, selectedValue, radios);
            return Content(data.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetPoPriceSumSearcs(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            // The app result is serialized as returned. A null result goes to ToJson as is, so its
            // output decides what the page receives.
            var data = app.GetPoPriceSumSearcs(VenName, InvName, BegionDate, EndDate, DETP, selectedValue, radios);
            return Content(data.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetVendorQuantitySearcs()
        {
            // Takes no filters, so the result depends only on what the app reads at call time. Any
            // query-string values the caller sends are ignored.
            var data = app.GetVendorQuantitySearcs();
            return Content(data.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetPOMaintenanceSearcs()
        {
            // Like GetVendorQuantitySearcs, it has no parameters, so the same request always asks
            // the app for the same query.
            var data = app.GetPOMaintenanceSearcs();
            return Content(data.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetVendorQualifiedQuantitySearcs(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            // Forwards the filters positionally. If a filter is added, it must be added to this
            // signature and to the matching app call in the same place.
            var data = app.GetVendorQualifiedQuantitySearcs(VenName, InvName, BegionDate, EndDate, DETP, selectedValue, radios);
            return Content(data.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetDeliveryNoticeSearcs(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            // This and the two DeliveryNotice actions after it call separate app methods with
            // identical arguments, so each can return a different data set for the same filters.
            var data = app.GetDeliveryNoticeSearcs(VenName, InvName, BegionDate, EndDate, DETP, selectedValue, radios);
            return Content(data.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetDeliveryNoticeType2Searcs(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            var data = app.GetDeliveryNoticeType2Searcs(VenName, InvName, BegionDate, EndDate, DETP, selectedValue, radios);
            return Content(data.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetDeliveryNoticeType2JQSearcs(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            // Same filters as GetDeliveryNoticeType2Searcs, but routed to the app's JQ variant.
            var data = app.GetDeliveryNoticeType2JQSearcs(VenName, InvName, BegionDate, EndDate, DETP, selectedValue, radios);
            return Content(data.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetVendorSORQUOTATIONSearcs(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            // The quotation chart data passes through unchanged. The controller neither shapes nor
            // counts the rows.
            var data = app.GetVendorSORQUOTATIONSearcs(VenName, InvName, BegionDate, EndDate, DETP, selectedValue, radios);
            return Content(data.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetPoJBPriceSearcs(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            // The single source for the PoJBPrice chart data. The three PoJBPriceBy... view
            // actions above take no parameters of their own.
            var data = app.GetPoJBPriceSearcs(VenName, InvName, BegionDate, EndDate, DETP, selectedValue, radios);
            return Content(data.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetBidChartsTBSearcs(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            // BidChartsTB and BidChartsJB use the same seven filters but call separate app
            // methods.
            var data = app.GetBidChartsTBSearcs(VenName, InvName, BegionDate, EndDate, DETP, selectedValue, radios);
            return Content(data.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetBidChartsJBSearcs(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            var data = app.GetBidChartsJBSearcs(VenName, InvName, BegionDate, EndDate, DETP, selectedValue, radios);
            return Content(data.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetProcurementcycle(string VenName, string InvName, string BegionDate, string EndDate, string DETP, string selectedValue, string radios)
        {
            // Procurement-cycle chart data. The paged table for the same page comes from
            // GetProcurementcycleJsonByLB.
            var data = app.GetProcurementcycle(VenName, InvName, BegionDate, EndDate, DETP, selectedValue, radios);
            return Content(data.ToJson());
        }

        /// <summary>
        /// 查看列表数据
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetGridJsonByLB(Pagination pagination, string queryJson)
        {
            // pagination is bound from the request and passed by ref so the app can write its
            // counts back. queryJson stays a raw string, which the app is left to parse.
            System.Data.DataTable data = app.GetGridJsonByLB(queryJson, ref pagination);
            // Built only after the app call, so total, page and records hold the values the app
            // wrote back. The JSON keys come from these property names, so renaming a property
            // changes the response the grid receives.
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(JsonData.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetJHImplementByLB(Pagination pagination, string queryJson)
        {
            // Same paging contract: the ref call must run before the anonymous object is built. If
            // it ran after, the response would carry the values bound from the request instead of
            // the app's counts.
            System.Data.DataTable data = app.GetJHImplementByLB(queryJson, ref pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(JsonData.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetPorGridJsonByLB(Pagination pagination, string queryJson)
        {
            // Each ...ByLB action differs only in the app method it calls; the envelope of total,
            // page, records and rows is identical.
            System.Data.DataTable data = app.GetPorGridJsonByLB(queryJson, ref pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(JsonData.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetInvoicePriceByLB(Pagination pagination, string queryJson)
        {
            // The filter text in queryJson is not inspected here, so a malformed or empty value is
            // handled, or not, by the app.
            System.Data.DataTable data = app.GetInvoicePriceByLB(queryJson, ref pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(JsonData.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetPoPriceSumGridJsonByLB(Pagination pagination, string queryJson)
        {
            // The rows field holds the DataTable itself, so its column names decide the field
            // names the serializer writes for each row.
            System.Data.DataTable data = app.GetPoPriceSumGridJsonByLB(queryJson, ref pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(JsonData.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetProcurementcycleJsonByLB(Pagination pagination, string queryJson)
        {
            // The paged counterpart of GetProcurementcycle. It takes the grid's pagination and
            // queryJson instead of the seven chart filters.
            System.Data.DataTable data = app.GetProcurementcycleJsonByLB(queryJson, ref pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(JsonData.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetVendorQualifiedQuantityByLB(Pagination pagination, string queryJson)
        {
            // The returned page of rows and the counts written into pagination come from the same
            // app call, so they describe the same query.
            System.Data.DataTable data = app.GetVendorQualifiedQuantityByLB(queryJson, ref pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(JsonData.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetDeliveryNoticeByLB(Pagination pagination, string queryJson)
        {
            // Follows the same order: fetch with the ref pagination, then read its fields.
            System.Data.DataTable data = app.GetDeliveryNoticeByLB(queryJson, ref pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(JsonData.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetDeliveryNoticeType2ByLB(Pagination pagination, string queryJson)
        {
            // The JQ variant follows at GetDeliveryNoticeTypeJQ2ByLB. Note that its name places JQ
            // before the 2, unlike the chart action's name.
            System.Data.DataTable data = app.GetDeliveryNoticeType2ByLB(queryJson, ref pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(JsonData.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetDeliveryNoticeTypeJQ2ByLB(Pagination pagination, string queryJson)
        {
            // Forwards to the app method of the same name, with the same by-ref paging.
            System.Data.DataTable data = app.GetDeliveryNoticeTypeJQ2ByLB(queryJson, ref pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(JsonData.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetVendorSORQUOTATIONByLB(Pagination pagination, string queryJson)
        {
            // Paged quotation rows, in the same envelope as the other grids.
            System.Data.DataTable data = app.GetVendorSORQUOTATIONByLB(queryJson, ref pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(JsonData.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetPoJBPriceByLB(Pagination pagination, string queryJson)
        {
            // The last of the ...ByLB grid actions; it uses the same contract as GetGridJsonByLB.
            System.Data.DataTable data = app.GetPoJBPriceByLB(queryJson, ref pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(JsonData.ToJson());
        }

   
        #endregion
        #region 总
        /// <summary>
        /// 质量得分率(按月)
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetZL(string Year)
        {
            // Year is passed as a string, untouched, so the app decides how an empty or
            // non-numeric year behaves.
            var data = app.GetZL(Year);
            return Content(data.ToJson());
        }

        /// <summary>
        /// The view for the summary report. Its data comes from the parameterless actions in this
        /// region.
        /// </summary>
        public ActionResult ReportCountSum()
        {
            return View();
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetDelayOrder(string Year)
        {
            // Forwards the year to the app unchanged, like GetZL.
            var data = app.GetDelayOrder(Year);
            return Content(data.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetPoMain()
        {
            // Takes no filters; the whole result is whatever the app returns for this query.
            var data = app.GetPoMain();
            return Content(data.ToJson());
        }

        //中间表
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetGridJson(Pagination pagination, string queryJson)
        {
            // Uses the same paging envelope as the ...ByLB actions, but is served by the app's
            // GetGridJson.
            System.Data.DataTable data = app.GetGridJson(queryJson, ref pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(JsonData.ToJson());
        }
        public ActionResult GetInvCode()
        {
            // Unlike its neighbours, this action has no HttpGet or HandlerAjaxOnly attribute, so
            // MVC will bind it for any HTTP verb.
            var data = app.GetInvCode();
            return Content(data.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetNCGJE()
        {
            // This and the summary actions after it take no parameters and serialize the app
            // result directly.
            var data = app.GetNCGJE();
            return Content(data.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetYCGJE()
        {
            var data = app.GetYCGJE();
            return Content(data.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetWLCGJEZB()
        {
            // Any share or ratio in this result is computed by the app; the controller does no
            // arithmetic.
            var data = app.GetWLCGJEZB();
            return Content(data.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetGYSCGJEZB()
        {
            var data = app.GetGYSCGJEZB();
            return Content(data.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetCGJBE()
        {
            var data = app.GetCGJBE();
            return Content(data.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetCGSDZT()
        {
            // Returns the app's result for this summary figure as is.
            var data = app.GetCGSDZT();
            return Content(data.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetGYSTZ()
        {
            var data = app.GetGYSTZ();
            return Content(data.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetWLCFCGBL()
        {
            // The last summary action; it follows the same pattern as GetNCGJE.
            var data = app.GetWLCFCGBL();
            return Content(data.ToJson());
        }

        #endregion
    }
}
