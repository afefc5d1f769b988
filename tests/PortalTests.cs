using System.Net;
using System.Xml;
using Xunit;

namespace Tests
{
    public class PortalTests : IClassFixture<PortalTests.Portal>
    {
        /// <summary>The portal with its own users: an admin, a German distributor, the partners P002 (German in Mago) and P009 (not in Mago).</summary>
        public sealed class Portal : IDisposable
        {
            public readonly PortalHost Host = new PortalHost();

            public Portal()
            {
                File.WriteAllText(Host.Data("Users.xml"),
                    "<Users><User Name=\"ada\" Password=\"ada.1\" Role=\"webAdmin\" UsersManagement=\"true\" />" +
                    "<User Name=\"dirk\" Password=\"dirk.1\" Role=\"webDistributor\" ISO=\"DE\" />" +
                    "<User Name=\"paul\" Password=\"paul.1\" Role=\"webPartner\" Partner=\"P002\" />" +
                    "<User Name=\"pia\" Password=\"pia.1\" Role=\"webPartner\" Partner=\"P009\" />" +
                    "<User Name=\"carl\" Password=\"carl.1\" Role=\"webDistributor\" ISO=\"IT\" /></Users>");
            }

            public void Dispose() => Host.Dispose();
        }

        private readonly PortalHost m_Portal;

        public PortalTests(Portal portal) { m_Portal = portal.Host; }

        private Browser LogIn(string User, string Password) =>
            new Browser(m_Portal).Get("/Account/Login.aspx").Post("LoginButton", ("UserName", User), ("Password", Password));

        [Fact]
        public void AdminDistributorAndPartnerLogIn()
        {
            foreach (string user in new[] { "ada", "dirk", "paul" })
            {
                using Browser browser = LogIn(user, user + ".1");
                Assert.True(browser.Status == HttpStatusCode.Found, user + ": " + browser.Html);
                Assert.DoesNotContain("Login.aspx", browser.Location);
                Assert.Equal(HttpStatusCode.OK, browser.Get("/About.aspx").Status);
                Assert.Contains(">" + user + "<", browser.Html);
            }
        }

        [Fact]
        public void AWrongPasswordOrAPartnerMagoDoesNotKnowIsRefused()
        {
            using Browser wrong = LogIn("ada", "ada.2");
            Assert.Equal(HttpStatusCode.OK, wrong.Status);
            Assert.Contains("Your login attempt was not successful", wrong.Html);

            using Browser unknown = LogIn("pia", "pia.1");
            Assert.Equal(HttpStatusCode.OK, unknown.Status);
            Assert.Contains("The partner of this user is not valid", unknown.Html);
            Assert.Equal(HttpStatusCode.Found, unknown.Get("/About.aspx").Status);
        }

        [Fact]
        public void ThePasswordChangesInUsersXml()
        {
            using Browser browser = LogIn("carl", "carl.1").Get("/Account/ChangePassword.aspx");
            string users = File.ReadAllText(m_Portal.Data("Users.xml"));

            browser.Post("ChangePasswordButton", ("CurrentPassword", "carl.9"), ("NewPassword", "carl.2"), ("ConfirmNewPassword", "carl.2"));
            Assert.Contains("The current password is not correct.", browser.Html);
            browser.Post("ChangePasswordButton", ("CurrentPassword", "carl.1"), ("NewPassword", "carl.2"), ("ConfirmNewPassword", "carl.3"));
            Assert.Contains("must match the New Password", browser.Html);
            Assert.Equal(users, File.ReadAllText(m_Portal.Data("Users.xml")));

            browser.Post("ChangePasswordButton", ("CurrentPassword", "carl.1"), ("NewPassword", "carl.2"), ("ConfirmNewPassword", "carl.2"));
            Assert.Equal(HttpStatusCode.Found, browser.Status);
            var xml = new XmlDocument();
            xml.Load(m_Portal.Data("Users.xml"));
            Assert.Equal("carl.2", xml.SelectSingleNode("/Users/User[@Name='carl']/@Password").Value);
            Assert.Contains(Directory.GetFiles(Path.GetDirectoryName(m_Portal.Data("Users.xml")), "Users_*.xml"), backup => File.ReadAllText(backup) == users);

            Assert.Contains("Your password has been changed successfully.", browser.Get("/Account/ChangePasswordSuccess.aspx").Html);
        }

        [Fact]
        public void AboutOpensWithItsMenuEntrySelected()
        {
            using Browser browser = LogIn("ada", "ada.1").Get("/About.aspx");
            Assert.Equal(HttpStatusCode.OK, browser.Status);
            Assert.Matches("<a class=\"[^\"]*selected[^\"]*\" href=\"About.aspx\">About</a>", browser.Html);
        }
    }
}
