using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using UglyToad.PdfPig;
using Xunit;

namespace Tests
{
    public class PortalTests : IClassFixture<PortalTests.Portal>
    {
        /// <summary>
        /// The portal with its own users: an admin, a German distributor, the partners P002 (German in Mago) and P009 (not in Mago),
        /// an Italian distributor, and a distributor whose name is the identity of worker 8 for the validations.
        /// </summary>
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
                    "<User Name=\"carl\" Password=\"carl.1\" Role=\"webDistributor\" ISO=\"IT\" />" +
                    "<User Name=\"dora@example.com 8\" Password=\"dora.1\" Role=\"webDistributor\" ISO=\"DE\" /></Users>");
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
            Assert.StartsWith("PBKDF2$", xml.SelectSingleNode("/Users/User[@Name='carl']/@Password").Value);
            Assert.Equal("/Default.aspx", LogIn("carl", "carl.2").Location);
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
        public void ANameWithAnAmpersandIsSearchedAndKeptForTheNextVisits()
        {
            using Browser admin = LogIn("ada", "ada.1").Get("/Default.aspx");
            admin.Post("btFltSearch", ("tbFltName", "Fernandes & Filhos Lda"));
            Assert.Equal(new[] { "L0014" }, Licences(admin.Get("/Default.aspx")));
            Assert.Equal(new[] { "L0014" }, Licences(admin.Get("/Default.aspx")));
        }

        [Fact]
        public void TheLicencesArePagedThenGivenAsPdfAndAsWorkbook()
        {
            using Browser browser = LogIn("ada", "ada.1").Get("/Default.aspx");
            Assert.Contains("disabled=\"disabled\"", Regex.Match(browser.Post("btFltSearch", ("ddFltISO", "DE")).Get("/Default.aspx").Html, "<input [^>]*btFltShowXLS[^>]*>").Value);
            browser.Post("btFltSearch", ("ddFltISO", ""), ("ddFltProduct", "ERP")).Get("/Default.aspx");
            Assert.Equal(10, Licences(browser).Length);
            browser.PostBack("ctl00$MainContent$gvLicences", "Page$2");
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
    
        /// <summary>
        /// A pending order file as MagoWrapper's Save*Order methods write it (prefix LicOrd, SubOrd or ItmOrd), in the pending
        /// folder Folder ("" for the root, "DE", "DE/P002").
        /// </summary>
        private string Order(string Folder, string Prefix, string Time, string Code, string Sub, string Partner, string ISO, string Login)
        {
            string folder = Directory.CreateDirectory(Path.Combine(m_Portal.Data("Pending"), Folder)).FullName;
            string file = Path.Combine(folder, Prefix + Time + "_" + HttpUtility.UrlEncode(Sub == "" ? Code : Code + "_" + Sub) + HttpUtility.UrlEncode("§" + Partner + "§" + ISO) + ".xml");
            File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?><maxs:Table xmlns:maxs=\"http://www.alrorel.it/Schema/2004/Smart/QR/QR_Licences/AllUsers/webLicences.xsd\">" +
                $"<maxs:Row Login=\"{Login}\" Code=\"{Code}\"" + (Sub == "" ? "" : $" Sub=\"{Sub}\"") + $" Name=\"Ordered {Code}\" Product=\"UP\" Rel=\"5.0\" Database=\"SQL\" Disabled=\"False\" Demo=\"False\"" +
                $" Emb=\"False\" Host=\"False\" SaaS=\"False\" Rent=\"False\" Partner=\"{Partner}\" Partner_ISO=\"{ISO}\" Category=\"STD\" Customer=\"C900\" Customer_ISO=\"{ISO}\" /></maxs:Table>");
            return file;
        }

        private void NoOrders()
        {
            foreach (string folder in new[] { "Pending", "Confirmed", "Attachments" })
                if (Directory.Exists(m_Portal.Data(folder))) Directory.Delete(m_Portal.Data(folder), true);
        }

        /// <summary>The full name of control Id in the pending list's row of the order file (whose last, hidden cell is its path).</summary>
        private static string Control(Browser Page, string OrderFile, string Id)
        {
            string before = Page.Html.Substring(0, Page.Html.IndexOf(Path.GetFileName(OrderFile) + "</td>"));
            return "ctl00$MainContent$" + Regex.Matches(before, "gvPending\\$ctl[0-9]+\\$").Last().Value + Id;
        }

        [Fact]
        public void EachRoleSeesItsPendingOrdersPaged()
        {
            NoOrders();
            string mine = Order("DE/P002", "LicOrd", "20261201100000", "L0007", "", "P002", "DE", "paul");
            string confirmed = Order("DE", "SubOrd", "20261201110000", "L0006", "S01", "P002", "DE", "paul");
            string italian = Order("IT/P001", "LicOrd", "20261201120000", "L0002", "", "P001", "IT", "ida");
            for (int i = 0; i < 9; i++)
                Order("", "ItmOrd", "2026120209000" + i, "L0013", "S01", "P003", "FR", "ada");

            using Browser partner = LogIn("paul", "paul.1").Get("/Pending.aspx");
            Assert.True(partner.Html.Contains(Path.GetFileName(mine)) && partner.Html.Contains(Path.GetFileName(confirmed)) && !partner.Html.Contains("L0002"));
            Assert.Contains("disabled", Regex.Match(partner.Html, "<input [^>]*" + Regex.Escape(Control(partner, confirmed, "cbConfirmedPartner")) + "[^>]*>").Value);
            using Browser distributor = LogIn("dirk", "dirk.1").Get("/Pending.aspx");
            Assert.True(distributor.Html.Contains(Path.GetFileName(mine)) && !distributor.Html.Contains("L0002") && !distributor.Html.Contains("L0013"));

            using Browser admin = LogIn("ada", "ada.1").Get("/Pending.aspx");
            Assert.Equal(10, Regex.Matches(admin.Html, "btShowPDF\" value=").Count);
            admin.PostBack("ctl00$MainContent$gvPending", "Page$2");
            Assert.Equal(2, Regex.Matches(admin.Html, "btShowPDF\" value=").Count);
        }

        [Fact]
        public void AnOrderIsConfirmedByPartnerDistributorAndAdminThenAppliedByMago()
        {
            NoOrders();
            string order = Order("DE/P002", "LicOrd", "20261203100000", "L0007", "", "P002", "DE", "paul");
            string name = Path.GetFileName(order);

            using Browser partner = LogIn("paul", "paul.1").Get("/Pending.aspx");
            string box = Control(partner, order, "cbConfirmedPartner");
            Assert.Contains("Confirm the Licence order of licence L0007", partner.PostBack(box, "", (box, "on")).Html);
            Assert.Equal("/Pending.aspx", partner.Post("ctl00$btConfirmationYES").Location);
            Assert.True(File.Exists(m_Portal.Data("Pending/DE/" + name)));

            using Browser distributor = LogIn("dirk", "dirk.1").Get("/Pending.aspx");
            box = Control(distributor, order, "cbConfirmedDistributor");
            distributor.PostBack(box, "", (box, "on")).Post("ctl00$btConfirmationYES");
            Assert.True(File.Exists(m_Portal.Data("Pending/" + name)));

            using Browser admin = LogIn("ada", "ada.1").Get("/Pending.aspx");
            box = Control(admin, order, "cbConfirmedAdmin");
            Assert.Contains("has no sale order", admin.PostBack(box, "", (box, "on")).Post("ctl00$btConfirmationYES").Html);
            Assert.Equal("/Pending.aspx", admin.Post("ctl00$btConfirmationYES").Location);
            Assert.Contains("Mago.net has confirmed the order: licence L0007", admin.Get("/Pending.aspx").Html);
            Assert.False(File.Exists(m_Portal.Data("Pending/" + name)));
            Assert.True(File.Exists(m_Portal.Data("Confirmed/" + Path.GetFileNameWithoutExtension(name) + "/" + name)));
            var licences = new XmlDocument();
            licences.Load(Path.Combine(m_Portal.Mago.Folder, "data", "reports", "webLicences.xml"));
            Assert.Equal("Ordered L0007", licences.SelectSingleNode("//Row[Code='L0007' and Sub='']/Name").InnerText);
        }

        [Fact]
        public void MagoGivesANewLicenceItsCodeAndRefusesAnUnknownOne()
        {
            NoOrders();
            string created = Order("", "LicOrd", "20261204100000", "NEW", "", "P002", "DE", "paul");
            string unknown = Order("", "LicOrd", "20261204110000", "L0099", "", "P002", "DE", "paul");
            using Browser admin = LogIn("ada", "ada.1").Get("/Pending.aspx");
            string box = Control(admin, created, "cbConfirmedAdmin");
            admin.PostBack(box, "", (box, "on")).Post("ctl00$btConfirmationYES");
            Assert.Matches("Mago.net has confirmed the order: licence L00[0-9][0-9] S01", admin.Get("/Pending.aspx").Html);

            box = Control(admin, unknown, "cbConfirmedAdmin");
            admin.PostBack(box, "", (box, "on")).Post("ctl00$btConfirmationYES");
            Assert.Contains("Licence L0099 does not exist.", admin.Post("ctl00$btConfirmationYES").Html);
            Assert.True(File.Exists(unknown));
        }

        [Fact]
        public void OrdersAreUnconfirmedDeletedAndReopened()
        {
            NoOrders();
            string confirmed = Order("DE", "LicOrd", "20261205100000", "L0007", "", "P002", "DE", "paul");
            string draft = Order("DE/P002", "SubOrd", "20261205110000", "L0006", "S01", "P002", "DE", "paul");

            using Browser distributor = LogIn("dirk", "dirk.1").Get("/Pending.aspx");
            string box = Control(distributor, confirmed, "cbConfirmedPartner");
            Assert.Contains("Take back the confirmation", distributor.PostBack(box, "", (box, null)).Html);
            distributor.Post("ctl00$btConfirmationYES");
            Assert.True(File.Exists(m_Portal.Data("Pending/DE/P002/" + Path.GetFileName(confirmed))));

            using Browser partner = LogIn("paul", "paul.1").Get("/Pending.aspx");
            Assert.StartsWith("/Licence.aspx?Code=L0006&Sub=S01&Order=", partner.Post(Control(partner, draft, "btEditOrder")).Location);
            partner.Get("/Pending.aspx").Post(Control(partner, draft, "btDeleteOrder"));
            Assert.Contains("Delete the order", partner.Html);
            partner.Post("ctl00$btConfirmationYES");
            Assert.False(File.Exists(draft));
        }

        [Fact]
        public void NotesWithAttachmentsAreAddedDownloadedAndRemoved()
        {
            NoOrders();
            string order = Order("DE/P002", "LicOrd", "20261206100000", "L0007", "", "P002", "DE", "paul");
            using Browser partner = LogIn("paul", "paul.1").Get("/Pending.aspx");
            partner.Click("Add note");
            Assert.DoesNotContain("display:none", Regex.Match(partner.Html, "<div id=\"ctl00_MainContent_pnUploadPopup\"[^>]*>").Value);
            partner.Upload("btUploadOK", "fuAttach", "spec.txt", "the specification", ("tbNote", "See the specification"));
            Assert.Equal("/Pending.aspx", partner.Location);
            Assert.Contains("See the specification", File.ReadAllText(order));

            partner.Get("/Pending.aspx").Click("spec.txt");
            Assert.Contains("window.open('Download.aspx'", partner.Get("/Pending.aspx").Html);
            Assert.Equal("the specification", partner.Get("/Download.aspx").Html);

            partner.Get("/Pending.aspx").Click("Add note");
            partner.Upload("btUploadOK", "fuAttach", "spec.txt", "again", ("tbNote", "Twice"));
            Assert.Contains("The order already has an attachment spec.txt.", partner.Html);

            int notes = Regex.Matches(File.ReadAllText(order), "NoteTimeStamp").Count;
            partner.Get("/Pending.aspx").Click("Remove");
            Assert.True(Regex.Matches(File.ReadAllText(order), "NoteTimeStamp").Count < notes);
        }

        [Fact]
        public void AnOrderIsPrintedAsPdf()
        {
            NoOrders();
            string order = Order("DE/P002", "SubOrd", "20261207100000", "L0006", "S01", "P002", "DE", "paul");
            using Browser partner = LogIn("paul", "paul.1").Get("/Pending.aspx");
            string url = WebUtility.HtmlDecode(Regex.Match(partner.Html, "window.open\\(&#39;(PDF.aspx[^&]*(&amp;[^&]*)*)&#39;").Groups[1].Value);
            using PdfDocument pdf = PdfDocument.Open(partner.Get("/" + url).Body);
            Assert.Contains("Name: Ordered L0006", string.Concat(pdf.GetPages().Select(p => p.Text)));
            // a file outside the pending orders is not read
            Assert.Equal(HttpStatusCode.NotFound, partner.Get("/PDF.aspx?Order=" + Uri.EscapeDataString(m_Portal.Data("Users.xml")) + "&Licence=L0006").Status);
        }

        [Fact]
        public void TheNotesOfTheCurrentLicenceAreATree()
        {
            using Browser admin = LogIn("ada", "ada.1").Get("/Default.aspx");
            admin.Post("btFltSearch", ("ddFltISO", "IT"), ("ddFltProduct", "ERP")).Get("/Default.aspx").Click("L0001");
            Assert.Equal("/Licence.aspx", admin.Location);
            admin.Get("/Notes.aspx");
            foreach (string node in new[] { "Licence L0001", "Sub-licence S01", "Order O-2026-014", "Upgrade to release 4.1", "upgrade-4.1.pdf" })
                Assert.Contains(node, admin.Html);
            Assert.DoesNotContain("O-2026-007", admin.Html);
            Assert.Equal("/Licence.aspx", admin.Click("Sub-licence S01").Location);
        }

        [Fact]
        public void TheLicenceFilePageWaitsForItsFile()
        {
            using Browser admin = LogIn("ada", "ada.1").Get("/XML.aspx?Report=Licence");
            Assert.Contains("Please wait: the licence file is being prepared.", admin.Html);
            Assert.Contains("Sys.UI._Timer", admin.Html);
        }
    
        private XmlDocument UsersXml()
        {
            var users = new XmlDocument();
            users.Load(m_Portal.Data("Users.xml"));
            return users;
        }

        [Fact]
        public void AdminsListPageCreateEditAndDeleteUsers()
        {
            Assert.DoesNotContain("gvUsers", LogIn("dirk", "dirk.1").Get("/Users.aspx").Html);
            XmlDocument users = UsersXml();
            for (int i = 0; i < 6; i++)
                users.DocumentElement.AppendChild(users.CreateElement("User")).Attributes.Append(users.CreateAttribute("Name")).Value = "extra" + i;
            users.Save(m_Portal.Data("Users.xml"));
            foreach (string backup in Directory.GetFiles(Path.GetDirectoryName(m_Portal.Data("Users.xml")), "Users_*.xml"))
                File.Delete(backup); // another test's backup of the same second would take the name of this one's

            using Browser admin = LogIn("ada", "ada.1").Get("/Users.aspx");
            admin.PostBack("ctl00$MainContent$gvUsers", "Page$2");
            Assert.Contains("value=\"" + UsersXml().DocumentElement.ChildNodes[10].Attributes["Name"].Value + "\"", admin.Html);

            admin.Get("/Users.aspx").Post("btNew").PostBack("ctl00$MainContent$ddRole", "", ("ddRole", "webDistributor"));
            admin.Post("btSave", ("tbUser", "nina"), ("tbPassword", "nina.1"), ("tbConfirmPassword", "nina.1"), ("ddISO", "IT"));
            Assert.Equal("/Users.aspx", admin.Location);
            Assert.Equal("IT", UsersXml().SelectSingleNode("/Users/User[@Name='nina' and @Role='webDistributor']/@ISO").Value);
            Assert.Equal("/Default.aspx", LogIn("nina", "nina.1").Location);

            int nina = UsersXml().DocumentElement.ChildNodes.Count - 1;
            admin.Get("/Users.aspx").PostBack("ctl00$MainContent$gvUsers", "Page$2");
            admin.PostBack("ctl00$MainContent$gvUsers", "Select$" + (nina - 10));
            Assert.Contains("value=\"nina\"", admin.Html);
            admin.PostBack("ctl00$MainContent$ddRole", "", ("ddRole", "webPartner")).Post("btPartnerSearch", ("tbPartner", "P00"));
            Assert.True(admin.Html.Contains(">P001</a>") && admin.Html.Contains(">P002</a>") && !admin.Html.Contains("Cliente Uno"));
            admin.Click("P002").Post("btSave", ("tbPassword", "nina.2"), ("tbConfirmPassword", "nina.2"), ("cbCustomerCode", "on"));
            XmlNode edited = UsersXml().SelectSingleNode("/Users/User[@Name='nina']");
            Assert.Equal(("webPartner", "P002", "", "True"), (edited.Attributes["Role"].Value, edited.Attributes["Partner"].Value, edited.Attributes["ISO"].Value, edited.Attributes["CustomerCode"].Value));
            Assert.StartsWith("PBKDF2$", edited.Attributes["Password"].Value);
            Assert.Equal("/Default.aspx", LogIn("nina", "nina.2").Location);

            admin.Get("/Users.aspx").PostBack("ctl00$MainContent$gvUsers", "Page$2");
            admin.PostBack("ctl00$MainContent$gvUsers", "Select$" + (nina - 10)).Post("btDelete");
            Assert.Contains("Delete user nina?", admin.Html);
            admin.Post("ctl00$btConfirmationYES");
            Assert.Null(UsersXml().SelectSingleNode("/Users/User[@Name='nina']"));
            Assert.NotEmpty(Directory.GetFiles(Path.GetDirectoryName(m_Portal.Data("Users.xml")), "Users_*.xml"));
        }

        [Fact]
        public void ABadUserIsRefusedAndTheLookupCachesAreCleared()
        {
            using Browser admin = LogIn("ada", "ada.1").Get("/Users.aspx");
            string users = File.ReadAllText(m_Portal.Data("Users.xml"));
            admin.Post("btNew").Post("btSave");
            foreach (string error in new[] { "The user name is missing.", "A partner user needs its partner code.", "The password is missing." })
                Assert.Contains(error, admin.Html);
            admin.PostBack("ctl00$MainContent$ddRole", "", ("ddRole", "webDistributor"));
            admin.Post("btSave", ("tbUser", "otto"), ("tbPassword", "otto.1"), ("tbConfirmPassword", "otto.2"), ("ddISO", ""));
            foreach (string error in new[] { "A distributor user needs its ISO code.", "The password and its confirmation differ." })
                Assert.Contains(error, admin.Html);
            Assert.Equal(users, File.ReadAllText(m_Portal.Data("Users.xml")));

            Assert.True(File.Exists(m_Portal.Data("ISO.xml")));
            admin.Get("/Users.aspx").Post("btClearCache");
            Assert.False(File.Exists(m_Portal.Data("ISO.xml")));
        }

        /// <summary>Calls a web method of one of the portal's ASMX services over SOAP 1.1, as a client does: the element the answer's body holds.</summary>
        private XElement Soap(string Service, string Namespace, string Method, string Parameters)
        {
            var request = new StringContent("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
                                            $"<{Method} xmlns=\"{Namespace}\">{Parameters}</{Method}></soap:Body></soap:Envelope>", Encoding.UTF8, "text/xml");
            request.Headers.Add("SOAPAction", "\"" + Namespace + "/" + Method + "\"");
            using var http = new HttpClient();
            string answer = http.PostAsync(m_Portal.BaseUrl + "/" + Service, request).Result.Content.ReadAsStringAsync().Result;
            return XDocument.Parse(answer).Root.Elements().Last().Elements().First();
        }

        [Fact]
        public void LicenceDataEndsAtTheRefusalOfTheCodesService()
        {
            const string ns = "http://www.licences.example/QR_Licences";
            XElement refused = Soap("LicenceServices.asmx", ns, "getLicenceData", "<licenceCode>L0001</licenceCode><licenceName>Rossi Srl</licenceName><PipeSeparedBCodes>B100|B101</PipeSeparedBCodes>");
            Assert.Equal("Fault", refused.Name.LocalName);
            Assert.Contains("403", refused.Element("faultstring").Value);

            XElement noCodes = Soap("LicenceServices.asmx", ns, "getAllLicenceData", "<licenceCode>L0002</licenceCode><licenceName>Bianchi Spa</licenceName>");
            XElement unknown = Soap("LicenceServices.asmx", ns, "getLicenceData", "<licenceCode>L0404</licenceCode><licenceName></licenceName><PipeSeparedBCodes></PipeSeparedBCodes>");
            Assert.Equal(("getAllLicenceDataResponse", "", "getLicenceDataResponse", ""), (noCodes.Name.LocalName, noCodes.Value, unknown.Name.LocalName, unknown.Value));
        }

        [Fact]
        public void WorkersLogInWithTheirPinAndValidateTheirDocuments()
        {
            const string ns = "http://www.vendor.example/QR_DocumentsValidations";
            XNamespace x = ns;
            m_Portal.Sql.Run("LocalDB",
                "INSERT INTO [RM_Workers] ([WorkerID],[Email],[PIN],[PasswordNeverExpire],[CompanyLogin]) VALUES (7,'carl@example.com','1111','1','carl') " +
                "INSERT INTO [RM_Workers] ([WorkerID],[Email],[PIN],[PasswordNeverExpire],[CompanyLogin]) VALUES (8,'dora@example.com','2222','1','dora') " +
                "INSERT INTO [RM_Workers] ([WorkerID],[Email],[PIN],[PasswordMustBeChanged],[CompanyLogin]) VALUES (9,'eve@example.com','3333','1','eve') " +
                "INSERT INTO [QR_Validations] ([CRId],[RequestGUID],[RequestDateTime],[RequestID],[DocumentValidation],[Description],[EMailAddress]) " +
                "VALUES (1,'G1','2026-12-01T09:00:00',7,'V1','Offer 12','eve@example.com;dora@example.com')");

            XElement login = Soap("ValidatationServices.asmx", ns, "Login", "<UserName>dora</UserName><Password>2222</Password>");
            Assert.Equal(("8", "dora@example.com", "false"), (login.Element(x + "LoginResult").Value, login.Element(x + "UserName").Value, login.Element(x + "Expired").Value));
            Assert.Equal("0", Soap("ValidatationServices.asmx", ns, "Login", "<UserName>dora</UserName><Password>9999</Password>").Element(x + "LoginResult").Value);
            XElement expired = Soap("ValidatationServices.asmx", ns, "Login", "<UserName>eve</UserName><Password>3333</Password>");
            Assert.Equal(("0", "true"), (expired.Element(x + "LoginResult").Value, expired.Element(x + "Expired").Value));

            const string validation = "<ID>G1</ID><Request>2026-12-01T09:00:00</Request><Validation>V1</Validation>";
            Assert.Equal(new[] { "eve@example.com", "dora@example.com" }, Soap("ValidatationServices.asmx", ns, "GetValidationRecipients", validation).Descendants(x + "string").Select(e => e.Value));
            using Browser dora = LogIn("dora@example.com 8", "dora.1").Get("/validations.aspx");
            Assert.Contains("Offer 12", dora.Html);

            Assert.Equal("false", Soap("ValidatationServices.asmx", ns, "Validate", "<EMail_WorkerID>carl@example.com 7</EMail_WorkerID>" + validation).Value);
            // an address validates and lists only with its own worker's number
            Assert.Equal("false", Soap("ValidatationServices.asmx", ns, "Validate", "<EMail_WorkerID>dora@example.com 7</EMail_WorkerID>" + validation).Value);
            Assert.DoesNotContain("Offer 12", Soap("ValidatationServices.asmx", ns, "GetValidations", "<EMail_WorkerID>dora@example.com 7</EMail_WorkerID><All>true</All>").Value);
            Assert.Equal("true", Soap("ValidatationServices.asmx", ns, "Validate", "<EMail_WorkerID>dora@example.com 8</EMail_WorkerID>" + validation).Value);
            XElement validated = Soap("ValidatationServices.asmx", ns, "GetValidation", validation);
            Assert.Equal(("true", DateTime.Today), (validated.Element(x + "GetValidationResult").Value, DateTime.Parse(validated.Element(x + "Validated").Value).Date));
            Assert.DoesNotContain("Offer 12", dora.Get("/validations.aspx").Html);
            Assert.Contains("Offer 12", Soap("ValidatationServices.asmx", ns, "GetValidations", "<EMail_WorkerID>dora@example.com 8</EMail_WorkerID><All>true</All>").Value);
        }
    }
}
