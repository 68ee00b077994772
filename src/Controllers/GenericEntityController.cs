/*
 * Routes requests under the GenericEntity path to inherited ControllerBase members, typed to
 * ModelBase.
 */
using Microsoft.AspNetCore.Mvc;
using SOLLAVO.Core.Api.Models;

namespace SOLLAVO.Core.Api.Controllers
{
    [Route("[controller]")]
    [ApiController]
    public class GenericEntityController : ControllerBase<ModelBase>
    {
    }
}
