/*
 * Declares no members; an instance carries no state of its own.
 */
namespace SOLLAVO.Core.My
{
    public class BusinessModuleApp
    {
    }
}
