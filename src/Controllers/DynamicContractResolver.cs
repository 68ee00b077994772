using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SOLLAVO.Core.Api.Models;

namespace SOLLAVO.Core.Api.Controllers
{
    /// <summary>
    /// Writes only the members that the screen description shows: a visible field, a hidden one
    /// whose data is fetched, and Id; when the request names specific properties, only those.
    /// </summary>
    public class DynamicContractResolver : DefaultContractResolver
    {
        private readonly UIModel model;
        private readonly My.ContextRequest contextRequest;

        public DynamicContractResolver(UIModel model)
            : this(model, null)
        {
        }

        public DynamicContractResolver(UIModel model, My.ContextRequest contextRequest)
        {
            this.model = model;
            this.contextRequest = contextRequest;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            var name = property.PropertyName;
            var specific = contextRequest?.CustomQuery.SpecificProperties;
            var written = name == "Id"
                || model.Properties.Any(p => p.PropertyName == name && (!p.IsHidden || p.GetData))
                && (specific == null || specific.Count == 0 || specific.Contains(name));
            property.ShouldSerialize = instance => written;
            return property;
        }
    }
}
