/*
 * Handles the internal message pages: three view actions render the list, add and update screens,
 * and the rest forward to one ICSSrmMessageApp created with the controller. Listing uses the
 * by-ref Pagination contract, in which the app fills the counts before the response is built.
 * Delete and save turn the app's outcome into Success or Error results.
 */
using AlviZo.Application.SRM;
using AlviZo.Code;
using AlviZo.Domain.Entity.BaseManage;
using AlviZo.Domain.Entity.OrganizationManage;
using AlviZo.Application.OrganizationManage;
using AlviZo.Domain.Entity.AuthorizeManage;
using AlviZo.Web.Controllers;
using System;
using System.Web.Mvc;

namespace AlviZo.Web.Areas.SRM.Controllers
{
    /// <summary>
    /// Paging, saving and deleting of internal messages.
    /// </summary>
    public class ICSSrmMessageController : ControllerBase
    {
        private ICSSrmMessageApp App = new ICSSrmMessageApp();
        // GET: /SRM/ICSSrmMessage/
        #region 视图功能
        public ActionResult MessageManagement()
        {
            return View();
        }
        public ActionResult MessageManagementAdd()
        {
            return View();
        }

        public ActionResult MessageManagementUpdate()
        {
            return View();
        }
        #endregion


        #region 获取数据
        /// <summary>
        /// 查看列表数据
        /// </summary>
        /// <param name="pagination">加载大小</param>
        /// <param name="queryJson">查询条件</param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetGridJson(Pagination pagination, string queryJson)
        {
            // The app fills pagination through ref. Only after this returns are its total and
            // records worth reading.
            var data = App.GetGridJson(queryJson, ref pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data,
            };
            return Content(JsonData.ToJson());
        }
        /// <summary> 
        /// 删除数据
        /// </summary>
        /// <param name="keyValue">主键</param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly(false)]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteICSSrmMessage(string keyValue)
        {
            var data = App.DeleteICSSrmMessage(keyValue);
            // The app reports a delete by returning text. Null, empty or whitespace counts as
            // success. Any other text produces the fixed failure message, so the app's own text
            // never reaches the caller.
            if (string.IsNullOrWhiteSpace(data))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error("删除失败");
            }
        }
        /// <summary>
        /// 保存方法
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitICSSrmMessage(string keyValue)
        {
            try
            {
                // The save returns nothing to check, so success is assumed unless SaveDetail
                // throws. If it throws, the exception message is returned through Error.
                App.SaveDetail(keyValue);
                return Success("保存成功！");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult ICSICSSrmMessageByCreate(string MESSAGEID)
        {
            // Wraps the app result under rows only, with no paging fields. MESSAGEID is forwarded
            // as bound, and is null if absent from the request.
            var data = App.ICSICSSrmMessageByCreate(MESSAGEID);
            var JsonData = new
            {
                rows = data
            };
            return Content(JsonData.ToJson());
        }
        #endregion
    }
}
