/*
 * Registers HandlerErrorAttribute as a global MVC filter, so it applies to every controller
 * action.
 */
using AlviZo.Application.SystemManage;
using AlviZo.Code;
using System.Web;
using System.Web.Mvc;

namespace AlviZo.Web
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandlerErrorAttribute());
        }
    }
}
