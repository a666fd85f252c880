using AlviZo.Code;
using AlviZo.Data.Extensions;
using System;
using System.Data;
using System.Data.SqlClient;

namespace AlviZo.Application
{
    /// <summary>
    /// 标签打印(SRM/Print): 标签类型与标签、列名与中文描述, 条码打印状态.
    /// </summary>
    public class PrintApp
    {
        private static string Location { get { return OperatorProvider.Provider.GetCurrent().Location.TrimEnd(','); } }

        public DataTable GetLableType()
        {
            return SqlHelper.GetDataTableBySql("SELECT DISTINCT LableType FROM Sys_Lables ORDER BY LableType");
        }

        public DataTable GetLableSourceID()
        {
            return SqlHelper.GetDataTableBySql("SELECT ID, SourceName FROM Sys_LableDataSource ORDER BY SourceName");
        }

        public DataTable GetSys_LablesID(string LableType)
        {
            return SqlHelper.GetDataTableBySql("SELECT ID, LableCode, LableName, FileAddress FROM Sys_Lables WHERE LableType = @LableType ORDER BY LableCode",
                new SqlParameter("@LableType", LableType ?? ""));
        }

        /// <summary>条码表(ICSInventoryLot)的列名及中文名</summary>
        public DataTable SelectColumnName(string BeginTime, string EndTime)
        {
            return SqlHelper.GetDataTableBySql("SELECT ColCode, ColName FROM ICSColumnEnable WHERE TableCode = 'ICSInventoryLot' AND WorkPoint = @WorkPoint ORDER BY ColCode",
                new SqlParameter("@WorkPoint", Location));
        }

        /// <summary>各表的列名及中文名</summary>
        public DataTable SelectTableColumnName(string BeginTime, string EndTime)
        {
            return SqlHelper.GetDataTableBySql("SELECT TableCode, ColCode, ColName FROM ICSColumnEnable WHERE WorkPoint = @WorkPoint ORDER BY TableCode, ColCode",
                new SqlParameter("@WorkPoint", Location));
        }

        /// <summary>列编号对应的中文描述; 编号不存在时抛出异常</summary>
        public string GetCnValue(string Code)
        {
            DataRow dr = "SELECT TOP 1 ColName FROM ICSColumnEnable WHERE ColCode = @Code AND WorkPoint = @WorkPoint".GetDataRowBySql(
                new SqlParameter("@Code", Code ?? ""), new SqlParameter("@WorkPoint", Location));
            if (dr == null)
                throw new Exception("编号" + Code + "不存在！");
            return dr[0].ToString();
        }

        /// <summary>打印人、打印次数、打印时间; 返回空字符串表示成功</summary>
        public string updatePrintStatus(string LotNo)
        {
            int count = SqlHelper.ExecuteNonQuery(@"UPDATE ICSInventoryLot SET PrintTimes = ISNULL(PrintTimes, 0) + 1, LastPrintUser = @User, LastPrintTime = GETDATE()
                WHERE LotNo = @LotNo AND WorkPoint = @WorkPoint",
                new SqlParameter("@User", OperatorProvider.Provider.GetCurrent().UserCode), new SqlParameter("@LotNo", LotNo ?? ""), new SqlParameter("@WorkPoint", Location));
            return count > 0 ? "" : "条码" + LotNo + "不存在！";
        }

        /// <summary>条码原来所属的单据(单号、行号)及物料、数量</summary>
        public object GetItemDetailsMoid(string keyValue)
        {
            return SqlHelper.GetDataTableBySql(@"SELECT e.TransCode, e.TransSequence, a.LotNo, a.InvCode, a.Quantity FROM ICSInventoryLot a
                INNER JOIN ICSInventoryLotDetail e ON e.LotNo = a.LotNo AND e.WorkPoint = a.WorkPoint WHERE a.LotNo = @LotNo AND a.WorkPoint = @WorkPoint",
                new SqlParameter("@LotNo", keyValue ?? ""), new SqlParameter("@WorkPoint", Location));
        }
    }
}
