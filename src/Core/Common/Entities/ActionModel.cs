/*
 * Describes an action by key, title and whether it is enabled.
 */
namespace SOLLAVO.Core.Common.Entities
{
    public class ActionModel
    {
        public string ActionKey { get; set; }
        public bool Enabled { get; set; }
        public string Title { get; set; }
    }
}
