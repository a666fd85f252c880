using System.Web;

namespace AlviZo.Code
{
    /// <summary>
    /// 当前登录人: 内部用户带工作点 Location, 供应商用户另带 VenCode.
    /// </summary>
    public class OperatorModel
    {
        public string UserId { get; set; }
        public string UserCode { get; set; }
        public string UserName { get; set; }
        public string Location { get; set; }
        public string VenCode { get; set; }
    }

    /// <summary>
    /// 登录信息保存在会话(Session)中: 登录时写入, 退出时清除.
    /// </summary>
    public class OperatorProvider
    {
        private const string LoginKey = "AlviZo_LoginUser";

        public static OperatorProvider Provider
        {
            get { return new OperatorProvider(); }
        }

        public OperatorModel GetCurrent()
        {
            var session = HttpContext.Current == null ? null : HttpContext.Current.Session;
            return session == null ? null : session[LoginKey] as OperatorModel;
        }

        public void AddCurrent(OperatorModel operatorModel)
        {
            HttpContext.Current.Session[LoginKey] = operatorModel;
        }

        public void RemoveCurrent()
        {
            HttpContext.Current.Session.Remove(LoginKey);
        }
    }
}
