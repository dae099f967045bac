/*
 * Calls the JSON API of a StoreHost and checks each endpoint's result and each way ApiAuthFilter
 * refuses a call. Tokens come from StoreHost.Token, whose arguments vary the signing key, the
 * minutes and the claims. A null token sends no Authorization header. The last test starts with
 * the switch off and expects the API to be hidden while /Admin still answers.
 */
using Newtonsoft.Json.Linq;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Threading.Tasks;
using Xunit;

namespace Nop.Plugin.Integrations.Api.Tests
{
    public class ApiTests
    {
        private static HttpClient Client(StoreHost host, string token)
        {
            var client = host.CreateClient();
            if (token != null)
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return client;
        }

        [Fact]
        public async Task EachEndpointAnswersItsDataForAGoodToken()
        {
            using var host = new StoreHost(switchOn: true).Filled();
            var client = Client(host, StoreHost.Token());

            // Only order 2 lies within both the date window and fromOrderId 2, so the array holds
            // exactly one order.
            var orders = JArray.Parse(await client.GetStringAsync("/api/orders?createdFromUtc=2026-01-01&createdToUtc=2026-03-01&fromOrderId=2"));
            Assert.Equal(2, (int)orders.Single()["order"]["id"]);
            var order = JObject.Parse(await client.GetStringAsync("/api/orders/1"));
            // The test expects the friendly name Credit Card in the order's
            // paymentMethodSystemName, and a shipping country with id 6.
            Assert.Equal(("Credit Card", 6), ((string)order["order"]["paymentMethodSystemName"], (int)order["shippingCountry"]["id"]));
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/api/orders/99")).StatusCode);
            var paymentMethods = JArray.Parse(await client.GetStringAsync("/api/paymentmethods"));
            Assert.Contains(paymentMethods, method => (string)method["systemName"] == "Payments.Manual" && (string)method["friendlyName"] == "Credit Card");
            var addresses = JArray.Parse(await client.GetStringAsync("/api/customers/1/addresses"));
            // Customer 1's addresses are expected in this order: id 1, then id 2.
            Assert.Equal(new[] { 1, 2 }, addresses.Select(address => (int)address["id"]));
        }

        [Fact]
        public async Task ApiAuthFilterAnswers401UnlessTokenClientAndSwitchCheckOut()
        {
            using var host = new StoreHost(switchOn: true).Filled();
            // Client c2 has its secret but is_active 0, so a token naming it must still fail.
            host.Sql("INSERT INTO qbc_api_configuration (client_id, client_secret, is_active) VALUES ('c2', 's2', 0)");
            // The refused tokens are: none at all, one with a different signing key, one made with
            // -10 minutes, one with a client id but no secret, and one for the inactive client.
            foreach (var token in new[]
            {
                null,
                StoreHost.Token(key: "ANOTHER_SIGNING_KEY_OF_THE_SAME_LENGTH_000"),
                StoreHost.Token(minutes: -10),
                StoreHost.Token(claims: new Claim("ClientId", "c1")),
                StoreHost.Token(claims: new[] { new Claim("ClientId", "c2"), new Claim("ClientSecret", "s2") }),
            })
                Assert.Equal(HttpStatusCode.Unauthorized, (await Client(host, token).GetAsync("/api/orders")).StatusCode);

            // Rewriting the file to turn the switch off refuses an otherwise good token without a
            // restart.
            File.WriteAllText(host.SwitchFile, "{\"IsActive\":false}");
            Assert.Equal(HttpStatusCode.Unauthorized, (await Client(host, StoreHost.Token()).GetAsync("/api/orders")).StatusCode);
        }

        [Fact]
        public async Task ApiAuthFilterChecksTokensWithTheHostsSigningKey()
        {
            const string storeKey = "THIS_STORE_S_OWN_SIGNING_KEY_000000000000";
            // The host's own key is accepted and the default key refused, so tokens must be signed
            // with the key the host was given.
            using var host = new StoreHost(switchOn: true, signingKey: storeKey).Filled();
            Assert.Equal(HttpStatusCode.OK, (await Client(host, StoreHost.Token(key: storeKey)).GetAsync("/api/orders")).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await Client(host, StoreHost.Token()).GetAsync("/api/orders")).StatusCode);
        }

        [Fact]
        public async Task SwitchOffAtStartHidesTheApiButNotTheAdmin()
        {
            using var host = new StoreHost();
            var response = await Client(host, StoreHost.Token()).GetAsync("/api/orders");
            // With the switch off at start, even a good token gets a 404 carrying this text.
            Assert.Equal((HttpStatusCode.NotFound, "API endpoint not found."), (response.StatusCode, await response.Content.ReadAsStringAsync()));
            Assert.Equal(HttpStatusCode.OK, (await host.CreateClient().GetAsync("/Admin")).StatusCode);
        }
    }
}
