/*
 * Holds string constants shared by the authentication setup. They cover the scheme names the
 * policy selector routes between, and the issuer and audience that self-issued tokens must carry.
 * They also cover the admin policy name and the short JWT claim types.
 */
namespace Dalnonix.Cms.Service.V1.Authentication;

internal static class SecurityDefaults
{
    /// <summary>
    /// Authentication scheme that combines opti-fallback-scheme and opti-jwt-scheme
    /// </summary>
    public const string AuthenticationScheme = "opti-policy-scheme";

    /// <summary>
    /// Authentication scheme pointing to the ASP.NET hosts authentication scheme.
    /// </summary>
    public const string FallbackScheme = "opti-fallback-scheme";

    /// <summary>
    /// Used in client-credentials flow and for communication with Dalnonix Graph and Content Manager for Webhook notifications.
    /// </summary>
    public const string OauthJwtScheme = "opti-jwt-scheme";

    /// <summary>
    /// Used for claims minted by the Content API when returning an oauth token for client-credentials flow.
    /// </summary>
    public const string OauthJwtIssuer = "opti-content-api";

    /// <summary>
    /// Used for by the Content API endpoints when using oauth token in the client-credentials flow.
    /// </summary>
    public const string OauthJwtAudience = "opti-content-api";

    /// <summary>
    /// ConfigureAuthorization registers the admin-role policy under this name.
    /// </summary>
    public const string CmsAdminPolicy = "cms-admin-policy";

    /// <summary>
    /// These short JWT claim names match incoming tokens as they are, because the bearer handler is
    /// configured with MapInboundClaims off.
    /// </summary>
    public const string SubjectClaimType = "sub";
    public const string NameClaimType = "name";
    public const string RoleClaimType = "role";
    public const string ScopeClaimType = "scope";
}
