// Stands in for the host's services (Nop.Services.*): locale strings kept in memory, the payment
// methods listed in the host program's appsettings.json, and empty services the plug-in only takes.
using Microsoft.Extensions.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Nop.Services.Configuration
{
    public interface ISettingService { }

    public class SettingService : ISettingService { }
}

namespace Nop.Services.Shipping
{
    public interface IShipmentService { }

    public class ShipmentService : IShipmentService { }
}

namespace Nop.Services.Localization
{
    public interface ILocalizationService
    {
        Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources);

        Task<string> GetResourceAsync(string resourceKey);
    }

    public class LocalizationService : ILocalizationService
    {
        private readonly Dictionary<string, string> _resources = new();

        public Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources)
        {
            foreach (var resource in resources)
                _resources[resource.Key] = resource.Value;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns the string kept under the key, or the key itself when there is none.
        /// </summary>
        public Task<string> GetResourceAsync(string resourceKey)
        {
            return Task.FromResult(_resources.GetValueOrDefault(resourceKey, resourceKey));
        }
    }
}

namespace Nop.Services.Plugins
{
    public class PluginDescriptor
    {
        public string SystemName { get; set; }
        public string FriendlyName { get; set; }
    }

    public abstract class BasePlugin
    {
        public virtual Task InstallAsync() => Task.CompletedTask;

        public virtual Task UninstallAsync() => Task.CompletedTask;
    }
}

namespace Nop.Services.Payments
{
    using Nop.Services.Plugins;

    public class PaymentMethod
    {
        public PluginDescriptor PluginDescriptor { get; set; }
    }

    public interface IPaymentPluginManager
    {
        Task<IList<PaymentMethod>> LoadAllPluginsAsync();

        Task<PaymentMethod> LoadPluginBySystemNameAsync(string systemName);
    }

    /// <summary>
    /// Serves the payment methods of the "PaymentMethods" section (SystemName, FriendlyName).
    /// </summary>
    public class PaymentPluginManager : IPaymentPluginManager
    {
        private readonly IConfiguration _configuration;

        public PaymentPluginManager(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Returns every listed method. nopCommerce's manager loads only installed payment plug-ins
        /// and can filter them by customer and store.
        /// </summary>
        public Task<IList<PaymentMethod>> LoadAllPluginsAsync()
        {
            var descriptors = _configuration.GetSection("PaymentMethods").Get<List<PluginDescriptor>>() ?? new();
            return Task.FromResult<IList<PaymentMethod>>(descriptors.Select(descriptor => new PaymentMethod { PluginDescriptor = descriptor }).ToList());
        }

        public async Task<PaymentMethod> LoadPluginBySystemNameAsync(string systemName)
        {
            return (await LoadAllPluginsAsync()).FirstOrDefault(method => method.PluginDescriptor.SystemName == systemName);
        }
    }
}
