/*
 * Adds a nullable syncro flag and a privatekey string to the K2Sql fields, resolving them in
 * ToBeSaved against reference, environment and current instances and overlaying them in Merge.
 */
namespace MeldeVia.Server
{
  public class K2ConfigSql : K2Sql
  {
    public bool? syncro { get; set; }
    public string privatekey { get; set; }

    // ToBeSaved
    public bool IsNull()
    {
      return base.IsNull()
        && syncro == null
        && privatekey == null;
    }

    internal static K2ConfigSql ToBeSaved(K2ConfigSql k2SettingsRef, bool bIgnoreRef, K2ConfigSql k2Settings, K2ConfigSql k2SettingsCurr, ref bool bChanged)
    {
      // Default values
      if (k2SettingsRef == null) k2SettingsRef = new K2ConfigSql(); // K2 defaults
      if (k2Settings == null) k2Settings = new K2ConfigSql(); // Env refs
      if (k2SettingsCurr == null) k2SettingsCurr = new K2ConfigSql(); // Args

      // General analysis
      K2ConfigSql k2Return = new K2ConfigSql(K2Sql.ToBeSaved(k2SettingsRef, bIgnoreRef, k2Settings, k2SettingsCurr, ref bChanged));
      // Same pattern as K2CompanySql: base fields first, then each own field with the caller's
      // bIgnoreRef.
      k2Return.syncro = K2SettingsAPI.ToBeSaved<bool>(k2SettingsRef.syncro, bIgnoreRef, k2Settings.syncro, k2SettingsCurr.syncro, ref bChanged);
      k2Return.privatekey = K2SettingsAPI.ToBeSaved<string>(k2SettingsRef.privatekey, bIgnoreRef, k2Settings.privatekey, k2SettingsCurr.privatekey, ref bChanged);

      // SQL Result
      if (k2Return.IsNull()) return null;
      // The base flag is kept only when bIgnoreRef is true and both syncro and privatekey equal
      // the reference; a null syncro matches only a null reference value.
      k2Return.m_SameAsReference = k2Return.m_SameAsReference && bIgnoreRef
        && k2Return.syncro == k2SettingsRef.syncro
        && k2Return.privatekey == k2SettingsRef.privatekey;
      return k2Return;
    }
    // ToBeSaved ---------------

    // Constructor
    public K2ConfigSql() { }

    // Copy constructor
    public K2ConfigSql(K2ConfigSql refSql)
    {
      Merge(refSql);
    }

    // Cast operator
    public K2ConfigSql(K2Sql refSql)
    {
      base.Merge(refSql);
    }

    // Merge
    public void Merge(K2ConfigSql envConfigSql)
    {
      base.Merge(envConfigSql);
      if (envConfigSql != null)
      {
        // syncro is copied whenever it has a value, so false overrides a current true, while
        // privatekey needs non-blank text.
        if (envConfigSql.syncro != null) syncro = envConfigSql.syncro;
        if (!string.IsNullOrWhiteSpace(envConfigSql.privatekey)) privatekey = envConfigSql.privatekey;
      }
    }
  }
}
