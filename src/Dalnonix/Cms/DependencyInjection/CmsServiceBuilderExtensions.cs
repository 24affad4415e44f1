/*
 * Extension methods on ICmsServiceBuilder that either record a setting into CmsServiceOptions
 * through the options pattern or delegate to the builder's isolated API host builder. Each checks
 * the builder for null, performs one registration and returns the same builder so calls can be
 * chained.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Dalnonix.Cms.Service.V1;
using Dalnonix.Cms.Service.V1.Authentication;

namespace Dalnonix.Cms.DependencyInjection;

/// <summary>
/// Provides extension methods for configuring Dalnonix CMS Service <see cref="ICmsServiceBuilder"/> instances.
/// </summary>
/// <remarks>These extensions enable opt-in or opt-out configuration of Dalnonix CMS service features, such as
/// OpenAPI documentation, either during or after application initialization. Methods are typically used to customize
/// service behavior in ASP.NET Core applications that utilize Dalnonix CMS.</remarks>
public static class CmsServiceBuilderExtensions
{
    /// <summary>
    /// Enables OpenAPI documentation generation for the Dalnonix CMS service.
    /// </summary>
    /// <param name="builder">The service builder instance used to configure Dalnonix CMS service.</param>
    /// <returns>The <see cref="ICmsServiceBuilder"/> instance that enables method chaining for further configuration.</returns>
    public static ICmsServiceBuilder EnableOpenApiDocumentation(this ICmsServiceBuilder builder)
    {
        ArgumentNullException.ThrowIfNull(builder);

        // The lambda runs when CmsServiceOptions is first resolved, together with any other
        // Configure callbacks in registration order, so a later callback that sets the flag to
        // false would win.
        builder.Services.Configure<CmsServiceOptions>(x =>
        {
            x.EnableOpenApiDocumentation = true;
        });
        return builder;
    }

    internal static ICmsServiceBuilder AddOauthEndpointsCore(this ICmsServiceBuilder builder)
    {
        ArgumentNullException.ThrowIfNull(builder);
        // Delegates to the isolated API host builder; this method itself adds nothing to Services.
        builder.IsolatedApiHostBuilder.AddOauthEndpoints();
        return builder;
    }

    /// <summary>
    /// Adds forwarded headers handling to the Dalnonix CMS service.
    /// </summary>
    /// <param name="builder">The service builder instance used to configure Dalnonix CMS service.</param>
    /// <param name="configureOptions">Configures the <see cref="ForwardedHeadersOptions"/>.</param>
    /// <returns>The <see cref="ICmsServiceBuilder"/> instance that enables method chaining for further configuration.</returns>
    public static ICmsServiceBuilder AddForwardedHeaders(this ICmsServiceBuilder builder, Action<ForwardedHeadersOptions> configureOptions)
    {
        ArgumentNullException.ThrowIfNull(builder);
        // Only the builder is null-checked here; configureOptions is handed to the isolated API
        // host builder as is.
        builder.IsolatedApiHostBuilder.AddForwardedHeaders(configureOptions);
        return builder;
    }
}
