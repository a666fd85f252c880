using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace AlviZo.Web
{
    /// <summary>
    /// 打印用的转换: 文件内容与打印地址转 Base64, 数据转 XML.
    /// </summary>
    public static class PrintFunction
    {
        /// <summary>
        /// 字符串(打印文件的 URL)按 UTF-8 转 Base64
        /// </summary>
        public static string EnBase64(string path)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(path ?? ""));
        }

        /// <summary>
        /// 文件内容转 Base64, 读取失败时返回空字符串
        /// </summary>
        public static string FileToString(string path)
        {
            try
            {
                return Convert.ToBase64String(File.ReadAllBytes(path));
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// 列表转 XML, 没有数据时返回空字符串
        /// </summary>
        public static string ListToXml<T>(IList<T> list)
        {
            if (list == null || list.Count == 0)
                return "";
            var serializer = new XmlSerializer(typeof(List<T>));
            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, new List<T>(list));
                return writer.ToString();
            }
        }

        /// <summary>
        /// 数据表转 XML(含结构), 没有数据时返回空字符串
        /// </summary>
        public static string TableToXml(DataTable dt)
        {
            if (dt == null || dt.Rows.Count == 0)
                return "";
            if (string.IsNullOrEmpty(dt.TableName))
                dt.TableName = "Table";
            using (var writer = new StringWriter())
            {
                dt.WriteXml(writer, XmlWriteMode.WriteSchema);
                return writer.ToString();
            }
        }
    }
}
