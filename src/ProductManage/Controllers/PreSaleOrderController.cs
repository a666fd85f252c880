/*
 * Backs the pre-sale order tree and its detail grid. The tree lists every order under one
 * generated root, and the grid shows the detail lines of the chosen order. Deletes remove either
 * detail lines or whole orders. Deleting detail lines also passes unlocked product records to the
 * same delete call.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;

using AlviZo.Code;
using AlviZo.Application.ProductManage;
using AlviZo.Domain.Entity.ProductManage;
using AlviZo.Data;
using System.Security.Cryptography;

namespace AlviZo.Web.Areas.ProductManage.Controllers
{
    public class PreSaleOrderController : ControllerBase
    {
        private PreSellApp presellApp = new PreSellApp();
        private PreSellDetailApp preselldetailApp = new PreSellDetailApp();
        private MaintainApp maintainApp = new MaintainApp();

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetTreeJson()
        {
            List<ICSProductPreSellEntity> data = presellApp.GetList("");

            List<TreeViewModel> treeList = new List<TreeViewModel>();

            // The root gets a fresh GUID on every call and parent "0", the same value passed to
            // TreeViewJson as the top level; order nodes attach to it by that GUID.
            TreeViewModel rootNode = new TreeViewModel();
            rootNode.id = Common.GuId();
            rootNode.text = "Pre Sale Order";
            rootNode.parentId = "0";
            rootNode.value = "PreSaleOrder";
            rootNode.isexpand = true;
            rootNode.complete = true;
            rootNode.hasChildren = true;
            treeList.Add(rootNode);
            foreach (var item in data)
            {
                TreeViewModel node = new TreeViewModel();
                node.id = item.F_Id;
                // Confirmed orders get a "(Confirmed)" suffix in the label, while value stays the
                // bare order number.
                node.text = item.PreSellNo + (item.IsConfirm? "(Confirmed)" : "");
                node.value = item.PreSellNo;
                node.parentId = rootNode.id;
                node.isexpand = true;
                node.complete = true;
                node.hasChildren = false;
                treeList.Add(node);
            }



            return Content(TreeView.TreeViewJson(treeList, "0"));
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJson(string itemId, string keyword)
        {
            var data = preselldetailApp.GetList2(itemId, keyword);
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
        [HandlerAjaxOnly]
        [HandlerAuthorize]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteForm(string keyValue)
        {
            // keyValue holds detail-line ids. Each is looked up to find its product, which is sent
            // to the delete unlocked with InvQty 1. If GetForm returns null for an id, reading
            // Product_Id throws before anything is deleted.
            string[] ids = keyValue.Split(',');
            List<ICSProductEntity> products = new List<ICSProductEntity>();
            foreach (var id in ids)
            {
                ICSProductEntity product = new ICSProductEntity();
                product.F_Id = preselldetailApp.GetForm(id).Product_Id;
                product.IsLock = false;
                product.InvQty =1;
                products.Add(product);
            }
            preselldetailApp.DeleteForm(ids,products);
            return Success("Delete success.");
        }

        [HttpPost]
        [HandlerAjaxOnly]
        [HandlerAuthorize]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteFormOrder(string keyValue)
        {
            
            // A whole-order delete passes keyValue to PreSellApp as is, without splitting it.
            presellApp.DeleteForm(keyValue);
            return Success("Delete success.");
        }
    }
}
