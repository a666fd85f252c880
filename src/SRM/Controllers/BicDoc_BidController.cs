/*
 * Runs the supplier-side bidding pages. Three actions return views, the query actions pass their
 * arguments to a BicDoc_SellerApp and return its result as JSON, and the save actions turn any
 * exception into Error with the exception message. Paged queries share one pattern: the App fills
 * pagination through an out argument, and total, page and records are copied from it next to the
 * rows. DownloadFile zips one bid's folder under ~/File/ZTBFile and streams the zip through a
 * private overload that deletes the zip after sending.
 */
using AlviZo.Application.SRM;
using AlviZo.Code;
using AlviZo.Domain._03_Entity.SRM;
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Mvc;

namespace AlviZo.Web.Areas.SRM.Controllers
{
    public class BicDoc_BidController : ControllerBase
    {
        /// <summary>
        /// One App per controller instance; ASP.NET MVC normally builds a new controller for each
        /// request, so this instance is not reused across requests.
        /// </summary>
        BicDoc_SellerApp App = new BicDoc_SellerApp();
        // GET: SRM/BicDoc_Bid
        public ActionResult ICSBidding_Bid()
        {
            return View();
        }

        public ActionResult ICSBiddingAdd_Bid()
        {
            return View();
        }

        public ActionResult ICSBiddingAdd_BidInfo()
        {
            return View();
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJson(Pagination pagination, string queryJson)
        {
            // The bound pagination is never passed in: GetGridJsonBid assigns it through out, so
            // total, page and records below are whatever the App reports for queryJson.
            var data = App.GetGridJsonBid(queryJson, out pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(AlviZo.Code.Json.ToJson(JsonData));
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSubGridJson(string STNO, Pagination pagination, string WorkPoint)
        {
            // STNO and WorkPoint select the sub-grid rows; the DataTable itself becomes the rows
            // property.
            DataTable dt = App.GetSubGridJsonBid(STNO, out pagination, WorkPoint);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dt
            };
            return Content(JsonData.ToJson());
        }

        /// <summary>
        /// 根据描述招标买方信息
        /// </summary>
        /// <returns></returns>
        public ActionResult SearchBidDocBDInfoByBidCode(string BidCode, Pagination pagination)
        {
            // Same out-pagination pattern as GetGridJson, keyed only by BidCode; it has no verb
            // attribute, so it answers any HTTP method.
            var data = App.SearchBidDocBDInfoByBidCode(BidCode, out pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(AlviZo.Code.Json.ToJson(JsonData));
        }

        /// <summary>
        /// 根据描述招标供应商信息
        /// </summary>
        /// <returns></returns>
        public ActionResult SearchBidDocGYSInfoByBidCode(string BidCode, Pagination pagination)
        {
            // Same shape as the buyer query above, returning the supplier rows for BidCode.
            var data = App.SearchBidDocGYSInfoByBidCode(BidCode, out pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(AlviZo.Code.Json.ToJson(JsonData));
        }

        /// <summary>
        /// 根据单号查询细明
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetBidInfoByBidCodeAndBDID(string BidCode, string ID, string WorkPoint)
        {
            // No paging here: the App result for one BidCode, ID and WorkPoint combination is
            // wrapped in a single rows property.
            var data = App.GetBidInfoByBidCodeAndBDID(BidCode, ID, WorkPoint);
            var JsonData = new
            {
                rows = data
            };
            return Content(AlviZo.Code.Json.ToJson(JsonData));
        }

        /// <summary>
        /// 根据单号查询细明
        /// </summary>
        /// <returns></returns>
        public ActionResult SearchBidDocBDInfoByBidCodeAndID(string BidCode, string ID, string WorkPoint)
        {
            // Same inputs and reply shape as GetBidInfoByBidCodeAndBDID, but without the GET or
            // Ajax attributes.
            var data = App.SearchBidDocBDInfoByBidCodeAndID(BidCode, ID, WorkPoint);
            var JsonData = new
            {
                rows = data
            };
            return Content(AlviZo.Code.Json.ToJson(JsonData));
        }

        /// <summary>
        /// main is model-bound from the posted fields into an ICSBidInfoDetail before
        /// App.SaveFormZB sees it.
        /// </summary>
        [HttpPost]
        public ActionResult SaveFormZB(ICSBidInfoDetail main)
        {
            // Any exception from the App becomes Error(ex.Message), so a rule the App enforces by
            // throwing reaches the page as text rather than as a server error.
            try
            {
                App.SaveFormZB(main);
                return Success("保存成功");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }

        /// <summary>
        /// 投标页面提交按钮
        /// </summary>
        /// <returns></returns>
        public ActionResult SaveFormTiJiaoZB(string BidCode, ICSBidInfoDetail main)
        {
            // Unlike SaveFormZB, BidCode is bound separately and passed next to main. With no
            // HttpPost attribute, any verb reaches it.
            try
            {
                App.SaveFormTiJiaoZB(BidCode, main);
                return Success("保存成功");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }

        /// <summary>
        /// 投标页面取消提交按钮
        /// </summary>
        /// <returns></returns>
        public ActionResult SaveFormQuX(string BidCode, string WorkPoint)
        {
            try
            {
                // Only BidCode and WorkPoint identify the bid to withdraw. The reply uses the same
                // success text as the save actions.
                App.SaveFormQuX(BidCode, WorkPoint);
                return Success("保存成功");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }

        /// <summary>
        /// 根据单据号码查询总和列表的表头
        /// </summary>
        /// <param name="BidCode"></param>
        /// <returns></returns>
        public ActionResult SelectColumnName(string BidCode)
        {
            // Returns the App result as bare JSON with no rows wrapper or paging fields.
            var data = App.SelectColumnName(BidCode);
            return Content(AlviZo.Code.Json.ToJson(data));
        }

        /// <summary>
        /// 投标信息汇总 明细列表的查询
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult GetListGridJsonTOZ(Pagination pagination, string BidCode)
        {
            // pagination again comes back through out; the incoming page values are not forwarded.
            DataTable dt = App.GetListGridJsonTOZ(BidCode, out pagination);

            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dt
            };
            return Content(AlviZo.Code.Json.ToJson(JsonData));
        }

        /// <summary>
        /// 投标信息汇总 总和列表的查询
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult GetListGridJsonTOZSUM(Pagination pagination, string BidCode)
        {
            // Takes the same BidCode and paging pattern as GetListGridJsonTOZ but calls the App's
            // SUM query.
            DataTable dt = App.GetListGridJsonTOZSUM(BidCode, out pagination);

            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dt
            };
            return Content(AlviZo.Code.Json.ToJson(JsonData));
        }
        #region ECN投标

        /// <summary>
        /// //得到ECN的转入人和提交人
        /// </summary>
        /// <param name="BidCode"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetECNSubmitPerson(string BidCode)
        {
            // Serialized directly, without a rows wrapper.
            var data = App.GetECNSubmitPerson(BidCode);
            return Content(AlviZo.Code.Json.ToJson(data));
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="BidCode"></param>
        [HttpPost]
        public void DownloadFile(string BidCode)
        {
            // Ticks count 100-nanosecond intervals, so calls made at different instants get
            // different temporary zip names.
            string zipName = DateTime.Now.Ticks.ToString();

            // The source folder name is the last path segment of BidCode with every dot removed:
            // 'X/AB.01' becomes 'AB01', so ~/File/ZTBFile/AB01 is zipped. A missing folder makes
            // CreateFromDirectory throw. The zip is written beside the bid folders.
            System.IO.Compression.ZipFile.CreateFromDirectory(Server.MapPath("~/File/ZTBFile/" + Path.GetFileName(BidCode).Replace(".", "")), Server.MapPath("~/File/ZTBFile/"+ zipName + ".zip"));
            // The client gets a fixed download name while the server file keeps the ticks name;
            // the two-string overload is picked by argument count.
            DownloadFile("文件.zip", Server.MapPath("~/File/ZTBFile/"+ zipName + ".zip"));



        }
        /// <summary>
        /// Streams filePath as an attachment and then deletes it. Response.End at the end stops the
        /// request.
        /// </summary>
        private void DownloadFile(string fileName, string filePath)
        {
            FileInfo file = new FileInfo(filePath);
            // Clearing buffered content and headers first leaves only the headers below and the
            // file bytes in the reply.
            Response.Clear();
            Response.ClearContent();
            Response.ClearHeaders();
            // URL-encoding with UTF-8 keeps the non-ASCII download name intact in the header.
            Response.AddHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(fileName, Encoding.UTF8));
            // The length is read from the file on disk, so it matches the bytes WriteFile sends.
            Response.AddHeader("Content-Length", file.Length.ToString());
            Response.AddHeader("Content-Transfer-Encoding", "binary");
            Response.ContentType = "application/octet-stream";
            Response.ContentEncoding = System.Text.Encoding.GetEncoding("gb2312");
            Response.WriteFile(file.FullName);
            // Flushing first pushes the buffered file to the client, and only then is the
            // temporary zip deleted.
            Response.Flush();
            //删除文件
            System.IO.File.Delete(filePath);
            // Response.End stops the request in ASP.NET by raising ThreadAbortException, so it has
            // to stay after the delete.
            Response.End();
        }
        #endregion
    }
}
