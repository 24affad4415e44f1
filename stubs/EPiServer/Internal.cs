// Stands in for the CMS host's EPiServer.Security.Internal, EPiServer.Extensions.Internal,
// EPiServer.Personalization.VisitorGroups and EPiServer.Authorization types: only what src calls.
using System.Security.Principal;
using EPiServer.Security;
using Microsoft.Extensions.DependencyInjection;

namespace EPiServer.Security.Internal
{
    /// <summary>Stand-in for the CMS host's store of application names.</summary>
    public interface ISynchronizedApplicationsRepository
    {
        Task SynchronizeAsync(string applicationName);

        Task<IEnumerable<string>> FindApplicationsAsync(string partOfName);
    }
}

namespace EPiServer.Extensions.Internal
{
    /// <summary>Replaces a registration with a decorator built on the instance it had, through Scrutor.</summary>
    public static class ServiceCollectionInterceptExtensions
    {
        public static IServiceCollection TryIntercept<TService, TImplementation>(this IServiceCollection services)
            where TImplementation : TService
        {
            services.TryDecorate<TService, TImplementation>();
            return services;
        }

        public static IServiceCollection Intercept<TService>(this IServiceCollection services, Func<IServiceProvider, TService, TService> interceptor)
            where TService : notnull
        {
            return services.Decorate<TService>((inner, provider) => interceptor(provider, inner));
        }
    }
}

namespace EPiServer.Personalization.VisitorGroups
{
    /// <summary>Stand-in for the CMS host's role check by entity type.</summary>
    public static class PrincipalExtensions
    {
        public static bool IsInRole(this IPrincipal principal, string role, SecurityEntityType type)
        {
            return type == SecurityEntityType.Role
                ? principal.IsInRole(role)
                : string.Equals(principal.Identity?.Name, role, StringComparison.OrdinalIgnoreCase);
        }
    }
}

namespace EPiServer.Authorization
{
    /// <summary>Stand-in for the CMS host's authorization policy settings.</summary>
    public class CmsPolicyOptions
    {
        public IList<string>? AdminRoles { get; set; }
    }
}
