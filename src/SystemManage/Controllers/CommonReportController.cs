/*
 * Serves the configurable report screens. The actions in the first region only render views. The
 * rest pass request parameters to one CommonReportApp instance and return its results as JSON
 * text. Paged grid actions echo the Pagination values (total, page, records) beside the rows; some
 * first pass Pagination by ref so the app layer can update them. GetMenu builds a report's full
 * configuration from several app calls, all keyed by the SourceID in the menu's SQL row. Save
 * actions reply with a short fixed message on success and the exception text on failure, and the
 * export actions write a spreadsheet only when the query returns rows.
 */
using System.Web;
using System.Web.Mvc;
using AlviZo.Application.SystemManage;
using AlviZo.Code;
using System;
using System.Linq;
using System.Data;

namespace AlviZo.Web.Areas.SystemManage.Controllers
{
    /// <summary>
    /// Apart from App, the controller keeps no fields. Under MVC's default controller factory each
    /// request gets a new controller, so App is not shared across requests.
    /// </summary>
    public class CommonReportController : ControllerBase
    {
        /// <summary>
        /// Every data action goes through this single instance. It is created with the controller
        /// and never reassigned.
        /// </summary>
        private CommonReportApp App = new CommonReportApp();
        #region 页面视图

        /// <summary>
        /// Each action in this region renders the view named after the action and passes no model
        /// or view data.
        /// </summary>
        [HttpGet]
        public ActionResult Filter()
        {
            return View();
        }

        [HttpGet]
        public ActionResult DataSource()
        {
            return View();
        }

        [HttpGet]
        public ActionResult Cols()
        {
            return View();
        }

        [HttpGet]
        public ActionResult Condition()
        {
            return View();
        }

        [HttpGet]
        public ActionResult ColsSelect()
        {
            return View();
        }

        [HttpGet]
        public ActionResult GridHeader()
        {
            return View();
        }

        [HttpGet]
        public ActionResult GridFormat()
        {
            return View();
        }

        [HttpGet]
        public ActionResult WatchPanel()
        {
            return View();
        }

        [HttpGet]
        public ActionResult ColsVisible()
        {
            return View();
        }
        #endregion

        #region 获取数据
        //报表数据生成
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetGridJson(Pagination pagination, string sqlTxt, string DBName, string TempName)
        {
            // dt is declared outside the try so the code after the catch can read it. Because the
            // catch always returns, dt is assigned whenever that code runs.
            DataTable dt;
            object objData;
            try 
            {
                // pagination is passed by ref, so any total, page or records values the app layer
                // sets or replaces are the ones echoed in the response below.
                dt = App.GetGridJson(sqlTxt, DBName, TempName, ref pagination);
            }
            catch (Exception ex)
            {
                // Any exception thrown by the app layer is reported through Error, with the full
                // exception string including its stack trace.
                return Error(ex.ToString());
            }
            // The property names rows, total, page and records become the JSON keys, so renaming
            // one changes what callers receive.
            objData = new
            {
                rows = dt,
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
            };
            // The project's ToJson extension serializes the object and Content sends it as text,
            // not as a JsonResult.
            return Content(objData.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetGridJsonNew(Pagination pagination, string MenuID,string sqlTxt_Condition, string DBName, string TempName)
        {
            DataTable dt;
            object objData;
            try
            {
                // Unlike GetGridJson, this passes a MenuID and a condition string instead of full
                // SQL text. Paging values come back by ref in the same way.
                dt = App.GetGridJsonNew(MenuID, sqlTxt_Condition, DBName, TempName, ref pagination);
            }
            catch (Exception ex)
            {
                return Error(ex.ToString());
            }
            objData = new
            {
                rows = dt,
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
            };
            return Content(objData.ToJson());
        }

        /// <summary>
        /// The action returns void, so the response holds only what AsposeCell.Export writes. With
        /// no rows, nothing is written and the response is empty.
        /// </summary>
        [HttpPost]
        public void ExportAll(string sqlTxt, string DBName, string TempName, string MenuID)
        {
            // sqlTxt is URL-decoded here before it is used, so the client must send it encoded.
            sqlTxt = HttpUtility.UrlDecode(sqlTxt);
            DataTable dt = App.ExportAll(sqlTxt, DBName, TempName, MenuID);
            // A null table and a zero-row table are treated the same way: no export happens.
            if (dt != null && dt.Rows.Count > 0)
            {
                AsposeCell.Export(dt);
            }
        }

        /// <summary>
        /// Follows the same flow as ExportAll, with XCol also forwarded to the app layer.
        /// </summary>
        [HttpPost]
        public void ExportAllNew(string sqlTxt, string DBName, string TempName, string MenuID, string XCol)
        {
            sqlTxt = HttpUtility.UrlDecode(sqlTxt);
            DataTable dt = App.ExportAllNew(sqlTxt, DBName, TempName, MenuID,XCol);
            if (dt != null && dt.Rows.Count > 0)
            {
                AsposeCell.Export(dt);
            }
        }

        //获取数据库
        [HttpGet]
        public ActionResult GetAllDataBase()
        {
            // Failures are reported through Error, like the grid actions.
            try
            {
                DataTable dt = App.GetAllDataBase();
                return Content(dt.ToJson());
            }
            catch (Exception ex)
            {
                return Error(ex.ToString());
            }
        }

        //获取菜单ID
        [HttpGet]
        public ActionResult GetMenuID(string MenuTag)
        {
            try
            {
                // Unlike GetAllDataBase, a failure here returns the exception text as ordinary
                // Content, so the caller gets a normal content response that contains error text.
                DataTable dt = App.GetMenuID(MenuTag);
                return Content(dt.ToJson());
            }
            catch (Exception ex)
            {
                return Content(ex.ToString());
            }
        }

        //获取菜单
        [HttpGet]
        public ActionResult GetMenu(string MenuID)
        {
            try
            {
                // Only the first row of the menu SQL table is read; any further rows are ignored.
                DataTable dtSQL = App.GetMenuSQL(MenuID);
                if (dtSQL != null && dtSQL.Rows.Count > 0)
                {
                    // The SourceID from that row keys three further lookups: a column string, a
                    // grid format table and a hidden-column string. All three must succeed, or the
                    // catch returns the exception text.
                    string cols = App.GetMenuColsNew(dtSQL.Rows[0]["SourceID"].ToString());
                    DataTable dtGridFormat = App.Getformatcols(dtSQL.Rows[0]["SourceID"].ToString());
                    string UnVisibleColsList = App.UnVisiblecols(dtSQL.Rows[0]["SourceID"].ToString());

                    // Starting from an empty array makes an empty column serialize as [] rather
                    // than null. DBNull.ToString() returns an empty string, so a NULL column is
                    // treated like an empty one. Split keeps empty entries: "a,b," gives three
                    // elements, the last one empty.
                    string[] Mergercols = new string[] { };
                    if (!string.IsNullOrEmpty(dtSQL.Rows[0]["Mergercols"].ToString()))
                    {
                        Mergercols = dtSQL.Rows[0]["Mergercols"].ToString().Split(',');
                    }

                    // footercols follows the same empty-or-split rule as Mergercols.
                    string[] footercols = new string[] { };
                    if (!string.IsNullOrEmpty(dtSQL.Rows[0]["footercols"].ToString()))
                    {
                        footercols = dtSQL.Rows[0]["footercols"].ToString().Split(',');
                    }

                    // Every value is read from the same first row. footerrow is the only one
                    // converted (through the ToBool extension); the others are sent as strings.
                    var data = new
                    {
                        sqlTxt = dtSQL.Rows[0]["sqlTxt"].ToString(),
                        MenuID = dtSQL.Rows[0]["MenuID"].ToString(),
                        Cols = cols,
                        UnVisiblecols = UnVisibleColsList,
                        SourceName = dtSQL.Rows[0]["ReportName"].ToString(),
                        Mergercols = Mergercols,
                        XCol = dtSQL.Rows[0]["XCol"].ToString(),
                        footercols = footercols,
                        TempName = dtSQL.Rows[0]["TempName"].ToString(),
                        GridFormatCols = dtGridFormat,
                        footerrow = dtSQL.Rows[0]["footerrow"].ToString().ToBool(),
                        IsExistsDataSource = dtSQL.Rows[0]["IsExistsDataSource"].ToString(),
                        DBName = dtSQL.Rows[0]["DBName"].ToString(),
                        SourceID = dtSQL.Rows[0]["SourceID"].ToString(),
                    };
                    return Content(data.ToJson());
                }
                // With no menu row, the reply is the plain text "no menu data" rather than JSON,
                // so callers must check the response before parsing it.
                return Content("无菜单数据");
            }
            catch (Exception ex)
            {
                return Content(ex.ToString());
            }
        }

        [HttpGet]
        public ActionResult GetColsSelectGrid(string SourceID,string ColsName,string InputKey)
        {
            try
            {
                // SourceID, ColsName and InputKey are forwarded unchanged to the app layer.
                DataTable dt = App.GetColsSelectData(SourceID, ColsName,InputKey);
                if (dt != null && dt.Rows.Count > 0)
                {
                    // The column list is built from the returned table itself, so it is computed
                    // only when the table has rows.
                    string cols = App.GetColsSelectCols(dt);

                    var data = new
                    {
                        ColsName = cols,
                        TableInfos = dt,
                    };
                    return Content(data.ToJson());
                }
                // An empty or null result gives the same plain "no menu data" text as GetMenu.
                return Content("无菜单数据");
            }
            catch (Exception ex)
            {
                return Content(ex.ToString());
            }
        }

        //获取菜单sql
        [HttpGet]
        public ActionResult GetMenuSQL(string MenuID)
        {
            try
            {
                // Returns the whole menu SQL table as JSON. GetMenu, by contrast, uses only its
                // first row. Failures go through Error.
                DataTable dt = App.GetMenuSQL(MenuID);
                return Content(dt.ToJson());
            }
            catch (Exception ex)
            {
                return Error(ex.ToString());
            }
        }

        //重设数据源
        [HttpPost]
        public ActionResult SetDataSource(string SysDataSourceFlag, string FormatSql, string DbId, string MenuID, string DbParameters, string SourceID, string TempName, string XCol)
        {
            try
            {
                // All eight arguments are forwarded unchanged; the fixed success message is
                // returned only if the call does not throw.
                App.SetDataSource(SysDataSourceFlag, FormatSql, DbId, MenuID, DbParameters, SourceID, TempName, XCol);
                return Content("操作成功");
            }
            catch (Exception ex)
            {
                return Content(ex.ToString());
            }
        }

        //重设数据源
        [HttpPost]
        public ActionResult SetDataSourceText(string SysDataSourceFlag, string FormatSql, string DbId, string DbParameters, string TempName, string XCol)
        {
            try
            {
                // Takes no MenuID or SourceID, and replies "OK" on success instead of the message
                // SetDataSource uses.
                App.SetDataSourceText(SysDataSourceFlag, FormatSql, DbId, DbParameters, TempName, XCol);
                return Content("OK");
            }
            catch (Exception ex)
            {
                return Content(ex.ToString());
            }
        }

        /// <summary>
        /// There is no try/catch, so an exception from the app layer reaches the MVC pipeline
        /// instead of being returned as text.
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetFilter(Pagination pagination, string SourceID)
        {
            // pagination is not passed to the app layer. The total, page and records echoed are
            // whatever model binding filled in, and the rows are not cut to a page here.
            DataTable dt = App.GetFilter(SourceID);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dt,
            };
            return Content(jsonData.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetCondition(Pagination pagination, string SourceID)
        {
            // Follows the same pattern as GetFilter: no error handling, and the paging values are
            // echoed as bound while the full table is returned.
            DataTable dt = App.GetCondition(SourceID);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dt,
            };
            return Content(jsonData.ToJson());
        }

        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult SetCondition(string SourceID, string List_Condition)
        {
            try
            {
                // List_Condition is passed through as a single string; this action does no parsing
                // or validation.
                App.SetCondition(SourceID, List_Condition);
                return Content("操作成功。");
            }
            catch (Exception ex)
            {
                return Content(ex.ToString());
            }
        }

        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult SetDefaultRecord(string SourceID, string List_Record)
        {
            try
            {
                // List_Record is forwarded unchanged in the same way as List_Condition in
                // SetCondition.
                App.SetDefaultRecord(SourceID, List_Record);
                return Content("操作成功。");
            }
            catch (Exception ex)
            {
                return Content(ex.ToString());
            }
        }

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetCols(Pagination pagination, string SourceID)
        {
            // Same unpaged pattern as GetFilter, keyed by SourceID.
            DataTable dt = App.GetCols(SourceID);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dt,
            };
            return Content(jsonData.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetGridFormat(Pagination pagination, string ColId)
        {
            // Same unpaged pattern, but keyed by ColId rather than SourceID.
            DataTable dt = App.GetGridFormat(ColId);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = dt,
            };
            return Content(jsonData.ToJson());
        }

        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult SetGridFormat(string ColId, string List_GridFormat)
        {
            try
            {
                // Saves formats for one column, identified by ColId; List_GridFormat is forwarded
                // unchanged.
                App.SetGridFormat(ColId, List_GridFormat);
                return Content("保存成功。");
            }
            catch (Exception ex)
            {
                return Content(ex.ToString());
            }
        }

        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult ClearAll(string MenuID)
        {
            try
            {
                // Keyed only by MenuID. Success gives a fixed message, and a failure gives the
                // exception text as content.
                App.ClearAll(MenuID);
                return Content("清空成功");
            }
            catch (Exception ex)
            {
                return Content(ex.ToString());
            }
        }

        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult ReSetCols(string MenuID)
        {
            try
            {
                // Keyed by MenuID; the app layer decides what is reset.
                App.ReSetCols(MenuID);
                return Content("操作成功。");
            }
            catch (Exception ex)
            {
                return Content(ex.ToString());
            }
        }

        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult SetCols(string SourceID, string List_Cols)
        {
            try
            {
                // Keyed by SourceID, with the whole column list passed as one string.
                App.SetCols(SourceID, List_Cols);
                return Content("操作成功。");
            }
            catch (Exception ex)
            {
                return Content(ex.ToString());
            }
        }

        /// <summary>
        /// 查询菜单列及已有权限列
        /// </summary>
        [HttpGet]
        public ActionResult GetColsVisible(Pagination pagination,string MenuID,string Roles,string Cols)
        {
            try
            {
                // Like GetGridJson, pagination goes by ref, so the echoed paging values reflect
                // any changes the app layer made. Failures go through Error.
                DataTable dt = App.GetColsVisible(MenuID, Roles,Cols,ref pagination);
                var jsonData = new
                {
                    rows = dt,
                    total = pagination.total,
                    page = pagination.page,
                    records = pagination.records,
                };
                return Content(jsonData.ToJson());
            }
            catch (Exception ex)
            {
                return Error(ex.ToString());
            }
        }

        [HttpGet]
        public ActionResult GetRoles()
        {
            try
            {
                // Takes no arguments and serializes the whole table that GetRoles returns.
                DataTable dt = App.GetRoles();
                return Content(dt.ToJson());
            }
            catch (Exception ex)
            {
                return Error(ex.ToString());
            }
        }

        [HttpGet]
        public ActionResult GetColsFiledName(string MenuID)
        {
            try
            {
                // Failures are reported through Error, while the set actions below return
                // exception text as content.
                DataTable dt = App.GetColsFiledName(MenuID);
                return Content(dt.ToJson());
            }
            catch (Exception ex)
            {
                return Error(ex.ToString());
            }
        }

        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult SetColsVisibleALL(string Cols,string IsCommon,string MenuID)
        {
            try
            {
                // IsCommon is passed as a string; no conversion happens here.
                App.SetColsVisibleALL(Cols, IsCommon, MenuID);
                return Content("操作成功。");
            }
            catch (Exception ex)
            {
                return Content(ex.ToString());
            }
        }

        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult SetColsVisibleAdd(string Cols, string Roles,string MenuID)
        {
            try
            {
                // Cols, Roles and MenuID are forwarded unchanged to the app layer.
                App.SetColsVisibleAdd(Cols, Roles, MenuID);
                return Content("操作成功。");
            }
            catch (Exception ex)
            {
                return Content(ex.ToString());
            }
        }

        [HttpPost]
        [HandlerAjaxOnly(false)]
        public ActionResult SetColsVisibleDel(string MenuID, string IDList)
        {
            try
            {
                // IDList is forwarded as a single string alongside MenuID.
                App.SetColsVisibleDel(MenuID, IDList);
                return Content("操作成功。");
            }
            catch (Exception ex)
            {
                return Content(ex.ToString());
            }
        }

        [HttpGet]
        public ActionResult GetHiddenCols(string MenuID,string Cols)
        {
            try
            {
                // MenuID and Cols are forwarded and the resulting table is serialized as-is.
                DataTable dt = App.GetHiddenCols(MenuID,Cols);
                return Content(dt.ToJson());
            }
            catch (Exception ex)
            {
                return Error(ex.ToString());
            }
        }

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetFilePath()
        {
            // There is no try/catch here, so an exception from GetFilePath reaches the MVC
            // pipeline. On success the value is wrapped under a filepath key.
            var filepath = App.GetFilePath();
            var jsonData = new
            {
                filepath = filepath,
            };
            return Content(jsonData.ToJson());
        }
        #endregion
    }
}
