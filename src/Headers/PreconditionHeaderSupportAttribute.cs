using System;
using System.Linq;
using Dalnonix.Cms.Extensions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Net.Http.Headers;
namespace Dalnonix.Cms.Service.V1.Headers;
/// <summary>
/// This attribute provides support for HTTP conditional requests.
/// </summary>
/// <remarks>Specifically, you use this attribute to decorate Content API endpoints
/// where an entity is retrieved so as to determine if a representation of the entity
/// has change by supporting conditional requests.
/// This way what is found in the filter context result, but not in the response
/// [found in HttpContext] can be optimized.
/// </remarks>
internal sealed class PreconditionHeaderSupportAttribute : ActionFilterAttribute
{

    public override void OnResultExecuting(ResultExecutingContext context)
    {
        if (context.Result is OkObjectResult resultContext)
        {
            if (resultContext.Value is Dalnonix.Cms.Contracts.V1.IResource resource)
            {
                if (resource.LastModified != System.DateTimeOffset.MinValue)
                {
                    var requestContext = context.HttpContext.Request.GetTypedHeaders();
                    var precondition = requestContext.IfNoneMatch;
                    // The Etag precondition takes precedence over the if-modified-since
                    if (precondition is not null && precondition.Count > 0)
                    {
                        var responseETag = resource.LastModified.ToEntityTag();
                        if (requestContext.IfNoneMatch.Any(t => t.Tag == responseETag))
                        {
                            context.Result = new StatusCodeResult(StatusCodes.Status304NotModified);
                            return;
                        }
                    }
                    else if (requestContext.IfModifiedSince is DateTimeOffset ifModifiedSince
                        && ifModifiedSince >= resource.LastModified.TruncateMilliseconds())
                    {
                        context.Result = new StatusCodeResult(StatusCodes.Status304NotModified);
                    }
                }
            }
        }
    }
}
