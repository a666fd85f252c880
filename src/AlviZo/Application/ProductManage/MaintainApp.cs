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
    /// 产品维护(ICSProduct): 锁定(IsLock)的产品已被预售.
    /// </summary>
    public class MaintainApp
    {
        private const string Columns = "SELECT F_Id, ProductSN, ProductName, Spec, Amount, InvQty, IsLock, F_Location, F_CreatorTime FROM ICSProduct";

        private DataTable List(Pagination pagination, string queryJson, string where)
        {
            return ProductRows.KeywordPage(Columns + " WHERE " + where, "ProductSN LIKE @keyword OR ProductName LIKE @keyword", "ProductSN", queryJson, pagination);
        }

        public IEnumerable<ICSProductEntity> GetList(Pagination pagination, string queryJson)
        {
            return ProductRows.ToList<ICSProductEntity>(List(pagination, queryJson, "1 = 1"));
        }

        /// <summary>
        /// 可预售(未锁定)的产品
        /// </summary>
        public DataTable GetListPS(Pagination pagination, string queryJson)
        {
            return List(pagination, queryJson, "(IsLock IS NULL OR IsLock = 0)");
        }

        public DataTable GetList2All()
        {
            return SqlHelper.GetDataTableBySql(Columns + " ORDER BY ProductSN");
        }

        public ICSProductEntity GetForm(string keyValue)
        {
            return ProductRows.First<ICSProductEntity>(Columns + " WHERE F_Id = @F_Id", new SqlParameter("@F_Id", keyValue ?? ""));
        }

        public void SubmitForm(ICSProductEntity entity, string keyValue)
        {
            bool isNew = string.IsNullOrEmpty(keyValue);
            string sql = isNew
                ? @"INSERT INTO ICSProduct (F_Id, ProductSN, ProductName, Spec, Amount, InvQty, IsLock, F_Location, F_CreatorTime)
                    VALUES (@F_Id, @ProductSN, @ProductName, @Spec, @Amount, @InvQty, 0, @F_Location, GETDATE())"
                : "UPDATE ICSProduct SET ProductSN = @ProductSN, ProductName = @ProductName, Spec = @Spec, Amount = @Amount, InvQty = @InvQty WHERE F_Id = @F_Id";
            SqlHelper.ExecuteNonQuery(sql, new SqlParameter("@F_Id", isNew ? Guid.NewGuid().ToString() : keyValue),
                new SqlParameter("@ProductSN", entity.ProductSN ?? ""), new SqlParameter("@ProductName", entity.ProductName ?? ""),
                new SqlParameter("@Spec", entity.Spec ?? ""), new SqlParameter("@Amount", ProductRows.Value(entity.Amount)),
                new SqlParameter("@InvQty", entity.InvQty ?? 1), new SqlParameter("@F_Location", OperatorProvider.Provider.GetCurrent().Location));
        }

        public void DeleteForm(string keyValue)
        {
            SqlHelper.ExecuteNonQuery("DELETE FROM ICSProduct WHERE F_Id = @F_Id", new SqlParameter("@F_Id", keyValue ?? ""));
        }

        /// <summary>
        /// 按实体的 IsLock 锁定或解锁产品
        /// </summary>
        public void PrsSell(List<ICSProductEntity> products)
        {
            foreach (var p in products)
                SqlHelper.ExecuteNonQuery("UPDATE ICSProduct SET IsLock = @IsLock WHERE F_Id = @F_Id",
                    new SqlParameter("@IsLock", p.IsLock ?? false), new SqlParameter("@F_Id", p.F_Id ?? ""));
        }
    }
}
