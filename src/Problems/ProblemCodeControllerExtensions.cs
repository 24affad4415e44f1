/*
 * Controller helpers that build problem responses through the controller's ProblemDetailsFactory
 * and tag them with a problem code extension, returning an ObjectResult whose status mirrors the
 * built problem.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Dalnonix.Cms.Service.V1.Problems;

internal static class ProblemCodeControllerExtensions
{
    public static ObjectResult ProblemCode(
        this ControllerBase controller,
        string problemCode,
        string? title = null,
        string? detail = null,
        int statusCode = StatusCodes.Status400BadRequest)
    {
        var problemDetails = controller.ProblemDetailsFactory
            .CreateProblemDetails(
                controller.HttpContext,
                statusCode,
                title,
                detail: detail);

        // Set after creation, so it overwrites any 'code' the factory may have added.
        problemDetails.Extensions["code"] = problemCode;

        // Status is read back from the built problem, so the factory's final value is what gets
        // sent.
        return new ObjectResult(problemDetails)
        {
            StatusCode = problemDetails.Status
        };
    }

    public static ActionResult ValidationProblemCode(
        this ControllerBase controller,
        string problemCode,
        string? title = null,
        string? detail = null,
        int statusCode = StatusCodes.Status400BadRequest,
        ModelStateDictionary? modelStateDictionary = null)
    {
        // Without an explicit dictionary, the current request's ModelState supplies the field
        // errors.
        modelStateDictionary ??= controller.ModelState;

        var problemDetails = controller.ProblemDetailsFactory
            .CreateValidationProblemDetails(
                controller.HttpContext,
                modelStateDictionary,
                statusCode,
                title,
                detail: detail);

        problemDetails.Extensions["code"] = problemCode;

        return new ObjectResult(problemDetails)
        {
            StatusCode = problemDetails.Status
        };
    }
}
