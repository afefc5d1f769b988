using System.Diagnostics;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The licence portal from a copy of its site folder (LicencePortal, built), behind its IIS stand-in (stubs/IIS/portal.sh)
    /// on a free port, with the Mago stand-in, the SQL stand-in (LocalDB) and the codes service stand-in that its Web.config
    /// points at; stopped when disposed.
    /// </summary>
    public sealed class PortalHost : IDisposable
    {
        public readonly ApiHost Mago = new ApiHost("stubs/Mago", "Mago.dll", null, null);
        public readonly SqlServerHost Sql = new SqlServerHost();
        public readonly string Site = Path.Combine(Path.GetTempPath(), "portal-" + Guid.NewGuid().ToString("N"));
        public readonly string BaseUrl;
        private readonly Process m_Codes;
        private readonly Process m_Process;

        public PortalHost()
        {
            int codes = ApiHost.FreePort();
            m_Codes = Process.Start(new ProcessStartInfo("python3", new[] { Path.Combine(ApiHost.RepoRoot, "stubs", "CodesService", "codes.py"), codes.ToString() })
            { RedirectStandardOutput = true, RedirectStandardError = true });
            ApiHost.WaitForPort(m_Codes, codes, "codes service");

            int port = ApiHost.FreePort();
            BaseUrl = "http://127.0.0.1:" + port;
            ApiHost.CopyFolder(Path.Combine(ApiHost.RepoRoot, "LicencePortal"), Site);
            Directory.Delete(Path.Combine(Site, "obj"), true);
            string config = Path.Combine(Site, "Web.config");
            File.WriteAllText(config, File.ReadAllText(config).Replace("http://127.0.0.1:5103", Mago.BaseUrl).Replace("http://127.0.0.1:5104", BaseUrl)
                .Replace("http://127.0.0.1:5105", "http://127.0.0.1:" + codes).Replace("127.0.0.1,14330", "127.0.0.1," + Sql.Port));

            m_Process = Process.Start(new ProcessStartInfo("bash", new[] { Path.Combine(ApiHost.RepoRoot, "stubs", "IIS", "portal.sh"), Site, port.ToString() })
            { RedirectStandardOutput = true, RedirectStandardError = true });
            ApiHost.WaitForPort(m_Process, port, "portal");
        }

        /// <summary>A file of the site's App_Data.</summary>
        public string Data(string Name) => Path.Combine(Site, "App_Data", Name);

        public void Dispose()
        {
            Process.Start("kill", new[] { "-TERM", m_Process.Id.ToString() }).WaitForExit();
            if (!m_Process.WaitForExit(10000)) m_Process.Kill(true);
            m_Codes.Kill();
            m_Codes.WaitForExit();
            Sql.Dispose();
            Mago.Dispose();
            Directory.Delete(Site, true);
        }
    }

    /// <summary>
    /// A browser without scripts on the portal: it keeps its cookies, follows no redirect by itself and posts the page's form
    /// with its hidden fields, as a click on a button does.
    /// </summary>
    public sealed class Browser : IDisposable
    {
        private readonly string m_BaseUrl;
        private readonly HttpClient m_Http;
        public HttpStatusCode Status;
        public string Location;
        public string Html;
        public byte[] Body;
        private string m_Url;

        public Browser(PortalHost Portal)
        {
            m_BaseUrl = Portal.BaseUrl;
            m_Http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() });
        }

        public Browser Get(string Path) => Answer(Path, m_Http.GetAsync(m_BaseUrl + Path).Result);

        /// <summary>
        /// Posts the current page's form as a browser does: the values of its enabled fields (hidden, text, checked boxes,
        /// selected options), changed by the given ones (a name without '$' or "__" is a control of the page's content,
        /// MainContent; a null value leaves a field out, as an unchecked box), and the button clicked (if any), whose text is its value.
        /// </summary>
        public Browser Post(string Button, params (string Name, string Value)[] Fields) =>
            Answer(m_Url, m_Http.PostAsync(m_BaseUrl + m_Url, new FormUrlEncodedContent(Form(Button, Fields))).Result);

        /// <summary>Posts the current page's form as Post does, with a file chosen in the file field Field.</summary>
        public Browser Upload(string Button, string Field, string FileName, string Content, params (string Name, string Value)[] Fields)
        {
            var form = new MultipartFormDataContent();
            foreach (var (name, value) in Form(Button, Fields))
                form.Add(new StringContent(value), name);
            form.Add(new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes(Content)), Name(Field), FileName);
            return Answer(m_Url, m_Http.PostAsync(m_BaseUrl + m_Url, form).Result);
        }

        private Dictionary<string, string> Form(string Button, (string Name, string Value)[] Fields)
        {
            var form = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(Html, "<input [^>]*>"))
            {
                string type = Attribute(input.Value, "type"), name = Attribute(input.Value, "name");
                if (name != null && Attribute(input.Value, "disabled") == null &&
                    (type == "hidden" || type == "text" || (type == "checkbox" && Attribute(input.Value, "checked") != null)))
                    form[name] = type == "checkbox" ? "on" : Attribute(input.Value, "value") ?? "";
            }
            foreach (Match select in Regex.Matches(Html, "<select([^>]*)>(.*?)</select>", RegexOptions.Singleline))
                if (Attribute(select.Groups[1].Value, "disabled") == null)
                {
                    var options = Regex.Matches(select.Groups[2].Value, "<option [^>]*>");
                    Match chosen = options.FirstOrDefault(o => Attribute(o.Value, "selected") != null) ?? options.FirstOrDefault();
                    form[Attribute(select.Groups[1].Value, "name")] = chosen == null ? "" : Attribute(chosen.Value, "value");
                }
            if (Button != null)
                form[Name(Button)] = Attribute(Regex.Match(Html, "<input [^>]*name=\"" + Regex.Escape(Name(Button)) + "\"[^>]*>").Value, "value");
            foreach (var (name, value) in Fields)
                if (value == null) form.Remove(Name(name));
                else form[Name(name)] = value;
            return form;
        }

        /// <summary>Posts the page back as its script's __doPostBack(Target, Argument) does, with the given fields changed.</summary>
        public Browser PostBack(string Target, string Argument, params (string Name, string Value)[] Fields) =>
            Post(null, Fields.Append(("__EVENTTARGET", Target)).Append(("__EVENTARGUMENT", Argument)).ToArray());

        /// <summary>Clicks the page's link with the given text, which posts the page back with its __doPostBack target and argument.</summary>
        public Browser Click(string Text)
        {
            Match link = Regex.Match(Html, "href=\"javascript:__doPostBack\\(&#39;([^&]*)&#39;,&#39;([^&]*)&#39;\\)\"[^>]*>" + Regex.Escape(Text) + "</a>");
            Assert.True(link.Success, "no link " + Text);
            return PostBack(link.Groups[1].Value, link.Groups[2].Value.Replace("\\\\", "\\"));
        }

        private static string Attribute(string Tag, string Name)
        {
            Match value = Regex.Match(Tag, "\\s" + Name + "=\"([^\"]*)\"");
            return value.Success ? WebUtility.HtmlDecode(value.Groups[1].Value) : null;
        }

        private static string Name(string Field) => Field.Contains('$') || Field.StartsWith("__") ? Field : "ctl00$MainContent$" + Field;

        private Browser Answer(string Url, HttpResponseMessage Response)
        {
            m_Url = Url;
            Status = Response.StatusCode;
            Location = Response.Headers.Location?.OriginalString;
            Body = Response.Content.ReadAsByteArrayAsync().Result;
            Html = System.Text.Encoding.UTF8.GetString(Body);
            return this;
        }

        public void Dispose() => m_Http.Dispose();
    }
}
