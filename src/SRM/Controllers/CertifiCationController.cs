/*
 * Serves the supplier certification screens of the SRM area. The parameterless actions return
 * views, and the other actions are JSON endpoints that pass request values to one CertifiCationApp
 * instance and wrap what it returns. Grid endpoints pass Pagination by ref, so the counts App sets
 * come back inside a {total, page, records, rows} envelope. Single-record readers copy named
 * DataRow columns into anonymous objects as strings. Save and delete actions turn exceptions or
 * returned error strings into Success or Error results. Upload actions write posted files under
 * ~/File and then record the semicolon-joined names through App; the Excel import deletes its
 * stored copy after App has processed it.
 */
using AlviZo.Application.SRM;
using AlviZo.Code;
using System;
using System.IO;
using System.Web;
using System.Web.Mvc;

namespace AlviZo.Web.Areas.SRM.Controllers
{
    /// <summary>
    /// Success and Error come from ControllerBase and give the shared result shape. Every action
    /// here that catches an exception reports its message through Error, except
    /// SubmitVendorRegister, which builds its own {success, code} object.
    /// </summary>
    public class CertifiCationController : ControllerBase
    {
        /// <summary>
        /// A new App is created with each controller instance, and MVC builds a controller per
        /// request by default, so this field carries no App state from one request to the next.
        /// </summary>
        private CertifiCationApp App = new CertifiCationApp();
        #region 供应商认证维护

        /// <summary>
        /// Like every parameterless action in this region, it returns the view that matches the
        /// action name by MVC convention and loads no data on the server.
        /// </summary>
        public ActionResult CertifiCationMaintion()
        {
            return View();
        }

        /// <summary>
        /// 供应商临时档案维护-提交供应商档案界面
        /// </summary>
        /// <returns></returns>
        public ActionResult TemporaryVendorSubmit()
        {
            return View();
        }

        /// <summary>
        /// 认证新增界面
        /// </summary>
        /// <returns></returns>
        public ActionResult CertifiCationAdd()
        {
            return View();
        }

        /// <summary>
        /// 认证项目维护界面
        /// </summary>
        /// <returns></returns>
        public ActionResult CeriIFicateItemMaintion()
        {
            return View();
        }

        /// <summary>
        /// 认证项目添加界面
        /// </summary>
        /// <returns></returns>
        public ActionResult CeriIFicateItemAdd()
        {
            return View();
        }

        /// <summary>
        /// 认证类型维护界面
        /// </summary>
        /// <returns></returns>
        public ActionResult CertificateTYPEMaintion()
        {
            return View();
        }

        /// <summary>
        /// 认证类型添加界面
        /// </summary>
        /// <returns></returns>
        public ActionResult CertificateTypeAdd()
        {
            return View();
        }

        /// <summary>
        /// 认证（入驻）项目详情界面
        /// </summary>
        /// <returns></returns>
        public ActionResult CeriIFicateItemDetail()
        {
            return View();
        }

        /// <summary>
        /// 查看认证（入驻）项目详情界面
        /// </summary>
        /// <returns></returns>
        public ActionResult CeriIFicateItemDetailSearch()
        {
            return View();
        }

        /// <summary>
        /// 认证（质量）项目详情界面
        /// </summary>
        /// <returns></returns>
        public ActionResult CertificateItemDetail()
        {
            return View();
        }

        /// <summary>
        /// 认证（质量）项目添加界面
        /// </summary>
        /// <returns></returns>
        public ActionResult CertificateItemDetailAdd()
        {
            return View();
        }

        /// <summary>
        /// 查看认证（质量）项目详情界面
        /// </summary>
        /// <returns></returns>
        public ActionResult CeriIFicateItemDetailSearchZL()
        {
            return View();
        }

        /// <summary>
        /// 供应商临时档案管理界面
        /// </summary>
        /// <returns></returns>
        public ActionResult TemporaryVendor()
        {
            return View();
        }
        public ActionResult TemporaryVendorAdd()
        {
            return View();
        }

        /// <summary>
        /// 入驻管理（用料、慧采）界面
        /// </summary>
        /// <returns></returns>
        public ActionResult TemporaryVendorByYL()
        {
            return View();
        }
        /// <summary>
        /// 入驻管理（生产）界面
        /// </summary>
        /// <returns></returns>
        public ActionResult TemporaryVendorByPN()
        {
            return View();
        }
        /// <summary>
        /// 入驻管理（生产）界面
        /// </summary>
        /// <returns></returns>
        public ActionResult TemporaryVendorAddByPN()
        {
            return View();
        }
        /// <summary>
        /// 入驻管理（生产）界面接另调用的页面
        /// </summary>
        /// <returns></returns>
        public ActionResult TemporaryVendorAddByPNJL()
        {
            return View();
        }

        /// <summary>
        /// 认证关系维护界面
        /// </summary>
        /// <returns></returns>
        public ActionResult CertifiCationMaintionRel()
        {
            return View();
        }
        /// <summary>
        /// 认证关系添加界面
        /// </summary>
        /// <returns></returns>
        public ActionResult CertifiCationMaintionRelAdd()
        {
            return View();
        }

        /// <summary>
        /// 消息界面
        /// </summary>
        /// <returns></returns>
        public ActionResult TempMessage()
        {
            return View();
        }
        
        /// <summary>
        /// 获取供应商Grid数据
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJson(Pagination pagination, string queryJson)
        {
            // Because App receives pagination by ref, the total, page and records read below are
            // the values after App has run the query. The rows are placed under rows without
            // change.
            var data = App.GetGridJson(queryJson, ref pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data,
            };
            // ToJson comes from AlviZo.Code. Content sends the string as the body without setting
            // a JSON content type, so the client gets text and has to parse it.
            return Content(JsonData.ToJson());
        }
        /// <summary>
        /// 获取供应商认证（质量）Grid数据
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJsonICSCERTIFICATE2(Pagination pagination, string queryJson)
        {
            // Uses the same envelope as GetGridJson; only the App query differs.
            var data = App.GetGridJsonICSCERTIFICATE2(queryJson, ref pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data,
            };
            return Content(JsonData.ToJson());
        }
        /// <summary>
        /// 获取供应商认证项目Grid数据
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetICSCertifiiCateItemDetail(Pagination pagination, string queryJson)
        {
            var data = App.GetICSCertifiiCateItemDetail(queryJson, ref pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data,
            };
            return Content(JsonData.ToJson());
        }
        /// <summary>
        /// 获取认证类型数据
        /// </summary>
        /// <param name="CERTIFICATETPYECODE">认证类型代码</param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetCertifiCateTpye(string CERTIFICATETPYECODE, string WorkPoint)
        {
            try
            {
                // If App returns null, the column indexer throws a NullReferenceException. A
                // missing column name throws an ArgumentException. The catch below reports both
                // through Error with the raw message.
                System.Data.DataRow dr = App.GetCertifiCateTpye(CERTIFICATETPYECODE, WorkPoint);
                // Each column goes through ToString, so DBNull becomes an empty string and numbers
                // arrive as text; for example, a PLANFINISHDAYS of 15 is sent as "15".
                var jsondata = new
                {
                    CERTIFICATEITEMCODE = dr["CERTIFICATEITEMCODE"].ToString(),
                    CERTIFICATEITEMNAME = dr["CERTIFICATEITEMNAME"].ToString(),
                    ISKEYTASK = dr["ISKEYTASK"].ToString(),
                    NEEDUPLOADFILE = dr["NEEDUPLOADFILE"].ToString(),
                    PLANFINISHDAYS = dr["PLANFINISHDAYS"].ToString(),
                    WorkPoint = dr["WorkPoint"].ToString()
                };
                return Content(jsondata.ToJson());
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }

        }
        /// <summary>
        /// 获取认证类型名称
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult GetCertiFicateTypeName(string WorkPoint)
        {
            // The App result is serialized as it stands, with no paging envelope, so the client
            // receives whatever shape App returns for that WorkPoint.
            var data = App.GetCertiFicateTypeName(WorkPoint);
            return Content(data.ToJson());
        }
        /// <summary>
        /// 获取认证类型名称（质量认证勾选）
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult GetCertiFicateTypeNameRZ(string queryJson, string WorkPoint)
        {
            var data = App.GetCertiFicateTypeNameRZ(queryJson, WorkPoint);
            return Content(data.ToJson());
        }
        /// <summary>
        /// 保存Form数据
        /// </summary>
        /// <param name="keyValue"></param>
        /// <param name="ID"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitFormCFType(string keyValue,string ID)
        {
            try
            {
                // Any exception from App becomes an Error result that carries ex.Message. Only a
                // normal return produces the fixed save message.
                App.SubmitFormCFType(keyValue,ID);
                return Success("保存成功！");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
        /// <summary>
        /// 删除认证项目
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteCertiFicateite(string keyValue)
        {
            try
            {
                // Failure is signalled by exception here, and the message is prefixed with the
                // delete-failure text; for example, an App exception "X" reaches the client as
                // 删除失败X.
                App.DeleteCertiFicateite(keyValue);
                return Success("删除成功！");
            }
            catch (Exception ex)
            {
                return Error("删除失败" + ex.Message);
            }
        }
        /// <summary>
        /// 删除认证关系
        /// </summary>
        /// <param name="keyValue"></param>
        /// <param name="CERTIFICATETPYECODE"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteCertifiCationMaintionRelAdd(string keyValue, string CERTIFICATETPYECODE)
        {
            // App reports failure through the returned string rather than by exception: null,
            // empty or whitespace means success. A non-blank string only selects the failure
            // result, and its text is not sent to the client. There is no try block, so an
            // exception from App propagates out of the action.
            string err = App.DeleteCertifiCationMaintionRelAdd(keyValue, CERTIFICATETPYECODE);
            if(string.IsNullOrWhiteSpace(err))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error("删除失败");
            }
        }
        /// <summary>
        /// 获取认证项目维护Grid数据
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetICSCertifiiCateItem(Pagination pagination, string queryJson)
        {
            // Same paging envelope; queryJson goes to App without parsing.
            var data = App.GetICSCertifiiCateItem(queryJson, ref pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data,
            };
            return Content(JsonData.ToJson());
        }

        /// <summary>
        /// 获取认证项目
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetCeriIFicateItem(string ID)
        {
            try
            {
                // A null row or a missing CERTIFICATETPYECODE or VENDORCODE column throws inside
                // the try and reaches the client as Error(ex.Message).
                System.Data.DataRow dr = App.GetCeriIFicateItem(ID);
                var jsondata = new
                {
                    CERTIFICATETPYECODE = dr["CERTIFICATETPYECODE"].ToString(),
                    VENDORCODE = dr["VENDORCODE"].ToString()
                };
                return Content(jsondata.ToJson());
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }

        /// <summary>
        /// 保存认证项目
        /// </summary>
        /// <param name="keyValue"></param>
        /// <param name="keyValue2"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitCeriIFicate(string keyValue, string keyValue2, string WorkPoint)
        {
            try
            {
                // The three values go to App unchanged, and the controller does no parsing of
                // them. Any exception App raises becomes Error(ex.Message).
                App.SubmitCeriIFicate(keyValue, keyValue2, WorkPoint);
                return Success("保存成功！");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }

        /// <summary>
        /// 获取认证类型维护Grid数据
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetCertificateTypeMaintion(Pagination pagination, string queryJson)
        {
            var data = App.GetCertificateTypeMaintion(queryJson, ref pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data,
            };
            return Content(JsonData.ToJson());
        }

        /// <summary>
        /// Unlike GetCertifiCateTpye, this action has no try block, so a null row or a missing
        /// column throws out of the action instead of returning an Error result.
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetCertificateTypeAdd(string CERTIFICATETPYECODE, string WorkPoint)
        {
            System.Data.DataRow dr = App.GetCertificateTypeAdd(CERTIFICATETPYECODE, WorkPoint);
            var JsonData = new
            {
                CERTIFICATETYPENAME = dr["CERTIFICATETYPENAME"].ToString(),
                CERTIFICATETPYECODE = dr["CERTIFICATETPYECODE"].ToString(),
            };
            return Content(JsonData.ToJson());
        }
        /// <summary>
        /// 保存认证类型(修改/新增)
        /// </summary>
        /// <param name="keyValue"></param>
        /// <param name="ID"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitCertificateType(string keyValue,string ID)
        {
            try
            {
                App.SubmitCertificateType(keyValue,ID);
                return Success("保存成功！");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
        /// <summary>
        /// 删除认证类型
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteCertificateType(string keyValue)
        {
            // Uses the same blank-string success rule as DeleteCertifiCationMaintionRelAdd, and
            // App's error text is likewise not passed on.
            string err = App.DeleteCertificateType(keyValue);
            if (string.IsNullOrWhiteSpace(err))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error("删除失败");
            }
        }

        #endregion

        #region 认证项目详情

        /// <summary>
        /// 质量认证（供应商）删除
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteCertiFicateiteRZ(string keyValue, string VENDORCODE)
        {
            // Follows the same rule as the other deletes that return a string: empty or whitespace
            // err means success, and anything else gives the fixed failure message.
            string err = App.DeleteCertiFicateiteRZ(keyValue, VENDORCODE);
            if (string.IsNullOrWhiteSpace(err))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error("删除失败");
            }
        }

        /// <summary>
        /// 获取供应商认证项目详情Grid数据
        /// </summary>
        /// <param name="pagination"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetICSCertifiiCateItemDetailCK(Pagination pagination, string CERTIFICATETPYECODE, string VENDORCODE, string WorkPoint)
        {
            // Unlike the grids that take queryJson, the filters arrive as separate parameters.
            // WorkPoint comes after the ref pagination, which matches App's parameter order.
            var data = App.GetICSCertifiiCateItemDetailCK(CERTIFICATETPYECODE, VENDORCODE, ref pagination, WorkPoint);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data,
            };
            return Content(JsonData.ToJson());
        }

        /// <summary>
        /// Saves every posted file under ~/File/VendorFile/&lt;current UserName&gt;/, then records
        /// the semicolon-joined names and full paths against ID through App.UpLoadFile. The
        /// response depends on App's returned count.
        /// </summary>
        [HttpPost]
        public ActionResult UpLoadFileImport(string ID)
        {
            // Each saved file appends its name, or full path, plus a trailing semicolon; for
            // example, files a.pdf and b.docx give "a.pdf;b.docx;".
            string sFileName = "";
            string sFilePath = "";
            // The folder name comes from the logged-in operator's UserName, so uploads from
            // different users land in different subfolders.
            string CurrentAccount = OperatorProvider.Provider.GetCurrent().UserName;
            HttpFileCollection hfc = System.Web.HttpContext.Current.Request.Files;
            for (int i = 0; i < hfc.Count; i++)
            {
                // Rebuilding the name from GetFileNameWithoutExtension and GetExtension drops any
                // directory part the browser sends, so C:\docs\cert.pdf becomes cert.pdf.
                string sFileNameF = Path.GetFileNameWithoutExtension(hfc[i].FileName) + Path.GetExtension(hfc[i].FileName);
                // The check runs per file inside the loop. A rejected file ends the request after
                // the earlier files in the same request are already on disk, and App.UpLoadFile is
                // never called.
                if (IsScriptFile(sFileNameF))
                {
                    return Error("不允许上传该类型的文件！");
                }
                // CreateDirectory also creates any missing parent folders, so the first upload for
                // a user needs no setup.
                string sFolder = Server.MapPath("~/File/VendorFile/" + CurrentAccount + "");
                if (!Directory.Exists(sFolder))
                {
                    Directory.CreateDirectory(sFolder);
                }
                string filepath = Server.MapPath("~/File/VendorFile/" + CurrentAccount + "/" + sFileNameF + "");
                int iLen = hfc[i].ContentLength;
                // The whole file is held in memory at its ContentLength before it is written.
                byte[] bytes = new byte[iLen];
                hfc[i].InputStream.Read(bytes, 0, iLen);
                // FileMode.Create truncates an existing file, so uploading the same name again
                // replaces the earlier copy instead of adding a second one.
                FileStream fileStream = new FileStream(filepath, FileMode.Create);
                fileStream.Write(bytes, 0, bytes.Length);
                fileStream.Flush();
                fileStream.Close();
                fileStream.Dispose();
                sFileName = sFileName + sFileNameF + ";";
                sFilePath = sFilePath + filepath + ";";
            }
            // With no posted files the loop is skipped and App.UpLoadFile receives two empty
            // strings. Success then depends only on App returning a count above zero.
            int res = App.UpLoadFile(sFileName, sFilePath, ID);
            if (res > 0)
            {
                return Success("上传成功！");
            }
            else
            {
                return Error("上传失败");
            }
        }

        /// <summary>
        /// Follows the same save-and-record flow as UpLoadFileImport, but the files go under a
        /// WorkPoint subfolder. IsInsideFolder must confine the target path to ~/File/VendorFile
        /// before any folder is created.
        /// </summary>
        [HttpPost]
        public ActionResult UpLoadFileImportXM(string ID, string WorkPoint)
        {
            string sFileName = "";
            string sFilePath = "";
            string CurrentAccount = OperatorProvider.Provider.GetCurrent().UserName;
            HttpFileCollection hfc = System.Web.HttpContext.Current.Request.Files;
            for (int i = 0; i < hfc.Count; i++)
            {
                string sFileNameF = Path.GetFileNameWithoutExtension(hfc[i].FileName) + Path.GetExtension(hfc[i].FileName);
                if (IsScriptFile(sFileNameF))
                {
                    return Error("不允许上传该类型的文件！");
                }
                string sFolder = Server.MapPath("~/File/VendorFile/" + WorkPoint + "");
                string filepath = Server.MapPath("~/File/VendorFile/" + WorkPoint + "/" + sFileNameF + "");
                // This runs before CreateDirectory, so a WorkPoint such as ..\x that resolves
                // outside VendorFile creates nothing and ends the request with the generic
                // failure.
                if (!IsInsideFolder(Server.MapPath("~/File/VendorFile/"), filepath))
                {
                    return Error("上传失败");
                }
                if (!Directory.Exists(sFolder))
                {
                    Directory.CreateDirectory(sFolder);
                }
                int iLen = hfc[i].ContentLength;
                byte[] bytes = new byte[iLen];
                hfc[i].InputStream.Read(bytes, 0, iLen);
                FileStream fileStream = new FileStream(filepath, FileMode.Create);
                fileStream.Write(bytes, 0, bytes.Length);
                fileStream.Flush();
                fileStream.Close();
                fileStream.Dispose();
                sFileName = sFileName + sFileNameF + ";";
                sFilePath = sFilePath + filepath + ";";
            }
            // res starts at 0, so an empty-string ID skips App and reports failure even though the
            // files are already saved. A null ID is not equal to "" and is still passed to App.
            int res = 0;
            if (ID!="")
            {
                res = App.UpLoadFile(sFileName, sFilePath, ID);
            }
            if (res > 0)
            {
                return Success("上传成功！");
            }
            else
            {
                return Error("上传失败");
            }
        }

        /// <summary>
        /// 保存认证项目详情
        /// </summary>
        /// <param name="keyValue"></param>
        /// <param name="ItemID"></param>
        /// <param name="ID"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitCertificateItemDetail(string keyValue, string ItemID, string ID)
        {
            try
            {
                // The form value, ItemID and ID go to App as received. Any exception App raises
                // becomes Error(ex.Message).
                App.SubmitCertificateItemDetail(keyValue, ItemID, ID);
                return Success("保存成功！");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }

        /// <summary>
        /// 保存认证关系
        /// </summary>
        /// <param name="keyValue"></param>
        /// <param name="keyValue2"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitCeriIFicateRel(string keyValue, string keyValue2)
        {
            try
            {
                App.SubmitCeriIFicateRel(keyValue, keyValue2);
                return Success("保存成功！");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
        /// <summary>
        /// 获取认证项目明细查看Grid数据
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetICSCertifiiCateItemDetailSearch(Pagination pagination, string queryJson)
        {
            var data = App.GetICSCertifiiCateItemDetailSearch(queryJson, ref pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data,
            };
            return Content(JsonData.ToJson());
        }

        /// <summary>
        /// 获取认证项目详情
        /// </summary>
        /// <param name="ItemID"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetCertifiCateTpyeDetail(string ItemID)
        {
            try
            {
                // Null rows and missing columns are handled as in GetCertifiCateTpye. If BEGINDATE
                // and ENDDATE are date-typed columns, ToString formats them in the server culture.
                System.Data.DataRow dr = App.GetCertifiCateTpyeDetail(ItemID);
                var jsondata = new
                {
                    CERTIFICATIONINSTITUTIONS = dr["CERTIFICATIONINSTITUTIONS"].ToString(),
                    BEGINDATE = dr["BEGINDATE"].ToString(),
                    ENDDATE = dr["ENDDATE"].ToString(),
                    CERTIFICATENO = dr["CERTIFICATENO"].ToString(),
                    CERTIFICATETYPENAME = dr["CERTIFICATETYPENAME"].ToString(),
                    CERTIFICATETYPENFileName = dr["CERTIFICATETYPENFileName"].ToString()
                };
                return Content(jsondata.ToJson());
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }

        /// <summary>
        /// 获取供应商临时表
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetVendorTemp(Pagination pagination, string queryJson)
        {
            // Temporary supplier records are paged the same way as the grids above, and queryJson
            // is handed to App unparsed.
            var data = App.GetVendorTemp(queryJson, ref pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data,
            };
            return Content(JsonData.ToJson());
        }

        /// <summary>
        /// 获取供应商临时表(用料)
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetVendorTempByYL(Pagination pagination, string queryJson)
        {
            var data = App.GetVendorTempByYL(queryJson, ref pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data,
            };
            return Content(JsonData.ToJson());
        }

        /// <summary>
        /// 获取认证项目明细查看Grid数据(质量)
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetICSCertifiiCateItemDetailSearchZL(Pagination pagination, string queryJson)
        {
            var data = App.GetICSCertifiiCateItemDetailSearchZL(queryJson, ref pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data,
            };
            return Content(JsonData.ToJson());
        }

        /// <summary>
        /// Like the three actions after it and GetVCCode, this action takes no parameters and
        /// serializes App's result directly; any filtering happens inside App.
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetCVCCode()
        {

            var data = App.GetCVCCode();

            return Content(data.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetVenSSCode()
        {

            var data = App.GetVenSSCode();

            return Content(data.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetcVenExch_name()
        {

            var data = App.GetcVenExch_name();

            return Content(data.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetVenBankCode()
        {

            var data = App.GetVenBankCode();

            return Content(data.ToJson());
        }
        /// <summary>
        /// 获取供应商信息
        /// </summary>
        /// <param name="cVenCode"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetCertifiCateVendor(string cVenCode)
        {
            try
            {
                // cVenCode is the only key passed. If any of the columns read below is missing, or
                // the row is null, the action throws and Error reports it, so App's row must
                // contain every listed column.
                System.Data.DataRow dr = App.GetCertifiCateVendor(cVenCode);
                // Flag columns such as bVenCargo arrive as their ToString text; for example, a
                // boolean column gives "True" or "False", and DBNull gives an empty string.
                var jsondata = new
                {
                    cVenType = dr["cVenType"].ToString(),
                    cVenStartTime = dr["cVenStartTime"].ToString(),
                    cVenStartEnd = dr["cVenStartEnd"].ToString(),
                    cVenCode = dr["cVenCode"].ToString(),
                    iTaxRateNum = dr["iTaxRateNum"].ToString(),
                    cVenName = dr["cVenName"].ToString(),
                    cVenAbbName = dr["cVenAbbName"].ToString(),
                    cVenHeadCode = dr["cVenHeadCode"].ToString(),
                    cVCCode = dr["cVCCode"].ToString(),
                    cVenSource = dr["cVenSource"].ToString(),
                    cVenPerson = dr["cVenPerson"].ToString(),
                    cVenPerson2 = dr["cVenPerson2"].ToString(),
                    cVenAddress = dr["cVenAddress"].ToString(),
                    cVenPhone = dr["cVenPhone"].ToString(),
                    cVenPostCode = dr["cVenPostCode"].ToString(),
                    cVenHand = dr["cVenHand"].ToString(),
                    cVenSSCode = dr["cVenSSCode"].ToString(),
                    cVenEmail = dr["cVenEmail"].ToString(),
                    cVenBankCode = dr["cVenBankCode"].ToString(),
                    cVenBank = dr["cVenBank"].ToString(),
                    cVenAccount = dr["cVenAccount"].ToString(),
                    iVenTaxRate = dr["iVenTaxRate"].ToString(),
                    cVenExch_name = dr["cVenExch_name"].ToString(),
                    bVenCargo = dr["bVenCargo"].ToString(),
                    bProxyForeign = dr["bProxyForeign"].ToString(),
                    bVenService = dr["bVenService"].ToString(),
                    bVenOverseas = dr["bVenOverseas"].ToString()
                };
                return Content(jsondata.ToJson());
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
        
        /// <summary>
        /// 保存Form数据
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitVendor(string keyValue)
        {
            try
            {
                // keyValue goes to App unparsed, and any exception becomes Error(ex.Message).
                App.SubmitVendor(keyValue);
                return Success("保存成功！");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }

        /// <summary>
        /// Carries no HTTP verb or AJAX attribute, so it answers any method. On success, success
        /// holds App's returned value and code is true; on failure, success holds the exception
        /// message and code is false. Clients must therefore test code, not success.
        /// </summary>
        public ActionResult SubmitVendorRegister(string keyValue)
        {
            try
            {
                string sPostID = App.SubmitVendorRegister(keyValue);
                return Content(new { success = sPostID, code = true }.ToJson());
            }
            catch (Exception ex)
            {
                string ERR = ex.Message;
                return Content(new { success = ERR, code = false }.ToJson());
            }
        }
        #endregion

        #region 认证维护关系

        /// <summary>
        /// 获取认证维护关系
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        [HttpGet]
        public ActionResult GetCertifiCationMaintionRel(string queryJson,string WorkPoint)
        {
            // App's result is returned unpaged, and queryJson and WorkPoint go to App unchanged.
            var data = App.GetCertifiCationMaintionRel(queryJson, WorkPoint);
            return Content(data.ToJson());
        }
        /// <summary>
        /// 获取认证关系性质（OA用）
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        [HttpGet]
        public ActionResult GetCertifiCationMaintionRelXM(string queryJson, string WorkPoint)
        {
            var data = App.GetCertifiCationMaintionRelXM(queryJson, WorkPoint);
            return Content(data.ToJson());
        }
        /// <summary>
        /// 用友供应商带入
        /// </summary>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetVendor(string queryJson,string WorkPoint)
        {
            var data = App.GetVendor(queryJson, WorkPoint);
            return Content(data.ToJson());
        }

        /// <summary>
        /// 取得最大单据
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSTNO(string WorkPoint)
        {
            // Wraps App's value in a TEMPVENDORCODE property; for example, a returned value V is
            // sent as {"TEMPVENDORCODE":"V"}.
            var data = App.GetSTNO(WorkPoint);
            var JsonData = new
            {
                TEMPVENDORCODE = data,
            };
            return Content(JsonData.ToJson());
        }

        /// <summary>
        /// 获取项目代码
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetProjectCode(string WorkPoint)
        {
            // Uses the same wrapping under the property name ADDITION4, so the client reads
            // data.ADDITION4.
            var data = App.GetProjectCode(WorkPoint);
            var JsonData = new
            {
                ADDITION4 = data
            };
            return Content(JsonData.ToJson());
        }

        /// <summary>
        /// 人员批量导入
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ActionResult UploadFile()
        {
            // s serves as the outcome message. It stays empty until the extension check sets it or
            // App.SetData_PR returns, and it is sent back as success on every path that does not
            // throw.
            string s = "";
            try
            {
                var files = HttpContext.Request.Files;
                // When no file is posted, nothing is saved and the response carries an empty
                // success string.
                if (files != null && files.Count > 0)
                {
                    var fileType = Path.GetExtension(files[0].FileName).ToString().ToLower();
                    // A wrong extension only sets the message. The file is still written and then
                    // deleted below, but SetData_PR is skipped because s is no longer empty.
                    if (fileType != ".xls" && fileType != ".xlsx")
                    {
                        s = "只可以选择Excel(.xls .xlsx)文件";
                    }
                    // Timestamp digits plus a new GUID make each stored name unique, so parallel
                    // imports do not collide. fileType holds the lowercased extension; for
                    // example, .XLSX becomes .xlsx.
                    var fileName = DateTime.Now.ToString("yyyyMMddhhmmss") + Guid.NewGuid().ToString() + fileType;
                    var path = Server.MapPath("~/File/CertifiCationFile/" + fileName);
                    var fileSize = files[0].ContentLength;
                    if (Directory.Exists(path))
                        s = "文件已存在";
                    byte[] bytes = new byte[fileSize];
                    files[0].InputStream.Read(bytes, 0, fileSize);
                    // OpenOrCreate does not truncate, which has no effect here because the GUID
                    // name is new.
                    FileStream fileStream = new FileStream(path, FileMode.OpenOrCreate);
                    fileStream.Write(bytes, 0, bytes.Length);
                    fileStream.Flush();

                    // The stream is closed before the path goes to App.SetData_PR, so the file is
                    // fully written and released by then.
                    fileStream.Close();
                    fileStream.Dispose();
                    if (s == "") s = App.SetData_PR(path);
                    //删除
                    if (System.IO.File.Exists(path))
                    {
                        // The stored copy is removed once SetData_PR returns, whatever text it
                        // returned. If SetData_PR throws, execution jumps to the catch and the
                        // file stays on disk.
                        System.IO.File.Delete(path);
                    }
                    
                }

            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
            // The result is {success: s}. It is empty when no file was posted or SetData_PR
            // returned empty; otherwise it holds either the extension message or App's text.
            var jsonData = new
            {
                success = s
            };
            return Content(jsonData.ToJson());
        }
        /// <summary>
        /// OA拒绝的订单，重新推送OA相关接口
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ActionResult PreSubmitOARejict(string TEMPVENDORCODE,string WorkPoint,string Vendor)
        {
            try
            {
                // A blank strerr means success; otherwise App's text is appended to the failure
                // message. Thrown exceptions get a different prefix, so the client can tell a
                // reported failure from a thrown one only by the message text.
                string strerr = App.PreSubmitOARejict(TEMPVENDORCODE, WorkPoint, Vendor);
                if (string.IsNullOrWhiteSpace(strerr))
                {
                    return Success("OA推送成功");
                }
                else
                {
                    return Error("推送失败，失败原因：" + strerr);
                }
            }
            catch(Exception ex)
            {
                return Error("推送失败" + ex.Message);
            }
        }

        /// <summary>
        /// BPM推送OA数据未传入时，进行撤销操作提醒(撤销)
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult CleanPreSubmitOARejict(string ADDITION3, string WorkPoint, string ADDITION4,string TEMPVENDORCODE)
        {
            try
            {
                // Unlike PreSubmitOARejict, a non-blank strerr is replaced by a fixed failure
                // message, so App's reason is not shown. Only thrown exceptions expose their
                // message.
                string strerr = App.CleanPreSubmitOARejict(ADDITION3, WorkPoint, ADDITION4, TEMPVENDORCODE);
                if (string.IsNullOrWhiteSpace(strerr))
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

        /// <summary>
        /// Stores files in a folder named by TEMPVENDORCODELS inside ~/File/VendorFile, confined by
        /// IsInsideFolder, then passes only the semicolon-joined names to App.UpLoadFileBYVendor.
        /// The loop and the App call share one try, so an IO error becomes Error(ex.Message).
        /// </summary>
        [HttpPost]
        public ActionResult UpLoadFileImportBYPRVendor(string TEMPVENDORCODELS, string WorkPoint)
        {
            string CurrentAccount = OperatorProvider.Provider.GetCurrent().UserCode;
            string sFileName = "";
            string sFilePath = "";
            try
            {
                HttpFileCollection hfc = System.Web.HttpContext.Current.Request.Files;
                for (int i = 0; i < hfc.Count; i++)
                {
                    string sFileNameF = Path.GetFileNameWithoutExtension(hfc[i].FileName) + Path.GetExtension(hfc[i].FileName);
                    if (IsScriptFile(sFileNameF))
                    {
                        return Error("不允许上传该类型的文件！");
                    }
                    // Each temporary vendor code gets its own folder, so files with the same name
                    // under different codes do not overwrite each other.
                    string sFolder = Server.MapPath("~/File/VendorFile/" + TEMPVENDORCODELS + "/");
                    string filepath = Server.MapPath("~/File/VendorFile/" + TEMPVENDORCODELS + "/" + sFileNameF + "");
                    if (!IsInsideFolder(Server.MapPath("~/File/VendorFile/"), filepath))
                    {
                        return Error("上传失败");
                    }
                    if (!Directory.Exists(sFolder))
                    {
                        Directory.CreateDirectory(sFolder);
                    }
                    int iLen = hfc[i].ContentLength;
                    byte[] bytes = new byte[iLen];
                    hfc[i].InputStream.Read(bytes, 0, iLen);
                    FileStream fileStream = new FileStream(filepath, FileMode.Create);
                    fileStream.Write(bytes, 0, bytes.Length);
                    fileStream.Flush();
                    fileStream.Close();
                    fileStream.Dispose();
                    sFileName = sFileName + sFileNameF + ";";
                    sFilePath = sFilePath + filepath + ";";
                   
                }
                // This is called even when no file was posted, with an empty name list. Success is
                // reported whenever App returns without throwing.
                App.UpLoadFileBYVendor(TEMPVENDORCODELS, WorkPoint, sFileName);
                return Success("上传成功！");

            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }

        }



        /// <summary>
        /// Resolves both paths with GetFullPath so that .. segments collapse, then requires the
        /// candidate to start with the base folder plus exactly one separator. For a base
        /// D:\site\File\VendorFile the root is D:\site\File\VendorFile\.
        /// D:\site\File\VendorFile\W1\a.pdf passes. D:\site\File\VendorFile2\a.pdf fails because
        /// the separator is required. VendorFile\..\x\a.pdf resolves outside the root and fails.
        /// The comparison ignores case, as Windows paths do.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            // TrimEnd followed by one separator gives the same root whether or not baseFolder
            // already ends with a separator.
            string root = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetVCCode()
        {

            // This is another parameterless lookup; App's result is serialized unchanged.
            var data = App.GetVCCode();

            return Content(data.ToJson());
        }

        /// <summary>
        /// 发送邮件
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ActionResult PreSendMail(string TEMPVENDORCODE, string WorkPoint,string Vendor)
        {
            try
            {
                // Uses the same blank-string rule as PreSubmitOARejict: a non-blank strerr is
                // appended to the mail failure text.
                string strerr = App.PreSendMail(TEMPVENDORCODE, WorkPoint, Vendor);
                if (string.IsNullOrWhiteSpace(strerr))
                {
                    return Success("邮件发送成功");
                }
                else
                {
                    return Error("邮件发送失败，失败原因：" + strerr);
                }
            }
            catch (Exception ex)
            {
                return Error("邮件发送失败" + ex.Message);
            }
        }

        /// <summary>
        /// 供应商档案集成_认证查询 Excel导出
        /// </summary>
        [HttpPost]
        public void ExportAll(string WorkPoint,string VenCode,string VenName,string CERTIFICATETPYECODE,string CERTIFICATETYPENAME,
            string CERTIFICATEITEMCODE, string CERTIFICATEITEMNAME, string status)
        {
            // Every filter goes to App exactly as bound from the form, so a field the client
            // leaves out arrives as null and App decides how to treat it.
            var dt = App.ExportAll(WorkPoint, VenCode, VenName, CERTIFICATETPYECODE, CERTIFICATETYPENAME,
                CERTIFICATEITEMCODE, CERTIFICATEITEMNAME, status);
            // The action returns void, so the response body is whatever AsposeCell.Export produces
            // for the table. No JSON envelope or Error result is built here, and an exception from
            // App propagates.
            AsposeCell.Export(dt);
        }


        #endregion
    }
}
