/*
 * Builds IPagedEnumerable values. Create, Single, Empty and the paging-preserving Select all
 * produce the one private implementation. That implementation stores the items and paging figures
 * exactly as given and enumerates the items directly. Paging figures are never checked or
 * recomputed here, so callers own their consistency.
 */
namespace Dalnonix.Cms.Service.V1.Models;

internal static class PagedEnumerable
{
    public const int DefaultPageSize = 100;
    /// <summary>
    /// Marks a total that isn't known; IsSinglePage returns false for it.
    /// </summary>
    public const int UnknownTotalCount = -1;

    /// <summary>
    /// Returns an empty <see cref="IPagedEnumerable{T}"/> that has the specified type argument.
    /// </summary>
    /// <typeparam name="TElement">The type to assign to the type parameter of the returned generic <see cref="IPagedEnumerable{T}"/>.</typeparam>
    /// <returns>An empty <see cref="IPagedEnumerable{T}"/> whose type argument is <typeparamref name="TElement"/>.</returns>
    public static IPagedEnumerable<TElement> Empty<TElement>()
    {
        // Returns one cached instance per element type, with index 0, size 0 and total 0. Because
        // the field sits in a generic nested class, each TElement gets its own instance.
        return EmptyPagedEnumerable<TElement>.Instance;
    }

    /// <summary>
    /// Creates a enumerable that has knowledge about page and total count.
    /// </summary>
    /// <param name="items">The items to enumerate.</param>
    /// <param name="pageIndex">The page index.</param>
    /// <param name="pageSize">The page size.</param>
    /// <param name="totalCount">The total count of all items. Use the value <see cref="UnknownTotalCount"/> if unknown.</param>
    /// <typeparam name="TElement"></typeparam>
    /// <returns></returns>
    public static IPagedEnumerable<TElement> Create<TElement>(this IEnumerable<TElement> items, int pageIndex = 0, int pageSize = DefaultPageSize, int totalCount = UnknownTotalCount)
    {
        // The sequence is kept as given, not copied, so a deferred query runs again on every
        // enumeration.
        ArgumentNullException.ThrowIfNull(items);

        return new PagedEnumerableImplementation<TElement>(items, pageIndex, pageSize, totalCount);
    }

    /// <summary>
    /// Creates a enumerable with a single entry.
    /// </summary>
    /// <param name="item">The item to enumerate.</param>
    /// <param name="pageIndex">The page index.</param>
    /// <param name="pageSize">The page size.</param>
    /// <typeparam name="TElement"></typeparam>
    /// <returns></returns>
    public static IPagedEnumerable<TElement> Single<TElement>(TElement item, int pageIndex = 0, int pageSize = DefaultPageSize)
    {
        // A null item throws; the total is always 1, whatever page figures are passed.
        ArgumentNullException.ThrowIfNull(item);

        return new PagedEnumerableImplementation<TElement>([item], pageIndex, pageSize, 1);
    }

    /// <summary>
    /// Projects each value of <see cref="IPagedEnumerable{T}"/> to a new form.
    /// </summary>
    /// <typeparam name="TSource"></typeparam>
    /// <typeparam name="TResult"></typeparam>
    /// <param name="source"></param>
    /// <param name="selector"></param>
    /// <returns></returns>
    public static IPagedEnumerable<TResult> Select<TSource, TResult>(this IPagedEnumerable<TSource> source, Func<TSource, TResult> selector)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(selector);

        // Projection stays deferred, and the selector runs on each enumeration. Paging figures
        // carry over unchanged, e.g. page 2, size 50 and total 120 stay exactly so.
        return new PagedEnumerableImplementation<TResult>(source.Items.Select(selector), source.PageIndex, source.PageSize, source.TotalCount);
    }

    /// <summary>
    /// Primary constructor values are captured into get-only properties, so a page's figures can't
    /// change after creation.
    /// </summary>
    private class PagedEnumerableImplementation<T>(IEnumerable<T> items, int pageIndex, int pageSize, int totalCount) : IPagedEnumerable<T>
    {
        public IEnumerable<T> Items { get; } = items;

        public int PageIndex { get; } = pageIndex;

        public int PageSize { get; } = pageSize;

        public int TotalCount { get; } = totalCount;

        /// <summary>
        /// No caching: each enumeration asks Items for a fresh enumerator.
        /// </summary>
        public IEnumerator<T> GetEnumerator() => this.Items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => this.GetEnumerator();
    }

    /// <summary>
    /// Exposes the open generic definition of the private implementation to the rest of the
    /// assembly, since the class itself can't be named outside.
    /// </summary>
    internal static readonly Type ConcreteTypeDefinition = typeof(PagedEnumerableImplementation<>);

    /// <summary>
    /// Exists only to hold one static instance per element type.
    /// </summary>
    private class EmptyPagedEnumerable<TElement>
    {
        public static readonly IPagedEnumerable<TElement> Instance = new PagedEnumerableImplementation<TElement>([], 0, 0, 0);
    }
}
