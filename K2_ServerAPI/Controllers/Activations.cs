/*
 * Two POST endpoints take an AES-encrypted activation document and its RSA-encrypted AES key. They
 * unwrap the key with the private key held in settings, then check or commit the licence serials
 * listed in the document against SQL Server tables. ReadXML turns the document into a fixed-size
 * string table with one row per sales-module serial. GetRequestID finds or creates the request row
 * that every later insert and log entry hangs off, and CheckProduct, CheckSalesModule and
 * CheckSerial then run row by row until the first error message. If every row passes, the serials
 * of the last row's product are marked activated or confirmed in one batched UPDATE, and the
 * outcome is written to EB_Logs either way.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Xml;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MideNex;

namespace K2_ServerAPI.Controllers
{
    /// <summary>
    /// Routes resolve to api/Activations/..., because the [controller] token takes the class name,
    /// which has no Controller suffix to strip. The logger and settings go to K2ControllerBase, and
    /// this class reads them back as m_Logger and m_Settings.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class Activations(ILogger<ControllerBase> Logger, IOptions<K2SettingsAPI> Settings) : K2ControllerBase(Logger, Settings)
    {
        /// <summary>
        /// Row capacity of the SalesModules table, valid row indexes 0 to 199. ReadXML answers "Too
        /// many sales modules!" instead of writing a row beyond that. Both SALESMODULE elements and
        /// the extra rows cloned for additional SERIAL values count toward the limit.
        /// </summary>
        private const int MAX_MODULES = 200;
        /// <summary>
        /// Width of each SalesModules row. It must stay one more than the highest COL_ index (23),
        /// because ReadXML copies columns 0 to COL_NUMCOLUMNS-1 when it clones a row for an extra
        /// serial.
        /// </summary>
        private const int COL_NUMCOLUMNS = 24;
        /// <summary>
        /// Columns named COL_MA_* hold names read from the XML, and the COL_PRODUCT_* attribute
        /// columns copy the enclosing PRODUCT element. The code, description and version-release
        /// columns start empty and are filled by the per-row loops from database lookups.
        /// </summary>
        private const int COL_MA_LICENSEDFILE = 0;
        private const int COL_MA_PRODUCT = 1;
        private const int COL_PRODUCT_CODE = 2;
        private const int COL_PRODUCT_DESCRIPTION = 3;
        /// <summary>
        /// Receives the release date that CheckProduct resolved, written as a short-date string;
        /// the loops pass the DateTime itself to CheckSerial, not this text.
        /// </summary>
        private const int COL_PRODUCT_VERSIONRELEASE = 4;
        /// <summary>
        /// Every cell is a string, so this flag is stored as the text of a bool and parsed back
        /// with bool.TryParse in the loops, defaulting to false.
        /// </summary>
        private const int COL_PRODUCT_ISNEWACTIVATION = 5;
        private const int COL_PRODUCT_DBMS = 6;
        private const int COL_PRODUCT_SERVERIP = 7;
        /// <summary>
        /// Row 0's value is the one GetRequestID uses when it looks for an earlier request to merge
        /// with.
        /// </summary>
        private const int COL_PRODUCT_ACTIVATIONSESSION = 8;
        /// <summary>
        /// These columns keep the remaining PRODUCT attributes for each row, so every row cloned
        /// from the same PRODUCT carries the same values.
        /// </summary>
        private const int COL_PRODUCT_RELEASE = 9;
        private const int COL_PRODUCT_ISMAGOADEMO = 10;
        private const int COL_PRODUCT_ISMAGOANOTFORSALE = 11;
        private const int COL_PRODUCT_MAGOSERVERSERIALNUMBER = 12;
        private const int COL_PRODUCT_MAGOVERSION = 13;
        /// <summary>
        /// Only row 0's value serves as the request's master product, both for the merge decision
        /// in GetRequestID and for the version-key prefix in CheckProduct.
        /// </summary>
        private const int COL_PRODUCT_MASTERPRODUCT = 14;
        private const int COL_PRODUCT_ISMASTERPRODUCTADEMO = 15;
        private const int COL_PRODUCT_ISMASTERPRODUCTANOTFORSALE = 16;
        private const int COL_PRODUCT_MASTERPRODUCTSERVERSERIALNUMBER = 17;
        private const int COL_PRODUCT_MASTERPRODUCTVERSION = 18;
        private const int COL_MA_SALESMODULE = 19;
        private const int COL_SALESMODULE_CODE = 20;
        private const int COL_SALESMODULE_DESCRIPTION = 21;
        private const int COL_MA_PRODUCER = 22;
        /// <summary>
        /// Starts empty for each SALESMODULE row and receives the trimmed text of its first SERIAL
        /// element. A row whose serial stays empty is rejected later with noSerialNo before any
        /// serial lookup.
        /// </summary>
        private const int COL_MA_SERIAL = 23;

        /// <summary>
        /// Validation step. The body must carry ActivationInfo, the Base64 AES ciphertext of the
        /// XML document, and Key, the Base64 RSA ciphertext of the AES key. The response is 200
        /// with the message and the request only when CheckActivationInfo activated the serials.
        /// Every other outcome, including a thrown exception, becomes a 400 whose body is the
        /// message text.
        /// </summary>
        [HttpPost("CheckSerialNumber")]
        public IActionResult CheckSerialNumber([FromBody]JsonObject request)
        {
            try
            {
                // Check of private key...
                if (m_Settings.configsql == null ||
                    string.IsNullOrWhiteSpace(m_Settings.configsql.privatekey))
                {
                    // Nothing can be decrypted without a configured private key, so the request is
                    // refused before its body is examined.
                    string noPrivateKey = K2Translate.noPrivateKey();

                    K2ServiceLog.LogError(null, m_Logger, GetType().Name, MethodBase.GetCurrentMethod().Name,
                        noPrivateKey);

                    return BadRequest(noPrivateKey);
                }

                // Check of request body...
                if (request == null)
                {
                    string noRequestBody = K2Translate.noRequestBody();

                    K2ServiceLog.LogError(null, m_Logger, GetType().Name, MethodBase.GetCurrentMethod().Name,
                        noRequestBody);
                    
                    return BadRequest(noRequestBody);
                }

                // The body is logged while still encrypted, since decryption happens further down,
                // with curly braces turned into square brackets.
                K2ServiceLog.LogDebug(null, m_Logger, GetType().Name, MethodBase.GetCurrentMethod().Name,
                    request.ToJsonString().Replace("{", "[").Replace("}", "]"));

                string sKey = string.Empty;
                string sActivationInfo = string.Empty;
                // A property that is present but holds JSON null counts as missing, because the
                // out node is then null. For a JSON string node, ToString gives the unquoted
                // value, which the Base64 decoding below needs.
                if (request.TryGetPropertyValue("ActivationInfo", out JsonNode? oAI) && oAI != null)
                {
                    sActivationInfo = oAI.ToString();
                }
                else
                { 
                    string noActivationInfo = K2Translate.noActivationInfo();

                    K2ServiceLog.LogError(null, m_Logger, GetType().Name, MethodBase.GetCurrentMethod().Name,
                        noActivationInfo);

                    return BadRequest(noActivationInfo);
                }
                if (request.TryGetPropertyValue("Key", out JsonNode? oKey) && oKey != null)
                {
                    sKey = oKey.ToString();
                }
                else
                {
                    string noKey = K2Translate.noKey();

                    K2ServiceLog.LogError(null, m_Logger, GetType().Name, MethodBase.GetCurrentMethod().Name,
                        noKey);

                    return BadRequest(noKey);
                }
                // The 2048 given here does not bind the key: FromXmlString imports the stored key
                // and its own size. The key is kept encrypted in settings and is unwrapped by
                // K2Crypt.DecryptConfigValue first.
                RSACryptoServiceProvider oRsa = new(2048);
                oRsa.FromXmlString(K2Crypt.DecryptConfigValue(m_Settings.configsql.privatekey, null, m_Logger));
                byte[] cypherKeyBuffer = Convert.FromBase64String(sKey);

                // Passing false selects PKCS#1 v1.5 padding rather than OAEP, so the client must
                // encrypt the key the same way. The result becomes the AES key in Decrypt, so its
                // length must be 16, 24 or 32 bytes. Any other length makes the Aes key setter
                // throw, and the outer catch answers 400.
                byte[] encKey = oRsa.Decrypt(cypherKeyBuffer, false);
                string sDecrypted = Decrypt(sActivationInfo, encKey);

                // CheckActivationInfo does the work and already writes the outcome to EB_Logs.
                // Here the message only goes to the service log, at warning level on success and
                // error level otherwise.
                if (CheckActivationInfo(sDecrypted, out string sMessage))
                {
                    K2ServiceLog.LogWarning(null, m_Logger, GetType().Name, MethodBase.GetCurrentMethod().Name,
                        sMessage);

                    // The echoed request is the body exactly as received, still encrypted.
                    return Ok(new { sMessage, request });
                }
                else 
                {
                    K2ServiceLog.LogError(null, m_Logger, GetType().Name, MethodBase.GetCurrentMethod().Name,
                        sMessage);
              
                    return BadRequest(sMessage);
                }
            }
            catch (Exception ex)
            {
                // Base64 format errors, key or padding mismatches and SQL exceptions from
                // GetRequestID or the activation block all end here. The client sees only the
                // exception message.
                K2ServiceLog.LogException(null, m_Logger, GetType().Name, MethodBase.GetCurrentMethod().Name, ex);

                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// Confirmation step with the same body format and decryption as CheckSerialNumber. Being
        /// void, it answers every request, valid or not, with an empty 200. Outcomes show only in
        /// the service log and in EB_Logs.
        /// </summary>
        [HttpPost("CommitActivation")]
        public void CommitActivation([FromBody]JsonObject request)
        {
            try
            {
                // Check of private key...
                if (m_Settings.configsql == null ||
                    string.IsNullOrWhiteSpace(m_Settings.configsql.privatekey))
                {
                    K2ServiceLog.LogError(null, m_Logger, GetType().Name, MethodBase.GetCurrentMethod().Name,
                        K2Translate.noPrivateKey());
                    
                    return;
                }

                // Check of request body...
                if (request == null)
                {
                    K2ServiceLog.LogError(null, m_Logger, GetType().Name, MethodBase.GetCurrentMethod().Name,
                        K2Translate.noRequestBody());

                    return;
                }

                string sKey = string.Empty;
                string sActivationInfo = string.Empty;
                if (request.TryGetPropertyValue("ActivationInfo", out JsonNode? oAI) && oAI != null)
                {
                    sActivationInfo = oAI.ToString();
                }
                else
                {
                    K2ServiceLog.LogError(null, m_Logger, GetType().Name, MethodBase.GetCurrentMethod().Name,
                        K2Translate.noActivationInfo());

                    return;
                }
                if (request.TryGetPropertyValue("Key", out JsonNode? oKey) && oKey != null)
                {
                    sKey = oKey.ToString();
                }
                else
                {
                    K2ServiceLog.LogError(null, m_Logger, GetType().Name, MethodBase.GetCurrentMethod().Name,
                        K2Translate.noKey());
                    
                    return;
                }
                // Same unwrapping as in CheckSerialNumber: RSA with PKCS#1 v1.5 padding yields the
                // AES key, then Decrypt produces the XML text for CommitActivationInfo.
                RSACryptoServiceProvider oRsa = new(2048);
                oRsa.FromXmlString(K2Crypt.DecryptConfigValue(m_Settings.configsql.privatekey, null, m_Logger));
                byte[] cypherKeyBuffer = Convert.FromBase64String(sKey);

                byte[] encKey = oRsa.Decrypt(cypherKeyBuffer, false);
                string sDecrypted = Decrypt(sActivationInfo, encKey);
                if (CommitActivationInfo(sDecrypted, out string sMessage))
                {
                    K2ServiceLog.LogWarning(null, m_Logger, GetType().Name, MethodBase.GetCurrentMethod().Name,
                        sMessage);
                }
                else
                {
                    K2ServiceLog.LogError(null, m_Logger, GetType().Name, MethodBase.GetCurrentMethod().Name,
                        sMessage);
                }
            }
            catch (Exception ex)
            {
                K2ServiceLog.LogException(null, m_Logger, GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Process-wide markers shared by every request, since a controller instance lives for one
        /// request only. DateTime.MinValue means free; any other value is the time a syncro-mode
        /// activation (m_Activating) or confirmation (m_Confirming) began. The two markers are
        /// independent, so an activation and a confirmation can run at the same time.
        /// </summary>
        private static DateTime m_Activating = DateTime.MinValue,
                               m_Confirming = DateTime.MinValue;

        /// <summary>
        /// Returns true only when every row passed and the batched serial update touched exactly
        /// one row per selected serial; Message then holds the newActivation text, and otherwise
        /// the first error. Null SQL settings or empty input return false with an empty Message.
        /// Exceptions from opening the connection, GetRequestID or the activation block are not
        /// caught here and reach the action's catch.
        /// </summary>
        private bool CheckActivationInfo(string activationInfo, out string Message)
        {
            bool isNewActivation = false;

            Message = string.Empty;
            if (m_Settings.configsql != null &&
                !string.IsNullOrWhiteSpace(activationInfo))
            {
                bool syncro = m_Settings.configsql.syncro != null &&
                              m_Settings.configsql.syncro.Value;
                if (syncro)
                {
                    // Spins without sleeping until the other call resets the marker. A marker more
                    // than two minutes old, or one lying in the future after a clock change, is
                    // treated as abandoned and cleared; one set three minutes ago is cleared on
                    // the first pass. If an exception escapes between setting and resetting the
                    // marker, later calls wait out those two minutes.
                    while (m_Activating != DateTime.MinValue)
                    {
                        TimeSpan timeSpan = DateTime.Now - m_Activating;
                        if (timeSpan.TotalMinutes < 0 || timeSpan.TotalMinutes > 2)
                        {
                            m_Activating = DateTime.MinValue;
                        }
                    }

                    // Claims the marker for this call; it is released after the connection work,
                    // near the end of the method.
                    m_Activating = DateTime.Now;
                }
                // NewSQLConnection can return null. Then no work is done, Message stays empty, and
                // the method returns false.
                SqlConnection? oSQLConn = m_Settings.configsql.NewSQLConnection(null, m_Logger);
                if (oSQLConn != null)
                {
                    oSQLConn.Open();

                    int NumModules = 0;
                    // A fresh MAX_MODULES x COL_NUMCOLUMNS string table for each call. Cells
                    // ReadXML never writes stay null, and ColValue reads them as empty.
                    Array SalesModules = Array.CreateInstance(typeof(string), MAX_MODULES, COL_NUMCOLUMNS);
                    UserInfo UI = new UserInfo();
                    string WFxml = string.Empty;
                    // ReadXML returns an error text or an empty string. It fills the table, the
                    // row count, the reformatted XML (WFxml) and the user info through the ref
                    // arguments. A well-formed document without any SALESMODULE passes ReadXML but
                    // is rejected with badSMno just below.
                    Message = ReadXML(activationInfo, ref SalesModules, ref NumModules, ref WFxml, ref UI);
                    if (string.IsNullOrWhiteSpace(Message) &&
                        NumModules <= 0)
                    {
                        Message = K2Translate.badSMno();
                    }

                    string ReqID = string.Empty;
                    string ReqDBMS = string.Empty;
                    string ReqServerIP = string.Empty;
                    string ReqActivationSession = string.Empty;
                    // Read from row 0 even after a parse error; ColValue turns the null cell of an
                    // empty table into an empty string.
                    string ReqMasterProduct = ColValue(SalesModules, 0, COL_PRODUCT_MASTERPRODUCT);
                    string ReqMasterProductServerSN = string.Empty;
                    string ReqMasterProductVersion = string.Empty;
                    string Reseller = string.Empty;
                    string Distributor = string.Empty;
                    string Customer = string.Empty;
                    bool ERPDemo = false;
                    // After a parse error the session, master product and server serial are passed
                    // empty. That prevents a merge, so the failing document is stored under a new
                    // request and the error can be logged against it. syncro is passed as the
                    // merge switch. On a merge the ref values return the stored request's DBMS,
                    // server IP, session, server serial, version and sales parties; for a new
                    // request the first five return empty.
                    ReqID = GetRequestID(oSQLConn,                                      // aSQLConn
                                         string.IsNullOrWhiteSpace(Message) ?
                                            ColValue(SalesModules, 0, COL_PRODUCT_ACTIVATIONSESSION) : 
                                            string.Empty,                               // ActivationSession
                                         string.IsNullOrWhiteSpace(Message) ?
                                            ReqMasterProduct :
                                            string.Empty,                               // MasterProduct
                                         string.IsNullOrWhiteSpace(Message) ?
                                            ColValue(SalesModules, 0, COL_PRODUCT_MASTERPRODUCTSERVERSERIALNUMBER) :
                                            string.Empty,                               // MasterProductServerSerialNumber
                                         WFxml,                                         // WFxml
                                         true,                                          // bActivation
                                         syncro,                                        // syncro
                                         ref ReqDBMS,                                   // CurrDBMS
                                         ref ReqServerIP,                               // CurrServerIP
                                         ref ReqActivationSession,                      // CurrActivationSession
                                         ref ReqMasterProductServerSN,                  // CurrMasterProductServerSerialNumber
                                         ref ReqMasterProductVersion,                   // CurrMasterProductVersion
                                         ref Reseller,                                  // CurrReseller
                                         ref Distributor,                               // CurrDistributor
                                         ref Customer,                                  // CurrCustomer
                                         ref ERPDemo);                                  // ERPDemo

                    // An empty ReqID means no request row could be written. Then nothing is logged
                    // to EB_Logs, and the method returns false with whatever Message holds.
                    if (!string.IsNullOrWhiteSpace(ReqID))
                    {
                        // These two flags accumulate across all rows through CheckSalesModule. A
                        // server module and a not-for-sale module in the same document make the
                        // check fail. isNotForSale also decides which columns the activation
                        // UPDATE fills.
                        bool isServer = false;
                        bool isNotForSale = false;
                        if (string.IsNullOrWhiteSpace(Message))
                        {
                            // Stops at the first row that yields a message, so later rows are
                            // neither checked nor added to EB_RequestsProducts and
                            // EB_RequestsModules.
                            for (int i = 0; i < NumModules && string.IsNullOrWhiteSpace(Message); i++)
                            {
                                string MAProduct = ColValue(SalesModules, i, COL_MA_PRODUCT);
                                string ProductCode = string.Empty;
                                string ProductDescription = string.Empty;
                                string DBMS = ColValue(SalesModules, i, COL_PRODUCT_DBMS);
                                string ServerIP = ColValue(SalesModules, i, COL_PRODUCT_SERVERIP);
                                string ActivationSession = ColValue(SalesModules, i, COL_PRODUCT_ACTIVATIONSESSION);
                                string MasterProductServerSN = ColValue(SalesModules, i, COL_PRODUCT_MASTERPRODUCTSERVERSERIALNUMBER);
                                string MasterProductVersion = ColValue(SalesModules, i, COL_PRODUCT_MASTERPRODUCTVERSION);
                                DateTime ProductVersionRelease = DateTime.MinValue;
                                bool ProductIsNewActivation,
                                     IsServer,
                                     IsNFS;
                                string MAProducer = ColValue(SalesModules, i, COL_MA_PRODUCER);
                                string ProducerCode = string.Empty;
                                string ProducerDescription = string.Empty;
                                if (!bool.TryParse(ColValue(SalesModules, i, COL_PRODUCT_ISNEWACTIVATION), out ProductIsNewActivation))
                                {
                                    ProductIsNewActivation = false;
                                }

                                // When no request was merged, the request-level values are taken
                                // from the current row, so the first row sets the baseline that
                                // CheckProduct compares each later row against. For example, row 0
                                // with session S1 and DBMS D1, then row 1 with DBMS D2, fails on
                                // row 1 with badDBMS. While the session stays empty, this seeding
                                // repeats on every row.
                                if (string.IsNullOrWhiteSpace(ReqActivationSession))
                                {
                                    ReqDBMS = DBMS;
                                    ReqServerIP = ServerIP;
                                    ReqActivationSession = ActivationSession;
                                    ReqMasterProductServerSN = MasterProductServerSN;
                                    ReqMasterProductVersion = MasterProductVersion;
                                }
                                // Resolves producer and product codes, inserts the request-product
                                // row, and finds or creates the release date of the master-product
                                // version. It returns the first inconsistency as a message, or
                                // empty.
                                Message = CheckProduct(oSQLConn,        // aSQLConn
                                                       ReqID,           // ReqID
                                                       MAProduct,       // MAProduct
                                                       MAProducer,      // MAProducer
                                                       out ProductCode, // 
                                                       out ProductDescription,
                                                       out ProductVersionRelease,
                                                       out ProducerCode,
                                                       out ProducerDescription,
                                                       ProductIsNewActivation,
                                                       DBMS,
                                                       ServerIP,
                                                       ActivationSession,
                                                       ReqMasterProduct,
                                                       MasterProductServerSN,
                                                       MasterProductVersion,
                                                       ReqDBMS,
                                                       ReqServerIP,
                                                       ReqActivationSession,
                                                       ReqMasterProductServerSN,
                                                       ReqMasterProductVersion);

                                // Written back even when CheckProduct failed. The activation block
                                // later reads the last row's product code from this cell.
                                SalesModules.SetValue(ProductCode, i, COL_PRODUCT_CODE);
                                SalesModules.SetValue(ProductDescription, i, COL_PRODUCT_DESCRIPTION);
                                SalesModules.SetValue(ProductVersionRelease.ToString("d", NumberFormatInfo.InvariantInfo), i, COL_PRODUCT_VERSIONRELEASE);
                                if (string.IsNullOrWhiteSpace(Message))
                                {
                                    string MASalesModule = ColValue(SalesModules, i, COL_MA_SALESMODULE);
                                    string SalesModuleCode = string.Empty;
                                    string SalesModuleDescription = string.Empty;
                                    string StringSN = ColValue(SalesModules, i, COL_MA_SERIAL);
                                    // isServer and isNotForSale go in by ref and carry over from
                                    // earlier rows. IsServer and IsNFS come back describing only
                                    // this module and are handed on to CheckSerial.
                                    Message = CheckSalesModule(oSQLConn,        // aSQLConn
                                                               ReqID,           // ReqID
                                                               ProductCode,
                                                               ProductDescription,
                                                               MASalesModule,
                                                               StringSN,
                                                               out IsServer,
                                                               out IsNFS,
                                                               ref isServer,
                                                               ref isNotForSale,
                                                               ref SalesModuleCode,
                                                               ref SalesModuleDescription);

                                    SalesModules.SetValue(SalesModuleCode, i, COL_SALESMODULE_CODE);
                                    SalesModules.SetValue(SalesModuleDescription, i, COL_SALESMODULE_DESCRIPTION);
                                    if (string.IsNullOrWhiteSpace(Message))
                                    {
                                        if (string.IsNullOrWhiteSpace(StringSN))
                                        {
                                            Message = K2Translate.noSerialNo(ProducerCode, ProducerDescription, SalesModuleCode, SalesModuleDescription);
                                        }
                                        else
                                        {
                                            // Reseller, Distributor and Customer go in by ref: the
                                            // first serial that has any of them sets the expected
                                            // values, and each later serial must match.
                                            // ReqServerIP and ReqMasterProductServerSN are the
                                            // request-level values, not this row's own.
                                            Message = CheckSerial(oSQLConn,
                                                                  ReqID,
                                                                  ProductCode,
                                                                  SalesModuleCode,
                                                                  ReqMasterProduct,
                                                                  StringSN,
                                                                  IsServer,
                                                                  IsNFS,
                                                                  false, // Confirm
                                                                  isNotForSale,
                                                                  ProductVersionRelease,
                                                                  ref Reseller,
                                                                  ref Distributor,
                                                                  ref Customer,
                                                                  ReqServerIP,
                                                                  ReqMasterProductServerSN);
                                        }
                                    }
                                }
                            }
                        }
                        // A failure is recorded against the request. The log GUID, in braced
                        // upper-case "B" form like request ids, and the timestamp in the sortable
                        // "s" pattern (yyyy-MM-ddTHH:mm:ss) are built into the SQL text. The
                        // request id and the message are bound as parameters.
                        if (!string.IsNullOrWhiteSpace(Message))
                        {
                            string logSql = "INSERT INTO EB_Logs (LogGUID,LogDate,RequestGUID,LogMessage) VALUES ('" +
                                    Guid.NewGuid().ToString("B").ToUpper() + "','" +
                                    DateTime.Now.ToString("s", DateTimeFormatInfo.InvariantInfo) + "',@RequestGUID,@LogMessage)";
                            SqlCommand oLogCmd = new(logSql, oSQLConn);
                            oLogCmd.Parameters.AddWithValue("@RequestGUID", ReqID);
                            oLogCmd.Parameters.AddWithValue("@LogMessage", Message);
                            oLogCmd.ExecuteNonQuery();
                        }
                        else /* Activate... */
                        {
                            // Set before the update so that the reader loop condition holds; it
                            // turns false again only if the update count falls short.
                            isNewActivation = true;
                            Message = K2Translate.newActivation();

                            // Selects the serials this request holds for the product code of the
                            // last table row only. When a document names several products, the
                            // serials of the other product codes are not in this result.
                            string ReqProductSql = "SELECT EB_RequestsProducts.Product,EB_RequestsModules.Module,EB_RequestsModules.Serial,ISNULL(EB_ProductsModules.IsNFS, '0') " +
                                "FROM EB_RequestsProducts INNER JOIN EB_RequestsModules ON EB_RequestsModules.RequestGUID = EB_RequestsProducts.RequestGUID AND EB_RequestsModules.Product = EB_RequestsProducts.Product " +
                                "LEFT OUTER JOIN EB_ProductsModules ON EB_ProductsModules.Code = EB_RequestsProducts.Product AND EB_ProductsModules.Module = EB_RequestsModules.Module " +
                                "WHERE EB_RequestsProducts.RequestGUID=@RequestGUID AND EB_RequestsProducts.Product=@Product";
                            SqlCommand ReqProductCmd = new(ReqProductSql, oSQLConn);
                            ReqProductCmd.Parameters.AddWithValue("@RequestGUID", ReqID);
                            // NumModules is at least 1 here, because a document with zero modules
                            // would already have produced badSMno.
                            ReqProductCmd.Parameters.AddWithValue("@Product", ColValue(SalesModules, NumModules - 1, COL_PRODUCT_CODE));
                            // The reader must be closed before UpdSerialCmd runs on the same
                            // connection, since SqlClient allows a single open reader per
                            // connection unless MARS is enabled.
                            SqlDataReader rdr = ReqProductCmd.ExecuteReader();
                            string Product,
                                   Module,
                                   Serial;
                            string UpdSerialSql = string.Empty;
                            List<SqlParameter> UpdSerialParams = new();
                            int NumUpdatdSerials = 0;
                            bool isDemoOrNFS = false;
                            while (rdr.Read() && isNewActivation)
                            {
                                Product = rdr.GetString(0);
                                Module = rdr.GetString(1);
                                Serial = rdr.GetString(2);

                                // '1' marks a not-for-sale module. When the module has no
                                // EB_ProductsModules row, the LEFT JOIN with ISNULL yields '0'.
                                isDemoOrNFS = rdr.GetString(3) == "1";

                                // One UPDATE per selected serial is appended to a single batch.
                                // Per-row parameter names are numbered by NumUpdatdSerials, e.g.
                                // @Product0 and @Product1, while shared values use a single name.
                                // With a not-for-sale module in the request and this module
                                // neither demo nor NFS, only the flags and ActivationGUID are set.
                                // Otherwise DBMS, ServerIP, ActivationSession and ServerSN are
                                // filled only where still empty, and Version is always
                                // overwritten.
                                UpdSerialSql += "UPDATE EB_Serials SET Activated='1',Confirmed='0', ActivationGUID=@ActivationGUID " + 
                                                (isNotForSale && !isDemoOrNFS ? string.Empty : 
                                                              ",DBMS=CASE WHEN DBMS='' THEN @DBMS ELSE DBMS END, " +
                                                                          "ServerIP=CASE WHEN ServerIP='' THEN @ServerIP ELSE ServerIP END, " +
                                                                          "ActivationSession=CASE WHEN ActivationSession='' THEN @ActivationSession ELSE ActivationSession END, " +
                                                                          "ServerSN=CASE WHEN ServerSN='' THEN @ServerSN ELSE ServerSN END, " +
                                                                          "Version=@Version ") +
                                                "WHERE Product=@Product" + NumUpdatdSerials + " AND Module=@Module" + NumUpdatdSerials + " AND Serial=@Serial" + NumUpdatdSerials + " AND IsDistributed='1' ";
                                UpdSerialParams.Add(new SqlParameter("@Product" + NumUpdatdSerials, Product));
                                UpdSerialParams.Add(new SqlParameter("@Module" + NumUpdatdSerials, Module));
                                UpdSerialParams.Add(new SqlParameter("@Serial" + NumUpdatdSerials, Serial));
                                NumUpdatdSerials++;
                            }
                            if (!rdr.IsClosed)
                            {
                                rdr.Close();
                            }
                            // If the reader returned no rows, the command text is still empty, and
                            // SqlClient refuses to execute an empty command with an exception.
                            SqlCommand UpdSerialCmd = new(UpdSerialSql, oSQLConn);
                            UpdSerialCmd.Parameters.AddWithValue("@ActivationGUID", ReqID);
                            UpdSerialCmd.Parameters.AddWithValue("@DBMS", ReqDBMS);
                            UpdSerialCmd.Parameters.AddWithValue("@ServerIP", ReqServerIP);
                            UpdSerialCmd.Parameters.AddWithValue("@ActivationSession", ReqActivationSession);
                            UpdSerialCmd.Parameters.AddWithValue("@ServerSN", ReqMasterProductServerSN);
                            UpdSerialCmd.Parameters.AddWithValue("@Version", ReqMasterProductVersion);
                            UpdSerialCmd.Parameters.AddRange(UpdSerialParams.ToArray());
                            // For a batch, ExecuteNonQuery returns the total rows affected by all
                            // statements, so it is compared with the number of statements. With
                            // three serials selected and one of them no longer distributed, it
                            // returns 2 and activation is reported as failed.
                            if (UpdSerialCmd.ExecuteNonQuery() != NumUpdatdSerials)
                            {
                                isNewActivation = false;
                                Message = K2Translate.SerialsNotActivated(NumUpdatdSerials, UpdSerialSql);
                            }
                            // The outcome is logged in both cases: newActivation, or
                            // SerialsNotActivated together with the generated SQL.
                            string executeSql = "INSERT INTO EB_Logs (LogGUID,LogDate,RequestGUID,LogMessage) VALUES ('" +
                                    Guid.NewGuid().ToString("B").ToUpper() + "','" +
                                    DateTime.Now.ToString("s", DateTimeFormatInfo.InvariantInfo) + "',@RequestGUID,@LogMessage)";
                            SqlCommand oExCmd = new(executeSql, oSQLConn);
                            oExCmd.Parameters.AddWithValue("@RequestGUID", ReqID);
                            oExCmd.Parameters.AddWithValue("@LogMessage", Message);
                            oExCmd.ExecuteNonQuery();
                        }
                    }
                    oSQLConn.Close();
                }
                // Only a call that claimed the marker, that is one in syncro mode, releases it.
                if (syncro)
                {
                    m_Activating = DateTime.MinValue;
                }
            }

            return isNewActivation;
        }

        /// <summary>
        /// Confirmation counterpart of CheckActivationInfo, with the same parsing, per-row checks
        /// and logging. The request row is looked up or created with Activation='0' and
        /// Confirmation='1'. Success sets Confirmed='1' on serials that are already activated. It
        /// returns true and the newConfirmation text only when every selected serial was updated.
        /// </summary>
        private bool CommitActivationInfo(string activationInfo, out string Message)
        {
            bool Confirm = false;

            Message = string.Empty;
            if (m_Settings.configsql != null &&
                !string.IsNullOrWhiteSpace(activationInfo))
            {
                bool syncro = m_Settings.configsql.syncro != null &&
                              m_Settings.configsql.syncro.Value;
                if (syncro)
                {
                    // Same spin-wait as for activations, but on the separate m_Confirming marker,
                    // so confirmations wait only for other confirmations.
                    while (m_Confirming != DateTime.MinValue)
                    {
                        TimeSpan timeSpan = DateTime.Now - m_Confirming;
                        if (timeSpan.TotalMinutes < 0 || timeSpan.TotalMinutes > 2)
                        {
                            m_Confirming = DateTime.MinValue;
                        }
                    }

                    m_Confirming = DateTime.Now;
                }
                SqlConnection? oSQLConn = m_Settings.configsql.NewSQLConnection(null, m_Logger);

                if (oSQLConn != null)
                {
                    oSQLConn.Open();

                    int NumModules = 0;
                    Array SalesModules = Array.CreateInstance(typeof(string), MAX_MODULES, COL_NUMCOLUMNS);
                    UserInfo UI = new UserInfo();
                    string WFxml = string.Empty;
                    Message = ReadXML(activationInfo, ref SalesModules, ref NumModules, ref WFxml, ref UI);
                    if (string.IsNullOrWhiteSpace(Message) &&
                        NumModules <= 0)
                    {
                        Message = K2Translate.badSMno();
                    }

                    string ReqID = string.Empty;
                    string ReqDBMS = string.Empty;
                    string ReqServerIP = string.Empty;
                    string ReqActivationSession = string.Empty;
                    string ReqMasterProduct = ColValue(SalesModules, 0, COL_PRODUCT_MASTERPRODUCT);
                    string ReqMasterProductServerSN = string.Empty;
                    string ReqMasterProductVersion = string.Empty;
                    string Reseller = string.Empty;
                    string Distributor = string.Empty;
                    string Customer = string.Empty;
                    bool ERPDemo = false;
                    // Unlike the activation path, the master product is passed even after a parse
                    // error. A merge is still prevented, because the session and server serial are
                    // empty in that case.
                    ReqID = GetRequestID(oSQLConn,                                      // aSQLConn
                                         string.IsNullOrWhiteSpace(Message) ? 
                                            ColValue(SalesModules, 0, COL_PRODUCT_ACTIVATIONSESSION) :
                                            string.Empty,                               // ActivationSession
                                         ReqMasterProduct,                              // MasterProduct
                                         string.IsNullOrWhiteSpace(Message) ?
                                            ColValue(SalesModules, 0, COL_PRODUCT_MASTERPRODUCTSERVERSERIALNUMBER) :
                                            string.Empty,                               // MasterProductServerSerialNumber
                                         WFxml,                                         // WFxml
                                         false,                                         // bActivation
                                         syncro,                                        // syncro
                                         ref ReqDBMS,                                   // CurrDBMS
                                         ref ReqServerIP,                               // CurrServerIP
                                         ref ReqActivationSession,                      // CurrActivationSession
                                         ref ReqMasterProductServerSN,                  // CurrMasterProductServerSerialNumber
                                         ref ReqMasterProductVersion,                   // CurrMasterProductVersion
                                         ref Reseller,                                  // CurrReseller
                                         ref Distributor,                               // CurrDistributor
                                         ref Customer,                                  // CurrCustomer
                                         ref ERPDemo);                                  // ERPDemo

                    if (!string.IsNullOrWhiteSpace(ReqID))
                    {
                        bool isServer = false;
                        bool isNotForSale = false;
                        if (string.IsNullOrWhiteSpace(Message))
                        {
                            for (int i = 0; i < NumModules && string.IsNullOrWhiteSpace(Message); i++)
                            {
                                string MAProduct = ColValue(SalesModules, i, COL_MA_PRODUCT);
                                string ProductCode = string.Empty;
                                string ProductDescription = string.Empty;
                                string DBMS = ColValue(SalesModules, i, COL_PRODUCT_DBMS);
                                string ServerIP = ColValue(SalesModules, i, COL_PRODUCT_SERVERIP);
                                string ActivationSession = ColValue(SalesModules, i, COL_PRODUCT_ACTIVATIONSESSION);
                                string MasterProductServerSN = ColValue(SalesModules, i, COL_PRODUCT_MASTERPRODUCTSERVERSERIALNUMBER);
                                string MasterProductVersion = ColValue(SalesModules, i, COL_PRODUCT_MASTERPRODUCTVERSION);
                                DateTime ProductVersionRelease = DateTime.MinValue;
                                bool ProductIsNewActivation,
                                     IsServer,
                                     IsNFS;
                                string MAProducer = ColValue(SalesModules, i, COL_MA_PRODUCER);
                                string ProducerCode = string.Empty;
                                string ProducerDescription = string.Empty;
                                if (!bool.TryParse(ColValue(SalesModules, i, COL_PRODUCT_ISNEWACTIVATION), out ProductIsNewActivation))
                                {
                                    ProductIsNewActivation = false;
                                }

                                if (string.IsNullOrWhiteSpace(ReqActivationSession))
                                {
                                    ReqDBMS = DBMS;
                                    ReqServerIP = ServerIP;
                                    ReqActivationSession = ActivationSession;
                                    ReqMasterProductServerSN = MasterProductServerSN;
                                    ReqMasterProductVersion = MasterProductVersion;
                                }
                                Message = CheckProduct(oSQLConn,        // aSQLConn
                                                       ReqID,           // ReqID
                                                       MAProduct,       // MAProduct
                                                       MAProducer,      // MAProducer
                                                       out ProductCode, // 
                                                       out ProductDescription,
                                                       out ProductVersionRelease,
                                                       out ProducerCode,
                                                       out ProducerDescription,
                                                       ProductIsNewActivation,
                                                       DBMS,
                                                       ServerIP,
                                                       ActivationSession,
                                                       ReqMasterProduct,
                                                       MasterProductServerSN,
                                                       MasterProductVersion,
                                                       ReqDBMS,
                                                       ReqServerIP,
                                                       ReqActivationSession,
                                                       ReqMasterProductServerSN,
                                                       ReqMasterProductVersion);

                                SalesModules.SetValue(ProductCode, i, COL_PRODUCT_CODE);
                                SalesModules.SetValue(ProductDescription, i, COL_PRODUCT_DESCRIPTION);
                                SalesModules.SetValue(ProductVersionRelease.ToString("d", NumberFormatInfo.InvariantInfo), i, COL_PRODUCT_VERSIONRELEASE);
                                if (string.IsNullOrWhiteSpace(Message))
                                {
                                    string MASalesModule = ColValue(SalesModules, i, COL_MA_SALESMODULE);
                                    string SalesModuleCode = string.Empty;
                                    string SalesModuleDescription = string.Empty;
                                    string StringSN = ColValue(SalesModules, i, COL_MA_SERIAL);
                                    Message = CheckSalesModule(oSQLConn,        // aSQLConn
                                                               ReqID,           // ReqID
                                                               ProductCode,
                                                               ProductDescription,
                                                               MASalesModule,
                                                               StringSN,
                                                               out IsServer,
                                                               out IsNFS,
                                                               ref isServer,
                                                               ref isNotForSale,
                                                               ref SalesModuleCode,
                                                               ref SalesModuleDescription);

                                    SalesModules.SetValue(SalesModuleCode, i, COL_SALESMODULE_CODE);
                                    SalesModules.SetValue(SalesModuleDescription, i, COL_SALESMODULE_DESCRIPTION);
                                    if (string.IsNullOrWhiteSpace(Message))
                                    {
                                        if (string.IsNullOrWhiteSpace(StringSN))
                                        {
                                            Message = K2Translate.noSerialNo(ProducerCode, ProducerDescription, SalesModuleCode, SalesModuleDescription);
                                        }
                                        else
                                        {
                                            // Confirm is passed as false here as well, so
                                            // CheckSerial's not-activated check does not run. The
                                            // Activated='1' condition in the confirmation UPDATE
                                            // below is what requires an earlier activation.
                                            Message = CheckSerial(oSQLConn,
                                                                  ReqID,
                                                                  ProductCode,
                                                                  SalesModuleCode,
                                                                  ReqMasterProduct,
                                                                  StringSN,
                                                                  IsServer,
                                                                  IsNFS,
                                                                  false, // Confirm
                                                                  isNotForSale,
                                                                  ProductVersionRelease,
                                                                  ref Reseller,
                                                                  ref Distributor,
                                                                  ref Customer,
                                                                  ReqServerIP,
                                                                  ReqMasterProductServerSN);
                                        }
                                    }
                                }
                            }
                        }
                        if (!string.IsNullOrWhiteSpace(Message))
                        {
                            string logSql = "INSERT INTO EB_Logs (LogGUID,LogDate,RequestGUID,LogMessage) VALUES ('" +
                                    Guid.NewGuid().ToString("B").ToUpper() + "','" +
                                    DateTime.Now.ToString("s", DateTimeFormatInfo.InvariantInfo) + "',@RequestGUID,@LogMessage)";
                            SqlCommand oLogCmd = new(logSql, oSQLConn);
                            oLogCmd.Parameters.AddWithValue("@RequestGUID", ReqID);
                            oLogCmd.Parameters.AddWithValue("@LogMessage", Message);
                            oLogCmd.ExecuteNonQuery();
                        }
                        else /* Activate... */
                        {
                            // Set before the update and cleared again if fewer serials were
                            // confirmed than were selected.
                            Confirm = true;
                            Message = K2Translate.newConfirmation();

                            // Filters on EB_RequestsModules.Product, which the join makes equal to
                            // EB_RequestsProducts.Product. As in the activation path, only the
                            // last row's product is considered.
                            string ReqProductSql = "SELECT EB_RequestsProducts.Product,EB_RequestsModules.Module,EB_RequestsModules.Serial FROM EB_RequestsProducts INNER JOIN EB_RequestsModules ON EB_RequestsModules.RequestGUID = EB_RequestsProducts.RequestGUID AND EB_RequestsModules.Product = EB_RequestsProducts.Product WHERE EB_RequestsProducts.RequestGUID=@RequestGUID AND EB_RequestsModules.Product=@Product";
                            SqlCommand ReqProductCmd = new(ReqProductSql, oSQLConn);
                            ReqProductCmd.Parameters.AddWithValue("@RequestGUID", ReqID);
                            ReqProductCmd.Parameters.AddWithValue("@Product", ColValue(SalesModules, NumModules - 1, COL_PRODUCT_CODE));
                            SqlDataReader rdr = ReqProductCmd.ExecuteReader();
                            string Product,
                                   Module,
                                   Serial;
                            string UpdSerialSql = string.Empty;
                            List<SqlParameter> UpdSerialParams = new();
                            int NumUpdatdSerials = 0;
                            while (rdr.Read())
                            {
                                Product = rdr.GetString(0);
                                Module = rdr.GetString(1);
                                Serial = rdr.GetString(2);
                                // Only serials that are distributed and already activated match.
                                // For example, with two serials selected and one of them never
                                // activated, ExecuteNonQuery returns 1, Confirm turns false, and
                                // SerialsNotConfirmed is logged.
                                UpdSerialSql += "UPDATE EB_Serials SET Confirmed='1', ConfirmationGUID=@ConfirmationGUID WHERE Product=@Product" + NumUpdatdSerials + " AND Module=@Module" + NumUpdatdSerials + " AND Serial=@Serial" + NumUpdatdSerials + " AND IsDistributed='1' AND Activated='1' ";
                                UpdSerialParams.Add(new SqlParameter("@Product" + NumUpdatdSerials, Product));
                                UpdSerialParams.Add(new SqlParameter("@Module" + NumUpdatdSerials, Module));
                                UpdSerialParams.Add(new SqlParameter("@Serial" + NumUpdatdSerials, Serial));
                                NumUpdatdSerials++;
                            }
                            if (!rdr.IsClosed)
                            {
                                rdr.Close();
                            }
                            SqlCommand UpdSerialCmd = new(UpdSerialSql, oSQLConn);
                            UpdSerialCmd.Parameters.AddWithValue("@ConfirmationGUID", ReqID);
                            UpdSerialCmd.Parameters.AddRange(UpdSerialParams.ToArray());
                            if (UpdSerialCmd.ExecuteNonQuery() != NumUpdatdSerials)
                            {
                                Confirm = false;
                                Message = K2Translate.SerialsNotConfirmed(NumUpdatdSerials, UpdSerialSql);
                            }
                            string executeSql = "INSERT INTO EB_Logs (LogGUID,LogDate,RequestGUID,LogMessage) VALUES ('" +
                                    Guid.NewGuid().ToString("B").ToUpper() + "','" +
                                    DateTime.Now.ToString("s", DateTimeFormatInfo.InvariantInfo) + "',@RequestGUID,@LogMessage)";
                            SqlCommand oExCmd = new(executeSql, oSQLConn);
                            oExCmd.Parameters.AddWithValue("@RequestGUID", ReqID);
                            oExCmd.Parameters.AddWithValue("@LogMessage", Message);
                            oExCmd.ExecuteNonQuery();
                        }
                    }
                    oSQLConn.Close();
                }
                if (syncro)
                {
                    m_Confirming = DateTime.MinValue;
                }
            }

            return Confirm;
        }

        /// <summary>
        /// Reads one cell of the string table and maps null, empty and whitespace-only cells to
        /// string.Empty, so callers can test and compare without null checks. Every caller keeps
        /// the row below the current row count and the column below COL_NUMCOLUMNS, so
        /// Array.GetValue stays in range.
        /// </summary>
        private string ColValue(Array SalesModules, int Index1, int Index2)
        {
            object Value = SalesModules.GetValue(Index1, Index2);
            if (Value != null)
            {
                string sValue = Value.ToString();
                if (!string.IsNullOrWhiteSpace(sValue))
                {
                    return sValue;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Scans the current element's attributes and returns the first whose upper-cased name
        /// matches, so NAME, Name and name are all found. A missing attribute and an empty one both
        /// give string.Empty. The reader is left on an attribute node; the caller's next Read still
        /// moves past the element.
        /// </summary>
        private string ReadAttribute(XmlTextReader rdr, string AttributeName)
        {
            for (int i = 0; i < rdr.AttributeCount; i++)
            {
                rdr.MoveToAttribute(i);

                if (rdr.Name.ToUpper() == AttributeName.ToUpper())
                {
                    return rdr.Value;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Two passes over the same text. A DOM pass only produces the indented copy stored as
        /// request XML. A forward-only pass then checks nesting and fills the table. Nesting is
        /// tracked with one flag per container element, and each element is accepted only while its
        /// parent's flag is set. Any violation sets Message, which ends the loop; the first error
        /// text is returned, or empty on success.
        /// </summary>
        private string ReadXML(string XMLDoc, ref Array SalesModules, ref int NumModules, ref string WFxml, ref UserInfo UI)
        {
            string ParentNode;
            bool bActivationInfo = false;
            bool bUserInfo = false;
            bool bUserIDs = false;
            bool bLicensedFiles = false;
            bool bLicensedFile = false;
            bool bConfiguration = false;
            bool bProduct = false;
            bool bSales = false;
            bool bSerial = false;
            string Message = string.Empty;
            string ProductName = string.Empty;
            bool NewActivation;
            string LicensedFile;
            string DBMS;
            string ServerIP;
            string ActivationSession;
            string Release;
            bool ISMagoDemo;
            bool ISMagoNFS;
            string MagoSerialNumber;
            string MagoVersion;
            string MasterProduct;
            bool IsMasterProductDemo;
            bool IsMasterProductNFS;
            string MasterProductSerialNumber;
            string MasterProductVersion;
            string SalesModule;
            string Producer;
            string sSerialNos;

            // The DOM pass serves storage only. Any failure leaves WFxml as the raw input and is
            // not reported here, because the streaming pass reports malformed XML itself. A null
            // XmlResolver keeps the loader from fetching external resources, and the writer
            // indents with one tab per level.
            try
            { 
                XmlDocument dom = new XmlDocument();
                dom.XmlResolver = null;
                dom.LoadXml(XMLDoc);
                dom.Normalize();
                
                // Work flow XML docunent...
                StringWriter stringWriter = new StringWriter();
                XmlTextWriter writer = new(stringWriter);
                writer.Formatting = Formatting.Indented;
                writer.Indentation = 1;
                writer.IndentChar = '\t';

                dom.WriteTo(writer);

                WFxml = stringWriter.ToString();
            }
            catch
            {
                WFxml = XMLDoc;
            }

            // The PRODUCT attribute locals keep their values until the next PRODUCT overwrites
            // them. Each SALESMODULE row copies whatever they hold at that moment.
            ParentNode = string.Empty;
            bActivationInfo = false;
            bUserInfo = false;
            bUserIDs = false;
            bLicensedFiles = false;
            bLicensedFile = false;
            bConfiguration = false;
            bProduct = false;
            bSales = false;
            bSerial = false;
            NewActivation = false;
            DBMS = string.Empty;
            ServerIP = string.Empty;
            ActivationSession = string.Empty;
            LicensedFile = string.Empty;
            Release = string.Empty;
            ISMagoDemo = false;
            ISMagoNFS = false;
            MagoSerialNumber = string.Empty;
            MagoVersion = string.Empty;
            MasterProduct = string.Empty;
            IsMasterProductDemo = false;
            IsMasterProductNFS = false;
            MasterProductSerialNumber = string.Empty;
            MasterProductVersion = string.Empty;
            SalesModule = string.Empty;
            Producer = string.Empty;
            sSerialNos = string.Empty;

            // The fragment constructor parses the string itself as a Document. Because DTD
            // processing is prohibited, a DOCTYPE raises an XmlException, which the loop turns
            // into "Invalid XML file".
            XmlNameTable nt = new NameTable();
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(nt);
            XmlParserContext pc = new XmlParserContext(null, nsmgr, null, XmlSpace.None);
            XmlTextReader reader = new XmlTextReader(XMLDoc, XmlNodeType.Document, pc);
            reader.DtdProcessing = DtdProcessing.Prohibit;

            // Checking if XML is correct...
            bool bOK = true;
            // Runs until the input ends or the first error appears. Element names are upper-cased
            // before the switch, so tag matching ignores case.
            while (bOK && string.IsNullOrWhiteSpace(Message))
            {
                try
                {
                    bOK = reader.Read();
                }
                catch (System.Xml.XmlException)
                {
                    Message = "Invalid XML file";
                    bOK = false;
                }
                if (bOK)
                {
                    switch (reader.Name.ToString().ToUpper())
                    {
                        // ACTIVATIONINFO is the one element accepted without a parent flag. A
                        // second start tag sets the flag again.
                        case "ACTIVATIONINFO":
                            switch (reader.NodeType)
                            {
                                case XmlNodeType.Element:
                                    bActivationInfo = true;
                                    break;
                                case XmlNodeType.EndElement:
                                    bActivationInfo = false;
                                    break;
                                default:
                                    Message = "Invalid XML file";
                                    break;
                            }
                            break;
                        case "USERINFO":
                            if (bActivationInfo)
                            {
                                switch (reader.NodeType)
                                {
                                    case XmlNodeType.Element:
                                        bUserInfo = true;
                                        break;
                                    case XmlNodeType.EndElement:
                                        bUserInfo = false;
                                        break;
                                    default:
                                        Message = "Invalid XML file";
                                        break;
                                }
                            }
                            else
                            {
                                Message = "Invalid XML file";
                            }
                            break;
                        // Text inside these elements is routed through ParentNode in the default
                        // branch below. Any of them outside an open USERINFO is an error.
                        case "CITYCODE":
                        case "PECEMAIL":
                        case "NAME":
                        case "CITY":
                        case "COMPANY":
                        case "ADDRESS":
                        case "ZIPCODE":
                        case "COUNTRY":
                        case "FISCALCODE":
                        case "VATNUMBER":
                        case "PHONE":
                        case "EMAIL":
                        case "FAX":
                        case "DEALEREMAIL":
                        case "INTERNALAGREEMENT":
                        case "EXTENSIVEAGREEMENT":
                        case "USERSLISTAGREEMENT":
                            if (bUserInfo)
                            {
                                switch (reader.NodeType)
                                {
                                    case XmlNodeType.Element:
                                        ParentNode = reader.Name.ToString().ToUpper();
                                        break;
                                    case XmlNodeType.EndElement:
                                        ParentNode = string.Empty;
                                        break;
                                    default:
                                        Message = "Invalid XML file";
                                        break;
                                }
                            }
                            else
                            {
                                Message = "Invalid XML file";
                            }
                            break;
                        // ACTIVITYCODE and USERID carry their data only in attributes, so their
                        // end tags are accepted and ignored. Each USERID overwrites the values of
                        // the previous one, so only the last is kept.
                        case "ACTIVITYCODE":
                            if (bUserInfo)
                            {
                                switch (reader.NodeType)
                                {
                                    case XmlNodeType.EndElement:
                                        break;
                                    case XmlNodeType.Element:
                                        UI.ActivityCodeGroup = ReadAttribute(reader, "GROUP");
                                        UI.ActivityCodeArea = ReadAttribute(reader, "AREA");
                                        break;
                                    default:
                                        Message = "Invalid XML file";
                                        break;
                                }
                            }
                            else
                            {
                                Message = "Invalid XML file";
                            }
                            break;
                        case "USERIDINFOS":
                            if (bUserInfo)
                            {
                                switch (reader.NodeType)
                                {
                                    case XmlNodeType.Element:
                                        bUserIDs = true;
                                        break;
                                    case XmlNodeType.EndElement:
                                        bUserIDs = false;
                                        break;
                                    default:
                                        Message = "Invalid XML file";
                                        break;
                                }
                            }
                            else
                            {
                                Message = "Invalid XML file";
                            }
                            break;
                        case "USERID":
                            if (bUserIDs)
                            {
                                switch (reader.NodeType)
                                {
                                    case XmlNodeType.EndElement:
                                        break;
                                    case XmlNodeType.Element:
                                        UI.InternalCode = ReadAttribute(reader, "INTERNALCODE");
                                        UI.UserId = ReadAttribute(reader, "VALUE");
                                        UI.ActivationId = ReadAttribute(reader, "ACTIVATIONID");
                                        break;
                                    default:
                                        Message = "Invalid XML file";
                                        break;
                                }
                            }
                            else
                            {
                                Message = "Invalid XML file";
                            }
                            break;
                        case "LICENSEDFILES":
                            if (bActivationInfo)
                            {
                                switch (reader.NodeType)
                                {
                                    case XmlNodeType.Element:
                                        bLicensedFiles = true;
                                        break;
                                    case XmlNodeType.EndElement:
                                        bLicensedFiles = false;
                                        break;
                                    default:
                                        Message = "Invalid XML file";
                                        break;
                                }
                            }
                            else
                            {
                                Message = "Invalid XML file";
                            }
                            break;
                        // An empty or missing NAME is an error. Otherwise LicensedFile supplies
                        // the first column of every sales-module row nested under this element.
                        case "LICENSEDFILE":
                            if (bLicensedFiles)
                            {
                                switch (reader.NodeType)
                                {
                                    case XmlNodeType.Element:
                                        LicensedFile = ReadAttribute(reader, "NAME");
                                        if (!string.IsNullOrWhiteSpace(LicensedFile))
                                        {
                                            bLicensedFile = true;
                                        }
                                        else
                                        {
                                            Message = "Invalid Licensed File Name";
                                        }
                                        break;
                                    case XmlNodeType.EndElement:
                                        bLicensedFile = false;
                                        break;
                                    default:
                                        Message = "Invalid XML file";
                                        break;
                                }
                            }
                            else
                            {
                                Message = "Invalid XML file";
                            }
                            break;
                        case "CONFIGURATION":
                            if (bLicensedFile)
                            {
                                switch (reader.NodeType)
                                {
                                    case XmlNodeType.Element:
                                        bConfiguration = true;
                                        break;
                                    case XmlNodeType.EndElement:
                                        bConfiguration = false;
                                        break;
                                    default:
                                        Message = "Invalid XML file";
                                        break;
                                }
                            }
                            else
                            {
                                Message = "Invalid XML file";
                            }
                            break;
                        // A product needs a NAME; the other attributes are optional. Missing
                        // strings read as empty. Flags go through bool.TryParse, so only true or
                        // false in any casing count; "1" or "yes" read as false.
                        case "PRODUCT":
                            if (bConfiguration)
                            {
                                switch (reader.NodeType)
                                {
                                    case XmlNodeType.Element:
                                        ProductName = ReadAttribute(reader, "NAME");
                                        if (!string.IsNullOrWhiteSpace(ProductName))
                                        {
                                            bProduct = true;
                                            if (!bool.TryParse(ReadAttribute(reader, "ISNEWACTIVATION"), out NewActivation))
                                            {
                                                NewActivation = false;
                                            }
                                            DBMS = ReadAttribute(reader, "DBMS");
                                            ServerIP = ReadAttribute(reader, "SERVERIP");
                                            ActivationSession = ReadAttribute(reader, "ACTIVATIONSESSION");
                                            Release = ReadAttribute(reader, "RELEASE");
                                            if (!bool.TryParse(ReadAttribute(reader, "ISMAGOADEMO"), out ISMagoDemo))
                                            {
                                                ISMagoDemo = false;
                                            }
                                            if (!bool.TryParse(ReadAttribute(reader, "ISMAGOANOTFORSALE"), out ISMagoNFS))
                                            {
                                                ISMagoNFS = false;
                                            }
                                            MagoSerialNumber = ReadAttribute(reader, "MAGOSERVERSERIALNUMBER");
                                            MagoVersion = ReadAttribute(reader, "MAGOVERSION");
                                            MasterProduct = ReadAttribute(reader, "MASTERPRODUCT");
                                            if (!bool.TryParse(ReadAttribute(reader, "ISMASTERPRODUCTADEMO"), out IsMasterProductDemo))
                                            {
                                                IsMasterProductDemo = false;
                                            }
                                            if (!bool.TryParse(ReadAttribute(reader, "ISMASTERPRODUCTANOTFORSALE"), out IsMasterProductNFS))
                                            {
                                                IsMasterProductNFS = false;
                                            }
                                            MasterProductSerialNumber = ReadAttribute(reader, "MASTERPRODUCTSERVERSERIALNUMBER");
                                            MasterProductVersion = ReadAttribute(reader, "MASTERPRODUCTVERSION");
                                        }
                                        else
                                        {
                                            Message = "Invalid Product Name";
                                        }
                                        break;
                                    case XmlNodeType.EndElement:
                                        bProduct = false;
                                        break;
                                    default:
                                        Message = "Invalid XML file";
                                        break;
                                }
                            }
                            else
                            {
                                Message = "Invalid XML file";
                            }
                            break;
                        case "SALESMODULE":
                            if (bProduct)
                            {
                                switch (reader.NodeType)
                                {
                                    case XmlNodeType.Element:
                                        // Each SALESMODULE opens a new row holding the current
                                        // licensed file and product values plus its own NAME and
                                        // PRODUCER, both of which must be non-empty. The code,
                                        // description and serial cells start empty. With 199 rows
                                        // already used, the new row takes index 199; at 200 the
                                        // document is rejected.
                                        if (NumModules < MAX_MODULES)
                                        {
                                            SalesModule = ReadAttribute(reader, "NAME");
                                            Producer = ReadAttribute(reader, "PRODUCER");
                                            if (!string.IsNullOrWhiteSpace(SalesModule))
                                            {
                                                if (!string.IsNullOrWhiteSpace(Producer))
                                                {
                                                    SalesModules.SetValue(LicensedFile, NumModules, COL_MA_LICENSEDFILE);
                                                    SalesModules.SetValue(ProductName, NumModules, COL_MA_PRODUCT);
                                                    SalesModules.SetValue(string.Empty, NumModules, COL_PRODUCT_CODE);
                                                    SalesModules.SetValue(string.Empty, NumModules, COL_PRODUCT_DESCRIPTION);
                                                    SalesModules.SetValue(string.Empty, NumModules, COL_PRODUCT_VERSIONRELEASE);
                                                    SalesModules.SetValue(NewActivation.ToString(), NumModules, COL_PRODUCT_ISNEWACTIVATION);
                                                    SalesModules.SetValue(DBMS, NumModules, COL_PRODUCT_DBMS);
                                                    SalesModules.SetValue(ServerIP, NumModules, COL_PRODUCT_SERVERIP);
                                                    SalesModules.SetValue(ActivationSession, NumModules, COL_PRODUCT_ACTIVATIONSESSION);
                                                    SalesModules.SetValue(Release, NumModules, COL_PRODUCT_RELEASE);
                                                    SalesModules.SetValue(ISMagoDemo.ToString(), NumModules, COL_PRODUCT_ISMAGOADEMO);
                                                    SalesModules.SetValue(ISMagoNFS.ToString(), NumModules, COL_PRODUCT_ISMAGOANOTFORSALE);
                                                    SalesModules.SetValue(MagoSerialNumber, NumModules, COL_PRODUCT_MAGOSERVERSERIALNUMBER);
                                                    SalesModules.SetValue(MagoVersion, NumModules, COL_PRODUCT_MAGOVERSION);
                                                    SalesModules.SetValue(MasterProduct, NumModules, COL_PRODUCT_MASTERPRODUCT);
                                                    SalesModules.SetValue(IsMasterProductDemo.ToString(), NumModules, COL_PRODUCT_ISMASTERPRODUCTADEMO);
                                                    SalesModules.SetValue(IsMasterProductNFS.ToString(), NumModules, COL_PRODUCT_ISMASTERPRODUCTANOTFORSALE);
                                                    SalesModules.SetValue(MasterProductSerialNumber, NumModules, COL_PRODUCT_MASTERPRODUCTSERVERSERIALNUMBER);
                                                    SalesModules.SetValue(MasterProductVersion, NumModules, COL_PRODUCT_MASTERPRODUCTVERSION);
                                                    SalesModules.SetValue(SalesModule, NumModules, COL_MA_SALESMODULE);
                                                    SalesModules.SetValue(string.Empty, NumModules, COL_SALESMODULE_CODE);
                                                    SalesModules.SetValue(string.Empty, NumModules, COL_SALESMODULE_DESCRIPTION);
                                                    SalesModules.SetValue(Producer, NumModules, COL_MA_PRODUCER);
                                                    SalesModules.SetValue(string.Empty, NumModules, COL_MA_SERIAL);
                                                    NumModules++;
                                                    bSales = true;
                                                }
                                                else
                                                {
                                                    Message = "Invalid Producer";
                                                }
                                            }
                                            else
                                            {
                                                Message = "Invalid Sales Module";
                                            }
                                        }
                                        else
                                        {
                                            Message = "Too many sales modules!";
                                        }
                                        break;
                                    case XmlNodeType.EndElement:
                                        bSales = false;
                                        break;
                                    default:
                                        Message = "Invalid XML file";
                                        break;
                                }
                            }
                            else
                            {
                                Message = "Invalid XML file";
                            }
                            break;
                        // SERIAL is accepted only directly inside an open SALESMODULE. Its text is
                        // handled in the default branch.
                        case "SERIAL":
                            if (bSales)
                            {
                                switch (reader.NodeType)
                                {
                                    case XmlNodeType.Element:
                                        bSerial = true;
                                        break;
                                    case XmlNodeType.EndElement:
                                        bSerial = false;
                                        break;
                                    default:
                                        Message = "Invalid XML file";
                                        break;
                                }
                            }
                            else
                            {
                                Message = "Invalid XML file";
                            }
                            break;
                        default:
                            // Reached by text and by every node without one of the listed names. A
                            // non-Text node here sets the error: whitespace between elements under
                            // XmlTextReader's default whitespace handling, a comment, or an XML
                            // declaration.
                            if (reader.NodeType == XmlNodeType.Text)
                            {
                                if (bSerial && NumModules > 0)
                                {
                                    sSerialNos = reader.Value.ToString().Trim();
                                    if (!string.IsNullOrWhiteSpace(sSerialNos))
                                    {
                                        // The first serial fills the last row, and each further
                                        // serial clones that row into a new one. For example, a
                                        // SALESMODULE holding SERIAL texts A, B and C becomes
                                        // three rows that differ only in COL_MA_SERIAL, and each
                                        // is checked separately.
                                        if (string.IsNullOrWhiteSpace(ColValue(SalesModules, NumModules - 1, COL_MA_SERIAL)))
                                        {
                                            SalesModules.SetValue(sSerialNos, NumModules - 1, COL_MA_SERIAL);
                                        }
                                        else
                                        {
                                            if (NumModules < MAX_MODULES)
                                            {
                                                for (int j = 0; j < COL_NUMCOLUMNS; j++)
                                                {
                                                    SalesModules.SetValue(ColValue(SalesModules, NumModules - 1, j), NumModules, j);
                                                }
                                                SalesModules.SetValue(sSerialNos, NumModules, COL_MA_SERIAL);
                                                NumModules++;
                                            }
                                            else
                                            {
                                                Message = "Too many sales modules!";
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Message = "Invalid Serial Number";
                                    }
                                }
                                else
                                {
                                    // Outside a SERIAL, text is accepted only inside one of the
                                    // user-info field elements. Text directly inside any other
                                    // element, such as PRODUCT, is an error. The agreement flags
                                    // take bool.TryParse's result and fall back to false.
                                    switch (ParentNode)
                                    {
                                        case "NAME":
                                            UI.Name = reader.Value.ToString().Trim();
                                            break;
                                        case "COMPANY":
                                            UI.Company = reader.Value.ToString().Trim();
                                            break;
                                        case "FISCALCODE":
                                            UI.FiscalCode = reader.Value.ToString().Trim();
                                            break;
                                        case "VATNUMBER":
                                            UI.VatNumber = reader.Value.ToString().Trim();
                                            break;
                                        case "ADDRESS":
                                            UI.Address = reader.Value.ToString().Trim();
                                            break;
                                        case "ZIPCODE":
                                            UI.ZipCode = reader.Value.ToString().Trim();
                                            break;
                                        case "CITY":
                                            UI.City = reader.Value.ToString().Trim();
                                            break;
                                        case "CITYCODE":
                                            UI.CityCode = reader.Value.ToString().Trim();
                                            break;
                                        case "COUNTRY":
                                            UI.Country = reader.Value.ToString().Trim();
                                            break;
                                        case "PHONE":
                                            UI.Phone = reader.Value.ToString().Trim(); ;
                                            break;
                                        case "FAX":
                                            UI.Fax = reader.Value.ToString().Trim(); ;
                                            break;
                                        case "EMAIL":
                                            UI.Email = reader.Value.ToString().Trim();
                                            break;
                                        case "DEALEREMAIL":
                                            UI.DealerEmail = reader.Value.ToString().Trim();
                                            break;
                                        case "PECEMAIL":
                                            UI.PECEmail = reader.Value.ToString().Trim();
                                            break;
                                        case "INTERNALAGREEMENT":
                                            if (bool.TryParse(reader.Value.ToString().Trim(), out bool bInternalAgreement))
                                            {
                                                UI.InternalAgreement = bInternalAgreement;
                                            }
                                            else
                                            {
                                                UI.InternalAgreement = false;
                                            }
                                            break;
                                        case "EXTENSIVEAGREEMENT":
                                            if (bool.TryParse(reader.Value.ToString().Trim(), out bool bExtensiveAgreement))
                                            {
                                                UI.ExtensiveAgreement = bExtensiveAgreement;
                                            }
                                            else
                                            {
                                                UI.ExtensiveAgreement = false;
                                            }
                                            break;
                                        case "USERSLISTAGREEMENT":
                                            if (bool.TryParse(reader.Value.ToString().Trim(), out bool bUsersListAgreement))
                                            {
                                                UI.UsersListAgreement = bUsersListAgreement;
                                            }
                                            else
                                            {
                                                UI.UsersListAgreement = false;
                                            }
                                            break;
                                        default:
                                            Message = "Invalid XML file";
                                            break;
                                    }
                                }
                            }
                            else
                            {
                                Message = "Invalid XML file";
                            }
                            break;
                    }
                }
            }
            // A container still open at the end means the document is truncated or that a
            // container was written as an empty element (<X/>). An empty element produces no end
            // tag, so its flag is never cleared.
            if (string.IsNullOrWhiteSpace(Message))
            {
                if (bActivationInfo | bUserInfo | bUserIDs | bLicensedFiles | bLicensedFile | bConfiguration | bProduct | bSales | bSerial)
                {
                    Message = "Invalid XML file";
                }
            }

            return Message;
        }

        /// <summary>
        /// Returns the RequestGUID under which this call's products, modules and logs are recorded,
        /// or empty if no request row could be written. It first tries to join an earlier request
        /// of the same kind (activation or confirmation) with the same session and server serial,
        /// appending the new XML to it. Otherwise it inserts a new request. Both callers pass the
        /// syncro setting as bMerge, so merging happens only in syncro mode.
        /// </summary>
        private string GetRequestID(SqlConnection aSQLConn,
                                    string ActivationSession,
                                    string MasterProduct,
                                    string MasterProductServerSerialNumber,
                                    string WFxml,
                                    bool bActivation,
                                    bool bMerge,
                                    ref string CurrDBMS,
                                    ref string CurrServerIP,
                                    ref string CurrActivationSession,
                                    ref string CurrMasterProductServerSerialNumber,
                                    ref string CurrMasterProductVersion,
                                    ref string CurrReseller,
                                    ref string CurrDistributor,
                                    ref string CurrCustomer,
                                    ref bool ERPDemo)
        {
            string ReqID = string.Empty;

            ERPDemo = false;

            // A merge needs a session, a server serial, merge mode, and a master product equal to
            // one of the two names tested here. Any other master product always gets a new
            // request.
            if (!string.IsNullOrWhiteSpace(ActivationSession) &&
                (MasterProduct == "MagoNet" || MasterProduct == "Mago4") &&
                !string.IsNullOrWhiteSpace(MasterProductServerSerialNumber) &&
                bMerge)
            {
                // Takes the first product/module row of a matching request in product, then
                // module, order. Its stored DBMS, server IP, session, server serial and version
                // become the baseline for the new rows, and its product, module and serial are
                // used to fetch the sales parties below. Activation looks for Activation='1' with
                // Confirmation='0'; confirmation looks for the reverse.
                string stringSql = "SELECT TOP 1 EB_Requests.RequestGUID, EB_RequestsProducts.DBMS, EB_RequestsProducts.ServerIP, EB_RequestsProducts.ActivationSession, EB_RequestsProducts.ServerSN, EB_RequestsProducts.Version, EB_RequestsProducts.Product, EB_RequestsModules.Module, EB_RequestsModules.Serial " +
                                   "FROM EB_Requests INNER JOIN EB_RequestsProducts ON EB_RequestsProducts.RequestGUID = EB_Requests.RequestGUID " +
                                   "INNER JOIN EB_RequestsModules ON EB_RequestsModules.RequestGUID = EB_RequestsProducts.RequestGUID AND EB_RequestsModules.Product = EB_RequestsProducts.Product WHERE " +
                                   "EB_RequestsProducts.ActivationSession=@ActivationSession AND EB_RequestsProducts.ServerSN=@ServerSN AND " +
                                   "EB_Requests.Activation='" + (bActivation ? "1" : "0") + "' AND EB_Requests.Confirmation='" + (bActivation ? "0" : "1") + "' " +
                                   "ORDER BY EB_RequestsProducts.Product, EB_RequestsModules.Module";
                SqlCommand cmd1 = new(stringSql, aSQLConn);
                cmd1.Parameters.AddWithValue("@ActivationSession", ActivationSession);
                cmd1.Parameters.AddWithValue("@ServerSN", MasterProductServerSerialNumber);
                SqlDataReader rdr = cmd1.ExecuteReader();
                string Product = string.Empty;
                string Module = string.Empty;
                string Serial = string.Empty;
                if (rdr.Read())
                {
                    ReqID = rdr.GetString(0);
                    CurrDBMS = rdr.GetString(1);
                    CurrServerIP = rdr.GetString(2);
                    CurrActivationSession = rdr.GetString(3);
                    CurrMasterProductServerSerialNumber = rdr.GetString(4);
                    CurrMasterProductVersion = rdr.GetString(5);
                    Product = rdr.GetString(6);
                    Module = rdr.GetString(7);
                    Serial = rdr.GetString(8);
                }
                rdr.Close();

                if (!string.IsNullOrWhiteSpace(ReqID))
                {
                    // The distributor, reseller and customer of that serial seed CheckSerial's
                    // expected values, so serials added to a merged request must belong to the
                    // same sales parties. Distributor is read first here, then Reseller.
                    string sqlSales = "SELECT Distributor, Reseller, Customer FROM EB_Serials WHERE Product=@Product AND Module=@Module AND Serial=@Serial";
                    SqlCommand cmdSales = new(sqlSales, aSQLConn);
                    cmdSales.Parameters.AddWithValue("@Product", Product);
                    cmdSales.Parameters.AddWithValue("@Module", Module);
                    cmdSales.Parameters.AddWithValue("@Serial", Serial);
                    SqlDataReader rdrSales = cmdSales.ExecuteReader();
                    if (rdrSales.Read())
                    {
                        CurrDistributor = rdrSales.GetString(0);
                        CurrReseller = rdrSales.GetString(1);
                        CurrCustomer = rdrSales.GetString(2);
                    }
                    rdrSales.Close();
                }
            }

            if (!string.IsNullOrWhiteSpace(ReqID))
            {
                // Appends the new XML after a CR LF and keeps the first 3800 characters. For
                // example, 3700 stored characters plus a 500-character document keep 3700 + 2 +
                // 98. Once the column is full, further appends are cut off entirely. Anything but
                // exactly one updated row abandons the merge, and a new request is created
                // instead.
                string updateSql = "UPDATE EB_Requests SET RequestXML=LEFT(RequestXML + CHAR(13) + CHAR(10) + @RequestXML,3800) WHERE RequestGUID=@RequestGUID " +
                             "AND Activation='" + (bActivation ? "1" : "0") + "' AND Confirmation='" + (bActivation ? "0" : "1") + "'";
                SqlCommand oUpdCmd = new(updateSql, aSQLConn);
                oUpdCmd.Parameters.AddWithValue("@RequestXML", WFxml);
                oUpdCmd.Parameters.AddWithValue("@RequestGUID", ReqID);
                if (oUpdCmd.ExecuteNonQuery() != 1)
                {
                    ReqID = string.Empty;
                }
            }
            // New request: the GUID is generated in braced upper-case ("B") form, and the XML is
            // cut to 3800 characters as in the append. If the insert fails, the empty id makes
            // both callers skip all checks and logging. The DBMS, server IP, session, serial and
            // version outputs are cleared so that the callers seed them from the first row;
            // reseller, distributor and customer are left as they were.
            if (string.IsNullOrWhiteSpace(ReqID))
            {
                ReqID = Guid.NewGuid().ToString("B").ToUpper();
                string stringSql = "INSERT INTO EB_Requests (RequestGUID,RequestDate,Activation,Confirmation,RequestXML) VALUES (" +
                        "@RequestGUID,'" + DateTime.Now.ToString("s", DateTimeFormatInfo.InvariantInfo) + "','" + (bActivation ? "1" : "0") + "','" + (bActivation ? "0" : "1") + "'," +
                        "LEFT(@RequestXML,3800))";
                SqlCommand cmd1 = new(stringSql, aSQLConn);
                cmd1.Parameters.AddWithValue("@RequestGUID", ReqID);
                cmd1.Parameters.AddWithValue("@RequestXML", WFxml);
                if (cmd1.ExecuteNonQuery() != 1)
                {
                    ReqID = string.Empty;
                }

                CurrDBMS = string.Empty;
                CurrServerIP = string.Empty;
                CurrActivationSession = string.Empty;
                CurrMasterProductServerSerialNumber = string.Empty;
                CurrMasterProductVersion = string.Empty;
            }

            // Check if there's at least 1 ERPDemo ...
            if (!string.IsNullOrWhiteSpace(ReqID) &&
                !string.IsNullOrWhiteSpace(MasterProductServerSerialNumber))
            {
                string sqlSales = "SELECT Serial FROM EB_Serials WHERE Product='ERP' AND Module='DNFS' AND Serial=@Serial";
                SqlCommand cmdSales = new(sqlSales, aSQLConn);
                cmdSales.Parameters.AddWithValue("@Serial", MasterProductServerSerialNumber);
                SqlDataReader rdrSales = cmdSales.ExecuteReader();
                if (rdrSales.Read())
                {
                    ERPDemo = true;
                }
                rdrSales.Close();
            }

            return ReqID;
        }

        /// <summary>
        /// Maps the client's product and producer names to database codes, registers the product
        /// under the request, and resolves the release date of the reported master-product version,
        /// creating it on first sight. It then checks, in order: producer agreement; presence of
        /// codes, descriptions and the release date; and that this row's environment equals the
        /// request-level values. Returns the first failing message, an exception text with its SQL
        /// appended, or empty.
        /// </summary>
        private string CheckProduct(SqlConnection aSQLConn,
                                    string ReqID,
                                    string MAProduct,
                                    string MAProducer,
                                    out string ProductCode,
                                    out string ProductDescription,
                                    out DateTime ProductVersionRelease,
                                    out string ProducerCode,
                                    out string ProducerDescription,
                                    bool isNewActivation,
                                    string DBMS,
                                    string ServerIP,
                                    string ActivationSession,
                                    string MasterProduct,
                                    string MasterProductServerSN,
                                    string MasterProductVersion,
                                    string ReqDBMS,
                                    string ReqServerIP,
                                    string ReqActivationSession,
                                    string ReqMasterProductServerSN,
                                    string ReqMasterProductVersion)
        {
            ProductCode = string.Empty;
            ProductDescription = string.Empty;
            ProductVersionRelease = DateTime.MinValue;
            ProducerCode = string.Empty;
            ProducerDescription = string.Empty;

            // Producer code stored on the product row, which must equal the code found for
            // MAProducer. When a lookup finds nothing, its values stay empty.
            string ProducerStringToCheck = string.Empty;
            if (aSQLConn != null)
            {
                string sTable = "SELECT Code,Description FROM EB_Producers WHERE MAProducer=@MAProducer";
                SqlCommand cmdTable = new(sTable, aSQLConn);
                cmdTable.Parameters.AddWithValue("@MAProducer", MAProducer);
                try
                {
                    SqlDataReader rdrTable = cmdTable.ExecuteReader();
                    if (rdrTable.Read())
                    {
                        ProducerCode = rdrTable.GetString(0);
                        ProducerDescription = rdrTable.GetString(1);
                    }
                    if (!rdrTable.IsClosed)
                    {
                        rdrTable.Close();
                    }
                }
                catch (Exception ex)
                {
                    return ex.Message + " -> '" + sTable + "'";
                }

                string sTable1 = "SELECT Code,Description,Producer FROM EB_Products WHERE MAProduct=@MAProduct";
                SqlCommand cmdTable1 = new(sTable1, aSQLConn);
                cmdTable1.Parameters.AddWithValue("@MAProduct", MAProduct);

                try
                {
                    SqlDataReader rdrTable1 = cmdTable1.ExecuteReader();
                    if (rdrTable1.Read())
                    {
                        ProductCode = rdrTable1.GetString(0);
                        ProductDescription = rdrTable1.GetString(1);
                        ProducerStringToCheck = rdrTable1.GetString(2);
                    }
                    if (!rdrTable1.IsClosed)
                    {
                        rdrTable1.Close();
                    }
                }
                catch (Exception ex1)
                {
                    return ex1.Message + " -> '" + sTable1 + "'";
                }
                // IF NOT EXISTS inserts each product code once per request. Rows of the same
                // product, one per module and serial, therefore add it once, and a merged request
                // keeps its first stored values. The insert runs before the consistency checks, so
                // it also happens for a row that then fails, and an unknown product is stored with
                // an empty code.
                string stringSql = "IF NOT EXISTS(SELECT * FROM EB_RequestsProducts WHERE RequestGUID=@RequestGUID AND Product=@Product) ";
                stringSql += "INSERT INTO EB_RequestsProducts (RequestGUID,Product,MAProduct,NewActivation,DBMS,ServerIP,ActivationSession,ServerSN,Version,Producer,MAProducer) " +
                        "VALUES (@RequestGUID,@Product,@MAProduct,'" + (isNewActivation ? "1" : "0") + "',@DBMS,@ServerIP,@ActivationSession,@ServerSN,@Version,@Producer,@MAProducer)";
                try
                {
                    SqlCommand cmd3 = new(stringSql, aSQLConn);
                    cmd3.Parameters.AddWithValue("@RequestGUID", ReqID);
                    cmd3.Parameters.AddWithValue("@Product", ProductCode);
                    cmd3.Parameters.AddWithValue("@MAProduct", MAProduct);
                    cmd3.Parameters.AddWithValue("@DBMS", DBMS);
                    cmd3.Parameters.AddWithValue("@ServerIP", ServerIP);
                    cmd3.Parameters.AddWithValue("@ActivationSession", ActivationSession);
                    cmd3.Parameters.AddWithValue("@ServerSN", MasterProductServerSN);
                    cmd3.Parameters.AddWithValue("@Version", MasterProductVersion);
                    cmd3.Parameters.AddWithValue("@Producer", ProducerCode);
                    cmd3.Parameters.AddWithValue("@MAProducer", MAProducer);
                    cmd3.ExecuteNonQuery();
                }
                catch (Exception ex3)
                {
                    return ex3.Message + " -> '" + stringSql + "'";
                }

                // A release date is looked up only when the product is known and a master-product
                // version was sent. Otherwise ProductVersionRelease stays MinValue and
                // noProductVersion is returned below.
                if (!string.IsNullOrWhiteSpace(ProductCode) &&
                    !string.IsNullOrWhiteSpace(MasterProductVersion))
                {
                    bool Found = false;

                    // For the master-product name tested here, the version key gets a "4 " prefix,
                    // so version 2.1 is looked up as "4 2.1". Any other master product's version
                    // is used as sent.
                    string sVersion = (MasterProduct == "Mago4" ? "4 " : "") + MasterProductVersion;
                    string sTable2 = "SELECT ReleaseDate FROM EB_ProductsVersions WHERE Code=@Code " +
                                     "AND Version=@Version";
                    SqlCommand cmdTable2 = new(sTable2, aSQLConn);
                    cmdTable2.Parameters.AddWithValue("@Code", ProductCode);
                    cmdTable2.Parameters.AddWithValue("@Version", sVersion);
                    try
                    {
                        SqlDataReader rdrTable2 = cmdTable2.ExecuteReader();
                        if (rdrTable2.Read())
                        {
                            ProductVersionRelease = rdrTable2.GetDateTime(0);

                            Found = true;
                        }
                        rdrTable2.Close();

                        // An unseen version is registered with today's date. The invariant "d"
                        // pattern is MM/dd/yyyy, which matches CONVERT style 101, so the date is
                        // read back correctly whatever the server's language settings. The
                        // in-memory value also carries the current time, while the stored one is
                        // date only. If the insert does not add exactly one row, the date returns
                        // to MinValue.
                        if (!Found)
                        {
                            ProductVersionRelease = DateTime.Now;
                            string sTable3 = "INSERT INTO EB_ProductsVersions (Code,Version,ReleaseDate) " +
                                             "VALUES (@Code,@Version,CONVERT(datetime,'" + DateTime.Now.ToString("d", DateTimeFormatInfo.InvariantInfo) + "',101))";
                            SqlCommand cmdTable3 = new(sTable3, aSQLConn);
                            cmdTable3.Parameters.AddWithValue("@Code", ProductCode);
                            cmdTable3.Parameters.AddWithValue("@Version", sVersion);

                            if (cmdTable3.ExecuteNonQuery() != 1)
                            {
                                ProductVersionRelease = DateTime.MinValue;
                            }
                        }
                    }
                    catch (Exception ex2)
                    {
                        return ex2.Message + " -> '" + sTable2 + "'";
                    }
                }
            }

            // Check consistency...
            if (ProducerCode != ProducerStringToCheck)
            {
                return K2Translate.badProducer(ProducerCode, ProducerStringToCheck);
            }
            if (string.IsNullOrWhiteSpace(ProducerCode))
            {
                return K2Translate.noProducer();
            }
            if (string.IsNullOrWhiteSpace(ProducerDescription))
            {
                return K2Translate.noProducerDescription(ProducerCode);
            }
            if (string.IsNullOrWhiteSpace(ProductCode))
            {
                return K2Translate.noProduct();
            }
            if (string.IsNullOrWhiteSpace(ProductDescription))
            {
                return K2Translate.noProductDescription(ProductCode);
            }
            if (ProductVersionRelease == DateTime.MinValue)
            {
                return K2Translate.noProductVersion(ProductCode);
            }
            // The request-level values come from the merged request or from the first row, so
            // these checks make every row of a request agree on its environment. All comparisons
            // are exact and case-sensitive.
            if (DBMS != ReqDBMS)
            {
                return K2Translate.badDBMS(ReqDBMS, DBMS);
            }

            if (ServerIP != ReqServerIP)
            {
                return K2Translate.badServerIP(ReqServerIP, ServerIP);
            }

            if (ActivationSession != ReqActivationSession)
            {
                return K2Translate.badActivationSession(ReqActivationSession, ActivationSession);
            }

            if (MasterProductServerSN != ReqMasterProductServerSN)
            {
                return K2Translate.badMasterProductServerSN(MasterProduct, ReqMasterProductServerSN, MasterProductServerSN);
            }

            if (MasterProductVersion != ReqMasterProductVersion)
            {
                return K2Translate.badMasterProductVersion(MasterProduct, ReqMasterProductVersion, MasterProductVersion);
            }

            return string.Empty;
        }

        /// <summary>
        /// Maps the client's module name to a module code, registers it under the request with an
        /// empty serial, and stops one request from mixing server and not-for-sale modules.
        /// IsServer and IsNFS describe this module alone. FndServer and FndNotForSale are
        /// accumulated by the caller across calls.
        /// </summary>
        private string CheckSalesModule(SqlConnection aSQLConn,
                                        string ReqID,
                                        string ProductCode,
                                        string ProductDescription,
                                        string MASalesModule,
                                        string Serial,
                                        out bool IsServer,
                                        out bool IsNFS,
                                        ref bool FndServer,
                                        ref bool FndNotForSale,
                                        ref string SalesModuleCode,
                                        ref string SalesModuleDescription)
        {
            SalesModuleCode = string.Empty;
            SalesModuleDescription = string.Empty;
            IsServer = false;
            IsNFS = false;
            if (aSQLConn != null)
            {
                string sTable = "SELECT Module,Description,IsServer,IsNFS FROM EB_ProductsModules WHERE MAModule=@MAModule";
                SqlCommand cmdTable = new(sTable, aSQLConn);
                cmdTable.Parameters.AddWithValue("@MAModule", MASalesModule);
                try
                {
                    SqlDataReader rdrTable = cmdTable.ExecuteReader();
                    if (rdrTable.Read())
                    {
                        SalesModuleCode = rdrTable.GetString(0);
                        SalesModuleDescription = rdrTable.GetString(1);
                        IsServer = rdrTable.GetString(2) == "1";
                        IsNFS = rdrTable.GetString(3) == "1";
                    }
                    if (!rdrTable.IsClosed)
                    {
                        rdrTable.Close();
                    }
                }
                catch (Exception ex)
                {
                    return ex.Message + " -> '" + sTable + "'";
                }
                // The existence test matches either a row with this serial or a placeholder still
                // waiting for its serial, so at most one placeholder is added. For serials A then
                // B of one module: A inserts a placeholder that CheckSerial fills with A. For B
                // only the A row exists, so a new placeholder is added and filled with B.
                // Repeating A finds the A row and inserts nothing.
                string stringSql = "IF NOT EXISTS(SELECT * FROM EB_RequestsModules WHERE RequestGUID=@RequestGUID AND Product=@Product AND Module=@Module AND (Serial=@Serial OR Serial='')) ";
                stringSql += "INSERT INTO EB_RequestsModules (RequestGUID,Product,Module,Serial,MAModule) VALUES (@RequestGUID,@Product,@Module,'',@MAModule)";
                try
                {
                    SqlCommand cmd = new(stringSql, aSQLConn);
                    cmd.Parameters.AddWithValue("@RequestGUID", ReqID);
                    cmd.Parameters.AddWithValue("@Product", ProductCode);
                    cmd.Parameters.AddWithValue("@Module", SalesModuleCode);
                    cmd.Parameters.AddWithValue("@Serial", Serial);
                    cmd.Parameters.AddWithValue("@MAModule", MASalesModule);
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex1)
                {
                    return ex1.Message + " -> '" + stringSql + "'";
                }
            }

            if (string.IsNullOrWhiteSpace(SalesModuleCode))
            {
                return K2Translate.noSMcode(MASalesModule);
            }

            if (string.IsNullOrWhiteSpace(SalesModuleDescription))
            {
                return K2Translate.noSMdescription(MASalesModule);
            }

            // A module flagged as both server and NFS counts as a server module only. An NFS
            // module followed by a server module fails on the server module with NFSmix; in the
            // reverse order it fails on the NFS module.
            if (IsServer)
            {
                FndServer = true;
                if (FndNotForSale)
                {
                    return K2Translate.NFSmix(ProductCode, ProductDescription);
                }
            }
            else if (IsNFS)
            {
                FndNotForSale = true;
                if (FndServer)
                {
                    return K2Translate.NFSmix(ProductCode, ProductDescription);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Binds the serial to its placeholder row in EB_RequestsModules, then checks it against
        /// EB_Serials. The serial must be distributed, share its distributor, reseller and customer
        /// with the earlier serials, and fit the licence's server IP, server serial and maximum
        /// release. Returns the first failure message or empty.
        /// </summary>
        private string CheckSerial(SqlConnection aSQLConn,
                                   string ReqID,
                                   string ProductCode,
                                   string SalesModuleCode,
                                   string MasterProduct,
                                   string Serial,
                                   bool IsServer,
                                   bool IsNFS,
                                   bool Confirm,
                                   bool FndNotForSale,
                                   DateTime ProductVersionRelease,
                                   ref string PrevReseller,
                                   ref string PrevDistributor,
                                   ref string PrevCustomer,
                                   string ReqServerIP,
                                   string ReqMasterProductServerSN)
        {
            bool Activated = false;
            bool Confirmed = false;
            string Reseller = string.Empty;
            string Distributor = string.Empty;
            string Customer = string.Empty;
            bool ServerIP = false;
            string LicServerIP = string.Empty;
            bool MagoSerialNo = false;
            string LicMagoSerialNo = string.Empty;
            DateTime MaxRelease = DateTime.MinValue;
            if (aSQLConn != null)
            {
                // Fills the placeholder left by CheckSalesModule with this serial, or rewrites the
                // row that already holds it.
                string stringSql = "UPDATE EB_RequestsModules SET Serial=@Serial WHERE RequestGUID=@RequestGUID AND Product=@Product AND Module=@Module AND (Serial=@Serial OR Serial='')";
                SqlCommand cmdTable = new(stringSql, aSQLConn);
                cmdTable.Parameters.AddWithValue("@Serial", Serial);
                cmdTable.Parameters.AddWithValue("@RequestGUID", ReqID);
                cmdTable.Parameters.AddWithValue("@Product", ProductCode);
                cmdTable.Parameters.AddWithValue("@Module", SalesModuleCode);
                bool Found = false;
                // Exactly one row must be updated. Zero rows, or more than one matching row, make
                // the serial count as not found.
                if (cmdTable.ExecuteNonQuery() == 1)
                {
                    string sTable = "SELECT IsDistributed,Activated,Confirmed,Distributor,Reseller,Customer, " +
                                    "AnyIP,ServerIP,AnySN,ServerSN,MaxRelease FROM EB_Serials WHERE Product=@Product AND Module=@Module AND Serial=@Serial ";
                    SqlCommand cmdTable1 = new(sTable, aSQLConn);
                    cmdTable1.Parameters.AddWithValue("@Product", ProductCode);
                    cmdTable1.Parameters.AddWithValue("@Module", SalesModuleCode);
                    cmdTable1.Parameters.AddWithValue("@Serial", Serial);
                    try
                    {
                        SqlDataReader rdrTable = cmdTable1.ExecuteReader();
                        // A serial that is not marked as distributed is treated exactly like a
                        // missing one.
                        if (rdrTable.Read() && rdrTable.GetString(0) == "1")
                        {
                            Found = true;
                            Activated = rdrTable.GetString(1) == "1";
                            Confirmed = rdrTable.GetString(2) == "1";
                            Distributor = rdrTable.GetString(3);
                            Reseller = rdrTable.GetString(4);
                            Customer = rdrTable.GetString(5);
                            ServerIP = rdrTable.GetString(6) == "1";
                            LicServerIP = rdrTable.GetString(7);
                            MagoSerialNo = rdrTable.GetString(8) == "1";
                            LicMagoSerialNo = rdrTable.GetString(9);
                            MaxRelease = rdrTable.GetDateTime(10);
                            // A MaxRelease stored as this particular date means no maximum, the
                            // same as DateTime.MinValue.
                            if (MaxRelease.Year == 1799 &&
                                MaxRelease.Month == 12 &&
                                MaxRelease.Day == 31)
                            {
                                MaxRelease = DateTime.MinValue;
                            }
                        }
                        if (!rdrTable.IsClosed)
                        {
                            rdrTable.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        return ex.Message + " -> '" + sTable + "'";
                    }
                }
                if (!Found)
                {
                    return K2Translate.noSerial();
                }
            }

            // The first serial that has any sales party fills the Prev values, which the caller
            // carries across its loop by ref.
            if (string.IsNullOrWhiteSpace(PrevReseller) &&
                string.IsNullOrWhiteSpace(PrevDistributor) &&
                string.IsNullOrWhiteSpace(PrevCustomer))
            {
                PrevReseller = Reseller;
                PrevDistributor = Distributor;
                PrevCustomer = Customer;
            }

            // Check consistency...
            if (string.IsNullOrWhiteSpace(Distributor) &&
                string.IsNullOrWhiteSpace(Reseller) &&
                string.IsNullOrWhiteSpace(Customer))
            {
                return K2Translate.noCustomer();
            }
            else if (PrevDistributor != Distributor)
            {
                return K2Translate.badDistributor(PrevDistributor, Distributor);
            }
            else if (PrevReseller != Reseller)
            {
                return K2Translate.badReseller(PrevReseller, Reseller);
            }
            else if (PrevCustomer != Customer)
            {
                // A customer mismatch is tolerated only for a module that is neither server nor
                // NFS, in a request that already has a not-for-sale module. The server IP and
                // server serial checks below use the same exemption.
                if (IsNFS || IsServer || !FndNotForSale)
                {
                    return K2Translate.badCustomer(PrevCustomer, Customer);
                }
            }

            if (Confirm &&
                !Activated)
            {
                return K2Translate.notactivatedSerial();
            }

            // A licence bound to a server IP must match the request's IP unless AnyIP is set. For
            // example, licensed IP X, request IP Y and AnyIP '0' give badServerIPserial. An empty
            // licensed IP skips the check.
            if (LicServerIP != string.Empty &&
                ReqServerIP != LicServerIP &&
                !ServerIP)
            {
                if (IsNFS || IsServer || !FndNotForSale)
                {
                    return K2Translate.badServerIPserial(LicServerIP, ReqServerIP);
                }
            }

            // Same rule for the master product's server serial, with AnySN as the override and an
            // empty licensed serial skipping the check.
            if (LicMagoSerialNo != string.Empty &&
                ReqMasterProductServerSN != LicMagoSerialNo &&
                !MagoSerialNo)
            {
                if (IsNFS || IsServer || !FndNotForSale)
                {
                    return K2Translate.badMasterProductServerSNserial(MasterProduct, LicMagoSerialNo, ReqMasterProductServerSN);
                }
            }

            // A product version released after the licence's maximum is refused. A version seen
            // for the first time got today's date in CheckProduct, so it is compared with
            // MaxRelease as today.
            if (MaxRelease != DateTime.MinValue &&
                ProductVersionRelease > MaxRelease)
            {
                return K2Translate.badVersionRelease(MaxRelease, ProductVersionRelease);
            }

            return string.Empty;
        }

        /// <summary>
        /// Decodes the Base64 text and decrypts it with AES-CBC and PKCS7 padding, using the
        /// RSA-unwrapped key and an IV from the fixed 16-character string below. In UTF-8 that
        /// string is exactly the 16 bytes AES needs, and the client must use the same bytes. A
        /// padding mismatch throws CryptographicException, which reaches the action's catch.
        /// </summary>
        private string Decrypt(string encryptedText, byte[] key)
        {
            string iv = "1234567890123456";
            byte[] clearBytes = Convert.FromBase64String(encryptedText);

            using Aes aesAlg = Aes.Create();

            aesAlg.Key = key;

            byte[] ivBytes = System.Text.Encoding.UTF8.GetBytes(iv);

            aesAlg.Mode = CipherMode.CBC;
            aesAlg.Padding = PaddingMode.PKCS7;
            aesAlg.IV = ivBytes;

            // Create a decryptor to perform the stream transform.
            ICryptoTransform encryptor = aesAlg.CreateDecryptor();

            using MemoryStream memoryStream = new(clearBytes);
            using CryptoStream cryptoStream = new(memoryStream, encryptor, CryptoStreamMode.Read);
            using StreamReader streamReader = new(cryptoStream);

            // ReadToEnd drives the whole decryption and decodes the plaintext as UTF-8 unless a
            // byte-order mark says otherwise. The using declarations dispose the streams and the
            // Aes instance when the method returns.
            return streamReader.ReadToEnd();

        }
    }
}
