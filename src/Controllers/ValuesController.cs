/*
 * Returns fixed values under the values route: a two-item list at its Get action, one string for
 * any integer id, and a POST taking a body string with an empty handler.
 */
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;

namespace SOLLAVO.Core.Api.Controllers
{
    [Route("[controller]")]
    [ApiController]
    public class ValuesController : ControllerBase
    {

        [HttpGet]
        [Route("[action]")]
        public ActionResult<IEnumerable<string>> Get()
        {
            return new string[] { "value1", "value2" };
            
        }




        [HttpGet("{id}")]

        public ActionResult<string> Get(int id)
        {



            return "value";
        }




        [HttpPost]


        public void Post([Microsoft.AspNetCore.Mvc.FromBody] string value)
        {
        }


    }
}
