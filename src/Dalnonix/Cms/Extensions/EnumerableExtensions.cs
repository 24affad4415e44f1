/*
 * Collection helpers: a non-generic emptiness check, a bounded count comparison that stops
 * enumerating once the answer is known, bulk adding into any ICollection, and snapshot copies
 * exposed as read-only lists and sets. The set copy is wrapped in a private class that forwards
 * only the read-only operations of a HashSet.
 */
using System.Collections;

namespace Dalnonix.Cms.Extensions;

internal static class EnumerableExtensions
{
    /// <summary>
    /// Determines whether the specified enumerable contains any elements.
    /// </summary>
    /// <param name="source">The enumerable to check.</param>
    /// <returns>True if the enumerable contains at least one element; otherwise, false.</returns>
    public static bool Any(this IEnumerable source)
    {
        ArgumentNullException.ThrowIfNull(source, nameof(source));

        // Collections report their count directly. Otherwise, reading one element is enough to
        // prove the sequence is not empty.
        if (source is ICollection collection)
            return collection.Count > 0;

        foreach (var _ in source)
            return true;

        return false;
    }

    /// <summary>
    /// More efficient version of <c>source.Count() &gt; count</c> when only checking a boundary.
    /// </summary>
    /// <typeparam name="T">The generic source type. There is no variance here; this function accepts only exactly this type.
    /// This is important because it allows the JIT to covert virtual calls to direct calls.</typeparam>
    /// <returns>
    /// True if the number of source elements exceeds <paramref name="count"/>, false otherwise.
    /// </returns>
    public static bool CountExceeds<T>(this IEnumerable<T> source, int count)
    {
        // When the count is not cheaply available, TryGetNonEnumeratedCount leaves the out value
        // at 0, so the loop below starts counting from zero.
        if (source.TryGetNonEnumeratedCount(out var nonEnumeratedCount))
            return nonEnumeratedCount > count;

        using var e = source.GetEnumerator();

        // Stops after count + 1 elements: with count 2 and ten elements, MoveNext runs three times
        // and the result is true. A negative count skips the loop and returns true even for an
        // empty sequence.
        while (nonEnumeratedCount <= count && e.MoveNext())
        {
            // We know the underlying enumerable type is not something we can get the count of, fallback to iterating.
            nonEnumeratedCount++;
        }

        return nonEnumeratedCount > count;
    }

    public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
    {
        // Items are enumerated once and added one by one, so duplicates follow the target
        // collection's own Add rules.
        foreach (var item in items)
        {
            collection.Add(item);
        }
    }

    /// <summary>
    /// Returns a read-only list copy of the collection.
    /// </summary>
    public static IReadOnlyList<T> ToReadOnlyList<T>(this ICollection<T> collection)
    {
        return collection.ToList().AsReadOnly();
    }

    /// <summary>
    /// Returns a read-only set copy of the collection that supports equality comparisons where order doesn't matter.
    /// </summary>
    public static IReadOnlySet<T> ToReadOnlySet<T>(this ICollection<T> collection, IEqualityComparer<T>? comparer = null)
    {
        // A null comparer falls back to default equality. Duplicates under the comparer collapse,
        // so ["a", "A"] with OrdinalIgnoreCase gives Count 1.
        return new ReadOnlyHashSet<T>(collection.ToHashSet(comparer));
    }

    /// <summary>
    /// Keeps the copied HashSet private, so a caller cannot cast this wrapper back to a mutable
    /// set.
    /// </summary>
    private sealed class ReadOnlyHashSet<T>(HashSet<T> set) : IReadOnlySet<T>
    {
        public int Count => set.Count;
        public bool Contains(T item) => set.Contains(item);
        public IEnumerator<T> GetEnumerator() => set.GetEnumerator();
        public bool IsProperSubsetOf(IEnumerable<T> other) => set.IsProperSubsetOf(other);
        public bool IsProperSupersetOf(IEnumerable<T> other) => set.IsProperSupersetOf(other);
        public bool IsSubsetOf(IEnumerable<T> other) => set.IsSubsetOf(other);
        public bool IsSupersetOf(IEnumerable<T> other) => set.IsSupersetOf(other);
        public bool Overlaps(IEnumerable<T> other) => set.Overlaps(other);
        public bool SetEquals(IEnumerable<T> other) => set.SetEquals(other);
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
