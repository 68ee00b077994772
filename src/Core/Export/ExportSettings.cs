/*
 * Declares no members, so an instance carries no settings of its own.
 */
namespace SOLLAVO.Core.Export
{
    public class ExportSettings
    {
    }
}
