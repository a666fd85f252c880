/*
 * Serves the SRM price-article pages: four actions return views, four GET actions return paged
 * grid data, two POST actions save or update item codes for a PURCHUG, and two POST actions export
 * to Excel. Each grid action passes queryJson and the Pagination by ref to a PriceArticleApp
 * method, then reads the pagination counts back into a total/page/records/rows JSON object beside
 * the returned DataTable.
 */
using AlviZo.Application.SRM;
using AlviZo.Code;
using System.Data;
using System.Web;
using System.Web.Mvc;

namespace AlviZo.Web.Areas.SRM.Controllers
{
    public class PriceArticleController : ControllerBase
    {
        /// <summary>
        /// One PriceArticleApp is created with each controller instance and shared by all of its
        /// actions.
        /// </summary>
        private PriceArticleApp App = new PriceArticleApp();

        public ActionResult Index()
        {
            return View();
        }

        public ActionResult PriceArtList()
        {
            return View();
        }

        public ActionResult PriceArtStage()
        {
            return View();
        }

        public ActionResult PriceArticComit()
        {
            return View();
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJson(Pagination pagination, string queryJson)
        {
            // Pagination goes in by ref, so the total and records read below are the values
            // GetGridPurchug leaves in it, not just what the request bound.
            DataTable data = App.GetGridPurchug(queryJson, ref pagination);
            // total, page and records are the paging fields of the grid response, and rows carries
            // the table; ToJson turns the object into text, which Content returns.
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data,
            };
            return Content(jsonData.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetCompareCodeMaterial(Pagination pagination, string queryJson)
        {
            DataTable data = App.GetCompareCodeMaterial(queryJson, ref pagination);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data,
            };
            return Content(jsonData.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetCompareCodeMateriaList(Pagination pagination, string queryJson)
        {
            DataTable data = App.GetCompareCodeMateriaList(queryJson, ref pagination);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data,
            };
            return Content(jsonData.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetCompareCodeMaterials(Pagination pagination, string queryJson)
        {
            DataTable data = App.GetCompareCodeMaterials(queryJson, ref pagination);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data,
            };
            return Content(jsonData.ToJson());
        }

        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult SaveItemCode(string queryJson, string PURCHUG, string PURCHUGName)
        {
            // Drops the first and last character, so "[{...}]" becomes "{...}"; queryJson must be
            // non-null and at least two characters long for Substring to succeed.
            queryJson = queryJson.Substring(1, queryJson.Length - 2);

            // CheckSTNO_ItemCode signals success with a null or empty string; any other text is an
            // error message that is passed on to the client unchanged.
            var data = App.CheckSTNO_ItemCode(queryJson, PURCHUG, PURCHUGName);

            if (!string.IsNullOrEmpty(data))
            {
                return Error(data);
            }
            else
            {
                return Success("添加成功！");
            }
        }

        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult UpdateItemCode(string queryJson, string PURCHUG, string PURCHUGName)
        {
            // Same outer-character stripping as SaveItemCode, with the same length precondition.
            queryJson = queryJson.Substring(1, queryJson.Length - 2);

            var data = App.UpdateItemCode(queryJson, PURCHUG, PURCHUGName);

            if (!string.IsNullOrEmpty(data))
            {
                return Error(data);
            }
            else
            {
                // Uses the same success text as SaveItemCode.
                return Success("添加成功！");
            }
        }

        /// <summary>
        /// 导出到excel
        /// </summary>
        [HttpPost]
        public void Export(string keyValue)
        {
            // TrimEnd removes every trailing comma, so "A1,B2,," becomes "A1,B2" before the key
            // list reaches GetPOListExport.
            keyValue = keyValue.TrimEnd(',');
            DataTable data = App.GetPOListExport( keyValue);
            // The action returns void, so whatever reaches the client comes from
            // AsposeCell.Export.
            AsposeCell.Export(data);
        }

        [HttpPost]
        public void ExportAll(string keyValue,string PURCHUG, string InvType, string PURCHUGCODE, string ITEMCODE, string ITEMName, string INVSTD, string VENCode, string VENName, string CREATETIME)
        {
            // The arguments are in a different order from the parameters: INVSTD comes last in
            // this call, after CREATETIME.
            DataTable data = App.GetPOListExport(PURCHUG, InvType,PURCHUGCODE, ITEMCODE, ITEMName, VENCode, VENName,CREATETIME,  INVSTD);
            AsposeCell.Export(data);
        }
    }
}
