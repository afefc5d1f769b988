/*
 * Loads a layered JSON configuration of up to four files and writes back only the part that
 * belongs in the last, environment-specific custom file. Each file is wrapped in a
 * UPContainerSettingsAPI whose settings property holds a tree rooted at UPSettingsAPI. Loading
 * starts from the base file and folds each later file in with Merge: a value present in a later
 * file replaces the earlier one, and an absent (null) value leaves it alone. Saving rebuilds the
 * merged reference from the first three files, reads the fourth, and walks the tree through the
 * static ToBeSaved methods, sharing one ref flag that decides whether the file is rewritten. The
 * nested classes repeat one pattern: IsNull, a static ToBeSaved, a copy constructor and Merge.
 */
using Newtonsoft.Json;
using System;
using System.IO;

namespace MeldeVia.Server
{
    /// <summary>
    /// Root of the settings tree: one nullable scalar plus six nested sections. Any section may be
    /// null when no loaded file supplied it, and every method here tolerates that.
    /// </summary>
    public class UPSettingsAPI
    {
        #region Base Settings
        /// <summary>
        /// Nullable so that a file which omits it leaves the value from an earlier layer in place
        /// during Merge. It also lets ToBeSaved see an absent value as different from a present
        /// one.
        /// </summary>
        public int? custRel { get; set; }
        #endregion

        #region Services
        /// <summary>
        /// These three sections share the K2WebService type but are merged and saved independently,
        /// each under its own property name.
        /// </summary>
        public K2WebService            K2_Server                 { get; set; }
        public K2WebService            UP_OnLine                 { get; set; }
        public K2WebService            SpeedUPOnLineComponents   { get; set; }
        /// <summary>
        /// Both handlers derive from K2WinService and add nested sections of their own; their Merge
        /// and ToBeSaved handle the base part first and the derived part after.
        /// </summary>
        public UPNotifyHandler         NotifyHandler             { get; set; }
        public UPRequestHandler        RequestHandler            { get; set; }
        #endregion

        #region Requests
        /// <summary>
        /// Holds the API groups; SaveTo serializes it under this property name.
        /// </summary>
        public UPRequests                           requests     { get; set; }
        #endregion

        /// <summary>
        /// Layers run in a fixed order: base file, base environment overlay, custom file, custom
        /// environment overlay. A later layer wins for every value it sets, so reordering these
        /// blocks changes which file overrides which.
        /// </summary>
        public static UPSettingsAPI Load(string appsettings, string appsettingsEnv, string customsettings, string customsettingsEnv)
        {
            // This empty instance is replaced by the base file's settings object on the next step,
            // so the base file alone decides the starting tree.
            UPSettingsAPI ret = new UPSettingsAPI();
            // The base file is required; StreamReader throws FileNotFoundException when the path
            // does not exist.
            using (var file = new StreamReader(appsettings))
            {
                var settings = JsonConvert.DeserializeObject<UPContainerSettingsAPI>(file.ReadToEnd());
                ret = settings.settings;
            }

            // The overlay for the base file is optional, and a null, empty or whitespace path
            // skips it. Because it is merged after the base file, any value it sets replaces the
            // base value.
            if (!String.IsNullOrWhiteSpace(appsettingsEnv))
            {
                using (var file = new StreamReader(appsettingsEnv))
                {
                    var settings = JsonConvert.DeserializeObject<UPContainerSettingsAPI>(file.ReadToEnd());
                    ret.Merge(settings.settings);
                }
            }

            // The custom file is always opened, but settings?.settings lets its content
            // deserialize to null without throwing. In that case Merge receives null and leaves
            // the tree unchanged.
            using (var file = new StreamReader(customsettings))
            {
                var settings = JsonConvert.DeserializeObject<UPContainerSettingsAPI>(file.ReadToEnd());
                ret.Merge(settings?.settings);
            }

            // This is the last layer, so its values override all three earlier files, and it is
            // also the only file SaveTo writes. Example: base custRel 1, custom file omits it,
            // this file sets 4, and the result is 4; if this file omits it too, 1 survives.
            if (!String.IsNullOrWhiteSpace(customsettingsEnv))
            {
                using (var file = new StreamReader(customsettingsEnv))
                {
                    var settings = JsonConvert.DeserializeObject<UPContainerSettingsAPI>(file.ReadToEnd());
                    ret.Merge(settings.settings);
                }
            }

            return ret;
        }

        /// <summary>
        /// Computes the tree to write into the environment-specific custom file. upSettingsRef is
        /// the merge of the layers below that file, upSettings holds the values the caller wants
        /// stored, and upSettingsCurr is what the file holds now. bChanged comes back true when the
        /// stored content must change.
        /// </summary>
        internal static UPSettingsAPI ToBeSaved(UPSettingsAPI upSettingsRef,
                                                UPSettingsAPI upSettings,
                                                UPSettingsAPI upSettingsCurr,
                                                ref Boolean bChanged)
        {
            // This assignment discards any value the caller passed in, so the flag starts from
            // this comparison alone before the nested calls see it. Nullable comparison counts
            // null against 5 as a change and null against null as none.
            bChanged = (upSettings.custRel != upSettingsCurr.custRel);
            // custRel is copied from upSettings with no comparison against the reference. Each
            // section goes through its own ToBeSaved with bIgnoreRef false. The initializer
            // evaluates these calls in the written order, and all of them share the same ref flag.
            return new UPSettingsAPI {  custRel               = upSettings.custRel,
                                        K2_Server             = K2WebService.ToBeSaved(upSettingsRef.K2_Server,       false, upSettings.K2_Server,               upSettingsCurr.K2_Server,           ref bChanged),
                                        UP_OnLine             = K2WebService.ToBeSaved(upSettingsRef.UP_OnLine,       false, upSettings.UP_OnLine,               upSettingsCurr.UP_OnLine,           ref bChanged),
                                        SpeedUPOnLineComponents=K2WebService.ToBeSaved(upSettingsRef.SpeedUPOnLineComponents,false,upSettings.SpeedUPOnLineComponents,upSettingsCurr.SpeedUPOnLineComponents,ref bChanged),
                                        NotifyHandler         = UPNotifyHandler.ToBeSaved(upSettingsRef.NotifyHandler,false, upSettings.NotifyHandler,           upSettingsCurr.NotifyHandler,       ref bChanged),
                                        RequestHandler        = UPRequestHandler.ToBeSaved(upSettingsRef.RequestHandler, false, upSettings.RequestHandler,          upSettingsCurr.RequestHandler,      ref bChanged),
                                        requests              = UPRequests.ToBeSaved(upSettingsRef.requests, false, upSettings.requests,                            upSettingsCurr.requests,            ref bChanged),
                                    };
        }

        /// <summary>
        /// Returns true only when the environment-specific custom file was rewritten. Unlike Load,
        /// the tree to save sits between customsettings and customsettingsEnv in the parameter
        /// list, so calls with positional arguments must keep that order.
        /// </summary>
        public static Boolean SaveTo(string appsettings,
                                     string appsettingsEnv,
                                     string customsettings,
                                     UPSettingsAPI upSettings,
                                     string customsettingsEnv)
        {
            // Without an environment custom file there is nowhere to write, so nothing is read and
            // the method returns false.
            if (!String.IsNullOrWhiteSpace(customsettingsEnv))
            {
                // Rebuilds the reference from disk in the same order Load uses for the first three
                // layers. The nested ToBeSaved calls then see the values that would apply without
                // the target file.
                UPSettingsAPI appsettingsRef = new UPSettingsAPI();
                using (var file = new StreamReader(appsettings))
                {
                    var settings = JsonConvert.DeserializeObject<UPContainerSettingsAPI>(file.ReadToEnd());
                    appsettingsRef = settings.settings;
                }

                if (!String.IsNullOrWhiteSpace(appsettingsEnv))
                {
                    using (var env_file = new StreamReader(appsettingsEnv))
                    {
                        var settings = JsonConvert.DeserializeObject<UPContainerSettingsAPI>(env_file.ReadToEnd());
                        appsettingsRef.Merge(settings.settings);
                    }
                }
                // Unlike Load, a blank customsettings path is skipped here instead of being
                // opened.
                if (!String.IsNullOrWhiteSpace(customsettings))
                {
                    using (var custom_file = new StreamReader(customsettings))
                    {
                        var settings = JsonConvert.DeserializeObject<UPContainerSettingsAPI>(custom_file.ReadToEnd());
                        appsettingsRef.Merge(settings?.settings);
                    }
                }

                // Holds the target file's current content. The file must already exist, because
                // StreamReader opens it for reading before any write.
                UPSettingsAPI customsettingsCurr = new UPSettingsAPI();
                using (var file = new StreamReader(customsettingsEnv))
                {
                    var settings = JsonConvert.DeserializeObject<UPContainerSettingsAPI>(file.ReadToEnd());
                    // Keeps the empty instance when the file yields a null container or a
                    // container without settings. This guarantees ToBeSaved a non-null current
                    // tree, which it needs because it reads upSettingsCurr.custRel directly.
                    customsettingsCurr = settings?.settings ?? customsettingsCurr;
                }


                // This initial value is overwritten by ToBeSaved on its first statement.
                Boolean bChanged = false;
                var toBeCustomSettings = ToBeSaved(appsettingsRef, upSettings, customsettingsCurr, ref bChanged);
                // When nothing changed, the file is left untouched and control falls through to
                // return false.
                if (bChanged)
                {
                    // File.CreateText creates or truncates the file, so its whole content is
                    // replaced by the computed tree rather than patched.
                    using (StreamWriter file = File.CreateText(customsettingsEnv))
                    {
                        // NullValueHandling.Ignore drops every null member, so sections that
                        // ToBeSaved collapsed to null and unset nullable values do not appear in
                        // the output. Formatting.Indented keeps the file readable.
                        String toSave = JsonConvert.SerializeObject(new UPContainerSettingsAPI
                        {
                            settings = toBeCustomSettings
                        }
                            ,Formatting.Indented
                            ,new JsonSerializerSettings
                            {
                                NullValueHandling = NullValueHandling.Ignore
                            }); ;
                        file.Write(toSave);
                        // Returning inside the using block still disposes the writer, which
                        // flushes the text to disk.
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Parameterless constructor used for empty placeholders; Json.NET also calls it when
        /// deserializing.
        /// </summary>
        public UPSettingsAPI()
        {
        }

        /// <summary>
        /// create from refSettings
        /// </summary>
        /// <param name="refSettings"></param>
        public UPSettingsAPI(UPSettingsAPI refSettings)
        {
            // Copy construction is a merge into an empty object. Only values present in
            // refSettings are set, and each nested section becomes a new instance built from
            // refSettings' section instead of a shared reference. A null argument yields an empty
            // object.
            Merge(refSettings);
        }

        /// <summary>
        /// merge envSettings into these settings
        /// </summary>
        /// <param name="envSettings"></param>
        public void Merge(UPSettingsAPI envSettings)
        {
            // A null overlay is a no-op, which lets Load pass settings?.settings straight through.
            if (envSettings != null)
            {
                // Only a present value overrides. Example: this.custRel 2 with an overlay value of
                // null stays 2; an overlay value of 7 makes it 7.
                if (envSettings.custRel.HasValue)
                {
                    custRel = envSettings.custRel.Value;
                }
                // Every section follows one rule. If the overlay lacks it, ours is kept. If we
                // lack it, we get a fresh copy through the copy constructor. If both have it, they
                // merge recursively, so deeper fields obey the same override rule.
                if (envSettings.K2_Server != null)
                {
                    // Building a new instance instead of assigning envSettings.K2_Server means
                    // later merges into this tree modify this object's section, not the overlay's.
                    if (this.K2_Server == null)
                    {
                        this.K2_Server = new K2WebService(envSettings.K2_Server);
                    }
                    else
                    {
                        this.K2_Server.Merge(envSettings.K2_Server);
                    }
                }
                // Same rule as K2_Server, applied to UP_OnLine.
                if (envSettings.UP_OnLine != null)
                {
                    if (this.UP_OnLine == null)
                    {
                        this.UP_OnLine = new K2WebService(envSettings.UP_OnLine);
                    }
                    else
                    {
                        this.UP_OnLine.Merge(envSettings.UP_OnLine);
                    }
                }
                // Same rule, applied to SpeedUPOnLineComponents.
                if (envSettings.SpeedUPOnLineComponents != null)
                {
                    if (this.SpeedUPOnLineComponents == null)
                    {
                        this.SpeedUPOnLineComponents = new K2WebService(envSettings.SpeedUPOnLineComponents);
                    }
                    else
                    {
                        this.SpeedUPOnLineComponents.Merge(envSettings.SpeedUPOnLineComponents);
                    }
                }
                // The handler copy constructor and Merge cover both the K2WinService part and the
                // derived sections.
                if (envSettings.NotifyHandler != null)
                {
                    if (this.NotifyHandler == null)
                    {
                        this.NotifyHandler = new UPNotifyHandler(envSettings.NotifyHandler);
                    }
                    else
                    {
                        this.NotifyHandler.Merge(envSettings.NotifyHandler);
                    }
                }
                if (envSettings.RequestHandler != null)
                {
                    if (this.RequestHandler == null)
                    {
                        this.RequestHandler = new UPRequestHandler(envSettings.RequestHandler);
                    }
                    else
                    {
                        this.RequestHandler.Merge(envSettings.RequestHandler);
                    }
                }
                // Same rule again; the individual API groups are handled inside UPRequests.Merge.
                if (envSettings.requests != null)
                {
                    if (this.requests == null)
                    {
                        this.requests = new UPRequests(envSettings.requests);
                    }
                    else
                    {
                        this.requests.Merge(envSettings.requests);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Extends K2WinService settings with a nullable minutes value, a UPMaintenanceKeep section and
    /// a checks section. Each operation runs the base-class version first and then handles these
    /// three.
    /// </summary>
    public class UPNotifyHandler : K2WinService
    {
        public int? maintenanceminutes { get; set; }
        public UPMaintenanceKeep Keep { get; set; }
        public K2CheckWinService checks { get; set; }

        /// <summary>
        /// The new modifier hides the base IsNull, so a call through a K2WinService-typed reference
        /// runs only the base check. Here the handler counts as empty only when the base fields,
        /// maintenanceminutes and both subsections are all absent or empty.
        /// </summary>
        new public bool IsNull()
        {
            return base.IsNull() && !maintenanceminutes.HasValue && (Keep == null || Keep.IsNull()) && (checks == null || checks.IsNull());
        }

        /// <summary>
        /// Lets K2WinService.ToBeSaved compute the base-class part, copies that part into a fresh
        /// handler, then computes each derived field with its own helper. All calls share the same
        /// ref flag.
        /// </summary>
        internal static new UPNotifyHandler ToBeSaved(UPNotifyHandler upSettingsRef,
                                                        Boolean bIgnoreRef,
                                                        UPNotifyHandler upSettings,
                                                        UPNotifyHandler upSettingsCurr,
                                                        ref Boolean bChanged)
        {
            // Replacing null arguments with empty instances lets the field reads below run without
            // null checks. An empty instance simply has every value unset.
            if (upSettingsRef == null)
            {
                upSettingsRef = new UPNotifyHandler();
            }
            if (upSettings == null)
            {
                upSettings = new UPNotifyHandler();
            }
            if (upSettingsCurr == null)
            {
                upSettingsCurr = new UPNotifyHandler();
            }
            // The K2WinService constructor runs base.Merge only, so just the base-class fields of
            // the helper's result are copied; the derived fields are filled on the next three
            // statements.
            UPNotifyHandler entry = new UPNotifyHandler(K2WinService.ToBeSaved(upSettingsRef, bIgnoreRef, upSettings, upSettingsCurr, ref bChanged));
            // Nullable scalars go through the shared K2SettingsAPI helper, with the same
            // reference, wanted and current triple as the sections.
            entry.maintenanceminutes = K2SettingsAPI.ToBeSaved(upSettingsRef.maintenanceminutes, bIgnoreRef, upSettings.maintenanceminutes, upSettingsCurr.maintenanceminutes, ref bChanged);
            entry.Keep = UPMaintenanceKeep.ToBeSaved(upSettingsRef.Keep, bIgnoreRef, upSettings.Keep, upSettingsCurr.Keep, ref bChanged);
            entry.checks = K2CheckWinService.ToBeSaved(upSettingsRef.checks, bIgnoreRef, upSettings.checks, upSettingsCurr.checks, ref bChanged);

            // entry is typed UPNotifyHandler, so the derived IsNull runs here. Returning null is
            // what keeps an empty handler out of the written JSON. The check happens before the
            // flag is computed, so a null result carries no flag.
            if (entry.IsNull())
            { 
                return null;
            }
            // && binds tighter than ||, so each subsection term reads as "both null, or present
            // here and marked same as reference". The whole expression also requires the flag
            // inherited from the base part and bIgnoreRef true. It is therefore false for every
            // call reached from UPSettingsAPI.ToBeSaved, which passes false.
            entry.m_SameAsReference = entry.m_SameAsReference
                                    && (bIgnoreRef && entry.maintenanceminutes == upSettingsRef.maintenanceminutes 
                                    && (((entry.Keep == null) && (upSettingsRef.Keep == null)) || ((entry.Keep != null) && entry.Keep.m_SameAsReference))
                                    && ((entry.checks == null) && (upSettingsRef.checks == null) || ((entry.checks != null) && entry.checks.m_SameAsReference)));
            return entry;
        }

        public UPNotifyHandler() : base()
        {
        }

        /// <summary>
        /// create from refNotifHandler
        /// </summary>
        /// <param name="refNotifHandler"></param>
        public UPNotifyHandler(UPNotifyHandler refNotifHandler)
        {
            // Runs the derived Merge, which calls base.Merge first, so both base and derived
            // fields are copied.
            Merge(refNotifHandler);
        }

        /// <summary>
        /// Copies only the base-class part; maintenanceminutes, Keep and checks stay null until the
        /// caller sets them, as ToBeSaved does.
        /// </summary>
        public UPNotifyHandler(K2WinService refWinService)
        {
            base.Merge(refWinService);
        }

        /// <summary>
        /// merge envNotifyHandler into this handler
        /// </summary>
        /// <param name="envNotifyHandler"></param>
        public void Merge(UPNotifyHandler envNotifyHandler)
        {
            // The base fields are merged before the null check below, so base.Merge receives
            // envNotifyHandler even when it is null.
            base.Merge(envNotifyHandler);
            if (envNotifyHandler != null)
            {
                // Scalar rule: only a present value overrides, so an overlay without
                // maintenanceminutes keeps the current one.
                if (envNotifyHandler.maintenanceminutes.HasValue)
                {
                    maintenanceminutes = envNotifyHandler.maintenanceminutes.Value;
                }
                // Same section rule as in UPSettingsAPI.Merge: copy when missing here, merge when
                // present in both.
                if (envNotifyHandler.Keep != null)
                {
                    if (this.Keep == null)
                    {
                        this.Keep = new UPMaintenanceKeep(envNotifyHandler.Keep);
                    }
                    else
                    {
                        this.Keep.Merge(envNotifyHandler.Keep);
                    }
                }
                if (envNotifyHandler.checks != null)
                {
                    if (this.checks == null)
                    {
                        this.checks = new K2CheckWinService(envNotifyHandler.checks);
                    }
                    else
                    {
                        this.checks.Merge(envNotifyHandler.checks);
                    }
                }
            }
        }

    }

    /// <summary>
    /// The simplest node of the tree: two nullable hour values and no nested sections. Every
    /// recursion through UPNotifyHandler.Keep ends here.
    /// </summary>
    public class UPMaintenanceKeep
    {
        /// <summary>
        /// Not stored in appsettings.json - only for settings class
        /// </summary>
        [JsonIgnore]
        public Boolean m_SameAsReference;

        public int? donehours { get; set; }
        public int? failedhours { get; set; }

        /// <summary>
        /// Empty means both values are unset. A value of 0 counts as set, so a section holding only
        /// 0 is still written.
        /// </summary>
        public bool IsNull()
        {
            return !donehours.HasValue && !failedhours.HasValue;
        }

        /// <summary>
        /// Same null-to-empty pattern as the other nodes, with the two hour values computed by the
        /// K2SettingsAPI helper and the shared flag.
        /// </summary>
        internal static UPMaintenanceKeep ToBeSaved(UPMaintenanceKeep upSettingsRef,
                                                    Boolean bIgnoreRef,
                                                    UPMaintenanceKeep upSettings,
                                                    UPMaintenanceKeep upSettingsCurr,
                                                    ref Boolean bChanged)
        {
            if (upSettingsRef == null)
            {
                upSettingsRef = new UPMaintenanceKeep();
            }
            if (upSettings == null)
            {
                upSettings = new UPMaintenanceKeep();
            }
            if (upSettingsCurr == null)
            {
                upSettingsCurr = new UPMaintenanceKeep();
            }
            // Starts empty so that only the values returned by the helper end up in the result.
            UPMaintenanceKeep entry = new UPMaintenanceKeep();
            entry.donehours = K2SettingsAPI.ToBeSaved(upSettingsRef.donehours, bIgnoreRef, upSettings.donehours, upSettingsCurr.donehours, ref bChanged);
            entry.failedhours = K2SettingsAPI.ToBeSaved(upSettingsRef.failedhours, bIgnoreRef, upSettings.failedhours, upSettingsCurr.failedhours, ref bChanged);

            // An entry with both values null becomes null and is left out of the saved file.
            if (entry.IsNull())
            { 
                return null;
            }
            // Example: with bIgnoreRef true, donehours 24 in both the entry and the reference, and
            // failedhours null in both, the flag is true. Any difference, or bIgnoreRef false,
            // makes it false.
            entry.m_SameAsReference = (bIgnoreRef && entry.donehours == upSettingsRef.donehours && entry.failedhours == upSettingsRef.failedhours);
            return entry;
        }

        public UPMaintenanceKeep()
        {
        }

        /// <summary>
        /// create from refKeep
        /// </summary>
        /// <param name="refKeep"></param>
        public UPMaintenanceKeep(UPMaintenanceKeep refKeep)
        {
            // Merge into an empty object; a null refKeep leaves both values unset.
            Merge(refKeep);
        }

        /// <summary>
        /// merge envKeep into this entry
        /// </summary>
        /// <param name="envKeep"></param>
        public void Merge(UPMaintenanceKeep envKeep)
        {
            // Each hour value is overridden independently. An overlay setting only failedhours
            // keeps the current donehours.
            if (envKeep != null)
            {
                if (envKeep.donehours.HasValue)
                {
                    donehours = envKeep.donehours.Value;
                }
                if (envKeep.failedhours.HasValue)
                {
                    failedhours = envKeep.failedhours.Value;
                }
            }
        }
    }

    /// <summary>
    /// Same layering as UPNotifyHandler, but the only section added to K2WinService is checks.
    /// </summary>
    public class UPRequestHandler : K2WinService
    {
        public K2CheckWinService checks { get; set; }

        /// <summary>
        /// The new modifier hides the base check, as in UPNotifyHandler. Empty means the base part
        /// is empty and checks is absent or empty.
        /// </summary>
        new public bool IsNull()
        {
            return base.IsNull() && (checks == null || checks.IsNull());
        }

        /// <summary>
        /// Base part via K2WinService.ToBeSaved, then checks via its own helper, all sharing the
        /// ref flag.
        /// </summary>
        internal static new UPRequestHandler ToBeSaved(UPRequestHandler upSettingsRef,
                                                       Boolean bIgnoreRef,
                                                       UPRequestHandler upSettings,
                                                       UPRequestHandler upSettingsCurr,
                                                       ref Boolean bChanged)
        {
            if (upSettingsRef == null)
            {
                upSettingsRef = new UPRequestHandler();
            }
            if (upSettings == null)
            {
                upSettings = new UPRequestHandler();
            }
            if (upSettingsCurr == null)
            {
                upSettingsCurr = new UPRequestHandler();
            }
            // Only the base-class fields of the helper's result are copied by this constructor;
            // checks is assigned next.
            UPRequestHandler entry = new UPRequestHandler(K2WinService.ToBeSaved(upSettingsRef, bIgnoreRef, upSettings, upSettingsCurr, ref bChanged));
            entry.checks = K2CheckWinService.ToBeSaved(upSettingsRef.checks, bIgnoreRef, upSettings.checks, upSettingsCurr.checks, ref bChanged);

            // Uses the derived IsNull because entry is typed UPRequestHandler. An empty handler
            // returns null so it is omitted from the file.
            if (entry.IsNull())
            { 
                return null;
            }
            // Combines the inherited flag with bIgnoreRef and the checks test, which reads as
            // "both null, or present and marked same", so it is false whenever bIgnoreRef is
            // false.
            entry.m_SameAsReference = entry.m_SameAsReference
                                    && (bIgnoreRef && ((entry.checks == null) && (upSettingsRef.checks == null) || ((entry.checks != null) && entry.checks.m_SameAsReference)));
            return entry;
        }

        public UPRequestHandler() : base()
        {
        }

        /// <summary>
        /// create from refRequestHandler
        /// </summary>
        /// <param name="refRequestHandler"></param>
        public UPRequestHandler(UPRequestHandler refRequestHandler)
        {
            Merge(refRequestHandler);
        }

        /// <summary>
        /// Base-class copy only; checks stays null.
        /// </summary>
        public UPRequestHandler(K2WinService refWinService)
        {
            base.Merge(refWinService);
        }

        /// <summary>
        /// merge envRequestHandler into this handler
        /// </summary>
        /// <param name="envRequestHandler"></param>
        public void Merge(UPRequestHandler envRequestHandler)
        {
            // As in UPNotifyHandler, the base merge runs before the null check.
            base.Merge(envRequestHandler);
            if (envRequestHandler != null)
            {
                if (envRequestHandler.checks != null)
                {
                    if (this.checks == null)
                    {
                        this.checks = new K2CheckWinService(envRequestHandler.checks);
                    }
                    else
                    {
                        this.checks.Merge(envRequestHandler.checks);
                    }
                }
            }
        }

    }

    /// <summary>
    /// Container for six API groups with no values of its own. Its IsNull, ToBeSaved and Merge only
    /// delegate to the groups, in declaration order.
    /// </summary>
    public class UPRequests
    {
        /// <summary>
        /// Not stored in appsettings.json - only for settings class
        /// </summary>
        [JsonIgnore]
        public Boolean m_SameAsReference;

        public UPCompaniesAPI     Companies   { get; set; }
        public UPNotifiesAPI      Notifies    { get; set; }
        public UPJobsAPI          Jobs        { get; set; }
        public UPTasksAPI         Tasks       { get; set; }
        public UPRequestsAPI      Requests    { get; set; }
        public UPDataAPI          Data        { get; set; }

        /// <summary>
        /// Empty only when all six groups are absent or empty; one populated group keeps the whole
        /// container in the saved file.
        /// </summary>
        public bool IsNull()
        {
            return (Companies == null || Companies.IsNull())
                && (Notifies == null || Notifies.IsNull())
                && (Jobs == null || Jobs.IsNull())
                && (Tasks == null || Tasks.IsNull())
                && (Requests == null || Requests.IsNull())
                && (Data == null || Data.IsNull());
        }

        /// <summary>
        /// Same null-to-empty pattern; each group computes its own part with bIgnoreRef passed
        /// unchanged.
        /// </summary>
        internal static UPRequests ToBeSaved(UPRequests upSettingsRef,
                                             Boolean bIgnoreRef,
                                             UPRequests upSettings,
                                             UPRequests upSettingsCurr,
                                             ref Boolean bChanged)
        {
            if (upSettingsRef == null)
            {
                upSettingsRef = new UPRequests();
            }
            if (upSettings == null)
            {
                upSettings = new UPRequests();
            }
            if (upSettingsCurr == null)
            {
                upSettingsCurr = new UPRequests();
            }
            // The six groups run in declaration order and share one bChanged flag, so any group
            // can mark the file as changed.
            UPRequests entry = new UPRequests();
            entry.Companies = UPCompaniesAPI.ToBeSaved(upSettingsRef.Companies, bIgnoreRef, upSettings.Companies, upSettingsCurr.Companies, ref bChanged);
            entry.Notifies = UPNotifiesAPI.ToBeSaved(upSettingsRef.Notifies, bIgnoreRef, upSettings.Notifies, upSettingsCurr.Notifies, ref bChanged);
            entry.Jobs = UPJobsAPI.ToBeSaved(upSettingsRef.Jobs, bIgnoreRef, upSettings.Jobs, upSettingsCurr.Jobs, ref bChanged);
            entry.Tasks = UPTasksAPI.ToBeSaved(upSettingsRef.Tasks, bIgnoreRef, upSettings.Tasks, upSettingsCurr.Tasks, ref bChanged);
            entry.Requests = UPRequestsAPI.ToBeSaved(upSettingsRef.Requests, bIgnoreRef, upSettings.Requests, upSettingsCurr.Requests, ref bChanged);
            entry.Data = UPDataAPI.ToBeSaved(upSettingsRef.Data, bIgnoreRef, upSettings.Data, upSettingsCurr.Data, ref bChanged);

            // Collapses to null when no group kept anything, so SaveTo omits the requests key
            // entirely.
            if (entry.IsNull())
            { 
                return null;
            }
            // True only when bIgnoreRef is set and every group is either null in both entry and
            // reference or present and itself marked same as reference.
            entry.m_SameAsReference = (bIgnoreRef 
                                    && ((entry.Companies == null) && (upSettingsRef.Companies == null) || ((entry.Companies != null) && entry.Companies.m_SameAsReference))
                                    && ((entry.Notifies == null) && (upSettingsRef.Notifies == null) || ((entry.Notifies != null) && entry.Notifies.m_SameAsReference))
                                    && ((entry.Jobs == null) && (upSettingsRef.Jobs == null) || ((entry.Jobs != null) && entry.Jobs.m_SameAsReference))
                                    && ((entry.Tasks == null) && (upSettingsRef.Tasks == null) || ((entry.Tasks != null) && entry.Tasks.m_SameAsReference))
                                    && ((entry.Requests == null) && (upSettingsRef.Requests == null) || ((entry.Requests != null) && entry.Requests.m_SameAsReference))
                                    && ((entry.Data == null) && (upSettingsRef.Data == null) || ((entry.Data != null) && entry.Data.m_SameAsReference)));
            return entry;
        }

        public UPRequests()
        {
        }

        /// <summary>
        /// create from refRequests
        /// </summary>
        /// <param name="refRequests"></param>
        public UPRequests(UPRequests refRequests)
        {
            // Merge into an empty object, so each group present in refRequests becomes a new
            // instance.
            Merge(refRequests);
        }

        /// <summary>
        /// merge envRequests into these requests
        /// </summary>
        /// <param name="envRequests"></param>
        public void Merge(UPRequests envRequests)
        {
            // Each group follows the section rule: copy when missing here, merge when present in
            // both, skip when the overlay lacks it.
            if (envRequests != null)
            {
                if (envRequests.Companies != null)
                {
                    if (this.Companies == null)
                    {
                        this.Companies = new UPCompaniesAPI(envRequests.Companies);
                    }
                    else
                    {
                        this.Companies.Merge(envRequests.Companies);
                    }
                }
                if (envRequests.Notifies != null)
                {
                    if (this.Notifies == null)
                    {
                        this.Notifies = new UPNotifiesAPI(envRequests.Notifies);
                    }
                    else
                    {
                        this.Notifies.Merge(envRequests.Notifies);
                    }
                }
                if (envRequests.Jobs != null)
                {
                    if (this.Jobs == null)
                    {
                        this.Jobs = new UPJobsAPI(envRequests.Jobs);
                    }
                    else
                    {
                        this.Jobs.Merge(envRequests.Jobs);
                    }
                }
                if (envRequests.Tasks != null)
                {
                    if (this.Tasks == null)
                    {
                        this.Tasks = new UPTasksAPI(envRequests.Tasks);
                    }
                    else
                    {
                        this.Tasks.Merge(envRequests.Tasks);
                    }
                }
                if (envRequests.Requests != null)
                {
                    if (this.Requests == null)
                    {
                        this.Requests = new UPRequestsAPI(envRequests.Requests);
                    }
                    else
                    {
                        this.Requests.Merge(envRequests.Requests);
                    }
                }

                if (envRequests.Data != null)
                {
                    if (this.Data == null)
                    {
                        this.Data = new UPDataAPI(envRequests.Data);
                    }
                    else
                    {
                        this.Data.Merge(envRequests.Data);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Group holding a single request call definition under get.
    /// </summary>
    public class UPCompaniesAPI
    {
        #region API Calls
        public K2RequestAPICall get { get; set; }
        #endregion

        /// <summary>
        /// Not stored in appsettings.json - only for settings class
        /// </summary>
        [JsonIgnore]
        public Boolean m_SameAsReference;

        #region Public functions
        /// <summary>
        /// Returns the stored reference as is; it is null when no loaded layer defined the call.
        /// </summary>
        public K2RequestAPICall GetAPI()
        {
            return get;
        }
        #endregion

        /// <summary>
        /// Empty when get is absent or itself empty.
        /// </summary>
        public bool IsNull()
        {
            return (get == null || get.IsNull());
        }

        internal static UPCompaniesAPI ToBeSaved(UPCompaniesAPI upSettingsRef,
                                          Boolean bIgnoreRef,
                                          UPCompaniesAPI upSettings,
                                          UPCompaniesAPI upSettingsCurr,
                                          ref Boolean bChanged)
        {
            if (upSettingsRef == null)
            {
                upSettingsRef = new UPCompaniesAPI();
            }
            if (upSettings == null)
            {
                upSettings = new UPCompaniesAPI();
            }
            if (upSettingsCurr == null)
            {
                upSettingsCurr = new UPCompaniesAPI();
            }
            UPCompaniesAPI entry = new UPCompaniesAPI();
            // The only field, so its result alone decides whether the group survives.
            entry.get = K2RequestAPICall.ToBeSaved(upSettingsRef.get, bIgnoreRef, upSettings.get, upSettingsCurr.get, ref bChanged);

            // An empty group becomes null and is left out of the written file.
            if (entry.IsNull())
            { 
                return null;
            }
            // Same "both null, or present and marked same" test as the other nodes, over the
            // single call.
            entry.m_SameAsReference = (bIgnoreRef && ((entry.get == null) && (upSettingsRef.get == null) || ((entry.get != null) && entry.get.m_SameAsReference))); ;
            return entry;
        }

        public UPCompaniesAPI()
        {
        }

        /// <summary>
        /// create from refAPI
        /// </summary>
        /// <param name="refAPI"></param>
        public UPCompaniesAPI(UPCompaniesAPI refAPI)
        {
            Merge(refAPI);
        }

        /// <summary>
        /// merge envAPI into this entry
        /// </summary>
        /// <param name="envAPI"></param>
        public void Merge(UPCompaniesAPI envAPI)
        {
            if (envAPI != null)
            {
                if (envAPI.get != null)
                {
                    if (this.get == null)
                    {
                        // Copy when missing here, so later merges modify this group's own call
                        // object.
                        this.get = new K2RequestAPICall(envAPI.get);
                    }
                    else
                    {
                        this.get.Merge(envAPI.get);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Group of nine request call definitions, each optional and handled identically by IsNull,
    /// ToBeSaved and Merge.
    /// </summary>
    public class UPNotifiesAPI
    {
        #region API Calls
        public K2RequestAPICall servicestatus { get; set; }
        public K2RequestAPICall startservice { get; set; }
        public K2RequestAPICall stopservice { get; set; }
        public K2RequestAPICall pauseservice { get; set; }
        public K2RequestAPICall continueservice { get; set; }
        public K2RequestAPICall get { get; set; }
        public K2RequestAPICall log { get; set; }
        public K2RequestAPICall delete { get; set; }
        /// <summary>
        /// Replaces any delete definition, including one merged from files, with a new default
        /// instance. delete is the only call in this group with such a helper.
        /// </summary>
        public void NewDeleteAPI()
        {
            this.delete = new K2RequestAPICall();
        }
        public K2RequestAPICall maintenance { get; set; }
        #endregion

        /// <summary>
        /// Not stored in appsettings.json - only for settings class
        /// </summary>
        [JsonIgnore]
        public Boolean m_SameAsReference;

        #region Public functions
        /// <summary>
        /// Returns the stored reference, which is null when no layer defined get.
        /// </summary>
        public K2RequestAPICall GetAPI()
        {
            return get;
        }
        /// <summary>
        /// Returns the stored delete call, which may be null unless NewDeleteAPI or a loaded file
        /// set it.
        /// </summary>
        public K2RequestAPICall DeleteAPI()
        {
            return delete;
        }
        #endregion

        /// <summary>
        /// Empty only when all nine calls are absent or empty; a single populated call keeps the
        /// whole group.
        /// </summary>
        public bool IsNull()
        {
            return (servicestatus == null || servicestatus.IsNull())
                && (startservice == null || startservice.IsNull())
                && (stopservice == null || stopservice.IsNull())
                && (pauseservice == null || pauseservice.IsNull())
                && (continueservice == null || continueservice.IsNull())
                && (get == null || get.IsNull())
                && (log == null || log.IsNull())
                && (delete == null || delete.IsNull())
                && (maintenance == null || maintenance.IsNull());
        }

        /// <summary>
        /// Same pattern as the other nodes: nulls become empty instances, then each of the nine
        /// calls is computed with the shared flag.
        /// </summary>
        internal static UPNotifiesAPI ToBeSaved(UPNotifiesAPI upSettingsRef,
                                                Boolean bIgnoreRef,
                                                UPNotifiesAPI upSettings,
                                                UPNotifiesAPI upSettingsCurr,
                                                ref Boolean bChanged)
        {
            if (upSettingsRef == null)
            {
                upSettingsRef = new UPNotifiesAPI();
            }
            if (upSettings == null)
            {
                upSettings = new UPNotifiesAPI();
            }
            if (upSettingsCurr == null)
            {
                upSettingsCurr = new UPNotifiesAPI();
            }
            // Fields are filled in declaration order. Adding a call means extending this list,
            // IsNull, the flag expression and Merge together.
            UPNotifiesAPI entry = new UPNotifiesAPI();
            entry.servicestatus = K2RequestAPICall.ToBeSaved(upSettingsRef.servicestatus, bIgnoreRef, upSettings.servicestatus, upSettingsCurr.servicestatus, ref bChanged);
            entry.startservice = K2RequestAPICall.ToBeSaved(upSettingsRef.startservice, bIgnoreRef, upSettings.startservice, upSettingsCurr.startservice, ref bChanged);
            entry.stopservice = K2RequestAPICall.ToBeSaved(upSettingsRef.stopservice, bIgnoreRef, upSettings.stopservice, upSettingsCurr.stopservice, ref bChanged);
            entry.pauseservice = K2RequestAPICall.ToBeSaved(upSettingsRef.pauseservice, bIgnoreRef, upSettings.pauseservice, upSettingsCurr.pauseservice, ref bChanged);
            entry.continueservice = K2RequestAPICall.ToBeSaved(upSettingsRef.continueservice, bIgnoreRef, upSettings.continueservice, upSettingsCurr.continueservice, ref bChanged);
            entry.get = K2RequestAPICall.ToBeSaved(upSettingsRef.get, bIgnoreRef, upSettings.get, upSettingsCurr.get, ref bChanged);
            entry.log = K2RequestAPICall.ToBeSaved(upSettingsRef.log, bIgnoreRef, upSettings.log, upSettingsCurr.log, ref bChanged);
            entry.delete = K2RequestAPICall.ToBeSaved(upSettingsRef.delete, bIgnoreRef, upSettings.delete, upSettingsCurr.delete, ref bChanged);
            entry.maintenance = K2RequestAPICall.ToBeSaved(upSettingsRef.maintenance, bIgnoreRef, upSettings.maintenance, upSettingsCurr.maintenance, ref bChanged);

            // Returns null when no call survived, which omits the group from the saved file.
            if (entry.IsNull())
            { 
                return null;
            }
            // Each term reads as "both null, or present and marked same"; the whole expression is
            // false whenever bIgnoreRef is false.
            entry.m_SameAsReference = (bIgnoreRef 
                                    && ((entry.servicestatus == null) && (upSettingsRef.servicestatus == null) || ((entry.servicestatus != null) && entry.servicestatus.m_SameAsReference))
                                    && ((entry.startservice == null) && (upSettingsRef.startservice == null) || ((entry.startservice != null) && entry.startservice.m_SameAsReference))
                                    && ((entry.stopservice == null) && (upSettingsRef.stopservice == null) || ((entry.stopservice != null) && entry.stopservice.m_SameAsReference))
                                    && ((entry.pauseservice == null) && (upSettingsRef.pauseservice == null) || ((entry.pauseservice != null) && entry.pauseservice.m_SameAsReference))
                                    && ((entry.continueservice == null) && (upSettingsRef.continueservice == null) || ((entry.continueservice != null) && entry.continueservice.m_SameAsReference))
                                    && ((entry.get == null) && (upSettingsRef.get == null) || ((entry.get != null) && entry.get.m_SameAsReference))
                                    && ((entry.log == null) && (upSettingsRef.log == null) || ((entry.log != null) && entry.log.m_SameAsReference))
                                    && ((entry.delete == null) && (upSettingsRef.delete == null) || ((entry.delete != null) && entry.delete.m_SameAsReference))
                                    && ((entry.maintenance == null) && (upSettingsRef.maintenance == null) || ((entry.maintenance != null) && entry.maintenance.m_SameAsReference)));
            return entry;
        }

        public UPNotifiesAPI()
        {
        }

        /// <summary>
        /// create from refAPI
        /// </summary>
        /// <param name="refAPI"></param>
        public UPNotifiesAPI(UPNotifiesAPI refAPI)
        {
            // Merge into an empty object; calls present in refAPI become new K2RequestAPICall
            // instances.
            Merge(refAPI);
        }

        /// <summary>
        /// merge envAPI into this entry
        /// </summary>
        /// <param name="envAPI"></param>
        public void Merge(UPNotifiesAPI envAPI)
        {
            // Every call follows the section rule. A null overlay changes nothing, and a call the
            // overlay lacks keeps its current definition.
            if (envAPI != null)
            {
                if (envAPI.servicestatus != null)
                {
                    if (this.servicestatus == null)
                    {
                        this.servicestatus = new K2RequestAPICall(envAPI.servicestatus);
                    }
                    else
                    {
                        this.servicestatus.Merge(envAPI.servicestatus);
                    }
                }
                if (envAPI.startservice != null)
                {
                    if (this.startservice == null)
                    {
                        this.startservice = new K2RequestAPICall(envAPI.startservice);
                    }
                    else
                    {
                        this.startservice.Merge(envAPI.startservice);
                    }
                }
                if (envAPI.stopservice != null)
                {
                    if (this.stopservice == null)
                    {
                        this.stopservice = new K2RequestAPICall(envAPI.stopservice);
                    }
                    else
                    {
                        this.stopservice.Merge(envAPI.stopservice);
                    }
                }
                if (envAPI.pauseservice != null)
                {
                    if (this.pauseservice == null)
                    {
                        this.pauseservice = new K2RequestAPICall(envAPI.pauseservice);
                    }
                    else
                    {
                        this.pauseservice.Merge(envAPI.pauseservice);
                    }
                }
                if (envAPI.continueservice != null)
                {
                    if (this.continueservice == null)
                    {
                        this.continueservice = new K2RequestAPICall(envAPI.continueservice);
                    }
                    else
                    {
                        this.continueservice.Merge(envAPI.continueservice);
                    }
                }

                // Same rule for get, log, delete and maintenance below; the order of these blocks
                // does not matter, since each touches only its own field.
                if (envAPI.get != null)
                {
                    if (this.get == null)
                    {
                        this.get = new K2RequestAPICall(envAPI.get);
                    }
                    else
                    {
                        this.get.Merge(envAPI.get);
                    }
                }

                if (envAPI.log != null)
                {
                    if (this.log == null)
                    {
                        this.log = new K2RequestAPICall(envAPI.log);
                    }
                    else
                    {
                        this.log.Merge(envAPI.log);
                    }
                }
                if (envAPI.delete != null)
                {
                    if (this.delete == null)
                    {
                        this.delete = new K2RequestAPICall(envAPI.delete);
                    }
                    else
                    {
                        this.delete.Merge(envAPI.delete);
                    }
                }
                if (envAPI.maintenance != null)
                {
                    if (this.maintenance == null)
                    {
                        this.maintenance = new K2RequestAPICall(envAPI.maintenance);
                    }
                    else
                    {
                        this.maintenance.Merge(envAPI.maintenance);
                    }
                }
            }
        }
    }
}
