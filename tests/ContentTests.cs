/*
 * Drives the content endpoints end to end through the in-memory site, using a token-bearing client
 * from the shared SiteFactory fixture. Most tests seed their own item with CreateItemAsync, then
 * send POST, GET, HEAD, PATCH and DELETE requests and check status codes, Location, ETag,
 * Last-Modified and Preference-Applied headers, and problem bodies. Request builds merge-patch,
 * If-Match and Prefer requests for a given key. The fixture, and so the site, is shared by every
 * test in the class, so each test works under its own key.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;

namespace Dalnonix.Cms.Service.Tests;

public class ContentTests(SiteFactory site) : IClassFixture<SiteFactory>
{
    const string ContentPath = $"{SiteFactory.BasePath}/content";

    /// <summary>
    /// mergePatch is sent as application/merge-patch+json, ifMatch is parsed as an entity tag and
    /// must therefore be quoted, and representation adds Prefer: return=representation.
    /// </summary>
    static HttpRequestMessage Request(HttpMethod method, string key, string? mergePatch = null, string? ifMatch = null, bool representation = false)
    {
        var request = new HttpRequestMessage(method, $"{ContentPath}/{key}");
        if (mergePatch is not null)
            request.Content = new StringContent(mergePatch, Encoding.UTF8, "application/merge-patch+json");
        if (ifMatch is not null)
            request.Headers.IfMatch.Add(EntityTagHeaderValue.Parse(ifMatch));
        if (representation)
            request.Headers.Add("Prefer", "return=representation");
        return request;
    }

    static async Task<JsonElement> ReadJson(HttpResponseMessage response) => await response.Content.ReadFromJsonAsync<JsonElement>();

    async Task<(HttpClient Client, string Key)> CreateItemAsync(string key)
    {
        var client = await site.CreateAuthorizedClientAsync();
        // The title "Hello" and the tags ["a"] are what the patch and get tests later check
        // against.
        var response = await client.PostAsJsonAsync(ContentPath, new { key, contentType = "page", displayName = "Start", properties = new { title = "Hello", tags = new[] { "a" } } });
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        return (client, key);
    }

    [Fact]
    public async Task CreateAnswersCreatedAtItsLocationWithBodyOnlyWhenRepresentationIsPreferred()
    {
        var client = await site.CreateAuthorizedClientAsync();

        var response = await client.PostAsJsonAsync(ContentPath, new { key = "Create-Plain", contentType = "page" });
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        // The key "Create-Plain" comes back lowercased in the Location. Without a Prefer header
        // the body is empty and no Preference-Applied header is sent.
        Assert.Equal($"http://localhost{ContentPath}/create-plain", response.Headers.Location!.ToString());
        Assert.Empty(await response.Content.ReadAsStringAsync());
        Assert.False(response.Headers.Contains("Preference-Applied"));

        // The body has no key, so the server generates one, which is read back from the
        // representation.
        var request = new HttpRequestMessage(HttpMethod.Post, ContentPath) { Content = JsonContent.Create(new { contentType = "page" }) };
        request.Headers.Add("Prefer", "return=representation");
        response = await client.SendAsync(request);
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        Assert.Equal("return=representation", Assert.Single(response.Headers.GetValues("Preference-Applied")));
        var key = (await ReadJson(response)).GetProperty("key").GetString()!;
        // The generated key has 32 characters: the first from a to p, the rest lowercase hex
        // digits.
        Assert.Matches("^[a-p][0-9a-f]{31}$", key);
        Assert.Equal($"http://localhost{ContentPath}/{key}", response.Headers.Location!.ToString());
        Assert.NotNull(response.Headers.ETag);
    }

    [Fact]
    public async Task GetAnswersItemWithChangeTrackingHeadersAndNotFoundForUnknownKey()
    {
        var (client, key) = await CreateItemAsync("get-item");

        // Lookup ignores case: GET-ITEM finds the item stored as get-item.
        var response = await client.GetAsync($"{ContentPath}/GET-ITEM");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.NotNull(response.Headers.ETag);
        Assert.NotNull(response.Content.Headers.LastModified);
        var item = await ReadJson(response);
        Assert.Equal(key, item.GetProperty("key").GetString());
        Assert.Equal("Hello", item.GetProperty("properties").GetProperty("title").GetString());

        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"{ContentPath}/no-such-item")).StatusCode);
    }

    [Fact]
    public async Task PatchMergesIntoStoredItem()
    {
        var (client, key) = await CreateItemAsync("patch-item");

        // Merge patch: displayName is replaced, a null tags removes that property, extra is added
        // and title is left alone. Without Prefer the answer is 204.
        var response = await client.SendAsync(Request(HttpMethod.Patch, key, """{"displayName":"Changed","properties":{"tags":null,"extra":1}}"""));
        Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);

        var item = await ReadJson(await client.GetAsync($"{ContentPath}/{key}"));
        Assert.Equal("Changed", item.GetProperty("displayName").GetString());
        Assert.Equal("page", item.GetProperty("contentType").GetString());
        // Only title and extra remain, in that order, and contentType survives the patch
        // unchanged.
        Assert.Equal("""{"title":"Hello","extra":1}""", JsonSerializer.Serialize(item.GetProperty("properties")));
    }

    [Fact]
    public async Task DeleteRemovesItemAndAnswersNotFoundProblemAfterwards()
    {
        var (client, key) = await CreateItemAsync("delete-item");

        Assert.Equal(HttpStatusCode.NoContent, (await client.DeleteAsync($"{ContentPath}/{key}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"{ContentPath}/{key}")).StatusCode);

        // A second delete of the same key answers 404 with a problem body whose code is NotFound.
        var again = await client.DeleteAsync($"{ContentPath}/{key}");
        Assert.Equal(HttpStatusCode.NotFound, again.StatusCode);
        Assert.Equal("NotFound", (await ReadJson(again)).GetProperty("code").GetString());
    }

    [Fact]
    public async Task ConditionalRequestsFollowTheItemsETagAndLastModified()
    {
        var (client, key) = await CreateItemAsync("conditional-item");
        var first = await client.GetAsync($"{ContentPath}/{key}");
        var etag = first.Headers.ETag!.ToString();

        var notModified = new HttpRequestMessage(HttpMethod.Get, $"{ContentPath}/{key}");
        // If-None-Match carrying the current ETag gives 304 Not Modified.
        notModified.Headers.IfNoneMatch.Add(first.Headers.ETag!);
        Assert.Equal(HttpStatusCode.NotModified, (await client.SendAsync(notModified)).StatusCode);

        var notModifiedSince = new HttpRequestMessage(HttpMethod.Get, $"{ContentPath}/{key}");
        // An If-Modified-Since equal to the returned Last-Modified gives 304, while one second
        // earlier gives 200.
        notModifiedSince.Headers.IfModifiedSince = first.Content.Headers.LastModified;
        Assert.Equal(HttpStatusCode.NotModified, (await client.SendAsync(notModifiedSince)).StatusCode);

        var modifiedSince = new HttpRequestMessage(HttpMethod.Get, $"{ContentPath}/{key}");
        modifiedSince.Headers.IfModifiedSince = first.Content.Headers.LastModified!.Value.AddSeconds(-1);
        Assert.Equal(HttpStatusCode.OK, (await client.SendAsync(modifiedSince)).StatusCode);

        // HEAD answers with the same ETag as GET and an empty body.
        var head = await client.SendAsync(new HttpRequestMessage(HttpMethod.Head, $"{ContentPath}/{key}"));
        Assert.Equal(HttpStatusCode.OK, head.StatusCode);
        Assert.Equal(etag, head.Headers.ETag!.ToString());
        Assert.Empty(await head.Content.ReadAsByteArrayAsync());

        // A matching If-Match with return=representation gives 200 with the updated item and a new
        // ETag.
        var patched = await client.SendAsync(Request(HttpMethod.Patch, key, """{"displayName":"Matched"}""", ifMatch: etag, representation: true));
        Assert.Equal(HttpStatusCode.OK, patched.StatusCode);
        Assert.Equal("return=representation", Assert.Single(patched.Headers.GetValues("Preference-Applied")));
        Assert.Equal("Matched", (await ReadJson(patched)).GetProperty("displayName").GetString());
        Assert.NotEqual(etag, patched.Headers.ETag!.ToString());

        // The first ETag is now stale, so both PATCH and DELETE fail with 412, and the item keeps
        // the patched displayName.
        Assert.Equal(HttpStatusCode.PreconditionFailed, (await client.SendAsync(Request(HttpMethod.Patch, key, """{"displayName":"Stale"}""", ifMatch: etag))).StatusCode);
        Assert.Equal(HttpStatusCode.PreconditionFailed, (await client.SendAsync(Request(HttpMethod.Delete, key, ifMatch: etag))).StatusCode);
        Assert.Equal("Matched", (await ReadJson(await client.GetAsync($"{ContentPath}/{key}"))).GetProperty("displayName").GetString());

        // Delete succeeds once it carries the ETag from the patched response.
        Assert.Equal(HttpStatusCode.NoContent, (await client.SendAsync(Request(HttpMethod.Delete, key, ifMatch: patched.Headers.ETag!.ToString()))).StatusCode);
    }

    [Fact]
    public async Task InvalidWritesAnswerProblemsNamingTheirCause()
    {
        var (client, key) = await CreateItemAsync("invalid-item");

        async Task<JsonElement> AssertProblem(HttpStatusCode status, string code, HttpResponseMessage response)
        {
            Assert.Equal(status, response.StatusCode);
            var problem = await ReadJson(response);
            Assert.Equal(code, problem.GetProperty("code").GetString());
            return problem;
        }

        // Reusing an existing key in a different case gives 409 with code ConflictingResource.
        await AssertProblem(HttpStatusCode.Conflict, "ConflictingResource", await client.PostAsJsonAsync(ContentPath, new { key = "INVALID-ITEM", contentType = "page" }));

        // A missing contentType gives 400 InvalidModel naming ContentType, and the failed create
        // stores nothing.
        var missingType = await AssertProblem(HttpStatusCode.BadRequest, "InvalidModel", await client.PostAsJsonAsync(ContentPath, new { key = "no-type" }));
        Assert.Equal("ContentType", missingType.GetProperty("errors")[0].GetProperty("field").GetString());
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"{ContentPath}/no-type")).StatusCode);

        // An unknown member is refused, with the field named exactly as it was sent.
        var unknownField = await AssertProblem(HttpStatusCode.BadRequest, "InvalidModel", await client.PostAsJsonAsync(ContentPath, new { key = "colour", contentType = "page", colour = "red" }));
        Assert.Equal("colour", unknownField.GetProperty("errors")[0].GetProperty("field").GetString());

        // A patch may not change the key, and a null contentType is refused as well. Patching a
        // missing key gives 404.
        var changedKey = await AssertProblem(HttpStatusCode.BadRequest, "InvalidModel", await client.SendAsync(Request(HttpMethod.Patch, key, """{"key":"other"}""")));
        Assert.Equal("key", changedKey.GetProperty("errors")[0].GetProperty("field").GetString());

        await AssertProblem(HttpStatusCode.BadRequest, "InvalidModel", await client.SendAsync(Request(HttpMethod.Patch, key, """{"contentType":null}""")));
        await AssertProblem(HttpStatusCode.NotFound, "NotFound", await client.SendAsync(Request(HttpMethod.Patch, "missing", """{"displayName":"x"}""")));
        // The rejected patches left contentType as page.
        Assert.Equal("page", (await ReadJson(await client.GetAsync($"{ContentPath}/{key}"))).GetProperty("contentType").GetString());
    }

    [Fact]
    public async Task LocationBehindProxyUsesForwardedSchemeAndHost()
    {
        var client = await site.CreateAuthorizedClientAsync();
        var request = new HttpRequestMessage(HttpMethod.Post, ContentPath) { Content = JsonContent.Create(new { key = "forwarded", contentType = "page" }) };
        // The X-Forwarded-Proto and X-Forwarded-Host headers replace the scheme and host in the
        // Location header.
        request.Headers.Add("X-Forwarded-Proto", "https");
        request.Headers.Add("X-Forwarded-Host", "cms.example.com");

        var response = await client.SendAsync(request);

        Assert.Equal($"https://cms.example.com{ContentPath}/forwarded", response.Headers.Location!.ToString());
    }
}
