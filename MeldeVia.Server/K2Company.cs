/*
 * Describes a company record built on K2CompanySql, with an error code, a flag and, in UPCompany,
 * worker settings and switches for each request type. UPCompany's Encrypt and Decrypt first run
 * the K2CompanySql step on the same object and then transform workerbranch, so inherited and own
 * fields both change in place with one key.
 */
namespace MeldeVia.Server
{
    public class K2Company : K2CompanySql
    {
        public enum K2Errors : int
        {
            none = 0,
            noDBOwnerLogin = 1,
            noDBServerLoginPassword = 2
        }
        public int error { get; set; }
        public bool M4GO { get; set; }
        public K2Company() { }

    }

    public class UPCompany : K2Company
    {

        /// <summary>
        /// Values start at 100, clear of the K2Errors values 0 to 2, so codes from either set can
        /// sit in the int error property without clashing.
        /// </summary>
        public enum UPErrors : int
        {
            noDBConnection = 100,
            noUPOnLine = 101,
            badverUPOnLine = 102,
            noWorker = 103,
            noWorkerUPOnLineParameters = 104,
            disabledWorkerNotifiyCheck = 105,
            noWorkerRequestHandled = 106
        }

        public readonly short UPOnLine_MinVer = 52;

        public string workerbranch { get; set; }
        public int? workerid { get; set; }
        /// <summary>
        /// Nullable, so an unset switch stays distinct from an explicit false.
        /// </summary>
        public bool? NotifySuccess { get; set; }
        public bool? NotifyFailure { get; set; }
        public bool? ImportRequest { get; set; }
        public bool? ExportRequest { get; set; }
        public bool? ObjectRequest { get; set; }
        public bool? ShellRequest { get; set; }
        public bool? SQLRequest { get; set; }

        public static void Decrypt(UPCompany comp, string Key)
        {
            K2CompanySql.Decrypt(comp, Key);
            if (!string.IsNullOrWhiteSpace(comp.workerbranch))
                comp.workerbranch = K2Crypt.DecryptString(comp.workerbranch, Key);
        }

        public static void Encrypt(UPCompany comp, string Key)
        {
            K2CompanySql.Encrypt(comp, Key);
            if (!string.IsNullOrWhiteSpace(comp.workerbranch))
                comp.workerbranch = K2Crypt.EncryptString(comp.workerbranch, Key);
        }

    }

}
