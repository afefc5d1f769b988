/*
 * Holds per-endpoint access rules grouped by API area, each leaf a K2RequestAPICall that decides
 * whether a caller's IP may use that endpoint. Every class has a copy constructor that runs Merge
 * on an empty instance, so copies get fresh objects at each level instead of sharing references
 * with the source. Merge overlays a second set of rules on the first: set values from the incoming
 * side replace current ones, and unset (null) values leave current ones unchanged. IsAllowed
 * checks in order for a local caller, then a caller on the same IPv4 subnet as an active
 * interface, then the configured ips list; the first match decides, and anything else is denied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace MideNex {
    // API権限情報
    public class K2Requests {
        // トークン取得権限を持つキー（ackだけもっていても利用できないかも）
        public K2TokensAPI Tokens { get; set; }

        // 会社情報取得権限を持つキー
        public K2CompaniesAPI Companies { get; set; }

        // APIスレッドロック取得・解除権限を持つキー
        public K2LocksAPI Locks { get; set; }

        // K2LocalConfig.exe内API利用権限を持つキー
        public K2LocalConfigAPI LocalConfig { get; set; }

        // K2RemoteConfig.exe内API利用権限を持つキー
        public K2RemoteConfigAPI RemoteConfig { get; set; }

        // シリアル番号権限を持つキー
        public K2SerialNumbersAPI SerialNumbers { get; set; }

        /// <summary>
        /// Leaves every group null; a group stays null until a Merge or the copy constructor
        /// supplies it.
        /// </summary>
        public K2Requests() { }
        /// <summary>
        /// Builds a deep copy by merging into this empty instance, so later edits to either object
        /// do not reach the other through shared child objects.
        /// </summary>
        public K2Requests(K2Requests refRequests) { Merge(refRequests); }
        /// <summary>
        /// Overlays envRequests onto this instance group by group; a group missing here is copied,
        /// and one present on both sides is merged recursively. Example: if this Tokens.token has
        /// local=false and lan=true, and the incoming one has local=true and lan=null, the result
        /// is local=true and lan=true.
        /// </summary>
        public void Merge(K2Requests envRequests) {
            // A null argument makes the whole merge a no-op.
            if (envRequests!=null) {
                if (envRequests.Tokens!= null) {
                    // Copying rather than assigning keeps this instance independent of
                    // envRequests.
                    if (this.Tokens==null) {
                        this.Tokens = new K2TokensAPI(envRequests.Tokens);
                    } else {
                        this.Tokens.Merge(envRequests.Tokens);
                    }
                }
                // Same copy-or-merge rule as for Tokens; a null incoming group leaves the current
                // one untouched.
                if (envRequests.Companies != null) {
                    if (this.Companies == null) {
                        this.Companies = new K2CompaniesAPI(envRequests.Companies);
                    } else {
                        this.Companies.Merge(envRequests.Companies);
                    }
                }
                if (envRequests.Locks != null) {
                    if (this.Locks == null) {
                        this.Locks = new K2LocksAPI(envRequests.Locks);
                    } else {
                        this.Locks.Merge(envRequests.Locks);
                    }
                }
                if (envRequests.LocalConfig != null) {
                    if (this.LocalConfig == null) {
                        this.LocalConfig = new K2LocalConfigAPI(envRequests.LocalConfig);
                    } else {
                        this.LocalConfig.Merge(envRequests.LocalConfig);
                    }
                }
                if (envRequests.RemoteConfig != null) {
                    if (this.RemoteConfig == null) {
                        this.RemoteConfig = new K2RemoteConfigAPI(envRequests.RemoteConfig);
                    } else {
                        this.RemoteConfig.Merge(envRequests.RemoteConfig);
                    }
                }
                // Last group in the overlay; the groups are independent, so their order does not
                // change the result.
                if (envRequests.SerialNumbers != null) {
                    if (this.SerialNumbers == null) {
                        this.SerialNumbers = new K2SerialNumbersAPI(envRequests.SerialNumbers);
                    } else {
                        this.SerialNumbers.Merge(envRequests.SerialNumbers);
                    }
                }
            }
        }
    }
    // トークン取得API
    public class K2TokensAPI {
        // トークン登録・削除権限
        public K2RequestAPICall token { get; set; }

        /// <summary>
        /// Empty instance whose token rule stays null until merged.
        /// </summary>
        public K2TokensAPI() { }
        public K2TokensAPI(K2TokensAPI refAPI) { Merge(refAPI); }
        /// <summary>
        /// Copies the incoming token rule when none exists here, otherwise merges field by field;
        /// null input changes nothing.
        /// </summary>
        public void Merge(K2TokensAPI envAPI) {
            if (envAPI!=null) {
                if (envAPI.token !=null) {
                    if (this.token==null) {
                        this.token = new K2RequestAPICall(envAPI.token);
                    } else {
                        this.token.Merge(envAPI.token);
                    }
                }
            }
        }
    }
    // 会社取得API
    public class K2CompaniesAPI {
        // 会社情報取得権限
        public K2RequestAPICall get { get; set; }

        /// <summary>
        /// Empty instance whose get rule stays null until merged.
        /// </summary>
        public K2CompaniesAPI() { }
        public K2CompaniesAPI(K2CompaniesAPI refAPI) { Merge(refAPI); }
        /// <summary>
        /// Same copy-or-merge rule as the other groups, applied to the single get entry.
        /// </summary>
        public void Merge(K2CompaniesAPI envAPI) {
            if (envAPI != null) {
                if (envAPI.get != null) {
                    if (this.get == null ) {
                        this.get = new K2RequestAPICall(envAPI.get);
                    } else {
                        this.get.Merge(envAPI.get);
                    }
                }
            }
        }
    }
    // ロック命令API
    public class K2LocksAPI {
        // ロック取得権限
        public K2RequestAPICall get { get; set; }

        /// <summary>
        /// Empty instance whose get rule stays null until merged.
        /// </summary>
        public K2LocksAPI() { }
        public K2LocksAPI(K2LocksAPI refAPI) { Merge(refAPI); }
        /// <summary>
        /// Same copy-or-merge rule as the other groups, applied to the single get entry.
        /// </summary>
        public void Merge(K2LocksAPI envAPI) {
            if (envAPI != null) {
                if (envAPI.get != null) {
                    if (this.get == null) {
                        this.get = new K2RequestAPICall(envAPI.get);
                    } else {
                        this.get.Merge(envAPI.get);
                    }
                }
            }
        }
    }
    // ローカルコンフィグAPI
    public class K2LocalConfigAPI {
        // 自動起動時のアドレス取得API
        public K2RequestAPICall host { get; set; }
        // 自動起動時のユーザ取得API
        public K2RequestAPICall user { get; set; }
        // APIサーバIP、ポート取得API
        public K2RequestAPICall remoteapi { get; set; }
        // ローカル起動チェック
        public K2RequestAPICall checkescape { get; set; }
        // プロセス排他取得API
        public K2RequestAPICall lockcal { get; set; }
        // プロセス排他解除API
        public K2RequestAPICall unlockcal { get; set; }
        // プロセス排他したもの一覧取得API
        public K2RequestAPICall lockedcals { get; set; }
        // 常駐サービス起動API
        public K2RequestAPICall checkservice { get; set; }
        // ローカルプロセスリシンク
        public K2RequestAPICall resync { get; set; }
        // ログインマネージャー同期
        public K2RequestAPICall loginmanager { get; set; }
        // サービス起動
        public K2RequestAPICall tbservices { get; set; }
        // ロック管理
        public K2RequestAPICall lockmanager { get; set; }
        // Subscription登録URL
        public K2RequestAPICall subscriptionurl { get; set; }

        /// <summary>
        /// Empty instance in which every endpoint rule stays null until merged.
        /// </summary>
        public K2LocalConfigAPI() { }
        public K2LocalConfigAPI(K2LocalConfigAPI refAPI) { Merge(refAPI); }
        /// <summary>
        /// Applies the copy-or-merge rule to each endpoint separately, so an incoming object that
        /// sets only a few endpoints leaves all the others exactly as they were.
        /// </summary>
        public void Merge(K2LocalConfigAPI envAPI) {
            if (envAPI != null) {
                if (envAPI.host != null) {
                    if (this.host == null) {
                        this.host = new K2RequestAPICall(envAPI.host);
                    } else {
                        this.host.Merge(envAPI.host);
                    }
                }
                if (envAPI.user != null) {
                    if (this.user == null) {
                        this.user = new K2RequestAPICall(envAPI.user);
                    } else {
                        this.user.Merge(envAPI.user);
                    }
                }
                if (envAPI.remoteapi != null) {
                    if (this.remoteapi == null) {
                        this.remoteapi = new K2RequestAPICall(envAPI.remoteapi);
                    } else {
                        this.remoteapi.Merge(envAPI.remoteapi);
                    }
                }
                if (envAPI.checkescape != null) {
                    if (this.checkescape == null) {
                        this.checkescape = new K2RequestAPICall(envAPI.checkescape);
                    } else {
                        this.checkescape.Merge(envAPI.checkescape);
                    }
                }
                if (envAPI.lockcal != null) {
                    if (this.lockcal == null) {
                        this.lockcal = new K2RequestAPICall(envAPI.lockcal);
                    } else {
                        this.lockcal.Merge(envAPI.lockcal);
                    }
                }
                if (envAPI.unlockcal != null) {
                    if (this.unlockcal == null) {
                        this.unlockcal = new K2RequestAPICall(envAPI.unlockcal);
                    } else {
                        this.unlockcal.Merge(envAPI.unlockcal);
                    }
                }
                if (envAPI.lockedcals != null) {
                    if (this.lockedcals == null) {
                        this.lockedcals = new K2RequestAPICall(envAPI.lockedcals);
                    } else {
                        this.lockedcals.Merge(envAPI.lockedcals);
                    }
                }
                if (envAPI.checkservice != null) {
                    if (this.checkservice == null) {
                        this.checkservice = new K2RequestAPICall(envAPI.checkservice);
                    } else {
                        this.checkservice.Merge(envAPI.checkservice);
                    }
                }
                if (envAPI.resync != null) {
                    if (this.resync == null) {
                        this.resync = new K2RequestAPICall(envAPI.resync);
                    } else {
                        this.resync.Merge(envAPI.resync);
                    }
                }
                // Same rule as the surrounding entries, only laid out with different brace style.
                if(envAPI.loginmanager != null)
                {
                    if(this.loginmanager == null)
                    {
                        this.loginmanager = new K2RequestAPICall(envAPI.loginmanager);
                     }
                    else
                    {
                        this.loginmanager.Merge(envAPI.loginmanager);
                    }
                }
                if (envAPI.tbservices != null) {
                    if (this.tbservices == null) {
                        this.tbservices = new K2RequestAPICall(envAPI.tbservices);
                    } else {
                        this.tbservices.Merge(envAPI.tbservices);
                    }
                }
                if (envAPI.lockmanager != null) {
                    if (this.lockmanager == null) {
                        this.lockmanager = new K2RequestAPICall(envAPI.lockmanager);
                    } else {
                        this.lockmanager.Merge(envAPI.lockmanager);
                    }
                }
                if (envAPI.subscriptionurl != null) {
                    if (this.subscriptionurl == null) {
                        this.subscriptionurl = new K2RequestAPICall(envAPI.subscriptionurl);
                    } else {
                        this.subscriptionurl.Merge(envAPI.subscriptionurl);
                    }
                }
            }
        }
    }
    // リモートコンフィグAPI
    public class K2RemoteConfigAPI {
        // 同期コンフィグ取得
        public K2RequestAPICall getconfiguration { get; set; }
        // 同期コンフィグ検証
        public K2RequestAPICall verifyconfiguration { get; set; }
        // 同期コンフィグ更新
        public K2RequestAPICall updateconfiguration { get; set; }

        /// <summary>
        /// Empty instance in which all three configuration rules stay null until merged.
        /// </summary>
        public K2RemoteConfigAPI() { }
        public K2RemoteConfigAPI(K2RemoteConfigAPI refAPI) { Merge(refAPI); }
        /// <summary>
        /// Copy-or-merge for each of the three configuration endpoints independently.
        /// </summary>
        public void Merge(K2RemoteConfigAPI envAPI) {
            if (envAPI != null) {
                if (envAPI.getconfiguration != null) {
                    if (this.getconfiguration == null) {
                        this.getconfiguration = new K2RequestAPICall(envAPI.getconfiguration);
                    } else {
                        this.getconfiguration.Merge(envAPI.getconfiguration);
                    }
                }
                if (envAPI.verifyconfiguration != null) {
                    if (this.verifyconfiguration == null) {
                        this.verifyconfiguration = new K2RequestAPICall(envAPI.verifyconfiguration);
                    } else {
                        this.verifyconfiguration.Merge(envAPI.verifyconfiguration);
                    }
                }
                if (envAPI.updateconfiguration != null) {
                    if (this.updateconfiguration == null) {
                        this.updateconfiguration = new K2RequestAPICall(envAPI.updateconfiguration);
                    } else {
                        this.updateconfiguration.Merge(envAPI.updateconfiguration);
                    }
                }
            }
        }
    }

    // シリアル番号取得API
    public class K2SerialNumbersAPI {
        // シリアル番号取得権限
        public K2RequestAPICall get { get; set; }

        /// <summary>
        /// Empty instance whose get rule stays null until merged.
        /// </summary>
        public K2SerialNumbersAPI() { }
        public K2SerialNumbersAPI(K2SerialNumbersAPI refAPI) { Merge(refAPI); }
        /// <summary>
        /// Same copy-or-merge rule as the other groups, applied to the single get entry.
        /// </summary>
        public void Merge(K2SerialNumbersAPI envAPI) {
            if (envAPI != null) {
                if (envAPI.get != null) {
                    if (this.get == null) {
                        this.get = new K2RequestAPICall(envAPI.get);
                    } else {
                        this.get.Merge(envAPI.get);
                    }
                }
            }
        }
    }

    // API権限アクセス方法
    // ・ローカルアドレスからのアクセス
    //   許可：local=true ＞ ローカルアドレスからのアクセス許可
    //   拒否：local=false ＞ ローカルアドレスからのアクセス拒否
    //   未設定：nullまたはプロパティ無し ＞ ※拒否扱い
    // ＊ IPv6のローカルループバック "::1" はIPv4 "127.0.0.0" へ変換
    // 
    // ・LANアドレスからのアクセス
    //   許可：lan=true ＞ LANアドレスからのアクセス許可
    //   拒否：lan=false ＞ LANアドレスからのアクセス拒否
    //   未設定：nullまたはプロパティ無し ＞ ※拒否扱い
    // ＊ IPv6 "fe80::/10" リンクローカルは考慮しない
    //   どのLAN機器からの通信か判定のため、NetworkInterfaceから（IP + サブネットマスク）で同一ネットワークかを判定する
    // 
    // ・IPアドレス指定
    //   許可：allow=true
    //   拒否：allow=false
    //   未設定：nullまたはプロパティ無し ＞ ※拒否扱い
    // Address：アクセスアドレスをIPv4 or IPv6からIPv4に変換したものを返す
    // RemoteIP：アクセス元のリモートIP、LocalIP：ホストサーバIP
    public class K2RequestAPICall {
        /// <summary>
        /// Decision for local callers; null denies, as IsAllowed falls back to false.
        /// </summary>
        public bool? local { get;set; }
        /// <summary>
        /// Decision for callers on the same IPv4 subnet as one of this host's active interfaces;
        /// null denies.
        /// </summary>
        public bool? lan { get; set; }
        /// <summary>
        /// Explicit address/mask rules, checked in sequence order after the local and LAN checks;
        /// the first entry whose subnet contains the caller decides.
        /// </summary>
        public IEnumerable<K2RequestIP> ips { get;set; }

        public bool IsAllowed(out string Address, IPAddress RemoteIP, IPAddress LocalIP) {
            Address = string.Empty;
            IPAddress remoteip = null;
            // Both addresses are required; if either is null, remoteip stays null, every later
            // check is skipped and the call is denied with an empty Address, even for a loopback
            // RemoteIP.
            if (RemoteIP != null && LocalIP != null) {
                remoteip = RemoteIP; // IPv4／IPv6どちらか
                // ホストサーバのIPアドレスとリモートIPが同じ or リモートIPが（IPv4 or IPv6）ループバックアドレスならローカルアクセス
                if (RemoteIP.Equals(LocalIP) || IPAddress.IsLoopback(RemoteIP)) {
                    // The fixed string is returned whatever the actual loopback or host address
                    // was, so callers see one value for all local access.
                    Address = "127.0.0.0"; // IPv4のローカルループバックで返す
                    // A local match returns here, so lan and ips are never consulted for a local
                    // caller, even when local is false.
                    return local.HasValue ? local.Value : false;
                }
            }
            if (remoteip != null) {
                // IPv6のループバックおよびIPv4にマッピングされたIPv6はIPv4へ変換する
                if (remoteip.AddressFamily == AddressFamily.InterNetworkV6) {
                    if (remoteip.Equals(IPAddress.IPv6Loopback)) { remoteip = IPAddress.Loopback; } // IPv4のローカルループバック
                    // IPV4にマッピングされたIPv6
                    else if (remoteip.IsIPv4MappedToIPv6) { remoteip = remoteip.MapToIPv4(); }
                }
                // Address is set before any check, so a denied caller still reports its normalised
                // address.
                Address = remoteip.ToString();
                // LAN判定
                if (remoteip.AddressFamily == AddressFamily.InterNetwork) {
                    // ((IP + サブネットマスク) → ネットワークアドレス)が（一致 == LAN）かで判定
                    var Interfaces = NetworkInterface.GetAllNetworkInterfaces();
                    // Only interfaces that are up and not loopback are considered, and only their
                    // IPv4 unicast addresses; an interface without a usable IPv4 mask cannot
                    // produce a LAN match.
                    foreach (var Interface in Interfaces) {
                        if (Interface.NetworkInterfaceType != NetworkInterfaceType.Loopback && Interface.OperationalStatus == OperationalStatus.Up) {
                            var properties = Interface.GetIPProperties();
                            foreach (var item in properties.UnicastAddresses) {
                                if (item.Address.AddressFamily == AddressFamily.InterNetwork) {
                                    if (IsIn(remoteip, item.Address, item.IPv4Mask)) {
                                        return lan.HasValue ? lan.Value : false;
                                    }
                                }
                            }
                        }
                    }
                    // IP指定判定
                    if (ips != null) {
                        // Entries are tried in order and the first whose subnet contains the
                        // caller returns, so a broad deny placed before a narrow allow hides the
                        // allow.
                        foreach (var ip in ips) {
                            IPAddress ipv4 = null; IPAddress ipv4mask = null;
                            // Entries lacking address or mask are skipped; a value that fails to
                            // parse leaves its variable null, so that entry is skipped too.
                            if (ip.address != null && ip.mask != null) {
                                IPAddress.TryParse(ip.address, out ipv4);
                                IPAddress.TryParse(ip.mask, out ipv4mask);
                            }
                            if (ipv4 != null && ipv4mask != null) {
                                // An entry whose address or mask is IPv6 gives a byte length
                                // different from the caller's four bytes, so GetNetworkAddress
                                // throws ArgumentException instead of skipping it.
                                if (IsIn(remoteip, ipv4, ipv4mask)) {
                                    // A matching entry with allow unset denies; no later entry is
                                    // tried.
                                    return ip.allow.HasValue ? ip.allow.Value : false;
                                }
                            }
                        }
                    }
                }
            }
            // Reached when no rule matched, including every non-mapped IPv6 caller and every
            // caller when LocalIP was null.
            return false; // 一致しなかったら拒否
        }
        private IPAddress GetNetworkAddress(IPAddress address, IPAddress subnetMask) {
            byte[] ipAdressBytes = address.GetAddressBytes();
            byte[] subnetMaskBytes = subnetMask.GetAddressBytes();

            // Mixing families, such as a 4-byte IPv4 address with a 16-byte IPv6 mask, cannot be
            // masked byte by byte, so it throws.
            if (ipAdressBytes.Length != subnetMaskBytes.Length) {
                throw new System.ArgumentException("Lengths of IP address and subnet mask do not match.");
            }

            byte[] broadcastAddress = new byte[ipAdressBytes.Length];
            for (int i = 0; i < broadcastAddress.Length; i++) {
                broadcastAddress[i] = (byte)(ipAdressBytes[i] & subnetMaskBytes[i]);
            }
            return new IPAddress(broadcastAddress);
        }
        private bool IsIn(IPAddress IPV4, IPAddress IPV4base, IPAddress IPV4mask) {
            // IP指定判定
            // ＊ ネットワークアドレスが一致するかで比較
            var hostaddr = GetNetworkAddress(IPV4base, IPV4mask);
            var address = GetNetworkAddress(IPV4, IPV4mask);
            return hostaddr.Equals(address);
        }

        public K2RequestAPICall() { }
        public K2RequestAPICall(K2RequestAPICall refCall) { Merge(refCall); }
        /// <summary>
        /// local and lan are overwritten only when the incoming value is set. ips are merged by
        /// position: incoming entry i merges into existing entry i, and extra incoming entries are
        /// appended as copies. Example: with two entries here and three incoming, the first two are
        /// merged field by field, the third is appended, and entries past the incoming count are
        /// kept.
        /// </summary>
        public void Merge(K2RequestAPICall envCall) {
            if (envCall!=null) {
                if (envCall.local.HasValue) { this.local = envCall.local.Value; }
                if (envCall.lan.HasValue) { this.lan = envCall.lan.Value; }
                if (envCall.ips != null) {
                    if (this.ips == null) {
                        // Starting from an empty sequence lets the loop below use the same
                        // position-based path whether or not this side had a list.
                        this.ips = Enumerable.Empty<K2RequestIP>();
                    }
                    // Count and ElementAt walk the sequences on each pass, and Append chains a new
                    // sequence each time, so this.ips is re-read with its newly appended entries
                    // on every loop pass.
                    for (int i=0; i < envCall.ips.Count(); i++) {
                        if (i< this.ips.Count()) {
                            // Merges into the existing entry object in place rather than replacing
                            // it.
                            this.ips.ElementAt(i).Merge(envCall.ips.ElementAt(i));
                        } else {
                            this.ips = this.ips.Append(new K2RequestIP(envCall.ips.ElementAt(i)));
                        }
                    }
                }
            }
        }
    }
    // IPアドレス情報
    public class K2RequestIP {
        // IPアドレス
        public string address { get; set; }
        // サブネットマスク
        public string mask { get; set; }
        // 許可の場合はtrue、拒否の場合はfalse
        public bool? allow { get; set; }

        public K2RequestIP() { }
        public K2RequestIP(K2RequestIP refIP) { Merge(refIP); }
        /// <summary>
        /// Fields are copied only when the incoming value is present: blank or whitespace-only
        /// address and mask strings do not overwrite, and allow is taken only when set.
        /// </summary>
        public void Merge(K2RequestIP envIP) {
            if (envIP != null) {
                // An address of spaces is treated the same as a missing one, so it cannot clear a
                // configured address.
                if (!string.IsNullOrWhiteSpace(envIP.address)) { address = envIP.address; }
                if (!string.IsNullOrWhiteSpace(envIP.mask)) { mask = envIP.mask; }
                // Copying allow only when it has a value keeps an earlier explicit true or false
                // when the incoming entry leaves allow unset.
                if (envIP.allow.HasValue) { this.allow = envIP.allow; }
            }
        }
    }
}
