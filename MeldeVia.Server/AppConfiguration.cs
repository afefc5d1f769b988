/*
 * Holds a notification schedule that is stored as JSON: a check object with to, cc and bcc address
 * lists and optional time-window lists for any day and for each weekday, plus two enums. Every
 * level offers the same three operations: IsNull tells whether it holds anything, Merge overlays
 * another instance onto this one index by index, and the static ToBeSaved combines a reference, a
 * settings and a current instance into the part worth storing. ToBeSaved returns null when nothing
 * remains. It descends from K2CheckWinService through K2CheckServiceDay to K2CheckServiceTime,
 * passing one bChanged flag by ref down to the leaf calls, and each level reports through
 * m_SameAsReference whether its result matches the reference.
 */
namespace MeldeVia.Server
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Mail;
    using Newtonsoft.Json;

    #region Configuration

    /// <summary>
    /// Root of one schedule. Every member starts null, and the code treats a null list and an empty
    /// one alike, as IsNull shows.
    /// </summary>
    public class K2CheckWinService
    {
        /// <summary>
        /// The attribute keeps this flag out of the JSON, so it only carries state while a
        /// ToBeSaved result is built and read; an instance read from JSON starts with false.
        /// </summary>
        [JsonIgnoreAttribute()]
        public bool m_SameAsReference = false;

        /// <summary>
        /// Recipient list held as an IEnumerable. Append returns a new sequence instead of changing
        /// the old one, so the Add methods must reassign the property.
        /// </summary>
        public IEnumerable<K2eMailAddress> to { get; set; } = null;
        /// <summary>
        /// Creates the list on first use and then appends. A null address is appended as well, and
        /// Merge later calls Merge on each entry by index, so a null entry there would throw.
        /// </summary>
        public void AddTo(K2eMailAddress address)
        {
            if (to == null)
                to = Enumerable.Empty<K2eMailAddress>();
            to = to.Append(address);
        }
        public IEnumerable<K2eMailAddress> cc { get; set; } = null;
        /// <summary>
        /// Same create-on-first-use and reassign pattern as AddTo, for cc; AddBCC below does the
        /// same for bcc.
        /// </summary>
        public void AddCC(K2eMailAddress address)
        {
            if (cc == null)
                cc = Enumerable.Empty<K2eMailAddress>();
            cc = cc.Append(address);
        }
        public IEnumerable<K2eMailAddress> bcc { get; set; } = null;
        public void AddBCC(K2eMailAddress address)
        {
            if (bcc == null)
                bcc = Enumerable.Empty<K2eMailAddress>();
            bcc = bcc.Append(address);
        }

        /// <summary>
        /// Time windows for every day, kept beside the seven weekday entries. Nothing in this class
        /// chooses between them; each is merged and saved on its own.
        /// </summary>
        public K2CheckServiceDay anyday { get; set; } = null;

        public K2CheckServiceDay monday { get; set; } = null;
        public K2CheckServiceDay tuesday { get; set; } = null;
        public K2CheckServiceDay wednesday { get; set; } = null;
        public K2CheckServiceDay thursday { get; set; } = null;
        public K2CheckServiceDay friday { get; set; } = null;
        public K2CheckServiceDay saturday { get; set; } = null;
        public K2CheckServiceDay sunday { get; set; } = null;

        /// <summary>
        /// Returns true only when all three lists are null or empty and all eight days are null or
        /// report IsNull. The nesting is one long AND, so the first non-empty member makes it
        /// false. Each Count() walks the whole sequence.
        /// </summary>
        public bool IsNull()
        {
            if ((to == null ) || (to.Count() == 0))
            { 
                if ((cc == null) || (cc.Count() == 0))
                {
                    if ((bcc == null) || (bcc.Count() == 0))
                    {
                        if ((anyday == null) || 
                            anyday.IsNull())
                        {
                            if ((monday == null) ||
                                monday.IsNull())
                            {
                                if ((tuesday == null) ||
                                    tuesday.IsNull())
                                {
                                    if ((wednesday == null) ||
                                        wednesday.IsNull())
                                    {
                                        if ((thursday == null) ||
                                            thursday.IsNull())
                                        {
                                            if ((friday == null) ||
                                                friday.IsNull())
                                            {
                                                if ((saturday == null) ||
                                                    saturday.IsNull())
                                                {
                                                    if ((sunday == null) ||
                                                        sunday.IsNull())
                                                    {
                                                        return true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Builds the part of a schedule worth storing from three inputs: k2SettingsRef, the
        /// reference, then k2Settings, and k2SettingsCurr, the current state. Null inputs become
        /// empty instances so every branch can read members without null checks. Address lists are
        /// combined position by position through K2eMailAddress.ToBeSaved, and days through
        /// K2CheckServiceDay.ToBeSaved. bChanged is handed by ref to each of those calls, and this
        /// method never assigns it itself.
        /// </summary>
        internal static K2CheckWinService ToBeSaved(K2CheckWinService k2SettingsRef, bool bIgnoreRef, K2CheckWinService k2Settings, K2CheckWinService k2SettingsCurr, ref bool bChanged)
        {
            if (k2SettingsRef == null)
                k2SettingsRef = new K2CheckWinService();
            if (k2Settings == null)
                k2Settings = new K2CheckWinService();
            if (k2SettingsCurr == null)
                k2SettingsCurr = new K2CheckWinService();

            var check = new K2CheckWinService();

            // The loop length is the longest of the three lists, so no position in any of them is
            // skipped. For example, lengths 2, 1 and 3 give toCount 3, and at index 2 the
            // reference and settings arguments are null and only the current entry is passed.
            int toCount = 0;
            if (k2Settings.to != null)
                toCount = k2Settings.to.Count();
            if ((k2SettingsRef.to != null) && (k2SettingsRef.to.Count() > toCount))
                toCount = k2SettingsRef.to.Count();
            if ((k2SettingsCurr.to != null) && (k2SettingsCurr.to.Count() > toCount))
                toCount = k2SettingsCurr.to.Count();
            if (toCount > 0)
            {
                check.to = Enumerable.Empty<K2eMailAddress>();
                bool bSameAsReference = true;
                for (int i = 0; i < toCount; i++)
                {
                    // The ignore-reference argument for address entries is always true, whatever
                    // bIgnoreRef holds; only the day calls further down pass bIgnoreRef through.
                    K2eMailAddress toTemp = K2eMailAddress.ToBeSaved((k2SettingsRef.to != null && i < k2SettingsRef.to.Count()) ? k2SettingsRef.to.ElementAt(i) : null,
                                                                     true,
                                                                     (k2Settings.to != null && i < k2Settings.to.Count()) ? k2Settings.to.ElementAt(i) : null,
                                                                     (k2SettingsCurr.to != null && i < k2SettingsCurr.to.Count()) ? k2SettingsCurr.to.ElementAt(i) : null,
                                                                     ref bChanged);
                    // A null result drops that position, so later entries move up by one. The list
                    // is not padded to keep indexes aligned with the inputs.
                    if (toTemp != null)
                    {
                        check.to = check.to.Append(toTemp);
                        // Any kept entry whose flag is false clears the running flag. Positions
                        // that returned null leave it unchanged.
                        bSameAsReference &= toTemp.m_SameAsReference;
                    }
                }
                // When every kept entry matches the reference, or none was kept, the whole list is
                // dropped. A stored list therefore appears only if at least one kept entry differs
                // from the reference.
                if (bSameAsReference == true)
                    check.to = null;
            }

            // Same longest-length, per-position combination as for to. It passes the same fixed
            // true as the ignore flag and drops the list in the same way when it matches the
            // reference throughout.
            int ccCount = 0;
            if (k2Settings.cc != null)
                ccCount = k2Settings.cc.Count();
            if ((k2SettingsRef.cc != null) && (k2SettingsRef.cc.Count() > ccCount))
                ccCount = k2SettingsRef.cc.Count();
            if ((k2SettingsCurr.cc != null) && (k2SettingsCurr.cc.Count() > ccCount))
                ccCount = k2SettingsCurr.cc.Count();
            if (ccCount > 0)
            {
                check.cc = Enumerable.Empty<K2eMailAddress>();
                bool bSameAsReference = true;
                for (int i = 0; i < ccCount; i++)
                {
                    K2eMailAddress ccTemp = K2eMailAddress.ToBeSaved((k2SettingsRef.cc != null && i < k2SettingsRef.cc.Count()) ? k2SettingsRef.cc.ElementAt(i) : null,
                                                                     true,
                                                                     (k2Settings.cc != null && i < k2Settings.cc.Count()) ? k2Settings.cc.ElementAt(i) : null,
                                                                     (k2SettingsCurr.cc != null && i < k2SettingsCurr.cc.Count()) ? k2SettingsCurr.cc.ElementAt(i) : null,
                                                                     ref bChanged);
                    if (ccTemp != null)
                    {
                        check.cc = check.cc.Append(ccTemp);
                        bSameAsReference &= ccTemp.m_SameAsReference;
                    }
                }
                if (bSameAsReference == true)
                    check.cc = null;
            }

            // The bcc list repeats the pattern used for to and cc.
            int bccCount = 0;
            if (k2Settings.bcc != null)
                bccCount = k2Settings.bcc.Count();
            if ((k2SettingsRef.bcc != null) && (k2SettingsRef.bcc.Count() > bccCount))
                bccCount = k2SettingsRef.bcc.Count();
            if ((k2SettingsCurr.bcc != null) && (k2SettingsCurr.bcc.Count() > bccCount))
                bccCount = k2SettingsCurr.bcc.Count();
            if (bccCount > 0)
            {
                check.bcc = Enumerable.Empty<K2eMailAddress>();
                bool bSameAsReference = true;
                for (int i = 0; i < bccCount; i++)
                {
                    K2eMailAddress bccTemp = K2eMailAddress.ToBeSaved((k2SettingsRef.bcc != null && i < k2SettingsRef.bcc.Count()) ? k2SettingsRef.bcc.ElementAt(i) : null,
                                                                     true,
                                                                     (k2Settings.bcc != null && i < k2Settings.bcc.Count()) ? k2Settings.bcc.ElementAt(i) : null,
                                                                     (k2SettingsCurr.bcc != null && i < k2SettingsCurr.bcc.Count()) ? k2SettingsCurr.bcc.ElementAt(i) : null,
                                                                     ref bChanged);
                    if (bccTemp != null)
                    {
                        check.bcc = check.bcc.Append(bccTemp);
                        bSameAsReference &= bccTemp.m_SameAsReference;
                    }
                }
                if (bSameAsReference == true)
                    check.bcc = null;
            }

            // Each day, including anyday, is combined on its own with bIgnoreRef passed through. A
            // null day result means that day has nothing to store.
            check.anyday = K2CheckServiceDay.ToBeSaved(k2SettingsRef.anyday, bIgnoreRef, k2Settings.anyday, k2SettingsCurr.anyday, ref bChanged);
            check.monday = K2CheckServiceDay.ToBeSaved(k2SettingsRef.monday, bIgnoreRef, k2Settings.monday, k2SettingsCurr.monday, ref bChanged);
            check.tuesday = K2CheckServiceDay.ToBeSaved(k2SettingsRef.tuesday, bIgnoreRef, k2Settings.tuesday, k2SettingsCurr.tuesday, ref bChanged);
            check.wednesday = K2CheckServiceDay.ToBeSaved(k2SettingsRef.wednesday, bIgnoreRef, k2Settings.wednesday, k2SettingsCurr.wednesday, ref bChanged);
            check.thursday = K2CheckServiceDay.ToBeSaved(k2SettingsRef.thursday, bIgnoreRef, k2Settings.thursday, k2SettingsCurr.thursday, ref bChanged);
            check.friday = K2CheckServiceDay.ToBeSaved(k2SettingsRef.friday, bIgnoreRef, k2Settings.friday, k2SettingsCurr.friday, ref bChanged);
            check.saturday = K2CheckServiceDay.ToBeSaved(k2SettingsRef.saturday, bIgnoreRef, k2Settings.saturday, k2SettingsCurr.saturday, ref bChanged);
            check.sunday = K2CheckServiceDay.ToBeSaved(k2SettingsRef.sunday, bIgnoreRef, k2Settings.sunday, k2SettingsCurr.sunday, ref bChanged);

            // This check runs before the flag is computed, so a schedule with no lists and no days
            // yields null instead of an empty object.
            if (check.IsNull())
                return null;

            // The result matches the reference only when bIgnoreRef is true and, for each of the
            // eight days, either both the result and the reference lack that day or the result's
            // day carries its own match flag. A day that is null in the result but present in the
            // reference counts as a difference.
            check.m_SameAsReference = (bIgnoreRef
                                       && ((check.anyday == null && k2SettingsRef.anyday == null) || (check.anyday != null && check.anyday.m_SameAsReference)) 
                                       && ((check.monday == null && k2SettingsRef.monday == null) || (check.monday != null && check.monday.m_SameAsReference))
                                       && ((check.tuesday == null && k2SettingsRef.tuesday == null) || (check.tuesday != null && check.tuesday.m_SameAsReference))
                                       && ((check.wednesday == null && k2SettingsRef.wednesday == null) || (check.wednesday != null && check.wednesday.m_SameAsReference))
                                       && ((check.thursday == null && k2SettingsRef.thursday == null) || (check.thursday != null && check.thursday.m_SameAsReference))
                                       && ((check.friday == null && k2SettingsRef.friday == null) || (check.friday != null && check.friday.m_SameAsReference))
                                       && ((check.saturday == null && k2SettingsRef.saturday == null) || (check.saturday != null && check.saturday.m_SameAsReference))
                                       && ((check.sunday == null && k2SettingsRef.sunday == null) || (check.sunday != null && check.sunday.m_SameAsReference)));
            // Any list still present clears the flag if it holds a null or differing entry. A list
            // survives the earlier step only when some kept entry had its flag false, so a
            // non-null to, cc or bcc here always clears it.
            if (check.m_SameAsReference == true)
            {
                if (check.to != null)
                {
                    foreach (var smtpServer in check.to)
                    {
                        if ((smtpServer == null) || (smtpServer.m_SameAsReference == false))
                            check.m_SameAsReference = false;
                    }
                }
                if (check.cc != null)
                {
                    foreach (var smtpServer in check.cc)
                    {
                        if ((smtpServer == null) || (smtpServer.m_SameAsReference == false))
                            check.m_SameAsReference = false;
                    }
                }
                if (check.bcc != null)
                {
                    foreach (var smtpServer in check.bcc)
                    {
                        if ((smtpServer == null) || (smtpServer.m_SameAsReference == false))
                            check.m_SameAsReference = false;
                    }
                }
            }

            return check;
        }

        #region K2SettingsWorker
        /// <summary>
        /// Leaves every member null, the state that IsNull reports as empty.
        /// </summary>
        public K2CheckWinService()
        {
        }

        /// <summary>
        /// Starts empty and merges refCheck in, so a null argument yields an empty instance.
        /// Entries and days are copied through their own copy constructors during the merge.
        /// </summary>
        public K2CheckWinService(K2CheckWinService refCheck)
        {
            Merge(refCheck);
        }
        /// <summary>
        /// Overlays envCheck onto this instance. Members that are null in envCheck leave this one
        /// unchanged, so Merge can add or overwrite but never clear. Lists merge by index: an
        /// existing entry at i is updated by its own Merge, and positions beyond this list's length
        /// are appended as new copies. For example, merging a 3-address list into a 1-address list
        /// merges position 0 and appends copies of positions 1 and 2. Entries this list has beyond
        /// envCheck's length stay as they are.
        /// </summary>
        public void Merge(K2CheckWinService envCheck)
        {
            if (envCheck != null)
            {
                if (envCheck.to != null)
                {
                    if (this.to == null)
                        this.to = Enumerable.Empty<MeldeVia.Server.K2eMailAddress>();

                    for (int i = 0; i < envCheck.to.Count(); i++)
                    {
                        // Count and ElementAt are re-evaluated on every pass. After an Append,
                        // this.to is a new, longer sequence, so the index check on the next pass
                        // still holds.
                        if (i < this.to.Count())
                            this.to.ElementAt(i).Merge(envCheck.to.ElementAt(i));
                        else
                            this.to = this.to.Append(new MeldeVia.Server.K2eMailAddress(envCheck.to.ElementAt(i)));
                    }
                }
                if (envCheck.cc != null)
                {
                    if (this.cc == null)
                        this.cc = Enumerable.Empty<MeldeVia.Server.K2eMailAddress>();

                    for (int i = 0; i < envCheck.cc.Count(); i++)
                    {
                        if (i < this.cc.Count())
                            this.cc.ElementAt(i).Merge(envCheck.cc.ElementAt(i));
                        else
                            this.cc = this.cc.Append(new MeldeVia.Server.K2eMailAddress(envCheck.cc.ElementAt(i)));
                    }
                }
                if (envCheck.bcc != null)
                {
                    if (this.bcc == null)
                        this.bcc = Enumerable.Empty<MeldeVia.Server.K2eMailAddress>();

                    for (int i = 0; i < envCheck.bcc.Count(); i++)
                    {
                        if (i < this.bcc.Count())
                            this.bcc.ElementAt(i).Merge(envCheck.bcc.ElementAt(i));
                        else
                            this.bcc = this.bcc.Append(new MeldeVia.Server.K2eMailAddress(envCheck.bcc.ElementAt(i)));
                    }
                }

                // Days follow the same rule: a day missing here becomes a copy of envCheck's day,
                // and an existing one is merged in place.
                if (envCheck.anyday != null)
                {
                    if (this.anyday == null)
                        this.anyday = new K2CheckServiceDay(envCheck.anyday);
                    else
                        this.anyday.Merge(envCheck.anyday);
                }
                if (envCheck.monday != null)
                {
                    if (this.monday == null)
                        this.monday = new K2CheckServiceDay(envCheck.monday);
                    else
                        this.monday.Merge(envCheck.monday);
                }

                if (envCheck.tuesday != null)
                {
                    if (this.tuesday == null)
                        this.tuesday = new K2CheckServiceDay(envCheck.tuesday);
                    else
                        this.tuesday.Merge(envCheck.tuesday);
                }
                if (envCheck.wednesday != null)
                {
                    if (this.wednesday == null)
                        this.wednesday = new K2CheckServiceDay(envCheck.wednesday);
                    else
                        this.wednesday.Merge(envCheck.wednesday);
                }
                if (envCheck.thursday != null)
                {
                    if (this.thursday == null)
                        this.thursday = new K2CheckServiceDay(envCheck.thursday);
                    else
                        this.thursday.Merge(envCheck.thursday);
                }
                if (envCheck.friday != null)
                {
                    if (this.friday == null)
                        this.friday = new K2CheckServiceDay(envCheck.friday);
                    else
                        this.friday.Merge(envCheck.friday);
                }
                if (envCheck.saturday != null)
                {
                    if (this.saturday == null)
                        this.saturday = new K2CheckServiceDay(envCheck.saturday);
                    else
                        this.saturday.Merge(envCheck.saturday);
                }
                if (envCheck.sunday != null)
                {
                    if (this.sunday == null)
                        this.sunday = new K2CheckServiceDay(envCheck.sunday);
                    else
                        this.sunday.Merge(envCheck.sunday);
                }
            }
        }
        #endregion

    }

    /// <summary>
    /// The explicit values fix the stored integers, from -2 for NotChecked up to 1 for Checked, so
    /// Checked is the only positive member.
    /// </summary>
    public enum ProductCheckType
    {
        NotChecked = -2,
        Forbidden = -1,
        Failed = 0,
        Checked = 1
    }

    /// <summary>
    /// Holds the time windows for one day. A null times list and an empty one both count as empty.
    /// </summary>
    public class K2CheckServiceDay
    {
        [JsonIgnoreAttribute()]
        public bool m_SameAsReference = false;

        public IEnumerable<K2CheckServiceTime> times { get; set; } = null;
        /// <summary>
        /// Same create-on-first-use and reassign pattern as AddTo.
        /// </summary>
        public void AddTime(K2CheckServiceTime time)
        {
            if (times == null)
                times = Enumerable.Empty<K2CheckServiceTime>();
            times = times.Append(time);
        }

        public bool IsNull()
        {
            return ((times == null) || (times.Count() == 0));
        }

        /// <summary>
        /// Builds the part of one day worth storing from the reference, settings and current day,
        /// in the same way as the address lists of K2CheckWinService. The loop runs to the longest
        /// times list, missing positions are passed as null, null results are dropped, and the list
        /// is removed when every kept window matches the reference. Windows are always combined
        /// with true as the ignore flag; bIgnoreRef only seeds this day's own match flag.
        /// </summary>
        internal static K2CheckServiceDay ToBeSaved(K2CheckServiceDay k2SettingsRef, bool bIgnoreRef, K2CheckServiceDay k2Settings, K2CheckServiceDay k2SettingsCurr, ref bool bChanged)
        {
            if (k2SettingsRef == null)
                k2SettingsRef = new K2CheckServiceDay();
            if (k2Settings == null)
                k2Settings = new K2CheckServiceDay();
            if (k2SettingsCurr == null)
                k2SettingsCurr = new K2CheckServiceDay();

            var time = new K2CheckServiceDay();

            int timesCount = 0;
            if (k2Settings.times != null)
                timesCount = k2Settings.times.Count();
            if ((k2SettingsRef.times != null) && (k2SettingsRef.times.Count() > timesCount))
                timesCount = k2SettingsRef.times.Count();
            if ((k2SettingsCurr.times != null) && (k2SettingsCurr.times.Count() > timesCount))
                timesCount = k2SettingsCurr.times.Count();
            if (timesCount > 0)
            {
                time.times = Enumerable.Empty<K2CheckServiceTime>();
                var bSameAsReference = true;
                for (int i = 0; i < timesCount; i++)
                {
                    K2CheckServiceTime timeTemp = K2CheckServiceTime.ToBeSaved((k2SettingsRef.times != null && i < k2SettingsRef.times.Count()) ? k2SettingsRef.times.ElementAt(i) : null,
                                                                     true,
                                                                     (k2Settings.times != null && i < k2Settings.times.Count()) ? k2Settings.times.ElementAt(i) : null,
                                                                     (k2SettingsCurr.times != null && i < k2SettingsCurr.times.Count()) ? k2SettingsCurr.times.ElementAt(i) : null,
                                                                     ref bChanged);
                    if (timeTemp != null)
                    {
                        time.times = time.times.Append(timeTemp);
                        bSameAsReference &= timeTemp.m_SameAsReference;
                    }
                }
                if (bSameAsReference == true)
                    time.times = null;
            }


            // Returns null when no window is left. That includes the case where every window
            // matched the reference and the list was dropped.
            if (time.IsNull())
                return null;

            // The flag starts from bIgnoreRef, and the loop below clears it for any null or
            // differing window.
            time.m_SameAsReference = bIgnoreRef;
            if (time.m_SameAsReference == true)
            {
                if (time.times != null)
                {
                    foreach (var smtpServer in time.times)
                    {
                        if ((smtpServer == null) || (smtpServer.m_SameAsReference == false))
                            time.m_SameAsReference = false;
                    }
                }
            }
            return time;
        }
        #region K2SettingsWorker
        public K2CheckServiceDay()
        {
        }

        /// <summary>
        /// Starts empty and merges refDay in, so a null argument gives a day whose times stays
        /// null.
        /// </summary>
        public K2CheckServiceDay(K2CheckServiceDay refDay)
        {
            Merge(refDay);
        }
        /// <summary>
        /// Index-wise overlay like K2CheckWinService.Merge. Windows at the same position are merged
        /// by K2CheckServiceTime.Merge, extra ones are appended as copies, and a null times in
        /// envDay leaves this day untouched.
        /// </summary>
        public void Merge(K2CheckServiceDay envDay)
        {
            if (envDay != null)
            {
                if (envDay.times != null)
                {
                    if (this.times == null)
                        this.times = Enumerable.Empty<MeldeVia.Server.K2CheckServiceTime>();

                    for (int i = 0; i < envDay.times.Count(); i++)
                    {
                        if (i < this.times.Count())
                            this.times.ElementAt(i).Merge(envDay.times.ElementAt(i));
                        else
                            this.times = this.times.Append(new MeldeVia.Server.K2CheckServiceTime(envDay.times.ElementAt(i)));
                    }
                }
            }
        }
    }
        #endregion


    /// <summary>
    /// One time window given by nullable from and to values. Either bound may be null on its own,
    /// and the window counts as empty only when both are null.
    /// </summary>
    public class K2CheckServiceTime
    {
        [JsonIgnoreAttribute()]
        public bool m_SameAsReference = false;

        public TimeSpan? from { get; set; }
        public TimeSpan? to { get; set; }

        public bool IsNull()
        {
            return ((from == null) && (to == null));
        }

        /// <summary>
        /// Combines from and to separately through K2SettingsAPI.ToBeSaved, passing bIgnoreRef and
        /// bChanged along. Returns null when both results are null.
        /// </summary>
        internal static K2CheckServiceTime ToBeSaved(K2CheckServiceTime k2SettingsRef, bool bIgnoreRef, K2CheckServiceTime k2Settings, K2CheckServiceTime k2SettingsCurr, ref bool bChanged)
        {
            if (k2SettingsRef == null)
                k2SettingsRef = new K2CheckServiceTime();
            if (k2Settings == null)
                k2Settings = new K2CheckServiceTime();
            if (k2SettingsCurr == null)
                k2SettingsCurr = new K2CheckServiceTime();

            var time = new K2CheckServiceTime();

            time.from = K2SettingsAPI.ToBeSaved(k2SettingsRef.from, bIgnoreRef, k2Settings.from, k2SettingsCurr.from, ref bChanged);
            time.to = K2SettingsAPI.ToBeSaved(k2SettingsRef.to, bIgnoreRef, k2Settings.to, k2SettingsCurr.to, ref bChanged);

            if (time.IsNull())
                return null;

            // With bIgnoreRef false the flag is false. Otherwise each bound must match the
            // reference in presence and, when present, in value; lifted TimeSpan? equality
            // compares the values. Example: a result with from 08:00 and to null, against a
            // reference with from 08:00 and to 17:00, fails on to, so the flag is false.
            time.m_SameAsReference = (bIgnoreRef ? ((time.from != null) == (k2SettingsRef.from != null) && 
                                                     (time.from == null || time.from == k2SettingsRef.from) &&
                                                     (time.to != null) == (k2SettingsRef.to != null) &&
                                                      (time.to == null || time.to == k2SettingsRef.to))
                                  : false);

            return time;
        }

        #region K2SettingsWorker
        public K2CheckServiceTime()
        {
        }

        /// <summary>
        /// Starts with both bounds null and copies the bounds that refTime sets. A null refTime
        /// leaves an empty window.
        /// </summary>
        public K2CheckServiceTime(K2CheckServiceTime refTime)
        {
            Merge(refTime);
        }
        /// <summary>
        /// Copies each bound that envTime sets and keeps this instance's bound where envTime's is
        /// null. new TimeSpan(ticks) rebuilds the same duration.
        /// </summary>
        public void Merge(K2CheckServiceTime envTime)
        {
            if (envTime != null)
            {
                if (envTime.from != null)
                    this.from = new TimeSpan(envTime.from.Value.Ticks);
                if (envTime.to != null)
                    this.to = new TimeSpan(envTime.to.Value.Ticks);
            }
        }
        #endregion

    }

    /// <summary>
    /// Only None has an explicit value, -1, and each later member counts up by one: Ssl is 0, Tls 1
    /// and Auto 2. That makes Ssl the default value of the type.
    /// </summary>
    public enum SslMode { 
        None = -1, 
        Ssl, 
        Tls, 
        Auto 
    };

    #endregion
}
