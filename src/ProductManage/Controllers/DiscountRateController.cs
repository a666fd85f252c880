using AlviZo.Application.ProductManage;
using AlviZo.Code;
using AlviZo.Domain.Entity.ProductManage;
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using System.Data;
using System.IO;
using System.Xml;
using System.Text;
using AlviZo.Data.Extensions;
using System.Data.SqlClient;

namespace AlviZo.Web.Areas.ProductManage.Controllers
{
    public class DiscountRateController : ControllerBase
    {
        private DiscountRateApp discountrateApp = new DiscountRateApp();

        #region Method
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridJson(Pagination pagination, string queryJson)
        {
            var data = new
            {
                rows = discountrateApp.GetList(pagination, queryJson),
                total = pagination.total,
                page = pagination.page,
                records = pagination.records
            };
            return Content(data.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSelectJsonCustomer()
        {
            var prdList = discountrateApp.GetListForCustomer();
            List<object> obj = new List<object>();
            foreach (DataRow item in prdList.Rows)
            {
                obj.Add(new
                {
                    id = item["F_CusCode"],
                    text = item["F_CusName"]
                });
            }
            return Content(obj.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetFormJson(string keyValue)
        {
            var data = discountrateApp.GetForm(keyValue);
            return Content(data.ToJson());
        }

        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitForm(ICSDiscountRateListEntity discountrateListEntity, string keyValue)
        {
            List<ICSDiscountRateEntity> discountrateEntityList = new List<ICSDiscountRateEntity>();
            ICSDiscountRateEntity discountrateEntity = new ICSDiscountRateEntity();

            discountrateEntity.CusCode = discountrateListEntity.CusCode;
            discountrateEntity.StartValue = 1.00M;
            discountrateEntity.EndValue = 1.49M;
            discountrateEntity.WHType = "10";
            discountrateEntity.Discount = discountrateListEntity.DiscountC1;

            discountrateEntityList.Add(discountrateEntity);

            ICSDiscountRateEntity discountrateEntity1 = new ICSDiscountRateEntity();

            discountrateEntity1.CusCode = discountrateListEntity.CusCode;
            discountrateEntity1.StartValue = 1.50M;
            discountrateEntity1.EndValue = 1.99M;
            discountrateEntity1.WHType = "10";
            discountrateEntity1.Discount = discountrateListEntity.DiscountC2;

            discountrateEntityList.Add(discountrateEntity1);

            ICSDiscountRateEntity discountrateEntity2 = new ICSDiscountRateEntity();

            discountrateEntity2.CusCode = discountrateListEntity.CusCode;
            discountrateEntity2.StartValue = 2.00M;
            discountrateEntity2.EndValue = 2.50M;
            discountrateEntity2.WHType = "10";
            discountrateEntity2.Discount = discountrateListEntity.DiscountC3;

            discountrateEntityList.Add(discountrateEntity2);

            ICSDiscountRateEntity discountrateEntity3 = new ICSDiscountRateEntity();

            discountrateEntity3.CusCode = discountrateListEntity.CusCode;
            discountrateEntity3.StartValue = 1.00M;
            discountrateEntity3.EndValue = 1.49M;
            discountrateEntity3.WHType = "12";
            discountrateEntity3.Discount = discountrateListEntity.DiscountP1;

            discountrateEntityList.Add(discountrateEntity3);

            ICSDiscountRateEntity discountrateEntity4 = new ICSDiscountRateEntity();

            discountrateEntity4.CusCode = discountrateListEntity.CusCode;
            discountrateEntity4.StartValue = 1.50M;
            discountrateEntity4.EndValue = 1.99M;
            discountrateEntity4.WHType = "12";
            discountrateEntity4.Discount = discountrateListEntity.DiscountP2;

            discountrateEntityList.Add(discountrateEntity4);

            ICSDiscountRateEntity discountrateEntity5 = new ICSDiscountRateEntity();

            discountrateEntity5.CusCode = discountrateListEntity.CusCode;
            discountrateEntity5.StartValue = 2.00M;
            discountrateEntity5.EndValue = 2.50M;
            discountrateEntity5.WHType = "12";
            discountrateEntity5.Discount = discountrateListEntity.DiscountP3;

            discountrateEntityList.Add(discountrateEntity5);

            discountrateApp.SubmitForm(discountrateEntityList, keyValue);
            return Success("Successful operation.");
        }

        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult SubmitForms(ICSDiscountRateEntity discountrateEntity, string keyValue)
        {
            discountrateApp.SubmitForm(discountrateEntity, keyValue);
            return Success("Successful operation.");
        }

        [HttpPost]
        [HandlerAjaxOnly]
        [HandlerAuthorize]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteForm(string keyValue)
        {
            discountrateApp.DeleteForm(keyValue);
            return Success("Delete success.");
        }

        #endregion

        #region Views
        public ActionResult Forms()
        {
            return View();
        }

        #endregion

        #region Pos打印流水账

        /// <summary>
        /// 处理Pos打印
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [HandlerAjaxOnly]
        [HandlerAuthorize]
        [ValidateAntiForgeryToken]
        public ActionResult chulingPrintForm(string keyValue)
        {
            var data = discountrateApp.GetForm(keyValue);

            string strReportPath = FileToString("/Frp/lot.fr3");

            string strarrPrintParam;
            string strarrPrintContent = "ShopName`~PrintDepositAdd`~PrintPaperNo`~Title";
            string strarrPrintSubSTRING = "测试酒楼`~说明：本单据为贵客押金收取凭证，盖章有效。退房时请出示，遗失者自负，请妥善保存。退房时间为12:00时，延时退房18:00时以前按半天房费收取，18:00时以后算全天房价。押金单有效期为一个月，过期作废。       贵重物品请交前台寄存，未寄存丢失自负。      谢谢！`~身份证：000000000000000000`~押金单";
            DataTable dt;
            dt = SqlHelper.GetDataTableBySql("SELECT * FROM dbo.ICSDiscountRate where F_Id=@F_Id", new SqlParameter[] { new SqlParameter("@F_Id", keyValue ?? string.Empty) });

            strarrPrintParam = System.Web.HttpUtility.JavaScriptStringEncode(TableToXml(dt).Replace(Environment.NewLine, string.Empty));
            string strMessage;
            //构建提示字符串脚本

            strMessage = @"<script language='javascript'>window.onload = function() { try { var ObjPrintMange =  new ActiveXObject('WebPrint.WebPrintUnit');
                                } catch(e) { if( confirm('打印控件未安装，现在下载吗?') ) { window.location='../Frp/PrintActivex.exe'; } return; } 
                                var OldVersion=ObjPrintMange.Version; NewVerion='5.0(2011-08-01)'; if(OldVersion < NewVerion) { ObjPrintMange = null; 
                                alert('打印控件需升级。请先进行下载，下载后关闭IE，然后安装升级版。'); window.location='../Frp/PrintActivex.exe'; return;  } 
										ObjPrintMange.CheckReg('示例公司', 'REGISTRATION_KEY_PLACEHOLDER');
										ObjPrintMange.ShowReport('" + strReportPath + "' , '" + strarrPrintContent + "', '" + strarrPrintSubSTRING + "', '" + strarrPrintParam + "', '" + "" + "','" + "" + "', '','', '');" + "ObjPrintMange = null; } </script>";
            strMessage = strMessage.Replace(Environment.NewLine, string.Empty);
            Response.Write(strMessage);
            return Success("Delete success.");
        }

        /// <summary>
        /// 文件转换
        /// </summary>
        /// <param name="FileName"></param>
        /// <returns></returns>
        private string FileToString(String FileName)
        {
            byte[] HexTable;
            String[] HexStr = new String[256 + 1];
            try
            {
                for (int i = 0; i <= 256 - 1; i++)
                {
                    if (i == 0)
                        HexStr[i] = "00";
                    else if (i < 16)
                        HexStr[i] = "0" + Convert.ToString(i, 16).ToUpper();
                    else
                        HexStr[i] = Convert.ToString(i, 16).ToUpper();
                }


                if (!System.IO.File.Exists(Server.MapPath(FileName)))
                {
                    return "";
                }

                HexTable = System.IO.File.ReadAllBytes(Server.MapPath(FileName));

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i <= HexTable.Length - 1; i++)
                {
                    sb.Append(HexStr[HexTable[i]]);
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        ///  将datatable转换为string
        /// </summary>
        /// <param name="DtTable"></param>
        /// <returns></returns>
        private string TableToXml(DataTable DtTable)
        {
            StringBuilder strBuilder = new StringBuilder();
            XmlWriterSettings setting = new XmlWriterSettings();
            setting.Indent = true;
            setting.OmitXmlDeclaration = true;
            using (XmlWriter writer = XmlWriter.Create(strBuilder, setting))
            {
                writer.WriteStartElement("xml");


                writer.WriteAttributeString("xmlns", "s", null, "u");
                writer.WriteAttributeString("xmlns", "dt", null, "u");
                writer.WriteAttributeString("xmlns", "rs", null, "u");
                writer.WriteAttributeString("xmlns", "z", null, "#R");


                writer.WriteStartElement("s", "Schema", null);
                writer.WriteAttributeString("id", "RowsetSchema");


                writer.WriteStartElement("s", "ElementType", null);
                writer.WriteAttributeString("name", "row");
                writer.WriteAttributeString("content", "eltOnly");
                writer.WriteAttributeString("rs", "updatable", null, "true");


                foreach (DataColumn dc in DtTable.Columns)
                {
                    if (dc.DataType.Name == "Int64" || dc.DataType.Name == "Boolean" || dc.DataType.Name == "String" || dc.DataType.Name == "DateTime"
                    || dc.DataType.Name == "Decimal" || dc.DataType.Name == "Double" || dc.DataType.Name == "Int32" || dc.DataType.Name == "Single"
                    || dc.DataType.Name == "Int16" || dc.DataType.Name == "Byte")
                    {
                        writer.WriteStartElement("s", "AttributeType", null);
                        writer.WriteAttributeString("name", dc.ColumnName);
                        writer.WriteAttributeString("rs", "number", null, (dc.Ordinal + 1).ToString());
                        writer.WriteAttributeString("rs", "nullable", null, "true");
                        writer.WriteAttributeString("rs", "maydefer", null, "true");
                        writer.WriteAttributeString("rs", "writeunknown", null, "true");
                        writer.WriteAttributeString("rs", "basetable", null, DtTable.TableName);
                        writer.WriteAttributeString("rs", "basecolumn", null, dc.ColumnName);


                        if (dc.DataType.Name == "Int64")
                        {
                            writer.WriteStartElement("s", "datatype", null);
                            writer.WriteAttributeString("dt", "type", null, "i8");
                            writer.WriteAttributeString("dt", "maxLength", null, "8");
                            writer.WriteEndElement();
                        }
                        else if (dc.DataType.Name == "Boolean")
                        {
                            writer.WriteStartElement("s", "datatype", null);
                            writer.WriteAttributeString("dt", "type", null, "boolean");
                            writer.WriteAttributeString("dt", "maxLength", null, "2");
                            writer.WriteEndElement();
                        }
                        else if (dc.DataType.Name == "String")
                        {
                            writer.WriteStartElement("s", "datatype", null);
                            writer.WriteAttributeString("dt", "type", null, "string");
                            writer.WriteAttributeString("dt", "maxLength", null, dc.MaxLength.ToString());
                            writer.WriteEndElement();
                        }
                        else if (dc.DataType.Name == "DateTime")
                        {
                            writer.WriteStartElement("s", "datatype", null);
                            writer.WriteAttributeString("dt", "type", null, "dateTime");
                            writer.WriteAttributeString("dt", "maxLength", null, "16");
                            writer.WriteEndElement();
                        }
                        else if (dc.DataType.Name == "Decimal")
                        {
                            writer.WriteStartElement("s", "datatype", null);
                            writer.WriteAttributeString("dt", "type", null, "number");
                            writer.WriteAttributeString("dt", "maxLength", null, "19");
                            writer.WriteEndElement();
                        }
                        else if (dc.DataType.Name == "Double")
                        {
                            writer.WriteStartElement("s", "datatype", null);
                            writer.WriteAttributeString("dt", "type", null, "float");
                            writer.WriteAttributeString("dt", "maxLength", null, "8");
                            writer.WriteEndElement();
                        }
                        else if (dc.DataType.Name == "Int32")
                        {
                            writer.WriteStartElement("s", "datatype", null);
                            writer.WriteAttributeString("dt", "type", null, "int");
                            writer.WriteAttributeString("dt", "maxLength", null, "4");
                            writer.WriteEndElement();
                        }
                        else if (dc.DataType.Name == "Single")
                        {
                            writer.WriteStartElement("s", "datatype", null);
                            writer.WriteAttributeString("dt", "type", null, "r4");
                            writer.WriteAttributeString("dt", "maxLength", null, "4");
                            writer.WriteEndElement();
                        }
                        else if (dc.DataType.Name == "Int16")
                        {
                            writer.WriteStartElement("s", "datatype", null);
                            writer.WriteAttributeString("dt", "type", null, "i2");
                            writer.WriteAttributeString("dt", "maxLength", null, "2");
                            writer.WriteEndElement();
                        }
                        else if (dc.DataType.Name == "Byte")
                        {
                            writer.WriteStartElement("s", "datatype", null);
                            writer.WriteAttributeString("dt", "type", null, "ui1");
                            writer.WriteAttributeString("dt", "maxLength", null, "1");
                            writer.WriteEndElement();
                        }


                        writer.WriteEndElement();


                    }
                }


                writer.WriteEndElement();
                writer.WriteEndElement();

                writer.WriteStartElement("rs", "data", null);

                foreach (DataRow dr in DtTable.Rows)
                {
                    writer.WriteStartElement("z", "row", null);
                    foreach (DataColumn dc in DtTable.Columns)
                    {
                        if (dr.IsNull(dc))
                        {
                            continue;
                        }
                        else if (dc.DataType.Name == "Int64" || dc.DataType.Name == "Boolean" || dc.DataType.Name == "String" || dc.DataType.Name == "DateTime"
                        || dc.DataType.Name == "Decimal" || dc.DataType.Name == "Double" || dc.DataType.Name == "Int32" || dc.DataType.Name == "Single"
                        || dc.DataType.Name == "Int16" || dc.DataType.Name == "Byte")
                        {
                            if (dc.DataType.Name == "DateTime")
                            {
                                DateTime dtValue;
                                dtValue = Convert.ToDateTime(dr[dc]);
                                string dateTime = dtValue.ToString("yyyy-MM-dd") + "T" + dtValue.ToString("HH:mm:ss");
                                writer.WriteAttributeString(dc.ColumnName, dateTime);
                            }
                            else
                            {
                                writer.WriteAttributeString(dc.ColumnName, dr[dc].ToString());
                            }



                        }
                    }
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.WriteEndElement();
            }

            return strBuilder.ToString();
        }
        #endregion
    }
}
