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
    /// 预售单(ICSProductPreSell): 新建/追加明细并锁定产品, 确认/取消确认, U8 销售订单查看.
    /// </summary>
    public class PreSellApp
    {
        private const string Columns = "SELECT F_Id, PreSellNo, CustomerId, CustomerName, IsConfirm, ConfirmUserId, ConfirmTime, F_CreatorUserId, F_CreatorTime, F_Location FROM ICSProductPreSell";

        public List<ICSProductPreSellEntity> GetList(string keyword)
        {
            return ProductRows.ToList<ICSProductPreSellEntity>(SqlHelper.GetDataTableBySql(Columns + " WHERE PreSellNo LIKE @keyword ORDER BY PreSellNo",
                new SqlParameter("@keyword", "%" + keyword + "%")));
        }

        /// <summary>
        /// keyword: 预售单号, keyword2: 客户
        /// </summary>
        public DataTable GetListZS(Pagination pagination, string keyword, string keyword2)
        {
            var ps = new List<SqlParameter> { new SqlParameter("@keyword", "%" + keyword + "%"), new SqlParameter("@keyword2", "%" + keyword2 + "%") };
            string sql = Columns + " WHERE PreSellNo LIKE @keyword AND ISNULL(CustomerName, '') LIKE @keyword2";
            return Paging.GetPage(sql, "PreSellNo", ps, ref pagination);
        }

        /// <summary>
        /// 以 prefix 开头的最大预售单号, 没有时为空
        /// </summary>
        public string GetOrderNo(string prefix)
        {
            DataRow dr = "SELECT TOP 1 PreSellNo FROM ICSProductPreSell WHERE PreSellNo LIKE @prefix ORDER BY PreSellNo DESC".GetDataRowBySql(new SqlParameter("@prefix", prefix + "%"));
            return dr == null ? "" : dr[0].ToString();
        }

        /// <summary>
        /// pre 为 null 时明细追加到已有预售单; 明细中的产品一并锁定
        /// </summary>
        public void SubmitForm(List<ICSProductEntity> products, ICSProductPreSellEntity pre, List<ICSProductPreSellDetailEntity> pres)
        {
            ProductRows.InTransaction((conn, tran) =>
            {
                if (pre != null)
                    ProductRows.Execute(conn, tran, @"INSERT INTO ICSProductPreSell (F_Id, PreSellNo, CustomerId, CustomerName, IsConfirm, F_CreatorUserId, F_CreatorTime, F_Location)
                                                      VALUES (@F_Id, @PreSellNo, @CustomerId, @CustomerName, 0, @F_CreatorUserId, @F_CreatorTime, @F_Location)",
                        new SqlParameter("@F_Id", pre.F_Id), new SqlParameter("@PreSellNo", pre.PreSellNo ?? ""), new SqlParameter("@CustomerId", pre.CustomerId),
                        new SqlParameter("@CustomerName", pre.CustomerName ?? ""), new SqlParameter("@F_CreatorUserId", pre.F_CreatorUserId),
                        new SqlParameter("@F_CreatorTime", pre.F_CreatorTime), new SqlParameter("@F_Location", pre.F_Location ?? ""));
                foreach (var d in pres)
                    ProductRows.Execute(conn, tran, @"INSERT INTO ICSProductPreSellDetail (F_Id, PreSell_Id, Product_Id, Product_SN, PreSellTime, Status, F_CreatorUserId, F_CreatorTime)
                                                      VALUES (@F_Id, @PreSell_Id, @Product_Id, @Product_SN, @PreSellTime, @Status, @F_CreatorUserId, @F_CreatorTime)",
                        new SqlParameter("@F_Id", Common.GuId()), new SqlParameter("@PreSell_Id", d.PreSell_Id ?? ""), new SqlParameter("@Product_Id", d.Product_Id),
                        new SqlParameter("@Product_SN", d.Product_SN ?? ""), new SqlParameter("@PreSellTime", ProductRows.Value(d.PreSellTime)),
                        new SqlParameter("@Status", d.Status ?? 1), new SqlParameter("@F_CreatorUserId", d.F_CreatorUserId ?? ""),
                        new SqlParameter("@F_CreatorTime", ProductRows.Value(d.F_CreatorTime)));
                foreach (var p in products)
                    ProductRows.Execute(conn, tran, "UPDATE ICSProduct SET IsLock = 1 WHERE F_Id = @F_Id", new SqlParameter("@F_Id", p.F_Id));
            });
        }

        /// <summary>
        /// 预售单有效天数, 按当前工作点取自数据字典
        /// </summary>
        public string GetExpiredDays(string key)
        {
            return SqlHelper.GetItemsDetails(key, OperatorProvider.Provider.GetCurrent().Location);
        }

        public List<string> GetProductID(string presellId)
        {
            DataTable dt = SqlHelper.GetDataTableBySql("SELECT Product_Id FROM ICSProductPreSellDetail WHERE PreSell_Id = @PreSell_Id", new SqlParameter("@PreSell_Id", presellId ?? ""));
            return dt.Rows.Count == 0 ? null : dt.Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToList();
        }

        /// <summary>
        /// 确认: 写确认人、确认时间并锁定产品
        /// </summary>
        public void UpdateForm(List<ICSProductPreSellEntity> pre, List<ICSProductEntity> products, string keyValue)
        {
            UpdateFormC(pre, products);
        }

        /// <summary>
        /// 按实体更新确认状态与产品锁定
        /// </summary>
        public void UpdateFormC(List<ICSProductPreSellEntity> pre, List<ICSProductEntity> products)
        {
            ProductRows.InTransaction((conn, tran) =>
            {
                foreach (var p in pre)
                    ProductRows.Execute(conn, tran, "UPDATE ICSProductPreSell SET IsConfirm = @IsConfirm, ConfirmUserId = @ConfirmUserId, ConfirmTime = @ConfirmTime WHERE F_Id = @F_Id",
                        new SqlParameter("@IsConfirm", p.IsConfirm), new SqlParameter("@ConfirmUserId", ProductRows.Value(p.ConfirmUserId)),
                        new SqlParameter("@ConfirmTime", ProductRows.Value(p.ConfirmTime)), new SqlParameter("@F_Id", p.F_Id ?? ""));
                foreach (var p in products)
                    ProductRows.Execute(conn, tran, "UPDATE ICSProduct SET IsLock = @IsLock WHERE F_Id = @F_Id",
                        new SqlParameter("@IsLock", p.IsLock ?? false), new SqlParameter("@F_Id", p.F_Id ?? ""));
            });
        }

        /// <summary>
        /// 明细 ID 所属预售单的单号
        /// </summary>
        public string GetPreSellNo(string id)
        {
            DataRow dr = @"SELECT a.PreSellNo FROM ICSProductPreSell a JOIN ICSProductPreSellDetail b ON b.PreSell_Id = a.F_Id WHERE b.F_Id = @F_Id"
                .GetDataRowBySql(new SqlParameter("@F_Id", id ?? ""));
            return dr == null ? "" : dr[0].ToString();
        }

        /// <summary>
        /// 删除预售单及其明细, 明细中的产品解锁
        /// </summary>
        public void DeleteForm(string keyValue)
        {
            ProductRows.InTransaction((conn, tran) =>
            {
                var id = new SqlParameter("@F_Id", keyValue ?? "");
                ProductRows.Execute(conn, tran, @"UPDATE ICSProduct SET IsLock = 0 WHERE F_Id IN (SELECT Product_Id FROM ICSProductPreSellDetail WHERE PreSell_Id = @F_Id);
                                                  DELETE FROM ICSProductPreSellDetail WHERE PreSell_Id = @F_Id;
                                                  DELETE FROM ICSProductPreSell WHERE F_Id = @F_Id", id);
            });
        }

        /// <summary>
        /// U8 销售订单表头(U8 数据库 SO_SOMain)
        /// </summary>
        public DataTable GetSOMain(string keyword)
        {
            string db = SqlHelper.GetItemsDetails("ERP001", OperatorProvider.Provider.GetCurrent().Location);
            return SqlHelper.GetDataTableBySql("SELECT ID, cSOCode, dDate, cCusCode, cMaker FROM " + db + ".dbo.SO_SOMain WHERE cSOCode LIKE @keyword ORDER BY cSOCode",
                new SqlParameter("@keyword", "%" + keyword + "%"));
        }
    }
}
