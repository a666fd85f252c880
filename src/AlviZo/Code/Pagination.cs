namespace AlviZo.Code
{
    /// <summary>
    /// 分页信息: jqGrid 的 rows/page/sidx/sord 由查询串绑定, App 填写 records 与 total.
    /// </summary>
    public class Pagination
    {
        /// <summary>每页行数</summary>
        public int rows { get; set; }
        /// <summary>当前页码</summary>
        public int page { get; set; }
        /// <summary>排序列</summary>
        public string sidx { get; set; }
        /// <summary>排序方式 asc/desc</summary>
        public string sord { get; set; }
        /// <summary>总记录数</summary>
        public int records { get; set; }
        /// <summary>总页数</summary>
        public int total { get; set; }
    }
}
