/*
 * A name and value pair whose Decrypt replaces each non-blank field with its decrypted text,
 * leaving null or blank fields untouched.
 */
namespace MeldeVia.Server
{
    public class K2Info
    {
        public string name { get; set; }
        public string value { get; set; }
        internal static void Decrypt(K2Info info, string Key)
        {
            if (!string.IsNullOrWhiteSpace(info.name))
                info.name = K2Crypt.DecryptString(info.name, Key);
            if (!string.IsNullOrWhiteSpace(info.value))
                info.value = K2Crypt.DecryptString(info.value, Key);
        }
    }
}
