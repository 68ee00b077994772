using Microsoft.AspNetCore.SignalR;

namespace SOLLAVO.Core.Notifications
{
    /// <summary>
    /// Socket of the users' notifications; a connection is known by its user's e-mail.
    /// </summary>
    public class NotificationHub : Hub
    {
    }
}
