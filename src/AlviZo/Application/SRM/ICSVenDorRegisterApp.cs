using AlviZo.Code;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using static AlviZo.Application.SRM.VendorDb;

namespace AlviZo.Application.SRM
{
    /// <summary>
    /// 供应商注册: 预备供应商 ICSPREVENDOR(主表, 含基本与银行信息), 关联人、意向供应、各页签明细(ICSPREVENDORDetail.TABTYPE)、证件附件.
    /// TEMPVENDORCODE 取自 JSON, 没有时为注册人的账号. 列表页签的 JSON 为 {TEMPVENDORCODE, rows:[...]}, 保存时替换该页签的全部行.
    /// </summary>
    public class ICSVenDorRegisterApp
    {
        static readonly string[] BasicCols = { "TEMPVENDORNAME", "CONTACTEMAIL", "LEGALPERSON", "CREDITCODE", "COUNTRY", "CURRENCY", "ADDRESS", "BUSINESSSCOPE" };
        static readonly string[] BankCols = { "BANKNAME", "BANKACCOUNT" };
        static readonly string[] DetailCols = { "ITEMNAME", "ITEMSPEC", "QTY", "PHONE", "EMAIL", "REMARK" };
        static readonly string[] PersonCols = { "PERSONNAME", "RELATION", "IDCARD", "PHONE" };
        static readonly string[] SupplyCols = { "INVNAME", "INVSTD", "NATURE", "ENTERPRISE" };
        // 设备流程相关页签, 随 TemporarySave 的 keyValueobj 保存
        static readonly string[] MakeTabs = { "ShipmentControl", "Equipment", "ChemicalSubstances", "Product", "CheckEquipment", "MainProcess" };
        const string Vendor = "SELECT TEMPVENDORCODE, TEMPVENDORNAME, VENDORCODE, WorkPoint, CONTACTEMAIL, RegistrationStatus, LEGALPERSON, CREDITCODE, COUNTRY, CURRENCY, ADDRESS, BUSINESSSCOPE, BANKNAME, BANKACCOUNT, CREATETIME FROM ICSPREVENDOR";

        static string Code(JToken o)
        {
            string code = Str(o, "TEMPVENDORCODE");
            return code != "" ? code : OperatorProvider.Provider.GetCurrent().UserCode;
        }

        #region 下拉框
        public object GetU8Country() { return Erp("SELECT cCountryCode, cCountryName FROM {0}.dbo.Country ORDER BY cCountryCode"); }
        public object GetU9CountryByPN() { return GetU8Country(); }
        public object GetU8cVenExch() { return Erp("SELECT cexch_code, cexch_name FROM {0}.dbo.foreigncurrency ORDER BY cexch_code"); }
        public object GetU9cVenExchByPN() { return GetU8cVenExch(); }
        public object GetBuisece() { return Items("Business"); }
        public object GetItemDetailsByPosition() { return Items("Position"); }
        public DataTable ToLoadInfo(string RoleEnCode, string WorkPoint) { return Items(RoleEnCode); }
        public DataTable ToLoadInfoByPN(string RoleEnCode, string WorkPoint) { return Items(RoleEnCode); }
        public object GetCertiFicateTypeName(string WorkPoint) { return new CertifiCationApp().GetCertiFicateTypeName(WorkPoint); }

        /// <summary>当前注册人的人员资格</summary>
        public object GetSApplyTestSubGridJson() { return Tab("PersonnelStatus", Code(null)); }

        /// <summary>当前注册人意向供应中性质为送货商的企业</summary>
        public object GetEnterpriseByPerson()
        {
            return Table("SELECT DISTINCT ENTERPRISE FROM ICSPREVENDORIntendedSupply WHERE TEMPVENDORCODE = @Code AND NATURE = N'送货商'", "@Code", Code(null));
        }
        #endregion

        #region 检查
        public bool SeachVendorName(string TEMPVENDORNAME, string WorkPoint)
        {
            return Table("SELECT TEMPVENDORCODE FROM ICSPREVENDOR WHERE TEMPVENDORNAME = @Name AND WorkPoint = @WorkPoint", "@Name", TEMPVENDORNAME ?? "", "@WorkPoint", WorkPoint ?? "").Rows.Count > 0;
        }

        public bool SeachVendorNameByOld(string TEMPVENDORNAME, string WorkPoint)
        {
            return Table("SELECT VenCode FROM ICSVendor WHERE VenName = @Name AND WorkPoint = @WorkPoint", "@Name", TEMPVENDORNAME ?? "", "@WorkPoint", WorkPoint ?? "").Rows.Count > 0;
        }

        public bool GetCountC(string CONTACTEMAIL, string WorkPoint)
        {
            return Table("SELECT TEMPVENDORCODE FROM ICSPREVENDOR WHERE CONTACTEMAIL = @Mail AND WorkPoint = @WorkPoint", "@Mail", CONTACTEMAIL ?? "", "@WorkPoint", WorkPoint ?? "").Rows.Count > 0;
        }

        /// <summary>空字符串表示是正式供应商</summary>
        public string ISRegistr(string VENDORCODE)
        {
            return Table("SELECT VenCode FROM ICSVendor WHERE VenCode = @Code", "@Code", VENDORCODE ?? "").Rows.Count > 0 ? "" : "供应商编码" + VENDORCODE + "不是正式供应商！";
        }

        public DataTable SeachVendorWorkprint(string TEMPVENDORCODE, string TEMPVENDORNAME)
        {
            return Table("SELECT WorkPoint FROM ICSPREVENDOR WHERE TEMPVENDORCODE = @Code OR TEMPVENDORNAME = @Name", "@Code", TEMPVENDORCODE ?? "", "@Name", TEMPVENDORNAME ?? "");
        }

        public DataTable GetICSPREVENDORStatus(string TEMPVENDORCODE)
        {
            return Table("SELECT RegistrationStatus FROM ICSPREVENDOR WHERE TEMPVENDORCODE = @Code", "@Code", TEMPVENDORCODE ?? "");
        }

        public DataTable GetPREVENDORRelatedPersonStatus(string TEMPVENDORCODE)
        {
            return Table("SELECT ID FROM ICSPREVENDORRelatedPerson WHERE TEMPVENDORCODE = @Code", "@Code", TEMPVENDORCODE ?? "");
        }

        public DataTable GetPreVendorPersonnelStatus(string TEMPVENDORCODE) { return Tab("PersonnelStatus", TEMPVENDORCODE); }

        /// <summary>企查查: 法人等工商信息</summary>
        public object GetQCC(string TEMPVENDORNAME) { return Qcc(TEMPVENDORNAME); }

        /// <summary>企查查: 统一社会信用代码(营业执照号)</summary>
        public object GetCreditCode(string TEMPVENDORNAME)
        {
            JToken r = Qcc(TEMPVENDORNAME);
            return new JObject { { "Name", r["Name"] }, { "CreditCode", r["CreditCode"] } };
        }

        static JToken Qcc(string name)
        {
            JObject answer = Call("QccUrl", "?keyword=" + Uri.EscapeDataString(name ?? ""), null);
            if (Str(answer, "Status") != "200")
                throw new Exception("企查查未查到该企业：" + Str(answer, "Message"));
            return answer["Result"];
        }
        #endregion

        #region 暂存与提交
        public string BasicInfoCreate(string keyValue)
        {
            return Try(() =>
            {
                JObject o = Obj(keyValue);
                if (Str(o, "TEMPVENDORNAME") == "")
                    throw new Exception("供应商名称不能为空！");
                string code = Code(o);
                if (Update("ICSPREVENDOR", o, BasicCols, "TEMPVENDORCODE", code) == 0)
                {
                    string wp = Str(o, "WorkPoint");
                    Insert("ICSPREVENDOR", o, BasicCols, "@TEMPVENDORCODE", code, "@WorkPoint", wp != "" ? wp : VendorDb.WorkPoint,
                        "@RegistrationStatus", "暂存", "@CREATEPERSON", User, "@CREATETIME", DateTime.Now);
                }
            });
        }

        public string BankInfoCreate(string keyValue)
        {
            return Try(() =>
            {
                JObject o = Obj(keyValue);
                if (Update("ICSPREVENDOR", o, BankCols, "TEMPVENDORCODE", Code(o)) == 0)
                    throw new Exception("请先暂存基本信息！");
            });
        }

        public string BankInfoCreateByPN(string keyValue) { return BankInfoCreate(keyValue); }
        public string GridPanelCreate(string keyValue) { return Try(() => Rows("ICSPREVENDORRelatedPerson", null, PersonCols, Obj(keyValue))); }
        public string GridPanelCreateByPN(string keyValue) { return GridPanelCreate(keyValue); }
        public string BusinessUserInfoCreate(string keyValue) { return Try(() => Rows("ICSPREVENDORDetail", "BusinessUser", DetailCols, Obj(keyValue))); }
        public string VENDORPersonnelStatusCreate(string keyValue) { return Try(() => Rows("ICSPREVENDORDetail", "PersonnelStatus", DetailCols, Obj(keyValue))); }
        public string CheckoutInfoCreate(string keyValue) { return Try(() => Rows("ICSPREVENDORDetail", "Contact", DetailCols, Obj(keyValue))); }
        public string CheckoutInfoCreateByPN(string keyValue) { return CheckoutInfoCreate(keyValue); }
        public string SalesVolumeCreate(string keyValue) { return Try(() => Rows("ICSPREVENDORDetail", "Sales", DetailCols, Obj(keyValue))); }
        public string IntendedSupplyCreate(string keyValue) { return Try(() => Rows("ICSPREVENDORIntendedSupply", null, SupplyCols, Obj(keyValue))); }

        /// <summary>替换一个列表页签的行; tab 为空时整表即一个页签</summary>
        static void Rows(string table, string tab, string[] cols, JObject o)
        {
            string code = Code(o);
            Exec("DELETE FROM " + table + " WHERE TEMPVENDORCODE = @Code" + (tab == null ? "" : " AND TABTYPE = @Tab"), "@Code", code, "@Tab", tab);
            foreach (JToken row in (o["rows"] as JArray) ?? new JArray())
            {
                if (tab == null)
                    Insert(table, row, cols, "@ID", Guid.NewGuid().ToString(), "@TEMPVENDORCODE", code);
                else
                    Insert(table, row, cols, "@ID", Guid.NewGuid().ToString(), "@TEMPVENDORCODE", code, "@TABTYPE", tab);
            }
        }

        /// <summary>一次保存全部页签(空的跳过); keyValueVENDORCERTIFICATE 为证件行 [{ID, ENDDATE}], keyValueobj 为设备流程页签 {TEMPVENDORCODE, Equipment:[...], ...}</summary>
        public string TemporarySave(string keyValueVENDORBasic, string keyValueVENDORBank, string keyValueVENDORRelatedPerson, string keyValueVENDORContact, string keyValueVENDORPersonnelStatus, string keyValueVENDORProductionInspection, string keyValueobjVENDORSales, string keyValueobjVENDORIntendedSupply, string keyValueVENDORCERTIFICATE, string keyValueobj)
        {
            var steps = new Func<string>[]
            {
                () => string.IsNullOrWhiteSpace(keyValueVENDORBasic) ? "" : BasicInfoCreate(keyValueVENDORBasic),
                () => string.IsNullOrWhiteSpace(keyValueVENDORBank) ? "" : BankInfoCreate(keyValueVENDORBank),
                () => string.IsNullOrWhiteSpace(keyValueVENDORRelatedPerson) ? "" : GridPanelCreate(keyValueVENDORRelatedPerson),
                () => string.IsNullOrWhiteSpace(keyValueVENDORContact) ? "" : CheckoutInfoCreate(keyValueVENDORContact),
                () => string.IsNullOrWhiteSpace(keyValueVENDORPersonnelStatus) ? "" : VENDORPersonnelStatusCreate(keyValueVENDORPersonnelStatus),
                () => string.IsNullOrWhiteSpace(keyValueVENDORProductionInspection) ? "" : Try(() => Rows("ICSPREVENDORDetail", "ProductionInspection", DetailCols, Obj(keyValueVENDORProductionInspection))),
                () => string.IsNullOrWhiteSpace(keyValueobjVENDORSales) ? "" : SalesVolumeCreate(keyValueobjVENDORSales),
                () => string.IsNullOrWhiteSpace(keyValueobjVENDORIntendedSupply) ? "" : IntendedSupplyCreate(keyValueobjVENDORIntendedSupply),
                () => Try(() =>
                {
                    foreach (JToken row in Arr(keyValueVENDORCERTIFICATE))
                        Exec("UPDATE ICSVENDORCERTIFICATE SET ENDDATE = @ENDDATE WHERE ID = @ID", "@ENDDATE", Val("ENDDATE", row), "@ID", Str(row, "ID"));
                }),
                () => Try(() =>
                {
                    JObject o = Obj(keyValueobj);
                    foreach (string tab in MakeTabs)
                        if (o[tab] != null)
                            Rows("ICSPREVENDORDetail", tab, DetailCols, new JObject { { "TEMPVENDORCODE", Code(o) }, { "rows", o[tab] } });
                })
            };
            foreach (var step in steps)
            {
                string err = step();
                if (err != "") return err;
            }
            return "";
        }

        public string TemporarySaveByPN(string a, string b, string c, string d, string e, string f, string g, string h, string i, string j) { return TemporarySave(a, b, c, d, e, f, g, h, i, j); }

        /// <summary>提交新供应商注册: 暂存或被拒绝的注册转为待初审</summary>
        public string SubmitVendorRegister(string keyValue) { return Submit(Obj(keyValue), null); }
        public string SubmitVendorRegisterByYL(string keyValue) { return SubmitVendorRegister(keyValue); }

        /// <summary>老供应商变更: keyValue 另带 VENDORCODE(须为正式供应商)</summary>
        public string SubmitOldVendorRegister(string keyValue)
        {
            JObject o = Obj(keyValue);
            string err = ISRegistr(Str(o, "VENDORCODE"));
            if (err != "") throw new Exception(err);
            return Submit(o, Str(o, "VENDORCODE"));
        }

        static string Submit(JObject o, string venCode)
        {
            string code = Code(o);
            DataRow r = Row("SELECT RegistrationStatus FROM ICSPREVENDOR WHERE TEMPVENDORCODE = @Code", "@Code", code);
            if (r == null) throw new Exception("请先暂存供应商基本信息！");
            string status = r["RegistrationStatus"].ToString();
            if (status != "暂存" && status != "审核拒绝") throw new Exception("该注册已提交（" + status + "），不能重复提交！");
            Exec("UPDATE ICSPREVENDOR SET RegistrationStatus = N'待初审', VENDORCODE = ISNULL(@Ven, VENDORCODE) WHERE TEMPVENDORCODE = @Code", "@Ven", venCode, "@Code", code);
            return "提交成功，请等待审核！";
        }
        #endregion

        #region 列表
        static DataTable Grid(string table, string cols, string code, ref Pagination p, string tab = null)
        {
            return VendorDb.Grid("SELECT " + cols + " FROM " + table + " WHERE TEMPVENDORCODE = @Code" + (tab == null ? "" : " AND TABTYPE = @Tab"), "ID", ref p, "@Code", code ?? "", "@Tab", tab);
        }

        static DataTable Tab(string tab, string code)
        {
            return Table("SELECT ID, TEMPVENDORCODE, ITEMNAME, ITEMSPEC, QTY, PHONE, EMAIL, REMARK FROM ICSPREVENDORDetail WHERE TEMPVENDORCODE = @Code AND TABTYPE = @Tab", "@Code", code ?? "", "@Tab", tab);
        }

        const string DetailList = "ID, TEMPVENDORCODE, ITEMNAME, ITEMSPEC, QTY, PHONE, EMAIL, REMARK";
        public DataTable GetPreVendorPersonnelStatusGrid(string code, ref Pagination p) { return Grid("ICSPREVENDORDetail", DetailList, code, ref p, "PersonnelStatus"); }
        public DataTable GetIntendedSupply(string code, ref Pagination p) { return Grid("ICSPREVENDORIntendedSupply", "ID, TEMPVENDORCODE, INVNAME, INVSTD, NATURE, ENTERPRISE", code, ref p); }
        public DataTable GetGridJsonByShipmentControl(string code, ref Pagination p) { return Grid("ICSPREVENDORDetail", DetailList, code, ref p, "ShipmentControl"); }
        public DataTable GetGridJsonByEquipment(string code, ref Pagination p) { return Grid("ICSPREVENDORDetail", DetailList, code, ref p, "Equipment"); }
        public DataTable GetGridJsonByEquipmentByPN(string code, ref Pagination p) { return GetGridJsonByEquipment(code, ref p); }
        public DataTable GetGridJsonByChemicalSubstances(string code, ref Pagination p) { return Grid("ICSPREVENDORDetail", DetailList, code, ref p, "ChemicalSubstances"); }
        public DataTable GetGridJsonByProduct(string code, ref Pagination p) { return Grid("ICSPREVENDORDetail", DetailList, code, ref p, "Product"); }
        public DataTable GetGridJsonByCheckEquipment(string code, ref Pagination p) { return Grid("ICSPREVENDORDetail", DetailList, code, ref p, "CheckEquipment"); }
        public DataTable GetGridJsonByCheckEquipmentByPN(string code, ref Pagination p) { return GetGridJsonByCheckEquipment(code, ref p); }
        public DataTable GetGridJsonByMainProcess(string code, ref Pagination p) { return Grid("ICSPREVENDORDetail", DetailList, code, ref p, "MainProcess"); }
        public DataTable GetVENDORCERTIFICATE(string code, ref Pagination p) { return Grid("ICSVENDORCERTIFICATE", "ID, TEMPVENDORCODE, VenCode, ADDITION1, ENDDATE, FILENAME, CREATETIME", code, ref p); }

        /// <summary>送货企业端: 该注册或已转正的供应商 VenCode 的证件</summary>
        public DataTable GetVENDORCERTIFICATEbySH(string code, ref Pagination p, string VenCode)
        {
            return VendorDb.Grid("SELECT ID, TEMPVENDORCODE, VenCode, ADDITION1, ENDDATE, FILENAME, CREATETIME FROM ICSVENDORCERTIFICATE WHERE TEMPVENDORCODE = @Code OR VenCode = @Ven",
                "ID", ref p, "@Code", code ?? "", "@Ven", VenCode ?? "");
        }

        /// <summary>当前工作点的注册(待初审等), TEMPVENDORCODE 为空时全部</summary>
        public DataTable GetGridJson(string code, ref Pagination p)
        {
            return VendorDb.Grid(Vendor + " WHERE WorkPoint = @WorkPoint AND TEMPVENDORCODE LIKE @Code", "TEMPVENDORCODE", ref p, "@WorkPoint", VendorDb.WorkPoint, "@Code", "%" + code + "%");
        }
        public DataTable GetGridJsonByPN(string code, ref Pagination p) { return GetGridJson(code, ref p); }
        public DataTable GetGridJsonOrderBy(string code, ref Pagination p)
        {
            p.sidx = "CREATETIME";
            return GetGridJson(code, ref p);
        }
        public DataTable GetGridJsonOrderByPN(string code, ref Pagination p) { return GetGridJsonOrderBy(code, ref p); }

        public object GetFileInfo(string code)
        {
            return Table("SELECT ID, ADDITION1, FILENAME, ENDDATE FROM ICSVENDORCERTIFICATE WHERE TEMPVENDORCODE = @Code", "@Code", code ?? "");
        }

        public object GetOldVenDor(string Account)
        {
            return Table("SELECT VenCode, VenName, WorkPoint FROM ICSVendor WHERE VenCode = @Code", "@Code", Account ?? "");
        }
        #endregion

        #region 删除与审核
        public void DeleteFileInfo(string ID) { Exec("DELETE FROM ICSVENDORCERTIFICATE WHERE ID = @ID", "@ID", ID ?? ""); }
        public void DeleteICSPREVENDORRelatedPerson(string ID) { Exec("DELETE FROM ICSPREVENDORRelatedPerson WHERE ID = @ID", "@ID", ID ?? ""); }
        public void DeleteICSPREVENDORIntendedSupply(string ID) { Exec("DELETE FROM ICSPREVENDORIntendedSupply WHERE ID = @ID", "@ID", ID ?? ""); }
        static void Del(string tab, string ID) { Exec("DELETE FROM ICSPREVENDORDetail WHERE ID = @ID AND TABTYPE = @Tab", "@ID", ID ?? "", "@Tab", tab); }
        public void EquipmentDel(string ID) { Del("Equipment", ID); }
        public void ShipmentControlDel(string ID) { Del("ShipmentControl", ID); }
        public void ChemicalSubstancesDel(string ID) { Del("ChemicalSubstances", ID); }
        public void CheckEquipmentDel(string ID) { Del("CheckEquipment", ID); }
        public void ProductDel(string ID) { Del("Product", ID); }
        public void MainProcessDel(string ID) { Del("MainProcess", ID); }

        /// <summary>审核通过: 注册得到供应商编码, 成为正式供应商(ICSVendor)</summary>
        public void TemporaryAuditing(string TEMPVENDORCODE, string VenCode) { Audit(TEMPVENDORCODE, VenCode, "待初审", true); }
        /// <summary>生产类: 采购审核后待经理审核, 经理审核后通过</summary>
        public void CGTemporaryAuditingByPN(string TEMPVENDORCODE, string VenCode) { Audit(TEMPVENDORCODE, VenCode, "待初审", false); }
        public void JLTemporaryAuditingByPN(string TEMPVENDORCODE, string VenCode) { Audit(TEMPVENDORCODE, VenCode, "待经理审核", true); }

        static void Audit(string code, string venCode, string from, bool done)
        {
            if (string.IsNullOrWhiteSpace(venCode)) throw new Exception("请输入供应商编码！");
            DataRow r = Row("SELECT TEMPVENDORNAME, WorkPoint, RegistrationStatus FROM ICSPREVENDOR WHERE TEMPVENDORCODE = @Code", "@Code", code ?? "");
            if (r == null) throw new Exception("供应商注册信息不存在！");
            if (r["RegistrationStatus"].ToString() != from) throw new Exception("该注册不是" + from + "状态！");
            Exec("UPDATE ICSPREVENDOR SET RegistrationStatus = @Status, VENDORCODE = @Ven WHERE TEMPVENDORCODE = @Code", "@Status", done ? "审核通过" : "待经理审核", "@Ven", venCode, "@Code", code);
            if (!done) return;
            Exec("UPDATE ICSVENDORCERTIFICATE SET VenCode = @Ven WHERE TEMPVENDORCODE = @Code", "@Ven", venCode, "@Code", code);
            if (Row("SELECT VenCode FROM ICSVendor WHERE VenCode = @Ven AND WorkPoint = @WorkPoint", "@Ven", venCode, "@WorkPoint", r["WorkPoint"]) == null)
                Exec("INSERT INTO ICSVendor (ID, VenCode, VenName, cVenCode, cVCName, WorkPoint) VALUES (@ID, @Ven, @Name, @Ven, @Name, @WorkPoint)",
                    "@ID", Guid.NewGuid().ToString(), "@Ven", venCode, "@Name", r["TEMPVENDORNAME"], "@WorkPoint", r["WorkPoint"]);
        }

        /// <summary>审核拒绝, BUSINESSSCOPE 为审核后的经营范围</summary>
        public void TemporaryAuditingRefuse(string TEMPVENDORCODE, string BUSINESSSCOPE)
        {
            if (Exec("UPDATE ICSPREVENDOR SET RegistrationStatus = N'审核拒绝', BUSINESSSCOPE = @Scope WHERE TEMPVENDORCODE = @Code", "@Scope", BUSINESSSCOPE, "@Code", TEMPVENDORCODE ?? "") == 0)
                throw new Exception("供应商注册信息不存在！");
        }
        #endregion

        #region 附件
        /// <summary>证件附件: ID 为注册(TEMPVENDORCODE), GGUID 为证件行(空时新增), ADDITION1 为证件名称</summary>
        public void UpLoadFileBYVendor(string ID, string ENDDATE, string FILENAME, string LOCCLIENT, string GGUID, string ADDITION1)
        {
            var row = new JObject { { "ENDDATE", ENDDATE }, { "FILENAME", FILENAME }, { "LOCCLIENT", LOCCLIENT }, { "ADDITION1", ADDITION1 } };
            string[] cols = { "ENDDATE", "FILENAME", "LOCCLIENT", "ADDITION1" };
            if (string.IsNullOrEmpty(GGUID) || Update("ICSVENDORCERTIFICATE", row, cols, "ID", GGUID) == 0)
                Insert("ICSVENDORCERTIFICATE", row, cols, "@ID", string.IsNullOrEmpty(GGUID) ? Guid.NewGuid().ToString() : GGUID, "@TEMPVENDORCODE", ID, "@CREATETIME", DateTime.Now);
        }

        /// <summary>注册人上传的附件, Type 为附件类别</summary>
        public int UpLoadFile(string fileName, string Type)
        {
            return Insert("ICSVENDORCERTIFICATE", new JObject { { "FILENAME", fileName }, { "ADDITION1", Type } }, new[] { "FILENAME", "ADDITION1" },
                "@ID", Guid.NewGuid().ToString(), "@TEMPVENDORCODE", Code(null), "@CREATETIME", DateTime.Now);
        }
        #endregion
    }
}
