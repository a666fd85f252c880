using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace AlviZo.Tests
{
    /// <summary>PO-15 internal messages.</summary>
    public class MessageTests
    {
        private static JArray Find(Site site, string title)
        {
            var grid = site.Get("/SRM/ICSSrmMessage/GetGridJson", new Dictionary<string, string>
            {
                { "queryJson", new JObject { { "MESSAGETITLE", title } }.ToString() }, { "rows", "20" }, { "page", "1" }
            });
            return (JArray)grid["rows"];
        }

        [Fact]
        public void MessageIsAddedListedEditedLoadedAndDeleted()
        {
            var site = Site.LogIn();
            site.Page("/SRM/ICSSrmMessage/MessageManagementAdd");
            string title = Site.Unique("通知");
            var saved = site.Post("/SRM/ICSSrmMessage/SubmitICSSrmMessage", new Dictionary<string, string>
            {
                { "keyValue", new JObject { { "MESSAGEID", "" }, { "MESSAGETITLE", title }, { "MESSAGECONTENT", "明天盘点" } }.ToString() }
            });
            Assert.Equal("保存成功！", (string)saved["message"]);
            JArray rows = Find(site, title);
            Assert.Single(rows);
            string id = (string)rows[0]["MESSAGEID"];
            Assert.Equal("管理员", (string)rows[0]["MUSER"]);

            site.Post("/SRM/ICSSrmMessage/SubmitICSSrmMessage", new Dictionary<string, string>
            {
                { "keyValue", new JObject { { "MESSAGEID", id }, { "MESSAGETITLE", title }, { "MESSAGECONTENT", "改为后天" } }.ToString() }
            });
            var loaded = site.Get("/SRM/ICSSrmMessage/ICSICSSrmMessageByCreate", new Dictionary<string, string> { { "MESSAGEID", id } });
            Assert.Equal("改为后天", (string)loaded["rows"][0]["MESSAGECONTENT"]);

            var deleted = site.Post("/SRM/ICSSrmMessage/DeleteICSSrmMessage", new Dictionary<string, string> { { "keyValue", new JArray(id).ToString() } });
            Assert.Equal("删除成功！", (string)deleted["message"]);
            Assert.Empty(Find(site, title));
        }

        [Fact]
        public void MessageWithoutTitleIsRefused()
        {
            var site = Site.LogIn();
            site.Page("/SRM/ICSSrmMessage/MessageManagementAdd");
            var result = site.Post("/SRM/ICSSrmMessage/SubmitICSSrmMessage", new Dictionary<string, string>
            {
                { "keyValue", new JObject { { "MESSAGEID", "" }, { "MESSAGETITLE", " " } }.ToString() }
            });
            Assert.Equal("error", (string)result["state"]);
            Assert.Equal("消息标题不能为空！", (string)result["message"]);
        }

        [Fact]
        public void GridPagesAndCountsRecords()
        {
            var site = Site.LogIn();
            site.Page("/SRM/ICSSrmMessage/MessageManagementAdd");
            string prefix = Site.Unique("分页");
            foreach (var n in Enumerable.Range(1, 3))
                site.Post("/SRM/ICSSrmMessage/SubmitICSSrmMessage", new Dictionary<string, string>
                {
                    { "keyValue", new JObject { { "MESSAGEID", "" }, { "MESSAGETITLE", prefix + n } }.ToString() }
                });
            var grid = site.Get("/SRM/ICSSrmMessage/GetGridJson", new Dictionary<string, string>
            {
                { "queryJson", new JObject { { "MESSAGETITLE", prefix } }.ToString() }, { "rows", "2" }, { "page", "2" }, { "sidx", "MESSAGETITLE" }, { "sord", "asc" }
            });
            Assert.Equal(3, (int)grid["records"]);
            Assert.Equal(2, (int)grid["total"]);
            Assert.Equal(prefix + 3, (string)grid["rows"].Single()["MESSAGETITLE"]);
        }
    }
}
