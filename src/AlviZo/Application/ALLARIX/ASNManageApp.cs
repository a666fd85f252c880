using AlviZo.Code;
using AlviZo.Data.Extensions;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Srm = AlviZo.Application.ASNManageApp;

namespace AlviZo.Application.ALLARIX
{
    /// <summary>
    /// ALLARIX 的送货单页面: 与 SRM 共用 ICSASN/ICSASNDETAIL (ASNCode = STNO), 另有到货、文件上传和配置开关.
    /// </summary>
    public class ASNManageApp
    {
        private readonly Srm srm = new Srm();

        public DataTable GetGridJson(string queryJson, ref Pagination pagination) { return srm.GetGridJson(queryJson, ref pagination); }

        public DataTable GetSubGridJson(string STNO, ref Pagination pagination, string WorkPoint) { return srm.GetSubGridJson(STNO, ref pagination, WorkPoint); }

        public DataTable GetSubGridJson_Add(string queryJson, ref Pagination pagination) { return srm.GetSubGridJson_Add(queryJson, ref pagination); }

        public int CreateItemLotNo(string POCode, string PORow, string keyValue) { return srm.CreateItemLotNo(POCode, PORow, keyValue); }

        public DataTable GetSubGridJsonByCreate(string POCode, string PORow) { return srm.GetSubGridJsonByCreate(POCode, PORow); }

        public DataTable GetVendorLotNo(string VenCode, string WorkPoint) { return srm.GetVendorLotNo(VenCode, WorkPoint); }

        public string DeleteSTNO(string keyValue, string WorkPoint, string EATTRIBUTE1) { return srm.DeleteSTNO(keyValue, WorkPoint, EATTRIBUTE1); }

        public int UpDateBySTNO(string keyValue, string Status, string WorkPoint) { return srm.UpDateBySTNOAdmin(keyValue, Status, WorkPoint); }

        public string CheckIsAll(string STNO, string WorkPoint) { return srm.CheckIsAll(STNO, WorkPoint); }

        public string GetICSASNCode(string RoleEnCode, string WorkPoint) { return srm.GetSTNO(WorkPoint); }

        public DataTable GetVendor() { return srm.GetVendor(); }

        public DataTable GetWorkPoint() { return srm.GetWorkPoint(); }

        public DataTable GetInfoBySelectItemCode(string queryJson, ref Pagination pagination) { return srm.GetInfoBySelectItemCode(queryJson, ref pagination, null); }

        public DataTable GetCartonGridJson(string queryJson, ref Pagination pagination, string WorkPoint) { return srm.GetCartonGridJson(queryJson, ref pagination, WorkPoint); }

        /// <summary>到货: keyValue 为送货单号列表, 只有已确认(1)的送货单可以到货(3)</summary>
        public string UpDateBySTNODH(string keyValue)
        {
            var ps = new List<SqlParameter> { new SqlParameter("@WorkPoint", Srm.WP(null)) };
            string list = Srm.In(Srm.Keys(keyValue), "STNO", ps);
            DataTable notConfirmed = SqlHelper.GetDataTableBySql("SELECT STNO FROM ICSASN WHERE STNO IN (" + list + ") AND WorkPoint = @WorkPoint AND ISNULL(Status, '') <> '1'",
                ps.Select(p => new SqlParameter(p.ParameterName, p.Value)).ToArray());
            if (notConfirmed.Rows.Count > 0)
                return "送货单" + notConfirmed.Rows[0][0] + "未确认！";
            ps.Add(new SqlParameter("@MUSER", Srm.Op.UserCode));
            if (SqlHelper.ExecuteNonQuery("UPDATE ICSASN SET Status = '3', MUSER = @MUSER, MTIME = GETDATE() WHERE STNO IN (" + list + ") AND WorkPoint = @WorkPoint", ps.ToArray()) == 0)
                return "送货单不存在！";
            return "";
        }

        /// <summary>容器(Value 为容器编码)内未加入送货单的批次</summary>
        public DataTable GetLotByContainer(string Value, string WorkPoint)
        {
            return SqlHelper.GetDataTableBySql(@"SELECT l.ID, l.LotNo, l.InvCode, i.InvName, l.Quantity, k.ContainerCode
                FROM ICSContainer k INNER JOIN ICSContainerLot j ON j.ContainerID = k.ID AND j.WorkPoint = k.WorkPoint
                INNER JOIN ICSInventoryLot l ON l.LotNo = j.LotNo AND l.WorkPoint = j.WorkPoint
                LEFT JOIN ICSInventory i ON i.InvCode = l.InvCode AND i.WorkPoint = l.WorkPoint
                WHERE k.ContainerCode = @Code AND k.WorkPoint = @WorkPoint
                AND NOT " + string.Format(Srm.OnAsn, "l.LotNo") + " ORDER BY l.LotNo",
                new SqlParameter("@Code", Value ?? ""), new SqlParameter("@WorkPoint", Srm.WP(WorkPoint)));
        }

        /// <summary>ICSASN: {ASNCode, ExpArrivalDate, VenPerson, VenHand, EATTRIBUTE1, Detail: [{LotNo}]}</summary>
        public string SaveICSASNAndDetail(string ICSASN, string WorkPoint)
        {
            JObject asn = JObject.Parse(ICSASN);
            string code = (string)asn["ASNCode"];
            if (!string.IsNullOrEmpty(code) && SqlHelper.GetDataTableBySql("SELECT 1 FROM ICSASN WHERE STNO = @STNO AND WorkPoint = @WorkPoint",
                new SqlParameter("@STNO", code), new SqlParameter("@WorkPoint", Srm.WP(WorkPoint))).Rows.Count > 0)
                return "送货单号" + code + "已存在！";
            return Srm.AddLots(code, Srm.LotsOf((JArray)asn["Detail"] ?? new JArray()), WorkPoint, asn);
        }

        /// <summary>修改表头字段并以 Detail 替换明细; 只能修改新建或退回的送货单</summary>
        public string UpdateICSASNAndDetail(string ICSASN)
        {
            JObject asn = JObject.Parse(ICSASN);
            string code = (string)asn["ASNCode"], wp = Srm.WP((string)asn["WorkPoint"]);
            DataRow row = "SELECT Status FROM ICSASN WHERE STNO = @STNO AND WorkPoint = @WorkPoint"
                .GetDataRowBySql(new SqlParameter("@STNO", code ?? ""), new SqlParameter("@WorkPoint", wp));
            if (row == null)
                return "送货单不存在！";
            if (row[0].ToString() != "0" && row[0].ToString() != "2")
                return "送货单" + code + "已确认，不能修改！";
            var lots = Srm.LotsOf((JArray)asn["Detail"] ?? new JArray());
            if (lots.Count == 0)
                return "请选择批次！";
            var keep = new List<SqlParameter> { new SqlParameter("@STNO", code), new SqlParameter("@WorkPoint", wp) };
            string sql = "DELETE FROM ICSASNDETAIL WHERE STNO = @STNO AND WorkPoint = @WorkPoint AND LOTNO NOT IN (" + Srm.In(lots.Select(l => l.Key), "Lot", keep) + ")";
            SqlHelper.ExecuteNonQuery(sql, keep.ToArray());
            DataTable had = SqlHelper.GetDataTableBySql("SELECT LOTNO FROM ICSASNDETAIL WHERE STNO = @STNO AND WorkPoint = @WorkPoint",
                new SqlParameter("@STNO", code), new SqlParameter("@WorkPoint", wp));
            var added = lots.Where(l => !had.Rows.Cast<DataRow>().Any(r => r[0].ToString() == l.Key)).ToList();
            string result = added.Count > 0 ? Srm.AddLots(code, added, wp, asn) : "";
            if (result != "")
                return result;
            SqlHelper.ExecuteNonQuery(@"UPDATE ICSASN SET ExpArrivalDate = @ExpArrivalDate, VenPerson = @VenPerson, VenHand = @VenHand, EATTRIBUTE1 = @EATTRIBUTE1,
                    MUSER = @MUSER, MTIME = GETDATE() WHERE STNO = @STNO AND WorkPoint = @WorkPoint",
                new SqlParameter("@ExpArrivalDate", string.IsNullOrEmpty((string)asn["ExpArrivalDate"]) ? (object)DBNull.Value : (DateTime)asn["ExpArrivalDate"]),
                new SqlParameter("@VenPerson", (string)asn["VenPerson"] ?? ""), new SqlParameter("@VenHand", (string)asn["VenHand"] ?? ""),
                new SqlParameter("@EATTRIBUTE1", (string)asn["EATTRIBUTE1"] ?? ""), new SqlParameter("@MUSER", Srm.Op.UserCode),
                new SqlParameter("@STNO", code), new SqlParameter("@WorkPoint", wp));
            return "";
        }

        #region 文件上传
        /// <summary>送货单的物料、批号及已上传的文件(Type 1 或 2)</summary>
        private DataTable Uploads(string STNO, ref Pagination pagination, string WorkPoint, string type)
        {
            var ps = new List<SqlParameter> { new SqlParameter("@STNO", STNO ?? ""), new SqlParameter("@WorkPoint", Srm.WP(WorkPoint)), new SqlParameter("@Type", type) };
            string sql = @"SELECT t.STNO, t.InvCode, t.InvName, t.BatchCode, t.Quantity, a.VENDORCODE AS VenCode,
                    (SELECT COUNT(*) FROM ICSASNVendorFile f WHERE f.ASNCode = t.STNO AND f.InvCode = t.InvCode AND ISNULL(f.BatchCode, '') = ISNULL(t.BatchCode, '')
                        AND f.Type = @Type AND f.WorkPoint = t.WorkPoint) AS FileCount
                FROM (SELECT d.STNO, d.ITEMCODE AS InvCode, MAX(i.InvName) AS InvName, e.BatchCode, SUM(d.PLANQTY) AS Quantity, d.WorkPoint
                    FROM ICSASNDETAIL d LEFT JOIN ICSInventoryLot l ON l.LotNo = d.LOTNO AND l.WorkPoint = d.WorkPoint
                    LEFT JOIN ICSExtension e ON e.ID = l.ExtensionID AND e.WorkPoint = l.WorkPoint
                    LEFT JOIN ICSInventory i ON i.InvCode = d.ITEMCODE AND i.WorkPoint = d.WorkPoint
                    WHERE d.STNO = @STNO AND d.WorkPoint = @WorkPoint GROUP BY d.STNO, d.ITEMCODE, e.BatchCode, d.WorkPoint) t
                INNER JOIN ICSASN a ON a.STNO = t.STNO AND a.WorkPoint = t.WorkPoint";
            return Paging.GetPage(sql, "InvCode", ps, ref pagination);
        }

        public DataTable GetGridJsonUpload(string queryJson, string STNO, ref Pagination pagination, string WorkPoint) { return Uploads(STNO, ref pagination, WorkPoint, "1"); }

        public DataTable GetGridJsonUpload2(string queryJson, string STNO, ref Pagination pagination, string WorkPoint) { return Uploads(STNO, ref pagination, WorkPoint, "2"); }

        private string SaveFile(string STNO, string InvCode, string BatchCode, string VenCode, string BatchCodeNum, string OldFileName, string newFileName, string type)
        {
            if (string.IsNullOrEmpty(OldFileName))
                return "请选择文件！";
            SqlHelper.ExecuteNonQuery(@"INSERT INTO ICSASNVendorFile (ID, ASNCode, InvCode, BatchCode, BatchCodeNum, VenCode, Type, FileName, FilePath, MUSER, MTIME, WorkPoint)
                VALUES (@ID, @ASNCode, @InvCode, @BatchCode, @BatchCodeNum, @VenCode, @Type, @FileName, @FilePath, @MUSER, GETDATE(), @WorkPoint)",
                new SqlParameter("@ID", Guid.NewGuid().ToString()), new SqlParameter("@ASNCode", STNO ?? ""), new SqlParameter("@InvCode", InvCode ?? ""),
                new SqlParameter("@BatchCode", BatchCode ?? ""), new SqlParameter("@BatchCodeNum", BatchCodeNum ?? ""), new SqlParameter("@VenCode", VenCode ?? ""),
                new SqlParameter("@Type", type), new SqlParameter("@FileName", OldFileName), new SqlParameter("@FilePath", newFileName ?? ""),
                new SqlParameter("@MUSER", Srm.Op.UserCode), new SqlParameter("@WorkPoint", Srm.WP(null)));
            return "";
        }

        public string UpLoadFile(string STNO, string InvCode, string BatchCode, string VenCode, string BatchCodeNum, string OldFileName, string newFileName)
        {
            return SaveFile(STNO, InvCode, BatchCode, VenCode, BatchCodeNum, OldFileName, newFileName, "1");
        }

        public string UpLoadFile2(string STNO, string InvCode, string BatchCode, string VenCode, string BatchCodeNum, string OldFileName, string newFileName)
        {
            return SaveFile(STNO, InvCode, BatchCode, VenCode, BatchCodeNum, OldFileName, newFileName, "2");
        }

        /// <summary>送货单(Code)是否已有该供应商该类文件</summary>
        public bool ISEableReport(string Code, string VenCode, string Type)
        {
            return SqlHelper.GetDataTableBySql("SELECT 1 FROM ICSASNVendorFile WHERE ASNCode = @Code AND VenCode = @VenCode AND Type = @Type AND WorkPoint = @WorkPoint",
                new SqlParameter("@Code", Code ?? ""), new SqlParameter("@VenCode", VenCode ?? ""), new SqlParameter("@Type", Type ?? ""),
                new SqlParameter("@WorkPoint", Srm.WP(null))).Rows.Count > 0;
        }
        #endregion

        #region 配置开关
        private static bool Config(string code)
        {
            return SqlHelper.GetDataTableBySql("SELECT 1 FROM ICSConfiguration WHERE Code = @Code AND Enable = 1 AND WorkPoint = @WorkPoint",
                new SqlParameter("@Code", code), new SqlParameter("@WorkPoint", Srm.WP(null))).Rows.Count > 0;
        }

        /// <summary>送货单是否需要审核(ICSConfiguration ASNAudit)</summary>
        public bool CheckIsASNAudit() { return Config("ASNAudit"); }

        /// <summary>是否按箱送货(ICSConfiguration ASNByCarton)</summary>
        public bool IsASNByCarton() { return Config("ASNByCarton"); }
        #endregion
    }

    /// <summary>即 AlviZo.Web.PrintJson</summary>
    public class PrintJson : AlviZo.Web.PrintJson
    {
        public PrintJson(string _strReportTempDirectory, string _strReportFileName) : base(_strReportTempDirectory, _strReportFileName) { }
    }

    /// <summary>即 AlviZo.Web.PrintFunction</summary>
    public static class PrintFunction
    {
        public static string EnBase64(string path) { return AlviZo.Web.PrintFunction.EnBase64(path); }
    }
}
