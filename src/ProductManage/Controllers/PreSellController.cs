/*
 * Handles the product pre-sell screen: paging products, listing orders, proposing the next order
 * number, exporting products and reserving selected products. Reserved products go into a new or
 * an existing pre-sale order. Reservation builds an order header only for a new order, a detail
 * line per product id, and the loaded product records, then saves all three through
 * PreSellApp.SubmitForm and reports the configured expiry days. PreSll is a separate path that
 * only marks products locked through MaintainApp.
 */
using AlviZo.Application.ProductManage;
using AlviZo.Application.SystemManage;
using AlviZo.Code;
using AlviZo.Data;
using AlviZo.Domain.Entity.SystemManage;
using AlviZo.Domain.Entity.ProductManage;
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.Mvc;
using System.Web.Security;

namespace AlviZo.Web.Areas.ProductManage.Controllers
{
    public class PreSellController : ControllerBase
    {
        private MaintainApp maintainApp = new MaintainApp();
        private PreSellApp presellApp = new PreSellApp();
        private CustomerApp cusapp = new CustomerApp();

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJson(Pagination pagination, string queryJson)
        {
            // As in the other grids, rows from GetListPS are evaluated before the pagination
            // counts are read.
            var data = new
            {
                rows = maintainApp.GetListPS(pagination, queryJson),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
            };
            return Content(data.ToJson());
        }
        public ActionResult GetGridJsonPS(string keyword)
        {

                var data = presellApp.GetList(keyword);
                return Content(data.ToJson());
            
        }


        public ActionResult GetOrderNo()
        {
            var UserCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string strDate = DateTime.Now.ToString("yyyyMMdd");
            string preselldate = UserCode + "-" + strDate + "-";

            // Numbers take the form user-yyyyMMdd-NNN. The last three characters of the number
            // returned for today's prefix, plus one, give the sequence: a number ending in 007
            // gives 008, and an empty result gives 001. PadLeft pads but never truncates, so
            // values past 999 keep all their digits.
            string NewNumber = presellApp.GetOrderNo(preselldate);
            int num = string.IsNullOrEmpty(NewNumber)?1: Convert.ToInt32(NewNumber.Substring(NewNumber.Length - 3, 3)) + 1;
            preselldate = UserCode + "-" + strDate + "-" + num.ToString().PadLeft(3, '0');
            return Content(preselldate);
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetFormJson(string keyValue)
        {
            var data = maintainApp.GetForm(keyValue);
            return Content(data.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetFormJsonPS(string keyValue)
        {
            var data = maintainApp.GetForm(keyValue);
            return Content(data.ToJson());
        }
        [HttpPost]
        public void Export(string keyValue)
        {
            string ids = "";
            string[] idss = keyValue.Split(',');

            for (int i = 0; i < idss.Length; i++)
            {
                if (i == 0)
                    ids = "'" + idss[i].ToString() + "'";
                else
                    ids = ids + ",'" + idss[i].ToString() + "'";
            }



            // GetList2All supplies the rows; F_Id is dropped before Export2 writes the file, and a
            // null or empty table writes nothing.
            DataTable export = maintainApp.GetList2All();

            if (export != null && export.Rows.Count > 0)
            {
                export.Columns.Remove("F_Id");
                GridViewExportUtil.Export2(export);
            }
        }


        [HttpPost]
        [HandlerAjaxOnly]
        [HandlerAuthorize]
        [ValidateAntiForgeryToken]
         public ActionResult SubmitForm(string newPreSellNo, string oldPreSell, string IsUse, string keyValue, string cusID, string cusName)
        {
            // The customer is loaded first; its id and name are used only when a new order is
            // created.
            var UserId = OperatorProvider.Provider.GetCurrent().UserId;
            CustomerEntity cusEntity = cusapp.GetForm(cusID);
            string[] ids = keyValue.Split(',');
            ICSProductPreSellEntity pre = null;
            List<ICSProductPreSellDetailEntity> pres = new List<ICSProductPreSellDetailEntity>();
            // IsUse is compared case-insensitively. "false" creates a new order with a fresh GUID
            // that every detail points to. Any other value attaches the details to oldPreSell and
            // leaves pre null when it is passed to SubmitForm.
            if (IsUse.ToLower()=="false")
            {
                pre = new ICSProductPreSellEntity();
                pre.F_Id = Common.GuId();
                pre.PreSellNo = newPreSellNo;
                pre.CustomerId = cusEntity.F_Id;
                pre.CustomerName = cusEntity.F_CusName;
                pre.IsConfirm = false;
                pre.F_CreatorUserId = UserId;
                pre.F_CreatorTime = DateTime.Now;
                pre.F_Location = OperatorProvider.Provider.GetCurrent().Location;

                foreach (var id in ids)
                {
                    // Empty entries, such as those from a trailing comma, are skipped in this
                    // branch.
                    if (!string.IsNullOrEmpty(id))
                    {
                        ICSProductPreSellDetailEntity prede = new ICSProductPreSellDetailEntity();
                        prede.PreSell_Id = pre.F_Id;
                        prede.Product_Id = id;
                        prede.Product_SN = maintainApp.GetForm(id).ProductSN;
                        prede.PreSellTime = DateTime.Now;
                        prede.F_CreatorUserId = UserId;
                        prede.F_CreatorTime = DateTime.Now;
                        pres.Add(prede);
                    }
                }
            }
            else
            {
                foreach (var id in ids)
                {
                    ICSProductPreSellDetailEntity prede = new ICSProductPreSellDetailEntity();
                    prede.PreSell_Id = oldPreSell;
                    prede.Product_Id = id;
                    prede.Product_SN = maintainApp.GetForm(id).ProductSN;
                    prede.PreSellTime = DateTime.Now;
                    // Lines added to an existing order get Status 2, while new-order lines leave
                    // Status unset.
                    prede.Status = 2;
                    prede.F_CreatorUserId = UserId;
                    prede.F_CreatorTime = DateTime.Now;
                    pres.Add(prede);
                }
            }
            // Every id is reloaded as a full product record with F_Id set to that id; GetForm's
            // result is dereferenced, so an id it cannot find throws before anything is saved.
            List<ICSProductEntity> products = new List<ICSProductEntity>();
            foreach (var id in ids)
            {
                ICSProductEntity product = maintainApp.GetForm(id);
                product.F_Id = id;
                products.Add(product);
            }



            presellApp.SubmitForm(products, pre, pres);
            // The expiry days are read by key as a string after saving and placed in the message
            // as is.
            string ExpiredDays = presellApp.GetExpiredDays("ExpiredDays");

            return Success("Scheduled success.<br/>Your order will expire in " + ExpiredDays + " days. Please confirm the order as soon as possible.");
        }

        [HttpPost]
        [HandlerAjaxOnly]
        [HandlerAuthorize]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteForm(string keyValue)
        {
            maintainApp.DeleteForm(keyValue);
            return Success("Delete success.");
        }
        [HttpPost]
        [HandlerAjaxOnly]
        [HandlerAuthorize]
        [ValidateAntiForgeryToken]
        public ActionResult PreSll(string keyValue)
        {
            // Builds bare records carrying only F_Id and IsLock true; no other product data is
            // loaded before PrsSell.
            string[] ids = keyValue.Split(',');
            List<ICSProductEntity> products = new List<ICSProductEntity>();
            foreach (var id in ids)
            {
                ICSProductEntity product = new ICSProductEntity();
                product.F_Id = id;
                product.IsLock = true;
                products.Add(product);
            }
            maintainApp.PrsSell(products);
                return Success("Scheduled success.");
        }
        [HttpGet]
        public ActionResult Orders()
        {
            return View();
        }
    }
}
