using System;

namespace AlviZo.Domain.Entity.ProductManage
{
    /// <summary>产品(ICSProduct)</summary>
    public class ICSProductEntity
    {
        public string F_Id { get; set; }
        public string ProductSN { get; set; }
        public string ProductName { get; set; }
        public string Spec { get; set; }
        public decimal? Amount { get; set; }
        public decimal? InvQty { get; set; }
        public bool? IsLock { get; set; }
        public string F_Location { get; set; }
        public DateTime? F_CreatorTime { get; set; }
    }

    /// <summary>客户折扣率 / Rapaport 价格(ICSDiscountRate)</summary>
    public class ICSDiscountRateEntity
    {
        public string F_Id { get; set; }
        public string CusCode { get; set; }
        public decimal? StartValue { get; set; }
        public decimal? EndValue { get; set; }
        public string WHType { get; set; }
        public decimal? Discount { get; set; }
    }

    /// <summary>客户折扣率表单: C 与 P 两类各三个区间</summary>
    public class ICSDiscountRateListEntity
    {
        public string CusCode { get; set; }
        public decimal? DiscountC1 { get; set; }
        public decimal? DiscountC2 { get; set; }
        public decimal? DiscountC3 { get; set; }
        public decimal? DiscountP1 { get; set; }
        public decimal? DiscountP2 { get; set; }
        public decimal? DiscountP3 { get; set; }
    }

    /// <summary>预售单(ICSProductPreSell)</summary>
    public class ICSProductPreSellEntity
    {
        public string F_Id { get; set; }
        public string PreSellNo { get; set; }
        public string CustomerId { get; set; }
        public string CustomerName { get; set; }
        public bool IsConfirm { get; set; }
        public string ConfirmUserId { get; set; }
        public DateTime? ConfirmTime { get; set; }
        public string F_CreatorUserId { get; set; }
        public DateTime? F_CreatorTime { get; set; }
        public string F_Location { get; set; }
    }

    /// <summary>预售单明细(ICSProductPreSellDetail)</summary>
    public class ICSProductPreSellDetailEntity
    {
        public string F_Id { get; set; }
        public string PreSell_Id { get; set; }
        public string Product_Id { get; set; }
        public string Product_SN { get; set; }
        public DateTime? PreSellTime { get; set; }
        public int? Status { get; set; }
        public string F_CreatorUserId { get; set; }
        public DateTime? F_CreatorTime { get; set; }
    }
}
