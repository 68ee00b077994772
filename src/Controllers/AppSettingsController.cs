/*
 * Declares an API controller routed at api/AppSettings that exposes no actions.
 */
using Microsoft.AspNetCore.Mvc;

namespace SOLLAVO.Core.Api.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class AppSettingsController : ControllerBase
    {
    }
}
