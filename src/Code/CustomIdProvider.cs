/*
 * Supplies SignalR user ids from the Email claim of each connection's user.
 */
using Microsoft.AspNetCore.SignalR;

namespace SOLLAVO.Core.Api.Code
{
    public class CustomIdProvider : IUserIdProvider
    {
        public virtual string GetUserId(HubConnectionContext connection)
        {
            SOLLAVO.Core.My.EventLog.Action("HubConnection GetUserId " + connection.UserIdentifier);

            // Null when the connection has no user or no Email claim.
            return connection.User?.FindFirst(System.Security.Claims.ClaimTypes.Email)?.Value;
        }
    }

    public class Identity
        {
    }
}
