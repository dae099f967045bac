/*
 * Issues signed JSON Web Tokens that identify a user by email. Each token is signed with
 * HMAC-SHA256 using a key taken from the host configuration. It holds a single email claim and
 * expires 24 hours after it is created.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Text;
using System.Security.Claims;

namespace Nop.Plugin.Integrations.Api.Jwt
{
    public class JwtService
    {
        private readonly IConfiguration _configuration;

        public JwtService(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public string GenerateSecurityToken(string email)
        {
            var tokenHandler = new JwtSecurityTokenHandler();
            // The HMAC key is the ASCII bytes of the host's setting Jwt:SigningKey, so any token
            // validator must use the exact same bytes.
            var key = Encoding.ASCII.GetBytes(_configuration["Jwt:SigningKey"]);
            // The only claim is the email, and 1440 minutes is 24 hours from the current UTC time,
            // after which validators that check lifetime will reject the token.
            var tokenDescriptor = new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(new Claim[]
                    {
                    new Claim(ClaimTypes.Email, email)
                }),
                Expires = DateTime.UtcNow.AddMinutes(1440),
                SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(key), SecurityAlgorithms.HmacSha256)
            };

            var token = tokenHandler.CreateToken(tokenDescriptor);
            // WriteToken turns the signed token into its compact string form, which is what
            // callers send back to clients.
            return tokenHandler.WriteToken(token);
        }
    }
}
