/*
 * Serves the pages that build and maintain shipping notices. Its GET endpoints read grid,
 * sub-grid, vendor, work-point and notice-number data from a single ASNManageApp. Its POST
 * endpoints save item or carton lines, create lot numbers, and delete or update records. Every
 * paged endpoint passes a Pagination by ref and returns its total, page and records alongside the
 * rows, so the paging figures are whatever the App wrote. Write endpoints turn the App's result
 * into Success or Error: a positive count or an empty string means success. Several POST endpoints
 * strip the first and last character from incoming strings, so callers must send wrapped values.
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
    public class ASNAddController : ControllerBase
    {
        /// <summary>
        /// A new ASNManageApp is created with each controller instance and is used by every action
        /// in it.
        /// </summary>
        ASNManageApp App = new ASNManageApp();
        #region ASN发布页面获取数据

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJson(Pagination pagination, string queryJson)
        {
            // Pagination goes in by ref, so the total, page and records read below are the values
            // left after the App has run the query.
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
        public ActionResult GetSubGridJson(string queryJson, Pagination pagination)
        {
            // This GET overload hands queryJson to GetSubGridJson_Add, while the POST overload
            // below looks rows up by carton number and work point.
            var dt = App.GetSubGridJson_Add(queryJson, ref pagination);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dt,
            };
            return Content(jsonData.ToJson());
        }

        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult GetSubGridJson(string queryJson, string CartonNo, Pagination pagination, string WorkPoint)
        {
            // Rows are selected by CartonNo and WorkPoint and paged through the same ref
            // Pagination.
            var dt = App.GetSubGridJson(CartonNo, ref pagination,WorkPoint);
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
            // Only a positive count means the lot numbers were published; 0 or a negative result
            // returns the failure message.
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
            // The first cell of the first row becomes VendorLotNo, so the App must return at least
            // one row; an empty table throws here.
            var jsonData = new
            {
                VendorLotNo = dt.Rows[0][0].ToString(),
            };
            return Content(jsonData.ToJson());
        }

        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteItemLot(string keyValue, string WorkPoint)
        {
            string str = App.DeleteInfo(keyValue,WorkPoint);
            // A null or empty string from the App means the delete went through; any other text is
            // passed to the page as the error message.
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
            // The App result is serialized as is, without a rows wrapper or paging fields.
            return Content(dt.ToJson());
        }
        
         [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetVendors()
        {
            // This endpoint returns the App's work-point list, not the vendor list returned by
            // GetVendor.
            var dt = App.GetWorkPoint();
            return Content(dt.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetASNCode(string VenCode)
        {
            var dt = App.GetASNCode(VenCode);
            return Content(dt.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSTNO(string WorkPoint)
        {
            string str = App.GetSTNO(WorkPoint);
            // The current operator's VenCode is sent back with the new number.
            var jsonData = new
            {
                STNO = str,
                VenCode = OperatorProvider.Provider.GetCurrent().VenCode
            };
            return Content(jsonData.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSTNOByPerson(string VenCode,string ExpArrivalDate,string WorkPoint)
        {
            // Here the vendor and expected arrival date come from the caller, not from the
            // logged-in operator.
            string str = App.GetSTNOByPerson(VenCode, ExpArrivalDate,WorkPoint);
            var jsonData = new
            {
                STNO = str
            };
            return Content(jsonData.ToJson());

        }

        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult SaveItemCode(string queryJson, string STNO, string WorkPoint)
        {
            // Drops the first and last character, so "[abc]" becomes "abc". The value must have at
            // least two characters or Substring throws.
            queryJson = queryJson.Substring(1, queryJson.Length - 2);
            // WorkPoint is unwrapped the same way here, unlike in SaveCartonNo, which passes it on
            // as sent.
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            string str = App.CheckSTNO_ItemCode(queryJson, STNO,WorkPoint);
            // A non-empty string from the check is an error message, and nothing is reported as
            // added; an empty string means success.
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
        [HandlerAjaxOnly]
        public ActionResult SaveCartonNo(string queryJson, string STNO, string WorkPoint)
        {
            queryJson = queryJson.Substring(1, queryJson.Length - 2);
            // Only queryJson is unwrapped; STNO and WorkPoint reach the check unchanged.
            string str = App.CheckSTNO_CartonNo(queryJson, STNO,WorkPoint);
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
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteInfo(string keyValue, string WorkPoint)
        {
            // keyValue is unwrapped before DeleteInfo, whereas DeleteItemLot passes it to the same
            // App method unchanged.
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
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
        public ActionResult DeleteSTNO(string keyValue, string WorkPoint, string DeleteFlag, string EATTRIBUTE1)
        {
            // DeleteFlag "1" calls DeleteSTNO and "2" calls UpdateSTNO. Any other value calls
            // neither and still returns the success message.
            if (DeleteFlag == "1")
            {
                string str = App.DeleteSTNO(keyValue, WorkPoint,EATTRIBUTE1);
                if (!string.IsNullOrEmpty(str))
                {
                    return Error(str);
                }
            }
            if (DeleteFlag == "2")
            {
                string str = App.UpdateSTNO(keyValue, WorkPoint, EATTRIBUTE1);
                if (!string.IsNullOrEmpty(str))
                {
                    return Error(str);
                }
            }
            return Success("操作成功！");
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteSTNOBYX(string keyValue, string DeleteFlag, string WorkPoint, string EATTRIBUTE1)
        {
            // Calls DeleteSTNO without looking at DeleteFlag, so every request runs the delete
            // path.
            string str=   App.DeleteSTNO(keyValue, WorkPoint,EATTRIBUTE1);
            if (!string.IsNullOrEmpty(str))
            {
                return Error(str);
            }
            return Success("操作成功！");
        }

        [HttpGet]
        public ActionResult SelectICSColumnEnableForLotEnablebyASN(string WorkPoint)
        {
            var dt = App.SelectICSColumnEnableForLotEnablebyASN(WorkPoint);
            return Content(dt.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetLoadShowForColumnByASN(string WorkPoint)
        {
            // Only the rows are returned; this response has no paging fields.
            DataTable dt = App.GetLoadShowForColumnByASN(WorkPoint);
            var jsonData = new
            {
                rows = dt
            };
            return Content(jsonData.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetVendorBYQcc()
        {
            var dt = App.GetVendorBYQcc();
            return Content(dt.ToJson());
        } 
        #endregion
    }
}
