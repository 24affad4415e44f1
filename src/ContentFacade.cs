/*
 * Holds content items in memory for the life of the process, with keys compared
 * case-insensitively, and drives the create, patch and delete command contexts: the contexts
 * validate, check preconditions and record problems, and the facade stores what passes.
 */
using System.Collections.Concurrent;
using Dalnonix.Cms.Contracts.V1;

namespace Dalnonix.Cms.Service.V1;

/// <summary>
/// The context methods report each failure (validation, missing key, conflict, failed
/// precondition), and every command returns as soon as one fails, leaving the store as it was.
/// </summary>
internal sealed class ContentFacade : IStandardCrudFacade<ContentItem>
{
    private readonly ConcurrentDictionary<string, ContentItem> _items = new(StringComparer.OrdinalIgnoreCase);

    public Task<ContentItem?> GetAsync(string key, CancellationToken cancellationToken = default)
    {
        return Task.FromResult(_items.GetValueOrDefault(key));
    }

    /// <summary>
    /// The order is validate, fill in a key, stamp the time, then store. An empty key gets a new
    /// key from ResourceKey.New().
    /// </summary>
    public Task CreateAsync(CreateCommandContext<ContentItem> context, CancellationToken cancellationToken = default)
    {
        if (!context.ValidateModel())
            return Task.CompletedTask;

        var item = context.Input;
        if (string.IsNullOrEmpty(item.Key))
            item.Key = ResourceKey.New();

        item.LastModified = DateTimeOffset.UtcNow;
        // TryAdd checks and inserts in one step, so of two creates for "News" and "news" only one
        // is stored and the other gets a conflict. The losing input still keeps the key and time
        // it was given.
        if (!_items.TryAdd(item.Key, item))
        {
            context.ConflictingResource($"A resource with key '{item.Key}' already exists.");
            return Task.CompletedTask;
        }

        context.Result = item;
        return Task.CompletedTask;
    }

    public Task PatchAsync(PatchCommandContext<ContentItem> context, CancellationToken cancellationToken = default)
    {
        if (!_items.TryGetValue(context.Key, out var existing))
        {
            context.NotFound();
            return Task.CompletedTask;
        }

        // Existing is set before the precondition check and the patch, which both run on the
        // context.
        context.Existing = existing;
        if (!context.CheckPrecondition())
            return Task.CompletedTask;

        context.ApplyPatch();
        if (!context.ValidateModel())
            return Task.CompletedTask;

        context.Patched.LastModified = DateTimeOffset.UtcNow;
        // The patched copy replaces the stored item under the request's key.
        _items[context.Key] = context.Patched;
        context.Result = context.Patched;
        return Task.CompletedTask;
    }

    public Task DeleteAsync(DeleteCommandContext<ContentItem> context, CancellationToken cancellationToken = default)
    {
        if (!_items.TryGetValue(context.Key, out var existing))
        {
            context.NotFound();
            return Task.CompletedTask;
        }

        // Result is set even when the precondition then fails. The item is removed only when it
        // passes.
        context.Result = existing;
        if (context.CheckPrecondition())
            _items.TryRemove(context.Key, out _);

        return Task.CompletedTask;
    }
}
