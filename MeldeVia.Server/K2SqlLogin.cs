/*
 * Extends K2Login with a server string, resolved in ToBeSaved after the K2Login fields and
 * overlaid in Merge only when non-blank; ToBeSaved returns null when nothing is set.
 */
namespace MeldeVia.Server
{
  public class K2SqlLogin : K2Login
  {
    public string server { get; set; }

    // ToBeSaved
    public bool IsNull()
    {
      return base.IsNull()
        && server == null;
    }

    internal static K2SqlLogin ToBeSaved(K2SqlLogin k2SettingsRef, bool bIgnoreRef, K2SqlLogin k2Settings, K2SqlLogin k2SettingsCurr, ref bool bChanged)
    {
      // Default values
      if (k2SettingsRef == null) k2SettingsRef = new K2SqlLogin(); // K2 defaults
      if (k2Settings == null) k2Settings = new K2SqlLogin(); // Env refs
      if (k2SettingsCurr == null) k2SettingsCurr = new K2SqlLogin(); // Args

      // General analysis
      K2SqlLogin k2Return = new K2SqlLogin(K2Login.ToBeSaved(k2SettingsRef, bIgnoreRef, k2Settings, k2SettingsCurr, ref bChanged));
      k2Return.server = K2SettingsAPI.ToBeSaved<string>(k2SettingsRef.server, bIgnoreRef, k2Settings.server, k2SettingsCurr.server, ref bChanged);

      // SQL Result
      if (k2Return.IsNull()) return null;
      // Keeps the base flag only when bIgnoreRef is true and server matches the reference.
      k2Return.m_SameAsReference = k2Return.m_SameAsReference && bIgnoreRef
        && k2Return.server == k2SettingsRef.server;
      return k2Return;
    }
    // ToBeSaved ---------------

    // Constructor
    public K2SqlLogin() { }

    // Copy constructor
    public K2SqlLogin(K2SqlLogin refLogin)
    {
      // Copies through Merge, so a blank server is not taken over.
      Merge(refLogin);
    }

    // Cast operator
    public K2SqlLogin(K2Login refLogin)
    {
      // Copies just the K2Login fields; server stays null.
      base.Merge(refLogin);
    }

    // Merge
    public void Merge(K2SqlLogin envLogin)
    {
      base.Merge(envLogin);
      // This null check covers only server; envLogin has already been handed to base.Merge as it
      // is.
      if (envLogin != null)
        if (!string.IsNullOrWhiteSpace(envLogin.server)) server = envLogin.server;
    }
  }
}
