/*
 * An action result holding status, detail, code, errors and extra extension values; executing it
 * resolves the registered executor from request services, and that executor builds and writes the
 * problem response.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.DependencyInjection;

namespace Dalnonix.Cms.Service.V1.Problems;

internal sealed class ProblemDetailsActionResult : IActionResult, IStatusCodeActionResult
{
    public int? StatusCode { get; init; }

    public string? Detail { get; init; }

    public string? Code { get; init; }

    public List<ErrorDetail> Errors { get; init; } = [];

    public Dictionary<string, object?> Extensions { get; init; } = [];

    public Task ExecuteResultAsync(ActionContext context)
    {
        // GetRequiredService throws if no executor is registered.
        var executor = context.HttpContext.RequestServices
            .GetRequiredService<IActionResultExecutor<ProblemDetailsActionResult>>();

        return executor.ExecuteAsync(context, this);
    }
}
