/*
 * Patch command context: the caller sets Key and Existing, checks preconditions and restrictions,
 * calls ApplyPatch to produce Patched, then calls ValidateModel. Each step throws
 * InvalidOperationException when the member it needs is unset. ValidateModel guards the key, runs
 * the optional extended validator and then the base model validation. Errors accumulate in the
 * shared OperationContext state, and the first problem code recorded by the error helpers is kept.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Dalnonix.Cms.Contracts.V1;
using Dalnonix.Cms.Service.V1.ModelBinding;
using Dalnonix.Cms.Service.V1.Problems;

namespace Dalnonix.Cms.Service.V1;

/// <summary>
/// Represents the context for patch (update) commands in the CMS service.
/// Holds all data required to process a patch operation, such as preconditions,
/// the existing content, the JSON patch model, and the patched result.
/// </summary>
/// <remarks>
/// <para>
/// This context encapsulates the lifecycle of a patch operation, allowing for
/// validation, modification, and conditional application of changes.
/// </para>
/// <para>
/// Typically, <see cref="Preconditions"/> are evaluated before proceeding with the patch.
/// The <see cref="Existing"/> resource is updated to <see cref="Patched"/> after <see cref="ApplyPatch"/> is invoked.
/// It's important the correct user action permissions are enforced before updating.
/// </para>
/// <para>
/// This type is central to patch operations in the CMS API and ensures consistent
/// handling of updates, validation, and error reporting.
/// </para>
/// </remarks>
/// <typeparam name="T">The type of the resource/content targeted by the patch command/operation.</typeparam>
internal class PatchCommandContext<T> : CommandContext<T> where T : class, IResource
{

    public required Preconditions Preconditions { get; init; }

    public SkipValidation SkipValidation { get; init; }

    /// <summary>
    /// The existing resource or item prior to applying the patch.
    /// </summary>
    public T? Existing { get; set; }

    /// <summary>
    /// The new state of the resource after applying the patch.
    /// </summary>
    public T? Patched { get; set; }

    /// <summary>
    /// The patch commands and values.
    /// </summary>
    public required JsonPatchModel<T> Patch { get; init; }

    /// <summary>
    /// Invoked from ValidateModel after the key check and before model validation; any error it
    /// adds makes validation fail.
    /// </summary>
    public Action<PatchCommandContext<T>>? ExtendedModelValidator { get; set; }

    public virtual void NotFound()
    {
        NotFound($"No resource with key '{Key}' could be found.");
    }
    public virtual void AddReadOnlyError(string field)
    {
        // Errors carry code InvalidModel. The problem code and status 400 are set only if none
        // exist, so an earlier InvalidOperation code, for example, is kept.
        AddError($"The property '{field}' is read-only and cannot be modified.", field: field, code: ProblemCodes.InvalidModel);

        ProblemCode ??= ProblemCodes.InvalidModel;
        StatusCode ??= StatusCodes.Status400BadRequest;
    }

    public virtual void AddNotModifiableError(string field, string code = ProblemCodes.InvalidOperation)
    {
        AddError($"The property '{field}' cannot be modified once created.", field: field, code: code);

        // The first recorded code wins: a read-only error followed by this one leaves the problem
        // code InvalidModel.
        ProblemCode ??= code;
        StatusCode ??= StatusCodes.Status400BadRequest;
    }

    /// <summary>
    /// Lets the compiler treat Existing and Patched as non-null after a successful call.
    /// </summary>
    [MemberNotNull(nameof(Existing), nameof(Patched))]
    public void ApplyPatch()
    {
        if (Existing is null)
            throw new InvalidOperationException("Existing must be assigned before calling ApplyPatch().");

        var model = Existing;
        // ApplyTo takes the model by reference, so Patched is whatever instance it leaves in
        // model.
        Patch.ApplyTo(ref model);
        Patched = model;
    }

    public bool CheckPrecondition()
    {
        if (Existing is null)
            throw new InvalidOperationException("Existing must be assigned before calling CheckPrecondition.");

        if (!Preconditions.Matches(Existing.LastModified))
        {
            // No code is passed, so any earlier problem code is cleared and the status becomes
            // 412.
            Problem(detail: "The provided precondition did not match the current resource.", statusCode: StatusCodes.Status412PreconditionFailed);
            return false;
        }

        return true;
    }

    public bool ValidateModel()
    {
        if (Patched is null)
            throw new InvalidOperationException("ApplyPatch must be called before ValidateModel.");

        // Keys compare case-insensitively. With Key "Home", a patched key "home" passes, while
        // "about" or an empty key records an error and is reset to "Home" so later validation sees
        // the original key.
        if (string.IsNullOrEmpty(Patched.Key) || !StringComparer.OrdinalIgnoreCase.Equals(Patched.Key, Key))
        {
            AddModelError("The resource key cannot be modified once created.", "key");
            Patched.Key = Key;
        }

        ExtendedModelValidator?.Invoke(this);

        // Returns false when earlier errors exist even if the validator passes, keeping the
        // InvalidModel code set by AddModelError.
        return ValidateModel(Patched);
    }

    public bool ValidateRestrictedResource()
    {
        if (Existing is null)
            throw new InvalidOperationException("Existing must be assigned before calling ValidateRestrictedResource.");

        if (Existing is not IOriginable originable)
            throw new InvalidOperationException("ValidateRestrictedResource should only be called for resources that implements IOriginable.");

        // System resources are rejected before server-registered ones; both report
        // RestrictedResource with status 400.
        if (originable.IsSystemResource())
        {
            Problem(code: ProblemCodes.RestrictedResource, detail: $"The key '{Key}' refers to a system resource. System resources are read-only and cannot be modified.", statusCode: StatusCodes.Status400BadRequest);
            return false;
        }

        if (originable.IsServerResource())
        {
            Problem(code: ProblemCodes.RestrictedResource, detail: $"The key '{Key}' refers to a resource that is registered using a model deployed to the server. It can only be updated by modifying that model.", statusCode: StatusCodes.Status400BadRequest);
            return false;
        }

        return true;
    }
}
