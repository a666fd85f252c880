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
            DataTable iopList = presellApp.GetSOMain( keyword );
            return Content( iopList.ToJson() );
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJsonMX( string keyValue )
        {
            DataTable iopListMX = preselldetailApp.GetSODetails( keyValue );
            return Content( iopListMX.ToJson() );
        }
        #endregion
    }
}
