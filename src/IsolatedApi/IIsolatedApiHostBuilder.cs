/*
 * Builder contract whose methods each return a builder, so calls chain. Services are split between
 * the host container and the isolated API's own container. The API side also takes controllers and
 * application pipeline setup.
 */
namespace Dalnonix.Cms.Service.V1.IsolatedApi;

internal interface IIsolatedApiHostBuilder
{
    /// <summary>
    /// Add Dependency Injection services to the <see cref="IServiceCollection"/> of the C# host (i.e. CMS AspNetCore host).
    /// </summary>
    IIsolatedApiHostBuilder ConfigureHostServices(Action<IServiceCollection> configureServices);

    IIsolatedApiHostBuilder AddApiControllers<T>();

    /// <summary>
    /// Unlike ConfigureHostServices, this callback also receives an IsolatedHostBuilderContext.
    /// </summary>
    IIsolatedApiHostBuilder ConfigureApiServices(Action<IsolatedHostBuilderContext, IServiceCollection> configureServices);

    IIsolatedApiHostBuilder ConfigureApiApplication(Action<IApplicationBuilder> configure);
}
