/*
 * Serves paged grid JSON for a main grid and its add and view sub-grids, passes save, delete,
 * status and lookup requests to an InvoiceManageApp instance, stores uploaded attachments in a
 * per-DocNo folder under ~/File/Invoice/, and prints selected documents through a PrintJson
 * report. Printing fetches master and detail tables with an IN list of numbered parameters from
 * GetKeyList and GetKeyParameters, then increments each printed document's print count.
 * SetCookieAndURL gives the browser an InstallPrintControl cookie and hands the print control the
 * URL of IsCheckInstall. IsCheckInstall records heartbeats for a cookie in sys_SRM_CheckInstall or
 * answers whether one arrived within the last 30 seconds.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

using AlviZo.Application;
using AlviZo.Code;
using AlviZo.Domain.Entity.SrmManage;
using AlviZo.Data.Extensions;
using System.Data;
using Newtonsoft.Json;
using AlviZo.Application.SystemManage;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace AlviZo.Web.Areas.SRM.Controllers
{
    public class InvoiceManageController : ControllerBase
    {
        /// <summary>
        /// All actions except printing, the attachment file write and the install check hand their
        /// data work to this object.
        /// </summary>
        private InvoiceManageApp App = new InvoiceManageApp();

        /// <summary>
        /// Starts true, but SetCookieAndURL resets it to false and restores it only when the
        /// browser's cookie already has a row in sys_SRM_CheckInstall; PrintItemLot returns it as
        /// IsInstallPrintControl.
        /// </summary>
        protected bool bIsInstallPrintControl = true;
        /// <summary>
        /// Holds the InstallPrintControl cookie value chosen by SetCookieAndURL, existing or a new
        /// GUID, which PrintItemLot returns to the client.
        /// </summary>
        protected string strPrintControlCookie = "";
        /// <summary>
        /// Set by PrintItemLot to the Base64 form of the generated report's URL.
        /// </summary>
        protected string strPrintData;

        #region 获取数据
        /// <summary>
        /// 获取数据信息
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJson(Pagination pagination, string queryJson)
        {
            //获取数据
            var data = App.GetGridJson(queryJson, ref pagination);
            // The App call fills pagination through ref, so its total, page and records are read
            // only after it returns.
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data,
            };
            return Content(JsonConvert.SerializeObject(JsonData, Formatting.Indented));
        }
        /// <summary>
        /// 获取附表数据(查看)
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="pagination"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSubGridJson(string ID, Pagination pagination,string WorkPoint)
        {
            // Returns the lines of the record identified by ID within WorkPoint, in the same paged
            // shape as the main grid.
            var data = App.GetSubGridJson(ID, ref pagination, WorkPoint);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data,
            };
            return Content(JsonConvert.SerializeObject(JsonData, Formatting.Indented));
        }
        
        /// <summary>
        /// 获取附表数据(新增)
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="pagination"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSubGridJson_Add(string queryJson, Pagination pagination)
        {
            // Rows are chosen by queryJson alone, without a WorkPoint argument.
            var data = App.GetSubGridJson_Add(queryJson, ref pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data,
            };
            return Content(JsonConvert.SerializeObject(JsonData, Formatting.Indented));
        }
       
        #endregion

        #region 视图功能
        /// <summary>
        /// 表单页面
        /// </summary>
        /// <returns></returns>
        public ActionResult Index()
        {
            return View();
        }
        #endregion

        #region 提交数据
        
        /// <summary>
        /// 保存数据
        /// </summary>
        /// <param name="POCode"></param>
        /// <param name="PORow"></param>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitForm(string POCode, string PORow, string keyValue)
        {
            // Any count above zero gives the success message; zero or a negative value gives the
            // failure message.
            int i= App.CreateItemLotNo(POCode, PORow,keyValue);
            if (i > 0)
            {
                return Success("发布成功！");
            }
            else
            {
                return Error("发布失败！");
            }
        }
        /// <summary>
        /// 获取客户打印日志信息
        /// </summary>
        /// <param name="keyValue"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        public ActionResult ChridenList(string keyValue, string WorkPoint) {
            // Has no verb or HandlerAjaxOnly attribute, so it answers any request; the App's
            // string is returned under the key ChridenList as is.
            string str = App.ChridenList(keyValue, WorkPoint);
            var JsonData = new
            {
                ChridenList = str,
            };
            return Content(JsonData.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSubGridJsonByCreate(string POCode,string PORow)
        {
            // All rows come back unpaged, so the response has rows only and no total, page or
            // records.
            DataTable data = App.GetSubGridJsonByCreate(POCode, PORow);
            var JsonData = new
            {
                rows = data,
            };
            return Content(JsonData.ToJson());
        }
        /// <summary>
        /// 下一个发票单号
        /// </summary>
        /// <param name="VenCode"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetVendorLotNo(string VenCode,string WorkPoint) {
            // Expects at least one row; the next invoice number is the first column of the first
            // row. An empty result throws here.
            DataTable dt = App.GetVendorLotNo(VenCode, WorkPoint);
            var JsonData = new
            {
                vendorLotNo = dt.Rows[0][0].ToString(),
            };
            return Content(JsonData.ToJson()); 
        }
        /// <summary>
        /// 删除发票
        /// </summary>
        /// <param name="keyValue"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteDocNo(string keyValue,string WorkPoint)
        {
            // A null or empty return means the delete succeeded; any other text is shown to the
            // client as the error.
            string  msg=  App.DeleteDocNo(keyValue, WorkPoint);
            if(string.IsNullOrEmpty(msg))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(msg);
            }
        }

        /// <summary>
        /// 确认、退回
        /// </summary>
        /// <param name="keyValue"></param>
        /// <param name="Status"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult UpDateByDocNo(string keyValue, string Status, string WorkPoint)
        {
            // The App call's result is not inspected: success is reported unless it throws, and
            // the exception's message is sent to the client as the error.
            try
            {
                App.UpDateByDocNoBYPush(keyValue, Status, WorkPoint);
                return Success("操作成功！");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
        /// <summary>
        /// 判断ASN是否完全匹配，如完全匹配就是已确认状态
        /// </summary>
        /// <param name="STNO"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult CheckIsAll(string STNO) {
            // The App's string is passed back as sat without interpretation.
            string sat = App.CheckIsAll(STNO);
            var JsonData = new
            {
                sat= sat,
            };
            return Content(JsonData.ToJson());
        }
        #endregion
        #region 上传附件

        /// <summary>
        /// 上传附件
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult UpLoadFile()
        {
            // Both form fields must be present; a missing one throws at ToString.
            string docNo = Request.Form["DocNo"].ToString();
            string WorkPoint = Request.Form["WorkPoint"].ToString();
            // Only the first uploaded file is used, and a request with no file throws at files[0].
            HttpFileCollection files = System.Web.HttpContext.Current.Request.Files;
            // The stored name is DocNo plus the upload's extension, so the client's base name is
            // discarded: DocNo INV01 with scan.pdf becomes INV01.pdf.
            string fileName = docNo + System.IO.Path.GetExtension(files[0].FileName);
            // A rejected name returns before any folder or file is created.
            if (IsScriptFile(fileName))
            {
                return Error("不允许上传该类型的文件！");
            }

            string baseDir = System.Web.HttpContext.Current.Server.MapPath("~/File/Invoice/");
            string par = System.Web.HttpContext.Current.Server.MapPath("~/File/Invoice/" + docNo);
            // Two checks: the DocNo folder must resolve inside ~/File/Invoice/, and the file
            // inside that folder. A DocNo of ../Other maps to File/Other, outside the base, and is
            // refused before anything is written.
            if (!IsInFolder(par, baseDir) || !IsInFolder(par + "/" + fileName, par))
            {
                return Error("单号无效！");
            }
            // Each DocNo gets its own folder, created on its first upload.
            if (!System.IO.Directory.Exists(par))
            {
                System.IO.Directory.CreateDirectory(par);
            }
            string path = System.Web.HttpContext.Current.Server.MapPath("~/File/Invoice/" + docNo + "/" + fileName);
            // The whole upload is buffered in memory at its reported length before writing.
            int length = files[0].ContentLength;//获取上传文件的大小单位为字节byte
            byte[] imgByte = new byte[length];//创建一个长度为length的字节数组
            files[0].InputStream.Read(imgByte, 0, length);//读取上传文件
            // FileMode.Create overwrites an existing file, so uploading again with the same
            // extension replaces the earlier attachment.
            System.IO.FileStream fileStream = new System.IO.FileStream(path, System.IO.FileMode.Create);
            fileStream.Write(imgByte, 0, imgByte.Length);
            fileStream.Flush();
            fileStream.Close();
            fileStream.Dispose();
            // The upload is recorded only after the file is on disk; a non-empty return becomes
            // the error message, and the written file is left in place.
            string str = App.UpLoadFile(docNo, fileName, path, WorkPoint);

            if (string.IsNullOrEmpty(str))
            {
                return Success("上传成功！");
            }
            else
            {
                return Error(str);
            }

        }

        //判断路径是否位于指定目录之下
        private static bool IsInFolder(string path, string folder)
        {
            string fullPath = System.IO.Path.GetFullPath(path);
            // A separator is appended to the root so a sibling folder sharing the prefix fails:
            // with a root ending Invoice\, a path under Invoice2\ does not match. GetFullPath
            // resolves .. segments first, and the comparison ignores case.
            string root = System.IO.Path.GetFullPath(folder).TrimEnd('\\', '/') + System.IO.Path.DirectorySeparatorChar;
            return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

       
        #endregion

        #region 工具方法
        private string GetUrlPath()
        {
            string strURL = Request.Url.ToString();
            // Cuts after the last slash, dropping the action name and query string: a request for
            // /SRM/InvoiceManage/PrintItemLot?x=1 yields a URL ending /SRM/InvoiceManage/, to
            // which callers append IsCheckInstall or PrintTemp/.
            int i = strURL.LastIndexOf("/");
            //去掉参数
            strURL = strURL.Substring(0, i + 1);
            return strURL;
        }

        private void SetCookieAndURL(PrintJson pJson)
        {
            // Both fields are reset first, so the flag ends true only if the lookup below finds a
            // row.
            bIsInstallPrintControl = false;
            strPrintControlCookie = "";

            //检测当前浏览器客户端，是否已经在IIS上设置
            //获取Cookie
            HttpCookie objCookie = Request.Cookies["InstallPrintControl"];
            if (objCookie != null)
            {
                strPrintControlCookie = objCookie.Value.ToString();
                //检测此Cookie，是否已经安装报表软件
                string strSqlPrintControl = "Select * From sys_SRM_CheckInstall Where Cookie = @Cookie";
                SqlParameter[] psPrintControl =
                {
                    new SqlParameter("Cookie", strPrintControlCookie)
                };
                using (SqlDataReader drPrintControl = DbHelper.ExecuteReader(DbHelper.ConnectionString, CommandType.Text, strSqlPrintControl, psPrintControl))
                {
                    // Any matching row counts as installed; its LastAccessTime is ignored here,
                    // unlike the 30-second window in IsCheckInstall.
                    if (drPrintControl.Read())
                    {
                        bIsInstallPrintControl = true;
                    }
                    drPrintControl.Close();
                }
                //讲Cookie的时间设置10年
                objCookie.Expires = DateTime.Now.AddYears(10);
                // Re-sending the cookie with a new expiry on every print keeps the browser's value
                // stable across visits.
                Response.SetCookie(objCookie);
            }
            else
            {
                //设置新的Cookie
                strPrintControlCookie = Guid.NewGuid().ToString();
                // A new browser gets a GUID value; the flag stays false, as no lookup is made for
                // a value just generated.
                objCookie = new HttpCookie("InstallPrintControl", strPrintControlCookie);
                //讲Cookie的时间设置10年
                objCookie.Expires = DateTime.Now.AddYears(10);
                Response.Cookies.Add(objCookie);
            }

            // The URL of IsCheckInstall is passed to the print control together with the cookie value.
            string sPath = GetUrlPath() + "IsCheckInstall";
            pJson.SetCookieAndURL(strPrintControlCookie, sPath);
        }

        //把单号列表转成SQL参数名列表
        private static string GetKeyList(string keyValue)
        {
            // Trailing commas are dropped before splitting, so "S1,S2," gives "@Key0,@Key1"; an
            // empty string still gives @Key0, and null throws.
            string[] keys = keyValue.TrimEnd(',').Split(',');
            string[] names = new string[keys.Length];
            for (int i = 0; i < keys.Length; i++)
            {
                names[i] = "@Key" + i;
            }
            return string.Join(",", names);
        }

        //生成单号和工厂的SQL参数
        private static SqlParameter[] GetKeyParameters(string keyValue, string WorkPoint)
        {
            // Must split the same way as GetKeyList so @Key0 to @KeyN match the IN list; both must
            // receive the same keyValue.
            string[] keys = keyValue.TrimEnd(',').Split(',');
            List<SqlParameter> ps = new List<SqlParameter>();
            for (int i = 0; i < keys.Length; i++)
            {
                // Spaces and then single quotes are trimmed from each value, so " 'S1'" is sent as
                // S1.
                ps.Add(new SqlParameter("@Key" + i, keys[i].Trim().Trim('\'')));
            }
            // A null WorkPoint becomes an empty string so the parameter always carries a value.
            ps.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            return ps.ToArray();
        }

        /// <summary>
        /// 打印选中的单据
        /// </summary>
        /// <param name="keyValue"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult PrintItemLot(string keyValue,string WorkPoint)
        {
            // Only keyValue is stripped of its first and last character, which throws when it is
            // shorter than two characters; WorkPoint is used exactly as sent. "'S1','S2'" becomes
            // "S1','S2", which is later split and stripped into S1 and S2.
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            //报表名称
            string url_fr3 = Server.MapPath("/ReportFile/") + "ASN.fr3";
            // The output folder is mapped relative to the current request path, the same folder
            // the PrintTemp/ URL built from GetUrlPath points at later.
            PrintJson pJson = new PrintJson(Server.MapPath("./PrintTemp"), url_fr3);
            pJson.CheckRegister("Example Co.", "YOUR_PRINT_CONTROL_REGISTER_KEY");
            //相关的设置主体
            pJson.MasterOptions(1, "STNO", false);
            //设置cookie信息和报表访问URL地址
            SetCookieAndURL(pJson);

            // The IN list is built once, while each query gets a fresh parameter array, since a
            // SqlParameter can sit in only one command's collection at a time.
            string keyList = GetKeyList(keyValue);

            //打印单据主体
            string primarySql = $@"SELECT z.STNO,z.VENDORCODE,x.cVCName,CONVERT(varchar(100),z.CREATEDATE, 23) CREATEDATE,GETDATE() AS printdate FROM dbo.ICSASN z
left join ICSVendor x on z.VENDORCODE=x.cVenCode and z.WorkPoint=x.WorkPoint
 WHERE z.STNO IN ({keyList}) and z.WorkPoint=@WorkPoint";

            // Master rows: one per STNO found for the WorkPoint, with the vendor name from
            // ICSVendor when it matches, the creation date as yyyy-mm-dd text (style 23), and the
            // server's current time as printdate.
            DataTable masterDataTable = DbHelper.ExecuteTable(DbHelper.ConnectionString, CommandType.Text, primarySql, true, GetKeyParameters(keyValue, WorkPoint));
            //打印单据明细
            string printDetailSql = $@"SELECT Row_Number() OVER (partition by a.STNO ORDER BY a.CREATETIME desc) AS rowno,
c.STNO,c.ITEMCODE,c.PLANQTY,c.LotnoQTY,c.CartonNOQTY,b.INVNAME,b.INVSTD,b.INVPARSETYPE,b.INVTYPE,b.INVDESC,b.INVUOM,b.INVMACHINETYPE,d.StorageName
FROM 
 (select aa.stno,aa.itemcode,aa.WorkPoint,sum(aa.PLANQTY) PLANQTY,count(aa.lotno) LotnoQTY,count(bb.CartonNO) CartonNOQTY 
 from ICSASNDETAIL aa
 left join ICSITEMLot2Carton bb on aa.LOTNO=bb.lotno
 group by aa.stno,aa.itemcode,aa.WorkPoint ) c
 left join ICSASN a on c.stno=a.stno and c.WorkPoint=a.WorkPoint
LEFT JOIN dbo.ICSINVENTORY b ON c.ITEMCODE=b.INVCODE AND b.WorkPoint=c.WorkPoint
left join dbo.icsstorage d on b.INVMACHINETYPE=d.StorageCode
 WHERE c.STNO IN ({keyList}) and c.WorkPoint=@WorkPoint";
            // Detail rows are grouped per STNO, item and WorkPoint, with PLANQTY summed and
            // non-null lot and carton values counted; rowno numbers the rows 1, 2 and so on within
            // each STNO, and the storage name comes from the item's INVMACHINETYPE matching a
            // StorageCode.
            DataTable detailDataTable = DbHelper.ExecuteTable(DbHelper.ConnectionString, CommandType.Text, printDetailSql, true, GetKeyParameters(keyValue, WorkPoint));
            

            //返回生成的报表文件名
            string strFileName = pJson.ShowReport(masterDataTable, detailDataTable);

            // ShowReport returns only a file name, so the URL is rebuilt from this controller's
            // path plus PrintTemp/, matching the folder PrintJson was given.
            string strURLPath = GetUrlPath() + "PrintTemp/";
            string strURLFileName = strURLPath + strFileName;
            //返回打印的数据（JSON数据）
            strPrintData = PrintFunction.EnBase64(strURLFileName);

            // The client receives the encoded report URL, the install flag and the cookie value.
            var responseObject = new
            {
                strPrintData = strPrintData,
                IsInstallPrintControl = bIsInstallPrintControl,
                strPrintControlCookie = strPrintControlCookie
            };

            //修改打印次数
            //修改打印次数和同一时间打印更改打印次数
            string strUpdatePrintCountSql = $@"UPDATE dbo.ICSASN
                           SET ADDITION1=ISNULL(ADDITION1,0)+1,
                           ADDITION2=CONVERT(varchar(100), GETDATE(), 21)
                           WHERE STNO in ({keyList}) and WorkPoint=@WorkPoint";
            // Runs after the report file is written: ADDITION1 goes up by one, counting null as 0,
            // and ADDITION2 takes the current time as style 21 text. If this update throws, the
            // client gets an error although the report file exists.
            SqlHelper.ExecuteNonQuery(strUpdatePrintCountSql, GetKeyParameters(keyValue, WorkPoint));
            
            return Content(responseObject.ToJson());
        }

        //写Log文件，写Web文件夹的根目录
        private void WriteLog(string strMessage)
        {
            //写Log文件，写Web文件夹的根目录
            string strLogPath = Server.MapPath("./Cookie_Log.txt");
            //写Log文件方式，一行一行的写
            System.IO.StreamWriter writer = null;
            // The file is created when missing and appended to otherwise; any error inside the try
            // is swallowed so logging does not reach the caller, and finally closes the writer
            // only if one was opened.
            try
            {
                if (!(System.IO.File.Exists(strLogPath)))
                {
                    writer = System.IO.File.CreateText(strLogPath);
                }
                else
                {
                    writer = System.IO.File.AppendText(strLogPath);
                }

                writer.WriteLine(strMessage);
            }
            catch
            {
            }
            finally
            {
                if (!(writer == null))
                    writer.Close();
            }
        }

        //增加数据到报表打印状态管理表中
        private void UpdateCheckInstall(string strCookie)
        {
            bool bIsExist = false;
            // Called only for its existence flag; the returned time is thrown away.
            GetLastAccessTime(strCookie, ref bIsExist);

            string strSql = "";
            SqlParameter[] ps =
            {
                new SqlParameter("Cookie", strCookie)
            };
            // A known cookie has its LastAccessTime refreshed and an unknown one is inserted; both
            // use the database server's clock.
            if (bIsExist)
            {
                strSql = @"Update sys_SRM_CheckInstall 
                           Set LastAccessTime = getDate() 
                           Where Cookie = @Cookie";
            }
            else
            {
                strSql = @"Insert into sys_SRM_CheckInstall(Cookie, LastAccessTime) 
                           Values( @Cookie, getDate() )";
            }
            DbHelper.ExecuteNonQuery(DbHelper.ConnectionString, CommandType.Text, strSql, ps);
        }

        public DateTime ToDateTime(object SrcValue)
        {
            // DBNull and unconvertible values both map to DateTime.MinValue; since MinValue plus
            // 30 seconds is always past, such a row reads as not installed in IsCheckInstall.
            if (Convert.IsDBNull(SrcValue)) return DateTime.MinValue;

            try
            {
                return Convert.ToDateTime(SrcValue);
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        private DateTime GetLastAccessTime(string strCookie, ref bool bIsExist)
        {
            DateTime dLastAccessTime = DateTime.MinValue;
            // The caller's flag is cleared first and set only when a row is read; if several rows
            // match, only the first is used.
            bIsExist = false;
            string strSql = "Select * From sys_SRM_CheckInstall Where Cookie = @Cookie";
            SqlParameter[] ps =
            {
                new SqlParameter("Cookie", strCookie)
            };
            using (SqlDataReader dr = DbHelper.ExecuteReader(DbHelper.ConnectionString, CommandType.Text, strSql, ps))
            {
                if (dr.Read())
                {
                    dLastAccessTime = ToDateTime(dr["LastAccessTime"]);
                    bIsExist = true;
                }
                dr.Close();
            }
            return dLastAccessTime;
        }
        #endregion
        #region 检测打印控件安装
        /// <summary>
        /// 查看是否安装控件
        /// </summary>
        /// <param name="checkInstall">控件返回 PrintControlInstall</param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult IsCheckInstall(string checkInstall)
        {
            string logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss 访问，");
            //判断是否有Cookie
            if (Request.QueryString["cookie"] != null)
            {
                // Heartbeat mode: a cookie query value inserts or refreshes that cookie's row, and
                // no body is written.
                string strCookie = Request.QueryString["cookie"].ToString();
                //添加数据到报表打印状态管理表中
                UpdateCheckInstall(strCookie);
                logStr = logStr + "上传的cookie:" + strCookie;
            }
            else if (checkInstall != null)
            {
                // Query mode: checkInstall carries the cookie value whose heartbeat is checked.
                string strCookie = checkInstall;
                string strMessage = "PrintControlInstall";
                bool bIsExist = false;
                DateTime dLastAccessTime = GetLastAccessTime(strCookie, ref bIsExist);
                // No row or a heartbeat older than 30 seconds gives NOT. With a last access at
                // 10:00:00, a check at 10:00:31 sees 10:00:30 < 10:00:31 and answers NOT; a check
                // at 10:00:20 answers PrintControlInstall.
                if (!bIsExist || (dLastAccessTime).AddSeconds(30) < DateTime.Now)
                {
                    strMessage = "NOT";
                }

                // Clearing first leaves the plain word as the only body content.
                Response.Clear();
                Response.Write(strMessage);
                logStr = logStr + "检测安装的值:" + strCookie;
            }

            // Logged in every case; with neither parameter only the timestamp line is written.
            WriteLog(logStr);

            // MVC treats a null result as empty, so the body stays as Response.Write left it.
            return null;
        }
        #endregion
        #region FrPrintControl.dll用旧接口取isCheckInstall也还能用
        /// <summary>
        /// 查看是否安装控件
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult IsCheckInstall()
        {
            // Same two modes as the GET overload, but checkInstall is read from the query string
            // even on this POST; the HttpGet and HttpPost attributes choose which overload runs.
            string logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss 访问，");
            if (Request.QueryString["cookie"] != null)
            {
                string strCookie = Request.QueryString["cookie"].ToString();
                //添加数据到报表打印状态管理表中
                UpdateCheckInstall(strCookie);
                logStr = logStr + "上传的cookie:" + strCookie;
            }
            else if (Request.QueryString["checkInstall"] != null)
            {
                string strCookie = Request.QueryString["checkInstall"];
                string strMessage = "PrintControlInstall";
                bool bIsExist = false;
                DateTime dLastAccessTime = GetLastAccessTime(strCookie, ref bIsExist);
                if (!bIsExist || (dLastAccessTime).AddSeconds(30) < DateTime.Now)
                {
                    strMessage = "NOT";
                }

                Response.Clear();
                Response.Write(strMessage);
                logStr = logStr + "检测安装的值:" + strCookie;
            }

            WriteLog(logStr);
            return null;
        }
        #endregion
    }
}
