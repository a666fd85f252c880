using AlviZo.Code;
using AlviZo.Data.Extensions;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using static AlviZo.Application.SRM.RfqDb;

namespace AlviZo.Application.SRM
{
    /// <summary>
    /// 价格条款(ICSPriceArticle): 把已审核比价单的物料价格按采购组(PURCHUG)归档.
    /// </summary>
    public class PriceArticleApp
    {
        private const string CompareSql = @"SELECT c.ID, c.COMPARECODE, c.RFQCODE, c.ITEMCODE, c.ITEMNAME, b.InvStd AS INVSTD, b.InvType, c.VENDORCODE, c.VENNAME, c.PRICE, c.STATUS, c.MTIME
            FROM ICSCompare c LEFT JOIN ICSINVENTORY b ON b.InvCode = c.ITEMCODE AND b.WorkPoint = c.WorkPoint WHERE c.WorkPoint = @WorkPoint";

        private static DataTable Page(string sql, string queryJson, string order, ref Pagination pagination, bool byGroup = false)
        {
            var ps = new List<SqlParameter> { P("@WorkPoint", WorkPoint) };
            string where = "";
            JObject q = Obj(queryJson);
            foreach (string key in new[] { "COMPARECODE", "ITEMCODE", "VENDORCODE", byGroup ? "PURCHUG" : "STATUS" })
                Filter(ref where, ps, q, key, key);
            return Paging.GetPage("SELECT * FROM (" + sql + ") t WHERE 1 = 1" + where, order, ps, ref pagination);
        }

        public DataTable GetGridPurchug(string queryJson, ref Pagination pagination)
        {
            return Page("SELECT " + ArticleCols + " FROM ICSPriceArticle WHERE WorkPoint = @WorkPoint", queryJson, "CREATETIME DESC", ref pagination, true);
        }

        /// <summary>已审核、尚未归入价格条款的比价物料</summary>
        public DataTable GetCompareCodeMaterial(string queryJson, ref Pagination pagination)
        {
            return Page(CompareSql + @" AND c.STATUS = N'已审核' AND NOT EXISTS (SELECT 1 FROM ICSPriceArticle a WHERE a.COMPARECODE = c.COMPARECODE
                AND a.ITEMCODE = c.ITEMCODE AND a.VENDORCODE = c.VENDORCODE AND a.WorkPoint = c.WorkPoint)", queryJson, "MTIME DESC", ref pagination);
        }

        /// <summary>全部比价物料</summary>
        public DataTable GetCompareCodeMateriaList(string queryJson, ref Pagination pagination)
        {
            return Page(CompareSql, queryJson, "MTIME DESC", ref pagination);
        }

        /// <summary>已审核的比价物料及其所在采购组</summary>
        public DataTable GetCompareCodeMaterials(string queryJson, ref Pagination pagination)
        {
            return Page(@"SELECT c.*, a.PURCHUG, a.PURCHUGName FROM (" + CompareSql + @" AND c.STATUS = N'已审核') c
                LEFT JOIN ICSPriceArticle a ON a.COMPARECODE = c.COMPARECODE AND a.ITEMCODE = c.ITEMCODE AND a.VENDORCODE = c.VENDORCODE", queryJson, "MTIME DESC", ref pagination, true);
        }

        /// <summary>queryJson: 去掉方括号的 {ID}(比价行) 列表; 加入采购组</summary>
        public string CheckSTNO_ItemCode(string queryJson, string PURCHUG, string PURCHUGName)
        {
            if (string.IsNullOrEmpty(PURCHUG))
                return "请选择采购组！";
            foreach (JObject o in Arr("[" + queryJson + "]"))
            {
                DataRow c = (CompareSql + " AND c.ID = @ID").GetDataRowBySql(P("@WorkPoint", WorkPoint), P("@ID", (string)o["ID"]));
                if (c == null)
                    return "比价物料不存在！";
                if (Table("SELECT ID FROM ICSPriceArticle WHERE PURCHUG = @G AND ITEMCODE = @Item AND VENDORCODE = @Ven AND WorkPoint = @WorkPoint",
                    P("@G", PURCHUG), P("@Item", c["ITEMCODE"]), P("@Ven", c["VENDORCODE"]), P("@WorkPoint", WorkPoint)).Rows.Count > 0)
                    return "物料" + c["ITEMCODE"] + "(" + c["VENDORCODE"] + ")已在采购组" + PURCHUG + "中！";
                Insert("ICSPriceArticle", new Dictionary<string, object> {
                    { "ID", Guid.NewGuid().ToString() }, { "PURCHUG", PURCHUG }, { "PURCHUGName", PURCHUGName }, { "COMPARECODE", c["COMPARECODE"] },
                    { "ITEMCODE", c["ITEMCODE"] }, { "ITEMNAME", c["ITEMNAME"] }, { "INVSTD", c["INVSTD"] }, { "InvType", c["InvType"] }, { "VENDORCODE", c["VENDORCODE"] },
                    { "VENNAME", c["VENNAME"] }, { "PRICE", c["PRICE"] }, { "CREATETIME", DateTime.Now }, { "WorkPoint", WorkPoint } });
            }
            return "";
        }

        /// <summary>queryJson: 去掉方括号的 {ID, PRICE} (价格条款行) 列表; 改采购组与价格</summary>
        public string UpdateItemCode(string queryJson, string PURCHUG, string PURCHUGName)
        {
            if (string.IsNullOrEmpty(PURCHUG))
                return "请选择采购组！";
            foreach (JObject o in Arr("[" + queryJson + "]"))
                if (Exec("UPDATE ICSPriceArticle SET PURCHUG = @G, PURCHUGName = @GName, PRICE = ISNULL(@Price, PRICE) WHERE ID = @ID AND WorkPoint = @WorkPoint",
                    P("@G", PURCHUG), P("@GName", PURCHUGName), P("@Price", Val(o["PRICE"])), P("@ID", (string)o["ID"]), P("@WorkPoint", WorkPoint)) == 0)
                    return "价格条款不存在！";
            return "";
        }

        /// <summary>keyValue: 逗号分隔的价格条款 ID</summary>
        public DataTable GetPOListExport(string keyValue)
        {
            string[] ids = keyValue.Split(',');
            var ps = ids.Select((id, i) => P("@K" + i, id)).ToList();
            ps.Add(P("@WorkPoint", WorkPoint));
            return Table("SELECT " + ArticleCols + " FROM ICSPriceArticle WHERE WorkPoint = @WorkPoint AND ID IN (" + string.Join(",", ps.Take(ids.Length).Select(p => p.ParameterName)) + ")", ps.ToArray());
        }

        public DataTable GetPOListExport(string PURCHUG, string InvType, string PURCHUGCODE, string ITEMCODE, string ITEMName, string VENCode, string VENName, string CREATETIME, string INVSTD)
        {
            var ps = new List<SqlParameter> { P("@WorkPoint", WorkPoint) };
            string where = "";
            var q = new JObject { { "PURCHUG", PURCHUG }, { "InvType", InvType }, { "PURCHUGCODE", PURCHUGCODE }, { "ITEMCODE", ITEMCODE }, { "ITEMName", ITEMName },
                { "VENCode", VENCode }, { "VENName", VENName }, { "INVSTD", INVSTD } };
            Filter(ref where, ps, q, "PURCHUG", "PURCHUGName");
            Filter(ref where, ps, q, "InvType", "InvType", false);
            Filter(ref where, ps, q, "PURCHUGCODE", "PURCHUG", false);
            Filter(ref where, ps, q, "ITEMCODE", "ITEMCODE");
            Filter(ref where, ps, q, "ITEMName", "ITEMNAME");
            Filter(ref where, ps, q, "VENCode", "VENDORCODE");
            Filter(ref where, ps, q, "VENName", "VENNAME");
            Filter(ref where, ps, q, "INVSTD", "INVSTD");
            DateTime day;
            if (DateTime.TryParse(CREATETIME, out day))
            {
                where += " AND CREATETIME >= @Day AND CREATETIME < @NextDay";
                ps.Add(P("@Day", day.Date));
                ps.Add(P("@NextDay", day.Date.AddDays(1)));
            }
            return Table("SELECT " + ArticleCols + " FROM ICSPriceArticle WHERE WorkPoint = @WorkPoint" + where + " ORDER BY PURCHUG, ITEMCODE", ps.ToArray());
        }
    }
}
