using System.Configuration;
using System.Net.Configuration;
using System.Net.Mail;

namespace AlviZo.Code
{
    /// <summary>
    /// 按 Web.config 的 smtp 设置发邮件
    /// </summary>
    public static class Mail
    {
        public static void Send(string to, string subject, string body)
        {
            using (var mail = new MailMessage { Subject = subject, Body = body })
            using (var smtp = new SmtpClient())
            {
                // Mono's SmtpClient doesn't take the delivery method and pickup folder from Web.config by itself
                var cfg = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
                smtp.DeliveryMethod = cfg.DeliveryMethod;
                smtp.PickupDirectoryLocation = cfg.SpecifiedPickupDirectory.PickupDirectoryLocation;
                mail.From = new MailAddress(cfg.From);
                mail.To.Add(to);
                smtp.Send(mail);
            }
        }
    }
}
