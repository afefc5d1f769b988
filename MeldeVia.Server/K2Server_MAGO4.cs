/*
 * Server variant that reports itself as M4GO and reads user information from a local HTTP API.
 * GetUser requests the user list as JSON, decrypts every entry with the token it is given and
 * returns it; on a failed status or an exception it returns null and leaves the reason in
 * LastErrorMsg. CheckConfiguration only leaves a message in LastErrorMsg.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Script.Serialization;
using System.Threading.Tasks;

namespace MeldeVia.Server
{
    public class K2Server_MAGO4 : K2Server
    {
        public override bool IsM4GO()
        {
            return true;
        }

        /// <summary>
        /// Token is an out argument filled by the base constructor, which also receives true as the
        /// M4GO flag.
        /// </summary>
        public K2Server_MAGO4(string MAGOHost, string MAGOInstance, int TimeoutMinutes, out string Token)
            : base(MAGOHost, MAGOInstance, true, TimeoutMinutes, out Token)
        {

        }


        public async override Task<IEnumerable<K2Info>> GetUser(string Token)
        {
            IEnumerable<K2Info> users = null;

            // Cleared first so that afterwards the message describes only this call.
            base.LastErrorMsg = String.Empty;

            using HttpClient client = new HttpClient();
            client.BaseAddress = localAPI;
            client.Timeout = base.Timeout;

            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            try
            {
                // The relative path is resolved against localAPI, and the request is bounded by
                // the base class Timeout.
                HttpResponseMessage response = await client.GetAsync("api/LocalConfig/user").ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    string result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    JavaScriptSerializer js = new JavaScriptSerializer();
                    users = js.Deserialize<IEnumerable<K2Info>>(result);
                    // The same Token passed in serves as the decryption key for each name and
                    // value.
                    foreach (K2Info info in users)
                        K2Info.Decrypt(info, Token);
                    return users;
                }
                else
                {
                    LastErrorMsg += client.BaseAddress.ToString() + "api/LocalConfig/user not completed with status: " + response.StatusCode.ToString() + "!\r\n";
                }
            }
            catch (Exception e)
            {
                // Both the exception message and its inner exception message are appended, each on
                // its own line.
                LastErrorMsg += e.Message + "\r\n";
                if (e.InnerException != null)
                    LastErrorMsg += e.InnerException.Message + "\r\n";
            }

            return null;
        }

        public override Task<string> CheckConfiguration(string ConfigurationXml, string UserXml, string ApplicationsFolder)
        {
            base.LastErrorMsg = "MAGO4 verify configurations using a windows servcie!";
            return null;
        }
    }
}
