/*
 * Serves the lot-number screens for purchase-order lines and for the WeiWai order lines, which are
 * keyed by OOCode and Sequence. Grid, sub-grid and lookup GET actions pass their query values to
 * DHCreateItemLotApp and return the rows as JSON, adding pagination counts where there are any.
 * POST actions create or delete lots and turn the app's result into a success or error reply.
 * PrintItemLot picks one of four SQL shapes by Type, can pair rows two per label, renders them
 * through PrintJson into a temporary file, returns that file's Base64-encoded URL with the
 * print-control install state, and then raises the lots' print counters. The install check runs
 * through an "InstallPrintControl" cookie and the sys_SRM_CheckInstall table: SetCookieAndURL
 * reads or issues the cookie while printing, and IsCheckInstall either records a cookie or answers
 * whether it was seen in the last 30 seconds.
 */
using AlviZo.Application.SRM;
using AlviZo.Code;
using AlviZo.Data.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace AlviZo.Web.Areas.SRM.Controllers
{
    public class DHCreateItemLotController : ControllerBase
    {
        /// <summary>
        /// Application-layer object that every action below delegates its queries and lot creation
        /// or deletion to.
        /// </summary>
        private DHCreateItemLotApp App = new DHCreateItemLotApp();

        /// <summary>
        /// Written by SetCookieAndURL, which first resets it to false, and read when PrintItemLot
        /// builds its JSON reply, so SetCookieAndURL must run before that reply is built.
        /// </summary>
        protected bool bIsInstallPrintControl = true;
        /// <summary>
        /// Value of the "InstallPrintControl" cookie for this request, either read from the browser
        /// or newly generated; it is echoed back to the client in the print reply.
        /// </summary>
        protected string strPrintControlCookie = "";
        /// <summary>
        /// Holds the Base64-encoded print URL that PrintItemLot builds and returns as strData.
        /// </summary>
        protected string strPrintData;

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetGridJson(Pagination pagination, string queryJson)
        {
            // Members of an anonymous-object initializer are evaluated in order, so rows runs
            // App.GetGridJson first; that call updates pagination by ref, and total, page and
            // records are then read with the updated values.
            var data = new
            {
                rows = App.GetGridJson(queryJson, ref pagination),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };

            return Content(data.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetGridJsonWeiWai(Pagination pagination, string queryJson)
        {
            // Same shape as GetGridJson, but for the WeiWai grid; pagination is again filled in by
            // the ref call before its counts are read.
            var data = new
            {
                rows = App.GetGridJsonWeiWai(queryJson, ref pagination),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };

            return Content(data.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetSubGridJson(string POCode, string PORow, string WorkPoint, Pagination pagination)
        {
            // Detail rows for one order line, identified by POCode, PORow and WorkPoint, with
            // pagination counts read after the ref call has filled them.
            var data = new
            {
                rows = App.GetSubGridJson(POCode, PORow,WorkPoint, ref pagination),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };

            return Content(data.ToJson());
        }

        public ActionResult Index()
        {
            return View();
        }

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

        [HttpPost]
        [HandlerAjaxOnly(false)]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitForm(string POCode, string PORow, string keyValue, string WorkPoint, string IsEable)
        {
            // The app returns a count, and only a positive value is treated as success; zero or a
            // negative value gives the failure message.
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

        [HttpPost]
        [HandlerAjaxOnly(false)]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitFormWeiWai(string OOCode, string Sequence, string keyValue, string WorkPoint, string IsEable)
        {
            // WeiWai counterpart of SubmitForm, keyed by OOCode and Sequence instead of POCode and
            // PORow; it uses the same positive-count success rule.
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

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetSubGridJsonByCreate(string POCode, string PORow, string WorkPoint)
        {
            // Returns only rows, with no pagination wrapper, for the grid used while creating
            // lots.
            var data = new
            {
                rows = App.GetSubGridJsonByCreate(POCode, PORow, WorkPoint)
            };

            return Content(data.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetSubGridJsonByCreateBYMore(string POCode, string PORow, string WorkPoint)
        {
            // Same reply shape as GetSubGridJsonByCreate, filled from the app's "BYMore" query.
            var data = new
            {
                rows = App.GetSubGridJsonByCreateBYMore(POCode, PORow, WorkPoint)
            };

            return Content(data.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetSubGridJsonByCreateWeiWai(string OOCode, string Sequence, string WorkPoint)
        {
            // WeiWai counterpart of GetSubGridJsonByCreate, keyed by OOCode and Sequence.
            var data = new
            {
                rows = App.GetSubGridJsonByCreateWeiWai(OOCode, Sequence, WorkPoint)
            };

            return Content(data.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetSubGridJsonByCreateWeiWaiByMore(string OOCode, string Sequence, string WorkPoint)
        {
            // WeiWai counterpart of GetSubGridJsonByCreateBYMore.
            var data = new
            {
                rows = App.GetSubGridJsonByCreateWeiWaiByMore(OOCode, Sequence, WorkPoint)
            };

            return Content(data.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetVendorLotNo(string InvCode, string WorkPoint)
        {
            // Only the first cell of the first row is returned, as a string, so the app's table
            // must hold at least one row; an empty table throws here.
            DataTable dt = App.GetVendorLotNo(InvCode, WorkPoint);
            var data = new
            {
                rows = dt.Rows[0][0].ToString()
            };

            return Content(data.ToJson());
        }

        [HttpPost]
        [HandlerAjaxOnly(false)]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteItemLot(string keyValue, string WorkPoint)
        {
            // Drops the first and last characters of each argument, so the client must send each
            // value wrapped by one character at each end, for example "\"12,13\"" becomes "12,13";
            // a value shorter than two characters throws.
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            // An empty or whitespace string from the app means the delete succeeded; any other
            // text is passed to the client as the error message.
            var strErr = App.DeleteItemLot(keyValue, WorkPoint);
            if (string.IsNullOrWhiteSpace(strErr))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(strErr);
            }
        }



        string GetUrlPath()
        {
            string FullPath = Request.Url.ToString();
            int pos = FullPath.LastIndexOf("/");
            FullPath = FullPath.Substring(0, pos + 1); 
            return FullPath;
        }



        /// <summary>
        /// Decides whether the print control counts as installed for this browser and hands the
        /// cookie and the check URL to PrintJson. The install flag stays false unless the browser's
        /// cookie already has a row in sys_SRM_CheckInstall.
        /// </summary>
        void SetCookieAndURL(PrintJson pJson)
        {
            bIsInstallPrintControl = false;
            strPrintControlCookie = "";

            HttpCookie Cookie = Request.Cookies["InstallPrintControl"];
            if (Cookie != null)
            {
                // An existing cookie keeps its value; the table lookup below only tests whether a
                // row exists and does not read any column.
                strPrintControlCookie = Cookie.Value.ToString();
                //检测打印控件是否安装
                string strSqlCheck = "Select * From sys_SRM_CheckInstall Where Cookie = @Cookie";
                SqlParameter[] paraCheck = new SqlParameter[]
                 {
                        new SqlParameter("Cookie",strPrintControlCookie)
                 };
                using (SqlDataReader dr = DbHelper.ExecuteReader(DbHelper.ConnectionString, CommandType.Text, strSqlCheck, paraCheck))
                {
                    if (dr.Read())
                        bIsInstallPrintControl = true;
                    dr.Close();
                }
                // Every print request pushes the existing cookie's expiry ten years ahead again
                // and sends it back to the browser.
                Cookie.Expires = DateTime.Now.AddYears(10);
                Response.SetCookie(Cookie);
            }
            else
            {
                //如果没有， 创建一个Cookie，有效期10年
                strPrintControlCookie = Guid.NewGuid().ToString();
                // The new cookie value is a fresh GUID, so it has no row in sys_SRM_CheckInstall
                // yet and the install flag stays false for this request.
                Cookie = new HttpCookie("InstallPrintControl", strPrintControlCookie);
                Cookie.Expires = DateTime.Now.AddYears(10);
                Response.Cookies.Add(Cookie);
            }

            // Passes the cookie and the IsCheckInstall URL on to PrintJson
            // together.
            string strCheckInstallUrl = GetUrlPath() + "IsCheckInstall";
            pJson.SetCookieAndURL(strPrintControlCookie, strCheckInstallUrl);
        }


        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult PrintItemLot(string keyValue, string WorkPoint, string Type)
        {
            // Receives the name of the generated report file, which is later appended to the
            // PrintTemp URL.
            string strFileName = "";
            // Applies the same strip-one-character-per-end rule as DeleteItemLot to both values.
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);

            //定义报表模板文件
            string FilePath = "";
            // Types 3 and 4 print two records per label and use lot1.fr3; every other Type uses
            // lot.fr3.
            if (Type == "3" || Type== "4")
            {
                FilePath = Server.MapPath("/ReportFile/") + "lot1.fr3";
            }
            else
            {
                FilePath = Server.MapPath("/ReportFile/") + "lot.fr3";
            }
            //定义JSON转换类
            PrintJson pJson = new PrintJson(Server.MapPath("./PrintTemp"), FilePath);    //第一个参数为临时文件存储路径，第二个参数为其所引用模板的路径    
            //注册报表打印引擎
            pJson.CheckRegister("示例单位", "YOUR_REGISTRATION_KEY");

            //Cookie处理
            SetCookieAndURL(pJson);

            // Parameters for the select are gathered here; BuildInList appends the @ID parameters
            // first and @WorkPoint is added after them.
            List<SqlParameter> paraSelect = new List<SqlParameter>();
            // The trailing comma is removed before splitting, for example keyValue "5,7," becomes
            // "5,7", which yields "@ID0,@ID1" with values 5 and 7.
            string strIdList = BuildInList(keyValue.TrimEnd(','), "ID", paraSelect);
            // WorkPoint is bound as one parameter, so "in (@WorkPoint)" compares against that
            // single whole string, for example "1001" taken from "1001,".
            paraSelect.Add(new SqlParameter("@WorkPoint", WorkPoint.Trim(',')));

            string strSql = "";
            if (Type == "1")
            {
                // Type 1 reads inventory lots tied to purchase orders through
                // ICSInventoryLotDetail. The erweima column joins the vendor, item, quantity, unit
                // plus batch, production date and lot number with underscores, and exprdate is the
                // production date plus the item's EffectiveDays.
                strSql = "SELECT distinct b.ExtensionID,a.InvCode,a.LotNo AS QRLotNo,b.POCode,CONVERT(varchar(100),b.CreateDateTime, 23) PODate,g.BatchCode,a.Quantity,c.InvName,\r\nc.InvStd,\r\nc.ClassName,c.InvDesc,\r\nb.VenCode,h.VenName,c.InvUnit,f.WarehouseName,\r\na.LotNO AS QRLotNo,CONVERT(varchar(100), a.ProductDate, 23) as PRODUCTDATE,CONVERT(varchar(100), b.PlanArriveDate, 23) as PreArriveDate\r\n,CAST(b.VenCode+'_'+a.InvCode+'_'+CAST(a.Quantity AS  NVARCHAR(20))+'_'+c.InvUnit+g.BatchCode+'_'+CONVERT(varchar(100), a.ProductDate, 23)+'_' +a.LotNo AS NVARCHAR(100)) AS erweima\r\n,a.EATTRIBUTE3,CONVERT(varchar(100),dateadd(day,c.EffectiveDays,a.ProductDate), 23) AS exprdate,i.asnCode,RIGHT(a.LotNo, 3) as Siar\r\nFROM dbo.ICSInventoryLot a \r\nleft join ICSExtension g on a.ExtensionID=g.ID and a.WorkPoint=g.WorkPoint\r\nleft join ICSInventoryLotDetail e on a.lotNo=e.LotNo and a.WorkPoint=e.WorkPoint\r\nLEFT JOIN dbo.ICSPurchaseOrder b ON b.POCode=e.TransCode AND b.Sequence=e.TransSequence AND a.WorkPoint=b.WorkPoint\r\nLEFT JOIN dbo.ICSInventory c ON a.InvCode=c.InvCode AND a.WorkPoint=c.WorkPoint\r\nleft join dbo.ICSInventoryBatchEnable d on c.InvCode=d.InvCode and c.WorkPoint=d.WorkPoint AND d.BatchEnable=1\r\nleft join ICSWarehouse f on d.WHCode=f.WarehouseCode and d.WorkPoint=f.WorkPoint\r\nleft join ICSVendor h on b.VenCode=h.VenCode and b.WorkPoint=h.WorkPoint\r\nLEFT JOIN icsasndetail i ON a.lotNO=i.LotNO AND a.workPoint=i.workPoint\r\nwhere  a.ID IN (" + strIdList + ") and a.WorkPoint in (@WorkPoint)";
            }

            if (Type=="2")
            {
                // Type 2 uses the same column layout as Type 1 but joins outsourcing orders
                // (OOCode is returned as POCode) and takes the ASN code from ICSOASNDetail.
                strSql = "SELECT distinct b.ExtensionID,a.InvCode,a.LotNo AS QRLotNo,b.OOCode as POCode,CONVERT(varchar(100),b.CreateDateTime, 23) PODate,g.BatchCode,a.Quantity,c.InvName,\r\n                            c.InvStd,\r\n                            c.ClassName,c.InvDesc,\r\n                            b.VenCode,h.VenName,c.InvUnit,f.WarehouseName,\r\n                            a.LotNO AS QRLotNo,CONVERT(varchar(100), a.ProductDate, 23) as PRODUCTDATE,CONVERT(varchar(100), b.PlanArriveDate, 23) as PreArriveDate\r\n                            ,CAST(b.VenCode+'_'+a.InvCode+'_'+CAST(a.Quantity AS  NVARCHAR(20))+'_'+c.InvUnit+g.BatchCode+'_'+CONVERT(varchar(100), a.ProductDate, 23)+'_' +a.LotNo AS NVARCHAR(100)) AS erweima\r\n                            ,a.EATTRIBUTE3,CONVERT(varchar(100),dateadd(day,c.EffectiveDays,a.ProductDate), 23) AS exprdate,i.OASNCode as asnCode,RIGHT(a.LotNo, 3) as Siar\r\n                            FROM dbo.ICSInventoryLot a \r\n                            left join ICSExtension g on a.ExtensionID=g.ID and a.WorkPoint=g.WorkPoint\r\n                            left join ICSInventoryLotDetail e on a.lotNo=e.LotNo and a.WorkPoint=e.WorkPoint\r\n                            LEFT JOIN dbo.ICSOutsourcingOrder b ON b.OOCode=e.TransCode AND b.Sequence=e.TransSequence AND a.WorkPoint=b.WorkPoint\r\n                            LEFT JOIN dbo.ICSInventory c ON a.InvCode=c.InvCode AND a.WorkPoint=c.WorkPoint\r\n                            left join dbo.ICSInventoryBatchEnable d on c.InvCode=d.InvCode and c.WorkPoint=d.WorkPoint AND d.BatchEnable=1\r\n                            left join ICSWarehouse f on d.WHCode=f.WarehouseCode and d.WorkPoint=f.WorkPoint\r\n                            left join ICSVendor h on b.VenCode=h.VenCode and b.WorkPoint=h.WorkPoint\r\n                            LEFT JOIN ICSOASNDetail i ON a.lotNO=i.LotNO AND a.workPoint=i.workPoint\r\n                            where  a.ID IN (" + strIdList + ") and a.WorkPoint in (@WorkPoint)";
            }
            if (Type=="3")
            {
                // Type 3 reads ICSFinishedProductShipment rows against purchase orders.
                // ConcatenatedField joins InvCode, EATTRIBUTE10, the production date and the
                // quantity rounded to one decimal with '#'.
                strSql = "SELECT a.InvCode,b.InvName,LotNo AS QRLotNo,b.InvStd,a.TransCode,a.EATTRIBUTE10 AS EATTRIBUTE3,CONVERT(DECIMAL(16,1), a.Quantity) AS Quantity,CONVERT(varchar(100), a.ProductDate, 23) as PRODUCTDATE,c.VenCode,a.EATTRIBUTE9 as LPCode ,a.EATTRIBUTE8 as Remark,CONVERT(NVARCHAR(100), a.InvCode) + '#' + \r\n                    CONVERT(NVARCHAR(100), a.EATTRIBUTE10) + '#' + \r\n                    CONVERT(varchar(100), a.ProductDate, 23) + '#' + \r\n                    CONVERT(NVARCHAR(100), CONVERT(DECIMAL(16,1), a.Quantity)) AS ConcatenatedField\r\n                                    FROM ICSFinishedProductShipment a\r\n                                    LEFT JOIN ICSInventory b ON a.InvCode=b.InvCode AND a.WorkPoint=b.WorkPoint\r\n                                    LEFT JOIN ICSPurchaseOrder c ON a.TransCode=c.PoCode AND a.TransSequence=c.Sequence AND a.WorkPoint=c.WorkPoint\r\n                                    where  a.ID IN (" + strIdList + ") and a.WorkPoint in (@WorkPoint)";

            }
            if (Type == "4")
            {
                // Type 4 uses the same shipment columns as Type 3, but matches TransCode against
                // outsourcing-order OOCode.
                strSql = "  SELECT a.InvCode,b.InvName,LotNo AS QRLotNo,b.InvStd,a.TransCode,a.EATTRIBUTE10 AS EATTRIBUTE3,CONVERT(DECIMAL(16,1), a.Quantity) AS Quantity,CONVERT(varchar(100), a.ProductDate, 23) as PRODUCTDATE,c.VenCode,a.EATTRIBUTE9 as LPCode ,a.EATTRIBUTE8 as Remark,\r\n                  CONVERT(NVARCHAR(100), a.InvCode) + '#' + \r\n                    CONVERT(NVARCHAR(100), a.EATTRIBUTE10) + '#' + \r\n                    CONVERT(varchar(100), a.ProductDate, 23) + '#' + \r\n                    CONVERT(NVARCHAR(100), CONVERT(DECIMAL(16,1), a.Quantity)) AS ConcatenatedField\r\n                             FROM ICSFinishedProductShipment a\r\n                             LEFT JOIN ICSInventory b ON a.InvCode = b.InvCode AND a.WorkPoint = b.WorkPoint\r\n                             LEFT JOIN ICSOutsourcingOrder c ON a.TransCode = c.OOCode AND a.TransSequence = c.Sequence AND a.WorkPoint = c.WorkPoint\r\n                             where  a.ID IN (" + strIdList + ") and a.WorkPoint in (@WorkPoint)";
            }
            // Type values other than "1" to "4" leave strSql as an empty string when this call
            // runs.
            DataTable dt = DbHelper.ExecuteTable(DbHelper.ConnectionString, CommandType.Text, strSql, true, paraSelect.ToArray());

            if (Type == "3" || Type== "4")
            {

                // Builds a two-records-per-row table for the lot1.fr3 template: each output row
                // holds one record in the columns suffixed 1 and the next record in the columns
                // suffixed 2.
                DataTable dtEW =new DataTable();

                //添加列名
                for (int i = 1; i < 3; i++)
                {
                    int colIndex = 0;
                    foreach(DataColumn dc in dt.Columns)
                    {
                        if(colIndex == dt.Columns.Count)
                        {
                            break;
                        }
                        dtEW.Columns.Add(dc.ColumnName+i);
                        colIndex++;
                    }
                }

                //不够的地方填充
                string[] blanks = new string[dt.Rows[0].ItemArray.ToList().Count];
                int blankCount = blanks.GetLength(0); //获取要添加的数组的长度

                for (int i = 0; i < blankCount; i++)
                {
                    blanks[i] = " ";
                }



                //添加行与行
                for (int i = 0; i < dt.Rows.Count; i++)
                {

                    List<object> obj = dt.Rows[i].ItemArray.ToList();
                    i++;//行+1


                    // The right half is filled from the next row only when that row exists;
                    // otherwise the blanks are used.
                    if (i <=(dt.Rows.Count - 1) && dt.Rows.Count>1)
                    {

                        obj.AddRange(dt.Rows[i].ItemArray.ToList());
                    }

                   
                    else
                    {
                        //行数为奇数时，插入一个空数据
                        obj.AddRange(blanks);
                    }
                   


                    // The combined array has 2 × the source column count entries, which matches
                    // the column count of dtEW.
                    dtEW.Rows.Add(obj.ToArray());//添加
                }

                // ShowReport takes the DataTable and returns the name of the file it wrote, which
                // is used to build the print URL.
                strFileName = pJson.ShowReport(dtEW);
            }
            else
            {
                //获取json数据
                strFileName = pJson.ShowReport(dt);
            }


            // The file is addressed under PrintTemp/ relative to this controller's URL path taken
            // from GetUrlPath.
            string FullPath = GetUrlPath() + "PrintTemp/";

            string strPrintUrl = FullPath + strFileName;

            // The client receives the report URL in Base64 form, not as plain text.
            strPrintData = PrintFunction.EnBase64(strPrintUrl);

            // Both the install flag and the cookie value come from SetCookieAndURL, which ran
            // earlier in this action.
            var data = new
            {
                strData = strPrintData,
                bIsInstall = bIsInstallPrintControl,
                strCookieValue = strPrintControlCookie
            };

            #region 打印成功 将打印次数+1
            // The print counters are updated after the report file has been produced. The @ID
            // parameters are built again in a separate list for this second command.
            List<SqlParameter> paraUpdate = new List<SqlParameter>();
            string strUpdateIdList = BuildInList(keyValue.TrimEnd(','), "ID", paraUpdate);
            // Unlike the select, which uses Trim, this uses TrimEnd, so only trailing commas are
            // removed from WorkPoint here.
            paraUpdate.Add(new SqlParameter("@WorkPoint", WorkPoint.TrimEnd(',')));
            // A NULL PrintTimes counts as 0, so the first print stores 1. LastPrintUser is set to
            // an empty string and LastPrintTime to the server time.
            string strUpdate = @"UPDATE dbo.ICSInventoryLot 
                            SET PrintTimes=ISNULL(PrintTimes,0)+1,
                            LastPrintUser='',
                            LastPrintTime=GETDATE()
                            WHERE ID IN (" + strUpdateIdList + ") and WorkPoint in (@WorkPoint)";
            SqlHelper.ExecuteNonQuery(strUpdate, paraUpdate.ToArray());
            #endregion

            return Content(data.ToJson());
        }


        /// 把逗号分隔的值转为参数化的IN列表
        string BuildInList(string values, string prefix, List<SqlParameter> parameters)
        {
            List<string> names = new List<string>();
            foreach (string item in values.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Names are numbered from the count of names added in this call, so two calls that
                // share one parameter list must use different prefixes.
                string name = "@" + prefix + names.Count;
                names.Add(name);
                parameters.Add(new SqlParameter(name, item.Trim().Trim('\'')));
            }
            return names.Count > 0 ? string.Join(",", names) : "NULL";
        }


        /// <summary>
        /// Appends one line to Cookie_Log.txt, creating the file on first use. Any I/O exception is
        /// swallowed, so logging cannot fail the request, and the finally block closes the writer
        /// if one was opened.
        /// </summary>
        void WriteLog(string strMessage)
        {

            string strProcessPath = Server.MapPath("./Cookie_Log.txt");

            StreamWriter sw = null;
            try
            {
                if (!System.IO.File.Exists(strProcessPath))
                {
                    sw = System.IO.File.CreateText(strProcessPath);
                }
                else
                {
                    sw = System.IO.File.AppendText(strProcessPath);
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


        /// 更新检测控件是否安装成功的Cookie
        /// <param name="strCookie">控件提交的Cookie值</param>
        void UpdateCheckInstall(string strCookie)
        {
            bool bIsExist = false;
            // Only the existence flag is used here; the returned time is ignored.
            GetLastAccessTime(strCookie, out bIsExist);
            string strSql = "";
            SqlParameter[] para = new SqlParameter[]
                 {
                        new SqlParameter("Cookie",strCookie)
                  };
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
            DbHelper.ExecuteNonQuery(DbHelper.ConnectionString, CommandType.Text, strSql, para);
        }

        /// <summary>
        /// Turns a DB value into a DateTime; both DBNull and any value Convert.ToDateTime rejects
        /// become DateTime.MinValue.
        /// </summary>
        public DateTime ToDateTime(object SrcValue)
        {
            if (Convert.IsDBNull(SrcValue))
                return System.DateTime.MinValue;
            try
            {
                return Convert.ToDateTime(SrcValue);
            }

            catch
            {
                return System.DateTime.MinValue;
            }
        }

        /// 获取最后检测控件安装成功的时间
        /// <param name="strCookie">获取的Cookie</param>
        DateTime GetLastAccessTime(string strCookie, out bool bIsExist)
        {
            DateTime dtTime = DateTime.MinValue;
            bIsExist = false;
            string strSqlCheck = "Select * From sys_SRM_CheckInstall Where Cookie = @Cookie";
            SqlParameter[] para = new SqlParameter[]
                 {
                        new SqlParameter("Cookie",strCookie)
                  };
            using (SqlDataReader dr = DbHelper.ExecuteReader(DbHelper.ConnectionString, CommandType.Text, strSqlCheck, para))
            {
                if (dr.Read())
                {
                    dtTime = ToDateTime(dr["LastAccessTime"]);
                    bIsExist = true;
                }
                dr.Close();
            }
            return dtTime;
        }


        [HttpGet]
        [HandlerAjaxOnly(false)]
        private ActionResult IsCheckInstall(string checkInstall)
        {
            // Log prefix with the current time; the branch taken below appends the cookie value it
            // handled.
            string strMessage = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss 访问，");
            // A "cookie" query value takes precedence over checkInstall: the caller is reporting
            // that it is installed, so the timestamp is stored and no text is written to the
            // response.
            if (Request.QueryString["cookie"] != null)
            {
                string strCookie = Request.QueryString["cookie"].ToString();
                UpdateCheckInstall(strCookie);
                strMessage += "上传的cookie:" + strCookie;
            }
            else if (checkInstall != null)
            {
                string strCookie = checkInstall;
                string strResult = "PrintControlInstall";
                bool bIsExist = false;
                DateTime dtLastTime = GetLastAccessTime(strCookie, out bIsExist);
                // "NOT" is returned when there is no row or the last report is more than 30
                // seconds old. For example, a report at 10:00:00 checked at 10:00:31 gives "NOT",
                // while a check at 10:00:20 gives "PrintControlInstall".
                if (bIsExist == false || dtLastTime.AddSeconds(30) < DateTime.Now)//30秒之内是否有检测
                {
                    strResult = "NOT";
                }
                // The answer is written straight into the response as plain text; returning null
                // afterwards leaves the output as just this text.
                Response.Clear();
                Response.Write(strResult);
                strMessage += "检测安装的值:" + strCookie;
            }

            WriteLog(strMessage);
            return null;

        }


        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult IsCheckInstall()
        {
            string strMessage = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss 访问，");
            if (Request.QueryString["cookie"] != null)
            {
                string strCookie = Request.QueryString["cookie"].ToString();
                UpdateCheckInstall(strCookie);
                strMessage += "上传的cookie:" + strCookie;
            }
            else if (Request.QueryString["checkInstall"] != null)
            {
                string strCookie = Request.QueryString["checkInstall"];
                string strResult = "PrintControlInstall";
                bool bIsExist = false;
                DateTime dtLastTime = GetLastAccessTime(strCookie, out bIsExist);
                if (bIsExist == false || dtLastTime.AddSeconds(30) < DateTime.Now)//30秒之内是否有检测
                {
                    strResult = "NOT";
                }
                Response.Clear();
                Response.Write(strResult);
                strMessage += "检测安装的值:" + strCookie;
            }

            WriteLog(strMessage);
            return null;

        }



        #region 判断是否需要启先进先出
        /// <summary>
        /// 启用有限期限管理
        /// </summary>
        /// <param name="BeginTime"></param>
        /// <param name="EndTime"></param>
        /// <returns></returns>
        [HttpGet]
        public ActionResult SelectICSExtensionEnable(string BeginTime, string EndTime)
        {
            // Passes the time range to the app and returns the result serialized as JSON, with no
            // rows or pagination wrapper.
            var data = App.SelectICSExtensionEnable(BeginTime, EndTime);

            return Content(data.ToJson());
        }

        [HttpGet]
        public ActionResult SelectICSInventoryEnable(string BeginTime)
        {
            // Returns the app's result for BeginTime directly as JSON.
            var data = App.SelectICSInventoryEnable(BeginTime);

            return Content(data.ToJson());
        }


        [HttpGet]
        public ActionResult SelectICSColumnEnableForLotEnable(string WorkPoint)
        {
            // Returns the column-enable settings for lots in the given WorkPoint as JSON.
            var data = App.SelectICSColumnEnableForLotEnable(WorkPoint);

            return Content(data.ToJson());
        }

        #endregion

        public ActionResult GetQiSetNum(string keyValue)
        {
            // Returns whatever the app's GetQiSetNum gives for keyValue, serialized as JSON.
            var data = App.GetQiSetNum(keyValue);
            return Content(data.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetInventoryIsEnable(string InvCode, string WorkPoint)
        {
            // Like GetVendorLotNo, only the first cell of the first row is returned, so an empty
            // result table throws.
            DataTable dt = App.GetInventoryIsEnable(InvCode, WorkPoint);
            var data = new
            {
                rows = dt.Rows[0][0].ToString()
            };

            return Content(data.ToJson());
        }

        [HttpGet]
        public ActionResult GetInvBatchEnable(string InvCode)
        {
            // Returns the app's batch-enable data for the item directly as JSON.
            var data = App.GetInvBatchEnable(InvCode);

            return Content(data.ToJson());
        }

        /// <summary>
        /// 判断外委订单是否完工
        /// </summary>
        /// <param name="BeginTime"></param>
        /// <param name="EndTime"></param>
        /// <returns></returns>
        public ActionResult GetWWComplete(string BeginTime, string EndTime)
        {
            // Returns the app's completion result for the time range as JSON.
            var data = App.GetWWComplete(BeginTime, EndTime);
            return Content(data.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetLoadShowForColumn(string WorkPoint)
        {
            // Wraps the app's column display settings for the WorkPoint in a rows property.
            var data = new
            {
                rows = App.GetLoadShowForColumn(WorkPoint)
            };

            return Content(data.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetVendorBatchBYInvCodeZZ(string InvCode, string WorkPoint)
        {
            // Any exception, including an empty table when reading Rows[0][0], is caught here and
            // returned as an error reply carrying the exception message.
            try
            {
                DataTable dt = App.GetVendorBatchBYInvCodeZZ(InvCode, WorkPoint);
                var data = new
                {
                    rows = dt.Rows[0][0].ToString()
                };

                return Content(data.ToJson());
            }
            catch(Exception ex)
            {
                return Error(ex.Message);
            }
        }















        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetGridJsonNOGK(Pagination pagination, string queryJson)
        {
            // NOGK counterpart of GetGridJson, with the same reply shape and the same order of
            // pagination reads after the ref call.
            var data = new
            {
                rows = App.GetGridJsonNOGK(queryJson, ref pagination),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };

            return Content(data.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetSubGridJsonNOGK(string POCode, string PORow, string WorkPoint, Pagination pagination)
        {
            // NOGK counterpart of GetSubGridJson for one order line.
            var data = new
            {
                rows = App.GetSubGridJsonNOGK(POCode, PORow, WorkPoint, ref pagination),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };

            return Content(data.ToJson());
        }


        [HttpPost]
        [HandlerAjaxOnly(false)]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitFormNOGK(string POCode, string PORow, string keyValue, string WorkPoint, string IsEable)
        {
            // NOGK counterpart of SubmitForm; only a positive count from the app counts as
            // success.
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
        [HandlerAjaxOnly(false)]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteItemLotNOGK(string keyValue, string WorkPoint)
        {
            // Uses the same strip-one-character-per-end rule as DeleteItemLot before calling the
            // NOGK delete, and an empty error string means success.
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            var strErr = App.DeleteItemLotNOGK(keyValue, WorkPoint);
            if (string.IsNullOrWhiteSpace(strErr))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(strErr);
            }
        }





        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetGridJsonWeiWaiNOGK(Pagination pagination, string queryJson)
        {
            // NOGK counterpart of GetGridJsonWeiWai, with pagination counts read after the ref
            // call.
            var data = new
            {
                rows = App.GetGridJsonWeiWaiNOGK(queryJson, ref pagination),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };

            return Content(data.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetSubGridJsonWeiWaiNOGK(string POCode, string PORow, string WorkPoint, Pagination pagination)
        {
            // NOGK WeiWai detail rows; the parameters are still named POCode and PORow, as in the
            // purchase-order version.
            var data = new
            {
                rows = App.GetSubGridJsonWeiWaiNOGK(POCode, PORow, WorkPoint, ref pagination),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };

            return Content(data.ToJson());
        }
        [HttpPost]
        [HandlerAjaxOnly(false)]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitFormWeiWaiNOGK(string OOCode, string Sequence, string keyValue, string WorkPoint, string IsEable)
        {
            // NOGK counterpart of SubmitFormWeiWai, keyed by OOCode and Sequence, using the same
            // positive-count success rule.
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




    }
}
