/*
 * Serves vendor quotation work on requests for quotation: page views, grid and lookup endpoints,
 * attachment upload, Excel export and Excel import. Nearly every endpoint passes its arguments to
 * one QuotedPriceApp instance and serializes the returned DataTable or string with ToJson. Grid
 * endpoints share one shape: they take paging totals from the app through an out parameter and
 * return total, page, records and rows. Attachments are written to a folder per user and per
 * quotation, and the quotation number comes from GetQuotationNo. Import stores the uploaded
 * workbook under a generated name, lets the app parse it, then deletes it.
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
    public class QuotedPriceController : ControllerBase
    {

        /// <summary>
        /// Created with the controller and used by every data endpoint below.
        /// </summary>
        AlviZo.Application.QuotedPriceApp App = new AlviZo.Application.QuotedPriceApp();

        /// <summary>
        /// 供应商报价GridJson
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJson(Pagination pagination, string queryJson)
        {
            // Because pagination is an out argument, the page and row settings bound from the
            // request never reach the app. Total, page and records are whatever the app assigns,
            // and rows is its result as-is.
            var data = App.GetGridJson(queryJson, out pagination);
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
        /// 选择询价单（查询未报价的询价单
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="pagination"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult SelectOffer(string RFQCODE, Pagination pagination, string WorkPoint)
        {
            // Same out-paging shape as GetGridJson, with RFQCODE and WorkPoint passed to the app
            // unchanged.
            var data = App.SelectOffer(RFQCODE, out pagination, WorkPoint);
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
        /// 选择询价单（查询未报价的询价单(含替代) 2019-04-19
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="pagination"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult SelectOfferByYL(string RFQCODE, Pagination pagination, string WorkPoint)
        {
            // Identical to SelectOffer apart from calling the app's ByYL query.
            var data = App.SelectOfferByYL(RFQCODE, out pagination, WorkPoint);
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
        /// 重新选择供应商报价页面询价单清单
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="pagination"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult SecondSelectOffer(string RFQCODE, string QUOTATIONCODE, Pagination pagination)
        {
            // Takes both the RFQ code and an existing quotation code, again with paging supplied
            // by the app.
            var data = App.SecondSelectOffer(RFQCODE, QUOTATIONCODE, out pagination);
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
        /// 重新选择供应商报价页面询价单清单（含替代）2019-04-19
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="pagination"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult SecondSelectOfferByYL(string RFQCODE, string QUOTATIONCODE, Pagination pagination)
        {
            // Identical to SecondSelectOffer apart from calling the app's ByYL query.
            var data = App.SecondSelectOfferByYL(RFQCODE, QUOTATIONCODE, out pagination);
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
        /// 采购报价
        /// </summary>
        /// <returns></returns>
        public ActionResult Index()
        {
            // Index and the other view actions below only render their pages; their data comes
            // from the AJAX endpoints in this class.
            return View();
        }
        /// <summary>
        /// 采购报价详情
        /// </summary>
        /// <returns></returns>
        public ActionResult QuotedPriceDetails() {
            return View();
        }
        /// <summary>
        /// 供应商报价
        /// </summary>
        /// <returns></returns>
        public ActionResult QuotedPrice()
        {
            return View();
        }
        /// <summary>
        /// 供应商报价清单查询
        /// </summary>
        /// <returns></returns>
        public ActionResult QuotedPriceLIst()
        {
            return View();
        }
        /// <summary>
        /// 采购报价(含替代)
        /// </summary>
        /// <returns></returns>
        public ActionResult IndexByYL()
        {
            return View();
        }
        /// <summary>
        /// 采购报价详情(含替代)
        /// </summary>
        /// <returns></returns>
        public ActionResult QuotedPriceDetailsByYL()
        {
            return View();
        }
        /// <summary>
        /// 查看供应商报价单详情
        /// </summary>
        /// <returns></returns>
        public ActionResult LookQuotedPriceDetails() {
            return View();
        }

        /// <summary>
        /// 供应商点击报价按钮。page页头信息
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetTxtInfo(string RFQCODE)
        {
            // Columns are read by position from the first row, so the app's query must return at
            // least one row with at least sixteen columns in this order. For example, column 6
            // becomes QUOTATIONCODE and column 13 becomes BUYPERSONCODE. An empty table throws
            // here, and nothing in this method catches it.
            DataTable dt = App.GetTxtInfo(RFQCODE);
            var json = new
            {
                RFQCODE = dt.Rows[0][0].ToString(),
                WorkPoint = dt.Rows[0][1].ToString(),
                Vendor = dt.Rows[0][2].ToString(),
                VenName = dt.Rows[0][3].ToString(),
                INVCODE = dt.Rows[0][4].ToString(),
                INVDESC = dt.Rows[0][5].ToString(),
                QUOTATIONCODE = dt.Rows[0][6].ToString(),
                PAYMENTCONDITION = dt.Rows[0][7].ToString(),
                CIQCODE = dt.Rows[0][8].ToString(),
                TAXRATE = dt.Rows[0][9].ToString(),
                VENDORCURRENCYUM = dt.Rows[0][10].ToString(),
                ISSHOWPRICE = dt.Rows[0][11].ToString(),
                BUYPERSONNEL = dt.Rows[0][12].ToString(),
                BUYPERSONCODE = dt.Rows[0][13].ToString(),
                LNGPARTNO = dt.Rows[0][14].ToString(),
                COLUMN15 = dt.Rows[0][15].ToString(),
            };
            return Content(json.ToJson());
        }

        /// <summary>
        /// 供应商点击报价按钮，取QuotationNo用 于文件上传
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetQuotationNo(string RFQCODE, string WorkPoint)
        {
            // The number is returned alone, wrapped as QuotationNo; UpLoadFile takes the same
            // value as its argument.
            string tmp = App.GetQuotationNo(RFQCODE, WorkPoint);
            var jsonData = new
            {
                QuotationNo = tmp,
            };
            return Content(jsonData.ToJson());
        }

        /// <summary>
        /// 文件上传
        /// </summary>
        /// <param name="merchantId"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult UpLoadFile(string QuotationNo)
        {
            try
            {
                // The current user's code names the per-user folder that every file of this
                // request goes into.
                string userCode = OperatorProvider.Provider.GetCurrent().UserCode;//获取当前操作人
                string fileNameList = "";//显示在页面的文件名称
                string fullFileNameList = "";//文件保存路径
                string Location = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
                HttpFileCollection files = System.Web.HttpContext.Current.Request.Files;

                // Files are handled in request order. The first rejected name or path returns an
                // Error at once, and files written before it stay on disk.
                for (int i = 0; i < files.Count; i++)
                {
                    // Joining the name and extension yields the bare file name, so a client path
                    // such as C:\docs\a.pdf is stored as a.pdf.
                    fileNameList = Path.GetFileNameWithoutExtension(files[i].FileName) + Path.GetExtension(files[i].FileName);//文件原本的名字。不包含路径
                    // IsScriptFile comes from the base controller, and one flagged name stops the
                    // whole request.
                    if (IsScriptFile(fileNameList))
                    {
                        return Error("不允许上传该类型的文件！");
                    }
                    //得到保存的文件夹
                    string folder = System.Web.HttpContext.Current.Server.MapPath("~/File/VendorFile/" + userCode + "/" + QuotationNo);
                    // The quotation folder is checked against the user's own folder. A QuotationNo
                    // of ../x resolves to VendorFile\x, which is outside the user folder, so the
                    // upload is refused before any directory is created.
                    string baseFolder = System.Web.HttpContext.Current.Server.MapPath("~/File/VendorFile/" + userCode + "/");
                    // The appended backslash gives folder the same trailing separator that
                    // IsInFolder adds to basePath, so the prefix test compares like with like.
                    if (!IsInFolder(folder + "\\", baseFolder))
                    {
                        return Error("文件路径无效！");
                    }

                    //判断文件夹是否存在，不存在则新建
                    if (!System.IO.Directory.Exists(folder))
                    {
                        System.IO.Directory.CreateDirectory(folder);
                    }

                    // Built from the same virtual path as folder plus the bare file name.
                    fullFileNameList = System.Web.HttpContext.Current.Server.MapPath("~/File/VendorFile/" + userCode + "/" + QuotationNo + "/" + fileNameList);
                    int fileSize = files[i].ContentLength;
                    byte[] imgContent = new byte[fileSize];
                    files[i].InputStream.Read(imgContent, 0, fileSize);
                    // FileMode.Create replaces any file of the same name already uploaded for this
                    // quotation.
                    FileStream fs = new FileStream(fullFileNameList, FileMode.Create);
                    fs.Write(imgContent, 0, imgContent.Length);
                    fs.Flush();
                    fs.Close();
                    fs.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the file system, is returned as an Error with
                // its message.
                return Error(ex.Message);
            }
            return Success("上传成功！");
        }

        private static bool IsInFolder(string path, string baseFolder)
        {
            string basePath = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            // The comparison ignores case, in line with Windows file names.
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }



        /// <summary>
        /// 根据采购单获得对应供应商
        /// </summary>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetVendor(string RFQCODE)
        {
            DataTable dt = App.GetVendor(RFQCODE);
            // The whole table is serialized as-is, with no paging wrapper.
            return Content(dt.ToJson());
            
        }
        /// <summary>
        /// 供应商账号
        /// </summary>
        /// <param name="VenCode"></param>
        /// <param name="RFQCODE"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetcVenName(string VenCode, string RFQCODE)
        {
            // Both codes go to the app, and its table is returned as-is.
            DataTable dt = App.GetcVenName(VenCode, RFQCODE);
            return Content(dt.ToJson());
        }
        /// <summary>
        /// 保存供应商报价
        /// </summary>
        /// <param name="Quotation"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult SaveQuotation(string keyValue)
        {
            string err = App.SaveQuotation(keyValue);
            // A null, empty or whitespace-only result counts as success; otherwise the app's text
            // becomes the error message.
            if (string.IsNullOrWhiteSpace(err))
            {
                return Success("信息保存成功！");
            }
            return Error(err ?? "");
        }
        /// <summary>
        /// 保存供应商报价（含替代）2019-04-19
        /// </summary>
        /// <param name="Quotation"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult SaveQuotationByYL(string keyValue)
        {
            // Same success rule as SaveQuotation, applied to the app's ByYL save.
            string err = App.SaveQuotationByYL(keyValue);
            if (string.IsNullOrWhiteSpace(err))
            {
                return Success("信息保存成功！");
            }
            return Error(err ?? "");
        }

        /// <summary>
        /// 重新选择供应商报价页面page页表头信息
        /// </summary>
        /// <param name="RFQCODE"></param>
        /// <param name="QUOTATIONCODE"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult SecondGetTxtInfo(string RFQCODE, string QUOTATIONCODE)
        {
            var dt = App.SecondGetTxtInfo(RFQCODE, QUOTATIONCODE);

            // The header data is nested under txtInfo rather than returned at the top level.
            var JsonData = new
            {
                txtInfo = dt
            };
            return Content(JsonData.ToJson());

        }

        /// <summary>
        /// 取附件
        /// </summary>
        /// <param name="rfqno"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetVenDorFileTB(string QUOTATIONCODE)
        {
            DataTable dt = App.GetVenDorFileTB(QUOTATIONCODE);
            // Wrapped under fileNameList, the same key the two attachment endpoints below use.
            var JsonData = new
            {
                fileNameList = dt
            };
            return Content(JsonData.ToJson());
        }

        /// <summary>
        /// 取PRR附件
        /// </summary>
        /// <param name="QUOTATIONCODE"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSORRVenDorFile(string QUOTATIONCODE)
        {
            DataTable dt = App.GetSORRVenDorFile(QUOTATIONCODE);
            var JsonData = new
            {
                fileNameList = dt
            };
            return Content(JsonData.ToJson());
        }

        /// <summary>
        /// 询价单下各供应商报价的附件
        /// </summary>
        /// <param name="rfqno"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetVenDorFileSSOR(string rfqno)
        {
            DataTable dt = App.GetVenDorFileSSOR(rfqno);
            var JsonData = new
            {
                fileNameList= dt
            };
            return Content(JsonData.ToJson());
        }

        /// <summary>
        /// 导出
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public void ExportAll(string RFQCODE, string WorkPoint)
        {
            // The action returns nothing itself; the response content is left entirely to
            // AsposeCell.Export.
            DataTable dt = App.GetPOListExport(RFQCODE, WorkPoint);
            AsposeCell.Export(dt);
        }
        /// <summary>
        ///  导入
        /// </summary>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult GetICSImport(string BidCode, string WorkPoint)
        {
            // An empty sErrorInfo at the end marks success, and each failure branch sets it.
            string sErrorInfo = "";
            DataTable table = null;
            try
            {
                HttpFileCollection files = System.Web.HttpContext.Current.Request.Files;
                // Only the first posted file is read, and any others are ignored.
                if (files != null && files.Count > 0)
                {
                    // Lowercasing the extension lets .XLS and .XLSX pass the check below.
                    string fileEx = System.IO.Path.GetExtension(files[0].FileName).ToString().ToLower(); //获取文件类型

                    if (fileEx != ".xls" && fileEx != ".xlsx")
                    {
                        // Thrown so that the catch turns it into sErrorInfo, which ends as an
                        // Error result.
                        throw new Exception("只可以选择Excel(.xls .xlsx)文件");
                    }
                    // A timestamp plus a new GUID gives each upload its own name, so concurrent
                    // imports do not share a file.
                    string newFileName = DateTime.Now.ToString("yyyyMMddhhmmss") + Guid.NewGuid().ToString() + fileEx;
                    string filePathName = System.Web.HttpContext.Current.Server.MapPath("~/File/UPLoadFile/" + newFileName);
                    int fileSize = files[0].ContentLength;
                    if (Directory.Exists(filePathName))
                        sErrorInfo = "文件已存在";
                    byte[] imgContent = new byte[fileSize];
                    files[0].InputStream.Read(imgContent, 0, fileSize);
                    // The bytes are written in full before the app reads the file from this path.
                    FileStream fs = new FileStream(filePathName, FileMode.OpenOrCreate);
                    fs.Write(imgContent, 0, imgContent.Length);
                    fs.Flush();
                    fs.Close();
                    fs.Dispose();
                    // The app parses the saved workbook by path, and the temporary file is removed
                    // only after that call returns.
                    table = App.GetICSImport(filePathName);
                    if (System.IO.File.Exists(filePathName))
                    {
                        System.IO.File.Delete(filePathName);
                    }
                }
                else
                {
                    sErrorInfo = "获取文件失败";
                }
            }
            catch (Exception ex)
            {
                sErrorInfo = ex.Message;
            }
            // table is serialized only when no error was recorded, so on success it holds what the
            // app returned.
            return sErrorInfo == "" ? Content(table.ToJson()) : Error(sErrorInfo);
        }


    }
}
