using AlviZo.Code;
using AlviZo.Data.Extensions;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using Srm = AlviZo.Application.ASNManageApp;

namespace AlviZo.Application.SRM
{
    /// <summary>
    /// 容器(ICSContainer, SireCode 为上级容器编码)与容器批次(ICSContainerLot).
    /// 控制器以 out 传分页, 所以这里从请求读取 rows/page/sidx/sord.
    /// </summary>
    public class ContainerApp
    {
        private static Pagination NewPage()
        {
            var r = HttpContext.Current.Request;
            int rows, page;
            int.TryParse(r["rows"], out rows);
            int.TryParse(r["page"], out page);
            return new Pagination { rows = rows, page = page, sidx = r["sidx"], sord = r["sord"] };
        }

        private static string Wp { get { return Srm.WP(null); } }

        private const string ContainerSql = @"SELECT a.ID, a.ContainerCode, a.ContainerName, a.ContainerType, t.F_ItemName AS ContainerTypeName, a.SireCode, a.MUSER, a.MTIME,
                (SELECT COUNT(*) FROM ICSContainerLot j WHERE j.ContainerID = a.ID AND j.WorkPoint = a.WorkPoint) AS LotCount
            FROM ICSContainer a LEFT JOIN Sys_SRM_ItemsDetail t ON t.F_ItemId = '6230217e-4413-4427-9bec-c67ba789eca9' AND t.F_ItemCode = a.ContainerType
            WHERE a.WorkPoint = @WorkPoint";

        private const string LotSql = @"SELECT j.ID, k.ContainerCode, k.ContainerName, j.LotNo, l.InvCode, i.InvName, l.Quantity, j.MUSER, j.MTIME
            FROM ICSContainerLot j INNER JOIN ICSContainer k ON k.ID = j.ContainerID AND k.WorkPoint = j.WorkPoint
            LEFT JOIN ICSInventoryLot l ON l.LotNo = j.LotNo AND l.WorkPoint = j.WorkPoint
            LEFT JOIN ICSInventory i ON i.InvCode = l.InvCode AND i.WorkPoint = l.WorkPoint
            WHERE j.WorkPoint = @WorkPoint";

        private static DataTable Containers(string queryJson, out Pagination pagination, string extra)
        {
            JObject q = Srm.Q(queryJson);
            var ps = new List<SqlParameter> { new SqlParameter("@WorkPoint", Wp) };
            string sql = ContainerSql + extra + Srm.Like(q, "ContainerCode", "a.ContainerCode", ps) + Srm.Eq(q, "ContainerType", "a.ContainerType", ps);
            pagination = NewPage();
            return Paging.GetPage(sql, "ContainerCode", ps, ref pagination);
        }

        private static DataTable Lots(string queryJson, out Pagination pagination)
        {
            JObject q = Srm.Q(queryJson);
            var ps = new List<SqlParameter> { new SqlParameter("@WorkPoint", Wp) };
            string sql = LotSql + Srm.Like(q, "ContainerCode", "k.ContainerCode", ps) + Srm.Like(q, "LotNo", "j.LotNo", ps);
            pagination = NewPage();
            return Paging.GetPage(sql, "LotNo", ps, ref pagination);
        }

        public DataTable GetGridJson(string queryJson, out Pagination pagination) { return Containers(queryJson, out pagination, ""); }

        /// <summary>容器批次列表</summary>
        public DataTable GetGridJson4(string queryJson, out Pagination pagination) { return Lots(queryJson, out pagination); }

        /// <summary>已绑定上级容器的容器</summary>
        public DataTable GetGridJsonBinding(string queryJson, out Pagination pagination) { return Containers(queryJson, out pagination, " AND a.SireCode IS NOT NULL"); }

        public DataTable GetSendContainer(out Pagination pagination, string queryJson) { return Containers(queryJson, out pagination, ""); }

        public DataTable GetSendContainerLot(out Pagination pagination, string queryJson) { return Lots(queryJson, out pagination); }

        public DataTable GetContainerID()
        {
            return SqlHelper.GetDataTableBySql("SELECT ID, ContainerCode, ContainerName FROM ICSContainer WHERE WorkPoint = @WorkPoint ORDER BY ContainerCode", new SqlParameter("@WorkPoint", Wp));
        }

        public DataTable GetContainerType()
        {
            return SqlHelper.GetDataTableBySql("SELECT F_ItemCode AS Code, F_ItemName AS Name FROM Sys_SRM_ItemsDetail WHERE F_ItemId = '6230217e-4413-4427-9bec-c67ba789eca9' AND F_EnabledMark = '1' ORDER BY F_ItemCode");
        }

        public DataTable GetBindContainerID(string SireCode)
        {
            return SqlHelper.GetDataTableBySql(ContainerSql + " AND a.SireCode = @SireCode ORDER BY a.ContainerCode",
                new SqlParameter("@WorkPoint", Wp), new SqlParameter("@SireCode", SireCode ?? ""));
        }

        public DataTable GetContainerInfo(string Code)
        {
            return SqlHelper.GetDataTableBySql(ContainerSql + " AND a.ContainerCode = @Code", new SqlParameter("@WorkPoint", Wp), new SqlParameter("@Code", Code ?? ""));
        }

        public DataTable GetContainerLotInfo(string LotNo)
        {
            return SqlHelper.GetDataTableBySql(LotSql + " AND j.LotNo = @LotNo", new SqlParameter("@WorkPoint", Wp), new SqlParameter("@LotNo", LotNo ?? ""));
        }

        private static DataRow FindContainer(string code)
        {
            return "SELECT ID, ContainerCode FROM ICSContainer WHERE ContainerCode = @Code AND WorkPoint = @WorkPoint"
                .GetDataRowBySql(new SqlParameter("@Code", code ?? ""), new SqlParameter("@WorkPoint", Wp));
        }

        /// <summary>keyValue: {ContainerCode, ContainerName, ContainerType}</summary>
        public string InsertICSContainer(string keyValue)
        {
            JObject o = JObject.Parse(keyValue);
            string code = ((string)o["ContainerCode"] ?? "").Trim();
            if (code == "")
                return "容器编码不能为空！";
            if (FindContainer(code) != null)
                return "容器编码" + code + "已存在！";
            SqlHelper.ExecuteNonQuery(@"INSERT INTO ICSContainer (ID, ContainerCode, ContainerName, ContainerType, MUSER, MTIME, WorkPoint)
                VALUES (@ID, @Code, @Name, @Type, @MUSER, GETDATE(), @WorkPoint)",
                new SqlParameter("@ID", Guid.NewGuid().ToString()), new SqlParameter("@Code", code), new SqlParameter("@Name", (string)o["ContainerName"] ?? ""),
                new SqlParameter("@Type", (string)o["ContainerType"] ?? ""), new SqlParameter("@MUSER", Srm.Op.UserCode), new SqlParameter("@WorkPoint", Wp));
            return "";
        }

        /// <summary>keyValue: {ID, ContainerName, ContainerType}</summary>
        public string UpdateICSContainer(string keyValue)
        {
            JObject o = JObject.Parse(keyValue);
            int n = SqlHelper.ExecuteNonQuery("UPDATE ICSContainer SET ContainerName = @Name, ContainerType = @Type, MUSER = @MUSER, MTIME = GETDATE() WHERE ID = @ID AND WorkPoint = @WorkPoint",
                new SqlParameter("@Name", (string)o["ContainerName"] ?? ""), new SqlParameter("@Type", (string)o["ContainerType"] ?? ""),
                new SqlParameter("@MUSER", Srm.Op.UserCode), new SqlParameter("@ID", (string)o["ID"] ?? ""), new SqlParameter("@WorkPoint", Wp));
            return n > 0 ? "" : "容器不存在！";
        }

        /// <summary>keyValue: 容器 ID 列表; 装有批次的容器不能删</summary>
        public string DeleteICSContainer(string keyValue)
        {
            foreach (string id in Srm.Keys(keyValue))
            {
                DataRow r = "SELECT a.ContainerCode, (SELECT COUNT(*) FROM ICSContainerLot j WHERE j.ContainerID = a.ID) FROM ICSContainer a WHERE a.ID = @ID AND a.WorkPoint = @WorkPoint"
                    .GetDataRowBySql(new SqlParameter("@ID", id), new SqlParameter("@WorkPoint", Wp));
                if (r != null && Convert.ToInt32(r[1]) > 0)
                    return "容器" + r[0] + "中有批次，不能删除！";
            }
            foreach (string id in Srm.Keys(keyValue))
                SqlHelper.ExecuteNonQuery("DELETE FROM ICSContainer WHERE ID = @ID AND WorkPoint = @WorkPoint", new SqlParameter("@ID", id), new SqlParameter("@WorkPoint", Wp));
            return "";
        }

        /// <summary>keyValue: {SireCode, Codes: [容器编码]}; 把容器绑定到上级容器</summary>
        public string BindingContainerID(string keyValue)
        {
            JObject o = JObject.Parse(keyValue);
            string sire = (string)o["SireCode"];
            if (FindContainer(sire) == null)
                return "上级容器" + sire + "不存在！";
            var codes = (JArray)o["Codes"] ?? new JArray();
            foreach (string code in codes)
            {
                if (code == sire)
                    return "容器不能绑定到自身！";
                if (FindContainer(code) == null)
                    return "容器" + code + "不存在！";
            }
            foreach (string code in codes)
                SqlHelper.ExecuteNonQuery("UPDATE ICSContainer SET SireCode = @Sire, MUSER = @MUSER, MTIME = GETDATE() WHERE ContainerCode = @Code AND WorkPoint = @WorkPoint",
                    new SqlParameter("@Sire", sire), new SqlParameter("@MUSER", Srm.Op.UserCode), new SqlParameter("@Code", code), new SqlParameter("@WorkPoint", Wp));
            return codes.Count > 0 ? "" : "请选择容器！";
        }

        /// <summary>keyValue: {ContainerCode, LotNo}</summary>
        public string InsertICSContainerLot(string keyValue)
        {
            JObject o = JObject.Parse(keyValue);
            return BindLots((string)o["ContainerCode"], new JArray((string)o["LotNo"]));
        }

        /// <summary>keyValue: {ContainerCode, LotNos: [批次]}</summary>
        public string BindingContainerLotID(string keyValue)
        {
            JObject o = JObject.Parse(keyValue);
            return BindLots((string)o["ContainerCode"], (JArray)o["LotNos"] ?? new JArray());
        }

        /// <summary>批次须存在且未在其他容器中</summary>
        private static string BindLots(string containerCode, JArray lots)
        {
            DataRow k = FindContainer(containerCode);
            if (k == null)
                return "容器" + containerCode + "不存在！";
            if (lots.Count == 0)
                return "请选择批次！";
            foreach (string lot in lots)
            {
                if ("SELECT 1 FROM ICSInventoryLot WHERE LotNo = @LotNo AND WorkPoint = @WorkPoint".GetDataRowBySql(new SqlParameter("@LotNo", lot ?? ""), new SqlParameter("@WorkPoint", Wp)) == null)
                    return "批次" + lot + "不存在！";
                if ("SELECT 1 FROM ICSContainerLot WHERE LotNo = @LotNo AND WorkPoint = @WorkPoint".GetDataRowBySql(new SqlParameter("@LotNo", lot), new SqlParameter("@WorkPoint", Wp)) != null)
                    return "批次" + lot + "已在容器中！";
            }
            foreach (string lot in lots)
                SqlHelper.ExecuteNonQuery("INSERT INTO ICSContainerLot (ID, ContainerID, LotNo, MUSER, MTIME, WorkPoint) VALUES (@ID, @ContainerID, @LotNo, @MUSER, GETDATE(), @WorkPoint)",
                    new SqlParameter("@ID", Guid.NewGuid().ToString()), new SqlParameter("@ContainerID", k["ID"]), new SqlParameter("@LotNo", lot),
                    new SqlParameter("@MUSER", Srm.Op.UserCode), new SqlParameter("@WorkPoint", Wp));
            return "";
        }

        /// <summary>keyValue: 容器批次 ID 列表</summary>
        public string DeleteICSContainerLot(string keyValue)
        {
            foreach (string id in Srm.Keys(keyValue))
                SqlHelper.ExecuteNonQuery("DELETE FROM ICSContainerLot WHERE ID = @ID AND WorkPoint = @WorkPoint", new SqlParameter("@ID", id), new SqlParameter("@WorkPoint", Wp));
            return "";
        }
    }
}
