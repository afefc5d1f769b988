/*
 * Exposes HTTP actions that control a background request-handling service and manage the rows of
 * the UP_OnLine_Requests table in each company's SQL database. Every action first asks HasValid
 * for its own key from the requests section of the settings. When that key is blank the action
 * does nothing and returns its default: an empty status, an empty list, an empty string or false.
 * The key encrypts the data an action returns and decrypts the data a client posts, so a client
 * needs the matching key for each action. Data actions resolve the company through GetCompanies,
 * open that company's connection, run one command and close it. A row is found by its RequestDate
 * plus RequestGUID pair: PostRequest writes it, GetRequests returns it, and GetLog, RetryRequest
 * and DeleteRequest take it back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Web;
using System.Xml;
using MideNex;
using K2magoAPI;
using K2magoWS;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using UPData;

namespace UP_OnLineAPI.Controllers
{
    /// <summary>
    /// Actions resolve under api/Requests; for example the status action answers GET
    /// api/Requests/servicestatus.
    /// </summary>
    [Route( "api/[controller]" )]
    [ApiController]
    public class Requests
        : UPControllerBase
    {
        /// <summary>
        /// Adds no state of its own; the logger and settings go to UPControllerBase.
        /// </summary>
        public Requests( ILogger<ControllerBase> Logger, IOptions<UPSettingsAPI> Settings )
            : base( Logger, Settings )
        {
        }


        [HttpGet( "servicestatus" )]
        public UPServiceStatus GetServiceStatus()
        {
            // The caller gets this empty, unencrypted status when the settings chain or the key is
            // missing.
            var result = new UPServiceStatus();


            if ( m_Settings != null && m_Settings.requests != null && m_Settings.requests.Requests != null ) {
                var key = HasValid( m_Settings.requests.Requests.servicestatus, "Requests.servicestatus" );
                if ( !string.IsNullOrWhiteSpace( key ) ) {
                    // M4GO picks which of the two service names is queried. The same choice is
                    // repeated in the four other service actions, so all five must use the same
                    // two names.
                    result = Service.GetStatus( M4GO ? "UPRequestHandler4" : "UPRequestHandlerWeb", m_Logger );
                    // The status is encrypted in place with the action key before it is returned.
                    UPServiceStatus.Encrypt( result, key, null, m_Logger );
                }
            }

            return result;
        }

        /// <summary>
        /// WaitStatusMinutes becomes a TimeSpan passed with the service name; with the default of 1
        /// the call gets a one-minute interval.
        /// </summary>
        [HttpPost( "startservice" )]
        public UPServiceStatus StartService( int WaitStatusMinutes = 1 )
        {
            var result = new UPServiceStatus();


            if ( m_Settings != null && m_Settings.requests != null && m_Settings.requests.Requests != null ) {
                var key = HasValid( m_Settings.requests.Requests.startservice, "Requests.startservice" );
                if ( !string.IsNullOrWhiteSpace( key ) ) {
                    result = Service.Start( M4GO ? "UPRequestHandler4" : "UPRequestHandlerWeb", TimeSpan.FromMinutes( WaitStatusMinutes ), m_Logger );
                    // As with the status action, the result is encrypted with this action's key,
                    // not with the key of the status action.
                    UPServiceStatus.Encrypt( result, key, null, m_Logger );
                }
            }

            return result;
        }

        /// <summary>
        /// Same shape as StartService, but calls Service.Stop and is guarded by the stopservice
        /// key.
        /// </summary>
        [HttpPost( "stopservice" )]
        public UPServiceStatus StopService( int WaitStatusMinutes = 1 )
        {
            var result = new UPServiceStatus();


            if ( m_Settings != null && m_Settings.requests != null && m_Settings.requests.Requests != null ) {
                var key = HasValid( m_Settings.requests.Requests.stopservice, "Requests.stopservice" );
                if ( !string.IsNullOrWhiteSpace( key ) ) {
                    result = Service.Stop( M4GO ? "UPRequestHandler4" : "UPRequestHandlerWeb", TimeSpan.FromMinutes( WaitStatusMinutes ), m_Logger );
                    UPServiceStatus.Encrypt( result, key, null, m_Logger );
                }
            }

            return result;
        }

        /// <summary>
        /// Same shape as StartService, but calls Service.Pause and is guarded by the pauseservice
        /// key.
        /// </summary>
        [HttpPost( "pauseservice" )]
        public UPServiceStatus PauseService( int WaitStatusMinutes = 1 )
        {
            var result = new UPServiceStatus();


            if ( m_Settings != null && m_Settings.requests != null && m_Settings.requests.Requests != null ) {
                var key = HasValid( m_Settings.requests.Requests.pauseservice, "Requests.pauseservice" );
                if ( !string.IsNullOrWhiteSpace( key ) ) {
                    result = Service.Pause( M4GO ? "UPRequestHandler4" : "UPRequestHandlerWeb", TimeSpan.FromMinutes( WaitStatusMinutes ), m_Logger );
                    UPServiceStatus.Encrypt( result, key, null, m_Logger );
                }
            }

            return result;
        }

        /// <summary>
        /// Same shape as StartService, but calls Service.Continue and is guarded by the
        /// continueservice key.
        /// </summary>
        [HttpPost( "continueservice" )]
        public UPServiceStatus ContinueService( int WaitStatusMinutes = 1 )
        {
            var result = new UPServiceStatus();


            if ( m_Settings != null && m_Settings.requests != null && m_Settings.requests.Requests != null ) {
                var key = HasValid( m_Settings.requests.Requests.continueservice, "Requests.continueservice" );
                if ( !string.IsNullOrWhiteSpace( key ) ) {
                    result = Service.Continue( M4GO ? "UPRequestHandler4" : "UPRequestHandlerWeb", TimeSpan.FromMinutes( WaitStatusMinutes ), m_Logger );
                    UPServiceStatus.Encrypt( result, key, null, m_Logger );
                }
            }

            return result;
        }


        /// <summary>
        /// Lists requests per company. Each Max argument works on its own category: 0 skips that
        /// category, -1 returns all its rows, and a positive value caps how many rows are returned
        /// while the totals still count every row.
        /// </summary>
        [HttpGet( "get" )]
        public IEnumerable<UPRequest> GetRequests( string Company, string User, int MaxToDo = 100, int MaxDone = 50, int MaxFailed = 50 )
        {
            // Stays empty when the key is blank, when all three caps are 0, or when GetCompanies
            // returns null.
            var result = Enumerable.Empty<UPRequest>();


            if ( m_Settings != null && m_Settings.requests != null && m_Settings.requests.Requests != null ) {
                var key = HasValid( m_Settings.requests.Requests.get, "Requests.get" );
                if ( !string.IsNullOrWhiteSpace( key ) ) {
                    // With all three caps at 0 there is nothing to read, so no company is queried.
                    if ( MaxToDo != 0 || MaxDone != 0 || MaxFailed != 0 ) {
                        var tmpCompanies = GetCompanies( Company, User, true, false, false );
                        if ( tmpCompanies != null ) {
                            // The locks are fetched once, before the company loop, and every
                            // UPRequest built below receives the same set.
                            var tmpLocks = GetLocks( Company, null, "UP_OnLine_Requests" );

                            // For each company the result gets that company's rows, sorted,
                            // followed by one summary record; with two companies the sequence is
                            // rows A, summary A, rows B, summary B.
                            foreach ( var c in tmpCompanies ) {
                                var cn = c.NewSQLConnection( null, m_Logger );
                                if ( cn != null ) {
                                    cn.Open();

                                    UPRequest[] tmpResult = null;
                                    // This summary record is built from the company alone; totals
                                    // marks it as the one carrying counts rather than a request.
                                    var tmp = new UPRequest( c );
                                    tmp.totals = true;
                                    // Counters are set to 0 only for requested categories. The
                                    // others keep the value the constructor gave them, and the "==
                                    // null ? null" increments below leave a null counter null.
                                    if ( MaxToDo != 0 ) {
                                        tmp.totalToDo = 0;
                                        tmp.countToDo = 0;
                                    }
                                    if ( MaxDone != 0 ) {
                                        tmp.totalDone = 0;
                                        tmp.countDone = 0;
                                    }
                                    if ( MaxFailed != 0 ) {
                                        tmp.totalFailed = 0;
                                        tmp.countFailed = 0;
                                    }


                                    if ( MaxToDo != 0 ) {
                                        // The pending query reads rows with ResponseDone '0',
                                        // oldest RunAtDate first, so a cap keeps the
                                        // earliest-scheduled requests. GetSqlFields must supply
                                        // the column list, the FROM and the alias R, since WHERE
                                        // is appended directly after it.
                                        var query = "SELECT " + UPRequest.GetSqlFields() + "WHERE R.[ResponseDone]='0' " +
                                            ( !string.IsNullOrWhiteSpace( User ) ? "AND R.[Login]=@Login " : "" ) +
                                            "ORDER BY R.[RunAtDate], R.[RequestDate], R.[RequestGUID] DESC";


                                        SqlDataReader dr = null;
                                        try {
                                            var cmd = new SqlCommand( query, cn );
                                            // The @Login parameter is added only when User is
                                            // non-blank, matching the conditional clause in the
                                            // query text.
                                            if ( !string.IsNullOrWhiteSpace( User ) ) cmd.Parameters.AddWithValue( "@Login", User );
                                            dr = cmd.ExecuteReader();

                                            while ( dr.Read() ) {
                                                if ( MaxToDo != 0 ) {
                                                    // Every pending row is counted. For example, with
                                                    // MaxToDo 100 and 130 pending rows, totalToDo ends
                                                    // at 130, countToDo at 100, and the first 100 rows
                                                    // are returned.
                                                    tmp.totalToDo = tmp.totalToDo == null ? null : tmp.totalToDo + 1;
                                                    // A negative cap other than -1 never passes this
                                                    // test, so such rows are counted but none are
                                                    // returned.
                                                    if ( tmp.totalToDo <= MaxToDo || MaxToDo == -1 ) {
                                                        tmp.countToDo = tmp.countToDo == null ? null : tmp.countToDo + 1;
                                                        var result2 = new UPRequest( dr, c, tmpLocks );
                                                        // Each returned request is encrypted before it joins
                                                        // the list; the summary is encrypted separately
                                                        // further down.
                                                        UPRequest.Encrypt( result2, key, null, m_Logger );


                                                        // The array grows by one slot per returned row,
                                                        // holding rows from both queries for this company.
                                                        if ( tmpResult == null ) tmpResult = new UPRequest[1];
                                                        else Array.Resize( ref tmpResult, tmpResult.Length + 1 );
                                                        tmpResult[tmpResult.Length - 1] = result2;
                                                    }
                                                }
                                            }
                                        }
                                        catch ( Exception ex ) {
                                            // A failure is logged and not rethrown. Rows read
                                            // before the failure stay in tmpResult, and the
                                            // summary still reports the counts reached so far.
                                            K2ServiceLog.LogException( null, m_Logger, GetType().Name, "GetRequests", ex );
                                        }
                                        // The reader is closed on both paths, so the second query
                                        // can run on the same connection.
                                        if ( dr != null && !dr.IsClosed ) {
                                            dr.Close();
                                        }
                                    }

                                    if ( MaxDone != 0 || MaxFailed != 0 ) {
                                        // Both done and failed rows come from one query, newest
                                        // ResponseDate first, so each cap keeps the most recent
                                        // rows of its kind.
                                        var query = "SELECT " + UPRequest.GetSqlFields() + "WHERE R.[ResponseDone]='1' " +
                                            ( !string.IsNullOrWhiteSpace( User ) ? "AND R.[Login]=@Login " : "" ) +
                                            "ORDER BY R.[ResponseDate] DESC, R.[RequestDate] DESC, R.[RequestGUID]";


                                        SqlDataReader dr = null;
                                        try {
                                            var cmd = new SqlCommand( query, cn );
                                            if ( !string.IsNullOrWhiteSpace( User ) ) cmd.Parameters.AddWithValue( "@Login", User );
                                            dr = cmd.ExecuteReader();

                                            while ( dr.Read() ) {
                                                var success = false;
                                                var failed = false;
                                                var show = false;
                                                // HasResponse sets failed; every row with failed
                                                // false is treated as done, whatever success says.
                                                UPRequest.HasResponse( dr, out success, out failed );


                                                // The two categories are exclusive. For example,
                                                // with MaxDone 50 and MaxFailed 0, failed rows fall
                                                // through both branches: they are neither counted
                                                // nor shown.
                                                if ( !failed && MaxDone != 0 ) {
                                                    tmp.totalDone = tmp.totalDone == null ? null : tmp.totalDone + 1;
                                                    // As with the pending count, -1 removes the limit
                                                    // and other negative caps hide every row.
                                                    show = tmp.totalDone <= MaxDone || MaxDone == -1;
                                                    if ( show ) tmp.countDone = tmp.countDone == null ? null : tmp.countDone + 1;
                                                }
                                                else if ( failed && MaxFailed != 0 ) {
                                                    tmp.totalFailed = tmp.totalFailed == null ? null : tmp.totalFailed + 1;
                                                    show = tmp.totalFailed <= MaxFailed || MaxFailed == -1;
                                                    if ( show ) tmp.countFailed = tmp.countFailed == null ? null : tmp.countFailed + 1;
                                                }

                                                if ( show ) {
                                                    var result2 = new UPRequest( dr, c, tmpLocks );
                                                    UPRequest.Encrypt( result2, key, null, m_Logger );


                                                    if ( tmpResult == null ) tmpResult = new UPRequest[1];
                                                    else Array.Resize( ref tmpResult, tmpResult.Length + 1 );
                                                    tmpResult[tmpResult.Length - 1] = result2;
                                                }
                                            }
                                        }
                                        catch ( Exception ex ) {
                                            K2ServiceLog.LogException( null, m_Logger, GetType().Name, "GetRequests", ex );
                                        }
                                        if ( dr != null && !dr.IsClosed ) {
                                            dr.Close();
                                        }
                                    }


                                    // A company with no returned rows adds only its summary
                                    // record.
                                    if ( tmpResult != null && tmpResult.Length > 0 ) {
                                        // Pending and finished rows are merged into one order. The
                                        // key is the response date when a response exists and the
                                        // run date otherwise, newest first, then request date
                                        // descending, then guid ascending.
                                        var tmpList = tmpResult
                                        .OrderByDescending(r => r.Response != null ? r.Response.date : r.runat)
                                        .ThenByDescending(r => r.date)
                                        .ThenBy(r => r.guid);

                                        result = result.Concat(tmpList);
                                    }


                                    // The summary is appended after the company's rows, so a
                                    // client can read the counts that follow each company's
                                    // requests.
                                    UPRequest.Encrypt( tmp, key, null, m_Logger );
                                    result = result.Append( tmp );


                                    cn.Close();
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// Returns the log of one request, located by company, request date and guid and encrypted
        /// with the log key, or an empty string if any step fails. Company and GUID are used as
        /// received, not decrypted.
        /// </summary>
        [HttpGet( "log" )]
        public string GetLog( string Company, DateTime Date, string GUID )
        {
            if ( m_Settings != null && m_Settings.requests != null && m_Settings.requests.Requests != null ) {
                var key = HasValid( m_Settings.requests.Requests.log, "Requests.log" );
                if ( !string.IsNullOrWhiteSpace( key ) ) {
                    var tmpCompanies = GetCompanies( Company, null, true, false, false );
                    // Only one resolved company is accepted. A null, empty or ambiguous result
                    // falls through to the empty return, and so does a company reporting a
                    // non-zero error.
                    if ( tmpCompanies != null && tmpCompanies.Count() == 1 ) {
                        var c = tmpCompanies.First();
                        if ( c.error == 0 ) {
                            // The using declaration disposes the connection when the block ends,
                            // including on the early return below.
                            using var cn = c.NewSQLConnection( null, m_Logger );
                            if ( cn != null ) {
                                cn.Open();

                                var query = new StringBuilder( "SELECT TOP 1 [ResponseLogFile] FROM [UP_OnLine_Requests] WHERE " );
                                // The "s" pattern gives yyyy-MM-ddTHH:mm:ss with no fractional
                                // seconds, so Date must equal the stored RequestDate to the
                                // second.
                                query.Append( "[RequestDate]='" + Date.ToString( "s", DateTimeFormatInfo.InvariantInfo ) + "' AND " );
                                query.Append( "[RequestGUID]=@RequestGUID" );


                                SqlDataReader dr = null;
                                try {
                                    var cmd = new SqlCommand( query.ToString(), cn );
                                    cmd.Parameters.AddWithValue( "@RequestGUID", GUID );
                                    dr = cmd.ExecuteReader();

                                    // Column 0 is ResponseLogFile; a NULL or blank value means no
                                    // log exists, and the method returns the empty string.
                                    if ( dr.Read() && !dr.IsDBNull( 0 ) && !string.IsNullOrWhiteSpace( dr.GetString( 0 ) ) ) {
                                        var xmlDocument = new XmlDocument();
                                        // XmlDocument.Load with a string reads from a file path or
                                        // URL, so the column holds where the log lives, not the
                                        // log itself. A missing or malformed file throws and is
                                        // caught below.
                                        xmlDocument.Load( dr.GetString( 0 ) );


                                        // Only this path returns data: the whole document as an
                                        // encrypted string.
                                        return K2Crypt.EncryptString( xmlDocument.OuterXml, key, null, m_Logger );
                                    }
                                }
                                catch ( Exception ex ) {
                                    K2ServiceLog.LogException( null, m_Logger, GetType().Name, "GetLog", ex );
                                }
                                if ( dr != null && !dr.IsClosed ) {
                                    dr.Close();
                                }

                                cn.Close();
                            }
                        }
                    }
                }
            }

            // The empty-string default covers a blank key, a company that cannot be resolved, a
            // missing row or log, and any caught exception.
            return string.Empty;
        }


        /// <summary>
        /// Inserts one new request for the posted company, user and job and returns true when
        /// exactly one row was written.
        /// </summary>
        [HttpPost( "post" )]
        public bool PostRequest( [FromBody] UPNewRequest Request )
        {
            var result = false;


            if ( m_Settings != null && m_Settings.requests != null && m_Settings.requests.Requests != null ) {
                var key = HasValid( m_Settings.requests.Requests.post, "Requests.post" );
                if ( !string.IsNullOrWhiteSpace( key ) ) {
                    // Request is decrypted in place first, so the company, user and job checks
                    // below see plain values.
                    UPNewRequest.Decrypt( Request, key, null, m_Logger );
                    var tmpCompanies = GetCompanies( Request.company, Request.user, true, false, false );
                    // Besides a single company, a non-blank user and job are required, since both
                    // fill columns that are always written.
                    if ( tmpCompanies != null && tmpCompanies.Count() == 1 &&
                        !string.IsNullOrWhiteSpace( Request.user ) &&
                        !string.IsNullOrWhiteSpace( Request.job ) ) {
                        var c = tmpCompanies.First();
                        if ( c.error == 0 ) {
                            var cn = c.NewSQLConnection( null, m_Logger );
                            if ( cn != null ) {
                                cn.Open();


                                // One timestamp fills both RequestDate and RunAtDate, so a new
                                // request is scheduled at its own creation time.
                                var now = DateTime.Now;
                                now.AddMilliseconds( -now.Millisecond );
                                var reqguid = Guid.NewGuid();


                                // User-supplied text goes through these parameters. Dates, flags
                                // and the number are formatted into the text directly.
                                var parameters = new List<SqlParameter>();
                                var query = new StringBuilder( "" );
                                // The column list is built here and the VALUES list after it,
                                // under the same conditions and in the same order. A column added
                                // to one list without the other breaks the insert.
                                query.Append( "INSERT INTO [UP_OnLine_Requests] " );
                                query.Append( "([RequestDate],[RequestGUID],[Login],[RunAtDate],[RunOnIdleTime]," );
                                if ( !string.IsNullOrWhiteSpace( Request.description ) ) query.Append( "[Description]," );
                                query.Append( "[Job],[Flt_UseDefault]," );
                                // Without Filters, none of the Flt_ columns except Flt_UseDefault
                                // are written, so they take their table defaults.
                                if ( Request.Filters != null ) {
                                    if ( !string.IsNullOrWhiteSpace( Request.Filters.viewlike ) ) query.Append( "[Flt_ViewNameLike]," );
                                    if ( Request.Filters.Category != null ) {
                                        query.Append( "[Flt_Category]," );
                                        if ( !string.IsNullOrWhiteSpace( Request.Filters.Category.from ) ) query.Append( "[Flt_FromCategory]," );
                                        if ( !string.IsNullOrWhiteSpace( Request.Filters.Category.to ) ) query.Append( "[Flt_ToCategory]," );
                                    }
                                    if ( Request.Filters.UniqueID != null ) {
                                        query.Append( "[Flt_UniqueID]," );
                                        if ( !string.IsNullOrWhiteSpace( Request.Filters.UniqueID.from ) ) query.Append( "[Flt_FromUniqueID]," );
                                        if ( !string.IsNullOrWhiteSpace( Request.Filters.UniqueID.to ) ) query.Append( "[Flt_ToUniqueID]," );
                                    }
                                    // referencelike is tested only for null, unlike the other text
                                    // fields, so an empty string still writes the column.
                                    if ( Request.Filters.referencelike != null ) query.Append( "[Flt_ReferenceLike]," );
                                }
                                query.Append( "[Set_UseDefault]," );
                                // With Settings present, all seven Set_ columns are written
                                // together. Otherwise only Set_UseDefault is written.
                                if ( Request.Settings != null ) {
                                    query.Append( "[Set_HideExistingDocuments],[Set_SkipExistingDocuments],[Set_UpdateExistingDocuments]," );
                                    query.Append( "[Set_ShowHiddenDocuments],[Set_MaxRecords],[Set_ContinuousRun],[Set_OverwriteSlaves]," );
                                }
                                if ( !string.IsNullOrWhiteSpace( Request.parameters ) ) {
                                    query.Append( "[Parameters]," );
                                }
                                // The four audit columns close the column list and are filled last
                                // in the VALUES list.
                                query.Append( "[TBCreated],[TBModified],[TBCreatedID],[TBModifiedID]) VALUES (" );
                                query.Append( "'" + now.ToString( "s", DateTimeFormatInfo.InvariantInfo ) + "'," );
                                // The guid is written in "D" form, hyphenated with no braces,
                                // which the retry, log and delete actions must match.
                                query.Append( "'" + reqguid.ToString( "D" ) + "'," );
                                query.Append( "@Login," );
                                parameters.Add( new SqlParameter( "@Login", Request.user ) );
                                query.Append( "'" + now.ToString( "s", DateTimeFormatInfo.InvariantInfo ) + "'," );
                                // The '0' fills RunOnIdleTime; no request field sets it.
                                query.Append( "'0'," );
                                if ( !string.IsNullOrWhiteSpace( Request.description ) ) {
                                    query.Append( "@Description," );
                                    parameters.Add( new SqlParameter( "@Description", Request.description ) );
                                }
                                query.Append( "@Job," );
                                parameters.Add( new SqlParameter( "@Job", Request.job ) );
                                // Flt_UseDefault is '1' only when no Filters object was posted;
                                // even an empty Filters object gives '0'.
                                query.Append( "'" + ( Request.Filters == null ? "1" : "0" ) + "'," );
                                if ( Request.Filters != null ) {
                                    if ( !string.IsNullOrWhiteSpace( Request.Filters.viewlike ) ) {
                                        query.Append( "@ViewNameLike," );
                                        parameters.Add( new SqlParameter( "@ViewNameLike", Request.Filters.viewlike ) );
                                    }
                                    if ( Request.Filters.Category != null ) {
                                        // The '1' fills Flt_Category and marks the category filter
                                        // on; from and to are each written only when non-blank.
                                        query.Append( "'1'," );
                                        if ( !string.IsNullOrWhiteSpace( Request.Filters.Category.from ) ) {
                                            query.Append( "@FromCategory," );
                                            parameters.Add( new SqlParameter( "@FromCategory", Request.Filters.Category.from ) );
                                        }
                                        if ( !string.IsNullOrWhiteSpace( Request.Filters.Category.to ) ) {
                                            query.Append( "@ToCategory," );
                                            parameters.Add( new SqlParameter( "@ToCategory", Request.Filters.Category.to ) );
                                        }
                                    }
                                    if ( Request.Filters.UniqueID != null ) {
                                        // The '1' fills Flt_UniqueID, mirroring the category
                                        // filter above.
                                        query.Append( "'1'," );
                                        if ( !string.IsNullOrWhiteSpace( Request.Filters.UniqueID.from ) ) {
                                            query.Append( "@FromUniqueID," );
                                            parameters.Add( new SqlParameter( "@FromUniqueID", Request.Filters.UniqueID.from ) );
                                        }
                                        if ( !string.IsNullOrWhiteSpace( Request.Filters.UniqueID.to ) ) {
                                            query.Append( "@ToUniqueID," );
                                            parameters.Add( new SqlParameter( "@ToUniqueID", Request.Filters.UniqueID.to ) );
                                        }
                                    }
                                    if ( Request.Filters.referencelike != null ) {
                                        query.Append( "@ReferenceLike," );
                                        parameters.Add( new SqlParameter( "@ReferenceLike", Request.Filters.referencelike ) );
                                    }
                                }
                                // Set_UseDefault follows the same rule as Flt_UseDefault: '1' only
                                // when Settings is absent.
                                query.Append( "'" + ( Request.Settings == null ? "1" : "0" ) + "'," );
                                if ( Request.Settings != null ) {
                                    // For each nullable flag, null and false both give '0', so
                                    // only an explicit true gives '1'.
                                    query.Append( "'" + ( Request.Settings.hideexisting == null || Request.Settings.hideexisting == false ? "0" : "1" ) + "'," );
                                    query.Append( "'" + ( Request.Settings.skipexisting == null || Request.Settings.skipexisting == false ? "0" : "1" ) + "'," );
                                    query.Append( "'" + ( Request.Settings.updateexisting == null || Request.Settings.updateexisting == false ? "0" : "1" ) + "'," );
                                    query.Append( "'" + ( Request.Settings.showhidden == null || Request.Settings.showhidden == false ? "0" : "1" ) + "'," );
                                    // maxrecords is written as an unquoted invariant number, and 0
                                    // when absent; for example 1500 gives 1500, never 1,500.
                                    query.Append( ( Request.Settings.maxrecords != null ? Request.Settings.maxrecords.Value.ToString( NumberFormatInfo.InvariantInfo ) : "0" ) + "," );
                                    query.Append( "'" + ( Request.Settings.continuous == null || Request.Settings.continuous == false ? "0" : "1" ) + "'," );
                                    query.Append( "@OverwriteSlaves," );
                                    // OverwriteSlaves is always passed, and a blank value is
                                    // stored as an empty string, not NULL.
                                    parameters.Add( new SqlParameter( "@OverwriteSlaves", !string.IsNullOrWhiteSpace( Request.Settings.overwriteslaves ) ? Request.Settings.overwriteslaves : "" ) );
                                }
                                if ( !string.IsNullOrWhiteSpace( Request.parameters ) ) {
                                    query.Append( "@Parameters," );
                                    parameters.Add( new SqlParameter( "@Parameters", Request.parameters ) );
                                }
                                // Created and modified times come from the database server clock,
                                // and both user IDs are -1.
                                query.Append( "GETDATE(),GETDATE(),-1,-1" );
                                query.Append( ")" );


                                try {
                                    var cmd = new SqlCommand( query.ToString(), cn );
                                    cmd.Parameters.AddRange( parameters.ToArray() );
                                    // The result is true only when one row was inserted. An
                                    // exception is logged and leaves it false.
                                    result = cmd.ExecuteNonQuery() == 1;
                                }
                                catch ( Exception ex ) {
                                    K2ServiceLog.LogException( null, m_Logger, GetType().Name, "PostRequest", ex );
                                }

                                cn.Close();
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Puts a finished request back in the queue to run at a new time, and returns true when
        /// exactly one row was updated.
        /// </summary>
        [HttpPost( "retry" )]
        public bool RetryRequest( [FromBody] UPRetryRequest Request )
        {
            var result = false;


            if ( m_Settings != null && m_Settings.requests != null && m_Settings.requests.Requests != null ) {
                var key = HasValid( m_Settings.requests.Requests.retry, "Requests.retry" );
                if ( !string.IsNullOrWhiteSpace( key ) ) {
                    // Request is decrypted in place before its company and guid are checked.
                    UPRetryRequest.Decrypt( Request, key, null, m_Logger );
                    var tmpCompanies = GetCompanies( Request.company, null, true, false, false );
                    if ( tmpCompanies != null && tmpCompanies.Count() == 1 &&
                        !string.IsNullOrWhiteSpace( Request.guid ) ) {
                        var c = tmpCompanies.First();
                        if ( c.error == 0 ) {
                            var cn = c.NewSQLConnection( null, m_Logger );
                            if ( cn != null ) {
                                cn.Open();


                                var query = new StringBuilder( "" );
                                query.Append( "UPDATE [UP_OnLine_Requests] " );
                                // The new run time comes from Request.runat, formatted to whole
                                // seconds like the other dates.
                                query.Append( "SET [RunAtDate]='" + Request.runat.ToString( "s", DateTimeFormatInfo.InvariantInfo ) + "'," );
                                // Every response column returns to its empty state: ResponseDone
                                // '0', both response dates at the sentinel date, counts and log
                                // counters zero, and message and log file empty. The row then
                                // matches the pending query of GetRequests again.
                                query.Append( "[ResponseDone]='0',[ResponseDate]=CONVERT(DATETIME,'1799-12-31 00:00:00',102),[ResponseEndDate]=CONVERT(DATETIME,'1799-12-31 00:00:00',102),[ResponseRecordCount]=0,[ResponseDoneRecord]=0,[ResponseBadRecord]=0,[ResponseMessage]='',[ResponseLogFile]='',[ResponseLogErrors]=0,[ResponseLogWarnings]=0,[ResponseLogMessages]=0," );
                                query.Append( "[TBModified]=GETDATE(),[TBModifiedID]=-1 " );
                                // The row is matched on the same date and guid pair that
                                // GetRequests returned. A date off by even one second updates
                                // nothing, and the action returns false.
                                query.Append( "WHERE [RequestDate]='" + Request.date.ToString( "s", DateTimeFormatInfo.InvariantInfo ) + "' AND " );
                                query.Append( "[RequestGUID]=@RequestGUID" );


                                try {
                                    var cmd = new SqlCommand( query.ToString(), cn );
                                    cmd.Parameters.AddWithValue( "@RequestGUID", Request.guid );
                                    // The result is true only when exactly one row changed. Zero
                                    // rows or an exception give false, and the exception is
                                    // logged.
                                    result = cmd.ExecuteNonQuery() == 1;
                                }
                                catch ( Exception ex ) {
                                    K2ServiceLog.LogException( null, m_Logger, GetType().Name, "RetryRequest", ex );
                                }

                                cn.Close();
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Removes one request row and returns true when exactly one row was deleted. Company comes
        /// from the query string and GUID from the body, both encrypted; Date is used as sent.
        /// </summary>
        [HttpPost( "delete" )]
        public bool DeleteRequest( string Company, DateTime Date, [FromBody] string GUID )
        {
            var result = false;


            if ( m_Settings != null && m_Settings.requests != null && m_Settings.requests.Requests != null ) {
                var key = HasValid( m_Settings.requests.Requests.delete, "Requests.delete" );
                if ( !string.IsNullOrWhiteSpace( key ) ) {
                    // Company and GUID are decrypted before use, unlike GetLog, which takes them
                    // as received.
                    Company = K2Crypt.DecryptString( Company, key, null, m_Logger );
                    GUID = K2Crypt.DecryptString( GUID, key, null, m_Logger );
                    var tmpCompanies = GetCompanies( Company, null, true, false, false );
                    // As in the other row actions, the company must resolve to exactly one entry
                    // with error 0.
                    if ( tmpCompanies != null && tmpCompanies.Count() == 1 ) {
                        var c = tmpCompanies.First();
                        if ( c.error == 0 ) {
                            var cn = c.NewSQLConnection( null, m_Logger );
                            if ( cn != null ) {
                                cn.Open();


                                // The match uses the same second-precision date and guid pair as
                                // RetryRequest and GetLog.
                                var query = new StringBuilder( "DELETE FROM [UP_OnLine_Requests] WHERE " );
                                query.Append( "[RequestDate]='" + Date.ToString( "s", DateTimeFormatInfo.InvariantInfo ) + "' AND " );
                                query.Append( "[RequestGUID]=@RequestGUID" );


                                try {
                                    var cmd = new SqlCommand( query.ToString(), cn );
                                    cmd.Parameters.AddWithValue( "@RequestGUID", GUID );
                                    // The result is true only when exactly one row was removed. A
                                    // missing row or a logged exception leaves it false.
                                    result = cmd.ExecuteNonQuery() == 1;
                                }
                                catch ( Exception ex ) {
                                    K2ServiceLog.LogException( null, m_Logger, GetType().Name, "DeleteRequest", ex );
                                }

                                cn.Close();
                            }
                        }
                    }
                }
            }

            return result;
        }
    }
}
