/*
 * Serves the CreateItemLot pages: grid, lookup and submit actions pass request arguments to the
 * shared CreateItemLotApp and wrap its results as JSON. Submit actions report success only when
 * the returned count is above zero. The two print actions query lot or order rows with SQL whose
 * IN lists come from BuildInClause, render them through PrintJson into a file under PrintTemp, and
 * return that file's URL in Base64 along with the print-control install state. SetCookieAndURL
 * must run before that JSON is built, because it fills the controller fields the response copies,
 * and the IsCheckInstall action answers the control's callbacks by recording or checking a
 * cookie's last access in sys_SRM_CheckInstall.
 */
using AlviZo.Application.ALLARIX;
using AlviZo.Application.OpenSRM;
using AlviZo.Code;
using AlviZo.Data;
using System;
using System.IO;
using AlviZo.Data.Extensions;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Mvc;    
using AlviZo.Web.Controllers;
namespace AlviZo.Web.Areas.ALLARIX.Controllers
{
	/// <summary>
	/// 物料批次生成
	/// </summary> 
	public class CreateItemLotController : ControllerBase
	{
        /// <summary>
        /// Every data action delegates to this one instance, which lives as long as the controller
        /// instance serving the request.
        /// </summary>
        CreateItemLotApp App = new CreateItemLotApp();

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJson(Pagination pagination, string queryJson)
        {
           
            // Pagination is passed by ref so the App can fill in total and records, which are read
            // back only after the call returns; rows holds just the current page.
            var data = App.GetGridJson(queryJson, ref pagination);

            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(jsonData.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJsonByBB(Pagination pagination, string queryJson)
        {

            // Same grid shape as GetGridJson (total, page, records, rows), filled by the App's
            // ByBB query.
            var data = App.GetGridJsonByBB(queryJson, ref pagination);

            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(jsonData.ToJson());
        }


        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJsonWeiWai(Pagination pagination, string queryJson)
        {
            // Same paging contract as GetGridJson, with rows taken from the App's WeiWai query.
            var data = App.GetGridJsonWeiWai(queryJson, ref pagination);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(jsonData.ToJson());
        }


        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJsonWeiWaiByBB(Pagination pagination, string queryJson)
        {
            // Same paging contract again, using the App's WeiWaiByBB query.
            var data = App.GetGridJsonWeiWaiByBB(queryJson, ref pagination);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(jsonData.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSubGridJson(string POCode, string PORow, string WorkPoint, Pagination pagination)
        {
            // Lists the lines for one POCode and PORow within a WorkPoint, paged the same way as
            // the main grids.
            var data = App.GetSubGridJson(POCode, PORow, WorkPoint, ref pagination);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(jsonData.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSubGridJsonByWeiWai(string POCode, string PORow, string WorkPoint, Pagination pagination)
        {

            // Counterpart of GetSubGridJson for the WeiWai grid, taking the same three keys and
            // the same paging.
            var data = App.GetSubGridJsonByWeiWai(POCode, PORow, WorkPoint, ref pagination);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(jsonData.ToJson());
        }

        /// <summary>
        /// 页面列表
        /// </summary>
        /// <returns></returns>
        /// 
        public ActionResult Index()
        {
            return View();
        }


        /// <summary>
        /// 表单页面
        /// </summary>
        /// <returns></returns>
        /// 

        public ActionResult Form2()
        {
            return View();
        }

        public ActionResult IndexByBB()
        {
            return View();
        }

        public ActionResult FormByYL()
        {
            return View();
        }

        #region POST获取数据

        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitForm(string POCode, string PORow, string ASCode, string ASRow, string keyValue, string WorkPoint,string IsEable)
        {
            // The App returns a count, and any value of zero or less, including a generation that
            // produced nothing, is reported to the client as a failure.
            var count = App.CreateItemLotNo(POCode,PORow, ASCode, ASRow, keyValue, WorkPoint,IsEable);
            if (count > 0)
            {
                return Success("生成成功！");
            }
            else
            {
                return Error("生成失败！");
            }
        }


        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult BatchSubmitForm(string keyValue)
        {
            // keyValue is handed to the App as is; how it splits the batch is decided there, and
            // only the total count decides the message.
            var count = App.BatchSubmitForm(keyValue);
            if (count > 0)
            {
                return Success("生成成功！");
            }
            else
            {
                return Error("生成失败！");
            }
        }

        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitFormWeiWai(string OOCode, string Sequence, string keyValue, string WorkPoint,string IsEable)
        {
            // WeiWai lines are identified by OOCode and Sequence instead of POCode and PORow; the
            // result is judged by count exactly as in SubmitForm.
            var count = App.SubmitFormWeiWai(OOCode, Sequence, keyValue, WorkPoint,IsEable);
            if (count > 0)
            {
                return Success("生成成功！");
            }
            else
            {
                return Error("生成失败！");
            }
        }

        /// <summary>
        /// 子列表页面
        /// </summary>
        /// <returns></returns>
        /// 
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSubGridJsonByCreate(string POCode, string PORow, string WorkPoint)
        {

            // No pagination here, so the client receives every row the App returns inside a rows
            // wrapper.
            var data =App.GetSubGridJsonByCreate(POCode, PORow, WorkPoint);
            var jsonData = new
            {
                rows = data
            };
            return Content(jsonData.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSubGridJsonByCreateWeiWai(string OOCode, string Sequence, string WorkPoint)
        {
            // Unpaged like GetSubGridJsonByCreate, keyed by OOCode and Sequence.
            var data = App.GetSubGridJsonByCreateWeiWai(OOCode, Sequence, WorkPoint);          
            var jsonData = new
            {
                rows = data
            };
            return Content(jsonData.ToJson());
        }

        /// <summary>
        /// 获取供应商批次
        /// </summary>
        /// <returns></returns>
        /// 
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetVendorLotNo(string InvCode, string WorkPoint)
        {
            // Only the first cell of the first row is returned, as a string; if the App's table
            // has no rows, the Rows[0] indexer throws instead of returning an empty value.
            var data = App.GetVendorLotNo(InvCode,WorkPoint);
            var jsonData = new
            {               
                rows = data.Rows[0][0].ToString()
            };
            return Content(jsonData.ToJson());
        }

        /// <summary>
        /// 批量删除
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        /// 
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteItemLot(string keyValue,string WorkPoint)
        {
            // Drops the first and last character of each argument, so "[12,15]" becomes "12,15"; a
            // null argument or one shorter than two characters throws here.
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            // The App signals success with an empty or whitespace-only string, and any other text
            // is shown to the user unchanged as the error.
            var errorText = App.DeleteItemLot(keyValue,WorkPoint);
            if (string.IsNullOrWhiteSpace(errorText))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(errorText);
            }
        }

        /// <summary>
        /// 1:获得客户端能访问服务器的Url
        /// </summary>
        /// <returns></returns>
        private String GetUrlPath()
        {
            // Keeps everything up to and including the last '/', e.g.
            // "/ALLARIX/CreateItemLot/PrintItemLot" becomes "/ALLARIX/CreateItemLot/".
            string url = base.Request.Url.ToString();
            int num = url.LastIndexOf("/");
            url = url.Substring(0, num + 1);
            return url;
        }

        /// <summary>
        /// 打印控件回调的安装检查Action名，GetUrlPath()加上它就是回调URL
        /// </summary>
        protected const string strCheckInstallAction = "IsCheckInstall";

        /// <summary>
        /// These fields hold per-request state; SetCookieAndURL sets the install flag and cookie,
        /// and the print actions set strPrintData.
        /// </summary>
        protected bool bIsInstallPrintControl = true;
        protected string strPrintControlCookie = "", strPrintData;

        /// <summary>
        /// 2:设置COOKIE
        /// </summary>
        /// <returns></returns>
        private void SetCookieAndURL(PrintJson pJson)
        {
            //默认未安装
            bIsInstallPrintControl = false;
            // These are instance fields, so they are reset at the start of each call rather than
            // trusting values from an earlier call on the same instance.
            strPrintControlCookie = "";
            //取安装控件发送的cookie
            HttpCookie CookieInstallPrintControl = base.Request.Cookies["InstallPrintControl"];
            //如果有COOKIE，则寻找cookie对应的信息
            if (CookieInstallPrintControl != null)
            {
                //cookie值，客户端安装过控件会自动产生一个随机cookie值保存在客户端
                strPrintControlCookie = CookieInstallPrintControl.Value.ToString();

                //存在对应COOKIE的检测记录，证明客户端已经安装控件
                string strSQL_Install = "Select * From sys_SRM_CheckInstall Where Cookie = @Cookie";
                // The lookup is parameterized on the cookie value, so whatever text the browser
                // sends is matched literally.
                SqlParameter[] paraInstall = {
                    new SqlParameter("Cookie",strPrintControlCookie)
                };

                // Any matching row is enough to mark the control as installed; the row's contents
                // are not read here.
                using (SqlDataReader read = DbHelper.ExecuteReader(DbHelper.ConnectionString, CommandType.Text, strSQL_Install, paraInstall))
                {
                    if (read.Read())
                    {
                        bIsInstallPrintControl = true;
                    }
                    read.Close();
                }

                //刷新COOKIE
                CookieInstallPrintControl.Expires = DateTime.Now.AddYears(10);
                // Re-sending the existing cookie with a new expiry pushes it ten years past the
                // current request each time a print page is used.
                base.Response.SetCookie(CookieInstallPrintControl);
            }
            else
            {
                //如果没有COOKIE,产生cookie
                strPrintControlCookie = Guid.NewGuid().ToString();
                // A client with no cookie gets a new GUID and keeps the installed flag false,
                // since it has not yet reported back under that identifier.
                CookieInstallPrintControl = new HttpCookie("InstallPrintControl", strPrintControlCookie);
                CookieInstallPrintControl.Expires = DateTime.Now.AddYears(10);
                base.Response.Cookies.Add(CookieInstallPrintControl);
            }
            //定义检测安装文件路径
            string str_checkInstallPath = GetUrlPath() + strCheckInstallAction;

            // The cookie and check URL are what let the control report back under the
            // same identifier.
            pJson.SetCookieAndURL(strPrintControlCookie, str_checkInstallPath);
        }

        /// <summary>
        /// 将逗号分隔的值列表转换为SQL参数
        /// </summary>
        private static string BuildInClause(string values, string prefix, List<SqlParameter> parameters)
        {
            // Builds one numbered parameter per non-empty item: values "'A', 'B',,C" with prefix
            // "ID" yield "@ID0,@ID1,@ID2" bound to A, B and C. The empty item is skipped, so it
            // does not consume a number.
            List<string> names = new List<string>();
            foreach (string item in values.Split(','))
            {
                // Surrounding spaces are trimmed first and then single quotes, so quoted and
                // unquoted lists produce the same values.
                string value = item.Trim().Trim('\'');
                if (value.Length == 0)
                {
                    continue;
                }
                // Numbering restarts at zero on every call, so two calls sharing one parameter
                // list need different prefixes, as "ID" and "WorkPoint" are here, or their names
                // would collide.
                string name = "@" + prefix + names.Count;
                names.Add(name);
                parameters.Add(new SqlParameter(name, value));
            }
            // When every item is empty the caller gets "NULL", and "IN (NULL)" matches no row, so
            // an empty selection returns nothing instead of producing invalid SQL.
            return names.Count == 0 ? "NULL" : string.Join(",", names);
        }

        /// <summary>
        /// 物料标签打印
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        /// 

        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult PrintItemLot(string keyValue,string WorkPoint,string Type)
        {
            // Same unwrapping as DeleteItemLot: the first and last characters of both lists are
            // removed before they are split.
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            string TemplatePath = Server.MapPath("/ReportFile/") + "lot.fr3";
            // The report is rendered from lot.fr3, and generated files go into the PrintTemp
            // folder under the current request's path, which is also the folder the returned URL
            // points at.
            PrintJson pJson = new PrintJson(Server.MapPath("./PrintTemp"), TemplatePath);
            // Passes the print component its licensing values before any report is produced.
            pJson.CheckRegister("Example Licensee Co.", "REGISTRATION_KEY_PLACEHOLDER");
            // Must run before the response is built, because it sets bIsInstallPrintControl and
            // strPrintControlCookie, which the JSON copies.
            SetCookieAndURL(pJson);

            // A Type other than "1" or "2" leaves sql empty.
            string sql = string.Empty;
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (Type == "1")
            {
                // Type "1" follows each lot through ICSInventoryLotDetail to the purchase order
                // line matched on TransCode and TransSequence. The c1 subquery numbers stock rows
                // with quantity above zero per InvCode and WorkPoint by ascending MTIME and keeps
                // number 1, so LocationCode is the location of the oldest stocked row. erweima is
                // a single concatenated string, and because SQL Server string concatenation with a
                // NULL part yields NULL, any missing part blanks the whole value.
                sql = @"SELECT distinct b.ExtensionID,a.InvCode,a.LotNo AS QRLotNo,b.POCode,CONVERT(varchar(100),b.CreateDateTime, 23) PODate,g.BatchCode,a.Quantity,c.InvName,
c.InvStd,
c.ClassName,c.InvDesc,
b.VenCode,h.VenName,c.InvUnit,f.WarehouseName,
a.LotNO AS QRLotNo,CONVERT(varchar(100), a.ProductDate, 23) as PRODUCTDATE,CONVERT(varchar(100), b.PlanArriveDate, 23) as PreArriveDate
,CAST(b.VenCode+'_'+a.InvCode+'_'+CAST(a.Quantity AS  NVARCHAR(20))+'_'+c.InvUnit+g.BatchCode+'_'+CONVERT(varchar(100), a.ProductDate, 23)+'_' +a.LotNo AS NVARCHAR(100)) AS erweima
,a.EATTRIBUTE2,a.EATTRIBUTE3,CONVERT(varchar(100),dateadd(day,c.EffectiveDays,a.ProductDate), 23) AS exprdate,i.asnCode,b.EATTRIBUTE3 as DXEATTRIBUTE3
,a.EATTRIBUTE4 as DXEATTRIBUTE4,b.EATTRIBUTE4 as PODXEATTRIBUTE4,c1.LocationCode
,c.EATTRIBUTE11,c.EATTRIBUTE12,c.EATTRIBUTE13,c.EATTRIBUTE14,c.EATTRIBUTE15
,c.EATTRIBUTE16,c.EATTRIBUTE17,c.EATTRIBUTE18, 
CASE WHEN c.EATTRIBUTE19='1'THEN'食品级物料'WHEN  c.EATTRIBUTE19='0'THEN'非食品级物料' END EATTRIBUTE19,ISNULL(a.EATTRIBUTE6,'') as isSJBGInvCode,a.EATTRIBUTE8, CASE WHEN  c.InvIQC='0' THEN '免'ELSE  '' END AS InvIQC,k.ContainerCode
FROM dbo.ICSInventoryLot a 
left join ICSExtension g on a.ExtensionID=g.ID and a.WorkPoint=g.WorkPoint
left join ICSInventoryLotDetail e on a.lotNo=e.LotNo and a.WorkPoint=e.WorkPoint
LEFT JOIN dbo.ICSPurchaseOrder b ON b.POCode=e.TransCode AND b.Sequence=e.TransSequence AND a.WorkPoint=b.WorkPoint
LEFT JOIN dbo.ICSInventory c ON a.InvCode=c.InvCode AND a.WorkPoint=c.WorkPoint
left join dbo.ICSInventoryBatchEnable d on c.InvCode=d.InvCode and c.WorkPoint=d.WorkPoint AND d.BatchEnable=1
left join ICSWarehouse f on d.WHCode=f.WarehouseCode and d.WorkPoint=f.WorkPoint
left join ICSVendor h on b.VenCode=h.VenCode and b.WorkPoint=h.WorkPoint
LEFT JOIN icsasndetail i ON a.lotNO=i.LotNO AND a.workPoint=i.workPoint
LEFT JOIN dbo.ICSContainerLot j ON a. lotno=j.LotNo AND a. WorkPoint=j. WorkPoint
LEFT JOIN dbo.IcSContainer k ON j.ContainerID=k.ID AND j. WorkPoint=k.WorkPoint
LEFT JOIN (
	SELECT
    InvCode,
    WarehouseCode,
    LocationCode,
    MTIME,
    WorkPoint,
    new_index
FROM
    (
        SELECT
            b.InvCode,
            b.WarehouseCode,
            b.LocationCode,
            b.MTIME,
            b.WorkPoint,
            ROW_NUMBER() OVER (
                PARTITION BY b.InvCode, b.WorkPoint
                ORDER BY b.MTIME ASC
            ) AS new_index
        FROM
            ICSWareHouseLotInfo b WITH (NOLOCK)
        WHERE
            b.quantity > 0
    ) AS subquery
WHERE
    new_index = 1
) c1 ON c1.invcode = a.invcode AND c1.WorkPoint = a.WorkPoint
LEFT JOIN (
	SELECT
    InvCode,
    WarehouseCode,
    LocationCode,
    MTIME,
    WorkPoint
FROM
    (
        SELECT
            b.InvCode,
            b.WarehouseCode,
            b.LocationCode,
            b.MTIME,
            b.WorkPoint
        FROM dbo.ICSWarehouse a
	    LEFT JOIN dbo.ICSWareHouseLotInfo b ON a.WarehouseCode=b.WarehouseCode AND a.WorkPoint=b.WorkPoint
        WHERE
            b.quantity > 0
			and a.WarehouseCode='YL020'
    ) AS subquery
) c2 ON c2.invcode = a.invcode AND c2.WorkPoint = a.WorkPoint
where  a.ID IN (" + BuildInClause(keyValue.TrimEnd(','), "ID", parameters) + ") and a.WorkPoint in (" + BuildInClause(WorkPoint.Trim(','), "WorkPoint", parameters) + ")";
            }

            // Checked independently of the Type "1" branch, but the two values cannot both match,
            // so at most one query is built.
            if (Type == "2")
            {
                // Type "2" mirrors the Type "1" query against ICSOutsourcingOrder and
                // ICSOASNDetail, aliasing OOCode as POCode and OASNCode as asnCode so the same
                // template finds its columns. It also adds NKSM, which joins InvCode, OOCode and
                // VenName with '~' separators around blank fields.
                sql = @"SELECT distinct b.ExtensionID,a.InvCode,a.LotNo AS QRLotNo,b.OOCode as POCode,CONVERT(varchar(100),b.CreateDateTime, 23) PODate,g.BatchCode,a.Quantity,c.InvName,
c.InvStd,
c.ClassName,c.InvDesc,
b.VenCode,h.VenName,c.InvUnit,f.WarehouseName,
a.LotNO AS QRLotNo,CONVERT(varchar(100), a.ProductDate, 23) as PRODUCTDATE,CONVERT(varchar(100), b.PlanArriveDate, 23) as PreArriveDate
,CAST(b.VenCode+'_'+a.InvCode+'_'+CAST(a.Quantity AS  NVARCHAR(20))+'_'+c.InvUnit+g.BatchCode+'_'+CONVERT(varchar(100), a.ProductDate, 23)+'_' +a.LotNo AS NVARCHAR(100)) AS erweima
,a.EATTRIBUTE3,CONVERT(varchar(100),dateadd(day,c.EffectiveDays,a.ProductDate), 23) AS exprdate,i.OASNCode as asnCode,b.EATTRIBUTE3 as DXEATTRIBUTE3
,a.EATTRIBUTE4 as DXEATTRIBUTE4,b.EATTRIBUTE4 as PODXEATTRIBUTE4,c1.LocationCode,
c.EATTRIBUTE11,c.EATTRIBUTE12,c.EATTRIBUTE13,c.EATTRIBUTE14,c.EATTRIBUTE15
,c.EATTRIBUTE16,c.EATTRIBUTE17,c.EATTRIBUTE18, 
CASE WHEN c.EATTRIBUTE19='1'THEN'食品级物料'WHEN  c.EATTRIBUTE19='0'THEN'非食品级物料' END EATTRIBUTE19,ISNULL(a.EATTRIBUTE6,'') as isSJBGInvCode,a.EATTRIBUTE8, CASE WHEN  c.InvIQC='0' THEN '免'ELSE  '' END AS InvIQC
,a.InvCode+'~'+' '+'~'+' '+'~'+b.OOCode+'~'+' '+'~'+h.VenName as NKSM,k.ContainerCode
FROM dbo.ICSInventoryLot a 
left join ICSExtension g on a.ExtensionID=g.ID and a.WorkPoint=g.WorkPoint
left join ICSInventoryLotDetail e on a.lotNo=e.LotNo and a.WorkPoint=e.WorkPoint
LEFT JOIN dbo.ICSOutsourcingOrder b ON b.OOCode=e.TransCode AND b.Sequence=e.TransSequence AND a.WorkPoint=b.WorkPoint
LEFT JOIN dbo.ICSInventory c ON a.InvCode=c.InvCode AND a.WorkPoint=c.WorkPoint
left join dbo.ICSInventoryBatchEnable d on c.InvCode=d.InvCode and c.WorkPoint=d.WorkPoint AND d.BatchEnable=1
left join ICSWarehouse f on d.WHCode=f.WarehouseCode and d.WorkPoint=f.WorkPoint
left join ICSVendor h on b.VenCode=h.VenCode and b.WorkPoint=h.WorkPoint
LEFT JOIN ICSOASNDetail i ON a.lotNO=i.LotNO AND a.workPoint=i.workPoint
LEFT JOIN dbo.ICSContainerLot j ON a. lotno=j.LotNo AND a. WorkPoint=j. WorkPoint
LEFT JOIN dbo.IcSContainer k ON j.ContainerID=k.ID AND j. WorkPoint=k.WorkPoint
LEFT JOIN (
	SELECT
    InvCode,
    WarehouseCode,
    LocationCode,
    MTIME,
    WorkPoint,
    new_index
FROM
    (
        SELECT
            b.InvCode,
            b.WarehouseCode,
            b.LocationCode,
            b.MTIME,
            b.WorkPoint,
            ROW_NUMBER() OVER (
                PARTITION BY b.InvCode, b.WorkPoint
                ORDER BY b.MTIME ASC
            ) AS new_index
        FROM
            ICSWareHouseLotInfo b WITH (NOLOCK)
        WHERE
            b.quantity > 0
    ) AS subquery
WHERE
    new_index = 1
) c1 ON c1.invcode = a.invcode
AND c1.WorkPoint = a.WorkPoint
where  a.ID IN (" + BuildInClause(keyValue.TrimEnd(','), "ID", parameters) + ") and a.WorkPoint in (" + BuildInClause(WorkPoint.Trim(','), "WorkPoint", parameters) + ")";
            }

            // All ID and WorkPoint values travel as parameters in the same list, named @ID0… and
            // @WorkPoint0…, so the two IN lists do not share names.
            DataTable datasource = DbHelper.ExecuteTable(DbHelper.ConnectionString, CommandType.Text, sql, true, parameters.ToArray());
            
            // ShowReport returns only the generated file's name; the client needs a full URL,
            // which the next lines build.
            string strReportFileName=pJson.ShowReport(datasource);
            string strVirtualPath = GetUrlPath()+ "PrintTemp/";//客户端通过URL访问的地址的路径
            string strReportFilePath = strVirtualPath + strReportFileName;
            
            // The full report URL is Base64 encoded before it goes to the client, together with
            // the install flag and cookie.
            strPrintData = PrintFunction.EnBase64(strReportFilePath);
            var jsondata = new { strPrintData = strPrintData, bIsInstallPrintControl = bIsInstallPrintControl, strPrintControlCookie = strPrintControlCookie };

            List<SqlParameter> updateParameters = new List<SqlParameter>();
            // The counter update gets fresh parameters instead of reusing the select's, since a
            // SqlParameter can belong to only one command's collection at a time. ISNULL makes a
            // first print count as 1 instead of leaving NULL.
            string sql1 = @"UPDATE dbo.ICSInventoryLot 
                            SET PrintTimes=ISNULL(PrintTimes,0)+1,
                            LastPrintUser='',
                            LastPrintTime=GETDATE()
                            WHERE ID IN (" + BuildInClause(keyValue.TrimEnd(','), "ID", updateParameters) + ") and WorkPoint in (" + BuildInClause(WorkPoint.TrimEnd(','), "WorkPoint", updateParameters) + ")";
            // Runs once the report file exists, so PrintTimes rises each time a print file is
            // generated, whether or not the client goes on to print it.
            SqlHelper.ExecuteNonQuery(sql1, updateParameters.ToArray());
            return Content(jsondata.ToJson());
        }

        /// <summary>
        /// 采购单单打印
        /// </summary>
        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult PrintPurchaseOrder(string keyValue, string Type)
        {
            // The work point comes from the logged-in operator, not from the request, and any
            // trailing commas are trimmed before it is bound.
            var workPoint = OperatorProvider.Provider.GetCurrent().Location;
            string sql = string.Empty;
            DataTable master = null;
            // Created before the branch because both branches add their "@Code" parameters to it
            // and the shared detail query below uses it.
            List<SqlParameter> detailParameters = new List<SqlParameter> { new SqlParameter("@WorkPoint", workPoint.TrimEnd(',')) };
            // Unwraps keyValue by dropping its first and last character, as in PrintItemLot.
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            string TemplatePath = Server.MapPath("/ReportFile/") + "PurchaseOrder.fr3";
            PrintJson pJson = new PrintJson(Server.MapPath("./PrintTemp"), TemplatePath);
            pJson.CheckRegister("Example Licensee Co.", "REGISTRATION_KEY_PLACEHOLDER");
            // Configures the master section with the POCode column, which is why both branches
            // alias their order code as POCode.
            pJson.MasterOptions(1, "POCode", false);
            SetCookieAndURL(pJson);

            if (Type == "1")
            {
                // The master query gets its own list so that its "@Code0…" names do not collide
                // with the ones added to detailParameters for the detail query.
                List<SqlParameter> masterParameters = new List<SqlParameter> { new SqlParameter("@WorkPoint", workPoint.TrimEnd(',')) };
                // DISTINCT collapses the order's many lines into one header row per order with its
                // vendor and creator.
                sql = string.Format(@"SELECT DISTINCT POCode,a.VenCode,VenName,a.CreateDateTime,CreatePerson,c.F_RealName
                              FROM dbo.ICSPurchaseOrder a
                              LEFT JOIN ICSVendor b ON a.VenCode = b.VenCode AND a.WorkPoint = b.WorkPoint
							  LEFT JOIN sys_srm_user c ON a.CreatePerson=c.F_account AND a.workpoint=c.F_location
                              WHERE POCode IN ({0}) and a.WorkPoint=@WorkPoint", BuildInClause(keyValue.TrimEnd(','), "Code", masterParameters));
                master = DbHelper.ExecuteTable(DbHelper.ConnectionString, CommandType.Text, sql, true, masterParameters.ToArray());

                // Sequence is converted through numeric(4,0) to int for ordering, so "2" sorts
                // before "10" instead of after it as text would; a value that does not fit four
                // digits makes the conversion fail.
                sql = string.Format(@" SELECT a.InvCode,b.INVNAME,b.INVSTD,b.InvUnit,a.Quantity,a.UnitPrice,
                       CAST(a.UnitPrice*a.Quantity AS DECIMAL(18,4)) AS TaxPrice,a.PlanArriveDate
                      ,a.Sequence,a.POCode
                       FROM dbo.ICSPurchaseOrder a 
                       LEFT JOIN dbo.ICSINVENTORY b ON a.InvCode=b.INVCODE AND a.WorkPoint=b.WorkPoint
                       WHERE a.POCode IN ({0}) and a.WorkPoint=@WorkPoint
					   	   ORDER BY CONVERT(int,convert(numeric(4,0),a.Sequence ))", BuildInClause(keyValue.TrimEnd(','), "Code", detailParameters));
            }
            else
            {
                List<SqlParameter> masterParameters = new List<SqlParameter> { new SqlParameter("@WorkPoint", workPoint.TrimEnd(',')) };
                // Outsourcing variant of the header query, reading ICSOutsourcingOrder by OOCode
                // and aliasing it as POCode.
                sql = string.Format(@"  SELECT DISTINCT a.OOCode as POCode ,a.VenCode,VenName,a.CreateDateTime,CreatePerson,c.F_RealName
                              FROM dbo.ICSOutsourcingOrder a
                              LEFT JOIN ICSVendor b ON a.VenCode = b.VenCode AND a.WorkPoint = b.WorkPoint
							  LEFT JOIN sys_srm_user c ON a.CreatePerson=c.F_account AND a.workpoint=c.F_location
                              WHERE OOCode IN ({0}) and a.WorkPoint=@WorkPoint", BuildInClause(keyValue.TrimEnd(','), "Code", masterParameters));
                master = DbHelper.ExecuteTable(DbHelper.ConnectionString, CommandType.Text, sql, true, masterParameters.ToArray());

                // Same line query against ICSOutsourcingOrder, with the same numeric ordering on
                // Sequence.
                sql = string.Format(@" SELECT a.InvCode,b.INVNAME,b.INVSTD,b.InvUnit,a.Quantity,a.UnitPrice,
                       CAST(a.UnitPrice*a.Quantity AS DECIMAL(18,4)) AS TaxPrice,a.PlanArriveDate
                      ,a.Sequence,a.OOCode as POCode
                       FROM dbo.ICSOutsourcingOrder a 
                       LEFT JOIN dbo.ICSINVENTORY b ON a.InvCode=b.INVCODE AND a.WorkPoint=b.WorkPoint
                       WHERE a.OOCode IN ({0}) and a.WorkPoint=@WorkPoint
					   	   ORDER BY CONVERT(int,convert(numeric(4,0),a.Sequence ))", BuildInClause(keyValue.TrimEnd(','), "Code", detailParameters));
            }
            // Runs whichever detail query the branch built, with the parameters that branch added.
            DataTable detail = DbHelper.ExecuteTable(DbHelper.ConnectionString, CommandType.Text, sql, true, detailParameters.ToArray());

            // Master and detail tables go into one report, grouped by the POCode column set in
            // MasterOptions.
            string strReportFileName = pJson.ShowReport(master, detail);
            string strVirtualPath = GetUrlPath() + "PrintTemp/";//客户端通过URL访问的地址的路径
            string strReportFilePath = strVirtualPath + strReportFileName;
            strPrintData = PrintFunction.EnBase64(strReportFilePath);
            // Same response shape as PrintItemLot, so the client handles both print actions the
            // same way; no print counter is updated here.
            var jsondata = new { strPrintData = strPrintData, bIsInstallPrintControl = bIsInstallPrintControl, strPrintControlCookie = strPrintControlCookie };
            return Content(jsondata.ToJson());
        }


        /// <summary>
        /// 2.2:将信息写入txt
        /// </summary>
        /// <param name="strMessage"></param>
        private void WriteLog(string strMessage)
        {
            // The log file sits in the folder of the current request's path and grows by one line
            // per IsCheckInstall call.
            string strFile = Server.MapPath("./Cookie_Log.txt");
            StreamWriter sw = null;
            try
            {
                // CreateText is used when the file is missing and AppendText otherwise, so each
                // message goes to the end of the file.
                if (!System.IO.File.Exists(strFile))
                {
                    sw = System.IO.File.CreateText(strFile);
                }
                else
                {
                    sw = System.IO.File.AppendText(strFile);
                }

                sw.WriteLine(strMessage);
            }
            catch
            { }
            finally
            {
                if (sw != null)
                    sw.Close();
            }
        }

        /// <summary>
        /// 3.1:保存COOKIE最后访问时间
        /// </summary>
        private void UpdateCheckInstall(string strCookie)
        {
            bool bIsExist = false;
            // The existence flag chooses between UPDATE and INSERT, so each cookie keeps a single
            // row.
            DateTime dtLastAccessTime = GetLastAccessTime(strCookie, ref bIsExist);
            string strSQL = "";

            SqlParameter[] para = {

                new SqlParameter("Cookie",strCookie)
            };

            //如果有，代表安装过，存在一条检测COOKIE这样更新
            if (bIsExist)
            {
                strSQL = @"Update sys_SRM_CheckInstall 
                           Set LastAccessTime = getDate() 
                           Where Cookie = @Cookie";
            }
            else
            {
                // A cookie seen for the first time gets a row stamped with the database server's
                // clock via getDate().
                strSQL = @"Insert into sys_SRM_CheckInstall(Cookie, LastAccessTime) 
                           Values( @Cookie, getDate() )";
            }

            DbHelper.ExecuteNonQuery(DbHelper.ConnectionString, CommandType.Text, strSQL, para);
        }

        /// <summary>
        /// 3.2:转换时间
        /// </summary>
        /// <param name="SrcValue"></param>
        /// <returns></returns>
        public DateTime ToDateTime(object SrcValue)
        {
            // DBNull becomes DateTime.MinValue, and so does any value Convert.ToDateTime rejects,
            // so callers never see an exception from here.
            if (Convert.IsDBNull(SrcValue))
                return DateTime.MinValue;
            else
            {
                try
                { return Convert.ToDateTime(SrcValue); }
                catch
                { return DateTime.MinValue; }
            }
        }

        /// <summary>
        /// 3.3:获取最后访问时间，通过cookie
        /// </summary>
        /// <param name="strCookie"></param>
        /// <param name="bIsExist"></param>
        /// <returns></returns>
        private DateTime GetLastAccessTime(string strCookie, ref bool bIsExist)
        {
            // MinValue is returned together with bIsExist false when no row matches the cookie.
            DateTime dtLastAccessTime = DateTime.MinValue;
            bIsExist = false;

            string strSQL = "Select * From sys_SRM_CheckInstall Where Cookie = @Cookie";

            SqlParameter[] para = {
                new SqlParameter("Cookie",strCookie)
                };

            using (SqlDataReader read = DbHelper.ExecuteReader(DbHelper.ConnectionString, CommandType.Text, strSQL, para))
            {
                if (read.Read())
                {
                    // Only the first matching row is read, and its LastAccessTime goes through
                    // ToDateTime, so a NULL column still counts as existing with a MinValue time.
                    dtLastAccessTime = ToDateTime(read["LastAccessTime"]);
                    bIsExist = true;
                }
                read.Close();
            }

            return dtLastAccessTime;
        }

        /// <summary>
        /// 安装控件
        /// </summary>
        /// <returns></returns>
        /// 
        [HttpGet]
        [HandlerAjaxOnly]
        private ActionResult IsCheckInstall(string checkInstall)
        {
            string strMessage = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss 访问，");
            if (Request.QueryString["cookie"] != null)
            {
                //谁访问了这个空文件，就增加相应cookie的最后访问时间
                string strCookie = Request.QueryString["cookie"].ToString();
                UpdateCheckInstall(strCookie);

                strMessage += ("上传的cookie:" + strCookie);
            }
            else if (checkInstall != null)
            {
                string retStr = "PrintControlInstall";
                bool bIsExist = false;
                DateTime dtLastAccessTime = GetLastAccessTime(checkInstall, ref bIsExist);
                // The control counts as installed only if a record exists and was touched within
                // 30 seconds: last access 12:00:00 checked at 12:00:31 gives 12:00:30 < now, so
                // the answer is "NOT".
                if (!bIsExist || (dtLastAccessTime.AddSeconds(30) < DateTime.Now))
                {
                    retStr = "NOT";
                }
                //防止缓存
                base.Response.Clear();
                base.Response.Write(retStr);

                strMessage += ("检测安装的值:" + checkInstall);
            }

            WriteLog(strMessage);
            // Returning null from an action makes MVC render an empty result, so the body is what
            // was written directly.
            return null;
        }

        /// <summary>
        /// 安装控件
        /// </summary>
        /// <returns></returns>
        /// 
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult IsCheckInstall()
        {
            // The callback works in two modes: a "cookie" query value records an access, while a
            // "checkInstall" query value asks whether that cookie was seen recently.
            string strMessage = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss 访问，");
            if (Request.QueryString["cookie"] != null)
            {
                //谁访问了这个空文件，就增加相应cookie的最后访问时间
                string strCookie = Request.QueryString["cookie"].ToString();
                // Stamps this cookie's access time, which a later checkInstall call compares
                // against the 30-second window.
                UpdateCheckInstall(strCookie);

                strMessage += ("上传的cookie:" + strCookie);
            }
            else if (Request.QueryString["checkInstall"] != null)
            {
                string strValue = Request.QueryString["checkInstall"];
                string retStr = "PrintControlInstall";
                bool bIsExist = false;
                DateTime dtLastAccessTime = GetLastAccessTime(strValue, ref bIsExist);
                // Same rule as the private overload: a missing record or an access more than 30
                // seconds old gives "NOT", anything else "PrintControlInstall".
                if (!bIsExist || (dtLastAccessTime.AddSeconds(30) < DateTime.Now))
                {
                    retStr = "NOT";
                }
                //防止缓存
                base.Response.Clear();
                // The body is exactly "PrintControlInstall" or "NOT", which is what the polling
                // side compares against.
                base.Response.Write(retStr);

                strMessage += ("检测安装的值:" + strValue);
            }

            // Every call is logged, including one with neither query value, which writes only the
            // timestamp prefix.
            WriteLog(strMessage);
            return null;
        }


        [HttpGet]
        public ActionResult SelectICSExtensionEnable(string BeginTime, string EndTime)
        {
            // Returns the App's result serialized directly, without a rows wrapper, unlike the
            // grid actions.
            var data = App.SelectICSExtensionEnable(BeginTime, EndTime);
            return Content(data.ToJson());
        }

        [HttpGet]
        public ActionResult SelectICSInventoryEnable(string BeginTime)
        {
            // Serialized directly as well; only a begin time is passed.
            var data = App.SelectICSInventoryEnable(BeginTime);
            return Content(data.ToJson());
        }
        [HttpGet]
        public ActionResult SelectICSColumnEnableForLotEnable(string WorkPoint)
        {
            // Direct serialization of the App's result for the given WorkPoint.
            var data = App.SelectICSColumnEnableForLotEnable(WorkPoint);
            return Content(data.ToJson());
        }
        public ActionResult GetQiSetNum(string keyValue)
        {
            // No verb attribute, so MVC accepts this action for any HTTP method.
            var data = App.GetQiSetNum(keyValue);
            return Content(data.ToJson());
        }


        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetInventoryIsEnable(string InvCode, string WorkPoint)
        {
            // Like GetVendorLotNo, only the first cell is returned, and an empty table makes the
            // Rows[0] indexer throw.
            var data = App.GetInventoryIsEnable(InvCode,WorkPoint);
            var jsonData = new
            {
                rows = data.Rows[0][0].ToString()
            };
            return Content(jsonData.ToJson());
        }

        [HttpGet]
        public ActionResult GetInvBatchEnable(string InvCode)
        {
            // Returns the App's result as is, with no WorkPoint argument.
            var data = App.GetInvBatchEnable(InvCode);
            return Content(data.ToJson());
        }

        [HttpGet]
        public ActionResult GetInvBatchCardControl(string InvCode,string BatchCode,string PRODUCTDATE)
        {
            // Wraps the App's result in rows, the same shape as the unpaged sub-grids.
            var data = App.GetInvBatchCardControl(InvCode, BatchCode, PRODUCTDATE);
            var jsonData = new
            {
                rows = data
            };
            return Content(jsonData.ToJson());
        }
        public ActionResult GetWWComplete(string BeginTime, string EndTime)
        {
            // No verb attribute; the App's result is serialized without a wrapper.
            var data = App.GetWWComplete(BeginTime, EndTime);
            return Content(data.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetLoadShowForColumn(string WorkPoint)
        {
            // Wrapped in rows so the client reads it like the other unpaged lookups.
            var data = App.GetLoadShowForColumn(WorkPoint);
            var jsonData = new
            {
                rows = data
            };
            return Content(jsonData.ToJson());
        }

        public ActionResult ISPOBack()
        {
            // Takes no arguments; the App decides the answer on its own.
            var data = App.ISPOBack();
            var jsonData = new
            {
                rows = data
            };
            return Content(jsonData.ToJson());
        }

        public ActionResult ISEableDDSX(string VenCode,string InvCode,string WorkPoint,string PODate,string POCode, string Sequence)
        {
            // All six keys are passed straight through; the App's result comes back wrapped in
            // rows.
            var data = App.ISEableDDSX(VenCode, InvCode, WorkPoint, PODate, POCode, Sequence);
            var jsonData = new
            {
                rows = data
            };
            return Content(jsonData.ToJson());
        }

        [HttpGet]
        public ActionResult SeachCreateLotOrderByPO()
        {
            // Direct serialization of the App's result.
            var data = App.SeachCreateLotOrderByPO();
            return Content(data.ToJson());
        }

        [HttpGet]
        public ActionResult SeachCreateLotOrderByOO()
        {
            // Counterpart of SeachCreateLotOrderByPO, serialized the same way.
            var data = App.SeachCreateLotOrderByOO();
            return Content(data.ToJson());
        }

        public ActionResult SeachPoArriveDate(string Code,string Row,string Type)
        {
            // Type is passed through unchanged, so the App chooses the order table from it; the
            // result is wrapped in rows.
            var data = App.SeachPoArriveDate(Code, Row,Type);
            var jsonData = new
            {
                rows = data
            };
            return Content(jsonData.ToJson());
        }

        #endregion
    }
}
