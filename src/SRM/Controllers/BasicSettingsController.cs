/*
 * Handles the SRM basic-settings web requests. View actions return their view with no model. Query
 * actions call the shared BasicSettingsApp and serialize the DataTable or paged object it returns
 * to JSON. Save actions treat a null or empty string from App as success and pass any other text
 * to Error. Paged queries pass a Pagination by ref so App can fill total, page and records before
 * they are copied out. Label printing keeps its own state: PrintStack uses SetCookieAndURL and
 * sys_SRM_CheckInstall to report whether the print control checked in, and IsCheckInstall records
 * and answers those check-ins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using AlviZo.Application;
using System.Data;
using System.Data.SqlClient;
using AlviZo.Code;
using AlviZo.Domain.Entity;
using AlviZo.Data.Extensions;
using System.Data.OleDb;
using System.IO;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;

namespace AlviZo.Web.Areas.SRM.Controllers
{
    /// <summary>
    /// Success, Error and IsScriptFile are called unqualified in a class that is not partial, so
    /// they are inherited members rather than methods of this class.
    /// </summary>
    public class BasicSettingsController : ControllerBase
    {
        /// <summary>
        /// Shared by most actions in this controller and created with each controller instance; the
        /// print-install helpers further down bypass it and query through DbHelper directly.
        /// </summary>
        BasicSettingsApp App = new BasicSettingsApp();
        /// <summary>
        /// Copied into PrintStack's reply. SetCookieAndURL resets it to false and sets it true only
        /// when the visitor's cookie already has a row in sys_SRM_CheckInstall, so the true
        /// initializer is always overwritten before PrintStack answers.
        /// </summary>
        protected bool bIsInstallPrintControl = true; //是否安装打印控件
        /// <summary>
        /// Holds the InstallPrintControl cookie value, either read from the request or a newly
        /// generated GUID; it is handed to the print component together with the check URL and
        /// echoed in PrintStack's JSON.
        /// </summary>
        protected string strPrintControlCookie = "";  //用于打印的cookie值
        /// <summary>
        /// Base64 form of the generated report's URL; PrintStack sets it just before copying it
        /// into the JSON response.
        /// </summary>
        protected string strPrintData;

        #region 数据仓库

        #region  仓库代码定义

        #region 视图功能

        /// <summary>
        /// Warehouse definition page; like the other view actions here it passes no model to the
        /// view.
        /// </summary>
        [HttpGet]
        public ActionResult Warehouse()
        {
            return View();
        }
        [HttpGet]
        public ActionResult WarehouseApplyNegAdd()
        {
            return View();
        }
        [HttpGet]
        public ActionResult WarehouseApplyNegUpdate()
        {
            return View();
        }
        #endregion

        #region 获取数据

        //获取仓库信息列表
        [HttpGet]
        public ActionResult GetICSWarehouseInfoId(string ID, Pagination pagination)
        {
            // The anonymous initializer is evaluated top to bottom, so App.GetICSWarehouseInfoId
            // has already updated pagination through ref before total, page and records are read.
            // Moving rows below those three would send back the values the client posted instead
            // of the counts App computed.
            var data = new
            {
                rows = App.GetICSWarehouseInfoId(ID, ref pagination),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(data.ToJson());
        }


        #endregion

        #region 提交数据

        //添加表
        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult InsertICSWareHouse(string keyValue)
        {
            // App signals success with a null or empty string and failure with the message text,
            // so any non-empty result is reported through Error unchanged.
            string IsSave = App.InsertICSWareHouse(keyValue);
            if (!string.IsNullOrEmpty(IsSave))
            {
                return Error(IsSave);
            }
            else
            {
                return Success("添加成功！");
            }
        }

        //编辑 修改
        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult UpdateICSWareHouse(string keyValue)
        {
            // Same message convention as the insert: App returns nothing on success, otherwise the
            // text that Error sends back.
            string IsSave = App.UpdateICSWareHouse(keyValue);
            if (!string.IsNullOrEmpty(IsSave))
            {
                return Error(IsSave);
            }
            else
            {
                return Success("修改成功！");
            }
        }
        //删除数据仓库
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteICSWareHouse(string keyValue)
        {
            // Delete checks the same convention from the other side: an empty result means the
            // rows are gone. The anti-forgery attribute above means the post must carry a matching
            // token or MVC rejects it before this runs.
            string t = App.DeleteICSWareHouse(keyValue);
            if (string.IsNullOrEmpty(t))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(t);
            }
        }
        #endregion
        #endregion

        #region 库位定义
        #region 视图功能
        /// <summary>
        /// Location definition list page.
        /// </summary>
        [HttpGet]
        public ActionResult ICSStackWMS()
        {
            return View();
        }
        [HttpGet]
        public ActionResult ICSStackWMSAdd()
        {
            return View();
        }
        #endregion

        #region 获取数据
        public ActionResult GetWarehouse()
        {
            // The whole table is serialized as a bare JSON array with no total, page or records
            // wrapper, unlike the paged grid queries.
            DataTable dt = App.GetWarehouse();
            return Content(dt.ToJson());
        }
        #endregion

        #region 提交数据
        //删除库位定义
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteStack(string keyValue)
        {
            // Deleting a location uses the same empty-means-success rule as the other deletes.
            string t = App.DeleteStack(keyValue);
            if (string.IsNullOrEmpty(t))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(t);
            }
        }
        //添加库位
        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult InsertStack(string keyValue)
        {
            // Any message App returns for the new location is passed straight to Error.
            string IsSave = App.InsertStack(keyValue);
            if (!string.IsNullOrEmpty(IsSave))
            {
                return Error(IsSave);
            }
            else
            {
                return Success("添加成功！");
            }
        }
        //编辑 修改
        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult UpdateStack(string keyValue)
        {
            // Update mirrors InsertStack; the client only learns whether App returned text.
            string IsSave = App.UpdateStack(keyValue);
            if (!string.IsNullOrEmpty(IsSave))
            {
                return Error(IsSave);
            }
            else
            {
                return Success("修改成功！");
            }
        }
        #endregion

        #region 打印库位
        /// <summary>
        /// Cuts the current request URL just after its last slash, so a URL ending in
        /// /BasicSettings/PrintStack becomes the same prefix ending in /BasicSettings/; callers
        /// append an action name or the PrintTemp folder to that prefix.
        /// </summary>
        private string GetUrlPath()
        {
            string strUrl = Request.Url.ToString();
            int index = strUrl.LastIndexOf("/");
            strUrl = strUrl.Substring(0, index + 1);
            return strUrl;
        }

        /// <summary>
        /// Decides whether this browser's print control is already known and tells pJson which
        /// cookie and check URL to use. PrintStack calls it after configuring pJson and before
        /// building the report, and it writes the shared bIsInstallPrintControl and
        /// strPrintControlCookie fields read later.
        /// </summary>
        private void SetCookieAndURL(PrintJson pJson)
        {
            // Start from not installed; only a matching database row below switches the flag back
            // on.
            bIsInstallPrintControl = false;
            strPrintControlCookie = "";
            // The InstallPrintControl cookie is the identity that links a browser to its rows in
            // sys_SRM_CheckInstall.
            HttpCookie pCookieInstall = Request.Cookies["InstallPrintControl"];
            string strCheckInstallUrl;
            if (pCookieInstall != null)
            {
                // A returning browser keeps its cookie value, so any heartbeat the control
                // recorded under it earlier is found by the lookup below.
                strPrintControlCookie = pCookieInstall.Value.ToString();
                // Any row for the cookie counts as installed here, regardless of its age; the
                // 30-second freshness rule is applied only in IsCheckInstall.
                string sql = "Select * From sys_SRM_CheckInstall Where Cookie = @Cookie";
                SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("Cookie", strPrintControlCookie) };
                using (SqlDataReader reader = DbHelper.ExecuteReader(DbHelper.ConnectionString, CommandType.Text, sql, parameters))
                {
                    if (reader.Read())
                    {
                        bIsInstallPrintControl = true;
                    }
                    reader.Close();
                }
                // Re-sending the existing cookie with a new ten-year expiry moves the expiry
                // forward on each print, so the browser keeps the same identity as long as it
                // keeps printing.
                pCookieInstall.Expires = DateTime.Now.AddYears(10);
                Response.SetCookie(pCookieInstall);
            }
            else
            {
                // First visit from this browser: a new GUID becomes its identity. No table row
                // exists yet, so the flag stays false until the control reports in through
                // IsCheckInstall.
                strPrintControlCookie = Guid.NewGuid().ToString();
                pCookieInstall = new HttpCookie("InstallPrintControl", strPrintControlCookie);
                pCookieInstall.Expires = DateTime.Now.AddYears(10);
                Response.Cookies.Add(pCookieInstall);
            }
            // The check URL points at IsCheckInstall under the same controller path, which is
            // where the print control's heartbeat and install queries arrive.
            strCheckInstallUrl = GetUrlPath() + "IsCheckInstall";
            pJson.SetCookieAndURL(strPrintControlCookie, strCheckInstallUrl);
        }

        //打印库位标签
        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult PrintStack(string keyValue)
        {
            // Drops the first and last character of keyValue, which wraps the id list: a posted
            // ['7','9'] becomes '7','9'. keyValue must therefore be at least two characters long
            // or Substring throws.
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            // The report layout is Stack.fr3 in the ReportFile folder at the site root.
            string strReportFile = Server.MapPath("/ReportFile/") + "Stack.fr3";
            // Generated print files go to PrintTemp relative to the current request path; the same
            // folder name is appended to GetUrlPath later so the URL matches the folder written
            // to.
            PrintJson pJson = new PrintJson(Server.MapPath("./PrintTemp"), strReportFile);
            pJson.CheckRegister("Example Company", "YOUR_PRINT_REGISTER_KEY");
            pJson.MasterOptions(1, "STNO", false);
            SetCookieAndURL(pJson);
            // Trailing commas are trimmed and empty items dropped, so '7','9', yields exactly two
            // ids.
            string[] ids = keyValue.TrimEnd(',').Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            List<SqlParameter> parameters = new List<SqlParameter>();
            List<string> parameterNames = new List<string>();
            // Each id gets its own parameter named @ID0, @ID1 and so on, with spaces and single or
            // double quotes stripped, so '7' is bound as 7. Only these parameter names are
            // concatenated into the SQL text; the id values travel as parameters.
            for (int i = 0; i < ids.Length; i++)
            {
                string parameterName = "@ID" + i;
                parameterNames.Add(parameterName);
                parameters.Add(new SqlParameter(parameterName, ids[i].Trim().Trim('\'', '"')));
            }
            // Joins each location to its warehouse so one row carries both codes and names plus
            // the maintainer and time. For two ids the tail reads IN (@ID0,@ID1). WITH (NOLOCK)
            // reads without shared locks, so uncommitted rows can be included.
            string sql = @"select a.LocationCode,
                              a.ID,
                              a.LocationName,
                              b.WarehouseCode,
                              b.WarehouseName,
                              a.Musername as 'MUSER',
                              a.MTIME
                              from ICSLocation a WITH (NOLOCK)
                              inner join ICSWarehouse b WITH (NOLOCK) on a.WHID=b.ID 
                              where  1=1
                             and a.ID IN (" + string.Join(",", parameterNames) + ")";
            // The parameter array matches the generated names one for one, in the same order.
            DataTable dt = DbHelper.ExecuteTable(DbHelper.ConnectionString, CommandType.Text, sql, true, parameters.ToArray());
            // ShowReport renders the table with the Stack layout and returns the generated file's
            // name, which is then joined onto the PrintTemp URL.
            string strPrintFileName = pJson.ShowReport(dt);
            string strPrintTempPath = GetUrlPath() + "PrintTemp/";
            string strPrintTempFile = strPrintTempPath + strPrintFileName;
            // The download URL is sent Base64-encoded through PrintFunction.EnBase64 rather than
            // as plain text.
            strPrintData = PrintFunction.EnBase64(strPrintTempFile);
            // The page receives the encoded URL, whether the control has already checked in for
            // this cookie, and the cookie value itself.
            var data = new
            {
                strPrintData = strPrintData,
                bIsInstallPrintControl = bIsInstallPrintControl,
                strPrintControlCookie = strPrintControlCookie
            };
            return Content(data.ToJson());
        }

        /// <summary>
        /// Appends one line to Cookie_Log.txt under the current request path, creating the file on
        /// first use. Exceptions while opening or writing are caught and ignored, so logging cannot
        /// change what IsCheckInstall returns.
        /// </summary>
        private void WriteLog(string strMessage)
        {
            string strLogFile = Server.MapPath("./Cookie_Log.txt");
            StreamWriter writer = null;
            try
            {
                if (!System.IO.File.Exists(strLogFile))
                {
                    writer = System.IO.File.CreateText(strLogFile);
                }
                else
                {
                    writer = System.IO.File.AppendText(strLogFile);
                }
                writer.WriteLine(strMessage);
            }
            catch
            {
            }
            finally
            {
                // Closing in finally releases the file handle even when WriteLine throws.
                if (writer != null) writer.Close();
            }
        }

        /// <summary>
        /// Records a heartbeat for a cookie. GetLastAccessTime is used only for its bIsExist
        /// output; then an UPDATE refreshes LastAccessTime for a known cookie, or an INSERT creates
        /// its row, both stamped by the database clock.
        /// </summary>
        private void UpdateCheckInstall(string strCookie)
        {
            bool bIsExist = false;
            GetLastAccessTime(strCookie, ref bIsExist);
            string sql = "";
            // One parameter serves whichever statement is chosen, since both refer only to
            // @Cookie.
            SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("Cookie", strCookie) };
            if (bIsExist)
            {
                // getDate() uses the SQL Server clock while IsCheckInstall compares against the
                // web server's DateTime.Now, so the 30-second window relies on the two clocks
                // agreeing.
                sql = @"Update sys_SRM_CheckInstall 
                           Set LastAccessTime = getDate() 
                           Where Cookie = @Cookie";
            }
            else
            {
                sql = @"Insert into sys_SRM_CheckInstall(Cookie, LastAccessTime) 
                           Values( @Cookie, getDate() )";
            }
            DbHelper.ExecuteNonQuery(DbHelper.ConnectionString, CommandType.Text, sql, parameters);
        }

        /// <summary>
        /// Converts a column value to DateTime without throwing: DBNull, and any value
        /// Convert.ToDateTime rejects, both become DateTime.MinValue. A MinValue reaching
        /// IsCheckInstall always fails the 30-second test, so an unreadable time counts as not
        /// installed.
        /// </summary>
        public DateTime ToDateTime(object SrcValue)
        {
            if (Convert.IsDBNull(SrcValue))
            {
                return DateTime.MinValue;
            }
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
        /// Looks up the cookie's row and returns its LastAccessTime; bIsExist separates a missing
        /// row from a row whose time is null or unreadable, since both of those return
        /// DateTime.MinValue.
        /// </summary>
        private DateTime GetLastAccessTime(string strCookie, ref bool bIsExist)
        {
            DateTime lastAccessTime = DateTime.MinValue;
            // Reset before the query so the out value is false whenever no row is read.
            bIsExist = false;
            string sql = "Select * From sys_SRM_CheckInstall Where Cookie = @Cookie";
            SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("Cookie", strCookie) };
            using (SqlDataReader reader = DbHelper.ExecuteReader(DbHelper.ConnectionString, CommandType.Text, sql, parameters))
            {
                // Only the first matching row is read if the cookie appears more than once.
                if (reader.Read())
                {
                    lastAccessTime = ToDateTime(reader["LastAccessTime"]);
                    bIsExist = true;
                }
                reader.Close();
            }
            return lastAccessTime;
        }

        /// <summary>
        /// Endpoint the print control calls back on. A cookie query value records a heartbeat;
        /// otherwise a checkInstall value asks whether that cookie checked in recently. When both
        /// are supplied only the heartbeat branch runs, and with neither the call is only logged.
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult IsCheckInstall(string checkInstall)
        {
            // The log line starts with the request's local time; whichever branch runs appends the
            // cookie it saw.
            string strLog = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss 访问，");
            if (Request.QueryString["cookie"] != null)
            {
                string strCookie = Request.QueryString["cookie"].ToString();
                // Heartbeat: creates or refreshes this cookie's row so later checks see a recent
                // LastAccessTime.
                UpdateCheckInstall(strCookie);
                strLog = strLog + "上传的cookie:" + strCookie;
            }
            else if (checkInstall != null)
            {
                string strCheckCookie = checkInstall;
                // Default answer, replaced with NOT when the cookie has no row or its last
                // heartbeat is more than 30 seconds old. Last access 10:00:00 checked at 10:00:31
                // gives 10:00:30 < now, so NOT; checked at 10:00:25 the answer stays
                // PrintControlInstall.
                string strResult = "PrintControlInstall";
                bool bIsExist = false;
                DateTime lastAccessTime = GetLastAccessTime(strCheckCookie, ref bIsExist);
                if (!bIsExist || lastAccessTime.AddSeconds(30) < DateTime.Now)
                {
                    strResult = "NOT";
                }
                // The answer is written straight into the response after clearing anything
                // buffered, and the method returns null, which MVC turns into an empty result, so
                // the body holds only this word.
                Response.Clear();
                Response.Write(strResult);
                strLog = strLog + "检测安装的值:" + strCheckCookie;
            }
            // Logging runs on each call, whichever branch was taken or none.
            WriteLog(strLog);
            return null;
        }

        /// <summary>
        /// Same heartbeat and check logic as the public overload, except that checkInstall is read
        /// from the query string rather than bound as a parameter.
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly(false)]
        private ActionResult IsCheckInstall()
        {
            string strLog = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss 访问，");
            if (Request.QueryString["cookie"] != null)
            {
                string strCookie = Request.QueryString["cookie"].ToString();
                UpdateCheckInstall(strCookie);
                strLog = strLog + "上传的cookie:" + strCookie;
            }
            else if (Request.QueryString["checkInstall"] != null)
            {
                string strCheckCookie = Request.QueryString["checkInstall"];
                string strResult = "PrintControlInstall";
                bool bIsExist = false;
                DateTime lastAccessTime = GetLastAccessTime(strCheckCookie, ref bIsExist);
                if (!bIsExist || lastAccessTime.AddSeconds(30) < DateTime.Now)
                {
                    strResult = "NOT";
                }
                Response.Clear();
                Response.Write(strResult);
                strLog = strLog + "检测安装的值:" + strCheckCookie;
            }
            WriteLog(strLog);
            return null;
        }
        #endregion
        #endregion

        #region  商品条码定义

        #region 视图功能
        /// <summary>
        /// Barcode definition list page.
        /// </summary>
        [HttpGet]
        public ActionResult ICSBadCode()
        {
            return View();
        }
        public ActionResult ICSBadCodeAdd()
        {
            return View();
        }
        #endregion

        #region 获取数据

        /// <summary>
        /// Like GetWarehouse, returns a bare JSON array with no paging wrapper.
        /// </summary>
        public ActionResult GetInvCode()
        {
            DataTable dt = App.GetInvCode();
            return Content(dt.ToJson());

        }
        #endregion

        #region 提交数据
        //删除商品条码定义
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteBadCode(string keyValue)
        {
            // Barcode delete uses the same empty-means-success rule.
            string t = App.DeleteBadCode(keyValue);
            if (string.IsNullOrEmpty(t))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(t);
            }
        }
        //添加商品条码定义
        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult InsertBadCode(string keyValue)
        {
            // The insert call sits before the try block; the catch around the result check below
            // only covers that check.
            string t = App.InsertBadCode(keyValue);
            try
            {
                if (!string.IsNullOrEmpty(t))
                {
                    return Error(t);
                }
                else
                {
                    return Success("添加成功！");
                }
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
        //编辑 修改
        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult UpdateBadCode(string keyValue)
        {
            // Any message App returns for the barcode update goes to Error unchanged.
            string t = App.UpdateBadCode(keyValue);
            if (!string.IsNullOrEmpty(t))
            {
                return Error(t);
            }
            else
            {
                return Success("修改成功！");
            }
        }
        #region 维护效期

        //更新维护效期
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult UpdateExpirationDate(string ID, string ExpirationDate, string Inv, string LotNo, string InvCode,string Quantity)
        {
            // Here App returns an affected-row count rather than a message, so a count of zero or
            // less becomes the fixed failure text and no detail from App reaches the client.
            int t = App.UpdateExpirationDate(ID, ExpirationDate, Inv, LotNo, InvCode,Quantity);
            if (t > 0)
            {
                return Success("维护成功！");
            }
            else
            {
                return Error("维护失败！");
            }
        }

        #endregion

        #region 批量修改效期
        //更新维护效期
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult UpdateBatchExpirationDate(string ExpirationDate, string BatchCode, string InvCode)
        {
            try
            {
                // Same row-count rule as UpdateExpirationDate, but inside the try, so an
                // exception's message is returned instead of escaping the action.
                int t = App.UpdateBatchExpirationDate(ExpirationDate, BatchCode, InvCode);
                if (t > 0)
                {
                    return Success("维护成功！");
                }
                else
                {
                    return Error("维护失败！");
                }
            }
            catch (Exception ex)
            {

                return Error(ex.Message);
            }
        }
        #endregion
        #endregion

        #endregion

        #region 类型维护
        #region 视图功能
        /// <summary>
        /// Type maintenance list page; this one carries no HttpGet attribute, so MVC routes any
        /// verb to it.
        /// </summary>
        public ActionResult ICSTypeMaintain()
        {
            return View();
        }
        [HttpGet]
        public ActionResult ICSTypeMaintainAdd()
        {
            return View();
        }
        #endregion

        #region 提交数据
        //添加类型
        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult InsertICSType(string keyValue)
        {
            // New type record; App's text, if any, is the error shown.
            string t = App.InsertICSType(keyValue);
            if (!string.IsNullOrEmpty(t))
            {
                return Error(t);
            }
            else
            {
                return Success("添加成功！");
            }
        }
        //编辑 修改
        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult UpdateICSType(string keyValue)
        {
            // Type update follows the same message convention.
            string t = App.UpdateICSType(keyValue);
            if (!string.IsNullOrEmpty(t))
            {
                return Error(t);
            }
            else
            {
                return Success("修改成功！");
            }
        }
        //删除类型维护
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteICSType(string keyValue)
        {
            // Deleting a type requires the anti-forgery token and reports App's text on failure.
            string t = App.DeleteICSType(keyValue);
            if (string.IsNullOrEmpty(t))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(t);
            }
        }
        #endregion
        #endregion

        #region 系统设置
        #region 视图功能
        /// <summary>
        /// System configuration list page.
        /// </summary>
        public ActionResult ICSConfiguration()
        {
            return View();
        }
        [HttpGet]
        public ActionResult ICSConfigurationAdd()
        {
            return View();
        }
        #endregion

        #region 提交数据
        //编辑 修改
        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult UpdateICSConfiguration(string keyValue)
        {
            // Configuration update; a non-empty result from App is the failure message.
            string t = App.UpdateICSConfiguration(keyValue);
            if (!string.IsNullOrEmpty(t))
            {
                return Error(t);
            }
            else
            {
                return Success("修改成功！");
            }
        }
        //添加系统设置
        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult InsertICSConfiguration(string keyValue)
        {
            // Configuration insert, same convention.
            string t = App.InsertICSConfiguration(keyValue);
            if (!string.IsNullOrEmpty(t))
            {
                return Error(t);
            }
            else
            {
                return Success("添加成功！");
            }
        }
        //删除系统设置
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteICSConfiguration(string keyValue)
        {
            // Configuration delete, same convention with the token check.
            string t = App.DeleteICSConfiguration(keyValue);
            if (string.IsNullOrEmpty(t))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(t);
            }
        }
        #endregion
        #endregion

        #region 显示维护
        #region 视图功能
        /// <summary>
        /// Extension and column display pages share this region; each returns its view with no
        /// model.
        /// </summary>
        public ActionResult ICSExtensionEnable()
        {
            return View();
        }
        public ActionResult ICSColumnEnable()
        {
            return View();
        }
        public ActionResult ICSExtensionEnableAdd()
        {
            return View();
        }
        public ActionResult ICSColumnEnableAdd()
        {
            return View();
        }
        #endregion

        #region 提交数据
        //编辑 修改
        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult UpdateICSExtensionEnable(string keyValue)
        {
            // Extension display update; App's text decides between Success and Error.
            string t = App.UpdateICSExtensionEnable(keyValue);
            if (!string.IsNullOrEmpty(t))
            {
                return Error(t);
            }
            else
            {
                return Success("修改成功！");
            }
        }
        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult UpdateICSColumnEnable(string keyValue)
        {
            // Column display update, handled the same way as the extension update above.
            string t = App.UpdateICSColumnEnable(keyValue);
            if (!string.IsNullOrEmpty(t))
            {
                return Error(t);
            }
            else
            {
                return Success("修改成功！");
            }
        }
        //添加显示维护
        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult InsertICSExtensionEnable(string keyValue)
        {
            // Adds an extension display record.
            string t = App.InsertICSExtensionEnable(keyValue);
            if (!string.IsNullOrEmpty(t))
            {
                return Error(t);
            }
            else
            {
                return Success("添加成功！");
            }
        }
        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult InsertICSColumnEnable(string keyValue)
        {
            // Adds a column display record.
            string t = App.InsertICSColumnEnable(keyValue);
            if (!string.IsNullOrEmpty(t))
            {
                return Error(t);
            }
            else
            {
                return Success("添加成功！");
            }
        }
        //删除显示维护
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteICSExtensionEnable(string keyValue)
        {
            // Removes an extension display record; an empty result means done.
            string t = App.DeleteICSExtensionEnable(keyValue);
            if (string.IsNullOrEmpty(t))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(t);
            }
        }
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteICSColumnEnable(string keyValue)
        {
            // Removes a column display record under the same rule.
            string t = App.DeleteICSColumnEnable(keyValue);
            if (string.IsNullOrEmpty(t))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(t);
            }
        }
        #endregion
        #endregion

        #region 报废原因

        #region 报废代码   
        #region 视图功能
        /// <summary>
        /// Scrap code group pages.
        /// </summary>
        [HttpGet]
        public ActionResult ICSBadReasonGroup()
        {
            return View();
        }
        [HttpGet]
        public ActionResult ICSBadReasonGroupAdd()
        {
            return View();
        }
        [HttpGet]
        public ActionResult ICSInventoryBadGroupAdd()
        {
            return View();
        }
        #endregion

        #region  获取数据
        /// <summary>
        /// Scrap code groups as a bare JSON array for selection lists.
        /// </summary>
        public ActionResult GetBCGroup()
        {
            DataTable dt = App.GetBCGroup();
            return Content(dt.ToJson());

        }

        //获得数据的信息
        [HttpGet]
        public ActionResult GetICSBadCodeGroup(Pagination pagination, string queryJson)
        {
            // Data is fetched before the anonymous object is built, so the ref updates to
            // pagination are already in place when total, page and records are copied.
            DataTable data = App.GetICSBadCodeGroup(ref pagination, queryJson);
            var tdata = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };


            return Content(tdata.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetICSBadCodeGroupdetil(string ID, Pagination pagination)
        {
            // Detail rows for one group, paged the same way as the list.
            DataTable dt = App.GetICSBadCodeGroupdetil(ID, ref pagination);

            var data = new
            {
                rows = dt,
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };

            return Content(data.ToJson());
        }
        [HttpGet]
        public ActionResult GetICSBadCodeGroupdetil2(string ID, Pagination pagination)
        {
            // Second detail query for the same ID; it differs from the one above only in which App
            // method is called.
            DataTable dt = App.GetICSBadCodeGroupdetil2(ID, ref pagination);

            var data = new
            {
                rows = dt,
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(data.ToJson());
        }
        #endregion

        #region 提交数据

        //删除报废代码
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteICSBadCodeGroup(string keyValue)
        {
            // Group delete; App's text becomes the error.
            string t = App.DeleteICSBadCodeGroup(keyValue);
            if (string.IsNullOrEmpty(t))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(t);
            }
        }

        //删除报废代码明细
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteBCItem(string ID)
        {
            try
            {
                // App.DeleteBCItem returns nothing, so success is reported unless it throws, in
                // which case the exception message goes back through Error.
                App.DeleteBCItem(ID);
                return Success("删除成功！");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
        #endregion



        #endregion

        #region 报废原因
        #region 视图功能
        /// <summary>
        /// Scrap reason group pages.
        /// </summary>
        [HttpGet]
        public ActionResult ICSInventoryBadGroup()
        {
            return View();
        }
        [HttpGet]
        public ActionResult ICSInventoryBadGroupUpdate()
        {
            return View();
        }
        #endregion

        #region 得到数据
        /// <summary>
        /// 获取报废原因组
        /// </summary>
        /// <returns></returns>
        public ActionResult BRGroupID()
        {
            // Reason groups as a bare JSON array.
            DataTable dt = App.BRGroupID();
            return Content(dt.ToJson());

        }
        /// <summary>
        /// 获取报废原因大类
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        public ActionResult GetICSBadReasonGroup(Pagination pagination, string queryJson)
        {
            // Paged reason group list, read after App has updated pagination.
            DataTable data = App.GetICSBadReasonGroup(ref pagination, queryJson);
            var tdata = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };


            return Content(tdata.ToJson());



        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetICSBadReason(string BRGroupID, Pagination pagination)
        {
            // Reasons filtered by BRGroupID and paged.
            DataTable dt = App.GetICSBadReason(BRGroupID, ref pagination);

            var data = new
            {
                rows = dt,
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(data.ToJson());
        }
        [HttpGet]
        public ActionResult GetICSBadReason2(string BID, Pagination pagination)
        {
            // Reasons looked up by BID instead of group, same paged shape.
            DataTable dt = App.GetICSBadReason2(BID, ref pagination);

            var data = new
            {
                rows = dt,
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(data.ToJson());
        }
        #endregion
        #region 提交数据
        //删除报废原因
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteICSBadReasonGroup(string keyValue)
        {
            // Reason group delete under the empty-means-success rule.
            string t = App.DeleteICSBadReasonGroup(keyValue);
            if (string.IsNullOrEmpty(t))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(t);
            }
        }
        /// <summary>
        /// 添加报废审核组（表头和表体）
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult InsertInventoryBadGroup(string keyValue)
        {

            // Header and body arrive together in keyValue; App parses and saves them, returning
            // text only on failure.
            string t = App.InsertInventoryBadGroup(keyValue);
            if (!string.IsNullOrEmpty(t))
            {
                return Error(t);
            }
            else
            {
                return Success("添加成功！");
            }

        }
        /// <summary>
        /// 修改报废审核组
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult UpdateInventoryBadGroup(string keyValue)
        {
            // Update of the same group follows the insert's convention.
            string t = App.UpdateInventoryBadGroup(keyValue);
            if (!string.IsNullOrEmpty(t))
            {
                return Error(t);
            }
            else
            {
                return Success("修改成功！");
            }
        }
        /// <summary>
        /// 删除报废审核
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly(false)]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteInventoryBadGroup(string keyValue)
        {
            // Deletion requires the anti-forgery token.
            string t = App.DeleteInventoryBadGroup(keyValue);
            if (string.IsNullOrEmpty(t))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(t);
            }

        }
        #endregion

        #endregion

        #endregion

        #region 库位绑定

        #region 视图功能
        /// <summary>
        /// Container binding and batch-enable pages.
        /// </summary>
        [HttpGet]
        public ActionResult ICSContainerBinding()
        {
            return View();
        }
        [HttpGet]
        public ActionResult ICSInventoryBatchEnable()
        {
            return View();
        }
        [HttpGet]
        public ActionResult ICSInventoryBatchEnableAdd()
        {
            return View();
        }
        [HttpGet]
        public ActionResult ICSInventoryBatchEnableUpadte()
        {
            return View();
        }
        #endregion

        #region 得到数据
        //获得数据的信息
        [HttpGet]
        public ActionResult GetICSInventoryInfo(string queryJson, Pagination pagination)
        {
            // Paged item list; queryJson is passed through unparsed for App to interpret.
            DataTable data = App.GetICSInventoryInfo(queryJson, ref pagination);
            var datasource = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };


            return Content(datasource.ToJson());
        }

        //获得仓库信息
        [HttpGet]
        public ActionResult GetICSWarehouseInfo(string queryJson, Pagination pagination)
        {
            // Paged warehouse list with the same wrapper.
            DataTable data = App.GetICSWarehouseInfo(queryJson, ref pagination);
            var datasource = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(datasource.ToJson());
        }
        #endregion

        #region 提交数据

        //设定信息
        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult InsertICSInventoryBatchEnable(string keyValue, string keyValue2)
        {
            // Two separate payloads are forwarded as they are; App decides how keyValue and
            // keyValue2 combine.
            string t = App.InsertICSInventoryBatchEnable(keyValue, keyValue2);
            if (!string.IsNullOrEmpty(t))
            {
                return Error(t);
            }
            else
            {
                return Success("添加成功！");
            }
        }

        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult UpdateICSInventoryBatchEnable(string keyValue)
        {
            // Batch-enable update; a non-empty result is the error.
            string t = App.UpdateICSInventoryBatchEnable(keyValue);
            if (!string.IsNullOrEmpty(t))
            {
                return Error(t);
            }
            else
            {
                return Success("修改成功！");
            }
        }
        //删除维护明细
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteICSInventoryBatchEnable(string keyValue)
        {
            // Batch-enable delete with token check.
            string t = App.DeleteICSInventoryBatchEnable(keyValue);
            if (string.IsNullOrEmpty(t))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(t);
            }
        }
        #endregion

        #endregion


        #region 库位绑定
        #region  视图功能
        /// <summary>
        /// Location binding pages.
        /// </summary>
        [HttpGet]
        public ActionResult ICSInventoryLocation()
        {
            return View();
        }
        [HttpGet]
        public ActionResult ICSInventoryLocationAdd()
        {
            return View();
        }
        [HttpGet]
        public ActionResult ICSInventoryLocationUpdate()
        {
            return View();
        }
        #endregion

        #region 得到数据
        [HttpGet]
        public ActionResult GetICSLocation(string queryJson, Pagination pagination)
        {
            // Paged location list, read after App fills pagination.
            DataTable data = App.GetICSLocation(queryJson, ref pagination);
            var datasource = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(datasource.ToJson());
        }
        #endregion
        #region 提交数据
        //设定信息
        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult InsertICSInventoryLocation(string keyValue, string keyValue2)
        {

            // Like the batch-enable insert, the two payloads go to App unchanged.
            string t = App.InsertICSInventoryLocation(keyValue, keyValue2);
            if (!string.IsNullOrEmpty(t))
            {
                return Error(t);
            }
            else
            {
                return Success("添加成功！");
            }

        }
        /// <summary>
        /// 修改库位
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult UpdateICSInventoryLocation(string keyValue)
        {
            // Location binding update; App's text, if any, is the error.
            string t = App.UpdateICSInventoryLocation(keyValue);
            if (!string.IsNullOrEmpty(t))
            {
                return Error(t);
            }
            else
            {
                return Success("修改成功！");
            }
        }

        //删除维护明细
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteICSInventoryLocation(string keyValue)
        {
            // Location binding delete.
            string t = App.DeleteICSInventoryLocation(keyValue);
            if (string.IsNullOrEmpty(t))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(t);
            }
        }
        #endregion
        #endregion

        #region 容器定义
        #region 视图功能
        /// <summary>
        /// 容器定义
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult ICSContainer()
        {
            // Container definition list page.
            return View();
        }
        [HttpGet]
        public ActionResult ICSContainerAdd()
        {
            return View();
        }
        #endregion

        #region 得到数据
        //获得型号
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetContainerID()
        {
            // Container models as a bare JSON array for drop-downs.
            DataTable dt = App.GetContainerID();
            return Content(dt.ToJson());

        }
        //获得类型
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetContainerType()
        {
            // Container types in the same bare array shape.
            DataTable dt = App.GetContainerType();
            return Content(dt.ToJson());

        }
        #endregion

        #region 提交数据
        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult InsertICSContainer(string keyValue)
        {
            // New container; App returns text only when the insert fails.
            string t = App.InsertICSContainer(keyValue);
            if (!string.IsNullOrEmpty(t))
            {
                return Error(t);
            }
            else
            {
                return Success("添加成功！");
            }
        }
        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult UpdateICSContainer(string keyValue)
        {
            // Container update with the same convention.
            string t = App.UpdateICSContainer(keyValue);
            if (!string.IsNullOrEmpty(t))
            {
                return Error(t);
            }
            else
            {
                return Success("修改成功！");
            }
        }
        #endregion
        #endregion

        #region 容器批次
        #region 视图功能
        [HttpGet]
        public ActionResult ICSContainerLot()
        {
            // Container lot pages.
            return View();
        }
        [HttpGet]
        public ActionResult ICSContainerLotAdd()
        {
            return View();
        }
        #endregion

        #region 提交数据
        //添加容器批次
        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult InsertICSContainerLot(string keyValue)
        {
            // New container lot.
            string t = App.InsertICSContainerLot(keyValue);
            if (!string.IsNullOrEmpty(t))
            {
                return Error(t);
            }
            else
            {
                return Success("添加成功！");
            }
        }
        //编辑 修改
        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult UpdateICSContainerLot(string keyValue)
        {
            // Container lot update.
            string t = App.UpdateICSContainerLot(keyValue);
            if (!string.IsNullOrEmpty(t))
            {
                return Error(t);
            }
            else
            {
                return Success("修改成功！");
            }
        }
        #endregion

        #endregion
        #region 库位绑定审核
        #region 视图功能
        [HttpGet]
        public ActionResult ICSContainerLotBinding()
        {
            // Binding review page.
            return View();
        }
        #endregion

        #region 得到数据
        public ActionResult GetSendContainer(Pagination pagination, string queryJson)
        {
            // As in the warehouse query, rows is listed first so App has updated pagination before
            // the counts are read.
            var data = new
            {
                rows = App.GetSendContainer(ref pagination, queryJson),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(data.ToJson());
        }
        //获取容器编号
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetContainerInfo(string Code)
        {
            // Wrapped in a rows property without paging fields, the same shape the other single
            // lookups here use.
            DataTable dt = App.GetContainerInfo(Code);
            return Content(new { rows = dt }.ToJson());
        }

        //获取容器批次编号
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetBindContainerID(string SireCode)
        {
            // Lot numbers bound under the given parent code, wrapped in rows.
            DataTable dt = App.GetBindContainerID(SireCode);
            return Content(new { rows = dt }.ToJson());
        }
        public ActionResult GetSendContainerLot(Pagination pagination, string queryJson)
        {
            // Rows again come first so pagination already holds App's totals when they are copied.
            var data = new
            {
                rows = App.GetSendContainerLot(ref pagination, queryJson),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(data.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetContainerLotInfo(string LotNo)
        {
            // Lot details for one lot number, wrapped in rows.
            DataTable dt = App.GetContainerLotInfo(LotNo);
            return Content(new { rows = dt }.ToJson());
        }
        #endregion
        #endregion


        #endregion

        #region 标签管理

        #region 视图功能
        [HttpGet]
        public ActionResult ICSLableManage()
        {
            // Label management and label template pages.
            return View();
        }
        public ActionResult ICSLableManageAdd()
        {
            return View();
        }
        [HttpGet]
        public ActionResult ICSLabelTemplate()
        {
            return View();
        }
        [HttpGet]
        public ActionResult ICSLabelTemplateAdd()
        {
            return View();
        }
        #endregion

        #region 得到数据
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetTXT(string ID)
        {
            // Data source text for one ID, wrapped in rows.
            DataTable dt = App.GetTXT(ID);
            var data = new
            {
                rows = dt,
            };
            return Content(data.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetLableType()
        {
            // Label types as a bare JSON array.
            DataTable dt = App.GetLableType();
            return Content(dt.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetSys_LablesID()
        {
            // Label ids as a bare JSON array.
            DataTable dt = App.GetSys_LablesID();
            return Content(dt.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetLabelTXT(string ID)
        {
            // Template text for one label, wrapped in rows.
            DataTable dt = App.GetLabelTXT(ID);
            var data = new
            {
                rows = dt,
            };
            return Content(data.ToJson());
        }
        #endregion

        #region 提交数据
        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult CreateLableDataSource(string Sys_LableDataSource)
        {
            // The posted Sys_LableDataSource string is handed to App as it is; App's text is the
            // failure message.
            string t = App.CreateLableDataSource(Sys_LableDataSource);
            if (!string.IsNullOrEmpty(t))
            {
                return Error(t);
            }
            else
            {
                return Success("添加成功！");
            }
        }
        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult updateLableDataSource(string Sys_LableDataSource)
        {
            // Update of a data source, same convention.
            string t = App.updateLableDataSource(Sys_LableDataSource);
            if (!string.IsNullOrEmpty(t))
            {
                return Error(t);
            }
            else
            {
                return Success("修改成功！");
            }
        }
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteLableDataSource(string keyValue)
        {
            // Data source delete with token check.
            string t = App.DeleteLableDataSource(keyValue);
            if (string.IsNullOrEmpty(t))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(t);
            }
        }
        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult CreateLables(string txtLableName, string sel_LableType, string sel_LableSourceID)
        {
            // Creates a label from its name, type and data source id.
            string t = App.CreateLables(txtLableName, sel_LableType, sel_LableSourceID);
            if (!string.IsNullOrEmpty(t))
            {
                return Error(t);
            }
            else
            {
                return Success("添加成功！");
            }
        }
        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult updateLables(string ID, string txtLableName, string sel_LableType, string sel_LableSourceID)
        {
            // Same fields as CreateLables plus the ID of the label being changed.
            string t = App.updateLables(ID, txtLableName, sel_LableType, sel_LableSourceID);
            if (!string.IsNullOrEmpty(t))
            {
                return Error(t);
            }
            else
            {
                return Success("修改成功！");
            }
        }
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteICSLabelTemplate(string keyValue)
        {
            // Template delete with token check.
            string t = App.DeleteICSLabelTemplate(keyValue);
            if (string.IsNullOrEmpty(t))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(t);
            }
        }

        //上传标签文件
        [HttpPost]
        public ActionResult UpLoadLabelFile()
        {
            // Only the first posted file is used. The ID and LableName form fields must be
            // present, since ToString on a missing value throws.
            HttpFileCollection files = System.Web.HttpContext.Current.Request.Files;
            string ID = Request.Form["ID"].ToString();
            string LableName = Request.Form["LableName"].ToString();
            // The label name goes between base name and extension, so tag.frx uploaded for label
            // A1 is stored as tag_A1.frx; this final name is what IsScriptFile checks and what App
            // records.
            string FileName = Path.GetFileNameWithoutExtension(files[0].FileName) + "_" + LableName + Path.GetExtension(files[0].FileName);
            if (IsScriptFile(FileName))
            {
                return Error("不允许上传该类型的文件！");
            }
            // GetPathInFolder returns null when the combined name would not sit directly inside
            // LablesFile, for example a label name containing ..\ or a subfolder.
            string physicalPath = GetPathInFolder(System.Web.HttpContext.Current.Server.MapPath("~/File/LablesFile/"), FileName);
            if (physicalPath == null)
            {
                return Error("上传失败");
            }
            // The whole upload is buffered in memory at its declared length before being written.
            int 文件长度 = files[0].ContentLength;
            byte[] fileBytes = new byte[文件长度];
            files[0].InputStream.Read(fileBytes, 0, 文件长度);
            // FileMode.Create overwrites an existing file of the same name, so uploading again for
            // the same label and file name replaces the stored file.
            FileStream fileStream = new FileStream(physicalPath, FileMode.Create);
            fileStream.Write(fileBytes, 0, fileBytes.Length);
            fileStream.Flush();
            fileStream.Close();
            fileStream.Dispose();
            // The database row is updated only after the file is on disk; a count of zero reports
            // failure while the written file stays in place.
            int count = App.UpLoadLabelFile(ID, FileName);
            if (count > 0)
            {
                return Success("上传成功！");
            }
            else
            {
                return Error("上传失败");
            }
        }

        //上传文件
        [HttpPost]
        public ActionResult UpLoadFileTxT()
        {
            // Same flow as the label upload, but the file keeps its own name, goes to UPLoadFile
            // and is recorded against the posted LotNo.
            HttpFileCollection files = System.Web.HttpContext.Current.Request.Files;
            string LotNo = Request.Form["LotNo"].ToString();
            // Joining base name and extension gives back the original name without any directory
            // part the browser may have sent.
            string FileName = Path.GetFileNameWithoutExtension(files[0].FileName) + Path.GetExtension(files[0].FileName);
            if (IsScriptFile(FileName))
            {
                return Error("不允许上传该类型的文件！");
            }
            string physicalPath = GetPathInFolder(System.Web.HttpContext.Current.Server.MapPath("~/File/UPLoadFile/"), FileName);
            if (physicalPath == null)
            {
                return Error("上传失败");
            }
            int 文件长度 = files[0].ContentLength;
            byte[] fileBytes = new byte[文件长度];
            files[0].InputStream.Read(fileBytes, 0, 文件长度);
            FileStream fileStream = new FileStream(physicalPath, FileMode.Create);
            fileStream.Write(fileBytes, 0, fileBytes.Length);
            fileStream.Flush();
            fileStream.Close();
            fileStream.Dispose();
            // A positive count from App is the only success signal.
            int count = App.UpLoadFiles(LotNo, FileName);
            if (count > 0)
            {
                return Success("上传成功！");
            }
            else
            {
                return Error("上传失败");
            }
        }

        /// <summary>
        /// Resolves fileName inside folderPath and accepts it only if the result sits directly in
        /// that folder. GetFullPath collapses . and .. segments, so a.txt passes while ..\a.txt or
        /// sub\a.txt ends up under a different parent and returns null. The comparison ignores
        /// case, as Windows paths do.
        /// </summary>
        private static string GetPathInFolder(string folderPath, string fileName)
        {
            // Trailing separators are trimmed so the base matches GetDirectoryName's result, which
            // has none for a non-root folder.
            string baseDir = Path.GetFullPath(folderPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, fileName));
            if (!string.Equals(Path.GetDirectoryName(fullPath), baseDir, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return fullPath;
        }
        #endregion

        #endregion

        #region 尺寸

        #region 视图功能
        /// <summary>
        /// Item, vendor and department maintenance pages.
        /// </summary>
        [HttpGet]
        public ActionResult ICSINVENTORY()
        {
            return View();
        }
        [HttpGet]
        public ActionResult ICSINVEBTORYAdd()
        {
            return View();
        }
        [HttpGet]
        public ActionResult ICSECG()
        {
            return View();
        }
        [HttpGet]
        public ActionResult ICSSDN()
        {
            return View();
        }
        [HttpGet]
        public ActionResult ICSVenderAdd()
        {
            return View();
        }
        [HttpGet]
        public ActionResult ICSDepartmentAdd()
        {
            return View();
        }
        #endregion

        #region 得到数据

        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult GetVenderInputValue(string ID)
        {
            // Posted rather than fetched by GET but still a read: the vendor row for ID comes back
            // wrapped in rows.
            DataTable dt = App.GetVenderInputValue(ID);
            var data = new
            {
                rows = dt,
            };
            return Content(data.ToJson());
        }
        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult GetWareHouseInputValue(string ID)
        {
            // Warehouse row for ID, wrapped in rows.
            DataTable dt = App.GetWareHouseInputValue(ID);
            var data = new
            {
                rows = dt,
            };
            return Content(data.ToJson());
        }
        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult GetInputValue(string ID)
        {
            // Item row for ID, wrapped in rows.
            DataTable dt = App.GetInputValue(ID);
            var data = new
            {
                rows = dt,
            };
            return Content(data.ToJson());
        }
        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult GetDepInputValue(string ID)
        {
            // Department row for ID, wrapped in rows.
            DataTable dt = App.GetDepInputValue(ID);
            var data = new
            {
                rows = dt,
            };
            return Content(data.ToJson());
        }
        #endregion

        #region 提交数据
        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult InsertICSInventory(string keyValue)
        {
            // New item; App's text, if any, is the error.
            string t = App.InsertICSInventory(keyValue);
            if (!string.IsNullOrEmpty(t))
            {
                return Error(t);
            }
            else
            {
                return Success("添加成功！");
            }
        }
        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult UpdateICSInventory(string keyValue)
        {
            // Item update under the same convention.
            string t = App.UpdateICSInventory(keyValue);
            if (!string.IsNullOrEmpty(t))
            {
                return Error(t);
            }
            else
            {
                return Success("修改成功！");
            }
        }
        //删除商品
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteICSInventory(string keyValue)
        {
            // Item delete with token check.
            string t = App.DeleteICSInventory(keyValue);
            if (string.IsNullOrEmpty(t))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(t);
            }
        }
        #region 写入供应商表
        //删除维护明细
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteICSVender(string keyValue)
        {
            // Vendor delete; empty result means removed.
            string t = App.DeleteICSVender(keyValue);
            if (string.IsNullOrEmpty(t))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(t);
            }
        }
        /// <summary>
        /// 添加供应商
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult InsertICSVender(string keyValue)
        {
            // Vendor insert; a non-empty result is passed to Error.
            string t = App.InsertICSVender(keyValue);
            if (!string.IsNullOrEmpty(t))
            {
                return Error(t);
            }
            else
            {
                return Success("添加成功！");
            }
        }
        /// <summary>
        /// 修改供应商
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult UpdateICSVender(string keyValue)
        {
            // Vendor update.
            string t = App.UpdateICSVender(keyValue);
            if (!string.IsNullOrEmpty(t))
            {
                return Error(t);
            }
            else
            {
                return Success("修改成功！");
            }
        }

        #endregion

        #region 写入部门表
        /// <summary>
        /// 添加部门
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult InsertICSDeptment(string keyValue)
        {
            // Department insert.
            string t = App.InsertICSDeptment(keyValue);
            if (!string.IsNullOrEmpty(t))
            {
                return Error(t);
            }
            else
            {
                return Success("添加成功！");
            }
        }
        /// <summary>
        /// 修改部门
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult UpdateICSDeptment(string keyValue)
        {
            // Department update.
            string t = App.UpdateICSDeptment(keyValue);
            if (!string.IsNullOrEmpty(t))
            {
                return Error(t);
            }
            else
            {
                return Success("修改成功！");
            }
        }
        //删除维护明细
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteICSDeptment(string keyValue)
        {
            // Department delete with token check.
            string t = App.DeleteICSDeptment(keyValue);
            if (string.IsNullOrEmpty(t))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(t);
            }
        }
        #endregion

        #region 写入PDA版本管理
        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult UpdatePDAVersion(string keyValue)
        {
            // PDA version update; App's text decides the outcome.
            string t = App.UpdatePDAVersion(keyValue);
            if (!string.IsNullOrEmpty(t))
            {
                return Error(t);
            }
            else
            {
                return Success("修改成功！");
            }
        }
        #endregion

        #endregion

        #endregion

        #region 商品检验设定维护


        #region 视图功能

        [HttpGet]
        public ActionResult ICSInventoryInspectionGroup()
        {
            // Item inspection group pages.
            return View();
        }
        [HttpGet]
        public ActionResult ICSInventoryInspectionGroupAdd()
        {
            return View();
        }
        #endregion

        #region 得到数据
        public ActionResult GetICSInventoryInspectionGroup(Pagination pagination, string queryJson)
        {
            // Paged inspection groups, read after App has updated pagination.
            DataTable data = App.GetICSInventoryInspectionGroup(ref pagination, queryJson);
            var tdata = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };


            return Content(tdata.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult ICSInventoryInspectionList(string ID, Pagination pagination)
        {
            // Inspection items under group ID, paged.
            DataTable data = App.ICSInventoryInspectionList(ID, ref pagination);
            var tdata = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };


            return Content(tdata.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetICSInventoryInspectionList(string BRGCode, Pagination pagination)
        {
            // Inspection items selected by BRGCode, paged.
            DataTable data = App.GetICSInventoryInspectionList(BRGCode, ref pagination);
            var tdata = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(tdata.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetInspectionListInfo(string ID)
        {
            // One inspection item wrapped in rows.
            DataTable dt = App.GetInspectionListInfo(ID);
            var data = new
            {
                rows = dt,
            };
            return Content(data.ToJson());
        }

        [HttpGet]
        public ActionResult GetICSInventoryInspectionList2(string BID)
        {
            // Returns the table unwrapped as a plain JSON array.
            DataTable dt = App.GetICSInventoryInspectionList2(BID);

            return Content(dt.ToJson());
        }
        #endregion

        #region 提交数据

        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteICSInventoryInspectionGroup(string keyValue)
        {
            // Group delete with token check.
            string t = App.DeleteICSInventoryInspectionGroup(keyValue);
            if (string.IsNullOrEmpty(t))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(t);
            }
        }

        //删除商品检验设定明细
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteItem(string ID)
        {
            try
            {
                // App.DeleteItem returns nothing, so only an exception turns this into an error
                // reply carrying its message.
                App.DeleteItem(ID);
                return Success("删除成功！");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteINvItem(string ID)
        {
            try
            {
                // Calls the same App.DeleteItem as DeleteItem, so both endpoints delete in the
                // same way and differ only in their route name.
                App.DeleteItem(ID);
                return Success("删除成功！");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
        #endregion
        #region  关联商品
        /// <summary>
        /// 关联商品
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult ICSSearchInventory()
        {
            // Item search page used when linking items.
            return View();
        }
        /// <summary>
        /// 得到商品
        /// </summary>
        /// <param name="invcode"></param>
        /// <param name="pagination"></param>
        /// <returns></returns>
        [HttpGet]
        public ActionResult GetINv(string invcode, Pagination pagination)
        {
            // App's method is Getinv; invcode and pagination are passed through and the result is
            // paged like the other grids.
            DataTable data = App.Getinv(invcode, ref pagination);

            var datasource = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };

            return Content(datasource.ToJson());
        }
        /// <summary>
        /// 得到组代码
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetGroupCode()
        {
            // Group codes as a bare JSON array.
            DataTable dt = App.GetGroupCode();
            return Content(dt.ToJson());
        }
        #endregion 
        #endregion


        #region 检验设定维护

        #region 视图功能
        /// <summary>
        /// 检验设定维护
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult ICSInspectionGroup()
        {
            // Inspection group and list pages.
            return View();
        }

        /// <summary>
        /// 商品检验设定维护
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult ICSInspectionListAdd()
        {
            return View();
        }

        #endregion

        #region 得到数据
        [HttpGet]
        public ActionResult GetICSInspectionGroup(Pagination pagination, string queryJson)
        {
            // Paged inspection groups built the same way as the item inspection groups.
            DataTable data = App.GetICSInspectionGroup(ref pagination, queryJson);
            var tdata = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };


            return Content(tdata.ToJson());
        }


        /// <summary>
        /// 获得信息
        /// </summary>
        /// <param name="GroupCode"></param>
        /// <param name="pagination"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult ICSInspectionList(string GroupCode, Pagination pagination)
        {
            // Inspection list for one group code, paged.
            DataTable dt = App.ICSInspectionList(GroupCode, ref pagination);

            var data = new
            {
                rows = dt,
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };

            return Content(data.ToJson());
        }
        #endregion

        #region 提交数据

        //删除检验设定中的信息
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteList(string ID)
        {
            try
            {
                // App.DeleteList returns nothing; an exception's message is the only failure
                // reply.
                App.DeleteList(ID);
                return Success("删除成功！");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
        /// <summary>
        /// /主表的信息
        /// </summary>
        /// <param name="GroupCode"></param>
        /// <returns></returns>
        [HttpGet]
        public ActionResult ICSInspectionList2(string GroupCode)
        {
            // Header rows for the group, as a bare JSON array.
            DataTable dt = App.ICSInspectionList2(GroupCode);

            return Content(dt.ToJson());
        }

        //删除检验设定表
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteICSInspectionGroup(string keyValue)
        {
            // Inspection group delete with token check.
            string t = App.DeleteICSInspectionGroup(keyValue);
            if (string.IsNullOrEmpty(t))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(t);
            }
        }


        #endregion  
        #region 批量导入
        /// <summary>
        /// 批量导入
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string UploadFileInvBadGroup()
        {
            // Returns a plain string rather than an ActionResult, so MVC writes the text itself as
            // the response body instead of a JSON success object.
            try
            {
                HttpFileCollection files = System.Web.HttpContext.Current.Request.Files;
                // Only the first file is processed; a request with no files falls through to the
                // final message.
                if (files != null && files.Count > 0)
                {
                    // Lowered first, so the check ignores case: Data.XLSX passes, data.csv is
                    // rejected with the message below.
                    string fileExtension = Path.GetExtension(files[0].FileName).ToString().ToLower();
                    if (fileExtension != ".xls" && fileExtension != ".xlsx")
                    {
                        return "只可以选择Excel(.xls .xlsx)文件";
                    }
                    //名称说明：在后面加上一个年月日时分秒防止取到重复的文件名
                    string strNewFileName = DateTime.Now.ToString("yyyyMMddhhmmss") + Guid.NewGuid().ToString() + fileExtension;
                    // The stored name is timestamp digits, a new GUID and the original extension,
                    // so two uploads in the same second still get different names.
                    string physicalPath = System.Web.HttpContext.Current.Server.MapPath("~/File/UPLoadFile/" + strNewFileName);

                    //计算文件长度
                    int 文件长度 = files[0].ContentLength;
                    //检查文件是否存在 存在则不上传
                    if (Directory.Exists(physicalPath)) return "文件已存在";

                    // The spreadsheet is read fully into memory at its declared length before
                    // being written to disk.
                    byte[] fileBytes = new byte[文件长度];
                    files[0].InputStream.Read(fileBytes, 0, 文件长度);
                    //写入新文件
                    FileStream fileStream = new FileStream(physicalPath, FileMode.OpenOrCreate);
                    fileStream.Write(fileBytes, 0, fileBytes.Length);
                    fileStream.Flush();
                    fileStream.Close();
                    fileStream.Dispose();

                    // App gets the full physical path and returns the import outcome as text,
                    // which becomes the response.
                    string result = App.UploadFileInvBadGroup(physicalPath);

                    //删除文件，释放控件
                    if (System.IO.File.Exists(physicalPath))
                    {
                        // The temporary copy is removed once App returns, so imported spreadsheets
                        // do not accumulate in UPLoadFile.
                        System.IO.File.Delete(physicalPath);
                    }
                    return result;
                }
                // Reached only when the request carried no file.
                return "获取文件失败";
            }
            catch (Exception ex)
            {

                // Any exception returns the full ex.ToString() text as the response body.
                return ex.ToString();
            }
        }
        #endregion

        #endregion

        #region 启用模式

        #region  扩展定义
        /// <summary>
        /// 获得需要启用的信息
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult SelectICSColumnEnableForTypeEnable()
        {
            // Columns to enable, as a bare JSON array.
            System.Data.DataTable dt = App.SelectICSColumnEnableForTypeEnable();
            return Content(dt.ToJson());
        }
        #endregion
        #endregion

        #region 多据库

        #region 视图功能  
        /// <summary>
        /// 工厂管理
        /// </summary>
        /// <returns></returns>
        public ActionResult Sys_WorkPoint()
        {
            // Work point management, clone and cleanup pages.
            return View();
        }
        /// <summary>
        /// 工厂管理
        /// </summary>
        /// <returns></returns>
        public ActionResult Sys_WorkPointAdd()
        {
            return View();
        }

        /// <summary>
        /// 工厂复制
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult Sys_WorkPointClone()
        {
            return View();
        }

        /// <summary>
        /// 清理表数据
        /// </summary>
        /// <returns></returns>
        public ActionResult CleanUpTableData()
        {
            return View();
        }
        #endregion

        #region 得到数据

        /// <summary>
        /// 得到栏位信息
        /// </summary>
        /// <returns></returns>

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetLoadShowForColumn()
        {
            // Column display settings wrapped in rows.
            DataTable dt = App.GetLoadShowForColumn();
            return Content(new { rows = dt }.ToJson());
        }

        [HttpGet]
        public ActionResult SelectICSColumnEnableForEnablePulic(string TabName)
        {
            // Whatever App returns for TabName is serialized directly, without a rows wrapper.
            return Content(App.SelectICSColumnEnableForEnablePulic(TabName).ToJson());
        }
        /// <summary>
        /// 得到复制工厂的名称
        /// </summary>
        /// <param name="WorkPointCode"></param>
        /// <returns></returns>
        public ActionResult GetWorkPointNotInID(string WorkPointCode)
        {
            // Work points other than the given code, as a bare JSON array.
            DataTable dt = App.GetWorkPointNotInID(WorkPointCode);
            return Content(dt.ToJson());
        }
        #endregion

        #region 提交数据

        #region 复制工厂
        /// <summary>
        /// 克隆工厂
        /// </summary>
        /// <param name="WorkPoint"></param>
        /// <param name="WorkPointCode"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult CloneWorkPointByCode(string WorkPoint, string WorkPointCode)
        {
            // WorkPoint and WorkPointCode go to App unchanged; the success text is the generic
            // modification message.
            string t = App.CloneWorkPointByCode(WorkPoint, WorkPointCode);
            if (!string.IsNullOrEmpty(t))
            {
                return Error(t);
            }
            else
            {
                return Success("修改成功！");
            }
        }
        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult DeleteTableByCode(string TableCode)
        {
            // Tests for an error first, the reverse of the other deletes, but the meaning is the
            // same: empty means the table data was removed.
            string t = App.DeleteTableByCode(TableCode);
            if (!string.IsNullOrEmpty(t))
            {
                return Error(t);
            }
            else
            {
                return Success("删除成功！");
            }
        }

        #endregion


        #region 工厂管理
        //删除工厂
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteWorkPoint(string keyValue)
        {
            // Work point delete with token check.
            string t = App.DeleteWorkPoint(keyValue);
            if (string.IsNullOrEmpty(t))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(t);
            }
        }
        #endregion


        #endregion

        #endregion


        #region 商品批次效期维护
        /// <summary>
        /// 商品批次效期维护
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult MaintainBarcodeTime()
        {
            // Item lot expiry and batch maintenance pages.
            return View();
        }
        /// <summary>
        /// 商品批次效期维护
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult MaintainBarcodeTimeUpdate()
        {
            return View();
        }
        #region 商品批次管理
        /// <summary>
        /// 商品批次管理
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult MaintainBatchTime()
        {
            return View();
        }
        /// <summary>
        /// 商品批次管理
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult MaintainBatchTimeUpdate()
        {
            return View();
        }
        /// <summary>
        /// 商品批次查询
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetICSInventoryLotInfo(string ID)
        {
            // Lot details for ID wrapped in rows.
            DataTable dt = App.GetICSInventoryLotInfo(ID);
            var data = new
            {
                rows = dt,
            };
            return Content(data.ToJson());
        }
        /// <summary>
        /// 批量效期维护
        /// </summary>
        /// <param name="BatchCode"></param>
        /// <param name="INVCode"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetICSBatchInfo(string BatchCode,string INVCode)
        {
            // Batch details for a batch and item code pair wrapped in rows.
            DataTable dt = App.GetICSBatchInfo(BatchCode,INVCode);
            var data = new
            {
                rows = dt,
            };
            return Content(data.ToJson());
        }

        #endregion

        #endregion

        #region 语言版本管理
        /// <summary>
        /// 语言版本管理
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult ICSlanguage()
        {
            // Language version pages.
            return View();
        }
        /// <summary>
        /// 语言版本管理
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult ICSlanguageAdd()
        {
            return View();
        }
        #region 提交数据
        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult UpdateSys_Language(string keyValue)
        {
            // Language update; App's text is the failure message.
            string t = App.UpdateSys_Language(keyValue);
            if (!string.IsNullOrEmpty(t))
            {
                return Error(t);
            }
            else
            {
                return Success("修改成功！");
            }
        }

        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult InsertSys_Language(string keyValue)
        {
            // Language insert.
            string t = App.InsertSys_Language(keyValue);
            if (!string.IsNullOrEmpty(t))
            {
                return Error(t);
            }
            else
            {
                return Success("添加成功！");
            }
        }
        /// <summary>
        /// 获取
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetSys_Language(string ID)
        {
            // One language record wrapped in rows.
            DataTable dt = App.GetSys_Language(ID);
            var data = new
            {
                rows = dt,
            };
            return Content(data.ToJson());
        }
        //删除语言
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteSys_Language(string keyValue)
        {
            // Language delete with token check.
            string t = App.DeleteSys_Language(keyValue);
            if (string.IsNullOrEmpty(t))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(t);
            }
        }


        #endregion

        #endregion

        #region 商品检验规则
        #region 视图功能
        [HttpGet]
        public ActionResult ICSInventoryInspectionRulesGroup()
        {
            // Inspection rule pages.
            return View();
        }
        [HttpGet]
        public ActionResult ICSInventoryInspectionRulesGroupAdd()
        {
            return View();
        }
        [HttpGet]
        public ActionResult ICSInspectionRulesGroup()
        {
            return View();
        }
        [HttpGet]
        public ActionResult ICSInspectionRulesListAdd()
        {
            return View();
        }
        #endregion

        #region 获取数据
        /// <summary>
        /// 商品检验规则数据
        /// </summary>
        /// <param name="GroupCode"></param>
        /// <param name="pagination"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetICSInspectionRulesList(string GroupCode, Pagination pagination)
        {
            // Rule list for a group code, read after App has updated pagination.
            DataTable data = App.GetICSInspectionRulesList(GroupCode, ref pagination);

            var tdata = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };


            return Content(tdata.ToJson());
        }

        /// <summary>
        /// 商品检验规则表体数据
        /// </summary>
        /// <param name="RulesCode"></param>
        /// <returns></returns>
        [HttpGet]
        public ActionResult GetICSInspectionRulesList2(string RulesCode)
        {
            // Rule body rows for RulesCode as a bare JSON array.
            DataTable dt = App.GetICSInspectionRulesList2(RulesCode);

            return Content(dt.ToJson());
        }

        /// <summary>
        /// 商品检验规则数据
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        [HttpGet]
        public ActionResult GetICSInspectionRulesGroup(Pagination pagination, string queryJson)
        {
            // Paged rule groups.
            DataTable data = App.GetICSInspectionRulesGroup(ref pagination, queryJson);
            var tdata = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };


            return Content(tdata.ToJson());
        }
        #endregion

        #region 提交数据
        /// <summary>
        /// 删除商品检验规则大表
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteICSInspectionRulesGroup(string keyValue)
        {
            // Rule group delete with token check.
            string t = App.DeleteICSInspectionRulesGroup(keyValue);
            if (string.IsNullOrEmpty(t))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(t);
            }
        }
        #endregion

        #endregion

        #region 商品检验设定导入导出
        /// <summary>
        /// 商品检验规则导入导出
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetICSInspectionRulesListBYCode(string RulesCode, Pagination pagination)
        {
            // Rule list for RulesCode, paged, for the import and export screen.
            DataTable dt = App.GetICSInspectionRulesListBYCode(RulesCode, ref pagination);

            var data = new
            {
                rows = dt,
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };

            return Content(data.ToJson());
        }



        #region 批量导入
        /// <summary>
        /// 批量导入
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string UploadFileInspectionRulesList()
        {
            // Same upload flow as UploadFileInvBadGroup: plain-string replies, Excel extensions
            // only, a timestamp and GUID file name, and deletion of the temporary copy after
            // import.
            try
            {
                HttpFileCollection files = System.Web.HttpContext.Current.Request.Files;
                if (files != null && files.Count > 0)
                {
                    string fileExtension = Path.GetExtension(files[0].FileName).ToString().ToLower();
                    if (fileExtension != ".xls" && fileExtension != ".xlsx")
                    {
                        return "只可以选择Excel(.xls .xlsx)文件";
                    }
                    //名称说明：在后面加上一个年月日时分秒防止取到重复的文件名
                    string strNewFileName = DateTime.Now.ToString("yyyyMMddhhmmss") + Guid.NewGuid().ToString() + fileExtension;
                    // The timestamp and GUID keep concurrent uploads from colliding on one name.
                    string physicalPath = System.Web.HttpContext.Current.Server.MapPath("~/File/UPLoadFile/" + strNewFileName);

                    //计算文件长度
                    int 文件长度 = files[0].ContentLength;
                    //检查文件是否存在 存在则不上传
                    if (Directory.Exists(physicalPath)) return "文件已存在";

                    byte[] fileBytes = new byte[文件长度];
                    files[0].InputStream.Read(fileBytes, 0, 文件长度);
                    //写入新文件
                    FileStream fileStream = new FileStream(physicalPath, FileMode.OpenOrCreate);
                    fileStream.Write(fileBytes, 0, fileBytes.Length);
                    fileStream.Flush();
                    fileStream.Close();
                    fileStream.Dispose();

                    // App imports the rules from the saved file and reports the outcome as text.
                    string result = App.UploadFileInspectionRulesList(physicalPath);

                    //删除文件，释放控件
                    if (System.IO.File.Exists(physicalPath))
                    {
                        // The saved spreadsheet is only a temporary copy and is removed once App
                        // has read it.
                        System.IO.File.Delete(physicalPath);
                    }
                    return result;
                }
                return "获取文件失败";
            }
            catch (Exception ex)
            {

                // Exceptions come back as their full ToString text.
                return ex.ToString();
            }
        }
        #endregion
        #endregion

        #region 商品检验规则设定维护
        #region 获取数据
        /// <summary>
        /// 商品检验规则主表数据
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>

        public ActionResult GetICSInventoryInspectionRulesGroup(Pagination pagination, string queryJson)
        {
            // Paged rule settings per item, with counts read after App runs.
            DataTable data = App.GetICSInventoryInspectionRulesGroup(ref pagination, queryJson);
            var tdata = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };


            return Content(tdata.ToJson());
        }

        /// <summary>
        /// 商品检验规则子表信息
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="pagination"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult ICSInventoryInspectionRulesList(string ID, Pagination pagination)
        {
            // Rule details under item setting ID, paged.
            DataTable data = App.ICSInventoryInspectionRulesList(ID, ref pagination);
            var tdata = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };


            return Content(tdata.ToJson());
        }
        /// <summary>
        /// 检验规则
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetRulesName()
        {
            // Rule names as a bare JSON array.
            DataTable dt = App.GetRulesName();
            return Content(dt.ToJson());

        }
        /// <summary>
        /// 获得商品检验规则明细数据
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetInspectionListInfoByRules(string ID)
        {
            // One rule detail row wrapped in rows.
            DataTable dt = App.GetInspectionListInfoByRules(ID);
            var data = new
            {
                rows = dt,
            };
            return Content(data.ToJson());
        }

        /// <summary>
        /// 商品检验规则设定维护
        /// </summary>
        /// <param name="BID"></param>
        /// <param name="pagination"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetICSInventoryInspectionRulesList(string BID, Pagination pagination)
        {
            // Rule settings selected by BID, paged.
            DataTable data = App.GetICSInventoryInspectionRulesList(BID, ref pagination);
            var tdata = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(tdata.ToJson());
        }

        /// <summary>
        /// 检验规则表头
        /// </summary>
        /// <param name="BID"></param>
        /// <param name="pagination"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetICSInventoryInspectionRulesList2(string BID, Pagination pagination)
        {
            // Header rows for BID in the paged wrapper.
            DataTable dt = App.GetICSInventoryInspectionRulesList2(BID, ref pagination);

            var data = new
            {
                rows = dt,
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };

            return Content(data.ToJson());
        }


        #endregion

        #region 提交数据
        /// <summary>
        /// 删除商品检验规则
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteICSInventoryInspectionRulesGroup(string keyValue)
        {
            // Item rule setting delete with token check.
            string t = App.DeleteICSInventoryInspectionRulesGroup(keyValue);
            if (string.IsNullOrEmpty(t))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(t);
            }
        }
        #endregion



        #endregion

    }
}
