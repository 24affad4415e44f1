/*
 * Contracts of the client-credentials exchange: the client and its provider, which a CMS site can
 * register in place of the fallback, the token provider and the token it issues, and the source of
 * signing credentials.
 */
using System.Text.Json.Serialization;
using Microsoft.IdentityModel.Tokens;

namespace Dalnonix.Cms.Service.V1.Authentication;

public interface IOauthClient
{
    string ClientId { get; }
}

public interface IOauthClientProvider
{
    /// <summary>
    /// Gives the client whose id and secret both match, or null.
    /// </summary>
    Task<IOauthClient?> GetAsync(string clientId, string? clientSecret, CancellationToken cancellationToken = default);

    Task<IEnumerable<IOauthClient>> ListAsync(CancellationToken cancellationToken = default);
}

public interface ITokenProvider
{
    Task<OauthToken> GetTokenAsync(IOauthClient client, GetTokenOptions options, CancellationToken cancellation);
}

public interface ISigningCredentialsProvider
{
    ValueTask<IList<SigningCredentials>> GetSigningCredentialsAsync(CancellationToken cancellation = default);
}

public sealed class GetTokenOptions
{
    public static GetTokenOptions Default { get; } = new();
}

/// <summary>
/// See specification at RFC 6749 (https://datatracker.ietf.org/doc/html/rfc6749), paragraph #5.1
/// </summary>
public sealed class OauthToken
{
    [JsonPropertyName("access_token")]
    public required string AccessToken { get; init; }

    [JsonPropertyName("expires_in")]
    public int ExpiresIn { get; init; }

    [JsonPropertyName("token_type")]
    public required string TokenType { get; init; }
}
