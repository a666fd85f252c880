/*
 * Serves the supplier performance-evaluation screens: the parameterless actions return views, and
 * the remaining actions exchange JSON with those pages. Almost every data action passes its
 * request values unchanged to the single PerFormanceApp held in the App field and wraps the
 * result. Grid actions pass a Pagination by ref so App can fill in the counts, then send rows
 * together with total, page and records. Save and delete actions turn App's outcome into Success
 * or Error responses. Two upload actions write posted files under ~/File: one keeps them in a
 * folder per vendor, and the other imports a spreadsheet through App.SetData_PR and then removes
 * it.
 */
using AlviZo.Application.SRM;
using AlviZo.Code;
using System;
using System.Data;
using System.IO;
using System.Web;
using System.Web.Mvc;

namespace AlviZo.Web.Areas.SRM.Controllers
{
    /// <summary>
    /// Inherits Success, Error and IsScriptFile from ControllerBase; every JSON body here is built
    /// with the ToJson extension.
    /// </summary>
    public class PerFormanceController : ControllerBase
    {
        /// <summary>
        /// Created with the controller; ASP.NET MVC builds a controller per request, so each
        /// request gets its own App instance.
        /// </summary>
        PerFormanceApp App = new PerFormanceApp();
        /// <summary>
        /// This and the following parameterless actions return the view that matches the action
        /// name, with no model.
        /// </summary>
        public ActionResult PerFormanceMark()
        {
            return View();
        }
        public ActionResult PerFormanceType()
        {
            return View();
        }
        public ActionResult PerFormanceTypeAdd()
        {
            return View();
        }
        public ActionResult PerFormanceTypeRel()
        {
            return View();
        }
        public ActionResult PerFormanceMarkSearch()
        {
            return View();
        }
        public ActionResult PerFormanceTargetAdd()
        {
            return View();
        }
        public ActionResult PerFormanceTarget()
        {
            return View();
        }
        //录入厂商考核发布
        public ActionResult PerFormanceMarkAdd()
        {
            return View();
        }
        //录入考核结果-维护厂商
        public ActionResult PerFormanceMarkAddInv()
        {
            return View();
        }
        public ActionResult PerFormanceMarkByVendor()
        {
            return View();
        }
        public ActionResult PerFormanceMarkMaintenance()
        {
            return View();
        }

        
        /// <summary>
        /// Model binding fills pagination from the query string; queryJson is passed to App as raw
        /// text, and the action never parses it.
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJson(Pagination pagination, string queryJson)
        {
            // Object initializer members are evaluated in order, so rows calls App first, and App
            // may update pagination through ref before total, page and records are read; moving
            // rows below them would send the counts from before the query.
            var data = new
            {
                rows = App.GetGridJson(queryJson, ref pagination),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(data.ToJson());
        }
        //考评表item里面的条款
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetPerFormanceMark(Pagination pagination, string BidCode)
        {
            // Same envelope as GetGridJson, but filtered by the BidCode string instead of a
            // queryJson filter.
            var data = new
            {
                rows = App.GetPerFormanceMark(BidCode, ref pagination),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(data.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetPerFormanceMarkByMain(Pagination pagination, string objArr, string WorkPoint)
        {
            // Here pagination is the first argument to App, ahead of objArr and WorkPoint, unlike
            // the queryJson grids.
            var data = new
            {
                rows = App.GetPerFormanceMarkByMain(ref pagination, objArr, WorkPoint),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(data.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetPerFormanceMarkByMainUpdate(Pagination pagination, string objArr, string WorkPoint)
        {
            // Same argument order and envelope as GetPerFormanceMarkByMain, sent to App's update
            // variant.
            var data = new
            {
                rows = App.GetPerFormanceMarkByMainUpdate(ref pagination, objArr, WorkPoint),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(data.ToJson());
        }
        //根据编号查询出数据
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetPerFormanceMarkGrid(Pagination pagination, string queryJson)
        {
            // Paged grid filtered by queryJson, sent in the same envelope.
            var data = new
            {
                rows = App.GetPerFormanceMarkGrid(queryJson, ref pagination),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(data.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetPerFormanceMarkGridByVendor(Pagination pagination, string queryJson)
        {
            // Vendor-side counterpart of GetPerFormanceMarkGrid, with the same paging and
            // envelope.
            var data = new
            {
                rows = App.GetPerFormanceMarkGridByVendor(queryJson, ref pagination),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(data.ToJson());
        }
        //取排版信息
        public ActionResult GetPerFormanceMarkBYColumn(string BidCode)
        {
            // Serializes the whole DataTable with no paging envelope; the action has no verb or
            // Ajax attribute.
            DataTable dt = App.GetPerFormanceMarkBYColumn(BidCode);
            return Content(dt.ToJson());
        }
        //条款成绩
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetEMSCORE()
        {
            try
            {
                // A DBNull in MITEMSCORE becomes an empty string through ToString, and a missing
                // column makes DataRow throw; either way, any exception ends in the catch and its
                // message is returned through Error.
                DataRow row= App.GetEMSCORE();
                var data = new
                {
                    score = row["MITEMSCORE"].ToString()
                };

                return Content(data.ToJson());
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
        //条款成绩   查询     发布时使用这个
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetList(string MITEMCODE,string WorkPoint)
        {
            try
            {
                // Expects a row from App; WorkPoint is sent back under the key WorkPointR, while
                // the other four keys match their column names.
                DataRow row=App.GetList(MITEMCODE,WorkPoint);

                var data = new
                {
                    WorkPointR=row["WorkPoint"].ToString(),
                    MITEMCODE = row["MITEMCODE"].ToString(),
                    MITEMNAME = row["MITEMNAME"].ToString(),
                    MITEMDESCRIPTION = row["MITEMDESCRIPTION"].ToString(),
                    MITEMSCORE = row["MITEMSCORE"].ToString()
                };

                return Content(data.ToJson());
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
        //保存表item
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitPERFTEMPLATEMItem(string keyValue, string ID)
        {
            try
            {
                // keyValue and ID go to App unchanged; only an exception stops the fixed success
                // message.
                App.SubmitPERFTEMPLATEMItem(keyValue, ID);
                return Success("保存成功！");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
        //保存表
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult SavePerFormance(string keyValue)
        {
            try
            {
                // Whatever App throws is sent as the error text; otherwise the response is the
                // same fixed success message.
                App.SavePerFormance(keyValue);
                return Success("保存成功！");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
        //根据编码查出文件类型
        [HttpGet]
        public ActionResult GetICSPERFTEMPLATEMITEM(string queryJson)
        {
            // Sent to the client as a plain DataTable, with no rows/total envelope.
            DataTable dt = App.GetICSPERFTEMPLATEMITEM(queryJson);
            return Content(dt.ToJson());
        }
        //更该类型
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitICSPERFTEMPLATEMITEM(string keyValue, string keyValue2)
        {
            try
            {
                // Both key strings are forwarded as they are; the action parses neither.
                App.SubmitICSPERFTEMPLATEMITEM(keyValue,keyValue2);
                return Success("保存成功！");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
        //删除考核模板Parent
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeletePerFormanceType(string keyValue)
        {
            // An err that is only whitespace still counts as success, and any error text from App
            // is replaced by a generic failure message.
            string err = App.DeletePerFormanceType(keyValue);
            if (string.IsNullOrWhiteSpace(err))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error("删除失败");
            }
        }
        //考核结果查询
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetPerFormanceMarkSearch(Pagination pagination, string queryJson)
        {
            // Result search in the standard paged envelope.
            var data = new
            {
                rows = App.GetPerFormanceMarkSearch(queryJson, ref pagination),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(data.ToJson());
        }
        //正常目标制订查询
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetPerFormanceTarget(Pagination pagination, string queryJson)
        {
            // Target list in the standard paged envelope.
            var data = new
            {
                rows = App.GetPerFormanceTarget(queryJson, ref pagination),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(data.ToJson());
        }
        //根据ID找出修改窗口的信息
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetPerFormanceTargetAdd(string ID)
        {
            try
            {
                // Every field is sent as the string form of its column, so dates reach the client
                // as text in whatever format ToString gives them.
                DataRow row = App.GetPerFormanceTargetAdd(ID);

                var data = new
                {
                    NORMALTARGETCATEGORY = row["NORMALTARGETCATEGORY"].ToString(),
                    NORMALTARGETValue = row["NORMALTARGETValue"].ToString(),
                    TARGETSCORE = row["TARGETSCORE"].ToString(),
                    EffDate = row["EffDate"].ToString(),
                    DisDate = row["DisDate"].ToString(),
                };

                return Content(data.ToJson());
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
        //正常目标制订更改
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitPerFormanceTarget(string keyValue, string ID)
        {
            try
            {
                // keyValue carries the edited data and ID names the record; both go straight to
                // App.
                App.SubmitPerFormanceTarget(keyValue,ID);
                return Success("保存成功！");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
        //删除考核结果 
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeletePerFormance(string keyValue)
        {
            // Same rule as DeletePerFormanceType: success only when err is null, empty or
            // whitespace, and the error text itself is not returned.
            string err = App.DeletePerFormance(keyValue);
            if (string.IsNullOrWhiteSpace(err))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error("删除失败");
            }
        }
        //取分数
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetScore(string WorkPoint)
        {
            try
            {
                // Score stays a decimal, so the JSON holds a number here, unlike GetEMSCORE and
                // GetScoreByTarget, which send strings.
                decimal score = App.GetScore(WorkPoint);
                var data = new
                {
                   Score=score
                };

                return Content(data.ToJson());
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
        //取分数
        public ActionResult GetScoreByTarget(string EffDate,string DisDate)
        {
            try
            {
                // No verb or Ajax attribute, so this answers any request; the two dates are passed
                // to App as raw strings.
                string score = App.GetScoreByTarget(EffDate,DisDate);
                var data = new
                {
                    Score = score
                };

                return Content(data.ToJson());
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetEMSCOREByTarget(string EffDate, string DisDate)
        {
            try
            {


                // Returns the clause score for the date range as a string, using the same row
                // handling as GetEMSCORE.
                DataRow row = App.GetEMSCOREByTarget(EffDate,DisDate);

                var data = new
                {
                    score = row["MITEMSCORE"].ToString()
                };

                return Content(data.ToJson());
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteICSPERFCHECKRESULT(string keyValue)
        {
            // Unlike the other deletes, only a null or empty err counts as success, and App's own
            // error text is sent back to the client.
            string err = App.DeleteICSPERFCHECKRESULT(keyValue);
            if (string.IsNullOrEmpty(err))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(err);
            }
        }
        //厂商对条款进行自评估
        public ActionResult SaveFormTiJiaoZB(string arrayShellFabricDetail,string Type)
        {
            try
            {
                // arrayShellFabricDetail and Type are forwarded unparsed; the action has no verb
                // attribute.
                App.SaveFormTiJiaoZB(arrayShellFabricDetail,Type);
                return Success("保存成功");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
        //录入考核结果维护厂商--暂存--提交
        public ActionResult SaveFormMarkMaintenance(string queryJson)
        {
            try
            {
                // One action serves both staging and submitting, so the choice between them must
                // be carried inside queryJson for App to act on.
                App.SaveFormMarkMaintenance(queryJson);
                return Success("保存成功");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
        //录入考核结果--维护厂商--考核详情
        public ActionResult SaveFormOK(string json)
        {
            try
            {
                // Saves the detail json through App.SaveFormOK; SaveFormNG below follows the same
                // pattern through its own App method.
                App.SaveFormOK(json);
                return Success("保存成功");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
        public ActionResult SaveFormNG(string json)
        {
            try
            {
                App.SaveFormNG(json);
                return Success("保存成功");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
        //录入考核结果-维护厂商-考核详情 Publish
        public ActionResult PERFPublish(string json)
        {
            // Returns App's string as the raw body, with no Success/Error wrapping and no catch;
            // PERFClose works the same way.
            return Content( App.PERFPublish(json));
        }
        //录入考核结果-维护厂商-考核详情 Close
        public ActionResult PERFClose(string json)
        {
            return Content(App.PERFClose(json));
        }
        //录入考核结果-维护厂商-考核详情 Delete
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult PERFDELETE(string json)
        {
            // POST only with an anti-forgery token; a non-empty err is sent back as the error
            // message.
            string err = App.PERFdelete(json);
            if (string.IsNullOrEmpty(err))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(err);
            }
        }
        //自评估及对展示：详情   考评时看自评分
        public ActionResult GetPerFormanceMarkInfo(string objArr, string WorkPoint)
        {
            // Only rows are sent, with no paging fields, so the client receives the full table.
            DataTable dt = App.GetPerFormanceMarkInfo(objArr,WorkPoint);
            var data = new
            {
                rows= dt
            };
            return Content(data.ToJson());
        }
        //上传文件
        [HttpPost]
        public ActionResult UpLoadFileImport(string VENDORCODE,string CERTIFICATEITEMCODE)
        {
            var user = OperatorProvider.Provider.GetCurrent().UserCode;
            string FIELDNAME = "";
            string ALLADDRESS = "";
            try
            {
                // Handles every posted file in order; an early return for one file leaves the
                // files written before it on disk.
                HttpFileCollection files = System.Web.HttpContext.Current.Request.Files;
                for (int i = 0; i < files.Count; i++)
                {


                    // The certificate item code is placed between the base name and the extension,
                    // so a.pdf with code C01 is stored as aC01.pdf; the same upload repeated for
                    // the same vendor lands on the same name.
                    string filename = Path.GetFileNameWithoutExtension(files[i].FileName) + CERTIFICATEITEMCODE + Path.GetExtension(files[i].FileName);
                    // The check runs on the composed name, whose extension is still the one from
                    // the uploaded file.
                    if (IsScriptFile(filename))
                    {
                        return Error("不允许上传该类型的文件！");
                    }

                    // All three paths are mapped from ~/File/PerFormanceFile/, and VENDORCODE and
                    // the file name are joined in without any change.
                    string basePath = System.Web.HttpContext.Current.Server.MapPath("~/File/PerFormanceFile/");
                    string filePath = System.Web.HttpContext.Current.Server.MapPath("~/File/PerFormanceFile/" + VENDORCODE + "/");
                    string AllAddress = System.Web.HttpContext.Current.Server.MapPath("~/File/PerFormanceFile/" + VENDORCODE + "/" + filename);
                    // The vendor folder must resolve inside the base folder, and the file inside
                    // the vendor folder; for example, VENDORCODE ..\x resolves beside
                    // PerFormanceFile and is rejected before anything is created or written.
                    if (!IsUnderFolder(filePath, basePath) || !IsUnderFolder(AllAddress, filePath))
                    {
                        return Error("文件路径无效");
                    }
                    // The folder is created only after both path checks pass.
                    if (!Directory.Exists(filePath))
                    {
                        Directory.CreateDirectory(filePath);
                    }


                    // The buffer is sized from ContentLength, so each file is held whole in memory
                    // before it is written.
                    int length = files[i].ContentLength;
                    //创建一个字符数组，长度为图片的大小  
                    byte[] imgByte = new byte[length];
                    //读取图片字符流  
                    files[i].InputStream.Read(imgByte, 0, length);
                    //文件保存  
                    System.IO.FileStream impFile = new FileStream(AllAddress, FileMode.Create);
                    // FileMode.Create truncates an existing file of the same name, so a repeated
                    // upload replaces the earlier content.
                    impFile.Write(imgByte, 0, imgByte.Length);
                    impFile.Flush();
                    impFile.Close();
                    impFile.Dispose();

                    FIELDNAME = FIELDNAME + filename + ";";
                    ALLADDRESS = ALLADDRESS + AllAddress + ";";
                }
                return Success("上传成功！");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
        /// <summary>
        /// Returns true when path resolves inside folder; both are put through Path.GetFullPath,
        /// which collapses .. segments before the prefix test.
        /// </summary>
        private static bool IsUnderFolder(string path, string folder)
        {
            string full = Path.GetFullPath(path);
            // Exactly one trailing separator is kept, so a sibling such as PerFormanceFileX does
            // not match the prefix PerFormanceFile\, while an empty VENDORCODE, whose path equals
            // the base folder, still matches.
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // Matching ignores case, which fits Windows file paths.
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Imports only the first posted file and always answers with JSON of the form message,
        /// whose text is empty or App's result on success.
        /// </summary>
        [HttpPost]
        public ActionResult UploadFile()
        {
            string s = "";
            try
            {
                HttpFileCollection files = System.Web.HttpContext.Current.Request.Files;
                if (files != null && files.Count > 0)
                {
                    // Lower-casing lets .XLS and .XLSX pass the check as well.
                    string extension = System.IO.Path.GetExtension(files[0].FileName).ToString().ToLower();
                    if (extension != ".xls" && extension != ".xlsx")
                    {
                        // Setting s does not stop the following steps; the file is still written
                        // and deleted, but the import at the end is skipped because s is no longer
                        // empty.
                        s = "只可以选择Excel(.xls .xlsx)文件";
                    }
                    // Name is the current time in yyyyMMddhhmmss format, then a new Guid, then the
                    // extension; the Guid keeps names distinct even within the same second.
                    string name = DateTime.Now.ToString("yyyyMMddhhmmss") + Guid.NewGuid().ToString() + extension;
                    string filePath = System.Web.HttpContext.Current.Server.MapPath("~/File/UPLoadFile/" + name);
                    int length = files[0].ContentLength;
                    if (System.IO.Directory.Exists(filePath)) s = "文件已存在";

                    byte[] imgByte = new byte[length];
                    files[0].InputStream.Read(imgByte, 0, length);
                    FileStream impFile = new FileStream(filePath, FileMode.OpenOrCreate);
                    impFile.Write(imgByte, 0, imgByte.Length);
                    impFile.Flush();
                    impFile.Close();
                    impFile.Dispose();
                    // App.SetData_PR runs only when no earlier message was set, and whatever
                    // string it returns becomes the reply.
                    if (s == "") s = App.SetData_PR(filePath);
                    // The stored copy exists only for the import and is removed once App has read
                    // it.
                    if (System.IO.File.Exists(filePath))
                    {
                        System.IO.File.Delete(filePath);
                    }
                }
                else
                {
                    s = "获取文件失败";
                }
            }
            catch (Exception ex)
            {
                // Exceptions are returned in the same message shape rather than through Error, so
                // the client reads one format in every case.
                s = ex.Message;
            }
            var data = new
            {
                message = s
            };
            return Content(data.ToJson());
        }
        //下拉框厂商查询
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetVendorList(Pagination pagination,string queryJson,string WorkPoint,string year,string Moth,string Day)
        {
            // WorkPoint, year, Moth and Day are passed to App as raw strings along with the usual
            // paging.
            var data = new
            {
                rows = App.GetVendorList(queryJson, ref pagination,WorkPoint,year,Moth,Day),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(data.ToJson());
        }
    }
}
