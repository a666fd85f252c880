using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace AlviZo.Tests
{
    /// <summary>IV-01 to IV-05: invoices of vendor V001 from PO lines, confirm/return/delete, attachment, print.</summary>
    public class InvoiceTests
    {
        const string U = "/SRM/InvoiceManage/";

        internal static Dictionary<string, string> D(params string[] kv)
        {
            var d = new Dictionary<string, string>();
            for (int i = 0; i < kv.Length; i += 2) d[kv[i]] = kv[i + 1];
            return d;
        }

        /// <summary>A PO line 1 of 10 pieces at 2.5 of a new item for V001.</summary>
        static string NewPo()
        {
            string po = Site.Unique("PO"), inv = Site.Unique("INV");
            Site.Sql(@"INSERT INTO ICSInventory (ID, InvCode, InvName, WorkPoint) VALUES (@ID, @Inv, N'垫片', '1001');
                INSERT INTO ICSPurchaseOrder (ID, POCode, Sequence, VenCode, InvCode, Quantity, UnitPrice, WorkPoint) VALUES (@ID, @PO, '1', 'V001', @Inv, 10, 2.5, '1001')",
                new SqlParameter("@ID", Guid.NewGuid().ToString()), new SqlParameter("@PO", po), new SqlParameter("@Inv", inv));
            return po;
        }

        static Site Vendor()
        {
            var site = Site.LogIn("V001", "vendor123");
            site.Page(U + "Index");
            return site;
        }

        static JObject Add(Site site, string po, string docNo, int qty, string stno = "")
        {
            return site.Post(U + "SubmitForm", D("POCode", po, "PORow", "1", "keyValue", new JObject { { "DocNo", docNo }, { "STNO", stno }, { "Quantity", qty.ToString() }, { "UnitPrice", "" } }.ToString()));
        }

        /// <summary>A new invoice of two PO lines (4 + 10 pieces).</summary>
        static string NewInvoice(Site site, string stno = "")
        {
            string docNo = (string)site.Get(U + "GetVendorLotNo", D("VenCode", "V001", "WorkPoint", "1001"))["vendorLotNo"];
            Assert.Equal("发布成功！", (string)Add(site, NewPo(), docNo, 4, stno)["message"]);
            Assert.Equal("发布成功！", (string)Add(site, NewPo(), docNo, 10)["message"]);
            return docNo;
        }

        static JArray Grid(Site site, string action, params string[] kv)
        {
            return (JArray)site.Get(U + action, D(kv.Concat(new[] { "rows", "20", "page", "1" }).ToArray()))["rows"];
        }

        [Fact]
        public void Iv01_02_InvoiceIsMadeFromPoLinesAndListed()
        {
            var site = Vendor();
            string po = NewPo();
            var open = Grid(site, "GetSubGridJson_Add", "queryJson", new JObject { { "POCode", po } }.ToString()).Single();
            Assert.Equal(10m, (decimal)open["LeftQty"]);
            string docNo = (string)site.Get(U + "GetVendorLotNo", D("VenCode", "V001", "WorkPoint", "1001"))["vendorLotNo"];
            Assert.StartsWith("FPV001" + DateTime.Now.ToString("yyyyMMdd"), docNo);
            Assert.Equal("发布成功！", (string)Add(site, po, docNo, 4)["message"]);
            Assert.Equal("发布失败！", (string)Add(site, po, docNo, 7)["message"]);
            Assert.Equal("发布成功！", (string)Add(site, NewPo(), docNo, 10)["message"]);

            var head = Grid(site, "GetGridJson", "queryJson", new JObject { { "DocNo", docNo } }.ToString()).Single();
            Assert.Equal("0", (string)head["Status"]);
            Assert.Equal(14m, (decimal)head["Quantity"]);
            Assert.Equal(35m, (decimal)head["Amount"]);
            Assert.Equal(2, Grid(site, "GetSubGridJson", "ID", docNo, "WorkPoint", "1001").Count);
            Assert.Equal(6m, (decimal)Grid(site, "GetSubGridJson_Add", "queryJson", new JObject { { "POCode", po } }.ToString()).Single()["LeftQty"]);
            Assert.Equal(docNo, (string)site.Get(U + "GetSubGridJsonByCreate", D("POCode", po, "PORow", "1"))["rows"].Single()["DocNo"]);
        }

        [Fact]
        public void Iv03_InvoicesAreConfirmedReturnedAndDeleted()
        {
            var site = Vendor();
            string a = NewInvoice(site), b = NewInvoice(site);
            Assert.Equal("操作成功！", (string)site.Post(U + "UpDateByDocNo", D("keyValue", a, "Status", "1", "WorkPoint", "1001"))["message"]);
            Assert.Equal("单据" + a + "不是新建状态！", (string)site.Post(U + "UpDateByDocNo", D("keyValue", a + "," + b, "Status", "2", "WorkPoint", "1001"))["message"]);
            Assert.Equal("单据" + a + "已确认，不能删除！", (string)site.Post(U + "DeleteDocNo", D("keyValue", a, "WorkPoint", "1001"))["message"]);
            Assert.Equal("操作成功！", (string)site.Post(U + "UpDateByDocNo", D("keyValue", b, "Status", "2", "WorkPoint", "1001"))["message"]);
            Assert.Equal("删除成功！", (string)site.Post(U + "DeleteDocNo", D("keyValue", b, "WorkPoint", "1001"))["message"]);
            Assert.Empty(Grid(site, "GetGridJson", "queryJson", new JObject { { "DocNo", b } }.ToString()));
        }

        [Fact]
        public void Iv04_AttachmentIsStoredUnderTheInvoice()
        {
            var site = Vendor();
            string docNo = NewInvoice(site);
            Assert.Equal("上传成功！", (string)JObject.Parse(site.PostFile(U + "UpLoadFile", D("DocNo", docNo, "WorkPoint", "1001"), "scan.pdf", Encoding.ASCII.GetBytes("a long first scan")))["message"]);
            site.PostFile(U + "UpLoadFile", D("DocNo", docNo, "WorkPoint", "1001"), "scan.pdf", Encoding.ASCII.GetBytes("second"));
            string path = (string)Site.Sql("SELECT FilePath FROM ICSInvoice WHERE DocNo = @D", new SqlParameter("@D", docNo));
            Assert.EndsWith("/File/Invoice/" + docNo + "/" + docNo + ".pdf", path);
            site.PostContent(U + "UpLoadFile", new System.Net.Http.MultipartFormDataContent { { new System.Net.Http.StringContent(docNo), "DocNo" }, { new System.Net.Http.StringContent("1001"), "WorkPoint" },
                { new System.Net.Http.ByteArrayContent(Encoding.ASCII.GetBytes("third")), "file", "scan.pdf" } }); // without the page's token: not replaced
            Assert.Equal("second", File.ReadAllText(path));
            Assert.Equal("不允许上传该类型的文件！", (string)JObject.Parse(site.PostFile(U + "UpLoadFile", D("DocNo", docNo, "WorkPoint", "1001"), "scan.aspx", new byte[] { 1 }))["message"]);
            Assert.Equal("单号无效！", (string)JObject.Parse(site.PostFile(U + "UpLoadFile", D("DocNo", "..", "WorkPoint", "1001"), "x.pdf", new byte[] { 1 }))["message"]);
        }

        [Fact]
        public void Iv05_AsnIsMatchedPrintedAndItsPrintLogShown()
        {
            var site = Vendor();
            string stno = Site.Unique("ST");
            Site.Sql(@"INSERT INTO ICSASN (ID, STNO, VENDORCODE, Status, CREATEDATE, CREATETIME, WorkPoint) VALUES (@ID, @S, 'V001', '1', GETDATE(), GETDATE(), '1001');
                INSERT INTO ICSASNDETAIL (ID, STNO, ITEMCODE, LOTNO, PLANQTY, WorkPoint) VALUES (@ID, @S, 'X', @S, 14, '1001')",
                new SqlParameter("@ID", Guid.NewGuid().ToString()), new SqlParameter("@S", stno));
            Assert.Equal("0", (string)site.Get(U + "CheckIsAll", D("STNO", stno))["sat"]);
            NewInvoice(site, stno);
            Assert.Equal("1", (string)site.Get(U + "CheckIsAll", D("STNO", stno))["sat"]);
            Assert.Equal("未打印", (string)site.Post(U + "ChridenList", D("keyValue", stno, "WorkPoint", "1001"))["ChridenList"]);

            var printed = site.Post(U + "PrintItemLot", D("keyValue", "['" + stno + "']", "WorkPoint", "1001"));
            Assert.Matches("^http://127.0.0.1:8080/SRM/InvoiceManage/PrintTemp/PrintTemp[0-9]+\\.txt$", Encoding.UTF8.GetString(Convert.FromBase64String((string)printed["strPrintData"])));
            Assert.StartsWith("已打印1次，最后打印时间：", (string)site.Post(U + "ChridenList", D("keyValue", stno, "WorkPoint", "1001"))["ChridenList"]);
            string cookie = Guid.NewGuid().ToString();
            Assert.Equal("NOT", site.GetText(U + "IsCheckInstall", D("checkInstall", cookie)));
            site.GetText(U + "IsCheckInstall", D("cookie", cookie));
            Assert.Equal("PrintControlInstall", site.GetText(U + "IsCheckInstall", D("checkInstall", cookie)));
        }
    }
}
