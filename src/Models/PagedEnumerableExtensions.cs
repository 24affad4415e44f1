/*
 * Cuts one page out of a sequence and wraps it with its paging figures; the overloads chain from
 * ListOptions to size and index, and then to an explicit total.
 */
namespace Dalnonix.Cms.Service.V1.Models;

internal static class PagedEnumerableExtensions
{
    public static IPagedEnumerable<T> SlicePage<T>(this IEnumerable<T> values, ListOptions options)
    {
        return values.SlicePage<T>(options.PageSize, options.PageIndex);
    }

    public static IPagedEnumerable<T> SlicePage<T>(this IEnumerable<T> values, int pageSize, int pageIndex)
    {
        // The total is taken only when it can be read without enumerating; otherwise it is -1 and
        // the source is not walked twice.
        if (values.TryGetNonEnumeratedCount(out var itemCount) == false)
        {
            itemCount = PagedEnumerable.UnknownTotalCount;
        }

        return values.SlicePage<T>(pageSize, pageIndex, itemCount);
    }

    public static IPagedEnumerable<T> SlicePage<T>(this IEnumerable<T> values, int pageSize, int pageIndex, int itemCount)
    {
        if (pageIndex > 0)
        {
            // For example, index 2 with size 100 skips 200 items. Skip and Take stay deferred
            // until enumeration.
            values = values.Skip(pageIndex * pageSize);
        }

        values = values.Take(pageSize);

        return PagedEnumerable.Create<T>(values, pageIndex, pageSize, itemCount);
    }
}
