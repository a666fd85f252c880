/*
 * Backs the PO release screens for purchasing, with parallel actions for outsourced (WeiWai)
 * orders and for the full-query (ByBB) view. GET actions return paged grid JSON for header and
 * detail rows, and POST actions publish, cancel publishing or save remarks. Further GETs return
 * column data and the result of a delivery-notice check. Every action forwards to the single
 * POReleaseApp field and wraps its result as grid JSON, as a plain result object, or through
 * Success and Error. The grid actions pass Pagination by ref, so the application layer sets total,
 * page and records before the response reads them.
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
    public class POReleaseController : ControllerBase
    {
        /// <summary>
        /// There is one POReleaseApp per controller instance, shared by all actions;
        /// POListController uses the same type, so both controllers call the same SubmitPoRelease.
        /// </summary>
        private POReleaseApp App = new POReleaseApp();
        /// <summary>
        /// 采购版获取列表数据
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJson(Pagination pagination, string queryJson)
        {
            // rows is evaluated before the paging fields, so GetGridJson has already updated
            // pagination by ref when total, page and records are copied; reordering these members
            // would send the counts as they were before the query.
            var data = new
            {
                rows = App.GetGridJson(queryJson,ref pagination),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
            };
            return Content(data.ToJson());
        }

        /// <summary>
        /// 全量查询版获取列表数据
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJsonByBB(Pagination pagination, string queryJson)
        {
            // This is the full-query version of the list, and its paging values are filled in by
            // ref exactly as in GetGridJson.
            var data = new
            {
                rows = App.GetGridJsonByBB(queryJson, ref pagination),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
            };
            return Content(data.ToJson());
        }

        /// <summary>
        /// 采购版获取委外列表数据
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJsonWeiWai(Pagination pagination, string queryJson)
        {
            var data = new
            {
                rows = App.GetGridJsonWeiWai(queryJson, ref pagination),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
            };
            return Content(data.ToJson());
        }

        /// <summary>
        /// 全量查询版获取委外列表数据
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJsonWeiWaiByBB(Pagination pagination, string queryJson)
        {
            var data = new
            {
                rows = App.GetGridJsonWeiWaiByBB(queryJson, ref pagination),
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
        public ActionResult GetSubGridJson(string POCode, Pagination pagination,string WorkPoint)
        {
            // This action takes POCode as the key but calls the same App.GetSubGridJson overload
            // that POListController calls with queryJson, so the code takes the place of that
            // query string.
            var data = new
            {
                rows = App.GetSubGridJson(POCode,ref pagination, WorkPoint),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
            };
            return Content(data.ToJson());
        }
        /// <summary>
        /// 获取委外列表明细数据
        /// </summary>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSubGridJsonWW(string OOCode, Pagination pagination,string WorkPoint)
        {
            // Detail rows for an outsourced order are keyed by OOCode instead of POCode, and
            // paging works the same way as in the other grids.
            var data = new
            {
                rows = App.GetSubGridJsonWW(OOCode,ref pagination, WorkPoint),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
            };
            return Content(data.ToJson());
        }
        /// <summary>
        /// 查询版PO列表
        /// </summary>
        /// <returns></returns>
        public ActionResult IndexByBB()
        {
            return View();
        }
        public ActionResult Index()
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
            var result = App.SubmitPoRelease(keyValue, WorkPoint);
            // The rule matches the list page: a positive return means published, zero or negative
            // means failure, and exceptions propagate.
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
        /// 采购版 取消
        /// </summary>
        /// <param name="keyValue"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult CeanlSubmitForm(string keyValue, string WorkPoint)
        {
            // Cancelling takes the same keyValue and WorkPoint pair as publishing, and success
            // again depends only on a positive count.
            var result = App.CeanlSubmitForm(keyValue, WorkPoint);
            if (result > 0)
            {
                return Success("取消发布成功！");
            }
            else
            {
                return Error("取消发布失败！");
            }
        }
        /// <summary>
        /// 发布当前委外PO数据
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitFormWeiWai(string keyValue, string WorkPoint)
        {
            // This is the only publish or cancel action that catches exceptions; the exception
            // message is appended to the failure text, so an error raised in SubmitFormWeiWai
            // reaches the client as "发布失败," followed by that message.
            try
            {
                var result = App.SubmitFormWeiWai(keyValue,WorkPoint);
                if (result > 0)
                {
                    return Success("发布成功！");
                }
                else
                {
                    return Error("发布失败！");
                }
            }catch(Exception ex)
            {
                return Error("发布失败,"+ex.Message);
            }
        }
        /// <summary>
        /// 采购版 委外取消
        /// </summary>
        /// <param name="keyValue"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult CeanlSubmitFormWeiWai(string keyValue, string WorkPoint)
        {
            // Unlike SubmitFormWeiWai, this action has no try/catch, so an exception from the
            // cancel call is not turned into an Error response here.
            var result = App.CeanlSubmitFormWeiWai(keyValue, WorkPoint);
            if (result > 0)
            {
                return Success("取消发布成功！");
            }
            else
            {
                return Error("取消发布失败！");
            }
        }
        /// <summary>
        /// 判断此行是否生成发货通知
        /// </summary>
        /// <param name="POCode"></param>
        /// <param name="PORow"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult CheckIsAgaion(string POCode, string PORow)
        {
            // TrimEnd removes all trailing commas from each argument, so "P1,P2,," becomes
            // "P1,P2"; neither argument may be null because TrimEnd is called on it directly.
            POCode = POCode.TrimEnd(',');
            PORow = PORow.TrimEnd(',');
            // The check result is returned unchanged under a result property rather than through
            // Success or Error, so the caller reads its value directly.
            var data = new
            {
                result = App.CheckIsAgaion(POCode,PORow)
            };
            return Content(data.ToJson());
        }

        /// <summary>
        /// 查询动态列 暂时未用
        /// </summary>
        /// <param name="BeginTime"></param>
        /// <param name="EndTime"></param>
        /// <returns></returns>
        [HttpGet]
        public ActionResult SelectColumnName(string BeginTime, string EndTime)
        {
            // Unlike the grid actions, this endpoint has no HandlerAjaxOnly attribute and
            // serialises the App result directly, with no paging fields.
            var data = App.SelectColumnName(BeginTime, EndTime);
            return Content(data.ToJson());
        }

        /// <summary>
        /// 查询动态列 暂时未用
        /// </summary>
        /// <param name="BeginTime"></param>
        /// <param name="EndTime"></param>
        /// <returns></returns>
        [HttpGet]
        public ActionResult SelectTableColumnName(string BeginTime, string EndTime)
        {
            // This follows SelectColumnName: the raw App result is serialised with no wrapper.
            var data = App.SelectTableColumnName(BeginTime, EndTime);
            return Content(data.ToJson());
        }

        /// <summary>
        /// 获取列表明细数据(PO列表使用)
        /// </summary>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSubGridJsonBYBB(string POCode, Pagination pagination, string WorkPoint)
        {
            // The ByBB detail grids call their own App methods but return the same rows, total,
            // page and records shape as the purchasing-side grids.
            var data = new
            {
                rows = App.GetSubGridJsonBYBB(POCode, ref pagination, WorkPoint),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
            };
            return Content(data.ToJson());
        }

        /// <summary>
        /// 获取委外列表明细数据(PO列表使用)
        /// </summary>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSubGridJsonWWByBB(string OOCode, Pagination pagination, string WorkPoint)
        {
            var data = new
            {
                rows = App.GetSubGridJsonWWByBB(OOCode, ref pagination, WorkPoint),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
            };
            return Content(data.ToJson());
        }

        /// <summary>
        /// 采购版 备注
        /// </summary>
        /// <param name="keyValue"></param>
        /// <param name="Type"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult SaveRemark(string keyValue, string Type)
        {
            var data = App.SaveRemark(keyValue, Type);
            // SaveRemark reports problems by returning text: any non-empty string is shown as the
            // error, while null or an empty string means the save succeeded.
            if (!string.IsNullOrEmpty(data))
            {
                return Error(data);
            }
            return Success("保存成功！");
        }
    }
}
