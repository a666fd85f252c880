using AlviZo.Code;
using AlviZo.Data.Extensions;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace AlviZo.Application.SRM
{
    /// <summary>
    /// 收货(采购入库)明细: 读 U8 的 rdrecord01/rdrecords01; 供应商用户只看自己的.
    /// </summary>
    public class RCVListApp
    {
        /// <summary>
        /// 条件: cPOID, cCode, PurOper (业务员), Code (存货编码), BeginDate, EndDate (入库日期), IsReceive (1 入库, 0 退货), VenName
        /// </summary>
        private DataTable Query(JObject q, Pagination pagination)
        {
            var op = OperatorProvider.Provider.GetCurrent() ?? new OperatorModel();
            string workPoint = (op.Location ?? "").TrimEnd(',');
            string db = SqlHelper.GetItemsDetails("ERP001", workPoint);
            var ps = new List<SqlParameter> { new SqlParameter("@WorkPoint", workPoint) };
            string sql = @"SELECT s.AutoID, r.cCode, r.dDate, s.cPOID, s.irowno, s.cInvCode, i.InvName, i.InvStd, s.iQuantity, r.cVenCode, v.VenName, r.cPersonCode AS PurOper, r.cMaker
                FROM " + db + ".dbo.rdrecords01 s INNER JOIN " + db + @".dbo.rdrecord01 r ON s.ID = r.ID
                LEFT JOIN ICSVendor v ON r.cVenCode = v.VenCode AND v.WorkPoint = @WorkPoint
                LEFT JOIN ICSInventory i ON s.cInvCode = i.InvCode AND i.WorkPoint = @WorkPoint WHERE 1 = 1";
            if (!string.IsNullOrEmpty(op.VenCode))
            {
                sql += " AND r.cVenCode = @OpVenCode";
                ps.Add(new SqlParameter("@OpVenCode", op.VenCode));
            }
            foreach (var f in new[] { new[] { "cPOID", "s.cPOID" }, new[] { "cCode", "r.cCode" }, new[] { "PurOper", "r.cPersonCode" }, new[] { "Code", "s.cInvCode" }, new[] { "VenName", "v.VenName" } })
            {
                string v = (string)q[f[0]];
                if (string.IsNullOrEmpty(v)) continue;
                sql += " AND " + f[1] + " LIKE @" + f[0];
                ps.Add(new SqlParameter("@" + f[0], "%" + v + "%"));
            }
            if (!string.IsNullOrEmpty((string)q["BeginDate"]))
            {
                sql += " AND r.dDate >= @BeginDate";
                ps.Add(new SqlParameter("@BeginDate", (string)q["BeginDate"]));
            }
            if (!string.IsNullOrEmpty((string)q["EndDate"]))
            {
                sql += " AND r.dDate < DATEADD(day, 1, CONVERT(datetime, @EndDate))";
                ps.Add(new SqlParameter("@EndDate", (string)q["EndDate"]));
            }
            if ((string)q["IsReceive"] == "1")
                sql += " AND s.iQuantity > 0";
            else if ((string)q["IsReceive"] == "0")
                sql += " AND s.iQuantity < 0";
            if (pagination != null)
                return Paging.GetPage(sql, "dDate DESC", ps, ref pagination);
            return SqlHelper.GetDataTableBySql(sql + " ORDER BY r.dDate DESC, s.AutoID", ps.ToArray());
        }

        public DataTable GetRcvLineSubGridJson(string queryJson, ref Pagination pagination)
        {
            return Query(string.IsNullOrEmpty(queryJson) ? new JObject() : JObject.Parse(queryJson), pagination);
        }

        public DataTable ExportRcvLineAll(string cPOID, string cCode, string PurOper, string Code, string BeginDate, string EndDate, string IsReceive, string VenName)
        {
            var q = new JObject
            {
                { "cPOID", cPOID }, { "cCode", cCode }, { "PurOper", PurOper }, { "Code", Code }, { "BeginDate", BeginDate }, { "EndDate", EndDate },
                { "IsReceive", IsReceive }, { "VenName", VenName }
            };
            return Query(q, null);
        }
    }
}
