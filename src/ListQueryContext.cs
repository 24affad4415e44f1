/*
 * List query context: holds list options and a paged result that starts empty. It renders either a
 * problem response or 200 OK with the result.
 */
using Microsoft.AspNetCore.Mvc;
using Dalnonix.Cms.Service.V1.Models;

namespace Dalnonix.Cms.Service.V1;

/// <summary>
/// Represents the context for list query operations, encapsulating request parameters and results.
/// </summary>
/// <remarks>Used to manage state and results for list-based queries, such as retrieving collections of
/// content. This context is passed through the query pipeline, enabling consistent handling of request options and
/// standardized responses.</remarks>
internal class ListQueryContext<TPublic> : OperationContext where TPublic : class
{
    public required ListOptions Options { get; init; }

    public virtual IActionResult ToActionResult()
    {
        if (HasProblems)
        {
            return CreateProblemResult();
        }

        return CreateDefaultResult();
    }

    protected virtual IActionResult CreateDefaultResult()
    {
        // StatusCode comes from the shared state. When it is null, the initializer also sets null,
        // leaving the response status as it already is.
        return new OkObjectResult(Result)
        {
            StatusCode = StatusCode
        };
    }

    public IPagedEnumerable<TPublic> Result { get; set; } = PagedEnumerable.Empty<TPublic>();
}
