/*
 * Creates one splitting query provider per request from that request's query collection. It places
 * the provider ahead of every other value provider, so its split values win for the configured
 * keys.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Dalnonix.Cms.Service.V1.ModelBinding;

/// <summary>
/// An <see cref="IValueProviderFactory"/> for <see cref="CommaSeparatedQueryStringValueProvider"/>.
/// </summary>
internal sealed class CommaSeparatedQueryStringValueProviderFactory : IValueProviderFactory
{
    private readonly IEnumerable<string> _keys;

    public CommaSeparatedQueryStringValueProviderFactory(IEnumerable<string> keys)
    {
        // Null keys fail here, when the attribute is constructed, rather than later during
        // binding.
        _keys = keys ?? throw new ArgumentNullException(nameof(keys));
    }

    public Task CreateValueProviderAsync(ValueProviderFactoryContext context)
    {
        context.ValueProviders.Insert(0, new CommaSeparatedQueryStringValueProvider(this._keys, context.ActionContext.HttpContext.Request.Query));

        return Task.CompletedTask;
    }
}
