/*
 * Provides two blocking HTTP GET calls against a K2_Server web service. Refresh reads a plain-text
 * token from api/Tokens/token. GetRemoteAPI reads an encrypted base URL from
 * api/LocalConfig/remoteapi, decrypts it with a token such as the one Refresh returns, and wraps
 * it in a new K2WebService. Each method builds its own HttpClient from K2Server.Url(null, null)
 * and K2Server.Timeout(5) and waits on each task synchronously. Neither method throws to the
 * caller: a failure is logged and reported as false or null.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace MideNex
{
    /// <summary>
    /// Queries tokens and the remote API settings from a K2_Server.
    /// </summary>
    public static class K2Token
    {
        /// <summary>
        /// Query a token from a K2_Server
        /// </summary>
        /// <param name="K2Server">The K2_Server references.</param>
        /// <param name="Token">On output, the encrypted token returned from the K2_SERVER API.</param>
        /// <param name="ServiceLog">The caller service log path.</param>
        /// <param name="Logger">The caller logger.</param>
        /// <returns>True if the token is correctly returned.</returns>
        public static bool Refresh(K2WebService K2Server, out string Token, K2ServiceLog ServiceLog, ILogger Logger)
        {
            // The out parameter must be assigned on every path, so a false result always leaves
            // Token as an empty string.
            Token = string.Empty;

            // A null server skips the request and reaches return false without logging anything.
            if (K2Server != null)
            {
                using HttpClient httpClient = new HttpClient();
                httpClient.BaseAddress = K2Server.Url(null, null);
                httpClient.Timeout = K2Server.Timeout(5);
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("text/plain"));

                try
                {
                    Task<HttpResponseMessage> httpRequest = httpClient.GetAsync("api/Tokens/token");
                    httpRequest.ConfigureAwait(false);
                    // Wait blocks the calling thread until the response arrives. A transport error
                    // or a timeout surfaces here as an AggregateException, which the catch below
                    // logs.
                    httpRequest.Wait();

                    if (httpRequest.Result.IsSuccessStatusCode)
                    {
                        var responseContent = httpRequest.Result.Content.ReadAsStringAsync();
                        responseContent.ConfigureAwait(false);
                        responseContent.Wait();

                        // A successful status with a blank body still ends in false, and nothing
                        // is logged for this case.
                        if (!string.IsNullOrWhiteSpace(responseContent.Result))
                        {
                            Token = responseContent.Result;

                            return true;
                        }
                    }
                    else
                    {
                        // A non-success status is logged together with the request URL, built from
                        // the base address plus the relative path. Control then falls through to
                        // return false.
                        K2ServiceLog.LogAPINotCompleted(ServiceLog, Logger, nameof(K2Token), nameof(K2Token.Refresh), httpRequest.Result, httpClient.BaseAddress.ToString() + "api/Tokens/token", null);
                    }
                }
                catch (Exception ex)
                {
                    K2ServiceLog.LogException(ServiceLog, Logger, nameof(K2Token), nameof(K2Token.Refresh), ex);
                }
            }

            return false;
        }
        /// <summary>
        /// Query the remote API data base.
        /// </summary>
        /// <param name="K2Server">A reference to the K2_Server WebService object.</param>
        /// <param name="Token">The key needed for decryption.</param>
        /// <param name="ServiceLog">The caller service log path.</param>
        /// <param name="Logger">The caller logger.</param>
        /// <returns>An instance of a K2WebService object.</returns>
        public static K2WebService GetRemoteAPI(K2WebService K2Server, string Token, K2ServiceLog ServiceLog, ILogger Logger)
        {
            // With a null server the method returns null without logging.
            if (K2Server != null)
            {
                using HttpClient httpClient = new HttpClient();
                httpClient.BaseAddress = K2Server.Url(null, null);
                httpClient.Timeout = K2Server.Timeout(5);
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("text/plain"));

                try
                {
                    Task<HttpResponseMessage> httpRequest = httpClient.GetAsync("api/LocalConfig/remoteapi");
                    httpRequest.ConfigureAwait(false);
                    httpRequest.Wait();

                    // Only a success status leads to decryption. Any other status is logged below.
                    if (httpRequest.Result.IsSuccessStatusCode)
                    {
                        var responseContent = httpRequest.Result.Content.ReadAsStringAsync();
                        responseContent.ConfigureAwait(false);
                        responseContent.Wait();

                        if (!string.IsNullOrWhiteSpace(responseContent.Result))
                        {
                            // If the token is null, Token.Replace throws and the catch returns
                            // null. If decryption fails, DecryptString logs the error and returns
                            // an empty string, so this object is still returned, with an empty
                            // baseurl.
                            return new K2WebService()
                            {
                                baseurl = K2Crypt.DecryptString(responseContent.Result, Token.Replace("-", ""), ServiceLog, Logger),
                                timeoutminutes = 10
                            };
                        }
                    }
                    else
                    {
                        K2ServiceLog.LogAPINotCompleted(ServiceLog, Logger, nameof(K2Token), nameof(K2Token.GetRemoteAPI), httpRequest.Result, httpClient.BaseAddress.ToString() + "api/LocalConfig/remoteapi", null);
                    }
                }
                catch (Exception ex)
                {
                    K2ServiceLog.LogException(ServiceLog, Logger, nameof(K2Token), nameof(K2Token.GetRemoteAPI), ex);
                }
            }

            // Null covers these cases: a null server, a non-success status, a blank body, or any
            // exception.
            return null;
        }
    }
}
