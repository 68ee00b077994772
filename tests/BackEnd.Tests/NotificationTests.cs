/*
 * Checks that a login entering a company for the first time pushes notifications only to that
 * user's hub connection. Connect opens a SignalR connection to the notifications hub with the
 * token in the access_token query and returns a list that fills as messages arrive. The test opens
 * one connection for the user, one for a bystander and one with an empty token, then logs in.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using System.Text.Json;
using Xunit;

namespace BackEnd.Tests
{
    public class NotificationTests : IClassFixture<AppFactory>
    {
        private readonly AppFactory app;

        public NotificationTests(AppFactory app)
        {
            this.app = app;
        }

        private async Task<List<string>> Connect(string token)
        {
            var received = new List<string>();
            var connection = new HubConnectionBuilder()
                .WithUrl(new Uri(app.Server.BaseAddress, "hubs/notifications?access_token=" + token), o =>
                {
                    // Long polling through the test server's handler lets SignalR run against the
                    // in-memory server, which has no real network sockets.
                    o.Transports = HttpTransportType.LongPolling;
                    o.HttpMessageHandlerFactory = _ => app.Server.CreateHandler();
                })
                .Build();
            // Each message is kept as its raw JSON text, so the assertions compare exact strings.
            connection.On<JsonElement>("notifications", n => received.Add(n.GetRawText()));
            await connection.StartAsync();
            return received;
        }

        [Fact]
        public async Task FirstEntryIntoACompanyNotifiesOnlyTheUsersSocket()
        {
            var id = Guid.Parse((string)(await app.Register("socket@x.com"))["data"]["IdUser"]);
            await app.Register("bystander@x.com");
            var (module, first, second) = app.AddModuleWithRoles(id, "chat");
            var login = new { Username = "socket@x.com", Password = "secret1", AppKey = "chat", GetCompanyRoles = true };
            // These logins carry no app key and only yield tokens. The later login with app key
            // chat and GetCompanyRoles is the one that enters the companies.
            var token = (string)(await app.Post("/Auth/Login", new { Username = "socket@x.com", Password = "secret1" }))["data"]["Token"];
            var otherToken = (string)(await app.Post("/Auth/Login", new { Username = "bystander@x.com", Password = "secret1" }))["data"]["Token"];

            var mine = await Connect(token);
            var others = await Connect(otherToken);
            var anonymous = await Connect("");
            await app.Post("/Auth/Login", login);
            // Polls up to 50 times at 100 ms, about five seconds, until two notifications arrive.
            for (var i = 0; i < 50 && mine.Count < 2; i++)
            {
                await Task.Delay(100);
            }

            Assert.Equal(2, mine.Count);
            // A first entry is expected to report total 0 along with the company and module GUIDs.
            Assert.Contains(mine, n => n == "{\"total\":0,\"idCompany\":\"" + first.GuidCompany + "\",\"idModule\":\"" + module.GuidModule + "\"}");
            Assert.Empty(others);
            Assert.Empty(anonymous);
        }
    }
}
