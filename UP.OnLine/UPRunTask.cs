using MeldeVia.Server;
using System;
namespace UP.OnLine
{
    /// <summary>
    /// Run task body
    /// </summary>
    public class UPRunTask
    {
        /// <summary>
        /// Company of the task.
        /// </summary>
        public string company { get; set; } = string.Empty;
        /// <summary>
        /// User of the task.
        /// </summary>
        public string user { get; set; } = string.Empty;
        /// <summary>
        /// Guid the task.
        /// </summary>
        public string task { get; set; } = string.Empty;
        /// <summary>
        /// Description of the pending execution.
        /// </summary>
        public string description { get; set; } = string.Empty;
        /// <summary>
        /// Execution date and time.
        /// </summary>
        public DateTime runat { get; set; } = DateTime.Now;
        /// <summary>
        /// If true updae the runat value in the dbase.
        /// </summary>
        public bool? updaterun { get; set; }
        /// <summary>
        /// If received run only that step.
        /// </summary>
        public int? nextstep { get; set; }
        /// <summary>
        /// If received run only that step and ignore the previous.
        /// </summary>
        public int? prevstep { get; set; }
        /// <summary>
        /// Parameters for the step if needed
        /// </summary>
        public string stepauxparameters { get; set; }
        /// <summary>
        /// Encrypt data
        /// </summary>
        /// <param name="Key">Key</param>
        internal void Encrypt(string Key)
        {
            // Only the string fields are encrypted. runat, updaterun, nextstep and prevstep keep
            // their plain values, and null nullable values stay null.
            if (!string.IsNullOrWhiteSpace(company))
                company = K2Crypt.EncryptString(company, Key);
            if (!string.IsNullOrWhiteSpace(user))
                user = K2Crypt.EncryptString(user, Key);
            if (!string.IsNullOrWhiteSpace(task))
                task = K2Crypt.EncryptString(task, Key);
            if (!string.IsNullOrWhiteSpace(description))
                description = K2Crypt.EncryptString(description, Key);
            // stepauxparameters has no default, so it is usually null and skipped here. Values are
            // replaced in place, so a repeated call encrypts them again.
            if (!string.IsNullOrWhiteSpace(stepauxparameters))
                stepauxparameters = K2Crypt.EncryptString(stepauxparameters, Key);
        }
    }
}
