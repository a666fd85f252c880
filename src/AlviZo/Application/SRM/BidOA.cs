using Newtonsoft.Json.Linq;
using System.Configuration;
using System.Net;
using System.Net.Configuration;
using System.Net.Mail;
using System.Text;

namespace AlviZo.Application.SRM
{
    /// <summary>
    /// 招标的 OA 推送(Web.config 的 OAUrl + "push")与邮件(System.Net.Mail, 投递到 Web.config smtp 的 pickup 目录).
    /// </summary>
    public static class BidOA
    {
        /// <summary>推送一张单据到 OA; 返回 "" 表示成功, 否则为错误信息</summary>
        public static string Push(string document, string code, string name, JObject data)
        {
            var body = new JObject { { "document", document }, { "code", code }, { "name", name }, { "data", data } };
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
                JObject r = JObject.Parse(client.UploadString(ConfigurationManager.AppSettings["OAUrl"] + "push", body.ToString()));
                return (bool?)r["success"] == true ? "" : (string)r["message"] ?? "OA 推送失败";
            }
        }

        public static void Mail(string to, string subject, string body)
        {
            if (string.IsNullOrWhiteSpace(to))
                return;
            // Mono 的 SmtpClient 不读 Web.config 的 pickup 目录, 这里照设置填上
            var smtp = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
            using (var client = new SmtpClient { DeliveryMethod = smtp.DeliveryMethod, PickupDirectoryLocation = smtp.SpecifiedPickupDirectory.PickupDirectoryLocation })
                client.Send(new MailMessage(smtp.From, to, subject, body) { BodyEncoding = Encoding.UTF8, SubjectEncoding = Encoding.UTF8 });
        }
    }
}
