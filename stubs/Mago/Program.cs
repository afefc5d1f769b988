// Mago ERP stand-in: the ERP's SOAP 1.1 web services (LoginManager, TbServices, EasyLook, LockManager) answering from the small data files of its data folder.
using System.Collections.Concurrent;
using System.Xml.Linq;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace MagoStandIn
{
    public static class Program
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";

        // LoginCompact's results: 0 is logged in.
        private const int UnknownCompany = 2;
        private const int UnknownUser = 3;
        private const int WrongPassword = 4;

        private sealed class Login
        {
            public string User, Company;
            public int TbPort;
        }

        private static readonly ConcurrentDictionary<string, Login> Logins = new();
        private static int LastTbPort = 10000;
        private static string Data;
        private static readonly object DataLock = new();

        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            if (builder.Configuration["urls"] == null) builder.WebHost.UseUrls("http://127.0.0.1:5103");
            Data = Path.GetFullPath(builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data"));
            var app = builder.Build();

            Map(app, "/LoginManager/LoginManager.asmx", "http://alrorel.it/LoginManager/", new()
            {
                ["LoginCompact"] = LoginCompact,
                ["LogOff"] = request => { Logins.TryRemove(Field(request, "authenticationToken") ?? "", out _); return new object[0]; }
            });
            Map(app, "/TbServices/TbServices.asmx", "http://alrorel.it/TbServices/", new()
            {
                ["CreateTB"] = CreateTB,
                ["CloseTB"] = request => { if (Logins.TryGetValue(Field(request, "authenticationToken") ?? "", out Login login)) login.TbPort = 0; return new object[0]; }
            });
            Map(app, "/EasyLook/EasyLookService.asmx", "http://tempuri.org/", new()
            {
                ["XmlExecuteReport"] = request => new object[] { "XmlExecuteReportResult", Lines(RunReport(request)) },
                ["PdfExecuteReport"] = request => new object[] { "PdfExecuteReportResult", Convert.ToBase64String(Pdf(RunReport(request))) }
            });
            Map(app, "/LockManager/LockManager.asmx", "http://alrorel.it/LockManager/", new() { ["EnumLocks"] = EnumLocks });

            app.Run();
        }

        /// <summary>
        /// Maps a SOAP service: each operation reads the request's body element and answers the fields of its response,
        /// as name and value pairs in the service's namespace; an exception is a SOAP fault.
        /// </summary>
        private static void Map(WebApplication App, string Path, XNamespace Namespace, Dictionary<string, Func<XElement, object[]>> Operations)
        {
            App.MapPost(Path, async (HttpContext context) =>
            {
                XElement request = (await XDocument.LoadAsync(context.Request.Body, LoadOptions.None, context.RequestAborted)).Root.Element(Soap + "Body").Elements().First();
                XElement answer;
                try
                {
                    if (!Operations.TryGetValue(request.Name.LocalName, out var operation))
                        throw new InvalidOperationException("Unknown operation " + request.Name.LocalName + ".");
                    object[] fields = operation(request);
                    answer = new XElement(Namespace + (request.Name.LocalName + "Response"));
                    for (int i = 0; i < fields.Length; i += 2)
                        answer.Add(new XElement(Namespace + (string)fields[i], Content(Namespace, fields[i + 1])));
                }
                catch (Exception ex)
                {
                    context.Response.StatusCode = 500;
                    answer = new XElement(Soap + "Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", ex.Message));
                }
                context.Response.ContentType = "text/xml; charset=utf-8";
                await context.Response.WriteAsync(new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap.NamespaceName),
                                                                              new XElement(Soap + "Body", answer))).ToString(SaveOptions.DisableFormatting));
            });
        }

        private static object Content(XNamespace Namespace, object Value) => Value switch
        {
            IEnumerable<string> lines => lines.Select(line => new XElement(Namespace + "string", line)),
            IEnumerable<XElement> elements => elements,
            _ => Value
        };

        private static string Field(XElement Request, string Name) => Request.Elements().FirstOrDefault(e => e.Name.LocalName == Name)?.Value;

        private static object[] LoginCompact(XElement Request)
        {
            string user = Field(Request, "userName"), company = Field(Request, "companyName"), token = "";
            XElement users = XDocument.Load(System.IO.Path.Combine(Data, "users.xml")).Root;
            XElement found = users.Elements("User").FirstOrDefault(u => string.Equals((string)u.Attribute("Name"), user, StringComparison.OrdinalIgnoreCase));
            int result;
            if (!users.Elements("User").Any(u => string.Equals((string)u.Attribute("Company"), company, StringComparison.OrdinalIgnoreCase)))
                result = UnknownCompany;
            else if (found == null || !string.Equals((string)found.Attribute("Company"), company, StringComparison.OrdinalIgnoreCase))
                result = UnknownUser;
            else if ((string)found.Attribute("Password") != Field(Request, "password"))
                result = WrongPassword;
            else
            {
                result = 0;
                user = (string)found.Attribute("Name");
                company = (string)found.Attribute("Company");
                token = Guid.NewGuid().ToString();
                Logins[token] = new Login { User = user, Company = company };
            }
            return new object[] { "LoginCompactResult", result, "userName", user, "companyName", company, "authenticationToken", token };
        }

        private static object[] CreateTB(XElement Request)
        {
            int port = -1;
            if (Logins.TryGetValue(Field(Request, "authenticationToken") ?? "", out Login login))
                port = login.TbPort > 0 ? login.TbPort : login.TbPort = Interlocked.Increment(ref LastTbPort);
            return new object[] { "CreateTBResult", port };
        }

        /// <summary>
        /// Runs the report named by the parameters document's root element over its data file: each non-empty Group1 parameter
        /// Ask<i>X</i> keeps the rows of the tables whose rows have a field <i>X</i> with that value. The result is the report's
        /// root, in the request's namespace, holding its ReportData.
        /// </summary>
        private static XElement RunReport(XElement Request)
        {
            if (!Logins.ContainsKey(Field(Request, "authenticationToken") ?? ""))
                throw new InvalidOperationException("Not logged in: the authentication token is not valid.");
            XElement parameters = XElement.Parse(Field(Request, "parameters"));
            XNamespace maxs = parameters.Name.Namespace;
            string report = parameters.Name.LocalName;
            string file = System.IO.Path.Combine(Data, "reports", report + ".xml");
            XElement group = parameters.Descendants(maxs + "Group1").First();
            XElement data;
            if (report == "webLicenceOrder")
                data = LicenceOrder(group);
            else if (report.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0 || !File.Exists(file))
                throw new InvalidOperationException("Unknown report " + report + ".");
            else
            {
                data = XDocument.Load(file).Root;
                var filters = group.Elements()
                    .Where(p => p.Name.LocalName.StartsWith("Ask") && p.Value.Length > 0)
                    .Select(p => (Field: p.Name.LocalName.Substring(3), p.Value)).ToList();
                foreach (XElement row in data.Elements("Row").Concat(data.Elements().Elements("Row")).ToList())
                    if (filters.Any(f => row.Element(f.Field) != null && !string.Equals(row.Element(f.Field).Value, f.Value, StringComparison.OrdinalIgnoreCase)))
                        row.Remove();
                // a report of one record has its rows right in ReportData: the first row kept answers its fields
                XElement record = data.Element("Row");
                data.Elements("Row").Remove();
                data.Add(record?.Elements());
            }

            foreach (XElement element in data.DescendantsAndSelf()) element.Name = maxs + element.Name.LocalName;
            return new XElement(maxs + report, new XAttribute(XNamespace.Xmlns + "maxs", maxs.NamespaceName), data);
        }

        /// <summary>
        /// Report webLicenceOrder: the portal's order in XMLOrder (a licence, sub-licence or items order), shown as its rows.
        /// When the parameters ask to update the licence or sub-licence (AskUpdateLicence, AskUpdateSubLicence) or to create
        /// the orders (AskCreateLicenceOrders), the order is applied to the licences of report webLicences first: NEW codes get
        /// the next free code, the other codes must exist. StatusMsg is empty or says why the order was refused; AskLicence
        /// and AskSubLicence are the codes confirmed.
        /// </summary>
        private static XElement LicenceOrder(XElement Group)
        {
            string Ask(string Name) => Group.Elements().FirstOrDefault(e => e.Name.LocalName == Name)?.Value ?? "";
            string licence = Ask("AskLicence"), sub = Ask("AskSubLicence"), status = "";
            XElement order = XElement.Parse(Ask("XMLOrder").Trim('"'));
            XElement orderRow = order.Elements().First();
            if (new[] { "AskUpdateLicence", "AskUpdateSubLicence", "AskCreateLicenceOrders" }.Any(name => Ask(name) == "True"))
                lock (DataLock)
                {
                    string file = System.IO.Path.Combine(Data, "reports", "webLicences.xml");
                    XDocument licences = XDocument.Load(file);
                    XElement table = licences.Root.Elements().First();
                    XElement Find(string Code, string Sub) => table.Elements("Row").FirstOrDefault(r => (string)r.Element("Code") == Code && (string)r.Element("Sub") == Sub);
                    if (licence == "NEW")
                        licence = "L" + (table.Elements("Row").Max(r => int.Parse(((string)r.Element("Code")).Substring(1))) + 1).ToString("0000");
                    else if (Find(licence, "") == null)
                        status = "Licence " + licence + " does not exist.";
                    if (sub == "NEW")
                        sub = "S" + (table.Elements("Row").Count(r => (string)r.Element("Code") == licence && (string)r.Element("Sub") != "") + 1).ToString("00");
                    else if (status == "" && sub != "" && Find(licence, sub) == null)
                        status = "Sub-licence " + licence + " " + sub + " does not exist.";
                    if (status == "")
                    {
                        foreach (string code in new[] { Ask("AskUpdateLicence") == "True" ? "" : null, Ask("AskUpdateSubLicence") == "True" ? sub : null }.Where(c => c != null))
                        {
                            XElement row = Find(licence, code);
                            if (row == null)
                                table.Add(row = new XElement("Row", table.Elements("Row").First().Elements().Select(f => new XElement(f.Name, ""))));
                            foreach (XElement field in row.Elements())
                                field.Value = field.Name == "Code" ? licence : field.Name == "Sub" ? code
                                    : (string)orderRow.Attribute(field.Name == "ISO" ? "Customer_ISO" : field.Name.LocalName) ?? field.Value;
                        }
                        licences.Save(file);
                    }
                }
            return new XElement("ReportData", new XElement("StatusMsg", status), new XElement("AskLicence", licence), new XElement("AskSubLicence", sub),
                new XElement("Order", order.Elements().Select(r => new XElement("Row", r.Attributes().Where(a => !a.IsNamespaceDeclaration).Select(a => new XElement(a.Name.LocalName, a.Value))))));
        }

        private static IEnumerable<string> Lines(XElement Report) => Report.ToString().Split('\n').Select(line => line.TrimEnd('\r'));

        /// <summary>A PDF of the report: its name, then one line for each row with its fields.</summary>
        private static byte[] Pdf(XElement Report)
        {
            var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            PdfPageBuilder page = null;
            double y = 0;
            void Line(string text, int size)
            {
                if (page == null || y < 40) { page = builder.AddPage(PageSize.A4); y = page.PageSize.Height - 50; }
                // the standard font has no accented letters: they go without their accents
                page.AddText(new string(text.Normalize(System.Text.NormalizationForm.FormD).Where(c => c < 128).ToArray()), size, new PdfPoint(40, y), font);
                y -= size + 6;
            }
            Line(Report.Name.LocalName, 14);
            foreach (XElement row in Report.Descendants(Report.Name.Namespace + "Row"))
                Line(string.Join("  ", row.Elements().Select(f => f.Name.LocalName + ": " + f.Value)), 9);
            return builder.Build();
        }

        /// <summary>The locks held on the given company database: the data folder's locks.xml, one Lock element with the LockEntry fields as attributes each.</summary>
        private static object[] EnumLocks(XElement Request)
        {
            string database = Field(Request, "companyDBName");
            XNamespace ns = Request.Name.Namespace;
            var locks = XDocument.Load(System.IO.Path.Combine(Data, "locks.xml")).Root.Elements("Lock")
                .Where(l => string.Equals((string)l.Attribute("company"), database, StringComparison.OrdinalIgnoreCase))
                .Select(l => new XElement(ns + "LockEntry", new[] { "user", "process", "table", "tbtoken", "address", "date", "key" }
                    .Select(name => new XElement(ns + name, (string)l.Attribute(name) ?? ""))));
            return new object[] { "EnumLocksResult", locks.ToList() };
        }
    }
}
