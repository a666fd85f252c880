using AlviZo.Code;
using System.Web.Mvc;

namespace AlviZo.Web
{
    /// <summary>
    /// 业务控制器的基类: 只允许已登录的用户, 并以 {state, message} 回复操作结果.
    /// </summary>
    public abstract class ControllerBase : Controller
    {
        protected override void OnAuthorization(AuthorizationContext filterContext)
        {
            base.OnAuthorization(filterContext);
            if (OperatorProvider.Provider.GetCurrent() == null)
            {
                if (filterContext.HttpContext.Request.IsAjaxRequest())
                    filterContext.Result = new ContentResult { Content = new { state = "error", message = "登录已超时,请重新登录" }.ToJson() };
                else
                    filterContext.Result = new RedirectResult("~/Login/Index");
            }
        }

        protected virtual ActionResult Success(string message)
        {
            return Content(new { state = "success", message = message }.ToJson());
        }

        protected virtual ActionResult Error(string message)
        {
            return Content(new { state = "error", message = message }.ToJson());
        }
    }
}
