using MideNex;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

namespace K2_ServerAPI.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class Companies : K2ControllerBase
    {
        public Companies(ILogger<ControllerBase> Logger, IOptions<K2SettingsAPI> Settings) : base(Logger, Settings)
        {

        }
        [HttpGet("get")]
        public IEnumerable<K2Company> Get(string Company, string User, bool? Bad)
        {
            IEnumerable<K2Company> rv = Enumerable.Empty<K2Company>();
            if (
                m_Settings != null && m_Settings.requests != null &&
                m_Settings.requests.Companies != null)
            {
                string? token = HasValid(m_Settings.requests.Companies.get, "Companies.get");
                if (
                    !string.IsNullOrWhiteSpace(token))
                {
                    rv = GetCompanies(token, Company, User, Bad);
                }
            }
            return rv;
        }
    }
}
