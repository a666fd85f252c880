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
    /// 采购组(ICSPURCHUG): 按工作点保存、查询、删除.
    /// </summary>
    public class PurchugApp
    {
        /// <summary>keyValue: {PURCHUGCODE, PURCHUGNAME, PURCHUGCONECT}; 代码已存在则修改</summary>
        public void SubmitPURCHUGCODE(string keyValue)
        {
            JObject obj = JObject.Parse(keyValue);
            string code = ((string)obj["PURCHUGCODE"] ?? "").Trim();
            if (code == "")
                throw new Exception("采购组代码不能为空！");
            var op = OperatorProvider.Provider.GetCurrent();
            Func<SqlParameter[]> ps = () => new[]
            {
                new SqlParameter("@ID", Guid.NewGuid().ToString()), new SqlParameter("@Code", code),
                new SqlParameter("@Name", (string)obj["PURCHUGNAME"] ?? ""), new SqlParameter("@Conect", (string)obj["PURCHUGCONECT"] ?? ""),
                new SqlParameter("@MUSER", op.UserCode), new SqlParameter("@MUSERName", op.UserName), new SqlParameter("@WorkPoint", op.Location.TrimEnd(','))
            };
            int count = SqlHelper.ExecuteNonQuery(@"UPDATE ICSPURCHUG SET PURCHUGNAME = @Name, PURCHUGCONECT = @Conect, MUSER = @MUSER, MUSERName = @MUSERName, MTIME = GETDATE()
                WHERE PURCHUGCODE = @Code AND WorkPoint = @WorkPoint", ps());
            if (count == 0)
                SqlHelper.ExecuteNonQuery(@"INSERT INTO ICSPURCHUG (ID, PURCHUGCODE, PURCHUGNAME, PURCHUGCONECT, MUSER, MUSERName, MTIME, WorkPoint)
                    VALUES (@ID, @Code, @Name, @Conect, @MUSER, @MUSERName, GETDATE(), @WorkPoint)", ps());
        }

        public DataRow GetPurchug(string PURCHUGCODE, string WorkPoint)
        {
            DataRow dr = "SELECT PURCHUGCODE, PURCHUGNAME, PURCHUGCONECT, WorkPoint FROM ICSPURCHUG WHERE PURCHUGCODE = @Code AND WorkPoint = @WorkPoint".GetDataRowBySql(
                new SqlParameter("@Code", PURCHUGCODE ?? ""),
                new SqlParameter("@WorkPoint", (string.IsNullOrEmpty(WorkPoint) ? OperatorProvider.Provider.GetCurrent().Location : WorkPoint).TrimEnd(',')));
            if (dr == null)
                throw new Exception("采购组不存在！");
            return dr;
        }

        /// <summary>keyValue: 采购组代码逗号列表</summary>
        public string DeletePurchug(string keyValue, string WorkPoint)
        {
            var ps = new List<SqlParameter> { new SqlParameter("@WorkPoint", (string.IsNullOrEmpty(WorkPoint) ? OperatorProvider.Provider.GetCurrent().Location : WorkPoint).TrimEnd(',')) };
            int count = SqlHelper.ExecuteNonQuery("DELETE FROM ICSPURCHUG WHERE WorkPoint = @WorkPoint AND PURCHUGCODE IN (" + OrderQuery.InList(keyValue, "Code", ps) + ")", ps.ToArray());
            return count > 0 ? "" : "采购组不存在！";
        }
    }
}
