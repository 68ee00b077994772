using System;
using System.Linq;
using Microsoft.AspNetCore.SignalR;
using SOLLAVO.Core.My;
using SOLLAVO.Core.Security.BR;
using SOLLAVO.Core.Security.BusinessObjects;

namespace SOLLAVO.Core.Notifications
{
    public static class Notification
    {
        /// <summary>
        /// Hub through which notifications reach the users; set at start.
        /// </summary>
        public static IHubContext<NotificationHub> HubContext { get; set; }

        /// <summary>
        /// Adds increment to the user's new notifications in that company and module, and sends
        /// the total to the user's socket as "notifications".
        /// </summary>
        public static void IncrementNotificationInSocket(int increment, secUser user, Guid? guidCompany, Guid? guidModule, ContextRequest contextRequest)
        {
            var moduleUserCompany = secModuleUserCompaniesBR.Instance.GetBy(p => p.GuidUser == user.GuidUser && p.GuidCompany == guidCompany && p.GuidModule == guidModule).First();
            moduleUserCompany.NewNotifications += increment;
            secModuleUserCompaniesBR.Instance.UpdateAgile(moduleUserCompany, new[] { secModuleUserCompany.PropertyNames.NewNotifications });

            HubContext.Clients.User(moduleUserCompany.secUser.Email).SendAsync("notifications",
                new { total = moduleUserCompany.NewNotifications, idCompany = guidCompany, idModule = guidModule }).Wait();
        }
    }
}
