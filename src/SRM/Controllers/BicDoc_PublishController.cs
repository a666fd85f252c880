/*
 * Backs the buyer-side tender pages: listing, saving, publishing, closing and deleting a tender,
 * picking items and vendors for it, uploading attachments and an Excel item list, and fetching bid
 * codes. Most actions pass request arguments to one BicDoc_PublishApp and return JSON, with paged
 * queries filling pagination through an out argument. Several actions drop the first and last
 * character of WorkPoint before use while others pass it as received, so the client has to send
 * the form each action expects. Uploaded attachments stay in a per-BidCode folder under
 * ~/File/ZTBFile, while an imported Excel file is deleted after App.SetData_PR returns.
 */
using AlviZo.Application.SRM;
using AlviZo.Code;
using AlviZo.Domain._03_Entity.SRM;
using System;
using System.Data;
using System.IO;
using System.Web;
using System.Web.Mvc;

namespace AlviZo.Web.Areas.SRM.Controllers
{
    public class BicDoc_PublishController : ControllerBase
    {
        /// <summary>
        /// One App per controller instance; all actions below go through it.
        /// </summary>
        BicDoc_PublishApp App = new BicDoc_PublishApp();

        #region 招标书发布列表的查询

        /// <summary>
        ///  招标书发布列表的查询（上方表格）
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJson(Pagination pagination, string queryJson)
        {
            // The bound pagination is replaced by the App's out value, so the reply carries the
            // App's total, page and records for queryJson.
            var data = App.GetGridJson(queryJson, out pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(AlviZo.Code.Json.ToJson(JsonData));
        }

       

        // GET: SRM/BicDoc_Publish
        public ActionResult ICSBicDoc_PubLish()
        {
            return View();
        }

        #endregion 招标书发布列表的查询

        #region 招标书发布新建

        /// <summary>
        /// 招标书发布新建明细
        /// </summary>
        /// <returns></returns>
        public ActionResult ICSBicDocAdd_PubLish()
        {
            return View();
        }



        /// <summary>
        /// 招标书发布新建明细
        /// </summary>
        /// <returns></returns>
        public ActionResult ICSBicDocDetail_PubLish()
        {
            return View();
        }

        public ActionResult ICSBicDoc_Item()
        {
            return View();
        }



        public ActionResult ICSBicDoc_Supplier()
        {
            return View();
        }

        public ActionResult ICSBicDocByPU()
        {
            return View();
        }

        public ActionResult ICSBicDoc_AddFCS()
        {
            return View();
        }



        #region 询价原因对话框

        /// <summary>
        /// 获取采购员分页表格数据
        /// </summary>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetBidUser(string WorkPoint)
        {
            // The DataTable is serialized directly through the ToJson extension, with no rows
            // wrapper or paging.
            DataTable dt = App.GetBidUser(WorkPoint);
            return Content(dt.ToJson());
        }
        #endregion 询价原因对话框

        #region 招标书详细bd信息

        /// <summary>
        /// 构建招标书详细bd信息列表
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetBidDocBDInfoByCode(string queryJson, Pagination pagination)
        {
            // Queries by queryJson alone, unlike GetBidDocBDInfoByBidCode, which also takes
            // WorkPoint.
            var data = App.GetBidDocBDInfoByCode(queryJson, out pagination);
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
        /// 构建招标书详细bd信息列表
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetBidDocBDInfoByBidCode(string queryJson, Pagination pagination,string WorkPoint)
        {
            // WorkPoint is passed as received and goes after the out pagination in the App call.
            var data = App.GetBidDocBDInfoByBidCode(queryJson, out pagination,WorkPoint);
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
        /// 构建招标书受邀供应商(GYS)信息列表
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetBidDocGYSInfoByCode(string queryJson, Pagination pagination, string WorkPoint)
        {
            // Supplier list for the tender, with the same argument order as the BD query above.
            var data = App.GetBidDocGYSInfoByCode(queryJson, out pagination, WorkPoint);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(AlviZo.Code.Json.ToJson(JsonData));
        }




        #endregion 招标书详细bd信息
        #endregion 招标书发布新建



        #region 选择物料对话框


        /// <summary>
        /// 获取费用料号分页表格数据
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetItemList(Pagination pagination, string queryJson, string WorkPoint)
        {
            // Drops the first and last character: a 6-character value keeps its middle 4. A null
            // value, or one shorter than two characters, throws before the App is called.
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            DataTable dt = App.GetItemList(queryJson, out pagination, WorkPoint);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dt
            };
            return Content(AlviZo.Code.Json.ToJson(JsonData));
        }
        #endregion 选择物料对话框

        #region 选择供应商对话框

        /// <summary>
        /// 获取供应商分页表格数据
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetVendorList(Pagination pagination, string queryJson, string WorkPoint)
        {
            // WorkPoint goes to the App unchanged here, unlike GetItemList.
            DataTable dt = App.GetVendorList(queryJson, out pagination, WorkPoint);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dt
            };
            return Content(AlviZo.Code.Json.ToJson(JsonData));
        }
        #endregion 选择供应商对话框

        #region 招标保存，删除，关闭，发布方案，推算-----------------------------------------------------

        #region 招标保存
        /// <summary>
        /// 招标书方案保存
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult SubmitForm(ICSBicDoc details)
        {
            try
            {
                // details is model-bound from the posted form. Any exception from SaveDetail
                // becomes Error(ex.Message); otherwise a fixed success message is returned.
                App.SaveDetail(details);
                return Success("招标书方案保存成功！");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
        /// <summary>
        /// 获取招标书主表详细信息
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        [HttpGet]
        public ActionResult GetFormDetail(string ID, string WorkPoint)
        {
            try
            {
                // The result is indexed by column name, so a missing column throws inside the try
                // and the client gets Error with that message instead of a partial object.
                var dt = App.GetFormDetail(ID, WorkPoint);
                // Every value goes out as its ToString text, so dates and counts reach the client
                // as strings.
                var JsonData = new
                {
                   ID= dt["ID"].ToString(),
                   BidCode= dt["BidCode"].ToString(),
                   BidName= dt["BidName"].ToString(),
                   BidUser= dt["BidUser"].ToString(),
                   StarTime= dt["StarTime"].ToString(),
                   EndTime= dt["EndTime"].ToString(),
                   BidStatus= dt["BidStatus"].ToString(),
                   Remark= dt["Remark"].ToString(),
                   WorkPoint= dt["WorkPoint"].ToString(),
                    ZTBCount= dt["ZTBCount"].ToString(),
                    FileName= dt["FileName"].ToString()
                };
                return Content(JsonData.ToJson());
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
        #endregion 招标保存---------------------------------------------

        #region 招标发布
        /// <summary>
        /// 发布招标书: 开始新一轮报价
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult UpDateByDocNo(string ID, string BidCode, string WorkPoint)
        {
            // The same first-and-last-character strip as GetItemList, applied before publishing.
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            var i = App.UpDateByDocNo(ID, BidCode, WorkPoint);
            // Any positive return counts as success. Zero or a negative value gives the failure
            // text with no App detail.
            if (i > 0)
            {
                return Success("操作成功！");
            }
            else
            {
                return Error("操作失败！");
            }
        }
        #endregion 招标发布

        #region 删除招标书(自己添加的)
        /// <summary>
        /// 删除招标书(自己添加的的方案)
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteBidDoc(string keyValue, string WorkPoint)
        {
            // The stripped WorkPoint goes with keyValue to DeleteBidDoc.
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            var check = App.DeleteBidDoc(keyValue, WorkPoint);
            // An empty or whitespace-only return means success. Any other text means failure but
            // is replaced by a fixed message, unlike DeleteSup.
            if (string.IsNullOrWhiteSpace(check))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error("删除失败");
            }

        }
        #endregion 删除招标书

        #region 关闭招标

        /// <summary>
        ///  关闭招标
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult CloseBidding(string ID, string BidCode, string WorkPoint)
        {
            // Stripped the same way as in UpDateByDocNo; the success test below also uses a count
            // greater than zero.
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            var i = App.CloseBidding(ID, BidCode, WorkPoint);
            if (i > 0)
            {
                return Success("操作成功！");
            }
            else
            {
                return Error("操作失败！");
            }
        }
        #endregion 关闭招标


        #region 从供应商缺货时删除这条供应商信息

        /// <summary>
        /// 从供应商缺货时删除这条供应商信息
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteSup(string keyValue, string WorkPoint)
        {
            // WorkPoint is passed as received here, with no character strip.
            var check = App.DeleteSup(keyValue, WorkPoint);
            // Uses IsNullOrEmpty, not IsNullOrWhiteSpace as in DeleteBidDoc: a whitespace-only
            // return counts as failure, and the App's own text is shown.
            if (string.IsNullOrEmpty(check))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(check);
            }
        }

        /// <summary>
        /// 从明细缺货时删除这条明细信息
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteBD(string keyValue, string WorkPoint)
        {
            // Same rule as DeleteSup: an empty string is success, and any returned text is passed
            // to Error as the message.
            var check = App.DeleteBD(keyValue, WorkPoint);
            if (string.IsNullOrEmpty(check))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(check);
            }
        }
        #endregion 从供应商缺货时删除这条供应商信息
        #endregion 招标保存，删除，关闭，发布方案---------------------------------------------------



        #region 招标书批量导入
        /// <summary>
        /// 在用主表中的ID
        /// </summary>
        /// <param name="BidCode"></param>
        /// <param name="ID"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult UpLoadFileImport(string BidCode, string ID)
        {
            // Each file appends its name and path plus ';', e.g. two files give 'a.pdf;b.doc;' and
            // the two matching full paths.
            string fileNames = "";
            string filePaths = "";
            // Resolved to an absolute path so the containment checks compare full paths.
            string baseDir = Path.GetFullPath(System.Web.HttpContext.Current.Server.MapPath("~/File/ZTBFile/"));
            // A null BidCode becomes '' and resolves to baseDir itself, which IsInFolder accepts.
            // A value such as '..\x' resolves outside baseDir and is rejected. A rooted BidCode
            // makes Combine return it alone, and it is rejected unless it lies inside baseDir.
            string savePath = Path.GetFullPath(Path.Combine(baseDir, BidCode ?? ""));
            if (!IsInFolder(baseDir, savePath))
            {
                return Error("上传失败");
            }
            HttpFileCollection uploadFiles = System.Web.HttpContext.Current.Request.Files;
            for (int i = 0; i < uploadFiles.Count; i++)
            {
                // Joining name and extension keeps only the file-name part of the client-supplied
                // name, dropping any directory prefix it carried.
                var fileName = Path.GetFileNameWithoutExtension(uploadFiles[i].FileName) + Path.GetExtension(uploadFiles[i].FileName);
                // Returning here ends the request before App.UpLoadFile runs; files written in
                // earlier iterations remain in savePath.
                if (IsScriptFile(fileName))
                {
                    return Error("不允许上传该类型的文件！");
                }
                // The folder is created only when a file is processed, so a request with no files
                // creates nothing.
                if (!Directory.Exists(savePath))
                {
                    Directory.CreateDirectory(savePath);
                }
                string path = Path.GetFullPath(Path.Combine(savePath, fileName));
                // A second containment check, this time of the final file path against savePath.
                if (!IsInFolder(savePath, path))
                {
                    return Error("上传失败");
                }

                // The buffer is sized to the declared ContentLength and filled with a single Read
                // call.
                int length = uploadFiles[i].ContentLength;
                byte[] buffer = new byte[length];
                uploadFiles[i].InputStream.Read(buffer, 0, length);
                // FileMode.Create overwrites a file of the same name already in the folder.
                FileStream fs = new FileStream(path, FileMode.Create);
                fs.Write(buffer, 0, buffer.Length);
                fs.Flush();
                fs.Close();
                fs.Dispose();
                fileNames = fileNames + fileName + ";";
                filePaths = filePaths + path + ";";
            }

            // With zero files, empty strings are passed. Success depends only on the App returning
            // a value greater than zero.
            var result = App.UpLoadFile(fileNames, filePaths, BidCode, ID);
            if (result > 0)
            {
                return Success("上传成功！");
            }
            else
            {
                return Error("上传失败");
            }
        }

        /// <summary>
        /// Treats fullPath as inside folder when it equals the folder or lies below it. Both ends
        /// are trimmed of trailing separators first, and case is ignored.
        /// </summary>
        private static bool IsInFolder(string folder, string fullPath)
        {
            string root = folder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string target = fullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // The separator after root matters: with root C:\F\ZTBFile, C:\F\ZTBFile2\x does not
            // start with 'C:\F\ZTBFile\', so it is rejected although it shares the prefix.
            return string.Equals(target, root, StringComparison.OrdinalIgnoreCase)
                || target.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }
        #endregion 招标书批量导入

        #region 招标书批量导入2（新的）
        /// <summary>
        /// 上传物料
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="BidCode"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult UploadFile(string ID, string BidCode, string WorkPoint)
        {
            var result = "";
            try
            {
                // Only the first file of the request is read; any others are ignored.
                HttpFileCollection files = System.Web.HttpContext.Current.Request.Files;
                if (files != null && files.Count > 0)
                {
                    // The extension is lower-cased, so '.XLSX' passes the check below.
                    string fileExtension = Path.GetExtension(files[0].FileName).ToString().ToLower();
                    if (fileExtension != ".xls" && fileExtension != ".xlsx")
                    {
                        // Thrown inside the try, so the message becomes result in the JSON reply
                        // rather than an error response.
                        throw new Exception("只可以选择Excel(.xls .xlsx)文件");
                    }
                    // 'hh' is the 12-hour clock, so the timestamp can repeat within a day; the
                    // GUID keeps each name distinct.
                    string vpath = DateTime.Now.ToString("yyyyMMddhhmmss") + Guid.NewGuid().ToString() + fileExtension;
                    string spPath = System.Web.HttpContext.Current.Server.MapPath("~/File/UPLoadFile/" + vpath);

                    int length = files[0].ContentLength;


                    if (Directory.Exists(spPath))
                        result = "文件已存在";

                    byte[] buffer = new byte[length];
                    files[0].InputStream.Read(buffer, 0, length);

                    // OpenOrCreate on a fresh name creates the file, and the whole buffer is
                    // written from offset 0.
                    FileStream fs = new FileStream(spPath, FileMode.OpenOrCreate);
                    fs.Write(buffer, 0, buffer.Length);
                    fs.Flush();

                    fs.Close();
                    fs.Dispose();
                    //存入数据库逻辑
                    result = App.SetData_PR(spPath, ID, BidCode, WorkPoint);

                    // Runs after SetData_PR has returned, removing the temporary copy; the App's
                    // string stays in result for the reply.
                    if (System.IO.File.Exists(spPath))
                    {
                        //如果文件存在
                        System.IO.File.Delete(spPath);
                    }

                }
                else
                {
                    result = "获取文件失败";
                }
            }
            catch (Exception ex)
            {
                // Every outcome, including exceptions, goes out as {result: text} and never
                // through Error, so the client must read result to tell success from failure.
                result = ex.Message;
            }
            var JsonData = new
            {
                result = result
            };
            return Content(AlviZo.Code.Json.ToJson(JsonData));
        }



        #endregion 招标书批量导入



        #region 新增一条明细后，原来的ID行数量不够，生成多余的ID

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult InsertID(string ID, string WorkPoints)
        {
            // WorkPoints is passed unchanged; the App's string comes back under Result.
            string result = App.InsertID(ID, WorkPoints);
            var JsonData = new
            {
                Result = result
            };
            return Content(AlviZo.Code.Json.ToJson(JsonData));
        }


        #endregion 新增一条明细后，原来的ID行数量不够，生成多余的ID


        #region 招标书用BOX
        public ActionResult GetSubGridJsonBid(string STNO, Pagination pagination, string WorkPoint)
        {
            // Same reply as BicDoc_BidController.GetSubGridJson but read through
            // BicDoc_PublishApp, with no verb or Ajax attribute.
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
        #endregion 招标书用BOX

        #region 询价

        public ActionResult GetBicDocByPU(string queryJson, Pagination pagination, string WorkPoint)
        {
            // Same strip as GetItemList. The App's rows come back with the out pagination.
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            var data = App.GetBicDocByPU(queryJson, out pagination, WorkPoint);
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
        /// 1.拿着询价人员，在介接数据库表中的员工职位表里查询，拿到对应的供应商工作点，返回页面的其中一个参数
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult GetWorkPointByUser()
        {
            try
            {
                // No request arguments are passed; the App call alone decides which rows come
                // back. Exceptions become Error with the message.
                DataTable dt = App.GetWorkPointByUser();
                var JsonData = new
                {
                    rows = dt
                };
                return Content(AlviZo.Code.Json.ToJson(JsonData));
            }
            catch (Exception ex)
            {

                return Error(ex.Message);
            }

        }

        /// <summary>
        /// 1.拿子公司，判断料号的最大单号再加1，赋值询价的单号
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetBidCode(string WorkPoint, string Vendor)
        {
            try
            {
                // WorkPoint and Vendor are passed as received. The App's string comes back under
                // Result, and exceptions go through Error.
                string result = App.GetBidCode(WorkPoint, Vendor);
                var JsonData = new
                {
                    Result = result
                };
                return Content(AlviZo.Code.Json.ToJson(JsonData));
            }
            catch (Exception ex)
            {

                return Error(ex.Message);
            }

        }
        /// <summary>
        /// 下一个物料招标单号
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetBidItemCode(string WorkPoint, string Vendor)
        {
            try
            {
                // Same pattern as GetBidCode, calling the item-code variant of the App.
                string result = App.GetBidItemCode(WorkPoint, Vendor);
                var JsonData = new
                {
                    Result = result
                };
                return Content(AlviZo.Code.Json.ToJson(JsonData));
            }
            catch (Exception ex)
            {

                return Error(ex.Message);
            }
        }
        /// <summary>
        /// 3.提交至OA时：发邮件
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ActionResult SubmitOARejict(string BidCode, string WorkPoint)
        {
            try
            {
                // The App's string is returned under Result even when it describes a problem; only
                // an exception takes the Error path.
                string result = App.SubmitOARejict(BidCode, WorkPoint);
                var JsonData = new
                {
                    Result = result
                };
                return Content(AlviZo.Code.Json.ToJson(JsonData));
            }
            catch (Exception ex)
            {

                // The error text is the fixed prefix followed directly by the exception message,
                // with no separator.
                return Error("推送失败"+ex.Message);
            }
        }
        #endregion 询价

    }
}
