/*
 * Holds the If-Match timestamps and the If-Unmodified-Since value of a request, and decides
 * whether a resource's last-modified timestamp satisfies them. The controller passes it into patch
 * and delete command contexts.
 */
using System.Diagnostics;
using Dalnonix.Cms.Service.V1.Problems;

namespace Dalnonix.Cms.Service.V1;

[DebuggerDisplay("{DebuggerDisplay,nq}")]
internal sealed class Preconditions
{
    public List<DateTimeOffset>? IfMatch { get; init; }

    public DateTimeOffset? IfUnmodifiedSince { get; init; }

    public bool Matches(DateTimeOffset timestamp)
    {
        // If-Match takes priority and ignores If-Unmodified-Since. It needs exact timestamp
        // equality, and an empty list never matches.
        if (IfMatch is { } timestampList)
        {
            return timestampList.Contains(timestamp);
        }

        if (IfUnmodifiedSince is { } v)
        {
            // The difference may not exceed the timestamp's own millisecond part. For example,
            // with v = 12:00:00.000 and a timestamp of 12:00:00.750, the difference is 750 and 750
            // <= 750 is true; with a timestamp of 12:00:01.000, the difference is 1000 and 1000 <=
            // 0 is false.
            return Math.Truncate((timestamp - v).TotalMilliseconds) <= timestamp.Millisecond;
        }

        // With neither header present, every timestamp matches.
        return true;
    }

    private string DebuggerDisplay
    {
        get
        {
            if (IfMatch is null && IfUnmodifiedSince is null)
            {
                return "No Preconditions";
            }

            if (IfMatch is null)
            {
                return $"IfUnmodifiedSince: {{{IfUnmodifiedSince}}}";
            }

            if (IfMatch.Count == 1)
            {
                return $"IfMatch: {{{IfMatch[0]}}}";
            }

            return $"IfMatch: {{Count={IfMatch.Count}}}";
        }
    }
}
