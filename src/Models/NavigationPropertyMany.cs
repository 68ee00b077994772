/*
 * Holds two boolean display switches, which are false until set.
 */
namespace SOLLAVO.Core.Api.Models
{
    [System.Serializable]
    public class NavigationPropertyMany
    {
        public bool ShowSearchField { get; set; }
        public bool ShowCustomActions { get; set; }
    }
}
