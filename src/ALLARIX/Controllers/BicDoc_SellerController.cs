/*
 * Serves the supplier bidding screens: view actions return pages, and the rest call one
 * PNBicDoc_SellerApp and return JSON or Success/Error results. Paged queries pass Pagination to
 * App by ref and copy its totals into the reply with the rows. Bid saving, formal submission and
 * withdrawal each turn an App exception into an Error result. Attachments are stored under
 * ~/File/GYSZTBFile/<BidCode> with a user-name prefix. The file and summary lookups all return
 * their table under the key ICSBidDocInfoSum.
 */
using AlviZo.Application.ALLARIX;
using AlviZo.Code;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Domain.ViewModel;
using System;
using System.Data;
using System.IO;
using System.Web;
using System.Web.Mvc;

namespace AlviZo.Web.Areas.ALLARIX.Controllers
{
    public class BicDoc_SellerController : ControllerBase
    {
        /// <summary>
        /// Apart from the file writes in UpLoadFileImport, all reading and saving of bid data goes
        /// through this instance.
        /// </summary>
        PNBicDoc_SellerApp App = new PNBicDoc_SellerApp();

        public ActionResult ICSBidding_Seller()
        {
            return View();
        }
        public ActionResult ICSBiddingAdd_Seller()
        {
            return View();
        }
        /// <summary>
        /// 供应商投标
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        public ActionResult GetGridJson(Pagination pagination, string queryJson)
        {
            // rows is initialized first, so App has written the paging counts into pagination
            // before total, page and records are read.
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
        /// 获取供应商下物料信息
        /// </summary>
        /// <param name="STNO"></param>
        /// <param name="pagination"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSubGridJson(string STNO, Pagination pagination, string WorkPoint)
        {
            // Same pattern: App fills pagination through ref, and then the reply fields read it.
            var data = new
            {
                rows = App.GetSubGridJson(STNO, ref pagination, WorkPoint),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(data.ToJson());
        }
        public ActionResult SearchBidDocBDInfoByBidCodeSeller(string BidCode, string WorkPoint, Pagination pagination)
        {
            // Unlike the other paged lookups, BidCode and WorkPoint come before the ref pagination
            // argument here.
            DataTable dt = App.SearchBidDocBDInfoByBidCodeSeller(BidCode, WorkPoint, ref pagination);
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
        /// 保存投标单
        /// </summary>
        /// <param name="main"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult SaveForm(ICSBidInfoDetail main)
        {
            try
            {
                // Any exception from App.SaveForm is returned as Error with its message; otherwise
                // the fixed success text is sent.
                App.SaveForm(main);
                return Success("保存成功");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }

        /// <summary>
        /// 正式提交
        /// </summary>
        /// <param name="keyValue"></param>
        /// <param name="BidCode"></param>
        /// <param name="TBCount"></param>
        /// <returns></returns>
        public ActionResult SaveFormTiJiao(string keyValue, string BidCode, string TBCount, string WorkPoint)
        {
            try
            {
                // Formal submission passes TBCount to App as the string received, and any
                // exception from App becomes Error.
                App.SaveFormTiJiao(keyValue, BidCode, TBCount, WorkPoint);
                return Success("保存成功");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
        /// <summary>
        /// 取消提交(回退)
        /// </summary>
        /// <param name="keyValue"></param>
        /// <param name="BidCode"></param>
        /// <returns></returns>
        public ActionResult SaveFormQTiJiao(string keyValue, string BidCode)
        {
            try
            {
                // Withdrawal passes only keyValue and BidCode to App; no WorkPoint is sent.
                App.SaveFormQTiJiao(keyValue, BidCode);
                return Success("取消保存成功");

            }
            catch (Exception ex)
            {
                return Error(ex.Message);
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
            string fileNames = "";
            string filePaths = "";
           // The current user name is read once, before the loop, and is used to prefix every
           // saved file name.
           var  userName = AlviZo.Code.OperatorProvider.Provider.GetCurrent().UserName;
           
            HttpFileCollection files = System.Web.HttpContext.Current.Request.Files;
            for (int i = 0; i < files.Count; i++)
            {
                
                // Up to four leading characters of the user name plus an underscore go before the
                // file's stem and extension. For example, user "abcdef" uploading "quote.pdf"
                // saves "abcd_quote.pdf", and user "ab" saves "ab_quote.pdf". Any folder part sent
                // by the browser is dropped.
                string fileName = userName.Substring(0, Math.Min(4, userName.Length)) +"_"+  Path.GetFileNameWithoutExtension(files[i].FileName) + Path.GetExtension(files[i].FileName);
                // A rejected name ends the request immediately, leaving earlier files of this loop
                // on disk and skipping App.UpLoadFile.
                if (IsScriptFile(fileName))
                {
                    return Error("不允许上传该类型的文件！");
                }
                // The BidCode folder and then the final file path must each resolve inside their
                // parent folder, or the upload stops.
                string baseFolder = System.Web.HttpContext.Current.Server.MapPath("~/File/GYSZTBFile/");
                string uploadPath = System.Web.HttpContext.Current.Server.MapPath("~/File/GYSZTBFile/" + BidCode);//上传路径
                if (!IsInsideFolder(baseFolder, uploadPath))
                {
                    return Error("上传失败");
                }
                if (!Directory.Exists(uploadPath))
                {

                    Directory.CreateDirectory(uploadPath);
                }
                string filePath = System.Web.HttpContext.Current.Server.MapPath("~/File/GYSZTBFile/" + BidCode + "/" + fileName);
                if (!IsInsideFolder(uploadPath, filePath))
                {
                    return Error("上传失败");
                }
                Int32 fileLength = files[i].ContentLength;
                byte[] input = new byte[fileLength];
                //将文件写到服务器指定位置  
                files[i].InputStream.Read(input, 0, fileLength);
                // FileMode.Create replaces any file with the same prefixed name in this BidCode
                // folder.
                FileStream fs = new FileStream(filePath, FileMode.Create);
                fs.Write(input, 0, input.Length);
                fs.Flush();
                fs.Close();
                fs.Dispose();
                fileNames += fileName + ";";
                filePaths += filePath + ";";
            }
            // Unlike the publishing upload, no ID is passed. App records the semicolon-terminated
            // name and path lists for BidCode, and only more than zero affected rows counts as
            // success.
            int rows = App.UpLoadFile(fileNames, filePaths, BidCode);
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
        /// Normalizes both paths, gives each a single trailing separator and compares them as
        /// case-insensitive prefixes. As a result, C:\F\12\ is not inside C:\F\1\, while the folder
        /// itself counts as inside.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string root = Path.GetFullPath(folder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 评标标准汇总
        /// </summary>
        /// <param name="BidCode"></param>
        /// <param name="WorkPoint"></param>
        /// <param name="Status"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetICSBidDocInfoSum(string BidCode, string WorkPoint, string Status)
        {
            // The table is returned under ICSBidDocInfoSum, the same key the attachment lookups
            // below reuse.
            DataTable dt = App.GetICSBidDocInfoSum(BidCode, WorkPoint, Status);
            var data = new
            {
                ICSBidDocInfoSum = dt
            };
            return Content(data.ToJson());
        }

        #region 附件下载
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetCGFile(string BidCode, string WorkPoint)
        {
            // All three file lookups wrap their table under ICSBidDocInfoSum, so the client reads
            // the same property whichever list it asked for.
            DataTable dt = App.GetCGFile(BidCode, WorkPoint);
            var data = new
            {
                ICSBidDocInfoSum = dt
            };
            return Content(data.ToJson());
        }


        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetVenDorFile(string BidCode, string WorkPoint)
        {
            DataTable dt = App.GetVenDorFile(BidCode, WorkPoint);
            var data = new
            {
                ICSBidDocInfoSum = dt
            };
            return Content(data.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetVenDorFileTB(string BidCode, string WorkPoint)
        {
            DataTable dt = App.GetVenDorFileTB(BidCode, WorkPoint);
            var data = new
            {
                ICSBidDocInfoSum = dt
            };
            return Content(data.ToJson());
        }
        #endregion
        #region OA审批
        /// <summary>
        /// OA审批
        /// </summary>
        /// <param name="BidCode"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult SellerSubmitOARejict(string BidCode, string WorkPoint)
        {
            try
            {
                // App's message is returned under success; an exception is reported with the
                // failure wording prefixed to its message.
                string msg = App.SellerSubmitOARejict(BidCode, WorkPoint);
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
    }
}
