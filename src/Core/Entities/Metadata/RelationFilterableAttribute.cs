using System;

namespace SOLLAVO.Core.Entities.Metadata
{
    /// <summary>
    /// Marks a property that refers to another entity; DataClassProvider names the class that
    /// provides it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class RelationFilterableAttribute : Attribute
    {
        public Type DataClassProvider { get; set; }
    }
}
