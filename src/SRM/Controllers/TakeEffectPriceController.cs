/*
 * Supplies lookup data for the effective-price pages through one TakeEffApp. The basic-data
 * actions return work points, material types, item codes and vendors as JSON tables. Two lookups
 * resolve an item code to its name and type, and a vendor code to its name. The view actions only
 * return views.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Data;
using AlviZo.Code;
using AlviZo.Application.SRM;


namespace AlviZo.Web.Areas.SRM.Controllers
{
    /// <summary>
    /// 升效价格 待办
    /// </summary>
    public class TakeEffectPriceController : ControllerBase
    {

        private TakeEffApp App = new TakeEffApp();
      
        public ActionResult Index()
        {
            return View();
        }

        public ActionResult TakeEffDetails()
        {
            return View();
        }

        public ActionResult TakeEffList()
        {
            return View();
        }

        #region 基础资料
        /// <summary>
        ///基础，工作地点 
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetWorkPint()
        {
            // Each basic-data action returns the whole table unpaged, as a JSON array of rows.
            DataTable dt = App.GetWorkPint();
            return Content(dt.ToJson());
        }

         /// <summary>
        ///基础物料类型 
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetMaterials()
        {
            DataTable dt = App.GetMaterials();
            return Content(dt.ToJson());
        }


        /// <summary>
        ///物料编码 
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetInvCode()
        {
            DataTable dt = App.GetInvCode();
            return Content(dt.ToJson());
        }
        
        
        /// <summary>
        ///供货商编码
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetVendor()
        {
            DataTable dt = App.GetVendor();
            return Content(dt.ToJson());
        }
      
        #endregion






        #region 通过编码供货商名称
        /// <summary>
        ///供物料名称
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetInvNameType(string InvCode)
        {
            // Needs three columns; an unknown InvCode gives empty values. Only the first row is used.
            DataTable dt = App.GetInvNameType(InvCode);
            if (dt.Rows.Count == 0)
            {
                // The same three keys are kept with empty strings, so the client can read the
                // fields without first checking that they exist.
                return Content(new { InvName = "", YiCode = "", InvType = "" }.ToJson());
            }
            // Values are read by column position 0, 1 and 2. The column order App returns
            // therefore decides what lands in InvName, YiCode and InvType.
            var temp = new {
                InvName = dt.Rows[0][0].ToString(),
                YiCode = dt.Rows[0][1].ToString(),
                InvType = dt.Rows[0][2].ToString()
            };
            return Content(temp.ToJson());
        }

         /// <summary>
        ///供货商名称
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly(false)]
        public ActionResult GetVenName(string VenCode)
        {
            // The single string is wrapped in an object, so the response has the form {"VenName":
            // ...} and is not a bare JSON string.
            string Venname=App.GetVenName(VenCode);
            var temp = 
            new 
            {
                VenName=Venname
            };

            return Content(temp.ToJson());
        }


        #endregion


    }
}
