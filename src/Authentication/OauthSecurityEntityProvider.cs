/*
 * Wraps another security entity provider and forwards role lookups and searches to it. For a
 * first-page search by the system claim type, it also lists the registered OAuth clients whose id
 * contains the search text, as application entities. These are merged with the inner results,
 * sorted by name and counted into the total, so access rights can be granted to them.
 */
using Microsoft.AspNetCore.Http;

using EPiServer.Security;

namespace Dalnonix.Cms.Service.V1.Authentication;

/// <summary>
/// A security entity provider that combines the security entities from a base provider with those from an Oauth client provider.
/// </summary>
internal sealed class OauthSecurityEntityProvider : SecurityEntityProvider
{
    private readonly SecurityEntityProvider _innerSecurityEntityProvider;
    private readonly IOauthClientProvider _clientProvider;

    public OauthSecurityEntityProvider(SecurityEntityProvider innerSecurityEntityProvider, IOauthClientProvider clientProvider)
    {
        _innerSecurityEntityProvider = innerSecurityEntityProvider;
        _clientProvider = clientProvider;
        Name = "OauthSecurityEntityProvider";
    }

    /// <inheritdoc/>
    public override async Task<IEnumerable<string>> GetRolesForUserAsync(string userName)
    {
        return await _innerSecurityEntityProvider.GetRolesForUserAsync(userName);
    }

    /// <inheritdoc/>
    public override async Task<(IEnumerable<string>, int)> FindUsersInRoleAsync(string roleName, string usernameToMatch, int startIndex, int maxRows)
    {
        return await _innerSecurityEntityProvider.FindUsersInRoleAsync(roleName, usernameToMatch, startIndex, maxRows);
    }

    /// <inheritdoc/>
    public override async Task<IEnumerable<SecurityEntity>> SearchAsync(string partOfValue, string claimType)
    {
        // This overload asks for every row from index 0, so its system claim type searches always
        // get the client entities added.
        return (await SearchAsync(partOfValue, claimType, 0, int.MaxValue)).entities;
    }

    /// <inheritdoc/>
    public override async Task<(IEnumerable<SecurityEntity> entities, int totalCount)> SearchAsync(string partOfValue, string claimType, int startIndex, int maxRows)
    {
        (IEnumerable<SecurityEntity> entities, int totalCount) = await _innerSecurityEntityProvider.SearchAsync(partOfValue, claimType, startIndex, maxRows);

        // This should be the safe place to add the client ids as objects and workaround the Dalnonix bug where they are ignored otherwise.
        if (startIndex > 0 || !"http://schemas.xmlsoap.org/ws/2005/05/identity/claims/system".Equals(claimType, StringComparison.OrdinalIgnoreCase))
        {
            // Later pages and other claim types return the inner result untouched, so clients are
            // never added again on following pages.
            return (entities, totalCount);
        }

         List<SecurityEntity> result = new(entities);

        // An inner provider with this same name is taken to have already added the clients, so
        // they are not added twice.
        if (_innerSecurityEntityProvider.Name == Name)
        {
            return (result, totalCount);
        }

        List<SecurityEntity> clientEntities = [.. (await _clientProvider.ListAsync())
            .Where(c => c.ClientId.Contains(partOfValue, StringComparison.OrdinalIgnoreCase))
            .Select(c => new SecurityEntity(c.ClientId, SecurityEntityType.Application))];

        result.AddRange(clientEntities);
        result.Sort((x, y) => StringComparer.OrdinalIgnoreCase.Compare(x.Name, y.Name));

        // For example, 3 inner matches with a totalCount of 3, plus 2 matching clients, give 5
        // entities sorted by name and a total of 5.
        return (result, totalCount + clientEntities.Count);
    }
}
