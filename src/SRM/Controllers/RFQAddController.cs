/*
 * Supports creating requests for quotation: entry views, lookups of organizations, teams, a serial
 * code, inventory types and item codes, RFQ creation, attachment upload, and item lists built from
 * purchase orders or requisitions. Every data call goes to the single RFQManagerApp held in APP.
 * Lookup endpoints serialize DataTables with Json.NET directly, while the grid and file endpoints
 * use ToJson. Attachments for an RFQ are stored under ~/File/SORRFQFile/ in a folder named by
 * RFQNO.
 */
using AlviZo.Application.SRM;
using AlviZo.Code;
using AlviZo.Domain._03_Entity.SRM;
using Newtonsoft.Json;
using System;
using System.Data;
using System.IO;
using System.Web;
using System.Web.Mvc;

namespace AlviZo.Web.Areas.SRM.Controllers
{
    public class RFQAddController : ControllerBase
    {
        //
        // GET: /SRM/RFQAdd/
        RFQManagerApp APP = new RFQManagerApp();
        public ActionResult Index()
        {
            return View();
        }

        public ActionResult ICSSORRFQByPU()
        {
            return View();
        }

        public ActionResult ICSSORRFQByPO()
        {
            return View();
        }

        public ActionResult ICSBicDoc_AddFCS()
        {
            return View();
        }

        /// <summary>
        /// No verb attribute, so any HTTP method reaches this lookup. Json.NET writes the DataTable
        /// as an array of row objects.
        /// </summary>
        public ActionResult GetPUROrganize(string workpoint)
        {
            DataTable dt = APP.GetPUROrganize(workpoint);
            return Content(JsonConvert.SerializeObject(dt));
        }
        /// <summary>
        /// code is passed unchanged to the app's GetPURTeam.
        /// </summary>
        public ActionResult GetPurTeam(string code)
        {
            DataTable dt = APP.GetPURTeam(code);
            return Content(JsonConvert.SerializeObject(dt));
        }

        public ActionResult GetSercode(string workpoint)
        {
            // Returned as plain text rather than JSON, so the client receives the code string
            // itself.
            string code = APP.GetSercode(workpoint);
            return Content(code);
        }

        /// <summary>
        /// MVC binds the posted fields onto the ICSSORRFQ in details, and any exception from the
        /// app becomes an Error with its message.
        /// </summary>
        [HttpPost]
        public ActionResult AddRFQ(ICSSORRFQ details)
        {
            try
            {
                APP.AddRFQ(details);
                return Success("询报价创建成功！");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }

        /// <summary>
        /// updateS and updateiss return no content and report nothing about the outcome of the app
        /// call; an exception surfaces as a server error.
        /// </summary>
        public void updateS(string ID, string paymentcondition)
        {
            APP.updateS(ID, paymentcondition);
        }
        public void updateiss(string ID, string isshowprice)
        {
            APP.updateiss(ID, isshowprice);
        }

        //主要附件上传
        public ActionResult GetInvType()
        {
            // Same direct Json.NET serialization of the app's result.
            return Content(JsonConvert.SerializeObject(APP.GetInvType()));
        }
        [HttpPost]
        public ActionResult UpLoadFileImport(string RFQNO)
        {
            string userCode = AlviZo.Code.OperatorProvider.Provider.GetCurrent().UserCode;//获取当前操作人
            string Location = AlviZo.Code.OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            string fileNameList = "";//显示在页面的文件名称
            string fullFileNameList = "";//文件保存路径

            HttpFileCollection files = System.Web.HttpContext.Current.Request.Files;
            try
            {
                // Each posted file goes through the same checks as the vendor upload in
                // QuotedPriceController, but into a folder per RFQNO that does not include the
                // user.
                for (int i = 0; i < files.Count; i++)
                {
                    fileNameList = Path.GetFileNameWithoutExtension(files[i].FileName) + Path.GetExtension(files[i].FileName);
                    // The first flagged name ends the request, and files saved earlier in the loop
                    // are kept.
                    if (IsScriptFile(fileNameList))
                    {
                        return Error("不允许上传该类型的文件！");
                    }
                    //文件原本的名字。不包含路径
                    //得到保存的文件夹                    
                    string folder = System.Web.HttpContext.Current.Server.MapPath("~/File/SORRFQFile/" + RFQNO + "/");
                    // folder already ends with a slash, so it is passed to IsInFolder as is. An
                    // RFQNO such as ../x resolves outside SORRFQFile and is refused.
                    string baseFolder = System.Web.HttpContext.Current.Server.MapPath("~/File/SORRFQFile/");
                    if (!IsInFolder(folder, baseFolder))
                    {
                        return Error("文件路径无效！");
                    }
                    //判断文件夹是否存在，不存在则新建
                    if (!System.IO.Directory.Exists(folder))
                    {
                        System.IO.Directory.CreateDirectory(folder);
                    }
                    fullFileNameList = System.Web.HttpContext.Current.Server.MapPath("~/File/SORRFQFile/" + RFQNO + "/" + fileNameList);
                    int fileSize = files[i].ContentLength;
                    byte[] imgContent = new byte[fileSize];
                    files[i].InputStream.Read(imgContent, 0, fileSize);
                    // FileMode.Create overwrites a same-named attachment already stored for this
                    // RFQ.
                    FileStream fs = new FileStream(fullFileNameList, FileMode.Create);

                    fs.Write(imgContent, 0, imgContent.Length);
                    fs.Flush();
                    fs.Close();
                    fs.Dispose();
                }

            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
            return Success("上传成功！");
        }

        private static bool IsInFolder(string path, string baseFolder)
        {
            // Same prefix test as in QuotedPriceController: basePath ends in one separator, and
            // case is ignored.
            string basePath = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 取供应商附件
        /// </summary>
        /// <param name="rfqno"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSORRVenDorFile(string rfqcode)
        {
            // rfqcode is passed unchanged to the app, and the results are returned under
            // fileNameList.
            DataTable dt = APP.GetSORRVenDorFile(rfqcode);
            var JsonData = new
            {
                fileNameList = dt
            };
            return Content(JsonData.ToJson());
        }

        /// <summary>
        /// 采购物料需求列表，根据采购单号获取采购单明细，估计不会超过1000行，因此不采用分页。
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        public ActionResult GetItemDocByPO(string queryJson, Pagination pagination, string WorkPoint)
        {
            // Drops the first and last character of WorkPoint, so a value such as 'A01' becomes
            // A01. A null value, or one shorter than two characters, throws because the Substring
            // arguments are invalid.
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            // pagination is an out argument, so the paging fields in the response are the ones the
            // app assigns.
            DataTable dt = APP.GetItemDocByPO(queryJson, out pagination, WorkPoint);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dt,
            };
            return Content(JsonData.ToJson());
        }

        /// <summary>
        /// 请购物料需求列表，根据请购单号获取请购单明细，估计不会超过1000行，因此不采用分页。
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        public ActionResult GetRFByPU(string queryJson, Pagination pagination, string WorkPoint)
        {
            // Same trimming and paging rule as GetItemDocByPO, applied to requisition lines.
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            DataTable dt = APP.GetRFByPU(queryJson, out pagination, WorkPoint);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dt,
            };
            return Content(JsonData.ToJson());
        }
        /// <summary>
        /// 查询图号
        /// </summary>
        /// <param name="WorkPoint"></param>
        /// <param name="Vendor"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetBidItemCode(string WorkPoint,string Vendor)
        {
            try
            {
                // The app returns one string, which is sent back wrapped as DV; an exception
                // becomes an Error with its message.
                string DV = APP.GetBidItemCode(WorkPoint, Vendor);
                var list = new
                {
                    DV = DV
                };
                return Content(list.ToJson());
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
    }
}
