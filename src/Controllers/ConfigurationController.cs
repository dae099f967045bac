/*
 * Serves the admin pages that turn the API on or off and that manage API clients. The switch is
 * JSON in App_Data/QBAuthKeys.json under the content root, and it is always read and written whole
 * as a QBAuthModel. Clients are rows of qbc_api_configuration, read and written with raw SQL and
 * named parameters through INopDataProvider. Create's GET fills the edit form, and its POST
 * inserts or updates a row and then redirects to List, which shows every row.
 */
using LinqToDB.Data;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Nop.Data;
using Nop.Plugin.Integrations.Api.DTOs;
using Nop.Web.Framework.Mvc.Filters;
using System.Linq;
using System.Threading.Tasks;

namespace Nop.Plugin.Integrations.Api.Controllers
{
    /// <summary>
    /// Admin pages for the API switch and the API clients.
    /// </summary>
    [AuthorizeAdmin]
    public class ConfigurationController : Controller
    {
        private readonly IWebHostEnvironment _webHostEnvironment;
        private readonly INopDataProvider _dataProvider;

        public ConfigurationController(IWebHostEnvironment webHostEnvironment, INopDataProvider dataProvider)
        {
            _webHostEnvironment = webHostEnvironment;
            _dataProvider = dataProvider;
        }

        /// <summary>
        /// The path is built on each access. The file must exist before Configure runs, because
        /// File.ReadAllText throws when it is missing.
        /// </summary>
        private string SwitchFilePath => _webHostEnvironment.ContentRootPath + "/App_Data/QBAuthKeys.json";

        public IActionResult Configure()
        {
            var model = JsonConvert.DeserializeObject<QBAuthModel>(System.IO.File.ReadAllText(SwitchFilePath));
            // The view is named explicitly so that the ApiSetting view is also found when
            // Configure itself is the routed action.
            return View("ApiSetting", model);
        }

        [HttpGet("Admin/Configuration/ApiSetting")]
        public IActionResult ApiSetting()
        {
            return Configure();
        }

        [HttpPost("Admin/Configuration/ApiSetting")]
        public IActionResult ApiSetting(QBAuthModel model)
        {
            // Replaces the whole file with the bound model. A form posting IsActive=true and then
            // IsActive=false binds the first value and writes {"IsActive":true}, while posting
            // only false writes {"IsActive":false}.
            System.IO.File.WriteAllText(SwitchFilePath, JsonConvert.SerializeObject(model));
            return View(model);
        }

        [HttpGet("Admin/Configuration/List")]
        public async Task<IActionResult> List()
        {
            return View(await _dataProvider.QueryAsync<ApiConfigurationModel>("SELECT * FROM [qbc_api_configuration]"));
        }

        [HttpGet("Admin/Configuration/Create")]
        public async Task<IActionResult> Create(int id)
        {
            // The id comes from the query string. A request without it binds 0, and when no row
            // has the id, the form opens on an empty model.
            var clients = await _dataProvider.QueryAsync<ApiConfigurationModel>("SELECT * FROM [qbc_api_configuration] where id=@id",
                new DataParameter("id", id));
            return View(clients.FirstOrDefault() ?? new ApiConfigurationModel());
        }

        /// <summary>
        /// Inserts a new client, or updates row id when the form came from ?id=N.
        /// </summary>
        [HttpPost("Admin/Configuration/Create")]
        public async Task<IActionResult> Create(ApiConfigurationModel model)
        {
            // Id binds from the form or from the ?id=N query, so a form posted to Create?id=1
            // updates row 1. The update sets every column, so any field left off the form is
            // written as NULL. For example, an edit that posts only name, client id, secret,
            // refresh lifetime and active clears callback_url and access_token_life_time.
            var sql = model.Id > 0
                ? @"UPDATE [qbc_api_configuration] SET client_name=@clientName, client_id=@clientId, client_secret=@clientSecret,
                    callback_url=@callbackUrl, access_token_life_time=@accessTokenLifeTime, refresh_token_life_time=@refreshTokenLifeTime,
                    is_active=@isActive where id=@id"
                : @"INSERT INTO [qbc_api_configuration] (client_name, client_id, client_secret, callback_url, access_token_life_time,
                    refresh_token_life_time, is_active) VALUES (@clientName, @clientId, @clientSecret, @callbackUrl, @accessTokenLifeTime,
                    @refreshTokenLifeTime, @isActive)";
            await _dataProvider.ExecuteNonQueryAsync(sql,
                new DataParameter("id", model.Id),
                new DataParameter("clientName", model.ClientName),
                new DataParameter("clientId", model.ClientId),
                new DataParameter("clientSecret", model.ClientSecret),
                new DataParameter("callbackUrl", model.CallbackUrl),
                new DataParameter("accessTokenLifeTime", model.AccessTokenLifeTime),
                new DataParameter("refreshTokenLifeTime", model.RefreshTokenLifeTime),
                new DataParameter("isActive", model.IsActive));
            return Redirect("/Admin/Configuration/List");
        }
    }
}
