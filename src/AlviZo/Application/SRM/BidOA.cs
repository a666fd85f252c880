using Newtonsoft.Json.Linq;

namespace AlviZo.Application.SRM
{
    /// <summary>
    /// 招标的 OA 推送与邮件: 与询报价共用 OA 调用(RfqDb.PushOA), 邮件走 AlviZo.Code.Mail.
    /// </summary>
    public static class BidOA
    {
        /// <summary>推送一张单据到 OA; 返回 "" 表示成功, 否则为错误信息</summary>
        public static string Push(string document, string code, string name, JObject data)
        {
            string requestId;
            return RfqDb.PushOA(document, code, name, data, out requestId);
        }

        public static void Mail(string to, string subject, string body)
        {
            if (!string.IsNullOrWhiteSpace(to))
                AlviZo.Code.Mail.Send(to, subject, body);
        }
    }
}
