/*
 * Serves the PO list screens. Two actions return views, three GET endpoints return paged grid
 * JSON, and one POST publishes records. Two POSTs export data through AsposeCell.Export, and one
 * action reports whether the logged-in user has a vendor code. Every data action hands off to the
 * POReleaseApp field. Each grid action passes Pagination by ref, so the application layer fills in
 * the counts before they are read back into the response.
 */
using System;
using AlviZo.Application;
using AlviZo.Code;
using Newtonsoft.Json;
using System.Web.Mvc;
using System.Web;
using AlviZo.Domain.Entity.BaseManage;
namespace AlviZo.Web.Areas.SRM.Controllers
{
    public class POListController : ControllerBase
    {
        /// <summary>
        /// A new POReleaseApp is created with each controller instance, and POReleaseController is
        /// backed by the same application type.
        /// </summary>
        private POReleaseApp App = new POReleaseApp();
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetPOListGridJson(Pagination pagination, string queryJson)
        {
            // Anonymous-object members are evaluated in the order written, so rows runs first and
            // updates pagination by ref; only after that are total, page and records read, which
            // is why the query must stay the first member.
            var data = new
            {
                rows = App.GetPOListGridJson(queryJson,ref pagination),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
            };
            return Content(data.ToJson());
        }
        /// <summary>
        /// 获取PO运联专用列表
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetPOlistbyYLGridJson(Pagination pagination, string queryJson)
        {
            var data = new
            {
                rows = App.GetPOlistbyYLGridJson(queryJson, ref pagination),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
            };
            return Content(data.ToJson());
        }
        /// <summary>
        /// 获取PO列表明细数据
        /// </summary>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSubGridJson(string queryJson,Pagination pagination, string WorkPoint)
        {
            var data = new
            {
                rows = App.GetSubGridJson(queryJson, ref pagination, WorkPoint),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
            };
            return Content(data.ToJson());
        }
        public ActionResult Index()
        {
            return View();
        }
        public ActionResult POlistbyYL()
        {
            return View();
        }
        /// <summary>
        /// 发布当前PO数据
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitForm(string keyValue,string WorkPoint)
        {
            var result = App.SubmitPoRelease(keyValue,WorkPoint);
            // Any positive count from SubmitPoRelease means success, while zero or a negative
            // value gives the failure message; exceptions are not caught here.
            if (result > 0)
            {
                return Success("发布成功！");
            }
            else
            {
                return Error("发布失败！");
            }
        }
        /// <summary>
        /// poList导出数据
        /// </summary>
        /// <param name="keyValue"></param>
        [HttpPost]
        public void Export(string keyValue)
        {
            // keyValue must not be null because TrimEnd is called on it directly; trailing commas
            // are stripped, so "A,B," becomes "A,B" before the export query.
            keyValue = keyValue.TrimEnd(',');
            var tableData = App.GetPOListExport(keyValue);
            AlviZo.Code.AsposeCell.Export(tableData);
        }

        [HttpPost]
        public void ExportAll(string keyValue, string ORDERNO, string STNO, string BeginDate, string EndDate, string VenCode, string VenName, string InvCode, string PersonName, string POStatus, string IsAll)
        {
            // The filter values are passed straight through as separate strings in the order the
            // App overload takes them, rather than as a queryJson string.
            var tableData = App.GetPOListExport(ORDERNO, STNO, BeginDate, EndDate, VenCode, VenName, InvCode, PersonName, POStatus,IsAll);
            AlviZo.Code.AsposeCell.Export(tableData);
        }
        /// <summary>
        /// 获取当前登录人的供应商代码
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetUserAuth()
        {
            // Only emptiness is tested here: a null or empty VenCode gives result "0", and any
            // other value, even whitespace, gives "1".
            var VenCode = OperatorProvider.Provider.GetCurrent().VenCode;
            string ResultAuth="";//结果
            if(string.IsNullOrEmpty(VenCode))//为空 不显示发布按钮
            {
                ResultAuth = "0";
            }
            else//不全为空 显示发布按钮
            {
                ResultAuth = "1";
            }
            var data = new
            {
                
                result = ResultAuth
            };
            return Content(data.ToJson());
        }
    }
}
