namespace AlviZo.Domain.Entity.SystemManage
{
    /// <summary>客户(Sys_Customer)</summary>
    public class CustomerEntity
    {
        public string F_Id { get; set; }
        public string F_CusCode { get; set; }
        public string F_CusName { get; set; }
    }
}
