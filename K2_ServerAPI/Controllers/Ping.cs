/*
 * Serves a ping endpoint that always answers true and, for one specific From value, writes service
 * base URLs into a custom JSON settings file. The request URL is turned into a base URL, and the
 * install layout is detected by the presence of Installation.ver. Only when the URL path matches
 * that layout is the custom file located, created if absent, parsed, edited and rewritten.
 * Existing entries are kept unless the settings node was missing or Force is true, in which case
 * they are removed and rebuilt from the current URL.
 */
using MideNex;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using System.IO;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Serialization;

namespace K2_ServerAPI.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class Ping : K2ControllerBase
    {
        public Ping(ILogger<ControllerBase> Logger, IOptions<K2SettingsAPI> Settings) : base(Logger, Settings)
        {

        }
        [HttpGet("ping")]
        public bool DoPing(string? From, bool? Force)
        {
            // Any other From value, including null, skips all file work.
            if (From == "AOsetup2C")
            {
                string machineName = System.Net.Dns.GetHostName();
                string baseurl = UriHelper.BuildAbsolute(Request.Scheme, Request.Host, Request.PathBase, Request.Path).Replace("localhost", machineName).Replace("/api/Ping/ping", "/");
                K2ServiceLog.LogWarning(null, m_Logger, GetType().Name, nameof(DoPing), baseurl);
                // The standard layout is detected by stripping the install subpath from the base
                // directory and checking for Installation.ver in what remains.
                bool isStandard = System.IO.File.Exists(
                                Path.Combine(
                                        AppDomain.CurrentDomain.BaseDirectory.Replace("\\Applications\\ResKit2C\\K2_Server\\K2_ServerAPI", ""),
                                        "Installation.ver"));
                // Proceeds only when the URL's application segment matches the detected layout; a
                // mismatch leaves files untouched and still returns true.
                if
                    ((isStandard && baseurl.IndexOf("/K2_ServerAPI/") != -1)
                    ||
                    (!isStandard && baseurl.IndexOf("/MagoWeb_K2_ServerAPI/") != -1))
                {
                    // customsettings.json
                    JsonNode? nodeRoot = null;
                    string json = string.Empty;
                    string filepath, filepathCustom;
                    if (isStandard)
                    {
                        filepath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "customsettings.json");
                        // The custom file path is the binaries path with its Standard and
                        // K2_ServerAPI segments rewritten; if neither segment is present the path
                        // is unchanged and the file beside the binaries is used.
                        filepathCustom = filepath
                            .Replace("\\Standard\\", "\\Custom\\Companies\\AllCompanies\\")
                            .Replace("\\K2_Server\\K2_ServerAPI\\", "\\K2_Server\\Files\\Others\\AllUsers\\");
                    }
                    else
                    {
                        filepath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "customsettings_MagoWebCustom.json");
                        filepathCustom = filepath
                            .Replace("\\K2_Server\\K2_ServerAPI\\", "\\K2_Server\\Files\\Others\\");
                    }
                    // A missing file is seeded with an empty settings object so that parsing finds
                    // a settings node to edit.
                    if (!System.IO.File.Exists(filepathCustom))
                        System.IO.File.WriteAllText(filepathCustom, "{\"settings\":{}}");
                    using (StreamReader r = new StreamReader(filepathCustom))
                    {
                        json = r.ReadToEnd();
                        // If parsing yields null, nothing is edited and the file is not rewritten
                        // below.
                        nodeRoot = JsonNode.Parse(json);
                        if (nodeRoot != null)
                        {
                            JsonNode? nodeJSON0 = nodeRoot["settings"];
                            // Rebuilding is forced when settings was absent or Force is true; a
                            // null Force counts as false.
                            bool removeAndReadd = nodeJSON0 == null || (Force == null ? false : Force.Value);
                            if (nodeJSON0 == null)
                            {
                                nodeJSON0 = new JsonObject();
                                nodeRoot.AsObject().Add("settings", nodeJSON0);
                            }
                            if (nodeJSON0 != null)
                            {
                                // Removing first lets the next check re-add the entry with the
                                // current baseurl; without a forced rebuild an existing entry is
                                // left as it is.
                                if (removeAndReadd && nodeJSON0["K2_Server"] != null)
                                {
                                    nodeJSON0.AsObject().Remove("K2_Server");
                                }
                                if (nodeJSON0["K2_Server"] == null)
                                {
                                    JsonObject node0 = new JsonObject();
                                    node0.Add("baseurl", baseurl);
                                    nodeJSON0.AsObject().Add("K2_Server", node0);
                                }
                                if (isStandard)
                                {
                                    string LoginManager = baseurl.Replace("/K2_ServerAPI/", "/LoginManager/LoginManager.asmx");
                                    string TbServices = baseurl.Replace("/K2_ServerAPI/", "/TbServices/TbServices.asmx");
                                    string LockManager = baseurl.Replace("/K2_ServerAPI/", "/LockManager/LockManager.asmx");
                                    // Each of the three service entries follows the same
                                    // remove-then-add-if-missing pattern as K2_Server.
                                    if (removeAndReadd && nodeJSON0["M4GOLoginManager"] != null)
                                    {
                                        nodeJSON0.AsObject().Remove("M4GOLoginManager");
                                    }
                                    if (nodeJSON0["M4GOLoginManager"] == null)
                                    {
                                        JsonObject node0 = new JsonObject();
                                        node0.Add("baseurl", LoginManager);
                                        nodeJSON0.AsObject().Add("M4GOLoginManager", node0);
                                    }
                                    if (removeAndReadd && nodeJSON0["M4GOTbServices"] != null)
                                    {
                                        nodeJSON0.AsObject().Remove("M4GOTbServices");
                                    }
                                    if (nodeJSON0["M4GOTbServices"] == null)
                                    {
                                        JsonObject node0 = new JsonObject();
                                        node0.Add("baseurl", TbServices);
                                        nodeJSON0.AsObject().Add("M4GOTbServices", node0);
                                    }
                                    if (removeAndReadd && nodeJSON0["M4GOLockManager"] != null)
                                    {
                                        nodeJSON0.AsObject().Remove("M4GOLockManager");
                                    }
                                    if (nodeJSON0["M4GOLockManager"] == null)
                                    {
                                        JsonObject node0 = new JsonObject();
                                        node0.Add("baseurl", LockManager);
                                        nodeJSON0.AsObject().Add("M4GOLockManager", node0);
                                    }
                                }
                                else
                                {
                                    // Outside the standard layout these entries are removed
                                    // whatever the value of Force.
                                    if (nodeJSON0["M4GOLoginManager"] != null)
                                    {
                                        nodeJSON0.AsObject().Remove("M4GOLoginManager");
                                    }
                                    if (nodeJSON0["M4GOTbServices"] != null)
                                    {
                                        nodeJSON0.AsObject().Remove("M4GOTbServices");
                                    }
                                    if (nodeJSON0["M4GOLockManager"] != null)
                                    {
                                        nodeJSON0.AsObject().Remove("M4GOLockManager");
                                    }
                                }
                            }
                        }
                    }
                    // Writing happens after the reader's using block has closed, since the same
                    // file is reopened here; passing false to StreamWriter overwrites the old
                    // content, and the output is indented with null values omitted.
                    if (nodeRoot != null)
                    {
                        json = nodeRoot.ToJsonString(new JsonSerializerOptions { WriteIndented = true, DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull });
                        using (StreamWriter r = new StreamWriter(filepathCustom, false))
                        {
                            r.Write(json);
                        }
                    }
                }
            }
            // True is returned whether or not any settings were written.
            return true;
        }
    }
}
