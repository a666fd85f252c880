/*
 * Backs the item-selection page for delivery notes, using CAManageApp like the add page. It lists
 * selectable items with paging for a work point, creates item lots, returns a vendor's lot number
 * and deletes carton numbers. Replies call AlviZo.Code.Json.ToJson directly instead of the ToJson
 * extension, which gives the same total/page/records/rows shape.
 */
namespace AlviZo.Web.Areas.SRM.Controllers
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Web;
    using System.Web.Mvc;
    using AlviZo.Application;
    using AlviZo.Code;
    using AlviZo.Data;
    using AlviZo.Data.Extensions;
    using NPOI.HSSF.UserModel;
    using NPOI.HPSF;
    using NPOI.POIFS.FileSystem;
    using NPOI.XSSF.UserModel;
    using NPOI.Util;
    using System.Web.UI.WebControls;
    using System.Transactions;
    using log4net;



    public class CASelectController : AlviZo.Web.ControllerBase
    {
        private CAManageApp App = new CAManageApp();

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetInfoBySelectItemCode(Pagination pagination, string queryJson, string WorkPoint)
        {
            // WorkPoint is passed separately from queryJson. pagination is passed by ref, so the
            // reply carries the counts the query produced.
            DataTable dtData = App.GetInfoBySelectItemCode(queryJson, ref pagination, WorkPoint);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dtData,
            };
            return Content(AlviZo.Code.Json.ToJson(jsonData));
        }

        public ActionResult Index()
        {
            return View();
        }

        [HttpPost]
        [HandlerAjaxOnly(false)]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitForm(string POCode, string PORow, string keyValue)
        {
            // A positive count from CreateItemLotNo is success. Zero or less reports failure.
            int iResult = App.CreateItemLotNo(POCode, PORow, keyValue);
            if (iResult > 0)
            {
                return Success("发布成功！");
            }
            else
            {
                return Error("发布失败！");
            }
        }

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetSubGridJsonByCreate(string POCode, string PORow)
        {
            // Not paged, so only the rows go back to the client.
            DataTable dt = App.GetSubGridJsonByCreate(POCode, PORow);
            var jsonData = new
            {
                rows = dt
            };
            return Content(AlviZo.Code.Json.ToJson(jsonData));
        }

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetVendorLotNo(string VenCode, string WorkPoint)
        {
            // Reads the first cell of the first row, so the lookup must return at least one row.
            DataTable dt = App.GetVendorLotNo(VenCode, WorkPoint);
            var jsonData = new
            {
                records = dt.Rows[0][0].ToString(),
            };
            return Content(AlviZo.Code.Json.ToJson(jsonData));
        }

        [HttpPost]
        [HandlerAjaxOnly(false)]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteCartonNo(string keyValue)
        {
            // An empty or null string means the carton numbers in keyValue were deleted. Any other
            // text is shown to the user as the error.
            string result = App.DeleteCartonNo(keyValue);
            if (string.IsNullOrEmpty(result))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(result);
            }

        }

    }
}
