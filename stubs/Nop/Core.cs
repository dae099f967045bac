// Stands in for the host's core library (Nop.Core): the base entity, the value converter, the
// start-up contract and the interfaces the plug-in's constructors take.
using LinqToDB.Mapping;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System.ComponentModel;

namespace Nop.Core
{
    public abstract class BaseEntity
    {
        [PrimaryKey, Identity]
        public int Id { get; set; }
    }

    public static class CommonHelper
    {
        /// <summary>
        /// Converts a stored string value to the wanted type, nullable types included.
        /// </summary>
        public static T To<T>(string value)
        {
            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value);
        }
    }

    public interface IWebHelper { }

    public class WebHelper : IWebHelper { }
}

namespace Nop.Core.Caching
{
    public interface IStaticCacheManager { }

    public class StaticCacheManager : IStaticCacheManager { }
}

namespace Nop.Core.Infrastructure
{
    public interface INopStartup
    {
        void ConfigureServices(IServiceCollection services, IConfiguration configuration);

        void Configure(IApplicationBuilder application);

        int Order { get; }
    }
}
