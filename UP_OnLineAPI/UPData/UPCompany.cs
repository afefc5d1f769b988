using Microsoft.Extensions.Logging;
using MideNex;

namespace UPData
{
    /// <summary>
    /// A company of the K2_Server with its UP OnLine worker and parameters.
    /// </summary>
    public class UPCompany : K2Company
    {
        /// <summary>
        /// The lowest UP OnLine database release the API works with.
        /// </summary>
        public readonly short UPOnLine_MinVer = 52;

        public string workerbranch { get; set; }
        public int? workerid { get; set; }
        public bool? NotifySuccess { get; set; }
        public bool? NotifyFailure { get; set; }
        public bool? ImportRequest { get; set; }
        public bool? ExportRequest { get; set; }
        public bool? ObjectRequest { get; set; }
        public bool? ShellRequest { get; set; }
        public bool? SQLRequest { get; set; }

        public static void Encrypt(UPCompany comp, string Key, K2ServiceLog ServiceLog, ILogger Logger)
        {
            K2CompanySql.Encrypt(comp, Key, ServiceLog, Logger);
            if (!string.IsNullOrWhiteSpace(comp.workerbranch))
                comp.workerbranch = K2Crypt.EncryptString(comp.workerbranch, Key, ServiceLog, Logger);
        }
    }
}
