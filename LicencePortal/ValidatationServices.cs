/*
 * This web service answers SOAP calls about document validation requests kept in a SQL Server
 * database, using the connection string from the LocalDB app setting. Login checks an email or
 * company login with a PIN and returns a worker id, or 0. The other calls identify the caller by
 * one string made of an email, a space and a worker id, and GetWorker checks that pair. Validate
 * fetches a request's semicolon-separated recipients through GetValidationRecipients and records
 * the validation only when the caller is among them. Each method opens its own connection, and no
 * state is kept between calls.
 */
using System.Web.Services;
using System.Web.Configuration;
using System.Data;
using System;
using System.Data.SqlClient;
using System.Globalization;

[WebService(Namespace = "http://www.vendor.example/QR_DocumentsValidations")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public class ValidatationServices : System.Web.Services.WebService
{

    public ValidatationServices()
    {
    }

    private int GetWorker(ref string EMail_WorkerID)
    {
        int ret = 0;

        if (!string.IsNullOrWhiteSpace(EMail_WorkerID)
            && EMail_WorkerID.LastIndexOf(" ") > 0
            && int.TryParse(EMail_WorkerID.Substring(EMail_WorkerID.LastIndexOf(" ") + 1), out ret)
            && ret != 0)
        {
            // The string is trimmed before the query runs, so the caller's value is shortened even
            // when the database check then fails.
            EMail_WorkerID = EMail_WorkerID.Substring(0, EMail_WorkerID.LastIndexOf(" "));

            // the worker must be the one of the address
            using SqlConnection conn = new SqlConnection(WebConfigurationManager.AppSettings["LocalDB"]);
            conn.Open();
            SqlCommand cmd = new SqlCommand("SELECT [WorkerID] FROM [RM_Workers] WHERE [WorkerID]=@WorkerID AND [Email]=@EMail", conn);
            cmd.Parameters.AddWithValue("@WorkerID", ret);
            cmd.Parameters.AddWithValue("@EMail", EMail_WorkerID);
            // ExecuteScalar gives null when no row matches, and that turns the parsed id back into
            // 0.
            if (cmd.ExecuteScalar() == null)
                ret = 0;
        }

        return ret;
    }

    /// <summary>
    /// UserName may match either Email or CompanyLogin, and it must match together with the PIN;
    /// rows with an empty Email are excluded. On a match, UserName is replaced by the stored email,
    /// which a client can pair with the returned id to build the "email id" string the other calls
    /// expect.
    /// </summary>
    [WebMethod]
    public int Login(ref string UserName, string Password, out bool Expired)
    {
        Expired = false;
        int ret = 0;

        using SqlConnection conn = new SqlConnection(WebConfigurationManager.AppSettings["LocalDB"]);
        conn.Open();
        string sqlCommand
            = "SELECT [WorkerID],[Email]"
                + ",CASE WHEN [PIN]=@Password THEN '1' ELSE '0' END AS [IsPIN]"
                + ",CASE WHEN [PasswordMustBeChanged]='1' THEN '1' ELSE CASE WHEN [PasswordNeverExpire]='0' AND [PasswordExpirationDate]<'" + DateTime.Now.ToString("s", DateTimeFormatInfo.InvariantInfo) + "' THEN '1' ELSE '0' END END AS [PwdExpired] "
            + "FROM [RM_Workers] "
            + "WHERE ([Email]=@UserName"
                + " OR [CompanyLogin]=@UserName)"
                + " AND [PIN]=@Password"
                + " AND [Email]<>''";
        SqlCommand cmd = new SqlCommand(sqlCommand, conn);
        cmd.Parameters.AddWithValue("@UserName", UserName);
        cmd.Parameters.AddWithValue("@Password", Password);

        try
        {
            SqlDataReader myReader = cmd.ExecuteReader();

            if (myReader.Read())
            {
                // Only the first returned row is read. Column 3 is the PwdExpired flag.
                ret = myReader.GetInt32(0);
                UserName = myReader.GetString(1);
                // Expired still reaches the caller as true while the id becomes 0, so a client can
                // tell an expired password from a wrong one.
                Expired = myReader.GetString(3) == "1";
                if (Expired)
                    ret = 0;
            }

            if (!myReader.IsClosed)
                myReader.Close();
        }
        catch (Exception)
        {
        }

        return ret;
    }

    /// <summary>
    /// Validation succeeds only when the request has a recipient list, the caller's email and id
    /// check out, and that email equals a recipient, ignoring case. It then stamps the current time
    /// and the worker id on the request row. The result is ExecuteNonQuery() &gt;= 0, which is also
    /// true when no row was updated.
    /// </summary>
    [WebMethod]
    public bool Validate(string EMail_WorkerID, string ID, DateTime Request, string Validation)
    {
        string[] recipients = GetValidationRecipients(ID, Request, Validation);

        if (recipients != null)
        {
            string EMail = EMail_WorkerID;
            int WorkerID = GetWorker(ref EMail);

            if (WorkerID != 0)
            {
                for (int i = 0; i < recipients.Length; i++)
                {
                    // The comparison uses the email after GetWorker has removed the id. Recipients
                    // are compared exactly as split, so an entry such as " b@y" with a leading
                    // space does not match.
                    if (String.Compare(recipients[i], EMail, true) == 0)
                    {
                        using SqlConnection conn = new SqlConnection(WebConfigurationManager.AppSettings["LocalDB"]);
                        conn.Open();
                        string sqlCommand
                            = "UPDATE [QR_Validations] "
                                + "SET [ValidationDateTime]='" + DateTime.Now.ToString("s", DateTimeFormatInfo.InvariantInfo) + "', "
                                    + "[ValidationID]=" + WorkerID + " "
                                + "WHERE [RequestGUID]=@ID AND [RequestDateTime]='" + Request.ToString("s", DateTimeFormatInfo.InvariantInfo) + "' "
                                    + "AND [DocumentValidation]=@Validation";
                        SqlCommand cmd = new SqlCommand(sqlCommand, conn);
                        cmd.Parameters.AddWithValue("@ID", ID);
                        cmd.Parameters.AddWithValue("@Validation", Validation);

                        // The method returns at the first matching recipient, so a duplicate entry
                        // in the list does not cause a second update.
                        return cmd.ExecuteNonQuery() >= 0;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// A request is found by its GUID, its request time and its validation name. The "s" format
    /// drops fractions of a second. The address list "a@x;b@y" becomes ["a@x","b@y"], and a
    /// trailing ';' adds an empty last element. The result is null when no row is found, when the
    /// address is blank, or on an error.
    /// </summary>
    [WebMethod]
    public string[] GetValidationRecipients(string ID, DateTime Request, string Validation)
    {
        string[] recipients = null;
        string emails = string.Empty;

        using SqlConnection conn = new SqlConnection(WebConfigurationManager.AppSettings["LocalDB"]);
        conn.Open();
        string sqlCommand = "SELECT [EMailAddress] FROM [QR_Validations] "
            + "WHERE [RequestGUID]=@ID AND [RequestDateTime]='" + Request.ToString("s", DateTimeFormatInfo.InvariantInfo) + "' "
                + "AND [DocumentValidation]=@Validation";
        SqlCommand cmd = new SqlCommand(sqlCommand, conn);
        cmd.Parameters.AddWithValue("@ID", ID);
        cmd.Parameters.AddWithValue("@Validation", Validation);

        try
        {
            SqlDataReader myReader = cmd.ExecuteReader();
            if (myReader.Read())
            {
                emails = myReader.GetString(0);

                if (!string.IsNullOrWhiteSpace(emails))
                    recipients = emails.Split(';');
            }
            if (!myReader.IsClosed)
                myReader.Close();
        }
        catch (Exception)
        {
        }

        return recipients;
    }

    /// <summary>
    /// Every out value is set to a default first, so all of them are defined when the method
    /// returns false. The method returns true only after the whole row has been read. An exception
    /// partway through, such as GetString on a NULL column, leaves the earlier values filled while
    /// the method returns false.
    /// </summary>
    [WebMethod]
    public bool GetValidation(string ID, DateTime Request, string Validation,
        out DateTime? Renewed, out DateTime? Expired, out DateTime? Validated,
        out bool Information, out bool Unattended, out bool Modify, out bool DefaultReport, out string OtherReport, out string Description,
        out string Recipients, out string Object)
    {
        Renewed = null;
        Expired = null;
        Validated = null;
        Information = false;
        Unattended = false;
        Modify = false;
        DefaultReport = false;
        OtherReport = string.Empty;
        Description = string.Empty;
        Recipients = string.Empty;
        Object = string.Empty;

        bool ret = false;

        using SqlConnection conn = new SqlConnection(WebConfigurationManager.AppSettings["LocalDB"]);
        conn.Open();
        string sqlCommand = "SELECT [RenewedDateTime],[ExpiredDateTime],[ValidationDateTime], [NoURL],[Unattended],[Modified],[DefaultReport],[OtherReport], [Description],[EMailAddress],[EMailObject] FROM [QR_Validations] "
            + "WHERE [RequestGUID]=@ID AND [RequestDateTime]='" + Request.ToString("s", DateTimeFormatInfo.InvariantInfo) + "' "
                + "AND [DocumentValidation]=@Validation";
        SqlCommand cmd = new SqlCommand(sqlCommand, conn);
        cmd.Parameters.AddWithValue("@ID", ID);
        cmd.Parameters.AddWithValue("@Validation", Validation);

        try
        {
            SqlDataReader myReader = cmd.ExecuteReader();
            if (myReader.Read())
            {
                Renewed = myReader.GetDateTime(0);
                Expired = myReader.GetDateTime(1);
                Validated = myReader.GetDateTime(2);
                // The NoURL column fills Information. Each flag is true only for the string "1".
                Information = myReader.GetString(3) == "1";
                Unattended = myReader.GetString(4) == "1";
                Modify = myReader.GetString(5) == "1";
                DefaultReport = myReader.GetString(6) == "1";
                OtherReport = myReader.GetString(7);
                Description = myReader.GetString(8);
                Recipients = myReader.GetString(9);
                Object = myReader.GetString(10);

                ret = true;
            }
            if (!myReader.IsClosed)
                myReader.Close();
        }
        catch (Exception)
        {
        }

        return ret;
    }

    /// <summary>
    /// A verified caller gets a table named Validations with the requests whose address list
    /// contains their email, newest request first. An unverified caller, or an error, gets null.
    /// </summary>
    [WebMethod]
    public DataTable GetValidations(string EMail_WorkerID, bool All)
    {
        string EMail = EMail_WorkerID;
        int WorkerID = GetWorker(ref EMail);

        if (WorkerID != 0)
        {
            using SqlConnection conn = new SqlConnection(WebConfigurationManager.AppSettings["LocalDB"]);
            conn.Open();
            // A date whose year is 1799 comes back as NULL with its Is flag set to 0; any other
            // date comes back as is with the flag set to 1. Each of the four worker ids is joined
            // separately to find that worker's email.
            string sqlCommand = "SELECT DISTINCT [CRId],[RequestGUID],CR.[OriginDocType] AS OriginDocType,CR.[OriginDocId] AS OriginDocId,[RequestDateTime] AS Request,WReq.[EMail] AS RequestEMail"
                    + ",CASE WHEN YEAR([RenewedDateTime])=1799 THEN 0 ELSE 1 END AS IsRenewed,CASE WHEN YEAR([RenewedDateTime])=1799 THEN NULL ELSE [RenewedDateTime] END AS Renewed,WRen.[EMail] AS RenewedEMail"
                    + ",CASE WHEN YEAR([ExpiredDateTime])=1799 THEN 0 ELSE 1 END AS IsExpired,CASE WHEN YEAR([ExpiredDateTime])=1799 THEN NULL ELSE [ExpiredDateTime] END AS Expired,WExp.[EMail] AS ExpiredEMail"
                    + ",CASE WHEN YEAR([ValidationDateTime])=1799 THEN 0 ELSE 1 END AS IsValidation,CASE WHEN YEAR([ValidationDateTime])=1799 THEN NULL ELSE [ValidationDateTime] END AS Validation,WVal.[EMail] AS ValidationEMail"
                    + ", [DocumentValidation],[Description]"
                        + ", [DocumentNS],[Unattended],[Modified],[EMailAddress],[NoURL]"
                        + ", [EMailObject],CONVERT(varchar(max), [EMailBody]) AS EMailBody,[DefaultReport],[OtherReport] "
                    + "FROM [QR_Validations] "
                        + "LEFT OUTER JOIN [MA_CrossReferences] [CR] ON CR.DerivedDocId=[CRId] AND CR.DerivedDocType=27091882 "
                        + "LEFT OUTER JOIN [RM_Workers] [WReq] ON WReq.WorkerID=[RequestID] "
                        + "LEFT OUTER JOIN [RM_Workers] [WRen] ON WRen.WorkerID=[RenewedID] "
                        + "LEFT OUTER JOIN [RM_Workers] [WExp] ON WExp.WorkerID=[ExpiredID] "
                        + "LEFT OUTER JOIN [RM_Workers] [WVal] ON WVal.WorkerID=[ValidationID] ";

            string cond = string.Empty;
            // When All is false, only rows whose validation year and expiry year are both 1799 are
            // kept, which by the scheme above means neither validated nor expired.
            if (!All)
                cond += "WHERE YEAR([ValidationDateTime])=1799 AND YEAR([ExpiredDateTime])=1799 ";
            // cond is empty only when All is true, so the email filter starts the WHERE clause in
            // that case and is joined with AND otherwise.
            if (string.IsNullOrWhiteSpace(cond))
                cond = "WHERE ";
            else
                cond += "AND ";
            // The four patterns match the email as the whole list, as the first entry, as the last
            // entry or as a middle entry. For example, in "a@x;b@y;c@z" the address b@y matches
            // only through the last pattern.
            cond += "(EMailAddress=@EMail OR EMailAddress LIKE @EMail + ';%' OR EMailAddress LIKE '%;' + @EMail OR EMailAddress LIKE '%;' + @EMail + ';%') ";

            sqlCommand += cond;
            sqlCommand += "ORDER BY RequestDateTime DESC";
            SqlCommand cmd = new SqlCommand(sqlCommand, conn);
            cmd.Parameters.AddWithValue("@EMail", EMail);

            try
            {
                SqlDataReader myReader = cmd.ExecuteReader();

                DataTable ret = new DataTable("Validations");
                // Load reads the whole reader, and the SQL aliases become the table's column
                // names.
                ret.Load(myReader);

                if (!myReader.IsClosed)
                    myReader.Close();

                return ret;
            }
            catch (Exception)
            {
            }
        }

        return null;
    }

}
