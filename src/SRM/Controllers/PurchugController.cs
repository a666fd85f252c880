/*
 * Handles purchasing-group records: two page views plus AJAX endpoints that save, read and delete
 * through one PurchugApp held by the controller. Save and read turn any exception into an Error
 * result carrying its message, while delete relies on the error text the app returns.
 */
using AlviZo.Code;
using AlviZo.Application.SRM;
using System;
using System.Web;
using System.Web.Mvc;

namespace AlviZo.Web.Areas.SRM.Controllers
{
    public class PurchugController : ControllerBase
    {
        private AlviZo.Application.SRM.PurchugApp App = new AlviZo.Application.SRM.PurchugApp();
        //
        // GET: /SRM/Purchug/

        public ActionResult Index()
        {
            return View();
        }


        public ActionResult PuchugAdd()
        {
            return View();
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitPURCHUGCODE(string keyValue)
        {
            try
            {
                // keyValue goes to the app unparsed, and whatever the app throws is reported by
                // the catch below.
                App.SubmitPURCHUGCODE(keyValue);
                return Success("保存成功！");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }


        // 获取PURCHUG信息
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetPurchug(string PURCHUGCODE, string WorkPoint)
        {
            try
            {
                System.Data.DataRow dr = App.GetPurchug(PURCHUGCODE, WorkPoint);
                // Reading from dr fails if the app returns no row or a column is missing, and that
                // exception also ends in the catch as an Error.
                var data = new
                {
                    PURCHUGCODE = dr["PURCHUGCODE"].ToString(),
                    PURCHUGNAME = dr["PURCHUGNAME"].ToString(),
                    PURCHUGCONECT = dr["PURCHUGCONECT"].ToString(),
                    WorkPoint = dr["WorkPoint"].ToString()
                };
                return Content(data.ToJson());
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }

        }

        /// <summary>
        /// 删除采购组
        /// </summary>
        /// <param name="keyValue">主键值</param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeletePurchug(string keyValue, string WorkPoint)
        {
            string err = App.DeletePurchug(keyValue, WorkPoint);
            // Null or empty means success, and any other text is shown as the error. Exceptions
            // from the app are not caught here.
            if (string.IsNullOrEmpty(err))
                return Success("删除成功！");
            else
                return Error(err);
        }
	}
}
