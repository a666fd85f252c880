/*
 * Serves paged grid JSON for list, detail and add screens, passes save, delete, status and
 * confirmation requests to a CAManageApp instance, and prints selected documents through a
 * PrintJson report. Printing loads master and detail tables with SQL whose IN list uses numbered
 * parameters from GetKeyList and GetKeyParameters. SetCookieAndURL ties the browser to an
 * InstallPrintControl cookie and hands the print control the URL of IsCheckInstall. IsCheckInstall
 * either records a heartbeat row for a cookie in sys_SRM_CheckInstall or answers whether one
 * arrived within 30 seconds. The three protected fields carry SetCookieAndURL's results into the
 * PrintItemLot response.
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
    public class CAManageAdminController : ControllerBase
    {
        /// <summary>
        /// The grid, save, delete, status and check actions delegate to this object; only printing
        /// and the install check build SQL in this controller.
        /// </summary>
        private CAManageApp App = new CAManageApp();

        /// <summary>
        /// Starts true, but SetCookieAndURL resets it to false and sets it back only when the
        /// browser's cookie already has a row in sys_SRM_CheckInstall; PrintItemLot returns it as
        /// IsInstallPrintControl.
        /// </summary>
        protected bool bIsInstallPrintControl = true;
        /// <summary>
        /// After SetCookieAndURL this holds the InstallPrintControl cookie value, either the
        /// browser's existing one or a new GUID, and PrintItemLot echoes it to the client.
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
        public ActionResult GetGridJsonAdmin(Pagination pagination, string queryJson)
        {
            //获取数据
            var data = App.GetGridJsonAdmin(queryJson, ref pagination);
            // The pagination fields are read after the App call because it fills them through ref;
            // total, page, records and rows form the paged shape shared by the grid actions here.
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
        /// Unlike the other grid actions it has no HttpGet or HandlerAjaxOnly attribute, so it
        /// answers any HTTP verb; WorkPoint is passed to the App query unchanged.
        /// </summary>
        public ActionResult GetGridJsonAdminDetail(Pagination pagination, string queryJson, string WorkPoint) {
            var data = App.GetGridJsonAdminDetail(queryJson,ref pagination,WorkPoint);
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
        public ActionResult GetSubGridJson(string ID, Pagination pagination, string WorkPoint)
        {
            // Returns the lines of the record identified by ID within WorkPoint, paged in the same
            // response shape as the main grid.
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
            // Rows are chosen by queryJson alone, with no WorkPoint argument.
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
        public ActionResult CADetails()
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
            // CreateItemLotNo reports a count: any value above zero gives the success message, and
            // zero or a negative value gives the failure message.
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

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSubGridJsonByCreate(string POCode,string PORow)
        {
            // Returns all rows unpaged, so the response carries only rows and no total, page or
            // records.
            DataTable data = App.GetSubGridJsonByCreate(POCode, PORow);
            var JsonData = new
            {
                rows = data,
            };
            return Content(JsonData.ToJson());
        }
        /// <summary>
        /// 通过供应商带出供应商批次号
        /// </summary>
        /// <param name="VenCode"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetVendorLotNo(string VenCode, string WorkPoint) {
            DataTable dt = App.GetVendorLotNo(VenCode, WorkPoint);
            // Only the first column of the first row is returned; a result with no rows throws at
            // Rows[0].
            var JsonData = new
            {
                vendorLotNo = dt.Rows[0][0].ToString(),
            };
            return Content(JsonData.ToJson());
        }
        /// <summary>
        /// 删除对账单
        /// </summary>
        /// <param name="keyValue"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteDocNo(string keyValue, string WorkPoint)
        {
            // DeleteDocNo signals success with a null or empty string; any other text is passed to
            // the client as the error message.
            string msg = App.DeleteDocNo(keyValue, WorkPoint);
            if (string.IsNullOrEmpty(msg))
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
        public ActionResult UpDateByDocNoAdmin(string keyValue, string Status, string WorkPoint)
        {
           // Status goes to UpDateByDocNoAdmin unchanged; a positive returned count is success,
           // anything else is failure.
           int i= App.UpDateByDocNoAdmin(keyValue, Status, WorkPoint);
            if (i > 0)
            {
                return Success("操作成功！");
            }
            else
            {
                return Error("操作失败！");
            }
        }
        /// <summary>
        /// 判断对账单是否已确认
        /// </summary>
        /// <param name="STNO"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult CheckIsAll(string STNO) {
            // The App's string is returned as sat without interpretation.
            string sat= App.CheckIsAll(STNO);
            var JsonData = new
            {
                sat = sat,
            };
            return Content(JsonData.ToJson());
        }
        #endregion

        #region 工具方法
        private string GetUrlPath()
        {
            string strURL = Request.Url.ToString();
            // Cuts after the last slash, so the action name and query string are dropped: a
            // request for /SRM/CAManageAdmin/PrintItemLot?x=1 yields a URL ending
            // /SRM/CAManageAdmin/, to which callers append IsCheckInstall or PrintTemp/.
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
                    // Any matching row counts as installed here; LastAccessTime is not checked,
                    // unlike the 30-second window in IsCheckInstall.
                    if (drPrintControl.Read())
                    {
                        bIsInstallPrintControl = true;
                    }
                    drPrintControl.Close();
                }
                //讲Cookie的时间设置10年
                objCookie.Expires = DateTime.Now.AddYears(10);
                // Sending the cookie back with a fresh expiry on every print keeps the browser's
                // value stable across visits.
                Response.SetCookie(objCookie);
            }
            else
            {
                //设置新的Cookie
                strPrintControlCookie = Guid.NewGuid().ToString();
                // A new browser gets a GUID value; no lookup is made for a value just generated,
                // so the flag stays false.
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
            // Trailing commas are removed before splitting, so "A,B," gives two names,
            // "@Key0,@Key1". An empty string still yields one name, @Key0, and a null keyValue
            // throws.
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
            // Splits exactly as GetKeyList does, so @Key0 to @KeyN here line up with the names
            // placed in the IN list; callers must pass the same keyValue to both.
            string[] keys = keyValue.TrimEnd(',').Split(',');
            List<SqlParameter> ps = new List<SqlParameter>();
            for (int i = 0; i < keys.Length; i++)
            {
                // Spaces and then single quotes are stripped from each value, so " 'A'" is sent as
                // A.
                ps.Add(new SqlParameter("@Key" + i, keys[i].Trim().Trim('\'')));
            }
            // A null WorkPoint is sent as an empty string rather than left without a value.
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
        public ActionResult PrintItemLot(string keyValue, string WorkPoint)
        {
            //获取有那些test库和工厂
            string databases = SqlHelper.GetItemsDetails("ERP001", WorkPoint.Substring(1, WorkPoint.Length - 2));
            // Drops the first and last character of each value, and a value shorter than two
            // characters throws.
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            // WorkPoint gets the same outer-character trim, which the databases lookup above also
            // applies inline. For keyValue, "'A','B'" becomes "A','B", which GetKeyParameters then
            // splits and strips into A and B.
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            //报表名称
            string url_fr3 = Server.MapPath("/ReportFile/") + "ASN对账单.fr3";
            PrintJson pJson = new PrintJson(Server.MapPath("./PrintTemp"), url_fr3);
            pJson.CheckRegister("Example Co.", "YOUR_PRINT_CONTROL_REGISTER_KEY");
            //相关的设置主体
            pJson.MasterOptions(1, "DocNo", false);
            //设置cookie信息和报表访问URL地址
            SetCookieAndURL(pJson);

            // The IN list is built once for both queries, while each query gets its own parameter
            // array, since a SqlParameter can sit in only one command's collection at a time.
            string keyList = GetKeyList(keyValue);

            //打印单据主体
            string primarySql = $@"select DocNo,MTIME,MUSERName from ICSCANew  a
                            WHERE a.DocNo IN ({keyList}) and a.WorkPoint=@WorkPoint";
            // One master row per DocNo that exists in ICSCANew for the WorkPoint; keys not found
            // there simply produce no row.
            DataTable masterDataTable = DbHelper.ExecuteTable(DbHelper.ConnectionString, CommandType.Text, primarySql, true, GetKeyParameters(keyValue, WorkPoint));

            //打印单据明细
            string printDetailSql = $@"
		SELECT DISTINCT a.DocNo,a.DocLineNo,a.pocode,a.porow,c.invcode,c.invName,c.InvStd,a.Qty,--rd.iQuantity 
                         a.Remark,d.quantity,d.UnitPrice AS price,ISNULL(rd.ioriSum,0) AS TotalPrice  ,rd.irowno,rd.ccode,rd.iquantity as  RuQty
                         ,ISNULL(rd.iOriMoney,0) AS iOriMoney,ISNULL(rd.iOriTaxPrice,0) AS iOriTaxPrice
                            FROM 
							(select isnull(CAST(qty AS DECIMAL(18,2)),0) AS Qty,ID,DocNo,DocLineNo,pocode,porow,Remark,EATTRIBUTE1,WorkPoint from  
                            ICSCANewDetail ) 
							a
						   LEFT JOIN dbo.ICSPurchaseOrder d ON a.POCode=d.POCode AND a.porow=d.Sequence and a.WorkPoint=d.WorkPoint
                           LEFT JOIN (  select rd01.iPOsID,rd01.cPOID ,rd01.irowno,rd02.ccode,rd01.iquantity,rd01.AutoID,rd01.ioriSum,rd01.iOriMoney,rd01.iOriTaxPrice from {databases}.dbo.rdrecords01 rd01
                            left join {databases}.dbo.rdrecord01 rd02 on rd01.ID =rd02.ID
                            LEFT JOIN {databases}.dbo.PO_Podetails  pomain on pomain.ID=rd01.iPOsID
                           ) rd  ON d.PODetailID =rd.iPOsID  and a.EATTRIBUTE1=rd.AutoID
						   LEFT JOIN ICSINVENTORY c ON d.InvCode=c.invCode AND a.WorkPoint=c.WorkPoint
                           WHERE 1=1 AND a.DocNo IN ({keyList}) AND a.WorkPoint = @WorkPoint";

            // Detail lines come from ICSCANewDetail with Qty cast to two decimals and 0 when null;
            // left joins keep a line that has no purchase order or receipt match, ISNULL turns
            // missing amounts into 0, and the receipt tables are read from the database named in
            // databases.
            DataTable detailDataTable = DbHelper.ExecuteTable(DbHelper.ConnectionString, CommandType.Text, printDetailSql, true, GetKeyParameters(keyValue, WorkPoint));


            //返回生成的报表文件名
            string strFileName = pJson.ShowReport(masterDataTable, detailDataTable);

            // ShowReport returns only a file name, so the URL is rebuilt from this controller's
            // path plus PrintTemp/, matching the folder PrintJson was given.
            string strURLPath = GetUrlPath() + "PrintTemp/";
            string strURLFileName = strURLPath + strFileName;
            //返回打印的数据（JSON数据）
            strPrintData = PrintFunction.EnBase64(strURLFileName);

            // The client receives the encoded report URL, whether the print control is known for
            // this browser, and the cookie value.
            var responseObject = new
            {
                strPrintData = strPrintData,
                IsInstallPrintControl = bIsInstallPrintControl,
                strPrintControlCookie = strPrintControlCookie
            };

            return Content(responseObject.ToJson());
        }

        //写Log文件，写Web文件夹的根目录
        private void WriteLog(string strMessage)
        {
            //写Log文件，写Web文件夹的根目录
            string strLogPath = Server.MapPath("./Cookie_Log.txt");
            //写Log文件方式，一行一行的写
            System.IO.StreamWriter writer = null;
            // CreateText is used when the file is missing and AppendText otherwise; any failure
            // inside the try is swallowed so a logging error does not reach the caller, and
            // finally closes the writer only if one was opened.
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
            // Only the existence flag is used; the returned time is discarded.
            GetLastAccessTime(strCookie, ref bIsExist);

            string strSql = "";
            SqlParameter[] ps =
            {
                new SqlParameter("Cookie", strCookie)
            };
            // An existing cookie gets its LastAccessTime refreshed and a new one is inserted; both
            // stamp the database server's current time.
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
            // DBNull and values that fail conversion both become DateTime.MinValue, so callers
            // cannot tell a null from bad data; MinValue plus 30 seconds is always in the past, so
            // such a row reads as not installed in IsCheckInstall.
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
            // The caller's flag is reset first and set true only when a row is read; if several
            // rows match, only the first is used.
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
                // Heartbeat mode: a request carrying cookie inserts or refreshes that cookie's
                // row, and no body is written.
                string strCookie = Request.QueryString["cookie"].ToString();
                //添加数据到报表打印状态管理表中
                UpdateCheckInstall(strCookie);
                logStr = logStr + "上传的cookie:" + strCookie;
            }
            else if (checkInstall != null)
            {
                // Query mode: checkInstall holds the cookie value whose heartbeat is checked.
                string strCookie = checkInstall;
                string strMessage = "PrintControlInstall";
                bool bIsExist = false;
                DateTime dLastAccessTime = GetLastAccessTime(strCookie, ref bIsExist);
                // A missing row or a heartbeat older than 30 seconds answers NOT. With a last
                // access at 10:00:00, a check at 10:00:31 compares 10:00:30 < 10:00:31 and answers
                // NOT, while a check at 10:00:20 answers PrintControlInstall.
                if (!bIsExist || (dLastAccessTime).AddSeconds(30) < DateTime.Now)
                {
                    strMessage = "NOT";
                }

                // The response is cleared so the body is only the plain word written next.
                Response.Clear();
                Response.Write(strMessage);
                logStr = logStr + "检测安装的值:" + strCookie;
            }

            // Logged in every case; with neither parameter only the timestamp line is written.
            WriteLog(logStr);

            // MVC treats a null result as empty, so nothing is added after what Response.Write
            // produced.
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
            // even on this POST; the HttpGet and HttpPost attributes decide which overload runs.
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
