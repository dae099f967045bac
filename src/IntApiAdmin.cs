/*
 * Plugin entry point for nopCommerce: installing adds two admin locale strings before the base
 * install, uninstalling only defers to the base class, and ManageSiteMapAsync adds a top-level
 * admin menu node with two children linking to the settings and client list pages.
 */
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Web.Framework.Menu;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Nop.Plugin.Integrations.Api
{
    public class IntApiAdmin : BasePlugin, IAdminMenuPlugin
    {
        #region Fields

        private readonly ILocalizationService _localizationService;
        private readonly ISettingService _settingService;
        private readonly IWebHelper _webHelper;

        #endregion

        #region Ctor

        public IntApiAdmin(ILocalizationService localizationService,
            ISettingService settingService,
            IWebHelper webHelper)
        {
            _localizationService = localizationService;
            _settingService = settingService;
            _webHelper = webHelper;
        }

        #endregion

        #region Methods

        public override async Task InstallAsync()
        {
            // The strings are added before base.InstallAsync, so they exist by the time the plugin
            // is recorded as installed.
            await _localizationService.AddOrUpdateLocaleResourceAsync(new Dictionary<string, string>
            {
                ["Plugin.Integrations.Api.Create.Heading"] = "Add/Edit API Client",
                ["Plugin.Integrations.Api.List.Heading"] = "Api Configuration List",
            });

            await base.InstallAsync();
        }

        public override Task UninstallAsync()
        {
            // The locale resources added on install are left in place here.
            return base.UninstallAsync();
        }
        #endregion

        /// <summary>
        /// Appends to rootNode's children, so the menu lands after any nodes already there; the
        /// method awaits nothing despite its async signature.
        /// </summary>
        public async Task ManageSiteMapAsync(SiteMapNode rootNode)
        {
            string pluginMenuName = "QB Connect";
            var settingsMenuName = "API Settings";
            var manageClientsMenuName = "API Client Settings";

            // The parent has no Url, so it serves only as a container for its two children;
            // SystemName distinguishes each node.
            var pluginMainMenu = new SiteMapNode
            {
                Title = pluginMenuName,
                Visible = true,
                SystemName = "Api-Main-Menu",
                IconClass = " fa fa-regular fa-globe"
            };

            pluginMainMenu.ChildNodes.Add(new SiteMapNode
            {
                Title = settingsMenuName,
                Url = "/Admin/Configuration/ApiSetting",
                Visible = true,
                SystemName = "Api-Settings-Menu",
                IconClass = "fas fa-cogs",

            });

            // Children are shown in the order they are added, so the settings link appears above
            // the client list link.
            pluginMainMenu.ChildNodes.Add(new SiteMapNode
            {
                Title = manageClientsMenuName,
                Url = "/Admin/Configuration/List",
                Visible = true,
                SystemName = "Api-Clients-Menu",
                IconClass = "fas fa-regular fa-key"
            });

            rootNode.ChildNodes.Add(pluginMainMenu);
        }
    }
}
