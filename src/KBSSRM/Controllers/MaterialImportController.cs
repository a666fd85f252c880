/*
 * Material import page and its AJAX endpoints, backed by a MaterialImportApp. Grids and column
 * lists are read through the app. An Excel upload is saved to disk, imported with SetData_PR, then
 * deleted. The client sends rows as JSON strings, which save, delete, the KBSTZ action and e-mail
 * notices take in. Export and e-mail turn that JSON into a DataTable here. The other actions pass
 * the raw string to the app.
 */
using AlviZo.Application.KBSSRM;
using AlviZo.Code;
using AlviZo.Web.Controllers;
using System;
using Newtonsoft.Json;
using System.Data;
using System.IO;
using System.Web;
using System.Web.Mvc;

namespace AlviZo.Web.Areas.KBSSRM.Controllers
{
    public class MaterialImportController : ControllerBase
    {
        /// <summary>
        /// A new instance is made with each controller, and so with each request.
        /// </summary>
        MaterialImportApp App = new MaterialImportApp();
        public ActionResult MaterialImport()
        {
            return View();
        }
        [HttpGet]
        public ActionResult SelectColumnName(string BeginTime,string EndTime)
        {
            // The date range strings go to the app unchanged, and its result is serialized as it
            // comes back.
            var data = App.SelectColumnName(BeginTime,EndTime);
            return Content(data.ToJson());
        }
        [HttpGet]
        public ActionResult GetListGridJsonTOZ(string queryJson, Pagination pagination)
        {
            // The app's GetListGridJsonTOZ2 does the work. It fills pagination by ref, and the
            // JSON object below reads total and records from it afterwards.
            var data = App.GetListGridJsonTOZ2(queryJson, ref pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(JsonData.ToJson());
        }
        public ActionResult UploadFile(string JSDateDay)
        {
            string msg = "";
            try
            {
                // Only the first posted file is handled. Other files in the same request are
                // ignored.
                HttpFileCollection files = System.Web.HttpContext.Current.Request.Files;
                if (files != null && files.Count > 0)
                {
                    // The extension is lowercased before the check, so upper-case Excel extensions
                    // are accepted.
                    String fileExtension = Path.GetExtension(files[0].FileName).ToString().ToLower();
                    if (fileExtension != ".xls" && fileExtension != ".xlsx")
                    {
                        msg = "只可以选择Excel(.xls .xlsx)文件";
                        return Content(new { rows = msg }.ToJson());
                    }
                    // Joining a timestamp and a GUID keeps each saved name unique, even for
                    // uploads made at the same moment.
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
                    // The buffer is sized from ContentLength. A zero-length upload writes an empty
                    // file.
                    byte[] fileContent = new byte[fileLength];
                    files[0].InputStream.Read(fileContent, 0, fileLength);
                    System.IO.FileStream fs = new System.IO.FileStream(physicalPath, System.IO.FileMode.OpenOrCreate);
                    fs.Write(fileContent, 0, fileContent.Length);
                    fs.Flush();
                    fs.Close();
                    fs.Dispose();
                    // The stream is closed first so SetData_PR can read the file. Its return text
                    // replaces msg and becomes the reply.
                    msg = App.SetData_PR(physicalPath);

                    //解决文件无法删除
                    if (System.IO.File.Exists(physicalPath))
                    {
                        System.IO.File.Delete(physicalPath);
                    }
                }
            }
            catch(Exception err)
            {
                // Errors are returned as the rows text, not as an error status.
                msg = err.Message;
            }
            var JsonData = new
            {
                rows = msg
            };
            return Content(JsonData.ToJson());
        }
        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult SaveAndUpdate(string ICSInvImport)
        {
            // A non-empty string from the app is an error message. Null or empty means the save
            // worked.
            var Edata = App.SaveAndUpdate(ICSInvImport);
            if (!string.IsNullOrEmpty(Edata))
            {
                return Error(Edata);
            }
            return Success("添加成功！");
        }

        public ActionResult EmailNotice(string ICSInvImport)
        {
            // Deserializing happens outside the try, so malformed JSON throws instead of coming
            // back in rows. The JSON must be an array of flat objects for DataTable conversion.
            var data = JsonConvert.DeserializeObject<DataTable>(ICSInvImport);
            string msg = "";
            try
            {
                // Only exceptions from the app are caught. An empty msg in the reply means the
                // notice was sent without error.
                App.EmailNotice(data);
            }
            catch(Exception err)
            {
                msg = err.Message;
            }
            var JsonData = new
            {
                rows = msg
            };
            return Content(JsonData.ToJson());
        }
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(string ICSInvImport)
        {
            // This action needs a valid anti-forgery token. The app signals success with an empty
            // string.
            var data = App.Delete(ICSInvImport);
            if (string.IsNullOrEmpty(data))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(data);
            }
        }
        [HttpPost]
        public void StatementExportAll(string ICSInvImport)
        {
            // The client posts the rows URL-encoded, so they are decoded here before being parsed
            // as a JSON array into a DataTable.
            ICSInvImport = HttpUtility.UrlDecode(ICSInvImport);
            var data = JsonConvert.DeserializeObject<DataTable>(ICSInvImport);
            //导出
            AsposeCell.Export(data);
        }

        public ActionResult GetStartMonth(string keyValue)
        {
            // The key is passed through unchanged, and whatever the app returns is serialized.
            var data = App.GetStartMonth(keyValue);
            return Content(data.ToJson());
        }

        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult KBSTZ(string ICSInvImport)
        {
            // Same result rules as SaveAndUpdate: any non-empty text is shown as an error. The
            // success message is the same as well.
            var Edata = App.KBSTZ(ICSInvImport);
            if (!string.IsNullOrEmpty(Edata))
            {
                return Error(Edata);
            }
            return Success("添加成功！");
        }
    }
}
