/*
 * Drives the admin pages over HTTP against a StoreHost test server: the menu at /Admin, the API
 * switch and the client form. Each test starts its own host. The third test reads the table back
 * through INopDataProvider to check what the form wrote.
 */
using Nop.Data;
using Nop.Plugin.Integrations.Api.DTOs;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace Nop.Plugin.Integrations.Api.Tests
{
    public class AdminPageTests
    {
        [Fact]
        public async Task EachMenuLinkAndTheConfigureRouteAnswerTheirPage()
        {
            using var host = new StoreHost();
            var client = host.CreateClient();
            // Collects every root-relative href on the menu page. The root node has no Url, so its
            // empty href does not match, leaving only the plug-in's two entries in menu order.
            var links = Regex.Matches(await client.GetStringAsync("/Admin"), "href=\"(/[^\"]+)\"").Select(link => link.Groups[1].Value);

            Assert.Equal(new[] { "/Admin/Configuration/ApiSetting", "/Admin/Configuration/List" }, links);
            Assert.Contains("<h1>API Settings</h1>", await client.GetStringAsync("/Admin/Configuration/ApiSetting"));
            Assert.Contains("<h1>Api Configuration List</h1>", await client.GetStringAsync("/Admin/Configuration/List"));
            // Checks that the plug-in's configuration address opens the same settings page.
            Assert.Contains("<h1>API Settings</h1>", await client.GetStringAsync("/Plugins/Configuration/Setting"));
            Assert.Contains("<h1>Add/Edit API Client</h1>", await client.GetStringAsync("/Admin/Configuration/Create"));
        }

        [Fact]
        public async Task SettingsPageTurnsTheApiOnAndOff()
        {
            using var host = new StoreHost();
            var client = host.CreateClient();

            // Posts IsActive twice, as a checked box with its hidden field does, and expects the
            // first value to win.
            await client.PostAsync("/Admin/Configuration/ApiSetting", Form(("IsActive", "true"), ("IsActive", "false")));
            Assert.Equal("{\"IsActive\":true}", File.ReadAllText(host.SwitchFile));
            await client.PostAsync("/Admin/Configuration/ApiSetting", Form(("IsActive", "false")));
            Assert.Equal("{\"IsActive\":false}", File.ReadAllText(host.SwitchFile));
        }

        [Fact]
        public async Task ClientAddedThroughCreateShowsInListAndCanBeEdited()
        {
            using var host = new StoreHost();
            var client = host.CreateClient();

            // HttpClient follows the redirect to List, so the response read here is the list page.
            var list = await (await client.PostAsync("/Admin/Configuration/Create", Form(("ClientName", "Books"), ("ClientId", "c1"),
                ("ClientSecret", "s1"), ("CallbackUrl", "http://localhost/cb"), ("AccessTokenLifeTime", "60"), ("IsActive", "true")))).Content.ReadAsStringAsync();
            Assert.Contains("<td>Books</td>", list);
            // The first client added to a fresh table gets id 1.
            Assert.Contains("href=\"/Admin/Configuration/Create?id=1\"", list);

            Assert.Contains("value=\"http://localhost/cb\"", await client.GetStringAsync("/Admin/Configuration/Create?id=1"));
            // Posting to ?id=1 turns Create into an update. Fields left out of this form come back
            // null from the row.
            await client.PostAsync("/Admin/Configuration/Create?id=1", Form(("ClientName", "Ledger"), ("ClientId", "c1"), ("ClientSecret", "s1"),
                ("RefreshTokenLifeTime", "90"), ("IsActive", "false")));
            var row = (await host.Services.GetRequiredService<INopDataProvider>().QueryAsync<ApiConfigurationModel>("SELECT * FROM qbc_api_configuration")).Single();
            Assert.Equal(("Ledger", null, null, 90, false), (row.ClientName, row.CallbackUrl, row.AccessTokenLifeTime, row.RefreshTokenLifeTime, row.IsActive));
        }

        private static FormUrlEncodedContent Form(params (string Name, string Value)[] fields)
        {
            return new FormUrlEncodedContent(fields.Select(field => new KeyValuePair<string, string>(field.Name, field.Value)));
        }
    }
}
