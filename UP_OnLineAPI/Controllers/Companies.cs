/*
 * Exposes a GET endpoint under the controller's route that returns companies only when
 * Companies.get request settings exist and the base class yields a non-empty token. It fetches the
 * list through the base class and runs each entry through UPCompany.Encrypt with that token.
 */
#region Using directives
using System.Collections.Generic;
using System.Linq;
using System.Web;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.EventLog;
using Microsoft.Extensions.Options;
using System.Data.Common;
using MideNex;
using UPData;
#endregion

namespace UP_OnLineAPI.Controllers
  {
  [Route("api/[controller]")]
  [ApiController]
  public class Companies : UPControllerBase
    {
    public Companies(ILogger<ControllerBase> Logger, IOptions<UPSettingsAPI> Settings) : base(Logger, Settings)
      {
      }

    [HttpGet("get")]
    public IEnumerable<UPCompany> Get(string Company, string User, bool CheckRequests, bool CheckNotifies, bool? Bad)
      {
      IEnumerable<UPCompany> rec = Enumerable.Empty<UPCompany>();
      if ((m_Settings != null) && (m_Settings.requests != null))
        if (m_Settings.requests.Companies != null)
          {
          // An empty token, from a denied address, missing settings or a failed token request,
          // leaves rec as the empty sequence.
          string token = HasValid(m_Settings.requests.Companies.get, "Companies.get");
          if (!string.IsNullOrWhiteSpace(token))
            {
            rec = GetCompanies(Company, User, CheckRequests, CheckNotifies, Bad);
            foreach (UPCompany comp in rec)
              UPCompany.Encrypt(comp, token, null, m_Logger);
            }
          }

      return rec;
      }
    }
  }
