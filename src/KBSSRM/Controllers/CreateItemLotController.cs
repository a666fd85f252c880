/*
 * Serves the lot-creation pages of the KBSSRM area. Grid, lookup and submit actions pass their
 * arguments to the App object and wrap what it returns as JSON. The two print actions build report
 * data themselves with parameterised SQL, and they drive PrintJson in a fixed order: construct it
 * with the template and temp folder, register it, call SetCookieAndURL to attach the
 * InstallPrintControl cookie and the IsCheckInstall URL, call ShowReport on the queried tables,
 * then return the encoded file URL. SetCookieAndURL fills the bIsInstallPrintControl and
 * strPrintControlCookie fields that the print actions copy into their responses, so it must run
 * before the response object is built. IsCheckInstall is the other half of that check: one caller
 * records a cookie in sys_SRM_CheckInstall, and another asks whether it was recorded within the
 * last 30 seconds.
 */
namespace AlviZo.Web.Areas.KBSSRM.Controllers
{
    using AlviZo.Application.KBSSRM;
    using AlviZo.Code;
    using AlviZo.Data.Extensions;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.IO;
    using System.Web.Mvc;
    using System.Web;

    public class CreateItemLotController : AlviZo.Web.ControllerBase
    {
        
        // GET: KBSSRM/CreateItemLot
        private ZENNEDEXCreateItemLotApp App = new ZENNEDEXCreateItemLotApp();
        /// <summary>
        /// Encoded report URL from the latest print call, returned to the browser as PrintData.
        /// </summary>
        protected string strPrintData;
        /// <summary>
        /// Starts true, but SetCookieAndURL sets it false first, so after a print call it is true
        /// only when sys_SRM_CheckInstall holds a row for the cookie.
        /// </summary>
        protected bool bIsInstallPrintControl = true;
        /// <summary>
        /// Value of the InstallPrintControl cookie, either read from the request or a new GUID;
        /// echoed back as PrintControlCookie.
        /// </summary>
        protected string strPrintControlCookie = "";

        [HttpGet, HandlerAjaxOnly(false)]
        public ActionResult GetGridJson(Pagination pagination, string queryJson)
        {
            // The App call comes first in the initializer because it fills pagination by ref, and
            // C# evaluates the members in source order. Moving rows below total, page and records
            // would send paging values from before the query.
            var data = new
            {
                rows = App.GetGridJson(queryJson, ref pagination),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
            };
            return Content(data.ToJson());
        }

        [HttpGet, HandlerAjaxOnly(false)]
        public ActionResult GetGridJsonByBB(Pagination pagination, string queryJson)
        {
            // Same paging shape as GetGridJson; only the App query differs.
            var data = new
            {
                rows = App.GetGridJsonByBB(queryJson, ref pagination),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
            };
            return Content(data.ToJson());
        }

        [HttpGet, HandlerAjaxOnly(false)]
        public ActionResult GetGridJsonWeiWai(Pagination pagination, string queryJson)
        {
            // Same paging shape, with rows from GetGridJsonWeiWai.
            var data = new
            {
                rows = App.GetGridJsonWeiWai(queryJson, ref pagination),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
            };
            return Content(data.ToJson());
        }
		[HttpGet, HandlerAjaxOnly(false)]
        public ActionResult GetGridJsonWeiWaiByBB(Pagination pagination, string queryJson)
        {
            // Same paging shape, with rows from GetGridJsonWeiWaiByBB.
            var data = new
            {
                rows = App.GetGridJsonWeiWaiByBB(queryJson, ref pagination),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
            };
            return Content(data.ToJson());
        }
        [HttpGet, HandlerAjaxOnly(false)]
        public ActionResult GetSubGridJson(string POCode, string PORow, string WorkPoint, Pagination pagination)
        {
            // Child-grid rows for one order line, identified by POCode, PORow and WorkPoint, paged
            // like the main grids.
            var data = new
            {
                rows = App.GetSubGridJson(POCode, PORow, WorkPoint, ref pagination),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
            };
            return Content(data.ToJson());
        }
        [HttpGet, HandlerAjaxOnly(false)]
        public ActionResult GetSubGridJsonByWeiWai(string POCode, string PORow, string WorkPoint, Pagination pagination)
        {
            // Keyed like GetSubGridJson but read through GetSubGridJsonByWeiWai.
            var data = new
            {
                rows = App.GetSubGridJsonByWeiWai(POCode, PORow, WorkPoint, ref pagination),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
            };
            return Content(data.ToJson());
        }

        /// <summary>
        /// Index, Form2, IndexByBB and FormByYL only render the view named after the action, with
        /// no model.
        /// </summary>
        public ActionResult Index()
        {
            return View();
        }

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
		

        [HttpPost, HandlerAjaxOnly(false),ValidateAntiForgeryToken]
        public ActionResult SubmitForm(string POCode, string PORow, string keyValue, string WorkPoint, string IsEable)
        {
            // Any positive count from CreateItemLotNo counts as success; zero or a negative count
            // returns the fixed error message with no detail.
            int count = App.CreateItemLotNo(POCode, PORow, keyValue, WorkPoint, IsEable);
            if (count > 0)
            {
                return Success("生成成功！");
            }
            else
            {
                return Error("生成失败！");
            }
        }

        [HttpPost, HandlerAjaxOnly(false), ValidateAntiForgeryToken]
        public ActionResult BatchSubmitForm(string keyValue)
        {
            // keyValue goes to App unchanged; the reply follows the same positive-count rule as
            // SubmitForm.
            int count = App.BatchSubmitForm(keyValue);
            if (count > 0)
            {
                return Success("生成成功！");
            }
            else
            {
                return Error("生成失败！");
            }
        }

        [HttpPost, HandlerAjaxOnly(false), ValidateAntiForgeryToken]
        public ActionResult SubmitFormWeiWai(string OOCode, string Sequence, string keyValue, string WorkPoint, string IsEable)
        {
            // Keyed by OOCode and Sequence rather than POCode and PORow; the same positive-count
            // rule decides success.
            int count = App.SubmitFormWeiWai(OOCode, Sequence, keyValue, WorkPoint, IsEable);
            if (count > 0)
            {
                return Success("生成成功！");
            }
            else
            {
                return Error("生成失败！");
            }
        }

        [HttpGet, HandlerAjaxOnly(false)]
        public ActionResult GetSubGridJsonByCreate(string POCode, string PORow,
            string WorkPoint)
        {
            // Returns the whole table unpaged under the same rows key the paged actions use, but
            // without total, page or records.
            DataTable dt = App.GetSubGridJsonByCreate(POCode, PORow, WorkPoint);

            var data = new
            {
                rows = dt
            };
            return Content(data.ToJson());
        }

        [HttpGet, HandlerAjaxOnly(false)]
        public ActionResult GetSubGridJsonByCreateWeiWai(string OOCode, string Sequence,
          string WorkPoint)
        {
            // Same unpaged form as GetSubGridJsonByCreate, keyed by OOCode and Sequence.
            DataTable dt = App.GetSubGridJsonByCreateWeiWai(OOCode, Sequence, WorkPoint);

            var data = new
            {
                rows = dt
            };
            return Content(data.ToJson());
        }

        [HttpGet, HandlerAjaxOnly(false)]
        public ActionResult GetVendorLotNo(string InvCode, string WorkPoint)
        {
            // Only the first column of the first row is sent. App must return at least one row,
            // since an empty table makes Rows[0] throw.
            DataTable dt = App.GetVendorLotNo(InvCode, WorkPoint);
            var data = new
            {
                VendorLotNo = dt.Rows[0][0].ToString()
            };
            return Content(data.ToJson());
        }

        [HttpPost, HandlerAjaxOnly(false), ValidateAntiForgeryToken]
        public ActionResult DeleteItemLot(string keyValue, string WorkPoint)
        {
            // Drops the first and last character of each argument, so a five-character "[1,2]"
            // becomes "1,2". A value shorter than two characters makes Substring throw, and a null
            // value throws before App is called.
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            string err = App.DeleteItemLot(keyValue, WorkPoint);
            // App reports failure through a message string: null, empty or whitespace means the
            // delete succeeded, and anything else is shown as the error.
            if (string.IsNullOrWhiteSpace(err))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(err);
            }

        }
        private string GetUrlPath()
        {
            // Cuts the absolute request URL after its last slash, so a URL ending
            // .../KBSSRM/CreateItemLot/PrintItemLot gives .../KBSSRM/CreateItemLot/.
            // IsCheckInstall and PrintTemp/ are then addressed beside the current action.
            string strPath = Request.Url.ToString();

            int index = strPath.LastIndexOf("/");
            strPath = strPath.Substring(0, index + 1);

            return strPath;
        }

        private static string BuildInClause(string values, string prefix, List<SqlParameter> parameters)
        {
            string[] items = values.TrimEnd(',').Split(',');
            List<string> names = new List<string>();
            for (int i = 0; i < items.Length; i++)
            {
                string name = "@" + prefix + i;
                names.Add(name);
                parameters.Add(new SqlParameter(name, items[i].Trim().Trim('\'', '"')));
            }
            return string.Join(",", names);
        }

        private void SetCookieAndURL(PrintJson pJson)
        {

            // Reset first, so a value left from an earlier call cannot report an install that this
            // cookie does not have.
            bIsInstallPrintControl = false;
            strPrintControlCookie = "";

            HttpCookie cookie = Request.Cookies["InstallPrintControl"];
            if (cookie != null)
            {
                strPrintControlCookie = cookie.Value.ToString();

                // Any row for the cookie counts, however old its LastAccessTime is; the 30-second
                // freshness test lives only in IsCheckInstall.
                string strSql = "Select * From sys_SRM_CheckInstall Where Cookie = @Cookie";
                SqlParameter[] parameters = {
                                                new SqlParameter("Cookie", strPrintControlCookie)
                                            };
                using (SqlDataReader dr = DbHelper.ExecuteReader(DbHelper.ConnectionString, CommandType.Text, strSql.ToString(), parameters))
                {
                    if (dr.Read())
                    {
                        bIsInstallPrintControl = true;

                    }
                    dr.Close();
                }

                // The existing cookie is re-sent with a new ten-year expiry on every print, so it
                // keeps renewing while printing is in use.
                cookie.Expires = DateTime.Now.AddYears(10);
                Response.SetCookie(cookie);

            }
            else
            {
                // A browser without the cookie gets a new GUID. No row exists for it yet, so this
                // print reports the control as not installed.
                strPrintControlCookie = System.Guid.NewGuid().ToString();
                cookie = new HttpCookie("InstallPrintControl", strPrintControlCookie);
                cookie.Expires = DateTime.Now.AddYears(10);
                Response.Cookies.Add(cookie);

            }
            // PrintJson receives the cookie value together with the IsCheckInstall URL, built from
            // the current controller path.
            string filePath = GetUrlPath() + "IsCheckInstall";

            pJson.SetCookieAndURL(strPrintControlCookie, filePath);
        }

        [HttpPost, HandlerAjaxOnly(false)]
        public ActionResult PrintItemLot(string keyValue, string WorkPoint, string Type)
        {
            // Same outer-character stripping as DeleteItemLot, applied to both the id list and the
            // work point.
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);

            // The template is mapped from the site root, while "./PrintTemp" is mapped relative to
            // the current request path. GetUrlPath later builds the matching URL for the file
            // ShowReport names.
            string reportTemplateFile = Server.MapPath("/ReportFile/") + "lot.fr3";
            PrintJson pJson = new PrintJson(Server.MapPath("./PrintTemp"), reportTemplateFile);

            pJson.CheckRegister("Example Company Ltd.", "REGISTRATION-KEY-PLACEHOLDER");

            //检查是不是已经安装插件
            SetCookieAndURL(pJson);

            // Ids become @ID0, @ID1 and so on. WorkPoint, with commas trimmed from both ends, is a
            // single parameter, so IN (@WorkPoint) compares against that one value.
            List<SqlParameter> parameters = new List<SqlParameter>();
            string idList = BuildInClause(keyValue, "ID", parameters);
            parameters.Add(new SqlParameter("@WorkPoint", WorkPoint.Trim(',')));

            String strSQL = "";
            // Type "1" reads the lots through ICSPurchaseOrder and Type "2" through
            // ICSOutsourcingOrder; any other value leaves strSQL empty.
            if (Type == "1")
            {
                // Each selected lot is joined to its detail row, order line, inventory,
                // batch-enabled warehouse, vendor, ASN detail and container, and DISTINCT removes
                // repeats the joins create. Subquery c1 ranks ICSWareHouseLotInfo rows with
                // quantity above zero per InvCode and WorkPoint by MTIME, and keeps rank 1, the
                // earliest, for LocationCode. erweima joins VenCode, InvCode, quantity, unit plus
                // BatchCode, product date and LotNo into NVARCHAR(100); under default SQL Server
                // null handling, one NULL part makes it NULL. exprdate is ProductDate plus
                // EffectiveDays days.
                strSQL =
            "SELECT distinct b.ExtensionID,a.InvCode,a.LotNo AS QRLotNo,b.POCode,CONVERT(varchar(100),b.CreateDateTime, 23) PODate,g.BatchCode,a.Quantity,c.InvName,\r\nc.InvStd,\r\nc.ClassName,c.InvDesc,\r\nb.VenCode,h.VenName,c.InvUnit,f.WarehouseName,\r\na.LotNO AS QRLotNo,CONVERT(varchar(100), a.ProductDate, 23) as PRODUCTDATE,CONVERT(varchar(100), b.PlanArriveDate, 23) as PreArriveDate\r\n,CAST(b.VenCode+'_'+a.InvCode+'_'+CAST(a.Quantity AS  NVARCHAR(20))+'_'+c.InvUnit+g.BatchCode+'_'+CONVERT(varchar(100), a.ProductDate, 23)+'_' +a.LotNo AS NVARCHAR(100)) AS erweima\r\n,a.EATTRIBUTE2,a.EATTRIBUTE3,CONVERT(varchar(100),dateadd(day,c.EffectiveDays,a.ProductDate), 23) AS exprdate,i.asnCode,b.EATTRIBUTE3 as DXEATTRIBUTE3\r\n,a.EATTRIBUTE4 as DXEATTRIBUTE4,b.EATTRIBUTE4 as PODXEATTRIBUTE4,c1.LocationCode\r\n,c.EATTRIBUTE11,c.EATTRIBUTE12,c.EATTRIBUTE13,c.EATTRIBUTE14,c.EATTRIBUTE15\r\n,c.EATTRIBUTE16,c.EATTRIBUTE17,c.EATTRIBUTE18, \r\nCASE WHEN c.EATTRIBUTE19='1'THEN'食品级物料'WHEN  c.EATTRIBUTE19='0'THEN'非食品级物料' END EATTRIBUTE19,ISNULL(a.EATTRIBUTE6,'') as isSJBGInvCode,a.EATTRIBUTE8, CASE WHEN  c.InvIQC='0' THEN '免'ELSE  '' END AS InvIQC,k.ContainerCode\r\nFROM dbo.ICSInventoryLot a \r\nleft join ICSExtension g on a.ExtensionID=g.ID and a.WorkPoint=g.WorkPoint\r\nleft join ICSInventoryLotDetail e on a.lotNo=e.LotNo and a.WorkPoint=e.WorkPoint\r\nLEFT JOIN dbo.ICSPurchaseOrder b ON b.POCode=e.TransCode AND b.Sequence=e.TransSequence AND a.WorkPoint=b.WorkPoint\r\nLEFT JOIN dbo.ICSInventory c ON a.InvCode=c.InvCode AND a.WorkPoint=c.WorkPoint\r\nleft join dbo.ICSInventoryBatchEnable d on c.InvCode=d.InvCode and c.WorkPoint=d.WorkPoint AND d.BatchEnable=1\r\nleft join ICSWarehouse f on d.WHCode=f.WarehouseCode and d.WorkPoint=f.WorkPoint\r\nleft join ICSVendor h on b.VenCode=h.VenCode and b.WorkPoint=h.WorkPoint\r\nLEFT JOIN icsasndetail i ON a.lotNO=i.LotNO AND a.workPoint=i.workPoint\r\nLEFT JOIN dbo.ICSContainerLot j ON a. lotno=j.LotNo AND a. WorkPoint=j. WorkPoint\r\nLEFT JOIN dbo.IcSContainer k ON j.ContainerID=k.ID AND j. WorkPoint=k.WorkPoint\r\nLEFT JOIN (\r\n\tSELECT\r\n    InvCode,\r\n    WarehouseCode,\r\n    LocationCode,\r\n    MTIME,\r\n    WorkPoint,\r\n    new_index\r\nFROM\r\n    (\r\n        SELECT\r\n            b.InvCode,\r\n            b.WarehouseCode,\r\n            b.LocationCode,\r\n            b.MTIME,\r\n            b.WorkPoint,\r\n            ROW_NUMBER() OVER (\r\n                PARTITION BY b.InvCode, b.WorkPoint\r\n                ORDER BY b.MTIME ASC\r\n            ) AS new_index\r\n        FROM\r\n            ICSWareHouseLotInfo b WITH (NOLOCK)\r\n        WHERE\r\n            b.quantity > 0\r\n    ) AS subquery\r\nWHERE\r\n    new_index = 1\r\n) c1 ON c1.invcode = a.invcode AND c1.WorkPoint = a.WorkPoint\r\nLEFT JOIN (\r\n\tSELECT\r\n    InvCode,\r\n    WarehouseCode,\r\n    LocationCode,\r\n    MTIME,\r\n    WorkPoint\r\nFROM\r\n    (\r\n        SELECT\r\n            b.InvCode,\r\n            b.WarehouseCode,\r\n            b.LocationCode,\r\n            b.MTIME,\r\n            b.WorkPoint\r\n        FROM dbo.ICSWarehouse a\r\n\t    LEFT JOIN dbo.ICSWareHouseLotInfo b ON a.WarehouseCode=b.WarehouseCode AND a.WorkPoint=b.WorkPoint\r\n        WHERE\r\n            b.quantity > 0\r\n\t\t\tand a.WarehouseCode='YL020'\r\n    ) AS subquery\r\n) c2 ON c2.invcode = a.invcode AND c2.WorkPoint = a.WorkPoint\r\nwhere  a.ID IN (" + idList + ") and a.WorkPoint in (@WorkPoint)";
            }
            if (Type == "2")
            {
                // Same report columns as Type "1", except the order number comes from OOCode
                // aliased as POCode and the ASN code comes from ICSOASNDetail. It adds NKSM, a
                // tilde-separated string of InvCode, two blanks, OOCode, a blank and VenName, and
                // has no EATTRIBUTE2 column.
                strSQL =
            "SELECT distinct b.ExtensionID,a.InvCode,a.LotNo AS QRLotNo,b.OOCode as POCode,CONVERT(varchar(100),b.CreateDateTime, 23) PODate,g.BatchCode,a.Quantity,c.InvName,\r\nc.InvStd,\r\nc.ClassName,c.InvDesc,\r\nb.VenCode,h.VenName,c.InvUnit,f.WarehouseName,\r\na.LotNO AS QRLotNo,CONVERT(varchar(100), a.ProductDate, 23) as PRODUCTDATE,CONVERT(varchar(100), b.PlanArriveDate, 23) as PreArriveDate\r\n,CAST(b.VenCode+'_'+a.InvCode+'_'+CAST(a.Quantity AS  NVARCHAR(20))+'_'+c.InvUnit+g.BatchCode+'_'+CONVERT(varchar(100), a.ProductDate, 23)+'_' +a.LotNo AS NVARCHAR(100)) AS erweima\r\n,a.EATTRIBUTE3,CONVERT(varchar(100),dateadd(day,c.EffectiveDays,a.ProductDate), 23) AS exprdate,i.OASNCode as asnCode,b.EATTRIBUTE3 as DXEATTRIBUTE3\r\n,a.EATTRIBUTE4 as DXEATTRIBUTE4,b.EATTRIBUTE4 as PODXEATTRIBUTE4,c1.LocationCode,\r\nc.EATTRIBUTE11,c.EATTRIBUTE12,c.EATTRIBUTE13,c.EATTRIBUTE14,c.EATTRIBUTE15\r\n,c.EATTRIBUTE16,c.EATTRIBUTE17,c.EATTRIBUTE18, \r\nCASE WHEN c.EATTRIBUTE19='1'THEN'食品级物料'WHEN  c.EATTRIBUTE19='0'THEN'非食品级物料' END EATTRIBUTE19,ISNULL(a.EATTRIBUTE6,'') as isSJBGInvCode,a.EATTRIBUTE8, CASE WHEN  c.InvIQC='0' THEN '免'ELSE  '' END AS InvIQC\r\n,a.InvCode+'~'+' '+'~'+' '+'~'+b.OOCode+'~'+' '+'~'+h.VenName as NKSM,k.ContainerCode\r\nFROM dbo.ICSInventoryLot a \r\nleft join ICSExtension g on a.ExtensionID=g.ID and a.WorkPoint=g.WorkPoint\r\nleft join ICSInventoryLotDetail e on a.lotNo=e.LotNo and a.WorkPoint=e.WorkPoint\r\nLEFT JOIN dbo.ICSOutsourcingOrder b ON b.OOCode=e.TransCode AND b.Sequence=e.TransSequence AND a.WorkPoint=b.WorkPoint\r\nLEFT JOIN dbo.ICSInventory c ON a.InvCode=c.InvCode AND a.WorkPoint=c.WorkPoint\r\nleft join dbo.ICSInventoryBatchEnable d on c.InvCode=d.InvCode and c.WorkPoint=d.WorkPoint AND d.BatchEnable=1\r\nleft join ICSWarehouse f on d.WHCode=f.WarehouseCode and d.WorkPoint=f.WorkPoint\r\nleft join ICSVendor h on b.VenCode=h.VenCode and b.WorkPoint=h.WorkPoint\r\nLEFT JOIN ICSOASNDetail i ON a.lotNO=i.LotNO AND a.workPoint=i.workPoint\r\nLEFT JOIN dbo.ICSContainerLot j ON a. lotno=j.LotNo AND a. WorkPoint=j. WorkPoint\r\nLEFT JOIN dbo.IcSContainer k ON j.ContainerID=k.ID AND j. WorkPoint=k.WorkPoint\r\nLEFT JOIN (\r\n\tSELECT\r\n    InvCode,\r\n    WarehouseCode,\r\n    LocationCode,\r\n    MTIME,\r\n    WorkPoint,\r\n    new_index\r\nFROM\r\n    (\r\n        SELECT\r\n            b.InvCode,\r\n            b.WarehouseCode,\r\n            b.LocationCode,\r\n            b.MTIME,\r\n            b.WorkPoint,\r\n            ROW_NUMBER() OVER (\r\n                PARTITION BY b.InvCode, b.WorkPoint\r\n                ORDER BY b.MTIME ASC\r\n            ) AS new_index\r\n        FROM\r\n            ICSWareHouseLotInfo b WITH (NOLOCK)\r\n        WHERE\r\n            b.quantity > 0\r\n    ) AS subquery\r\nWHERE\r\n    new_index = 1\r\n) c1 ON c1.invcode = a.invcode\r\nAND c1.WorkPoint = a.WorkPoint\r\nwhere  a.ID IN (" + idList + ") and a.WorkPoint in (@WorkPoint)";
            }
            DataTable dtMain = DbHelper.ExecuteTable(DbHelper.ConnectionString, CommandType.Text, strSQL, true, parameters.ToArray());
            // ShowReport receives the lot rows and returns a file name, which is appended to the
            // PrintTemp URL below.
            string fileName = pJson.ShowReport(dtMain);

            string urlPath = GetUrlPath() + "PrintTemp/";

            string strPath = urlPath + fileName;
            // The browser receives the full file URL only in the form produced by
            // PrintFunction.EnBase64.
            strPrintData = PrintFunction.EnBase64(strPath);

            // Copies the install flag and cookie that SetCookieAndURL set earlier in this request.
            var data = new { PrintData = strPrintData,IsInstallPrintControl=bIsInstallPrintControl,PrintControlCookie=strPrintControlCookie  };
            // A fresh parameter list gives the update command its own SqlParameter objects, since
            // one SqlParameter cannot sit in two commands' collections at once.
            List<SqlParameter> printTimeParameters = new List<SqlParameter>();
            string printTimeIdList = BuildInClause(keyValue, "ID", printTimeParameters);
            printTimeParameters.Add(new SqlParameter("@WorkPoint", WorkPoint.TrimEnd(',')));
            // Counts each print: a NULL PrintTimes becomes 1 and 3 becomes 4, LastPrintUser is
            // blanked, and LastPrintTime takes the database server's time. It runs only after the
            // query and ShowReport have returned, so an exception before this point leaves the
            // counters unchanged.
            string strPrintTimeSql = @"UPDATE dbo.ICSInventoryLot 
                            SET PrintTimes=ISNULL(PrintTimes,0)+1,
                            LastPrintUser='',
                            LastPrintTime=GETDATE()
                            WHERE ID IN (" + printTimeIdList + ") and WorkPoint in (@WorkPoint)"; 
            SqlHelper.ExecuteNonQuery(strPrintTimeSql, printTimeParameters.ToArray());

            return Content(data.ToJson());
        }

        [HttpPost, HandlerAjaxOnly(false)]
        public ActionResult PrintPurchaseOrder(string keyValue, string Type)
        {
            // The work point comes from the logged-in operator, not from the request as in
            // PrintItemLot.
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;  //获取当前登录工作地点
            string strSql = string.Empty;
            DataTable dtMain = null;

            // Only keyValue is stripped of its outer characters, because the work point does not
            // come from the request here.
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            string reportTemplateFile = Server.MapPath("/ReportFile/") + "PurchaseOrder.fr3";

            PrintJson pJson = new PrintJson(Server.MapPath("./PrintTemp"), reportTemplateFile);

            pJson.CheckRegister("Example Company Ltd.", "REGISTRATION-KEY-PLACEHOLDER");

            // Both branches below alias their order column as POCode, the name handed to
            // MasterOptions, and both use the same PurchaseOrder.fr3 template.
            pJson.MasterOptions(1, "POCode", false);

            //检查是不是已经安装插件
            SetCookieAndURL(pJson);

            // Two lists with identical contents, because master and detail run as separate
            // commands and each needs its own SqlParameter objects; both name the codes @Code0,
            // @Code1 and so on.
            List<SqlParameter> mainParameters = new List<SqlParameter> { new SqlParameter("@WorkPoint", WorkPoint.TrimEnd(',')) };
            string mainCodeList = BuildInClause(keyValue, "Code", mainParameters);
            List<SqlParameter> detailParameters = new List<SqlParameter> { new SqlParameter("@WorkPoint", WorkPoint.TrimEnd(',')) };
            string detailCodeList = BuildInClause(keyValue, "Code", detailParameters);

            // Type "1" prints purchase orders; every other value, not only "2", falls to the
            // outsourcing branch.
            if (Type == "1")
            {
                // Master rows: one per order, with the vendor name and the creator's real name
                // from sys_srm_user matched on account and work point.
                strSql = @"SELECT DISTINCT POCode,a.VenCode,VenName,a.CreateDateTime,CreatePerson,c.F_RealName
                              FROM dbo.ICSPurchaseOrder a
                              LEFT JOIN ICSVendor b ON a.VenCode = b.VenCode AND a.WorkPoint = b.WorkPoint
							  LEFT JOIN sys_srm_user c ON a.CreatePerson=c.F_account AND a.workpoint=c.F_location
                              WHERE POCode IN (" + mainCodeList + ") and a.WorkPoint=@WorkPoint";

                dtMain = DbHelper.ExecuteTable(DbHelper.ConnectionString, CommandType.Text, strSql, true, mainParameters.ToArray());


                // Detail rows: TaxPrice is UnitPrice times Quantity cast to DECIMAL(18,4), e.g.
                // 2.5 × 4 = 10.0000. The ORDER BY converts Sequence to numeric(4,0) and then to
                // int, so "10" sorts after "9". A Sequence that is not numeric or has more than
                // four digits makes the conversion fail.
                strSql = @" SELECT a.InvCode,b.INVNAME,b.INVSTD,b.InvUnit,a.Quantity,a.UnitPrice,
                       CAST(a.UnitPrice*a.Quantity AS DECIMAL(18,4)) AS TaxPrice,a.PlanArriveDate
                      ,a.Sequence,a.POCode
                       FROM dbo.ICSPurchaseOrder a 
                       LEFT JOIN dbo.ICSINVENTORY b ON a.InvCode=b.INVCODE AND a.WorkPoint=b.WorkPoint
                       WHERE a.POCode IN (" + detailCodeList + @") and a.WorkPoint=@WorkPoint
					   	   ORDER BY CONVERT(int,convert(numeric(4,0),a.Sequence ))";
            }
            else
            {
                strSql = @"  SELECT DISTINCT a.OOCode as POCode ,a.VenCode,VenName,a.CreateDateTime,CreatePerson,c.F_RealName
                              FROM dbo.ICSOutsourcingOrder a
                              LEFT JOIN ICSVendor b ON a.VenCode = b.VenCode AND a.WorkPoint = b.WorkPoint
							  LEFT JOIN sys_srm_user c ON a.CreatePerson=c.F_account AND a.workpoint=c.F_location
                              WHERE OOCode IN (" + mainCodeList + ") and a.WorkPoint=@WorkPoint";

                dtMain = DbHelper.ExecuteTable(DbHelper.ConnectionString, CommandType.Text, strSql, true, mainParameters.ToArray());

                strSql = @" SELECT a.InvCode,b.INVNAME,b.INVSTD,b.InvUnit,a.Quantity,a.UnitPrice,
                       CAST(a.UnitPrice*a.Quantity AS DECIMAL(18,4)) AS TaxPrice,a.PlanArriveDate
                      ,a.Sequence,a.OOCode as POCode
                       FROM dbo.ICSOutsourcingOrder a 
                       LEFT JOIN dbo.ICSINVENTORY b ON a.InvCode=b.INVCODE AND a.WorkPoint=b.WorkPoint
                       WHERE a.OOCode IN (" + detailCodeList + @") and a.WorkPoint=@WorkPoint
					   	   ORDER BY CONVERT(int,convert(numeric(4,0),a.Sequence ))";
            }

            // Whichever detail query the branch chose runs here, with its own parameter list.
            DataTable dt = DbHelper.ExecuteTable(DbHelper.ConnectionString, CommandType.Text, strSql, true, detailParameters.ToArray());

            // Master and detail tables go to ShowReport together; unlike PrintItemLot, no print
            // counters are updated.
            string fileName = pJson.ShowReport(dtMain, dt);

            string urlPath = GetUrlPath() + "PrintTemp/";

            string strPath = urlPath + fileName;
            strPrintData = PrintFunction.EnBase64(strPath);

            var data = new { PrintData = strPrintData, IsInstallPrintControl = bIsInstallPrintControl, PrintControlCookie = strPrintControlCookie };

            return Content(data.ToJson());
        }

        private void WriteLog(string strMessage)
        {
            // The log file sits in the folder of the current request path, not at a fixed site
            // location.
            string filePath = Server.MapPath("./Cookie_Log.txt");

            StreamWriter fs = null;

            // The message is written as one line, to a newly created file or appended to an
            // existing one. Any I/O error is swallowed, so a failed log write never fails the
            // request, and finally closes whatever writer was opened.
            try
            {
                if (!System.IO.File.Exists(filePath))
                {
                    fs = System.IO.File.CreateText(filePath);
                }
                else
                {
                    fs = System.IO.File.AppendText(filePath);
                }

                fs.WriteLine(strMessage);
            }
            catch
            {
            }
            finally
            {
                if (fs != null) fs.Close();
            }
        }

        /// <summary>
        /// Insert-or-update on sys_SRM_CheckInstall. GetLastAccessTime is called only to learn
        /// whether a row for the cookie exists; the time it returns is ignored.
        /// </summary>
        private void UpdateCheckInstall(string strCookie)
        {
            bool bIsExist = false;

            GetLastAccessTime(strCookie, ref bIsExist);


            string strSql = "";

            SqlParameter[] parameters = {
                                                new SqlParameter("Cookie", strCookie)
                                            };
            // An existing row gets LastAccessTime refreshed to the server time; a new cookie gets
            // a row stamped the same way, which IsCheckInstall then reads.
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

            DbHelper.ExecuteNonQuery(DbHelper.ConnectionString, CommandType.Text, strSql.ToString(), parameters);
        }

        /// <summary>
        /// Lenient conversion: DBNull, null, and any value Convert.ToDateTime rejects (e.g. "abc")
        /// all become DateTime.MinValue instead of throwing.
        /// </summary>
        public DateTime ToDateTime(Object SrcValue)
        {
            if (Convert.IsDBNull(SrcValue))
                return DateTime.MinValue;
            try
            {
                return Convert.ToDateTime(SrcValue);
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Reads the first matching row only. With no row it returns DateTime.MinValue and sets
        /// bIsExist false, so callers must test the flag rather than the date.
        /// </summary>
        private DateTime GetLastAccessTime(string strCookie, ref bool bIsExist)
        {
            DateTime dtRet = DateTime.MinValue;
            bIsExist = false;

            string strSql = "Select * From sys_SRM_CheckInstall Where Cookie = @Cookie";
            SqlParameter[] parameters = {
                                                new SqlParameter("Cookie", strCookie)
                                            };
            using (SqlDataReader dr = DbHelper.ExecuteReader(DbHelper.ConnectionString, CommandType.Text, strSql.ToString(), parameters))
            {
                if (dr.Read())
                {
                    dtRet = ToDateTime(dr["LastAccessTime"]);
                    bIsExist = true;
                }
                dr.Close();
            }
            return dtRet;
        }

        /// <summary>
        /// Same two modes as the public IsCheckInstall, but the value to check comes from the
        /// checkInstall argument instead of the query string.
        /// </summary>
        [HttpGet, HandlerAjaxOnly(false)]
        private ActionResult IsCheckInstall(string checkInstall)
        {
            string strMsg = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss 访问，");

            if (Request.QueryString["cookie"] != null)
            {
                string strCookie = Request.QueryString["cookie"].ToString();
                UpdateCheckInstall(strCookie);

                strMsg += "上传的cookie:" + strCookie;

            }
            else if (checkInstall != null)
            {
                string strCookie = checkInstall;
                string strRet = "PrintControlInstall";

                bool bIsExist = false;
                DateTime dt = GetLastAccessTime(strCookie, ref bIsExist);

                if (!bIsExist || dt.AddSeconds(30) < DateTime.Now)
                {
                    strRet = "NOT";
                }

                Response.Clear();
                Response.Write(strRet);

                strMsg += "检测安装的值:" + strCookie;
            }
            WriteLog(strMsg);
            return null;
        }

        /// <summary>
        /// Install-check endpoint with two modes chosen by the query string. "cookie" records or
        /// refreshes that cookie's row through UpdateCheckInstall. Otherwise "checkInstall" writes
        /// "PrintControlInstall" or "NOT" straight to the response. With neither parameter, only
        /// the log line is written.
        /// </summary>
        [HttpGet, HandlerAjaxOnly(false)]
        public ActionResult IsCheckInstall()
        {
            // Every request is logged with its local time, whichever mode ran.
            string strMsg = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss 访问，");

            if (Request.QueryString["cookie"] != null)
            {
                string strCookie = Request.QueryString["cookie"].ToString();
                UpdateCheckInstall(strCookie);

                strMsg += "上传的cookie:" + strCookie;

            }
            else if (Request.QueryString["checkInstall"] != null)
            {
                string strCookie = Request.QueryString["checkInstall"];
                string strRet = "PrintControlInstall";

                bool bIsExist = false;
                DateTime dt = GetLastAccessTime(strCookie, ref bIsExist);

                // The check passes only when the row exists and was refreshed within the last 30
                // seconds. A last access 10 s ago gives "PrintControlInstall"; 40 s ago, or no
                // row, gives "NOT".
                if (!bIsExist || dt.AddSeconds(30) < DateTime.Now)
                {
                    strRet = "NOT";
                }

                // Clear drops anything already buffered, so the body holds only the plain answer
                // word.
                Response.Clear();
                Response.Write(strRet);

                strMsg += "检测安装的值:" + strCookie;
            }
            WriteLog(strMsg);
            // Returning null leaves the response as written above; MVC treats a null result as
            // empty and adds nothing.
            return null;
        }


		[HttpGet]
        public ActionResult SelectICSExtensionEnable(string BeginTime,string EndTime)
        {
            // Date-range lookup passed straight to App; the table is serialised directly, with no
            // rows wrapper.
            DataTable dt = App.SelectICSExtensionEnable(BeginTime,EndTime);
		     return Content(dt.ToJson());
        }

        [HttpGet]
        public ActionResult SelectICSInventoryEnable(string BeginTime)
        {
            DataTable dt = App.SelectICSInventoryEnable(BeginTime);
		     return Content(dt.ToJson());

        }

		[HttpGet]
        public ActionResult SelectICSColumnEnableForLotEnable(string WorkPoint)
        {
            // Work-point lookup serialised directly from App's table.
            DataTable dt = App.SelectICSColumnEnableForLotEnable(WorkPoint);
		     return Content(dt.ToJson());
            
        }


        /// <summary>
        /// No verb attribute, so this action and the other attribute-less ones below answer any
        /// HTTP method; App's result is serialised as it is.
        /// </summary>
        public ActionResult GetQiSetNum(string keyValue)
        {
            object obj = App.GetQiSetNum(keyValue);
            return Content(obj.ToJson());
            
        }

        [HttpGet, HandlerAjaxOnly(false)]
        public ActionResult GetInventoryIsEnable(string InvCode, string WorkPoint)
        {
            DataTable dt = App.GetInventoryIsEnable(InvCode, WorkPoint);
            // Same first-cell rule as GetVendorLotNo: App must return at least one row, or Rows[0]
            // throws.
            var data = new
            {
                InventoryIsEnable = dt.Rows[0][0].ToString()
            };
            return Content(data.ToJson());
        }

		 [HttpGet]
        public ActionResult GetInvBatchEnable(string InvCode)
        {
            DataTable dt = App.GetInvBatchEnable(InvCode);
			 return Content(dt.ToJson());
        }

        [HttpGet]
        public ActionResult GetInvBatchCardControl(string InvCode, string BatchCode, string PRODUCTDATE)
        {
            // App's bool for the item, batch and production date is returned under the name isOut.
            bool flag = App.GetInvBatchCardControl(InvCode, BatchCode, PRODUCTDATE);
            var obj = new
            {
                isOut = flag
            };
			 return Content(obj.ToJson());
            
        }

        public ActionResult GetWWComplete(string BeginTime, string EndTime)
        {
            // Date-range lookup serialised directly from App's table.
            DataTable dt = App.GetWWComplete(BeginTime, EndTime);
            return Content(dt.ToJson());
             
        }

        [HttpGet, HandlerAjaxOnly(false)]
        public ActionResult GetLoadShowForColumn(string WorkPoint)
        {
            // App's table is wrapped as rows, unpaged, like the create sub-grids.
            DataTable dt = App.GetLoadShowForColumn(WorkPoint);
            var data = new
            {
                rows = dt
            };
            return Content(data.ToJson());
        }

        public ActionResult ISPOBack()
        {
            // The action reads no input; App's message string is returned under mess.
            string mess = App.ISPOBack();
            var obj = new
            {
                mess = mess
            };
            return Content(obj.ToJson());
        }

        public ActionResult ISEableDDSX(string VenCode,string InvCode,string WorkPoint,string PODate,string POCode,string Sequence)
        {
            // All six arguments pass through unchanged; the reply carries App's message under
            // mess.
            string mess = App.ISEableDDSX(VenCode, InvCode, WorkPoint, PODate, POCode,Sequence);
            var obj = new
            {
                mess = mess
            };
            return Content(obj.ToJson());
        }

        [HttpGet]
        public ActionResult SeachCreateLotOrderByPO()
        {
            DataTable dt = App.SeachCreateLotOrderByPO();
			 return Content(dt.ToJson());
        }

        [HttpGet]
        public ActionResult SeachCreateLotOrderByOO()
        {
            DataTable dt = App.SeachCreateLotOrderByOO();
			 return Content(dt.ToJson());
            
        }

        public ActionResult SeachPoArriveDate(string Code,string Row,string Type)
        {
           // App's bool for the given Code, Row and Type is returned under isOut.
           bool isOut = App.SeachPoArriveDate(Code,Row, Type);

		   
		   var obj = new
            {
                isOut =isOut
            };
		   
		   return Content(obj.ToJson());
        }

    }
}
