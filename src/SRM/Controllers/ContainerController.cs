/*
 * Serves the container screens of the SRM area: five actions only return views, and the rest pass
 * requests on to one ContainerApp instance. Paged grid actions get a Pagination filled by the app
 * through an out parameter and return it with the rows as JSON. Lookup actions return the app's
 * data either as it is or wrapped in a rows object. Each POST action needs an anti-forgery token
 * and passes one keyValue string to the app, reading a null or empty reply as success and any
 * other text as the error to show. A second group of actions repeats the container operations for
 * lots.
 */
using AlviZo.Application.SRM;
using AlviZo.Code;
using System;
using System.Web;
using System.Web.Mvc;

namespace AlviZo.Web.Areas.SRM.Controllers
{
    public class ContainerController : ControllerBase
    {
        /// <summary>
        /// One app object per controller instance; MVC creates a fresh controller for each request.
        /// </summary>
        ContainerApp App = new ContainerApp();
        //
        // GET: /SRM/Container/
        public ActionResult Index()
        {
            return View();
        }
        public ActionResult ICSContainerAdd()
        {
            return View();
        }
        public ActionResult ICSContainerBinding()
        {
            return View();
        }
        public ActionResult ICSContainerLot()
        {
            return View();
        }
        public ActionResult ICSContainerLotBinding()
        {
            return View();
        }
        #region 获取数据

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetGridJson(Pagination pagination, string queryJson)
        {
            // The incoming pagination is replaced by the out value before use, so the response's
            // total, page and records come from the app.
            var data = App.GetGridJson(queryJson, out pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data,
            };
            return Content(JsonData.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetGridJson4(Pagination pagination, string queryJson)
        {
            // Same paging and JSON shape as GetGridJson, but the app query behind it is
            // GetGridJson4.
            var data = App.GetGridJson4(queryJson, out pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data,
            };
            return Content(JsonData.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetGridJsonBinding(Pagination pagination, string queryJson)
        {
            // Same paging and JSON shape as the other grids, filled from the app's binding query.
            var data = App.GetGridJsonBinding(queryJson, out pagination);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data,
            };
            return Content(JsonData.ToJson());
        }
        [HttpPost]
        [HandlerAjaxOnly(false)]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteICSContainer(string keyValue)
        {
            // A null or empty reply means the delete went through; any other text is returned as
            // the error.
            string strResult = App.DeleteICSContainer(keyValue);
            if (string.IsNullOrEmpty(strResult))
                return Success("删除成功！");
            else
                return Error(strResult);
        }

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetContainerID()
        {
            // The app's result is serialized as it is, not wrapped in rows, so the client receives
            // the bare value.
            var data = App.GetContainerID();
            return Content(data.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetContainerType()
        {
            // Serialized without a rows wrapper, like GetContainerID.
            var data = App.GetContainerType();
            return Content(data.ToJson());
        }
        [HttpPost]
        [HandlerAjaxOnly(false)]
        [ValidateAntiForgeryToken]
        public ActionResult UpdateICSContainer(string keyValue)
        {
            // Checks for the failure case first, but the rule matches the delete actions: an empty
            // reply is success.
            string strResult = App.UpdateICSContainer(keyValue);
            if (!string.IsNullOrEmpty(strResult))
                return Error(strResult);
            else
                return Success("修改成功！");
        }
        [HttpPost]
        [HandlerAjaxOnly(false)]
        [ValidateAntiForgeryToken]
        public ActionResult InsertICSContainerLot(string keyValue)
        {
            // Same result rule: a null or empty reply counts as added, anything else becomes the
            // error text.
            string strResult = App.InsertICSContainerLot(keyValue);
            if (!string.IsNullOrEmpty(strResult))
                return Error(strResult);
            else
                return Success("添加成功！");
        }

        /// <summary>
        /// Has no verb or Ajax attribute, so MVC routes any HTTP method here; the app takes the out
        /// pagination before the query.
        /// </summary>
        public ActionResult GetSendContainer(Pagination pagination, string queryJson)
        {
            var data = App.GetSendContainer(out pagination, queryJson);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data,
            };
            return Content(JsonData.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetBindContainerID(string SireCode)
        {
            // Not paged: the rows are wrapped without total, page or records.
            var data = App.GetBindContainerID(SireCode);
            var JsonData = new
            {
                rows = data,
            };
            return Content(JsonData.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetContainerInfo(string Code)
        {
            // Looked up by a single code and wrapped in rows without paging fields.
            var data = App.GetContainerInfo(Code);
            var JsonData = new
            {
                rows = data,
            };
            return Content(JsonData.ToJson());
        }
        
        [HttpPost]
        [HandlerAjaxOnly(false)]
        [ValidateAntiForgeryToken]
        public ActionResult BindingContainerID(string keyValue)
        {
            // A null or empty reply from the binding call means success.
            string strResult = App.BindingContainerID(keyValue);
            if (!string.IsNullOrEmpty(strResult))
                return Error(strResult);
            else
                return Success("绑定成功！");
        }

        [HttpPost]
        [HandlerAjaxOnly(false)]
        [ValidateAntiForgeryToken]
        public ActionResult InsertICSContainer(string keyValue)
        {
            // A null or empty reply from the insert means success.
            string strResult = App.InsertICSContainer(keyValue);
            if (!string.IsNullOrEmpty(strResult))
                return Error(strResult);
            else
                return Success("添加成功！");
        }

        #region
        /// <summary>
        /// Lot version of GetSendContainer, likewise without verb or Ajax attributes and with
        /// pagination as the first app argument.
        /// </summary>
        public ActionResult GetSendContainerLot(Pagination pagination, string queryJson)
        {
            var data = App.GetSendContainerLot(out pagination, queryJson);
            var JsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data,
            };
            return Content(JsonData.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetContainerLotInfo(string LotNo)
        {
            // Looked up by lot number, returned under rows with no paging fields.
            var data = App.GetContainerLotInfo(LotNo);
            var JsonData = new
            {
                rows = data,
            };
            return Content(JsonData.ToJson());
        }

        [HttpPost]
        [HandlerAjaxOnly(false)]
        [ValidateAntiForgeryToken]
        public ActionResult BindingContainerLotID(string keyValue)
        {
            // Lot binding follows the same rule: an empty reply is success.
            string strResult = App.BindingContainerLotID(keyValue);
            if (!string.IsNullOrEmpty(strResult))
                return Error(strResult);
            else
                return Success("绑定成功！");
        }

        [HttpPost]
        [HandlerAjaxOnly(false)]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteICSContainerLot(string keyValue)
        {
            // A null or empty reply means the lot record was deleted; otherwise the reply is shown
            // as the error.
            string strResult = App.DeleteICSContainerLot(keyValue);
            if (string.IsNullOrEmpty(strResult))
                return Success("删除成功！");
            else
                return Error(strResult);
        }
        #endregion

        #endregion 获取数据
    }
}
