/*
 * Serves the supplier side of bid documents. View actions return pages, and query actions pass
 * their arguments to one BicDoc_SellerApp instance and serialize the rows as JSON. Save, submit,
 * cancel and reject actions forward to the same instance and turn its result or exception into a
 * Success or Error response. The upload action writes each posted file into a per-bid folder under
 * ~/File/GYSZTBFile/, checking its name with IsScriptFile and its resolved paths with
 * IsUnderFolder, then passes the collected names and paths to the App in one call.
 */
using AlviZo.Application.SRM;
using AlviZo.Code;
using AlviZo.Domain._03_Entity.SRM;
using System;
using System.IO;
using System.Web;
using System.Web.Mvc;

namespace AlviZo.Web.Areas.SRM.Controllers
{
    /// <summary>
    /// ICS竞标——供应商招标文件维护 控制器类
    /// </summary>
    public class BicDoc_SellerController : ControllerBase
    {
        /// <summary>
        /// One App per controller instance, and every action below delegates its data work to it.
        /// </summary>
        BicDoc_SellerApp App = new BicDoc_SellerApp();

        /// <summary>
        /// 供应商招标文件维护
        /// </summary>
        public ActionResult ICSBidding_Seller()
        {
            return View();
        }

        /// <summary>
        /// 供应商招标文件维护——详细
        /// </summary>
        public ActionResult ICSBiddingAdd_Seller()
        {
            return View();
        }

        /// <summary>
        /// 供应商招标文件维护——获取主表数据
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        public ActionResult GetGridJson(Pagination pagination, string queryJson)
        {
            // Members are initialized in written order, so rows runs App.GetGridJson first with
            // pagination passed by ref; total, page and records are read afterwards and so carry
            // whatever values the App set.
            var data = new
            {
                rows = App.GetGridJson(queryJson, ref pagination),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(data.ToJson());
        }

        /// <summary>
        /// 供应商招标文件维护——获取子表数据
        /// </summary>
        /// <param name="STNO"></param>
        /// <param name="pagination"></param>
        /// <param name="WorkPoint"></param>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSubGridJson(string STNO, Pagination pagination, string WorkPoint)
        {
            // Same pattern as GetGridJson: rows must come first so the paging fields reflect the
            // App's update of pagination, and the query is narrowed by STNO and WorkPoint.
            var data = new
            {
                rows = App.GetSubGridJson(STNO, ref pagination, WorkPoint),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(data.ToJson());
        }

        /// <summary>
        /// 供应商招标文件维护明细——根据招标单号获取数据
        /// </summary>
        /// <param name="BidCode"></param>
        /// <param name="pagination"></param>
        public ActionResult SearchBidDocBDInfoByBidCodeSeller(string BidCode, string WorkPoint, Pagination pagination)
        {
            // Filters by the bid code and WorkPoint and relies on the same initializer order to
            // pick up the paging totals the App writes back.
            var data = new
            {
                rows = App.SearchBidDocBDInfoByBidCodeSeller(BidCode, WorkPoint, ref pagination),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(data.ToJson());
        }

        /// <summary>
        /// 保存表单（新增、修改）
        /// </summary>
        /// <param name="main">明细信息</param>
        [HttpPost]
        public ActionResult SaveForm(ICSBidInfoDetail main)
        {
            // Any exception from App.SaveForm becomes an Error response that carries only its
            // message, so the client gets a normal JSON reply either way.
            try
            {
                App.SaveForm(main);
                return Success("保存成功");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }

        /// <summary>
        /// 供应商招标文件维护明细——调整投标次数
        /// </summary>
        /// <param name="keyValue"></param>
        /// <param name="BidCode"></param>
        /// <param name="TBCount"></param>
        /// <param name="WorkPoint"></param>
        public ActionResult SaveFormTiJiao(string keyValue, string BidCode, string TBCount, string WorkPoint)
        {
            try
            {
                // TBCount arrives as a string and is passed through unparsed; any conversion or
                // checking happens inside the App, and its exceptions surface through the catch
                // below.
                App.SaveFormTiJiao(keyValue, BidCode, TBCount, WorkPoint);
                return Success("保存成功");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }

        /// <summary>
        /// 取消保存
        /// </summary>
        /// <param name="keyValue"></param>
        /// <param name="BidCode"></param>
        public ActionResult SaveFormQTiJiao(string keyValue,string BidCode)
        {
            try
            {
                // Mirrors SaveFormTiJiao but takes no count or WorkPoint, only the row key and the
                // bid code.
                App.SaveFormQTiJiao(keyValue, BidCode);
                return Success("取消保存成功");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }

        /// <summary>
        /// 上传供应商响应态度文件
        /// </summary>
        /// <param name="BidCode"></param>
        /// <param name="ID"></param>
        [HttpPost]
        public ActionResult UpLoadFileImport(string BidCode, string ID)
        {
            string name = "";
            string path = "";
            // Up to the first four characters of the current user's name prefix each stored file.
            // For example, user 'zhangsan' uploading 'offer.pdf' gives 'zhan_offer.pdf', while a
            // two-letter name 'li' gives 'li_offer.pdf' because Math.Min caps the length.
            string uname = OperatorProvider.Provider.GetCurrent().UserName;
            HttpFileCollection files = System.Web.HttpContext.Current.Request.Files;
            for (int i = 0; i < files.Count; i++)
            {
                // GetFileNameWithoutExtension and GetExtension keep only the last path segment, so
                // a client that sends a full local path still yields a bare file name.
                string saveName = uname.Substring(0, Math.Min(4, uname.Length))+"_" + Path.GetFileNameWithoutExtension(files[i].FileName)+ Path.GetExtension(files[i].FileName);
                // The whole request stops at the first name that IsScriptFile rejects.
                if (IsScriptFile(saveName))
                {
                    return Error("不允许上传该类型的文件！");
                }
                // Three paths are resolved: the fixed base, the bid's folder and the target file.
                // BidCode and the file name both come from the request, so both derived paths are
                // checked against the base before anything is created or written.
                string baseDir = System.Web.HttpContext.Current.Server.MapPath("~/File/GYSZTBFile/");
                string folder = System.Web.HttpContext.Current.Server.MapPath("~/File/GYSZTBFile/" + BidCode);
                string savePath = System.Web.HttpContext.Current.Server.MapPath("~/File/GYSZTBFile/" + BidCode + "/" + saveName);
                if (!IsUnderFolder(baseDir, folder) || !IsUnderFolder(baseDir, savePath))
                {
                    return Error("上传失败");
                }
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                // The posted stream is copied through a buffer sized to ContentLength, and
                // FileMode.Create overwrites any file with the same saveName already in the bid
                // folder.
                int size = files[i].ContentLength;
                byte[] buffer = new byte[size];
                files[i].InputStream.Read(buffer, 0, size);
                FileStream fs = new System.IO.FileStream(savePath, System.IO.FileMode.Create);
                fs.Write(buffer, 0, buffer.Length);
                fs.Flush(); fs.Close(); fs.Dispose();
                // Names and paths build up as semicolon-terminated lists, for example
                // 'zhan_a.pdf;zhan_b.doc;', which are handed to App.UpLoadFile in one call after
                // the loop.
                name += saveName + ";";
                path += savePath + ";";
            }
            // A positive count from UpLoadFile counts as success; if no files were posted, the
            // call still runs with empty strings.
            int num = App.UpLoadFile(name, path, BidCode);
            if (num > 0)
            {
                return Success("上传成功！");
            }
            else
            {
                return Error("上传失败");
            }
        }

        /// <summary>
        /// Returns true when path, once made absolute, is baseDir itself or lies beneath it,
        /// comparing case-insensitively.
        /// </summary>
        private static bool IsUnderFolder(string baseDir, string path)
        {
            // Normalizing root to end in exactly one separator keeps a sibling such as
            // 'GYSZTBFileX' from passing the prefix test.
            string root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            // Accepts the base folder itself given without a trailing separator: full
            // 'C:\site\File\GYSZTBFile' plus a separator equals root, although StartsWith(root)
            // would fail.
            if (!full.EndsWith(Path.DirectorySeparatorChar.ToString()) && string.Equals(full + Path.DirectorySeparatorChar, root, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            // A BidCode such as '..\x' resolves to 'C:\site\File\x', which does not start with
            // root, so it is rejected.
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 供应商响应态度
        /// </summary>
        /// <param name="BidCode"></param>
        /// <param name="WorkPoint"></param>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetICSBidDocInfoSum(string BidCode, string WorkPoint, string Status)
        {
            // Unlike the paged queries, this and the file queries below return only rows, with no
            // paging fields.
            var data = new
            {
                rows = App.GetICSBidDocInfoSum(BidCode, WorkPoint, Status),
            };
            return Content(data.ToJson());
        }

        /// <summary>
        /// 采购文件信息
        /// </summary>
        /// <param name="BidCode"></param>
        /// <param name="WorkPoint"></param>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetCGFile(string BidCode, string WorkPoint)
        {
            var data = new
            {
                rows = App.GetCGFile(BidCode, WorkPoint),
            };
            return Content(data.ToJson());
        }

        /// <summary>
        /// 应答文件
        /// </summary>
        /// <param name="BidCode"></param>
        /// <param name="WorkPoint"></param>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetVenDorFile(string BidCode, string WorkPoint)
        {
            var data = new
            {
                rows = App.GetVenDorFile(BidCode, WorkPoint),
            };
            return Content(data.ToJson());
        }

        /// <summary>
        /// 应答文件（投标文件）
        /// </summary>
        /// <param name="BidCode"></param>
        /// <param name="WorkPoint"></param>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetVenDorFileTB(string BidCode, string WorkPoint)
        {
            var data = new
            {
                rows = App.GetVenDorFileTB(BidCode, WorkPoint),
            };
            return Content(data.ToJson());
        }

        /// <summary>
        /// 供应商拒绝投标——推送OA（SSO）
        /// </summary>
        /// <param name="BidCode"></param>
        /// <param name="WorkPoint"></param>
        [HttpPost]
        public ActionResult SellerSubmitOARejict(string BidCode, string WorkPoint)
        {
            try
            {
                // The App's status value is returned as JSON rather than through Success, so the
                // client reads Status directly; failures get the push-failure text in front of the
                // exception message.
                var Status=App.SellerSubmitOARejict(BidCode, WorkPoint);
                var data = new
                {
                    Status = Status
                };
                return Content(data.ToJson());
            }
            catch (Exception ex)
            {
                return Error("推送失败"+ex.Message);
            }
        }
    }
}
