using System;

namespace SOLLAVO.Core.Utilities
{
    public static class UUID
    {
        /// <summary>
        /// A new Guid whose order follows the time of its creation.
        /// </summary>
        public static Guid NewSequential()
        {
            return Guid.CreateVersion7();
        }
    }
}
