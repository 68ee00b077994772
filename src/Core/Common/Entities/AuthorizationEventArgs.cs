/*
 * Event data that pairs an HTTP request with a generic API call body.
 */
using System;
using Microsoft.AspNetCore.Http;
using SOLLAVO.Core.Entities;

namespace SOLLAVO.Core.Common.Entities
{
    public class AuthorizationEventArgs : EventArgs
    {
        public HttpRequest Request { get; set; }
        public ApiWrapper Wrapper { get; set; }
    }
}
