/*
 * Runs at host start-up to create the qbc_api_configuration table if it is absent, write a default
 * QBAuthKeys.json if none exists, and mount ApiSwitchMiddleware on requests whose path begins with
 * /api. It also registers NopServices as a transient INopServices.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Plugin.Integrations.Api.DTOs;
using Nop.Plugin.Integrations.Api.Services;
using System;
using System.IO;

namespace Nop.Plugin.Integrations.Api
{
    public class ApiStartup : INopStartup
    {
        public ApiStartup()
        {

        }
        /// <summary>
        /// nopCommerce orders INopStartup implementations by this value when calling them.
        /// </summary>
        public int Order => 1;

        public void Configure(IApplicationBuilder application)
        {
            var _webHostEnvironment = application.ApplicationServices.GetRequiredService<IWebHostEnvironment>();
            var _dataProvider = application.ApplicationServices.GetRequiredService<INopDataProvider>();

            // The existence check and create run as one batch and block until done, so the table
            // exists before ApiAuthFilter queries it; client_id and client_secret are unique, so
            // each pair can match only one row.
            _dataProvider.ExecuteNonQueryAsync($@"IF Not EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = N'qbc_api_configuration')
                BEGIN
                     create table qbc_api_configuration
	                (
	                id int identity(1,1) primary key,
	                client_name varchar(255),
	                client_id varchar(255) unique,
	                client_secret varchar(255) unique,
	                callback_url varchar(255),
	                access_token_life_time int,
	                refresh_token_life_time int,
	                is_active bit
	                )
                END", Array.Empty<LinqToDB.Data.DataParameter>()).GetAwaiter().GetResult();


            string switchFilePath = _webHostEnvironment.ContentRootPath + "/App_Data/QBAuthKeys.json";
            if (!File.Exists(switchFilePath))
            {
                // A fresh install starts with the API switched off.
                File.WriteAllText(switchFilePath, JsonConvert.SerializeObject(new QBAuthModel { IsActive = false }));
            }

            // The switch is read once here; only requests under /api pass the middleware.
            var qbAuth = JsonConvert.DeserializeObject<QBAuthModel>(File.ReadAllText(switchFilePath));
            // UseMiddleware passes qbAuth.IsActive to the middleware's bool constructor parameter;
            // requests on other paths skip this branch entirely.
            application.UseWhen(context => context.Request.Path.StartsWithSegments("/api"),
                api => api.UseMiddleware<ApiSwitchMiddleware>(qbAuth.IsActive));
        }

        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            // A new NopServices is built for each resolution.
            services.AddTransient<INopServices, NopServices>();
        }
    }
}
