using AlviZo.Code;
using AlviZo.Data.Extensions;
using Newtonsoft.Json.Linq;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;

namespace AlviZo.Application.SRM
{
    /// <summary>
    /// 供应商绩效: 考核模板与条款(ICSPERFTEMPLATEM/ICSPERFTEMPLATEMITEM), 正常目标(ICSPERFNORMALTARGET),
    /// 考核结果(ICSPERFCHECKRESULT: 暂存/提交 -> 发布(厂商自评) -> 关闭).
    /// </summary>
    public class PerFormanceApp
    {
        private static string WP { get { return OperatorProvider.Provider.GetCurrent().Location.TrimEnd(','); } }
        private static string User { get { return OperatorProvider.Provider.GetCurrent().UserName; } }
        private static JObject Q(string json) { return string.IsNullOrEmpty(json) ? new JObject() : JObject.Parse(json); }
        private static SqlParameter P(string name, object value) { return new SqlParameter(name, value ?? DBNull.Value); }

        private static string Like(JObject q, string name, string column, List<SqlParameter> ps)
        {
            string v = (string)q[name];
            if (string.IsNullOrEmpty(v)) return "";
            ps.Add(P("@" + name, "%" + v + "%"));
            return " AND " + column + " LIKE @" + name;
        }

        // " AND column IN (@p0, @p1...)" for the values of a JSON array
        private static string In(string column, JToken values, List<SqlParameter> ps)
        {
            var names = new List<string>();
            foreach (JToken v in (JArray)values ?? new JArray())
            {
                names.Add("@in" + ps.Count);
                ps.Add(P("@in" + ps.Count, (string)v));
            }
            return names.Count == 0 ? " AND 1=0" : " AND " + column + " IN (" + string.Join(",", names) + ")";
        }

        private static List<SqlParameter> Ps() { return new List<SqlParameter> { P("@WorkPoint", WP) }; }

        private static object Scalar(string sql, List<SqlParameter> ps)
        {
            return SqlHelper.GetDataTableBySql(sql, ps.ToArray()).Rows[0][0];
        }

        #region 考核模板与条款
        public DataTable GetGridJson(string queryJson, ref Pagination pagination)
        {
            var ps = Ps();
            JObject q = Q(queryJson);
            string sql = "SELECT ID, TEMPLATECODE, TEMPLATENAME, REMARK, MUSER, MTIME FROM ICSPERFTEMPLATEM WHERE WorkPoint = @WorkPoint"
                + Like(q, "TEMPLATECODE", "TEMPLATECODE", ps) + Like(q, "TEMPLATENAME", "TEMPLATENAME", ps);
            return Paging.GetPage(sql, "TEMPLATECODE", ps, ref pagination);
        }

        /// <summary>keyValue: {ID, TEMPLATECODE, TEMPLATENAME, REMARK}; ID 为空时新增</summary>
        public void SavePerFormance(string keyValue)
        {
            JObject o = JObject.Parse(keyValue);
            string id = (string)o["ID"], code = (string)o["TEMPLATECODE"];
            var ps = Ps();
            ps.AddRange(new[] { P("@ID", string.IsNullOrEmpty(id) ? Guid.NewGuid().ToString() : id), P("@Code", code),
                P("@Name", (string)o["TEMPLATENAME"]), P("@Remark", (string)o["REMARK"]), P("@MUSER", User) });
            if (!string.IsNullOrEmpty(id))
            {
                SqlHelper.ExecuteNonQuery("UPDATE ICSPERFTEMPLATEM SET TEMPLATENAME=@Name, REMARK=@Remark, MUSER=@MUSER, MTIME=GETDATE() WHERE ID=@ID AND WorkPoint=@WorkPoint", ps.ToArray());
                return;
            }
            if (string.IsNullOrWhiteSpace(code)) throw new Exception("模板编码不能为空！");
            if ((int)Scalar("SELECT COUNT(*) FROM ICSPERFTEMPLATEM WHERE TEMPLATECODE=@Code AND WorkPoint=@WorkPoint", ps) > 0)
                throw new Exception("模板编码已存在！");
            SqlHelper.ExecuteNonQuery(@"INSERT INTO ICSPERFTEMPLATEM (ID, TEMPLATECODE, TEMPLATENAME, REMARK, MUSER, MTIME, WorkPoint)
                VALUES (@ID, @Code, @Name, @Remark, @MUSER, GETDATE(), @WorkPoint)", ps.ToArray());
        }

        /// <summary>keyValue: 模板 ID 的 JSON 数组; 其条款保留, 不再属于该模板</summary>
        public string DeletePerFormanceType(string keyValue)
        {
            try
            {
                var ps = Ps();
                string ids = In("ID", JArray.Parse(keyValue), ps);
                SqlHelper.ExecuteNonQuery("UPDATE ICSPERFTEMPLATEMITEM SET TEMPLATECODE=NULL WHERE WorkPoint=@WorkPoint AND TEMPLATECODE IN (SELECT TEMPLATECODE FROM ICSPERFTEMPLATEM WHERE WorkPoint=@WorkPoint" + ids + ")", ps.ToArray());
                SqlHelper.ExecuteNonQuery("DELETE FROM ICSPERFTEMPLATEM WHERE WorkPoint=@WorkPoint" + ids, ps.ToArray());
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>keyValue: {TEMPLATECODE, MITEMCODE, MITEMNAME, MITEMDESCRIPTION, MITEMSCORE}; ID 为空时新增</summary>
        public void SubmitPERFTEMPLATEMItem(string keyValue, string ID)
        {
            JObject o = JObject.Parse(keyValue);
            string code = (string)o["MITEMCODE"];
            if (string.IsNullOrWhiteSpace(code)) throw new Exception("条款编码不能为空！");
            string score = (string)o["MITEMSCORE"];
            var ps = Ps();
            ps.AddRange(new[] { P("@ID", string.IsNullOrEmpty(ID) ? Guid.NewGuid().ToString() : ID), P("@Code", code),
                P("@Template", string.IsNullOrEmpty((string)o["TEMPLATECODE"]) ? null : (string)o["TEMPLATECODE"]),
                P("@Name", (string)o["MITEMNAME"]), P("@Desc", (string)o["MITEMDESCRIPTION"]),
                P("@Score", string.IsNullOrEmpty(score) ? 0 : Convert.ToDecimal(score)), P("@MUSER", User) });
            if ((int)Scalar("SELECT COUNT(*) FROM ICSPERFTEMPLATEMITEM WHERE MITEMCODE=@Code AND WorkPoint=@WorkPoint AND ID<>@ID", ps) > 0)
                throw new Exception("条款编码已存在！");
            string sql = string.IsNullOrEmpty(ID)
                ? @"INSERT INTO ICSPERFTEMPLATEMITEM (ID, TEMPLATECODE, MITEMCODE, MITEMNAME, MITEMDESCRIPTION, MITEMSCORE, MUSER, MTIME, WorkPoint)
                    VALUES (@ID, @Template, @Code, @Name, @Desc, @Score, @MUSER, GETDATE(), @WorkPoint)"
                : @"UPDATE ICSPERFTEMPLATEMITEM SET TEMPLATECODE=@Template, MITEMCODE=@Code, MITEMNAME=@Name, MITEMDESCRIPTION=@Desc,
                    MITEMSCORE=@Score, MUSER=@MUSER, MTIME=GETDATE() WHERE ID=@ID AND WorkPoint=@WorkPoint";
            SqlHelper.ExecuteNonQuery(sql, ps.ToArray());
        }

        /// <summary>keyValue: 条款 ID 的 JSON 数组; keyValue2: 归入的模板编码(空为不属于任何模板)</summary>
        public void SubmitICSPERFTEMPLATEMITEM(string keyValue, string keyValue2)
        {
            var ps = Ps();
            ps.Add(P("@Template", string.IsNullOrEmpty(keyValue2) ? null : keyValue2));
            SqlHelper.ExecuteNonQuery("UPDATE ICSPERFTEMPLATEMITEM SET TEMPLATECODE=@Template WHERE WorkPoint=@WorkPoint" + In("ID", JArray.Parse(keyValue), ps), ps.ToArray());
        }

        private const string ItemColumns = "SELECT ID, TEMPLATECODE, MITEMCODE, MITEMNAME, MITEMDESCRIPTION, MITEMSCORE FROM ICSPERFTEMPLATEMITEM WHERE WorkPoint = @WorkPoint";

        /// <summary>queryJson: {TEMPLATECODE(精确), MITEMCODE, MITEMNAME}</summary>
        public DataTable GetICSPERFTEMPLATEMITEM(string queryJson)
        {
            var ps = Ps();
            JObject q = Q(queryJson);
            string sql = ItemColumns + Like(q, "MITEMCODE", "MITEMCODE", ps) + Like(q, "MITEMNAME", "MITEMNAME", ps);
            if (!string.IsNullOrEmpty((string)q["TEMPLATECODE"]))
            {
                sql += " AND TEMPLATECODE = @TEMPLATECODE";
                ps.Add(P("@TEMPLATECODE", (string)q["TEMPLATECODE"]));
            }
            return SqlHelper.GetDataTableBySql(sql + " ORDER BY MITEMCODE", ps.ToArray());
        }

        /// <summary>模板(BidCode 为模板编码)的条款</summary>
        public DataTable GetPerFormanceMark(string BidCode, ref Pagination pagination)
        {
            var ps = Ps();
            ps.Add(P("@Template", BidCode ?? ""));
            return Paging.GetPage(ItemColumns + " AND TEMPLATECODE = @Template", "MITEMCODE", ps, ref pagination);
        }

        /// <summary>排版信息: 模板的条款, 作为打分的列</summary>
        public DataTable GetPerFormanceMarkBYColumn(string BidCode)
        {
            return GetICSPERFTEMPLATEMITEM(new JObject { { "TEMPLATECODE", BidCode ?? "" } }.ToString());
        }

        /// <summary>当前工作点全部条款的分值合计</summary>
        public DataRow GetEMSCORE()
        {
            return "SELECT ISNULL(SUM(MITEMSCORE),0) AS MITEMSCORE FROM ICSPERFTEMPLATEMITEM WHERE WorkPoint=@WorkPoint".GetDataRowBySql(P("@WorkPoint", WP));
        }

        public decimal GetScore(string WorkPoint)
        {
            return Convert.ToDecimal("SELECT ISNULL(SUM(MITEMSCORE),0) AS MITEMSCORE FROM ICSPERFTEMPLATEMITEM WHERE WorkPoint=@WorkPoint"
                .GetDataRowBySql(P("@WorkPoint", string.IsNullOrEmpty(WorkPoint) ? WP : WorkPoint))[0]);
        }

        public DataRow GetList(string MITEMCODE, string WorkPoint)
        {
            DataRow row = "SELECT WorkPoint, MITEMCODE, MITEMNAME, MITEMDESCRIPTION, MITEMSCORE FROM ICSPERFTEMPLATEMITEM WHERE MITEMCODE=@Code AND WorkPoint=@WorkPoint"
                .GetDataRowBySql(P("@Code", MITEMCODE ?? ""), P("@WorkPoint", string.IsNullOrEmpty(WorkPoint) ? WP : WorkPoint));
            if (row == null) throw new Exception("条款不存在！");
            return row;
        }

        /// <summary>Excel 导入条款: 第一行为标题, 列为 模板编码, 条款编码, 条款名称, 条款描述, 分值</summary>
        public string SetData_PR(string filePath)
        {
            IWorkbook book;
            using (FileStream fs = File.OpenRead(filePath))
                book = WorkbookFactory.Create(fs);
            ISheet sheet = book.GetSheetAt(0);
            int count = 0;
            for (int r = 1; r <= sheet.LastRowNum; r++)
            {
                IRow row = sheet.GetRow(r);
                if (row == null) continue;
                string[] v = Enumerable.Range(0, 5).Select(c => row.GetCell(c) == null ? "" : row.GetCell(c).ToString().Trim()).ToArray();
                if (v.All(string.IsNullOrEmpty)) continue;
                try
                {
                    SubmitPERFTEMPLATEMItem(new JObject { { "TEMPLATECODE", v[0] }, { "MITEMCODE", v[1] }, { "MITEMNAME", v[2] }, { "MITEMDESCRIPTION", v[3] }, { "MITEMSCORE", v[4] } }.ToString(), "");
                }
                catch (Exception ex)
                {
                    throw new Exception("第" + (r + 1) + "行: " + ex.Message);
                }
                count++;
            }
            return "导入成功！共 " + count + " 条";
        }
        #endregion

        #region 正常目标
        private const string TargetColumns = @"SELECT ID, NORMALTARGETCATEGORY, NORMALTARGETValue, TARGETSCORE, CONVERT(varchar(10), EffDate, 23) AS EffDate,
            CONVERT(varchar(10), DisDate, 23) AS DisDate, MUSER FROM ICSPERFNORMALTARGET WHERE WorkPoint = @WorkPoint";

        public DataTable GetPerFormanceTarget(string queryJson, ref Pagination pagination)
        {
            var ps = Ps();
            string sql = TargetColumns + Like(Q(queryJson), "NORMALTARGETCATEGORY", "NORMALTARGETCATEGORY", ps);
            return Paging.GetPage(sql, "EffDate", ps, ref pagination);
        }

        public DataRow GetPerFormanceTargetAdd(string ID)
        {
            DataRow row = (TargetColumns + " AND ID=@ID").GetDataRowBySql(P("@WorkPoint", WP), P("@ID", ID ?? ""));
            if (row == null) throw new Exception("目标不存在！");
            return row;
        }

        /// <summary>keyValue: {NORMALTARGETCATEGORY, NORMALTARGETValue, TARGETSCORE, EffDate, DisDate}; ID 为空时新增</summary>
        public void SubmitPerFormanceTarget(string keyValue, string ID)
        {
            JObject o = JObject.Parse(keyValue);
            if (string.IsNullOrWhiteSpace((string)o["NORMALTARGETCATEGORY"])) throw new Exception("目标类别不能为空！");
            DateTime eff = DateTime.Parse((string)o["EffDate"]), dis = DateTime.Parse((string)o["DisDate"]);
            if (eff > dis) throw new Exception("生效日期不能晚于失效日期！");
            string score = (string)o["TARGETSCORE"];
            var ps = Ps();
            ps.AddRange(new[] { P("@ID", string.IsNullOrEmpty(ID) ? Guid.NewGuid().ToString() : ID), P("@Category", (string)o["NORMALTARGETCATEGORY"]),
                P("@Value", (string)o["NORMALTARGETValue"]), P("@Score", string.IsNullOrEmpty(score) ? 0 : Convert.ToDecimal(score)),
                P("@Eff", eff), P("@Dis", dis), P("@MUSER", User) });
            string sql = string.IsNullOrEmpty(ID)
                ? @"INSERT INTO ICSPERFNORMALTARGET (ID, NORMALTARGETCATEGORY, NORMALTARGETValue, TARGETSCORE, EffDate, DisDate, MUSER, MTIME, WorkPoint)
                    VALUES (@ID, @Category, @Value, @Score, @Eff, @Dis, @MUSER, GETDATE(), @WorkPoint)"
                : @"UPDATE ICSPERFNORMALTARGET SET NORMALTARGETCATEGORY=@Category, NORMALTARGETValue=@Value, TARGETSCORE=@Score,
                    EffDate=@Eff, DisDate=@Dis, MUSER=@MUSER, MTIME=GETDATE() WHERE ID=@ID AND WorkPoint=@WorkPoint";
            SqlHelper.ExecuteNonQuery(sql, ps.ToArray());
        }

        /// <summary>与 EffDate~DisDate 有交集的目标分值合计</summary>
        public DataRow GetEMSCOREByTarget(string EffDate, string DisDate)
        {
            return @"SELECT ISNULL(SUM(TARGETSCORE),0) AS MITEMSCORE FROM ICSPERFNORMALTARGET
                     WHERE WorkPoint=@WorkPoint AND EffDate<=@Dis AND DisDate>=@Eff"
                .GetDataRowBySql(P("@WorkPoint", WP), P("@Eff", DateTime.Parse(EffDate)), P("@Dis", DateTime.Parse(DisDate)));
        }

        public string GetScoreByTarget(string EffDate, string DisDate)
        {
            return GetEMSCOREByTarget(EffDate, DisDate)["MITEMSCORE"].ToString();
        }
        #endregion

        #region 考核发布与结果
        private const string Summary = @"SELECT r.CHECKCODE, r.TEMPLATECODE, r.CHECKPERIOD, r.VenCode, MAX(v.VenName) AS VenName, SUM(r.MITEMSCORE) AS FULLSCORE,
            SUM(r.SCORE) AS SCORE, SUM(r.SELFSCORE) AS SELFSCORE, MAX(r.STATUS) AS STATUS, MAX(r.RESULT) AS RESULT, MAX(r.MTIME) AS MTIME
            FROM ICSPERFCHECKRESULT r LEFT JOIN ICSVendor v ON r.VenCode=v.VenCode AND r.WorkPoint=v.WorkPoint WHERE r.WorkPoint = @WorkPoint";

        private static DataTable Summaries(string queryJson, string where, ref Pagination pagination)
        {
            var ps = Ps();
            JObject q = Q(queryJson);
            string sql = Summary + where + Like(q, "CHECKCODE", "r.CHECKCODE", ps) + Like(q, "VenCode", "r.VenCode", ps) + Like(q, "CHECKPERIOD", "r.CHECKPERIOD", ps)
                + " GROUP BY r.CHECKCODE, r.TEMPLATECODE, r.CHECKPERIOD, r.VenCode";
            return Paging.GetPage(sql, "CHECKCODE DESC", ps, ref pagination);
        }

        /// <summary>queryJson: {CHECKCODE, VenCode, CHECKPERIOD}; 每个考核单一行</summary>
        public DataTable GetPerFormanceMarkGrid(string queryJson, ref Pagination pagination)
        {
            return Summaries(queryJson, "", ref pagination);
        }

        /// <summary>已评定(OK/NG)的考核</summary>
        public DataTable GetPerFormanceMarkSearch(string queryJson, ref Pagination pagination)
        {
            return Summaries(queryJson, " AND r.RESULT IS NOT NULL", ref pagination);
        }

        private static string Period(string year, string Moth, string Day)
        {
            return string.Join("-", new[] { year, Moth, Day }.Where(s => !string.IsNullOrEmpty(s)));
        }

        /// <summary>工作点中本期间尚未考核的厂商; queryJson: {VenCode, VenName}</summary>
        public DataTable GetVendorList(string queryJson, ref Pagination pagination, string WorkPoint, string year, string Moth, string Day)
        {
            JObject q = Q(queryJson);
            var ps = new List<SqlParameter> { P("@WorkPoint", string.IsNullOrEmpty(WorkPoint) ? WP : WorkPoint), P("@Period", Period(year, Moth, Day)) };
            string sql = @"SELECT v.VenCode, v.VenName FROM ICSVendor v WHERE v.WorkPoint=@WorkPoint AND NOT EXISTS
                (SELECT 1 FROM ICSPERFCHECKRESULT r WHERE r.VenCode=v.VenCode AND r.WorkPoint=v.WorkPoint AND r.CHECKPERIOD=@Period)"
                + Like(q, "VenCode", "v.VenCode", ps) + Like(q, "VenName", "v.VenName", ps);
            return Paging.GetPage(sql, "VenCode", ps, ref pagination);
        }

        /// <summary>objArr: {TEMPLATECODE, VenCodes: [..]}; 所选厂商 x 模板条款, 发布前预览</summary>
        public DataTable GetPerFormanceMarkByMain(ref Pagination pagination, string objArr, string WorkPoint)
        {
            JObject o = Q(objArr);
            var ps = new List<SqlParameter> { P("@WorkPoint", string.IsNullOrEmpty(WorkPoint) ? WP : WorkPoint), P("@Template", (string)o["TEMPLATECODE"] ?? "") };
            string sql = @"SELECT v.VenCode, v.VenName, t.MITEMCODE, t.MITEMNAME, t.MITEMDESCRIPTION, t.MITEMSCORE
                FROM ICSVendor v, ICSPERFTEMPLATEMITEM t WHERE v.WorkPoint=@WorkPoint AND t.WorkPoint=@WorkPoint AND t.TEMPLATECODE=@Template"
                + In("v.VenCode", o["VenCodes"], ps);
            return Paging.GetPage(sql, "VenCode", ps, ref pagination);
        }

        // 考核单(CHECKCODE 的 JSON 数组)的明细
        private static string Lines(string objArr, string WorkPoint, List<SqlParameter> ps)
        {
            ps.Add(P("@WorkPoint", string.IsNullOrEmpty(WorkPoint) ? WP : WorkPoint));
            return @"SELECT r.ID, r.CHECKCODE, r.CHECKPERIOD, r.VenCode, v.VenName, r.MITEMCODE, r.MITEMNAME, r.MITEMSCORE, r.SELFSCORE, r.SELFSTATUS,
                r.SCORE, r.STATUS, r.RESULT FROM ICSPERFCHECKRESULT r LEFT JOIN ICSVendor v ON r.VenCode=v.VenCode AND r.WorkPoint=v.WorkPoint
                WHERE r.WorkPoint=@WorkPoint" + In("r.CHECKCODE", JArray.Parse(string.IsNullOrEmpty(objArr) ? "[]" : objArr), ps);
        }

        public DataTable GetPerFormanceMarkByMainUpdate(ref Pagination pagination, string objArr, string WorkPoint)
        {
            var ps = new List<SqlParameter>();
            return Paging.GetPage(Lines(objArr, WorkPoint, ps), "MITEMCODE", ps, ref pagination);
        }

        /// <summary>考核明细, 含厂商自评分</summary>
        public DataTable GetPerFormanceMarkInfo(string objArr, string WorkPoint)
        {
            var ps = new List<SqlParameter>();
            return SqlHelper.GetDataTableBySql(Lines(objArr, WorkPoint, ps) + " ORDER BY r.CHECKCODE, r.MITEMCODE", ps.ToArray());
        }

        /// <summary>queryJson: {TEMPLATECODE, year, Moth, Day, Type: 暂存/提交, VenCodes: [..]}; 每个厂商一个考核单</summary>
        public void SaveFormMarkMaintenance(string queryJson)
        {
            JObject o = JObject.Parse(queryJson);
            var vens = ((JArray)o["VenCodes"] ?? new JArray()).Select(v => (string)v).ToList();
            if (vens.Count == 0) throw new Exception("请选择厂商！");
            var ps = Ps();
            ps.Add(P("@Template", (string)o["TEMPLATECODE"] ?? ""));
            if ((int)Scalar("SELECT COUNT(*) FROM ICSPERFTEMPLATEMITEM WHERE TEMPLATECODE=@Template AND WorkPoint=@WorkPoint", ps) == 0)
                throw new Exception("考核模板没有条款！");
            string stamp = "PF" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
            for (int i = 0; i < vens.Count; i++)
            {
                var p = Ps();
                p.AddRange(new[] { P("@Template", (string)o["TEMPLATECODE"]), P("@Code", stamp + (i + 1).ToString("000")), P("@VenCode", vens[i]),
                    P("@Period", Period((string)o["year"], (string)o["Moth"], (string)o["Day"])),
                    P("@Status", (string)o["Type"] == "提交" ? "提交" : "暂存"), P("@MUSER", User) });
                SqlHelper.ExecuteNonQuery(@"INSERT INTO ICSPERFCHECKRESULT (ID, CHECKCODE, TEMPLATECODE, CHECKPERIOD, VenCode, MITEMCODE, MITEMNAME, MITEMSCORE, STATUS, MUSER, MTIME, WorkPoint)
                    SELECT @Code + '-' + MITEMCODE, @Code, @Template, @Period, @VenCode, MITEMCODE, MITEMNAME, MITEMSCORE, @Status, @MUSER, GETDATE(), WorkPoint
                    FROM ICSPERFTEMPLATEMITEM WHERE TEMPLATECODE=@Template AND WorkPoint=@WorkPoint", p.ToArray());
            }
        }

        /// <summary>json: [{ID, SCORE}]; 录入得分, 考核单评为 OK</summary>
        public void SaveFormOK(string json)
        {
            SaveForm(json, "OK");
        }

        public void SaveFormNG(string json)
        {
            SaveForm(json, "NG");
        }

        private static void SaveForm(string json, string result)
        {
            JArray rows = JArray.Parse(json);
            foreach (JObject r in rows)
            {
                DataRow line = "SELECT MITEMSCORE, STATUS FROM ICSPERFCHECKRESULT WHERE ID=@ID AND WorkPoint=@WorkPoint".GetDataRowBySql(P("@ID", (string)r["ID"]), P("@WorkPoint", WP));
                if (line == null) throw new Exception("考核明细不存在！");
                if ((string)line["STATUS"] == "关闭") throw new Exception("考核已关闭！");
                if ((decimal)r["SCORE"] > Convert.ToDecimal(line["MITEMSCORE"])) throw new Exception("得分不能大于条款分值！");
            }
            foreach (JObject r in rows)
            {
                SqlHelper.ExecuteNonQuery("UPDATE ICSPERFCHECKRESULT SET SCORE=@Score, MUSER=@MUSER, MTIME=GETDATE() WHERE ID=@ID AND WorkPoint=@WorkPoint",
                    P("@Score", (decimal)r["SCORE"]), P("@MUSER", User), P("@ID", (string)r["ID"]), P("@WorkPoint", WP));
                SqlHelper.ExecuteNonQuery("UPDATE ICSPERFCHECKRESULT SET RESULT=@Result WHERE WorkPoint=@WorkPoint AND CHECKCODE IN (SELECT CHECKCODE FROM ICSPERFCHECKRESULT WHERE ID=@ID)",
                    P("@Result", result), P("@ID", (string)r["ID"]), P("@WorkPoint", WP));
            }
        }

        // 考核单(json: CHECKCODE 数组)的状态 from -> to; 返回页面的 {state, message}
        private static string Move(string json, string from, string to, string error, string done)
        {
            var ps = Ps();
            ps.Add(P("@From", from));
            ps.Add(P("@To", to));
            string codes = In("CHECKCODE", JArray.Parse(json), ps);
            if ((int)Scalar("SELECT COUNT(*) FROM ICSPERFCHECKRESULT WHERE WorkPoint=@WorkPoint AND STATUS<>@From" + codes, ps) > 0)
                return new { state = "error", message = error }.ToJson();
            SqlHelper.ExecuteNonQuery("UPDATE ICSPERFCHECKRESULT SET STATUS=@To WHERE WorkPoint=@WorkPoint" + codes, ps.ToArray());
            return new { state = "success", message = done }.ToJson();
        }

        public string PERFPublish(string json)
        {
            return Move(json, "提交", "发布", "只有已提交的考核可以发布！", "发布成功！");
        }

        public string PERFClose(string json)
        {
            return Move(json, "发布", "关闭", "只有已发布的考核可以关闭！", "关闭成功！");
        }

        // 删除未发布的行(column IN json 数组)
        private static string DeleteDraft(string json, string column)
        {
            try
            {
                var ps = Ps();
                string where = " WHERE WorkPoint=@WorkPoint" + In(column, JArray.Parse(json), ps);
                if ((int)Scalar("SELECT COUNT(*) FROM ICSPERFCHECKRESULT" + where + " AND STATUS IN ('发布','关闭')", ps) > 0)
                    return "已发布的考核不能删除！";
                SqlHelper.ExecuteNonQuery("DELETE FROM ICSPERFCHECKRESULT" + where, ps.ToArray());
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>json: CHECKCODE 数组</summary>
        public string PERFdelete(string json)
        {
            return DeleteDraft(json, "CHECKCODE");
        }

        /// <summary>keyValue: 明细 ID 数组</summary>
        public string DeleteICSPERFCHECKRESULT(string keyValue)
        {
            return DeleteDraft(keyValue, "ID");
        }

        /// <summary>keyValue: CHECKCODE 数组; 清除未关闭考核的得分与评定</summary>
        public string DeletePerFormance(string keyValue)
        {
            try
            {
                var ps = Ps();
                SqlHelper.ExecuteNonQuery("UPDATE ICSPERFCHECKRESULT SET SCORE=NULL, RESULT=NULL WHERE WorkPoint=@WorkPoint AND STATUS<>'关闭'" + In("CHECKCODE", JArray.Parse(keyValue), ps), ps.ToArray());
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        #endregion

        #region 厂商自评估
        /// <summary>当前厂商已发布/关闭考核的明细; queryJson: {CHECKPERIOD}</summary>
        public DataTable GetPerFormanceMarkGridByVendor(string queryJson, ref Pagination pagination)
        {
            var ps = Ps();
            ps.Add(P("@VenCode", OperatorProvider.Provider.GetCurrent().VenCode));
            string sql = @"SELECT ID, CHECKCODE, CHECKPERIOD, VenCode, MITEMCODE, MITEMNAME, MITEMSCORE, SELFSCORE, SELFSTATUS, STATUS
                FROM ICSPERFCHECKRESULT WHERE WorkPoint=@WorkPoint AND VenCode=@VenCode AND STATUS IN ('发布','关闭')" + Like(Q(queryJson), "CHECKPERIOD", "CHECKPERIOD", ps);
            return Paging.GetPage(sql, "CHECKCODE DESC, MITEMCODE", ps, ref pagination);
        }

        /// <summary>arrayShellFabricDetail: [{ID, SELFSCORE}]; Type: 暂存/提交</summary>
        public void SaveFormTiJiaoZB(string arrayShellFabricDetail, string Type)
        {
            JArray rows = JArray.Parse(arrayShellFabricDetail);
            string ven = OperatorProvider.Provider.GetCurrent().VenCode;
            foreach (JObject r in rows)
            {
                DataRow line = @"SELECT MITEMSCORE FROM ICSPERFCHECKRESULT WHERE ID=@ID AND WorkPoint=@WorkPoint AND VenCode=@VenCode
                    AND STATUS='发布' AND ISNULL(SELFSTATUS,'')<>'提交'".GetDataRowBySql(P("@ID", (string)r["ID"]), P("@WorkPoint", WP), P("@VenCode", ven));
                if (line == null) throw new Exception("考核明细不存在或已提交！");
                if ((decimal)r["SELFSCORE"] > Convert.ToDecimal(line["MITEMSCORE"])) throw new Exception("自评分不能大于条款分值！");
            }
            foreach (JObject r in rows)
                SqlHelper.ExecuteNonQuery("UPDATE ICSPERFCHECKRESULT SET SELFSCORE=@Score, SELFSTATUS=@Type WHERE ID=@ID AND WorkPoint=@WorkPoint AND VenCode=@VenCode",
                    P("@Score", (decimal)r["SELFSCORE"]), P("@Type", Type == "提交" ? "提交" : "暂存"), P("@ID", (string)r["ID"]), P("@WorkPoint", WP), P("@VenCode", ven));
        }
        #endregion
    }
}
