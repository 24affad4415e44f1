/*
 * Turns an InvalidModelException into a 400 problem that uses the exception message as its detail
 * and keeps the instance, title, type and extensions already set. It also lists each field error
 * with its key normalized and its conversion messages rewritten by
 * InvalidModelStateErrorProcessor.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Dalnonix.Cms.Service.V1.Problems.ExceptionMappers;

internal sealed class InvalidModelExceptionMapper : ExceptionMapper<InvalidModelException>
{
    public override void MapException(InvalidModelException exception, ProblemDetailsContext context)
    {
        // The problem object is replaced rather than edited so that it can carry the Errors list;
        // the fields above are copied over.
        context.ProblemDetails = new ApiProblemDetails
        {
            Status = StatusCodes.Status400BadRequest,
            Detail = exception.Message,
            Instance = context.ProblemDetails.Instance,
            Title = context.ProblemDetails.Title,
            Type = context.ProblemDetails.Type,
            Extensions = context.ProblemDetails.Extensions,
            Errors = [.. ToApiErrors(exception.Errors)]
        };

        // Called after the replacement so that the code lands on the new object.
        context.ProblemDetails.ProblemCode(ProblemCodes.InvalidModel);
    }

    private static IEnumerable<ErrorDetail> ToApiErrors(IEnumerable<ErrorDetail> errors)
    {
        return errors.Select(x =>
            new ErrorDetail
            {
                Field = string.IsNullOrEmpty(x.Field) ? null : InvalidModelStateErrorProcessor.NormalizeErrorKey(x.Field),
                Detail = InvalidModelStateErrorProcessor.ReplaceConversionErrorMessages(x.Detail),
            }
        );
    }
}
