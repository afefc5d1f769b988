/*
 * Holds one mail address and its display text. ToBeSaved resolves both from reference, environment
 * and current instances and returns null when both are null, and Merge overlays non-blank values.
 */
using Newtonsoft.Json;

namespace MeldeVia.Server
{
  public class K2eMailAddress
  {
    /// <summary>
    /// Set only by ToBeSaved and excluded from JSON.
    /// </summary>
    [JsonIgnore]
    public bool m_SameAsReference = false;
    public string address { get; set; }
    public string display { get; set; }

    // ToBeSaved
    public bool IsNull()
    {
      return address == null
        && display == null;
    }

    internal static K2eMailAddress ToBeSaved(K2eMailAddress k2SettingsRef, bool bIgnoreRef, K2eMailAddress k2Settings, K2eMailAddress k2SettingsCurr, ref bool bChanged)
    {
      // Default values
      if (k2SettingsRef == null) k2SettingsRef = new K2eMailAddress(); // K2 defaults
      if (k2Settings == null) k2Settings = new K2eMailAddress(); // Env refs
      if (k2SettingsCurr == null) k2SettingsCurr = new K2eMailAddress(); // Args

      // General analysis
      K2eMailAddress k2Return = new K2eMailAddress();
      k2Return.address = K2SettingsAPI.ToBeSaved<string>(k2SettingsRef.address, bIgnoreRef, k2Settings.address, k2SettingsCurr.address, ref bChanged);
      k2Return.display = K2SettingsAPI.ToBeSaved<string>(k2SettingsRef.display, bIgnoreRef, k2Settings.display, k2SettingsCurr.display, ref bChanged);

      // eMailAddress Result
      if (k2Return.IsNull()) return null;
      // True only when bIgnoreRef is true and both strings equal the reference. K2eMail passes
      // true for list entries, so there the flag depends on the values alone.
      k2Return.m_SameAsReference = bIgnoreRef
        && k2Return.address == k2SettingsRef.address
        && k2Return.display == k2SettingsRef.display;
      return k2Return;
    }
    // ToBeSaved ---------------

    // Constructor
    public K2eMailAddress() { }

    // Copy constructor
    public K2eMailAddress(K2eMailAddress refAddress)
    {
      Merge(refAddress);
    }

    // Merge
    public void Merge(K2eMailAddress envAdress)
    {
      if (envAdress != null)
      {
        // Null, empty or whitespace text never overwrites, so an existing display cannot be
        // cleared by merging.
        if (!string.IsNullOrWhiteSpace(envAdress.address)) address = envAdress.address;
        if (!string.IsNullOrWhiteSpace(envAdress.display)) display = envAdress.display;
      }
    }
  }
}
