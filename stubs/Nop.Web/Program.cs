// Stands in for the host store program: it loads the plug-in that plugin.json names, keeps the
// store's tables in App_Data/nop.db, runs the plug-in's start-up, installs it, maps its routes and
// answers /Admin with the admin menu.
using LinqToDB;
using LinqToDB.Data;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Payments;
using Nop.Services.Plugins;
using Nop.Services.Shipping;
using Nop.Web.Framework.Menu;
using Nop.Web.Framework.Mvc.Routing;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;

var builder = WebApplication.CreateBuilder(args);

var appData = Path.Combine(builder.Environment.ContentRootPath, "App_Data");
Directory.CreateDirectory(appData);
var dataOptions = new DataOptions().UseSQLite($"Data Source={Path.Combine(appData, "nop.db")}", LinqToDB.DataProvider.SQLite.SQLiteProvider.Microsoft);
using (var dataConnection = new DataConnection(dataOptions))
{
    // The tables are created straight from the entity classes on each start. nopCommerce builds
    // its schema with migrations during installation instead.
    dataConnection.CreateTable<Customer>(tableOptions: TableOptions.CreateIfNotExists);
    dataConnection.CreateTable<Address>(tableOptions: TableOptions.CreateIfNotExists);
    dataConnection.CreateTable<CustomerAddressMapping>(tableOptions: TableOptions.CreateIfNotExists);
    dataConnection.CreateTable<GenericAttribute>(tableOptions: TableOptions.CreateIfNotExists);
    dataConnection.CreateTable<Country>(tableOptions: TableOptions.CreateIfNotExists);
    dataConnection.CreateTable<StateProvince>(tableOptions: TableOptions.CreateIfNotExists);
    dataConnection.CreateTable<Product>(tableOptions: TableOptions.CreateIfNotExists);
    dataConnection.CreateTable<Order>(tableOptions: TableOptions.CreateIfNotExists);
    dataConnection.CreateTable<OrderItem>(tableOptions: TableOptions.CreateIfNotExists);
}

var descriptor = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "plugin.json")));
var plugin = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, (string)descriptor["FileName"]));
var pluginTypes = plugin.GetTypes().Where(type => type.IsClass && !type.IsAbstract).ToList();
var startups = pluginTypes.Where(typeof(INopStartup).IsAssignableFrom)
    .Select(type => (INopStartup)Activator.CreateInstance(type)).OrderBy(startup => startup.Order).ToList();

builder.Services.AddSingleton(dataOptions);
builder.Services.AddScoped(_ => new DataConnection(dataOptions));
builder.Services.AddTransient(typeof(IRepository<>), typeof(EntityRepository<>));
builder.Services.AddSingleton<INopDataProvider, SqliteDataProvider>();
builder.Services.AddSingleton<ILocalizationService, LocalizationService>();
builder.Services.AddSingleton<IPaymentPluginManager, PaymentPluginManager>();
builder.Services.AddSingleton<ISettingService, SettingService>();
builder.Services.AddSingleton<IShipmentService, ShipmentService>();
builder.Services.AddSingleton<IStaticCacheManager, StaticCacheManager>();
builder.Services.AddSingleton<IWebHelper, WebHelper>();
builder.Services.AddControllersWithViews().AddApplicationPart(plugin);
foreach (var startup in startups)
    startup.ConfigureServices(builder.Services, builder.Configuration);

var app = builder.Build();

foreach (var startup in startups)
    startup.Configure(app);

// Every BasePlugin type is installed on every start. nopCommerce installs a plug-in once, when an
// admin chooses to, and records it as installed.
foreach (var type in pluginTypes.Where(typeof(BasePlugin).IsAssignableFrom))
    await ((BasePlugin)ActivatorUtilities.CreateInstance(app.Services, type)).InstallAsync();

foreach (var routeProvider in pluginTypes.Where(typeof(IRouteProvider).IsAssignableFrom)
    .Select(type => (IRouteProvider)Activator.CreateInstance(type)).OrderByDescending(provider => provider.Priority))
    routeProvider.RegisterRoutes(app);
app.MapControllers();

app.MapGet("/Admin", async (IServiceProvider services) =>
{
    var rootNode = new SiteMapNode { Title = "Admin", Visible = true };
    foreach (var type in pluginTypes.Where(typeof(IAdminMenuPlugin).IsAssignableFrom))
        await ((IAdminMenuPlugin)ActivatorUtilities.CreateInstance(services, type)).ManageSiteMapAsync(rootNode);

    string Render(SiteMapNode node) => $"<li><a href=\"{WebUtility.HtmlEncode(node.Url)}\">{WebUtility.HtmlEncode(node.Title)}</a>" +
        (node.ChildNodes.Any() ? $"<ul>{string.Concat(node.ChildNodes.Select(Render))}</ul>" : "") + "</li>";
    return Results.Content($"<!DOCTYPE html><html><body><ul>{Render(rootNode)}</ul></body></html>", "text/html");
});

app.Run();

public partial class Program { }
