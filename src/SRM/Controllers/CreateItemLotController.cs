/*
 * Serves the SRM pages that generate, list, delete and print lot QR codes for purchase orders and
 * outsourcing orders, and the checks those pages run before generating or printing. Most actions
 * pass their arguments to a CreateItemLotApp instance and serialize the returned table, count or
 * flag to JSON. Grid actions pass a Pagination by reference so the totals it carries back can be
 * sent beside the rows. The two print actions build their SQL here, render a report file through
 * PrintJson, and return the file's Base64-encoded URL together with the print-control cookie state
 * set by SetCookieAndURL. The URL given to PrintJson points at IsCheckInstall, which records
 * cookie heartbeats in sys_SRM_CheckInstall and answers whether one arrived in the last 30
 * seconds.
 */
using AlviZo.Application;
using System;
using System.Web;
using System.Web.Mvc;
using AlviZo.Code;
using AlviZo.Web;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using AlviZo.Web.Controllers;
using AlviZo.Data.Extensions;

namespace AlviZo.Web.Areas.SRM.Controllers
{
    public class CreateItemLotController : ControllerBase
    {
        /// <summary>
        /// Application-layer instance created with the controller; the grid, generate, delete and
        /// validation actions all go through it, while the print and install-check code talks to
        /// DbHelper and SqlHelper directly.
        /// </summary>
        CreateItemLotApp App = new CreateItemLotApp();
        /// <summary>
        /// Set by the print actions to the Base64 text of the generated report's URL and copied
        /// into their JSON reply.
        /// </summary>
        protected string strPrintData;
        /// <summary>
        /// Reset to false at the start of SetCookieAndURL and raised to true only when the
        /// browser's InstallPrintControl cookie already has a row in sys_SRM_CheckInstall.
        /// </summary>
        protected bool bIsInstallPrintControl = true;
        /// <summary>
        /// The InstallPrintControl cookie value, either read from the request or a new GUID, which
        /// is returned to the page alongside the print data.
        /// </summary>
        protected string strPrintControlCookie = "";
        /// <summary>
        /// 获取明细表
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJson(Pagination pagination, string queryJson)
        {
            // App fills one page of rows and writes total, page and records back into pagination,
            // which is why it is passed by ref and read only after the call returns.
            DataTable dtData = App.GetGridJson(queryJson, ref pagination);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dtData,
            };
            return Content(jsonData.ToJson());
        }

        /// <summary>
        /// 获取明细表(部分生成)
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJsonByBB(Pagination pagination, string queryJson)
        {
            // Same paging contract as GetGridJson; only the App query behind it differs.
            DataTable dtData = App.GetGridJsonByBB(queryJson, ref pagination);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dtData,
            };
            return Content(jsonData.ToJson());
        }

        /// <summary>
        /// 获取明细表
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJsonWeiWai(Pagination pagination, string queryJson)
        {
            // Outsourcing counterpart of GetGridJson, with the same by-ref paging contract.
            DataTable dtData = App.GetGridJsonWeiWai(queryJson, ref pagination);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dtData,
            };
            return Content(jsonData.ToJson());
        }

        /// <summary>
        /// 获取明细表(部分生成)
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJsonWeiWaiByBB(Pagination pagination, string queryJson)
        {
            // Outsourcing counterpart of GetGridJsonByBB; pagination is again updated in place
            // before its fields are copied out.
            DataTable dtData = App.GetGridJsonWeiWaiByBB(queryJson, ref pagination);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dtData,
            };
            return Content(jsonData.ToJson());
        }

        /// <summary>
        /// 根据单号取值
        /// </summary>
        /// <param name="POCode"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSubGridJson(string POCode, string PORow,string WorkPoint, Pagination pagination)
        {
            // Order number, order row and work point narrow the detail rows, and pagination is
            // updated in place as in the grid actions.
            DataTable dtData = App.GetSubGridJson(POCode, PORow, WorkPoint, ref pagination);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dtData,
            };
            return Content(jsonData.ToJson());
        }

        /// <summary>
        /// 根据单号取值(委外)
        /// </summary>
        /// <param name="POCode"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSubGridJsonByWeiWai(string POCode, string PORow, string WorkPoint, Pagination pagination)
        {
            // Outsourcing version of GetSubGridJson; the same three keys and the same paging
            // contract apply.
            DataTable dtData = App.GetSubGridJsonByWeiWai(POCode, PORow, WorkPoint, ref pagination);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dtData,
            };
            return Content(jsonData.ToJson());
        }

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


        /// <summary>
        /// 保存数据
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitForm(string POCode,string PORow,string keyValue, string WorkPoint, string IsEable)
        {
            // A positive count from App is treated as success; zero or a negative value reports
            // failure, so App must return how many records it created.
            int result = App.CreateItemLotNo(POCode, PORow, keyValue, WorkPoint, IsEable);
            if (result > 0)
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
            // keyValue is passed through unchanged, and success again means App returned a count
            // above zero.
            int result = App.BatchSubmitForm(keyValue);
            if (result > 0)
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
        public ActionResult SubmitFormWeiWai(string OOCode, string Sequence, string keyValue, string WorkPoint, string IsEable)
        {
            // Outsourcing generation keyed by order code and Sequence; the same count-above-zero
            // rule decides the reply.
            int result = App.SubmitFormWeiWai(OOCode, Sequence, keyValue, WorkPoint, IsEable);
            if (result > 0)
            {
                return Success("生成成功！");
            }
            else
            {
                return Error("生成失败！");
            }
        }

        /// <summary>
        /// 根据采购单 取二维码表值
        /// </summary>
        /// <param name="POCode"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSubGridJsonByCreate(string POCode,string PORow, string WorkPoint)
        {
            // Unpaged, so the reply holds only rows, with no total, page or records fields.
            DataTable dtData = App.GetSubGridJsonByCreate(POCode, PORow, WorkPoint);
            var jsonData = new
            {
                rows = dtData,
            };
            return Content(jsonData.ToJson());
        }

        /// <summary> 
        /// 委外 根据采购单取 二维码表值
        /// </summary>
        /// <param name="POCode"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSubGridJsonByCreateWeiWai(string OOCode, string Sequence, string WorkPoint)
        {
            // Outsourcing counterpart of GetSubGridJsonByCreate, keyed by order code and Sequence
            // instead of order code and row.
            DataTable dtData = App.GetSubGridJsonByCreateWeiWai(OOCode, Sequence, WorkPoint);
            var jsonData = new
            {
                rows = dtData,
            };
            return Content(jsonData.ToJson());
        }

        /// <summary>
        /// 获得供应商批号规则
        /// </summary>
        /// <param name="InvCode"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetVendorLotNo(string InvCode,string WorkPoint)
        {
            // Reads the first cell of the first row, so App must return at least one row; an empty
            // table throws IndexOutOfRangeException instead of producing JSON.
            DataTable dtData = App.GetVendorLotNo(InvCode, WorkPoint);
            var jsonData = new
            {
                vendorLotNo = dtData.Rows[0][0].ToString(),
            };
            return Content(jsonData.ToJson());
        }

        /// <summary>
        /// 删除二维码
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteItemLot(string keyValue,string WorkPoint)
        {
            // Strips one character from each end of both arguments, e.g. the 7-character "'12,15'"
            // becomes "12,15"; a 2-character value becomes empty and anything shorter throws.
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            string result = App.DeleteItemLot(keyValue, WorkPoint);
            // App reports success with a null or blank string; any other text is passed to the
            // user as the error message.
            if (string.IsNullOrWhiteSpace(result))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(result);
            }
        }

        /// <summary>
        /// 取得请求URL最后一个"/"及之前的部分
        /// </summary>
        /// <returns></returns>
        private string GetUrlPath()
        {
            // Keeps everything up to and including the last slash, so a request ending in
            // .../CreateItemLot/PrintItemLot yields .../CreateItemLot/, the base for sibling
            // actions and the PrintTemp folder.
            string url = Request.Url.ToString();
            int i = url.LastIndexOf("/");
            url = url.Substring(0, i + 1);
            return url;
        }

        /// <summary>
        /// cookie处理
        /// </summary>
        /// <param name="pJson"></param>
        private void SetCookieAndURL(PrintJson pJson)
        {
            // Starts pessimistic, so a new or unrecognized cookie leaves the page told the print
            // control is not installed.
            this.bIsInstallPrintControl = false;
            this.strPrintControlCookie = "";
            if (Request.Cookies["InstallPrintControl"] != null)
            {
                // The control counts as installed only if this cookie value was already stored by
                // an earlier IsCheckInstall heartbeat.
                this.strPrintControlCookie = Request.Cookies["InstallPrintControl"].Value.ToString();
                string strSql = "Select * From sys_SRM_CheckInstall Where Cookie = @Cookie";
                System.Data.SqlClient.SqlParameter[] parameters = new System.Data.SqlClient.SqlParameter[1];
                parameters[0] = new System.Data.SqlClient.SqlParameter("Cookie", this.strPrintControlCookie);
                using (var dr = DbHelper.ExecuteReader(DbHelper.ConnectionString, CommandType.Text, strSql, parameters))
                {
                    if (dr.Read())
                    {
                        this.bIsInstallPrintControl = true;
                    }
                    dr.Close();
                }
                // Renews the existing cookie for another ten years on every print, so an active
                // browser keeps the same identity and its stored heartbeat stays matched.
                Request.Cookies["InstallPrintControl"].Expires = DateTime.Now.AddYears(10);
                Response.SetCookie(Request.Cookies["InstallPrintControl"]);
            }
            else
            {
                // First visit: a fresh GUID identifies this browser, and since no table row exists
                // for it yet, bIsInstallPrintControl stays false.
                this.strPrintControlCookie = Guid.NewGuid().ToString();
                HttpCookie cookie = new HttpCookie("InstallPrintControl", this.strPrintControlCookie);
                cookie.Expires = DateTime.Now.AddYears(10);
                Response.Cookies.Add(cookie);
            }
            // The check URL is the IsCheckInstall action in the same controller path as whichever
            // print action is running.
            string strCheckInstallUrl = GetUrlPath() + "IsCheckInstall";
            pJson.SetCookieAndURL(this.strPrintControlCookie, strCheckInstallUrl);
        }

        /// <summary>
        /// 生成打印数据
        /// </summary>
        /// <param name="keyValue"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult PrintItemLot(string keyValue, string WorkPoint, string Type)
        {
            // Both inputs arrive wrapped in one extra character at each end, stripped as in
            // DeleteItemLot; WorkPoint then loses leading and trailing commas before becoming
            // @WorkPoint.
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            List<SqlParameter> parameters = new List<SqlParameter> { new SqlParameter("@WorkPoint", WorkPoint.Trim(',')) };
            // Builds the ID list text for the IN clauses from the keys in keyValue, with the
            // parameter list passed in; that same list is later given to both the select and the
            // update.
            string ids = ASNManageApp.In(ASNManageApp.Keys(keyValue), "ID", parameters);
            // Server.MapPath resolves the lot label template from the site's ReportFile folder.
            string strReportPath = Server.MapPath("/ReportFile/") + "lot.fr3";
            PrintJson pJson = new PrintJson(Server.MapPath("./PrintTemp"), strReportPath);
            pJson.CheckRegister(@"Example Software Co.", @"REGISTRATION-KEY-PLACEHOLDER");
            // Sets the cookie fields this action returns and hands the cookie and check URL to
            // pJson.
            SetCookieAndURL(pJson);

            string POSql = "";
            // Type "1" prints purchase-order lots: each lot is joined through
            // ICSInventoryLotDetail to its order row by TransCode and TransSequence, and to its
            // ASN detail for the ASN code.
            if (Type == "1")
            {
                // c1 keeps, per material and work point, the positive-quantity stock record with
                // the earliest MTIME (ROW_NUMBER equal to 1) to supply LocationCode; c2 adds no
                // selected column, so the extra rows it matches are identical and DISTINCT folds
                // them back. erweima joins vendor, material, quantity, unit directly followed by
                // batch, production date and lot with underscores, e.g. V1_M1_5_PCSB1_, then the
                // date, then _L1, cast to NVARCHAR(100); under SQL Server's default settings a
                // NULL part makes the whole value NULL.
                POSql = @"SELECT distinct b.ExtensionID,a.InvCode,a.LotNo AS QRLotNo,b.POCode,CONVERT(varchar(100),b.CreateDateTime, 23) PODate,g.BatchCode,a.Quantity,c.InvName,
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
where  a.ID IN (" + ids + ") and a.WorkPoint in (@WorkPoint)";
            }
            // Type "2" prints outsourcing lots: the order comes from ICSOutsourcingOrder with
            // OOCode aliased to POCode, and the ASN code from ICSOASNDetail.
            if (Type == "2")
            {
                // Compared with Type "1" there is no c2 join and no EATTRIBUTE2, and NKSM adds a
                // tilde-separated string of material code, two blank fields, order code, a blank
                // field and vendor name. In both queries exprdate is the production date plus the
                // material's EffectiveDays, formatted by style 23 as year-month-day.
                POSql = @"SELECT distinct b.ExtensionID,a.InvCode,a.LotNo AS QRLotNo,b.OOCode as POCode,CONVERT(varchar(100),b.CreateDateTime, 23) PODate,g.BatchCode,a.Quantity,c.InvName,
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
where  a.ID IN (" + ids + ") and a.WorkPoint in (@WorkPoint)";
            }
            // The combined parameter list supplies @WorkPoint plus whatever ASNManageApp.In placed
            // in it for the ID list.
            DataTable dtPrint = DbHelper.ExecuteTable(DbHelper.ConnectionString, CommandType.Text, POSql, true, parameters.ToArray());
            // ShowReport writes the rendered file under PrintTemp and returns its name, which is
            // appended to the controller's URL path to form an address the client can fetch.
            string strFileName = pJson.ShowReport(dtPrint);
            string strAddress = GetUrlPath() + "PrintTemp/";
            string strPath = strAddress + strFileName;
            // The client receives this address only in Base64 form.
            this.strPrintData = PrintFunction.EnBase64(strPath);

            var jsonData = new {
                strPrintData = strPrintData,
                bIsInstallPrintControl = this.bIsInstallPrintControl,
                strPrintControlCookie = this.strPrintControlCookie
            };

            //生成条码，修改打印次数
            string UpdateSql = @"UPDATE dbo.ICSInventoryLot 
                            SET PrintTimes=ISNULL(PrintTimes,0)+1,
                            LastPrintUser='',
                            LastPrintTime=GETDATE()
                            WHERE ID IN (" + ids + ") and WorkPoint in (@WorkPoint)";
            // Runs after the report file and reply are built, so each listed lot's PrintTimes
            // rises by one per call; ISNULL makes a never-printed lot go from NULL to 1, and
            // LastPrintTime takes the database server's clock.
            SqlHelper.ExecuteNonQuery(UpdateSql, parameters.ToArray());

            return Content(jsonData.ToJson());
        }

        /// <summary>
        /// 生成打印数据
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult PrintPurchaseOrder(string keyValue,string Type)
        {
            // The work point comes from the signed-in operator's Location, not from the request.
            string workPoint= OperatorProvider.Provider.GetCurrent().Location;
            string strPOSql = string.Empty;
            DataTable dtHeader = null;
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            // Only trailing commas are trimmed here, whereas PrintItemLot trims both ends.
            List<SqlParameter> parameters = new List<SqlParameter> { new SqlParameter("@WorkPoint", workPoint.TrimEnd(',')) };
            // Builds the order-code list for the IN clauses, sharing the parameter list with all
            // three queries below.
            string codes = ASNManageApp.In(ASNManageApp.Keys(keyValue), "Code", parameters);

            string strReportPath = Server.MapPath("/ReportFile/") + "PurchaseOrder.fr3";
            PrintJson pJson = new PrintJson(Server.MapPath("./PrintTemp"), strReportPath);
            pJson.CheckRegister(@"Example Software Co.", @"REGISTRATION-KEY-PLACEHOLDER");
            // Keys the report's master band on POCode, which every header and detail query below
            // exposes; the outsourcing queries alias OOCode to POCode so the same template serves
            // both.
            pJson.MasterOptions(1,"POCode", false);
            SetCookieAndURL(pJson);

            // "1" selects purchase orders; every other Type value, including null, takes the
            // outsourcing branch.
            if (Type == "1")
            {
                strPOSql = @"SELECT DISTINCT POCode,a.VenCode,VenName,a.CreateDateTime,CreatePerson,c.F_RealName
                              FROM dbo.ICSPurchaseOrder a
                              LEFT JOIN ICSVendor b ON a.VenCode = b.VenCode AND a.WorkPoint = b.WorkPoint
							  LEFT JOIN sys_srm_user c ON a.CreatePerson=c.F_account AND a.workpoint=c.F_location
                              WHERE POCode IN (" + codes + ") and a.WorkPoint=@WorkPoint";

                // Header rows are fetched first, one per distinct order with vendor name and the
                // creator's real name from sys_srm_user.
                dtHeader = DbHelper.ExecuteTable(DbHelper.ConnectionString, CommandType.Text, strPOSql, true, parameters.ToArray());

                // Detail lines compute TaxPrice as UnitPrice times Quantity to four decimals, e.g.
                // 2.5 times 4 gives 10.0000, and sort Sequence numerically through numeric(4,0)
                // and int, so "10" follows "9"; a non-numeric or five-digit Sequence raises a
                // conversion error.
                strPOSql = @" SELECT a.InvCode,b.INVNAME,b.INVSTD,b.InvUnit,a.Quantity,a.UnitPrice,
                       CAST(a.UnitPrice*a.Quantity AS DECIMAL(18,4)) AS TaxPrice,a.PlanArriveDate
                      ,a.Sequence,a.POCode
                       FROM dbo.ICSPurchaseOrder a 
                       LEFT JOIN dbo.ICSINVENTORY b ON a.InvCode=b.INVCODE AND a.WorkPoint=b.WorkPoint
                       WHERE a.POCode IN (" + codes + @") and a.WorkPoint=@WorkPoint
					   	   ORDER BY CONVERT(int,convert(numeric(4,0),a.Sequence ))";
            }
            else
            {
                // Same header and detail shapes as the purchase branch, read from
                // ICSOutsourcingOrder with OOCode renamed to POCode.
                strPOSql = @"  SELECT DISTINCT a.OOCode as POCode ,a.VenCode,VenName,a.CreateDateTime,CreatePerson,c.F_RealName
                              FROM dbo.ICSOutsourcingOrder a
                              LEFT JOIN ICSVendor b ON a.VenCode = b.VenCode AND a.WorkPoint = b.WorkPoint
							  LEFT JOIN sys_srm_user c ON a.CreatePerson=c.F_account AND a.workpoint=c.F_location
                              WHERE OOCode IN (" + codes + ") and a.WorkPoint=@WorkPoint";

                dtHeader = DbHelper.ExecuteTable(DbHelper.ConnectionString, CommandType.Text, strPOSql, true, parameters.ToArray());

                strPOSql = @" SELECT a.InvCode,b.INVNAME,b.INVSTD,b.InvUnit,a.Quantity,a.UnitPrice,
                       CAST(a.UnitPrice*a.Quantity AS DECIMAL(18,4)) AS TaxPrice,a.PlanArriveDate
                      ,a.Sequence,a.OOCode as POCode
                       FROM dbo.ICSOutsourcingOrder a 
                       LEFT JOIN dbo.ICSINVENTORY b ON a.InvCode=b.INVCODE AND a.WorkPoint=b.WorkPoint
                       WHERE a.OOCode IN (" + codes + @") and a.WorkPoint=@WorkPoint
					   	   ORDER BY CONVERT(int,convert(numeric(4,0),a.Sequence ))";
            }

            
            // Executes whichever detail query the branch left in strPOSql.
            DataTable dtDetail = DbHelper.ExecuteTable(DbHelper.ConnectionString, CommandType.Text, strPOSql, true, parameters.ToArray());

            // Header and detail tables render into one file; unlike PrintItemLot, this action does
            // not record a print count.
            string strFileName = pJson.ShowReport(dtHeader, dtDetail);
            string strAddress = GetUrlPath() + "PrintTemp/";
            string strPath = strAddress + strFileName;
            this.strPrintData = PrintFunction.EnBase64(strPath);

            var jsonData = new
            {
                strPrintData = strPrintData,
                bIsInstallPrintControl = this.bIsInstallPrintControl,
                strPrintControlCookie = this.strPrintControlCookie
            };
            return Content(jsonData.ToJson());
        }

        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="strMessage"></param>
        private void WriteLog(string strMessage)
        {
            // 定义文件路径
            string FilePath = Server.MapPath("./Cookie_Log.txt");
            // Appends one line per call to Cookie_Log.txt, creating it if missing; any I/O error
            // is swallowed so logging never fails the request, and the finally block closes the
            // writer in either case.
            System.IO.StreamWriter objStreamWriter = null;
            try
            {
                // 判断文件是否存在，不存在则创建，存在则打开
                if (System.IO.File.Exists(FilePath) == false)
                {
                    objStreamWriter = System.IO.File.CreateText(FilePath);
                }
                else
                {
                    objStreamWriter = System.IO.File.AppendText(FilePath);
                }
                // 写入日志
                objStreamWriter.WriteLine(strMessage);
            }
            catch
            { }
            finally
            {
                if (objStreamWriter != null)
                    objStreamWriter.Close();
            }
        }

        /// <summary>
        /// 增加或更新检测安装的cookie
        /// </summary>
        /// <param name="strCookie"></param>
        private void UpdateCheckInstall(string strCookie)
        {
            // Insert-or-update in two round trips: an existing row only gets its LastAccessTime
            // refreshed, while a new cookie gets a row stamped with the database server's current
            // time.
            bool bIsExist = false;
            this.GetLastAccessTime(strCookie, out bIsExist);
            string strSql = "";
            System.Data.SqlClient.SqlParameter[] parameters = new System.Data.SqlClient.SqlParameter[1];
            parameters[0] = new System.Data.SqlClient.SqlParameter("Cookie", strCookie);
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
            DbHelper.ExecuteNonQuery(DbHelper.ConnectionString, CommandType.Text, strSql, parameters);
        }

        /// <summary>
        /// 扩展对DateTime的Convert
        /// </summary>
        /// <param name="SrcValue"></param>
        /// <returns></returns>
        public DateTime ToDateTime(Object SrcValue)
        {
            // DBNull and values that cannot be converted both become DateTime.MinValue, so callers
            // cannot tell a missing time from a bad one.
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
        /// 查询检测安装记录
        /// </summary>
        /// <param name="strCookie"></param>
        /// <param name="bIsExist"></param>
        /// <returns></returns>
        private DateTime GetLastAccessTime(string strCookie, out bool bIsExist)
        {
            // With no matching row the method returns DateTime.MinValue and leaves bIsExist false.
            DateTime returnDate = DateTime.MinValue;
            bIsExist = false;

            string strSql = "Select * From sys_SRM_CheckInstall Where Cookie = @Cookie";
            System.Data.SqlClient.SqlParameter[] parameters = new System.Data.SqlClient.SqlParameter[1];
            parameters[0] = new System.Data.SqlClient.SqlParameter("Cookie", strCookie);
            using (var dr = DbHelper.ExecuteReader(DbHelper.ConnectionString, CommandType.Text, strSql, parameters))
            {
                if (dr.Read())
                {
                    // Only the first matching row is read, and bIsExist is set only after its
                    // LastAccessTime has been converted.
                    returnDate = ToDateTime(dr["LastAccessTime"]);
                    bIsExist = true;
                }
                dr.Close();
            }
            return returnDate;
        }

        [HttpGet]
        [HandlerAjaxOnly]
        private ActionResult IsCheckInstall(string checkInstall)
        {
            // Same logic as the public IsCheckInstall below, except that the install-check cookie
            // comes from the method parameter rather than from the query string.
            string logString = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss 访问，");
            if (Request.QueryString["cookie"] != null)
            {
                string strCookie = Request.QueryString["cookie"].ToString();
                this.UpdateCheckInstall(strCookie);
                logString += "上传的cookie:" + strCookie;
            }
            else if (checkInstall != null)
            {
                string strCheckInstall = checkInstall;
                string strReturnValue = "PrintControlInstall";
                bool bIsExist = false;
                DateTime dtLastAccessTime = GetLastAccessTime(strCheckInstall, out bIsExist);
                // Installed means a heartbeat within 30 seconds: last seen 20 s ago gives now+10
                // s, not earlier than now, so the reply is "PrintControlInstall"; last seen 45 s
                // ago gives now-15 s, so the reply is "NOT".
                if (bIsExist == false || dtLastAccessTime.AddSeconds(30) < DateTime.Now)
                {
                    strReturnValue = "NOT";
                }
                Response.Clear();
                Response.Write(strReturnValue);
                logString += "检测安装的值:" + strCheckInstall;
            }
            WriteLog(logString);
            // The body has already been written with Response.Write, so the action returns no
            // result of its own.
            return null;
        }

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult IsCheckInstall()
        {
            // Handles two query-string modes: "cookie" records a heartbeat for that value, and
            // "checkInstall" asks whether such a heartbeat is recent; when both are present, only
            // "cookie" is handled.
            string logString = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss 访问，");
            if (Request.QueryString["cookie"] != null)
            {
                string strCookie = Request.QueryString["cookie"].ToString();
                this.UpdateCheckInstall(strCookie);
                logString += "上传的cookie:" + strCookie;
            }
            else if (Request.QueryString["checkInstall"] != null)
            {
                // DateTime.MinValue from a missing row also fails the 30-second test, so a missing
                // row and a stale row both answer "NOT".
                string strCheckInstall = Request.QueryString["checkInstall"];
                string strReturnValue = "PrintControlInstall";
                bool bIsExist = false;
                DateTime dtLastAccessTime = GetLastAccessTime(strCheckInstall, out bIsExist);
                // Compares the web server's clock with LastAccessTime, which is set by the
                // database server's getDate().
                if (bIsExist == false || dtLastAccessTime.AddSeconds(30) < DateTime.Now)
                {
                    strReturnValue = "NOT";
                }
                // Clearing the response first leaves the single word as the whole body.
                Response.Clear();
                Response.Write(strReturnValue);
                logString += "检测安装的值:" + strCheckInstall;
            }
            WriteLog(logString);
            // Each call is logged whichever branch ran, even when neither query key is present and
            // nothing else is done.
            return null;
        }

        #region 验证打印条件

        /// <summary>
        /// 查询物料批次设置表 生效日起至生效日止
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult SelectICSExtensionEnable(string BeginTime,string EndTime)
        {
            // Returns the bare serialized table with no rows wrapper, as do the other validation
            // queries in this region.
            DataTable dt = App.SelectICSExtensionEnable(BeginTime,EndTime);
            return Content(dt.ToJson());
        }

        /// <summary>
        /// 查询物料档
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult SelectICSInventoryEnable(string BeginTime)
        {
            // The table from App is serialized as is for the page's pre-print check.
            DataTable dt = App.SelectICSInventoryEnable(BeginTime);
            return Content(dt.ToJson());
        }

        /// <summary>
        /// 查询生效列
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult SelectICSColumnEnableForLotEnable(string WorkPoint)
        {
            // Supplies the columns that the page's lot-rule checks use for the given work point.
            DataTable dt = App.SelectICSColumnEnableForLotEnable(WorkPoint);
            return Content(dt.ToJson());
        }

        /// <summary>
        /// 获得供货数量
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public ActionResult GetQiSetNum(string keyValue)
        {
            // The object App returns is serialized as is, so its JSON shape is whatever App
            // produces.
            object obj = App.GetQiSetNum(keyValue);
            return Content(obj.ToJson());
        }


        /// <summary>
        /// 查询物料档生效数量
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetInventoryIsEnable(string InvCode,string WorkPoint)
        {
            // Reads only the first cell, so App must return at least one row; the count is sent as
            // a string.
            DataTable dt = App.GetInventoryIsEnable(InvCode,WorkPoint);
            var jsonData = new
            {
                IsEableCount = dt.Rows[0][0].ToString(),
            };
            return Content(jsonData.ToJson());
        }

        /// <summary>
        /// 根据物料查询批次是否可用
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult GetInvBatchEnable(string InvCode)
        {
            // Filters by material code only; no work point is passed.
            DataTable dt = App.GetInvBatchEnable(InvCode);
            return Content(dt.ToJson());
        }

        /// <summary>
        /// 是否验证台帐仓
        /// </summary>
        /// <param name="InvCode"></param>
        /// <param name="BatchCode"></param>
        /// <param name="PRODUCTDATE"></param>
        /// <returns></returns>
        [HttpGet]
        public ActionResult GetInvBatchCardControl(string InvCode, string BatchCode, string PRODUCTDATE)
        {
            // Wraps App's flag in an object so the page reads IsControl.
            bool IsCardCode = App.GetInvBatchCardControl(InvCode, BatchCode, PRODUCTDATE);
            var jsonData = new
            {
                IsControl = IsCardCode,
            };
            return Content(jsonData.ToJson());
        }

        /// <summary>
        /// 查询委外是否完成
        /// </summary>
        /// <param name="BeginTime"></param>
        /// <param name="EndTime"></param>
        /// <returns></returns>
        public ActionResult GetWWComplete(string BeginTime,string EndTime)
        {
            // The two time bounds go to App unchanged, with no parsing or validation here.
            DataTable dt = App.GetWWComplete(BeginTime,EndTime);
            return Content(dt.ToJson());
        }

        /// <summary>
        /// 获取隐藏列
        /// </summary>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetLoadShowForColumn(string WorkPoint)
        {
            // Returns the work point's column settings under rows, without paging.
            DataTable dtData = App.GetLoadShowForColumn(WorkPoint);
            var jsonData = new
            {
                rows = dtData,
            };
            return Content(jsonData.ToJson());
        }

        public ActionResult ISPOBack()
        {
            // Takes no input, so App's answer depends only on its own state and the current
            // session.
            string result = App.ISPOBack();
            var jsonData = new
            {
                keyValue = result,
            };
            return Content(jsonData.ToJson());
        }

        public ActionResult ISEableDDSX(string VenCode,string InvCode,string WorkPoint,string PODate,string POCode,string Sequence)
        {
            // All six arguments pass through unchanged, and App's string reply is returned as
            // keyValue.
            string result = App.ISEableDDSX(VenCode, InvCode, WorkPoint, PODate, POCode, Sequence);
            var jsonData = new
            {
                keyValue = result,
            };
            return Content(jsonData.ToJson());
        }

        /// <summary>
        /// 采购订单 根据当前供应商过滤最近生成二维码的物料
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult SeachCreateLotOrderByPO()
        {
            // Takes no arguments, so App must find the current supplier itself.
            DataTable dt = App.SeachCreateLotOrderByPO();
            return Content(dt.ToJson());
        }

        /// <summary>
        /// 委外 根据当前供应商过滤最近生成二维码的物料
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult SeachCreateLotOrderByOO()
        {
            // Outsourcing counterpart of SeachCreateLotOrderByPO.
            DataTable dt = App.SeachCreateLotOrderByOO();
            return Content(dt.ToJson());
        }

        /// <summary>
        /// 判断采购订单物料日期
        /// </summary>
        /// <param name="Code"></param>
        /// <param name="Row"></param>
        /// <param name="Type"></param>
        /// <returns></returns>
        public ActionResult SeachPoArriveDate(string Code, string Row, string Type)
        {
            // Code, row and Type are passed straight to App, and its boolean is returned as
            // Enable.
            bool enable = App.SeachPoArriveDate(Code, Row, Type);
            var jsonData = new
            {
                Enable = enable,
            };
            return Content(jsonData.ToJson());
        }
        #endregion

    }
}
