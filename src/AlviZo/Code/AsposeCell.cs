using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System;
using System.Data;
using System.IO;
using System.Web;

namespace AlviZo.Code
{
    /// <summary>
    /// 把 DataTable 写成 .xls 并作为下载写入当前响应(NPOI).
    /// </summary>
    public static class AsposeCell
    {
        public static void Export(DataTable dt)
        {
            GridViewExportUtil.Export(dt, DateTime.Now.ToString("yyyyMMddHHmmss") + ".xls");
        }
    }

    public static class GridViewExportUtil
    {
        public static void Export(DataTable dt, string fileName)
        {
            IWorkbook workbook = new HSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("Sheet1");
            IRow header = sheet.CreateRow(0);
            for (int c = 0; c < dt.Columns.Count; c++)
                header.CreateCell(c).SetCellValue(dt.Columns[c].ColumnName);
            for (int r = 0; r < dt.Rows.Count; r++)
            {
                IRow row = sheet.CreateRow(r + 1);
                for (int c = 0; c < dt.Columns.Count; c++)
                {
                    object value = dt.Rows[r][c];
                    ICell cell = row.CreateCell(c);
                    if (value is DateTime)
                        cell.SetCellValue(((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss"));
                    else if (value is decimal || value is int || value is long || value is double || value is short || value is float)
                        cell.SetCellValue(Convert.ToDouble(value));
                    else
                        cell.SetCellValue(value == DBNull.Value ? "" : value.ToString());
                }
            }
            byte[] bytes;
            using (var ms = new MemoryStream())
            {
                workbook.Write(ms);
                bytes = ms.ToArray();
            }
            HttpResponse response = HttpContext.Current.Response;
            response.Clear();
            response.ContentType = "application/vnd.ms-excel";
            response.AddHeader("Content-Disposition", "attachment; filename=" + HttpUtility.UrlEncode(fileName));
            response.BinaryWrite(bytes);
            response.Flush();
        }

        public static void Export2(DataTable dt)
        {
            AsposeCell.Export(dt);
        }
    }
}
