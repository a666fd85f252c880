/*
 * Serves grid data, edits, Excel export and printing for documents keyed by DocNo/STNO and
 * WorkPoint, with most data work delegated to CAManageApp. Grid actions turn the paging state that
 * App fills in into a total/page/records/rows JSON object. Printing has a cookie handshake:
 * PrintItemLot calls SetCookieAndURL, which reads or issues a ten-year "InstallPrintControl"
 * cookie, checks sys_SRM_CheckInstall for it, and hands the cookie and the IsCheckInstall URL to
 * the print job. IsCheckInstall records a visit when called with cookie, and when called with
 * checkInstall it reports whether that cookie was seen in the last 30 seconds. The protected
 * fields are per-request state that SetCookieAndURL must set before PrintItemLot reads them.
 */
using AlviZo.Application;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using AlviZo.Code;
using AlviZo.Domain.Entity.LayersSystemManage;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using System.Data.SqlClient;
using AlviZo.Data.Extensions;

namespace AlviZo.Web.Areas.SRM.Controllers
{
    public class CAManageController : ControllerBase
    {
        private CAManageApp App = new CAManageApp();
        /// <summary>
        /// Set back to false in SetCookieAndURL before the lookup, so this initial true only
        /// survives if SetCookieAndURL is never called.
        /// </summary>
        protected bool bIsInstallPrintControl = true;
        protected string strPrintControlCookie = "";
        /// <summary>
        /// Holds the generated report file name after ShowReport, then the Base64 text of that
        /// file's full URL.
        /// </summary>
        protected string strPrintData;

        #region 获取数据
        /// <summary>
        /// 获取页面显示列表数据
        /// </summary>
        /// <param name="pagination">分页参数</param>
        /// <param name="queryJson">查询参数</param>
        /// <returns>ToJson</returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJson(Pagination pagination, string queryJson)
        {
            // App fills pagination by ref, so total and records are read after the call and
            // reflect this query.
            DataTable list = App.GetGridJson(queryJson, ref pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = list,
            };
            return Content(AlviZo.Code.Json.ToJson(JsonData));
        }

        /// <summary>
        /// 获取页面显示子列表数据
        /// </summary>
        /// <param name="pagination">分页参数</param>
        /// <param name="ID">父ID</param>
        /// <returns>ToJson</returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSubGridJson(string ID, Pagination pagination, string WorkPoint)
        {
            // Same paging contract as GetGridJson, but rows are limited to one parent ID within
            // the given WorkPoint.
            DataTable list = App.GetSubGridJson(ID, ref pagination, WorkPoint);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = list,
            };
            return Content(AlviZo.Code.Json.ToJson(JsonData));
        }

        /// <summary>
        /// 获取页面显示孙列表数据
        /// </summary>
        /// <param name="keyValue">键递归参数</param>
        /// <returns>ToJson</returns> 
        public ActionResult ChridenList(string keyValue, string WorkPoint)
        {
            // No pagination here: everything App returns is sent as rows, with no totals.
            var data = App.ChridenList(keyValue, WorkPoint);
            var JsonData = new
            {
                rows = data,
            };
            return Content(AlviZo.Code.Json.ToJson(JsonData));
        }
        /// <summary>
        /// 获取铝厂厂商批号子列表数据
        /// </summary>
        /// <param name="pagination">分页参数</param>
        /// <param name="queryJson">查询参数</param>
        /// <returns>ToJson</returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSubGridJson_Add(string queryJson, Pagination pagination)
        {
            // Rows come from queryJson rather than a parent ID, and pagination is updated by ref
            // as in the other grid actions.
            DataTable list = App.GetSubGridJson_Add( queryJson, ref pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = list,
            };
            return Content(AlviZo.Code.Json.ToJson(JsonData));
        }

        #endregion

        #region 表单事件

        public ActionResult Index()
        {
            return View();
        }
        public ActionResult IndexByYL() {
                                    
            return View();
        }
        /// <summary>
        /// 保存表单（新增、修改）
        /// </summary>
        /// <returns>是否成功JSON</returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitForm(string POCode, string PORow, string keyValue)
        {
            // Any positive count from CreateItemLotNo counts as success; zero or a negative value
            // is reported as failure.
            int num = App.CreateItemLotNo(POCode, PORow, keyValue);
            if (num>0)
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
        public ActionResult GetSubGridJsonByCreate(string POCode, string PORow)
        {
            // Sends the rows with no paging fields, unlike the paged grid actions.
            DataTable list = App.GetSubGridJsonByCreate(POCode, PORow);
            var JsonData = new
            {
                rows = list,
            };
            return Content(AlviZo.Code.Json.ToJson(JsonData));
        }

        /// <summary>
        /// 上铝厂商批号
        /// </summary>
        /// <param name="VenCode">供应商编码</param>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetVendorLotNo(string VenCode, string WorkPoint)
        {
            DataTable list = App.GetVendorLotNo(VenCode, WorkPoint);
            // Only the first cell of the first row is sent, as a string under rows, not the whole
            // table.
            var JsonData = new {
                rows = list.Rows[0][0].ToString()
            };            
            return Content(AlviZo.Code.Json.ToJson(JsonData));
        }
        
        /// <summary>
        /// 删除数据
        /// </summary>
        /// <param name="keyValue">Key</param>
        /// <returns>是否成功JSON</returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteDocNo(string keyValue, string WorkPoint)
        {
            // A null or empty message from App means the delete went through; any other text is
            // sent to the client as the error.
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
        /// 修改数据
        /// </summary>
        /// <param name="keyValue">Key</param>
        /// <returns>是否成功JSON</returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult UpDateByDocNo(string keyValue, string Status, string WorkPoint)
        {
            // Only a positive affected-row count is success; Status is passed through to App
            // unchanged.
            int num = App.UpDateByDocNo(keyValue, Status, WorkPoint);
            if (num > 0)
            {
                return Success("操作成功！");
            }
            else
            {
                return Error("操作失败！");
            }
        }

        /// <summary>
        /// 判断改送货单是否可以操作
        /// </summary>
        /// <param name="STNO">单号</param>
        /// <returns>是否成功JSON</returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult CheckIsAll(string STNO)
        {
            // The string from App is passed through as-is under success, so the client decides
            // what each value means.
            string str = App.CheckIsAll(STNO);
            var JsonData = new
            {
                success = str
            };
            return Content(AlviZo.Code.Json.ToJson(JsonData));
        }
        #endregion

        /// <summary>
        /// Keeps everything up to and including the last slash of the request URL, e.g.
        /// ".../SRM/CAManage/PrintItemLot" becomes ".../SRM/CAManage/", so an appended action name
        /// points back at this controller.
        /// </summary>
        private string GetUrlPath()
        {
            string path = Request.Url.ToString();
            int index = path.LastIndexOf("/");
            path = path.Substring(0, index + 1);

            return path;
        }

        /// <summary>
        /// Sets bIsInstallPrintControl and strPrintControlCookie for the current request and gives
        /// pJson the cookie plus the callback URL.
        /// </summary>
        private void SetCookieAndURL(PrintJson pJson)
        {
            bIsInstallPrintControl = false;
            strPrintControlCookie = "";
            HttpCookie MyCookie = Request.Cookies["InstallPrintControl"];

            if (MyCookie != null)
            {
                //获取cookie的值
                strPrintControlCookie = MyCookie.Value.ToString();

                #region 判断DB中是否存在该监测记录
                // Any row for the cookie counts as installed here; unlike IsCheckInstall,
                // LastAccessTime is not compared with the current time.
                const string sqlIsExist = @"Select * From sys_SRM_CheckInstall Where Cookie = @Cookie";

                SqlParameter[] ps ={
                        new SqlParameter("Cookie",strPrintControlCookie)												
				};
                #region
                using (var dr = DbHelper.ExecuteReader(DbHelper.ConnectionString, CommandType.Text, sqlIsExist, ps))
                {
                    if (dr.Read())
                    {
                        bIsInstallPrintControl = true;
                    }

                    dr.Close();
                }
                #endregion
                #endregion

                //更新 Cookie 到期时间
                MyCookie.Expires = DateTime.Now.AddYears(10);
                // Writes the existing cookie back with a new expiry, so each print pushes the
                // ten-year expiry forward again.
                Response.SetCookie(MyCookie);
            }
            else
            {
                //生成 Cookie
                strPrintControlCookie = System.Guid.NewGuid().ToString();
                // A new GUID cookie has no table row yet, so bIsInstallPrintControl stays false
                // for this print.
                MyCookie = new HttpCookie("InstallPrintControl");
                //设置 Cookie 值
                MyCookie.Value = strPrintControlCookie;
                //设置 Cookie 到期时间
                MyCookie.Expires = DateTime.Now.AddYears(10);
                //写入 客户端 Cookie
                Response.Cookies.Add(MyCookie);
            }

            //请求JS的URL
            string str_url = GetUrlPath() + "IsCheckInstall";
            // The print job gets the same cookie value and the IsCheckInstall URL built from this
            // controller's path.
            pJson.SetCookieAndURL(strPrintControlCookie, str_url);
        }

        private void WriteLog(string strMessage)
        {
            // MapPath("./...") resolves the log file against the current request path, not the
            // application root.
            string serviceLog = Server.MapPath("./Cookie_Log.txt");

            StreamWriter sw = null;
            // Every exception while opening or writing is swallowed so logging cannot fail the
            // request; finally still closes the writer.
            try
            {
                if (!System.IO.File.Exists(serviceLog))
                {
                    //创建一个文件,用于记录访问日志
                    sw = System.IO.File.CreateText(serviceLog);
                }
                else
                {
                    //打开Log文件用于写入相关操作
                    sw = System.IO.File.AppendText(serviceLog);
                }

                //写入日志
                sw.WriteLine(strMessage);
            }
            catch { }
            finally
            {
                if (sw != null) sw.Close();
            }
        }

        /// <summary>
        /// Chooses UPDATE or INSERT from whether a row for the cookie exists, so each cookie keeps
        /// one row whose LastAccessTime moves forward.
        /// </summary>
        private void UpdateCheckInstall(string strCookie)
        {
            bool bIsExist = false;

            // Called only for bIsExist; the returned time is discarded.
            GetLastAccessTime(strCookie, ref bIsExist);

            #region SQL脚本
            string sql = "";

            SqlParameter[] ps ={
										new SqlParameter("Cookie",strCookie)										
								};


            if (bIsExist)
            {
                sql = @"Update sys_SRM_CheckInstall 
                           Set LastAccessTime = getDate() 
                           Where Cookie = @Cookie";
            }
            else
            {
                sql = @"Insert into sys_SRM_CheckInstall(Cookie, LastAccessTime) 
                           Values( @Cookie, getDate() )";
            }


            DbHelper.ExecuteNonQuery(DbHelper.ConnectionString, CommandType.Text, sql, ps);


            #endregion
        }


        /// <summary>
        /// 将对象型数据转换为DateTime型数据
        /// </summary>
        /// <param name="SrcValue">源数据</param>
        /// <returns></returns>
        public DateTime ToDateTime(object SrcValue)
        {
            // DBNull and unconvertible values both become DateTime.MinValue, so callers cannot
            // tell a missing time from a bad one.
            if (Convert.IsDBNull(SrcValue))
                return DateTime.MinValue;
            else
            {
                try
                {
                    return Convert.ToDateTime(SrcValue);
                }
                catch
                {
                    return DateTime.MinValue;

                }
            }
        }

        /// <summary>
        /// Returns DateTime.MinValue with bIsExist false when no row matches; if several rows
        /// matched, only the first is read.
        /// </summary>
        private DateTime GetLastAccessTime(string strCookie, ref bool bIsExist)
        {
            DateTime dtLastAccessTime = DateTime.MinValue;
            bIsExist = false;

            #region SQL脚本            
            string sql = @"Select * From sys_SRM_CheckInstall Where Cookie = @Cookie";
            SqlParameter[] ps ={
                      new SqlParameter("Cookie",strCookie)								
			};

            #region
            using (var dr = DbHelper.ExecuteReader(DbHelper.ConnectionString, CommandType.Text, sql, ps))
            {
                if (dr.Read())
                {
                    dtLastAccessTime = ToDateTime(dr["LastAccessTime"]);
                    bIsExist = true;
                }

                dr.Close();
            }
            #endregion
            #endregion

            return dtLastAccessTime;
        }

        /// <summary>
        /// 查看是否安装控件
        /// </summary>      
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult IsCheckInstall(string  checkInstall)
        {
            string strLog = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss 访问，");

            // cookie的值
            if (Request.QueryString["cookie"] != null)
            {
                // update the lastAccessTime
                string strCookie = Request.QueryString["cookie"].ToString();
                // The query-string cookie takes priority; when it is present, checkInstall is
                // ignored.
                UpdateCheckInstall(strCookie);

                strLog = strLog + "上传的cookie:" + strCookie;
            }
            // check-install的值
            else if (checkInstall != null)
            {
                // Here the bound checkInstall value is the cookie to look up, and nothing is
                // written to the table.
                string strCookie = checkInstall;
                string strResult = "PrintControlInstall";

                bool bIsExist = false;
                // A missing row leaves dtLastAccessTime at MinValue, so the 30-second test below
                // also yields NOT.
                DateTime dtLastAccessTime = GetLastAccessTime(strCookie, ref bIsExist);

                // 如果30秒内该Cookie未曾访问，则设置为NOT
                if (!bIsExist || dtLastAccessTime.AddSeconds(30) < DateTime.Now)
                {
                    // E.g. last access 10:00:00 checked at 10:00:31 gives 10:00:30 < 10:00:31, so
                    // NOT; checked at 10:00:20 the result stays PrintControlInstall.
                    strResult = "NOT";
                }

                // The answer is written straight to the response body; returning null afterwards
                // makes MVC add nothing further.
                Response.Clear();
                Response.Write(strResult);

                strLog = strLog + "检测安装的值:" + strCookie;
            }

            // Every call is logged, including calls that carry neither parameter and so only log
            // the timestamp.
            WriteLog(strLog);


            return null;
        }

        /// <summary>
        /// 查看是否安装控件
        /// </summary>
        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult IsCheckInstall()
        {
            // Same logic as the GET overload, but checkInstall is read from the query string
            // rather than bound as a parameter.
            string strLog = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss 访问，");

            // cookie的值
            if (Request.QueryString["cookie"] != null)
            {
                // update the lastAccessTime
                string strCookie = Request.QueryString["cookie"].ToString();
                UpdateCheckInstall(strCookie);

                strLog = strLog + "上传的cookie:" + strCookie;
            }
            // check-install的值
            else if (Request.QueryString["checkInstall"] != null)
            {
                // The lookup alone decides the answer; it does not update LastAccessTime.
                string strCookie = Request.QueryString["checkInstall"];
                string strResult = "PrintControlInstall";

                bool bIsExist = false;
                DateTime dtLastAccessTime = GetLastAccessTime(strCookie, ref bIsExist);

                // 如果30秒内该Cookie未曾访问，则设置为NOT
                if (!bIsExist || dtLastAccessTime.AddSeconds(30) < DateTime.Now)
                {
                    strResult = "NOT";
                }

                Response.Clear();
                Response.Write(strResult);

                strLog = strLog + "检测安装的值:" + strCookie;
            }

            WriteLog(strLog);


            return null;
        }

        #region 导出EXCEL
        [HttpPost]
        public void Export(string DocNo, string WorkPoint)
        {
            // Trailing commas are removed before the list goes to App, e.g. "A,B," becomes "A,B".
            DocNo = DocNo.TrimEnd(',');
            DataTable dt = App.GetPOListExport(DocNo, WorkPoint);
            // Returns void; this action writes nothing else after handing the table to
            // AsposeCell.Export.
            AsposeCell.Export(dt);
        }
        #endregion

        #region 打印
        private static string ToInParameters(string values, string prefix, List<SqlParameter> parameters)
        {
            var names = new List<string>();
            foreach (string value in values.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string name = "@" + prefix + names.Count;
                names.Add(name);
                parameters.Add(new SqlParameter(name, value.Trim().Trim('\'')));
            }
            return string.Join(",", names);
        }

        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult PrintItemLot(string keyValue, string WorkPoint)
        {
                        
            // Drops exactly one character from each end whatever it is, so ",A,B," becomes "A,B".
            keyValue = keyValue.Substring(1, keyValue.Length - 2);// 截取字符串,去掉开头的 ,和结尾的,

            // 打印控件相关设置
            string strFastReport = Server.MapPath("/ReportFile/") + "ASN - 对账单.fr3";
            // Generated report files go under PrintTemp relative to the current path, and that
            // matches the PrintTemp URL built from GetUrlPath below.
            var _printJson = new PrintJson(Server.MapPath("./PrintTemp"), strFastReport);

            //注册FastReport_密钥
            _printJson.CheckRegister("Example Software Co., Ltd.", "YOUR_FASTREPORT_REGISTRATION_KEY");

            _printJson.MasterOptions(1, "DocNO", false);

            // 设置cookie 与 cookieExpiresYear 相关内容
            SetCookieAndURL(_printJson);


            //申请单 
            var selectParameters = new List<SqlParameter>();
            // Document numbers are sent as numbered parameters from ToInParameters, and a null
            // WorkPoint becomes an empty string rather than DBNull.
            string sql = @"SELECT DocNO,MTIME,MUSERName FROM icsCAnew a
            WHERE a.DocNO IN (" + ToInParameters(keyValue.TrimEnd(','), "DocNO", selectParameters) + ") and a.WorkPoint=@WorkPoint";
            selectParameters.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));


            DataTable dt = DbHelper.ExecuteTable(DbHelper.ConnectionString
                   , CommandType.Text
                   , sql
                    , true
                    , selectParameters.ToArray());
            
            // ShowReport returns a file name, and that name is joined to the PrintTemp URL and
            // then Base64-encoded to give tofir.
            strPrintData = _printJson.ShowReport(dt);
            string strURLPath = GetUrlPath() + "PrintTemp/";
            string strDefaultFastReportPaper_Url = strURLPath + strPrintData;
            strPrintData = PrintFunction.EnBase64(strDefaultFastReportPaper_Url);
            // The values are copied into this object here, so the print-count update below cannot
            // change the response.
            var JsonData = new
            {
                tofir = strPrintData,
                bIsInstallPrintControl = bIsInstallPrintControl,
                strPrintControlCookie = strPrintControlCookie
            };

            //判断打印次数
            var updateParameters = new List<SqlParameter>();
            // Counts prints on ICSASN using the same keys matched as STNO: ADDITION1 starts from 0
            // when null and goes up by one, and ADDITION2 gets the current time as text in style
            // 21.
            string strSql1 = @"UPDATE dbo.ICSASN
                           SET ADDITION1=ISNULL(ADDITION1,0)+1,
                           ADDITION2=CONVERT(varchar(100), GETDATE(), 21)
                           WHERE STNO in (" + ToInParameters(keyValue.TrimEnd(','), "STNO", updateParameters) + ") and WorkPoint=@WorkPoint";
            updateParameters.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            // This update runs after the report is generated, so a failure here happens after the
            // print file already exists.
            SqlHelper.ExecuteNonQuery(strSql1, updateParameters.ToArray());


            // The response carries the encoded report URL together with the install flag and
            // cookie that the client needs for the IsCheckInstall handshake.
            return Content(AlviZo.Code.Json.ToJson(JsonData));
        }
        #endregion
    }
}
