using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Dalnonix.Cms.Service.V1.Json;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
namespace Dalnonix.Cms.Service.V1.IsolatedApi;
internal static class ServiceCoreServiceCollectionExtensions
{
    /// <summary>
    /// Provides an apt locale that is culture invariant, yet yields ISO 8601 formatting
    /// of date/datetime which otherwise would err with an invariant culture.
    /// </summary>
    private const string DefaultCulture = "en-US";

    public static IServiceCollection ConfigureJsonOptions(this IServiceCollection services, bool isDevelopment)
    {
        _ = services.Configure<JsonOptions>(options =>
        {
            options.JsonSerializerOptions.ConfigureForCoreModels();

            if (isDevelopment)
            {
                // Makes the endpoint more human readable
                options.JsonSerializerOptions.WriteIndented = true;
            }
        });
        return services;
    }

    public static IServiceCollection ConfigureRouteOptions(this IServiceCollection services)
    {
        _ = services.Configure<RouteOptions>(options =>
        {
            // By default routes and query strings are case-insensitive
            options.LowercaseUrls = true;
            options.LowercaseQueryStrings = true;
        });

        return services;
    }

    public static IServiceCollection ConfigureRequestLocalization(this IServiceCollection services)
    {
        return services.Configure<RequestLocalizationOptions>(o =>
        {
            o.RequestCultureProviders.Clear();
            o.CultureInfoUseUserOverride = false;
            o.SetDefaultCulture(DefaultCulture)
            .AddSupportedCultures([DefaultCulture]); // Pins the culture to avoid change
        });
    }
}
