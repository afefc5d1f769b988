/*
 * Exposes SOAP methods that fetch a licence as XML and then fill in its derived codes.
 * getLicenceData asks MagoWrapper.GetData for the "webLicenceXML" report, which takes a name/value
 * parameter set. It parses the XML text embedded in the report's xmlData element and passes that
 * document to addACCodes. addACCodes serialises the licence and its CodeB codes to JSON, sends
 * them by GET to the URL in the "CodesJSON" app setting, and writes the returned CodeA and CodeC
 * values back into the same document. The nested data-contract classes define the JSON request and
 * response shapes.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Services;
using System.Net;
using System.Web.Configuration;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Xml;

/// <summary>
/// Descrizione di riepilogo per LicenceServices
/// </summary>
[WebService(Namespace = "http://www.licences.example/QR_Licences")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public class LicenceServices : System.Web.Services.WebService
{

    public LicenceServices()
    {
    }
    //'*LICENSES****************
    [WebMethod]
    public XmlDocument getLicenceData(String licenceCode, String licenceName, String PipeSeparedBCodes)
    {
        System.Collections.Specialized.NameValueCollection _parameters = new System.Collections.Specialized.NameValueCollection();
        _parameters.Add("AskLicence", licenceCode);
        _parameters.Add("AskName", licenceName);
        // A null or whitespace filter is sent as an empty string, so getAllLicenceData's null
        // reaches the report as "".
        _parameters.Add("AskBCodes", !string.IsNullOrWhiteSpace(PipeSeparedBCodes) ? PipeSeparedBCodes : "");
        // The "s" pattern with invariant culture gives yyyy-MM-ddTHH:mm:ss regardless of the
        // server's culture settings.
        _parameters.Add("AskItemsDate", DateTime.Now.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo));

        int nRet;
        int nTaskBuilderPort;

        XmlDocument licenceXMLRetVal = MagoWrapper.GetData(
        "webAdmin",
        "webAdmin",
        "",
        "",
        "webLicenceXML", //nome ReportId
        _parameters,
        out nRet,
        out nTaskBuilderPort,
        null);
        // A nonzero status from GetData means the report call failed, and the caller gets null.
        if (nRet != 0)
        {
            return null;
        }
        // A zero status alone is not enough; a non-positive port also falls through to the final
        // null.
        if (nRet == 0 && nTaskBuilderPort > 0)
        {
            if (licenceXMLRetVal != null)
            {
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(licenceXMLRetVal.NameTable);
                nsmgr.AddNamespace("maxs", "http://www.alrorel.it/Schema/2004/Smart/QR/QR_Licences/AllUsers/webLicenceXML.xsd");
                // The prefix must be bound through nsmgr because the report elements live in a
                // namespace. The xmlData node carries the licence as escaped XML text, which is
                // parsed on the next lines.
                XmlNode rootReportData = licenceXMLRetVal.DocumentElement.SelectSingleNode("maxs:ReportData/maxs:xmlData", nsmgr);
                if (rootReportData != null && rootReportData.InnerText != "")
                {
                    XmlDocument xmlLicence = new XmlDocument();
                    xmlLicence.LoadXml(rootReportData.InnerText);
                    String referredBCodes;
                    // The pipe-joined B-code list is not used here; only the completed document is
                    // returned.
                    XmlDocument xmlLicenceCompleted = addACCodes(xmlLicence, out referredBCodes);
                    return xmlLicenceCompleted;
                }
            }
        }
        return null;
    }
    [WebMethod]
    public XmlDocument getAllLicenceData(String licenceCode, String licenceName)
    {
        return getLicenceData(licenceCode, licenceName, null);
    }

    [WebMethod]
    public XmlDocument addACCodes(XmlDocument xmlLicence, out String ReferredBCodes)
    {
        // This is built as a pipe-joined list of Code attributes in document order, e.g. codes B1
        // and B2 give "B1|B2".
        ReferredBCodes = string.Empty;

        JSONlic jsonLic = new JSONlic();
        jsonLic.licenseData = xmlLicence.OuterXml;

        // A licence without a Codes element skips the lookup entirely and ends at the final null.
        if (xmlLicence.DocumentElement["Codes"] != null)
        {
            // GetElementsByTagName matches CodeB elements at any depth under Codes, not only
            // direct children.
            XmlNodeList codesBList = xmlLicence.DocumentElement["Codes"].GetElementsByTagName("CodeB");

            // The array has one slot per CodeB element, so a CodeB without a Code attribute still
            // sends an entry with a null code.
            jsonLic.bCodes = new JSONcode[codesBList.Count];
            for (int i = 0; i < codesBList.Count; i++)
            {

                jsonLic.bCodes[i] = new JSONcode();
                if (codesBList[i].Attributes["Code"] != null)
                {
                    if (string.IsNullOrWhiteSpace(ReferredBCodes))
                        ReferredBCodes = codesBList[i].Attributes["Code"].Value;
                    else
                        ReferredBCodes = ReferredBCodes + "|" + codesBList[i].Attributes["Code"].Value;
                    jsonLic.bCodes[i].code = codesBList[i].Attributes["Code"].Value;
                }
            }

            MemoryStream ms = new MemoryStream();
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(JSONlic));

            ser.WriteObject(ms, jsonLic);
            // The stream must be rewound after writing, or the reader would start at the end and
            // read nothing.
            ms.Seek(0, SeekOrigin.Begin);
            StreamReader sr = new StreamReader(ms);
            string json = sr.ReadToEnd();

            // The whole JSON payload is URL-escaped into the "data" query parameter of a GET
            // request.
            HttpWebRequest jsonWReq = (HttpWebRequest)WebRequest.Create(WebConfigurationManager.AppSettings["CodesJSON"] + "?data=" + Uri.EscapeDataString(json));
            HttpWebResponse jsonWResponse = (HttpWebResponse)jsonWReq.GetResponse();
            // Only a 200 response is processed; any other status leads to null.
            if (jsonWResponse.StatusCode == HttpStatusCode.OK)
            {
                StreamReader srRes = new StreamReader(jsonWResponse.GetResponseStream());
                string jsonRes = srRes.ReadToEnd();

                MemoryStream msRes = new MemoryStream(Encoding.ASCII.GetBytes(jsonRes));
                DataContractJsonSerializer serRes = new DataContractJsonSerializer(typeof(JSONresult));
                try
                {
                    JSONresult jsonResult = (JSONresult)serRes.ReadObject(msRes);
                    // CodeA is overwritten only when the element exists and the service supplied a
                    // value.
                    if (xmlLicence.DocumentElement["CodeA"] != null && jsonResult.result.codea != null)
                        xmlLicence.DocumentElement["CodeA"].InnerText = jsonResult.result.codea;
                    if (jsonResult.result.ccodes != null)
                    {
                        for (int i = 0; i < codesBList.Count; i++)
                        {
                            if (codesBList[i]["CodeC"] != null)
                            {
                                for (int j = 0; j < jsonResult.result.ccodes.Length; j++)
                                {
                                    // Every ccode entry whose bcode matches this CodeB's Code
                                    // overwrites CodeC, so the last match wins.
                                    if (jsonResult.result.ccodes[j].bcode != null && codesBList[i].Attributes["Code"] != null && jsonResult.result.ccodes[j].bcode == codesBList[i].Attributes["Code"].Value)
                                        codesBList[i]["CodeC"].InnerText = jsonResult.result.ccodes[j].ccode;
                                }
                            }
                        }
                    }
                    // The input document is modified in place and returned, not copied.
                    return xmlLicence;
                }
                catch (Exception e)
                {
                    // A JSON parse failure is swallowed here, and the method falls through to
                    // return null.
                    jsonRes = e.Message;
                }
            }
        }

        return null;
    }
    [DataContract]
    public class JSONcode
    {
        [DataMember(Order = 1)]
        public string code;

    }
    /// <summary>
    /// This is the request body: the licence XML as a string plus one entry per CodeB. Order fixes
    /// the member sequence in the JSON.
    /// </summary>
    [DataContract]
    public class JSONlic
    {
        [DataMember(Order = 1)]
        public string licenseData;
        [DataMember(Order = 2)]
        public JSONcode[] bCodes;
    }
    [DataContract]
    public class JSONCcode
    {
        [DataMember(Order = 1)]
        public string bcode;
        [DataMember(Order = 2)]
        public string ccode;
    }
    [DataContract]
    public class JSONcodes
    {
        [DataMember(Order = 1)]
        public string codea;
        [DataMember(Order = 2)]
        public JSONCcode[] ccodes;
    }
    /// <summary>
    /// This is the expected response shape:
    /// {"result":{"codea":…,"ccodes":[{"bcode":…,"ccode":…}]}}.
    /// </summary>
    [DataContract]
    public class JSONresult
    {
        [DataMember(Order = 1)]
        public JSONcodes result;
    }
}
