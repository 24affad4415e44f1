/*
 * Applied to a controller or action, it makes the listed query keys split at commas during model
 * binding. Before each request's resource stage it puts its factory first among the value provider
 * factories. That factory then puts a splitting query provider ahead of the others.
 */
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Dalnonix.Cms.Service.V1.ModelBinding;

/// <summary>
/// An <see cref="IResourceFilter"/> which will surface comma separated query string 
/// parameter value.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
internal sealed class CommaSeparatedQueryStringAttribute : Attribute, IResourceFilter
{
    private readonly CommaSeparatedQueryStringValueProviderFactory _factory;

    public CommaSeparatedQueryStringAttribute(params string[] keys)
    {
        this.Keys = keys;
        // One factory is built from the keys per attribute instance and reused on every request.
        this._factory = new CommaSeparatedQueryStringValueProviderFactory(keys);
    }

    /// <summary>
    /// Gets the query string keys which will be used to determine which
    /// query string params should be surfaced for splitting at ','.
    /// </summary>
    public string[] Keys { get; init; }

    /// <summary>
    /// Nothing needs undoing after execution.
    /// </summary>
    public void OnResourceExecuted(ResourceExecutedContext context)
    {

    }

    public void OnResourceExecuting(ResourceExecutingContext context)
    {
        // Index 0 gives this factory priority over the standard query string provider for the same
        // keys.
        context.ValueProviderFactories.Insert(0, this._factory);
    }
}
