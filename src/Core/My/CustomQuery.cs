/*
 * Query options; the contract resolver treats an empty SpecificProperties list as no restriction.
 */
using System.Collections.Generic;

namespace SOLLAVO.Core.My
{
    public class CustomQuery
    {
        public List<string> SpecificProperties { get; set; } = new List<string>();
        public string OrderBy { get; set; }
        public bool IncludeDeleted { get; set; }
    }
}
