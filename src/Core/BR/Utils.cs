using System.Collections;
using System.Linq;

namespace SOLLAVO.Core.BR
{
    public static class Utils
    {
        /// <summary>
        /// Copies every readable and writable property of source into target, each list as a new
        /// list, and returns target.
        /// </summary>
        public static object GetConverted(object target, object source)
        {
            foreach (var property in source.GetType().GetProperties().Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0))
            {
                var value = property.GetValue(source);
                if (value is IList)
                {
                    value = System.Activator.CreateInstance(value.GetType(), value);
                }
                property.SetValue(target, value);
            }
            return target;
        }
    }
}
