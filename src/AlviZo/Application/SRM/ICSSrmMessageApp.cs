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
    /// 站内消息(ICSSrmMessage): 按当前工作点查询、保存、删除.
    /// </summary>
    public class ICSSrmMessageApp
    {
        public DataTable GetGridJson(string queryJson, ref Pagination pagination)
        {
            JObject queryParam = string.IsNullOrEmpty(queryJson) ? new JObject() : JObject.Parse(queryJson);
            string where = " WHERE WorkPoint = @WorkPoint";
            var ps = new List<SqlParameter> { new SqlParameter("@WorkPoint", OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',')) };
            string title = (string)queryParam["MESSAGETITLE"];
            if (!string.IsNullOrEmpty(title))
            {
                where += " AND MESSAGETITLE LIKE @Title";
                ps.Add(new SqlParameter("@Title", "%" + title + "%"));
            }
            string sql = "SELECT MESSAGEID, MESSAGETITLE, MESSAGECONTENT, MUSER, MTIME FROM ICSSrmMessage" + where;
            return Paging.GetPage(sql, "MTIME DESC", ps, ref pagination);
        }

        /// <summary>
        /// keyValue: 消息 ID 的 JSON 数组; 返回空字符串表示成功
        /// </summary>
        public string DeleteICSSrmMessage(string keyValue)
        {
            try
            {
                foreach (string id in JArray.Parse(keyValue))
                {
                    SqlHelper.ExecuteNonQuery("DELETE FROM ICSSrmMessage WHERE MESSAGEID = @MESSAGEID", new SqlParameter("@MESSAGEID", id));
                }
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// keyValue: {MESSAGEID, MESSAGETITLE, MESSAGECONTENT}; MESSAGEID 为空时新增
        /// </summary>
        public void SaveDetail(string keyValue)
        {
            JObject obj = JObject.Parse(keyValue);
            string title = (string)obj["MESSAGETITLE"];
            if (string.IsNullOrWhiteSpace(title))
                throw new Exception("消息标题不能为空！");
            var op = OperatorProvider.Provider.GetCurrent();
            string id = (string)obj["MESSAGEID"];
            string sql = string.IsNullOrEmpty(id)
                ? @"INSERT INTO ICSSrmMessage (MESSAGEID, MESSAGETITLE, MESSAGECONTENT, MUSER, MTIME, WorkPoint)
                    VALUES (@MESSAGEID, @MESSAGETITLE, @MESSAGECONTENT, @MUSER, GETDATE(), @WorkPoint)"
                : @"UPDATE ICSSrmMessage SET MESSAGETITLE = @MESSAGETITLE, MESSAGECONTENT = @MESSAGECONTENT, MUSER = @MUSER, MTIME = GETDATE()
                    WHERE MESSAGEID = @MESSAGEID AND WorkPoint = @WorkPoint";
            int count = SqlHelper.ExecuteNonQuery(sql,
                new SqlParameter("@MESSAGEID", string.IsNullOrEmpty(id) ? Guid.NewGuid().ToString() : id),
                new SqlParameter("@MESSAGETITLE", title),
                new SqlParameter("@MESSAGECONTENT", (string)obj["MESSAGECONTENT"] ?? ""),
                new SqlParameter("@MUSER", op.UserName),
                new SqlParameter("@WorkPoint", op.Location.TrimEnd(',')));
            if (count == 0)
                throw new Exception("消息不存在！");
        }

        public DataTable ICSICSSrmMessageByCreate(string MESSAGEID)
        {
            return SqlHelper.GetDataTableBySql("SELECT MESSAGEID, MESSAGETITLE, MESSAGECONTENT, MUSER, MTIME FROM ICSSrmMessage WHERE MESSAGEID = @MESSAGEID",
                new SqlParameter("@MESSAGEID", MESSAGEID ?? ""));
        }
    }
}
