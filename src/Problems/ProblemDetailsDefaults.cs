/*
 * Fills defaults on problems built through the problem-details service: title and type for extra
 * status codes, a problem code, a trace id and the request path as instance; it also sets no-cache
 * headers for error replies.
 */
using System.Diagnostics;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;

namespace Dalnonix.Cms.Service.V1.Problems;

/// <summary>
/// Provides default values for <see cref="ProblemDetailsContext"/>.
/// </summary>
internal static class ProblemDetailsDefaults
{
    /// <summary>
    /// Looked up by the response's status code; statuses not listed leave title and type untouched.
    /// </summary>
    private static readonly Dictionary<int, (string Type, string Title)> AdditionalProblemDetailsDefaults = new()
    {
        [402] = ("https://tools.ietf.org/html/rfc9110#section-15.5.3", "Payment Required"),
        [407] = ("https://tools.ietf.org/html/rfc9110#section-15.5.8", "Proxy Authentication Required"),
        [410] = ("https://tools.ietf.org/html/rfc9110#section-15.5.11", "Gone"),
        [411] = ("https://tools.ietf.org/html/rfc9110#section-15.5.12", "Length Required"),
        [413] = ("https://tools.ietf.org/html/rfc9110#section-15.5.14", "Content Too Large"),
        [414] = ("https://tools.ietf.org/html/rfc9110#section-15.5.15", "URI Too Long"),
        [416] = ("https://tools.ietf.org/html/rfc9110#section-15.5.17", "Range Not Satisfiable"),
        [417] = ("https://tools.ietf.org/html/rfc9110#section-15.5.18", "Expectation Failed"),
        [421] = ("https://tools.ietf.org/html/rfc9110#section-15.5.20", "Misdirected Request")
    };

    public static void Apply(ProblemDetailsContext context)
    {
        var problemDetails = context.ProblemDetails;

        if (AdditionalProblemDetailsDefaults.TryGetValue(
                context.HttpContext.Response.StatusCode,
                out var defaults))
        {
            // ??= keeps values that a mapper or caller already set.
            problemDetails.Title ??= defaults.Title;
            problemDetails.Type ??= defaults.Type;
        }

        if (!problemDetails.HasProblemCode())
        {
            // Example: status 400 without a code gets 'InvalidModel'; any other status passes the
            // empty string, which only removes an absent key, so nothing changes.
            problemDetails.ProblemCode(problemDetails.Status is StatusCodes.Status400BadRequest ? ProblemCodes.InvalidModel : "");
        }

        // Prefers the current Activity id and falls back to the request trace identifier; TryAdd
        // keeps a traceId that is already present.
        problemDetails.Extensions.TryAdd("traceId", Activity.Current?.Id ?? context.HttpContext.TraceIdentifier);

        problemDetails.Instance ??= context.HttpContext.Request.GetEncodedPathAndQuery();
    }

    /// <summary>
    /// Applies headers that prevent caching of Problem Details responses.
    /// </summary>
    /// <param name="response">The HTTP response to modify.</param>
    public static void ApplyNoCacheHeaders(HttpResponse response)
    {
        // Headers cannot be changed once the response has started, so the method does nothing in
        // that case.
        if (response.HasStarted) return;

        response.Headers.CacheControl = "private, no-store, no-cache";
        response.Headers.Pragma = "no-cache";
        response.Headers.Expires = "-1";
    }
}
