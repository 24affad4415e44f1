using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
namespace Dalnonix.Cms.Service.V1.IsolatedApi;
/// <summary>
/// Implements a service provider that represents a Host composed by its API module.
/// </summary>
/// <remarks>
/// When at run-time the Host requires a service, the required service is resolved
/// from the API module services first and from the host services otherwise.
/// </remarks>
internal sealed class IsolatedApiServiceProvider : System.IServiceProvider
{
    private readonly System.IServiceProvider _apiServices;
    private readonly System.IServiceProvider _hostServices;

    /// <summary>
    /// Initializes an <see cref="IsolatedApiServiceProvider"/> that takes an API Host
    /// composed by its API module.
    /// </summary>
    /// <param name="apiServices">The service provider of the API module.</param>
    /// <param name="hostServices">The service provider of the host.</param>
    /// <exception cref="ArgumentNullException">Either <paramref name="apiServices"/> or
    /// <paramref name="hostServices"/> argument is <see langword="null"/>.</exception>
    public IsolatedApiServiceProvider(System.IServiceProvider apiServices, System.IServiceProvider hostServices)
    {
        _apiServices = apiServices ?? throw new System.ArgumentNullException(nameof(apiServices));
        _hostServices = hostServices ?? throw new System.ArgumentNullException(nameof(hostServices));
    }

    /// <summary>
    /// Gets the service object of the specified type.
    /// </summary>
    /// <param name="serviceType">An object that specifies the type of service object to get.</param>
    /// <returns>A service object of type <paramref name="serviceType"/>.-or- <see langword="null"/>
    /// if there is no service object of type <paramref name="serviceType"/>.</returns>
    public object? GetService(Type serviceType)
    {
        return _apiServices.GetService(serviceType) ?? _hostServices.GetService(serviceType);
    }
}
/// <summary>
/// Represents a <see cref="HostBuilderContext"/> used when composing the API module,
/// which also carries the services of the host application.
/// </summary>
internal sealed class IsolatedHostBuilderContext : HostBuilderContext
{
    /// <summary>
    /// Intializes an <see cref="IsolatedHostBuilderContext"/>.
    /// </summary>
    /// <param name="outer">The outer context in which API module is based.</param>
    /// <param name="hostServices">The underlying host services.</param>
    [SetsRequiredMembers]
    public IsolatedHostBuilderContext(HostBuilderContext outer, System.IServiceProvider hostServices)
        : base(outer.Properties)
    {
        HostingEnvironment = outer.HostingEnvironment;
        Configuration = outer.Configuration;
        HostApplicationServices = hostServices;
    }

    /// <summary>
    /// Gets or sets the underlying application service provider.
    /// </summary>
    public System.IServiceProvider HostApplicationServices { get; set; }
}
