/*
 * Serves the comparison-sheet screens of the SRM area: five actions only return views, and the
 * rest pass requests on to one ComparisonApp instance. Each grid action hands its filters to the
 * app, which fills a Pagination through an out parameter. The action then wraps total, page and
 * records with the rows into a JSON string for the client grid. The three POST actions require an
 * anti-forgery token and read an empty reply from the app as success, turning any other text into
 * an error response.
 */
using AlviZo.Application.SRM;
using AlviZo.Code;
using System;
using System.Web;
using System.Web.Mvc;

namespace AlviZo.Web.Areas.SRM.Controllers
{
    public class ComparisonController : ControllerBase
    {
        /// <summary>
        /// One app object per controller instance; MVC builds a new controller for each request, so
        /// it is not shared between requests.
        /// </summary>
        ComparisonApp App = new ComparisonApp();
        //
        // GET: /SRM/Comparison/
        //视图
        public ActionResult Index()
        {
            return View();
        }

        //确认比价单
        public ActionResult ComPricelist()
        {
            return View();
        }
        //确认比价单
        public ActionResult CompPrice()
        {
            return View();
        }
        public ActionResult SelectPrice()
        {
            return View();
        }
        //审核比价单
        public ActionResult AuditComPrice()
        {
            return View();
        }

        #region 获取数据
        //查询条件1
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetGridJson(Pagination pagination, string queryJson)
        {
            // The pagination bound from the request is overwritten through the out argument before
            // it is read, so the paging fields below hold only what the app assigns.
            var data = App.GetGridJson(queryJson,out pagination);
           
            // Grid payload shape: paging counters from the out pagination next to the rows,
            // serialized by ToJson and sent as plain content.
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data,
            };
            return Content(JsonData.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetGridPrice(Pagination pagination, string queryJson)
        {
            var data = App.GetGridPrice(queryJson, out pagination);

            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data,
            };
            return Content(JsonData.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        //查询条件2
        public ActionResult GetGridMaterial(Pagination pagination, string ITEMCODE, string VenCode, string RFQCODE)
        {
            // Filters arrive as three separate codes instead of a JSON query, and the out
            // pagination comes first in this app call.
            var data = App.GetGridMaterial(out pagination, ITEMCODE, VenCode, RFQCODE);

            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data,
            };
            return Content(JsonData.ToJson());
        }

        [HttpPost]
        [HandlerAjaxOnly(false)]
        [ValidateAntiForgeryToken]
        public ActionResult UpdateCompareCode(string keyValue,string DeleteFlag)
        {
            // Only keyValue reaches the app; a null, empty or whitespace-only reply is reported as
            // sent for signing.
            string strResult = App.UpdateCompareCode(keyValue);
            if (string.IsNullOrWhiteSpace(strResult))
                return Success("送签成功！");
            else
                return Error(strResult);
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetSelectPrice(Pagination pagination, string COMPARECODE)
        {
            var data = App.GetSelectPrice(COMPARECODE, out pagination);

            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data,
            };
            return Content(JsonData.ToJson());
        }
        [HttpPost]
        [HandlerAjaxOnly(false)]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteCOMPARECODE(string keyValue)
        {
            string strResult = App.DeleteCOMPARECODE(keyValue);
            // Uses IsNullOrEmpty, so a whitespace-only reply is treated as an error message here,
            // unlike the two POST actions that use IsNullOrWhiteSpace.
            if (string.IsNullOrEmpty(strResult))
                return Success("删除成功！");
            else
                return Error(strResult);
        }

        [HttpPost]
        [HandlerAjaxOnly(false)]
        [ValidateAntiForgeryToken]
        public ActionResult AuditCompareCode(string COMPARECODE,string VENDORCODE)
        {
            // Both the sheet code and the chosen vendor code go to the app; a blank reply counts
            // as a successful audit.
            string strResult = App.AuditCompareCode(COMPARECODE, VENDORCODE);
            if (string.IsNullOrWhiteSpace(strResult))
                return Success("审核成功！");
            else
                return Error(strResult);
        }
        #endregion
    }
}
