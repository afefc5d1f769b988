/*
 * Builds one settings object by layering up to four JSON settings files, and writes back only what
 * a caller changed. Load reads the base file, an optional environment file, the custom file and an
 * optional custom environment file in that order. Each file goes through Merge, so later non-blank
 * values overwrite earlier ones, and nested sections and lists are merged field by field and index
 * by index. SaveTo rebuilds the first three layers as a base, then reads the custom environment
 * file. It runs the ToBeSaved helpers of each nested type to null out values that equal the base,
 * and rewrites that file when something differs. The K2Sql types carry database connection fields,
 * a same-as-reference flag that is never serialized, and key-based encryption of their string
 * fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Xml;
using System.Web;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections;

namespace MeldeVia.Server
{
    /// <summary>
    /// Root settings object, read from the settings property of a K2ContainerSettingsAPI. Any
    /// section left null means the layer it came from did not set it.
    /// </summary>
    public class K2SettingsAPI
    {
        public int? custRel { get; set; }                                                            // Custom Release number for App Settings structure
        public string appdatapath { get; set; }                                                      // Log & critical process files data location prefix
        public string apppathM4GO { get; set; }                                                      // Cache M4GO App Subfolders location prefix
        public string custpathM4GO { get; set; }                                                     // Cache M4GO Custom Subfolders location prefix
        public string apppathMagoWeb { get; set; }                                                   // M4GOWeb stuff
        public K2SysSql syssql { get; set; }                                                         // Optional: Separate SQL DB credentials to connect to sys DBs
        public IEnumerable<K2CompanySql> compsql { get; set; }                                       // Optional: Separate per-company SQL DB credentials to connect to comp DBs
        /// <summary>
        /// Append returns a new sequence and leaves the old one unchanged, so the result must be
        /// assigned back. A null list is first replaced by an empty sequence.
        /// </summary>
        public void AddCompSql(K2CompanySql comp)
        {
            if (compsql == null) compsql = Enumerable.Empty<K2CompanySql>();
            compsql = compsql.Append(comp);
        }
        public K2ConfigSql configsql { get; set; }                                                   // Optional: config SQL DB credentials to pick up tenant M4 DB mappings
        public K2eMail email { get; set; }                                                           // Mail service credentials settings
        public K2WebService K2_Server { get; set; }                                                  // M4WebAPI Endpoint/Web Service only - settings
        public K2WebService M4GOLoginManager { get; set; }                                           // M4 Endpoint/Web Service only - settings
        public K2WebService M4GOTbServices { get; set; }                                             // M4 Endpoint/Web Service only - settings
        public K2WebService M4GOLockManager { get; set; }                                            // M4 Endpoint/Web Service only - settings
        public IEnumerable<K2WebService> MagoWebSubscriptions { get; set; }                          // M4GOWeb Endpoint/Web Service only - settings
        /// <summary>
        /// Same append-and-reassign pattern as AddCompSql, starting from an empty sequence when the
        /// list is null.
        /// </summary>
        public void AddSubscription(K2WebService subscription)
        {
            if (MagoWebSubscriptions == null) MagoWebSubscriptions = Enumerable.Empty<K2WebService>();
            MagoWebSubscriptions = MagoWebSubscriptions.Append(subscription);
        }
        public K2Requests requests { get; set; }                                                     // External endpoints requests settings

        /// <summary>
        /// The appsettings and customsettings paths are always opened, so missing files or null
        /// paths throw from StreamReader. A blank environment path skips that layer. Example: base
        /// appdatapath "X", environment file "Y" and a custom file without appdatapath give "Y".
        /// </summary>
        public static K2SettingsAPI Load(string appsettings, string appsettingsEnv, string customsettings, string customsettingsEnv)
        {
            var k2Settings = new K2SettingsAPI();

            // Read settings from appsettings.json
            using (StreamReader filechannel = new StreamReader(appsettings))
            {
                // The base file replaces the empty instance created above and becomes the object
                // every later layer merges into.
                k2Settings = JsonConvert.DeserializeObject<K2ContainerSettingsAPI>(filechannel.ReadToEnd()).settings;
            }
            if (!string.IsNullOrWhiteSpace(appsettingsEnv))
            {
                using (StreamReader filechannel = new StreamReader(appsettingsEnv))
                {
                    var k2settingsEnv = JsonConvert.DeserializeObject<K2ContainerSettingsAPI>(filechannel.ReadToEnd()).settings;
                    k2Settings.Merge(k2settingsEnv);
                }
            }
            // Custom settings for backward compatibility
            using (StreamReader filechannel = new StreamReader(customsettings))
            {
                // The null-conditional turns a custom file with a null container into null, and
                // Merge ignores a null layer.
                var k2customsettings = JsonConvert.DeserializeObject<K2ContainerSettingsAPI>(filechannel.ReadToEnd())?.settings;
                k2Settings.Merge(k2customsettings);
            }
            if (!string.IsNullOrWhiteSpace(customsettingsEnv))
            {
                using (StreamReader filechannel = new StreamReader(customsettingsEnv))
                {
                    var k2customsettingsEnv = JsonConvert.DeserializeObject<K2ContainerSettingsAPI>(filechannel.ReadToEnd()).settings;
                    k2Settings.Merge(k2customsettingsEnv);
                }
            }
            return k2Settings;
        }

        /// <summary>
        /// Decides which value a settings layer should store, given the base (Reference), the
        /// requested value (Value) and what the layer holds now (Current). Example with bIgnoreRef
        /// false: Reference "A", Value "A", Current "B" returns null and sets bChanged, which
        /// removes the override. Reference "A", Value "C", Current "B" returns "C" and sets
        /// bChanged. Reference "A", Value "B", Current "B" returns "B" and leaves bChanged alone.
        /// </summary>
        internal static SettingType ToBeSaved<SettingType>(SettingType Reference, bool bIgnoreRef, SettingType Value, SettingType Current, ref bool bChanged) where SettingType : class
        {
            SettingType newValue = Current;
            SettingType newRefValue = Current;

            // newRefValue is what the layer would hold if a match with Reference always counted as
            // empty. Comparing it with Current at the end decides bChanged.
            if (object.Equals(Value, Reference))                        // New Value is same as reference one
                newRefValue = null;

            // With bIgnoreRef false, a value equal to the base is dropped whatever Current is.
            // With bIgnoreRef true, it falls through to the change test and can be kept.
            if (!bIgnoreRef && object.Equals(Value, Reference))         // New Value is same as reference one
                newValue = null;
            else if (!object.Equals(Value, Current))                    // New Value has changed
            {
                newValue = Value;

                if (!object.Equals(Value, Reference))
                    newRefValue = Value;                                    // Value differs from Reference
            }

            // OR-assignment, so one changed field anywhere in a chain of calls keeps the shared
            // flag true.
            bChanged |= !object.Equals(newRefValue, Current);

            return newValue;
        }

        /// <summary>
        /// Nullable-struct twin of the method above, with the same decisions. Two missing values
        /// count as equal, and a missing value never equals a present one. Example: Reference
        /// timeout 30, Value 30, Current 60, bIgnoreRef false returns null and sets bChanged.
        /// </summary>
        internal static SettingType? ToBeSaved<SettingType>(SettingType? Reference, bool bIgnoreRef, SettingType? Value, SettingType? Current, ref bool bChanged) where SettingType : struct
        {
            SettingType? newValue = Current;
            SettingType? newRefValue = Current;

            if (Value.HasValue == Reference.HasValue)                       // New Value is same as reference one
            {
                if (!Value.HasValue || Value.Value.Equals(Reference.Value))
                    newRefValue = null;
            }

            if (!bIgnoreRef && Value.HasValue == Reference.HasValue && (!Value.HasValue || Value.Value.Equals(Reference.Value)))         // New Value is same as reference one
                newValue = null;
            else if (Value.HasValue != Current.HasValue || Value.HasValue && !Value.Value.Equals(Current.Value))       // New Value has changed
            {
                newValue = Value;

                if (Value.HasValue != Reference.HasValue || Value.HasValue && !Value.Value.Equals(Reference.Value))
                    newRefValue = Value;                                    // Value differs from Reference
            }

            bChanged |= newRefValue.HasValue != Current.HasValue || newRefValue.HasValue && !newRefValue.Value.Equals(Current.Value);

            return newValue;
        }

        /// <summary>
        /// Arguments are (reference, requested, current). SaveTo passes the merged base layers, the
        /// caller's settings and the custom environment file's contents in those positions.
        /// bChanged is assigned here rather than OR-ed, so any value the caller passed in is
        /// discarded.
        /// </summary>
        internal static K2SettingsAPI ToBeSaved(K2SettingsAPI k2SettingsRef, K2SettingsAPI k2Settings, K2SettingsAPI k2SettingsCurr, ref bool bChanged)
        {
            bChanged = k2Settings.custRel != k2SettingsCurr.custRel;                                                                                // This part should not be saved in DataSource settings as it will be set up by ReleaseManager.exe

            var newSettings = new K2SettingsAPI();
            newSettings.custRel = k2Settings.custRel; // This is really important as value has to be copied back in server DataSettings...
            newSettings.appdatapath = ToBeSaved(k2SettingsRef.appdatapath, false, k2Settings.appdatapath, k2SettingsCurr.appdatapath, ref bChanged);
            newSettings.apppathM4GO = ToBeSaved(k2SettingsRef.apppathM4GO, false, k2Settings.apppathM4GO, k2SettingsCurr.apppathM4GO, ref bChanged);
            newSettings.custpathM4GO = ToBeSaved(k2SettingsRef.custpathM4GO, false, k2Settings.custpathM4GO, k2SettingsCurr.custpathM4GO, ref bChanged);
            newSettings.apppathMagoWeb = ToBeSaved(k2SettingsRef.apppathMagoWeb, false, k2Settings.apppathMagoWeb, k2SettingsCurr.apppathMagoWeb, ref bChanged);
            newSettings.syssql = K2SysSql.ToBeSaved(k2SettingsRef.syssql, false, k2Settings.syssql, k2SettingsCurr.syssql, ref bChanged);

            // The loop length is the longest of the three lists, so every index present in any of
            // them is visited, and lists without that index contribute null. Example: reference 2
            // entries, requested 3, current 1 gives 3 passes, and the third pass has null
            // reference and current.
            var iCount = 0;
            if (k2Settings.compsql != null)
                iCount = k2Settings.compsql.Count();
            if (k2SettingsRef.compsql != null && k2SettingsRef.compsql.Count() > iCount)
                iCount = k2SettingsRef.compsql.Count();
            if (k2SettingsCurr.compsql != null && k2SettingsCurr.compsql.Count() > iCount)
                iCount = k2SettingsCurr.compsql.Count();

            if (iCount > 0)
            {
                newSettings.compsql = Enumerable.Empty<K2CompanySql>();
                var bAllSameAsReference = true;
                for (int i = 0; i < iCount; i++)
                {
                    // bIgnoreRef is true for list elements, so an element equal to its base
                    // counterpart is still returned with its values rather than emptied.
                    var CompSQL = K2CompanySql.ToBeSaved(((k2SettingsRef.compsql != null && i < k2SettingsRef.compsql.Count()) ? k2SettingsRef.compsql.ElementAt(i) : null), true,
                        ((k2Settings.compsql != null && i < k2Settings.compsql.Count()) ? k2Settings.compsql.ElementAt(i) : null),
                        ((k2SettingsCurr.compsql != null && i < k2SettingsCurr.compsql.Count()) ? k2SettingsCurr.compsql.ElementAt(i) : null), ref bChanged);

                    // A null result, meaning nothing left to store, is not appended, so any later
                    // element moves down one index in the saved list.
                    if (CompSQL != null)
                    {
                        newSettings.compsql = newSettings.compsql.Append(CompSQL);
                        bAllSameAsReference &= CompSQL.m_SameAsReference;
                    }
                }
                // When every kept element matches the base, or none was kept, the list is left out
                // entirely. On reload Merge then leaves the base list in place.
                if (bAllSameAsReference)
                    newSettings.compsql = null;
            }

            newSettings.configsql = K2ConfigSql.ToBeSaved(k2SettingsRef.configsql, false, k2Settings.configsql, k2SettingsCurr.configsql, ref bChanged);
            newSettings.email = K2eMail.ToBeSaved(k2SettingsRef.email, false, k2Settings.email, k2SettingsCurr.email, ref bChanged);

            newSettings.K2_Server = K2WebService.ToBeSaved(k2SettingsRef.K2_Server, false, k2Settings.K2_Server, k2SettingsCurr.K2_Server, ref bChanged);
            newSettings.M4GOLoginManager = K2WebService.ToBeSaved(k2SettingsRef.M4GOLoginManager, false, k2Settings.M4GOLoginManager, k2SettingsCurr.M4GOLoginManager, ref bChanged);
            newSettings.M4GOTbServices = K2WebService.ToBeSaved(k2SettingsRef.M4GOTbServices, false, k2Settings.M4GOTbServices, k2SettingsCurr.M4GOTbServices, ref bChanged);
            newSettings.M4GOLockManager = K2WebService.ToBeSaved(k2SettingsRef.M4GOLockManager, false, k2Settings.M4GOLockManager, k2SettingsCurr.M4GOLockManager, ref bChanged);

            // Same longest-list, per-index pass as compsql, applied to the subscriptions with the
            // counter reset.
            iCount = 0;
            if (k2Settings.MagoWebSubscriptions != null)
                iCount = k2Settings.MagoWebSubscriptions.Count();
            if (k2SettingsRef.MagoWebSubscriptions != null && k2SettingsRef.MagoWebSubscriptions.Count() > iCount)
                iCount = k2SettingsRef.MagoWebSubscriptions.Count();
            if (k2SettingsCurr.MagoWebSubscriptions != null && k2SettingsCurr.MagoWebSubscriptions.Count() > iCount)
                iCount = k2SettingsCurr.MagoWebSubscriptions.Count();

            if (iCount > 0)
            {
                newSettings.MagoWebSubscriptions = Enumerable.Empty<K2WebService>();
                var bAllSameAsReference = true;
                for (int i = 0; i < iCount; i++)
                {
                    var WebService = K2WebService.ToBeSaved(((k2SettingsRef.MagoWebSubscriptions != null && i < k2SettingsRef.MagoWebSubscriptions.Count()) ? k2SettingsRef.MagoWebSubscriptions.ElementAt(i) : null), true,
                        ((k2Settings.MagoWebSubscriptions != null && i < k2Settings.MagoWebSubscriptions.Count()) ? k2Settings.MagoWebSubscriptions.ElementAt(i) : null),
                        ((k2SettingsCurr.MagoWebSubscriptions != null && i < k2SettingsCurr.MagoWebSubscriptions.Count()) ? k2SettingsCurr.MagoWebSubscriptions.ElementAt(i) : null), ref bChanged);

                    if (WebService != null)
                    {
                        newSettings.MagoWebSubscriptions = newSettings.MagoWebSubscriptions.Append(WebService);
                        bAllSameAsReference &= WebService.m_SameAsReference;
                    }
                }
                if (bAllSameAsReference)
                    newSettings.MagoWebSubscriptions = null;
            }

            newSettings.requests = K2Requests.ToBeSaved(k2SettingsRef.requests, false, k2Settings.requests, k2SettingsCurr.requests, ref bChanged);

            return newSettings;
        }

        /// <summary>
        /// Does nothing and returns false when customsettingsEnv is blank. Returns true only when
        /// that file was rewritten. The caller's settings are the fourth argument and the custom
        /// environment path is the last.
        /// </summary>
        public static bool SaveTo(string appsettings, string appsettingsEnv, string customsettings, K2SettingsAPI k2Settings, string customsettingsEnv)
        {
            if (!string.IsNullOrWhiteSpace(customsettingsEnv))
            {
                // Read settings from appsettings.json & optional appsetting.environment.json files merged values
                var k2SettingsCurr = new K2SettingsAPI();
                using (StreamReader filechannel = new StreamReader(appsettings))
                {
                    k2SettingsCurr = JsonConvert.DeserializeObject<K2ContainerSettingsAPI>(filechannel.ReadToEnd()).settings;
                }
                if (!string.IsNullOrWhiteSpace(appsettingsEnv))
                {
                    using (StreamReader filechannel = new StreamReader(appsettingsEnv))
                    {
                        var k2SettingsEnvCurr = JsonConvert.DeserializeObject<K2ContainerSettingsAPI>(filechannel.ReadToEnd()).settings;
                        k2SettingsCurr.Merge(k2SettingsEnvCurr);
                    }
                }
                // Custom settings for backward compatibility
                if (!string.IsNullOrWhiteSpace(customsettings))
                {
                    using (StreamReader filechannel = new StreamReader(customsettings))
                    {
                        var k2SettingsCustom = JsonConvert.DeserializeObject<K2ContainerSettingsAPI>(filechannel.ReadToEnd())?.settings;
                        k2SettingsCurr.Merge(k2SettingsCustom);
                    }
                }

                // Despite its name, this holds the custom environment file's present contents. It
                // stays an empty instance when the file deserializes to a null container or null
                // settings.
                var k2SettingsRef = new K2SettingsAPI();
                using (StreamReader filechannel = new StreamReader(customsettingsEnv))
                {
                    k2SettingsRef = JsonConvert.DeserializeObject<K2ContainerSettingsAPI>(filechannel.ReadToEnd())?.settings ?? k2SettingsRef;
                }

                bool bChanged = false;

                // Positions matter: the merged base layers fill the reference slot and the custom
                // environment contents fill the current slot. Values equal to the base are
                // therefore removed from that file.
                var newSettings = ToBeSaved(k2SettingsCurr, k2Settings, k2SettingsRef, ref bChanged);
                if (bChanged)
                {
                    // File.CreateText overwrites the file. Returning inside the using block still
                    // disposes the writer, which flushes the JSON.
                    using (StreamWriter filechannel = File.CreateText(customsettingsEnv))
                    {
                        // Nulls are omitted, so dropped values vanish from the file, and on the
                        // next Load the base layers supply them.
                        var strJSON = JsonConvert.SerializeObject(new K2ContainerSettingsAPI() { settings = newSettings }, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                        filechannel.Write(strJSON);
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Json.NET uses this public parameterless constructor when deserializing, even though
        /// another constructor exists.
        /// </summary>
        public K2SettingsAPI()
        {
        }

        /// <summary>
        /// Copies by merging into an empty instance. Each nested section is built with its own copy
        /// constructor, so the copy gets its own section objects.
        /// </summary>
        public K2SettingsAPI(K2SettingsAPI refSettings)
        {
            Merge(refSettings);
        }

        /// <summary>
        /// A null layer changes nothing. Strings overwrite only when non-blank, so a layer cannot
        /// clear a value to empty. custRel overwrites whenever it is non-null, and sections are
        /// created by copy or merged recursively.
        /// </summary>
        public void Merge(K2SettingsAPI envSettings)
        {
            if (envSettings != null)
            {
                if (envSettings.custRel != null)
                {
                    custRel = envSettings.custRel;
                }
                if (!string.IsNullOrWhiteSpace(envSettings.appdatapath))
                {
                    appdatapath = envSettings.appdatapath;
                }
                if (!string.IsNullOrWhiteSpace(envSettings.apppathM4GO))
                {
                    apppathM4GO = envSettings.apppathM4GO;
                }
                if (!string.IsNullOrWhiteSpace(envSettings.custpathM4GO))
                {
                    custpathM4GO = envSettings.custpathM4GO;
                }
                if (!string.IsNullOrWhiteSpace(envSettings.apppathMagoWeb))
                {
                    apppathMagoWeb = envSettings.apppathMagoWeb;
                }
                if (envSettings.syssql != null)
                {
                    if (syssql == null)
                        syssql = new K2SysSql(envSettings.syssql);
                    else
                        syssql.Merge(envSettings.syssql);
                }
                // Lists merge by position: entry i of the layer is merged into entry i here, and
                // extra layer entries are appended as copies. Entries beyond the layer's length
                // are kept. Example: 3 entries here and 1 in the layer gives the first merged and
                // the other two unchanged.
                if (envSettings.compsql != null)
                {
                    if (compsql == null)
                        compsql = Enumerable.Empty<K2CompanySql>();
                    for (int i = 0; i < envSettings.compsql.Count(); i++)
                    {
                        if (i < compsql.Count())
                            compsql.ElementAt(i).Merge(envSettings.compsql.ElementAt(i));
                        else
                            compsql = compsql.Append(new K2CompanySql(envSettings.compsql.ElementAt(i)));
                    }
                }
                if (envSettings.configsql != null)
                {
                    if (configsql == null)
                        configsql = new K2ConfigSql(envSettings.configsql);
                    else
                        configsql.Merge(envSettings.configsql);
                }
                if (envSettings.email != null)
                {
                    if (email == null)
                        email = new K2eMail(envSettings.email);
                    else
                        email.Merge(envSettings.email);
                }
                if (envSettings.K2_Server != null)
                {
                    if (K2_Server == null)
                        K2_Server = new K2WebService(envSettings.K2_Server);
                    else
                        K2_Server.Merge(envSettings.K2_Server);
                }
                if (envSettings.M4GOLoginManager != null)
                {
                    if (M4GOLoginManager == null)
                        M4GOLoginManager = new K2WebService(envSettings.M4GOLoginManager);
                    else
                        M4GOLoginManager.Merge(envSettings.M4GOLoginManager);
                }
                if (envSettings.M4GOTbServices != null)
                {
                    if (M4GOTbServices == null)
                        M4GOTbServices = new K2WebService(envSettings.M4GOTbServices);
                    else
                        M4GOTbServices.Merge(envSettings.M4GOTbServices);
                }
                if (envSettings.M4GOLockManager != null)
                {
                    if (M4GOLockManager == null)
                        M4GOLockManager = new K2WebService(envSettings.M4GOLockManager);
                    else
                        M4GOLockManager.Merge(envSettings.M4GOLockManager);
                }
                // Same positional merge as compsql, for the subscription list.
                if (envSettings.MagoWebSubscriptions != null)
                {
                    if (MagoWebSubscriptions == null)
                        MagoWebSubscriptions = Enumerable.Empty<K2WebService>();
                    for (int i = 0; i < envSettings.MagoWebSubscriptions.Count(); i++)
                    {
                        if (i < MagoWebSubscriptions.Count())
                            MagoWebSubscriptions.ElementAt(i).Merge(envSettings.MagoWebSubscriptions.ElementAt(i));
                        else
                            MagoWebSubscriptions = MagoWebSubscriptions.Append(new K2WebService(envSettings.MagoWebSubscriptions.ElementAt(i)));
                    }
                }
                if (envSettings.requests != null)
                {
                    if (requests == null)
                        requests = new K2Requests(envSettings.requests);
                    else
                        requests.Merge(envSettings.requests);
                }
            }
        }
    }
    /// <summary>
    /// Database connection fields shared by the SQL sections. Each field may be null when a layer
    /// does not set it.
    /// </summary>
    public class K2Sql
    {
        /// <summary>
        /// Set by ToBeSaved and read by callers that drop a whole list whose elements all match the
        /// base. JsonIgnore keeps it out of saved files.
        /// </summary>
        [JsonIgnore]
        public bool m_SameAsReference;                               // "pointer" to reference when ignored
        public string server { get; set; }                           // Server name or address
        public string database { get; set; }                         // Database name on the server
        public string login { get; set; }                            // Server login name
        public string password { get; set; }                         // Password for the login on the server
        public int? timeout { get; set; }                            // Connection timeout in milliseconds

        /// <summary>
        /// An empty string counts as set here, and only null counts as missing.
        /// </summary>
        public bool IsNull()
        {
            return (server == null && database == null && login == null && password == null && timeout == null);
        }

        /// <summary>
        /// Null arguments become empty instances so each field comparison has a value to work on.
        /// Returns null when no field remains to store, and callers then omit the section or list
        /// entry.
        /// </summary>
        internal static K2Sql ToBeSaved(K2Sql k2SettingsRef, bool bIgnoreRef, K2Sql k2Settings, K2Sql k2SettingsCurr, ref bool bChanged)
        {
            if (k2SettingsRef == null) k2SettingsRef = new K2Sql();
            if (k2Settings == null) k2Settings = new K2Sql();
            if (k2SettingsCurr == null) k2SettingsCurr = new K2Sql();

            var newSettings = new K2Sql();
            newSettings.server = K2SettingsAPI.ToBeSaved(k2SettingsRef.server, bIgnoreRef, k2Settings.server, k2SettingsCurr.server, ref bChanged);
            newSettings.database = K2SettingsAPI.ToBeSaved(k2SettingsRef.database, bIgnoreRef, k2Settings.database, k2SettingsCurr.database, ref bChanged);
            newSettings.login = K2SettingsAPI.ToBeSaved(k2SettingsRef.login, bIgnoreRef, k2Settings.login, k2SettingsCurr.login, ref bChanged);
            newSettings.password = K2SettingsAPI.ToBeSaved(k2SettingsRef.password, bIgnoreRef, k2Settings.password, k2SettingsCurr.password, ref bChanged);
            newSettings.timeout = K2SettingsAPI.ToBeSaved(k2SettingsRef.timeout, bIgnoreRef, k2Settings.timeout, k2SettingsCurr.timeout, ref bChanged);

            if (newSettings.IsNull())
                return null;

            // True only with bIgnoreRef and every stored field equal to the base. String ==
            // compares by value and int? == compares values, with null equal to null. Example:
            // base server "S" and stored server "S" with the other four fields null on both sides
            // gives true.
            newSettings.m_SameAsReference = bIgnoreRef &&
                                            newSettings.server == k2SettingsRef.server && newSettings.database == k2SettingsRef.database &&
                                            newSettings.login == k2SettingsRef.login && newSettings.password == k2SettingsRef.password &&
                                            newSettings.timeout == k2SettingsRef.timeout;

            return newSettings;
        }


        public K2Sql()
        {
        }

        public K2Sql(K2Sql refSql)
        {
            Merge(refSql);
        }

        /// <summary>
        /// Same overwrite rules as the root Merge: strings only when non-blank, and timeout
        /// whenever it is non-null, including 0.
        /// </summary>
        public void Merge(K2Sql envSql)
        {
            if (envSql != null)
            {
                if (!string.IsNullOrWhiteSpace(envSql.server))
                {
                    server = envSql.server;
                }
                if (!string.IsNullOrWhiteSpace(envSql.database))
                {
                    database = envSql.database;
                }
                if (!string.IsNullOrWhiteSpace(envSql.login))
                {
                    login = envSql.login;
                }
                if (!string.IsNullOrWhiteSpace(envSql.password))
                {
                    password = envSql.password;
                }
                if (envSql.timeout != null)
                {
                    timeout = envSql.timeout;
                }
            }
        }

        /// <summary>
        /// Works in place on the four string fields using K2Crypt and the given key. Blank fields
        /// and timeout are left as they are, and sql must not be null.
        /// </summary>
        public static void Decrypt(K2Sql sql, string Key)
        {
            if (!string.IsNullOrWhiteSpace(sql.server)) sql.server = K2Crypt.DecryptString(sql.server, Key);
            if (!string.IsNullOrWhiteSpace(sql.database)) sql.database = K2Crypt.DecryptString(sql.database, Key);
            if (!string.IsNullOrWhiteSpace(sql.login)) sql.login = K2Crypt.DecryptString(sql.login, Key);
            if (!string.IsNullOrWhiteSpace(sql.password)) sql.password = K2Crypt.DecryptString(sql.password, Key);
        }

        /// <summary>
        /// Mirror of Decrypt, replacing each non-blank string field with K2Crypt's encrypted form.
        /// </summary>
        public static void Encrypt(K2Sql sql, string Key)
        {
            if (!string.IsNullOrWhiteSpace(sql.server)) sql.server = K2Crypt.EncryptString(sql.server, Key);
            if (!string.IsNullOrWhiteSpace(sql.database)) sql.database = K2Crypt.EncryptString(sql.database, Key);
            if (!string.IsNullOrWhiteSpace(sql.login)) sql.login = K2Crypt.EncryptString(sql.login, Key);
            if (!string.IsNullOrWhiteSpace(sql.password)) sql.password = K2Crypt.EncryptString(sql.password, Key);
        }
    }

    /// <summary>
    /// System-database connection that adds a provider name and a list of alternative logins to the
    /// base fields.
    /// </summary>
    public class K2SysSql : K2Sql
    {
        public string M4GOsqlprovider { get; set; }                  // M4 SQL Adapter DLL File name
        public IEnumerable<K2SqlLogin> users { get; set; }           // Optional user credentials to override stored ones in Current M4W.login/M4W.password - M4 Logins that can connect to the DB
        /// <summary>
        /// Append-and-reassign pattern, creating an empty sequence when users is null.
        /// </summary>
        public void AddUser(K2SqlLogin user)
        {
            if (users == null) users = Enumerable.Empty<K2SqlLogin>();
            users = users.Append(user);
        }
        /// <summary>
        /// Returns the first user whose server and login both match, ignoring case under the
        /// current culture. Returns null when users is null or nothing matches. String.Compare
        /// treats two nulls as equal, so a null server matches a user with a null server.
        /// </summary>
        public K2SqlLogin Get(string server, string login)
        {
            if (users != null)
            {
                foreach (K2SqlLogin user in users)
                {
                    if (String.Compare(user.server, server, true) == 0 &&
                        String.Compare(user.login, login, true) == 0)
                        return user;
                }
            }
            return null;
        }

        /// <summary>
        /// Hides rather than overrides the base method, so a call through a K2Sql-typed reference
        /// runs the base check instead. A null or empty users list counts as empty.
        /// </summary>
        public new bool IsNull()
        {
            return base.IsNull() && (users == null || users.Count() == 0);
        }

        /// <summary>
        /// The base fields are decided first by K2Sql.ToBeSaved. When that returns null, the K2Sql
        /// constructor overload copies nothing and the base part stays empty. bChanged accumulates
        /// across the base fields, the provider and every user.
        /// </summary>
        internal static new K2SysSql ToBeSaved(K2SysSql k2SettingsRef, bool bIgnoreRef, K2SysSql k2Settings, K2SysSql k2SettingsCurr, ref bool bChanged)
        {
            if (k2SettingsRef == null) k2SettingsRef = new K2SysSql();
            if (k2Settings == null) k2Settings = new K2SysSql();
            if (k2SettingsCurr == null) k2SettingsCurr = new K2SysSql();

            var newSettings = new K2SysSql(K2Sql.ToBeSaved(k2SettingsRef, bIgnoreRef, k2Settings, k2SettingsCurr, ref bChanged));

            newSettings.M4GOsqlprovider = K2SettingsAPI.ToBeSaved(k2SettingsRef.M4GOsqlprovider, bIgnoreRef, k2Settings.M4GOsqlprovider, k2SettingsCurr.M4GOsqlprovider, ref bChanged);

            // Longest-of-three count over the users lists, as in the root method's compsql pass.
            var iCount = 0;
            if (k2Settings.users != null)
                iCount = k2Settings.users.Count();
            if (k2SettingsRef.users != null && k2SettingsRef.users.Count() > iCount)
                iCount = k2SettingsRef.users.Count();
            if (k2SettingsCurr.users != null && k2SettingsCurr.users.Count() > iCount)
                iCount = k2SettingsCurr.users.Count();

            if (iCount > 0)
            {
                newSettings.users = Enumerable.Empty<K2SqlLogin>();
                var bAllSameAsReference = true;
                for (int i = 0; i < iCount; i++)
                {
                    // Users are processed with bIgnoreRef true, so each kept user keeps its values
                    // even when they match the base.
                    var User = K2SqlLogin.ToBeSaved(((k2SettingsRef.users != null && i < k2SettingsRef.users.Count()) ? k2SettingsRef.users.ElementAt(i) : null), true,
                        ((k2Settings.users != null && i < k2Settings.users.Count()) ? k2Settings.users.ElementAt(i) : null),
                        ((k2SettingsCurr.users != null && i < k2SettingsCurr.users.Count()) ? k2SettingsCurr.users.ElementAt(i) : null), ref bChanged);

                    if (User != null)
                    {
                        newSettings.users = newSettings.users.Append(User);
                        bAllSameAsReference &= User.m_SameAsReference;
                    }
                }
                // Users are omitted when all kept users match the base or none was kept, which
                // lets the base list apply on reload.
                if (bAllSameAsReference)
                    newSettings.users = null;
            }

            // Uses the hiding IsNull above, which checks the five base fields and the users list.
            if (newSettings.IsNull())
                return null;

            newSettings.m_SameAsReference &= bIgnoreRef                                                             // If ignored ref and still no values differences...
                                            &&  newSettings.M4GOsqlprovider == k2SettingsRef.M4GOsqlprovider;

            if (newSettings.m_SameAsReference && newSettings.users != null)                                         // If still same per ref...
            {
                foreach (var u in newSettings.users)
                {
                    if (u == null || !u.m_SameAsReference)                                                              // Test all users are Same per Ref...
                        newSettings.m_SameAsReference = false;
                }
            }

            return newSettings;
        }
        
        public K2SysSql()
        {
        }

        /// <summary>
        /// Resolves to Merge(K2SysSql), so the base fields, the provider and the users are all
        /// copied.
        /// </summary>
        public K2SysSql(K2SysSql refSql)
        {
            Merge(refSql);
        }

        /// <summary>
        /// Copies only the five base connection fields, leaving M4GOsqlprovider and users null.
        /// </summary>
        public K2SysSql(K2Sql refSql)
        {
            base.Merge(refSql);
        }

        /// <summary>
        /// The base fields are merged first, then the provider when non-blank.
        /// </summary>
        public void Merge(K2SysSql envSysSql)
        {
            base.Merge(envSysSql);
            if (envSysSql != null)
            {
                if (!string.IsNullOrWhiteSpace(envSysSql.M4GOsqlprovider))
                {
                    M4GOsqlprovider = envSysSql.M4GOsqlprovider;
                }
                // Users merge by position like compsql: matching indexes are merged in place and
                // extra entries are appended as copies.
                if (envSysSql.users != null)
                {
                    if (users == null)
                        users = Enumerable.Empty<K2SqlLogin>();
                    for (int i = 0; i < envSysSql.users.Count();i++)
                    {
                        if (i < users.Count())
                            users.ElementAt(i).Merge(envSysSql.users.ElementAt(i));
                        else
                            users = users.Append(new K2SqlLogin(envSysSql.users.ElementAt(i)));
                    }
                }
            }
        }
    }
}
