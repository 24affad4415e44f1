// Stands in for the CMS host's EPiServer.Security types: only the members that src calls.
using System.Security.Cryptography.X509Certificates;

namespace EPiServer.Security;

/// <summary>Stand-in for the CMS host's certificate store, looked up by certificate name.</summary>
public interface ICertificateProvider
{
    IEnumerable<X509Certificate2> Get(string name);

    IEnumerable<X509Certificate2> List();
}

/// <summary>Stand-in for the CMS host's kinds of security entity.</summary>
public enum SecurityEntityType
{
    Role,
    Application
}

/// <summary>Stand-in for the CMS host's named user, role or application.</summary>
public class SecurityEntity(string name, SecurityEntityType type)
{
    public string Name { get; } = name;

    public SecurityEntityType EntityType { get; } = type;
}

/// <summary>Stand-in for the CMS host's provider of roles, users and security entities.</summary>
public abstract class SecurityEntityProvider
{
    public virtual string Name { get; set; } = "";

    public abstract Task<IEnumerable<string>> GetRolesForUserAsync(string userName);

    public abstract Task<(IEnumerable<string>, int)> FindUsersInRoleAsync(string roleName, string usernameToMatch, int startIndex, int maxRows);

    public abstract Task<IEnumerable<SecurityEntity>> SearchAsync(string partOfValue, string claimType);

    public abstract Task<(IEnumerable<SecurityEntity> entities, int totalCount)> SearchAsync(string partOfValue, string claimType, int startIndex, int maxRows);
}
