using System;

namespace AlviZo.Domain._03_Entity.SRM
{
    /// <summary>
    /// 招标书抬头(ICSBidDoc), 由招标书发布页绑定; BDJson/GYSJson 为明细(物料)与受邀供应商行的 JSON 数组.
    /// </summary>
    public class ICSBicDoc
    {
        public string ID { get; set; }
        public string BidCode { get; set; }
        public string BidName { get; set; }
        public string BidUser { get; set; }
        public DateTime? StarTime { get; set; }
        public DateTime? EndTime { get; set; }
        public string Remark { get; set; }
        public string WorkPoint { get; set; }
        public string BDJson { get; set; }
        public string GYSJson { get; set; }
    }

    /// <summary>
    /// 供应商对招标书一行物料(BDID)的报价(ICSBidInfoDetail), 由投标页绑定.
    /// </summary>
    public class ICSBidInfoDetail
    {
        public string BidCode { get; set; }
        public string BDID { get; set; }
        public decimal? Price { get; set; }
        public string Remark { get; set; }
        public string WorkPoint { get; set; }
    }
}
