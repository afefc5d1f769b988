/*
 * Holds client settings for a web service and its request endpoints as JSON-serialisable classes
 * nested in a tree. K2WebService carries scalar options and a user list, K2Requests groups six API
 * sections, and the sections defined here hold K2RequestAPICall entries. Every class follows one
 * pattern: IsNull reports an object with nothing set, Merge layers another instance over this one
 * by writing only values that are present, and the copy constructor is Merge onto a blank
 * instance. ToBeSaved walks the tree level by level with three parallel inputs (a reference, the
 * settings and a current value) and builds a new object. It returns null when nothing is left and
 * sets m_SameAsReference from the leaves upward, so a parent knows whether its whole subtree
 * matched the reference. The bChanged flag is passed by ref through every nested call, and these
 * classes only pass it down.
 */
using System;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO.Compression;
using static Newtonsoft.Json.JsonConvert;

namespace MeldeVia.Server
{
    /// <summary>
    /// Connection options for a web service plus an ordered list of logins. Nullable scalars keep
    /// an unset option distinct from false or zero, which both Merge and IsNull rely on.
    /// </summary>
    public class K2WebService
    {
        /// <summary>
        /// Output of ToBeSaved, true only when the saved object matched the reference. JsonIgnore
        /// keeps this public field out of serialised JSON, so it never round-trips through a file.
        /// </summary>
        [JsonIgnore]
        public bool m_SameAsReference;

        public string subscription { get; set; }
        public string baseurl { get; set; }
        /// <summary>
        /// Null means unset; Merge copies it only when the source has a value, and IsNull treats
        /// null as empty.
        /// </summary>
        public int? timeoutminutes { get; set; }
        public bool? singlelogin { get; set; }
        public bool? keeptb { get; set; }
        public bool? nomwconsole { get; set; }

        /// <summary>
        /// Kept as a sequence rather than a list, so additions go through Append. Positions matter
        /// because Merge and ToBeSaved pair users by index, not by login.
        /// </summary>
        public IEnumerable<K2Login> users { get; set; }

        /// <summary>
        /// Append returns a new sequence wrapping the old one, so the property is reassigned.
        /// Seeding an empty sequence first keeps the first call from appending to null.
        /// </summary>
        public void AddUser(K2Login user)
        {
            if (this.users == null) this.users = Enumerable.Empty<K2Login>();

            this.users = this.users.Append(user);
        }

        /// <summary>
        /// Linear search with a case-insensitive compare that returns the first match, so with
        /// logins "Admin" and "admin" only the earlier one is reachable. Returns null when users is
        /// null or nothing matches. String.Compare treats two nulls as equal, so a null login finds
        /// the first user whose login is null.
        /// </summary>
        public K2Login Get(string login)
        {
            if (this.users != null)
                foreach (K2Login u in users)
                    if (String.Compare(u.login, login, true) == 0)
                        return u;

            return null;
        }

        /// <summary>
        /// True when no option is set and the user list is null or empty; ToBeSaved uses it to drop
        /// objects that would save nothing. A blank but non-null subscription still counts as set.
        /// </summary>
        public bool IsNull()
        {
            return
                this.subscription == null &&
                this.baseurl == null &&
                this.timeoutminutes == null &&
                this.singlelogin == null &&
                this.keeptb == null &&
                this.nomwconsole == null &&
                (this.users == null || this.users.Count() == 0)
                ;
        }

        #region Saved - Paths

        /// <summary>
        /// Builds the object to persist field by field, delegating each scalar to
        /// K2SettingsAPI.ToBeSaved with the same flag and inputs. Null arguments are first replaced
        /// by blank instances, so later member reads need no null checks. Returns null when the
        /// result holds nothing.
        /// </summary>
        internal static K2WebService ToBeSaved(K2WebService k2SettingsRef, bool bIgnoreRef, K2WebService k2Settings, K2WebService k2SettingsCurr, ref bool bChanged)
        {
            if (k2SettingsRef == null) k2SettingsRef = new K2WebService();
            if (k2Settings == null) k2Settings = new K2WebService();
            if (k2SettingsCurr == null) k2SettingsCurr = new K2WebService();

            // Built fresh, so none of the three inputs is modified.
            K2WebService to_save = new K2WebService();

            to_save.subscription = K2SettingsAPI.ToBeSaved(k2SettingsRef.subscription, bIgnoreRef, k2Settings.subscription, k2SettingsCurr.subscription, ref bChanged);
            to_save.baseurl = K2SettingsAPI.ToBeSaved(k2SettingsRef.baseurl, bIgnoreRef, k2Settings.baseurl, k2SettingsCurr.baseurl, ref bChanged);
            to_save.timeoutminutes = K2SettingsAPI.ToBeSaved(k2SettingsRef.timeoutminutes, bIgnoreRef, k2Settings.timeoutminutes, k2SettingsCurr.timeoutminutes, ref bChanged);
            to_save.singlelogin = K2SettingsAPI.ToBeSaved(k2SettingsRef.singlelogin, bIgnoreRef, k2Settings.singlelogin, k2SettingsCurr.singlelogin, ref bChanged);
            to_save.keeptb = K2SettingsAPI.ToBeSaved(k2SettingsRef.keeptb, bIgnoreRef, k2Settings.keeptb, k2SettingsCurr.keeptb, ref bChanged);
            to_save.nomwconsole = K2SettingsAPI.ToBeSaved(k2SettingsRef.nomwconsole, bIgnoreRef, k2Settings.nomwconsole, k2SettingsCurr.nomwconsole, ref bChanged);

            // The user loop runs to the longest of the three lists. Example: settings with 2
            // users, reference with 3 and current with 1 gives nb = 3. At index 1 only current
            // passes null; at index 2 both settings and current pass null.
            int nb = 0;
            if (k2Settings.users != null)
                nb = k2Settings.users.Count();
            if (k2SettingsRef.users != null && k2SettingsRef.users.Count() > nb)
                nb = k2SettingsRef.users.Count();
            if (k2SettingsCurr.users != null && k2SettingsCurr.users.Count() > nb)
                nb = k2SettingsCurr.users.Count();
            if (nb > 0)
            {
                // Starts empty so Append has a sequence to extend.
                to_save.users = Enumerable.Empty<K2Login>();
                bool bSameList = true;
                for (int i = 0; i < nb; i++)
                {
                    // Each index is combined through K2Login.ToBeSaved with its reference-flag
                    // argument fixed at true, whatever bIgnoreRef is for this object. ElementAt
                    // and Count re-enumerate the sequences on every pass.
                    K2Login to_save_local = K2Login.ToBeSaved(
                        (k2SettingsRef.users != null && i < k2SettingsRef.users.Count() ? k2SettingsRef.users.ElementAt(i) : null), true,
                        (k2Settings.users != null && i < k2Settings.users.Count() ? k2Settings.users.ElementAt(i) : null),
                        (k2SettingsCurr.users != null && i < k2SettingsCurr.users.Count() ? k2SettingsCurr.users.ElementAt(i) : null),
                        ref bChanged);
                    // A null result is skipped rather than stored, so any later user moves up one
                    // position in the saved list.
                    if (to_save_local != null)
                    {
                        to_save.users = to_save.users.Append(to_save_local);
                        bSameList &= to_save_local.m_SameAsReference;
                    }
                }

                // When every kept user matched its reference, or no user was kept at all, the list
                // is dropped and users is null in the saved output.
                if (bSameList)
                    to_save.users = null;
            }

            // Runs after the user pruning, so an object whose only content was a matching user
            // list is discarded too.
            if (to_save.IsNull())
                return null;

            // Requires bIgnoreRef and every scalar equal to the reference's. Lifted nullable
            // equality counts null == null as equal, so two unset values match.
            to_save.m_SameAsReference = bIgnoreRef
                && to_save.subscription == k2SettingsRef.subscription
                && to_save.baseurl == k2SettingsRef.baseurl
                && to_save.timeoutminutes == k2SettingsRef.timeoutminutes
                && to_save.singlelogin == k2SettingsRef.singlelogin
                && to_save.keeptb == k2SettingsRef.keeptb
                && to_save.nomwconsole == k2SettingsRef.nomwconsole;

            // Any stored user that is null or did not match clears the flag. When users was nulled
            // above, this loop is skipped, since that already means every user matched.
            if (to_save.m_SameAsReference && to_save.users != null)
                foreach (K2Login u in to_save.users)
                    if (u == null || !u.m_SameAsReference)
                        to_save.m_SameAsReference = false;

            return to_save;
        }

        #endregion

        public K2WebService()
        {
        }

        /// <summary>
        /// Copies by merging into a blank instance, so only non-blank strings and set nullables are
        /// taken. Users are rebuilt as new K2Login objects rather than shared with the source.
        /// </summary>
        public K2WebService(K2WebService refWebService)
        {
            this.Merge(refWebService);
        }

        /// <summary>
        /// Layers envWebService over this object. Values are only added or overwritten, never
        /// cleared: a blank string or null option in the source leaves the current value in place,
        /// so Merge cannot reset an option to unset.
        /// </summary>
        public void Merge(K2WebService envWebService)
        {
            if (envWebService == null)
                return;

            if (!String.IsNullOrWhiteSpace(envWebService.subscription))
                this.subscription = envWebService.subscription;
            if (!String.IsNullOrWhiteSpace(envWebService.baseurl))
                this.baseurl = envWebService.baseurl;
            if (envWebService.timeoutminutes.HasValue)
                this.timeoutminutes = envWebService.timeoutminutes.Value;
            if (envWebService.singlelogin.HasValue)
                this.singlelogin = envWebService.singlelogin.Value;
            if (envWebService.keeptb.HasValue)
                this.keeptb = envWebService.keeptb.Value;
            if (envWebService.nomwconsole.HasValue)
                this.nomwconsole = envWebService.nomwconsole.Value;

            // Users merge by position. Example: this with 2 users and a source with 3 merges
            // indices 0 and 1 in place through K2Login.Merge and appends a copy of the third. A
            // shorter source leaves the extra local users untouched.
            if (envWebService.users != null)
            {
                if (this.users == null) this.users = Enumerable.Empty<K2Login>();

                for (int i = 0; i < envWebService.users.Count(); i++)
                {
                    // Count is re-read on each pass, so after an append the bound follows the
                    // grown list.
                    if (i < this.users.Count())
                        this.users.ElementAt(i).Merge(envWebService.users.ElementAt(i));
                    else
                        this.users = this.users.Append(new K2Login(envWebService.users.ElementAt(i)));
                }
            }
        }
    }

    /// <summary>
    /// Groups the six request API sections. Each member has its own IsNull, Merge and ToBeSaved,
    /// and this class only fans calls out to them.
    /// </summary>
    public class K2Requests
    {
        [JsonIgnore]
        public bool m_SameAsReference;

        public K2TokensAPI Tokens { get; set; }
        public K2CompaniesAPI Companies { get; set; }
        public K2LocksAPI Locks { get; set; }
        public K2LocalConfigAPI LocalConfig { get; set; }
        public K2RemoteConfigAPI RemoteConfig { get; set; }
        public K2SerialNumbersAPI SerialNumbers { get; set; }

        /// <summary>
        /// A section whose object reports IsNull counts the same as a missing one.
        /// </summary>
        public bool IsNull()
        {
            return
                (this.Tokens == null || this.Tokens.IsNull()) &&
                (this.Companies == null || this.Companies.IsNull()) &&
                (this.Locks == null || this.Locks.IsNull()) &&
                (this.LocalConfig == null || this.LocalConfig.IsNull()) &&
                (this.RemoteConfig == null || this.RemoteConfig.IsNull()) &&
                (this.SerialNumbers == null || this.SerialNumbers.IsNull());
        }

        #region Saved - Paths

        /// <summary>
        /// Delegates each section to its own ToBeSaved with the same three inputs and flag. The
        /// result is discarded if every section came back null or empty.
        /// </summary>
        internal static K2Requests ToBeSaved(K2Requests k2SettingsRef, bool bIgnoreRef, K2Requests k2Settings, K2Requests k2SettingsCurr, ref bool bChanged)
        {
            if (k2SettingsRef == null) k2SettingsRef = new K2Requests();
            if (k2Settings == null) k2Settings = new K2Requests();
            if (k2SettingsCurr == null) k2SettingsCurr = new K2Requests();

            K2Requests to_save = new K2Requests();

            to_save.Tokens = K2TokensAPI.ToBeSaved(k2SettingsRef.Tokens, bIgnoreRef, k2Settings.Tokens, k2SettingsCurr.Tokens, ref bChanged);
            to_save.Companies = K2CompaniesAPI.ToBeSaved(k2SettingsRef.Companies, bIgnoreRef, k2Settings.Companies, k2SettingsCurr.Companies, ref bChanged);
            to_save.Locks = K2LocksAPI.ToBeSaved(k2SettingsRef.Locks, bIgnoreRef, k2Settings.Locks, k2SettingsCurr.Locks, ref bChanged);
            to_save.LocalConfig = K2LocalConfigAPI.ToBeSaved(k2SettingsRef.LocalConfig, bIgnoreRef, k2Settings.LocalConfig, k2SettingsCurr.LocalConfig, ref bChanged);
            to_save.RemoteConfig = K2RemoteConfigAPI.ToBeSaved(k2SettingsRef.RemoteConfig, bIgnoreRef, k2Settings.RemoteConfig, k2SettingsCurr.RemoteConfig, ref bChanged);
            to_save.SerialNumbers = K2SerialNumbersAPI.ToBeSaved(k2SettingsRef.SerialNumbers, bIgnoreRef, k2Settings.SerialNumbers, k2SettingsCurr.SerialNumbers, ref bChanged);

            if (to_save.IsNull())
                return null;

            // Each section must either be absent in both the saved result and the reference, or be
            // saved and flagged as matching. Example: saved Tokens null while reference Tokens is
            // set makes the whole result differ. A null reference argument was replaced by a blank
            // instance above, so all its sections read as null here.
            to_save.m_SameAsReference = bIgnoreRef
                && ((to_save.Tokens == null && k2SettingsRef.Tokens == null) || (to_save.Tokens != null && to_save.Tokens.m_SameAsReference))
                && ((to_save.Companies == null && k2SettingsRef.Companies == null) || (to_save.Companies != null && to_save.Companies.m_SameAsReference))
                && ((to_save.Locks == null && k2SettingsRef.Locks == null) || (to_save.Locks != null && to_save.Locks.m_SameAsReference))
                && ((to_save.LocalConfig == null && k2SettingsRef.LocalConfig == null) || (to_save.LocalConfig != null && to_save.LocalConfig.m_SameAsReference))
                && ((to_save.RemoteConfig == null && k2SettingsRef.RemoteConfig == null) || (to_save.RemoteConfig != null && to_save.RemoteConfig.m_SameAsReference))
                && ((to_save.SerialNumbers == null && k2SettingsRef.SerialNumbers == null) || (to_save.SerialNumbers != null && to_save.SerialNumbers.m_SameAsReference));

            return to_save;
        }

        #endregion

        public K2Requests()
        {
        }

        public K2Requests(K2Requests refRequests)
        {
            this.Merge(refRequests);
        }

        /// <summary>
        /// For each section present in the source, a missing local section is built through its
        /// copy constructor and an existing one is merged into. Sections absent in the source keep
        /// their local values.
        /// </summary>
        public void Merge(K2Requests envRequests)
        {
            if (envRequests == null)
                return;

            if (envRequests.Tokens != null)
            {
                if (this.Tokens == null) this.Tokens = new K2TokensAPI(envRequests.Tokens);
                else this.Tokens.Merge(envRequests.Tokens);
            }
            if (envRequests.Companies != null)
            {
                if (this.Companies == null) this.Companies = new K2CompaniesAPI(envRequests.Companies);
                else this.Companies.Merge(envRequests.Companies);
            }
            if (envRequests.Locks != null)
            {
                if (this.Locks == null) this.Locks = new K2LocksAPI(envRequests.Locks);
                else this.Locks.Merge(envRequests.Locks);
            }
            if (envRequests.LocalConfig != null)
            {
                if (this.LocalConfig == null) this.LocalConfig = new K2LocalConfigAPI(envRequests.LocalConfig);
                else this.LocalConfig.Merge(envRequests.LocalConfig);
            }
            if (envRequests.RemoteConfig != null)
            {
                if (this.RemoteConfig == null) this.RemoteConfig = new K2RemoteConfigAPI(envRequests.RemoteConfig);
                else this.RemoteConfig.Merge(envRequests.RemoteConfig);
            }
            if (envRequests.SerialNumbers != null)
            {
                if (this.SerialNumbers == null) this.SerialNumbers = new K2SerialNumbersAPI(envRequests.SerialNumbers);
                else this.SerialNumbers.Merge(envRequests.SerialNumbers);
            }
        }
    }

    /// <summary>
    /// Request settings holding a single token call.
    /// </summary>
    public class K2TokensAPI
    {
        [JsonIgnore]
        public bool m_SameAsReference;

        public K2RequestAPICall token { get; set; }

        public bool IsNull()
        {
                    return
                        (this.token == null || this.token.IsNull());
        }

        #region Saved - Paths

        /// <summary>
        /// Delegates to K2RequestAPICall.ToBeSaved and returns null if that result is empty. The
        /// result matches the reference only when both token values are null or the saved token is
        /// flagged as matching.
        /// </summary>
        internal static K2TokensAPI ToBeSaved(K2TokensAPI k2SettingsRef, bool bIgnoreRef, K2TokensAPI k2Settings, K2TokensAPI k2SettingsCurr, ref bool bChanged)
        {
            if (k2SettingsRef == null) k2SettingsRef = new K2TokensAPI();
            if (k2Settings == null) k2Settings = new K2TokensAPI();
            if (k2SettingsCurr == null) k2SettingsCurr = new K2TokensAPI();

            K2TokensAPI to_save = new K2TokensAPI();

            to_save.token = K2RequestAPICall.ToBeSaved(k2SettingsRef.token, bIgnoreRef, k2Settings.token, k2SettingsCurr.token, ref bChanged);

            if (to_save.IsNull())
                return null;

            to_save.m_SameAsReference = bIgnoreRef
                && ((to_save.token == null && k2SettingsRef.token == null) || (to_save.token != null && to_save.token.m_SameAsReference));

            return to_save;
        }

        #endregion

        public K2TokensAPI()
        {
        }

        public K2TokensAPI(K2TokensAPI refAPI)
        {
            this.Merge(refAPI);
        }

        /// <summary>
        /// Returns early when the source has no token, so a null source token never clears the
        /// local one. Otherwise the source call is copied when none exists locally and merged in
        /// when one does.
        /// </summary>
        public void Merge(K2TokensAPI envAPI)
        {
            if (envAPI == null || envAPI.token == null)
                return;

            if (this.token == null) this.token = new K2RequestAPICall(envAPI.token);
            else this.token.Merge(envAPI.token);
        }
    }

    /// <summary>
    /// Request settings holding a single call under the property name get; GetAPI returns the same
    /// object.
    /// </summary>
    public class K2CompaniesAPI
    {
        [JsonIgnore]
        public bool m_SameAsReference;

        public K2RequestAPICall get { get; set; }

        public K2RequestAPICall GetAPI()
        {
            return this.get;
        }

        public bool IsNull()
        {
                    return
                        (this.get == null || this.get.IsNull());
        }

        #region Saved - Paths

        /// <summary>
        /// Same logic as K2TokensAPI.ToBeSaved, with get in place of token.
        /// </summary>
        internal static K2CompaniesAPI ToBeSaved(K2CompaniesAPI k2SettingsRef, bool bIgnoreRef, K2CompaniesAPI k2Settings, K2CompaniesAPI k2SettingsCurr, ref bool bChanged)
        {
            if (k2SettingsRef == null) k2SettingsRef = new K2CompaniesAPI();
            if (k2Settings == null) k2Settings = new K2CompaniesAPI();
            if (k2SettingsCurr == null) k2SettingsCurr = new K2CompaniesAPI();

            K2CompaniesAPI to_save = new K2CompaniesAPI();

            to_save.get = K2RequestAPICall.ToBeSaved(k2SettingsRef.get, bIgnoreRef, k2Settings.get, k2SettingsCurr.get, ref bChanged);

            if (to_save.IsNull())
                return null;

            to_save.m_SameAsReference = bIgnoreRef
                && ((to_save.get == null && k2SettingsRef.get == null) || (to_save.get != null && to_save.get.m_SameAsReference));

            return to_save;
        }

        #endregion

        public K2CompaniesAPI()
        {
        }

        public K2CompaniesAPI(K2CompaniesAPI refAPI)
        {
            this.Merge(refAPI);
        }

        /// <summary>
        /// Returns early without a source call. Otherwise it copies the source call when none
        /// exists locally and merges into the existing one.
        /// </summary>
        public void Merge(K2CompaniesAPI envAPI)
        {
            if (envAPI == null || envAPI.get == null)
                return;

            if (this.get == null) this.get = new K2RequestAPICall(envAPI.get);
            else this.get.Merge(envAPI.get);
        }
    }

    /// <summary>
    /// Same shape as K2CompaniesAPI: one call stored as get and returned by GetAPI.
    /// </summary>
    public class K2LocksAPI
    {
        [JsonIgnore]
        public bool m_SameAsReference;

        public K2RequestAPICall get { get; set; }

        public K2RequestAPICall GetAPI()
        {
            return this.get;
        }

        public bool IsNull()
        {
                    return
                        (this.get == null || this.get.IsNull());
        }

        #region Saved - Paths

        /// <summary>
        /// Same logic as K2CompaniesAPI.ToBeSaved. The two classes share no base type, so a change
        /// to one has to be repeated in the other.
        /// </summary>
        internal static K2LocksAPI ToBeSaved(K2LocksAPI k2SettingsRef, bool bIgnoreRef, K2LocksAPI k2Settings, K2LocksAPI k2SettingsCurr, ref bool bChanged)
        {
            if (k2SettingsRef == null) k2SettingsRef = new K2LocksAPI();
            if (k2Settings == null) k2Settings = new K2LocksAPI();
            if (k2SettingsCurr == null) k2SettingsCurr = new K2LocksAPI();

            K2LocksAPI to_save = new K2LocksAPI();

            to_save.get = K2RequestAPICall.ToBeSaved(k2SettingsRef.get, bIgnoreRef, k2Settings.get, k2SettingsCurr.get, ref bChanged);

            if (to_save.IsNull())
                return null;

            to_save.m_SameAsReference = bIgnoreRef
                && ((to_save.get == null && k2SettingsRef.get == null) || (to_save.get != null && to_save.get.m_SameAsReference));

            return to_save;
        }

        #endregion

        public K2LocksAPI()
        {
        }

        public K2LocksAPI(K2LocksAPI refAPI)
        {
            this.Merge(refAPI);
        }

        /// <summary>
        /// Leaves the local call untouched when the source has none. Otherwise it copies or merges
        /// the source call, as in the other single-call sections.
        /// </summary>
        public void Merge(K2LocksAPI envAPI)
        {
            if (envAPI == null || envAPI.get == null)
                return;

            if (this.get == null) this.get = new K2RequestAPICall(envAPI.get);
            else this.get.Merge(envAPI.get);
        }
    }

    /// <summary>
    /// Request settings with thirteen independent calls. Every member is handled the same way in
    /// IsNull, ToBeSaved, the same-as-reference check and Merge, so a new member has to be added in
    /// all four places.
    /// </summary>
    public class K2LocalConfigAPI
    {
        [JsonIgnore]
        public bool m_SameAsReference;

        public K2RequestAPICall host { get; set; }
        public K2RequestAPICall user { get; set; }
        public K2RequestAPICall remoteapi { get; set; }
        public K2RequestAPICall checkescape { get; set; }
        public K2RequestAPICall lockcal { get; set; }
        public K2RequestAPICall unlockcal { get; set; }
        public K2RequestAPICall lockedcals { get; set; }
        public K2RequestAPICall checkservice { get; set; }
        public K2RequestAPICall resync { get; set; }

        public K2RequestAPICall loginmanager { get; set; }
        public K2RequestAPICall tbservices { get; set; }
        public K2RequestAPICall lockmanager { get; set; }

        public K2RequestAPICall subscriptionurl { get; set; }

        /// <summary>
        /// Empty only when each of the thirteen calls is null or itself reports IsNull.
        /// </summary>
        public bool IsNull()
        {
                    return
                        (this.host == null || this.host.IsNull()) &&
                        (this.user == null || this.user.IsNull()) &&
                        (this.remoteapi == null || this.remoteapi.IsNull()) &&
                        (this.checkescape == null || this.checkescape.IsNull()) &&
                        (this.lockcal == null || this.lockcal.IsNull()) &&
                        (this.unlockcal == null || this.unlockcal.IsNull()) &&
                        (this.lockedcals == null || this.lockedcals.IsNull()) &&
                        (this.checkservice == null || this.checkservice.IsNull()) &&
                        (this.resync == null || this.resync.IsNull()) &&
                        (this.loginmanager == null || this.loginmanager.IsNull()) &&
                        (this.tbservices == null || this.tbservices.IsNull()) &&
                        (this.lockmanager == null || this.lockmanager.IsNull()) &&
                        (this.subscriptionurl == null || this.subscriptionurl.IsNull());
            }

        #region Saved - Paths

        /// <summary>
        /// Combines each call separately through K2RequestAPICall.ToBeSaved, and calls do not
        /// affect one another. The whole section is dropped when all thirteen come back empty.
        /// </summary>
        internal static K2LocalConfigAPI ToBeSaved(K2LocalConfigAPI k2SettingsRef, bool bIgnoreRef, K2LocalConfigAPI k2Settings, K2LocalConfigAPI k2SettingsCurr, ref bool bChanged)
        {
            if (k2SettingsRef == null) k2SettingsRef = new K2LocalConfigAPI();
            if (k2Settings == null) k2Settings = new K2LocalConfigAPI();
            if (k2SettingsCurr == null) k2SettingsCurr = new K2LocalConfigAPI();

            K2LocalConfigAPI to_save = new K2LocalConfigAPI();

            to_save.host = K2RequestAPICall.ToBeSaved(k2SettingsRef.host, bIgnoreRef, k2Settings.host, k2SettingsCurr.host, ref bChanged);
            to_save.user = K2RequestAPICall.ToBeSaved(k2SettingsRef.user, bIgnoreRef, k2Settings.user, k2SettingsCurr.user, ref bChanged);
            to_save.remoteapi = K2RequestAPICall.ToBeSaved(k2SettingsRef.remoteapi, bIgnoreRef, k2Settings.remoteapi, k2SettingsCurr.remoteapi, ref bChanged);
            to_save.checkescape = K2RequestAPICall.ToBeSaved(k2SettingsRef.checkescape, bIgnoreRef, k2Settings.checkescape, k2SettingsCurr.checkescape, ref bChanged);
            to_save.lockcal = K2RequestAPICall.ToBeSaved(k2SettingsRef.lockcal, bIgnoreRef, k2Settings.lockcal, k2SettingsCurr.lockcal, ref bChanged);
            to_save.unlockcal = K2RequestAPICall.ToBeSaved(k2SettingsRef.unlockcal, bIgnoreRef, k2Settings.unlockcal, k2SettingsCurr.unlockcal, ref bChanged);
            to_save.lockedcals = K2RequestAPICall.ToBeSaved(k2SettingsRef.lockedcals, bIgnoreRef, k2Settings.lockedcals, k2SettingsCurr.lockedcals, ref bChanged);
            to_save.checkservice = K2RequestAPICall.ToBeSaved(k2SettingsRef.checkservice, bIgnoreRef, k2Settings.checkservice, k2SettingsCurr.checkservice, ref bChanged);
            to_save.resync = K2RequestAPICall.ToBeSaved(k2SettingsRef.resync, bIgnoreRef, k2Settings.resync, k2SettingsCurr.resync, ref bChanged);

            to_save.loginmanager = K2RequestAPICall.ToBeSaved(k2SettingsRef.loginmanager, bIgnoreRef, k2Settings.loginmanager, k2SettingsCurr.loginmanager, ref bChanged);
            to_save.tbservices = K2RequestAPICall.ToBeSaved(k2SettingsRef.tbservices, bIgnoreRef, k2Settings.tbservices, k2SettingsCurr.tbservices, ref bChanged);
            to_save.lockmanager = K2RequestAPICall.ToBeSaved(k2SettingsRef.lockmanager, bIgnoreRef, k2Settings.lockmanager, k2SettingsCurr.lockmanager, ref bChanged);

            to_save.subscriptionurl = K2RequestAPICall.ToBeSaved(k2SettingsRef.subscriptionurl, bIgnoreRef, k2Settings.subscriptionurl, k2SettingsCurr.subscriptionurl, ref bChanged);

            if (to_save.IsNull())
                return null;

            // Each call must either be absent in both the saved result and the reference, or be
            // saved and flagged as matching. The extra parentheses around three terms do not
            // change the result, since the whole expression is a chain of ANDs.
            to_save.m_SameAsReference = bIgnoreRef
                && ((to_save.host == null && k2SettingsRef.host == null) || (to_save.host != null && to_save.host.m_SameAsReference))
                && ((to_save.user == null && k2SettingsRef.user == null) || (to_save.user != null && to_save.user.m_SameAsReference))
                && ((to_save.remoteapi == null && k2SettingsRef.remoteapi == null) || (to_save.remoteapi != null && to_save.remoteapi.m_SameAsReference))
                && ((to_save.checkescape == null && k2SettingsRef.checkescape == null) || (to_save.checkescape != null && to_save.checkescape.m_SameAsReference))
                && ((to_save.lockcal == null && k2SettingsRef.lockcal == null) || (to_save.lockcal != null && to_save.lockcal.m_SameAsReference))
                && ((to_save.unlockcal == null && k2SettingsRef.unlockcal == null) || (to_save.unlockcal != null && to_save.unlockcal.m_SameAsReference))
                && ((to_save.lockedcals == null && k2SettingsRef.lockedcals == null) || (to_save.lockedcals != null && to_save.lockedcals.m_SameAsReference))
                && ((to_save.checkservice == null && k2SettingsRef.checkservice == null) || (to_save.checkservice != null && to_save.checkservice.m_SameAsReference))
                && ((to_save.resync == null && k2SettingsRef.resync == null) || (to_save.resync != null && to_save.resync.m_SameAsReference))

                && (((to_save.loginmanager == null && k2SettingsRef.loginmanager == null) || (to_save.loginmanager != null && to_save.loginmanager.m_SameAsReference))
                && ((to_save.tbservices == null && k2SettingsRef.tbservices == null) || (to_save.tbservices != null && to_save.tbservices.m_SameAsReference))
                && ((to_save.lockmanager == null && k2SettingsRef.lockmanager == null) || (to_save.lockmanager != null && to_save.lockmanager.m_SameAsReference)))

                && ((to_save.subscriptionurl == null && k2SettingsRef.subscriptionurl == null) || (to_save.subscriptionurl != null && to_save.subscriptionurl.m_SameAsReference));

            return to_save;
        }

        #endregion

        public K2LocalConfigAPI()
        {
        }

        public K2LocalConfigAPI(K2LocalConfigAPI refAPI)
        {
            this.Merge(refAPI);
        }

        /// <summary>
        /// Merges each call present in the source, copying it when missing locally and merging into
        /// it otherwise. Calls absent in the source keep their local values.
        /// </summary>
        public void Merge(K2LocalConfigAPI envAPI)
        {
            if (envAPI == null)
                return;

            if (envAPI.host != null)
            {
                if (this.host == null) this.host = new K2RequestAPICall(envAPI.host);
                else this.host.Merge(envAPI.host);
            }
            if (envAPI.user != null)
            {
                if (this.user == null) this.user = new K2RequestAPICall(envAPI.user);
                else this.user.Merge(envAPI.user);
            }
            if (envAPI.remoteapi != null)
            {
                if (this.remoteapi == null) this.remoteapi = new K2RequestAPICall(envAPI.remoteapi);
                else this.remoteapi.Merge(envAPI.remoteapi);
            }
            if (envAPI.checkescape != null)
            {
                if (this.checkescape == null) this.checkescape = new K2RequestAPICall(envAPI.checkescape);
                else this.checkescape.Merge(envAPI.checkescape);
            }
            if (envAPI.lockcal != null)
            {
                if (this.lockcal == null) this.lockcal = new K2RequestAPICall(envAPI.lockcal);
                else this.lockcal.Merge(envAPI.lockcal);
            }
            if (envAPI.unlockcal != null)
            {
                if (this.unlockcal == null) this.unlockcal = new K2RequestAPICall(envAPI.unlockcal);
                else this.unlockcal.Merge(envAPI.unlockcal);
            }
            if (envAPI.lockedcals != null)
            {
                if (this.lockedcals == null) this.lockedcals = new K2RequestAPICall(envAPI.lockedcals);
                else this.lockedcals.Merge(envAPI.lockedcals);
            }
            if (envAPI.checkservice != null)
            {
                if (this.checkservice == null) this.checkservice = new K2RequestAPICall(envAPI.checkservice);
                else this.checkservice.Merge(envAPI.checkservice);
            }
            if (envAPI.resync != null)
            {
                if (this.resync == null) this.resync = new K2RequestAPICall(envAPI.resync);
                else this.resync.Merge(envAPI.resync);
            }

            if (envAPI.loginmanager != null)
            {
                if (this.loginmanager == null) this.loginmanager = new K2RequestAPICall(envAPI.loginmanager);
                else this.loginmanager.Merge(envAPI.loginmanager);
            }
            if (envAPI.tbservices != null)
            {
                if (this.tbservices == null) this.tbservices = new K2RequestAPICall(envAPI.tbservices);
                else this.tbservices.Merge(envAPI.tbservices);
            }
            if (envAPI.lockmanager != null)
            {
                if (this.lockmanager == null) this.lockmanager = new K2RequestAPICall(envAPI.lockmanager);
                else this.lockmanager.Merge(envAPI.lockmanager);
            }

            if (envAPI.subscriptionurl != null)
            {
                if (this.subscriptionurl == null) this.subscriptionurl = new K2RequestAPICall(envAPI.subscriptionurl);
                else this.subscriptionurl.Merge(envAPI.subscriptionurl);
            }
        }
    }

}
