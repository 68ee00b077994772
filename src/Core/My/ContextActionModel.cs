/*
 * Generic class over T that declares no members or state.
 */
namespace SOLLAVO.Core.My
{
    public class ContextActionModel<T>
    {
    }
}
