/*
 * Covers the OAuth token endpoint, bearer protection of the API routes, the OpenAPI document
 * switch, the feature flag that turns the whole API off in a SaaS container, and the site's search
 * for applications and security entities. Token requests are sent as JSON through
 * SiteFactory.RequestTokenAsync or as form posts with Basic credentials through FormTokenRequest.
 * Variant hosts come from WithWebHostBuilder and are disposed at the end of each test.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Dalnonix.Cms.Service.V1;
using EPiServer.Security;
using EPiServer.Security.Internal;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;

namespace Dalnonix.Cms.Service.Tests;

public class OauthAndSecurityTests(SiteFactory site) : IClassFixture<SiteFactory>
{
    const string TokenPath = $"{SiteFactory.BasePath}/oauth/token";

    /// <summary>
    /// Sends grant_type as a form field, and when credentials are given, "id:secret" in UTF-8 and
    /// Base64 as the Basic Authorization header.
    /// </summary>
    static HttpRequestMessage FormTokenRequest(string? basicCredentials, string grantType = "client_credentials")
    {
        var request = new HttpRequestMessage(HttpMethod.Post, TokenPath)
        {
            Content = new FormUrlEncodedContent([new("grant_type", grantType)])
        };
        if (basicCredentials is not null)
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(basicCredentials)));
        return request;
    }

    static void AssertToken(JsonElement token)
    {
        Assert.False(string.IsNullOrEmpty(token.GetProperty("access_token").GetString()));
        // A token is valid for 300 seconds and has the type Bearer.
        Assert.Equal(300, token.GetProperty("expires_in").GetInt32());
        Assert.Equal("Bearer", token.GetProperty("token_type").GetString());
    }

    [Fact]
    public async Task TokenIsIssuedForConfiguredClientFromJsonBodyAndFromBasicAuthorization()
    {
        var client = site.CreateClient();

        AssertToken(await SiteFactory.RequestTokenAsync(client));

        var response = await client.SendAsync(FormTokenRequest("cms-client:cms-secret"));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        AssertToken(await response.Content.ReadFromJsonAsync<JsonElement>());
    }

    [Fact]
    public async Task TokenEndpointRefusesBadRequestsWithOauthErrors()
    {
        var client = site.CreateClient();
        async Task AssertError(string expected, HttpResponseMessage response)
        {
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Equal(expected, (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("error").GetString());
        }

        // The grant type is matched case-sensitively: Client_Credentials is refused like password.
        await AssertError("unsupported_grant_type", await client.PostAsJsonAsync(TokenPath, new { grant_type = "Client_Credentials", client_id = "cms-client", client_secret = "cms-secret" }));
        await AssertError("unsupported_grant_type", await client.PostAsJsonAsync(TokenPath, new { grant_type = "password" }));
        // A missing secret gives invalid_request, a wrong one invalid_client.
        await AssertError("invalid_request", await client.PostAsJsonAsync(TokenPath, new { grant_type = "client_credentials", client_id = "cms-client" }));
        await AssertError("invalid_client", await client.PostAsJsonAsync(TokenPath, new { grant_type = "client_credentials", client_id = "cms-client", client_secret = "wrong" }));

        await AssertError("unsupported_grant_type", await client.SendAsync(FormTokenRequest("cms-client:cms-secret", "password")));
        // Basic credentials without a colon, or with an empty client id, are invalid_request; a
        // wrong secret or an unknown id is invalid_client.
        await AssertError("invalid_request", await client.SendAsync(FormTokenRequest("cms-client")));
        await AssertError("invalid_request", await client.SendAsync(FormTokenRequest(":cms-secret")));
        await AssertError("invalid_client", await client.SendAsync(FormTokenRequest("cms-client:wrong")));
        await AssertError("invalid_client", await client.SendAsync(FormTokenRequest("unknown:cms-secret")));
    }

    [Fact]
    public async Task ProtectedRouteRefusesMissingOrForgedTokenAndAcceptsIssuedOne()
    {
        var anonymous = site.CreateClient();
        var response = await anonymous.GetAsync($"{SiteFactory.BasePath}/content/anything");
        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        // Even the 401 answer carries the service version header.
        Assert.True(response.Headers.Contains(ServiceInfo.ServiceVersionHeader));

        var authorized = await site.CreateAuthorizedClientAsync();
        response = await authorized.GetAsync($"{SiteFactory.BasePath}/content/anything");
        // With a token the unknown item gives 404, and the version header holds the combined API
        // version once.
        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
        Assert.Equal(ServiceInfo.CombinedApiVersion, Assert.Single(response.Headers.GetValues(ServiceInfo.ServiceVersionHeader)));

        // The same token with its signature cut off no longer validates.
        var token = authorized.DefaultRequestHeaders.Authorization!.Parameter!;
        // Keeps the header and payload up to and including the last dot and swaps the signature
        // for other characters.
        anonymous.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token[..(token.LastIndexOf('.') + 1)] + "AAAA");
        response = await anonymous.GetAsync($"{SiteFactory.BasePath}/content/anything");
        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
    }

    [Fact]
    public async Task OpenApiDocumentIsServedOnlyWhileDocsAreEnabled()
    {
        var response = await site.CreateClient().GetAsync($"{SiteFactory.BasePath}/docs/openapi.json");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("3.0.3", (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("openapi").GetString());

        // With documentation turned off the route falls under token protection and answers 401 to
        // an anonymous client.
        using var docsOff = site.WithWebHostBuilder(b => b.ConfigureServices(s => s.Configure<CmsServiceOptions>(o => o.EnableOpenApiDocumentation = false)));
        response = await docsOff.CreateClient().GetAsync($"{SiteFactory.BasePath}/docs/openapi.json");
        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
    }

    [Fact]
    public async Task EveryApiRouteAnswersNotFoundInSaasContainerWhileApiV1IsOff()
    {
        // The variable is process-wide, so the finally block clears it whether or not the
        // assertions pass.
        Environment.SetEnvironmentVariable("DALNONIX_CMS_SAAS_CONTAINER", "1");
        try
        {
            // Turns the api_v1_enabled site feature off through configuration for this host only.
            using var apiOff = site.WithWebHostBuilder(b => b.UseSetting("Site:Features:api_v1_enabled", "false"));
            var client = apiOff.CreateClient();

            // The token, docs and content routes all answer 404, not 401, while the API is off.
            Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync(TokenPath, new { grant_type = "client_credentials", client_id = "cms-client", client_secret = "cms-secret" })).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"{SiteFactory.BasePath}/docs/openapi.json")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"{SiteFactory.BasePath}/content/anything")).StatusCode);
        }
        finally
        {
            Environment.SetEnvironmentVariable("DALNONIX_CMS_SAAS_CONTAINER", null);
        }
    }

    [Fact]
    public async Task SiteApplicationAndEntitySearchesIncludeMatchingOauthClients()
    {
        var services = site.Services;

        // The pattern uses % wildcards; an empty pattern returns both applications in this order.
        var applications = await services.GetRequiredService<ISynchronizedApplicationsRepository>().FindApplicationsAsync("%cms%");
        Assert.Equal(["cms-client"], applications);
        Assert.Equal(["cms-client", "SiteApplication"], await services.GetRequiredService<ISynchronizedApplicationsRepository>().FindApplicationsAsync(""));

        var entities = services.GetRequiredService<SecurityEntityProvider>();
        const string systemClaimType = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/system";
        // Searching by the system claim type finds the OAuth client even though the search text is
        // in upper case.
        Assert.Equal(["cms-client"], (await entities.SearchAsync("CMS", systemClaimType)).Select(e => e.Name));
        // Starting at index 1 skips the single match, so the page is empty.
        Assert.Empty((await entities.SearchAsync("cms", systemClaimType, 1, 10)).entities);
        // Searching by the role claim type returns roles instead, here CmsAdmins.
        Assert.Equal(["CmsAdmins"], (await entities.SearchAsync("cms", System.Security.Claims.ClaimTypes.Role)).Select(e => e.Name));
    }
}
