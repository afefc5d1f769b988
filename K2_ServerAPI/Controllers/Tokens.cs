/*
 * Issues and checks per-client access tokens held in a static, lock-guarded cache keyed by the
 * client address that GetAllowed returns. GetToken serves HTTP callers, while GetTokenFor and
 * CheckTokenFor serve code that can supply a ConnectionInfo instead of an HttpContext. Each lookup
 * first purges expired entries, then renews a found token or, when allowed, stores a new one
 * through TokenToCache. TokenToCache keeps any unexpired token that another request stored first.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using System.Net;
using MideNex;
using System.Security.Cryptography;
using System.Collections.Specialized;

namespace K2_ServerAPI.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class Tokens : K2ControllerBase
    {
#region Private attributes

    /// <summary>
    /// Shared by all instances, created on the first store and touched only while m_lockTokens is
    /// held. Keys are client address strings, values are K2InternalToken.
    /// </summary>
    private static OrderedDictionary? m_cacheTokens = null;
    private static readonly object m_lockTokens = new object();

#endregion

#region Public methods

        public Tokens(Microsoft.Extensions.Logging.ILogger<ControllerBase> Logger, IOptions<K2SettingsAPI> Settings) : base(Logger, Settings) {}

        /// <summary>
        /// Used outside the MVC pipeline, where HttpContext is null, so address checks depend on
        /// the ConnectionInfo passed to GetTokenFor and CheckTokenFor.
        /// </summary>
        internal Tokens(Microsoft.Extensions.Logging.ILogger Logger, K2SettingsAPI Settings) : base(Logger, Settings) { }

        /// <summary>
        /// Returns the caller's cached token after renewing it, or a new token when none is cached
        /// and CheckValid is not true. It returns an empty string when settings are missing, the
        /// address is not allowed, or CheckValid is true and nothing is cached.
        /// </summary>
        [HttpGet("token")]
        public string GetToken(bool? CheckValid, string RemoteAddress)
        {
            string strRetval = string.Empty;

            if (m_Settings != null && m_Settings.requests != null && m_Settings.requests.Tokens != null)
            {
                IPAddress? scIPAddress = null;
                if (!String.IsNullOrWhiteSpace(RemoteAddress))
                {
                    // A relayed address can only renew an existing token. The value arrives
                    // encrypted; if it does not parse as an IP, GetAllowed falls back to the
                    // connection's own remote address.
                    CheckValid = true; //Ensure not a new token
                    if (!IPAddress.TryParse(K2Crypt.DecryptConfigValue(RemoteAddress, null, m_Logger), out scIPAddress))
                    {
                        scIPAddress = null;
                    }
                }

                // The returned address is the cache key; blank means the token endpoint is not
                // allowed for this caller.
                string sClientAddress = GetAllowed(m_Settings.requests.Tokens.token, "Tokens.token", RemoteIPAddress: scIPAddress);
                if (!String.IsNullOrWhiteSpace(sClientAddress))
                {
                    PurgeTokens();

                    K2InternalToken? scToken = TokenFromCache(sClientAddress);
                    if (scToken == null)
                    {
                        if (CheckValid != true)
                        {
                            scToken = new K2InternalToken();
                            // TokenToCache may swap in a token stored meanwhile by another
                            // request, so the value is read only after that call.
                            TokenToCache(sClientAddress, ref scToken);
                            strRetval = scToken.Token;
                        }
                    }
                    else
                    {
                        scToken.Renew();
                        strRetval = scToken.Token;
                    }
                }
            }

            return strRetval;
        }

        /// <summary>
        /// An existing token is renewed and returned only if APICall also allows the caller. With
        /// ForceNew and a non-blank address, a new token is stored instead; every other case
        /// returns an empty string.
        /// </summary>
        internal string GetTokenFor(K2RequestAPICall APICall, string APIName, ConnectionInfo? ConnInfo = null, bool ForceNew = false)
        {
            if (APICall != null && m_Settings != null && m_Settings.requests != null && m_Settings.requests.Tokens != null)
            {
                // This class stores only non-blank keys, so a blank address finds nothing here and
                // ends with an empty string.
                string sClientAddress = GetAllowed(m_Settings.requests.Tokens.token, "Tokens.token", ConnInfo: ConnInfo);
                
                //purge expired tokens
                PurgeTokens();
                K2InternalToken? scToken = TokenFromCache(sClientAddress);
                if (scToken != null)
                {
                    if (IsAllowed(APICall, APIName, ConnInfo))
                    {
                        //ok & renew
                        scToken.Renew();
                        return scToken.Token;
                    }
                }
                else if (ForceNew && !String.IsNullOrWhiteSpace(sClientAddress))
                {
                    if (IsAllowed(APICall, APIName, ConnInfo))
                    {
                        scToken = new K2InternalToken();
                        TokenToCache(sClientAddress, ref scToken);
                        return scToken.Token;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// True only when Token equals the cached token for the caller's address and APICall allows
        /// the caller. On a match the token is renewed even if IsAllowed then returns false.
        /// </summary>
        internal bool CheckTokenFor(string Token, K2RequestAPICall APICall, string APIName, ConnectionInfo? ConnInfo = null)
        {
            if (!string.IsNullOrWhiteSpace(Token) && APICall != null && m_Settings != null && m_Settings.requests != null && m_Settings.requests.Tokens != null)
            {
                string sClientAddress = GetAllowed(m_Settings.requests.Tokens.token, "Tokens.token", ConnInfo: ConnInfo);
                
                PurgeTokens();
                K2InternalToken? scToken = TokenFromCache(sClientAddress);
                if (scToken != null && Token == scToken.Token)
                {
                    //renew & check
                    scToken.Renew();
                    return IsAllowed(APICall, APIName, ConnInfo);
                }
            }
            return false;
        }

#endregion

#region Private methods

        /// <summary>
        /// The remote address is taken from RemoteIPAddress first, then ConnInfo, then the HTTP
        /// connection, while the local address comes only from ConnInfo or the HTTP connection.
        /// Returns the address that APICall.IsAllowed reports as valid, which serves as the cache
        /// key, or an empty string when the call is refused.
        /// </summary>
        private string GetAllowed(K2RequestAPICall? APICall, string APIName, ConnectionInfo? ConnInfo = null, IPAddress? RemoteIPAddress = null)
        {
            IPAddress? scIPAddress = RemoteIPAddress;
            IPAddress? scLocalIP = null;
            if (ConnInfo != null)
            {
                if (scIPAddress == null) scIPAddress = ConnInfo.RemoteIpAddress;
                scLocalIP = ConnInfo.LocalIpAddress;
            }
            else if (this.HttpContext != null)
            {
                if (scIPAddress == null) scIPAddress = this.HttpContext.Connection.RemoteIpAddress;
                scLocalIP = this.HttpContext.Connection.LocalIpAddress;
            }

            string? sValidAddress;
            if (APICall == null || !APICall.IsAllowed(out sValidAddress, scIPAddress, scLocalIP))
            {
                K2ServiceLog.LogInformation(null, m_Logger, this.GetType().Name, "GetAllowed", K2Translate.apiNotAllowed(APIName));
                return string.Empty;
            }

            K2ServiceLog.LogDebug(null, m_Logger, this.GetType().Name, "GetAllowed", K2Translate.apiAllowed(APIName));
            return sValidAddress;
        }

        /// <summary>
        /// Same check as GetAllowed but without a remote-address override, returning only the
        /// verdict.
        /// </summary>
        private bool IsAllowed(K2RequestAPICall? APICall, string APIName, ConnectionInfo? ConnInfo = null)
        {
            IPAddress? scIPAddress = null;
            IPAddress? scLocalIP = null;
            if (ConnInfo != null)
            {
                scIPAddress = ConnInfo.RemoteIpAddress;
                scLocalIP = ConnInfo.LocalIpAddress;
            }
            else if (this.HttpContext != null)
            {
                scIPAddress = this.HttpContext.Connection.RemoteIpAddress;
                scLocalIP = this.HttpContext.Connection.LocalIpAddress;
            }

            string? sValidAddress;
            if (APICall == null || !APICall.IsAllowed(out sValidAddress, scIPAddress, scLocalIP))
            {
                K2ServiceLog.LogInformation(null, m_Logger, this.GetType().Name, "IsAllowed", K2Translate.apiNotAllowed(APIName));
                return false;
            }

            K2ServiceLog.LogDebug(null, m_Logger, this.GetType().Name, "IsAllowed", K2Translate.apiAllowed(APIName));
            return true;
        }

        private K2InternalToken? TokenFromCache(string Address)
        {
            lock (m_lockTokens)
            if (m_cacheTokens != null)
            {
                // The OrderedDictionary key indexer gives null for an absent key, so a miss
                // returns null rather than throwing.
                return (K2InternalToken)m_cacheTokens[Address];
            }
            return null;
        }

        private void TokenToCache(string Address, ref K2InternalToken Token)
        {
            lock (m_lockTokens)
            {
                if (m_cacheTokens == null)
                {
                    m_cacheTokens = new OrderedDictionary();
                }
                // Checked again under the lock: an unexpired token stored by a concurrent request
                // wins and is handed back through Token, so both callers share it. An expired
                // entry is overwritten.
                K2InternalToken? scCached = (K2InternalToken?)m_cacheTokens[Address];
                if (scCached != null && scCached.Expiry >= DateTime.Now)
                {
                    //a request at the same time made it first
                    Token = scCached;
                }
                else
                {
                    m_cacheTokens[Address] = Token;
                }
            }
        }

        private void PurgeTokens()
        {
            lock (m_lockTokens)
            if (m_cacheTokens != null && m_cacheTokens.Count > 0)
            {
                // Expired keys are collected first, because removing entries while enumerating
                // Keys would invalidate the enumerator.
                System.Collections.ArrayList scToRemove = new System.Collections.ArrayList();

                foreach (string sAddress in m_cacheTokens.Keys)
                {
                    K2InternalToken? scToken = (K2InternalToken?)m_cacheTokens[sAddress];
                    // A token whose Expiry equals the current time is kept; only expiries strictly
                    // in the past are removed.
                    if (scToken != null && scToken.Expiry < DateTime.Now)
                    {
                        scToRemove.Add(sAddress);
                    }
                }

                foreach (string sTokenKey in scToRemove)
                {
                    m_cacheTokens.Remove(sTokenKey);
                }
            }
        }

#endregion
    }
}
