/*
 * Create command context: holds the input resource and skip-validation flags and validates the
 * input through the base validation. On success it produces a 201 Created response that points at
 * the content Get action by key.
 */
using Microsoft.AspNetCore.Mvc;
using Dalnonix.Cms.Contracts.V1;

namespace Dalnonix.Cms.Service.V1;

/// <summary>
/// Represents the context for executing Create commands in the CMS API. Contains the data required to create a 
/// resource: the <see cref="Input"/>, <see cref="SkipValidation"/>, etc. The resulting <see cref="CommandContext{T}.Result"/> 
/// object is also available in this context after creation.
/// </summary>
/// <remarks>
/// This type is central to command behavior, as it encapsulates input, execution context, available
/// response preferences, and error handling. Common operations that use this context include create commands, which
/// facilitate the consistent handling of Create and Write operations in the CMS API.
/// </remarks>
/// <typeparam name="T">The type of the content associated with the command context. Specifically, this is the type of the
/// <see cref="Input"/> property and of the <see cref="CommandContext{T}.Result"/> property.</typeparam>
internal class CreateCommandContext<T> : CommandContext<T> where T : class, IResource
{
    public required T Input { get; init; }
    public SkipValidation SkipValidation { get; init; }

    public virtual bool ValidateModel()
    {
        return ValidateModel(Input);
    }

    protected override IActionResult CreateDefaultResult()
    {
        // An explicit Key wins, then the result's key, then the input's key. For example, Key ""
        // with no Result and Input.Key "home" gives "home".
        var key = string.IsNullOrEmpty(Key)
            ? (Result as IResource)?.Key ?? Input.Key : Key;

        if (string.IsNullOrEmpty(key))
            throw new InvalidOperationException("Resource creation failed due to unknown error");

        // The body is the result only when representation was preferred; otherwise the 201
        // response has no body.
        return new CreatedCommandResult(nameof(Controllers.ContentController.Get), new { key }, ReturnRepresentation ? Result : null)
        {
            PreferenceApplied = Prefer
        };
    }
}
