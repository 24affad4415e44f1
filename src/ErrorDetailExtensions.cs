/*
 * Builds an ErrorDetail from its four parts and adds it to any error list. Unlike
 * OperationContext.AddError, it leaves CausedProblems untouched.
 */
using Dalnonix.Cms.Service.V1.Problems;

namespace Dalnonix.Cms.Service.V1;

internal static class ErrorDetailExtensions
{
    public static void Add(this ICollection<ErrorDetail> details, string detail, string? field = null, string? resource = null, string? code = null)
    {
        details.Add(new ErrorDetail
        {
            Detail = detail,
            Field = field,
            Resource = resource,
            Code = code
        });
    }
}
