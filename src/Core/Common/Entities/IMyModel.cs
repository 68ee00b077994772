/*
 * Contract for models that expose a settable string identifier.
 */
namespace SOLLAVO.Core.Common.Entities
{
    public interface IMyModel
    {
        string Id { get; set; }
    }
}
