/*
 * Handles the supplier list of an RFQ through one RFQManagerApp. It searches suppliers, copies
 * chosen ones into a temporary table, then lists, reads and deletes rows of that table. It also
 * returns the currency list.
 */
using AlviZo.Application.SRM;
using AlviZo.Code;
using Newtonsoft.Json;
using System;
using System.Web;
using System.Web.Mvc;

namespace AlviZo.Web.Areas.SRM.Controllers
{
    public class SupplierAddController : ControllerBase
    {
        RFQManagerApp app = new RFQManagerApp();
        //
        // GET: /Areas/SRM/SupplierAdd/

        public ActionResult Index()
        {
            return View();
        }

        public ActionResult CustomerMes()
        {
            return View();
        }




        public ActionResult GetSupplier(string queryJson, Pagination pagination)
        {
            var data = app.GetSup(queryJson, ref pagination);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data,
            };
            return Content(jsonData.ToJson());
        }


        /// <summary>
        /// 不返回内容。
        /// </summary>
        public void AddSuptoTemp(string json)
        {
            // The action returns void, so the client gets an empty response and no success or
            // error message.
            app.AddSuptoTemp(json);
        }

        [HttpGet]
        public ActionResult GetSupTable(string rfqno,Pagination pagination)
        {
            // Pagination is not passed to the app. The total, page and records fields therefore
            // echo whatever the model binder read from the request.
            var data = app.GetSupTable(rfqno);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data,
            };
            return Content(jsonData.ToJson());
        }

         [HttpPost]
         [ValidateAntiForgeryToken]
         public ActionResult Delete(string keyValue)
        {
           string msg= app.DeleteSupTab(keyValue);
           // A null or empty message from DeleteSupTab counts as success. Any other text is sent
           // back as the error message.
           if (string.IsNullOrEmpty(msg))
           {
               return Success("删除成功！");
           }
           else
           {
               return Error(msg);
           }
            
            
        }

         public ActionResult GetSupRow(string Id)
         {
             return Content(app.GetSuprow(Id).ToJson());

         }


         public ActionResult GetCurrency()
         {
             // Serialized with JsonConvert directly instead of the ToJson extension used by the
             // other actions.
             return Content(JsonConvert.SerializeObject(app.GetCurrencty()));
         }
    }
}
