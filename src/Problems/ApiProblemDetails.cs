/*
 * Decorates the framework's problem details factory so that every problem it builds comes out as
 * ApiProblemDetails. ApiProblemDetails flattens the dictionary of errors in
 * ValidationProblemDetails into a list of field and message entries, which is the same shape the
 * exception mappers produce.
 */
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Dalnonix.Cms.Service.V1.Problems;

internal sealed class ApiProblemDetailsFactory : ProblemDetailsFactory
{
    private ProblemDetailsFactory inner;

    public ApiProblemDetailsFactory(ProblemDetailsFactory inner)
    {
        this.inner = inner;
    }

    public override ProblemDetails CreateProblemDetails(
        HttpContext httpContext,
        int? statusCode = default,
        string? title = default,
        string? type = default,
        string? detail = default,
        string? instance = default)
    {
        // The inner factory fills in the standard values, and the wrapper copies them.
        return new ApiProblemDetails(
            inner.CreateProblemDetails(httpContext, statusCode, title, type, detail, instance));
    }

    public override ValidationProblemDetails CreateValidationProblemDetails(
        HttpContext httpContext,
        ModelStateDictionary modelStateDictionary,
        int? statusCode = default,
        string? title = default,
        string? type = default,
        string? detail = default,
        string? instance = default)
    {
        // This satisfies the ValidationProblemDetails return type because ApiProblemDetails
        // derives from it.
        return new ApiProblemDetails(
            inner.CreateValidationProblemDetails(httpContext, modelStateDictionary, statusCode, title, type, detail, instance));
    }
}

internal sealed class ApiProblemDetails : ValidationProblemDetails
{
    /// <summary>
    /// Exposes errors as a flat list instead of the base dictionary. The high order value writes it
    /// after members with lower order.
    /// </summary>
    [JsonPropertyName("errors")]
    [JsonPropertyOrder(100)]
    public IList<ErrorDetail> Errors { get; init; } = [];

    public ApiProblemDetails()
    {
        // Clears the default title that the base ValidationProblemDetails constructor sets.
        Title = default;
    }

    public ApiProblemDetails(ProblemDetails inner)
    {
        Status = inner.Status;
        Title = inner.Title;
        Type = inner.Type;
        Detail = inner.Detail;
        Instance = inner.Instance;
        // Shares the inner extensions dictionary instead of copying it.
        Extensions = inner.Extensions;

        // Each message becomes its own entry, so key "Name" with two messages yields two errors.
        // An empty key, which is a model-level error, gets a null field.
        if (inner is ValidationProblemDetails validation)
        {
            foreach (var (key, values) in validation.Errors)
            {
                foreach (string value in values)
                {
                    Errors.Add(new ErrorDetail
                    {
                        Detail = value,
                        Field = string.IsNullOrEmpty(key) ? null : key
                    });
                }
            }
        }
    }
}
