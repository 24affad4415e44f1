/*
 * Copies the status code carried by a BadHttpRequestException onto the problem response and leaves
 * every other problem field as it was.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Dalnonix.Cms.Service.V1.Problems.ExceptionMappers;

internal sealed class BadHttpRequestExceptionMapper : ExceptionMapper<BadHttpRequestException>
{
    public override void MapException(BadHttpRequestException exception, ProblemDetailsContext context)
    {
        context.ProblemDetails.Status = exception.StatusCode;
    }
}
