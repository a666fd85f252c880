using AlviZo.Code;
using Newtonsoft.Json.Linq;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using static AlviZo.Application.SRM.VendorDb;

namespace AlviZo.Application.SRM
{
    /// <summary>
    /// 供应商认证: 认证类型(ICSCERTIFICATETYPE)、认证项目(ICSCERTIFICATEITEM)、认证关系(入驻 ICSCERTIFICATE / 质量 ICSCERTIFICATE2),
    /// 供应商的项目进度(ICSCERTIFICATEITEMDETAIL, KIND 入驻/质量), 临时档案(ICSPREVENDOR 的 U8 字段)及其 OA 推送、撤销和邮件.
    /// </summary>
    public class CertifiCationApp
    {
        static readonly string[] ItemCols = { "CERTIFICATETPYECODE", "CERTIFICATEITEMCODE", "CERTIFICATEITEMNAME", "ISKEYTASK", "NEEDUPLOADFILE", "PLANFINISHDAYS" };
        static readonly string[] U8Cols = { "cVenType", "cVenStartTime", "cVenStartEnd", "cVenCode", "iTaxRateNum", "cVenName", "cVenAbbName", "cVenHeadCode", "cVCCode", "cVenSource",
            "cVenPerson", "cVenPerson2", "cVenAddress", "cVenPhone", "cVenPostCode", "cVenHand", "cVenSSCode", "cVenEmail", "cVenBankCode", "cVenBank", "cVenAccount", "iVenTaxRate",
            "cVenExch_name", "bVenCargo", "bProxyForeign", "bVenService", "bVenOverseas", "ADDITION4" };
        const string Detail = @"SELECT d.ID, d.VENDORCODE, v.VenName, d.CERTIFICATETPYECODE, t.CERTIFICATETYPENAME, d.CERTIFICATEITEMCODE, i.CERTIFICATEITEMNAME, i.ISKEYTASK, i.NEEDUPLOADFILE,
            d.KIND, d.STATUS, d.PLANDATE, d.CERTIFICATIONINSTITUTIONS, d.BEGINDATE, d.ENDDATE, d.CERTIFICATENO, d.CERTIFICATETYPENFileName, d.MUSER, d.MTIME
            FROM ICSCERTIFICATEITEMDETAIL d
            LEFT JOIN ICSVendor v ON v.VenCode = d.VENDORCODE AND v.WorkPoint = d.WorkPoint
            LEFT JOIN ICSCERTIFICATETYPE t ON t.CERTIFICATETPYECODE = d.CERTIFICATETPYECODE AND t.WorkPoint = d.WorkPoint
            LEFT JOIN ICSCERTIFICATEITEM i ON i.CERTIFICATETPYECODE = d.CERTIFICATETPYECODE AND i.CERTIFICATEITEMCODE = d.CERTIFICATEITEMCODE AND i.WorkPoint = d.WorkPoint
            WHERE d.WorkPoint = @WorkPoint";

        static string Wp(string wp) { return string.IsNullOrWhiteSpace(wp) ? WorkPoint : wp.TrimEnd(','); }

        /// <summary>按 queryJson 的键加 LIKE 条件; 空值不加</summary>
        static string Filter(JObject q, List<object> nv, params string[] keyCols)
        {
            string where = "";
            for (int i = 0; i + 1 < keyCols.Length; i += 2)
            {
                string v = Str(q, keyCols[i]);
                if (v == "") continue;
                where += " AND " + keyCols[i + 1] + " LIKE @" + keyCols[i];
                nv.Add("@" + keyCols[i]); nv.Add("%" + v + "%");
            }
            return where;
        }

        #region 认证类型
        public DataTable GetCertificateTypeMaintion(string queryJson, ref Pagination p)
        {
            var nv = new List<object> { "@WorkPoint", WorkPoint };
            string where = Filter(Obj(queryJson), nv, "CERTIFICATETPYECODE", "CERTIFICATETPYECODE", "CERTIFICATETYPENAME", "CERTIFICATETYPENAME");
            return Grid("SELECT ID, CERTIFICATETPYECODE, CERTIFICATETYPENAME, WorkPoint, MUSER, MTIME FROM ICSCERTIFICATETYPE WHERE WorkPoint = @WorkPoint" + where, "CERTIFICATETPYECODE", ref p, nv.ToArray());
        }

        public DataRow GetCertificateTypeAdd(string CERTIFICATETPYECODE, string WorkPoint)
        {
            return Row("SELECT ID, CERTIFICATETPYECODE, CERTIFICATETYPENAME FROM ICSCERTIFICATETYPE WHERE CERTIFICATETPYECODE = @Code AND WorkPoint = @WorkPoint", "@Code", CERTIFICATETPYECODE ?? "", "@WorkPoint", Wp(WorkPoint));
        }

        /// <summary>ID 为空时新增</summary>
        public void SubmitCertificateType(string keyValue, string ID)
        {
            JObject o = Obj(keyValue);
            string code = Str(o, "CERTIFICATETPYECODE");
            if (code == "" || Str(o, "CERTIFICATETYPENAME") == "") throw new Exception("认证类型代码和名称不能为空！");
            string[] cols = { "CERTIFICATETPYECODE", "CERTIFICATETYPENAME" };
            if (!string.IsNullOrEmpty(ID)) { Update("ICSCERTIFICATETYPE", o, cols, "ID", ID); return; }
            if (GetCertificateTypeAdd(code, null) != null) throw new Exception("认证类型代码" + code + "已存在！");
            Insert("ICSCERTIFICATETYPE", o, cols, "@ID", Guid.NewGuid().ToString(), "@WorkPoint", WorkPoint, "@MUSER", User, "@MTIME", DateTime.Now);
        }

        /// <summary>keyValue: ID 数组</summary>
        public string DeleteCertificateType(string keyValue)
        {
            return Try(() => { foreach (string id in Arr(keyValue)) Exec("DELETE FROM ICSCERTIFICATETYPE WHERE ID = @ID", "@ID", id); });
        }

        public object GetCertiFicateTypeName(string WorkPoint)
        {
            return Table("SELECT CERTIFICATETPYECODE, CERTIFICATETYPENAME FROM ICSCERTIFICATETYPE WHERE WorkPoint = @WorkPoint ORDER BY CERTIFICATETPYECODE", "@WorkPoint", Wp(WorkPoint));
        }

        /// <summary>质量认证勾选: 各类型及 queryJson.VENDORCODE 是否已有(CHECKED)</summary>
        public object GetCertiFicateTypeNameRZ(string queryJson, string WorkPoint)
        {
            return Table(@"SELECT t.CERTIFICATETPYECODE, t.CERTIFICATETYPENAME,
                CASE WHEN EXISTS (SELECT 1 FROM ICSCERTIFICATE2 r WHERE r.VENDORCODE = @Ven AND r.CERTIFICATETPYECODE = t.CERTIFICATETPYECODE AND r.WorkPoint = t.WorkPoint) THEN 1 ELSE 0 END AS CHECKED
                FROM ICSCERTIFICATETYPE t WHERE t.WorkPoint = @WorkPoint ORDER BY t.CERTIFICATETPYECODE", "@Ven", Str(Obj(queryJson), "VENDORCODE"), "@WorkPoint", Wp(WorkPoint));
        }
        #endregion

        #region 认证项目
        public DataTable GetICSCertifiiCateItem(string queryJson, ref Pagination p)
        {
            var nv = new List<object> { "@WorkPoint", WorkPoint };
            string where = Filter(Obj(queryJson), nv, "CERTIFICATETPYECODE", "CERTIFICATETPYECODE", "CERTIFICATEITEMCODE", "CERTIFICATEITEMCODE", "CERTIFICATEITEMNAME", "CERTIFICATEITEMNAME");
            return Grid("SELECT ID, CERTIFICATETPYECODE, CERTIFICATEITEMCODE, CERTIFICATEITEMNAME, ISKEYTASK, NEEDUPLOADFILE, PLANFINISHDAYS, WorkPoint FROM ICSCERTIFICATEITEM WHERE WorkPoint = @WorkPoint" + where,
                "CERTIFICATEITEMCODE", ref p, nv.ToArray());
        }

        /// <summary>按项目代码取认证项目(编辑用)</summary>
        public DataRow GetCertifiCateTpye(string CERTIFICATETPYECODE, string WorkPoint)
        {
            return Row("SELECT ID, CERTIFICATETPYECODE, CERTIFICATEITEMCODE, CERTIFICATEITEMNAME, ISKEYTASK, NEEDUPLOADFILE, PLANFINISHDAYS, WorkPoint FROM ICSCERTIFICATEITEM WHERE CERTIFICATEITEMCODE = @Code AND WorkPoint = @WorkPoint",
                "@Code", CERTIFICATETPYECODE ?? "", "@WorkPoint", Wp(WorkPoint));
        }

        public void SubmitFormCFType(string keyValue, string ID)
        {
            JObject o = Obj(keyValue);
            if (Str(o, "CERTIFICATEITEMCODE") == "" || Str(o, "CERTIFICATEITEMNAME") == "") throw new Exception("认证项目代码和名称不能为空！");
            if (GetCertificateTypeAdd(Str(o, "CERTIFICATETPYECODE"), null) == null) throw new Exception("认证类型" + Str(o, "CERTIFICATETPYECODE") + "不存在！");
            if (!string.IsNullOrEmpty(ID)) Update("ICSCERTIFICATEITEM", o, ItemCols, "ID", ID);
            else Insert("ICSCERTIFICATEITEM", o, ItemCols, "@ID", Guid.NewGuid().ToString(), "@WorkPoint", WorkPoint);
        }

        public void DeleteCertiFicateite(string keyValue)
        {
            foreach (string id in Arr(keyValue)) Exec("DELETE FROM ICSCERTIFICATEITEM WHERE ID = @ID", "@ID", id);
        }
        #endregion

        #region 认证关系
        /// <summary>入驻认证关系: keyValue 供应商代码数组, keyValue2 认证类型代码数组; 同时生成各项目的进度行</summary>
        public void SubmitCeriIFicate(string keyValue, string keyValue2, string WorkPoint) { Relate("ICSCERTIFICATE", "入驻", keyValue, keyValue2, Wp(WorkPoint)); }

        /// <summary>质量认证关系, 参数同上</summary>
        public void SubmitCeriIFicateRel(string keyValue, string keyValue2) { Relate("ICSCERTIFICATE2", "质量", keyValue, keyValue2, WorkPoint); }

        static void Relate(string table, string kind, string vendors, string types, string wp)
        {
            JArray vs = Arr(vendors), ts = Arr(types);
            if (vs.Count == 0 || ts.Count == 0) throw new Exception("请选择供应商和认证类型！");
            foreach (string ven in vs)
                foreach (string type in ts)
                {
                    if (Row("SELECT ID FROM " + table + " WHERE VENDORCODE = @Ven AND CERTIFICATETPYECODE = @Type AND WorkPoint = @WorkPoint", "@Ven", ven, "@Type", type, "@WorkPoint", wp) == null)
                        Exec("INSERT INTO " + table + " (ID, VENDORCODE, CERTIFICATETPYECODE, WorkPoint, MUSER, MTIME) VALUES (@ID, @Ven, @Type, @WorkPoint, @User, GETDATE())",
                            "@ID", Guid.NewGuid().ToString(), "@Ven", ven, "@Type", type, "@WorkPoint", wp, "@User", User);
                    Exec(@"INSERT INTO ICSCERTIFICATEITEMDETAIL (ID, VENDORCODE, CERTIFICATETPYECODE, CERTIFICATEITEMCODE, KIND, STATUS, PLANDATE, WorkPoint)
                        SELECT NEWID(), @Ven, i.CERTIFICATETPYECODE, i.CERTIFICATEITEMCODE, @Kind, N'未完成', DATEADD(day, ISNULL(i.PLANFINISHDAYS, 0), GETDATE()), i.WorkPoint
                        FROM ICSCERTIFICATEITEM i WHERE i.CERTIFICATETPYECODE = @Type AND i.WorkPoint = @WorkPoint AND NOT EXISTS (SELECT 1 FROM ICSCERTIFICATEITEMDETAIL d
                        WHERE d.VENDORCODE = @Ven AND d.CERTIFICATETPYECODE = i.CERTIFICATETPYECODE AND d.CERTIFICATEITEMCODE = i.CERTIFICATEITEMCODE AND d.KIND = @Kind AND d.WorkPoint = i.WorkPoint)",
                        "@Ven", ven, "@Type", type, "@Kind", kind, "@WorkPoint", wp);
                }
        }

        static string Unrelate(string table, string kind, JArray vendors, JArray types)
        {
            return Try(() =>
            {
                foreach (string ven in vendors)
                    foreach (string type in types)
                    {
                        Exec("DELETE FROM " + table + " WHERE VENDORCODE = @Ven AND CERTIFICATETPYECODE = @Type AND WorkPoint = @WorkPoint", "@Ven", ven, "@Type", type, "@WorkPoint", WorkPoint);
                        Exec("DELETE FROM ICSCERTIFICATEITEMDETAIL WHERE VENDORCODE = @Ven AND CERTIFICATETPYECODE = @Type AND KIND = @Kind AND WorkPoint = @WorkPoint", "@Ven", ven, "@Type", type, "@Kind", kind, "@WorkPoint", WorkPoint);
                    }
            });
        }

        /// <summary>删除入驻认证关系: keyValue 供应商代码数组</summary>
        public string DeleteCertifiCationMaintionRelAdd(string keyValue, string CERTIFICATETPYECODE) { return Unrelate("ICSCERTIFICATE", "入驻", Arr(keyValue), new JArray(CERTIFICATETPYECODE ?? "")); }

        /// <summary>删除质量认证: keyValue 认证类型代码数组</summary>
        public string DeleteCertiFicateiteRZ(string keyValue, string VENDORCODE) { return Unrelate("ICSCERTIFICATE2", "质量", new JArray(VENDORCODE ?? ""), Arr(keyValue)); }

        public DataRow GetCeriIFicateItem(string ID)
        {
            return Row("SELECT ID, CERTIFICATETPYECODE, VENDORCODE FROM ICSCERTIFICATE WHERE ID = @ID", "@ID", ID ?? "");
        }

        public object GetCertifiCationMaintionRel(string queryJson, string WorkPoint)
        {
            var nv = new List<object> { "@WorkPoint", Wp(WorkPoint) };
            string where = Filter(Obj(queryJson), nv, "VENDORCODE", "r.VENDORCODE", "CERTIFICATETPYECODE", "r.CERTIFICATETPYECODE");
            return Table(@"SELECT r.ID, r.VENDORCODE, v.VenName, r.CERTIFICATETPYECODE, t.CERTIFICATETYPENAME, r.MUSER, r.MTIME FROM ICSCERTIFICATE r
                LEFT JOIN ICSVendor v ON v.VenCode = r.VENDORCODE AND v.WorkPoint = r.WorkPoint
                LEFT JOIN ICSCERTIFICATETYPE t ON t.CERTIFICATETPYECODE = r.CERTIFICATETPYECODE AND t.WorkPoint = r.WorkPoint
                WHERE r.WorkPoint = @WorkPoint" + where + " ORDER BY r.VENDORCODE, r.CERTIFICATETPYECODE", nv.ToArray());
        }

        /// <summary>供应商(queryJson.VENDORCODE)各入驻认证类型下的项目</summary>
        public object GetCertifiCationMaintionRelXM(string queryJson, string WorkPoint)
        {
            return Table(@"SELECT r.VENDORCODE, i.CERTIFICATETPYECODE, i.CERTIFICATEITEMCODE, i.CERTIFICATEITEMNAME, i.ISKEYTASK, i.NEEDUPLOADFILE, i.PLANFINISHDAYS FROM ICSCERTIFICATE r
                INNER JOIN ICSCERTIFICATEITEM i ON i.CERTIFICATETPYECODE = r.CERTIFICATETPYECODE AND i.WorkPoint = r.WorkPoint
                WHERE r.VENDORCODE = @Ven AND r.WorkPoint = @WorkPoint ORDER BY i.CERTIFICATETPYECODE, i.CERTIFICATEITEMCODE", "@Ven", Str(Obj(queryJson), "VENDORCODE"), "@WorkPoint", Wp(WorkPoint));
        }

        /// <summary>正式供应商(由 U8 带入 ICSVendor)</summary>
        public object GetVendor(string queryJson, string WorkPoint)
        {
            var nv = new List<object> { "@WorkPoint", Wp(WorkPoint) };
            string where = Filter(Obj(queryJson), nv, "VenCode", "VenCode", "VenName", "VenName");
            return Table("SELECT VenCode, VenName FROM ICSVendor WHERE WorkPoint = @WorkPoint" + where + " ORDER BY VenCode", nv.ToArray());
        }
        #endregion

        #region 认证进度
        static DataTable Progress(string table, string kind, string queryJson, ref Pagination p)
        {
            var nv = new List<object> { "@WorkPoint", WorkPoint, "@Kind", kind };
            string where = Filter(Obj(queryJson), nv, "VENDORCODE", "r.VENDORCODE", "CERTIFICATETPYECODE", "r.CERTIFICATETPYECODE");
            return Grid(@"SELECT r.ID, r.VENDORCODE, v.VenName, r.CERTIFICATETPYECODE, t.CERTIFICATETYPENAME,
                (SELECT COUNT(*) FROM ICSCERTIFICATEITEMDETAIL d WHERE d.VENDORCODE = r.VENDORCODE AND d.CERTIFICATETPYECODE = r.CERTIFICATETPYECODE AND d.KIND = @Kind AND d.WorkPoint = r.WorkPoint) AS ITEMCOUNT,
                (SELECT COUNT(*) FROM ICSCERTIFICATEITEMDETAIL d WHERE d.VENDORCODE = r.VENDORCODE AND d.CERTIFICATETPYECODE = r.CERTIFICATETPYECODE AND d.KIND = @Kind AND d.WorkPoint = r.WorkPoint AND d.STATUS = N'已完成') AS FINISHCOUNT
                FROM " + table + @" r
                LEFT JOIN ICSVendor v ON v.VenCode = r.VENDORCODE AND v.WorkPoint = r.WorkPoint
                LEFT JOIN ICSCERTIFICATETYPE t ON t.CERTIFICATETPYECODE = r.CERTIFICATETPYECODE AND t.WorkPoint = r.WorkPoint
                WHERE r.WorkPoint = @WorkPoint" + where, "VENDORCODE", ref p, nv.ToArray());
        }

        /// <summary>入驻认证的供应商及完成情况</summary>
        public DataTable GetGridJson(string queryJson, ref Pagination p) { return Progress("ICSCERTIFICATE", "入驻", queryJson, ref p); }
        public DataTable GetGridJsonICSCERTIFICATE2(string queryJson, ref Pagination p) { return Progress("ICSCERTIFICATE2", "质量", queryJson, ref p); }

        /// <summary>项目进度行; kind 为空时不分入驻/质量</summary>
        static string Details(string kind, JObject q, List<object> nv)
        {
            string where = Filter(q, nv, "VENDORCODE", "d.VENDORCODE", "VenName", "v.VenName", "CERTIFICATETPYECODE", "d.CERTIFICATETPYECODE", "CERTIFICATETYPENAME", "t.CERTIFICATETYPENAME",
                "CERTIFICATEITEMCODE", "d.CERTIFICATEITEMCODE", "CERTIFICATEITEMNAME", "i.CERTIFICATEITEMNAME", "STATUS", "d.STATUS");
            if (kind != null) { where += " AND d.KIND = @Kind"; nv.Add("@Kind"); nv.Add(kind); }
            return Detail + where;
        }

        static DataTable DetailGrid(string kind, JObject q, ref Pagination p, string wp)
        {
            var nv = new List<object> { "@WorkPoint", wp };
            return Grid(Details(kind, q, nv), "CERTIFICATEITEMCODE", ref p, nv.ToArray());
        }

        public DataTable GetICSCertifiiCateItemDetail(string queryJson, ref Pagination p) { return DetailGrid("入驻", Obj(queryJson), ref p, WorkPoint); }
        public DataTable GetICSCertifiiCateItemDetailSearch(string queryJson, ref Pagination p) { return DetailGrid("入驻", Obj(queryJson), ref p, WorkPoint); }
        public DataTable GetICSCertifiiCateItemDetailSearchZL(string queryJson, ref Pagination p) { return DetailGrid("质量", Obj(queryJson), ref p, WorkPoint); }

        public DataTable GetICSCertifiiCateItemDetailCK(string CERTIFICATETPYECODE, string VENDORCODE, ref Pagination p, string WorkPoint)
        {
            return DetailGrid(null, new JObject { { "CERTIFICATETPYECODE", CERTIFICATETPYECODE }, { "VENDORCODE", VENDORCODE } }, ref p, Wp(WorkPoint));
        }

        /// <summary>ItemID 为进度行 ID</summary>
        public DataRow GetCertifiCateTpyeDetail(string ItemID)
        {
            return Row(Detail.Replace("WHERE d.WorkPoint = @WorkPoint", "WHERE d.ID = @ID"), "@ID", ItemID ?? "");
        }

        /// <summary>填写进度行 ItemID 的证书信息, 该项目即为已完成; ID(认证关系)不用</summary>
        public void SubmitCertificateItemDetail(string keyValue, string ItemID, string ID)
        {
            JObject o = Obj(keyValue);
            object begin = Val("BEGINDATE", o), end = Val("ENDDATE", o);
            if (begin is DateTime && end is DateTime && (DateTime)end < (DateTime)begin) throw new Exception("结束日期不能早于开始日期！");
            string[] cols = { "CERTIFICATIONINSTITUTIONS", "BEGINDATE", "ENDDATE", "CERTIFICATENO" };
            o["STATUS"] = "已完成"; o["MUSER"] = User;
            if (Update("ICSCERTIFICATEITEMDETAIL", o, cols.Concat(new[] { "STATUS", "MUSER" }).ToArray(), "ID", ItemID ?? "") == 0) throw new Exception("认证项目不存在！");
            Exec("UPDATE ICSCERTIFICATEITEMDETAIL SET MTIME = GETDATE(), AUDITSTATUS = NULL WHERE ID = @ID", "@ID", ItemID);
        }

        /// <summary>进度行 ID 的证书附件(文件名与路径以 ; 分隔); 返回影响行数</summary>
        public int UpLoadFile(string fileNames, string filePaths, string ID)
        {
            return Exec("UPDATE ICSCERTIFICATEITEMDETAIL SET CERTIFICATETYPENFileName = @Names, FILEPATH = @Paths WHERE ID = @ID", "@Names", fileNames, "@Paths", filePaths, "@ID", ID ?? "");
        }

        public DataTable ExportAll(string WorkPoint, string VenCode, string VenName, string CERTIFICATETPYECODE, string CERTIFICATETYPENAME, string CERTIFICATEITEMCODE, string CERTIFICATEITEMNAME, string status)
        {
            var q = new JObject { { "VENDORCODE", VenCode }, { "VenName", VenName }, { "CERTIFICATETPYECODE", CERTIFICATETPYECODE }, { "CERTIFICATETYPENAME", CERTIFICATETYPENAME },
                { "CERTIFICATEITEMCODE", CERTIFICATEITEMCODE }, { "CERTIFICATEITEMNAME", CERTIFICATEITEMNAME }, { "STATUS", status } };
            var nv = new List<object> { "@WorkPoint", Wp(WorkPoint) };
            return Table(Details(null, q, nv) + " ORDER BY d.VENDORCODE, d.CERTIFICATETPYECODE, d.CERTIFICATEITEMCODE", nv.ToArray());
        }
        #endregion

        #region 临时档案
        const string Temp = "SELECT TEMPVENDORCODE, TEMPVENDORNAME, cVenCode, cVenName, cVenAbbName, cVCCode, cVenEmail, RegistrationStatus, ADDITION3, ADDITION4, FILENAME, CREATETIME FROM ICSPREVENDOR WHERE WorkPoint = @WorkPoint";

        public DataTable GetVendorTemp(string queryJson, ref Pagination p)
        {
            var nv = new List<object> { "@WorkPoint", WorkPoint };
            string where = Filter(Obj(queryJson), nv, "TEMPVENDORCODE", "TEMPVENDORCODE", "cVenName", "cVenName", "RegistrationStatus", "RegistrationStatus");
            return Grid(Temp + where, "TEMPVENDORCODE", ref p, nv.ToArray());
        }

        public DataTable GetVendorTempByYL(string queryJson, ref Pagination p) { return GetVendorTemp(queryJson, ref p); }

        static string Next(string col, string prefix)
        {
            prefix += DateTime.Now.ToString("yyyyMMdd");
            DataRow r = Row("SELECT MAX(" + col + ") FROM ICSPREVENDOR WHERE " + col + " LIKE @Prefix", "@Prefix", prefix + "%");
            string max = r == null ? "" : r[0].ToString();
            int n = max.Length == prefix.Length + 4 ? int.Parse(max.Substring(prefix.Length)) : 0;
            return prefix + (n + 1).ToString("0000");
        }

        /// <summary>下一个临时供应商编码 LSyyyyMMdd0001</summary>
        public string GetSTNO(string WorkPoint) { return Next("TEMPVENDORCODE", "LS"); }

        /// <summary>下一个项目代码 XMyyyyMMdd0001</summary>
        public string GetProjectCode(string WorkPoint) { return Next("ADDITION4", "XM"); }

        public object GetCVCCode() { return Erp("SELECT cVCCode, cVCName FROM {0}.dbo.VendorClass ORDER BY cVCCode"); }
        public object GetVCCode() { return GetCVCCode(); }
        public object GetVenSSCode() { return Erp("SELECT cSSCode, cSSName FROM {0}.dbo.SettleStyle ORDER BY cSSCode"); }
        public object GetcVenExch_name() { return Erp("SELECT cexch_code, cexch_name FROM {0}.dbo.foreigncurrency ORDER BY cexch_code"); }
        public object GetVenBankCode() { return Erp("SELECT cBCode, cBName FROM {0}.dbo.Bank ORDER BY cBCode"); }

        /// <summary>临时档案(按 U8 供应商编码或临时编码)</summary>
        public DataRow GetCertifiCateVendor(string cVenCode)
        {
            return Row("SELECT TEMPVENDORCODE, " + string.Join(", ", U8Cols) + " FROM ICSPREVENDOR WHERE TEMPVENDORCODE = @Code OR cVenCode = @Code", "@Code", cVenCode ?? "");
        }

        /// <summary>保存临时档案: keyValue 为 TEMPVENDORCODE 及 U8 供应商字段</summary>
        public void SubmitVendor(string keyValue)
        {
            JObject o = Obj(keyValue);
            string code = Str(o, "TEMPVENDORCODE");
            if (code == "" || Str(o, "cVenName") == "") throw new Exception("临时编码和供应商名称不能为空！");
            if (Update("ICSPREVENDOR", o, U8Cols, "TEMPVENDORCODE", code) == 0)
                Insert("ICSPREVENDOR", o, U8Cols, "@TEMPVENDORCODE", code, "@TEMPVENDORNAME", Str(o, "cVenName"), "@WorkPoint", WorkPoint,
                    "@RegistrationStatus", "临时档案", "@CREATEPERSON", User, "@CREATETIME", DateTime.Now);
        }

        static DataRow Temporary(string code)
        {
            DataRow r = Row("SELECT TEMPVENDORCODE, TEMPVENDORNAME, cVenCode, cVenName, cVenEmail, CONTACTEMAIL, WorkPoint, ADDITION3, ADDITION4 FROM ICSPREVENDOR WHERE TEMPVENDORCODE = @Code", "@Code", code ?? "");
            if (r == null) throw new Exception("临时档案" + code + "不存在！");
            return r;
        }

        /// <summary>推送临时档案到 OA 审批, 返回 OA 流程号(存 ADDITION3)</summary>
        static string PushOA(string code)
        {
            DataRow r = Temporary(code);
            JObject answer = Call("OAUrl", "push", new JObject { { "document", "ICSPREVENDOR" }, { "code", code }, { "name", r["cVenName"].ToString() },
                { "venCode", r["cVenCode"].ToString() }, { "project", r["ADDITION4"].ToString() }, { "workPoint", r["WorkPoint"].ToString() }, { "user", User } });
            if (answer["success"] == null || !(bool)answer["success"]) throw new Exception(Str(answer, "message"));
            string id = Str(answer, "requestid");
            Exec("UPDATE ICSPREVENDOR SET ADDITION3 = @Id, RegistrationStatus = N'OA审批中' WHERE TEMPVENDORCODE = @Code", "@Id", id, "@Code", code);
            return id;
        }

        /// <summary>keyValue: {TEMPVENDORCODE}</summary>
        public string SubmitVendorRegister(string keyValue) { return PushOA(Str(Obj(keyValue), "TEMPVENDORCODE")); }

        public string PreSubmitOARejict(string TEMPVENDORCODE, string WorkPoint, string Vendor) { return Try(() => PushOA(TEMPVENDORCODE)); }

        /// <summary>撤销 OA 流程 ADDITION3, 临时档案回到未提交</summary>
        public string CleanPreSubmitOARejict(string ADDITION3, string WorkPoint, string ADDITION4, string TEMPVENDORCODE)
        {
            return Try(() =>
            {
                JObject answer = Call("OAUrl", "revoke", new JObject { { "document", "ICSPREVENDOR" }, { "requestid", ADDITION3 }, { "project", ADDITION4 }, { "code", TEMPVENDORCODE } });
                if (answer["success"] == null || !(bool)answer["success"]) throw new Exception(Str(answer, "message"));
                Exec("UPDATE ICSPREVENDOR SET ADDITION3 = NULL, RegistrationStatus = N'临时档案' WHERE TEMPVENDORCODE = @Code", "@Code", TEMPVENDORCODE ?? "");
            });
        }

        /// <summary>给临时供应商发入驻通知邮件(Web.config 的 smtp 设置)</summary>
        public string PreSendMail(string TEMPVENDORCODE, string WorkPoint, string Vendor)
        {
            return Try(() =>
            {
                DataRow r = Temporary(TEMPVENDORCODE);
                string to = r["cVenEmail"].ToString() != "" ? r["cVenEmail"].ToString() : r["CONTACTEMAIL"].ToString();
                if (to == "") throw new Exception("供应商" + TEMPVENDORCODE + "没有邮箱！");
                string name = string.IsNullOrEmpty(Vendor) ? r["cVenName"].ToString() : Vendor;
                Mail.Send(to, "供应商入驻通知 " + TEMPVENDORCODE, name + "：您的供应商临时档案 " + TEMPVENDORCODE + " 已建立，请登录 SRM 完善认证资料。");
            });
        }

        /// <summary>临时档案附件名(; 分隔)</summary>
        public void UpLoadFileBYVendor(string TEMPVENDORCODELS, string WorkPoint, string fileNames)
        {
            if (Exec("UPDATE ICSPREVENDOR SET FILENAME = @Names WHERE TEMPVENDORCODE = @Code", "@Names", fileNames, "@Code", TEMPVENDORCODELS ?? "") == 0)
                throw new Exception("临时档案" + TEMPVENDORCODELS + "不存在！");
        }
        #endregion

        #region 人员批量导入
        /// <summary>Excel 首行为标题, 各列: 临时供应商编码, 姓名, 岗位, 电话, 邮箱, 资格; 先逐行检查, 全部正确才导入</summary>
        public string SetData_PR(string excelPath)
        {
            var rows = new List<JObject>();
            using (var fs = File.OpenRead(excelPath))
            {
                ISheet sheet = WorkbookFactory.Create(fs).GetSheetAt(0);
                string[] cols = { "TEMPVENDORCODE", "ITEMNAME", "ITEMSPEC", "PHONE", "EMAIL", "REMARK" };
                for (int i = 1; i <= sheet.LastRowNum; i++)
                {
                    IRow row = sheet.GetRow(i);
                    if (row == null) continue;
                    var o = new JObject();
                    for (int c = 0; c < cols.Length; c++) o[cols[c]] = row.GetCell(c) == null ? "" : row.GetCell(c).ToString().Trim();
                    if (Str(o, "TEMPVENDORCODE") == "" && Str(o, "ITEMNAME") == "") continue;
                    if (Row("SELECT TEMPVENDORCODE FROM ICSPREVENDOR WHERE TEMPVENDORCODE = @Code", "@Code", Str(o, "TEMPVENDORCODE")) == null)
                        return "第" + (i + 1) + "行：临时供应商编码" + Str(o, "TEMPVENDORCODE") + "不存在！";
                    if (Str(o, "ITEMNAME") == "") return "第" + (i + 1) + "行：姓名不能为空！";
                    rows.Add(o);
                }
            }
            foreach (JObject o in rows)
                Insert("ICSPREVENDORDetail", o, new[] { "TEMPVENDORCODE", "ITEMNAME", "ITEMSPEC", "PHONE", "EMAIL", "REMARK" }, "@ID", Guid.NewGuid().ToString(), "@TABTYPE", "PersonnelStatus");
            return "导入成功" + rows.Count + "条！";
        }
        #endregion
    }
}
