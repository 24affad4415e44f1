/*
 * Classifies a resource by its Source marker using exact, case-sensitive ordinal comparison; a
 * null Source is neither server nor system.
 */
using Dalnonix.Cms.Contracts.V1;

namespace Dalnonix.Cms.Service.V1;

internal static class OriginableExtensions
{
    public static bool IsServerResource(this IOriginable originable)
    {
        return originable.Source == ResourceSources.Server;
    }

    public static bool IsSystemResource(this IOriginable originable)
    {
        return originable.Source == ResourceSources.System;
    }
}
