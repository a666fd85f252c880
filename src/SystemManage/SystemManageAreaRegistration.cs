using System.Web.Mvc;

namespace AlviZo.Web.Areas.SystemManage
{
    public class SystemManageAreaRegistration : AreaRegistration 
    {
        public override string AreaName 
        {
            get 
            {
                return "SystemManage";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context) 
        {
            context.MapRoute(
                AreaName + "_Default",
                AreaName + "/{controller}/{action}/{id}",
                new { AreaName,controller = "Home", action = "Index", id = UrlParameter.Optional },
                new string[] { "AlviZo.Web.Areas." + AreaName + ".Controllers" }
            );
        }
    }
}
