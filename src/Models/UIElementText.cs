/*
 * Groups the texts shown for one UI element: its name, short and long descriptions, warning,
 * comments and placeholder, all plain strings.
 */
namespace SOLLAVO.Core.Api.Models
{
    public class UIElementText
    {
        public string Name { get; set; }
        public string ShortDescription { get; set; }


        public string ShortWaring { get; set; }

        public string LongDescription { get; set; }

        public string Comments { get; set; }

        public string PlaceHolder{ get; set; }
    }
}
