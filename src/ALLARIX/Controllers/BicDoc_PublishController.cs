/*
 * Serves the bid-publishing screens: view actions return pages, and the other actions call one
 * PNBicDoc_PublishApp and send its results back as JSON or as Success/Error results. Paged lookups
 * hand a Pagination to App by ref, then copy its total, page and records into the reply next to
 * the rows. Several actions strip the first and last character of WorkPoint before use, while
 * others pass it through as received. Attachments are written under ~/File/ZTBFile/<BidCode> after
 * two containment checks and then recorded through App. An Excel import is saved to a uniquely
 * named temporary file, handed to App.SetData_PR and then deleted.
 */
using AlviZo.Application.ALLARIX;
using AlviZo.Code;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Domain.ViewModel;
using NPOI.HSSF.Util;
using NPOI.HSSF.UserModel;
using NPOI.SS.Util;
using NPOI.SS.UserModel;
using System;
using System.Data;
using System.IO;
using System.Web;
using System.Web.Mvc;

namespace AlviZo.Web.Areas.ALLARIX.Controllers
{
    public class BicDoc_PublishController : ControllerBase
    {
        /// <summary>
        /// The controller keeps no state beyond this field; apart from the file writes in the
        /// upload actions, all reading and saving of bid data goes through this instance.
        /// </summary>
        PNBicDoc_PublishApp App = new PNBicDoc_PublishApp();
        #region 获取数据
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJson(Pagination pagination, string queryJson)
        {
            // Anonymous-object members are initialized in the order written, so rows runs
            // App.GetGridJson first, and total, page and records then read the values it wrote
            // into pagination through ref.
            var data = new
            {
                rows = App.GetGridJson(queryJson, ref pagination),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(data.ToJson());
        }
        #endregion
        #region 招标发布

        /// <summary>
        /// 招标发布
        /// </summary>
        /// <returns></returns>
        public ActionResult ICSBicDoc_PubLish()
        {
            return View();
        }
        /// <summary>
        /// 新增招标发布
        /// </summary>
        /// <returns></returns>
        public ActionResult ICSBicDocAdd_PubLish()
        {
            return View();
        }
        /// <summary>
        /// 查看招标发布
        /// </summary>
        /// <returns></returns>
        public ActionResult ICSBicDocDetail_PubLish()
        {
            return View();
        }
        /// <summary>
        /// 物料
        /// </summary>
        /// <returns></returns>
        public ActionResult ICSBicDoc_Item()
        {
            return View();
        }
        /// <summary>
        /// 供应商
        /// </summary>
        /// <returns></returns>
        public ActionResult ICSBicDoc_Supplier()
        {
            return View();
        }
        /// <summary>
        /// 平台 - 招标评估                       
        /// </summary>
        /// <returns></returns>
        public ActionResult ICSBicDocByPU()
        {
            return View();
        }
        /// <summary>
        /// 供应商定标
        /// </summary>
        /// <returns></returns>
        public ActionResult ICSBicDoc_AddFCS()
        {
            return View();
        }

        /// <summary>
        /// 获取采购员
        /// </summary>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetBidUser(string WorkPoint)
        {
            // The DataTable is serialized as is, so the client receives whatever columns
            // App.GetBidUser returns for that WorkPoint.
            DataTable dt = App.GetBidUser(WorkPoint);
            return Content(dt.ToJson());
        }
        /// <summary>
        /// 查找物料号码
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="pagination"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetBidDocBDInfoByCode(string queryJson, Pagination pagination)
        {
            // App fills the paging counts into pagination through ref before the reply object
            // reads them; unlike GetBidDocBDInfoByBidCode, no WorkPoint is passed here.
            DataTable dt = App.GetBidDocBDInfoByCode(queryJson, ref pagination);
            var data = new
            {
                rows = dt,
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };

            return Content(data.ToJson());
        }
        /// <summary>
        /// 查找招标物料信息
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="pagination"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetBidDocBDInfoByBidCode(string queryJson, Pagination pagination,string WorkPoint)
        {
            DataTable dt = App.GetBidDocBDInfoByBidCode(queryJson, ref pagination,WorkPoint);
            var data = new
            {
                rows = dt,
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(data.ToJson());
        }
        /// <summary>
        /// 查找供应商信息
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="pagination"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetBidDocGYSInfoByCode(string queryJson, Pagination pagination, string WorkPoint)
        {
            // WorkPoint reaches App unchanged here, without the outer-character stripping done in
            // GetItemList.
            DataTable dt = App.GetBidDocGYSInfoByCode(queryJson, ref pagination,WorkPoint);
            var data = new
            {
                rows = dt,
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(data.ToJson());
        }
        /// <summary>
        /// 查找物料信息
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="pagination"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetItemList(Pagination pagination, string queryJson,string WorkPoint)
        {
            // Removes the first and last character of WorkPoint, so a six-character value keeps
            // its middle four. A value shorter than two characters makes Substring throw
            // ArgumentOutOfRangeException and null throws NullReferenceException; this action
            // catches neither.
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            DataTable dt = App.GetItemList(queryJson, ref pagination, WorkPoint);
            var data = new
            {
                rows = dt,
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };

            return Content(data.ToJson());
        }

        /// <summary>
        /// 查找供应商信息
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="pagination"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetVendorList(Pagination pagination, string queryJson,string WorkPoint)
        {
            // WorkPoint is passed as received here, whereas GetItemList strips its outer
            // characters first.
            DataTable dt = App.GetVendorList(queryJson, ref pagination,WorkPoint);
            var data = new
            {
                rows = dt,
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };

            return Content(data.ToJson());
        }
        /// <summary>
        /// 保存抬头数据
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult SubmitForm(ICSBicDoc details)
        {
            try
            {
                // Any exception from SaveDetail becomes an Error result carrying its message; only
                // a save that returns normally reports success.
                App.SaveDetail(details);
                return Success("招标书方案保存成功！");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
        /// <summary>
        /// 获取ICSBIDDoc明细
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        [HttpGet]
        public ActionResult GetFormDetail(string ID, string WorkPoint)
        {
            try
            {
                // Each field is read by column name and turned into a string, so a DBNull value
                // becomes an empty string. A null row or a missing column throws, and the
                // exception message is returned through Error.
                DataRow dr = App.GetFormDetail(ID, WorkPoint);
                var data = new
                {
                    ID = dr["ID"].ToString(),
                    BidCode = dr["BidCode"].ToString(),
                    BidName = dr["BidName"].ToString(),
                    BidUser = dr["BidUser"].ToString(),
                    StarTime = dr["StarTime"].ToString(),
                    EndTime = dr["EndTime"].ToString(),
                    BidStatus = dr["BidStatus"].ToString(),
                    Remark = dr["Remark"].ToString(),
                    WorkPoint = dr["WorkPoint"].ToString(),
                    ZTBCount = dr["ZTBCount"].ToString(),
                    FileName = dr["FileName"].ToString()
                };
                return Content(data.ToJson());
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
           
        }
        /// <summary>
        /// 根据抬头编码更新数据
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="BidCode"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult UpDateByDocNo(string ID, string BidCode,string WorkPoint)
        {
            // Same outer-character stripping as GetItemList. App reports the number of affected
            // rows, and only a count above zero is treated as success.
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            int rows = App.UpDateByDocNo(ID, BidCode, WorkPoint);
            if (rows > 0)
            {
                return Success("操作成功！");
            }
            else
            {
                return Error("操作失败！");
            }

        }
        /// <summary>
        /// 根据抬头编码删除数据
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteBidDoc(string keyValue,string WorkPoint)
        {
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            // An empty or whitespace-only result from App means the delete succeeded; any other
            // text is replaced by a fixed failure message rather than shown to the user.
            string res = App.DeleteBidDoc(keyValue, WorkPoint);
            if (string.IsNullOrWhiteSpace(res))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error("删除失败");
            }
        }
        /// <summary>
        /// 关闭招标
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="BidCode"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult CloseBidding(string ID, string BidCode,string WorkPoint)
        {
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            // After the same WorkPoint stripping, success depends only on App reporting more than
            // zero affected rows.
            int rows = App.CloseBidding(ID, BidCode, WorkPoint);
            if (rows > 0)
            {
                return Success("操作成功！");
            }
            else
            {
                return Error("操作失败！");
            }
        }
        /// <summary>
        /// 删除供应商
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteSup(string keyValue,string WorkPoint)
        {
            // WorkPoint goes to App unchanged, and a non-empty result is itself sent back as the
            // error text. IsNullOrEmpty treats a whitespace-only result as failure, unlike the
            // check in DeleteBidDoc.
            string res = App.DeleteSup(keyValue, WorkPoint);
            if (string.IsNullOrEmpty(res))
            {

                return Success("删除成功！");
            }
            else
            {

                return Error(res);
            }
        }

        /// <summary>
        /// 删除物料
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteBD(string keyValue,string WorkPoint)
        {
            // Mirrors DeleteSup: App's returned text becomes the error message, and only a null or
            // empty result means success.
            string res = App.DeleteBD(keyValue, WorkPoint);
            if (string.IsNullOrEmpty(res))
            {

                return Success("删除成功！");
            }
            else
            {
                
                return Error(res);
            }
        }

        /// <summary>
        /// 上传附件
        /// </summary>
        /// <param name="BidCode"></param>
        /// <param name="ID"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult UpLoadFileImport(string BidCode, string ID)
        {
            // Names and saved paths of all files are collected into these two strings, each entry
            // followed by a semicolon; for example, two uploads give "a.pdf;b.pdf;".
            string fileNames = "";
            string filePaths = "";
            HttpFileCollection files = System.Web.HttpContext.Current.Request.Files;
            for (int i = 0; i < files.Count; i++)
            {
                // Rebuilding the name from its stem and extension drops any folder part the
                // browser sent, so C:\docs\spec.pdf becomes spec.pdf.
                string fileName = Path.GetFileNameWithoutExtension(files[i].FileName) + Path.GetExtension(files[i].FileName);
                // A rejected file ends the whole request at once; files saved earlier in the loop
                // stay on disk and App.UpLoadFile is never reached.
                if (IsScriptFile(fileName))
                {
                    return Error("不允许上传该类型的文件！");
                }

                // The BidCode folder must resolve inside the base folder; a BidCode whose
                // parent-directory segments climb out fails IsInsideFolder, and the upload stops.
                string baseFolder = System.Web.HttpContext.Current.Server.MapPath("~/File/ZTBFile/");
                string uploadPath = System.Web.HttpContext.Current.Server.MapPath("~/File/ZTBFile/" + BidCode);//上传路径
                if (!IsInsideFolder(baseFolder, uploadPath))
                {
                    return Error("上传失败");
                }
                if (!Directory.Exists(uploadPath))
                {

                    Directory.CreateDirectory(uploadPath);
                }
                // The final path is checked again against the BidCode folder, so the file name
                // cannot place the file anywhere else.
                string filePath = System.Web.HttpContext.Current.Server.MapPath("~/File/ZTBFile/" + BidCode + "/" + fileName);
                if (!IsInsideFolder(uploadPath, filePath))
                {
                    return Error("上传失败");
                }
                // The whole upload is held in one byte array of ContentLength bytes; a zero-length
                // upload produces an empty file.
                Int32 fileLength = files[i].ContentLength;
                byte[] input = new byte[fileLength];
                //将文件写到服务器指定位置  
                files[i].InputStream.Read(input, 0, fileLength);
                // FileMode.Create overwrites any file with the same name already in this BidCode
                // folder.
                FileStream fs = new FileStream(filePath, FileMode.Create);
                fs.Write(input, 0, input.Length);
                fs.Flush();
                fs.Close();
                fs.Dispose();
                fileNames += fileName + ";";
                filePaths += filePath + ";";
            }
            // App records the joined names and paths for this BidCode and ID. With no files
            // posted, the loop is skipped and App receives two empty strings.
            int rows = App.UpLoadFile(fileNames, filePaths, BidCode, ID);
            if (rows > 0)
            {
                return Success("上传成功！");
            }
            else
            {
                return Error("上传失败");
            }
        }

        /// <summary>
        /// Both paths are expanded with Path.GetFullPath, stripped of trailing slashes and given
        /// exactly one separator, then compared case-insensitively as prefixes. The added separator
        /// stops a sibling with a longer name from matching: root C:\F\A\ is not a prefix of
        /// C:\F\AB\. A path equal to the folder itself counts as inside.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string root = Path.GetFullPath(folder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        #endregion
        #region  上传明细数据
        /// <summary>
        /// 上传EXCEL
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="BidCode"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult UploadFile(string ID, string BidCode, string WorkPoint)
        {
            // Every outcome, including exceptions, ends up in result and is returned under the
            // success key, so the client must read that text to tell success from failure.
            string result = "";
            try
            {
                #region 文件上传
                HttpFileCollection files = System.Web.HttpContext.Current.Request.Files;
                if (files != null && files.Count > 0)
                {
                    // The extension is lower-cased before the check, so .XLS and .Xlsx are also
                    // accepted; only the first posted file is processed.
                    string extension = Path.GetExtension(files[0].FileName).ToString().ToLower();//获取文件后缀名

                    if (extension != ".xls" && extension != ".xlsx")
                    {
                        throw new Exception("只可以选择Excel(.xls .xlsx)文件");
                    }
                    // A timestamp plus a new GUID keeps concurrent imports from sharing a file
                    // name.
                    string fileName = DateTime.Now.ToString("yyyyMMddhhmmss") + Guid.NewGuid().ToString() + extension;//文件名

                    string uploadPath = System.Web.HttpContext.Current.Server.MapPath("~/File/UPLoadFile/" + fileName);//上传路径

                    Int32 fileLength = files[0].ContentLength;

                    if (Directory.Exists(uploadPath)) result = "文件已存在";

                    byte[] input = new byte[fileLength];
                    //将文件写到服务器指定位置  
                    files[0].InputStream.Read(input, 0, fileLength);
                    FileStream fs = new FileStream(uploadPath, FileMode.OpenOrCreate);
                    fs.Write(input, 0, input.Length);
                    fs.Flush();
                    fs.Close();
                    fs.Dispose();
                    // App parses the saved workbook for this bid, and its returned text becomes
                    // the response.
                    result = App.SetData_PR(uploadPath, ID, BidCode, WorkPoint);
                    // Once App has returned, the temporary workbook is removed, so the file does
                    // not stay under ~/File/UPLoadFile.
                    if (System.IO.File.Exists(uploadPath))
                    {
                        System.IO.File.Delete(uploadPath);
                    }
                }
                else
                {
                    result = "获取文件失败";
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Exception text, including the non-Excel message thrown above, goes out in the
                // same success field.
                result = ex.Message;
            }
            var data = new
            {
                success = result
            };
            return Content(data.ToJson());


        }
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult InsertID(string ID, string WorkPoints)
        {
            // App's text is passed back unchanged under the success key, in the same shape
            // UploadFile uses.
            string result = App.InsertID(ID, WorkPoints);
            var data = new
            {
                success = result
            };
            return Content(data.ToJson());
        }
        #endregion
        /// <summary>
        /// 根据招标单号获取物料
        /// </summary>
        /// <param name="STNO"></param>
        /// <param name="pagination"></param>
        /// <returns></returns>
        public ActionResult GetSubGridJsonBid(string STNO, Pagination pagination, string WorkPoint)
        {
            // Same ref-pagination pattern as GetGridJson, with WorkPoint passed unchanged.
            var data = new
            {
                rows = App.GetSubGridJsonBid(STNO, ref pagination,WorkPoint),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(data.ToJson());
        }


        /// <summary>
        /// 平台 - 招标评估
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="pagination"></param>
        /// <returns></returns>
        public ActionResult GetBicDocByPU(string queryJson, Pagination pagination, string WorkPoint)
        {
            // Strips WorkPoint's outer characters as GetItemList does, and throws the same
            // exception on values under two characters.
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            var data = new
            {
                rows = App.GetBicDocByPU(queryJson, ref pagination, WorkPoint),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(data.ToJson());
        }

        #region 根据用户登陆名获取抬头
        [HttpGet]
        public ActionResult GetWorkPointByUser()
        {
            try
            {
                // App takes no argument here. The table is returned under the GYS2 key, and any
                // exception becomes an Error result.
                DataTable dt = App.GetWorkPointByUser();
                var data = new
                {
                    GYS2 = dt
                };
                return Content(data.ToJson());
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
           
        }
        /// <summary>
        /// 获取招标单号
        /// </summary>
        /// <param name="WorkPoint"></param>
        /// <param name="Vendor"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetBidCode(string WorkPoint, string Vendor)
        {
            try
            {
                // App builds the code from WorkPoint and Vendor. The code is sent back as number,
                // and a failure becomes Error with the exception message.
                string getnumber = App.GetBidCode(WorkPoint, Vendor);
                var data = new
                {
                    number = getnumber
                };

                return Content(data.ToJson());
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }

        /// <summary>
        /// 获取物料招标单
        /// </summary>
        /// <param name="WorkPoint"></param>
        /// <param name="Vendor"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetBidItemCode(string WorkPoint, string Vendor)
        {
            try
            {
                // Same shape as GetBidCode, with the result under the item key.
                string bditemcode = App.GetBidItemCode(WorkPoint, Vendor);
                var data = new
                {
                    item = bditemcode
                };

                return Content(data.ToJson());
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }

        #region  OA审批
        /// <summary>
        /// OA审批
        /// </summary>
        /// <param name="BidCode"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult SubmitOARejict(string BidCode, string WorkPoint)
        {
            try
            {
                // App's message is returned under success; if App throws, the failure wording is
                // prefixed to the exception message.
                string msg = App.SubmitOARejict(BidCode, WorkPoint);
                var data = new
                {
                    success = msg
                };
                return Content(data.ToJson());
            }
            catch (Exception ex)
            {
                return Error("推送失败" + ex.Message);
            }
        }
        #endregion
        #endregion
    }
}
