/*
 * Contract for a resource facade. Reads return the resource by key, possibly null. Create, patch
 * and delete return no value, so their outcomes travel through the command context they receive.
 */
using Dalnonix.Cms.Contracts.V1;

namespace Dalnonix.Cms.Service.V1;

/// <summary>
/// Represents a facade for standard CRUD (Create, Read, Update, Delete) operations 
/// on resources of type <typeparamref name="T"/>.
/// </summary>
/// <remarks>
/// Implementations of this interface define the behavior for managing resources 
/// in a consistent manner.
/// </remarks>
/// <typeparam name="T">
/// The type of the resource managed by this facade. Must implement the 
/// <see cref="IResource"/> interface.
/// </typeparam>
internal interface IStandardCrudFacade<T> where T : class, IResource
{
    Task<T?> GetAsync(string key, CancellationToken cancellationToken = default);

    Task CreateAsync(CreateCommandContext<T> context, CancellationToken cancellationToken = default);

    Task PatchAsync(PatchCommandContext<T> context, CancellationToken cancellationToken = default);

    Task DeleteAsync(DeleteCommandContext<T> context, CancellationToken cancellationToken = default);

    /// <summary>
    /// Default interface body with the same shape as PatchCommandContext.ExtendedModelValidator;
    /// implementing classes can supply their own body.
    /// </summary>
    public void ExtendedPatchValidation(PatchCommandContext<T> context)
    {
        // Intentionally unimplemented
    }
}
