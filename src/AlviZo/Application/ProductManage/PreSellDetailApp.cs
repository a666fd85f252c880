using AlviZo.Code;
using AlviZo.Data.Extensions;
using AlviZo.Domain.Entity.ProductManage;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace AlviZo.Application.ProductManage
{
    /// <summary>
    /// 预售单明细(ICSProductPreSellDetail)
    /// </summary>
    public class PreSellDetailApp
    {
        public DataTable GetList2(string presellId, string keyword)
        {
            return SqlHelper.GetDataTableBySql(@"SELECT b.F_Id, b.Product_Id, b.Product_SN, p.ProductName, p.Spec, p.Amount, b.PreSellTime, b.Status
                                                 FROM ICSProductPreSellDetail b LEFT JOIN ICSProduct p ON p.F_Id = b.Product_Id
                                                 WHERE b.PreSell_Id = @PreSell_Id AND b.Product_SN LIKE @keyword ORDER BY b.Product_SN",
                new SqlParameter("@PreSell_Id", presellId ?? ""), new SqlParameter("@keyword", "%" + keyword + "%"));
        }

        /// <summary>
        /// 传给 U8 的预售单行; quotedIds 为 'id1','id2' 形式的预售单 ID 列表
        /// </summary>
        public DataTable GetListForWebService(string quotedIds)
        {
            var ps = new List<SqlParameter>();
            var ids = quotedIds.Split(',').Select(s => s.Trim()).Where(s => s.Length >= 2).Select(s => s.Substring(1, s.Length - 2).Replace("''", "'"));
            return SqlHelper.GetDataTableBySql(@"SELECT a.PreSellNo, c.F_CusCode, u.F_Account AS UserCode, b.Product_SN AS ProductSN, p.Amount
                                                 FROM ICSProductPreSell a
                                                 JOIN ICSProductPreSellDetail b ON b.PreSell_Id = a.F_Id
                                                 LEFT JOIN ICSProduct p ON p.F_Id = b.Product_Id
                                                 LEFT JOIN Sys_Customer c ON c.F_Id = a.CustomerId
                                                 LEFT JOIN sys_SRM_User u ON u.F_Id = a.F_CreatorUserId
                                                 WHERE a.F_Id IN (" + ProductRows.InList(ids, "id", ps) + ") ORDER BY a.PreSellNo, b.Product_SN", ps.ToArray());
        }

        public ICSProductPreSellDetailEntity GetForm(string keyValue)
        {
            return ProductRows.First<ICSProductPreSellDetailEntity>("SELECT * FROM ICSProductPreSellDetail WHERE F_Id = @F_Id", new SqlParameter("@F_Id", keyValue ?? ""));
        }

        /// <summary>
        /// 删除明细, 产品按实体解锁并写回数量
        /// </summary>
        public void DeleteForm(string[] ids, List<ICSProductEntity> products)
        {
            ProductRows.InTransaction((conn, tran) =>
            {
                foreach (string id in ids)
                    ProductRows.Execute(conn, tran, "DELETE FROM ICSProductPreSellDetail WHERE F_Id = @F_Id", new SqlParameter("@F_Id", id));
                foreach (var p in products)
                    ProductRows.Execute(conn, tran, "UPDATE ICSProduct SET IsLock = @IsLock, InvQty = @InvQty WHERE F_Id = @F_Id",
                        new SqlParameter("@IsLock", p.IsLock ?? false), new SqlParameter("@InvQty", ProductRows.Value(p.InvQty)), new SqlParameter("@F_Id", p.F_Id ?? ""));
            });
        }

        /// <summary>
        /// U8 销售订单表体(U8 数据库 SO_SODetails), keyValue 为表头 ID
        /// </summary>
        public DataTable GetSODetails(string keyValue)
        {
            string db = SqlHelper.GetItemsDetails("ERP001", OperatorProvider.Provider.GetCurrent().Location);
            return SqlHelper.GetDataTableBySql("SELECT ID, cSOCode, cInvCode, iQuantity, iTaxUnitPrice, iSum FROM " + db + ".dbo.SO_SODetails WHERE ID = @ID ORDER BY cInvCode",
                new SqlParameter("@ID", keyValue ?? ""));
        }
    }
}
