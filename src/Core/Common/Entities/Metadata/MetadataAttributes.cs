/*
 * Reads one attribute of type T from a property, searching inherited declarations; null if absent.
 */
using System;
using System.Reflection;

namespace SOLLAVO.Core.Common.Entities.Metadata
{
    public static class MetadataAttributes
    {
        public static T GetMyAttribute<T>(PropertyInfo property) where T : Attribute
        {
            return property.GetCustomAttribute<T>(true);
        }
    }
}
