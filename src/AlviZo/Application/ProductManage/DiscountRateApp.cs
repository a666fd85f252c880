using AlviZo.Code;
using AlviZo.Data.Extensions;
using AlviZo.Domain.Entity.ProductManage;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace AlviZo.Application.ProductManage
{
    /// <summary>
    /// 客户折扣率(有客户, WHType 10=C 12=P)与 Rapaport 价格表(无客户), 同存于 ICSDiscountRate.
    /// </summary>
    public class DiscountRateApp
    {
        private const string Columns = "SELECT a.F_Id, a.CusCode, c.F_CusName, a.StartValue, a.EndValue, a.WHType, a.Discount FROM ICSDiscountRate a LEFT JOIN Sys_Customer c ON c.F_CusCode = a.CusCode";

        private DataTable List(Pagination pagination, string queryJson, string where)
        {
            return ProductRows.KeywordPage(Columns + " WHERE " + where, "a.CusCode LIKE @keyword OR c.F_CusName LIKE @keyword OR a.WHType LIKE @keyword", "CusCode, WHType, StartValue", queryJson, pagination);
        }

        public DataTable GetList(Pagination pagination, string queryJson)
        {
            return List(pagination, queryJson, "ISNULL(a.CusCode, '') <> ''");
        }

        public DataTable GetList2(Pagination pagination, string queryJson)
        {
            return List(pagination, queryJson, "ISNULL(a.CusCode, '') = ''");
        }

        public DataTable GetListForCustomer()
        {
            return SqlHelper.GetDataTableBySql("SELECT F_CusCode, F_CusName FROM Sys_Customer ORDER BY F_CusCode");
        }

        public ICSDiscountRateEntity GetForm(string keyValue)
        {
            return ProductRows.First<ICSDiscountRateEntity>("SELECT * FROM ICSDiscountRate WHERE F_Id = @F_Id", new SqlParameter("@F_Id", keyValue ?? ""));
        }

        /// <summary>
        /// 一个客户的全部区间: 替换该客户已有的折扣率
        /// </summary>
        public void SubmitForm(List<ICSDiscountRateEntity> list, string keyValue)
        {
            ProductRows.InTransaction((conn, tran) =>
            {
                ProductRows.Execute(conn, tran, "DELETE FROM ICSDiscountRate WHERE CusCode = @CusCode", new SqlParameter("@CusCode", list[0].CusCode ?? ""));
                foreach (var entity in list)
                    ProductRows.Execute(conn, tran, InsertSql, Parameters(entity, Guid.NewGuid().ToString()));
            });
        }

        public void SubmitForm(ICSDiscountRateEntity entity, string keyValue)
        {
            bool isNew = string.IsNullOrEmpty(keyValue);
            SqlHelper.ExecuteNonQuery(isNew ? InsertSql
                : "UPDATE ICSDiscountRate SET CusCode = @CusCode, StartValue = @StartValue, EndValue = @EndValue, WHType = @WHType, Discount = @Discount WHERE F_Id = @F_Id",
                Parameters(entity, isNew ? Guid.NewGuid().ToString() : keyValue));
        }

        private const string InsertSql = "INSERT INTO ICSDiscountRate (F_Id, CusCode, StartValue, EndValue, WHType, Discount) VALUES (@F_Id, @CusCode, @StartValue, @EndValue, @WHType, @Discount)";

        private static SqlParameter[] Parameters(ICSDiscountRateEntity e, string id)
        {
            return new[]
            {
                new SqlParameter("@F_Id", id), new SqlParameter("@CusCode", e.CusCode ?? ""),
                new SqlParameter("@StartValue", ProductRows.Value(e.StartValue)), new SqlParameter("@EndValue", ProductRows.Value(e.EndValue)),
                new SqlParameter("@WHType", e.WHType ?? ""), new SqlParameter("@Discount", ProductRows.Value(e.Discount))
            };
        }

        public void DeleteForm(string keyValue)
        {
            SqlHelper.ExecuteNonQuery("DELETE FROM ICSDiscountRate WHERE F_Id = @F_Id", new SqlParameter("@F_Id", keyValue ?? ""));
        }
    }
}
