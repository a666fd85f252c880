using Xunit;

namespace AlviZo.Tests
{
    public class LoginTests
    {
        [Fact]
        public void BareUrlOpensLoginAndUserReachesHome()
        {
            var site = new Site();
            Assert.Contains("CheckLogin", site.Page("/"));
            Assert.Equal("success", (string)site.LogInAs("admin", "admin123")["state"]);
            string home = site.Page("/Home/Index");
            Assert.Contains("管理员", home);
            Assert.Contains("/SRM/ICSSrmMessage/MessageManagement", home);
        }

        [Fact]
        public void WrongPasswordIsRefusedAndPagesStayClosed()
        {
            var site = new Site();
            var result = site.LogInAs("admin", "wrong");
            Assert.Equal("error", (string)result["state"]);
            Assert.Contains("CheckLogin", site.Page("/Home/Index"));
            Assert.Equal("error", (string)site.Get("/SRM/ICSSrmMessage/GetGridJson")["state"]);
        }

        [Fact]
        public void VendorUserLogsInAndLogsOut()
        {
            var site = Site.LogIn("V001", "vendor123");
            Assert.Contains("供应商V001", site.Page("/Home/Index"));
            Assert.Contains("CheckLogin", site.Page("/Login/OutLogin"));
            Assert.Contains("CheckLogin", site.Page("/Home/Index"));
        }
    }
}
