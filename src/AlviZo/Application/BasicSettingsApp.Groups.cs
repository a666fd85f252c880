using AlviZo.Code;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace AlviZo.Application
{
    /// <summary>
    /// 基础设置: 带明细的代码组(报废代码、报废原因), 批次管理与库位绑定, 容器.
    /// </summary>
    public partial class BasicSettingsApp
    {
        /// <summary>删除表头前先删其明细(lineSql 以 @ID 指表头)</summary>
        private static string DeleteWithLines(string table, string codeCol, string keyValue, string lineSql)
        {
            return Delete(table, codeCol, keyValue, id => Exec(lineSql, P("@ID", id)));
        }

        #region 报废代码 (BS-04, BS-08)
        private const string BadCodeSql = @"SELECT a.ID, a.BadCode, a.BadDesc, a.InvCode, a.BCGroupID, g.BCGCode, g.BCGDesc, a.MUSERName, a.MTIME
            FROM ICSBadCode a INNER JOIN ICSBadCodeGroup g ON a.BCGroupID = g.ID WHERE a.WorkPoint = @WP AND (@Key = '' OR g.ID = @Key OR g.BCGCode = @Key OR a.ID = @Key)";

        public DataTable GetBCGroup() { return ById("SELECT ID, BCGCode, BCGDesc FROM ICSBadCodeGroup", "", "BCGCode"); }

        public DataTable GetICSBadCodeGroup(ref Pagination pagination, string queryJson)
        {
            var ps = new List<SqlParameter>();
            string where = Like(queryJson, ps, "BCGCode", "BCGDesc");
            return Page("SELECT ID, BCGCode, BCGDesc, MUSERName, MTIME FROM ICSBadCodeGroup WHERE WorkPoint = @WP" + where, "BCGCode", ref pagination, ps.ToArray());
        }

        public DataTable GetICSBadCodeGroupdetil(string ID, ref Pagination pagination) { return Page(BadCodeSql, "BadCode", ref pagination, P("@Key", ID ?? "")); }
        public DataTable GetICSBadCodeGroupdetil2(string ID, ref Pagination pagination) { return Page(BadCodeSql, "BadCode", ref pagination, P("@Key", ID ?? "")); }

        /// <summary>keyValue: {BCGCode, BCGDesc, BadCode, BadDesc, InvCode}; 报废代码组不存在时一并新增</summary>
        private static string SaveBadCode(string keyValue, bool insert)
        {
            return Try(() =>
            {
                JObject o = JObject.Parse(keyValue);
                string group = (string)o["BCGCode"];
                if (string.IsNullOrWhiteSpace(group))
                    throw new Exception("报废代码组不能为空！");
                if (FindId("ICSBadCodeGroup", "BCGCode", group.Trim()) == "")
                    SaveRow("ICSBadCodeGroup", new JObject { { "BCGCode", group }, { "BCGDesc", o["BCGDesc"] } }, true, "报废代码组", "BCGCode", "BCGDesc");
                o["BCGroupID"] = FindId("ICSBadCodeGroup", "BCGCode", group.Trim());
                SaveIn("BCGroupID", "ICSBadCode", o, insert, "报废代码", "BadCode", "BCGroupID", "BadDesc", "InvCode");
            });
        }

        public string InsertBadCode(string keyValue) { return SaveBadCode(keyValue, true); }
        public string UpdateBadCode(string keyValue) { return SaveBadCode(keyValue, false); }
        public string DeleteBadCode(string keyValue) { return Delete("ICSBadCode", "BadCode", keyValue); }
        public string DeleteICSBadCodeGroup(string keyValue) { return DeleteWithLines("ICSBadCodeGroup", "BCGCode", keyValue, "DELETE FROM ICSBadCode WHERE BCGroupID = @ID"); }

        public void DeleteBCItem(string ID)
        {
            if (Exec("DELETE FROM ICSBadCode WHERE ID = @ID AND WorkPoint = @WP", P("@ID", ID ?? ""), P("@WP", WP)) == 0)
                throw new Exception("没有找到要删除的数据！");
        }
        #endregion

        #region 报废原因 (BS-09): 大类(表头)与原因(表体)
        private const string BadReasonSql = @"SELECT a.ID, a.BadReasonCode, a.BadReasonDesc, a.BRGroupID, g.BRGCode, g.BRGDesc, a.MUSERName, a.MTIME
            FROM ICSBadReason a INNER JOIN ICSBadReasonGroup g ON a.BRGroupID = g.ID WHERE a.WorkPoint = @WP AND (@Key = '' OR g.ID = @Key OR g.BRGCode = @Key)";

        public DataTable BRGroupID() { return ById("SELECT ID, BRGCode, BRGDesc FROM ICSBadReasonGroup", "", "BRGCode"); }

        public DataTable GetICSBadReasonGroup(ref Pagination pagination, string queryJson)
        {
            var ps = new List<SqlParameter>();
            string where = Like(queryJson, ps, "BRGCode", "BRGDesc");
            return Page("SELECT ID, BRGCode, BRGDesc, MUSERName, MTIME FROM ICSBadReasonGroup WHERE WorkPoint = @WP" + where, "BRGCode", ref pagination, ps.ToArray());
        }

        public DataTable GetICSBadReason(string BRGroupID, ref Pagination pagination) { return Page(BadReasonSql, "BadReasonCode", ref pagination, P("@Key", BRGroupID ?? "")); }
        public DataTable GetICSBadReason2(string BID, ref Pagination pagination) { return Page(BadReasonSql, "BadReasonCode", ref pagination, P("@Key", BID ?? "")); }

        /// <summary>keyValue: {ID, BRGCode, BRGDesc, Lines: [{BadReasonCode, BadReasonDesc}]}; 修改时明细整体替换</summary>
        private static string SaveBadGroup(string keyValue, bool insert)
        {
            return Try(() =>
            {
                JObject o = JObject.Parse(keyValue);
                var lines = (JArray)o["Lines"] ?? new JArray();
                if (lines.Count == 0)
                    throw new Exception("请至少输入一条报废原因！");
                foreach (JObject line in lines)
                    if (string.IsNullOrWhiteSpace((string)line["BadReasonCode"]))
                        throw new Exception("报废原因代码不能为空！");
                if (lines.Select(l => ((string)l["BadReasonCode"]).Trim()).Distinct(StringComparer.OrdinalIgnoreCase).Count() < lines.Count)
                    throw new Exception("报废原因代码已存在！");
                SaveRow("ICSBadReasonGroup", o, insert, "报废原因大类", "BRGCode", "BRGDesc");
                string id = FindId("ICSBadReasonGroup", "BRGCode", ((string)o["BRGCode"]).Trim());
                Exec("DELETE FROM ICSBadReason WHERE BRGroupID = @ID", P("@ID", id));
                foreach (JObject line in lines)
                {
                    line["BRGroupID"] = id;
                    SaveIn("BRGroupID", "ICSBadReason", line, true, "报废原因代码", "BadReasonCode", "BRGroupID", "BadReasonDesc");
                }
            });
        }

        public string InsertInventoryBadGroup(string keyValue) { return SaveBadGroup(keyValue, true); }
        public string UpdateInventoryBadGroup(string keyValue) { return SaveBadGroup(keyValue, false); }
        public string DeleteInventoryBadGroup(string keyValue) { return DeleteWithLines("ICSBadReasonGroup", "BRGCode", keyValue, "DELETE FROM ICSBadReason WHERE BRGroupID = @ID"); }
        public string DeleteICSBadReasonGroup(string keyValue) { return DeleteInventoryBadGroup(keyValue); }
        #endregion

        #region 批次管理 (BS-10) 与库位绑定 (BS-11)
        /// <summary>queryJson: {InvCode, InvName}; Setting 为 1 时查已设定的批次管理</summary>
        public DataTable GetICSInventoryInfo(string queryJson, ref Pagination pagination)
        {
            var ps = new List<SqlParameter>();
            JObject q = string.IsNullOrEmpty(queryJson) ? new JObject() : JObject.Parse(queryJson);
            if ((string)q["Setting"] == "1")
                return Page(@"SELECT b.ID, b.InvCode, a.InvName, b.WHCode, w.WarehouseName, b.BatchEnable, b.MUSERName, b.MTIME FROM ICSInventoryBatchEnable b
                    LEFT JOIN ICSInventory a ON b.InvCode = a.InvCode AND b.WorkPoint = a.WorkPoint
                    LEFT JOIN ICSWarehouse w ON b.WHCode = w.WarehouseCode AND b.WorkPoint = w.WorkPoint
                    WHERE b.WorkPoint = @WP" + Like(queryJson, ps, "b.InvCode", "a.InvName"), "InvCode", ref pagination, ps.ToArray());
            return Page("SELECT ID, InvCode, InvName, InvStd, InvUnit, ClassName, InvDesc, EffectiveDays, InvIQC, MUSERName, MTIME FROM ICSInventory WHERE WorkPoint = @WP"
                + Like(queryJson, ps, "InvCode", "InvName"), "InvCode", ref pagination, ps.ToArray());
        }

        public DataTable GetICSWarehouseInfo(string queryJson, ref Pagination pagination)
        {
            var ps = new List<SqlParameter>();
            return Page(WarehouseSql + " WHERE WorkPoint = @WP" + Like(queryJson, ps, "WarehouseCode", "WarehouseName"), "WarehouseCode", ref pagination, ps.ToArray());
        }

        /// <summary>每个 keys 与 others 的组合加一行(已有的跳过); 两边都必须在 table 中存在</summary>
        private static string Pairs(string keyValue, string keyValue2, string label2, string table2, string col2, Action<string, string> add)
        {
            return Try(() =>
            {
                var invs = Keys(keyValue ?? "[]");
                var others = Keys(keyValue2 ?? "[]");
                if (invs.Count == 0) throw new Exception("请选择商品！");
                if (others.Count == 0) throw new Exception("请选择" + label2 + "！");
                foreach (string inv in invs)
                {
                    if (FindId("ICSInventory", "InvCode", inv) == "") throw new Exception("商品不存在：" + inv);
                    foreach (string other in others)
                    {
                        if (FindId(table2, col2, other) == "") throw new Exception(label2 + "不存在：" + other);
                        add(inv, other);
                    }
                }
            });
        }

        /// <summary>keyValue: 商品编码数组, keyValue2: 仓库代码数组; 设为批次管理</summary>
        public string InsertICSInventoryBatchEnable(string keyValue, string keyValue2)
        {
            return Pairs(keyValue, keyValue2, "仓库", "ICSWarehouse", "WarehouseCode", (inv, wh) =>
            {
                var ps = new[] { P("@ID", Guid.NewGuid().ToString()), P("@Inv", inv), P("@WH", wh), P("@MUSER", Op.UserCode), P("@Name", Op.UserName), P("@WP", WP) };
                if (Exec("UPDATE ICSInventoryBatchEnable SET BatchEnable = 1, MUSER = @MUSER, MUSERName = @Name, MTIME = GETDATE() WHERE InvCode = @Inv AND WHCode = @WH AND WorkPoint = @WP", ps) == 0)
                    Exec(@"INSERT INTO ICSInventoryBatchEnable (ID, InvCode, WHCode, BatchEnable, MUSER, MUSERName, MTIME, WorkPoint)
                           VALUES (@ID, @Inv, @WH, 1, @MUSER, @Name, GETDATE(), @WP)", Clone(ps));
            });
        }

        private static SqlParameter[] Clone(SqlParameter[] ps)
        {
            return Array.ConvertAll(ps, p => P(p.ParameterName, p.Value));
        }

        /// <summary>keyValue: {ID, BatchEnable: 0|1}</summary>
        public string UpdateICSInventoryBatchEnable(string keyValue)
        {
            return Try(() =>
            {
                JObject o = JObject.Parse(keyValue);
                if (Exec("UPDATE ICSInventoryBatchEnable SET BatchEnable = @On, MUSER = @MUSER, MUSERName = @Name, MTIME = GETDATE() WHERE ID = @ID AND WorkPoint = @WP",
                    P("@On", (string)o["BatchEnable"] == "1" ? 1 : 0), P("@MUSER", Op.UserCode), P("@Name", Op.UserName), P("@ID", (string)o["ID"] ?? ""), P("@WP", WP)) == 0)
                    throw new Exception("数据不存在！");
            });
        }

        public string DeleteICSInventoryBatchEnable(string keyValue) { return Delete("ICSInventoryBatchEnable", "InvCode", keyValue); }

        /// <summary>queryJson: {LocationCode, LocationName, WarehouseCode}; Setting 为 1 时查商品与库位的绑定</summary>
        public DataTable GetICSLocation(string queryJson, ref Pagination pagination)
        {
            var ps = new List<SqlParameter>();
            JObject q = string.IsNullOrEmpty(queryJson) ? new JObject() : JObject.Parse(queryJson);
            if ((string)q["Setting"] == "1")
                return Page(@"SELECT b.ID, b.InvCode, a.InvName, b.LocationID, l.LocationCode, l.LocationName, w.WarehouseCode, b.MUSERName, b.MTIME FROM ICSInventoryLocation b
                    LEFT JOIN ICSInventory a ON b.InvCode = a.InvCode AND b.WorkPoint = a.WorkPoint
                    LEFT JOIN ICSLocation l ON b.LocationID = l.ID LEFT JOIN ICSWarehouse w ON l.WHID = w.ID
                    WHERE b.WorkPoint = @WP" + Like(queryJson, ps, "b.InvCode", "l.LocationCode"), "InvCode", ref pagination, ps.ToArray());
            return Page(@"SELECT l.ID, l.LocationCode, l.LocationName, l.WHID, w.WarehouseCode, w.WarehouseName, l.MUSERName, l.MTIME
                FROM ICSLocation l LEFT JOIN ICSWarehouse w ON l.WHID = w.ID WHERE l.WorkPoint = @WP"
                + Like(queryJson, ps, "l.LocationCode", "l.LocationName", "w.WarehouseCode"), "LocationCode", ref pagination, ps.ToArray());
        }

        /// <summary>keyValue: 商品编码数组, keyValue2: 库位 ID 数组</summary>
        public string InsertICSInventoryLocation(string keyValue, string keyValue2)
        {
            return Pairs(keyValue, keyValue2, "库位", "ICSLocation", "ID", (inv, loc) =>
            {
                var ps = new[] { P("@ID", Guid.NewGuid().ToString()), P("@Inv", inv), P("@Loc", loc), P("@MUSER", Op.UserCode), P("@Name", Op.UserName), P("@WP", WP) };
                if (Q("SELECT ID FROM ICSInventoryLocation WHERE InvCode = @Inv AND LocationID = @Loc AND WorkPoint = @WP", Clone(ps)).Rows.Count == 0)
                    Exec(@"INSERT INTO ICSInventoryLocation (ID, InvCode, LocationID, MUSER, MUSERName, MTIME, WorkPoint)
                           VALUES (@ID, @Inv, @Loc, @MUSER, @Name, GETDATE(), @WP)", ps);
            });
        }

        /// <summary>keyValue: {ID, LocationID}</summary>
        public string UpdateICSInventoryLocation(string keyValue)
        {
            return Try(() =>
            {
                JObject o = JObject.Parse(keyValue);
                if (FindId("ICSLocation", "ID", (string)o["LocationID"] ?? "") == "")
                    throw new Exception("请选择库位！");
                if (Exec("UPDATE ICSInventoryLocation SET LocationID = @Loc, MUSER = @MUSER, MUSERName = @Name, MTIME = GETDATE() WHERE ID = @ID AND WorkPoint = @WP",
                    P("@Loc", (string)o["LocationID"]), P("@MUSER", Op.UserCode), P("@Name", Op.UserName), P("@ID", (string)o["ID"] ?? ""), P("@WP", WP)) == 0)
                    throw new Exception("数据不存在！");
            });
        }

        public string DeleteICSInventoryLocation(string keyValue) { return Delete("ICSInventoryLocation", "InvCode", keyValue); }
        #endregion

        #region 容器 (BS-12)、容器批次 (BS-13)、绑定审核 (BS-14)
        private const string ContainerSql = "SELECT ID, ContainerCode, ContainerName, SireCode, ContainerType, ContainerModel, MUSERName, MTIME FROM ICSContainer WHERE WorkPoint = @WP";
        private const string ContainerLotSql = @"SELECT a.ID, a.LotNo, a.ContainerID, b.ContainerCode, b.ContainerName, b.SireCode, a.MUSERName, a.MTIME
            FROM ICSContainerLot a LEFT JOIN ICSContainer b ON a.ContainerID = b.ID WHERE a.WorkPoint = @WP";

        private static string SaveContainer(string keyValue, bool insert)
        {
            return Try(() =>
            {
                JObject o = JObject.Parse(keyValue);
                string sire = (string)o["SireCode"];
                if (!string.IsNullOrWhiteSpace(sire) && FindId("ICSContainer", "ContainerCode", sire.Trim()) == "")
                    throw new Exception("上级容器不存在！");
                SaveRow("ICSContainer", o, insert, "容器编码", "ContainerCode", "ContainerName", "SireCode", "ContainerType", "ContainerModel");
            });
        }

        public string InsertICSContainer(string keyValue) { return SaveContainer(keyValue, true); }
        public string UpdateICSContainer(string keyValue) { return SaveContainer(keyValue, false); }

        /// <summary>keyValue: {ID, LotNo, ContainerCode}</summary>
        private static string SaveContainerLot(string keyValue, bool insert)
        {
            return Try(() =>
            {
                JObject o = JObject.Parse(keyValue);
                o["ContainerID"] = FindId("ICSContainer", "ContainerCode", ((string)o["ContainerCode"] ?? "").Trim());
                if ((string)o["ContainerID"] == "")
                    throw new Exception("容器不存在！");
                SaveRow("ICSContainerLot", o, insert, "批次号", "LotNo", "ContainerID");
            });
        }

        public string InsertICSContainerLot(string keyValue) { return SaveContainerLot(keyValue, true); }
        public string UpdateICSContainerLot(string keyValue) { return SaveContainerLot(keyValue, false); }

        public DataTable GetSendContainer(ref Pagination pagination, string queryJson)
        {
            var ps = new List<SqlParameter>();
            return Page(ContainerSql + Like(queryJson, ps, "ContainerCode", "SireCode"), "ContainerCode", ref pagination, ps.ToArray());
        }

        public DataTable GetSendContainerLot(ref Pagination pagination, string queryJson)
        {
            var ps = new List<SqlParameter>();
            return Page(ContainerLotSql + Like(queryJson, ps, "a.LotNo", "b.ContainerCode"), "LotNo", ref pagination, ps.ToArray());
        }

        public DataTable GetContainerInfo(string Code) { return Q(ContainerSql + " AND ContainerCode = @Code", P("@WP", WP), P("@Code", Code ?? "")); }
        public DataTable GetBindContainerID(string SireCode) { return Q(ContainerSql + " AND SireCode = @Code ORDER BY ContainerCode", P("@WP", WP), P("@Code", SireCode ?? "")); }
        public DataTable GetContainerLotInfo(string LotNo) { return Q(ContainerLotSql + " AND a.LotNo = @LotNo", P("@WP", WP), P("@LotNo", LotNo ?? "")); }
        #endregion
    }
}
