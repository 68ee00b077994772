using SOLLAVO.Core.Common.Entities;

namespace SOLLAVO.Core.Api.Models
{
    /// <summary>
    /// Base of the API models: an item known by its Id.
    /// </summary>
    public class ModelBase : IMyModel
    {
        public string Id { get; set; }
    }
}
