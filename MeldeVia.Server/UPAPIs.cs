/*
 * Groups per-endpoint K2RequestAPICall settings into four containers (jobs, tasks, requests, data)
 * and a holder for a K2SettingsAPI. Newtonsoft uses the lowercase property names as the JSON keys.
 * Each container has the same three operations. IsNull reports whether every endpoint is absent or
 * empty, and Merge layers another instance's endpoints over its own. Static ToBeSaved builds the
 * instance to persist from a reference, a requested and a current instance by passing each
 * endpoint to K2RequestAPICall.ToBeSaved. It threads one shared change flag through all those
 * calls and sets m_SameAsReference when the result matches the reference, so the caller can skip
 * the save.
 */
using global::System;
using global::System.Collections;
using global::System.Collections.Concurrent;
using global::System.Data;
using global::System.Data.Common;
using global::System.IO;
using global::System.Net;
using global::System.Net.Http;
using global::System.Security.Cryptography;
using global::System.Text;
using global::System.Text.RegularExpressions;
using global::System.Xml.Linq;
using global::System.Xml.Serialization;

using global::Newtonsoft.Json;
using global::Newtonsoft.Json.Linq;
using global::Newtonsoft.Json.Bson;
using global::Newtonsoft.Json.Schema;

using global::MeldeVia;

namespace MeldeVia.Server
    {
    
    /// <summary>
    /// Container with a single endpoint, get, that follows the common IsNull, ToBeSaved and Merge
    /// pattern.
    /// </summary>
    public class UPJobsAPI
        {
        /// <summary>
        /// JsonIgnore keeps this flag out of JSON, so it never round-trips. In this code only
        /// ToBeSaved sets it, and it stays false on instances that were deserialized or built by
        /// the constructors.
        /// </summary>
        [JsonIgnore]
        public bool m_SameAsReference = false;

        /// <summary>
        /// Serialized under the key get; null means the endpoint is not configured.
        /// </summary>
        public K2RequestAPICall get { get; set; }
        /// <summary>
        /// Plain accessor for get, which may return null.
        /// </summary>
        public K2RequestAPICall GetAPI ()
            {
            return get;
            }

        /// <summary>
        /// An endpoint that exists but reports IsNull counts the same as a missing one, so an
        /// instance holding only empty calls is treated as empty.
        /// </summary>
        public bool IsNull ()
            {
            if ((get == null) || (get.IsNull ()) == true)
                return true;

            return false;
            }

        #region Static Methods

        //*****************************************************************************
        //  Method: UPJobsAPI.ToBeSaved()
        //*****************************************************************************
        static internal UPJobsAPI ToBeSaved (UPJobsAPI upSettingsRef, bool bIgnoreRef, UPJobsAPI upSettings, UPJobsAPI upSettingsCurr, ref bool bChanged)
            {
            // Null arguments are replaced with empty instances so the endpoint reads below never
            // dereference null. A missing argument then simply passes null for its endpoint to
            // K2RequestAPICall.ToBeSaved. Replacing upSettingsRef also keeps the later
            // m_SameAsReference expression from dereferencing null.
            if (upSettingsRef == null)
                upSettingsRef = new UPJobsAPI ();

            if (upSettings == null)
                upSettings = new UPJobsAPI ();

            if (upSettingsCurr == null)
                upSettingsCurr = new UPJobsAPI ();

            // The result is always a fresh instance and the three inputs are not assigned to. The
            // caller's bChanged is only passed on by ref and is never reset here, so its incoming
            // value survives unless the endpoint call changes it.
            UPJobsAPI upSettingsNew = new UPJobsAPI ();

            upSettingsNew.get = K2RequestAPICall.ToBeSaved (upSettingsRef.get, bIgnoreRef, upSettings.get, upSettingsCurr.get, ref bChanged);

            // When nothing is left, the caller gets null and no m_SameAsReference flag, because
            // the flag is only computed for a non-empty result.
            if (upSettingsNew.IsNull ())
                return null;


            // If the new settings is the same as the existing configuration, then mark 
            // accordingly ... so we can skip the save settings.
            upSettingsNew.m_SameAsReference = (bIgnoreRef &&
                (((upSettingsNew.get == null && upSettingsRef.get == null) || (upSettingsNew.get != null && upSettingsNew.get.m_SameAsReference == true))));

            // Here m_SameAsReference is true only when bIgnoreRef is set and get is either absent
            // in both the result and the reference, or flagged as same by
            // K2RequestAPICall.ToBeSaved. A get missing from the result while the reference still
            // has one makes the flag false.
            return upSettingsNew;
            }
        #endregion Static Methods

        #region Constructors 
        //*****************************************************************************
        //  Constructor: UPJobsAPI()
        //*****************************************************************************
        public UPJobsAPI ()
            {
            }


        //*****************************************************************************
        //  Constructor: UPJobsAPI()
        //*****************************************************************************
        public UPJobsAPI (UPJobsAPI refAPI)
            {
            // Merging into a freshly created, empty instance makes this constructor a copy. Each
            // non-null endpoint of refAPI becomes a new K2RequestAPICall built from it, and a null
            // refAPI leaves an empty instance.
            Merge (refAPI);
            }
        #endregion Constructors 

        #region Methods
        //*****************************************************************************
        //  Method: UPJobsAPI.Merge()
        //*****************************************************************************
        public void Merge (UPJobsAPI envAPI)
            {
            // A null source is a no-op.
            if (envAPI == null)
                return;

            // Endpoints the source lacks are skipped and keep this instance's value, so Merge can
            // add or update an endpoint but never remove one.
            if (envAPI.get != null)
                {
                // With no endpoint of its own, this instance builds a new K2RequestAPICall from
                // the source's one instead of storing the source's reference. Otherwise the source
                // is merged into the existing call.
                if (get == null)
                    get = new K2RequestAPICall (envAPI.get);
                else
                    get.Merge (envAPI.get);
                }
            }
        #endregion Methods
        }

    
    /// <summary>
    /// Container with two endpoints, get and post. Every method handles them independently, using
    /// the same pattern as UPJobsAPI.
    /// </summary>
    public class UPTasksAPI
        {
        /// <summary>
        /// Derived state excluded from JSON; it is set only by ToBeSaved below.
        /// </summary>
        [JsonIgnore]
        public bool m_SameAsReference = false;

        public K2RequestAPICall get { get; set; }
        public K2RequestAPICall GetAPI ()
            {
            return get;
            }

        /// <summary>
        /// Serialized under post. Unlike get, it has no accessor method.
        /// </summary>
        public K2RequestAPICall post { get; set; }

        /// <summary>
        /// The instance is empty only when both endpoints are absent or empty; one configured
        /// endpoint is enough to make it non-empty.
        /// </summary>
        public bool IsNull ()
            {
            if (((get == null) || (get.IsNull ()) == true) &&
                ((post == null) || (post.IsNull ()) == true))
                {
                return true;
                }

            return false;
            }

        #region Static Methods

        //*****************************************************************************
        //  Method: UPTasksAPI.ToBeSaved()
        //*****************************************************************************
        static internal UPTasksAPI ToBeSaved (UPTasksAPI upSettingsRef, bool bIgnoreRef, UPTasksAPI upSettings, UPTasksAPI upSettingsCurr, ref bool bChanged)
            {
            // Same null-to-empty substitution as UPJobsAPI.ToBeSaved, so each endpoint call
            // receives null for a missing argument instead of failing.
            if (upSettingsRef == null)
                upSettingsRef = new UPTasksAPI ();

            if (upSettings == null)
                upSettings = new UPTasksAPI ();

            if (upSettingsCurr == null)
                upSettingsCurr = new UPTasksAPI ();

            UPTasksAPI upSettingsNew = new UPTasksAPI ();

            // Both calls always run, get first and then post, and they share bChanged, so a change
            // detected in either reaches the caller through the same flag.
            upSettingsNew.get = K2RequestAPICall.ToBeSaved (upSettingsRef.get, bIgnoreRef, upSettings.get, upSettingsCurr.get, ref bChanged);
            upSettingsNew.post = K2RequestAPICall.ToBeSaved (upSettingsRef.post, bIgnoreRef, upSettings.post, upSettingsCurr.post, ref bChanged);

            // Example: if both endpoint calls return null, or return calls whose IsNull is true,
            // the whole result is null.
            if (upSettingsNew.IsNull ())
                return null;


            // If the new settings is the same as the existing configuration, then mark 
            // accordingly ... so we can skip the save settings.
            upSettingsNew.m_SameAsReference = (bIgnoreRef &&
                (((upSettingsNew.get == null && upSettingsRef.get == null) || (upSettingsNew.get != null && upSettingsNew.get.m_SameAsReference == true)) &&
                 ((upSettingsNew.post == null && upSettingsRef.post == null) || (upSettingsNew.post != null && upSettingsNew.post.m_SameAsReference == true))));

            // Example with bIgnoreRef true: get flagged as same and post null in both result and
            // reference gives true. If the reference had a post but the result has none, the post
            // term and so the flag are false. With bIgnoreRef false the flag is always false.
            return upSettingsNew;
            }
        #endregion Static Methods

        #region Constructors 
        //*****************************************************************************
        //  Constructor: UPTasksAPI()
        //*****************************************************************************
        public UPTasksAPI ()
            {
            }


        //*****************************************************************************
        //  Constructor: UPTasksAPI()
        //*****************************************************************************
        public UPTasksAPI (UPTasksAPI refAPI)
            {
            // A null refAPI yields an empty instance; otherwise both endpoints are copied as new
            // calls through Merge.
            Merge (refAPI);
            }
        #endregion Constructors 

        #region Methods
        //*****************************************************************************
        //  Method: UPTasksAPI.Merge()
        //*****************************************************************************
        public void Merge (UPTasksAPI envAPI)
            {
            // A null source changes nothing.
            if (envAPI == null)
                return;

            if (envAPI.get != null)
                {
                if (get == null)
                    get = new K2RequestAPICall (envAPI.get);
                else
                    get.Merge (envAPI.get);
                }
            // Handled exactly like get and independently of it. A source with only post leaves
            // this instance's get untouched.
            if (envAPI.post != null)
                {
                if (post == null)
                    post = new K2RequestAPICall (envAPI.post);
                else
                    post.Merge (envAPI.post);
                }
            }
        #endregion Methods
        }

    
    /// <summary>
    /// Container with ten endpoints: five service-control calls (servicestatus, startservice,
    /// stopservice, pauseservice, continueservice) and five request calls (get, log, post, retry,
    /// delete). IsNull, ToBeSaved and Merge visit them in that order.
    /// </summary>
    public class UPRequestsAPI
        {
        [JsonIgnore]
        public bool m_SameAsReference = false;

        /// <summary>
        /// Lowercase property names are the JSON keys; a null property means that endpoint is not
        /// configured.
        /// </summary>
        public K2RequestAPICall servicestatus { get; set; }
        public K2RequestAPICall startservice { get; set; }
        public K2RequestAPICall stopservice { get; set; }
        public K2RequestAPICall pauseservice { get; set; }
        public K2RequestAPICall continueservice { get; set; }

        /// <summary>
        /// Of the request endpoints, only get and delete have accessor methods.
        /// </summary>
        public K2RequestAPICall get { get; set; }
        public K2RequestAPICall GetAPI()
            {
            return get;
            }
        public K2RequestAPICall log { get; set; }
        public K2RequestAPICall post { get; set; }
        public K2RequestAPICall retry { get; set; }
        public K2RequestAPICall delete { get; set; }

        /// <summary>
        /// Replaces any existing delete call with a new K2RequestAPICall and discards its previous
        /// settings. Whether the container then counts as empty depends on what that new call's
        /// IsNull reports.
        /// </summary>
        public void NewDeleteAPI()
            {
            delete = new K2RequestAPICall();
            }
        /// <summary>
        /// Returns delete as it stands, which may be null.
        /// </summary>
        public K2RequestAPICall DeleteAPI()
            {
            return delete;
            }

        /// <summary>
        /// True only when all ten endpoints are absent or empty; any single non-empty endpoint
        /// makes the container non-empty.
        /// </summary>
        public bool IsNull ()
            {
            if (((servicestatus == null) || (servicestatus.IsNull ()) == true) &&
                ((startservice == null) || (startservice.IsNull ()) == true) &&
                ((stopservice == null) || (stopservice.IsNull ()) == true) &&
                ((pauseservice == null) || (pauseservice.IsNull ()) == true) &&
                ((continueservice == null) || (continueservice.IsNull ()) == true) &&
                ((get == null) || (get.IsNull ()) == true) &&
                ((log == null) || (log.IsNull ()) == true) &&
                ((post == null) || (post.IsNull ()) == true) &&
                ((retry == null) || (retry.IsNull ()) == true) &&
                ((delete == null) || (delete.IsNull ()) == true))
                {
                return true;
                }

            return false;
            }

        #region Static Methods

        //*****************************************************************************
        //  Method: UPRequestsAPI.ToBeSaved()
        //*****************************************************************************
        static internal UPRequestsAPI ToBeSaved (UPRequestsAPI upSettingsRef, bool bIgnoreRef, UPRequestsAPI upSettings, UPRequestsAPI upSettingsCurr, ref bool bChanged)
            {
            // Missing arguments become empty instances, so each of the ten endpoint calls receives
            // null for them instead of throwing.
            if (upSettingsRef == null)
                upSettingsRef = new UPRequestsAPI ();

            if (upSettings == null)
                upSettings = new UPRequestsAPI ();

            if (upSettingsCurr == null)
                upSettingsCurr = new UPRequestsAPI ();

            // The ten endpoint results are computed independently of one another. All of them
            // share bChanged, so a change in any endpoint is reported through the one flag.
            UPRequestsAPI upSettingsNew = new UPRequestsAPI ();

            upSettingsNew.servicestatus = K2RequestAPICall.ToBeSaved (upSettingsRef.servicestatus, bIgnoreRef, upSettings.servicestatus, upSettingsCurr.servicestatus, ref bChanged);
            upSettingsNew.startservice = K2RequestAPICall.ToBeSaved (upSettingsRef.startservice, bIgnoreRef, upSettings.startservice, upSettingsCurr.startservice, ref bChanged);
            upSettingsNew.stopservice = K2RequestAPICall.ToBeSaved (upSettingsRef.stopservice, bIgnoreRef, upSettings.stopservice, upSettingsCurr.stopservice, ref bChanged);
            upSettingsNew.pauseservice = K2RequestAPICall.ToBeSaved (upSettingsRef.pauseservice, bIgnoreRef, upSettings.pauseservice, upSettingsCurr.pauseservice, ref bChanged);
            upSettingsNew.continueservice = K2RequestAPICall.ToBeSaved (upSettingsRef.continueservice, bIgnoreRef, upSettings.continueservice, upSettingsCurr.continueservice, ref bChanged);

            upSettingsNew.get = K2RequestAPICall.ToBeSaved (upSettingsRef.get, bIgnoreRef, upSettings.get, upSettingsCurr.get, ref bChanged);
            upSettingsNew.log = K2RequestAPICall.ToBeSaved (upSettingsRef.log, bIgnoreRef, upSettings.log, upSettingsCurr.log, ref bChanged);
            upSettingsNew.post = K2RequestAPICall.ToBeSaved (upSettingsRef.post, bIgnoreRef, upSettings.post, upSettingsCurr.post, ref bChanged);
            upSettingsNew.retry = K2RequestAPICall.ToBeSaved (upSettingsRef.retry, bIgnoreRef, upSettings.retry, upSettingsCurr.retry, ref bChanged);
            upSettingsNew.delete = K2RequestAPICall.ToBeSaved (upSettingsRef.delete, bIgnoreRef, upSettings.delete, upSettingsCurr.delete, ref bChanged);

            // Returns null when all ten endpoint results are null or empty.
            if (upSettingsNew.IsNull ())
                return null;


            // If the new settings is the same as the existing configuration, then mark 
            // accordingly ... so we can skip the save settings.
            upSettingsNew.m_SameAsReference = (bIgnoreRef &&
                (((upSettingsNew.servicestatus == null && upSettingsRef.servicestatus == null) || (upSettingsNew.servicestatus != null && upSettingsNew.servicestatus.m_SameAsReference == true)) &&
                 ((upSettingsNew.startservice == null && upSettingsRef.startservice == null) || (upSettingsNew.startservice != null && upSettingsNew.startservice.m_SameAsReference == true)) &&
                 ((upSettingsNew.stopservice == null && upSettingsRef.stopservice == null) || (upSettingsNew.stopservice != null && upSettingsNew.stopservice.m_SameAsReference == true)) &&
                 ((upSettingsNew.pauseservice == null && upSettingsRef.pauseservice == null) || (upSettingsNew.pauseservice != null && upSettingsNew.pauseservice.m_SameAsReference == true)) &&
                 ((upSettingsNew.continueservice == null && upSettingsRef.continueservice == null) || (upSettingsNew.continueservice != null && upSettingsNew.continueservice.m_SameAsReference == true)) &&

                 ((upSettingsNew.get == null && upSettingsRef.get == null) || (upSettingsNew.get != null && upSettingsNew.get.m_SameAsReference == true)) &&
                 ((upSettingsNew.log == null && upSettingsRef.log == null) || (upSettingsNew.log != null && upSettingsNew.log.m_SameAsReference == true)) &&
                 ((upSettingsNew.post == null && upSettingsRef.post == null) || (upSettingsNew.post != null && upSettingsNew.post.m_SameAsReference == true)) &&
                 ((upSettingsNew.retry == null && upSettingsRef.retry == null) || (upSettingsNew.retry != null && upSettingsNew.retry.m_SameAsReference == true)) &&
                 ((upSettingsNew.delete == null && upSettingsRef.delete == null) || (upSettingsNew.delete != null && upSettingsNew.delete.m_SameAsReference == true))));

            // Example with bIgnoreRef true: if nine endpoints are flagged as same but the
            // reference has a stopservice that came back null in the result, the flag is false.
            // The container is then not marked as same as the reference.
            return upSettingsNew;
            }
        #endregion Static Methods

        #region Constructors 
        //*****************************************************************************
        //  Constructor: UPRequestsAPI()
        //*****************************************************************************
        public UPRequestsAPI ()
            {
            }


        //*****************************************************************************
        //  Constructor: UPRequestsAPI()
        //*****************************************************************************
        public UPRequestsAPI (UPRequestsAPI refAPI)
            {
            // A null refAPI leaves all ten endpoints null; otherwise each non-null endpoint is
            // copied through Merge.
            Merge (refAPI);
            }
        #endregion Constructors 

        #region Methods
        //*****************************************************************************
        //  Method: UPRequestsAPI.Merge()
        //*****************************************************************************
        public void Merge (UPRequestsAPI envAPI)
            {
            // A null source is a no-op, and a source's null endpoints never clear this instance's
            // ones.
            if (envAPI == null)
                return;

            // Each block below uses the same rule: build a new call when this instance has none,
            // otherwise merge into the existing call.
            if (envAPI.servicestatus != null)
                {
                if (servicestatus == null)
                    servicestatus = new K2RequestAPICall (envAPI.servicestatus);
                else
                    servicestatus.Merge (envAPI.servicestatus);
                }

            if (envAPI.startservice != null)
                {
                if (startservice == null)
                    startservice = new K2RequestAPICall (envAPI.startservice);
                else
                    startservice.Merge (envAPI.startservice);
                }

            if (envAPI.stopservice != null)
                {
                if (stopservice == null)
                    stopservice = new K2RequestAPICall (envAPI.stopservice);
                else
                    stopservice.Merge (envAPI.stopservice);
                }

            if (envAPI.pauseservice != null)
                {
                if (pauseservice == null)
                    pauseservice = new K2RequestAPICall (envAPI.pauseservice);
                else
                    pauseservice.Merge (envAPI.pauseservice);
                }

            if (envAPI.continueservice != null)
                {
                if (continueservice == null)
                    continueservice = new K2RequestAPICall (envAPI.continueservice);
                else
                    continueservice.Merge (envAPI.continueservice);
                }

            // The request endpoints follow the same per-endpoint rule as the service-control ones
            // above.
            if (envAPI.get != null)
                {
                if (get == null)
                    get = new K2RequestAPICall (envAPI.get);
                else
                    get.Merge (envAPI.get);
                }
            if (envAPI.log != null)
                {
                if (log == null)
                    log = new K2RequestAPICall (envAPI.log);
                else
                    log.Merge (envAPI.log);
                }
            if (envAPI.post != null)
                {
                if (post == null)
                    post = new K2RequestAPICall (envAPI.post);
                else
                    post.Merge (envAPI.post);
                }
            if (envAPI.retry != null)
                {
                if (retry == null)
                    retry = new K2RequestAPICall (envAPI.retry);
                else
                    retry.Merge (envAPI.retry);
                }
            if (envAPI.delete != null)
                {
                if (delete == null)
                    delete = new K2RequestAPICall (envAPI.delete);
                else
                    delete.Merge (envAPI.delete);
                }
            }
        #endregion Methods
        }

    
    /// <summary>
    /// Container with two query endpoints, queryview and queryfunction. It uses the same IsNull,
    /// ToBeSaved and Merge pattern but has no accessor methods.
    /// </summary>
    public class UPDataAPI
        {
        /// <summary>
        /// Excluded from JSON and set only by ToBeSaved below.
        /// </summary>
        [JsonIgnore]
        public bool m_SameAsReference = false;

        public K2RequestAPICall queryview { get; set; }
        public K2RequestAPICall queryfunction { get; set; }

        /// <summary>
        /// Empty only when neither query endpoint is configured with content.
        /// </summary>
        public bool IsNull()
            {
            if ((queryview == null || queryview.IsNull () == true) && 
                (queryfunction == null || queryfunction.IsNull () == true))
                return true;

            return false;
            }

        #region Static Methods

        //*****************************************************************************
        //  Method: UPDataAPI.ToBeSaved()
        //*****************************************************************************
        static internal UPDataAPI ToBeSaved (UPDataAPI upSettingsRef, bool bIgnoreRef, UPDataAPI upSettings, UPDataAPI upSettingsCurr, ref bool bChanged)
            {
            // Substituting empty instances lets the endpoint reads below proceed with null values
            // for a missing argument.
            if (upSettingsRef == null)
                upSettingsRef = new UPDataAPI ();

            if (upSettings == null)
                upSettings = new UPDataAPI ();

            if (upSettingsCurr == null)
                upSettingsCurr = new UPDataAPI ();

            // The result is built as a new instance, so the caller's inputs stay untouched apart
            // from bChanged.
            UPDataAPI upSettingsNew = new UPDataAPI ();

            // queryview is processed before queryfunction, and both update the same bChanged.
            upSettingsNew.queryview = K2RequestAPICall.ToBeSaved (upSettingsRef.queryview, bIgnoreRef, upSettings.queryview, upSettingsCurr.queryview, ref bChanged);
            upSettingsNew.queryfunction = K2RequestAPICall.ToBeSaved (upSettingsRef.queryfunction, bIgnoreRef, upSettings.queryfunction, upSettingsCurr.queryfunction, ref bChanged);

            // A result with both query endpoints empty is dropped as null.
            if (upSettingsNew.IsNull ())
                return null;

            // If the new settings is the same as the existing configuration, then mark 
            // accordingly ... so we can skip the save settings.
            upSettingsNew.m_SameAsReference = (bIgnoreRef &&
                (((upSettingsNew.queryview == null && upSettingsRef.queryview == null) || (upSettingsNew.queryview != null && upSettingsNew.queryview.m_SameAsReference == true)) &&
                 ((upSettingsNew.queryfunction == null && upSettingsRef.queryfunction == null) || (upSettingsNew.queryfunction != null && upSettingsNew.queryfunction.m_SameAsReference == true))));

            // Example with bIgnoreRef true: queryview flagged as same and queryfunction absent in
            // both result and reference gives true. A queryfunction that is not flagged as same
            // gives false.
            return upSettingsNew;
            }
        #endregion Static Methods

        #region Constructors 
        //*****************************************************************************
        //  Constructor: UPDataAPI()
        //*****************************************************************************
        public UPDataAPI ()
            {
            }


        //*****************************************************************************
        //  Constructor: UPDataAPI()
        //*****************************************************************************
        public UPDataAPI (UPDataAPI refAPI)
            {
            // Copies refAPI's query endpoints into this new, empty instance; a null refAPI leaves
            // it empty.
            Merge (refAPI);
            }
        #endregion Constructors 

        #region Methods
        //*****************************************************************************
        //  Method: UPDataAPI.Merge()
        //*****************************************************************************
        public void Merge (UPDataAPI envAPI)
            {
            // A null source changes nothing.
            if (envAPI == null)
                return;

            // A missing source queryview keeps this instance's value. Otherwise a new call is
            // built from it, or it is merged into the existing one.
            if (envAPI.queryview != null)
                {
                if (queryview == null)
                    queryview = new K2RequestAPICall (envAPI.queryview);
                else
                    queryview.Merge (envAPI.queryview);
                }
            // queryfunction is handled independently of queryview by the same rule.
            if (envAPI.queryfunction != null)
                {
                if (queryfunction == null)
                    queryfunction = new K2RequestAPICall (envAPI.queryfunction);
                else
                    queryfunction.Merge (envAPI.queryfunction);
                }
            }
        #endregion Methods
        }


    /// <summary>
    /// Holds a single K2SettingsAPI under the JSON key settings. It has no IsNull, ToBeSaved or
    /// Merge of its own.
    /// </summary>
    public class K2ContainerSettingsAPI
        {
        /// <summary>
        /// Null until assigned, since the parameterless constructor sets nothing.
        /// </summary>
        public K2SettingsAPI settings { get; set; }

        #region Constructors 
        //*****************************************************************************
        //  Constructor: K2ContainerSettingsAPI()
        //*****************************************************************************
        public K2ContainerSettingsAPI ()
            {
            }
        #endregion Constructors 
        }

    }
