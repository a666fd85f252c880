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
    /// 供应链单价调整――列启停(ICSColumnEnable): 按工作点列出、新增、修改、删除.
    /// </summary>
    public class ColumnEnable
    {
        public DataTable GetGridJson(string queryJson, ref Pagination pagination)
        {
            JObject q = string.IsNullOrEmpty(queryJson) ? new JObject() : JObject.Parse(queryJson);
            var ps = new List<SqlParameter> { new SqlParameter("@WorkPoint", OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',')) };
            string sql = "SELECT ID, TableCode, ColCode, ColName, Enable, MUSERName, MTIME FROM ICSColumnEnable WHERE WorkPoint = @WorkPoint";
            foreach (string f in new[] { "TableCode", "ColCode", "ColName" })
            {
                if (string.IsNullOrEmpty((string)q[f])) continue;
                sql += " AND " + f + " LIKE @" + f;
                ps.Add(new SqlParameter("@" + f, "%" + (string)q[f] + "%"));
            }
            return Paging.GetPage(sql, "TableCode, ColCode", ps, ref pagination);
        }

        /// <summary>keyValue: {ID, TableCode, ColCode, ColName, Enable}; 同一表中列代码不可重复</summary>
        private string Save(string keyValue, bool insert)
        {
            JObject obj = JObject.Parse(keyValue);
            var op = OperatorProvider.Provider.GetCurrent();
            string id = insert ? Guid.NewGuid().ToString() : (string)obj["ID"] ?? "";
            Func<SqlParameter[]> ps = () => new[]
            {
                new SqlParameter("@ID", id), new SqlParameter("@TableCode", (string)obj["TableCode"] ?? ""), new SqlParameter("@ColCode", (string)obj["ColCode"] ?? ""),
                new SqlParameter("@ColName", (string)obj["ColName"] ?? ""), new SqlParameter("@Enable", (string)obj["Enable"] ?? "1"),
                new SqlParameter("@MUSER", op.UserCode), new SqlParameter("@MUSERName", op.UserName), new SqlParameter("@WorkPoint", op.Location.TrimEnd(','))
            };
            if ((string)obj["ColCode"] == null || ((string)obj["ColCode"]).Trim() == "")
                return "列代码不能为空！";
            object dup = SqlHelper.GetDataTableBySql("SELECT COUNT(*) FROM ICSColumnEnable WHERE TableCode = @TableCode AND ColCode = @ColCode AND WorkPoint = @WorkPoint AND ID <> @ID", ps()).Rows[0][0];
            if (Convert.ToInt32(dup) > 0)
                return "列代码已存在！";
            string sql = insert
                ? @"INSERT INTO ICSColumnEnable (ID, TableCode, ColCode, ColName, Enable, MUSER, MUSERName, MTIME, WorkPoint)
                    VALUES (@ID, @TableCode, @ColCode, @ColName, @Enable, @MUSER, @MUSERName, GETDATE(), @WorkPoint)"
                : @"UPDATE ICSColumnEnable SET TableCode = @TableCode, ColCode = @ColCode, ColName = @ColName, Enable = @Enable, MUSER = @MUSER, MUSERName = @MUSERName, MTIME = GETDATE()
                    WHERE ID = @ID AND WorkPoint = @WorkPoint";
            return SqlHelper.ExecuteNonQuery(sql, ps()) > 0 ? "" : "数据不存在！";
        }

        public string UpdateICSColumnEnable(string keyValue)
        {
            return Save(keyValue, false);
        }

        public string InsertICSColumnEnable(string keyValue)
        {
            return Save(keyValue, true);
        }

        /// <summary>keyValue: ID 的 JSON 数组</summary>
        public string DeleteICSColumnEnable(string keyValue)
        {
            foreach (string id in JArray.Parse(keyValue))
                SqlHelper.ExecuteNonQuery("DELETE FROM ICSColumnEnable WHERE ID = @ID", new SqlParameter("@ID", id));
            return "";
        }
    }
}
