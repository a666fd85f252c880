using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AlviZo.Code
{
    public class TreeViewModel
    {
        public string id { get; set; }
        public string text { get; set; }
        public string value { get; set; }
        public string parentId { get; set; }
        public bool isexpand { get; set; }
        public bool complete { get; set; }
        public bool hasChildren { get; set; }
    }

    public static class TreeView
    {
        /// <summary>
        /// 由 parentId 起, 把节点列表写成带 ChildNodes 的树形 JSON
        /// </summary>
        public static string TreeViewJson(this List<TreeViewModel> data, string parentId)
        {
            StringBuilder strJson = new StringBuilder("[");
            var nodes = data.Where(t => t.parentId == parentId).ToList();
            for (int i = 0; i < nodes.Count; i++)
            {
                var node = nodes[i];
                string json = node.ToJson();
                strJson.Append(json.Substring(0, json.Length - 1));
                strJson.Append(",\"ChildNodes\":");
                strJson.Append(node.hasChildren ? TreeViewJson(data, node.id) : "[]");
                strJson.Append(i < nodes.Count - 1 ? "}," : "}");
            }
            strJson.Append("]");
            return strJson.ToString();
        }
    }
}
