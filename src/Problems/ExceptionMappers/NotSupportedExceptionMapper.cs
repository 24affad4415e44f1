/*
 * Reports a NotSupportedException as a 400 problem with the InvalidModel code, the same code used
 * for invalid models, but without per-field errors.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Dalnonix.Cms.Service.V1.Problems.ExceptionMappers;

internal sealed class NotSupportedExceptionMapper : ExceptionMapper<NotSupportedException>
{
    public override void MapException(ProblemDetails problem)
    {
        // if NotSupportedException is thrown when model is bound, it can safely be mapped to InvalidModel
        problem.ProblemCode(ProblemCodes.InvalidModel);
        problem.Status = StatusCodes.Status400BadRequest;
    }
}
