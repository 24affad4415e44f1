/*
 * Delete command context: the caller loads the resource into Result. CheckPrecondition then
 * compares its LastModified with the request preconditions, and ValidateRestrictedResource refuses
 * system and server resources. Both throw InvalidOperationException when Result is unset;
 * otherwise they record a problem and return false on failure.
 */
using Dalnonix.Cms.Contracts.V1;
using Dalnonix.Cms.Service.V1.Problems;

namespace Dalnonix.Cms.Service.V1;

/// <summary>
/// Represents the context for executing delete commands.
/// </summary>
/// <remarks>Contains the <see cref="Preconditions"/> requried to perform a delete operation.
 /// The <see cref="CommandContext{T}.Result"/> object is also available in this context after a
///  delete operation.</remarks>
/// <typeparam name="T">The type of the content associated with the command context. Specifically, this is the type of the
/// <see cref="CommandContext{T}.Result"/> property. </typeparam>
internal class DeleteCommandContext<T> : CommandContext<T> where T : class, IResource
{
    public required Preconditions Preconditions { get; init; }

    public virtual void NotFound()
    {
        // Uses Key in the message, so Key must be set before calling.
        NotFound($"No resource with key '{Key}' could be found.");
    }

    public bool CheckPrecondition()
    {
        if (Result is null)
            throw new InvalidOperationException("Result must be assigned before calling CheckPrecondition.");

        if (!Preconditions.Matches(Result.LastModified))
        {
            // Passes no code, so Problem clears any earlier problem code and the response carries
            // status 412 with only this detail.
            Problem(detail: "The provided precondition did not match the current resource.", statusCode: StatusCodes.Status412PreconditionFailed);
            return false;
        }

        return true;
    }

    public bool ValidateRestrictedResource()
    {
        if (Result is null)
            throw new InvalidOperationException("Result must be assigned before calling ValidateRestrictedResource.");

        if (Result is not IOriginable originable)
            throw new InvalidOperationException("ValidateRestrictedResource should only be called for resources that implements IOriginable.");

        // The system check runs first. Both cases report code RestrictedResource with status 400
        // and differ only in the detail text.
        if (originable.IsSystemResource())
        {
            Problem(code: ProblemCodes.RestrictedResource, detail: $"The key '{Key}' refers to a system resource. System resources are read-only and cannot be deleted.", statusCode: StatusCodes.Status400BadRequest);
            return false;
        }

        if (originable.IsServerResource())
        {
            Problem(code: ProblemCodes.RestrictedResource, detail: $"The key '{Key}' refers to a resource that is registered using a model deployed to the server and can only be deleted by removing this model.", statusCode: StatusCodes.Status400BadRequest);
            return false;
        }

        return true;
    }
}
