/*
 * Serves the pages of a vendor registration and review workflow. Page actions return views. The
 * rest pass request values straight to one ICSVenDorRegisterApp and wrap its result as JSON
 * through ToJson, Success or Error. Grid endpoints hand App a Pagination by ref and echo its
 * total, page and records beside the rows. Temporary saves treat a blank message from App as
 * success. Submits report success whenever App does not throw. The two upload actions write posted
 * files into a folder named after the current operator's UserCode and then record them through
 * App.
 */
using System;
using System.Web;
using System.Web.Mvc;
using AlviZo.Code;
using AlviZo.Application.SRM;
using System.Data;
using System.IO;

namespace AlviZo.Web.Areas.SRM.Controllers
{
    /// <summary>
    /// Controller for vendor registration. Apart from the upload actions, which also write files
    /// themselves, each data action forwards its arguments to App and only reshapes App's return
    /// value for the response.
    /// </summary>
    public class ICSVenDorRegisterController: ControllerBase
    {
        /// <summary>
        /// One App per controller instance. ASP.NET MVC's default factory builds a controller per
        /// request, so this instance is not shared between requests.
        /// </summary>
        private ICSVenDorRegisterApp App = new ICSVenDorRegisterApp();
        #region 界面跳转
        //待初审供应商视图
        public ActionResult ICSPreVendor()
        {
            // Like the other page actions in this region, renders the view matching the action
            // name and passes no model.
            return View();
        }
        //供应商公司名称录入
        public ActionResult ICSSupplyCompany()
        {
            return View();
        }
        //供应商信息完善
        public ActionResult PerfectInfo()
        {
            return View();
        }

        /// <summary>
        /// 签订供应商协议
        /// </summary>
        public ActionResult ICSVenAgreement()
        {
            return View();
        }

        /// <summary>
        /// 完善信息(新供应商)
        /// </summary>
        public ActionResult ICSVendorImproveData()
        {
            return View();
        }

        /// <summary>
        /// 待签订的供应商协议
        /// </summary>
        public ActionResult ICSVendorNotice()
        {
            return View();
        }

        /// <summary>
        /// 完善信息(老供应商变更)
        /// </summary>
        public ActionResult ICSOldVendorImproveData()
        {
            return View();
        }

        public ActionResult ICSVendorRedio()
        {
            return View();
        }

        public ActionResult ICSOldVendorNotice()
        {
            return View();
        }

        public ActionResult ICSVendorImproveDataByYL()
        {
            return View();
        }

        public ActionResult PerfectInfoByPN()
        {
            return View();
        }
        #endregion

        #region 公共下拉框
        /// <summary>
        /// 查询国家
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetU8Country()
        {
            // Dropdown data is serialized exactly as App returns it, with no wrapper object,
            // unlike the grid actions below that wrap it under rows.
            var data = App.GetU8Country();
            return Content(data.ToJson());
        }
        /// <summary>
        /// 供应商国家下拉框
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetU8CountryByPN()
        {
            // The action is named GetU8CountryByPN but calls App.GetU9CountryByPN, so a search by
            // the action name will not find the App method.
            var data = App.GetU9CountryByPN();
            return Content(data.ToJson());
        }
        /// <summary>
        /// 查询币种
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetU8cVenExch()
        {
            // Same bare serialization as the other dropdown actions, here for the currency list
            // from App.GetU8cVenExch.
            var data = App.GetU8cVenExch();
            return Content(data.ToJson());
        }

        /// <summary>
        /// 供应商币种下拉框
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetU9cVenExchByPN()
        {
            var data = App.GetU9cVenExchByPN();
            return Content(data.ToJson());
        }

        #endregion

        /// <summary>
        /// 查询供应商人员资格
        /// </summary>
        public ActionResult GetPreVendorPersonnelStatus(string TEMPVENDORCODE)
        {
            // Reports only whether App found any rows, not their content. One or more rows gives
            // success true, none gives false. An exception from App becomes Error with its
            // message.
            try
            {
                bool exists;
                DataTable dt = App.GetPreVendorPersonnelStatus(TEMPVENDORCODE);
                if (dt.Rows.Count > 0)
                {
                    exists = true;
                }
                else
                {
                    exists = false;
                }
                var jsondata = new
                {
                    success = exists
                };
                return Content(jsondata.ToJson());
            }
            catch (Exception e)
            {
                return Error(e.Message);
            }
        }
        /// <summary>
        /// 查询供应商人员資格列表
        /// </summary>
        public ActionResult GetPreVendorPersonnelStatusGrid(string TEMPVENDORCODE, Pagination pagination)
        {
            // App receives pagination by ref and the response reads it only after App returns, so
            // total, page and records carry whatever App left in that object. The same shape
            // recurs in every paged grid action here.
            var data = App.GetPreVendorPersonnelStatusGrid(TEMPVENDORCODE, ref pagination);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(jsonData.ToJson());
        }
        /// <summary>
        /// 获取 查询试用人员列表
        /// </summary>
        [HttpGet]
        public ActionResult GetItemDetailsByPerson()
        {
            // Takes no parameters. Rows come entirely from App.GetSApplyTestSubGridJson and are
            // wrapped under rows with no paging fields.
            var data = App.GetSApplyTestSubGridJson();
            var jsonData = new
            {
                rows = data,
            };
            return Content(jsonData.ToJson());
        }
        /// <summary>
        /// 查询供应商意向供应信息
        /// </summary>
        public ActionResult GetIntendedSupply(string TEMPVENDORCODE, Pagination pagination)
        {
            // Paged like GetPreVendorPersonnelStatusGrid; only the App query differs.
            var data = App.GetIntendedSupply(TEMPVENDORCODE, ref pagination);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(jsonData.ToJson());
        }
        /// <summary>
        /// 暂存供应商信息录入
        /// </summary>
        /// <param name="TsType">区分哪个Tab暂存</param>
        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult TemporaryCreate(string TsType, string keyValue)
        {
            // TsType picks the tab: "0" basic, "1" bank, "2" related persons, "3" business users,
            // "4" personnel status, "5" contacts, "6" sales, "7" intended supply. The ifs are
            // independent, but each compares against a different value, so at most one runs. Any
            // other value, or null, runs none and leaves returnMsg empty, which the check below
            // reports as a success.
            string returnMsg = "";
            //基本信息
            if (TsType == "0")
            {
                returnMsg = App.BasicInfoCreate(keyValue);
            }
            //银行信息
            if (TsType == "1")
            {
                returnMsg = App.BankInfoCreate(keyValue);
            }
            //关联人
            if (TsType == "2")
            {
                returnMsg = App.GridPanelCreate(keyValue);
            }
            //业务和往来用户
            if (TsType == "3")
            {
                returnMsg = App.BusinessUserInfoCreate(keyValue);
            }
            //供应商人员资格
            if (TsType == "4")
            {
                returnMsg = App.VENDORPersonnelStatusCreate(keyValue);
            }
            //供应商联系人
            if (TsType == "5")
            {
                returnMsg = App.CheckoutInfoCreate(keyValue);
            }
            //销售情况
            if (TsType == "6")
            {
                returnMsg = App.SalesVolumeCreate(keyValue);
            }
            //意向供应
            if (TsType == "7")
            {
                returnMsg = App.IntendedSupplyCreate(keyValue);
            }
            // App signals failure by returning a message. An empty or whitespace-only string
            // counts as success.
            if (string.IsNullOrWhiteSpace(returnMsg))
            {
                return Success("信息暂存成功！");
            }
            else
            {
                return Error(returnMsg);
            }
        }
        /// <summary>
        /// 暂存供应商信息录入
        /// </summary>
        /// <param name="TsType">区分哪个Tab暂存</param>
        [HttpPost]
        [HandlerAjaxOnly]
        public ActionResult TemporaryCreateByPN(string TsType, string keyValue)
        {
            // Uses the same tab codes as TemporaryCreate. Only tabs "1", "2" and "5" call ByPN
            // variants; the other tabs share the App methods used there.
            string returnMsg = "";
            //基本信息
            if (TsType == "0")
            {
                returnMsg = App.BasicInfoCreate(keyValue);
            }
            //银行信息
            if (TsType == "1")
            {
                returnMsg = App.BankInfoCreateByPN(keyValue);
            }
            //关联人
            if (TsType == "2")
            {
                returnMsg = App.GridPanelCreateByPN(keyValue);
            }
            //业务和往来用户
            if (TsType == "3")
            {
                returnMsg = App.BusinessUserInfoCreate(keyValue);
            }
            //供应商人员资格
            if (TsType == "4")
            {
                returnMsg = App.VENDORPersonnelStatusCreate(keyValue);
            }
            //供应商联系人
            if (TsType == "5")
            {
                returnMsg = App.CheckoutInfoCreateByPN(keyValue);
            }
            //销售情况
            if (TsType == "6")
            {
                returnMsg = App.SalesVolumeCreate(keyValue);
            }
            //意向供应
            if (TsType == "7")
            {
                returnMsg = App.IntendedSupplyCreate(keyValue);
            }
            // Same rule as TemporaryCreate: a blank message from App means the tab was stored.
            if (string.IsNullOrWhiteSpace(returnMsg))
            {
                return Success("信息暂存成功！");
            }
            else
            {
                return Error(returnMsg);
            }
        }

        /// <summary>
        /// 判断是否正式供应商
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult ISRegistr(string VENDORCODE)
        {
            // App's string goes out unchanged under returnMsg. This action does not interpret it,
            // so the caller must read its meaning.
            string returnMsg = string.Empty;
            returnMsg = App.ISRegistr(VENDORCODE);
            var jsonData = new
            {
                returnMsg = returnMsg
            };
            return Content(jsonData.ToJson());
        }

        /// <summary>
        /// 暂存供应商信息录入
        /// </summary>
        public ActionResult TemporarySave(string keyValueVENDORBasic, string keyValueVENDORBank, string keyValueVENDORRelatedPerson, string keyValueVENDORContact, string keyValueVENDORPersonnelStatus, string keyValueVENDORProductionInspection, string keyValueobjVENDORSales, string keyValueobjVENDORIntendedSupply, string keyValueVENDORCERTIFICATE, string keyValueobj)
        {
            string returnMsg = "";
            // All ten JSON strings go to App in one call, in this fixed parameter order. Swapping
            // two arguments would pass one tab's data as another's.
            returnMsg = App.TemporarySave(keyValueVENDORBasic, keyValueVENDORBank, keyValueVENDORRelatedPerson, keyValueVENDORContact, keyValueVENDORPersonnelStatus, keyValueVENDORProductionInspection, keyValueobjVENDORSales, keyValueobjVENDORIntendedSupply, keyValueVENDORCERTIFICATE, keyValueobj);
            // Blank means saved, as in TemporaryCreate. Any other text from App becomes the Error
            // message.
            if (string.IsNullOrWhiteSpace(returnMsg))
            {
                return Success("信息保存成功！");
            }
            else
            {
                return Error(returnMsg);
            }
        }

        /// <summary>
        /// 暂存供应商信息录入
        /// </summary>
        public ActionResult TemporarySaveByPN(string keyValueVENDORBasic, string keyValueVENDORBank, string keyValueVENDORRelatedPerson, string keyValueVENDORContact, string keyValueVENDORPersonnelStatus, string keyValueVENDORProductionInspection, string keyValueobjVENDORSales, string keyValueobjVENDORIntendedSupply, string keyValueVENDORCERTIFICATE, string keyValueobj)
        {
            string returnMsg = "";
            // Same as TemporarySave except for the App method called.
            returnMsg = App.TemporarySaveByPN(keyValueVENDORBasic, keyValueVENDORBank, keyValueVENDORRelatedPerson, keyValueVENDORContact, keyValueVENDORPersonnelStatus, keyValueVENDORProductionInspection, keyValueobjVENDORSales, keyValueobjVENDORIntendedSupply, keyValueVENDORCERTIFICATE, keyValueobj);
            if (string.IsNullOrWhiteSpace(returnMsg))
            {
                return Success("信息保存成功！");
            }
            else
            {
                return Error(returnMsg);
            }
        }
        /// <summary>
        /// 查询
        /// </summary>
        [HttpGet]
        public ActionResult GetItemDetailsByPosition()
        {
            // Takes no parameters and serializes App's result bare, with no rows wrapper.
            return Content(App.GetItemDetailsByPosition().ToJson());
        }
        /// <summary>
        /// 返回CERTIFICATE
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetVENDORCERTIFICATE(Pagination pagination, string TEMPVENDORCODE)
        {
            // Paged certificate list; pagination is updated by App before the response reads it.
            var data = App.GetVENDORCERTIFICATE(TEMPVENDORCODE, ref pagination);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(jsonData.ToJson());
        }
        /// <summary>
        /// 返回送货企业端CERTIFICATE
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetVENDORCERTIFICATEbySH(Pagination pagination, string TEMPVENDORCODE, string VenCode)
        {
            // VenCode goes to App after pagination, matching App's parameter order. Both codes
            // reach App unchanged.
            var data = App.GetVENDORCERTIFICATEbySH(TEMPVENDORCODE, ref pagination, VenCode);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(jsonData.ToJson());
        }
        #region 删除方法
        /// <summary>
        /// 删除文件根据ID
        /// </summary>
        [HttpGet]
        public ActionResult DeleteFileInfo(string ID)
        {
            try
            {
                // No result from App.DeleteFileInfo is read, so success is reported whenever the
                // call returns without throwing.
                App.DeleteFileInfo(ID);
                return Success("删除成功！");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }

        /// <summary>
        /// 删除ICSPREVENDORRelatedPerson
        /// </summary>
        [HttpGet]
        public ActionResult DeleteICSPREVENDORRelatedPerson(string ID)
        {
            try
            {
                // Same pattern as DeleteFileInfo: only an exception from App turns into Error.
                App.DeleteICSPREVENDORRelatedPerson(ID);
                return Success("删除成功！");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
        /// <summary>
        /// 删除ICSPREVENDORIntendedSupply
        /// </summary>
        [HttpGet]
        public ActionResult DeleteICSPREVENDORIntendedSupply(string ID)
        {
            try
            {
                // Same pattern: deletion counts as done unless App throws.
                App.DeleteICSPREVENDORIntendedSupply(ID);
                return Success("删除成功！");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
        #endregion
        #region 信息录入的审核

        /// <summary>
        /// 审核通过
        /// </summary>
        public ActionResult TemporaryAuditing(string TEMPVENDORCODE, string VenCode)
        {
            try
            {
                // Approval counts as done unless App throws. The exception text becomes the Error
                // message shown to the user.
                App.TemporaryAuditing(TEMPVENDORCODE, VenCode);
                return Success("审核通过");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
        /// <summary>
        /// 审核通过
        /// </summary>
        public ActionResult CGTemporaryAuditingByPN(string TEMPVENDORCODE, string VenCode)
        {
            try
            {
                // Same approval pattern, forwarding both codes to App.CGTemporaryAuditingByPN.
                App.CGTemporaryAuditingByPN(TEMPVENDORCODE, VenCode);
                return Success("审核通过");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }


        /// <summary>
        /// Same as CGTemporaryAuditingByPN but calls App.JLTemporaryAuditingByPN.
        /// </summary>
        public ActionResult JLTemporaryAuditingByPN(string TEMPVENDORCODE, string VenCode)
        {
            try
            {
                App.JLTemporaryAuditingByPN(TEMPVENDORCODE, VenCode);
                return Success("审核通过");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
        /// <summary>
        /// 审核拒绝
        /// </summary>
        public ActionResult TemporaryAuditingRefuse(string TEMPVENDORCODE, string BUSINESSSCOPE)
        {
            try
            {
                // BUSINESSSCOPE is forwarded with the code. This action adds no checks of its own,
                // and success means only that App did not throw.
                App.TemporaryAuditingRefuse(TEMPVENDORCODE,BUSINESSSCOPE);
                return Success("操作成功");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
        #endregion
        #region 通过公司名称获取法人企查查信息
        /// <summary>
        /// 通过公司名称获取法人企查查信息
        /// </summary>
        [HttpPost]
        public ActionResult GetQCC(string TEMPVENDORNAME)
        {
            try
            {
                // Looks up company details by TEMPVENDORNAME through App. This is POST only, and
                // any exception, including one from the lookup, becomes Error.
                var data = App.GetQCC(TEMPVENDORNAME);
                var jsonData = new
                {
                    rows = data
                };
                return Content(jsonData.ToJson());
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
        /// <summary>
        /// 根据供应商名称查询营业执照号（相关第二方协议）
        /// </summary>
        [HttpPost]
        public ActionResult GetCreditCode(string TEMPVENDORNAME)
        {
            try
            {
                // Same shape as GetQCC, wrapping App.GetCreditCode's result under rows.
                var data = App.GetCreditCode(TEMPVENDORNAME);
                var jsonData = new
                {
                    rows = data
                };
                return Content(jsonData.ToJson());
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
        #endregion

        #region 供应商招商系统页面方法
        /// <summary>
        /// 查询供应商是否在系统中存在
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult SeachVendorName(string TEMPVENDORNAME, string WorkPoint)
        {
            // App's bool is sent as success, so success here means the name was found, not that
            // the request worked.
            bool exists = App.SeachVendorName(TEMPVENDORNAME, WorkPoint);
            var jsondata = new
            {
                success = exists
            };
            return Content(jsondata.ToJson());
        }
        /// <summary>
        /// 查询供应商是否在系统中存在老供应商
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult SeachVendorNameByOld(string TEMPVENDORNAME, string WorkPoint)
        { 
            // Same meaning as SeachVendorName: success true means App found the name among old
            // vendors.
            bool exists = App.SeachVendorNameByOld(TEMPVENDORNAME, WorkPoint);
            var jsondata = new
            {
                success = exists
            };
            return Content(jsondata.ToJson());
        }
        /// <summary>
        /// 查询供应商邮箱是否存在
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetCountC(string CONTACTEMAIL, string WorkPoint)
        {
            // success is true when App finds the e-mail for the given WorkPoint, false otherwise.
            bool exists = App.GetCountC(CONTACTEMAIL, WorkPoint);
            var jsondata = new
            {
                success = exists
            };
            return Content(jsondata.ToJson());
        }

        /// <summary>
        /// 查询相关资料名称
        /// </summary>
        [HttpGet]
        public ActionResult GetCertiFicateTypeName(string WorkPoint)
        {
            // The list is filtered by WorkPoint inside App and serialized bare.
            var data = App.GetCertiFicateTypeName(WorkPoint);
            return Content(data.ToJson());
        }

        /// <summary>
        /// 查询预备供应商信息（查询工作中心）
        /// </summary>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult SeachVendorWorkprint(string TEMPVENDORCODE, string TEMPVENDORNAME)
        {
            // Reads WorkPoint from the first row, so the query must return at least one row. With
            // none, Rows[0] throws, and this action has no catch.
            DataTable dt = App.SeachVendorWorkprint(TEMPVENDORCODE, TEMPVENDORNAME);
            var jsondata = new
            {
                WorkPoint = dt.Rows[0]["WorkPoint"].ToString()
            };
            return Content(jsondata.ToJson());
        }

        /// <summary>
        /// 查询供应商关联人
        /// </summary>
        public ActionResult GetPREVENDORRelatedPersonStatus(string TEMPVENDORCODE)
        {
            try
            {
                bool exists;
                // Same existence check as GetPreVendorPersonnelStatus, applied to related persons.
                DataTable dt = App.GetPREVENDORRelatedPersonStatus(TEMPVENDORCODE);
                if (dt.Rows.Count > 0)
                {
                    exists = true;
                }
                else
                {
                    exists = false;
                }
                var jsondata = new
                {
                    success = exists
                };
                return Content(jsondata.ToJson());
            }
            catch (Exception e)
            {
                return Error(e.Message);
            }
        }

        /// <summary>
        /// 查询供应商注册申请状态
        /// </summary>
        public ActionResult GetICSPREVENDORStatus(string TEMPVENDORCODE)
        {
            try
            {
                bool pending;
                DataTable dt = App.GetICSPREVENDORStatus(TEMPVENDORCODE);
                // Count > 0 must be tested first because it guards the Rows[0] access. An empty
                // result gives false instead of throwing, and only an exact "待初审" status gives
                // true.
                if (dt.Rows.Count > 0 && dt.Rows[0]["RegistrationStatus"].ToString() == "待初审")
                {
                    pending = true;
                }
                else
                {
                    pending = false;
                }
                var jsondata = new
                {
                    success = pending
                };
                return Content(jsondata.ToJson());
            }
            catch (Exception e)
            {
                return Error(e.Message);
            }
        }
        /// <summary>
        /// 查询意向供应加入的送货商，性质为送货商
        /// </summary>
        [HttpGet]
        public ActionResult GetEnterpriseByPerson()
        {
            // Takes no parameters and wraps App's result under rows without paging.
            var data = App.GetEnterpriseByPerson();
            var jsonData = new
            {
                rows = data,
            };
            return Content(jsonData.ToJson());

        }
        /// <summary>
        /// 往共享目录存入附件
        /// </summary>
        [HttpPost]
        public ActionResult UpLoadFileImport(string ENDDATE, string ID, string GGUID, string ADDITION1, string CERTIFICATEITEMCODE)
        {
            // Files go under a folder named by the current operator's UserCode, so each user's
            // uploads share one directory.
            string VenCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string FILENAME = "";
            string LOCCLIENT = "";
            try
            {

                System.Web.HttpFileCollection hfc = System.Web.HttpContext.Current.Request.Files;
                for (int i = 0; i < hfc.Count; i++)
                {
                    // CERTIFICATEITEMCODE is inserted before the extension. For example,
                    // "license.pdf" with code "C01" is stored as "licenseC01.pdf".
                    string fname = Path.GetFileNameWithoutExtension(hfc[i].FileName) + CERTIFICATEITEMCODE + Path.GetExtension(hfc[i].FileName);
                    // Checked on the combined name, whose extension is the uploaded file's own.
                    // One rejected file ends the whole request.
                    if (IsScriptFile(fname))
                    {
                        return Error("不允许上传该类型的文件！");
                    }
                    // MapPath turns the virtual path into a physical one. The folder is created on
                    // first upload.
                    string path = System.Web.HttpContext.Current.Server.MapPath(@"~/File/VendorFile/" + VenCode + @"/");//存储地址，可自定义
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    string localPath = System.Web.HttpContext.Current.Server.MapPath(@"~/File/VendorFile/" + VenCode + @"/" + fname);
                    // Rejects a combined name that resolves outside the user's folder; see
                    // IsInFolder.
                    if (!IsInFolder(path, localPath))
                    {
                        return Error("文件名无效！");
                    }
                    //将文件转为Byte[]存储
                    int iLen = hfc[i].ContentLength;
                    // The whole file is buffered in memory at its ContentLength before it is
                    // written.
                    Byte[] fileb = new Byte[iLen];
                    hfc[i].InputStream.Read(fileb, 0, iLen);
                    // FileMode.Create replaces an existing file of the same name, so re-uploading
                    // the same name and code overwrites the earlier copy.
                    FileStream fs = new FileStream(localPath, System.IO.FileMode.Create);
                    fs.Write(fileb, 0, fileb.Length);
                    fs.Flush();
                    fs.Close();
                    fs.Dispose();
                    // Names and physical paths build up as semicolon-terminated lists. For
                    // example, two files give "aC01.pdf;bC01.pdf;".
                    FILENAME += (fname + ";");
                    LOCCLIENT += (localPath + ";");
                }
                // App is called once, after the loop, with the joined lists. An early return
                // inside the loop skips this call and leaves files already written on disk. With
                // no files posted, App is still called, with empty strings.
                App.UpLoadFileBYVendor(ID, ENDDATE, FILENAME, LOCCLIENT, GGUID, ADDITION1);
                return Success("上传成功！");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }
        #endregion

        #region 设备流程相关
        /// <summary>
        /// 查询出货管制
        /// </summary>
        public ActionResult GetGridJsonByShipmentControl(string TEMPVENDORCODE, Pagination pagination)
        {
            // Paged grid for shipment control rows, using the same pagination handling as the
            // other grids.
            var data = App.GetGridJsonByShipmentControl(TEMPVENDORCODE, ref pagination);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(jsonData.ToJson());
        }

        /// <summary>
        /// 查询制程设备台账
        /// </summary>
        public ActionResult GetGridJsonByEquipment(string TEMPVENDORCODE, Pagination pagination)
        {
            // Paged grid of equipment rows for TEMPVENDORCODE.
            var data = App.GetGridJsonByEquipment(TEMPVENDORCODE, ref pagination);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(jsonData.ToJson());
        }

        /// <summary>
        /// 查询制程设备台账
        /// </summary>
        public ActionResult GetGridJsonByEquipmentByPN(string TEMPVENDORCODE, Pagination pagination)
        {
            // Same as GetGridJsonByEquipment but queried through App.GetGridJsonByEquipmentByPN.
            var data = App.GetGridJsonByEquipmentByPN(TEMPVENDORCODE, ref pagination);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(jsonData.ToJson());
        }
        /// <summary>
        /// 查询制程化学物质
        /// </summary>
        public ActionResult GetGridJsonByChemicalSubstances(string TEMPVENDORCODE, Pagination pagination)
        {
            // Paged grid of chemical substance rows.
            var data = App.GetGridJsonByChemicalSubstances(TEMPVENDORCODE, ref pagination);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(jsonData.ToJson());
        }
        /// <summary>
        /// 查询型号
        /// </summary>
        public ActionResult GetGridJsonByProduct(string TEMPVENDORCODE, Pagination pagination)
        {
            // Paged grid of model rows.
            var data = App.GetGridJsonByProduct(TEMPVENDORCODE, ref pagination);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(jsonData.ToJson());
        }
        /// <summary>
        /// 查询分析设备
        /// </summary>
        public ActionResult GetGridJsonByCheckEquipment(string TEMPVENDORCODE, Pagination pagination)
        {
            // Paged grid of check-equipment rows.
            var data = App.GetGridJsonByCheckEquipment(TEMPVENDORCODE, ref pagination);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(jsonData.ToJson());
        }
        /// <summary>
        /// 查询分析设备
        /// </summary>
        public ActionResult GetGridJsonByCheckEquipmentByPN(string TEMPVENDORCODE, Pagination pagination)
        {
            // ByPN counterpart of GetGridJsonByCheckEquipment; only the App method differs.
            var data = App.GetGridJsonByCheckEquipmentByPN(TEMPVENDORCODE, ref pagination);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(jsonData.ToJson());
        }
        /// <summary>
        /// 查询主要制程
        /// </summary>
        public ActionResult GetGridJsonByMainProcess(string TEMPVENDORCODE, Pagination pagination)
        {
            // Paged grid of main-process rows.
            var data = App.GetGridJsonByMainProcess(TEMPVENDORCODE, ref pagination);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(jsonData.ToJson());
        }
        #region 删除方法
        //设备台账
        [HttpGet]
        public ActionResult EquipmentDel(string ID)
        {
            try
            {
                // Like the other deletes in this region, success means only that App did not
                // throw.
                App.EquipmentDel(ID);
                return Success("删除成功！");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }

        }
        //出货管制
        [HttpGet]
        public ActionResult ShipmentControlDel(string ID)
        {
            try
            {
                // Same delete pattern, for shipment control rows.
                App.ShipmentControlDel(ID);
                return Success("删除成功！");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }

        }
        //化学物质
        [HttpGet]
        public ActionResult ChemicalSubstancesDel(string ID)
        {
            try
            {
                // Same delete pattern, for chemical substance rows.
                App.ChemicalSubstancesDel(ID);
                return Success("删除成功！");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }

        }
        //分析设备台账
        [HttpGet]
        public ActionResult CheckEquipmentDel(string ID)
        {
            try
            {
                // Same delete pattern, for check-equipment rows.
                App.CheckEquipmentDel(ID);
                return Success("删除成功！");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }

        }
        //型号
        [HttpGet]
        public ActionResult ProductDel(string ID)
        {
            try
            {
                // Same delete pattern, for model rows.
                App.ProductDel(ID);
                return Success("删除成功！");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }

        }
        //主要制程
        [HttpGet]
        public ActionResult MainProcessDel(string ID)
        {
            try
            {
                // Same delete pattern, for main-process rows.
                App.MainProcessDel(ID);
                return Success("删除成功！");
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }

        }
        #endregion
        /// <summary>
        /// 往共享目录存入附件
        /// </summary>
        [HttpPost]
        public ActionResult UpLoadFile(string Type)
        {
            try
            {
                string returnMsg = "";
                string VenCode = OperatorProvider.Provider.GetCurrent().UserCode;
                string VenWorkCenter = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
                // Only the first posted file, hfc[0], is handled. With no files, that index throws
                // and the catch returns Error.
                System.Web.HttpFileCollection hfc = System.Web.HttpContext.Current.Request.Files;
                // Unlike UpLoadFileImport, no code is added to the name, so two uploads with the
                // same name from one user write to the same file.
                string fname = Path.GetFileNameWithoutExtension(hfc[0].FileName) + Path.GetExtension(hfc[0].FileName);
                if (IsScriptFile(fname))
                {
                    return Error("不允许上传该类型的文件！");
                }
                string path = System.Web.HttpContext.Current.Server.MapPath(@"~/File/VendorFile/" + VenCode + @"/");//存储地址，可自定义
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                string localPath = System.Web.HttpContext.Current.Server.MapPath(@"~/File/VendorFile/" + VenCode + @"/" + fname);
                //将文件转为Byte[]存储
                int iLen = hfc[0].ContentLength;
                Byte[] fileb = new Byte[iLen];
                hfc[0].InputStream.Read(fileb, 0, iLen);
                FileStream fs = new FileStream(localPath, System.IO.FileMode.Create);
                fs.Write(fileb, 0, fileb.Length);
                fs.Flush();
                fs.Close();
                fs.Dispose();

                // App's int decides the reply: above zero counts as success, zero or below as
                // failure. The file is already on disk in both cases.
                int ret = App.UpLoadFile(fname, Type);

                if (ret > 0)
                {
                    returnMsg = "上传成功!";
                    // The key is spelled sucess in both branches. The page receives it under that
                    // exact name, along with the physical path in loadlocation.
                    var jsonData = new
                    {
                        sucess = true,
                        returnMsg = returnMsg,
                        filename = fname,
                        loadlocation = localPath,
                        type = Type
                    };

                    return Content(jsonData.ToJson());
                }
                else
                {
                    returnMsg = "上传失败!";
                    var jsonData = new
                    {
                        sucess = false,
                        returnMsg = returnMsg,
                        filename = fname,
                        loadlocation = localPath,
                        type = Type
                    };

                    return Content(jsonData.ToJson());
                }
            }
            catch (Exception ex)
            {
                
                return Error(ex.Message);
            }
        }
        #endregion

        #region 老供应商方法

        /// <summary>
        /// 根据供应商编码查询基本信息
        /// </summary>
        /// <param name="Account">供应商代码</param>
        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetOldVenDor(string Account)
        {           
            // Account is passed through as the vendor code, and the result is wrapped under rows
            // without paging.
            var data = App.GetOldVenDor(Account);
            var jsonData = new
            {
                rows = data,
            };
            return Content(jsonData.ToJson());
        }
        #endregion
        //老供应商变更提交
        public ActionResult SubmitOldVendorRegister(string keyValue)
        {
            try
            {
                // success is true whenever App returns, whatever returnMsg holds. Only an
                // exception sets it to false, and that result goes out as normal content rather
                // than through Error.
                string returnMsg = App.SubmitOldVendorRegister(keyValue);
                var jsonData = new
                {
                    returnMsg = returnMsg,
                    success = true,
                };
                return Content(jsonData.ToJson());

            }
            catch (Exception ex)
            {
                string returnMsg = ex.Message;
                var jsonData = new
                {
                    returnMsg = returnMsg,
                    success = false,
                };
                return Content(jsonData.ToJson());
            }
        }
        //非老供应商方法
        public ActionResult SubmitVendorRegister(string keyValue)
        {
            try
            {
                // Same reply rule as SubmitOldVendorRegister: success follows whether App threw,
                // not what it returned.
                string returnMsg = App.SubmitVendorRegister(keyValue);
                var jsonData = new
                {
                    returnMsg = returnMsg,
                    success = true,
                };
                return Content(jsonData.ToJson());

            }
            catch (Exception ex)
            {
                string returnMsg = ex.Message;
                var jsonData = new
                {
                    returnMsg = returnMsg,
                    success = false,
                };
                return Content(jsonData.ToJson());
            }
        }

        public ActionResult SubmitVendorRegisterByYL(string keyValue)
        {
            try
            {
                // Same reply rule as SubmitVendorRegister, using App.SubmitVendorRegisterByYL.
                string returnMsg = App.SubmitVendorRegisterByYL(keyValue);
                var jsonData = new
                {
                    returnMsg = returnMsg,
                    success = true,
                };
                return Content(jsonData.ToJson());

            }
            catch (Exception ex)
            {
                string returnMsg = ex.Message;
                var jsonData = new
                {
                    returnMsg = returnMsg,
                    success = false,
                };
                return Content(jsonData.ToJson());
            }
        }



        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult GetBuisece()
        {
            // Serialized bare, like the dropdown actions.
            var data = App.GetBuisece();
            return Content(data.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult ToLoadInfo(string RoleEnCode, string WorkPoint)
        {
            // The DataTable is serialized directly under rows, with no paging fields.
            DataTable dt = App.ToLoadInfo(RoleEnCode, WorkPoint);
            var jsonData = new
            {
                rows = dt,
            };
            return Content(jsonData.ToJson());
        }

        [HttpGet]
        [HandlerAjaxOnly]
        public ActionResult ToLoadInfoByPN(string RoleEnCode, string WorkPoint)
        {
            // ByPN counterpart of ToLoadInfo, with the same response shape.
            DataTable dt = App.ToLoadInfoByPN(RoleEnCode, WorkPoint);
            var jsonData = new
            {
                rows = dt,
            };
            return Content(jsonData.ToJson());
        }
        public ActionResult GetGridJson(string TEMPVENDORCODE, Pagination pagination)
        {
            // Paged grid; App updates the by-ref pagination before the response reads it.
            var data = App.GetGridJson(TEMPVENDORCODE, ref pagination);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(jsonData.ToJson());
        }
        
        public ActionResult GetGridJsonByPN(string TEMPVENDORCODE, Pagination pagination)
        {
            // ByPN counterpart of GetGridJson.
            var data = App.GetGridJsonByPN(TEMPVENDORCODE, ref pagination);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(jsonData.ToJson());
        }
        public ActionResult GetGridJsonOrderBy(string TEMPVENDORCODE, Pagination pagination)
        {
            // Same shape as GetGridJson; only the App query differs.
            var data = App.GetGridJsonOrderBy(TEMPVENDORCODE, ref pagination);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(jsonData.ToJson());
        }
        public ActionResult GetGridJsonOrderByPN(string TEMPVENDORCODE, Pagination pagination)
        {
            // ByPN counterpart of GetGridJsonOrderBy.
            var data = App.GetGridJsonOrderByPN(TEMPVENDORCODE, ref pagination);
            var jsonData = new
            {
                total = pagination.total,
                page = pagination.page,
                records = pagination.records,
                rows = data
            };
            return Content(jsonData.ToJson());
        }

        /// <summary>
        /// Returns true when filePath, once fully resolved, lies inside folder. Resolving removes
        /// ".." segments, so a name that climbs out of the folder fails the prefix test. For
        /// example, with folder ...\VendorFile\V001\, the name "..\x.pdf" resolves to
        /// ...\VendorFile\x.pdf and gives false.
        /// </summary>
        private static bool IsInFolder(string folder, string filePath)
        {
            string basePath = Path.GetFullPath(folder);
            // The trailing separator stops a sibling folder from matching. Without it,
            // ...\V0010\a.pdf would start with ...\V001 and pass.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            // The comparison ignores case, so paths that differ only in letter case count as the
            // same folder.
            return Path.GetFullPath(filePath).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        public ActionResult GetFileInfo(string TEMPVENDORCODE)
        {
            // Wraps App's file list under rows, with no paging.
            var data = App.GetFileInfo(TEMPVENDORCODE);
            var jsonData = new
            {
                rows = data,
            };
            return Content(jsonData.ToJson());
        }
    }
}
