/*
 * Serves a GET endpoint that always answers true. When called with From=AOsetup2C, it also seeds a
 * per-installation customsettings JSON file with base URLs for this API and a sibling K2 server
 * API. Both URLs come from the incoming request URL, and the install layout found on disk chooses
 * the file and URL segments. Existing entries are kept unless Force is true, in which case they
 * are replaced.
 */
using MideNex;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using UPData;

using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace UP_OnLineAPI.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class Ping : UPControllerBase
    {
        /// <summary>
        /// Passes the logger and API settings to the base controller; the m_Logger used below comes
        /// from there.
        /// </summary>
        public Ping(ILogger<ControllerBase> Logger, IOptions<UPSettingsAPI> Settings) : base(Logger, Settings)
        {
        }

        /// <summary>
        /// Combined with the class route, this answers GET api/Ping/ping.
        /// </summary>
        [HttpGet("ping")]
        public bool DoPing(string From, bool? Force)
        {
            // Any other From value skips all file work and just returns true.
            if (From == "AOsetup2C")
            {
                var strHostName = Dns.GetHostName();
                var strBaseUrl = Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(this.Request).Replace("localhost", strHostName).Replace(Force != null ? "/api/Ping/ping?From=AOsetup2C&Force=" + (Force.Value ? bool.TrueString.ToLower() : bool.FalseString.ToLower()) : "/api/Ping/ping?From=AOsetup2C", "/");
                K2ServiceLog.LogWarning(null, m_Logger, this.GetType().Name, "DoPing", strBaseUrl);
                // Drops the application subfolder from the base directory and treats an
                // Installation.ver file in the remaining root as marking the Plus layout.
                bool bIsPlusAppServer =
                    System.IO.File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory.Replace("\\Applications\\CyneTra\\"
                        + "UP_OnLine\\UP_OnLineAPI", ""), "Installation.ver"));
                var strK2ServerAPI = strBaseUrl.Replace(bIsPlusAppServer ? "/UP_OnLineAPI/"
                    : "/MagoWeb_UP_OnLineAPI/", bIsPlusAppServer ? "/K2_ServerAPI/" : "/MagoWeb_K2_ServerAPI/");
                // If the expected segment is absent, the URL is unchanged and the settings file is
                // left untouched.
                if (strK2ServerAPI != strBaseUrl)
                {
                    var jsonObject = default(JsonNode);
                    string strCustomFilePath = string.Empty;
                    string strCustomJson = string.Empty;
                    string strSettingsPath;
                    if (bIsPlusAppServer)
                    {
                        strSettingsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "customsettings.json");
                        // Maps the install path to the shared custom folder. Example:
                        // ...\Standard\...\UP_OnLine\UP_OnLineAPI\customsettings.json becomes
                        // ...\Custom\Companies\AllCompanies\...\UP_OnLine\Files\Others\AllUsers\customsettings.json.
                        strCustomFilePath = strSettingsPath
                            .Replace("\\Standard\\", "\\Custom\\Companies\\AllCompanies\\")
                            .Replace("\\UP_OnLine\\UP_OnLineAPI\\", "\\UP_OnLine\\Files\\Others\\AllUsers\\");
                    }
                    else
                    {
                        strSettingsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory
                            , "customsettings_MagoWebCustom.json");
                        strCustomFilePath = strSettingsPath.Replace(
                            "\\UP_OnLine\\UP_OnLineAPI\\", "\\UP_OnLine\\Files\\Others\\");
                    }
                    // Creates the file with an empty settings object so the read below always has
                    // something to parse.
                    if (!System.IO.File.Exists(strCustomFilePath))
                        System.IO.File.WriteAllText(strCustomFilePath, "{\"settings\":{}}");
                    using (StreamReader oStreamReader = new StreamReader(strCustomFilePath))
                    {
                        strCustomJson = oStreamReader.ReadToEnd();
                        jsonObject = JsonNode.Parse(strCustomJson);
                        // A file holding the JSON literal null parses to null, and then nothing is
                        // edited or written.
                        if (jsonObject != null)
                        {
                            var jsonSettings = jsonObject["settings"];
                            // Without a top-level settings object, no keys are added, but the
                            // parsed JSON is still rewritten below.
                            if (jsonSettings != null)
                            {
                                if (jsonSettings["K2_Server"] != null)
                                {
                                    // With Force true, the old entry is removed so the next block
                                    // re-adds it with the freshly computed URL; otherwise the
                                    // existing value is kept.
                                    if (Force != null && Force.Value) jsonSettings.AsObject().Remove("K2_Server");
                                }
                                if (jsonSettings["K2_Server"] == null)
                                {
                                    JsonObject jsonK2_Server = new JsonObject
                                    {
                                        { "baseurl", strK2ServerAPI },
                                    };
                                    jsonSettings.AsObject().Add("K2_Server", jsonK2_Server);
                                }
                                if (jsonSettings["UP_OnLine"] != null)
                                {
                                    if (Force != null && Force.Value) jsonSettings.AsObject().Remove("UP_OnLine");
                                }
                                if (jsonSettings["UP_OnLine"] == null)
                                {
                                    JsonObject jsonUP_OnLine = new JsonObject
                                    {
                                        { "baseurl", strBaseUrl },
                                    };
                                    jsonSettings.AsObject().Add("UP_OnLine", jsonUP_OnLine);
                                }
                                if (bIsPlusAppServer)
                                {
                                    var sbSpeedUPOnLineComponents = new StringBuilder(100);
                                    // The bracketed port token is written literally into the URL,
                                    // not filled in here.
                                    sbSpeedUPOnLineComponents.AppendFormat(
                                        "http://{0}:[TaskBuilderPort]/CyneTra.UP_OnLine.Components/UP_OnLineComponents"
                                        , strHostName);
                                    if (jsonSettings["SpeedUPOnLineComponents"] != null)
                                    {
                                        if (Force != null && Force.Value)
                                            jsonSettings.AsObject().Remove("SpeedUPOnLineComponents");
                                    }
                                    if (jsonSettings["SpeedUPOnLineComponents"] == null)
                                    {
                                        JsonObject jsonUP_OnLineComponents = new JsonObject
                                        {
                                            { "baseurl", sbSpeedUPOnLineComponents.ToString() }
                                        };
                                        jsonSettings.AsObject().Add("SpeedUPOnLineComponents"
                                            , jsonUP_OnLineComponents);
                                    }
                                }
                                else
                                {
                                    //MagoWeb doesn't need SpeedUPOnLineComponents.
                                    if (jsonSettings["SpeedUPOnLineComponents"] != null)
                                    {
                                        // In the non-Plus layout this key is removed whether or
                                        // not Force is set.
                                        jsonSettings.AsObject().Remove("SpeedUPOnLineComponents");
                                    }
                                }
                            }
                        }
                    }
                    if (jsonObject != null)
                    {
                        // Writes indented JSON and leaves out null-valued properties.
                        strCustomJson = jsonObject.ToJsonString(new JsonSerializerOptions
                        {
                            WriteIndented = true, DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
                        });
                        // Runs only after the reader has been disposed, since opening a writer on
                        // a file the reader still holds would fail. Passing false overwrites the
                        // file rather than appending.
                        using (StreamWriter oStreamWriter = new StreamWriter(strCustomFilePath, false))
                        {
                            oStreamWriter.Write(strCustomJson);
                        }
                    }
                }
            }
            // The result does not reflect whether the settings file was updated; any exception
            // above propagates instead.
            return true;
        }
    }
}
