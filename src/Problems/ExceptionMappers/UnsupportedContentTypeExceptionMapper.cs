/*
 * Reports an UnsupportedContentTypeException from model binding as a 400 problem coded
 * UnsupportedContentType, changing no other field.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Dalnonix.Cms.Service.V1.Problems.ExceptionMappers;

internal sealed class UnsupportedContentTypeExceptionMapper : ExceptionMapper<UnsupportedContentTypeException>
{
    public override void MapException(ProblemDetails problem)
    {
        problem.Status = StatusCodes.Status400BadRequest;
        problem.ProblemCode(ProblemCodes.UnsupportedContentType);
    }
}
