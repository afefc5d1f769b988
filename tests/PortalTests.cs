using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using UglyToad.PdfPig;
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
                Assert.Equal("/Default.aspx", browser.Location);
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

        /// <summary>The licence codes (and sub-licences) the page's grid lists.</summary>
        private static string[] Licences(Browser Page) =>
            Regex.Matches(Page.Html, "<tr>\\s*<td><a href=\"javascript:__doPostBack[^>]*>([^<]*)</a></td><td>([^<]*)</td>")
                .Select(m => m.Groups[1].Value + (m.Groups[2].Value == "&nbsp;" ? "" : "/" + m.Groups[2].Value)).ToArray();

        [Fact]
        public void LicencesAreListedWithTheFiltersEachRoleMaySet()
        {
            using Browser admin = LogIn("ada", "ada.1").Get("/Default.aspx");
            Assert.Contains("Set at least one filter to list the licences.", admin.Html);
            Assert.Contains("id=\"ctl00_MainContent_thDisabled\"", admin.Html);
            admin.Post("btFltSearch", ("ddFltISO", "DE"), ("ddFltProduct", "ERP"));
            Assert.Equal("/Default.aspx", admin.Location);
            Assert.Equal(new[] { "L0006", "L0006/S01", "L0008", "L0010", "L0011", "L0012" }, Licences(admin.Get("/Default.aspx")));
            Assert.Contains("<option selected=\"selected\" value=\"ERP\">", admin.Html);

            using Browser distributor = LogIn("dirk", "dirk.1").Get("/Default.aspx");
            Assert.Contains("Set at least one filter to list the licences.", distributor.Html);
            Assert.DoesNotContain("thDisabled", distributor.Html);
            distributor.Post("btFltSearch", ("ddFltISO", "IT"), ("ddFltProduct", "ERP"));
            Assert.Equal(new[] { "L0006", "L0006/S01", "L0010", "L0011", "L0012" }, Licences(distributor.Get("/Default.aspx")));

            using Browser partner = LogIn("paul", "paul.1").Get("/Default.aspx");
            Assert.Contains("Set at least one filter besides your partner to list your licences.", partner.Html);
            partner.Post("btFltSearch", ("tbFltPartner", "P001"), ("tbFltCustomer", "C210"));
            Assert.Equal(new[] { "L0007" }, Licences(partner.Get("/Default.aspx")));
        }

        [Fact]
        public void TheLicencesArePagedThenGivenAsPdfAndAsWorkbook()
        {
            using Browser browser = LogIn("ada", "ada.1").Get("/Default.aspx");
            Assert.Contains("disabled=\"disabled\"", Regex.Match(browser.Post("btFltSearch", ("ddFltISO", "DE")).Get("/Default.aspx").Html, "<input [^>]*btFltShowXLS[^>]*>").Value);
            browser.Post("btFltSearch", ("ddFltISO", ""), ("ddFltProduct", "ERP")).Get("/Default.aspx");
            Assert.Equal(10, Licences(browser).Length);
            browser.Post(null, ("__EVENTTARGET", "ctl00$MainContent$gvLicences"), ("__EVENTARGUMENT", "Page$2"));
            Assert.Equal(new[] { "L0013" }, Licences(browser.Get("/Default.aspx")));

            Assert.Contains("window.open('PDF.aspx'", browser.Post("btFltShowPDF").Html);
            using (PdfDocument pdf = PdfDocument.Open(browser.Get("/PDF.aspx").Body))
                Assert.Equal(11, Regex.Matches(string.Concat(pdf.GetPages().Select(p => p.Text)), "Product: ERP").Count);

            Assert.Contains("window.open('Download.aspx?XLS=Licences'", browser.Get("/Default.aspx").Post("btFltShowXLS").Get("/Default.aspx").Html);
            var workbook = new XmlDocument();
            workbook.LoadXml(browser.Get("/Download.aspx?XLS=Licences").Html);
            var ss = new XmlNamespaceManager(workbook.NameTable);
            ss.AddNamespace("ss", "urn:schemas-microsoft-com:office:spreadsheet");
            Assert.Equal(12, workbook.SelectNodes("//ss:Row", ss).Count);
            Assert.Equal("L0013", workbook.SelectSingleNode("//ss:Row[12]/ss:Cell[1]/ss:Data", ss).InnerText);
            Assert.Equal(HttpStatusCode.NotFound, browser.Get("/Download.aspx?XLS=Licences").Status);
        }
    }
}
