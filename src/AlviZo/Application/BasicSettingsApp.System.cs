using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace AlviZo.Application
{
    /// <summary>
    /// 基础设置: 标签数据源与模板、上传文件记录、工厂(删除、复制、清理表数据)、批次效期.
    /// </summary>
    public partial class BasicSettingsApp
    {
        #region 标签 (BS-15, BS-16) 与批次文件 (BS-17)
        public DataTable GetTXT(string ID)
        {
            return Q(@"SELECT ID, SourceName, SqlTxt, Paras, LinkCols, CreateUserID, CreateDate, ModifyUserID, ModifyDate FROM Sys_LableDataSource
                WHERE WorkPointCode = @WP AND (@ID = '' OR ID = @ID) ORDER BY SourceName", P("@WP", WP), P("@ID", ID ?? ""));
        }

        public DataTable GetSys_LablesID() { return Q("SELECT ID, SourceName FROM Sys_LableDataSource WHERE WorkPointCode = @WP ORDER BY SourceName", P("@WP", WP)); }

        /// <summary>Sys_LableDataSource: {ID, SourceName, SqlTxt, Paras, LinkCols}; 名称在工厂内唯一</summary>
        private static string SaveLableDataSource(string json, bool insert)
        {
            return Try(() =>
            {
                JObject o = JObject.Parse(json);
                string name = ((string)o["SourceName"] ?? "").Trim();
                string id = insert ? Guid.NewGuid().ToString() : (string)o["ID"] ?? "";
                if (name == "") throw new Exception("数据源名称不能为空！");
                if (Q("SELECT ID FROM Sys_LableDataSource WHERE SourceName = @Name AND WorkPointCode = @WP AND ID <> @ID", P("@Name", name), P("@WP", WP), P("@ID", id)).Rows.Count > 0)
                    throw new Exception("数据源名称已存在！");
                var ps = new[] { P("@ID", id), P("@Name", name), P("@Sql", (string)o["SqlTxt"]), P("@Paras", (string)o["Paras"]), P("@Link", (string)o["LinkCols"]), P("@User", Op.UserCode), P("@WP", WP) };
                string sql = insert
                    ? @"INSERT INTO Sys_LableDataSource (ID, WorkPointCode, SourceName, SqlTxt, Paras, LinkCols, WorkPointDataFlag, SysDataFlag, CreateUserID, CreateDate)
                        VALUES (@ID, @WP, @Name, @Sql, @Paras, @Link, '1', '1', @User, GETDATE())"
                    : @"UPDATE Sys_LableDataSource SET SourceName = @Name, SqlTxt = @Sql, Paras = @Paras, LinkCols = @Link, ModifyUserID = @User, ModifyDate = GETDATE()
                        WHERE ID = @ID AND WorkPointCode = @WP";
                if (Exec(sql, ps) == 0) throw new Exception("数据不存在！");
            });
        }

        public string CreateLableDataSource(string Sys_LableDataSource) { return SaveLableDataSource(Sys_LableDataSource, true); }
        public string updateLableDataSource(string Sys_LableDataSource) { return SaveLableDataSource(Sys_LableDataSource, false); }

        public string DeleteLableDataSource(string keyValue)
        {
            return Try(() =>
            {
                foreach (string id in Keys(keyValue))
                {
                    if (Q("SELECT ID FROM Sys_Lables WHERE LableSourceID = @ID", P("@ID", id)).Rows.Count > 0)
                        throw new Exception("数据源已被标签模板使用，不能删除！");
                    Exec("DELETE FROM Sys_LableDataSource WHERE ID = @ID AND WorkPointCode = @WP", P("@ID", id), P("@WP", WP));
                }
            });
        }

        public DataTable GetLabelTXT(string ID)
        {
            return Q(@"SELECT a.ID, a.LableCode, a.LableName, a.LableType, a.LableSourceID, b.SourceName, a.FileAddress, a.CreateUserID, a.CreateDate
                FROM Sys_Lables a LEFT JOIN Sys_LableDataSource b ON a.LableSourceID = b.ID
                WHERE a.WorkPointCode = @WP AND (@ID = '' OR a.ID = @ID) ORDER BY a.LableName", P("@WP", WP), P("@ID", ID ?? ""));
        }

        private static string SaveLables(string ID, string txtLableName, string sel_LableType, string sel_LableSourceID, bool insert)
        {
            return Try(() =>
            {
                string name = (txtLableName ?? "").Trim();
                if (name == "") throw new Exception("标签名称不能为空！");
                if (Q("SELECT ID FROM Sys_LableDataSource WHERE ID = @ID AND WorkPointCode = @WP", P("@ID", sel_LableSourceID ?? ""), P("@WP", WP)).Rows.Count == 0)
                    throw new Exception("请选择数据源！");
                var ps = new[] { P("@ID", insert ? Guid.NewGuid().ToString() : ID ?? ""), P("@Name", name), P("@Type", sel_LableType), P("@Source", sel_LableSourceID), P("@User", Op.UserCode), P("@WP", WP) };
                string sql = insert
                    ? @"INSERT INTO Sys_Lables (ID, LableCode, LableName, LableType, LableSourceID, WorkPointCode, CreateUserID, CreateDate)
                        VALUES (@ID, @Name, @Name, @Type, @Source, @WP, @User, GETDATE())"
                    : "UPDATE Sys_Lables SET LableCode = @Name, LableName = @Name, LableType = @Type, LableSourceID = @Source WHERE ID = @ID AND WorkPointCode = @WP";
                if (Exec(sql, ps) == 0) throw new Exception("数据不存在！");
            });
        }

        public string CreateLables(string txtLableName, string sel_LableType, string sel_LableSourceID) { return SaveLables(null, txtLableName, sel_LableType, sel_LableSourceID, true); }
        public string updateLables(string ID, string txtLableName, string sel_LableType, string sel_LableSourceID) { return SaveLables(ID, txtLableName, sel_LableType, sel_LableSourceID, false); }

        public string DeleteICSLabelTemplate(string keyValue)
        {
            return Try(() =>
            {
                foreach (string id in Keys(keyValue))
                    Exec("DELETE FROM Sys_Lables WHERE ID = @ID AND WorkPointCode = @WP", P("@ID", id), P("@WP", WP));
            });
        }

        /// <summary>记下模板文件名; 返回更新的行数</summary>
        public int UpLoadLabelFile(string ID, string FileName)
        {
            return Exec("UPDATE Sys_Lables SET FileAddress = @File WHERE ID = @ID AND WorkPointCode = @WP", P("@File", FileName), P("@ID", ID ?? ""), P("@WP", WP));
        }

        /// <summary>记下批次的附件; 批次号为空时不记录(返回 0)</summary>
        public int UpLoadFiles(string LotNo, string FileName)
        {
            if (string.IsNullOrWhiteSpace(LotNo)) return 0;
            return Exec(@"INSERT INTO ICSInventoryLotFile (ID, LotNo, FileName, MUSER, MUSERName, MTIME, WorkPoint) VALUES (@ID, @LotNo, @File, @MUSER, @Name, GETDATE(), @WP)",
                P("@ID", Guid.NewGuid().ToString()), P("@LotNo", LotNo.Trim()), P("@File", FileName), P("@MUSER", Op.UserCode), P("@Name", Op.UserName), P("@WP", WP));
        }
        #endregion

        #region 工厂 (BS-26, BS-27, BS-28)
        public DataTable GetWorkPointNotInID(string WorkPointCode)
        {
            return Q("SELECT F_Id, WorkPointCode, WorkPointName FROM Sys_WorkPoint WHERE WorkPointCode <> @Code ORDER BY WorkPointCode", P("@Code", WorkPointCode ?? ""));
        }

        /// <summary>keyValue: 工厂 F_Id 或代码的数组; 不能删除当前登录的工厂</summary>
        public string DeleteWorkPoint(string keyValue)
        {
            return Try(() =>
            {
                foreach (string key in Keys(keyValue))
                {
                    if (Q("SELECT F_Id FROM Sys_WorkPoint WHERE (F_Id = @Key OR WorkPointCode = @Key) AND WorkPointCode = @WP", P("@Key", key), P("@WP", WP)).Rows.Count > 0)
                        throw new Exception("不能删除当前登录的工厂！");
                    Exec("DELETE FROM Sys_WorkPoint WHERE F_Id = @Key OR WorkPointCode = @Key", P("@Key", key));
                }
            });
        }

        /// <summary>工厂间复制的主数据: 表, 决定是否已有的代码栏位, 复制的栏位</summary>
        private static readonly string[][] CloneTables =
        {
            new[] { "ICSWarehouse", "WarehouseCode", "WarehouseName, ApplyNeg" },
            new[] { "ICSInventory", "InvCode", "InvName, InvStd, InvUnit, ClassName, InvDesc, EffectiveDays, InvIQC, INVPARSETYPE, INVTYPE, INVUOM, INVMACHINETYPE" },
            new[] { "ICSVendor", "VenCode", "VenName, cVenCode, cVCName, cVenPerson, cVenPhone" },
            new[] { "ICSDepartment", "DepCode", "DepName" },
            new[] { "ICSType", "TypeCode", "TypeName, TypeClass" },
            new[] { "ICSConfiguration", "Code", "Name, Value, Enable" },
            new[] { "ICSExtensionEnable", "ColCode", "ColName, Enable" },
            new[] { "ICSColumnEnable", "ColCode", "TableCode, ColName, Enable" },
            new[] { "Sys_Language", "LanguageCode", "LanguageName" },
        };

        /// <summary>把工厂 WorkPoint 的主数据复制到工厂 WorkPointCode, 目标已有的代码跳过</summary>
        public string CloneWorkPointByCode(string WorkPoint, string WorkPointCode)
        {
            return Try(() =>
            {
                foreach (string code in new[] { WorkPoint, WorkPointCode })
                    if (Q("SELECT F_Id FROM Sys_WorkPoint WHERE WorkPointCode = @Code", P("@Code", code ?? "")).Rows.Count == 0)
                        throw new Exception("工厂不存在：" + code);
                if (WorkPoint == WorkPointCode)
                    throw new Exception("不能复制到同一工厂！");
                foreach (string[] t in CloneTables)
                {
                    string match = "t." + t[1] + " = s." + t[1] + (t[0] == "ICSColumnEnable" ? " AND t.TableCode = s.TableCode" : "");
                    Exec("INSERT INTO " + t[0] + " (ID, " + t[1] + ", " + t[2] + ", MUSER, MUSERName, MTIME, WorkPoint) SELECT CONVERT(NVARCHAR(50), NEWID()), s." + t[1] + ", "
                        + string.Join(", ", t[2].Split(',').Select(c => "s." + c.Trim())) + ", @MUSER, @Name, GETDATE(), @To FROM " + t[0]
                        + " s WHERE s.WorkPoint = @From AND NOT EXISTS (SELECT 1 FROM " + t[0] + " t WHERE t.WorkPoint = @To AND " + match + ")",
                        P("@MUSER", Op.UserCode), P("@Name", Op.UserName), P("@From", WorkPoint), P("@To", WorkPointCode));
                }
            });
        }

        /// <summary>可清理(按当前工厂)的表</summary>
        private static readonly string[] CleanTables =
        {
            "ICSWarehouse", "ICSLocation", "ICSInventory", "ICSVendor", "ICSDepartment", "ICSType", "ICSConfiguration", "ICSExtensionEnable", "ICSColumnEnable",
            "ICSBadCodeGroup", "ICSBadCode", "ICSBadReasonGroup", "ICSBadReason", "ICSInventoryBatchEnable", "ICSInventoryLocation", "ICSContainer", "ICSContainerLot",
            "ICSInspectionGroup", "ICSInspectionList", "ICSInventoryInspectionGroup", "ICSInventoryInspectionList", "ICSInspectionRulesGroup", "ICSInspectionRulesList",
            "ICSInventoryInspectionRulesGroup", "ICSInventoryLotFile", "Sys_Language",
        };

        /// <summary>清空当前工厂在该表中的数据</summary>
        public string DeleteTableByCode(string TableCode)
        {
            string table = CleanTables.FirstOrDefault(t => string.Equals(t, (TableCode ?? "").Trim(), StringComparison.OrdinalIgnoreCase));
            if (table == null)
                return "不支持清理该表：" + TableCode;
            return Try(() => Exec("DELETE FROM " + table + " WHERE WorkPoint = @WP", P("@WP", WP)));
        }
        #endregion

        #region 批次效期 (BS-29, BS-30)
        private const string LotSql = @"SELECT a.ID, a.LotNo, a.InvCode, i.InvName, a.Quantity, a.ProductDate, a.ExpirationDate, e.BatchCode FROM ICSInventoryLot a
            LEFT JOIN ICSInventory i ON a.InvCode = i.InvCode AND a.WorkPoint = i.WorkPoint
            LEFT JOIN ICSExtension e ON a.ExtensionID = e.ID WHERE a.WorkPoint = @WP";

        /// <summary>ID 或批次号</summary>
        public DataTable GetICSInventoryLotInfo(string ID)
        {
            return Q(LotSql + " AND (a.ID = @ID OR a.LotNo = @ID)", P("@WP", WP), P("@ID", ID ?? ""));
        }

        public DataTable GetICSBatchInfo(string BatchCode, string INVCode)
        {
            return Q(LotSql + " AND e.BatchCode = @Batch AND (@Inv = '' OR a.InvCode = @Inv) ORDER BY a.LotNo", P("@WP", WP), P("@Batch", BatchCode ?? ""), P("@Inv", INVCode ?? ""));
        }

        /// <summary>修改一个批次的效期; 日期不正确时返回 0</summary>
        public int UpdateExpirationDate(string ID, string ExpirationDate, string Inv, string LotNo, string InvCode, string Quantity)
        {
            DateTime date;
            if (!DateTime.TryParse(ExpirationDate, out date))
                return 0;
            return Exec("UPDATE ICSInventoryLot SET ExpirationDate = @Date, MUSER = @MUSER, MUSERName = @Name, MTIME = GETDATE() WHERE ID = @ID AND WorkPoint = @WP",
                P("@Date", date), P("@MUSER", Op.UserCode), P("@Name", Op.UserName), P("@ID", ID ?? ""), P("@WP", WP));
        }

        /// <summary>修改商品某批号(ICSExtension.BatchCode)下全部批次的效期</summary>
        public int UpdateBatchExpirationDate(string ExpirationDate, string BatchCode, string InvCode)
        {
            DateTime date;
            if (!DateTime.TryParse(ExpirationDate, out date))
                throw new Exception("效期格式不正确！");
            return Exec(@"UPDATE ICSInventoryLot SET ExpirationDate = @Date, MUSER = @MUSER, MUSERName = @Name, MTIME = GETDATE()
                WHERE WorkPoint = @WP AND InvCode = @Inv AND ExtensionID IN (SELECT ID FROM ICSExtension WHERE BatchCode = @Batch AND WorkPoint = @WP)",
                P("@Date", date), P("@MUSER", Op.UserCode), P("@Name", Op.UserName), P("@WP", WP), P("@Inv", InvCode ?? ""), P("@Batch", BatchCode ?? ""));
        }
        #endregion
    }
}
