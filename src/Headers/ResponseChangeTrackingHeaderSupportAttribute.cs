using System.Globalization;
using Dalnonix.Cms.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
namespace Dalnonix.Cms.Service.V1.Headers;
/// <summary>
/// This attribute provides support for HTTP cache validation headers, Etag and LastModified.
/// </summary>
/// <remarks>Specifically, you use this attribute to decorate Content API endpoints where
/// an entity is retrieved and you want to advertise to consumers whether the entity
/// has changed.
/// LastModified must not be set to <see cref="System.DateTimeOffset.MinValue"/> as this identifies
/// content being blocked for not be available.
/// </remarks>
internal sealed class ResponseChangeTrackingHeaderSupportAttribute : ActionFilterAttribute
{
    public override void OnResultExecuting(ResultExecutingContext context)
    {
        if (context.Result is ObjectResult resultContext)
        {
            if (resultContext.Value is Dalnonix.Cms.Contracts.V1.IResource resource)
            {
                if (resource.LastModified == System.DateTimeOffset.MinValue)
                {
                    context.HttpContext.Response.Headers.ETag = Dalnonix.Cms.Extensions.EntityTagUtility.MinEntityTag;
                }
                else
                {
                    context.HttpContext.Response.Headers.ETag = resource.LastModified.ToEntityTag();

                    context.HttpContext.Response.Headers.LastModified = resource.LastModified.ToString("R", CultureInfo.InvariantCulture);
                }
            }
        }
    }
}
