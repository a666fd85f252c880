using AlviZo.Code;
using AlviZo.Data.Extensions;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using static AlviZo.Application.SRM.RfqDb;

namespace AlviZo.Application.SRM
{
    /// <summary>
    /// 比价单(ICSCompare): 新建 → 送签(OA) → 已审核.
    /// </summary>
    public class ComparisonApp
    {
        private static List<SqlParameter> Ps()
        {
            return new List<SqlParameter> { P("@WorkPoint", WorkPoint) };
        }

        public object GetGridJson(string queryJson, out Pagination pagination)
        {
            var ps = Ps();
            string where = "";
            JObject q = Obj(queryJson);
            Filter(ref where, ps, q, "COMPARECODE", "COMPARECODE");
            Filter(ref where, ps, q, "RFQCODE", "RFQCODE");
            Filter(ref where, ps, q, "STATUS", "STATUS", false);
            return All("SELECT COMPARECODE, RFQCODE, STATUS, MUSER, MAX(MTIME) AS MTIME, COUNT(*) AS LINES FROM ICSCompare WHERE WorkPoint = @WorkPoint" + where
                + " GROUP BY COMPARECODE, RFQCODE, STATUS, MUSER", "COMPARECODE DESC", ps, out pagination);
        }

        public object GetGridPrice(string queryJson, out Pagination pagination)
        {
            var ps = Ps();
            string where = "";
            JObject q = Obj(queryJson);
            Filter(ref where, ps, q, "COMPARECODE", "COMPARECODE");
            Filter(ref where, ps, q, "ITEMCODE", "ITEMCODE");
            Filter(ref where, ps, q, "VENDORCODE", "VENDORCODE");
            Filter(ref where, ps, q, "STATUS", "STATUS", false);
            return All("SELECT " + CompareCols + " FROM ICSCompare WHERE WorkPoint = @WorkPoint" + where, "COMPARECODE DESC, ITEMCODE", ps, out pagination);
        }

        /// <summary>各供应商对物料的报价, 用于比价</summary>
        public object GetGridMaterial(out Pagination pagination, string ITEMCODE, string VenCode, string RFQCODE)
        {
            var ps = Ps();
            string where = "";
            var q = new JObject { { "ITEMCODE", ITEMCODE }, { "VenCode", VenCode }, { "RFQCODE", RFQCODE } };
            Filter(ref where, ps, q, "ITEMCODE", "q.ITEMCODE", false);
            Filter(ref where, ps, q, "VenCode", "q.VENDORCODE", false);
            Filter(ref where, ps, q, "RFQCODE", "q.RFQCODE", false);
            return All(RFQManagerApp.QuoteSql + " AND q.PRICE IS NOT NULL" + where, "q.ITEMCODE, q.PRICE", ps, out pagination);
        }

        public object GetSelectPrice(string COMPARECODE, out Pagination pagination)
        {
            var ps = Ps();
            ps.Add(P("@Code", COMPARECODE));
            return All("SELECT " + CompareCols + " FROM ICSCompare WHERE WorkPoint = @WorkPoint AND COMPARECODE = @Code", "ITEMCODE", ps, out pagination);
        }

        private static string Status(string code)
        {
            DataRow r = "SELECT MAX(STATUS) FROM ICSCompare WHERE COMPARECODE = @Code AND WorkPoint = @WorkPoint".GetDataRowBySql(P("@Code", code), P("@WorkPoint", WorkPoint));
            return r[0].ToString();
        }

        /// <summary>送签: keyValue 为比价单号数组, 新建的比价单推送 OA 后为送签</summary>
        public string UpdateCompareCode(string keyValue)
        {
            foreach (string code in Arr(keyValue))
            {
                if (Status(code) != "新建")
                    return "比价单" + code + "不是新建状态，不能送签！";
                string requestId, err = PushOA("Compare", code, "比价单" + code, Table("SELECT " + CompareCols + " FROM ICSCompare WHERE COMPARECODE = @Code AND WorkPoint = @WorkPoint", P("@Code", code), P("@WorkPoint", WorkPoint)), out requestId);
                if (err != "")
                    return err;
                Exec("UPDATE ICSCompare SET STATUS = N'送签' WHERE COMPARECODE = @Code AND WorkPoint = @WorkPoint", P("@Code", code), P("@WorkPoint", WorkPoint));
            }
            return "";
        }

        /// <summary>审核选定的供应商</summary>
        public string AuditCompareCode(string COMPARECODE, string VENDORCODE)
        {
            int n = Exec("UPDATE ICSCompare SET STATUS = N'已审核' WHERE COMPARECODE = @Code AND VENDORCODE = @Ven AND WorkPoint = @WorkPoint AND STATUS = N'送签'",
                P("@Code", COMPARECODE), P("@Ven", VENDORCODE), P("@WorkPoint", WorkPoint));
            return n > 0 ? "" : "比价单" + COMPARECODE + "未送签或没有供应商" + VENDORCODE + "！";
        }

        public string DeleteCOMPARECODE(string keyValue)
        {
            foreach (string code in Arr(keyValue))
            {
                if (Status(code) != "新建")
                    return "比价单" + code + "已送签，不能删除！";
                Exec("DELETE FROM ICSCompare WHERE COMPARECODE = @Code AND WorkPoint = @WorkPoint", P("@Code", code), P("@WorkPoint", WorkPoint));
            }
            return "";
        }
    }
}
