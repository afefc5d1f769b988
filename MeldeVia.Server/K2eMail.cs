/*
 * Describes mail settings as a useaim flag, a from address, to, cc and bcc address lists and an
 * smtp server, with nested parts delegated to K2eMailAddress and K2eMailServer. ToBeSaved resolves
 * each part from a reference, an environment and a current instance, pairing list entries by
 * position, and returns null when nothing remains. Merge overlays another instance onto this one,
 * creating missing nested objects as copies and merging list entries by position.
 * m_SameAsReference records whether a ToBeSaved result matches the reference and is left out of
 * JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace MeldeVia.Server
{
  public class K2eMail
  {
    [JsonIgnore]
    public bool m_SameAsReference = false;
    public bool? useaim { get; set; }
    public K2eMailAddress from { get; set; }
    public IEnumerable<K2eMailAddress> to { get; set; }
    /// <summary>
    /// Append yields a new sequence rather than adding to the old one, so the result is assigned
    /// back; a null list starts as empty.
    /// </summary>
    public void AddTo(K2eMailAddress address)
    {
      if (to == null)
        to = Enumerable.Empty<K2eMailAddress>();
      to = to.Append(address);
    }
    public IEnumerable<K2eMailAddress> cc { get; set; }
    public void AddCC(K2eMailAddress address)
    {
      if (cc == null)
        cc = Enumerable.Empty<K2eMailAddress>();
      cc = cc.Append(address);
    }
    public IEnumerable<K2eMailAddress> bcc { get; set; }
    public void AddBCC(K2eMailAddress address)
    {
      if (bcc == null)
        bcc = Enumerable.Empty<K2eMailAddress>();
      bcc = bcc.Append(address);
    }
    public K2eMailServer smtp { get; set; }

    // ToBeSaved
    public bool IsNull()
    {
      // Lists count as empty when null or without elements, and from and smtp count as empty when
      // null or empty by their own IsNull.
      return useaim == null
        && (from == null || from.IsNull())
        && (to == null || to.Count() == 0)
        && (cc == null || cc.Count() == 0)
        && (bcc == null || bcc.Count() == 0)
        && (smtp == null || smtp.IsNull());
    }

    internal static K2eMail ToBeSaved(K2eMail k2SettingsRef, bool bIgnoreRef, K2eMail k2Settings, K2eMail k2SettingsCurr, ref bool bChanged)
    {
      // Default values
      if (k2SettingsRef == null) k2SettingsRef = new K2eMail(); // K2 defaults
      if (k2Settings == null) k2Settings = new K2eMail(); // Env refs
      if (k2SettingsCurr == null) k2SettingsCurr = new K2eMail(); // Args

      // General analysis
      K2eMail k2Return = new K2eMail();
      k2Return.useaim = K2SettingsAPI.ToBeSaved<bool>(k2SettingsRef.useaim, bIgnoreRef, k2Settings.useaim, k2SettingsCurr.useaim, ref bChanged);
      k2Return.from = K2eMailAddress.ToBeSaved(k2SettingsRef.from, bIgnoreRef, k2Settings.from, k2SettingsCurr.from, ref bChanged);
      // c is the length of the longest of the three to lists. For example, env 1, reference 2 and
      // current 3 give c = 3, and any source shorter than index i contributes null at that index.
      int c = 0;
      if (k2Settings.to != null)
        c = k2Settings.to.Count();
      if (k2SettingsRef.to != null && k2SettingsRef.to.Count() > c)
        c = k2SettingsRef.to.Count();
      if (k2SettingsCurr.to != null && k2SettingsCurr.to.Count() > c)
        c = k2SettingsCurr.to.Count();
      if (c > 0)
      {
        k2Return.to = Enumerable.Empty<K2eMailAddress>();
        bool bSameAsReference = true;
        for (int i = 0; i < c; i++)
        {
          // List entries are always resolved with bIgnoreRef true, whatever the caller passed.
          K2eMailAddress k2 = K2eMailAddress.ToBeSaved(
            k2SettingsRef.to != null && i < k2SettingsRef.to.Count() ? k2SettingsRef.to.ElementAt(i) : null, true,
            k2Settings.to != null && i < k2Settings.to.Count() ? k2Settings.to.ElementAt(i) : null,
            k2SettingsCurr.to != null && i < k2SettingsCurr.to.Count() ? k2SettingsCurr.to.ElementAt(i) : null,
            ref bChanged);
          // Positions that resolve to null are dropped, so later entries move up and the result
          // can be shorter than c.
          if (k2 != null)
          {
            k2Return.to = k2Return.to.Append(k2);
            bSameAsReference &= k2.m_SameAsReference;
          }
        }
        // A list whose kept entries all match the reference, or that kept none, is set to null so
        // it is not saved. For example, two entries that both match give to = null.
        if (bSameAsReference)
          k2Return.to = null;
      }
      // cc is resolved exactly as to.
      c = 0;
      if (k2Settings.cc != null)
        c = k2Settings.cc.Count();
      if (k2SettingsRef.cc != null && k2SettingsRef.cc.Count() > c)
        c = k2SettingsRef.cc.Count();
      if (k2SettingsCurr.cc != null && k2SettingsCurr.cc.Count() > c)
        c = k2SettingsCurr.cc.Count();
      if (c > 0)
      {
        k2Return.cc = Enumerable.Empty<K2eMailAddress>();
        bool bSameAsReference = true;
        for (int i = 0; i < c; i++)
        {
          K2eMailAddress k2 = K2eMailAddress.ToBeSaved(
            k2SettingsRef.cc != null && i < k2SettingsRef.cc.Count() ? k2SettingsRef.cc.ElementAt(i) : null, true,
            k2Settings.cc != null && i < k2Settings.cc.Count() ? k2Settings.cc.ElementAt(i) : null,
            k2SettingsCurr.cc != null && i < k2SettingsCurr.cc.Count() ? k2SettingsCurr.cc.ElementAt(i) : null,
            ref bChanged);
          if (k2 != null)
          {
            k2Return.cc = k2Return.cc.Append(k2);
            bSameAsReference &= k2.m_SameAsReference;
          }
        }
        if (bSameAsReference)
          k2Return.cc = null;
      }
      // bcc is resolved exactly as to.
      c = 0;
      if (k2Settings.bcc != null)
        c = k2Settings.bcc.Count();
      if (k2SettingsRef.bcc != null && k2SettingsRef.bcc.Count() > c)
        c = k2SettingsRef.bcc.Count();
      if (k2SettingsCurr.bcc != null && k2SettingsCurr.bcc.Count() > c)
        c = k2SettingsCurr.bcc.Count();
      if (c > 0)
      {
        k2Return.bcc = Enumerable.Empty<K2eMailAddress>();
        bool bSameAsReference = true;
        for (int i = 0; i < c; i++)
        {
          K2eMailAddress k2 = K2eMailAddress.ToBeSaved(
            k2SettingsRef.bcc != null && i < k2SettingsRef.bcc.Count() ? k2SettingsRef.bcc.ElementAt(i) : null, true,
            k2Settings.bcc != null && i < k2Settings.bcc.Count() ? k2Settings.bcc.ElementAt(i) : null,
            k2SettingsCurr.bcc != null && i < k2SettingsCurr.bcc.Count() ? k2SettingsCurr.bcc.ElementAt(i) : null,
            ref bChanged);
          if (k2 != null)
          {
            k2Return.bcc = k2Return.bcc.Append(k2);
            bSameAsReference &= k2.m_SameAsReference;
          }
        }
        if (bSameAsReference)
          k2Return.bcc = null;
      }
      // smtp, like from, uses the caller's bIgnoreRef.
      k2Return.smtp = K2eMailServer.ToBeSaved(k2SettingsRef.smtp, bIgnoreRef, k2Settings.smtp, k2SettingsCurr.smtp, ref bChanged);

      // eMail Result
      if (k2Return.IsNull()) return null;
      // from and smtp count as matching when both are null or when the result's own flag is set. A
      // null result from against a non-null reference from clears the flag.
      k2Return.m_SameAsReference = bIgnoreRef
        && k2Return.useaim == k2SettingsRef.useaim
        && ((k2Return.from == null && k2SettingsRef.from == null) || (k2Return.from != null && k2Return.from.m_SameAsReference))
        && ((k2Return.smtp == null && k2SettingsRef.smtp == null) || (k2Return.smtp != null && k2Return.smtp.m_SameAsReference));
      // A list left non-null here always holds an entry whose flag is false, so any saved list
      // clears the flag.
      if (k2Return.m_SameAsReference && k2Return.to != null)
        foreach (K2eMailAddress to in k2Return.to)
          if (to == null || !to.m_SameAsReference)
            k2Return.m_SameAsReference = false;
      if (k2Return.m_SameAsReference && k2Return.cc != null)
        foreach (K2eMailAddress cc in k2Return.cc)
          if (cc == null || !cc.m_SameAsReference)
            k2Return.m_SameAsReference = false;
      if (k2Return.m_SameAsReference && k2Return.bcc != null)
        foreach (K2eMailAddress bcc in k2Return.bcc)
          if (bcc == null || !bcc.m_SameAsReference)
            k2Return.m_SameAsReference = false;
      return k2Return;
    }
    // ToBeSaved ---------------

    // Constructor
    public K2eMail() { }

    // Copy constructor
    public K2eMail(K2eMail refeMail)
    {
      // Copying through Merge gives new K2eMailAddress and K2eMailServer objects for from, smtp
      // and every list entry.
      Merge(refeMail);
    }

    // Merge
    public void Merge(K2eMail enveMail)
    {
      if (enveMail != null)
      {
        if (enveMail.useaim != null)
          useaim = enveMail.useaim;
        // A missing from is created as a copy; otherwise only non-blank fields of the incoming
        // address overwrite.
        if (enveMail.from != null)
        {
          if (from == null)
            from = new K2eMailAddress(enveMail.from);
          else
            from.Merge(enveMail.from);
        }
        // Entries are paired by index: existing positions are merged, surplus ones are appended as
        // copies, and entries past the incoming length are kept. For example, 1 current and 3
        // incoming entries give one merge and two appends. An empty incoming list turns a null to
        // into an empty one.
        if (enveMail.to != null)
        {
          if (to == null)
            to = Enumerable.Empty<K2eMailAddress>();
          for (int i = 0; i < enveMail.to.Count(); i++)
            if (i < to.Count())
              to.ElementAt(i).Merge(enveMail.to.ElementAt(i));
            else
              to = to.Append(new K2eMailAddress(enveMail.to.ElementAt(i)));
        }
        if (enveMail.cc != null)
        {
          if (cc == null)
            cc = Enumerable.Empty<K2eMailAddress>();
          for (int i = 0; i < enveMail.cc.Count(); i++)
            if (i < cc.Count())
              cc.ElementAt(i).Merge(enveMail.cc.ElementAt(i));
            else
              cc = cc.Append(new K2eMailAddress(enveMail.cc.ElementAt(i)));
        }
        if (enveMail.bcc != null)
        {
          if (bcc == null)
            bcc = Enumerable.Empty<K2eMailAddress>();
          for (int i = 0; i < enveMail.bcc.Count(); i++)
            if (i < bcc.Count())
              bcc.ElementAt(i).Merge(enveMail.bcc.ElementAt(i));
            else
              bcc = bcc.Append(new K2eMailAddress(enveMail.bcc.ElementAt(i)));
        }
        // smtp follows the same copy-or-merge rule as from.
        if (enveMail.smtp != null)
        {
          if (smtp == null)
            smtp = new K2eMailServer(enveMail.smtp);
          else
            smtp.Merge(enveMail.smtp);
        }
      }
    }
  }
}
