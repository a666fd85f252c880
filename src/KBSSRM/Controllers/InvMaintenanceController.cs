/*
 * Inventory maintenance pages plus AJAX endpoints, each passing its input to one InvMaintenanceApp
 * and turning the result into JSON or a success/error reply. Grid queries hand a Pagination to the
 * app by reference and echo its filled-in totals next to the rows. Excel uploads are written to a
 * folder under the site, passed to SetData_PR by full path, and deleted afterwards. Export sends
 * the filtered inventory data to AsposeCell.
 */
using AlviZo.Application.KBSSRM;
using AlviZo.Code;
using AlviZo.Web.Controllers;
using System;
using System.IO;
using System.Web;
using System.Web.Mvc;

namespace AlviZo.Web.Areas.KBSSRM.Controllers
{
    public class InvMaintenanceController : ControllerBase
    {
        /// <summary>
        /// MVC builds a new controller for each request, so this app object lives for one request
        /// only.
        /// </summary>
        InvMaintenanceApp App = new InvMaintenanceApp();
        public ActionResult InvMaintenance()
        {
            return View();
        }

        public ActionResult InvMaintenanceUpdate()
        {
            return View();
        }
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJson(Pagination pagination, string queryJson)
        {
            // The pagination is passed by ref so the app can set total and records. The anonymous
            // object reads those fields only after this call returns.
            var data = App.GetGridJson(queryJson, ref pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(JsonData.ToJson());
        }
        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult GetICSInventoryInfo(string InvCode,string WorkPoint)
        {
            var data = App.GetICSInventoryInfo(InvCode, WorkPoint);
            var JsonData = new
            {
                rows = data
            };
            return Content(JsonData.ToJson());
        }
        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult UpdateICSInventory(string keyValue)
        {
            // The app reports failure as text. A null or empty string means the update worked.
            var Edata = App.UpdateICSInventory(keyValue);
            if (!string.IsNullOrEmpty(Edata))
            {
                return Error(Edata);
            }
            return Success("维护成功！");
        }
        public ActionResult UploadFile()
        {
            string msg = "";
            try
            {
                // Files are read from the current HttpContext, not from an action parameter, and
                // only the first file is used.
                HttpFileCollection files = System.Web.HttpContext.Current.Request.Files;
                if (files != null && files.Count > 0)
                {
                    // Lowercasing first lets ".XLSX" pass the check.
                    String fileExtension = Path.GetExtension(files[0].FileName).ToString().ToLower();
                    if (fileExtension != ".xls" && fileExtension != ".xlsx")
                    {
                        msg = "只可以选择Excel(.xls .xlsx)文件";
                        return Content(new { rows = msg }.ToJson());
                    }
                    // The timestamp plus a GUID gives each upload its own name, so two uploads in
                    // the same second still get separate files.
                    string fileName = DateTime.Now.ToString("yyyyMMddhhmmss") + Guid.NewGuid().ToString() + fileExtension;
                    string path = System.Web.HttpContext.Current.Server.MapPath("~/File/UPLoadFile");
                    if (!System.IO.Directory.Exists(path))
                    {
                        System.IO.Directory.CreateDirectory(path);
                    }
                    string physicalPath = System.Web.HttpContext.Current.Server.MapPath("~/File/UPLoadFile/" + fileName);
                    int fileLength = files[0].ContentLength;

                    if (System.IO.Directory.Exists(physicalPath))
                        msg = "文件已存在";
                    // The buffer has exactly ContentLength bytes, so an empty upload becomes a
                    // zero-byte file.
                    byte[] fileContent = new byte[fileLength];
                    files[0].InputStream.Read(fileContent, 0, fileLength);
                    System.IO.FileStream fs = new System.IO.FileStream(physicalPath, System.IO.FileMode.OpenOrCreate);
                    fs.Write(fileContent, 0, fileContent.Length);
                    fs.Flush();
                    fs.Close();
                    fs.Dispose();
                    // The file must be closed before this call so the app can open it by path.
                    // Whatever the app returns replaces msg and becomes the reply.
                    msg = App.SetData_PR(physicalPath);

                    //解决文件无法删除
                    if (System.IO.File.Exists(physicalPath))
                    {
                        System.IO.File.Delete(physicalPath);
                    }
                }
            }
            catch (Exception err)
            {
                // An error message comes back inside rows, the same way a normal reply does. The
                // client tells them apart only by the text.
                msg = err.Message;
            }
            var JsonData = new
            {
                rows = msg
            };
            return Content(JsonData.ToJson());
        }
        [HttpPost]
        public void ExportAll(string keyValue, string InvCode, string InvName, string VenCode, string VenName)
        {
            // The method returns nothing, so anything the client receives comes from
            // AsposeCell.Export.
            var data = App.GetInvInfo(InvCode, InvName, VenCode, VenName);
            //导出
            AsposeCell.Export(data);
        }
    }
}
