/*
 * Test host that runs Program through WebApplicationFactory on a new temporary content root per
 * instance, so each test gets its own appsettings.json copy and App_Data folder. The constructor
 * prepares that folder before start, and ConfigureWebHost points the host at it and optionally
 * overrides the signing key. Sql, Filled and Token then build data and bearer tokens for the
 * started host. Any call that reaches Services starts the host, so the switch file must be written
 * in the constructor, not afterwards.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using Nop.Data;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Security.Claims;
using System.Text;

namespace Nop.Plugin.Integrations.Api.Tests
{
    /// <summary>
    /// The host program started on a new content root, with its appsettings.json and, when given,
    /// a switch file that is there before the start and a signing key of its own.
    /// </summary>
    public class StoreHost : WebApplicationFactory<Program>
    {
        /// <summary>
        /// Default HMAC key that Token signs with when no key is passed.
        /// </summary>
        public const string FilterKey = "JWT_SIGNING_KEY_PLACEHOLDER_0000000000000";

        /// <summary>
        /// Created once per instance, so hosts never share a switch file or settings copy.
        /// </summary>
        public string ContentRoot { get; } = Directory.CreateTempSubdirectory().FullName;

        /// <summary>
        /// Path under the content root where start reads or writes the switch JSON.
        /// </summary>
        public string SwitchFile => Path.Combine(ContentRoot, "App_Data", "QBAuthKeys.json");

        private readonly string _signingKey;

        public StoreHost(bool? switchOn = null, string signingKey = null)
        {
            // Kept for ConfigureWebHost, which runs later, when the host starts.
            _signingKey = signingKey;
            File.Copy(Path.Combine(AppContext.BaseDirectory, "appsettings.json"), Path.Combine(ContentRoot, "appsettings.json"));
            // Null writes no file, so a test can see what start does when the switch file is
            // absent; true or false write the file beforehand.
            if (switchOn != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(SwitchFile));
                File.WriteAllText(SwitchFile, switchOn.Value ? "{\"IsActive\":true}" : "{\"IsActive\":false}");
            }
        }

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            // Makes the host load appsettings.json and App_Data from the temporary folder.
            builder.UseContentRoot(ContentRoot);
            if (_signingKey != null)
                builder.UseSetting("Jwt:SigningKey", _signingKey);
        }

        /// <summary>
        /// Blocks on the async call, and reaching Services starts the host on first use.
        /// </summary>
        public void Sql(string sql) => Services.GetRequiredService<INopDataProvider>().ExecuteNonQueryAsync(sql).GetAwaiter().GetResult();

        /// <summary>
        /// Customer 1 with two addresses (5/7 and 6/8), three products, order 1 (January, both addresses,
        /// two items, manual payment) and order 2 (February, billing only), and client "c1" / "s1".
        /// </summary>
        public StoreHost Filled()
        {
            // Order 1 bills to address 1 and ships to address 2, while order 2 has no shipping
            // address. The client row c1/s1 matches the default claims of Token.
            Sql(@"INSERT INTO Country (Id) VALUES (5), (6); INSERT INTO StateProvince (Id) VALUES (7), (8);
                INSERT INTO Customer (Id, Email, Username, VendorId, IsTaxExempt, Active) VALUES (1, 'ann@example.com', 'ann', 0, 0, 1);
                INSERT INTO Address (Id, CountryId, StateProvinceId) VALUES (1, 5, 7), (2, 6, 8);
                INSERT INTO CustomerAddressMapping (CustomerId, AddressId) VALUES (1, 1), (1, 2);
                INSERT INTO GenericAttribute (EntityId, KeyGroup, Key, Value, StoreId) VALUES (1, 'Customer', 'firstname', 'Ann', 0),
                    (1, 'Customer', 'LastName', 'Elsewhere', 2), (1, 'Customer', 'DateOfBirth', '1990-04-02', 0), (1, 'Customer', 'CountryId', '5', 0);
                INSERT INTO Product (Id, IsShipEnabled, NotReturnable, VendorId) VALUES (1, 1, 0, 0), (2, 0, 1, 0), (3, 1, 0, 0);
                INSERT INTO [Order] (Id, CustomerId, BillingAddressId, ShippingAddressId, PaymentMethodSystemName, CreatedOnUtc) VALUES
                    (1, 1, 1, 2, 'Payments.Manual', '2026-01-05 10:00:00.000'), (2, 1, 1, NULL, 'Payments.Unknown', '2026-02-05 10:00:00.000');
                INSERT INTO OrderItem (OrderId, ProductId) VALUES (1, 1), (1, 2), (2, 3);
                INSERT INTO qbc_api_configuration (client_name, client_id, client_secret, is_active) VALUES ('Books', 'c1', 's1', 1);");
            // Returns the same host so a test can write new StoreHost().Filled().
            return this;
        }

        /// <summary>
        /// NotBefore is always 20 minutes before Expires. With the default of 10 minutes the token
        /// is valid from 10 minutes ago to 10 minutes on, and minutes -5 gives a token that expired
        /// 5 minutes ago.
        /// </summary>
        public static string Token(string key = FilterKey, int minutes = 10, params Claim[] claims)
        {
            var handler = new JwtSecurityTokenHandler();
            return handler.WriteToken(handler.CreateToken(new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(claims.Length > 0 ? claims : new[] { new Claim("ClientId", "c1"), new Claim("ClientSecret", "s1") }),
                NotBefore = DateTime.UtcNow.AddMinutes(minutes - 20),
                Expires = DateTime.UtcNow.AddMinutes(minutes),
                SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.ASCII.GetBytes(key)), SecurityAlgorithms.HmacSha256)
            }));
        }
    }
}
