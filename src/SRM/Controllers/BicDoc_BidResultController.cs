/*
 * Serves the bid-result and bid-course (quotation history) pages. Nine actions just return views,
 * and the rest pass BidCode, WorkPoint and row IDs to a BicDoc_BidResultApp and return its data as
 * JSON. Paged actions let the App fill pagination through an out argument and copy total, page and
 * records next to the rows. The two history-chart actions return the DataTable with no wrapper.
 * ExportAll returns no ActionResult and leaves the output to AsposeCell.Export.
 */
using AlviZo.Application.SRM;
using AlviZo.Code;
using System.Data;
using System.Web.Mvc;

namespace AlviZo.Web.Areas.SRM.Controllers
{
    public class BicDoc_BidResultController : ControllerBase
    {
        /// <summary>
        /// One App per controller instance; with the usual per-request controllers, each request
        /// gets its own.
        /// </summary>
        BicDoc_BidResultApp App = new BicDoc_BidResultApp();
        // GET: SRM/BicDoc_BidResult
        public ActionResult BidResult()
        {
            return View();
        }

        // GET: SRM/BicDoc_BidResult
        public ActionResult BidResultAdd()
        {
            return View();
        }

        public ActionResult BidResultDetail()
        {
            return View();
        }

        #region 投标过程

        public ActionResult BidCourse()
        {
            return View();
        }

        public ActionResult BidCourseAdd()
        {
            return View();
        }

        public ActionResult BidCourseDetail()
        {
            return View();
        }

        public ActionResult BidCourseSearch()
        {
            return View();
        }

        public ActionResult BidCourseHistory()
        {
            return View();
        }
        public ActionResult BidCourseZSum()
        {
            return View();
        }



        #endregion 投标过程


        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSubGridJsonResult(Pagination pagination, string BidCode, string WorkPoint)
        {
            // The App takes BidCode and WorkPoint first and pagination last as out, the reverse of
            // the action's parameter order. The bound pagination is replaced, not forwarded.
            DataTable dt = App.GetSubGridJsonResult(BidCode, WorkPoint, out pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dt
            };
            return Content(JsonData.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSubGridJson(Pagination pagination, string BidCode)
        {
            // No WorkPoint is passed here, unlike GetSubGridJsonResult, so the App query is keyed
            // by BidCode alone.
            DataTable dt = App.GetSubGridJson(BidCode, out pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dt
            };
            return Content(JsonData.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetICSBidDocInfo(string BidCode, string WorkPoint)
        {
            // Single-record reply: rows holds whatever the App returns for this BidCode and
            // WorkPoint, with no paging fields.
            var data = App.GetICSBidDocInfo(BidCode, WorkPoint);
            var JsonData = new
            {
                rows = data
            };
            return Content(AlviZo.Code.Json.ToJson(JsonData));
        }


        #region 招标结果


        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGrid(Pagination pagination, string queryJson)
        {
            // The result list is filtered by the raw queryJson string, which the action passes on
            // without parsing.
            var data = App.GetGrid(queryJson, out pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(AlviZo.Code.Json.ToJson(JsonData));
        }
        #endregion 招标结果

        #region 报价过程
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridCourse(Pagination pagination, string queryJson)
        {
            // Same shape as GetGrid but calls the App's course (quotation process) list query.
            var data = App.GetGridCourse(queryJson, out pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(AlviZo.Code.Json.ToJson(JsonData));
        }
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSubGridJsonCourse(Pagination pagination, string BidCode, string WorkPoint)
        {
            // Course sub-grid for one BidCode and WorkPoint; the paging values come from the App
            // through out.
            DataTable dt = App.GetSubGridJsonCourse(BidCode,WorkPoint, out pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dt
            };
            return Content(JsonData.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetBidCourseInfo(string BidCode,string WorkPoint,string ID)
        {
            // ID narrows the course info to one record within BidCode and WorkPoint. The reply has
            // only the rows property.
            var data = App.GetBidCourseInfo(BidCode, WorkPoint, ID);
            var JsonData = new
            {
                rows = data
            };
            return Content(AlviZo.Code.Json.ToJson(JsonData));
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSubGridJsonCourseInfo(Pagination pagination, string BidCode, string WorkPoint, string ID)
        {
            // Adds ID to the BidCode and WorkPoint keys before the out pagination, giving the
            // course detail grid.
            DataTable dt = App.GetSubGridJsonCourseInfo(BidCode, WorkPoint, ID, out pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dt
            };
            return Content(JsonData.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult BidResultINVENTORY(Pagination pagination, string BidCode, string WorkPoint)
        {
            // Item rows of a bid result, keyed by BidCode and WorkPoint, paged through out.
            DataTable dt = App.BidResultINVENTORY(BidCode, WorkPoint, out pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dt
            };
            return Content(JsonData.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult BidResultVendor(Pagination pagination, string BidCode, string WorkPoint)
        {
            // Vendor rows of a bid result, with the same keys and paging pattern as
            // BidResultINVENTORY.
            DataTable dt = App.BidResultVendor(BidCode, WorkPoint, out pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dt
            };
            return Content(JsonData.ToJson());
        }


        /// <summary>
        /// 投标过程历史查询绘制图标
        /// </summary>
        /// <param name="BidCode"></param>
        /// <param name="WorkPoint"></param>
        /// <param name="ID"></param>
        /// <param name="InvCode"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult BidCourseHistoryInfoCahrs(string BidCode, string WorkPoint, string ID, string InvCode)
        {
            // InvCode picks one item's history from the BidCode, WorkPoint and ID scope. The table
            // is serialized directly, with no paging wrapper, for the chart.
            DataTable dt = App.BidCourseHistoryInfoCahrs(BidCode, WorkPoint, ID, InvCode);
            return Content(AlviZo.Code.Json.ToJson(dt));
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult BidCourseHistoryInfoInvCode(string BidCode, string WorkPoint, string ID)
        {
            // Uses the same BidCode, WorkPoint and ID keys as BidCourseHistoryInfoCahrs but
            // without InvCode, and also returns the table unwrapped.
            DataTable dt = App.BidCourseHistoryInfoInvCode(BidCode, WorkPoint, ID);
            return Content(AlviZo.Code.Json.ToJson(dt));
        }
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult BidCourseHistoryInfo(Pagination pagination, string BidCode, string WorkPoint, string InfoID, string BDID)
        {
            // InfoID and BDID are forwarded in that order after WorkPoint. The paging values in
            // the reply come from the App.
            DataTable dt = App.BidCourseHistoryInfo(BidCode, WorkPoint, InfoID, BDID, out pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dt
            };
            return Content(JsonData.ToJson());
        }

        #endregion 报价过程




        /// <summary>
        /// 导出报表
        /// </summary>
        /// <param name="BidCode"></param>
        /// <param name="BeginDate"></param>
        /// <param name="EndDate"></param>
        /// <param name="selShow"></param>
        [HttpPost]
        public void ExportAll(string BidCode, string BeginDate, string EndDate, string selShow)
        {
            // The date bounds and selShow reach the App as raw strings; the action neither parses
            // nor checks them.
            DataTable dt = App.ExportAll(BidCode, BeginDate, EndDate, selShow);
            // The action returns void, so the client receives only what AsposeCell.Export writes.
            AsposeCell.Export(dt);
        }




    }
}
