using System.Data;
using AlviZo.Application.ProductManage;
using AlviZo.Code;
using System.Web.Mvc;

namespace AlviZo.Web.Areas.ProductManage.Controllers
{
    public class SaleOrderViewController : ControllerBase
    {
        private PreSellApp presellApp = new PreSellApp();
        private PreSellDetailApp preselldetailApp = new PreSellDetailApp();

        #region Method
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJson( string keyword )
        {
            DataTable soMain = presellApp.GetSOMain( keyword );
            return Content( soMain.ToJson() );
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJsonMX( string keyValue )
        {
            DataTable soDetails = preselldetailApp.GetSODetails( keyValue );
            return Content( soDetails.ToJson() );
        }
        #endregion
    }
}
