/*
 * Lists receipt lines through one view, a paged grid endpoint and an Excel export, each delegating
 * to a RCVListApp. The class derives from Controller directly rather than ControllerBase.
 */
using AlviZo.Application.SRM;
using AlviZo.Code;
using System;
using System.Data;
using System.Web;
using System.Web.Mvc;

namespace AlviZo.Web.Areas.SRM.Controllers
{
    public class RCVListController : Controller
    {
        private RCVListApp App = new RCVListApp();
        //
        // GET: /SRM/RCVList/

        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// 获取RcvLine明细
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetRcvLineSubGridJson(Pagination pagination, string queryJson)
        {
            // Passed by ref, so the app reads the page settings bound from the request and writes
            // totals back into the same object.
            DataTable dt = App.GetRcvLineSubGridJson(queryJson, ref pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dt,
            };
            return Content(JsonData.ToJson());
        }

        /// <summary>
        /// 导出
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public void ExportRcvLineAll(string cPOID, string cCode, string PurOper, string Code, string BeginDate, string EndDate, string IsReceive, string VenName )
        {
            // The filters are passed by position and must stay in the order the app's signature
            // expects.
            DataTable dt = App.ExportRcvLineAll(cPOID, cCode, PurOper, Code, BeginDate, EndDate, IsReceive, VenName);
            AsposeCell.Export(dt);
        }
	}
}
