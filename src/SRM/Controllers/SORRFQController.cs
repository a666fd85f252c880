/*
 * Serves the request-for-quotation pages and their JSON data. View actions only return views. List
 * and detail actions pass filter strings, and usually a Pagination by reference, to one
 * RFQManagerApp and serialize what comes back. Publish, close and delete take a JSON string from a
 * POST and return the app's reply as it stands. The comparison-sheet actions are keyed by rfqcode
 * and workpoint, and some also by item and vendor codes.
 */
using AlviZo.Application.SRM;
using AlviZo.Code;
using System;
using System.Web;
using System.Web.Mvc;
using System.Data;

namespace AlviZo.Web.Areas.SRM.Controllers
{
    public class SORRFQController : Controller
    {
        //
        // GET: /SRM/SORRFQ/
        private RFQManagerApp app = new RFQManagerApp();

        public ActionResult Index()
        {
            return View();
        }

        public ActionResult RFQProcessSearch()
        {
            return View();
        }


        public ActionResult RFQProcessSearchDetail()
        {
            return View();
        }


        public ActionResult SORRFQSearchItem()
        {
            return View();

        }

        #region 列表
        /// <summary>
        /// 加载表格
        /// </summary>
        /// <param name="pagination"></param>
        /// <returns></returns>
        public ActionResult GetGridJson(Pagination pagination, string JSON)
        {
            // Pagination is passed by ref so the app call can set total, page and records. They
            // are read only after the call, so building jsonData before it would send the values
            // the client posted.
            var data = app.GetGridJson(JSON, ref pagination);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data,
            };
            // The result has the keys total, page, records and rows, which is the grid paging
            // layout used by the other list actions here.
            return Content(jsonData.ToJson());
        }

        #endregion
        /// <summary>
        /// The publish, close and delete actions accept only POST with an antiforgery token. Each
        /// returns the app's string directly as content, with no success or error wrapping added
        /// here.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Publish(string json)
        {
            return Content(app.Publish(json));
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Close(string json)
        {
            return Content(app.Close(json));
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DELETE(string json)
        {
            return Content(app.delete(json));
        }

        #region RFQ询价单

        /// <summary>
        /// 比价表的供应商列
        /// </summary>
        public ActionResult SelectSORRFQColumnName(string rfqcode,string workpoint)
        {
            // The table is serialized as a plain array, without the paging envelope the grid
            // actions use.
            DataTable dtColumns = app.SelectSORRFQColumnName(rfqcode, workpoint);
            return Content(dtColumns.ToJson());
        }


        /// <summary>
        /// 询价单明细汇总(含最低报价)
        /// </summary>
        [HttpGet]
        public ActionResult GetListSORRFQGridJsonTOZSUM(Pagination pagination, string rfqcode, string workpoint)
        {
            DataTable dt = app.GetListSORRFQGridJsonTOZSUM(rfqcode, workpoint, ref pagination);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dt
            };
            return Content(jsonData.ToJson());
        }


        ///  <summary>
        /// 询价单物料的各供应商报价
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetSubGridJsonCourseInfoSORRFQ(Pagination pagination, string rfqcode, string workpoint, string ITEMCODE)
        {

            // Narrows the quotation to one material by adding ITEMCODE to rfqcode and workpoint.
            // Paging values come back through the ref argument.
            DataTable dt = app.GetSubGridJsonCourseInfoSORRFQ(rfqcode, workpoint, ITEMCODE, ref pagination);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dt
            };
            return Content(jsonData.ToJson());
        }



        ///  <summary>
        /// 历史价格详细
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult SORRFQHistoryInfo(Pagination pagination, string rfqcode, string workpoint, string ITEMCODE, string VENDORCODE)
        {

            DataTable dt = app.SORRFQHistoryInfo(rfqcode, workpoint, ITEMCODE, VENDORCODE, ref pagination);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dt
            };
            return Content(jsonData.ToJson());
        }



        ///  <summary>
        /// 历史价图形
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult SORRFQCourseHistoryInfoCahrs(string rfqcode, string workpoint, string ITEMCODE)
        {

            // Takes no Pagination, so the whole table goes back as one JSON array.
            DataTable dt = app.SORRFQCourseHistoryInfoCahrs(rfqcode, workpoint, ITEMCODE);
            return Content(dt.ToJson());
        }




        #endregion


        #region 导出SORRFQ询价单
        /// <summary>
        /// 导出

        /// </summary>
        [HttpPost]
        public void Export(string rfqcode, string workpoint, Pagination pagination)
        {
            // The action returns no ActionResult, so the response body comes only from what
            // AsposeCell.Export does with the table.
            DataTable dt = app.GetPOListExport(rfqcode, workpoint, ref pagination);
            AsposeCell.Export(dt);
        }

        #endregion
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GettPerson(string rfqno, string workpoint)
        {
            // This parameter is named rfqno, not rfqcode as in the other actions, so the client
            // must send that name.
            DataTable dt = app.GettPerson(rfqno, workpoint);
            return Content(dt.ToJson());
        }


        #region 询价单明细

        /// <summary>
        ///  RFQ查询价单
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetSubGridJson(string RFQCODE, Pagination pagination, string WorkPoint)
        {
            // The argument order differs from the other app calls: pagination comes second and
            // WorkPoint last.
            DataTable dt = app.GetSubGridJson(RFQCODE, ref pagination, WorkPoint);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dt
            };
            return Content(jsonData.ToJson());
        }
        #endregion
    }
}
