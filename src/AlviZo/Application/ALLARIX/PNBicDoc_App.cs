using AlviZo.Code;
using System.Data;

namespace AlviZo.Application.ALLARIX
{
    /// <summary>
    /// ALLARIX 的招标书发布: 与 SRM 相同, 表格的 Pagination 以 ref 传入.
    /// </summary>
    public class PNBicDoc_PublishApp : SRM.BicDoc_PublishApp
    {
        public DataTable GetGridJson(string queryJson, ref Pagination p) => GetGridJson(queryJson, out p);
        public DataTable GetBidDocBDInfoByCode(string queryJson, ref Pagination p) => GetBidDocBDInfoByCode(queryJson, out p);
        public DataTable GetBidDocBDInfoByBidCode(string queryJson, ref Pagination p, string WorkPoint) => GetBidDocBDInfoByBidCode(queryJson, out p, WorkPoint);
        public DataTable GetBidDocGYSInfoByCode(string queryJson, ref Pagination p, string WorkPoint) => GetBidDocGYSInfoByCode(queryJson, out p, WorkPoint);
        public DataTable GetItemList(string queryJson, ref Pagination p, string WorkPoint) => GetItemList(queryJson, out p, WorkPoint);
        public DataTable GetVendorList(string queryJson, ref Pagination p, string WorkPoint) => GetVendorList(queryJson, out p, WorkPoint);
        public DataTable GetSubGridJsonBid(string STNO, ref Pagination p, string WorkPoint) => GetSubGridJsonBid(STNO, out p, WorkPoint);
        public DataTable GetBicDocByPU(string queryJson, ref Pagination p, string WorkPoint) => GetBicDocByPU(queryJson, out p, WorkPoint);
    }

    /// <summary>
    /// ALLARIX 的供应商投标: 与 SRM 的 BicDoc_SellerApp 相同.
    /// </summary>
    public class PNBicDoc_SellerApp : SRM.BicDoc_SellerApp
    {
    }
}
