/*
 * Collects report settings, query parameters, picture contents and data sets into JSON containers
 * held in fields, then writes them as one compact UTF-8 JSON text file in a temporary directory
 * for a separate print program to read. A caller creates an instance with the temp directory and
 * the report file path, calls any setup methods, then calls one of ShowReport, PrintReport,
 * DesignReport or ExportReportPdf. Each of those adds its data and a "Method" value, and then
 * CallPrint reads the report file, attaches every container under fixed keys and writes the file.
 * CallPrint returns the generated file name, or an empty string on failure. JObject.Add rejects a
 * property name that is already present, so each setter and each report method works only once per
 * instance.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text;

namespace AlviZo.Web
{
    /// <summary>
    /// 数据转换为Json，并叫用Print程序
    /// </summary>
    public class PrintJson
    {
        /// <summary>
        /// Root object. The setters add top-level properties here, and CallPrint hangs every other
        /// container under it, so this object becomes the whole JSON that is written.
        /// </summary>
        JObject jPrintValue;        //打印
        JArray jaryPrintParam;      //打印条件
        JObject jButtonHide;        //不需要打印的按键资料
        JObject jMargin;            //边界距离
        JObject jDataSetName;       //指定数据集的名称
        JArray jaryPictureSingle;   //整个RDLC的图片设定
        JArray jaryPictureTableValue;//图库的Base64
        JArray jaryPictureTableSet;  //图库画图设定
        /// <summary>
        /// Each entry is one data set's converted string, and its position in the array is that
        /// data set's order.
        /// </summary>
        JArray jaryPrintData;       //打印资料
        /// <summary>
        /// Both stay null unless CheckRegister is called, and CallPrint writes them as they are
        /// under RegInfo.
        /// </summary>
        string strRegName;          //打印控件的注册资料
        string strRegValue;         //打印控件的注册资料
        string strReportFileName;   //打印格式文档完整名称
        /// <summary>
        /// Either empty or ending in "/" once the constructor has run.
        /// </summary>
        string strReportTempDirectory;//Print前端中介档存放路径
        JObject jCookieUrl;         //使用Cookie传输数据时的服务端网址
        #region 基本设定
        /// <summary>
        /// Print前端程序使用-中介档存放路径和打印格式文档
        /// </summary>
        /// <param name="_strReportTempDirectory">Print前端中介档存放路径</param>
        /// <param name="_strReportFileName">打印格式文档路径和文件名称</param>
        public PrintJson(string _strReportTempDirectory, string _strReportFileName)
        {
            // Every container is created here so CallPrint can attach all of them even when no
            // setter was used. Unused ones are written as an empty {} or [].
            jPrintValue = new JObject();
            jaryPrintParam = new JArray();
            jButtonHide = new JObject();
            jMargin = new JObject();
            jDataSetName = new JObject();
            jaryPictureSingle = new JArray();
            jaryPictureTableValue = new JArray();
            jaryPictureTableSet = new JArray();
            jaryPrintData = new JArray();
            jCookieUrl = new JObject();

            //Print前端程序使用-中介档存放路径和打印格式文档名称
            strReportTempDirectory = _strReportTempDirectory;
            // Appending the slash lets CallPrint build the full path by plain concatenation
            // with the generated file name.
            if (strReportTempDirectory != "")
            {
                // Only the last character is compared. For example, "temp" becomes "temp/", and
                // "temp/" is kept as it is.
                if (strReportTempDirectory.Substring(strReportTempDirectory.Length - 1, 1) != "/")
                {
                    strReportTempDirectory = strReportTempDirectory + "/";
                }
            }
            // The directory is created here, before any data is added, so CallPrint can write its
            // file without checking the directory again. An empty path is the current folder.
            if (strReportTempDirectory != "" && !Directory.Exists(strReportTempDirectory))
            {
                Directory.CreateDirectory(strReportTempDirectory);
            }
            // Only the path is stored. It is passed to PrintFunction.FileToString in CallPrint, so
            // the file has to be in place when a report method runs, not when the object is built.
            strReportFileName = _strReportFileName;
        }
        /// <summary>
        /// 防止绕过Web端报表注册可以直接呼叫Print档
        /// </summary>
        /// <param name="_strRegName">报表注册名称</param>
        /// <param name="_strRegValue">报表注册密码</param>
        public void CheckRegister(string _strRegName, string _strRegValue)
        {
            // The values are only kept here for CallPrint. Calling this again replaces them,
            // unlike the JObject setters, which throw on a second call.
            strRegName = _strRegName;
            strRegValue = _strRegValue;
        }
        /// <summary>
        /// 以COOKIE方式传送资料时需设定
        /// </summary>
        /// <param name="strCookie">请自行取得COOKIE</param>
        /// <param name="strServerGetUrl">取得资料的网址(包含参数)，请自行生成URL(包含完整路径)</param>
        public void SetCookieAndURL(string strCookie, string strServerGetUrl)
        {
            if (strCookie != "" && strServerGetUrl.ToLower().Contains("http"))
            {
                jCookieUrl.Add(new JProperty("Cookie", strCookie));
                jCookieUrl.Add(new JProperty("ServerUrl", strServerGetUrl));
            }
        }
        /// <summary>
        /// 增加打印条件，可增加多笔
        /// </summary>
        /// <param name="strKey">SQL参数名称</param>
        /// <param name="strValue">SQL参数的值</param>
        public void AddPrintParam(string strKey, string strValue)
        {
            // Parameters go into an array, so repeated or duplicate keys are all kept, in call
            // order.
            JObject jObj = new JObject();
            jObj.Add(new JProperty("Key", strKey));
            jObj.Add(new JProperty("Value", strValue));
            jaryPrintParam.Add(jObj);
        }
        #endregion

        #region 报表打印设定项目
        #region 基本设定区
        /// <summary>
        /// 设定报表档名称(Print程序优先使用此档名)
        /// </summary>
        /// <param name="strReportFileName">报表档名称</param>
        public void SetReportFileName(string strReportFileName)
        {
            // This value is separate from the ReportFileValue that CallPrint adds. Like every
            // setter on jPrintValue, a second call throws ArgumentException from JObject.Add.
            jPrintValue.Add(new JProperty("ReportFileName", strReportFileName));
        }
        /// <summary>
        /// 设定POST URL的位置，预设为GetVersion.aspx
        /// </summary>
        /// <param name="strPostUrl">GetVersion.aspx档的路径</param>
        public void SetPostUrl(string strPostUrl)
        {
            // The path is stored as given, with no check on its form.
            jPrintValue.Add(new JProperty("PostUrl", strPostUrl));
        }
        /// <summary>
        /// 设定打印时的纸张大小、方向设定(可用Print程序的报表设计器--页面设定档案存放路径请参考C:\Users\用户计算机')
        /// </summary>
        /// <param name="strPageSetUrl">Print程序的页面设定档案存放路径(带档名)</param>
        public void SetPageSetUrl(string strPageSetUrl)
        {
            // The value is passed through unchanged. Whether the file exists is not checked here.
            jPrintValue.Add(new JProperty("PageSetUrl", strPageSetUrl));
        }
        /// <summary>
        /// 设定打印按钮，打印的是直接列印还是显示打印画面
        /// </summary>
        /// <param name="strPrintUrl">0为直接列印,1为显示打印画面</param>
        public void SetPrintUrl(string strPrintUrl)
        {
            // The string is stored as given, and values other than "0" or "1" are not rejected
            // here.
            jPrintValue.Add(new JProperty("PrintUrl", strPrintUrl));
        }
        /// <summary>
        /// 设定打印机名称(此参数只有使用直接列印时起作用)
        /// </summary>
        /// <param name="strPrinter">打印机名称</param>
        public void SetPrinter(string strPrinter)
        {
            // The name is not validated, so an empty string is written as it is.
            jPrintValue.Add(new JProperty("Printer", strPrinter));
        }
        #endregion

        #region 可以使用的按钮

        /// <summary>
        /// 隐藏打印按钮
        /// </summary>
        public void IsHideButtonPrint()
        {
            // Each hide method adds its key with the value false. A button whose method is never
            // called has no key at all in ButtonHide, rather than a true value.
            jButtonHide.Add(new JProperty("pbPrint", false));
        }

        /// <summary>
        /// 隐藏读取按钮
        /// </summary>
        public void IsHideButtonLoad()
        {
            jButtonHide.Add(new JProperty("pbLoad", false));
        }
        /// <summary>
        /// 隐藏存档按钮
        /// </summary>
        public void IsHideButtonSave()
        {
            jButtonHide.Add(new JProperty("pbSave", false));
        }
        /// <summary>
        /// 隐藏汇出按钮
        /// </summary>
        public void IsHideButtonExport()
        {
            jButtonHide.Add(new JProperty("pbExport", false));
        }
        /// <summary>
        /// 隐藏放大镜大小按钮
        /// </summary>
        public void IsHideButtonZoom()
        {
            jButtonHide.Add(new JProperty("pbZoom", false));
        }
        /// <summary>
        /// 隐藏寻找按钮
        /// </summary>
        public void IsHideButtonFind()
        {
            jButtonHide.Add(new JProperty("pbFind", false));
        }
        /// <summary>
        /// 隐藏大纲按钮
        /// </summary>
        public void IsHideButtonOutline()
        {
            jButtonHide.Add(new JProperty("pbOutline", false));
        }
        /// <summary>
        /// 隐藏页面设定按钮
        /// </summary>
        public void IsHideButtonPageSetup()
        {
            jButtonHide.Add(new JProperty("pbPageSetup", false));
        }
        /// <summary>
        /// Adds pbNavigator with false, in the same way as the other hide methods.
        /// </summary>
        public void IsHideButtonNavigator()
        {
            jButtonHide.Add(new JProperty("pbNavigator", false));
        }
        /// <summary>
        /// 隐藏快捷汇出按钮
        /// </summary>
        public void IsHideButtonExportQuick()
        {
            jButtonHide.Add(new JProperty("pbExportQuick", false));
        }
        #endregion

        #region 边界距离设置

        /// <summary>
        /// 左边界距离
        /// </summary>
        /// <param name="dbLeftMargin">资讯值为mm</param>
        public void SetLeftMargin(double dbLeftMargin)
        {
            // Left takes a double while the other three margins take int. Each number is written
            // to JSON unchanged, with no unit conversion.
            jMargin.Add(new JProperty("LeftMargin", dbLeftMargin));
        }
        /// <summary>
        /// 右边界距离
        /// </summary>
        /// <param name="iRightMargin">资讯值为mm</param>
        public void SetRightMargin(int iRightMargin)
        {
            jMargin.Add(new JProperty("RightMargin", iRightMargin));
        }
        /// <summary>
        /// 上边界距离
        /// </summary>
        /// <param name="iTopMargin">资讯值为mm</param>
        public void SetTopMargin(int iTopMargin)
        {
            jMargin.Add(new JProperty("TopMargin", iTopMargin));
        }
        /// <summary>
        /// 下边界距离
        /// </summary>
        /// <param name="iBottomMargin">资讯值为mm</param>
        public void SetBottomMargin(int iBottomMargin)
        {
            jMargin.Add(new JProperty("BottomMargin", iBottomMargin));
        }

        #endregion

        #region 数据集名称

        /// <summary>
        /// 第一个数据集的名称(不设置时，采用数据集1到6的顺序设定)
        /// </summary>
        /// <param name="strDataSetName"></param>
        public void SetDataSetName1(string strDataSetName)
        {
            // The keys DataSetName1 to DataSetName6 are fixed. Any subset of them may be set, each
            // only once.
            jDataSetName.Add(new JProperty("DataSetName1", strDataSetName));
        }
        /// <summary>
        /// 第二数据集的名称(不设置时，采用数据集1到6的顺序设定)
        /// </summary>
        /// <param name="strDataSetName"></param>
        public void SetDataSetName2(string strDataSetName)
        {
            jDataSetName.Add(new JProperty("DataSetName2", strDataSetName));
        }
        /// <summary>
        /// 第三数据集的名称(不设置时，采用数据集1到6的顺序设定)
        /// </summary>
        /// <param name="strDataSetName"></param>
        public void SetDataSetName3(string strDataSetName)
        {
            jDataSetName.Add(new JProperty("DataSetName3", strDataSetName));
        }
        /// <summary>
        /// 第四数据集的名称(不设置时，采用数据集1到6的顺序设定)
        /// </summary>
        /// <param name="strDataSetName"></param>
        public void SetDataSetName4(string strDataSetName)
        {
            jDataSetName.Add(new JProperty("DataSetName4", strDataSetName));
        }
        /// <summary>
        /// 第五数据集的名称(不设置时，采用数据集1到6的顺序设定)
        /// </summary>
        /// <param name="strDataSetName"></param>
        public void SetDataSetName5(string strDataSetName)
        {
            jDataSetName.Add(new JProperty("DataSetName5", strDataSetName));
        }
        /// <summary>
        /// 第六数据集的名称(不设置时，采用数据集1到6的顺序设定)
        /// </summary>
        /// <param name="strDataSetName"></param>
        public void SetDataSetName6(string strDataSetName)
        {
            jDataSetName.Add(new JProperty("DataSetName6", strDataSetName));
        }
        #endregion

        #region 目录导引设定

        /// <summary>
        /// 目录导引设定
        /// </summary>
        /// <param name="iMasterDataSeq">哪一个数据集做为显示目录</param>
        /// <param name="strFieldName">此数据集中的哪一个栏位作为目录显示</param>
        /// <param name="bIsNumber">此栏位是否为序数</param>
        public void MasterOptions(int iMasterDataSeq, string strFieldName, bool bIsNumber)
        {
            // The three values are grouped in a nested object. iMasterDataSeq is not range-checked
            // against the number of data sets.
            JObject jObj = new JObject();
            jObj.Add(new JProperty("MasterDataSeq", iMasterDataSeq));
            jObj.Add(new JProperty("FieldName", strFieldName));
            jObj.Add(new JProperty("IsNumber", bIsNumber));
            // This uses the Add(name, token) overload, so a second call throws because
            // MasterOptions is already present.
            jPrintValue.Add("MasterOptions", jObj);
        }
        #endregion

        #region 图片设定
        /// <summary>
        /// 在一个RDLC报表上显示图片时可以使用此功能
        /// </summary>
        /// <param name="strReportObjectName">RDLC档中图片栏位名称--显示方式把设定为符合大小后左上角重叠</param>
        /// <param name="strPictureFileName">欲显示的图片档名</param>
        /// <param name="strPictureFilePath">图片档存放的路径</param>
        public void AddPictureSinglePrint(string strReportObjectName, string strPictureFileName, string strPictureFilePath)
        {
            // A backslash is appended so the name can be joined by concatenation. For example,
            // "D:\pics" and "a.png" give "D:\pics\a.png".
            if (!strPictureFilePath.EndsWith("\\"))
            {
                strPictureFilePath += "\\";
            }

            string strPrint = PrintFunction.FileToString(strPictureFilePath + strPictureFileName);
            // When FileToString returns an empty string, nothing is added and no error is raised,
            // so the report gets no entry for that picture.
            if (strPrint != "")
            {
                JObject jObj = new JObject();
                jObj.Add(new JProperty("ReportObjectName", strReportObjectName));
                jObj.Add(new JProperty("PictureFileName", strPictureFileName));
                jObj.Add(new JProperty("PictureFileValue", strPrint));
                jaryPictureSingle.Add(jObj);
            }
        }
        /// <summary>
        /// 把栏位为图片存放位置(文字)的资料一并放到打印设定档中供RDLC报表选择性显示图片
        /// <para>备注:不支持sub report的报表设定档。要显示图档的栏位必须是文字型态</para>
        /// <para>栏位存放的值只存放图片档名不存放完整路径(strFilePath)参数设定</para>
        /// </summary>
        /// <typeparam name="T">使用列表(IList)格式的数据</typeparam>
        /// <param name="strReportObjectName">RDLC报表中放图片物件的ID名称</param>
        /// <param name="listData">数据集</param>
        /// <param name="iDataSetIndex">(1、2、3、4、5或6)该数据集是RDLC报表的第几个数据集</param>
        /// <param name="strFieldName">数据集中文字型的图片档名栏位名称</param>
        /// <param name="strFilePath">图片档存放路径</param>
        public void AddPictureIListToPrint<T>(string strReportObjectName, IList<T> listData, int iDataSetIndex, string strFieldName, string strFilePath)
        {
            // The setting entry is recorded before the data is scanned, so it stays even when the
            // field is not found or no picture loads.
            JObject jObjSet = new JObject();
            jObjSet.Add(new JProperty("ReportObjectName", strReportObjectName));
            jObjSet.Add(new JProperty("DataSetIndex", iDataSetIndex));
            jObjSet.Add(new JProperty("FieldName", strFieldName));
            jaryPictureTableSet.Add(jObjSet);

            // Properties come from the first item's runtime type, so listData must contain at
            // least one item.
            Type type = listData[0].GetType();
            int iPropertyIndex = -1;
            PropertyInfo[] ps = type.GetProperties();
            for (int i = 0; i < ps.Length; i++)
            {
                // Names are compared after trimming both sides, but the comparison is
                // case-sensitive.
                if (strFieldName.Trim() == ps[i].Name.Trim())
                {
                    iPropertyIndex = i;
                    break;
                }
            }
            // When the field is not found, only the setting entry added above remains.
            if (iPropertyIndex < 0) { return; }

            for (int i = 0; i < listData.Count; i++)
            {
                // Convert.ToString returns "" for a null property value, so such rows are skipped.
                // This value is not trimmed, and strFilePath is joined to it exactly as given, so
                // the path must already end with a separator.
                string strValue = Convert.ToString(ps[iPropertyIndex].GetValue(listData[i], null));
                if (strValue == "") { continue; }
                // There is no de-duplication, so a file name used in three rows adds three
                // identical picture entries.
                string strPrint = PrintFunction.FileToString(strFilePath + strValue);
                if (strPrint != "")
                {
                    JObject jObj = new JObject();
                    jObj.Add(new JProperty("PictureFileName", strValue));
                    jObj.Add(new JProperty("PictureFileValue", strPrint));
                    jaryPictureTableValue.Add(jObj);
                }
            }
        }
        /// <summary>
        /// 把栏位为图片存放位置(文字)的资料一并放到打印设定档中供RDLC报表选择性显示图片
        /// <para>备注:不支持sub report的报表设定档。要显示图档的栏位必须是文字型态</para>
        /// <para>栏位存放的值只存放图片档名不存放完整路径(strFilePath)参数设定</para>
        /// </summary>
        /// <param name="strReportObjectName">RDLC报表中放图片物件的ID名称</param>
        /// <param name="dtTable">资料表</param>
        /// <param name="iDataSetIndex">(1、2、3、4、5或6)该数据集是RDLC报表的第几个数据集</param>
        /// <param name="strFieldName">数据集中文字型的图片档名栏位名称</param>
        /// <param name="strFilePath">图片档存放路径</param>
        public void AddPictureTableToPrint(string strReportObjectName, DataTable dtTable, int iDataSetIndex, string strFieldName, string strFilePath)
        {
            // As in the IList version, the setting entry is recorded before any row is read.
            JObject jObjSet = new JObject();
            jObjSet.Add(new JProperty("ReportObjectName", strReportObjectName));
            jObjSet.Add(new JProperty("DataSetIndex", iDataSetIndex));
            jObjSet.Add(new JProperty("FieldName", strFieldName));
            jaryPictureTableSet.Add(jObjSet);

            // The separator is added here, so "D:\pics" and "b.jpg" become "D:\pics\b.jpg".
            if (!strFilePath.EndsWith("\\"))
            {
                strFilePath += "\\";
            }

            foreach (DataRow dr in dtTable.Rows)
            {
                // The indexer throws if the table has no such column. DBNull turns into "" and is
                // skipped on the next line, and surrounding spaces are trimmed before the file is
                // looked up.
                string strValue = dr[strFieldName].ToString().Trim();
                if (strValue == "") { continue; }

                string strPrint = PrintFunction.FileToString(strFilePath + strValue);
                if (strPrint != "")
                {
                    JObject jObj = new JObject();
                    jObj.Add(new JProperty("PictureFileName", strValue));
                    jObj.Add(new JProperty("PictureFileValue", strPrint));
                    jaryPictureTableValue.Add(jObj);
                }
            }
        }

        #endregion
        #endregion

        #region 打印资料设定区

        /// <summary>
        /// 把资料一起传到打印程序
        /// </summary>
        /// <typeparam name="T"> Models使用列表(IList)格式资料</typeparam>
        /// <param name="listData"> 一个数据表的资料</param>
        public void AddPrintDataIList<T>(IList<T> listData)
        {
            // An empty conversion result adds nothing, so later data sets each move up one
            // position in PrintData.
            string strValue = PrintFunction.ListToXml<T>(listData);
            if (strValue != "")
            {
                jaryPrintData.Add(strValue);
            }
        }
        /// <summary>
        /// 把资料一起传到打印程序
        /// </summary>
        /// <param name="dtTable">一个数据集的资料</param>
        public void AddPrintDataTable(DataTable dtTable)
        {
            // As above, an empty string is not added, which shifts the positions of later tables.
            string strValue = PrintFunction.TableToXml(dtTable);
            if (strValue != "")
            {
                jaryPrintData.Add(strValue);
            }
        }

        #endregion

        #region 报表打印方法

        /// <summary>
        /// 显示报表(注意:数据必须已经准备好,不需要在程序执行时传入资料)
        /// </summary>
        public string ShowReport()
        {
            // The parameterless report methods rely on data added earlier through
            // AddPrintDataIList or AddPrintDataTable. They throw before writing anything when
            // PrintData is empty.
            if (jaryPrintData.Count == 0)
            {
                throw new Exception("没有数据集");
            }
            // Method tells the print program which action to run. The key can be added only once,
            // so one instance serves a single report call.
            jPrintValue.Add(new JProperty("Method", "ShowReport"));
            return CallPrint();
        }
        /// <summary>
        /// 显示报表
        /// </summary>
        /// <typeparam name="T">Models类别</typeparam>
        /// <param name="listData">数据集</param>
        public string ShowReport<T>(IList<T> listData)
        {
            // Unlike the parameterless overload, this one writes the file even if PrintData ends
            // up empty.
            AddPrintDataIList(listData);
            jPrintValue.Add(new JProperty("Method", "ShowReport"));
            return CallPrint();
        }
        /// <summary>
        /// 显示报表
        /// </summary>
        /// <typeparam name="T">Models类别</typeparam>
        /// <typeparam name="S">Models类别</typeparam>
        /// <param name="listData1">数据集</param>
        /// <param name="listData2">数据集</param>
        public string ShowReport<T, S>(IList<T> listData1, IList<S> listData2)
        {
            // The call order sets the data set order: listData1 first, then listData2.
            AddPrintDataIList(listData1);
            AddPrintDataIList(listData2);
            jPrintValue.Add(new JProperty("Method", "ShowReport"));
            return CallPrint();
        }
        /// <summary>
        ///  显示报表
        /// </summary>
        /// <param name="dtTable1">数据集</param>
        /// <param name="dtTable2">数据集</param>
        /// <param name="dtTable3">数据集</param>
        /// <param name="dtTable4">数据集</param>
        /// <param name="dtTable5">数据集</param>
        /// <param name="dtTable6">数据集</param>
        public string ShowReport(DataTable dtTable1, DataTable dtTable2 = null, DataTable dtTable3 = null, DataTable dtTable4 = null, DataTable dtTable5 = null, DataTable dtTable6 = null)
        {
            // dtTable1 is always passed on, and later tables are added only when non-null, in
            // parameter order. For example, passing tables 1 and 3 gives PrintData two entries, so
            // table 3 becomes the second data set.
            AddPrintDataTable(dtTable1);
            if (dtTable2 != null)
            {
                AddPrintDataTable(dtTable2);
            }
            if (dtTable3 != null)
            {
                AddPrintDataTable(dtTable3);
            }
            if (dtTable4 != null)
            {
                AddPrintDataTable(dtTable4);
            }
            if (dtTable5 != null)
            {
                AddPrintDataTable(dtTable5);
            }
            if (dtTable6 != null)
            {
                AddPrintDataTable(dtTable6);
            }
            jPrintValue.Add(new JProperty("Method", "ShowReport"));
            return CallPrint();
        }

        /// <summary>
        /// 列印报表(注意:数据必须已经准备好,不需要在程序执行时传入资料)
        /// </summary>
        public string PrintReport()
        {
            // This follows the same check-then-call flow as ShowReport, with Method set to
            // PrintReport.
            if (jaryPrintData.Count == 0)
            {
                throw new Exception("没有数据集");
            }
            jPrintValue.Add(new JProperty("Method", "PrintReport"));
            return CallPrint();
        }
        /// <summary>
        /// 列印报表
        /// </summary>
        /// <typeparam name="T">Models类别</typeparam>
        /// <param name="listData">数据集</param>
        public string PrintReport<T>(IList<T> listData)
        {
            // Behaves like ShowReport<T>, with only the Method value differing.
            AddPrintDataIList(listData);
            jPrintValue.Add(new JProperty("Method", "PrintReport"));
            return CallPrint();
        }
        /// <summary>
        /// 列印报表
        /// </summary>
        /// <typeparam name="T">Models类别</typeparam>
        /// <typeparam name="S">Models类别</typeparam>
        /// <param name="listData1">数据集</param>
        /// <param name="listData2">数据集</param>
        public string PrintReport<T, S>(IList<T> listData1, IList<S> listData2)
        {
            AddPrintDataIList(listData1);
            AddPrintDataIList(listData2);
            jPrintValue.Add(new JProperty("Method", "PrintReport"));
            return CallPrint();
        }
        /// <summary>
        /// 列印报表
        /// </summary>
        /// <param name="dtTable1">数据集</param>
        /// <param name="dtTable2">数据集</param>
        /// <param name="dtTable3">数据集</param>
        /// <param name="dtTable4">数据集</param>
        /// <param name="dtTable5">数据集</param>
        /// <param name="dtTable6">数据集</param>
        public string PrintReport(DataTable dtTable1, DataTable dtTable2 = null, DataTable dtTable3 = null, DataTable dtTable4 = null, DataTable dtTable5 = null, DataTable dtTable6 = null)
        {
            // Null-skipping works the same as in ShowReport, so the data set positions close up
            // around any omitted tables.
            AddPrintDataTable(dtTable1);
            if (dtTable2 != null)
            {
                AddPrintDataTable(dtTable2);
            }
            if (dtTable3 != null)
            {
                AddPrintDataTable(dtTable3);
            }
            if (dtTable4 != null)
            {
                AddPrintDataTable(dtTable4);
            }
            if (dtTable5 != null)
            {
                AddPrintDataTable(dtTable5);
            }
            if (dtTable6 != null)
            {
                AddPrintDataTable(dtTable6);
            }
            jPrintValue.Add(new JProperty("Method", "PrintReport"));
            return CallPrint();
        }

        /// <summary>
        /// 设计报表(注意:数据必须已经准备好,不需要在程序执行时传入资料)
        /// </summary>
        public string DesignReport()
        {
            // This follows the same flow with Method set to DesignReport, so it also needs data
            // added beforehand.
            if (jaryPrintData.Count == 0)
            {
                throw new Exception("没有数据集");
            }
            jPrintValue.Add(new JProperty("Method", "DesignReport"));
            return CallPrint();
        }
        /// <summary>
        /// 设计报表
        /// </summary>
        /// <typeparam name="T">Models类别</typeparam>
        /// <param name="listData">数据集</param>
        public string DesignReport<T>(IList<T> listData)
        {
            AddPrintDataIList(listData);
            jPrintValue.Add(new JProperty("Method", "DesignReport"));
            return CallPrint();
        }
        /// <summary>
        /// 设计报表
        /// </summary>
        /// <typeparam name="T">Models类别</typeparam>
        /// <typeparam name="S">Models类别</typeparam>
        /// <param name="listData1">数据集</param>
        /// <param name="listData2">数据集</param>
        public string DesignReport<T, S>(IList<T> listData1, IList<S> listData2)
        {
            AddPrintDataIList(listData1);
            AddPrintDataIList(listData2);
            jPrintValue.Add(new JProperty("Method", "DesignReport"));
            return CallPrint();
        }
        /// <summary>
        /// 设计报表
        /// </summary>
        /// <param name="dtTable1">数据集</param>
        /// <param name="dtTable2">数据集</param>
        /// <param name="dtTable3">数据集</param>
        /// <param name="dtTable4">数据集</param>
        /// <param name="dtTable5">数据集</param>
        /// <param name="dtTable6">数据集</param>
        public string DesignReport(DataTable dtTable1, DataTable dtTable2 = null, DataTable dtTable3 = null, DataTable dtTable4 = null, DataTable dtTable5 = null, DataTable dtTable6 = null)
        {
            // Behaves like the ShowReport overload for tables, with the DesignReport method name.
            AddPrintDataTable(dtTable1);
            if (dtTable2 != null)
            {
                AddPrintDataTable(dtTable2);
            }
            if (dtTable3 != null)
            {
                AddPrintDataTable(dtTable3);
            }
            if (dtTable4 != null)
            {
                AddPrintDataTable(dtTable4);
            }
            if (dtTable5 != null)
            {
                AddPrintDataTable(dtTable5);
            }
            if (dtTable6 != null)
            {
                AddPrintDataTable(dtTable6);
            }
            jPrintValue.Add(new JProperty("Method", "DesignReport"));
            return CallPrint();
        }

        /// <summary>
        /// 汇出报表档为PDF档(注意:数据必须已经准备好,不需要在程序执行时传入资料)
        /// </summary>
        /// <param name="strExportPdfFileName">PDF档名,(可不设定)不设定则使用RDLC报表档名作为PDF档名,存放在报表固定存放的路径下
        /// <para>strExportPdfFileName可以指定搁PDF档存放的路径,亦即把报表档存放在指定的路径位置</para></param>
        public string ExportReportPdf(string strExportPdfFileName = "")
        {
            // Rejects an empty PrintData before the file name is recorded, so nothing is changed
            // when it throws.
            if (jaryPrintData.Count == 0)
            {
                throw new Exception("没有数据集");
            }
            // ExportPdfFileName is always written, as "" when it is not given.
            jPrintValue.Add(new JProperty("ExportPdfFileName", strExportPdfFileName));
            jPrintValue.Add(new JProperty("Method", "ExportReportPdf"));
            return CallPrint();
        }
        /// <summary>
        /// 汇出报表档为PDF档
        /// </summary>
        /// <typeparam name="T">Models类别</typeparam>
        /// <param name="listData">数据集</param>
        /// <param name="strExportPdfFileName">PDF档名,(可不设定)不设定则使用RDLC报表档名作为PDF档名,存放在报表固定存放的路径下
        /// <para>strExportPdfFileName可以指定搁PDF档存放的路径,亦即把报表档存放在指定的路径位置</para></param>
        public string ExportReportPdf<T>(IList<T> listData, string strExportPdfFileName = "")
        {
            // The file name is added before the data, so it is present even if the conversion adds
            // no data set.
            jPrintValue.Add(new JProperty("ExportPdfFileName", strExportPdfFileName));
            AddPrintDataIList(listData);
            jPrintValue.Add(new JProperty("Method", "ExportReportPdf"));
            return CallPrint();
        }
        /// <summary>
        /// 汇出报表档为PDF档
        /// </summary>
        /// <typeparam name="T">Models类别</typeparam>
        /// <typeparam name="S">Models类别</typeparam>
        /// <param name="listData1">数据集</param>
        /// <param name="listData2">数据集</param>
        /// <param name="strExportPdfFileName">PDF档名,(可不设定)不设定则使用RDLC报表档名作为PDF档名,存放在报表固定存放的路径下
        /// <para>strExportPdfFileName可以指定搁PDF档存放的路径,亦即把报表档存放在指定的路径位置</para></param>
        public string ExportReportPdf<T, S>(IList<T> listData1, IList<S> listData2, string strExportPdfFileName = "")
        {
            // The name is recorded first, then listData1 and listData2 fill the first and second
            // positions.
            jPrintValue.Add(new JProperty("ExportPdfFileName", strExportPdfFileName));
            AddPrintDataIList(listData1);
            AddPrintDataIList(listData2);
            jPrintValue.Add(new JProperty("Method", "ExportReportPdf"));
            return CallPrint();
        }
        /// <summary>
        /// 汇出报表档为PDF档
        /// </summary>
        /// <param name="dtTable1">数据集</param>
        /// <param name="dtTable2">数据集</param>
        /// <param name="dtTable3">数据集</param>
        /// <param name="dtTable4">数据集</param>
        /// <param name="dtTable5">数据集</param>
        /// <param name="dtTable6">数据集</param>
        /// <param name="strExportPdfFileName">PDF档名,(可不设定)不设定则使用RDLC报表档名作为PDF档名,存放在报表固定存放的路径下
        /// <para>strExportPdfFileName可以指定搁PDF档存放的路径,亦即把报表档存放在指定的路径位置</para></param>
        public string ExportReportPdf(DataTable dtTable1, DataTable dtTable2 = null, DataTable dtTable3 = null, DataTable dtTable4 = null, DataTable dtTable5 = null, DataTable dtTable6 = null, string strExportPdfFileName = "")
        {
            // strExportPdfFileName comes after six optional tables, so a caller passing one table
            // and a name needs a named argument, as in ExportReportPdf(dt, strExportPdfFileName:
            // "a.pdf").
            jPrintValue.Add(new JProperty("ExportPdfFileName", strExportPdfFileName));
            AddPrintDataTable(dtTable1);
            if (dtTable2 != null)
            {
                AddPrintDataTable(dtTable2);
            }
            if (dtTable3 != null)
            {
                AddPrintDataTable(dtTable3);
            }
            if (dtTable4 != null)
            {
                AddPrintDataTable(dtTable4);
            }
            if (dtTable5 != null)
            {
                AddPrintDataTable(dtTable5);
            }
            if (dtTable6 != null)
            {
                AddPrintDataTable(dtTable6);
            }
            jPrintValue.Add(new JProperty("Method", "ExportReportPdf"));
            return CallPrint();
        }

        /// <summary>
        /// 报表列印(内部使用方法)
        /// </summary>
        private string CallPrint()
        {
            // This stays "" unless the file is fully written.
            string strPrintFilename = "";
            // The report file is read only now, so any change to it before this call is picked up.
            string strPrint = PrintFunction.FileToString(strReportFileName);
            jPrintValue.Add(new JProperty("ReportFileValue", strPrint));

            JObject jObj = new JObject();
            // These are null when CheckRegister was never called, and a JProperty then holds a
            // JSON null.
            jObj.Add(new JProperty("RegName", strRegName));
            jObj.Add(new JProperty("RegValue", strRegValue));
            jPrintValue.Add("RegInfo", jObj);

            // Every container is attached even when empty, so the written JSON always carries each
            // of these keys.
            jPrintValue.Add("PrintParam", jaryPrintParam);
            jPrintValue.Add("ButtonHide", jButtonHide);
            jPrintValue.Add("Margin", jMargin);
            jPrintValue.Add("DataSetName", jDataSetName);
            jPrintValue.Add("PictureSingle", jaryPictureSingle);
            jPrintValue.Add("PictureTableValue", jaryPictureTableValue);
            jPrintValue.Add("PictureTableSet", jaryPictureTableSet);
            jPrintValue.Add("PrintData", jaryPrintData);
            jPrintValue.Add("CookieUrl", jCookieUrl);
            try
            {
                // Formatting.None writes compact JSON with no indentation or line breaks.
                string strJson = jPrintValue.ToString(Newtonsoft.Json.Formatting.None);
                Random rData = new Random();
                // The name is "PrintTemp", then a 14-digit local timestamp, then
                // Random.Next(999999), which gives 0 to 999998 with no zero padding, then ".txt".
                // For example, a random value of 4821 ends the name with "4821.txt".
                strPrintFilename = "PrintTemp" + DateTime.Now.ToString("yyyyMMddHHmmss") + rData.Next(999999).ToString() + ".txt";
                string strPrintFilePath = strReportTempDirectory + strPrintFilename;
                // FileMode.CreateNew throws if the file exists, so a file of the same name is
                // deleted first.
                if (File.Exists(strPrintFilePath)) { File.Delete(strPrintFilePath); }
                FileStream aFileStream = new FileStream(strPrintFilePath, FileMode.CreateNew);
                // Encoding.UTF8.GetBytes emits no byte-order mark, so the file starts directly
                // with the JSON text.
                byte[] bt = Encoding.UTF8.GetBytes(strJson);
                aFileStream.Write(bt, 0, bt.Length);
                aFileStream.Flush();
                aFileStream.Close();
                aFileStream.Dispose();
            }
            catch
            {
                // Any exception from serializing or writing is reported to the caller only as this
                // empty file name.
                strPrintFilename = "";
            }
            // Only the generated file name is returned, without strReportTempDirectory in front of
            // it.
            return strPrintFilename;
        }
        #endregion
    }
}
