using AlviZo.Code;
using AlviZo.Data.Extensions;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;

namespace AlviZo.Application
{
    /// <summary>
    /// 供应商维护 PO/委外订单行: 到货日期(ArriveDate)与备注(VenRemark), 批量设到货日期, PO 行附件.
    /// </summary>
    public class POMaintenanceApp
    {
        public DataTable GetGridJson(string queryJson, ref Pagination pagination)
        {
            return OrderQuery.Heads(OrderQuery.PO, queryJson, ref pagination);
        }

        public DataTable GetGridJsonByMore(string queryJson, ref Pagination pagination)
        {
            return OrderQuery.Lines(OrderQuery.PO, OrderQuery.Parse(queryJson), ref pagination);
        }

        public DataTable GetGridJsonWeiWai(string queryJson, ref Pagination pagination)
        {
            return OrderQuery.Heads(OrderQuery.OO, queryJson, ref pagination);
        }

        public DataTable GetGridJsonWeiWaiByMore(string queryJson, ref Pagination pagination)
        {
            return OrderQuery.Lines(OrderQuery.OO, OrderQuery.Parse(queryJson), ref pagination);
        }

        /// <summary>queryJson: 订单号</summary>
        public DataTable GetSubGridJson(string queryJson, ref Pagination pagination, string WorkPoint)
        {
            return OrderQuery.LinesOf(OrderQuery.PO, queryJson, ref pagination);
        }

        public DataTable GetSubGridJsonByYL(string queryJson, ref Pagination pagination, string WorkPoint)
        {
            return OrderQuery.LinesOf(OrderQuery.PO, queryJson, ref pagination);
        }

        public DataTable GetSubGridJsonWeiWai(string queryJson, ref Pagination pagination, string WorkPoint)
        {
            return OrderQuery.LinesOf(OrderQuery.OO, queryJson, ref pagination);
        }

        /// <summary>rows: [{ID, ArriveDate, VenRemark}]; 返回错误信息, 空为成功</summary>
        private string Maintain(string table, JArray rows, ref int count)
        {
            var op = OrderQuery.Op();
            foreach (JObject row in rows)
            {
                DateTime date;
                if (!DateTime.TryParse((string)row["ArriveDate"], out date))
                    return "到货日期格式不正确！";
                string sql = "UPDATE " + table + @" SET ArriveDate = @ArriveDate, VenRemark = @VenRemark, MUSER = @MUSER, MUSERName = @MUSERName, MTIME = GETDATE()
                    WHERE ID = @ID AND WorkPoint = @WorkPoint AND (@VenCode = '' OR VenCode = @VenCode)";
                int n = SqlHelper.ExecuteNonQuery(sql, new SqlParameter("@ArriveDate", date), new SqlParameter("@VenRemark", (string)row["VenRemark"] ?? ""),
                    new SqlParameter("@MUSER", op.UserCode ?? ""), new SqlParameter("@MUSERName", op.UserName ?? ""), new SqlParameter("@ID", (string)row["ID"] ?? ""),
                    new SqlParameter("@WorkPoint", OrderQuery.Location()), new SqlParameter("@VenCode", op.VenCode ?? ""));
                if (n == 0)
                    return "未找到订单行！";
                count += n;
            }
            return "";
        }

        private string Maintain(string table, JArray rows)
        {
            int count = 0;
            return Maintain(table, rows, ref count);
        }

        /// <summary>keyValue: {ID, ArriveDate, VenRemark}</summary>
        public string SubmitPoMaintenance(string keyValue)
        {
            return Maintain(OrderQuery.PO, new JArray(JObject.Parse(keyValue)));
        }

        /// <summary>keyValue: [{ID, ArriveDate, VenRemark}, ...]</summary>
        public string MoreSubmitPoMaintenance(string keyValue)
        {
            return Maintain(OrderQuery.PO, JArray.Parse(keyValue));
        }

        public int SubmitPoMaintenanceByYL(string keyValue)
        {
            int count = 0;
            return Maintain(OrderQuery.PO, JArray.Parse(keyValue), ref count) == "" ? count : 0;
        }

        public string SubmitFormWeiWai(string keyValue)
        {
            return Maintain(OrderQuery.OO, new JArray(JObject.Parse(keyValue)));
        }

        public string MoreSubmitFormWeiWai(string keyValue)
        {
            return Maintain(OrderQuery.OO, JArray.Parse(keyValue));
        }

        /// <summary>POCodeRow: "订单号|行号," 列表; 返回改动的行数, 日期无效时 0</summary>
        private int Batch(string table, string POCodeRow, string ArriveDate)
        {
            DateTime date;
            if (!DateTime.TryParse(ArriveDate, out date))
                return 0;
            var op = OrderQuery.Op();
            int count = 0;
            foreach (string item in (POCodeRow ?? "").Split(','))
            {
                string[] parts = item.Split('|');
                if (parts.Length != 2) continue;
                count += SqlHelper.ExecuteNonQuery("UPDATE " + table + " SET ArriveDate = @ArriveDate, MUSER = @MUSER, MUSERName = @MUSERName, MTIME = GETDATE() WHERE "
                    + OrderQuery.Code(table) + " = @Code AND Sequence = @Sequence AND WorkPoint = @WorkPoint AND (@VenCode = '' OR VenCode = @VenCode)",
                    new SqlParameter("@ArriveDate", date), new SqlParameter("@MUSER", op.UserCode ?? ""), new SqlParameter("@MUSERName", op.UserName ?? ""),
                    new SqlParameter("@Code", parts[0].Trim()), new SqlParameter("@Sequence", parts[1].Trim()),
                    new SqlParameter("@WorkPoint", OrderQuery.Location()), new SqlParameter("@VenCode", op.VenCode ?? ""));
            }
            return count;
        }

        public int SubmitFormByBatch(string POCodeRow, string ArriveDate)
        {
            return Batch(OrderQuery.PO, POCodeRow, ArriveDate);
        }

        public int SubmitFormByBatchWeiWai(string POCodeRow, string ArriveDate)
        {
            return Batch(OrderQuery.OO, POCodeRow, ArriveDate);
        }

        /// <summary>记录 PO 行上传的附件; fileNames: "f1;f2;"</summary>
        public string UpLoadFile(string pocode, string sequence, string fileNames)
        {
            var op = OrderQuery.Op();
            foreach (string name in fileNames.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var key = new[] { new SqlParameter("@POCode", pocode), new SqlParameter("@Sequence", sequence), new SqlParameter("@FileName", name), new SqlParameter("@WorkPoint", OrderQuery.Location()) };
                SqlHelper.ExecuteNonQuery("DELETE FROM ICSPurchaseOrderFile WHERE POCode = @POCode AND Sequence = @Sequence AND FileName = @FileName AND WorkPoint = @WorkPoint", key);
                SqlHelper.ExecuteNonQuery(@"INSERT INTO ICSPurchaseOrderFile (ID, POCode, Sequence, FileName, MUSER, MUSERName, MTIME, WorkPoint)
                    VALUES (@ID, @POCode, @Sequence, @FileName, @MUSER, @MUSERName, GETDATE(), @WorkPoint)",
                    new SqlParameter("@ID", Guid.NewGuid().ToString()), new SqlParameter("@POCode", pocode), new SqlParameter("@Sequence", sequence),
                    new SqlParameter("@FileName", name), new SqlParameter("@MUSER", op.UserCode ?? ""), new SqlParameter("@MUSERName", op.UserName ?? ""),
                    new SqlParameter("@WorkPoint", OrderQuery.Location()));
            }
            return "";
        }

        public DataTable GetFileInfo(string POCode, string Sequence, ref Pagination pagination)
        {
            var ps = new List<SqlParameter>
            {
                new SqlParameter("@POCode", POCode ?? ""), new SqlParameter("@Sequence", Sequence ?? ""), new SqlParameter("@WorkPoint", OrderQuery.Location())
            };
            return Paging.GetPage("SELECT ID, POCode, Sequence, FileName, MUSERName, MTIME FROM ICSPurchaseOrderFile WHERE POCode = @POCode AND Sequence = @Sequence AND WorkPoint = @WorkPoint",
                "MTIME DESC", ps, ref pagination);
        }

        /// <summary>keyValue: 文件名列表 a','b; 删除记录与 folderPath 下的文件</summary>
        public string DeleteFileByCode(string keyValue, string POCode, string Sequence, string folderPath)
        {
            try
            {
                foreach (string name in keyValue.Split(new[] { "','" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    SqlHelper.ExecuteNonQuery("DELETE FROM ICSPurchaseOrderFile WHERE POCode = @POCode AND Sequence = @Sequence AND FileName = @FileName AND WorkPoint = @WorkPoint",
                        new SqlParameter("@POCode", POCode), new SqlParameter("@Sequence", Sequence), new SqlParameter("@FileName", name), new SqlParameter("@WorkPoint", OrderQuery.Location()));
                    string path = Path.Combine(folderPath, Path.GetFileName(name));
                    if (File.Exists(path))
                        File.Delete(path);
                }
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
