/*
 * Sets up MVC routing: .axd resource requests skip routing, and other paths map to
 * controller/action/id, defaulting to Login/Index.
 */
using System.Web.Mvc;
using System.Web.Routing;

namespace AlviZo.Web
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            routes.MapRoute("Default", "{controller}/{action}/{id}", new { controller = "Login", action = "Index", id = UrlParameter.Optional });
        }
    }
}
