using AlviZo.Data.Extensions;
using AlviZo.Domain.Entity.SystemManage;
using System.Data;
using System.Data.SqlClient;

namespace AlviZo.Application.SystemManage
{
    /// <summary>
    /// 客户(Sys_Customer)
    /// </summary>
    public class CustomerApp
    {
        /// <summary>
        /// keyValue: 客户 ID 或客户编码(页面的客户下拉以编码为值)
        /// </summary>
        public CustomerEntity GetForm(string keyValue)
        {
            DataRow dr = "SELECT F_Id, F_CusCode, F_CusName FROM Sys_Customer WHERE F_Id = @F_Id OR F_CusCode = @F_Id".GetDataRowBySql(new SqlParameter("@F_Id", keyValue ?? ""));
            return dr == null ? null : new CustomerEntity { F_Id = dr["F_Id"].ToString(), F_CusCode = dr["F_CusCode"].ToString(), F_CusName = dr["F_CusName"].ToString() };
        }
    }
}
