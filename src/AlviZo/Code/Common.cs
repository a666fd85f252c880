using System;

namespace AlviZo.Code
{
    public static class Common
    {
        /// <summary>
        /// 新的 GUID 主键
        /// </summary>
        public static string GuId()
        {
            return Guid.NewGuid().ToString();
        }
    }

    public static class Ext
    {
        /// <summary>
        /// "1"/"true" 等转为 bool, 无法转换时为 false
        /// </summary>
        public static bool ToBool(this object value)
        {
            if (value == null || value == DBNull.Value)
                return false;
            string text = value.ToString().Trim();
            bool result;
            if (bool.TryParse(text, out result))
                return result;
            return text == "1";
        }
    }

    /// <summary>
    /// 返回结果的包装
    /// </summary>
    public class result<T>
    {
        public result(T data)
        {
            this.data = data;
        }

        public T data { get; set; }
    }
}
