using AlviZo.Code;
using AlviZo.Data.Extensions;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Text;
using System.Web.Mvc;

namespace AlviZo.Web.Controllers
{
    /// <summary>
    /// 登录与退出: 账号密码核对 sys_SRM_User, 登录人写入 OperatorProvider.
    /// </summary>
    public class LoginController : Controller
    {
        [HttpGet]
        public ActionResult Index()
        {
            return View();
        }

        [HttpPost]
        [HandlerAjaxOnly]
        [ValidateAntiForgeryToken]
        public ActionResult CheckLogin(string username, string password)
        {
            string sql = @"SELECT F_Id, F_Account, F_RealName, F_Location, F_VenCode, F_UserPassword, F_UserSecretkey
                           FROM sys_SRM_User WHERE F_Account = @Account AND F_EnabledMark = 1";
            DataTable dt = DbHelper.ExecuteTable(DbHelper.ConnectionString, CommandType.Text, sql, true, new SqlParameter("@Account", username ?? ""));
            if (dt.Rows.Count == 0 || dt.Rows[0]["F_UserPassword"].ToString() != HashPassword(password ?? "", dt.Rows[0]["F_UserSecretkey"].ToString()))
            {
                return Content(new { state = "error", message = "账户或密码不正确，请重新输入" }.ToJson());
            }
            DataRow dr = dt.Rows[0];
            OperatorProvider.Provider.AddCurrent(new OperatorModel
            {
                UserId = dr["F_Id"].ToString(),
                UserCode = dr["F_Account"].ToString(),
                UserName = dr["F_RealName"].ToString(),
                Location = dr["F_Location"].ToString(),
                VenCode = dr["F_VenCode"] == DBNull.Value ? "" : dr["F_VenCode"].ToString()
            });
            return Content(new { state = "success", message = "登录成功。" }.ToJson());
        }

        public ActionResult OutLogin()
        {
            OperatorProvider.Provider.RemoveCurrent();
            Session.Abandon();
            return RedirectToAction("Index", "Login");
        }

        /// <summary>
        /// 密码存为 SHA-256(密钥 + 密码) 的小写十六进制
        /// </summary>
        public static string HashPassword(string password, string secretkey)
        {
            using (var sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(secretkey + password));
                return BitConverter.ToString(hash).Replace("-", "").ToLower();
            }
        }
    }
}
