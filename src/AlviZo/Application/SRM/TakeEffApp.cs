using System.Data;
using static AlviZo.Application.SRM.RfqDb;

namespace AlviZo.Application.SRM
{
    /// <summary>
    /// 生效价格页面的基础资料查询: 工作点、物料类型、物料、供应商.
    /// </summary>
    public class TakeEffApp
    {
        public DataTable GetWorkPint()
        {
            return Table("SELECT WorkPointCode, WorkPointName FROM Sys_WorkPoint ORDER BY WorkPointCode");
        }

        public DataTable GetMaterials()
        {
            return Table("SELECT DISTINCT InvType FROM ICSINVENTORY WHERE WorkPoint = @WorkPoint AND InvType IS NOT NULL", P("@WorkPoint", WorkPoint));
        }

        public DataTable GetInvCode()
        {
            return Table("SELECT InvCode, InvName FROM ICSINVENTORY WHERE WorkPoint = @WorkPoint ORDER BY InvCode", P("@WorkPoint", WorkPoint));
        }

        public DataTable GetVendor()
        {
            return Table("SELECT VenCode, VenName FROM ICSVendor WHERE WorkPoint = @WorkPoint ORDER BY VenCode", P("@WorkPoint", WorkPoint));
        }

        public DataTable GetInvNameType(string InvCode)
        {
            return Table("SELECT InvName, YiCode, InvType FROM ICSINVENTORY WHERE InvCode = @Code AND WorkPoint = @WorkPoint", P("@Code", InvCode), P("@WorkPoint", WorkPoint));
        }

        public string GetVenName(string VenCode)
        {
            DataTable dt = Table("SELECT VenName FROM ICSVendor WHERE VenCode = @Code AND WorkPoint = @WorkPoint", P("@Code", VenCode), P("@WorkPoint", WorkPoint));
            return dt.Rows.Count == 0 ? "" : dt.Rows[0][0].ToString();
        }
    }
}
