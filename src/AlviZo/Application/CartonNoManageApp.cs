using AlviZo.Code;
using AlviZo.Data.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using static AlviZo.Application.ASNManageApp;

namespace AlviZo.Application
{
    /// <summary>
    /// 箱号(ICSITEMLot2Carton): 供应商把批次装箱; 箱内批次一旦加入送货单, 箱就不能再删.
    /// </summary>
    public class CartonNoManageApp
    {
        private readonly ASNManageApp asn = new ASNManageApp();

        public DataTable GetGridJson(string queryJson, ref Pagination pagination)
        {
            return Cartons(queryJson, ref pagination, null, false);
        }

        public DataTable GetSubGridJson(string CartonNo, ref Pagination pagination)
        {
            return CartonLots(CartonNo, ref pagination);
        }

        public int CreateItemLotNo(string POCode, string PORow, string keyValue) { return asn.CreateItemLotNo(POCode, PORow, keyValue); }

        public DataTable GetSubGridJsonByCreate(string POCode, string PORow) { return asn.GetSubGridJsonByCreate(POCode, PORow); }

        public DataTable GetVendorLotNo(string VenCode, string WorkPoint) { return asn.GetVendorLotNo(VenCode, WorkPoint); }

        public DataTable GetVendor() { return Vendors(); }

        public string GetCartonNo(string WorkPoint)
        {
            return NextCode("CT", "ICSITEMLot2Carton", "CartonNO", WP(WorkPoint));
        }

        public string GetCartonNoByPerson(string VenCode, string WorkPoint)
        {
            return GetCartonNo(WorkPoint);
        }

        /// <summary>批次装箱: json 为 [{LotNo}] (已去掉两端方括号); 批次须存在、未装箱、未在送货单上</summary>
        public string CheckCartonNo(string json, string CartonNo, string WorkPoint)
        {
            if (string.IsNullOrEmpty(CartonNo))
                return "箱号不能为空！";
            string wp = WP(WorkPoint);
            var lots = new List<DataRow>();
            foreach (var lc in LotsOf(Items(json)))
            {
                DataRow lot = ("SELECT l.LotNo, po.VenCode, c.CartonNO, CASE WHEN " + string.Format(ASNManageApp.OnAsn, "l.LotNo") + " THEN 1 ELSE 0 END AS OnAsn"
                    + LotJoins + " WHERE l.LotNo = @LotNo AND l.WorkPoint = @WorkPoint")
                    .GetDataRowBySql(new SqlParameter("@LotNo", lc.Key ?? ""), new SqlParameter("@WorkPoint", wp));
                if (lot == null)
                    return "批次" + lc.Key + "不存在！";
                if (lot["CartonNO"] != DBNull.Value)
                    return "批次" + lc.Key + "已装箱(" + lot["CartonNO"] + ")！";
                if (Convert.ToInt32(lot["OnAsn"]) > 0)
                    return "批次" + lc.Key + "已在送货单中！";
                lots.Add(lot);
            }
            if (lots.Count == 0)
                return "请选择批次！";
            foreach (DataRow lot in lots)
                SqlHelper.ExecuteNonQuery(@"INSERT INTO ICSITEMLot2Carton (ID, CartonNO, LotNO, VenCode, MUSER, MTIME, WorkPoint)
                    VALUES (@ID, @CartonNo, @LotNo, @VenCode, @MUSER, GETDATE(), @WorkPoint)",
                    new SqlParameter("@ID", Guid.NewGuid().ToString()), new SqlParameter("@CartonNo", CartonNo), new SqlParameter("@LotNo", lot["LotNo"]),
                    new SqlParameter("@VenCode", lot["VenCode"]), new SqlParameter("@MUSER", Op.UserCode), new SqlParameter("@WorkPoint", wp));
            return "";
        }

        /// <summary>把批次移出箱: keyValue 为 ICSITEMLot2Carton.ID 列表</summary>
        public string DeleteItemLot(string keyValue)
        {
            return DeleteInfo(keyValue, null);
        }

        public string DeleteInfo(string keyValue, string WorkPoint)
        {
            var ps = new List<SqlParameter> { new SqlParameter("@WorkPoint", WP(WorkPoint)) };
            string ids = In(Keys(keyValue), "ID", ps);
            if (SqlHelper.GetDataTableBySql("SELECT 1 FROM ICSITEMLot2Carton c WHERE c.ID IN ("
                + ids + ") AND c.WorkPoint = @WorkPoint AND " + string.Format(ASNManageApp.OnAsn, "c.LotNO"), Copy(ps)).Rows.Count > 0)
                return "批次已在送货单中，不能移出！";
            SqlHelper.ExecuteNonQuery("DELETE FROM ICSITEMLot2Carton WHERE ID IN (" + ids + ") AND WorkPoint = @WorkPoint", ps.ToArray());
            return "";
        }

        public string DeleteCartonNos(string keyValue, string WorkPoint)
        {
            return DeleteCartonNo(keyValue, WorkPoint);
        }

        /// <summary>删除箱号(箱内批次移出): keyValue 为箱号列表; 箱内批次已在送货单上的不能删</summary>
        public string DeleteCartonNo(string keyValue, string Work)
        {
            var ps = new List<SqlParameter> { new SqlParameter("@WorkPoint", WP(Work)) };
            string cartons = In(Keys(keyValue), "CartonNo", ps);
            DataTable used = SqlHelper.GetDataTableBySql("SELECT c.CartonNO FROM ICSITEMLot2Carton c WHERE c.CartonNO IN ("
                + cartons + ") AND c.WorkPoint = @WorkPoint AND " + string.Format(ASNManageApp.OnAsn, "c.LotNO"), Copy(ps));
            if (used.Rows.Count > 0)
                return "箱号" + used.Rows[0][0] + "已在送货单中，不能删除！";
            SqlHelper.ExecuteNonQuery("DELETE FROM ICSITEMLot2Carton WHERE CartonNO IN (" + cartons + ") AND WorkPoint = @WorkPoint", ps.ToArray());
            return "";
        }

        /// <summary>可装箱的批次: 未装箱、未在送货单上</summary>
        public DataTable GetInfoBySelectItemCode(string queryJson, ref Pagination pagination)
        {
            return AvailableLots(queryJson, ref pagination, null, true);
        }

        private static SqlParameter[] Copy(List<SqlParameter> ps)
        {
            return ps.ConvertAll(p => new SqlParameter(p.ParameterName, p.Value)).ToArray();
        }
    }
}
