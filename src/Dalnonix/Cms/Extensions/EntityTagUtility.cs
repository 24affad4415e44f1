/*
 * Writes a timestamp as a quoted strong entity tag holding its UTC ticks in hex, and parses such a
 * tag back into the exact same timestamp.
 */
using System.Globalization;

namespace Dalnonix.Cms.Extensions;

internal static class EntityTagUtility
{
    public static readonly string MinEntityTag = DateTimeOffset.MinValue.ToEntityTag();

    public static string ToEntityTag(this DateTimeOffset timestamp)
    {
        return $"\"{timestamp.UtcTicks.ToString("x", CultureInfo.InvariantCulture)}\"";
    }

    public static bool TryParse(string tag, out DateTimeOffset timestamp)
    {
        timestamp = default;
        if (tag is not ['"', .. var hex, '"']
            || !long.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var ticks)
            || ticks < DateTimeOffset.MinValue.UtcTicks || ticks > DateTimeOffset.MaxValue.UtcTicks)
        {
            return false;
        }

        timestamp = new DateTimeOffset(ticks, TimeSpan.Zero);
        return true;
    }
}
