using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;

namespace AlviZo.Tests
{
    /// <summary>
    /// A browser session against the running program (./test starts it): cookies, the anti-forgery
    /// token of the last page, and Ajax requests as site.js sends them.
    /// </summary>
    public class Site
    {
        public const string BaseUrl = "http://127.0.0.1:8080";
        public const string ConnectionString = "Data Source=127.0.0.1,1433;Initial Catalog=AlviZo;User ID=sa;Password=sa;";
        private readonly HttpClient client;
        private string token;

        public Site()
        {
            var handler = new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = true };
            client = new HttpClient(handler) { BaseAddress = new Uri(BaseUrl), Timeout = TimeSpan.FromMinutes(2) };
        }

        public static Site LogIn(string account = "admin", string password = "admin123")
        {
            var site = new Site();
            JObject result = site.LogInAs(account, password);
            if ((string)result["state"] != "success")
                throw new Exception("log-in failed: " + result);
            return site;
        }

        /// <summary>Logs in as a new user with admin's role and password whose work point is workPoint.</summary>
        public static Site LogInAt(string workPoint)
        {
            string account = Unique("U");
            Sql(@"INSERT INTO sys_SRM_User (F_Id, F_Account, F_RealName, F_Location, F_UserPassword, F_UserSecretkey, F_RoleId, F_EnabledMark)
                SELECT @A, @A, F_RealName, @W, F_UserPassword, F_UserSecretkey, F_RoleId, 1 FROM sys_SRM_User WHERE F_Account = 'admin'", new SqlParameter("@A", account), new SqlParameter("@W", workPoint));
            return LogIn(account, "admin123");
        }

        public JObject LogInAs(string account, string password)
        {
            Page("/Login/Index");
            return Post("/Login/CheckLogin", new Dictionary<string, string> { { "username", account }, { "password", password } });
        }

        /// <summary>Opens a page as a browser does and keeps its anti-forgery token.</summary>
        public string Page(string path)
        {
            string html = client.GetStringAsync(path).Result;
            Match m = Regex.Match(html, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"");
            if (m.Success)
                token = m.Groups[1].Value;
            return html;
        }

        public JToken Get(string path, Dictionary<string, string> query = null)
        {
            return JToken.Parse(GetText(path, query));
        }

        public string GetText(string path, Dictionary<string, string> query = null)
        {
            if (query != null)
                path += "?" + new FormUrlEncodedContent(query).ReadAsStringAsync().Result;
            var request = new HttpRequestMessage(HttpMethod.Get, path);
            request.Headers.Add("X-Requested-With", "XMLHttpRequest");
            return client.SendAsync(request).Result.Content.ReadAsStringAsync().Result;
        }

        public JObject Post(string path, Dictionary<string, string> form)
        {
            return JObject.Parse(PostText(path, form));
        }

        public string PostText(string path, Dictionary<string, string> form)
        {
            return Encoding.UTF8.GetString(PostBytes(path, form, true));
        }

        /// <summary>Posts as the page does (ajax), or as a form post for a download.</summary>
        public byte[] PostBytes(string path, Dictionary<string, string> form, bool ajax = false)
        {
            var data = new Dictionary<string, string>(form) { { "__RequestVerificationToken", token } };
            var request = new HttpRequestMessage(HttpMethod.Post, path) { Content = new FormUrlEncodedContent(data) };
            if (ajax)
                request.Headers.Add("X-Requested-With", "XMLHttpRequest");
            return client.SendAsync(request).Result.Content.ReadAsByteArrayAsync().Result;
        }

        /// <summary>Posts a multipart form with one file (Files[0]) as a page's upload does; returns the answer's text.</summary>
        public string PostFile(string path, Dictionary<string, string> form, string fileName, byte[] content)
        {
            var data = new MultipartFormDataContent();
            foreach (var f in form)
                data.Add(new StringContent(f.Value), f.Key);
            data.Add(new StringContent(token ?? ""), "__RequestVerificationToken");
            data.Add(new ByteArrayContent(content), "Files", fileName);
            return PostContent(path, data);
        }

        /// <summary>Posts other content, e.g. a multipart file upload, as Ajax; returns the answer text.</summary>
        public string PostContent(string path, HttpContent content)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, path) { Content = content };
            request.Headers.Add("X-Requested-With", "XMLHttpRequest");
            return client.SendAsync(request).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Posts several files as multipart/form-data, as a page's multiple-file upload does.</summary>
        public JObject Upload(string path, Dictionary<string, string> form, params KeyValuePair<string, byte[]>[] files)
        {
            var content = new MultipartFormDataContent();
            foreach (var f in form)
                content.Add(new StringContent(f.Value), f.Key);
            for (int i = 0; i < files.Length; i++)
                content.Add(new ByteArrayContent(files[i].Value), "file" + i, files[i].Key);
            var request = new HttpRequestMessage(HttpMethod.Post, path) { Content = content };
            request.Headers.Add("X-Requested-With", "XMLHttpRequest");
            return JObject.Parse(client.SendAsync(request).Result.Content.ReadAsStringAsync().Result);
        }

        /// <summary>Runs SQL on the program's database, e.g. to make the rows a test needs.</summary>
        public static object Sql(string sql, params SqlParameter[] ps)
        {
            using (var conn = new SqlConnection(ConnectionString))
            {
                conn.Open();
                var cmd = new SqlCommand(sql, conn);
                cmd.Parameters.AddRange(ps);
                return cmd.ExecuteScalar();
            }
        }

        public static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }
    }
}
