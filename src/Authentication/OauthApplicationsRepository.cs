/*
 * Decorates the application-name repository so that searches also return client ids from the OAuth
 * client provider. Synchronization passes straight through to the inner repository.
 */
using EPiServer.Security.Internal;

namespace Dalnonix.Cms.Service.V1.Authentication;

internal sealed class OauthApplicationsRepository : ISynchronizedApplicationsRepository
{
    private readonly ISynchronizedApplicationsRepository _inner;
    private readonly IOauthClientProvider _clientProvider;

    public OauthApplicationsRepository(ISynchronizedApplicationsRepository inner, IOauthClientProvider clientProvider)
    {
        _inner = inner;
        _clientProvider = clientProvider;
    }

    public Task SynchronizeAsync(string applicationName) => _inner.SynchronizeAsync(applicationName);

    /// <summary>
    /// Search terms have their '%' wildcards trimmed, then match client ids case-insensitively
    /// anywhere in the id. For example, "%api%" becomes "api" and matches client "MyApi". A null or
    /// empty term adds every client. The merged list is sorted case-insensitively.
    /// </summary>
    public async Task<IEnumerable<string>> FindApplicationsAsync(string partOfName)
    {
        var applications = (await _inner.FindApplicationsAsync(partOfName)).ToList();
        var searchTerm = partOfName?.Trim('%');

        foreach (var client in await _clientProvider.ListAsync())
        {
            if (string.IsNullOrEmpty(searchTerm) ||
                client.ClientId.Contains(searchTerm, StringComparison.OrdinalIgnoreCase))
            {
                applications.Add(client.ClientId);
            }
        }

        applications.Sort(StringComparer.OrdinalIgnoreCase);

        return applications;
    }
}
