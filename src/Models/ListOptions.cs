/*
 * Holds validated paging input: a zero-based page index from 0 to 10,000 and a page size from 1 to
 * 10,000 that defaults to 100.
 */
using System.ComponentModel.DataAnnotations;

namespace Dalnonix.Cms.Service.V1.Models;

internal record ListOptions
{
    public const int MaxPageIndex = 10_000;
    public const int MaxPageSize = 10_000;
    public const int DefaultPageSize = 100;

    /// <summary>
    /// Page index to select (zero-based).
    /// </summary>
    [Range(0, MaxPageIndex, ParseLimitsInInvariantCulture = true)]
    public int PageIndex { get; init; }

    /// <summary>
    /// Maximum number of entries to return in a query.
    /// </summary>
    [Range(1, MaxPageSize, ParseLimitsInInvariantCulture = true)]
    public int PageSize { get; init; } = DefaultPageSize;

    /// <summary>
    /// A shared instance with index 0 and size 100; its init-only properties keep it from being
    /// changed after creation.
    /// </summary>
    public static ListOptions Default { get; } = new ListOptions();
}
