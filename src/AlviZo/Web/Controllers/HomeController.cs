using System.Web.Mvc;

namespace AlviZo.Web.Controllers
{
    /// <summary>
    /// 首页: 按区域列出各功能页面
    /// </summary>
    public class HomeController : ControllerBase
    {
        public ActionResult Index()
        {
            return View();
        }
    }
}
