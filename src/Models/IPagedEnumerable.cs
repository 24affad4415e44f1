/*
 * Describes one page of a larger result: its items plus index, size and total count, where the
 * total is -1 when it is unknown.
 */
namespace Dalnonix.Cms.Service.V1.Models;

/// <summary>
/// A collection construct that enables knowledge about page and total count in a query
/// </summary>
/// <typeparam name="T"></typeparam>
internal interface IPagedEnumerable<out T> : IEnumerable<T>
{
    IEnumerable<T> Items { get; }

    int PageIndex { get; }

    int PageSize { get; }

    int TotalCount { get; }

    bool IsSinglePage()
    {
        // An unknown total can't prove a single page. For example, index 0 and size 100 give true
        // for a total of 40 and false for 150.
        if (this.TotalCount == PagedEnumerable.UnknownTotalCount)
        {
            return false;
        }

        return this.PageIndex == 0 && this.PageSize >= this.TotalCount;
    }
}
