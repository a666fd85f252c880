using AlviZo.Code;
using AlviZo.Data.Extensions;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace AlviZo.Application.SRM
{
    /// <summary>
    /// 供应商证书审核: 供应商填写完成的认证项目(ICSCERTIFICATEITEMDETAIL, STATUS 已完成) 的 AUDITSTATUS
    /// 0(或空) 待审核, 1 已初审(Audit), 2 已审核(AuditJL, 经理审核).
    /// </summary>
    public class VerificationApp
    {
        private const string Select = @"SELECT ID, CERTIFICATETYPENAME, CERTIFICATEITEMNAME, VENDORCODE, VENDORNAME, CERTIFICATENO, ENDDATE, STATUS,
            CASE STATUS WHEN '1' THEN N'已初审' WHEN '2' THEN N'已审核' ELSE N'待审核' END AS STATUSNAME, AUDITUSER, AUDITTIME, REMARK, CREATETIME, WorkPoint
            FROM (SELECT d.ID, t.CERTIFICATETYPENAME, i.CERTIFICATEITEMNAME, d.VENDORCODE, v.VenName AS VENDORNAME, d.CERTIFICATENO, d.ENDDATE, ISNULL(d.AUDITSTATUS, '0') AS STATUS,
                d.AUDITUSER, d.AUDITTIME, d.REMARK, d.MTIME AS CREATETIME, d.WorkPoint FROM ICSCERTIFICATEITEMDETAIL d
                LEFT JOIN ICSVendor v ON v.VenCode = d.VENDORCODE AND v.WorkPoint = d.WorkPoint
                LEFT JOIN ICSCERTIFICATETYPE t ON t.CERTIFICATETPYECODE = d.CERTIFICATETPYECODE AND t.WorkPoint = d.WorkPoint
                LEFT JOIN ICSCERTIFICATEITEM i ON i.CERTIFICATETPYECODE = d.CERTIFICATETPYECODE AND i.CERTIFICATEITEMCODE = d.CERTIFICATEITEMCODE AND i.WorkPoint = d.WorkPoint
                WHERE d.STATUS = N'已完成') c";

        private static DataTable Query(string type, string item, string venCode, string venName, string from, string to, string status, ref Pagination p, bool paged)
        {
            var op = OperatorProvider.Provider.GetCurrent();
            var ps = new List<SqlParameter> { new SqlParameter("@WorkPoint", op.Location.TrimEnd(',')) };
            string where = " WHERE WorkPoint = @WorkPoint";
            if (!string.IsNullOrEmpty(op.VenCode)) venCode = op.VenCode;
            foreach (var f in new[] { new[] { "CERTIFICATETYPENAME", type }, new[] { "CERTIFICATEITEMNAME", item }, new[] { "VENDORCODE", venCode }, new[] { "VENDORNAME", venName } })
                if (!string.IsNullOrEmpty(f[1]))
                {
                    where += " AND " + f[0] + " LIKE @" + f[0];
                    ps.Add(new SqlParameter("@" + f[0], "%" + f[1] + "%"));
                }
            DateTime d;
            if (DateTime.TryParse(from, out d)) { where += " AND CREATETIME >= @TimeFrom"; ps.Add(new SqlParameter("@TimeFrom", d)); }
            if (DateTime.TryParse(to, out d)) { where += " AND CREATETIME < @TimeTo"; ps.Add(new SqlParameter("@TimeTo", d.AddDays(1))); }
            if (!string.IsNullOrEmpty(status)) { where += " AND STATUS = @STATUS"; ps.Add(new SqlParameter("@STATUS", status)); }
            if (paged)
                return Paging.GetPage(Select + where, "CREATETIME DESC", ps, ref p);
            return SqlHelper.GetDataTableBySql(Select + where + " ORDER BY CREATETIME DESC", ps.ToArray());
        }

        /// <summary>queryJson: {CERTIFICATETYPENAME, CERTIFICATEITEMNAME, VENDORCODE, VENDORCODEName, TimeFrom, TimeTo, status}</summary>
        public DataTable GetGridJson(string queryJson, ref Pagination p)
        {
            JObject q = string.IsNullOrEmpty(queryJson) ? new JObject() : JObject.Parse(queryJson);
            return Query((string)q["CERTIFICATETYPENAME"], (string)q["CERTIFICATEITEMNAME"], (string)q["VENDORCODE"], (string)q["VENDORCODEName"],
                (string)q["TimeFrom"], (string)q["TimeTo"], (string)q["status"], ref p, true);
        }

        public DataTable ExportAll(string CERTIFICATETYPENAME, string CERTIFICATEITEMNAME, string VENDORCODE, string VENDORCODEName, string TimeFrom, string TimeTo, string status)
        {
            var p = new Pagination();
            return Query(CERTIFICATETYPENAME, CERTIFICATEITEMNAME, VENDORCODE, VENDORCODEName, TimeFrom, TimeTo, status, ref p, false);
        }

        /// <summary>
        /// keyValue: 记录 ID 的 JSON 数组; 只有状态为 from 的记录可改为 to. 返回空字符串表示成功
        /// </summary>
        private static string SetStatus(string keyValue, string from, string to, string remark, string message)
        {
            var op = OperatorProvider.Provider.GetCurrent();
            JArray ids = JArray.Parse(keyValue ?? "[]");
            if (ids.Count == 0) return "请选择记录！";
            foreach (string id in ids)
            {
                DataRow dr = "SELECT ISNULL(AUDITSTATUS, '0') AS STATUS FROM ICSCERTIFICATEITEMDETAIL WHERE ID = @ID AND STATUS = N'已完成'".GetDataRowBySql(new SqlParameter("@ID", id));
                if (dr == null || dr["STATUS"].ToString() != from) return message;
            }
            foreach (string id in ids)
                SqlHelper.ExecuteNonQuery("UPDATE ICSCERTIFICATEITEMDETAIL SET AUDITSTATUS = @To, AUDITUSER = @User, AUDITTIME = GETDATE(), REMARK = @Remark WHERE ID = @ID",
                    new SqlParameter("@To", to), new SqlParameter("@User", op.UserCode), new SqlParameter("@Remark", (object)remark ?? DBNull.Value), new SqlParameter("@ID", id));
            return "";
        }

        public string Audit(string keyValue)
        {
            return SetStatus(keyValue, "0", "1", null, "只能审核待审核的记录！");
        }

        public string AuditJL(string keyValue, string WorkPoint)
        {
            return SetStatus(keyValue, "1", "2", null, "请先初审！");
        }

        /// <summary>Type "2" 取消经理审核(回到已初审), 其他取消初审(回到待审核)</summary>
        public string CancelAudit(string keyValue, string WorkPoint, string VENDORCODE, string Type, string Remark)
        {
            return Type == "2" ? SetStatus(keyValue, "2", "1", Remark, "只能取消已审核的记录！") : SetStatus(keyValue, "1", "0", Remark, "只能取消已初审的记录！");
        }
    }
}
