/*
 * Holds subscription, company and user strings on top of the K2Sql fields, and handles them the
 * way K2Sql does. ToBeSaved resolves every field from a reference, an environment and a current
 * instance, and yields null when nothing is left. Merge overlays non-blank values. Encrypt and
 * Decrypt rewrite non-blank fields in place through K2Crypt, after the base fields.
 */
namespace MeldeVia.Server
{
  public class K2CompanySql : K2Sql
  {
    public string subscription { get; set; }
    public string company { get; set; }
    public string user { get; set; }

    // ToBeSaved
    public bool IsNull()
    {
      return base.IsNull()
        && subscription == null
        && company == null
        && user == null;
    }

    internal static K2CompanySql ToBeSaved(K2CompanySql k2SettingsRef, bool bIgnoreRef, K2CompanySql k2Settings, K2CompanySql k2SettingsCurr, ref bool bChanged)
    {
      // Default values
      if (k2SettingsRef == null) k2SettingsRef = new K2CompanySql(); // K2 defaults
      if (k2Settings == null) k2Settings = new K2CompanySql(); // Env refs
      if (k2SettingsCurr == null) k2SettingsCurr = new K2CompanySql(); // Args

      // General analysis
      K2CompanySql k2Return = new K2CompanySql(K2Sql.ToBeSaved(k2SettingsRef, bIgnoreRef, k2Settings, k2SettingsCurr, ref bChanged));
      // The base fields are resolved first by K2Sql.ToBeSaved and wrapped through the K2Sql
      // constructor. Each own field then goes through K2SettingsAPI.ToBeSaved with the same
      // bIgnoreRef, and bChanged is threaded by ref through every call.
      k2Return.subscription = K2SettingsAPI.ToBeSaved<string>(k2SettingsRef.subscription, bIgnoreRef, k2Settings.subscription, k2SettingsCurr.subscription, ref bChanged);
      k2Return.company = K2SettingsAPI.ToBeSaved<string>(k2SettingsRef.company, bIgnoreRef, k2Settings.company, k2SettingsCurr.company, ref bChanged);
      k2Return.user = K2SettingsAPI.ToBeSaved<string>(k2SettingsRef.user, bIgnoreRef, k2Settings.user, k2SettingsCurr.user, ref bChanged);

      // SQL Result
      if (k2Return.IsNull()) return null;
      // Reached only when some field is set. The base flag survives only if bIgnoreRef is true and
      // all three strings equal the reference by value, so with bIgnoreRef false the result is
      // never marked as same as reference.
      k2Return.m_SameAsReference = k2Return.m_SameAsReference && bIgnoreRef
        && k2Return.subscription == k2SettingsRef.subscription
        && k2Return.company == k2SettingsRef.company
        && k2Return.user == k2SettingsRef.user;
      return k2Return;
    }
    // ToBeSaved ---------------

    // Constructor
    public K2CompanySql() { }

    // Copy constructor
    public K2CompanySql(K2CompanySql refSql)
    {
      // Builds the copy through Merge, so blank or whitespace strings in refSql stay null here.
      Merge(refSql);
    }

    // Cast operator
    public K2CompanySql(K2Sql refSql)
    {
      // Only the base fields are copied; subscription, company and user stay null.
      base.Merge(refSql);
    }

    // Merge
    public void Merge(K2CompanySql envSql)
    {
      base.Merge(envSql);
      if (envSql != null)
      {
        // Whitespace-only values do not overwrite, so an incoming company of "  " keeps the
        // current company.
        if (!string.IsNullOrWhiteSpace(envSql.subscription)) subscription = envSql.subscription;
        if (!string.IsNullOrWhiteSpace(envSql.company)) company = envSql.company;
        if (!string.IsNullOrWhiteSpace(envSql.user)) user = envSql.user;
      }
    }

    public static void Decrypt(K2CompanySql sql, string Key)
    {
      K2Sql.Decrypt(sql, Key);

      // sql is dereferenced directly, so it must not be null; null or whitespace fields are left
      // as they are.
      if (!string.IsNullOrWhiteSpace(sql.subscription)) sql.subscription = K2Crypt.DecryptString(sql.subscription, Key);
      if (!string.IsNullOrWhiteSpace(sql.company)) sql.company = K2Crypt.DecryptString(sql.company, Key);
      if (!string.IsNullOrWhiteSpace(sql.user)) sql.user = K2Crypt.DecryptString(sql.user, Key);
    }

    public static void Encrypt(K2CompanySql sql, string Key)
    {
      K2Sql.Encrypt(sql, Key);

      if (!string.IsNullOrWhiteSpace(sql.subscription)) sql.subscription = K2Crypt.EncryptString(sql.subscription, Key);
      if (!string.IsNullOrWhiteSpace(sql.company)) sql.company = K2Crypt.EncryptString(sql.company, Key);
      if (!string.IsNullOrWhiteSpace(sql.user)) sql.user = K2Crypt.EncryptString(sql.user, Key);
    }
  }
}
