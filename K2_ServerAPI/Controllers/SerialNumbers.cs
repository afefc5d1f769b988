/*
 * Produces product serial numbers through SerialNumbersGenerator against the configured SQL
 * database. GetSerials decrypts its query arguments with a request token, looks up the account
 * values for the product, builds the module code with an optional two-digit CAL suffix, generates
 * the serials and returns them encrypted with the same token. GenerateSerialNumbersFromOrders
 * reads one pending line from EB_ProductsOrders and generates its serials. For each good serial it
 * decrements the order line, deletes emptied lines and inserts an EB_Serials row, writing progress
 * to EB_Logs under one request GUID. Both methods open a connection first and close it before a
 * normal return.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Options;
using MideNex;
using K2magoWS;
using System.Data.Common;

namespace K2_ServerAPI.Controllers
{
    /// <summary>
    /// The class name has no Controller suffix, so the routes resolve to api/SerialNumbers/get and
    /// api/SerialNumbers/GenerateSerialNumbersFromOrders.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class SerialNumbers : K2ControllerBase
    {
#region Public methods

        /// <summary>
        /// Logger and settings go to K2ControllerBase; both endpoints read them back as m_Logger
        /// and m_Settings.
        /// </summary>
        public SerialNumbers(Microsoft.Extensions.Logging.ILogger<ControllerBase> Logger, IOptions<K2SettingsAPI> Settings) : base(Logger, Settings) 
        {
        }

        /// <summary>
        /// Returns null when the settings for this call are missing, the token is blank, no
        /// connection is built, or Generate reports zero or less. Otherwise it returns the
        /// non-blank serials, each encrypted with the token. Every string argument arrives
        /// encrypted with that token, while CAL and Quantity are plain integers.
        /// </summary>
        [HttpGet("get")]
        public List<string>? GetSerials(string ProductCode, string ModuleCode, string Edition, string Database, string Country, int CAL = 0, int Quantity = 1)
        {
            if (m_Settings != null && m_Settings.requests != null && m_Settings.requests.SerialNumbers != null)
            {
                // HasValid yields the token the string arguments were encrypted with; a blank
                // result skips all work and the method falls through to return null.
                string sToken = HasValid(m_Settings.requests.SerialNumbers.get, "SerialNumbers.get");
                if (!String.IsNullOrWhiteSpace(sToken))
                {
                    // All five text arguments are decrypted with the same token; ProductCode feeds
                    // only the account lookup and the rest go to the generator.
                    ProductCode = K2Crypt.DecryptString(ProductCode, sToken, null, m_Logger);
                    ModuleCode = K2Crypt.DecryptString(ModuleCode, sToken, null, m_Logger);
                    Edition = K2Crypt.DecryptString(Edition, sToken, null, m_Logger);
                    Database = K2Crypt.DecryptString(Database, sToken, null, m_Logger);
                    Country = K2Crypt.DecryptString(Country, sToken, null, m_Logger);

                    SerialNumbersGenerator scSN = new SerialNumbersGenerator("SerialNumbers.GenerateSerialNumbers", null, m_Logger);
                    if (scSN != null)
                    {
                        // A null configsql section or a null connection ends the call with null.
                        SqlConnection? conn = m_Settings.configsql?.NewSQLConnection(null, m_Logger);
                        if (conn != null)
                        {
                            conn.Open();

                            string strRequestGUID = Guid.NewGuid().ToString("B").ToUpper();

                            string strAccountRoot = String.Empty;
                            string strAccountManager = String.Empty;
                            string strAccountResellerRoot = String.Empty;
                            // Maps the product code to three account values: MAProduct becomes the
                            // account root, MAShortProduct the account manager and the producer's
                            // MAProducer the reseller root. If no row matches, all three stay
                            // empty and generation still runs with them empty.
                            string strSQL_Account = ("SELECT EB_Products.MAProduct, EB_Products.MAShortProduct, EB_Producers.MAProducer FROM EB_Products INNER JOIN EB_Producers ON EB_Producers.Code=EB_Products.Producer WHERE EB_Products.Code=@Code");
                            SqlDataReader? dtrAccounts = null;
                            try
                            {
                                SqlCommand cmdAccounts = new SqlCommand(strSQL_Account, conn);
                                // The null coalesce sends an empty code rather than null to the
                                // parameter.
                                cmdAccounts.Parameters.AddWithValue("@Code", ProductCode ?? string.Empty);
                                dtrAccounts = cmdAccounts.ExecuteReader();
                                // Only the first matching row is read.
                                if (dtrAccounts.Read())
                                {
                                    strAccountRoot = dtrAccounts.GetString(0);
                                    strAccountManager = dtrAccounts.GetString(1);
                                    strAccountResellerRoot = dtrAccounts.GetString(2);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Query and read failures, including a NULL column that GetString
                                // cannot convert, are logged and swallowed, so generation goes on
                                // with whatever values were read.
                                K2ServiceLog.LogException(null, m_Logger, this.GetType().Name, "GenerateSerialNumbers", ex);
                            }
                            // The reader is still null if the command threw before ExecuteReader
                            // returned; otherwise it is closed whether or not a row was read.
                            if ((dtrAccounts != null) && (!dtrAccounts.IsClosed))
                            {
                                dtrAccounts.Close();
                            }

                            // With CAL above 0 the module code keeps its first two characters plus
                            // the CAL count padded to two digits. For example, "AB12" with CAL 5
                            // gives "AB05", CAL 12 gives "AB12", and CAL 120 gives "AB120".
                            // ModuleCode then needs at least two characters or Substring throws.
                            // CAL 0 or below leaves ModuleCode unchanged.
                            string strLastModule = ModuleCode;
                            if (CAL > 0)
                            {
                                strLastModule = ModuleCode.Substring(0, 2);
                                if (CAL < 10) strLastModule += ("0" + CAL.ToString().Trim());
                                else strLastModule += CAL.ToString().Trim();
                            }

                            // Generate fills scStrings through ref and returns a count; only a
                            // positive count builds a list, so zero yields null, not an empty
                            // list.
                            List<string> scStrings = new List<string>();
                            List<string>? scToReturn = null;
                            if (scSN.Generate(strAccountResellerRoot, strAccountRoot, strAccountManager, Edition, Database, strLastModule, Country, Quantity, ref scStrings) > 0)
                            {
                                if (scStrings != null)
                                {
                                    scToReturn = new List<string>();
                                    foreach (string sn in scStrings)
                                    {
                                        // Blank entries are dropped, so the result can hold fewer
                                        // items than scStrings. Each kept serial is encrypted with
                                        // the token the caller used for its arguments.
                                        if (!String.IsNullOrWhiteSpace(sn))
                                        {
                                            scToReturn.Add(K2Crypt.EncryptString(sn, sToken, null, m_Logger));
                                        }
                                    }
                                }
                            }
                            // scToReturn is still null here when Generate reported nothing.
                            conn.Close();

                            return scToReturn;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Handles one order line per call and returns what Generate reported for it. It returns 0
        /// when no line was read, the line's quantity was 0, generation threw, or no connection was
        /// built. Unlike GetSerials it takes no arguments, does no token check and returns nothing
        /// encrypted.
        /// </summary>
        [HttpPost("GenerateSerialNumbersFromOrders")]
        public Int32 GenerateSerialNumbersFromOrders()
        {
            Int32 intRetval = 0;

            SerialNumbersGenerator scSN = new SerialNumbersGenerator("SerialNumbers.GenerateSerialNumbersFromOrders", null, m_Logger);
            if (scSN != null)
            {
                SqlConnection? conn = m_Settings.configsql?.NewSQLConnection(null, m_Logger);
                if (conn != null)
                {
                    conn.Open();

                    // One GUID ties together every EB_Logs row written in this call, so a single
                    // run can be traced in the log table.
                    string strRequestGUID = Guid.NewGuid().ToString("B").ToUpper();
                    int iQuantity = 0;
                    // iQuantity and iCALs are overwritten only when an order row is read; with no
                    // row iQuantity stays 0 and only the no-serials log is written.
                    int iCALs = 1;
                    string strOrderEdition = string.Empty;
                    string strOrderDatabase = string.Empty;
                    string strOrderOpSystem = string.Empty;
                    string strOrderCountry = string.Empty;
                    string strOrderDistributor = string.Empty;
                    string strOrderReseller = string.Empty;
                    string strOrderCustomer = string.Empty;
                    string strOrderProductCode = string.Empty;
                    string strOrderAccountRoot = string.Empty;
                    string strOrderAccountManager = string.Empty;
                    string strOrderAccountResellerRoot = string.Empty;
                    string strOrderModuleCode = string.Empty;
                    string strOrderModuleSerialModule = string.Empty;
                    string strOrderModuleNAV = string.Empty;
                    // Replaced by the order's own date, which later identifies the line in the
                    // UPDATE and fills OrderDate in EB_Serials.
                    DateTime dtOrderDate = DateTime.Now;

                    // Check for serial numbers to be generated 
                    string strSQL_Log = "INSERT INTO EB_Logs (LogGUID,LogDate,RequestGUID,LogMessage) VALUES ('" + Guid.NewGuid().ToString("B").ToUpper() + "','" + DateTime.Now.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "','" + strRequestGUID + "','SN: Check for serial numbers to be generated!')";
                    // This first log row is written before the order query; its timestamp, like
                    // every one here, uses the invariant sortable pattern yyyy-MM-ddTHH:mm:ss.
                    SqlCommand cmdLog = new SqlCommand(strSQL_Log, conn);
                    cmdLog.ExecuteNonQuery();
                    // Joins each order line to its product, producer and product-module row, so a
                    // line without all three matches is never returned. With no WHERE or ORDER BY,
                    // the row read is whichever the server returns first. Columns 14 and 15 both
                    // read EB_ProductsModules.Module, so the module code and serial module hold
                    // the same value.
                    string strSQL_Orders = "SELECT EB_ProductsOrders.Quantity, EB_ProductsOrders.CALs, EB_ProductsOrders.MAEdition, EB_ProductsOrders.MADatabase, EB_ProductsOrders.MAOpSystem, EB_ProductsOrders.MACountry, EB_ProductsOrders.OrderDate, EB_ProductsOrders.Distributor, EB_ProductsOrders.Reseller, EB_ProductsOrders.Customer, EB_Products.Code, EB_Products.MAProduct, EB_Products.MAShortProduct, EB_Producers.MAProducer, EB_ProductsModules.Module, EB_ProductsModules.Module, EB_ProductsModules.MAModule FROM EB_ProductsOrders INNER JOIN EB_Products ON EB_Products.Code = EB_ProductsOrders.Code INNER JOIN EB_Producers ON EB_Producers.Code = EB_Products.Producer INNER JOIN EB_ProductsModules ON EB_ProductsModules.Code = EB_Products.Code AND EB_ProductsModules.Module = EB_ProductsOrders.Module ";
                    SqlCommand cmdOrders = new SqlCommand(strSQL_Orders, conn);
                    try
                    {
                        SqlDataReader dtrOrders = cmdOrders.ExecuteReader();
                        // Only the first row is read; other pending lines wait for later calls.
                        if (dtrOrders.Read())
                        {
                            iQuantity = dtrOrders.GetInt32(0);
                            iCALs = dtrOrders.GetInt32(1);
                            strOrderEdition = dtrOrders.GetString(2);
                            strOrderDatabase = dtrOrders.GetString(3);
                            strOrderOpSystem = dtrOrders.GetString(4);
                            strOrderCountry = dtrOrders.GetString(5);
                            dtOrderDate = dtrOrders.GetDateTime(6);
                            strOrderDistributor = dtrOrders.GetString(7);
                            strOrderReseller = dtrOrders.GetString(8);
                            strOrderCustomer = dtrOrders.GetString(9);
                            strOrderProductCode = dtrOrders.GetString(10);
                            strOrderAccountRoot = dtrOrders.GetString(11);
                            strOrderAccountManager = dtrOrders.GetString(12);
                            strOrderAccountResellerRoot = dtrOrders.GetString(13);
                            strOrderModuleCode = dtrOrders.GetString(14);
                            strOrderModuleSerialModule = dtrOrders.GetString(15);
                            strOrderModuleNAV = dtrOrders.GetString(16);
                        }
                        // The reader is closed before the log, update and insert commands below
                        // run on the same connection.
                        if (!dtrOrders.IsClosed)
                        {
                            dtrOrders.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure in the query or in a column read (GetString and GetDateTime
                        // throw on NULL) is logged and swallowed. Fields read before it keep their
                        // values, and the branch below is chosen by iQuantity alone.
                        K2ServiceLog.LogException(null, m_Logger, this.GetType().Name, "GenerateSerialNumbersFromOrders", ex);
                    }

                    // iQuantity is 0 when no row was read, when the read failed before Quantity,
                    // or when the line's own Quantity is 0.
                    if (iQuantity == 0)
                    {
                        //No serials missing for order

                        strSQL_Log = "INSERT INTO EB_Logs (LogGUID,LogDate,RequestGUID,LogMessage) VALUES ('" + Guid.NewGuid().ToString("B").ToUpper() + "','" + DateTime.Now.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "','" + strRequestGUID + "','SN: No serial numbers required!')";
                        cmdLog = new SqlCommand(strSQL_Log, conn);
                        cmdLog.ExecuteNonQuery();
                    }
                    else
                    {
                        //There are serial numbers to be generated. Must generate 'iQuantity' serial numbers with a
                        //module code of 'sLastModule', and reseller code of strOrderReseller and
                        //customer code of strOrderCustomer and the other items as per line item.

                        //get last module code
                        string sLastModule = string.Empty;
                        // Same suffix rule as GetSerials: serial module "AB12" with 3 CALs gives
                        // "AB03", with 25 gives "AB25", and 0 or fewer CALs keep the stored serial
                        // module. A serial module shorter than two characters makes Substring
                        // throw out of the method.
                        if (iCALs > 0)
                        {
                            sLastModule = strOrderModuleSerialModule.Substring(0, 2);
                            if (iCALs < 10) sLastModule += ("0" + iCALs.ToString().Trim());
                            else sLastModule += iCALs.ToString().Trim();
                        }
                        else
                        {
                            sLastModule = strOrderModuleSerialModule;
                        }

                        // Only the message is a parameter; the GUIDs and timestamp are
                        // concatenated. The text records account, module, options and the number
                        // of serials requested.
                        strSQL_Log = "INSERT INTO EB_Logs (LogGUID,LogDate,RequestGUID,LogMessage) VALUES ('" + Guid.NewGuid().ToString("B").ToUpper() + "','" + DateTime.Now.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "','" + strRequestGUID + "',@LogMessage)";
                        cmdLog = new SqlCommand(strSQL_Log, conn);
                        cmdLog.Parameters.AddWithValue("@LogMessage", "SN: M.A. Sales Module: " + strOrderAccountRoot + '[' + strOrderAccountManager + "] - " + strOrderModuleNAV + '[' + sLastModule + "] (" + strOrderEdition + "," + strOrderDatabase + "," + strOrderOpSystem + "," + strOrderCountry + ") requires " + iQuantity.ToString() + " serials.");
                        cmdLog.ExecuteNonQuery();

                        List<String> scStrings = new List<String>();
                        try
                        {
                            // Distributor, reseller and customer are not passed to the generator
                            // and only reach EB_Serials below. The result is added to intRetval,
                            // which becomes the return value.
                            intRetval += scSN.Generate(strOrderAccountResellerRoot, strOrderAccountRoot, strOrderAccountManager, strOrderEdition, strOrderDatabase, sLastModule, strOrderCountry, iQuantity, ref scStrings);
                        }
                        catch (Exception ex)
                        {
                            // On failure the error text is logged and scStrings is cleared, so no
                            // serial is stored, no quantity is decremented and intRetval stays 0.
                            string strErr = ex.Message;
                            strSQL_Log = "INSERT INTO EB_Logs (LogGUID,LogDate,RequestGUID,LogMessage) VALUES ('" + Guid.NewGuid().ToString("B").ToUpper() + "','" + DateTime.Now.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "','" + strRequestGUID + "',@LogMessage)";
                            cmdLog = new SqlCommand(strSQL_Log, conn);
                            cmdLog.Parameters.AddWithValue("@LogMessage", "SN: M.A. Sales Module: " + strOrderAccountRoot + '[' + strOrderAccountManager + "] - " + strOrderModuleNAV + '[' + sLastModule + "] (" + strOrderEdition + "," + strOrderDatabase + "," + strOrderOpSystem + "," + strOrderCountry + ") serial generation failed (" + strErr + ").");
                            cmdLog.ExecuteNonQuery();
                            scStrings.Clear();
                        }

                        foreach (String scNewSerial in scStrings)
                        {
                            if (!String.IsNullOrWhiteSpace(scNewSerial))
                            {
                                // Such entries are only logged; the order line keeps its quantity
                                // and no EB_Serials row is written for them.
                                if (scNewSerial.IndexOf("_") != -1)
                                {
                                    //new serials return string "<errorCode>_<Error Text>"
                                    strSQL_Log = "INSERT INTO EB_Logs (LogGUID,LogDate,RequestGUID,LogMessage) VALUES ('" + Guid.NewGuid().ToString("B").ToUpper() + "','" + DateTime.Now.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "','" + strRequestGUID + "',@LogMessage)";
                                    cmdLog = new SqlCommand(strSQL_Log, conn);
                                    cmdLog.Parameters.AddWithValue("@LogMessage", "SN: M.A. Sales Module: " + strOrderAccountRoot + '[' + strOrderAccountManager + "] - " + strOrderModuleNAV + '[' + sLastModule + "] (" + strOrderEdition + "," + strOrderDatabase + "," + strOrderOpSystem + "," + strOrderCountry + ") returned an error (" + scNewSerial + ").");
                                    cmdLog.ExecuteNonQuery();
                                }
                                else
                                {
                                    //New serial is OK, update EB_Serials in the internet portal database

                                    //Log new serial
                                    strSQL_Log = "INSERT INTO EB_Logs (LogGUID,LogDate,RequestGUID,LogMessage) VALUES ('" + Guid.NewGuid().ToString("B").ToUpper() + "','" + DateTime.Now.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "','" + strRequestGUID + "',@LogMessage)";
                                    cmdLog = new SqlCommand(strSQL_Log, conn);
                                    cmdLog.Parameters.AddWithValue("@LogMessage", "SN: M.A. Sales Module: " + strOrderAccountRoot + '[' + strOrderAccountManager + "] - " + strOrderModuleNAV + '[' + sLastModule + "] (" + strOrderEdition + "," + strOrderDatabase + "," + strOrderOpSystem + "," + strOrderCountry + ") returned new serial (" + scNewSerial + ").");
                                    cmdLog.ExecuteNonQuery();


                                    //line item quantity now 1 less, must decrement it

                                    string strSQL_Decrementer = "UPDATE EB_ProductsOrders SET Quantity=Quantity-1 WHERE Code=@Code AND Module=@Module AND CALs=" + iCALs.ToString() + " AND OrderDate=@OrderDate AND Quantity>0 AND MAEdition=@MAEdition AND MADatabase=@MADatabase AND MAOpSystem=@MAOpSystem AND MACountry=@MACountry AND Distributor=@Distributor AND Reseller=@Reseller AND Customer=@Customer";
                                    SqlCommand cmdDecrementer = new SqlCommand(strSQL_Decrementer, conn);
                                    cmdDecrementer.Parameters.AddWithValue("@Code", strOrderProductCode);
                                    cmdDecrementer.Parameters.AddWithValue("@Module", strOrderModuleCode);
                                    cmdDecrementer.Parameters.AddWithValue("@OrderDate", dtOrderDate.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                                    cmdDecrementer.Parameters.AddWithValue("@MAEdition", strOrderEdition);
                                    cmdDecrementer.Parameters.AddWithValue("@MADatabase", strOrderDatabase);
                                    cmdDecrementer.Parameters.AddWithValue("@MAOpSystem", strOrderOpSystem);
                                    cmdDecrementer.Parameters.AddWithValue("@MACountry", strOrderCountry);
                                    cmdDecrementer.Parameters.AddWithValue("@Distributor", strOrderDistributor);
                                    cmdDecrementer.Parameters.AddWithValue("@Reseller", strOrderReseller);
                                    cmdDecrementer.Parameters.AddWithValue("@Customer", strOrderCustomer);
                                    int intRowsAffected = cmdDecrementer.ExecuteNonQuery();
                                    // Deletes every line in EB_ProductsOrders at zero or below,
                                    // not just the current one. Because it runs after each
                                    // decrement, the current line disappears as soon as its last
                                    // serial is stored.
                                    string strSQL_Cleanup = "DELETE FROM EB_ProductsOrders WHERE Quantity<=0";
                                    SqlCommand cmdCleanup = new SqlCommand(strSQL_Cleanup, conn);
                                    int intNumRowsDeleted = cmdCleanup.ExecuteNonQuery();

                                    //Create insert sql to insert new serial into portal's EB_Serials table
                                    string strSQL_Serial = "INSERT INTO EB_Serials (Product,Module,Serial,CALs,MAEdition,MADatabase,MAOpSystem,MACountry,OrderDate,FulfillmentDate,IsDistributed,Distributor,Reseller,Customer,Activated,ActivationGUID,Confirmed,ConfirmationGUID,Notes,DBMS,ServerIP,AnyIP,ActivationSession,ServerSN,AnySN,Version,MaxRelease) VALUES (@Product,@Module,@Serial,'" + iCALs.ToString() + "',@MAEdition,@MADatabase,@MAOpSystem,@MACountry,@OrderDate,'" + DateTime.Now.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "','0',@Distributor,@Reseller,@Customer,'0',0,'0',0,'','','','1','','','0','','17991231')";
                                    SqlCommand cmdSerial = new SqlCommand(strSQL_Serial, conn);
                                    cmdSerial.Parameters.AddWithValue("@Product", strOrderProductCode);
                                    cmdSerial.Parameters.AddWithValue("@Module", strOrderModuleCode);
                                    cmdSerial.Parameters.AddWithValue("@Serial", scNewSerial);
                                    cmdSerial.Parameters.AddWithValue("@MAEdition", strOrderEdition);
                                    cmdSerial.Parameters.AddWithValue("@MADatabase", strOrderDatabase);
                                    cmdSerial.Parameters.AddWithValue("@MAOpSystem", strOrderOpSystem);
                                    cmdSerial.Parameters.AddWithValue("@MACountry", strOrderCountry);
                                    cmdSerial.Parameters.AddWithValue("@OrderDate", dtOrderDate.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                                    cmdSerial.Parameters.AddWithValue("@Distributor", strOrderDistributor);
                                    cmdSerial.Parameters.AddWithValue("@Reseller", strOrderReseller);
                                    cmdSerial.Parameters.AddWithValue("@Customer", strOrderCustomer);
                                    int intInserted = cmdSerial.ExecuteNonQuery();
                                    // The success log is written only when exactly one row was
                                    // inserted; any other count writes nothing.
                                    if (intInserted == 1)
                                    {
                                        strSQL_Log = "INSERT INTO EB_Logs (LogGUID,LogDate,RequestGUID,LogMessage) VALUES ('" + Guid.NewGuid().ToString("B").ToUpper() + "','" + DateTime.Now.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "','" + strRequestGUID + "',@LogMessage)";
                                        cmdLog = new SqlCommand(strSQL_Log, conn);
                                        cmdLog.Parameters.AddWithValue("@LogMessage", "SN: M.A. Sales Module: " + strOrderAccountRoot + '[' + strOrderAccountManager + "] - " + strOrderModuleNAV + '[' + sLastModule + "] (" + strOrderEdition + "," + strOrderDatabase + "," + strOrderOpSystem + "," + strOrderCountry + ") new serial (" + scNewSerial + ") updated.");
                                        cmdLog.ExecuteNonQuery();
                                    }
                                }
                            }
                        }
                    }
                    // Reached after every serial from the line is handled, or at once when no
                    // serials were required.
                    conn.Close();
                }
            }
            return intRetval;
        }
#endregion
   }
}
