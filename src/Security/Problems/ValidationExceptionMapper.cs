/*
 * Turns a ValidationException into a 400 problem response with field-level errors. It uses the
 * exception message as the detail, normalizes error keys and rewrites conversion messages, and
 * tags the result with the problem code "InvalidModel".
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Dalnonix.Cms.Service.V1.Problems;

namespace Dalnonix.Cms.Service.V1.Security.Problems;

internal sealed class ValidationExceptionMapper : ExceptionMapper<ValidationException>
{
    /// <summary>
    /// The overload that receives only the problem details sets just the status.
    /// </summary>
    public override void MapException(ProblemDetails problem)
    {
        problem.Status = StatusCodes.Status400BadRequest;
    }

    public override void MapException(ValidationException exception, ProblemDetailsContext context)
    {
        // The problem details are replaced rather than edited, because the original may lack a
        // list of errors. The instance, title, type and extensions are carried over, and the
        // extensions dictionary is shared by reference.
        context.ProblemDetails = new ApiProblemDetails
        {
            Status = StatusCodes.Status400BadRequest,
            Detail = exception.Message,
            Instance = context.ProblemDetails.Instance,
            Title = context.ProblemDetails.Title,
            Type = context.ProblemDetails.Type,
            Extensions = context.ProblemDetails.Extensions,
            Errors = ToModelErrorDetails(ValidationExceptionExtensions.ExtractValidationErrors(exception)).ToList()
        };

        // Runs after the assignment so that the code is applied to the new object.
        context.ProblemDetails.ProblemCode(ProblemCodes.InvalidModel);
    }

    private static IEnumerable<ErrorDetail> ToModelErrorDetails(IEnumerable<EPiServer.Validation.ValidationError> errors)
    {
        // The query is lazy and runs only when ToList is called above.
        return from error in errors
               let property = InvalidModelStateErrorProcessor.NormalizeErrorKey(error.PropertyName)
               let errorMessage = InvalidModelStateErrorProcessor.ReplaceConversionErrorMessages(error.ErrorMessage)
               select new ErrorDetail { Field = property, Detail = errorMessage };
    }
}
