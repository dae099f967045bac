/*
 * Rejects a request with 401 unless it carries a JWT that passes signature and lifetime checks,
 * QBAuthKeys.json reports the API active, and the token's ClientId and ClientSecret claims match
 * an active row of qbc_api_configuration. Configuration, host environment and data provider are
 * resolved from the request's services on each call, so the filter holds no state. Setting
 * context.Result is what stops the request from reaching the action.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Primitives;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Nop.Data;
using Nop.Plugin.Integrations.Api.DTOs;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;

namespace Nop.Plugin.Integrations.Api
{
    public class ApiAuthFilter : Attribute, IAuthorizationFilter
    {
        public ApiAuthFilter()
        {

        }
        public void OnAuthorization(AuthorizationFilterContext context)
        {
            var requestHeaders = context.HttpContext.Request.Headers;
            if (requestHeaders.ContainsKey("Authorization"))
            {
                // Strips the scheme prefix wherever it appears; a header without it is passed to
                // validation unchanged.
                var authToken = context.HttpContext.Request.Headers["Authorization"].ToString().Replace("Bearer ", "");
                var tokenHandler = new JwtSecurityTokenHandler();
                // The signing key is the host's setting Jwt:SigningKey, so a store can change it.
                var _configuration = context.HttpContext.RequestServices.GetService(typeof(IConfiguration)) as IConfiguration;
                var key = System.Text.Encoding.ASCII.GetBytes(_configuration["Jwt:SigningKey"]);
                // Only the signature against this symmetric key and the expiry are checked; any
                // issuer and audience are accepted.
                var tokenValidationParameters = new TokenValidationParameters
                {
                    ValidateIssuer = false,
                    ValidateAudience = false,
                    ValidateLifetime = true,
                    ValidateIssuerSigningKey = true,
                    IssuerSigningKey = new SymmetricSecurityKey(key)
                };
                try
                {
                    //validating qb auth token
                    var _webHostEnvironment = context.HttpContext.RequestServices.GetService(typeof(IWebHostEnvironment)) as IWebHostEnvironment;
                    var _dataProvider = context.HttpContext.RequestServices.GetService(typeof(INopDataProvider)) as INopDataProvider;

                    string switchFilePath = _webHostEnvironment.ContentRootPath + "/App_Data/QBAuthKeys.json";
                    // The file is read on every request, so editing it changes this filter's
                    // outcome without a restart; a missing or unreadable file throws into the
                    // catch.
                    string filecontent = File.ReadAllText(switchFilePath);
                    var qbAuth = JsonConvert.DeserializeObject<QBAuthModel>(filecontent);
                    if (!qbAuth.IsActive)
                    {
                        // No return follows, so the token and client checks still run, but they
                        // only ever assign UnauthorizedResult, so the request stays rejected.
                        context.Result = new UnauthorizedResult();
                    }

                    var claims = tokenHandler.ValidateToken(authToken, tokenValidationParameters, out SecurityToken validatedToken);
                    // A missing claim makes FindFirst return null, and the Value access then
                    // throws into the catch, rejecting the request.
                    string clientId = claims.FindFirst(x => x.Type == "ClientId").Value;
                    string clientSecret = claims.FindFirst(x => x.Type == "ClientSecret").Value;

                    //validating plugin api client credentials
                    var clientData = _dataProvider.QueryAsync<ApiConfigurationModel>("SELECT * FROM [qbc_api_configuration] where client_id=@clientId and client_secret =@clientSecret and is_active = 1",
                        new LinqToDB.Data.DataParameter("clientId", clientId),
                        new LinqToDB.Data.DataParameter("clientSecret", clientSecret)).GetAwaiter().GetResult().FirstOrDefault();
                    // FirstOrDefault yields null when no active row matches both values; the query
                    // blocks synchronously because OnAuthorization is not async.
                    if (clientData == null)
                    {
                        context.Result = new UnauthorizedResult();
                    }
                }
                catch (Exception)
                {
                    context.Result = new UnauthorizedResult();
                }
            }
            else
            {
                context.Result = new UnauthorizedResult();
            }
        }
    }
}
