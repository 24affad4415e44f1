/*
 * Converts nullable and plain DateTime values to UTC DateTimeOffset timestamps, maps missing
 * values and the DateTime extremes to the DateTimeOffset extremes, and truncates timestamps to
 * whole seconds.
 */
namespace Dalnonix.Cms.Extensions;

internal static class DateTimeExtensions
{
    public static DateTimeOffset ToTimeStamp(this DateTime? dateTime)
    {
        return !dateTime.HasValue
            ? DateTimeOffset.MinValue
            : dateTime.Value.ToTimeStamp();
    }

    public static DateTimeOffset ToTimeStamp(this DateTime dateTime)
    {
        // The extremes map directly so the local offset cannot shift them. ToUniversalTime below
        // treats an Unspecified kind as local time.
        if (dateTime == DateTime.MinValue)
            return DateTimeOffset.MinValue;

        if (dateTime == DateTime.MaxValue)
            return DateTimeOffset.MaxValue;

        return new DateTimeOffset(dateTime.ToUniversalTime(), TimeSpan.Zero);
    }

    public static DateTimeOffset? ToDateTimeOffset(this DateTime? dateTime)
    {
        if (!dateTime.HasValue)
            return null;

        // Marking Unspecified values as UTC keeps their clock time: 10:00 Unspecified becomes
        // 10:00+00:00 instead of being shifted by the local offset.
        if (dateTime.Value.Kind == DateTimeKind.Unspecified)
            dateTime = DateTime.SpecifyKind(dateTime.Value, DateTimeKind.Utc);

        return dateTime.ToTimeStamp();
    }

    public static DateTimeOffset? TruncateMilliseconds(this DateTimeOffset? dateTime)
    {
        if (!dateTime.HasValue)
            return dateTime;

        // Subtracts the ticks past the last whole second, so 12:00:05.750 becomes 12:00:05.000.
        return dateTime.Value.AddTicks(-(dateTime.Value.Ticks % TimeSpan.TicksPerSecond));
    }

    public static DateTimeOffset TruncateMilliseconds(this DateTimeOffset dateTime)
    {
        return dateTime.AddTicks(-(dateTime.Ticks % TimeSpan.TicksPerSecond));
    }
}
