using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SOLLAVO.Core.Api.Code;
using SOLLAVO.Core.DAL;
using SOLLAVO.Core.Notifications;

namespace SOLLAVO.Core.Api
{
    /// <summary>
    /// Starts the web API: controllers, the notification socket, the token authentication and the
    /// store.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Services.AddControllers().AddNewtonsoftJson();
            builder.Services.AddSignalR();
            // Tells SignalR which user id a connection belongs to, so notifications can be sent
            // per user.
            builder.Services.AddSingleton<IUserIdProvider, CustomIdProvider>();
            // Making this the default scheme lets UseAuthentication run the token handler on each
            // request.
            builder.Services.AddAuthentication(TokenAuthenticationHandler.SchemeName)
                .AddScheme<AuthenticationSchemeOptions, TokenAuthenticationHandler>(TokenAuthenticationHandler.SchemeName, null);

            var app = builder.Build();

            // Set before the first DataContext is built, since the context reads this static
            // value.
            DataContext.ConnectionString = app.Configuration.GetConnectionString("Default");
            using (var db = new DataContext())
            {
                // Creates the schema when the database is missing; an existing one is left as it
                // is.
                db.Database.EnsureCreated();
            }
            // A missing FirebaseAuth setting reads as false.
            Cache.Caching.SetToGlobal(app.Configuration.GetValue<bool>("FirebaseAuth"), "firebase-auth");
            Security.BR.Custom.EmailManBR.Smtp = app.Configuration.GetSection("Smtp");
            // Replaces the NullLogger default; anything logged before this line is lost.
            My.EventLog.Logger = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger("EventLog");
            // Resolved only after Build, when the service provider exists.
            Notification.HubContext = app.Services.GetRequiredService<IHubContext<NotificationHub>>();

            // Added before the endpoints so every route sees the authenticated user.
            app.UseAuthentication();
            app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");
            app.MapHub<NotificationHub>("/hubs/notifications");
            app.Run();
        }
    }
}
