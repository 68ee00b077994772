/*
 * Describes an export action by its key, output format and title.
 */
namespace SOLLAVO.Core.Export
{
    public class ExportActionModel
    {
        public string ActionKey { get; set; }
        public string Format { get; set; }
        public string Title { get; set; }
    }
}
