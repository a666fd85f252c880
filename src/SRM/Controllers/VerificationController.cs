/*
 * MVC controller behind an SRM verification page: it renders the view, returns paged grid data as
 * JSON, and sends audit, JL audit and cancel-audit posts to one VerificationApp. Each post action
 * turns the App's returned string into a success or error response. Export passes the filter
 * values to the App and streams the resulting DataTable through AsposeCell.
 */
using System;
using System.Web;
using System.Web.Mvc;
using AlviZo.Web;
using AlviZo.Data.Extensions;
using System.Data;
using AlviZo.Application.SRM;
using AlviZo.Code;

namespace AlviZo.Web.Areas.SRM.Controllers
{
    public class VerificationController: ControllerBase
    {
        /// <summary>
        /// Created with each controller instance and shared by every action of that request.
        /// </summary>
        VerificationApp App = new  VerificationApp();
        public ActionResult Verification()
        {
            return View();
        }
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJson(Pagination pagination, string queryJson)
        {
            // Pagination is passed by ref, so the App sets total and records; they are read only
            // after this call returns.
            var data = App.GetGridJson(queryJson, ref pagination);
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
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult Audit(string keyValue)
        {
            var result = App.Audit(keyValue);
            // Null or empty text from the App means success; any other text is shown to the user
            // as the error message.
            if (string.IsNullOrEmpty(result))
            {
                return Success("操作成功！");
            }
            else
            {
                return Error(result);
            }
        }
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult AuditJL(string keyValue,string WorkPoint)
        {
            var result = App.AuditJL(keyValue,WorkPoint);
            if (string.IsNullOrEmpty(result))
            {
                return Success("操作成功！");
            }
            else
            {
                return Error(result);
            }
        }
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult CancelAudit(string keyValue, string WorkPoint,string VENDORCODE, string Type, string Remark)
        {
            // All five values go through unchanged, and the same empty-string-means-success rule
            // applies.
            var result = App.CancelAudit(keyValue, WorkPoint, VENDORCODE, Type, Remark);
            if (string.IsNullOrEmpty(result))
            {
                return Success("操作成功！");
            }
            else
            {
                return Error(result);
            }
        }
        [HttpPost]
        public void ExportAll(string CERTIFICATETYPENAME, string CERTIFICATEITEMNAME, string VENDORCODE,string VENDORCODEName, string TimeFrom, string TimeTo, string status)
        {
            // The filters arrive as raw strings, dates included, and the App interprets them.
            DataTable data = App.ExportAll(CERTIFICATETYPENAME, CERTIFICATEITEMNAME, VENDORCODE, VENDORCODEName, TimeFrom, TimeTo, status);
            // The action returns void, so AsposeCell.Export is the only thing that produces the
            // response.
            AsposeCell.Export(data);
        }
    }
}
