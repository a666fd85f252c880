/*
 * Serves the SRM price inquiry and quotation pages: the parameterless actions return views, grid
 * actions return paged JSON built from PriceInquiryApp results, and write actions turn each
 * outcome into a Success or Error result. Most grid actions pass the Pagination by ref, so the App
 * method fills in the counts. A few pass only an rfqno and send the bound paging values back
 * unchanged. A write reports failure either by throwing, caught here, or by returning a message
 * where null or empty means success. UploadFile stores an Excel file on disk before giving its
 * path to the App for import.
 */
using AlviZo.Application.SRM;
using AlviZo.Code;
using AlviZo.Domain._03_Entity.SRM;
using System;
using System.IO;
using System.Web;
using System.Web.Mvc;

namespace AlviZo.Web.Areas.SRM.Controllers
{
    public class PriceInquiryController : ControllerBase
    {
        /// <summary>
        /// One PriceInquiryApp is created with each controller instance and used by every action
        /// below.
        /// </summary>
        private PriceInquiryApp APP = new PriceInquiryApp();

        public ActionResult Index()
        {
            return View();
        }

        public ActionResult NoProductionMaterialAdd()
        {
            return View();
        }

        public ActionResult PriceInquiryAdd()
        {
            return View();
        }

        public ActionResult PurchaserAllocation()
        {
            return View();
        }

        public ActionResult VendorPersAllocation()
        {
            return View();
        }

        public ActionResult QuotedPriceIndex()
        {
            return View();
        }

        public ActionResult QuotedPriceDetail()
        {
            return View();
        }

        public ActionResult ReviewPrice()
        {
            return View();
        }

        public ActionResult CompPrice()
        {
            return View();
        }

        public ActionResult ComPricelistByPN()
        {
            return View();
        }

        [HttpGet]
        public ActionResult GetInvTabByPN(string rfqno,Pagination pagination)
        {
            // Pagination is not passed to GetInvTabByPN, so total, page and records are just the
            // values bound from the request.
            var data = APP.GetInvTabByPN(rfqno );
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
        public ActionResult GetGridJsonByPN(Pagination pagination, string queryJson)
        {
            // The counts written into the response come from the pagination that GetGridJsonByPN
            // updates through ref.
            var data = APP.GetGridJsonByPN(queryJson, ref pagination);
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
        public ActionResult GetInvTabByPNForVendor(string rfqno, Pagination pagination)
        {
            // As in GetInvTabByPN, the paging fields come back as they were bound, because the App
            // call does not receive them.
            var data = APP.GetInvTabByPNForVendor(rfqno);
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
        public ActionResult AddRFQByPN(ICSSORRFQ details)
        {
            // AddRFQByPN reports failure by throwing; the exception message becomes the Error
            // text, and normal completion means success.
            try
            {
                APP.AddRFQByPN(details);
                return Success("询报价创建成功！");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }


        [HttpPost]
        public ActionResult AddRFQByPNPurchasing(ICSSORRFQ details)
        {
            try
            {
                // Same throw-or-succeed pattern as AddRFQByPN.
                APP.AddRFQByPNPurchasing(details);
                return Success("询报价创建成功！");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
        [HttpPost]
        public ActionResult AddRFQByPNVendorsing(ICSSORRFQ details)
        {
            try
            {
                // Same throw-or-succeed pattern as AddRFQByPN.
                APP.AddRFQByPNVendorsing(details);
                return Success("询报价创建成功！");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSelectBuiess(string WorkPoint)
        {
            // The result is serialized as it is, with no paging wrapper.
            var data = APP.GetSelectBuiess(WorkPoint);
            return Content(data.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetSelectVendor(string WorkPoint)
        {
            // The vendor list for the WorkPoint is serialized as it is, like GetSelectBuiess.
            var data = APP.GetSelectVendor(WorkPoint);
            return Content(data.ToJson());
        }

        public ActionResult InvCodeBack(string keyValue, string RFQNO)
        {
                // An empty or null return means the return succeeded; any other text is shown as
                // the error.
                var data=APP.InvCodeBack(keyValue, RFQNO);
                if (string.IsNullOrEmpty(data))
                {
                    return Success("退回成功！");
                }
                else
                {
                return Error(data);
                }
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetTxtInfoByPN(string RFQCODE)
        {
            // The response is built from the first row by column position, so the query must
            // return at least one row with these 16 columns in this order; if columns are
            // reordered, each field below would take its neighbour's value.
            var data = APP.GetTxtInfoByPN(RFQCODE);
            var jsonData = new {
                RFQCODE = data.Rows[0][0].ToString(),//询价单号
                KINDCODE = data.Rows[0][1].ToString() ,//采购员代码
                KINDNAME = data.Rows[0][2].ToString() ,//采购员名称
                COMPANY = data.Rows[0][3].ToString() ,//公司简称
                WORKPOINT = data.Rows[0][4].ToString() ,//工厂代码
                DEPTCODE = data.Rows[0][5].ToString() ,//部门代码
                DEPTNAME = data.Rows[0][6].ToString() ,//部门名称
                EMPCODE = data.Rows[0][7].ToString() ,//询价人员代码
                EMPNAME = data.Rows[0][8].ToString() ,//询价人员
                DELIVERYDATE = data.Rows[0][9].ToString() ,//交货日期
                CHANCODE = data.Rows[0][10].ToString() ,//渠道代码
                CHANNAME = data.Rows[0][11].ToString() ,//渠道名称
                PT1CODE = data.Rows[0][12].ToString() ,//产品类型
                CUSTOMERCODE = data.Rows[0][13].ToString() ,//客户代码
                CUSTOMERNAME = data.Rows[0][14].ToString() ,//客户名称
                DOCUMENTS = data.Rows[0][15].ToString() ,//是否有技术特别要求
             };
            return Content(jsonData.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult SelectOfferByPN(string RFQCODE, Pagination pagination,string WorkPoint)
        {

            // WorkPoint goes to the App after the by-ref pagination, which supplies the counts for
            // the response.
            var data = APP.SelectOfferByPN(RFQCODE,ref pagination, WorkPoint);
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
        public ActionResult SecondGetTxtInfoByPN(string RFQCODE, string QUOTATIONCODE)
        {
            // The result goes under a single data property instead of the grid shape.
            var data = APP.SecondGetTxtInfoByPN(RFQCODE, QUOTATIONCODE);

            var jsonData = new{
                data=data,
            }; 
            return Content(jsonData.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult SecondSelectOfferByPN(string RFQCODE, string QUOTATIONCODE, Pagination pagination)
        {

            // Both codes and the by-ref pagination go to the App; the counts returned come from
            // it.
            var data = APP.SecondSelectOfferByPN(RFQCODE, QUOTATIONCODE, ref pagination);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data,
            };

            return Content(jsonData.ToJson());
        }

        public ActionResult GetGridJson(Pagination pagination, string JSON)
        {
            // The filter comes from a parameter named JSON here, not queryJson as in the other
            // grid actions.
            var data = APP.GetGridJson(JSON, ref pagination);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data,
            };
            return Content(jsonData.ToJson());
        }

        public ActionResult GetGridJsonICSSORRFQRequestFrom(Pagination pagination,string JSON)
        {
            // Same grid wrapping, with the App filling the paging counts through ref.
            var data = APP.GetGridJsonICSSORRFQRequestFrom(JSON,  ref pagination);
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
        public ActionResult GetSubGridJsonICSSORRFQRequestFrom(string RFQCODE,Pagination pagination, string WorkPoint)
        {
 
            // RFQCODE and WorkPoint select the sub-grid rows; pagination is updated by the App
            // through ref.
            var data = APP.GetSubGridJsonICSSORRFQRequestFrom(RFQCODE,ref pagination,WorkPoint);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data,
            };
            return Content(jsonData.ToJson());
        }

        public ActionResult JSPublish(string json)
        {
            // The App's string is written to the response as it is, so its format is up to
            // JSPublish and is not wrapped by Success or Error.
            return Content(APP.JSPublish(json));
        }

        public ActionResult DELETEICSSORRFQRequestFrom(string  json)
        {
            // As with JSPublish, the App's string goes back unwrapped.
            return Content(APP.DELETEICSSORRFQRequestFrom(json));
        }
        public ActionResult GetSercodeICSSORRFQRequestFrom(string workpoint)
        {
            // Returns plain text rather than JSON.
            string data = APP.GetSercodeICSSORRFQRequestFrom(workpoint);
            return Content(data);
        }

        public ActionResult GetInvTabICSSORRFQRequestFrom(string rfqno,Pagination pagination)
        {
            // Pagination is not passed, so the paging fields echo the request.
            var data = APP.GetInvTabICSSORRFQRequestFrom(rfqno);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data,
            };
            return Content(jsonData.ToJson());
        }

        public ActionResult GetICSSORRFQRequestFromrow(string rfqcode)
        {
            // The row object is serialized as it is, without a wrapper.
            return Content(APP.GetICSSORRFQRequestFromrow(rfqcode).ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetICSSORRFQRequestFromVenDorFile(string rfqcode)
        {
            // Wrapped under data, like SecondGetTxtInfoByPN.
            var data = APP.GetICSSORRFQRequestFromVenDorFile(rfqcode);
            var jsonData = new
            {
                data = data,
            };
            return Content(jsonData.ToJson());
        }

        public ActionResult DeleteInvRowICSSORRFQRequestFrom(string keyValue)
        {
            // A null or empty return means the row was deleted; other text is the error.
            var data = APP.DeleteInvRowICSSORRFQRequestFrom(keyValue);
            if (string.IsNullOrEmpty(data))
            {
                return Success("删除成功！");
            }
            else
            {
                return Error(data);
            }
        }

        [HttpPost]
        public ActionResult AddICSSORRFQRequestFromByPN(ICSSORRFQ details)
        {
            // Throw-or-succeed pattern: an exception from the App becomes the Error message.
            try
            {
                APP.AddICSSORRFQRequestFromByPN(details);
                return Success("询报价创建成功！");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }

        public ActionResult GetInvTab(string rfqno, Pagination pagination)
        {
            // Calls GetInvTable, not a method with the action's name; paging fields echo the
            // request.
            var data = APP.GetInvTable(rfqno);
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
        public ActionResult GetGridPriceByPN(Pagination pagination, string queryJson)
        {
            // The by-ref pagination supplies the counts for the response.
            var data = APP.GetGridPriceByPN(queryJson, ref pagination);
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
        public ActionResult AgreeByPN(string json)
        {
            // The App's string is returned unwrapped.
            return Content(APP.AgreeByPN(json));
        }

        [HttpPost]
        public ActionResult UploadFile(string ID,string BidCode,string WorkPoint)
        {
            try
            {
                // Rejects a request with no files or an empty first file, replying with a JSON
                // message property instead of Error; only the first file is used.
                if (Request.Files.Count == 0 || Request.Files[0]?.ContentLength == 0)
                {
                    return Json(new { message = "请选择要上传的文件" });
                }

                var file = Request.Files[0];
                // Lowercasing lets ".XLS" and ".XLSX" pass the check below.
                var ext = Path.GetExtension(file.FileName)?.ToLower();

                if (ext != ".xls" && ext != ".xlsx")
                {
                    return Json(new { message = "只支持上传Excel(.xls, .xlsx)文件" });
                }

                // The file name is a 14-digit timestamp, then a GUID, then the extension; the GUID
                // keeps two uploads in the same second from sharing a name.
                var uFname = string.Format("{0:yyyyMMddHHmmss}{1}{2}", DateTime.Now, Guid.NewGuid(), ext);
                // MapPath turns the app-relative folder into a physical path, and the folder is
                // created on first use.
                var path = Server.MapPath("~/File/UPLoadFile/");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                var filePath = Path.Combine(path, uFname);
                // FileMode.Create replaces any existing file at the path, and the using block
                // closes the stream before SetData_PR is given the path.
                using (var fs = new FileStream(filePath, FileMode.Create))
                {
                    file.InputStream.CopyTo(fs);
                }

                // The saved file's path goes to SetData_PR with the ID, BidCode and WorkPoint, and
                // its result is serialized as the response.
                var result = APP.SetData_PR(filePath,ID, BidCode, WorkPoint);
                return Content(result.ToJson());
            }
            catch (Exception ex)
            {
                // An exception from any step, including saving the file or importing it, is
                // returned as Error with its message.
                return Error(ex.Message);
            }
        }

        public ActionResult GetPurchasing(string VenCode)
        {
            // The string is wrapped under a data property.
            string data = APP.GetPurchasing(VenCode);
            var jsonData = new
            {
                data = data,
            };
            return Content(jsonData.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetVenDorFileSSORByPN(string FPRFQCODE)
        {
            // Wrapped under data, like the other single-value responses.
            var data = APP.GetVenDorFileSSORByPN(FPRFQCODE);
            var jsonData = new
            {
                data = data,
            };
            return Content(jsonData.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult SORRFQCourseHistoryInfoCahrsByPN(string FPRFQCODE, string workpoint, string ITEMCODE)
        {
            // The result is serialized as it is, with no wrapper.
            var data = APP.SORRFQCourseHistoryInfoCahrsByPN(FPRFQCODE, workpoint, ITEMCODE);
            return Content(data.ToJson());
        }
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetGridMaterialByPN(Pagination pagination, string ITEMCODE, string VenCode, string FPRFQCODE)
        {
            // Pagination is the first argument here and is updated by the App through ref.
            var data = APP.GetGridMaterialByPN(ref pagination, ITEMCODE, VenCode, FPRFQCODE);
          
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
        public ActionResult SaveQuotationByPN(string keyValue)
        {
            string data = APP.SaveQuotationByPN(keyValue);

            // Uses IsNullOrWhiteSpace, so a reply made only of spaces also counts as success,
            // while other actions here use IsNullOrEmpty.
            if (string.IsNullOrWhiteSpace(data))
            {
                return Success("信息保存成功！");
            }
            else
            {
                return Error(data??"");
            }
        }

        [HttpGet]
        public ActionResult GetPriceInquiryItem(string invcode, Pagination pagination, string workpoint, string InvName, string sfqcode)
        {
            // The item code, name, workpoint and sfqcode filter the rows; the App fills the paging
            // counts through ref.
            var data = APP.GetPriceInquiryItem(invcode,  ref pagination, workpoint,  InvName,  sfqcode);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data,
            };

            return Content(jsonData.ToJson());
        }
        /// <summary>
        /// 供应商询价单个人分配
        /// </summary>
        public ActionResult VendorPersAddItem()
        {
            return View();
        }
        /// <summary>
        /// These three technical-requirements actions only return their views and take no
        /// parameters.
        /// </summary>
        public ActionResult TechnicalRequirementsForm()
        {
            return View();
        }
        public ActionResult TechnicalRequirementsFormAdd()
        {
            return View();
        }
        public ActionResult TechnicalRequirementsFormLook()
        {
            return View();
        }
    }
}
