/*
 * Serves the product maintenance grid and form over AJAX. List, load, save and delete calls all go
 * to one MaintainApp instance and answer with JSON or a success message. Saving needs an
 * anti-forgery token, and deleting also goes through HandlerAuthorize.
 */
using AlviZo.Application.ProductManage;
using AlviZo.Code;
using AlviZo.Domain.Entity.ProductManage;
using System.Linq;
using System.Web.Mvc;
using System.Web.Security;

namespace AlviZo.Web.Areas.ProductManage.Controllers
{
    public class MaintainController : ControllerBase
    {
        private MaintainApp maintainApp = new MaintainApp();

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJson(Pagination pagination, string queryJson)
        {
            // Anonymous initializers evaluate in written order, so GetList runs before total, page
            // and records are read, and any counts it writes into pagination reach the response.
            var data = new
            {
                rows = maintainApp.GetList(pagination, queryJson).ToList(),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
            };
            return Content(data.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetFormJson(string keyValue)
        {
            var data = maintainApp.GetForm(keyValue);
            return Content(data.ToJson());
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [HandlerAjaxOnly]
        public ActionResult SubmitForm(ICSProductEntity productEntity,string keyValue)
        {
            maintainApp.SubmitForm(productEntity, keyValue);

            return Success("Successful operation.");
        }

        [HttpPost]
        [HandlerAjaxOnly]
        [HandlerAuthorize]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteForm(string keyValue)
        {
            maintainApp.DeleteForm(keyValue);
            return Success("Delete success.");
        }
    }
}
