using AlviZo.Code;
using System;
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

        /// <summary>
        /// 没有自己的 Index/Form/Details 动作的控制器显示同名的默认视图
        /// </summary>
        protected override void HandleUnknownAction(string actionName)
        {
            foreach (string name in new[] { "Index", "Form", "Details" })
            {
                if (string.Equals(actionName, name, StringComparison.OrdinalIgnoreCase))
                {
                    View(name).ExecuteResult(ControllerContext);
                    return;
                }
            }
            base.HandleUnknownAction(actionName);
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
