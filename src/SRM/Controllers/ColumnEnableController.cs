/*
 * Exposes list, update, insert and delete endpoints for column enable settings, each delegating to
 * one ColumnEnable instance. The grid query returns rows with paging totals as JSON. The write
 * actions receive the form as a keyValue string and treat a null or empty string from the App as
 * success and any other string as the error message to return.
 */
using AlviZo.Application.SRM;
using AlviZo.Code;
using AlviZo.Domain._03_Entity.SRM;
using System.Web;
using System.Web.Mvc;

namespace AlviZo.Web.Areas.SRM.Controllers
{
    /// <summary>
    /// 供应链业务操作  ――  供应链单价调整――列启停安
    /// </summary>
    public class ColumnEnableController : ControllerBase
    {
        /// <summary>
        /// 实例化app
        /// </summary>
         private ColumnEnable App = new ColumnEnable();

        #region 视图功能

        /// <summary>
        /// 供应链单价调整――列启停安
        /// </summary>
        public ActionResult ICSColumnEnable()
        {
            return View();
        }

        /// <summary>
        /// 供应链单价调整――列启停安――详细
        /// </summary>
        public ActionResult ICSColumnEnableAdd()
        {
            return View();
        }
        #endregion

        #region  获取数据
        /// <summary>
        /// 供应链单价调整――列启停安 列表数据加载
        /// </summary>
        /// <param name="pagination"></param>
        /// <param name="queryJson"></param>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJson(Pagination pagination, string queryJson)
        {
            // rows is initialized first, so the App's by-ref update of pagination is in place
            // before total, page and records are read.
            var data = new
            {
                rows = App.GetGridJson(queryJson, ref pagination),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(data.ToJson());
        }
        #endregion

        #region 提交数据


        /// <summary>
        /// 修改供应链单价调整――列启停安
        /// </summary>
        /// <param name="keyValue"></param>
        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult UpdateICSColumnEnable(string keyValue)
        {
            // UpdateICSColumnEnable reports failure by returning text rather than throwing; a null
            // or empty result means success.
            var err = App.UpdateICSColumnEnable(keyValue);
            if (!string.IsNullOrEmpty(err))
            {
                return Error(err);
            }
            else
            {
                return Success("修改成功！");
            }
        }

        /// <summary>
        /// 添加供应链单价调整――列启停安
        /// </summary>
        /// <param name="keyValue"></param>
        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult InsertICSColumnEnable(string keyValue)
        {
            // Insert follows the same contract: any non-empty returned text goes back to the
            // client as the error.
            var err = App.InsertICSColumnEnable(keyValue);
            if (!string.IsNullOrEmpty(err))
            {
                return Error(err);
            }
            else
            {
                return Success("添加成功！");
            }
        }

        /// <summary>
        /// 删除供应链单价调整――列启停安
        /// </summary>
        /// <param name="keyValue">主键</param>
        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteICSColumnEnable(string keyValue)
        {
            // The test is written the other way round from the two actions above but keeps the
            // same contract; this is the only write action here that also requires an anti-forgery
            // token.
            var err = App.DeleteICSColumnEnable(keyValue);
            if (string.IsNullOrEmpty(err))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(err);
            }
        }

        #endregion
    }
}
