/*
 * Wires security into the isolated API and its host. On the host side, it decorates the
 * applications repository and registers token services. On the API side, a policy scheme routes
 * each request either to the host's own sign-in or to a JWT bearer scheme. That scheme checks
 * self-issued tokens against keys gathered from every signing-credentials provider in the host.
 * Authorization then requires an authenticated user everywhere, and the api:admin scope for the
 * default and admin policies.
 */
using System.Net.Http.Headers;
using EPiServer.Authorization;
using EPiServer.Extensions.Internal;
using EPiServer.Security.Internal;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Builder;
using EPiServer.Cms.FeatureManagement;
using Dalnonix.Cms.Service.V1.IsolatedApi;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Tokens;

namespace Dalnonix.Cms.Service.V1.Authentication;

public static class SecurityServiceCollectionExtensions
{
    internal static IIsolatedApiHostBuilder AddOauthEndpoints(this IIsolatedApiHostBuilder builder)
    {
        builder.AddApiControllers<OauthController>();
        return builder;
    }

    internal static IIsolatedApiHostBuilder AddApiSecurity(this IIsolatedApiHostBuilder builder)
    {
        builder.ConfigureHostServices(s =>
        {
            // OauthApplicationsRepository takes the existing repository as its inner instance.
            // Intercepting therefore keeps the host's implementation and adds client ids on top.
            s.TryIntercept<ISynchronizedApplicationsRepository, OauthApplicationsRepository>();
            s.TryIntercept<EPiServer.Security.SecurityEntityProvider, OauthSecurityEntityProvider>();
            s.AddTokenServices();
        });
        return builder;
    }

    internal static IIsolatedApiHostBuilder AddForwardedHeaders(this IIsolatedApiHostBuilder builder, Action<ForwardedHeadersOptions> configureOptions)
    {
        builder.ConfigureApiServices((_,s) =>
        {
            // These options go into the API container, not the host's.
            s.Configure(configureOptions);
        });
        return builder;
    }

    internal static IServiceCollection AddTokenServices(this IServiceCollection services)
    {
        // TryAdd leaves any earlier registration in place, so a host that registers its own
        // implementation before this call keeps it.
        services.TryAddSingleton<IOauthClientProvider, FallbackOauthClientProvider>();
        services.TryAddSingleton<ISigningCredentialsProvider, CertificateSigningCredentialsProvider>();
        services.TryAddSingleton<ITokenProvider, DefaultTokenProvider>();

        return services;
    }

    internal static IServiceCollection ConfigureAuthentication(this IServiceCollection services, IServiceProvider hostServices)
    {
        // All providers are collected, not just the last one. They are resolved once from the host
        // container, at configuration time.
        var signingCredentialsProvider = hostServices.GetServices<ISigningCredentialsProvider>();

        // The policy scheme is the default, so every authentication first passes through the
        // selector below.
        var authenticationBuilder = services.AddAuthentication(SecurityDefaults.AuthenticationScheme);

        // Add fallback scheme to handle ASP.NET Identity scheme
        authenticationBuilder.AddScheme<AuthenticationSchemeOptions, DefaultHandler>(SecurityDefaults.FallbackScheme, _ => { });

        // Add jwt bearer scheme for opti-content-api (generated with e.g. client_credentials)
        authenticationBuilder.AddJwtBearer(SecurityDefaults.OauthJwtScheme, options =>
        {
            // Keeping inbound claims unmapped preserves names such as sub, role and scope, which
            // the policies here expect.
            options.MapInboundClaims = false;
            options.TokenValidationParameters = new TokenValidationParameters
            {
                RequireSignedTokens = true,
                ValidateAudience = true,
                ValidateIssuer = true,
                ValidateIssuerSigningKey = true,
                ValidateLifetime = true,
                ValidAudience = SecurityDefaults.OauthJwtAudience,
                ValidIssuer = SecurityDefaults.OauthJwtIssuer,
                NameClaimType = SecurityDefaults.NameClaimType,
                RoleClaimType = SecurityDefaults.RoleClaimType
            };
            
            // The custom retriever never uses the address. It builds the configuration from the
            // signing providers instead of fetching a discovery document. The minimum refresh
            // interval lets the library re-request keys as early as it permits.
            options.ConfigurationManager = new ConfigurationManager<OpenIdConnectConfiguration>(
                "localhost",
                new SigningCredentialsProviderConfigurationRetriever(signingCredentialsProvider))
            {
                RefreshInterval = ConfigurationManager<OpenIdConnectConfiguration>.MinimumRefreshInterval
            };
        });

        authenticationBuilder.AddPolicyScheme(SecurityDefaults.AuthenticationScheme, SecurityDefaults.AuthenticationScheme, options =>
        {
            options.ForwardDefaultSelector = ctx =>
            {
                // Check if headers contains Authorization with Bearer scheme
                if (!StringValues.IsNullOrEmpty(ctx.Request.Headers.Authorization))
                {
                    // The token is only read here, not validated, to choose a scheme. The JWT
                    // scheme gets requests with a Bearer header (the scheme name is matched
                    // case-sensitively), a readable JWT and the self-issued issuer. The bearer
                    // handler then does the real validation. Anything else goes to the fallback
                    // scheme, such as a request with no header or a Bearer token from another
                    // issuer.
                    if (AuthenticationHeaderValue.TryParse(ctx.Request.Headers.Authorization, out var authHeader) &&
                        authHeader.Scheme.Equals(JwtBearerDefaults.AuthenticationScheme, StringComparison.Ordinal) &&
                        DefaultTokenProvider.JwtSecurityTokenHandler.CanReadToken(authHeader.Parameter))
                    {
                        var token = DefaultTokenProvider.JwtSecurityTokenHandler.ReadJwtToken(authHeader.Parameter);
#pragma warning disable CA1310 // Specify StringComparison for correctness
                        if (string.Equals(token.Issuer, SecurityDefaults.OauthJwtIssuer))
                        {
                            return SecurityDefaults.OauthJwtScheme;
                        }
#pragma warning restore CA1310 // Specify StringComparison for correctness
                    }
                }
                return SecurityDefaults.FallbackScheme;
            };
        });

        return services;
    }

    internal static IServiceCollection ConfigureAuthorization(this IServiceCollection services, IServiceProvider hostServices)
    {
        services.AddAuthorization(options =>
        {
            // Plain [Authorize] endpoints accept either scheme. They also need a scope claim whose
            // value is exactly api:admin, so a host sign-in without that claim is refused.
            options.DefaultPolicy = new AuthorizationPolicyBuilder()
                .RequireAuthenticatedUser()
                .AddAuthenticationSchemes(SecurityDefaults.FallbackScheme)
                .AddAuthenticationSchemes(SecurityDefaults.OauthJwtScheme)
                .RequireClaim(SecurityDefaults.ScopeClaimType, AccessScopes.ApiAdmin)
                .Build();
            // Endpoints with no authorization metadata still need an authenticated user.
            // OauthController opts out with AllowAnonymous.
            options.FallbackPolicy = new AuthorizationPolicyBuilder()
                .RequireAuthenticatedUser()
                .Build();

            var cmsPolicyOptions = hostServices.GetRequiredService<IOptions<CmsPolicyOptions>>();
            options.AddPolicy(SecurityDefaults.CmsAdminPolicy, builder =>
            {
                // Reuses the default policy's two schemes. The admin roles are read when the
                // policy is added, and default to CmsAdmins when none are configured.
                builder.AddAuthenticationSchemes(options.DefaultPolicy.AuthenticationSchemes.ToArray());
                builder.AddRequirements(new CmsAdminRolesAuthorizationRequirement(cmsPolicyOptions.Value.AdminRoles ?? ["CmsAdmins"]));
                builder.RequireClaim(SecurityDefaults.ScopeClaimType, AccessScopes.ApiAdmin);
            });
        });

        return services;
    }
    
    private sealed class SigningCredentialsProviderConfigurationRetriever : IConfigurationRetriever<OpenIdConnectConfiguration>
    {
        private readonly List<ISigningCredentialsProvider> _credentialsProviders;

        public SigningCredentialsProviderConfigurationRetriever(IEnumerable<ISigningCredentialsProvider> credentialsProviders)
        {
            // The list is reversed, so keys from the last-registered provider come first.
            _credentialsProviders = [..credentialsProviders.Reverse()];
        }

        public async Task<OpenIdConnectConfiguration> GetConfigurationAsync(
            string address,
            IDocumentRetriever retriever,
            CancellationToken cancel)
        {
            var configuration = new OpenIdConnectConfiguration();
            foreach (var credentialsProvider in _credentialsProviders)
            {
                var signingCredentials = await credentialsProvider.GetSigningCredentialsAsync(cancel);
                foreach (var signingCredential in signingCredentials)
                {
                    configuration.SigningKeys.Add(signingCredential.Key);
                }
            }

            // With no keys at all, retrieval throws instead of returning an empty configuration.
            // Self-issued tokens then cannot validate until some provider yields a key.
            if (configuration.SigningKeys.Count == 0)
            {
                throw new InvalidOperationException("No signing keys were found.");
            }
            
            return configuration;
        }
    }
}
