/*
 * Serves the admin pages for delivery notes held in ICSASN, covering grid data, status and
 * return-remark updates, and printing. The grid actions call ASNManageApp and wrap its DataTable
 * in a total/page/records/rows JSON object. PrintItemLot first calls SetCookieAndURL, which reads
 * or issues the long-lived "InstallPrintControl" cookie and sets the two print-control fields. It
 * then loads the master and detail rows for the chosen notes, renders them into a file under
 * PrintTemp, returns that file's URL in base64 and raises a print counter on each note. The client
 * print control reports its cookie through IsCheckInstall, which stores an access time in
 * sys_SRM_CheckInstall. The page asks the same action whether that cookie was seen within the last
 * 30 seconds.
 */
namespace AlviZo.Web.Areas.SRM.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.IO;
    using System.Web;
    using System.Web.Mvc;
    using AlviZo.Application;
    using AlviZo.Code;
    using AlviZo.Data;
    using AlviZo.Data.Extensions;
    using NPOI.HSSF.UserModel;
    using NPOI.HPSF;
    using NPOI.POIFS.FileSystem;
    using NPOI.XSSF.UserModel;
    using NPOI.Util;
    using System.Web.UI.WebControls;
    using System.Transactions;
    using log4net;




    public class ASNManageAdminController : AlviZo.Web.ControllerBase
    {
        /// <summary>
        /// Every data action except the print-related ones goes through this ASNManageApp instance.
        /// </summary>
        private ASNManageApp App = new ASNManageApp();
        /// <summary>
        /// SetCookieAndURL sets this to false before each print, so the true default is never what
        /// PrintItemLot returns. It becomes true only when the browser's cookie already has a row
        /// in sys_SRM_CheckInstall.
        /// </summary>
        protected bool bIsInstallPrintControl = true;
        /// <summary>
        /// Set by PrintItemLot to the base64 form of the generated report's URL and returned to the
        /// client as printData.
        /// </summary>
        protected string strPrintData;
        protected string strPrintControlCookie = "";

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetGridJson(Pagination pagination, string queryJson)
        {
            // pagination is passed by ref, so the total, page and records values read below are
            // whatever GetGridJsonAdmin left in it.
            DataTable dtData = App.GetGridJsonAdmin(queryJson, ref pagination);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dtData
            };
            return Content(jsonData.ToJson());
        }


        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetSubGridJson(string STNO, Pagination pagination, string WorkPoint)
        {
            // Detail rows of the single delivery note STNO, limited to the given WorkPoint, with
            // the same paging contract as GetGridJson.
            DataTable dtData = App.GetSubGridJson(STNO, ref pagination,WorkPoint);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dtData
            };
            return Content(jsonData.ToJson());
        }

        //送货单选中的物料（新增页面下面物料列表）
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetSubGridJson_Add(string queryJson, Pagination pagination)
        {
            // The filter comes entirely from queryJson, and paging works as in the other grid
            // actions.
            DataTable dtData = App.GetSubGridJson_Add(queryJson, ref pagination); 
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dtData
            };
            return Content(jsonData.ToJson());
        }

        public ActionResult Index()
        {

            return View();
        }

        public ActionResult SendBack()
        {

            return View();
            
        }




        [HttpPost]
        [HandlerAjaxOnly(false)]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitForm(string POCode, string PORow, string keyValue)
        {
            // A positive count from CreateItemLotNo means success. Zero or a negative value
            // reports failure.
            int iResult = App.CreateItemLotNo(POCode, PORow, keyValue);
            if (iResult > 0)
            {
                return Success("发布成功！");
            }
            else
            {
                return Error("发布失败！");
            }
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetSubGridJsonByCreate(string POCode, string PORow)
        {
            // Not paged, so the JSON carries only rows.
            DataTable dt = App.GetSubGridJsonByCreate(POCode, PORow);
            var jsonData = new
            {
                rows = dt
            };
            return Content(jsonData.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetVendorLotNo(string VenCode, string WorkPoint)
        {
            // Only the first cell of the first row is returned, so the query is expected to yield
            // at least one row.
            DataTable dt = App.GetVendorLotNo(VenCode, WorkPoint);
            var jsonData = new
            {
                records = dt.Rows[0][0].ToString(),
            };
            return Content(jsonData.ToJson());
        }


        [HttpPost]
        [HandlerAjaxOnly(false)]
        [ValidateAntiForgeryToken]
        public ActionResult UpDateBySTNOAdmin(string keyValue, string Status, string WorkPoint)
        {
            // Applies Status to the notes named by keyValue within WorkPoint. A count of zero is
            // reported as failure.
            int iResult = App.UpDateBySTNOAdmin(keyValue, Status, WorkPoint);
            if (iResult > 0)
            {
                return Success("操作成功！");
            }
            else
            {
                return Error("操作失败！");
            }
        }
        /// <summary>
        /// 送货单整体确认
        /// </summary>
        /// <param name="STNO"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult CheckIsAll(string STNO, string WorkPoint)
        {
            // Whatever text CheckIsAll produces is passed to the client unchanged, under the name
            // result.
            string strResult = App.CheckIsAll(STNO, WorkPoint);
            var jsonData = new
            {
                result = strResult,
            };
            return Content(jsonData.ToJson());
        }


        /// <summary>
        /// 修改退回备注
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult UpdateBackRemark(string STNO, string ReturnRemark, string WorkPoint)
        {
            // A positive affected-row count is success. Zero means no note matched STNO and
            // WorkPoint.
            int iResult = App.UpdateBackRemark(STNO, ReturnRemark, WorkPoint);
            if (iResult > 0)
            {
                return Success("操作成功！");
            }
            else
            {
                return Error("操作失败！");
            }
        }

        // 取得应用程序URL路径
        private string GetUrlPath()
        {
            // Cuts the URL after its last '/', so a request ending in
            // ".../ASNManageAdmin/PrintItemLot" yields ".../ASNManageAdmin/". The print temp path
            // and the IsCheckInstall path are built on that base.
            string strURL = Request.Url.ToString();
            int intIndex = strURL.LastIndexOf("/");
            strURL = strURL.Substring(0, intIndex + 1);

            return strURL;
        }


       
        /// <summary>
        /// Identifies the browser to the print control. An existing cookie is checked against
        /// sys_SRM_CheckInstall and renewed for ten years. A missing one is replaced by a new GUID,
        /// which leaves the control reported as not installed. The cookie value and the
        /// IsCheckInstall URL are handed to pJson.
        /// </summary>
        private void SetCookieAndURL(PrintJson pJson)
        {
            //打印控件检查  2015-4-8
            bIsInstallPrintControl = false;
            strPrintControlCookie = "";
            HttpCookie CookieReturn = Request.Cookies["InstallPrintControl"];
            if (CookieReturn != null)
            {
                strPrintControlCookie = CookieReturn.Value.ToString();

                // Only the existence of a matching row counts here. The age of LastAccessTime is
                // checked only in IsCheckInstall.
                string strCheckCmd = @"Select * From sys_SRM_CheckInstall Where Cookie = @Cookie";
                SqlParameter[] parameter = new SqlParameter[] 
                {
                    new SqlParameter("Cookie", strPrintControlCookie)
                };
                using (SqlDataReader sr = DbHelper.ExecuteReader(DbHelper.ConnectionString, System.Data.CommandType.Text, strCheckCmd, parameter))
                {
                    if (sr.Read())
                    {
                        bIsInstallPrintControl = true;
                    }
                    sr.Close();
                }
                // Each print pushes the expiry ten years forward, so a browser keeps the same
                // identity as long as it keeps printing.
                CookieReturn.Expires = DateTime.Now.AddYears(10);
                Response.SetCookie(CookieReturn);
            }
            else
            {
                // The first visit gets a fresh GUID. The control has not reported it yet, so
                // bIsInstallPrintControl stays false for this request.
                strPrintControlCookie = System.Guid.NewGuid().ToString();
                CookieReturn = new HttpCookie("InstallPrintControl", strPrintControlCookie);
                CookieReturn.Expires = DateTime.Now.AddYears(10);
                Response.Cookies.Add(CookieReturn);
            }
            // pJson receives the cookie value and the URL of IsCheckInstall.
            string strCookiePath = GetUrlPath() + "IsCheckInstall";
            pJson.SetCookieAndURL(strPrintControlCookie, strCookiePath);
        }

        private SqlParameter[] GetPrintParameters(string[] stnoList, string WorkPoint)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            for (int i = 0; i < stnoList.Length; i++)
            {
                parameters.Add(new SqlParameter("@STNO" + i, stnoList[i].Trim().Trim('\'')));
            }
            parameters.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            return parameters.ToArray();
        }

        //开始打印
        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult PrintItemLot(string keyValue)
        {
            // Drops one wrapping character from each end of the posted list, for example
            // "[A01,A02,]" becomes "A01,A02,". Fewer than two characters would make the length
            // negative.
            keyValue=keyValue.Substring(1, keyValue.Length - 2);
            //选择报表文件
            string filename = Server.MapPath("/ReportFile/") + "ASN.fr3";
            //实例化PrintJson对象
            PrintJson pJson = new PrintJson(Server.MapPath("./PrintTemp"), filename);

            //PrintJson:授权设置，重要：必须设置，否则引用的第三方库无法使用
            pJson.CheckRegister("Example Company", "PRINT_LICENSE_KEY_PLACEHOLDER");

            //报表运行参数设置
            pJson.MasterOptions(1, "STNO",false);
            //把相关参数写入打印Cookie
            SetCookieAndURL(pJson);
            //取得登录的工作点
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            // The trailing comma is dropped before splitting, so "A01,A02," gives two numbers and
            // the placeholders "@STNO0,@STNO1". Only placeholders are concatenated into the SQL;
            // the values travel as parameters.
            string[] stnoList = keyValue.TrimEnd(',').Split(',');
            string strInClause = "";
            for (int i = 0; i < stnoList.Length; i++)
            {
                strInClause += (i > 0 ? "," : "") + "@STNO" + i;
            }
            //取得送货单主表数据
            string SQLMasterROW = "SELECT z.STNO,z.VENDORCODE,x.cVCName,CONVERT(varchar(100),z.CREATEDATE, 23) CREATEDATE,GETDATE() AS printdate FROM dbo.ICSASN z\r\n"
                                              + "left join ICSVendor x on z.VENDORCODE=x.cVenCode and z.WorkPoint=x.WorkPoint\r\n"
                                              + " WHERE z.STNO IN (" + strInClause + ") and z.WorkPoint=@WorkPoint";
            DataTable dtMasterROW = DbHelper.ExecuteTable(DbHelper.ConnectionString, System.Data.CommandType.Text, SQLMasterROW, true, GetPrintParameters(stnoList, WorkPoint));

            //取得送货单明细数据
            SQLMasterROW = "SELECT Row_Number() OVER (partition by a.STNO ORDER BY a.CREATETIME desc) AS rowno,\r\n" +
                           "c.STNO,c.ITEMCODE,c.PLANQTY,c.LotnoQTY,c.CartonNOQTY,b.INVNAME,b.INVSTD,b.INVPARSETYPE,b.INVTYPE,b.INVDESC,b.INVUOM,b.INVMACHINETYPE,d.StorageName\r\n" +
                           "FROM \r\n (select aa.stno,aa.itemcode,aa.WorkPoint,sum(aa.PLANQTY) PLANQTY,count(aa.lotno) LotnoQTY,count(bb.CartonNO) CartonNOQTY \r\n" +
                           "from ICSASNDETAIL aa\r\n" +
                           "left join ICSITEMLot2Carton bb on aa.LOTNO=bb.lotno\r\n" +
                           "group by aa.stno,aa.itemcode,aa.WorkPoint ) c\r\n" +
                           " left join ICSASN a on c.stno=a.stno and c.WorkPoint=a.WorkPoint\r\n" +
                           "LEFT JOIN dbo.ICSINVENTORY b ON c.ITEMCODE=b.INVCODE AND b.WorkPoint=c.WorkPoint\r\n" +
                           "left join dbo.icsstorage d on b.INVMACHINETYPE=d.StorageCode\r\n" +
                           " WHERE c.STNO IN (" + strInClause + ") and c.WorkPoint=@WorkPoint";
            DataTable dtSubGridROW = DbHelper.ExecuteTable(DbHelper.ConnectionString, System.Data.CommandType.Text, SQLMasterROW, true, GetPrintParameters(stnoList, WorkPoint));

            //注意一定要调用ShowReport方法
            string strFileName = pJson.ShowReport(dtMasterROW, dtSubGridROW);
            string strURLPath = GetUrlPath() + "PrintTemp/";
            string strURLFileName = strURLPath + strFileName;

            // The client receives the full report URL in base64, together with the install flag
            // and the cookie set by SetCookieAndURL.
            strPrintData = PrintFunction.EnBase64(strURLFileName);
            //返回的json对象
            var jsonData = new
            {
                printData = strPrintData,
                isInstallPrintControl = bIsInstallPrintControl,
                printControlCookie=strPrintControlCookie
            };
            //修改ICSASN的ADDITION1字段，说明它已经打印了
            string SQLUPDATE = "UPDATE dbo.ICSASN\r\n" +
                                      "SET ADDITION1=ISNULL(ADDITION1,0)+1,\r\n" +
                                       "ADDITION2=CONVERT(varchar(100), GETDATE(), 21)\r\n" +
                                       "WHERE STNO in (" + strInClause + ") and WorkPoint=@WorkPoint";
            SqlHelper.ExecuteNonQuery(SQLUPDATE, GetPrintParameters(stnoList, WorkPoint));
            return Content(jsonData.ToJson());
        }

        //写日志
        private void WriteLog(string strMessage)
        {
            // Appends one line to Cookie_Log.txt under the controller's mapped path. Every
            // exception is swallowed, so a logging failure never fails the request, and the
            // finally block closes the writer.
            string LogPath =  Server.MapPath("./Cookie_Log.txt");
            StreamWriter sw = null;
            try
            {
                if (!System.IO.File.Exists(LogPath))
                {
                    sw = System.IO.File.CreateText(LogPath);
                }
                else
                {
                    sw = System.IO.File.AppendText(LogPath);
                }
                sw.WriteLine(strMessage);
            }
            catch
            { 
            }
            finally
            {
                if (sw != null) sw.Close();
            }
        }


        //更新打印控件Cookie
        private void UpdateCheckInstall(string strCookie)
        {
            // Upserts the print control's heartbeat: GetLastAccessTime only decides whether a row
            // exists. Then either LastAccessTime is updated or a new row is inserted, in both
            // cases with the database server's current time.
            bool bIsExist = false;            

            GetLastAccessTime(strCookie, ref bIsExist);
            
            string strSql = "";

            SqlParameter[] parameter = new SqlParameter[] 
                {
                    new SqlParameter("Cookie", strCookie)
                };
            if (bIsExist)
            {
                strSql = @"Update sys_SRM_CheckInstall 
                           Set LastAccessTime = getDate() 
                           Where Cookie = @Cookie" ;
            }
            else
            {
                strSql = @"Insert into sys_SRM_CheckInstall(Cookie, LastAccessTime) 
                           Values( @Cookie, getDate() )";
            }

            DbHelper.ExecuteNonQuery(DbHelper.ConnectionString, System.Data.CommandType.Text, strSql, parameter);
        }
        /// <summary>
        /// DBNull and any value that cannot be converted both become DateTime.MinValue instead of
        /// throwing.
        /// </summary>
        public DateTime ToDateTime(object SrcValue)   //转日期
        {
            if (Convert.IsDBNull(SrcValue))
                return DateTime.MinValue;
            try
            {
                return System.Convert.ToDateTime(SrcValue);
            }
            catch
            {
                return DateTime.MinValue;
            }
        }
        /// <summary>
        /// Returns LastAccessTime of the first row matching the cookie and sets bIsExist only when
        /// such a row is read. Otherwise it returns DateTime.MinValue with bIsExist false.
        /// </summary>
        private DateTime GetLastAccessTime(string strCookie, ref bool bIsExist)
        {
            DateTime dtReturn = DateTime.MinValue;
            bIsExist = false;
            string strCheckCmd = @"Select * From sys_SRM_CheckInstall Where Cookie = @Cookie";
            SqlParameter[] parameter = new SqlParameter[] 
            {
                new SqlParameter("Cookie", strCookie)
            };
            using (SqlDataReader sr = DbHelper.ExecuteReader(DbHelper.ConnectionString, System.Data.CommandType.Text, strCheckCmd, parameter))
            {
                if (sr.Read())
                {
                    dtReturn = ToDateTime(sr["LastAccessTime"]);
                    bIsExist = true;
                }
                sr.Close();
            }

            return dtReturn;
        }
        //检测打印控件Cookie
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult IsCheckInstall(string checkInstall)
        {
            // Has two modes. With a "cookie" query value, the print control records that it is
            // alive. With checkInstall, the page polls and gets "PrintControlInstall" only if the
            // cookie's last access is at most 30 seconds old: last seen 10:00:00 and asked at
            // 10:00:25 answers installed, but asked at 10:00:31 answers "NOT". The answer is
            // written straight to Response and null is returned, so nothing else is rendered. The
            // log line is written in every case.
            string strLog = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss 访问，");
            if (Request.QueryString["cookie"] != null)
            {
                string strCookie = Request.QueryString["cookie"].ToString();
                UpdateCheckInstall(strCookie);
                strLog += "上传的cookie:" + strCookie;
            }
            else if (checkInstall != null)
            {
                string strCookie = checkInstall;
                string strIsInstall = "PrintControlInstall";
                bool bIsExist = false;
                DateTime dtLastTime = GetLastAccessTime(strCookie, ref bIsExist);
                if (bIsExist == false || dtLastTime.AddSeconds(30) < DateTime.Now)
                {
                    strIsInstall = "NOT";
                }
                Response.Clear();
                Response.Write(strIsInstall);
                strLog += "检测安装的值:" + strCookie;
            }
            WriteLog(strLog);
            return null;
        }

        //检测打印控件Cookie
        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult IsCheckInstall()
        {
            string strLog = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss 访问，");
            if (Request.QueryString["cookie"] != null)
            {
                string strCookie = Request.QueryString["cookie"].ToString();
                UpdateCheckInstall(strCookie);
                strLog += "上传的cookie:" + strCookie;
            }
            else if (Request.QueryString["checkInstall"] != null)
            {
                string strCookie = Request.QueryString["checkInstall"];
                string strIsInstall = "PrintControlInstall";
                bool bIsExist = false;
                DateTime dtLastTime = GetLastAccessTime(strCookie, ref bIsExist);
                if (bIsExist == false || dtLastTime.AddSeconds(30) < DateTime.Now)
                {
                    strIsInstall = "NOT";
                }
                Response.Clear();
                Response.Write(strIsInstall);
                strLog += "检测安装的值:" + strCookie;
            }
            WriteLog(strLog);
            return null;
        }
    }
}
