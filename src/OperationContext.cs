/*
 * Shared problem-tracking state for an operation. Every context created with the parameterless
 * constructor gets a private root. Contexts built on an outer context forward their errors, status
 * code, problem code and detail to it, so nested contexts write into the same state.
 * CreateProblemResult turns that state into a problem response, while ProblemExtensions and
 * CausedProblems stay per instance.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Dalnonix.Cms.Service.V1.Problems;

namespace Dalnonix.Cms.Service.V1;

internal class OperationContext
{
    private readonly OperationContext _outer; // can be Root

    protected Dictionary<string, object?> ProblemExtensions { get; } = [];

    /// <summary>
    /// For a RootContext constructor.
    /// </summary>
    public OperationContext() : this(new RootOperationContext())
    {
    }

    public OperationContext(OperationContext outerContext)
    {
        _outer = outerContext;
    }

    protected virtual List<ErrorDetail> Errors => _outer.Errors;
    internal IEnumerable<ErrorDetail> AllErrors => Errors;
    public int ErrorCount => Errors.Count;

    public virtual int? StatusCode
    {
        get => _outer.StatusCode;
        set => _outer.StatusCode = value;
    }

    protected virtual string? ProblemCode
    {
        get => _outer.ProblemCode;
        set => _outer.ProblemCode = value;
    }

    protected virtual string? ProblemDetail
    {
        get => _outer.ProblemDetail;
        set => _outer.ProblemDetail = value;
    }

    public bool HasProblems => ProblemCode is not null || ProblemDetail is not null || Errors.Count > 0;

    public bool CausedProblems { get; private set; }

    public void AddErrors(IEnumerable<ErrorDetail> errors)
    {
        // Unlike AddError, this does not set CausedProblems.
        Errors.AddRange(errors);
    }

    public void AddError(ErrorDetail error)
    {
        CausedProblems = true;
        Errors.Add(error);
    }

    public void AddError(string detail, string? field = null, string? resource = null, string? code = null)
    {
        AddError(new ErrorDetail
        {
            Detail = detail,
            Field = field,
            Resource = resource,
            Code = code
        });
    }

    public virtual void AddModelError(string detail, string field)
    {
        AddError(detail, field: field);

        // Only fills in values that are still unset, so an earlier code or status is kept.
        ProblemCode ??= ProblemCodes.InvalidModel;
        StatusCode ??= StatusCodes.Status400BadRequest;
    }

    public virtual void Problem(string? code = null, string? detail = null, int statusCode = StatusCodes.Status400BadRequest)
    {
        // Overwrites all three values, even with null, unlike ProblemIfNone.
        ProblemCode = code;
        ProblemDetail = detail;
        StatusCode = statusCode;
        CausedProblems = true;
    }

    public void ClearErrors()
    {
        // Problem code, detail and status are left as they are, so HasProblems can still be true
        // afterwards.
        Errors.Clear();
        ProblemExtensions.Clear();
    }

    public void ProblemIfNone(string? code = null, string? detail = null, int statusCode = StatusCodes.Status400BadRequest)
    {
        ProblemCode ??= code;
        ProblemDetail ??= detail;
        StatusCode ??= statusCode;
        CausedProblems = true;
    }

    public void ProblemExtension(string name, object? value)
    {
        ProblemExtensions[name] = value;
    }

    public void ApplyOutcomes(OperationContext context)
    {
        // Existing values win; errors are appended in the other context's order.
        Errors.AddRange(context.Errors);
        ProblemCode ??= context.ProblemCode;
        ProblemDetail ??= context.ProblemDetail;
        StatusCode ??= context.StatusCode;
    }

    public virtual void NotFound(string message)
    {
        Problem(code: nameof(NotFound), detail: message, statusCode: StatusCodes.Status404NotFound);
    }

    public void InvalidModel(string? detail = null)
    {
        Problem(code: nameof(InvalidModel), detail: detail);
    }

    protected IActionResult CreateProblemResult()
    {
        if (Errors.Count == 1)
        {
            // With exactly one error, its code becomes the problem code if none is set, and a
            // field-less error is moved into the detail. One error {Detail "x", Code "C", Field
            // null} yields code C, detail x and an empty error list.
            ProblemCode ??= Errors[0].Code;
            if (ProblemDetail is null && Errors[0].Field is null)
            {
                ProblemDetail = Errors[0].Detail;
                // This clears the shared list, so the context no longer reports that error through
                // AllErrors.
                Errors.Clear();
            }
        }

        return new ProblemDetailsActionResult
        {
            StatusCode = StatusCode,
            Code = ProblemCode,
            Detail = ProblemDetail,
            Errors = Errors,
            Extensions = ProblemExtensions,
        };
    }


    sealed class RootOperationContext : OperationContext
    {
        protected override List<ErrorDetail> Errors { get; } = [];

        /// <summary>
        /// Targets the one-argument constructor, not the parameterless one, so creating a root does
        /// not create another root. The null outer is never read, because the root overrides every
        /// member that uses it.
        /// </summary>
        public RootOperationContext() : base(null!)
        {
        }

        public override int? StatusCode { get; set; }
        protected override string? ProblemCode { get; set; }
        protected override string? ProblemDetail { get; set; }
    }
}
