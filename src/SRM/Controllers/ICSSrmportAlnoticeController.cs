/*
 * Handles the announcement pages: view actions render the list, add and update screens, and the
 * data actions forward to one ICSSrmportAlnoticeApp created with the controller. Reads return JSON
 * text, and the grid uses the by-ref Pagination contract. Submit, delete and import map the app's
 * outcome onto Success or Error. Submit and import report failure only by throwing, and the
 * exception message goes back to the caller. Delete reports failure by returning non-blank text.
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
    public class ICSSrmportAlnoticeController : ControllerBase
    {
        private ICSSrmportAlnoticeApp App = new ICSSrmportAlnoticeApp();
        #region 视图
        public ActionResult AnnouncementIssued()
        {
            return View();
        }
        public ActionResult AnnouncementIssuedAdd()
        {
            return View();
        }
        public ActionResult AnnouncementIssuedUpdate()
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
            // The ref call comes first so that the envelope below carries the counts the app wrote
            // back.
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
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetNOTICETYPE()
        {
            // Takes no parameters; it returns the app's list of notice types as JSON.
            var data = App.GetNOTICETYPE();
            return Content(data.ToJson());
        }
        /// <summary>
        /// 保存方法
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly(false)]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitSrmportAlnotice(string keyValue, string ID)
        {
            try
            {
                // Both strings are forwarded unchanged. Success is assumed unless the call throws.
                App.SubmitSrmportAlnotice(keyValue,ID);
                return Success("保存成功！");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
        /// <summary> 
        /// 删除数据
        /// </summary>
        /// <param name="keyValue">主键</param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly(false)]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteSrmportAlnotice(string keyValue)
        {
            var data = App.DeleteSrmportAlnotice(keyValue);
            // A blank result means the delete succeeded. Any other text produces a fixed failure
            // message, and the returned text itself is discarded.
            if (string.IsNullOrWhiteSpace(data))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error("删除失败");
            }
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult ICSSrmportAlnoticeByCreate(string NoticeID)
        {
            // Returns the app result under a single rows key, with no total or page fields.
            var data = App.ICSSrmportAlnoticeByCreate(NoticeID);
            var JsonData = new
            {
                rows = data
            };
            return Content(JsonData.ToJson());
        }
 #endregion

        /// <summary>
        /// 从U8导入采购订单与委外订单
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ImportOrder()
        {
            try{
                // The import takes no input from the request. Any exception from it is caught and
                // its message returned, so a partial import surfaces only as that message.
                App.ImportOrder();
                return Success("成功");
            }
            catch(Exception ex){
                return Error(ex.Message);
            }
        }
    }
}
