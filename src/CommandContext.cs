/*
 * Base for the create, patch and delete contexts. Commands record their result, key and response
 * preference here and report problems through the inherited OperationContext state. ToActionResult
 * then turns that state into either a problem response or a success response. Validation runs a
 * ModelValidator and folds its errors into the shared error list.
 */
using Microsoft.AspNetCore.Mvc;

namespace Dalnonix.Cms.Service.V1;

/// <summary>
/// Represents the context for commands used in the CMS API, defining their behavior, results, 
/// and error handling for operational outcomes.
/// </summary>
/// <typeparam name="T">The type of the content associated with the command.</typeparam>
/// <remarks>
/// The <c>CommandContext</c> is central to command implementations in the CMS system. It encapsulates 
/// execution options, tracks responses, and standardizes problem reporting and error details. This 
/// abstraction supports consistent handling of results, conflicts, and outcomes within command processing.
/// </remarks>
internal abstract class CommandContext<T> : OperationContext
        where T : class
{
    protected virtual ModelValidator Validator => ModelValidator.Default;

    public TItem? GetItem<TItem>(string key)
    {
        // Returns default both when the key is missing and when the stored value is not a TItem;
        // for example, an int stored under "x" and read as string gives null.
        if (Items.TryGetValue(key, out var o) && o is TItem item)
        {
            return item;
        }
        return default;
    }

    public Dictionary<string, object?> Items { get; } = [];

    public string Key { get; set; } = "";

    public T? Result { get; set; }

    public ResponsePreference? Prefer { get; set; }

    public bool ReturnRepresentation => Prefer?.Return is ReturnPreference.Representation;

    public void ConflictingResource(string? detail = null)
    {
        Problem(code: nameof(ConflictingResource), detail: detail, statusCode: StatusCodes.Status409Conflict);
    }

    public void DependencyConflict(string detail)
    {
        Problem(code: nameof(DependencyConflict), detail: detail, statusCode: StatusCodes.Status409Conflict);
    }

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
        // Without a result or a return=representation preference the response is 204 No Content,
        // so a Minimal preference never produces a body or a preference-applied header here.
        if (Result is null || !ReturnRepresentation)
        {
            return new NoContentResult();
        }

        return new SuccessCommandResult(Result)
        {
            PreferenceApplied = Prefer
        };
    }

    protected virtual bool ValidateModel(T model)
    {
        // The cast selects the object overload; calling ValidateModel(model) here would pick this
        // overload again and recurse forever.
        return ValidateModel((object)model);
    }

    protected bool ValidateModel(object model)
    {
        // InvalidModel overwrites any earlier problem code and detail, setting code InvalidModel
        // and status 400.
        if (!Validator.TryValidateModel(model, out var errors))
        {
            AddErrors(errors);
            InvalidModel();
            return false;
        }

        // Errors added before validation, for example by AddModelError, still fail the model. An
        // existing problem code such as InvalidOperation is kept rather than replaced.
        if (Errors.Count > 0)
        {
            if (string.IsNullOrEmpty(ProblemCode))
            {
                InvalidModel();
            }

            return false;
        }

        return true;
    }
}
