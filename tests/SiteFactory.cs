/*
 * Starts the site in memory through its Program and gives the tests a way to get an access token.
 * RequestTokenAsync posts client credentials as JSON to the token route;
 * CreateAuthorizedClientAsync creates a client, gets a token and sets it as the client's default
 * bearer header.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Dalnonix.Cms.Service.Tests;

/// <summary>
/// The stand-in CMS site, started through its own Program, with helpers to get a token.
/// </summary>
public class SiteFactory : WebApplicationFactory<Program>
{
    public const string BasePath = "/_cms/v1";

    /// <summary>
    /// Returns the parsed body whatever the status, so error bodies come back here too.
    /// </summary>
    public static async Task<JsonElement> RequestTokenAsync(HttpClient client, string clientId = "cms-client", string secret = "cms-secret")
    {
        var response = await client.PostAsJsonAsync($"{BasePath}/oauth/token", new { grant_type = "client_credentials", client_id = clientId, client_secret = secret });
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    public async Task<HttpClient> CreateAuthorizedClientAsync()
    {
        var client = CreateClient();
        var token = await RequestTokenAsync(client);
        // The header is set on the client, so every later request from it carries the token.
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.GetProperty("access_token").GetString());
        return client;
    }
}
