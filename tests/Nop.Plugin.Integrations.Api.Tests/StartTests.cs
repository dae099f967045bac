/*
 * Start-up and service tests that each start a StoreHost (the program under test on its own
 * temporary content root) and check what the running host produced. They cover the client table
 * and switch file, the localized headings and admin menu node, order loading through INopServices
 * against the rows from Filled, and the token from JwtService. Reaching host.Services or
 * CreateClient starts the host, so every assertion sees state after start.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using Nop.Data;
using Nop.Plugin.Integrations.Api.DTOs;
using Nop.Plugin.Integrations.Api.Jwt;
using Nop.Plugin.Integrations.Api.Services;
using Nop.Services.Localization;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Nop.Plugin.Integrations.Api.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task StartMakesTheClientTableAndASwitchFileThatIsOff()
        {
            using var host = new StoreHost();
            // Reading Services starts the host. The query succeeding shows that start created
            // qbc_api_configuration, and the empty result shows that it seeds no client.
            var clients = await host.Services.GetRequiredService<INopDataProvider>().QueryAsync<ApiConfigurationModel>("SELECT * FROM qbc_api_configuration");
            Assert.Empty(clients);
            // No switch file existed before this start, so this file was written by start with
            // IsActive false.
            Assert.Equal("{\"IsActive\":false}", File.ReadAllText(host.SwitchFile));

            // This host gets a switch file with IsActive true before it starts.
            using var switchedOn = new StoreHost(switchOn: true);
            // The no-op query only forces the host to start before the file is read. Without it
            // the assertion would just read back what the constructor wrote, so an unchanged file
            // shows that start keeps an existing switch.
            switchedOn.Sql("SELECT 1");
            Assert.Equal("{\"IsActive\":true}", File.ReadAllText(switchedOn.SwitchFile));
        }

        [Fact]
        public async Task InstallAddsTheHeadingsAndTheMenuHasItsNode()
        {
            using var host = new StoreHost();
            var localization = host.Services.GetRequiredService<ILocalizationService>();
            Assert.Equal("Add/Edit API Client", await localization.GetResourceAsync("Plugin.Integrations.Api.Create.Heading"));
            Assert.Equal("Api Configuration List", await localization.GetResourceAsync("Plugin.Integrations.Api.List.Heading"));

            // GET /Admin renders the admin layout, whose markup must hold the QB Connect node with
            // both child links in this order.
            var menu = await host.CreateClient().GetStringAsync("/Admin");
            Assert.Contains("<a href=\"\">QB Connect</a><ul><li><a href=\"/Admin/Configuration/ApiSetting\">API Settings</a></li>" +
                "<li><a href=\"/Admin/Configuration/List\">API Client Settings</a></li></ul>", menu);
        }

        [Fact]
        public void GetOrderLoadsTheOrderInFull()
        {
            using var host = new StoreHost().Filled();
            using var scope = host.Services.CreateScope();
            var order = scope.ServiceProvider.GetRequiredService<INopServices>().GetOrder(1);

            // Per Filled, order 1 bills to address 1 (country 5, state 7) and ships to address 2
            // (country 6, state 8).
            Assert.Equal((1, 5, 7), (order.BillingAddress.Id, order.BillingCountry.Id, order.BillingStateProvince.Id));
            Assert.Equal((2, 6, 8), (order.ShippingAddress.Id, order.ShippingCountry.Id, order.ShippingStateProvince.Id));
            // OrderItems carry the item rows, while LineItems carry the matching products 1 and 2;
            // product 3 belongs to order 2.
            Assert.Equal(new[] { 1, 2 }, order.OrderItems.Select(item => item.ProductId));
            Assert.Equal(new[] { 1, 2 }, order.LineItems.Select(product => product.Id));
            // The expected first name comes from the lower-case firstname row at store 0, and the
            // expected last name is null because its only row is at store 2.
            Assert.Equal(("ann@example.com", "Ann", null), (order.Customer.Email, order.Customer.FirstName, order.Customer.LastName));
            Assert.Equal((new DateTime(1990, 4, 2), 5), (order.Customer.DateOfBirth, order.Customer.CountryId));
            // The order is stored with Payments.Manual, and the test expects it to be reported as
            // Credit Card.
            Assert.Equal("Credit Card", order.Order.PaymentMethodSystemName);
        }

        [Fact]
        public void GetOrdersPicksByDatesAndByIdsAndAnUnknownOrderIsNull()
        {
            using var host = new StoreHost().Filled();
            using var scope = host.Services.CreateScope();
            var nopServices = scope.ServiceProvider.GetRequiredService<INopServices>();

            // Both bounds equal order 1's CreatedOnUtc, so the date range must include its ends.
            Assert.Equal(new[] { 1 }, nopServices.GetOrders(new DateTime(2026, 1, 5, 10, 0, 0), new DateTime(2026, 1, 5, 10, 0, 0)).Select(o => o.Order.Id));
            // Only the lower bound is given, and February 1 leaves out order 1, created on January
            // 5.
            Assert.Equal(new[] { 2 }, nopServices.GetOrders(createdFromUtc: new DateTime(2026, 2, 1)).Select(o => o.Order.Id));
            Assert.Equal(new[] { 2 }, nopServices.GetOrders(fromOrderId: 2, toOrderId: 2).Select(o => o.Order.Id));
            // An id range up to 9 takes both orders, and order 2's unrecognised payment name must
            // come back as stored.
            Assert.Equal("Payments.Unknown", nopServices.GetOrders(toOrderId: 9).Last().Order.PaymentMethodSystemName);
            Assert.Null(nopServices.GetOrder(99));
        }

        [Fact]
        public void JwtServiceTokenIsSignedWithTheHostsKeyCarriesTheEmailAndExpiresADayOn()
        {
            // The key reaches the host through the Jwt:SigningKey setting applied in
            // ConfigureWebHost.
            using var host = new StoreHost(signingKey: "THIS_STORE_S_OWN_SIGNING_KEY_000000000000");
            var token = new JwtService(host.Services.GetRequiredService<IConfiguration>()).GenerateSecurityToken("ann@example.com");

            // Validation checks the signature and, by default, the lifetime, but not the issuer or
            // audience.
            var principal = new JwtSecurityTokenHandler().ValidateToken(token, new TokenValidationParameters
            {
                ValidateIssuer = false,
                ValidateAudience = false,
                IssuerSigningKey = new SymmetricSecurityKey(Encoding.ASCII.GetBytes("THIS_STORE_S_OWN_SIGNING_KEY_000000000000"))
            }, out var validated);
            Assert.Equal("ann@example.com", principal.FindFirst(ClaimTypes.Email).Value);
            // A one-minute margin either side of 1440 minutes (24 hours) absorbs the time between
            // issuing the token and this check.
            Assert.InRange(validated.ValidTo, DateTime.UtcNow.AddMinutes(1439), DateTime.UtcNow.AddMinutes(1441));
        }
    }
}
