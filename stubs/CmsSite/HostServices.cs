// Stands in for the CMS site's own services that the CMS service uses: a signing certificate,
// OAuth clients, application names, security entities, feature flags and the admin policy, each
// small and held in memory or read from configuration.
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Dalnonix.Cms.Service.V1.Authentication;
using EPiServer.Authorization;
using EPiServer.Cms.FeatureManagement;
using EPiServer.Security;
using EPiServer.Security.Internal;

namespace CmsSite;

public static class HostServiceCollectionExtensions
{
    public static IServiceCollection AddHostServices(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddSingleton<ICertificateProvider, SelfSignedCertificateProvider>();
        services.AddSingleton<IOauthClientProvider, ConfiguredOauthClientProvider>();
        services.AddSingleton<ISynchronizedApplicationsRepository, InMemoryApplicationsRepository>();
        services.AddSingleton<SecurityEntityProvider, InMemorySecurityEntityProvider>();
        services.AddSingleton<IFeatureEvaluator, ConfigurationFeatureEvaluator>();
        services.Configure<CmsPolicyOptions>(configuration.GetSection("Site:CmsPolicy"));
        return services;
    }
}

/// <summary>An RSA certificate named oidc-signing, made when the site starts.</summary>
sealed class SelfSignedCertificateProvider : ICertificateProvider
{
    const string SigningName = "oidc-signing";
    readonly X509Certificate2 _certificate;

    public SelfSignedCertificateProvider()
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest($"CN={SigningName}", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        _certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddYears(1));
    }

    public IEnumerable<X509Certificate2> Get(string name) => name == SigningName ? [_certificate] : [];

    public IEnumerable<X509Certificate2> List() => [_certificate];
}

/// <summary>The OAuth clients listed under Site:OauthClients.</summary>
sealed class ConfiguredOauthClientProvider(IConfiguration configuration) : IOauthClientProvider
{
    readonly List<ConfiguredOauthClient> _clients = configuration.GetSection("Site:OauthClients").Get<List<ConfiguredOauthClient>>() ?? [];

    public Task<IOauthClient?> GetAsync(string clientId, string? clientSecret, CancellationToken cancellationToken = default)
        => Task.FromResult<IOauthClient?>(_clients.FirstOrDefault(c => c.ClientId == clientId && c.ClientSecret == clientSecret));

    public Task<IEnumerable<IOauthClient>> ListAsync(CancellationToken cancellationToken = default)
        => Task.FromResult<IEnumerable<IOauthClient>>(_clients);
}

sealed class ConfiguredOauthClient : IOauthClient
{
    public string ClientId { get; set; } = "";

    public string ClientSecret { get; set; } = "";
}

/// <summary>The site's own application names, listed under Site:Applications.</summary>
sealed class InMemoryApplicationsRepository(IConfiguration configuration) : ISynchronizedApplicationsRepository
{
    readonly HashSet<string> _names = new(configuration.GetSection("Site:Applications").Get<string[]>() ?? [], StringComparer.OrdinalIgnoreCase);

    public Task SynchronizeAsync(string applicationName)
    {
        lock (_names) _names.Add(applicationName);
        return Task.CompletedTask;
    }

    public Task<IEnumerable<string>> FindApplicationsAsync(string partOfName)
    {
        var part = partOfName?.Trim('%') ?? "";
        lock (_names) return Task.FromResult<IEnumerable<string>>([.. _names.Where(n => n.Contains(part, StringComparison.OrdinalIgnoreCase))]);
    }
}

/// <summary>The site's roles and their users, listed under Site:Roles.</summary>
sealed class InMemorySecurityEntityProvider : SecurityEntityProvider
{
    readonly Dictionary<string, string[]> _usersInRoles;

    public InMemorySecurityEntityProvider(IConfiguration configuration)
    {
        Name = "InMemorySecurityEntityProvider";
        _usersInRoles = configuration.GetSection("Site:Roles").Get<Dictionary<string, string[]>>() ?? [];
    }

    public override Task<IEnumerable<string>> GetRolesForUserAsync(string userName)
        => Task.FromResult<IEnumerable<string>>([.. _usersInRoles.Where(r => r.Value.Contains(userName, StringComparer.OrdinalIgnoreCase)).Select(r => r.Key)]);

    public override Task<(IEnumerable<string>, int)> FindUsersInRoleAsync(string roleName, string usernameToMatch, int startIndex, int maxRows)
    {
        var users = _usersInRoles.GetValueOrDefault(roleName, []).Where(u => u.Contains(usernameToMatch ?? "", StringComparison.OrdinalIgnoreCase)).ToList();
        return Task.FromResult<(IEnumerable<string>, int)>((users.Skip(startIndex).Take(maxRows), users.Count));
    }

    public override async Task<IEnumerable<SecurityEntity>> SearchAsync(string partOfValue, string claimType)
        => (await SearchAsync(partOfValue, claimType, 0, int.MaxValue)).entities;

    public override Task<(IEnumerable<SecurityEntity> entities, int totalCount)> SearchAsync(string partOfValue, string claimType, int startIndex, int maxRows)
    {
        List<SecurityEntity> roles = claimType == ClaimTypes.Role
            ? [.. _usersInRoles.Keys.Where(r => r.Contains(partOfValue ?? "", StringComparison.OrdinalIgnoreCase)).Select(r => new SecurityEntity(r, SecurityEntityType.Role))]
            : [];
        return Task.FromResult<(IEnumerable<SecurityEntity>, int)>((roles.Skip(startIndex).Take(maxRows), roles.Count));
    }
}

/// <summary>Feature flags read from Site:Features; a flag that is not listed is off.</summary>
sealed class ConfigurationFeatureEvaluator(IConfiguration configuration) : IFeatureEvaluator
{
    public bool IsEnabled(string feature) => configuration.GetValue<bool>($"Site:Features:{feature}");
}
