/*
 * Holds a host name and its network addresses and decrypts them in place: K2Host.Decrypt replaces
 * the name and passes each K2HostIP to its own Decrypt, which handles MAC, DNS suffix and address
 * with the same key.
 */
using System;
using System.Collections.Generic;

namespace MeldeVia.Server
{
    public class K2Host
    {
        public string name { get; set; }
        public IEnumerable<K2HostIP> ips { get; set; }
        internal static void Decrypt(K2Host host, string Key)
        {
            if (!String.IsNullOrWhiteSpace(host.name))
                host.name = K2Crypt.DecryptString(host.name, Key);
            if (host.ips != null)
                foreach (K2HostIP ip in host.ips)
                    K2HostIP.Decrypt(ip, Key);
        }
    }
    public class K2HostIP
    {
        public string mac { get; set; }
        public string dnssuffix { get; set; }
        public string address { get; set; }

        internal static void Decrypt(K2HostIP IP, string Key)
        {
            // Each field is decrypted independently; blank ones stay as they are.
            if (!String.IsNullOrWhiteSpace(IP.mac))
                IP.mac = K2Crypt.DecryptString(IP.mac, Key);
            if (!String.IsNullOrWhiteSpace(IP.dnssuffix))
                IP.dnssuffix = K2Crypt.DecryptString(IP.dnssuffix, Key);
            if (!String.IsNullOrWhiteSpace(IP.address))
                IP.address = K2Crypt.DecryptString(IP.address, Key);
        }
    }
}
