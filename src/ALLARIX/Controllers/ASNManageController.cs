/*
 * Backs the ASN management pages of the ALLARIX area: plain view actions, Ajax endpoints that hand
 * their arguments to the ASNManageApp instance and return its results as JSON, three print
 * endpoints, a print-control install check and a vendor file upload. Grid endpoints pass a
 * Pagination by ref so App can fill in totals before they are copied into the response. Print
 * endpoints turn the posted keys into SQL parameter lists, query the database directly and pass
 * the tables to PrintJson to build a report file, returning its URL in Base64. SetCookieAndURL
 * gives the browser an InstallPrintControl cookie and hands PrintJson the URL of IsCheckInstall;
 * that endpoint later records the cookie's access time, and the page polls it to learn whether the
 * control answered in the last 30 seconds. The three protected fields are filled during a print
 * request and read back when its response is built.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web.Mvc;
using AlviZo.Code;

namespace AlviZo.Web.Areas.ALLARIX.Controllers
{
    public class ASNManageController : ControllerBase
    {
        /// <summary>
        /// Base64 text of the generated report's URL; set by each print action just before it is
        /// returned as ResultFlag.
        /// </summary>
        protected string strPrintData;
        /// <summary>
        /// The true initializer has no effect on print responses, because SetCookieAndURL first
        /// resets this to false. It then sets it to true only when sys_SRM_CheckInstall has a row
        /// for the browser's cookie.
        /// </summary>
        protected bool bIsInstallPrintControl = true;
        /// <summary>
        /// Value of the InstallPrintControl cookie used for this request: the one the browser sent,
        /// or a new GUID when none was sent. It goes back to the client so the client can report
        /// and poll with it.
        /// </summary>
        protected string strPrintControlCookie = "";
        /// <summary>
        /// Application-layer object that most endpoints below delegate to. The print and
        /// install-check code talks to the database through DbHelper instead.
        /// </summary>
        AlviZo.Application.ALLARIX.ASNManageApp App = new AlviZo.Application.ALLARIX.ASNManageApp();
        /// <summary>
        /// This and the next five actions only render their views; the grids on those pages fetch
        /// rows through the Ajax endpoints below.
        /// </summary>
        public ActionResult Index()
        {
            return View();
        }
        public ActionResult ASNAdd()
        {
            return View();
        }
        public ActionResult ASNCartonSelect()
        {
            return View();
        }
        public ActionResult ASNSelect()
        {
            return View();
        }
        public ActionResult ASNUpdate()
        {
            return View();
        }
        public ActionResult ASNUpload()
        {
            return View();
        }

        /// <summary>
        /// Pagination is passed by ref so App can set total and records. Anonymous-object members
        /// are evaluated in order, so rows must stay first for total, page and records to show the
        /// values App wrote.
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJson(Pagination pagination, string queryJson)
        {
            var data = new
            {
                rows = App.GetGridJson(queryJson, ref pagination),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(data.ToJson());
        }
        /// <summary>
        /// Same paging pattern, with rows limited by STNO and WorkPoint.
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSubGridJson(string STNO, Pagination pagination, string WorkPoint)
        {
            var data= new
            {
                rows = App.GetSubGridJson(STNO,ref pagination, WorkPoint),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(data.ToJson());
        }
        /// <summary>
        /// Same paging pattern as GetGridJson, filtered by the queryJson criteria and read through
        /// App.GetSubGridJson_Add.
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSubGridJson_Add(string queryJson, Pagination pagination)
        {
            var data= new
            {
                rows = App.GetSubGridJson_Add(queryJson,ref pagination),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(data.ToJson());
        }
        /// <summary>
        /// App.CreateItemLotNo returns a count: any positive value is reported as success, and zero
        /// or a negative value as failure with a fixed message.
        /// </summary>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitForm(string POCode, string PORow, string keyValue)
        {
            var result=App.CreateItemLotNo(POCode, PORow, keyValue);
            if (result>0)
            {
                return Success("发布成功！");
            }
            else
            {
                return Error("发布失败！");
            }
        }

        /// <summary>
        /// Returns all rows for the PO code and row with no paging, so the JSON carries only rows.
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSubGridJsonByCreate(string POCode, string PORow)
        {
            var data=new {
                rows=App.GetSubGridJsonByCreate(POCode, PORow)
            };
            return Content(data.ToJson());
        }
        /// <summary>
        /// Reads the first cell of the first row of App's table as text. The table must have at
        /// least one row, or Rows[0] throws.
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetVendorLotNo(string VenCode, string WorkPoint)
        {
            var data = new
            {
                RowFlag = App.GetVendorLotNo(VenCode, WorkPoint).Rows[0][0].ToString(),
            };
            return Content(data.ToJson());
        }
        /// <summary>
        /// App.DeleteSTNO signals success with a null or empty string; any other text is shown to
        /// the user as the error message.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteSTNO(string keyValue, string WorkPoint,string EATTRIBUTE1)
        {
            var result = App.DeleteSTNO(keyValue, WorkPoint, EATTRIBUTE1);
            if (String.IsNullOrEmpty(result))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(result);
            }
        }
        /// <summary>
        /// As with SubmitForm, a positive count from App means the status update took effect.
        /// </summary>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult UpDateBySTNO(string keyValue, string Status, string WorkPoint)
        {
            var result = App.UpDateBySTNO(keyValue, Status, WorkPoint);
            if (result>0)
            {
                return Success("操作成功！");
            }
            else
            {
                return Error("操作失败！");
            }
        }
        /// <summary>
        /// A null or whitespace result means success; any other text is appended to the failure
        /// message as its reason.
        /// </summary>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult UpDateBySTNODH(string keyValue)
        {
            var result = App.UpDateBySTNODH(keyValue);
            if (string.IsNullOrWhiteSpace(result))
            {
                return Success("操作成功！");
            }
            else
            {
                return Error("操作失败！失败原因:"+result);
            }
        }
        /// <summary>
        /// Passes App.CheckIsAll's value through as RowFlag without interpreting it.
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult CheckIsAll(string STNO, string WorkPoint)
        {
            var data = new
            {
                RowFlag = App.CheckIsAll(STNO, WorkPoint),
            };
            return Content(data.ToJson());
        }

        #region 打印底稿码
        /// <summary>
        /// Cuts the request URL after its last slash, giving the folder of the current action. For
        /// example, …/ASNManage/PrintItemLot becomes …/ASNManage/, so appending "IsCheckInstall" or
        /// "PrintTemp/" points at a sibling action or folder.
        /// </summary>
        private string GetUrlPath()
        {
            var URL = Request.Url.ToString();
            int num = URL.LastIndexOf("/");
            URL = URL.Substring(0, num + 1);//获取当前URL程序文件路径
            return URL;
        }
        /// <summary>
        ///  将逗号分隔的值列表转换为SQL参数占位符
        /// </summary>
        private string ToSqlInParameters(string values, string prefix, List<SqlParameter> parameters)
        {
            // Each item in the list gets its own parameter name, built from the prefix and the
            // count of parameters already in the shared list.
            List<string> names = new List<string>();
            if (values != null)
            {
                // A null input skips this loop and falls through to the "NULL" return.
                foreach (string item in values.Split(','))
                {
                    // Surrounding spaces and single or double quotes are removed. For example, "
                    // 'A1' " becomes A1 and is bound as a plain value.
                    string value = item.Trim().Trim('\'', '"');
                    // Blank items, such as the one between two adjacent commas, produce no
                    // parameter.
                    if (value.Length == 0)
                    {
                        continue;
                    }
                    // Numbering uses parameters.Count, not a per-call index, so two calls sharing
                    // one list never clash. With prefix ASNCode, "A1,B2" adds @ASNCode0 and
                    // @ASNCode1; a following WorkPoint call then starts at @WorkPoint2.
                    string name = "@" + prefix + parameters.Count;
                    parameters.Add(new SqlParameter(name, value));
                    names.Add(name);
                }
            }
            // With no usable items the caller's SQL becomes IN (NULL), which matches no rows, so
            // an empty selection prints nothing.
            return names.Count > 0 ? string.Join(",", names) : "NULL";
        }
        /// <summary>
        /// Sets the two print-control fields from the request cookie and hands the cookie and the
        /// callback URL to pJson. A first-time browser gets a new cookie and is reported as not
        /// installed.
        /// </summary>
        private void SetCookieAndURL(AlviZo.Application.ALLARIX.PrintJson pJson)
        {
            this.bIsInstallPrintControl = false;
            this.strPrintControlCookie = "";
            System.Web.HttpCookie cookie = Request.Cookies["InstallPrintControl"];
            if (cookie != null)
            {
                this.strPrintControlCookie = cookie.Value.ToString();
                // The lookup checks only whether a row exists for this cookie; the stored time is
                // not read here.
                string strSQL = "Select * From sys_SRM_CheckInstall Where Cookie = @Cookie";
                System.Data.SqlClient.SqlParameter[] Params = {
                            new System.Data.SqlClient.SqlParameter("Cookie",this.strPrintControlCookie)
                    };
                using (var dr = AlviZo.Data.Extensions.DbHelper.ExecuteReader(AlviZo.Data.Extensions.DbHelper.ConnectionString, System.Data.CommandType.Text, strSQL, Params))
                {
                    // One matching row is enough to report the control as installed on this
                    // machine.
                    if (dr.Read())
                    {
                        this.bIsInstallPrintControl = true;
                    }
                    dr.Close();
                }
                //在当前机器以前是否安装过控件，看看数据库

                cookie.Expires = DateTime.Now.AddYears(10);
                // The cookie is sent back so that its new expiry, ten years from now, reaches the
                // browser.
                Response.SetCookie(cookie);
            }
            else
            {//Cookie为空，自动新增Cookie
                // A new GUID starts a fresh identity for this browser; no table row exists for it
                // yet, so bIsInstallPrintControl stays false.
                strPrintControlCookie = System.Guid.NewGuid().ToString();
                cookie = new System.Web.HttpCookie("InstallPrintControl", strPrintControlCookie);
                cookie.Expires = DateTime.Now.AddYears(10);
                Response.Cookies.Add(cookie);
            }
            // The print control will call this URL, the IsCheckInstall action beside the current
            // one, to report the cookie.
            string strCheckInstall = GetUrlPath() + "IsCheckInstall";
            pJson.SetCookieAndURL(strPrintControlCookie, strCheckInstall);
        }
        /// <summary>
        ///  打印ASN单
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult PrintItemLot(string keyValue,string WorkPoint)
        {
            // Both arguments arrive wrapped in one outer character on each side, which is removed
            // here. For example, "['A1','B2']" becomes "'A1','B2'", and ToSqlInParameters strips
            // the inner quotes. A null value or one shorter than two characters throws before any
            // query runs.
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            string strLabelFileName = Server.MapPath("/ReportFile/") + "ASN.fr3";//报表地址
            // The temp folder is mapped relative to the current request path, matching the
            // "PrintTemp/" URL built from GetUrlPath further down.
            AlviZo.Application.ALLARIX.PrintJson pJson = new AlviZo.Application.ALLARIX.PrintJson(Server.MapPath("./PrintTemp"), strLabelFileName);
            pJson.CheckRegister("ExampleCompany", "YOUR_REGISTER_KEY");
            pJson.MasterOptions(1, "ASNCode", false);//打印第一个框
            // Must run before the response is built, because it sets the install flag and the
            // cookie value returned below.
            SetCookieAndURL(pJson);
            List<SqlParameter> Params = new List<SqlParameter>();
            // ASN codes and work points share one parameter list so their names stay distinct in
            // both queries.
            string asnCodes = ToSqlInParameters(keyValue, "ASNCode", Params);
            string workPoints = ToSqlInParameters(WorkPoint, "WorkPoint", Params);
            // Master rows: one per matching ASN, with the vendor name joined on vendor code and
            // work point. Style 23 formats dates as yyyy-mm-dd.
            string strSql = $@"SELECT z.AsnCode,z.VenCode,x.VenName,CONVERT(varchar(100),z.Mtime, 23) CREATEDATE,GETDATE() AS printdate,z.EATTRIBUTE1
                              ,VenPerson,VenHand,CONVERT(varchar(20), GETDATE(), 23) as DateNo
                              ,CONVERT(varchar(20), z.mtime , 23) mtime 
                            FROM dbo.ICSASN z
                            left join ICSVendor x on z.VenCode=x.VenCode and z.WorkPoint=x.WorkPoint
                            WHERE z.AsnCode IN ({asnCodes}) and z.WorkPoint IN ({workPoints})";
            DataTable ICSASN = AlviZo.Data.Extensions.DbHelper.ExecuteTable(AlviZo.Data.Extensions.DbHelper.ConnectionString, System.Data.CommandType.Text, strSql, true, Params.ToArray());
            // Detail rows: lot quantities are summed per ASN, item, PO line and the other grouped
            // columns, and rowno numbers rows within each ASN by ASN MTIME, newest first.
            // POQuantity is the PO line quantity, and infoQuantity subtracts the warehouse log
            // quantity for BusinessCode '1', with missing values taken as 0. For example, an order
            // of 100 with 40 logged gives 60.
            strSql = $@"SELECT Row_Number() OVER (partition by a.ASNCode ORDER BY a.MTIME desc) AS rowno,
                        aa.ASNCode, bb.InvCode,SUM(bb.Quantity)AS Quantity,cc.TransCode,b.InvName,b.InvStd,b.InvUnit,ee.BatchCode,ee.ProjectCode
						,ff.CreatePerson,ff.EATTRIBUTE3 as DXEATTRIBUTE3,ff.EATTRIBUTE4 as DXEATTRIBUTE4,a.MTIME
                        ,ff.EATTRIBUTE12,ff.CreatePerson,ISNULL(ff.Quantity,0)AS POQuantity,ISNULL(ff.Quantity,0)-ISNULL(gg.Quantity,0)AS infoQuantity,ff.EATTRIBUTE2
                        FROM  ICSASNDETAIL aa
                        left join  dbo.ICSInventoryLot bb on aa.LOTNO=bb.lotno AND aa.WorkPoint=bb.WorkPoint
                        LEFT JOIN dbo.ICSInventoryLotDetail cc ON bb.LotNo=cc.LotNo AND bb.WorkPoint=cc.WorkPoint
                        left join ICSASN a on aa.ASNCode=a.ASNCode and a.WorkPoint=aa.WorkPoint
                        LEFT JOIN dbo.ICSINVENTORY b ON bb.InvCode=b.INVCODE AND b.WorkPoint=a.WorkPoint
                        LEFT JOIN dbo.ICSExtension ee ON bb.ExtensionID=ee.ID AND bb.WorkPoint=ee.WorkPoint
						LEFT JOIN ICSPurchaseOrder ff on cc.TransCode=ff.POCode and cc.TransSequence=ff.Sequence and cc.WorkPoint=ff.WorkPoint
	                   LEFT JOIN (SELECT TransCode,TransSequence,sum(Quantity) Quantity,WorkPoint FROM dbo.ICSWareHouseLotInfoLog WHERE BusinessCode='1' GROUP BY TransCode,TransSequence,WorkPoint) gg ON ff.POCode=gg.TransCode AND ff.Sequence=gg.TransSequence AND ff.WorkPoint=gg.WorkPoint
                        WHERE aa.ASNCode IN ({asnCodes}) and aa.WorkPoint IN ({workPoints})
                          GROUP BY aa.ASNCode,bb.InvCode,cc.TransCode,b.InvName,b.InvStd,b.InvUnit,ee.BatchCode,ee.ProjectCode,a.MTIME,a.ASNCode,ff.CreatePerson,ff.EATTRIBUTE3,ff.EATTRIBUTE4 
                             ,ff.EATTRIBUTE12,ff.Quantity,gg.Quantity,ff.EATTRIBUTE2";
            // A SqlParameter can belong to only one command's parameter collection at a time, so
            // the second query gets fresh copies with the same names and values.
            SqlParameter[] DetailParams = Params.Select(p => new SqlParameter(p.ParameterName, p.Value)).ToArray();
            DataTable ICSASNDetail = AlviZo.Data.Extensions.DbHelper.ExecuteTable(AlviZo.Data.Extensions.DbHelper.ConnectionString, System.Data.CommandType.Text, strSql, true, DetailParams);
            // ShowReport writes the report into the PrintTemp folder and returns its file name,
            // which is appended to the folder's URL.
            string filename = pJson.ShowReport(ICSASN, ICSASNDetail);
            string _FRUrlPath = GetUrlPath() + "PrintTemp/";
            string strPath = _FRUrlPath + filename;
            // The client receives the report URL in Base64 as ResultFlag, together with the
            // install flag and cookie.
            strPrintData=AlviZo.Application.ALLARIX.PrintFunction.EnBase64(strPath);
            var data = new
            {
                ResultFlag = strPrintData,
                isInstall = bIsInstallPrintControl,
                cookie = strPrintControlCookie
            };
            return Content(data.ToJson());
        }

        /// <summary>
        ///  打印Cartonlable
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult PrintItemASNLot(string keyValue, string WorkPoint)
        {
            // Same outer-character trimming as PrintItemLot. Here keyValue lists ASN detail IDs,
            // not ASN codes.
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            string strLabelFileName = Server.MapPath("/ReportFile/") + "lot.fr3";//报表地址
            AlviZo.Application.ALLARIX.PrintJson pJson = new AlviZo.Application.ALLARIX.PrintJson(Server.MapPath("./PrintTemp"), strLabelFileName);
            pJson.CheckRegister("ExampleCompany", "YOUR_REGISTER_KEY");
            pJson.MasterOptions(1, "ASNCode", false);//打印第一个框
            SetCookieAndURL(pJson);
            List<SqlParameter> Params = new List<SqlParameter>();
            // The IDs are matched against ICSASNDetail.ID in the WHERE clause below.
            string detailIds = ToSqlInParameters(keyValue, "ID", Params);
            string workPoints = ToSqlInParameters(WorkPoint, "WorkPoint", Params);
            // One label row per inventory lot linked to a selected ASN detail line, with PO, item,
            // vendor, batch and a warehouse name from batch-enabled item settings. SQL string +
            // yields NULL if any part is NULL, so erweima is NULL when, for instance, the batch
            // code is missing. exprdate adds the item's EffectiveDays to the production date, so
            // 30 days means thirty days later. The c1 subquery picks, per item and work point, the
            // stocked lot row with the earliest MTIME and supplies its LocationCode; DISTINCT
            // collapses rows repeated by the joins.
            string strSql = $@"SELECT distinct b.ExtensionID,a.InvCode,a.LotNo AS QRLotNo,b.POCode,CONVERT(varchar(100),b.CreateDateTime, 23) PODate,g.BatchCode,a.Quantity,c.InvName,
c.InvStd,
c.ClassName,c.InvDesc,
b.VenCode,h.VenName,c.InvUnit,f.WarehouseName,
a.LotNO AS QRLotNo,CONVERT(varchar(100), a.ProductDate, 23) as PRODUCTDATE,CONVERT(varchar(100), b.PlanArriveDate, 23) as PreArriveDate
,CAST(b.VenCode+'_'+a.InvCode+'_'+CAST(a.Quantity AS  NVARCHAR(20))+'_'+c.InvUnit+g.BatchCode+'_'+CONVERT(varchar(100), a.ProductDate, 23)+'_' +a.LotNo AS NVARCHAR(100)) AS erweima
,a.EATTRIBUTE3,CONVERT(varchar(100),dateadd(day,c.EffectiveDays,a.ProductDate), 23) AS exprdate,i.asnCode,b.EATTRIBUTE3 as DXEATTRIBUTE3
,a.EATTRIBUTE4 as DXEATTRIBUTE4,b.EATTRIBUTE4 as PODXEATTRIBUTE4,c1.LocationCode
FROM dbo.ICSInventoryLot a 
left join ICSExtension g on a.ExtensionID=g.ID and a.WorkPoint=g.WorkPoint
left join ICSInventoryLotDetail e on a.lotNo=e.LotNo and a.WorkPoint=e.WorkPoint
LEFT JOIN dbo.ICSPurchaseOrder b ON b.POCode=e.TransCode AND b.Sequence=e.TransSequence AND b.WorkPoint=e.WorkPoint
LEFT JOIN dbo.ICSInventory c ON a.InvCode=c.InvCode AND a.WorkPoint=c.WorkPoint
left join dbo.ICSInventoryBatchEnable d on c.InvCode=d.InvCode and c.WorkPoint=d.WorkPoint AND d.BatchEnable=1
left join ICSWarehouse f on d.WHCode=f.WarehouseCode and d.WorkPoint=f.WorkPoint
left join ICSVendor h on b.VenCode=h.VenCode and b.WorkPoint=h.WorkPoint
LEFT JOIN icsasndetail i ON a.lotNO=i.LotNO AND a.workPoint=i.workPoint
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
 WHERE i.ID IN ({detailIds})  and a.WorkPoint in ({workPoints})";
            // Only the one parameter list is used here, so no copy is needed.
            DataTable ICSASN = AlviZo.Data.Extensions.DbHelper.ExecuteTable(AlviZo.Data.Extensions.DbHelper.ConnectionString, System.Data.CommandType.Text, strSql, true, Params.ToArray());
            // Lot labels use a single table, so ShowReport gets no detail table.
            string filename = pJson.ShowReport(ICSASN);
            string _FRUrlPath = GetUrlPath() + "PrintTemp/";
            string strPath = _FRUrlPath + filename;
            strPrintData = AlviZo.Application.ALLARIX.PrintFunction.EnBase64(strPath);
            var data = new
            {
                ResultFlag = strPrintData,
                isInstall = bIsInstallPrintControl,
                cookie = strPrintControlCookie
            };
            return Content(data.ToJson());
        }

        /// <summary>
        ///  打印定制Carton标签
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult PrintItemASNLotByYL(string keyValue)
        {
            // Only ASN codes are posted to this variant; no work point is trimmed or filtered.
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            string strLabelFileName = Server.MapPath("/ReportFile/") + "lot.fr3";//报表地址
            AlviZo.Application.ALLARIX.PrintJson pJson = new AlviZo.Application.ALLARIX.PrintJson(Server.MapPath("./PrintTemp"), strLabelFileName);
            pJson.CheckRegister("ExampleCompany", "YOUR_REGISTER_KEY");
            pJson.MasterOptions(1, "ASNCode", false);//打印第一个框
            SetCookieAndURL(pJson);
            List<SqlParameter> Params = new List<SqlParameter>();
            // Without a work point condition, matching ASN codes are taken from every work point.
            string asnCodes = ToSqlInParameters(keyValue, "ASNCode", Params);
            // Same lot-label query as PrintItemASNLot, keyed by ASN code instead of detail ID and
            // carrying extra item attributes. EATTRIBUTE19 values '1' and '0' become fixed text
            // labels and any other value becomes NULL. InvIQC '0' yields a fixed marker and every
            // other value an empty string.
            string strSql = $@"SELECT distinct b.ExtensionID,a.InvCode,a.LotNo AS QRLotNo,b.POCode,CONVERT(varchar(100),b.CreateDateTime, 23) PODate,g.BatchCode,a.Quantity,c.InvName,
c.InvStd,
c.ClassName,c.InvDesc,
b.VenCode,h.VenName,c.InvUnit,f.WarehouseName,
a.LotNO AS QRLotNo,CONVERT(varchar(100), a.ProductDate, 23) as PRODUCTDATE,CONVERT(varchar(100), b.PlanArriveDate, 23) as PreArriveDate
,CAST(b.VenCode+'_'+a.InvCode+'_'+CAST(a.Quantity AS  NVARCHAR(20))+'_'+c.InvUnit+g.BatchCode+'_'+CONVERT(varchar(100), a.ProductDate, 23)+'_' +a.LotNo AS NVARCHAR(100)) AS erweima
,a.EATTRIBUTE3,CONVERT(varchar(100),dateadd(day,c.EffectiveDays,a.ProductDate), 23) AS exprdate,i.asnCode,b.EATTRIBUTE3 as DXEATTRIBUTE3
,a.EATTRIBUTE4 as DXEATTRIBUTE4,b.EATTRIBUTE4 as PODXEATTRIBUTE4,c1.LocationCode,c.EATTRIBUTE11,c.EATTRIBUTE12,c.EATTRIBUTE13,c.EATTRIBUTE14,c.EATTRIBUTE15
,c.EATTRIBUTE16,c.EATTRIBUTE17,c.EATTRIBUTE18, 
CASE WHEN c.EATTRIBUTE19='1'THEN'食品级物料'WHEN  c.EATTRIBUTE19='0'THEN'非食品级物料' END EATTRIBUTE19,ISNULL(a.EATTRIBUTE6,'') as isSJBGInvCode,a.EATTRIBUTE8, CASE WHEN  c.InvIQC='0' THEN '免'ELSE  '' END AS InvIQC
FROM dbo.ICSInventoryLot a 
left join ICSExtension g on a.ExtensionID=g.ID and a.WorkPoint=g.WorkPoint
left join ICSInventoryLotDetail e on a.lotNo=e.LotNo and a.WorkPoint=e.WorkPoint
LEFT JOIN dbo.ICSPurchaseOrder b ON b.POCode=e.TransCode AND b.Sequence=e.TransSequence AND b.WorkPoint=e.WorkPoint
LEFT JOIN dbo.ICSInventory c ON a.InvCode=c.InvCode AND a.WorkPoint=c.WorkPoint
left join dbo.ICSInventoryBatchEnable d on c.InvCode=d.InvCode and c.WorkPoint=d.WorkPoint AND d.BatchEnable=1
left join ICSWarehouse f on d.WHCode=f.WarehouseCode and d.WorkPoint=f.WorkPoint
left join ICSVendor h on b.VenCode=h.VenCode and b.WorkPoint=h.WorkPoint
LEFT JOIN icsasndetail i ON a.lotNO=i.LotNO AND a.workPoint=i.workPoint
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
 WHERE i.ASNCode IN ({asnCodes})";
            DataTable ICSASN = AlviZo.Data.Extensions.DbHelper.ExecuteTable(AlviZo.Data.Extensions.DbHelper.ConnectionString, System.Data.CommandType.Text, strSql, true, Params.ToArray());
            string filename = pJson.ShowReport(ICSASN);
            string _FRUrlPath = GetUrlPath() + "PrintTemp/";
            string strPath = _FRUrlPath + filename;
            strPrintData = AlviZo.Application.ALLARIX.PrintFunction.EnBase64(strPath);
            var data = new
            {
                ResultFlag = strPrintData,
                isInstall = bIsInstallPrintControl,
                cookie = strPrintControlCookie
            };
            return Content(data.ToJson());
        }
        #endregion
        /// <summary>
        /// Appends one line to Cookie_Log.txt in the current request's folder, creating the file if
        /// needed. Every exception is swallowed, so a logging failure cannot change the
        /// install-check response; the finally block closes the writer whichever branch opened it.
        /// </summary>
        private void WriteLog(string strMessage)
        {
            string filename = Server.MapPath("./Cookie_Log.txt");
            System.IO.StreamWriter sw = null;
            try
            {
                if (!System.IO.File.Exists(filename))
                {
                    sw = System.IO.File.CreateText(filename);
                }
                else
                {
                    sw = System.IO.File.AppendText(filename);
                }
                sw.WriteLine(strMessage);
            }
            catch
            {
            }
            finally
            {
                if (sw != null)
                    sw.Close();
            }
        }
        /// <summary>
        /// Records that the print control for this cookie just made contact. It updates
        /// LastAccessTime when a row exists and inserts one otherwise, both using the database
        /// clock.
        /// </summary>
        private void UpdateCheckInstall(string strCookie)
        {
            bool bIsExist = false;
            // Called only for its bIsExist output; the returned time is ignored.
            GetLastAccessTime(strCookie, ref bIsExist);
            string strSQL = "";
            System.Data.SqlClient.SqlParameter[] Params = { new System.Data.SqlClient.SqlParameter("Cookie", strCookie) };

            if (bIsExist)
            {
                strSQL = @"Update sys_SRM_CheckInstall 
                           Set LastAccessTime = getDate() 
                           Where Cookie = @Cookie";
            }
            else
            {
                strSQL = @"Insert into sys_SRM_CheckInstall(Cookie, LastAccessTime) 
                           Values( @Cookie, getDate() )";
            }

            AlviZo.Data.Extensions.DbHelper.ExecuteNonQuery(AlviZo.Data.Extensions.DbHelper.ConnectionString, System.Data.CommandType.Text, strSQL, Params);
        }
        /// <summary>
        /// DBNull and values that cannot be converted both give DateTime.MinValue instead of
        /// throwing; Convert.ToDateTime also gives MinValue for null.
        /// </summary>
        public DateTime ToDateTime(object SrcValue)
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
        /// Returns the LastAccessTime of the first row read for the cookie and sets bIsExist to
        /// true. With no row it returns DateTime.MinValue and bIsExist stays false.
        /// </summary>
        private DateTime GetLastAccessTime(string strCookie, ref bool bIsExist)
        {
            DateTime result = DateTime.MinValue;
            // The flag is reset first, so a caller's earlier value never leaks through when no row
            // exists.
            bIsExist = false;
            string strSQL = "Select * From sys_SRM_CheckInstall Where Cookie = @Cookie";
            System.Data.SqlClient.SqlParameter[] Params = { new System.Data.SqlClient.SqlParameter("Cookie", strCookie) };
            using (var dr = AlviZo.Data.Extensions.DbHelper.ExecuteReader(AlviZo.Data.Extensions.DbHelper.ConnectionString, System.Data.CommandType.Text, strSQL, Params))
            {
                if (dr.Read())
                {
                    result = ToDateTime(dr["LastAccessTime"]);
                    bIsExist = true;
                }
                dr.Close();
            }
            return result;
        }
        /// <summary>
        /// Serves two callers. A request with a cookie query value comes from the print control and
        /// records its contact time. A request with checkInstall comes from the page and gets the
        /// body "PrintControlInstall" or "NOT". Returning null lets MVC produce an empty result, so
        /// the text written to Response is the whole body. With neither value only the log line is
        /// written.
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult IsCheckInstall(string checkInstall)
        {
            string strResponse = null;
            // Timestamp prefix for the log line; one of the branches below adds the cookie.
            string strMessage = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss 访问，");

            if (Request.QueryString["cookie"] != null)
            {//将Access进来的机器的CookieExpires是否已经安装控件写入数据库
                string cookie = Request.QueryString["cookie"].ToString();
                UpdateCheckInstall(cookie);
                strMessage = strMessage + "上传的cookie:" + cookie;
            }
            else if (checkInstall != null)
            {
                strResponse = "PrintControlInstall";
                bool bIsExist = false;
                DateTime lastAccessTime = GetLastAccessTime(checkInstall, ref bIsExist);
                // "NOT" when no row exists or the last contact is more than 30 seconds old. A
                // contact 20 seconds ago reports installed; one 45 seconds ago does not.
                if (!bIsExist ||
                   (lastAccessTime.AddSeconds(30) < DateTime.Now))
                {
                    strResponse = "NOT";
                }

                Response.Clear();
                Response.Write(strResponse);
                strMessage = strMessage + "检测安装的值:" + checkInstall;
            }

            WriteLog(strMessage);
            return null;
        }

        /// <summary>
        /// POST form of the same check. Both values are read from the query string, not the form
        /// body. The HttpGet and HttpPost attributes decide which overload handles a request.
        /// </summary>
        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult IsCheckInstall()
        {
            string strResponse = null;
            string strMessage = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss 访问，");

            if (Request.QueryString["cookie"] != null)
            {//将Access进来的机器的CookieExpires是否已经安装控件写入数据库
                string cookie = Request.QueryString["cookie"].ToString();
                UpdateCheckInstall(cookie);
                strMessage = strMessage + "上传的cookie:" + cookie;
            }
            else if (Request.QueryString["checkInstall"] != null)
            {
                string curCookie = Request.QueryString["checkInstall"].ToString();
                strResponse = "PrintControlInstall";
                bool bIsExist = false;
                DateTime lastAccessTime = GetLastAccessTime(curCookie, ref bIsExist);
                if (!bIsExist ||
                   (lastAccessTime.AddSeconds(30) < DateTime.Now))
                {
                    strResponse = "NOT";
                }

                Response.Clear();
                Response.Write(strResponse);
                strMessage = strMessage + "检测安装的值:" + curCookie;
            }

            WriteLog(strMessage);
            return null;
        }

        /// <summary>
        /// Passes App.GetICSASNCode's value through as ResultFlag.
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetICSASNCode(string RoleEnCode,string WorkPoint)
        {
            var data = new
            {
                ResultFlag = App.GetICSASNCode(RoleEnCode, WorkPoint)
            };
            return Content(data.ToJson());
        }
        /// <summary>
        /// Serializes App's vendor list directly, without a rows wrapper.
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetVendor()
        {
            return Content(App.GetVendor().ToJson());
        }

        /// <summary>
        /// Serializes App's work point list directly, without a rows wrapper.
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetWorkPoint()
        {
            return Content(App.GetWorkPoint().ToJson());
        }


        /// <summary>
        /// Same paging pattern as GetGridJson, reading rows through App.GetInfoBySelectItemCode.
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetInfoBySelectItemCode(Pagination pagination,string queryJson)
        {
            var data=new
            {
                rows= App.GetInfoBySelectItemCode(queryJson, ref pagination),
                total=pagination.total,
                page=pagination.page,
                records=pagination.records
            };
            return Content(data.ToJson());
        }
        /// <summary>
        /// Same paging pattern, with an extra WorkPoint filter passed to App.
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetCartonGridJson(Pagination pagination, string queryJson,string WorkPoint)
        {
            var data = new
            {
                rows = App.GetCartonGridJson(queryJson, ref pagination, WorkPoint),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(data.ToJson());
        }

        /// <summary>
        /// Returns the lots App finds for the container value and work point, with no paging.
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetLotByContainer(string Value, string WorkPoint)
        {
            var data = new
            {
                rows = App.GetLotByContainer(Value, WorkPoint)
            };
            return Content(data.ToJson());
        }

        /// <summary>
        /// ICSASN is a serialized payload passed to App unchanged; a null or empty message from App
        /// means the save succeeded.
        /// </summary>
        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult SaveICSASNAndDetail(string ICSASN, string WorkPoint)
        {
            string ErrorMessage = App.SaveICSASNAndDetail(ICSASN, WorkPoint);
            if (!String.IsNullOrEmpty(ErrorMessage))
            {
                return Error(ErrorMessage);
            }
            else
            {
                return Success("添加成功！");
            }
        }
        /// <summary>
        /// Same convention as SaveICSASNAndDetail: any returned text is shown as the error.
        /// </summary>
        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult UpdateICSASNAndDetail(string ICSASN)
        {
            string ErrorMessage = App.UpdateICSASNAndDetail(ICSASN);
            if (!String.IsNullOrEmpty(ErrorMessage))
            {
                return Error(ErrorMessage);
            }
            else
            {
                return Success("修改成功！");
            }
        }

        /// <summary>
        /// Reads the enabled entries of one fixed item id from Sys_SRM_ItemsDetail, ordered by item
        /// code, as Code and Name pairs for a drop-down.
        /// </summary>
        public ActionResult GetContainerListType()
        {
            string sql = @"select F_ItemCode as Code,F_ItemName as Name from Sys_SRM_ItemsDetail where F_ItemId='6230217e-4413-4427-9bec-c67ba789eca9' and F_EnabledMark='1'  order by F_ItemCode";
            DataTable dt = AlviZo.Data.Extensions.SqlHelper.GetDataTableBySql(sql);
            return Content(dt.ToJson());
        }
        /// <summary>
        /// Same paging pattern, filtered by STNO and WorkPoint as well as queryJson.
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJsonUpload(Pagination pagination, string STNO, string queryJson,string WorkPoint)
        {
            var data = new
            {
                rows = App.GetGridJsonUpload(queryJson, STNO, ref pagination,WorkPoint),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(data.ToJson());
        }
        /// <summary>
        /// Same shape as GetGridJsonUpload but read through App.GetGridJsonUpload2.
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJsonUpload2(Pagination pagination, string STNO, string queryJson,string WorkPoint)
        {
            var data = new
            {
                rows = App.GetGridJsonUpload2(queryJson, STNO, ref pagination,WorkPoint),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(data.ToJson());
        }
        /// <summary>
        /// Saves each posted file under File/VendorFile/{VenCode}/{STNO+InvCode+BatchCode}, then
        /// records the upload through App. After the loop, OldFileName and newFileName hold the
        /// values from the final file, or empty strings when no file was posted. Any exception is
        /// returned as an error carrying its message.
        /// </summary>
        [HttpPost]
        public ActionResult UpLoadFile(string STNO, string InvCode,string BatchCodeNum, string BatchCode, string VenCode, string Type)
        {
            try
            {
                string result = "";
                string strUserCode = AlviZo.Code.OperatorProvider.Provider.GetCurrent().UserCode;
                string OldFileName = "";
                string newFileName = "";
                var location = AlviZo.Code.OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');//当前登录用户所在的工作点
                // The folder name is a plain concatenation: STNO "S1", InvCode "I2" and BatchCode
                // "B3" give "S1I2B3".
                var dir = STNO + InvCode + BatchCode;
                var VendorRoot = System.Web.HttpContext.Current.Server.MapPath("~/File/VendorFile/");//供应商文件根目录
                System.Web.HttpFileCollection files = System.Web.HttpContext.Current.Request.Files;
                for (int i = 0; i < files.Count; i++)
                {
                    // Name without extension plus extension equals the bare file name, so a client
                    // path such as C:\docs\cert.pdf reduces to cert.pdf.
                    OldFileName = System.IO.Path.GetFileNameWithoutExtension(files[i].FileName) + System.IO.Path.GetExtension(files[i].FileName);
                    if (IsScriptFile(OldFileName))
                    {
                        return Error("不允许上传该类型的文件！");
                    }

                    var FilesPath = System.Web.HttpContext.Current.Server.MapPath("~/File/VendorFile/" + VenCode + "/" + dir);//文件存储路径
                    // VenCode and dir come from the request, so the mapped folder must still lie
                    // inside the vendor root before anything is created.
                    if (!IsPathUnderFolder(VendorRoot, FilesPath))
                    {
                        return Error("文件路径无效！");
                    }
                    if (!System.IO.Directory.Exists(FilesPath))
                    {
                        System.IO.Directory.CreateDirectory(FilesPath);
                    }
                    newFileName = System.Web.HttpContext.Current.Server.MapPath("~/File/VendorFile/" + VenCode + "/" + dir + "/" + OldFileName);//文件名
                    // The file name is checked separately against its own folder before any bytes
                    // are written.
                    if (!IsPathUnderFolder(FilesPath, newFileName))
                    {
                        return Error("文件路径无效！");
                    }
                    // The buffer is sized from the posted ContentLength and filled from the upload
                    // stream.
                    int fileContentLen = files[i].ContentLength;
                    byte[] byteArr = new byte[fileContentLen];
                    files[i].InputStream.Read(byteArr, 0, fileContentLen);
                    // FileMode.Create replaces a file of the same name already in the folder.
                    System.IO.FileStream fs = new System.IO.FileStream(newFileName, System.IO.FileMode.Create);
                    fs.Write(byteArr, 0, byteArr.Length);
                    fs.Flush();
                    fs.Close();
                    fs.Dispose();
                }
                // Type "1" selects App.UpLoadFile; any other value, including null, selects
                // UpLoadFile2.
                if (Type == "1")
                {
                    result = App.UpLoadFile(STNO, InvCode, BatchCode, VenCode, BatchCodeNum, OldFileName, newFileName);
                }
                else
                {
                    result = App.UpLoadFile2(STNO, InvCode, BatchCode, VenCode, BatchCodeNum, OldFileName, newFileName);
                }
                if (!string.IsNullOrEmpty(result))
                {
                    return Error(result);
                }
                return Success("上传成功！");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
        /// <summary>
        /// Both paths are normalized with GetFullPath, which resolves any ".." segments, and the
        /// base gets exactly one trailing separator. This stops a sibling such as …\S1x from
        /// matching base …\S1, and means the base folder itself does not count as under itself. The
        /// comparison ignores case.
        /// </summary>
        private static bool IsPathUnderFolder(string baseFolder, string path)
        {
            string root = System.IO.Path.GetFullPath(baseFolder).TrimEnd('\\', '/') + System.IO.Path.DirectorySeparatorChar;
            string full = System.IO.Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Passes App.CheckIsASNAudit's value through as RowFlag.
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult CheckIsASNAudit()
        {
            var data = new
            {
                RowFlag = App.CheckIsASNAudit(),
            };
            return Content(data.ToJson());
        }
        /// <summary>
        /// Returns App.ISEableReport's result for the given code, vendor and type as RowFlag.
        /// </summary>
        public ActionResult ISEableReport(string Code, string VenCode, string Type)
        {
            var data = new
            {
                RowFlag = App.ISEableReport(Code, VenCode, Type),
            };
            return Content(data.ToJson());
        }

        /// <summary>
        /// Passes App.IsASNByCarton's value through as RowFlag.
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult IsASNByCarton()
        {
            var data = new
            {
                RowFlag = App.IsASNByCarton(),
            };
            return Content(data.ToJson());
        }
    }
}
