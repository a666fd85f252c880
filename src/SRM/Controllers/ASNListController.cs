/*
 * Serves the ASN list page. The grid actions pass the query JSON and paging state to ASNManageApp
 * and return the rows, with paging totals, as JSON. The export actions fetch a DataTable from the
 * same App and pass it to AsposeCell.Export.
 */
using System.Data;
using System.Web.Mvc;
using AlviZo.Code;
using AlviZo.Application;

namespace AlviZo.Web.Areas.SRM.Controllers
{
    public class ASNListController : ControllerBase
    {
        /// <summary>
        /// A single App instance is created with each controller object and shared by every action.
        /// </summary>
        private ASNManageApp App = new ASNManageApp();
        

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetASNListGridJson(Pagination pagination, string queryJson)
        {
            // Pagination goes in by ref, so total, page and records are read only after the App
            // call has had its chance to set them.
            var data = App.GetASNListGridJson(queryJson, ref pagination);
            var jsonData = new
            {
                rows = data,
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(jsonData.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetSubGridJson(string queryJson, Pagination pagination, string WorkPoint)
        {
            var data = App.GetSubGridJson(queryJson, ref pagination, WorkPoint);
            var jsonData = new
            {
                rows = data,
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(jsonData.ToJson());
        }

        public ActionResult Index()
        {
            return View();
        }
        #region 导出
        [HttpPost]
        public void Export(string keyValue)
        {
            // Trailing commas are stripped, so "A1,A2," becomes "A1,A2"; a null keyValue throws
            // here before the App is reached.
            keyValue = keyValue.TrimEnd(',');

            DataTable dataTable = App.GetASNListExport(keyValue);
            AsposeCell.Export(dataTable);
        }

        [HttpPost]
        public void ExportAll(string keyValue,string ORDERNO, string STNO, string BeginDate, string EndDate, string VenCode, string VenName, string VenderLotNO, string IsReceive)
        {
            // Here the rows are chosen by the separate filter fields passed in, not by a list of
            // selected keys.
            var dataTable = App.GetASNListExport(ORDERNO, STNO, BeginDate, EndDate, VenCode, VenName, VenderLotNO, IsReceive);
            AsposeCell.Export(dataTable);
        }
        #endregion
    }
}
