using AlviZo.Code;
using AlviZo.Data.Extensions;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace AlviZo.Application.SystemManage
{
    /// <summary>
    /// 通用报表: 菜单的数据源(SQL)、列、列格式、查询条件与按角色的列权限都存于配置表, 报表按配置运行.
    /// </summary>
    public class CommonReportApp
    {
        private static DataTable Query(string sql, params SqlParameter[] ps)
        {
            return SqlHelper.GetDataTableBySql(sql, ps);
        }

        private static void Execute(string sql, params SqlParameter[] ps)
        {
            SqlHelper.ExecuteNonQuery(sql, ps);
        }

        /// <summary>
        /// 数据库的连接串(DBName 为空时用系统库)
        /// </summary>
        private static string Connection(string DBName)
        {
            if (string.IsNullOrEmpty(DBName))
                return DbHelper.ConnectionString;
            return new SqlConnectionStringBuilder(DbHelper.ConnectionString) { InitialCatalog = DBName }.ConnectionString;
        }

        /// <summary>
        /// 报表的结果: TempName 不为空时 sqlTxt 先把数据写入该表, 再从该表取数
        /// </summary>
        private static string ReportSql(string sqlTxt, string DBName, string TempName)
        {
            if (string.IsNullOrEmpty(TempName))
                return sqlTxt;
            DbHelper.ExecuteNonQuery(Connection(DBName), CommandType.Text, sqlTxt);
            return "SELECT * FROM " + TempName;
        }

        #region 报表数据
        public DataTable GetGridJson(string sqlTxt, string DBName, string TempName, ref Pagination pagination)
        {
            return Paging.GetPage(ReportSql(sqlTxt, DBName, TempName), "(SELECT NULL)", new List<SqlParameter>(), ref pagination, Connection(DBName));
        }

        public DataTable GetGridJsonNew(string MenuID, string sqlTxt_Condition, string DBName, string TempName, ref Pagination pagination)
        {
            return GetGridJson(MenuSql(MenuID, sqlTxt_Condition), DBName, TempName, ref pagination);
        }

        /// <summary>
        /// 菜单数据源的 SQL, 带上页面的查询条件
        /// </summary>
        private string MenuSql(string MenuID, string condition)
        {
            DataTable dt = GetMenuSQL(MenuID);
            if (dt.Rows.Count == 0 || dt.Rows[0]["IsExistsDataSource"].ToString() != "1")
                throw new Exception("无菜单数据");
            string sql = dt.Rows[0]["sqlTxt"].ToString();
            return string.IsNullOrWhiteSpace(condition) ? sql : "SELECT * FROM (" + sql + ") r WHERE " + condition;
        }

        public DataTable ExportAll(string sqlTxt, string DBName, string TempName, string MenuID)
        {
            string none = null;
            return Export(sqlTxt, DBName, TempName, MenuID, ref none);
        }

        /// <summary>报表结果去掉看不到的列, 列名换成标题; col 为其中一列时也换成它的标题</summary>
        private DataTable Export(string sqlTxt, string DBName, string TempName, string MenuID, ref string col)
        {
            DataTable dt = DbHelper.ExecuteTable(Connection(DBName), CommandType.Text, ReportSql(sqlTxt, DBName, TempName));
            DataTable menu = GetMenuSQL(MenuID);
            if (menu.Rows.Count == 0 || menu.Rows[0]["SourceID"] == DBNull.Value)
                return dt;
            string sourceID = menu.Rows[0]["SourceID"].ToString();
            foreach (string hidden in UnVisiblecols(sourceID).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                if (dt.Columns.Contains(hidden))
                    dt.Columns.Remove(hidden);
            foreach (DataRow c in GetCols(sourceID).Rows)
                if (dt.Columns.Contains(c["ColName"].ToString()) && !string.IsNullOrEmpty(c["ColCaption"].ToString()))
                {
                    if (c["ColName"].ToString() == col)
                        col = c["ColCaption"].ToString();
                    dt.Columns[c["ColName"].ToString()].ColumnName = c["ColCaption"].ToString();
                }
            return dt;
        }

        /// <summary>
        /// XCol: 交叉列, 其取值展开为列, 值取结果的最后一列, 其余列为行
        /// </summary>
        public DataTable ExportAllNew(string sqlTxt, string DBName, string TempName, string MenuID, string XCol)
        {
            // 列名换成了标题, 交叉列也按它的标题找
            DataTable dt = Export(sqlTxt, DBName, TempName, MenuID, ref XCol);
            if (string.IsNullOrEmpty(XCol) || !dt.Columns.Contains(XCol) || dt.Columns.Count < 2)
                return dt;
            DataColumn valueCol = dt.Columns[dt.Columns.Count - 1];
            var keyCols = dt.Columns.Cast<DataColumn>().Where(c => c.ColumnName != XCol && c != valueCol).ToList();
            DataTable cross = new DataTable();
            foreach (var c in keyCols)
                cross.Columns.Add(c.ColumnName, c.DataType);
            var rowsByKey = new Dictionary<string, DataRow>();
            foreach (DataRow dr in dt.Rows)
            {
                string x = dr[XCol].ToString();
                if (!cross.Columns.Contains(x))
                    cross.Columns.Add(x, typeof(object));
                string key = string.Join("\u0001", keyCols.Select(c => dr[c].ToString()));
                DataRow target;
                if (!rowsByKey.TryGetValue(key, out target))
                {
                    target = cross.NewRow();
                    foreach (var c in keyCols)
                        target[c.ColumnName] = dr[c];
                    cross.Rows.Add(target);
                    rowsByKey[key] = target;
                }
                target[x] = dr[valueCol];
            }
            return cross;
        }

        public string GetFilePath()
        {
            return System.Web.VirtualPathUtility.ToAbsolute("~/ReportFile/");
        }
        #endregion

        #region 菜单与数据源
        public DataTable GetAllDataBase()
        {
            return Query("SELECT DbId, DBName, DbDesc FROM Sys_ReportDataBase ORDER BY DBName");
        }

        public DataTable GetMenuID(string MenuTag)
        {
            return Query("SELECT MenuID, MenuTag, MenuName FROM Sys_ReportMenu WHERE MenuTag = @MenuTag", new SqlParameter("@MenuTag", MenuTag ?? ""));
        }

        public DataTable GetMenuSQL(string MenuID)
        {
            return Query(@"SELECT s.SourceID, s.Mergercols, s.footercols, s.FormatSql AS sqlTxt, m.MenuID, ISNULL(s.ReportName, m.MenuName) AS ReportName,
                                  s.XCol, s.TempName, s.footerrow, CASE WHEN s.SourceID IS NULL THEN '0' ELSE '1' END AS IsExistsDataSource,
                                  d.DBName, s.DbId, s.DbParameters, s.SysDataSourceFlag
                           FROM Sys_ReportMenu m
                           LEFT JOIN Sys_ReportSource s ON s.MenuID = m.MenuID
                           LEFT JOIN Sys_ReportDataBase d ON d.DbId = s.DbId
                           WHERE m.MenuID = @MenuID", new SqlParameter("@MenuID", MenuID ?? ""));
        }

        /// <summary>
        /// 验证数据源 SQL: 在所选数据库上执行不取数据, 出错即抛出
        /// </summary>
        public void SetDataSourceText(string SysDataSourceFlag, string FormatSql, string DbId, string DbParameters, string TempName, string XCol)
        {
            if (string.IsNullOrWhiteSpace(FormatSql))
                throw new Exception("数据源SQL不能为空");
            DataTable db = Query("SELECT DBName FROM Sys_ReportDataBase WHERE DbId = @DbId", new SqlParameter("@DbId", DbId ?? ""));
            string dbName = db.Rows.Count > 0 ? db.Rows[0][0].ToString() : "";
            if (string.IsNullOrEmpty(TempName))
                DbHelper.ExecuteTable(Connection(dbName), CommandType.Text, "SELECT * FROM (" + FormatSql + ") t WHERE 1 = 0");
        }

        public void SetDataSource(string SysDataSourceFlag, string FormatSql, string DbId, string MenuID, string DbParameters, string SourceID, string TempName, string XCol)
        {
            SetDataSourceText(SysDataSourceFlag, FormatSql, DbId, DbParameters, TempName, XCol);
            bool isNew = string.IsNullOrEmpty(SourceID);
            string sql = isNew
                ? @"INSERT INTO Sys_ReportSource (SourceID, MenuID, SysDataSourceFlag, FormatSql, DbId, DbParameters, TempName, XCol, footerrow)
                    VALUES (@SourceID, @MenuID, @Flag, @FormatSql, @DbId, @DbParameters, @TempName, @XCol, 0)"
                : @"UPDATE Sys_ReportSource SET SysDataSourceFlag = @Flag, FormatSql = @FormatSql, DbId = @DbId, DbParameters = @DbParameters,
                    TempName = @TempName, XCol = @XCol WHERE SourceID = @SourceID";
            Execute(sql, new SqlParameter("@SourceID", isNew ? Guid.NewGuid().ToString() : SourceID), new SqlParameter("@MenuID", MenuID ?? ""),
                new SqlParameter("@Flag", SysDataSourceFlag ?? ""), new SqlParameter("@FormatSql", FormatSql), new SqlParameter("@DbId", DbId ?? ""),
                new SqlParameter("@DbParameters", DbParameters ?? ""), new SqlParameter("@TempName", TempName ?? ""), new SqlParameter("@XCol", XCol ?? ""));
            ReSetCols(MenuID);
        }

        public void ClearAll(string MenuID)
        {
            var id = new SqlParameter("@MenuID", MenuID ?? "");
            Execute(@"DELETE FROM Sys_ReportGridFormat WHERE ColId IN (SELECT c.ColId FROM Sys_ReportCols c JOIN Sys_ReportSource s ON c.SourceID = s.SourceID WHERE s.MenuID = @MenuID);
                      DELETE FROM Sys_ReportCols WHERE SourceID IN (SELECT SourceID FROM Sys_ReportSource WHERE MenuID = @MenuID);
                      DELETE FROM Sys_ReportCondition WHERE SourceID IN (SELECT SourceID FROM Sys_ReportSource WHERE MenuID = @MenuID);
                      DELETE FROM Sys_ReportColsVisible WHERE MenuID = @MenuID;
                      DELETE FROM Sys_ReportSource WHERE MenuID = @MenuID", id);
        }
        #endregion

        #region 列与格式
        public DataTable GetCols(string SourceID)
        {
            return Query("SELECT ColId, SourceID, ColName, ColCaption, ColWidth, IsHidden, Sort FROM Sys_ReportCols WHERE SourceID = @SourceID ORDER BY Sort",
                new SqlParameter("@SourceID", SourceID ?? ""));
        }

        /// <summary>
        /// 表格列定义(JSON): name, label, width, hidden
        /// </summary>
        public string GetMenuColsNew(string SourceID)
        {
            var hidden = UnVisiblecols(SourceID).Split(',');
            return GetCols(SourceID).Rows.Cast<DataRow>().Select(c => new
            {
                name = c["ColName"].ToString(),
                label = string.IsNullOrEmpty(c["ColCaption"].ToString()) ? c["ColName"].ToString() : c["ColCaption"].ToString(),
                width = c["ColWidth"] == DBNull.Value ? 100 : Convert.ToInt32(c["ColWidth"]),
                hidden = hidden.Contains(c["ColName"].ToString())
            }).ToList().ToJson();
        }

        /// <summary>
        /// 当前用户看不到的列: 设为隐藏的列, 以及限定了角色而不含当前用户角色的列(逗号分隔)
        /// </summary>
        public string UnVisiblecols(string SourceID)
        {
            var op = OperatorProvider.Provider.GetCurrent();
            DataTable dt = Query(@"SELECT c.ColName FROM Sys_ReportCols c JOIN Sys_ReportSource s ON c.SourceID = s.SourceID
                                   WHERE c.SourceID = @SourceID AND (c.IsHidden = 1
                                      OR (EXISTS (SELECT 1 FROM Sys_ReportColsVisible v WHERE v.MenuID = s.MenuID AND v.ColName = c.ColName AND v.IsCommon = 0)
                                          AND NOT EXISTS (SELECT 1 FROM Sys_ReportColsVisible v JOIN sys_SRM_User u ON u.F_RoleId = v.RoleID
                                                          WHERE v.MenuID = s.MenuID AND v.ColName = c.ColName AND u.F_Id = @UserId)))
                                   ORDER BY c.Sort",
                new SqlParameter("@SourceID", SourceID ?? ""), new SqlParameter("@UserId", op == null ? "" : op.UserId));
            return string.Join(",", dt.Rows.Cast<DataRow>().Select(r => r[0].ToString()));
        }

        /// <summary>
        /// 按数据源 SQL 的结果重新生成列(已有列的设置保留)
        /// </summary>
        public void ReSetCols(string MenuID)
        {
            DataTable menu = GetMenuSQL(MenuID);
            if (menu.Rows.Count == 0 || menu.Rows[0]["IsExistsDataSource"].ToString() != "1")
                throw new Exception("无菜单数据");
            DataRow m = menu.Rows[0];
            string sql = m["TempName"].ToString() == "" ? "SELECT * FROM (" + m["sqlTxt"] + ") t WHERE 1 = 0" : "SELECT * FROM " + m["TempName"] + " WHERE 1 = 0";
            DataTable schema = DbHelper.ExecuteTable(Connection(m["DBName"].ToString()), CommandType.Text, sql);
            string sourceID = m["SourceID"].ToString();
            var existing = GetCols(sourceID).Rows.Cast<DataRow>().Select(r => r["ColName"].ToString()).ToList();
            var names = schema.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList();
            foreach (string col in existing.Where(c => !names.Contains(c)))
                Execute("DELETE FROM Sys_ReportCols WHERE SourceID = @SourceID AND ColName = @ColName", new SqlParameter("@SourceID", sourceID), new SqlParameter("@ColName", col));
            for (int i = 0; i < names.Count; i++)
            {
                if (existing.Contains(names[i]))
                    continue;
                Execute(@"INSERT INTO Sys_ReportCols (ColId, SourceID, ColName, ColCaption, ColWidth, IsHidden, Sort)
                          VALUES (@ColId, @SourceID, @ColName, @ColName, 100, 0, @Sort)",
                    new SqlParameter("@ColId", Guid.NewGuid().ToString()), new SqlParameter("@SourceID", sourceID),
                    new SqlParameter("@ColName", names[i]), new SqlParameter("@Sort", i + 1));
            }
        }

        /// <summary>
        /// List_Cols: [{ColId, ColCaption, ColWidth, IsHidden, Sort}]
        /// </summary>
        public void SetCols(string SourceID, string List_Cols)
        {
            foreach (JObject c in JArray.Parse(List_Cols))
                Execute(@"UPDATE Sys_ReportCols SET ColCaption = @ColCaption, ColWidth = @ColWidth, IsHidden = @IsHidden, Sort = @Sort
                          WHERE ColId = @ColId AND SourceID = @SourceID",
                    new SqlParameter("@ColCaption", (string)c["ColCaption"] ?? ""), new SqlParameter("@ColWidth", (int?)c["ColWidth"] ?? 100),
                    new SqlParameter("@IsHidden", ((string)c["IsHidden"]).ToBool()), new SqlParameter("@Sort", (int?)c["Sort"] ?? 0),
                    new SqlParameter("@ColId", (string)c["ColId"] ?? ""), new SqlParameter("@SourceID", SourceID ?? ""));
        }

        public DataTable Getformatcols(string SourceID)
        {
            return Query(@"SELECT c.ColName, f.FormatType, f.FormatValue FROM Sys_ReportGridFormat f JOIN Sys_ReportCols c ON f.ColId = c.ColId
                           WHERE c.SourceID = @SourceID ORDER BY c.Sort", new SqlParameter("@SourceID", SourceID ?? ""));
        }

        public DataTable GetGridFormat(string ColId)
        {
            return Query("SELECT ID, ColId, FormatType, FormatValue FROM Sys_ReportGridFormat WHERE ColId = @ColId", new SqlParameter("@ColId", ColId ?? ""));
        }

        /// <summary>
        /// List_GridFormat: [{FormatType, FormatValue}], 替换该列的全部格式
        /// </summary>
        public void SetGridFormat(string ColId, string List_GridFormat)
        {
            JArray list = JArray.Parse(List_GridFormat);
            Execute("DELETE FROM Sys_ReportGridFormat WHERE ColId = @ColId", new SqlParameter("@ColId", ColId ?? ""));
            foreach (JObject f in list)
                Execute("INSERT INTO Sys_ReportGridFormat (ID, ColId, FormatType, FormatValue) VALUES (@ID, @ColId, @FormatType, @FormatValue)",
                    new SqlParameter("@ID", Guid.NewGuid().ToString()), new SqlParameter("@ColId", ColId),
                    new SqlParameter("@FormatType", (string)f["FormatType"] ?? ""), new SqlParameter("@FormatValue", (string)f["FormatValue"] ?? ""));
        }
        #endregion

        #region 查询条件
        /// <summary>
        /// 可作为查询条件的列
        /// </summary>
        public DataTable GetFilter(string SourceID)
        {
            return Query("SELECT ColName, ColCaption FROM Sys_ReportCols WHERE SourceID = @SourceID ORDER BY Sort", new SqlParameter("@SourceID", SourceID ?? ""));
        }

        public DataTable GetCondition(string SourceID)
        {
            return Query("SELECT ID, SourceID, ColName, Caption, Operator, DefaultValue, Sort FROM Sys_ReportCondition WHERE SourceID = @SourceID ORDER BY Sort",
                new SqlParameter("@SourceID", SourceID ?? ""));
        }

        /// <summary>
        /// List_Condition: [{ColName, Caption, Operator}], 替换该数据源的全部条件
        /// </summary>
        public void SetCondition(string SourceID, string List_Condition)
        {
            JArray list = JArray.Parse(List_Condition);
            var cols = GetFilter(SourceID).Rows.Cast<DataRow>().Select(r => r["ColName"].ToString()).ToList();
            foreach (JObject c in list)
                if (!cols.Contains((string)c["ColName"]))
                    throw new Exception("列 " + c["ColName"] + " 不在数据源中");
            Execute("DELETE FROM Sys_ReportCondition WHERE SourceID = @SourceID", new SqlParameter("@SourceID", SourceID));
            int sort = 0;
            foreach (JObject c in list)
                Execute(@"INSERT INTO Sys_ReportCondition (ID, SourceID, ColName, Caption, Operator, DefaultValue, Sort)
                          VALUES (@ID, @SourceID, @ColName, @Caption, @Operator, '', @Sort)",
                    new SqlParameter("@ID", Guid.NewGuid().ToString()), new SqlParameter("@SourceID", SourceID),
                    new SqlParameter("@ColName", (string)c["ColName"]), new SqlParameter("@Caption", (string)c["Caption"] ?? (string)c["ColName"]),
                    new SqlParameter("@Operator", (string)c["Operator"] ?? "="), new SqlParameter("@Sort", ++sort));
        }

        /// <summary>
        /// List_Record: [{ID, DefaultValue}], 条件的默认值
        /// </summary>
        public void SetDefaultRecord(string SourceID, string List_Record)
        {
            foreach (JObject r in JArray.Parse(List_Record))
                Execute("UPDATE Sys_ReportCondition SET DefaultValue = @DefaultValue WHERE ID = @ID AND SourceID = @SourceID",
                    new SqlParameter("@DefaultValue", (string)r["DefaultValue"] ?? ""), new SqlParameter("@ID", (string)r["ID"] ?? ""),
                    new SqlParameter("@SourceID", SourceID ?? ""));
        }

        /// <summary>
        /// 某列的不重复取值, 按输入的关键字筛选
        /// </summary>
        public DataTable GetColsSelectData(string SourceID, string ColsName, string InputKey)
        {
            DataTable source = Query(@"SELECT s.FormatSql, d.DBName FROM Sys_ReportSource s LEFT JOIN Sys_ReportDataBase d ON d.DbId = s.DbId
                                       WHERE s.SourceID = @SourceID", new SqlParameter("@SourceID", SourceID ?? ""));
            // 列名只能取数据源中已有的列
            if (source.Rows.Count == 0 || !GetFilter(SourceID).Rows.Cast<DataRow>().Any(r => r["ColName"].ToString() == ColsName))
                return null;
            string sql = "SELECT DISTINCT " + ColsName + " FROM (" + source.Rows[0]["FormatSql"] + ") t WHERE " + ColsName + " LIKE @InputKey";
            return DbHelper.ExecuteTable(Connection(source.Rows[0]["DBName"].ToString()), CommandType.Text, sql, true,
                new SqlParameter("@InputKey", "%" + InputKey + "%"));
        }

        public string GetColsSelectCols(DataTable dt)
        {
            return string.Join(",", dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        }
        #endregion

        #region 列权限
        public DataTable GetRoles()
        {
            return Query("SELECT F_Id, F_FullName FROM Sys_SRM_Role ORDER BY F_FullName");
        }

        public DataTable GetColsFiledName(string MenuID)
        {
            return Query(@"SELECT c.ColName, c.ColCaption FROM Sys_ReportCols c JOIN Sys_ReportSource s ON c.SourceID = s.SourceID
                           WHERE s.MenuID = @MenuID ORDER BY c.Sort", new SqlParameter("@MenuID", MenuID ?? ""));
        }

        public DataTable GetColsVisible(string MenuID, string Roles, string Cols, ref Pagination pagination)
        {
            string sql = @"SELECT v.ID, v.MenuID, v.ColName, v.RoleID, r.F_FullName AS RoleName, v.IsCommon
                           FROM Sys_ReportColsVisible v LEFT JOIN Sys_SRM_Role r ON r.F_Id = v.RoleID
                           WHERE v.MenuID = @MenuID AND (@Roles = '' OR v.RoleID = @Roles) AND (@Cols = '' OR v.ColName = @Cols)";
            var ps = new List<SqlParameter> { new SqlParameter("@MenuID", MenuID ?? ""), new SqlParameter("@Roles", Roles ?? ""), new SqlParameter("@Cols", Cols ?? "") };
            return Paging.GetPage(sql, "ColName", ps, ref pagination);
        }

        /// <summary>
        /// 限定了角色(不是所有人可见)的列
        /// </summary>
        public DataTable GetHiddenCols(string MenuID, string Cols)
        {
            return Query(@"SELECT DISTINCT ColName FROM Sys_ReportColsVisible WHERE MenuID = @MenuID AND IsCommon = 0 AND ColName LIKE @Cols",
                new SqlParameter("@MenuID", MenuID ?? ""), new SqlParameter("@Cols", "%" + Cols + "%"));
        }

        private static IEnumerable<string> List(string text)
        {
            return (text ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim());
        }

        /// <summary>
        /// IsCommon 为 1: 列对所有人可见(去掉角色限定); 为 0: 列对所有人隐藏
        /// </summary>
        public void SetColsVisibleALL(string Cols, string IsCommon, string MenuID)
        {
            foreach (string col in List(Cols))
            {
                Execute("DELETE FROM Sys_ReportColsVisible WHERE MenuID = @MenuID AND ColName = @ColName", new SqlParameter("@MenuID", MenuID), new SqlParameter("@ColName", col));
                Execute("INSERT INTO Sys_ReportColsVisible (ID, MenuID, ColName, RoleID, IsCommon) VALUES (@ID, @MenuID, @ColName, NULL, @IsCommon)",
                    new SqlParameter("@ID", Guid.NewGuid().ToString()), new SqlParameter("@MenuID", MenuID), new SqlParameter("@ColName", col),
                    new SqlParameter("@IsCommon", IsCommon.ToBool()));
            }
        }

        /// <summary>
        /// 所选角色可见所选列(列随即对其他角色隐藏)
        /// </summary>
        public void SetColsVisibleAdd(string Cols, string Roles, string MenuID)
        {
            foreach (string col in List(Cols))
            {
                Execute("DELETE FROM Sys_ReportColsVisible WHERE MenuID = @MenuID AND ColName = @ColName AND IsCommon = 1", new SqlParameter("@MenuID", MenuID), new SqlParameter("@ColName", col));
                foreach (string role in List(Roles))
                    Execute(@"INSERT INTO Sys_ReportColsVisible (ID, MenuID, ColName, RoleID, IsCommon) VALUES (@ID, @MenuID, @ColName, @RoleID, 0)",
                        new SqlParameter("@ID", Guid.NewGuid().ToString()), new SqlParameter("@MenuID", MenuID), new SqlParameter("@ColName", col), new SqlParameter("@RoleID", role));
            }
        }

        public void SetColsVisibleDel(string MenuID, string IDList)
        {
            foreach (string id in List(IDList))
                Execute("DELETE FROM Sys_ReportColsVisible WHERE MenuID = @MenuID AND ID = @ID", new SqlParameter("@MenuID", MenuID ?? ""), new SqlParameter("@ID", id));
        }
        #endregion
    }
}
