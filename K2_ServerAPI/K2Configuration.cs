/*
 * Resolves a configuration row in SQL Server from the identifiers carried by an XML configuration
 * (module serials, a desk configuration key, or a web subscription and instance), then keeps that
 * XML and the database tables in step. The Get methods pull identifiers out of the XML or look up
 * the configuration row. The Fill methods copy active database rows into the XML, recording
 * database values that differ from the XML in "old…" attributes. The Update, Verify and Ping
 * methods write the XML back: they disable rows whose old values changed, stamp rows that still
 * match, and insert rows that match nothing. All helpers share one caller-supplied SqlConnection,
 * treat a row as active when its DisableDate is null or the placeholder value the queries test
 * for, and log database errors instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Web;
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using System.Xml;
using System.Xml.Schema;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using MideNex;
using System.Collections.Specialized;

namespace K2_ServerAPI {
  /// <summary>
  /// Holds only internal static helpers and no fields, so nothing is shared between calls except
  /// the connection and logger each caller passes in. The caller decides the connection's lifetime
  /// and the order in which the helpers run, for example a Get lookup, then Fill, then the matching
  /// Update or Ping.
  /// </summary>
  public class K2Configuration {
    #region Enumeration

    /// <summary>
    /// Selects how FillUserInfo, FillHostAddresses and FillCompanyDatabases merge database rows
    /// into XML elements that may or may not already exist.
    /// </summary>
    public enum FillType {
      /// <summary>
      /// Creates missing elements with the database values as their current attributes, and adds an
      /// old attribute to existing elements whose current value differs from the database.
      /// </summary>
      All,
      /// <summary>
      /// Creates missing elements but writes the database values only into old attributes; elements
      /// that already exist are left untouched.
      /// </summary>
      OnlyMissing,
      /// <summary>
      /// Never creates elements; only existing elements are compared with the database and given
      /// old attributes where the values differ.
      /// </summary>
      OnlyExisting
    }
    #endregion

    #region Internal Methods
    /// <summary>
    /// Picks a random moment between MinH and MaxH hours from now, then moves it into a weekday
    /// working window of 9:00 to 17:00 that skips 12:00 to 14:00. The result's date is fixed by the
    /// weekend step; the later steps only move the clock time within that same day.
    /// </summary>
    internal static DateTime GetNewExpiry(double MinH, double MaxH) {
      Random rndObj = new();
      // NextDouble returns a value in [0, 1), so with MinH 24 and MaxH 48 the offset falls between
      // 24 and just under 48 hours.
      double rndH = rndObj.NextDouble() * (MaxH - MinH) + MinH;
      // The weekend shift runs before the time-of-day clamp, and the clamp never changes the date,
      // so the result always lands on a weekday. Saturday moves two days and Sunday one, both
      // reaching Monday at the same clock time.
      var rndExpire = DateTime.Now.AddHours(rndH);

      // week-end
      if (rndExpire.DayOfWeek == DayOfWeek.Sunday)
        rndExpire = rndExpire.AddDays(1);
      else if (rndExpire.DayOfWeek == DayOfWeek.Saturday)
        rndExpire = rndExpire.AddDays(2);

      // night
      var Start = new TimeSpan(9, 0, 0);
      // The lunch break is 12:00 to 14:00; both comparisons below are strict, so a time of exactly
      // 12:00 or 14:00 is left alone.
      var Lunch = new TimeSpan(12, 0, 0);
      var Lunch2 = new TimeSpan(14, 0, 0);
      var End = new TimeSpan(17, 0, 0);
      var Day = rndExpire.TimeOfDay;

      // Worked cases: 07:30 gains 1:30 and becomes 09:00; 18:45 loses 1:45 and becomes 17:00;
      // 13:10 gains 0:50 and becomes 14:00; 10:00, 12:00 and 17:00 are returned unchanged.
      if (Day < Start)
        rndExpire = rndExpire.Add(Start - Day);
      else if (Day > End)
        rndExpire = rndExpire.Subtract(Day - End);
      else if (Day > Lunch && Day < Lunch2) 
        rndExpire = rndExpire.Add(Lunch2 - Day);

      return rndExpire;
    }
    /// <summary>
    /// Works out which single configuration owns a set of serials and returns its GUID, or an empty
    /// string when the serials belong to different configurations, disagree with bNFS, or the query
    /// fails. The out parameters carry the configuration's host and company limits, its disabled
    /// state and reason, and bNewConfig when the serials are not yet assigned to any configuration.
    /// </summary>
    internal static string oldGetConfigurationCodeFromSerials(List<K2ModuleFragment> Serials, bool bNFS, out bool bNewConfig, out short MaxHosts, out short MaxCompanies, out bool IsDisabled, out string DisableReason, SqlConnection aSQLConn, ILogger? Logger) {
      string prvConfigurationID = string.Empty;
      bNewConfig = false;
      MaxHosts = 0;
      MaxCompanies = 0;
      IsDisabled = false;
      DisableReason = string.Empty;

      // The LEFT JOIN keeps serials that have no configuration row, and GROUP BY collapses them
      // into one row with a null GUID. MIN keeps the smallest limits in each group. When a
      // configuration has no NFS value, the caller's own bNFS flag is used, so such a row never
      // counts as an NFS mismatch.
      string querystr = "SELECT S.[ConfigurationGUID], MIN(ISNULL(C.[MaxHosts], 0)), MIN(ISNULL(C.[MaxCompanies], 0)), MAX(ISNULL(C.[NFS],'" + (bNFS ? "1" : "0") + "')), MAX(ISNULL(C.[IsDisabled], '0')), MAX(ISNULL(C.[DisableReason], '')) FROM [dbo].[EB_Serials] S LEFT OUTER JOIN [dbo].[EB_Configurations] C ON C.[ConfigurationGUID]=S.[ConfigurationGUID] WHERE S.[Serial] IN (";

      // Separator is true until the first name has been written, so commas go only between names.
      // Entries whose name is null are skipped entirely.
      bool Separator = true;
      foreach (K2ModuleFragment Serial in Serials) {
        if (Serial.name == null)
          continue;
        if (!Separator)
          querystr += ",";
        else
          Separator = false;
        // Doubling each single quote keeps a serial such as O'Neil inside its SQL string literal.
        querystr += "'" + Serial.name.Replace("'", "''") + "'";
      }
      querystr += ")GROUP BY S.[ConfigurationGUID]";

      SqlDataReader? rdr = null;
      try {
        SqlCommand selectCommand = new(querystr, aSQLConn);
        rdr = selectCommand.ExecuteReader();
        // Each row is one configuration group. The loop requires all groups to agree on one GUID
        // and on the NFS flag.
        while (rdr.Read()) {
          var ConfigurationID = string.Empty;
          // Starts at the caller's flag so that a row with a null GUID compares equal in the tests
          // below.
          bool bNFSConfig = bNFS;
          if (!rdr.IsDBNull(0)) {
            ConfigurationID = rdr.GetString(0);
            // The fallbacks here (1 host; 3 companies for NFS, otherwise 1) apply only if the
            // aggregate itself comes back NULL, since ISNULL already turns missing column values
            // into 0.
            if (!rdr.IsDBNull(1))
              MaxHosts = rdr.GetInt16(1);
            else
              MaxHosts = 1;
            if (!rdr.IsDBNull(2))
              MaxCompanies = rdr.GetInt16(2);
            else if (bNFS)
              MaxCompanies = 3;
            else
              MaxCompanies = 1;
            if (!rdr.IsDBNull(3))
              bNFSConfig = rdr.GetString(3) == "1";
            if (!rdr.IsDBNull(4))
              IsDisabled = rdr.GetString(4) == "1";
            if (!rdr.IsDBNull(5))
              DisableReason = rdr.GetString(5);
          }

          // A row with no configuration means the serials are unassigned, so new-configuration
          // defaults are returned. With bNFS true that gives MaxHosts 1 and MaxCompanies 3.
          if (string.IsNullOrWhiteSpace(ConfigurationID) && bNFSConfig == bNFS) {
            bNewConfig = true;

            MaxHosts = 1;
            if (bNFS)
              MaxCompanies = 3;
            else
              MaxCompanies = 1;
          } else {
            // The flags and limits reflect the last row processed. When an unassigned group and an
            // assigned group are both present, the outcome therefore depends on the order in which
            // the server returns them.
            bNewConfig = false;

            // The first configuration seen is adopted. A later row with a different GUID, or an
            // NFS flag different from the caller's, clears the result and both limits and stops
            // the loop. For example, serials A and B in configuration X plus serial C in
            // configuration Y return an empty string.
            if (string.IsNullOrWhiteSpace(prvConfigurationID) && bNFSConfig == bNFS)
              prvConfigurationID = ConfigurationID;
            else if (prvConfigurationID != ConfigurationID || bNFSConfig != bNFS) {
              prvConfigurationID = string.Empty;
              MaxHosts = 0;
              MaxCompanies = 0;
              break;
            }
          }
        }
      } catch (Exception E) {
        // On any database error the result is empty, and the out values keep whatever the loop had
        // already assigned.
        prvConfigurationID = string.Empty;
        _ = K2ServiceLog.LogException(null, Logger, "K2Configuration", "oldGetConfigurationCodeFromSerials", E);
      }
      // The reader is closed on both the success and the error path, so the shared connection is
      // free for the caller's next command.
      if (rdr != null && !rdr.IsClosed)
        rdr.Close();

      return prvConfigurationID;
    }
    /// <summary>
    /// Looks up the configuration whose DeskConfiguration column equals the given key and returns
    /// its GUID, or an empty string when no row matches or the query fails. Only the first matching
    /// row is read; its limits, NFS flag, release limit and disabled state are returned through the
    /// out parameters.
    /// </summary>
    internal static string GetConfigurationCodeFromConfigurationKey(string ConfigurationKey, out bool bNFS, out short MaxHosts, out short MaxCompanies, out DateTime MaxVersionRelease, out bool IsDisabled, out string DisableReason, SqlConnection aSQLConn, ILogger? Logger) {
      string prvConfigurationID = string.Empty;
      bNFS = false;
      MaxHosts = 0;
      MaxCompanies = 0;
      MaxVersionRelease = DateTime.MinValue;
      IsDisabled = false;
      DisableReason = string.Empty;

      // The quotes in the key are doubled before it is placed in the literal. A missing release
      // limit comes back as the placeholder date that is tested below.
      string querystr = "SELECT [ConfigurationGUID], ISNULL([MaxHosts], 0), ISNULL([MaxCompanies], 0), ISNULL([NFS],'0'), ISNULL([DeskMaxRelease], '17991231'), ISNULL([IsDisabled], '0'), ISNULL([DisableReason], '') FROM [dbo].[EB_Configurations] WHERE [DeskConfiguration] = '" + ConfigurationKey.Replace("'", "''") + "' ";

      SqlDataReader? rdr = null;
      try {
        SqlCommand selectCommand = new(querystr, aSQLConn);
        rdr = selectCommand.ExecuteReader();

        var ConfigurationID = string.Empty;
        // Only the first row is used; any further rows for the same key are ignored.
        if (rdr.Read()) {
          if (!rdr.IsDBNull(0)) { 
            ConfigurationID = rdr.GetString(0);
            if (!rdr.IsDBNull(1))
              MaxHosts = rdr.GetInt16(1);
            else
              MaxHosts = 1;
            if (!rdr.IsDBNull(2))
              MaxCompanies = rdr.GetInt16(2);
            else if (bNFS)
              MaxCompanies = 3;
            else
              MaxCompanies = 1;
            if (!rdr.IsDBNull(3))
              bNFS = rdr.GetString(3) == "1";
            if (!rdr.IsDBNull(4))
              MaxVersionRelease = rdr.GetDateTime(4);
            // The placeholder date is turned into DateTime.MinValue. FillDeskModules and
            // FillWebFragments check versions only when the limit is greater than MinValue, so
            // this means the configuration has no release limit.
            if (MaxVersionRelease.Year == 1799 && MaxVersionRelease.Month == 12 && MaxVersionRelease.Day == 31)
              MaxVersionRelease = DateTime.MinValue;
            if (!rdr.IsDBNull(5))
              IsDisabled = rdr.GetString(5) == "1";
            if (!rdr.IsDBNull(6))
              DisableReason = rdr.GetString(6);
          }
        }

        // The GUID is returned only when it is non-blank. Otherwise the result stays empty even if
        // some out values were filled.
        if (!string.IsNullOrWhiteSpace(ConfigurationID))
          prvConfigurationID = ConfigurationID;
      } catch (Exception E) {
        // A failed query logs the exception and yields an empty result rather than throwing.
        prvConfigurationID = string.Empty;
        _ = K2ServiceLog.LogException(null, Logger, "K2Configuration", "GetConfigurationCodeFromConfigurationKey", E);
      }
      if (rdr != null && !rdr.IsClosed)
        rdr.Close();

      return prvConfigurationID;
    }
    /// <summary>
    /// Looks up a configuration by web subscription and returns its GUID with the same out values
    /// as the desk-key lookup, reading the web release limit instead. WebInstance works both ways:
    /// a non-blank value narrows the match, and a blank one is replaced by the instance stored on
    /// the first matching row.
    /// </summary>
    internal static string GetConfigurationCodeFromWebSubscription(ref string WebInstance, string WebSubscription, out bool bNFS, out short MaxHosts, out short MaxCompanies, out DateTime MaxVersionRelease, out bool IsDisabled, out string DisableReason, SqlConnection aSQLConn, ILogger? Logger) {
      string prvConfigurationID = string.Empty;
      bNFS = false;
      MaxHosts = 0;
      MaxCompanies = 0;
      MaxVersionRelease = DateTime.MinValue;
      IsDisabled = false;
      DisableReason = string.Empty;

      string querystr = "SELECT [ConfigurationGUID], ISNULL([MaxHosts], 0), ISNULL([MaxCompanies], 0), ISNULL([NFS],'0'), ISNULL([WebMaxRelease], '17991231'), ISNULL([IsDisabled], '0'), ISNULL([DisableReason], ''), ISNULL([WebInstance], '') FROM [dbo].[EB_Configurations] WHERE [WebSubscription] = '" + WebSubscription.Replace("'", "''") + "' ";
      // Without an instance the query matches every row of the subscription and the first one
      // wins. With an instance the extra condition pins the lookup to that exact pair.
      if (!string.IsNullOrWhiteSpace(WebInstance))
        querystr += "AND [WebInstance] = '" + WebInstance.Replace("'", "''") + "'";

      SqlDataReader? rdr = null;
      try {
        SqlCommand selectCommand = new(querystr, aSQLConn);
        rdr = selectCommand.ExecuteReader();

        var ConfigurationID = string.Empty;
        if (rdr.Read()) {
          if (!rdr.IsDBNull(0)) {
            ConfigurationID = rdr.GetString(0);
            if (!rdr.IsDBNull(1))
              MaxHosts = rdr.GetInt16(1);
            else
              MaxHosts = 1;
            if (!rdr.IsDBNull(2))
              MaxCompanies = rdr.GetInt16(2);
            else if (bNFS)
              MaxCompanies = 3;
            else
              MaxCompanies = 1;
            if (!rdr.IsDBNull(3))
              bNFS = rdr.GetString(3) == "1";
            if (!rdr.IsDBNull(4))
              MaxVersionRelease = rdr.GetDateTime(4);
            // The same placeholder-to-MinValue mapping as in the desk lookup, so a web
            // configuration without a limit skips the version checks.
            if (MaxVersionRelease.Year == 1799 && MaxVersionRelease.Month == 12 && MaxVersionRelease.Day == 31)
              MaxVersionRelease = DateTime.MinValue;
            if (!rdr.IsDBNull(5))
              IsDisabled = rdr.GetString(5) == "1";
            if (!rdr.IsDBNull(6))
              DisableReason = rdr.GetString(6);
            // WebInstance is overwritten only when a row was found and its instance column is not
            // null, which the ISNULL in the query ensures.
            if (!rdr.IsDBNull(7))
              WebInstance = rdr.GetString(7);
          }
        }

        if (!string.IsNullOrWhiteSpace(ConfigurationID))
          prvConfigurationID = ConfigurationID;
      } catch (Exception E) {
        prvConfigurationID = string.Empty;
        _ = K2ServiceLog.LogException(null, Logger, "K2Configuration", "GetConfigurationCodeFromWebSubscription", E);
      }
      if (rdr != null && !rdr.IsClosed)
        rdr.Close();

      return prvConfigurationID;
    }
    /// <summary>
    /// Collects the contact and notification settings of a configuration from its active
    /// information rows. bBackground selects whether the interactive or the background variants of
    /// the e-mail flags apply; rows for the other mode are ignored. Web configurations then take
    /// their name and company from the linked customer record.
    /// </summary>
    internal static void GetMailInfo(string ConfigurationCode, bool bBackground, SqlConnection aSQLConn, ILogger? Logger, out string Name, out string Company, out string eMailAddress, out string DealereMailAddress, out bool eMail, out bool eMailXml, out bool eMailXmlDecrypt, out bool DealereMail, out bool PrivacyRequired, out bool PrivacyOptional, out bool MagoWeb, out bool Mago4old) {
      Name = string.Empty;
      Company = string.Empty;
      eMailAddress = string.Empty;
      DealereMailAddress = string.Empty;
      // Interactive calls start with e-mail and decryption on; background calls start with both
      // off. PrivacyRequired starts true and Mago4old starts true until a CONFIGURATIONKEY row
      // appears.
      eMail = !bBackground;
      eMailXml = false;
      eMailXmlDecrypt = !bBackground;
      DealereMail = false;
      PrivacyRequired = true;
      PrivacyOptional = false;
      MagoWeb = false;
      Mago4old = true;

      string querystr = "SELECT [Name], [Value] FROM [EB_ConfigurationsInformations] WHERE [ConfigurationGUID]='" + ConfigurationCode.Replace("'", "''") + "' AND ISNULL([DisableDate], '17991231')='17991231'";

      SqlDataReader? rdr = null;
      try {
        SqlCommand selectCommand = new(querystr, aSQLConn);
        rdr = selectCommand.ExecuteReader();

        // Rows are processed in server order, so if a name occurs twice the later row's value
        // wins.
        while (rdr.Read()) {
          if (!rdr.IsDBNull(0) && !rdr.IsDBNull(1)) {
            // Only rows with both a name and a value are used, and names not listed here are
            // ignored.
            switch (rdr.GetString(0)) {
              case "SUBSCRIPTIONKEY":
              case "INSTANCEKEY":
                // The mere presence of either key marks the configuration as web; the value itself
                // is not read.
                MagoWeb = true;
                break;
              case "CONFIGURATIONKEY":
                Mago4old = false;
                break;
              case "NAME":
                Name = rdr.GetString(1);
                break;
              case "COMPANY":
                Company = rdr.GetString(1);
                break;
              case "EMAIL":
                eMailAddress = rdr.GetString(1);
                break;
              case "EMAILINTERACTIVE":
                if (!bBackground)
                  _ = bool.TryParse(rdr.GetString(1), out eMail);
                break;
              case "EMAILINTERACTIVEXML":
                if (!bBackground)
                  _ = bool.TryParse(rdr.GetString(1), out eMailXml);
                break;
              case "EMAILINTERACTIVEXMLDECRYPT":
                if (!bBackground)
                  _ = bool.TryParse(rdr.GetString(1), out eMailXmlDecrypt);
                break;
              case "EMAILBACKGROUND":
                if (bBackground)
                  _ = bool.TryParse(rdr.GetString(1), out eMail);
                break;
              case "EMAILBACKGROUNDXML":
                if (bBackground)
                  _ = bool.TryParse(rdr.GetString(1), out eMailXml);
                break;
              case "EMAILBACKGROUNDXMLDECRYPT":
                if (bBackground)
                  _ = bool.TryParse(rdr.GetString(1), out eMailXmlDecrypt);
                break;
              case "DEALEREMAIL":
                DealereMailAddress = rdr.GetString(1);
                break;
              case "DEALEREMAILINTERACTIVE":
                if (!bBackground)
                  _ = bool.TryParse(rdr.GetString(1), out DealereMail);
                break;
              case "DEALEREMAILBACKGROUND":
                if (bBackground)
                  _ = bool.TryParse(rdr.GetString(1), out DealereMail);
                break;
              case "PRIVACYREQUIRED":
                _ = bool.TryParse(rdr.GetString(1), out PrivacyRequired);
                break;
              case "PRIVACYOPTIONAL":
                _ = bool.TryParse(rdr.GetString(1), out PrivacyOptional);
                break;
            }
          }
        }
      } catch (Exception E) {
        _ = K2ServiceLog.LogException(null, Logger, "K2Configuration", "GetMailInfo", E);
      }
      // Closing the first reader before the second command matters because a connection by default
      // allows only one open data reader at a time.
      if (rdr != null && !rdr.IsClosed)
        rdr.Close();

      // For web configurations, Name becomes the contact person and Company the company name of
      // the customer linked through WebCustomer. Both columns must be non-null, otherwise the
      // values from the information rows stay.
      if (MagoWeb) {
        string querystr2 = "SELECT CS.[CompanyName], CS.[ContactPerson] FROM [MA_CustSupp] AS CS INNER JOIN [EB_Configurations] AS C ON CS.[CustSuppType]=3211264 AND CS.[CustSupp]=C.[WebCustomer] WHERE C.[ConfigurationGUID]='" + ConfigurationCode.Replace("'", "''") + "'";

        SqlDataReader? rdr2 = null;
        try {
          SqlCommand selectCommand = new(querystr2, aSQLConn);
          rdr2 = selectCommand.ExecuteReader();

          // Only the first customer row is considered.
          if (rdr2.Read() && !rdr2.IsDBNull(0) && !rdr2.IsDBNull(1)) {
            Name = rdr2.GetString(1);
            Company = rdr2.GetString(0);
          }
        } catch (Exception E) {
          _ = K2ServiceLog.LogException(null, Logger, "K2Configuration", "GetMailInfo", E);
        }
        if (rdr2 != null && !rdr2.IsClosed)
          rdr2.Close();
      }
    }
    /// <summary>
    /// Merges a configuration's active information rows into the User/Info elements of xCfg
    /// according to Type. Database values that differ from the XML are stored in oldvalue
    /// attributes, which UpdateUserInfo later uses to disable the superseded rows. It also reports
    /// through ChangedCustomerInfo whether any name in CustomerUserInfo changed, and adds or
    /// removes the privacy statement entries and the e-mail defaults.
    /// </summary>
    internal static void FillUserInfo(string ConfigurationCode, FillType Type, ref XmlNode xCfg, SqlConnection aSQLConn, ILogger? Logger, out bool ChangedCustomerInfo, StringCollection? CustomerUserInfo, bool AddPrivacyStatements) {
      ChangedCustomerInfo = false;
      // Without a User element, or without a document to create nodes in, nothing is merged and
      // ChangedCustomerInfo stays false.
      var xUserInfo = xCfg.SelectSingleNode("User");
      if (xUserInfo == null || xUserInfo.OwnerDocument == null)
        return;

      string querystr;
      // A blank code skips the database merge; the CustomerUserInfo check and the privacy step
      // below still run.
      if (!string.IsNullOrWhiteSpace(ConfigurationCode)) {
        querystr = "SELECT [Name], [Value] FROM [EB_ConfigurationsInformations] WHERE [ConfigurationGUID]='" + ConfigurationCode.Replace("'", "''") + "' AND ISNULL([DisableDate], '17991231')='17991231'";

        SqlDataReader? rdr = null;
        try {
          SqlCommand selectCommand = new(querystr, aSQLConn);
          rdr = selectCommand.ExecuteReader();

          while (rdr.Read()) {
            var Name = string.Empty;
            var Value = string.Empty;
            if (!rdr.IsDBNull(0)) {
              Name = rdr.GetString(0);
              if (!rdr.IsDBNull(1))
                Value = rdr.GetString(1);

              bool OnlyOldValue = false;
              var xInfo = xCfg.SelectSingleNode("User/Info[@name='" + Name + "']");
              // A missing element is created only when Type allows it. OnlyOldValue marks it as
              // freshly created, so its value is written without comparing.
              if (xInfo == null && Type != FillType.OnlyExisting) {
                xInfo = xUserInfo.OwnerDocument.CreateElement("Info");
                _ = xUserInfo.AppendChild(xInfo);
                var xNodeName = xUserInfo.OwnerDocument.CreateAttribute("name");
                xNodeName.Value = Name;
                _ = xInfo.Attributes?.Append(xNodeName);
                OnlyOldValue = true;
              }

              if (xInfo != null) {
                // With OnlyMissing, existing elements are skipped and only freshly created ones
                // get a value.
                if (OnlyOldValue || Type != FillType.OnlyMissing) {
                  var xValue = string.Empty;
                  if (xInfo.Attributes != null) {
                    var xNodeValue = xInfo.Attributes["value"];
                    if (xNodeValue != null && !string.IsNullOrWhiteSpace(xNodeValue.Value))
                      xValue = xNodeValue.Value;
                  }
                  // For an existing element, oldvalue is added only when the XML value differs and
                  // no oldvalue exists yet, so the first recorded database value is kept. Example:
                  // XML value "a@x", database "b@y" gives oldvalue "b@y"; on a repeat call the
                  // existing oldvalue blocks a second one.
                  if (OnlyOldValue || (xValue != Value && (xInfo.Attributes == null || xInfo.Attributes["oldvalue"] == null))) {
                    // A new element gets the database value as its current value, except under
                    // OnlyMissing, where it is recorded only as oldvalue.
                    var xNodeValue = xUserInfo.OwnerDocument.CreateAttribute(OnlyOldValue && Type != FillType.OnlyMissing ? "value" : "oldvalue");
                    xNodeValue.Value = Value;
                    _ = xInfo.Attributes?.Append(xNodeValue);

                    // A change counts only when an oldvalue was written for a name the caller
                    // listed.
                    if (CustomerUserInfo != null && xNodeValue.Name == "oldvalue" && CustomerUserInfo.Contains(Name))
                      ChangedCustomerInfo = true;
                  }
                }
              }

              // Every name found in the database is removed from the caller's list, whether it
              // changed or not, so the loop below sees only names that have no active database
              // row.
              CustomerUserInfo?.Remove(Name);
            }
          }
        } catch (Exception E) {
          _ = K2ServiceLog.LogException(null, Logger, "K2Configuration", "FillUserInfo", E);
        }
        if (rdr != null && !rdr.IsClosed)
          rdr.Close();
      }

      // Stops at the first remaining name that already has an Info element in the XML, which
      // counts as a change because the database has no active row for it; names absent from the
      // XML are dropped. Example: list {NAME, PHONE}, NAME unchanged in the database, PHONE
      // present only in the XML: NAME is removed by the merge, then PHONE sets
      // ChangedCustomerInfo.
      if (CustomerUserInfo != null) {
        while (!ChangedCustomerInfo && CustomerUserInfo.Count > 0) {
          if (xCfg.SelectSingleNode("User/Info[@name='" + CustomerUserInfo[0] + "']") != null)
            ChangedCustomerInfo = true;
          else
            CustomerUserInfo.RemoveAt(0);
        }
      }

      // Adds the customer and dealer e-mails when they are missing, plus both privacy statement
      // entries; when the flag is off, the statement entries are removed instead.
      if (AddPrivacyStatements) {
        var xEMail = xCfg.SelectSingleNode("User/Info[@name='EMAIL']");
        XmlAttribute? xNodeEMail = null;
        if (xEMail != null && xEMail.Attributes != null)
          xNodeEMail = xEMail.Attributes["value"];
        var xDealerEMail = xCfg.SelectSingleNode("User/Info[@name='DEALEREMAIL']");
        XmlAttribute? xNodeDealerEMail = null;
        if (xDealerEMail != null && xDealerEMail.Attributes != null)
          xNodeDealerEMail = xDealerEMail.Attributes["value"];
        SqlDataReader? rdr = null;
        SqlDataReader? rdr2 = null;

        // The configuration's web customer and dealer codes decide which e-mail lookups run.
        querystr = "SELECT [WebCustomer], [WebDealer] FROM [EB_Configurations] WHERE [ConfigurationGUID]='" + ConfigurationCode.Replace("'", "''") + "'";
        try {
          SqlCommand selectCommand = new(querystr, aSQLConn);
          rdr = selectCommand.ExecuteReader();

          if (rdr.Read()) {
            var WebCustomer = string.Empty;
            var WebDealer = string.Empty;
            if (!rdr.IsDBNull(0) && !string.IsNullOrWhiteSpace(rdr.GetString(0)))
              WebCustomer = rdr.GetString(0);
            if (!rdr.IsDBNull(1) && !string.IsNullOrWhiteSpace(rdr.GetString(1)))
              WebDealer = rdr.GetString(1);
            // Closed before the customer queries, since a connection by default allows only one
            // open reader at a time.
            rdr.Close();

            if (!string.IsNullOrWhiteSpace(WebCustomer)) {
              // The customer's e-mail is fetched only when the XML has no non-blank EMAIL value,
              // so an e-mail already in the XML is never overwritten.
              if (xEMail == null || xNodeEMail == null || string.IsNullOrWhiteSpace(xNodeEMail.Value)) {
                var querystr2 = "SELECT [EMail] FROM [MA_CustSupp] WHERE [CustSuppType]=3211264 AND [CustSupp]='" + WebCustomer.Replace("'", "''") + "'";
                SqlCommand selectCommand2 = new(querystr2, aSQLConn);
                rdr2 = selectCommand2.ExecuteReader();
                if (rdr2.Read() && !rdr2.IsDBNull(0) && !string.IsNullOrWhiteSpace(rdr2.GetString(0))) {

                  if (xEMail == null) {
                    xEMail = xUserInfo.OwnerDocument.CreateElement("Info");
                    _ = xUserInfo.AppendChild(xEMail);
                    if (xEMail.OwnerDocument != null) {
                      var xNode = xEMail.OwnerDocument.CreateAttribute("name");
                      xNode.Value = "EMAIL";
                      _ = xEMail.Attributes?.Append(xNode);
                    }
                  }

                  // An existing but blank value attribute is reused; a new one is created only
                  // when none exists.
                  if (xEMail != null && xEMail.OwnerDocument != null && xEMail.Attributes != null && xNodeEMail == null) {
                    xNodeEMail = xEMail.OwnerDocument.CreateAttribute("value");
                    _ = xEMail.Attributes.Append(xNodeEMail);
                  }
                  if (xNodeEMail != null)
                    xNodeEMail.Value = rdr2.GetString(0);
                }
                rdr2.Close();
              }

              // oldvalue is set equal to the current value. As long as the value comes back
              // unchanged, UpdateUserInfo then skips the disable step for this entry and only
              // stamps or inserts the row.
              if (xEMail != null && xEMail.OwnerDocument != null && xEMail.Attributes != null && xNodeEMail != null) { 
                var xNode = xEMail.Attributes["oldvalue"];
                if (xNode == null) {
                  xNode = xEMail.OwnerDocument.CreateAttribute("oldvalue");
                  _ = xEMail.Attributes.Append(xNode);
                }
                if (xNode != null)
                  xNode.Value = xNodeEMail.Value;
              }
            }

            // Runs when either code exists. With a dealer code, the dealer's record supplies the
            // e-mail; with only a customer code, a fixed fallback value is written.
            if (!string.IsNullOrWhiteSpace(WebDealer) || !string.IsNullOrWhiteSpace(WebCustomer)) {
              if (xDealerEMail == null || xNodeDealerEMail == null || string.IsNullOrWhiteSpace(xNodeDealerEMail.Value)) {
                // As with the customer e-mail, a non-blank DEALEREMAIL already in the XML is left
                // as is.
                if (!string.IsNullOrWhiteSpace(WebDealer)) {
                  var querystr3 = "SELECT [EMail] FROM [MA_CustSupp] WHERE [CustSuppType]=3211264 AND [CustSupp]='" + WebDealer.Replace("'", "''") + "'";
                  SqlCommand selectCommand3 = new(querystr3, aSQLConn);
                  rdr2 = selectCommand3.ExecuteReader();
                  if (rdr2.Read() && !rdr2.IsDBNull(0) && !string.IsNullOrWhiteSpace(rdr2.GetString(0))) {

                    if (xDealerEMail == null) {
                      xDealerEMail = xUserInfo.OwnerDocument.CreateElement("Info");
                      _ = xUserInfo.AppendChild(xDealerEMail);
                      if (xDealerEMail.OwnerDocument != null) {
                        var xNode = xDealerEMail.OwnerDocument.CreateAttribute("name");
                        xNode.Value = "DEALEREMAIL";
                        _ = xDealerEMail.Attributes?.Append(xNode);
                      }
                    }

                    if (xDealerEMail != null && xDealerEMail.OwnerDocument != null && xDealerEMail.Attributes != null && xNodeDealerEMail == null) {
                      xNodeDealerEMail = xDealerEMail.OwnerDocument.CreateAttribute("value");
                      _ = xDealerEMail.Attributes.Append(xNodeDealerEMail);
                    }
                    if (xNodeDealerEMail != null)
                      xNodeDealerEMail.Value = rdr2.GetString(0);
                  }
                  rdr2.Close();
                } else { 
                  if (xDealerEMail == null) {
                    xDealerEMail = xUserInfo.OwnerDocument.CreateElement("Info");
                    _ = xUserInfo.AppendChild(xDealerEMail);
                    if (xDealerEMail.OwnerDocument != null) {
                      var xNode = xDealerEMail.OwnerDocument.CreateAttribute("name");
                      xNode.Value = "DEALEREMAIL";
                      _ = xDealerEMail.Attributes?.Append(xNode);
                    }
                  }

                  if (xDealerEMail != null && xDealerEMail.OwnerDocument != null && xDealerEMail.Attributes != null && xNodeDealerEMail == null) {
                    xNodeDealerEMail = xDealerEMail.OwnerDocument.CreateAttribute("value");
                    _ = xDealerEMail.Attributes.Append(xNodeDealerEMail);
                  }
                  if (xNodeDealerEMail != null)
                    xNodeDealerEMail.Value = "support@vendor.example";
                }
              }

              // The same oldvalue-equals-value marking as for EMAIL.
              if (xDealerEMail != null && xDealerEMail.Attributes != null && xNodeDealerEMail != null) { 
                var xNode = xDealerEMail.Attributes["oldvalue"];
                if (xNode == null && xDealerEMail.OwnerDocument != null) { 
                  xNode = xDealerEMail.OwnerDocument.CreateAttribute("oldvalue");
                  _ = xDealerEMail.Attributes.Append(xNode);
                }
                if (xNode != null)
                  xNode.Value = xNodeDealerEMail.Value; 
              }
            }
          }
        } catch (Exception E) {
          _ = K2ServiceLog.LogException(null, Logger, "K2Configuration", "FillUserInfo", E);
        }
        // These closes cover the case where an exception left a reader open.
        if (rdr != null && !rdr.IsClosed)
          rdr.Close();
        if (rdr2 != null && !rdr2.IsClosed)
          rdr2.Close();

        // Created if absent. Appending an attribute replaces any existing one with the same name,
        // so each call refreshes oldvalue with the current translated text rather than adding
        // duplicates.
        var xInfo = xCfg.SelectSingleNode("User/Info[@name='PRIVACYREQUIREDSTATEMENT']");
        if (xInfo == null) {
          xInfo = xUserInfo.OwnerDocument.CreateElement("Info");
          _ = xUserInfo.AppendChild(xInfo);
          if (xInfo.OwnerDocument != null) { 
            var xNodeName = xInfo.OwnerDocument.CreateAttribute("name");
            xNodeName.Value = "PRIVACYREQUIREDSTATEMENT";
            _ = xInfo.Attributes?.Append(xNodeName);
          }
        }
        if (xInfo != null && xInfo.OwnerDocument != null && xInfo.Attributes != null) {
          var xNode = xInfo.OwnerDocument.CreateAttribute("oldvalue");
          xNode.Value = K2Translate.PrivacyRequiredStatement();
          _ = xInfo.Attributes.Append(xNode);
        }

        // The same handling for the optional privacy statement.
        xInfo = xCfg.SelectSingleNode("User/Info[@name='PRIVACYOPTIONALSTATEMENT']");
        if (xInfo == null) {
          xInfo = xUserInfo.OwnerDocument.CreateElement("Info");
          _ = xUserInfo.AppendChild(xInfo);
          if (xInfo.OwnerDocument != null) {
            var xNodeName = xInfo.OwnerDocument.CreateAttribute("name");
            xNodeName.Value = "PRIVACYOPTIONALSTATEMENT";
            _ = xInfo.Attributes?.Append(xNodeName);
          }
        }
        if (xInfo != null && xInfo.OwnerDocument != null && xInfo.Attributes != null) {
          var xNode = xInfo.OwnerDocument.CreateAttribute("oldvalue");
          xNode.Value = K2Translate.PrivacyOptionalStatement();
          _ = xInfo.Attributes.Append(xNode);
        }
      } else { 
        // Removing both statement entries when AddPrivacyStatements is false keeps stale texts
        // from an earlier call out of the XML.
        var xInfo = xUserInfo.SelectSingleNode("Info[@name='PRIVACYREQUIREDSTATEMENT']");
        if (xInfo != null)
          _ = xUserInfo.RemoveChild(xInfo);
        xInfo = xUserInfo.SelectSingleNode("Info[@name='PRIVACYOPTIONALSTATEMENT']");
        if (xInfo != null)
          _ = xUserInfo.RemoveChild(xInfo);
      }
    }
    /// <summary>
    /// Writes User/Info elements back to the information table. An entry whose oldvalue differs
    /// from its value first disables the active row holding the old value; every entry with a value
    /// then either stamps the matching active row or inserts a new one. Returns false on the first
    /// database error or failed insert; earlier statements stay applied.
    /// </summary>
    internal static bool UpdateUserInfo(string ConfigurationCode, DateTime TBModified, XmlNodeList? UserInfo, SqlConnection aSQLConn, ILogger? Logger) {
      if (UserInfo != null) {
        foreach (XmlNode xUserInfo in UserInfo) {
          if (xUserInfo.Attributes != null) {
            var xNodeName = xUserInfo.Attributes["name"];

            if (xNodeName != null && !string.IsNullOrWhiteSpace(xNodeName.Value)) {
              var UserName = xNodeName.Value;

              var xNodeOldValue = xUserInfo.Attributes["oldvalue"];
              xNodeName = xUserInfo.Attributes["value"];
              // Example: oldvalue "b@y", value "a@x" disables the "b@y" row. If oldvalue equals
              // value, nothing is disabled. Matching no row is not treated as an error.
              if (xNodeOldValue != null && (xNodeName == null || xNodeName.Value != xNodeOldValue.Value)) {
                // Disabling stamps DisableDate with TBModified, which removes the row from every
                // active-row query in this class.
                string querystr = "UPDATE [EB_ConfigurationsInformations] SET [DisableDate]='" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', [TBModified]='" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', [TBModifiedID]=-1 WHERE [ConfigurationGUID]='" + ConfigurationCode.Replace("'", "''") + "' AND [Name]='" + UserName.Replace("'", "''") + "' AND [Value]='" + xNodeOldValue.Value.Replace("'", "''") + "' AND ISNULL([DisableDate],'17991231')= '17991231'";
                try {
                  SqlCommand updateCommand = new(querystr, aSQLConn);
                  _ = updateCommand.ExecuteNonQuery();
                } catch (Exception E) {
                  _ = K2ServiceLog.LogException(null, Logger, "K2Configuration", "UpdateUserInfo", E);
                  return false;
                }
              }

              // Entries without a value attribute are only disabled, never stamped or inserted.
              if (xNodeName != null) {
                try {
                  string querystr = "UPDATE [EB_ConfigurationsInformations] SET [PingDate]='" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', [TBModified]='" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', [TBModifiedID]=-1 WHERE [ConfigurationGUID]='" + ConfigurationCode.Replace("'", "''") + "' AND [Name]='" + UserName.Replace("'", "''") + "' AND [Value]='" + xNodeName.Value.Replace("'", "''") + "' AND ISNULL([DisableDate],'17991231')= '17991231'";
                  SqlCommand updateCommand = new(querystr, aSQLConn);
                  // ExecuteNonQuery returns the number of affected rows, so 0 means no active row
                  // holds this name and value yet.
                  if (updateCommand.ExecuteNonQuery() == 0) {
                    // The new row starts active, with the placeholder in both DisableDate and
                    // PingDate and EnableDate set to TBModified.
                    querystr = "INSERT INTO [EB_ConfigurationsInformations] ([ConfigurationGUID], [EnableDate], [Name], [Value], [DisableDate], [PingDate], [TBCreated], [TBModified], [TBCreatedID], [TBModifiedID]) VALUES('" + ConfigurationCode.Replace("'", "''") + "', '" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', '" + UserName.Replace("'", "''") + "', '" + xNodeName.Value.Replace("'", "''") + "', '17991231', '17991231', '" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', '" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', -1, -1)";
                    SqlCommand insertCommand = new(querystr, aSQLConn);
                    if (insertCommand.ExecuteNonQuery() != 1)
                      return false;
                  }
                } catch (Exception E) {
                  _ = K2ServiceLog.LogException(null, Logger, "K2Configuration", "UpdateUserInfo", E);
                  return false;
                }
              }
            }
          }
        }
      }
      // Also true when UserInfo is null, since there is nothing to write.
      return true;
    }
    /// <summary>
    /// Extracts the module identifiers from xCfg in one of three forms, tried in order: web
    /// fragments under a SUBSCRIPTIONKEY, desk modules under a CONFIGURATIONKEY, or plain serial
    /// attributes on Modules/Module. The first two return true once their key is found, even if no
    /// module was read. The serial form returns true only when every remaining module carries a
    /// serial, and it may remove modules from xCfg, which is why xCfg is passed by ref.
    /// </summary>
    internal static bool GetSerials(ref XmlNode xCfg, out List<K2ModuleFragment>? SerialsModulesFragments, out string WebInstance, out string WebSubscription, out string Mago4Key, out bool bNFS) {
      bNFS = false;
      SerialsModulesFragments = null;
      WebInstance = string.Empty;
      WebSubscription = string.Empty;
      Mago4Key = string.Empty;

      // A null configuration yields false with every out value left empty.
      if (xCfg != null) {
        var xKey = xCfg.SelectSingleNode("User/Info[@name='SUBSCRIPTIONKEY']");
        if (xKey != null && xKey.Attributes != null) {
          var xAttribute = xKey.Attributes["value"];
          if (xAttribute != null && !string.IsNullOrWhiteSpace(xAttribute.Value))
            WebSubscription = xAttribute.Value;
        }

        // A subscription key takes precedence; the configuration key and serial forms are not
        // examined at all.
        if (!string.IsNullOrWhiteSpace(WebSubscription)) {
          var xInstance = xCfg.SelectSingleNode("User/Info[@name='INSTANCEKEY']");
          if (xInstance != null && xInstance.Attributes != null) {
            var xAttribute = xInstance.Attributes["value"];
            if (xAttribute != null && !string.IsNullOrWhiteSpace(xAttribute.Value))
              WebInstance = xAttribute.Value;
          }

          var xModules = xCfg.SelectNodes("Modules/Fragment");
          if (xModules != null && xModules.Count > 0) {
            foreach (XmlNode xModule in xModules) {
              if (xModule.Attributes != null) {
                var xAttribute = xModule.Attributes["name"];
                if (xAttribute != null && !string.IsNullOrWhiteSpace(xAttribute.Value)) {
                  // The list is created lazily, so it stays null when no fragment has a name, even
                  // though the method still returns true.
                  SerialsModulesFragments ??= [];

                  var xModuleFragment = new K2ModuleFragment();
                  xModuleFragment.name = xAttribute.Value;

                  var xModuleDefault = xModule.Attributes["defaultAllow"];
                  // A missing or unparsable attribute leaves allow unset (null), which downstream
                  // code treats the same as false.
                  if (xModuleDefault != null && bool.TryParse(xModuleDefault.Value, out var bValue))
                    xModuleFragment.allow = bValue;
                  xModuleDefault = xModule.Attributes["defaultDeny"];
                  if (xModuleDefault != null && bool.TryParse(xModuleDefault.Value, out bValue))
                    xModuleFragment.deny = bValue;

                  var xUsers = xModule.SelectNodes("User");
                  if (xUsers != null && xUsers.Count > 0) {
                    foreach (XmlNode xUser in xUsers) { 
                      if (xUser.Attributes != null) {
                        var xUserAttribute = xUser.Attributes["login"];
                        if (xUserAttribute != null && !string.IsNullOrWhiteSpace(xUserAttribute.Value)) {
                          var xModuleUser = new K2ProductUsers();
                          xModuleUser.login = xUserAttribute.Value;

                          xModuleDefault = xUser.Attributes["allow"];
                          if (xModuleDefault != null && bool.TryParse(xModuleDefault.Value, out bValue))
                            xModuleUser.allow = bValue;
                          xModuleDefault = xUser.Attributes["deny"];
                          if (xModuleDefault != null && bool.TryParse(xModuleDefault.Value, out bValue))
                            xModuleUser.deny = bValue;

                          // Enumerable.Append returns a new lazy sequence, so the field is
                          // reassigned for each user. The Range/Select call builds a one-element
                          // sequence holding the first user.
                          if (xModuleFragment.users != null)
                            xModuleFragment.users = xModuleFragment.users.Append(xModuleUser);
                          else
                            xModuleFragment.users = Enumerable.Range(1, 1).Select((index) => { return xModuleUser; });
                        }
                      }
                    }
                  }

                  SerialsModulesFragments.Add(xModuleFragment);
                }
              }
            }
          }
          // The web form returns true as soon as the subscription key is present, whether or not
          // fragments were found.
          return true;
        }

        // Reached only without a subscription key. The desk form reads Modules/Module elements the
        // same way the web form reads fragments.
        var xCode = xCfg.SelectSingleNode("User/Info[@name='CONFIGURATIONKEY']");
        if (xCode != null && xCode.Attributes != null) {
          var xAttribute = xCode.Attributes["value"];
          if (xAttribute != null && !string.IsNullOrWhiteSpace(xAttribute.Value))
            Mago4Key = xAttribute.Value;
        }

        if (!string.IsNullOrWhiteSpace(Mago4Key)) {
          var xModulesV1 = xCfg.SelectNodes("Modules/Module");
          if (xModulesV1 != null && xModulesV1.Count > 0) {
            foreach (XmlNode xModuleV1 in xModulesV1) {
              if (xModuleV1.Attributes != null) {
                var xAttribute = xModuleV1.Attributes["name"];
                if (xAttribute != null && !string.IsNullOrWhiteSpace(xAttribute.Value)) {
                  SerialsModulesFragments ??= [];

                  var xModuleFragment = new K2ModuleFragment();
                  xModuleFragment.name = xAttribute.Value;

                  var xModuleDefault = xModuleV1.Attributes["defaultAllow"];
                  if (xModuleDefault != null && bool.TryParse(xModuleDefault.Value, out var bValue))
                    xModuleFragment.allow = bValue;
                  xModuleDefault = xModuleV1.Attributes["defaultDeny"];
                  if (xModuleDefault != null && bool.TryParse(xModuleDefault.Value, out bValue))
                    xModuleFragment.deny = bValue;

                  var xUsers = xModuleV1.SelectNodes("User");
                  if (xUsers != null && xUsers.Count > 0) {
                    foreach (XmlNode xUser in xUsers) {
                      if (xUser.Attributes != null) {
                        var xModuleAttribute = xUser.Attributes["login"];
                        if (xModuleAttribute != null && !string.IsNullOrWhiteSpace(xModuleAttribute.Value)) { 
                          var xModuleUser = new K2ProductUsers();
                          xModuleUser.login = xModuleAttribute.Value;

                          xModuleDefault = xUser.Attributes["allow"];
                          if (xModuleDefault != null && bool.TryParse(xModuleDefault.Value, out bValue))
                            xModuleUser.allow = bValue;
                          xModuleDefault = xUser.Attributes["deny"];
                          if (xModuleDefault != null && bool.TryParse(xModuleDefault.Value, out bValue))
                            xModuleUser.deny = bValue;

                          if (xModuleFragment.users != null)
                            xModuleFragment.users = xModuleFragment.users.Append(xModuleUser);
                          else 
                            xModuleFragment.users = Enumerable.Range(1, 1).Select((index) => { return xModuleUser; });
                        }
                      }
                    }
                  }

                  SerialsModulesFragments.Add(xModuleFragment);
                }
              }
            }
          }
          return true;
        }

        // Serial form: each NotForSale marker found counts once, sets bNFS and removes that
        // product's regular modules from the XML, so the count check below can tell whether only
        // markers remain.
        short NotForSaleCount = 0;
        if (xCfg.SelectSingleNode("Modules/Module[@name='ResKit2C-Ent.NotForSale' or @name='ResKit2C-Pro.NotForSale']") != null) {
          NotForSaleCount++;
          bNFS = true;
          // Removal changes xCfg itself. The marker modules stay because their names do not match
          // these prefixes.
          var xNFSModules = xCfg.SelectNodes("Modules/Module[starts-with(@name, 'ResKit2C.') or starts-with(@name, 'AccountingPlus.') or starts-with(@name, 'BuyPlus.') or starts-with(@name, 'InventoryPlus.') or starts-with(@name, 'ManufacturePlus.') or starts-with(@name, 'SellPlus.')]");
          if (xNFSModules != null) {
            foreach (XmlNode xNFSModule in xNFSModules) {
              if (xNFSModule.ParentNode != null)
                _ = xNFSModule.ParentNode.RemoveChild(xNFSModule);
            }
          }
        }
        if (xCfg.SelectSingleNode("Modules/Module[@name='Express-Ent.NotForSale' or @name='Express-Pro.NotForSale']") != null) {
          NotForSaleCount++;
          bNFS = true;
          var xNFSModules = xCfg.SelectNodes("Modules/Module[starts-with(@name, 'Express.')]");
          if (xNFSModules != null) {
            foreach (XmlNode xNFSModule in xNFSModules) {
              if (xNFSModule.ParentNode != null)
                _ = xNFSModule.ParentNode.RemoveChild(xNFSModule);
            }
          }
        }
        if (xCfg.SelectSingleNode("Modules/Module[@name='QnR-Ent.NotForSale' or @name='QnR-Pro.NotForSale']") != null) {
          NotForSaleCount++;
          bNFS = true;
          var xNFSModules = xCfg.SelectNodes("Modules/Module[starts-with(@name, 'QnR.')]");
          if (xNFSModules != null) {
            foreach (XmlNode xNFSModule in xNFSModules) {
              if (xNFSModule.ParentNode != null)
                _ = xNFSModule.ParentNode.RemoveChild(xNFSModule);
            }
          }
        }
        if (xCfg.SelectSingleNode("Modules/Module[@name='UPie-Ent.NotForSale' or @name='UPie-Pro.NotForSale']") != null) {
          NotForSaleCount++;
          bNFS = true;
          var xNFSModules = xCfg.SelectNodes("Modules/Module[starts-with(@name, 'UPie.')]");
          if (xNFSModules != null) {
            foreach (XmlNode xNFSModule in xNFSModules) {
              if (xNFSModule.ParentNode != null)
                _ = xNFSModule.ParentNode.RemoveChild(xNFSModule);
            }
          }
        }
        if (xCfg.SelectSingleNode("Modules/Module[@name='TreasuryWeb-Ent.NotForSale' or @name='TreasuryWeb-Pro.NotForSale']") != null) {
          NotForSaleCount++;
          bNFS = true;
          var xNFSModules = xCfg.SelectNodes("Modules/Module[starts-with(@name, 'TreasuryWeb.')]");
          if (xNFSModules != null) {
            foreach (XmlNode xNFSModule in xNFSModules) {
              if (xNFSModule.ParentNode != null)
                _ = xNFSModule.ParentNode.RemoveChild(xNFSModule);
            }
          }
        }

        var xSerials = xCfg.SelectNodes("Modules/Module");
        if (xSerials != null) {
          // Without markers, any module count is accepted. With markers, the remaining modules
          // must be exactly the markers. Example: ResKit2C-Ent.NotForSale with ResKit2C.Core and
          // Express.Tool gives a count of 1, removes ResKit2C.Core and leaves 2 modules, so the
          // serials are not collected and the result is false.
          if ((xSerials.Count > 0 && !bNFS) || (xSerials.Count == NotForSaleCount && bNFS)) {
            foreach (XmlNode xSerial in xSerials) {
              if (xSerial.Attributes != null) {
                var xAttribute = xSerial.Attributes["serial"];
                if (xAttribute != null && !string.IsNullOrWhiteSpace(xAttribute.Value)) {
                  SerialsModulesFragments ??= [];

                  var xModuleFragment = new K2ModuleFragment();
                  xModuleFragment.name = xAttribute.Value;
                  SerialsModulesFragments.Add(xModuleFragment);
                }
              }
            }
            // True only when every remaining module had a non-blank serial, so one module without
            // a serial makes the whole result false.
            if (SerialsModulesFragments != null)
              return SerialsModulesFragments.Count == xSerials.Count;
          }
        }
      }
      return false;
    }
    /// <summary>
    /// Assigns the given serials to the configuration, but only those whose ConfigurationGUID is
    /// still null or empty, so serials already owned by another configuration are left alone. The
    /// serials also get a ping stamp. Errors are logged and not reported to the caller.
    /// </summary>
    internal static void UpdateSerials(string ConfigurationCode, DateTime TBModified, List<K2ModuleFragment>? Serials, SqlConnection aSQLConn, ILogger? Logger) {
      if (Serials != null && Serials.Count > 0) {
        var querystr = "UPDATE [dbo].[EB_Serials] SET [ConfigurationGUID]='" + ConfigurationCode.Replace("'", "''") + "', [PingDate]='" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', [TBModified]='" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', [TBModifiedID]=-1 WHERE ISNULL([ConfigurationGUID],'')='' AND [Serial] IN (";
        var Separator = true;
        foreach (var xModule in Serials) {
          if (xModule.name == null)
            continue;
          if (!Separator)
            querystr += ",";
          else
            Separator = false;
          querystr += "'" + xModule.name.Replace("'", "''") + "'";
        }
        querystr += ")";
        try {
          SqlCommand updateCommand = new(querystr, aSQLConn);
          _ = updateCommand.ExecuteNonQuery();
        } catch (Exception E) {
          _ = K2ServiceLog.LogException(null, Logger, "K2Configuration", "UpdateSerials", E);
        }
      }
    }
    /// <summary>
    /// Stamps the ping date on those of the given serials that belong to ConfigurationID. Returns
    /// true only when the number of updated rows equals the list count; for example, with 3 serials
    /// of which 2 belong, 2 ≠ 3 gives false. An empty or null list also returns false.
    /// </summary>
    internal static bool PingSerials(string ConfigurationID, DateTime TBModified, List<K2ModuleFragment>? Serials, SqlConnection aSQLConn, ILogger? Logger) {
      if (Serials != null && Serials.Count > 0) {
        var querystr = "UPDATE [EB_Serials] SET [PingDate]='" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', [TBModified]='" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', [TBModifiedID]=-1 WHERE [ConfigurationGUID]='" + ConfigurationID.Replace("'", "''") + "' AND [Serial] IN (";
        var Separator = true;
        foreach (var xModule in Serials) {
          if (xModule.name == null)
            continue;
          if (!Separator)
            querystr += ",";
          else
            Separator = false;
          querystr += "'" + xModule.name.Replace("'", "''") + "'";
        }
        querystr += ")";
        try {
          SqlCommand updateCommand = new(querystr, aSQLConn);
          return updateCommand.ExecuteNonQuery() == Serials.Count;
        } catch (Exception E) {
          _ = K2ServiceLog.LogException(null, Logger, "K2Configuration", "PingSerials", E);
          return false;
        }
      } else
        return false;
    }
    /// <summary>
    /// Rebuilds the Modules element of xCfg and the caller's Modules list from the configuration's
    /// active desk modules, using mark-and-sweep: with bAddModules, every existing entry is first
    /// marked for deletion and only entries confirmed by the database survive. Option modules drawn
    /// from the dealer's other configurations can be added or checked. A final pass sets BadOptions
    /// or BadVersion and returns at the first offending module.
    /// </summary>
    internal static void FillDeskModules(string ConfigurationCode, bool bAddModules, bool bAddOptions, bool bCheckOptions, out bool BadOptions, string Version, DateTime MaxVersionRelease, out bool BadVersion, ref XmlNode xCfg, ref List<K2ModuleFragment>? Modules, SqlConnection aSQLConn, ILogger? Logger) {
      BadOptions = BadVersion = false;

      // The mark step runs only when modules are rebuilt. Entries the database no longer confirms
      // keep the mark and are removed in the final pass.
      if (Modules != null) {
        if (bAddModules) {
          foreach (var Module in Modules)
            Module.m_ToBeDeleted = true;
        }
      }

      // A missing Modules element is created so the rebuild always has a parent to fill.
      var xModules = xCfg.SelectSingleNode("Modules");
      if (xModules == null && xCfg.OwnerDocument != null) {
        xModules = xCfg.OwnerDocument.CreateElement("Modules");
        _ = xCfg.AppendChild(xModules);
      }

      if (xModules != null) {
        if (bAddModules) {
          // RemoveAll drops every child and attribute of Modules, so the XML holds only what the
          // database confirms below.
          xModules.RemoveAll();
          var querystr = "SELECT [DeskModule], [MaxUsers], [DefaultAllow], [DefaultDeny] FROM [EB_ConfigurationsDeskModules] WHERE [ConfigurationGUID]='" + ConfigurationCode.Replace("'", "''") + "' AND ISNULL([DisableDate], '17991231')='17991231'";

          SqlDataReader? rdr = null;
          try {
            SqlCommand selectCommand = new(querystr, aSQLConn);
            rdr = selectCommand.ExecuteReader();

            while (rdr.Read()) {
              var Name = string.Empty;
              if (!rdr.IsDBNull(0) && xCfg.OwnerDocument != null) {
                Name = rdr.GetString(0);
                if (!string.IsNullOrWhiteSpace(Name)) {
                  var xModule = xCfg.OwnerDocument.CreateElement("Module");
                  _ = xModules.AppendChild(xModule);
                  var xModuleName = xCfg.OwnerDocument.CreateAttribute("name");
                  xModuleName.Value = Name;
                  _ = xModule.Attributes?.Append(xModuleName);

                  // Names are compared case-insensitively and the first match wins. A confirmed
                  // entry is cleared of both the option flag and the deletion mark.
                  K2ModuleFragment? FoundModule = null;
                  if (Modules != null) {
                    foreach (var Module in Modules) {
                      if (string.Compare(Module.name, Name, true) == 0) {
                        Module.option = false;
                        Module.m_ToBeDeleted = false;
                        FoundModule = Module;
                        break;
                      }
                    }
                  }

                  bool? bDefaultAllow = null;
                  bool? bDefaultDeny = null;

                  // maxUsers, the allow/deny defaults and the user list are written only for
                  // modules with a non-zero MaxUsers. Modules with 0 or NULL get just their name,
                  // and any matching entry keeps its existing flags and users.
                  if (!rdr.IsDBNull(1)) {
                    var MaxUsers = rdr.GetInt16(1);
                    if (MaxUsers != 0) {
                      var xModuleMaxUsers = xCfg.OwnerDocument.CreateAttribute("maxUsers");
                      xModuleMaxUsers.Value = MaxUsers.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
                      _ = xModule.Attributes?.Append(xModuleMaxUsers);

                      // When the caller already had this module, its own choices win over the
                      // database defaults, and allow takes precedence over deny, so at most one of
                      // the two attributes is written.
                      if (FoundModule != null) {
                        if (FoundModule.allow == true) {
                          var xModuleAllow = xCfg.OwnerDocument.CreateAttribute("defaultAllow");
                          xModuleAllow.Value = bool.TrueString;
                          _ = xModule.Attributes?.Append(xModuleAllow);
                        } else if (FoundModule.deny == true) {
                          var xModuleDeny = xCfg.OwnerDocument.CreateAttribute("defaultDeny");
                          xModuleDeny.Value = bool.TrueString;
                          _ = xModule.Attributes?.Append(xModuleDeny);
                        }

                        if (FoundModule.users != null) {
                          foreach (var User in FoundModule.users) {
                            var xUser = xCfg.OwnerDocument.CreateElement("User");
                            _ = xModule.AppendChild(xUser);
                            var xUserName = xCfg.OwnerDocument.CreateAttribute("login");
                            xUserName.Value = User.login;
                            _ = xUser.Attributes?.Append(xUserName);
                            if (User.allow == true) {
                              var xUserAllow = xCfg.OwnerDocument.CreateAttribute("allow");
                              xUserAllow.Value = bool.TrueString;
                              _ = xUser.Attributes?.Append(xUserAllow);
                            } else if (User.deny == true) {
                              var xUserDeny = xCfg.OwnerDocument.CreateAttribute("deny");
                              xUserDeny.Value = bool.TrueString;
                              _ = xUser.Attributes?.Append(xUserDeny);
                            }
                          }
                        }
                      } else {
                        // Without a caller entry, the database defaults apply. DefaultDeny is
                        // considered only when DefaultAllow is not "1", which keeps the two
                        // mutually exclusive.
                        if (!rdr.IsDBNull(2)) {
                          if (rdr.GetString(2) == "1") {
                            bDefaultAllow = true;
                            var xModuleAllow = xCfg.OwnerDocument.CreateAttribute("defaultAllow");
                            xModuleAllow.Value = bool.TrueString;
                            _ = xModule.Attributes?.Append(xModuleAllow);
                          } else
                            bDefaultAllow = false;
                        }
                        if (!rdr.IsDBNull(3)) {
                          if (!bDefaultAllow.HasValue || !bDefaultAllow.Value) {
                            if (rdr.GetString(3) == "1") {
                              bDefaultDeny = true;
                              var xModuleDeny = xCfg.OwnerDocument.CreateAttribute("defaultDeny");
                              xModuleDeny.Value = bool.TrueString;
                              _ = xModule.Attributes?.Append(xModuleDeny);
                            } else
                              bDefaultDeny = false;
                          } else
                            bDefaultDeny = false;
                        }
                      }
                    }
                  }

                  // New entries carry the database defaults, which stay null for unlimited modules
                  // because those defaults are not read for them.
                  if (FoundModule == null) {
                    Modules ??= [];

                    var AddModule = new K2ModuleFragment();
                    AddModule.name = Name;
                    AddModule.allow = bDefaultAllow;
                    AddModule.deny = bDefaultDeny;
                    AddModule.option = false;
                    AddModule.m_ToBeDeleted = false;
                    Modules.Add(AddModule);
                  }
                }
              }
            }
          } catch (Exception E) {
            _ = K2ServiceLog.LogException(null, Logger, "K2Configuration", "FillDeskModules", E);
          }
          if (rdr != null && !rdr.IsClosed)
            rdr.Close();
        }

        // Options are looked up when they are to be added or only checked.
        if (bAddOptions || bCheckOptions) {
          // Finds modules of non-NFS configurations that share this NFS configuration's non-empty
          // desk dealer, limited to products that are neither server nor NFS modules and not
          // already in the NFS configuration.
          var querystr2 = "SELECT DISTINCT CfgMod.[DeskModule] FROM [EB_Configurations] NfsCfg INNER JOIN [EB_Configurations] Cfg ON NfsCfg.[DeskDealer]=Cfg.[DeskDealer] AND Cfg.NFS='0' INNER JOIN [EB_ConfigurationsDeskModules] CfgMod ON CfgMod.[ConfigurationGUID]=Cfg.[ConfigurationGUID] INNER JOIN [EB_ProductsModules] PrdMod ON PrdMod.[MAModule]=CfgMod.[DeskModule] WHERE NfsCfg.[ConfigurationGUID]='" + ConfigurationCode.Replace("'", "''") + "' AND NfsCfg.[NFS]='1' AND NfsCfg.[DeskDealer]!='' AND PrdMod.[IsServer]='0' AND PrdMod.[IsNFS]='0' AND CfgMod.[DeskModule] NOT IN (SELECT NfsMod.[DeskModule] FROM [EB_ConfigurationsDeskModules] NfsMod WHERE NfsMod.ConfigurationGUID=NfsCfg.[ConfigurationGUID])";

          SqlDataReader? rdr2 = null;
          try {
            SqlCommand selectCommand2 = new(querystr2, aSQLConn);
            rdr2 = selectCommand2.ExecuteReader();

            while (rdr2.Read()) {
              var Module2Name = string.Empty;
              if (!rdr2.IsDBNull(0) && xCfg.OwnerDocument != null) {
                Module2Name = rdr2.GetString(0);
                if (!string.IsNullOrWhiteSpace(Module2Name)) {
                  K2ModuleFragment? FoundModule = null;
                  if (Modules != null) {
                    foreach (var Module in Modules) {
                      // An existing entry is re-flagged as an option and kept, so it skips the
                      // NOTFORSALE and version checks below.
                      if (string.Compare(Module.name, Module2Name, true) == 0) {
                        Module.option = true;
                        Module.m_ToBeDeleted = false;
                        FoundModule = Module;
                        break;
                      }
                    }
                  }

                  if (bAddModules && FoundModule != null | bAddOptions) {
                    var xModule = xCfg.OwnerDocument.CreateElement("Module");
                    _ = xModules.AppendChild(xModule);
                    var xModuleName = xCfg.OwnerDocument.CreateAttribute("name");
                    xModuleName.Value = Module2Name;
                    _ = xModule.Attributes?.Append(xModuleName);
                    var xModuleOption = xCfg.OwnerDocument.CreateAttribute("option");
                    xModuleOption.Value = bool.TrueString;
                    _ = xModule.Attributes?.Append(xModuleOption);

                    if (FoundModule == null) {
                      Modules ??= [];

                      var AddModule = new K2ModuleFragment();
                      AddModule.name = Module2Name;
                      AddModule.option = true;
                      AddModule.m_ToBeDeleted = false;
                      Modules.Add(AddModule);
                    }
                  }
                }
              }
            }
          } catch (Exception E) {
            _ = K2ServiceLog.LogException(null, Logger, "K2Configuration", "FillDeskModules", E);
          }
          if (rdr2 != null && !rdr2.IsClosed)
            rdr2.Close();
        }
      }

      // Sweep: marked entries are removed, option entries are skipped, and the remaining ones are
      // checked.
      if (Modules != null) {
        // AsEnumerable forces the LINQ Reverse, which iterates a buffered copy, so removing
        // entries from the list inside the loop does not disturb the iteration.
        foreach (var Module in Modules.AsEnumerable().Reverse()) {
          if (Module.m_ToBeDeleted)
            _ = Modules.Remove(Module);
          else if (Module.name != null) {
            if (Module.option == true)
              continue;

            // In check mode, every non-option module must end in NOTFORSALE (any case); the first
            // one that does not sets BadOptions and ends the method, leaving the remaining entries
            // unswept.
            if (bCheckOptions) {
              if (!Module.name.EndsWith("NOTFORSALE", StringComparison.InvariantCultureIgnoreCase)) {
                BadOptions = true;
                return;
              }
            }

            var MaxVersionModuleRelease = DateTime.MinValue;
            // The module's release date is looked up for the client version prefixed with "4 ". A
            // blank Version skips the lookup and leaves the release at MinValue.
            if (!string.IsNullOrWhiteSpace(Version)) {
              bool FoundVersion = false;
              var querystr3 = "SELECT PVer.[ReleaseDate] FROM [EB_ProductsVersions] PVer INNER JOIN [EB_ProductsModules] PMod ON PMod.[Code]=PVer.[Code] AND PMod.[MAModule]='" + Module.name.Replace("'", "''") + "' WHERE PVer.[Version]='4 " + Version.Replace("'", "''") + "'";
              var selectCommand3 = new SqlCommand(querystr3, aSQLConn);
              try {
                using var rdr3 = selectCommand3.ExecuteReader();
                if (rdr3.Read()) {
                  MaxVersionModuleRelease = rdr3.GetDateTime(0);
                  FoundVersion = true;
                }
                // The reader must be closed before the insert can run on the same connection.
                rdr3.Close();

                // An unknown version is registered with today's date. The invariant "d" format
                // gives MM/dd/yyyy, which CONVERT style 101 reads back. If the insert does not
                // affect exactly one row, the release falls back to MinValue.
                if (!FoundVersion) {
                  MaxVersionModuleRelease = DateTime.Now;
                  var querystr4 = "INSERT INTO EB_ProductsVersions (Code,Version,ReleaseDate) VALUES ((SELECT TOP 1 PMod.[Code] FROM [EB_ProductsModules] PMod WHERE PMod.[MAModule]='" + Module.name.Replace("'", "''") + "'), '4 " + Version.Replace("'", "''") + "', CONVERT(datetime,'" + MaxVersionModuleRelease.ToString("d", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "',101))";
                  var insertCommand4 = new SqlCommand(querystr4, aSQLConn);
                  if (insertCommand4.ExecuteNonQuery() != 1)
                    MaxVersionModuleRelease = DateTime.MinValue;
                }
              } catch (Exception E) {
                _ = K2ServiceLog.LogException(null, Logger, "K2Configuration", "FillDeskModules", E);

                // A lookup error fails the version check only when the configuration has a release
                // limit; otherwise it is logged and ignored.
                if (MaxVersionRelease != DateTime.MinValue) {
                  BadVersion = true;
                  return;
                }
              }
            }

            // With a limit, BadVersion is set when no version was given, no release date is known,
            // or the module was released after the limit. Example: limit on day D and module
            // version released on day D+1 gives BadVersion; released on day D passes.
            if (MaxVersionRelease > DateTime.MinValue) {
              if (string.IsNullOrWhiteSpace(Version) || MaxVersionModuleRelease == DateTime.MinValue || MaxVersionModuleRelease > MaxVersionRelease) {
                BadVersion = true;
                return;
              }
            }
          }
        }
      }
    }
    /// <summary>
    /// The web counterpart of FillDeskModules. It rebuilds Fragment elements from the
    /// configuration's active web fragments, draws options from configurations sharing the web
    /// dealer, and checks versions prefixed with "W ". The mark-and-sweep, precedence and
    /// early-return rules are the same.
    /// </summary>
    internal static void FillWebFragments(string ConfigurationCode, bool bAddFragments, bool bAddOptions, bool bCheckOptions, out bool BadOptions, string Version, DateTime MaxVersionRelease, out bool BadVersion, ref XmlNode xCfg, ref List<K2ModuleFragment>? Fragments, SqlConnection aSQLConn, ILogger? Logger) {
      BadOptions = BadVersion = false;

      if (Fragments != null) {
        if (bAddFragments) {
          foreach (var Fragment in Fragments)
            Fragment.m_ToBeDeleted = true;
        }
      }

      var xModules = xCfg.SelectSingleNode("Modules");
      if (xModules == null && xCfg.OwnerDocument != null) {
        xModules = xCfg.OwnerDocument.CreateElement("Modules");
        _ = xCfg.AppendChild(xModules);
      }

      if (xModules != null) {
        if (bAddFragments) {
          // Clears Modules completely before the fragments confirmed by the database are appended.
          xModules.RemoveAll();
          var querystr = "SELECT [WebFragment], [MaxUsers], [DefaultAllow], [DefaultDeny] FROM [EB_ConfigurationsWebFragments] WHERE [ConfigurationGUID]='" + ConfigurationCode.Replace("'", "''") + "' AND ISNULL([DisableDate], '17991231')='17991231'";

          SqlDataReader? rdr = null;
          try {
            SqlCommand selectCommand = new(querystr, aSQLConn);
            rdr = selectCommand.ExecuteReader();

            while (rdr.Read()) {
              var Name = string.Empty;
              if (!rdr.IsDBNull(0) && xCfg.OwnerDocument != null) {
                Name = rdr.GetString(0);
                if (!string.IsNullOrWhiteSpace(Name)) {
                  var xModule = xCfg.OwnerDocument.CreateElement("Fragment");
                  _ = xModules.AppendChild(xModule);
                  var xModuleName = xCfg.OwnerDocument.CreateAttribute("name");
                  xModuleName.Value = Name;
                  _ = xModule.Attributes?.Append(xModuleName);

                  K2ModuleFragment? FoundFragment = null;
                  if (Fragments != null) {
                    foreach (var Fragment in Fragments) {
                      if (string.Compare(Fragment.name, Name, true) == 0) {
                        Fragment.option = false;
                        Fragment.m_ToBeDeleted = false;
                        FoundFragment = Fragment;
                        break;
                      }
                    }
                  }

                  bool? bDefaultAllow = null;
                  bool? bDefaultDeny = null;

                  if (!rdr.IsDBNull(1)) {
                    var MaxUsers = rdr.GetInt16(1);
                    if (MaxUsers != 0) { 
                      var xModuleMaxUsers = xCfg.OwnerDocument.CreateAttribute("maxUsers");
                      xModuleMaxUsers.Value = MaxUsers.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
                      _ = xModule.Attributes?.Append(xModuleMaxUsers);

                      // A caller-supplied fragment keeps its own allow/deny choice and users, with
                      // allow before deny.
                      if (FoundFragment != null) {
                        if (FoundFragment.allow == true) {
                          var xModuleAllow = xCfg.OwnerDocument.CreateAttribute("defaultAllow");
                          xModuleAllow.Value = bool.TrueString;
                          _ = xModule.Attributes?.Append(xModuleAllow);
                        } else if (FoundFragment.deny == true) {
                          var xModuleDeny = xCfg.OwnerDocument.CreateAttribute("defaultDeny");
                          xModuleDeny.Value = bool.TrueString;
                          _ = xModule.Attributes?.Append(xModuleDeny);
                        }

                        if (FoundFragment.users != null) {
                          foreach (var User in FoundFragment.users) {
                            var xUser = xCfg.OwnerDocument.CreateElement("User");
                            _ = xModule.AppendChild(xUser);
                            var xUserName = xCfg.OwnerDocument.CreateAttribute("login");
                            xUserName.Value = User.login;
                            _ = xUser.Attributes?.Append(xUserName);
                            if (User.allow == true) {
                              var xUserAllow = xCfg.OwnerDocument.CreateAttribute("allow");
                              xUserAllow.Value = bool.TrueString;
                              _ = xUser.Attributes?.Append(xUserAllow);
                            } else if (User.deny == true) {
                              var xUserDeny = xCfg.OwnerDocument.CreateAttribute("deny");
                              xUserDeny.Value = bool.TrueString;
                              _ = xUser.Attributes?.Append(xUserDeny);
                            }
                          }
                        }
                      } else {
                        if (!rdr.IsDBNull(2)) {
                          if (rdr.GetString(2) == "1") {
                            bDefaultAllow = true;
                            var xModuleAllow = xCfg.OwnerDocument.CreateAttribute("defaultAllow");
                            xModuleAllow.Value = bool.TrueString;
                            _ = xModule.Attributes?.Append(xModuleAllow);
                          } else
                            bDefaultAllow = false;
                        }
                        if (!rdr.IsDBNull(3)) {
                          // Equivalent to the desk test: DefaultDeny counts only when DefaultAllow
                          // is not true.
                          if (!(bDefaultAllow.HasValue && bDefaultAllow.Value)) {
                            if (rdr.GetString(3) == "1") {
                              bDefaultDeny = true;
                              var xModuleDeny = xCfg.OwnerDocument.CreateAttribute("defaultDeny");
                              xModuleDeny.Value = bool.TrueString;
                              _ = xModule.Attributes?.Append(xModuleDeny);
                            } else
                              bDefaultDeny = false;
                          } else
                            bDefaultDeny = false;
                        }
                      }
                    }
                  }

                  if (FoundFragment == null) {
                    Fragments ??= [];

                    var AddFragment = new K2ModuleFragment();
                    AddFragment.name = Name;
                    AddFragment.allow = bDefaultAllow;
                    AddFragment.deny = bDefaultDeny;
                    AddFragment.option = false;
                    AddFragment.m_ToBeDeleted = false;
                    Fragments.Add(AddFragment);
                  }
                }
              }
            }
          } catch (Exception E) {
            _ = K2ServiceLog.LogException(null, Logger, "K2Configuration", "FillWebFragments", E);
          }
          if (rdr != null && !rdr.IsClosed)
            rdr.Close();
        }

        if (bAddOptions || bCheckOptions) {
          // Same option rule as for desk modules, joined through WebDealer and the web fragment
          // table.
          var querystr2 = "SELECT DISTINCT CfgFrag.[WebFragment] FROM [EB_Configurations] NfsCfg INNER JOIN [EB_Configurations] Cfg ON NfsCfg.[WebDealer]=Cfg.[WebDealer] AND Cfg.NFS='0' INNER JOIN [EB_ConfigurationsWebFragments] CfgFrag ON CfgFrag.[ConfigurationGUID]=Cfg.[ConfigurationGUID] INNER JOIN [EB_ProductsModules] PrdMod ON PrdMod.[MAModule]=CfgFrag.[WebFragment] WHERE NfsCfg.[ConfigurationGUID]='" + ConfigurationCode.Replace("'", "''") + "' AND NfsCfg.[NFS]='1' AND NfsCfg.[WebDealer]!='' AND PrdMod.[IsServer]='0' AND PrdMod.[IsNFS]='0' AND CfgFrag.[WebFragment] NOT IN (SELECT NfsFrag.[WebFragment] FROM [EB_ConfigurationsWebFragments] NfsFrag WHERE NfsFrag.ConfigurationGUID=NfsCfg.[ConfigurationGUID])";

          SqlDataReader? rdr2 = null;
          try {
            SqlCommand selectCommand2 = new(querystr2, aSQLConn);
            rdr2 = selectCommand2.ExecuteReader();

            while (rdr2.Read()) {
              var Fragment2Name = string.Empty;
              if (!rdr2.IsDBNull(0) && xCfg.OwnerDocument != null) {
                Fragment2Name = rdr2.GetString(0);
                if (!string.IsNullOrWhiteSpace(Fragment2Name)) {
                  K2ModuleFragment? FoundFragment = null;
                  if (Fragments != null) {
                    foreach (var Fragment in Fragments) {
                      if (string.Compare(Fragment.name, Fragment2Name, true) == 0) {
                        Fragment.option = true;
                        Fragment.m_ToBeDeleted = false;
                        FoundFragment = Fragment;
                        break;
                      }
                    }
                  }

                  if (bAddFragments && FoundFragment != null | bAddOptions) {
                    var xModule = xCfg.OwnerDocument.CreateElement("Fragment");
                    _ = xModules.AppendChild(xModule);
                    var xModuleName = xCfg.OwnerDocument.CreateAttribute("name");
                    xModuleName.Value = Fragment2Name;
                    _ = xModule.Attributes?.Append(xModuleName);
                    var xModuleOption = xCfg.OwnerDocument.CreateAttribute("option");
                    xModuleOption.Value = bool.TrueString;
                    _ = xModule.Attributes?.Append(xModuleOption);

                    if (FoundFragment == null) {
                      Fragments ??= [];

                      var AddFragment = new K2ModuleFragment();
                      AddFragment.name = Fragment2Name;
                      AddFragment.option = true;
                      AddFragment.m_ToBeDeleted = false;
                      Fragments.Add(AddFragment);
                    }
                  }
                }
              }
            }
          } catch (Exception E) {
            _ = K2ServiceLog.LogException(null, Logger, "K2Configuration", "FillWebFragments", E);
          }
          if (rdr2 != null && !rdr2.IsClosed)
            rdr2.Close();
        }
      }

      if (Fragments != null) {
        // Iterates a reversed buffered copy so entries can be removed from the list during the
        // loop.
        foreach (var Fragment in Fragments.AsEnumerable().Reverse()) {
          if (Fragment.m_ToBeDeleted)
            _ = Fragments.Remove(Fragment);
          else if (Fragment.name != null) {
            if (Fragment.option == true)
              continue;

            if (bCheckOptions) {
              if (!Fragment.name.EndsWith("NOTFORSALE", StringComparison.InvariantCultureIgnoreCase)) {
                BadOptions = true;
                return;
              }
            }

            var MaxVersionModuleRelease = DateTime.MinValue;
            if (!string.IsNullOrWhiteSpace(Version)) {
              bool FoundVersion = false;
              // Web versions use the "W " prefix, so desk and web releases of the same product are
              // kept apart.
              var querystr3 = "SELECT PVer.[ReleaseDate] FROM [EB_ProductsVersions] PVer INNER JOIN [EB_ProductsModules] PMod ON PMod.[Code]=PVer.[Code] AND PMod.[MAModule]='" + Fragment.name.Replace("'", "''") + "' WHERE PVer.[Version]='W " + Version.Replace("'", "''") + "'";
              var selectCommand3 = new SqlCommand(querystr3, aSQLConn);
              try {
                using var rdr3 = selectCommand3.ExecuteReader();
                if (rdr3.Read()) {
                  MaxVersionModuleRelease = rdr3.GetDateTime(0);
                  FoundVersion = true;
                }
                rdr3.Close();

                if (!FoundVersion) {
                  MaxVersionModuleRelease = DateTime.Now;
                  var querystr4 = "INSERT INTO EB_ProductsVersions (Code,Version,ReleaseDate) VALUES ((SELECT TOP 1 PMod.[Code] FROM [EB_ProductsModules] PMod WHERE PMod.[MAModule]='" + Fragment.name.Replace("'", "''") + "'), 'W " + Version.Replace("'", "''") + "', CONVERT(datetime,'" + MaxVersionModuleRelease.ToString("d", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "',101))";
                  var insertCommand4 = new SqlCommand(querystr4, aSQLConn);
                  if (insertCommand4.ExecuteNonQuery() != 1)
                    MaxVersionModuleRelease = DateTime.MinValue;
                }
              } catch (Exception E) {
                _ = K2ServiceLog.LogException(null, Logger, "K2Configuration", "FillWebFragments", E);

                if (MaxVersionRelease != DateTime.MinValue) {
                  BadVersion = true;
                  return;
                }
              }
            }

            // Same limit rule as for desk modules: a missing version, an unknown release or a
            // release after the limit sets BadVersion.
            if (MaxVersionRelease > DateTime.MinValue) {
              if (string.IsNullOrWhiteSpace(Version) || MaxVersionModuleRelease == DateTime.MinValue || MaxVersionModuleRelease > MaxVersionRelease) {
                BadVersion = true;
                return;
              }
            }
          }
        }
      }
    }
    /// <summary>
    /// Writes the fragment list back: stamps the ping date on the configuration's active fragment
    /// rows, stores each fragment's allow/deny flag, and with bUpdateUsers replaces all user rows
    /// of the configuration. Returns true only when the ping update touched exactly as many rows as
    /// fragments were listed; an empty list returns false.
    /// </summary>
    internal static bool PingWebFragments(string ConfigurationCode, bool bNFS, bool bUpdateUsers, DateTime TBModified, List<K2ModuleFragment>? Fragments, SqlConnection aSQLConn, ILogger? Logger) {
      if (Fragments != null && Fragments.Count > 0) {
        string[]? querystr_users = null;
        // User rows are replaced wholesale: the first statement deletes all existing user rows of
        // the configuration, and inserts follow for each listed user.
        if (bUpdateUsers)
          querystr_users = ["DELETE FROM [EB_ConfigurationsUsers] WHERE [ConfigurationGUID]='" + ConfigurationCode.Replace("'", "''") + "'"];

        bool UpdatedByDefaultAllow = false;
        var querystr_update_defaultAllow = "UPDATE [EB_ConfigurationsWebFragments] SET [DefaultAllow]='1', [DefaultDeny]='0' WHERE [ConfigurationGUID]='" + ConfigurationCode.Replace("'", "''") + "' AND ISNULL(DisableDate, '17991231')='17991231' AND [MaxUsers]<>0 AND [WebFragment] IN (";
        bool UpdatedByDefaultDeny = false;
        var querystr_update_defaultDeny = "UPDATE [EB_ConfigurationsWebFragments] SET [DefaultAllow]='0', [DefaultDeny]='1' WHERE [ConfigurationGUID]='" + ConfigurationCode.Replace("'", "''") + "' AND ISNULL(DisableDate, '17991231')='17991231' AND [MaxUsers]<>0 AND [WebFragment] IN (";
        var querystr_update = "UPDATE [EB_ConfigurationsWebFragments] SET [PingDate]='" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', [TBModified]='" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', [TBModifiedID]=-1 WHERE [ConfigurationGUID]='" + ConfigurationCode.Replace("'", "''") + "' AND ISNULL(DisableDate, '17991231')='17991231' AND [WebFragment] IN (";
        bool SeparatorUpdate = true;
        bool SeparatorAllow = true;
        bool SeparatorDeny = true;
        short CountUpdate = 0;

        foreach (var Fragment in Fragments) {
          if (Fragment.name != null) {
            // In NFS configurations, option fragments are not stamped or counted, since they come
            // from other configurations.
            if (bNFS) {
              if (Fragment.option == true)
                continue;
            }

            if (!SeparatorUpdate)
              querystr_update += ",";
            else
              SeparatorUpdate = false;
            querystr_update += "'" + Fragment.name.Replace("'", "''") + "'";
            // CountUpdate counts only the names placed in the ping list and is the expected row
            // count checked at the end.
            CountUpdate++;

            if (Fragment.allow == true) {
              if (!SeparatorAllow)
                querystr_update_defaultAllow += ",";
              else
                SeparatorAllow = false;
              querystr_update_defaultAllow += "'" + Fragment.name.Replace("'", "''") + "'";
              UpdatedByDefaultAllow = true;
            }
            if (Fragment.deny == true) { 
              if (!SeparatorDeny)
                querystr_update_defaultDeny += ",";
              else
                SeparatorDeny = false;
              querystr_update_defaultDeny += "'" + Fragment.name.Replace("'", "''") + "'";
              UpdatedByDefaultDeny = true;
            }

            if (Fragment.users != null && querystr_users != null)  {

              foreach (var User in Fragment.users) {
                if (!string.IsNullOrWhiteSpace(User.login)) {
                  // Grows the statement array by one for each user with a login; users without a
                  // login are skipped.
                  Array.Resize(ref querystr_users, querystr_users.Length + 1);
                  querystr_users[querystr_users.Length - 1] = "INSERT INTO [EB_ConfigurationsUsers] ([ConfigurationGUID], [Product], [Login], [IsAllow], [IsDeny], [TBCreated], [TBModified], [TBCreatedID], [TBModifiedID]) VALUES('" + ConfigurationCode.Replace("'", "''") + "', '" + Fragment.name.Replace("'", "''") + "', '" + User.login.Replace("'", "''") + "', '" + ((User.allow == true) ? "1" : "0") + "', '" + ((User.deny == true) ? "1" : "0") + "', '" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', '" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', -1, -1)";
                }
              }
            }
          }
        }
        querystr_update += ")";
        querystr_update_defaultAllow += ")";
        querystr_update_defaultDeny += ")";

        try {
          // Statements run one at a time on the connection. An exception stops the remaining user
          // statements but is only logged, and the ping updates still run.
          if (bUpdateUsers && querystr_users != null) {
            foreach (var queryuser in querystr_users) {
              var updateCommand = new SqlCommand(queryuser, aSQLConn);
              _ = updateCommand.ExecuteNonQuery();
            }
          }
        } catch (Exception E) {
          _ = K2ServiceLog.LogException(null, Logger, "K2Configuration", "PingWebFragments", E);
        }

        try {
          // Deny runs before allow, so a fragment flagged both ways ends with allow set, matching
          // the allow-first precedence used when filling.
          if (UpdatedByDefaultDeny) {
            var updateCommand = new SqlCommand(querystr_update_defaultDeny, aSQLConn);
            _ = updateCommand.ExecuteNonQuery();
          }
          if (UpdatedByDefaultAllow) {
            var updateCommand = new SqlCommand(querystr_update_defaultAllow, aSQLConn);
            _ = updateCommand.ExecuteNonQuery();
          }

          var updateCommand2 = new SqlCommand(querystr_update, aSQLConn);
          // Example: 4 fragments listed but only 3 active rows found gives 3 ≠ 4, so the result is
          // false although the 3 rows were stamped.
          return updateCommand2.ExecuteNonQuery() == CountUpdate;
        } catch (Exception E) {
          _ = K2ServiceLog.LogException(null, Logger, "K2Configuration", "PingWebFragments", E);
          return false;
        }
      } else
        return false;
    }
    /// <summary>
    /// The desk counterpart of PingWebFragments, writing to the desk modules table with the same
    /// option skipping, user replacement, deny-then-allow order and row-count result.
    /// </summary>
    internal static bool PingDeskModules(string ConfigurationCode, bool bNFS, bool bUpdateUsers, DateTime TBModified, List<K2ModuleFragment>? Modules, SqlConnection aSQLConn, ILogger? Logger) {
      if (Modules != null && Modules.Count > 0) {
        string[]? querystr_users = null;
        if (bUpdateUsers)
          querystr_users = ["DELETE FROM [EB_ConfigurationsUsers] WHERE [ConfigurationGUID]='" + ConfigurationCode.Replace("'", "''") + "'"];

        bool UpdatedByDefaultAllow = false;
        var querystr_update_defaultAllow = "UPDATE [EB_ConfigurationsDeskModules] SET [DefaultAllow]='1', [DefaultDeny]='0' WHERE [ConfigurationGUID]='" + ConfigurationCode.Replace("'", "''") + "' AND ISNULL(DisableDate, '17991231')='17991231' AND [MaxUsers]<>0 AND [DeskModule] IN (";
        bool UpdatedByDefaultDeny = false;
        var querystr_update_defaultDeny = "UPDATE [EB_ConfigurationsDeskModules] SET [DefaultAllow]='0', [DefaultDeny]='1' WHERE [ConfigurationGUID]='" + ConfigurationCode.Replace("'", "''") + "' AND ISNULL(DisableDate, '17991231')='17991231' AND [MaxUsers]<>0 AND [DeskModule] IN (";
        var querystr_update = "UPDATE [EB_ConfigurationsDeskModules] SET [PingDate]='" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', [TBModified]='" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', [TBModifiedID]=-1 WHERE [ConfigurationGUID]='" + ConfigurationCode.Replace("'", "''") + "' AND ISNULL(DisableDate, '17991231')='17991231' AND [DeskModule] IN (";
        bool SeparatorUpdate = true;
        bool SeparatorAllow = true;
        bool SeparatorDeny = true;
        short CountUpdate = 0;

        foreach (var Module in Modules) {
          if (Module.name != null) {
            if (bNFS) {
              // NFS option modules are left out of both the ping list and the expected count.
              if (Module.option == true)
                continue;
            }

            if (!SeparatorUpdate)
              querystr_update += ",";
            else
              SeparatorUpdate = false;
            querystr_update += "'" + Module.name.Replace("'", "''") + "'";
            CountUpdate++;

            if (Module.allow == true) {
              if (!SeparatorAllow)
                querystr_update_defaultAllow += ",";
              else
                SeparatorAllow = false;
              querystr_update_defaultAllow += "'" + Module.name.Replace("'", "''") + "'";
              UpdatedByDefaultAllow = true;
            }
            if (Module.deny == true) { 
              if (!SeparatorDeny)
                querystr_update_defaultDeny += ",";
              else
                SeparatorDeny = false;
              querystr_update_defaultDeny += "'" + Module.name.Replace("'", "''") + "'";
              UpdatedByDefaultDeny = true;
            }

            if (Module.users != null && querystr_users != null)  {

              foreach (var User in Module.users) {
                if (!string.IsNullOrWhiteSpace(User.login)) {
                  Array.Resize(ref querystr_users, querystr_users.Length + 1);
                  querystr_users[querystr_users.Length - 1] = "INSERT INTO [EB_ConfigurationsUsers] ([ConfigurationGUID], [Product], [Login], [IsAllow], [IsDeny], [TBCreated], [TBModified], [TBCreatedID], [TBModifiedID]) VALUES('" + ConfigurationCode.Replace("'", "''") + "', '" + Module.name.Replace("'", "''") + "', '" + User.login.Replace("'", "''") + "', '" + ((User.allow == true) ? "1" : "0") + "', '" + ((User.deny == true) ? "1" : "0") + "', '" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', '" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', -1, -1)";
                }
              }
            }

          }
        }
        querystr_update += ")";
        querystr_update_defaultAllow += ")";
        querystr_update_defaultDeny += ")";

        try {
          if (bUpdateUsers && querystr_users != null) {
            foreach (var queryuser in querystr_users) {
              var updateCommand = new SqlCommand(queryuser, aSQLConn);
              _ = updateCommand.ExecuteNonQuery();
            }
          }
        } catch (Exception E) {
          // A failing user statement is logged and does not change the result.
          _ = K2ServiceLog.LogException(null, Logger, "K2Configuration", "PingDeskModules", E);
        }

        try {
          if (UpdatedByDefaultDeny) {
            var updateCommand = new SqlCommand(querystr_update_defaultDeny, aSQLConn);
            _ = updateCommand.ExecuteNonQuery();
          }
          if (UpdatedByDefaultAllow) {
            var updateCommand = new SqlCommand(querystr_update_defaultAllow, aSQLConn);
            _ = updateCommand.ExecuteNonQuery();
          }

          var updateCommand2 = new SqlCommand(querystr_update, aSQLConn);
          // The result compares the rows affected by the ping update alone with the number of
          // modules listed.
          return updateCommand2.ExecuteNonQuery() == CountUpdate;
        } catch (Exception E) {
          _ = K2ServiceLog.LogException(null, Logger, "K2Configuration", "PingDeskModules", E);
          return false;
        }
      } else
        return false;
    }
    /// <summary>
    /// Merges the configuration's active host rows into Hosts/Address elements, matched on name and
    /// MAC, with the same FillType rules and old-attribute marking for M4host, M4instance, IP and
    /// DNSsuffix. With RemoveMultipleCurrent, addresses flagged current that the database knows are
    /// marked saved. If at least one was saved, every other current address is removed, so only
    /// database-known current hosts remain.
    /// </summary>
    internal static void FillHostAddresses(string ConfigurationCode, FillType Type, bool RemoveMultipleCurrent, ref XmlNode xCfg, SqlConnection aSQLConn, ILogger? Logger) {
      var xHosts = xCfg.SelectSingleNode("Hosts");
      if (xHosts != null) {
        var FoundSaved = false;
        var querystr = "SELECT [HostName], [MACAddress], [M4GOHost], [M4GOInstance], [IPAddress], [DNSSuffix], [HostGUID] FROM [EB_ConfigurationsHosts] WHERE [ConfigurationGUID]='" + ConfigurationCode.Replace("'", "''") + "' AND ISNULL([DisableDate], '17991231')='17991231'";

        SqlDataReader? rdr = null;
        try {
          SqlCommand selectCommand = new(querystr, aSQLConn);
          rdr = selectCommand.ExecuteReader();

          while (rdr.Read()) {
            var Name = string.Empty;
            var MAC = string.Empty;
            var M4host = string.Empty;
            var M4instance = string.Empty;
            var IP = string.Empty;
            var DNSsuffix = string.Empty;
            // Rows without a non-blank host name and MAC are ignored, since those two identify an
            // address.
            if (!rdr.IsDBNull(0) && !string.IsNullOrWhiteSpace(rdr.GetString(0)) && !rdr.IsDBNull(1) && !string.IsNullOrWhiteSpace(rdr.GetString(1))) {
              Name = rdr.GetString(0);
              MAC = rdr.GetString(1);
              if (!rdr.IsDBNull(2) && !string.IsNullOrWhiteSpace(rdr.GetString(2)))
                M4host = rdr.GetString(2);
              if (!rdr.IsDBNull(3) && !string.IsNullOrWhiteSpace(rdr.GetString(3)))
                M4instance = rdr.GetString(3);
              if (!rdr.IsDBNull(4) && !string.IsNullOrWhiteSpace(rdr.GetString(4)))
                IP = rdr.GetString(4);
              if (!rdr.IsDBNull(5) && !string.IsNullOrWhiteSpace(rdr.GetString(5)))
                DNSsuffix = rdr.GetString(5);

              bool NewHost = false;
              var xAddress = xCfg.SelectSingleNode("Hosts/Address[@name='" + Name + "' and @MAC='" + MAC + "']");
              if (xAddress != null && xAddress.Attributes != null) {
                // saved markers left by an earlier call are dropped first, so only this call's
                // matches count.
                if (xAddress.Attributes["saved"] != null)
                  _ = xAddress.Attributes.Remove(xAddress.Attributes["saved"]);

                if (RemoveMultipleCurrent) {
                  var bCurrent = false;
                  var xCurrent = xAddress.Attributes["current"];
                  // Only an address whose current attribute parses as true is marked saved; the
                  // saved attribute is created if needed and set to True.
                  if (xCurrent != null && bool.TryParse(xCurrent.Value, out bCurrent) && bCurrent) {
                    if (xAddress.Attributes["saved"] == null && xAddress.OwnerDocument != null) {
                      var xSaved = xAddress.OwnerDocument.CreateAttribute("saved");
                      _ = xAddress.Attributes.Append(xSaved);
                    }
                    xCurrent = xAddress.Attributes["saved"];
                    if (xCurrent != null) {
                      xCurrent.Value = bool.TrueString;
                      FoundSaved = true;
                    }
                  }
                }
              }
              // A new Address gets the database HostGUID as its ID when one exists, plus the name
              // and MAC it was matched on.
              if (xAddress == null && xHosts.OwnerDocument != null && Type != FillType.OnlyExisting) {
                xAddress = xHosts.OwnerDocument.CreateElement("Address");
                _ = xHosts.AppendChild(xAddress);
                if (xAddress.OwnerDocument != null && xAddress.Attributes != null) { 
                  if (!rdr.IsDBNull(6) && !string.IsNullOrWhiteSpace(rdr.GetString(6))) {
                    var xHostID = xAddress.OwnerDocument.CreateAttribute("ID");
                    xHostID.Value = rdr.GetString(6);
                    _ = xAddress.Attributes.Append(xHostID);
                  }
                  var xName = xAddress.OwnerDocument.CreateAttribute("name");
                  xName.Value = Name;
                  _ = xAddress.Attributes.Append(xName);
                  var xMAC = xAddress.OwnerDocument.CreateAttribute("MAC");
                  xMAC.Value = MAC;
                  _ = xAddress.Attributes.Append(xMAC);

                  NewHost = true;
                }
              }

              if (xAddress != null) {
                if (NewHost || Type != FillType.OnlyMissing) {
                  var xReference = string.Empty;
                  if (xAddress.Attributes != null) { 
                    var xNode = xAddress.Attributes["M4host"];
                    if (xNode != null && !string.IsNullOrWhiteSpace(xNode.Value))
                      xReference = xNode.Value;
                  }
                  if (NewHost || (xReference != M4host && (xAddress.Attributes == null || xAddress.Attributes["oldM4host"] == null))) {
                    if (xAddress.OwnerDocument != null) { 
                      // A new address under All gets the database values as current attributes;
                      // under OnlyMissing they go only into the old attributes.
                      var xNode = xAddress.OwnerDocument.CreateAttribute(NewHost && Type != FillType.OnlyMissing ? "M4host" : "oldM4host");
                      xNode.Value = M4host;
                      _ = xAddress.Attributes?.Append(xNode);
                    }
                  }
                  xReference = string.Empty;
                  if (xAddress.Attributes != null) { 
                    var xNode = xAddress.Attributes["M4instance"];
                    if (xNode != null && !string.IsNullOrWhiteSpace(xNode.Value))
                      xReference = xNode.Value;
                  }
                  if (NewHost || (xReference != M4instance && (xAddress.Attributes == null || xAddress.Attributes["oldM4instance"] == null))) {
                    if (xAddress.OwnerDocument != null) { 
                      var xNode = xAddress.OwnerDocument.CreateAttribute(NewHost && Type != FillType.OnlyMissing ? "M4instance" : "oldM4instance");
                      xNode.Value = M4instance;
                      _ = xAddress.Attributes?.Append(xNode);
                    }
                  }
                  xReference = string.Empty;
                  if (xAddress.Attributes != null) {
                    var xNode = xAddress.Attributes["IP"];
                    if (xNode != null && !string.IsNullOrWhiteSpace(xNode.Value))
                      xReference = xNode.Value;
                  }
                  if (NewHost || (xReference != IP && (xAddress.Attributes == null || xAddress.Attributes["oldIP"] == null))) {
                    if (xAddress.OwnerDocument != null) { 
                      var xNode = xAddress.OwnerDocument.CreateAttribute(NewHost && Type != FillType.OnlyMissing ? "IP" : "oldIP");
                      xNode.Value = IP;
                      _ = xAddress.Attributes?.Append(xNode);
                    }
                  }
                  xReference = string.Empty;
                  if (xAddress.Attributes != null) { 
                    var xNode = xAddress.Attributes["DNSsuffix"];
                    if (xNode != null && !string.IsNullOrWhiteSpace(xNode.Value))
                      xReference = xNode.Value;
                  }
                  if (NewHost || (xReference != DNSsuffix && (xAddress.Attributes == null || xAddress.Attributes["oldDNSsuffix"] == null))) {
                    if (xAddress.OwnerDocument != null) {
                      var xNode = xAddress.OwnerDocument.CreateAttribute(NewHost && Type != FillType.OnlyMissing ? "DNSsuffix" : "oldDNSsuffix");
                      xNode.Value = DNSsuffix;
                      _ = xAddress.Attributes?.Append(xNode);
                    }
                  }
                }
              }
            }
          }
        } catch (Exception E) {
          _ = K2ServiceLog.LogException(null, Logger, "K2Configuration", "FillHostAddresses", E);
        }
        if (rdr != null && !rdr.IsClosed)
          rdr.Close();

        // Pruning runs only when some current address was confirmed, so a configuration with no
        // known current host keeps all its addresses.
        if (RemoveMultipleCurrent && FoundSaved) {
          // ChildNodes is live, so after a removal idx is stepped back to revisit the node that
          // moved into the removed slot.
          for (var idx = 0; idx < xHosts.ChildNodes.Count; idx += 1) { 
            var xAddress = xHosts.ChildNodes[idx];
            if (xAddress != null && xAddress.NodeType == XmlNodeType.Element && xAddress.Name == "Address" && xAddress.Attributes != null) { 
              var FoundUncurrent = false;
              bool bCurrent;
              var xCurrent = xAddress.Attributes["current"];
              if (xCurrent != null && bool.TryParse(xCurrent.Value, out bCurrent) && bCurrent) {
                var xSaved = xAddress.Attributes["saved"];
                // && binds tighter than ||: an address is removed when it has no saved attribute
                // or its saved value parses as false. An unparsable saved value keeps it.
                if (xSaved == null || bool.TryParse(xSaved.Value, out FoundUncurrent) && !FoundUncurrent) { 
                  _ = xHosts.RemoveChild(xAddress);
                  idx -= 1;
                }
              }
            }
          }
        }
      }
    }
    /// <summary>
    /// Writes Address elements back to the hosts table. Old values are disabled, matching active
    /// rows are stamped, and unmatched ones are inserted with a host GUID. Returns true only when
    /// some address flagged current was written; CurrentHost then holds its GUID. The first
    /// database error or failed insert returns false.
    /// </summary>
    internal static bool UpdateHostAddresses(string ConfigurationCode, DateTime TBModified, XmlNodeList? HostAddresses, out string CurrentHost, SqlConnection aSQLConn, ILogger? Logger) {
      CurrentHost = string.Empty;
      if (HostAddresses != null) {
        
        foreach (XmlNode xAddress in HostAddresses) {
          if (xAddress.Attributes != null) {
            var xAddressName = xAddress.Attributes["name"];
            var xAddressMAC = xAddress.Attributes["MAC"];

            // Addresses without a non-blank name and MAC are skipped, because they cannot be
            // matched to a row.
            if (xAddressName != null && !string.IsNullOrWhiteSpace(xAddressName.Value) && xAddressMAC != null && !string.IsNullOrWhiteSpace(xAddressMAC.Value)) {
              var Reference = xAddressName.Value;
              var ReferenceMAC = xAddressMAC.Value;
              var HostID = string.Empty;

              // The GUID of the active row for this name and MAC is reused so the host keeps its
              // identity across value changes.
              var querystr = "SELECT TOP 1 [HostGUID] FROM [EB_ConfigurationsHosts] WHERE [ConfigurationGUID]='" + ConfigurationCode.Replace("'", "''") + "' AND [HostName]='" + Reference.Replace("'", "''") + "' AND [MACAddress]='" + ReferenceMAC.Replace("'", "''") + "' AND ISNULL([DisableDate], '17991231')='17991231'";

              SqlDataReader? rdr = null;
              try {
                SqlCommand selectCommand = new(querystr, aSQLConn);
                rdr = selectCommand.ExecuteReader();
                if (rdr.Read()) {
                  if (!rdr.IsDBNull(0))
                    HostID = rdr.GetString(0);
                }
                rdr.Close();
              } catch (Exception E) {
                _ = K2ServiceLog.LogException(null, Logger, "K2Configuration", "UpdateHostAddresses", E);
                if (rdr != null && !rdr.IsClosed)
                  rdr.Close();
                return false;
              }

              var xM4host = xAddress.Attributes["M4host"];
              var xM4instance = xAddress.Attributes["M4instance"];
              var xIP = xAddress.Attributes["IP"];
              var xDNSsuffix = xAddress.Attributes["DNSsuffix"];

              // Any old attribute triggers the disable. Each old value falls back to the current
              // attribute, then to an empty string, so the WHERE clause targets the row the XML
              // last showed.
              if (xAddress.Attributes["oldM4host"] != null || xAddress.Attributes["oldM4instance"] != null || xAddress.Attributes["oldIP"] != null || xAddress.Attributes["oldDNSsuffix"] != null) {
                var oldM4host = string.Empty;
                var xOldValue = xAddress.Attributes["oldM4host"];
                if (xOldValue != null)
                  oldM4host = xOldValue.Value; 
                else if (xM4host != null)
                  oldM4host = xM4host.Value; 
                  
                var oldM4instance = string.Empty;
                xOldValue = xAddress.Attributes["oldM4instance"];
                if (xOldValue != null)
                  oldM4instance = xOldValue.Value; 
                else if (xM4instance != null)
                  oldM4instance = xM4instance.Value; 

                var oldIP = string.Empty;
                xOldValue = xAddress.Attributes["oldIP"];
                if (xOldValue != null)
                  oldIP = xOldValue.Value; 
                else if (xIP != null)
                  oldIP = xIP.Value; 
                  
                var oldDNSsuffix = string.Empty;
                xOldValue = xAddress.Attributes["oldDNSsuffix"];
                if (xOldValue != null)
                  oldDNSsuffix = xOldValue.Value; 
                else if (xDNSsuffix != null)
                  oldDNSsuffix = xDNSsuffix.Value; 

                querystr = "UPDATE [EB_ConfigurationsHosts] SET [DisableDate]='" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', [TBModified]='" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', [TBModifiedID]=-1 WHERE [ConfigurationGUID]='" + ConfigurationCode.Replace("'", "''") + "' AND [HostName]='" + Reference.Replace("'", "''") + "' AND [MACAddress]='" + ReferenceMAC.Replace("'", "''") + "' AND [M4GOHost]='" + oldM4host.Replace("'", "''") + "' AND [M4GOInstance]='" + oldM4instance.Replace("'", "''") + "' AND [IPAddress]='" + oldIP.Replace("'", "''") + "' AND [DNSSuffix]='" + oldDNSsuffix.Replace("'", "''") + "' AND ISNULL([DisableDate],'17991231')= '17991231'";
                try {
                  SqlCommand updateCommand = new(querystr, aSQLConn);
                  _ = updateCommand.ExecuteNonQuery();
                } catch (Exception E) {
                  _ = K2ServiceLog.LogException(null, Logger, "K2Configuration", "UpdateHostAddresses", E);
                  return false;
                }
              }

              // All four current attributes are required to stamp or insert; otherwise the address
              // is only disabled.
              if (xM4host != null && xM4instance != null && xIP != null && xDNSsuffix != null) {
                bool IsCurrent = false;
                var xCurrent = xAddress.Attributes["current"];
                if (xCurrent != null)
                  _ = bool.TryParse(xCurrent.Value, out IsCurrent);

                // Without a stored GUID, a current address reuses the GUID of a current address
                // processed earlier in this call; any other address gets a new upper-case GUID.
                if (string.IsNullOrWhiteSpace(HostID)) {
                  if (IsCurrent && !string.IsNullOrWhiteSpace(CurrentHost))
                    HostID = CurrentHost;
                  else
                    HostID = Guid.NewGuid().ToString().ToUpper();
                }

                // When several addresses are current, the last one processed decides CurrentHost.
                if (IsCurrent)
                  CurrentHost = HostID;

                // For a current address the GUID is forced to CurrentHost; for others an existing
                // non-empty GUID is kept and only an empty one is filled with HostID.
                querystr = "UPDATE [EB_ConfigurationsHosts] SET [PingDate]='" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', " + ((IsCurrent && !string.IsNullOrWhiteSpace(CurrentHost)) ? "[HostGUID]='" + CurrentHost.Replace("'", "''") + "', " : "[HostGUID]=CASE WHEN ISNULL([HostGUID], '')<>'' THEN [HostGUID] ELSE '" + HostID.Replace("'", "''") + "' END, ") + "[TBModified]='" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', [TBModifiedID]=-1 WHERE [ConfigurationGUID]='" + ConfigurationCode.Replace("'", "''") + "' AND [HostName]='" + Reference.Replace("'", "''") + "' AND [MACAddress]='" + ReferenceMAC.Replace("'", "''") + "' AND [M4GOHost]='" + xM4host.Value.Replace("'", "''") + "' AND [M4GOInstance]='" + xM4instance.Value.Replace("'", "''") + "' AND [IPAddress]='" + xIP.Value.Replace("'", "''") + "' AND [DNSSuffix]='" + xDNSsuffix.Value.Replace("'", "''") + "' AND ISNULL([DisableDate],'17991231')='17991231'";
                try {
                  SqlCommand updateCommand = new(querystr, aSQLConn);
                  // No active row with exactly these values exists, so a new active row is
                  // inserted, which must affect exactly one row.
                  if (updateCommand.ExecuteNonQuery() == 0) {
                    querystr = "INSERT INTO [EB_ConfigurationsHosts] ([ConfigurationGUID], [EnableDate], [HostName], [MACAddress], [M4GOHost], [M4GOInstance], [IPAddress], [DNSSuffix], [DisableDate], [PingDate], [HostGUID], [TBCreated], [TBModified], [TBCreatedID], [TBModifiedID]) VALUES('" + ConfigurationCode.Replace("'", "''") + "', '" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', '" + Reference.Replace("'", "''") + "', '" + ReferenceMAC.Replace("'", "''") + "', '" + xM4host.Value.Replace("'", "''") + "', '" + xM4instance.Value.Replace("'", "''") + "', '" + xIP.Value.Replace("'", "''") + "', '" + xDNSsuffix.Value.Replace("'", "''") + "', '17991231', '17991231', '" + HostID.Replace("'", "''") + "', '" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', '" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', -1, -1)";
                    SqlCommand insertCommand = new(querystr, aSQLConn);
                    if (insertCommand.ExecuteNonQuery() != 1)
                      return false;
                  }
                } catch (Exception E) {
                  _ = K2ServiceLog.LogException(null, Logger, "K2Configuration", "UpdateHostAddresses", E);
                  return false;
                }
              }
            }
          }
        }
      }

      return !string.IsNullOrWhiteSpace(CurrentHost);
    }
    /// <summary>
    /// Checks Address elements that carry an ID against the hosts table and writes them back.
    /// Returns null on a database error, a translated message on the first invalid or failed
    /// address, and an empty string when every address passed or the list is empty. Unlike
    /// UpdateHostAddresses, a new row may be inserted only as the replacement of a row this call
    /// just disabled.
    /// </summary>
    internal static string? VerifyHostAddresses(string ConfigurationID, DateTime TBModified, XmlNodeList Addresses, SqlConnection aSQLConn, ILogger? Logger) {
      foreach (XmlNode xAddress in Addresses) {
        if (xAddress.Attributes != null) { 
          var xAddressID = xAddress.Attributes["ID"];
          if (xAddressID != null && !string.IsNullOrWhiteSpace(xAddressID.Value)) {
            var xAddressName = xAddress.Attributes["name"];
            var xAddressMAC = xAddress.Attributes["MAC"];

            if (xAddressName != null && !string.IsNullOrWhiteSpace(xAddressName.Value) && xAddressMAC != null && !string.IsNullOrWhiteSpace(xAddressMAC.Value)) {
              var Reference = xAddressID.Value;
              var HostID = string.Empty;
              var Name = xAddressName.Value;
              var MAC = xAddressMAC.Value;

              // The same name-and-MAC lookup as in UpdateHostAddresses; its GUID must equal the
              // address's ID.
              var querystr = "SELECT TOP 1 [HostGUID] FROM [EB_ConfigurationsHosts] WHERE [ConfigurationGUID]='" + ConfigurationID.Replace("'", "''") + "' AND [HostName]='" + Name.Replace("'", "''") + "' AND [MACAddress]='" + MAC.Replace("'", "''") + "' AND ISNULL([DisableDate], '17991231')='17991231'";

              SqlDataReader? rdr = null;
              try {
                var selectCommand = new SqlCommand(querystr, aSQLConn);
                rdr = selectCommand.ExecuteReader();
                if (rdr.Read()) {
                  if (!rdr.IsDBNull(0))
                    HostID = rdr.GetString(0);
                }
                rdr.Close();
              } catch (Exception E) {
                _ = K2ServiceLog.LogException(null, Logger, "K2Configuration", "VerifyHostAddresses", E);
                if (rdr != null && !rdr.IsClosed)
                  rdr.Close();
                return null;
              }

              if (HostID == Reference) {
                var xM4host = xAddress.Attributes["M4host"];
                var xM4instance = xAddress.Attributes["M4instance"];
                var xIP = xAddress.Attributes["IP"];
                var xDNSsuffix = xAddress.Attributes["DNSsuffix"];

                var OldDisabled = false;
                // Old values are resolved as in UpdateHostAddresses, falling back to the current
                // attribute and then to an empty string.
                if (xAddress.Attributes["oldM4host"] != null || xAddress.Attributes["oldM4instance"] != null || xAddress.Attributes["oldIP"] != null || xAddress.Attributes["oldDNSsuffix"] != null) {
                  var oldM4host = string.Empty;
                  var xOldValue = xAddress.Attributes["oldM4host"];
                  if (xOldValue != null)
                    oldM4host = xOldValue.Value; 
                  else if (xM4host != null)
                    oldM4host = xM4host.Value; 
                  
                  var oldM4instance = string.Empty;
                  xOldValue = xAddress.Attributes["oldM4instance"];
                  if (xOldValue != null)
                    oldM4instance = xOldValue.Value; 
                  else if (xM4instance != null)
                    oldM4instance = xM4instance.Value; 

                  var oldIP = string.Empty;
                  xOldValue = xAddress.Attributes["oldIP"];
                  if (xOldValue != null)
                    oldIP = xOldValue.Value; 
                  else if (xIP != null)
                    oldIP = xIP.Value; 
                  
                  var oldDNSsuffix = string.Empty;
                  xOldValue = xAddress.Attributes["oldDNSsuffix"];
                  if (xOldValue != null)
                    oldDNSsuffix = xOldValue.Value; 
                  else if (xDNSsuffix != null)
                    oldDNSsuffix = xDNSsuffix.Value; 

                  querystr = "UPDATE [EB_ConfigurationsHosts] SET [DisableDate]='" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', [TBModified]='" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', [TBModifiedID]=-1 WHERE [ConfigurationGUID]='" + ConfigurationID.Replace("'", "''") + "' AND [HostName]='" + Name.Replace("'", "''") + "' AND [MACAddress]='" + MAC.Replace("'", "''") + "' AND [M4GOHost]='" + oldM4host.Replace("'", "''") + "' AND [M4GOInstance]='" + oldM4instance.Replace("'", "''") + "' AND [IPAddress]='" + oldIP.Replace("'", "''") + "' AND [DNSSuffix]='" + oldDNSsuffix.Replace("'", "''") + "' AND ISNULL([DisableDate],'17991231')= '17991231'";
                  var updateCommand = new SqlCommand(querystr, aSQLConn);
                  try {
                    // The disable must hit exactly one active row; otherwise the stored values did
                    // not match and the check fails with disableHostFailed.
                    if (updateCommand.ExecuteNonQuery() != 1)
                      return K2Translate.disableHostFailed();

                    OldDisabled = true;
                  } catch (Exception E) {
                    _ = K2ServiceLog.LogException(null, Logger, "K2Configuration", "VerifyHostAddresses", E);
                    return null;
                  }
                }

                // An address lacking any current attribute is accepted after the disable step
                // without being stamped.
                if (xM4host == null || xM4instance == null || xIP == null || xDNSsuffix == null)
                  continue;

                // The stored GUID is kept; the ID from the XML fills it only when it is empty.
                querystr = "UPDATE [EB_ConfigurationsHosts] SET [PingDate]='" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', [HostGUID]=CASE WHEN ISNULL([HostGUID], '')<>'' THEN [HostGUID] ELSE '" + Reference.Replace("'", "''") + "' END, [TBModified]='" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', [TBModifiedID]=-1 WHERE [ConfigurationGUID]='" + ConfigurationID.Replace("'", "''") + "' AND [HostName]='" + Name.Replace("'", "''") + "' AND [MACAddress]='" + MAC.Replace("'", "''") + "' AND [M4GOHost]='" + xM4host.Value.Replace("'", "''") + "' AND [M4GOInstance]='" + xM4instance.Value.Replace("'", "''") + "' AND [IPAddress]='" + xIP.Value.Replace("'", "''") + "' AND [DNSSuffix]='" + xDNSsuffix.Value.Replace("'", "''") + "' AND ISNULL([DisableDate],'17991231')='17991231'";
                try {
                  var updateCommand = new SqlCommand(querystr, aSQLConn);
                  if (updateCommand.ExecuteNonQuery() == 0) {
                    querystr = "INSERT INTO [EB_ConfigurationsHosts] ([ConfigurationGUID], [EnableDate], [HostName], [MACAddress], [M4GOHost], [M4GOInstance], [IPAddress], [DNSSuffix], [DisableDate], [PingDate], [HostGUID], [TBCreated], [TBModified], [TBCreatedID], [TBModifiedID]) VALUES('" + ConfigurationID.Replace("'", "''") + "', '" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', '" + Name.Replace("'", "''") + "', '" + MAC.Replace("'", "''") + "', '" + xM4host.Value.Replace("'", "''") + "', '" + xM4instance.Value.Replace("'", "''") + "', '" + xIP.Value.Replace("'", "''") + "', '" + xDNSsuffix.Value.Replace("'", "''") + "', '17991231', '17991231', '" + Reference.Replace("'", "''") + "', '" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', '" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', -1, -1)";
                    var insertCommand = new SqlCommand(querystr, aSQLConn);
                    // Because of short-circuit evaluation, the insert runs only when an old row
                    // was disabled. New values with nothing replaced fail with pingHostFailed, and
                    // so does an insert that does not affect exactly one row.
                    if (!OldDisabled || insertCommand.ExecuteNonQuery() != 1)
                      return K2Translate.pingHostFailed();
                  }
                } catch (Exception E) {
                  _ = K2ServiceLog.LogException(null, Logger, "K2Configuration", "VerifyHostAddresses", E);
                  return null;
                }
                continue;
              }
              // With several addresses, one whose name and MAC are unknown is skipped. A single
              // unknown address, or a known one whose GUID differs from its ID, fails with
              // hostIDInvalid.
              if (Addresses.Count != 1 && string.IsNullOrEmpty(HostID))
                continue;
              return K2Translate.hostIDInvalid();
            }
            // An ID without a non-blank name and MAC fails the whole check.
            return K2Translate.hostInvalid();
          }
          // An address without an ID also fails the whole check with hostInvalid.
          return K2Translate.hostInvalid();
        }
      }
      return string.Empty;
    }
    /// <summary>
    /// Merges the configuration's active company rows into Companies/Database elements matched on
    /// the server and company attributes, with the same FillType rules and old-attribute marking
    /// for name, companyname, taxidnumber and fiscalcode. Nothing happens when xCfg has no
    /// Companies element.
    /// </summary>
    internal static void FillCompanyDatabases(string ConfigurationCode, FillType Type, ref XmlNode xCfg, SqlConnection aSQLConn, ILogger? Logger) {
      var xCompanies = xCfg.SelectSingleNode("Companies");
      if (xCompanies != null) {
        var querystr = "SELECT [DBServer], [Name], [DBName], [CompanyName], [TaxIdNumber], [FiscalCode], [CompanyGUID] FROM [EB_ConfigurationsCompanies] WHERE [ConfigurationGUID]='" + ConfigurationCode.Replace("'", "''") + "' AND ISNULL([DisableDate], '17991231')='17991231'";

        SqlDataReader? rdr = null;
        try {
          SqlCommand selectCommand = new(querystr, aSQLConn);
          rdr = selectCommand.ExecuteReader();

          while (rdr.Read()) {
            var DBServer = string.Empty;
            var Name = string.Empty;
            var DBName = string.Empty;
            var CompanyName = string.Empty;
            var TaxIdNumber = string.Empty;
            var FiscalCode = string.Empty;
            // Rows without a non-blank server and company name are ignored, since those two
            // identify a database entry.
            if (!rdr.IsDBNull(0) && !string.IsNullOrWhiteSpace(rdr.GetString(0)) && !rdr.IsDBNull(1) && !string.IsNullOrWhiteSpace(rdr.GetString(1))) {
              DBServer = rdr.GetString(0);
              Name = rdr.GetString(1);
              if (!rdr.IsDBNull(2) && !string.IsNullOrWhiteSpace(rdr.GetString(2)))
                DBName = rdr.GetString(2);
              if (!rdr.IsDBNull(3) && !string.IsNullOrWhiteSpace(rdr.GetString(3)))
                CompanyName = rdr.GetString(3);
              if (!rdr.IsDBNull(4) && !string.IsNullOrWhiteSpace(rdr.GetString(4)))
                TaxIdNumber = rdr.GetString(4);
              if (!rdr.IsDBNull(5) && !string.IsNullOrWhiteSpace(rdr.GetString(5)))
                FiscalCode = rdr.GetString(5);

              bool NewCompany = false;
              // The first Database element whose server and company attributes equal the row's
              // values is taken; attribute comparison is exact and case-sensitive.
              var xCompany = xCfg.SelectNodes("Companies/Database")?.Cast<XmlNode>().FirstOrDefault(x => x.Attributes?["server"]?.Value == DBServer && x.Attributes?["company"]?.Value == Name);
              if (xCompany == null && Type != FillType.OnlyExisting && xCfg.OwnerDocument != null) {
                xCompany = xCfg.OwnerDocument.CreateElement("Database");
                _ = xCompanies.AppendChild(xCompany);
                // A new element gets the stored CompanyGUID as its ID when one exists.
                if (!rdr.IsDBNull(6) && !string.IsNullOrWhiteSpace(rdr.GetString(6))) {
                  var xCompanyID = xCfg.OwnerDocument.CreateAttribute("ID");
                  xCompanyID.Value = rdr.GetString(6);
                  _ = xCompany.Attributes?.Append(xCompanyID);
                }
                var xDBServer = xCfg.OwnerDocument.CreateAttribute("server");
                xDBServer.Value = DBServer;
                _ = xCompany.Attributes?.Append(xDBServer);
                var xCompanyName = xCfg.OwnerDocument.CreateAttribute("company");
                xCompanyName.Value = Name;
                _ = xCompany.Attributes?.Append(xCompanyName);

                NewCompany = true;
              }

              if (xCompany != null) {
                if (NewCompany || Type != FillType.OnlyMissing) {
                  var xReference = string.Empty;
                  if (xCompany.Attributes != null) { 
                    var xNode = xCompany.Attributes["name"];
                    if (xNode != null && !string.IsNullOrWhiteSpace(xNode.Value))
                      xReference = xNode.Value;
                  }
                  // The name attribute holds the database name. Old values are added only when the
                  // XML differs and no old value is recorded yet, e.g. XML name "DB1" against
                  // database "DB2" gives oldname "DB2".
                  if (NewCompany || (xReference != DBName && (xCompany.Attributes == null || xCompany.Attributes["oldname"] == null))) {
                    if (xCfg.OwnerDocument != null) { 
                      var xNode = xCfg.OwnerDocument.CreateAttribute(NewCompany && Type != FillType.OnlyMissing ? "name" : "oldname");
                      xNode.Value = DBName;
                      _ = xCompany.Attributes?.Append(xNode);
                    }
                  }
                  xReference = string.Empty;
                  if (xCompany.Attributes != null) { 
                    var xNode = xCompany.Attributes["companyname"];
                    if (xNode != null && !string.IsNullOrWhiteSpace(xNode.Value))
                      xReference = xNode.Value;
                  }
                  if (NewCompany || (xReference != CompanyName && (xCompany.Attributes == null || xCompany.Attributes["oldcompanyname"] == null))) {
                    if (xCfg.OwnerDocument != null) { 
                      var xNode = xCfg.OwnerDocument.CreateAttribute(NewCompany && Type != FillType.OnlyMissing ? "companyname" : "oldcompanyname");
                      xNode.Value = CompanyName;
                      _ = xCompany.Attributes?.Append(xNode);
                    }
                  }
                  xReference = string.Empty;
                  if (xCompany.Attributes != null) { 
                    var xNode = xCompany.Attributes["taxidnumber"];
                    if (xNode != null && !string.IsNullOrWhiteSpace(xNode.Value))
                      xReference = xNode.Value;
                  }
                  if (NewCompany || (xReference != TaxIdNumber && (xCompany.Attributes == null || xCompany.Attributes["oldtaxidnumber"] == null))) {
                    if (xCfg.OwnerDocument != null) { 
                      var xNode = xCfg.OwnerDocument.CreateAttribute(NewCompany && Type != FillType.OnlyMissing ? "taxidnumber" : "oldtaxidnumber");
                      xNode.Value = TaxIdNumber;
                      _ = xCompany.Attributes?.Append(xNode);
                    }
                  }
                  xReference = string.Empty;
                  if (xCompany.Attributes != null) { 
                    var xNode = xCompany.Attributes["fiscalcode"];
                    if (xNode != null && !string.IsNullOrWhiteSpace(xNode.Value))
                      xReference = xNode.Value;
                  }
                  if (NewCompany || (xReference != FiscalCode && (xCompany.Attributes == null || xCompany.Attributes["oldfiscalcode"] == null))) {
                    if (xCfg.OwnerDocument != null) { 
                      var xNode = xCfg.OwnerDocument.CreateAttribute(NewCompany && Type != FillType.OnlyMissing ? "fiscalcode" : "oldfiscalcode");
                      xNode.Value = FiscalCode;
                      _ = xCompany.Attributes?.Append(xNode);
                    }
                  }
                }
              }
            }
          }
        } catch (Exception E) {
          _ = K2ServiceLog.LogException(null, Logger, "K2Configuration", "FillCompanyDatabases", E);
        }
        if (rdr != null && !rdr.IsClosed)
          rdr.Close();
      }
    }
    /// <summary>
    /// Writes Database elements back to the companies table with the same steps as
    /// UpdateHostAddresses: disable rows matching the old values, then stamp or insert rows
    /// matching the current ones, with a GUID per company. Returns true only when some company
    /// flagged current was written, leaving its GUID in CurrentCompany; the first error or failed
    /// insert returns false.
    /// </summary>
    internal static bool UpdateCompanyDatabases(string ConfigurationCode, DateTime TBModified, XmlNodeList? Companies, out string CurrentCompany, SqlConnection aSQLConn, ILogger? Logger) {
      CurrentCompany = string.Empty;
      if (Companies != null) {

        foreach (XmlNode xCompany in Companies) {
          if (xCompany.Attributes != null) {
            var xDBServer = xCompany.Attributes["server"];
            var xCompanyName = xCompany.Attributes["company"];

            if (xDBServer != null && !string.IsNullOrWhiteSpace(xDBServer.Value) && xCompanyName != null && !string.IsNullOrWhiteSpace(xCompanyName.Value)) {
              var DBServer = xDBServer.Value;
              var Reference = xCompanyName.Value;
              var CompanyID = string.Empty;

              var querystr = "SELECT TOP 1 [CompanyGUID] FROM [EB_ConfigurationsCompanies] WHERE [ConfigurationGUID]='" + ConfigurationCode.Replace("'", "''") + "' AND [DBServer]='" + DBServer.Replace("'", "''") + "' AND [Name]='" + Reference.Replace("'", "''") + "' AND ISNULL([DisableDate], '17991231')='17991231'";

              SqlDataReader? rdr = null;
              try {
                SqlCommand selectCommand = new(querystr, aSQLConn);
                rdr = selectCommand.ExecuteReader();
                if (rdr.Read()) {
                  if (!rdr.IsDBNull(0))
                    CompanyID = rdr.GetString(0);
                }
                rdr.Close();
              } catch (Exception E) {
                _ = K2ServiceLog.LogException(null, Logger, "K2Configuration", "UpdateCompanyDatabases", E);
                if (rdr != null && !rdr.IsClosed)
                  rdr.Close();
                return false;
              }

              var xName = xCompany.Attributes["name"];
              var xCompanyNameAttributeName = xCompany.Attributes["companyname"];
              var xTaxIdNumber = xCompany.Attributes["taxidnumber"];
              var xFiscalCode = xCompany.Attributes["fiscalcode"];

              // Each old value falls back to the current attribute and then to an empty string, so
              // the disable targets the row the XML last showed.
              if (xCompany.Attributes["oldname"] != null || xCompany.Attributes["oldcompanyname"] != null || xCompany.Attributes["oldtaxidnumber"] != null || xCompany.Attributes["oldfiscalcode"] != null) {
                var oldName = string.Empty;
                var xOldValue = xCompany.Attributes["oldname"];
                if (xOldValue != null)
                  oldName = xOldValue.Value; 
                else if (xName != null)
                  oldName = xName.Value; 
                  
                var oldCompanyName = string.Empty;
                xOldValue = xCompany.Attributes["oldcompanyname"];
                if (xOldValue != null)
                  oldCompanyName = xOldValue.Value; 
                else if (xCompanyNameAttributeName != null)
                  oldCompanyName = xCompanyNameAttributeName.Value; 

                var oldTaxIdNumber = string.Empty;
                xOldValue = xCompany.Attributes["oldtaxidnumber"];
                if (xOldValue != null)
                  oldTaxIdNumber = xOldValue.Value; 
                else if (xTaxIdNumber != null)
                  oldTaxIdNumber = xTaxIdNumber.Value; 
                  
                var oldFiscalCode = string.Empty;
                xOldValue = xCompany.Attributes["oldfiscalcode"];
                if (xOldValue != null)
                  oldFiscalCode = xOldValue.Value; 
                else if (xFiscalCode != null)
                  oldFiscalCode = xFiscalCode.Value; 

                querystr = "UPDATE [EB_ConfigurationsCompanies] SET [DisableDate]='" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', [TBModified]='" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', [TBModifiedID]=-1 WHERE [ConfigurationGUID]='" + ConfigurationCode.Replace("'", "''") + "' AND [DBServer]='" + DBServer.Replace("'", "''") + "' AND [Name]='" + Reference.Replace("'", "''") + "' AND [DBName]='" + oldName.Replace("'", "''") + "' AND [CompanyName]='" + oldCompanyName.Replace("'", "''") + "' AND [TaxIdNumber]='" + oldTaxIdNumber.Replace("'", "''") + "' AND [FiscalCode]='" + oldFiscalCode.Replace("'", "''") + "' AND ISNULL([DisableDate],'17991231')= '17991231'";
                try {
                  SqlCommand updateCommand = new(querystr, aSQLConn);
                  _ = updateCommand.ExecuteNonQuery();
                } catch (Exception E) {
                  _ = K2ServiceLog.LogException(null, Logger, "K2Configuration", "UpdateCompanyDatabases", E);
                  return false;
                }
              }

              // All four current attributes must be present to stamp or insert the company.
              if (xName != null && xCompanyNameAttributeName != null && xTaxIdNumber != null && xFiscalCode != null) {
                bool IsCurrent = false;
                var xCurrent = xCompany.Attributes["current"];
                if (xCurrent != null)
                  _ = bool.TryParse(xCurrent.Value, out IsCurrent);

                // A current company without a stored GUID reuses one from an earlier current
                // company in this call; any other company gets a new upper-case GUID.
                if (string.IsNullOrWhiteSpace(CompanyID)) {
                  if (IsCurrent && !string.IsNullOrWhiteSpace(CurrentCompany))
                    CompanyID = CurrentCompany;
                  else
                    CompanyID = Guid.NewGuid().ToString().ToUpper();
                }

                if (IsCurrent)
                  CurrentCompany = CompanyID;

                // A current company forces its GUID to CurrentCompany; others keep a non-empty
                // stored GUID.
                querystr = "UPDATE [EB_ConfigurationsCompanies] SET [PingDate]='" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', " + ((IsCurrent && !string.IsNullOrWhiteSpace(CurrentCompany)) ? "[CompanyGUID]='" + CurrentCompany.Replace("'", "''") + "', " : "[CompanyGUID]=CASE WHEN ISNULL([CompanyGUID], '')<>'' THEN [CompanyGUID] ELSE '" + CompanyID.Replace("'", "''") + "' END, ") + "[TBModified]='" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', [TBModifiedID]=-1 WHERE [ConfigurationGUID]='" + ConfigurationCode.Replace("'", "''") + "' AND [DBServer]='" + DBServer.Replace("'", "''") + "' AND [Name]='" + Reference.Replace("'", "''") + "' AND [DBName]='" + xName.Value.Replace("'", "''") + "' AND [CompanyName]='" + xCompanyNameAttributeName.Value.Replace("'", "''") + "' AND [TaxIdNumber]='" + xTaxIdNumber.Value.Replace("'", "''") + "' AND [FiscalCode]='" + xFiscalCode.Value.Replace("'", "''") + "' AND ISNULL([DisableDate],'17991231')= '17991231'";
                try {
                  SqlCommand updateCommand = new(querystr, aSQLConn);
                  if (updateCommand.ExecuteNonQuery() == 0) {
                    querystr = "INSERT INTO [EB_ConfigurationsCompanies] ([ConfigurationGUID], [EnableDate], [DBServer], [Name], [DBName], [CompanyName], [TaxIdNumber], [FiscalCode], [DisableDate], [PingDate], [CompanyGUID], [TBCreated], [TBModified], [TBCreatedID], [TBModifiedID]) VALUES('" + ConfigurationCode.Replace("'", "''") + "', '" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', '" + DBServer.Replace("'", "''") + "', '" + Reference.Replace("'", "''") + "', '" + xName.Value.Replace("'", "''") + "', '" + xCompanyNameAttributeName.Value.Replace("'", "''") + "', '" + xTaxIdNumber.Value.Replace("'", "''") + "', '" + xFiscalCode.Value.Replace("'", "''") + "', '17991231', '17991231', '" + CompanyID.Replace("'", "''") + "', '" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', '" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', -1, -1)";
                    SqlCommand insertCommand = new(querystr, aSQLConn);
                    if (insertCommand.ExecuteNonQuery() != 1)
                      return false;
                  }
                } catch (Exception E) {
                  _ = K2ServiceLog.LogException(null, Logger, "K2Configuration", "UpdateCompanyDatabases", E);
                  return false;
                }
              }
            }
          }
        }
      }

      return !string.IsNullOrWhiteSpace(CurrentCompany);
    }
    /// <summary>
    /// Checks Database elements carrying an ID against the companies table and writes them back,
    /// returning null on database errors, a translated message on the first failure, and an empty
    /// string when every entry passed. Unlike VerifyHostAddresses, any entry whose stored GUID
    /// differs from its ID fails at once, even when the list has several entries.
    /// </summary>
    internal static string? VerifyCompanyDatabases(string ConfigurationID, DateTime TBModified, XmlNodeList Companies, SqlConnection aSQLConn, ILogger? Logger) {
      foreach (XmlNode xCompany in Companies) {
        if (xCompany.Attributes != null) {
          var xCompanyID = xCompany.Attributes["ID"];
          if (xCompanyID != null && !string.IsNullOrWhiteSpace(xCompanyID.Value)) {
            var xDBServer = xCompany.Attributes["server"];
            var xCompanyName = xCompany.Attributes["company"];

            if (xDBServer != null && !string.IsNullOrWhiteSpace(xDBServer.Value) && xCompanyName != null && !string.IsNullOrWhiteSpace(xCompanyName.Value)) {
              var Reference = xCompanyID.Value;
              var CompanyID = string.Empty;
              var DBServer = xDBServer.Value;
              var Name = xCompanyName.Value;

              var querystr = "SELECT TOP 1 [CompanyGUID] FROM [EB_ConfigurationsCompanies] WHERE [ConfigurationGUID]='" + ConfigurationID.Replace("'", "''") + "' AND [DBServer]='" + DBServer.Replace("'", "''") + "' AND [Name]='" + Name.Replace("'", "''") + "' AND ISNULL([DisableDate], '17991231')='17991231'";

              SqlDataReader? rdr = null;
              try {
                SqlCommand selectCommand = new(querystr, aSQLConn);
                rdr = selectCommand.ExecuteReader();
                if (rdr.Read()) {
                  if (!rdr.IsDBNull(0))
                    CompanyID = rdr.GetString(0);
                }
                rdr.Close();
              } catch (Exception E) {
                _ = K2ServiceLog.LogException(null, Logger, "K2Configuration", "VerifyCompanyDatabases", E);
                if (rdr != null && !rdr.IsClosed)
                  rdr.Close();
                return null;
              }

              // Only an entry whose stored GUID equals its ID goes on to be disabled, stamped or
              // inserted.
              if (CompanyID == Reference) {
                var xName = xCompany.Attributes["name"];
                var xCompanyNameAttributeName = xCompany.Attributes["companyname"];
                var xTaxIdNumber = xCompany.Attributes["taxidnumber"];
                var xFiscalCode = xCompany.Attributes["fiscalcode"];

                var OldDisabled = false;
                if (xCompany.Attributes["oldname"] != null || xCompany.Attributes["oldcompanyname"] != null || xCompany.Attributes["oldtaxidnumber"] != null || xCompany.Attributes["oldfiscalcode"] != null) {
                  var oldName = string.Empty;
                  var xOldValue = xCompany.Attributes["oldname"];
                  if (xOldValue != null)
                    oldName = xOldValue.Value; 
                  else if (xName != null)
                    oldName = xName.Value; 
                  
                  var oldCompanyName = string.Empty;
                  xOldValue = xCompany.Attributes["oldcompanyname"];
                  if (xOldValue != null)
                    oldCompanyName = xOldValue.Value; 
                  else if (xCompanyNameAttributeName != null)
                    oldCompanyName = xCompanyNameAttributeName.Value; 

                  var oldTaxIdNumber = string.Empty;
                  xOldValue = xCompany.Attributes["oldtaxidnumber"];
                  if (xOldValue != null)
                    oldTaxIdNumber = xOldValue.Value; 
                  else if (xTaxIdNumber != null)
                    oldTaxIdNumber = xTaxIdNumber.Value; 
                  
                  var oldFiscalCode = string.Empty;
                  xOldValue = xCompany.Attributes["oldfiscalcode"];
                  if (xOldValue != null)
                    oldFiscalCode = xOldValue.Value; 
                  else if (xFiscalCode != null)
                    oldFiscalCode = xFiscalCode.Value; 

                  querystr = "UPDATE [EB_ConfigurationsCompanies] SET [DisableDate]='" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', [TBModified]='" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', [TBModifiedID]=-1 WHERE [ConfigurationGUID]='" + ConfigurationID.Replace("'", "''") + "' AND [DBServer]='" + DBServer.Replace("'", "''") + "' AND [Name]='" + Name.Replace("'", "''") + "' AND [DBName]='" + oldName.Replace("'", "''") + "' AND [CompanyName]='" + oldCompanyName.Replace("'", "''") + "' AND [TaxIdNumber]='" + oldTaxIdNumber.Replace("'", "''") + "' AND [FiscalCode]='" + oldFiscalCode.Replace("'", "''") + "' AND ISNULL([DisableDate],'17991231')= '17991231'";
                  var updateCommand = new SqlCommand(querystr, aSQLConn);
                  try {
                    // The old values must identify exactly one active row; otherwise
                    // disableCompanyFailed is returned.
                    if (updateCommand.ExecuteNonQuery() != 1)
                      return K2Translate.disableCompanyFailed();

                    OldDisabled = true;
                  } catch (Exception E) {
                    _ = K2ServiceLog.LogException(null, Logger, "K2Configuration", "VerifyCompanyDatabases", E);
                    return null;
                  }
                }

                if (xName == null || xCompanyNameAttributeName == null || xTaxIdNumber == null || xFiscalCode == null)
                  continue;

                querystr = "UPDATE [EB_ConfigurationsCompanies] SET [PingDate]='" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', [CompanyGUID]=CASE WHEN ISNULL([CompanyGUID], '')<>'' THEN [CompanyGUID] ELSE '" + CompanyID.Replace("'", "''") + "' END, [TBModified]='" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', [TBModifiedID]=-1 WHERE [ConfigurationGUID]='" + ConfigurationID.Replace("'", "''") + "' AND [DBServer]='" + DBServer.Replace("'", "''") + "' AND [Name]='" + Name.Replace("'", "''") + "' AND [DBName]='" + xName.Value.Replace("'", "''") + "' AND [CompanyName]='" + xCompanyNameAttributeName.Value.Replace("'", "''") + "' AND [TaxIdNumber]='" + xTaxIdNumber.Value.Replace("'", "''") + "' AND [FiscalCode]='" + xFiscalCode.Value.Replace("'", "''") + "' AND ISNULL([DisableDate],'17991231')='17991231'";
                try {
                  SqlCommand updateCommand = new(querystr, aSQLConn);
                  if (updateCommand.ExecuteNonQuery() == 0) {
                    querystr = "INSERT INTO [EB_ConfigurationsCompanies] ([ConfigurationGUID], [EnableDate], [DBServer], [Name], [DBName], [CompanyName], [TaxIdNumber], [FiscalCode], [DisableDate], [PingDate], [CompanyGUID], [TBCreated], [TBModified], [TBCreatedID], [TBModifiedID]) VALUES('" + ConfigurationID.Replace("'", "''") + "', '" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', '" + DBServer.Replace("'", "''") + "', '" + Name.Replace("'", "''") + "', '" + xName.Value.Replace("'", "''") + "', '" + xCompanyNameAttributeName.Value.Replace("'", "''") + "', '" + xTaxIdNumber.Value.Replace("'", "''") + "', '" + xFiscalCode.Value.Replace("'", "''") + "', '17991231', '17991231', '" + Reference.Replace("'", "''") + "', '" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', '" + TBModified.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', -1, -1)";
                    var insertCommand = new SqlCommand(querystr, aSQLConn);
                    // As for hosts, an insert is allowed only after an old row was disabled in
                    // this call and must affect exactly one row; otherwise pingCompanyFailed is
                    // returned.
                    if (!OldDisabled || insertCommand.ExecuteNonQuery() != 1)
                      return K2Translate.pingCompanyFailed();
                  }
                } catch (Exception E) {
                  _ = K2ServiceLog.LogException(null, Logger, "K2Configuration", "VerifyCompanyDatabases", E);
                  return null;
                }
                continue;
              } else
                return K2Translate.comapnyIDInvalid();
            }
            // An ID without a non-blank server and company fails the check.
            return K2Translate.comapnyInvalid();
          }
          return K2Translate.comapnyInvalid();
        }
      }
      // Reached when every entry passed, or when the list is empty.
      return string.Empty;
    }
    #endregion
  }
}
