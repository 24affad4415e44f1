/*
 * Issues short-lived signed JWT access tokens for OAuth clients. The signing credential comes from
 * the first injected provider that yields one. The token carries the client id as both subject and
 * name, along with the admin API scope.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.IdentityModel.Tokens;
namespace Dalnonix.Cms.Service.V1.Authentication;
internal sealed class DefaultTokenProvider : ITokenProvider
{
    /// <summary>
    /// Static, so a single handler is shared by all instances.
    /// </summary>
    internal static readonly JwtSecurityTokenHandler JwtSecurityTokenHandler = new();
    private IEnumerable<ISigningCredentialsProvider> _signingCredentialsProviders;
    /// <summary>
    /// Used for both the token's Expires time and the returned ExpiresIn, which keeps the two in
    /// step.
    /// </summary>
    private const int TokenLifespanInSeconds = 300; // Makes test easy and is not excessively long living.

    public DefaultTokenProvider(IEnumerable<ISigningCredentialsProvider> signingCredentialsProviders) => _signingCredentialsProviders = signingCredentialsProviders;

    public async Task<OauthToken> GetTokenAsync(IOauthClient client, GetTokenOptions options, CancellationToken cancellation)
    {
        SigningCredentials? credentials = null;
        // Providers are awaited one at a time in enumeration order; once one returns a non-empty
        // list, its first credential is used and later providers are never called.
        foreach (var s in _signingCredentialsProviders)
        {
            var signingCreds = await s.GetSigningCredentialsAsync(cancellation);
            // An empty list yields null, so the loop moves on to the next provider.
            credentials = signingCreds.FirstOrDefault();
            if (credentials is not null)
            {
                break;
            }
        }

        // Reached when there are no providers or every provider returned an empty list.
        if (credentials is null)
        {
            throw new System.InvalidOperationException("No signing credentials configured.");
        }
        // Expiry is counted from the current UTC time, so every token is valid for 300 seconds
        // after issue.
        var securityToken = new SecurityTokenDescriptor
        {
            Audience = SecurityDefaults.OauthJwtAudience,
            Issuer = SecurityDefaults.OauthJwtIssuer,
            Expires = System.DateTime.UtcNow.AddSeconds(TokenLifespanInSeconds),
            SigningCredentials = credentials,
            Subject = new ClaimsIdentity([
                new Claim(SecurityDefaults.SubjectClaimType, client.ClientId),
                new Claim(SecurityDefaults.NameClaimType, client.ClientId),
                new Claim(SecurityDefaults.ScopeClaimType, AccessScopes.ApiAdmin) // The only possible scope for now.
            ])
        };

        var token = JwtSecurityTokenHandler.CreateToken(securityToken);
        // Serializes the token into its compact encoded string, which is returned as the access
        // token.
        var encodedJwt = JwtSecurityTokenHandler.WriteToken(token);

        return new OauthToken
        {
            AccessToken = encodedJwt,
            ExpiresIn = TokenLifespanInSeconds,
            TokenType = JwtBearerDefaults.AuthenticationScheme // "Bearer"
        };

    }
}
