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
    /// 门户公告(ICSSrmportAlnotice), 以及从 U8 导入采购订单与委外订单(ImportOrder).
    /// </summary>
    public class ICSSrmportAlnoticeApp
    {
        private const string Columns = "SELECT a.NoticeID, a.NoticeTitle, a.NoticeContent, a.NoticeType, t.F_ItemName AS NoticeTypeName, a.MUSERName, a.MTIME FROM ICSSrmportAlnotice a"
            + " LEFT JOIN (SELECT d.F_ItemCode, d.F_ItemName FROM Sys_SRM_ItemsDetail d INNER JOIN Sys_SRM_Items i ON d.F_ItemId = i.F_Id WHERE i.F_EnCode = 'NOTICETYPE') t ON a.NoticeType = t.F_ItemCode";

        private static string WorkPoint()
        {
            return OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
        }

        public DataTable GetGridJson(string queryJson, ref Pagination pagination)
        {
            JObject q = string.IsNullOrEmpty(queryJson) ? new JObject() : JObject.Parse(queryJson);
            var ps = new List<SqlParameter> { new SqlParameter("@WorkPoint", WorkPoint()) };
            string sql = Columns + " WHERE a.WorkPoint = @WorkPoint";
            if (!string.IsNullOrEmpty((string)q["NoticeTitle"]))
            {
                sql += " AND a.NoticeTitle LIKE @Title";
                ps.Add(new SqlParameter("@Title", "%" + (string)q["NoticeTitle"] + "%"));
            }
            if (!string.IsNullOrEmpty((string)q["NoticeType"]))
            {
                sql += " AND a.NoticeType = @Type";
                ps.Add(new SqlParameter("@Type", (string)q["NoticeType"]));
            }
            return Paging.GetPage(sql, "MTIME DESC", ps, ref pagination);
        }

        /// <summary>公告类型: 数据字典 NOTICETYPE</summary>
        public DataTable GetNOTICETYPE()
        {
            return SqlHelper.GetDataTableBySql(@"SELECT d.F_ItemCode AS Code, d.F_ItemName AS Name FROM Sys_SRM_ItemsDetail d INNER JOIN Sys_SRM_Items i ON d.F_ItemId = i.F_Id
                WHERE i.F_EnCode = 'NOTICETYPE' ORDER BY d.F_ItemCode");
        }

        /// <summary>keyValue: {NoticeTitle, NoticeContent, NoticeType}; ID 为空时新增, 否则修改该公告</summary>
        public void SubmitSrmportAlnotice(string keyValue, string ID)
        {
            JObject obj = JObject.Parse(keyValue);
            string title = (string)obj["NoticeTitle"];
            if (string.IsNullOrWhiteSpace(title))
                throw new Exception("公告标题不能为空！");
            var op = OperatorProvider.Provider.GetCurrent();
            string sql = string.IsNullOrEmpty(ID)
                ? @"INSERT INTO ICSSrmportAlnotice (NoticeID, NoticeTitle, NoticeContent, NoticeType, MUSER, MUSERName, MTIME, WorkPoint)
                    VALUES (@NoticeID, @NoticeTitle, @NoticeContent, @NoticeType, @MUSER, @MUSERName, GETDATE(), @WorkPoint)"
                : @"UPDATE ICSSrmportAlnotice SET NoticeTitle = @NoticeTitle, NoticeContent = @NoticeContent, NoticeType = @NoticeType, MUSER = @MUSER, MUSERName = @MUSERName, MTIME = GETDATE()
                    WHERE NoticeID = @NoticeID AND WorkPoint = @WorkPoint";
            int count = SqlHelper.ExecuteNonQuery(sql,
                new SqlParameter("@NoticeID", string.IsNullOrEmpty(ID) ? Guid.NewGuid().ToString() : ID), new SqlParameter("@NoticeTitle", title),
                new SqlParameter("@NoticeContent", (string)obj["NoticeContent"] ?? ""), new SqlParameter("@NoticeType", (string)obj["NoticeType"] ?? ""),
                new SqlParameter("@MUSER", op.UserCode), new SqlParameter("@MUSERName", op.UserName), new SqlParameter("@WorkPoint", WorkPoint()));
            if (count == 0)
                throw new Exception("公告不存在！");
        }

        /// <summary>keyValue: 公告 ID 的 JSON 数组</summary>
        public string DeleteSrmportAlnotice(string keyValue)
        {
            try
            {
                foreach (string id in JArray.Parse(keyValue))
                    SqlHelper.ExecuteNonQuery("DELETE FROM ICSSrmportAlnotice WHERE NoticeID = @NoticeID", new SqlParameter("@NoticeID", id));
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        public DataTable ICSSrmportAlnoticeByCreate(string NoticeID)
        {
            return SqlHelper.GetDataTableBySql(Columns + " WHERE a.NoticeID = @NoticeID", new SqlParameter("@NoticeID", NoticeID ?? ""));
        }

        /// <summary>
        /// 从当前工作点的 U8 数据库导入还没有的采购订单行(PO_Pomain/PO_Podetails)与委外订单行(OM_MOMain/OM_MODetails), 状态为未发布.
        /// </summary>
        public void ImportOrder()
        {
            var op = OperatorProvider.Provider.GetCurrent();
            string workPoint = op.Location.TrimEnd(',');
            string db = SqlHelper.GetItemsDetails("ERP001", workPoint);
            if (db == "")
                throw new Exception("未配置 ERP 数据库！");
            Func<SqlParameter[]> ps = () => new[] { new SqlParameter("@MUSER", op.UserCode), new SqlParameter("@MUSERName", op.UserName), new SqlParameter("@WorkPoint", workPoint) };
            SqlHelper.ExecuteNonQuery(@"INSERT INTO ICSPurchaseOrder (ID, POCode, Sequence, VenCode, InvCode, Quantity, UnitPrice, PlanArriveDate, Status, PODetailID, CreatePerson, CreateDateTime, MUSER, MUSERName, MTIME, WorkPoint)
                SELECT NEWID(), m.cPOID, CAST(d.ivouchrowno AS NVARCHAR(10)), m.cVenCode, d.cInvCode, d.iQuantity, d.iUnitPrice, d.dArriveDate, '1', d.ID, m.cMaker, m.dPODate, @MUSER, @MUSERName, GETDATE(), @WorkPoint
                FROM " + db + ".dbo.PO_Pomain m INNER JOIN " + db + @".dbo.PO_Podetails d ON m.POID = d.POID
                WHERE NOT EXISTS (SELECT 1 FROM ICSPurchaseOrder p WHERE p.PODetailID = d.ID AND p.WorkPoint = @WorkPoint)", ps());
            SqlHelper.ExecuteNonQuery(@"INSERT INTO ICSOutsourcingOrder (ID, OOCode, Sequence, VenCode, InvCode, Quantity, UnitPrice, PlanArriveDate, Status, OODetailID, CreatePerson, CreateDateTime, MUSER, MUSERName, MTIME, WorkPoint)
                SELECT NEWID(), m.cCode, CAST(d.ivouchrowno AS NVARCHAR(10)), m.cVenCode, d.cInvCode, d.iQuantity, d.iUnitPrice, d.dArriveDate, '1', d.MODetailsID, m.cMaker, m.dDate, @MUSER, @MUSERName, GETDATE(), @WorkPoint
                FROM " + db + ".dbo.OM_MOMain m INNER JOIN " + db + @".dbo.OM_MODetails d ON m.MOID = d.MOID
                WHERE NOT EXISTS (SELECT 1 FROM ICSOutsourcingOrder p WHERE p.OODetailID = d.MODetailsID AND p.WorkPoint = @WorkPoint)", ps());
        }
    }
}
