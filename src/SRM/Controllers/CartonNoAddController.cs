/*
 * Serves the carton-number pages. It reads grids, vendors and new carton numbers from a
 * CartonNoManageApp and posts saves, lot-number creation and deletes back to it. Paged reads pass
 * Pagination by ref and return the figures the App leaves in it. Writes report Success on a
 * positive count or an empty string. Deletes marked by DeleteFlag run only when the flag is "1"
 * and otherwise still return success. Some inputs arrive wrapped or with trailing commas and are
 * trimmed before use.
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
    public class CartonNoAddController : ControllerBase
    {
        /// <summary>
        /// A new CartonNoManageApp is created with each controller instance.
        /// </summary>
        CartonNoManageApp App = new CartonNoManageApp();
        #region ASN发布页面获取数据

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJson(Pagination pagination, string queryJson)
        {
            // Pagination goes by ref, so the paging figures below reflect the App's query.
            var dt = App.GetGridJson(queryJson, ref pagination);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dt,
            };
            return Content(jsonData.ToJson());
        }


        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSubGridJson(string queryJson, string CartonNo, Pagination pagination)
        {
            // Lines are looked up by CartonNo alone and paged through the same ref Pagination.
            var dt = App.GetSubGridJson(CartonNo, ref pagination);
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

        public ActionResult Form()
        {
            return View();
        }

        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitForm(string POCode, string PORow, string keyValue)
        {
            int res = App.CreateItemLotNo(POCode, PORow, keyValue);
            // Only a positive count means success; 0 or less returns the failure message.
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
            DataTable dt = App.GetVendorLotNo(VenCode, WorkPoint);
            // Reads row 0, column 0, so an empty result table throws instead of returning a value.
            var jsonData = new
            {
                VendorLotNo = dt.Rows[0][0].ToString(),
            };
            return Content(jsonData.ToJson());
        }
       
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteItemLot(string keyValue)
        {
            string str = App.DeleteItemLot(keyValue);
            // An empty string means deleted; anything else is the error text.
            if (string.IsNullOrEmpty(str))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(str);
            }
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetVendor()
        {
            var dt = App.GetVendor();
            return Content(dt.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetCartonNo(string WorkPoint)
        {
            string str = App.GetCartonNo(WorkPoint);
            // The logged-in operator's VenCode is returned with the new carton number.
            var jsonData = new
            {
                CartonNo = str,
                VenCode = OperatorProvider.Provider.GetCurrent().VenCode
            };
            return Content(jsonData.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetCartonNoByPerson(string VenCode,string WorkPoint)
        {
            // The vendor comes from the caller here instead of from the current operator.
            string str = App.GetCartonNoByPerson(VenCode,WorkPoint);
            var jsonData = new
            {
                CartonNo = str
            };
            return Content(jsonData.ToJson());

        }

        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult SaveItemCode(string queryJson, string CartonNo, string WorkPoint)
        {
            // Trailing commas are removed, so "A,B,," becomes "A,B"; commas elsewhere are kept.
            WorkPoint= WorkPoint.TrimEnd(',');
            // Drops the first and last character, so "[x]" becomes "x". The string needs at least
            // two characters.
            queryJson = queryJson.Substring(1, queryJson.Length - 2);
            string str = App.CheckCartonNo(queryJson, CartonNo,WorkPoint);
            if (!string.IsNullOrEmpty(str))
            {
                return Error(str);
            }
            else
            {
                return Success("添加成功！");
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteCartonNos(string keyValue, string DeleteFlag,string WorkPoint)
        {
            // Only "1" triggers DeleteCartonNos; any other flag skips the call and still reports
            // success.
            if (DeleteFlag=="1")
            {
                string str = App.DeleteCartonNos(keyValue,WorkPoint);
                if (!string.IsNullOrEmpty(str))
                {
                    return Error(str);
                }
            }
            return Success("操作成功！");
        }

        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteInfo(string keyValue, string WorkPoint)
        {
            // Both keyValue and WorkPoint are unwrapped here. Each must be at least two
            // characters, or Substring throws.
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            string str = App.DeleteInfo(keyValue, WorkPoint);
            if (string.IsNullOrEmpty(str))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(str);
            }
        }

        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteCartonNo(string keyValue, string Work, string DeleteFlag)
        {
            // The work-point value arrives under the name Work. Nothing is deleted unless
            // DeleteFlag is "1".
            if (DeleteFlag == "1")
            {
                string str = App.DeleteCartonNo(keyValue, Work);
                if (!string.IsNullOrEmpty(str))
                {
                    return Error(str);
                }
            }
            return Success("操作成功！");
            }


      
        #endregion
    }
}
