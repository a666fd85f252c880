/*
 * Handles purchase-order maintenance pages in two parallel sets of actions, a plain set and a
 * WeiWai set, with both backed by POMaintenanceApp. Grid actions hand query JSON and a Pagination
 * to the App by ref and return rows plus paging totals as JSON. Submit actions pass posted values
 * to the App and turn its result into Success or Error: string-returning calls succeed only on a
 * null or empty string, and int-returning calls only on a positive count. The file actions store
 * uploaded attachments under ~/File/CSFile/{pocode}/ and delete them through the App. Both file
 * actions check paths with IsWithinFolder before writing or deleting.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Mvc;
using AlviZo.Application;
using AlviZo.Code;

namespace AlviZo.Web.Areas.SRM.Controllers
{
    public class POMaintenanceController : ControllerBase
    {
        /// <summary>
        /// The one App instance serves every action of this controller object, including the grid,
        /// submit and file actions.
        /// </summary>
        private POMaintenanceApp App = new POMaintenanceApp();
       
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetGridJson(Pagination pagination, string queryJson)
        {
            // The paging fields below are read after this call, because the App may update
            // pagination through ref.
            var data = App.GetGridJson(queryJson, ref pagination);
            var jsonData = new
            {
                rows = data,
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(jsonData.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetGridJsonByMore(Pagination pagination, string queryJson)
        {
            var data = App.GetGridJsonByMore(queryJson, ref pagination);
            var jsonData = new
            {
                rows = data,
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(jsonData.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetGridJsonWeiWai(Pagination pagination, string queryJson)
        {
            var data = App.GetGridJsonWeiWai(queryJson, ref pagination);
            var jsonData = new
            {
                rows = data,
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(jsonData.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetGridJsonWeiWaiByMore(Pagination pagination, string queryJson)
        {
            var data = App.GetGridJsonWeiWaiByMore(queryJson, ref pagination);
            var jsonData = new
            {
                rows = data,
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(jsonData.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetSubGridJson(string queryJson, Pagination pagination, string WorkPoint)
        {
            // WorkPoint is passed through with the query to select the sub-grid rows.
            var data = App.GetSubGridJson(queryJson, ref pagination, WorkPoint);
            var jsonData = new
            {
                rows = data,
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(jsonData.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetSubGridJsonByYL(string queryJson, Pagination pagination, string WorkPoint)
        {
            var data = App.GetSubGridJsonByYL(queryJson, ref pagination, WorkPoint);
            var jsonData = new
            {
                rows = data,
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(jsonData.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetSubGridJsonWeiWai(string queryJson, Pagination pagination, string WorkPoint)
        {
            var data = App.GetSubGridJsonWeiWai(queryJson, ref pagination, WorkPoint);
            var jsonData = new
            {
                rows = data,
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(jsonData.ToJson());
        }

        public ActionResult Index()
        {
            return View();
        }
        public ActionResult BatchForm()
        {
            return View();
        }
        public ActionResult IndexByDH()
        {
            return View();
        }
        public ActionResult IndexMore()
        {
            return View();
        }

        public ActionResult DeleteFileInfo()
        {
            return View();
        }
        #region 提交数据

        [HttpPost]
        [HandlerAjaxOnly(false)]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitForm(string keyValue)
        {
            // An empty or null string means success; any other text is shown to the user as the
            // error message.
            string ErrorInfo = App.SubmitPoMaintenance(keyValue);
            if (!string.IsNullOrEmpty(ErrorInfo))
            {
                return Error(ErrorInfo);
            }
            else
            {
                return Success("维护成功！");
            }
        }

        [HttpPost]
        [HandlerAjaxOnly(false)]
        [ValidateAntiForgeryToken]
        public ActionResult MoreSubmitForm(string keyValue)
        {
            string ErrorInfo = App.MoreSubmitPoMaintenance(keyValue);
            if (!string.IsNullOrEmpty(ErrorInfo))
            {
                return Error(ErrorInfo);
            }
            else
            {
                return Success("维护成功！");
            }
        }

        [HttpPost]
        [HandlerAjaxOnly(false)]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitFormByYL(string keyValue)
        {
            // This call returns a count instead of a message, so 0 or a negative value is reported
            // only as a generic failure.
            int iResult = App.SubmitPoMaintenanceByYL(keyValue);
            if (iResult > 0)
            {
                return Success("维护成功！");
            }
            else
            {
                return Error("维护失败！");
            }
        }

        [HttpPost]
        [HandlerAjaxOnly(false)]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitFormByBatch(string POCodeRow, string ArriveDate)
        {
            // POCodeRow and ArriveDate are passed to the App as posted, with no parsing here.
            int iResult = App.SubmitFormByBatch(POCodeRow, ArriveDate);
            if (iResult > 0)
            {
                return Success("维护成功！");
            }
            else
            {
                return Error("维护失败！");
            }
        }

        [HttpPost]
        [HandlerAjaxOnly(false)]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitFormWeiWai(string keyValue)
        {
            string ErrorInfo = App.SubmitFormWeiWai(keyValue);
            if (!string.IsNullOrEmpty(ErrorInfo))
            {
                return Error(ErrorInfo);
            }
            else
            {
                return Success("维护成功！");
            }
        }

        [HttpPost]
        [HandlerAjaxOnly(false)]
        [ValidateAntiForgeryToken]
        public ActionResult MoreSubmitFormWeiWai(string keyValue)
        {
            string ErrorInfo = App.MoreSubmitFormWeiWai(keyValue);
            if (!string.IsNullOrEmpty(ErrorInfo))
            {
                return Error(ErrorInfo);
            }
            else
            {
                return Success("维护成功！");
            }
        }

        [HttpPost]
        [HandlerAjaxOnly(false)]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitFormByBatchWeiWai(string POCodeRow, string ArriveDate)
        {
            int iResult = App.SubmitFormByBatchWeiWai(POCodeRow, ArriveDate);
            if (iResult > 0)
            {
                return Success("维护成功！");
            }
            else
            {
                return Error("维护失败！");
            }
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult UpLoadFileImport(string pocode, string sequence)
        {
            // The user code is read here, but the rest of this method does not use it.
            string strUserCode = OperatorProvider.Provider.GetCurrent().UserCode;
            // Collects the stored file names as "name;" pieces, which are later passed to the App
            // in one string.
            string FileName = string.Empty;
            try
            {
                // Every file in the request is handled, whatever form field it was posted under.
                HttpFileCollection uploadFiles = System.Web.HttpContext.Current.Request.Files;
                string baseDir = System.Web.HttpContext.Current.Server.MapPath("~/File/CSFile/");
                for (int i = 0; i < uploadFiles.Count; i++)
                {
                    // The stored name appends pocode and sequence before the extension: "spec.pdf"
                    // with pocode "P1" and sequence "2" becomes "specP12.pdf".
                    string file = System.IO.Path.GetFileNameWithoutExtension(uploadFiles[i].FileName) + pocode + sequence + System.IO.Path.GetExtension(uploadFiles[i].FileName);
                    // One rejected name ends the whole request with an error, so App.UpLoadFile is
                    // not reached for any file.
                    if (IsScriptFile(file))
                    {
                        return Error("不允许上传该类型的文件！");
                    }
                    string dir = System.Web.HttpContext.Current.Server.MapPath("~/File/CSFile/" + pocode + "/");
                    string targetPath = System.Web.HttpContext.Current.Server.MapPath("~/File/CSFile/" + pocode + "/" + file);
                    // Both checks must pass: the per-order folder must lie inside CSFile, and the
                    // file must lie inside that folder. A pocode or file name that climbs out with
                    // ".." fails here before any directory is created.
                    if (!IsWithinFolder(baseDir, dir) || !IsWithinFolder(dir, targetPath))
                    {
                        return Error("文件路径无效！");
                    }
                    // The per-order folder is created on first upload; CreateDirectory also
                    // creates any missing parent folders.
                    if (!System.IO.Directory.Exists(dir))
                    {
                        System.IO.Directory.CreateDirectory(dir);
                    }
                    string filePath = System.Web.HttpContext.Current.Server.MapPath("~/File/CSFile/" + pocode + "/" + file);
                    int fileSize = uploadFiles[i].ContentLength;
                    // The whole upload is buffered in memory at its declared ContentLength before
                    // it is written to disk.
                    byte[] fileInfo = new byte[fileSize];
                    uploadFiles[i].InputStream.Read(fileInfo, 0, fileSize);
                    // FileMode.Create replaces any existing file of the same name, so uploading
                    // the same name again for the same order and sequence overwrites it.
                    System.IO.FileStream fs = new System.IO.FileStream(filePath, System.IO.FileMode.Create);
                    fs.Write(fileInfo, 0, fileInfo.Length);
                    fs.Flush();
                    fs.Close();
                    fs.Dispose();
                    // For two files the list ends up as "aP12.pdf;bP12.doc;", with a trailing
                    // separator.
                    FileName += file + ";";
                }
                // The App records the files only after all of them have been written to disk.
                App.UpLoadFile(pocode, sequence, FileName);

                return Success("上传成功！");
            }
            catch (Exception ex)
            {
                // Any exception raised during saving or recording is returned as an error message
                // instead of being thrown to the caller.
                return Error(ex.Message);
            }
        }

        [HttpGet]
        public ActionResult GetFileInfo(string POCode,string Sequence,string Type, Pagination pagination)
        {
            // Type is accepted but not passed on; the rows are chosen by POCode and Sequence
            // alone.
            DataTable dataTable = App.GetFileInfo(POCode,Sequence,ref pagination);
            var jsonData = new
            {
                rows = dataTable,
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(jsonData.ToJson());
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteFileByCode(string keyValue, string POCode, string Sequence, string Type)
        {
            string ErrorInfo = string.Empty;
            // Drops the first character and the last two: a 7-character value keeps characters 2
            // to 5. A value shorter than 3 characters makes Substring throw.
            keyValue = keyValue.Substring(1, keyValue.Length - 3);
            // Only the order folder is checked here; the App receives this folder path and
            // keyValue for the actual deletion.
            string filePath = System.Web.HttpContext.Current.Server.MapPath("~/File/CSFile/" + POCode);
            // This rejects a POCode that resolves outside CSFile, for example one containing
            // "..\\".
            if (!IsWithinFolder(System.Web.HttpContext.Current.Server.MapPath("~/File/CSFile/"), filePath))
            {
                return Error("文件路径无效！");
            }
            ErrorInfo = App.DeleteFileByCode(keyValue, POCode, Sequence, filePath);
            if (!string.IsNullOrEmpty(ErrorInfo))
            {
                return Error(ErrorInfo);
            }
            else
            {
                return Success("删除成功！");
            }
        }

        /// <summary>
        /// Reports whether path resolves to baseDir itself or to a location below it, after both
        /// paths are made full and absolute.
        /// </summary>
        private static bool IsWithinFolder(string baseDir, string path)
        {
            // A single trailing separator is forced onto both paths, so "C:\\x\\CSFile" and
            // "C:\\x\\CSFile\\" give the same root. A path that equals the root counts as inside.
            string root = System.IO.Path.GetFullPath(baseDir).TrimEnd('\\', '/') + System.IO.Path.DirectorySeparatorChar;
            string full = System.IO.Path.GetFullPath(path).TrimEnd('\\', '/') + System.IO.Path.DirectorySeparatorChar;
            // Because the root ends in a separator, a sibling such as "C:\\x\\CSFile2\\a" gives
            // "C:\\x\\CSFile2\\a\\", which does not start with "C:\\x\\CSFile\\" and returns
            // false. The comparison ignores case.
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        #endregion
    }
}
