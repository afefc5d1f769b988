/*
 * Exposes a GET endpoint that lists K2Lock records for a company, user and table. It gets a token
 * from HasValid, using the configured Locks.get request setting, then picks one of two back ends
 * by IsM4GO. The M4GOLockManager path fetches all companies, runs K2CompanySql.Decrypt on each and
 * enumerates locks once across the whole list. The MagoWebLocksTable path instead enumerates
 * company by company into the shared result. Every returned lock is passed through K2Lock.Encrypt
 * with the same token before returning.
 */
using MideNex;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using System.Web;

namespace K2_ServerAPI.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class Locks : K2ControllerBase
    {
        public Locks(ILogger<ControllerBase> Logger, IOptions<K2SettingsAPI> Settings) : base(Logger, Settings)
        {

        }
        [HttpGet("get")]
        public IEnumerable<K2Lock> Get(string Company, string User, string Table)
        {
            // Starts empty, so missing settings, an empty token or an empty company list yields an
            // empty sequence rather than null.
            IEnumerable<K2Lock> rv = Enumerable.Empty<K2Lock>();
            if (
                m_Settings != null && m_Settings.requests != null &&
                m_Settings.requests.Locks != null)
            {
                // A null, empty or whitespace token skips all work and the empty result is
                // returned.
                string? token = HasValid(m_Settings.requests.Locks.get, "Locks.get");
                if (
                    !string.IsNullOrWhiteSpace(token))
                {
                    if (IsM4GO())
                    {
                        // M4.go.
                        K2magoWS.M4GOLockManager? oM4GOLockMgr = new("Locks.get", Guid.NewGuid().ToString(), m_Settings.M4GOLockManager, null, m_Logger);
                        if (oM4GOLockMgr != null)
                        {
                            IEnumerable<K2Company> datacompanies = GetCompanies(token, Company, User, null);
                            foreach (K2Company datacompany in datacompanies)
                            {
                                K2CompanySql.Decrypt(datacompany, token, null, m_Logger);
                            }
                            // Decrypt has to run on every company before this single Enum call,
                            // because the whole list is passed at once.
                            rv = oM4GOLockMgr.Enum(datacompanies, User, Table);
                        }
                    }
                    else
                    {
                        K2magoAPI.MagoWebLocksTable? oMagoWebLocksTable = new("Locks.get", Guid.NewGuid().ToString(), null, m_Logger);
                        if (oMagoWebLocksTable != null)
                        {
                            IEnumerable<K2Company> datacompanies = GetCompanies(token, Company, User, null);
                            foreach (K2Company datacompany in datacompanies)
                            {
                                K2CompanySql.Decrypt(datacompany, token, null, m_Logger);
                                // rv is passed by ref, so each company's call works on the result
                                // left by the previous one.
                                oMagoWebLocksTable.Enum(ref rv, datacompany, User, Table);
                            }
                        }
                    }
                    foreach (K2Lock item in rv)
                    {
                        K2Lock.Encrypt(item, token, null, m_Logger);
                    }
                }
            }
            return rv;
        }
    }
}
