using System.Collections.Specialized;
using System.Linq;
using System.Xml;
using UglyToad.PdfPig;
using Xunit;

namespace MonoTests
{
    /// <summary>
    /// The portal's MagoWrapper against the Mago stand-in of this assembly's config (MagoWrapperTests in Tests starts it), with
    /// the role passwords and the webCompanies report of the stand-in's data.
    /// </summary>
    public class MagoWrapperTests
    {
        private static NameValueCollection Partner(string Code) => new NameValueCollection { { "AskCustSuppType", "3211264" }, { "AskCustSupp", Code } };

        [Fact]
        public void GetDataRunsTheReportWithItsParameters()
        {
            XmlDocument xml = MagoWrapper.GetData("webPartner", "Partner.2026", "", "P002", "webCompanies", Partner("P002"), out int result, out int port);
            Assert.Equal(0, result);
            Assert.True(port > 0);
            var ns = new XmlNamespaceManager(xml.NameTable);
            ns.AddNamespace("maxs", "http://www.alrorel.it/Schema/2004/Smart/QR/QR_Licences/AllUsers/webCompanies.xsd");
            XmlNode row = Assert.Single(xml.DocumentElement.SelectNodes("maxs:ReportData/maxs:Table139/maxs:Row", ns).Cast<XmlNode>());
            Assert.Equal("DE", row["maxs:ISO"].InnerText);
        }

        [Fact]
        public void GetPDFIsAPdfOfTheRows()
        {
            byte[] pdf = MagoWrapper.GetPDF("webPartner", "Partner.2026", "", "P001", "webCompanies", Partner("P001"), out int result, out int port);
            using (PdfDocument document = PdfDocument.Open(pdf))
            {
                string text = string.Concat(document.GetPages().Select(page => page.Text));
                Assert.Contains("Partner Uno Srl", text);
                Assert.DoesNotContain("Partner Zwei", text);
            }
        }

        [Fact]
        public void AWrongPasswordGivesTheLoginManagersError()
        {
            Assert.Null(MagoWrapper.GetData("webPartner", "webPartner", "", "P001", "webCompanies", Partner("P001"), out int result, out int port));
            Assert.NotEqual(0, result);
            Assert.Equal(0, port);
        }
    }
}
