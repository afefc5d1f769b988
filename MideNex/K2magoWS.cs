using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.Extensions.Logging;
using MideNex;

namespace K2magoWS
{
    /// <summary>
    /// Client of the Mago LockManager web service (SOAP 1.1, namespace http://alrorel.it/LockManager/).
    /// </summary>
    public class M4GOLockManager
    {
        private const string Namespace = "http://alrorel.it/LockManager/";

        private readonly string m_CallerName;
        private readonly string m_RequestId;
        private readonly K2WebService m_LockManager;
        private readonly K2ServiceLog m_ServiceLog;
        private readonly ILogger m_Logger;

        public M4GOLockManager(string CallerName, string RequestId, K2WebService LockManager, K2ServiceLog ServiceLog, ILogger Logger)
        {
            m_CallerName = CallerName;
            m_RequestId = RequestId;
            m_LockManager = LockManager;
            m_ServiceLog = ServiceLog;
            m_Logger = Logger;
        }

        /// <summary>
        /// Returns the locks that the lock manager holds on the companies' databases.
        /// </summary>
        /// <param name="Companies">The companies, with their SQL settings in clear.</param>
        /// <param name="User">Only the locks of this user, when given.</param>
        /// <param name="Table">Only the locks of this table, when given.</param>
        /// <returns>The locks found.</returns>
        public IEnumerable<K2Lock> Enum(IEnumerable<K2Company> Companies, string User, string Table)
        {
            List<K2Lock> locks = new List<K2Lock>();
            Uri url = m_LockManager != null ? m_LockManager.Url() : null;
            if (url == null || Companies == null) return locks;

            using HttpClient client = new HttpClient();
            client.Timeout = m_LockManager.Timeout(5);
            foreach (K2Company company in Companies)
            {
                string body = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                              "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
                              "<EnumLocks xmlns=\"" + Namespace + "\"><companyDBName>" + SecurityElement.Escape(company.database) + "</companyDBName></EnumLocks>" +
                              "</soap:Body></soap:Envelope>";
                StringContent content = new StringContent(body, Encoding.UTF8, "text/xml");
                content.Headers.Add("SOAPAction", "\"" + Namespace + "EnumLocks\"");
                try
                {
                    Task<HttpResponseMessage> response = client.PostAsync(url, content);
                    response.ConfigureAwait(false);
                    response.Wait();
                    if (!response.Result.IsSuccessStatusCode)
                    {
                        K2ServiceLog.LogAPINotCompleted(m_ServiceLog, m_Logger, nameof(M4GOLockManager), m_CallerName, response.Result, url.ToString(), Namespace);
                        continue;
                    }
                    Task<string> text = response.Result.Content.ReadAsStringAsync();
                    text.ConfigureAwait(false);
                    text.Wait();

                    XmlDocument xml = new XmlDocument();
                    xml.XmlResolver = null;
                    xml.LoadXml(text.Result);
                    foreach (XmlElement entry in xml.GetElementsByTagName("LockEntry", Namespace))
                    {
                        K2Lock lck = new K2Lock
                        {
                            company = company.company,
                            user = Child(entry, "user"),
                            process = Child(entry, "process"),
                            table = Child(entry, "table"),
                            tbtoken = Child(entry, "tbtoken"),
                            address = Child(entry, "address"),
                            key = Child(entry, "key")
                        };
                        string date = Child(entry, "date");
                        if (!string.IsNullOrWhiteSpace(date))
                            lck.date = DateTime.Parse(date, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);

                        if ((string.IsNullOrWhiteSpace(User) || string.Compare(lck.user, User, true) == 0) &&
                            (string.IsNullOrWhiteSpace(Table) || string.Compare(lck.table, Table, true) == 0))
                            locks.Add(lck);
                    }
                }
                catch (Exception ex)
                {
                    K2ServiceLog.LogError(m_ServiceLog, m_Logger, nameof(M4GOLockManager), m_CallerName, K2Translate.lockmanagerNotAlive(url.ToString()) + " " + m_RequestId);
                    K2ServiceLog.LogException(m_ServiceLog, m_Logger, nameof(M4GOLockManager), m_CallerName, ex);
                }
            }
            return locks;
        }

        private static string Child(XmlElement Entry, string Name)
        {
            XmlNodeList nodes = Entry.GetElementsByTagName(Name, Namespace);
            return nodes.Count > 0 ? nodes[0].InnerText : null;
        }
    }
}
