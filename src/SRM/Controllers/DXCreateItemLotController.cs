/*
 * Serves the pages and AJAX endpoints for generating, listing, deleting and printing item lot
 * barcodes against purchase orders and outsourcing orders, with a matching set of NOGK actions.
 * Most actions pass their arguments to a DXCreateItemLotApp instance and return its data as JSON,
 * taking paging totals from the Pagination object that the App receives by reference. PrintItemLot
 * queries lot or shipment rows through parameterized IN lists and hands them to a PrintJson
 * report. It then raises the lots' print counters and returns the report location together with
 * the print-control install state. That install state comes from an InstallPrintControl cookie
 * matched against sys_SRM_CheckInstall, a table the IsCheckInstall endpoint keeps current through
 * its cookie and checkInstall query values.
 */
using AlviZo.Application.SRM;
using AlviZo.Code;
using AlviZo.Data.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace AlviZo.Web.Areas.SRM.Controllers
{
    /// <summary>
    /// The print fields below are written by SetCookieAndURL and PrintItemLot and read back within
    /// the same PrintItemLot call to build its JSON reply.
    /// </summary>
    public class DXCreateItemLotController : ControllerBase
    {
        /// <summary>
        /// Application-layer object behind the grid, generate, delete and lookup actions; the print
        /// and install-check code calls DbHelper and SqlHelper directly instead.
        /// </summary>
        DXCreateItemLotApp App = new DXCreateItemLotApp();

        #region 变量定义
        /// <summary>
        /// SetCookieAndURL sets this to false at its start and back to true only when the browser's
        /// cookie already has a row in sys_SRM_CheckInstall; PrintItemLot returns it to the caller.
        /// </summary>
        protected bool bIsInstallPrintControl = true;
        //Cookie
        protected string strPrintControlCookie = "";
        /// <summary>
        /// Holds the value PrintFunction.EnBase64 gives for the report URL in PrintItemLot, sent
        /// back as strPrintData.
        /// </summary>
        protected string strPrintData;
        #endregion

        #region 视图功能

        // 返回视图
        public ActionResult Index()
        {
            // Returns the default view without a model.
            return View();
        }
        /// <summary>
        /// PO表格绑定
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJson(Pagination pagination, string queryJson)
        {
            // Pagination is passed by ref, so whatever the App writes into total, page and records
            // while querying is only visible after this call; the anonymous object below must
            // therefore be built afterwards, not before.
            var data_Source = App.GetGridJson(queryJson, ref pagination);
            // Puts the paging counters beside the rows so a single JSON reply carries both.
            var result = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data_Source
            };
            return Content(result.ToJson());
        }
        /// <summary>
        /// 委外订单列表绑定
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJsonWeiWai(Pagination pagination, string queryJson)
        {
            // Same flow as GetGridJson but for outsourcing orders; the paging counters again come
            // back through the ref Pagination.
            var data_Source = App.GetGridJsonWeiWai(queryJson, ref pagination);
            var result = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data_Source
            };
            return Content(result.ToJson());
        }
        /// <summary>
        /// 取从表数据
        /// </summary>
        /// <param name="POCode"></param>
        /// <param name="PORow"></param>
        /// <param name="WorkPoint"></param>
        /// <param name="pagination"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSubGridJson(string POCode, string PORow, string WorkPoint, Pagination pagination)
        {
            // Detail rows for one order line, identified by POCode, PORow and WorkPoint, paged the
            // same way as the master grids.
            var data_Source = App.GetSubGridJson(POCode, PORow, WorkPoint, ref pagination);
            var result = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data_Source
            };
            return Content(result.ToJson());
        }

        /// <summary>
        /// Form2, Form3 and Form4 each return the view of the same name with no model.
        /// </summary>
        public ActionResult Form2()
        {
            return View();
        }
        public ActionResult Form3()
        {
            return View();
        }

        public ActionResult Form4()
        {
            return View();
        }

        #endregion

        #region 提交数据

        /// <summary>
        /// 批量生成物料批次条码
        /// </summary>
        /// <param name="POCode"></param>
        /// <param name="PORow"></param>
        /// <param name="keyValue"></param>
        /// <param name="WorkPoint"></param>
        /// <param name="IsEable"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitForm(string POCode, string PORow, string keyValue, string WorkPoint, string IsEable)
        {
            // The App returns a count of created lots; only a positive count is reported as
            // success, so both zero (nothing generated) and a negative value give the error reply.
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
        /// <summary>
        /// 批量生成物料批次条码（委外）
        /// </summary>
        /// <param name="OOCode"></param>
        /// <param name="Sequence"></param>
        /// <param name="keyValue"></param>
        /// <param name="WorkPoint"></param>
        /// <param name="IsEable"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitFormWeiWai(string OOCode, string Sequence, string keyValue, string WorkPoint, string IsEable)
        {
            // Outsourcing variant of SubmitForm: OOCode and Sequence take the place of POCode and
            // PORow, with the same positive-count success rule.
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

        /// <summary>
        /// Unlike the paged detail actions, this one takes no Pagination and returns just a rows
        /// object, so the whole detail set for the order line comes back in one reply.
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSubGridJsonByCreate(string POCode, string PORow, string WorkPoint)
        {
            var data_Source = App.GetSubGridJsonByCreate(POCode, PORow, WorkPoint);
            var result = new { rows = data_Source };
            return Content(result.ToJson());
        }
        /// <summary>
        /// Companion of GetSubGridJsonByCreate with the same arguments and the same unpaged rows
        /// reply, backed by the App's GetSubGridJsonByCreateBYMore query.
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSubGridJsonByCreateBYMore(string POCode, string PORow, string WorkPoint)
        {
            var data_Source = App.GetSubGridJsonByCreateBYMore(POCode, PORow, WorkPoint);
            var result = new { rows = data_Source };
            return Content(result.ToJson());
        }
        /// <summary>
        /// 取从表数据(托外生成)
        /// </summary>
        /// <param name="OOCode"></param>
        /// <param name="Sequence"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSubGridJsonByCreateWeiWai(string OOCode, string Sequence, string WorkPoint)
        {
            // Outsourcing-order version keyed by OOCode and Sequence; unpaged, rows only.
            var data_Source = App.GetSubGridJsonByCreateWeiWai(OOCode, Sequence, WorkPoint);
            var result = new { rows = data_Source };
            return Content(result.ToJson());
        }
        /// <summary>
        /// 取从表数据(托外生成)
        /// </summary>
        /// <param name="OOCode"></param>
        /// <param name="Sequence"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSubGridJsonByCreateWeiWaiByMore(string OOCode, string Sequence, string WorkPoint)
        {
            // Same keys and reply shape as GetSubGridJsonByCreateWeiWai, backed by the App's
            // ByMore query.
            var data_Source = App.GetSubGridJsonByCreateWeiWaiByMore(OOCode, Sequence, WorkPoint);
            var result = new { rows = data_Source };
            return Content(result.ToJson());
        }

        /// <summary>
        /// 获取物料批号
        /// </summary>
        /// <param name="InvCode"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>        
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetVendorLotNo(string InvCode, string WorkPoint)
        {
            // Only the first cell of the first row is returned as LotNo; an empty table makes
            // Rows[0] throw, so this action expects the App to return at least one row.
            var data_Source = App.GetVendorLotNo(InvCode, WorkPoint);
            var result = new { LotNo = data_Source.Rows[0][0].ToString() };
            return Content(result.ToJson());
        }

        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteItemLot(string keyValue, string WorkPoint)
        {
            // Strips one character from each end of both arguments before use, so "[x]" becomes
            // "x"; a null value, or one shorter than two characters, makes Substring throw before
            // the App is reached.
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            // The App reports failure as a message string: null, empty or whitespace means the
            // delete went through, and anything else is shown to the user as the error text.
            string strResult = App.DeleteItemLot(keyValue, WorkPoint);
            if (string.IsNullOrWhiteSpace(strResult))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(strResult);
            }
        }
        #endregion

        #region 打印

        //获取URL主文件路径
        private string GetUrlPath()
        {
            // Request.Url holds the full request address; cutting after the last slash drops the
            // action name, so a call to .../DXCreateItemLot/PrintItemLot yields
            // .../DXCreateItemLot/, the base for both the IsCheckInstall callback and the
            // PrintTemp report URL.
            string surlpath = Request.Url.ToString();
            int idx = surlpath.LastIndexOf("/");
            surlpath = surlpath.Substring(0, idx + 1);
            return surlpath;
        }
        /// <summary>
        /// Resets the install flag and cookie, then either reuses the browser's InstallPrintControl
        /// cookie (the flag turns true only if sys_SRM_CheckInstall already holds that value) or
        /// issues a new GUID cookie. Finally it gives the PrintJson the cookie and the
        /// IsCheckInstall address; PrintItemLot calls it after CheckRegister and before querying
        /// any rows.
        /// </summary>
        private void SetCookieAndURL(PrintJson pJson)
        {
            //清除状态
            bIsInstallPrintControl = false;
            strPrintControlCookie = "";
            //Cookie
            HttpCookie myCookie = Request.Cookies["InstallPrintControl"];
            // A returning browser keeps its cookie value, so the same sys_SRM_CheckInstall row
            // keeps matching from one print to the next.
            if (myCookie != null)
            {
                strPrintControlCookie = myCookie.Value.ToString();
                string sql = "Select * From sys_SRM_CheckInstall Where Cookie = @Cookie";
                System.Data.SqlClient.SqlParameter[] parameter = new System.Data.SqlClient.SqlParameter[]{
                    new System.Data.SqlClient.SqlParameter("Cookie", strPrintControlCookie)
                };
                // Only existence matters here: any matching row sets the flag, and its
                // LastAccessTime is not checked, unlike the 30-second test in IsCheckInstall.
                using (System.Data.SqlClient.SqlDataReader reader = DbHelper.ExecuteReader(DbHelper.ConnectionString, System.Data.CommandType.Text, sql, parameter))
                {
                    if (reader.Read())
                        bIsInstallPrintControl = true;
                    reader.Close();
                }
                //设置10年时间
                myCookie.Expires = DateTime.Now.AddYears(10);
                // SetCookie sends the cookie back with the new expiry, so a browser that keeps
                // printing has its cookie pushed ten years ahead each time.
                Response.SetCookie(myCookie);
            }
            else
            {
                // First visit: a fresh GUID becomes the cookie value; no row exists for it yet, so
                // bIsInstallPrintControl stays false until IsCheckInstall records that value.
                strPrintControlCookie = System.Guid.NewGuid().ToString();
                myCookie = new HttpCookie("InstallPrintControl", strPrintControlCookie);
                myCookie.Expires = DateTime.Now.AddYears(10);
                Response.Cookies.Add(myCookie);
            }
            // The URL passed to the print component is this controller's address
            // followed by IsCheckInstall.
            string strCheckInstallUrl = GetUrlPath() + "IsCheckInstall";
            pJson.SetCookieAndURL(strPrintControlCookie, strCheckInstallUrl);

        }

        //将逗号分隔的值转换为参数列表
        private static string BuildInList(string values, string prefix, List<System.Data.SqlClient.SqlParameter> parameters)
        {
            // Turns a comma list into SQL parameter names so the IN clauses carry values as
            // parameters. Names are prefix plus the list's current count, so calls sharing one
            // list never collide: with an empty list, "'12','15'" and prefix ID add @ID0 and @ID1
            // and return "@ID0,@ID1"; a following "'A'" with prefix WorkPoint then adds
            // @WorkPoint2.
            List<string> names = new List<string>();
            foreach (string item in values.Split(','))
            {
                // Removes surrounding whitespace and any quotes at either end, so ' 12 ', "12" and
                // 12 all give 12; pieces that end up empty, such as those from a doubled or
                // trailing comma, are skipped.
                string value = item.Trim().Trim('\'', '"').Trim();
                if (value.Length == 0)
                    continue;
                string name = "@" + prefix + parameters.Count.ToString();
                parameters.Add(new System.Data.SqlClient.SqlParameter(name, value));
                names.Add(name);
            }
            // With no usable values the clause becomes IN (NULL), which matches no row, instead of
            // the invalid IN ().
            return names.Count > 0 ? string.Join(",", names) : "NULL";
        }

        /// <summary>
        /// Builds a label report for the selected lots. Type picks both template and query: 1 and 2
        /// read ICSInventoryLot joined to purchase or outsourcing orders and use lot.fr3, while 3
        /// and 4 read ICSFinishedProductShipment and use lot1.fr3 with two records per report row.
        /// After the report is made the print counters are raised, and the JSON reply carries the
        /// encoded report URL and the install state.
        /// </summary>
        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult PrintItemLot(string keyValue, string WorkPoint, string Type)
        {
            string path = "";
            // Same one-character trim at each end as DeleteItemLot; what remains is the comma list
            // BuildInList splits.
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            string FilePath = "";
            // Any Type other than "3" or "4", null included, gets lot.fr3.
            if (Type != "3" && Type != "4")
            {
                FilePath = Server.MapPath("/ReportFile/") + "lot.fr3";
            }
            else
            {
                FilePath = Server.MapPath("/ReportFile/") + "lot1.fr3";
            }
            // Report output goes to the PrintTemp folder under the current request path; the name
            // ShowReport returns is later joined to the matching URL.
            PrintJson pJson = new PrintJson(Server.MapPath("./PrintTemp"), FilePath);
            pJson.CheckRegister("示例公司", "YOUR_PRINT_REGISTER_KEY");
            // Must run before the reply is built: it sets bIsInstallPrintControl and
            // strPrintControlCookie, which the JSON below reads.
            this.SetCookieAndURL(pJson);
            string sql = "";
            // One parameter list serves both IN clauses; because BuildInList numbers by list
            // count, the WorkPoint names continue after the ID names, e.g. @ID0, @ID1,
            // @WorkPoint2.
            List<System.Data.SqlClient.SqlParameter> parameters = new List<System.Data.SqlClient.SqlParameter>();
            // TrimEnd drops a trailing comma such as the one in "1,2,"; BuildInList would skip
            // that empty piece anyway.
            string idList = BuildInList(keyValue.TrimEnd(','), "ID", parameters);
            string workPointList = BuildInList(WorkPoint.Trim(','), "WorkPoint", parameters);
            // Purchase-order labels: each lot reaches its order line through ICSInventoryLotDetail
            // and is also joined to item, batch extension, batch-enabled warehouse, vendor and ASN
            // detail. erweima follows VenCode_InvCode_Quantity_InvUnit plus
            // BatchCode_ProductDate_LotNo; under SQL Server's default settings a NULL in any part,
            // such as a lot with no extension row, makes the whole value NULL. exprdate is
            // ProductDate plus EffectiveDays, and style 23 formats dates as yyyy-mm-dd.
            if (Type == "1")
            {
                sql = @"SELECT distinct b.ExtensionID,a.InvCode,a.LotNo AS QRLotNo,b.POCode,CONVERT(varchar(100),b.CreateDateTime, 23) PODate,g.BatchCode,a.Quantity,c.InvName,
c.InvStd,
c.ClassName,c.InvDesc,
b.VenCode,h.VenName,c.InvUnit,f.WarehouseName,
a.LotNO AS QRLotNo,CONVERT(varchar(100), a.ProductDate, 23) as PRODUCTDATE,CONVERT(varchar(100), b.PlanArriveDate, 23) as PreArriveDate
,CAST(b.VenCode+'_'+a.InvCode+'_'+CAST(a.Quantity AS  NVARCHAR(20))+'_'+c.InvUnit+g.BatchCode+'_'+CONVERT(varchar(100), a.ProductDate, 23)+'_' +a.LotNo AS NVARCHAR(100)) AS erweima
,a.EATTRIBUTE3,CONVERT(varchar(100),dateadd(day,c.EffectiveDays,a.ProductDate), 23) AS exprdate,i.asnCode,b.EATTRIBUTE3 as DXEATTRIBUTE3
,a.EATTRIBUTE4 as DXEATTRIBUTE4,b.EATTRIBUTE4 as PODXEATTRIBUTE4
FROM dbo.ICSInventoryLot a 
left join ICSExtension g on a.ExtensionID=g.ID and a.WorkPoint=g.WorkPoint
left join ICSInventoryLotDetail e on a.lotNo=e.LotNo and a.WorkPoint=e.WorkPoint
LEFT JOIN dbo.ICSPurchaseOrder b ON b.POCode=e.TransCode AND b.Sequence=e.TransSequence AND a.WorkPoint=b.WorkPoint
LEFT JOIN dbo.ICSInventory c ON a.InvCode=c.InvCode AND a.WorkPoint=c.WorkPoint
left join dbo.ICSInventoryBatchEnable d on c.InvCode=d.InvCode and c.WorkPoint=d.WorkPoint AND d.BatchEnable=1
left join ICSWarehouse f on d.WHCode=f.WarehouseCode and d.WorkPoint=f.WorkPoint
left join ICSVendor h on b.VenCode=h.VenCode and b.WorkPoint=h.WorkPoint
LEFT JOIN icsasndetail i ON a.lotNO=i.LotNO AND a.workPoint=i.workPoint
where  a.ID IN (" + idList + ") and a.WorkPoint in (" + workPointList + ")";
            }
            // Same columns as Type 1, but the order comes from ICSOutsourcingOrder, with OOCode
            // reported as POCode, and the ASN number from ICSOASNDetail, so both types fill the
            // same lot.fr3 fields.
            if (Type == "2")
            {
                sql = @"SELECT distinct b.ExtensionID,a.InvCode,a.LotNo AS QRLotNo,b.OOCode as POCode,CONVERT(varchar(100),b.CreateDateTime, 23) PODate,g.BatchCode,a.Quantity,c.InvName,
                            c.InvStd,
                            c.ClassName,c.InvDesc,
                            b.VenCode,h.VenName,c.InvUnit,f.WarehouseName,
                            a.LotNO AS QRLotNo,CONVERT(varchar(100), a.ProductDate, 23) as PRODUCTDATE,CONVERT(varchar(100), b.PlanArriveDate, 23) as PreArriveDate
                            ,CAST(b.VenCode+'_'+a.InvCode+'_'+CAST(a.Quantity AS  NVARCHAR(20))+'_'+c.InvUnit+g.BatchCode+'_'+CONVERT(varchar(100), a.ProductDate, 23)+'_' +a.LotNo AS NVARCHAR(100)) AS erweima
                            ,a.EATTRIBUTE3,CONVERT(varchar(100),dateadd(day,c.EffectiveDays,a.ProductDate), 23) AS exprdate,i.OASNCode as asnCode,b.EATTRIBUTE3 as DXEATTRIBUTE3
                            ,a.EATTRIBUTE4 as DXEATTRIBUTE4,b.EATTRIBUTE4 as PODXEATTRIBUTE4
                            FROM dbo.ICSInventoryLot a 
                            left join ICSExtension g on a.ExtensionID=g.ID and a.WorkPoint=g.WorkPoint
                            left join ICSInventoryLotDetail e on a.lotNo=e.LotNo and a.WorkPoint=e.WorkPoint
                            LEFT JOIN dbo.ICSOutsourcingOrder b ON b.OOCode=e.TransCode AND b.Sequence=e.TransSequence AND a.WorkPoint=b.WorkPoint
                            LEFT JOIN dbo.ICSInventory c ON a.InvCode=c.InvCode AND a.WorkPoint=c.WorkPoint
                            left join dbo.ICSInventoryBatchEnable d on c.InvCode=d.InvCode and c.WorkPoint=d.WorkPoint AND d.BatchEnable=1
                            left join ICSWarehouse f on d.WHCode=f.WarehouseCode and d.WorkPoint=f.WorkPoint
                            left join ICSVendor h on b.VenCode=h.VenCode and b.WorkPoint=h.WorkPoint
                            LEFT JOIN ICSOASNDetail i ON a.lotNO=i.LotNO AND a.workPoint=i.workPoint
                            where  a.ID IN (" + idList + ") and a.WorkPoint in (" + workPointList + ")";
            }
            // Type 3: finished-product shipment rows with item name and spec and the vendor of the
            // linked purchase-order line; EATTRIBUTE10 is exposed as EATTRIBUTE3 and Quantity is
            // converted to two decimals.
            if (Type == "3")
            {
                sql = @"SELECT a.InvCode,b.InvName,LotNo AS QRLotNo,b.InvStd,a.TransCode,a.EATTRIBUTE10 AS EATTRIBUTE3,CONVERT(DECIMAL(16,2), a.Quantity) AS Quantity,CONVERT(varchar(100), a.ProductDate, 23) as PRODUCTDATE,c.VenCode
                                    FROM ICSFinishedProductShipment a
                                    LEFT JOIN ICSInventory b ON a.InvCode=b.InvCode AND a.WorkPoint=b.WorkPoint
                                    LEFT JOIN ICSPurchaseOrder c ON a.TransCode=c.PoCode AND a.TransSequence=c.Sequence AND a.WorkPoint=c.WorkPoint
                                    where  a.ID IN (" + idList + ") and a.WorkPoint in (" + workPointList + ")";
            }
            // Type 4: same columns as Type 3, with VenCode taken from the outsourcing order line
            // instead.
            if (Type == "4")
            {
                sql = @"  SELECT a.InvCode,b.InvName,LotNo AS QRLotNo,b.InvStd,a.TransCode,a.EATTRIBUTE10 AS EATTRIBUTE3,CONVERT(DECIMAL(16,2), a.Quantity) AS Quantity,CONVERT(varchar(100), a.ProductDate, 23) as PRODUCTDATE,c.VenCode
                             FROM ICSFinishedProductShipment a
                             LEFT JOIN ICSInventory b ON a.InvCode = b.InvCode AND a.WorkPoint = b.WorkPoint
                             LEFT JOIN ICSOutsourcingOrder c ON a.TransCode = c.OOCode AND a.TransSequence = c.Sequence AND a.WorkPoint = c.WorkPoint
                             where  a.ID IN (" + idList + ") and a.WorkPoint in (" + workPointList + ")";
            }
            // Runs with the collected @ID and @WorkPoint parameters; the rows go to the report as
            // they are, or are paired first for Types 3 and 4.
            DataTable dt = DbHelper.ExecuteTable(DbHelper.ConnectionString, CommandType.Text, sql, true, parameters.ToArray());

            // Types 3 and 4 print two records side by side, so dt is reshaped into dtDouble, where
            // each row holds two source rows.
            if (Type == "3" || Type == "4")
            {
                DataTable dtDouble = new DataTable();
                #region 表头合并
                //表头合并
                for (int i = 1; i < 3; i++)
                {
                    int j = 0;

                    // Each outer pass adds every column again with the suffix 1 or 2, so InvCode,
                    // QRLotNo become InvCode1, QRLotNo1, InvCode2, QRLotNo2, matching the order in
                    // which two rows' values are joined below.
                    foreach (DataColumn dc in dt.Columns)
                    {
                        if (j == dt.Columns.Count)
                        {

                            break;
                        }
                        dtDouble.Columns.Add(dc.ColumnName + i.ToString());
                        j++;
                    }
                }
                #endregion

                #region 空数据补齐
                // Filler of single spaces, one per source column, for a last record with no
                // partner; dt.Rows[0] is read for the width, so this branch expects at least one
                // result row.
                string[] strinfos = new string[dt.Rows[0].ItemArray.ToList().Count];
                int count = strinfos.GetLength(0);
                for (int i = 0; i < count; i++)
                {
                    strinfos[i] = " ";
                }
                #endregion

                #region 2行转1行
                // The index moves by two per pass, once here and once inside the body: with 5
                // rows, passes start at 0, 2 and 4, giving output rows (0,1), (2,3) and (4,
                // filler).
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    var list = dt.Rows[i].ItemArray.ToList();
                    i++;
                    if (i < dt.Rows.Count)
                    {
                        list.AddRange(dt.Rows[i].ItemArray.ToList());
                    }
                    else
                    {
                        // Odd row count: the filler fills the second half so the value count still
                        // equals dtDouble's column count.
                        list.AddRange(strinfos);
                    }
                    dtDouble.Rows.Add(list.ToArray());
                }
                #endregion

                // The paired table goes to the report in place of dt, so each report row shows two
                // records.
                path = pJson.ShowReport(dtDouble);
            }
            else
            {
                path = pJson.ShowReport(dt);
            }
            //通过后，实际返回指向到PrintTemp中物理路径的Report
            var urlPath = GetUrlPath() + "PrintTemp/";
            // ShowReport's result is a name inside PrintTemp; joined to the controller's base URL
            // it becomes a URL under PrintTemp.
            path = urlPath + path;
            //返回打印结果
            strPrintData = PrintFunction.EnBase64(path);

            // The reply combines the encoded report URL with the install state and cookie that
            // SetCookieAndURL produced.
            var jsonData = new
            {
                strPrintData = strPrintData,
                bIsInstallPrintControl = bIsInstallPrintControl,
                strPrintControlCookie = strPrintControlCookie,//Cookie
            };


            // The update builds a fresh parameter list from the same inputs; WorkPoint uses
            // TrimEnd here and Trim for the select, and since BuildInList drops the empty piece a
            // leading comma would leave, both lists end up with the same values.
            List<System.Data.SqlClient.SqlParameter> updateParameters = new List<System.Data.SqlClient.SqlParameter>();
            string updateIdList = BuildInList(keyValue.TrimEnd(','), "ID", updateParameters);
            string updateWorkPointList = BuildInList(WorkPoint.TrimEnd(','), "WorkPoint", updateParameters);
            // PrintTimes starts from 0 when it is NULL, so the first print stores 1. Only an
            // exception from the query above leaves the counter unchanged; a report file that
            // fails to write does not.
            string sql2 = @"UPDATE dbo.ICSInventoryLot 
                            SET PrintTimes=ISNULL(PrintTimes,0)+1,
                            LastPrintUser='',
                            LastPrintTime=GETDATE()
                            WHERE ID IN (" + updateIdList + ") and WorkPoint in (" + updateWorkPointList + ")";
            // The counter update runs after the report is made and before the reply, so a returned
            // JSON follows a completed update; an exception here ends the request without that
            // reply.
            SqlHelper.ExecuteNonQuery(sql2, updateParameters.ToArray());
            return Content(jsonData.ToJson());
        }

        //记录日志
        private void WriteLog(string strMessage)
        {
            // Appends one line to Cookie_Log.txt under the current request path, creating the file
            // first if it is missing. Any I/O error is caught and ignored, so logging never stops
            // the install check, and the finally block closes whichever writer was opened.
            string filePath = Server.MapPath("./Cookie_Log.txt");

            System.IO.StreamWriter sr = null;
            try
            {
                if (!System.IO.File.Exists(filePath))
                {
                    sr = System.IO.File.CreateText(filePath);
                }
                else
                {
                    sr = System.IO.File.AppendText(filePath);
                }

                sr.WriteLine(strMessage);
            }
            catch
            { }
            finally
            {
                if (sr != null)
                    sr.Close();
            }
        }
        //在 CheckInstall 表中记录/更新一条记录
        private void UpdateCheckInstall(string strCookie)
        {
            //1.查找是否存在请求中Cookie值的值
            bool bIsExist = false;
            // Read then write: the existence check picks UPDATE or INSERT, so a cookie normally
            // keeps one row whose LastAccessTime is refreshed on each report-in.
            GetLastAccessTime(strCookie, out bIsExist);
            //2.更新记录，如果不存在则插入一条新Cookie的记录
            string sql = "";
            System.Data.SqlClient.SqlParameter[] parameter = new System.Data.SqlClient.SqlParameter[]{
                    new System.Data.SqlClient.SqlParameter("Cookie", strCookie)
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
            DbHelper.ExecuteNonQuery(DbHelper.ConnectionString, System.Data.CommandType.Text, sql, parameter);
        }

        //强制转换到 dataTime ， 如果Exp 出现异常则返回 DateTime.MinValue
        public DateTime ToDateTime(object SrcValue)
        {
            // DBNull and anything Convert.ToDateTime rejects both become DateTime.MinValue, so
            // callers cannot tell a bad value from a missing one.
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

        //查找最后的访问时间，如果查找不到返回结果，则返回时间是  DateTime.MinValue
        //bIsExist值 如果为 true 说明记录存在，如果是false 则说明不存在记录
        private DateTime GetLastAccessTime(string strCookie, out bool bIsExist)
        {
            // With no matching row, both the false out flag and the MinValue return say so; a row
            // whose LastAccessTime is NULL gives MinValue with the flag true.
            DateTime dtLastAccessTime = DateTime.MinValue;

            bIsExist = false;
            string sql = "Select * From sys_SRM_CheckInstall Where Cookie = @Cookie";
            System.Data.SqlClient.SqlParameter[] parameter = new System.Data.SqlClient.SqlParameter[]{
                new System.Data.SqlClient.SqlParameter("Cookie", strCookie)
            };
            using (System.Data.SqlClient.SqlDataReader reader = DbHelper.ExecuteReader(DbHelper.ConnectionString, System.Data.CommandType.Text, sql, parameter))
            {
                if (reader.Read())
                {
                    dtLastAccessTime = ToDateTime(reader["LastAccessTime"]);
                    bIsExist = true;
                }
                reader.Close();
            }
            return dtLastAccessTime;
        }
        /// <summary>
        /// Same two cases as the public IsCheckInstall, except that the value to check comes in as
        /// the checkInstall argument instead of from the query string.
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly]
        private ActionResult IsCheckInstall(string checkInstall)
        {
            //default
            String strResult = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss 访问，");
            if (Request.QueryString["cookie"] != null)
            {
                //情况1. 客户端上传cookie信息，记录cookie最后的使用时间
                string strCookie = Request.QueryString["cookie"].ToString();
                UpdateCheckInstall(strCookie);
                strResult += "上传的cookie:" + strCookie;
            }
            else if (checkInstall != null)
            {
                //情况2. 客户端检测用cookie是否安装成功
                string strCookie = checkInstall;
                string result = "PrintControlInstall";

                bool bIsExist = false;
                DateTime dtLastAccessTime = GetLastAccessTime(strCookie, out bIsExist);
                //要求30秒内要有访问记录
                if (!bIsExist || (dtLastAccessTime.AddSeconds(30) < DateTime.Now))//要求30s内
                    result = "NOT";
                //输出
                Response.Clear();
                Response.Write(result);
                strResult += "检测安装的值:" + strCookie;
            }

            WriteLog(strResult);
            return null;
        }
        /// <summary>
        /// Handles requests to the address SetCookieAndURL gives PrintJson. With a cookie query
        /// value it records that cookie's access time; with checkInstall it writes
        /// PrintControlInstall or NOT straight into the response. It returns null, so the only body
        /// is what Response.Write produced, and each call is logged.
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult IsCheckInstall()
        {
            //default
            String strResult = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss 访问，");
            if (Request.QueryString["cookie"] != null)
            {
                //情况1. 客户端上传cookie信息，记录cookie最后的使用时间
                string strCookie = Request.QueryString["cookie"].ToString();
                // The cookie case is tested first: a request carrying both cookie and checkInstall
                // is treated only as a report-in.
                UpdateCheckInstall(strCookie);

                strResult += "上传的cookie:" + strCookie;
            }
            else if (Request.QueryString["checkInstall"] != null)
            {
                //情况2. 客户端检测用cookie是否安装成功
                string strCookie = Request.QueryString["checkInstall"];
                string result = "PrintControlInstall";

                bool bIsExist = false;
                // Installed means a row exists and was touched within 30 seconds: a last access at
                // 10:00:00 passes a check at 10:00:20, since 10:00:30 is not earlier than now, but
                // fails at 10:00:31.
                DateTime dtLastAccessTime = GetLastAccessTime(strCookie, out bIsExist);
                //要求30秒内要有访问记录
                if (!bIsExist || (dtLastAccessTime.AddSeconds(30) < DateTime.Now))//要求30s内
                    result = "NOT";
                //输出
                Response.Clear();
                // Clearing first discards anything already buffered, so the body is exactly the
                // one word.
                Response.Write(result);
                strResult += "检测安装的值:" + strCookie;
            }

            // Logged for every call, including one with neither query value, which only records
            // the access time.
            WriteLog(strResult);
            return null;
        }
        #endregion

        /// <summary>
        /// 查找ICSExtensionEnable
        /// </summary>
        /// <param name="BeginTime"></param>
        /// <param name="EndTime"></param>
        /// <returns></returns>
        [HttpGet]
        public ActionResult SelectICSExtensionEnable(string BeginTime, string EndTime)
        {
            // Dates are passed through as strings; the App's result is serialized directly,
            // without the rows wrapper used by the grid actions.
            var data_Source = App.SelectICSExtensionEnable(BeginTime, EndTime);
            return Content(data_Source.ToJson());
        }
        /// <summary>
        /// 查找ICSInventoryEnable
        /// </summary>
        /// <param name="BeginTime"></param>
        /// <returns></returns>
        [HttpGet]
        public ActionResult SelectICSInventoryEnable(string BeginTime)
        {
            // Same direct serialization as SelectICSExtensionEnable, filtered by BeginTime only.
            var data_Source = App.SelectICSInventoryEnable(BeginTime);
            return Content(data_Source.ToJson());
        }
        /// <summary>
        /// 查找ICSColumnEnable根据条件ForLotEnable
        /// </summary>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        [HttpGet]
        public ActionResult SelectICSColumnEnableForLotEnable(string WorkPoint)
        {
            // Returns the App's column settings for WorkPoint as JSON without a wrapper.
            var data_Source = App.SelectICSColumnEnableForLotEnable(WorkPoint);
            return Content(data_Source.ToJson());
        }
        /// <summary>
        /// 数量生成判断
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public ActionResult GetQiSetNum(string keyValue)
        {
            // Passes keyValue to the App's quantity check and returns the result as JSON; unlike
            // most actions here it carries no HttpGet or HandlerAjaxOnly attribute.
            var data_Source = App.GetQiSetNum(keyValue);
            return Content(data_Source.ToJson());
        }


        #region 物料
        /// <summary>
        /// 获取物料批次管理
        /// </summary>
        /// <param name="InvCode"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>        
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetInventoryIsEnable(string InvCode, string WorkPoint)
        {
            var data_Source = App.GetInventoryIsEnable(InvCode, WorkPoint);
            // Like GetVendorLotNo, reads only cell [0][0] and so expects a non-empty table; the
            // value is sent as a string in IsEnable.
            var result = new { IsEnable = data_Source.Rows[0][0].ToString() };
            return Content(result.ToJson());
        }

        /// <summary>
        /// 获取物料批管理信息
        /// </summary>
        /// <param name="InvCode"></param>
        /// <returns></returns>        
        [HttpGet]
        public ActionResult GetInvBatchEnable(string InvCode)
        {
            // Returns the App's batch settings for InvCode as unwrapped JSON; no WorkPoint is
            // passed.
            var data_Source = App.GetInvBatchEnable(InvCode);
            return Content(data_Source.ToJson());
        }
        /// <summary>
        /// 查询是否委外完工回传
        /// </summary>
        /// <param name="BeginTime"></param>
        /// <param name="EndTime"></param>
        /// <returns></returns>
        public ActionResult GetWWComplete(string BeginTime,string EndTime)
        {
            // Passes the date range to the App and returns its result as unwrapped JSON.
            var data_Source = App.GetWWComplete(BeginTime, EndTime);
            return Content(data_Source.ToJson());
        }
        /// <summary>
        /// 获取批号借口判断
        /// </summary>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetLoadShowForColumn(string WorkPoint)
        {
            // Wraps the App's result in a rows object, without paging counters.
            var data_Source = App.GetLoadShowForColumn(WorkPoint);
            var result = new { rows = data_Source };
            return Content(result.ToJson());
        }
        /// <summary>
        /// 供应商批号
        /// </summary>
        /// <param name="InvCode"></param>
        /// <param name="WorkPoint"></param>
        /// <returns></returns>        
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetVendorBatchBYInvCodeZZ(string InvCode, string WorkPoint)
        {
            // Wrapped in try, so an empty table or an App exception comes back as an Error reply
            // carrying the exception message instead of failing the request.
            try
            {
                var data_Source = App.GetVendorBatchBYInvCodeZZ(InvCode, WorkPoint);
                var result = new { LotNo = data_Source.Rows[0][0].ToString() };
                return Content(result.ToJson());
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }

        }
        #endregion


        #region 无固扩批次绑定

        /// <summary>
        /// PO表格绑定
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJsonNOGK(Pagination pagination, string queryJson)
        {
            // NOGK master grid with the same ref Pagination contract as GetGridJson.
            var data_Source = App.GetGridJsonNOGK(queryJson, ref pagination);
            var result = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data_Source
            };
            return Content(result.ToJson());
        }


        /// <summary>
        /// 取从表数据
        /// </summary>
        /// <param name="POCode"></param>
        /// <param name="PORow"></param>
        /// <param name="WorkPoint"></param>
        /// <param name="pagination"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSubGridJsonNOGK(string POCode, string PORow, string WorkPoint, Pagination pagination)
        {
            // NOGK detail grid for one order line, paged like GetSubGridJson.
            var data_Source = App.GetSubGridJsonNOGK(POCode, PORow, WorkPoint, ref pagination);
            var result = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data_Source
            };
            return Content(result.ToJson());
        }

        /// <summary>
        /// 批量生成物料批次条码
        /// </summary>
        /// <param name="POCode"></param>
        /// <param name="PORow"></param>
        /// <param name="keyValue"></param>
        /// <param name="WorkPoint"></param>
        /// <param name="IsEable"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitFormNOGK(string POCode, string PORow, string keyValue, string WorkPoint, string IsEable)
        {
            // Same positive-count success rule as SubmitForm, using the App's NOGK generation.
            int count = App.SubmitFormNOGK(POCode, PORow, keyValue, WorkPoint, IsEable);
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
        public ActionResult DeleteItemLotNOGK(string keyValue, string WorkPoint)
        {
            // Same one-character trim at each end as DeleteItemLot, with the same
            // null-or-whitespace success rule on the App's message.
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            string strResult = App.DeleteItemLotNOGK(keyValue, WorkPoint);
            if (string.IsNullOrWhiteSpace(strResult))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(strResult);
            }
        }

        /// <summary>
        /// 委外订单列表绑定
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJsonWeiWaiNOGK(Pagination pagination, string queryJson)
        {
            // NOGK outsourcing master grid, paged through the ref Pagination.
            var data_Source = App.GetGridJsonWeiWaiNOGK(queryJson, ref pagination);
            var result = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data_Source
            };
            return Content(result.ToJson());
        }

        /// <summary>
        /// 取从表数据
        /// </summary>
        /// <param name="POCode"></param>
        /// <param name="PORow"></param>
        /// <param name="WorkPoint"></param>
        /// <param name="pagination"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSubGridJsonWeiWaiNOGK(string POCode, string PORow, string WorkPoint, Pagination pagination)
        {
            // The parameters keep PO names, but the App call is the outsourcing NOGK detail query.
            var data_Source = App.GetSubGridJsonWeiWaiNOGK(POCode, PORow, WorkPoint, ref pagination);
            var result = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data_Source
            };
            return Content(result.ToJson());
        }

        /// <summary>
        /// 批量生成物料批次条码（委外）
        /// </summary>
        /// <param name="OOCode"></param>
        /// <param name="Sequence"></param>
        /// <param name="keyValue"></param>
        /// <param name="WorkPoint"></param>
        /// <param name="IsEable"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitFormWeiWaiNOGK(string OOCode, string Sequence, string keyValue, string WorkPoint, string IsEable)
        {
            // NOGK outsourcing generation; only a positive count is reported as success.
            int count = App.SubmitFormWeiWaiNOGK(OOCode, Sequence, keyValue, WorkPoint, IsEable);
            if (count > 0)
            {
                return Success("生成成功！");
            }
            else
            {
                return Error("生成失败！");
            }
        }

        #endregion
    }
}
