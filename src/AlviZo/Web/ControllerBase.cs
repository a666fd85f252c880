using AlviZo.Code;
using System;
using System.IO;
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

        /// <summary>
        /// 服务器会当作程序执行的文件类型(如 .aspx), 上传时不保存
        /// </summary>
        protected static bool IsScriptFile(string fileName)
        {
            string extension = Path.GetExtension((fileName ?? "").TrimEnd('.', ' ')).ToLowerInvariant();
            return Array.IndexOf(ScriptExtensions, extension) >= 0;
        }

        private static readonly string[] ScriptExtensions = { ".asa", ".asax", ".ascx", ".ashx", ".asmx", ".asp", ".aspx", ".axd", ".cer", ".cdx", ".config", ".cs", ".cshtml", ".dll", ".exe", ".jsp", ".master", ".php", ".rem", ".shtml", ".soap", ".svc", ".vb", ".vbhtml" };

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
