// Stand-in for the maker's serial-number generator, a licence server: it always refuses, so no serial number is ever made.
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using MideNex;

namespace K2magoWS
{
    public class SerialNumbersGenerator
    {
        private readonly string m_CallerName;
        private readonly K2ServiceLog m_ServiceLog;
        private readonly ILogger m_Logger;

        public SerialNumbersGenerator(string CallerName, K2ServiceLog ServiceLog, ILogger Logger)
        {
            m_CallerName = CallerName;
            m_ServiceLog = ServiceLog;
            m_Logger = Logger;
        }

        /// <summary>
        /// Refuses every request: generates nothing, returns 0 and adds one "code_text" error item to Serials.
        /// </summary>
        public int Generate(string ResellerRoot, string AccountRoot, string AccountManager, string Edition, string Database, string Module, string Country, int Quantity, ref List<string> Serials)
        {
            string refusal = "403_Serial number generation refused for " + AccountRoot + " " + Module;
            K2ServiceLog.LogWarning(m_ServiceLog, m_Logger, nameof(SerialNumbersGenerator), m_CallerName, refusal);
            Serials.Add(refusal);
            return 0;
        }
    }
}
