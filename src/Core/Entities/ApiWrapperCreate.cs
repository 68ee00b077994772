/*
 * Adds nothing to ApiWrapper<T>; it differs from it only by type.
 */
namespace SOLLAVO.Core.Entities
{
    public class ApiWrapperCreate<T> : ApiWrapper<T>
    {
    }
}
