/*
 * Holds SMTP server settings: host, port, user, password, ssl, sslmode and timeout, all nullable.
 * ToBeSaved resolves each one from reference, environment and current instances through
 * K2SettingsAPI.ToBeSaved and returns null when all are null. Merge overlays incoming values,
 * skipping blank strings and null values.
 */
using Newtonsoft.Json;

namespace MeldeVia.Server
{
  public class K2eMailServer
  {
    /// <summary>
    /// Set by ToBeSaved; the JsonIgnore attribute keeps it out of serialized settings.
    /// </summary>
    [JsonIgnore]
    public bool m_SameAsReference = false;
    public string host { get; set; }
    public int? port { get; set; }
    public string user { get; set; }
    public string password { get; set; }
    public bool? ssl { get; set; }
    public SslMode? sslmode { get; set; }
    public int? timeout { get; set; }

    // ToBeSaved
    public bool IsNull()
    {
      // An empty string counts as set here, unlike in Merge, where blank strings are skipped.
      return host == null
        && port == null
        && user == null
        && password == null
        && ssl == null
        && sslmode == null
        && timeout == null;
    }

    internal static K2eMailServer ToBeSaved(K2eMailServer k2SettingsRef, bool bIgnoreRef, K2eMailServer k2Settings, K2eMailServer k2SettingsCurr, ref bool bChanged)
    {
      // Default values
      if (k2SettingsRef == null) k2SettingsRef = new K2eMailServer(); // K2 defaults
      if (k2Settings == null) k2Settings = new K2eMailServer(); // Env refs
      if (k2SettingsCurr == null) k2SettingsCurr = new K2eMailServer(); // Args

      // General analysis
      K2eMailServer k2Return = new K2eMailServer();
      // Every field uses the same bIgnoreRef, and bChanged is threaded by ref through all seven
      // calls.
      k2Return.host = K2SettingsAPI.ToBeSaved<string>(k2SettingsRef.host, bIgnoreRef, k2Settings.host, k2SettingsCurr.host, ref bChanged);
      k2Return.port = K2SettingsAPI.ToBeSaved<int>(k2SettingsRef.port, bIgnoreRef, k2Settings.port, k2SettingsCurr.port, ref bChanged);
      k2Return.user = K2SettingsAPI.ToBeSaved<string>(k2SettingsRef.user, bIgnoreRef, k2Settings.user, k2SettingsCurr.user, ref bChanged);
      k2Return.password = K2SettingsAPI.ToBeSaved<string>(k2SettingsRef.password, bIgnoreRef, k2Settings.password, k2SettingsCurr.password, ref bChanged);
      k2Return.ssl = K2SettingsAPI.ToBeSaved<bool>(k2SettingsRef.ssl, bIgnoreRef, k2Settings.ssl, k2SettingsCurr.ssl, ref bChanged);
      k2Return.sslmode = K2SettingsAPI.ToBeSaved<SslMode>(k2SettingsRef.sslmode, bIgnoreRef, k2Settings.sslmode, k2SettingsCurr.sslmode, ref bChanged);
      k2Return.timeout = K2SettingsAPI.ToBeSaved<int>(k2SettingsRef.timeout, bIgnoreRef, k2Settings.timeout, k2SettingsCurr.timeout, ref bChanged);

      // SMTP Result
      if (k2Return.IsNull()) return null;
      // Compares all seven resolved values with the reference. Nullable == treats two nulls as
      // equal, so a null port against a null reference port still matches.
      k2Return.m_SameAsReference = bIgnoreRef
        && k2Return.host == k2SettingsRef.host
        && k2Return.port == k2SettingsRef.port
        && k2Return.user == k2SettingsRef.user
        && k2Return.password == k2SettingsRef.password
        && k2Return.ssl == k2SettingsRef.ssl
        && k2Return.sslmode == k2SettingsRef.sslmode
        && k2Return.timeout == k2SettingsRef.timeout;
      return k2Return;
    }
    // ToBeSaved ---------------

    // Constructor
    public K2eMailServer() { }

    // Copy constructor
    public K2eMailServer(K2eMailServer refServer)
    {
      // Copies only the values Merge accepts, so a blank host, user or password stays null.
      Merge(refServer);
    }

    // Merge
    public void Merge(K2eMailServer envServer)
    {
      if (envServer != null)
      {
        if (!string.IsNullOrWhiteSpace(envServer.host)) host = envServer.host;
        // Value fields are taken whenever they are non-null, so port 0 or ssl false replaces the
        // current value.
        if (envServer.port != null) port = envServer.port;
        if (!string.IsNullOrWhiteSpace(envServer.user)) user = envServer.user;
        // A blank password is ignored, so merging cannot clear a stored password.
        if (!string.IsNullOrWhiteSpace(envServer.password)) password = envServer.password;
        if (envServer.ssl != null) ssl = envServer.ssl;
        if (envServer.sslmode != null) sslmode = envServer.sslmode;
        if (envServer.timeout != null) timeout = envServer.timeout;
      }
    }
  }
}
