/*
 * Holds nested settings objects that are serialized as JSON: remote-configuration calls, a
 * serial-numbers call, per-call flags with an IP rule list, login credentials and service timings.
 * Each class offers the same three operations: IsNull reports whether anything is set, Merge
 * overlays the set values of another instance, and ToBeSaved builds a new instance from a
 * reference, a settings and a current version. ToBeSaved works bottom-up: leaf values go through
 * K2SettingsAPI.ToBeSaved, and containers then read the m_SameAsReference flags their children
 * just computed. One ref bChanged is threaded through every nested call, so any leaf can set it.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;


namespace MeldeVia.Server{
   public class K2RemoteConfigAPI
	{
		/// <summary>
		/// Not serialized; only ToBeSaved sets it. It is true when bIgnoreRef holds and each of the
		/// three calls either is absent from both the result and the reference, or is present in
		/// the result and flagged as the same.
		/// </summary>
		[JsonIgnore]
		public bool m_SameAsReference;

		// ------------------------------------------------------------------------------
		public K2RequestAPICall getconfiguration { get; set; }
		public K2RequestAPICall verifyconfiguration { get; set; }
		public K2RequestAPICall updateconfiguration { get; set; }

		// ------------------------------------------------------------------------------
		public bool IsNull()
		{
			// A freshly constructed instance counts as null, and so does one whose calls are all
			// empty. ToBeSaved relies on this to return null instead of an empty section.
			return (getconfiguration == null || getconfiguration.IsNull())
				&& (verifyconfiguration == null || verifyconfiguration.IsNull())
				&& (updateconfiguration == null || updateconfiguration.IsNull());
		}

		// ------------------------------------------------------------------------------
		internal static K2RemoteConfigAPI ToBeSaved(K2RemoteConfigAPI k2SettingsRef, bool bIgnoreRef, K2RemoteConfigAPI k2Settings, K2RemoteConfigAPI k2SettingsCurr, ref bool bChanged)
		{
			// Missing inputs become empty instances so the member reads below need no null checks;
			// the child ToBeSaved then receives null for those members and handles that case
			// itself.
			if (k2SettingsRef == null)
				k2SettingsRef = new K2RemoteConfigAPI();
			if (k2Settings == null)
				k2Settings = new K2RemoteConfigAPI();
			if (k2SettingsCurr == null)
				k2SettingsCurr = new K2RemoteConfigAPI();

			var to_save = new K2RemoteConfigAPI();
			// Children return null when their result would be empty, which keeps unset calls out
			// of the saved object.
			to_save.getconfiguration = K2RequestAPICall.ToBeSaved(k2SettingsRef.getconfiguration, bIgnoreRef, k2Settings.getconfiguration, k2SettingsCurr.getconfiguration, ref bChanged);
			to_save.verifyconfiguration = K2RequestAPICall.ToBeSaved(k2SettingsRef.verifyconfiguration, bIgnoreRef, k2Settings.verifyconfiguration, k2SettingsCurr.verifyconfiguration, ref bChanged);
			to_save.updateconfiguration = K2RequestAPICall.ToBeSaved(k2SettingsRef.updateconfiguration, bIgnoreRef, k2Settings.updateconfiguration, k2SettingsCurr.updateconfiguration, ref bChanged);

			// Returning null lets a parent drop this whole section from what it saves.
			if (to_save.IsNull())
				return null;

			// && binds tighter than ||, so each line reads as "(both absent) or (present and
			// same)". Example: get absent in both, verify flagged same, update absent in the
			// result but present in the reference gives false, because the reference value would
			// differ.
			to_save.m_SameAsReference = bIgnoreRef && 
				(to_save.getconfiguration == null && k2SettingsRef.getconfiguration == null || to_save.getconfiguration != null && to_save.getconfiguration.m_SameAsReference) &&
				(to_save.verifyconfiguration == null && k2SettingsRef.verifyconfiguration == null || to_save.verifyconfiguration != null && to_save.verifyconfiguration.m_SameAsReference) &&
				(to_save.updateconfiguration == null && k2SettingsRef.updateconfiguration == null || to_save.updateconfiguration != null && to_save.updateconfiguration.m_SameAsReference);

			return to_save;
		}

		// ------------------------------------------------------------------------------
		public K2RemoteConfigAPI()
		{
		}
		// ------------------------------------------------------------------------------
		public K2RemoteConfigAPI(K2RemoteConfigAPI refAPI)
		{
			// Merging into an empty instance copies the source; Merge builds new call objects when
			// a slot is null, so the copy does not share call objects with refAPI.
			Merge(refAPI);
		}
		// ------------------------------------------------------------------------------
		public void Merge(K2RemoteConfigAPI envAPI)
		{
			// Overlay only: sections that are null in envAPI leave this instance unchanged, and no
			// section is ever removed. Existing calls are merged in place, missing ones are
			// created as copies.
			if (envAPI is null)
				return;

			if (envAPI.getconfiguration != null)
			{
				if (getconfiguration == null)
					this.getconfiguration = new K2RequestAPICall(envAPI.getconfiguration);
				else
					this.getconfiguration.Merge(envAPI.getconfiguration);
			}
			if (envAPI.verifyconfiguration != null)
			{
				if (verifyconfiguration == null)
					this.verifyconfiguration = new K2RequestAPICall(envAPI.verifyconfiguration);
				else
					this.verifyconfiguration.Merge(envAPI.verifyconfiguration);
			}
			if (envAPI.updateconfiguration != null)
			{
				if (updateconfiguration == null)
					this.updateconfiguration = new K2RequestAPICall(envAPI.updateconfiguration);
				else
					this.updateconfiguration.Merge(envAPI.updateconfiguration);
			}

		}

	}

	// ------------------------------------------------------------------------------
	// ------------------------------------------------------------------------------
	// ------------------------------------------------------------------------------
	// ------------------------------------------------------------------------------
	public class K2SerialNumbersAPI
	{
		/// <summary>
		/// Computed by ToBeSaved exactly as in K2RemoteConfigAPI, but over the single get call.
		/// </summary>
		[JsonIgnore]
		public bool m_SameAsReference;

		// -------
		public K2RequestAPICall get { get; set; }

		// ------------------------------------------------------------------------------
		public K2RequestAPICall GetAPI()
		{
			// Returns the stored object itself, so changes made through it affect this instance.
			return get;
		}

		// ------------------------------------------------------------------------------
		public bool IsNull()
		{
			return get == null || get.IsNull();
		}

		// ------------------------------------------------------------------------------
		internal static K2SerialNumbersAPI ToBeSaved(K2SerialNumbersAPI k2SettingsRef, bool bIgnoreRef, K2SerialNumbersAPI k2Settings, K2SerialNumbersAPI k2SettingsCurr, ref bool bChanged)
		{
			if (k2SettingsRef == null)
				k2SettingsRef = new K2SerialNumbersAPI();
			if (k2Settings == null)
				k2Settings = new K2SerialNumbersAPI();
			if (k2SettingsCurr == null)
				k2SettingsCurr = new K2SerialNumbersAPI();

			var to_save = new K2SerialNumbersAPI();
			to_save.get = K2RequestAPICall.ToBeSaved(k2SettingsRef.get, bIgnoreRef, k2Settings.get, k2SettingsCurr.get, ref bChanged);

			if (to_save.IsNull())
				return null;

			// A get that is absent from both the result and the reference also counts as the same.
			to_save.m_SameAsReference = bIgnoreRef &&
				(to_save.get == null && k2SettingsRef.get == null || to_save.get != null && to_save.get.m_SameAsReference);

			return to_save;
		}

		// ------------------------------------------------------------------------------
		public K2SerialNumbersAPI()
		{
		}
		// ------------------------------------------------------------------------------
		public K2SerialNumbersAPI(K2SerialNumbersAPI refAPI)
		{
			Merge(refAPI);
		}
		// ------------------------------------------------------------------------------
		public void Merge(K2SerialNumbersAPI envAPI)
		{
			// Returns early when there is no get to copy, so an empty source changes nothing.
			if (envAPI is null || envAPI.get is null)
				return;

			if (get == null)
				this.get = new K2RequestAPICall(envAPI.get);
			else
				this.get.Merge(envAPI.get);
		}

	}



	// ------------------------------------------------------------------------------
	// ------------------------------------------------------------------------------
	// ------------------------------------------------------------------------------
	// ------------------------------------------------------------------------------
	public class K2RequestAPICall
	{
		/// <summary>
		/// True only when bIgnoreRef holds, local and lan equal the reference, and every IP kept in
		/// the result is flagged as the same.
		/// </summary>
		[JsonIgnore]
		public bool m_SameAsReference;

		// -------
		public bool? local { get; set; }
		public bool? lan { get; set; }
		/// <summary>
		/// Built by LINQ Append chains, so Count and ElementAt enumerate the sequence each time
		/// they are called.
		/// </summary>
		public IEnumerable<K2RequestIP> ips { get; set; }

		// --------------------------------
		public void AddIP(K2RequestIP ip)
		{
			// Append returns a new sequence rather than changing the existing one, so the result
			// must be assigned back.
			if (ips == null)
				ips = Enumerable.Empty<K2RequestIP>();

			ips = ips.Append(ip);

		}
		// ------------------------------------------------------------------------------
		public bool IsNull()
		{
			// An empty IP list counts as unset, just like a null one.
			return !local.HasValue && !lan.HasValue && 
				(ips == null || ips.Count() == 0);
		}

		// ------------------------------------------------------------------------------
		internal static K2RequestAPICall ToBeSaved(K2RequestAPICall k2SettingsRef, bool bIgnoreRef, K2RequestAPICall k2Settings, K2RequestAPICall k2SettingsCurr, ref bool bChanged)
		{
			if (k2SettingsRef == null)
				k2SettingsRef = new K2RequestAPICall();
			if (k2Settings == null)
				k2Settings = new K2RequestAPICall();
			if (k2SettingsCurr == null)
				k2SettingsCurr = new K2RequestAPICall();

			var to_save = new K2RequestAPICall();
			to_save.local		= K2SettingsAPI.ToBeSaved(k2SettingsRef.local, bIgnoreRef, k2Settings.local, k2SettingsCurr.local, ref bChanged);
			to_save.lan			= K2SettingsAPI.ToBeSaved(k2SettingsRef.lan, bIgnoreRef, k2Settings.lan, k2SettingsCurr.lan, ref bChanged);

			// The loop bound is the longest of the three lists. Example: reference 2, settings 3,
			// current 1 gives 3; indexes past a shorter list's end pass null for that list.
			var iCount = 0;
			if (k2Settings.ips != null)
				iCount = k2Settings.ips.Count();
			if (k2SettingsRef.ips != null && iCount < k2SettingsRef.ips.Count())
				iCount = k2SettingsRef.ips.Count();
			if (k2SettingsCurr.ips != null && iCount < k2SettingsCurr.ips.Count())
				iCount = k2SettingsCurr.ips.Count();
			if (iCount > 0)
			{
				to_save.ips = Enumerable.Empty<K2RequestIP>();

				bool bSame = true;
				for (var x = 0; x < iCount; x++)
				{
					// IPs are matched by position, not by address. bIgnoreRef is always passed as
					// true here, so each IP's flag depends only on equality with the reference
					// entry at the same index.
					var ip = K2RequestIP.ToBeSaved(
						k2SettingsRef.ips != null && x < k2SettingsRef.ips.Count() ? k2SettingsRef.ips.ElementAt(x) : null, true,
						k2Settings.ips != null && x < k2Settings.ips.Count() ? k2Settings.ips.ElementAt(x) : null,
						k2SettingsCurr.ips != null && x < k2SettingsCurr.ips.Count() ? k2SettingsCurr.ips.ElementAt(x) : null, ref bChanged);

					// Null results are skipped, so any later IPs move up one position in the saved
					// list.
					if (ip != null)
					{
						to_save.ips = to_save.ips.Append(ip);
						bSame &= ip.m_SameAsReference;
					}
				}
				// When every kept IP matches the reference, including when none was kept, the list
				// is dropped entirely. Example: two IPs both the same gives null, but if one
				// differs, both are saved.
				if (bSame)
					to_save.ips = null;
			}

			if (to_save.IsNull())
				return null;

			// If the list was dropped at the step above, the IP loop below is skipped and only
			// local and lan decide the flag.
			to_save.m_SameAsReference = bIgnoreRef && 
				to_save.local == k2SettingsRef.local && 
				to_save.lan == k2SettingsRef.lan;

			// This loop can only clear the flag, never set it.
			if (to_save.m_SameAsReference && to_save.ips != null)
			{
				foreach (var ip in to_save.ips)
					if (ip == null || !ip.m_SameAsReference)
						to_save.m_SameAsReference = false;
			}

			return to_save;
		}

		// ------------------------------------------------------------------------------
		public K2RequestAPICall()
		{
		}
		// ------------------------------------------------------------------------------
		public K2RequestAPICall(K2RequestAPICall refCall)
		{
			// Produces a copy through Merge; each IP is copied into a new K2RequestIP rather than
			// shared.
			Merge(refCall);
		}
		// ------------------------------------------------------------------------------
		public void Merge(K2RequestAPICall envCall)
		{
			// local and lan are overwritten only when envCall sets them. IPs merge by index:
			// existing entries are merged in place and surplus ones are appended as copies.
			// Example: this has 3 and envCall has 2, so the first two are merged and the third is
			// kept unchanged.
			if (envCall is null)
				return;

			if (envCall.local.HasValue)
				local = envCall.local.Value;
			if (envCall.lan.HasValue)
				lan = envCall.lan.Value;
			if (envCall.ips != null)
			{
				if (ips == null)
					ips = Enumerable.Empty<K2RequestIP>();

				for (var x = 0; x < envCall.ips.Count(); x++)
				{
					if (x < ips.Count())
						ips.ElementAt(x).Merge(envCall.ips.ElementAt(x));
					else
						ips = ips.Append(new K2RequestIP(envCall.ips.ElementAt(x)));
				}
			}
		}
	}

	// ------------------------------------------------------------------------------
	// ------------------------------------------------------------------------------
	// ------------------------------------------------------------------------------
	// ------------------------------------------------------------------------------
	public class K2RequestIP
	{
		/// <summary>
		/// True when bIgnoreRef holds and address, mask and allow all equal the reference's values.
		/// </summary>
		[JsonIgnore]
		public bool m_SameAsReference;

		// -------
		public string address { get; set; }
		public string mask { get; set; }
		public bool? allow { get; set; }

		// ------------------------------------------------------------------------------
		public bool IsNull()
		{
			// An IP counts as null only when address, mask and allow are all unset; empty strings
			// count as set.
			return address == null && mask == null && !allow.HasValue;
		}

		// ------------------------------------------------------------------------------
		internal static K2RequestIP ToBeSaved(K2RequestIP k2SettingsRef, bool bIgnoreRef, K2RequestIP k2Settings, K2RequestIP k2SettingsCurr, ref bool bChanged)
		{
			if (k2SettingsRef == null)
				k2SettingsRef = new K2RequestIP();
			if (k2Settings == null)
				k2Settings = new K2RequestIP();
			if (k2SettingsCurr == null)
				k2SettingsCurr = new K2RequestIP();

			var to_save = new K2RequestIP();
			// Each field is resolved separately, and all three share bChanged.
			to_save.address = K2SettingsAPI.ToBeSaved(k2SettingsRef.address, bIgnoreRef, k2Settings.address, k2SettingsCurr.address, ref bChanged);
			to_save.mask	= K2SettingsAPI.ToBeSaved(k2SettingsRef.mask, bIgnoreRef, k2Settings.mask, k2SettingsCurr.mask, ref bChanged);
			to_save.allow	= K2SettingsAPI.ToBeSaved(k2SettingsRef.allow, bIgnoreRef, k2Settings.allow, k2SettingsCurr.allow, ref bChanged);

			if (to_save.IsNull())
				return null;

			// String equality here is ordinal by value, and nullable bool equality treats two
			// nulls as equal.
			to_save.m_SameAsReference = bIgnoreRef && to_save.address == k2SettingsRef.address && to_save.mask == k2SettingsRef.mask && to_save.allow == k2SettingsRef.allow;

			return to_save;
		}

		// ------------------------------------------------------------------------------
		public K2RequestIP()
		{
		}
		// ------------------------------------------------------------------------------
		public K2RequestIP(K2RequestIP refIP)
		{
			Merge(refIP);
		}
		// ------------------------------------------------------------------------------
		public void Merge(K2RequestIP envIP)
		{
			if (envIP is null)
				return;

			// Null, empty or whitespace-only strings in envIP leave the current address and mask
			// unchanged.
			if (!string.IsNullOrWhiteSpace(envIP.address))
				address = envIP.address;
			if (!string.IsNullOrWhiteSpace(envIP.mask))
				mask = envIP.mask;
			if (envIP.allow.HasValue)
				allow = envIP.allow.Value;
		}
	}

	// ------------------------------------------------------------------------------
	// ------------------------------------------------------------------------------
	// ------------------------------------------------------------------------------
	// ------------------------------------------------------------------------------
	public class K2Login
	{
		/// <summary>
		/// True when bIgnoreRef holds and both login and password equal the reference's values.
		/// </summary>
		[JsonIgnore]
		public bool m_SameAsReference;

		// -------
		public string login { get; set; }
		public string password { get; set; }


		// ------------------------------------------------------------------------------
		public bool IsNull()
		{
			// Empty strings count as set, so an instance with an empty login is not null.
			return login == null && password == null;
		}

		// ------------------------------------------------------------------------------
		internal static K2Login ToBeSaved(K2Login k2SettingsRef, bool bIgnoreRef, K2Login k2Settings, K2Login k2SettingsCurr, ref bool bChanged)
		{
			if (k2SettingsRef == null)
				k2SettingsRef = new K2Login();
			if (k2Settings == null)
				k2Settings = new K2Login();
			if (k2SettingsCurr == null)
				k2SettingsCurr = new K2Login();

			var to_save = new K2Login();
			// login and password are resolved independently, so the saved object may hold only one
			// of them.
			to_save.login = K2SettingsAPI.ToBeSaved(k2SettingsRef.login, bIgnoreRef, k2Settings.login, k2SettingsCurr.login, ref bChanged);
			to_save.password = K2SettingsAPI.ToBeSaved(k2SettingsRef.password, bIgnoreRef, k2Settings.password, k2SettingsCurr.password, ref bChanged);

			if (to_save.IsNull())
				return null;

			// Same when both resolved fields equal the reference, with null equal to null.
			to_save.m_SameAsReference = bIgnoreRef && to_save.login == k2SettingsRef.login && to_save.password == k2SettingsRef.password;

			return to_save;
		}

		// ------------------------------------------------------------------------------
		public K2Login()
		{
		}
		// ------------------------------------------------------------------------------
		public K2Login(K2Login refLogin)
		{
			Merge(refLogin);
		}
		// ------------------------------------------------------------------------------
		public void Merge(K2Login envLogin)
		{
			if (envLogin is null)
				return;

			// Only IsNullOrEmpty is checked, so a whitespace-only login or password does overwrite
			// the current value, unlike K2RequestIP.Merge.
			if (!string.IsNullOrEmpty(envLogin.login))
				login = envLogin.login;
			if (!string.IsNullOrEmpty(envLogin.password))
				password = envLogin.password;
		}
	}



// ------------------------------------------------------------------------------
// ------------------------------------------------------------------------------
// ------------------------------------------------------------------------------
// ------------------------------------------------------------------------------
	public class K2WinService
	{
		/// <summary>
		/// True when bIgnoreRef holds and all three timing values equal the reference.
		/// </summary>
		[JsonIgnore]
		public bool	m_SameAsReference;

		// -------
		public int?	serviceseconds { get; set; }
		public int?	firstserviceseconds { get; set; }
		public int? checkminutes { get; set; }

		// ------------------------------------------------------------------------------
		public bool IsNull()
		{
			// A zero value still counts as set; only missing values make the object null.
			return !serviceseconds.HasValue && !firstserviceseconds.HasValue && !checkminutes.HasValue;
		}

		// ------------------------------------------------------------------------------
		internal static K2WinService ToBeSaved(K2WinService k2SettingsRef, bool bIgnoreRef, K2WinService k2Settings, K2WinService k2SettingsCurr, ref bool bChanged)
		{
			if (k2SettingsRef == null)
				k2SettingsRef = new K2WinService();
			if (k2Settings == null)
				k2Settings = new K2WinService();
			if (k2SettingsCurr == null)
				k2SettingsCurr = new K2WinService();

			var to_save = new K2WinService();
			// The three timings are resolved independently through K2SettingsAPI.ToBeSaved,
			// sharing one bChanged.
			to_save.serviceseconds		= K2SettingsAPI.ToBeSaved(k2SettingsRef.serviceseconds, bIgnoreRef, k2Settings.serviceseconds, k2SettingsCurr.serviceseconds, ref bChanged);
			to_save.firstserviceseconds	= K2SettingsAPI.ToBeSaved(k2SettingsRef.firstserviceseconds, bIgnoreRef, k2Settings.firstserviceseconds, k2SettingsCurr.firstserviceseconds, ref bChanged);
			to_save.checkminutes		= K2SettingsAPI.ToBeSaved(k2SettingsRef.checkminutes, bIgnoreRef, k2Settings.checkminutes, k2SettingsCurr.checkminutes, ref bChanged);

			if (to_save.IsNull())
				return null;

			// Nullable int equality treats two missing values as equal, so an unset timing matches
			// an unset reference.
			to_save.m_SameAsReference = bIgnoreRef &&
				to_save.serviceseconds == k2SettingsRef.serviceseconds &&
				to_save.firstserviceseconds == k2SettingsRef.firstserviceseconds &&
				to_save.checkminutes == k2SettingsRef.checkminutes;
			
			return to_save;
		}

		// ------------------------------------------------------------------------------
		public K2WinService()
		{
		}
		// ------------------------------------------------------------------------------
		public K2WinService(K2WinService refWinService)
		{
			Merge(refWinService);
		}
		// ------------------------------------------------------------------------------
		public void Merge(K2WinService envWinService)
		{
			if (envWinService is null)
				return;

			// Only values that envWinService sets overwrite this instance; missing ones leave the
			// current timings unchanged.
			if (envWinService.serviceseconds.HasValue)
				serviceseconds = envWinService.serviceseconds.Value;
			if (envWinService.firstserviceseconds.HasValue)
				firstserviceseconds = envWinService.firstserviceseconds.Value;
			if (envWinService.checkminutes.HasValue)
				checkminutes = envWinService.checkminutes.Value;
		}
	}


}
