/*
 * Turns a UIModel into compact JSON text with Newtonsoft.Json, writing either the model's Items or
 * the model itself. Every overload builds a new DynamicContractResolver from the model, and the
 * last overload also passes it a context request, so the resolver sees both when handling
 * properties. No state is kept between calls.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SOLLAVO.Core.Api.Models;

namespace SOLLAVO.Core.Api.Controllers
{
    public static class Utils
    {
        /// <summary>
        /// Writes only model.Items, but the resolver is still given the whole model rather than
        /// just the items.
        /// </summary>
        public static string SmartJsonSerialize<T>(UIModel<T> model)
            where T : class
        {
            // Formatting.None puts the JSON on a single line with no extra whitespace.
            return JsonConvert.SerializeObject(model.Items, Formatting.None,
                                       new JsonSerializerSettings
                                       {
                                           ContractResolver = new DynamicContractResolver(model),
                                           MaxDepth = 1
                                       });
        }

        public static string SmartJsonSerialize<T>(UIModel<T> model, bool withModel)
            where T : class
        {
            // withModel picks the JSON root: false serializes only Items, while true serializes
            // the UIModel object itself, so the resolver handles its members too.
            if (!withModel)
            {
                return 
                    JsonConvert.SerializeObject(model.Items, Formatting.None,
                               new JsonSerializerSettings
                               {
                                   ContractResolver = new DynamicContractResolver(model),
                                   MaxDepth = 1
                               });
            }
            else
            {
                return
                    JsonConvert.SerializeObject(model, Formatting.None,
                               new JsonSerializerSettings
                               {
                                   ContractResolver = new DynamicContractResolver(model),
                                   MaxDepth = 1
                               });
            }
        }

        /// <summary>
        /// Makes the same choice between Items and the whole model as the two-argument overload,
        /// except that the resolver also receives contextRequest.
        /// </summary>
        public static string SmartJsonSerialize<T>(UIModel<T> model, My.ContextRequest contextRequest,
            bool withModel)
            where T : class
        {
            if (!withModel)
            {
                return
                    JsonConvert.SerializeObject(model.Items, Formatting.None,
                               new JsonSerializerSettings
                               {
                                   ContractResolver = new DynamicContractResolver(model, contextRequest),
                                   MaxDepth = 1
                               });
            }
            else
            {
                return
                    JsonConvert.SerializeObject(model, Formatting.None,
                               new JsonSerializerSettings
                               {
                                   ContractResolver = new DynamicContractResolver(model, contextRequest),
                                   MaxDepth = 1
                               });
            }            
        }
    }
}
