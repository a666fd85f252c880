using System.Runtime.Serialization;
using System.ServiceModel;

namespace AlviZo.Web.ServiceReference1
{
    /// <summary>U8 销售订单表头</summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/U8ERP5")]
    public class SO_SOMain
    {
        [DataMember] public string cSOCode { get; set; }
        [DataMember] public string cCusCode { get; set; }
        [DataMember] public bool isDel { get; set; }
        [DataMember] public string UserCode { get; set; }
        [DataMember] public SO_SODetails[] bodyList { get; set; }
    }

    /// <summary>U8 销售订单表体</summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/U8ERP5")]
    public class SO_SODetails
    {
        [DataMember] public string cInvCode { get; set; }
        [DataMember] public decimal iPrice { get; set; }
    }

    /// <summary>U8 接口的处理结果</summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/U8ERP5")]
    public class Result
    {
        [DataMember] public bool IsSuccess { get; set; }
        [DataMember] public string MESSAGE { get; set; }
    }

    [ServiceContract(Namespace = "http://tempuri.org/", ConfigurationName = "ServiceReference1.IU8ERP5")]
    public interface IU8ERP5
    {
        [OperationContract(Action = "http://tempuri.org/IU8ERP5/InsertRd32", ReplyAction = "http://tempuri.org/IU8ERP5/InsertRd32Response")]
        Result InsertRd32(SO_SOMain[] list);
    }

    /// <summary>
    /// U8 ERP 接口客户端, 地址取自 Web.config 的 system.serviceModel/client
    /// </summary>
    public class U8ERP5Client : ClientBase<IU8ERP5>, IU8ERP5
    {
        public Result InsertRd32(SO_SOMain[] list)
        {
            return Channel.InsertRd32(list);
        }
    }
}
