/*
 * Backs the pages that assemble delivery notes, using CAManageApp for every operation. One group
 * of actions returns grid data, vendor lot numbers and generated document numbers as JSON. The
 * other group saves chosen items under a note, deletes items or whole notes, withdraws returned
 * notes and sends notes. For SaveItemCode, DeleteInfo and DeleteDocNo, an empty result string from
 * CAManageApp means success, and any other text goes back to the client as the error message.
 */
namespace AlviZo.Web.Areas.SRM.Controllers
{
    using System;
    using System.Data;
    using System.Web.Mvc;
    using AlviZo.Application;
    using AlviZo.Code;
    using NPOI.HSSF.UserModel;
    using NPOI.HPSF;
    using NPOI.POIFS.FileSystem;
    using NPOI.XSSF.UserModel;
    using NPOI.Util;
    using System.Web.UI.WebControls;
    using System.Transactions;
    using System.Data.SqlClient;
    using AlviZo.Data;
    using AlviZo.Data.Extensions;
    using NPOI.HSSF.Util;
    using log4net;


    public class CAAddController : AlviZo.Web.ControllerBase
    {
        private CAManageApp App = new CAManageApp();

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetGridJson(Pagination pagination, string queryJson)
        {
            // pagination is passed by ref, so the counts returned are the ones GetGridJson leaves
            // in it.
            DataTable dtData = App.GetGridJson(queryJson, ref pagination);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dtData,
            };
            return Content(jsonData.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult Index()
        {
            return View();
        }

        [HttpPost]
        [HandlerAjaxOnly(false)]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitForm(string POCode, string PORow, string keyValue)
        {
            // A positive count is reported as success, and anything else as failure.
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
            DataTable dt = App.GetSubGridJsonByCreate(POCode, PORow);
            var jsonData = new
            {
                rows = dt
            };
            return Content(jsonData.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetVendorLotNo(string VenCode, string WorkPoint)
        {
            // Only the first cell of the first row is returned, so at least one row is expected.
            DataTable dt = App.GetVendorLotNo(VenCode, WorkPoint);
            var jsonData = new
            {
                records = dt.Rows[0][0].ToString(),
            };
            return Content(jsonData.ToJson());
        }

       

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetDocNo(string Tax, string WorkPoint, string Vendor)
        {
            // VenCode in the reply is the logged-in operator's vendor code. GetDocNoByPerson below
            // echoes the caller-supplied SupplierCode instead.
            string DocNo = App.GetDocNo(Tax, WorkPoint, Vendor);
            var jsonData = new
            {
                records = DocNo,
                VenCode = OperatorProvider.Provider.GetCurrent().VenCode
            };
            return Content(jsonData.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetDocNoByPerson(string SupplierCode, string Tax, string WorkPoint)
        {
            string DocNo = App.GetDocNoByPerson(SupplierCode, Tax, WorkPoint);
            var jsonData = new
            {
                records = DocNo,
                VenCode = SupplierCode
            };
            return Content(jsonData.ToJson());
        }

        //保存送货明细（撤回待送货单底下）
        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult SaveItemCode(string queryJson, string DocNo, string WorkPoint)
        { 
            // Strips one wrapping character from each end of queryJson before it is checked and
            // saved. An empty or null result from CheckSTNO_ItemCode means the items were added.
            queryJson = queryJson.Substring(1, queryJson.Length - 2);
            string result = App.CheckSTNO_ItemCode(queryJson, DocNo, WorkPoint);
            if (!string.IsNullOrEmpty(result))
            {
                return Error(result);
            }
            return Success("添加成功！");
        }

        //删除 送货单明细
        [HttpPost]
        [HandlerAjaxOnly(false)]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteInfo(string keyValue, string WorkPoint)
        {
            // keyValue and WorkPoint both arrive wrapped and lose one character at each end, so
            // "[X]" becomes "X".
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            string result = App.DeleteInfo(keyValue, WorkPoint);
            if (string.IsNullOrEmpty(result))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(result);
            }
        }

        //退回送货单撤回
        [HttpPost]
        [HandlerAjaxOnly(false)]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteDocNoSuit(string keyValue, string DeleteFlag, string WorkPoint, string Tax)
        {
            try
            {
                // Only DeleteFlag "1" deletes the note. Any other value, including null, calls
                // UpdateSTNO with Tax instead. Either way an exception is turned into an error
                // that carries its message.
                if (DeleteFlag == "1")
                {
                    App.DeleteDocNoSuit(keyValue, WorkPoint);//直接删除送货单

                }
                else
                {
                    App.UpdateSTNO(keyValue, WorkPoint, Tax);//修改送货单状态
                }
                return Success("操作成功！");  

            }
            catch (Exception ex)
            {
                return Error("操作失败！："+ ex.Message);
            }

        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteDocNoSuitBYX(string keyValue, string DeleteFlag, string WorkPoint)
        {
            // DeleteFlag is ignored and the note is always deleted. There is no catch here, so
            // exceptions are not converted into Error.
            App.DeleteDocNoSuit(keyValue, WorkPoint);
            return Success("操作成功！");
        }
   
        //删组送货单底下物料
        [HttpPost]
        [HandlerAjaxOnly(false)]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteDocNo(string keyValue, string DeleteFlag, string WorkPoint)
        {
            // When DeleteFlag is anything but "1", nothing is deleted, yet Success is still
            // returned.
            if (DeleteFlag == "1")
            {
                string result = App.DeleteDocNo(keyValue, WorkPoint);//直接删除送货单
                if (!string.IsNullOrEmpty(result)) return Error(result);

            }
            return Success("操作成功！");

        }



        //发送送货单
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ISCA(string queryJson, string WorkPoint)
        {
            try
            {
                // Any exception from sending is reported with its own message. Otherwise the
                // client gets the fixed success text.
                App.ISCA(queryJson, WorkPoint);
                return Success("修改成功！");
            }
            catch (Exception e)
            {
                return Error(e.Message);
            }

        }


        public ActionResult GetVendorWorkPoint(string WorkPoint)
        {

            // The flag string is returned as raw content, not wrapped in JSON.
            string Flag = App.GetVendorWorkPoint(WorkPoint);
            return Content(Flag);
        }


    }


}
