/*
 * Exposes the service collection publicly, while the isolated API host builder is reachable only
 * inside this assembly.
 */
using Dalnonix.Cms.Service.V1.IsolatedApi;

namespace Dalnonix.Cms.Service.V1;

public interface ICmsServiceBuilder
{
    IServiceCollection Services { get; }

    internal IIsolatedApiHostBuilder IsolatedApiHostBuilder { get; }
}
