/*
 * Turns a ProblemDetailsActionResult into a problem response: it builds the problem through the
 * injected factory, copies errors, code and extensions onto it, disables caching, and writes it
 * through the inherited object-result content negotiation.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dalnonix.Cms.Extensions;

namespace Dalnonix.Cms.Service.V1.Problems;

internal sealed class ProblemDetailsActionResultExecutor(
    ProblemDetailsFactory problemDetailsFactory,
    OutputFormatterSelector formatterSelector,
    IHttpResponseStreamWriterFactory writerFactory,
    ILoggerFactory loggerFactory,
    IOptions<MvcOptions> mvcOptions)
    : ObjectResultExecutor(
        formatterSelector,
        writerFactory,
        loggerFactory,
        mvcOptions),
    IActionResultExecutor<ProblemDetailsActionResult>
{
    private readonly ProblemDetailsFactory _problemDetailsFactory = problemDetailsFactory;

    public Task ExecuteAsync(ActionContext context, ProblemDetailsActionResult result)
    {
        // The cast needs the registered factory to produce ApiProblemDetails, otherwise it throws
        // InvalidCastException; a missing status means 400.
        var problemDetails = (ApiProblemDetails)_problemDetailsFactory.CreateProblemDetails(
            context.HttpContext,
            result.StatusCode ?? StatusCodes.Status400BadRequest,
            detail: result.Detail);

        if (result.Errors.Count > 0)
        {
            problemDetails.Errors.AddRange(result.Errors);
        }

        if (result.Code != null)
        {
            // An empty-string code removes any 'code' extension the factory added.
            problemDetails.ProblemCode(result.Code);
        }

        // Extensions are copied last, so a 'code' key here overrides the code set above.
        foreach (var (key, value) in result.Extensions)
        {
            problemDetails.Extensions[key] = value;
        }

        ProblemDetailsDefaults.ApplyNoCacheHeaders(context.HttpContext.Response);

        var objectResult = new ObjectResult(problemDetails)
        {
            StatusCode = result.StatusCode
        };

        // The inherited overload negotiates the formatter and writes the body.
        return ExecuteAsync(context, objectResult);
    }
}
