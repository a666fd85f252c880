/*
 * Backs the RFQ comparison and decision pages: views for the comparison screens and RFQ closing,
 * and queries for the RFQ header, lines with lowest quotes, vendors and comparison data. It also
 * has actions that save prices, agree, reject, run CreateBJ, push or withdraw OA approval, close
 * vendor prices, return quotes and export. Each action makes one call to the RFQManagerApp held in
 * app. Some write actions send the app's returned string as raw content for the page to interpret,
 * while the OA, closing and return actions turn the outcome into Success or Error.
 */
using AlviZo.Code;
using System;
using System.Web;
using System.Web.Mvc;
using System.Data;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Application.SRM;

namespace AlviZo.Web.Areas.SRM.Controllers
{
    public class RFQMesController : ControllerBase
    {
        /// <summary>
        /// Shared by every data action below and created with the controller.
        /// </summary>
        private RFQManagerApp app = new RFQManagerApp();
        //
        // GET: /SRM/RFQMes/

        public ActionResult Index()
        {
            return View();
        }

        //询价单明细比价
        public ActionResult WatchBJ()
        {
            return View();
        }
        public ActionResult WatchBJByDJ()
        {
            return View();
        }
        public ActionResult WatchBJByDJBack()
        {
            return View();
        }

        public ActionResult CloseRFQss() 
        {
            return View();
        }


        /// <summary>
        /// 询价单表头
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        public ActionResult GetRfqrow(string rfqcode)
        {
            // The app's result is serialized directly, without a wrapper.
            return Content(app.GetRFQ(rfqcode).ToJson());
        }

        /// <summary>
        /// 询价单明细及最低报价
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        public ActionResult GetRfqAndBJ(string rfqno, Pagination pagination)
        {
            // pagination is not passed to the app. Total, page and records echo what MVC bound
            // from the request, and rows holds the full table.
            DataTable dt = app.GetRfqAndBJ(rfqno);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dt,
            };
            return Content(JsonData.ToJson());
        }
        /// <summary>
        /// 询价单的供应商
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        public ActionResult GetRfqSup(string rfqno,Pagination pagination)
        {
            // Same echo of the bound paging values, around the complete vendor table.
            DataTable dt = app.GetRfqSup(rfqno);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dt,
            };
            return Content(JsonData.ToJson());
        }

        public ActionResult GetRfqSup1(string rfqno,string invcode,string workpoint, string queryJson, Pagination pagination)
        {
            // Unlike GetRfqSup, this overload gets its paging back from the app through out, which
            // replaces the bound values.
            DataTable dt = app.GetRfqSup(rfqno,invcode,workpoint, queryJson, out pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dt,
            };

            return Content(JsonData.ToJson());
        }


        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult UpdatePrice(string json)
        {
            // The anti-forgery token is required, and the app's return string is written as raw
            // content without a Success or Error wrapper.
            return Content(app.SaveSCprice(json));
        }

        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult Agree(string json)
        {
            // The app's string is returned as-is, and the action requires an AJAX request.
            return Content(app.AgreeCS(json));
        }

        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult AgreeByOA(string json)
        {
            try
            {
                // Blank means the push succeeded. A non-blank error string yields a fixed failure
                // message without the app's text, while an exception's message is appended to the
                // reply.
                string error = app.AgreeByOA(json);
                if (string.IsNullOrWhiteSpace(error))
                {
                    return Success("OA推送成功！");
                }
                else
                {
                    return Error("OA推送失败！");
                }

            }
            catch (Exception ex)
            {
                return Error("OA推送失败！失败原因：" + ex.Message);
            }
        }

        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult CleanAgreeByOA(string json)
        {
            try
            {
                // Same rule for withdrawing: only an exception's message reaches the user.
                string error = app.CleanAgreeByOA(json);
                if (string.IsNullOrWhiteSpace(error))
                {
                    return Success("OA撤销成功！");
                }
                else
                {
                    return Error("OA撤销失败！");
                }

            }
            catch (Exception ex)
            {
                return Error("撤销失败！失败原因：" + ex.Message);
            }
        }


        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Reject(string json)
        {
            // Reject and CreateBJ follow UpdatePrice: the token is required and the app's string
            // is returned raw.
            return Content(app.RejectCS(json));
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult CreateBJ(string json)
        {
            return Content(app.CreateBJ(json));
        }

        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult CloseRFQPrice(string VenCode, string RFQNO,string ReturnRemark)
        {
            // Any positive count means success, and zero or a negative value is reported as
            // failure. Exceptions are not caught here.
            int iResult = app.CloseRFQPrice(VenCode, RFQNO,ReturnRemark);
            if (iResult > 0)
            {
                return Success("操作成功！");
            }
            else
            {
                return Error("操作失败！");
            }

        }

        
        /// <summary>
        /// 比价单数据头
        /// </summary>
        /// <param name="RFQCODE"></param>
        /// <param name="ITEMCODE"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetMinPice(string RFQCODE, string ITEMCODE)
        {
            // Only rows are returned, with no paging fields.
            DataTable dt = app.GetMinPice(RFQCODE, ITEMCODE);
            var JsonData = new
            {
                rows = dt

            };
            return Content(JsonData.ToJson());
        }

        [HttpPost]
        public void Export(string rfqno, string workpoint)
        {
            // Writes the export through AsposeCell.Export, and the action itself returns nothing.
            DataTable dt = app.GetPOListExport(rfqno, workpoint);
            AsposeCell.Export(dt);
        }

        [HttpGet]
        public ActionResult GetListSORRFQ(Pagination pagination, string rfqno, string workpoint)
        {
            // Paging values come from the app through out, as in GetRfqSup1.
            DataTable dt = app.GetListSORRFQ(rfqno, workpoint,out pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dt,
            };
            return Content(JsonData.ToJson());
        }


        /// <summary>
        /// 查询询价单明细表数据--单价已计价
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="rfqno"></param>
        /// <param name="workpoint"></param>
        /// <returns></returns>
        [HttpGet]
        public ActionResult GetListSORRFQByDJ(Pagination pagination, string rfqno, string workpoint)
        {
            // Same shape as GetListSORRFQ, using the app's ByDJ query.
            DataTable dt = app.GetListSORRFQByDJ(rfqno, workpoint,out pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dt,
            };
            return Content(JsonData.ToJson());
        }


        [HttpGet]
        public ActionResult GetListSORRFQbyRemark(string rfqno, string workpoint)
        {
            // No paging: the whole table is returned under rows.
            DataTable dt = app.GetListSORRFQbyRemark(rfqno, workpoint);
            var JsonData = new
            {
                rows = dt,
            };
            return Content(JsonData.ToJson());
        }

        /// <summary>
        /// 根据询价单获得对应报价情况
        /// </summary>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetVendor( string rfqno, string workpoint)
        {
            // The table is serialized as-is, with no wrapper.
            DataTable dt = app.GetVendor( rfqno, workpoint);
            return Content(dt.ToJson());

        }


        /// <summary>
        /// Overloads the parameterless WatchBJByDJBack view. On POST, MVC prefers this method
        /// because its selector attribute matches, while a GET reaches the view.
        /// </summary>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult WatchBJByDJBack( string  rfqno, string Vendor, string workpoint)

        {
             

                try
                {
               int result = app.WatchBJByDJBack(rfqno, Vendor, workpoint);
                    // A positive result counts as success, and zero or less reports a failure. An
                    // exception adds its message to the reply.
                    if(result >0 )
                    {
                        return Success("退回成功！");
                }
                    else
                    {
                        return Error("退回失败！");
                    }
                }
                catch (Exception ex)
                {
                    return Error("退回失败！失败原因："+ex.Message);
                }
            
        }

    }
}
