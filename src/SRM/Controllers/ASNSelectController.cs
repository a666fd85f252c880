/*
 * Serves the item lookup page for shipping notices. It reads paged item data, lot-number rows and
 * vendor lot numbers from a single ASNManageApp. It posts lot-number creation and carton deletion
 * back to the App and turns each result into Success or Error.
 */
using System;
using System.Web;
using System.Web.Mvc;
using AlviZo.Code;
using AlviZo.Domain.Entity.SRM;
using AlviZo.Application;
using System.Data;

namespace AlviZo.Web.Areas.SRM.Controllers
{
    /// <summary>
    /// ASN发布页面
    /// </summary>
    public class ASNSelectController : ControllerBase
    {
        /// <summary>
        /// A new ASNManageApp is created with each controller instance.
        /// </summary>
        ASNManageApp App = new ASNManageApp();
        #region ASN发布页面获取数据

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetInfoBySelectItemCode(Pagination pagination, string queryJson, string WorkPoint)
        {
            // Pagination goes by ref, so the total, page and records below are those set by the
            // App.
            var dt = App.GetInfoBySelectItemCode(queryJson, ref pagination,WorkPoint);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dt,
            };
            return Content(jsonData.ToJson());
        }

        public ActionResult Index()
        {
            return View();
        }

        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitForm(string POCode, string PORow, string keyValue)
        {
            int res = App.CreateItemLotNo(POCode, PORow, keyValue);
            // Success requires a positive count; 0 or less is reported as a failure.
            if (res > 0)
            {
                return Success("发布成功！");
            }
            else
            {
                return Error("发布失败！");
            }
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSubGridJsonByCreate(string POCode, string PORow)
        {
            var dt = App.GetSubGridJsonByCreate(POCode, PORow);
            var jsonData = new
            {
                rows = dt
            };
            return Content(jsonData.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetVendorLotNo(string VenCode,string WorkPoint)
        {
            DataTable dt = App.GetVendorLotNo(VenCode,WorkPoint);
            // Needs at least one row, because the first cell of row 0 is read directly.
            var jsonData = new
            {
                VendorLotNo = dt.Rows[0][0].ToString(),
            };
            return Content(jsonData.ToJson());
        }

        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteCartonNo(string keyValue)
        {
            string str = App.DeleteCartonNo(keyValue);
            // An empty string from the App means success; otherwise the string is sent back as the
            // error.
            if (string.IsNullOrEmpty(str))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(str);
            }
        }
        
        
        #endregion
    }
}
