using AlviZo.Code;
using log4net;
using System.Reflection;
using System.Web.Mvc;

namespace AlviZo.Web
{
    /// <summary>
    /// [HandlerAjaxOnly] 只接受 Ajax 请求; [HandlerAjaxOnly(false)] 也接受浏览器的普通请求.
    /// </summary>
    public class HandlerAjaxOnlyAttribute : ActionMethodSelectorAttribute
    {
        public bool Ignore { get; set; }

        public HandlerAjaxOnlyAttribute(bool ignore = true)
        {
            Ignore = ignore;
        }

        public override bool IsValidForRequest(ControllerContext controllerContext, MethodInfo methodInfo)
        {
            return !Ignore || controllerContext.HttpContext.Request.IsAjaxRequest();
        }
    }

    /// <summary>
    /// 只允许已登录的用户, 否则回复错误 JSON
    /// </summary>
    public class HandlerAuthorizeAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            if (OperatorProvider.Provider.GetCurrent() == null)
                filterContext.Result = new ContentResult { Content = new { state = "error", message = "没有访问权限,请重新登录" }.ToJson() };
        }
    }

    /// <summary>
    /// 全局异常处理: 记录日志, Ajax 请求回复错误 JSON, 其他请求显示错误页
    /// </summary>
    public class HandlerErrorAttribute : HandleErrorAttribute
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(HandlerErrorAttribute));

        public override void OnException(ExceptionContext context)
        {
            Log.Error(context.Exception.Message, context.Exception);
            if (context.HttpContext.Request.IsAjaxRequest())
            {
                context.ExceptionHandled = true;
                context.HttpContext.Response.StatusCode = 200;
                context.Result = new ContentResult { Content = new { state = "error", message = context.Exception.Message }.ToJson() };
                return;
            }
            base.OnException(context);
        }
    }
}
