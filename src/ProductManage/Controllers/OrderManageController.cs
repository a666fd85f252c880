/*
 * Drives the pre-sale order management screen: paging orders, listing and exporting an order's
 * detail lines, and confirming orders or cancelling their confirmation. Confirm and cancel share
 * one path. They build per-order status records and the affected product records, fetch the
 * orders' detail rows, and group consecutive rows into headers with detail bodies. They send those
 * through the web service client and, only after it reports success, pass the status and product
 * records to PreSellApp. A service failure throws before that local update call is made. Loading,
 * saving and deleting product forms are delegated to MaintainApp.
 */
using AlviZo.Application.ProductManage;
using AlviZo.Code;
using AlviZo.Data;
using AlviZo.Domain.Entity.ProductManage;
using AlviZo.Web.ServiceReference1;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace AlviZo.Web.Areas.ProductManage.Controllers
{
    
    
    public class OrderManageController : ControllerBase
    {
        /// <summary>
        /// Product lookups and saves; also supplies the product records that confirmation locks or
        /// unlocks.
        /// </summary>
        private MaintainApp maintainApp = new MaintainApp();
        private PreSellApp presellApp = new PreSellApp();
        /// <summary>
        /// Detail lines come back as a DataTable, both for the grid and for export and the
        /// web-service payload.
        /// </summary>
        private PreSellDetailApp preselldetailApp = new PreSellDetailApp();

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJson(Pagination pagination, string keyword, string keyword2)
        {
            // rows is evaluated before the pagination fields, so any counts GetListZS sets on
            // pagination are the ones returned.
            var data = new
            {
                rows = presellApp.GetListZS(pagination, keyword,keyword2),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
            };
            return Content(data.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJsonMX(string keyValue, string keyword)
        {
            // Export runs the same query, so for a given order and keyword the grid and the
            // download show the same lines.
            var data = preselldetailApp.GetList2(keyValue, keyword);          

            return Content(data.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetFormJson(string keyValue)
        {
            var data = maintainApp.GetForm(keyValue);
            return Content(data.ToJson());
        }

        [HttpPost]
        public void Export(string keyValue, string keyword)
        {
            DataTable export = preselldetailApp.GetList2(keyValue,keyword);

            // With no rows nothing is written, so the client gets an empty reply rather than a
            // file.
            if (export != null && export.Rows.Count > 0)
            {
                // The file name is the order number looked up from the first row's F_Id, which
                // must be read before that column is removed below.
                string fileName = presellApp.GetPreSellNo(export.Rows[0]["F_Id"].ToString());    //表名
                // Internal id columns are dropped from the download; DataTable.Columns.Remove
                // throws if a column is missing, so the query must keep returning both.
                export.Columns.Remove("F_Id");
                export.Columns.Remove("Product_Id");
                GridViewExportUtil.Export(export, fileName);
            }
        }
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult ConfirmOrders(string keyValue)
        {
            // keyValue is a comma-separated list of order ids, and a null value fails at Split.
            // Each id yields a status record confirmed by the current user at the current time,
            // plus every product found for that order, locked. All of these go into one combined
            // update at the end.
            var UserId= OperatorProvider.Provider.GetCurrent().UserId;
            string[] ids = keyValue.Split(',');
            List<ICSProductPreSellEntity> pre = new List<ICSProductPreSellEntity>();
            List<ICSProductEntity> products = new List<ICSProductEntity>();
            ICSProductPreSellEntity presell = null;
            foreach (var id in ids)
            {
                presell = new ICSProductPreSellEntity();
                presell.F_Id = id;
                presell.IsConfirm = true;
                presell.ConfirmUserId = UserId;
                presell.ConfirmTime = DateTime.Now;
                pre.Add(presell);

                // Orders with no product list are skipped, and products that GetForm cannot find
                // are left out. F_Id is set to the lookup key so each record carries the id it was
                // found by.
                List<string> productids = presellApp.GetProductID(id);
                if (productids != null)
                {
                    foreach (string productid in productids)
                    {
                        ICSProductEntity productEntity = maintainApp.GetForm(productid);
                        if (productEntity != null)
                        {
                            productEntity.F_Id = productid;
                            productEntity.IsLock = true;
                            products.Add(productEntity);
                        }

                    }
                }
            }



            //传销售订单到U8
            string presellids = "";
            // Builds a comma-joined list of quoted ids; for example, ids a and b give 'a','b'.
            for (int i = 0; i < pre.Count; i++)
            {
                if (i == 0)
                    presellids = QuoteId(pre[i].F_Id);
                else
                    presellids = presellids + "," + QuoteId(pre[i].F_Id);
            }
            // One table holds the detail rows of all selected orders, each with PreSellNo,
            // F_CusCode, UserCode, ProductSN and Amount.
            DataTable gridDt = preselldetailApp.GetListForWebService(presellids);

            List<SO_SOMain> so_SOMainList = new List<SO_SOMain>();
            List<SO_SODetails> so_SODetailsList = new List<SO_SODetails>();
            SO_SOMain so_SOMain = new SO_SOMain();
            SO_SODetails so_SODetails;
            string presellId = "";
            // A header starts whenever PreSellNo differs from the previous row, so rows for one
            // order must be adjacent: rows A,A,B give two headers holding two details and one
            // detail. The open header is closed when the next one starts (i > 0) and again on the
            // last row. An empty table sends an empty array.
            for (int i = 0; i < gridDt.Rows.Count; i++)
            {                
                if (presellId != gridDt.Rows[i]["PreSellNo"].ToString())
                {
                    if (i > 0)
                    {
                        //改订单文件
                        so_SOMain.bodyList = so_SODetailsList.ToArray();
                        so_SOMainList.Add(so_SOMain);
                    }
                    //生成订单表头信息
                    so_SOMain = new SO_SOMain();
                    presellId = gridDt.Rows[i]["PreSellNo"].ToString();
                    so_SOMain.cSOCode = presellId;
                    so_SOMain.cCusCode = gridDt.Rows[i]["F_CusCode"].ToString();
                    // isDel is false here; CancelConfirmOrders builds headers of the same shape
                    // with isDel true.
                    so_SOMain.isDel = false;
                    so_SOMain.UserCode = gridDt.Rows[i]["UserCode"].ToString();
                    so_SODetailsList = new List<SO_SODetails>();
                }

                //生成订单表体信息
                so_SODetails = new SO_SODetails();
                so_SODetails.cInvCode = gridDt.Rows[i]["ProductSN"].ToString();
                // A blank Amount becomes a price of 0. Any other text must parse as a decimal
                // under the current culture, or Convert.ToDecimal throws.
                so_SODetails.iPrice = string.IsNullOrEmpty(gridDt.Rows[i]["Amount"].ToString())?0:Convert.ToDecimal(gridDt.Rows[i]["Amount"].ToString());
                
                so_SODetailsList.Add(so_SODetails);

                if (i == gridDt.Rows.Count - 1)
                {
                    //最后一行给订单表体赋值
                    so_SOMain.bodyList = so_SODetailsList.ToArray();
                    so_SOMainList.Add(so_SOMain);
                }
            }
            U8ERP5Client u8ERP5 = new U8ERP5Client();
            // All orders go in one call. A failed result throws with the service's message, so
            // UpdateForm below is never reached.
            Result result = u8ERP5.InsertRd32(so_SOMainList.ToArray());
            if (!result.IsSuccess)
            {
                throw new Exception(result.MESSAGE);
            }
            // The local update runs only after the service has accepted the orders; keyValue is
            // passed along with the built records.
            presellApp.UpdateForm(pre, products, keyValue);



            return Success("Pre sale order confirmed successfully.");
        }

        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult CancelConfirmOrders(string keyValue)
        {
            // Mirrors ConfirmOrders: the same id parsing, product collection, grouping and service
            // call. Here the status records clear the confirmation fields, products get IsLock
            // false, headers carry isDel true, and the final update goes through UpdateFormC
            // without keyValue.
            var UserId = OperatorProvider.Provider.GetCurrent().UserId;
            string[] ids = keyValue.Split(',');
            List<ICSProductPreSellEntity> pre = new List<ICSProductPreSellEntity>();
            List<ICSProductEntity> products = new List<ICSProductEntity>();
            ICSProductPreSellEntity presell = null;
            foreach (var id in ids)
            {
                presell = new ICSProductPreSellEntity();
                presell.F_Id = id;
                presell.IsConfirm = false;
                presell.ConfirmUserId = null;
                presell.ConfirmTime = null;
                pre.Add(presell);

                List<string> productids = presellApp.GetProductID(id);
                if (productids != null)
                {
                    foreach (string productid in productids)
                    {
                        ICSProductEntity productEntity = maintainApp.GetForm(productid);
                        if (productEntity != null)
                        {
                            productEntity.F_Id = productid;
                            productEntity.IsLock = false;
                            products.Add(productEntity);
                        }
                        
                    }
                }
            }




            //传销售订单到U8
            string presellids = "";
            for (int i = 0; i < pre.Count; i++)
            {
                if (i == 0)
                    presellids = QuoteId(pre[i].F_Id);
                else
                    presellids = presellids + "," + QuoteId(pre[i].F_Id);
            }
            DataTable gridDt = preselldetailApp.GetListForWebService(presellids);

            List<SO_SOMain> so_SOMainList = new List<SO_SOMain>();
            List<SO_SODetails> so_SODetailsList = new List<SO_SODetails>();
            SO_SOMain so_SOMain = new SO_SOMain();
            SO_SODetails so_SODetails;
            string presellId = "";
            for (int i = 0; i < gridDt.Rows.Count; i++)
            {
                if (presellId != gridDt.Rows[i]["PreSellNo"].ToString())
                {
                    if (i > 0)
                    {
                        //改订单文件
                        so_SOMain.bodyList = so_SODetailsList.ToArray();
                        so_SOMainList.Add(so_SOMain);
                    }
                    //生成订单表头信息
                    so_SOMain = new SO_SOMain();
                    presellId = gridDt.Rows[i]["PreSellNo"].ToString();
                    so_SOMain.cSOCode = presellId;
                    so_SOMain.cCusCode = gridDt.Rows[i]["F_CusCode"].ToString();
                    so_SOMain.isDel = true;
                    so_SOMain.UserCode = gridDt.Rows[i]["UserCode"].ToString();
                    so_SODetailsList = new List<SO_SODetails>();
                }

                //生成订单表体信息
                so_SODetails = new SO_SODetails();
                so_SODetails.cInvCode = gridDt.Rows[i]["ProductSN"].ToString();
                so_SODetails.iPrice = string.IsNullOrEmpty(gridDt.Rows[i]["Amount"].ToString())?0:Convert.ToDecimal(gridDt.Rows[i]["Amount"].ToString());

                so_SODetailsList.Add(so_SODetails);

                if (i == gridDt.Rows.Count - 1)
                {
                    //最后一行给订单表体赋值
                    so_SOMain.bodyList = so_SODetailsList.ToArray();
                    so_SOMainList.Add(so_SOMain);
                }
            }
            U8ERP5Client u8ERP5 = new U8ERP5Client();
            Result result = u8ERP5.InsertRd32(so_SOMainList.ToArray());
            if (!result.IsSuccess)
            {
                throw new Exception(result.MESSAGE);
            }
            presellApp.UpdateFormC(pre, products);
            return Success("Pre sale order cancel confirmed successfully.");
        }

        /// <summary>
        /// Wraps an id in single quotes and doubles any quote inside, in SQL literal style, so ab'c
        /// becomes 'ab''c'; null becomes ''.
        /// </summary>
        private static string QuoteId(string id)
        {
            return "'" + (id ?? string.Empty).Replace("'", "''") + "'";
        }

        

        [HttpPost]
        [ValidateAntiForgeryToken]
        [HandlerAjaxOnly]
        public ActionResult SubmitForm(ICSProductEntity productEntity, string keyValue)
        {
            maintainApp.SubmitForm(productEntity, keyValue);
            return Success("Successful operation.");
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [HandlerAjaxOnly]
        [HandlerAuthorize]
        public ActionResult DeleteForm(string keyValue)
        {
            maintainApp.DeleteForm(keyValue);
            return Success("Delete success.");
        }
    }
}
