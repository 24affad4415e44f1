/*
 * Checks that an ETag written by the response change-tracking filter, when sent back in If-Match
 * and bound by the precondition model binder, matches only the exact last-modified time it was
 * made from. WriteETag runs the filter's result-executing step on an OK result carrying a content
 * item and reads the ETag response header back; BindPreconditions puts one request header on a
 * fresh context, runs the binder and returns the bound Preconditions.
 */
using Dalnonix.Cms.Contracts.V1;
using Dalnonix.Cms.Service.V1;
using Dalnonix.Cms.Service.V1.Headers;
using Dalnonix.Cms.Service.V1.ModelBinding;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Routing;

namespace Dalnonix.Cms.Service.Tests;

public class ConditionalRequestTests
{
    /// <summary>
    /// A non-zero offset and a millisecond part keep the timestamp away from round values, so a
    /// lossy tag would show up.
    /// </summary>
    static readonly DateTimeOffset LastModified = new(2026, 3, 4, 5, 6, 7, 891, TimeSpan.FromHours(2));

    static string WriteETag(DateTimeOffset lastModified)
    {
        var actionContext = new ActionContext(new DefaultHttpContext(), new RouteData(), new ActionDescriptor());
        // The item's LastModified is the given time plus 1234 ticks, which is why the test
        // compares against LastModified.AddTicks(1234).
        var result = new OkObjectResult(new ContentItem { Key = "home", ContentType = "page", LastModified = lastModified.AddTicks(1234) });
        // Only the result-executing hook runs; the header is read back from the response of the
        // same HttpContext.
        new ResponseChangeTrackingHeaderSupportAttribute().OnResultExecuting(new ResultExecutingContext(actionContext, [], result, controller: null!));
        return actionContext.HttpContext.Response.Headers.ETag.ToString();
    }

    static Preconditions BindPreconditions(string header, string value)
    {
        var httpContext = new DefaultHttpContext();
        httpContext.Request.Headers[header] = value;
        var bindingContext = new DefaultModelBindingContext
        {
            ActionContext = new ActionContext { HttpContext = httpContext },
            ModelState = new ModelStateDictionary()
        };
        new PreconditionModelBinder().BindModel(bindingContext);
        return (Preconditions)bindingContext.Result.Model!;
    }

    [Fact]
    public void ETagWrittenForResourceMatchesOnlyItsExactLastModifiedWhenSentBackInIfMatch()
    {
        var exact = LastModified.AddTicks(1234);
        var etag = WriteETag(LastModified);

        Assert.True(BindPreconditions("If-Match", etag).Matches(exact));
        // One tick later no longer matches, so the tag keeps full tick precision rather than
        // seconds or milliseconds.
        Assert.False(BindPreconditions("If-Match", etag).Matches(exact.AddTicks(1)));
        // A tag written from a time one second earlier does not match the current time.
        Assert.False(BindPreconditions("If-Match", WriteETag(LastModified.AddSeconds(-1))).Matches(exact));
        // A weak form of the same tag, with the W/ prefix, is refused.
        Assert.False(BindPreconditions("If-Match", $"W/{etag}").Matches(exact));
        // A comma-separated list passes as long as one of its entries matches.
        Assert.True(BindPreconditions("If-Match", $"\"nope\", {etag}").Matches(exact));
    }
}
