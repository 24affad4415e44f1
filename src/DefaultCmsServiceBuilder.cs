/*
 * Plain holder that pairs the application's service collection with the isolated API host builder,
 * so builder extension methods can reach both.
 */
using Microsoft.Extensions.DependencyInjection;
using Dalnonix.Cms.Service.V1.IsolatedApi;

namespace Dalnonix.Cms.Service.V1;

internal sealed class DefaultCmsServiceBuilder(IServiceCollection services, IIsolatedApiHostBuilder isolatedApiHostBuilder) : ICmsServiceBuilder
{
    public IServiceCollection Services { get; } = services;
    public IIsolatedApiHostBuilder IsolatedApiHostBuilder { get; } = isolatedApiHostBuilder;
}
