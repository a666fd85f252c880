using System;

namespace AlviZo.Domain._03_Entity.SRM
{
    /// <summary>
    /// 询价单(表头 ICSSORRFQ), 由询价页面的表单绑定; Items 为明细 JSON 数组 [{ITEMCODE, ITEMNAME, INVSTD, QTY, SOURCECODE, SOURCEROW, REQUIREMENT, PURCHASER}],
    /// Vendors 为供应商 JSON 数组 [{VENDORCODE, VENNAME, VENPERSON}].
    /// </summary>
    public class ICSSORRFQ
    {
        public string RFQCODE { get; set; }
        public string RFQTYPE { get; set; }
        public string WorkPoint { get; set; }
        public string PURORGANIZE { get; set; }
        public string PURTEAM { get; set; }
        public string CURRENCY { get; set; }
        public decimal? TAXRATE { get; set; }
        public string PAYMENTCONDITION { get; set; }
        public string ISSHOWPRICE { get; set; }
        public DateTime? DELIVERYDATE { get; set; }
        public string BUYPERSONCODE { get; set; }
        public string BUYPERSONNEL { get; set; }
        public string DEPTCODE { get; set; }
        public string DEPTNAME { get; set; }
        public string CHANCODE { get; set; }
        public string CHANNAME { get; set; }
        public string PT1CODE { get; set; }
        public string CUSTOMERCODE { get; set; }
        public string CUSTOMERNAME { get; set; }
        public string DOCUMENTS { get; set; }
        public string REMARK { get; set; }
        public string Items { get; set; }
        public string Vendors { get; set; }
    }
}
