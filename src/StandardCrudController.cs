/*
 * Generic base controller that serves get, create, patch and delete for one resource type, under a
 * route named after the controller and behind the admin policy. Each public action forwards to a
 * protected helper, so a derived controller can override an action and still reuse the helper.
 * Writes go through command contexts: the helper fills a context with the request inputs, the
 * facade records its outcome on that same context, and the context then turns itself into the HTTP
 * result.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding.Validation;
using Microsoft.AspNetCore.Routing;
using Dalnonix.Cms.Contracts.V1;
using Dalnonix.Cms.Extensions;
using Dalnonix.Cms.Service.V1.Authentication;
using Dalnonix.Cms.Service.V1.Headers;
using Dalnonix.Cms.Service.V1.ModelBinding;

namespace Dalnonix.Cms.Service.V1;

[ApiController]
[Route("[controller]")]
[Authorize(Policy = SecurityDefaults.CmsAdminPolicy)]
internal abstract class StandardCrudController<T> : ControllerBase where T : class, IResource
{
    /// <summary>
    /// All data access and business logic go through the facade. The controller keeps no state
    /// besides this reference.
    /// </summary>
    private readonly IStandardCrudFacade<T> _facade;

    protected StandardCrudController(IStandardCrudFacade<T> facade)
    {
        _facade = facade;
    }

    [HttpGet("{key}")]
    [ResponseChangeTrackingHeaderSupport]
    [PreconditionHeaderSupport]
    public virtual Task<IActionResult> Get(string key, CancellationToken cancellationToken)
    {
        return GetAsync(key, cancellationToken);
    }

    [HttpPost]
    [ResponseChangeTrackingHeaderSupport]
    public virtual Task<IActionResult> Create([ValidateNever] T resource, ResponsePreference prefer, CancellationToken cancellationToken = default)
    {
        return CreateAsync(resource, prefer, cancellationToken);
    }

    [HttpPatch("{key}")]
    [Consumes(JsonPatchModel.ContentType)]
    [ResponseChangeTrackingHeaderSupport]
    public virtual Task<IActionResult> Patch(
        string key,
        [ValidateNever] JsonPatchModel<T> patch,
        Preconditions preconditions,
        ResponsePreference prefer,
        CancellationToken cancellationToken)
    {
        // Passing null items adds nothing to the context's item collection.
        return PatchAsync(key, patch, preconditions, prefer, null, cancellationToken);
    }

    [HttpDelete("{key}")]
    public virtual Task<IActionResult> Delete(
        string key,
        Preconditions preconditions,
        ResponsePreference prefer,
        CancellationToken cancellationToken)
    {
        return DeleteAsync(key, preconditions, prefer, cancellationToken);
    }

    protected async Task<IActionResult> GetAsync(string key, CancellationToken cancellationToken = default)
    {
        // The facade returning null is the only path that produces 404.
        if (await _facade.GetAsync(key, cancellationToken) is not { } result)
        {
            return NotFound();
        }

        return Ok(result);
    }

    protected async Task<IActionResult> CreateAsync([ValidateNever] T resource, ResponsePreference prefer, CancellationToken cancellationToken = default)
    {
        // The context is both the input and the output. ToActionResult reads what the facade
        // recorded, so it must run only after the await completes.
        var context = new CreateCommandContext<T> { Input = resource, Prefer = prefer };
        await _facade.CreateAsync(context, cancellationToken);
        return context.ToActionResult();
    }

    protected async Task<IActionResult> PatchAsync(
        string key,
        [ValidateNever] JsonPatchModel<T> patch,
        Preconditions preconditions,
        ResponsePreference prefer,
        object? items = null,
        CancellationToken cancellationToken = default)
    {
        var context = new PatchCommandContext<T>
        {
            Key = key,
            Preconditions = preconditions,
            Prefer = prefer,
            Patch = patch,
            ExtendedModelValidator = _facade.ExtendedPatchValidation
        };

        // The public properties of the items object become context entries, so new { locale = "en"
        // } adds the entry "locale" with the value "en".
        if (items is not null)
        {
            context.Items.AddRange(new RouteValueDictionary(items));
        }

        await _facade.PatchAsync(context, cancellationToken);
        return context.ToActionResult();
    }

    protected async Task<IActionResult> DeleteAsync(
        string key,
        Preconditions preconditions,
        ResponsePreference prefer,
        CancellationToken cancellationToken = default)
    {
        var context = new DeleteCommandContext<T>
        {
            Key = key,
            Preconditions = preconditions,
            Prefer = prefer
        };

        await _facade.DeleteAsync(context, cancellationToken);
        return context.ToActionResult();
    }
}
