/*
 * Turns a label definition plus request data into a printable report file and answers with an
 * encoded link to it, along with small lookup endpoints for the label screens. Each print action
 * first reads the label row from Sys_Lables, then its data source row from Sys_LableDataSource. It
 * then gets report rows either by rewriting the stored SqlTxt with the request's values or by
 * taking the rows the page posted as JSON. SetCookieAndURL must run before the response is built,
 * because it sets the install flag and cookie fields that every print response returns. GetUrlPath
 * supplies the folder both for the temporary report link and for the install-check address. Some
 * actions also write one Sys_LableTask row per printed key after the report is built.
 */
using AlviZo.Application;
using AlviZo.Code;
using AlviZo.Data.Extensions;
using AlviZo.Domain._03_Entity.SRM;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace AlviZo.Web.Areas.SRM.Controllers
{
    /// <summary>
    /// MVC controller for the SRM area. Its protected fields carry per-request print state from
    /// SetCookieAndURL into the JSON each print action returns, and App serves the lookup
    /// endpoints.
    /// </summary>
    public class PrintController : ControllerBase
    {
        /// <summary>
        /// Starts as true, but SetCookieAndURL first resets it to false and sets it true again only
        /// when the cookie is found in sys_SRM_CheckInstall. The value sent to the page is
        /// therefore always the one that method decided.
        /// </summary>
        protected bool bIsInstallPrintControl = true;
        /// <summary>
        /// Holds the Base64 form of the report link built at the end of each print action, and it
        /// is copied into the JSON response.
        /// </summary>
        protected string strPrintData;
        /// <summary>
        /// Holds the InstallPrintControl cookie value, either the existing one or a freshly
        /// generated GUID, set by SetCookieAndURL and returned to the page.
        /// </summary>
        protected string strPrintControlCookie = "";
        /// <summary>
        /// Application-layer helper used by the lookup, column-name, description, print-status and
        /// order-detail endpoints; the print actions query the database directly instead.
        /// </summary>
        private PrintApp App = new PrintApp();
        #region 视图功能
        /// <summary>
        /// The three views are returned with their default names and no model.
        /// </summary>
        public ActionResult PrintView()
        {
            return View();
        }
        public ActionResult PrintViewByLot() { return View(); }
        public ActionResult PrintViewBySession() { return View(); } 
        #endregion

        #region 获取标签数据
        /// <summary>
        /// Lookup endpoints for the label screens: each passes straight to App and serialises
        /// whatever it returns as JSON text.
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetLableType()
        {
            var data = App.GetLableType();
            return Content(data.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetLableSourceID()
        {
            var data = App.GetLableSourceID();
            return Content(data.ToJson());
        }

        /// <summary>
        /// LableType is passed unchanged to App, which picks the label IDs for that type.
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetSys_LablesID(string LableType)
        {
            var data = App.GetSys_LablesID(LableType);
            return Content(data.ToJson());
        }
        #endregion

        #region 列表按批次
        /// <summary>
        /// 打印列表关键字辍 传入主键字段
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult PrintItemLot(string keyValue, string Parameter)
        {
            // Prints by running the label's stored SQL, then logs one Sys_LableTask row per key in
            // the first '|' segment of Parameter. keyValue must be JSON with a Sys_LablesID
            // property. Parameter is a delimited string whose segments line up by position with
            // the comma-separated Paras tokens of the data source.
            var UserCode = OperatorProvider.Provider.GetCurrent().UserCode;
            // Wraps the operator's location in single quotes after trimming trailing commas, so
            // that it can be dropped directly into SQL text. For example, "W01," becomes 'W01'.
            var strUserWorkpoint = @"'" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + "'";

            string strSql = "";
            // Keeps the text from index 1 with length Length-3, which drops the first character
            // and the last two. For a 10-character string, characters 1 to 7 are kept.
            Parameter = Parameter.Substring(1, Parameter.Length - 3);
            JObject jd = keyValue.ToJObject();
            List<SqlParameter> parameter = new List<SqlParameter>();

            // The label ID is read before keyValue is trimmed, because ToJObject needs the full
            // JSON text.
            string strLableID = jd["Sys_LablesID"].ToString();
            keyValue = keyValue.Substring(1, keyValue.Length - 2);

            string LableSelectSql = "select LableSourceID,FileAddress,LableCode,LableName  from Sys_Lables where ID=@ID";
            // The label row supplies the data source ID, the template file name, and the code and
            // name that are logged with the print task.
            DataRow LableSelectRow = LableSelectSql.GetDataRowBySql(new SqlParameter[] { new SqlParameter("@ID", strLableID) });
            string LableSourceID = LableSelectRow["LableSourceID"].ToString();
            string FileAddress = LableSelectRow["FileAddress"].ToString();
            var LableCode = LableSelectRow["LableCode"].ToString();
            var LableName = LableSelectRow["LableName"].ToString();
            string TableSelectSql = @"SELECT ID,WorkPointCode,OtherDataBaseID,WorkPointDataFlag,
                                            SysDataFlag,SqlTxt,SourceName,FormatSqlTxt,Paras,DbParas,LinkCols,CreateUserID,
                                            CreateDate,ModifyUserID,ModifyDate,Link2Cols FROM dbo.Sys_LableDataSource
                                             where ID='{0}'";
            // The data source ID from the label row is placed inside the quoted where clause of
            // the second lookup.
            TableSelectSql = string.Format(TableSelectSql, LableSourceID);
            DataRow TableSelectRow = (TableSelectSql).GetDataRowBySql();
            // Segments are split on '|'. Segment i feeds the i-th Paras token below, and segment 0
            // also supplies the keys that are logged as print tasks.
            string[] strIncludes = Parameter.Split(new char[] { '|' });

            // The first segment is split on commas, giving one print-task row per value. For
            // example, "'L1','L2'" yields two rows.
            string[] arr_keyValue = strIncludes[0].Split(',');
            string[] arr_Parameter = Parameter.Split(new char[] { '|' });
            string strLinkCols = string.Empty;
            strSql = TableSelectRow["SqlTxt"].ToString();
            strLinkCols = TableSelectRow["LinkCols"].ToString();
            var SourceName = TableSelectRow["SourceName"].ToString();
            var Paras = TableSelectRow["Paras"].ToString();
            //添加参数
            if (TableSelectRow["Paras"].ToString() != "")
            {
                // Paras holds the placeholder tokens, separated by commas, that appear in SqlTxt.
                // Empty entries, such as one left by a trailing comma, are skipped. A token at
                // index i needs a matching '|' segment; if there are fewer segments, indexing
                // throws.
                string[] arr_Keys = TableSelectRow["Paras"].ToString().Split(',');//传入的参数定义

                for (int i = 0; i < arr_Keys.Length; i++)
                {
                    if (!string.IsNullOrEmpty(arr_Keys[i]))
                    {
                        // The ASNManageApp helpers receive the i-th segment and the shared
                        // parameter list, and their text replaces every occurrence of the token.
                        // The same list is later passed with the query, so this step has to happen
                        // before GetDataSet.
                        strSql = strSql.Replace(arr_Keys[i], ASNManageApp.In(ASNManageApp.Keys(arr_Parameter[i]), "P", parameter));
                    }

                }
            }
            //替换账套
            if (strSql.Contains("[WorkPoint]"))
            {
                // The [WorkPoint] marker in the stored SQL is swapped for the quoted location
                // built above.
                strSql = strSql.Replace("[WorkPoint]", strUserWorkpoint);
            }

            // The template file is taken from the site's /File/LablesFile/ folder, using the file
            // name stored on the label.
            string fileName = Server.MapPath("/File/LablesFile/") + FileAddress;
            // Generated report files go to PrintTemp. MapPath resolves "./PrintTemp" against the
            // current request, which is the same folder GetUrlPath later puts in front of
            // "PrintTemp/" for the link.
            PrintJson aPrint = new PrintJson(Server.MapPath("./PrintTemp"), fileName);
            aPrint.CheckRegister("示例科技有限公司", "PRINT_CONTROL_REGISTER_KEY");
            if (strLinkCols != "")
            {
                // Master options are set only when the data source defines link columns. The
                // column list is passed as stored.
                aPrint.MasterOptions(1, strLinkCols ?? "", false);
            }
            // This must come before the report is built and before the response object is made,
            // because it registers the cookie and check address on aPrint and fills the fields
            // returned below.
            SetCookieAndURL(aPrint);
            #region 使用SQL 取值赋值

            string sql = strSql;
            DataSet ds = AlviZo.Data.Extensions.DbHelper.GetDataSet(CommandType.Text, sql, parameter.ToArray());
            DataTable dtMaster = null;
            DataTable dtChildren = null;
            DataTable dtAttach = null;
            string strFileName = "";

            // The number of result sets chooses the report overload. One table is printed as a
            // master, two as master and children, and three or more use only the first three. If
            // no tables come back, strFileName stays empty and the link points at the PrintTemp
            // folder itself.
            if (ds.Tables.Count > 0 && ds.Tables.Count <= 1)
            {
                dtMaster = ds.Tables[0];

                strFileName = aPrint.ShowReport(dtMaster);
            }
            // With exactly two result sets, the second is passed as the child table.
            if (ds.Tables.Count > 1 && ds.Tables.Count <= 2)
            {
                dtMaster = ds.Tables[0];
                dtChildren = ds.Tables[1];

                strFileName = aPrint.ShowReport(dtMaster, dtChildren);
            }
            // Any result sets beyond the third are ignored.
            if (ds.Tables.Count > 2)
            {
                dtMaster = ds.Tables[0];
                dtChildren = ds.Tables[1];
                dtAttach = ds.Tables[2];

                strFileName = aPrint.ShowReport(dtMaster, dtChildren, dtAttach);
            }
            #endregion
            // The link is the folder of the current request URL, then PrintTemp/, then the file
            // name ShowReport returned.
            string strPrintUrl = GetUrlPath() + "PrintTemp/";
            strPrintUrl = strPrintUrl + strFileName;


            // The page receives the link encoded with PrintFunction.EnBase64, not the plain URL.
            strPrintData = PrintFunction.EnBase64(strPrintUrl);
            // This anonymous object is the response shape shared by every print action: encoded
            // link, install flag and cookie value.
            var data = new { strPrintData = strPrintData, IsInstallPrintControl = bIsInstallPrintControl, strPrintControlCookie = strPrintControlCookie };

            #region 增加打印任务
            string strInsertPrintTask = "";
            List<SqlParameter> taskParameters = new List<SqlParameter> { new SqlParameter("@LableCode", LableCode), new SqlParameter("@LableName", LableName), new SqlParameter("@PrintTableID", LableSourceID),
                new SqlParameter("@PrintTableName", SourceName), new SqlParameter("@PrintKey", Paras), new SqlParameter("@UserCode", UserCode), new SqlParameter("@WorkPoint", strUserWorkpoint.Trim('\'')) };
            // All inserts are joined into one batch that shares the fixed parameters. Each key
            // gets its own numbered @Key parameter, so that values are never placed in the SQL
            // text.
            for (int i = 0; i < arr_keyValue.Length; i++)
            {

                // Each row gets a new ID and the server time. ValueParameters holds one key and
                // PrintKey holds the data source's Paras list.
                strInsertPrintTask += @"insert into Sys_LableTask (ID,  LableCode,  LableName,  PrintTableID,  PrintTableName,  PrintKey,  ValueParameters,  PrintDate,  PrintUserCode,  WorkPoint)
                                values(newid(),@LableCode,@LableName,@PrintTableID,@PrintTableName,@PrintKey,@Key" + i + @",getdate(),@UserCode,@WorkPoint)"; //lots数
                // Spaces and single quotes are removed from each key before it is stored. For
                // example, " 'L1'" becomes L1.
                taskParameters.Add(new SqlParameter("@Key" + i, arr_keyValue[i].Trim().Trim('\'')));
            }
            // The log is written only after the report file has been generated. If the batch
            // fails, the response is not returned even though the file exists.
            SqlHelper.ExecuteNonQuery(strInsertPrintTask, taskParameters.ToArray());
            #endregion
            return Content(data.ToJson());
        }

        /// <summary>
        /// 打印列表关键字辍 传入主键字段
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult DHPrintItemLot(string keyValue, string Parameter)
        {
            // Prints by running the label's stored SQL, but its filter values come from a JSON
            // table whose rows must have ApplyCode and LotNO columns. No print task is logged
            // here.
            var strUserWorkpoint = @"'" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + "'";

            string strSql = "";
            JObject jd = keyValue.ToJObject();
            List<SqlParameter> parameter = new List<SqlParameter>();

            string strLableID = jd["Sys_LablesID"].ToString();
            keyValue = keyValue.Substring(1, keyValue.Length - 2);

            string LableSelectSql = "select LableSourceID,FileAddress from Sys_Lables where ID=@ID";
            DataRow LableSelectRow = LableSelectSql.GetDataRowBySql(new SqlParameter[] { new SqlParameter("@ID", strLableID) });
            string LableSourceID = LableSelectRow["LableSourceID"].ToString();
            string FileAddress = LableSelectRow["FileAddress"].ToString();
            string TableSelectSql = @"SELECT ID,WorkPointCode,OtherDataBaseID,WorkPointDataFlag,
                                            SysDataFlag,SqlTxt,SourceName,FormatSqlTxt,Paras,DbParas,LinkCols,CreateUserID,
                                            CreateDate,ModifyUserID,ModifyDate,Link2Cols FROM dbo.Sys_LableDataSource
                                             where ID='{0}'";
            TableSelectSql = string.Format(TableSelectSql, LableSourceID);
            DataRow TableSelectRow = (TableSelectSql).GetDataRowBySql();
            // Parameter is a JSON array of row objects, which Json.NET turns into a DataTable.
            DataTable printTable = JsonConvert.DeserializeObject<DataTable>(Parameter);

            string strApplyCodes = "";
            string strLotNos = "";
            string strIncludes = "";
            // Each row adds its quoted ApplyCode and quoted LotNO to two separate lists, each
            // separated by commas.
            foreach (DataRow dr in printTable.Rows)
            {
                strApplyCodes += "'" + dr["ApplyCode"]?.ToString() + "'" + ",";
                strLotNos += "'" + dr["LotNO"]?.ToString() + "'" + ",";
            }
            // The two lists are joined with a full-width semicolon and then split on it again,
            // giving two segments: index 0 holds the apply codes and index 1 the lot numbers. For
            // example, rows (A,L1) and (B,L2) give 'A','B' and 'L1','L2'.
            strIncludes = strApplyCodes.TrimEnd(',') + "；" + strLotNos.TrimEnd(',');
            // Only two segments exist, so at most two non-empty Paras tokens can be served. The
            // first token receives the apply codes and the second the lot numbers.
            string[] strInclude = strIncludes.Split('；');

            string strLinkCols = string.Empty;
            strSql = TableSelectRow["SqlTxt"].ToString();
            strLinkCols = TableSelectRow["LinkCols"].ToString();
            //添加参数
            if (TableSelectRow["Paras"].ToString() != "")
            {
                string[] arr_Keys = TableSelectRow["Paras"].ToString().Split(',');//传入的参数定义

                for (int i = 0; i < arr_Keys.Length; i++)
                {
                    if (!string.IsNullOrEmpty(arr_Keys[i]))
                    {
                        // Tokens are filled from the two lists built above rather than from a
                        // '|'-split string.
                        strSql = strSql.Replace(arr_Keys[i], ASNManageApp.In(ASNManageApp.Keys(strInclude[i]), "P", parameter));
                    }

                }
            }
            //替换账套
            if (strSql.Contains("[WorkPoint]"))
            {
                strSql = strSql.Replace("[WorkPoint]", strUserWorkpoint);
            }

            string fileName = Server.MapPath("/File/LablesFile/") + FileAddress;
            PrintJson aPrint = new PrintJson(Server.MapPath("./PrintTemp"), fileName);
            aPrint.CheckRegister("示例科技有限公司", "PRINT_CONTROL_REGISTER_KEY");
            if (strLinkCols != "")
            {
                aPrint.MasterOptions(1, strLinkCols ?? "", false);
            }
            SetCookieAndURL(aPrint);
            #region 使用SQL 取值赋值

            string sql = strSql;
            DataSet ds = AlviZo.Data.Extensions.DbHelper.GetDataSet(CommandType.Text, sql, parameter.ToArray());
            DataTable dtMaster = null;
            DataTable dtChildren = null;
            DataTable dtAttach = null;
            string strFileName = "";

            if (ds.Tables.Count > 0 && ds.Tables.Count <= 1)
            {
                dtMaster = ds.Tables[0];

                strFileName = aPrint.ShowReport(dtMaster);
            }
            if (ds.Tables.Count > 1 && ds.Tables.Count <= 2)
            {
                dtMaster = ds.Tables[0];
                dtChildren = ds.Tables[1];

                strFileName = aPrint.ShowReport(dtMaster, dtChildren);
            }
            if (ds.Tables.Count > 2)
            {
                dtMaster = ds.Tables[0];
                dtChildren = ds.Tables[1];
                dtAttach = ds.Tables[2];

                strFileName = aPrint.ShowReport(dtMaster, dtChildren, dtAttach);
            }
            #endregion
            string strPrintUrl = GetUrlPath() + "PrintTemp/";
            strPrintUrl = strPrintUrl + strFileName;
            strPrintData = PrintFunction.EnBase64(strPrintUrl);
            var data = new { strPrintData = strPrintData, IsInstallPrintControl = bIsInstallPrintControl, strPrintControlCookie = strPrintControlCookie };
            // Returns the same encoded link, install flag and cookie as the other print actions.
            return Content(data.ToJson());
        }

        /// <summary>
        /// 打印列表关键字辍 传入主键字段
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult YLPrintItemLot(string keyValue, string Parameter)
        {
            // Prints the rows the page posts instead of querying. Only the label's template and
            // link columns are read from the data source; its SqlTxt and Paras are not used.
            var strUserWorkpoint = @"'" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + "'";

            JObject jd = keyValue.ToJObject();

            string strLableID = jd["Sys_LablesID"].ToString();
            keyValue = keyValue.Substring(1, keyValue.Length - 2);

            string LableSelectSql = "select LableSourceID,FileAddress from Sys_Lables where ID=@ID";
            DataRow LableSelectRow = LableSelectSql.GetDataRowBySql(new SqlParameter[] { new SqlParameter("@ID", strLableID) });
            string LableSourceID = LableSelectRow["LableSourceID"].ToString();
            string FileAddress = LableSelectRow["FileAddress"].ToString();
            string TableSelectSql = @"SELECT ID,WorkPointCode,OtherDataBaseID,WorkPointDataFlag,
                                            SysDataFlag,SqlTxt,SourceName,FormatSqlTxt,Paras,DbParas,LinkCols,CreateUserID,
                                            CreateDate,ModifyUserID,ModifyDate,Link2Cols FROM dbo.Sys_LableDataSource
                                             where ID='{0}'";
            TableSelectSql = string.Format(TableSelectSql, LableSourceID);
            DataRow TableSelectRow = (TableSelectSql).GetDataRowBySql();

            string strLinkCols = string.Empty;

            strLinkCols = TableSelectRow["LinkCols"].ToString();

            string fileName = Server.MapPath("/File/LablesFile/") + FileAddress;
            PrintJson aPrint = new PrintJson(Server.MapPath("./PrintTemp"), fileName);
            aPrint.CheckRegister("示例科技有限公司", "PRINT_CONTROL_REGISTER_KEY");
            if (strLinkCols != "")
            {
                aPrint.MasterOptions(1, strLinkCols ?? "", false);
            }
            SetCookieAndURL(aPrint);
            #region 使用页面传入的数据

            // The posted JSON array becomes the only table handed to the report. Its column names
            // come from the JSON properties.
            DataTable printTable = JsonConvert.DeserializeObject<DataTable>(Parameter);
           
            // A single table is always printed as a master with no child or attached table.
            string strFileName = aPrint.ShowReport(printTable);

            #endregion
            string strPrintUrl = GetUrlPath() + "PrintTemp/";
            strPrintUrl = strPrintUrl + strFileName;
            strPrintData = PrintFunction.EnBase64(strPrintUrl);
            var data = new { strPrintData = strPrintData, IsInstallPrintControl = bIsInstallPrintControl, strPrintControlCookie = strPrintControlCookie };
            return Content(data.ToJson());
        }

        /// <summary>
        /// 打印列表关键字辍 传入主键字段
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult BasePrintItemLot(string keyValue, string Parameter)
        {
            // Has the same flow as YLPrintItemLot: the posted rows are printed as one master table
            // with the label's template, and nothing is logged.
            var strUserWorkpoint = @"'" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + "'";

            JObject jd = keyValue.ToJObject();

            string strLableID = jd["Sys_LablesID"].ToString();
            keyValue = keyValue.Substring(1, keyValue.Length - 2);

            string LableSelectSql = "select LableSourceID,FileAddress from Sys_Lables where ID=@ID";
            DataRow LableSelectRow = LableSelectSql.GetDataRowBySql(new SqlParameter[] { new SqlParameter("@ID", strLableID) });
            string LableSourceID = LableSelectRow["LableSourceID"].ToString();
            string FileAddress = LableSelectRow["FileAddress"].ToString();
            string TableSelectSql = @"SELECT ID,WorkPointCode,OtherDataBaseID,WorkPointDataFlag,
                                            SysDataFlag,SqlTxt,SourceName,FormatSqlTxt,Paras,DbParas,LinkCols,CreateUserID,
                                            CreateDate,ModifyUserID,ModifyDate,Link2Cols FROM dbo.Sys_LableDataSource
                                             where ID='{0}'";
            TableSelectSql = string.Format(TableSelectSql, LableSourceID);
            DataRow TableSelectRow = (TableSelectSql).GetDataRowBySql();

            string strLinkCols = string.Empty;

            strLinkCols = TableSelectRow["LinkCols"].ToString();

            string fileName = Server.MapPath("/File/LablesFile/") + FileAddress;
            PrintJson aPrint = new PrintJson(Server.MapPath("./PrintTemp"), fileName);
            aPrint.CheckRegister("示例科技有限公司", "PRINT_CONTROL_REGISTER_KEY");
            if (strLinkCols != "")
            {
                aPrint.MasterOptions(1, strLinkCols ?? "", false);
            }
            SetCookieAndURL(aPrint);
            #region 使用页面传入的数据

            // The posted JSON array is used as the report data without any query.
            DataTable printTable = JsonConvert.DeserializeObject<DataTable>(Parameter);

            string strFileName = aPrint.ShowReport(printTable);

            #endregion
            string strPrintUrl = GetUrlPath() + "PrintTemp/";
            strPrintUrl = strPrintUrl + strFileName;
            strPrintData = PrintFunction.EnBase64(strPrintUrl);
            var data = new { strPrintData = strPrintData, IsInstallPrintControl = bIsInstallPrintControl, strPrintControlCookie = strPrintControlCookie };
            return Content(data.ToJson());
        }

        /// <summary>
        /// 批号打印
        /// </summary>
        /// <param name="keyValue"></param>
        /// <param name="Parameter"></param>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult PNPrintItemLot(string keyValue, string Parameter)
        {
            // Prints posted rows like BasePrintItemLot, but first removes rows that repeat the
            // same Code and Sequence pair.
            var strUserWorkpoint = @"'" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + "'";

            JObject jd = keyValue.ToJObject();

            string strLableID = jd["Sys_LablesID"].ToString();
            keyValue = keyValue.Substring(1, keyValue.Length - 2);

            string LableSelectSql = "select LableSourceID,FileAddress from Sys_Lables where ID=@ID";
            DataRow LableSelectRow = LableSelectSql.GetDataRowBySql(new SqlParameter[] { new SqlParameter("@ID", strLableID) });
            string LableSourceID = LableSelectRow["LableSourceID"].ToString();
            string FileAddress = LableSelectRow["FileAddress"].ToString();
            string TableSelectSql = @"SELECT ID,WorkPointCode,OtherDataBaseID,WorkPointDataFlag,
                                            SysDataFlag,SqlTxt,SourceName,FormatSqlTxt,Paras,DbParas,LinkCols,CreateUserID,
                                            CreateDate,ModifyUserID,ModifyDate,Link2Cols FROM dbo.Sys_LableDataSource
                                             where ID='{0}'";
            TableSelectSql = string.Format(TableSelectSql, LableSourceID);
            DataRow TableSelectRow = (TableSelectSql).GetDataRowBySql();

            string strLinkCols = string.Empty;

            strLinkCols = TableSelectRow["LinkCols"].ToString();

            string fileName = Server.MapPath("/File/LablesFile/") + FileAddress;
            PrintJson aPrint = new PrintJson(Server.MapPath("./PrintTemp"), fileName);
            aPrint.CheckRegister("示例科技有限公司", "PRINT_CONTROL_REGISTER_KEY");
            if (strLinkCols != "")
            {
                aPrint.MasterOptions(1, strLinkCols ?? "", false);
            }
            SetCookieAndURL(aPrint);
            #region 使用页面传入的数据

            DataTable printTable = JsonConvert.DeserializeObject<DataTable>(Parameter);
            // Clone copies only the columns, so dtPrintTable starts empty and receives only the
            // first row seen for each key.
            DataTable dtPrintTable = printTable.Clone(); // 复制表结构

            // Holds the Code-Sequence keys that have already been printed in this request.
            HashSet<string> uniqueCodes = new HashSet<string>();

            for (int i = 0; i < printTable.Rows.Count; i++)
            {
                string code = printTable.Rows[i]["Code"].ToString();
                string sequence = printTable.Rows[i]["Sequence"].ToString();
                // The key joins both values with a hyphen. For example, rows (C1,1), (C1,1) and
                // (C1,2) keep the first and third rows, in their original order.
                string uniqueKey = code + "-" + sequence;

                // Later duplicates are skipped, so the first occurrence's other column values are
                // the ones printed.
                if (!uniqueCodes.Contains(uniqueKey))
                {
                    uniqueCodes.Add(uniqueKey);
                    dtPrintTable.ImportRow(printTable.Rows[i]);
                }
            }

            // Only the de-duplicated table is printed.
            string strFileName = aPrint.ShowReport(dtPrintTable);

            #endregion
            string strPrintUrl = GetUrlPath() + "PrintTemp/";
            strPrintUrl = strPrintUrl + strFileName;
            strPrintData = PrintFunction.EnBase64(strPrintUrl);
            var data = new { strPrintData = strPrintData, IsInstallPrintControl = bIsInstallPrintControl, strPrintControlCookie = strPrintControlCookie };
            return Content(data.ToJson());
        }

        /// <summary>
        /// 打印列表--副料关键字辍 传入主键字段
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult BQPrintItemLot(string keyValue, string Parameter)
        {
            // Works like PrintItemLot but trims Parameter differently and logs nothing. When the
            // query returns one table, it prints two source rows side by side on each report row.
            var strUserWorkpoint = @"'" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + "'";

            string strSql = "";
            // Keeps the text from index 2 with length Length-3, which drops the first two
            // characters and the last one. For a 10-character string, characters 2 to 8 are kept.
            Parameter = Parameter.Substring(2, Parameter.Length - 3);
            JObject jd = keyValue.ToJObject();
            List<SqlParameter> parameter = new List<SqlParameter>();

            string strLableID = jd["Sys_LablesID"].ToString();
            keyValue = keyValue.Substring(1, keyValue.Length - 2);

            string LableSelectSql = "select LableSourceID,FileAddress from Sys_Lables where ID=@ID";
            DataRow LableSelectRow = LableSelectSql.GetDataRowBySql(new SqlParameter[] { new SqlParameter("@ID", strLableID) });
            string LableSourceID = LableSelectRow["LableSourceID"].ToString();
            string FileAddress = LableSelectRow["FileAddress"].ToString();
            string TableSelectSql = @"SELECT ID,WorkPointCode,OtherDataBaseID,WorkPointDataFlag,
                                            SysDataFlag,SqlTxt,SourceName,FormatSqlTxt,Paras,DbParas,LinkCols,CreateUserID,
                                            CreateDate,ModifyUserID,ModifyDate,Link2Cols FROM dbo.Sys_LableDataSource
                                             where ID='{0}'";
            TableSelectSql = string.Format(TableSelectSql, LableSourceID);
            DataRow TableSelectRow = (TableSelectSql).GetDataRowBySql();

            // Segment i of the trimmed text fills the i-th Paras token.
            string[] strInclude = Parameter.Split('|');

            string strLinkCols = string.Empty;
            strSql = TableSelectRow["SqlTxt"].ToString();
            strLinkCols = TableSelectRow["LinkCols"].ToString();
            //添加参数
            if (TableSelectRow["Paras"].ToString() != "")
            {
                string[] arr_Keys = TableSelectRow["Paras"].ToString().Split(',');//传入的参数定义

                for (int i = 0; i < arr_Keys.Length; i++)
                {
                    if (!string.IsNullOrEmpty(arr_Keys[i]))
                    {
                        strSql = strSql.Replace(arr_Keys[i], ASNManageApp.In(ASNManageApp.Keys(strInclude[i]), "P", parameter));
                    }

                }
            }
            //替换账套
            if (strSql.Contains("[WorkPoint]"))
            {
                strSql = strSql.Replace("[WorkPoint]", strUserWorkpoint);
            }

            string fileName = Server.MapPath("/File/LablesFile/") + FileAddress;
            PrintJson aPrint = new PrintJson(Server.MapPath("./PrintTemp"), fileName);
            aPrint.CheckRegister("示例科技有限公司", "PRINT_CONTROL_REGISTER_KEY");
            if (strLinkCols != "")
            {
                aPrint.MasterOptions(1, strLinkCols ?? "", false);
            }
            SetCookieAndURL(aPrint);
            #region 使用SQL 取值赋值

            string sql = strSql;
            DataSet ds = AlviZo.Data.Extensions.DbHelper.GetDataSet(CommandType.Text, sql, parameter.ToArray());
            DataTable dtMaster = null;
            DataTable dtChildren = null;
            DataTable dtAttach = null;
            string strFileName = "";

            // With one result set, the rows are paired into a wider table before printing. With
            // two or more, the tables are passed unchanged, as in PrintItemLot.
            if (ds.Tables.Count > 0 && ds.Tables.Count <= 1)
            {
                dtMaster = ds.Tables[0];
                // The paired table gets each source column twice, with suffix 1 and then suffix 2.
                // For example, columns A and B give A1, B1, A2 and B2, all typed as string.
                var dtMaster2 = new DataTable();
                for (int i = 1; i < 3; i++)
                {
                    int count = 0;
                    foreach (DataColumn column in dtMaster.Columns)
                    {
                        if (count == dtMaster.Columns.Count)
                        {
                            break;
                        }
                        dtMaster2.Columns.Add(column.ColumnName + i);
                        count++;
                    }
                }
                // The padding array is sized from the first row, so the single table must have at
                // least one row. Every cell of the padding array is a single space.
                var arr = new string[dtMaster.Rows[0].ItemArray.ToList().Count];
                var len = arr.GetLength(0);
                for (int i = 0; i < len; i++)
                {
                    arr[i] = " ";
                }
                // The loop consumes two source rows per pass. The first fills the "1" columns and
                // the next fills the "2" columns.
                for (int i = 0; i < dtMaster.Rows.Count; i++)
                {
                    List<object> arrt = dtMaster.Rows[i].ItemArray.ToList();
                    // The extra increment moves to the partner row, so the for-increment then
                    // lands on the start of the next pair.
                    i++;
                    if (i < dtMaster.Rows.Count)
                        arrt.AddRange(dtMaster.Rows[i].ItemArray.ToList());
                    else
                        arrt.AddRange(arr);
                    // With an odd row count, the last row's "2" half is filled with spaces. For
                    // example, 3 source rows give 2 output rows.
                    dtMaster2.Rows.Add(arrt.ToArray());
                }
                // The template receives the paired table, so it must refer to the suffixed column
                // names.
                strFileName = aPrint.ShowReport(dtMaster2);
            }
            // Two or more result sets skip the pairing, and the tables go to the report as they
            // are.
            if (ds.Tables.Count > 1 && ds.Tables.Count <= 2)
            {
                dtMaster = ds.Tables[0];
                dtChildren = ds.Tables[1];

                strFileName = aPrint.ShowReport(dtMaster, dtChildren);
            }
            if (ds.Tables.Count > 2)
            {
                dtMaster = ds.Tables[0];
                dtChildren = ds.Tables[1];
                dtAttach = ds.Tables[2];

                strFileName = aPrint.ShowReport(dtMaster, dtChildren, dtAttach);
            }
            #endregion
            string strPrintUrl = GetUrlPath() + "PrintTemp/";
            strPrintUrl = strPrintUrl + strFileName;
            strPrintData = PrintFunction.EnBase64(strPrintUrl);
            var data = new { strPrintData = strPrintData, IsInstallPrintControl = bIsInstallPrintControl, strPrintControlCookie = strPrintControlCookie };
            return Content(data.ToJson());
        } 
        #endregion

        #region 打印公共方法
        /// <summary>
        /// Decides whether the print control is recorded as installed for this browser and gives
        /// the cookie and check address to the print object. It sets bIsInstallPrintControl and
        /// strPrintControlCookie, which the calling action returns.
        /// </summary>
        private void SetCookieAndURL(PrintJson pJson)
        {
            // The flag is reset on each call, so it stays true only when the lookup below finds
            // the cookie.
            bIsInstallPrintControl = false;
            strPrintControlCookie = "";
            // The InstallPrintControl cookie identifies the browser across prints.
            HttpCookie aCookie = Request.Cookies["InstallPrintControl"];

            if (aCookie != null)
            {
                strPrintControlCookie = aCookie.Value.ToString();
                // The cookie value is passed as a parameter to look up the install record.
                string strSql = "Select * From sys_SRM_CheckInstall Where Cookie = @Cookie";
                SqlParameter[] sp =
                {
                new SqlParameter("Cookie",strPrintControlCookie),
                };
                using (SqlDataReader objSDReader = AlviZo.Data.Extensions.DbHelper.ExecuteReader(AlviZo.Data.Extensions.DbHelper.ConnectionString, CommandType.Text, strSql, sp))
                {
                    // A single returned row is enough to treat the control as installed; the row's
                    // columns are not read.
                    if (objSDReader.Read())
                    {
                        bIsInstallPrintControl = true;
                    }
                    objSDReader.Close();
                }
                // The existing cookie is written back with a ten-year expiry, so each print
                // extends it.
                aCookie.Expires = DateTime.Now.AddYears(10);//有效期为10年
                Response.SetCookie(aCookie);
            }
            else
            {
                // A browser without the cookie gets a new GUID value. The flag stays false because
                // no install record can exist for a value made just now.
                strPrintControlCookie = System.Guid.NewGuid().ToString();
                aCookie = new HttpCookie("InstallPrintControl", strPrintControlCookie);
                aCookie.Expires = DateTime.Now.AddYears(10);//有效期为10年
                Response.Cookies.Add(aCookie);
            }

            // The check address is the current request folder plus IsCheckInstall, handed to the
            // print object together with the cookie value.
            string strCheckInstallUrl = GetUrlPath() + "IsCheckInstall";
            pJson.SetCookieAndURL(strPrintControlCookie, strCheckInstallUrl);
        }

        /// <summary>
        /// 获取发布路径
        /// </summary>
        /// <returns></returns>
        private string GetUrlPath()
        {
            // Returns the request URL up to and including its last slash. For example,
            // ".../SRM/Print/PrintItemLot" gives ".../SRM/Print/", which is where PrintTemp/ and
            // IsCheckInstall are appended.
            string strPath = Request.Url.ToString();

            // If the URL has no slash, LastIndexOf returns -1 and the substring length becomes 0,
            // so an empty string is returned.
            int iIndex = strPath.LastIndexOf("/");
            strPath = strPath.Substring(0, iIndex + 1);
            return strPath;
        }
        #endregion

        #region 列名
        /// <summary>
        /// Both column-name endpoints pass the time range to App unchanged and return the resulting
        /// DataTable as JSON.
        /// </summary>
        [HttpGet]
        public ActionResult SelectColumnName(string BeginTime, string EndTime)
        {

            DataTable data = App.SelectColumnName(BeginTime, EndTime);
            return Content(data.ToJson());
        }

        [HttpGet]
        public ActionResult SelectTableColumnName(string BeginTime, string EndTime)
        {

            DataTable data = App.SelectTableColumnName(BeginTime, EndTime);
            return Content(data.ToJson());
        }
        #endregion

        #region 获取编号对应中文描述
        /// <summary>
        /// 获取编号对应中文描述
        /// </summary>
        /// <param name="Code"></param>
        /// <returns></returns>
        [HttpGet]
        public ActionResult GetCnValue(string Code)
        {
            // A successful lookup is wrapped in result<string>. Any exception is returned through
            // Error with only its message.
            try
            {
                string data = App.GetCnValue(Code);
                result<string> res = new result<string>(data);
                return Content(res.ToJson());
            }   
            catch (Exception e)
            {
                return Error(e.Message);
            }
        }
        #endregion

        

        #region 更改打印状态
        /// <summary>
        /// 更改打印状态
        /// </summary>
        /// <param name="LotNo"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult updatePrintStatus(string LotNo)
        {
            // App reports failure with a non-empty message. A null or empty message counts as
            // success and returns the fixed confirmation text.
            string errorMsg = App.updatePrintStatus(LotNo);
            if (!string.IsNullOrEmpty(errorMsg))
            {
                return  Error(errorMsg);
            }
            else
            {
                return Success("打印人、打印次数、打印时间更新成功！");
            }   
        }
        #endregion


        #region 获取旧的生产令单信息
        /// <summary>
        /// 获取旧的生产令单信息
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetItemDetailsMoid(string keyValue)
        {
            // Drops the first and last characters of keyValue before the lookup. For example, a
            // value wrapped in brackets loses the brackets.
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            object data = App.GetItemDetailsMoid(keyValue);
            return Content(data.ToJson());
        }
        #endregion

        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult PrintItemLotTwoPrint(string keyValue, string Parameter)
        {
            // Has the same flow as BQPrintItemLot, including pairing two rows per report row when
            // one table comes back. The difference is that Parameter loses its first character and
            // last two, as in PrintItemLot.
            var strUserWorkpoint = @"'" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + "'";

            string strSql = "";
            // Keeps from index 1 with length Length-3. The resulting '|' segments fill the Paras
            // tokens by position.
            Parameter = Parameter.Substring(1, Parameter.Length - 3);
            JObject jd = keyValue.ToJObject();
            List<SqlParameter> parameter = new List<SqlParameter>();

            string strLableID = jd["Sys_LablesID"].ToString();
            keyValue = keyValue.Substring(1, keyValue.Length - 2);

            string LableSelectSql = "select LableSourceID,FileAddress from Sys_Lables where ID=@ID";
            DataRow LableSelectRow = LableSelectSql.GetDataRowBySql(new SqlParameter[] { new SqlParameter("@ID", strLableID) });
            string LableSourceID = LableSelectRow["LableSourceID"].ToString();
            string FileAddress = LableSelectRow["FileAddress"].ToString();
            string TableSelectSql = @"SELECT ID,WorkPointCode,OtherDataBaseID,WorkPointDataFlag,
                                            SysDataFlag,SqlTxt,SourceName,FormatSqlTxt,Paras,DbParas,LinkCols,CreateUserID,
                                            CreateDate,ModifyUserID,ModifyDate,Link2Cols FROM dbo.Sys_LableDataSource
                                             where ID='{0}'";
            TableSelectSql = string.Format(TableSelectSql, LableSourceID);
            DataRow TableSelectRow = (TableSelectSql).GetDataRowBySql();
            string[] arr_Parameter = Parameter.Split(new char[] { '|' });
            string strLinkCols = string.Empty;
            strSql = TableSelectRow["SqlTxt"].ToString();
            strLinkCols = TableSelectRow["LinkCols"].ToString();
            //添加参数
            if (TableSelectRow["Paras"].ToString() != "")
            {
                string[] arr_Keys = TableSelectRow["Paras"].ToString().Split(',');//传入的参数定义

                for (int i = 0; i < arr_Keys.Length; i++)
                {
                    if (!string.IsNullOrEmpty(arr_Keys[i]))
                    {
                        strSql = strSql.Replace(arr_Keys[i], ASNManageApp.In(ASNManageApp.Keys(arr_Parameter[i]), "P", parameter));
                    }

                }
            }
            //替换账套
            if (strSql.Contains("[WorkPoint]"))
            {
                strSql = strSql.Replace("[WorkPoint]", strUserWorkpoint);
            }

            string fileName = Server.MapPath("/File/LablesFile/") + FileAddress;
            PrintJson aPrint = new PrintJson(Server.MapPath("./PrintTemp"), fileName);
            aPrint.CheckRegister("示例科技有限公司", "PRINT_CONTROL_REGISTER_KEY");
            if (strLinkCols != "")
            {
                aPrint.MasterOptions(1, strLinkCols ?? "", false);
            }
            SetCookieAndURL(aPrint);
            #region 使用SQL 取值赋值

            string sql = strSql;
            DataSet ds = AlviZo.Data.Extensions.DbHelper.GetDataSet(CommandType.Text, sql, parameter.ToArray());
            DataTable dtMaster = null;
            DataTable dtChildren = null;
            DataTable dtAttach = null;
            string strFileName = "";

            // With one result set, the rows are paired as in BQPrintItemLot: columns get suffixes
            // 1 and 2, and an odd last row is padded with spaces.
            if (ds.Tables.Count > 0 && ds.Tables.Count <= 1)
            {
                dtMaster = ds.Tables[0];
                var dtMaster2 = new DataTable();
                for (int i = 1; i < 3; i++)
                {
                    int count = 0;
                    foreach (DataColumn column in dtMaster.Columns)
                    {
                        if (count == dtMaster.Columns.Count)
                        {
                            break;
                        }
                        dtMaster2.Columns.Add(column.ColumnName + i);
                        count++;
                    }
                }
                var arr = new string[dtMaster.Rows[0].ItemArray.ToList().Count];
                var len = arr.GetLength(0);
                for (int i = 0; i < len; i++)
                {
                    arr[i] = " ";
                }
                // Each pass takes two rows, and the increment inside the loop moves to the second
                // row of the pair.
                for (int i = 0; i < dtMaster.Rows.Count; i++)
                {
                    List<object> arrt = dtMaster.Rows[i].ItemArray.ToList();
                    i++;
                    if (i < dtMaster.Rows.Count)
                        arrt.AddRange(dtMaster.Rows[i].ItemArray.ToList());
                    else
                        arrt.AddRange(arr);
                    dtMaster2.Rows.Add(arrt.ToArray());
                }
                strFileName = aPrint.ShowReport(dtMaster2);
            }
            if (ds.Tables.Count > 1 && ds.Tables.Count <= 2)
            {
                dtMaster = ds.Tables[0];
                dtChildren = ds.Tables[1];

                strFileName = aPrint.ShowReport(dtMaster, dtChildren);
            }
            if (ds.Tables.Count > 2)
            {
                dtMaster = ds.Tables[0];
                dtChildren = ds.Tables[1];
                dtAttach = ds.Tables[2];

                strFileName = aPrint.ShowReport(dtMaster, dtChildren, dtAttach);
            }
            #endregion
            string strPrintUrl = GetUrlPath() + "PrintTemp/";
            strPrintUrl = strPrintUrl + strFileName;
            strPrintData = PrintFunction.EnBase64(strPrintUrl);
            var data = new { strPrintData = strPrintData, IsInstallPrintControl = bIsInstallPrintControl, strPrintControlCookie = strPrintControlCookie };
            return Content(data.ToJson());
        }

        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult PrintByLot(string keyValue, string Parameter)
        {
            // Works like PrintItemLot, including the task log, but also adds one to the print
            // count of each printed lot in ICSInventoryLot.
            var UserCode = OperatorProvider.Provider.GetCurrent().UserCode;
            var strUserWorkpoint = @"'" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + "'";

            string strSql = "";
            // Drops the first character and the last two of Parameter before it is split on '|'.
            Parameter = Parameter.Substring(1, Parameter.Length - 3);
            JObject jd = keyValue.ToJObject();
            List<SqlParameter> parameter = new List<SqlParameter>();

            string strLableID = jd["Sys_LablesID"].ToString();
            keyValue = keyValue.Substring(1, keyValue.Length - 2);

            string LableSelectSql = "select LableSourceID,FileAddress,LableCode,LableName  from Sys_Lables where ID=@ID";
            DataRow LableSelectRow = LableSelectSql.GetDataRowBySql(new SqlParameter[] { new SqlParameter("@ID", strLableID) });
            string LableSourceID = LableSelectRow["LableSourceID"].ToString();
            string FileAddress = LableSelectRow["FileAddress"].ToString();
            var LableCode = LableSelectRow["LableCode"].ToString();
            var LableName = LableSelectRow["LableName"].ToString();
            string TableSelectSql = @"SELECT ID,WorkPointCode,OtherDataBaseID,WorkPointDataFlag,
                                            SysDataFlag,SqlTxt,SourceName,FormatSqlTxt,Paras,DbParas,LinkCols,CreateUserID,
                                            CreateDate,ModifyUserID,ModifyDate,Link2Cols FROM dbo.Sys_LableDataSource
                                             where ID='{0}'";
            TableSelectSql = string.Format(TableSelectSql, LableSourceID);
            DataRow TableSelectRow = (TableSelectSql).GetDataRowBySql();
            string[] strIncludes = Parameter.Split(new char[] { '|' });

            string[] arr_keyValue = strIncludes[0].Split(',');
            string[] arr_Parameter = Parameter.Split(new char[] { '|' });
            string strLinkCols = string.Empty;
            strSql = TableSelectRow["SqlTxt"].ToString();
            strLinkCols = TableSelectRow["LinkCols"].ToString();
            var SourceName = TableSelectRow["SourceName"].ToString();
            var Paras = TableSelectRow["Paras"].ToString();
            //添加参数
            if (TableSelectRow["Paras"].ToString() != "")
            {
                string[] arr_Keys = TableSelectRow["Paras"].ToString().Split(',');//传入的参数定义

                for (int i = 0; i < arr_Keys.Length; i++)
                {
                    if (!string.IsNullOrEmpty(arr_Keys[i]))
                    {
                        strSql = strSql.Replace(arr_Keys[i], ASNManageApp.In(ASNManageApp.Keys(arr_Parameter[i]), "P", parameter));
                    }

                }
            }
            //替换账套
            if (strSql.Contains("[WorkPoint]"))
            {
                strSql = strSql.Replace("[WorkPoint]", strUserWorkpoint);
            }

            string fileName = Server.MapPath("/File/LablesFile/") + FileAddress;
            PrintJson aPrint = new PrintJson(Server.MapPath("./PrintTemp"), fileName);
            aPrint.CheckRegister("示例科技有限公司", "PRINT_CONTROL_REGISTER_KEY");
            if (strLinkCols != "")
            {
                aPrint.MasterOptions(1, strLinkCols ?? "", false);
            }
            SetCookieAndURL(aPrint);
            #region 使用SQL 取值赋值

            string sql = strSql;
            DataSet ds = AlviZo.Data.Extensions.DbHelper.GetDataSet(CommandType.Text, sql, parameter.ToArray());
            DataTable dtMaster = null;
            DataTable dtChildren = null;
            DataTable dtAttach = null;
            string strFileName = "";

            if (ds.Tables.Count > 0 && ds.Tables.Count <= 1)
            {
                dtMaster = ds.Tables[0];

                strFileName = aPrint.ShowReport(dtMaster);
            }
            if (ds.Tables.Count > 1 && ds.Tables.Count <= 2)
            {
                dtMaster = ds.Tables[0];
                dtChildren = ds.Tables[1];

                strFileName = aPrint.ShowReport(dtMaster, dtChildren);
            }
            if (ds.Tables.Count > 2)
            {
                dtMaster = ds.Tables[0];
                dtChildren = ds.Tables[1];
                dtAttach = ds.Tables[2];

                strFileName = aPrint.ShowReport(dtMaster, dtChildren, dtAttach);
            }
            #endregion
            string strPrintUrl = GetUrlPath() + "PrintTemp/";
            strPrintUrl = strPrintUrl + strFileName;


            strPrintData = PrintFunction.EnBase64(strPrintUrl);
            var data = new { strPrintData = strPrintData, IsInstallPrintControl = bIsInstallPrintControl, strPrintControlCookie = strPrintControlCookie };

            #region 增加打印任务
            string strInsertPrintTask = "";
            List<SqlParameter> taskParameters = new List<SqlParameter> { new SqlParameter("@LableCode", LableCode), new SqlParameter("@LableName", LableName), new SqlParameter("@PrintTableID", LableSourceID),
                new SqlParameter("@PrintTableName", SourceName), new SqlParameter("@PrintKey", Paras), new SqlParameter("@UserCode", UserCode), new SqlParameter("@WorkPoint", strUserWorkpoint.Trim('\'')) };
            // Each key in the first segment adds two statements to the batch: a task row and a lot
            // update, both using the same @Key parameter.
            for (int i = 0; i < arr_keyValue.Length; i++)
            {

                strInsertPrintTask += @"insert into Sys_LableTask (ID,  LableCode,  LableName,  PrintTableID,  PrintTableName,  PrintKey,  ValueParameters,  PrintDate,  PrintUserCode,  WorkPoint)
                                values(newid(),@LableCode,@LableName,@PrintTableID,@PrintTableName,@PrintKey,@Key" + i + @",getdate(),@UserCode,@WorkPoint)"; //lots数
                // The update counts a missing PrintTimes as 0 and records the operator and the
                // server time. It matches the lot by ID and by the unquoted location value.
                strInsertPrintTask += @"UPDATE dbo.ICSInventoryLot 
                                SET PrintTimes=ISNULL(PrintTimes,0)+1,
                                LastPrintUser=@UserCode,
                                LastPrintTime=GETDATE()
                                WHERE ID = @Key" + i + " and WorkPoint in (@WorkPoint)";
                // The key is trimmed of spaces and single quotes, so the lot ID is compared
                // without its quotes.
                taskParameters.Add(new SqlParameter("@Key" + i, arr_keyValue[i].Trim().Trim('\'')));
            }
            // All inserts and updates run in one call after the report file is written.
            SqlHelper.ExecuteNonQuery(strInsertPrintTask, taskParameters.ToArray());
            #endregion
            return Content(data.ToJson());
        }


        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult PrintByStatements(string keyValue, string Parameter)
        {
            // Works like PrintItemLot, with the task log but no lot update, except that Parameter
            // is trimmed as in BQPrintItemLot.
            var UserCode = OperatorProvider.Provider.GetCurrent().UserCode;

            var strUserWorkpoint = @"'" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + "'";

            string strSql = "";
            // Drops the first two characters and the last one. The first '|' segment then supplies
            // both the first Paras value and the logged keys.
            Parameter = Parameter.Substring(2, Parameter.Length - 3);
            JObject jd = keyValue.ToJObject();
            List<SqlParameter> parameter = new List<SqlParameter>();

            string strLableID = jd["Sys_LablesID"].ToString();
            keyValue = keyValue.Substring(1, keyValue.Length - 2);

            string LableSelectSql = "select LableSourceID,FileAddress,LableCode,LableName  from Sys_Lables where ID=@ID";
            DataRow LableSelectRow = LableSelectSql.GetDataRowBySql(new SqlParameter[] { new SqlParameter("@ID", strLableID) });
            string LableSourceID = LableSelectRow["LableSourceID"].ToString();
            string FileAddress = LableSelectRow["FileAddress"].ToString();
            var LableCode = LableSelectRow["LableCode"].ToString();
            var LableName = LableSelectRow["LableName"].ToString();
            string TableSelectSql = @"SELECT ID,WorkPointCode,OtherDataBaseID,WorkPointDataFlag,
                                            SysDataFlag,SqlTxt,SourceName,FormatSqlTxt,Paras,DbParas,LinkCols,CreateUserID,
                                            CreateDate,ModifyUserID,ModifyDate,Link2Cols FROM dbo.Sys_LableDataSource
                                             where ID='{0}'";
            TableSelectSql = string.Format(TableSelectSql, LableSourceID);
            DataRow TableSelectRow = (TableSelectSql).GetDataRowBySql();
            string[] strIncludes = Parameter.Split(new char[] { '|' });

            string[] arr_keyValue = strIncludes[0].Split(',');
            string[] arr_Parameter = Parameter.Split(new char[] { '|' });
            string strLinkCols = string.Empty;
            strSql = TableSelectRow["SqlTxt"].ToString();
            strLinkCols = TableSelectRow["LinkCols"].ToString();
            var SourceName = TableSelectRow["SourceName"].ToString();
            var Paras = TableSelectRow["Paras"].ToString();
            //添加参数
            if (TableSelectRow["Paras"].ToString() != "")
            {
                string[] arr_Keys = TableSelectRow["Paras"].ToString().Split(',');//传入的参数定义

                for (int i = 0; i < arr_Keys.Length; i++)
                {
                    if (!string.IsNullOrEmpty(arr_Keys[i]))
                    {
                        strSql = strSql.Replace(arr_Keys[i], ASNManageApp.In(ASNManageApp.Keys(arr_Parameter[i]), "P", parameter));
                    }

                }
            }
            //替换账套
            if (strSql.Contains("[WorkPoint]"))
            {
                strSql = strSql.Replace("[WorkPoint]", strUserWorkpoint);
            }

            string fileName = Server.MapPath("/File/LablesFile/") + FileAddress;
            PrintJson aPrint = new PrintJson(Server.MapPath("./PrintTemp"), fileName);
            aPrint.CheckRegister("示例科技有限公司", "PRINT_CONTROL_REGISTER_KEY");
            if (strLinkCols != "")
            {
                aPrint.MasterOptions(1, strLinkCols ?? "", false);
            }
            SetCookieAndURL(aPrint);
            #region 使用SQL 取值赋值

            string sql = strSql;
            DataSet ds = AlviZo.Data.Extensions.DbHelper.GetDataSet(CommandType.Text, sql, parameter.ToArray());
            DataTable dtMaster = null;
            DataTable dtChildren = null;
            DataTable dtAttach = null;
            string strFileName = "";

            if (ds.Tables.Count > 0 && ds.Tables.Count <= 1)
            {
                dtMaster = ds.Tables[0];

                strFileName = aPrint.ShowReport(dtMaster);
            }
            if (ds.Tables.Count > 1 && ds.Tables.Count <= 2)
            {
                dtMaster = ds.Tables[0];
                dtChildren = ds.Tables[1];

                strFileName = aPrint.ShowReport(dtMaster, dtChildren);
            }
            if (ds.Tables.Count > 2)
            {
                dtMaster = ds.Tables[0];
                dtChildren = ds.Tables[1];
                dtAttach = ds.Tables[2];

                strFileName = aPrint.ShowReport(dtMaster, dtChildren, dtAttach);
            }
            #endregion
            string strPrintUrl = GetUrlPath() + "PrintTemp/";
            strPrintUrl = strPrintUrl + strFileName;


            strPrintData = PrintFunction.EnBase64(strPrintUrl);
            var data = new { strPrintData = strPrintData, IsInstallPrintControl = bIsInstallPrintControl, strPrintControlCookie = strPrintControlCookie };

            #region 增加打印任务
            string strInsertPrintTask = "";
            List<SqlParameter> taskParameters = new List<SqlParameter> { new SqlParameter("@LableCode", LableCode), new SqlParameter("@LableName", LableName), new SqlParameter("@PrintTableID", LableSourceID),
                new SqlParameter("@PrintTableName", SourceName), new SqlParameter("@PrintKey", Paras), new SqlParameter("@UserCode", UserCode), new SqlParameter("@WorkPoint", strUserWorkpoint.Trim('\'')) };
            // One Sys_LableTask row is added per comma-separated value in the first segment, each
            // with its own numbered parameter.
            for (int i = 0; i < arr_keyValue.Length; i++)
            {

                strInsertPrintTask += @"insert into Sys_LableTask (ID,  LableCode,  LableName,  PrintTableID,  PrintTableName,  PrintKey,  ValueParameters,  PrintDate,  PrintUserCode,  WorkPoint)
                                values(newid(),@LableCode,@LableName,@PrintTableID,@PrintTableName,@PrintKey,@Key" + i + @",getdate(),@UserCode,@WorkPoint)"; //lots数
                taskParameters.Add(new SqlParameter("@Key" + i, arr_keyValue[i].Trim().Trim('\'')));
            }
            // The log batch runs only after the report has been generated and the response data
            // assembled.
            SqlHelper.ExecuteNonQuery(strInsertPrintTask, taskParameters.ToArray());
            #endregion
            return Content(data.ToJson());
        }
    }
    
}
