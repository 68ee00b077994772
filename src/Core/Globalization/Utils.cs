using System;
using SOLLAVO.Core.My;

namespace SOLLAVO.Core.Globalization
{
    public static class Utils
    {
        /// <summary>
        /// Gives the request's user the server's time zone.
        /// </summary>
        public static void SetUserDefaultTimeZone(ContextRequest contextRequest)
        {
            contextRequest.User.TimeZoneId = TimeZoneInfo.Local.Id;
        }
    }
}
